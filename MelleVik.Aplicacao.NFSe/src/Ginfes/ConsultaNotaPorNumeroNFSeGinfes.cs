/*
 * Queries the Ginfes municipal NFS-e web service for one note by its number and turns the XML
 * reply into a RetornoConsultaNFSe. ConsultarNFsePorNumero builds and signs a ConsultarNfseEnvio
 * message from the emitter and the note number. ConsultarNFsePorNumeroXML signs a message the
 * caller supplies instead. Both then build a Ginfes header, send the request through the
 * homologation or production SOAP client with an optional proxy and a client certificate, keep the
 * raw reply in _xmlRetornoConsulta, strip accents from it and parse it. _numeroNota and
 * _xmlRetornoConsulta are written by one step and read by the next, so two queries running at once
 * on one instance would overwrite each other's state.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;
using MelleVik.Modelo.Entidades;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.Schema;
using MelleVik.Aplicacao.NFSe.Ginfes.homologacao;

namespace MelleVik.Aplicacao.NFSe.Ginfes
{
    /// <summary>
    /// Serves both the number-based and the raw-XML query interfaces. The constructor only stores
    /// its dependencies, and no network call happens until one of the query methods runs.
    /// </summary>
    public class ConsultaNotaPorNumeroNFSeGinfes : IConsultaNotaPorNumeroNFSe, IConsultaNotaPorNumeroNFSeXML
    {
        private readonly string _urlWebService;
        private readonly X509Certificate2 _certificateX509;
        /// <summary>
        /// Set by ConsultarNFsePorNumero before sending, because Mensagem reads it while the
        /// request is being built. The XML entry point leaves it unchanged.
        /// </summary>
        private int _numeroNota;
        /// <summary>
        /// Raw SOAP reply. The web service methods write it, RetirarCaracteresEspeciais rewrites it
        /// in place, and ObterRetornoConsultaSituacao parses it.
        /// </summary>
        private string _xmlRetornoConsulta;
        /// <summary>
        /// Compared only against TipoAmbiente.Homologacao, so any other value selects the
        /// production client.
        /// </summary>
        private readonly int _tipoAmbiente;
        private readonly Emitente _emitente;
        /// <summary>
        /// May be null. A null value, or UsaProxy set to false, leaves the client's default proxy
        /// in place.
        /// </summary>
        private readonly ConfiguracaoProxy _configProxy;

        public ConsultaNotaPorNumeroNFSeGinfes(Emitente emitente, int tipoAmbiente, string urlWebService, X509Certificate2 certificateX509, ConfiguracaoProxy configProxy)
        {
            _emitente = emitente;
            _tipoAmbiente = tipoAmbiente;
            _urlWebService = urlWebService;
            _certificateX509 = certificateX509;
            _configProxy = configProxy;
        }

        /// <summary>
        /// The number is stored first because Mensagem runs inside ConsultaPorNumeroWebService and
        /// reads _numeroNota.
        /// </summary>
        public RetornoConsultaNFSe ConsultarNFsePorNumero(int numeroNota)
        {
            try
            {
                _numeroNota = numeroNota;

                // The header uses the ConsultaRps service type and is sent unsigned, next to the
                // signed body.
                var cabecalho = new CabecalhoGinfes(TipoWebServiceGinfes.ConsultaRps);

                var xmlCabecalho = cabecalho.MensagemXml();

                // The signed body is built inside this call, when ConsultarNfseV3's arguments are
                // evaluated.
                ConsultaPorNumeroWebService(xmlCabecalho);

                var retornoConsultaNFSe = ObterRetornoConsultaSituacao();

                return retornoConsultaNFSe;
            }
            catch (Exception e)
            {
                // Every failure, including the ApplicationException raised by the web step or a
                // parse error, is rethrown as a new ApplicationException. Its message text carries
                // the original message, a newline and the stack trace.
                throw new ApplicationException(string.Format("Ocorreram problemas ao consultar nfse por numero nota na Ginfes. {0}{1}{2}", e.Message, Environment.NewLine, e.StackTrace));
            }
        }

        /// <summary>
        /// Sends the signed message built by Mensagem and stores the reply. The homologation and
        /// production branches differ only in which generated client class they instantiate.
        /// </summary>
        private void ConsultaPorNumeroWebService(string xmlCabecalho)
        {
            try
            {
                // ServicePointManager.SecurityProtocol is process-wide, so the protocol chosen for
                // this emitter also applies to every other connection in the process.
                System.Net.ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(_emitente, EnumTipoSistema.GINFES);

                if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
                {
                    using (var ginfesImplService = new ServiceGinfesImplService())
                    {
                        ginfesImplService.Url = _urlWebService;

                        // With UsaPorta the proxy is built from the trimmed address and
                        // PortaProxy. Otherwise the address alone is used with bypassOnLocal set
                        // to true. Credentials are attached only when RequerAutenticacao is set
                        // and Usuario is not blank after trimming.
                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var proxyCredentials = new System.Net.NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            System.Net.IWebProxy proxy; if (_configProxy.UsaPorta) proxy = new System.Net.WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy); else proxy = new System.Net.WebProxy(_configProxy.Endereco.Trim(), true);
                            if (_configProxy.RequerAutenticacao) { if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0) proxy.Credentials = proxyCredentials; }
                            ginfesImplService.Proxy = proxy;
                        }

                        // The certificate is attached to the client for the TLS handshake. It is
                        // the same certificate Mensagem uses for the XML signature.
                        ginfesImplService.ClientCertificates.Add(_certificateX509);

                        // Mensagem() is evaluated here, after the URL, proxy and certificate are
                        // set, so signing happens just before the call.
                        _xmlRetornoConsulta = ginfesImplService.ConsultarNfseV3(xmlCabecalho, Mensagem());
                    }
                }
                else
                {
                    // Same steps as the homologation branch, using the production client class.
                    using (var ginfesImplService = new Ginfes.producao.ServiceGinfesImplService())
                    {
                        ginfesImplService.Url = _urlWebService;

                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var proxyCredentials = new System.Net.NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            System.Net.IWebProxy proxy; if (_configProxy.UsaPorta) proxy = new System.Net.WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy); else proxy = new System.Net.WebProxy(_configProxy.Endereco.Trim(), true);
                            if (_configProxy.RequerAutenticacao) { if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0) proxy.Credentials = proxyCredentials; }
                            ginfesImplService.Proxy = proxy;
                        }

                        ginfesImplService.ClientCertificates.Add(_certificateX509);

                        _xmlRetornoConsulta = ginfesImplService.ConsultarNfseV3(xmlCabecalho, Mensagem());
                    }
                }
            }
            catch (Exception ex)
            {
                // TratarExcecoes turns the exception into message text, and only that text reaches
                // the caller.
                var msg = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(msg);
            }
        }

        /// <summary>
        /// Same transport as ConsultaPorNumeroWebService, but the body is the already-signed string
        /// the caller passed in, and Mensagem is never called.
        /// </summary>
        private void ConsultaPorNumeroWebServiceXML(string xmlCabecalho, string xmlAssinado)
        {
            try
            {
                System.Net.ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(_emitente, EnumTipoSistema.GINFES);

                if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
                {
                    using (var ginfesImplService = new ServiceGinfesImplService())
                    {
                        ginfesImplService.Url = _urlWebService;

                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var proxyCredentials = new System.Net.NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            System.Net.IWebProxy proxy; if (_configProxy.UsaPorta) proxy = new System.Net.WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy); else proxy = new System.Net.WebProxy(_configProxy.Endereco.Trim(), true);
                            if (_configProxy.RequerAutenticacao) { if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0) proxy.Credentials = proxyCredentials; }
                            ginfesImplService.Proxy = proxy;
                        }

                        ginfesImplService.ClientCertificates.Add(_certificateX509);

                        _xmlRetornoConsulta = ginfesImplService.ConsultarNfseV3(xmlCabecalho, xmlAssinado);
                    }
                }
                else
                {
                    using (var ginfesImplService = new Ginfes.producao.ServiceGinfesImplService())
                    {
                        ginfesImplService.Url = _urlWebService;

                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var proxyCredentials = new System.Net.NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            System.Net.IWebProxy proxy; if (_configProxy.UsaPorta) proxy = new System.Net.WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy); else proxy = new System.Net.WebProxy(_configProxy.Endereco.Trim(), true);
                            if (_configProxy.RequerAutenticacao) { if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0) proxy.Credentials = proxyCredentials; }
                            ginfesImplService.Proxy = proxy;
                        }

                        ginfesImplService.ClientCertificates.Add(_certificateX509);

                        _xmlRetornoConsulta = ginfesImplService.ConsultarNfseV3(xmlCabecalho, xmlAssinado);
                    }
                }
            }
            catch (Exception ex)
            {
                var msg = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(msg);
            }
        }

        /// <summary>
        /// Builds the query as plain text. The root carries the fixed Id "Id1" and the envio
        /// namespace as its default. Cnpj and InscricaoMunicipal use the tipos prefix, while
        /// NumeroNfse stays in the default namespace. For note 123 the last data line is
        /// &lt;NumeroNfse&gt;123&lt;/NumeroNfse&gt;.
        /// </summary>
        private string Mensagem()
        {
            var xml = new StringBuilder();
            xml.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            xml.AppendLine("<ConsultarNfseEnvio Id=\"Id1\" xmlns=\"http://www.ginfes.com.br/servico_consultar_nfse_envio_v03.xsd\" xmlns:tipos=\"http://www.ginfes.com.br/tipos_v03.xsd\">");

            xml.AppendLine("<Prestador>");
            xml.AppendLine("<tipos:Cnpj>" + _emitente.CNPJ + "</tipos:Cnpj>");
            xml.AppendLine("<tipos:InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</tipos:InscricaoMunicipal>");
            xml.AppendLine("</Prestador>");
            xml.AppendLine(string.Format("<NumeroNfse>{0}</NumeroNfse>", _numeroNota));

            xml.AppendLine("</ConsultarNfseEnvio>");

            // The message is signed before it is returned, so callers only ever receive the signed
            // form.
            var xmlAssinado = AssinarMensagem(xml.ToString());
            return xmlAssinado;
        }

        /// <summary>
        /// Both arguments name ConsultarNfseEnvio, matching the root that Mensagem writes. XML
        /// given to ConsultarNFsePorNumeroXML is signed with the same names.
        /// </summary>
        private string AssinarMensagem(string mensagemXml)
        {
            var assinarXml = new AssinadorXMLAbrasf(_certificateX509, mensagemXml);
            return assinarXml.AssinarMensagemXml("ConsultarNfseEnvio", "ConsultarNfseEnvio");
        }

        /// <summary>
        /// Order matters here. Accents are stripped before parsing, the error list is checked
        /// before ListaNfse, and within each note the Nfse block runs after the cancellation block
        /// and is skipped when the cancellation was confirmed.
        /// </summary>
        private RetornoConsultaNFSe ObterRetornoConsultaSituacao()
        {
            // Starts from a default result, which is returned unchanged when the parsed document
            // has no root.
            var retornoConsulta = new RetornoConsultaNFSe();

            // Accents are replaced in the raw text before XDocument.Parse, so every value read
            // below, such as Mensagem and Correcao, comes out unaccented.
            RetirarCaracteresEspeciais();

            var document = XDocument.Parse(_xmlRetornoConsulta);

            var root = document.Root;

            if (root != null)
            {
                // ListaMensagemRetorno is looked up in the response namespace, like ListaNfse below,
                // then in the tipos namespace and unqualified, like the other Ginfes readers.
                var listaMensagem = root.Element(XName.Get("ListaMensagemRetorno", "http://www.ginfes.com.br/servico_consultar_nfse_resposta_v03.xsd"))
                    ?? root.Element(XName.Get("ListaMensagemRetorno", "http://www.ginfes.com.br/tipos_v03.xsd")) ?? root.Element("ListaMensagemRetorno");
                // When an error list is present, ListaNfse is not read at all.
                if (listaMensagem != null)
                {

                    // MensagemRetorno entries are read only in the tipos namespace, whichever
                    // namespace matched for the list.
                    var mensagemRetorno = listaMensagem.Elements(XName.Get("MensagemRetorno", "http://www.ginfes.com.br/tipos_v03.xsd"));

                    if (mensagemRetorno != null)
                    {
                        foreach (var rowNode in mensagemRetorno)
                        {
                            // Each entry appends Codigo, then a space and Mensagem, then Correcao
                            // with a space on each side when present. For Codigo E10 and Mensagem
                            // X the text gains "E10 X". Consecutive entries are concatenated with
                            // no separator between them.
                            retornoConsulta.MensagemRetorno += string.Format("{0}", rowNode.Element(XName.Get("Codigo", "http://www.ginfes.com.br/tipos_v03.xsd")) != null ? rowNode.Element(XName.Get("Codigo", "http://www.ginfes.com.br/tipos_v03.xsd")).Value : string.Empty);
                            retornoConsulta.MensagemRetorno += string.Format(" {0}", rowNode.Element(XName.Get("Mensagem", "http://www.ginfes.com.br/tipos_v03.xsd")) != null ? rowNode.Element(XName.Get("Mensagem", "http://www.ginfes.com.br/tipos_v03.xsd")).Value : string.Empty);
                            if (rowNode.Element(XName.Get("Correcao", "http://www.ginfes.com.br/tipos_v03.xsd")) != null)
                            {
                                retornoConsulta.MensagemRetorno += string.Format(" {0} ", rowNode.Element(XName.Get("Correcao", "http://www.ginfes.com.br/tipos_v03.xsd")).Value);
                            }

                            // Any single entry marks the whole result as an error.
                            retornoConsulta.Erro = true;
                        }
                    }
                }
                else
                {
                    // Reached only when no error list was found.
                    var listNfse = root.Element(XName.Get("ListaNfse", "http://www.ginfes.com.br/servico_consultar_nfse_resposta_v03.xsd"));

                    // Each child is one returned note. XmlNotas, Erro and usually MensagemRetorno
                    // are overwritten on every pass, so with several notes the values of the last
                    // one remain.
                    foreach (var rowNode in listNfse.Elements())
                    {
                        var nfseCancelamento = rowNode.Element(XName.Get("NfseCancelamento", "http://www.ginfes.com.br/tipos_v03.xsd"));
                        var nfseSubstituicao = rowNode.Element(XName.Get("NfseSubstituicao", "http://www.ginfes.com.br/tipos_v03.xsd"));
                        var nfse = rowNode.Element(XName.Get("Nfse", "http://www.ginfes.com.br/tipos_v03.xsd"));
                        var notaCancelada = false;

                        // When both NfseCancelamento and Nfse are present and the cancellation is
                        // confirmed, the Nfse block below is skipped.
                        if (nfseCancelamento != null)
                        {
                            // Expects the path Confirmacao/InfConfirmacaoCancelamento under
                            // NfseCancelamento.
                            var confirmacaoCancelamento = nfseCancelamento.Element(XName.Get("Confirmacao", "http://www.ginfes.com.br/tipos_v03.xsd")).Element(XName.Get("InfConfirmacaoCancelamento", "http://www.ginfes.com.br/tipos_v03.xsd"));

                            var sucesso = confirmacaoCancelamento.Element(XName.Get("Sucesso", "http://www.ginfes.com.br/tipos_v03.xsd"));

                            if (sucesso != null)
                            {
                                // Convert.ToBoolean accepts "true" or "false" in any letter case.
                                // Other text throws a FormatException, which
                                // ConsultarNFsePorNumero wraps.
                                var blSucesso = Convert.ToBoolean(sucesso.Value);
                                if (blSucesso)
                                {
                                    notaCancelada = true;
                                    retornoConsulta.NotaCancelada = true;
                                    var dataHora = confirmacaoCancelamento.Element(XName.Get("DataHora", "http://www.ginfes.com.br/tipos_v03.xsd"));
                                    // Convert.ToDateTime parses with the current culture, and only
                                    // the date is kept, as dd/MM/yyyy.
                                    retornoConsulta.MensagemRetorno = string.Format("Nota Cancelada.{0}Data: {1}", Environment.NewLine, dataHora.Value != null ? Convert.ToDateTime(dataHora.Value).ToString("dd/MM/yyyy") : string.Empty);
                                }
                                else
                                {
                                    // Sucesso present but false leaves notaCancelada false, so a
                                    // following Nfse block can still replace this message.
                                    retornoConsulta.MensagemRetorno = string.Format("Nota não está cancelada.");
                                }
                            }
                        }

                        if (nfseSubstituicao != null)
                        {
                            var substituicaoNfse = nfseSubstituicao.Element(XName.Get("SubstituicaoNfse", "http://www.ginfes.com.br/tipos_v03.xsd"));
                            var nfseSubstituidora = substituicaoNfse.Element(XName.Get("NfseSubstituidora", "http://www.ginfes.com.br/tipos_v03.xsd"));
                        }

                        // Reached when the note has an Nfse block and no confirmed cancellation in
                        // this same row.
                        if (nfse != null && !notaCancelada)
                        {
                            var infNfse = nfse.Element(XName.Get("InfNfse", "http://www.ginfes.com.br/tipos_v03.xsd"));

                            if (infNfse != null)
                            {
                                var codigoVerificacao = infNfse.Element(XName.Get("CodigoVerificacao", "http://www.ginfes.com.br/tipos_v03.xsd"));
                                if (codigoVerificacao != null)
                                {
                                    // The presence of CodigoVerificacao alone is what counts as
                                    // authorized. Its value is not read.
                                    retornoConsulta.NotaCancelada = false;
                                    retornoConsulta.MensagemRetorno = "Nota Fiscal Autorizada";
                                }
                                else
                                    retornoConsulta.MensagemRetorno = "Nota Fiscal sem código de verificação";
                            }
                        }

                        // Stores the row's raw XML in compact form, after accent removal.
                        retornoConsulta.XmlNotas = rowNode.ToString(SaveOptions.DisableFormatting);
                        // Reset for each note, which also covers a ListaNfse with no error list.
                        retornoConsulta.Erro = false;
                    }
                }
            }
            return retornoConsulta;
        }

        /// <summary>
        /// Does char-for-char replacement over the whole reply text, tags included. Lower- and
        /// upper-case a, e, i, o, u carrying acute, grave or circumflex accents, plus ã, õ and ç
        /// and their capitals, become the plain letter. For example "Não" becomes "Nao". Since each
        /// character maps to exactly one character, the text length is preserved.
        /// </summary>
        private void RetirarCaracteresEspeciais()
        {
            _xmlRetornoConsulta = _xmlRetornoConsulta.Replace('á', 'a').Replace('à', 'a').Replace('ã', 'a').Replace('â', 'a');
            _xmlRetornoConsulta = _xmlRetornoConsulta.Replace('é', 'e').Replace('è', 'e').Replace('ê', 'e');
            _xmlRetornoConsulta = _xmlRetornoConsulta.Replace('í', 'i').Replace('ì', 'i').Replace('î', 'i');
            _xmlRetornoConsulta = _xmlRetornoConsulta.Replace('ó', 'o').Replace('ò', 'o').Replace('õ', 'o').Replace('ô', 'o');
            _xmlRetornoConsulta = _xmlRetornoConsulta.Replace('ú', 'u').Replace('ù', 'u').Replace('û', 'u');
            _xmlRetornoConsulta = _xmlRetornoConsulta.Replace('ç', 'c').Replace('Ç', 'C');

            _xmlRetornoConsulta = _xmlRetornoConsulta.Replace('Á', 'A').Replace('À', 'A').Replace('Ã', 'A').Replace('Â', 'A');
            _xmlRetornoConsulta = _xmlRetornoConsulta.Replace('É', 'E').Replace('È', 'E').Replace('Ê', 'E');
            _xmlRetornoConsulta = _xmlRetornoConsulta.Replace('Í', 'I').Replace('Ì', 'I').Replace('Î', 'I');
            _xmlRetornoConsulta = _xmlRetornoConsulta.Replace('Ó', 'O').Replace('Ò', 'O').Replace('Õ', 'O').Replace('Ô', 'O');
            _xmlRetornoConsulta = _xmlRetornoConsulta.Replace('Ú', 'U').Replace('Ù', 'U').Replace('Û', 'U');
        }

        /// <summary>
        /// Unlike ConsultarNFsePorNumero, this path never sets _numeroNota. The caller's XML goes
        /// straight to AssinarMensagem, so it must already hold the full ConsultarNfseEnvio
        /// content.
        /// </summary>
        public RetornoConsultaNFSe ConsultarNFsePorNumeroXML(string xmlConsulta)
        {
            try
            {
                var cabecalho = new CabecalhoGinfes(TipoWebServiceGinfes.ConsultaRps);

                var xmlCabecalho = cabecalho.MensagemXml();

                var xmlAssinado = AssinarMensagem(xmlConsulta);

                // Signing happens before the client is created, so a signing error is raised
                // without any network call.
                ConsultaPorNumeroWebServiceXML(xmlCabecalho, xmlAssinado);

                var retornoConsultaNFSe = ObterRetornoConsultaSituacao();

                return retornoConsultaNFSe;
            }
            catch (Exception e)
            {
                // Wraps failures the same way as ConsultarNFsePorNumero, with the same message
                // text, so callers cannot tell from the message which entry point failed.
                throw new ApplicationException(string.Format("Ocorreram problemas ao consultar nfse por numero nota na Ginfes. {0}{1}{2}", e.Message, Environment.NewLine, e.StackTrace));
            }
        }
    }
}
