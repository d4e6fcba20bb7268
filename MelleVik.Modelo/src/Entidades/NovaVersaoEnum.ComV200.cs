/*
 * Version options with fixed ordinals: V200 is 0, V310 is 1.
 */
namespace MelleVik.Modelo.Entidades
{
    public enum NovaVersaoEnum
    {
        V200 = 0,
        V310 = 1
    }
}
