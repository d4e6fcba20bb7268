/*
 * Cancels an issued service invoice through one of three SOAP web-service flows and turns the
 * service's XML reply into a RetornoCancelamentoNFSe. CancelarNFse picks the flow: one hard-coded
 * issuer CNPJ goes to CancelarNFseGissOnline, issuers on schema v204 go to
 * CancelarNFseGissOnLineV204, and all others take the default path, which signs and schema-checks
 * the request before sending it. Each flow signs _xmlCancelamento with the certificate, sets the
 * process-wide TLS protocol, builds the homologation or production client with an optional proxy,
 * and stores the raw reply in _xmlRetorno. RetirarCaracteresEspeciais then rewrites that reply in
 * place, and only after that does ObterRetornoCancelamento or ObterRetornoCancelamentoV204 read
 * it. For v204 issuers, ConverteXmlCancelaNFSePadrao rewrites _xmlCancelamento into the v204
 * layout, and it has to run before CancelarNFse for the signed request to use that layout.
 */
using System;
using System.Text;
using System.Xml.Linq;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.Schema;
using MelleVik.Modelo.Entidades;
using MelleVik.Aplicacao.NFSe.Schema.Ginfes;

namespace MelleVik.Aplicacao.NFSe.Ginfes
{
    /// <summary>
    /// One instance serves one cancellation: the constructor fixes issuer, environment, endpoint,
    /// certificate and proxy, while _xmlCancelamento and _xmlRetorno are overwritten by the
    /// conversion and by each send.
    /// </summary>
    public class CancelamentoNFSeGinfes : ICancelamentoNFSe, IConverteXmlCancelaNFSeXmlPadrao
    {
        /// <summary>
        /// The same certificate both signs the request and is attached as the TLS client
        /// certificate on every send.
        /// </summary>
        private readonly System.Security.Cryptography.X509Certificates.X509Certificate2 _certificateX509;
        private readonly Emitente _emitente;
        private readonly string _urlWebService;
        /// <summary>
        /// Null until a web-service call returns; it is then replaced by its accent-stripped form
        /// without an XML declaration before either result parser reads it.
        /// </summary>
        private string _xmlRetorno;
        private readonly int _tipoAmbiente;
        private readonly ConfiguracaoProxy _configProxy;
        /// <summary>
        /// _ibgePrestador is filled only by ConverteXmlCancelaNFSePadrao from the input
        /// CodigoMunicipio and is written into the rebuilt request; _xmlCancelamento starts as the
        /// constructor's XML and is what every signing method reads.
        /// </summary>
        private string _xmlCancelamento, _ibgePrestador;

        /// <summary>
        /// Stores the collaborators without validating them; a null emitter or certificate only
        /// surfaces when CancelarNFse uses it, and a null configProxy means no proxy is set.
        /// </summary>
        public CancelamentoNFSeGinfes(Emitente emitente, int tipoAmbiente, string urlWebService, System.Security.Cryptography.X509Certificates.X509Certificate2 certificateX509, ConfiguracaoProxy configProxy, string xmlCancelamento)
        {
            _tipoAmbiente = tipoAmbiente;
            _emitente = emitente;
            _urlWebService = urlWebService;
            _certificateX509 = certificateX509;
            _configProxy = configProxy;
            _xmlCancelamento = xmlCancelamento;
        }

