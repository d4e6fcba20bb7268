namespace MelleVik.Modelo.Entidades
{
    /// <summary>
    /// Descreve os status atuais em que um lote se encontra
    /// </summary>
    public enum StatusLote
    {
        /// <summary>
        /// Indefindo
        /// </summary>
        Indefinido = 0,
        /// <summary>
        /// O lote ainda não foi processado.
        /// </summary>
        Processamento = 1,
        /// <summary>
        /// O lote já foi processado com sucesso.
        /// </summary>
        Processado = 2,
        /// <summary>
        /// Recibo não foi encontrado.
        /// </summary>
        NaoLocalizado = 3,
        /// <summary>
        /// Ocorreu algum erro: conexão, seguranca ou webservice indisponivel
        /// </summary>
        RequisitanteComProblema = 4
    }
}
