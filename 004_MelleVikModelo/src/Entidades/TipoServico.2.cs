namespace MelleVik.Modelo.Entidades
{
    /// <summary>
    /// Numeric values may be persisted, so existing numbers must not be renumbered.
    /// </summary>
    public enum TipoServico
    {
        Indefinido = 0,
        Normal = 1,
        SCAN = 2,
        SVC_AN = 3,
        SVC_RS = 4,
        AN = 5
    }
}
