/*
 * Cancels an issued service invoice through one of several provider layouts and reports the
 * outcome as a RetornoCancelamentoNFSe. The caller builds the object with the issuer, the
 * environment, the URL, the certificate, the proxy settings and a request XML. It may then call
 * ConverteXmlCancelaNFSePadrao to rebuild and sign that request from a standard layout, and calls
 * SetarDadosAcesso when the system is Simpliss. CancelarNFse then picks a send method from the
 * issuer's TipoSistema and VersaoNfse. Most send methods store the raw answer in _xmlRetorno and
 * hand it to a matching parser, while the DSF/Ginfes path parses a typed response directly.
 * Because _xmlCancelamento and _xmlRetorno carry data from the build step to the send step and on
 * to the parse step, the calls must follow that order on a single instance.
 */
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.Schema;
using MelleVik.Modelo.Entidades;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using MelleVik.Aplicacao.NFSe.Abrasf.producao;
using MelleVik.Aplicacao.NFSe.Abrasf.homologacao;
using MelleVik.Aplicacao.NFSe.Abrasfv202.producao;
using MelleVik.Aplicacao.NFSe.AbrasfV202.homologacao;

namespace MelleVik.Aplicacao.NFSe.Abrasf
{
    /// <summary>
    /// Turns the standard cancellation request into each provider's signed layout, sends it, and
    /// maps the answer to RetornoCancelamentoNFSe. _xmlCancelamento and _xmlRetorno change with
    /// each call, so the instance carries per-call state.
    /// </summary>
    public class CancelamentoNFSeAbrasf : ICancelamentoNFSe, IConverteXmlCancelaNFSeXmlPadrao, IConsultaNfseRpsSimpliss
    {
        /// <summary>
        /// This certificate serves two roles. It is added to each web-service client as the HTTPS
        /// client certificate, and it is handed to AssinadorXMLAbrasf whenever a request body is
        /// signed. Both the DSF/Ginfes send path and every Montar builder sign with it.
        /// </summary>
        private readonly X509Certificate2 _certificateX509;
        /// <summary>
        /// The issuer's TipoSistema and VersaoNfse choose the request builder in
        /// ConverteXmlCancelaNFSePadrao and also the send and parse path in CancelarNFse, so both
        /// methods must see the same values. CNPJ and InscricaoMunicipal are copied into every
        /// rebuilt request.
        /// </summary>
        private readonly Emitente _emitente;
        /// <summary>
        /// This endpoint is assigned to each generated client's Url before the call, so it takes
        /// the place of the address the client was generated with. It is also passed directly to
        /// the raw v2.04 and v1.01 calls.
        /// </summary>
        private readonly string _urlWebService;
        /// <summary>
        /// Holds the raw text of the last response. Send methods write it and the ObterRetorno
        /// parsers read it. It stays null until a send succeeds, and the DSF/Ginfes path never sets
        /// it.
        /// </summary>
        private string _xmlRetorno;
        /// <summary>
        /// Compared with 2 throughout the class. The value 2 selects the homologacao clients and
        /// changes the municipality code in the IssNet and 2.04 builders. The v1.01 builder writes
        /// the number unchanged into tpAmb.
        /// </summary>
        private readonly int _tipoAmbiente;
        /// <summary>
        /// May be null. In that case no proxy is assigned to any client, and the client keeps
        /// whatever proxy it uses by default.
        /// </summary>
        private readonly ConfiguracaoProxy _configProxy;
        /// <summary>
        /// Starts as the constructor argument. ConverteXmlCancelaNFSePadrao replaces it with signed
        /// text when its system has a builder. Whatever it holds when CancelarNFse runs is what
        /// gets sent.
        /// </summary>
        private string _xmlCancelamento;
        /// <summary>
        /// Set only by ConverteXmlCancelaNFSePadrao from the CodigoMunicipio element. It stays null
        /// when that element is missing or when the conversion was never called.
        /// </summary>
        private string _ibgePrestador;
        //Simpliss
        private string _usuario;
        /// <summary>
        /// _usuario and _senha are read only by the Simpliss send path. They stay null until
        /// SetarDadosAcesso assigns them.
        /// </summary>
        private string _senha;

        /// <summary>
        /// xmlCancelamento is sent as given unless ConverteXmlCancelaNFSePadrao replaces it.
        /// </summary>
        public CancelamentoNFSeAbrasf(Emitente emitente, int tipoAmbiente, string urlWebService,
                                      X509Certificate2 certificadoX509,
                                      ConfiguracaoProxy configProxy,
                                      string xmlCancelamento)
        {
            _tipoAmbiente = tipoAmbiente;
            _emitente = emitente;
            _urlWebService = urlWebService;
            _certificateX509 = certificadoX509;
            _configProxy = configProxy;
            // No argument is checked here. Problems such as a null request or a null proxy address
            // show up only later, when a send method or a builder uses the value.
            _xmlCancelamento = xmlCancelamento;
        }

        #region ICancelamentoNFSe Membros

        /// <summary>
        /// Each branch calls one send method, which either returns a parsed result or throws.
        /// Nothing is caught here. Callers therefore get an ApplicationException for most provider
        /// faults, but the exception passes through as thrown on the IssNet v2.04 and v1.01 paths.
        /// </summary>
        public RetornoCancelamentoNFSe CancelarNFse()
        {
            RetornoCancelamentoNFSe retorno;

            // The default label sits first but still runs only when no case matches. Every system
            // not listed uses the plain ABRASF client.
            switch (_emitente.TipoSistema)
            {
                default:
                    // Systems such as Abrasf202, Abaco or NotaBlu land here. When
                    // ConverteXmlCancelaNFSePadrao built an ABRASF 2.04 request for them, that
                    // request is sent through this generic NfseServices client, with a header
                    // carrying their own version number.
                    retorno = CancelarNFseAbrasf();
                    break;

                case EnumTipoSistema.WebIssUberaba:
                    // Compares enum values by their numeric order, so new VersaoSchemaNfse members
                    // must keep ascending order for this check to hold.
                    if (_emitente.VersaoNfse > VersaoSchemaNfse.v_1_00)
                    {
                        retorno = CancelarNFseWebIssV202();
                        break;
                    }

                    // WebIssUberaba versions up to v1.00 reach the older Uberaba client.
                    // ConverteXmlCancelaNFSePadrao does not rebuild the request for these
                    // versions, so the XML passed to the constructor is sent unchanged.
                    retorno = CancelarNFseWebIssUberaba();
                    break;

                // Smarapd uses the DSF/Ginfes flow. That flow signs the constructor XML inside the
                // send method itself, and ConverteXmlCancelaNFSePadrao builds nothing for Smarapd.
                case EnumTipoSistema.Smarapd:
                    retorno = CancelarNFSeDSFGinfes();
                    break;

                case EnumTipoSistema.IssNet:
                    // IssNet has three layouts. v1.01 uses the national event layout, v2.04 makes
                    // a raw ABRASF 2.04 call, and any other version uses the legacy ISSNet client.
                    if (_emitente.VersaoNfse == VersaoSchemaNfse.v_1_01)
                        retorno = CancelarNFseIssNetV101();
                    else if (_emitente.VersaoNfse == VersaoSchemaNfse.v_2_04)
                        retorno = CancelarNFSeIssNetV204();
                    else
                        retorno = CancelarNFSeIssNet();
                    break;

                // Simpliss needs SetarDadosAcesso and ConverteXmlCancelaNFSePadrao to have run
                // first. Its send method deserializes _xmlCancelamento into a typed request and
                // sends the stored user name and password with it.
                case EnumTipoSistema.Simpliss:
                    retorno = CancelarNfseSimpliss();
                    break;
            }

            return retorno;
        }

        #endregion ICancelamentoNFSe Membros

