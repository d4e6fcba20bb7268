using System;
using System.Collections.Generic;

namespace MelleVik.Modelo.Entidades
{
    public class NotaFiscal : EntidadeBase
    {
        /// <summary>
        /// Génerica - 
        /// </summary>
        public virtual string Serie { get; set; }

        /// <summary>
        /// Génerica -
        /// </summary>
        public virtual int NumeroDocumento { get; set; }

        /// <summary>
        /// Específica NFe
        /// </summary>
        public virtual string ChaveAcesso { get; set; }

        /// <summary>
        /// Específica NFe
        /// </summary>
        public virtual int CodigoNumerico { get; set; }

        /// <summary>
        /// Específica NFe
        /// </summary>
        public virtual int TipoEmissao { get; set; }

        public virtual StatusNota StatusNota { get; set; }

        public virtual Lote Lote { get; set; }

        public virtual string NotaXml { get; set; }

        public virtual string DocDistribuicaoNota { get; set; }

        public virtual string MensagemNota { get; set; }

        public virtual long NumeroProtocolo { get; set; }

        public virtual string DocCancelamentoNota { get; set; }

        public virtual string DocCartaCorrecaoNota { get; set; }

        public virtual IList<DownloadNota> InformacoesDownloadNota { get; set; }

        public virtual int TipoEmissaoChave
        {
            get { return Convert.ToInt32(ChaveAcesso.Substring(34, 1)); }
        }

        public virtual string NumeroRegistroEPEC { get; set; }

        public virtual string DataHoraRegistroEPEC { get; set; }

        public virtual string CNPJDestinatario { get; set; }

        public virtual string CPFDestinatario { get; set; }

        public virtual string UFDestinatario { get; set; }

        public virtual string ValorTotal { get; set; }
        public virtual string ValorTotalICMS { get; set; }
        public virtual string ValorTotalICMSST { get; set; }

        public override bool Equals(object obj)
        {
            var notaFiscal = obj as NotaFiscal;

            if (notaFiscal == null)
            {
                return false;
            }

            if (NumeroDocumento == notaFiscal.NumeroDocumento)
            {
                return true;
            }

            return false;
        }
    }
}
