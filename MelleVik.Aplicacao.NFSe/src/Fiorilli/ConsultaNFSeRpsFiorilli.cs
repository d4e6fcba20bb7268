/*
 * Queries a Fiorilli NFSe web service for one invoice by its RPS identification and turns the
 * reply into a RetornoConsultaNFSe. ConsultarNFseRps stores the number and series in fields,
 * ComunicarWebServiceConsulta builds the ABRASF request, sends it through IssWebWS with the client
 * certificate and optional proxy, and keeps the reply in retConsultaNFSeResposta, which
 * ObterRetornoConsultaNFSeRps and MensagemXmlConsulta then read. ConsultarNFseRpsXml is another
 * entry point: it pulls the number and series out of a caller's XML and then takes the same path.
 * The web-service credentials must be set, through SetXmlAdicional or the public fields, before a
 * query, because they are sent with every request and also fill the CNPJ in homologation.
 */
using MelleVik.Aplicacao.NFSe.Interfaces;
using System;
using System.IO;
using System.Text;

using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;

namespace MelleVik.Aplicacao.NFSe.Fiorilli
{
    /// <summary>
    /// Queries one invoice by RPS number and series, always as RPS type 1. User and password come
    /// from SetXmlAdicional or from the public fields.
    /// </summary>
    public class ConsultaNFSeRpsFiorilli : IConsultaNotaRpsNFSe, IConfiguracaoAdicional, IConverteXmlNFSePadrao
    {
        #region Variáveis de Instância

        /// <summary>
        /// Added to the client certificates of each new IssWebWS instance, so every request is sent
        /// with it.
        /// </summary>
        private readonly X509Certificate2 _certificateX509;
        private readonly Emitente _emitente;
        /// <summary>
        /// Serves as the endpoint and is also appended to the returned error text so the caller can
        /// see which address answered.
        /// </summary>
        private readonly string _urlWebService;
        /// <summary>
        /// Compared with TipoAmbiente.Homologacao in ObterConsultarNFSeRps to choose where the
        /// Prestador identity comes from.
        /// </summary>
        private readonly int _tipoAmbiente;
        /// <summary>
        /// May be null, in which case no proxy is set and the client uses its default.
        /// </summary>
        private readonly ConfiguracaoProxy _configProxy;
        private const string xmlns = "http://www.abrasf.org.br/nfse.xsd";
        private NotaFiscalServico _notaFiscal;
        /// <summary>
        /// Written by ConsultarNFseRps and read by ObterConsultarNFSeRps, so the two must run in
        /// that order on the same instance.
        /// </summary>
        private int numeroRps;
        private string serieRps;
        private ConsultarNfseRpsResposta retConsultaNFSeResposta;
        /// <summary>
        /// These are public fields, so callers can set the credentials without SetXmlAdicional.
        /// </summary>
        public string UsuarioWebService;
        public string SenhaWebService;
        #endregion Variáveis de Instância

        /// <summary>
        /// Only stores its arguments; nothing is validated or sent until a query method runs.
        /// </summary>
        public ConsultaNFSeRpsFiorilli(Emitente emitente, int tipoAmbiente, string urlWebService, X509Certificate2 certificado,
        ConfiguracaoProxy configProxy)
        {
            _tipoAmbiente = tipoAmbiente;
            _emitente = emitente;
            _urlWebService = urlWebService;
            _certificateX509 = certificado;
            _configProxy = configProxy;
        }

