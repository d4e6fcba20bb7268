using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Fabricas;

namespace MelleVik.Modelo.Infraestrutura
{
    /// <summary>
    /// Fábrica geradora de instâncias de DownloadNota
    /// </summary>
    public class FabricaDownloadNota : IFabricaDownloadNota
    {
        /// <summary>
        /// Método que cria uma instância do tipo DownloadNota
        /// </summary>
        /// <returns>Retorna um objeto do tipo DownloadNota</returns>
        public DownloadNota ObterEntidade()
        {
            // Every call returns a new instance, so callers never share state through this
            // factory.
            return new DownloadNota();
        }
    }
}
