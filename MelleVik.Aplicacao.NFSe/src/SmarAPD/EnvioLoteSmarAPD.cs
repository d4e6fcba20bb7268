/*
 * Sends NFS-e requests to a SmarAPD SOAP web service and turns each XML reply into a
 * RetornoEnvioLoteNFSe. The two public Transmitir methods build a header and then pick a client by
 * the emitter's schema version. ABRASF 2.04 uses the Abrasf24 client, and other versions use
 * NfseWSService. The chosen send step stores the raw reply in _xmlRetornoServico, and the matching
 * Obter method parses that field next, so on one instance each send must come before its parse.
 * V204 replies are read by unqualified element names, and older replies are read in the ABRASF
 * namespace.
 */
using MelleVik.Aplicacao.NFSe.WebServiceSmarApdSertaozinho;
using MelleVik.Aplicacao.NFSe.WSSmarApdSertaozinho;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using System;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Net.Http;
using System.ServiceModel.Channels;
using System.Xml.Serialization;
using MelleVik.Aplicacao.NFSe.Interfaces;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.NFSe.SmarAPD
{
    /// <summary>
    /// Each instance is bound to one web service URL, one issuer certificate and one proxy setup,
    /// all given to the constructor.
    /// </summary>
    public class EnvioLoteSmarAPD : IEnvioLote
    {
        /// <summary>
        /// Raw reply of the last call. In the V204 path only GerarNFSe fills it; other
        /// processing types leave it null.
        /// </summary>
        private string _xmlRetornoServico;
        /// <summary>
        /// The issuer's client certificate, added to the client certificates of every request.
        /// </summary>
        private readonly X509Certificate2 _certificado;
        /// <summary>
        /// The server-side certificate read from disk at construction. It is null when loading
        /// failed, and in that case it is simply not added to requests.
        /// </summary>
        private readonly X509Certificate2 _certificadoSmarAPD;
        private readonly string _urlWebService;
        private readonly int _tipoAmbiente;
        /// <summary>
        /// Proxy settings. A null value or UsaProxy false means the clients connect without a
        /// proxy.
        /// </summary>
        private readonly ConfiguracaoProxy _configProxy;
        public EnvioLoteSmarAPD(int tipoAmbiente, string urlWebService,
            X509Certificate2 certificado, ConfiguracaoProxy configProxy)
        {
            _tipoAmbiente = tipoAmbiente;
            _urlWebService = urlWebService;
            _certificado = certificado;
            _configProxy = configProxy;
            // The certificate file is read once per instance. A missing or unreadable file does
            // not make the constructor fail; it leaves the field null.
            _certificadoSmarAPD = ObterCertificadoSmarAPD();
        }

        /// <summary>
        /// Reads the whole .cer file into a byte array and imports it into a new X509Certificate2.
        /// Any exception, such as the file being absent or the bytes not being a certificate, is
        /// swallowed and null is returned.
        /// </summary>
        private X509Certificate2 ObterCertificadoSmarAPD()
        {
            try
            {
                FileStream fs1 = new FileStream(@"e:\temp\server-public.cer", FileMode.Open, FileAccess.Read);
                int l=(int)fs1.Length;
                byte[] arCert = new byte[l];
                int j=fs1.Read(arCert,0,l);
                fs1.Close();
                X509Certificate2 certificadoSmarAPD = new X509Certificate2();
                certificadoSmarAPD.Import(arCert);
                return certificadoSmarAPD;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Sends a request through the older NfseWSService client. Only GerarNFSe actually calls
        /// the service. ConsultarSituacao and ConsultarLote send nothing and store outputXML of the
        /// empty output created below. Both send paths change process-wide ServicePointManager
        /// settings, so the callback and protocol affect every HTTP connection in the process.
        /// </summary>
        private void ComunicarWebServiceEnvio(TipoProcessamento tipoProcessamento, string xmlCabecalho, LoteNFSe lote)
        {
            try
            {
                //Valida o certificado SSL do servidor
                ServicePointManager.ServerCertificateValidationCallback +=
                    ((s, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None);

                //Define o tipo de autenticaçao usada pelo servidor (cliente)
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.SmarAPD);

                using (NfseWSService ws = new NfseWSService())
                {
                    ws.Url = _urlWebService;
                    // A proxy is built only when settings exist and UsaProxy is set.
                    if (_configProxy != null && _configProxy.UsaProxy)
                    {
                        var credential = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                        // With UsaPorta the proxy is the trimmed host plus PortaProxy. Otherwise
                        // only the host is given, and the true argument bypasses the proxy for
                        // local addresses.
                        IWebProxy proxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) :
                            new WebProxy(_configProxy.Endereco.Trim(), true);

                        if (_configProxy.RequerAutenticacao)
                        {
                            // Credentials are attached only when authentication is required and
                            // the user name is non-blank after trimming. For example, a user name
                            // of "  " leaves the proxy without credentials.
                            if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                proxy.Credentials = credential;
                        }
                        ws.Proxy = proxy;
                    }

                    //Define o certificado do cliente (o emitente da NotaFiscal NFS-e)
                    ws.ClientCertificates.Add(_certificado);
                    if (_certificadoSmarAPD != null)
                        ws.ClientCertificates.Add(_certificadoSmarAPD);

                    // The SOAP input carries the header XML and the lot XML generated earlier,
                    // held in lote.XmlLoteGerado.
                    input i = new input
                    {
                        nfseCabecMsg = xmlCabecalho,
                        nfseDadosMsg = lote.XmlLoteGerado,
                    };

                    // A default output lets the assignment after the switch run for types that
                    // make no call.
                    output o = new output();

                    // The timeout is in milliseconds: 240000 is 4 minutes.
                    ws.Timeout = 240000;

                    switch (tipoProcessamento)
                    {
                        case TipoProcessamento.ConsultarSituacao:
                            break;
                        case TipoProcessamento.ConsultarLote:
                            break;
                        case TipoProcessamento.GerarNFSe:
                            o = ws.GerarNfse(i);
                            break;
                    }

                    _xmlRetornoServico = o.outputXML;
                }
            }
            catch (Exception excecao)
            {
                // Any failure, whether from the network, SOAP or certificates, is turned into a
                // message by TratarExcecoes. It is rethrown as an ApplicationException, so callers
                // see a single exception type.
                var erro = TratarMensagensErro.TratarExcecoes(excecao);
                throw new ApplicationException(erro);
            }
        }

        /// <summary>
        /// The ABRASF 2.04 variant of the send step. Its gerarNfse call takes only the lot XML and
        /// returns the reply string directly. The proxy and certificate setup is the same as in the
        /// older path.
        /// </summary>
        private void ComunicarWebServiceEnvioV204(TipoProcessamento tipoProcessamento, string xmlCabecalho, LoteNFSe lote)
        {
            try
            {
                //Valida o certificado SSL do servidor
                ServicePointManager.ServerCertificateValidationCallback +=
                    ((s, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None);

                //Define o tipo de autenticaçao usada pelo servidor (cliente)
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.SmarAPD);

                using (Abrasf24 ws = new Abrasf24())
                {
                    ws.Url = _urlWebService;
                    if (_configProxy != null && _configProxy.UsaProxy)
                    {
                        var credential = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                        IWebProxy proxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) :
                            new WebProxy(_configProxy.Endereco.Trim(), true);

                        if (_configProxy.RequerAutenticacao)
                        {
                            if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                proxy.Credentials = credential;
                        }
                        ws.Proxy = proxy;
                    }

                    //Define o certificado do cliente (o emitente da NotaFiscal NFS-e)
                    ws.ClientCertificates.Add(_certificado);
                    if (_certificadoSmarAPD != null)
                        ws.ClientCertificates.Add(_certificadoSmarAPD);

                    // Clearing the field first means a call that makes no request cannot leave a
                    // reply from an earlier call to be parsed again.
                    _xmlRetornoServico = null;
                    switch (tipoProcessamento)
                    {
                        case TipoProcessamento.ConsultarSituacao:
                            break;
                        case TipoProcessamento.ConsultarLote:
                            break;
                        case TipoProcessamento.GerarNFSe:
                            _xmlRetornoServico = ws.gerarNfse(lote.XmlLoteGerado);
                            break;
                        case TipoProcessamento.ConsultarNfsePorRps:
                            break;
                    }
                }
                // In debug mode the reply is written under a fixed file name, after the client has
                // been disposed. If no call was made, null is passed as the content.
                if (ConfiguracaoHost.FlagDebug)
                {
                    var nomeArquivoXml = "RetornoGerarNFSeSmarApd.XML";
                    ConfiguracaoHost.SalvarXmlFuncaoDebug(nomeArquivoXml, _xmlRetornoServico);
                }
            }
            catch (Exception excecao)
            {
                var erro = TratarMensagensErro.TratarExcecoes(excecao);
                throw new ApplicationException(erro);
            }
        }

        /// <summary>
        /// Parses a lot-submission reply in the ABRASF namespace. XDocument.Parse throws on a null
        /// or malformed reply. Each MensagemRetorno adds "Código: x - Descrição: y - Correção: z  "
        /// to MensagemRetorno. Erro depends only on Protocolo: a reply with messages but no
        /// Protocolo gives Erro true, and a reply with a Protocolo gives Erro false even when
        /// messages are present.
        /// </summary>
        public RetornoEnvioLoteNFSe ObterRetornoServicoLote()
        {
            var doc = XDocument.Parse(_xmlRetornoServico);
            var root = doc.Root;
            if (root == null)
            {
                throw new ApplicationException("Ocorreram problemas ao ler o retorno do envio de lotes: " + _xmlRetornoServico);
            }
            RetornoEnvioLoteNFSe retorno = new RetornoEnvioLoteNFSe();

            var eListaMensagemRetorno = root.Element(XName.Get("ListaMensagemRetorno", "http://www.abrasf.org.br/nfse.xsd"));
            if (eListaMensagemRetorno != null)
            {
                var listaMensagens = eListaMensagemRetorno.Elements(XName.Get("MensagemRetorno", "http://www.abrasf.org.br/nfse.xsd"));
                if(listaMensagens != null)
                {
                    foreach (var eMensagemRetorno in listaMensagens)
                    {
                        // Missing Codigo, Mensagem or Correcao children become empty text through
                        // ?.Value rather than throwing.
                        retorno.MensagemRetorno += string.Format("Código: {0} - ", eMensagemRetorno.Element(XName.Get("Codigo", "http://www.abrasf.org.br/nfse.xsd"))?.Value);
                        retorno.MensagemRetorno += string.Format("Descrição: {0} - ", eMensagemRetorno.Element(XName.Get("Mensagem", "http://www.abrasf.org.br/nfse.xsd"))?.Value);
                        retorno.MensagemRetorno += string.Format("Correção: {0}  ", eMensagemRetorno.Element(XName.Get("Correcao", "http://www.abrasf.org.br/nfse.xsd"))?.Value);
                    }
                }
            }

            // Protocolo is looked up only as a direct child of the root element.
            var protocolo = root.Element(XName.Get("Protocolo", "http://www.abrasf.org.br/nfse.xsd"));
            if (protocolo!= null)
            {
                retorno.Protocolo = root.Element(XName.Get("Protocolo", "http://www.abrasf.org.br/nfse.xsd")).Value;
            }

            if (string.IsNullOrEmpty(retorno.Protocolo))
                retorno.Erro = true;
            return retorno;
        }

        /// <summary>
        /// Same logic as ObterRetornoServicoLote, but it matches elements without a namespace.
        /// Messages are joined as "Código: x Descrição: y Correção: z" with no separator between
        /// consecutive messages.
        /// </summary>
        public RetornoEnvioLoteNFSe ObterRetornoServicoLoteV204()
        {
            var doc = XDocument.Parse(_xmlRetornoServico);
            var root = doc.Root;
            if (root == null)
                throw new ApplicationException("Ocorreram problemas ao ler o retorno do envio de lotes: " + _xmlRetornoServico);

            RetornoEnvioLoteNFSe retorno = new RetornoEnvioLoteNFSe();

            var eListaMensagemRetorno = root.Element(XName.Get("ListaMensagemRetorno"));
            if (eListaMensagemRetorno != null)
            {
                var listaMensagens = eListaMensagemRetorno.Elements(XName.Get("MensagemRetorno"));
                if (listaMensagens != null)
                {
                    foreach (var eMensagemRetorno in listaMensagens)
                    {
                        retorno.MensagemRetorno += "Código: " + eMensagemRetorno.Element(XName.Get("Codigo"))?.Value + " ";
                        retorno.MensagemRetorno += "Descrição: " + eMensagemRetorno.Element(XName.Get("Mensagem"))?.Value + " ";
                        retorno.MensagemRetorno += "Correção: " + eMensagemRetorno.Element(XName.Get("Correcao"))?.Value;
                    }
                }
            }

            // A missing element gives null through ?.Value, and an empty one gives "". In both
            // cases Protocolo stays unset and Erro becomes true.
            var protocolo = root.Element(XName.Get("Protocolo"))?.Value;
            if (!string.IsNullOrEmpty(protocolo))
                retorno.Protocolo = protocolo;

            if (string.IsNullOrEmpty(retorno.Protocolo))
                retorno.Erro = true;
            return retorno;
        }

        /// <summary>
        /// Parses a generate-note reply in the ABRASF namespace. Everything runs inside the try, so
        /// a parse failure, a missing CompNfse, Nfse, InfNfse or Numero, an empty lot or a
        /// non-numeric note number does not throw. Instead it returns Erro true with the raw reply
        /// as the message.
        /// </summary>
        public RetornoEnvioLoteNFSe ObterRetornoServicoGerarNF(LoteNFSe loteEnviado)
        {
            try
            {
                var doc = XDocument.Parse(_xmlRetornoServico);
                var root = doc.Root;
                if (root == null)
                {
                    throw new ApplicationException("Ocorreram problemas ao ler o retorno do envio de nota : " + _xmlRetornoServico);
                }
                RetornoEnvioLoteNFSe retorno = new RetornoEnvioLoteNFSe
                {
                    Erro = false,
                    RetNotaXMLAutorizado = string.Empty

                };

                var eListaMensagemRetorno = root.Element(XName.Get("ListaMensagemRetorno", "http://www.abrasf.org.br/nfse.xsd"));
                if (eListaMensagemRetorno != null)
                {
                    var listaMensagens = eListaMensagemRetorno.Elements(XName.Get("MensagemRetorno", "http://www.abrasf.org.br/nfse.xsd"));
                    if (listaMensagens != null)
                    {
                        // Just having a ListaMensagemRetorno element marks the result as an error,
                        // even if it holds no MensagemRetorno children.
                        retorno.Erro = true;
                        foreach (var eMensagemRetorno in listaMensagens)
                        {
                            var eCodigo = eMensagemRetorno.Element(XName.Get("Codigo", "http://www.abrasf.org.br/nfse.xsd"));
                            var eMensagem = eMensagemRetorno.Element(XName.Get("Mensagem", "http://www.abrasf.org.br/nfse.xsd"));
                            var eCorrecao = eMensagemRetorno.Element(XName.Get("Correcao", "http://www.abrasf.org.br/nfse.xsd"));
                            retorno.MensagemRetorno += string.Format("Código: {0} - ", eCodigo?.Value);
                            retorno.MensagemRetorno += string.Format("Descrição: {0} - ", eMensagem?.Value);
                            retorno.MensagemRetorno += string.Format("Correção: {0}  ", eCorrecao?.Value);
                        }
                    }
                }

                var eListaNfse = root.Element(XName.Get("ListaNfse", "http://www.abrasf.org.br/nfse.xsd"));
                if (eListaNfse != null)
                {
                    // A ListaNfse in the reply overrides the error flag. The note counts as
                    // authorized, and any messages gathered above remain in MensagemRetorno.
                    retorno.Erro = false;
                    var eCompNfse = eListaNfse.Element(XName.Get("CompNfse", "http://www.abrasf.org.br/nfse.xsd"));
                    // These lookups assume each level exists. A missing one throws
                    // NullReferenceException, which the catch below turns into an error result.
                    var eNfse = eCompNfse.Element(XName.Get("Nfse", "http://www.abrasf.org.br/nfse.xsd"));
                    var eInfNfse = eNfse.Element(XName.Get("InfNfse", "http://www.abrasf.org.br/nfse.xsd"));
                    var numeroNota = eInfNfse.Element(XName.Get("Numero", "http://www.abrasf.org.br/nfse.xsd")).Value;
                    var eCodigoVerificacao = eInfNfse.Element(XName.Get("CodigoVerificacao", "http://www.abrasf.org.br/nfse.xsd"));
                    if (eCodigoVerificacao != null)
                    {
                        // The verification code becomes Protocolo. Without it, Protocolo stays
                        // null and the note's code and protocol fields are set to null.
                        retorno.Protocolo = eInfNfse.Element(XName.Get("CodigoVerificacao", "http://www.abrasf.org.br/nfse.xsd")).Value;

                    }

                    // Only the first note of the lot is updated. First throws on an empty list,
                    // and that exception is also caught below.
                    var notaFiscalServico = loteEnviado.ListaDeNotasFiscaisServico.First();
                    // The Numero text is converted to an int, so "123" becomes 123. Text such as
                    // "12A" throws FormatException.
                    notaFiscalServico.NumeroNota = Convert.ToInt32(numeroNota);
                    notaFiscalServico.StatusNota = StatusNota.Autorizada;
                    notaFiscalServico.CodVerificacao = retorno.Protocolo;
                    notaFiscalServico.NumeroProtocolo = retorno.Protocolo;
                    // ToString serializes the whole Nfse element, including InfNfse and any
                    // signature it contains.
                    notaFiscalServico.NotaXmlAutorizado = eNfse.ToString();
                    notaFiscalServico.RetNotaXmlAutorizado = notaFiscalServico.NotaXmlAutorizado;
                    retorno.RetNotaXMLAutorizado = notaFiscalServico.NotaXmlAutorizado;
                }
                return retorno;
            }
            catch
            {
                // The raw reply is returned as the message, so callers can see what the service
                // sent back.
                RetornoEnvioLoteNFSe retornoErro = new RetornoEnvioLoteNFSe
                {
                    Erro = true,
                    RetNotaXMLAutorizado = string.Empty,
                    MensagemRetorno = _xmlRetornoServico
                };
                return retornoErro;
            }

        }

        /// <summary>
        /// V204 counterpart of ObterRetornoServicoGerarNF, using unqualified names. It has no try,
        /// so parse errors, missing elements and bad numbers propagate to TransmitirGerarNota,
        /// which wraps them. RetNotaXMLAutorizado stays empty here even on success; the XML is only
        /// written to the note.
        /// </summary>
        public RetornoEnvioLoteNFSe ObterRetornoServicoGerarNFV204(LoteNFSe loteEnviado)
        {
            var doc = XDocument.Parse(_xmlRetornoServico);
            var root = doc.Root;
            if (root == null) 
                throw new ApplicationException("Ocorreram problemas ao ler o retorno do envio de nota : " + _xmlRetornoServico);

            RetornoEnvioLoteNFSe retorno = new RetornoEnvioLoteNFSe
            {
                Erro = false,
                RetNotaXMLAutorizado = string.Empty

            };

            var eListaMensagemRetorno = root.Element(XName.Get("ListaMensagemRetorno"));
            if (eListaMensagemRetorno != null)
            {
                var listaMensagens = eListaMensagemRetorno.Elements(XName.Get("MensagemRetorno"));
                if (listaMensagens != null)
                {
                    // As in the older path, an empty ListaMensagemRetorno is enough to set Erro.
                    retorno.Erro = true;
                    foreach (var eMensagemRetorno in listaMensagens)
                    {
                        var eCodigo = eMensagemRetorno.Element(XName.Get("Codigo"));
                        var eMensagem = eMensagemRetorno.Element(XName.Get("Mensagem"));
                        var eCorrecao = eMensagemRetorno.Element(XName.Get("Correcao"));
                        retorno.MensagemRetorno += "Código: " + eCodigo?.Value + " ";
                        retorno.MensagemRetorno += "Descrição: " + eMensagem?.Value + " ";
                        retorno.MensagemRetorno += "Correção: " + eCorrecao?.Value;
                    }
                }
            }

            var eListaNfse = root.Element(XName.Get("ListaNfse"));
            if (eListaNfse != null)
            {
                retorno.Erro = false;
                var eCompNfse = eListaNfse.Element(XName.Get("CompNfse"));
                var eNfse = eCompNfse.Element(XName.Get("Nfse"));
                var eInfNfse = eNfse.Element(XName.Get("InfNfse"));
                var numeroNota = eInfNfse.Element(XName.Get("Numero")).Value;
                // A missing CodigoVerificacao gives null, which is then copied to Protocolo,
                // CodVerificacao and NumeroProtocolo.
                var eCodigoVerificacao = eInfNfse.Element(XName.Get("CodigoVerificacao"))?.Value;
                var notaFiscalServico = loteEnviado.ListaDeNotasFiscaisServico.First();
                retorno.Protocolo = eCodigoVerificacao;
                notaFiscalServico.NumeroNota = Convert.ToInt32(numeroNota);
                notaFiscalServico.StatusNota = StatusNota.Autorizada;
                notaFiscalServico.CodVerificacao = eCodigoVerificacao;
                notaFiscalServico.NumeroProtocolo = eCodigoVerificacao;
                notaFiscalServico.NotaXmlAutorizado = eNfse.ToString();
                notaFiscalServico.RetNotaXmlAutorizado = notaFiscalServico.NotaXmlAutorizado;
            }
            return retorno;
        }


        /// <summary>
        /// Builds an EnviarLoteRps header, sends it on the path matching the emitter's schema
        /// version, and parses the lot reply. Only GerarNFSe makes a call. With any other
        /// tipoProcessamento the V204 reply stays null, parsing throws, and the caller gets the
        /// wrapped exception.
        /// </summary>
        public RetornoEnvioLoteNFSe TransmitirEnviarLote(TipoProcessamento tipoProcessamento, LoteNFSe lote)
        {
            try
            {
                var xmlCabecalho = new CabecalhoSmarAPD(TipoWebServiceSmarAPD.EnviarLoteRps).MensagemXml();

                if (lote.Emitente.VersaoNfse == VersaoSchemaNfse.ABRASF_V204)
                {
                    ComunicarWebServiceEnvioV204(tipoProcessamento, xmlCabecalho, lote);
                    return ObterRetornoServicoLoteV204();
                }
                else
                {
                    ComunicarWebServiceEnvio(tipoProcessamento, xmlCabecalho, lote);
                    return ObterRetornoServicoLote();
                }
 
            }
            catch (Exception excecao)
            {
                // Only the inner Message is kept in the new text, and the inner exception is not
                // attached.
                throw new ApplicationException("Ocorreram problemas 'TransmitirEnvioNota' ao enviar o rps.\nMensagem: " + excecao.Message);
            }
        }

        /// <summary>
        /// Always sends GerarNFSe, with a GerarNFSe header. The reply is parsed into the lot's
        /// first note, which is updated in place when the service returns a ListaNfse.
        /// </summary>
        public RetornoEnvioLoteNFSe TransmitirGerarNota(LoteNFSe lote)
        {
            try
            {
                var xmlCabecalho = new CabecalhoSmarAPD(TipoWebServiceSmarAPD.GerarNFSe).MensagemXml();

                if (lote.Emitente.VersaoNfse == VersaoSchemaNfse.ABRASF_V204)
                {
                    ComunicarWebServiceEnvioV204(TipoProcessamento.GerarNFSe, xmlCabecalho, lote);
                    return ObterRetornoServicoGerarNFV204(lote);
                }
                else
                {
                    ComunicarWebServiceEnvio(TipoProcessamento.GerarNFSe, xmlCabecalho, lote);
                    return ObterRetornoServicoGerarNF(lote);
                }
            }
            catch (Exception excecao)
            {
                throw new ApplicationException("Ocorreram problemas 'TransmitirGerarNota' ao enviar o rps.\nMensagem: " + excecao.Message);
            }
        }
    }

}
