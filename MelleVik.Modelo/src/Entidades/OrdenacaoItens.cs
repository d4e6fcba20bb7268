/*
 * Four item ordering choices with explicit values 0 to 3, where Xml is the default.
 */
namespace MelleVik.Modelo.Entidades
{
    public enum OrdenacaoItens
    {
        Xml = 0,
        Descricao = 1,
        NCM = 2,
        CodProduto = 3
    }
}
