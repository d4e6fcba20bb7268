/*
 * Copies the rows that belong to one invoice id from a source DataSetDanfe (dsDanfeClone) into a
 * target DataSetDanfe (dsNota), with one method per table. Each method matches rows by comparing a
 * row's string IdNotaFiscal with the int id turned into text. It copies a row by assigning the
 * whole ItemArray to a new row of the same typed table, so both sets must share the column layout.
 * Most tables copy only their first match, while Volumes, Itens and Duplicatas copy every match.
 * IPI and ICMS read the target's Itens, so GerarTabelaItens has to run before them.
 */
namespace MelleVik.Danfe.Utils
{
    using System.Data;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// Holds no state, and every method only appends to dsNota and never removes rows, so calling
    /// one twice for the same id adds the same rows again.
    /// </summary>
    public class DsNotaFiscalUtil
    {
        /// <summary>
        /// Walks the items already in dsNota for this id, not those in the source, and copies the
        /// first source IPI row with the same IdProduto for each one; if dsNota has no items yet,
        /// nothing is copied.
        /// </summary>
        public void GerarTabelaIpi(DataSetDanfe dsNota, DataSetDanfe dsDanfeClone, int idNotaFiscal)
        {
            // The id is turned into text with the current culture here, whereas most other methods
            // use the invariant culture.
            foreach (var dataRowItens in dsNota.Itens.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString()))
            {
                // Matching is by IdProduto alone, and the IPI row's own IdNotaFiscal is not
                // checked; if two items share IdProduto 7, the first IPI row for product 7 is
                // added twice.
                var dataRowIpi = dsDanfeClone.IPI.FirstOrDefault(x => x.IdProduto == dataRowItens.IdProduto);
                // Items with no IPI row in the source are skipped without error.
                if (dataRowIpi != null)
                {
                    var drIpi = dsNota.IPI.NewRow();
                    // ItemArray copies the values by column position into the new row, which only
                    // joins the table on Rows.Add.
                    drIpi.ItemArray = dataRowIpi.ItemArray;
                    dsNota.IPI.Rows.Add(drIpi);
                }
            }
        }

