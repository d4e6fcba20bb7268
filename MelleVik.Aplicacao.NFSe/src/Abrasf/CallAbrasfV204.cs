/*
 * Sends SOAP 1.1 requests to municipal service-invoice web services and returns the payload of the
 * reply. Each public method wraps the caller's XML in an envelope and posts it through
 * CreateWebRequest with the issuer's client certificate, plus an optional second one. It then
 * blocks until the response arrives and unwraps the first element inside the SOAP Body.
 * CallWebService adds a fixed version 2.04 header built by CreateSoapEnvelope, while
 * CallWebServiceNacional101 takes the header XML from the caller and uses a different namespace
 * and SOAPAction prefix. No state is kept between calls.
 */
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;

namespace MelleVik.Aplicacao.NFSe.Abrasf
{
    public static class CallAbrasfV204
    {
        public static string CallWebService(string msg, string action, string _urlWebService,
            X509Certificate2 _certificado, X509Certificate2 _certificadoPrefeitura = null)
        {
            var destinationUrl = _urlWebService;
            // The action name is used twice: it is appended to this SOAPAction prefix and used as
            // the wrapper element name in the envelope, so it must be a valid XML element name.
            var requestSoapAction = "http://nfse.abrasf.org.br/" + action;

            var soapEnvelopeXml = CreateSoapEnvelope(msg, action);

            var webRequest = CreateWebRequest(destinationUrl, requestSoapAction);
            webRequest.ClientCertificates.Add(_certificado);
            if (_certificadoPrefeitura != null)
                webRequest.ClientCertificates.Add(_certificadoPrefeitura);

            using (var stream = webRequest.GetRequestStream())
            {
                soapEnvelopeXml.Save(stream);
            }

            // WaitOne blocks the calling thread until the reply is in, so the method behaves
            // synchronously; an HTTP error status surfaces as a WebException from EndGetResponse.
            var asyncResult = webRequest.BeginGetResponse(null, null);
            asyncResult.AsyncWaitHandle.WaitOne();

            string soapResult;
            using (var webResponse = webRequest.EndGetResponse(asyncResult))
            {
                using (var rd = new StreamReader(webResponse.GetResponseStream()))
                {
                    soapResult = rd.ReadToEnd();
                }
            }

            var documento = new XmlDocument();
            documento.LoadXml(soapResult);

            // Takes the inner XML of the first child of the first SOAP 1.1 Body, which is the
            // content of the operation's response element; a reply without that Body makes Item(0)
            // null and the chain throws.
            return documento.GetElementsByTagName("Body",
                    "http://schemas.xmlsoap.org/soap/envelope/")
                    .Item(0)
                    .FirstChild
                    .InnerXml;
        }

        /// <summary>
        /// Sets up the POST with the SOAPAction header and text/xml content type shared by both
        /// public methods; certificates and body are added by the callers.
        /// </summary>
        private static HttpWebRequest CreateWebRequest(string url, string action)
        {
            var webRequest = (HttpWebRequest)WebRequest.Create(url);
            webRequest.Headers.Add("SOAPAction", action);
            webRequest.ContentType = "text/xml;charset=\"utf-8\"";
            webRequest.Accept = "text/xml";
            webRequest.Method = "POST";

            return webRequest;
        }

        /// <summary>
        /// Inserts msg verbatim inside nfseDadosMsg, so msg must be well-formed XML or escaped
        /// text, or LoadXml throws XmlException. For example, action ConsultarNfse gives a
        /// ConsultarNfse element holding the fixed header and then nfseDadosMsg with msg.
        /// </summary>
        private static XmlDocument CreateSoapEnvelope(string msg, string action)
        {
            var documento = new XmlDocument();
            var soapEnvelopeXml = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">"
                                + "<soap:Body><" + action + " xmlns=\"http://nfse.abrasf.org.br\"><nfseCabecMsg><cabecalho versao=\"2.04\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><versaoDados>2.04</versaoDados></cabecalho></nfseCabecMsg><nfseDadosMsg>"
                                + msg
                                + "</nfseDadosMsg></" + action + "></soap:Body></soap:Envelope>";

            documento.LoadXml(soapEnvelopeXml);
            return documento;
        }

        /// <summary>
        /// Follows the same request and response flow as CallWebService, but builds the envelope
        /// inline and places xmlCabecalho in nfseCabecMsg exactly as given, so the caller controls
        /// the header and its version.
        /// </summary>
        public static string CallWebServiceNacional101(string msg, string action, string _urlWebService, string xmlCabecalho,
            X509Certificate2 _certificado, X509Certificate2 _certificadoPrefeitura = null)
        {
            var destinationUrl = _urlWebService;
            var requestSoapAction = "http://www.sped.fazenda.gov.br/nfse/" + action;

            var soapEnvelopeXml = new XmlDocument();
            var soapEnvelope = new StringBuilder();
            soapEnvelope.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            soapEnvelope.Append("<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
                                "xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" " +
                                "xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">");
            soapEnvelope.Append("<soap:Body><" + action + " xmlns=\"http://www.sped.fazenda.gov.br/nfse\">" +
                                $"<nfseCabecMsg>{xmlCabecalho}</nfseCabecMsg>" +
                                $"<nfseDadosMsg>{msg}</nfseDadosMsg>" +
                                "</" + action + ">" +
                                "</soap:Body>" +
                                "</soap:Envelope>");

            // Parsing the assembled string checks that xmlCabecalho and msg are well-formed before
            // any network call is made.
            soapEnvelopeXml.LoadXml(soapEnvelope.ToString());

            var webRequest = CreateWebRequest(destinationUrl, requestSoapAction);
            webRequest.ClientCertificates.Add(_certificado);
            if (_certificadoPrefeitura != null)
                webRequest.ClientCertificates.Add(_certificadoPrefeitura);

            using (var stream = webRequest.GetRequestStream())
            {
                soapEnvelopeXml.Save(stream);
            }

            var asyncResult = webRequest.BeginGetResponse(null, null);
            asyncResult.AsyncWaitHandle.WaitOne();

            string soapResult;
            using (var webResponse = webRequest.EndGetResponse(asyncResult))
            {
                using (var rd = new StreamReader(webResponse.GetResponseStream()))
                {
                    soapResult = rd.ReadToEnd();
                }
            }

            var documento = new XmlDocument();
            documento.LoadXml(soapResult);

            return documento.GetElementsByTagName("Body",
                    "http://schemas.xmlsoap.org/soap/envelope/")
                    .Item(0)
                    .FirstChild
                    .InnerXml;
        }

    }
}
