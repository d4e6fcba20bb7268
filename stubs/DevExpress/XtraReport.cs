// Stand-in for DevExpress XtraReport: reads the layout's name, keeps the DataSource and writes a plain PDF of its rows.
using System;
using System.Data;
using System.IO;
using System.Xml.Linq;
using StandIn.Relatorios;

namespace DevExpress.XtraReports.UI
{
    public class XtraReport : IDisposable
    {
        private string layout;

        public object DataSource { get; set; }
        public bool ShowPrintStatusDialog { get; set; }
        public bool ShowPrintMarginsWarning { get; set; }

        /// <summary>The layout is an XML document whose root carries the report's Name.</summary>
        public void LoadLayout(Stream stream)
        {
            layout = (string)XDocument.Load(stream).Root.Attribute("Name");
        }

        public void CreateDocument()
        {
        }

        public void ExportToPdf(Stream stream)
        {
            PdfDoDataSet.Escrever(stream, layout, DataSource as DataSet, null);
        }

        public void Dispose()
        {
        }
    }
}
