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
        CTe = 57
    }
}
