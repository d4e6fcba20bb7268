/*
 * Factory contract for Lote, adding no members to IFabricaBase<Lote>.
 */
using MelleVik.Modelo.Entidades;

namespace MelleVik.Modelo.Fabricas
{
    public interface IFabricaLote : IFabricaBase<Lote>
    {
    }
}
