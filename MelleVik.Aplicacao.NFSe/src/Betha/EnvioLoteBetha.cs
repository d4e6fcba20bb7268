/*
 * Sends an NFSe batch to a Betha web service through its GerarNfse operation and converts the XML
 * reply into a RetornoEnvioLoteNFSe. Both public methods build a RecepcaoRps header with
 * CabecalhoBetha and then call ComunicarWebServiceEnvio. That method sets process-wide TLS
 * settings, picks the homologacao or producao proxy, and stores the raw reply in
 * _xmlRetornoServico. The reply is then parsed with ObterRetornoServicoGerarNF, which must follow
 * the send on the same instance because the reply travels only through that field. A successful
 * reply also writes the issued note number and XML back into the first note of the batch passed
 * in.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using MelleVik.Aplicacao.NFSe.Betha.homologacao;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using NFeHomologacao = MelleVik.Aplicacao.NFSe.Betha.homologacao;
using NFeProducao = MelleVik.Aplicacao.NFSe.Betha.producao;

namespace MelleVik.Aplicacao.NFSe.Betha
{
    /// <summary>
    /// ObterRetornoServicoLote reads a reply carrying a Protocolo element, while both transmit
    /// methods parse replies with the ListaNfse reader.
    /// </summary>
    public class EnvioLoteBetha : IEnvioLote
    {
        #region Atributos  

        /// <summary>
        /// Last raw reply from GerarNfse; each send replaces it, and both Obter methods parse it.
        /// </summary>
        string _xmlRetornoServico;
        private readonly X509Certificate2 _certificado;
        private readonly string _urlWebService;
        /// <summary>
        /// Only TipoAmbiente.Homologacao selects the homologacao proxy; any other value goes to
        /// producao.
        /// </summary>
        private readonly int _tipoAmbiente;
        private readonly ConfiguracaoProxy _configProxy;
        #endregion Atributos

        #region Construtores

        public EnvioLoteBetha(int tipoAmbiente, string urlWebService, X509Certificate2 certificado, ConfiguracaoProxy configProxy)
        {
            _tipoAmbiente = tipoAmbiente;
            _certificado = certificado;
            _urlWebService = urlWebService;
            _configProxy = configProxy;
        }
        #endregion Construtores

        #region Métodos Privados
        /// <summary>
        /// Only TipoProcessamento.Lote is handled. lote.XmlLoteGerado must already hold the body to
        /// send, since it goes out as nfseDadosMsg as is.
        /// </summary>
        private void ComunicarWebServiceEnvio(TipoProcessamento tipoProcessamento,string xmlCabecalho, LoteNFSe lote)
        {
            try
            {
                // ServicePointManager settings are static, so the protocol choice and the
                // certificate callback set here apply to every later HTTPS call in the process,
                // not only this one.
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.Betha);
                // The callback accepts a server certificate only when SslPolicyErrors.None is
                // reported, so any name mismatch or chain error fails the call.
                ServicePointManager.ServerCertificateValidationCallback = (sender1, cert, chain, errors) => errors == SslPolicyErrors.None;

                if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
                {
                    using (NfseWSService nfseEnvio = new NfseWSService())
                    {
                        nfseEnvio.Url = _urlWebService;

                        #region Proxy
                        //**** Servidor de Proxy ****//
                        if (_configProxy != null)
                        {
                            if (_configProxy.UsaProxy)
                            {
                                NetworkCredential credenciais = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                                IWebProxy proxy;

                                // With UsaPorta the address and PortaProxy form the proxy;
                                // otherwise the address alone is used, with local addresses
                                // bypassing it.
                                if (_configProxy.UsaPorta)
                                    proxy = new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy);
                                else
                                    proxy = new WebProxy(_configProxy.Endereco.Trim(), true);

                                // Credentials go on the proxy only if authentication is required
                                // and Usuario has non-blank text.
                                if (_configProxy.RequerAutenticacao)
                                {
                                    if(!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                        proxy.Credentials = credenciais;
                                }
                                nfseEnvio.Proxy = proxy;
                            }
                        }

                        #endregion Proxy

                        nfseEnvio.ClientCertificates.Add(_certificado);

                        // Any other processing type throws ArgumentOutOfRangeException before
                        // anything is sent, and the catch below turns it into an
                        // ApplicationException.
                        switch (tipoProcessamento)
                        {
                            case TipoProcessamento.Lote:
                                var nfseCab = new MelleVik.Aplicacao.NFSe.Betha.homologacao.GerarNfse
                                {
                                    nfseCabecMsg = xmlCabecalho,
                                    nfseDadosMsg = lote.XmlLoteGerado
                                };
                                // The reply string is stored for the parsing step; nothing is
                                // parsed here.
                                _xmlRetornoServico = nfseEnvio.GerarNfse(nfseCab).@return;
                                break;
                            default:
                                throw new ArgumentOutOfRangeException(nameof(tipoProcessamento));
                        }
                    }
                }
                else
                {
                    // Same proxy, certificate and request setup as the homologacao branch, using
                    // the producao generated types.
                    using (NFeProducao.NfseWSService nfseRecepcao = new NFeProducao.NfseWSService())
                    {
                        nfseRecepcao.Url = _urlWebService;

                        #region Proxy
                        //**** Servidor de Proxy ****//
                        if (_configProxy != null)
                        {
                            if (_configProxy.UsaProxy)
                            {
                                NetworkCredential credenciais = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                                IWebProxy proxy;

                                if (_configProxy.UsaPorta)
                                    proxy = new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy);
                                else
                                    proxy = new WebProxy(_configProxy.Endereco.Trim(), true);

                                if (_configProxy.RequerAutenticacao)
                                {
                                    if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                        proxy.Credentials = credenciais;
                                }
                                nfseRecepcao.Proxy = proxy;
                            }
                        }
                        #endregion Proxy
                        nfseRecepcao.ClientCertificates.Add(_certificado);

                        switch (tipoProcessamento)
                        {
                            case TipoProcessamento.Lote:
                                var nfseCab = new MelleVik.Aplicacao.NFSe.Betha.producao.GerarNfse
                                {
                                    nfseCabecMsg = xmlCabecalho,
                                    nfseDadosMsg = lote.XmlLoteGerado
                                };
                                _xmlRetornoServico = nfseRecepcao.GerarNfse(nfseCab).@return;
                                break;
                            default:
                                throw new ArgumentOutOfRangeException(nameof(tipoProcessamento));
                        }
                            
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures become a readable message through TratarMensagensErro and are rethrown
                // as ApplicationException; the transmit methods then keep only that message.
                var msgErro = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(msgErro);
            }
        }
        /// <summary>
        /// Appends messages from ListaMensagemRetorno, but Erro depends only on Protocolo and is
        /// true when it is missing or empty. A reply holding both messages and a protocol therefore
        /// reports Erro false.
        /// </summary>
        public RetornoEnvioLoteNFSe ObterRetornoServicoLote()
        {
            // Needs a prior send; XDocument.Parse throws when the stored reply is null or not XML.
            XDocument xDocumentRetornoEnvio = XDocument.Parse(_xmlRetornoServico);

            XElement xmlRoot = xDocumentRetornoEnvio.Root;
            if (xmlRoot == null)
            {
                throw new ApplicationException(
                    $"Ocorreram problemas ao ler o retorno do envio de lotes: {_xmlRetornoServico}");
            }
            RetornoEnvioLoteNFSe retornoEnvio = new RetornoEnvioLoteNFSe();

            XElement xElementRetornoListaMensagem = xmlRoot.Element(XName.Get("ListaMensagemRetorno", "http://www.betha.com.br/e-nota-contribuinte-ws"));
            if (xElementRetornoListaMensagem != null)
            {
                var xElements = xElementRetornoListaMensagem.Elements(XName.Get("MensagemRetorno", "http://www.betha.com.br/e-nota-contribuinte-ws"));
                if (xElements != null)
                {
                    foreach (XElement element in xElements)
                    {
                        // Codigo and Mensagem are read without null checks, so each
                        // MensagemRetorno must contain both.
                        retornoEnvio.MensagemRetorno += $"Código: {element.Element(XName.Get("Codigo", "http://www.betha.com.br/e-nota-contribuinte-ws")).Value} - ";
                        retornoEnvio.MensagemRetorno += $"Descrição: {element.Element(XName.Get("Mensagem", "http://www.betha.com.br/e-nota-contribuinte-ws")).Value} - ";
                        var correcao = element.Element(XName.Get("Correcao", "http://www.betha.com.br/e-nota-contribuinte-ws"));
                        if (correcao != null)
                            retornoEnvio.MensagemRetorno += $"Correção: {correcao.Value}  ";
                    }
                }
            }

            XElement xElementRetornoProtocolo = xmlRoot.Element(XName.Get("Protocolo", "http://www.betha.com.br/e-nota-contribuinte-ws"));

            if (xElementRetornoProtocolo != null)
            {
                retornoEnvio.Protocolo = xmlRoot.Element(XName.Get("Protocolo", "http://www.betha.com.br/e-nota-contribuinte-ws")).Value;
            }

            if (string.IsNullOrEmpty(retornoEnvio.Protocolo))
                retornoEnvio.Erro = true;

            return retornoEnvio;
        }

        /// <summary>
        /// Erro is set to true when ListaMensagemRetorno exists and reset to false when ListaNfse
        /// exists. A reply holding both therefore counts as success while keeping the message text.
        /// </summary>
        public RetornoEnvioLoteNFSe ObterRetornoServicoGerarNF(LoteNFSe loteEnviado)
        {
            XDocument xDocumentRetornoEnvio = XDocument.Parse(_xmlRetornoServico);

            XElement xmlRoot = xDocumentRetornoEnvio.Root;
            if (xmlRoot == null)
            {
                throw new ApplicationException(
                    $"Ocorreram problemas ao ler o retorno do envio de nota : {_xmlRetornoServico}");
            }
            RetornoEnvioLoteNFSe retornoEnvio = new RetornoEnvioLoteNFSe();

            retornoEnvio.Erro = false;
            XElement xElementRetornoListaMensagem = xmlRoot.Element(XName.Get("ListaMensagemRetorno", "http://www.betha.com.br/e-nota-contribuinte-ws"));
            if (xElementRetornoListaMensagem != null)
            {
                var xElements = xElementRetornoListaMensagem.Elements(XName.Get("MensagemRetorno", "http://www.betha.com.br/e-nota-contribuinte-ws"));
                if (xElements != null)
                {
                    retornoEnvio.Erro = true;
                    foreach (XElement element in xElements)
                    {
                        retornoEnvio.MensagemRetorno += $"Código: {element.Element(XName.Get("Codigo", "http://www.betha.com.br/e-nota-contribuinte-ws")).Value} - ";
                        retornoEnvio.MensagemRetorno += $"Descrição: {element.Element(XName.Get("Mensagem", "http://www.betha.com.br/e-nota-contribuinte-ws")).Value} - ";
                        var correcao = element.Element(XName.Get("Correcao", "http://www.betha.com.br/e-nota-contribuinte-ws"));
                        if(correcao != null)
                            retornoEnvio.MensagemRetorno += $"Correção: {correcao.Value}  ";
                    }
                }
            }
            var xElementListaNfse = xmlRoot.Element(XName.Get("ListaNfse", "http://www.betha.com.br/e-nota-contribuinte-ws"));
            if (xElementListaNfse != null)
            {
                retornoEnvio.Erro = false;
                // Only the first CompNfse is read. The path down to IdentificacaoRps is followed
                // without null checks, so any missing step throws NullReferenceException, which
                // the transmit methods wrap in ApplicationException.
                XElement xElementRetornoCompNFSe = xElementListaNfse.Element(XName.Get("CompNfse", "http://www.betha.com.br/e-nota-contribuinte-ws"));
                XElement xElementRetornoNfse = xElementRetornoCompNFSe.Element(XName.Get("Nfse", "http://www.betha.com.br/e-nota-contribuinte-ws"));
                XElement xElementInfNfse = xElementRetornoNfse.Element(XName.Get("InfNfse", "http://www.betha.com.br/e-nota-contribuinte-ws"));
                string numeroRetornoNfse = xElementInfNfse.Element(XName.Get("Numero", "http://www.betha.com.br/e-nota-contribuinte-ws")).Value;

                XElement xElementDeclaracaoPrestacaoServico = xElementInfNfse.Element(XName.Get("DeclaracaoPrestacaoServico", "http://www.betha.com.br/e-nota-contribuinte-ws"));
                XElement xElementInfDeclaracaoPrestacaoServico = xElementDeclaracaoPrestacaoServico.Element(XName.Get("InfDeclaracaoPrestacaoServico", "http://www.betha.com.br/e-nota-contribuinte-ws"));
                XElement xElementRps = xElementInfDeclaracaoPrestacaoServico.Element(XName.Get("Rps", "http://www.betha.com.br/e-nota-contribuinte-ws"));
                XElement xElementIdentificacaoRps = xElementRps.Element(XName.Get("IdentificacaoRps", "http://www.betha.com.br/e-nota-contribuinte-ws"));
                string numeroIdentificacaoRps = xElementIdentificacaoRps.Element(XName.Get("Numero", "http://www.betha.com.br/e-nota-contribuinte-ws")).Value;

                // Only the first note of the batch is updated, and an empty list makes First throw
                // InvalidOperationException. Convert.ToInt32 throws for a non-numeric Numero or
                // one beyond the Int32 range.
                var notaFiscal = loteEnviado.ListaDeNotasFiscaisServico.First();
                notaFiscal.NumeroNota = Convert.ToInt32(numeroRetornoNfse);
                notaFiscal.NotaXmlAutorizado = xElementRetornoNfse.ToString();
                // Protocolo receives the RPS Numero from IdentificacaoRps, not the note number.
                // For RPS 15 that produced note 200, NumeroNota becomes 200 and Protocolo becomes
                // "15".
                retornoEnvio.Protocolo = numeroIdentificacaoRps;
            }
            return retornoEnvio;
        }
        #endregion Métodos Privados

        #region Métodos Públicos

        /// <summary>
        /// Sends the batch through GerarNfse, then reads the reply as a ListaNfse response, like
        /// TransmitirGerarNota.
        /// </summary>
        public RetornoEnvioLoteNFSe TransmitirEnviarLote(TipoProcessamento tipoProcessamento, LoteNFSe loteTransmitir)
        {
            // Forwards tipoProcessamento, so any value other than Lote fails inside
            // ComunicarWebServiceEnvio. Every exception is replaced by an ApplicationException
            // that carries only the inner message, without its stack trace.
            try
            {
                //Gerar Cabeçalho xml
                string xmlCabecalho = new CabecalhoBetha(TipoWebServiceBetha.RecepcaoRps).MensagemXml();

                //Método Envio Consulta
                ComunicarWebServiceEnvio(tipoProcessamento, xmlCabecalho, loteTransmitir);

                //Obter Xml Retorno do Envio do Lote
                return ObterRetornoServicoGerarNF(loteTransmitir);

            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format("Ocorreram problemas 'TransmitirEnvioNota' ao enviar o rps. \n Mensagem: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Behaves like TransmitirEnviarLote with the processing type fixed to Lote, so the header,
        /// the send and the ListaNfse parsing are identical.
        /// </summary>
        public RetornoEnvioLoteNFSe TransmitirGerarNota(LoteNFSe loteTransmitir)
        {
            try
            {
                //Gerar Cabeçalho xml
                string xmlCabecalho = new CabecalhoBetha(TipoWebServiceBetha.RecepcaoRps).MensagemXml();

                //Método Envio Consulta
                ComunicarWebServiceEnvio(TipoProcessamento.Lote, xmlCabecalho, loteTransmitir);

                //Obter Xml Retorno do Envio do Lote
                return ObterRetornoServicoGerarNF(loteTransmitir);

            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format("Ocorreram problemas 'TransmitirEnvioNota' ao enviar o rps. \n Mensagem: {0}", ex.Message));
            }
        }
        #endregion Métodos Públicos
    }
}
