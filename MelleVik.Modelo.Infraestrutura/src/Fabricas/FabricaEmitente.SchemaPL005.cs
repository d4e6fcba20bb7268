/*
 * Creates each new Emitente with VersaoSchema already set to PL_005, so callers need not set it.
 */
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Fabricas;

namespace MelleVik.Modelo.Infraestrutura.Fabricas
{
    public class FabricaEmitente : IFabricaEmitente
    {
        public Emitente ObterEntidade()
        {
            return new Emitente { VersaoSchema = VersaoSchema.PL_005 };
        }
    }
}
