using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Text;
using MelleVik.Modelo;
using DevExpress.XtraReports.UI;
using System.Reflection;
using System.Data;
using BarcodeLib;
using System.Drawing;
using System.Drawing.Imaging;

namespace MelleVik.Danfe.Utils
{
    /// <summary>
    /// Realiza o processamento do XML e DataSet para o relatório DevExpress da GNRE
    /// </summary>
    public class ProcessadorRelatorioGNRE : IDisposable
    {
        #region DeclaraçÃo de variáveis
        /// <summary>
        /// Representa o Data Set fortemente tipado do xsd gerado para Gnre Danfe
        /// </summary>
        private readonly DataSetGnre dsGnre;
        #endregion

        #region "Propriedades"

        /// <summary>
        /// Configurações locais
        /// </summary>
        private Configuracoes Configuracao { get; set; }

        /// <summary>
        /// PDFs como Stream
        /// </summary>
        private Dictionary<int, Stream> GnreStream { get; set; }
        #endregion

        #region "Métodos"
        /// <summary>
        /// Construtor dos relatorios GNRE
        /// </summary>
        public ProcessadorRelatorioGNRE(Configuracoes configuracao)
        {
            GnreStream = new Dictionary<int, Stream>();
            dsGnre = new DataSetGnre();
        }

        /// <returns>Retorna um dataset preenchido</returns>
        public DataSetGnre GetDataSet()
        {
            return dsGnre;
        }

        /// <returns>Retorna um relatório de nota fiscal em stream</returns>
        public Stream GetGnreStream(int idNotaFiscal)
        {

            Stream gnreStream = null;

            // Returns null when no PDF was stored under this id.
            if (GnreStream.ContainsKey(idNotaFiscal))
            {
                gnreStream = GnreStream[idNotaFiscal];
            }

            return gnreStream;
        }

        public List<Stream> GetListGnreStream()
        {
            return
                GnreStream.Select(x => x.Value).ToList();
        }

