/*
 * Copies the rows that belong to one invoice id from a source DsDanfeNFSe (dsNotaClone) into a
 * target DsDanfeNFSe (dsNota), with one public static method per table. Each method filters the
 * source table by comparing its string IdNotaFiscal with the int id formatted in the invariant
 * culture, so an id of 42 matches only "42". Most tables copy just the first matching row, while
 * Valores, Servico and Itens copy every match. Values move by column position through ItemArray,
 * which relies on both tables sharing the same typed dataset layout. The methods share no state
 * and none calls another, so callers choose which tables to fill and in what order.
 */
using System.Globalization;
using System.Linq;

namespace MelleVik.Danfe.Utils
{
    #region NFSe Table Generation Methods

    /// <summary>
    /// Holds only static methods, so it keeps no per-invoice state between calls.
    /// </summary>
    public class DsNotaFiscalServico
    {
        #region Métodos de Geração de Tabelas

        public static void GerarTabelaNotaFiscal(DsDanfeNFSe dsNota, DsDanfeNFSe dsNotaClone, int idNotaFiscal)
        {
            // The row is created before the lookup. When no source row matches, it stays detached
            // and is dropped, and dsNota.NotaFiscal is left unchanged.
            DsDanfeNFSe.NotaFiscalRow rowNotaFiscal = dsNota.NotaFiscal.NewNotaFiscalRow();
            // The query is deferred, so Any and First below each enumerate the source table again.
            // Invariant formatting keeps the key text free of the thread culture.
            var notaFiscal = dsNotaClone.NotaFiscal.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString(CultureInfo.InvariantCulture));
            if (notaFiscal.Any())
            {
                // Only the first match is copied, and later rows with the same id are ignored.
                // ItemArray fills the detached row column by column before Add attaches it to the
                // target table.
                rowNotaFiscal.ItemArray = notaFiscal.First().ItemArray;
                dsNota.NotaFiscal.Rows.Add(rowNotaFiscal);
            }
        }

