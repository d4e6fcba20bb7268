namespace MelleVik.Modelo.Entidades
{
    /// <summary>
    /// V310 is 4 here but 1 in NovaVersaoEnum, so casting between them mismatches.
    /// </summary>
    public enum VersaoSchema
    {
        Indefinido = 0,
        V100,
        V110,
        V200,
        V310,
        V400
    }
}
