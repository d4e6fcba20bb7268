// Stand-in for the Crystal Reports engine's ReportDocument: keeps the layout path, DataSet and parameters, and writes a plain PDF of the rows.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using CrystalDecisions.Shared;
using StandIn.Relatorios;

namespace CrystalDecisions.CrystalReports.Engine
{
    public class ReportDocument : IDisposable
    {
        private string layout;
        private DataSet dados;
        private readonly Dictionary<string, object> parametros = new Dictionary<string, object>();

        public ReportDocument()
        {
            layout = GetType().Name;
            PrintOptions = new PrintOptions();
        }

        public PrintOptions PrintOptions { get; private set; }

        public virtual void Load(string filename)
        {
            if (!File.Exists(filename))
                throw new FileNotFoundException("Load report failed.", filename);
            // Only the name is kept; Crystal Reports would load the report definition itself.
            layout = Path.GetFileName(filename);
        }

        public void SetDataSource(DataSet dataSet)
        {
            dados = dataSet;
        }

        public void SetParameterValue(string name, object val)
        {
            parametros[name] = val;
        }

        /// <summary>
        /// formatType is ignored: the result is always PDF.
        /// </summary>
        public Stream ExportToStream(ExportFormatType formatType)
        {
            var stream = new MemoryStream();
            PdfDoDataSet.Escrever(stream, layout, dados, parametros);
            stream.Position = 0;
            return stream;
        }

        public void Export(ExportOptions options)
        {
            // Format and destination type are ignored; a PDF file is always written.
            var destino = (DiskFileDestinationOptions)options.ExportDestinationOptions;
            using (var arquivo = File.Create(destino.DiskFileName))
                PdfDoDataSet.Escrever(arquivo, layout, dados, parametros);
        }

        /// <summary>No printer is driven: the stand-in only renders to PDF.</summary>
        public void PrintToPrinter(int nCopies, bool collated, int startPageN, int endPageN)
        {
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }

    public class PrintOptions
    {
        public string PrinterName { get; set; }
    }
}
