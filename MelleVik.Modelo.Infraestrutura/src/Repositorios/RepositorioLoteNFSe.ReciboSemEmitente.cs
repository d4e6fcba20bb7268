/*
 * Looks up NFSe batches and service invoices through an NHibernate session handed to the base
 * repository. Exact-match lookups use the Criteria API, and emitter-scoped lookups use QueryOver
 * joined to the invoice's batch, keeping only the newest match by Id.
 */
using System;
using System.Linq;
using MelleVik.Modelo.Entidades.NFSe;
using MelleVik.Infraestrutura.Persistencia;
using NHibernate;
using NHibernate.Criterion;
using MelleVik.Modelo.Repositorios;

namespace MelleVik.Modelo.Infraestrutura.Repositorios
{
    public class RepositorioLoteNFSe : RepositorioBase<LoteNFSe>, IRepositorioLoteNFSe
    {
        public RepositorioLoteNFSe(NHibernate.ISession session)
            : base(session)
        {
        }

        public LoteNFSe ObterPorNumeroRecibo(string numeroRecibo)
        {
            ICriteria crit = Session.CreateCriteria(typeof(LoteNFSe));
            crit.Add(Restrictions.Eq("NumeroRecibo", numeroRecibo));
            // UniqueResult gives null when nothing matches and throws when more than one row
            // matches the receipt number.
            return crit.UniqueResult<LoteNFSe>();
        }

        public NotaFiscalServico ObterNotaEspecifica(string chaveAcesso, long numeroProtocolo)
        {
            ICriteria crit = Session.CreateCriteria(typeof(NotaFiscalServico));
            crit.Add(Restrictions.Eq("ChaveAcesso", chaveAcesso));
            crit.Add(Restrictions.Eq("NumeroProtocolo", numeroProtocolo));
            // Both the access key and the protocol number must match, and the same single-row rule
            // applies.
            return crit.UniqueResult<NotaFiscalServico>();
        }
        public NotaFiscalServico ObterNotaEspecifica(MelleVik.Modelo.Entidades.Emitente emitente, int numeroNota, string numeroProtocolo)
        {
            try
            {
                // The null variable is only an alias for the joined batch, so the join can filter
                // on its emitter. It is never dereferenced.
                LoteNFSe loteQuery = null;

                return this.Session
                    .QueryOver<NotaFiscalServico>()
                    .JoinAlias(x => x.Lote, () => loteQuery)
                    .Where(x => x.NumeroNota == numeroNota)
                    .And(x => x.NumeroProtocolo == long.Parse(numeroProtocolo))
                    .And(() => loteQuery.Emitente.Id == emitente.Id)
                    .OrderBy(x => x.Id).Desc
                    .Take(1)
                    .SingleOrDefault();
            }
            catch (Exception e)
            {
                // The new exception carries only text: the message joined with the inner message,
                // or with the stack trace when there is no inner exception.
                throw new ApplicationException(string.Format("{0}{1}", e.Message, e.InnerException != null ? e.InnerException.Message : e.StackTrace));
            }
        }

        /// <summary>
        /// Matches on RPS number and series within the emitter's batches, using the same
        /// newest-by-Id rule.
        /// </summary>
        public NotaFiscalServico ObterNotaFiscal(MelleVik.Modelo.Entidades.Emitente emitente, int numeroRps, string serie)
        {
            LoteNFSe loteQuery = null;
            return this.Session
                   .QueryOver<NotaFiscalServico>()
                   .JoinAlias(x => x.Lote, () => loteQuery)
                   .Where(x => x.NumeroRps == numeroRps)
                   .And(x => x.Serie == serie)
                   .And(() => loteQuery.Emitente.Id == emitente.Id)
                   .OrderBy(x => x.Id).Desc
                   .Take(1)
                   .SingleOrDefault();
        }
        /// <summary>
        /// Matches on invoice number alone, and any exception passes through unwrapped.
        /// </summary>
        public NotaFiscalServico ObterNotaEspecifica(MelleVik.Modelo.Entidades.Emitente emitente, int numeroNota)
        {
            LoteNFSe loteQuery = null;
            return this.Session
                   .QueryOver<NotaFiscalServico>()
                   .JoinAlias(x => x.Lote, () => loteQuery)
                   .Where(x => x.NumeroNota == numeroNota)
                   .And(() => loteQuery.Emitente.Id == emitente.Id)
                   .OrderBy(x => x.Id).Desc
                   .Take(1)
                   .SingleOrDefault();
        }
    }
}
