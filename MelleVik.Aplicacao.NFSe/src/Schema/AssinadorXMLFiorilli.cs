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
   public class AssinadorXMLFiorilli
   {
      private readonly X509Certificate2 certificado;
      private string _xmlAssinar;

      /// <summary>
      ///     Construtor do assinador Xml
      /// </summary>
      /// <param name="certificado">certificado para assinatura</param>
      /// <param name="xml">Xml a ser assinado</param>
      public AssinadorXMLFiorilli(X509Certificate2 certificado, string xml)
      {
         this.certificado = certificado;
         _xmlAssinar = xml;
      }

      #region Utilitarios

      /// <summary>
      /// Expects Rps in the ABRASF namespace directly under the root. Only a Signature that is a
      /// direct child of it is removed.
      /// </summary>
      public static string ObtemRpsSemAssinatura(string xmlRps)
      {
         // Carregar o documento XML
         var xdoc = XDocument.Parse(xmlRps);

         // Obter o elemento raiz
         var rpsElement = xdoc.Root.Element(XName.Get("Rps", "http://www.abrasf.org.br/nfse.xsd"));

         if (rpsElement == null)
         {
            throw new Exception("Não foi possível localizar a tag RPs no xml enviado");
         }

         // Obter o elemento Signature
         var signatureElement = rpsElement.Element(XName.Get("Signature", "http://www.w3.org/2000/09/xmldsig#"));

         // Remover o elemento Signature se ele existir
         if (signatureElement != null)
         {
            signatureElement.Remove();
         }

         // Retornar o XML atualizado como string
         return xdoc.ToString();
      }

      /// <summary>
      /// Removes only a Signature directly under LoteRps in the ABRASF namespace. Signatures inside
      /// each Rps are kept.
      /// </summary>
      public static string ObtemLoteSemAssinatura(string xmlLote)
      {
         // Carregar o documento XML
         var xdoc = XDocument.Parse(xmlLote);

         // Obter o elemento LoteRps
         var loteRpsElement = xdoc.Root.Element(XName.Get("LoteRps", "http://www.abrasf.org.br/nfse.xsd"));

         if (loteRpsElement == null)
         {
            throw new Exception("Não foi possível localizar a tag LoteRps no xml enviado");
         }

         // Obter o elemento Signature
         var signatureElement = loteRpsElement.Element(XName.Get("Signature", "http://www.w3.org/2000/09/xmldsig#"));

         // Remover o elemento Signature se ele existir
         if (signatureElement != null)
         {
            signatureElement.Remove();
         }

         // Retornar o XML atualizado como string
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

      /// <summary>
      /// Any Signature already in the document stays in place. The ObtemRpsSemAssinatura and
      /// ObtemLoteSemAssinatura helpers are what remove one.
      /// </summary>
      private string SignXmlFile(string tagAssinar, string tagPrincipalAdicionar)
      {
         var doc = new XmlDocument();
         doc.LoadXml(_xmlAssinar);

         var signedXml = new SignedXmlWithId(doc);

         var reference = new Reference();
         // Throws if no element has this tag name. If the element has no Id attribute, Uri is
         // never set.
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


         // A chave será a chave privada do certificado digital
         signedXml.SigningKey = certificado.PrivateKey;

         signedXml.AddReference(reference);

         // This has to run before ComputeSignature, because that is when the reference is resolved
         // through GetIdElement.
         if (!string.IsNullOrEmpty(tagAssinar))
         {
            var xmlElement = (XmlElement)doc.DocumentElement.GetElementsByTagName(tagAssinar).Item(0);
            signedXml.SetElementToSign(xmlElement);
         }
         // The reference was already added, but it is the same object, so the SHA-1 digest set
         // here still applies at ComputeSignature.
         signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
         reference.DigestMethod = SignedXml.XmlDsigSHA1Url;


         // Monta as informações para validação
         signedXml.ComputeSignature();

         var keyInfo = new KeyInfo();

         keyInfo.AddClause(new KeyInfoX509Data(certificado));

         signedXml.KeyInfo = keyInfo;

         // Injeta o XML com a assinatura no elemento criado
         var xmlDigitalSignature = signedXml.GetXml();

         // GetElementsByTagName searches only descendants, so a root with this name needs its own
         // branch. If no other element matches, nodeList[0] throws.
         if(doc.DocumentElement.Name.Equals(tagPrincipalAdicionar))
            doc.DocumentElement.AppendChild(doc.ImportNode(xmlDigitalSignature, true));
         else
         {
            var nodeList = doc.DocumentElement.GetElementsByTagName(tagPrincipalAdicionar);
            nodeList[0].AppendChild(doc.ImportNode(xmlDigitalSignature, true));
         }

         // Converte a classe XmlDocument em string para retorno
         return doc.OuterXml;
      }
      #endregion Utilitarios
   }
}
