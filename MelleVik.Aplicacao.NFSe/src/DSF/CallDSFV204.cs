/*
 * Posts an ABRASF 2.04 SOAP request over HTTPS with a client certificate and returns the XML text
 * found in the response's outputXML element. SetarEnvelopeEnvio wraps the payload and a fixed 2.04
 * header in CDATA sections. ComunicarWebService sends the envelope and unwraps the response.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Aplicacao.NFSe.DSF
{
    public static class CallDSFV204
    {
        /// <summary>
        /// Comunica com os serviços ABRASF v2.04 com suporte a mTLS
        /// </summary>
        public static string ComunicarWebService(
            string action,
            string tipoRequest,
            string xmlEnvio,
            string urlWebService,
            X509Certificate2 certificado,
            IWebProxy proxy = null)
        {
            try
            {
                // ServicePointManager.SecurityProtocol applies to the whole process, so this
                // setting affects every later connection.
                ServicePointManager.SecurityProtocol = new UtilNFSe()
                    .DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.DSF);

                string envelopeEnvio = SetarEnvelopeEnvio(tipoRequest, xmlEnvio);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(urlWebService);
                request.KeepAlive = false;
                request.ContentType = "text/xml;charset=\"utf-8\"";
                request.Accept = "text/xml";
                request.Method = "POST";
                request.ServicePoint.ConnectionLimit = 1000;
                request.Headers.Add("SoapAction", "http://nfse.abrasf.org.br/" + action);
                // The certificate is presented during the TLS handshake for mutual authentication.
                request.ClientCertificates.Add(certificado);

                if (proxy != null)
                    request.Proxy = proxy;

                byte[] bytes = Encoding.UTF8.GetBytes(envelopeEnvio);
                using (Stream rs = request.GetRequestStream())
                {
                    rs.Write(bytes, 0, bytes.Length);
                }

                XmlDocument w_xml = new XmlDocument();
                // GetResponse throws WebException on an HTTP error status, so a SOAP fault
                // returned with status 500 surfaces as an exception instead of being parsed.
                using (Stream rs = request.GetResponse().GetResponseStream())
                {
                    StreamReader sr = new StreamReader(rs);
                    string content = sr.ReadToEnd();
                    w_xml.LoadXml(content);
                }

                // Requires the response's root element to be the Envelope and its last child the
                // Body. The Body's inner element holds outputXML, whose text is the service's XML.
                XDocument documento = XDocument.Parse(w_xml.DocumentElement.LastChild.InnerXml, LoadOptions.None);
                // Returns null when outputXML is absent, and the unqualified name matches only an
                // outputXML element without a namespace.
                string resultado = documento.Root.Element(XName.Get("outputXML"))?.Value;
                return resultado;
            }
            catch (Exception ex)
            {
                // Rethrows the same exception object; with throw ex, the recorded stack trace
                // starts from this method.
                throw ex;
            }
        }

        private static string SetarEnvelopeEnvio(string tipoRequest, string xmlEnvio)
        {
            StringBuilder envelopeEnvio = new StringBuilder();
            envelopeEnvio.AppendLine("<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:nfse=\"http://nfse.abrasf.org.br\">");
            envelopeEnvio.AppendLine("<soapenv:Header/>");
            envelopeEnvio.AppendLine("<soapenv:Body>");
            // tipoRequest becomes the element name in the nfse prefix, so
            // "ConsultarNfseRpsRequest" yields <nfse:ConsultarNfseRpsRequest>.
            envelopeEnvio.AppendLine("<nfse:" + tipoRequest + ">");
            envelopeEnvio.AppendLine("<nfseCabecMsg><![CDATA[");
            envelopeEnvio.AppendLine("<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.04\">");
            envelopeEnvio.AppendLine("<versaoDados>2.04</versaoDados>");
            envelopeEnvio.AppendLine("</cabecalho>]]>");
            envelopeEnvio.AppendLine("</nfseCabecMsg>");
            envelopeEnvio.AppendLine("<nfseDadosMsg>");
            // The payload is trimmed and sent as CDATA text, so it must not contain "]]>", which
            // would close the section early.
            envelopeEnvio.AppendLine("<![CDATA[" + xmlEnvio.Trim() + "]]>");
            envelopeEnvio.AppendLine("</nfseDadosMsg>");
            envelopeEnvio.AppendLine("</nfse:" + tipoRequest + ">");
            envelopeEnvio.AppendLine("</soapenv:Body>");
            envelopeEnvio.AppendLine("</soapenv:Envelope>");
            return envelopeEnvio.ToString().Trim();
        }
    }
}
