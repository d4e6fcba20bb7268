/*
 * Builds the XML reply for an inutilização request from the numeric status, the escaped message
 * and, when the status is Ok, the reply XML as received, then passes the result through
 * ConvertUTF8.
 */
using System.Text;

namespace MelleVik.Aplicacao.ServicoWCF
{
    public class ResultInutilizacaoNFe : ResultPadrao
    {
        string xmlRetorno;
        string mensagem;
        string cStat;
        readonly StatusConsultaNFe statusInutilizacao;

        public ResultInutilizacaoNFe(StatusConsultaNFe _status, string _mensagem, string _cStat, string _xmlRetorno)
        {
            xmlRetorno = _xmlRetorno;
            mensagem = _mensagem;
            cStat = _cStat;
            statusInutilizacao = _status;
        }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.Append("<InutilizacaoNFe>");
            stringBuilder.Append(string.Format("<Mensagem>{0}</Mensagem>", ConverterCaractersEspeciais(mensagem)));
            stringBuilder.Append(string.Format("<Status>{0}</Status>", (int)statusInutilizacao));

            // Any status other than Ok omits XmlRetorno, leaving only the message and the numeric
            // status.
            if (statusInutilizacao == StatusConsultaNFe.Ok)
                stringBuilder.Append(string.Format("<XmlRetorno>{0}</XmlRetorno>", xmlRetorno));

            stringBuilder.Append("</InutilizacaoNFe>");

            return ConvertUTF8(stringBuilder.ToString());
        }
    }
}
