/*
 * Only RecepcaoRps is defined, so DSF code can select just that kind.
 */
namespace MelleVik.Aplicacao.NFSe.DSF
{
    public enum TipoWebServiceDSF
    {
        RecepcaoRps
    }
}