        /// <summary>
        /// Gera o nome do arquivo
        /// </summary>
        private string GerarNomeArquivoPdf(ushort numeroControle)
        {
            return Configuracao.CaminhoExportacao + @"\" + numeroControle.ToString() + ".pdf";
        }
        /// <summary>
        /// Cria um novo dataset da guia
        /// </summary>
        private DataSetGnre CriarDataSet()
        {
            var ds = new DataSetGnre();
            return ds;
        }
        /// <summary>
        /// Adiciona as informações da guía no dataset de impressão.
        /// </summary>       
        private bool AdicionaGuia(DataSet dsXml)
        {
            // Returns false when the XML has no "guia" element, because ReadXml then creates no
            // table with that name.
            if (dsXml.Tables["guia"] == null) return false;

            // Only the first row of the "guia" table is read. The table must have at least one row
            // or Rows[0] throws; any further rows are ignored.
            var numero = dsXml.Tables["guia"].Rows[0]["cCodigoBarra"].ToString();

            var row = dsGnre.Guia.NewGuiaRow();

            row.NumeroControle = TratarCampo(dsXml.Tables["guia"].Rows[0], "cNumeroControle");
            row.RazaoSocialEmitente = TratarCampo(dsXml.Tables["guia"].Rows[0], "cRazaoSocialEmitente");
            row.UfFavorecida = TratarCampo(dsXml.Tables["guia"].Rows[0], "cUfFavorecida");
            row.CodigoReceita = TratarCampo(dsXml.Tables["guia"].Rows[0], "cCodigoReceita");
            row.CnpjCpfEmitente = TratarCampo(dsXml.Tables["guia"].Rows[0], "cCnpjCpfEmitente");
            row.EnderecoEmitente = TratarCampo(dsXml.Tables["guia"].Rows[0], "cEnderecoEmitente");
            row.MunicipioEmitente = TratarCampo(dsXml.Tables["guia"].Rows[0], "cMunicipioEmitente");
            row.CepEmitente = TratarCampo(dsXml.Tables["guia"].Rows[0], "cCepEmitente");
            row.DtVencimento = TratarCampo(dsXml.Tables["guia"].Rows[0], "cDtVencimento");
            row.DocumentoOrigem = TratarCampo(dsXml.Tables["guia"].Rows[0], "cDocumentoOrigem");
            row.PeriodoReferencia = TratarCampo(dsXml.Tables["guia"].Rows[0], "cPeriodoReferencia");
            row.ValorPrincipal = TratarCampo(dsXml.Tables["guia"].Rows[0], "cValorPrincipal");
            row.AtualizacaoMonetaria = TratarCampo(dsXml.Tables["guia"].Rows[0], "cAtualizacaoMonetaria");
            row.Juros = TratarCampo(dsXml.Tables["guia"].Rows[0], "cJuros");
            row.Multa = TratarCampo(dsXml.Tables["guia"].Rows[0], "cMulta");
            row.TotalReceber = TratarCampo(dsXml.Tables["guia"].Rows[0], "cTotalReceber");
            row.CnpjCpfDestinatario = TratarCampo(dsXml.Tables["guia"].Rows[0], "cCnpjCpfDestinatario");
            row.MunicipioDestinatario = TratarCampo(dsXml.Tables["guia"].Rows[0], "cMunicipioDestinatario");
            row.UfEmitente = TratarCampo(dsXml.Tables["guia"].Rows[0], "cUfEmitente");
            row.FoneEmitente = TratarCampo(dsXml.Tables["guia"].Rows[0], "cFoneEmitente");
            row.ConvenioProtocolo = TratarCampo(dsXml.Tables["guia"].Rows[0], "cConvenioProtocolo");
            row.Produto = TratarCampo(dsXml.Tables["guia"].Rows[0], "cProduto");
            row.Parcela = TratarCampo(dsXml.Tables["guia"].Rows[0], "cParcela");
            // The typeable line is built only when the barcode exists, since FormatarCodigoBarras
            // needs a 44-character code.
            if (!String.IsNullOrEmpty(numero))
            {
                row.CodigoBarra = TratarCampo(dsXml.Tables["guia"].Rows[0], "cCodigoBarra");

                row.LinhaDigitavel = FormatarCodigoBarras(TratarCampo(dsXml.Tables["guia"].Rows[0], "cCodigoBarra"));
            }

            row.RazaoSocialDestinatario = TratarCampo(dsXml.Tables["guia"].Rows[0], "cRazaoSocialDestinatario");

            // dsGnre is shared by every call on this instance; ImprimirGNRE clears it before each
            // guide is added.
            dsGnre.Guia.AddGuiaRow(row);
            return true;
        }


        /// <summary>
        /// Formata o valor de acordo com o tipo e formatação passado
        /// </summary>
        /// <param name="valor">valor para ser tratado</param>
        /// <param name="tipo">tipo do dado</param>
        /// <param name="formatacao">formatação</param>
        /// <param name="mascara">mascara a ser aplicadas com 0 ou #</param>
        private static string TratarValor(string valor, TipoCampo tipo, String formatacao, String mascara)
        {
            string valorRetorno = valor;

            if (!string.IsNullOrEmpty(formatacao))
            {
                switch (tipo)
                {
                    case TipoCampo.Data:
                        valorRetorno = string.IsNullOrEmpty(valorRetorno) ? string.Empty : valorRetorno;
                        // An empty date string stays empty and is still passed to
                        // Convert.ToDateTime.
                        valorRetorno = Convert.ToDateTime(valorRetorno).ToString(formatacao);
                        break;
                    case TipoCampo.NumeroInteiro:
                        valorRetorno = string.IsNullOrEmpty(valorRetorno) ? "0" : valorRetorno;
                        valorRetorno = Convert.ToInt64(valorRetorno).ToString(formatacao);
                        break;
                    case TipoCampo.NumeroValor:
                        valorRetorno = string.IsNullOrEmpty(valorRetorno) ? "0" : valorRetorno;
                        // The input is parsed with a dot as the decimal separator, e.g. "1234.50";
                        // the output uses the current culture's format.
                        valorRetorno = Convert.ToDecimal(valorRetorno, new System.Globalization.CultureInfo("en-US")).ToString(formatacao);
                        break;
                    case TipoCampo.Hora:
                        valorRetorno = string.IsNullOrEmpty(valorRetorno) ? "0" : valorRetorno;
                        valorRetorno = Convert.ToDateTime(valorRetorno).ToString(formatacao);
                        break;
                }
            }

            // When a mask is given, entities are not converted, since Formatar keeps only digits
            // anyway.
            if (!string.IsNullOrEmpty(mascara))
                valorRetorno = Formatar(valorRetorno, mascara);
            else
            {
                valorRetorno = ConverterCaractersEspeciais(valorRetorno);
            }

            return valorRetorno;
        }

