using System;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using MelleVik.Modelo.Entidades;


namespace MelleVik.Aplicacao.NFSe.Schema
{
   /// <summary>
   ///     Assinado de envelopes para o WebService
   /// </summary>
   /// <remarks>Assinador XMl RPS</remarks>
   public class AssinadorXMLBetha
   {
      private readonly X509Certificate2 certificado;
      private string _xmlAssinar;

      /// <summary>
      ///     Construtor do assinador Xml
      /// </summary>
      /// <param name="certificado">certificado para assinatura</param>
      /// <param name="xml">Xml a ser assinado</param>
      public AssinadorXMLBetha(X509Certificate2 certificado, string xml)
      {
         this.certificado = certificado;
         _xmlAssinar = xml;
      }

      #region Utilitarios

      /// <summary>
      /// Expects Rps in the Betha namespace directly under the root. Only a Signature that is a
      /// direct child of that Rps is removed.
      /// </summary>
      public static string ObtemRpsSemAssinatura(string xmlRps)
      {
         // Carregar o documento XML
         var xdoc = XDocument.Parse(xmlRps);

         // Obter o elemento raiz
         var rpsElement = xdoc.Root.Element(XName.Get("Rps", "http://www.betha.com.br/e-nota-contribuinte-ws"));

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
      /// Walks root, LoteRps, ListaRps, Rps, all in the Betha namespace, and clears only the first
      /// Rps. Only a missing Rps reaches the explicit message. A missing LoteRps or ListaRps throws
      /// NullReferenceException at the next lookup.
      /// </summary>
      public static string ObtemRpsSemAssinatura(string xmlRps, EnumTipoSistema _tipoSistema)
      {
         
         // Carregar o documento XML
         var xdoc = XDocument.Parse(xmlRps);

         var namspace = "http://www.betha.com.br/e-nota-contribuinte-ws";


         // Obter o elemento raiz
         var ListaRps = xdoc.Root.Element(XName.Get("LoteRps", namspace));
         var rpsList = ListaRps.Element(XName.Get("ListaRps", namspace));
         var rpsElement = rpsList.Element(XName.Get("Rps", namspace));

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
      /// Removes only a Signature directly under LoteRps. Signatures inside the individual Rps
      /// elements are kept.
      /// </summary>
      public static string ObtemLoteSemAssinatura(string xmlLote)
      {
         // Carregar o documento XML
         var xdoc = XDocument.Parse(xmlLote);

         // Obter o elemento LoteRps
         var loteRpsElement = xdoc.Root.Element(XName.Get("LoteRps", "http://www.betha.com.br/e-nota-contribuinte-ws"));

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
      /// No existing signature is stripped here, and the reference is resolved by the standard
      /// SignedXml Id lookup. A message being signed again should first go through the removal
      /// helpers above.
      /// </summary>
      private string SignXmlFile(string tagAssinar, string tagPrincipalAdicionar)
      {
         var doc = new XmlDocument();
         doc.LoadXml(_xmlAssinar);

         var reference = new Reference();
         // Throws if no element has this tag name. If the element has no Id attribute, Uri is
         // left empty so the whole document is referenced.
         var att = doc.GetElementsByTagName(tagAssinar).Item(0).Attributes;
         foreach (XmlAttribute att_loopVariable in att)
         {
            if (att_loopVariable.Name == "Id")
            {
               reference.Uri = "#" + att_loopVariable.InnerText;
            }
         }

         if (reference.Uri == null) reference.Uri = string.Empty;

         // adiciona as tranformações necessárias conforme o layout da SEFAZ
         reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
         reference.AddTransform(new XmlDsigC14NTransform());

         // Monta-se o objeto base que executa a assinatura
         var signedXml = new SignedXml(doc);

         // A chave será a chave privada do certificado digital
         signedXml.SigningKey = certificado.PrivateKey;

         signedXml.AddReference(reference);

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
         // branch. The comparison uses the qualified name, so a prefixed root falls through to the
         // search below.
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

      #region Utilitarios (Retorno por Namespace)

      /// <summary>
      /// Neither SignatureMethod nor DigestMethod is set here, so the SignedXml defaults apply. The
      /// signature is always appended to the root.
      /// </summary>
      public string AssinarRpsWebIss(string tagAssinar, string tagPrincipalAdicionar)
      {
         // carrega o arquivo
         var doc = new XmlDocument();
         // PreserveWhitespace true poder diminuir a validação a ser feita para a SEFAZ
         doc.PreserveWhitespace =  false;
         

         try
         {
            doc.LoadXml(_xmlAssinar);

            // Cria o objeto que efetua a assinatura
            var signedXml = new SignedXml(doc);
            // pega a chave privada
            signedXml.SigningKey = certificado.PrivateKey;
            // contem as referencias da assinatura
            var reference = new Reference();

            var att = doc.GetElementsByTagName(tagAssinar).Item(0).Attributes;
            foreach (XmlAttribute att_loopVariable in att)
            {
               if (att_loopVariable.Name == "Id")
                  reference.Uri =  "#" + att_loopVariable.InnerText;
            }

            // An empty Uri references the whole document. So when the element has no Id, the
            // signature covers the entire message, and the enveloped transform excludes the
            // signature itself.
            if (reference.Uri == null) reference.Uri = string.Empty;
            

            var assinatura = new XmlDsigEnvelopedSignatureTransform();
            reference.AddTransform(assinatura);

            var canon = new XmlDsigC14NTransform();
            reference.AddTransform(canon);

            signedXml.AddReference(reference);

            // Set before ComputeSignature here and after it in SignXmlFile. Either order works
            // because KeyInfo is not part of SignedInfo.
            var keyInfo = new KeyInfo();
            keyInfo.AddClause(new KeyInfoX509Data(certificado));
            signedXml.KeyInfo = keyInfo;

            signedXml.ComputeSignature();

            // pega a representação do objeto assinado em XML
            var xmlDigitalSignature = signedXml.GetXml();

            // adiciona ele no arquivo
            doc.DocumentElement.AppendChild(doc.ImportNode(xmlDigitalSignature, true));

            // Cria um novo arquivo na memória
            var xmlDoc = new System.Xml.XmlDocument();
            xmlDoc.PreserveWhitespace = false;
            xmlDoc = doc;
            return xmlDoc.OuterXml;
         }
         catch (CryptographicException ex)
         {
            throw ex;
         }
      }
      #endregion Utilitarios
   }
}
