/*
 * Adds a lookup of a DANFSe configuration by name to the generic repository.
 */
using MelleVik.Modelo.Entidades;

namespace MelleVik.Modelo.Repositorios
{
    public interface IRepositorioConfigDanfse : IRepositorioBase<ConfiguracaoDanfse>
    {
        ConfiguracaoDanfse ObterPorNome(string nome);
    }
}
