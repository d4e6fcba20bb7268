/*
 * Adds the IdEmitente and DataHora columns to the NotaFiscalServico table on SQL Server when
 * INFORMATION_SCHEMA shows they are missing. It runs each guarded ALTER inside one transaction on
 * the session from RepositorioBase. Other database types are left unchanged. Because every
 * statement checks for the column first, the method can be called again without error.
 */
using NHibernate;
using MelleVik.Infraestrutura.Persistencia;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using MelleVik.Modelo.Repositorios;
using System;
using System.Text;

namespace MelleVik.Modelo.Infraestrutura.Repositorios
{
    public class RepositorioNotaServico : RepositorioBase<NotaFiscalServico>, IRepositorioNotaServico
    {
        public RepositorioNotaServico(ISession session) : base(session)
        {
        }

        /// <summary>
        /// Método para checar a integridade da tabela.
        /// </summary>
        public void ChecarIntegridadeTabela()
        {
            var sql = new StringBuilder();
            // Only SQL Server is handled, since the batches use T-SQL IF/BEGIN/END and
            // INFORMATION_SCHEMA; for any other TipoBanco the method returns without touching the
            // session.
            if (NHibernateHelper.Tipo == TipoBanco.SqlServer)
            {
                // All batches share one transaction, so a failure in a later one rolls back the
                // columns added by earlier ones.
                using (var transacao = Session.BeginTransaction())
                {
                    try
                    {

                        // The IF NOT EXISTS guard turns the batch into a no-op when the column is
                        // already present, for example on a second run.
                        sql.AppendLine("IF NOT EXISTS (Select 1 from INFORMATION_SCHEMA.Columns ");
                        sql.AppendLine("                Where TABLE_NAME = 'NotaFiscalServico'");
                        sql.AppendLine("                  and COLUMN_NAME = 'IdEmitente')");
                        sql.AppendLine("   BEGIN");
                        sql.AppendLine("     ALTER TABLE NotaFiscalServico");
                        sql.AppendLine("     ADD IdEmitente int");
                        sql.AppendLine("   END");

                        var consultaSql = base.Session.CreateSQLQuery(sql.ToString());
                        // ExecuteUpdate sends the raw SQL straight to the database, and its
                        // returned row count is not used.
                        consultaSql.ExecuteUpdate();

                        sql.Clear();
                        sql.AppendLine("IF NOT EXISTS (Select 1 from INFORMATION_SCHEMA.Columns ");
                        sql.AppendLine("                Where TABLE_NAME = 'NotaFiscalServico'");
                        sql.AppendLine("                  and COLUMN_NAME = 'IdEmitente')");
                        sql.AppendLine("   BEGIN");
                        sql.AppendLine("     ALTER TABLE NotaFiscalServico");
                        sql.AppendLine("     ADD IdEmitente int");
                        sql.AppendLine("   END");

                        consultaSql = base.Session.CreateSQLQuery(sql.ToString());
                        consultaSql.ExecuteUpdate();

                        // The shared builder is cleared before each new batch; without this, the
                        // previous statements would be sent again ahead of the new one.
                        sql.Clear();
                        sql.AppendLine("IF NOT EXISTS (Select 1 from INFORMATION_SCHEMA.Columns ");
                        sql.AppendLine("                Where TABLE_NAME = 'NotaFiscalServico'");
                        sql.AppendLine("                  and COLUMN_NAME = 'DataHora')");
                        sql.AppendLine("   BEGIN");
                        sql.AppendLine("     ALTER TABLE NotaFiscalServico");
                        sql.AppendLine("     ADD DataHora DateTime");
                        sql.AppendLine("   END");

                        consultaSql = base.Session.CreateSQLQuery(sql.ToString());
                        consultaSql.ExecuteUpdate();

                        transacao.Commit();
                    }
                    catch (Exception ex)
                    {
                        transacao.Rollback();
                        throw ex;
                    }
                }
            }
        }

    }
}
