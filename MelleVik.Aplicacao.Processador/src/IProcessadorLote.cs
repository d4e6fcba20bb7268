/*
 * Declares the contract that turns a batch XML string into a Lote.
 */
using MelleVik.Modelo.Entidades;

namespace MelleVik.Aplicacao.Processador
{
    public interface IProcessadorLote
    {
        Lote ObterLote(string xmlLote);
    }
}
