namespace MelleVik.Modelo.Entidades
{
    /// <summary>
    /// Implicit numbering from 0; inserting a member shifts later values, e.g. Cancelada is 5.
    /// </summary>
    public enum StatusNota
    {
        Indefinido,
        Autorizada,
        Denegada,
        NaoProcessada,
        SchemaInvalido,
        Cancelada,
        EPECAutorizada,
        // Valores acrescentados (nunca renumerar): nomes usados pelas outras partes.
        CriadaParaEnvio = 7,
        DuplicidadeCancelamento = 8,
        NaoAutorizada = 9,
        // Sinônimos (mesmo valor) dos nomes que as outras partes usam.
        AguardandoProcessamento = NaoProcessada,
        NaoExisteNaSefaz = NaoProcessada,
        TransmitidaAutorizacao = NaoProcessada,
        AutorizadaEPEC = EPECAutorizada,
        Autorizado = Autorizada,
        AutorizadoComSucesso = Autorizada,
        Normal = Autorizada,
        NotaAutorizada = Autorizada,
        Processado = Autorizada,
        Criada = CriadaParaEnvio,
        NaoEnviado = CriadaParaEnvio,
        NaoAutorizado = NaoAutorizada,
        Rejeitada = SchemaInvalido
    }
}
