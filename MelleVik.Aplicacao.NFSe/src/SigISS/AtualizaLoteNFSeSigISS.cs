/*
 * Copies the data of an authorized service invoice from the XML returned by the SigISS service
 * onto the matching NotaFiscalServico entities. AtualizaNota reads a single document whose root
 * holds the fields directly, while RealizaAtualizacaoLote walks every XML string of a batch query
 * result and finds each note in the batch by its RPS number. Both methods change the entities in
 * place and return nothing. Both turn every failure into a plain Exception whose message carries
 * the original message and the stack trace as text.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;

namespace MelleVik.Aplicacao.NFSe.SigISS
{
    public class AtualizaLoteNFSeSigISS : IAtualizaLoteNFSe
    {
        /// <summary>
        /// Reads the direct children nota, num_rps and autenticidade of the root. XName.Get without
        /// a namespace matches only elements that have no namespace, so namespaced elements are not
        /// found.
        /// </summary>
        public void AtualizaNota(NotaFiscalServico nota, string xmlNotaAutorizada)
        {
            try
            {
                #region Array de Retornos (enumeradores XMLElement)

                // XDocument.Parse throws XmlException on malformed text, and that exception
                // reaches the general catch below with the lot-update prefix.
                var documentoXml = XDocument.Parse(xmlNotaAutorizada);
                var elementos = documentoXml.Root;
                if (elementos == null)
                {
                    throw new ApplicationException(String.Format(
                        "Ocorreram problemas ao ler o xml de Retorno da Consulta na atualizacao da Nota"));
                }
                var numeroNFSEElement = elementos.Element(XName.Get("nota"));
                // The element text must be an integer, for example "123" becomes 123; any other
                // text throws FormatException, which the general catch wraps.
                var numeroNFSE = Convert.ToInt32(numeroNFSEElement.Value);
                var numeroRps = elementos.Element(XName.Get("num_rps"));
                // num_rps and autenticidade are optional, and when either is missing the matching
                // property of the note keeps its current value.
                if (numeroRps != null)
                {
                    int numero = Convert.ToInt32(numeroRps.Value);
                    nota.NumeroRps = numero;
                }
                var codigoVerificador = elementos.Element(XName.Get("autenticidade"));
                // The authenticity code is stored as the protocol number of the note.
                if (codigoVerificador != null) nota.NumeroProtocolo = codigoVerificador.Value;

                nota.NumeroNota = numeroNFSE;
                nota.NotaXmlAutorizado = xmlNotaAutorizada;
                // The timestamp is filled only when unset (null or DateTime.MinValue), so a date
                // that was already recorded is kept.
                if (nota.DataHora == null || nota.DataHora == DateTime.MinValue)
                    nota.DataHora = DateTime.Now;
                #endregion

            }
            catch (ApplicationException applicationException)
            {
                // Validation failures come back as a plain Exception that has no inner exception,
                // so callers that catch ApplicationException do not see them; the stack trace
                // survives only inside the message text.
                throw new Exception(applicationException.Message + " - StackTrace: " + applicationException.StackTrace);
            }
            catch (Exception exception)
            {
                throw new Exception("Ocorreram problemas durante a atualizacao do lote: " + exception.Message + " -  StackTrace: " + exception.StackTrace);
            }

        }
        /// <summary>
        /// Each XML string must have the path root &gt; Nfse &gt; InfNfse. The RPS number under
        /// IdentificacaoRps picks the note, and the note gets its number, its code and Autorizada
        /// status. An error on any string stops the loop, and notes updated before it keep their
        /// changes.
        /// </summary>
        public void RealizaAtualizacaoLote(LoteNFSe lote, RetornoConsultaLoteNFSe retornoConsulta)
        {
            try
            {
                foreach (var xmlConsulta in retornoConsulta.XmlNotas)
                {
                    #region Array de Retornos (enumeradores XMLElement)

                    var documentoXml = XDocument.Parse(xmlConsulta);
                    var elementos = documentoXml.Root;
                    if (elementos == null)
                    {
                        throw new ApplicationException(String.Format(
                            "Ocorreram problemas ao ler o xml de Retorno da Consulta na atualizacao do Lote"));
                    }

                    // Element searches only direct children, so Nfse must sit one level below the
                    // root element, whatever that root is named.
                    var elementoRoot = elementos.Element(XName.Get("Nfse"));
                    if (elementoRoot == null)
                    {
                        throw new ApplicationException(String.Format(
                            "Ocorreram problemas ao ler o xml (Elemento Nfse) de Retorno da Consulta na atualizacao do Lote"));
                    }
                    var elementoNFSE = elementoRoot.Element(XName.Get("InfNfse"));
                    if (elementoNFSE == null)
                    {
                        throw new ApplicationException(String.Format(
                            "Ocorreram problemas ao ler o xml (Elemento InfNfse) de Retorno da Consulta na atualizacao do Lote"));
                    }
                    var elementoIdentificacaoRps = elementoNFSE.Element(XName.Get("IdentificacaoRps"));
                    var numeroRellementoIdentificacaoRps = elementoIdentificacaoRps.Element(XName.Get("Numero"));
                    var numeroRps = Convert.ToInt32(numeroRellementoIdentificacaoRps.Value);
                    // If several notes in the lot share the same RPS number, FirstOrDefault
                    // returns the first, so only that one is updated.
                    var nota = lote.ListaDeNotasFiscaisServico.FirstOrDefault(x => x.NumeroRps == numeroRps);

                    var codigoVerificador = elementoNFSE.Element(XName.Get("CodigoVerificacao"));
                    // This Numero is the child of InfNfse, the invoice number itself, unlike the
                    // Numero under IdentificacaoRps that was read above as the RPS number.
                    var numeroNFSE = elementoNFSE.Element(XName.Get("Numero"));
                    var idNota = Convert.ToInt32(numeroNFSE.Value);
                    var numeroProtocle = codigoVerificador.Value;
                    nota.NumeroProtocolo = numeroProtocle;
                    // The same verification code fills both NumeroProtocolo and CodVerificacao.
                    nota.CodVerificacao = numeroProtocle.ToString();
                    nota.NumeroNota = idNota;
                    nota.NotaXmlAutorizado = xmlConsulta;
                    // Only the batch path marks the note as authorized; AtualizaNota leaves
                    // StatusNota unchanged.
                    nota.StatusNota = StatusNota.Autorizada;
                    if (nota.DataHora == null || nota.DataHora == DateTime.MinValue)
                        nota.DataHora = DateTime.Now;

                    #endregion
                }

            }
            catch (ApplicationException applicationException)
            {
                throw new Exception(applicationException.Message + " - StackTrace: " + applicationException.StackTrace);
            }
            catch (Exception exception)
            {
                throw new Exception("Ocorreram problemas durante a atualizacao do lote: " + exception.Message + " -  StackTrace: " + exception.StackTrace);
            }
        }
    }
}
