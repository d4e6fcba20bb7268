using System;
using System.IO;
using System.Text;

namespace MelleVik.Aplicacao.ServicoWCF
{
    /// <summary>
    /// Lê de um corpo multipart/form-data o conteúdo do arquivo enviado no campo informado
    /// </summary>
    public class HttpMultipartParser
    {
        public bool Success { get; private set; }
        public byte[] FileContents { get; private set; }

        public HttpMultipartParser(Stream stream, string nomeCampo)
        {
            byte[] dados = Misc.ToByteArray(stream);
            // ISO-8859-1 mantém um caractere por byte, então as posições do texto valem para os bytes
            string conteudo = Encoding.GetEncoding("ISO-8859-1").GetString(dados);

            int fimDelimitador = conteudo.IndexOf("\r\n");
            if (fimDelimitador <= 0)
                return;
            byte[] delimitador = Encoding.ASCII.GetBytes("\r\n" + conteudo.Substring(0, fimDelimitador));

            int posicaoCampo = conteudo.IndexOf("name=\"" + nomeCampo + "\"", StringComparison.OrdinalIgnoreCase);
            if (posicaoCampo < 0)
                return;
            int inicio = conteudo.IndexOf("\r\n\r\n", posicaoCampo);
            if (inicio < 0)
                return;
            inicio += 4;

            int fim = Misc.IndexOf(dados, delimitador, inicio);
            if (fim < 0)
                return;

            FileContents = new byte[fim - inicio];
            Buffer.BlockCopy(dados, inicio, FileContents, 0, FileContents.Length);
            Success = true;
        }
    }
}
