/*
 * Adds a lookup of a DANFE configuration by name to the generic repository.
 */
using MelleVik.Modelo.Entidades;

namespace MelleVik.Modelo.Repositorios
{
    public interface IRepositorioConfigDanfe : IRepositorioBase<ConfiguracaoDanfe>
    {
        ConfiguracaoDanfe ObterPorNome(string nome);
    }
}
