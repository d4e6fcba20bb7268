using NHibernate;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Repositorios;
using System;
using System.Collections.Generic;

namespace MelleVik.Modelo.Infraestrutura.Repositorios
{
    /// <summary>
    /// Classe RepositórioBase - responsável por assuntos relativos a todos os repositórios.
    /// </summary>
    /// <typeparam name="T">Tipo T Genérico</typeparam>
    public class RepositorioBase<T> : IRepositorioBase<T> where T: EntidadeBase
    {
        private readonly ISession session;

        /// <summary>
        /// The session belongs to the caller and is never disposed here. Repositories built on the
        /// same session share its cache, and a nested check sees the same data as the delete.
        /// </summary>
        protected RepositorioBase(ISession session)
        {
            this.session = session;
        }

        public ISession Session
        {
            get { return session; }
        }

        /// <summary>
        /// Método Excluir.
        /// </summary>
        /// <param name="entidade">Entidade.</param>
        public void Excluir(T entidade)
        {
            // Each delete commits in its own transaction. If Delete or Commit throws, disposing
            // the uncommitted transaction rolls it back before the new exception leaves.
            try
            {
                using (var t = this.Session.BeginTransaction())
                {
                    this.Session.Delete(entidade);
                    t.Commit();
                }
            }
            catch (Exception ex)
            {
                // The rethrown exception carries only text: the message, then the inner message
                // when present, then the stack trace. The original exception object is not kept.
                var erro = string.Format("{0}{1}{2}", ex.Message, Environment.NewLine, ex.InnerException != null ? string.Format("{0}{1}{2}", ex.InnerException.Message, Environment.NewLine, ex.StackTrace) : ex.StackTrace);
                throw new Exception(erro);
            }
        }

        /// <summary>
        /// Método Salvar.
        /// </summary>
        /// <param name="entidade">Entidade.</param>
        public void Salvar(T entidade)
        {
            try
            {
                // SaveOrUpdate inserts a transient entity and updates a persistent one, committed
                // in its own transaction.
                using (var t = this.Session.BeginTransaction())
                {
                    this.Session.SaveOrUpdate(entidade);
                    t.Commit();
                }
            }
            catch (Exception ex)
            {
                var innerException = string.Empty;
                // Unlike Excluir, this embeds the inner exception's full ToString text, not only
                // its message.
                if(ex.InnerException != null)
                    innerException = string.Format("{0}{1}{2}", ex.InnerException, Environment.NewLine, ex.StackTrace);
                else
                    innerException = ex.StackTrace;

                var erro = ex.Message + Environment.NewLine + innerException;
                throw new Exception(erro);
            }
        }

        /// <summary>
        /// Método ObterPorId
        /// </summary>
        /// <param name="id">Número de ID.</param>
        /// <returns>Retorna uma entidade T</returns>
        public T ObterPorId(int id)
        {
            var retorno = this.Session.Get<T>(id);
			//The get operation returns null when it doesn't find any entries.
			return retorno;
        }

        /// <summary>
        /// Método ObterTodos.
        /// </summary>
        /// <returns>Retorna uma IList de T</returns>
        public IList<T> ObterTodos()
        {
            // Loads every row of T, with no paging and no ordering.
            var retorno = this.Session.CreateCriteria(typeof(T)).List<T>();
            return retorno;
        }
    }
}
