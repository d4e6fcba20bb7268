using NHibernate;
using NHibernate.Criterion;
using MelleVik.Infraestrutura.Persistencia;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Repositorios;
using System;
using System.Collections.Generic;
using System.Text;

namespace MelleVik.Modelo.Infraestrutura.Repositorios
{
    /// <summary>
    /// Repositório responsável por proceder com as consultas do emitente na base de dados
    /// </summary>
    public class RepositorioEmitente : RepositorioBase<Emitente>, IRepositorioEmitente
    {
        public RepositorioEmitente(ISession session) : base(session)
        {
        }

        /// <summary>
        /// Método para retornar uma entidade tipo Emitente
        /// </summary>
        /// <param name="cnpj">Número do documento CNPJ.</param>
        /// <returns>Retorna uma instância de Emitente</returns>
        public Emitente ObterPorCNPJ(string cnpj)
        {
            // Returns null when no issuer has this CNPJ. With duplicate CNPJs only one row is
            // returned.
            ICriteria query = base.Session.CreateCriteria(typeof(Emitente));
            query.Add(Restrictions.Eq("CNPJ", cnpj));
            query.SetMaxResults(1);
            return query.UniqueResult<Emitente>();
        }

        /// <summary>
        /// Método para excluir uma instância de Emitente
        /// </summary>
        /// <param name="emitente">Entidade Emitente.</param>
        public new void Excluir(Emitente emitente)
        {
            // Any Lote belonging to this issuer blocks the delete. The check runs before the base
            // delete opens its transaction.
            var repLote = new RepositorioLote(Session);
            if (repLote.VerificaSeEmitentePossuiNotas(emitente))
                throw new ApplicationException("O emitente já emitiu notas e não pode ser excluído.");
            else
                base.Excluir(emitente);
        }

        /// <summary>
        /// Método que ora retorno uma coleção de certificados.
        /// </summary>
        /// <returns>Retorna uma coleção de certificados.</returns>
        public IList<Certificado> ObterTodosCertificados()
        {
            var query = base.Session.CreateCriteria(typeof(Certificado));
            return query.List<Certificado>();
        }

        /// <summary>
        /// Método que cria os campos necessários para as configurações de DANFE e DANFSE
        /// </summary>
        public void CriarCamposConfiguracaoDanfe()
        {


           var sql = new StringBuilder();
            if(NHibernateHelper.Tipo == TipoBanco.Firebird)
                sql.Append("Select FIRST 1 from Emitente");
        }

        /// <summary>
        /// Método que verifica se existe emitente com esta configuração
        /// </summary>
        /// <param name="config">Instância de ConfiguracaoDanfe</param>
        /// <returns>Retorna verdadeiro caso exista emitente com esta configuração</returns>
        public bool VerificaEmitenteComEstaConfiguracao(ConfiguracaoDanfe config)
        {
            try
            {
                // Fetching one row is enough to answer yes or no.
                var query = base.Session.CreateCriteria(typeof(Emitente));
                query.Add(Restrictions.Eq("ConfigDanfe.Id", config.Id));
                query.SetMaxResults(1);
                return query.List<Emitente>().Count > 0;
            }
            catch (Exception ex)
            {
                // Query errors reach the caller as ApplicationException, the same type used for
                // the in-use refusal, with the inner message appended.
                throw new ApplicationException(string.Format("{0}{1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : string.Empty));
            }
        }

        /// <summary>
        /// C# picks this overload from the argument's static type, which is how
        /// RepositorioConfigDanfse.Excluir reaches it.
        /// </summary>
        public bool VerificaEmitenteComEstaConfiguracao(ConfiguracaoDanfse configNFSe)
        {
            try
            {
                var query = base.Session.CreateCriteria(typeof(Emitente));
                query.Add(Restrictions.Eq("ConfigDanfse.Id", configNFSe.Id));
                query.SetMaxResults(1);
                return query.List<Emitente>().Count > 0;
            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format("{0}{1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : string.Empty));
            }
        }
    }
}
