namespace MelleVik.Aplicacao.NFSe.Processador.Giap
{
    /// <summary>
    /// IssRetido of the unified XML: the codes that mean the ISS is withheld.
    /// </summary>
    public enum TipoIssRetido
    {
        Retido = 1,
        ICMS = 3,
        RetidoSubstituicaoTributaria = 4
    }

    public enum TipoIssRetidoNfse
    {
        Sim = 1,
        Nao = 2
    }
}
