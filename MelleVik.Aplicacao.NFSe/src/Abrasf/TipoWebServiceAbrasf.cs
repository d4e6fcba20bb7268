/*
 * Lists the Abrasf service kinds: RecepcaoRps, ConsultaRps and CancelamentoRps.
 */
namespace MelleVik.Aplicacao.NFSe.Abrasf
{
    public enum TipoWebServiceAbrasf
    {
        RecepcaoRps,
        ConsultaRps,
        CancelamentoRps
    }
}
