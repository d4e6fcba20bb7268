/*
 * Copies the identifiers returned for authorized notes into NotaFiscalServico entities.
 * AtualizaNota reads one XML whose root directly holds ChaveNFe and ChaveRPS.
 * RealizaAtualizacaoLote walks every XML of a query result, finds those keys under an Nfe element,
 * and matches each XML to a note of the lote by NumeroRPS. Both methods store the note number, the
 * verification code and the authorized XML, and fill DataHora with the current time when it is
 * empty. Any failure is rethrown as a plain Exception that carries the message and stack trace.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.NFSeSaoPaulo;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;

namespace MelleVik.Aplicacao.NFSe.NFSeSaoPaulo
{
    public class AtualizaLoteNFSeSaoPaulo : IAtualizaLoteNFSe
    {
        /// <summary>
        /// The root must contain ChaveNFe, with CodigoVerificacao and NumeroNFe, and ChaveRPS, with
        /// NumeroRPS. A missing child element gives a NullReferenceException and a non-numeric
        /// number gives a FormatException, and both reach the generic catch below.
        /// </summary>
        public void AtualizaNota(NotaFiscalServico nota, string xmlNotaAutorizada)
        {
            try
            {
                var xmlDoc = XDocument.Parse(xmlNotaAutorizada);
                var msgRetorno = xmlDoc.Root;

                if (msgRetorno == null)
                {
                    throw new ApplicationException("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualizacao da Nota");
                }

                var chaveNota = msgRetorno.Element(XName.Get("ChaveNFe"));

                var chaveNFe = msgRetorno.Element(XName.Get("ChaveNFe"));
                var elCodVerificacao = chaveNFe.Element(XName.Get("CodigoVerificacao"));
                var codVerificacao = elCodVerificacao.Value;

                var elNumeroNota = chaveNFe.Element(XName.Get("NumeroNFe"));
                int numeroNota = Convert.ToInt32(elNumeroNota.Value);

                var elChaveRps = msgRetorno.Element(XName.Get("ChaveRPS"));
                var elNumeroRps = elChaveRps.Element(XName.Get("NumeroRPS"));
                int numeroRps = Convert.ToInt32(elNumeroRps.Value);

                //Atualiza os valores da nota
                nota.NumeroRps = numeroRps;
                // The verification code is stored as NumeroProtocolo here, while CodVerificacao
                // and StatusNota are left as they were.
                nota.NumeroProtocolo = codVerificacao;
                nota.NumeroNota = numeroNota;
                nota.NotaXmlAutorizado = xmlNotaAutorizada;

                // The date is filled only when none is set, so a date from an earlier update is
                // kept.
                if (nota.DataHora == null || nota.DataHora == DateTime.MinValue)
                    nota.DataHora = DateTime.Now;

            }
            catch (ApplicationException ex)
            {
                // Failures from the root check are rethrown with their stack trace appended,
                // without the generic prefix used for other failures. This catch comes first
                // because ApplicationException is also an Exception.
                throw new Exception(ex.Message + " - StackTrace: " + ex.StackTrace);
            }
            catch (Exception appException)
            {
                throw new Exception("Ocorreram problemas durante a atualizacao do lote: " + appException.Message + " -  StackTrace: " + appException.StackTrace);
            }
        }

        /// <summary>
        /// XMLs are handled in list order, and the first one that fails stops the loop. Notes
        /// updated before the failure keep their new values, and later notes are not touched.
        /// </summary>
        public void RealizaAtualizacaoLote(LoteNFSe lote, RetornoConsultaLoteNFSe retornoConsulta)
        {
            try
            {
                foreach (var xmlNota in retornoConsulta.XmlNotas)
                {
                    var xmlDoc = XDocument.Parse(xmlNota);
                    var msgRetorno = xmlDoc.Root;

                    if (msgRetorno == null)
                    {
                        throw new ApplicationException("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualizacao do Lote");
                    }

                    // In batch XMLs the keys sit in an Nfe element under the root, one level
                    // deeper than in the XML read by AtualizaNota.
                    var elRetornoNota = msgRetorno.Element(XName.Get("Nfe"));

                    if (elRetornoNota == null)
                    {
                        throw new ApplicationException("Ocorreram problemas ao ler o xml (Elemento Nfe) de Retorno da Consulta na atualizacao do Lote");
                    }

                    var chaveRps = elRetornoNota.Element(XName.Get("ChaveRPS"));
                    var numeroRps = chaveRps.Element(XName.Get("NumeroRPS"));
                    int numeroRPSInt = Convert.ToInt32(numeroRps.Value);

                    // NumeroRPS links the returned XML back to the note sent in this lote. When no
                    // note matches, notaFiscal is null, and the assignments below throw into the
                    // generic catch.
                    var notaFiscal = lote.ListaDeNotasFiscaisServico.FirstOrDefault(x => x.NumeroRps == numeroRPSInt);

                    var chaveNFe = elRetornoNota.Element(XName.Get("ChaveNFe"));
                    var elCodVerificacao = chaveNFe.Element(XName.Get("CodigoVerificacao"));
                    string codVerificacao = elCodVerificacao.Value;

                    var elNumeroNota = chaveNFe.Element(XName.Get("NumeroNFe"));
                    int numeroNota = Convert.ToInt32(elNumeroNota.Value);

                    // The verification code goes into both NumeroProtocolo and CodVerificacao, and
                    // the note is marked as authorized.
                    notaFiscal.NumeroProtocolo = codVerificacao;
                    notaFiscal.CodVerificacao = codVerificacao;
                    notaFiscal.NumeroNota = numeroNota;
                    notaFiscal.NotaXmlAutorizado = xmlNota;
                    notaFiscal.StatusNota = StatusNota.Autorizada;

                    if (notaFiscal.DataHora == null || notaFiscal.DataHora == DateTime.MinValue)
                        notaFiscal.DataHora = DateTime.Now;
                }
            }
            catch (ApplicationException ex)
            {
                throw new Exception(ex.Message + " - StackTrace: " + ex.StackTrace);
            }
            catch (Exception appException)
            {
                throw new Exception("Ocorreram problemas durante a atualizacao do lote: " + appException.Message + " -  StackTrace: " + appException.StackTrace);
            }
        }
    }
}
