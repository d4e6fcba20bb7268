namespace MelleVik.Modelo.Entidades
{
    /// <summary>
    /// Numeric values may be persisted, so existing numbers must not be renumbered.
    /// </summary>
    public enum StatusNota
    {
        Indefinido = 0,
        Autorizada = 1,
        Denegada = 2,
        NaoProcessada = 3,
        SchemaInvalido = 4,
        Cancelada = 5,
        EPECAutorizada = 6
    }
}
