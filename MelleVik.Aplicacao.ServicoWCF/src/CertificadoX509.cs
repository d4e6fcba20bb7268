/*
 * Finds the X509 certificate used for NF-e signing in the Windows certificate stores, either by
 * the subject name stored in a Certificado or through a selection dialog. It can also check that
 * the private key works by signing a throwaway XML document. CancelamentoNFe uses
 * ObterCertificadoX509.
 */
using System.Security.Cryptography.X509Certificates;
using MelleVik.Modelo.Entidades;
using MelleVik.Aplicacao.Sefaz.ValidadorSchema;
using System.Xml;
using System;
using System.Text;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography;

namespace MelleVik.Aplicacao.ServicoWCF
{
    public class CertificadoX509
    {
        /// <summary>
        /// USUARIO reads the current-user store; every other value reads the local-machine store.
        /// </summary>
        public X509Certificate2 ObterCertificadoX509(Certificado certificado)
        {
            X509Certificate2 certificadoX509;
            
            // Verifica se o certificado é do usuário ou da máquina para definir o local de armazenamento
            if(certificado.TipoLocal == Certificado.Local.USUARIO)
            {
                certificadoX509 = ObterCertificadoCliente(StoreLocation.CurrentUser, StoreName.My, X509FindType.FindBySubjectName, certificado.Nome);
            }
            else
            {
                // O padrão é ler da máquina.
                certificadoX509 = ObterCertificadoCliente(StoreLocation.LocalMachine, StoreName.My, X509FindType.FindBySubjectName, certificado.Nome);
            }

            return certificadoX509;
        }

        private X509Certificate2 ObterCertificadoCliente(StoreLocation location, StoreName name, X509FindType findType, string findValue)
        {
            X509Store store = new X509Store(name, location);
            try
            {
                store.Open(OpenFlags.ReadOnly);
                // FindBySubjectName matches any certificate whose subject name contains the value,
                // and validOnly true leaves out certificates that are expired or fail chain
                // validation.
                X509Certificate2Collection collection = store.Certificates.Find(findType, findValue, true);
                X509Certificate2 certificate = null;
                if (collection != null && collection.Count > 0)
                {
                    // When several match, the first one in the collection is used.
                    certificate = collection[0];
                }
                
                if (certificate != null)
                {
                    return certificate;
                }

                // An empty collection always ends in this exception.
                throw new ApplicationException("Nao foi possivel encontrar o certificado X509 com o nome: " + findValue);
            }
            finally
            {
                // The store is closed on both the success and the failure path.
                store.Close();
            }
        }

        /// <summary>
        /// Shows a Windows selection dialog owned by handleParent, so it needs an interactive
        /// session.
        /// </summary>
        public X509Certificate2 ObterCertificado(Certificado.Local local, IntPtr handleParent)
        {
            X509Certificate2 certificadoX509 = null;
            X509Certificate2 xCerteTemp = new X509Certificate2();
            X509Store store = new X509Store("MY", local == Certificado.Local.USUARIO ? StoreLocation.CurrentUser : StoreLocation.LocalMachine);
            // OpenExistingOnly throws if the store does not exist instead of creating it.
            store.Open(OpenFlags.OpenExistingOnly);
            X509Certificate2Collection xSubject = store.Certificates;

            X509Certificate2Collection xDate = xSubject.Find(X509FindType.FindByTimeValid, DateTime.Now, false);

            // Offers only certificates valid now that have the digital-signature key usage.
            X509Certificate2Collection xCertSelec = xDate.Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, false);
            X509Certificate2Collection xCertSel = X509Certificate2UI.SelectFromCollection(xCertSelec, "Certificado(s) Digital(is) disponível(is)", "Selecione o certificado digital para uso no aplicativo", X509SelectionFlag.SingleSelection, handleParent);

            if (xCertSel.Count > 0)
            {
                xCerteTemp = xCertSel[0];
                certificadoX509 = xCerteTemp;
            }
            // Null when the user cancels or the filtered list is empty.
            return certificadoX509;
        }

        public void TestePinCertificate(X509Certificate2 certificado)
        {
            try
            {
                SolicitarPinCertificado(certificado);
            }
            catch (Exception ex)
            {
                // Adds the inner message, when there is one, to the error.
                throw new ApplicationException(string.Format("Erro ao testar o certificado: {0}{1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : string.Empty));
            }

        }

        /// <summary>
        /// Signs a small fixed document so that a real private-key operation takes place; a key
        /// that needs a PIN or cannot be reached fails here.
        /// </summary>
        private void SolicitarPinCertificado(X509Certificate2 certificado)
        {
            // Cria conteúdo XML simples para efetuar assinatura.
            XmlDocument doc = new XmlDocument();
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            sb.AppendLine("<Teste Id=\"NFe1234\">");
            sb.AppendLine("<Teste2>Valor</Teste2>");
            sb.AppendLine("</Teste>");

            doc.LoadXml(sb.ToString());

            // Cria a referência para o elemento a ser assinado
            Reference reference = new Reference();
            reference.Uri = "#NFe1234";

            // Adiciona a transformação de assinatura envelopada.
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());

            // Adiciona a transformação de canonicalização.
            reference.AddTransform(new XmlDsigC14NTransform());

            // Obtém a chave privada a partir das informações do certificado digital.
            RSA key = certificado.GetRSAPrivateKey();
            // Falls back to the PrivateKey property when the RSA accessor returns nothing.
            if (key == null)
                key = certificado.PrivateKey as RSA;

            if (key == null)
                throw new Exception("Não foi possível obter a chave privada.");

            // Usa a chave privada do certificado digital para criar a assinatura.
            SignedXml signedXml = new SignedXml(doc);
            // The computed signature is discarded; only success or an exception matters.
            signedXml.SigningKey = key;
            // Adicionamos a referência no XML assinado.
            signedXml.AddReference(reference);

            // Calcula a assinatura
            signedXml.ComputeSignature();
        }
    }

  
}
