/*
 * Builds a new NotaFiscal through IFabricaNotaFiscal, with its StatusNota preset to Criada before
 * returning it.
 */
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Fabricas;

namespace MelleVik.Modelo.Infraestrutura.Fabricas
{
    public class FabricaNotaFiscal : IFabricaNotaFiscal
    {
        public NotaFiscal ObterEntidade()
        {
            return new NotaFiscal { StatusNota = StatusNota.Criada };
        }
    }
}
