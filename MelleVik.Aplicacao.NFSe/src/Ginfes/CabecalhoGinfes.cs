/*
 * Produces the fixed cabecalho XML string for Ginfes requests. The TipoWebServiceGinfes passed to
 * the constructor is used only by MensagemXml, through ObtemVersao, to fill versaoDados.
 * MensagemXmlV204 ignores it and always returns the same 2.04 header.
 */
using System;
using System.Text;

namespace MelleVik.Aplicacao.NFSe.Ginfes
{
    /// <summary>
    /// Builds the header message sent with every Ginfes call: version 3 for the ServiceGinfesImpl
    /// services and 2.04 for the GISS (ABRASF 2.04) services.
    /// </summary>
    public class CabecalhoGinfes
    {
        private readonly TipoWebServiceGinfes tipoWebService;

        public CabecalhoGinfes(TipoWebServiceGinfes tipoWebService)
        {
            this.tipoWebService = tipoWebService;
        }

        /// <summary>
        /// All three defined kinds map to "3", so MensagemXml always yields versaoDados 3. A value
        /// outside the enum, such as a cast integer, throws ArgumentOutOfRangeException.
        /// </summary>
        private string ObtemVersao()
        {
            string versao;
            switch (tipoWebService)
            {
                case TipoWebServiceGinfes.ConsultaRps:
                    versao = "3";
                    break;
                case TipoWebServiceGinfes.RecepcaoRps:
                    versao = "3";
                    break;
                case TipoWebServiceGinfes.CancelamentoRps:
                    versao = "3";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return versao;
        }

        public string MensagemXml()
        {
            StringBuilder retorno = new StringBuilder();

            // The versao attribute is fixed at 3 regardless of ObtemVersao; only versaoDados
            // follows the service kind.
            retorno.Append(@"<ns2:cabecalho versao=""3"" xmlns:ns2=""http://www.ginfes.com.br/cabecalho_v03.xsd"">");
            retorno.Append(string.Format(@"<versaoDados>{0}</versaoDados>", this.ObtemVersao()));
            retorno.Append(@"</ns2:cabecalho>");

            return retorno.ToString();
        }

        public string MensagemXmlV204()
        {
            StringBuilder retorno = new StringBuilder();

            retorno.Append(@"<ns2:cabecalho versao=""2.04"" xmlns:ns2=""http://www.giss.com.br/cabecalho-v2_04.xsd"">");
            retorno.Append(@"<versaoDados>2.04</versaoDados>");
            retorno.Append(@"</ns2:cabecalho>");

            return retorno.ToString();
        }
    }
}
