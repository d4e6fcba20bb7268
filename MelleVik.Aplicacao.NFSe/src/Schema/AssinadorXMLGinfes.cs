/*
 * Signs XML messages with an X.509 certificate using XML-DSig, and removes existing signatures
 * from Rps and LoteRps elements. The static Obtem* methods parse a string with LINQ to XML. They
 * delete the XMLDSig Signature element found directly under Rps or LoteRps and return the rest as
 * text. Each instance holds one certificate and one XML string, and every signing method reparses
 * that string into a new XmlDocument. Each then builds a Reference to an element's Id (or to the
 * whole document), adds enveloped and C14N transforms, and signs with the certificate's private
 * key. It then appends the resulting Signature element to a chosen element. AssinarRpsGinfes
 * returns a status code and exposes its output through XMLStringAssinado and MensagemResultado;
 * the other public signing methods return the signed XML directly.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.NFSe.Schema
{
    public class AssinadorXMLGinfes

    {
        /// <summary>
        /// Provides both the private key that computes each signature and the certificate copied
        /// into the KeyInfo X509Data of every Signature produced.
        /// </summary>
        private readonly X509Certificate2 certificado;
        /// <summary>
        /// The signing methods only read this string and never write the signed result back here.
        /// Calling two of them on one instance therefore signs the same original input twice, not
        /// one signature on top of the other.
        /// </summary>
        private string _xmlAssinar;
        // Guarda o resultado da validação.
        private string msgResultado;
        // Esse objeto guarda o documento assinado
        private XmlDocument XMLDoc;

        /// <summary>
        /// Nothing is parsed or checked here; a malformed XML string or a certificate without a
        /// private key only shows up when a signing method runs.
        /// </summary>
        public AssinadorXMLGinfes(X509Certificate2 certificado, string xml)
        {

            this.certificado = certificado;
            this._xmlAssinar = xml;
        }

        /// <summary>
        /// Used only by ObtemRpsSemAssinatura(string) and ObtemLoteSemAssinatura to find Rps and
        /// LoteRps as direct children of the root.
        /// </summary>
        private static string nsPrincipal = "http://www.ginfes.com.br/servico_enviar_lote_rps_envio_v03.xsd";

        /// <summary>
        /// The returned text comes from XDocument.ToString, so it carries no XML declaration and is
        /// indented, even if the input had neither.
        /// </summary>
        public static string ObtemRpsSemAssinatura(string xmlRps)
        {

            XDocument xml = XDocument.Parse(xmlRps);

            // Element searches direct children only, so an Rps nested deeper than the root's
            // children is not found and the exception below is thrown.
            var rps = xml.Root.Element(XName.Get("Rps", nsPrincipal));

            if (rps == null)
            {
                throw new Exception("Não foi possível localizar a tag RPs no xml enviado");   
            }
            
            // Only a Signature in the XMLDSig namespace directly under Rps is matched, and Element
            // returns just the first one.
            var signature = rps.Element(XName.Get("Signature", "http://www.w3.org/2000/09/xmldsig#"));

            if (signature != null)
            {
                signature.Remove();
            }

            return xml.ToString();
        }

        /// <summary>
        /// Walks root → LoteRps → ListaRps → Rps, so the Rps must sit at exactly that depth. Only
        /// the Rps lookup is null-checked; a missing LoteRps or ListaRps ends in a
        /// NullReferenceException instead of the message below.
        /// </summary>
        public static string ObtemRpsSemAssinatura(string xmlRps, Modelo.Entidades.EnumTipoSistema _tipoSistema)

        {

            XDocument xml = XDocument.Parse(xmlRps);

            // BELO_HORIZONTE uses the namespace without the ".xsd" suffix; every other
            // EnumTipoSistema value uses the ".xsd" form.
            string _ns = "http://www.abrasf.org.br/nfse.xsd";
            if (_tipoSistema == Modelo.Entidades.EnumTipoSistema.BELO_HORIZONTE)

                _ns = "http://www.abrasf.org.br/nfse";

            var loteRps = xml.Root.Element(XName.Get("LoteRps", _ns));

            var listaRps = loteRps.Element(XName.Get("ListaRps", _ns));

            // Element returns the first Rps only, so in a ListaRps with several Rps only the first
            // one loses its signature.
            var rps = listaRps.Element(XName.Get("Rps", _ns));

            if (rps == null)
            {
                throw new Exception("Não foi possível localizar a tag RPs no xml enviado");
            }

            
            var signature = rps.Element(XName.Get("Signature", "http://www.w3.org/2000/09/xmldsig#"));



            if (signature != null)
            {
                signature.Remove();
            }


            return xml.ToString();
        }

        /// <summary>
        /// Same pattern as ObtemRpsSemAssinatura(string), but removes the signature that sits
        /// directly under LoteRps, the lot-level one, leaving any Rps signatures inside untouched.
        /// </summary>
        public static string ObtemLoteSemAssinatura(string xmlLote)
        {
            XDocument xml = XDocument.Parse(xmlLote);

            var rps = xml.Root.Element(XName.Get("LoteRps", nsPrincipal));

            if (rps == null)
            {
                throw new Exception("Não foi possível localizar a tag LoteRps no xml enviado");
            }

            var assinatura = rps.Element(XName.Get("Signature", "http://www.w3.org/2000/09/xmldsig#"));

            if (assinatura != null)
            {
                assinatura.Remove();
            }

            return xml.ToString();

        }

        /// <summary>
        /// uriAssinatura is passed to SignXmlFile as the name of the element whose Id attribute
        /// becomes the reference URI, not as a URI itself.
        /// </summary>
        public string AssinarMensagemXml(string uriAssinatura, string tagPrincipalAdicionar)
        {
            try
            {
                var xmlAssinado = SignXmlFile(uriAssinatura, tagPrincipalAdicionar);

                return xmlAssinado;
            }
            catch (CryptographicException e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Signs a fresh parse of _xmlAssinar and returns its OuterXml. tagAssinar must name an
        /// element present in the document, since Item(0) is dereferenced without a check.
        /// tagPrincipalAdicionar chooses where the Signature is appended.
        /// </summary>
        private string SignXmlFile(string tagAssinar, string tagPrincipalAdicionar)
        {
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml(_xmlAssinar);

                var reference = new Reference();

                bool existUri = false;

                // GetElementsByTagName matches by qualified name, prefix included, and Item(0) is
                // null when nothing matches. The .Attributes call then throws, and the catch below
                // converts that into an ApplicationException.
                XmlAttributeCollection rpsAttributes = (doc.GetElementsByTagName(tagAssinar).Item(0)).Attributes;

                if (rpsAttributes != null)
                {
                    foreach (XmlAttribute attr in rpsAttributes)
                    {
                        if (attr.Name == "Id")
                        {
                            // With Id="rps1" the reference becomes "#rps1", so the digest covers
                            // only the element carrying that Id.
                            reference.Uri = "#" + attr.InnerText;
                            existUri = true;
                        }
                    }

                    if (!existUri)
                        reference.Uri = "";
                }
                else
                {
                    reference.Uri = "";
                }


                // The enveloped transform leaves the Signature element out of the digest, so
                // appending it to a signed element afterwards does not invalidate the digest. C14N
                // then canonicalizes what remains.
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                reference.AddTransform(new XmlDsigC14NTransform());

                var signedXml = new SignedXmlWithId(doc);

                signedXml.SigningKey = certificado.PrivateKey;

                signedXml.AddReference(reference);


                if (!string.IsNullOrEmpty(tagAssinar))
                {
                    var element = (XmlElement)doc.DocumentElement.GetElementsByTagName(tagAssinar)[0];
                    signedXml.SetElementToSign(element);
                }

                // The algorithms are set after AddReference. This still takes effect because the
                // Reference added above is the same object that ComputeSignature reads.
                signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
                reference.DigestMethod = SignedXml.XmlDsigSHA1Url;

                signedXml.ComputeSignature();

                // KeyInfo is attached after ComputeSignature. It is outside SignedInfo and not
                // covered by the signature, but GetXml still includes it.
                KeyInfo keyInfo = new KeyInfo();
                keyInfo.AddClause(new KeyInfoX509Data(certificado));

                signedXml.KeyInfo = keyInfo;

                XmlElement xmlDigitalSignature = signedXml.GetXml();

                // Name is the qualified name, so a prefixed root such as "p:EnviarLoteRpsEnvio"
                // does not equal "EnviarLoteRpsEnvio". Otherwise the first descendant with that
                // name receives the Signature, and a missing one throws at listAdd[0].
                if (doc.DocumentElement.Name.Equals(tagPrincipalAdicionar))
                    doc.DocumentElement.AppendChild(doc.ImportNode(xmlDigitalSignature, true));
                else
                {
                    XmlNodeList listAdd = doc.DocumentElement.GetElementsByTagName(tagPrincipalAdicionar);
                    listAdd[0].AppendChild(doc.ImportNode(xmlDigitalSignature, true));
                }

                return doc.OuterXml;
            }
            catch (Exception e)
            {
                // Every failure, including lookup errors, leaves as an ApplicationException
                // carrying only the original message text.
                throw new ApplicationException("Erro ao assinar XML: " + e.Message);
            }

        }


        /// <summary>
        /// Função que assina o XML enviado via parâmetro
        /// </summary>
        /// <param name="tagAssinar">Tag que deverá ser assinada no XML</param>
        /// <param name="tagPrincipalAdicionar">Tag que será adicionada ao XML a assinatura</param>
        /// <returns></returns>
        public string AssinarRpsWebIss(string tagAssinar, string tagPrincipalAdicionar)

        {
            // The result of this call is not used by the rest of the method.
            string sigAlgorithm = certificado.GetKeyAlgorithm().ToString();


            XmlDocument doc = new XmlDocument();
            // Whitespace is not preserved when loading, so the signed output lacks the input's
            // insignificant whitespace.
            doc.PreserveWhitespace = false;
            try
            {
                // Signs with a plain SignedXml and never sets SignatureMethod or DigestMethod, so
                // SignedXml's default algorithms apply. The Signature is always appended directly
                // to the root element.
                doc.LoadXml(_xmlAssinar);


                // Cria um objeto SignedXml.
                SignedXml signedXml = new SignedXml(doc);
                // Adicionando a chave privada para assinar o XML
                signedXml.SigningKey = certificado.PrivateKey;
                // Criando o objeto Reference.
                Reference reference = new Reference();

                // Item(0) is null when tagAssinar matches nothing, and the resulting
                // NullReferenceException passes straight to the caller because only
                // CryptographicException is caught.
                XmlAttributeCollection _Uri = doc.GetElementsByTagName(tagAssinar).Item(0).Attributes;
                foreach (XmlAttribute _atributo in _Uri)
                {
                    if (_atributo.Name == "Id")
                        reference.Uri = "#" + _atributo.InnerText;
                }

                // Reference.Uri stays null when the element has no attribute named exactly "Id"
                // (case-sensitive); an empty string then signs the whole document.
                if (reference.Uri == null)
                    reference.Uri = String.Empty;


                // Adiciona uma transformação que elimina qualquer assinatura existente.
                var env = new XmlDsigEnvelopedSignatureTransform();
                reference.AddTransform(env);

                var c14 = new XmlDsigC14NTransform();
                reference.AddTransform(c14);

                // Adiciona a referencia a signedXml.
                signedXml.AddReference(reference);

                // Adicionando a chave publica na assinatura, necessário para o emissor verificar 
                // o certificado digital é valido

                var keyInfo = new KeyInfo();

                keyInfo.AddClause(new KeyInfoX509Data(certificado));
                signedXml.KeyInfo = keyInfo;
                // Here KeyInfo is set before ComputeSignature; it ends up in the output either way
                // since it is not part of SignedInfo.
                signedXml.ComputeSignature();

                // Captura a representação do XML da digital signature e a insere no documento a ser assinado
                XmlElement xmlDigitalSignature = signedXml.GetXml();

                // Adicionando o nó <signature> no xml notaFiscal    

                doc.DocumentElement.AppendChild(doc.ImportNode(xmlDigitalSignature, true));
                XmlDocument docNotaFiscal = new XmlDocument();
                docNotaFiscal.PreserveWhitespace = false;
                docNotaFiscal = doc;
                
                // docNotaFiscal refers to doc itself after the assignment above, so this is the
                // signed document's serialization.
                return docNotaFiscal.OuterXml;
            }
            catch (CryptographicException e3)
            {
                throw e3;
            }

        }


        /// <summary>
        /// Método para assinar digitalmente as RPS para prefeituras que utilizam o webservice da GINFES
        /// </summary>
        /// <param name="tagAssinar">Tag que deverá ser assinada no XML</param>
        /// <param name="elementName">Tag que será adicionada na assinatura </param>
        /// <returns></returns>
        public int AssinarRpsGinfes(string tagAssinar, string elementName)
        {
            // Status codes returned: 0 success, 1 failure before loading the XML, 3 XML could not
            // be loaded, 4 tag absent, 5 tag appears more than once, 7 signing failed. On 0 the
            // signed document is read through XMLStringAssinado. On the other codes,
            // MensagemResultado holds the reason.
            int retorno = 0;
            XmlDocument doc;

            try
            {
                // Recupera o provedor de criptografia do objeto x509Certificate2                
                string sigAlgorithm = certificado.GetKeyAlgorithm().ToString();

                // Cria o objeto XmlDocument que representa o documento XML a ser assinado.
                doc = new XmlDocument();
                doc.PreserveWhitespace = false;

                try
                {
                    doc.LoadXml(_xmlAssinar);

                    // Counted over the whole document by qualified name. Example: a lot with two
                    // Rps elements and tagAssinar "Rps" gives 2, and the method returns 5 without
                    // signing.
                    int nodes = doc.GetElementsByTagName(tagAssinar).Count;

                    if (nodes == 0)
                    {
                        msgResultado = "A tag de assinatura " + tagAssinar + " inexiste";
                        retorno = 4;
                    }
                    else if (nodes > 1)
                    {
                        msgResultado = "A tag de assinatura " + tagAssinar + " não é unica";
                        retorno = 5;
                    }
                    else
                    {
                        try
                        {
                            // Cria um objeto SignedXml.
                            SignedXmlWithId signedXml = new SignedXmlWithId(doc);

                            // Adicionando a chave privada para assinar o XML
                            signedXml.SigningKey = certificado.PrivateKey;


                            // Criando o objeto Reference.
                            Reference reference = new Reference();

                            // Exactly one match is guaranteed by the count checks above, so
                            // Item(0) is the single tagAssinar element.
                            XmlAttributeCollection _Uri = doc.GetElementsByTagName(tagAssinar).Item(0).Attributes;

                            foreach (XmlAttribute _atributo in _Uri)
                            {
                                if (_atributo.Name == "Id")
                                {
                                    reference.Uri = "#" + _atributo.InnerText;
                                }
                            }

                            // No "Id" attribute leaves Uri null; the empty string makes the
                            // reference cover the whole document.
                            if (reference.Uri == null)
                            {
                                reference.Uri = String.Empty;
                            }

                            // Adiciona uma transformação que elimina qualquer assinatura existente.
                            var env = new XmlDsigEnvelopedSignatureTransform();
                            reference.AddTransform(env);

                            var c14 = new XmlDsigC14NTransform();
                            reference.AddTransform(c14);

                            // Adiciona a referencia a signedXml.
                            signedXml.AddReference(reference);


                            // Adicionando a chave publica na assinatura, necessário para o emissor verificar 
                            // o certificado digital é valido
                            var keyInfo = new KeyInfo();
                            keyInfo.AddClause(new KeyInfoX509Data(certificado));

                            signedXml.KeyInfo = keyInfo;

                            // elementName goes to SetElementToSign of SignedXmlWithId; an empty
                            // elementName skips that call.
                            if (!String.IsNullOrEmpty(elementName))
                            {
                                XmlElement element = (XmlElement)doc.DocumentElement.GetElementsByTagName(elementName)[0];
                                signedXml.SetElementToSign(element);

                            }

                            signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
                            reference.DigestMethod = SignedXml.XmlDsigSHA1Url;


                            // Computa a assinatura do XML.                           
                            signedXml.ComputeSignature();

                            // Captura a representação do XML da digital signature e a insere no documento a ser assinado
                            XmlElement xmlDigitalSignature = signedXml.GetXml();

                            // Adicionando o nó <signature> no XML enviado pelo usuario
                            doc.DocumentElement.AppendChild(doc.ImportNode(xmlDigitalSignature, true));

                            // XMLDoc ends up referring to doc itself; it is only assigned on the
                            // success path, which is what XMLStringAssinado later serializes.
                            XMLDoc = new XmlDocument();
                            XMLDoc.PreserveWhitespace = false;
                            XMLDoc = doc;
                        }
                        catch (Exception e2)
                        {
                            // Any exception from building or computing the signature lands here as
                            // code 7, and XMLDoc is left untouched.
                            Console.WriteLine(e2.Message);
                            msgResultado = "Erro: Ao assinar o documento - " + e2.Message;
                            retorno = 7;
                        }

                    }
                }
                catch (Exception e1)
                {
                    // Reached mainly when LoadXml rejects _xmlAssinar, since signing errors are
                    // caught by the inner handler first.
                    Console.WriteLine(e1.Message);
                    msgResultado = "3 - XML mal formado " + e1.Message;
                    retorno = 3;
                }
            }
            catch (Exception e)
            {
                // Catches what escapes before the document is loaded, such as the certificate
                // key-algorithm call, and reports it as code 1.
                Console.WriteLine(e.Message);
                msgResultado = "Erro: Problema ao acessar o certificado digital - " + e.Message;
                retorno = 1;
            }

            return retorno;

        }


        /// <summary>
        /// Obtem o XML resultado da assinatura
        /// </summary>
        public string XMLStringAssinado
        {
            // XMLDoc is set only by a successful AssinarRpsGinfes, so read this only after that
            // method returned 0. Before that it is null and this getter throws. The other signing
            // methods never update it.
            get { return XMLDoc.OuterXml; }
        }

        /// <summary>
        /// Obtem a mensagem resultante do processo de assinatura
        /// </summary>
        public string MensagemResultado
        {
            // Written only on the failure paths of AssinarRpsGinfes; it stays null until one of
            // them runs.
            get { return msgResultado; }
        }


        #region Assinatura Modelo V2_04

        /// <summary>
        /// Same as ObtemRpsSemAssinatura(string) but with a caller-chosen namespace, defaulting to
        /// the GISS v2_04 lot namespace. Rps must be a direct child of the root.
        /// </summary>
        public static string ObtemRpsSemAssinaturaV204(string xmlRps, string xmlns = "http://www.giss.com.br/enviar-lote-rps-envio-v2_04.xsd")

        {

            XDocument xml = XDocument.Parse(xmlRps);

            var rps = xml.Root.Element(XName.Get("Rps", xmlns));

            if (rps == null)

                throw new Exception("Não foi possível localizar a tag RPS no xml enviado");

            var signature = rps.Element(XName.Get("Signature", "http://www.w3.org/2000/09/xmldsig#"));

            if (signature != null)
            {
                signature.Remove();
            }

            return xml.ToString();

        }
        public static string ObtemLoteSemAssinaturaV204(string xmlLote, string xmlns = "http://www.giss.com.br/enviar-lote-rps-envio-v2_04.xsd")

        {

            XDocument xml = XDocument.Parse(xmlLote);

            // The throw expression after ?? raises the exception as soon as no LoteRps sits
            // directly under the root in the given namespace.
            var loterps = xml.Root.Element(XName.Get("LoteRps", xmlns))??  throw new Exception("Não foi possível localizar a tag LoteRps no xml enviado");

            var assinatura = loterps.Element(XName.Get("Signature", "http://www.w3.org/2000/09/xmldsig#"));

            if (assinatura != null) assinatura.Remove();

            return xml.ToString();
        }

        /// <summary>
        /// Has no try/catch, so lookup and cryptographic errors reach the caller unchanged. The Id
        /// is looked up on the first tagAssinar element in the tipos namespace, matched by local
        /// name. SetElementToSign and the Signature target use other lookups below.
        /// </summary>
        public string AssinarCancelamentoGissOnLineV204(string tagAssinar, string tagPrincipalAdicionar)

        {

            bool existUri = false;
            string xmlns_pedidoCancelamento = "http://www.giss.com.br/cancelar-nfse-envio-v2_04.xsd";
            string xmlns_tipos = "http://www.giss.com.br/tipos-v2_04.xsd";
            XmlDocument doc = new();
            doc.LoadXml(_xmlAssinar);

            Reference reference = new();

            // Item(0) is null when no tagAssinar element exists in the tipos namespace, and
            // reading .Attributes then throws.
            XmlAttributeCollection rpsAttributes = (doc.GetElementsByTagName(tagAssinar,xmlns_tipos).Item(0)).Attributes;

            foreach (XmlAttribute attr in rpsAttributes)

            {

                if (attr.Name == "Id")

                {

                    reference.Uri = "#" + attr.InnerText;

                    existUri = true;

                }
            }

            // Without an "Id" attribute the empty URI signs the whole document.
            if (!existUri) reference.Uri = string.Empty;

            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());

            reference.AddTransform(new XmlDsigC14NTransform());

            SignedXmlWithId signedXml = new(doc) { SigningKey = certificado.PrivateKey };

            signedXml.AddReference(reference);


            if (!string.IsNullOrEmpty(tagAssinar))

            {

                // This lookup is by qualified name with no namespace, unlike the namespace-aware
                // lookup above.
                XmlElement element = (XmlElement)doc.DocumentElement.GetElementsByTagName(tagAssinar)[0];

                signedXml.SetElementToSign(element);

            }

            signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;

            reference.DigestMethod = SignedXml.XmlDsigSHA1Url;

            signedXml.ComputeSignature();

            KeyInfo keyInfo = new();

            keyInfo.AddClause(new KeyInfoX509Data(certificado));

            signedXml.KeyInfo = keyInfo;

            XmlElement xmlDigitalSignature = signedXml.GetXml();

            // A root whose qualified name equals tagPrincipalAdicionar takes the Signature.
            // Otherwise the first element with that local name in the cancellation-request
            // namespace does, and none found throws at listAdd[0].
            if (doc.DocumentElement.Name.Equals(tagPrincipalAdicionar))

                doc.DocumentElement.AppendChild(doc.ImportNode(xmlDigitalSignature, true));

            else

            {

                XmlNodeList listAdd = doc.DocumentElement.GetElementsByTagName(tagPrincipalAdicionar, xmlns_pedidoCancelamento)
                ;

                listAdd[0].AppendChild(doc.ImportNode(xmlDigitalSignature, true));

            }

            return doc.OuterXml;

        }

        /// <summary>
        /// With xmlNamespace null, elements are found by qualified name. With a namespace, they are
        /// found by local name in that namespace. The Signature is appended to the target element
        /// or, if none is found, to the root. The result is written through an XmlWriter rather
        /// than taken from OuterXml.
        /// </summary>
        public string AssinarXmlGissOnLineV204(string tagAssinar, string tagPrincipalAdicionar, string xmlNamespace = null)

        {

            // The result of this call is not used by the rest of the method.
            string sigAlgorithm = certificado.GetKeyAlgorithm().ToString();

            XmlDocument doc = new() { PreserveWhitespace = false };

            try

            {

                doc.LoadXml(_xmlAssinar);

                SignedXml signedXml = new SignedXml(doc) { SigningKey = certificado.PrivateKey };

                Reference reference = new();

                XmlAttributeCollection _Uri;



                // Item(0) is null when tagAssinar is not found, and the .Attributes call then
                // throws; only CryptographicException is caught below.
                if (xmlNamespace == null)

                    _Uri = doc.GetElementsByTagName(tagAssinar).Item(0).Attributes;

                else

                    _Uri = doc.GetElementsByTagName(tagAssinar, xmlNamespace).Item(0).Attributes;



                foreach (XmlAttribute _atributo in _Uri)

                {

                    if (_atributo.Name == "Id")

                        reference.Uri = "#" + _atributo.InnerText;

                }

                // No "Id" attribute leaves Uri null; the empty string makes the reference cover
                // the whole document.
                if (reference.Uri == null) reference.Uri = string.Empty;

                // Adiciona transf que elimina assinatura existente.

                var env = new XmlDsigEnvelopedSignatureTransform();

                reference.AddTransform(env);

                var c14n = new XmlDsigC14NTransform();

                reference.AddTransform(c14n);



                signedXml.AddReference(reference);



                // Adci chave publica p/ validar cert valido

                var keyInfo = new KeyInfo();

                keyInfo.AddClause(new KeyInfoX509Data(certificado));

                signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;

                reference.DigestMethod = SignedXml.XmlDsigSHA1Url;

                signedXml.KeyInfo = keyInfo;

                signedXml.ComputeSignature();



                // Captura repres do XML da digital signature e insere

                XmlElement xmlDigitalSignature = signedXml.GetXml();

                // The root is compared by LocalName, so a prefixed root such as "p:EnviarLoteRps"
                // still matches "EnviarLoteRps".
                if (doc.DocumentElement.LocalName.Equals(tagPrincipalAdicionar))

                    doc.DocumentElement.AppendChild(doc.ImportNode(xmlDigitalSignature, true));

                else

                {

                    XmlNodeList listAdd = xmlNamespace == null
                        ? doc.DocumentElement.GetElementsByTagName(tagPrincipalAdicionar)
                        : doc.DocumentElement.GetElementsByTagName(tagPrincipalAdicionar, xmlNamespace);

                    // When no element named tagPrincipalAdicionar exists, the Signature falls back
                    // to the root instead of failing.
                    if (listAdd.Count > 0)

                        listAdd[0].AppendChild(doc.ImportNode(xmlDigitalSignature, true));

                    else

                        doc.DocumentElement.AppendChild(doc.ImportNode(xmlDigitalSignature, true));

                }

                XmlDocument docnFiscal = new() { PreserveWhitespace = false };

                MemoryStream msDeclaracao = new();

                XmlWriterSettings xmlsettings = new()

                {

                    Encoding = Encoding.UTF8,

                    ConformanceLevel = ConformanceLevel.Document,

                    Indent = true

                };


                string XmlAssinado = string.Empty;

                // The writer is created from the stream alone, so it uses XmlWriter's default
                // settings.
                using (XmlWriter writer = XmlWriter.Create(msDeclaracao))

                {

                    doc.Save(writer);

                    // Flush pushes the writer's buffered output into the stream; without it the
                    // read below could miss the end of the document.
                    writer.Flush();

                    StreamReader Reader = new StreamReader(msDeclaracao);

                    // Writing left the position at the end of the stream; rewinding to 0 lets
                    // ReadToEnd return the whole document.
                    msDeclaracao.Seek(0, SeekOrigin.Begin);

                    XmlAssinado = Reader.ReadToEnd();

                }



                return XmlAssinado;

            }

            catch (CryptographicException e3)

            {

                throw e3;
            }
        }

        #endregion Assinatura Modelo V2_04

        /// <summary>
        /// Ajustado a assinatura do LoteRPS disponibilizado pela Gissonline<br></br>
        /// Exemplo a correção do item 2.4.2- Assinar <br></br>Ajuste da assinatura de Teste_NFSe_envioEmLote 
        /// </summary>
        /// <param name="tagAssinatura"></param>
        /// <param name="tagAtributoId"></param> 
        /// <param name="idAtributeName"></param>
        /// <param name="xmlns"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public string AssinarXmlGissOnLineV204A(string tagAssinatura, string tagAtributoId, string idAtributeName = "", string xmlns = "")
        {            

            // Adds at most one Signature, appended to the first tagAssinatura element that has a
            // child named tagAtributoId, or any child in same-tag mode. The Id is read from that
            // child, or from the element itself when both tag names match. An empty tagAssinatura
            // returns the reparsed input unsigned.
            try
            {

                XmlDocument xDoc = new XmlDocument { PreserveWhitespace = false };
                xDoc.LoadXml(_xmlAssinar);

                if (!string.IsNullOrEmpty(tagAssinatura))
                {
                    // Lookups use local name plus namespace; with the default xmlns "" only
                    // elements in no namespace match.
                    if (xDoc.GetElementsByTagName(tagAssinatura, xmlns).Count == 0)
                        throw new Exception("A tag para assinatura " + tagAssinatura + " não existe no XML");

                    if (xDoc.GetElementsByTagName(tagAtributoId, xmlns).Count == 0)
                        throw new Exception("A tag contendo o ID para assinatura " + tagAtributoId + " não existe no XML");

                   
                    XmlNodeList nodeAssinatura = xDoc.GetElementsByTagName(tagAssinatura, xmlns);
                    bool hasIdInSignatureTag = false;

                    if (!String.IsNullOrWhiteSpace(tagAssinatura) && !String.IsNullOrWhiteSpace(tagAtributoId))
                    {
                        // Case-insensitive and trimmed: "InfRps" and " infrps" count as the same
                        // tag.
                        hasIdInSignatureTag = tagAssinatura.ToLower().Trim() == tagAtributoId.ToLower().Trim();
                    }

                    foreach (XmlNode node in nodeAssinatura)
                    {
                        // When tagAssinatura and tagAtributoId name the same tag, every child
                        // passes this test. The Id is then read from the first matching element
                        // itself, not from its children.
                        foreach (XmlNode childNode in node.ChildNodes)
                        {
                            if (!hasIdInSignatureTag)
                            {
                                // Unlike the check above, this comparison is exact and
                                // case-sensitive against the child's LocalName.
                                if (!childNode.LocalName.Equals(tagAtributoId))
                                {
                                    continue;
                                }
                            }

                            Reference reference = new Reference
                            {
                                Uri = ""
                            };

                            XmlElement xmlCur = (XmlElement)(hasIdInSignatureTag ? node : childNode);

                            // idAtributeName is a parameter, and once "Id" or "id" is picked here
                            // it stays set. "Id" is preferred when both exist.
                            if (string.IsNullOrEmpty(idAtributeName))
                            {
                                if (xmlCur.GetAttributeNode("Id") != null)
                                {
                                    idAtributeName = "Id";
                                }
                                else if (xmlCur.GetAttributeNode("id") != null)
                                    idAtributeName = "id";
                            }

                            // If the chosen attribute is missing, Uri stays "" and the signature
                            // covers the whole document.
                            if (xmlCur.GetAttributeNode(idAtributeName) != null)
                            {
                                reference.Uri = "#" + xmlCur.GetAttributeNode(idAtributeName).Value;
                            }

                            // Cria um objeto SignedXml
                            SignedXml signedXml = new SignedXml(xDoc);


                            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                            reference.AddTransform(new XmlDsigC14NTransform());
                            
                            // Adicionando a chave privada para assinar o XML
                            signedXml.SigningKey = certificado.PrivateKey;
                            signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;

                            reference.DigestMethod = SignedXml.XmlDsigSHA1Url;


                            // Adiciona a referencia a signedXml.
                            signedXml.AddReference(reference);

                            // Adicionando a chave publica na assinatura, necessário para o emissor verificar 
                            // o certificado digital é valido
                            var keyInfo = new KeyInfo();
                            keyInfo.AddClause(new KeyInfoX509Data(certificado));

                            signedXml.KeyInfo = keyInfo;
                           

                            // Computa a assinatura do XML.                           
                            signedXml.ComputeSignature();

                            // Captura a representação do XML da digital signature e a insere no documento a ser assinado
                            XmlElement xmlDigitalSignature = signedXml.GetXml();

                            // Adicionando o nó <signature> no XML enviado pelo usuario
                            node.AppendChild(xDoc.ImportNode(xmlDigitalSignature, true));
                            // Setting the flag makes the outer loop stop too, so only one
                            // Signature is added. The break leaves node.ChildNodes before the
                            // Signature just appended to node could be visited. If no node yields
                            // a matching child, the document is returned unsigned.
                            hasIdInSignatureTag = true;
                            break;
                        }

                        if (hasIdInSignatureTag)
                        {
                            break;
                        }
                    }
                }

                return xDoc.OuterXml;
            }
            catch (Exception ex)
            {
                // Any failure, including the missing-tag checks, is rethrown as a plain Exception
                // carrying only the message text.
                throw new Exception(ex.Message);
            }
        }


    }
}
