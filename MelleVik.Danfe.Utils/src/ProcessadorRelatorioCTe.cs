/*
 * Turns one CTe XML string into report data and a PDF. ProcessarDacte clears the shared typed
 * dataset dsDacte, reads the XML into a DataSet whose tables are inferred by ReadXml, and
 * AdicionarCTe hands each section to a GerarDados method. Each of these methods reads the first
 * row or every row of its table, formats the values through TratarCampo and adds rows tagged with
 * the document id. GerarDadosConhecimento must run first: when there is no ide table it returns
 * false, which stops all further work, and it sets TipoTomador, which AdicionarCTe then uses to
 * pick the tomador tables. On success ExportarPdf binds a dataset rebuilt by CriarDataSet to the
 * Crystal Reports layout and keeps the PDF in DacteStream, which the public getters expose
 * together with dsDacte.
 */
using System;
using System.Data;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using BarcodeLib;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Danfe.Utils
{
    public class ProcessadorRelatorioCTe : IDisposable
    {
        #region | Variáveis |

        /// <summary>
        /// Holds the rows of the document of the last ProcessarDacte call, which clears it first.
        /// Readers such as GerarNomeArquivoPdf take index 0, which is that document.
        /// </summary>
        private readonly DataSetDACTE dsDacte;
        /// <summary>
        /// Set by ObterTipoTomador while GerarDadosConhecimento runs, and read afterwards by the
        /// switch in AdicionarCTe to choose which party tables feed the tomador row. It keeps the
        /// previous document's value until ObterTipoTomador assigns it again.
        /// </summary>
        private TipoTomadorCTe TipoTomador;

        /// <summary>
        /// Holds the PDF from the most recent successful export. It is null until then, and a later
        /// call that returns false leaves the older stream in place. Nothing in this class disposes
        /// it.
        /// </summary>
        private Stream DacteStream { get; set; }

        #endregion

        #region | Construtores |

        public ProcessadorRelatorioCTe()
        {
            // Created once and reused by every ProcessarDacte call, which clears it rather than
            // replacing it. A reference obtained from GetDataSet therefore shows the rows of
            // whichever document was processed last.
            this.dsDacte = new DataSetDACTE();
        }

        #endregion

        #region | Métodos Públicos |

        /// <summary>
        /// True once GerarDadosConhecimento has added the identification row for the last processed
        /// document. Before any call, or after a call whose XML had no ide or infCTe table, the
        /// table is empty and this returns false.
        /// </summary>
        public bool ExisteCTeImpressao()
        {
            return dsDacte.IdentificacaoCTe.Count > 0;
        }

        /// <summary>
        /// Returns the live working dataset, not a copy. The report is fed from a separate dataset
        /// that CriarDataSet rebuilds, so changes made through this reference after an export do
        /// not reach DacteStream.
        /// </summary>
        public DataSetDACTE GetDataSet()
        {
            return this.dsDacte;
        }

        /// <summary>
        /// Returns whatever ExportarPdf stored last, or null if no call has exported yet.
        /// </summary>
        public Stream GetDancteStream()
        {
            return DacteStream;
        }

        /// <summary>
        /// Wraps the XML in a ListaDanfe with FlagCancelada false and passes it to the private
        /// overload. The result is true only when the XML produced the infCTe and ide tables, all
        /// rows were added and the export ran.
        /// </summary>
        public bool ProcessarDacte(string xmlDacte)
        {
            var umDacte = new ListaDanfe
            {
                XmlDanfe = xmlDacte,
                FlagCancelada = false
            };
            return ProcessarDacte(umDacte);
        }

        #endregion

        #region | Métodos Privados |

        /// <summary>
        /// idCte is local and incremented once, so every row written for a document carries IdCte
        /// "1". CriarDataSet passes the same 1, so dsDacte is cleared of the previous document.
        /// </summary>
        private bool ProcessarDacte(ListaDanfe umDacte)
        {
            ushort idCte = 0;
            bool adicionarProximo = false;
            // Clearing first means the dataset holds only this document. A call that returns false
            // therefore leaves it empty rather than holding the previous document's rows.
            this.dsDacte.Clear();

            // Incrementar o ID do CTe a ser processado
            idCte++;

            // Processar o CTe e obter o dataset com os dados do XML
            using (DataSet dsXml = this.ObterDataSet(umDacte.XmlDanfe))
            {
                // When no table has that exact case, DataTableCollection looks names up without
                // regard to case, so "infCte" also finds a table named infCTe. If neither exists
                // nothing is added and the method returns false.
                if (dsXml.Tables["infCte"] != null)
                    adicionarProximo = AdicionarCTe(dsXml, idCte);
            }

            // The export runs only after every section has been written, because CriarDataSet
            // copies dsDacte at the moment it is called.
            if (adicionarProximo)
                ExportarPdf();

            // There is no catch here, so an exception from XML parsing, row filling or the report
            // export reaches the caller instead of producing false.
            return adicionarProximo;
        }

        private void ExportarPdf()
        {
            var exportOptions = new ExportOptions { ExportFormatType = ExportFormatType.PortableDocFormat };

            var pdfFileName = this.GerarNomeArquivoPdf();

            var diskOpts = ExportOptions.CreateDiskFileDestinationOptions();

            exportOptions.ExportDestinationType = ExportDestinationType.DiskFile;

            diskOpts.DiskFileName = pdfFileName;
            exportOptions.ExportDestinationOptions = diskOpts;

            // CriarDataSet works from a copy of dsDacte, so the rows a caller reads through
            // GetDataSet are not changed by building the report data.
            var dsExportacao = this.CriarDataSet();
            var reportExportacao = this.GerarExportacaoReport(dsExportacao);


            // The PDF comes back as a stream and is stored before the report is closed and
            // disposed below.
            DacteStream = reportExportacao.ExportToStream(ExportFormatType.PortableDocFormat);

            reportExportacao.Close();
            reportExportacao.Dispose();
        }

        /// <summary>
        /// Builds the application base directory, a backslash, the access-key digits from the first
        /// AutorizacaoCTe row and ".pdf". When that table has no row, indexing throws, the empty
        /// catch keeps chaveAcesso empty, and the name ends in "\.pdf".
        /// </summary>
        private string GerarNomeArquivoPdf()
        {

            string numeroProtocolo = string.Empty;
            var caminhoSaida = string.Format(AppDomain.CurrentDomain.BaseDirectory);

            try
            {
                numeroProtocolo = this.dsDacte.AutorizacaoCTe[0].nProt;
            }
            catch (Exception)
            {
                numeroProtocolo = "SEM_NUMERO_PROTOCOLO";
            }

            StringBuilder chaveAcesso = new StringBuilder();

            try
            {
                // GerarDadosAutorizacao stored the key with a space between each group of four
                // digits. Splitting on spaces and appending the pieces brings back the bare
                // digits, so "1234 5678 9012" becomes "123456789012".
                string[] chave = this.dsDacte.AutorizacaoCTe[0].chaveAcesso.Split(' ');

                for (int i = 0; i < chave.Length; i++)
                {
                    chaveAcesso.Append(chave[i].ToString());
                }
            }
            catch (Exception)
            {
            }

            string NumeroNota = string.Empty;
            try
            {
                NumeroNota = this.dsDacte.IdentificacaoCTe[0].nCT;
            }
            catch (Exception)
            {
                NumeroNota = "SEM_NUMERONOTA";
            }

            return caminhoSaida + "\\" + chaveAcesso + ".pdf";
        }


        /// <summary>
        /// Passes each DsCTe method a brand-new DataSetDACTE as the target, a copy of dsDacte as
        /// the source and the id 1 that every row of the current document carries. The filled
        /// target is what the report is bound to.
        /// </summary>
        private DataSetDACTE CriarDataSet()
        {
            // Copy duplicates both schema and rows, so the DsCTe calls read a snapshot and dsDacte
            // itself is left as it was.
            DataSetDACTE dsBase = this.dsDacte.Copy() as DataSetDACTE;
            // This local has the same name as the field and hides it. Every use below refers to
            // the new dataset, which is the one returned.
            DataSetDACTE dsDacte = new DataSetDACTE();

            DsCTe.GerarIdentificaoCTe(dsDacte, dsBase, 1);
            DsCTe.GerarAutorizacaoCTe(dsDacte, dsBase, 1);
            DsCTe.GerarInfComplCTe(dsDacte, dsBase, 1);
            DsCTe.GerarObsContCTe(dsDacte, dsBase, 1);
            DsCTe.GerarEntregaCTe(dsDacte, dsBase, 1);
            DsCTe.GerarEmitenteCTe(dsDacte, dsBase, 1);
            DsCTe.GerarRemetenteCTe(dsDacte, dsBase, 1);
            DsCTe.GerarExpedidorCTe(dsDacte, dsBase, 1);
            DsCTe.GerarRecebedorCTe(dsDacte, dsBase, 1);
            DsCTe.GerarDestinatarioCTe(dsDacte, dsBase, 1);
            DsCTe.GerarTomadorCTe(dsDacte, dsBase, 1);
            DsCTe.GerarValoresPrestacaoCTe(dsDacte, dsBase, 1);
            DsCTe.GerarImpostosCTe(dsDacte, dsBase, 1);
            DsCTe.GerarInfCTeNormal(dsDacte, dsBase, 1);
            DsCTe.GerarInfoCargasCTe(dsDacte, dsBase, 1);
            DsCTe.GerarComponentesCTe(dsDacte, dsBase, 1);
            DsCTe.GerarInfNFeCTe(dsDacte, dsBase, 1);
            DsCTe.GerarSeguroCTe(dsDacte, dsBase, 1);

            return dsDacte;
        }

        /// <summary>
        /// Loads LayoutPadraoCTe.rpt from the application base directory and binds the given
        /// dataset to it. The parameter also hides the field. The caller owns the returned
        /// ReportDocument and must close and dispose it, as ExportarPdf does.
        /// </summary>
        private ReportDocument GerarExportacaoReport(DataSetDACTE dsDacte)
        {
            string caminhoReport;
            caminhoReport = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LayoutPadraoCTe.rpt");

            var report = new ReportDocument();
            report.Load(caminhoReport);
            report.SetDataSource(dsDacte);
            return report;
        }

        /// <summary>
        /// Writes every section into dsDacte under IdCte, with GerarDadosConhecimento first because
        /// it gates everything else and sets TipoTomador for the switch below. Most later builders
        /// return without adding a row when their table is null, so an absent XML section leaves
        /// its dsDacte table empty. GerarDadosImpostos instead reads the first row of the imp table
        /// directly.
        /// </summary>
        private bool AdicionarCTe(DataSet dsXml, ushort IdCte)
        {
            bool retorno;

            if (!GerarDadosConhecimento(dsXml, IdCte))
                retorno = false;
            else
            {
                GerarDadosAutorizacao(dsXml.Tables["infProt"], IdCte);
                // The compl table is read twice: here for the descriptive fields, and by
                // GerarDadosObsContribuinte for the xObs text that leads the merged observations.
                GerarDadosInformacoesComplementares(dsXml, IdCte);
                GerarDadosObsContribuinte(dsXml, IdCte);
                GerarDadosEntrega(dsXml, IdCte);
                GerarDadosEmitente(dsXml.Tables["emit"], dsXml.Tables["enderEmit"], IdCte);
                GerarDadosRemetente(dsXml.Tables["rem"], dsXml.Tables["enderReme"], IdCte);
                GerarDadosExpedidor(dsXml.Tables["exped"], dsXml.Tables["enderExped"], IdCte);
                GerarDadosRecebedor(dsXml.Tables["receb"], dsXml.Tables["enderReceb"], IdCte);
                GerarDadosDestinatario(dsXml.Tables["dest"], dsXml.Tables["enderDest"], IdCte);

                DataTable tableTomador = null;
                DataTable tableEnderTomador = null;

                // Chooses which party's tables supply the tomador row. For Outros the toma4 block
                // holds the party data itself; the other four members reuse the matching party
                // section, so Destinatario reads dest and enderDest. Any other enum value leaves
                // both tables null, and GerarDadosTomador then adds no row.
                switch (TipoTomador)
                {
                    case TipoTomadorCTe.Remetente:
                        tableTomador = dsXml.Tables["rem"];
                        tableEnderTomador = dsXml.Tables["enderReme"];
                        break;
                    case TipoTomadorCTe.Expedidor:
                        tableTomador = dsXml.Tables["exped"];
                        tableEnderTomador = dsXml.Tables["enderExped"];
                        break;
                    case TipoTomadorCTe.Recebedor:
                        tableTomador = dsXml.Tables["receb"];
                        tableEnderTomador = dsXml.Tables["enderReceb"];
                        break;
                    case TipoTomadorCTe.Destinatario:
                        tableTomador = dsXml.Tables["dest"];
                        tableEnderTomador = dsXml.Tables["enderDest"];
                        break;
                    case TipoTomadorCTe.Outros:
                        tableTomador = dsXml.Tables["toma4"];
                        tableEnderTomador = dsXml.Tables["enderToma"];
                        break;
                }

                GerarDadosTomador(tableTomador, tableEnderTomador, IdCte);
                GerarDadosValoresPrestacao(dsXml.Tables["vPrest"], IdCte);
                GerarDadosImpostos(dsXml, IdCte);
                // infCarga feeds the single InfCTeNormal row, while every InfQ row becomes a cargo
                // quantity line. The "InfQ" lookup also finds a table named infQ through the
                // case-insensitive fallback of the table collection.
                GerarDadosCTeNormal(dsXml.Tables["infCarga"], IdCte);
                GerarDadosCarga(dsXml.Tables["InfQ"], IdCte);
                GerarDadosComponentes(dsXml.Tables["Comp"], IdCte);
                GerarDadosInfNFe(dsXml.Tables["infNFe"], IdCte);

                retorno = true;
            }

            return retorno;
        }

        /// <summary>
        /// Builds the single IdentificacaoCTe row from the first ide row and the Id of infCTe,
        /// turning numeric codes into display labels. A code not listed in a switch that has no
        /// default leaves that column unset. It returns false only when ide is absent.
        /// </summary>
        private bool GerarDadosConhecimento(DataSet dsXml, ushort idCte)
        {
            DataTable table = dsXml.Tables["ide"];
            DataTable infCTe = dsXml.Tables["infCTe"];

            bool retorno;

            // With no ide table nothing is written, and AdicionarCTe then skips every other
            // section.
            if (table == null)
                retorno = false;
            else
            {
                DataSetDACTE.IdentificacaoCTeRow identificacaoCTe = dsDacte.IdentificacaoCTe.NewIdentificacaoCTeRow();

                // Only the first ide row is read.
                DataRow row = table.Rows[0];

                identificacaoCTe.IdCte = idCte.ToString();
                identificacaoCTe.cUF = this.TratarCampo(row, "cUF");
                identificacaoCTe.cCT = this.TratarCampo(row, "cCT", TipoCampo.NumeroInteiro);
                identificacaoCTe.CFOP = this.TratarCampo(row, "CFOP");
                identificacaoCTe.natOP = this.TratarCampo(row, "natOP");
                identificacaoCTe.mod = this.TratarCampo(row, "mod", TipoCampo.NumeroInteiro);
                identificacaoCTe.serie = this.TratarCampo(row, "serie");
                identificacaoCTe.nCT = this.TratarCampo(row, "nCT", TipoCampo.NumeroInteiro);
                // TipoCampo.Data goes through Convert.ToDateTime, so a timestamp carrying a UTC
                // offset is shifted to the machine's local time before "dd/MM/yyyy HH:mm:ss" is
                // applied.
                identificacaoCTe.dhEmi = this.TratarCampo(row, "dhEmi", TipoCampo.Data, "dd/MM/yyyy HH:mm:ss");
                identificacaoCTe.tpImp = this.TratarCampo(row, "tpImp");

                // Id is read as a column of the first infCTe row. Dropping its first three
                // characters leaves the value that is later drawn as the barcode, and an empty Id
                // stays empty.
                string chaveAcesso = this.TratarCampo(infCTe.Rows[0], "Id");
                if (!string.IsNullOrEmpty(chaveAcesso))
                    chaveAcesso = chaveAcesso.Substring(3, chaveAcesso.Length - 3);

                int tipoEmissao;

                // A missing tpEmis reads as "0". No case matches it, so tpEmis stays unset, and
                // because 0 is not 1 the contingency branch further down is taken.
                tipoEmissao = Convert.ToInt32(this.TratarCampo(row, "tpEmis", TipoCampo.NumeroInteiro));

                switch (tipoEmissao)
                {
                    case 1:
                        identificacaoCTe.tpEmis = "1-Normal";
                        break;
                    case 4:
                        identificacaoCTe.tpEmis = "4-EPEC pela SVC";
                        break;
                    case 5:
                        identificacaoCTe.tpEmis = "5-Contingência FSDA";
                        break;
                    case 7:
                        identificacaoCTe.tpEmis = "7-Autorização pelo SVC-RS";
                        break;
                    case 8:
                        identificacaoCTe.tpEmis = "8-Autorização pelo SVC-SP";
                        break;
                }

                identificacaoCTe.cDV = this.TratarCampo(row, "cDV", TipoCampo.NumeroInteiro);

                int tipoAmbiente;

                tipoAmbiente = Convert.ToInt32(this.TratarCampo(row, "tpAmb", TipoCampo.NumeroInteiro));

                // Only a value equal to TipoAmbiente.Producao gets the production label. Every
                // other number, including 0 for a missing tpAmb, gets the other label.
                if (tipoAmbiente == (int)TipoAmbiente.Producao)
                    identificacaoCTe.tpAmb = "1-Produção";
                else
                    identificacaoCTe.tpAmb = "2-Homologacação";

                int tipoCte;

                // Codes 0 to 3 get a label; any other value, or a missing field read as 0, gives
                // "Normal".
                tipoCte = Convert.ToInt32(this.TratarCampo(row, "tpCTe", TipoCampo.NumeroInteiro));

                switch (tipoCte)
                {
                    case 0:
                        identificacaoCTe.tpCTe = "Normal";
                        break;
                    case 1:
                        identificacaoCTe.tpCTe = "Complemento de Valores";
                        break;
                    case 2:
                        identificacaoCTe.tpCTe = "Anulação";
                        break;
                    case 3:
                        identificacaoCTe.tpCTe = "Substituto";
                        break;
                }

                identificacaoCTe.procEmi = this.TratarCampo(row, "procEmi");
                identificacaoCTe.verProc = this.TratarCampo(row, "verProc");
                identificacaoCTe.indGlobalizado = this.TratarCampo(row, "indGlobalizado");
                identificacaoCTe.cMunEnv = this.TratarCampo(row, "cMunEnv", TipoCampo.NumeroInteiro);
                identificacaoCTe.xMunEnv = this.TratarCampo(row, "xMunEnv");
                identificacaoCTe.UFEnv = this.TratarCampo(row, "UFEnv");

                int modal;

                // Unlike the neighbouring switches this one has a default, so every modal outside
                // 1 to 6, including a missing field read as 0, still receives a label.
                modal = Convert.ToInt32(this.TratarCampo(row, "modal", TipoCampo.NumeroInteiro));

                switch (modal)
                {
                    case 1:
                        identificacaoCTe.modal = "01-Rodoviário";
                        break;
                    case 2:
                        identificacaoCTe.modal = "02-Aéreo";
                        break;
                    case 3:
                        identificacaoCTe.modal = "03-Aquaviário";
                        break;
                    case 4:
                        identificacaoCTe.modal = "04-Ferroviario";
                        break;
                    case 5:
                        identificacaoCTe.modal = "05-Dutoviário";
                        break;
                    case 6:
                        identificacaoCTe.modal = "06-Multimodal";
                        break;

                    default:
                        identificacaoCTe.modal = "00-Não definido";
                        break;
                }

                int tipoServico;

                // Only codes 0 to 4 are labelled; a missing tpServ reads as 0 and shows "Normal".
                tipoServico = Convert.ToInt32(this.TratarCampo(row, "tpServ", TipoCampo.NumeroInteiro));

                switch (tipoServico)
                {
                    case 0:
                        identificacaoCTe.tpServ = "Normal";
                        break;
                    case 1:
                        identificacaoCTe.tpServ = "Subcontratação";
                        break;
                    case 2:
                        identificacaoCTe.tpServ = "Redespacho";
                        break;
                    case 3:
                        identificacaoCTe.tpServ = "Redespacho Intermediário";
                        break;
                    case 4:
                        identificacaoCTe.tpServ = "Serviço Vinculado à Multimodal";
                        break;
                }

                identificacaoCTe.cMunIni = this.TratarCampo(row, "cMunIni", TipoCampo.NumeroInteiro);
                identificacaoCTe.xMunIni = this.TratarCampo(row, "xMunIni");
                identificacaoCTe.UFIni = this.TratarCampo(row, "UFIni");
                identificacaoCTe.cMunFim = this.TratarCampo(row, "cMunFim", TipoCampo.NumeroInteiro);
                identificacaoCTe.xMunFim = this.TratarCampo(row, "xMunFim");
                identificacaoCTe.UFFim = this.TratarCampo(row, "UFFim");

                int flagRetira;

                // 0 maps to "Sim" and any other value to "Não". A missing retira reads as "0" and
                // therefore shows "Sim".
                flagRetira = Convert.ToInt32(TratarCampo(row, "retira", TipoCampo.NumeroInteiro));
                if (flagRetira == 0)
                    identificacaoCTe.retira = "Sim";
                else
                    identificacaoCTe.retira = "Não";

                identificacaoCTe.xDetRetira = this.TratarCampo(row, "xDetRetira");

                int IndicadorIE;

                // Codes other than 1, 2 and 9 leave indIEToma unset.
                IndicadorIE = Convert.ToInt32(this.TratarCampo(row, "indIEToma", TipoCampo.NumeroInteiro));
                switch (IndicadorIE)
                {
                    case 1:
                        identificacaoCTe.indIEToma = "1-Contribuinte ICMS";
                        break;
                    case 2:
                        identificacaoCTe.indIEToma = "2-Contribuinte isento de inscrição";
                        break;
                    case 9:
                        identificacaoCTe.indIEToma = "9-Não Contribuinte";
                        break;
                }

                // Emission type 1 fills only the regular barcode and blanks the contingency
                // fields. Any other code, for example 5, fills the contingency barcode and copies
                // dhCont and xJust instead, so exactly one of the two barcode columns holds an
                // image.
                if (tipoEmissao != 1)
                {
                    identificacaoCTe.CodigoBarrasCTe = null;
                    identificacaoCTe.CodigoBarrasCTeContingencia = this.GerarCodigoBarra(chaveAcesso);
                    identificacaoCTe.dhCont = this.TratarCampo(row, "dhCont", TipoCampo.Data, "dd/MM/yyyy HH:mm:ss");
                    identificacaoCTe.xJust = this.TratarCampo(row, "xJust");
                }
                else
                {
                    identificacaoCTe.CodigoBarrasCTe = this.GerarCodigoBarra(chaveAcesso);
                    identificacaoCTe.CodigoBarrasCTeContingencia = null;
                    identificacaoCTe.dhCont = string.Empty;
                    identificacaoCTe.xJust = string.Empty;
                }

                // This call is what sets TipoTomador, so it has to run before AdicionarCTe reaches
                // its tomador switch.
                identificacaoCTe.toma = this.ObterTipoTomador(dsXml);

                this.dsDacte.IdentificacaoCTe.AddIdentificacaoCTeRow(identificacaoCTe);

                retorno = true;
            }

            return retorno;
        }

        /// <summary>
        /// Reads toma from toma3, or from toma4 when toma3 is absent. With neither table the
        /// tomador defaults to Destinatario. Enum.Parse accepts a numeric string, so toma "2"
        /// selects the member whose value is 2. A missing toma column yields an empty string, and a
        /// value that is neither a number nor a member name makes Enum.Parse throw. The returned
        /// label is empty for any value the switch does not list.
        /// </summary>
        private string ObterTipoTomador(DataSet dsXml)
        {
            DataTable tableToma3 = dsXml.Tables["toma3"];

            if (tableToma3 == null)
                tableToma3 = dsXml.Tables["toma4"];

            if (tableToma3 == null)
            {
                TipoTomador = TipoTomadorCTe.Destinatario;
            }
            else
            {
                var row = tableToma3.Rows[0];
                TipoTomador = (TipoTomadorCTe)Enum.Parse(typeof(TipoTomadorCTe), TratarCampo(row, "toma"));
            }

            string retorno = string.Empty;

            switch (TipoTomador)
            {
                case TipoTomadorCTe.Remetente:
                    retorno = "0-Remetente";
                    break;
                case TipoTomadorCTe.Expedidor:
                    retorno = "1-Expedidor";
                    break;
                case TipoTomadorCTe.Recebedor:
                    retorno = "2-Recebedor";
                    break;
                case TipoTomadorCTe.Destinatario:
                    retorno = "3-Destinatario";
                    break;
                case TipoTomadorCTe.Outros:
                    retorno = "4-Outros";
                    break;
            }

            return retorno;
        }

        /// <summary>
        /// Reads the first infProt row. When the table is absent no authorization row exists, and
        /// GerarNomeArquivoPdf then falls into its catch blocks.
        /// </summary>
        private void GerarDadosAutorizacao(DataTable table, ushort idCte)
        {
            if (table == null)
                return;

            var autorizacaoCTe = dsDacte.AutorizacaoCTe.NewAutorizacaoCTeRow();

            autorizacaoCTe.IdCTe = idCte.ToString();
            autorizacaoCTe.chaveAcesso = this.TratarCampo(table.Rows[0], "chCTe");
            autorizacaoCTe.nProt = TratarCampo(table.Rows[0], "nProt");
            // The mask has eleven groups of four '#', 44 digits in all. Formatar first keeps only
            // the digits of chCTe and then fills the groups from the right, as traced at Formatar,
            // so a 44-digit key comes out as eleven space-separated blocks.
            autorizacaoCTe.chaveAcesso = Formatar(autorizacaoCTe.chaveAcesso, "#### #### #### #### #### #### #### #### #### #### ####");

            autorizacaoCTe.dhRecbto = this.TratarCampo(table.Rows[0], "dhRecbto", TipoCampo.Data, "dd/MM/yyyy HH:mm:ss");

            dsDacte.AutorizacaoCTe.AddAutorizacaoCTeRow(autorizacaoCTe);
        }

        /// <summary>
        /// Writes one InfCompl row when compl or fluxo exists, using the first row of each. The
        /// side whose table is absent or has no rows gets empty strings, so none of these columns
        /// is left unset.
        /// </summary>
        private void GerarDadosInformacoesComplementares(DataSet dsXml, ushort idCte)
        {
            if (dsXml == null)
                return;

            DataTable tableInformacoesComplementares = dsXml.Tables["compl"];
            DataTable tableInformacoesCalculoFrete = dsXml.Tables["fluxo"];

            if (tableInformacoesComplementares == null && tableInformacoesCalculoFrete == null)
                return;

            var informacoesComplementares = this.dsDacte.InfCompl.NewInfComplRow();

            DataRow row = null;
            DataRow rowFrete = null;

            if (tableInformacoesComplementares != null && tableInformacoesComplementares.Rows.Count > 0)
                row = tableInformacoesComplementares.Rows[0];

            if (tableInformacoesCalculoFrete != null && tableInformacoesCalculoFrete.Rows.Count > 0)
                rowFrete = tableInformacoesCalculoFrete.Rows[0];

            informacoesComplementares.IdCTe = idCte.ToString();

            if (row != null)
            {
                informacoesComplementares.xCaracAd = this.TratarCampo(row, "xCaracAd");
                informacoesComplementares.xCaracServ = this.TratarCampo(row, "xCaracServ");
                informacoesComplementares.xEmi = this.TratarCampo(row, "xEmi");
                informacoesComplementares.origCalc = this.TratarCampo(row, "origCalc");
                informacoesComplementares.destCalc = this.TratarCampo(row, "destCalc");
                informacoesComplementares.xObs = this.TratarCampo(row, "xObs");
            }
            else
            {
                informacoesComplementares.xCaracAd = string.Empty;
                informacoesComplementares.xCaracServ = string.Empty;
                informacoesComplementares.xEmi = string.Empty;
                informacoesComplementares.origCalc = string.Empty;
                informacoesComplementares.destCalc = string.Empty;
                informacoesComplementares.xObs = string.Empty;
            }

            if (rowFrete != null)
            {
                informacoesComplementares.xOrig = this.TratarCampo(rowFrete, "xOrig");
                informacoesComplementares.xDest = this.TratarCampo(rowFrete, "xDest");
            }
            else
            {
                informacoesComplementares.xOrig = string.Empty;
                informacoesComplementares.xDest = string.Empty;
            }

            this.dsDacte.InfCompl.AddInfComplRow(informacoesComplementares);
        }

        /// <summary>
        /// Merges compl's xObs, each ObsCont entry as "xCampo - xTexto" and each ObsFisco xTexto
        /// into a single ObsCont row whose IdObsCont is "0". Entries with an empty xTexto are
        /// skipped. xObs is appended without a line break, so xObs "A" followed by the entry ("B",
        /// "C") gives "AB - C" and then a newline.
        /// </summary>
        private void GerarDadosObsContribuinte(DataSet dsXml, ushort idCte)
        {
            int index = 0;

            DataTable tableObsCompl = dsXml.Tables["compl"];
            DataTable tableObsCont = dsXml.Tables["ObsCont"];
            DataTable tableObsFisco = dsXml.Tables["ObsFisco"];

            if (tableObsCompl == null && tableObsCont == null && tableObsFisco == null)
                return;

            StringBuilder builder = new StringBuilder();

            if (tableObsCompl != null)
                builder.Append(this.TratarCampo(tableObsCompl.Rows[0], "xObs"));

            if (tableObsCont != null)
            {
                foreach (DataRow row in tableObsCont.Rows)
                {
                    string xCampo = this.TratarCampo(row, "xCampo");
                    string xTexto = this.TratarCampo(row, "xTexto");
                    if (!string.IsNullOrEmpty(xTexto))
                    {
                        string obsCont = xCampo + " - " + xTexto;
                        builder.AppendLine(obsCont);
                    }
                }
            }

            if (tableObsFisco != null)
            {
                foreach (DataRow row in tableObsFisco.Rows)
                {
                    string xTexto = this.TratarCampo(row, "xTexto");
                    if (!string.IsNullOrEmpty(xTexto))
                        builder.AppendLine(xTexto);
                }
            }

            DataSetDACTE.ObsContRow obsCont2;

            obsCont2 = dsDacte.ObsCont.NewObsContRow();

            obsCont2.IdCTe = idCte.ToString();
            obsCont2.IdObsCont = index.ToString();
            obsCont2.xTexto = builder.ToString();

            this.dsDacte.ObsCont.AddObsContRow(obsCont2);
        }

        /// <summary>
        /// Builds one Entrega row from a date block and a time block, adding nothing when all six
        /// tables are absent. Each block is chosen by preference: semData, then comData, then
        /// noPeriodo for the date, and semHora, then comHora, then noInter for the time.
        /// </summary>
        private void GerarDadosEntrega(DataSet dsXml, ushort idCte)
        {
            if (dsXml == null)
                return;

            DataTable tableComData = dsXml.Tables["comData"];
            DataTable tableSemData = dsXml.Tables["semData"];
            DataTable tableNoPeriodo = dsXml.Tables["noPeriodo"];
            DataTable tableComHora = dsXml.Tables["comHora"];
            DataTable tableSemHora = dsXml.Tables["semHora"];
            DataTable tableNoInterv = dsXml.Tables["noInter"];

            if (tableComData == null && tableSemData == null && tableNoPeriodo  == null && tableComHora == null && tableSemHora == null && tableNoInterv == null)
                return;

            var entrega = this.dsDacte.Entrega.NewEntregaRow();

            entrega.IdCTe = idCte.ToString();

            DataRow rowData = null;
            DataRow rowHora = null;

            if (tableSemData != null && tableSemData.Rows.Count > 0)
                rowData = tableSemData.Rows[0];
            else
            {
                if (tableComData != null && tableComData.Rows.Count > 0)
                    rowData = tableComData.Rows[0];
                else
                    rowData = tableNoPeriodo.Rows[0];
            }

            if (tableSemHora != null && tableSemHora.Rows.Count > 0)
                rowHora = tableSemHora.Rows[0];
            else
            {
                if (tableComHora != null && tableComHora.Rows.Count > 0)
                    rowHora = tableComHora.Rows[0];
                else
                    rowHora = tableNoInterv.Rows[0];
            }

            // "N0" followed by the single-'#' mask keeps only the last digit, so tpPer "2" stays
            // "2". The string is converted back to an int below to decide which date fields to
            // copy.
            if (rowData != null)
                entrega.tpPer = TratarCampo(rowData, "tpPer", TipoCampo.NumeroInteiro, "N0", "#");

            if (rowHora != null)
                entrega.tpHor = TratarCampo(rowHora, "tpHor", TipoCampo.NumeroInteiro, "N0", "#");

            int tipoDataPeriodo = Convert.ToInt32(entrega.tpPer);
            int tipoHora = Convert.ToInt32(entrega.tpHor);

            // tpPer 1 copies the single date dProg and 2 copies the dIni to dFim range. Any other
            // value copies no date. The time switch below applies the same rule to hProg and to
            // hIni and hFim.
            switch (tipoDataPeriodo)
            {
                case 1:
                    entrega.dProg = TratarCampo(rowData, "dProg", TipoCampo.Data, "dd/MM/yyyy");
                    break;
                case 2:
                    entrega.dIni = TratarCampo(rowData, "dIni", TipoCampo.Data, "dd/MM/yyyy");
                    entrega.dFim = TratarCampo(rowData, "dFim", TipoCampo.Data, "dd/MM/yyyy");
                    break;
                case 0:
                    break;
            }

            switch (tipoHora)
            {
                case 1:
                    entrega.hProg = TratarCampo(rowHora, "hProg", TipoCampo.Hora, "HH:mm:ss");
                    break;
                case 2:
                    entrega.hIni = TratarCampo(rowHora, "hIni", TipoCampo.Hora, "HH:mm:ss");
                    entrega.hFim = TratarCampo(rowHora, "hFim", TipoCampo.Hora, "HH:mm:ss");
                    break;
                case 0:
                    break;
            }

            this.dsDacte.Entrega.AddEntregaRow(entrega);
        }

        /// <summary>
        /// Reads the first emit row and fills the address only when enderEmit exists. Unlike the
        /// other parties there is no CPF fallback, so an emitter without a CNPJ element shows "0".
        /// </summary>
        private void GerarDadosEmitente(DataTable table, DataTable enderEmit, ushort idCte)
        {
            if (table == null)
                return;

            DataRow row = table.Rows[0];
            var emitenteCte = dsDacte.EmitenteCTe.NewEmitenteCTeRow();

            emitenteCte.IdCTe = idCte.ToString();
            // The number is parsed, then padded back by "D14" and masked. For example
            // "01234567000189" parses to 1234567000189, "D14" restores the leading zero, and the
            // mask gives "01.234.567/0001-89".
            emitenteCte.CNPJ = this.TratarCampo(row, "CNPJ", TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##");
            emitenteCte.IE = this.TratarCampo(row, "IE");
            emitenteCte.IEST = this.TratarCampo(row, "IEST");
            emitenteCte.xNome = this.TratarCampo(row, "xNome");
            emitenteCte.xFant = this.TratarCampo(row, "xFant");

            if (enderEmit != null)
            {
                DataRow enderRow = enderEmit.Rows[0];
                emitenteCte.xLgr = TratarCampo(enderRow, "xLgr");
                emitenteCte.nro = TratarCampo(enderRow, "nro");
                emitenteCte.xCpl = TratarCampo(enderRow, "xCpl");
                emitenteCte.xBairro = TratarCampo(enderRow, "xBairro");
                emitenteCte.cMun = TratarCampo(enderRow, "cMun", TipoCampo.NumeroInteiro);
                emitenteCte.xMun = TratarCampo(enderRow, "xMun");
                emitenteCte.UF = TratarCampo(enderRow, "UF");
                // A postal code read as a number loses its leading zero, and "D8" puts it back.
                // For example 1234567 becomes "01234567" and then "01.234-567".
                emitenteCte.CEP = TratarCampo(enderRow, "CEP", TipoCampo.NumeroInteiro, "D8", "##.###-###");
                // The mask holds ten digits, so 1133334444 becomes "11 3333-4444". Longer numbers
                // lose digits from the left, as traced at Formatar.
                emitenteCte.fone = TratarCampo(enderRow, "fone", TipoCampo.NumeroInteiro, "D10", "## ####-####");
            }

            dsDacte.EmitenteCTe.AddEmitenteCTeRow(emitenteCte);
        }

        private void GerarDadosRemetente(DataTable table, DataTable enderReme, ushort idCte)
        {
            if (table == null)
                return;

            DataRow row = table.Rows[0];
            var remetenteCte = dsDacte.RemetenteCTe.NewRemetenteCTeRow();

            remetenteCte.IdCTe = idCte.ToString();
            remetenteCte.CNPJ = TratarCampo(row, "CNPJ", TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##");

            // A party without a CNPJ element gets "0" from TratarCampo, and this line replaces it
            // with the masked CPF, so 12345678901 becomes "123.456.789-01". With neither element
            // present the field stays "0".
            if (!row.Table.Columns.Contains("CNPJ"))
                remetenteCte.CNPJ = TratarCampo(row, "CPF", TipoCampo.NumeroInteiro, "D11", "###.###.###-##");

            remetenteCte.IE = this.TratarCampo(row, "IE");
            remetenteCte.xNome = this.TratarCampo(row, "xNome");
            remetenteCte.xFant = this.TratarCampo(row, "xFant");
            remetenteCte.fone = TratarCampo(row, "fone", TipoCampo.NumeroInteiro, "D10", "## ####-####");

            if (enderReme != null)
            {
                DataRow enderRow = enderReme.Rows[0];
                remetenteCte.xLgr = TratarCampo(enderRow, "xLgr");
                remetenteCte.nro = TratarCampo(enderRow, "nro");
                remetenteCte.xCpl = TratarCampo(enderRow, "xCpl");
                remetenteCte.xBairro = TratarCampo(enderRow, "xBairro");
                remetenteCte.cMun = TratarCampo(enderRow, "cMun", TipoCampo.NumeroInteiro);
                remetenteCte.xMun = TratarCampo(enderRow, "xMun");
                remetenteCte.UF = TratarCampo(enderRow, "UF");
                remetenteCte.CEP = TratarCampo(enderRow, "CEP", TipoCampo.NumeroInteiro, "D8", "##.###-###");
                remetenteCte.cPais = TratarCampo(enderRow, "cPais", TipoCampo.NumeroInteiro);
                remetenteCte.xPais = TratarCampo(enderRow, "xPais");
            }

            dsDacte.RemetenteCTe.AddRemetenteCTeRow(remetenteCte);
        }

        private void GerarDadosExpedidor(DataTable table, DataTable enderExped, ushort idCte)
        {
            if (table == null)
                return;

            DataRow row = table.Rows[0];
            var expedidor = dsDacte.ExpedidorCTe.NewExpedidorCTeRow();

            expedidor.IdCTe = idCte.ToString();
            expedidor.CNPJ = TratarCampo(row, "CNPJ", TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##");

            // Same CNPJ-or-CPF rule as in GerarDadosRemetente.
            if (!row.Table.Columns.Contains("CNPJ"))
                expedidor.CNPJ = TratarCampo(row, "CPF", TipoCampo.NumeroInteiro, "D11", "###.###.###-##");

            expedidor.IE = this.TratarCampo(row, "IE");
            expedidor.xNome = TratarCampo(row, "xNome");
            expedidor.fone = TratarCampo(row, "fone", TipoCampo.NumeroInteiro, "D10", "## ####-####");

            if (enderExped != null)
            {
                DataRow enderRow = enderExped.Rows[0];
                expedidor.xLgr = TratarCampo(enderRow, "xLgr");
                expedidor.nro = TratarCampo(enderRow, "nro");
                expedidor.xCpl = TratarCampo(enderRow, "xCpl");
                expedidor.xBairro = TratarCampo(enderRow, "xBairro");
                expedidor.cMun = TratarCampo(enderRow, "cMun", TipoCampo.NumeroInteiro);
                expedidor.xMun = TratarCampo(enderRow, "xMun");
                expedidor.UF = TratarCampo(enderRow, "UF");
                expedidor.CEP = TratarCampo(enderRow, "CEP", TipoCampo.NumeroInteiro, "D8", "##.###-###");
                expedidor.cPais = TratarCampo(enderRow, "cPais", TipoCampo.NumeroInteiro);
                expedidor.xPais = TratarCampo(enderRow, "xPais");
            }

            dsDacte.ExpedidorCTe.AddExpedidorCTeRow(expedidor);
        }

        private void GerarDadosRecebedor(DataTable table, DataTable enderReceb, ushort idCte)
        {
            if (table == null)
                return;

            DataRow row = table.Rows[0];
            var recebedor = dsDacte.RecebedorCTe.NewRecebedorCTeRow();

            recebedor.IdCTe = idCte.ToString();
            recebedor.CNPJ = TratarCampo(row, "CNPJ", TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##");

            // Same CNPJ-or-CPF rule as in GerarDadosRemetente.
            if (!row.Table.Columns.Contains("CNPJ"))
                recebedor.CNPJ = TratarCampo(row, "CPF", TipoCampo.NumeroInteiro, "D11", "###.###.###-##");

            recebedor.IE = this.TratarCampo(row, "IE");
            recebedor.xNome = this.TratarCampo(row, "xNome");
            recebedor.fone = TratarCampo(row, "fone", TipoCampo.NumeroInteiro, "D10", "## ####-####");

            if (enderReceb != null)
            {
                DataRow enderRow = enderReceb.Rows[0];
                recebedor.xLgr = TratarCampo(enderRow, "xLgr");
                recebedor.nro = TratarCampo(enderRow, "nro");
                recebedor.xCpl = TratarCampo(enderRow, "xCpl");
                recebedor.xBairro = TratarCampo(enderRow, "xBairro");
                recebedor.cMun = TratarCampo(enderRow, "cMun", TipoCampo.NumeroInteiro);
                recebedor.xMun = TratarCampo(enderRow, "xMun");
                recebedor.UF = TratarCampo(enderRow, "UF");
                recebedor.CEP = TratarCampo(enderRow, "CEP", TipoCampo.NumeroInteiro, "D8", "##.###-###");
                recebedor.cPais = TratarCampo(enderRow, "cPais", TipoCampo.NumeroInteiro);
                recebedor.xPais = this.TratarCampo(enderRow, "xPais");
            }

            dsDacte.RecebedorCTe.AddRecebedorCTeRow(recebedor);
        }

        private void GerarDadosDestinatario(DataTable table, DataTable enderDest, ushort idCte)
        {
            if (table == null)
                return;

            DataRow row = table.Rows[0];
            var destinatario = dsDacte.DestinatarioCTe.NewDestinatarioCTeRow();

            destinatario.IdCTe = idCte.ToString();
            destinatario.CNPJ = TratarCampo(row, "CNPJ", TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##");

            // Same CNPJ-or-CPF rule as in GerarDadosRemetente.
            if (!row.Table.Columns.Contains("CNPJ"))
                destinatario.CNPJ = TratarCampo(row, "CPF", TipoCampo.NumeroInteiro, "D11", "###.###.###-##");

            destinatario.IE = this.TratarCampo(row, "IE");
            destinatario.ISUF = this.TratarCampo(row, "ISUF");
            destinatario.xNome = TratarCampo(row, "xNome");
            destinatario.fone = TratarCampo(row, "fone", TipoCampo.NumeroInteiro, "D10", "## ####-####");

            if (enderDest != null)
            {
                DataRow enderRow = enderDest.Rows[0];
                destinatario.xLgr = TratarCampo(enderRow, "xLgr");
                destinatario.nro = TratarCampo(enderRow, "nro");
                destinatario.xCpl = TratarCampo(enderRow, "xCpl");
                destinatario.xBairro = TratarCampo(enderRow, "xBairro");
                destinatario.cMun = TratarCampo(enderRow, "cMun", TipoCampo.NumeroInteiro);
                destinatario.xMun = TratarCampo(enderRow, "xMun");
                destinatario.UF = TratarCampo(enderRow, "UF");
                destinatario.CEP = TratarCampo(enderRow, "CEP", TipoCampo.NumeroInteiro, "D8", "##.###-###");
                destinatario.cPais = TratarCampo(enderRow, "cPais", TipoCampo.NumeroInteiro);
                destinatario.xPais = TratarCampo(enderRow, "xPais");
            }

            dsDacte.DestinatarioCTe.AddDestinatarioCTeRow(destinatario);
        }

        /// <summary>
        /// Both amounts are parsed with en-US rules, so the dot is the decimal separator, and
        /// printed with "N2" in the current culture. For example "1500.5" becomes "1.500,50" under
        /// a Brazilian Portuguese culture.
        /// </summary>
        private void GerarDadosValoresPrestacao(DataTable table, ushort idCte)
        {
            if (table == null)
                return;

            var valoresPrestacao = dsDacte.ValoresPrestacaoCTe.NewValoresPrestacaoCTeRow();

            DataRow row = table.Rows[0];

            valoresPrestacao.IdCTe = idCte.ToString();
            valoresPrestacao.vTPrest = TratarCampo(row, "vTPrest", TipoCampo.NumeroValor, "N2");
            valoresPrestacao.vRec = TratarCampo(row, "vRec", TipoCampo.NumeroValor, "N2");

            dsDacte.ValoresPrestacaoCTe.AddValoresPrestacaoCTeRow(valoresPrestacao);
        }

        /// <summary>
        /// Reads the tables chosen in AdicionarCTe, so CNPJCPF holds whichever of CNPJ or CPF that
        /// party has. cMun is padded to seven digits, so 123456 becomes "0123456". cPais is copied
        /// as plain text here, unlike the other parties.
        /// </summary>
        private void GerarDadosTomador(DataTable table, DataTable enderToma, ushort idCte)
        {
            if (table == null)
                return;

            DataRow row = table.Rows[0];
            var tomador = dsDacte.TomadorCTe.NewTomadorCTeRow();

            tomador.IdCTe = idCte.ToString();
            tomador.CNPJCPF = this.TratarCampo(row, "CNPJ", TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##");

            if (!row.Table.Columns.Contains("CNPJ"))
                tomador.CNPJCPF = TratarCampo(row, "CPF", TipoCampo.NumeroInteiro, "D11", "###.###.###-##");

            tomador.IE = this.TratarCampo(row, "IE");
            tomador.xNome = TratarCampo(row, "xNome");
            tomador.xFant = this.TratarCampo(row, "xFant");
            tomador.fone = TratarCampo(row, "fone", TipoCampo.NumeroInteiro, "D10", "## ####-####");

            if (enderToma != null)
            {
                DataRow enderRow = enderToma.Rows[0];
                if (enderRow != null)
                {
                    tomador.xLogr = this.TratarCampo(enderRow, "xLgr");
                    tomador.nro = this.TratarCampo(enderRow, "nro");
                    tomador.xCpl = this.TratarCampo(enderRow, "xCpl");
                    tomador.xBairro = this.TratarCampo(enderRow, "xBairro");
                    tomador.cMun = this.TratarCampo(enderRow, "cMun", TipoCampo.NumeroInteiro, "D7", "#######");
                    tomador.xMun = this.TratarCampo(enderRow, "xMun");
                    tomador.UF = this.TratarCampo(enderRow, "UF");
                    tomador.cPais = TratarCampo(enderRow, "cPais");
                    tomador.xPais = this.TratarCampo(enderRow, "xPais");
                }
            }

            dsDacte.TomadorCTe.AddTomadorCTeRow(tomador);
        }

        /// <summary>
        /// Adds one ImpostosCTe row per ICMS group table present, numbering IdImposto 1, 2 and so
        /// on in the fixed order ICMS00, ICMS20, ICMS45, ICMS60, ICMS90, ICMSSN, ICMSOutraUF. The
        /// first row of imp is read before any group and supplies vTotTrib for the groups that set
        /// it.
        /// </summary>
        private void GerarDadosImpostos(DataSet dataSet, ushort idCte)
        {
            if (dataSet == null)
                return;

            int idImposto = 0;

            DataTable tableImposto = dataSet.Tables["imp"];
            DataRow rowTotimposto = tableImposto.Rows[0];
            DataTable tableICMS00 = dataSet.Tables["ICMS00"];
            DataTable tableICMS20 = dataSet.Tables["ICMS20"];
            DataTable tableICMS45 = dataSet.Tables["ICMS45"];
            DataTable tableICMS60 = dataSet.Tables["ICMS60"];
            DataTable tableICMS90 = dataSet.Tables["ICMS90"];
            DataTable tableICMSSN = dataSet.Tables["ICMSSN"];
            DataTable tableICMSOutraUF = dataSet.Tables["ICMSOutraUF"];

            if (tableICMS00 != null)
            {
                DataRow row = tableICMS00.Rows[0];
                var imposto = dsDacte.ImpostosCTe.NewImpostosCTeRow();

                imposto.IdCTe = idCte.ToString();

                idImposto++;
                imposto.IdImposto = idImposto.ToString();

                imposto.CST = TratarCampo(row, "CST") + " - ICMS Tributado Normalmente";
                imposto.vBC = TratarCampo(row, "vBC", TipoCampo.NumeroValor, "N2");
                imposto.pIcms = TratarCampo(row, "pICMS", TipoCampo.NumeroValor, "N2");
                imposto.vIcms = TratarCampo(row, "vICMS", TipoCampo.NumeroValor, "N2");
                imposto.vTotTrib = TratarCampo(rowTotimposto, "vTotTrib", TipoCampo.NumeroValor, "N2");

                dsDacte.ImpostosCTe.AddImpostosCTeRow(imposto);
            }
            if (tableICMS20 != null)
            {
                DataRow row = tableICMS20.Rows[0];
                var imposto = dsDacte.ImpostosCTe.NewImpostosCTeRow();

                imposto.IdCTe = idCte.ToString();

                idImposto++;
                imposto.IdImposto = idImposto.ToString();

                imposto.CST = TratarCampo(row, "CST") + " - ICMS Tributado com Base de Cálculo Reduzida";
                imposto.vBC = TratarCampo(row, "vBc", TipoCampo.NumeroValor, "N2");
                imposto.pIcms = TratarCampo(row, "pICMS", TipoCampo.NumeroValor, "N2");
                imposto.vIcms = TratarCampo(row, "vICMS", TipoCampo.NumeroValor, "N2");
                imposto.pRedBC = TratarCampo(row, "pRedBC", TipoCampo.NumeroValor, "N2");
                imposto.vTotTrib = TratarCampo(rowTotimposto, "vTotTrib", TipoCampo.NumeroValor, "N2");

                dsDacte.ImpostosCTe.AddImpostosCTeRow(imposto);
            }
            if (tableICMS45 != null)
            {
                DataRow row = tableICMS45.Rows[0];
                DataRow rowImp = tableImposto.Rows[0];
                var imposto = dsDacte.ImpostosCTe.NewImpostosCTeRow();

                idImposto++;
                imposto.IdCTe = idCte.ToString();
                imposto.IdImposto = idImposto.ToString();
                string cstTemp = TratarCampo(row, "CST");

                // Only CST 40, 41 and 51 get a label; any other code leaves CST unset.
                switch (cstTemp)
                {
                    case "40":
                        imposto.CST = cstTemp + " - Isenção de ICMS";
                        break;
                    case "41":
                        imposto.CST = cstTemp + " - Não Tributado de ICMS";
                        break;
                    case "51":
                        imposto.CST = cstTemp + " - Diferimento de ICMS";
                        break;
                }

                imposto.vTotTrib = TratarCampo(rowTotimposto, "vTotTrib", TipoCampo.NumeroValor, "N2");
                dsDacte.ImpostosCTe.AddImpostosCTeRow(imposto);
            }
            if (tableICMS60 != null)
            {
                DataRow row = tableICMS60.Rows[0];
                DataRow rowImp = tableImposto.Rows[0];
                var imposto = dsDacte.ImpostosCTe.NewImpostosCTeRow();

                idImposto++;
                imposto.IdCTe = idCte.ToString();
                imposto.IdImposto = idImposto.ToString();

                imposto.CST = TratarCampo(row, "CST") + " - ICMS cobrado anteriormente por substituição tributária";
                imposto.vTotTrib = TratarCampo(rowTotimposto, "vTotTrib", TipoCampo.NumeroValor, "N2");
                dsDacte.ImpostosCTe.AddImpostosCTeRow(imposto);
            }
            if (tableICMS90 != null)
            {
                DataRow row = tableICMS90.Rows[0];
                var imposto = dsDacte.ImpostosCTe.NewImpostosCTeRow();

                idImposto++;
                imposto.IdCTe = idCte.ToString();
                imposto.IdImposto = idImposto.ToString();

                imposto.CST = TratarCampo(row, "CST") + " - ICMS Outros";
                imposto.pRedBC = TratarCampo(row, "pRedBC", TipoCampo.NumeroValor, "N2");
                imposto.vBC = TratarCampo(row, "vBC", TipoCampo.NumeroValor, "N2");
                imposto.pIcms = TratarCampo(row, "pICMS", TipoCampo.NumeroValor, "N2");
                imposto.vIcms = TratarCampo(row, "vICMS", TipoCampo.NumeroValor, "N2");
                imposto.vTotTrib = TratarCampo(rowTotimposto, "vTotTrib", TipoCampo.NumeroValor, "N2");
                dsDacte.ImpostosCTe.AddImpostosCTeRow(imposto);
            }
            if (tableICMSSN != null)
            {
                DataRow row = tableICMSSN.Rows[0];
                var imposto = dsDacte.ImpostosCTe.NewImpostosCTeRow();

                string indSN = TratarCampo(row, "indSN", TipoCampo.NumeroInteiro);

                idImposto++;
                imposto.IdCTe = idCte.ToString();
                imposto.IdImposto = idImposto.ToString();

                // indSN "1" appends "Simples Nacional"; any other value leaves the label ending in
                // " - ". The amounts are fixed "0,00" strings and do not depend on the culture.
                imposto.CST = TratarCampo(row, "CST") + " - ICMS Outros - " + (indSN == "1" ? "Simples Nacional" : string.Empty);
                imposto.pRedBC = "0,00";
                imposto.vBC = "0,00";
                imposto.pIcms = "0,00";
                imposto.vIcms = "0,00";
                imposto.vTotTrib = "0,00";
                dsDacte.ImpostosCTe.AddImpostosCTeRow(imposto);
            }
            if (tableICMSOutraUF != null)
            {
                DataRow row = tableICMSOutraUF.Rows[0];
                var imposto = dsDacte.ImpostosCTe.NewImpostosCTeRow();

                idImposto++;
                imposto.IdCTe = idCte.ToString();

                imposto.IdImposto = idImposto.ToString();

                // vTotTrib is not set for this group, and the amounts come from the columns with
                // the OutraUF suffix.
                imposto.CST = TratarCampo(row, "CST") + " - ICMS Outras UF";
                imposto.vBC = TratarCampo(row, "vBCOutraUF", TipoCampo.NumeroValor, "N2");
                imposto.pIcms = TratarCampo(row, "pICMSOutraUF", TipoCampo.NumeroValor, "N2");
                imposto.vIcms = TratarCampo(row, "vICMSOutraUF", TipoCampo.NumeroValor, "N2");
                dsDacte.ImpostosCTe.AddImpostosCTeRow(imposto);
            }
        }

        /// <summary>
        /// Reads the first infCarga row. vCargaAverb is stored in vValorAverbacao, and missing
        /// value columns become "0,00".
        /// </summary>
        private void GerarDadosCTeNormal(DataTable table, ushort idCte)
        {
            if (table == null)
                return;

            var infCteNomal = dsDacte.InfCTeNormal.NewInfCTeNormalRow();

            DataRow row = table.Rows[0];

            infCteNomal.IdCTe = idCte.ToString();
            infCteNomal.vCarga = TratarCampo(row, "vCarga", TipoCampo.NumeroValor, "N2");
            infCteNomal.proPred = TratarCampo(row, "proPred");
            infCteNomal.xOutCat = TratarCampo(row, "xOutCat");
            infCteNomal.vValorAverbacao = TratarCampo(row, "vCargaAverb", TipoCampo.NumeroValor, "N2");

            dsDacte.InfCTeNormal.AddInfCTeNormalRow(infCteNomal);
        }

        /// <summary>
        /// Each InfQ row becomes one cargo line, numbered from 1 in document order. qCarga keeps
        /// four decimals, so "1250.5" becomes "1.250,5000" under a Brazilian Portuguese culture.
        /// </summary>
        private void GerarDadosCarga(DataTable table, ushort idCte)
        {
            if (table == null)
                return;

            int idCarga = 0;

            foreach (DataRow row in table.Rows)
            {
                var infCarga = dsDacte.InfoCargasCTe.NewInfoCargasCTeRow();

                idCarga++;

                infCarga.IdCTe = idCte.ToString();
                infCarga.IdCarga = idCarga.ToString();
                infCarga.cUnid = TratarCampo(row, "cUnid");
                infCarga.tpMed = TratarCampo(row, "tpMed");
                infCarga.qCarga = TratarCampo(row, "qCarga", TipoCampo.NumeroValor, "N4");

                dsDacte.InfoCargasCTe.AddInfoCargasCTeRow(infCarga);
            }
        }

        /// <summary>
        /// Each Comp row becomes one component, numbered from 1, with vComp formatted to two
        /// decimals.
        /// </summary>
        private void GerarDadosComponentes(DataTable table, ushort idCte)
        {
            if (table == null)
                return;

            int idComp = 0;

            foreach (DataRow row in table.Rows)
            {
                var componentesCte = dsDacte.ComponentesCTe.NewComponentesCTeRow();

                idComp++;
                componentesCte.IdCTe = idCte.ToString();
                componentesCte.IdComp = idComp.ToString();
                componentesCte.xNome = this.TratarCampo(row, "xNome");
                componentesCte.vComp = TratarCampo(row, "vComp", TipoCampo.NumeroValor, "N2");

                dsDacte.ComponentesCTe.AddComponentesCTeRow(componentesCte);
            }
        }

        /// <summary>
        /// Each infNFe row becomes one line numbered from 1. dPrev is parsed and shown as a date
        /// only.
        /// </summary>
        private void GerarDadosInfNFe(DataTable table, ushort idCte)
        {
            if (table == null)
                return;

            int idnFe = 0;

            foreach (DataRow row in table.Rows)
            {
                var infNfe = dsDacte.InfNFeCTe.NewInfNFeCTeRow();

                idnFe++;

                infNfe.IdCTe = idCte.ToString();
                infNfe.IdNFe = idnFe.ToString();
                infNfe.chave = TratarCampo(row, "chave");
                infNfe.PIN = TratarCampo(row, "PIN");
                infNfe.dPrev = TratarCampo(row, "dPrev", TipoCampo.Data, "dd/MM/yyyy");

                dsDacte.InfNFeCTe.AddInfNFeCTeRow(infNfe);
            }
        }

        private DataSet ObterDataSet(string xmlDacte)
        {
            XmlReaderSettings settings = new XmlReaderSettings
            {
                ValidationType = ValidationType.Schema
            };

            var stream = Assembly.GetAssembly(typeof(ProcessadorRelatorioCTe)).GetManifestResourceStream("MelleVik.Danfe.Utils.Schemas.procCTeOS_v3.00.xsd");
            XmlReader shemaConfiguration = XmlReader.Create(stream);

            settings.Schemas.Add("http://www.portalfiscal.inf.br/cte", shemaConfiguration);


            // XDocument.Parse throws XmlException on malformed text, before any table exists.
            XDocument doc = XDocument.Parse(xmlDacte);
            using (var rdr = doc.CreateReader())
            {
                DataSet dsCte = new DataSet();
                // ReadXml infers the schema: an element with children or attributes becomes a
                // table, and a leaf element becomes a column of its parent's table. That is why
                // ide is a table and nCT a column. An absent element means an absent table or
                // column, which the builders test for with null checks and Columns.Contains.
                // ProcessarDacte disposes the returned DataSet.
                dsCte.ReadXml(rdr);
                rdr.Close();
                return dsCte;
            }
        }

        #region | Funções utilitárias |

        /// <summary>
        /// Runs in two stages. The value is parsed and reformatted only when a format string is
        /// given. Then either the mask is applied or, when there is no mask, the entity text is
        /// decoded. The two stages of the second step are exclusive, so masked values are never
        /// decoded.
        /// </summary>
        private static string TratarValor(string valor, TipoCampo tipo, string formatacao, string mascara)
        {
            string retorno = valor;

            // Without a format string the raw text passes through unchanged, so a call such as
            // TratarCampo(row, "cCT", TipoCampo.NumeroInteiro) keeps any leading zeros.
            if (!string.IsNullOrEmpty(formatacao))
            {
                switch (tipo)
                {
                    case TipoCampo.Data:
                        retorno = string.IsNullOrEmpty(retorno) ? string.Empty : retorno;
                        retorno = Convert.ToDateTime(retorno).ToString(formatacao);
                        break;

                    case TipoCampo.NumeroInteiro:
                        // An empty integer is read as 0, so the format still applies: with "D14"
                        // it prints fourteen zeros.
                        retorno = string.IsNullOrEmpty(retorno) ? "0" : retorno;
                        retorno = Convert.ToInt64(retorno).ToString(formatacao);
                        break;

                    case TipoCampo.NumeroValor:
                        retorno = string.IsNullOrEmpty(retorno) ? "0" : retorno;
                        // Parsing uses en-US so the XML's dot decimals are read correctly, while
                        // ToString uses the current culture for the printed separators.
                        retorno = Convert.ToDecimal(retorno, new CultureInfo("en-US")).ToString(formatacao);
                        break;

                    case TipoCampo.Hora:
                        retorno = string.IsNullOrEmpty(retorno) ? "0" : retorno;
                        // A bare time such as "14:30:00" parses to today's date at that time, and
                        // only the "HH:mm:ss" part is kept.
                        retorno = Convert.ToDateTime(retorno).ToString(formatacao);
                        break;
                }
            }

            if (!string.IsNullOrEmpty(mascara))
                retorno = Formatar(retorno, mascara);
            else
            {
                retorno = ConverterCaractersEspeciais(retorno);
            }

            return retorno;
        }

        /// <summary>
        /// Every field read goes through here. A DBNull value becomes an empty string through
        /// ToString before TratarValor sees it.
        /// </summary>
        private string TratarCampo(DataRow row, string nomeCampo, TipoCampo tipo, string formatacao, string mascara)
        {
            // Validar se o campo existe
            if (!row.Table.Columns.Contains(nomeCampo))
            {
                // A missing column short-circuits formatting and masking: integers give "0",
                // amounts give the literal "0,00" whatever the culture, and other types give an
                // empty string.
                if (tipo == TipoCampo.NumeroInteiro) return "0"; else if (tipo == TipoCampo.NumeroValor) return "0,00"; else return string.Empty;
            }

            // Obter o valor do campo
            string retorno = row[nomeCampo].ToString();

            // Tratar o campo conforme a tipagem e formatação especificada
            retorno = TratarValor(retorno, tipo, formatacao, mascara);

            return retorno;
        }

        /// <summary>
        /// Turns entity text back into characters. "&amp;amp;" is replaced first, so "&amp;amp;lt;"
        /// becomes "&amp;lt;" and then "&lt;" within the same call.
        /// </summary>
        private static string ConverterCaractersEspeciais(string valor)
        {
            var retorno = string.Empty;
            retorno = valor
                .Replace("&amp;", "&")
                .Replace("&lt;", "<")
                .Replace("&gt;", ">")
                .Replace("&apos;", "'")
                .Replace("&quot;", "\"")
                .Replace("&#39;", "'");

            return retorno;
        }

        /// <summary>
        /// Keeps only the digits of the value, then walks the mask backwards, counting one digit
        /// per '#', to find where output starts. It emits the mask from there, filling each '#' in
        /// order. For "12345678" and "##.###-###" the output is "12.345-678". Fewer digits drop the
        /// leading mask positions, so "345678" gives "345-678". More digits than '#' drop the
        /// leftmost digits, so "123456789" gives "23.456-789".
        /// </summary>
        private static string Formatar(string valor, string mascara)
        {
            StringBuilder horaLimpa = new StringBuilder();

            foreach (char numero in valor)
            {
                if (Char.IsNumber(numero))
                    horaLimpa.Append(numero);
            }

            int mascaraPos = mascara.Length;
            int horaLimpaPos = horaLimpa.Length;

            while ((horaLimpaPos) > 0 && (mascaraPos) > 0)
            {
                // The walk stops as soon as either the digits or the mask run out. mascaraPos then
                // points at the first mask position to emit, and horaLimpaPos at the first digit
                // to use.
                if (mascara[--mascaraPos] == '#')
                    horaLimpaPos--;
            }

            StringBuilder valorFormatado = new StringBuilder();

            for (; mascaraPos < mascara.Length; mascaraPos++)
            {
                valorFormatado.Append((mascara[mascaraPos] == '#') ? horaLimpa[horaLimpaPos++] : mascara[mascaraPos]);
            }

            return valorFormatado.ToString();
        }

        /// <summary>
        /// Overload without a mask.
        /// </summary>
        private string TratarCampo(DataRow row, string nomeCampo, TipoCampo tipo, string formatacao)
        {
            return TratarCampo(row, nomeCampo, tipo, formatacao, null);
        }

        /// <summary>
        /// Overload without a format string, so the value is only entity-decoded.
        /// </summary>
        private string TratarCampo(DataRow row, string nomeCampo, TipoCampo tipo)
        {
            return TratarCampo(row, nomeCampo, tipo, null);
        }

        /// <summary>
        /// Plain-text read: TipoCampo.Texto with no format and no mask, so the value is only
        /// entity-decoded.
        /// </summary>
        private string TratarCampo(DataRow row, string nomeCampo)
        {
            return TratarCampo(row, nomeCampo, TipoCampo.Texto);
        }

        /// <summary>
        /// Encodes the string as a Code 128 set C barcode and returns it as BMP bytes. Set C
        /// encodes digits only, two per symbol. Any failure is rethrown as a plain Exception whose
        /// message carries the original message and stack trace as text.
        /// </summary>
        private byte[] GerarCodigoBarra(string codigo)
        {
            try
            {
                byte[] img = null;

                using (var barcode = new Barcode(codigo, TYPE.CODE128C))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {

                        using (var data = barcode.Encode(TYPE.CODE128C, codigo))
                        {

                            data.Save(ms, ImageFormat.Bmp);
                            img = ms.ToArray();
                        }
                    }

                }

                return img;
            }
            catch (Exception exc)
            {
                throw new Exception(string.Format(
                    "Erro ao gerar o código de barra: {0} - StackTrace: {1}", exc.Message, exc.StackTrace));
            }
        }

        #endregion

        #endregion

        #region | IDisposable |

        /// <summary>
        /// Only suppresses finalization and releases nothing. DacteStream stays open and is left to
        /// the caller.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        #endregion
    }

}
