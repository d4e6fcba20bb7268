using NHibernate;
using NHibernate.Criterion;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Repositorios;
using System;

namespace MelleVik.Modelo.Infraestrutura.Repositorios
{
    /// <summary>
    /// RepositórioConfigDanfse - responsável por assuntos referentes a entidade ConfiguracaoDanfse
    /// </summary>
    public class RepositorioConfigDanfse : RepositorioBase<ConfiguracaoDanfse>, IRepositorioConfigDanfse
    {
        public RepositorioConfigDanfse(ISession session)
            : base(session)
        {
        }

        /// <summary>
        /// Método que retorna uma instância de ConfiguracaoDanfse a partir do nome
        /// </summary>
        /// <param name="nome">Nome.</param>
        /// <returns>Retorna uma instância de ConfiguracaoDanfse</returns>
        public ConfiguracaoDanfse ObterPorNome(string nome)
        {
            // SetMaxResults(1) caps the fetch at one row. UniqueResult then returns one match, or
            // null when none has this name, and never throws on duplicates.
            var query = base.Session.CreateCriteria(typeof(ConfiguracaoDanfse));
            query.Add(Restrictions.Eq("NomeConfiguracao", nome));
            query.SetMaxResults(1);
            return query.UniqueResult<ConfiguracaoDanfse>();
        }

        /// <summary>
        /// Método para excluir uma instância de ConfiguracaoDanfse
        /// </summary>
        /// <param name="config">Instância de ConfiguracaoDanfse</param>
        public new void Excluir(ConfiguracaoDanfse config)
        {
            // The delete is blocked while an Emitente references this configuration, and the
            // ConfiguracaoDanfse overload of the check is used. Because this hides the base method
            // with new, calls through the base type skip the check.
            var repEmitente = new RepositorioEmitente(Session);
            if (repEmitente.VerificaEmitenteComEstaConfiguracao(config))
                throw new ApplicationException("Existe Emitente com esta configuração selecionada. Configuração não pode ser excluída.");
            else
                base.Excluir(config);
        }
    }
}
