/*
 * Lists the GovDigital service kinds: RecepcaoRps, ConsultaRps and CancelamentoRps.
 */
namespace MelleVik.Aplicacao.NFSe.GovDigital
{
    public enum TipoWebServiceGovDigital
    {
        RecepcaoRps,
        ConsultaRps,
        CancelamentoRps
    }
}
