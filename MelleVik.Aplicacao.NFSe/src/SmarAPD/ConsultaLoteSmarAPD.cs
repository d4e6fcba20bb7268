/*
 * Asks a SmarAPD NFS-e web service for the result of an RPS batch that was sent earlier, and turns
 * the XML answer into a RetornoConsultaLoteNFSe. The public entry point builds the SmarAPD header
 * and picks a transport by the emitter's schema version. ver_203 uses the Abrasf24 client with a
 * plain string call and answer elements that have no namespace. Every other version uses
 * NfseWSService with a header/data pair and answer elements in the ABRASF nfse namespace. Each
 * transport method stores the raw answer in _xmlRetornoConsulta, and the matching Obter method
 * parses it, so the transport call must come first. Failures in either step come out as
 * ApplicationException.
 */
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.WebServiceSmarApdSertaozinho;
using MelleVik.Aplicacao.NFSe.WSSmarApdSertaozinho;
using MelleVik.Modelo.Entidades;
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.NFSe.SmarAPD
{
    public class ConsultaLoteSmarAPD : IConsultaLoteXML
    {
        private readonly int _tipoAmbiente;
        private readonly string _urlWebService;
        private readonly X509Certificate2 _certificateX509;
        private readonly ConfiguracaoProxy _configProxy;
        private readonly Emitente _emitente;
        /// <summary>
        /// Written into the Protocolo element by MensagemXmlConsultaLote.
        /// </summary>
        private readonly string _numeroRecibo;
        /// <summary>
        /// Holds the raw answer XML from the most recent web service call on this instance. It is
        /// overwritten by each transport call and read by the Obter methods that follow.
        /// </summary>
        private string _xmlRetornoConsulta;

        /// <summary>
        /// Only stores the configuration. No network work happens until a query method runs.
        /// </summary>
        public ConsultaLoteSmarAPD(Emitente emitente, int tipoAmbiente, string urlWebService, X509Certificate2 certificado, ConfiguracaoProxy configProxy)
        {
            _tipoAmbiente = tipoAmbiente;
            _urlWebService = urlWebService;
            _certificateX509 = certificado;
            _configProxy = configProxy;
            _emitente = emitente;
            _numeroRecibo = string.Empty;
        }

        /// <summary>
        /// The caller supplies the complete request XML, which is sent unchanged as the data
        /// message. Every exception is wrapped again with its message and stack trace text. An
        /// ApplicationException from a transport method therefore ends up nested inside this
        /// message.
        /// </summary>
        public RetornoConsultaLoteNFSe ConsultarLoteXML(string xmlConsultaLote)
        {
            try
            {
                var cabecalho = new CabecalhoSmarAPD(TipoWebServiceSmarAPD.ConsultarLote);
                var xmlCabecalho = cabecalho.MensagemXml();

                // Only ver_203 takes the Abrasf24 path, and its answer is parsed by the V204
                // reader. Every other version value uses NfseWSService and the namespace-qualified
                // reader.
                if (_emitente.VersaoNfse == VersaoSchemaNfse.ver_203)
                {
                    ConsultaLoteWebServiceV204(xmlCabecalho, xmlConsultaLote);
                    return ObterRetornoConsultaLoteRpsV204();
                }

                ConsultaLoteWebService(xmlCabecalho, xmlConsultaLote);
                return ObterRetornoConsultaLoteRps();
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Ocorreram problemas ao consultar o lote rps. " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void ConsultaLoteWebService(string xmlCabecalho, string xmlConsultaLote)
        {
            try
            {
                // Registers a process-wide server certificate check that accepts the connection
                // only when no SSL policy errors were reported. Because += is used, each call adds
                // one more handler to the global ServicePointManager delegate.
                System.Net.ServicePointManager.ServerCertificateValidationCallback += delegate
                    (object obj, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors errors)
                {
                    return errors == System.Net.Security.SslPolicyErrors.None;
                };

                using (NfseWSService webService = new NfseWSService())
                {
                    webService.Url = _urlWebService;

                    // A proxy is set only when a configuration exists and UsaProxy is true. With
                    // UsaPorta, the proxy is Endereco plus PortaProxy. Otherwise WebProxy(address,
                    // true) bypasses the proxy for local addresses. Credentials are attached only
                    // when RequerAutenticacao is set and Usuario has non-whitespace text.
                    if (_configProxy != null && _configProxy.UsaProxy)
                    {
                        NetworkCredential credenciais = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                        IWebProxy proxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) :
                                                                    new WebProxy(_configProxy.Endereco.Trim(), true);

                        if (_configProxy.RequerAutenticacao)
                        {
                            if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                proxy.Credentials = credenciais;
                        }

                        webService.Proxy = proxy;
                    }

                    //insere o certificado digital do emitente na mensagem do web service
                    webService.ClientCertificates.Add(_certificateX509);

                    // The older service takes the header and the data as two separate strings in
                    // one input object. The answer XML comes back in outputXML.
                    var cabItens = new input()
                    {
                        nfseCabecMsg = xmlCabecalho,
                        nfseDadosMsg = xmlConsultaLote
                    };

                    var msgRetorno = webService.ConsultarLoteRps(cabItens);
                    _xmlRetornoConsulta = msgRetorno.outputXML;
                }
            }
            catch (Exception ex)
            {
                // TratarExcecoes turns the exception into message text. The new
                // ApplicationException carries only that text, with no inner exception.
                string mensagemErro = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagemErro);
            }
        }

        private void ConsultaLoteWebServiceV204(string xmlCabecalho, string xmlConsultaLote)
        {
            try
            {
                System.Net.ServicePointManager.ServerCertificateValidationCallback += delegate
                    (object obj, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors errors)
                {
                    return errors == System.Net.Security.SslPolicyErrors.None;
                };

                // Sets the process-wide TLS protocol for this municipality before the client
                // connects. It stays in effect for later requests in the process.
                System.Net.ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.Sertaozinho);

                using (Abrasf24 webService = new Abrasf24())
                {
                    webService.Url = _urlWebService;

                    if (_configProxy != null && _configProxy.UsaProxy)
                    {
                        NetworkCredential credenciais = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                        IWebProxy proxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) :
                                                                    new WebProxy(_configProxy.Endereco.Trim(), true);

                        if (_configProxy.RequerAutenticacao)
                        {
                            if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                proxy.Credentials = credenciais;
                        }

                        webService.Proxy = proxy;
                    }

                    //insere o certificado digital do emitente na mensagem do web service
                    webService.ClientCertificates.Add(_certificateX509);

                    // The 2.04 client takes only the data XML as a string and returns the answer
                    // XML directly. The header passed in is not sent on this path.
                    _xmlRetornoConsulta = webService.consultarLoteRps(xmlConsultaLote);
                }
            }
            catch (Exception ex)
            {
                string mensagemErro = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagemErro);
            }
        }

        /// <summary>
        /// Same version branch as ConsultarLoteXML, but the request XML is built here from the
        /// emitter data by MensagemXmlConsultaLote.
        /// </summary>
        private RetornoConsultaLoteNFSe ConsultaLote()
        {
            var cabecalho = new CabecalhoSmarAPD(TipoWebServiceSmarAPD.ConsultarLote);
            var xmlCabecalho = cabecalho.MensagemXml();

            try
            {
                if (_emitente.VersaoNfse == VersaoSchemaNfse.ver_203)
                {
                    ConsultaLoteWebServiceV204(xmlCabecalho, MensagemXmlConsultaLote());
                    return ObterRetornoConsultaLoteRpsV204();
                }

                ConsultaLoteWebService(xmlCabecalho, MensagemXmlConsultaLote());
                return ObterRetornoConsultaLoteRps();
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Ocorreram problemas ao consultar o lote rps. " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds the batch query request by concatenating strings. The provider is identified by
        /// CNPJ inside CpfCnpj and by municipal registration, and the batch by Protocolo.
        /// </summary>
        private string MensagemXmlConsultaLote()
        {
            StringBuilder mensagemXml = new StringBuilder();

            mensagemXml.AppendLine(
                @"<ConsultarLoteRpsEnvio xmlns=""http://www.abrasf.org.br/servico_consultar_lote_rps_envio.xsd"">");

            mensagemXml.AppendLine("<Prestador>");
            mensagemXml.AppendLine("<CpfCnpj>");
            mensagemXml.AppendLine("<Cnpj>" + _emitente.CNPJ + "</Cnpj>");
            mensagemXml.AppendLine("</CpfCnpj>");
            mensagemXml.AppendLine("<InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</InscricaoMunicipal>");
            mensagemXml.AppendLine("</Prestador>");

            mensagemXml.AppendLine("<Protocolo>" + _numeroRecibo + "</Protocolo>");

            mensagemXml.AppendLine("</ConsultarLoteRpsEnvio>");

            return mensagemXml.ToString();
        }

        /// <summary>
        /// Obtem o retorno da consulta do lote feito pelo consultar se chegou para terminar o processo
        /// e se o lote ficar pronto para uso.
        /// </summary>
        private RetornoConsultaLoteNFSe ObterRetornoConsultaLoteRps()
        {
            // XDocument.Parse throws on null or malformed text, and the outer catch wraps that
            // exception.
            var retorno = new RetornoConsultaLoteNFSe();

            //Primeiro montar o XmL que foi retornado
            var xDoc = XDocument.Parse(_xmlRetornoConsulta);

            //Resgata as informações do root do XML
            var xRoot = xDoc.Root;

            if (xRoot != null)
            {
                // Any ListaMensagemRetorno element marks the batch as processed with errors. If it
                // is absent, the reader expects ListaNfse to exist; if ListaNfse is missing,
                // Elements is called on null and throws NullReferenceException.
                if (xRoot.Element(XName.Get("ListaMensagemRetorno", "http://www.abrasf.org.br/nfse")) != null)
                {
                    var listMensagemRetorno = xRoot.Element(XName.Get("ListaMensagemRetorno", "http://www.abrasf.org.br/nfse"));

                    var itensMensagemRetorno = listMensagemRetorno.Elements(XName.Get("MensagemRetorno", "http://www.abrasf.org.br/nfse"));

                    if (itensMensagemRetorno != null)
                    {
                        foreach (var element in itensMensagemRetorno)
                        {
                            // Codigo and Mensagem must be present, or .Value throws. A missing
                            // Correcao only yields empty text. Two messages with codes A and B
                            // produce "Código: A - Mensagem: ... - Correção: ... Código: B - ...".
                            retorno.MensagemRetorno += $"Código: {element.Element(XName.Get("Codigo", "http://www.abrasf.org.br/nfse")).Value} - ";
                            retorno.MensagemRetorno += $"Mensagem: {element.Element(XName.Get("Mensagem", "http://www.abrasf.org.br/nfse")).Value} - ";
                            retorno.MensagemRetorno += $"Correção: {element.Element(XName.Get("Correcao", "http://www.abrasf.org.br/nfse"))?.Value} ";
                        }
                    }

                    // The error status is set even when the list holds no MensagemRetorno items.
                    retorno.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComErro;
                }
                else
                {
                    var listaNfse = xRoot.Element(XName.Get("ListaNfse", "http://www.abrasf.org.br/nfse"));

                    var compNfse = listaNfse.Elements(XName.Get("CompNfse", "http://www.abrasf.org.br/nfse"));

                    foreach (var element in compNfse)
                    {
                        // Each CompNfse is serialized without indentation, one string per note, in
                        // document order. A ListaNfse with no CompNfse leaves XmlNotas empty but
                        // still reports success.
                        retorno.XmlNotas.Add(element.ToString(SaveOptions.DisableFormatting));
                    }

                    retorno.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComSucesso;
                    // The result object is new, so this append produces exactly this text.
                    retorno.MensagemRetorno += "A Nota Fiscal está Autorizada";
                }
            }

            return retorno;
        }

        /// <summary>
        /// Same decision as ObterRetornoConsultaLoteRps, but the error elements are matched without
        /// a namespace. Codigo and Mensagem use ?., so missing children give empty text instead of
        /// throwing. A missing ListaNfse still throws on the success path.
        /// </summary>
        private RetornoConsultaLoteNFSe ObterRetornoConsultaLoteRpsV204()
        {
            var retorno = new RetornoConsultaLoteNFSe();

            var xDoc = XDocument.Parse(_xmlRetornoConsulta);

            //Resgata as informações do root do XML
            var xRoot = xDoc.Root;

            if (xRoot != null)
            {
                if (xRoot.Element(XName.Get("ListaMensagemRetorno")) != null)
                {
                    var listMensagemRetorno = xRoot.Element(XName.Get("ListaMensagemRetorno"));

                    var itensMensagemRetorno = listMensagemRetorno.Elements(XName.Get("MensagemRetorno"));

                    if (itensMensagemRetorno != null)
                    {
                        foreach (var element in itensMensagemRetorno)
                        {
                            retorno.MensagemRetorno += "Código: " + element.Element(XName.Get("Codigo"))?.Value + " - ";
                            retorno.MensagemRetorno += "Mensagem: " + element.Element(XName.Get("Mensagem"))?.Value + " - ";
                            retorno.MensagemRetorno += "Correção: " + element.Element(XName.Get("Correcao"))?.Value + " ";
                        }
                    }

                    retorno.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComErro;
                }
                else
                {
                    var listaNfse = xRoot.Element(XName.Get("ListaNfse"));

                    var compNfse = listaNfse.Elements(XName.Get("CompNfse"));

                    foreach (var element in compNfse)
                    {
                        retorno.XmlNotas.Add(element.ToString(SaveOptions.DisableFormatting));
                    }

                    retorno.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComSucesso;
                    retorno.MensagemRetorno += "A Nota Fiscal está Autorizada";
                }
            }

            return retorno;
        }
    }
}
