/*
 * Builds the header XML element that goes with NFS-e web service requests, as strings joined in a
 * StringBuilder. Each public method emits a fixed variant that differs in namespace, prefixes,
 * version attribute and whether an XML declaration comes first. Two variants take their
 * versaoDados from private helpers: one chosen by the web-service kind given to the constructor,
 * the other by an integer argument. No state changes after construction, so the methods can be
 * called in any order and more than once.
 */
using System;
using System.Linq;
using System.Text;

namespace MelleVik.Aplicacao.NFSe.Abrasf
{
    public class CabecalhoAbrasf
    {
        /// <summary>
        /// Read only by ObtemVersao; variants that don't call it ignore this value.
        /// </summary>
        private readonly TipoWebServiceAbrasf tipoWebService;

        public CabecalhoAbrasf(TipoWebServiceAbrasf tipoWebService)
        {
            this.tipoWebService = tipoWebService;
        }

        /// <summary>
        /// Maps the three handled web-service kinds to "2.01"; any other value throws
        /// ArgumentOutOfRangeException, so MensagemXml() and MensagemXmlIssNet() throw for it as
        /// well.
        /// </summary>
        private string ObtemVersao()
        {
            string versao;
            switch (tipoWebService)
            {
                case TipoWebServiceAbrasf.ConsultaRps:
                    versao = "2.01";
                    break;
                case TipoWebServiceAbrasf.RecepcaoRps:
                    versao = "2.01";
                    break;
                case TipoWebServiceAbrasf.CancelamentoRps:
                    versao = "2.01";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return versao;
        }

        /// <summary>
        /// Unlisted numbers, including 0 and negatives, fall back to "2.01"; for example 3 gives
        /// "2.04" and 7 gives "2.01".
        /// </summary>
        private string ObterVersao(int versaoNFSe)
        {
            string versao = "2.01";
            switch (versaoNFSe)
            {
                case 1: versao = "2.02"; break;
                case 2: versao = "2.03"; break;
                case 3: versao = "2.04"; break;
                default: versao = "2.01"; break;
            }
            return versao;
        }

        public string MensagemXml()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(@"<cabecalho versao=""2.01"" xmlns=""http://www.abrasf.org.br/nfse.xsd"">");
            sb.Append(@"<versaoDados>" + ObtemVersao() + "</versaoDados>");
            sb.Append(@"</cabecalho>");
            return sb.ToString();
        }

        /// <summary>
        /// The same version string fills both the versao attribute and versaoDados, whereas the
        /// parameterless overload keeps its attribute at "2.01".
        /// </summary>
        public string MensagemXml(int versaoNFSe)
        {
            StringBuilder sb = new StringBuilder();
            string versao = ObterVersao(versaoNFSe);
            // Only this overload and MensagemXmlV204 begin with an XML declaration.
            sb.Append(@"<?xml version=""1.0"" encoding=""utf-8""?>");
            sb.Append(@"<cabecalho xmlns=""http://www.abrasf.org.br/nfse.xsd"" versao=""" + versao + "\">");
            sb.Append(@"<versaoDados>" + versao + "</versaoDados>");
            sb.Append(@"</cabecalho>");
            return sb.ToString();
        }

        public string MensagemXmlV204()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(@"<?xml version=""1.0"" encoding=""UTF-8""?>");
            sb.Append(@"<cabecalho xmlns=""http://www.abrasf.org.br/nfse.xsd"" versao=""2.04"">");
            sb.Append(@"<versaoDados>2.04</versaoDados>");
            sb.Append(@"</cabecalho>");
            return sb.ToString();
        }

        public string MensagemXmlIssNet()
        {
            string url = "http://www.issnetonline.com.br/webserviceabrasf/vsd/servico_enviar_lote_rps_envio.xsd";
            StringBuilder sb = new StringBuilder();
            sb.Append(@"<cabecalho versao=""2.01"" xmlns=""" + url + "\">");
            sb.Append(@"<versaoDados>" + ObtemVersao() + "</versaoDados>");
            sb.Append(@"</cabecalho>");
            return sb.ToString();
        }

        public string MensagemXmlIssNetV204()
        {
            string url = "http://www.abrasf.org.br";
            StringBuilder sb = new StringBuilder();
            sb.Append(@"<cabecalho versao=""2.04"" xmlns=""" + url + "\">");
            // The doubled quotes in the verbatim string put literal quote characters around 2.04
            // in the element text.
            sb.Append(@"<versaoDados>""2.04""</versaoDados>");
            sb.Append(@"</cabecalho>");
            return sb.ToString();
        }

        public string MensagemXmlGissOnLine()
        {
            string url = "http://www.giss.com.br/tipos-v2_04.xsd";
            string urlSig = "http://www.w3.org/2000/09/xmldsig#";
            string urlCab = "http://www.giss.com.br/cabecalho-v2_04.xsd";
            StringBuilder sb = new StringBuilder();
            // Element prefix ns4 qualifies the header and ns2 the version element; ns3 binds the
            // XML signature namespace.
            sb.Append(@"<ns4:cabecalho versao=""2.04"" xmlns:ns2=""" + url + @""" xmlns:ns4=""" + urlCab + @""" xmlns:ns3=""" + urlSig + "\">");
            sb.Append(@"<ns2:versaoDados>2.04</ns2:versaoDados>");
            sb.Append(@"</ns4:cabecalho>");
            return sb.ToString();
        }

        public string MensagemXmlIssNetNacionalV101()
        {
            string url = "http://www.sped.fazenda.gov.br/nfse";
            StringBuilder sb = new StringBuilder();
            // Writes version 1.01 in both attribute and element, under a namespace different from
            // every other variant.
            sb.Append(@"<cabecalho versao=""1.01"" xmlns=""" + url + "\">");
            sb.Append(@"<versaoDados>1.01</versaoDados>");
            sb.Append(@"</cabecalho>");
            return sb.ToString();
        }
    }
}
