/*
 * Database kind with explicit values 0 and 1, where SqlServer is the default.
 */
namespace MelleVik.Modelo.Entidades
{
    public enum TipoBanco
    {
        SqlServer = 0,
        Firebird = 1
    }
}
