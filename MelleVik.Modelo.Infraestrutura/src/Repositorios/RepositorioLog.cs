/*
 * Fetches the Log for one year, week and emitter code through a criteria query on the session from
 * RepositorioBase.
 */
using NHibernate;
using NHibernate.Criterion;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Repositorios;

namespace MelleVik.Modelo.Infraestrutura.Repositorios
{
    public class RepositorioLog : RepositorioBase<Log>, IRepositorioLog
    {
        public RepositorioLog(ISession session) : base(session)
        {
        }

        public Log ObterPorSemana(int _ano, int _semana, int _idEmitente)
        {
            var query = base.Session.CreateCriteria(typeof(Log));
            query.Add(Restrictions.Eq("Ano", _ano));
            query.Add(Restrictions.Eq("Semana", _semana));
            query.Add(Restrictions.Eq("CodEmitente", _idEmitente));
            // Capping the result at one row stops UniqueResult from throwing when several rows
            // match; with no match it returns null.
            query.SetMaxResults(1);

            return query.UniqueResult<Log>();
        }
    }
}
