using System;
using System.Collections.Generic;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Modelo.Repositorios
{
    /// <summary>
    /// Implementa a base de repositorio de todos os objetos utilizados.
    /// </summary>
    /// <typeparam name="T">Tipo da Entidade Repositorio do objeto</typeparam>
    public interface IRepositorioBase<T> where T : EntidadeBase
    {
        /// <summary>
        /// Exclui um objeto do banda de dados
        /// </summary>
        /// <param name="entidade">Objeto a ser excluido</param>
        void Excluir(T entidade);

        /// <summary>
        /// Anexa um objeto em memória no contexto do nhibernate para salvar ou alterar.
        /// </summary>
        /// <param name="entidade">Objeto a ser anexado</param>
        void Salvar(T entidade);

        /// <summary>
        /// Retorna um objeto do banco de acordo com o ID informado
        /// </summary>
        /// <param name="id">ID do objeto</param>
        /// <returns>objeto solicitado, de acordo com o tipo informado na classe</returns>
        T ObterPorId(Int32 id);

        /// <summary>
        /// Busca todos os objetos do tipo solicitado
        /// </summary>
        /// <returns>Um IList do tipo solicitado</returns>
        IList<T> ObterTodos();
    }
}
