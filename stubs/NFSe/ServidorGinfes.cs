// Stand-in (NFS-e): loopback Ginfes server: the ABRASF 1.0 messages of Ginfes v03 (RecepcionarLoteRpsV3, ConsultarLoteRpsV3,
// ConsultarSituacaoLoteRpsV3, ConsultarNfsePorRpsV3, ConsultarNfseV3, CancelarNfse(V3); answer in an unqualified "return")
// and the print pages read by ImpressaoNFSeGinfes: GET consultarNota/{protocolo 9}{número}{CNPJ 14} and POST exportacao (PDF).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Xml.Linq;

namespace NFSeStub
{
    /// <summary>
    /// Serves the Ginfes flavor of the shared ABRASF stub on loopback. SOAP requests go to the base
    /// class, while a GET to consultarNota and a POST to exportacao imitate the print pages. The
    /// GET splits the digits after consultarNota into protocol, note number and CNPJ, and answers
    /// with a hidden form. The POST reads that form's nfs field back to find the same stored note,
    /// and returns a one-page PDF built by Pdf.
    /// </summary>
    public class ServidorGinfes : ServidorAbrasf
    {
        public const string NsTiposGinfes = "http://www.ginfes.com.br/tipos_v03.xsd";

        public ServidorGinfes(int porta) : base(porta)
        {
            NsTipos = NsTiposGinfes;
            Versao1 = true;
            VersaoLayout = "3";
            RetornoFixo = "return";
        }

        /// <summary>
        /// The message list goes unqualified (its messages in the types namespace): the one form every Ginfes reader of
        /// MelleVik.Aplicacao.NFSe accepts (ConsultaNotaPorNumeroNFSeGinfes reads only that one).
        /// </summary>
        protected override XElement ListaMensagens(XNamespace nsR, IEnumerable<Mensagem> mensagens, XNamespace nsTipos = null)
        {
            return base.ListaMensagens(XNamespace.None, mensagens, nsTipos);
        }

        protected override Resposta Atender(HttpListenerRequest requisicao, string corpo)
        {
            var caminho = requisicao.Url.AbsolutePath;
            if (requisicao.HttpMethod == "POST" && caminho.EndsWith("/exportacao"))
                return Exportar(HttpUtility.ParseQueryString(corpo));
            return base.Atender(requisicao, corpo);
        }

        protected override Resposta AtenderGet(HttpListenerRequest requisicao)
        {
            var caminho = requisicao.Url.AbsolutePath;
            var i = caminho.IndexOf("/consultarNota", StringComparison.Ordinal);
            if (i < 0)
                return base.AtenderGet(requisicao);
            // The client appends protocol (9 digits), note number and CNPJ (14 digits) to the configured URL.
            var cauda = Xml.SoDigitos(caminho.Substring(i + "/consultarNota".Length) + requisicao.Url.Query);
            var nota = cauda.Length > 23 ? NotaDaCauda(cauda) : null;
            if (nota == null)
            {
                Log("impressão: nota inexistente (" + cauda + ")");
                return Html("<html><body><p>Nota Fiscal inexistente!</p></body></html>");
            }
            Log("impressão: página da NFS-e " + nota.Numero + " do CNPJ " + nota.Cnpj);
            return Html("<html><body><form name=\"frm\" method=\"post\" action=\"exportacao\">"
                        + "<input type=\"hidden\" name=\"nfs\" value=\"" + nota.Cnpj + "-" + nota.Numero + "\">"
                        + "<input type=\"hidden\" name=\"nomeRelatorio\" value=\"nfs_ver4\">"
                        + "<input type=\"hidden\" name=\"imprime\" value=\"1\" id=\"imprime\">"
                        + "<input type=\"hidden\" name=\"tipo\" value=\"pdf\" id=\"tipo\">"
                        + "<input type=\"hidden\" name=\"path\" value=\"/" + nota.Cnpj + "\" id=\"path\">"
                        + "</form></body></html>");
        }

        private NotaArmazenada NotaDaCauda(string cauda)
        {
            var protocolo = cauda.Substring(0, 9);
            var cnpj = cauda.Substring(cauda.Length - 14);
            int numero;
            if (!int.TryParse(cauda.Substring(9, cauda.Length - 23), out numero))
                return null;
            var nota = Armazem.NotaPorNumero(cnpj, numero);
            return nota != null && nota.Protocolo.TrimStart('0') == protocolo.TrimStart('0') ? nota : null;
        }

        private Resposta Exportar(System.Collections.Specialized.NameValueCollection formulario)
        {
            var partes = (formulario["nfs"] ?? "").Split('-');
            int numero;
            var nota = partes.Length == 2 && int.TryParse(partes[1], out numero) ? Armazem.NotaPorNumero(partes[0], numero) : null;
            if (nota == null)
                return Html("<html><body><img src=\"imagens/erro.gif\"><table><tr><td class=\"mensagem\">Nota Fiscal inexistente!</td></tr></table></body></html>");
            Log("impressão: PDF da NFS-e " + nota.Numero);
            var linhas = new List<string>
            {
                "NOTA FISCAL DE SERVICOS ELETRONICA - NFS-e",
                "Numero: " + nota.Numero + "    Codigo de verificacao: " + nota.CodigoVerificacao,
                "Emissao: " + nota.DataEmissao.ToString("dd/MM/yyyy HH:mm:ss"),
                "Prestador CNPJ: " + nota.Cnpj + "    Inscricao municipal: " + nota.InscricaoMunicipal,
                "RPS: " + nota.NumeroRps + " serie " + nota.SerieRps + "    Protocolo: " + nota.Protocolo,
                "Valor dos servicos: R$ " + Xml.Valor(nota.ValorServicos),
                "Discriminacao: " + (nota.Discriminacao ?? ""),
                nota.Cancelada ? "NFS-e CANCELADA em " + nota.DataCancelamento.ToString("dd/MM/yyyy HH:mm") : ""
            };
            return new Resposta(200, "application/pdf", Pdf.Gerar(linhas));
        }

        private static Resposta Html(string html)
        {
            return new Resposta(200, "text/html; charset=utf-8", html);
        }
    }

    /// <summary>A one-page PDF of text lines (Helvetica), enough for the printed note.</summary>
    public static class Pdf
    {
        public static byte[] Gerar(IList<string> linhas)
        {
            var texto = new StringBuilder("BT /F1 11 Tf 50 800 Td 14 TL\n");
            foreach (var l in linhas)
                texto.Append("(").Append(Ascii(l).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*\n");
            texto.Append("ET");
            var objetos = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
                "<< /Length " + texto.Length + " >>\nstream\n" + texto + "\nendstream"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var posicoes = new List<int>();
            for (var i = 0; i < objetos.Length; i++)
            {
                posicoes.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objetos[i]).Append("\nendobj\n");
            }
            var xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objetos.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (var p in posicoes) pdf.Append(p.ToString("0000000000")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objetos.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        private static string Ascii(string s)
        {
            var d = s.Normalize(NormalizationForm.FormD);
            return new string(d.Where(c => c < 128).ToArray());
        }
    }
}
