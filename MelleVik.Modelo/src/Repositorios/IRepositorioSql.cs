/*
 * Runs SQL text on a connection string, or lists databases, and returns DataTables.
 */
using System.Data;

namespace MelleVik.Modelo.Repositorios
{
    public interface IRepositorioSql
    {
        DataTable ExecutarComandoSql(string conexao, string comandosql);

        DataTable RetornaBasesSql(string conexao, string basesSql);
    }
}
