/*
 * Signs an XML document with an X.509 certificate as XML-DSig over the whole document, and
 * provides a static helper that strips the signature from an RPS element. An instance holds the
 * certificate and the XML string. AssinarMensagemXml hands both tag names to SignXmlFile, which
 * reparses the string and drops an earlier Signature element. It then signs with an empty
 * reference URI and appends the new Signature under the root or a named element.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;


namespace MelleVik.Aplicacao.NFSe.Schema
{
    public class AssinadorXMLNFSeSaoPaulo
    {
        private readonly X509Certificate2 certificado;
        private string _xmlAssinar;

        public AssinadorXMLNFSeSaoPaulo(X509Certificate2 _certificado, string xml)
        {
            certificado = _certificado;
            _xmlAssinar = xml;

        }

        /// <summary>
        /// RPS is looked up in no namespace and only among the root's direct children; the returned
        /// text has no XML declaration.
        /// </summary>
        public static string ObtemRpsSemAssinatura(string xmlRps)

        {

            XDocument xml = XDocument.Parse(xmlRps);

            var rps = xml.Root.Element(XName.Get("RPS"));

            if (rps == null) throw new Exception("Não foi possível localizar a tag RPS no xml enviado");

            var signature = rps.Element(XName.Get("Signature", "http://www.w3.org/2000/09/xmldsig#"));

            if (signature != null) signature.Remove();

            return xml.ToString();
        }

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
        /// No exception handling here: a missing tag or a signing error reaches the caller as
        /// thrown, and AssinarMensagemXml only rethrows cryptographic ones.
        /// </summary>
        private string SignXmlFile(string tagAssinar, string tagPrincipalAdicionar)
        {

            var doc = new XmlDocument();

            doc.LoadXml(_xmlAssinar);


            // Matched by qualified name "Signature", so only the first unprefixed Signature
            // anywhere under the root is removed before re-signing.
            XmlNodeList assinatura = doc.DocumentElement.GetElementsByTagName("Signature");

            if (assinatura != null && assinatura.Count > 0)

            {
                XmlNode nodeAssinatura = assinatura.Item(0);

                nodeAssinatura.ParentNode.RemoveChild(nodeAssinatura);

            }


            var reference = new Reference();


            // A non-empty tagAssinar must name an existing element, or .Attributes on a null
            // Item(0) throws.
            XmlAttributeCollection rpsAttributes = string.IsNullOrEmpty(tagAssinar) ? null : (doc.GetElementsByTagName(tagAssinar).Item(0)).Attributes;

            // The URI is always empty, so the digest covers the whole document minus the
            // Signature, via the enveloped transform.
            reference.Uri = string.Empty;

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

            signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;

            reference.DigestMethod = SignedXml.XmlDsigSHA1Url;

            signedXml.ComputeSignature();

            KeyInfo keyInfo = new KeyInfo();

            keyInfo.AddClause(new KeyInfoX509Data(certificado));

            signedXml.KeyInfo = keyInfo;

            XmlElement xmlDigitalSignature = signedXml.GetXml();

            // An empty tagPrincipalAdicionar puts the Signature under the root; otherwise the
            // first element with that qualified name must exist, or listAdd[0] throws.
            if (string.IsNullOrEmpty(tagPrincipalAdicionar))

            {

                doc.DocumentElement.AppendChild(doc.ImportNode(xmlDigitalSignature, true));

            }

            else

            {

                XmlNodeList listAdd = doc.DocumentElement.GetElementsByTagName(tagPrincipalAdicionar);

                listAdd[0].AppendChild(doc.ImportNode(xmlDigitalSignature, true));

            }

            return doc.OuterXml;              

        }
    }
}
