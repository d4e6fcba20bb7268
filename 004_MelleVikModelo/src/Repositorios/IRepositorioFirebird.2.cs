using System.Data;

namespace MelleVik.Modelo.Repositorios
{
    public interface IRepositorioFirebird
    {
        /// <summary>
        /// Runs the given command text against the given connection and returns the rows as a
        /// DataTable.
        /// </summary>
        DataTable ExecutarComandoFireBird(string conexao, string comandosql);
    }
}
