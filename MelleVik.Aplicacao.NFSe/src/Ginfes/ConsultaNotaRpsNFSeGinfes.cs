/*
 * Queries an NFS-e by its RPS number and series through the municipal web service, in two message
 * layouts. The v3 path is ConsultarNFseRps: it stores the number and series, builds and signs the
 * request in Mensagem, calls the homologation or production SOAP client, and parses the reply in
 * ObterRetornoConsultaSituacao. The v2.04 path has two calls: ConverteXmlConsultaNFSePorRps reads
 * the number and series from a standard-format document and returns a signed request, and
 * ConsultarNFseRpsXml sends that XML and parses the reply in ObterRetornoConsultaRpsV204. The
 * fields _numeroRps and _serie must be written before either message builder runs. The web service
 * call writes the raw reply to _xmlRetornoConsulta, and the parsers then read it from there.
 */
using MelleVik.Aplicacao.NFSe.Ginfes.homologacao;
using MelleVik.Aplicacao.NFSe.Ginfes.producao;
using MelleVik.Aplicacao.NFSe.GinfesV204.Homologacao;
using MelleVik.Aplicacao.NFSe.GinfesV204.Producao;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.Schema;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.NFSe.Ginfes
{
    public class ConsultaNotaRpsNFSeGinfes : IConsultaNotaRpsNFSe, IConverteXmlNFSePadrao
    {
        private readonly string _urlWebService;
        private readonly X509Certificate2 _certificateX509;
        /// <summary>
        /// Written by ConsultarNFseRps or ConverteXmlConsultaNFSePorRps and read by Mensagem and
        /// ObterXmlConsultaRpsV204; a null _serie makes the builders throw at Trim.
        /// </summary>
        private int _numeroRps;
        private string _serie;
        /// <summary>
        /// Raw reply of the last service call, overwritten on every query and then parsed by the
        /// matching Obter... method.
        /// </summary>
        private string _xmlRetornoConsulta;
        /// <summary>
        /// Only a value equal to TipoAmbiente.Homologacao selects the homologation client; any
        /// other number goes to production.
        /// </summary>
        private readonly int _tipoAmbiente;
        private readonly Emitente _emitente;
        private readonly ConfiguracaoProxy _configProxy;
        private NotaFiscalServico _notaFiscalServico;

        public ConsultaNotaRpsNFSeGinfes(Emitente emitente, int tipoAmbiente, string urlWebService,
                                        X509Certificate2 certificateX509, ConfiguracaoProxy configProxy)
        {
            _emitente = emitente;
            _tipoAmbiente = tipoAmbiente;
            _urlWebService = urlWebService;
            _certificateX509 = certificateX509;
            _configProxy = configProxy;
        }

        #region Metodos Public
        /// <summary>
        /// Any exception, including the ApplicationException already raised by
        /// ConsultaPorRpsWebService, is wrapped again with this prefix plus the inner message and
        /// stack trace.
        /// </summary>
        public RetornoConsultaNFSe ConsultarNFseRps(int numeroRps, string serie)
        {
            try
            {
                // These must be set before ConsultaPorRpsWebService, because Mensagem reads them
                // while the request is being sent.
                _numeroRps = numeroRps;
                _serie = serie;

                var arquivoCabecalho = new CabecalhoGinfes(TipoWebServiceGinfes.ConsultaRps);
                string xmlCabecalho = arquivoCabecalho.MensagemXml();

                ConsultaPorRpsWebService(xmlCabecalho);

                RetornoConsultaNFSe arquivoRetornoConsulta = ObterRetornoConsultaSituacao();

                return arquivoRetornoConsulta;
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Ocorreram problemas ao consultar nfse por rps na Ginfes. " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// ServicePointManager.SecurityProtocol is process-wide, so setting it here also affects
        /// every later HTTPS connection in the process, not just this call.
        /// </summary>
        private void ConsultaPorRpsWebService(string xmlCabecalho)
        {
            try
            {
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(_emitente, EnumTipoSistema.GINFES);

                // The homologation branch returns early, so the production block below runs only
                // for every other environment value.
                if (_tipoAmbiente == (int)TipoAmbiente.Homologacao) //Homologação
                {
                    using (var servicoConsulta = new homologacao.ServiceGinfesImplService())
                    {
                        servicoConsulta.Url = _urlWebService;

                        if (_configProxy != null)
                        {
                            if (_configProxy.UsaProxy)
                            {
                                NetworkCredential credential = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                                // With UsaPorta the proxy is address plus PortaProxy; otherwise
                                // the second argument true sets BypassProxyOnLocal, so local
                                // addresses skip the proxy.
                                IWebProxy proxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                                                                        : new WebProxy(_configProxy.Endereco.Trim(), true);

                                if (_configProxy.RequerAutenticacao)
                                {
                                    // Credentials are attached only when authentication is
                                    // required and the user name is not blank; a user of "   " is
                                    // treated as absent.
                                    if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                        proxy.Credentials = credential;
                                }
                                servicoConsulta.Proxy = proxy;
                            }
                        }
                        // The certificate is attached to the request as a client certificate, and
                        // the same certificate signs the message in Mensagem.
                        servicoConsulta.ClientCertificates.Add(_certificateX509);
                        // Mensagem() runs here, so the message is built and signed at call time
                        // from the current _numeroRps and _serie.
                        _xmlRetornoConsulta = servicoConsulta.ConsultarNfsePorRpsV3(xmlCabecalho, Mensagem());
                    }
                    return;
                }
                //Produção
                using (var servico = new producao.ServiceGinfesImplService())
                {
                    servico.Url = _urlWebService;

                    if (_configProxy != null)
                    {
                        if (_configProxy.UsaProxy)
                        {
                            NetworkCredential credential = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                            IWebProxy proxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                                                                    : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                            {
                                if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = credential;
                            }
                            servico.Proxy = proxy;
                        }
                    }
                    servico.ClientCertificates.Add(_certificateX509);
                    _xmlRetornoConsulta = servico.ConsultarNfsePorRpsV3(xmlCabecalho, Mensagem());
                }
            }
            catch (Exception exception)
            {
                // Failures are turned into a readable message and rethrown; ConsultarNFseRps then
                // adds its own prefix on top.
                string msg = TratarMensagensErro.TratarExcecoes(exception);
                throw new ApplicationException(msg);
            }
        }

        /// <summary>
        /// Expects an already signed v2.04 request, such as the string returned by
        /// ConverteXmlConsultaNFSePorRps. Errors come back wrapped twice: first by
        /// ConsultarPorRpsV204 and then through TratarExcecoes.
        /// </summary>
        public RetornoConsultaNFSe ConsultarNFseRpsXml(string xmlConsulta)
        {
            try
            {
                return ConsultarPorRpsV204(xmlConsulta);
            }
            catch (Exception ex)
            {
                string msg = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(msg);
            }
        }


        #endregion

        #region Metodos Private

        /// <summary>
        /// Builds the v3 request by string concatenation, with the RPS type fixed at 1. For
        /// example, number 15 and series " A " give &lt;tipos:Numero&gt;15&lt;/tipos:Numero&gt; and
        /// &lt;tipos:Serie&gt;A&lt;/tipos:Serie&gt;, followed by the issuer's CNPJ and municipal
        /// registration under Prestador.
        /// </summary>
        private string Mensagem()
        {
            var strBuilder = new StringBuilder();
            strBuilder.AppendLine("<ConsultarNfseRpsEnvio xmlns=\"http://www.ginfes.com.br/servico_consultar_nfse_rps_envio_v03.xsd\" xmlns:tipos=\"http://www.ginfes.com.br/tipos_v03.xsd\">");
            strBuilder.AppendLine("<IdentificacaoRps>");

            strBuilder.AppendLine(string.Format("<tipos:Numero>{0}</tipos:Numero>", _numeroRps));
            strBuilder.AppendLine("<tipos:Serie>" + _serie.Trim() + "</tipos:Serie>");
            strBuilder.AppendLine("<tipos:Tipo>1</tipos:Tipo>");

            strBuilder.AppendLine("</IdentificacaoRps>");

            strBuilder.AppendLine("<Prestador>");
            strBuilder.AppendLine("<tipos:Cnpj>" + _emitente.CNPJ + "</tipos:Cnpj>");
            strBuilder.AppendLine("<tipos:InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</tipos:InscricaoMunicipal>");
            strBuilder.AppendLine("</Prestador>");

            strBuilder.AppendLine("</ConsultarNfseRpsEnvio>");

            string xmlAssinado = AssinarMensagem(strBuilder.ToString());

            return xmlAssinado;
        }

        private string AssinarMensagem(string mensagemXml)
        {
            var assinador = new AssinadorXMLAbrasf(_certificateX509, mensagemXml);
            var xmlAssinado = assinador.AssinarMensagemXml("ConsultarNfseRpsEnvio", "ConsultarNfseRpsEnvio");
            return xmlAssinado;
        }

        /// <summary>
        /// Reads the v3 reply. A ListaMensagemRetorno is looked up first in the tipos namespace and
        /// then without a namespace. If it is found without one, ns is switched to empty so that
        /// its children are also read unqualified.
        /// </summary>
        private RetornoConsultaNFSe ObterRetornoConsultaSituacao()
        {
            var retornoConsulta = new RetornoConsultaNFSe();
            // XDocument.Parse throws on a null or malformed reply; ConsultarNFseRps turns that
            // into its wrapped ApplicationException.
            XDocument doc = XDocument.Parse(_xmlRetornoConsulta);
            XNamespace ns = "http://www.ginfes.com.br/tipos_v03.xsd";
            

            var root = doc.Root;
            if (root != null)
            {
                var eListaMensagens = root.Element(XName.Get("ListaMensagemRetorno", ns.NamespaceName));
                if (eListaMensagens == null)
                {
                    eListaMensagens = root.Element(XName.Get("ListaMensagemRetorno"));
                    if (eListaMensagens != null)
                        ns = string.Empty;
                }

                if (eListaMensagens != null)
                {
                    var eMensagemRetorno = eListaMensagens.Elements(XName.Get("MensagemRetorno", ns.NamespaceName));
                    if (eMensagemRetorno != null)
                    {
                        foreach (var eMensagem in eMensagemRetorno)
                        {
                            string codigo = eMensagem.Element(XName.Get("Codigo", ns.NamespaceName))?.Value;
                            string mensagemErro = eMensagem.Element(XName.Get("Mensagem", ns.NamespaceName))?.Value;
                            string  correcao = eMensagem.Element(XName.Get("Correcao", ns.NamespaceName))?.Value;

                            // Messages are appended with no separator between entries, so two
                            // messages read as one continuous string.
                            retornoConsulta.MensagemRetorno += "Código: " + codigo;
                            retornoConsulta.MensagemRetorno += " Mensgem: " + mensagemErro;
                            retornoConsulta.MensagemRetorno += " Correção: " + correcao;
                        }
                    }
                }
                else
                {
                    var nsConsultarNfseRpsResposta = "http://www.ginfes.com.br/servico_consultar_nfse_rps_resposta_v03.xsd";
                    // CompNfse is searched for in the response namespace, while its children use
                    // the tipos namespace held in ns.
                    var eCompNfse = root.Element(XName.Get("CompNfse", nsConsultarNfseRpsResposta));
                    if (eCompNfse == null)
                        retornoConsulta.MensagemRetorno = root.ToString(SaveOptions.DisableFormatting);

                    var eNfseCancelamento = eCompNfse?.Element(XName.Get("NfseCancelamento", ns.NamespaceName));
                    var eNfseSubstituicao = eCompNfse?.Element(XName.Get("NfseSubstituicao", ns.NamespaceName));

                    if (eNfseCancelamento != null)
                    {
                        // A NfseCancelamento without Confirmacao or InfConfirmacaoCancelamento
                        // throws NullReferenceException here.
                        var eConfirmacao = eNfseCancelamento.Element(XName.Get("Confirmacao", ns.NamespaceName)).Element(XName.Get("InfConfirmacaoCancelamento", ns.NamespaceName));

                        var eSucesso = eConfirmacao.Element(XName.Get("Sucesso", ns.NamespaceName));
                        if (eSucesso != null)
                        {
                            // Convert.ToBoolean accepts only "true" or "false" in any case; any
                            // other text throws FormatException.
                            bool sucesso = Convert.ToBoolean(eSucesso.Value);
                            if (sucesso)
                            {
                                retornoConsulta.NotaCancelada = true;

                                var eDataHora = eConfirmacao.Element(XName.Get("DataHora", ns.NamespaceName));

                                // The timestamp is parsed with the current culture and reduced to
                                // a date, e.g. 2020-03-05T10:00:00 becomes 05/03/2020.
                                string cancelamento = eDataHora.Value != null ? Convert.ToDateTime(eDataHora.Value).ToString("dd/MM/yyyy") : string.Empty;

                                retornoConsulta.MensagemRetorno = "Nota Cancelada em Data: " + cancelamento;
                            }
                            else 
                            {
                                retornoConsulta.MensagemRetorno = "Nota não está cancelada.";
                            }


                        }
                    }
                    else if (eNfseSubstituicao != null)
                    {
                        var eSubstituicaoNfse = eNfseSubstituicao.Element(XName.Get("SubstituicaoNfse", ns.NamespaceName));

                        var eNfseSubstituida = eSubstituicaoNfse.Element(XName.Get("NfseSubstituidora", ns.NamespaceName));
                    }
                    

                    // Stays null when no CompNfse was found.
                    retornoConsulta.XmlNotas = eCompNfse?.ToString(SaveOptions.DisableFormatting);
                }
            }
            // Erro is true whenever any message was set, so a cancelled note, which sets a
            // message, also reports Erro = true.
            retornoConsulta.Erro = !string.IsNullOrEmpty(retornoConsulta.MensagemRetorno);
            return retornoConsulta;
        }

        /// <summary>
        /// Sends a prebuilt v2.04 request with a header built by MensagemXmlV204. The security
        /// protocol is chosen from the issuer's own TipoSistema rather than a fixed system.
        /// </summary>
        private RetornoConsultaNFSe ConsultarPorRpsV204(string xmlEnvio)
        {
            try
            {
                var arquivoCabecalho = new CabecalhoGinfes(TipoWebServiceGinfes.RecepcaoRps);
                var xmlCabecalho = arquivoCabecalho.MensagemXmlV204();

                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(_emitente, _emitente.TipoSistema);

                if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
                {
                    using (var servicoConsulta = new GinfesV204.Homologacao.NfseImplService())
                    {
                        servicoConsulta.Url = _urlWebService;
                        servicoConsulta.Proxy = SetarProxy();
                        servicoConsulta.ClientCertificates.Add(_certificateX509);
                        _xmlRetornoConsulta = servicoConsulta.ConsultarNfsePorRps(xmlCabecalho, xmlEnvio);
                    }
                }
                else
                {
                    using (var servicoConsultaProducao = new GinfesV204.Producao.NfseImplService())
                    {
                        servicoConsultaProducao.Url = _urlWebService;
                        servicoConsultaProducao.Proxy = SetarProxy();
                        servicoConsultaProducao.ClientCertificates.Add(_certificateX509);
                        _xmlRetornoConsulta = servicoConsultaProducao.ConsultarNfsePorRps(xmlCabecalho, xmlEnvio);
                    }
                }

                // In debug mode the raw reply is saved to a file before it is checked or parsed.
                if(ConfiguracaoHost.FlagDebug)
                    ConfiguracaoHost.SalvarXmlFuncaoDebug("ConsultaRpsRetPrefeitura.xml", _xmlRetornoConsulta);

                // A null or empty reply is raised as an error here, before XDocument.Parse is
                // reached.
                if(string.IsNullOrEmpty(_xmlRetornoConsulta))
                    throw new Exception("Prefeitura retornou nulo para consulta de RPS!");

                return ObterRetornoConsultaRpsV204();
            }
            catch (Exception exception)
            {
                throw new ApplicationException("Ocorreram problemas ao consultar rps: " + exception.Message + Environment.NewLine + exception.StackTrace);
            }
        }

        /// <summary>
        /// The prefix ns4 is bound to the request namespace held in variable ns2, and the prefix
        /// ns2 to the types namespace held in ns3. The CNPJ sits inside CpfCnpj, and the finished
        /// text is signed with the request namespace passed as the last argument.
        /// </summary>
        private string ObterXmlConsultaRpsV204()
        {
            var ns2 = "http://www.giss.com.br/consultar-nfse-rps-envio-v2_04.xsd";
            var ns3 = "http://www.giss.com.br/tipos-v2_04.xsd";
            var doc = new StringBuilder();
            doc.AppendLine("<ns4:ConsultarNfseRpsEnvio xmlns:ns4=\"" + ns2 + "\" xmlns:ns2=\"" + ns3 + "\">");
            doc.AppendLine("<ns4:IdentificacaoRps>");
            doc.AppendLine(string.Format("<ns2:Numero>{0}</ns2:Numero>", _numeroRps));
            doc.AppendLine("<ns2:Serie>" + _serie.Trim() + "</ns2:Serie>");
            doc.AppendLine("<ns2:Tipo>1</ns2:Tipo>");
            doc.AppendLine("</ns4:IdentificacaoRps>");

            doc.AppendLine("<ns4:Prestador>");
            doc.AppendLine("<ns2:CpfCnpj>");
            doc.AppendLine("<ns2:Cnpj>" + _emitente.CNPJ + "</ns2:Cnpj>");
            doc.AppendLine("</ns2:CpfCnpj>");
            doc.AppendLine("<ns2:InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</ns2:InscricaoMunicipal>");
            doc.AppendLine("</ns4:Prestador>");

            doc.AppendLine("</ns4:ConsultarNfseRpsEnvio>");

            var assinador = new AssinadorXMLGinfes(_certificateX509, doc.ToString());
            var assinado = assinador.AssinarXmlGissOnLineV204("ConsultarNfseRpsEnvio", string.Empty, ns2);
            return assinado;
        }

        /// <summary>
        /// Starts with non-null defaults, so XmlNotas and MensagemRetorno are empty strings, not
        /// null, when nothing is found. ListaMensagemRetorno and CompNfse are read only as direct
        /// children of the root, in the types namespace.
        /// </summary>
        private RetornoConsultaNFSe ObterRetornoConsultaRpsV204()
        {
            var retornoConsulta = new RetornoConsultaNFSe() {Erro = false, MensagemRetorno = string.Empty, NotaCancelada = false, XmlNotas = string.Empty};

            var ns3 = "http://www.giss.com.br/tipos-v2_04.xsd";

            var doc = XDocument.Parse(_xmlRetornoConsulta);
            var root = doc.Root;
            var eListaMensagens = root.Element(XName.Get("ListaMensagemRetorno", ns3));
            var ComNfse = root.Element(XName.Get("CompNfse", ns3));
            if (eListaMensagens != null)
            {
                // Any message list marks the result as an error, and CompNfse is then ignored even
                // if present.
                retornoConsulta.Erro = true;
                var eMensagemRetorno = eListaMensagens.Elements(XName.Get("MensagemRetorno", ns3));

                string codigo = string.Empty;
                string mensagemErro = string.Empty;
                string correcao = string.Empty;
                foreach (var eMensagem in eMensagemRetorno)
                {
                    codigo = eMensagem.Element(XName.Get("Codigo", ns3))?.Value;
                    mensagemErro = eMensagem.Element(XName.Get("Mensagem", ns3))?.Value;
                    correcao = eMensagem.Element(XName.Get("Correcao", ns3))?.Value;

                    // Entries are concatenated without a separator between them.
                    retornoConsulta.MensagemRetorno += "Código: " + codigo + " - Mensagem: " + mensagemErro + " - Correção: " + correcao;
                }
            }
            else
            {
                if (ComNfse != null)
                    retornoConsulta.XmlNotas = ComNfse.ToString();
            }
            return retornoConsulta;
        }

        /// <summary>
        /// Returns null when there is no proxy configuration or UsaProxy is false. Otherwise it
        /// applies the same address, port, bypass and credential rules as the inline proxy code in
        /// ConsultaPorRpsWebService.
        /// </summary>
        private IWebProxy SetarProxy()
        {
            IWebProxy proxy = null;
            if (_configProxy != null)
            {
                if (_configProxy.UsaProxy)
                {
                    NetworkCredential credential = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                    proxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);

                    if (_configProxy.RequerAutenticacao)
                    {
                        if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                            proxy.Credentials = credential;
                    }
                }
            }

            return proxy;
        }
        #endregion

        /// <summary>
        /// Reads IdentificacaoRps from the root of the standard-format document and overwrites this
        /// instance's _numeroRps and _serie. It then returns the signed v2.04 request for
        /// ConsultarNFseRpsXml.
        /// </summary>
        public string ConverteXmlConsultaNFSePorRps(string _xmlConsultaPadrao)
        {
            XNamespace ns = "http://www.ixvinia.com.br/HostNFe";
            XDocument doc = XDocument.Parse(_xmlConsultaPadrao);
            var root = doc.Root;

            var eIdentificacaoRps = root.Element(XName.Get("IdentificacaoRps", ns.NamespaceName));
            if (eIdentificacaoRps == null)
                throw new ApplicationException("Não foi possível obter o elemento IdentificacaoRps");

            // A missing or non-numeric Numero leaves _numeroRps at 0, because TryParse sets its
            // out value to 0 on failure.
            int.TryParse(eIdentificacaoRps.Element(XName.Get("Numero", ns.NamespaceName))?.Value, out _numeroRps);
            // A missing Serie makes _serie null, and ObterXmlConsultaRpsV204 then throws at Trim.
            _serie = eIdentificacaoRps.Element(XName.Get("Serie", ns.NamespaceName))?.Value;

            string consultaRpsFormatoGinfes = ObterXmlConsultaRpsV204();

            return consultaRpsFormatoGinfes;
        }

        public void SetarNotaFiscal(NotaFiscalServico notaFiscalServico)
        {
            _notaFiscalServico = notaFiscalServico;
        }
    }
}
