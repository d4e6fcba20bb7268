/*
 * Signs an XML document with XML-DSig (RSA-SHA1 signature, SHA-1 digest, enveloped and C14N
 * transforms) using an X509 certificate. SetarDadosIniciais must run first, because it loads the
 * XML and the certificate into two static members that Assinar then reads. Assinar appends
 * Signature elements to the loaded document in place, so the signed result is read back from
 * conteudoXML. The state is static, so every caller in the process shares one document and one
 * certificate.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace MelleVik.Aplicacao.NFSe.DSF
{
    /// <summary>
    /// Assinatura canônica DSF para o município de Uberlândia.
    /// </summary>
    public static class AssinaturaDSFUberlandia
    {
        /// <summary>
        /// Replaced on each SetarDadosIniciais call and changed in place by Assinar; it stays null
        /// until SetarDadosIniciais has run, and Assinar then fails with a NullReferenceException.
        /// </summary>
        public static XmlDocument conteudoXML;

        /// <summary>
        /// Its PrivateKey signs, and the certificate itself goes into KeyInfo; Assinar throws when
        /// it is null.
        /// </summary>
        public static X509Certificate2 certificado { get; set; }

        /// <summary>
        /// Define os dados iniciais necessários para assinar o XML.
        /// </summary>
        /// <param name="_xmlEnvio">O conteúdo do XML a ser assinado</param>
        /// <param name="_certificado">O certificado digital</param>
        public static void SetarDadosIniciais(string _xmlEnvio, X509Certificate2 _certificado)
        {
            certificado = _certificado;
            conteudoXML = new XmlDocument();
            // LoadXml throws XmlException on malformed input, but by then certificado has already
            // been replaced and conteudoXML holds an empty document.
            conteudoXML.LoadXml(_xmlEnvio);
        }

        /// <summary>
        /// Aplica a assinatura no XML definido em tagAssinatura (atributo tagAtributoId).
        /// </summary>
        /// <param name="tagAssinatura">Tag para assinatura</param>
        /// <param name="tagAtributoId">Tag do atributo Id para assinatura</param>
        /// <param name="idAttributeName">Nome do atributo Id na tag do XML que será utilizado para assinatura. Exemplos: Id, id, ...</param>
        /// <param name="definirURI">Marca se a URI da TAG de assinatura sera "" ou "#Id"</param>
        public static void Assinar(string tagAssinatura, string tagAtributoId, string idAttributeName, bool definirURI)
        {
            // These two checks sit outside the try, so their exceptions escape without the "Erro
            // ao assinar XML: " prefix. GetElementsByTagName matches the qualified name, prefix
            // included.
            if (conteudoXML.GetElementsByTagName(tagAssinatura).Count == 0)
            {
                throw new Exception("A tag para assinatura " + tagAssinatura + " não existe no XML");
            }

            if (conteudoXML.GetElementsByTagName(tagAtributoId).Count == 0)
            {
                throw new Exception("A tag conteudo o ID para assinatura " + tagAtributoId + " não existe no XML");
            }

            try
            {
                if (certificado == null)
                {
                    // Thrown inside the try, so the catch below rewraps it with the "Erro ao
                    // assinar XML: " prefix.
                    throw new Exception("Certificado não enviado");
                }

                if (conteudoXML.GetElementsByTagName(tagAssinatura).Count == 0)
                {
                    throw new Exception("A tag para assinatura " + tagAssinatura.Trim() + " não existe no XML. (Código do Erro: 5)");
                }

                if (conteudoXML.GetElementsByTagName(tagAtributoId).Count == 0)
                {
                    throw new Exception("A tag contendo o ID para assinatura " + tagAtributoId.Trim() + " não existe no XML. (Código do Erro: 4)");
                }

                XmlNodeList elementTags = conteudoXML.GetElementsByTagName(tagAssinatura);
                // When both names are equal ignoring case and surrounding spaces (for example
                // "Lote" and " lote"), only the first child of the first matching element is
                // signed, and both loops stop. Otherwise every direct child whose Name equals
                // tagAtributoId exactly gets its own signature.
                bool mesmaTagAssinaturaQID = false;
                if (!string.IsNullOrWhiteSpace(tagAssinatura) && !string.IsNullOrWhiteSpace(tagAtributoId))
                {
                    mesmaTagAssinaturaQID = tagAssinatura.ToLower().Trim() == tagAtributoId.ToLower().Trim();
                }

                foreach (XmlNode element in elementTags)
                {
                    foreach (XmlNode node in element.ChildNodes)
                    {
                        if (!mesmaTagAssinaturaQID)
                        {
                            if (!node.Name.Equals(tagAtributoId))
                            {
                                continue;
                            }
                        }

                        Reference reference = new Reference
                        {
                            Uri = ""
                        };

                        // In the same-tag case the first child node is taken whatever its type, so
                        // a leading text or comment node makes this cast throw.
                        XmlElement childElement = (XmlElement)node;

                        if (definirURI)
                        {
                            // With no name given, "Id" is tried before "id". The choice is written
                            // back to the parameter, so later children reuse it: if the first
                            // child has id="r1", the URI is "#r1", and a later child carrying only
                            // Id keeps the URI "".
                            if (string.IsNullOrEmpty(idAttributeName))
                            {
                                if (childElement.GetAttributeNode("Id") != null)
                                {
                                    idAttributeName = "Id";
                                }
                                else if (childElement.GetAttributeNode("id") != null)
                                {
                                    idAttributeName = "id";
                                }
                            }
                            if (!string.IsNullOrEmpty(idAttributeName) && childElement.GetAttributeNode(idAttributeName) != null)
                            {
                                // Without the attribute, the Uri stays "", which references the
                                // whole document.
                                reference.Uri = "#" + childElement.GetAttributeNode(idAttributeName).Value;
                            }
                        }

                        // A new SignedXml for each matching child makes each Signature independent
                        // of the others.
                        SignedXml signedXml = new SignedXml(conteudoXML)
                        {
                            SigningKey = certificado.PrivateKey,
                            SignedInfo = { SignatureMethod = "http://www.w3.org/2000/09/xmldsig#rsa-sha1" }
                        };

                        // The enveloped transform runs first, removing the signature from the
                        // digest input, and then canonicalization runs.
                        reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                        reference.AddTransform(new XmlDsigC14NTransform());
                        reference.DigestMethod = "http://www.w3.org/2000/09/xmldsig#sha1";
                        signedXml.AddReference(reference);

                        KeyInfo keyInfo = new KeyInfo();
                        keyInfo.AddClause(new KeyInfoX509Data(certificado));
                        signedXml.KeyInfo = keyInfo;
                        signedXml.ComputeSignature();

                        XmlElement xmlDigitalSignature = signedXml.GetXml();
                        // The signature goes in as the last child of the tagAssinatura element,
                        // not of the child that carries the Id.
                        element.AppendChild(conteudoXML.ImportNode(xmlDigitalSignature, true));

                        if (mesmaTagAssinaturaQID)
                        {
                            break;
                        }
                    }

                    if (mesmaTagAssinaturaQID)
                    {
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                // Only the message is kept; the original exception type and stack trace are lost.
                throw new Exception("Erro ao assinar XML: " + e.Message);
            }
        }
    }
}
