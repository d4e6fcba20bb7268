/*
 * DANFE layout choice, where value 0, Padrao, is also the default when unset.
 */
namespace MelleVik.Modelo.Entidades
{
    public enum TipoLayoutDanfe
    {
        Padrao = 0,
        Personalizado = 1
    }
}
