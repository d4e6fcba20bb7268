namespace MelleVik.Modelo.Entidades
{
    /// <summary>
    /// Indefinido is 0, so an unset field is neither Producao nor Homologacao.
    /// </summary>
    public enum TipoAmbiente
    {
        Indefinido = 0,
        Producao = 1,
        Homologacao = 2
    }
}
