using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Aplicacao.Sefaz.ValidadorSchema
{
    /// <summary>
    /// Assinatura XML-DSig envelopada no padrão da Sefaz (C14N, RSA-SHA1, digest SHA1, KeyInfo com
    /// o certificado). A Signature vai como último filho do elemento pai do elemento assinado.
    /// </summary>
    public class AssinadorArquivoXml
    {
        private const string NamespaceNFe = "http://www.portalfiscal.inf.br/nfe";

        private readonly X509Certificate2 certificado;
        private readonly string xmlAssinar;
        private readonly NotaFiscal notaFiscal;

        public AssinadorArquivoXml(X509Certificate2 certificado, string xml)
        {
            this.certificado = certificado;
            this.xmlAssinar = xml;
        }

        public AssinadorArquivoXml(X509Certificate2 certificado, NotaFiscal notaFiscal)
        {
            this.certificado = certificado;
            this.notaFiscal = notaFiscal;
            this.xmlAssinar = notaFiscal.NotaXml;
        }

        /// <summary>
        /// Assina o infNFe da nota e grava o resultado em NotaXml; uma assinatura anterior da nota
        /// é substituída.
        /// </summary>
        public void AssinarXml()
        {
            var documento = new XmlDocument { PreserveWhitespace = true };
            documento.LoadXml(xmlAssinar);

            var infNFe = (XmlElement)documento.GetElementsByTagName("infNFe", NamespaceNFe)[0];
            if (infNFe == null)
                throw new ApplicationException("Não foi encontrada a tag infNFe na nota " + notaFiscal.NumeroDocumento);

            var nfe = (XmlElement)infNFe.ParentNode;
            foreach (XmlNode no in nfe.SelectNodes("*[local-name()='Signature']"))
                nfe.RemoveChild(no);

            nfe.AppendChild(documento.ImportNode(Assinar(documento, "#" + infNFe.GetAttribute("Id")), true));
            notaFiscal.NotaXml = documento.OuterXml;
        }

        /// <summary>
        /// Assina o elemento de Id <paramref name="uri"/> ("#Id"); sem uri, o Id vem do primeiro
        /// elemento <paramref name="tag"/>. A Signature vai para o pai do elemento assinado.
        /// </summary>
        public string AssinarMensagemXml(string uri, string tag = null)
        {
            var documento = new XmlDocument { PreserveWhitespace = true };
            documento.LoadXml(xmlAssinar);

            if (string.IsNullOrEmpty(uri))
                uri = "#" + ((XmlElement)documento.GetElementsByTagName(tag)[0]).GetAttribute("Id");

            var assinado = (XmlElement)documento.SelectSingleNode("//*[@Id='" + uri.Substring(1) + "']");
            if (assinado == null)
                throw new ApplicationException("Não foi encontrado o elemento com Id " + uri.Substring(1));

            var pai = (XmlElement)(assinado.ParentNode is XmlElement ? assinado.ParentNode : assinado);
            pai.AppendChild(documento.ImportNode(Assinar(documento, uri), true));
            return documento.OuterXml;
        }

        private XmlElement Assinar(XmlDocument documento, string uri)
        {
            var chave = certificado.GetRSAPrivateKey();
            if (chave == null)
                throw new CryptographicException("O certificado " + certificado.Subject + " não tem chave privada.");

            var reference = new Reference(uri);
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            reference.AddTransform(new XmlDsigC14NTransform());
            reference.DigestMethod = SignedXml.XmlDsigSHA1Url;

            var signedXml = new SignedXml(documento) { SigningKey = chave };
            signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
            signedXml.AddReference(reference);

            var keyInfo = new KeyInfo();
            keyInfo.AddClause(new KeyInfoX509Data(certificado));
            signedXml.KeyInfo = keyInfo;

            signedXml.ComputeSignature();
            return signedXml.GetXml();
        }
    }
}
