/*
 * Asks a municipal NFS-e web service about a submitted RPS batch and turns the reply into a
 * RetornoConsultaLoteNFSe, picking one of two protocols from the issuer's schema version.
 * ConsultarLoteXML dispatches: for siafi_2_04 it sends through CallDSFV204 and parses an
 * ABRASF-namespaced reply; for any other version it calls the LoteRpsService SOAP client and
 * parses a reply whose elements have no namespace. Each send step stores the raw reply in
 * _xmlRetornoConsulta and the matching parse step reads it, so the two must run in that order on
 * the same instance. Two public builders turn an internal request document into the outgoing
 * request XML for each protocol, filling issuer data from the Emitente.
 */
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.NFSe.DSF
{
    /// <summary>
    /// Keeps the last reply in an instance field between the send and parse steps, so two
    /// consultations running at once on one instance can overwrite each other's reply.
    /// </summary>
    public class ConsultaLoteDSF : IConsultaLoteXML, IConsultaLoteXmlDSF
    {
        private readonly int _tipoAmbiente;
        private readonly string _urlWebService;
        private readonly X509Certificate2 _certificateX509;
        private readonly ConfiguracaoProxy _configProxy;
        private readonly Emitente _emitente;
        /// <summary>
        /// Raw reply text written by ConsultaLoteWebService or ConsultaLoteWebServiceV204 and read
        /// by the matching parse method; it stays null until a send succeeds.
        /// </summary>
        private string _xmlRetornoConsulta;

        public ConsultaLoteDSF(Emitente emitente, int tipoAmbiente, string urlWebService, X509Certificate2 certificateX509,
            ConfiguracaoProxy configProxy)
        {
            _tipoAmbiente = tipoAmbiente;
            _urlWebService = urlWebService;
            _certificateX509 = certificateX509;
            _configProxy = configProxy;
            _emitente = emitente;
        }

        /// <summary>
        /// Any exception from either path is wrapped again, including the ApplicationException
        /// already produced by the legacy send step. The caller gets one ApplicationException whose
        /// message embeds the inner message and stack trace. A legacy reply that fails to parse
        /// does not throw; it comes back as a result with Erro still true.
        /// </summary>
        public RetornoConsultaLoteNFSe ConsultarLoteXML(string xmlConsultaLote)
        {
            try
            {
                // This one check picks both the transport and the reply format, so a new schema
                // version that needs the ABRASF format must be added here.
                if (_emitente.VersaoNfse == VersaoSchemaNfse.siafi_2_04)
                {
                    ConsultaLoteWebServiceV204(xmlConsultaLote);
                    return ObterRetornoConsultaLoteRpsV204();
                }
                else
                {
                    ConsultaLoteWebService(xmlConsultaLote);
                    return ObterRetornoConsultaLoteRps();
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format("Ocorreram problemas ao consultar o lote rps. {0}{1}{2}",
                    ex.Message, Environment.NewLine, ex.StackTrace));
            }
        }

        private void ConsultaLoteWebService(string xmlConsultaLote)
        {
            try
            {
                // ServicePointManager.SecurityProtocol is process-wide, so this setting also
                // applies to every later HTTP connection made in the process.
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.DSF);

                using (LoteRpsService loteRpsService = new LoteRpsService())
                {
                    loteRpsService.Url = _urlWebService;

                    // A proxy is applied only when a configuration exists and UsaProxy is set.
                    // UsaPorta chooses between an explicit port and the address alone, with local
                    // addresses bypassing the proxy.
                    if (_configProxy != null && _configProxy.UsaProxy)
                    {
                        var proxyCredencial = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                        var proxyServer = _configProxy.UsaPorta
                            ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                            : new WebProxy(_configProxy.Endereco.Trim(), true);

                        // Credentials are attached only when authentication is required and the
                        // user name has a non-blank character; otherwise the proxy is used without
                        // credentials. An empty password is still sent.
                        if (_configProxy.RequerAutenticacao)
                            if (!string.IsNullOrEmpty(_configProxy.Usuario) &&
                                _configProxy.Usuario.Trim().Length > 0)
                                proxyServer.Credentials = proxyCredencial;

                        loteRpsService.Proxy = proxyServer;
                    }

                    // The certificate is added before the call so the SOAP request presents it as
                    // the TLS client certificate.
                    loteRpsService.ClientCertificates.Add(_certificateX509);
                    _xmlRetornoConsulta = loteRpsService.consultarLote(xmlConsultaLote);
                }
            }
            catch (Exception ex)
            {
                // TratarMensagensErro turns the exception into text, and the new
                // ApplicationException does not keep the original as its inner exception.
                var msg = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(msg);
            }
        }

        /// <summary>
        /// The result starts with Erro = true, and only a ListaNFSe containing ConsultaNFSe clears
        /// it. If the reply does not parse, the method returns early with the parser message, no
        /// XmlNotas entries and Situacao left at its default.
        /// </summary>
        private RetornoConsultaLoteNFSe ObterRetornoConsultaLoteRps()
        {
            RetornoConsultaLoteNFSe retornoConsultaLoteRps = new RetornoConsultaLoteNFSe
            {
                Erro = true
            };

            XDocument xmlDoc = null;
            XElement rootElement = null;
            try
            {
                xmlDoc = XDocument.Parse(_xmlRetornoConsulta);
                rootElement = xmlDoc.Root;
            }
            catch (Exception ex)
            {
                StringBuilder message = new StringBuilder();
                message.Append("Erro ao ler retorno da Prefeitura: ");
                message.Append(ex.InnerException != null
                    ? ex.Message + " - " + ex.InnerException.Message
                    : ex.Message);
                retornoConsultaLoteRps.MensagemRetorno = message.ToString();

                return retornoConsultaLoteRps;
            }

            if (rootElement != null)
            {
                var msg = string.Empty;
                // The whole reply root is stored unformatted even when it only holds errors, so a
                // non-empty XmlNotas here does not mean notes were issued.
                retornoConsultaLoteRps.XmlNotas.Add(rootElement.ToString(SaveOptions.DisableFormatting));

                // Elements returns an empty sequence when nothing matches, so zero or more Erros
                // blocks are handled. Element reads only the first Erro inside each block.
                var erro = rootElement.Elements(XName.Get("Erros", ""));
                if (erro != null)
                {
                    foreach (var item in erro)
                    {
                        var erroElement = item.Element(XName.Get("Erro", ""));
                        if (erroElement != null)
                        {
                            var codigoElement = erroElement.Element(XName.Get("Codigo", "")) ?? erroElement.Element(XName.Get("Codigo"));
                            var descricaoElement = erroElement.Element(XName.Get("Descricao", "")) ?? erroElement.Element(XName.Get("Descricao"));
                            msg += "Código: " + (codigoElement != null ? codigoElement.Value : string.Empty) + " - ";
                            msg += "Descrição: " + (descricaoElement != null ? descricaoElement.Value : string.Empty) + "  ";
                            retornoConsultaLoteRps.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComErro;
                        }
                    }
                }

                // Situacao is set once per alert, and the last alert processed wins over earlier
                // alerts and over any Erros. For example, alerts 100 then 203 give NaoProcessado,
                // while 203 then 100 give ProcessadoComErro.
                var alertas = rootElement.Elements(XName.Get("Alertas", ""));
                if (alertas != null)
                {
                    foreach (var item in alertas)
                    {
                        var alertaElement = item.Element(XName.Get("Alerta", ""));
                        if (alertaElement != null)
                        {
                            var codigoElement = alertaElement.Element(XName.Get("Codigo", "")) ?? alertaElement.Element(XName.Get("Codigo"));
                            var descricaoElement = alertaElement.Element(XName.Get("Descricao", "")) ?? alertaElement.Element(XName.Get("Descricao"));
                            msg += "Código: " + (codigoElement != null ? codigoElement.Value : string.Empty) + " - ";
                            msg += "Descrição: " + (descricaoElement != null ? descricaoElement.Value : string.Empty) + " ";
                            if (codigoElement != null && codigoElement.Value == "203")
                            {
                                retornoConsultaLoteRps.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.NaoProcessado;
                            }
                            else
                            {
                                retornoConsultaLoteRps.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComErro;
                            }

                        }
                    }
                }

                // This check runs last, so a ConsultaNFSe entry overrides any situation set by
                // errors or alerts. The success text is then appended after any error or alert
                // text already in msg.
                var listaNfseElememt = rootElement.Element(XName.Get("ListaNFSe", ""));
                if (listaNfseElememt != null)
                {
                    var consultaNfseElement = listaNfseElememt.Element(XName.Get("ConsultaNFSe", ""));
                    if (consultaNfseElement != null)
                    {
                        retornoConsultaLoteRps.Erro = false;
                        msg += "Lote Processado com sucesso. Faça a consulta do RPS pra obter os dados da nota";
                        retornoConsultaLoteRps.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComSucesso;
                    }
                }

                // MensagemRetorno is assigned only when the reply had a root element.
                retornoConsultaLoteRps.MensagemRetorno = msg;
            }

            return retornoConsultaLoteRps;
        }

        /// <summary>
        /// The SOAP operation and request header names are passed to CallDSFV204, which does the
        /// transport. Unlike the legacy path, this method does not set the security protocol and
        /// does not translate the error message. The proxy is built with the same rules.
        /// </summary>
        private void ConsultaLoteWebServiceV204(string xmlConsultaLote)
        {
            try
            {
                var metodo = "ConsultarLoteRps";
                var nomeCabecalho = "ConsultarLoteRpsRequest";
                IWebProxy proxyServer = null;
                if (_configProxy != null && _configProxy.UsaProxy)
                {
                    var proxyCredencial = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                    proxyServer = _configProxy.UsaPorta
                        ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                        : new WebProxy(_configProxy.Endereco.Trim(), true);

                    if (_configProxy.RequerAutenticacao)
                        if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                            proxyServer.Credentials = proxyCredencial;
                }

                // The reply is stored for ObterRetornoConsultaLoteRpsV204, which ConsultarLoteXML
                // calls next.
                _xmlRetornoConsulta = CallDSFV204.ComunicarWebService(metodo, nomeCabecalho, xmlConsultaLote,
                    _urlWebService, _certificateX509, proxyServer);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Every element is looked up in the ABRASF namespace, so a reply that uses a different or
        /// no namespace matches nothing here. Erro is never assigned in this method.
        /// </summary>
        private RetornoConsultaLoteNFSe ObterRetornoConsultaLoteRpsV204()
        {
            RetornoConsultaLoteNFSe retornoConsultaLoteRps = new RetornoConsultaLoteNFSe();
            var url = "http://www.abrasf.org.br/nfse.xsd";

            try
            {
                XDocument xDoc = XDocument.Parse(_xmlRetornoConsulta);
                XElement root = xDoc.Root;

                if (root != null)
                {
                    // ListaMensagemRetornoLote is tried first, then ListaMensagemRetorno. Either
                    // one means the batch is not treated as successful, even if ListaNfse is also
                    // present.
                    var xMensagemRetornoLoteElem = root.Element(XName.Get("ListaMensagemRetornoLote", url));
                    if (xMensagemRetornoLoteElem == null)
                        xMensagemRetornoLoteElem = root.Element(XName.Get("ListaMensagemRetorno", url));

                    if (xMensagemRetornoLoteElem != null)
                    {
                        var xMensagemRetornoElemList =
                            xMensagemRetornoLoteElem.Elements(XName.Get("MensagemRetorno", url));
                        bool erroComProtocol = false;
                        string codigoErro = string.Empty;
                        string mensagemErro = string.Empty;
                        string correcaoErro = string.Empty;
                        if (xMensagemRetornoElemList != null)
                        {
                            foreach (var item in xMensagemRetornoElemList)
                            {
                                // A missing child gives null through ?.Value, and string
                                // concatenation below renders null as empty text.
                                codigoErro = item.Element(XName.Get("Codigo", url))?.Value;
                                mensagemErro = item.Element(XName.Get("Mensagem", url))?.Value;
                                correcaoErro = item.Element(XName.Get("Correcao", url))?.Value;
                                // A default correction text is supplied only for code 99999, and
                                // only when the service sent no Correcao of its own.
                                if (string.IsNullOrEmpty(correcaoErro))
                                    if ("99999".Equals(codigoErro))
                                        correcaoErro = "Aguarde alguns minutos e consulte novamente";

                                // Each message is appended with a trailing space, so several
                                // messages end up on one line in the order received.
                                retornoConsultaLoteRps.MensagemRetorno +=
                                    "Código: " + codigoErro + " - " +
                                    "Mensagem: " + mensagemErro + " - " +
                                    "Correção: " + correcaoErro + " ";
                                // Codes E178, L999 and 99999 mark the batch as still pending
                                // (NaoProcessado) rather than rejected. The flag is never reset,
                                // so one such code anywhere in the list is enough: for [E10, E178]
                                // the result is NaoProcessado.
                                if (!string.IsNullOrEmpty(codigoErro))
                                    if (codigoErro.Equals("E178") || codigoErro.Equals("L999") ||
                                        codigoErro.Equals("99999"))
                                        erroComProtocol = true;
                            }
                        }

                        if (erroComProtocol)
                            retornoConsultaLoteRps.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.NaoProcessado;
                        else
                            retornoConsultaLoteRps.Situacao =
                                RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComErro;
                    }
                    else
                    {
                        //Sucesso consulta
                        var listaNotasElement = root.Element(XName.Get("ListaNfse", url));
                        // Each CompNfse is stored unformatted as its own XmlNotas entry. A
                        // ListaNfse with no CompNfse still yields ProcessadoComSucesso, with an
                        // empty list.
                        var listaNfse = listaNotasElement.Elements(XName.Get("CompNfse", url));

                        foreach (var itemNf in listaNfse)
                        {
                            retornoConsultaLoteRps.XmlNotas.Add(itemNf.ToString(SaveOptions.DisableFormatting));
                        }
                        retornoConsultaLoteRps.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComSucesso;
                        retornoConsultaLoteRps.MensagemRetorno += "Nota Fiscal está autorizada";
                    }
                }

                return retornoConsultaLoteRps;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Expects the request root to contain ConsultarNfseRpsEnvio, and that element to contain
        /// Prestador and IdentificacaoRps, all in the internal namespace. It throws if any of these
        /// is missing. The legacy request is built by string concatenation with the issuer's CNPJ
        /// taken from the Emitente.
        /// </summary>
        public string ObterXmlConsultaLoteDSF(string xmlConsultaLote)
        {
            try
            {
                //Obter namespaces
                var msgrecNamespace = "http://www.ixvinia.com.br/HostNFe";
                var lote = "http://localhost:8080/WsNFe2/lote";
                var tipos = "http://localhost:8080/WsNFe2/tp";
                var xsi = "http://www.w3.org/2001/XMLSchema-instance";
                var schemaLocation = "http://localhost:8080/WsNFe2/lote  http://localhost:8080/WsNFe2/xsd/ReqConsultaLote.xsd";

                XDocument xDoc = XDocument.Parse(xmlConsultaLote);
                XElement root = xDoc.Root;
                // Element searches the root's children, so ConsultarNfseRpsEnvio must be a child
                // of the root, not the root itself.
                var consultarNfseRpsEnvioEl = root.Element(XName.Get("ConsultarNfseRpsEnvio", msgrecNamespace));

                if (consultarNfseRpsEnvioEl == null) throw new ApplicationException("Não foi encontrado o elemento ConsultarNfseRpsEnvio: " + xmlConsultaLote);

                var prestadorEl = consultarNfseRpsEnvioEl.Element(XName.Get("Prestador", msgrecNamespace));
                var identificacaoRpsEl = consultarNfseRpsEnvioEl.Element(XName.Get("IdentificacaoRps", msgrecNamespace));

                if (prestadorEl == null) throw new ApplicationException("Não foi encontrado o elemento Prestador: " + xmlConsultaLote);
                if (identificacaoRpsEl == null) throw new ApplicationException("Não foi encontrado o elemento IdentificacaoRps: " + xmlConsultaLote);

                // A missing Ixvinia_CodSiafiPrestador or CodVerificacao gives null, which produces
                // an empty element such as <CodCidade></CodCidade> rather than an error.
                var codSiafiPrestador = prestadorEl.Element(XName.Get("Ixvinia_CodSiafiPrestador", msgrecNamespace))?.Value;
                var codVerificacao = identificacaoRpsEl.Element(XName.Get("CodVerificacao", msgrecNamespace))?.Value;

                //Montar XML de Consulta
                StringBuilder xmlConsultaLoteDSF = new StringBuilder();

                // The declaration claims UTF-8, but the method returns a .NET string. The actual
                // byte encoding depends on how the caller writes it out.
                xmlConsultaLoteDSF.AppendLine(@"<?xml version=""1.0"" encoding=""UTF-8""?>");
                xmlConsultaLoteDSF.Append(@"<ns1:ReqConsultaLote xmlns:ns1=""" + lote + @""" xmlns:tipos=""" + tipos + @"""");
                xmlConsultaLoteDSF.AppendLine(@" xmlns:xsi=""" + xsi + @""" xsi:schemaLocation=""" + schemaLocation + @""">");
                xmlConsultaLoteDSF.AppendLine(@"<Cabecalho>");
                xmlConsultaLoteDSF.AppendLine(@"<CodCidade>" + codSiafiPrestador + "</CodCidade>");
                xmlConsultaLoteDSF.AppendLine(@"<CPFCNPJRemetente>" + _emitente.CNPJ + "</CPFCNPJRemetente>");
                xmlConsultaLoteDSF.AppendLine(@"<Versao>1</Versao>");
                // The verification code from the internal request is sent as the batch number.
                xmlConsultaLoteDSF.AppendLine(@"<NumeroLote>" + codVerificacao + "</NumeroLote>");
                xmlConsultaLoteDSF.AppendLine(@"</Cabecalho>");
                xmlConsultaLoteDSF.AppendLine(@"</ns1:ReqConsultaLote>");

                return xmlConsultaLoteDSF.ToString();
            }
            catch (Exception ex)
            {
                // The specific "element not found" exceptions thrown above are caught here too, so
                // their text reaches the caller with this prefix added. The stack trace and inner
                // exception are not kept.
                throw new ApplicationException("Erro ao obter Xml Consulta Lote DSF: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs the same structure checks as the legacy builder, but the Prestador block comes from
        /// the Emitente's CNPJ and InscricaoMunicipal rather than from the request. The output has
        /// no XML declaration and uses the ABRASF namespace as its default.
        /// </summary>
        public string ObterXmlConsultaLoteDSFAbrasfV204(string xmlConsultaLote)
        {
            var msgrecNamespace = "http://www.ixvinia.com.br/HostNFe";
            var url = "http://www.abrasf.org.br/nfse.xsd";
            var url_nfe = "http://www.w3.org/2000/09/xmldsig#";

            try
            {
                XDocument xDoc = XDocument.Parse(xmlConsultaLote);
                XElement root = xDoc.Root;
                var loteRpsEl = root.Element(XName.Get("ConsultarNfseRpsEnvio", msgrecNamespace));

                if (loteRpsEl == null) throw new ApplicationException("Não foi encontrado o elemento ConsultarNfseRpsEnvio: " + xmlConsultaLote);

                var prestadorEl = loteRpsEl.Element(XName.Get("Prestador", msgrecNamespace));
                var identificacaoRpsEl = loteRpsEl.Element(XName.Get("IdentificacaoRps", msgrecNamespace));

                if (prestadorEl == null) throw new ApplicationException("Não foi encontrado o elemento Prestador: " + xmlConsultaLote);
                if (identificacaoRpsEl == null) throw new ApplicationException("Não foi encontrado o elemento IdentificacaoRps: " + xmlConsultaLote);

                var codVerificacao = identificacaoRpsEl.Element(XName.Get("CodVerificacao", msgrecNamespace))?.Value;

                StringBuilder xmlNotaFiscal = new StringBuilder();

                xmlNotaFiscal.AppendLine(@"<ConsultarLoteRpsEnvio xmlns=""" + url + @""" xmlns:ns2=""" + url_nfe + @""">");
                xmlNotaFiscal.AppendLine(@"<Prestador>");
                xmlNotaFiscal.AppendLine(@"<CpfCnpj>");
                xmlNotaFiscal.AppendLine(@"<Cnpj>" + _emitente.CNPJ + "</Cnpj>");
                xmlNotaFiscal.AppendLine(@"</CpfCnpj>");
                xmlNotaFiscal.AppendLine(@"<InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</InscricaoMunicipal>");
                xmlNotaFiscal.AppendLine(@"</Prestador>");
                // CodVerificacao from the internal request is sent as the Protocolo; if it is
                // missing, an empty Protocolo element is written.
                xmlNotaFiscal.AppendLine(@"<Protocolo>" + codVerificacao + "</Protocolo>");
                xmlNotaFiscal.AppendLine(@"</ConsultarLoteRpsEnvio>");

                return xmlNotaFiscal.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
