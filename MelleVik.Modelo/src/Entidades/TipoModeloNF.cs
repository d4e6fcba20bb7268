namespace MelleVik.Modelo.Entidades
{
    /// <summary>
    /// Values are the model codes, so casting 55 gives NFe; unlisted numbers cast to unnamed
    /// values.
    /// </summary>
    public enum TipoModeloNF
    {
        Indefinido = 0,
        NFe = 55,
        NFCe = 65,
        CTe = 57,
        // Sinônimos (mesmo valor) dos nomes que as outras partes usam.
        G65 = NFCe,
        ModeloNFCe = NFCe,
        NFCE = NFCe,
        Nfce = NFCe,
        NFE = NFe,
        Nfe = NFe,
        NotaFiscalModelo55 = NFe,
        modelo_55 = NFe
    }
}
