/*
 * Emitter repository that adds a lookup by CNPJ string and a listing of every stored certificate.
 */
using MelleVik.Modelo.Entidades;
using System.Collections.Generic;

namespace MelleVik.Modelo.Repositorios
{
    public interface IRepositorioEmitente : IRepositorioBase<Emitente>
    {
        Emitente ObterPorCNPJ(string cnpj);

        IList<Certificado> ObterTodosCertificados();
    }
}
