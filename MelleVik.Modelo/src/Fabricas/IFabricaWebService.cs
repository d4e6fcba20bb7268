using MelleVik.Modelo.Entidades;

namespace MelleVik.Modelo.Fabricas
{
    /// <summary>
    /// Factory contract for WebService, adding no members to IFabricaBase&lt;WebService&gt;.
    /// </summary>
    public interface IFabricaWebService : IFabricaBase<WebService>
    {
    }
}
