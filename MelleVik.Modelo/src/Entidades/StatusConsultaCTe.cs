namespace MelleVik.Modelo.Entidades
{
    /// <summary>
    /// Starts at 1, so a default value of 0 matches neither OK nor Erro.
    /// </summary>
    public enum StatusConsultaCTe
    {
        OK = 1,
        Erro = 2,
        // Sinônimos (mesmo valor) dos nomes que as outras partes usam.
        ErroGeral = Erro,
        Sucesso = OK
    }
}
