/*
 * Choices for how the logo is laid out: none, maximized or minimized.
 */
namespace MelleVik.Modelo.Entidades
{
    public enum EnumModeloLogo
    {
        Nenhum = 0,
        Maximizado = 1,
        Minimizado = 2
    }
}
