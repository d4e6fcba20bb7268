/*
 * Factory contract for DownloadNota, adding no members to IFabricaBase<DownloadNota>.
 */
using MelleVik.Modelo.Entidades;

namespace MelleVik.Modelo.Fabricas
{
    public interface IFabricaDownloadNota : IFabricaBase<DownloadNota>
    {
    }
}
