/*
 * Copies the authorization data returned by an eTransparencia lot query onto NFS-e entities. Both
 * methods parse an XML string whose root must have a ConsultaNFSe child with no namespace, which
 * is the ListaNFSe/ConsultaNFSe shape that ConsultaLoteTransparencia builds. They then read the
 * first CodigoVerificacao and NumeroNFe elements under it. RealizaAtualizacaoLote walks every XML
 * string in the query return and also marks the note as authorized, while AtualizaNota updates one
 * given note and leaves its status alone. Both rethrow every failure as a plain Exception whose
 * message carries the stack trace.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;

namespace MelleVik.Aplicacao.NFSe.eTransparencia
{
    public class AtualizaLoteNFSeTransparencia : IAtualizaLoteNFSe
    {
        public void RealizaAtualizacaoLote(LoteNFSe lote, RetornoConsultaLoteNFSe retornoConsulta)
        {
            try
            {
                // Every XML string writes into the same first note of the lot, so when there are
                // several strings the values from the last one processed are what remain.
                foreach (var xmlNotaConsultaLote in retornoConsulta.XmlNotas)
                {
                    var xmlDocument = XDocument.Parse(xmlNotaConsultaLote);

                    var xmlRoot = xmlDocument.Root;
                    if (xmlRoot == null)
                    {
                        throw new System.ApplicationException("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualizacao do Lote");
                    }

                    var consultaNFSe = xmlRoot.Element(XName.Get("ConsultaNFSe", ""));
                    if (consultaNFSe == null)
                    {
                        throw new System.ApplicationException("Ocorreram problemas ao ler o xml (Elemento ConsultaNFSe) de Retorno da Consulta na atualizacao do Lote");
                    }

                    // A lot with a null or empty note list is skipped without error, but the XML
                    // has already been parsed and checked above, so a malformed string still
                    // fails.
                    if (lote.ListaDeNotasFiscaisServico != null && lote.ListaDeNotasFiscaisServico.Count() > 0)
                    {
                        var notaFiscal = lote.ListaDeNotasFiscaisServico.First();

                        // Element returns only the first match, so if ConsultaNFSe lists notes 101
                        // and 102 the note receives 101 and its code. A missing element makes
                        // .Value throw NullReferenceException, and a non-numeric NumeroNFe makes
                        // ToInt32 throw FormatException; both land in the generic catch below.
                        var xmlCodVerif = consultaNFSe.Element(XName.Get("CodigoVerificacao", ""));
                        string codVerificacao = xmlCodVerif.Value;

                        var xmlNumNota = consultaNFSe.Element(XName.Get("NumeroNFe", ""));
                        int numeroNota = System.Convert.ToInt32(xmlNumNota.Value);

                        notaFiscal.CodVerificacao = codVerificacao;
                        notaFiscal.NumeroNota = numeroNota;
                        notaFiscal.NotaXmlAutorizado = xmlNotaConsultaLote;
                        notaFiscal.StatusNota = StatusNota.TransmitidaAutorizacao;
                        // An existing DataHora is kept; only an unset one (null or MinValue) is
                        // filled with the local current time.
                        if (notaFiscal.DataHora == null || notaFiscal.DataHora == DateTime.MinValue)
                            notaFiscal.DataHora = DateTime.Now;
                    }
                }
            }
            catch (System.ApplicationException ex)
            {
                // The checks above throw ApplicationException, which this first catch rewraps with
                // only its message and stack trace; any other exception gets the generic prefix in
                // the next catch.
                throw new System.Exception(ex.Message + (" - StackTrace: " + ex.StackTrace));
            }
            catch (System.Exception exception)
            {
                throw new System.Exception("Ocorreram problemas durante a atualizacao do lote: " + exception.Message + (" -  StackTrace: " + exception.StackTrace));
            }
        }
        /// <summary>
        /// Same parsing and checks as RealizaAtualizacaoLote, applied to a single note, but
        /// StatusNota is not changed here.
        /// </summary>
        public void AtualizaNota(NotaFiscalServico nota, string xmlNotaAutorizada)
        {
            try
            {
                var xmlDocument = XDocument.Parse(xmlNotaAutorizada);

                var xmlRoot = xmlDocument.Root;
                if (xmlRoot == null)
                {
                    throw new System.ApplicationException("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualizacao do Lote");
                }

                var consultaNFSe = xmlRoot.Element(XName.Get("ConsultaNFSe", ""));
                if (consultaNFSe == null)
                {
                    throw new System.ApplicationException("Ocorreram problemas ao ler o xml (Elemento ConsultaNFSe) de Retorno da Consulta na atualizacao da Nota");
                }

                var xmlCodVerif = consultaNFSe.Element(XName.Get("CodigoVerificacao", ""));
                string codVerificacao = xmlCodVerif.Value;

                var xmlNumNota = consultaNFSe.Element(XName.Get("NumeroNFe", ""));
                int numeroNota = System.Convert.ToInt32(xmlNumNota.Value);

                nota.CodVerificacao = codVerificacao;
                nota.NumeroNota = numeroNota;
                nota.NotaXmlAutorizado = xmlNotaAutorizada;
                if (nota.DataHora == null || nota.DataHora == DateTime.MinValue)
                    nota.DataHora = DateTime.Now;
            }
            catch (System.ApplicationException ex)
            {
                throw new System.Exception(ex.Message + (" - StackTrace: " + ex.StackTrace));
            }
            catch (System.Exception exception)
            {
                throw new System.Exception("Ocorreram problemas durante a atualizacao do lote: " + exception.Message + (" -  StackTrace: " + exception.StackTrace));
            }
        }
    }
}
