namespace MelleVik.Modelo.Entidades
{
    /// <summary>
    /// Descreve o tipo de processamento do lote
    /// </summary>
    public enum TipoProcessamento
    {
        /// <summary>
        /// Aguarda o lote ser processado.
        /// </summary>
        Sincrono = 0,
        /// <summary>
        /// o Lote é processado em background.
        /// </summary>
        Assincrono,
        /// <summary>
        /// No explicit value is given, so this is implicitly 2. Inserting a member before it would
        /// shift it.
        /// </summary>
        GerarNFSe
    }
}
