using System.Collections.Generic;

namespace MelleVik.Modelo.Entidades
{
    public class Emitente : EntidadeBase
    {
        public Emitente()
        {
            Certificados = new List<Certificado>();
        }

        public virtual string RazaoSocial { get; set; }

        public virtual string CNPJ { get; set; }

        public virtual VersaoSchema VersaoSchema { get; set; }

        public virtual string Estado { get; set; }

        public virtual string IE { get; set; }

        /// <summary>
        /// Inscrição Municipal do Emitente de NFSe.
        /// </summary>
        public virtual string InscricaoMunicipal { get; set; }

        public virtual EnumTipoSistema TipoSistema { get; set; }

        protected virtual IList<Certificado> Certificados { get; set; }

        public virtual IEnumerable<Certificado> ListaDeCertificados
        {
            get { return Certificados; }
        }

        public virtual void IncluirCertificado(Certificado certificado)
        {
            if (Certificados.Contains(certificado))
            {
                return;
            }

            certificado.Emitente = this;
            Certificados.Add(certificado);
        }

        public virtual void ExcluirCertificado(Certificado certificado)
        {
            if (!(Certificados.Contains(certificado)))
            {
                return;
            }

            Certificados.Remove(certificado);
        }
    }
}
