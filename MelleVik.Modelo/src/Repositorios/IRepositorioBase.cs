/*
 * Generic persistence contract for EntidadeBase types that saves, deletes, fetches by int id and
 * lists all.
 */
using MelleVik.Modelo.Entidades;
using System.Collections.Generic;

namespace MelleVik.Modelo.Repositorios
{
    public interface IRepositorioBase<T> where T : EntidadeBase
    {
        void Excluir(T entidade);
        void Salvar(T entidade);
        T ObterPorId(int id);
        IList<T> ObterTodos();
    }
}
