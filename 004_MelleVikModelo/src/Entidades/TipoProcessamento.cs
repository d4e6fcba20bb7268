namespace MelleVik.Modelo.Entidades
{
    /// <summary>
    /// Values are explicit; Sincrono is 0 and what an unset value holds.
    /// </summary>
    public enum TipoProcessamento
    {
        Sincrono = 0,
        Assincrono = 1,
        GerarNFSe = 2,
        LinkImpressao = 3
    }
}