        /// <summary>
        /// Works like GerarTabelaIpi but against the ICMS table, and likewise depends on
        /// dsNota.Itens being filled first.
        /// </summary>
        public void GerarTabelaIcms(DataSetDanfe dsNota, DataSetDanfe dsDanfeClone, int idNotaFiscal)
        {
            foreach (var dataRowItens in dsNota.Itens.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString()))
            {
                // Only the first ICMS row per IdProduto is used, and a repeated product adds that
                // row once per item.
                var dataRowICMS = dsDanfeClone.ICMS.FirstOrDefault(x => x.IdProduto == dataRowItens.IdProduto);
                if (dataRowICMS != null)
                {
                    var drICMS = dsNota.ICMS.NewRow();
                    drICMS.ItemArray = dataRowICMS.ItemArray;
                    dsNota.ICMS.Rows.Add(drICMS);
                }
            }
        }

        /// <summary>
        /// Copies every source volume whose IdNotaFiscal matches, in source order; with no match
        /// the target is left unchanged.
        /// </summary>
        public void GerarTabelaVolumes(DataSetDanfe dsNota, DataSetDanfe dsDanfeClone, int idNotaFiscal)
        {
            var dataRowVolumes =
                    dsDanfeClone.Volumes.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString(CultureInfo.InvariantCulture));
            foreach (var dataRowVolume in dataRowVolumes)
            {
                var drVolumes = dsNota.Volumes.NewRow();
                drVolumes.ItemArray = dataRowVolume.ItemArray;
                dsNota.Volumes.Rows.Add(drVolumes);
            }
        }

        /// <summary>
        /// Copies every matching item row, and must run before GerarTabelaIpi and GerarTabelaIcms,
        /// which look up products from the rows it adds.
        /// </summary>
        public void GerarTabelaItens(DataSetDanfe dsNota, DataSetDanfe dsDanfeClone, int idNotaFiscal)
        {
            var dataRowItens =
                dsDanfeClone.Itens.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString(CultureInfo.InvariantCulture));
            foreach (var dataRowItem in dataRowItens)
            {
                var drItens = dsNota.Itens.NewRow();
                drItens.ItemArray = dataRowItem.ItemArray;
                dsNota.Itens.Rows.Add(drItens);
            }
        }

        /// <summary>
        /// Copies at most one row, the first matching export row; further matches for the same id
        /// are ignored.
        /// </summary>
        public void GerarTabelaExportacao(DataSetDanfe dsNota, DataSetDanfe dsDanfeClone, int idNotaFiscal)
        {
            // The row is created before the lookup, and when nothing matches it is never added and
            // simply dropped, leaving the table untouched.
            var drExportacao = dsNota.Exportacao.NewRow();
            var dataRowImpostoExportacao =
                dsDanfeClone.Exportacao.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString(CultureInfo.InvariantCulture));
            // Where is lazy, so Any and then First each scan the source table.
            if (dataRowImpostoExportacao.Any())
            {
                drExportacao.ItemArray = dataRowImpostoExportacao.First().ItemArray;
                dsNota.Exportacao.Rows.Add(drExportacao);
            }
        }

        /// <summary>
        /// Uses the same first-match, single-row pattern as GerarTabelaExportacao, here for
        /// InformacaoAdicional.
        /// </summary>
        public void GerarTabelaInformacaoAdicional(DataSetDanfe dsNota, DataSetDanfe dsDanfeClone, int idNotaFiscal)
        {
            var drInformacaoAdicional = dsNota.InformacaoAdicional.NewRow();
            var dataRowInformacaoAdicional =
                dsDanfeClone.InformacaoAdicional.Where(
                    x => x.IdNotaFiscal == idNotaFiscal.ToString(CultureInfo.InvariantCulture));

            if (dataRowInformacaoAdicional.Any())
            {
                drInformacaoAdicional.ItemArray = dataRowInformacaoAdicional.First().ItemArray;
                dsNota.InformacaoAdicional.Rows.Add(drInformacaoAdicional);
            }
        }

        /// <summary>
        /// Copies only the first matching Observacoes row, and adds nothing when the id has none.
        /// </summary>
        public void GerarTabelaObservacoes(DataSetDanfe dsNota, DataSetDanfe dsDanfeClone, int idNotaFiscal)
        {
            var drObservacoes = dsNota.Observacoes.NewRow();
            var dataRowObservacoes =
                dsDanfeClone.Observacoes.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString(CultureInfo.InvariantCulture));
            if (dataRowObservacoes.Any())
            {
                drObservacoes.ItemArray = dataRowObservacoes.First().ItemArray;
                dsNota.Observacoes.Rows.Add(drObservacoes);
            }
        }

        /// <summary>
        /// Copies every matching Duplicatas row, unlike GerarTabelaFatura, which keeps only the
        /// first Fatura match.
        /// </summary>
        public void GerarTabelaDuplicatas(DataSetDanfe dsNota, DataSetDanfe dsDanfeClone, int idNotaFiscal)
        {
            var dataRowDuplicatas =
                dsDanfeClone.Duplicatas.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString(CultureInfo.InvariantCulture));
            foreach (var dataRowDuplicata in dataRowDuplicatas)
            {
                var drDuplicatas = dsNota.Duplicatas.NewRow();
                drDuplicatas.ItemArray = dataRowDuplicata.ItemArray;
                dsNota.Duplicatas.Rows.Add(drDuplicatas);
            }
        }

        /// <summary>
        /// Copies the first matching Fatura row; any others for the same id are not carried over.
        /// </summary>
        public void GerarTabelaFatura(DataSetDanfe dsNota, DataSetDanfe dsDanfeClone, int idNotaFiscal)
        {
            var drFatura = dsNota.Fatura.NewRow();
            var dataRowFatura =
                dsDanfeClone.Fatura.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString(CultureInfo.InvariantCulture));
            if (dataRowFatura.Any())
            {
                drFatura.ItemArray = dataRowFatura.First().ItemArray;
                dsNota.Fatura.Rows.Add(drFatura);
            }
        }

        /// <summary>
        /// Copies the first matching Transportadora row only.
        /// </summary>
        public void GerarTabelaTransportadora(DataSetDanfe dsNota, DataSetDanfe dsDanfeClone, int idNotaFiscal)
        {
            var drTransportadora = dsNota.Transportadora.NewRow();
            var dataRowTransportadora =
                dsDanfeClone.Transportadora.Where(
                    x => x.IdNotaFiscal == idNotaFiscal.ToString(CultureInfo.InvariantCulture));
            if (dataRowTransportadora.Any())
            {
                drTransportadora.ItemArray = dataRowTransportadora.First().ItemArray;
                dsNota.Transportadora.Rows.Add(drTransportadora);
            }
        }

        /// <summary>
        /// Copies the first matching TotalRetencoes row; with no match, the target table gets no
        /// row at all rather than an empty one.
        /// </summary>
        public void GerarTabelaTotalRetencoes(DataSetDanfe dsNota, DataSetDanfe dsDanfeClone, int idNotaFiscal)
        {
            var drTotalRetencoes = dsNota.TotalRetencoes.NewRow();
            var dataRowTotalRetencoes =
                dsDanfeClone.TotalRetencoes.Where(
                    x => x.IdNotaFiscal == idNotaFiscal.ToString(CultureInfo.InvariantCulture));
            if (dataRowTotalRetencoes.Any())
            {
                drTotalRetencoes.ItemArray = dataRowTotalRetencoes.First().ItemArray;
                dsNota.TotalRetencoes.Rows.Add(drTotalRetencoes);
            }
        }

        /// <summary>
        /// Copies the first matching TotalISSQN row only.
        /// </summary>
        public void GerarTabelaTotalIssqn(DataSetDanfe dsNota, DataSetDanfe dsDanfeClone, int idNotaFiscal)
        {
            var drTotalIssqn = dsNota.TotalISSQN.NewRow();
            var dataRowTotalIssqn =
                dsDanfeClone.TotalISSQN.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString(CultureInfo.InvariantCulture));
            if (dataRowTotalIssqn.Any())
            {
                drTotalIssqn.ItemArray = dataRowTotalIssqn.First().ItemArray;
                dsNota.TotalISSQN.Rows.Add(drTotalIssqn);
            }
        }

        /// <summary>
        /// Copies the first matching TotalICMS row, which is separate from the per-product ICMS
        /// rows copied by GerarTabelaIcms.
        /// </summary>
        public void GerarTabelaTotalIcms(DataSetDanfe dsNota, DataSetDanfe dsDanfeClone, int idNotaFiscal)
        {
            var drTotalIcms = dsNota.TotalICMS.NewRow();
            var dataRowTotalIcms =
                dsDanfeClone.TotalICMS.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString(CultureInfo.InvariantCulture));
            if (dataRowTotalIcms.Any())
            {
                drTotalIcms.ItemArray = dataRowTotalIcms.First().ItemArray;
                dsNota.TotalICMS.Rows.Add(drTotalIcms);
            }
        }

        /// <summary>
        /// Copies the first matching LocalRetirada row only.
        /// </summary>
        public void GerarTabelaLocalRetirada(DataSetDanfe dsNota, DataSetDanfe dsDanfeClone, int idNotaFiscal)
        {
            var drLocalRetirada = dsNota.LocalRetirada.NewRow();
            var dataRowLocalRetirada =
                dsDanfeClone.LocalRetirada.Where(
                    x => x.IdNotaFiscal == idNotaFiscal.ToString(CultureInfo.InvariantCulture));
            if (dataRowLocalRetirada.Any())
            {
                drLocalRetirada.ItemArray = dataRowLocalRetirada.First().ItemArray;
                dsNota.LocalRetirada.Rows.Add(drLocalRetirada);
            }
        }

        /// <summary>
        /// Copies the first matching LocalEntrega row only.
        /// </summary>
        public void GerarTabelaLocalEntrega(DataSetDanfe dsNota, DataSetDanfe dsDanfeClone, int idNotaFiscal)
        {
            var drLocalEntrega = dsNota.LocalEntrega.NewRow();
            var dataRowLocalEntrega =
                dsDanfeClone.LocalEntrega.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString(CultureInfo.InvariantCulture));
            if (dataRowLocalEntrega.Any())
            {
                drLocalEntrega.ItemArray = dataRowLocalEntrega.First().ItemArray;
                dsNota.LocalEntrega.Rows.Add(drLocalEntrega);
            }
        }

        /// <summary>
        /// Copies the first matching Destinatario row only.
        /// </summary>
        public void GerarTabelaDestinatario(DataSetDanfe dsNota, DataSetDanfe dsDanfeClone, int idNotaFiscal)
        {
            var drDestinatario = dsNota.Destinatario.NewRow();
            var dataRowDestinatario =
                dsDanfeClone.Destinatario.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString(CultureInfo.InvariantCulture));
            if (dataRowDestinatario.Any())
            {
                drDestinatario.ItemArray = dataRowDestinatario.First().ItemArray;
                dsNota.Destinatario.Rows.Add(drDestinatario);
            }
        }

        /// <summary>
        /// Copies the first matching Emitente row only.
        /// </summary>
        public void GerarTabelaEmitente(DataSetDanfe dsNota, DataSetDanfe dsDanfeClone, int idNotaFiscal)
        {
            var drEmitente = dsNota.Emitente.NewRow();
            var dataRowEmitente =
                dsDanfeClone.Emitente.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString(CultureInfo.InvariantCulture));
            if (dataRowEmitente.Any())
            {
                drEmitente.ItemArray = dataRowEmitente.First().ItemArray;
                dsNota.Emitente.Rows.Add(drEmitente);
            }
        }

        /// <summary>
        /// Copies the first matching IdentificacaoNF row only.
        /// </summary>
        public void GerarTabelaIdentificacaoNf(DataSetDanfe dsNota, DataSetDanfe dsDanfeClone, int idNotaFiscal)
        {
            var drIdentificacaoNf = dsNota.IdentificacaoNF.NewRow();
            var dataRowIdentificacaoNf =
                dsDanfeClone.IdentificacaoNF.Where(
                    x => x.IdNotaFiscal == idNotaFiscal.ToString(CultureInfo.InvariantCulture));
            if (dataRowIdentificacaoNf.Any())
            {
                drIdentificacaoNf.ItemArray = dataRowIdentificacaoNf.First().ItemArray;
                dsNota.IdentificacaoNF.Rows.Add(drIdentificacaoNf);
            }
        }

        /// <summary>
        /// Copies the first matching NotaFiscal row; like every single-row method here, it adds
        /// nothing when the source has no row for the id.
        /// </summary>
        public void GerarTabelaNotaFiscal(DataSetDanfe dsNota, DataSetDanfe dsDanfeClone, int idNotaFiscal)
        {
            var drNotaFiscal = dsNota.NotaFiscal.NewRow();
            var dataRowNotaFiscal =
                dsDanfeClone.NotaFiscal.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString(CultureInfo.InvariantCulture));
            if (dataRowNotaFiscal.Any())
            {
                drNotaFiscal.ItemArray = dataRowNotaFiscal.First().ItemArray;
                dsNota.NotaFiscal.Rows.Add(drNotaFiscal);
            }
        }
    }
}
