/*
 * Declares lookups for service-invoice lots by receipt, and for their notes by emitter combined
 * with note number, protocol, or document number and series.
 */
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;

namespace MelleVik.Modelo.Repositorios
{
    /// <summary>
    /// Interface de repositorio do lote para métodos não implementados na base.
    /// </summary>
    public interface IRepositorioLoteNFSe : IRepositorioBase<LoteNFSe>
    {
        LoteNFSe ObterPorNumeroRecibo(string numeroRecibo);

        NotaFiscalServico ObterNotaEspecifica(Emitente emitente, int numeroNota, string numeroProtocolo);

        NotaFiscalServico ObterNotaFiscal(Emitente emitente, int numeroDocumento, string serie);

        NotaFiscalServico ObterNotaEspecifica(Emitente emitente, int numeroNota);

        /// <summary>
        /// The protocol is passed as a string here, while NotaFiscalServico stores NumeroProtocolo
        /// as a long.
        /// </summary>
        NotaFiscalServico ObterNotaEspecifica(Emitente emitente, string numeroProtocolo);
    }
}
