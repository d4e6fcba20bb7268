using System;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Modelo.Repositorios
{
    /// <summary>
    /// Interface de repositorio do lote para métodos não implementados na base.
    /// </summary>
    public interface IRepositorioLote : IRepositorioBase<Lote>
    {
        /// <summary>
        /// Retorna um lote de acordo com o número do recibo informado
        /// </summary>
        /// <param name="numeroRecibo">Recibo</param>
        /// <returns>O lote correspondente</returns>
        Lote ObterPorNumeroRecibo(Int64 numeroRecibo);

        /// <summary>
        /// Retorna uma nota especifica que está dentro do lote.
        /// </summary>
        /// <param name="chaveAcesso">chave de acesso da Nota</param>
        /// <param name="numeroRecibo">recibo da nota</param>
        /// <returns>uma nota fiscal existente</returns>
        NotaFiscal ObterNotaEspecifica(string chaveAcesso, Int64 numeroRecibo);

        /// <summary>
        /// Retorna uma nota especifica que está dentro do lote.
        /// </summary>
        /// <param name="chaveAcesso">chave de acesso da Nota</param>
        /// <returns>uma nota fiscal existente</returns>
        NotaFiscal ObterNotaEspecifica(string chaveAcesso);

        /// <summary>
        /// Retorna uma nota especifica que está dentro do lote.
        /// </summary>
        /// <param name="chaveAcesso">chave de acesso da Nota</param>
        /// <returns>uma nota fiscal existente</returns>
        NotaFiscal ObterNotaEspecificaAutorizada(string chaveAcesso);

        /// <summary>
        /// Verifica se o emitente possui arquivos no sistema.
        /// </summary>
        /// <param name="emitente">Emitente da nota fiscal</param>
        /// <returns>true se existir um numero de nota na base</returns>
        bool VerificaSeEmitentePossuiNotas(Emitente emitente);
    }
}