        /// <summary>
        /// Obtem o valor da coluna e realiza o tratamento de formatação se houver
        /// </summary>
        /// <param name="row">Linha com a coluna</param>
        /// <param name="nomeCampo">Nome da coluna</param>
        /// <param name="tipo">Tipo do campo</param>
        /// <param name="formatacao">Formatação da coluna</param>
        /// <param name="mascara">Mascara nome a ser aplicada</param>
        private static string TratarCampo(DataRow row, string nomeCampo, TipoCampo tipo, String formatacao, String mascara)
        {
            // A missing column returns a fixed default without going through formatting or
            // masking.
            if (!row.Table.Columns.Contains(nomeCampo))
            {
                if (tipo == TipoCampo.NumeroInteiro)
                    return "0";
                else if (tipo == TipoCampo.NumeroValor)
                    return "0,00";
                else
                    return string.Empty;
            }

            // A DBNull value turns into an empty string here.
            var valorTotalColuna = row[nomeCampo].ToString();
            valorTotalColuna = TratarValor(valorTotalColuna, tipo, formatacao, mascara);

            return valorTotalColuna;
        }

        private static string ConverterCaractersEspeciais(string valor)
        {
            string valorTratado = string.Empty;

            // "&amp;" is replaced first, so a doubly escaped "&amp;lt;" ends up as "<".
            valorTratado = valor.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&apos;", "'").Replace("&quot;", "\"").Replace("&#39;", "'");

            return valorTratado;
        }
        /// <summary>
        /// Formata um valor de acordo com uma mascara
        /// </summary>
        /// <param name="valor">O valor que se quer formatar</param>
        /// <param name="mascara">A mascara utilizada para formatar.</param>
        /// <returns>Retorna a string formatada</returns>
        private static string Formatar(string valor, string mascara)
        {
            var valorOriginal = new StringBuilder();

            // Only digits survive, so any punctuation already in the value is replaced by the
            // mask's own characters.
            foreach (char c in valor)
            {
                if (Char.IsNumber(c))
                    valorOriginal.Append(c);
            }

            int id = mascara.Length;

            var ic = valorOriginal.Length;

            // Walks the mask from the right until every extracted digit has a '#' slot. With mask
            // "##.###-#" and "12345" it stops at index 1, so the unused leading mask text is
            // dropped and the result is "1.234-5".
            while (ic > 0 && id > 0)
            {
                if (mascara[--id] == '#')
                    ic--;
            }

            var sb = new StringBuilder();

            // Constroi a string formatada.
            for (; id < mascara.Length; id++)
            {
                // If there are more digits than '#' slots, ic stays above zero and the leftmost
                // digits are dropped.
                sb.Append((mascara[id] == '#') ? valorOriginal[ic++] : mascara[id]);
            }

            // Retorna o resultado.
            return sb.ToString();
        }

        /// <summary>
        /// Obtem o valor da coluna e realiza o tratamento de formatação se houver
        /// </summary>
        /// <param name="row">Linha com a coluna</param>
        /// <param name="nomeCampo">Nome da coluna</param>
        /// <param name="tipo">Tipo do campo</param>
        /// <param name="formatacao">Formatação da coluna</param>
        private static string TratarCampo(DataRow row, string nomeCampo, TipoCampo tipo, String formatacao)
        {
            return TratarCampo(row, nomeCampo, tipo, formatacao, null);
        }

