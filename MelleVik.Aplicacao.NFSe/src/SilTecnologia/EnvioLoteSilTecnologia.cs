/*
 * Sends an already built NFSe XML lot to a municipal web service and turns the raw XML reply into
 * a RetornoEnvioLoteNFSe. The issuer's VersaoNfse picks the route: a legacy nfdEntrada SOAP call,
 * a WCF Abrasf23 channel for the synchronous lot or gerarNfse, or NotaFiscalNacionalService. Each
 * Comunicar method stores its reply in _xmlRetornoServico, and the matching ObterRetorno method
 * parses that field. The two therefore run back to back, and concurrent sends on one instance
 * would clash. SetarDadosAcesso must run after construction and before any transmission.
 */
using Newtonsoft.Json;
using MelleVik.Aplicacao.NFSe;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.WSSilTecnologiaEntrada;
using MelleVik.Aplicacao.NFSe.WebServiceSilTecnologia;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.NFSe.SilTecnologia
{
    /// <summary>
    /// Transport failures surface as ApplicationException. A reply that arrives but reports an
    /// error, or cannot be parsed, comes back as a result with Erro set.
    /// </summary>
    public class EnvioLoteSilTecnologia : IEnvioLote, IEnvioLoteSilTecnologia
    {
        #region Atributos

        /// <summary>
        /// Raw reply of the last web service call. Each Comunicar method writes it and the
        /// ObterRetorno method that follows reads it, so its value only makes sense between those
        /// two calls.
        /// </summary>
        private string _xmlRetornoServico;
        /// <summary>
        /// The legacy and national SOAP clients attach this object directly. The WCF routes only
        /// use its subject distinguished name to find a certificate in the My store, so for those
        /// routes the certificate must also be installed there.
        /// </summary>
        private readonly X509Certificate2 _certificado;
        private readonly string _urlWebService;
        /// <summary>
        /// Read only on the national route, where Homologacao selects the homologation client class
        /// and every other value selects production.
        /// </summary>
        private readonly int _tipoAmbiente;
        private readonly ConfiguracaoProxy _configProxy;
        private readonly EnumTipoSistema _tipoSistema;
        /// <summary>
        /// These three values travel only on the legacy WSEntradaService calls; the WCF and
        /// national routes send just the XML and the certificate.
        /// </summary>
        private string _cpfUsuario;
        private string _senhaAcesso;
        private int _codCidade;
        /// <summary>
        /// Null until SetarDadosAcesso runs. Both Transmit methods read VersaoNfse from it first,
        /// so calling them earlier fails with a NullReferenceException that ends up wrapped in
        /// ApplicationException.
        /// </summary>
        private Emitente _emitente;
        /// <summary>
        /// Only its TipoLocal is read, to choose LocalMachine or CurrentUser as the store searched
        /// by the WCF routes.
        /// </summary>
        private Certificado umCertificado;
        /// <summary>
        /// ABRASF namespace, tried first when reading gerarNfse replies. Every lookup there falls
        /// back to the unqualified name, so replies with or without the namespace both parse.
        /// </summary>
        private const string xmlns = "http://www.abrasf.org.br/nfse.xsd";
        /// <summary>
        /// Only stores the arguments. Nothing is validated here, so a bad URL or a null certificate
        /// surfaces at the first call that uses it.
        /// </summary>
        public EnvioLoteSilTecnologia(int tipoAmbiente, string urlWebService, X509Certificate2 certificado, ConfiguracaoProxy configProxy, EnumTipoSistema tipoSistema)
        {
            _tipoAmbiente = tipoAmbiente;
            _urlWebService = urlWebService;
            _certificado = certificado;
            _configProxy = configProxy;
            this._tipoSistema = tipoSistema;
        }

        #endregion Atributos

        #region IEnvioLote Members

        /// <summary>
        /// Must be called before any transmission. The values go into mutable fields, so calling it
        /// again replaces the credentials for all later calls on this instance.
        /// </summary>
        public void SetarDadosAcesso(string cpfUsuario, string senhaAcesso, int codCidade, Emitente emitente, Certificado certificado)
        {
            _cpfUsuario = cpfUsuario;
            // A non-empty password is replaced by UtilNFSe.CriarHash's result, and only that
            // result is ever sent. Null or empty becomes an empty string without hashing.
            _senhaAcesso = (!string.IsNullOrEmpty(senhaAcesso)) ? UtilNFSe.CriarHash(senhaAcesso) : string.Empty;
            _codCidade = codCidade;
            _emitente = emitente;
            umCertificado = certificado;
        }

        /// <summary>
        /// Versao2_02 issuers go through the WCF synchronous lot call and the new-style reply
        /// parser; any other version uses the legacy nfdEntrada call and the recibo parser.
        /// </summary>
        public RetornoEnvioLoteNFSe TransmitirEnviarLote(TipoProcessamento tipoProcessamento, LoteNFSe lote)
        {
            try
            {
                if (_emitente.VersaoNfse == VersaoSchemaNfse.Versao2_02)
                {
                    ComunicarWebServiceEnvioNovo(tipoProcessamento, lote);
                    // The parser reads the reply the previous call just stored, so these two steps
                    // must stay in this order.
                    return ObterRetornoServicoLoteNovo();
                }
                ComunicarWebServiceEnvio(tipoProcessamento, lote);
                return ObterRetornoServicoLote();
            }
            catch (Exception ex)
            {
                // Inner methods already turned transport errors into ApplicationException, and the
                // parsers throw a plain Exception on an empty reply. Both are rewrapped here
                // keeping only their message, so the original stack and inner exception are lost.
                throw new ApplicationException(string.Format("Ocorreram problemas 'TransmitirEnvioNota' ao enviar o rps. \n Mensagem: {0}", ex.Message));
            }
        }

        /// <summary>
        /// NFseNacional200 issuers use the national service and its Status-based parser; every
        /// other version goes through the WCF gerarNfse call and the ABRASF CompNfse parser.
        /// </summary>
        public RetornoEnvioLoteNFSe TransmitirGerarNota(LoteNFSe lote)
        {
            try
            {
                if(_emitente.VersaoNfse == VersaoSchemaNfse.NFseNacional200)
                {                    
                    ComunicarWebServiceEnvioNacional(lote);
                    return ObterRetornoServicoEnvioNacional();
                }

                ComunicarWebServiceGerarNfse(lote);
                return ObterRetornoServicoGerarNfse();
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Ocorreram problemas 'TransmitirGerarNota' ao enviar o rps. \n Mensagem: " + ex.Message);
            }
        }

        #endregion IEnvioLote Members

        #region Métodos

        /// <summary>
        /// Legacy SOAP route: sets TLS, URL, optional proxy and the client certificate, then sends
        /// CPF, hashed password, city code and lot XML to nfdEntrada and stores the string reply.
        /// </summary>
        private void ComunicarWebServiceEnvio(TipoProcessamento tipoProcessamento, LoteNFSe lote)
        {
            try
            {
                // SecurityProtocol is process wide, so this assignment also affects other
                // connections the application opens. Null is passed here, where the national route
                // passes the issuer.
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.SilTecnologia);

                using (var wsEntrada = new WSEntradaService())
                {
                    wsEntrada.Url = _urlWebService;

                    // Proxy setup is skipped when there is no configuration or UsaProxy is false,
                    // leaving the client's default proxy behaviour.
                    if (_configProxy != null && _configProxy.UsaProxy)
                    {
                        var credentials = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                        // With UsaPorta, the address and port are used together. Otherwise the
                        // address alone is used, and the true flag makes local addresses bypass
                        // the proxy.
                        var proxy = (_configProxy.UsaPorta)
                                        ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                                        : new WebProxy(_configProxy.Endereco.Trim(), true);

                        // Credentials are attached only when authentication is required and the
                        // user name has non-blank text. A blank user leaves the proxy anonymous
                        // even if RequerAutenticacao is true.
                        if (_configProxy.RequerAutenticacao)
                        {
                            if (!string.IsNullOrEmpty(_configProxy.Usuario) &&
                                _configProxy.Usuario.Trim().Length > 0)
                                proxy.Credentials = credentials;
                        }

                        wsEntrada.Proxy = proxy;
                    }

                    // The certificate object is attached directly, unlike the WCF routes, which
                    // look it up by subject name.
                    wsEntrada.ClientCertificates.Add(_certificado);

                    _xmlRetornoServico = wsEntrada.nfdEntrada(_cpfUsuario, _senhaAcesso, _codCidade, lote.XmlLoteGerado);
                }
            }
            catch (Exception ex)
            {
                // TratarExcecoes reduces the exception to one message, and only that text survives
                // in the new ApplicationException.
                string mensagemErro = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagemErro);
            }
        }

        /// <summary>
        /// WCF route for Versao2_02: builds an HTTPS binding that presents a client certificate,
        /// opens an Abrasf23 channel to _urlWebService and sends the lot XML through
        /// recepcionarLoteRpsSincrono. CPF, password and city code are not sent on this route.
        /// </summary>
        private void ComunicarWebServiceEnvioNovo(TipoProcessamento tipoProcessamento, LoteNFSe lote)
        {
            try
            {

                // LocalMachine searches the machine store; any other TipoLocal value falls back to
                // the current user's store.
                var location = (umCertificado.TipoLocal == Certificado.Local.LocalMachine)
                    ? StoreLocation.LocalMachine
                    : StoreLocation.CurrentUser;

                var endpointAddress =
                    new System.ServiceModel.EndpointAddress(
                        new Uri(_urlWebService));

                System.ServiceModel.BasicHttpsBinding Binding =
                    new System.ServiceModel.BasicHttpsBinding();
                // Certificate credentials make the binding present a client certificate in the TLS
                // handshake; the certificate itself is chosen on the factory below.
                Binding.Security.Transport.ClientCredentialType = System.ServiceModel.HttpClientCredentialType.Certificate;
                
                using (var channelFactory =
                    new System.ServiceModel.ChannelFactory<
                        MelleVik.Aplicacao.NFSe.WebServiceSilTecnologia.Abrasf23>(Binding,
                        endpointAddress))
                {
                    // The lookup matches this subject name in the My store of the chosen location,
                    // so the certificate must be installed there. A certificate held only in
                    // memory is not enough for this call.
                    channelFactory.Credentials.ClientCertificate.SetCertificate(_certificado.SubjectName.Name, location,
                        StoreName.My);
                
                    var client = channelFactory.CreateChannel();
                
                    recepcionarLoteRpsSincronoRequest wc =
                        new recepcionarLoteRpsSincronoRequest
                        {
                            Body = new recepcionarLoteRpsSincronoRequestBody
                            {
                                xml = lote.XmlLoteGerado
                            }
                        };

                    // Blocks until the service answers; a fault or transport error raises an
                    // exception that the catch below turns into an ApplicationException.
                    var receber =
                        client.recepcionarLoteRpsSincrono(wc);

                    // Only the string in the response body's return member is kept;
                    // ObterRetornoServicoLoteNovo parses it afterwards.
                    _xmlRetornoServico = receber.Body.@return;
                }
            }
            catch (Exception ex)
            {
                string mensagemErro = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagemErro);
            }
        }

        /// <summary>
        /// Same WCF setup as ComunicarWebServiceEnvioNovo, but calls gerarNfse.
        /// ObterRetornoServicoGerarNfse then reads the reply as an ABRASF CompNfse document.
        /// </summary>
        private void ComunicarWebServiceGerarNfse(LoteNFSe lote)
        {

            try
            {

                var location = (umCertificado.TipoLocal == Certificado.Local.LocalMachine)
                    ? StoreLocation.LocalMachine
                    : StoreLocation.CurrentUser;

                var endpointAddress =
                    new System.ServiceModel.EndpointAddress(
                        new Uri(_urlWebService));

                System.ServiceModel.BasicHttpsBinding Binding =
                    new System.ServiceModel.BasicHttpsBinding();
                Binding.Security.Transport.ClientCredentialType = System.ServiceModel.HttpClientCredentialType.Certificate;
                
                using (var channelFactory =
                    new System.ServiceModel.ChannelFactory<
                        MelleVik.Aplicacao.NFSe.WebServiceSilTecnologia.Abrasf23>(Binding,
                        endpointAddress))
                {
                    channelFactory.Credentials.ClientCertificate.SetCertificate(_certificado.SubjectName.Name, location,
                        StoreName.My);
                
                    var client = channelFactory.CreateChannel();
                
                    gerarNfseRequest wc =
                        new gerarNfseRequest
                        {
                            Body = new gerarNfseRequestBody
                            {
                                xml = lote.XmlLoteGerado
                            }
                        };

                    var receber =
                        client.gerarNfse(wc);

                    _xmlRetornoServico = receber.Body.@return;
                }
            }
            catch (Exception ex)
            {
                string mensagemErro = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagemErro);
            }
        }

        /// <summary>
        /// National route: picks the homologation or production client by _tipoAmbiente, applies
        /// the same optional proxy and client certificate as the legacy route, and sends the lot
        /// XML to NotaFiscalNacionalGerar. With FlagDebug set, the request is saved before sending
        /// and the reply only after a call that returned.
        /// </summary>
        private void ComunicarWebServiceEnvioNacional(LoteNFSe lote)
        {
            try
            {
                if (ConfiguracaoHost.FlagDebug)
                    ConfiguracaoHost.SalvarXmlFuncaoDebug("GerarNFseWebSilTecnologia_Envio.xml", lote.XmlLoteGerado);

                // Unlike the legacy route, the issuer is passed, so the protocol choice can depend
                // on it; the setting is still process wide.
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(_emitente, EnumTipoSistema.SilTecnologia);

                // Any _tipoAmbiente other than Homologacao, including unexpected values, uses the
                // production class. The two branches differ only in that class.
                if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
                {
                    using (var nfseService = new SilTecnologiaNacional.Homologacao.NotaFiscalNacionalService())
                    {
                        nfseService.Url = _urlWebService;
                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var credentials = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                            var proxy = (_configProxy.UsaPorta)
                                            ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                                            : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                            {
                                if (!string.IsNullOrEmpty(_configProxy.Usuario) &&
                                    _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = credentials;
                            }
                            nfseService.Proxy = proxy;
                        }

                        nfseService.ClientCertificates.Add(_certificado);
                        _xmlRetornoServico = nfseService.NotaFiscalNacionalGerar(lote.XmlLoteGerado);
                    }
                }
                else
                {
                    using (var nfseService = new SilTecnologiaNacional.Producao.NotaFiscalNacionalService())
                    {
                        nfseService.Url = _urlWebService;
                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var credentials = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                            var proxy = (_configProxy.UsaPorta)
                                            ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                                            : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                            {
                                if (!string.IsNullOrEmpty(_configProxy.Usuario) &&
                                    _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = credentials;
                            }
                            nfseService.Proxy = proxy;
                        }

                        nfseService.ClientCertificates.Add(_certificado);
                        _xmlRetornoServico = nfseService.NotaFiscalNacionalGerar(lote.XmlLoteGerado);
                    }
                }

                if (ConfiguracaoHost.FlagDebug)
                    ConfiguracaoHost.SalvarXmlFuncaoDebug("GerarNFseWebSilTecnologia_Ret.xml", _xmlRetornoServico);

            }

            catch (WebException e)
            {
                // A WebException skips TratarExcecoes: only its message is kept, and
                // TransmitirGerarNota then rewraps it in ApplicationException.
                throw new Exception(e.Message);
            }
            catch (Exception ex)
            {
                string mensagemErro = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagemErro);
            }
        }

        /// <summary>
        /// Parses the legacy nfdEntrada reply, where a root with a recibo child counts as success.
        /// Names are matched without a namespace, so a namespaced recibo is reported as missing.
        /// </summary>
        private RetornoEnvioLoteNFSe ObterRetornoServicoLote()
        {
            // This check sits outside the try, so an empty reply throws instead of producing an
            // Erro result; TransmitirEnviarLote then wraps it.
            if (string.IsNullOrEmpty(_xmlRetornoServico))
                throw new Exception("Retorno do Web Servico nulo ou vazio!");

            RetornoEnvioLoteNFSe retorno = new RetornoEnvioLoteNFSe
            {
                Erro = false,
                RetNotaXMLAutorizado = string.Empty
            };

            try
            {
                // Malformed XML throws here and lands in the catch at the end, which returns Erro
                // with the raw reply as the message.
                var xmlDoc = XDocument.Parse(_xmlRetornoServico);

                var node = xmlDoc.Root;

                if (node == null)
                {
                    retorno.Erro = true;
                    retorno.MensagemRetorno = "Elemento raiz inexistente no xml retorno: " + _xmlRetornoServico;
                    retorno.Protocolo = string.Empty;
                    retorno.XmlReciboProtocolo = string.Empty;
                    retorno.RetNotaXMLAutorizado = string.Empty;
                }

                var reciboNode = node.Element(XName.Get("recibo"));

                if (reciboNode == null)
                {
                    retorno.Erro = true;
                    retorno.MensagemRetorno = "Não encontrado elemento Recibo no xml de retorno: " + _xmlRetornoServico;
                    retorno.Protocolo = string.Empty;
                    retorno.XmlReciboProtocolo = string.Empty;
                    retorno.RetNotaXMLAutorizado = string.Empty;
                }
                else
                {
                    // Missing children give null, which concatenates as empty text, so the message
                    // keeps its separators. For example, codrecibo 77, datahora T, numeronotas 3
                    // and a missing codmunicipio give "77 - T - 3 - ".
                    var codrecibo = reciboNode.Element(XName.Get("codrecibo"))?.Value;
                    var datahora = reciboNode.Element(XName.Get("datahora"))?.Value;
                    var numeronotas = reciboNode.Element(XName.Get("numeronotas"))?.Value;
                    var codmunicipio = reciboNode.Element(XName.Get("codmunicipio"))?.Value;

                    string mensagemRetorno = codrecibo + " - " + datahora + " - " + numeronotas + " - " + codmunicipio;
                    retorno.Erro = false;
                    retorno.Protocolo = codrecibo;
                    // The root is kept twice: indented in XmlReciboProtocolo and as a single
                    // unformatted line in RetNotaXMLAutorizado.
                    retorno.XmlReciboProtocolo = node.ToString();
                    retorno.MensagemRetorno = "Lote enviado com sucesso. Dados do Recibo: " + mensagemRetorno;
                    retorno.RetNotaXMLAutorizado = node.ToString(SaveOptions.DisableFormatting);
                }
            }
            catch
            {
                retorno.Erro = true;
                retorno.MensagemRetorno = _xmlRetornoServico;
                retorno.Protocolo = string.Empty;
                retorno.RetNotaXMLAutorizado = string.Empty;
            }

            return retorno;
        }

        /// <summary>
        /// Parses the gerarNfse reply. Any ListaMensagemRetorno wins and becomes one line per
        /// message. Otherwise the path ListaNfse, CompNfse, Nfse, InfNfse must exist, and a missing
        /// step gives an Erro result carrying the raw reply.
        /// </summary>
        private RetornoEnvioLoteNFSe ObterRetornoServicoGerarNfse()
        {
            if (string.IsNullOrEmpty(_xmlRetornoServico))
                throw new Exception("Retorno do Web Servico nulo ou vazio!");

            RetornoEnvioLoteNFSe retorno = new RetornoEnvioLoteNFSe
            {
                Erro = false,
                RetNotaXMLAutorizado = string.Empty
            };

            try
            {
                var xmlDoc = XDocument.Parse(_xmlRetornoServico);

                var node = xmlDoc.Root;

                if (node == null)
                {
                    retorno.Erro = true;
                    retorno.MensagemRetorno = "Elemento raiz inexistente no xml retorno: " + _xmlRetornoServico;
                    retorno.Protocolo = string.Empty;
                    retorno.XmlReciboProtocolo = string.Empty;
                    retorno.RetNotaXMLAutorizado = string.Empty;
                }
                else
                {
                    // ListaNfse is not checked for null here. If neither list is present, the
                    // CompNfse lookup throws and the catch returns Erro with the raw reply.
                    var listaNfseNode = node.Element(XName.Get("ListaNfse", xmlns)) ?? node.Element(XName.Get("ListaNfse"));

                    var listaMensagemRetornoNode = node.Element(XName.Get("ListaMensagemRetorno", xmlns)) ?? node.Element(XName.Get("ListaMensagemRetorno"));

                    if (listaMensagemRetornoNode != null)
                    {

                        StringBuilder sb = new StringBuilder();

                        // Every child of the list is treated as a message, whatever its name. Each
                        // yields one line such as "Código: E1 - Mensagem: X - Correção: Y", with
                        // missing parts left blank.
                        foreach (var mensagemRetorno in listaMensagemRetornoNode.Elements())
                        {
                            var codigoNode = mensagemRetorno.Element(XName.Get("Codigo", xmlns)) ?? mensagemRetorno.Element(XName.Get("Codigo"));

                            var mensagemNode = mensagemRetorno.Element(XName.Get("Mensagem", xmlns)) ?? mensagemRetorno.Element(XName.Get("Mensagem"));

                            var correcaoNode = mensagemRetorno.Element(XName.Get("Correcao", xmlns)) ?? mensagemRetorno.Element(XName.Get("Correcao"));

                            string codigo = codigoNode?.Value;
                            string mensagem = mensagemNode?.Value;
                            string correcao = correcaoNode?.Value;
                            sb.AppendLine("Código: " + codigo + " - " + "Mensagem: " + mensagem + " - " + "Correção: " + correcao);
                        }

                        retorno.Erro = true;
                        retorno.MensagemRetorno = sb.ToString();
                        retorno.Protocolo = string.Empty;
                        retorno.XmlReciboProtocolo = string.Empty;
                        retorno.RetNotaXMLAutorizado = string.Empty;
                    }
                    else
                    {
                        // Only the first CompNfse under ListaNfse is read.
                        var compNfseNode = listaNfseNode.Element(XName.Get("CompNfse", xmlns)) ?? listaNfseNode.Element(XName.Get("CompNfse"));

                        if (compNfseNode == null)
                        {
                            retorno.Erro = true;
                            retorno.MensagemRetorno = "Elemento CompNfse inexistente no xml de retorno: " + _xmlRetornoServico;
                            retorno.Protocolo = string.Empty;
                            retorno.XmlReciboProtocolo = string.Empty;
                            retorno.RetNotaXMLAutorizado = string.Empty;
                        }
                        else
                        {
                            var nfseNode = compNfseNode.Element(XName.Get("Nfse", xmlns)) ?? compNfseNode.Element(XName.Get("Nfse"));

                            if (nfseNode == null)
                            {
                                retorno.Erro = true;
                                retorno.MensagemRetorno = "Xml Retorno não tem dados da nota gerada: " + _xmlRetornoServico;
                                retorno.Protocolo = string.Empty;
                                retorno.XmlReciboProtocolo = string.Empty;
                                retorno.RetNotaXMLAutorizado = string.Empty;
                            }
                            else
                            {
                                var infNfseNode = nfseNode.Element(XName.Get("InfNfse", xmlns)) ?? nfseNode.Element(XName.Get("InfNfse"));

                                if (infNfseNode == null)
                                {
                                    retorno.Erro = true;
                                    retorno.MensagemRetorno = "Xml Retorno não tem dados da nota gerada: " + _xmlRetornoServico;
                                    retorno.Protocolo = string.Empty;
                                    retorno.XmlReciboProtocolo = string.Empty;
                                    retorno.RetNotaXMLAutorizado = string.Empty;
                                }
                                else
                                {

                                    // Erro keeps its initial false here. CodigoVerificacao becomes
                                    // Protocolo, or null if it is absent, and both XML outputs
                                    // hold the indented CompNfse.
                                    var codigoverificacaoNode = infNfseNode.Element(XName.Get("CodigoVerificacao", xmlns)) ?? infNfseNode.Element(XName.Get("CodigoVerificacao"));

                                    retorno.Protocolo = codigoverificacaoNode?.Value;
                                    retorno.XmlReciboProtocolo = compNfseNode.ToString();
                                    retorno.MensagemRetorno = "NFSe Autorizada com sucesso!";
                                    retorno.RetNotaXMLAutorizado = compNfseNode.ToString();
                                }
                            }

                        }

                    }

                }  

            }
            catch
            {
                // Any exception while parsing or walking the reply ends here and reports the
                // unparsed reply text as the message.
                retorno.Erro = true;
                retorno.MensagemRetorno = _xmlRetornoServico;
                retorno.Protocolo = string.Empty;
                retorno.RetNotaXMLAutorizado = string.Empty;
            }

            return retorno;
        }

        /// <summary>
        /// Parses the Versao2_02 synchronous lot reply using bare element names only.
        /// ListaMensagemRetorno means error; otherwise a non-empty Protocolo child under the root
        /// means success.
        /// </summary>
        private RetornoEnvioLoteNFSe ObterRetornoServicoLoteNovo()
        {
            if (string.IsNullOrEmpty(_xmlRetornoServico))
                throw new Exception("Retorno do Web Servico nulo ou vazio!");

            RetornoEnvioLoteNFSe retorno = new RetornoEnvioLoteNFSe
            {
                Erro = false,
                RetNotaXMLAutorizado = string.Empty
            };

            try
            {
                var xmlDoc = XDocument.Parse(_xmlRetornoServico);

                var node = xmlDoc.Root;

                if (node == null)
                {
                    retorno.Erro = true;
                    retorno.MensagemRetorno = "Elemento raiz inexistente no xml retorno: " + _xmlRetornoServico;
                    retorno.Protocolo = string.Empty;
                    retorno.XmlReciboProtocolo = string.Empty;
                    retorno.RetNotaXMLAutorizado = string.Empty;
                }

                var nodeListaMensagemRetorno = node.Element(XName.Get("ListaMensagemRetorno"));

                if (nodeListaMensagemRetorno != null)
                {

                    StringBuilder sb = new StringBuilder();

                    IEnumerable<XElement> msgRetorno = nodeListaMensagemRetorno.Elements();

                    foreach (var node2 in msgRetorno)
                    {
                        // Line breaks are stripped inside each field so every message stays on one
                        // line of the built text. A missing element yields null and prints as
                        // blank.
                        string codigo = node2.Element(XName.Get("Codigo"))?.Value.Replace("\n", "").Replace("\r", "");
                        string mensagem = node2.Element(XName.Get("Mensagem"))?.Value.Replace("\n", "").Replace("\r", "");
                        string correcao = node2.Element(XName.Get("Correcao"))?.Value.Replace("\n", "").Replace("\r", "");
                        sb.AppendLine("Código: " + codigo + " - " + "Mensagem: " + mensagem + " - " + "Correção: " + correcao);
                    }

                    retorno.Erro = true;
                    retorno.MensagemRetorno = sb.ToString();
                    retorno.Protocolo = string.Empty;
                    retorno.XmlReciboProtocolo = string.Empty;
                    retorno.RetNotaXMLAutorizado = string.Empty;
                }
                else
                {
                    // On success, MensagemRetorno is not set and RetNotaXMLAutorizado stays empty;
                    // only Protocolo and the indented root are filled.
                    string protocolo = node.Element(XName.Get("Protocolo"))?.Value;

                    if (!string.IsNullOrEmpty(protocolo))
                    {
                        retorno.XmlReciboProtocolo = node.ToString();
                        retorno.Protocolo = protocolo;
                    }
                    else
                    {
                        // A reply with neither a message list nor a Protocolo lands here,
                        // including one whose elements carry a namespace, and keeps the root XML
                        // for inspection.
                        retorno.Erro = true;
                        retorno.MensagemRetorno = "Xml de Retorno não trouxe protocolo nem mensagem de erro";
                        retorno.XmlReciboProtocolo = node.ToString();
                    }
                }
            }
            catch
            {
                retorno.Erro = true;
                retorno.MensagemRetorno = _xmlRetornoServico;
                retorno.Protocolo = string.Empty;
                retorno.RetNotaXMLAutorizado = string.Empty;
            }

            return retorno;
        }

        /// <summary>
        /// Public query that reuses the legacy client setup and returns the consultarAtividades
        /// reply as is, without touching _xmlRetornoServico. It sends whatever SetarDadosAcesso
        /// stored, so it should run after that call.
        /// </summary>
        public string ConsultarAtividadesEmitente(string _inscMun)
        {
            try
            {
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.SilTecnologia);
                
                using (var wsEntrada = new WSEntradaService())
                {
                    wsEntrada.Url = _urlWebService;

                    if (_configProxy != null && _configProxy.UsaProxy)
                    {
                        var credentials = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                        var proxy = (_configProxy.UsaPorta)
                                        ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                                        : new WebProxy(_configProxy.Endereco.Trim(), true);

                        if (_configProxy.RequerAutenticacao)
                        {
                            if (!string.IsNullOrEmpty(_configProxy.Usuario) &&
                                _configProxy.Usuario.Trim().Length > 0)
                                proxy.Credentials = credentials;
                        }

                        wsEntrada.Proxy = proxy;
                    }

                    wsEntrada.ClientCertificates.Add(_certificado);

                    // The municipal registration from the argument is sent along with the stored
                    // CPF, password hash and city code.
                    return wsEntrada.consultarAtividades(_cpfUsuario, _senhaAcesso, _inscMun, _codCidade);
                }
            }
            catch (Exception ex)
            {
                string mensagemErro = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagemErro);
            }
        }

        /// <summary>
        /// Parses the national service reply. A root whose Status is PROCESSADO_COM_SUCESSO counts
        /// as success, and its chaveAcesso becomes Protocolo.
        /// </summary>
        private RetornoEnvioLoteNFSe ObterRetornoServicoEnvioNacional()
        {
            if (string.IsNullOrEmpty(_xmlRetornoServico))
                throw new Exception("Retorno do Web Service nulo ou vazio!");

            RetornoEnvioLoteNFSe retorno = new RetornoEnvioLoteNFSe
            {
                Erro = false,
                RetNotaXMLAutorizado = string.Empty
            };

            try
            {
                var xmlDoc = XDocument.Parse(_xmlRetornoServico);

                var node = xmlDoc.Root;

                if (node == null)
                {
                    retorno.Erro = true;
                    retorno.MensagemRetorno = $"Elemento raiz inexistente no xml retorno: {_xmlRetornoServico}";
                    retorno.Protocolo = string.Empty;
                    retorno.XmlReciboProtocolo = string.Empty;
                    retorno.RetNotaXMLAutorizado = string.Empty;
                }
                else
                {
                    // Both lookups use bare names, and a missing element yields null instead of
                    // throwing at this point.
                    string statusNfseNode = node.Element(XName.Get("Status"))?.Value;
                    string mensagemErroNode = node.Element(XName.Get("MensagemErro"))?.Value;

                    // The match is exact and case sensitive. A reply without a Status element ends
                    // in the catch below and is reported as an error carrying the raw reply. Any
                    // status other than PROCESSADO_COM_SUCESSO is an error.
                    if (!statusNfseNode.Equals("PROCESSADO_COM_SUCESSO"))
                    {
                        retorno.Erro = true;
                        // The message comes from MensagemErro as sent, or is the raw reply when
                        // that element is absent.
                        retorno.MensagemRetorno = mensagemErroNode ?? _xmlRetornoServico;
                        retorno.Protocolo = string.Empty;
                        retorno.XmlReciboProtocolo = string.Empty;
                        retorno.RetNotaXMLAutorizado = string.Empty;
                    }
                    else
                    {

                        // The root is reserialized without an XML declaration into
                        // XmlReciboProtocolo, while RetNotaXMLAutorizado stays empty on this
                        // route.
                        var settings = new XmlWriterSettings() { OmitXmlDeclaration = true };

                        var stringBuilder = new StringBuilder();

                        using (XmlWriter writer = XmlWriter.Create(stringBuilder, settings))
                        {
                            node.Save(writer);
                        }

                        retorno.Erro = false;
                        retorno.MensagemRetorno = $"Nota Fiscal Gerada com sucesso!";
                        retorno.Protocolo = node.Element(XName.Get("chaveAcesso"))?.Value;
                        retorno.RetNotaXMLAutorizado = string.Empty;
                        retorno.XmlReciboProtocolo = stringBuilder.ToString();
                    }
                }
            }
            catch
            {
                retorno.Erro = true;
                retorno.MensagemRetorno = _xmlRetornoServico;
                retorno.Protocolo = string.Empty;
                retorno.RetNotaXMLAutorizado = string.Empty;
            }

            return retorno;
        }

        /// <summary>
        /// Returns only the top-level message, so any inner exception text is dropped.
        /// </summary>
        private string TratarExcecao(Exception ex)
        {
            return ex.Message;
        }

        /// <summary>
        /// Ignores the message and returns false for every input.
        /// </summary>
        private bool TratarInnerException(string mensagem)
        {
            return false;
        }

        #endregion Métodos
    }
}
