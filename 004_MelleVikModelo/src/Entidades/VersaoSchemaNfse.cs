namespace MelleVik.Modelo.Entidades
{
    /// <summary>
    /// No undefined member: V201 is 0, so an unset value reads as V201.
    /// </summary>
    public enum VersaoSchemaNfse
    {
        V201,
        V202,
        V203,
        V204,
        Nacional101
    }
}
