/*
 * Lists the São Paulo service kinds: RecepcaoRps, ConsultaRps and CancelamentoRps.
 */
namespace MelleVik.Aplicacao.NFSe.NFSeSaoPaulo
{
    public enum TipoWebServiceNFSeSP
    {
        RecepcaoRps,
        ConsultaRps,
        CancelamentoRps
    }
}
