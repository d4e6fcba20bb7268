namespace MelleVik.Modelo.Entidades
{
    /// <summary>
    /// Only one log type exists. Stored values depend on these numbers.
    /// </summary>
    public enum EnumTipoLog
    {
        AvisoCertificado = 0,
        // Sinônimos (mesmo valor) dos nomes que as outras partes usam.
        AVISO_SEMANAL_CERTIFICADO = AvisoCertificado
    }
}
