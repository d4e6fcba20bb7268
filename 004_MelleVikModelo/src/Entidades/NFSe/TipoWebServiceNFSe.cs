namespace MelleVik.Modelo.Entidades.NFSe
{
    /// <summary>
    /// Indefinido is 0; members count on, ending with ConsultarSituacaoLote at 9.
    /// </summary>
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
        ConsultarSituacaoLote
    }
}