        /// <summary>
        /// Failures inside the send (signing, schema check, network) are rethrown as
        /// ApplicationException with text from TratarMensagensErro, but reply normalization and
        /// parsing run after the try, so their exceptions propagate unchanged.
        /// </summary>
        public RetornoCancelamentoNFSe CancelarNFse()
        {
            try
            {
                // The CNPJ test comes before the version test, so this issuer always takes the
                // CancelarNfseV3 flow even when it is configured for v204.
                if (_emitente.CNPJ.Equals("00144112000116"))
                    return CancelarNFseGissOnline();

                if (_emitente.VersaoNfse == VersaoSchemaNfse.v204)
                    return CancelarNFseGissOnLineV204();

                // Default flow: signs over CancelarNfseEnvio with AssinarRpsGinfes, then validates
                // the signed text before any network call.
                string xmlAssinado = AssinarXmlCancelamento();
                VerificadorSchemaGinfes vsg = new VerificadorSchemaGinfes();

                // A true result from VerCancelaNFSe aborts with an ApplicationException, which the
                // catch below wraps again.
                if (vsg.VerCancelaNFSe(xmlAssinado))
                {
                    throw new ApplicationException("Xml de cancelamento assinado invalido");
                }

                string cabec = new CabecalhoGinfes(TipoWebServiceGinfes.CancelamentoRps).MensagemXml();

                // ServicePointManager.SecurityProtocol is static, so the protocol chosen for this
                // issuer applies to every later connection in the process, not just this call.
                System.Net.ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(_emitente, EnumTipoSistema.GINFES);

                // Only the exact Homologacao value selects the test client; any other
                // _tipoAmbiente uses the production client. In both cases the configured URL
                // replaces the client's default endpoint.
                if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
                {
                    using (var ws = new MelleVik.Aplicacao.NFSe.Ginfes.homologacao.ServiceGinfesImplService())
                    {
                        ws.Url = _urlWebService;
                        // A proxy is applied only when a configuration exists and UsaProxy is set;
                        // otherwise the client keeps its default proxy behaviour.
                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var credencias = new System.Net.NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            // With UsaPorta the proxy is built from address and PortaProxy;
                            // without it only the address is used and local addresses bypass the
                            // proxy. The address is trimmed either way.
                            System.Net.IWebProxy proxy = _configProxy.UsaPorta ? new System.Net.WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new System.Net.WebProxy(_configProxy.Endereco.Trim(), true);

                            // Credentials are attached only when authentication is required and
                            // the user name has non-whitespace characters; a blank user leaves the
                            // proxy anonymous.
                            if (_configProxy.RequerAutenticacao)
                                if (!String.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = credencias;

                            ws.Proxy = proxy;
                        }
                        // Presenting the certificate here lets the server authenticate the caller
                        // at the TLS level.
                        ws.ClientCertificates.Add(_certificateX509);
                        _xmlRetorno = ws.CancelarNfse(xmlAssinado);
                    }
                }
                else
                {
                    using (var ws = new MelleVik.Aplicacao.NFSe.Ginfes.producao.ServiceGinfesImplService())
                    {
                        ws.Url = _urlWebService;
                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var credencias = new System.Net.NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                            System.Net.IWebProxy proxy = _configProxy.UsaPorta ? new System.Net.WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new System.Net.WebProxy(_configProxy.Endereco.Trim(), true);

                            // In this production branch credentials depend only on a non-blank
                            // user name; RequerAutenticacao is not consulted here, unlike the
                            // homologation branch.
                            if (!String.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                proxy.Credentials = credencias;

                            ws.Proxy = proxy;
                        }
                        ws.ClientCertificates.Add(_certificateX509);
                        _xmlRetorno = ws.CancelarNfse(xmlAssinado);
                    }
                }
            }
            catch (Exception e)
            {
                // Every exception raised in the try, including the ApplicationExceptions thrown
                // above, is turned into text by TratarExcecoes and rethrown as a new
                // ApplicationException, so callers see one exception type.
                string erro = TratarMensagensErro.TratarExcecoes(e);
                throw new ApplicationException(erro);
            }
            // Normalization must come first because ObterRetornoCancelamento parses the rewritten
            // _xmlRetorno, not the raw reply.
            RetirarCaracteresEspeciais();
            return ObterRetornoCancelamento();
        }

