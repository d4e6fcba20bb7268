/*
 * The three service kinds that CabecalhoGinfes maps to a data version.
 */
namespace MelleVik.Aplicacao.NFSe.Ginfes
{
    public enum TipoWebServiceGinfes
    {
        RecepcaoRps,
        ConsultaRps,
        CancelamentoRps
    }
}
