/*
 * Signs an XML string with an X509 certificate using an enveloped XML-DSig signature (RSA-SHA1
 * over SHA1 digests, C14N canonicalization), and strips existing signatures from parsed documents.
 * The static helpers work on their own string argument through XDocument. The signing path keeps
 * the certificate and XML given to the constructor: AssinarMensagemXml calls SignXmlFile, which
 * reloads the stored string on every call, drops any old Signature, builds the reference and
 * computes it through SignedXmlWithId. The target element is pinned on SignedXmlWithId before
 * ComputeSignature, so the reference resolves to it through the GetIdElement override.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.NFSe.Schema
{
   /// <summary>
   ///     Assinado de envelopes para o WebService
   /// </summary>
   /// <remarks>Assinador XMl RPS</remarks>
   public class AssinadorXMLDSF
   {
      private readonly X509Certificate2 certificado;
      private string _xmlAssinar;

      /// <summary>
      ///     Construtor do assinador Xml
      /// </summary>
      /// <param name="certificado">certificado para assinatura</param>
      /// <param name="xml">Xml a ser assinado</param>
      public AssinadorXMLDSF(X509Certificate2 certificado, string xml)
      {
         this.certificado = certificado;
         _xmlAssinar = xml;
      }

      #region Utilitarios

      public static string ObtemRpsSemAssinatura(string xmlRps)
      {
         var xdoc = XDocument.Parse(xmlRps);
         // The empty namespace means only an unqualified Lote that is a direct child of the root
         // matches; a namespaced Lote makes this throw.
         var tagRps = xdoc.Root.Element(XName.Get("Lote", ""));
         if (tagRps == null)
         {
            throw new Exception("Não foi possível localizar a tag RPs no xml enviado");
         }
         // Only a direct child of Lote in the xmldsig namespace is removed; signatures nested
         // deeper stay in the output.
         var tagSignature = tagRps.Element(XName.Get("Signature", "http://www.w3.org/2000/09/xmldsig#"));
         if (tagSignature != null)
         {
            tagSignature.Remove();
         }
         return xdoc.ToString();
      }

      /// <summary>
      /// Same lookup and removal as ObtemRpsSemAssinatura; only the error message differs.
      /// </summary>
      public static string ObtemLoteSemAssinatura(string xmlLote)
      {
         var xdoc = XDocument.Parse(xmlLote);
         var tagRps = xdoc.Root.Element(XName.Get("Lote", ""));
         if (tagRps == null)
         {
            throw new Exception("Não foi possível localizar a tag LoteRps no xml enviado");
         }
         var tagSignature = tagRps.Element(XName.Get("Signature", "http://www.w3.org/2000/09/xmldsig#"));
         if (tagSignature != null)
         {
            tagSignature.Remove();
         }
         return xdoc.ToString();
      }

      #endregion Utilitarios

      #region Assinar Mensagens

      /// <summary>
      ///     Assinar mensagem Xml
      /// </summary>
      /// <param name="uriAssinatura">Passar o uri para busca dos dados</param>
      /// <param name="tagPrincipalAdicionar">
      ///     Passar pai para apensar os dados assinados. Exemplo: pega a tag 'Pedido' e coloca 'Pedido' no final como segue:
      ///     <Pedido>
      ///       <Signature xmlns="http://www.w3.org/2000/09/xmldsig#">...
      /// </param>
      /// <returns></returns>
      public string AssinarMensagemXml(string uriAssinatura, string tagPrincipalAdicionar)
      {
         // Only CryptographicException is caught here; any other exception from SignXmlFile
         // reaches the caller directly.
         try
         {
            var xmlAssinado = SignXmlFile(uriAssinatura, tagPrincipalAdicionar);
            return xmlAssinado;
         }
         catch (CryptographicException ex)
         {
            throw ex;
         }
      }

      #endregion Assinar Mensagens

      #region Utilitarios

      private string SignXmlFile(string tagAssinar, string tagPrincipalAdicionar)
      {
         var doc = new XmlDocument();
         doc.LoadXml(_xmlAssinar);

         // Matches the first element named Signature anywhere under the root. Removing it keeps an
         // earlier signature out of the new digest, since the enveloped transform strips only the
         // signature being built.
         var nodeAssinatura = doc.DocumentElement.GetElementsByTagName("Signature");
         if (nodeAssinatura != null && nodeAssinatura.Count > 0)
         {
            var node = nodeAssinatura.Item(0);
            node.ParentNode.RemoveChild(node);
         }
         var reference = new Reference();
         // Throws if no element has the tagAssinar name. For Id="L1" the Uri becomes "#L1"; with
         // no Id attribute the Uri stays unset.
         var att = doc.GetElementsByTagName(tagAssinar).Item(0).Attributes;
         foreach (XmlAttribute att_loopVariable in att)
         {
            if (att_loopVariable.Name == "Id")
            {
               reference.Uri = "#" + att_loopVariable.InnerText;
            }
         }


         //adiciona as tranformações necessárias conforme o layout da SEFAZ
         reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
         reference.AddTransform(new XmlDsigC14NTransform());

         // The subclass is needed so that SetElementToSign below decides which element the
         // reference resolves to.
         var signedXml = new SignedXmlWithId(doc);

         signedXml.SigningKey = certificado.PrivateKey;

         signedXml.AddReference(reference);

         if (!string.IsNullOrEmpty(tagAssinar))
         {
            var xmlElement = (XmlElement)doc.DocumentElement.GetElementsByTagName(tagAssinar).Item(0);
            // The first element with that name under the root is pinned and returned by
            // GetIdElement for any id.
            signedXml.SetElementToSign(xmlElement);
         }
         signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
         reference.DigestMethod = SignedXml.XmlDsigSHA1Url;

         // KeyInfo is attached after ComputeSignature; it lies outside SignedInfo, so the
         // signature value does not cover it, but GetXml still emits it.
         signedXml.ComputeSignature();

         var keyInfo = new KeyInfo();

         keyInfo.AddClause(new KeyInfoX509Data(certificado));

         signedXml.KeyInfo = keyInfo;

         var xmlDigitalSignature = signedXml.GetXml();

         // With an empty name the signature becomes the last child of the root; otherwise it goes
         // inside the first element with that name, which throws if none exists.
         if (string.IsNullOrEmpty(tagPrincipalAdicionar))
         {
            doc.DocumentElement.AppendChild(doc.ImportNode(xmlDigitalSignature, true));
         }
         else
         {
            var nodeList = doc.DocumentElement.GetElementsByTagName(tagPrincipalAdicionar);
            nodeList[0].AppendChild(doc.ImportNode(xmlDigitalSignature, true));
         }
         // Retornar como string
         return doc.OuterXml;
      }
      #endregion Utilitarios
   }

   public class SignedXmlWithId : SignedXml
   {
      private XmlElement _element;

      public SignedXmlWithId(XmlDocument xml) : base(xml) { }

      public SignedXmlWithId(XmlElement xmlElement) : base(xmlElement) { }

      public void SetElementToSign(XmlElement element)
      {
         _element = element;
      }

      public override XmlElement GetIdElement(XmlDocument doc, string id)
      {
         if (_element != null)
         {
            return _element;
         }
         var idElem = base.GetIdElement(doc, id);
         if (idElem == null)
         {
            var nsManager = new XmlNamespaceManager(doc.NameTable);
            nsManager.AddNamespace("wsu", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");

            idElem = doc.SelectSingleNode("//*[@wsu:Id=\"" + id + "\"]", nsManager) as XmlElement;
         }

         return idElem;
      }
   }
}
