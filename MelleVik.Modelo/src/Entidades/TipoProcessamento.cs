/*
 * Processing modes with explicit numbers, where many later names alias Sincrono, Assincrono or
 * GerarNFSe and so compare equal to them. For example, XmlNota, RPS and Rps are all 2.
 */
namespace MelleVik.Modelo.Entidades
{
    public enum TipoProcessamento
    {
        Sincrono = 0,
        Assincrono = 1,
        GerarNFSe = 2,
        LinkImpressao = 3,
        // Valores acrescentados (nunca renumerar): nomes usados pelas outras partes.
        ATIVACAO = 4,
        AssincronoLoteUnico = 5,
        ConsultarLote = 6,
        ConsultarNfsePorRps = 7,
        ConsultarNota = 8,
        ConsultarSituacao = 9,
        DireraEnviar = 10,
        EnviarLote = Assincrono,
        EnviarLoteSincrono = Sincrono,
        /// <summary>
        /// The numbers 11, 12, 16, 17, 19 and 21 to 25 have no name, so casting such an int gives a
        /// value that Enum.IsDefined rejects.
        /// </summary>
        EnvioSincromo = 13,
        FireSoapEnviar = 14,
        GerarLote = 15,
        GerarNota = GerarNFSe,
        GerarNotaFiscal = GerarNFSe,
        Lote = 18,
        Lote_Assincrono = Assincrono,
        Normal = 20,
        NotaEspecifica = GerarNFSe,
        NotasAssincrono = Assincrono,
        NotasSincrono = GerarNFSe,
        RPS = GerarNFSe,
        RpsAssinado = GerarNFSe,
        Sequencia = 26,
        SjpGerarNota = 27,
        SubstituirLote = 28,
        TESTE = 29,
        TesteEnvioLoteRPS = 30,
        Testes = 31,
        TipoNota = 32,
        Todos = 33,
        XmlLote = Assincrono,
        XmlNota = GerarNFSe,
        /// <summary>
        /// XmlRps equals Sincrono, 0, which is the value an unassigned field holds.
        /// </summary>
        XmlRps = Sincrono,
        // Sinônimos (mesmo valor) dos nomes que as outras partes usam.
        GerarNfse = GerarNFSe,
        Rps = RPS
    }
}
