namespace MelleVik.Modelo.Entidades
{
    /// <summary>
    /// Numeric values may be persisted, so existing numbers must not be renumbered.
    /// </summary>
    public enum EnumTipoSistema
    {
        Indefinido = 0,
        Ginfes = 1,
        GovDigital = 2,
        DSF = 3,
        WebIss = 4,
        Betha = 5,
        eTransparencia = 6,
        Fiorilli = 7
    }
}
