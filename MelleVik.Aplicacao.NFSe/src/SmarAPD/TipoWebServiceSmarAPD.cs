/*
 * Names the SmarAPD web service operations, from sending lots to querying notes by RPS or range.
 */
namespace MelleVik.Aplicacao.NFSe.SmarAPD
{
    public enum TipoWebServiceSmarAPD
    {
        EnviarLoteRps,
        EnviarLoteRpsSincrono,
        GerarNFSe,
        CancelarNFSe,
        SubstituirNFSe,
        ConsultarLote,
        ConsultarNFSePorRps,
        ConsultarNFSePorFaixa
    }
}
