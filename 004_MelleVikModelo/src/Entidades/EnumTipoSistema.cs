namespace MelleVik.Modelo.Entidades
{
    /// <summary>
    /// Values are explicit and contiguous from 0 to 24; Indefinido is 0, so an unset field reads as
    /// Indefinido.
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
        Fiorilli = 7,
        SaoPaulo = 8,
        SigISS = 9,
        EddyData = 10,
        SmarAPD = 11,
        Siappa = 12,
        SilTecnologia = 13,
        Siam = 14,
        Publica = 15,
        DSFGinfes = 16,
        IssNet = 17,
        IssIntegra = 18,
        Simpliss = 19,
        SigIssWeb = 20,
        NFSeCidades = 21,
        FGMais = 22,
        Giap = 23,
        Nacional = 24
    }
}
