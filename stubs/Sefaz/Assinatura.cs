// Stand-in for the SEFAZ web services: XML-DSig check of the signed parts of a request.
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace SefazStub
{
    public static class Assinatura
    {
        public const string NsDSig = "http://www.w3.org/2000/09/xmldsig#";

        /// <summary>
        /// Checks the Signature that is a direct child of <paramref name="pai"/>: it must reference
        /// "#"+Id of <paramref name="assinado"/> and verify with the certificate in its KeyInfo.
        /// Returns null when valid, else the reason.
        /// </summary>
        public static string Verificar(XmlElement pai, XmlElement assinado)
        {
            XmlElement sig = null;
            foreach (XmlNode no in pai.ChildNodes)
                if (no is XmlElement && no.LocalName == "Signature" && no.NamespaceURI == NsDSig) sig = (XmlElement)no;
            if (sig == null)
                return "Assinatura ausente";

            // Checked in a copy of the signed parent, so ids elsewhere in the request don't interfere.
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.AppendChild(doc.ImportNode(pai, true));
            var signedXml = new SignedXml(doc);
            signedXml.LoadXml((XmlElement)doc.DocumentElement.GetElementsByTagName("Signature", NsDSig)[0]);

            if (signedXml.SignedInfo.References.Count != 1 || ((Reference)signedXml.SignedInfo.References[0]).Uri != "#" + assinado.GetAttribute("Id"))
                return "Assinatura nao referencia o Id " + assinado.GetAttribute("Id");

            X509Certificate2 cert = null;
            foreach (var clausula in signedXml.KeyInfo)
            {
                var dados = clausula as KeyInfoX509Data;
                if (dados != null && dados.Certificates.Count > 0) cert = (X509Certificate2)dados.Certificates[0];
            }
            if (cert == null)
                return "Certificado ausente na assinatura";
            if (!signedXml.CheckSignature(cert, true))
                return "Assinatura difere do calculado";
            return null;
        }

        public static string DigestValue(XmlElement pai)
        {
            var d = pai.GetElementsByTagName("DigestValue", NsDSig);
            return d.Count > 0 ? d[0].InnerText : string.Empty;
        }
    }
}
