/*
 * Looks up NFS-e web services by system type, environment and operation. The ObterPorTipo
 * overloads return either a single entry or a list depending on which keys are passed, and
 * ObterWebServices lists matches for all three keys.
 */
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using System.Collections.Generic;


namespace MelleVik.Modelo.Repositorios
{
    public interface IRepositorioWebServiceNFSe: IRepositorioBase<WebServiceNFSe>
    {
        WebServiceNFSe ObterPorTipo(EnumTipoSistema tipoSistema, TipoAmbiente tipoAmbiente, TipoWebServiceNFSe tipoWebService);
        IList<WebServiceNFSe> ObterPorTipo(EnumTipoSistema tipoSistema, TipoAmbiente tipoAmbiente);
        /// <summary>
        /// A literal 0 as the second argument converts to both enum types, which makes the call
        /// ambiguous with the overload above.
        /// </summary>
        IList<WebServiceNFSe> ObterPorTipo(EnumTipoSistema tipoSistema, TipoWebServiceNFSe tipoWebService);
        IList<WebServiceNFSe> ObterPorTipo(EnumTipoSistema tipoSistema);
        WebServiceNFSe ObterPorTipo(TipoAmbiente tipoAmbiente, TipoWebServiceNFSe tipoWebService);
        IList<WebServiceNFSe> ObterWebServices(EnumTipoSistema tipoSistema, TipoAmbiente tipoAmbiente, TipoWebServiceNFSe tipoWebService);
    }
}
