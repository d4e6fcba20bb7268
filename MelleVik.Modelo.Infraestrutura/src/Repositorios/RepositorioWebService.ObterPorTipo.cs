using System.Collections.Generic;
using NHibernate;
using NHibernate.Criterion;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Repositorios;

namespace MelleVik.Modelo.Infraestrutura.Repositorios
{
    public class RepositorioWebService : RepositorioBase<WebService>, IRepositorioWebService
    {
        public RepositorioWebService(ISession session) : base(session) { }

        /// <summary>
        /// All three values must match. When several rows match, MaxResults 1 without any ordering
        /// lets the database choose which one comes back.
        /// </summary>
        public WebService ObterPorTipo(string estado, TipoAmbiente tipoAmbiente, TipoWebService tipoWebService)
        {
            ICriteria criteria = this.Session.CreateCriteria(typeof(WebService));

            criteria.Add(Restrictions.Eq("Estado", estado));
            criteria.Add(Restrictions.Eq("TipoAmbiente", tipoAmbiente));
            criteria.Add(Restrictions.Eq("TipoWebService", tipoWebService));
            criteria.SetMaxResults(1);

            return criteria.UniqueResult<WebService>();
        }

        /// <summary>
        /// Returns every service type for the state and environment, and an empty list rather than
        /// null when none match.
        /// </summary>
        public IList<WebService> ObterPorTipo(string estado, TipoAmbiente tipoAmbiente)
        {
            ICriteria criteria = this.Session.CreateCriteria(typeof(WebService));

            criteria.Add(Restrictions.Eq("Estado", estado));
            criteria.Add(Restrictions.Eq("TipoAmbiente", tipoAmbiente));

            return criteria.List<WebService>();
        }

        public IList<WebService> ObterPorTipo(string estado, TipoWebService tipoWebService)
        {
            ICriteria criteria = this.Session.CreateCriteria(typeof(WebService));

            criteria.Add(Restrictions.Eq("Estado", estado));
            criteria.Add(Restrictions.Eq("TipoWebService", tipoWebService));

            return criteria.List<WebService>();
        }

        public IList<WebService> ObterPorTipo(string estado)
        {
            ICriteria criteria = this.Session.CreateCriteria(typeof(WebService));

            criteria.Add(Restrictions.Eq("Estado", estado));

            return criteria.List<WebService>();
        }

        /// <summary>
        /// Estado is not filtered, so when several states share both types the returned row may
        /// belong to any of them.
        /// </summary>
        public WebService ObterPorTipo(TipoAmbiente tipoAmbiente, TipoWebService tipoWebService)
        {
            ICriteria criteria = this.Session.CreateCriteria(typeof(WebService));

            criteria.Add(Restrictions.Eq("TipoAmbiente", tipoAmbiente));
            criteria.Add(Restrictions.Eq("TipoWebService", tipoWebService));
            criteria.SetMaxResults(1);

            return criteria.UniqueResult<WebService>();
        }

        public IList<WebService> ObterPorTipo(TipoAmbiente tipoAmbiente)
        {
            ICriteria criteria = this.Session.CreateCriteria(typeof(WebService));

            criteria.Add(Restrictions.Eq("TipoAmbiente", tipoAmbiente));

            return criteria.List<WebService>();
        }

        /// <summary>
        /// Same filter as the single-row overload above, but returns every match across all states.
        /// </summary>
        public IList<WebService> ObterTodosPorTipo(TipoAmbiente tipoAmbiente, TipoWebService tipoWebService)
        {
            ICriteria criteria = this.Session.CreateCriteria(typeof(WebService));

            criteria.Add(Restrictions.Eq("TipoAmbiente", tipoAmbiente));
            criteria.Add(Restrictions.Eq("TipoWebService", tipoWebService));

            return criteria.List<WebService>();
        }

        public IList<WebService> ObterPorTipo(TipoWebService tipoWebService)
        {
            ICriteria criteria = this.Session.CreateCriteria(typeof(WebService));

            criteria.Add(Restrictions.Eq("TipoWebService", tipoWebService));

            return criteria.List<WebService>();
        }

        public IList<WebService> ObterWebServices(string estado, TipoAmbiente tipoAmbiente, TipoWebService tipoWebService)
        {
            ICriteria criteria = this.Session.CreateCriteria(typeof(WebService));

            if (!string.IsNullOrEmpty(estado))
                criteria.Add(Restrictions.Eq("Estado", estado));

            if (tipoAmbiente != TipoAmbiente.Todos)
                criteria.Add(Restrictions.Eq("TipoAmbiente", tipoAmbiente));

            if (tipoWebService != TipoWebService.Todos)
                criteria.Add(Restrictions.Eq("TipoWebService", tipoWebService));

            return criteria.List<WebService>();
        }
    }
}
