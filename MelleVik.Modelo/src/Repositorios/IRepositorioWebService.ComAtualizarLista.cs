using System.Collections.Generic;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Modelo.Repositorios
{
    /// <summary>
    /// Interface de repositorio do webservice para métodos não implementados na base.
    /// </summary>
    public interface IRepositorioWebService : IRepositorioBase<WebService>
    {
        /// <summary>
        /// Busca o webservice no banco de dados tento como referencia os tipos fornecidos
        /// </summary>
        /// <param name="tipoAmbiente">Ambiente que será transmitido</param>
        /// <param name="tipoServico">Tipo de servico</param>
        /// <param name="tipoWebService">o tipo de WebService utilizado</param>
        /// <param name="versaoSchema">Versão do Schema utilizado</param>
        /// <returns>Um objeto do tipo WebService</returns>
        WebService ObterWebServiceNacional(TipoAmbiente tipoAmbiente, TipoServico tipoServico,
                                           TipoWebService tipoWebService, VersaoSchema versaoSchema);

        /// <summary>
        /// Busca o webservice por estado no banco de dados tento como referencia os tipos fornecidos
        /// </summary>
        /// <param name="estado">SIGLA do estado</param>
        /// <param name="tipoAmbiente">Ambiente que será transmitido</param>
        /// <param name="tipoServico">Tipo de servico</param>
        /// <param name="tipoWebService">o tipo de WebService utilizado</param>
        /// <param name="versaoSchema">Versão do Schema utilizado</param>
        /// <returns>Um objeto do tipo WebService</returns>
        WebService ObterWebServiceEstado(string estado, TipoAmbiente tipoAmbiente, TipoServico tipoServico,
                                           TipoWebService tipoWebService, VersaoSchema versaoSchema);

        /// <summary>
        /// Retorna os webservices que atende as especificações informadas
        /// </summary>
        /// <param name="estado">Sigla do Estado</param>
        /// <param name="tipoAmbiente">Ambiente de transmissão</param>
        /// <param name="tipoWebService">Tipo de WebService</param>
        IList<WebService> ObterWebServices(string estado, TipoAmbiente tipoAmbiente, TipoWebService tipoWebService);

        /// <summary>
        /// Monta uma lista de Webservice de acordo com os arquivos de configuração
        /// razed no projeto
        /// </summary>
        /// <returns>Uma lista de Webservice</returns>
        IList<WebService> AtualizarListaWebService();
    }
}
