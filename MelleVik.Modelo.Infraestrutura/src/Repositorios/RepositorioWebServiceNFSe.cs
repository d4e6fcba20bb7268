/*
 * Queries WebServiceNFSe records through the NHibernate session using Criteria with equality
 * restrictions on TipoSistema, TipoAmbiente and TipoWebService in several combinations.
 * Single-result overloads cap the query at one row and return null when nothing matches. List
 * overloads return every match. ObterWebServices treats any argument equal to Nenhum as no filter.
 */
using NHibernate;
using NHibernate.Criterion;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using MelleVik.Modelo.Repositorios;
using System.Collections.Generic;

namespace MelleVik.Modelo.Infraestrutura.Repositorios
{
    public class RepositorioWebServiceNFSe : RepositorioBase<WebServiceNFSe>, IRepositorioWebServiceNFSe
    {
        #region Construtores

        public RepositorioWebServiceNFSe(ISession session) : base(session)
        { }
        #endregion

        #region IRepositorioWebServiceNFSe Members

        /// <summary>
        /// SetMaxResults(1) keeps UniqueResult from throwing when several rows match. No ordering
        /// is set, so which of them comes back depends on the database.
        /// </summary>
        public WebServiceNFSe ObterPorTipo(EnumTipoSistema tipoSistema, TipoAmbiente tipoAmbiente, TipoWebServiceNFSe tipoWebService)
        {
            ICriteria crit = Session.CreateCriteria(typeof(WebServiceNFSe));

            // Property names are strings, so they must match the mapped property names. A renamed
            // property fails only when the query runs.
            crit.Add(Restrictions.Eq("TipoSistema", tipoSistema));
            crit.Add(Restrictions.Eq("TipoAmbiente", tipoAmbiente));
            crit.Add(Restrictions.Eq("TipoWebService", tipoWebService));

            crit.SetMaxResults(1);

            return crit.UniqueResult<WebServiceNFSe>();
        }

        public IList<WebServiceNFSe> ObterPorTipo(EnumTipoSistema tipoSistema, TipoAmbiente tipoAmbiente)
        {
            ICriteria crit = Session.CreateCriteria(typeof(WebServiceNFSe));
            crit.Add(Restrictions.Eq("TipoSistema", tipoSistema));
            crit.Add(Restrictions.Eq("TipoAmbiente", tipoAmbiente));

            return crit.List<WebServiceNFSe>();
        }

        public IList<WebServiceNFSe> ObterPorTipo(EnumTipoSistema tipoSistema, TipoWebServiceNFSe tipoWebService)
        {
            ICriteria crit = Session.CreateCriteria(typeof(WebServiceNFSe));
            crit.Add(Restrictions.Eq("TipoSistema", tipoSistema));
            crit.Add(Restrictions.Eq("TipoWebService", tipoWebService));

            return crit.List<WebServiceNFSe>();
        }

        public IList<WebServiceNFSe> ObterPorTipo(EnumTipoSistema tipoSistema)
        {
            ICriteria crit = Session.CreateCriteria(typeof(WebServiceNFSe));
            crit.Add(Restrictions.Eq("TipoSistema", tipoSistema));

            return crit.List<WebServiceNFSe>();
        }

        /// <summary>
        /// No TipoSistema restriction is added, so matching rows of every system compete for the
        /// single result.
        /// </summary>
        public WebServiceNFSe ObterPorTipo(TipoAmbiente tipoAmbiente, TipoWebServiceNFSe tipoWebService)
        {
            ICriteria crit = Session.CreateCriteria(typeof(WebServiceNFSe));
            crit.Add(Restrictions.Eq("TipoAmbiente", tipoAmbiente));
            crit.Add(Restrictions.Eq("TipoWebService", tipoWebService));
            crit.SetMaxResults(1);
            return crit.UniqueResult<WebServiceNFSe>();
        }

        /// <summary>
        /// Nenhum acts as a wildcard. For example, (Nenhum, Producao, Nenhum) returns every
        /// production row, and all three set to Nenhum returns the whole table.
        /// </summary>
        public IList<WebServiceNFSe> ObterWebServices(EnumTipoSistema tipoSistema, TipoAmbiente tipoAmbiente, TipoWebServiceNFSe tipoWebService)
        {
            ICriteria crit = Session.CreateCriteria(typeof(WebServiceNFSe));

            if (tipoSistema != EnumTipoSistema.Nenhum)
                crit.Add(Restrictions.Eq("TipoSistema", tipoSistema));

            if (tipoAmbiente != TipoAmbiente.Nenhum)
                crit.Add(Restrictions.Eq("TipoAmbiente", tipoAmbiente));

            if (tipoWebService != TipoWebServiceNFSe.Nenhum)
                crit.Add(Restrictions.Eq("TipoWebService", tipoWebService));

            return crit.List<WebServiceNFSe>();
        }
        #endregion
    }
}
