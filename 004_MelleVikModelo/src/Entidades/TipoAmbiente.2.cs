namespace MelleVik.Modelo.Entidades
{
    /// <summary>
    /// Descreve o ambiente de transmissão que será utilizado
    /// </summary>
    public enum TipoAmbiente
    { 
        /// <summary>
        /// Ambiente Indefindo
        /// </summary>
        Indefinido = 0,
        /// <summary>
        /// Ambiente de produção
        /// </summary>
        Producao = 1,
        /// <summary>
        /// Ambiente de homologação
        /// </summary>
        Homologacao =2
            
    }
     
}
