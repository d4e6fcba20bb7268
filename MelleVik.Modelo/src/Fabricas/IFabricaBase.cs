/*
 * Factory contract that returns one entity of a type constrained to EntidadeBase.
 */
using MelleVik.Modelo.Entidades;

namespace MelleVik.Modelo.Fabricas
{
    public interface IFabricaBase<T> where T : EntidadeBase
    {
        T ObterEntidade();
    }
}
