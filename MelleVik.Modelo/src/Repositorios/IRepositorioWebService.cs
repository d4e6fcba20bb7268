/*
 * Finds web service endpoints either nationally or for a state string, keyed by environment,
 * service channel, operation and schema version. ObterWebServices lists every match for a state,
 * environment and operation.
 */
using MelleVik.Modelo.Entidades;
using System.Collections.Generic;

namespace MelleVik.Modelo.Repositorios
{
    public interface IRepositorioWebService : IRepositorioBase<WebService>
    {
        WebService ObterWebServiceNacional(TipoAmbiente tipoAmbiente, TipoServico tipoServico, TipoWebService tipoWebService, VersaoSchema versaoSchema);
        WebService ObterWebServiceEstado(string estado, TipoAmbiente tipoAmbiente, TipoServico tipoServico, TipoWebService tipoWebService, VersaoSchema versaoSchema);
        IList<WebService> ObterWebServices(string estado, TipoAmbiente tipoAmbiente, TipoWebService tipoWebService);
    }
}
