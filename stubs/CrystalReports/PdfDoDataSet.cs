// Stand-in renderer shared by the Crystal Reports and DevExpress stand-ins: a plain PDF (PDFsharp) listing a DataSet's tables and rows.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace StandIn.Relatorios
{
    internal static class PdfDoDataSet
    {
        /// <summary>Writes the layout name, the parameters and every non-empty table row by row, text only.</summary>
        public static void Escrever(Stream destino, string layout, DataSet dados, IDictionary<string, object> parametros)
        {
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new FonteDejaVu();

            var linhas = new List<string> { layout ?? string.Empty };
            if (parametros != null)
                linhas.AddRange(parametros.Select(p => p.Key + " = " + p.Value));
            if (dados != null)
            {
                foreach (DataTable tabela in dados.Tables)
                {
                    if (tabela.Rows.Count == 0) continue;
                    linhas.Add("[" + tabela.TableName + "]");
                    foreach (DataRow linha in tabela.Rows)
                    {
                        var campos = tabela.Columns.Cast<DataColumn>()
                            .Where(c => c.DataType != typeof(byte[]) && !linha.IsNull(c) && linha[c].ToString().Length > 0)
                            .Select(c => c.ColumnName + ": " + linha[c]);
                        linhas.AddRange(Quebrar(campos, 120));
                    }
                }
            }

            using (var documento = new PdfDocument())
            {
                var fonte = new XFont("DejaVu Sans", 7, XFontStyleEx.Regular, new XPdfFontOptions(PdfFontEncoding.WinAnsi));
                XGraphics grafico = null;
                double y = 0;
                foreach (string texto in linhas)
                {
                    if (grafico == null || y > 800)
                    {
                        grafico?.Dispose();
                        grafico = XGraphics.FromPdfPage(documento.AddPage());
                        y = 30;
                    }
                    grafico.DrawString(texto, fonte, XBrushes.Black, 20, y);
                    y += 9;
                }
                grafico?.Dispose();
                documento.Save(destino, false);
            }
        }

        /// <summary>Joins the fields with " | " into lines of about the given width; a line break in a value starts a new line.</summary>
        private static IEnumerable<string> Quebrar(IEnumerable<string> campos, int largura)
        {
            var linha = new StringBuilder();
            foreach (string parte in campos.SelectMany(c => c.Replace("\r", "").Split('\n')))
            {
                if (linha.Length > 0 && linha.Length + parte.Length > largura)
                {
                    yield return linha.ToString();
                    linha.Clear();
                }
                linha.Append(linha.Length > 0 ? " | " : "").Append(parte);
            }
            if (linha.Length > 0)
                yield return linha.ToString();
        }

        /// <summary>DejaVu Sans from the Debian fonts-dejavu-core package, for every family PDFsharp asks for.</summary>
        private class FonteDejaVu : IFontResolver
        {
            public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
            {
                return new FontResolverInfo("DejaVuSans");
            }

            public byte[] GetFont(string faceName)
            {
                return File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf");
            }
        }
    }
}
