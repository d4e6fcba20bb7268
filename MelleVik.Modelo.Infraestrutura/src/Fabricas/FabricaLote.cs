/*
 * Builds a new Lote through IFabricaLote, with its StatusLote preset to Criado.
 */
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Fabricas;

namespace MelleVik.Modelo.Infraestrutura.Fabricas
{
    public class FabricaLote : IFabricaLote
    {
        public Lote ObterEntidade()
        {
            return new Lote { StatusLote = StatusLote.Criado };
        }
    }
}
