/*
 * Cancels an NFS-e by signing an ABRASF-namespace cancellation request with the certificate and
 * sending it through the SOAP client, with an optional proxy and the web-service credentials. The
 * request text lives in _xmlCancelamento, which is rewritten in turn by
 * ConverteXmlCancelaNFSePadrao (optional, builds it from another layout),
 * ObterCancelamentoSemAssinatura and SignXmlFile. CancelarNFse runs the last two and then
 * ProcessarCancelamento, which deserializes the signed text, calls cancelarNfse and keeps the
 * response in retCancelar for ObterRetornoCancelamento. SetXmlAdicional must run before
 * CancelarNFse, or the credentials are sent as null.
 */
#region Usings
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.Schema;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using MelleVik.Modelo.Entidades;
#endregion

namespace MelleVik.Aplicacao.NFSe.Fiorilli
{
    public class CancelamentoNFSeFiorilli : ICancelamentoNFSe, IConfiguracaoAdicional, IConverteXmlCancelaNFSeXmlPadrao
    {
        #region Variáveis de Instância
        private readonly X509Certificate2 _certificateX509;
        private readonly Emitente _emitente;
        private readonly string _urlWebService;
        private readonly int _tipoAmbiente;
        private readonly ConfiguracaoProxy _configProxy;
        /// <summary>
        /// Default namespace given to XmlSerializer for both request and response; inside
        /// ConverteXmlCancelaNFSePadrao a local of the same name hides it.
        /// </summary>
        private const string xmlns = "http://www.abrasf.org.br/nfse.xsd";
        /// <summary>
        /// Holds the request at each stage: as given or as built by ConverteXmlCancelaNFSePadrao,
        /// then without an old signature, then signed.
        /// </summary>
        private string _xmlCancelamento;
        /// <summary>
        /// Set by ProcessarCancelamento and read by ObterRetornoCancelamento, so the latter only
        /// works after a service call on this instance.
        /// </summary>
        private CancelarNfseResposta retCancelar;
        public string UsuarioWebService { get; private set; }

        public string SenhaWebService { get; private set; }

        #endregion
        public CancelamentoNFSeFiorilli(Emitente emitente, int tipoAmbiente, string urlWebService, X509Certificate2 certificado,
        ConfiguracaoProxy configProxy, string xmlCancelamento)
        {
            _tipoAmbiente = tipoAmbiente;
            _emitente = emitente;
            _urlWebService = urlWebService;
            _certificateX509 = certificado;
            _configProxy = configProxy;
            _xmlCancelamento = xmlCancelamento;
        }

        #region Métodos Públicos

        /// <summary>
        /// Stripping comes first so an earlier Signature inside InfPedidoCancelamento is not part
        /// of the newly signed content; the arguments name the element referenced by Id and the
        /// element the Signature is appended to.
        /// </summary>
        public RetornoCancelamentoNFSe CancelarNFse()
        {
            ObterCancelamentoSemAssinatura();
            _xmlCancelamento = SignXmlFile("InfPedidoCancelamento", "Pedido");
            return ProcessarCancelamento();
        }

        #endregion

        #region Métodos Privados

        private RetornoCancelamentoNFSe ProcessarCancelamento()
        {
            try
            {
                // SecurityProtocol is a static ServicePointManager setting, so this choice applies
                // to every later connection in the process.
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.Fiorilli);

                using (var WS = new IssWebWS())
                {
                    WS.Url = _urlWebService;

                    // Without a configuration with UsaProxy set, WS.Proxy is left untouched.
                    if (_configProxy != null)
                        if (_configProxy.UsaProxy)
                        {
                            var credential = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            IWebProxy proxy;

                            // With UsaPorta the address is paired with PortaProxy; otherwise the
                            // address is used as given and the true argument makes local addresses
                            // bypass the proxy.
                            if (_configProxy.UsaPorta)
                                proxy = new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy);
                            else
                                proxy = new WebProxy(_configProxy.Endereco.Trim(), true);

                            // Credentials are attached only when authentication is required and
                            // the user name has non-blank text.
                            if (_configProxy.RequerAutenticacao)
                                if (!String.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = credential;

                            WS.Proxy = proxy;
                        }

                    WS.ClientCertificates.Add(_certificateX509);

                    CancelarNfseEnvio objCancelarNFSeEnvio = ObterCancelarNFSeEnvio();

                    // UsuarioWebService and SenhaWebService are null here unless SetXmlAdicional
                    // ran first.
                    retCancelar = WS.cancelarNfse(objCancelarNFSeEnvio, UsuarioWebService, SenhaWebService);

                    return ObterRetornoCancelamento();
                }
            }
            catch (Exception ex)
            {
                // Any failure in the block, including deserialization, reaches the caller as an
                // ApplicationException holding only the text from TratarExcecoes.
                var Mensagem = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(Mensagem);
            }
        }

