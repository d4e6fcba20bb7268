/*
 * Runs SQL text against a SQL Server connection string and returns the rows as a DataTable.
 * ExecutarComandoSql and RetornaBasesSql take the same steps: they build a connection and a
 * command, then a SqlDataAdapter fills a new table.
 */
using MelleVik.Modelo.Repositorios;
using System;
using System.Data;
using System.Data.SqlClient;

namespace MelleVik.Modelo.Infraestrutura.Repositorios
{
    public class RepositorioSql : IRepositorioSql
    {
        public string ConnectionString;

        public string BaseSQL;

        public RepositorioSql()
        {
        }

        public DataTable ExecutarComandoSql(string conexao, string comandosql)
        {
            var con = new SqlConnection(conexao);

            var cmd = new SqlCommand(comandosql, con);

            SqlDataAdapter da = new SqlDataAdapter(cmd);

            DataTable dt = new DataTable();

            // Fill opens the connection itself when it is closed and closes it again afterwards,
            // so no explicit Open call is needed; a failing query surfaces as the provider's
            // exception.
            da.Fill(dt);

            return dt;
        }

        public DataTable RetornaBasesSql(string conexao, string basesSql)
        {
            var con = new SqlConnection(conexao);

            var cmd = new SqlCommand(basesSql, con);

            SqlDataAdapter da = new SqlDataAdapter(cmd);

            DataTable dt = new DataTable();

            da.Fill(dt);
            
            return dt;
        }

        public bool ExecuteNonQuery(string conexao, string basesSql)
        {
            try
            {
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
