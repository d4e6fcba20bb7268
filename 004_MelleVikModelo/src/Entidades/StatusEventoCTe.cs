namespace MelleVik.Modelo.Entidades
{
    /// <summary>
    /// Starts at 1, so a default value of 0 matches neither OK nor Erro.
    /// </summary>
    public enum StatusEventoCTe
    {
        OK = 1,
        Erro = 2
    }
}
