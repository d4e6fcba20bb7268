namespace MelleVik.Modelo.Entidades
{
    /// <summary>
    /// Indefinido is 0, so an unset field is neither Producao nor Homologacao.
    /// </summary>
    public enum TipoAmbiente
    {
        Indefinido = 0,
        Producao = 1,
        Homologacao = 2,
        // Sinônimos (mesmo valor) dos nomes que as outras partes usam.
        Nenhum = Indefinido,
        None = Indefinido,
        TAHomologacao = Homologacao
    }
}
