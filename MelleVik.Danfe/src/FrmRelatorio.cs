/*
 * Loads each given XML file, turns it back into text and passes the batch to ProcessarDanfe on a
 * ProcessadorRelatorio, which builds the data set behind the report. If that leaves no notes to
 * print, the form closes and false is returned. Otherwise a report is chosen in order of
 * precedence: the configured layout file, then the built-in grouped report, then the built-in main
 * report. The data set is bound to it, it can be printed straight to the configured printer, and
 * it is shown in the viewer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;
using MelleVik.Danfe.Utils;
using MelleVik.Danfe.Utils.Relatorio;
using System.Xml.Linq;

namespace MelleVik.Danfe
{
    public class FrmRelatorio : Form, IDisposable
    {
        #region Controles

        /// <summary>
        /// Docked to fill the form; it displays whichever ReportDocument ProcessarDanfe builds.
        /// </summary>
        private CrystalDecisions.Windows.Forms.CrystalReportViewer crViewerDanfe;

        #endregion

        public FrmRelatorio(Configuracoes configuracao)
        {
            InitializeComponent();
            Configuracao = configuracao;
        }

        /// <summary>
        /// Set only by the branch of ProcessarDanfe that builds a report; it stays null on the
        /// early-return paths.
        /// </summary>
        private ReportDocument ReportDocumento { get; set; }
        private Configuracoes Configuracao { get; set; }

        public bool ProcessarDanfe(List<string> arquivosDanfe)
        {
            var processadorRelatorio = new ProcessadorRelatorio(Configuracao, false);
            // O monitor imprime as notas do próprio emitente.
            processadorRelatorio.SetarCnpjImpressao(String.Empty, String.Empty);
            var conteudoDanfe = new List<string>();
            foreach (var arquivo in arquivosDanfe)
            {
                // XDocument.Load throws on a missing or malformed file, so one bad path stops the
                // whole batch before any report is built.
                XDocument arquivoDanfe = XDocument.Load(arquivo);
                conteudoDanfe.Add(arquivoDanfe.ToString(SaveOptions.None));
            }
            processadorRelatorio.ProcessarDanfe(conteudoDanfe);

            // The form is closed here because there is nothing to display, and false tells the
            // caller that no report was produced.
            if (!processadorRelatorio.ExisteNotasImpressao())
            {
                Close();
                return false;
            }

            // With both flags set, no report is created at all: the viewer is disposed and true is
            // returned.
            if (Configuracao.HabilitarExportacao && Configuracao.GerarPdfSemImpressao)
            {
                crViewerDanfe.Dispose();
                return true;
            }

            // A custom layout wins over the grouping option; an empty or missing path falls
            // through to the built-in reports.
            if (!String.IsNullOrEmpty(Configuracao.LayoutDanfe) && File.Exists(Configuracao.LayoutDanfe))
            {
                ReportDocumento = new ReportDocument();
                ReportDocumento.Load(Configuracao.LayoutDanfe);
                ReportDocumento.SetDataSource(processadorRelatorio.GetDataSet());
                // Any exception from setting the parameter, such as a layout without
                // "opcaoAgrupar", is ignored so the report is still printed and shown.
                try
                {
                    ReportDocumento.SetParameterValue("opcaoAgrupar", Configuracao.OpcaoAgruparItens);
                }
                catch (Exception)
                {
                }
                if (Configuracao.ImprimirDiretamente)
                {
                    ReportDocumento.PrintOptions.PrinterName = Configuracao.ImpressoraPadrao;
                    // Each call prints one copy, so NumeroDeCopias = 3 sends three jobs; zero or
                    // less prints nothing but the report is still shown in the viewer.
                    for (int i = 0; i < Configuracao.NumeroDeCopias; i++)
                    {
                        ReportDocumento.PrintToPrinter(1, false, 1, 0);
                    }
                }
                crViewerDanfe.ReportSource = ReportDocumento;
                return true;
            }

            if (Configuracao.OpcaoAgruparItens)
            {
                // Unlike the custom layout, here the parameter is set outside a try, so a failure
                // propagates to the caller.
                ReportDocumento = new crAgrupado();
                ReportDocumento.SetDataSource(processadorRelatorio.GetDataSet());
                ReportDocumento.SetParameterValue("opcaoAgrupar", Configuracao.OpcaoAgruparItens);
                if (Configuracao.ImprimirDiretamente)
                {
                    ReportDocumento.PrintOptions.PrinterName = Configuracao.ImpressoraPadrao;
                    for (int i = 0; i < Configuracao.NumeroDeCopias; i++)
                    {
                        ReportDocumento.PrintToPrinter(1, false, 1, 0);
                    }
                }
                crViewerDanfe.ReportSource = ReportDocumento;
                return true;
            }

            try
            {
                // This is the default when there is no usable custom layout and grouping is off.
                ReportDocumento = new crPrincipal();
                ReportDocumento.SetDataSource(processadorRelatorio.GetDataSet());
                if (Configuracao.ImprimirDiretamente)
                {
                    ReportDocumento.PrintOptions.PrinterName = Configuracao.ImpressoraPadrao;
                    for (int i = 0; i < Configuracao.NumeroDeCopias; i++)
                    {
                        ReportDocumento.PrintToPrinter(1, false, 1, 0);
                    }
                }
                crViewerDanfe.ReportSource = ReportDocumento;
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.crViewerDanfe = new CrystalDecisions.Windows.Forms.CrystalReportViewer();
            this.SuspendLayout();
            // 
            // crViewerDanfe
            // 
            this.crViewerDanfe.ActiveViewIndex = -1;
            this.crViewerDanfe.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.crViewerDanfe.Cursor = System.Windows.Forms.Cursors.Default;
            this.crViewerDanfe.Dock = System.Windows.Forms.DockStyle.Fill;
            this.crViewerDanfe.EnableDrillDown = false;
            this.crViewerDanfe.Location = new System.Drawing.Point(0, 0);
            this.crViewerDanfe.Name = "crViewerDanfe";
            this.crViewerDanfe.SelectionFormula = "";
            this.crViewerDanfe.ShowGroupTreeButton = false;
            this.crViewerDanfe.ShowRefreshButton = false;
            this.crViewerDanfe.Size = new System.Drawing.Size(522, 361);
            this.crViewerDanfe.TabIndex = 0;
            this.crViewerDanfe.ToolPanelView = CrystalDecisions.Windows.Forms.ToolPanelViewType.None;
            this.crViewerDanfe.ViewTimeSelectionFormula = "";
            // 
            // FrmRelatorio
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(522, 361);
            this.Controls.Add(this.crViewerDanfe);
            this.Name = "FrmRelatorio";
            this.Text = "Impressão de Danfe";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.ResumeLayout(false);

        }

        #endregion
    }
}