        /// <summary>
        /// Sends _xmlCancelamento exactly as it is, next to a version-tagged header, and parses the
        /// answer in the ABRASF ".xsd" namespace. Nothing is signed in this method, so any
        /// signature the provider requires must already be in the field.
        /// </summary>
        private RetornoCancelamentoNFSe CancelarNFseAbrasf()
        {
            try
            {
                // The header is a separate message built for the CancelamentoRps service type. It
                // goes to the web service as the first argument, and the request body is passed as
                // the second.
                CabecalhoAbrasf cabecalho = new CabecalhoAbrasf(TipoWebServiceAbrasf.CancelamentoRps);
                // Casting the enum to int puts the issuer's schema version into the header. The
                // pre-2.02 Uberaba path calls the overload with no arguments instead.
                var cabecalhoMensagem = cabecalho.MensagemXml((int)_emitente.VersaoNfse);

                // Environment 2 selects the homologacao (test) client. Any other value goes to
                // producao.
                if (_tipoAmbiente.Equals(2))
                {
                    // The using block disposes the client as soon as the call returns. Parsing
                    // happens after the block, from the stored string.
                    using (homologacao.NfseServices servicoNota = new homologacao.NfseServices())
                    {
                        servicoNota.Url = _urlWebService;

                        // Proxy setup is repeated in every client below, so a change here must be
                        // copied to each one. With UsaPorta false the address is used alone and
                        // local addresses bypass the proxy. Credentials are attached only when
                        // authentication is required and the user name is not blank. Endereco must
                        // not be null, since it is trimmed.
                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            NetworkCredential proxy = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            IWebProxy iProxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                            {
                                // IsNullOrEmpty rules out a null or empty user name, and the Trim
                                // check next rules out a name made only of spaces. The password is
                                // not checked, so a blank password is still sent when the name is
                                // present.
                                if (!String.IsNullOrEmpty(_configProxy.Usuario))
                                {
                                    if (_configProxy.Usuario.Trim().Length > 0)
                                        iProxy.Credentials = proxy;
                                }
                            }

                            servicoNota.Proxy = iProxy;
                        }

                        // The certificate goes on the HTTPS connection. Signing of the request
                        // body is done separately when it is built.
                        servicoNota.ClientCertificates.Add(this._certificateX509);

                        // The response is kept in the field and parsed afterwards from there. One
                        // instance therefore holds one call's state and should not serve
                        // concurrent cancellations.
                        _xmlRetorno = servicoNota.CancelarNfse(cabecalhoMensagem, _xmlCancelamento);
                    }
                }
                else
                {
                    // This production branch matches the test branch line for line. Only the
                    // generated client type differs, so any change to one branch must also be made
                    // to the other.
                    using (producao.NfseServices servicoNota = new producao.NfseServices())
                    {
                        servicoNota.Url = _urlWebService;

                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            NetworkCredential proxy = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            IWebProxy iProxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                            {
                                if (!String.IsNullOrEmpty(_configProxy.Usuario))
                                {
                                    if (_configProxy.Usuario.Trim().Length > 0)
                                        iProxy.Credentials = proxy;
                                }
                            }

                            servicoNota.Proxy = iProxy;
                        }

                        servicoNota.ClientCertificates.Add(this._certificateX509);

                        _xmlRetorno = servicoNota.CancelarNfse(cabecalhoMensagem, _xmlCancelamento);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the translated message is carried into the ApplicationException.
                var mensagem = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagem);
            }

            // Parsing happens outside the try block. A malformed or null response therefore
            // surfaces as the XML parser's own exception rather than as a translated
            // ApplicationException.
            return ObterRetornoCancelamento();
        }

