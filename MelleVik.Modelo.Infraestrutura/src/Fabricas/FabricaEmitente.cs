/*
 * Builds new Emitente entities, with the schema version preset, through the IFabricaEmitente
 * factory interface.
 */
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Fabricas;

namespace MelleVik.Modelo.Infraestrutura.Fabricas
{
    public class FabricaEmitente : IFabricaEmitente
    {
        /// <summary>
        /// Each call returns a fresh instance, so callers never share one.
        /// </summary>
        public Emitente ObterEntidade()
        {
            // New issuers always start at VersaoSchema.Versao310.
            return new Emitente
            {
                VersaoSchema = VersaoSchema.Versao310
            };
        }
    }
}
