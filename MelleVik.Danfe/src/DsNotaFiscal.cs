/*
 * Copies the rows of one invoice, selected by idNotaFiscal, from the source set dsDanfeClone into
 * the target set dsNota, with one static method per table. Every match compares the string column
 * IdNotaFiscal with idNotaFiscal.ToString(), so id 42 only matches rows holding exactly "42". A
 * value such as "042" or " 42" does not match. Header-like tables copy only the first matching
 * row, while Itens, Volumes and Duplicatas copy every match. GerarTabelaIpi and GerarTabelaIcms
 * read dsNota.Itens rather than the source, so GerarTabelaItens must run first or they add
 * nothing.
 */
using System;
using System.Linq;
using MelleVik.Danfe.Utils;

namespace MelleVik.Danfe
{
    public class DsNotaFiscal
    {
        /// <summary>
        /// Walks the items already copied into dsNota for this invoice and brings over one IPI row
        /// per item, matched by IdProduto. The IPI lookup does not filter by IdNotaFiscal, so the
        /// first source row with that product id is taken whichever invoice it came from. Two items
        /// with the same product each add a copy of that row.
        /// </summary>
        public static void GerarTabelaIpi(DataSetDanfe dsNota, DataSetDanfe dsDanfeClone, int idNotaFiscal)
        {
            foreach (var dataRowItens in dsNota.Itens.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString()))
            {
                // FirstOrDefault gives null when the product has no IPI row, and the item is then
                // skipped.
                DataSetDanfe.IPIRow dataRowIpi = dsDanfeClone.IPI.Where(x => x.IdProduto == dataRowItens.IdProduto).FirstOrDefault();

                if (dataRowIpi != null)
                {
                    var rowIpi = dsNota.IPI.NewRow();
                    // ItemArray copies values by column position. This works because both sets are
                    // DataSetDanfe and share the same IPI column layout. Rows.Add can still throw
                    // if the target table's constraints reject the values.
                    rowIpi.ItemArray = dataRowIpi.ItemArray;
                    dsNota.IPI.Rows.Add(rowIpi);
                }
            }
        }
        /// <summary>
        /// Same flow as GerarTabelaIpi, but for ICMS. It depends on dsNota.Itens being filled
        /// first, and the product lookup ignores the invoice id.
        /// </summary>
        public static void GerarTabelaIcms(DataSetDanfe dsNota, DataSetDanfe dsDanfeClone, int idNotaFiscal)
        {
            foreach (var dataRowItens in dsNota.Itens.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString()))
            {
                DataSetDanfe.ICMSRow dataRowIcms = dsDanfeClone.ICMS.Where(x => x.IdProduto == dataRowItens.IdProduto).FirstOrDefault();

                if (dataRowIcms != null)
                {
                    var rowIcms = dsNota.ICMS.NewRow();
                    rowIcms.ItemArray = dataRowIcms.ItemArray;
                    dsNota.ICMS.Rows.Add(rowIcms);
                }
            }
        }
        /// <summary>
        /// Copies every Volumes row of the invoice, in source order. If there is no match, nothing
        /// is added.
        /// </summary>
        public static void GerarTabelaVolumes(DataSetDanfe dsNota, DataSetDanfe dsDanfeClone, int idNotaFiscal)
        {
            var dataRowsVolumes = dsDanfeClone.Volumes.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString());

            foreach (var dataRowVolumes in dataRowsVolumes)
            {
                var rowVolumes = dsNota.Volumes.NewRow();
                rowVolumes.ItemArray = dataRowVolumes.ItemArray;
                dsNota.Volumes.Rows.Add(rowVolumes);
            }
        }
        /// <summary>
        /// Fills dsNota.Itens for the invoice. GerarTabelaIpi and GerarTabelaIcms then iterate
        /// these rows, so this call has to come before them.
        /// </summary>
        public static void GerarTabelaItens(DataSetDanfe dsNota, DataSetDanfe dsDanfeClone, int idNotaFiscal)
        {
            var dataRowsItens = dsDanfeClone.Itens.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString());

            foreach (var dataRowItens in dataRowsItens)
            {
                var rowItens = dsNota.Itens.NewRow();
                rowItens.ItemArray = dataRowItens.ItemArray;
                dsNota.Itens.Rows.Add(rowItens);
            }
        }
        /// <summary>
        /// Single-row pattern reused by the methods below. A detached row is created first, and it
        /// is only added when at least one source row matches. When there are several matches, only
        /// the first is copied and the rest are ignored.
        /// </summary>
        public static void GerarTabelaExportacao(DataSetDanfe dsNota, DataSetDanfe dsDanfeClone, int idNotaFiscal)
        {
            var dataRowExportacao = dsNota.Exportacao.NewRow();
            var dataRowsExportacao = dsDanfeClone.Exportacao.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString());

            // Count() runs the whole filter, and First() runs it again from the start. Both give
            // the same rows because the source is not changed in between.
            if (dataRowsExportacao.Count() > 0)
            {
                dataRowExportacao.ItemArray = dataRowsExportacao.First().ItemArray;
                dsNota.Exportacao.Rows.Add(dataRowExportacao);
            }
        }
        /// <summary>
        /// Copies at most one InformacaoAdicional row for the invoice, using the single-row
        /// pattern.
        /// </summary>
        public static void GerarTabelaInformacaoAdicional(DataSetDanfe dsNota, DataSetDanfe dsDanfeClone, int idNotaFiscal)
        {
            var dataRowInformacaoAdicional = dsNota.InformacaoAdicional.NewRow();
            var dataRowsInformacaoAdicional = dsDanfeClone.InformacaoAdicional.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString());

            if (dataRowsInformacaoAdicional.Count() > 0)
            {
                dataRowInformacaoAdicional.ItemArray = dataRowsInformacaoAdicional.First().ItemArray;
                dsNota.InformacaoAdicional.Rows.Add(dataRowInformacaoAdicional);
            }
        }
        /// <summary>
        /// Copies at most one Observacoes row. Any further matching observation rows in the source
        /// are dropped.
        /// </summary>
        public static void GerarTabelaObservacoes(DataSetDanfe dsNota, DataSetDanfe dsDanfeClone, int idNotaFiscal)
        {
            var dataRowObservacoes = dsNota.Observacoes.NewRow();
            var dataRowsObservacoes = dsDanfeClone.Observacoes.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString());

            if (dataRowsObservacoes.Count() > 0)
            {
                dataRowObservacoes.ItemArray = dataRowsObservacoes.First().ItemArray;
                dsNota.Observacoes.Rows.Add(dataRowObservacoes);
            }
        }
        /// <summary>
        /// Unlike Fatura, every matching Duplicatas row is copied, so an invoice with three
        /// installments adds three rows.
        /// </summary>
        public static void GerarTabelaDuplicatas(DataSetDanfe dsNota, DataSetDanfe dsDanfeClone, int idNotaFiscal)
        {
            var dataRowsDuplicatas = dsDanfeClone.Duplicatas.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString());

            foreach (var dataRowDuplicatas in dataRowsDuplicatas)
            {
                var rowDuplicatas = dsNota.Duplicatas.NewRow();
                rowDuplicatas.ItemArray = dataRowDuplicatas.ItemArray;
                dsNota.Duplicatas.Rows.Add(rowDuplicatas);
            }
        }
        /// <summary>
        /// Copies the first matching Fatura row only. The query variable name mentions Duplicata,
        /// but it reads the Fatura table.
        /// </summary>
        public static void GerarTabelaFatura(DataSetDanfe dsNota, DataSetDanfe dsDanfeClone, int idNotaFiscal)
        {
            var dataRowFatura = dsNota.Fatura.NewRow();
            var dataRowFaturaDuplicata = dsDanfeClone.Fatura.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString());

            if (dataRowFaturaDuplicata.Count() > 0)
            {
                dataRowFatura.ItemArray = dataRowFaturaDuplicata.First().ItemArray;
                dsNota.Fatura.Rows.Add(dataRowFatura);
            }
        }
        /// <summary>
        /// Copies at most one Transportadora row for the invoice.
        /// </summary>
        public static void GerarTabelaTransportadora(DataSetDanfe dsNota, DataSetDanfe dsDanfeClone, int idNotaFiscal)
        {
            var dataRowTransportadora = dsNota.Transportadora.NewRow();
            var dataRowsTransportadora = dsDanfeClone.Transportadora.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString());

            if (dataRowsTransportadora.Count() > 0)
            {
                dataRowTransportadora.ItemArray = dataRowsTransportadora.First().ItemArray;
                dsNota.Transportadora.Rows.Add(dataRowTransportadora);
            }
        }
        /// <summary>
        /// Copies at most one TotalRetencoes row for the invoice.
        /// </summary>
        public static void GerarTabelaTotalRetencoes(DataSetDanfe dsNota, DataSetDanfe dsDanfeClone, int idNotaFiscal)
        {
            var dataRowTotalRetencoes = dsNota.TotalRetencoes.NewRow();
            var dataRowsTotalRetencoes = dsDanfeClone.TotalRetencoes.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString());

            if (dataRowsTotalRetencoes.Count() > 0)
            {
                dataRowTotalRetencoes.ItemArray = dataRowsTotalRetencoes.First().ItemArray;
                dsNota.TotalRetencoes.Rows.Add(dataRowTotalRetencoes);
            }
        }
        /// <summary>
        /// Copies at most one TotalISSQN row for the invoice.
        /// </summary>
        public static void GerarTabelaTotalIssqn(DataSetDanfe dsNota, DataSetDanfe dsDanfeClone, int idNotaFiscal)
        {
            var dataRowTotalIssqn = dsNota.TotalISSQN.NewRow();
            var dataRowsTotalIssqn = dsDanfeClone.TotalISSQN.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString());

            if (dataRowsTotalIssqn.Count() > 0)
            {
                dataRowTotalIssqn.ItemArray = dataRowsTotalIssqn.First().ItemArray;
                dsNota.TotalISSQN.Rows.Add(dataRowTotalIssqn);
            }
        }
        /// <summary>
        /// Copies at most one TotalICMS row, which is separate from the per-product ICMS rows
        /// copied by GerarTabelaIcms.
        /// </summary>
        public static void GerarTabelaTotalIcms(DataSetDanfe dsNota, DataSetDanfe dsDanfeClone, int idNotaFiscal)
        {
            var dataRowTotalIcms = dsNota.TotalICMS.NewRow();
            var dataRowsTotalIcms = dsDanfeClone.TotalICMS.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString());

            if (dataRowsTotalIcms.Count() > 0)
            {
                dataRowTotalIcms.ItemArray = dataRowsTotalIcms.First().ItemArray;
                dsNota.TotalICMS.Rows.Add(dataRowTotalIcms);
            }
        }
        /// <summary>
        /// Copies at most one LocalRetirada row. Because an empty match adds nothing, later readers
        /// must handle the table having no row.
        /// </summary>
        public static void GerarTabelaLocalRetirada(DataSetDanfe dsNota, DataSetDanfe dsDanfeClone, int idNotaFiscal)
        {
            var dataRowLocalRetirada = dsNota.LocalRetirada.NewRow();
            var dataRowsLocalRetirada = dsDanfeClone.LocalRetirada.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString());

            if (dataRowsLocalRetirada.Count() > 0)
            {
                dataRowLocalRetirada.ItemArray = dataRowsLocalRetirada.First().ItemArray;
                dsNota.LocalRetirada.Rows.Add(dataRowLocalRetirada);
            }
        }
        /// <summary>
        /// Copies at most one LocalEntrega row. It has the same empty-table case as LocalRetirada.
        /// </summary>
        public static void GerarTabelaLocalEntrega(DataSetDanfe dsNota, DataSetDanfe dsDanfeClone, int idNotaFiscal)
        {
            var dataRowLocalEntrega = dsNota.LocalEntrega.NewRow();
            var dataRowsLocalEntrega = dsDanfeClone.LocalEntrega.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString());

            if (dataRowsLocalEntrega.Count() > 0)
            {
                dataRowLocalEntrega.ItemArray = dataRowsLocalEntrega.First().ItemArray;
                dsNota.LocalEntrega.Rows.Add(dataRowLocalEntrega);
            }
        }
        /// <summary>
        /// Copies at most one Destinatario row for the invoice.
        /// </summary>
        public static void GerarTabelaDestinatario(DataSetDanfe dsNota, DataSetDanfe dsDanfeClone, int idNotaFiscal)
        {
            var dataRowDestinatario = dsNota.Destinatario.NewRow();
            var dataRowsDestinatario = dsDanfeClone.Destinatario.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString());

            if (dataRowsDestinatario.Count() > 0)
            {
                dataRowDestinatario.ItemArray = dataRowsDestinatario.First().ItemArray;
                dsNota.Destinatario.Rows.Add(dataRowDestinatario);
            }
        }
        /// <summary>
        /// Copies at most one Emitente row for the invoice.
        /// </summary>
        public static void GerarTabelaEmitente(DataSetDanfe dsNota, DataSetDanfe dsDanfeClone, int idNotaFiscal)
        {
            var dataRowEmitente = dsNota.Emitente.NewRow();
            var dataRowsEmitente = dsDanfeClone.Emitente.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString());

            if (dataRowsEmitente.Count() > 0)
            {
                dataRowEmitente.ItemArray = dataRowsEmitente.First().ItemArray;
                dsNota.Emitente.Rows.Add(dataRowEmitente);
            }
        }
        /// <summary>
        /// Copies at most one IdentificacaoNF row for the invoice.
        /// </summary>
        public static void GerarTabelaIdentificacaoNf(DataSetDanfe dsNota, DataSetDanfe dsDanfeClone, int idNotaFiscal)
        {
            var dataRowIdentificacaoNf = dsNota.IdentificacaoNF.NewRow();
            var dataRowsIdentificacaoNf = dsDanfeClone.IdentificacaoNF.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString());

            if (dataRowsIdentificacaoNf.Count() > 0)
            {
                dataRowIdentificacaoNf.ItemArray = dataRowsIdentificacaoNf.First().ItemArray;
                dsNota.IdentificacaoNF.Rows.Add(dataRowIdentificacaoNf);
            }
        }
        /// <summary>
        /// Copies at most one NotaFiscal row. Calling any of these methods twice with the same id
        /// adds the rows again, because none of them clears or checks the target table first.
        /// </summary>
        public static void GerarTabelaNotaFiscal(DataSetDanfe dsNota, DataSetDanfe dsDanfeClone, int idNotaFiscal)
        {
            var dataRowNotaFiscal = dsNota.NotaFiscal.NewRow();
            var dataRowsNotaFiscal = dsDanfeClone.NotaFiscal.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString());

            if (dataRowsNotaFiscal.Count() > 0)
            {
                dataRowNotaFiscal.ItemArray = dataRowsNotaFiscal.First().ItemArray;
                dsNota.NotaFiscal.Rows.Add(dataRowNotaFiscal);
            }
        }
    }
}
