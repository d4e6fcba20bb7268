namespace MelleVik.Modelo.Entidades
{
    /// <summary>
    /// Service channels numbered 0 to 5 implicitly, and the aliases below map onto them, so CTe,
    /// EPEC and ConsultaDistribuicaoDFe all equal AN, 5.
    /// </summary>
    public enum TipoServico
    {
        Indefinido = 0,
        Normal,
        SCAN,
        SVC_AN,
        SVC_RS,
        AN,
        // Sinônimos (mesmo valor) dos nomes que as outras partes usam.
        Autorizacao = Normal,
        NFE = Normal,
        NFe = Normal,
        NotaFiscal = Normal,
        Producao = Normal,
        CTe = AN,
        ConsultaDistribuicaoDFe = AN,
        EPEC = AN,
        ConsultaCadastroContribuinte = SVC_RS,
        SVCRS = SVC_RS,
        RecepcaoEvento = SVC_AN,
        SVCAN = SVC_AN
    }
}
