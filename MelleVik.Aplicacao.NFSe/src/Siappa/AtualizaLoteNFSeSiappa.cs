/*
 * Adapts the Siappa provider to the batch-update interfaces. AtualizaNota parses the given XML
 * into an XDocument, so malformed XML raises an XmlException, and it leaves the nota unchanged.
 */
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades.NFSe;
using System;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.NFSe.Siappa
{
    public class AtualizaLoteNFSeSiappa : IAtualizaLoteNFSe, IAtualizaLoteNFSePadrao
    {
        public void AtualizaNota(NotaFiscalServico nota, string xmlNotaAutorizada)
        {
            var doc = XDocument.Parse(xmlNotaAutorizada);
            var raiz = doc.Root;
        }

        public NotaFiscalServico ObterNotaAtualizada()
        {
            throw new NotImplementedException();
        }

        public void RealizaAtualizacaoLote(LoteNFSe lote, RetornoConsultaLoteNFSe retornoConsulta)
        {
            throw new NotImplementedException();
        }
    }
}