        /// <summary>
        /// Removes a Signature (XML-DSig namespace) found directly under
        /// Pedido/InfPedidoCancelamento so an already signed request can be signed again; either
        /// way the text is re-serialized by XDocument.ToString, which leaves out the XML
        /// declaration.
        /// </summary>
        public void ObterCancelamentoSemAssinatura()
        {
            var xmlCancelamento = XDocument.Parse(_xmlCancelamento);
            var tagCancelar = xmlCancelamento.Root.Element(XName.Get("Pedido", xmlns)).Element(XName.Get("InfPedidoCancelamento", xmlns));
            if (tagCancelar == null)
                throw new Exception("Não foi possível localizar a tag InfPedidoCancelamento no Xml enviado!");

            var signature = tagCancelar.Element(XName.Get("Signature", "http://www.w3.org/2000/09/xmldsig#"));
            if (signature != null)
                signature.Remove();

            _xmlCancelamento = xmlCancelamento.ToString();
        }

        private CancelarNfseEnvio ObterCancelarNFSeEnvio()
        {
            var objCancelarNFSeEnvio = new CancelarNfseEnvio();
            var Serializer = new XmlSerializer(typeof(CancelarNfseEnvio), xmlns);

            StringReader reader = new StringReader(_xmlCancelamento);
            objCancelarNFSeEnvio = Serializer.Deserialize(reader) as CancelarNfseEnvio;
            reader.Close();

            return objCancelarNFSeEnvio;
        }

        /// <summary>
        /// A non-null ListaMensagemRetorno counts as failure even if empty; only its absence counts
        /// as success.
        /// </summary>
        private RetornoCancelamentoNFSe ObterRetornoCancelamento()
        {
            RetornoCancelamentoNFSe retornoCancelamentoNFSe = new RetornoCancelamentoNFSe();

            if (retCancelar.ListaMensagemRetorno != null)
            {
                foreach (tcMensagemRetorno mensagemRetorno in retCancelar.ListaMensagemRetorno)
                {
                    // Each entry appends "Código: X - Mensagem: Y - Correcao: Z - ", so two
                    // entries give one string with six dash-separated parts.
                    retornoCancelamentoNFSe.MensagemRetorno += string.Format("Código: {0} - ", mensagemRetorno.Codigo);
                    retornoCancelamentoNFSe.MensagemRetorno += string.Format("Mensagem: {0} - ", mensagemRetorno.Mensagem);
                    retornoCancelamentoNFSe.MensagemRetorno += string.Format("Correcao: {0} - ", mensagemRetorno.Correcao);
                }

                retornoCancelamentoNFSe.Sucesso = false;
            }
            else
            {
                var Serializer = new XmlSerializer(typeof(CancelarNfseResposta), xmlns);

                StringWriter writer = new StringWriter();
                Serializer.Serialize(writer, retCancelar);

                // A StringWriter reports UTF-16, so the serializer writes a utf-16 declaration;
                // removing that exact text leaves only the response element.
                retornoCancelamentoNFSe.XmlRetorno = writer.ToString().Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>", "");
                retornoCancelamentoNFSe.Sucesso = true;
                retornoCancelamentoNFSe.MensagemRetorno = "A Nota Fiscal foi cancelada!";

                writer.Close();
            }

            return retornoCancelamentoNFSe;
        }

