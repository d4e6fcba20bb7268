/*
 * Builds an NFC-e consumer receipt as PDF bytes from a note's XML. ImprimirNFCe loads a report
 * layout embedded in the assembly and reads the XML into a DataSet. It then calls
 * MontaDtHeaderRodape and MontaConteudo, which read that DataSet and add the "HeaderRodape" and
 * "Conteudo" tables to the "CupomFiscal" data set the report is bound to. The header step builds
 * one row of emitter, totals, payment, access key, protocol, consumer and status text, and the
 * content step builds one row per product. Both steps use fields set earlier in ImprimirNFCe, so
 * they only work when it calls them, and in that order.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.IO;
using System.Text;
using BarcodeLib;
using DevExpress.XtraReports.UI;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Danfe.Utils
{
    /// <summary>
    /// Holds one emitter and one note, given to the constructor. Each ImprimirNFCe call rebuilds
    /// the parsed XML and the report data set from them.
    /// </summary>
    public class ProcessadorRelatorioNFCe
    {
        /// <summary>
        /// Supplies the logo bytes, and a fallback CNPJ and company name when the XML's emit row
        /// has no value for them.
        /// </summary>
        private Emitente umEmitente;
        /// <summary>
        /// The note XML as read by DataSet.ReadXml. Each XML element with child elements becomes a
        /// table named after the element, such as "emit", "ide", "ICMSTot", "prod" and "detPag",
        /// and the code reads those tables by name.
        /// </summary>
        private DataSet dataSetXml;
        /// <summary>
        /// The "CupomFiscal" data set handed to the report. MontaDtHeaderRodape and MontaConteudo
        /// each add one table to it.
        /// </summary>
        private DataSet DsRelatorio;
        private DataTable dtHeaderRodape;
        /// <summary>
        /// Source of the note XML text (XmlDanfe) and of the cancellation flag that adds "NFC-e
        /// CANCELADA" to the status text.
        /// </summary>
        private ListaDanfe umDanfce;
        /// <summary>
        /// Construtor do processador do relatorio de NFCe
        /// </summary>
        /// <param name="_emitente">recebe o emitente</param>
        /// <param name="_umDanfce">recebe xml da nota</param>
        public ProcessadorRelatorioNFCe(Emitente _emitente, ListaDanfe _umDanfce)
        {
            this.umDanfce = _umDanfce;
            this.umEmitente = _emitente;
        }

        /// <summary>
        /// Executa a montagem do relatório
        /// </summary>
        public byte[] ImprimirNFCe()
        {
            // Everything below, including both building steps, runs in this try, so every failure
            // reaches the caller as the ApplicationException thrown in the catch.
            try
            {
                //Alimento o stream do Relatorio         
                Stream reportObjectModel = Assembly.GetAssembly(typeof(ProcessadorRelatorioNFCe)).GetManifestResourceStream(
                                    "MelleVik.Danfe.Utils.RelatorioDanfeNFCe.RelatorioNFCe.repx");
                //Alimento o XMLDataAdapter
                dataSetXml = new DataSet();
                // Filled from the XML string encoded as UTF-8. It must be ready before the two
                // building steps below, since both read its tables.
                dataSetXml.ReadXml(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(umDanfce.XmlDanfe)));
                XtraReport xtraReport = new XtraReport();
                //Carrego o Relatório
                xtraReport.LoadLayout(reportObjectModel);
                // Created before the building steps because each of them adds its table here. The
                // report gets the tables only after both have run.
                DsRelatorio = new DataSet("CupomFiscal");
                MontaDtHeaderRodape();
                MontaConteudo();
                // Set the XtraReport's DataSource

                xtraReport.DataSource = DsRelatorio;
                xtraReport.ShowPrintStatusDialog = false;
                xtraReport.ShowPrintMarginsWarning = false;
                // The document has to be generated before ExportToPdf can write its pages into the
                // memory stream.
                xtraReport.CreateDocument();
                MemoryStream memoryStream = new MemoryStream();
                xtraReport.ExportToPdf(memoryStream);
                byte[] Binario = memoryStream.ToArray();
                xtraReport.Dispose();
                return Binario;
            }
            catch (Exception ex)
            {
                // The new exception keeps only the original message behind a fixed prefix. A
                // failure in MontaConteudo therefore reads "Erro na geração da impressão: Falha
                // Conteudo: ...".
                throw new ApplicationException("Erro na geração da impressão: " + ex.Message);
            }
        }

        /// <summary>
        /// Alimentação do cabeçalho do relatório
        /// </summary>
        private void MontaDtHeaderRodape()
        {
            // The XML is parsed a second time with LINQ to XML only to read the Id attribute of
            // infNFe, which the DataSet tables are not used for.
            XDocument doc_xml = XDocument.Parse(umDanfce.XmlDanfe);
            XElement root_node = doc_xml.Root;
            // Values are added later with a single positional Rows.Add. The order of these 28
            // columns must match that argument list exactly, or values land in the wrong fields.
            dtHeaderRodape = new DataTable("HeaderRodape");
            dtHeaderRodape.Columns.Add("logo");
            dtHeaderRodape.Columns.Add("StatusNFCe");
            dtHeaderRodape.Columns.Add("RazaoSocial");
            dtHeaderRodape.Columns.Add("Endereco");
            dtHeaderRodape.Columns.Add("cidadeTelefone");
            dtHeaderRodape.Columns.Add("CNPJ");
            dtHeaderRodape.Columns.Add("IE");

            dtHeaderRodape.Columns.Add("QtdItensNFCe");
            dtHeaderRodape.Columns.Add("valorTotalProduto");
            dtHeaderRodape.Columns.Add("valorDescontos");
            dtHeaderRodape.Columns.Add("valorTotal");
            dtHeaderRodape.Columns.Add("CondicaoPagamento");
            dtHeaderRodape.Columns.Add("InfAdFisco");

            dtHeaderRodape.Columns.Add("NroNota");
            dtHeaderRodape.Columns.Add("Serie");
            dtHeaderRodape.Columns.Add("DataHora");
            dtHeaderRodape.Columns.Add("UrlConsultaChave");
            dtHeaderRodape.Columns.Add("ChaveConsulta");
            dtHeaderRodape.Columns.Add("NroProtocolo");
            dtHeaderRodape.Columns.Add("DhAutorizacao");

            dtHeaderRodape.Columns.Add("documentoAdquirente");
            dtHeaderRodape.Columns.Add("NomeConsumidor");
            dtHeaderRodape.Columns.Add("EnderecoConsumidor");

            dtHeaderRodape.Columns.Add("QRCode");
            dtHeaderRodape.Columns.Add("tpAmbiente");
            dtHeaderRodape.Columns.Add("ValorImpostoAproximado");
            dtHeaderRodape.Columns.Add("tpEmissao");
            dtHeaderRodape.Columns.Add("DadosAdicionais");


            string LogoTopoCupom = string.Empty;
            // With a logo, the bytes are written to Logotipo.jpg in the application's base
            // directory, overwriting any earlier file, and the report gets the file path. Without
            // a logo the column holds an empty string.
            if (umEmitente.Logotipo != null)
            {
                var arquivoTemporario = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logotipo.jpg");
                File.WriteAllBytes(arquivoTemporario, umEmitente.Logotipo);
                LogoTopoCupom = arquivoTemporario;
            }
            // Takes the first row of each table. If the XML lacks emit, enderEmit, total or
            // ICMSTot, Tables returns null and the dereference throws, which ends as the
            // ApplicationException from ImprimirNFCe.
            DataRow drEmitente = dataSetXml.Tables["emit"].Rows[0];
            DataRow drEnderEmitente = dataSetXml.Tables["enderEmit"].Rows[0];
            DataRow drTotal = dataSetXml.Tables["total"].Rows[0];
            DataRow drICMSTot = dataSetXml.Tables["ICMSTot"].Rows[0];
            DataRow drInfAdic;
            DataRow drProtNFe;

            // A DBNull CNPJ or xNome falls back to the emitter object. Every other emitter field
            // falls back to an empty string.
            string CNPJEmitente = drEmitente["CNPJ"] != System.DBNull.Value ? drEmitente["CNPJ"].ToString() : this.umEmitente.CNPJ;
            string RaazaoSocial = drEmitente["xNome"] != System.DBNull.Value ? drEmitente["xNome"].ToString() : this.umEmitente.RazaoSocial;
            string LogradouroEmitente = drEnderEmitente["xLgr"] != System.DBNull.Value ? drEnderEmitente["xLgr"].ToString() : string.Empty;
            string NroEmitente = drEnderEmitente["nro"] != System.DBNull.Value ? drEnderEmitente["nro"].ToString() : string.Empty;
            string BairroEmitente = drEnderEmitente["xBairro"] != System.DBNull.Value ? drEnderEmitente["xBairro"].ToString() : string.Empty;
            string CidadeEmitente = drEnderEmitente["xMun"] != System.DBNull.Value ? drEnderEmitente["xMun"].ToString() : string.Empty;
            string EstadoEmitente = drEnderEmitente["UF"] != System.DBNull.Value ? drEnderEmitente["UF"].ToString() : string.Empty;
            string CEPEmitente = drEnderEmitente["CEP"] != System.DBNull.Value ? drEnderEmitente["CEP"].ToString() : string.Empty;
            // For example, xLgr "Rua A", nro "10", xBairro "Centro" and CEP "01000000" give "Rua
            // A, 10, Centro - CEP: 01000000". The CEP is printed exactly as it appears in the XML.
            string EnderecoMontado = $"{LogradouroEmitente}, {NroEmitente}, {BairroEmitente} - CEP: {CEPEmitente}";
            // The column check comes first because fone is optional, and ReadXml creates the
            // column only when some enderEmit element has it. Indexing a missing column would
            // throw.
            string TelefoneEmitente = drEnderEmitente.Table.Columns.Contains("fone") && drEnderEmitente["fone"] != System.DBNull.Value ? drEnderEmitente["fone"].ToString() : string.Empty;
            string CidadeTelefone = $"{CidadeEmitente} - {EstadoEmitente} - {TelefoneEmitente}";
            string InscricaoEstadual = drEmitente["IE"] != System.DBNull.Value ? drEmitente["IE"].ToString() : string.Empty;

            DataRow drIde = dataSetXml.Tables["ide"].Rows[0];
            if (dataSetXml.Tables.Contains("infAdic"))
                drInfAdic = dataSetXml.Tables["infAdic"].Rows[0];
            else
                drInfAdic = null;

            if (dataSetXml.Tables.Contains("infProt"))
                drProtNFe = dataSetXml.Tables["infProt"].Rows[0];
            else
                drProtNFe = null;

            // Handles two XML shapes. The root may wrap an NFe element that holds infNFe, or the
            // root may itself hold infNFe directly. If neither is found, chnfe stays empty.
            XElement nfe_node_NFe = root_node.Element(XName.Get("NFe", "http://www.portalfiscal.inf.br/nfe"));
            string chnfe = string.Empty;
            if (nfe_node_NFe != null)
            {
                XElement infNFe_node = nfe_node_NFe.Element(XName.Get("infNFe", "http://www.portalfiscal.inf.br/nfe"));
                if (infNFe_node != null)
                {
                    // The first three characters of the Id are dropped, so a 47-character Id
                    // leaves the 44-character key that Chave_Formatada splits.
                    chnfe = infNFe_node.Attribute(XName.Get("Id")).Value;
                    if (!string.IsNullOrEmpty(chnfe))
                        chnfe = chnfe.Remove(0, 3);
                }
            }
            else
            {
                XElement infNFe_node = root_node.Element(XName.Get("infNFe", "http://www.portalfiscal.inf.br/nfe"));
                if (infNFe_node != null)
                {
                    chnfe = infNFe_node.Attribute(XName.Get("Id")).Value;
                    if (!string.IsNullOrEmpty(chnfe))
                        chnfe = chnfe.Remove(0, 3);
                }
            }

            //serie
            string serie = drIde[nameof(InformacoesBasicasNFe.serie)] != System.DBNull.Value ? drIde[nameof(InformacoesBasicasNFe.serie)].ToString() : string.Empty;
            //NFe
            string NroNota = drIde[nameof(InformacoesBasicasNFe.nNF)] != System.DBNull.Value ? drIde[nameof(InformacoesBasicasNFe.nNF)].ToString() : string.Empty;
            //Data de emissão
            DateTime DataEmissao = drIde[nameof(InformacoesBasicasNFe.dhEmi)] != System.DBNull.Value ? Convert.ToDateTime(drIde[nameof(InformacoesBasicasNFe.dhEmi)].ToString()) : DateTime.Now;
            //Tipo de emissão
            string strTpEmis = drIde[nameof(InformacoesBasicasNFe.tpEmis)] != System.DBNull.Value ? drIde[nameof(InformacoesBasicasNFe.tpEmis)].ToString() : string.Empty;
            // A missing or non-numeric tpEmis leaves 0, and tpAmb below behaves the same way. A 0
            // matches no status check, so no contingency or homologation text is added.
            int tpEmis;
            int.TryParse(strTpEmis, out tpEmis);
            //tpAmbiente
            string strTpAmb = drIde[nameof(InformacoesBasicasNFe.tpAmb)] != System.DBNull.Value ? drIde[nameof(InformacoesBasicasNFe.tpAmb)].ToString() : string.Empty;
            int tpAmb;
            int.TryParse(strTpAmb, out tpAmb);
            //Faço a montagem do infAdicionais - situação EMITIDA EM CONTIGÊNCIA e EMITIDA EM AMBIENTE DE TESTE
            string InfCpl = string.Empty;
            string InfAdFisco = string.Empty;
            // infCpl and infAdFisco are each optional inside infAdic, so each one is read only
            // when its column exists.
            if (drInfAdic != null)
            {
                if (dataSetXml.Tables["infAdic"].Columns.Contains("infCpl"))
                    InfCpl = drInfAdic["infCpl"] != System.DBNull.Value ? drInfAdic["infCpl"].ToString() : string.Empty;
                if (dataSetXml.Tables["infAdic"].Columns.Contains("infAdFisco"))
                    InfAdFisco = drInfAdic["infAdFisco"] != System.DBNull.Value ? drInfAdic["infAdFisco"].ToString() : string.Empty;
            }

            //Verificando a situação da nota se é emitida em 2 ambiente ou 2 contigencia
            string StatusNFCe = string.Empty;
            // A tpEmis of 5 or 9 appends the contingency text to both the fiscal info and the
            // status. Each added text goes on a new line joined with CRLF.
            if ((tpEmis == 5) || (tpEmis == 9))
            {
                if (string.IsNullOrEmpty(InfAdFisco))
                    InfAdFisco = "EMITIDA EM CONTIGÊNCIA";
                else
                    InfAdFisco = $"{InfAdFisco}\r\nEMITIDA EM CONTIGÊNCIA";

                if (string.IsNullOrEmpty(StatusNFCe))
                    StatusNFCe = "EMITIDA EM CONTINGÊNCIA";
                else
                    StatusNFCe = $"{StatusNFCe}\r\nEMITIDA EM CONTIGÊNCIA";
            }


            // A tpAmb of 2 appends the homologation text after any contingency text. For example,
            // tpEmis 9, tpAmb 2 and a cancelled note give a status of three lines: contingency,
            // homologation, cancelled.
            if (tpAmb == 2)
            {
                if (string.IsNullOrEmpty(InfAdFisco))
                    InfAdFisco = "EMITIDA EM AMBIENTE DE HOMOLOGAÇÃO – SEM VALOR FISCAL";
                else
                    InfAdFisco = $"{InfAdFisco}\r\nEMITIDA EM AMBIENTE DE HOMOLOGAÇÃO – SEM VALOR FISCAL";

                if (string.IsNullOrEmpty(StatusNFCe))
                    StatusNFCe = "EMITIDA EM AMBIENTE DE HOMOLOGAÇÃO – SEM VALOR FISCAL";
                else
                    StatusNFCe = $"{StatusNFCe}\r\nEMITIDA EM AMBIENTE DE HOMOLOGAÇÃO – SEM VALOR FISCAL";
            }

            //Verificando se nota esta cancelada
            if (umDanfce.FlagCancelada)
            {
                if (string.IsNullOrEmpty(StatusNFCe))
                    StatusNFCe = "NFC-e CANCELADA";
                else
                    StatusNFCe = $"{StatusNFCe}\r\nNFC-e CANCELADA";
            }


            //Pegando o QRCODE e a Url de Consulta
            string qrCode = string.Empty;
            string UrlConsulta = string.Empty;
            DataRow drNFeSupl;
            // Without infNFeSupl, qrCode stays empty and the consulta text below becomes the
            // no-QR-code message.
            if (dataSetXml.Tables.Contains("infNFeSupl"))
            {
                drNFeSupl = dataSetXml.Tables["infNFeSupl"].Rows[0];//so existe 1 no maximo na imporatção
                bool temUrl = dataSetXml.Tables["infNFeSupl"].Columns.Contains("URLChave");
                qrCode = drNFeSupl["qrCode"] != System.DBNull.Value ? drNFeSupl["qrCode"].ToString() : string.Empty;
                if (temUrl)
                    UrlConsulta = drNFeSupl["URLChave"] != System.DBNull.Value ? drNFeSupl["URLChave"].ToString() : string.Empty;
            }
            else
            {
                drNFeSupl = null;
            }

            if (!string.IsNullOrEmpty(qrCode))
            {
                // When the XML has no URLChave, the consulta URL is the part of the QR code text
                // before the first "chNFe". For example, "X?chNFe=123" splits into "X?" and
                // "=123", so "X?" is used.
                string[] arryTemp = qrCode.Split(new string[] { "chNFe" }, StringSplitOptions.RemoveEmptyEntries);
                if (arryTemp.Length > 0 && string.IsNullOrEmpty(UrlConsulta))
                    UrlConsulta = arryTemp[0];
            }
            else
            {
                UrlConsulta = "NFC-e sem QRCODE e url pra consulta";
            }

            //Data e hora no protocolo de retorno do SEFAZ
            string DataRecebimentoProtocolo = string.Empty;
            string HoraRecebimentoProtocolo = string.Empty;
            string msgNFCeRejeitada = "NFC-e Inválida - Sem Protocolo";

            // With a protocol row, the NroProtocolo column gets nProt and DhAutorizacao gets
            // dhRecbto's short date and time. A missing dhRecbto falls back to the current time.
            // Without infProt, the column shows the invalid-note message and the date/time column
            // holds only a space.
            if (drProtNFe != null)
            {
                DateTime DataRecebProtocolo = drProtNFe["dhRecbto"] != System.DBNull.Value ? Convert.ToDateTime(drProtNFe["dhRecbto"].ToString()) : DateTime.Now;
                DataRecebimentoProtocolo = DataRecebProtocolo.ToShortDateString();
                HoraRecebimentoProtocolo = DataRecebProtocolo.ToShortTimeString();
                msgNFCeRejeitada = drProtNFe["nProt"] != System.DBNull.Value ? drProtNFe["nProt"].ToString() : "NFC-e Inválida - Sem Protocolo";
            }
            //PEGANDO OS DADOS DO CONSUMIDOR
            string NomeCliente = string.Empty;
            string Cliente = "";
            string tpDoc = "";
            string DocCliente = "";
            string EnderecoCliente = "";

            // The document's text depends on which column the dest table has. CNPJ takes
            // precedence over CPF, and CPF over idEstrangeiro. The table may exist with no rows,
            // and in that case the name and document stay empty.
            if (dataSetXml.Tables.Contains("dest"))
            {
                if (dataSetXml.Tables["dest"].Rows.Count > 0)
                {
                    DataRow drDest = dataSetXml.Tables["dest"].Rows[0];
                    if (dataSetXml.Tables["dest"].Columns.Contains("CNPJ"))
                    {
                        DocCliente = drDest["CNPJ"] != System.DBNull.Value ? drDest["CNPJ"].ToString() : string.Empty;
                        // Turns the digits into a masked CNPJ, so "12345678000190" becomes
                        // "12.345.678/0001-90". An empty or non-numeric value makes
                        // Convert.ToUInt64 throw.
                        Cliente = Convert.ToUInt64(DocCliente).ToString(@"00\.000\.000\/0000\-00");
                    }
                    else if (dataSetXml.Tables["dest"].Columns.Contains("CPF"))
                    {
                        DocCliente = drDest["CPF"] != System.DBNull.Value ? drDest["CPF"].ToString() : string.Empty;
                        // CPF mask, so "12345678901" becomes "123.456.789-01". Leading zeros come
                        // back through the mask's zero placeholders.
                        Cliente = Convert.ToUInt64(DocCliente).ToString(@"000\.000\.000\-00");
                    }
                    else if (dataSetXml.Tables["dest"].Columns.Contains("idEstrangeiro"))
                    {
                        Cliente = drDest["idEstrangeiro"] != System.DBNull.Value ? drDest["idEstrangeiro"].ToString() : string.Empty;
                    }

                    // A note with neither a name nor a document is labelled as an unidentified
                    // consumer. A dest row with only a document leaves the name empty.
                    if (dataSetXml.Tables["dest"].Columns.Contains("xNome"))
                        NomeCliente = drDest["xNome"] != System.DBNull.Value ? drDest["xNome"].ToString() : string.Empty;

                    //nfce de devolucao nao possui nome e doc cliente
                    if (string.IsNullOrEmpty(NomeCliente) && string.IsNullOrEmpty(Cliente))
                        NomeCliente = "CONSUMIDOR NÃO IDENTIFICADO";

                }
                if (dataSetXml.Tables.Contains("enderDest"))
                {
                    if (dataSetXml.Tables["enderDest"].Rows.Count > 0)
                    {
                        DataRow drEndereDest = dataSetXml.Tables["enderDest"].Rows[0];
                        string LgrDest = drEndereDest["xLgr"] != System.DBNull.Value ? drEndereDest["xLgr"].ToString() : string.Empty;
                        string NroDest = drEndereDest["nro"] != System.DBNull.Value ? drEndereDest["nro"].ToString() : string.Empty;

                        string BairroDest = drEndereDest["xBairro"] != System.DBNull.Value ? drEndereDest["xBairro"].ToString() : string.Empty;
                        string CidadeDest = drEndereDest["xMun"] != System.DBNull.Value ? drEndereDest["xMun"].ToString() : string.Empty;
                        string EstadoDest = drEndereDest["UF"] != System.DBNull.Value ? drEndereDest["UF"].ToString() : string.Empty;
                        string CEPDest = drEndereDest["CEP"] != System.DBNull.Value ? drEndereDest["CEP"].ToString() : string.Empty;

                        string TelefoneDest = string.Empty;
                        if (drEndereDest.Table.Columns.Contains("fone"))
                            TelefoneDest = drEndereDest["fone"] != System.DBNull.Value ? drEndereDest["fone"].ToString() : string.Empty;

                        string CidadeTelefoneDest = $"{CidadeDest} - {EstadoDest} - {TelefoneDest}";
                    }
                }
            }
            else
            {
                // With no dest table at all, the consumer name is the unidentified label and the
                // document column stays empty.
                NomeCliente = "CONSUMIDOR NÃO IDENTIFICADO";
            }

            //OUTROS DADOS
            string strValProd = "";
            string strValnf = "";
            string strValDescVend = "";
            decimal ValTotDescVend = 0;
            decimal ValTotal = 0;
            decimal Acrescimo = 0;
            string VlrImpostos = "";
            // Monetary strings in the XML use a dot as the decimal separator. Each one is changed
            // to a comma before decimal.TryParse, so "12.50" parses as 12.5 only if the current
            // culture uses a comma for decimals. A failed parse leaves 0.
            string strDesconto = drICMSTot["vProd"] != System.DBNull.Value ? drICMSTot["vProd"].ToString() : string.Empty;
            decimal.TryParse(strDesconto.Replace(".", ","), out ValTotal);
            if (dataSetXml.Tables["ICMSTot"].Columns.Contains("vProd"))
            {
                ValTotal = 0;
                strValProd = drICMSTot["vProd"] != System.DBNull.Value ? drICMSTot["vProd"].ToString().Replace(".", ",") : string.Empty;
                decimal.TryParse(strValProd, out ValTotal);
            }

            if (dataSetXml.Tables["ICMSTot"].Columns.Contains("vTotTrib"))
            {
                VlrImpostos = drICMSTot["vTotTrib"] != System.DBNull.Value ? drICMSTot["vTotTrib"].ToString() : string.Empty;
            }

            // Freight, insurance and other charges are added to Acrescimo and vDesc is subtracted.
            // For example, vFrete 5, vSeg 0, vOutro 2 and vDesc 3 give 4. Each field is read only
            // when its column exists.
            if (dataSetXml.Tables["ICMSTot"].Columns.Contains("vFrete"))
            {
                strDesconto = drICMSTot["vFrete"] != System.DBNull.Value ? drICMSTot["vFrete"].ToString() : string.Empty;
                ValTotDescVend = 0;
                decimal.TryParse(strDesconto.Replace(".", ","), out ValTotDescVend);
                Acrescimo = Acrescimo + ValTotDescVend;
            }

            if (dataSetXml.Tables["ICMSTot"].Columns.Contains("vSeg"))
            {
                strDesconto = drICMSTot["vSeg"] != System.DBNull.Value ? drICMSTot["vSeg"].ToString() : string.Empty;
                ValTotDescVend = 0;
                decimal.TryParse(strDesconto.Replace(".", ","), out ValTotDescVend);
                Acrescimo = Acrescimo + ValTotDescVend;
            }

            if (dataSetXml.Tables["ICMSTot"].Columns.Contains("vOutro"))
            {
                strDesconto = drICMSTot["vOutro"] != System.DBNull.Value ? drICMSTot["vOutro"].ToString() : string.Empty;
                ValTotDescVend = 0;
                decimal.TryParse(strDesconto.Replace(".", ","), out ValTotDescVend);
                Acrescimo = Acrescimo + ValTotDescVend;
            }

            if (dataSetXml.Tables["ICMSTot"].Columns.Contains("vDesc"))
            {
                strValDescVend = drICMSTot["vDesc"] != System.DBNull.Value ? drICMSTot["vDesc"].ToString() : string.Empty;
                ValTotDescVend = 0;
                decimal.TryParse(strValDescVend.Replace(".", ","), out ValTotDescVend);
                Acrescimo = Acrescimo - ValTotDescVend;
            }

            // The total goes to the valorTotal column in comma form. The discount column gets
            // vDesc as written in the XML, and valorTotalProduto gets vProd in comma form, or an
            // empty string if ICMSTot has no vProd column.
            strValnf = drICMSTot["vNF"] != System.DBNull.Value ? drICMSTot["vNF"].ToString().Replace(".", ",") : string.Empty;
            decimal ValTNF = 0;
            decimal.TryParse(strValnf, out ValTNF);

            StringBuilder sbFormaPagamento = new StringBuilder();
            string FormaPagamento = "xxx";
            string strValRecebido = "xxx";
            decimal ValRecebido = 0;
            string NomeFPGTO = "xxx";

            // Only the first detPag row is used. The name comes from xPag when that column exists,
            // and otherwise from the code map in NomeFormaPagamento. The "xxx" defaults apply when
            // there is no pag row or no detPag table.
            if (dataSetXml.Tables.Contains("pag"))
            {
                if (dataSetXml.Tables["pag"].Rows.Count > 0)
                {
                    if (dataSetXml.Tables.Contains("detPag"))
                    {
                        FormaPagamento = dataSetXml.Tables["detPag"].Rows[0]["tPag"].ToString();
                        strValRecebido = dataSetXml.Tables["detPag"].Rows[0]["vPag"].ToString().Replace(".", ",");
                        decimal.TryParse(strValRecebido, out ValRecebido);

                        if (dataSetXml.Tables["detPag"].Columns.Contains("xPag"))
                            NomeFPGTO = dataSetXml.Tables["detPag"].Rows[0]["xPag"].ToString();
                        else
                            NomeFPGTO = this.NomeFormaPagamento(FormaPagamento);
                    }
                }
                // The payment line is added only for a positive amount. If there is no payment, or
                // the amount does not parse, the CondicaoPagamento column is empty.
                if (ValRecebido > 0)
                    sbFormaPagamento.AppendLine(string.Format("Forma Pagto: {0} R$:            {1}", NomeFPGTO, ValRecebido));
            }

            // Prints the access key as eleven space-separated groups of four characters. This
            // needs at least 44 characters; an empty or shorter key makes Substring throw, which
            // ends as the ApplicationException from ImprimirNFCe.
            string Chave_Formatada = chnfe.Substring(0, 4) + " " + chnfe.Substring(4, 4) + " " + chnfe.Substring(8, 4) + " " + chnfe.Substring(12, 4) + " " + chnfe.Substring(16, 4) + " " + chnfe.Substring(20, 4) + " " + chnfe.Substring(24, 4) + " " + chnfe.Substring(28, 4) + " " + chnfe.Substring(32, 4) + " " + chnfe.Substring(36, 4) + " " + chnfe.Substring(40, 4);

            // The emission date comes from dhEmi, or from the current time when dhEmi is absent.
            // Convert.ToDateTime turns a value with a UTC offset into local time. It is shown as
            // short date plus long time in the current culture.
            string dtemit = DataEmissao.ToShortDateString();
            string hremit = DataEmissao.ToLongTimeString();

            string chaveQRCode = qrCode;
            string dataHoraEmi = dtemit + " " + hremit;
            string dataHoraProtocolo = DataRecebimentoProtocolo + " " + HoraRecebimentoProtocolo;
            // Positional arguments matching the 28 columns added at the top of this method.
            // QtdItensNFCe is the number of prod rows, and the last column, DadosAdicionais, gets
            // infCpl.
            dtHeaderRodape.Rows.Add(
                LogoTopoCupom,
                StatusNFCe,
                RaazaoSocial,
                EnderecoMontado,
                CidadeTelefone,
                Convert.ToUInt64(CNPJEmitente).ToString(@"00\.000\.000\/0000\-00"),
                InscricaoEstadual,

                dataSetXml.Tables["prod"].Rows.Count.ToString(),
                strValProd,
                strValDescVend,
                strValnf,
                sbFormaPagamento.ToString(),
                InfAdFisco,

                NroNota,
                serie,
                dataHoraEmi,
                UrlConsulta,
                Chave_Formatada,
                msgNFCeRejeitada,
                dataHoraProtocolo,

                Cliente,
                NomeCliente,
                EnderecoCliente,

                chaveQRCode,
                tpAmb,
                VlrImpostos,
                tpEmis,
                InfCpl
                );
            // Adds the single header/footer row to the report data set, which ImprimirNFCe binds
            // after MontaConteudo has also run.
            DsRelatorio.Tables.Add(dtHeaderRodape);
        }

        /// <summary>
        /// Builds the item table from the prod rows of dataSetXml and adds it to DsRelatorio. It
        /// needs both to be set by ImprimirNFCe first. Any error is rethrown with the "Falha
        /// Conteudo" prefix.
        /// </summary>
        private void MontaConteudo()
        {
            try
            {
                DataTable dtConteudo = new DataTable("Conteudo");
                dtConteudo.Columns.Add("Numero");
                dtConteudo.Columns.Add("Codigo");
                dtConteudo.Columns.Add("Descricao");
                dtConteudo.Columns.Add("Quantidade", typeof(decimal));
                dtConteudo.Columns.Add("Unidade");
                dtConteudo.Columns.Add("Sinal");
                dtConteudo.Columns.Add("Valor1", typeof(decimal));
                dtConteudo.Columns.Add("Valor3", typeof(decimal));

                int Sequencia = 1;
                // Rows come in XML order and are numbered from 1. Sinal is always "+", Valor1
                // holds the unit price vUnCom and Valor3 the line total vProd.
                foreach (DataRow drDet in dataSetXml.Tables["prod"].Rows)
                {
                    // Same dot-to-comma change as in the header, but with Convert.ToDecimal, so a
                    // value that does not parse in the current culture throws instead of becoming
                    // 0.
                    decimal qCom = Convert.ToDecimal(drDet["qCom"].ToString().Replace('.', ','));
                    decimal vUnCom = Convert.ToDecimal(drDet["vUnCom"].ToString().Replace('.', ','));
                    decimal vProd = Convert.ToDecimal(drDet["vProd"].ToString().Replace('.', ','));


                    dtConteudo.Rows.Add(
                        Sequencia,
                        drDet["cProd"].ToString(),
                        drDet["xProd"].ToString(),
                        qCom,
                        drDet["uCom"].ToString(),
                        "+",
                        vUnCom,
                       vProd
                        );
                    Sequencia++;
                }
                DsRelatorio.Tables.Add(dtConteudo);
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Falha Conteudo: " + ex.Message);
            }
        }

        /// <summary>
        /// Maps a tPag payment code to a display name by its first two characters. For example,
        /// "17" gives "Pagto Instantâneo(PIX)", and any unlisted code such as "15" falls through to
        /// "Outros".
        /// </summary>
        private string NomeFormaPagamento(string codigo)
        {
            try
            {
                if (codigo.StartsWith("01"))
                    return "Dinheiro";
                else
                    if (codigo.StartsWith("02"))
                    return "Cheque";
                else
                    if (codigo.StartsWith("03"))
                    return "Cartão de Crédito";
                else
                    if (codigo.StartsWith("04"))
                    return "Cartão de Débito";
                else
                    if (codigo.StartsWith("05"))
                    return "Crédito Loja";
                else
                    if (codigo.StartsWith("10"))
                    return "Vale Alimentação";
                else
                    if (codigo.StartsWith("11"))
                    return "Vale Refeição";
                else
                    if (codigo.StartsWith("12"))
                    return "Vale Presente";
                else
                    if (codigo.StartsWith("13"))
                    return "Vale Combustível";
                else
                    if (codigo.StartsWith("16"))
                    return "Depósito Bancário";
                else
                    if (codigo.StartsWith("17"))
                    return "Pagto Instantâneo(PIX)";
                else
                    if (codigo.StartsWith("18"))
                    return "Transf. Bancária";
                else
                    if (codigo.StartsWith("19"))
                    return "CashBack";
                else
                    if (codigo.StartsWith("90"))
                    return "Sem Pagamento";
                else
                    if (codigo.StartsWith("99"))
                    return "Outros";
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return "Outros";
        }

        /// <summary>
        /// Releases no resources. It only tells the garbage collector to skip finalization for this
        /// instance.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    };
}
