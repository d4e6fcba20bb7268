/*
 * Builds, signs and sends an NFS-e cancellation request to the SilTecnologia web services, then
 * turns the reply into a RetornoCancelamentoNFSe. The emitter's VersaoNfse picks one of three
 * paths: the Abrasf 1.00/2.02/2.04 nfd service, the Abrasf 2.03 WCF channel, or the national 1.01
 * event service. Each path has its own builder, sender and reply reader. A caller must call
 * SetarDadosUsuario and ConverteXmlCancelaNFSePadrao before CancelarNFse. Those two calls fill the
 * credential fields and _xmlCancelar that the sender reads. The sender stores the raw reply in
 * _xmlRetorno, and the matching reader parses it.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.ServiceModel;
using System.Xml.Linq;
using MelleVik.Modelo;
using MelleVik.Modelo.Entidades;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.WSSilTecnologiaEntrada;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using MelleVik.Aplicacao.NFSe.Schema;
using MelleVik.Aplicacao.NFSe.SilTecnologiaNacional.Homologacao;
using MelleVik.Aplicacao.NFSe.SilTecnologiaNacional.Producao;
using MelleVik.Aplicacao.NFSe.WebServiceSilTecnologia;

namespace MelleVik.Aplicacao.NFSe.SilTecnologia
{
    public class CancelamentoNFSeSilTecnologia : ICancelamentoNFSe, ICancelamentoNFSeSilTecnologia
    {
        private readonly X509Certificate2 _certificateX509;
        private readonly Emitente _emitente;
        private readonly string _urlWebService;
        private readonly int _tipoAmbiente;
        private readonly ConfiguracaoProxy _configProxy;
        private readonly string _numeroNota;
        /// <summary>
        /// Raw reply text written by whichever sender ran and read by the matching ObterRetorno
        /// method. It is not cleared between calls.
        /// </summary>
        private string _xmlRetorno;

        private string _cpfUsuario;
        /// <summary>
        /// Holds UtilNFSe.CriarHash of the password, or an empty string when no password was given.
        /// It is sent only on the Abrasf 1.00/2.02/2.04 path, together with _cpfUsuario.
        /// </summary>
        private string _senhaAcesso;
        /// <summary>
        /// Signed request XML produced by ConverteXmlCancelaNFSePadrao. It stays null until that
        /// method has run for a supported version.
        /// </summary>
        private string _xmlCancelar;
        private string _ibgePrestador;

        /// <summary>
        /// Used only by the Abrasf 2.03 sender to choose the certificate store location, so that
        /// path needs SetarDadosUsuario to have supplied it.
        /// </summary>
        Certificado OCertificado;

        #region Namespace
        /// <summary>
        /// Namespace of the standard cancellation XML that the national 1.01 builder reads its
        /// Pedido elements from.
        /// </summary>
        private const string xmlns = "http://www.ixvinia.com.br/HostNFe";
        #endregion


        /// <summary>
        /// Only stores its arguments. Nothing is validated here, so a null emitente surfaces later
        /// when VersaoNfse is read.
        /// </summary>
        public CancelamentoNFSeSilTecnologia(Emitente emitente,
                                            int tipoAmbiente,
                                            string urlWebService,
                                            X509Certificate2 certificadoX509,
                                            ConfiguracaoProxy configProxy,
                                            string numeroNota)
        {
            _tipoAmbiente = tipoAmbiente;
            _emitente = emitente;
            _urlWebService = urlWebService;
            _certificateX509 = certificadoX509;
            _configProxy = configProxy;
            _numeroNota = numeroNota;
        }

        /// <summary>
        /// Must run before building or sending. The password is hashed here once, so callers pass
        /// the plain value, and an empty or null password yields an empty _senhaAcesso rather than
        /// a hash of nothing.
        /// </summary>
        public void SetarDadosUsuario(string usuario, string senha, string ibgePrestador, Certificado certificado)
        {
            _cpfUsuario = usuario;
            _senhaAcesso = !string.IsNullOrEmpty(senha) ? UtilNFSe.CriarHash(senha) : string.Empty;
            _ibgePrestador = ibgePrestador;
            OCertificado = certificado;
        }
        /// <summary>
        /// Runs the sender and then the reader for the emitter's schema version. A sender failure
        /// throws before any reader runs. The result is whatever the reader builds, and an empty
        /// reply throws ApplicationException.
        /// </summary>
        public RetornoCancelamentoNFSe CancelarNFse()
        {
            RetornoCancelamentoNFSe oRetorno = null;
            switch (_emitente.VersaoNfse)
            {
                case VersaoSchemaNfse.Abrasf100:
                case VersaoSchemaNfse.Abrasf202:
                case VersaoSchemaNfse.Abrasf204:
                    ComuminicarWebServiceCancelamento();
                    oRetorno = ObterRetornoCancelamento();
                    break;

                case VersaoSchemaNfse.Abrasf203:
                    ComunicarWebServiceCancelamentoV203();
                    oRetorno = ObterRetornoCancelamentoV203();
                    break;

                case VersaoSchemaNfse.PrefinsNacional101:
                    ComunicarWebServiceCancelamentoNacionalV101();
                    oRetorno = ObterRetornoCancelamentoNacionalV101();
                    break;

                // Versions without a case send nothing, and the method returns null.
                default:
                    break;
            }
            return oRetorno;
        }
        /// <summary>
        /// Calls nfdEntradaCancelar on the SOAP client with the user, the hashed password and the
        /// signed nfd XML, using the X509 certificate for TLS client authentication.
        /// </summary>
        private void ComuminicarWebServiceCancelamento()
        {
            try
            {
                // ServicePointManager.SecurityProtocol is process-wide, so this setting also
                // applies to every later HTTP connection in the process.
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.SILTECNOLOGIA);

                using (var sT = new WSEntradaService())
                {
                    sT.Url = _urlWebService;

                    if (_configProxy != null && _configProxy.UsaProxy)
                    {
                        var credentialCache = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                        // With UsaPorta the proxy is built from address and port. Otherwise only
                        // the address is used, and the second argument makes local addresses
                        // bypass the proxy.
                        var prox = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);

                        // Credentials are attached only when authentication is required and the
                        // user name is non-blank after trimming. The password is not checked, so a
                        // blank password is still sent.
                        if (_configProxy.RequerAutenticacao)
                        {
                            if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                prox.Credentials = credentialCache;
                        }
                        sT.Proxy = prox;
                    }

                    sT.ClientCertificates.Add(_certificateX509);
                    _xmlRetorno = sT.nfdEntradaCancelar(_cpfUsuario, _senhaAcesso, _xmlCancelar);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including proxy setup and transport errors, reaches the caller as
                // an ApplicationException whose message comes from TratarExcecoes, not the
                // original exception type.
                var mensagemException = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagemException);
            }
        }

        /// <summary>
        /// Abrasf 2.03 goes through a WCF channel over HTTPS with certificate transport security
        /// instead of the generated SOAP client, and it sends no user or password.
        /// </summary>
        private void ComunicarWebServiceCancelamentoV203()
        {
            try
            {
                // Only CurrentUser maps to the current-user store. Every other TipoLocal value
                // uses LocalMachine.
                StoreLocation localStore = OCertificado.TipoLocal == Certificado.Local.CurrentUser ? StoreLocation.CurrentUser : StoreLocation.LocalMachine;

                System.Uri uri = new System.Uri(_urlWebService);
                BasicHttpsBinding myBinding = new BasicHttpsBinding();
                myBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                using (ChannelFactory<Abrasf23> remotingFactory = new ChannelFactory<Abrasf23>(myBinding, new EndpointAddress(uri)))
                {
                    // WCF looks the certificate up again in the My store by the subject name of
                    // _certificateX509, so a matching certificate with its private key must be
                    // installed in that store.
                    remotingFactory.Credentials.ClientCertificate.SetCertificate(_certificateX509.SubjectName.Name, localStore, System.Security.Cryptography.X509Certificates.StoreName.My);
                    Abrasf23 port = remotingFactory.CreateChannel();

                    var request = new cancelarNfseRequest { Body = new cancelarNfseRequestBody { xml = _xmlCancelar } };
                    var response = port.cancelarNfse(request);
                    // The reply XML is the string held in the response's return member.
                    _xmlRetorno = response.Body.@return;
                }
            }
            catch (Exception ex)
            {
                var mensagemException = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagemException);
            }
        }

        /// <summary>
        /// The national 1.01 service has separate generated clients for homologation and
        /// production. Both take only the signed event XML and authenticate with the client
        /// certificate.
        /// </summary>
        private void ComunicarWebServiceCancelamentoNacionalV101()
        {
            try
            {
                // When debug is on, the request is saved before sending and the reply after it. A
                // failed call leaves only the request file.
                if (ConfiguracaoHost.FlagDebug)
                    ConfiguracaoHost.SalvarXmlFuncaoDebug("CancelarNFseSilTecnologia_Envio.xml", _xmlCancelar);

                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(_emitente, EnumTipoSistema.SILTECNOLOGIA);

                // Any _tipoAmbiente other than Homologacao goes to the production client.
                if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
                {
                    using (var sT = new SilTecnologiaNacional.Homologacao.NotaFiscalNacionalService())
                    {
                        sT.Url = _urlWebService;

                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var credentialCache = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            var prox = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                            {
                                if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    prox.Credentials = credentialCache;
                            }
                            sT.Proxy = prox;
                        }

                        sT.ClientCertificates.Add(_certificateX509);
                        _xmlRetorno = sT.NotaFiscalNacionalCancelar(_xmlCancelar);
                    }
                }
                else
                {
                    using (var sT = new SilTecnologiaNacional.Producao.NotaFiscalNacionalService())
                    {
                        sT.Url = _urlWebService;

                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var credentialCache = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            var prox = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                            {
                                if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    prox.Credentials = credentialCache;
                            }
                            sT.Proxy = prox;
                        }

                        sT.ClientCertificates.Add(_certificateX509);
                        _xmlRetorno = sT.NotaFiscalNacionalCancelar(_xmlCancelar);
                    }
                }

                if (ConfiguracaoHost.FlagDebug)
                    ConfiguracaoHost.SalvarXmlFuncaoDebug("CancelarNFseSilTecnologia_Ret.xml", _xmlRetorno);

            }
            catch (Exception ex)
            {
                var mensagemException = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagemException);
            }
        }

        /// <summary>
        /// Reads the nfd-style reply. An empty reply throws before parsing. That
        /// ApplicationException passes through the outer rethrow unchanged, unlike sender failures,
        /// which are wrapped.
        /// </summary>
        private RetornoCancelamentoNFSe ObterRetornoCancelamento()
        {
            try
            {
                RetornoCancelamentoNFSe oRetorno = new RetornoCancelamentoNFSe();

                if (string.IsNullOrEmpty(_xmlRetorno))
                    throw new ApplicationException("Retorno vazio do WebService da Prefeitura!");

                //Verifica se o retorno é um xml
                try
                {
                    // Read like the nfdSaida reply: nfdok confirms the cancellation, nfderro carries
                    // the error code in codigoerro. Any other XML is a failure whose message is the
                    // reply itself.
                    var x = XDocument.Parse(_xmlRetorno);
                    var nfdErro = x.Descendants(XName.Get("nfderro")).FirstOrDefault();
                    oRetorno.Data = System.DateTime.Now;
                    // An nfderro element makes the result a failure even if nfdok is also present.
                    oRetorno.Sucesso = nfdErro == null && x.Descendants(XName.Get("nfdok")).Any();
                    // For example, a reply containing nfderro with codigoerro="12" gives "Código:
                    // 12". If codigoerro is missing, the message is just "Código: ".
                    oRetorno.MensagemRetorno = oRetorno.Sucesso ? "NFSe Cancelada com sucesso" : nfdErro != null ? "Código: " + nfdErro.Attribute(XName.Get("codigoerro"))?.Value : _xmlRetorno;
                    // The parsed reply is kept only on success. Failures carry their detail in
                    // MensagemRetorno instead.
                    oRetorno.XmlRetorno = oRetorno.Sucesso ? x.Root.ToString() : string.Empty;
                }
                catch
                {
                    // Text that is not well-formed XML ends here, and the raw reply becomes the
                    // error message.
                    oRetorno.Data = System.DateTime.Now;
                    oRetorno.MensagemRetorno = _xmlRetorno;
                    oRetorno.Sucesso = false;
                    oRetorno.XmlRetorno = string.Empty;
                }

                return oRetorno;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Reads the Abrasf 2.03 reply. Element names are matched with no namespace, so only direct
        /// children of the root that are in no namespace are found.
        /// </summary>
        private RetornoCancelamentoNFSe ObterRetornoCancelamentoV203()
        {
            try
            {
                RetornoCancelamentoNFSe oRetorno = new RetornoCancelamentoNFSe();

                if (string.IsNullOrEmpty(_xmlRetorno))
                    throw new ApplicationException("Retorno vazio do WebService da Prefeitura!");

                XDocument xml = XDocument.Parse(_xmlRetorno);
                XElement root = xml.Root;

                XElement retCancelamento = root.Element(XName.Get("RetCancelamento"));
                XElement listaMensagemRet = root.Element(XName.Get("ListaMensagemRetorno"));

                // ListaMensagemRetorno is checked first, so its presence means failure even when
                // RetCancelamento is also present.
                if (listaMensagemRet != null)
                {
                    oRetorno.Data = System.DateTime.Now;
                    oRetorno.Sucesso = false;
                    oRetorno.XmlRetorno = string.Empty;

                    foreach (var mensagemRetorno in listaMensagemRet.Elements())
                    {
                        // A missing or non-numeric Codigo is written as 0, because TryParse leaves
                        // the out value at zero.
                        int.TryParse(mensagemRetorno.Element(XName.Get("Codigo"))?.Value, out int _codigo);
                        string _mensagem = mensagemRetorno.Element(XName.Get("Mensagem"))?.Value;
                        string _correcao = mensagemRetorno.Element(XName.Get("Correcao"))?.Value;

                        // Entries are joined with no separator. Two entries give "Código: 1 -
                        // Mensagem: A - Correção: B" followed directly by the next "Código: ...".
                        oRetorno.MensagemRetorno += $"Código: {_codigo} - Mensagem: {_mensagem?.Trim()} - Correção: {_correcao?.Trim()}";
                    }

                    return oRetorno;
                }

                // Success needs the chain RetCancelamento/NfseCancelamento/Confirmacao/Pedido. If
                // RetCancelamento exists but a later link is missing, the result is returned with
                // none of its fields set here.
                if (retCancelamento != null)
                {
                    XElement nfseCancelamento = retCancelamento.Element(XName.Get("NfseCancelamento"));
                    if (nfseCancelamento != null)
                    {
                        XElement confirmacao = nfseCancelamento.Element(XName.Get("Confirmacao"));
                        if (confirmacao != null)
                        {
                            XElement pedido = confirmacao.Element(XName.Get("Pedido"));
                            XElement dataHora = confirmacao.Element(XName.Get("DataHora"));

                            if (pedido != null)
                            {
                                oRetorno.Sucesso = true;
                                oRetorno.MensagemRetorno = "NFSe Cancelada com sucesso";
                                oRetorno.XmlRetorno = root.ToString();
                                // The date comes from the reply's DataHora. If it is missing or
                                // unparsable, TryParse leaves DateTime.MinValue.
                                DateTime.TryParse(dataHora?.Value, out DateTime _dataRetorno);
                                oRetorno.Data = _dataRetorno;
                            }
                        }
                    }
                }
                else
                {
                    // Neither a message list nor RetCancelamento counts as a failure with a
                    // generic message.
                    oRetorno.Data = System.DateTime.Now;
                    oRetorno.Sucesso = false;
                    oRetorno.XmlRetorno = string.Empty;
                    oRetorno.MensagemRetorno = "Erro ao efetuar cancelamento da NFse";
                }

                return oRetorno;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the national 1.01 reply. Only a Status exactly equal to "ERRO" (case-sensitive) is
        /// a failure, and any other status is treated as a successful cancellation.
        /// </summary>
        private RetornoCancelamentoNFSe ObterRetornoCancelamentoNacionalV101()
        {
            try
            {
                RetornoCancelamentoNFSe oRetorno = new RetornoCancelamentoNFSe();

                if (string.IsNullOrEmpty(_xmlRetorno))
                    throw new ApplicationException("Retorno vazio do WebService da Prefeitura");

                XDocument xml = XDocument.Parse(_xmlRetorno);
                XElement root = xml.Root;

                string status = root.Element(XName.Get("Status"))?.Value;
                if (status.Equals("ERRO"))
                {
                    oRetorno.Sucesso = false;
                    oRetorno.MensagemRetorno = root.Element(XName.Get("MensagemErro"))?.Value;
                }
                else
                {
                    oRetorno.Sucesso = true;
                    oRetorno.MensagemRetorno = "Nota Cancelada com sucesso!";
                }
                // Unlike the other readers, this one always keeps the reply XML, on failure as
                // well as on success.
                oRetorno.XmlRetorno = root.ToString();
                oRetorno.Data = DateTime.Now;

                return oRetorno;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds and signs _xmlCancelar for the emitter's version. The argument is ignored for
        /// Abrasf 2.03, which builds its request from the number, emitter and IBGE fields. Unlisted
        /// versions leave _xmlCancelar unchanged.
        /// </summary>
        public void ConverteXmlCancelaNFSePadrao(string _xmlAutorizado)
        {
            switch (_emitente.VersaoNfse)
            {
                case VersaoSchemaNfse.Abrasf100:
                case VersaoSchemaNfse.Abrasf202:
                case VersaoSchemaNfse.Abrasf204:
                    ObterXmlCancelamento(_xmlAutorizado);
                    break;

                case VersaoSchemaNfse.Abrasf203:
                    ObterXmlCancelamentoV203();
                    break;

                case VersaoSchemaNfse.PrefinsNacional101:
                    ObterXmlCancelamentoNacionalV101(_xmlAutorizado);
                    break;
            }
        }
        /// <summary>
        /// Reuses the caller's XML as the request body instead of building one.
        /// </summary>
        private void ObterXmlCancelamento(string _xmlAutorizado)
        {
            var sb = new StringBuilder();
            // This is a plain text replace, so every occurrence of NOTA_FISCAL becomes nfd,
            // including any inside values or attributes, not only element names.
            sb.Append(_xmlAutorizado.Replace("NOTA_FISCAL", "nfd") ?? "");
            _xmlCancelar = sb.ToString();

            // Assina o XML
            var oAssinar = new AssinadorXMLAbrasf(_certificateX509, _xmlCancelar);
            // Both element names passed to the signer are nfd, so the root element written by the
            // replace above must be named nfd.
            var arquivoAssinado = oAssinar.AssinarMensagemXml("nfd", "nfd");
            _xmlCancelar = arquivoAssinado;
        }

        /// <summary>
        /// Builds the 2.03 CancelarNfseEnvio request as text from _numeroNota, the emitter and
        /// _ibgePrestador, so SetarDadosUsuario must have supplied the IBGE code first.
        /// </summary>
        private void ObterXmlCancelamentoV203()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<CancelarNfseEnvio>");
            sb.AppendLine("<Pedido>");
            sb.AppendLine("<InfPedidoCancelamento>");
            sb.AppendLine("<IdentificacaoNfse Id=\"CANC0001\">");
            sb.AppendLine("<Numero>" + _numeroNota + "</Numero>");
            sb.AppendLine("<CpfCnpj>");
            // In homologation the CNPJ and the municipal registration are fixed literals. In
            // production they come from the emitter.
            if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
                sb.AppendLine("<Cnpj>99999999999999</Cnpj>");
            else
                sb.AppendLine("<Cnpj>" + _emitente.CNPJ + "</Cnpj>");
            sb.AppendLine("</CpfCnpj>");
            if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
                sb.AppendLine("<InscricaoMunicipal>113532</InscricaoMunicipal>");
            else
                sb.AppendLine("<InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</InscricaoMunicipal>");
            sb.AppendLine("<CodigoMunicipio>" + _ibgePrestador + "</CodigoMunicipio>");
            sb.AppendLine("</IdentificacaoNfse>");
            // The cancellation code is always sent as 1, whatever reason the caller had.
            sb.AppendLine("<CodigoCancelamento>1</CodigoCancelamento>");
            sb.AppendLine("</InfPedidoCancelamento>");
            sb.AppendLine("</Pedido>");
            sb.AppendLine("</CancelarNfseEnvio>");

            //XML_CANCELAR 
            string sXml = sb.ToString();

            // Assina o XML
            var oAssinar = new AssinadorXMLAbrasf(_certificateX509, sXml);
            // The signer receives InfPedidoCancelamento and Pedido, matching the element names
            // written above.
            _xmlCancelar = oAssinar.AssinarMensagemXml("InfPedidoCancelamento", "Pedido");
        }

        /// <summary>
        /// Turns the standard cancellation XML into a national NFS-e cancellation event. The input
        /// must have Pedido/InfPedidoCancelamento/IdentificacaoNfse in the xmlns namespace, or an
        /// ApplicationException names the missing element.
        /// </summary>
        private void ObterXmlCancelamentoNacionalV101(string _xmlCancelaPadrao)
        {
            string xmlns = CancelamentoNFSeSilTecnologia.xmlns;
            try
            {
                var docXmlCancela = XDocument.Parse(_xmlCancelaPadrao);
                var rootXmlCancela = docXmlCancela.Root;
                XElement elementPedido = rootXmlCancela.Element(XName.Get("Pedido", xmlns)) ?? throw new ApplicationException("Elemento Pedido não encontrado no XML padrão");
                XElement elementInfCancelamento = elementPedido.Element(XName.Get("InfPedidoCancelamento", xmlns)) ?? throw new ApplicationException("Elemento InfPedidoCancelamento não encontrado no XML padrão");
                XElement elementIdentificacao = elementInfCancelamento.Element(XName.Get("IdentificacaoNfse", xmlns)) ?? throw new ApplicationException("Elemento IdentificacaoNfse não encontrado no XML padrão");

                // The zzz specifier writes the local UTC offset with a colon, such as -03:00. The
                // same value fills both dhProc and dhEvento.
                string dataHora = DateTimeOffset.Now.ToString("yyyy-MM-dd'T'HH:mm:sszzz");
                string numeroNFSe = elementIdentificacao.Element(XName.Get("Numero", xmlns))?.Value;
                string codigoMotivo = elementInfCancelamento.Element(XName.Get("CodigoCancelamento", xmlns))?.Value;
                string motivoDescricao = elementInfCancelamento.Element(XName.Get("Ixvinia_MotivoCancelamento", xmlns))?.Value;

                // CodigoVerificacao from the input is used as the access key in chNFSe and in both
                // Id attributes.
                string chaveAcesso = elementIdentificacao.Element(XName.Get("CodigoVerificacao", xmlns))?.Value;
                // The Ids are built by concatenation. A key "ABC" gives Ids EVTABC101101 and
                // PREABC101101, and a missing key leaves just the prefix and the fixed suffix.
                string idInfEvento = "EVT" + chaveAcesso + "101101";
                string idInfPedRegEvento = "PRE" + chaveAcesso + "101101";

                StringBuilder sb = new StringBuilder();
                sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                sb.AppendLine("<evento xmlns=\"http://www.sped.fazenda.gov.br/nfse\" versao=\"1.00\">");
                sb.AppendLine("<infEvento xmlns=\"http://www.sped.fazenda.gov.br/nfse\" Id=\"" + idInfEvento + "\">");
                sb.AppendLine("<verAplic>3.0</verAplic>");
                // The integer value of _tipoAmbiente is written directly into ambGer and tpAmb.
                sb.AppendLine($"<ambGer>{_tipoAmbiente}</ambGer>");
                sb.AppendLine("<nSeqEvento>0</nSeqEvento>");
                sb.AppendLine("<dhProc>" + dataHora + "</dhProc>");
                sb.AppendLine("<nDFSe>0</nDFSe>");
                sb.AppendLine("<pedRegEvento versao=\"1.00\">");
                sb.AppendLine("<infPedReg Id=\"" + idInfPedRegEvento + "\">");
                sb.AppendLine($"<tpAmb>{_tipoAmbiente}</tpAmb>");
                sb.AppendLine("<verAplic>3.0</verAplic>");
                sb.AppendLine("<dhEvento>" + dataHora + "</dhEvento>");
                sb.AppendLine("<CNPJAutor>" + _emitente.CNPJ + "</CNPJAutor>");
                sb.AppendLine("<chNFSe>" + chaveAcesso + "</chNFSe>");
                sb.AppendLine("<e101101>");
                sb.AppendLine("<xDesc>Cancelamento de NFS-e</xDesc>");
                sb.AppendLine("<cMotivo>" + codigoMotivo + "</cMotivo>");
                sb.AppendLine("<xMotivo>" + motivoDescricao + "</xMotivo>");
                sb.AppendLine("</e101101>");
                sb.AppendLine("</infPedReg>");
                sb.AppendLine("</pedRegEvento>");
                sb.AppendLine("</infEvento>");
                sb.AppendLine("</evento>");

                // Assina o XML
                var oAssinar = new AssinadorXMLAbrasf(_certificateX509, sb.ToString());
                // The event is signed with infEvento and evento as the names given to the signer,
                // so those element names must stay as written above.
                _xmlCancelar = oAssinar.AssinarMensagemXml("infEvento", "evento");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
