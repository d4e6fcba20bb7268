namespace MelleVik.Modelo.Entidades
{
    /// <summary>
    /// Indefinido is 0; later members count on implicitly, so AN is 5.
    /// </summary>
    public enum TipoServico
    {
        Indefinido = 0,
        Normal,
        SCAN,
        SVC_AN,
        SVC_RS,
        AN
    }
}
