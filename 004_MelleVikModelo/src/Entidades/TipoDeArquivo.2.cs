namespace MelleVik.Modelo.Entidades
{
    /// <summary>
    /// Descreve os tipos de valor da chave do arquivo de configuração
    /// </summary>
    public enum TipoDeArquivo
    {
        /// <summary>
        /// Valor contem todo o caminho n:\pasta\teste.txt
        /// </summary>
        Completo = 0,
        /// <summary>
        /// Valor contem apenas o nome do arquivo ou pasta teste.txt ou \XML 
        /// </summary>
        Versao = 1,
        /// <summary>
        /// Contem o caminho com a pasta reservada da data: 0000-00-00
        /// </summary>
        Data = 2,
        /// <summary>
        /// não é caminho válido
        /// </summary>
        Invalido = 3
    }
}
