using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Fabricas;

namespace MelleVik.Modelo.Infraestrutura
{
    public class FabricaDownloadNota : IFabricaDownloadNota
    {
        public DownloadNota ObterEntidade()
        {
            // Returns an empty download record with no defaults set.
            return new DownloadNota();
        }
    }
}
