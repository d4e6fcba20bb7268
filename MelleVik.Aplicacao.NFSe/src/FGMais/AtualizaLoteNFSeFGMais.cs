/*
 * Implements the lot-update interface for FGMais with both methods empty, so calls return at once
 * and leave the note and the lot unchanged.
 */
namespace MelleVik.Aplicacao.NFSe.FGMais
{
    using MelleVik.Aplicacao.NFSe.Interfaces;
    using MelleVik.Modelo.Entidades.NFSe;

    public class AtualizaLoteNFSeFGMais : IAtualizaLoteNFSe
    {
        public void AtualizaNota(NotaFiscalServico nota, string xmlNotaAutorizada)
        {

        }

        public void RealizaAtualizacaoLote(LoteNFSe lote, RetornoConsultaLoteNFSe retornoConsulta)
        {

        }
    }
}
