using NHibernate;
using NHibernate.Criterion;
using MelleVik.Infraestrutura.Persistencia;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using MelleVik.Modelo.Repositorios;
using System;
using System.Text;

namespace MelleVik.Modelo.Infraestrutura.Repositorios
{
    /// <summary>
    /// Repositório responsável por assuntos relativos a entidade lote
    /// </summary>
    public class RepositorioLoteNFSe : RepositorioBase<LoteNFSe>, IRepositorioLoteNFSe
    {
        /// <summary>
        /// Construtor da classe
        /// </summary>.
        /// <param name="session">ISession.</param>
        public RepositorioLoteNFSe(ISession session) : base(session)
        {
        }

        /// <summary>
        /// Método que retorna uma instância de Lote a partir do número do recibo
        /// </summary>
        /// <param name="numeroRecibo">Número do Recibo.</param>
        /// <param name="emitente">Instância do Emitente</param>
        /// <returns>Retorna um objeto do tipo Lote</returns>
        public LoteNFSe ObterPorNumeroRecibo(Emitente emitente, string numeroRecibo)
        {
            // The receipt number is already text here and is compared as given. UniqueResult
            // throws if the issuer has two batches with it.
            var query = base.Session.CreateCriteria(typeof(LoteNFSe));
            query.Add(Restrictions.Eq("NumeroRecibo", numeroRecibo));
            query.Add(Restrictions.Eq("Emitente", emitente));
            return query.UniqueResult<LoteNFSe>();
        }

	    /// <summary>
	    /// Método que retorna uma instância de NotaFiscal a partir da chave de acesso e do número do protocolo
	    /// </summary>
	    /// <param name="chaveAcesso">Chave de acesso da nota fiscal</param>
	    /// <param name="numeroProtocolo">Número do protocolo</param>
	    /// <returns>Retorna uma instância de NotaFiscal a partir dos parâmetros passados.</returns>
	    public NotaFiscalServico ObterNotaEspecifica(string chaveAcesso, long numeroProtocolo)
        {
            // Returns null on no match. Two notes with the same key and protocol make UniqueResult
            // throw.
            var query = base.Session.CreateCriteria(typeof(NotaFiscalServico));
            query.Add(Restrictions.Eq("ChaveAcesso", chaveAcesso));
            query.Add(Restrictions.Eq("NumeroProtocolo", numeroProtocolo));
            return query.UniqueResult<NotaFiscalServico>();
        }

        /// <summary>
        /// The join to Lote limits the search to this issuer's batches. Descending Id with Take(1)
        /// gives SingleOrDefault at most one row: the highest Id, or null when nothing matches.
        /// </summary>
        public NotaFiscalServico ObterNotaEspecifica(Emitente emitente, int numeroNota, string numeroProtocolo)
        {
            try
            {
                LoteNFSe loteQuery = null;

                var consulta = base.Session.QueryOver<NotaFiscalServico>()
                    .JoinAlias(x => x.Lote, () => loteQuery)
                    .Where(x => x.NumeroNota == numeroNota)
                    .And(x => x.NumeroProtocolo == numeroProtocolo)
                    .And(() => loteQuery.Emitente.Id == emitente.Id)
                    .OrderBy(x => x.Id).Desc.Take(1);
                return consulta.SingleOrDefault();
            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format("{0}{1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : ex.StackTrace));
            }
        }

        /// <summary>
        /// Protocol alone, scoped to the issuer. When a protocol repeats, the highest Id wins.
        /// </summary>
        public NotaFiscalServico ObterNotaEspecifica(Emitente emitente, string numeroProtocolo)
        {
            try
            {
                LoteNFSe loteQuery = null;
                var consulta = base.Session.QueryOver<NotaFiscalServico>()
                    .JoinAlias(x => x.Lote, () => loteQuery)
                    .Where(x => x.NumeroProtocolo == numeroProtocolo)
                    .And(() => loteQuery.Emitente.Id == emitente.Id)
                    .OrderBy(x => x.Id).Desc.Take(1);
                return consulta.SingleOrDefault();
            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format("{0}{1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : ex.StackTrace));
            }
        }

        /// <summary>
        /// Método que consulta a nota a partir do número do RPS e da Série
        /// </summary>
        /// <param name="emitente">Instância do emitente</param>
        /// <param name="numeroRps">Número do RPS</param>
        /// <param name="serie">Série do RPS</param>
        /// <returns>Retorna o número de nota fiscal a partir dos parâmetros passados</returns>
        public NotaFiscalServico ObterNotaFiscal(Emitente emitente, int numeroRps, string serie)
        {
            // RPS number and series, scoped to the issuer. Unlike the overloads above, errors here
            // are not wrapped.
            LoteNFSe loteQuery = null;

            var consulta = base.Session.QueryOver<NotaFiscalServico>()
                .JoinAlias(x => x.Lote, () => loteQuery)
                .Where(x => x.NumeroRps == numeroRps)
                .And(x => x.Serie == serie)
                .And(() => loteQuery.Emitente.Id == emitente.Id)
                .OrderBy(x => x.Id).Desc.Take(1);
            return consulta.SingleOrDefault();
        }

        /// <summary>
        /// The note number is scoped to the issuer. The highest Id is returned, or null when
        /// nothing matches.
        /// </summary>
        public NotaFiscalServico ObterNotaEspecifica(Emitente emitente, int numeroNota)
        {
            LoteNFSe loteQuery = null;
            var consulta = base.Session.QueryOver<NotaFiscalServico>()
                .JoinAlias(x => x.Lote, () => loteQuery)
                .Where(x => x.NumeroNota == numeroNota)
                .And(() => loteQuery.Emitente.Id == emitente.Id)
                .OrderBy(x => x.Id).Desc.Take(1);
            return consulta.SingleOrDefault();
        }

        public void ChecarIntegridadeTabelas()
        {
            var sql = new StringBuilder();
            // Runs only on SQL Server, outside any transaction. The INFORMATION_SCHEMA guard adds
            // DataHora only when it is missing, so repeated runs change nothing.
            if (NHibernateHelper.Tipo == TipoBanco.SqlServer)
            {
                sql.AppendLine("IF NOT EXISTS (Select 1 from INFORMATION_SCHEMA.Columns ");
                sql.AppendLine("                Where TABLE_NAME = 'LoteNFSe'");
                sql.AppendLine("                  and COLUMN_NAME = 'DataHora')");
                sql.AppendLine("   BEGIN");
                sql.AppendLine("     ALTER TABLE LoteNFSe");
                sql.AppendLine("     ADD DataHora DateTime");
                sql.AppendLine("   END");

                var consultaSql = base.Session.CreateSQLQuery(sql.ToString());
                consultaSql.ExecuteUpdate();
            }
        }
    }
}
