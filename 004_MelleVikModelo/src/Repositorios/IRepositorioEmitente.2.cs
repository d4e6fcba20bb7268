using System.Collections.Generic;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Modelo.Repositorios
{
    /// <summary>
    /// Implementa a interface de repositorio do objeto emitente,
    /// com métodos abaixo que não estão inclusos na base.
    /// </summary>
    public interface IRepositorioEmitente : IRepositorioBase<Emitente>
    {
        /// <summary>
        /// Retorna um emitente de acordo com o cnpj informado
        /// </summary>
        /// <param name="cnpj">Cnpj do emitente</param>
        /// <returns>Um emitente</returns>
        Emitente ObterPorCNPJ(string cnpj);

        /// <summary>
        /// Retorna todos os certificados cadastrados para o emitente
        /// </summary>
        /// <returns>Lista de certificados</returns>
        IList<Certificado> ObterTodosCertificados();
    }
}
