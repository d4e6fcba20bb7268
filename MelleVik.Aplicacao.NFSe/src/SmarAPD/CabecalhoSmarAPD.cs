/*
 * Builds the ABRASF header XML that goes with a SmarAPD web service request. It produces a
 * cabecalho element in the abrasf nfse namespace, with a versao attribute and a versaoDados child.
 * The service type given to the constructor feeds both version lookups, and MensagemXml calls them
 * while appending the fragments in order.
 */
namespace MelleVik.Aplicacao.NFSe.SmarAPD
{
    public class CabecalhoSmarAPD
    {

        /// <summary>
        /// Set once at construction and read by both version switches, so one instance always
        /// yields the same header.
        /// </summary>
        private readonly TipoWebServiceSmarAPD tipoWebServie;

        public CabecalhoSmarAPD(TipoWebServiceSmarAPD _tipoWebService)
        {
            tipoWebServie = _tipoWebService;
        }

        /// <summary>
        /// Supplies the versaoDados text; each listed service and the default branch return "2.04",
        /// so any enum value gives the same result.
        /// </summary>
        private string ObtemVersao()
        {
            switch (tipoWebServie)
            {
                case TipoWebServiceSmarAPD.CancelarNFSe:
                case TipoWebServiceSmarAPD.ConsultarLote:
                case TipoWebServiceSmarAPD.ConsultarNFSePorFaixa:
                case TipoWebServiceSmarAPD.ConsultarNFSePorRps:
                case TipoWebServiceSmarAPD.GerarNFSe:
                case TipoWebServiceSmarAPD.EnviarLoteRps:
                case TipoWebServiceSmarAPD.EnviarLoteRpsSincrono:
                case TipoWebServiceSmarAPD.SubstituirNFSe:
                    return "2.04";
                default:
                    return "2.04";
            }
        }

        private string ObterVersaoCabecalho()
        {
            switch (tipoWebServie)
            {
                case TipoWebServiceSmarAPD.CancelarNFSe:
                case TipoWebServiceSmarAPD.ConsultarLote:
                case TipoWebServiceSmarAPD.ConsultarNFSePorFaixa:
                case TipoWebServiceSmarAPD.ConsultarNFSePorRps:
                case TipoWebServiceSmarAPD.GerarNFSe:
                case TipoWebServiceSmarAPD.EnviarLoteRps:
                case TipoWebServiceSmarAPD.EnviarLoteRpsSincrono:
                case TipoWebServiceSmarAPD.SubstituirNFSe:
                    return "2.04";
                default:
                    return "2.04";
            }
        }


        public string MensagemXml()
        {
            var xns = "http://www.abrasf.org.br/nfse.xsd";
            var builder = new System.Text.StringBuilder();

            builder.Append("<cabecalho versao=\"" + ObterVersaoCabecalho() + "\" xmlns=\"" + xns + "\">");

            builder.Append("<versaoDados>" + ObtemVersao() + "</versaoDados>");

            builder.Append("</cabecalho>");
            return builder.ToString();
        }

    }
}
