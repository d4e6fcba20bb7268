/*
 * Renders the result of a period query as a ConsultaNotaPorPeriodo XML string. The message and
 * numbers come first, then the notes XML returned by the query, appended unchanged.
 */
using System.Text;

namespace MelleVik.Aplicacao.ServicoWCF.NFSe
{
    public class ResultConsultaNotaPorPeriodo
    {
        private readonly int PrimeiraNota;
        private readonly int UltimaNota;
        private readonly string Mensagem;
        private readonly string XmlNotas;
        public ResultConsultaNotaPorPeriodo(int _primeiraNota, int _ultimaNota, string _mensagem, string _xmlNotas)
        {
            PrimeiraNota = _primeiraNota;
            UltimaNota = _ultimaNota;
            Mensagem = _mensagem;
            XmlNotas = _xmlNotas;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<ConsultaNotaPeriodo>");
            sb.Append("<Mensagem>" + Mensagem + "</Mensagem>");
            sb.Append(string.Format("<PrimeiraNota>{0}</PrimeiraNota>", PrimeiraNota));
            sb.Append(string.Format("<UltimaNota>{0}</UltimaNota>", UltimaNota));
            // Appended as raw markup, so the returned notes become child elements. A null value
            // adds nothing.
            sb.Append(XmlNotas);
            sb.Append("</ConsultaNotaPeriodo>");
            return sb.ToString();
        }

    }
}
