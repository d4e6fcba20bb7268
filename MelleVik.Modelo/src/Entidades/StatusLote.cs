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
        RequisitanteComProblema,
        // Valores acrescentados (nunca renumerar): nomes usados pelas outras partes.
        Criado = 5,
        NaoEnviado = 6,
        Erro = 7,
        PreValidado = 8,
        Cancelado = 9,
        NaoAutorizado = 10,
        // Sinônimos (mesmo valor) dos nomes que as outras partes usam.
        Aberto = Criado,
        CriadoParaEnvio = Criado,
        Gerado = Criado,
        GerandoCrendo = Criado,
        Pronto = Criado,
        Aceito = Processado,
        Autorizado = Processado,
        DistribuicaoSucesso = Processado,
        PROCESSADO = Processado,
        AguardandoProcessamento = Processamento,
        EmProcessamento = Processamento,
        Enviado = Processamento,
        EnviadoSucesso = Processamento,
        ComDenegacao = RequisitanteComProblema,
        ProcessadoComProblemas = RequisitanteComProblema,
        ERRO = Erro,
        EmErro = Erro,
        ErroConvertidoEntrada = Erro,
        ErroLayout = Erro,
        ErroSchema = Erro,
        Escrita_Dados_Erro_DadosInconsistentes = Erro,
        Falha = Erro,
        FalhaValidacao = Erro,
        Invalido = Erro,
        Processado_Com_Erro = Erro,
        RetornoComErro = Erro,
        RpsComErro = Erro,
        ErroEnvioLote = NaoEnviado,
        ErroNoEnvio = NaoEnviado,
        FalhaEnviarRps = NaoEnviado,
        NAO_ENVIADO_SEFAZ = NaoEnviado,
        ProblemasComEnvio = NaoEnviado,
        NaoEncontrado = NaoLocalizado
    }
}
