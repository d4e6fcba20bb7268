/*
 * Builds the Betha cabecalho XML fragment, whose versaoDados comes from the web-service kind
 * chosen at construction. For each of the three handled kinds the data version is 2.02, the same
 * as the hard-coded versao attribute. Any other kind makes MensagemXml throw
 * ArgumentOutOfRangeException.
 */
using System;
using System.Text;

namespace MelleVik.Aplicacao.NFSe.Betha
{
    public class CabecalhoBetha
    {        
        private readonly TipoWebServiceBetha tipoWebService;

        public CabecalhoBetha(TipoWebServiceBetha tipoWebService)
        {
            this.tipoWebService = tipoWebService;
        }

        private string ObtemVersao()
        {
            string versao;
            switch (tipoWebService)
            {
                case TipoWebServiceBetha.ConsultaRps:
                    versao = "2.02";
                    break;
                case TipoWebServiceBetha.RecepcaoRps:
                    versao = "2.02";
                    break;
                case TipoWebServiceBetha.CancelamentoRps:
                    versao = "2.02";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return versao;
        }

        public string MensagemXml()
        {
            StringBuilder retorno = new StringBuilder();

            // The namespace and the versao attribute are fixed text; only the versaoDados value
            // varies with the web-service kind.
            retorno.Append(@"<cabecalho xmlns=""http://www.betha.com.br/e-nota-contribuinte-ws"" versao=""2.02"">");
            retorno.Append(string.Format(@"<versaoDados>{0}</versaoDados>", this.ObtemVersao()));
            retorno.Append(@"</cabecalho>");

            return retorno.ToString();
        }
    }
}