        /// <summary>
        /// Signs the first element whose tag name is tagAssinar, referencing it by its Id
        /// attribute, and appends the Signature to the root when the root has the name
        /// tagPrincipalAdicionar, else to the first such descendant. For a request built by
        /// ConverteXmlCancelaNFSePadrao the reference URI is "#Canc_0001" and the Signature lands
        /// inside Pedido, after InfPedidoCancelamento.
        /// </summary>
        private string SignXmlFile(string tagAssinar, string tagPrincipalAdicionar)
        {
            var docXml = new XmlDocument();
            docXml.LoadXml(_xmlCancelamento);

            var signedXml = new SignedXmlWithId(docXml);
            var @ref = new Reference();
            var attrCollection = docXml.GetElementsByTagName(tagAssinar).Item(0).Attributes;
            foreach (XmlAttribute att in attrCollection)
            {
                if (att.Name == "Id")
                {
                    @ref.Uri = "#" + att.InnerText;
                }
            }

            // The enveloped transform keeps the signature out of its own digest; the C14N
            // transform canonicalizes the element before hashing.
            @ref.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            @ref.AddTransform(new XmlDsigC14NTransform());

            signedXml.SigningKey = _certificateX509.PrivateKey;
            signedXml.AddReference(@ref);

            if (!string.IsNullOrEmpty(tagAssinar))
            {
                XmlElement elementToSign = (XmlElement)docXml.DocumentElement.GetElementsByTagName(tagAssinar).Item(0);
                signedXml.SetElementToSign(elementToSign);
            }

            signedXml.ComputeSignature();

            var keyInfo = new KeyInfo();
            // KeyInfo is added after ComputeSignature; it still appears in GetXml because only the
            // referenced element is signed.
            keyInfo.AddClause(new KeyInfoX509Data(_certificateX509));
            signedXml.KeyInfo = keyInfo;

            var xmlDigitalSignature = signedXml.GetXml();

            // GetXml builds the element in its own XmlDocument, so it is imported before being
            // appended here.
            if (docXml.DocumentElement.Name.Equals(tagPrincipalAdicionar))
                docXml.DocumentElement.AppendChild(docXml.ImportNode(xmlDigitalSignature, true));
            else
            {
                var nodeList = docXml.DocumentElement.GetElementsByTagName(tagPrincipalAdicionar);
                nodeList[0].AppendChild(docXml.ImportNode(xmlDigitalSignature, true));
            }

            return docXml.OuterXml;
        }

        /// <summary>
        /// Expects text such as
        /// &lt;ConfigAdicional&gt;&lt;UsuarioWebService&gt;u&lt;/UsuarioWebService&gt;&lt;SenhaWebService&gt;p&lt;/SenhaWebService&gt;&lt;/ConfigAdicional&gt;;
        /// the root name is not checked, both children must be in no namespace, and empty elements
        /// give empty strings.
        /// </summary>
        public void SetXmlAdicional(string xmlAdicional)
        {
            var sbErroXmlRoot = new StringBuilder();
            sbErroXmlRoot.AppendLine("Root: ConfigAdicional");
            sbErroXmlRoot.AppendLine("Elementos: UsuarioWebService e SenhaWebService");

            if (String.IsNullOrEmpty(xmlAdicional))
            {
                throw new ArgumentException(string.Format("Não foi passado o parametro obrigatorio xmlAdicional. Estrutura esperada:{0}{1}", Environment.NewLine, sbErroXmlRoot.ToString()));
            }
            else
            {
                var docXmlAdicional = XDocument.Parse(xmlAdicional);

                var rootXmlAd = docXmlAdicional.Root;
                if (rootXmlAd == null) throw new ArgumentException(string.Format("XmlAdicional em formato incorreto. Root esperado:{0}{1}", Environment.NewLine, sbErroXmlRoot.ToString()));

                if (rootXmlAd.Element(XName.Get("UsuarioWebService")) == null) throw new ArgumentException(string.Format("XmlAdicional em formato incorreto. Elemento UsuarioWebService esperado:{0}{1}", Environment.NewLine, sbErroXmlRoot.ToString()));
                if (rootXmlAd.Element(XName.Get("SenhaWebService")) == null) throw new ArgumentException(string.Format("XmlAdicional em formato incorreto. Elemento SenhaWebService esperado:{0}{1}", Environment.NewLine, sbErroXmlRoot.ToString()));

                UsuarioWebService = rootXmlAd.Element(XName.Get("UsuarioWebService")).Value;
                SenhaWebService = rootXmlAd.Element(XName.Get("SenhaWebService")).Value;
            }
        }

