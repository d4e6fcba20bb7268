namespace MelleVik.Modelo.Entidades
{
    /// <summary>
    /// Implicit numbering from Padrao = 0 makes Personalizado 1 and PadraoModII 2.
    /// </summary>
    public enum TipoLayoutDanfse
    {
        Padrao = 0,
        Personalizado,
        PadraoModII,
        // Valores acrescentados (nunca renumerar): nomes usados pelas outras partes.
        Dalterel = 3,
        FS_GO_Goiania = 4,
        P3a05A044 = 5,
        // Sinônimos (mesmo valor) dos nomes que as outras partes usam.
        LayoutPadrao2 = PadraoModII,
        LayoutPersonalizado = Personalizado
    }
}