        /// <summary>
        /// Obtem o valor da coluna e realiza o tratamento de formatação se houver
        /// </summary>
        /// <param name="row">Linha com a coluna</param>
        /// <param name="nomeCampo">Nome da coluna</param>
        /// <param name="tipo">Tipo do campo</param>
        private static string TratarCampo(DataRow row, string nomeCampo, TipoCampo tipo)
        {
            return TratarCampo(row, nomeCampo, tipo, null);
        }

        /// <summary>
        /// Obtem o valor da coluna como string e realiza o tratamento de formatação se houver
        /// </summary>
        /// <param name="row">Linha com a coluna</param>
        /// <param name="nomeCampo">Nome da coluna</param>
        private static string TratarCampo(DataRow row, string nomeCampo)
        {
            return TratarCampo(row, nomeCampo, TipoCampo.Texto);
        }
        /// <summary>
        /// Obtem o Dataset a partir do XML da GNRE.
        /// </summary>
        /// <param name="xmlGnre">Conteúdo XML da guia</param>
        private DataSet ObterDataSet(string xmlGnre)
        {
            // XDocument.Parse throws XmlException on malformed XML before any DataSet is built.
            var doc = XDocument.Parse(xmlGnre);
            using (var reader = doc.CreateReader())
            {
                var ds = new DataSet();
                // ReadXml infers tables from element names, so a repeated or nested "guia" element
                // becomes the "guia" table.
                ds.ReadXml(reader);
                reader.Close();
                return ds;
            }
        }
        /// <summary>
        /// Gera o código de barra para impressão na GNRE.
        /// </summary>
        private static byte[] GerarCodigoBarra(string codigo)
        {
            try
            {
                byte[] retorno = null;
                // LOGMARS is the Code 39 variant used by BarcodeLib; the image is returned as BMP
                // bytes.
                using (var barcode = new Barcode(codigo, TYPE.LOGMARS))
                {
                    using (MemoryStream stream = new MemoryStream())
                    {
                        using (Image image = barcode.Encode(TYPE.LOGMARS, codigo))
                        {
                            image.Save(stream, ImageFormat.Bmp);                    
                            retorno = stream.ToArray();
                        }
                    }
                }
                return retorno;

            }
            catch (Exception ex)
            {
                // The original exception becomes text in the message and is not kept as the inner
                // exception.
                throw new Exception("Erro ao gerar o código de barra: " + ex.Message + " - StackTrace: " + ex.StackTrace);
            }
        }
        /// <summary>
        /// Gera o PDF da guia a partir do XML informado.
        /// </summary>
        public byte[] ImprimirGNRE(string ArquivoXml)
        {
            try
            {
                // The layout is read from the embedded resource, so its name must match the
                // assembly's default namespace and folder.
                Stream stream = Assembly.GetAssembly(typeof(ProcessadorRelatorioGNRE)).GetManifestResourceStream("MelleVik.Danfe.Utils.Relatorio.GuiaGnre.repx");
                XtraReport report = new XtraReport();
                report.LoadLayout(stream);

                using (DataSet ds = ObterDataSet(ArquivoXml))
                {
                    dsGnre.Clear();
                    // The temporary DataSet from the XML can be disposed here because its values
                    // have already been copied into dsGnre.
                    AdicionaGuia(ds);
                }
                // The report binds to dsGnre, so it shows every Guia row this instance holds.
                report.DataSource = dsGnre;
                // Turning off both dialogs keeps report generation from opening any window.
                report.ShowPrintStatusDialog = false;
                report.ShowPrintMarginsWarning = false;
                // Builds the pages from the current dsGnre content before they are exported to
                // PDF.
                report.CreateDocument();
                var memory = new MemoryStream();
                report.ExportToPdf(memory);
                var retorno = memory.ToArray();
                report.Dispose();
                return retorno;
            }
            catch (Exception ex)
            {
                // Only the message is kept; the inner exception and its stack trace are not passed
                // on.
                throw new ApplicationException("Erro na geração da impressão: " + ex.Message);
            }
        }
        /// <summary>
        /// Formata o codigo de barras para imprissão na GNRE.
        /// </summary>
        /// <param name="valor">Código de barras</param>
        private static string FormatarCodigoBarras(string valor)
        {
            if (string.IsNullOrEmpty(valor)) return valor;

            // The code must have at least 44 characters or Substring throws
            // ArgumentOutOfRangeException; characters after position 44 are ignored.
            var primeiroCodigo = valor.ToString().Substring(0, 11);
            var segundoCodigo = valor.ToString().Substring(11, 11);
            var terceiroCodigo = valor.ToString().Substring(22, 11);
            var quartoCodigo = valor.ToString().Substring(33, 11);

            // Each 11-character block is followed by a space and its mod-11 digit, so 44 input
            // characters become a 55-character line in four groups.
            primeiroCodigo = primeiroCodigo + " " + Mod11(primeiroCodigo, 9, 0).ToString() + " ";
            segundoCodigo = segundoCodigo + " " + Mod11(segundoCodigo, 9, 0).ToString() + " ";
            terceiroCodigo = terceiroCodigo + " " + Mod11(terceiroCodigo, 9, 0).ToString() + " ";
            quartoCodigo = quartoCodigo + " " + Mod11(quartoCodigo, 9, 0).ToString();

            var codigoCompleto = primeiroCodigo + segundoCodigo + terceiroCodigo + quartoCodigo;
            return codigoCompleto.ToString();
        }

