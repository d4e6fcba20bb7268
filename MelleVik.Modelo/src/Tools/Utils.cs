/*
 * Static helpers for Brazilian document numbers and file names: CNPJ and CPF formatting, a check
 * for letters in a CNPJ, an all-zeros test, and a timestamped XML file name.
 */
using System;

namespace MelleVik.Modelo.Tools
{
    public static class Utils
    {
        /// <summary>
        /// For example, "12345678000195" becomes "12.345.678/0001-95". Only the first 14 characters
        /// are used, and shorter input is returned unchanged.
        /// </summary>
        public static string FormatarCNPJ(this string numCNPJ)
        {
            if (string.IsNullOrEmpty(numCNPJ) || numCNPJ.Length < 14)
                return numCNPJ;

            var cnpjFormatado = numCNPJ.Substring(0, 2) + "." + numCNPJ.Substring(2, 3) + "." + numCNPJ.Substring(5, 3) + "/" + numCNPJ.Substring(8, 4) + "-" + numCNPJ.Substring(12, 2);
            return cnpjFormatado;
        }

        public static string FormatarCPF(string numCPF)
        {
            long cpfLong;

            // Leading zeros come back from the mask: "01234567890" becomes "012.345.678-90". Input
            // with more than 11 digits grows to the left, so "123456789012" becomes
            // "1234.567.890-12".
            if (string.IsNullOrEmpty(numCPF) || numCPF.Length < 11 || !long.TryParse(numCPF, out cpfLong) )
                return numCPF;

            var cpfFormatado = cpfLong.ToString("000\\.000\\.000-00");
            return cpfFormatado;
        }

        /// <summary>
        /// Returns true only for a 14-character value with a letter in its first 12 positions; the
        /// last two positions are ignored. char.IsLetter also accepts non-ASCII letters.
        /// </summary>
        public static bool IsCnpjAlphanumeric(string numDoc)
        {
            if (string.IsNullOrEmpty(numDoc))
                return false;

            if (!(numDoc.Length == 14))
                return false;

            for (int i = 0; i < 12; i++)
            {
                if (char.IsLetter(numDoc[i]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns false for null, empty or all-'0' input; any other character makes it true.
        /// </summary>
        public static bool IsNotJustZeros(string input)
        {
            if (string.IsNullOrEmpty(input))
                return false;

            foreach (var c in input)
            {
                if (c != '0') // Se encontrar um caractere diferente de '0', retorna verdadeiro
                    return true;
            }

            return false; // Se todos os caracteres são '0', retorna falso
        }

        /// <summary>
        /// Produces yyyyMMdd_HHmmss_&lt;nomeProcesso&gt;.xml on a 24-hour clock, so two calls
        /// within the same second with the same nomeProcesso give the same name.
        /// </summary>
        public static string GetNomeArquivo(string nomeProcesso)
        {
            var ano = $"{DateTime.Now.Year:0000}";
            var mes = $"{DateTime.Now.Month:00}";
            var dia = $"{DateTime.Now.Day:00}";

            var hora = $"{DateTime.Now.Hour:00}";
            var minuto = $"{DateTime.Now.Minute:00}";
            var segundo = $"{DateTime.Now.Second:00}";

            var nomeArquivo = $"{ano}{mes}{dia}_{hora}{minuto}{segundo}_{nomeProcesso}.xml";

            return nomeArquivo;
        }
    }
}
