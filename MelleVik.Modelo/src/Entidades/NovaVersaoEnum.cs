/*
 * Schema version choices, where Indefinido is 0 and so is the default of unset fields.
 */
namespace MelleVik.Modelo.Entidades
{
    public enum NovaVersaoEnum
    {
        Indefinido,
        V310,
        V400,
    }
}
