/*
 * Builds the fixed DSF batch header: a cabecalho element whose versao attribute is hard-coded as
 * 1.01 and whose versaoDados child takes the same value from ObtemVersao. The output is identical
 * for every instance.
 */
using System.Text;

namespace MelleVik.Aplicacao.NFSe.DSF
{
    public class CabecalhoDSF
    {
        private readonly TipoWebServiceDSF tipoWebService;

        public CabecalhoDSF(TipoWebServiceDSF tipoWebService)
        {
            this.tipoWebService = tipoWebService;
        }

        private string ObtemVersao()
        {
            string versao = "1.01";

            return versao;
        }

        public string MensagemXml()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<cabecalho versao=\"1.01\" xmlns=\"http://localhost:8080/WsNFe2/lote\">");
            sb.Append($"<versaoDados>{ObtemVersao()}</versaoDados>");
            sb.Append("</cabecalho>");

            return sb.ToString();
        }
    }
}