        public void SetXmlAdicionalPadrao(string xmlAdicional)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reads Numero and CodigoMunicipio from IdentificacaoNfse and CodigoCancelamento from
        /// InfPedidoCancelamento, adds the emitter's CNPJ and InscricaoMunicipal, and writes an
        /// ABRASF CancelarNfseEnvio into _xmlCancelamento. A missing container element throws; a
        /// missing leaf only leaves its output element empty.
        /// </summary>
        public void ConverteXmlCancelaNFSePadrao(string _xmlCancelaPadrao, int _anoEmissao)
        {
            var xmlns = "http://www.ixvinia.com.br/HostNFe";
            try
            {
                var doc = XDocument.Parse(_xmlCancelaPadrao);
                var root = doc.Root;
                var pedido = root.Element(XName.Get("Pedido", xmlns));
                if(pedido == null)
                    throw new ApplicationException("Elemento Pedido não encontrado no XML padrão");
                var infs = pedido.Element(XName.Get("InfPedidoCancelamento", xmlns));
                if(infs == null)
                    throw new ApplicationException("Elemento InfPedidoCancelamento não encontrado no XML padrão");

                var ident = infs.Element(XName.Get("IdentificacaoNfse", xmlns));
                if (ident == null)
                    throw new ApplicationException("Elemento IdentificacaoNfse não encontrado no XML padrão");

                var nNFSE = ident.Element(XName.Get("Numero", xmlns))?.Value;
                var codCanc = infs.Element(XName.Get("CodigoCancelamento", xmlns))?.Value;
                var motCanc = infs.Element(XName.Get("Ixvinia_MotivoCancelamento", xmlns))?.Value;
                var codMun = ident.Element(XName.Get("CodigoMunicipio", xmlns))?.Value;
                var sbXml = new StringBuilder();

                // The local xmlns hides the class constant, so the fully qualified name reaches
                // the ABRASF namespace.
                var _xmlns = MelleVik.Aplicacao.NFSe.Fiorilli.CancelamentoNFSeFiorilli.xmlns;

                sbXml.AppendLine(@"<?xml version=""1.0"" encoding=""utf-8""?>");
                sbXml.AppendLine($"<CancelarNfseEnvio xmlns=\"{_xmlns}\">");
                sbXml.AppendLine("<Pedido>");
                // SignXmlFile turns this fixed Id into the reference URI "#Canc_0001".
                sbXml.AppendLine("<InfPedidoCancelamento Id=\"Canc_0001\">");
                sbXml.AppendLine("<IdentificacaoNfse>");
                // A null from the ?. lookups interpolates as an empty string, giving
                // <Numero></Numero>.
                sbXml.AppendLine($"<Numero>{nNFSE}</Numero>");
                sbXml.AppendLine("<CpfCnpj>");
                sbXml.AppendLine($"<Cnpj>{_emitente.CNPJ}</Cnpj>");
                sbXml.AppendLine("</CpfCnpj>");
                sbXml.AppendLine($"<InscricaoMunicipal>{_emitente.InscricaoMunicipal}</InscricaoMunicipal>");
                sbXml.AppendLine($"<CodigoMunicipio>{codMun}</CodigoMunicipio>");
                sbXml.AppendLine("</IdentificacaoNfse>");
                sbXml.AppendLine($"<CodigoCancelamento>{codCanc}</CodigoCancelamento>");
                sbXml.AppendLine("</InfPedidoCancelamento>");
                sbXml.AppendLine("</Pedido>");
                sbXml.AppendLine("</CancelarNfseEnvio>");

                _xmlCancelamento = sbXml.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion
    }
}
