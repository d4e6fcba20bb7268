using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Fabricas;

namespace MelleVik.Modelo.Infraestrutura.Fabricas
{
    public class FabricaCertificado : IFabricaCertificado
    {
        public Certificado ObterEntidade()
        {
            // Returns an empty certificate with no defaults set.
            return new Certificado();
        }
    }
}
