/*
 * Lists the Betha service kinds: RecepcaoRps, ConsultaRps and CancelamentoRps.
 */
namespace MelleVik.Aplicacao.NFSe.Betha
{
    public enum TipoWebServiceBetha
    {
        RecepcaoRps,
        ConsultaRps,
        CancelamentoRps
    }
}
