using System;
using System.Text;

namespace MelleVik.Aplicacao.ServicoWCF
{
    public class ResultPadrao
    {
        /// <summary>
        /// Round-trips through UTF-8 bytes; unpaired surrogates come back as U+FFFD.
        /// </summary>
        protected string ConvertUTF8(string mensagem)
        {
            System.Text.Encoding utf8 = Encoding.UTF8;
            byte[] bytes = utf8.GetBytes(mensagem);
            return utf8.GetString(bytes);
        }

        public string ConverterCaractersEspeciais(string valor)
        {
            string retorno = string.Empty;
            // & must be replaced first, or entities added later would be escaped again: "<"
            // becomes "&lt;", then "&amp;lt;". Null yields an empty string.
            if (valor != null)
                retorno = valor.Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;")
                .Replace("'", "&apos;")
                .Replace("\"", "&quot;")
                .Replace("'", "&#39;");

            return retorno;
        }
    }
}
