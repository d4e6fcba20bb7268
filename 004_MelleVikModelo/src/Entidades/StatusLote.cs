namespace MelleVik.Modelo.Entidades
{
    /// <summary>
    /// Enumerador com os possíveis status para o campo StatusLote do Lote.
    /// </summary>
    public enum StatusLote
    {
        /// <summary>
        /// Identifica que o StatusLote não foi definido
        /// </summary>
        Indefinido,
        /// <summary>
        /// Identifica que o lote foi enviado para a SEFAZ e que a resposta da SEFAZ é Lote em Processamento. Para consultar o lote posteriormente deve-se utilizar a consulta de lote informando o campo LoteProcessamento.NumeroRecibo.
        /// </summary>
        Processamento,
        /// <summary>
        /// Identifica que o lote foi enviado para a SEFAZ e que a resposta da SEFAZ foi Lote Processado.
        /// </summary>
        Processado,
        /// <summary>
        /// Identifica que o lote foi enviado para a SEFAZ, porém o número do lote não foi localizado. Deve-se tentar novamente enviar esse lote para autorização.
        /// </summary>
        NaoLocalizado,
        /// <summary>
        /// Identifica que o Lote foi enviado para a SEFAZ, porém o CNPJ do Requisitante informado no CNPJ do Emitente da NFe é Inválido para o autorizador do emitente do Lote. Deve-se verificar se o cadastro do Emitente está correto.
        /// </summary>
        RequisitanteComProblema
    }
}