        /// <summary>
        /// Used for WebIssUberaba at v1.00 and below. It sends the request unchanged with a header
        /// that has no version, and reads the answer through the Uberaba parser, which uses the
        /// namespace without ".xsd" for these versions.
        /// </summary>
        private RetornoCancelamentoNFSe CancelarNFseWebIssUberaba()
        {
            try
            {
                // ServicePointManager.SecurityProtocol is process-wide. Setting it here changes
                // the TLS protocols for every later connection in the AppDomain, not only this
                // call.
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(_emitente, EnumTipoSistema.WebIssUberaba);
                CabecalhoAbrasf cabecalho = new CabecalhoAbrasf(TipoWebServiceAbrasf.CancelamentoRps);
                // Unlike the ABRASF and v2.02 paths, this header is built with no version
                // argument.
                var cabecalhoMensagem = cabecalho.MensagemXml();

                if (_tipoAmbiente.Equals(2))
                {
                    using (WSUberabaHomologacao.NfseServices servicoNota = new WSUberabaHomologacao.NfseServices())
                    {
                        servicoNota.Url = _urlWebService;

                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            NetworkCredential proxy = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            IWebProxy iProxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                            {
                                if (!String.IsNullOrEmpty(_configProxy.Usuario))
                                {
                                    if (_configProxy.Usuario.Trim().Length > 0)
                                        iProxy.Credentials = proxy;
                                }
                            }

                            servicoNota.Proxy = iProxy;
                        }

                        servicoNota.ClientCertificates.Add(this._certificateX509);

                        _xmlRetorno = servicoNota.CancelarNfse(cabecalhoMensagem, _xmlCancelamento);
                    }
                }
                else
                {
                    using (WSUberabaProducao.NfseServices servicoNota = new WSUberabaProducao.NfseServices())
                    {
                        servicoNota.Url = _urlWebService;

                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            NetworkCredential proxy = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            IWebProxy iProxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                            {
                                if (!String.IsNullOrEmpty(_configProxy.Usuario))
                                {
                                    if (_configProxy.Usuario.Trim().Length > 0)
                                        iProxy.Credentials = proxy;
                                }
                            }

                            servicoNota.Proxy = iProxy;
                        }

                        servicoNota.ClientCertificates.Add(this._certificateX509);

                        _xmlRetorno = servicoNota.CancelarNfse(cabecalhoMensagem, _xmlCancelamento);
                    }
                }
            }
            catch (Exception ex)
            {
                var mensagem = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagem);
            }

            return ObterRetornoCancelamentoWebIssUberaba();
        }

        /// <summary>
        /// Runs for every WebIssUberaba version above v1.00, using the AbrasfV202 web-service
        /// clients. The test and production clients sit in namespaces whose names differ only in
        /// letter case, as the using directives at the top show.
        /// </summary>
        private RetornoCancelamentoNFSe CancelarNFseWebIssV202()
        {
            try
            {
                // v2.02 uses the WebIssUberaba TLS choice, and its response is parsed by the
                // Uberaba parser, which switches to the ".xsd" namespace for versions above v1.00.
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(_emitente, EnumTipoSistema.WebIssUberaba);
                CabecalhoAbrasf cabecalho = new CabecalhoAbrasf(TipoWebServiceAbrasf.CancelamentoRps);
                // The version is passed to the header here, as on the generic ABRASF path, so the
                // header and the rebuilt body carry the same schema version.
                var cabecalhoMensagem = cabecalho.MensagemXml((int)_emitente.VersaoNfse);

                if (_tipoAmbiente.Equals(2))
                {
                    using (AbrasfV202.homologacao.NfseWSService servicoNota = new AbrasfV202.homologacao.NfseWSService())
                    {
                        servicoNota.Url = _urlWebService;

                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            NetworkCredential proxy = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            IWebProxy iProxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                            {
                                if (!String.IsNullOrEmpty(_configProxy.Usuario))
                                {
                                    if (_configProxy.Usuario.Trim().Length > 0)
                                        iProxy.Credentials = proxy;
                                }
                            }

                            servicoNota.Proxy = iProxy;
                        }

                        servicoNota.ClientCertificates.Add(this._certificateX509);

                        _xmlRetorno = servicoNota.CancelarNfse(cabecalhoMensagem, _xmlCancelamento);
                    }
                }
                else
                {
                    using (Abrasfv202.producao.NfseWSService servicoNota = new Abrasfv202.producao.NfseWSService())
                    {
                        servicoNota.Url = _urlWebService;

                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            NetworkCredential proxy = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            IWebProxy iProxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                            {
                                if (!String.IsNullOrEmpty(_configProxy.Usuario))
                                {
                                    if (_configProxy.Usuario.Trim().Length > 0)
                                        iProxy.Credentials = proxy;
                                }
                            }

                            servicoNota.Proxy = iProxy;
                        }

                        servicoNota.ClientCertificates.Add(this._certificateX509);

                        _xmlRetorno = servicoNota.CancelarNfse(cabecalhoMensagem, _xmlCancelamento);
                    }
                }
            }
            catch (Exception ex)
            {
                var mensagem = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagem);
            }

            return ObterRetornoCancelamentoWebIssUberaba();
        }

        /// <summary>
        /// Signs the constructor XML twice, deserializes it into the envelope type generated for
        /// the chosen environment, and sends it. The typed response is parsed directly, so
        /// _xmlRetorno is never read or written on this path.
        /// </summary>
        private RetornoCancelamentoNFSe CancelarNFSeDSFGinfes()
        {
            #region Cancelar Nota

            try
            {
                // The test branch returns from inside its using block. The production code below
                // therefore runs only when the environment is not 2.
                if (_tipoAmbiente.Equals(2))
                {
                    // Signing and deserialization happen inside the try block. A request that does
                    // not parse, or does not match the generated type, goes through the same catch
                    // as a network fault, including the "Cancelada" check.
                    string xmlAssinado = AssinarXmlDSFGinfes();

                    // Test and production proxies have distinct generated types. The signed XML is
                    // therefore deserialized into the matching type before sending.
                    var envio = GerarCancelamentoHomo(xmlAssinado);

                    using (MelleVik.Aplicacao.NFSe.AbrasfJoseense.Homologacao.NotaFiscalSoap servicoNota = new MelleVik.Aplicacao.NFSe.AbrasfJoseense.Homologacao.NotaFiscalSoap())
                    {
                        servicoNota.Url = this._urlWebService;
                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            NetworkCredential proxy = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            IWebProxy iProxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                            {
                                if (!String.IsNullOrEmpty(_configProxy.Usuario))
                                {
                                    if (_configProxy.Usuario.Trim().Length > 0)
                                        iProxy.Credentials = proxy;
                                }
                            }

                            servicoNota.Proxy = iProxy;
                        }
                        servicoNota.ClientCertificates.Add(_certificateX509);

                        // The generated client returns a typed response object, not XML text. That
                        // is why a typed parser follows instead of one of the XDocument parsers.
                        var retornoHomo = servicoNota.CancelarNfse(envio);

                        return ObterRetornoCancelamentoDSFGinfesH(retornoHomo);
                    }
                }

                string xmlAssinadoProd = AssinarXmlDSFGinfes();

                var envioProd = GerarCancelamentoProd(xmlAssinadoProd);

                using (MelleVik.Aplicacao.NFSe.AbrasfJoseense.Producao.NotaFiscalSoap servicoNota = new MelleVik.Aplicacao.NFSe.AbrasfJoseense.Producao.NotaFiscalSoap())
                {
                    servicoNota.Url = this._urlWebService;
                    if (_configProxy != null && _configProxy.UsaProxy)
                    {
                        NetworkCredential proxy = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                        IWebProxy iProxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);

                        if (_configProxy.RequerAutenticacao)
                        {
                            if (!String.IsNullOrEmpty(_configProxy.Usuario))
                            {
                                if (_configProxy.Usuario.Trim().Length > 0)
                                    iProxy.Credentials = proxy;
                            }
                        }

                        servicoNota.Proxy = iProxy;
                    }
                    servicoNota.ClientCertificates.Add(_certificateX509);

                    var retornoProd = servicoNota.CancelarNfse(envioProd);

                    return ObterRetornoCancelamentoDSFGinfesP(retornoProd);
                }
            }
            catch (Exception ex)
            {
                // A fault whose message contains "Cancelada" is returned as a successful
                // cancellation, with the fault text as the message. The match is ordinal and
                // case-sensitive. Every other fault is translated and rethrown.
                if (ex.Message.Contains("Cancelada"))
                {
                    return new RetornoCancelamentoNFSe()
                    {
                        Sucesso = true,
                        MensagemRetorno = ex.Message
                    };
                }
                var mensagem = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagem);
            }

            #endregion Cancelar Nota
        }

        /// <summary>
        /// The legacy IssNet client sends the signed request as its only argument, with no separate
        /// header. Its text response is read by the IssNet parser in two namespaces.
        /// </summary>
        private RetornoCancelamentoNFSe CancelarNFSeIssNet()
        {
            try
            {
                // Passes null as the issuer, so only the system type is given to the protocol
                // choice. The two newer IssNet paths make the same call.
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.IssNet);
                if (_tipoAmbiente.Equals(2))
                {
                    using (MelleVik.Aplicacao.NFSe.WebServiceIssNet.homologacao.Servicos servicoStnfse = new MelleVik.Aplicacao.NFSe.WebServiceIssNet.homologacao.Servicos())
                    {
                        servicoStnfse.Url = this._urlWebService;
                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            NetworkCredential proxy = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            IWebProxy iProxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                            {
                                if (!String.IsNullOrEmpty(_configProxy.Usuario))
                                {
                                    if (_configProxy.Usuario.Trim().Length > 0)
                                        iProxy.Credentials = proxy;
                                }
                            }

                            servicoStnfse.Proxy = iProxy;
                        }
                        servicoStnfse.ClientCertificates.Add(this._certificateX509);

                        // The result is stored in the field and parsed inside the same using
                        // block. The client is disposed only after the parse returns.
                        this._xmlRetorno = servicoStnfse.CancelarNfse(_xmlCancelamento);
                        return ObterRetornoCancelamentoIssNet();
                    }
                }

                using (WebServiceIssNet.Producao.Servicos servicoStnfse = new WebServiceIssNet.Producao.Servicos())
                {
                    servicoStnfse.Url = this._urlWebService;
                    if (_configProxy != null && _configProxy.UsaProxy)
                    {
                        NetworkCredential proxy = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                        IWebProxy iProxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);

                        if (_configProxy.RequerAutenticacao)
                        {
                            if (!String.IsNullOrEmpty(_configProxy.Usuario))
                            {
                                if (_configProxy.Usuario.Trim().Length > 0)
                                    iProxy.Credentials = proxy;
                            }
                        }

                        servicoStnfse.Proxy = iProxy;
                    }
                    servicoStnfse.ClientCertificates.Add(this._certificateX509);

                    this._xmlRetorno = servicoStnfse.CancelarNfse(_xmlCancelamento);
                    return ObterRetornoCancelamentoIssNet();
                }
            }
            catch (Exception ex)
            {
                // This is the same "Cancelada" shortcut as on the DSF/Ginfes path. It applies to
                // faults from either environment and also to exceptions thrown by the parser.
                if (ex.Message.Contains("Cancelada"))
                {
                    return new RetornoCancelamentoNFSe()
                    {
                        Sucesso = true,
                        MensagemRetorno = ex.Message
                    };
                }
                var mensagem = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagem);
            }
        }

        /// <summary>
        /// Uses no generated client. One call covers both environments, and the environment affects
        /// only the municipality code written into the request earlier. _configProxy is not passed
        /// to CallAbrasfV204.
        /// </summary>
        private RetornoCancelamentoNFSe CancelarNFSeIssNetV204()
        {
            try
            {
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.IssNet);
                // v2.04 posts the request with the "CancelarNfse" operation name and the
                // certificate.
                _xmlRetorno = CallAbrasfV204.CallWebService(_xmlCancelamento, "CancelarNfse", _urlWebService, _certificateX509);
                // The answer is parsed inside the try block. Any failure, from the network call or
                // from the parser, leaves this method through the catch below.
                return ObterRetornoCancelamentoIssNetV204();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Sends the national event built by MontarXmlCancelamentoIssNetV101, together with its own
        /// header. The result is read by a parser that looks for an error list in the national
        /// namespace.
        /// </summary>
        private RetornoCancelamentoNFSe CancelarNFseIssNetV101()
        {
            try
            {
                // The header is built with the RecepcaoRps service type and through the method
                // that makes the national v1.01 header, not through MensagemXml.
                var cabecalho = new CabecalhoAbrasf(TipoWebServiceAbrasf.RecepcaoRps);
                var cabecalhoMensagem = cabecalho.MensagemXmlIssNetNacionalV101();

                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.IssNet);
                // v1.01 sends the national header together with the signed event.
                _xmlRetorno = CallAbrasfV204.CallWebServiceNacional101(_xmlCancelamento, "CancelarNfse", _urlWebService, cabecalhoMensagem, _certificateX509);
                return ObterRetornoCancelamentoIssNetV101();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Signs InfPedidoCancelamento inside Pedido in the current _xmlCancelamento and returns
        /// the signed text. The field itself is left unchanged.
        /// </summary>
        private string AssinarXmlCancelamento()
        {
            var assinatura = new AssinadorXMLAbrasf(_certificateX509, _xmlCancelamento);
            var xmlAssinado = assinatura.AssinarMensagemXml("InfPedidoCancelamento", "Pedido");

            return xmlAssinado;
        }

        private string AssinarXmlDSFGinfes()
        {
            XDocument retornoCancelar = XDocument.Parse(_xmlCancelamento);
            XElement rootCancelar = retornoCancelar.Root;

            string prefixo = "http:/www.abrasf.org.br/nfse.xsd";

            XElement elementoPedido = rootCancelar.Element(XName.Get("Pedido", prefixo));

            // Each signer takes a string and returns a new one. The second signer is built from
            // the first signer's output, so both signatures end up in the single document that is
            // returned.
            var assinaturaId = new AssinadorXMLAbrasf(this._certificateX509, _xmlCancelamento);

            // Signing happens twice, inner first. IdentificacaoNfse is signed inside
            // InfPedidoCancelamento, and then InfPedidoCancelamento is signed inside Pedido. The
            // outer signature then covers the inner one. Signing in the other order would change
            // content that the outer signature has already digested.
            var xmlAssinado = assinaturaId.AssinarMensagemXml("IdentificacaoNfse", "InfPedidoCancelamento");

            var assinaturaPedido = new AssinadorXMLAbrasf(this._certificateX509, xmlAssinado);
            xmlAssinado = assinaturaPedido.AssinarMensagemXml("InfPedidoCancelamento", "Pedido");

            return xmlAssinado;
        }

        /// <summary>
        /// Follows RetCancelamento, then NfseCancelamento, then Confirmacao in the ABRASF ".xsd"
        /// namespace. The null-conditional chain turns any missing step into a failed result
        /// instead of an exception.
        /// </summary>
        private RetornoCancelamentoNFSe ObterRetornoCancelamento()
        {
            RetornoCancelamentoNFSe retornoCancelarNFSe = new RetornoCancelamentoNFSe();
            var retornoCancelar = XDocument.Parse(_xmlRetorno);
            var rootCancelar = retornoCancelar.Root;
            string prefixo = "http://www.abrasf.org.br/nfse.xsd";

            // XmlRetorno is filled on both success and failure, written as a single line without
            // indentation.
            retornoCancelarNFSe.XmlRetorno = rootCancelar.ToString(SaveOptions.DisableFormatting);
            if (rootCancelar != null)
            {
                var retCancelamento = rootCancelar.Element(XName.Get("RetCancelamento", prefixo));
                var nfseCancelamento = retCancelamento?.Element(XName.Get("NfseCancelamento", prefixo));
                var confirmacao = nfseCancelamento?.Element(XName.Get("Confirmacao", prefixo));
                // Success depends only on Confirmacao carrying at least one attribute. The
                // attribute's name and value are never checked.
                var atributoId = confirmacao?.FirstAttribute;

                if (atributoId != null)
                {
                    retornoCancelarNFSe.Sucesso = true;
                    retornoCancelarNFSe.MensagemRetorno = "A NFSe foi cancelada com sucesso!";
                }
                else
                {
                    retornoCancelarNFSe.Sucesso = false;
                    //Identifica se há nós de retorno de erro.
                    var listaMensagemRetorno = rootCancelar.Element(XName.Get("ListaMensagemRetorno", prefixo)) ?? rootCancelar.Element(XName.Get("ListaMensagemRetorno"));

                    // The error list is looked for first in the ABRASF namespace and then without
                    // a namespace, so answers that leave the namespace off are still read. Only
                    // the first MensagemRetorno inside the list is used.
                    if (listaMensagemRetorno != null)
                    {
                        var mensagemRetorno = listaMensagemRetorno.Element(XName.Get("MensagemRetorno", prefixo)) ?? listaMensagemRetorno.Element(XName.Get("MensagemRetorno"));

                        // When the error list or its first message is missing, Sucesso is false
                        // and MensagemRetorno is not assigned by this method.
                        if (mensagemRetorno != null)
                        {
                            var codigo = mensagemRetorno.Element(XName.Get("Codigo", prefixo)) ?? mensagemRetorno.Element(XName.Get("Codigo"));
                            var mensagem = mensagemRetorno.Element(XName.Get("Mensagem", prefixo)) ?? mensagemRetorno.Element(XName.Get("Mensagem"));
                            var correcao = mensagemRetorno.Element(XName.Get("Correcao", prefixo)) ?? mensagemRetorno.Element(XName.Get("Correcao"));

                            // For example, Codigo 123, Mensagem abc and no Correcao give "Código:
                            // 123 Mensagem: abc Correção:  ".
                            string mensagemErro = "Código: " + codigo?.Value + " Mensagem: " + mensagem?.Value + " Correção: " + correcao?.Value + " ";
                            retornoCancelarNFSe.MensagemRetorno = mensagemErro;
                        }
                    }
                }
            }

            return retornoCancelarNFSe;
        }

        /// <summary>
        /// Walks the same path as the plain ABRASF parser, but picks the namespace by version and
        /// joins the error fields with dashes. Both the WebIssUberaba and the v2.02 send paths use
        /// it.
        /// </summary>
        private RetornoCancelamentoNFSe ObterRetornoCancelamentoWebIssUberaba()
        {
            RetornoCancelamentoNFSe retornoCancelarNFSe = new RetornoCancelamentoNFSe();
            var retornoCancelar = XDocument.Parse(_xmlRetorno);
            var rootCancelar = retornoCancelar.Root;
            // Versions up to v1.00 answer in the namespace without ".xsd". Later versions use the
            // ".xsd" one. This must match MontarXmlCancelamentoWebIssUberaba.
            string prefixo = "http://www.abrasf.org.br/nfse";
            if (_emitente.VersaoNfse > VersaoSchemaNfse.v_1_00)
                prefixo = "http://www.abrasf.org.br/nfse.xsd";

            retornoCancelarNFSe.XmlRetorno = rootCancelar.ToString(SaveOptions.DisableFormatting);
            if (rootCancelar != null)
            {
                var retCancelamento = rootCancelar.Element(XName.Get("RetCancelamento", prefixo));
                var nfseCancelamento = retCancelamento?.Element(XName.Get("NfseCancelamento", prefixo));
                var confirmacao = nfseCancelamento?.Element(XName.Get("Confirmacao", prefixo));
                var atributoId = confirmacao?.FirstAttribute;

                if (atributoId != null)
                {
                    retornoCancelarNFSe.Sucesso = true;
                    retornoCancelarNFSe.MensagemRetorno = "A NFSe foi cancelada com sucesso!";
                }
                else
                {
                    retornoCancelarNFSe.Sucesso = false;
                    //Identifica se há nós de retorno de erro.
                    var listaMensagemRetorno = rootCancelar.Element(XName.Get("ListaMensagemRetorno", prefixo)) ?? rootCancelar.Element(XName.Get("ListaMensagemRetorno"));

                    if (listaMensagemRetorno != null)
                    {
                        // Codigo, Mensagem and Correcao are each tried in the namespace and then
                        // without one. Example: Codigo E5, Mensagem x and Correcao y give "Código:
                        // E5 - Mensagem: x - Correção: y ".
                        var mensagemRetorno = listaMensagemRetorno.Element(XName.Get("MensagemRetorno", prefixo)) ?? listaMensagemRetorno.Element(XName.Get("MensagemRetorno"));

                        if (mensagemRetorno != null)
                        {
                            var codigo = mensagemRetorno.Element(XName.Get("Codigo", prefixo)) ?? mensagemRetorno.Element(XName.Get("Codigo"));
                            var mensagem = mensagemRetorno.Element(XName.Get("Mensagem", prefixo)) ?? mensagemRetorno.Element(XName.Get("Mensagem"));
                            var correcao = mensagemRetorno.Element(XName.Get("Correcao", prefixo)) ?? mensagemRetorno.Element(XName.Get("Correcao"));

                            // Fields are separated by " - ", unlike the plain ABRASF parser.
                            string mensagemErro = "Código: " + codigo?.Value + " - Mensagem: " + mensagem?.Value + " - Correção: " + correcao?.Value + " ";
                            retornoCancelarNFSe.MensagemRetorno = mensagemErro;
                        }
                    }
                }
            }

            return retornoCancelarNFSe;
        }

        /// <summary>
        /// Turns the signed text into the test envelope type. The root element name and namespace
        /// of the signed XML must match what the generated type maps, or Deserialize throws
        /// InvalidOperationException.
        /// </summary>
        private MelleVik.Aplicacao.NFSe.AbrasfJoseense.Homologacao.CancelarNfseCancelarNfseEnvio GerarCancelamentoHomo(string xmlAssinado)
        {
            var retorno = new MelleVik.Aplicacao.NFSe.AbrasfJoseense.Homologacao.CancelarNfseCancelarNfseEnvio();

            var serializa = new System.Xml.Serialization.XmlSerializer(typeof(MelleVik.Aplicacao.NFSe.AbrasfJoseense.Homologacao.CancelarNfseCancelarNfseEnvio));
            var leitura = new System.IO.StringReader(xmlAssinado);
            retorno = (MelleVik.Aplicacao.NFSe.AbrasfJoseense.Homologacao.CancelarNfseCancelarNfseEnvio)serializa.Deserialize(leitura);
            leitura.Close();

            return retorno;
        }

        /// <summary>
        /// Production counterpart of GerarCancelamentoHomo. The two generated types are distinct
        /// even when their XML looks alike, so each environment needs its own deserialization.
        /// </summary>
        private MelleVik.Aplicacao.NFSe.AbrasfJoseense.Producao.CancelarNfseCancelarNfseEnvio GerarCancelamentoProd(string xmlAssinado)
        {
            var retorno = new MelleVik.Aplicacao.NFSe.AbrasfJoseense.Producao.CancelarNfseCancelarNfseEnvio();

            var serializa = new System.Xml.Serialization.XmlSerializer(typeof(MelleVik.Aplicacao.NFSe.AbrasfJoseense.Producao.CancelarNfseCancelarNfseEnvio));
            var leitura = new System.IO.StringReader(xmlAssinado);
            retorno = (MelleVik.Aplicacao.NFSe.AbrasfJoseense.Producao.CancelarNfseCancelarNfseEnvio)serializa.Deserialize(leitura);
            leitura.Close();

            return retorno;
        }

        /// <summary>
        /// Reads the typed production response. Only the length of the error array is checked, so a
        /// response whose array exists but is empty counts as a success.
        /// </summary>
        private RetornoCancelamentoNFSe ObterRetornoCancelamentoDSFGinfesP(MelleVik.Aplicacao.NFSe.AbrasfJoseense.Producao.CancelarNfseResponseCancelarNfseResposta retornoProd)
        {
            RetornoCancelamentoNFSe retornoCancelarNFSe = new RetornoCancelamentoNFSe();

            // An absent or empty error list counts as success. Each message's three fields are
            // appended with no separator between messages, so two errors read "...Correção:
            // xCódigo: ...". XmlRetorno is not filled on this path.
            if ((retornoProd.ListaMensagemRetorno != null) && (retornoProd.ListaMensagemRetorno.Length > 0))
            {
                retornoCancelarNFSe.Sucesso = false;
                foreach (var mensagemRetornoBase in retornoProd.ListaMensagemRetorno)
                {
                    // MensagemRetorno starts unset. In C#, += on a null string treats it as empty,
                    // so the first message simply starts with "Código:".
                    retornoCancelarNFSe.MensagemRetorno += "Código: " + mensagemRetornoBase.Codigo + " ";
                    retornoCancelarNFSe.MensagemRetorno += "Mensagem: " + mensagemRetornoBase.Mensagem + " ";
                    retornoCancelarNFSe.MensagemRetorno += "Correção: " + mensagemRetornoBase.Correcao;
                }
            }
            else
            {
                retornoCancelarNFSe.Sucesso = true;
                retornoCancelarNFSe.MensagemRetorno = "A NFSe foi cancelada com sucesso!";
            }

            return retornoCancelarNFSe;
        }

        /// <summary>
        /// Test counterpart of ObterRetornoCancelamentoDSFGinfesP, with the same logic over the
        /// homologacao response type.
        /// </summary>
        private RetornoCancelamentoNFSe ObterRetornoCancelamentoDSFGinfesH(MelleVik.Aplicacao.NFSe.AbrasfJoseense.Homologacao.CancelarNfseResponseCancelarNfseResposta retornoHomo)
        {
            RetornoCancelamentoNFSe retornoCancelarNFSe = new RetornoCancelamentoNFSe();

            if ((retornoHomo.ListaMensagemRetorno != null) && (retornoHomo.ListaMensagemRetorno.Length > 0))
            {
                retornoCancelarNFSe.Sucesso = false;
                foreach (var mensagemRetornoBase in retornoHomo.ListaMensagemRetorno)
                {
                    retornoCancelarNFSe.MensagemRetorno += "Código: " + mensagemRetornoBase.Codigo + " ";
                    retornoCancelarNFSe.MensagemRetorno += "Mensagem: " + mensagemRetornoBase.Mensagem + " ";
                    retornoCancelarNFSe.MensagemRetorno += "Correção: " + mensagemRetornoBase.Correcao;
                }
            }
            else
            {
                retornoCancelarNFSe.Sucesso = true;
                retornoCancelarNFSe.MensagemRetorno = "A NFSe foi cancelada com sucesso!";
            }

            return retornoCancelarNFSe;
        }

        private RetornoCancelamentoNFSe ObterRetornoCancelamentoIssNet()
        {
            RetornoCancelamentoNFSe retornoCancelarNFSe = new RetornoCancelamentoNFSe();
            var retornoCancelar = XDocument.Parse(_xmlRetorno);
            var rootCancelar = retornoCancelar.Root;
            // prefixo is the namespace of the cancel-response schema, and prefixo2 is the
            // namespace of the shared complex types. A lookup in the wrong one returns null and
            // would turn a confirmed cancellation into a failed one.
            string prefixo = "http://www.issnetonline.com.br/webserviceabrasf/vsd/servico_cancelar_nfse_resposta.xsd";
            string prefixo2 = "http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd";

            retornoCancelarNFSe.XmlRetorno = rootCancelar.ToString(SaveOptions.DisableFormatting);
            if (rootCancelar != null)
            {
                // The response spans two namespaces. Cancelamento uses the response schema, while
                // Confirmacao and everything below it use tipos_complexos. Success is the presence
                // of a Sucesso element, whatever its value.
                var cancelamento = rootCancelar?.Element(XName.Get("Cancelamento", prefixo));
                var confirmacao = cancelamento?.Element(XName.Get("Confirmacao", prefixo2));
                var infConfirmacaoCancelamento = confirmacao?.Element(XName.Get("InfConfirmacaoCancelamento", prefixo2));
                var sucesso = infConfirmacaoCancelamento?.Element(XName.Get("Sucesso", prefixo2));

                if (sucesso != null)
                {
                    retornoCancelarNFSe.Sucesso = true;
                    retornoCancelarNFSe.MensagemRetorno = "A NFSe foi cancelada com sucesso!";
                }
                else
                {
                    retornoCancelarNFSe.Sucesso = false;

                    // The list is found in the response namespace or unqualified. Codigo, Mensagem
                    // and Correcao are read only in tipos_complexos, and only the first message is
                    // used.
                    var listaMensagemRetorno = rootCancelar.Element(XName.Get("ListaMensagemRetorno", prefixo)) ?? rootCancelar.Element(XName.Get("ListaMensagemRetorno"));
                    if (listaMensagemRetorno != null)
                    {
                        var mensagemRetorno = listaMensagemRetorno.Element(XName.Get("MensagemRetorno", prefixo)) ?? listaMensagemRetorno.Element(XName.Get("MensagemRetorno"));
                        if (mensagemRetorno != null)
                        {
                            // A missing field gives empty text, because ?.Value yields null and
                            // null concatenates as empty. Example: Codigo E1, Mensagem x and
                            // Correcao y give "Código: E1 - Mensagem: x - Correção: y ".
                            retornoCancelarNFSe.MensagemRetorno += "Código: " + mensagemRetorno.Element(XName.Get("Codigo", prefixo2))?.Value + " - ";
                            retornoCancelarNFSe.MensagemRetorno += "Mensagem: " + mensagemRetorno.Element(XName.Get("Mensagem", prefixo2))?.Value + " - ";
                            retornoCancelarNFSe.MensagemRetorno += "Correção: " + mensagemRetorno.Element(XName.Get("Correcao", prefixo2))?.Value + " ";
                        }
                    }
                }
            }

            return retornoCancelarNFSe;
        }

        /// <summary>
        /// Reads the ABRASF 2.04 answer. Both the success element and the error elements are looked
        /// up only in the ABRASF namespace, with no fallback to names without a namespace, unlike
        /// ObterRetornoCancelamento.
        /// </summary>
        private RetornoCancelamentoNFSe ObterRetornoCancelamentoIssNetV204()
        {
            RetornoCancelamentoNFSe retornoCancelarNFSe = new RetornoCancelamentoNFSe();

            string prefixo = "http://www.abrasf.org.br/nfse.xsd";
            var retornoCancelar = XDocument.Parse(_xmlRetorno);
            var rootCancelar = retornoCancelar.Root;

            retornoCancelarNFSe.XmlRetorno = rootCancelar.ToString(SaveOptions.DisableFormatting);
            if (rootCancelar != null)
            {

                // In 2.04 the presence of RetCancelamento alone means success.
                var retCancelamento = rootCancelar.Element(XName.Get("RetCancelamento", prefixo));
                if (retCancelamento != null)
                {
                    retornoCancelarNFSe.Sucesso = true;
                    retornoCancelarNFSe.MensagemRetorno = "A NFSe foi cancelada com sucesso!";
                }
                else
                {
                    retornoCancelarNFSe.Sucesso = false;

                    // On the failure branch the code expects a ListaMensagemRetorno that contains
                    // a MensagemRetorno. Only the first message is read.
                    var listaMensagemRetorno = rootCancelar.Element(XName.Get("ListaMensagemRetorno", prefixo));
                    var mensagemRetorno = listaMensagemRetorno.Element(XName.Get("MensagemRetorno", prefixo));

                    var codigo = mensagemRetorno.Element(XName.Get("Codigo", prefixo))?.Value;
                    var mensagem = mensagemRetorno.Element(XName.Get("Mensagem", prefixo))?.Value;
                    var correcao = mensagemRetorno.Element(XName.Get("Correcao", prefixo))?.Value;

                    // Example: Codigo E10, Mensagem m and no Correcao give "Código: E10 -
                    // Mensagem: m - Correção: ", with no trailing space, unlike the legacy IssNet
                    // parser.
                    retornoCancelarNFSe.MensagemRetorno += "Código: " + codigo + " - Mensagem: " + mensagem + " - Correção: " + correcao;
                }
            }

            return retornoCancelarNFSe;
        }

        private RetornoCancelamentoNFSe ObterRetornoCancelamentoIssNetV101()
        {
            // Both names hold the same namespace. Success is the absence of ListaMensagemRetorno.
            // XmlRetorno keeps indented formatting here, unlike the other parsers.
            string Msg183 = "http://www.sped.fazenda.gov.br/nfse";
            string Msg181 = "http://www.sped.fazenda.gov.br/nfse";
            try
            {
                var retornoCancelar = XDocument.Parse(_xmlRetorno);
                var rootCancelar = retornoCancelar.Root;

                var listaEvento = rootCancelar.Element(XName.Get("ListaEvento", Msg183));
                var listaMensagemRetorno = rootCancelar.Element(XName.Get("ListaMensagemRetorno", Msg183));

                // The document is printed with indentation here, unlike the other parsers.
                RetornoCancelamentoNFSe retornoCancelarNFSe = new RetornoCancelamentoNFSe()
                {
                    XmlRetorno = rootCancelar.ToString()
                };

                if (listaMensagemRetorno != null)
                {
                    retornoCancelarNFSe.Sucesso = false;
                    // Elements returns every MensagemRetorno child, so all reported errors are
                    // joined into one message instead of only the first.
                    foreach (var mensagemRetorno in listaMensagemRetorno.Elements(XName.Get("MensagemRetorno", Msg181)))
                    {
                        if (mensagemRetorno != null)
                        {
                            var codigo = mensagemRetorno.Element(XName.Get("Codigo", Msg181))?.Value;
                            var mensagem = mensagemRetorno.Element(XName.Get("Mensagem", Msg181))?.Value;
                            var correcao = mensagemRetorno.Element(XName.Get("Correcao", Msg181))?.Value;

                            // The first message starts the text and later ones are joined with " -
                            // ". Two messages give "Código: a - Mensagem: b - Correção: c -
                            // Código: d - ...".
                            if (String.IsNullOrEmpty(retornoCancelarNFSe.MensagemRetorno))
                                retornoCancelarNFSe.MensagemRetorno = "Código: " + codigo + " - Mensagem: " + mensagem + " - Correção: " + correcao;
                            else
                                retornoCancelarNFSe.MensagemRetorno += " - Código: " + codigo + " - Mensagem: " + mensagem + " - Correção: " + correcao;
                        }
                    }
                }
                else
                {
                    retornoCancelarNFSe.Sucesso = true;
                    // This success text uses different wording from the other parsers, so callers
                    // that compare MensagemRetorno must not expect a single fixed string.
                    retornoCancelarNFSe.MensagemRetorno = "Nota fiscal cancelada com sucesso!";
                }

                return retornoCancelarNFSe;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #region IConverteXmlCancelaNFSePadrao Membros

        /// <summary>
        /// Rewrites _xmlCancelamento from the standard request, so it must run before CancelarNFse.
        /// Only IssNet, WebIssUberaba above v1.00, Simpliss and the ABRASF 2.0x family (in the ABRASF 2.04
        /// form of IssNet v2.04) get a rebuilt request; every other
        /// system keeps the XML passed to the constructor. Pedido, InfPedidoCancelamento and
        /// IdentificacaoNfse must exist in the msp namespace or an ApplicationException is thrown.
        /// Leaf values that are missing come through as null.
        /// </summary>
        public void ConverteXmlCancelaNFSePadrao(string _xmlCancelaPadrao, int _anoEmissao)
        {
            // msp is the namespace used by every lookup in the standard request. An element in any
            // other namespace, or with none, is treated as missing.
            string msp = "http://www.ixvinia.com.br/HostNFe";

            try
            {
                var retornoCancelar = XDocument.Parse(_xmlCancelaPadrao);
                var rootCancelar = retornoCancelar.Root;

                // The ?? throw form stops at the first level that is missing, so the exception
                // message names the outermost element that is absent.
                var pedido = rootCancelar.Element(XName.Get("Pedido", msp)) ?? throw new ApplicationException("Elemento Pedido não encontrado no XML padrão");
                var infPedidoCancelamento = pedido.Element(XName.Get("InfPedidoCancelamento", msp)) ?? throw new ApplicationException("Elemento InfPedidoCancelamento não encontrado no XML padrão");
                var identificacaoNFSe = infPedidoCancelamento.Element(XName.Get("IdentificacaoNfse", msp)) ?? throw new ApplicationException("Elemento IdentificacaoNfse não encontrado no XML padrão");

                var numeroNFSe = identificacaoNFSe.Element(XName.Get("Numero", msp))?.Value;
                // The municipality code is kept in a field as well as passed on.
                _ibgePrestador = identificacaoNFSe.Element(XName.Get("CodigoMunicipio", msp))?.Value;
                var codigoCancelamento = infPedidoCancelamento.Element(XName.Get("CodigoCancelamento", msp))?.Value;
                // The reason is read from an element whose name has a prefix before
                // MotivoCancelamento. The plain IssNet builder and the v1.01 builder use this
                // value, and the other builders ignore it.
                var motivoCancelamento = infPedidoCancelamento.Element(XName.Get("Ixvinia_MotivoCancelamento", msp))?.Value;
                // CodigoVerificacao is used only by IssNet v1.01, where it becomes the chNFSe key
                // of the event and part of its Id.
                var codigoVerificacao = identificacaoNFSe.Element(XName.Get("CodigoVerificacao", msp))?.Value;

                // This dispatch mirrors CancelarNFse. A request built for one IssNet version must
                // be sent with the same VersaoNfse, or the layout and the client will not match.
                if (_emitente.TipoSistema == EnumTipoSistema.IssNet)
                {
                    if (_emitente.VersaoNfse == VersaoSchemaNfse.v_1_01)
                        MontarXmlCancelamentoIssNetV101(codigoCancelamento, motivoCancelamento, codigoVerificacao);
                    else if (_emitente.VersaoNfse == VersaoSchemaNfse.v_2_04)
                        MontarXmlCancelamentoIssNetV204(numeroNFSe, _ibgePrestador, codigoCancelamento);
                    else
                        MontarXmlCancelamentoIssNet(numeroNFSe, _ibgePrestador, codigoCancelamento, motivoCancelamento);
                }
                else
                {
                    // IssNet v2.04 and the seven systems in the list below share one builder. Only
                    // IssNet v2.04 is sent through CallAbrasfV204, while the others reach the
                    // default ABRASF client in CancelarNFse. The is-or pattern needs C# 9 or
                    // later.
                    if (_emitente.TipoSistema == EnumTipoSistema.WebIssUberaba && _emitente.VersaoNfse > VersaoSchemaNfse.v_1_00)
                        MontarXmlCancelamentoWebIssUberaba(numeroNFSe, _ibgePrestador, codigoCancelamento);
                    else
                    if (_emitente.TipoSistema == EnumTipoSistema.Simpliss)
                        MontarXmlCancelamentoSimpliss(numeroNFSe, _ibgePrestador, codigoCancelamento);
                    else
                    if (_emitente.TipoSistema is EnumTipoSistema.Abrasf202 or EnumTipoSistema.Abrasf203 or EnumTipoSistema.Abrasf204 or EnumTipoSistema.Abaco
                        or EnumTipoSistema.ABRASFV2 or EnumTipoSistema.CDATAV2 or EnumTipoSistema.NotaBlu)
                        MontarXmlCancelamentoIssNetV204(numeroNFSe, _ibgePrestador, codigoCancelamento);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void MontarXmlCancelamentoIssNet(string numero, string codMun, string codCanc, string motivoCanc)
        {
            string tc = "http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd";
            string ts = "http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_simples.xsd";
            string env = "http://www.issnetonline.com.br/webserviceabrasf/vsd/servico_cancelar_nfse_envio.xsd";

            // The request is built as text rather than with an XML API, so each tag written here
            // must match exactly the names that the signer looks up by string.
            StringBuilder sbCancelar = new StringBuilder();

            // In the test environment the municipality code is always replaced with 999.
            if (_tipoAmbiente.Equals(2))
                codMun = "999";

            // Values are concatenated as given; only the free-text reason is escaped.
            sbCancelar.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            // p1 is bound to the envelope schema, tc to the complex types and ts to the simple
            // types, and the tc and p1 elements below depend on these prefixes.
            sbCancelar.AppendLine("<p1:CancelarNfseEnvio xmlns:p1=\"" + env + "\" xmlns:tc=\"" + tc + "\" xmlns:ts=\"" + ts + "\">");
            // Pedido has no prefix and no default namespace, while its children use tc. The
            // signing call names "tc:InfPedidoCancelamento", so it must match this literal tag.
            sbCancelar.AppendLine("<Pedido>");
            sbCancelar.AppendLine("<tc:InfPedidoCancelamento>");
            sbCancelar.AppendLine("<tc:IdentificacaoNfse>");
            sbCancelar.AppendLine("<tc:Numero>" + numero + "</tc:Numero>");
            // CNPJ is trimmed here, so it must not be null. The other builders copy it without
            // trimming.
            sbCancelar.AppendLine("<tc:Cnpj>" + _emitente.CNPJ.Trim() + "</tc:Cnpj>");
            sbCancelar.AppendLine("<tc:InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</tc:InscricaoMunicipal>");
            sbCancelar.AppendLine("<tc:CodigoMunicipio>" + codMun + "</tc:CodigoMunicipio>");
            sbCancelar.AppendLine("</tc:IdentificacaoNfse>");
            sbCancelar.AppendLine("<tc:CodigoCancelamento>" + codCanc + "</tc:CodigoCancelamento>");
            // The reason element is emitted only when a reason was given.
            if (!string.IsNullOrEmpty(motivoCanc))
                sbCancelar.AppendLine("<tc:MotivoCancelamentoNfse>" + System.Security.SecurityElement.Escape(motivoCanc) + "</tc:MotivoCancelamentoNfse>");
            sbCancelar.AppendLine("</tc:InfPedidoCancelamento>");
            sbCancelar.AppendLine("</Pedido>");
            sbCancelar.AppendLine("</p1:CancelarNfseEnvio>");

            var xml = sbCancelar.ToString();
            var assinador = new AssinadorXMLAbrasf(_certificateX509, xml);
            var xmlAssinado = assinador.AssinarMensagemXml("tc:InfPedidoCancelamento", "Pedido");

            // Storing the signed text is what makes the next CancelarNFse send it. Calling a
            // builder without sending still leaves the field replaced.
            _xmlCancelamento = xmlAssinado;
        }

        /// <summary>
        /// Builds the request for IssNet v2.04 and for the ABRASF 2.0x family. The root has a
        /// default namespace and the CNPJ is nested in CpfCnpj. Signing goes through
        /// AssinarRpsIssNetV204 instead of AssinarMensagemXml.
        /// </summary>
        private void MontarXmlCancelamentoIssNetV204(string numero, string codMun, string codCanc)
        {
            var nsAbrasf = "http://www.abrasf.org.br/nfse.xsd";
            StringBuilder sbCancelar = new StringBuilder();

            if (_tipoAmbiente.Equals(2))
                codMun = "999";

            // No XML declaration is written here, and the reparse at the end would drop one
            // anyway.
            sbCancelar.AppendLine("<CancelarNfseEnvio xmlns=\"" + nsAbrasf + "\">");
            sbCancelar.AppendLine("<Pedido>");
            // The Id is a fixed value on every request.
            sbCancelar.AppendLine("<InfPedidoCancelamento Id=\"Canc0001\">");
            sbCancelar.AppendLine("<IdentificacaoNfse>");
            sbCancelar.AppendLine("<Numero>" + numero + "</Numero>");
            sbCancelar.AppendLine("<CpfCnpj>");
            sbCancelar.AppendLine("<Cnpj>" + this._emitente.CNPJ + "</Cnpj>");
            sbCancelar.AppendLine("</CpfCnpj>");
            sbCancelar.AppendLine("<InscricaoMunicipal>" + this._emitente.InscricaoMunicipal + "</InscricaoMunicipal>");
            sbCancelar.AppendLine("<CodigoMunicipio>" + codMun + "</CodigoMunicipio>");
            sbCancelar.AppendLine("</IdentificacaoNfse>");
            sbCancelar.AppendLine("<CodigoCancelamento>" + codCanc + "</CodigoCancelamento>");
            sbCancelar.AppendLine("</InfPedidoCancelamento>");
            sbCancelar.AppendLine("</Pedido>");
            sbCancelar.AppendLine("</CancelarNfseEnvio>");

            var xml = sbCancelar.ToString();

            var assinador = new AssinadorXMLAbrasf(_certificateX509, xml);
            // The Id "Canc0001" on InfPedidoCancelamento gives the signer an element identifier to
            // refer to, and the signature is placed inside Pedido.
            var xmlAssinado = assinador.AssinarRpsIssNetV204("InfPedidoCancelamento", "Pedido");

            // Reparsing and calling Root.ToString drops the XML declaration and re-indents the
            // document. The string sent is the root element only.
            XDocument xmlFinal = XDocument.Parse(xmlAssinado, LoadOptions.None);
            this._xmlCancelamento = xmlFinal.Root.ToString();
        }

        /// <summary>
        /// Builds a national cancellation event rather than an ABRASF request. chNFSe comes from
        /// the standard request's CodigoVerificacao, and Trim is called on it, so that value must
        /// not be null.
        /// </summary>
        private void MontarXmlCancelamentoIssNetV101(string codCanc, string motivoCanc, string chNFSe)
        {
            var xmlAssinar = new StringBuilder();
            var msgId = "http://www.sped.fazenda.gov.br/nfse";
            // The int 101101 is appended as text. For example, a chNFSe of " 123 " gives Id
            // "PRE123101101".
            string id = "PRE" + chNFSe.Trim() + 101101;
            xmlAssinar.AppendLine("<CancelarNfseEnvio xmlns=\"" + msgId + "\">");
            // Each of the three outer elements declares the same default namespace again, which
            // leaves the resulting element names unchanged.
            xmlAssinar.AppendLine("<pedRegEvento xmlns=\"" + msgId + "\" versao=\"1.01\">");
            xmlAssinar.AppendLine("<infPedReg xmlns=\"" + msgId + "\" Id=\"" + id + "\">");
            // tpAmb receives the environment number exactly as configured.
            xmlAssinar.AppendLine(string.Format("<tpAmb>{0}</tpAmb>", _tipoAmbiente));
            xmlAssinar.AppendLine("<verAplic>HostMelleVik_3.11</verAplic>");
            // The zzz specifier appends the local UTC offset, for example -03:00.
            xmlAssinar.AppendLine($"<dhEvento>{DateTime.Now:yyyy-MM-ddTHH:mm:sszzz}</dhEvento>");
            xmlAssinar.AppendLine("<CNPJAutor>" + this._emitente.CNPJ + "</CNPJAutor>");
            // The same trimmed key is written here and used inside the Id above, so the Id and
            // chNFSe always carry the same text.
            xmlAssinar.AppendLine("<chNFSe>" + chNFSe.Trim() + "</chNFSe>");
            xmlAssinar.AppendLine("<e101101>");
            xmlAssinar.AppendLine("<xDesc>Cancelamento de NFS-e</xDesc>");
            xmlAssinar.AppendLine("<cMotivo>" + codCanc + "</cMotivo>");
            // SecurityElement.Escape replaces &, <, >, quotes and apostrophes with entities. A
            // null reason gives null, which writes an empty xMotivo.
            xmlAssinar.AppendLine("<xMotivo>" + System.Security.SecurityElement.Escape(motivoCanc) + "</xMotivo>");
            xmlAssinar.AppendLine("</e101101>");
            xmlAssinar.AppendLine("</infPedReg>");
            xmlAssinar.AppendLine("</pedRegEvento>");
            xmlAssinar.AppendLine("</CancelarNfseEnvio>");

            //Assinando o xml
            var xml = xmlAssinar.ToString();
            // The reparse after signing removes the declaration and indents the result, as in the
            // v2.04 builder. The root element alone is what gets sent.
            var assinador = new AssinadorXMLAbrasf(_certificateX509, xml);
            // infPedReg is signed inside pedRegEvento, matching the Id built above.
            var xmlAssinado = assinador.AssinarRpsIssNetV204("infPedReg", "pedRegEvento");

            XDocument xmlFinal = XDocument.Parse(xmlAssinado, LoadOptions.None);
            this._xmlCancelamento = xmlFinal.Root.ToString();
        }

        private void MontarXmlCancelamentoWebIssUberaba(string numero, string codMun, string codCanc)
        {
            var ns1 = "http://www.w3.org/2001/XMLSchema";
            var ns2 = "http://www.abrasf.org.br/nfse";
            // The comparison uses the enum's numeric order. For example, v_2_04 is greater than
            // v_1_00 and selects the ".xsd" namespace, while v_1_00 keeps the plain one.
            if (_emitente.VersaoNfse > VersaoSchemaNfse.v_1_00)
                ns2 = "http://www.abrasf.org.br/nfse.xsd";

            StringBuilder sbCancelar = new StringBuilder();

            sbCancelar.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            // The default namespace must match what ObterRetornoCancelamentoWebIssUberaba expects
            // for the same version.
            sbCancelar.AppendLine("<CancelarNfseEnvio xmlns:xsd=\"" + ns1 + "\" xmlns=\"" + ns2 + "\">");
            sbCancelar.AppendLine("<Pedido>");
            // This Id has three digits, unlike the "Canc0001" used by the v2.04 and Simpliss
            // builders.
            sbCancelar.AppendLine("<InfPedidoCancelamento Id=\"Canc001\">");
            sbCancelar.AppendLine("<IdentificacaoNfse>");
            sbCancelar.AppendLine("<Numero>" + numero + "</Numero>");
            sbCancelar.AppendLine("<Cnpj>" + this._emitente.CNPJ + "</Cnpj>");
            sbCancelar.AppendLine("<InscricaoMunicipal>" + this._emitente.InscricaoMunicipal + "</InscricaoMunicipal>");
            sbCancelar.AppendLine("<CodigoMunicipio>" + codMun + "</CodigoMunicipio>");
            sbCancelar.AppendLine("</IdentificacaoNfse>");
            sbCancelar.AppendLine("<CodigoCancelamento>" + codCanc + "</CodigoCancelamento>");
            sbCancelar.AppendLine("</InfPedidoCancelamento>");
            sbCancelar.AppendLine("</Pedido>");
            sbCancelar.AppendLine("</CancelarNfseEnvio>");

            var xml = sbCancelar.ToString();
            var assinador = new AssinadorXMLAbrasf(_certificateX509, xml);
            var xmlAssinado = assinador.AssinarMensagemXml("InfPedidoCancelamento", "Pedido");

            // Unlike the v2.04 builders, the signed text is stored exactly as returned, with its
            // declaration and no reparse.
            this._xmlCancelamento = xmlAssinado;
        }

        /// <summary>
        /// Simpliss requests are signed through AssinarRpsPublica rather than AssinarMensagemXml.
        /// </summary>
        private string AssinarXmlCancelamento(string _xmlAssinar)
        {
            var assinatura = new AssinadorXMLAbrasf(_certificateX509, _xmlAssinar);
            var xmlAssinado = assinatura.AssinarRpsPublica("InfPedidoCancelamento", "Pedido");

            return xmlAssinado;
        }
        #endregion IConverteXmlCancelaNFSePadrao Membros
        /// <summary>
        /// Must be called before CancelarNFse for Simpliss. Otherwise P1 and P2 are sent as null.
        /// </summary>
        public void SetarDadosAcesso(string usuario, string senha)
        {
            // The values are stored without any check. Blank or null values reach the service
            // exactly as given.
            _usuario = usuario;
            _senha = senha;
        }

        /// <summary>
        /// Only Pedido carries the Simpliss namespace, and the root CancelarNfseEnvio stays
        /// unqualified. The Id attribute here is lowercase "id". The municipality code is not
        /// replaced in the test environment, unlike IssNet.
        /// </summary>
        private void MontarXmlCancelamentoSimpliss(string numero, string ibgePrestador, string codCanc)
        {
            var ns = "http://www.sistema.com.br/Nfse/arquivos/nfse_3.xsd";

            StringBuilder sbCancelar = new StringBuilder();

            sbCancelar.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            // Inside Pedido, every child takes the default namespace declared on Pedido, while the
            // root keeps no namespace.
            sbCancelar.AppendLine("<CancelarNfseEnvio>");
            sbCancelar.AppendLine("<Pedido xmlns=\"" + ns + "\">");
            sbCancelar.AppendLine("<InfPedidoCancelamento id=\"Canc0001\">");
            sbCancelar.AppendLine("<IdentificacaoNfse>");
            sbCancelar.AppendLine("<Numero>" + numero + "</Numero>");
            sbCancelar.AppendLine("<Cnpj>" + this._emitente.CNPJ + "</Cnpj>");
            // InscricaoMunicipal is trimmed only in this builder, so it must not be null here.
            sbCancelar.AppendLine("<InscricaoMunicipal>" + this._emitente.InscricaoMunicipal.Trim() + "</InscricaoMunicipal>");
            // The code read from the standard request is written without change in both
            // environments.
            sbCancelar.AppendLine("<CodigoMunicipio>" + ibgePrestador + "</CodigoMunicipio>");
            sbCancelar.AppendLine("</IdentificacaoNfse>");
            sbCancelar.AppendLine("<CodigoCancelamento>" + codCanc + "</CodigoCancelamento>");
            sbCancelar.AppendLine("</InfPedidoCancelamento>");
            sbCancelar.AppendLine("</Pedido>");
            sbCancelar.AppendLine("</CancelarNfseEnvio>");

            var xml = sbCancelar.ToString();
            this._xmlCancelamento = AssinarXmlCancelamento(xml);
        }

        /// <summary>
        /// Turns the signed text into the generated request type, calls the service with the
        /// credential pair, serializes the typed answer back into _xmlRetorno and parses it. Every
        /// failure is translated into an ApplicationException.
        /// </summary>
        private RetornoCancelamentoNFSe CancelarNfseSimpliss()
        {
            try
            {
                // No issuer or system type is passed to the protocol choice on this path, unlike
                // the WebIssUberaba and IssNet paths.
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe();
                // Simpliss receives the user name and password as P1 and P2 of the request.
                WSSimpliss.ddDuasStrings autenticacao = new WSSimpliss.ddDuasStrings
                {
                    P1 = this._usuario,
                    P2 = this._senha
                };

                // The request is deserialized before the client exists, so a request that fails to
                // deserialize never opens a connection.
                WSSimpliss.CancelarNfseEnvio _cancelarNfseEnvio = ObterCancelarNfseEnvioSimpliss();
                using (WSSimpliss.NfseService servicoNota = new WSSimpliss.NfseService())
                {
                    // Only the URL is configured on this client, and access is given by the P1/P2
                    // pair.
                    servicoNota.Url = this._urlWebService;
                    // No certificate or proxy is set on this client. Only the URL and the P1/P2
                    // pair go with the request.
                    WSSimpliss.CancelarNfseResposta _retorno = servicoNota.CancelarNfse(_cancelarNfseEnvio, autenticacao);
                    // The typed response is turned back into XML text so it can be read the same
                    // way as the other systems.
                    this.ObterCancelarNfseRespostaSimpliss(_retorno);
                }

                return ObterRetornoCancelamentoSimpliss();
            }
            catch (Exception ex)
            {
                var mensagem = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagem);
            }
        }

        /// <summary>
        /// The signed request text is deserialized into the generated Simpliss type.
        /// </summary>
        private WSSimpliss.CancelarNfseEnvio ObterCancelarNfseEnvioSimpliss()
        {
            // The request object holds only what the generated type maps from _xmlCancelamento,
            // and that object is what actually gets sent.
            XmlSerializer _serializer = new XmlSerializer(typeof(WSSimpliss.CancelarNfseEnvio));
            StringReader _leitor = new StringReader(this._xmlCancelamento);
            var retorno = _serializer.Deserialize(_leitor) as WSSimpliss.CancelarNfseEnvio;
            _leitor.Close();

            return retorno;
        }

        private void ObterCancelarNfseRespostaSimpliss(WSSimpliss.CancelarNfseResposta _resposta)
        {
            XmlSerializer _serializer = new XmlSerializer(typeof(WSSimpliss.CancelarNfseResposta));
            StringWriter _escritor = new StringWriter();
            _serializer.Serialize(_escritor, _resposta);
            // Only the string form of the response is kept, and the typed object is not stored.
            // The parser below works from this text alone.
            this._xmlRetorno = _escritor.ToString();
            _escritor.Close();
        }

        /// <summary>
        /// Reads the serialized Simpliss answer in its own namespace. An error list means failure,
        /// and the absence of one is treated as success.
        /// </summary>
        private RetornoCancelamentoNFSe ObterRetornoCancelamentoSimpliss()
        {
            var ns = "http://www.sistema.com.br/Nfse/arquivos/nfse_3.xsd";

            // Data defaults to the current time and is replaced only by a DataHoraCancelamento
            // that parses. On the error path XmlRetorno stays empty.
            RetornoCancelamentoNFSe retorno = new RetornoCancelamentoNFSe()
            {
                Sucesso = false,
                Data = DateTime.Now,
                MensagemRetorno = string.Empty,
                XmlRetorno = string.Empty
            };

            XDocument _xmlleitura = XDocument.Parse(this._xmlRetorno);
            XElement raiz = _xmlleitura.Root;
            XElement cancelametno = raiz.Element(XName.Get("Cancelamento", ns));
            // The error list and the Cancelamento element are both looked for directly under the
            // root. Whichever branch runs, only one of them is used.
            XElement listaMensagens = raiz.Element(XName.Get("ListaMensagemRetorno", ns));
            if (listaMensagens != null)
            {
                IEnumerable<XElement> mensagens = listaMensagens.Elements(XName.Get("MensagemRetorno", ns));
                // Every MensagemRetorno is read. Example: two errors give "Código: a - Mensagem: b
                // - Correção: cCódigo: d - Mensagem: e - Correção: f".
                foreach (var mensagem in mensagens)
                {
                    var codigo = mensagem.Element(XName.Get("Codigo", ns))?.Value;
                    var msg = mensagem.Element(XName.Get("Mensagem", ns))?.Value;
                    var correcao = mensagem.Element(XName.Get("Correcao", ns))?.Value;

                    // Messages are appended with no separator between them.
                    retorno.MensagemRetorno += "Código: " + codigo + " - Mensagem: " + msg + " - Correção: " + correcao;
                }
            }
            else
            {
                // With no error list, the code expects Cancelamento and Confirmacao to be present.
                // If either is absent, the method stops with an exception instead of returning a
                // failed result.
                XElement confirmacao = cancelametno.Element(XName.Get("Confirmacao", ns));
                // MinValue marks a failed or absent parse. In that case the default Data is kept.
                // TryParse uses the current culture.
                DateTime data = DateTime.MinValue;
                DateTime.TryParse(confirmacao.Element(XName.Get("DataHoraCancelamento", ns))?.Value, out data);
                if (data != DateTime.MinValue)
                    retorno.Data = data;
                // Success is set from the absence of an error list alone. DataHoraCancelamento
                // only adjusts Data, and its absence does not change the outcome.
                retorno.Sucesso = true;
                retorno.MensagemRetorno = "Nota Cancelada com sucesso";
                // The response was serialized through a StringWriter, so XmlSerializer wrote an
                // encoding="utf-16" declaration. Only that exact declaration text is removed. A
                // declaration written any other way stays in XmlRetorno.
                retorno.XmlRetorno = this._xmlRetorno.Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>", "");
            }

            return retorno;
        }
    }
}
