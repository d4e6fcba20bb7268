/*
 * Sends a request to cancel a service invoice (NFS-e) to a SOAP web service and turns the reply
 * into a RetornoCancelamentoNFSe. The XML to send comes from the constructor, or
 * ConverteXmlCancelaNFSePadrao rebuilds it from a standard-layout document and overwrites
 * _xmlCancelamento, so that conversion must run before CancelarNFse when it is used. CancelarNFse
 * calls ComunicarWebServiceCancelamento, which builds the HTTP request, wraps the XML in a SOAP
 * envelope, posts it and passes the response body to ObterRespostaCancelamento. That method stores
 * the outcome in RetornoCancelamento, which CancelarNFse returns. Any failure during sending or
 * parsing reaches the caller as an ApplicationException.
 */
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.NFSe.IssIntegra
{
    public class CancelarNotaIssIntegra : ICancelamentoNFSe, IConverteXmlCancelaNFSeXmlPadrao
    {
        private readonly X509Certificate2 _certificateX509;
        private readonly Emitente _emitente;
        private readonly string _urlWebService;
        private readonly int _tipoAmbiente;
        private readonly ConfiguracaoProxy _configProxy;
        /// <summary>
        /// Body placed inside the SOAP CancelarNfse element. It is not readonly because
        /// ConverteXmlCancelaNFSePadrao replaces the constructor value.
        /// </summary>
        private string _xmlCancelamento;
        /// <summary>
        /// Namespace that every element of the standard-layout input must carry for
        /// ConverteXmlCancelaNFSePadrao to find it. The outgoing XML it builds has no namespace.
        /// </summary>
        private const string xmlnsHost = "http://www.ixvinia.com.br/HostNFe";
        /// <summary>
        /// Municipality code read from the input document. Only ConverteXmlCancelaNFSePadrao
        /// assigns it.
        /// </summary>
        private string _ibgePrestador;
        /// <summary>
        /// Null until ObterRespostaCancelamento parses a reply. Each reply replaces it with a new
        /// object.
        /// </summary>
        private RetornoCancelamentoNFSe RetornoCancelamento;

        public CancelarNotaIssIntegra(Emitente emitente, int tipoAmbiente, string urlWebService, X509Certificate2 certificadoX509,
                                       ConfiguracaoProxy configProxy, string xmlCancelamento)
        {
            _tipoAmbiente = tipoAmbiente;
            _emitente = emitente;
            _urlWebService = urlWebService;
            _certificateX509 = certificadoX509;
            _configProxy = configProxy;
            _xmlCancelamento = xmlCancelamento;
        }

        /// <summary>
        /// Returns the object assigned during this call. If sending or parsing fails, the exception
        /// propagates instead.
        /// </summary>
        public RetornoCancelamentoNFSe CancelarNFse()
        {
            try
            {
                ComunicarWebServiceCancelamento();

                return RetornoCancelamento;
            }
            catch (Exception ex)
            {                
                throw ex;
            }
        }

        /// <summary>
        /// Walks Pedido, then InfPedidoCancelamento, then IdentificacaoNfse under the root. A
        /// missing level throws an ApplicationException naming that element.
        /// </summary>
        public void ConverteXmlCancelaNFSePadrao(string _xmlCancelaPadrao, int _anoEmissao)
        {
            string ns = xmlnsHost;
                        
            try
            {
                XDocument xDoc = XDocument.Parse(_xmlCancelaPadrao);

                XElement root = xDoc.Root;

                XElement eleCanc = root.Element(XName.Get("Pedido", ns));

                if (eleCanc == null) throw new ApplicationException("Elemento Pedido não encontrado no XML padrão");

                XElement eleInfCanc = eleCanc.Element(XName.Get("InfPedidoCancelamento", ns));

                if (eleInfCanc == null) throw new ApplicationException("Elemento InfPedidoCancelamento não encontrado no XML padrão");

                XElement eleIdenNFSe = eleInfCanc.Element(XName.Get("IdentificacaoNfse", ns));

                if (eleIdenNFSe == null) throw new ApplicationException("Elemento IdentificacaoNfse não encontrado no XML padrão");

                // A missing Numero or CodigoMunicipio gives null, and string concatenation turns
                // null into an empty element such as <Numero></Numero> rather than an error.
                string nNFSe = eleIdenNFSe.Element(XName.Get("Numero", ns))?.Value;
                _ibgePrestador = eleIdenNFSe.Element(XName.Get("CodigoMunicipio", ns))?.Value;
                string cancC = eleInfCanc.Element(XName.Get("CodigoCancelamento", ns))?.Value;
                string motC = eleInfCanc.Element(XName.Get("Ixvinia_MotivoCancelamento", ns))?.Value;

                // Values are concatenated without XML escaping. A '&' or '<' in them makes LoadXml
                // in ComunicarWebServiceCancelamento fail before anything is sent.
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("<CancelarNfseEnvio>");

                sb.AppendLine("<Pedido>");
                sb.AppendLine("<InfPedidoCancelamento>");
                sb.AppendLine("<IdentificacaoNfse>");
                sb.AppendLine("<Numero>" + nNFSe + "</Numero>");
                // Cnpj and InscricaoMunicipal come from the emitter, not from the input document.
                sb.AppendLine("<Cnpj>" + _emitente.CNPJ + "</Cnpj>");
                sb.AppendLine("<InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</InscricaoMunicipal>");
                sb.AppendLine("<CodigoMunicipio>" + _ibgePrestador + "</CodigoMunicipio>");
                sb.AppendLine("</IdentificacaoNfse>");
                // The output always carries cancellation code 1 and id Canc001, whatever the input
                // holds.
                sb.AppendLine("<CodigoCancelamento>1</CodigoCancelamento>");
                sb.AppendLine("<id>Canc001</id>");
                sb.AppendLine("</InfPedidoCancelamento>");
                sb.AppendLine("</Pedido>");
                
                sb.AppendLine("</CancelarNfseEnvio>");

                _xmlCancelamento = sb.ToString();
            }
            catch (Exception ex) 
            { 
                throw ex; 
            }
        }

        /// <summary>
        /// Any exception here, including XML parse errors, ends in the outer catch and is rethrown
        /// as an ApplicationException.
        /// </summary>
        void ComunicarWebServiceCancelamento()
        {
            try
            {
                HttpWebRequest request = CriarWebRequest();

                // The envelope is built as text and then parsed by LoadXml. A malformed body
                // therefore throws here, before a connection is opened. Elements of
                // _xmlCancelamento carry no prefix or xmlns, so they are in no namespace.
                StringBuilder concatena = new StringBuilder();
                concatena.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                concatena.AppendLine("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"");
                concatena.AppendLine("xmlns:api=\"https://passos-mg.issintegra.com.br/webservices/abrasf/api\">");
                concatena.AppendLine("<soap:Body>");                
                concatena.AppendLine("<api:CancelarNfse>");
                concatena.Append(_xmlCancelamento);
                concatena.AppendLine("</api:CancelarNfse>");
                concatena.AppendLine("</soap:Body>");
                concatena.AppendLine("</soap:Envelope>");

                XmlDocument soapEnvelopeXml = new XmlDocument();
                soapEnvelopeXml.LoadXml(concatena.ToString());

                // GetRequestStream opens the connection, and Save writes the parsed envelope as
                // the POST body.
                using (Stream stream = request.GetRequestStream())
                {
                    soapEnvelopeXml.Save(stream);
                }

                // An exception with an inner exception is replaced by one carrying the
                // TratarExcecao text. Other exceptions are rethrown as they are. Both then reach
                // the outer catch.
                try
                {
                    using (WebResponse respons = request.GetResponse())
                    {
                        using (StreamReader rd = new StreamReader(respons.GetResponseStream()))
                        {
                            string result = rd.ReadToEnd();
                            ObterRespostaCancelamento(result);
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (ex.InnerException != null)
                    {
                        string retorno = TratarExcecao(ex);
                        throw new Exception(retorno);                        
                    }
                    else
                    {
                        throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                // The text from TratarMensagensErro.TratarExcecoes becomes the message, so callers
                // see only ApplicationException from this method.
                string mensagem = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagem);
            }
        }

        /// <summary>
        /// Starts from success with an empty message. A Fault clears Sucesso, and a non-empty
        /// ListaMensagemRetorno clears it and replaces the message. If the Body holds neither
        /// element, the result stays Sucesso = true with empty text.
        /// </summary>
        void ObterRespostaCancelamento(string result)
        {
            string ns = "http://schemas.xmlsoap.org/soap/envelope/";
            string nsa = string.Empty;
            // Homologacao selects urn:IssIntelHomologacao. Any other value selects urn:IssIntel.
            // Both the Fault and the response elements are looked up in that namespace.
            if (_tipoAmbiente == (int)TipoAmbiente.Homologacao) nsa = "urn:IssIntelHomologacao"; else nsa = "urn:IssIntel";

            XDocument xDoc = XDocument.Parse(result);

            XElement root = xDoc.Root;
            // When the reply has no SOAP Body, envelope is null and the following line throws
            // NullReferenceException. That exception reaches the outer catch of
            // ComunicarWebServiceCancelamento.
            XElement envelope = root.Element(XName.Get("Body", ns));
            XElement xError = envelope.Element(XName.Get("Fault", nsa));
            XElement retCancNFSe = envelope.Element(XName.Get("CancelarNfseResposta", nsa));

            RetornoCancelamento = new RetornoCancelamentoNFSe
            {
                Data = DateTime.Now,
                Sucesso = true,
                XmlRetorno = string.Empty,
                MensagemRetorno = string.Empty
            };

            if (xError != null)
            {
                string code = xError.Element(XName.Get("Code", nsa))?.Value;
                string reason = xError.Element(XName.Get("Reason", nsa))?.Value;
                string detail = xError.Element(XName.Get("Detail", nsa))?.Value;

                RetornoCancelamento.Sucesso = false;
                RetornoCancelamento.MensagemRetorno = "Código: " + code + " - Motivo: " + reason + " - Detalhe: " + detail;
            }

            // Both branches can run for one reply. When error messages are present, this block
            // overwrites the Fault message.
            if (retCancNFSe != null)
            {
                XElement canc = retCancNFSe.Element(XName.Get("Cancelamento", nsa));
                XElement listaMsg = retCancNFSe.Element(XName.Get("ListaMensagemRetorno", nsa));

                IEnumerable<XElement> msgRetErro = listaMsg?.Elements();

                if (msgRetErro != null && msgRetErro.Any())
                {
                    StringBuilder sbMensagem = new StringBuilder();

                    RetornoCancelamento.Sucesso = false;

                    foreach (XElement tcMsgRetorno in msgRetErro)
                    {
                        string codigo = tcMsgRetorno.Element(XName.Get("codigo", nsa))?.Value;
                        string mensagem1 = tcMsgRetorno.Element(XName.Get("mensagem", nsa))?.Value;
                        string correcao = tcMsgRetorno.Element(XName.Get("correcao", nsa))?.Value;

                        // Writes one line per returned message, for example "Código: E10 -
                        // Mensagem: x - Correção: y".
                        sbMensagem.AppendLine("Código: " + codigo + " - Mensagem: " + mensagem1 + " - Correção: " + correcao);
                    }

                    RetornoCancelamento.MensagemRetorno = sbMensagem.ToString();
                }
                else
                {
                    // XmlRetorno gets the Cancelamento element without indentation. If Confirmacao
                    // is absent, Sucesso keeps its earlier value, which is true unless a Fault was
                    // found.
                    RetornoCancelamento.XmlRetorno = canc.ToString(SaveOptions.DisableFormatting);

                    XElement confirmNFse = canc.Element(XName.Get("Confirmacao", nsa));

                    if (confirmNFse != null)
                    {
                        RetornoCancelamento.Sucesso = true;
                        RetornoCancelamento.MensagemRetorno = "NFSe cancelada com sucesso!";

                        XAttribute atrNFSe = confirmNFse.FirstAttribute;

                        XElement pedCanc = confirmNFse.Element(XName.Get("Pedido", nsa));
                        XElement dataCanc = confirmNFse.Element(XName.Get("DataHoraCancelamento", nsa));

                        XElement infCanc = pedCanc.Element(XName.Get("InfPedidoCancelamento"));

                        // DataHoraCancelamento is parsed with Convert.ToDateTime under the current
                        // culture. When it is absent, the current time is used.
                        RetornoCancelamento.Data = dataCanc != null ? Convert.ToDateTime(dataCanc.Value) : DateTime.Now;
                    }
                }
            }
        }

        /// <summary>
        /// Each call sets ServicePointManager.SecurityProtocol, which is process-wide and affects
        /// every later connection in the process. The SoapAction header is the service URL itself,
        /// and the certificate is sent for TLS client authentication.
        /// </summary>
        HttpWebRequest CriarWebRequest()
        {
            ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, Modelo.Entidades.EnumTipoSistema.ISSIntegra);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_urlWebService);
            request.Headers.Add("SoapAction", _urlWebService);
            request.ContentType = "text/xml;charset=\"utf-8\"";
            request.Accept = "text/xml";
            request.Method = "POST";

            request.ClientCertificates.Add(_certificateX509);

            return request;
        }

        /// <summary>
        /// Returns the message of ex followed by the innermost message. For example, "A" wrapping
        /// "B" wrapping "C" gives "A\r\nC\r\n" on Windows.
        /// </summary>
        private string TratarExcecao(Exception ex)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(ex.Message);

            if (ex.InnerException != null)
                sb.AppendLine(ObterTodasInnerException(ex.InnerException));
            else
                sb.AppendLine(ex.Message);

            return sb.ToString();
        }

        /// <summary>
        /// Recurses down the InnerException chain and returns only the message of the deepest
        /// exception. Intermediate messages are dropped.
        /// </summary>
        string ObterTodasInnerException(Exception ex)
        {
            string retornoErro = string.Empty;

            if (ex.InnerException != null)
                retornoErro = ObterTodasInnerException(ex.InnerException);
            else
                retornoErro = ex.Message;

            return retornoErro;
        }
    }
}
