/*
 * Serializes an error code and message, plus the identifying fields of a NotaFiscal when one is
 * given, into a MensagemErro XML fragment. ManifestacaoDestinatario uses this text as the message
 * of the ServicoException it throws.
 */
using System.Text;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Aplicacao.ServicoWCF
{
    public class ResultMensagem:ResultPadrao
    {
        /// <summary>
        /// NotaFiscal may be null, in which case the Nota block is omitted.
        /// </summary>
        public ResultMensagem(string codigoerro, string mensagemerro, NotaFiscal notafiscalerro)
        {
            CodigoErro = codigoerro;
            MensagemErro = mensagemerro;
            NotaFiscalErro = notafiscalerro;
        }

        public string CodigoErro { get; set; }

        public string MensagemErro { get; set; }

        public NotaFiscal NotaFiscalErro { get; set; }
        
        /// <summary>
        /// Unlike the other results, no XML declaration is written. Code and message pass through
        /// ConverterCaractersEspeciais, while Serie, NumeroDocumento, CodigoNumerico and
        /// ChaveAcesso are appended as given. The properties are read when ToString runs, so
        /// changes made after construction are reflected.
        /// </summary>
        public override string ToString()
        {
            StringBuilder s = new StringBuilder();
            s.Append("<MensagemErro>");
            s.Append("<Codigo>" + ConverterCaractersEspeciais(CodigoErro) + "</Codigo>");
            s.Append("<Mensagem>" + ConverterCaractersEspeciais(MensagemErro) + "</Mensagem>");
            if (NotaFiscalErro != null)
            {
                s.Append("<Nota>");
                s.Append("<Serie>");
                s.Append(NotaFiscalErro.Serie);
                s.Append("</Serie>");
                s.Append("<NumeroNota>");
                s.Append(NotaFiscalErro.NumeroDocumento);
                s.Append("</NumeroNota>");
                s.Append("<CampoNumericoChaveNota>");
                s.Append(NotaFiscalErro.CodigoNumerico);
                s.Append("</CampoNumericoChaveNota>");
                s.Append("<chaveAcesso>");
                s.Append(NotaFiscalErro.ChaveAcesso);
                s.Append("</chaveAcesso>");
                s.Append("</Nota>");
            }
            s.Append("</MensagemErro>");
            return ConvertUTF8(s.ToString());
        }
    }
}
