using FirebirdSql.Data.FirebirdClient;
using MelleVik.Modelo.Repositorios;
using System.Data;

namespace MelleVik.Modelo.Infraestrutura.Repositorios
{
    /// <summary>
    /// Repositório para realizar as consultas na base DADOS em Firebird
    /// </summary>
    public class RepositorioFirebird : IRepositorioFirebird
    {
        public string ConnectionString;

        /// <summary>
        /// Construtor da Classe
        /// </summary>
        public RepositorioFirebird()
        {
        }

        /// <summary>
        /// Método que preenche o valor da ConnectionString
        /// </summary>
        /// <param name="connectionString"></param>
        public void SetConnectionStringFireBird(string connectionString)
        {
            this.ConnectionString = connectionString;
        }

        /// <summary>
        /// Método que abre uma conexão netFirebird e retorna um objeto DataTable
        /// </summary>
        /// <param name="conexao">String de conexão com a base de dados.</param>
        /// <param name="comandosql">String SQL para executar na base de dados.</param>
        /// <returns>retorna um objeto DataTable</returns>
        public DataTable ExecutarComandoFireBird(string conexao, string comandosql)
        {
            // Fill opens the closed connection itself and closes it after reading, so no explicit
            // Open is needed. The SQL text runs exactly as passed, and every row read ends up in
            // the returned table.
            var objConexao = new FbConnection(conexao);
            var objConsulta = new FbCommand(comandosql, objConexao);
            var adapter = new FbDataAdapter(objConsulta);
            var dt = new DataTable();
            adapter.Fill(dt);
            return dt;
        }
    }
}
