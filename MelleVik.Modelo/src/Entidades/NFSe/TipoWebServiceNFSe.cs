/*
 * Names the NFS-e web service operations as integer enum values. The first ten take 0 through 9
 * implicitly, and each later name either has a fixed number or aliases an earlier member. Aliases
 * compare equal to their target, so EnvioLote == RecepcaoLoteAssincrono holds and both are stored
 * as 2.
 */
namespace MelleVik.Modelo.Entidades.NFSe
{
    public enum TipoWebServiceNFSe
    {
        Indefinido,
        RecepcaoLoteSincrono,
        RecepcaoLoteAssincrono,
        ConsultarLote,
        Cancelamento,
        ConsultaProtocolo,
        StatusServico,
        GerarNFse,
        ImprimirNFSe,
        ConsultarSituacaoLote,
        // Valores acrescentados (nunca renumerar): nomes usados pelas outras partes.
        ConsultaGinfes = 10,
        ConsultaNota = 11,
        ConsultaSeqRps = 12,
        ConsultarNFSe = 13,
        EnvioLoteUnico = 14,
        // Sinônimos (mesmo valor) dos nomes que as outras partes usam.
        CONSULTAR_LOTE_RPS_ENVIO = ConsultarLote,
        CONSULTAR_SITUACAO_LOTE_RPS_ENVIO = ConsultarSituacaoLote,
        NFSeConsultaSituacaoLoteRPS = ConsultarSituacaoLote,
        SOLICITAR_STATUS_PROCESSAMENTO_LOTE = ConsultarSituacaoLote,
        CancelarNFSe = Cancelamento,
        CancelarNFe = Cancelamento,
        ConsultaRPS = ConsultaProtocolo,
        EnvioLote = RecepcaoLoteAssincrono,
        NFSeEnvioLote = RecepcaoLoteAssincrono,
        RecepcionarAssincrono = RecepcaoLoteAssincrono,
        GerarNota = GerarNFse,
        GerarNotaSincrono = GerarNFse,
        NotaEspecifica = GerarNFse,
        NFSeEnvioLoteSincronoSeiva = RecepcaoLoteSincrono,
        Recepcionar = RecepcaoLoteSincrono,
        Sincrono = RecepcaoLoteSincrono,
        /// <summary>
        /// NFSeNull and Nenhum both equal Indefinido, value 0, which is also the value an
        /// unassigned field of this type holds.
        /// </summary>
        NFSeNull = Indefinido,
        Nenhum = Indefinido
    }
}