        /// <summary>
        /// Flow for the hard-coded issuer: signs with AssinadorXMLAbrasf and sends header plus body
        /// through CancelarNfseV3. This path has no schema check.
        /// </summary>
        private RetornoCancelamentoNFSe CancelarNFseGissOnline()
        {
            try
            {
                string xmlAssinado = AssinarXmlCancelamentoGissOnLine();
                CabecalhoGinfes cabecalho = new CabecalhoGinfes(TipoWebServiceGinfes.CancelamentoRps);
                // Unlike in the default flow, this header is sent as the first argument of
                // CancelarNfseV3.
                string cabec = cabecalho.MensagemXml();
                System.Net.ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(_emitente, EnumTipoSistema.GINFES);

                if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
                {
                    using (var ws = new MelleVik.Aplicacao.NFSe.Ginfes.homologacao.ServiceGinfesImplService())
                    {
                        ws.Url = _urlWebService;
                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var credencias = new System.Net.NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            System.Net.IWebProxy proxy = _configProxy.UsaPorta ? new System.Net.WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new System.Net.WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                                if (!String.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = credencias;

                            ws.Proxy = proxy;
                        }
                        ws.ClientCertificates.Add(_certificateX509);
                        _xmlRetorno = ws.CancelarNfseV3(cabec, xmlAssinado);
                    }
                }
                else
                {
                    using (var ws = new MelleVik.Aplicacao.NFSe.Ginfes.producao.ServiceGinfesImplService())
                    {
                        ws.Url = _urlWebService;
                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var credencias = new System.Net.NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            System.Net.IWebProxy proxy = _configProxy.UsaPorta ? new System.Net.WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new System.Net.WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                                if (!String.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = credencias;

                            ws.Proxy = proxy;
                        }
                        ws.ClientCertificates.Add(_certificateX509);
                        _xmlRetorno = ws.CancelarNfseV3(cabec, xmlAssinado);
                    }
                }
            }
            catch (Exception e)
            {
                string erro = TratarMensagensErro.TratarExcecoes(e);
                throw new ApplicationException(erro);
            }
            RetirarCaracteresEspeciais();
            return ObterRetornoCancelamento();
        }

        /// <summary>
        /// Flow for v204 issuers: signs with AssinarCancelamentoGissOnLineV204, builds the header
        /// with MensagemXmlV204 and uses the separate NfseImplService clients. The reply goes to
        /// ObterRetornoCancelamentoV204 because its layout and namespaces differ.
        /// </summary>
        private RetornoCancelamentoNFSe CancelarNFseGissOnLineV204()
        {
            try
            {
                // The signed text is whatever _xmlCancelamento holds, so
                // ConverteXmlCancelaNFSePadrao must already have run for it to be in the v204
                // layout.
                string xmlAssinado = AssinarXmlCancelamentoGissOnLineV204();
                CabecalhoGinfes cabecalho = new CabecalhoGinfes(TipoWebServiceGinfes.CancelamentoRps);
                string cabec = cabecalho.MensagemXmlV204();
                System.Net.ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(_emitente, EnumTipoSistema.GINFES);

                if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
                {
                    using (var ws = new NFSe.GinfesV204.Homologacao.NfseImplService())
                    {
                        ws.Url = _urlWebService;
                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var credencias = new System.Net.NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            System.Net.IWebProxy proxy = _configProxy.UsaPorta ? new System.Net.WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new System.Net.WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                                if (!String.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = credencias;

                            ws.Proxy = proxy;
                        }
                        ws.ClientCertificates.Add(_certificateX509);
                        _xmlRetorno = ws.CancelarNfse(cabec, xmlAssinado);
                    }
                }
                else
                {
                    using (var ws = new NFSe.GinfesV204.Producao.NfseImplService())
                    {
                        ws.Url = _urlWebService;
                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var credencias = new System.Net.NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            System.Net.IWebProxy proxy = _configProxy.UsaPorta ? new System.Net.WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new System.Net.WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                                if (!String.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = credencias;

                            ws.Proxy = proxy;
                        }
                        ws.ClientCertificates.Add(_certificateX509);
                        _xmlRetorno = ws.CancelarNfse(cabec, xmlAssinado);
                    }
                }
            }
            catch (Exception e)
            {
                string erro = TratarMensagensErro.TratarExcecoes(e);
                throw new ApplicationException(erro);
            }
            RetirarCaracteresEspeciais();
            return ObterRetornoCancelamentoV204();
        }

