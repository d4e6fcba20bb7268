namespace MelleVik.Modelo.Entidades
{
    /// <summary>
    /// Implicit numbering from Padrao = 0 makes Personalizado 1 and PadraoModII 2.
    /// </summary>
    public enum TipoLayoutDanfse
    {
        Padrao = 0,
        Personalizado,
        PadraoModII
    }
}
