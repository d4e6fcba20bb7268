namespace MelleVik.Modelo.Entidades
{
    /// <summary>
    /// Implicit numbering from 0; inserting a member shifts later values, e.g. Cancelada is 5.
    /// </summary>
    public enum StatusNota
    {
        Indefinido,
        Autorizada,
        Denegada,
        NaoProcessada,
        SchemaInvalido,
        Cancelada,
        EPECAutorizada
    }
}