        /// <summary>
        /// Uses numeroRps and serieRps set by ConsultarNFseRps; called on its own, it sends number
        /// 0 and a null series.
        /// </summary>
        public void ComunicarWebServiceConsulta()
        {
            try
            {
                // ServicePointManager is process-wide, so this protocol choice affects every later
                // connection in the AppDomain.
                System.Net.ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.Fiorilli);

                // A fresh client per call, disposed at the end of the block, so the certificate
                // and proxy are set up again on every query.
                using (var WS = new IssWebWS())
                {
                    WS.Url = _urlWebService;

                    // A proxy is set only when a configuration exists and UsaProxy is true.
                    // Without UsaPorta the two-argument WebProxy constructor is used with
                    // BypassOnLocal true, so local addresses skip the proxy.
                    if (_configProxy != null)
                        if (_configProxy.UsaProxy)
                        {
                            var credential = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            IWebProxy proxy;

                            if (_configProxy.UsaPorta)
                                proxy = new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy);
                            else
                                proxy = new WebProxy(_configProxy.Endereco.Trim(), true);

                            // Credentials are attached only when authentication is required and
                            // the user is not blank; the password is not checked, so a blank
                            // password is sent with a non-blank user.
                            if (_configProxy.RequerAutenticacao)
                                if (!String.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = credential;

                            WS.Proxy = proxy;
                        }

                    WS.ClientCertificates.Add(_certificateX509);

                    var objConsultarNFSeRpsEnvio = ObterConsultarNFSeRps();

                    // The response lives in a field read by ObterRetornoConsultaNFSeRps, so
                    // overlapping calls on one instance overwrite each other.
                    retConsultaNFSeResposta = WS.consultarNfsePorRps(objConsultarNFSeRpsEnvio, UsuarioWebService, SenhaWebService);
                }
            }
            catch (Exception ex)
            {
                // Any failure, whether from building the request, the network or the service,
                // leaves here as an ApplicationException carrying only the processed message text.
                var Mensagem = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(Mensagem);
            }
        }

        /// <summary>
        /// Blocks until the web service answers. Errors in communication surface as
        /// ApplicationException, while a service reply without an invoice returns normally with
        /// Erro set to true.
        /// </summary>
        public RetornoConsultaNFSe ConsultarNFseRps(int _numeroRps, string _serie)
        {
            numeroRps = _numeroRps;
            serieRps = _serie;

            ComunicarWebServiceConsulta();
            return ObterRetornoConsultaNFSeRps();
        }

        private ConsultarNfseRpsEnvio ObterConsultarNFSeRps()
        {
            var objConsultarNFSeRps = new ConsultarNfseRpsEnvio
            {
                IdentificacaoRps = new tcIdentificacaoRps()
            };
            // The int is written in decimal with no padding, so 42 is sent as "42".
            objConsultarNFSeRps.IdentificacaoRps.Numero = numeroRps.ToString();
            objConsultarNFSeRps.IdentificacaoRps.Serie = serieRps;
            objConsultarNFSeRps.IdentificacaoRps.Tipo = 1;

            objConsultarNFSeRps.Prestador = new tcIdentificacaoPrestador();
            objConsultarNFSeRps.Prestador.CpfCnpj = new tcCpfCnpj();

            // With tipoAmbiente 2 the Prestador is built from the web-service user and a fixed
            // municipal registration. Any other value uses the issuer's CNPJ and
            // InscricaoMunicipal.
            if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
            {
                objConsultarNFSeRps.Prestador.CpfCnpj.Cnpj = UsuarioWebService;
                objConsultarNFSeRps.Prestador.InscricaoMunicipal = "15000";
            }
            else
            {
                objConsultarNFSeRps.Prestador.CpfCnpj.Cnpj = _emitente.CNPJ;
                objConsultarNFSeRps.Prestador.InscricaoMunicipal = _emitente.InscricaoMunicipal;
            }

            return objConsultarNFSeRps;
        }

