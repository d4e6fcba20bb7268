// Stand-in for Utils.Criptografia.TDES of the maker's Utils library: real TripleDES (ECB, PKCS7, MD5 of the key), Base64 text.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Utils.Criptografia
{
    public static class TDES
    {
        public static string Encrypt(string texto, string chave)
        {
            if (texto == null)
                return null;

            using (var tdes = CriarAlgoritmo(chave))
            using (var encryptor = tdes.CreateEncryptor())
            {
                var dados = Encoding.UTF8.GetBytes(texto);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(dados, 0, dados.Length));
            }
        }

        public static string Decrypt(string textoCriptografado, string chave)
        {
            if (textoCriptografado == null)
                return null;

            using (var tdes = CriarAlgoritmo(chave))
            using (var decryptor = tdes.CreateDecryptor())
            {
                var dados = Convert.FromBase64String(textoCriptografado);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(dados, 0, dados.Length));
            }
        }

        private static TripleDES CriarAlgoritmo(string chave)
        {
            byte[] hash;
            using (var md5 = MD5.Create())
                hash = md5.ComputeHash(Encoding.UTF8.GetBytes(chave ?? string.Empty));

            var tdes = TripleDES.Create();
            tdes.Key = hash;
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;
            return tdes;
        }
    }
}