        /// <summary>
        /// Replaces lowercase accented vowels and ç/Ç with plain letters, e.g. 'Não' becomes 'Nao'
        /// and 'Correção' becomes 'Correcao'. Uppercase accented vowels other than Ç are left
        /// unchanged.
        /// </summary>
        private void RetirarCaracteresEspeciais()
        {
            _xmlRetorno = _xmlRetorno.Replace('á', 'a').Replace('à', 'a').Replace('ã', 'a').Replace('â', 'a');
            _xmlRetorno = _xmlRetorno.Replace('é', 'e').Replace('è', 'e').Replace('ê', 'e');
            _xmlRetorno = _xmlRetorno.Replace('í', 'i').Replace('ì', 'i').Replace('î', 'i');
            _xmlRetorno = _xmlRetorno.Replace('ó', 'o').Replace('ò', 'o').Replace('õ', 'o').Replace('ô', 'o');
            _xmlRetorno = _xmlRetorno.Replace('ú', 'u').Replace('ù', 'u').Replace('û', 'u');
            _xmlRetorno = _xmlRetorno.Replace('ç', 'c').Replace('Ç', 'C');
            // Parsing also requires a well-formed reply: malformed XML throws XmlException here,
            // outside the calling flow's try, and a null reply already fails on the first Replace.
            XDocument xRetorno = XDocument.Parse(_xmlRetorno);
            // Clearing the declaration and reserializing with XDocument.ToString yields indented
            // XML with no declaration line, and that form is what XmlRetorno exposes.
            xRetorno.Declaration = null;
            _xmlRetorno = xRetorno.ToString();
        }

        /// <summary>
        /// Signs over the CancelarNfseEnvio element. AssinarRpsGinfes returns 0 on success, and any
        /// other value throws with the signer's MensagemResultado.
        /// </summary>
        private string AssinarXmlCancelamento()
        {
            AssinadorXMLGinfes assinaXML = new AssinadorXMLGinfes(_certificateX509, _xmlCancelamento);
            int retorno = assinaXML.AssinarRpsGinfes("CancelarNfseEnvio", string.Empty);

            if (retorno != 0)
            {
                string msg = "Ocorreram problemas ao assinar o xml, {0} {1}";

                // Codes 1 and 2 get a certificate prefix: code 1 gives 'Ocorreram problemas ao
                // assinar o xml, problemas no certificado digital ou de acesso ao mesmo: '
                // followed by the signer message. Other codes leave the prefix empty.
                switch (retorno)
                {
                    case 1:
                    case 2:
                        msg = string.Format(msg, "problemas no certificado digital ou de acesso ao mesmo:", assinaXML.MensagemResultado);
                        break;
                    default:
                        msg = string.Format(msg, "", assinaXML.MensagemResultado);
                        break;
                }
                throw new ApplicationException(msg);
            }

            return assinaXML.XMLStringAssinado;
        }

        /// <summary>
        /// Signs the InfPedidoCancelamento element inside Pedido with AssinadorXMLAbrasf and
        /// returns the result without checking any status code, unlike AssinarXmlCancelamento.
        /// </summary>
        private string AssinarXmlCancelamentoGissOnLine()
        {
            AssinadorXMLAbrasf assinaXMLAbrasf = new AssinadorXMLAbrasf(_certificateX509, _xmlCancelamento);
            string xmlAssinado = assinaXMLAbrasf.AssinarCancelamentoGissOnLine("InfPedidoCancelamento", "Pedido");
            return xmlAssinado;
        }

        /// <summary>
        /// Uses the same element pair as the previous method but through AssinadorXMLGinfes,
        /// matching the InfPedidoCancelamento and Pedido elements that ConverteXmlCancelaNFSePadrao
        /// writes.
        /// </summary>
        private string AssinarXmlCancelamentoGissOnLineV204()
        {
            AssinadorXMLGinfes assinaXMLAbrasf = new AssinadorXMLGinfes(_certificateX509, _xmlCancelamento);
            string xmlAssinado = assinaXMLAbrasf.AssinarCancelamentoGissOnLineV204("InfPedidoCancelamento", "Pedido");
            return xmlAssinado;
        }

