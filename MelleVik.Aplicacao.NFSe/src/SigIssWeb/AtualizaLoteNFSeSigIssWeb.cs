/*
 * Copies values from the XML returned for an authorized note onto NotaFiscalServico objects.
 * AtualizaNota reads one reply into a given note. RealizaAtualizacaoLote reads each reply of a lot
 * query into the lot's first note and marks it authorized. Both read the root's codigo and
 * numero_nf children, and they set DataHora to the current time only when it is unset. Any failure
 * is rethrown as a plain Exception whose message carries the original message and stack trace.
 */
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using System;
using System.Linq;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.NFSe.SigIssWeb
{
    public class AtualizaLoteNFSeSigIssWeb : IAtualizaLoteNFSe
    {
        public void AtualizaNota(NotaFiscalServico nota, string xmlNotaAutorizada)
        {
            try
            {
                var doc = XDocument.Parse(xmlNotaAutorizada);
                var rootNota = doc.Root;

                nota.CodVerificacao = rootNota.Element(XName.Get("codigo"))?.Value;
                // A missing element gives null, which Convert.ToInt32 turns into 0; non-numeric
                // text throws FormatException.
                nota.NumeroNota = Convert.ToInt32(rootNota.Element(XName.Get("numero_nf"))?.Value);
                nota.NumeroRps = Convert.ToInt32(rootNota.Element(XName.Get("rps"))?.Value);

                // The whole reply is stored in both XML fields of the note.
                nota.RetNotaXmlAutorizado = xmlNotaAutorizada;
                nota.NotaXmlAutorizado = xmlNotaAutorizada;

                if (nota.DataHora == null || nota.DataHora == DateTime.MinValue)
                    nota.DataHora = DateTime.Now;
            }
            catch (Exception ex)
            {
                throw new Exception("Ocorreram problemas na atualização da nota: " + ex.Message + " - StackTrace: " + ex.StackTrace);
            }
        }

        public void RealizaAtualizacaoLote(LoteNFSe lote, RetornoConsultaLoteNFSe retornoConsulta)
        {
            try
            {
                // Every reply is written to the same first note, so with several replies the last
                // one wins.
                foreach (var notaRetorno in retornoConsulta.XmlNotas)
                {
                    var doc = XDocument.Parse(notaRetorno);
                    var rootNota = doc.Root;

                    NotaFiscalServico nota = null;
                    // With an empty lot nota stays null, and the replies are parsed but not
                    // applied.
                    if (lote.ListaDeNotasFiscaisServico.Count() > 0)
                        nota = lote.ListaDeNotasFiscaisServico.First();

                    if(nota != null)
                    {
                        nota.CodVerificacao = rootNota.Element(XName.Get("codigo"))?.Value;
                        nota.NumeroNota = Convert.ToInt32(rootNota.Element(XName.Get("numero_nf"))?.Value);
                        nota.NotaXmlAutorizado = notaRetorno;
                        // Unlike AtualizaNota, this path sets the status to Autorizada and leaves
                        // NumeroRps untouched.
                        nota.StatusNota = StatusNota.Autorizada;

                        if (nota.DataHora == null || nota.DataHora == DateTime.MinValue)
                            nota.DataHora = DateTime.Now;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Ocorreram problemas na atualização do Lote: "+ ex.Message+" - StackTrace: "+ex.StackTrace);
            }
        }
    }
}
