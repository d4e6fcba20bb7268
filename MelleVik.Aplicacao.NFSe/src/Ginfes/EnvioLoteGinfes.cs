/*
 * Sends a lot of NFS-e RPS documents to a Ginfes web service and turns the XML reply into a
 * RetornoEnvioLoteNFSe. TransmitirEnviarLote picks a path from the emitente's schema version: for
 * 2.04 it calls ComunicarWebServiceV204 then ObterRetornoVersao204, and otherwise it calls
 * ConsultaWebService then ObterRetornoServico. Each send path picks the homologation or production
 * client from _tipoAmbiente and applies the optional proxy and the client certificate. It then
 * stores the raw reply in _xmlRetornoServico, which the matching parser reads next. SetarEmitente
 * has to run before TransmitirEnviarLote, because the emitente's version is read there.
 */
using MelleVik.Aplicacao.NFSe.GinfesV204.Homologacao;
using MelleVik.Aplicacao.NFSe.GinfesV204.Producao;
using MelleVik.Aplicacao.NFSe.Ginfes.homologacao;
using MelleVik.Aplicacao.NFSe.Ginfes.producao;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.NFSe.Ginfes
{
    public class EnvioLoteGinfes : IEnvioLote, IEnvioGinfes
    {
        /// <summary>
        /// Raw reply of the last send. It is written by ConsultaWebService or
        /// ComunicarWebServiceV204 and read by the parser that follows, so each parse reflects
        /// whichever send ran most recently on this instance.
        /// </summary>
        private string _xmlRetornoServico;
        private readonly X509Certificate2 _certificado;
        private readonly string _urlWebService;
        /// <summary>
        /// Compared with (int)TipoAmbiente.Homologacao; any other value selects the production
        /// service clients.
        /// </summary>
        private readonly int _tipoAmbiente;
        private readonly ConfiguracaoProxy _configProxy;
        /// <summary>
        /// Set through SetarEmitente. If it is still null when TransmitirEnviarLote reads
        /// VersaoNfse, the resulting exception is caught there and rethrown as an
        /// ApplicationException.
        /// </summary>
        public Emitente _emitente;

        /// <summary>
        /// Only stores the settings; nothing is contacted until a transmit call. configProxy may be
        /// null, which means the service client keeps its default proxy behaviour.
        /// </summary>
        public EnvioLoteGinfes(int tipoAmbiente, string urlWebService, X509Certificate2 certificado, ConfiguracaoProxy configProxy)
        {
            _tipoAmbiente = tipoAmbiente;
            _certificado = certificado;
            _urlWebService = urlWebService;
            _configProxy = configProxy;
        }

        /// <summary>
        /// Posts the already generated lot XML with the v3 header to RecepcionarLoteRpsV3 and keeps
        /// the reply string for ObterRetornoServico.
        /// </summary>
        private void ConsultaWebService(string xmlCabecalho, LoteNFSe lote)
        {
            try
            {
                // Assigns the process-wide ServicePointManager.SecurityProtocol before the client
                // is created, so the setting also affects other connections in the same process.
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe();
                if (_tipoAmbiente == (int)TipoAmbiente.Homologacao) //HOMOLOGAÇÃO
                {
                    using (var _servicoGinfes = new homologacao.ServiceGinfesImplService())
                    {
                        _servicoGinfes.Url = _urlWebService;

                        //infomrações sobre proxy
                        if (_configProxy != null)
                        {
                            // The proxy is applied only when a configuration exists and UsaProxy
                            // is true.
                            if (_configProxy.UsaProxy)
                            {
                                var _credencialProxy = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                                // With UsaPorta the proxy is built from address plus PortaProxy.
                                // Otherwise it is built from the address alone with bypassOnLocal
                                // true, so local addresses skip the proxy.
                                WebProxy _proxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);
                                // The credential object is always built but attached only when
                                // authentication is required and the user name is not blank; a
                                // whitespace-only user leaves the proxy without credentials.
                                if (_configProxy.RequerAutenticacao)
                                {
                                    if (!String.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                        _proxy.Credentials = _credencialProxy;
                                }
                                _servicoGinfes.Proxy = _proxy;
                            }
                        }
                        //informações sobre proxy

                        _servicoGinfes.ClientCertificates.Add(_certificado);
                        // Blocks until the SOAP call returns; the reply is not checked here, only
                        // stored.
                        _xmlRetornoServico = _servicoGinfes.RecepcionarLoteRpsV3(xmlCabecalho, lote.XmlLoteGerado);
                    }
                }
                else //PRODUÇÃO
                {
                    // Mirrors the homologation branch, differing only in the generated client
                    // class used.
                    using (var _servicoGinfes = new producao.ServiceGinfesImplService())
                    {
                        _servicoGinfes.Url = _urlWebService;

                        //infomrações sobre proxy
                        if (_configProxy != null)
                        {
                            if (_configProxy.UsaProxy)
                            {
                                var _credencialProxy = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                                WebProxy _proxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);
                                if (_configProxy.RequerAutenticacao)
                                {
                                    if (!String.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                        _proxy.Credentials = _credencialProxy;
                                }
                                _servicoGinfes.Proxy = _proxy;
                            }
                        }
                        //informações sobre proxy

                        _servicoGinfes.ClientCertificates.Add(_certificado);
                        _xmlRetornoServico = _servicoGinfes.RecepcionarLoteRpsV3(xmlCabecalho, lote.XmlLoteGerado);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure (proxy, certificate, TLS, SOAP) becomes an ApplicationException
                // carrying only the text from TratarExcecoes; the original exception is not
                // attached as inner exception.
                var erroMsg = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(erroMsg);
            }
        }

        /// <summary>
        /// Reads the v3 reply left by ConsultaWebService, collects the return messages, takes the
        /// protocol and, on success, copies it to the first note of the lot.
        /// </summary>
        public RetornoEnvioLoteNFSe ObterRetornoServico(LoteNFSe lote)
        {
            var _retornoEnvioLote = new RetornoEnvioLoteNFSe();
            try
            {
                // In debug mode the raw reply is written out before any parsing, so it is kept
                // even when parsing fails.
                if (MelleVik.Modelo.Entidades.ConfiguracaoHost.FlagDebug)
                    MelleVik.Modelo.Entidades.ConfiguracaoHost.SalvarXmlFuncaoDebug("RetornoEnvioLoteGinfes.xml", this._xmlRetornoServico);
                var _xDoc = new XDocument();
                try
                {
                    // A parse failure is recorded on the result but execution continues with the
                    // empty XDocument, whose Root is null, so the check below throws and the
                    // partially filled result is discarded.
                    _xDoc = XDocument.Parse(_xmlRetornoServico);
                }
                catch (Exception ex)
                {
                    _retornoEnvioLote.Erro = true;
                    _retornoEnvioLote.MensagemRetorno = ex.Message;
                    _retornoEnvioLote.XmlReciboProtocolo = _xmlRetornoServico;
                }

                // Throws with the raw reply appended when there is no root element.
                var _root = _xDoc.Root ?? throw new ApplicationException("Ocorreram problemas ao ler o retorno do envio de lotes: " + _xmlRetornoServico);

                // The list is found by local name in any namespace, but its children below are
                // matched only in the tipos_v03 namespace.
                var _listaMensagemRetorno = _root.Elements().FirstOrDefault(e => e.Name.LocalName == "ListaMensagemRetorno");
                if (_listaMensagemRetorno != null)
                {
                    var _mensagemRetorno = _listaMensagemRetorno.Elements(XName.Get("MensagemRetorno", "http://www.ginfes.com.br/tipos_v03.xsd"));
                    if (_mensagemRetorno != null)
                    {
                        foreach (var _xElement in _mensagemRetorno)
                        {
                            var _codigo = _xElement.Element(XName.Get("Codigo", "http://www.ginfes.com.br/tipos_v03.xsd"));
                            var _mensagem = _xElement.Element(XName.Get("Mensagem", "http://www.ginfes.com.br/tipos_v03.xsd"));
                            var _correcao = _xElement.Element(XName.Get("Correcao", "http://www.ginfes.com.br/tipos_v03.xsd"));

                            // Each message is appended as lines; for example code E1 with message
                            // X and no correction adds "Código: E1 \nDescrição: X \n". The code
                            // line is written even when Codigo is absent.
                            _retornoEnvioLote.MensagemRetorno += "Código: " + (_codigo != null ? _codigo.Value : string.Empty) + " \n";
                            if (_mensagem != null)
                                _retornoEnvioLote.MensagemRetorno += "Descrição: " + _mensagem.Value + " \n";
                            if (_correcao != null)
                                _retornoEnvioLote.MensagemRetorno += "Correção: " + _correcao.Value + " \n";
                        }
                    }
                }

                // Protocolo is searched only as a direct child of the root in the response
                // namespace; when absent the protocol becomes empty.
                var _protocolo = _root.Element(XName.Get("Protocolo", "http://www.ginfes.com.br/servico_enviar_lote_rps_resposta_v03.xsd"));
                if (_protocolo != null)
                {
                    _retornoEnvioLote.Protocolo = _root.Element(XName.Get("Protocolo", "http://www.ginfes.com.br/servico_enviar_lote_rps_resposta_v03.xsd")).Value;
                }
                else
                    _retornoEnvioLote.Protocolo = string.Empty;

                // Success is decided only by the presence of a protocol: a reply carrying a
                // protocol and messages still counts as success, and one with no messages and no
                // protocol counts as error.
                if (string.IsNullOrEmpty(_retornoEnvioLote.Protocolo))
                    _retornoEnvioLote.Erro = true;


                if (!_retornoEnvioLote.Erro)
                {
                    // First() throws if the lot has no notes; only the first note receives the
                    // protocol number.
                    var _nota = lote.ListaDeNotasFiscaisServico.First();
                    if (_protocolo != null)
                    {
                        _nota.NumeroProtocolo = _retornoEnvioLote.Protocolo;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return _retornoEnvioLote;
        }

        /// <summary>
        /// Routes by the emitente's schema version; the 2.04 path returns early and every other
        /// version uses the v3 header and service.
        /// </summary>
        public RetornoEnvioLoteNFSe TransmitirEnviarLote(TipoProcessamento tipoProcessamento, LoteNFSe loteTransmitir)
        {
            try
            {
                if (_emitente.VersaoNfse == VersaoSchemaNfse.v204) //2.04
                {
                    ComunicarWebServiceV204(loteTransmitir);
                    return ObterRetornoVersao204();
                }

                // The header names the RPS reception service; its XML is passed with the lot as a
                // separate argument.
                var cabecalho = new CabecalhoGinfes(TipoWebServiceGinfes.RecepcaoRps);
                var xmlCabecalho = cabecalho.MensagemXml();
                ConsultaWebService(xmlCabecalho, loteTransmitir);
                return ObterRetornoServico(loteTransmitir);
            }
            catch (Exception ex)
            {
                // Every failure, including those already wrapped by the send methods, is wrapped
                // again with this prefix and the inner message; the original exception is not
                // kept.
                throw new ApplicationException("Ocorreram problemas 'TransmitirEnvioNota' ao enviar o rps. \n Mensagem: " + ex.Message);
            }

        }

        public RetornoEnvioLoteNFSe TransmitirGerarNota(LoteNFSe loteTransmitir)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Must be called before TransmitirEnviarLote so the schema version can be read.
        /// </summary>
        public void SetarEmitente(Emitente emitente)
        {
            _emitente = emitente;
        }

        #region Versão 2.04

        /// <summary>
        /// Sends the lot to RecepcionarLoteRps of the 2.04 NfseImplService client, using the header
        /// from MensagemXmlV204, and stores the reply for ObterRetornoVersao204.
        /// </summary>
        private void ComunicarWebServiceV204(LoteNFSe lote)
        {
            try
            {
                var cabecalho = new CabecalhoGinfes(TipoWebServiceGinfes.RecepcaoRps);
                var xmlCabecalho = cabecalho.MensagemXmlV204();
                // Set after the header is built and before any client is created, so the chosen
                // protocols are in effect for this call.
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe();

                if (_tipoAmbiente == (int)TipoAmbiente.Homologacao) //HOMOLOGAÇÃO
                {
                    using (var servico = new MelleVik.Aplicacao.NFSe.GinfesV204.Homologacao.NfseImplService())
                    {
                        servico.Url = _urlWebService; ;

                        //infomrações sobre proxy
                        if (_configProxy != null)
                        {
                            if (_configProxy.UsaProxy)
                            {
                                var _credencialProxy = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                                WebProxy _proxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);
                                if (_configProxy.RequerAutenticacao)
                                {
                                    if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                        _proxy.Credentials = _credencialProxy;
                                }
                                servico.Proxy = _proxy;
                            }
                        }
                        //informações sobre proxy

                        servico.ClientCertificates.Add(_certificado);
                        // The reply is stored unchecked; emptiness is tested in
                        // ObterRetornoVersao204.
                        _xmlRetornoServico = servico.RecepcionarLoteRps(xmlCabecalho, lote.XmlLoteGerado);

                    }

                } else //PRODUÇÃO
                {
                    using (var servico = new MelleVik.Aplicacao.NFSe.GinfesV204.Producao.NfseImplService())
                    {
                        servico.Url = _urlWebService;

                        //infomrações sobre proxy
                        if (_configProxy != null)
                        {
                            if (_configProxy.UsaProxy)
                            {
                                var _credencialProxy = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                                WebProxy _proxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);
                                if (_configProxy.RequerAutenticacao)
                                {
                                    if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                        _proxy.Credentials = _credencialProxy;
                                }
                                servico.Proxy = _proxy;
                            }
                        }
                        //informações sobre proxy

                        servico.ClientCertificates.Add(_certificado);
                        // Same call as in homologation, against the production client.
                        _xmlRetornoServico = servico.RecepcionarLoteRps(xmlCabecalho, lote.XmlLoteGerado);
                    }
                }
            }
            catch (Exception ex)
            {
                // Same conversion as in the v3 path: only the treated message survives.
                var erroMsg = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(erroMsg);
            }
        }

        /// <summary>
        /// Parses the 2.04 reply: gathers return messages and takes the protocol, trying several
        /// namespaces for each element.
        /// </summary>
        private RetornoEnvioLoteNFSe ObterRetornoVersao204()
        {
            if (ConfiguracaoHost.FlagDebug) ConfiguracaoHost.SalvarXmlFuncaoDebug("RetEnvioGinfesPrefeitura.Xml", _xmlRetornoServico);
            // A null or empty reply throws a plain Exception, which TransmitirEnviarLote wraps
            // into an ApplicationException.
            if (string.IsNullOrEmpty(_xmlRetornoServico)) throw new Exception("Retorno do Web Service da Prefeitura foi nulo, sem resultado!");
            // nsStrV204 and nsStrV1 hold the same response-schema URI; nsStrV1000 is the types
            // schema.
            var nsStrV204 = "http://www.giss.com.br/enviar-lote-rps-resposta-v2_04.xsd";
            var nsStrV1000 = "http://www.giss.com.br/tipos-v2_04.xsd";
            var nsStrV1 = "http://www.giss.com.br/enviar-lote-rps-resposta-v2_04.xsd";

            // Unlike the v3 parser, malformed XML is not caught here and propagates directly.
            var xDoc = XDocument.Parse(_xmlRetornoServico);

            // Get the root element of the doc
            var root = xDoc.Root ?? throw new ApplicationException("Ocorreram problemas ao ler o retorno do envio de lotes: " + _xmlRetornoServico);

            var _retornoEnvioLote = new RetornoEnvioLoteNFSe();

            // The message list is searched in the types namespace, then the response namespace,
            // then with no namespace.
            var _ListaMensagemRetorno = root.Element(XName.Get("ListaMensagemRetorno", nsStrV1000));
            if (_ListaMensagemRetorno == null)
            {
                _ListaMensagemRetorno = root.Element(XName.Get("ListaMensagemRetorno", nsStrV1));
            }
            if (_ListaMensagemRetorno == null)
            {
                _ListaMensagemRetorno = root.Element(XName.Get("ListaMensagemRetorno"));
            }

            if (_ListaMensagemRetorno != null)
            {
                // Whichever namespace the list came from, its MensagemRetorno children are read
                // only in the types namespace.
                var _MensagemRetorno = _ListaMensagemRetorno.Elements(XName.Get("MensagemRetorno", nsStrV1000));

                foreach (var _xElement in _MensagemRetorno)
                {
                    // A missing child gives null via ?., which concatenates as empty text; code L1
                    // with message X yields "Código: L1 - Descrição: X - Correção:   " on one
                    // line.
                    _retornoEnvioLote.MensagemRetorno += "Código: " + _xElement.Element(XName.Get("Codigo", nsStrV1000))?.Value + " - ";
                    _retornoEnvioLote.MensagemRetorno += "Descrição: " + _xElement.Element(XName.Get("Mensagem", nsStrV1000))?.Value + " - ";
                    _retornoEnvioLote.MensagemRetorno += "Correção: " + _xElement.Element(XName.Get("Correcao", nsStrV1000))?.Value + "  ";
                }
            }

            // Protocolo is tried in the response namespace first, then in the types namespace.
            var _protocolo = root.Element(XName.Get("Protocolo", nsStrV204));
            if (_protocolo != null) _retornoEnvioLote.Protocolo = root.Element(XName.Get("Protocolo", nsStrV204)).Value;
            else
            {
                _protocolo = root.Element(XName.Get("Protocolo", nsStrV1000));
                if (_protocolo != null) _retornoEnvioLote.Protocolo = root.Element(XName.Get("Protocolo", nsStrV1000)).Value;
                else
                {
                    _protocolo = root.Element(XName.Get("Protocolo", nsStrV1));
                    if (_protocolo != null) _retornoEnvioLote.Protocolo = root.Element(XName.Get("Protocolo", nsStrV1)).Value;
                }
            }

            // As in the v3 path, only a missing protocol marks an error; this path does not write
            // the protocol to any note of the lot.
            if (string.IsNullOrEmpty(_retornoEnvioLote.Protocolo))
                _retornoEnvioLote.Erro = true;

            return _retornoEnvioLote;
        }

        #endregion
    }
}