        /// <summary>
        /// Builds the result for the default and CancelarNfseV3 flows. The raw XML is always
        /// returned; Sucesso and MensagemRetorno are set only when the document has a root.
        /// </summary>
        private RetornoCancelamentoNFSe ObterRetornoCancelamento()
        {
            RetornoCancelamentoNFSe retornoWS = new RetornoCancelamentoNFSe
            {
                XmlRetorno = _xmlRetorno
            };

            XDocument xRetorno = XDocument.Parse(_xmlRetorno);
            var xRoot = xRetorno.Root;

            if (xRoot != null)
            {
                // Each element is looked up as a direct child of the root under several candidate
                // namespaces, trying the next only when the previous lookup returns null, so the
                // first namespace that matches wins.
                var itemRetorno = xRoot.Element(XName.Get("Sucesso", "http://www.w3.org/2000/09/xmldsig#"));    
                if (itemRetorno == null)
                {
                    itemRetorno = xRoot.Element(XName.Get("Sucesso"));
                }

                if (itemRetorno == null)
                {
                    itemRetorno = xRoot.Element(XName.Get("Sucesso", "http://www.ginfes.com.br/servico_cancelar_nfse_resposta"));
                }

                var itemSucesso = itemRetorno;
                // A missing Sucesso means failure. When present, its text goes through
                // Convert.ToBoolean, which accepts 'true' or 'false' in any case but throws
                // FormatException for other text such as '1'.
                bool sucessoCanc = itemSucesso != null && Convert.ToBoolean(itemSucesso.Value);
                retornoWS.Sucesso = sucessoCanc;

                var listaMens = xRoot.Element(XName.Get("ListaMensagemRetorno", "http://www.ginfes.com.br/tipos_v03.xsd"));
                if (listaMens == null)
                {
                    listaMens = xRoot.Element(XName.Get("ListaMensagemRetorno"));
                }
                if (listaMens == null)
                {
                    listaMens = xRoot.Element(XName.Get("ListaMensagemRetorno", "http://www.w3.org/2000/09/xmldsig#"));
                }
                if (listaMens == null)
                {
                    listaMens = xRoot.Element(XName.Get("ListaMensagemRetorno", "http://www.ginfes.com.br/servico_cancelar_nfse_resposta"));
                }

                // MensagemRetorno is first sought directly under the root; only if that fails and
                // a ListaMensagemRetorno was found is it looked for inside the list.
                var msgRetorno = xRoot.Element(XName.Get("MensagemRetorno", "http://www.w3.org/2000/09/xmldsig#"));
                if (msgRetorno == null)
                {
                    msgRetorno = xRoot.Element(XName.Get("MensagemRetorno"));
                }
                if (msgRetorno == null)
                {
                    msgRetorno = xRoot.Element(XName.Get("MensagemRetorno", "http://www.ginfes.com.br/servico_cancelar_nfse_resposta"));
                }

                // Element returns only the first match, so when the list holds several messages
                // only the first one feeds the error text.
                if (msgRetorno == null && listaMens != null)
                {
                    // tenta buscar dentro da ListaMensagemRetorno
                    msgRetorno = listaMens.Element(XName.Get("MensagemRetorno", "http://www.w3.org/2000/09/xmldsig#")) ??
                                 xRoot.Element(XName.Get("MensagemRetorno", "http://www.w3.org/2000/09/xmldsig#"));
                    if (msgRetorno == null)
                        msgRetorno = xRoot.Element(XName.Get("MensagemRetorno"));
                    if (msgRetorno == null)
                        msgRetorno = listaMens.Element(XName.Get("MensagemRetorno", "http://www.ginfes.com.br/servico_cancelar_nfse_resposta"));
                    if (msgRetorno == null)
                        msgRetorno = listaMens.Element(XName.Get("MensagemRetorno", "http://www.ginfes.com.br/tipos_v03.xsd"));
                }

                string msgErro;
                if (!sucessoCanc)
                {
                    if (msgRetorno != null)
                    {
                        string codigoMensagem = string.Empty, mensagemRetorno = string.Empty, mensagemCorrecao = string.Empty;
                        
                        // Codigo, Mensagem and Correcao each fall back across the tipos_v03
                        // namespace, no namespace and the tipos namespace; an absent child leaves
                        // its part as an empty string.
                        var item = msgRetorno.Element(XName.Get("Codigo", "http://www.ginfes.com.br/tipos_v03.xsd"));
                        if (item == null)
                        {
                            item = msgRetorno.Element(XName.Get("Codigo"));
                        }
                        if (item == null)
                        {
                            item = msgRetorno.Element(XName.Get("Codigo", "http://www.ginfes.com.br/tipos")) ??
                                   msgRetorno.Element(XName.Get("Codigo"));
                        }
                        var itemCodigo = item;

                        var item2 = msgRetorno.Element(XName.Get("Mensagem", "http://www.ginfes.com.br/tipos_v03.xsd"));
                        if (item2 == null)
                        {
                            item2 = msgRetorno.Element(XName.Get("Mensagem"));
                        }
                        if (item2 == null)
                        {
                            item2 = msgRetorno.Element(XName.Get("Mensagem", "http://www.ginfes.com.br/tipos")) ??
                                    msgRetorno.Element(XName.Get("Mensagem"));
                        }
                        var itemMensagem = item2;

                        var item3 = msgRetorno.Element(XName.Get("Correcao", "http://www.ginfes.com.br/tipos_v03.xsd"));
                        if (item3 == null)
                        {
                            item3 = msgRetorno.Element(XName.Get("Correcao"));
                        }
                        if (item3 == null)
                        {
                            item3 = msgRetorno.Element(XName.Get("Correcao", "http://www.ginfes.com.br/tipos")) ??
                                    msgRetorno.Element(XName.Get("Correcao"));
                        }
                        var itemCorrecao = item3;

                        if (itemCodigo != null) codigoMensagem = itemCodigo.Value;
                        if (itemMensagem != null) mensagemRetorno = itemMensagem.Value;
                        if (itemCorrecao != null) mensagemCorrecao = itemCorrecao.Value;

                        // E.g. code 'E10', message 'Msg' and no correction give 'E10 - Msg - '.
                        msgErro = codigoMensagem + " - " + mensagemRetorno + " - " + mensagemCorrecao;

                        // A reply with code E79 is reported as Sucesso = true, while
                        // MensagemRetorno still carries the composed code and message text.
                        if (codigoMensagem == "E79")
                        {
                            retornoWS.Sucesso = true;
                        }
                    }
                    else
                        msgErro = "Não encontrado elementos para mensagem de erro";
                }
                else
                {
                    // On success only Mensagem in the tipos namespace or in no namespace is read;
                    // without it the fixed confirmation text is returned.
                    if (msgRetorno != null)
                    {
                        var item = msgRetorno.Element(XName.Get("Mensagem", "http://www.ginfes.com.br/tipos")) ??
                                   msgRetorno.Element(XName.Get("Mensagem"));
                        var itemMensagem = item;
                        msgErro = itemMensagem != null ? itemMensagem.Value : "A NFSe foi cancelada com sucesso.";
                    }
                    else
                    {
                        msgErro = "A NFSe foi cancelada com sucesso.";
                    }
                }

                retornoWS.MensagemRetorno = msgErro;
            }

            return retornoWS;
        }

