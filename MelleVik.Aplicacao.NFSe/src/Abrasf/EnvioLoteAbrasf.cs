/*
 * Sends NFS-e batches or single notes to several municipal SOAP web services and turns each XML
 * reply into a RetornoEnvioLoteNFSe. TransmitirEnviarLote and TransmitirGerarNota build a header
 * for the current _tipoSistema and call one of the private send methods. That method stores the
 * raw reply in the shared field _xmlRetornoServico, and a matching ObterRetorno* parser then reads
 * it. Each send method sets the process-wide ServicePointManager.SecurityProtocol, picks the
 * homologation or production proxy class from _tipoAmbiente, applies optional proxy settings and
 * attaches the client certificate. SetarDadosAcesso must run before ISSNet or Simpliss sends,
 * since those read _emitente, _usuario and _senha.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.Serialization;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using MelleVik.Modelo.Tools;
using ConfiguracaoProxy = MelleVik.Modelo.Entidades.ConfiguracaoProxy;

namespace MelleVik.Aplicacao.NFSe.Abrasf
{
    /// <summary>
    /// Each instance is tied to one environment, URL, certificate, proxy setting and system type,
    /// all fixed at construction. Sends and parses share instance state, so an instance should not
    /// serve two lots at the same time.
    /// </summary>
    public class EnvioLoteAbrasf : IEnvioLote, IEnvioLoteAbrasf
    {
        /// <summary>
        /// Raw reply of the last web service call. Every send method writes it and every
        /// ObterRetorno* method reads it, so a parser only gives a meaningful result after a send
        /// on the same instance. Before any send it is null, and XDocument.Parse throws on null.
        /// </summary>
        private string _xmlRetornoServico;
        /// <summary>
        /// Added to the ClientCertificates of every SOAP proxy and passed to the CallAbrasfV204
        /// helpers, so it is presented during the TLS handshake.
        /// </summary>
        private readonly X509Certificate2 _certificado;
        private readonly string _urlWebService;
        /// <summary>
        /// Compared against (int)TipoAmbiente.Homologacao. Any other value, not just a production
        /// code, selects the production proxy classes.
        /// </summary>
        private readonly int _tipoAmbiente;
        private readonly ConfiguracaoProxy _configProxy;
        private readonly EnumTipoSistema _tipoSistema;
        /// <summary>
        /// _usuario and _senha are set only through SetarDadosAcesso and are read only by the
        /// Simpliss send, which puts them into the P1/P2 authentication pair.
        /// </summary>
        private string _usuario;
        private string _senha;
        /// <summary>
        /// Also set only by SetarDadosAcesso. The ISSNet header, send and parse dispatch all read
        /// _emitente.VersaoNfse, so an ISSNet call made before SetarDadosAcesso fails with a
        /// NullReferenceException.
        /// </summary>
        private Emitente _emitente;
        /// <summary>
        /// Starts as None and is set to Versao201 only inside ComunicarWebServiceEnvioV202.
        /// ObterRetornoServicoGerarNF reads it to decide whether to strip the ISSCuritiba number
        /// prefix. Nothing resets it, so once the V202 path has run on an instance, later parses on
        /// that instance still see Versao201.
        /// </summary>
        private VersaoSchemaNfse versaoNFse = VersaoSchemaNfse.None;

        /// <summary>
        /// Stores the connection settings only. No network call is made here, and the values are
        /// used on each later send.
        /// </summary>
        public EnvioLoteAbrasf(int tipoAmbiente, string urlWebService, X509Certificate2 certificado, ConfiguracaoProxy configProxy, EnumTipoSistema tipoSistema)
        {
            _tipoAmbiente = tipoAmbiente;
            _certificado = certificado;
            _urlWebService = urlWebService;
            _configProxy = configProxy;
            _tipoSistema = tipoSistema;
        }

        /// <summary>
        /// Only Assincrono (RecepcionarLoteRps) and GerarNota (GerarNfse) are sent here. Any other
        /// processing type throws, and the catch below wraps that into an ApplicationException.
        /// </summary>
        private void ComunicarWebServiceEnvio(TipoProcessamento tipoProcessamento, string xmlCabecalho, LoteNFSe lote)
        {
            try
            {
                // SecurityProtocol is a static setting and applies to every later connection in
                // the process. ISSCuritiba keeps its own protocol rule, and every other system is
                // treated as GoianiaSoftdilcombr.
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, _tipoSistema == EnumTipoSistema.ISSCuritiba ? EnumTipoSistema.ISSCuritiba : EnumTipoSistema.GoianiaSoftdilcombr);
                // Both branches run the same proxy, certificate and dispatch code. Only the
                // generated proxy class differs, and the URL comes from _urlWebService in either
                // case.
                if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
                {
                    using (var ws = new Abrasf.homologacao.NfseServices())
                    {
                        ws.Url = _urlWebService;
                        // A proxy is configured only when a configuration exists and UsaProxy is
                        // true. Otherwise the proxy class keeps its default proxy behaviour.
                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            // The credential is built before the authentication checks, but it is
                            // attached only when both conditions below hold.
                            var credential = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            // With UsaPorta the proxy is built from the trimmed host and
                            // PortaProxy. Without it, the trimmed address is used as given, and
                            // the second argument sets BypassOnLocal, so local addresses skip the
                            // proxy.
                            IWebProxy proxy = _configProxy.UsaPorta
                                ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                                : new WebProxy(_configProxy.Endereco.Trim(), true);
                            
                            if (_configProxy.RequerAutenticacao)
                            {
                                // A user name of only spaces, such as "  ", fails the
                                // trimmed-length test, so no credentials are attached even when
                                // RequerAutenticacao is true.
                                if(!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0 )
                                    proxy.Credentials = credential;
                            }
                            ws.Proxy = proxy;
                        }

                        // The certificate is added after the proxy setup and before the call. The
                        // server sees it during the handshake of the SOAP request below.
                        ws.ClientCertificates.Add(_certificado);
                        switch (tipoProcessamento)
                        {
                            case TipoProcessamento.Assincrono:
                                // The header XML and the generated lote XML are sent as two
                                // separate string arguments. The reply string replaces whatever an
                                // earlier call left in _xmlRetornoServico.
                                _xmlRetornoServico = ws.RecepcionarLoteRps(xmlCabecalho, lote.XmlLoteGerado);
                                break;
                            case TipoProcessamento.GerarNota:
                                // GerarNota goes to GerarNfse here. Callers of this method use
                                // GerarNota, not Sincrono, for single-note generation.
                                _xmlRetornoServico = ws.GerarNfse(xmlCabecalho, lote.XmlLoteGerado);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException("tipoProcessamento");
                        }
                    }
                }
                else
                {
                    // Production branch. It differs from the homologation branch only in the proxy
                    // class it creates.
                    using (var ws = new Abrasf.producao.NfseServices())
                    {
                        ws.Url = _urlWebService;
                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var credential = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            IWebProxy proxy = _configProxy.UsaPorta
                                ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                                : new WebProxy(_configProxy.Endereco.Trim(), true);
                            
                            if (_configProxy.RequerAutenticacao)
                            {
                                if(!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0 )
                                    proxy.Credentials = credential;
                            }
                            ws.Proxy = proxy;
                        }
                        ws.ClientCertificates.Add(_certificado);
                        switch (tipoProcessamento)
                        {
                            case TipoProcessamento.Assincrono:
                                _xmlRetornoServico = ws.RecepcionarLoteRps(xmlCabecalho, lote.XmlLoteGerado);
                                break;
                            case TipoProcessamento.GerarNota:
                                _xmlRetornoServico = ws.GerarNfse(xmlCabecalho, lote.XmlLoteGerado);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException("tipoProcessamento");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the text built by TratarExcecoes survives. The new ApplicationException has
                // no InnerException, so the original exception type and stack trace are dropped at
                // this point.
                string msg = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(msg);
            }
        }

        /// <summary>
        /// Send path for ISSCuritiba when the emitente's schema version is above None, using the
        /// NfseWSService proxies. Here Sincrono maps to GerarNfse, which differs from
        /// ComunicarWebServiceEnvio.
        /// </summary>
        private void ComunicarWebServiceEnvioV202(TipoProcessamento tipoProcessamento, string xmlCabecalho, LoteNFSe lote)
        {
            try
            {
                // Set at the start, before any network work. The flag stays Versao201 even if the
                // call below fails, and ObterRetornoServicoGerarNF later uses it to strip the
                // number prefix.
                versaoNFse = VersaoSchemaNfse.Versao201;

                // Callers pass only ISSCuritiba here, so the ternary resolves to _tipoSistema. Any
                // other value would be treated as GoianiaSoftdilcombr.
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, _tipoSistema == EnumTipoSistema.ISSCuritiba ? _tipoSistema : EnumTipoSistema.GoianiaSoftdilcombr);
                // Replaces the process-wide validation callback. From now on, for any later HTTPS
                // connection in the process, a server certificate is accepted only when
                // SslPolicyErrors is None. The callback stays in place after this method returns.
                ServicePointManager.ServerCertificateValidationCallback = delegate (object sender1, X509Certificate cert, System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors errors)
                {
                    return errors == SslPolicyErrors.None;
                };

                if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
                {
                    using (var ws = new AbrasfV202.homologacao.NfseWSService())
                    {
                        ws.Url = _urlWebService;
                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var credential = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            IWebProxy proxy = _configProxy.UsaPorta
                                ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                                : new WebProxy(_configProxy.Endereco.Trim(), true);
                            
                            if (_configProxy.RequerAutenticacao)
                            {
                                if(!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0 )
                                    proxy.Credentials = credential;
                            }
                            ws.Proxy = proxy;
                        }

                        ws.ClientCertificates.Add(_certificado);
                        switch (tipoProcessamento)
                        {
                            // TesteEnvioLoteRPS makes no call at all, so _xmlRetornoServico keeps
                            // the reply of the previous call, or null on a fresh instance.
                            case TipoProcessamento.TesteEnvioLoteRPS:
                                break;
                            case TipoProcessamento.Assincrono:
                                _xmlRetornoServico = ws.RecepcionarLoteRps(xmlCabecalho, lote.XmlLoteGerado);
                                break;
                            // Sincrono generates the note immediately through GerarNfse. Its reply
                            // contains ListaNfse, which ObterRetornoServicoGerarNF reads.
                            case TipoProcessamento.Sincrono:
                                _xmlRetornoServico = ws.GerarNfse(xmlCabecalho, lote.XmlLoteGerado);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException("tipoProcessamento");
                        }
                    }
                }
                else
                {
                    // The production proxy lives in the Abrasfv202 namespace, spelled differently
                    // from the AbrasfV202 homologation namespace.
                    using (var ws = new Abrasfv202.producao.NfseWSService())
                    {
                        ws.Url = _urlWebService;
                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var credential = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            IWebProxy proxy = _configProxy.UsaPorta
                                ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                                : new WebProxy(_configProxy.Endereco.Trim(), true);
                            
                            if (_configProxy.RequerAutenticacao)
                            {
                                if(!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0 )
                                    proxy.Credentials = credential;
                            }
                            ws.Proxy = proxy;
                        }
                        ws.ClientCertificates.Add(_certificado);
                        // This switch has no default case. Processing types other than the three
                        // listed return without a call and leave _xmlRetornoServico unchanged.
                        switch (tipoProcessamento)
                        {
                            case TipoProcessamento.TesteEnvioLoteRPS:
                                break;
                            case TipoProcessamento.Assincrono:
                                _xmlRetornoServico = ws.RecepcionarLoteRps(xmlCabecalho, lote.XmlLoteGerado);
                                break;
                            case TipoProcessamento.Sincrono:
                                _xmlRetornoServico = ws.GerarNfse(xmlCabecalho, lote.XmlLoteGerado);
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string msg = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(msg);
            }
        }

        /// <summary>
        /// Send path for DSFGinfesPortoAlegre through the NotaFiscalSoap proxies. Only Assincrono
        /// is handled, and it goes to RecepcionarLoteRpsV3 with header and lote.
        /// </summary>
        private void ComunicarWebServiceEnvioDSFGinfes(TipoProcessamento tipoProcessamento, string xmlCabecalho, LoteNFSe lote)
        {
            try
            {
                // The security protocol is always chosen as for DSFGinfesPortoAlegre, whatever
                // _tipoSistema holds.
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.DSFGinfesPortoAlegre);
                if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
                {
                    using (var ws = new AbrasfJoseense.Homologacao.NotaFiscalSoap())
                    {
                        ws.Url = _urlWebService;
                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var credential = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            IWebProxy proxy = _configProxy.UsaPorta
                                ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                                : new WebProxy(_configProxy.Endereco.Trim(), true);
                            
                            if (_configProxy.RequerAutenticacao)
                            {
                                if(!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0 )
                                    proxy.Credentials = credential;
                            }
                            ws.Proxy = proxy;
                        }

                        ws.ClientCertificates.Add(_certificado);
                        switch (tipoProcessamento)
                        {
                            case TipoProcessamento.Assincrono:               
                                _xmlRetornoServico = ws.RecepcionarLoteRpsV3(xmlCabecalho, lote.XmlLoteGerado);
                                break;
                            // Any other value reaches this branch, including the Sincrono passed
                            // by TransmitirGerarNota. The catch below turns it into an
                            // ApplicationException.
                            default:
                                throw new ArgumentOutOfRangeException("tipoProcessamento");
                        }
                    }
                }
                else
                {
                    using (var ws = new AbrasfJoseense.Producao.NotaFiscalSoap())
                    {
                        ws.Url = _urlWebService;
                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var credential = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            IWebProxy proxy = _configProxy.UsaPorta
                                ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                                : new WebProxy(_configProxy.Endereco.Trim(), true);
                           
                            if (_configProxy.RequerAutenticacao)
                            {
                                if(!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0 )
                                    proxy.Credentials = credential;
                            }
                            ws.Proxy = proxy;
                        }

                        ws.ClientCertificates.Add(_certificado);
                        switch (tipoProcessamento)
                        {
                            case TipoProcessamento.Assincrono:
                                _xmlRetornoServico = ws.RecepcionarLoteRpsV3(xmlCabecalho, lote.XmlLoteGerado);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException("tipoProcessamento");
                        }
                    }
                  
                  
                }
            }
            catch (Exception ex)
            {
                string msg = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(msg);
            }
        }

        /// <summary>
        /// Send path for ISSNet schema versions None, Versao201 and Versao202. The lote XML is the
        /// only argument, so no header is sent and the processing type is not used.
        /// </summary>
        private void ComunicarWebServiceEnvioIssNet(LoteNFSe lote)
        {
            try
            {
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.ISSNet);
                if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
                {
                    using (var ws = new WebServiceIssNet.homologacao.Servicos())
                    {
                        ws.Url = _urlWebService;
                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var credential = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            IWebProxy proxy = _configProxy.UsaPorta
                                ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                                : new WebProxy(_configProxy.Endereco.Trim(), true);
                            
                            if (_configProxy.RequerAutenticacao)
                            {
                                if(!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0 )
                                    proxy.Credentials = credential;
                            }
                            ws.Proxy = proxy;
                        }

                        ws.ClientCertificates.Add(_certificado);
                        // The ISSNet service receives just the lote XML. The header built by
                        // GerarXmlCabecalhoIssNet is empty for these versions anyway.
                        _xmlRetornoServico = ws.RecepcionarLoteRps(lote.XmlLoteGerado);
                    }
                }
                else
                {
                    using (var ws = new WebServiceIssNet.Producao.Servicos())
                    {
                        ws.Url = _urlWebService;
                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var credential = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            IWebProxy proxy = _configProxy.UsaPorta
                                ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                                : new WebProxy(_configProxy.Endereco.Trim(), true);
                            
                            if (_configProxy.RequerAutenticacao)
                            {
                                if(!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0 )
                                    proxy.Credentials = credential;
                            }
                            ws.Proxy = proxy;
                        }
                        ws.ClientCertificates.Add(_certificado);
                        _xmlRetornoServico = ws.RecepcionarLoteRps(lote.XmlLoteGerado);
                    }
                }
            }
            catch (Exception ex)
            {
                string msg = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(msg);
            }
        }

        /// <summary>
        /// Send path used by TransmitirEnviarLote for ISSCuritiba when the emitente's schema
        /// version is None. It goes through the WSUberaba proxies with the ISSCuritiba security
        /// protocol.
        /// </summary>
        private void ComunicarWebServiceEnvioWebIssUberaba(TipoProcessamento tipoProcessamento, string xmlCabecalho, LoteNFSe lote)
        {
            try
            {
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.ISSCuritiba);

                if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
                {
                    using (var ws = new WSUberabaHomologacao.NfseServices())
                    {
                        ws.Url = _urlWebService;
                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var credential = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            IWebProxy proxy = _configProxy.UsaPorta
                                ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                                : new WebProxy(_configProxy.Endereco.Trim(), true);
                            
                            if (_configProxy.RequerAutenticacao)
                            {
                                if(!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0 )
                                    proxy.Credentials = credential;
                            }
                            ws.Proxy = proxy;
                        }

                        ws.ClientCertificates.Add(_certificado);
                        switch (tipoProcessamento)
                        {
                            case TipoProcessamento.Assincrono:
                                _xmlRetornoServico = ws.RecepcionarLoteRps(xmlCabecalho, lote.XmlLoteGerado);
                                break;
                            default:
                                // Unlike the other send methods, this throws a plain Exception
                                // with the processing type in its text. The catch still turns it
                                // into an ApplicationException.
                                throw new Exception(string.Format("Tipo de Processamento {0} não implementado",
                                    tipoProcessamento));
                        }
                    }
                }
                else
                {
                    // Production branch with the same proxy and certificate setup as homologation.
                    // Only Assincrono is accepted here too.
                    using (var ws = new WSUberabaProducao.NfseServices())
                    {
                        ws.Url = _urlWebService;
                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var credential = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            IWebProxy proxy = _configProxy.UsaPorta
                                ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                                : new WebProxy(_configProxy.Endereco.Trim(), true);
                            
                            if (_configProxy.RequerAutenticacao)
                            {
                                if(!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0 )
                                    proxy.Credentials = credential;
                            }
                            ws.Proxy = proxy;
                        }

                        ws.ClientCertificates.Add(_certificado);
                        switch (tipoProcessamento)
                        {
                            case TipoProcessamento.Assincrono:
                                _xmlRetornoServico = ws.RecepcionarLoteRps(xmlCabecalho, lote.XmlLoteGerado);
                                break;
                            default:
                                throw new Exception(string.Format("Tipo de Processamento {0} não implementado",
                                    tipoProcessamento));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string msg = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(msg);
            }
        }

        /// <summary>
        /// Simpliss works differently from the other paths. There is no homologation/production
        /// split, no proxy and no client certificate, and the request is a typed object rather than
        /// an XML string.
        /// </summary>
        private void ComunicarWebServiceSimpliss(LoteNFSe loteTransmitir)
        {
            try
            {
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.Simpliss);

                // The user and password come from SetarDadosAcesso. If it was never called, both
                // travel as null.
                var autentificar = new WSSimpliss.ddDuasStrings {P1 = _usuario, P2 = _senha};

                // Deserializes the generated lote XML into the proxy's request type, so the XML
                // root must match what that type's serializer expects.
                var xml = ObterLoteRpsEnvioSimpliss(loteTransmitir.XmlLoteGerado);

                using (var ws = new WSSimpliss.NfseService())
                {
                    ws.Url = _urlWebService;
                    var retEnvio = ws.RecepcionarLoteRps(xml, autentificar);
                    // Serializes the typed reply back into _xmlRetornoServico, so
                    // ObterRetornoSimpliss can parse it like the string replies of the other
                    // paths.
                    ObterLoteRpsRespostaSimpliss(retEnvio);
                }
            }
            catch (Exception ex)
            {
                string msg = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(msg);
            }
        }

        /// <summary>
        /// Parser for the plain ABRASF reply namespace. It appends every MensagemRetorno, then
        /// copies Protocolo. Erro is set only when no protocol came back, so messages that arrive
        /// together with a protocol still count as success.
        /// </summary>
        public RetornoEnvioLoteNFSe ObterRetornoServicoLote()
        {
            // Malformed text makes Parse throw an XmlException, which is not caught here. When
            // called from TransmitirEnviarLote, that method's catch wraps it.
            XDocument xmlRetorno = XDocument.Parse(_xmlRetornoServico);
            XElement raiz = xmlRetorno.Root;
            if (raiz == null)
            {
                throw new ApplicationException("Ocorreram problemas ao ler o retorno do envio de lotes: " + _xmlRetornoServico);
            }
            var retorno = new RetornoEnvioLoteNFSe();

            var listaMensagem = raiz.Element(XName.Get("ListaMensagemRetorno", "http://www.abrasf.org.br/nfse.xsd"));
            if (listaMensagem != null)
            {
                var mensagemRetorno = listaMensagem.Elements(XName.Get("MensagemRetorno", "http://www.abrasf.org.br/nfse.xsd"));
                if (mensagemRetorno != null)
                {
                    foreach (var mensagen in mensagemRetorno)
                    {
                        // Codigo and Mensagem are required: a missing one makes .Value throw.
                        // Correcao is optional. For example, Codigo E10 and Mensagem "x" without
                        // Correcao give "Código: E10 - Descrição: x - Correção:  ".
                        retorno.MensagemRetorno += string.Format("Código: {0} - ", mensagen.Element(XName.Get("Codigo", "http://www.abrasf.org.br/nfse.xsd")).Value);
                        retorno.MensagemRetorno += string.Format("Descrição: {0} - ", mensagen.Element(XName.Get("Mensagem", "http://www.abrasf.org.br/nfse.xsd")).Value);
                        retorno.MensagemRetorno += string.Format("Correção: {0}  ", mensagen.Element(XName.Get("Correcao", "http://www.abrasf.org.br/nfse.xsd"))?.Value);
                    }
                }
            }
            // Protocolo is looked up directly under the root. A protocol nested deeper is not
            // found and leads to Erro = true.
            var protocolo = raiz.Element(XName.Get("Protocolo", "http://www.abrasf.org.br/nfse.xsd"));
            if (protocolo != null)
            {
                retorno.Protocolo = raiz.Element(XName.Get("Protocolo", "http://www.abrasf.org.br/nfse.xsd")).Value;
            }

            if (string.IsNullOrEmpty(retorno.Protocolo))
                retorno.Erro = true;

            return retorno;
        }

        /// <summary>
        /// Same reading as ObterRetornoServicoLote, used for ISSCuritiba replies when the
        /// emitente's schema version is above None. The namespace is held in a local variable.
        /// </summary>
        public RetornoEnvioLoteNFSe ObterRetornoServicoLoteWebIssV202()
        {
            string nameSpace = "http://www.abrasf.org.br/nfse.xsd";
            XDocument xmlRetorno = XDocument.Parse(_xmlRetornoServico);
            XElement raiz = xmlRetorno.Root;
            if (raiz == null)
            {
                throw new ApplicationException("Ocorreram problemas ao ler o retorno do envio de lotes: " + _xmlRetornoServico);
            }
            var retorno = new RetornoEnvioLoteNFSe();

            var listaMensagem = raiz.Element(XName.Get("ListaMensagemRetorno", nameSpace));
            if (listaMensagem != null)
            {
                var mensagemRetorno = listaMensagem.Elements(XName.Get("MensagemRetorno", nameSpace));
                if (mensagemRetorno != null)
                {
                    foreach (var mensagen in mensagemRetorno)
                    {
                        // The code is built by string concatenation rather than string.Format, but
                        // gives the same "Código: … - Descrição: … - Correção: … " layout per
                        // message.
                        string codigo = mensagen.Element(XName.Get("Codigo", nameSpace)).Value;
                        string mensagemR = mensagen.Element(XName.Get("Mensagem", nameSpace)).Value;
                        string correcao = mensagen.Element(XName.Get("Correcao", nameSpace))?.Value;
                        retorno.MensagemRetorno += "Código: " + codigo + " - ";
                        retorno.MensagemRetorno += "Descrição: " + mensagemR + " - ";
                        retorno.MensagemRetorno += "Correção: " + correcao + " ";
                    }
                }
            }
            var protocolo = raiz.Element(XName.Get("Protocolo", nameSpace));
            if (protocolo != null)
            {
                retorno.Protocolo = raiz.Element(XName.Get("Protocolo", nameSpace)).Value;
            }

            if (string.IsNullOrEmpty(retorno.Protocolo))
                retorno.Erro = true;

            return retorno;
        }

        /// <summary>
        /// Parses a GerarNfse reply and writes the result back onto the first note of the lote. Any
        /// ListaMensagemRetorno marks an error, but a ListaNfse in the same reply sets Erro back to
        /// false, so a returned note wins over messages.
        /// </summary>
        public RetornoEnvioLoteNFSe ObterRetornoServicoGerarNF(LoteNFSe loteEnviado)
        {
            XDocument xmlRetorno = XDocument.Parse(_xmlRetornoServico);
            XElement raiz = xmlRetorno.Root;
            string nameSpace = "http://www.abrasf.org.br/nfse.xsd";
            if (raiz == null)
            {
                throw new ApplicationException("Ocorreram problemas ao ler o retorno do envio de nota : " +
                                               _xmlRetornoServico);
            }
            // Erro starts false. Unlike the lote parsers, a missing Protocolo does not mark an
            // error here, because GerarNfse replies carry the note itself.
            var retorno = new RetornoEnvioLoteNFSe {Erro = false};

            var listaMensagem = raiz.Element(XName.Get("ListaMensagemRetorno", nameSpace));
            if (listaMensagem != null)
            {
                var mensagemRetorno = listaMensagem.Elements(XName.Get("MensagemRetorno", nameSpace));
                if (mensagemRetorno != null)
                {
                    // The flag is set as soon as the message list exists, even if it holds no
                    // MensagemRetorno children. All three parts use ?. here, so missing ones
                    // become empty text.
                    retorno.Erro = true;
                    foreach (var mensagen in mensagemRetorno)
                    {
                        retorno.MensagemRetorno += "Código: " +
                                                   mensagen.Element(XName.Get("Codigo", nameSpace))?.Value + " - ";
                        retorno.MensagemRetorno += "Descrição: " +
                                                   mensagen.Element(XName.Get("Mensagem", nameSpace))?.Value + " - ";
                        retorno.MensagemRetorno += "Correção: " +
                                                   mensagen.Element(XName.Get("Correcao", nameSpace))?.Value + " ";
                    }
                }
            }
            var protocolo = raiz.Element(XName.Get("Protocolo", nameSpace));
            if (protocolo != null)
            {
                retorno.Protocolo = raiz.Element(XName.Get("Protocolo", nameSpace)).Value;
            }

            var notafiscal = raiz.Element(XName.Get("ListaNfse", nameSpace));
            if (notafiscal != null)
            {
                retorno.Erro = false;
                var comp = notafiscal.Element(XName.Get("CompNfse", nameSpace));
                // Each step assumes the element exists. A missing CompNfse, Nfse, InfNfse,
                // CodigoVerificacao or Numero throws a NullReferenceException, which
                // TransmitirGerarNota wraps.
                var nFiscal = comp.Element(XName.Get("Nfse", nameSpace));
                var infNfse = nFiscal.Element(XName.Get("InfNfse", nameSpace));
                var codigo = infNfse.Element(XName.Get("CodigoVerificacao", nameSpace)).Value;
                var numero = infNfse.Element(XName.Get("Numero", nameSpace)).Value;

                if (_tipoSistema == EnumTipoSistema.ISSCuritiba && versaoNFse > VersaoSchemaNfse.None)
                {
                    // Only after a V202 send on this instance, the first four characters of the
                    // ISSCuritiba number are dropped. For example, "00051234" becomes "1234". The
                    // Protocolo is cleared because this path returns the note directly.
                    numero = numero.Substring(4, numero.Length - 4);
                    retorno.Protocolo = string.Empty;
                }

                // Only the first note of the lote is updated. An empty ListaDeNotasFiscaisServico
                // makes First throw InvalidOperationException.
                var notaAtualizar = loteEnviado.ListaDeNotasFiscaisServico.First();

                // A number that is not a valid int, such as "12345678901" which exceeds Int32,
                // only stores the XML. Status, number and verification code stay as they were.
                if (!int.TryParse(numero,out int nNumero))
                    notaAtualizar.NotaXmlAutorizado = nFiscal.ToString();
                else
                {
                    notaAtualizar.StatusNota = StatusNota.Autorizada;
                    notaAtualizar.NumeroNota = nNumero;
                    notaAtualizar.CodVerificacao = codigo;
                    // The same Nfse element text is stored in both the Ret and non-Ret XML
                    // properties.
                    notaAtualizar.RetNotaXmlAutorizado = nFiscal.ToString();
                    notaAtualizar.NotaXmlAutorizado = nFiscal.ToString();
                }
            }

           
            return retorno;
        }

        /// <summary>
        /// Parses the RecepcionarLoteRpsV3 reply. There is no root null check, and every child of
        /// ListaMensagemRetorno counts as a message whatever its name.
        /// </summary>
        public RetornoEnvioLoteNFSe ObterRetornoDSFGinfesV3()
        {
            var retorno = new RetornoEnvioLoteNFSe
            {
                Erro = false, 
                XmlReciboProtocolo = string.Empty,
                RetNotaXMLAutorizado = string.Empty
            };

            string nameSpace = "http://www.abrasf.org.br/nfse.xsd";
            XDocument xdce = XDocument.Parse(_xmlRetornoServico);
            XElement raiz = xdce.Root;

            var listaMensagem = raiz.Element(XName.Get("ListaMensagemRetorno", nameSpace));
            var protocolo = raiz.Element(XName.Get("Protocolo", nameSpace));

            if (listaMensagem != null && listaMensagem.Elements().Count() > 0)
            {
                foreach (var mensagen in listaMensagem.Elements())
                {
                    var codigo = mensagen.Element(XName.Get("Codigo", nameSpace));
                    var mensagem = mensagen.Element(XName.Get("Mensagem", nameSpace));
                    var correcao = mensagen.Element(XName.Get("Correcao", nameSpace));
                    retorno.MensagemRetorno += "Código: " + codigo?.Value + " ";
                    retorno.MensagemRetorno += "Descrição: " + mensagem?.Value + " ";
                    // The parts are separated by single spaces, and nothing is placed between
                    // consecutive messages. For example, two messages run together as "…Correção:
                    // aCódigo: …".
                    retorno.MensagemRetorno += "Correção: " + correcao?.Value;
                }
            }

            // Protocolo is null when the element is missing, and that then sets Erro below.
            // XmlReciboProtocolo stays empty even on success.
            retorno.Protocolo = protocolo?.Value;

            if (string.IsNullOrEmpty(retorno.Protocolo)) retorno.Erro = true;

            return retorno;
        }

        /// <summary>
        /// Chooses the ISSNet parser from the emitente's schema version, matching the dispatch in
        /// EnviarLoteIssNet. A version not listed returns an empty RetornoEnvioLoteNFSe with
        /// default fields.
        /// </summary>
        public RetornoEnvioLoteNFSe ObterRetornoIssNetGeral()
        {
            var retorno = new RetornoEnvioLoteNFSe();
            switch (_emitente.VersaoNfse)
            {
                case VersaoSchemaNfse.None:
                case VersaoSchemaNfse.Versao201:
                case VersaoSchemaNfse.Versao202:
                    retorno = ObterRetornoIssNet();
                    break;
                case VersaoSchemaNfse.VersaoV204:
                    retorno = ObterRetornoIssNetV204();
                    break;
                case VersaoSchemaNfse.VersaoNacionalV101:
                    retorno = ObterRetornoIssNetNacional();
                    break;
            }
            return retorno;
        }

        /// <summary>
        /// The older ISSNet reply uses two namespaces. The list and Protocolo sit in the reply
        /// namespace, while Codigo, Mensagem and Correcao sit in the complex-types namespace.
        /// </summary>
        public RetornoEnvioLoteNFSe ObterRetornoIssNet()
        {
            const string nameSpaceRetorno = "http://www.issnetonline.com.br/webserviceabrasf/vsd/servico_enviar_lote_rps_resposta.xsd";
            const string nameSpaceTiposComplexos= "http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd";

            XDocument xmlRetorno = XDocument.Parse(_xmlRetornoServico);
            XElement raiz = xmlRetorno.Root;
            if (raiz == null)
            {
                throw new ApplicationException(
                    "Ocorreram problemas ao ler o retorno do envio de lotes: " + _xmlRetornoServico);
            }
            var retorno = new RetornoEnvioLoteNFSe();

            var listaMensagem = raiz.Element(XName.Get("ListaMensagemRetorno", nameSpaceRetorno));
            if (listaMensagem != null)
            {
                var mensagemRetorno =
                    listaMensagem.Elements(XName.Get("MensagemRetorno", nameSpaceRetorno));
                if (mensagemRetorno != null)
                {
                    foreach (var mensagen in mensagemRetorno)
                    {
                        // All three children are required here, including Correcao. A message
                        // without one throws a NullReferenceException.
                        retorno.MensagemRetorno += "Código: " +
                                                   mensagen.Element(XName.Get("Codigo", nameSpaceTiposComplexos))
                                                       .Value + " - ";
                        retorno.MensagemRetorno += "Descrição: " +
                                                   mensagen.Element(XName.Get("Mensagem", nameSpaceTiposComplexos))
                                                       .Value + " - ";
                        retorno.MensagemRetorno += "Correção: " +
                                                   mensagen.Element(XName.Get("Correcao", nameSpaceTiposComplexos))
                                                       .Value + "  ";
                    }
                }
            }
            var protocolo = raiz.Element(XName.Get("Protocolo", nameSpaceRetorno));
            // Protocolo is read from the reply namespace under the root. Its absence or empty
            // value sets Erro.
            if (protocolo != null) retorno.Protocolo = raiz.Element(XName.Get("Protocolo", nameSpaceRetorno)).Value;

            if (string.IsNullOrEmpty(retorno.Protocolo)) retorno.Erro = true;

            return retorno;
        }

        /// <summary>
        /// Parser for ISSNet version V204 replies. It checks for an empty reply before parsing and
        /// uses a single namespace for all elements.
        /// </summary>
        public RetornoEnvioLoteNFSe ObterRetornoIssNetV204()
        {
            // A null or empty reply fails here with a plain Exception, before Parse, so the
            // message is readable instead of an XML parse error.
            if (string.IsNullOrEmpty(_xmlRetornoServico)) throw new Exception("Retorno do Web Service da Prefeitura foi nulo, sem resultado!");

            const string nameSpace = "http://nfse.abrasf.org.br";
            
            XDocument xmlRetorno = XDocument.Parse(_xmlRetornoServico);
            XElement raiz = xmlRetorno.Root;
            if (raiz == null)
            {
                throw new ApplicationException(
                    "Ocorreram problemas ao ler o retorno do envio de lotes: " + _xmlRetornoServico);
            }
            var retorno = new RetornoEnvioLoteNFSe();

            var listaMensagem = raiz.Element(XName.Get("ListaMensagemRetorno", nameSpace));
            if (listaMensagem != null)
            {
                var mensagemRetorno =
                    listaMensagem.Elements(XName.Get("MensagemRetorno", nameSpace));
                if (mensagemRetorno != null)
                {
                    foreach (var mensagen in mensagemRetorno)
                    {
                        // As in ObterRetornoIssNet, Codigo, Mensagem and Correcao must all be
                        // present, or .Value throws.
                        retorno.MensagemRetorno += "Código: " +
                                                   mensagen.Element(XName.Get("Codigo", nameSpace))
                                                       .Value + " - ";
                        retorno.MensagemRetorno += "Descrição: " +
                                                   mensagen.Element(XName.Get("Mensagem", nameSpace))
                                                       .Value + " - ";
                        retorno.MensagemRetorno += "Correção: " +
                                                   mensagen.Element(XName.Get("Correcao", nameSpace))
                                                       .Value + "  ";
                    }
                }
            }
            var protocolo = raiz.Element(XName.Get("Protocolo", nameSpace));
            if (protocolo != null) retorno.Protocolo = raiz.Element(XName.Get("Protocolo", nameSpace)).Value;

            if (string.IsNullOrEmpty(retorno.Protocolo)) retorno.Erro = true;

            return retorno;
        }

        /// <summary>
        /// Parser for the ISSNet national V101 reply. It never throws: any failure, including an
        /// unparsable reply, becomes Erro = true with the exception message. The raw reply is
        /// always kept in XmlReciboProtocolo.
        /// </summary>
        public RetornoEnvioLoteNFSe ObterRetornoIssNetNacional()
        {
            RetornoEnvioLoteNFSe retorno = new RetornoEnvioLoteNFSe
            {
                Erro = false,
                MensagemRetorno = string.Empty,
                Protocolo = string.Empty,
                RetNotaXMLAutorizado = string.Empty,
                XmlReciboProtocolo = _xmlRetornoServico
            };

            string nameSpace = "http://www.sped.fazenda.gov.br/nfse";

            try
            {
                XDocument xmlRetorno = XDocument.Parse(_xmlRetornoServico);
                XElement raiz = xmlRetorno.Root;

                // A null or empty reply makes Parse throw, and the catch below turns that into an
                // error result.
                var listaMensagem = raiz.Element(XName.Get("ListaMensagemRetorno", nameSpace));

                if (listaMensagem != null)
                {
                    IEnumerable<XElement> mensagemRetorno = listaMensagem.Elements(XName.Get("MensagemRetorno", nameSpace));

                    foreach (var elemento in mensagemRetorno)
                    {
                        var codigo = elemento.Element(XName.Get("Codigo", nameSpace))?.Value;
                        var mensagem = elemento.Element(XName.Get("Mensagem", nameSpace))?.Value;
                        var correcao = elemento.Element(XName.Get("Correcao", nameSpace))?.Value;

                        // The first message starts without a separator and later ones are prefixed
                        // with " - ". For example, "Codigo: A - Mensagem: B - Correção: C -
                        // Código: D - …".
                        if (string.IsNullOrEmpty(retorno.MensagemRetorno))
                            retorno.MensagemRetorno = "Codigo: " + codigo + " - Mensagem: " + mensagem + " - Correção: " + correcao;
                        else retorno.MensagemRetorno += " - Código: " + codigo + " - Mensagem: " + mensagem + " - Correção: " + correcao;
                    }
                    // The list's presence alone marks an error, even if it holds no
                    // MensagemRetorno.
                    retorno.Erro = true;
                }
                else
                {
                    // With no message list the lote counts as sent. If Protocolo is missing, the
                    // result carries a null protocol while Erro stays false.
                    string protocolo = raiz.Element(XName.Get("Protocolo", nameSpace))?.Value;

                    retorno.MensagemRetorno = "Lote enviado com sucesso!";
                    retorno.Protocolo = protocolo;
                }

            }
            catch (Exception ex)
            {
                retorno.Erro = true;
                retorno.MensagemRetorno = ex.Message;
            }

            return retorno;
        }

        /// <summary>
        /// Parser for the ISSCuritiba reply when the emitente's version is None. It uses the
        /// namespace without the ".xsd" suffix. Codigo and Mensagem are required and Correcao is
        /// optional.
        /// </summary>
        public RetornoEnvioLoteNFSe ObterRetornoServicoLoteWebIssV201()
        {
            string nameSpace = "http://www.abrasf.org.br/nfse";
            XDocument xmlRetorno = XDocument.Parse(_xmlRetornoServico);
            XElement raiz = xmlRetorno.Root;
            if (raiz == null)
            {
                throw new ApplicationException("Ocorreram problemas ao ler o retorno do envio de lotes: " +
                                               _xmlRetornoServico);
            }
            var retorno = new RetornoEnvioLoteNFSe();

            var listaMensagem = raiz.Element(XName.Get("ListaMensagemRetorno", nameSpace));
            if (listaMensagem != null)
            {
                var mensagemRetorno = listaMensagem.Elements(XName.Get("MensagemRetorno", nameSpace));
                if (mensagemRetorno != null)
                {
                    foreach (var mensagen in mensagemRetorno)
                    {
                        retorno.MensagemRetorno += "Código: " +
                                                   mensagen.Element(XName.Get("Codigo", nameSpace)).Value + " - ";
                        retorno.MensagemRetorno += "Descrição: " +
                                                   mensagen.Element(XName.Get("Mensagem", nameSpace)).Value + " - ";
                        retorno.MensagemRetorno += "Correção: " +
                                                   mensagen.Element(XName.Get("Correcao", nameSpace))?.Value + " ";
                    }
                }
            }
            var protocolo = raiz.Element(XName.Get("Protocolo", nameSpace));
            if (protocolo != null)
            {
                retorno.Protocolo = raiz.Element(XName.Get("Protocolo", nameSpace)).Value;
            }

            if (string.IsNullOrEmpty(retorno.Protocolo))
                retorno.Erro = true;

            return retorno;
        }

        /// <summary>
        /// Parses the Simpliss reply serialized by ObterLoteRpsRespostaSimpliss. Any message list
        /// means error. Otherwise a Protocolo is required, and the raw XML is kept as the receipt
        /// only on success.
        /// </summary>
        private RetornoEnvioLoteNFSe ObterRetornoSimpliss()
        {
            var nameSpace = "http://www.sistema.com.br/Nfse/arquivos/nfse_3.xsd";
            var retorno = new RetornoEnvioLoteNFSe { Erro = false, Protocolo = string.Empty, XmlReciboProtocolo = string.Empty, RetNotaXMLAutorizado = string.Empty };

            // The concatenated text adds nothing when the reply is empty, so the message shows
            // only the fixed prefix.
            if (string.IsNullOrEmpty(_xmlRetornoServico))
                throw new ApplicationException("Problemas ao ler o retorno do envio de lote: " + _xmlRetornoServico);

            var xmlRetorno = XDocument.Parse(_xmlRetornoServico);
            var raiz = xmlRetorno.Root;
            var listaMensagem = raiz.Element(XName.Get("ListaMensagemRetorno", nameSpace));

            if (listaMensagem != null)
            {
                var mensagemRetorno = listaMensagem.Elements(XName.Get("MensagemRetorno", nameSpace));
                if (mensagemRetorno != null)
                {
                    foreach (var mensagen in mensagemRetorno)
                    {
                        var codigo = mensagen.Element(XName.Get("Codigo", nameSpace))?.Value;
                        var msg = mensagen.Element(XName.Get("Mensagem", nameSpace))?.Value;
                        var correcao = mensagen.Element(XName.Get("Correcao", nameSpace))?.Value;

                        retorno.MensagemRetorno += "Código: " + codigo + " - Mensagem: " + msg + " - Correção: " + correcao;
                    }
                }
                // Erro is set whenever the list element exists, even with no MensagemRetorno
                // children.
                retorno.Erro = true;
            }
            else
            {
                retorno.Protocolo = raiz.Element(XName.Get("Protocolo", nameSpace))?.Value;
                if (string.IsNullOrEmpty(retorno.Protocolo))
                {
                    retorno.Erro = true;
                    // A reply with neither messages nor protocol is treated as an error with this
                    // fixed text.
                    retorno.MensagemRetorno = "Retorno sem mensagem erro e sem protocolo";
                }
                else retorno.XmlReciboProtocolo = _xmlRetornoServico;
            }

            return retorno;

        }

        /// <summary>
        /// Public batch send. The first switch builds the header, the second sends, and the third
        /// parses _xmlRetornoServico, so all three must agree on _tipoSistema. Systems missing from
        /// the first switch, such as Simpliss, get an empty header. Systems missing from the last
        /// switch return null.
        /// </summary>
        public RetornoEnvioLoteNFSe TransmitirEnviarLote(TipoProcessamento tipoProcessamento, LoteNFSe loteTransmitir)
        {
            try
            {
                RetornoEnvioLoteNFSe retorno = null;

                string xmlCabecalho = string.Empty;

                switch (_tipoSistema)
                {
                    case EnumTipoSistema.GoianiaSoftdilcombr:
                    case EnumTipoSistema.Barueri:
                    case EnumTipoSistema.Guatambu:
                    case EnumTipoSistema.Cachoeiras_de_Macacu:
                    case EnumTipoSistema.GF_Sistemas:
                    case EnumTipoSistema.MSnet:
                    case EnumTipoSistema.Siat:
                    case EnumTipoSistema.WebIss:
                    case EnumTipoSistema.Abrasf202:
                    case EnumTipoSistema.Abrasf203:
                    case EnumTipoSistema.Abrasf204:
                    case EnumTipoSistema.Abaco:
                    case EnumTipoSistema.ABRASF:
                    case EnumTipoSistema.ABRASFV2:
                    case EnumTipoSistema.CDATAV2:
                    case EnumTipoSistema.NotaBlu:
                    case EnumTipoSistema.AgnusSistemas:
                    case EnumTipoSistema.Makersoft:
                    case EnumTipoSistema.Cphsolutions:
                    case EnumTipoSistema.IPM:
                    case EnumTipoSistema.BetalSistemas:
                    case EnumTipoSistema.P7:
                    case EnumTipoSistema.Govdigital:
                    case EnumTipoSistema.DSFGinfesPortoAlegre:
                    case EnumTipoSistema.ISSDigital:
                        // The ABRASF-family systems, plus DSFGinfesPortoAlegre, share the standard
                        // RecepcaoRps header without a version.
                        xmlCabecalho = new CabecalhoAbrasf(TipoWebServiceAbrasf.RecepcaoRps).MensagemXml();
                        break;
                    case EnumTipoSistema.ISSCuritiba:
                        // ISSCuritiba passes the emitente's schema version, cast to int, into the
                        // header.
                        xmlCabecalho = new CabecalhoAbrasf(TipoWebServiceAbrasf.RecepcaoRps).MensagemXml((int)loteTransmitir.Emitente.VersaoNfse);
                        break;
                    case EnumTipoSistema.ISSNet:                        
                        // ISSNet's header depends on _emitente, so SetarDadosAcesso must have been
                        // called first.
                        xmlCabecalho = GerarXmlCabecalhoIssNet();
                        break;

                }

                switch (_tipoSistema)
                {
                    case EnumTipoSistema.DSFGinfesPortoAlegre:
                        ComunicarWebServiceEnvioDSFGinfes(tipoProcessamento, xmlCabecalho, loteTransmitir);
                        break;
                    case EnumTipoSistema.ISSCuritiba:
                        // A version above None uses the V202 send. Version None uses the WSUberaba
                        // send. The parser chosen in the last switch follows the same split.
                        if (loteTransmitir.Emitente.VersaoNfse > VersaoSchemaNfse.None)
                            ComunicarWebServiceEnvioV202(tipoProcessamento, xmlCabecalho, loteTransmitir);
                        else
                            ComunicarWebServiceEnvioWebIssUberaba(tipoProcessamento, xmlCabecalho, loteTransmitir);
                        break;
                    case EnumTipoSistema.ISSNet:
                        EnviarLoteIssNet(tipoProcessamento, loteTransmitir, xmlCabecalho);
                        break;
                    case EnumTipoSistema.Simpliss:
                        ComunicarWebServiceSimpliss(loteTransmitir);
                        break;
                    default:
                        // Every system not named above, including all ABRASF-family values, goes
                        // through the generic NfseServices send.
                        ComunicarWebServiceEnvio(tipoProcessamento, xmlCabecalho, loteTransmitir);
                        break;
                }
            

                switch (_tipoSistema)
                {
                    case EnumTipoSistema.GoianiaSoftdilcombr:
                    case EnumTipoSistema.Barueri:
                    case EnumTipoSistema.Guatambu:
                    case EnumTipoSistema.Cachoeiras_de_Macacu:
                    case EnumTipoSistema.GF_Sistemas:
                    case EnumTipoSistema.Govdigital:
                    case EnumTipoSistema.MSnet:
                    case EnumTipoSistema.Siat:
                    case EnumTipoSistema.WebIss:
                    case EnumTipoSistema.Abrasf202:
                    case EnumTipoSistema.Abrasf203:
                    case EnumTipoSistema.Abrasf204:
                    case EnumTipoSistema.Abaco:
                    case EnumTipoSistema.ABRASF:
                    case EnumTipoSistema.ABRASFV2:
                    case EnumTipoSistema.CDATAV2:
                    case EnumTipoSistema.NotaBlu:
                    case EnumTipoSistema.AgnusSistemas:
                    case EnumTipoSistema.Makersoft:
                    case EnumTipoSistema.Cphsolutions:
                    case EnumTipoSistema.IPM:
                    case EnumTipoSistema.BetalSistemas:
                    case EnumTipoSistema.P7:
                    case EnumTipoSistema.ISSDigital:
                         // All these systems share the plain ABRASF-namespace parser.
                         retorno = ObterRetornoServicoLote();
                        break;
                    case EnumTipoSistema.Simpliss:
                        retorno = ObterRetornoSimpliss();
                        break;
                    case EnumTipoSistema.ISSCuritiba:
                        if (loteTransmitir.Emitente.VersaoNfse > VersaoSchemaNfse.None)
                            retorno = ObterRetornoServicoLoteWebIssV202();
                        else retorno = ObterRetornoServicoLoteWebIssV201();
                        break;
                    case EnumTipoSistema.DSFGinfesPortoAlegre:
                        retorno = ObterRetornoDSFGinfesV3();
                        break;
                    case EnumTipoSistema.ISSNet:
                        // The ISSNet parser again dispatches on _emitente.VersaoNfse, matching the
                        // send dispatch in EnviarLoteIssNet.
                        retorno = ObterRetornoIssNetGeral();
                        break;
                }
                
                return retorno;
            }
            catch (Exception ex)
            {
                // The inner send methods throw ApplicationExceptions without an InnerException, so
                // the quoted second part is often empty and the message text carries the detail.
                string msg = string.Format("Ocorreram problemas 'TransmitirEnvioNota' ao enviar o rps.Mensagem: {0}\"{1}\"",ex.Message, ex.InnerException);
                throw new ApplicationException(msg);
            }
        }

        /// <summary>
        /// Public single-note send. Every system is parsed with ObterRetornoServicoGerarNF, which
        /// updates the first note of the lote on success. ISSCuritiba with a version above None
        /// goes through V202 with Sincrono. DSFGinfesPortoAlegre gets Sincrono. All others use the
        /// generic send with GerarNota.
        /// </summary>
        public RetornoEnvioLoteNFSe TransmitirGerarNota(LoteNFSe loteTransmitir)
        {
            try
            {
                var xmlCabecalho = string.Empty;

                // Only ISSCuritiba with a version above None gets a versioned header. Every other
                // case, including ISSNet and Simpliss, uses the standard header.
                if (_tipoSistema == EnumTipoSistema.ISSCuritiba && loteTransmitir.Emitente.VersaoNfse > VersaoSchemaNfse.None)
                    xmlCabecalho = new CabecalhoAbrasf(TipoWebServiceAbrasf.RecepcaoRps).MensagemXml((int)loteTransmitir.Emitente.VersaoNfse);
                else xmlCabecalho = new CabecalhoAbrasf(TipoWebServiceAbrasf.RecepcaoRps).MensagemXml();

                // ComunicarWebServiceEnvioDSFGinfes handles only Assincrono, so this Sincrono call
                // ends in an ApplicationException that the catch below wraps again.
                if (_tipoSistema == EnumTipoSistema.DSFGinfesPortoAlegre)
                    ComunicarWebServiceEnvioDSFGinfes(TipoProcessamento.Sincrono, xmlCabecalho, loteTransmitir);
                else
                {
                    if (_tipoSistema == EnumTipoSistema.ISSCuritiba && loteTransmitir.Emitente.VersaoNfse > VersaoSchemaNfse.None)
                       ComunicarWebServiceEnvioV202(TipoProcessamento.Sincrono, xmlCabecalho, loteTransmitir);
                    else
                        ComunicarWebServiceEnvio(TipoProcessamento.GerarNota, xmlCabecalho, loteTransmitir);
                }               

                return ObterRetornoServicoGerarNF(loteTransmitir);
            }
            catch (Exception ex)
            {
                // Only the inner message is kept, prefixed with this text and a newline. The inner
                // exception object is not attached.
                throw new ApplicationException(string.Format("Ocorreram problemas 'TransmitirEnvioNota' ao enviar o rps. \n Mensagem: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Must be called before sends for ISSNet, which reads _emitente, and for Simpliss, which
        /// reads the user and password. Calling it again replaces all three values for later sends.
        /// </summary>
        public void SetarDadosAcesso(string usuario, string senha, Emitente emitente )
        {
            _usuario = usuario;
            _senha = senha;
            _emitente = emitente;
        }

        #region Métodos Simpliss

        /// <summary>
        /// Turns the generated lote XML into the Simpliss request type with XmlSerializer. If the
        /// XML root or namespace does not match the type's mapping, Deserialize throws
        /// InvalidOperationException, which the Simpliss send wraps.
        /// </summary>
        private WSSimpliss.EnviarLoteRpsEnvio ObterLoteRpsEnvioSimpliss(string xmlGerado)
        {
            var x = new XmlSerializer(typeof(WSSimpliss.EnviarLoteRpsEnvio));
            var reader = new StringReader(xmlGerado);

            var loteRpsEnvio = (WSSimpliss.EnviarLoteRpsEnvio)x.Deserialize(reader);

            reader.Close();

            return loteRpsEnvio;
        }

        /// <summary>
        /// Serializes the typed Simpliss reply into _xmlRetornoServico so the string-based parser
        /// can read it.
        /// </summary>
        private void ObterLoteRpsRespostaSimpliss(WSSimpliss.EnviarLoteRpsResposta enviarLoteRpsResposta)
        {
            var x = new XmlSerializer(typeof(WSSimpliss.EnviarLoteRpsResposta));
            var writer = new StringWriter();

            x.Serialize(writer, enviarLoteRpsResposta);
            // A StringWriter reports UTF-16, so the serializer writes encoding="utf-16" in the
            // declaration. Replace turns every "utf-16" text in the output into "utf-8", and the
            // declaration then names utf-8.
            _xmlRetornoServico = writer.ToString().Replace("utf-16", "utf-8");
            writer.Close();
        }

        #endregion

        #region Métodos Issnet

        /// <summary>
        /// Versions None, Versao201 and Versao202 return an empty header, because their send passes
        /// no header. V204 and national V101 each get their own ISSNet header, and any other
        /// version also returns empty.
        /// </summary>
        private string GerarXmlCabecalhoIssNet()
        {
            var xmlCabecalho = string.Empty;
            switch (_emitente.VersaoNfse)
            {
                case VersaoSchemaNfse.None:
                case VersaoSchemaNfse.Versao201:
                case VersaoSchemaNfse.Versao202:
                    break;
                case VersaoSchemaNfse.VersaoV204:
                    xmlCabecalho = new CabecalhoAbrasf(TipoWebServiceAbrasf.RecepcaoRps).MensagemXmlIssNetV204();
                    break;
                case VersaoSchemaNfse.VersaoNacionalV101:
                    xmlCabecalho = new CabecalhoAbrasf(TipoWebServiceAbrasf.RecepcaoRps).MensagemXmlIssNetNacionalV101();
                    break;
            }
            return xmlCabecalho;
        }

        /// <summary>
        /// Sends ISSNet lotes by the emitente's schema version. A version not listed makes no call
        /// and leaves _xmlRetornoServico with its previous value.
        /// </summary>
        private void EnviarLoteIssNet(TipoProcessamento tipoProcessamento, LoteNFSe loteATransmitir, string xmlCabecalho )
        {
            switch (_emitente.VersaoNfse)
            {
                case VersaoSchemaNfse.None:
                case VersaoSchemaNfse.Versao201:
                case VersaoSchemaNfse.Versao202:
                    ComunicarWebServiceEnvioIssNet(loteATransmitir);
                    break;
                case VersaoSchemaNfse.VersaoV204:
                    RecepcionarLoteRpsIssNetV204(loteATransmitir);
                    break;
                case VersaoSchemaNfse.VersaoNacionalV101:
                    RecepcionarLoteDpsV101(tipoProcessamento, loteATransmitir, xmlCabecalho);
                    break;
            }
        }

        /// <summary>
        /// ISSNet V204 send through the CallAbrasfV204 helper with the operation name
        /// RecepcionarLoteRps. No header and no proxy settings are passed, only the lote XML, URL
        /// and certificate.
        /// </summary>
        private void RecepcionarLoteRpsIssNetV204(LoteNFSe lote)
        {
            try
            {
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.ISSNet);
                _xmlRetornoServico = CallAbrasfV204.CallWebService(lote.XmlLoteGerado, "RecepcionarLoteRps", _urlWebService, _certificado);
            }
            catch (Exception ex)
            {
                string msg = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(msg);
            }
        }

        /// <summary>
        /// ISSNet national V101 send. The processing type selects the operation, and the request
        /// and reply are written through the debug save helper around the call.
        /// </summary>
        private void RecepcionarLoteDpsV101(TipoProcessamento tipoProcessamento, LoteNFSe lote, string xmlCabecalho)
        {
            try
            {
                // Only TesteEnvioLoteRPS selects the synchronous operation. Every other processing
                // type, including Sincrono, uses RecepcionarLoteDps.
                string metodo = tipoProcessamento == TipoProcessamento.TesteEnvioLoteRPS ? "RecepcionarLoteDpsSincrono" : "RecepcionarLoteDps";

                // The request is saved before the call, under a name derived from the operation.
                // The reply is saved under the same name with "Ret" appended, and only when the
                // call returns without throwing.
                ConfiguracaoHost.SalvarXmlFuncaoDebug(Utils.GetNomeArquivo(metodo), lote.XmlLoteGerado);

                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.ISSNet);
                // Unlike the V204 call, this passes the header built by GerarXmlCabecalhoIssNet
                // together with the lote XML.
                _xmlRetornoServico = CallAbrasfV204.CallWebServiceNacional101(lote.XmlLoteGerado, metodo, _urlWebService, xmlCabecalho, _certificado);

                ConfiguracaoHost.SalvarXmlFuncaoDebug(Utils.GetNomeArquivo(metodo + "Ret"), _xmlRetornoServico);

            }
            catch (Exception ex)
            {
                string msg = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(msg);
            }
        }

        #endregion
    }
}
