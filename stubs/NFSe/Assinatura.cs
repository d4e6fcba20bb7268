// Stand-in (NFS-e): checks the XML digital signatures (xmldsig) of a received message against the certificate they carry.
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace NFSeStub
{
    public static class Assinatura
    {
        /// <summary>
        /// Verifies every Signature of the document. Returns null when there is at least one and all hold,
        /// otherwise the reason. The chain of the certificate is not checked (test certificates). A message
        /// indented again after signing is checked a second time without its indentation whitespace.
        /// </summary>
        public static string Verificar(string xml, out X509Certificate2 certificado)
        {
            var falha = Verificar(xml, true, out certificado);
            return falha == null || !falha.StartsWith("Assinatura digital inválida") ? falha : Verificar(xml, false, out certificado);
        }

        private static string Verificar(string xml, bool preservarEspacos, out X509Certificate2 certificado)
        {
            certificado = null;
            var doc = new XmlDocument { PreserveWhitespace = preservarEspacos };
            try { doc.LoadXml(xml); }
            catch (Exception ex) { return "XML mal formado: " + ex.Message; }

            var assinaturas = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            if (assinaturas.Count == 0)
                return "Mensagem sem assinatura digital";

            var lista = new List<XmlElement>();
            foreach (XmlElement a in assinaturas) lista.Add(a);
            foreach (var el in lista)
            {
                var signed = new SignedXml(doc);
                try
                {
                    signed.LoadXml(el);
                    X509Certificate2 cert = null;
                    foreach (var clausula in signed.KeyInfo)
                    {
                        var dados = clausula as KeyInfoX509Data;
                        if (dados != null && dados.Certificates != null && dados.Certificates.Count > 0)
                            cert = (X509Certificate2)dados.Certificates[0];
                    }
                    if (cert == null)
                        return "Assinatura sem certificado X509 em KeyInfo";
                    if (!signed.CheckSignature(cert, true))
                        return "Assinatura digital inválida (o conteúdo assinado foi alterado ou o valor não confere)";
                    certificado = cert;
                }
                catch (Exception ex)
                {
                    return "Assinatura digital ilegível: " + ex.Message;
                }
            }
            return null;
        }
    }
}
