/*
 * CT-e taker roles with explicit values 0 to 4, where Remetente is the default.
 */
namespace MelleVik.Modelo.Entidades
{
    public enum TipoTomadorCTe
    {
        Remetente = 0,
        Expedidor = 1,
        Recebedor = 2,
        Destinatario = 3,
        Outros = 4
    }
}
