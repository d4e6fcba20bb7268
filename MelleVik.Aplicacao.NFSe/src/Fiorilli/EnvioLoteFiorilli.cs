/*
 * Sends a lot of service invoices (NFS-e), as XML, to a web service through the IssWebWS client in
 * one of three modes: asynchronous lot, synchronous lot, or single-note generation. It then turns
 * the service reply into a RetornoEnvioLoteNFSe. SetXmlAdicional must be called first, because
 * every request sends UsuarioWebService and SenhaWebService. A transmit method deserializes the
 * lot's generated XML into the request type for the mode and sets up the URL, an optional proxy
 * and the client certificate. It stores the reply in a field, and a reader then builds messages
 * and a protocol from that field. Every failure reaches the caller as an ApplicationException
 * carrying a text message.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;

namespace MelleVik.Aplicacao.NFSe.Fiorilli
{
    /// <summary>
    /// Keeps the last reply in instance fields, so the send step and its reader run in sequence on
    /// the same instance within one transmit call.
    /// </summary>
    public class EnvioLoteFiorilli : IEnvioLote, IConfiguracaoAdicional
    {
        #region Propriedade(s)

        private readonly X509Certificate2 _certificado;
        private readonly string _urlWebService;
        private readonly int _tipoAmbiente;
        private readonly ConfiguracaoProxy _configProxy;
        private readonly EnumTipoSistema _tipoSistema;
        /// <summary>
        /// Set only by SetXmlAdicional and sent as plain arguments with every web-service call;
        /// null until SetXmlAdicional succeeds.
        /// </summary>
        public string UsuarioWebService { get; private set; }
        public string SenhaWebService { get; private set; }

        /// <summary>
        /// Each reply field is filled only by its own branch in ComunicarWebServiceEnvio, except that
        /// TransmitirEnviarLote copies a Sincrono reply into retServico for the lot reader. The
        /// Obter*Retorno* readers must run after that call.
        /// </summary>
        private EnviarLoteRpsResposta retServico;
        private EnviarLoteRpsSincronoResposta retServicoSincrono;
        private GerarNfseResposta retGerarNfse;
        /// <summary>
        /// Default namespace given to every XmlSerializer here, both to read the request XML and to
        /// write the GerarNfse reply.
        /// </summary>
        private const string xmlns = @"http://www.abrasf.org.br/nfse.xsd";
        private const string nsw3 = @"http://www.w3.org/2000/09/xmldsig#";
        private string xmlRetorno;

        #endregion

        /// <summary>
        /// Only stores the values; no client is created until a transmit method runs.
        /// </summary>
        public EnvioLoteFiorilli(int tipoAmbiente, string urlWebService, X509Certificate2 certificado, ConfiguracaoProxy configProxy, EnumTipoSistema tipoSistema)
        {
            this._tipoAmbiente = tipoAmbiente;
            this._certificado = certificado;
            this._urlWebService = urlWebService;
            this._configProxy = configProxy;
            this._tipoSistema = tipoSistema;
        }

        #region Métodos

        /// <summary>
        /// Creates and disposes a new client on each call. A WebException keeps only its message,
        /// and any other exception is turned into text by TratarMensagensErro.TratarExcecoes before
        /// both are rethrown as ApplicationException.
        /// </summary>
        private void ComunicarWebServiceEnvio(TipoProcessamento tipoProcessamento, LoteNFSe lote)
        {
            try
            {
                using(var ws = new IssWebWS())
                {
                    #region Configurações do WS

                    ws.Url = _urlWebService;
                    
                    // The proxy is used only when a configuration exists and UsaProxy is set;
                    // otherwise the client keeps its default proxy behaviour.
                    if (_configProxy != null && _configProxy.UsaProxy)
                    {
                        var cr = new System.Net.NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                        // With UsaPorta, the trimmed address and PortaProxy are used. Otherwise
                        // the second WebProxy argument (true) bypasses the proxy for local
                        // addresses.
                        var proxy = _configProxy.UsaPorta ? new System.Net.WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new System.Net.WebProxy(_configProxy.Endereco.Trim(), true);
                        if (_configProxy.RequerAutenticacao)
                        {
                            // Credentials are attached only when authentication is required and
                            // the user name has non-whitespace text. The password is not checked
                            // and may be empty.
                            if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                proxy.Credentials = cr;
                        }
                        ws.Proxy = proxy;
                    }

                    // The certificate is offered for TLS client authentication on the HTTPS
                    // connection.
                    ws.ClientCertificates.Add(_certificado);

                    #endregion

                    // The mode chooses both the request type that the lot XML is read into and the
                    // reply field that is filled; the other two reply fields keep their earlier
                    // values.
                    switch (tipoProcessamento)
                    {
                        case TipoProcessamento.Sincrono:
                            var envioXmlSincrono = this.ObterRpsEnvioSincrono(lote.XmlLoteGerado);
                            retServicoSincrono = ws.recepcionarLoteRpsSincrono(envioXmlSincrono, this.UsuarioWebService, this.SenhaWebService);
                            break;
                        case TipoProcessamento.Assincrono:
                            var envioXml = this.ObterRpsEnvio(lote.XmlLoteGerado);
                            retServico = ws.recepcionarLoteRps(envioXml, this.UsuarioWebService, this.SenhaWebService);
                            break;
                        case TipoProcessamento.SjpGerarNota:
                            var envioXmlGerarNf = this.ObterGerarNFSeEnvio(lote.XmlLoteGerado);
                            retGerarNfse = ws.gerarNfse(envioXmlGerarNf,this.UsuarioWebService,this.SenhaWebService);
                            break;
                        // An unknown mode falls into the generic catch below and leaves as an
                        // ApplicationException.
                        default:
                            throw new ArgumentOutOfRangeException("tipoProcessamento");
                    }
                }
            }
            catch (System.Net.WebException wex)
            {
                string msgErro = wex.Message;
                throw new ApplicationException(msgErro);
            }
            catch (Exception ex)
            {
                var excecao = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(excecao);
            }
        }
        
        /// <summary>
        /// SjpGerarNota returns the generation reader's result. The other two modes share
        /// ObterRetornoServicoLote. Errors already wrapped by ComunicarWebServiceEnvio are wrapped
        /// again, so the final message is this method's prefix followed by the inner message text.
        /// </summary>
        public RetornoEnvioLoteNFSe TransmitirEnviarLote(TipoProcessamento tipoProcessamento, LoteNFSe lote)
        {
            try
            {
                this.ComunicarWebServiceEnvio(tipoProcessamento, lote);

                if (tipoProcessamento == TipoProcessamento.SjpGerarNota)
                    return ObterRetornoServicoGerarNF(lote);
                // Copies NumeroLote, DataRecebimento, Protocolo and ListaMensagemRetorno from the
                // synchronous reply, so one lot reader handles both lot modes.
                if (tipoProcessamento == TipoProcessamento.Sincrono)
                    retServico = new EnviarLoteRpsResposta { NumeroLote = retServicoSincrono.NumeroLote, DataRecebimento = retServicoSincrono.DataRecebimento, Protocolo = retServicoSincrono.Protocolo, ListaMensagemRetorno = retServicoSincrono.ListaMensagemRetorno };

                return ObterRetornoServicoLote();
            }
            catch (Exception e)
            {
                throw new ApplicationException(string.Format("Ocorreram problemas 'TransmitirEnviarLote' ao enviar o rps. \n Mensagem: {0}", e.Message));
            }
        }

        /// <summary>
        /// Same path as TransmitirEnviarLote with SjpGerarNota, but with its own error prefix.
        /// </summary>
        public RetornoEnvioLoteNFSe TransmitirGerarNota(LoteNFSe lote)
        {
            try
            {
                this.ComunicarWebServiceEnvio(TipoProcessamento.SjpGerarNota, lote);

                return ObterRetornoServicoGerarNF(lote);
            }
            catch (Exception e)
            {
                throw new ApplicationException(string.Format("Ocorreram problemas 'TransmitirEnvioNota' ao enviar o rps. \n Mensagem: {0}", e.Message));
            }
        }
        
        /// <summary>
        /// The XML root must be EnviarLoteRpsEnvio in the ABRASF namespace. If it is not,
        /// Deserialize throws InvalidOperationException, which the caller wraps. The two methods
        /// below differ only in the target type.
        /// </summary>
        private EnviarLoteRpsEnvio ObterRpsEnvio(string xmlEnvio)
        {
            try
            {
                var objEnviarLote = new EnviarLoteRpsEnvio();
                var serializer = new XmlSerializer(typeof(EnviarLoteRpsEnvio), xmlns);
                var xmlNfse = new StringReader(xmlEnvio);
                objEnviarLote = serializer.Deserialize(xmlNfse) as EnviarLoteRpsEnvio;
                xmlNfse.Close();
                return objEnviarLote;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reads the lot XML as the synchronous request type, with the same namespace rule as
        /// ObterRpsEnvio.
        /// </summary>
        private EnviarLoteRpsSincronoEnvio ObterRpsEnvioSincrono(string xmlEnvio)
        {
            try
            {
                var objEnviarLote = new EnviarLoteRpsSincronoEnvio();
                var serializer = new XmlSerializer(typeof(EnviarLoteRpsSincronoEnvio), xmlns);
                var xmlNfse = new StringReader(xmlEnvio);
                objEnviarLote = serializer.Deserialize(xmlNfse) as EnviarLoteRpsSincronoEnvio;
                xmlNfse.Close();
                return objEnviarLote;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reads the lot XML as a single-note generation request.
        /// </summary>
        private GerarNfseEnvio ObterGerarNFSeEnvio(string xmlEnvio)
        {
            try
            {
                var objEnviarLote = new GerarNfseEnvio();
                var serializer = new XmlSerializer(typeof(GerarNfseEnvio), xmlns);
                var xmlNfse = new StringReader(xmlEnvio);
                objEnviarLote = serializer.Deserialize(xmlNfse) as GerarNfseEnvio;
                xmlNfse.Close();
                return objEnviarLote;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reads retServico, which the Assincrono branch assigns and TransmitirEnviarLote fills
        /// from the Sincrono reply. Each return message adds
        /// three lines: code, message and correction. For example, two messages give six lines.
        /// </summary>
        private RetornoEnvioLoteNFSe ObterRetornoServicoLote()
        {
            RetornoEnvioLoteNFSe ret = new RetornoEnvioLoteNFSe();

            // With a null message list, MensagemRetorno keeps the default value of
            // RetornoEnvioLoteNFSe.
            if (retServico.ListaMensagemRetorno != null)
            {
                foreach (tcMensagemRetorno itemRetornoMsg in retServico.ListaMensagemRetorno)
                {
                    StringBuilder sbRetorno = new StringBuilder();
                    sbRetorno.AppendLine(string.Format("Código: {0}", itemRetornoMsg.Codigo));
                    sbRetorno.AppendLine(string.Format("Mensagem: {0}", itemRetornoMsg.Mensagem));
                    sbRetorno.AppendLine(string.Format("Correção: {0}", itemRetornoMsg.Correcao));
                    
                    ret.MensagemRetorno += sbRetorno.ToString();
                }
            }
            ret.Protocolo = retServico.Protocolo;

            // Erro depends only on the protocol. A reply with error messages but a protocol is not
            // marked as an error, and an empty protocol with no messages is.
            if (string.IsNullOrEmpty(ret.Protocolo))
                ret.Erro = true;

            return ret;
        }

        /// <summary>
        /// Message order here is text, then code, then correction, one line each. This differs from
        /// the lot reader, which puts the code first.
        /// </summary>
        private RetornoEnvioLoteNFSe ObterRetornoServicoGerarNF(LoteNFSe loteEnviado)
        {
            RetornoEnvioLoteNFSe ret = new RetornoEnvioLoteNFSe();

            if (retGerarNfse.ListaMensagemRetorno != null)
            {
                foreach (tcMensagemRetorno itemRetornoMsg in retGerarNfse.ListaMensagemRetorno)
                {
                    ret.MensagemRetorno += string.Format("{0}{1}", itemRetornoMsg.Mensagem, Environment.NewLine);
                    ret.MensagemRetorno += string.Format("Codigo: {0}{1}", itemRetornoMsg.Codigo, Environment.NewLine);
                    ret.MensagemRetorno += string.Format("Correção: {0}{1}", itemRetornoMsg.Correcao, Environment.NewLine);
                }
            }
            else { ret.MensagemRetorno = string.Empty; }

            // Accent removal is applied only to this reader's messages, not to the lot reader's.
            if (!string.IsNullOrEmpty(ret.MensagemRetorno))
            {
                ret.MensagemRetorno = RetiraCaracteresEspeciais(ret.MensagemRetorno);
            }

            if (retGerarNfse.ListaNfse != null)
            {
                // Only the first note of the lot is updated. First() throws when the lot has no
                // notes, and Convert.ToInt32 throws on a non-numeric Numero; both errors reach the
                // caller wrapped.
                var notaInserir = loteEnviado.ListaDeNotasFiscaisServico.First();
                notaInserir.NumeroNota = Convert.ToInt32(retGerarNfse.ListaNfse.CompNfse.Nfse.InfNfse.Numero);
                notaInserir.NotaXmlAutorizado = MensagemXmlGerarNFSe();
                // The verification code is returned in the Protocolo field. When ListaNfse is null
                // the protocol is empty, which sets Erro below.
                ret.Protocolo = retGerarNfse.ListaNfse.CompNfse.Nfse.InfNfse.CodigoVerificacao;
            }
            else
            { ret.Protocolo = string.Empty; }

            if (string.IsNullOrEmpty(ret.Protocolo))
                ret.Erro = true;

            return ret;
        }

        /// <summary>
        /// Serializes the whole generation reply, not only the note. A StringWriter reports UTF-16,
        /// so the declaration written is exactly the one removed below. Any other declaration text
        /// would stay in the result.
        /// </summary>
        private string MensagemXmlGerarNFSe()
        {
            XmlSerializer ser = new XmlSerializer(retGerarNfse.GetType(), xmlns);

            var arquivo = new StringWriter();
            ser.Serialize(arquivo, retGerarNfse);

            string retorno = arquivo.ToString().Replace(@"<?xml version=""1.0"" encoding=""utf-16""?>", "");

            arquivo.Close();
            return retorno;
        }
        #endregion

        /// <summary>
        /// Only checks that a root exists, not its name. Both child elements must be present
        /// without a namespace. Example:
        /// &lt;ConfigAdicional&gt;&lt;UsuarioWebService&gt;x&lt;/UsuarioWebService&gt;&lt;SenhaWebService&gt;y&lt;/SenhaWebService&gt;&lt;/ConfigAdicional&gt;
        /// sets the user to "x" and the password to "y".
        /// </summary>
        public void SetXmlAdicional(string xmlAdicional)
        {
            StringBuilder sbRetorno = new StringBuilder();
            sbRetorno.AppendLine("Root: ConfigAdicional");
            sbRetorno.AppendLine("Elementos: UsuarioWebService e SenhaWebService");

            if (String.IsNullOrEmpty(xmlAdicional))
            {
                throw new ArgumentException(string.Format("Não foi passado o parametro obrigatorio xmlAdicional. Estrutura esperada:{0}{1}", Environment.NewLine, sbRetorno.ToString()));
            }

            // Malformed text makes Parse throw an XmlException, which is not wrapped in the
            // ArgumentException messages below.
            XDocument configAdicional = XDocument.Parse(xmlAdicional);

            XElement root = configAdicional.Root;

            if(root == null)
                throw new ArgumentException(string.Format("XmlAdicional em formato incorreto. Root esperado:{0}{1}", Environment.NewLine, sbRetorno.ToString()));

            // XName.Get with a bare name matches only elements with no namespace, so a namespaced
            // UsuarioWebService counts as missing.
            if (root.Element(XName.Get("UsuarioWebService")) == null)
                throw new ArgumentException(string.Format("XmlAdicional em formato incorreto. Elemento UsuarioWebService esperado:{0}{1}", Environment.NewLine, sbRetorno.ToString()));

            if (root.Element(XName.Get("SenhaWebService")) == null)
                throw new ArgumentException(string.Format("XmlAdicional em formato incorreto. Elemento SenhaWebService esperado:{0}{1}", Environment.NewLine, sbRetorno.ToString()));

            // Empty elements are accepted and give empty strings.
            UsuarioWebService = root.Element(XName.Get("UsuarioWebService")).Value;
            SenhaWebService = root.Element(XName.Get("SenhaWebService")).Value;
        }

        /// <summary>
        /// Replaces lower-case accented vowels and both cases of ç, and deletes angle brackets.
        /// Upper-case accented vowels such as É are left unchanged. Example: "Correção
        /// &lt;campo&gt;" becomes "Correcao campo".
        /// </summary>
        private string RetiraCaracteresEspeciais(string _mensagem)
        {
            _mensagem = _mensagem.Replace('á', 'a').Replace('à', 'a').Replace('ã', 'a').Replace('â', 'a');
            _mensagem = _mensagem.Replace('é', 'e').Replace('è', 'e').Replace('ê', 'e');
            _mensagem = _mensagem.Replace('í', 'i').Replace('ì', 'i').Replace('î', 'i');
            _mensagem = _mensagem.Replace('ó', 'o').Replace('ò', 'o').Replace('õ', 'o').Replace('ô', 'o');
            _mensagem = _mensagem.Replace('ú', 'u').Replace('ù', 'u').Replace('û', 'u');
            _mensagem = _mensagem.Replace('ç', 'c').Replace('Ç', 'C').Replace("<", "").Replace(">", "");

            return _mensagem;
        }

        /// <summary>
        /// This service is configured only through SetXmlAdicional; calling this method throws
        /// NotSupportedException.
        /// </summary>
        public void SetXmlAdicionalPadrao(string xmlAdicional)
        {
            throw new NotSupportedException();
        }
    }
}
