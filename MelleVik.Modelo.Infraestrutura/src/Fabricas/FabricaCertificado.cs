/*
 * Builds a blank Certificado through IFabricaCertificado, without setting any of its properties.
 */
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Fabricas;

namespace MelleVik.Modelo.Infraestrutura.Fabricas
{
    public class FabricaCertificado : IFabricaCertificado
    {
        public Certificado ObterEntidade()
        {
            return new Certificado();
        }
    }
}
