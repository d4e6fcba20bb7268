/*
 * Sends NFSe RPS batches or single RPS documents to the GovDigital SOAP service and reads the
 * replies into RetornoEnvioLoteNFSe. TransmitirEnviarLote and TransmitirGerarNota each build a
 * RecepcaoRps header and call ComunicarWebServiceEnvio. That method picks the homologation or
 * production client, sets process-wide TLS settings, applies proxy and certificate, and stores the
 * raw reply in _xmlRetornoServico. The matching Obter method then parses that field, so it must
 * only be called after a successful send. A batch reply is judged by its Protocolo. A GerarNfse
 * reply is judged by its ListaNfse and also writes the issued note back into the first note of the
 * batch.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using MelleVik.Aplicacao.NFSe.GovDigital.homologacao;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.Schema;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;

namespace MelleVik.Aplicacao.NFSe.GovDigital
{
    /// <summary>
    /// Each instance keeps only the latest reply, so sequential sends on one instance overwrite the
    /// previous result.
    /// </summary>
    public class EnvioLoteGovDigital : IEnvioLote
    {
        /// <summary>
        /// Raw SOAP reply from the most recent send; null until ComunicarWebServiceEnvio completes.
        /// </summary>
        private string _xmlRetornoServico;
        private readonly X509Certificate2 _certificado;
        private readonly string _urlWebService;
        private readonly int _tipoAmbiente;
        private readonly ConfiguracaoProxy _configProxy;

        public EnvioLoteGovDigital(int tipoAmbiente, string urlWebService, X509Certificate2 certificado, ConfiguracaoProxy configProxy)
        {
            _tipoAmbiente = tipoAmbiente;
            _certificado = certificado;
            _urlWebService = urlWebService;
            _configProxy = configProxy;
        }

        /// <summary>
        /// Runs one of three operations with the same header and lote.XmlLoteGerado as body; any
        /// failure, including an unknown processing type, becomes an ApplicationException built by
        /// TratarMensagensErro.
        /// </summary>
        private void ComunicarWebServiceEnvio(TipoProcessamento tipoProcessamento, string xmlCabecalho, LoteNFSe lote)
        {
            try
            {
                // All three ServicePointManager settings are global to the process and stay in
                // effect after this call for every other HTTP client.
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.GovDigital);
                // Replaces any previously registered validation callback with
                // CertificateValidation.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CertificateValidation);
                // Disables the 100-Continue handshake, so the request body is sent without waiting
                // for the server's interim response.
                ServicePointManager.Expect100Continue = false;
                
                // Only Homologacao chooses the homologation client; every other environment value
                // uses production.
                if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
                {
                    // This unqualified type resolves through the homologacao using directive,
                    // while the production branch names its namespace in full.
                    using (var service = new NfseServiceImplPrataService())
                    {
                        service.Url = _urlWebService;

                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var credencial = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            IWebProxy proxy = _configProxy.UsaPorta ?
                                new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) :
                                new WebProxy(_configProxy.Endereco.Trim(), true);
                            // Credentials are set only when authentication is required and the
                            // user name has non-blank text.
                            if (_configProxy.RequerAutenticacao)
                            {
                                if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = credencial;
                            }
                            service.Proxy = proxy;
                        }
                        
                        service.ClientCertificates.Add(_certificado);

                        // Sincrono and Assincrono both submit a batch, while GerarNfse submits a
                        // single RPS; the reply format differs, which is why two different Obter
                        // methods exist.
                        switch (tipoProcessamento)
                        {
                            case TipoProcessamento.Sincrono:
                                _xmlRetornoServico = service.RecepcionarLoteRpsSincrono(xmlCabecalho, lote.XmlLoteGerado);
                                break;
                            case TipoProcessamento.Assincrono:
                                _xmlRetornoServico = service.RecepcionarLoteRps(xmlCabecalho, lote.XmlLoteGerado);
                                break;
                            case TipoProcessamento.GerarNfse:
                                _xmlRetornoServico = service.GerarNfse(xmlCabecalho, lote.XmlLoteGerado);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException("tipoProcessamento");
                        }
                    }
                }
                else //Producao
                {
                    using (var service = new MelleVik.Aplicacao.NFSe.GovDigital.producao.NfseServiceImplPrataService())
                    {
                        service.Url = _urlWebService;

                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var credencial = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            IWebProxy proxy = _configProxy.UsaPorta ?
                                new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) :
                                new WebProxy(_configProxy.Endereco.Trim(), true);
                            if (_configProxy.RequerAutenticacao)
                            {
                                if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = credencial;
                            }
                            service.Proxy = proxy;
                        }

                        service.ClientCertificates.Add(_certificado);

                        switch (tipoProcessamento)
                        {
                            case TipoProcessamento.Sincrono:
                                _xmlRetornoServico = service.RecepcionarLoteRpsSincrono(xmlCabecalho, lote.XmlLoteGerado);
                                break;
                            case TipoProcessamento.Assincrono:
                                _xmlRetornoServico = service.RecepcionarLoteRps(xmlCabecalho, lote.XmlLoteGerado);
                                break;
                            case TipoProcessamento.GerarNfse:
                                _xmlRetornoServico = service.GerarNfse(xmlCabecalho, lote.XmlLoteGerado);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException("tipoProcessamento");
                        }
                    }
                    
                }
                
            }
            catch (Exception ex)
            {
                var texto = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(texto);
            }
        }
        
        /// <summary>
        /// Accepts a server certificate only when the TLS stack reported no policy errors, so a
        /// name mismatch or an untrusted chain rejects the connection.
        /// </summary>
        public static bool CertificateValidation(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErros)
        {
            return sslPolicyErros == SslPolicyErrors.None;
        }
        
        /// <summary>
        /// Builds the batch result from _xmlRetornoServico. The messages are concatenated and the
        /// Protocolo text is copied, and Erro is set only when no protocol text was found, so a
        /// reply carrying both messages and a protocol counts as success.
        /// </summary>
        public RetornoEnvioLoteNFSe ObterRetornoServicoLote()
        {
            var xdoc = XDocument.Parse(_xmlRetornoServico);
            var xNFse = xdoc.Root;
            if (xNFse == null)
            {
                throw new ApplicationException("Ocorreram problemas ao ler o retorno do envio de lotes: " + _xmlRetornoServico);
            }

            var retorno = new RetornoEnvioLoteNFSe();

            var eListaMsg = xNFse.Element(XName.Get("ListaMensagemRetorno", "http://www.abrasf.org.br/nfse.xsd"));
            if (eListaMsg != null)
            {
                var eMensagens = eListaMsg.Elements(XName.Get("MensagemRetorno", "http://www.abrasf.org.br/nfse.xsd"));
                if (eMensagens != null)
                {
                    // For two messages (E1, "A", "B") and (E2, "C", "D") the text becomes "Código:
                    // E1 - Descrição: A - Correção: B  Código: E2 - Descrição: C - Correção: D  ".
                    foreach (var mensagem in eMensagens)
                    {
                        // Codigo, Mensagem and Correcao are read with .Value directly, so each
                        // message must contain all three or a NullReferenceException ends the
                        // parse.
                        var codigo = mensagem.Element(XName.Get("Codigo", "http://www.abrasf.org.br/nfse.xsd")).Value;
                        var oMensagem = mensagem.Element(XName.Get("Mensagem", "http://www.abrasf.org.br/nfse.xsd")).Value;
                        var correcao = mensagem.Element(XName.Get("Correcao", "http://www.abrasf.org.br/nfse.xsd")).Value;

                        retorno.MensagemRetorno = retorno.MensagemRetorno + "Código: " + codigo + " - ";
                        retorno.MensagemRetorno = retorno.MensagemRetorno + "Descrição: " + oMensagem + " - ";
                        retorno.MensagemRetorno = retorno.MensagemRetorno + "Correção: " + correcao + "  ";
                    }
                }
            }

            var eLote = xNFse.Element(XName.Get("Protocolo", "http://www.abrasf.org.br/nfse.xsd"));
            if (eLote != null)
            {
                retorno.Protocolo = xNFse.Element(XName.Get("Protocolo", "http://www.abrasf.org.br/nfse.xsd")).Value;
            }

            // Covers both a missing Protocolo element and an empty one.
            if (string.IsNullOrEmpty(retorno.Protocolo))
                retorno.Erro = true;

            return retorno;
        }

        /// <summary>
        /// Parses a GerarNfse reply. Erro starts false and becomes true when ListaMensagemRetorno
        /// exists, but a ListaNfse in the same reply resets it to false, so an issued note wins
        /// over messages.
        /// </summary>
        public RetornoEnvioLoteNFSe ObterRetornoServicoGerarNF(LoteNFSe loteEnviado)
        {
            var xdoc = XDocument.Parse(_xmlRetornoServico);
            var xRetorno = xdoc.Root;
            if (xRetorno == null)
            {
                throw new ApplicationException("Ocorreram problemas ao ler o retorno do envio de nota : " + _xmlRetornoServico);
            }
            var retorno = new RetornoEnvioLoteNFSe() { Erro = false };

            var eListaErro = xRetorno.Element(XName.Get("ListaMensagemRetorno", "http://www.abrasf.org.br/nfse.xsd"));
            if (eListaErro != null)
            {
                var eMensagens = eListaErro.Elements(XName.Get("MensagemRetorno", "http://www.abrasf.org.br/nfse.xsd"));
                if (eMensagens != null)
                {
                    // Elements never returns null, so Erro becomes true whenever
                    // ListaMensagemRetorno is present, even if it holds no MensagemRetorno.
                    retorno.Erro = true;

                    foreach (var mensagem in eMensagens)
                    {
                        var codigo = mensagem.Element(XName.Get("Codigo", "http://www.abrasf.org.br/nfse.xsd")).Value;
                        var oMensagem = mensagem.Element(XName.Get("Mensagem", "http://www.abrasf.org.br/nfse.xsd")).Value;
                        var correcao = mensagem.Element(XName.Get("Correcao", "http://www.abrasf.org.br/nfse.xsd")).Value;

                        retorno.MensagemRetorno = retorno.MensagemRetorno + "Código: " + codigo + " - ";
                        retorno.MensagemRetorno = retorno.MensagemRetorno + "Descrição: " + oMensagem + " - ";
                        retorno.MensagemRetorno = retorno.MensagemRetorno + "Correção: " + correcao + "  ";
                    }
                }
            }

            var eListaNfse = xRetorno.Element(XName.Get("ListaNfse", "http://www.abrasf.org.br/nfse.xsd"));
            if (eListaNfse != null)
            {
                retorno.Erro = false;
                // Only the first CompNfse is read; the full path down to Rps/IdentificacaoRps must
                // exist or the navigation throws.
                var eCompleNfse = eListaNfse.Element(XName.Get("CompNfse", "http://www.abrasf.org.br/nfse.xsd"));
                var eNfse = eCompleNfse.Element(XName.Get("Nfse", "http://www.abrasf.org.br/nfse.xsd"));
                var eInfNfse = eNfse.Element(XName.Get("InfNfse", "http://www.abrasf.org.br/nfse.xsd"));

                var xNumeroNaota = eInfNfse.Element(XName.Get("Numero", "http://www.abrasf.org.br/nfse.xsd")).Value;
                var eDeclaracaoServico = eInfNfse.Element(XName.Get("DeclaracaoPrestacaoServico", "http://www.abrasf.org.br/nfse.xsd"));
                var eInfDeclaracaoServico = eDeclaracaoServico.Element(XName.Get("InfDeclaracaoPrestacaoServico", "http://www.abrasf.org.br/nfse.xsd"));
                var eRps = eInfDeclaracaoServico.Element(XName.Get("Rps", "http://www.abrasf.org.br/nfse.xsd"));
                var eIdentRps = eRps.Element(XName.Get("IdentificacaoRps", "http://www.abrasf.org.br/nfse.xsd"));
                var xNumeroRps = eIdentRps.Element(XName.Get("Numero", "http://www.abrasf.org.br/nfse.xsd")).Value;

                // The reply is applied to the first note of the sent batch only, and the batch
                // must contain at least one note or First throws.
                var notaFiscal = loteEnviado.ListaDeNotasFiscaisServico.First();
                // NumeroNota receives the RPS number from the reply, and Convert.ToInt32 throws if
                // that text is not an integer.
                notaFiscal.NumeroNota = Convert.ToInt32(xNumeroRps);
                notaFiscal.NotaXmlAutorizado = eNfse.ToString();
                notaFiscal.RetNotaXmlAutorizado = eNfse.ToString();
                // The issued NFSe number is returned in Protocolo, while the note keeps the RPS
                // number.
                retorno.Protocolo = xNumeroNaota;
            }

            return retorno;
        }

        /// <summary>
        /// Always sends with a RecepcaoRps header and always parses the reply as a batch reply,
        /// whatever processing type is passed.
        /// </summary>
        public RetornoEnvioLoteNFSe TransmitirEnviarLote(TipoProcessamento tipoProcessamento, LoteNFSe loteTransmitir)
        {
            try
            {
                var xmlCabecalho = new CabecalhoGovDigital(TipoWebServiceGovDigital.RecepcaoRps).MensagemXml();
                ComunicarWebServiceEnvio(tipoProcessamento, xmlCabecalho, loteTransmitir);
                return ObterRetornoServicoLote();
            }
            catch (Exception ex)
            {
                // Errors already wrapped by ComunicarWebServiceEnvio are wrapped again, so the
                // final message carries both prefixes.
                throw new ApplicationException("Ocorreram problemas 'TransmitirEnvioNota' ao enviar o rps. \n Mensagem: " + ex.Message);
            }
        }

        /// <summary>
        /// Sends lote.XmlLoteGerado as a GerarNfse request; the batch XML must already be signed,
        /// as the debug file name indicates.
        /// </summary>
        public RetornoEnvioLoteNFSe TransmitirGerarNota(LoteNFSe loteTransmitir)
        {
            try
            {
                // When debugging is on, the sent XML and the raw reply are saved before parsing,
                // so both exist even if parsing later fails.
                if (ConfiguracaoHost.FlagDebug)
                    ConfiguracaoHost.SalvarXmlFuncaoDebug("GerarNFseEnvioGovDigitalAssinado.xml", loteTransmitir.XmlLoteGerado);

                var xmlCabecalho = new CabecalhoGovDigital(TipoWebServiceGovDigital.RecepcaoRps).MensagemXml();
                ComunicarWebServiceEnvio(TipoProcessamento.GerarNfse, xmlCabecalho, loteTransmitir);

                if (ConfiguracaoHost.FlagDebug)
                    ConfiguracaoHost.SalvarXmlFuncaoDebug("XmlRetornoGerarNFseGovDigital.xml", _xmlRetornoServico);

                // Mutates loteTransmitir's first note on success, so callers see the note number
                // and authorized XML through the same object.
                return ObterRetornoServicoGerarNF(loteTransmitir);
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Ocorreram problemas 'TransmitirEnvioNota' ao enviar o rps. \n Mensagem: " + ex.Message);
            }
        }
    }
}
