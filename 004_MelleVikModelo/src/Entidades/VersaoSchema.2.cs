namespace MelleVik.Modelo.Entidades
{
    /// <summary>
    /// Numeric values may be persisted, so existing numbers must not be renumbered.
    /// </summary>
    public enum VersaoSchema
    {
        Indefinido = 0,
        V100 = 1,
        V110 = 2,
        V200 = 3,
        V310 = 4
    }
}
