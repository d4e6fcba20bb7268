using System;
using System.Collections.Generic;

namespace MelleVik.Modelo.Entidades
{
    /// <summary>
    /// Goods invoice. The Lote property links it back to its batch.
    /// </summary>
    public class NotaFiscal : EntidadeBase
    {
        public virtual string Serie { get; set; }
        public virtual int NumeroDocumento { get; set; }
        public virtual string ChaveAcesso { get; set; }
        public virtual int CodigoNumerico { get; set; }
        public virtual int TipoEmissao { get; set; }
        public virtual StatusNota StatusNota { get; set; }
        public virtual Lote Lote { get; set; }
        public virtual string NotaXml { get; set; }
        public virtual string DocDistribuicaoNota { get; set; }
        public virtual string MensagemNota { get; set; }
        public virtual long NumeroProtocolo { get; set; }
        public virtual string DocCancelamentoNota { get; set; }
        public virtual string DocCartaCorrecaoNota { get; set; }
        public virtual int IdEmitente { get; set; }
        public virtual DateTime? DataHora { get; set; }
        public virtual IList<DownloadNota> InformacoesDownloadNota { get; set; }
        /// <summary>
        /// Descrição: Obtêm o Tipo de Emissão de 
        /// acordo com a posição 35 da chave de acesso
        /// </summary>
        public virtual int TipoEmissaoChave
        {
            // The zero-based index 34 is the 35th character. A key shorter than 35 characters
            // throws ArgumentOutOfRangeException. A non-digit throws FormatException.
            get { return Convert.ToInt32(ChaveAcesso.Substring(34, 1)); }
        }
        public virtual string NumeroRegistroEPEC { get; set; }
        public virtual string DataHoraRegistroEPEC { get; set; }
        /// <summary>
        /// CNPJ do destinatario
        /// </summary>
        public virtual string CNPJDestinatario { get; set; }
        /// <summary>
        /// CPF do destinatario
        /// </summary>
        public virtual string CPFDestinatario { get; set; }
        /// <summary>
        /// Estado do destinatario
        /// </summary>
        public virtual string UFDestinatario { get; set; }
        /// <summary>
        /// Valor total da nota fiscal
        /// </summary>
        public virtual string ValorTotal { get; set; }
        /// <summary>
        /// Valor total do ICMS da nota fiscal
        /// </summary>
        public virtual string ValorTotalICMS { get; set; }
        /// <summary>
        /// Valor total do ICMS ST da nota fiscal
        /// </summary>
        public virtual string ValorTotalICMSST { get; set; }

        /// <summary>
        /// Equality depends only on NumeroDocumento, so Serie and Id are ignored.
        /// Lote.IncluirNotaFiscal uses this to skip duplicates. A null or foreign obj is not equal.
        /// </summary>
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

        public override int GetHashCode()
        {
            // Hash comes from NumeroDocumento, matching Equals.
            return NumeroDocumento.GetHashCode();
        }
    }
}