        /// <summary>
        /// Reads the v204 reply: a RetCancelamento whose NfseCancelamento holds a Confirmacao means
        /// success; otherwise the messages in ListaMensagemRetorno are joined.
        /// </summary>
        private RetornoCancelamentoNFSe ObterRetornoCancelamentoV204()
        {
            //Construir o retorno
            RetornoCancelamentoNFSe retCanc = new RetornoCancelamentoNFSe
            {
                XmlRetorno = _xmlRetorno
            };

            string nsTipoV204 = "http://www.giss.com.br/tipos-v2_04.xsd";
            string nsCancelarNFSeRespostaV204 = "http://www.giss.com.br/cancelar-nfse-resposta-v2_04.xsd";

            XDocument xRetorno = XDocument.Parse(_xmlRetorno);
            var xRoot = xRetorno.Root;
            if (xRoot != null)
            {
                // The list and RetCancelamento are sought in the response namespace and then
                // without a namespace, while their children are read only in the types namespace.
                var itemRetorno = xRoot.Element(XName.Get("ListaMensagemRetorno", nsCancelarNFSeRespostaV204));
                if (itemRetorno == null)
                    itemRetorno = xRoot.Element(XName.Get("ListaMensagemRetorno"));

                var itemCancelamento = xRoot.Element(XName.Get("RetCancelamento", nsCancelarNFSeRespostaV204));
                if (itemCancelamento == null)
                    itemCancelamento = xRoot.Element(XName.Get("RetCancelamento"));
                // When RetCancelamento exists but lacks NfseCancelamento/Confirmacao, nothing
                // besides XmlRetorno is set and the message list is not read.
                if (itemCancelamento != null)
                {
                    var itemNFSeCanc = itemCancelamento.Element(XName.Get("NfseCancelamento", nsTipoV204));
                    var itemConfirmacao = itemNFSeCanc?.Element(XName.Get("Confirmacao", nsTipoV204));
                    if(itemConfirmacao != null)
                    {
                        retCanc.Sucesso = true;
                        retCanc.XmlRetorno = _xmlRetorno;
                        retCanc.MensagemRetorno = "Nota cancelada com sucesso!";
                    }

                }
                else
                {
                    // With no ListaMensagemRetorno the result keeps only XmlRetorno. If the list
                    // exists, Sucesso is set to false even when the list contains no
                    // MensagemRetorno.
                    var itesMsgRetorno = itemRetorno?.Elements(XName.Get("MensagemRetorno", nsTipoV204));
                    if(itesMsgRetorno != null)
                    {
                        retCanc.Sucesso = false;
                        foreach(XElement itemMsgRetorno in itesMsgRetorno)
                        {
                            string codigo = itemMsgRetorno.Element(XName.Get("Codigo", nsTipoV204))?.Value;
                            string mensagem = itemMsgRetorno.Element(XName.Get("Mensagem", nsTipoV204))?.Value;
                            string correcao = itemMsgRetorno.Element(XName.Get("Correcao", nsTipoV204))?.Value;
                            // Messages are joined in document order with ' - ', e.g. two messages
                            // give 'Código: A - Mensagem: B - Correção: C - Código: D - Mensagem:
                            // E - Correção: F'. Missing children appear as empty text.
                            if(string.IsNullOrEmpty(retCanc.MensagemRetorno))                        
                                retCanc.MensagemRetorno = "Código: " + codigo + " - Mensagem: " + mensagem + " - Correção: " + correcao;
                            else    
                                retCanc.MensagemRetorno += " - Código: " + codigo + " - Mensagem: " + mensagem + " - Correção: " + correcao;
                        }
                    }
                }
            }


            return retCanc;
        }

