/*
 * Three record states, Browse, Insert and Edit, numbered 0 to 2, where Browse is the default.
 */
namespace MelleVik.Modelo.Entidades
{
    public enum StatusEnum
    {
        Browse,
        Insert,
        Edit
    }
}
