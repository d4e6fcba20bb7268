/*
 * Creates each new Lote with StatusLote already set to Aberto.
 */
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Fabricas;

namespace MelleVik.Modelo.Infraestrutura.Fabricas
{
    public class FabricaLote : IFabricaLote
    {
        public Lote ObterEntidade()
        {
            return new Lote {StatusLote = StatusLote.Aberto};
        }
    }
}
