using System.Collections.Generic;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;

namespace MelleVik.Modelo.Repositorios
{
    /// <summary>
    /// Interface de repositorio do webservice para métodos não implementados na base.
    /// </summary>
    public interface IRepositorioWebServiceNFSe : IRepositorioBase<WebServiceNFSe>
    {
        /// <summary>
        /// The single-result overload expects one endpoint per system, environment and operation.
        /// </summary>
        WebServiceNFSe ObterPorTipo(EnumTipoSistema tipoSistema, TipoAmbiente tipoAmbiente,
            TipoWebServiceNFSe tipoWebService);

        /// <summary>
        /// Partial-filter overloads return every matching endpoint.
        /// </summary>
        IList<WebServiceNFSe> ObterPorTipo(EnumTipoSistema tipoSistema, TipoAmbiente tipoAmbiente);

        IList<WebServiceNFSe> ObterPorTipo(EnumTipoSistema tipoSistema, TipoWebServiceNFSe tipoWebService);

        IList<WebServiceNFSe> ObterPorTipo(EnumTipoSistema tipoSistema);

        /// <summary>
        /// This overload ignores the system, so it matches endpoints across all systems.
        /// </summary>
        WebServiceNFSe ObterPorTipo(TipoAmbiente tipoAmbiente, TipoWebServiceNFSe tipoWebService);

        /// <summary>
        /// The list-returning variant uses the same three filters as ObterPorTipo.
        /// </summary>
        IList<WebServiceNFSe> ObterWebServices(EnumTipoSistema tipoSistema, TipoAmbiente tipoAmbiente,
            TipoWebServiceNFSe tipoWebService);
    }
}