        /// <summary>
        /// Example: a reply with two messages and no CompNfse gives six message lines plus the URL
        /// line, with Erro true. A reply with CompNfse and messages gives the success text, and the
        /// messages are lost.
        /// </summary>
        private RetornoConsultaNFSe ObterRetornoConsultaNFSeRps()
        {
            var retornoConsultaNFSeRps = new RetornoConsultaNFSe();

            // The returned messages and the URL used are stored first, but the success text
            // overwrites them whenever CompNfse is present. Only CompNfse decides Erro.
            if (retConsultaNFSeResposta.ListaMensagemRetorno != null)
            {
                var Mensagem = new StringBuilder();
                foreach (tcMensagemRetorno mensagemRetorno in retConsultaNFSeResposta.ListaMensagemRetorno)
                {
                    // Each of the three lines ends with a space before the line break, and the
                    // message blocks follow each other in the order the service sent them.
                    Mensagem.AppendLine("Código: " + mensagemRetorno.Codigo + " ");
                    Mensagem.AppendLine("Mensagem: " + mensagemRetorno.Mensagem + " ");
                    Mensagem.AppendLine("Correção: " + mensagemRetorno.Correcao + " ");
                }

                Mensagem.AppendLine("Url Utilizada: " + _urlWebService);

                retornoConsultaNFSeRps.MensagemRetorno = Mensagem.ToString();
            }

            if (retConsultaNFSeResposta.CompNfse != null)
            {
                retornoConsultaNFSeRps.MensagemRetorno = "Consulta realizada com sucesso!";
                retornoConsultaNFSeRps.XmlNotas = MensagemXmlConsulta();
                retornoConsultaNFSeRps.Erro = false;
            }
            else
                retornoConsultaNFSeRps.Erro = true;

            return retornoConsultaNFSeRps;
        }

        /// <summary>
        /// Returns the whole serialized response, not only the invoice, without the utf-16
        /// declaration StringWriter adds.
        /// </summary>
        private string MensagemXmlConsulta()
        {
            // Serializes the response type with the class-level namespace as default, which
            // differs from the namespace ConsultarNFseRpsXml looks for.
            var Serializer = new XmlSerializer(typeof(ConsultarNfseRpsResposta), xmlns);

            StringWriter writer = new StringWriter();
            Serializer.Serialize(writer, retConsultaNFSeResposta);

            var retornoXmlServico = writer.ToString();

            writer.Close();

            return retornoXmlServico.Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>", "");
        }

        /// <summary>
        /// Only the two child element names are checked, so any root name is accepted even though
        /// the message names ConfigAdicional. Empty elements are accepted and give empty
        /// credentials. Malformed XML makes XDocument.Parse throw an XmlException, which is not
        /// caught here.
        /// </summary>
        public void SetXmlAdicional(string xmlAdicional)
        {
            var sbErroXmlRoot = new StringBuilder();
            sbErroXmlRoot.AppendLine("Root: ConfigAdicional");
            sbErroXmlRoot.AppendLine("Elementos: UsuarioWebService e SenhaWebService");

            // Only null or empty text is rejected here; whitespace-only text reaches
            // XDocument.Parse and fails there.
            if (string.IsNullOrEmpty(xmlAdicional))
            {
                throw new ArgumentException(string.Format("Não foi passado o parametro obrigatorio xmlAdicional. Estrutura esperada:{0}{1}", Environment.NewLine, sbErroXmlRoot.ToString()));
            }
            else
            {
                var docXmlAdicional = XDocument.Parse(xmlAdicional);

                var rootXmlAd = docXmlAdicional.Root;
                if (rootXmlAd == null) throw new ArgumentException(string.Format("XmlAdicional em formato incorreto. Root esperado:{0}{1}", Environment.NewLine, sbErroXmlRoot.ToString()));

                // Looked up with no namespace, so elements written in any namespace are not found
                // and this throws.
                if (rootXmlAd.Element(XName.Get("UsuarioWebService")) == null) throw new ArgumentException(string.Format("XmlAdicional em formato incorreto. Elemento UsuarioWebService esperado:{0}{1}", Environment.NewLine, sbErroXmlRoot.ToString()));
                if (rootXmlAd.Element(XName.Get("SenhaWebService")) == null) throw new ArgumentException(string.Format("XmlAdicional em formato incorreto. Elemento SenhaWebService esperado:{0}{1}", Environment.NewLine, sbErroXmlRoot.ToString()));

                UsuarioWebService = rootXmlAd.Element(XName.Get("UsuarioWebService")).Value;
                SenhaWebService = rootXmlAd.Element(XName.Get("SenhaWebService")).Value;
            }
        }

