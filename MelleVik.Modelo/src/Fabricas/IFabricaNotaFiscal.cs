/*
 * Factory contract for NotaFiscal, adding no members to IFabricaBase<NotaFiscal>.
 */
using MelleVik.Modelo.Entidades;

namespace MelleVik.Modelo.Fabricas
{
    public interface IFabricaNotaFiscal : IFabricaBase<NotaFiscal>
    {
    }
}
