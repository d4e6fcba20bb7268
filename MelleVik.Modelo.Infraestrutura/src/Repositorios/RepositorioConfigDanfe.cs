using NHibernate;
using NHibernate.Criterion;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Repositorios;
using System;

namespace MelleVik.Modelo.Infraestrutura.Repositorios
{
    /// <summary>
    /// RepositórioConfigDanfe - responsável por assuntos referentes a entidade ConfiguracaoDanfe
    /// </summary>
    public class RepositorioConfigDanfe : RepositorioBase<ConfiguracaoDanfe>, IRepositorioConfigDanfe
    {
        public RepositorioConfigDanfe(ISession session)
            : base(session)
        {
        }

        /// <summary>
        /// Método que retorna uma instância de ConfiguracaoDanfe a partir do nome
        /// </summary>
        /// <param name="nome">Nome.</param>
        /// <returns>Retorna uma instância de ConfiguracaoDanfe</returns>
        public ConfiguracaoDanfe ObterPorNome(string nome)
        {
            // SetMaxResults(1) caps the fetch at one row. UniqueResult then returns one match, or
            // null when no configuration has this name, and never throws on duplicate names.
            var query = base.Session.CreateCriteria(typeof(ConfiguracaoDanfe));
            query.Add(Restrictions.Eq("NomeConfiguracao", nome));
            query.SetMaxResults(1);
            return query.UniqueResult<ConfiguracaoDanfe>();
        }

        /// <summary>
        /// Método para excluir uma instância de Configurações DANFE
        /// </summary>
        /// <param name="config">Instância de ConfiguracaoDanfe</param>
        public new void Excluir(ConfiguracaoDanfe config)
        {
            // The delete is refused while any Emitente still points at this configuration. This
            // method hides the base Excluir with new, so a call made through a RepositorioBase
            // reference skips the check.
            var repEmitente = new RepositorioEmitente(Session);
            if (repEmitente.VerificaEmitenteComEstaConfiguracao(config))
                throw new ApplicationException("Existe Emitente com esta configuração selecionada. Configuração não pode ser excluída.");
            else
                base.Excluir(config);
        }
    }
}
