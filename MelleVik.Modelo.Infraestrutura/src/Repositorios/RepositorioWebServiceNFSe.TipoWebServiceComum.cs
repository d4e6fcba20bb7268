using System.Collections.Generic;
using NHibernate;
using NHibernate.Criterion;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using MelleVik.Modelo.Repositorios;

namespace MelleVik.Modelo.Infraestrutura.Repositorios
{
    public class RepositorioWebServiceNFSe : RepositorioBase<WebServiceNFSe>, IRepositorioWebServiceNFSe
    {
        public RepositorioWebServiceNFSe(ISession session) : base(session) { }

        /// <summary>
        /// System, environment and service type must all match. With MaxResults 1 and no ordering,
        /// any one of several matching rows may be returned.
        /// </summary>
        public WebServiceNFSe ObterPorTipo(EnumTipoSistema tipoSistema, TipoAmbiente tipoAmbiente,
                                        TipoWebService tipoWebService)
        {
            ICriteria criteria = this.Session.CreateCriteria(typeof(WebServiceNFSe));

            criteria.Add(Restrictions.Eq("TipoSistema", tipoSistema));
            criteria.Add(Restrictions.Eq("TipoAmbiente", tipoAmbiente));
            criteria.Add(Restrictions.Eq("TipoWebService", tipoWebService));
            criteria.SetMaxResults(1);

            return criteria.UniqueResult<WebServiceNFSe>();
        }

        /// <summary>
        /// Returns every service type for the system and environment, and an empty list when none
        /// match.
        /// </summary>
        public IList<WebServiceNFSe> ObterPorTipo(EnumTipoSistema tipoSistema, TipoAmbiente tipoAmbiente)
        {
            ICriteria criteria = this.Session.CreateCriteria(typeof(WebServiceNFSe));

            criteria.Add(Restrictions.Eq("TipoSistema", tipoSistema));
            criteria.Add(Restrictions.Eq("TipoAmbiente", tipoAmbiente));

            return criteria.List<WebServiceNFSe>();
        }

        public IList<WebServiceNFSe> ObterPorTipo(EnumTipoSistema tipoSistema, TipoWebService tipoWebService)
        {
            ICriteria criteria = this.Session.CreateCriteria(typeof(WebServiceNFSe));

            criteria.Add(Restrictions.Eq("TipoSistema", tipoSistema));
            criteria.Add(Restrictions.Eq("TipoWebService", tipoWebService));

            return criteria.List<WebServiceNFSe>();
        }

        public IList<WebServiceNFSe> ObterPorTipo(EnumTipoSistema tipoSistema)
        {
            ICriteria criteria = this.Session.CreateCriteria(typeof(WebServiceNFSe));

            criteria.Add(Restrictions.Eq("TipoSistema", tipoSistema));

            return criteria.List<WebServiceNFSe>();
        }

        /// <summary>
        /// TipoSistema is not filtered, so when several systems share both types the row returned
        /// is whichever the database yields first.
        /// </summary>
        public WebServiceNFSe ObterPorTipo(TipoAmbiente tipoAmbiente, TipoWebService tipoWebService)
        {
            ICriteria criteria = this.Session.CreateCriteria(typeof(WebServiceNFSe));

            criteria.Add(Restrictions.Eq("TipoAmbiente", tipoAmbiente));
            criteria.Add(Restrictions.Eq("TipoWebService", tipoWebService));
            criteria.SetMaxResults(1);

            return criteria.UniqueResult<WebServiceNFSe>();
        }

        public IList<WebServiceNFSe> ObterWebServices(EnumTipoSistema tipoSistema, TipoAmbiente tipoAmbiente,
                                        TipoWebService tipoWebService)
        {
            ICriteria criteria = this.Session.CreateCriteria(typeof(WebServiceNFSe));

            if (tipoSistema != EnumTipoSistema.None)
                criteria.Add(Restrictions.Eq("TipoSistema", tipoSistema));

            if (tipoAmbiente != TipoAmbiente.Todos)
                criteria.Add(Restrictions.Eq("TipoAmbiente", tipoAmbiente));

            if (tipoWebService != TipoWebService.Todos)
                criteria.Add(Restrictions.Eq("TipoWebService", tipoWebService));

            return criteria.List<WebServiceNFSe>();
        }
    }
}
