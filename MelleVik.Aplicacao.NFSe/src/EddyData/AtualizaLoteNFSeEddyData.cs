using System;
using System.Linq;
using MelleVik.Aplicacao.NFSe.Ginfes;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;

namespace MelleVik.Aplicacao.NFSe.EddyData
{
    /// <summary>
    /// Copies the note number, verification code and authorised XML from the EddyData query replies
    /// onto the lot's notes. The query builds an Nfse/InfNfse summary without namespace (and without the RPS) from
    /// the JSON answer, so the reply goes onto the first note; the note itself is read as the Ginfes one is.
    /// </summary>
    public class AtualizaLoteNFSeEddyData : AtualizaLoteNFSeGinfes
    {
        public override void RealizaAtualizacaoLote(LoteNFSe lote, RetornoConsultaLoteNFSe retornoConsulta)
        {
            try
            {
                foreach (var xmlNota in retornoConsulta.XmlNotas)
                {
                    NotaFiscalServico notaFiscalServico = lote.ListaDeNotasFiscaisServico.First();

                    AtualizaNota(notaFiscalServico, xmlNota);
                    notaFiscalServico.StatusNota = StatusNota.Autorizada;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Ocorreram problemas durante a atualizacao do lote: {0} -  StackTrace: {1}", ex.Message, ex.StackTrace));
            }
        }
    }
}
