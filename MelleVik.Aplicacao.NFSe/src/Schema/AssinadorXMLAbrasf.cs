/*
 * Removes XML-DSig signatures from, and adds them to, service-invoice XML for several layouts. The
 * static methods parse the text with LINQ to XML, find one batch or RPS element under the root in
 * a fixed namespace, and drop its direct Signature child before returning reformatted text. The
 * instance methods share the certificate and XML text stored by the constructor. Each reloads that
 * text into a fresh XmlDocument and builds one Reference to the first element with a given tag
 * name, using its identifier attribute when present. It then signs with the certificate's private
 * key, puts the certificate in KeyInfo and inserts the Signature element. Variants differ in
 * attribute casing, forced algorithms, insertion point, extra transform or key data, and how the
 * result is serialized.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using Reference = System.Security.Cryptography.Xml.Reference;
using SignedXml = System.Security.Cryptography.Xml.SignedXml;
using System.Collections.Generic;

namespace MelleVik.Aplicacao.NFSe.Schema
{
    public class AssinadorXMLAbrasf
    {
        /// <summary>
        /// Certificate whose private key signs and whose X.509 data is placed in the KeyInfo of
        /// every Signature produced here.
        /// </summary>
        private readonly X509Certificate2 certificado;
        /// <summary>
        /// Unsigned XML text. Every signing method parses it afresh, so repeated calls on one
        /// instance each start from the original and never stack signatures.
        /// </summary>
        private readonly string _xmlAssinar;

        public AssinadorXMLAbrasf(X509Certificate2 certificado, string xml)
        {
            this.certificado = certificado;
            _xmlAssinar = xml;
        }

        /// <summary>
        /// Only a Signature that is a direct child of the root's first Rps is removed; deeper
        /// signatures, or those on later Rps elements, stay. XDocument.ToString returns re-indented
        /// text without an XML declaration.
        /// </summary>
        public static string ObtemRpsSemAssinatura(string xmlRps)
        {
            var doc = XDocument.Parse(xmlRps);
            var rps = doc.Root.Element(XName.Get("Rps", "http://www.abrasf.org.br/nfse.xsd"));

            // A missing Rps under the root is the only failure given a message; an absent
            // Signature is not an error and the text is returned reformatted.
            if (rps == null)
            {
                throw new Exception("Não foi possível localizar a tag RPs no xml enviado");
            }
            var signature = rps.Element(XName.Get("Signature", "http://www.w3.org/2000/09/xmldsig#"));

            if (signature != null)
            {
                signature.Remove();
            }
            return doc.ToString();
        }

        /// <summary>
        /// Walks root, LoteRps, ListaRps, Rps, InfDeclaracaoPrestacaoServico, taking only the first
        /// match at each level, then removes the Signature sitting directly under that Rps.
        /// </summary>
        public static string ObtemRpsSemAssinaturaV202(string xmlRps)
        {
            var doc = XDocument.Parse(xmlRps);

            const string xmlns = "http://www.abrasf.org.br/nfse.xsd";

            // Only the last step is null-checked: if LoteRps, ListaRps or Rps is absent, the next
            // Element call throws NullReferenceException instead of the message below.
            var loteRps = doc.Root.Element(XName.Get("LoteRps", xmlns));
            var listaRps = loteRps.Element(XName.Get("ListaRps", xmlns));
            var rps = listaRps.Element(XName.Get("Rps", xmlns));
            var infdecpresc = rps.Element(XName.Get("InfDeclaracaoPrestacaoServico", xmlns));

            if (infdecpresc == null)
            {
                throw new Exception("Não foi possível localizar a tag infDeclaracaoPrestacao no xml enviado");
            }

            // The signature is looked up on the Rps element, not inside
            // InfDeclaracaoPrestacaoServico; that inner element is only required to exist.
            var signature = rps.Element(XName.Get("Signature", "http://www.w3.org/2000/09/xmldsig#"));

            if (signature != null)
            {
                signature.Remove();
            }
            return doc.ToString();
        }

        /// <summary>
        /// Removes the Signature directly under the root's first LoteRps in the nfse.xsd namespace
        /// and returns re-indented text without a declaration.
        /// </summary>
        public static string ObtemLoteSemAssinatura(string xmlLote)
        {
            const string Padrao = "http://www.abrasf.org.br/nfse.xsd";
            const string Assinatura = "http://www.w3.org/2000/09/xmldsig#";

            var doc = XDocument.Parse(xmlLote);

            var loteRps = doc.Root.Element(XName.Get("LoteRps", Padrao));

            if (loteRps == null)
            {
                throw new Exception("Não foi possível localizar a tag LoteRps no xml enviado");
            }

            // Element searches children only, so a Signature placed at the root level or deeper
            // inside LoteRps is left in place.
            var assinatura = loteRps.Element(XName.Get("Signature", Assinatura));

            if (assinatura != null)
            {
                assinatura.Remove();
            }

            return doc.ToString();
        }

        /// <summary>
        /// Uses the same namespace, lookup and removal as ObtemLoteSemAssinatura and gives the same
        /// result for the same input.
        /// </summary>
        public static string ObterLoteSemAssinaturaDSFGinfes(string xmlLote)
        {
            var doc = XDocument.Parse(xmlLote);

            const string xmlns = "http://www.abrasf.org.br/nfse.xsd";

            var loteRps = doc.Root.Element(XName.Get("LoteRps", xmlns));

            if (loteRps == null)
            {
                throw new Exception("Não foi possível localizar a tag LoteRps no xml enviado");
            }

            var assinatura = loteRps.Element(XName.Get("Signature", "http://www.w3.org/2000/09/xmldsig#"));

            if (assinatura != null)
            {
                assinatura.Remove();
            }
            return doc.ToString();
        }

        /// <summary>
        /// Same removal, but LoteRps must carry this method's own schema namespace; a LoteRps in
        /// any other namespace counts as missing and throws.
        /// </summary>
        public static string ObterLoteSemAssinaturaIssNet(string xmlLote)
        {
            var doc = XDocument.Parse(xmlLote);

            var loteRps = doc.Root.Element(XName.Get("LoteRps", "http://www.issnetonline.com.br/webserviceabrasf/vsd/servico_enviar_lote_rps_envio.xsd"));

            if (loteRps == null)
            {
                throw new Exception("Não foi possível localizar a tag LoteRps no xml enviado");
            }

            var assinatura = loteRps.Element(XName.Get("Signature", "http://www.w3.org/2000/09/xmldsig#"));

            if (assinatura != null)
            {
                assinatura.Remove();
            }
            return doc.ToString();
        }

        /// <summary>
        /// Accepts LoteRps either in its schema namespace or with no namespace at all, trying the
        /// qualified name first.
        /// </summary>
        public static string ObterLoteSemAssinaturaSimpliss(string xmlLote)
        {
            //<LoteRps Id="lote1" versao="1.0.0">
            //<LoteRps Id="lote1">
            const string xmlns = "http://www.sistema.com.br/Nfse/arquivos/nfse_3.xsd";
            const string Assinatura = "http://www.w3.org/2000/09/xmldsig#";

            var doc = XDocument.Parse(xmlLote);
            var loteRps = doc.Root.Element(XName.Get("LoteRps", xmlns));
            if (loteRps == null)
            {
                // The one-argument XName.Get has an empty namespace, so this matches only an
                // unqualified LoteRps; one in a third namespace still throws.
                loteRps = doc.Root.Element(XName.Get("LoteRps"));
                if (loteRps == null) throw new Exception("Não foi possível localizar a tag LoteRps no xml enviado");
            }
            var assinatura = loteRps.Element(XName.Get("Signature", Assinatura));

            if (assinatura != null)
            {
                assinatura.Remove();
            }
            return doc.ToString();
        }

        /// <summary>
        /// Despite its name, uriAssinatura is passed on as the tag name of the element to sign, not
        /// as a URI. A CryptographicException is caught and thrown again; other exceptions pass
        /// through unchanged.
        /// </summary>
        public string AssinarMensagemXml(string uriAssinatura, string tagPrincipalAdicionar)
        {
            try
            {
                var xml = SignXmlFile(uriAssinatura, tagPrincipalAdicionar);
                return xml;
            }
            catch (CryptographicException e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Same wrapper around SignXmlFileSha1, which forces only the signature method and leaves
        /// the reference digest at the Reference default.
        /// </summary>
        public string AssinarMensagemXmlSha1(string uriAssinatura, string tagPrincipalAdicionar)
        {
            try
            {
                var xml = SignXmlFileSha1(uriAssinatura, tagPrincipalAdicionar);
                return xml;
            }
            catch (CryptographicException e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Signs the first element named tagAssinar and appends the Signature to the root or to the
        /// first element named tagPrincipalAdicionar. Both names are compared as qualified names,
        /// prefix included.
        /// </summary>
        private string SignXmlFile(string tagAssinar, string tagPrincipalAdicionar)
        {
            var flag = false;
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(_xmlAssinar);

            var reference = new Reference();
            //Primeiro elemento com tag de assinatura
            var attributeCollection = xmlDoc.GetElementsByTagName(tagAssinar).Item(0).Attributes;
            foreach (XmlAttribute item in attributeCollection)
            {
                // Name is the qualified name and the comparison is case-sensitive, so only an
                // attribute written exactly Id sets the flag. Example: Id="lote1" gives Uri
                // "#lote1"; id="lote1" or a prefixed Id leaves the flag false.
                if (item.Name == "Id")
                {
                    reference.Uri = "#" + item.InnerText;
                    flag = true;
                }
            }
            // An empty Uri makes the reference cover the whole document instead of one element.
            if (!flag)
                reference.Uri = string.Empty;

            // The enveloped transform drops the Signature from the digested content, which matters
            // whenever it ends up inside the referenced node. C14N then fixes the byte form that
            // is hashed.
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            reference.AddTransform(new XmlDsigC14NTransform());

            // GetRSAPrivateKey returns null when the certificate has no RSA private key;
            // SigningKey is then null and ComputeSignature throws a CryptographicException.
            var chave = certificado.GetRSAPrivateKey();
            var signedXml = new SignedXmlWithId(xmlDoc) { SigningKey = chave };
            signedXml.AddReference(reference);
            if (!string.IsNullOrEmpty(tagAssinar))
            {
                // This searches only descendants of the root, unlike the document-wide search
                // above. If tagAssinar names the root itself, the element found here is null.
                var element = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName(tagAssinar).Item(0);
                signedXml.SetElementToSign(element);
            }
            // Algorithms are set after AddReference but before ComputeSignature. This works
            // because the same Reference object added above is read when the digest is computed.
            signedXml.SignedInfo.SignatureMethod = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
            reference.DigestMethod = "http://www.w3.org/2000/09/xmldsig#sha1";
            signedXml.ComputeSignature();

            // KeyInfo is attached after signing. The reference does not cover it, so the signature
            // value stays the same, and GetXml still includes it in the output.
            var keyInfo = new KeyInfo();
            keyInfo.AddClause(new KeyInfoX509Data(certificado));
            signedXml.KeyInfo = keyInfo;

            var xmlDigitalSignature = signedXml.GetXml();

            // Name includes any prefix, so a root written as ns:Tag does not equal Tag and falls
            // through to the descendant search.
            if (xmlDoc.DocumentElement.Name.Equals(tagPrincipalAdicionar))
                xmlDoc.DocumentElement.AppendChild(xmlDoc.ImportNode(xmlDigitalSignature, true));
            else
            {
                // If no descendant has this name, rpsList[0] is null and AppendChild throws
                // NullReferenceException. ImportNode is used because AppendChild accepts only
                // nodes owned by xmlDoc.
                XmlNodeList rpsList = xmlDoc.DocumentElement.GetElementsByTagName(tagPrincipalAdicionar);
                //recebe somente o primeiro nó pois somente este deve receber a assinatura
                rpsList[0].AppendChild(xmlDoc.ImportNode(xmlDigitalSignature, true));
            }

            return xmlDoc.OuterXml;
        }

        /// <summary>
        /// Same steps as SignXmlFile except that SignatureMethod is set before AddReference and
        /// DigestMethod is never assigned, so the digest follows the Reference default.
        /// </summary>
        private string SignXmlFileSha1(string tagAssinar, string tagPrincipalAdicionar)
        {
            var flag = false;
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(_xmlAssinar);

            var reference = new Reference();
            //Primeiro elemento com tag de assinatura
            var attributeCollection = xmlDoc.GetElementsByTagName(tagAssinar).Item(0).Attributes;
            foreach (XmlAttribute item in attributeCollection)
            {
                if (item.Name == "Id")
                {
                    reference.Uri = "#" + item.InnerText;
                    flag = true;
                }
            }
            if (!flag)
                reference.Uri = string.Empty;

            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            reference.AddTransform(new XmlDsigC14NTransform());

            var chave = certificado.GetRSAPrivateKey();
            var signedXml = new SignedXmlWithId(xmlDoc) { SigningKey = chave };
            signedXml.SignedInfo.SignatureMethod = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
            signedXml.AddReference(reference);
            if (!string.IsNullOrEmpty(tagAssinar))
            {
                var element = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName(tagAssinar).Item(0);
                signedXml.SetElementToSign(element);
            }
            signedXml.ComputeSignature();

            var keyInfo = new KeyInfo();
            keyInfo.AddClause(new KeyInfoX509Data(certificado));
            signedXml.KeyInfo = keyInfo;

            var xmlDigitalSignature = signedXml.GetXml();

            if (xmlDoc.DocumentElement.Name.Equals(tagPrincipalAdicionar))
                xmlDoc.DocumentElement.AppendChild(xmlDoc.ImportNode(xmlDigitalSignature, true));
            else
            {
                XmlNodeList rpsList = xmlDoc.DocumentElement.GetElementsByTagName(tagPrincipalAdicionar);
                //recebe somente o primeiro nó pois somente este deve receber a assinatura
                rpsList[0].AppendChild(xmlDoc.ImportNode(xmlDigitalSignature, true));
            }

            return xmlDoc.OuterXml;
        }

        /// <summary>
        /// Calls SignXmlFile directly, without the exception wrapper; results and failures are the
        /// same.
        /// </summary>
        public string AssinarRpsWebIss(string tagAssinar, string tagPrincipalAdicionar)
        {
            return SignXmlFile(tagAssinar, tagPrincipalAdicionar);
        }

        /// <summary>
        /// Same sequence as SignXmlFile, but the identifier is read from a lowercase id attribute
        /// and the key comes from certificado.PrivateKey.
        /// </summary>
        public string AssinarRpsPublica(string tagAssinar, string tagPrincipalAdicionar)
        {
            var flag = false;
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(_xmlAssinar);

            var reference = new Reference();
            //Primeiro elemento com tag de assinatura
            var attributeCollection = xmlDoc.GetElementsByTagName(tagAssinar).Item(0).Attributes;
            foreach (XmlAttribute item in attributeCollection)
            {
                // Only lowercase id matches here. A document that uses Id is signed with an empty
                // Uri, covering the whole document.
                if (item.Name == "id")
                {
                    reference.Uri = "#" + item.InnerText;
                    flag = true;
                }
            }
            if (!flag) reference.Uri = string.Empty;

            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            reference.AddTransform(new XmlDsigC14NTransform());

            var signedXml = new SignedXmlWithId(xmlDoc) { SigningKey = certificado.PrivateKey };
            signedXml.AddReference(reference);
            if (!string.IsNullOrEmpty(tagAssinar))
            {
                var element = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName(tagAssinar).Item(0);
                signedXml.SetElementToSign(element);
            }
            signedXml.SignedInfo.SignatureMethod = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
            reference.DigestMethod = "http://www.w3.org/2000/09/xmldsig#sha1";
            signedXml.ComputeSignature();

            var keyInfo = new KeyInfo();
            keyInfo.AddClause(new KeyInfoX509Data(certificado));
            signedXml.KeyInfo = keyInfo;

            var xmlDigitalSignature = signedXml.GetXml();

            if (xmlDoc.DocumentElement.Name.Equals(tagPrincipalAdicionar))
                xmlDoc.DocumentElement.AppendChild(xmlDoc.ImportNode(xmlDigitalSignature, true));
            else
            {
                XmlNodeList rpsList = xmlDoc.DocumentElement.GetElementsByTagName(tagPrincipalAdicionar);
                //recebe somente o primeiro nó pois somente este deve receber a assinatura
                rpsList[0].AppendChild(xmlDoc.ImportNode(xmlDigitalSignature, true));
            }

            return xmlDoc.OuterXml;
        }

        /// <summary>
        /// Uses plain SignedXml, always appends the Signature to the root, and returns indented
        /// UTF-8 text with an XML declaration.
        /// </summary>
        public string AssinarRpsIssNet(string tagAssinar, string tagPrincipalAdicionar)
        {
            // With PreserveWhitespace false, insignificant whitespace is dropped on load, so both
            // the digested content and the returned text lose the input's layout.
            XmlDocument xml = new XmlDocument { PreserveWhitespace = false };
            try
            {
                xml.LoadXml(_xmlAssinar);
                var signedXml = new SignedXml(xml);
                signedXml.SigningKey = certificado.PrivateKey;

                var reference = new Reference();

                //Primeiro elemento com tag de assinatura
                XmlAttributeCollection attributeCollection = xml.GetElementsByTagName(tagAssinar).Item(0).Attributes;
                foreach (XmlAttribute item in attributeCollection)
                {
                    if (item.Name == "Id")
                        reference.Uri = "#" + item.InnerText;
                }
                // Reference.Uri starts as null, so null here means no Id attribute matched. The
                // empty string then references the whole document.
                if (reference.Uri == null) reference.Uri = string.Empty;

                var envelopedStransform = new XmlDsigEnvelopedSignatureTransform();
                reference.AddTransform(envelopedStransform);

                var xmlDsigC14NTransform = new XmlDsigC14NTransform();
                reference.AddTransform(xmlDsigC14NTransform);

                signedXml.AddReference(reference);

                var keyInfo = new KeyInfo();
                keyInfo.AddClause(new KeyInfoX509Data(certificado));
                signedXml.KeyInfo = keyInfo;

                // No SignatureMethod or DigestMethod is set, so both follow the SignedXml and
                // Reference defaults rather than the SHA-1 forced elsewhere.
                signedXml.ComputeSignature();

                System.Xml.XmlElement xmlDigitalSignature = signedXml.GetXml();
                // The Signature always goes last under the root, wherever the signed element sits.
                xml.DocumentElement.AppendChild(xml.ImportNode(xmlDigitalSignature, true));

                // The Seek is needed because writing leaves the position at the end. Reading
                // happens after Flush while the writer is still open. The StreamReader consumes
                // the UTF-8 byte-order mark the writer emits, so the string does not start with
                // it.
                var stream = new MemoryStream();
                var settings = new XmlWriterSettings { Encoding = Encoding.UTF8, ConformanceLevel = ConformanceLevel.Document, Indent = true };
                var xmlAssinado = string.Empty;
                using (XmlWriter writer = XmlWriter.Create(stream, settings))
                {
                    xml.Save(writer);
                    writer.Flush();
                    var reader = new StreamReader(stream);
                    stream.Seek(0, SeekOrigin.Begin);
                    xmlAssinado = reader.ReadToEnd();
                }
                return xmlAssinado;
            }
            catch (CryptographicException e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Forces RSA-SHA1 with a SHA-1 digest and places the Signature under the first
        /// tagPrincipalAdicionar element, falling back to the root when there is none.
        /// </summary>
        public string AssinarRpsIssNetV204(string tagAssinar, string tagPrincipalAdicionar)
        {
            XmlDocument xml = new XmlDocument { PreserveWhitespace = false };
            try
            {
                xml.LoadXml(_xmlAssinar);
                var signedXml = new SignedXml(xml);
                signedXml.SigningKey = certificado.PrivateKey;

                var reference = new Reference();

                //Primeiro elemento com tag de assinatura
                XmlAttributeCollection attributeCollection = xml.GetElementsByTagName(tagAssinar).Item(0).Attributes;
                foreach (XmlAttribute item in attributeCollection)
                {
                    if (item.Name == "Id") reference.Uri = "#" + item.InnerText;
                }
                // A null Uri means no Id attribute was found; the empty string makes the reference
                // cover the whole document.
                if (reference.Uri == null) reference.Uri = string.Empty;

                var envelopedStransform = new XmlDsigEnvelopedSignatureTransform();
                reference.AddTransform(envelopedStransform);

                var xmlDsigC14NTransform = new XmlDsigC14NTransform();
                reference.AddTransform(xmlDsigC14NTransform);

                signedXml.AddReference(reference);

                var keyInfo = new KeyInfo();
                keyInfo.AddClause(new KeyInfoX509Data(certificado));
                signedXml.SignedInfo.SignatureMethod = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
                reference.DigestMethod = "http://www.w3.org/2000/09/xmldsig#sha1";
                signedXml.KeyInfo = keyInfo;
                signedXml.ComputeSignature();

                System.Xml.XmlElement xmlDigitalSignature = signedXml.GetXml();
                // LocalName ignores the prefix, so ns:Tag at the root matches Tag here. The
                // descendant search below still compares qualified names.
                if (xml.DocumentElement.LocalName.Equals(tagPrincipalAdicionar))
                    xml.DocumentElement.AppendChild(xml.ImportNode(xmlDigitalSignature, true));
                else
                {
                    XmlNodeList rpsList = xml.DocumentElement.GetElementsByTagName(tagPrincipalAdicionar);
                    //recebe somente o primeiro nó pois somente este deve receber a assinatura
                    if (rpsList.Count > 0)
                        rpsList[0].AppendChild(xml.ImportNode(xmlDigitalSignature, true));
                    else
                        xml.DocumentElement.AppendChild(xml.ImportNode(xmlDigitalSignature, true));
                }

                var stream = new MemoryStream();
                var xmlAssinado = string.Empty;
                // With default XmlWriterSettings the output is UTF-8, not indented, and keeps an
                // XML declaration.
                using (XmlWriter writer = XmlWriter.Create(stream))
                {
                    xml.Save(writer);
                    writer.Flush();
                    var reader = new StreamReader(stream);
                    stream.Seek(0, SeekOrigin.Begin);
                    xmlAssinado = reader.ReadToEnd();
                }
                return xmlAssinado;
            }
            catch (CryptographicException e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Signs like SignXmlFile with a lowercase id lookup. The Signature is inserted as the
        /// first child of the document's first node rather than appended.
        /// </summary>
        public string AssinarLoteIssIntegra(string tagAssinar, string tagPrincipalAdicionar)
        {
            var flag = false;
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(_xmlAssinar);

            var reference = new Reference();
            //Primeiro elemento com tag de assinatura
            var attributeCollection = xmlDoc.GetElementsByTagName(tagAssinar).Item(0).Attributes;
            foreach (XmlAttribute item in attributeCollection)
            {
                if (item.Name == "id")
                {
                    reference.Uri = "#" + item.InnerText;
                    flag = true;
                }
            }
            // Without a lowercase id, the reference points to a fixed fragment instead of to the
            // whole document as in the other methods.
            if (!flag)
                reference.Uri = "#l1";

            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            reference.AddTransform(new XmlDsigC14NTransform());

            var signedXml = new SignedXmlWithId(xmlDoc) { SigningKey = certificado.PrivateKey };
            signedXml.AddReference(reference);
            if (!string.IsNullOrEmpty(tagAssinar))
            {
                var element = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName(tagAssinar).Item(0);
                signedXml.SetElementToSign(element);
            }
            signedXml.SignedInfo.SignatureMethod = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
            reference.DigestMethod = "http://www.w3.org/2000/09/xmldsig#sha1";
            signedXml.ComputeSignature();

            var keyInfo = new KeyInfo();
            keyInfo.AddClause(new KeyInfoX509Data(certificado));
            signedXml.KeyInfo = keyInfo;

            var xmlDigitalSignature = signedXml.GetXml();

            // nodes[0] is the first top-level node, which is the root element only when no XML
            // declaration, comment or processing instruction comes before it. If FirstChild is
            // null, InsertBefore appends.
            var nodes = xmlDoc.ChildNodes;
            var node = nodes[0];
            var firstChild = node.FirstChild;
            node.InsertBefore(xmlDoc.ImportNode(xmlDigitalSignature, true), firstChild);

            return xmlDoc.OuterXml;
        }

        /// <summary>
        /// Cancellation signing with an extra XPath transform, an RSAKeyValue clause in KeyInfo and
        /// a ds prefix on the Signature element. The identifier is read from lowercase id.
        /// </summary>
        public string AssinarCancelamentoPublica(string tagAssinar, string tagPrincipalAdicionar)
        {
            var flag = false;

            // The public key is cast to RSACryptoServiceProvider. A certificate whose key is
            // another type makes this throw InvalidCastException before anything is loaded or
            // signed.
            var rsaKey = (RSACryptoServiceProvider)certificado.PublicKey.Key;
            var rsaKeyValue = new RSAKeyValue(rsaKey);

            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(_xmlAssinar);

            var reference = new Reference();
            //Primeiro elemento com tag de assinatura
            var attributeCollection = xmlDoc.GetElementsByTagName(tagAssinar).Item(0).Attributes;
            foreach (XmlAttribute item in attributeCollection)
            {
                if (item.Name == "id")
                {
                    reference.Uri = "#" + item.InnerText;
                    flag = true;
                }
            }
            if (!flag) reference.Uri = string.Empty;

            // The XPath transform is added after the enveloped and C14N transforms, so it is
            // applied last in the reference's chain.
            var transformXPath = CriarXPathTransform();

            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            reference.AddTransform(new XmlDsigC14NTransform());
            reference.AddTransform(transformXPath);

            var signedXml = new SignedXmlWithId(xmlDoc) { SigningKey = certificado.PrivateKey };
            signedXml.AddReference(reference);
            if (!string.IsNullOrEmpty(tagAssinar))
            {
                var element = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName(tagAssinar).Item(0);
                signedXml.SetElementToSign(element);
            }
            signedXml.SignedInfo.SignatureMethod = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
            reference.DigestMethod = "http://www.w3.org/2000/09/xmldsig#sha1";
            signedXml.ComputeSignature();

            var keyInfo = new KeyInfo();
            keyInfo.AddClause(new KeyInfoX509Data(certificado));
            // KeyInfo carries both the certificate and the RSA modulus and exponent taken from its
            // public key.
            keyInfo.AddClause(rsaKeyValue);
            signedXml.KeyInfo = keyInfo;

            var xmlDigitalSignature = signedXml.GetXml();
            // Only the Signature element's own prefix changes, and only after ComputeSignature.
            // Its child elements keep their names, and the computed digest and signature values
            // are not recomputed.
            xmlDigitalSignature.Prefix = "ds";

            if (xmlDoc.DocumentElement.Name.Equals(tagPrincipalAdicionar))
                xmlDoc.DocumentElement.AppendChild(xmlDoc.ImportNode(xmlDigitalSignature, true));
            else
            {
                XmlNodeList rpsList = xmlDoc.DocumentElement.GetElementsByTagName(tagPrincipalAdicionar);
                //recebe somente o primeiro nó pois somente este deve receber a assinatura
                rpsList[0].AppendChild(xmlDoc.ImportNode(xmlDigitalSignature, true));
            }

            return xmlDoc.OuterXml;
        }

        /// <summary>
        /// Same sequence as SignXmlFile with a case-sensitive Id lookup, certificado.PrivateKey as
        /// key, forced SHA-1 algorithms and the same insertion rules.
        /// </summary>
        public string AssinarCancelamentoWebIssUberaba(string tagAssinar, string tagPrincipalAdicionar)
        {
            var flag = false;
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(_xmlAssinar);

            var reference = new Reference();
            //Primeiro elemento com tag de assinatura
            var attributeCollection = xmlDoc.GetElementsByTagName(tagAssinar).Item(0).Attributes;
            foreach (XmlAttribute item in attributeCollection)
            {
                if (item.Name == "Id")
                {
                    reference.Uri = "#" + item.InnerText;
                    flag = true;
                }
            }
            if (!flag) reference.Uri = string.Empty;


            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            reference.AddTransform(new XmlDsigC14NTransform());

            var signedXml = new SignedXmlWithId(xmlDoc) { SigningKey = certificado.PrivateKey };
            signedXml.AddReference(reference);
            if (!string.IsNullOrEmpty(tagAssinar))
            {
                var element = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName(tagAssinar).Item(0);
                signedXml.SetElementToSign(element);
            }
            signedXml.SignedInfo.SignatureMethod = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
            reference.DigestMethod = "http://www.w3.org/2000/09/xmldsig#sha1";
            signedXml.ComputeSignature();

            var keyInfo = new KeyInfo();
            keyInfo.AddClause(new KeyInfoX509Data(certificado));
            signedXml.KeyInfo = keyInfo;

            var xmlDigitalSignature = signedXml.GetXml();

            if (xmlDoc.DocumentElement.Name.Equals(tagPrincipalAdicionar))
                xmlDoc.DocumentElement.AppendChild(xmlDoc.ImportNode(xmlDigitalSignature, true));
            else
            {
                XmlNodeList rpsList = xmlDoc.DocumentElement.GetElementsByTagName(tagPrincipalAdicionar);
                //recebe somente o primeiro nó pois somente este deve receber a assinatura
                rpsList[0].AppendChild(xmlDoc.ImportNode(xmlDigitalSignature, true));
            }

            return xmlDoc.OuterXml;
        }

        /// <summary>
        /// Another copy of that sequence. Nothing in its steps differs from the preceding
        /// cancellation method.
        /// </summary>
        public string AssinarCancelamentoGissOnLine(string tagAssinar, string tagPrincipalAdicionar)
        {
            var flag = false;

            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(_xmlAssinar);

            var reference = new Reference();
            //Primeiro elemento com tag de assinatura
            var attributeCollection = xmlDoc.GetElementsByTagName(tagAssinar).Item(0).Attributes;
            foreach (XmlAttribute item in attributeCollection)
            {
                if (item.Name == "Id")
                {
                    reference.Uri = "#" + item.InnerText;
                    flag = true;
                }
            }
            if (!flag) reference.Uri = string.Empty;

            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            reference.AddTransform(new XmlDsigC14NTransform());

            var signedXml = new SignedXmlWithId(xmlDoc) { SigningKey = certificado.PrivateKey };
            signedXml.AddReference(reference);
            if (!string.IsNullOrEmpty(tagAssinar))
            {
                var element = (XmlElement)xmlDoc.DocumentElement.GetElementsByTagName(tagAssinar).Item(0);
                signedXml.SetElementToSign(element);
            }
            signedXml.SignedInfo.SignatureMethod = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
            reference.DigestMethod = "http://www.w3.org/2000/09/xmldsig#sha1";
            signedXml.ComputeSignature();

            var keyInfo = new KeyInfo();
            keyInfo.AddClause(new KeyInfoX509Data(certificado));
            signedXml.KeyInfo = keyInfo;

            var xmlDigitalSignature = signedXml.GetXml();

            if (xmlDoc.DocumentElement.Name.Equals(tagPrincipalAdicionar))
                xmlDoc.DocumentElement.AppendChild(xmlDoc.ImportNode(xmlDigitalSignature, true));
            else
            {
                XmlNodeList rpsList = xmlDoc.DocumentElement.GetElementsByTagName(tagPrincipalAdicionar);
                //recebe somente o primeiro nó pois somente este deve receber a assinatura
                rpsList[0].AppendChild(xmlDoc.ImportNode(xmlDigitalSignature, true));
            }

            return xmlDoc.OuterXml;
        }

        /// <summary>
        /// Signs with RSA-SHA1 and a SHA-1 digest and inserts the Signature with the root fallback.
        /// It then reparses the output to tag the new SignatureValue with an Id given by
        /// idAssinatura.
        /// </summary>
        public string AssinarXmlDSFV204(string tagAssinar, string tagPrincipalAdicionar, string idAssinatura)
        {
            XmlDocument xml = new XmlDocument { PreserveWhitespace = false };

            try
            {
                xml.LoadXml(_xmlAssinar);
                var signedXml = new SignedXml(xml);
                signedXml.SigningKey = certificado.PrivateKey;

                var reference = new Reference();

                //Primeiro elemento com tag de assinatura
                XmlAttributeCollection attributeCollection = xml.GetElementsByTagName(tagAssinar).Item(0).Attributes;
                foreach (XmlAttribute item in attributeCollection)
                {
                    if (item.Name == "Id")
                    {
                        reference.Uri = "#" + item.InnerText;
                    }
                }

                // Reference.Uri stays null unless an Id attribute matched; the empty string then
                // covers the whole document.
                if (reference.Uri == null) reference.Uri = string.Empty;

                var envelopedStransform = new XmlDsigEnvelopedSignatureTransform();
                reference.AddTransform(envelopedStransform);

                var xmlDsigC14NTransform = new XmlDsigC14NTransform();
                reference.AddTransform(xmlDsigC14NTransform);

                signedXml.AddReference(reference);

                var keyInfo = new KeyInfo();
                keyInfo.AddClause(new KeyInfoX509Data(certificado));
                signedXml.KeyInfo = keyInfo;

                signedXml.SignedInfo.SignatureMethod = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
                reference.DigestMethod = "http://www.w3.org/2000/09/xmldsig#sha1";

                signedXml.ComputeSignature();


                System.Xml.XmlElement xmlDigitalSignature = signedXml.GetXml();

                if (xml.DocumentElement.Name.Equals(tagPrincipalAdicionar))
                    xml.DocumentElement.AppendChild(xml.ImportNode(xmlDigitalSignature, true));
                else
                {
                    XmlNodeList rpsList = xml.DocumentElement.GetElementsByTagName(tagPrincipalAdicionar);
                    //recebe somente o primeiro nó pois somente este deve receber a assinatura
                    if (rpsList.Count > 0)
                        rpsList[0].AppendChild(xml.ImportNode(xmlDigitalSignature, true));
                    else
                        xml.DocumentElement.AppendChild(xml.ImportNode(xmlDigitalSignature, true));
                }

                // The signed document is serialized with default writer settings so it can be
                // reparsed below. The text carries a UTF-8 declaration and no indentation.
                var stream = new MemoryStream();
                var xmlAssinado = string.Empty;
                using (XmlWriter writer = XmlWriter.Create(stream))
                {
                    xml.Save(writer);
                    writer.Flush();
                    var reader = new StreamReader(stream);
                    stream.Seek(0, SeekOrigin.Begin);
                    xmlAssinado = reader.ReadToEnd();
                }

                // Adding an attribute after signing leaves the signature valid: SignatureValue
                // lies outside SignedInfo, and the enveloped transform removes the whole Signature
                // from the digested content.
                XmlDocument xmlAssinadoCompleto = new XmlDocument { PreserveWhitespace = false };
                xmlAssinadoCompleto.LoadXml(xmlAssinado);

                // Like the fallback above, the root is used when no element named
                // tagPrincipalAdicionar exists. The SignatureValue is taken from that element's
                // last child, which is the Signature just appended.
                XmlElement rps1 = (XmlElement)xmlAssinadoCompleto.GetElementsByTagName(tagPrincipalAdicionar)[0] ?? xmlAssinadoCompleto.DocumentElement;
                XmlElement sigValue = (XmlElement)((XmlElement)rps1.LastChild).GetElementsByTagName("SignatureValue")[0];

                // GetElementsByTagName above matches the unprefixed name SignatureValue only.
                // Example: idAssinatura "Ass1" yields <SignatureValue Id="Ass1">.
                sigValue.SetAttribute("Id", idAssinatura);

                // A document's InnerXml includes its declaration node, so the result keeps the
                // declaration written by the XmlWriter, without indentation.
                xmlAssinado = xmlAssinadoCompleto.InnerXml;



                return xmlAssinado;
            }
            catch (CryptographicException e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Builds the XPath transform from a throwaway document. SelectNodes(".") yields a list
        /// holding only the XPath element, and LoadInnerXml takes the transform's expression from
        /// that element's content.
        /// </summary>
        private XmlDsigXPathTransform CriarXPathTransform()
        {
            var xml = new XmlDocument();
            XmlElement xpathElement = xml.CreateElement("XPath");
            xpathElement.Prefix = "ds";
            xpathElement.InnerText = "not(ancestor-or-self::ds.Signature)";
            var transform = new XmlDsigXPathTransform();
            transform.LoadInnerXml(xpathElement.SelectNodes("."));
            return transform;
        }
    }
}
