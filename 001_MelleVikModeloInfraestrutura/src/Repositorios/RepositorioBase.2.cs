using System;
using System.Collections.Generic;
using NHibernate;
using NHibernate.Criterion;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Repositorios;

namespace MelleVik.Modelo.Infraestrutura.Repositorios
{
    /// <summary>
    /// Shared persistence for every entity repository; all reads and writes go through the one
    /// session passed in, which this class never opens or closes.
    /// </summary>
    public class RepositorioBase<T> : IRepositorioBase<T> where T : EntidadeBase
    {
        private readonly ISession session;
        private ITransaction transaction2;

        protected RepositorioBase(ISession session)
        {
            this.session = session;
        }

        public ISession Session
        {
            get { return session; }
        }
        
        public void Excluir(T entidade)
        {
            try
            {
                // Each delete runs in its own transaction and commits at once, so it cannot join a
                // wider unit of work.
                using(ITransaction transaction = Session.BeginTransaction())
                {
                    Session.Delete(entidade);
                    transaction.Commit();
                }
            }
            catch (Exception e)
            {
                // The rethrown exception carries only text: the original type and inner exception
                // are lost, and the stack trace comes from the outer exception even when an inner
                // one exists.
                var retorno = string.Format("{0}{1}{2}", e.Message, Environment.NewLine, e.InnerException != null ? string.Format("{0}{1}{2}", e.InnerException.Message, Environment.NewLine, e.StackTrace) : e.StackTrace);
                throw new Exception(retorno);
            }
        }

        public void Salvar(T entidade)
        {
            try
            {
                using (ITransaction transaction = Session.BeginTransaction())
                {
                    // SaveOrUpdate inserts a new entity and updates an existing one, in its own
                    // committed transaction.
                    Session.SaveOrUpdate(entidade);
                    transaction.Commit();
                }
            }
            catch (Exception e)
            {
                var retorno = string.Format("{0}{1}{2}", e.Message, Environment.NewLine, e.InnerException != null ? string.Format("{0}{1}{2}", e.InnerException.Message, Environment.NewLine, e.StackTrace) : e.StackTrace);
                throw new Exception(retorno);
            }
        }

        public T ObterPorId(Int32 id)
        {
            // Returns null when no row has this id.
            T entidade = Session.Get<T>(id);
            return entidade;
        }

        public IList<T> ObterTodos()
        {
            IList<T> listaEntidade = Session.CreateCriteria(typeof(T)).List<T>();
            return listaEntidade;
        }
    }
}
