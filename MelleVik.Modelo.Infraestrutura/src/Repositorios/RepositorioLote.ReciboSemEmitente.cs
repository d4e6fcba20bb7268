/*
 * Queries Lote and NotaFiscal records through NHibernate criteria, and on every construction makes
 * sure the NotaFiscal table has a DocCancelamentoNota column. The single-nota lookups return null
 * when nothing matches, and the lookups that take only a chave keep the row with the highest Id.
 * Failures inside the try blocks are rethrown as ApplicationException, with the original message
 * joined to extra detail. RepositorioEmitente calls VerificaSeEmitentePossuiNotas to block
 * deleting an emitente that already has lots.
 */
using System;
using System.Text;
using NHibernate;
using NHibernate.Criterion;
using MelleVik.Infraestrutura.Persistencia;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Repositorios;

namespace MelleVik.Modelo.Infraestrutura.Repositorios
{
    public class RepositorioLote : RepositorioBase<Lote>, IRepositorioLote
    {
        public RepositorioLote(ISession session) : base(session) 
        {
            // This runs before any query, so every instance, including the one
            // RepositorioEmitente.Excluir creates, sends schema SQL through the session.
            CriarCampoDocCancelamentoNota();
        }

        public Lote ObterPorNumeroRecibo(long numeroRecibo)
        {
            ICriteria criteria = this.Session.CreateCriteria(typeof(Lote));

            // NumeroRecibo is matched against the decimal text of the long; for example, 1234 is
            // compared as "1234".
            criteria.Add(Restrictions.Eq("NumeroRecibo", numeroRecibo.ToString()));

            return criteria.UniqueResult<Lote>();
        }

        /// <summary>
        /// Both the access key and the protocol number must match, and UniqueResult throws if
        /// several rows share that pair.
        /// </summary>
        public NotaFiscal ObterNotaEspecifica(string chaveAcesso, long numeroProtocolo)
        {
            ICriteria criteria = this.Session.CreateCriteria(typeof(NotaFiscal));

            criteria.Add(Restrictions.Eq("ChaveAcesso", chaveAcesso));
            criteria.Add(Restrictions.Eq("NumeroProtocolo", numeroProtocolo));

            return criteria.UniqueResult<NotaFiscal>();
        }

        public NotaFiscal ObterNotaEspecifica(string chaveAcesso)
        {
            try
            {
                ICriteria criteria = this.Session.CreateCriteria(typeof(NotaFiscal));

                criteria.Add(Restrictions.Eq("ChaveAcesso", chaveAcesso));
                // With at most one row, taken in descending Id order, a key stored on several
                // notas yields only the row with the highest Id, so UniqueResult never sees
                // duplicates.
                criteria.SetMaxResults(1);
                criteria.AddOrder(Order.Desc("Id"));

                return criteria.UniqueResult<NotaFiscal>();
            }
            catch (Exception ex)
            {
                // The new message is the original message followed directly by the inner message,
                // or by the stack trace when there is no inner exception; the caught exception is
                // not attached as InnerException.
                throw new ApplicationException(string.Format("{0}{1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : ex.StackTrace));
            }
        }

        public NotaFiscal ObterNotaEspecificaAutorizada(string chaveAcesso)
        {
            try
            {
                ICriteria criteria = this.Session.CreateCriteria(typeof(NotaFiscal));

                criteria.Add(Restrictions.Eq("ChaveAcesso", chaveAcesso));
                // Protocol greater than zero keeps only notas that carry a protocol number, so
                // rows with protocol 0 are skipped.
                criteria.Add(Restrictions.Gt("NumeroProtocolo", long.Parse("0")));
                criteria.SetMaxResults(1);
                criteria.AddOrder(Order.Desc("Id"));

                return criteria.UniqueResult<NotaFiscal>();
            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format("{0}{1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : ex.StackTrace));
            }
        }

        /// <summary>
        /// Any Lote whose Emitente.Id equals the given id counts, whatever its status. One row is
        /// enough to answer, so at most one is fetched.
        /// </summary>
        public bool VerificaSeEmitentePossuiNotas(Emitente emitente)
        {
            try
            {
                ICriteria criteria = this.Session.CreateCriteria(typeof(Lote));

                criteria.Add(Restrictions.Eq("Emitente.Id", emitente.Id));
                criteria.SetMaxResults(1);
                
                return criteria.List<Lote>().Count > 0;
            }
            catch (Exception ex)
            {
                // Unlike the lookups above, this falls back to an empty string rather than the
                // stack trace when there is no inner exception.
                throw new ApplicationException(string.Format("{0}{1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : string.Empty));
            }
        }

        /// <summary>
        /// Adds DocCancelamentoNota to NotaFiscal when it is missing, and detects this differently
        /// per database type. The same builder is reused, so whatever text remains in it at the end
        /// is the DDL to run.
        /// </summary>
        private void CriarCampoDocCancelamentoNota()
        {
            StringBuilder sql = new StringBuilder();
            if (NHibernateHelper.Tipo == NHibernateHelper.TipoBanco.Firebird)
            {
                sql.AppendLine("SELECT FIRST 1 n.* from RDB$DATABASE LEFT JOIN NotaFiscal n ON 1 = 1");
                ISQLQuery query = Session.CreateSQLQuery(sql.ToString());
                // Clears the probe query so the builder stays empty unless the ALTER statement is
                // appended below.
                sql.Remove(0, sql.Length);
                var notaFiscal = query.UniqueResult<object[]>();
                // The join on RDB$DATABASE yields one row of nulls for an empty table, so the column
                // count is still available.
                if (notaFiscal != null)
                {
                    // A row with fewer than 12 values is treated as lacking the column; the check
                    // counts columns and never looks up the column name.
                    if (notaFiscal.Length < 12)
                    {
                        sql.AppendLine(" ALTER TABLE NotaFiscal");
                        sql.AppendLine(" ADD DocCancelamentoNota BLOB SUB_TYPE 1 SEGMENT SIZE 80");
                    }
                }
            }
            else
            {
                // Every other database type gets a SQL Server style batch that checks
                // INFORMATION_SCHEMA by name and adds an NTEXT column only if it is absent, so
                // repeated runs change nothing once the column exists.
                sql.AppendLine("IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.Columns ");
                sql.AppendLine("                 WHERE TABLE_NAME='NotaFiscal'");
                sql.AppendLine("                 and COLUMN_NAME = 'DocCancelamentoNota')");
                sql.AppendLine("   BEGIN");
                sql.AppendLine("             ALTER TABLE NotaFiscal");
                sql.AppendLine("             ADD DocCancelamentoNota NTEXT");
                sql.AppendLine("   END");              
            }

            // Empty only on the Firebird path when the table already has the column.
            if (!string.IsNullOrEmpty(sql.ToString()))
            {
                ISQLQuery query = Session.CreateSQLQuery(sql.ToString());
                query.ExecuteUpdate();
            }
        }
    }
}
