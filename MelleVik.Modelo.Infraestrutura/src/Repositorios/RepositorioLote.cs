using NHibernate;
using NHibernate.Criterion;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Repositorios;
using System;
using System.Text;

namespace MelleVik.Modelo.Infraestrutura.Repositorios
{
    /// <summary>
    /// Repositório responsável por assuntos relativos a entidade lote
    /// </summary>
    public class RepositorioLote : RepositorioBase<Lote>, IRepositorioLote
    {
        /// <summary>
        /// Construtor da classe
        /// </summary>.
        /// <param name="session">ISession.</param>
        public RepositorioLote(ISession session) : base(session)
        {
        }

        /// <summary>
        /// Método que retorna uma instância de Lote a partir do número do recibo
        /// </summary>
        /// <param name="numeroRecibo">Número do Recibo.</param>
        /// <param name="emitente">Instância do Emitente</param>
        /// <returns>Retorna um objeto do tipo Lote</returns>
        public Lote ObterPorNumeroRecibo(Emitente emitente, long numeroRecibo)
        {
            // NumeroRecibo is compared as text, so the long goes through ToString. With no row
            // cap, UniqueResult throws if the issuer has two batches with this receipt.
            var query = base.Session.CreateCriteria(typeof(Lote));
            query.Add(Restrictions.Eq("NumeroRecibo", numeroRecibo.ToString()));
            query.Add(Restrictions.Eq("Emitente", emitente));
            return query.UniqueResult<Lote>();
        }

	    /// <summary>
	    /// Método que retorna uma instância de NotaFiscal a partir da chave de acesso e do número do protocolo
	    /// </summary>
	    /// <param name="chaveAcesso">Chave de acesso da nota fiscal</param>
	    /// <param name="numeroProtocolo">Número do protocolo</param>
	    /// <returns>Retorna uma instância de NotaFiscal a partir dos parâmetros passados.</returns>
	    public NotaFiscal ObterNotaEspecifica(string chaveAcesso, long numeroProtocolo)
        {
            // Returns null on no match. More than one note with this key and protocol makes
            // UniqueResult throw.
            var query = base.Session.CreateCriteria(typeof(NotaFiscal));
            query.Add(Restrictions.Eq("ChaveAcesso", chaveAcesso));
            query.Add(Restrictions.Eq("NumeroProtocolo", numeroProtocolo));
            return query.UniqueResult<NotaFiscal>();
        }

		/// <summary>
		/// Método que retorna uma instância de NotaFiscal a partir da chave de acesso
		/// </summary>
		/// <param name="chaveAcesso">Chave de acesso da nota fiscal</param>
		/// <returns>Retorna uma instância de NotaFiscal a partir dos parâmetros passados.</returns>
		public NotaFiscal ObterNotaEspecifica(string chaveAcesso)
		{
			try
			{
				// When a key was stored more than once, descending Id with one row returns the
				// note with the highest Id.
				var query = base.Session.CreateCriteria(typeof(NotaFiscal));
				query.Add(Restrictions.Eq("ChaveAcesso", chaveAcesso));
				query.SetMaxResults(1);
				query.AddOrder(Order.Desc("Id"));
				return query.UniqueResult<NotaFiscal>();
			}
			catch (Exception ex)
			{
				// Errors are wrapped with the inner message, or with the stack trace when there is
				// no inner exception.
				throw new ApplicationException(ex.Message + " " + (ex.InnerException != null ? ex.InnerException.Message : ex.StackTrace));
			}
		}


		/// <summary>
		/// Método que retorna uma instância de NotaFiscal a partir da chave de acesso
		/// </summary>
		/// <param name="chaveAcesso">Chave de acesso da nota fiscal</param>
		/// <returns>Retorna uma instância de NotaFiscal a partir dos parâmetros passados.</returns>
		public NotaFiscal ObterNotaEspecificaAutorizada(string chaveAcesso)
		{
			try
			{
				var query = base.Session.CreateCriteria(typeof(NotaFiscal));
				query.Add(Restrictions.Eq("ChaveAcesso", chaveAcesso));
				// Only notes with a protocol number above zero count. Among those, the highest Id
				// wins.
				query.Add(Restrictions.Gt("NumeroProtocolo", long.Parse("0")));
				query.SetMaxResults(1);
				query.AddOrder(Order.Desc("Id"));
				return query.UniqueResult<NotaFiscal>();
			}
			catch (Exception ex)
			{
				throw new ApplicationException(ex.Message + " " + (ex.InnerException != null ? ex.InnerException.Message : ex.StackTrace));
			}
			
		}
		/// <summary>
		/// Método que retorna uma instância de NotaFiscal a partir do numero e é série
		/// </summary>
		/// <param name="numero">Numero da nota fiscal</param>
		/// <param name="serie">Serie da nota fiscal</param>
		/// <returns>Retorna uma instância de NotaFiscal a partir dos parâmetros passados.</returns>
		public NotaFiscal ObterNotaEspecificaPorNumero(int numero, int serie, Emitente emitente, WebService webService)
		{

			try
			{
				NotaFiscal notaFiscal = null;

				// The batch's TipoWebService value is 17 for the NFC-e model and 1 for every other
				// model.
				var tipoWebService = (webService.TipoModeloNF == TipoModeloNF.ModeloNFCe) ? 17 : 1;

				var sql = new StringBuilder();
				sql.AppendLine("Select NF.IdNotaFiscal ");
				sql.AppendLine("from NotaFiscal NF ");
				sql.AppendLine("left join Lote L on L.IdLote = NF.IdLote ");
				sql.AppendLine(string.Format("Where NF.NumeroDocumento = {0} ", numero));				
				sql.AppendLine(string.Format("  and NF.Serie = '{0}'", serie));
				sql.AppendLine(string.Format("  and L.TipoWebService = {0}", tipoWebService));
				sql.AppendLine(string.Format("  and L.IdEmitente = {0}", emitente.Id));


				// The raw query only finds the Id. The note is then loaded through criteria so it
				// comes back as a mapped entity. UniqueResult on the raw query throws if more than
				// one row matches.
				ISQLQuery consultaSql = base.Session.CreateSQLQuery(sql.ToString());
				object idNota = consultaSql.UniqueResult();

			

				// When no row matches, notaFiscal stays null and is returned as is.
				if (idNota != null)
				{
					int id = Convert.ToInt32(idNota);

					var query = base.Session.CreateCriteria(typeof(NotaFiscal));
					query.Add(Restrictions.Eq("Id", id));

					notaFiscal = query.UniqueResult<NotaFiscal>();
				}

				return notaFiscal;

			}
			catch (Exception ex)
			{
				throw new ApplicationException(ex.Message + " " + (ex.InnerException != null ? ex.InnerException.Message : ex.StackTrace));
			}

		}

		/// <summary>
		/// One Lote row proves the issuer has issued notes, so only one is fetched.
		/// </summary>
		public bool VerificaSeEmitentePossuiNotas(Emitente emitente)
        {
            try
            {
                var query = base.Session.CreateCriteria(typeof(Lote));
                query.Add(Restrictions.Eq("Emitente.Id", emitente.Id));
                query.SetMaxResults(1);
                return query.List<Lote>().Count > 0;
            }
            catch (Exception ex)
            {
                throw new ApplicationException(ex.Message + " " + (ex.InnerException != null ? ex.InnerException.Message : ex.StackTrace));
            }
        }
    }
}