        /// <summary>
        /// Converte o XML de cancelamento padrão Ixvinia(HostNFe) para o XML
        /// no padrão de cada prefeitura desde que as namespaces mudem e que pelo menos
        /// apenas a ordem das tags seja a mesma.
        /// Se a ordem ou o nome das tags não for a mesma o método deve ser sobreescrito 
        /// e sofrer as alterações necessárias.
        /// </summary>
        public void ConverteXmlCancelaNFSePadrao(string _xmlCancelaPadrao, int _anoEmissao)
        {
            // Only v204 issuers get a rebuilt request; for any other version _xmlCancelamento
            // keeps the XML passed to the constructor.
            if (_emitente.VersaoNfse != VersaoSchemaNfse.v204)
                return;

            var ns = "http://www.ixvinia.com.br/HostNFe";
            var nsCancelarNFSeEnvioV204 = "http://www.giss.com.br/cancelar-nfse-envio-v2_04.xsd";
            var nsTypesV204 = "http://www.giss.com.br/tipos-v2_04.xsd";
            var nsDsig = "http://www.w3.org/2000/09/xmldsig#";
            try
            {
                var xPedido = XDocument.Parse(_xmlCancelaPadrao);
                var root = xPedido.Root;
                // The input must contain Pedido, InfPedidoCancelamento and IdentificacaoNfse in
                // the standard namespace, or an ApplicationException names the missing element.
                // Numero, CodigoMunicipio and CodigoCancelamento are optional and become empty
                // elements when absent.
                var elemPedido = root.Element(XName.Get("Pedido", ns)) ?? throw new ApplicationException("Elemento Pedido não encontrado no XML padrão");
                var elemInfPedidoCanc = elemPedido.Element(XName.Get("InfPedidoCancelamento", ns)) ?? throw new ApplicationException("Elemento InfPedidoCancelamento não encontrado no XML padrão");
                // The Id is the value of the last attribute on InfPedidoCancelamento, or 'Id0001'
                // when the element has no attributes; the v204 signer later signs this element.
                var idInfPedidoCanc = elemInfPedidoCanc.LastAttribute != null ? elemInfPedidoCanc.LastAttribute.Value : "Id0001";
                var elemIdNfse = elemInfPedidoCanc.Element(XName.Get("IdentificacaoNfse", ns)) ?? throw new ApplicationException("Elemento IdentificacaoNfse não encontrado no XML padrão");
                var numeroNfse = elemIdNfse.Element(XName.Get("Numero", ns))?.Value;
                _ibgePrestador = elemIdNfse.Element(XName.Get("CodigoMunicipio", ns))?.Value;
                var codCancelamento = elemInfPedidoCanc.Element(XName.Get("CodigoCancelamento", ns))?.Value;
                var motivoCancelamento = elemInfPedidoCanc.Element(XName.Get("Ixvinia_MotivoCancelamento", ns))?.Value;

                // Builds the v204 request as text, with the envio namespace on prefix ns4, the
                // types namespace on ns2 and the xmldsig namespace on xd.
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("<ns4:CancelarNfseEnvio xmlns:ns4=\"" + nsCancelarNFSeEnvioV204 + "\" xmlns:ns2=\"" + nsTypesV204 + "\" xmlns:xd=\"" + nsDsig + "\">");
                sb.AppendLine("<ns4:Pedido>");
                sb.AppendLine("<ns2:InfPedidoCancelamento Id=\"" + idInfPedidoCanc + "\">");
                sb.AppendLine("<ns2:IdentificacaoNfse>");
                sb.AppendLine("<ns2:Numero>" + numeroNfse + "</ns2:Numero>");
                sb.AppendLine("<ns2:CpfCnpj>");
                // CNPJ and InscricaoMunicipal come from the issuer object, not from the input XML,
                // so the rebuilt request always names the configured issuer.
                sb.AppendLine("<ns2:Cnpj>" + _emitente.CNPJ + "</ns2:Cnpj>");
                sb.AppendLine("</ns2:CpfCnpj>");
                sb.AppendLine("<ns2:InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</ns2:InscricaoMunicipal>");
                sb.AppendLine("<ns2:CodigoMunicipio>" + _ibgePrestador + "</ns2:CodigoMunicipio>");
                sb.AppendLine("</ns2:IdentificacaoNfse>");
                sb.AppendLine("<ns2:CodigoCancelamento>" + codCancelamento + "</ns2:CodigoCancelamento>");
                sb.AppendLine("</ns2:InfPedidoCancelamento>");
                sb.AppendLine("</ns4:Pedido>");
                sb.AppendLine("</ns4:CancelarNfseEnvio>");

                // Overwriting _xmlCancelamento is this method's only output;
                // CancelarNFseGissOnLineV204 signs exactly this text.
                _xmlCancelamento = sb.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
