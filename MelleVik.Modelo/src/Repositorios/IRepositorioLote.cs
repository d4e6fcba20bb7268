/*
 * Lot repository that adds lookups of a lot by emitter and long receipt number. It also finds
 * single notes by access key, by key plus receipt, or by number, series, emitter and web service.
 */
using MelleVik.Modelo.Entidades;

namespace MelleVik.Modelo.Repositorios
{
    public interface IRepositorioLote : IRepositorioBase<Lote>
    {
        Lote ObterPorNumeroRecibo(Emitente emitente, long numeroRecibo);
        NotaFiscal ObterNotaEspecifica(string chaveAcesso, long numeroRecibo);
        NotaFiscal ObterNotaEspecifica(string chaveAcesso);
        NotaFiscal ObterNotaEspecificaAutorizada(string chaveAcesso);
        NotaFiscal ObterNotaEspecificaPorNumero(int numNota, int serie, Emitente emitente, WebService webService);
        bool VerificaSeEmitentePossuiNotas(Emitente emitente);
    }
}