        public static void GerarTabelaIdentificacaoNF(DsDanfeNFSe dsNota, DsDanfeNFSe dsNotaClone, int idNotaFiscal)
        {
            // Uses the same single-row pattern as GerarTabelaNotaFiscal, so at most one
            // IdentificacaoNF row is added per call.
            DsDanfeNFSe.IdentificacaoNFRow rowIdentificacaoNF = dsNota.IdentificacaoNF.NewIdentificacaoNFRow();
            var identificacaoNF = dsNotaClone.IdentificacaoNF.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString(CultureInfo.InvariantCulture));
            if (identificacaoNF.Any())
            {
                rowIdentificacaoNF.ItemArray = identificacaoNF.First().ItemArray;
                dsNota.IdentificacaoNF.Rows.Add(rowIdentificacaoNF);
            }
        }

        public static void GerarTabelaPrestador(DsDanfeNFSe dsNota, DsDanfeNFSe dsNotaClone, int idNotaFiscal)
        {
            // If the source has no Prestador row for this id, the target gets no provider row.
            DsDanfeNFSe.PrestadorRow rowPrestador = dsNota.Prestador.NewPrestadorRow();
            var prestador = dsNotaClone.Prestador.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString(CultureInfo.InvariantCulture));
            if (prestador.Any())
            {
                rowPrestador.ItemArray = prestador.First().ItemArray;
                dsNota.Prestador.Rows.Add(rowPrestador);
            }
        }

        public static void GerarTabelaTomador(DsDanfeNFSe dsNota, DsDanfeNFSe dsNotaClone, int idNotaFiscal)
        {
            // Copies at most one Tomador row, and the first match in source order wins.
            DsDanfeNFSe.TomadorRow rowTomador = dsNota.Tomador.NewTomadorRow();
            var tomador = dsNotaClone.Tomador.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString(CultureInfo.InvariantCulture));
            if (tomador.Any())
            {
                rowTomador.ItemArray = tomador.First().ItemArray;
                dsNota.Tomador.Rows.Add(rowTomador);
            }
        }

        public static void GerarTabelaValores(DsDanfeNFSe dsNota, DsDanfeNFSe dsNotaClone, int idNotaFiscal)
        {
            // Unlike the single-row tables, every matching Valores row is copied. An id with three
            // value rows yields three new rows, in the source table's order.
            var valores = dsNotaClone.Valores.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString(CultureInfo.InvariantCulture));
            foreach (DsDanfeNFSe.ValoresRow rowValores in valores)
            {
                // A fresh row is needed on each pass because a DataRow can be added to a table
                // only once, so reusing one row would fail on the second Add.
                var newRow = dsNota.Valores.NewRow();
                newRow.ItemArray = rowValores.ItemArray;
                dsNota.Valores.Rows.Add(newRow);
            }
        }

        public static void GerarTabelaServicos(DsDanfeNFSe dsNota, DsDanfeNFSe dsNotaClone, int idNotaFiscal)
        {
            // Uses the same copy-every-match rule as Valores. When nothing matches, nothing is
            // added.
            var servicos = dsNotaClone.Servico.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString(CultureInfo.InvariantCulture));
            foreach (DsDanfeNFSe.ServicoRow rowServico in servicos)
            {
                var newRow = dsNota.Servico.NewRow();
                newRow.ItemArray = rowServico.ItemArray;
                dsNota.Servico.Rows.Add(newRow);
            }
        }

        public static void GerarTabelaItens(DsDanfeNFSe dsNota, DsDanfeNFSe dsNotaClone, int idNotaFiscal)
        {
            // Every item row for the id is copied, keeping the source order.
            var itens = dsNotaClone.Itens.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString(CultureInfo.InvariantCulture));
            foreach (DsDanfeNFSe.ItensRow rowItens in itens)
            {
                var newRow = dsNota.Itens.NewRow();
                newRow.ItemArray = rowItens.ItemArray;
                dsNota.Itens.Rows.Add(newRow);
            }
        }

        public static void GerarTabelaRpsSubstituido(DsDanfeNFSe dsNota, DsDanfeNFSe dsNotaClone, int idNotaFiscal)
        {
            // At most one substituted-RPS row is copied. With no match, the new row is discarded.
            DsDanfeNFSe.RpsSubstituidoRow rowRpsSubstituido = dsNota.RpsSubstituido.NewRpsSubstituidoRow();
            var rpsSubstituido = dsNotaClone.RpsSubstituido.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString(CultureInfo.InvariantCulture));
            if (rpsSubstituido.Any())
            {
                rowRpsSubstituido.ItemArray = rpsSubstituido.First().ItemArray;
                dsNota.RpsSubstituido.Rows.Add(rowRpsSubstituido);
            }
        }

        public static void GerarTabelaOrgaoGerador(DsDanfeNFSe dsNota, DsDanfeNFSe dsNotaClone, int idNotaFiscal)
        {
            // Same single-row rule: only the first OrgaoGerador match for the id is used.
            DsDanfeNFSe.OrgaoGeradorRow rowOrgaoGerador = dsNota.OrgaoGerador.NewOrgaoGeradorRow();
            var orgaoGerador = dsNotaClone.OrgaoGerador.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString(CultureInfo.InvariantCulture));
            if (orgaoGerador.Any())
            {
                rowOrgaoGerador.ItemArray = orgaoGerador.First().ItemArray;
                dsNota.OrgaoGerador.Rows.Add(rowOrgaoGerador);
            }
        }

        public static void GerarTabelaIdentificacaoIntermediario(DsDanfeNFSe dsNota, DsDanfeNFSe dsNotaClone, int idNotaFiscal)
        {
            // Copies at most one intermediary row, and an invoice without an intermediary adds
            // nothing.
            DsDanfeNFSe.IdentificacaoIntermediarioRow rowInter = dsNota.IdentificacaoIntermediario.NewIdentificacaoIntermediarioRow();
            var inter = dsNotaClone.IdentificacaoIntermediario.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString(CultureInfo.InvariantCulture));
            if (inter.Any())
            {
                rowInter.ItemArray = inter.First().ItemArray;
                dsNota.IdentificacaoIntermediario.Rows.Add(rowInter);
            }
        }

        public static void GerarTabelaConstrucaoCivil(DsDanfeNFSe dsNota, DsDanfeNFSe dsNotaClone, int idNotaFiscal)
        {
            // At most one ConstrucaoCivil row is copied for the id.
            DsDanfeNFSe.ConstrucaoCivilRow rowConstrucaoCivil = dsNota.ConstrucaoCivil.NewConstrucaoCivilRow();
            var construcao = dsNotaClone.ConstrucaoCivil.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString(CultureInfo.InvariantCulture));
            if (construcao.Any())
            {
                rowConstrucaoCivil.ItemArray = construcao.First().ItemArray;
                dsNota.ConstrucaoCivil.Rows.Add(rowConstrucaoCivil);
            }
        }

        public static void GerarTabelaNfseCancelamento(DsDanfeNFSe dsNota, DsDanfeNFSe dsNotaClone, int idNotaFiscal)
        {
            // Copies the first cancellation row for the id if one exists, so a note with no
            // cancellation leaves the target table empty for that id.
            DsDanfeNFSe.NfseCancelamentoRow rowNfseCancelamento = dsNota.NfseCancelamento.NewNfseCancelamentoRow();
            var nfseCancelamento = dsNotaClone.NfseCancelamento.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString(CultureInfo.InvariantCulture));
            if (nfseCancelamento.Any())
            {
                rowNfseCancelamento.ItemArray = nfseCancelamento.First().ItemArray;
                dsNota.NfseCancelamento.Rows.Add(rowNfseCancelamento);
            }
        }

        public static void GerarTabelaDadosIBSCBS(DsDanfeNFSe dsNota, DsDanfeNFSe dsNotaClone, int idNotaFiscal)
        {
            // Same single-row pattern. Only the first DadosIBSCBS match is copied.
            DsDanfeNFSe.DadosIBSCBSRow rowDadosIBSCBS = dsNota.DadosIBSCBS.NewDadosIBSCBSRow();
            var dadosIBSCBS = dsNotaClone.DadosIBSCBS.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString(CultureInfo.InvariantCulture));
            if (dadosIBSCBS.Any())
            {
                rowDadosIBSCBS.ItemArray = dadosIBSCBS.First().ItemArray;
                dsNota.DadosIBSCBS.Rows.Add(rowDadosIBSCBS);
            }
        }

        public static void GerarTabelaDestinatarioIBSCBS(DsDanfeNFSe dsNota, DsDanfeNFSe dsNotaClone, int idNotaFiscal)
        {
            // At most one DestinatarioIBSCBS row is copied. With no match, the detached row is
            // never added.
            DsDanfeNFSe.DestinatarioIBSCBSRow rowDestinatarioIBSCBS = dsNota.DestinatarioIBSCBS.NewDestinatarioIBSCBSRow();
            var destinatarioIBSCBS = dsNotaClone.DestinatarioIBSCBS.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString(CultureInfo.InvariantCulture));
            if (destinatarioIBSCBS.Any())
            {
                rowDestinatarioIBSCBS.ItemArray = destinatarioIBSCBS.First().ItemArray;
                dsNota.DestinatarioIBSCBS.Rows.Add(rowDestinatarioIBSCBS);
            }
        }

        #endregion
    }

    #endregion
}
