using System.Data;

namespace MelleVik.Modelo.Repositorios
{
    public interface IRepositorioSql
    {
        /// <summary>
        /// Runs the given command text against the given connection and returns the rows as a
        /// DataTable.
        /// </summary>
        DataTable ExecutarComandoSql(string conexao, string comandosql);
        DataTable RetornaBasesSql(string conexao, string basesSql);
    }
}
