/*
 * Factory contract for Certificado, adding no members to IFabricaBase<Certificado>.
 */
using MelleVik.Modelo.Entidades;

namespace MelleVik.Modelo.Fabricas
{
    public interface IFabricaCertificado : IFabricaBase<Certificado>
    {
    }
}
