/*
 * Declares two internal enums, TipoPagina and TipoCampo, with default zero-based values.
 */
namespace MelleVik.Danfe.Utils
{
    enum TipoPagina { Normal, Ultima };
    enum TipoCampo { Texto, NumeroValor, NumeroInteiro, Data, Hora }
}
