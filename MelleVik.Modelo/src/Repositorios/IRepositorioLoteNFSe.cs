/*
 * NFS-e lot repository that finds lots by emitter and string receipt. It finds service notes by
 * number, by protocol, by both, or by document number and series.
 */
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;


namespace MelleVik.Modelo.Repositorios
{
    public interface IRepositorioLoteNFSe : IRepositorioBase<LoteNFSe>
    {
        LoteNFSe ObterPorNumeroRecibo(Emitente emitente, string numeroRecibo);
        NotaFiscalServico ObterNotaEspecifica(Emitente emitente, int numeroNota, string numeroProtocolo);
        NotaFiscalServico ObterNotaFiscal(Emitente emitente, int numeroDocumento, string serie);
        NotaFiscalServico ObterNotaEspecifica(Emitente emitente, int numeroNota);
        /// <summary>
        /// With a second argument, an int selects the number overload above and a string selects
        /// this one.
        /// </summary>
        NotaFiscalServico ObterNotaEspecifica(Emitente emitente, string numeroProtocolo);
        void ChecarIntegridadeTabelas();
    }
}
