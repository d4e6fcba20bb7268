/*
 * Creates each new NotaFiscal with StatusNota preset to NaoEnviada, returning a fresh instance on
 * every call.
 */
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Fabricas;

namespace MelleVik.Modelo.Infraestrutura.Fabricas
{
    public class FabricaNotaFiscal : IFabricaNotaFiscal
    {
        public NotaFiscal ObterEntidade()
        {
            return new NotaFiscal { StatusNota = StatusNota.NaoEnviada };
        }
    }
}
