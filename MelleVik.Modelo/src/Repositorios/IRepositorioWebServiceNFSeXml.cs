/*
 * Finds NFS-e XML web service entries by environment, system, operation and IBGE city code,
 * returning one entry or a list. Schema is optional and defaults to null. Other calls list entries
 * by fewer keys, and AtualizarListaWebService takes no arguments and returns a list.
 */
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using System.Collections.Generic;


namespace MelleVik.Modelo.Repositorios
{
    public interface IRepositorioWebServiceNFSeXml : IRepositorioBase<WebServiceNFSeXml>
    {
        WebServiceNFSeXml ObterWebService(TipoAmbiente ambiente, EnumTipoSistema tipoSistema, TipoWebServiceNFSe tipoWebService, string codIbge, string schema = null);
        IList<WebServiceNFSeXml> ListarWebServices(TipoAmbiente ambiente, EnumTipoSistema sistema, TipoWebServiceNFSe webService, string codIbge, string schema = null);
        IList<WebServiceNFSeXml> ObterListaWebService(TipoAmbiente ambiente, EnumTipoSistema tipoSistema, TipoWebServiceNFSe tipoWebService);
        IList<WebServiceNFSeXml> ObterListaWebService(TipoAmbiente ambiente, EnumTipoSistema tipoSistema);
        IList<WebServiceNFSeXml> AtualizarListaWebService();
    }
}
