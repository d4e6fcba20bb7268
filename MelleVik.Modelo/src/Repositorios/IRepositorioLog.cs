/*
 * Log repository that adds a lookup by year, week number and emitter id.
 */
using MelleVik.Modelo.Entidades;

namespace MelleVik.Modelo.Repositorios
{
    public interface IRepositorioLog : IRepositorioBase<Log>
    {
        Log ObterPorSemana(int _ano, int _semana, int _idEmitente);
    }
}
