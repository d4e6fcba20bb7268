/*
 * Builds the data for one CTe by copying, table by table, the rows tagged with a given id from a
 * source DataSetDACTE (dsClone) into a target DataSetDACTE (dsDacte). Each static method handles
 * one table and does not depend on the others, so the caller decides which sections to fill and in
 * what order. Single-record sections copy just the first matching row, while list sections such as
 * ObsCont, ImpostosCTe, InfoCargasCTe, ComponentesCTe and InfNFeCTe copy every match. Rows are
 * copied through ItemArray, so values land by column position in the same-named table of the
 * target.
 */
using MelleVik.Modelo;

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace MelleVik.Danfe.Utils
{
    /// <summary>
    /// Holds only static copy routines with no fields; all state lives in the two data sets passed
    /// in, and the source data set is only read, never modified.
    /// </summary>
    public class DsCTe
    {
        public static void GerarIdentificaoCTe(DataSetDACTE dsDacte, DataSetDACTE dsClone, int idCTe)
        {
            // The target row is created up front but stays detached unless a match is found, so
            // when the source has no row for this id the target table is left unchanged.
            DataRow identificacao = dsDacte.IdentificacaoCTe.NewRow();

            // The id is compared as text: idCTe 42 becomes "42" and is matched against the string
            // IdCte column, so a stored value such as "042" or " 42" would not match.
            var item = Enumerable.Where<DataSetDACTE.IdentificacaoCTeRow>((IEnumerable<DataSetDACTE.IdentificacaoCTeRow>)dsClone.IdentificacaoCTe, x => x.IdCte == idCTe.ToString((IFormatProvider)CultureInfo.InvariantCulture));
            if (Enumerable.Any<DataSetDACTE.IdentificacaoCTeRow>(item))
            {
                // Only the first match is copied, and any later source rows with the same id are
                // ignored. Assigning ItemArray copies every column value by position into the new
                // row.
                identificacao.ItemArray = Enumerable.First<DataSetDACTE.IdentificacaoCTeRow>((IEnumerable<DataSetDACTE.IdentificacaoCTeRow>)item).ItemArray;
                // Calling this twice for the same id appends a second row, because nothing here
                // checks whether the target already holds one.
                dsDacte.IdentificacaoCTe.Rows.Add(identificacao);
            }
        }
        public static void GerarAutorizacaoCTe(DataSetDACTE dsDacte, DataSetDACTE dsClone, int idCTe)
        {            
            DataRow autorizacao = dsDacte.AutorizacaoCTe.NewRow();
            // Same first-match copy as the identification section, applied to the AutorizacaoCTe
            // table and its IdCTe column.
            var item = Enumerable.Where<DataSetDACTE.AutorizacaoCTeRow>((IEnumerable<DataSetDACTE.AutorizacaoCTeRow>)dsClone.AutorizacaoCTe, x => x.IdCTe == idCTe.ToString((IFormatProvider)CultureInfo.InvariantCulture));
            if (Enumerable.Any<DataSetDACTE.AutorizacaoCTeRow>(item))
            {
                autorizacao.ItemArray = Enumerable.First<DataSetDACTE.AutorizacaoCTeRow>((IEnumerable<DataSetDACTE.AutorizacaoCTeRow>)item).ItemArray;
                dsDacte.AutorizacaoCTe.Rows.Add(autorizacao);
            }
        }
        public static void GerarInfComplCTe(DataSetDACTE dsDacte, DataSetDACTE dsClone, int idCTe)
        {
            DataRow complementar = dsDacte.InfCompl.NewRow();

            var item = Enumerable.Where<DataSetDACTE.InfComplRow>((IEnumerable<DataSetDACTE.InfComplRow>)dsClone.InfCompl, x => x.IdCTe == idCTe.ToString((IFormatProvider)CultureInfo.InvariantCulture));
            if (Enumerable.Any<DataSetDACTE.InfComplRow>(item))
            {
                // Copies the first matching InfCompl row only, even if the source holds several
                // for this CTe.
                complementar.ItemArray = Enumerable.First<DataSetDACTE.InfComplRow>((IEnumerable<DataSetDACTE.InfComplRow>)item).ItemArray;
                dsDacte.InfCompl.Rows.Add(complementar);
            }
        }
        public static void GerarObsContCTe(DataSetDACTE dsDacte, DataSetDACTE dsClone, int idCTe)
        {
            // Copies every matching observation in source order. Plain ToString() is used here
            // instead of the invariant culture; for an id like 42 both give "42". With no match
            // the loop body never runs and no row is created.
            foreach (DataSetDACTE.ObsContRow observacao in dsClone.ObsCont.Where(x => x.IdCTe == idCTe.ToString()))
            {
                // A fresh row is made for each iteration because a DataRow can belong to only one
                // table, so the source row itself cannot be added to the target.
                DataRow row = dsDacte.ObsCont.NewRow();                                                               
                row.ItemArray = observacao.ItemArray;
                dsDacte.ObsCont.Rows.Add(row);
            }
        }
        public static void GerarEntregaCTe(DataSetDACTE dsDacte, DataSetDACTE dsClone, int idCTe)
        {
            DataRow entrega = dsDacte.Entrega.NewRow();

            var item = Enumerable.Where<DataSetDACTE.EntregaRow>((IEnumerable<DataSetDACTE.EntregaRow>)dsClone.Entrega, x => x.IdCTe == idCTe.ToString((IFormatProvider)CultureInfo.InvariantCulture));
            if (Enumerable.Any<DataSetDACTE.EntregaRow>(item))
            {
                // Only one Entrega row per CTe reaches the target, even when the source holds
                // several.
                entrega.ItemArray = Enumerable.First<DataSetDACTE.EntregaRow>((IEnumerable<DataSetDACTE.EntregaRow>)item).ItemArray;
                dsDacte.Entrega.Rows.Add(entrega);
            }
        }  
        /// <summary>
        /// GerarEmitenteCTe through GerarTomadorCTe all follow the same first-match pattern, each
        /// on its own table keyed by the IdCTe string, and each leaves its table untouched when no
        /// source row matches.
        /// </summary>
        public static void GerarEmitenteCTe(DataSetDACTE dsDacte, DataSetDACTE dsClone, int idCTe)
        {
            DataRow emitente = dsDacte.EmitenteCTe.NewRow();

            var item = Enumerable.Where<DataSetDACTE.EmitenteCTeRow>((IEnumerable<DataSetDACTE.EmitenteCTeRow>)dsClone.EmitenteCTe, x => x.IdCTe == idCTe.ToString((IFormatProvider)CultureInfo.InvariantCulture));
            if (Enumerable.Any<DataSetDACTE.EmitenteCTeRow>(item))
            {
                emitente.ItemArray = Enumerable.First<DataSetDACTE.EmitenteCTeRow>((IEnumerable<DataSetDACTE.EmitenteCTeRow>)item).ItemArray;
                dsDacte.EmitenteCTe.Rows.Add(emitente);
            }
        }   
        public static void GerarRemetenteCTe(DataSetDACTE dsDacte, DataSetDACTE dsClone, int idCTe)
        {
            DataRow remetente = dsDacte.RemetenteCTe.NewRow();

            var item = Enumerable.Where<DataSetDACTE.RemetenteCTeRow>((IEnumerable<DataSetDACTE.RemetenteCTeRow>)dsClone.RemetenteCTe, x => x.IdCTe == idCTe.ToString((IFormatProvider)CultureInfo.InvariantCulture));
            if (Enumerable.Any<DataSetDACTE.RemetenteCTeRow>(item))
            {
                remetente.ItemArray = Enumerable.First<DataSetDACTE.RemetenteCTeRow>((IEnumerable<DataSetDACTE.RemetenteCTeRow>)item).ItemArray;
                dsDacte.RemetenteCTe.Rows.Add(remetente);
            }
        }   
        public static void GerarExpedidorCTe(DataSetDACTE dsDacte, DataSetDACTE dsClone, int idCTe)
        {
            DataRow expedidor = dsDacte.ExpedidorCTe.NewRow();

            var item = Enumerable.Where<DataSetDACTE.ExpedidorCTeRow>((IEnumerable<DataSetDACTE.ExpedidorCTeRow>)dsClone.ExpedidorCTe, x => x.IdCTe == idCTe.ToString((IFormatProvider)CultureInfo.InvariantCulture));
            if (Enumerable.Any<DataSetDACTE.ExpedidorCTeRow>(item))
            {
                // When several source rows share the id, the one copied depends on the source
                // table's row order, since First takes the earliest one the filter yields.
                expedidor.ItemArray = Enumerable.First<DataSetDACTE.ExpedidorCTeRow>((IEnumerable<DataSetDACTE.ExpedidorCTeRow>)item).ItemArray;
                dsDacte.ExpedidorCTe.Rows.Add(expedidor);
            }

        }
        public static void GerarRecebedorCTe(DataSetDACTE dsDacte, DataSetDACTE dsClone, int idCTe)
        {
            DataRow recebedor = dsDacte.RecebedorCTe.NewRow();

            var item = Enumerable.Where<DataSetDACTE.RecebedorCTeRow>((IEnumerable<DataSetDACTE.RecebedorCTeRow>)dsClone.RecebedorCTe, x => x.IdCTe == idCTe.ToString((IFormatProvider)CultureInfo.InvariantCulture));
            if (Enumerable.Any<DataSetDACTE.RecebedorCTeRow>(item))
            {
                recebedor.ItemArray = Enumerable.First<DataSetDACTE.RecebedorCTeRow>((IEnumerable<DataSetDACTE.RecebedorCTeRow>)item).ItemArray;
                dsDacte.RecebedorCTe.Rows.Add(recebedor);
            }
        }
        public static void GerarDestinatarioCTe(DataSetDACTE dsDacte, DataSetDACTE dsClone, int idCTe)
        {
            DataRow destinatario = dsDacte.DestinatarioCTe.NewRow();

            var item = Enumerable.Where<DataSetDACTE.DestinatarioCTeRow>((IEnumerable<DataSetDACTE.DestinatarioCTeRow>)dsClone.DestinatarioCTe, x => x.IdCTe == idCTe.ToString((IFormatProvider)CultureInfo.InvariantCulture));
            if (Enumerable.Any<DataSetDACTE.DestinatarioCTeRow>(item))
            {
                destinatario.ItemArray = Enumerable.First<DataSetDACTE.DestinatarioCTeRow>((IEnumerable<DataSetDACTE.DestinatarioCTeRow>)item).ItemArray;
                dsDacte.DestinatarioCTe.Rows.Add(destinatario);
            }
        }
        public static void GerarTomadorCTe(DataSetDACTE dsDacte, DataSetDACTE dsClone, int idCTe)
        {
            DataRow tomador = dsDacte.TomadorCTe.NewRow();

            var item = Enumerable.Where<DataSetDACTE.TomadorCTeRow>((IEnumerable<DataSetDACTE.TomadorCTeRow>)dsClone.TomadorCTe, x => x.IdCTe == idCTe.ToString((IFormatProvider)CultureInfo.InvariantCulture));
            if (Enumerable.Any<DataSetDACTE.TomadorCTeRow>(item))
            {
                tomador.ItemArray = Enumerable.First<DataSetDACTE.TomadorCTeRow>((IEnumerable<DataSetDACTE.TomadorCTeRow>)item).ItemArray;
                dsDacte.TomadorCTe.Rows.Add(tomador);
            }
        } 
        public static void GerarValoresPrestacaoCTe(DataSetDACTE dsDacte, DataSetDACTE dsClone, int idCTe)
        {
            DataRow valoresprestacao = dsDacte.ValoresPrestacaoCTe.NewRow();

            var item = Enumerable.Where<DataSetDACTE.ValoresPrestacaoCTeRow>((IEnumerable<DataSetDACTE.ValoresPrestacaoCTeRow>)dsClone.ValoresPrestacaoCTe, x => x.IdCTe == idCTe.ToString((IFormatProvider)CultureInfo.InvariantCulture));
            if (Enumerable.Any<DataSetDACTE.ValoresPrestacaoCTeRow>(item))
            {
                // One ValoresPrestacaoCTe row per CTe, taken from the first match; any other
                // matching rows are ignored.
                valoresprestacao.ItemArray = Enumerable.First<DataSetDACTE.ValoresPrestacaoCTeRow>((IEnumerable<DataSetDACTE.ValoresPrestacaoCTeRow>)item).ItemArray;
                dsDacte.ValoresPrestacaoCTe.Rows.Add(valoresprestacao);
            }
        }
        public static void GerarImpostosCTe(DataSetDACTE dsDacte, DataSetDACTE dsClone, int idCTe)
        {
            // Every matching row is copied, so a CTe with three tax rows in the source gets three
            // new target rows in the same order.
            foreach (DataSetDACTE.ImpostosCTeRow imposto in dsClone.ImpostosCTe.Where(x => x.IdCTe == idCTe.ToString()))
            {
                DataRow row = dsDacte.ImpostosCTe.NewRow();
                row.ItemArray = imposto.ItemArray;
                dsDacte.ImpostosCTe.Rows.Add(row);
            }
        }
        public static void GerarInfCTeNormal(DataSetDACTE dsDacte, DataSetDACTE dsClone, int idCTe)
        {
            DataRow CTeNormal = dsDacte.InfCTeNormal.NewRow();

            var item = Enumerable.Where<DataSetDACTE.InfCTeNormalRow>((IEnumerable<DataSetDACTE.InfCTeNormalRow>)dsClone.InfCTeNormal, x => x.IdCTe == idCTe.ToString((IFormatProvider)CultureInfo.InvariantCulture));
            if (Enumerable.Any<DataSetDACTE.InfCTeNormalRow>(item))
            {
                // First-match copy again: a single InfCTeNormal row is added only when the source
                // has one for this id.
                CTeNormal.ItemArray = Enumerable.First<DataSetDACTE.InfCTeNormalRow>((IEnumerable<DataSetDACTE.InfCTeNormalRow>)item).ItemArray;
                dsDacte.InfCTeNormal.Rows.Add(CTeNormal);
            }
        }    
        public static void GerarInfoCargasCTe(DataSetDACTE dsDacte, DataSetDACTE dsClone, int idCTe)
        {
            // All matching cargo rows are copied one by one, each into its own new row.
            foreach (DataSetDACTE.InfoCargasCTeRow informacao in dsClone.InfoCargasCTe.Where(x => x.IdCTe == idCTe.ToString()))
            {
                DataRow row = dsDacte.InfoCargasCTe.NewRow();
                row.ItemArray = informacao.ItemArray;
                dsDacte.InfoCargasCTe.Rows.Add(row);
            }
        }   
        public static void GerarComponentesCTe(DataSetDACTE dsDacte, DataSetDACTE dsClone, int idCTe)
        {
            // Each matching component row is copied individually, keeping the source order.
            foreach (DataSetDACTE.ComponentesCTeRow componente in dsClone.ComponentesCTe.Where(x => x.IdCTe == idCTe.ToString()))
            {
                DataRow row = dsDacte.ComponentesCTe.NewRow();
                row.ItemArray = componente.ItemArray;
                dsDacte.ComponentesCTe.Rows.Add(row);
            }
        }   
        public static void GerarInfNFeCTe(DataSetDACTE dsDacte, DataSetDACTE dsClone, int idCTe)
        {
            // Adds one target row per matching NFe entry; an id with no entries adds nothing.
            foreach (DataSetDACTE.InfNFeCTeRow nfe in dsClone.InfNFeCTe.Where(x => x.IdCTe == idCTe.ToString()))
            {
                DataRow row = dsDacte.InfNFeCTe.NewRow();
                row.ItemArray = nfe.ItemArray;
                dsDacte.InfNFeCTe.Rows.Add(row);
            }
        }
        public static void GerarSeguroCTe(DataSetDACTE dsDacte, DataSetDACTE dsClone, int idCTe)
        {
            DataRow seguro = dsDacte.SeguroCTe.NewRow();

            var item = Enumerable.Where<DataSetDACTE.SeguroCTeRow>((IEnumerable<DataSetDACTE.SeguroCTeRow>)dsClone.SeguroCTe, x => x.IdCTe == idCTe.ToString((IFormatProvider)CultureInfo.InvariantCulture));
            if (Enumerable.Any<DataSetDACTE.SeguroCTeRow>(item))
            {
                // As in the other single-record sections, only the first SeguroCTe row for this id
                // is copied, and none is added when there is no match.
                seguro.ItemArray = Enumerable.First<DataSetDACTE.SeguroCTeRow>((IEnumerable<DataSetDACTE.SeguroCTeRow>)item).ItemArray;
                dsDacte.SeguroCTe.Rows.Add(seguro);
            }
        }
    }
}
