/*
 * Factory contract for Emitente, adding no members to IFabricaBase<Emitente>.
 */
using MelleVik.Modelo.Entidades;

namespace MelleVik.Modelo.Fabricas
{
    public interface IFabricaEmitente : IFabricaBase<Emitente>
    {
    }
}
