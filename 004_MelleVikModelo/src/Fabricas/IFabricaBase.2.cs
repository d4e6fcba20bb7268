using MelleVik.Modelo.Entidades;

namespace MelleVik.Modelo.Fabricas
{
    /// <summary>
    /// Implementa um fabricar que ira construir novos objetos 
    /// de acordo com o tipo informado.
    /// </summary>
    /// <typeparam name="T">Tipo a ser trabalhado</typeparam>
    public interface IFabricaBase<T> where T : EntidadeBase
    {
        /// <summary>
        /// Obtem uma instancia do objeto
        /// </summary>
        /// <returns>Instacia do objeto</returns>
        T ObterEntidade();

    }
}
