using System;
using System.Text;

namespace MelleVik.Aplicacao.NFSe.GovDigital
{
    /// <summary>
    /// Dispõe de um objeto com as principais informações do cabeçário para se adicionar ao xml de envio de dados para a prefeitura atráves do WebService GovDigital
    /// </summary>
    public class CabecalhoGovDigital
    {
        private readonly TipoWebServiceGovDigital tipoWebService;

        /// <summary>
        /// Contrutor padrão
        /// </summary>
        public CabecalhoGovDigital(TipoWebServiceGovDigital tipoWebService)
        {
            this.tipoWebService = tipoWebService;
        }

        /// <summary>
        /// Obtém a versão do XML do Serviço GovDigital solicitado.
        /// </summary>
        /// <returns>Versão em string</returns>
        private string ObtemVersao()
        {
            // Every supported service type maps to "2.01". Any other enum value throws
            // ArgumentOutOfRangeException, so a new service type needs its own case here.
            switch (tipoWebService)
            {
                case TipoWebServiceGovDigital.ConsultaRps:
                    return "2.01";
                case TipoWebServiceGovDigital.RecepcaoRps:
                    return "2.01";
                case TipoWebServiceGovDigital.CancelamentoRps:
                    return "2.01";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Obtém a string que forma a mensagem xml do cabeçalho do xml de envio de dados na prefeitura
        /// </summary>
        /// <returns>Xml serializado em string</returns>
        public string MensagemXml()
        {
            var xml = new StringBuilder();
            // The outer versao attribute is fixed. Only versaoDados follows the service type, so
            // MensagemXml throws for any type that has no case in ObtemVersao.
            xml.Append("<cabecalho versao=\"2.01\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">");
            xml.Append(string.Format("<versaoDados>{0}</versaoDados>", ObtemVersao()));
            xml.Append("</cabecalho>");
            return xml.ToString();
        }
        
    }
}
