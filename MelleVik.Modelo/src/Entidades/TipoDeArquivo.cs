/*
 * Four file kinds numbered 0 to 3, and unset values read as Completo, not Invalido.
 */
namespace MelleVik.Modelo.Entidades
{
    public enum TipoDeArquivo
    {
        Completo,
        Versao,
        Data,
        Invalido
    }
}
