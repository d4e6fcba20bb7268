namespace MelleVik.Modelo.Entidades.NFSe
{
    /// <summary>
    /// Numeric values may be persisted, so existing numbers must not be renumbered.
    /// </summary>
    public enum TipoWebServiceNFSe
    {
        Indefinido = 0,
        RecepcaoLoteSincrono = 1,
        RecepcaoLoteAssincrono = 2,
        ConsultarLote = 3,
        Cancelamento = 4,
        ConsultaProtocolo = 5,
        StatusServico = 6,
        GerarNFse = 7,
        ImprimirNFSe = 8
    }
}