        /// <summary>
        /// The standard-layout configuration is not supported by this class; every call throws.
        /// </summary>
        public void SetXmlAdicionalPadrao(string xmlAdicional)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Each element is looked up first in the standard-layout namespace, then without one, so
        /// both forms and mixes of them are accepted. Tipo must be present even though the request
        /// always sends type 1.
        /// </summary>
        public RetornoConsultaNFSe ConsultarNFseRpsXml(string xmlConsulta)
        {
            try
            {
                // This local shadows the class constant for the rest of the method, so every
                // lookup below uses this namespace.
                var xmlns = "http://www.ixvinia.com.br/HostNFe";
                var doc = System.Xml.Linq.XDocument.Parse(xmlConsulta);
                var root = doc.Root;
                if (root == null) throw new ApplicationException("Não encontrado o elemento raiz do XML de consulta: " + xmlConsulta);

                // Only the presence of Prestador is required; the request's Prestador is built
                // from the constructor data or the web-service user, not from this element.
                var prest = root.Element(XName.Get("Prestador", xmlns));
                var idRps = root.Element(XName.Get("IdentificacaoRps", xmlns));

                if(prest == null)
                {
                    prest = root.Element(XName.Get("Prestador"));
                    if (prest == null) throw new ApplicationException("Não encontrado o elemento Prestador no Xml de consulta: " + xmlConsulta);
                }

                if(idRps == null)
                {
                    idRps = root.Element(XName.Get("IdentificacaoRps"));
                    if (idRps == null) throw new ApplicationException("Não encontrado o elemento IdentificacaoRps no Xml de consulta: " + xmlConsulta);
                }

                // Children are tried in the namespace first even when their parent was found
                // without one.
                var nRps = idRps.Element(XName.Get("Numero", xmlns));
                var srie = idRps.Element(XName.Get("Serie", xmlns));
                var tpRps = idRps.Element(XName.Get("Tipo", xmlns));

                if (nRps == null)
                {
                    nRps = idRps.Element(XName.Get("Numero"));
                    if (nRps == null) throw new ApplicationException("Não encontrado o Número do RPS no Xml de consulta: " + xmlConsulta);
                }

                if (srie == null)
                {
                    srie = idRps.Element(XName.Get("Serie"));
                    if (srie == null) throw new ApplicationException("Não encontrada a Série do RPS no Xml de consulta: " + xmlConsulta);
                }

                if (tpRps == null)
                {
                    tpRps = idRps.Element(XName.Get("Tipo"));
                    if (tpRps == null) throw new ApplicationException("Não encontrado o Tipo de RPS no Xml de consulta: " + xmlConsulta);
                }

                // int.TryParse allows surrounding whitespace and a sign, and drops leading zeros:
                // "007" is sent as "7".
                if (!int.TryParse(nRps?.Value, out int numRps)) throw new ApplicationException("Número do Rps inválido: " + nRps?.Value);
                string strSerie;
                // A series longer than three characters is cut to its first three: "ABCD" becomes
                // "ABC".
                if (srie?.Value.Length > 3) strSerie = srie?.Value.Substring(0,3);
                else strSerie = srie?.Value;

                // From here on the request is the same as a direct ConsultarNFseRps call,
                // including the fixed RPS type 1.
                return ConsultarNFseRps(numRps, strSerie);
            }
            catch (Exception ex ) 
            {
                // The catch passes every exception on, so callers see the ApplicationException
                // messages above or the parser's exception.
                throw ex;
            }

        }

        public void SetarNotaFiscal(NotaFiscalServico notaFiscalServico)
        {
            _notaFiscal = notaFiscalServico;
        }

        /// <summary>
        /// The Fiorilli query XML needs no conversion; the input string is returned unchanged.
        /// </summary>
        public string ConverteXmlConsultaNFSePorRps(string xmlConsulta)
        {
            return xmlConsulta;
        }
    }
}