        /// <summary>
        /// Este algoritmo pegar o módulo 11 de bancos, entidades de crédito e governo.
        /// </summary>
        /// <param name="valor">Valor para verificar o algoritmo</param>
        private static int Mod11(string valor)
        {
            int digito;
            int soma = 0;
            int sequencia = 2;
            int limite = 9;
            
            for (int indice = 0; indice < valor.Length; indice++)
            {
                soma += (Convert.ToInt32(valor[indice]) * sequencia);
                if (sequencia < limite)
                    sequencia++;
                else
                    sequencia = 2;
            }

            digito = 11 - (soma % 11);

            if (digito > 9)
                digito = 0;

            return digito;
        }
        public static int Mod11(String seq, int lim, int flag)
        {
            int retorno = 0;
            int mod11 = 0;
            int indice = 0;
            int peso = 0;
            int d = 0;
            string valor = String.Empty;

            // Weights run from lim down to 2 and wrap back to lim, chosen so the rightmost digit
            // always gets weight 2. For an 11-digit block with lim 9 the start is 1 + 11 % 8 = 4,
            // giving weights 4,3,2,9,8,7,6,5,4,3,2.
            retorno = 1 + (seq.Length % (lim - 1)); //retorna o termo do peso

            if (retorno == 1)
                retorno = lim;

            // Every character must be a digit, because Convert.ToInt32 on a non-numeric string
            // throws FormatException.
            while (indice < seq.Length)
            {
                valor = seq.Substring(indice, 1);
                mod11 += (Convert.ToInt32(valor) * retorno);
                retorno--;
                if (retorno == 1)
                    retorno = lim;

                indice++;
            }

            peso = (mod11 % 11);

            // With flag 1 the raw remainder (0 to 10) is returned instead of a check digit.
            if (flag == 1)
            {
                return peso;
            }
            else
            {
                // Remainders 0 and 1 both give check digit 0; any other remainder r gives 11 - r.
                // For "00000000001" the sum is 1 * 2 = 2, so the digit is 9.
                if (peso == 0 || peso == 1)
                {
                    d = 0;
                }
                else
                {
                    d = 11 - peso;
                }
                return d;
            }
        }

        #endregion


        #region IDisposable Members

        /// <summary>
        /// Libera os recursos alocados
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
    }
}
