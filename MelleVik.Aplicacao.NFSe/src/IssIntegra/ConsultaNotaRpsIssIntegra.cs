/*
 * Looks up a service invoice by RPS number and series through a SOAP web service and returns the
 * result as a RetornoConsultaNFSe. ConsultarNFseRps builds the request from the number, the series
 * and emitter data. ConsultarNFseRpsXml sends caller-supplied XML, such as the output of
 * ConverteXmlConsultaNFSePorRps, which maps a standard-layout document onto the same builder. Both
 * go through ComunicarWebServiceConsulta, which wraps the XML in an envelope, posts it with the
 * client certificate and passes the reply to ObterRespostaConsultaNfsePorRps. That method stores
 * its verdict in RetornoConsulta, which the public methods return. Transport and parsing failures
 * reach the caller as ApplicationException.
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
using System.Net.Http;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.NFSe.IssIntegra
{
    public class ConsultaNotaRpsIssIntegra : IConsultaNotaRpsNFSe, IConverteXmlNFSePadrao
    {
        private readonly string _urlWebService;
        private readonly X509Certificate2 _certificateX509;
        /// <summary>
        /// First certificate in the emitter's list, or null if the list is empty. If
        /// ListaDeCertificados is null, FirstOrDefault throws ArgumentNullException and the
        /// constructor fails.
        /// </summary>
        private readonly Certificado _certificado;
        /// <summary>
        /// Cast from an int without range checks. Only Homologacao selects the test namespace when
        /// replies are parsed.
        /// </summary>
        private readonly TipoAmbiente _tipoAmbiente;
        private readonly Emitente _emitente;
        private readonly ConfiguracaoProxy _configProxy;
        /// <summary>
        /// Replaced by a new object on every parsed reply. It is null before the first query.
        /// </summary>
        private RetornoConsultaNFSe RetornoConsulta;
        private NotaFiscalServico NotaFiscal;

        /// <summary>
        /// Stores settings only. No request is made until one of the query methods is called.
        /// </summary>
        public ConsultaNotaRpsIssIntegra(Emitente emitente, int tipoAmbiente, string urlWebService, X509Certificate2 certificateX509, ConfiguracaoProxy configProxy)
        {
            _emitente = emitente;
            _urlWebService = urlWebService;
            _configProxy = configProxy;
            _certificateX509 = certificateX509;
            _tipoAmbiente = (TipoAmbiente)tipoAmbiente;
            _certificado = _emitente.ListaDeCertificados.FirstOrDefault();
        }

        /// <summary>
        /// The number is written with int.ToString, so 15 becomes &lt;Numero&gt;15&lt;/Numero&gt;.
        /// </summary>
        public RetornoConsultaNFSe ConsultarNFseRps(int numeroRps, string serie)
        {
            try
            {
                string xmlSolicitanteNfsePorRps = GerarXmlConsultaRps(numeroRps.ToString(), serie);
                ComunicarWebServiceConsulta(xmlSolicitanteNfsePorRps);

                return RetornoConsulta;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// xmlConsulta is placed verbatim inside the ConsultarNfsePorRps element. It must be
        /// well-formed element content, or LoadXml in ComunicarWebServiceConsulta throws and the
        /// caller gets an ApplicationException.
        /// </summary>
        public RetornoConsultaNFSe ConsultarNFseRpsXml(string xmlConsulta)
        {
            try
            {
                ComunicarWebServiceConsulta(xmlConsulta);

                return RetornoConsulta;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Every exception raised while building, sending or reading ends in the outer catch and
        /// becomes an ApplicationException.
        /// </summary>
        void ComunicarWebServiceConsulta(string xmlConsulta)
        {
            try
            {
                HttpWebRequest request = CriarWebRequest();

                // Parsing the text envelope with LoadXml rejects malformed XML before a connection
                // is opened. Save then writes the document with a UTF-8 declaration.
                StringBuilder concatena = new StringBuilder();
                concatena.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                concatena.AppendLine("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"");
                concatena.AppendLine("xmlns:api=\"https://passos-mg.issintegra.com.br/webservices/abrasf/api\">");                                
                concatena.AppendLine("<soap:Body>");
                concatena.AppendLine("<api:ConsultarNfsePorRps>");
                concatena.Append(xmlConsulta);
                concatena.AppendLine("</api:ConsultarNfsePorRps>");                
                concatena.AppendLine("</soap:Body>");                
                concatena.AppendLine("</soap:Envelope>");

                XmlDocument soapEnvelopeXml = new XmlDocument();
                soapEnvelopeXml.LoadXml(concatena.ToString());

                using (Stream stream = request.GetRequestStream())
                {
                    soapEnvelopeXml.Save(stream);
                }

                // An exception with an inner exception is replaced by one carrying the
                // TratarExcecao text. Other exceptions are rethrown unchanged. Both pass through
                // the outer catch.
                try
                {
                    using (WebResponse response = request.GetResponse())
                    {                        
                        using (StreamReader rd = new StreamReader(response.GetResponseStream()))
                        {
                            string result = rd.ReadToEnd();
                            ObterRespostaConsultaNfsePorRps(result);
                        }
                    }
                }
                catch(Exception ex)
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
                // The message becomes whatever TratarMensagensErro.TratarExcecoes returns for the
                // exception.
                string mensagem = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagem);
            }
        }

        /// <summary>
        /// Outcome rules, checked in order. A missing Body or missing ConsultarNfseRpsResposta sets
        /// Erro with "not found" text. Any child of ListaMensagemRetorno sets Erro with one line
        /// per message. Otherwise, a CompNfse element gives the invoice XML and an "authorized"
        /// message. If none of these apply, Erro is set.
        /// </summary>
        void ObterRespostaConsultaNfsePorRps(string result)
        {
            string ns = "http://schemas.xmlsoap.org/soap/envelope/";
            string nsa = string.Empty;
            // Homologacao selects urn:IssIntelHomologacao, and every other environment selects
            // urn:IssIntel. Every lookup below the Body uses this namespace.
            if (_tipoAmbiente == TipoAmbiente.Homologacao) nsa = "urn:IssIntelHomologacao"; else nsa = "urn:IssIntel";

            XDocument xDoc = XDocument.Parse(result);

            XElement root = xDoc.Root;
            XElement envelope = root.Element(XName.Get("Body", ns));

            RetornoConsulta = new RetornoConsultaNFSe
            {
                Erro = false
            };

            if (envelope == null)
            {
                RetornoConsulta.Erro = true;
                RetornoConsulta.MensagemRetorno = "Não encontrado xml de Resposta";
                RetornoConsulta.XmlNotas = string.Empty;
            }
            else
            {
                XElement consultarNFse = envelope.Element(XName.Get("ConsultarNfseRpsResposta", nsa));

                if (consultarNFse == null)
                {
                    RetornoConsulta.Erro = true;
                    RetornoConsulta.MensagemRetorno = "Não encontrado xml de Resposta";
                    RetornoConsulta.XmlNotas = string.Empty;
                }
                else
                {
                    XElement infNFSe = consultarNFse.Element(XName.Get("CompNfse", nsa));
                    XElement listaMSG = consultarNFse.Element(XName.Get("ListaMensagemRetorno", nsa));

                    IEnumerable<XElement> msgRetErro = listaMSG?.Elements();

                    // Any child element of ListaMensagemRetorno counts as an error, even one
                    // without codigo or mensagem. Missing parts print as empty text.
                    if (msgRetErro != null && msgRetErro.Any())
                    {
                        StringBuilder sb = new StringBuilder();

                        foreach (XElement element in msgRetErro)
                        {
                            XElement codigo = element.Element(XName.Get("codigo", nsa));
                            XElement mensagem = element.Element(XName.Get("mensagem", nsa));
                            XElement correcao = element.Element(XName.Get("correcao", nsa));

                            // Produces one line per message, for example "Código: E160 - Motivo: x
                            // - Correção: y".
                            sb.Append("Código: " + codigo?.Value + " - ");
                            sb.Append("Motivo: " + mensagem?.Value + " - ");
                            sb.AppendLine("Correção: " + correcao?.Value);
                        }

                        RetornoConsulta.Erro = true;
                        RetornoConsulta.MensagemRetorno = sb.ToString();
                        RetornoConsulta.XmlNotas = string.Empty;
                    }
                    else
                    {
                        if (infNFSe != null)
                        {
                            // The whole CompNfse element is kept without indentation, and XmlNotas
                            // is the only output that carries the invoice itself.
                            RetornoConsulta.XmlNotas = infNFSe.ToString(SaveOptions.DisableFormatting);
                            RetornoConsulta.MensagemRetorno = "A Nota Fiscal está autorizada";
                        }
                        else
                        {
                            RetornoConsulta.Erro = true;
                            RetornoConsulta.MensagemRetorno = "Não encontrado elemento da Nota na consulta";
                            RetornoConsulta.XmlNotas = string.Empty;
                        }
                    }
                }
            }
        }

        public void SetarNotaFiscal(NotaFiscalServico notaFiscalServico)
        {
            NotaFiscal = notaFiscalServico;
        }

        void SetarConsultarNfseRpsEnvio(string xml)
        {
            try
            {
                string ns = "http://www.ixvinia.com.br/HostNFe";

                XDocument xDoc = XDocument.Parse(xml, LoadOptions.None);

                XElement root = xDoc.Root;

                XElement eleIdRps = root.Element(XName.Get("IdentificacaoRps", ns));

                XElement nPrestador = eleIdRps.Element(XName.Get("Numero", ns));
                XElement sPrestador = eleIdRps.Element(XName.Get("Serie", ns));
                XElement tpPrestador = eleIdRps.Element(XName.Get("Tipo", ns));
            }
            catch (Exception ex)
            {
                // An exception that wraps another is replaced by one whose message joins both
                // messages with " - ".
                if (ex.InnerException != null)
                    throw new Exception(ex.Message + " - " + ex.InnerException.Message);
                else
                    throw ex;
            }
        }

        /// <summary>
        /// Each call resets the process-wide ServicePointManager.SecurityProtocol. The service URL
        /// also serves as the SoapAction header, and the client certificate is attached for TLS
        /// client authentication.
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
        /// Returns true only when the text contains an XML declaration and the part from it parses
        /// as an envelope with a Body holding a Fault in the environment namespace. Parse errors
        /// return false.
        /// </summary>
        private bool TratarInnerException(string mensagem)
        {
            if (!mensagem.Contains("<?xml")) return false;

            string ns = "http://schemas.xmlsoap.org/soap/envelope/";
            string nsa = _tipoAmbiente == TipoAmbiente.Homologacao ? "urn:IssIntelHomologacao" : "urn:IssIntel";

            int inicioXml = mensagem.IndexOf("<?xml");
            int finalXml = mensagem.IndexOf("</env:Envelope>");

            // Takes the text from "<?xml" up to two characters before the end. For a 100-character
            // message whose declaration starts at index 10, it keeps 88 characters.
            string xmlInner = mensagem.Substring(inicioXml, (mensagem.Length - inicioXml)-2);

            try
            {
                XDocument xDoc = XDocument.Parse(xmlInner);

                XElement root = xDoc.Root;
                XElement envelope = root.Element(XName.Get("Body", ns));

                if (envelope == null) return false;

                XElement fault = envelope.Element(XName.Get("Fault", nsa));

                if (fault == null) return false;

                XElement code = fault.Element(XName.Get("Code", nsa));
                XElement reason = fault.Element(XName.Get("Reason", nsa));
                XElement detail = fault.Element(XName.Get("Detail", nsa));

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Prestador and IdentificacaoRps must be direct children of the root in the standard
        /// namespace, otherwise an ApplicationException quotes the whole input. Only Numero and
        /// Serie are carried over. The Prestador data is rebuilt from the emitter.
        /// </summary>
        public string ConverteXmlConsultaNFSePorRps(string _xmlConsultaPadrao)
        {
            string ns = "http://www.ixvinia.com.br/HostNFe";

            XDocument xDoc = XDocument.Parse(_xmlConsultaPadrao);

            XElement root = xDoc.Root;

            if (root == null) throw new ApplicationException(string.Format("Não foi possível determinar elemento ConsultarNfseRpsEnvio: {0}", _xmlConsultaPadrao));

            XElement eleConsNFSe = root.Element(XName.Get("Prestador", ns));
            XElement eleIdRps = root.Element(XName.Get("IdentificacaoRps", ns));

            if (eleConsNFSe == null) throw new ApplicationException(string.Format("Não foi possível determinar elemento Prestador: {0}", _xmlConsultaPadrao));
            if (eleIdRps == null) throw new ApplicationException(string.Format("Não foi possível determinar elemento IdentificacaoRps: {0}", _xmlConsultaPadrao));

            // A missing Numero or Serie yields null, which GerarXmlConsultaRps writes as an empty
            // element.
            string numNota = eleIdRps.Element(XName.Get("Numero", ns))?.Value;
            string serie = eleIdRps.Element(XName.Get("Serie", ns))?.Value;
            string tipo = eleIdRps.Element(XName.Get("Tipo", ns))?.Value;

            return GerarXmlConsultaRps(numNota, serie);
        }

        /// <summary>
        /// Tipo is always written as 1. Values are concatenated without XML escaping, so '&amp;' or
        /// '&lt;' in them breaks the envelope parse in ComunicarWebServiceConsulta.
        /// </summary>
        private string GerarXmlConsultaRps(string NumeroRps, string Serie)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<ConsultarNfseRpsEnvio>");
            sb.AppendLine("<IdentificacaoRps>");
            sb.AppendLine("<Numero>" + NumeroRps + "</Numero>");
            sb.AppendLine("<Serie>" + Serie + "</Serie>");
            sb.AppendLine("<Tipo>1</Tipo>");
            sb.AppendLine("</IdentificacaoRps>");
            sb.AppendLine("<Prestador>");
            sb.AppendLine("<Cnpj>" + _emitente.CNPJ + "</Cnpj>");
            sb.AppendLine("<InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</InscricaoMunicipal>");
            sb.AppendLine("</Prestador>");            
            sb.AppendLine("</ConsultarNfseRpsEnvio>");

            return sb.ToString();
        }
        /// <summary>
        /// Returns the outer message followed by the innermost one. For example, "A" wrapping "B"
        /// wrapping "C" yields the lines "A" and "C".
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
        /// Follows InnerException recursively to the last exception in the chain and returns only
        /// its message.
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
