/*
 * Gathers helpers for sending NFS-e requests to municipal web services. They choose the TLS
 * versions for each provider system, pack XML payloads with GZip and Base64 and unpack them again,
 * and compute a SHA-1 hash as Base64. They also clean up and escape text for XML element content,
 * pick the first address from an e-mail list, test for all-zero strings, append a modulo-11 check
 * digit to an identifier and build an optional HTTP proxy. No method changes any shared state, so
 * they can be called in any order.
 */
using MelleVik.Modelo.Entidades;
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace MelleVik.Aplicacao.NFSe
{
    public class UtilNFSe
    {
        // Reads the unified XML's amounts once their '.' is replaced by ',', whatever the process culture.
        internal static readonly NumberFormatInfo FormatoDecimalVirgula = new NumberFormatInfo { NumberDecimalSeparator = ",", NumberGroupSeparator = "." };

        //Define o protocolo de segurança padrão, de um sistema sem protocolo próprio
        public SecurityProtocolType DefinirProtocoloSegurancaNFSe()
        {
            // Passes no emitter and Indefinido, which matches no case below, so this overload
            // always returns plain Tls.
            return DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.Indefinido);
        }

        //Define o protocolo de segurança que será usado na autenticação do cliente para se comunicar via SSL/TLS
        public SecurityProtocolType DefinirProtocoloSegurancaNFSe(Emitente emitente, EnumTipoSistema tipoSistema)
        {
            // Tls is the starting value. It stays for every system without its own case and for
            // the listed cases that only break, such as BELO_HORIZONTE_MG or PAULISTANA.
            SecurityProtocolType securityProtocolType = SecurityProtocolType.Tls;

            switch (tipoSistema)
            {
                case EnumTipoSistema.BELO_HORIZONTE_MG:
                    break;

                case EnumTipoSistema.COLINAS_RS:
                case EnumTipoSistema.CONAM:
                case EnumTipoSistema.DSF:
                case EnumTipoSistema.SYSTEMPRO:
                case EnumTipoSistema.VITORIA_ES:
                    // The result is a flag set: OR-ing Tls, Tls11 and Tls12 allows any of the
                    // three versions to be negotiated.
                    securityProtocolType = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    break;

                case EnumTipoSistema.DUQUE_DE_CAXIAS_RJ:
                    securityProtocolType = SecurityProtocolType.Tls12;
                    break;

                case EnumTipoSistema.ECONOMICO_ABRASF:
                    securityProtocolType = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    break;

                case EnumTipoSistema.ETRANSPARENCIA: //antigo Ferrabrás
                    securityProtocolType = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    break;

                case EnumTipoSistema.GINFES:
                    securityProtocolType = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    break;

                case EnumTipoSistema.PAULISTANA:
                    break;

                case EnumTipoSistema.SAO_JOSE_DO_RIO_PRETO_SP:
                    break;

                case EnumTipoSistema.SAO_PAULO_SP: // antigo Estruturas
                    break;

                case EnumTipoSistema.SIMPLISS:
                    securityProtocolType = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    break;

                // SMARAPD moves to Tls11 or Tls12 only when an emitter is given and its VersaoNfse
                // is V202_v1; with a null emitter or any other version it keeps Tls.
                case EnumTipoSistema.SMARAPD:

                    //Atendendo solicitação do município de Feira de Santana em 17/04/2024
                    if ((emitente != null) && (emitente.VersaoNfse == VersaoSchemaNfse.V202_v1))
                    {
                        securityProtocolType = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    }
                    break;

                case EnumTipoSistema.TECNOSISTEMAS:
                    securityProtocolType = SecurityProtocolType.Tls12;
                    break;

                case EnumTipoSistema.TIPLAN:
                    securityProtocolType = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    break;

                case EnumTipoSistema.UBERLANDIA_MG:
                case EnumTipoSistema.XML_NACIONAL:
                    securityProtocolType = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    break;
            }

            return securityProtocolType;
        }

        /// <summary>
        /// Comprime um documento xml que será enviado ao webservice
        /// </summary>
        /// <param name="xmlEnvio">documento xml a ser comprimido e codificado</param>
        /// <returns>string base64 do xml comprimido</returns>
        public static string CompressXmlToGZipBase64(string xmlEnvio)
        {
            byte[] xmlBytes = Encoding.UTF8.GetBytes(xmlEnvio);
            using (var outputStream = new MemoryStream())
            {
                // The third argument leaves outputStream open. The inner using must close the
                // GZipStream before ToArray, so that the compressed blocks and the GZip trailer
                // are flushed into the buffer; reading earlier would give a truncated archive.
                using (var gZipStream = new GZipStream(outputStream, CompressionLevel.Optimal, true))
                    gZipStream.Write(xmlBytes, 0, xmlBytes.Length);

                var compressedByteArray = outputStream.ToArray();
                var compressedString = Convert.ToBase64String(compressedByteArray);
                return compressedString;
            }
        }

        /// <summary>
        /// Descomprime um Xml codificado em base64
        /// </summary>
        public static string UnCompressXmlToGZipBase64(string xmlZipado)
        {
            String xmlDescomprimido;
            // Throws FormatException when the input is not valid Base64. The decompressed bytes
            // are read as UTF-8, the same encoding CompressXmlToGZipBase64 uses.
            byte[] xmlBytesCompactado = Convert.FromBase64String(xmlZipado);
            using (MemoryStream mStream = new MemoryStream(xmlBytesCompactado))
            {
                using (var gZipStream = new GZipStream(mStream, CompressionMode.Decompress))
                {
                    using (StreamReader reader = new StreamReader(gZipStream, System.Text.Encoding.UTF8))
                    {
                        xmlDescomprimido = reader.ReadToEnd();
                    }
                }
            }

            //Deixar o xml formatado corretamente
            XmlDocument doc = new XmlDocument();
            // Reparsing throws XmlException when the unpacked text is not well-formed XML, so a
            // malformed payload fails here instead of being returned.
            doc.LoadXml(xmlDescomprimido);

            XmlWriterSettings settings = new XmlWriterSettings()
            {
                OmitXmlDeclaration = true, // Exclui a declaração XML
                Encoding = System.Text.Encoding.UTF8 // Mantém a codificação UTF-8
            };

            using (var sw = new System.IO.StringWriter())
            {
                using (var xw = XmlWriter.Create(sw, settings))
                {
                    doc.Save(xw);
                }
                return sw.ToString(); ;
            }
        }

        /// <summary>
        /// Retorna um código Hash da string informada
        /// </summary>
        public static string CriarHash(string valor)
        {
            try
            {
                // The bytes depend on Encoding.Default, so the same text can hash differently
                // where the default encoding differs. SHA-1 gives 20 bytes, which Base64 turns
                // into a 28-character string.
                byte[] data = Encoding.Default.GetBytes(valor);
                var sha1 = new SHA1CryptoServiceProvider();
                string resultado = Convert.ToBase64String(sha1.ComputeHash(data));
                return resultado;
            }
            catch (Exception ex)
            {
                // Any failure, a null valor included, is rethrown as a plain Exception that
                // carries only the original message text.
                throw new Exception("Erro ao gerar Código HASH: " + ex.Message);
            }
        }

        /// <summary>
        /// Retira dados como acentuações gráficas caracteres especiais que podem comprometer a geração correta do xml e posteriormente a validação do schema
        /// Os caracteres acentuados e também os caracteres especiais vão gerar um erro no Schema
        /// </summary>
        /// <param name="_mensagem"></param>
        public static string RetirarCaracteresEspeciais(string _mensagem)
        {
            // Null and empty input both give an empty string, never null.
            if (string.IsNullOrEmpty(_mensagem))
                return string.Empty;
            else
            {
                // Only the accented vowels and cedillas listed here are mapped; other non-ASCII
                // letters, such as ü or ñ, pass through unchanged.
                _mensagem = _mensagem.Replace('á', 'a').Replace('à', 'a').Replace('ã', 'a').Replace('â', 'a');
                _mensagem = _mensagem.Replace('é', 'e').Replace('è', 'e').Replace('ê', 'e');
                _mensagem = _mensagem.Replace('í', 'i').Replace('ì', 'i').Replace('î', 'i');
                _mensagem = _mensagem.Replace('ó', 'o').Replace('ò', 'o').Replace('õ', 'o').Replace('ô', 'o');
                _mensagem = _mensagem.Replace('ú', 'u').Replace('ù', 'u').Replace('û', 'u');
                _mensagem = _mensagem.Replace('ç', 'c').Replace('Ç', 'C');

                _mensagem = _mensagem.Replace('Á', 'A').Replace('À', 'A').Replace('Ã', 'A').Replace('Â', 'A');
                _mensagem = _mensagem.Replace('É', 'E').Replace('È', 'E').Replace('Ê', 'E');
                _mensagem = _mensagem.Replace('Í', 'I').Replace('Ì', 'I').Replace('Î', 'I');
                _mensagem = _mensagem.Replace('Ó', 'O').Replace('Ò', 'O').Replace('Õ', 'O').Replace('Ô', 'O');
                _mensagem = _mensagem.Replace('Ú', 'U').Replace('Ù', 'U').Replace('Û', 'U');

                // Ampersands are escaped only when the text has no "&amp;" yet. This runs before
                // the <, >, quote and apostrophe replacements, whose new entities begin with '&'
                // and so are not escaped a second time. Example: "A & B <x>" becomes "A &amp; B
                // &lt;x&gt;".
                if (!_mensagem.Contains("&amp;") && _mensagem.Contains("&")) //Implentação de 12/08/2024 para tratar falha de schema
                    _mensagem = _mensagem.Replace("&", "&amp;");                             //“Falha no Schema, elemento inválido ‘Discriminacao’. Os valores '' são inválidos para o tipo 'tsSimNao'. “A mensagem de erro encontrada é: Valor '' é inválido para o tipo 'tsSimNao'.”

                _mensagem = _mensagem.Replace("<", "&lt;").Replace(">", "&gt;");
                _mensagem = _mensagem.Replace("\"", "&quot;").Replace("\'", "&#39;");
                _mensagem = _mensagem.Replace("º", "o").Replace("ª", "a");
                return _mensagem;
            }
        }

        /// <summary>
        /// E-mail de destino com vários endereços separados com vírgula ou ponto e Virgula
        /// </summary>
        public static string GetFirstEmail(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return string.Empty;
            }

            // Divide a string considerando os delimitadores ';' e ','
            char[] delimiters = { ';', ',' };
            string[] emails = input.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

            // Retorna o primeiro e-mail após trim
            if (emails.Length > 0)
            {
                return emails[0].Trim();
            }

            return string.Empty; // Retorna string vazia se não houver e-mails
        }

        /// <summary>
        /// Verifica se a string possui apenas '0' e retorna false.
        /// Se possuir qualquer outro caractere diferente de '0' retorna true.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static bool IsNotJustZeros(string input)
        {
            // Null or empty counts as just zeros. "000" gives false, while "0a0" or " 0" gives
            // true, because any character other than '0', even a space, counts.
            if (string.IsNullOrEmpty(input))
                return false;

            foreach (char c in input)
            {
                if (c != '0')
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Calcula o Dígito Verificador e complementa o código da NFSe, forma 001 da RF.
        /// </summary>
        /// <param name="idNFSe"></param>
        public static string CalcularDigitoInfNFSeNacional(string idNFSe)
        {
            // Weights run from 2 to 9 starting at the rightmost character and then restart at 2.
            // The check digit is 11 minus the sum modulo 11, with 10 and 11 mapped to 0. Example:
            // for "123", 3×2 + 2×3 + 1×4 = 16, 16 % 11 = 5 and 11 − 5 = 6, so "1236" is returned.
            int pesoBase = 2;  // Peso máximo inicial
            int soma = 0;

            // Percorre os caracteres de trás para frente
            for (int i = idNFSe.Length - 1; i >= 0; i--)
            {
                // Expects digits only: any other character adds its code distance from '0' into
                // the sum, and a null idNFSe throws on Length.
                int digito = idNFSe[i] - '0';  // Converte o caractere para número
                soma += digito * pesoBase;  // Multiplica pelo peso e acumula

                pesoBase++;
                if (pesoBase > 9)  // Reinicia o peso para 2 após 9
                    pesoBase = 2;
            }

            int resto = soma % 11;
            int digitoVerificador = 11 - resto;

            // A remainder of 0 gives 11 and a remainder of 1 gives 10. Both become digit 0, so the
            // appended digit is always a single character.
            if (digitoVerificador == 10 || digitoVerificador == 11)
                digitoVerificador = 0;

            idNFSe += digitoVerificador.ToString();
            return idNFSe;
        }

        /// <summary>
        /// Este método é destinado a Proxy Http "somente" para a Nota Fiscal de Serviço
        /// </summary>
        public static IWebProxy GetProxy(ConfiguracaoProxy _configProxy)
        {
            if (_configProxy != null && _configProxy.UsaProxy)
            {
                NetworkCredential proxyCredentials = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                // With UsaPorta the proxy is built from the trimmed address and PortaProxy.
                // Otherwise the address alone is used, and the true argument bypasses the proxy
                // for local addresses. A null Endereco throws on Trim.
                IWebProxy iproxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) :
                                                         new WebProxy(_configProxy.Endereco.Trim(), true);

                // Credentials are set only when authentication is required and Usuario is not
                // blank. Senha is never checked, so an empty password is still sent with the user
                // name.
                if (_configProxy.RequerAutenticacao)
                {
                    if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                        iproxy.Credentials = proxyCredentials;
                }

                return iproxy;
            }
            else
                return null;
        }
    }
}
