/*
 * Runs SQL command text on a given Firebird connection string and returns a DataTable.
 */
using System.Data;

namespace MelleVik.Modelo.Repositorios
{
    public interface IRepositorioFirebird
    {
        DataTable ExecutarComandoFireBird(string conexao, string comandosql);
    }
}
