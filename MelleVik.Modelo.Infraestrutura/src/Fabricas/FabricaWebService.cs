/*
 * Builds a new WebService through IFabricaWebService, with both TipoAmbiente and TipoWebService
 * set to Nenhum, so no environment or service type is assigned yet.
 */
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Fabricas;

namespace MelleVik.Modelo.Infraestrutura.Fabricas
{
    public class FabricaWebService : IFabricaWebService
    {
        public WebService ObterEntidade()
        {
            return new WebService
                         {
                             TipoAmbiente = TipoAmbiente.Nenhum,
                             TipoWebService = TipoWebService.Nenhum
                         };
        }
    }
}
