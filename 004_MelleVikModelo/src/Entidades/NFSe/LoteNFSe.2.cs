using System;
using System.Collections.Generic;
using System.Text;

namespace MelleVik.Modelo.Entidades.NFSe
{
    public class LoteNFSe : EntidadeBase
    {
        private const int TamanhoMaximoXmlEmBytes = 512000;
        private const int TamanhoMaximoDeNotas = 50;

        public LoteNFSe()
        {
            NotasFiscaisServico = new List<NotaFiscalServico>();
        }

        public virtual Emitente Emitente { get; set; }
        public virtual Certificado Certificado { get; set; }
        public virtual WebServiceNFSe WebService { get; set; }
        public virtual int Sequencia { get; set; }

        public virtual StatusLote StatusLote { get; set; }

        public virtual string NumeroRecibo { get; set; }

        protected virtual IList<NotaFiscalServico> NotasFiscaisServico { get; set; }

        public virtual string XmlLoteGerado { get; private set; }
        public virtual string MensagemErro { get; set; }

        public virtual IEnumerable<NotaFiscalServico> ListaDeNotasFiscaisServico
        {
            get { return NotasFiscaisServico; }
        }

        public virtual void SetXmlLoteGerado(string xmlLoteGerado)
        {
            XmlLoteGerado = xmlLoteGerado;

            ValidarTamanhoXmlLote();

            ValidarQuantidadeMaximaNotas();
        }

        public virtual void SetMensagemValidacao(string erro)
        {
            MensagemErro = erro;
        }

        protected virtual void ValidarTamanhoXmlLote()
        {
            var tamanhoBytes = 0;

            try
            {
                tamanhoBytes = Encoding.ASCII.GetByteCount(XmlLoteGerado);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format("Erro ao obter o tamanho em bytes do loteXml. {0}", ex.Message));
            }

            if (tamanhoBytes > TamanhoMaximoXmlEmBytes)
            {
                var bytesEmKbs = (tamanhoBytes / 1024);

                throw new ApplicationException(string.Format("O lote excedeu o tamanho maximo permitido de 500Kb. Diminuir o numero de notas enviadas. Tamanho atual: {0} Kb", bytesEmKbs));
            }
        }

        protected virtual void ValidarQuantidadeMaximaNotas()
        {
            var qtdNotas = NotasFiscaisServico.Count;

            if (qtdNotas > TamanhoMaximoDeNotas)
            {
                throw new ApplicationException(string.Format("O lote excedeu o tamanho máximo de 50 notas. Diminuir a quantidade de notas enviadas. Tamanho atual: {0}", qtdNotas));
            }
        }

        public virtual void IncluirNotaFiscalServico(NotaFiscalServico notaFiscalServico)
        {
            if (NotasFiscaisServico.Contains(notaFiscalServico))
            {
                return;
            }

            notaFiscalServico.Lote = this;
            NotasFiscaisServico.Add(notaFiscalServico);
        }
    }
}
