/*
 * Service note repository with an extra call that checks table integrity.
 */
using MelleVik.Modelo.Entidades.NFSe;

namespace MelleVik.Modelo.Repositorios
{
    public interface IRepositorioNotaServico : IRepositorioBase<NotaFiscalServico>
    {
        void ChecarIntegridadeTabela();
    }
}
