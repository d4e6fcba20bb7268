using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Fabricas;

namespace MelleVik.Modelo.Infraestrutura.Fabricas
{
    public class FabricaWebService : IFabricaWebService
    {
        public WebService ObterEntidade()
        {
            return new WebService {TipoAmbiente = TipoAmbiente.Todos, TipoWebService = TipoWebService.Todos};
        }
    }
}
