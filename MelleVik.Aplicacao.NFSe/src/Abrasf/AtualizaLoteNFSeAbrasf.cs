/*
 * Copies the results of authorised service-invoice queries onto NotaFiscalServico objects, for
 * several municipal XML layouts. Each batch method parses every XML string in
 * RetornoConsultaLoteNFSe.XmlNotas and walks from the root down to the invoice-info element in
 * that layout's namespace. It then writes the verification code, invoice number, raw XML, status
 * and a first timestamp onto a note of the LoteNFSe. Each single-note method does the same for one
 * XML string, and most of them also read the RPS number back. Several methods fill the note's
 * protocol from its lot's receipt number, or write the verification code into both when the lot
 * has none, so notes of one lot can share that value. Every method wraps its failures in a plain
 * Exception that carries the message and the stack trace.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;

namespace MelleVik.Aplicacao.NFSe.Abrasf
{
    /// <summary>
    /// Handles the ABRASF, DSF/Ginfes, IssNet, WebIss Uberaba, Simpliss and IssNet national
    /// layouts. The ABRASF batch method writes each response onto the note with the same RPS
    /// number; the other batch methods write onto the first note of the batch. Each single-note
    /// method writes onto the note it is given.
    /// </summary>
    public class AtualizaLoteNFSeAbrasf : IAtualizaLoteNFSe, IAtualizaLoteNFSeDSFGinfes,
                                            IAtualizaLoteNFSeIssNet, IAtualizaLoteNFSeWebIssUberaba, IAtualizaLoteNFSeSimpliss
    {
        /// <summary>
        /// Batch update for the plain ABRASF layout. Each response is checked for root, Nfse and
        /// InfNfse, then matched to a note by RPS number, and a matched note is marked Autorizada.
        /// An empty XmlNotas leaves every note untouched and raises nothing.
        /// </summary>
        public void RealizaAtualizacaoLote(LoteNFSe lote, RetornoConsultaLoteNFSe retornoConsulta)
        {
            try
            {
                // Each response is written onto the note of the batch with the same RPS number.
                foreach (string xmlNota in retornoConsulta.XmlNotas)
                {
                    // XDocument.Parse throws XmlException on text that is not well-formed. That
                    // lands in the general catch and stops the loop, so notes updated by earlier
                    // responses keep their changes.
                    XDocument xDoc = XDocument.Parse(xmlNota);

                    // Root can be null only for a document without a root element. The three null
                    // checks give the more specific messages that are rethrown by the
                    // ApplicationException catch.
                    XElement elRaiz = xDoc.Root;
                    if (elRaiz == null)
                    {
                        throw new ApplicationException("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualizacao do Lote");
                    }
                    XElement elNfse = elRaiz.Element(XName.Get("Nfse", "http://www.abrasf.org.br/nfse.xsd"));
                    if (elNfse == null)
                    {
                        throw new ApplicationException("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualizacao do Lote");
                    }
                    XElement elInfNfse = elNfse.Element(XName.Get("InfNfse", "http://www.abrasf.org.br/nfse.xsd"));
                    if (elInfNfse == null)
                    {
                        throw new ApplicationException("Ocorreram problemas ao ler o xml (Elemento InfNfse) de Retorno da Consulta na atualizacao do Lote");
                    }
                    // A response whose RPS is not in the batch is still parsed, so malformed XML is
                    // still reported, but no note is updated.
                    string numeroRps = elInfNfse.Descendants(XName.Get("IdentificacaoRps", "http://www.abrasf.org.br/nfse.xsd")).Elements(XName.Get("Numero", "http://www.abrasf.org.br/nfse.xsd")).FirstOrDefault()?.Value;
                    // Matching compares text, NumeroRps.ToString() against the element value, so a
                    // response RPS of "0007" does not match a note whose NumeroRps prints as "7".
                    // With duplicate RPS numbers in the batch, only the first such note is
                    // updated.
                    NotaFiscalServico nota = lote.ListaDeNotasFiscaisServico.FirstOrDefault(n => n.NumeroRps.ToString() == numeroRps);

                    XElement elCodigoVerificacao = elInfNfse.Element(XName.Get("CodigoVerificacao", "http://www.abrasf.org.br/nfse.xsd"));
                    string codVerificacao = elCodigoVerificacao.Value;

                    XElement elNumero = elInfNfse.Element(XName.Get("Numero", "http://www.abrasf.org.br/nfse.xsd"));
                    // Everything from index 6 on is kept and converted. For example, "1234560042"
                    // becomes "0042" and then 42. A value shorter than six characters makes
                    // Substring throw, and a non-numeric remainder makes Convert.ToInt32 throw;
                    // both end in the general catch.
                    int numeroNota = Convert.ToInt32(elNumero.Value.Substring(6, (elNumero.Value.Length - 6)));

                    if (nota != null)
                    {
                        nota.CodVerificacao = codVerificacao;
                        nota.NumeroNota = numeroNota;
                        nota.NotaXmlAutorizado = xmlNota;
                        nota.StatusNota = StatusNota.Autorizada;
                        // DataHora is set only while still unset (null or DateTime.MinValue), so a
                        // timestamp written by an earlier step is kept. DateTime.Now gives local
                        // time. The same rule closes every method below.
                        if (nota.DataHora == null || nota.DataHora == DateTime.MinValue)
                            nota.DataHora = DateTime.Now;
                    }
                }
            }
            catch (ApplicationException appE)
            {
                // ApplicationException is caught ahead of Exception because it derives from it,
                // and C# rejects a general catch placed before a more specific one. Its message is
                // kept as is, with the stack trace appended.
                throw new Exception(appE.Message + " - StackTrace: " + appE.StackTrace);
            }
            catch (Exception ex)
            {
                // Any other failure, such as malformed XML or a non-numeric number, is rethrown
                // with a batch-update prefix. Both branches throw a new Exception with no inner
                // exception, so callers see only the text, not the original exception type.
                throw new Exception("Ocorreram problemas durante a atualizacao do lote: "+ ex.Message + " -  StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Single-note update for the plain ABRASF layout. Unlike the batch method, it reads
        /// IdentificacaoRps as a direct child of InfNfse rather than as any descendant, sets
        /// NumeroRps from it, and leaves StatusNota as it was.
        /// </summary>
        public void AtualizaNota(NotaFiscalServico nota, string xmlNotaAutorizada)
        {
            try
            {
                XDocument xDoc = XDocument.Parse(xmlNotaAutorizada);

                XElement elRaiz = xDoc.Root;
                if (elRaiz == null)
                {
                    throw new ApplicationException("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualizacao do Lote");
                }
                XElement elNfse = elRaiz.Element(XName.Get("Nfse", "http://www.abrasf.org.br/nfse.xsd"));
                if (elNfse == null)
                {
                    throw new ApplicationException("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualizacao do Lote");
                }
                XElement elInfNfse = elNfse.Element(XName.Get("InfNfse", "http://www.abrasf.org.br/nfse.xsd"));
                if (elInfNfse == null)
                {
                    throw new ApplicationException("Ocorreram problemas ao ler o xml (Elemento InfNfse) de Retorno da Consulta na atualizacao da Nota");
                }
                XElement elCodigoVerificacao = elInfNfse.Element(XName.Get("CodigoVerificacao", "http://www.abrasf.org.br/nfse.xsd"));
                string codVerificacao = elCodigoVerificacao.Value;

                XElement elNumero = elInfNfse.Element(XName.Get("Numero", "http://www.abrasf.org.br/nfse.xsd"));
                // Four leading characters are dropped here, against six in the batch method. For
                // example, "12340042" becomes "0042" and then 42.
                int numeroNota = Convert.ToInt32(elNumero.Value.Substring(4, (elNumero.Value.Length - 4)));

                XElement elIdentificacaoRps = elInfNfse.Element(XName.Get("IdentificacaoRps", "http://www.abrasf.org.br/nfse.xsd"));
                XElement elNumeroRps = elIdentificacaoRps.Element(XName.Get("Numero", "http://www.abrasf.org.br/nfse.xsd"));
                // Every lookup and conversion happens before this first write to the note. A
                // missing element or a non-numeric value above therefore leaves the note
                // unchanged.
                nota.NumeroRps = Convert.ToInt32(elNumeroRps.Value);

                nota.CodVerificacao = codVerificacao;
                nota.NumeroNota = numeroNota;
                nota.NotaXmlAutorizado = xmlNotaAutorizada;
                if (nota.DataHora == null || nota.DataHora == DateTime.MinValue)
                    nota.DataHora = DateTime.Now;
            }
            catch (ApplicationException appE)
            {
                throw new Exception(appE.Message + " - StackTrace: " + appE.StackTrace);
            }
            catch (Exception ex)
            {
                // The same batch-update prefix is used here, although only one note is updated.
                throw new Exception("Ocorreram problemas durante a atualizacao do lote: " + ex.Message + " -  StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Batch update for the DSF/Ginfes layout. Every response is written onto the first note of
        /// the batch, so with three responses that note ends up holding the third one's code,
        /// number and XML.
        /// </summary>
        public void RealizaAtualizacaoLoteDSFGinfes(LoteNFSe lote, RetornoConsultaLoteNFSe retornoConsulta)
        {
            try
            {
                string abrasf = "http://www.abrasf.org.br/nfse.xsd";
                foreach (string xmlNota in retornoConsulta.XmlNotas)
                {
                    XDocument xDoc = XDocument.Parse(xmlNota);

                    XElement elRaiz = xDoc.Root;
                    if (elRaiz == null)
                    {
                        throw new ApplicationException("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualizacao do Lote");
                    }
                    XElement elNfse = elRaiz.Element(XName.Get("Nfse", abrasf));
                    if (elNfse == null)
                    {
                        throw new ApplicationException("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualizacao do Lote");
                    }
                    XElement elInfNfse = elNfse.Element(XName.Get("InfNfse", abrasf));
                    if (elInfNfse == null)
                    {
                        throw new ApplicationException("Ocorreram problemas ao ler o xml (Elemento InfNfse) de Retorno da Consulta na atualizacao do Lote");
                    }
                    // First() throws InvalidOperationException on an empty note list, reported
                    // through the general catch. That happens only when there is at least one
                    // response to process.
                    NotaFiscalServico nota = lote.ListaDeNotasFiscaisServico.First();

                    XElement elCodigoVerificacao = elInfNfse.Element(XName.Get("CodigoVerificacao", abrasf));
                    string codVerificacao = elCodigoVerificacao.Value;

                    XElement elNumero = elInfNfse.Element(XName.Get("Numero", abrasf));
                    int numeroNota = 0;
                    // The whole value is parsed with no prefix removed. An empty or non-numeric
                    // value gives 0 instead of an exception, and that 0 is written to NumeroNota.
                    Int32.TryParse(elNumero.Value, out numeroNota);

                    nota.CodVerificacao = codVerificacao;
                    nota.NumeroNota = numeroNota;
                    nota.NotaXmlAutorizado = xmlNota;
                    nota.StatusNota = StatusNota.Autorizada;
                    if (nota.DataHora == null || nota.DataHora == DateTime.MinValue)
                        nota.DataHora = DateTime.Now;
                }
            }
            catch (ApplicationException appE)
            {
                throw new Exception(appE.Message + " - StackTrace: " + appE.StackTrace);
            }
            catch (Exception ex)
            {
                throw new Exception("Ocorreram problemas durante a atualizacao do lote: " + ex.Message + " - StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Single-note update for DSF/Ginfes. It follows the same path as AtualizaNota, but the
        /// invoice and RPS numbers are parsed whole with TryParse, so unparsable text becomes 0
        /// rather than failing. StatusNota is not changed.
        /// </summary>
        public void AtualizaNotaDSFGinfes(NotaFiscalServico nota, string xmlNotaAutorizada)
        {
            try
            {
                string abrasf = "http://www.abrasf.org.br/nfse.xsd";
                XDocument xDoc = XDocument.Parse(xmlNotaAutorizada);

                XElement elRaiz = xDoc.Root;
                if (elRaiz == null) throw new ApplicationException("Ocorreram problemas ao ler xml de Retorno da Consulta na atualização da Nota");
                XElement elNfse = elRaiz.Element(XName.Get("Nfse", abrasf));
                if (elNfse == null) throw new ApplicationException("Ocorreram problemas ao ler xml de Retorno da Consulta na atualização da Nota");
                XElement elInfNfse = elNfse.Element(XName.Get("InfNfse", abrasf));
                if (elInfNfse == null) throw new ApplicationException("Ocorreram problemas ao ler xml de Retorno da Consulta na atualização da Nota");
                XElement elCodigoVerificacao = elInfNfse.Element(XName.Get("CodigoVerificacao", abrasf));
                string codVerificacao = elCodigoVerificacao.Value;

                XElement elNumero = elInfNfse.Element(XName.Get("Numero", abrasf));
                int numeroNota = 0;
                Int32.TryParse(elNumero.Value, out numeroNota);

                XElement elIdentificacaoRps = elInfNfse.Element(XName.Get("IdentificacaoRps", abrasf));
                XElement elNumeroRps = elIdentificacaoRps.Element(XName.Get("Numero", abrasf));
                int numeroRps = 0;
                // numeroRps falls back to 0 on a non-numeric value, and that 0 replaces whatever
                // NumeroRps held.
                Int32.TryParse(elNumeroRps.Value, out numeroRps);
                nota.NumeroRps = numeroRps;

                nota.CodVerificacao = codVerificacao;
                nota.NumeroNota = numeroNota;
                nota.NotaXmlAutorizado = xmlNotaAutorizada;
                if (nota.DataHora == null || nota.DataHora == DateTime.MinValue)
                    nota.DataHora = DateTime.Now;
            }
            catch (ApplicationException appE)
            {
                throw new Exception(appE.Message + " - StackTrace: " + appE.StackTrace);
            }
            catch (Exception ex)
            {
                throw new Exception("Ocorreram problemas durante a atualizacao do lote: " + ex.Message + " - StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Batch update for IssNet in its own namespace, onto the first note of the batch. Besides
        /// the common fields, it copies the lot's NumeroRecibo into the note's NumeroProtocolo for
        /// every response, replacing any protocol already there.
        /// </summary>
        public void RealizaAtualizacaoLoteIssNet(LoteNFSe lote, RetornoConsultaLoteNFSe retornoConsulta)
        {
            try
            {
                string namespaceIssNet = "http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd";
                foreach (string xmlNota in retornoConsulta.XmlNotas)
                {
                    XDocument xDoc = XDocument.Parse(xmlNota);

                    XElement elRaiz = xDoc.Root;
                    if (elRaiz == null)
                        throw new ApplicationException("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualizacao do Lote");

                    // No unqualified fallback is tried here, so a response using the plain ABRASF
                    // namespace fails at this check.
                    XElement elNfse = elRaiz.Element(XName.Get("Nfse", namespaceIssNet));
                    if (elNfse == null)
                        throw new ApplicationException("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualizacao do Lote");

                    XElement elInfNfse = elNfse.Element(XName.Get("InfNfse", namespaceIssNet));
                    if (elInfNfse == null)
                        throw new ApplicationException("Ocorreram problemas ao ler o xml (Elemento InfNfse) de Retorno da Consulta na atualizacao do Lote");

                    NotaFiscalServico nota = lote.ListaDeNotasFiscaisServico.First();

                    XElement elCodigoVerificacao = elInfNfse.Element(XName.Get("CodigoVerificacao", namespaceIssNet));
                    // The verification code is trimmed, so surrounding whitespace or line breaks
                    // from the response are not stored.
                    string codVerificacao = elCodigoVerificacao.Value.Trim();

                    XElement elNumero = elInfNfse.Element(XName.Get("Numero", namespaceIssNet));
                    // The null-conditional passes null to TryParse when Numero is absent. TryParse
                    // then returns false and numeroNota is 0.
                    Int32.TryParse(elNumero?.Value, out int numeroNota);

                    nota.CodVerificacao = codVerificacao;
                    nota.NumeroProtocolo = lote.NumeroRecibo;
                    nota.NumeroNota = numeroNota;
                    nota.NotaXmlAutorizado = xmlNota;
                    nota.StatusNota = StatusNota.Autorizada;
                    if (nota.DataHora == null || nota.DataHora == DateTime.MinValue)
                        nota.DataHora = DateTime.Now;
                }
            }
            catch (ApplicationException appE)
            {
                throw new Exception(appE.Message + " - StackTrace: " + appE.StackTrace);
            }
            catch (Exception ex)
            {
                throw new Exception("Ocorreram problemas durante a atualizacao do lote: " + ex.Message + " -  StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Batch update for IssNet 2.04 responses. Each element is looked up first in the ABRASF
        /// namespace and then with no namespace, so both qualified and unqualified responses are
        /// read. Only a missing root, Nfse or InfNfse stops the update; a missing Numero or
        /// CodigoVerificacao yields 0 or null.
        /// </summary>
        public void RealizaAtualizacaoLoteIssNetV204(LoteNFSe lote, RetornoConsultaLoteNFSe retornoConsulta)
        {
            try
            {
                //Tenta com o namespace padrão
                string xmlns = "http://www.abrasf.org.br/nfse.xsd";

                foreach (string xmlNota in retornoConsulta.XmlNotas)
                {
                    XDocument xDoc = XDocument.Parse(xmlNota);

                    // The throw expression in ?? replaces the separate null check used by the
                    // older methods, with the same effect.
                    XElement elRaiz = xDoc.Root ?? throw new ApplicationException("Ocorreram problemas ao ler o xml de Retorno da consulta na atualização do lote!");
                    XElement elNfse = elRaiz.Element(XName.Get("Nfse", xmlns));
                    if (elNfse == null)
                    {
                        elNfse = elRaiz.Element(XName.Get("Nfse"));
                        if (elNfse == null)
                            throw new ApplicationException("Ocorreram problemas ao ler o xml de Retorno da consulta na atualização do lote!");
                    }
                    XElement elInfNfse = elNfse.Element(XName.Get("InfNfse", xmlns));
                    if (elInfNfse == null)
                    {
                        elInfNfse = elNfse.Element(XName.Get("InfNfse"));
                        if (elInfNfse == null)
                            throw new ApplicationException("Ocorreram problemas ao ler o xml (Elemento InfNfse) de Retorno da consulta na atualização do lote!");
                    }
                    // The same two-step lookup, namespaced then unqualified, applies to Numero and
                    // CodigoVerificacao. Neither one is required.
                    XElement elNumero = elInfNfse.Element(XName.Get("Numero", xmlns));
                    if (elNumero == null)
                        elNumero = elInfNfse.Element(XName.Get("Numero"));

                    Int32.TryParse(elNumero?.Value, out int numeroNota);
                    XElement elCodigoVerificacao = elInfNfse.Element(XName.Get("CodigoVerificacao", xmlns));
                    if (elCodigoVerificacao == null)
                        elCodigoVerificacao = elInfNfse.Element(XName.Get("CodigoVerificacao"));

                    string codVerificacao = elCodigoVerificacao?.Value;

                    // This is checked per response and after parsing. An empty batch with no
                    // responses passes silently, while one with responses fails with this message
                    // instead of the InvalidOperationException that First() would raise.
                    if (lote.ListaDeNotasFiscaisServico.Count() == 0)
                        throw new ApplicationException("Não foi possivel encontrar a nota no HOST!");

                    var nota = lote.ListaDeNotasFiscaisServico.First();
                    nota.CodVerificacao = codVerificacao;
                    nota.NumeroProtocolo = lote.NumeroRecibo;
                    nota.NumeroNota = numeroNota;
                    nota.NotaXmlAutorizado = xmlNota;
                    nota.StatusNota = StatusNota.Autorizada;
                    if (nota.DataHora == null || nota.DataHora == DateTime.MinValue)
                        nota.DataHora = DateTime.Now;
                }
            }
            catch (ApplicationException appE)
            {
                throw new Exception(appE.Message + " - StackTrace: " + appE.StackTrace);
            }
            catch (Exception ex)
            {
                throw new Exception("Ocorreram problemas durante a atualizacao do lote: " + ex.Message + " -  StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Single-note update for IssNet in its own namespace. It sets NumeroRps from
        /// IdentificacaoRps, trims the verification code, and fills the protocol when the note has
        /// none. StatusNota is not changed.
        /// </summary>
        public void AtualizaNotaIssNet(NotaFiscalServico nota, string xmlNotaAutorizada)
        {
            try
            {
                string namespaceIssNet = "http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd";

                XDocument xDoc = XDocument.Parse(xmlNotaAutorizada);

                XElement elRaiz = xDoc.Root;
                if (elRaiz == null)
                    throw new ApplicationException("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualizacao do Lote");

                XElement elNfse = elRaiz.Element(XName.Get("Nfse", namespaceIssNet));
                if (elNfse == null)
                    throw new ApplicationException("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualizacao do Lote");

                XElement elInfNfse = elNfse.Element(XName.Get("InfNfse", namespaceIssNet));
                if (elInfNfse == null)
                    throw new ApplicationException("Ocorreram problemas ao ler o xml (Elemento InfNfse) de Retorno da Consulta na atualizacao da Nota");

                XElement elCodigoVerificacao = elInfNfse.Element(XName.Get("CodigoVerificacao", namespaceIssNet));
                // The ?. guards only a missing element. For a present element, Value.Trim() always
                // yields a string.
                string codVerificacao = elCodigoVerificacao?.Value.Trim();

                XElement elNumero = elInfNfse.Element(XName.Get("Numero", namespaceIssNet));
                Int32.TryParse(elNumero?.Value, out int numeroNota);

                XElement elIdentificacaoRps = elInfNfse.Element(XName.Get("IdentificacaoRps", namespaceIssNet));
                XElement elNumeroRps = elIdentificacaoRps.Element(XName.Get("Numero", namespaceIssNet));
                Int32.TryParse(elNumeroRps?.Value, out int numeroRps);
                nota.NumeroRps = numeroRps;

                nota.CodVerificacao = codVerificacao.Trim();
                nota.NumeroNota = numeroNota;
                // The protocol is filled only when the note has none: from the lot's NumeroRecibo
                // if that is set, otherwise from the trimmed verification code, which is written
                // into both the lot's NumeroRecibo and the note's NumeroProtocolo. Writing back to
                // nota.Lote means later notes of the same lot take that receipt through the first
                // branch.
                if (string.IsNullOrEmpty(nota.NumeroProtocolo))
                {
                    if (!string.IsNullOrEmpty(nota.Lote.NumeroRecibo))
                        nota.NumeroProtocolo = nota.Lote.NumeroRecibo;
                    else
                    {
                        nota.Lote.NumeroRecibo = codVerificacao.Trim();
                        nota.NumeroProtocolo = codVerificacao.Trim();
                    }
                }
                nota.NotaXmlAutorizado = xmlNotaAutorizada;
                if (nota.DataHora == null || nota.DataHora == DateTime.MinValue)
                    nota.DataHora = DateTime.Now;
            }
            catch (ApplicationException appE)
            {
                throw new Exception(appE.Message + " - StackTrace: " + appE.StackTrace);
            }
            catch (Exception ex)
            {
                throw new Exception("Ocorreram problemas durante a atualizacao do lote: " + ex.Message + " -  StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Single-note update for IssNet 2.04. Unlike the batch V204 method, it reads only the
        /// ABRASF namespace, with no unqualified fallback. It requires the full path InfNfse,
        /// DeclaracaoPrestacaoServico, InfDeclaracaoPrestacaoServico, Rps, IdentificacaoRps, and
        /// each missing level has its own message. StatusNota is not changed.
        /// </summary>
        public void AtualizaNotaIssNetV204(NotaFiscalServico nota, string xmlNotaAutorizada)
        {
            try
            {
                string xmlns = "http://www.abrasf.org.br/nfse.xsd";

                XDocument xDoc = XDocument.Parse(xmlNotaAutorizada);

                XElement elRaiz = xDoc.Root;
                if (elRaiz == null)
                    throw new ApplicationException("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualizacao do Lote");

                XElement elNfse = elRaiz.Element(XName.Get("Nfse", xmlns));
                if (elNfse == null)
                    throw new ApplicationException("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualizacao do Lote");

                XElement elInfNfse = elNfse.Element(XName.Get("InfNfse", xmlns));
                if (elInfNfse == null)
                    throw new ApplicationException("Ocorreram problemas ao ler o xml (Elemento InfNfse) de Retorno da Consulta na atualizacao da Nota");

                XElement elDeclaracao = elInfNfse.Element(XName.Get("DeclaracaoPrestacaoServico", xmlns));
                if (elDeclaracao == null)
                    throw new ApplicationException("Ocorreram problemas ao ler o xml (Elemento DeclaracaoPrestacaoServico) de Retorno da Consulta na atualizacao da Nota");

                XElement elInfDeclaracao = elDeclaracao.Element(XName.Get("InfDeclaracaoPrestacaoServico", xmlns));
                if (elInfDeclaracao == null)
                    throw new ApplicationException("Ocorreram problemas ao ler o xml (Elemento InfDeclaracaoPrestacaoServico) de Retorno da Consulta na atualizacao da Nota");

                XElement elRps = elInfDeclaracao.Element(XName.Get("Rps", xmlns));
                if (elRps == null)
                    throw new ApplicationException("Ocorreram problemas ao ler o xml (Elemento Rps) de Retorno da Consulta na atualizacao da Nota");

                XElement elIdentificacaoRps = elRps.Element(XName.Get("IdentificacaoRps", xmlns));
                if (elIdentificacaoRps == null)
                    throw new ApplicationException("Ocorreram problemas ao ler o xml (Elemento IdentificacaoRps) de Retorno da Consulta na atualizacao da Nota");

                string codVerificacao = elInfNfse.Element(XName.Get("CodigoVerificacao", xmlns))?.Value;
                Int32.TryParse(elInfNfse.Element(XName.Get("Numero", xmlns))?.Value, out int numeroNota);
                // The RPS number comes from IdentificacaoRps inside the declaration, not directly
                // under InfNfse. Both numbers fall back to 0 when absent or non-numeric.
                Int32.TryParse(elIdentificacaoRps.Element(XName.Get("Numero", xmlns))?.Value, out int numeroRPS);

                nota.NumeroRps = numeroRPS;
                nota.CodVerificacao = codVerificacao.Trim();
                nota.NumeroNota = numeroNota;
                // The same protocol rule as AtualizaNotaIssNet applies: lot receipt first,
                // otherwise the trimmed verification code written to both the lot and the note.
                if (string.IsNullOrEmpty(nota.NumeroProtocolo))
                {
                    if (!string.IsNullOrEmpty(nota.Lote.NumeroRecibo))
                        nota.NumeroProtocolo = nota.Lote.NumeroRecibo;
                    else
                    {
                        nota.Lote.NumeroRecibo = codVerificacao.Trim();
                        nota.NumeroProtocolo = codVerificacao.Trim();
                    }
                }
                nota.NotaXmlAutorizado = xmlNotaAutorizada;
                if (nota.DataHora == null || nota.DataHora == DateTime.MinValue)
                    nota.DataHora = DateTime.Now;
            }
            catch (ApplicationException appE)
            {
                throw new Exception(appE.Message + " - StackTrace: " + appE.StackTrace);
            }
            catch (Exception ex)
            {
                // This general catch names version 2.04 in its prefix, which tells its failures
                // apart from those of the other IssNet methods.
                throw new Exception("Ocorreram problemas durante a atualizacao da nota Versão 2.04: " + ex.Message + " -  StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Batch update for WebIss Uberaba in the namespace without the .xsd suffix, onto the first
        /// note of the batch. As in the plain ABRASF batch method, the invoice number keeps the
        /// characters from index 6 on.
        /// </summary>
        public void RealizaAtualizacaoLoteWebIssUberaba(LoteNFSe lote, RetornoConsultaLoteNFSe retornoConsulta)
        {
            try
            {
                string abrasf = "http://www.abrasf.org.br/nfse";

                foreach (string xmlNota in retornoConsulta.XmlNotas)
                {
                    XDocument xDoc = XDocument.Parse(xmlNota);

                    XElement elRaiz = xDoc.Root;
                    if (elRaiz == null)
                    {
                        throw new ApplicationException("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualizacao do Lote");
                    }
                    XElement elNfse = elRaiz.Element(XName.Get("Nfse", abrasf));
                    if (elNfse == null)
                    {
                        throw new ApplicationException("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualizacao do Lote");
                    }
                    XElement elInfNfse = elNfse.Element(XName.Get("InfNfse", abrasf));
                    if (elInfNfse == null)
                    {
                        throw new ApplicationException("Ocorreram problemas ao ler o xml (Elemento InfNfse) de Retorno da Consulta na atualizacao do Lote");
                    }
                    NotaFiscalServico nota = lote.ListaDeNotasFiscaisServico.First();

                    XElement elCodigoVerificacao = elInfNfse.Element(XName.Get("CodigoVerificacao", abrasf));
                    string codVerificacao = elCodigoVerificacao.Value;

                    XElement elNumero = elInfNfse.Element(XName.Get("Numero", abrasf));
                    int numeroNota = Convert.ToInt32(elNumero.Value.Substring(6, (elNumero.Value.Length - 6)));

                    nota.CodVerificacao = codVerificacao;
                    nota.NumeroNota = numeroNota;
                    nota.NotaXmlAutorizado = xmlNota;
                    nota.StatusNota = StatusNota.Autorizada;
                    if (nota.DataHora == null || nota.DataHora == DateTime.MinValue)
                        nota.DataHora = DateTime.Now;
                }
            }
            catch (ApplicationException appE)
            {
                throw new Exception(appE.Message + " - StackTrace: " + appE.StackTrace);
            }
            catch (Exception ex)
            {
                throw new Exception("Ocorreram problemas durante a atualizacao do lote: " + ex.Message + " - StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Single-note update for WebIss Uberaba. The namespace depends on versaoNfse. From the
        /// declaration down, each element is tried in that namespace and then without one, and the
        /// RPS number is read from Rps/IdentificacaoRps under the declaration.
        /// </summary>
        public void AtualizaNotaWebIssUberaba(NotaFiscalServico nota, string xmlNotaAutorizada, VersaoSchemaNfse versaoNfse)
        {
            try
            {
                // The > test compares the enum's underlying values, so any VersaoSchemaNfse whose
                // value is above Versao1 switches to the .xsd-suffixed namespace.
                string sNamespaceXml = "http://www.abrasf.org.br/nfse";
                //Versão 2.03 está com xmlns= "http://www.abrasf.org.br/nfse.xsd"
                if (versaoNfse > VersaoSchemaNfse.Versao1)
                    sNamespaceXml = "http://www.abrasf.org.br/nfse.xsd";
                XDocument xDoc = XDocument.Parse(xmlNotaAutorizada);

                XElement elRaiz = xDoc.Root;
                if (elRaiz == null)
                {
                    throw new ApplicationException("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualizacao do Lote");
                }
                XElement elNfse = elRaiz.Element(XName.Get("Nfse", sNamespaceXml));
                if (elNfse == null)
                {
                    throw new ApplicationException("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualizacao do Lote");
                }
                XElement elInfNfse = elNfse.Element(XName.Get("InfNfse", sNamespaceXml));
                if (elInfNfse == null)
                {
                    throw new ApplicationException("Ocorreram problemas ao ler o xml (Elemento InfNfse) de Retorno da Consulta na atualizacao da Nota");
                }
                // If neither the namespaced nor the unqualified name exists, elDeclaracao is null,
                // and the next lookup throws a NullReferenceException that the general catch
                // reports.
                XElement elDeclaracao = elInfNfse.Element(XName.Get("DeclaracaoPrestacaoServico", sNamespaceXml)) ??
                               elInfNfse.Element(XName.Get("DeclaracaoPrestacaoServico"));
                XElement elInfDeclaracao = elDeclaracao.Element(XName.Get("InfDeclaracaoPrestacaoServico", sNamespaceXml)) ??
                              elDeclaracao.Element(XName.Get("InfDeclaracaoPrestacaoServico"));
                XElement elRps = elInfDeclaracao.Element(XName.Get("Rps", sNamespaceXml)) ??
                              elInfDeclaracao.Element(XName.Get("Rps"));

                XElement elCodigoVerificacao = elInfNfse.Element(XName.Get("CodigoVerificacao", sNamespaceXml));
                string codVerificacao = elCodigoVerificacao.Value;

                XElement elNumero = elInfNfse.Element(XName.Get("Numero", sNamespaceXml));
                // Four leading characters are dropped here, against six in the batch method for
                // this layout. For example, "12340042" becomes 42.
                int numeroNota = Convert.ToInt32(elNumero.Value.Substring(4, (elNumero.Value.Length - 4)));

                XElement elIdentificacaoRps = elRps.Element(XName.Get("IdentificacaoRps", sNamespaceXml));
                XElement elNumeroRps = elIdentificacaoRps.Element(XName.Get("Numero", sNamespaceXml));
                nota.NumeroRps = Convert.ToInt32(elNumeroRps.Value);

                nota.CodVerificacao = codVerificacao;
                // There is no fallback to the verification code here. An empty note protocol takes
                // the lot's NumeroRecibo even when that is empty too.
                if (string.IsNullOrEmpty(nota.NumeroProtocolo))
                    nota.NumeroProtocolo = nota.Lote.NumeroRecibo;
                nota.NumeroNota = numeroNota;
                nota.NotaXmlAutorizado = xmlNotaAutorizada;
                if (nota.DataHora == null || nota.DataHora == DateTime.MinValue)
                    nota.DataHora = DateTime.Now;
            }
            catch (ApplicationException appE)
            {
                throw new Exception(appE.Message + " - StackTrace: " + appE.StackTrace);
            }
            catch (Exception ex)
            {
                throw new Exception("Ocorreram problemas durante a atualizacao do lote: " + ex.Message + " - StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Delegates each response to AtualizaNotaSimpliss on the first note of the batch, so the
        /// last response's data is what remains. That method wraps its own errors as plain
        /// Exception, so they reach the general catch below and get this method's prefix in front
        /// of the already-prefixed message.
        /// </summary>
        public void RealizaAtualizacaoLoteSimpliss(LoteNFSe lote, RetornoConsultaLoteNFSe retornoConsulta)
        {
            try
            {
                foreach (var xmlNota in retornoConsulta.XmlNotas)
                {
                    NotaFiscalServico nota = lote.ListaDeNotasFiscaisServico.First();
                    AtualizaNotaSimpliss(nota, xmlNota);
                }
            }
            catch (ApplicationException appE)
            {
                throw new Exception(appE.Message + " - StackTrace: " + appE.StackTrace);
            }
            catch (Exception ex)
            {
                throw new Exception("Ocorreram problemas durante atualização do lote: " + ex.Message + " - StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Single-note update for the Simpliss layout. Unlike most other single-note methods, it
        /// also sets StatusNota to Autorizada and MensagemNota, and it does not read the RPS
        /// number.
        /// </summary>
        public void AtualizaNotaSimpliss(NotaFiscalServico nota, string xmlNotaAutorizada)
        {
            try
            {
                string sNamespaceXml = "http://www.sistema.com.br/Nfse/arquivos/nfse_3.xsd";
                XDocument xDoc = XDocument.Parse(xmlNotaAutorizada);

                XElement elRaiz = xDoc.Root ?? throw new ApplicationException("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualização do Lote");
                // When the root has no Nfse child, the root itself is used, so the XML may be
                // either a wrapper holding Nfse or an Nfse element at the root.
                XElement elNfse = elRaiz.Element(XName.Get("Nfse", sNamespaceXml)) ?? elRaiz;
                if (elNfse == null)
                {
                    throw new ApplicationException("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualização do Lote");
                }
                XElement elInfNfse = elNfse.Element(XName.Get("InfNfse", sNamespaceXml))
                              ?? throw new ApplicationException("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualização do Lote");
                // A missing CodigoVerificacao stores null rather than throwing. A missing or
                // non-numeric Numero stores 0 through TryParse below.
                nota.CodVerificacao = elInfNfse.Element(XName.Get("CodigoVerificacao", sNamespaceXml))?.Value;

                Int32.TryParse(elInfNfse.Element(XName.Get("Numero", sNamespaceXml))?.Value, out int numeroNota);
                nota.NumeroNota = numeroNota;
                nota.NotaXmlAutorizado = xmlNotaAutorizada;
                nota.MensagemNota = "Nota autorizada";
                // An empty note protocol takes the lot's NumeroRecibo. Unlike the IssNet methods,
                // there is no fallback to the verification code.
                if (string.IsNullOrEmpty(nota.NumeroProtocolo))
                    nota.NumeroProtocolo = nota.Lote.NumeroRecibo;
                nota.StatusNota = StatusNota.Autorizada;
                if (nota.DataHora == null || nota.DataHora == DateTime.MinValue)
                    nota.DataHora = DateTime.Now;
            }
            catch (ApplicationException appE)
            {
                throw new Exception(appE.Message + " - StackTrace: " + appE.StackTrace);
            }
            catch (Exception ex)
            {
                throw new Exception("Ocorreram problemas durante atualização do lote: " + ex.Message + " - StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Batch update for the national layout, NFSe then infNFSe in the national namespace, onto
        /// the first note of the batch.
        /// </summary>
        public void RealizaAtualizacaoLoteIssNetNacional(LoteNFSe lote, RetornoConsultaLoteNFSe retornoConsulta)
        {
            try
            {
                // This check runs before any parsing, so an empty batch fails even when there are
                // no responses.
                if (lote.ListaDeNotasFiscaisServico.Count() == 0)
                    throw new ApplicationException("Não foi possível encontrar a nota no HOST");

                string sNamespace = "http://www.sped.fazenda.gov.br/nfse";
                foreach (string XmlNota in retornoConsulta.XmlNotas)
                {
                    XDocument xDoc = XDocument.Parse(XmlNota);

                    XElement xRoot = xDoc.Root ?? throw new ApplicationException("Ocorreram problemas ao ler xml de retorno da consulta na atualização do Lote");
                    XElement xnfse = xRoot.Element(XName.Get("NFSe", sNamespace)) ?? throw new ApplicationException("Não encontrado o elemento NFSe no retorno da consulta do lote para atualização");
                    XElement xinfnfse = xnfse.Element(XName.Get("infNFSe", sNamespace)) ?? throw new ApplicationException("Não encontrado o elemento infNFSe no retorno da consulta do lote para atualização");

                    // Id is read first as a namespaced attribute and then as a plain one.
                    // Attributes without a prefix are in no namespace under XML namespace rules,
                    // so the plain lookup covers the unprefixed form.
                    string xId = xinfnfse.Attribute(XName.Get("Id", sNamespace))?.Value ??
                                 xinfnfse.Attribute(XName.Get("Id"))?.Value;
                    if (string.IsNullOrEmpty(xId))
                        throw new ApplicationException("Não foi encontrada a chave de acesso da nota autorizada para atualização");

                    XElement xnNFSe = xinfnfse.Element(XName.Get("nNFSe", sNamespace));
                    Int32.TryParse(xnNFSe?.Value, out int numeroNota);

                    NotaFiscalServico nota = lote.ListaDeNotasFiscaisServico.First();

                    // The verification code is the 50 characters starting at index 3 of Id, so Id
                    // must be at least 53 characters long. A shorter Id makes Substring throw
                    // ArgumentOutOfRangeException, which the general catch reports. For a
                    // 53-character Id, the first three characters are dropped and the rest kept.
                    nota.CodVerificacao = xId.Substring(3, 50);

                    // The protocol is overwritten for every response, not only when empty. If the
                    // lot has no receipt, the verification code becomes both the lot's
                    // NumeroRecibo and the note's protocol, so a second response reuses that first
                    // code through the first branch.
                    if (!string.IsNullOrEmpty(nota.Lote.NumeroRecibo))
                        nota.NumeroProtocolo = nota.Lote.NumeroRecibo;
                    else
                    {
                        nota.Lote.NumeroRecibo = nota.CodVerificacao;
                        nota.NumeroProtocolo = nota.CodVerificacao;
                    }

                    nota.NumeroNota = numeroNota;
                    nota.NotaXmlAutorizado = XmlNota;
                    // A cancellation event in the CompNfse's ListaEvento (as the RPS query reads it)
                    // keeps the note cancelled.
                    nota.StatusNota = ConsultaNotaRpsNFSeAbrasf.EventoCancelamento(xRoot, sNamespace) ? StatusNota.Cancelada : StatusNota.Autorizada;
                    if (nota.DataHora == null || nota.DataHora == DateTime.MinValue)
                        nota.DataHora = DateTime.Now;
                }
            }
            catch (ApplicationException appE)
            {
                throw new Exception(appE.Message + " - StackTrace: " + appE.StackTrace);
            }
            catch (Exception ex)
            {
                throw new Exception("Erro na atualização do lote: " + ex.Message + " - StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Single-note update for the national layout. It requires NFSe, infNFSe, DPS and infDPS,
        /// and reads the RPS number from nDPS under infDPS. The verification code is cut from Id as
        /// in the batch method, 50 characters from index 3; a missing or short Id makes Substring
        /// fail, and the general catch reports it with the version prefix.
        /// </summary>
        public void AtualizaNotaIssNetNacional(NotaFiscalServico nota, string xmlNotaAutorizada)
        {
            try
            {
                string sNamespace = "http://www.sped.fazenda.gov.br/nfse";
                XDocument xDoc = XDocument.Parse(xmlNotaAutorizada);

                XElement xRoot = xDoc.Root ?? throw new ApplicationException("Não localizado elemento raiz no XML autorizado na atualização da nota.");
                XElement xnfse = xRoot.Element(XName.Get("NFSe", sNamespace)) ?? throw new ApplicationException("Não localizado o elemento NFSe no XML autorizado na atualização da nota.");
                XElement xinfnfse = xnfse.Element(XName.Get("infNFSe", sNamespace)) ?? throw new ApplicationException("Não localizado do elemento infNFSe no XML autorizado na atualização da nota.");
                XElement xDPS = xinfnfse.Element(XName.Get("DPS", sNamespace)) ?? throw new ApplicationException("Não localizado o elemento DPS no XML autorizadao na atualização da nota.");
                XElement xinfDPS = xDPS.Element(XName.Get("infDPS", sNamespace)) ?? throw new ApplicationException("Não localizado o elemento infDPS no XML autorizadao na atualização da nota.");

                string xIdNFSe = xinfnfse.Attribute(XName.Get("Id", sNamespace))?.Value ?? xinfnfse.Attribute(XName.Get("Id"))?.Value;

                // Both numbers fall back to 0 when absent or non-numeric, because TryParse
                // receives null or the bad text.
                Int32.TryParse(xinfnfse.Element(XName.Get("nNFSe", sNamespace))?.Value, out int numeroNota);
                Int32.TryParse(xinfDPS.Element(XName.Get("nDPS", sNamespace))?.Value, out int numeroRps);
                nota.NumeroRps = numeroRps;
                nota.CodVerificacao = xIdNFSe.Substring(3, 50);
                nota.NumeroNota = numeroNota;
                nota.NotaXmlAutorizado = xmlNotaAutorizada;
                // Here the status is always Autorizada; no event list is consulted.
                nota.StatusNota = StatusNota.Autorizada;
                // The protocol is filled only when the note has none: lot receipt first, otherwise
                // the verification code written to both the lot and the note, as in the IssNet
                // methods.
                if (string.IsNullOrEmpty(nota.NumeroProtocolo))
                {
                    if (!string.IsNullOrEmpty(nota.Lote.NumeroRecibo))
                        nota.NumeroProtocolo = nota.Lote.NumeroRecibo;
                    else
                    {
                        nota.Lote.NumeroRecibo = nota.CodVerificacao;
                        nota.NumeroProtocolo = nota.CodVerificacao;
                    }
                }
                if (nota.DataHora == null || nota.DataHora == DateTime.MinValue)
                    nota.DataHora = DateTime.Now;
            }
            catch (ApplicationException appE)
            {
                throw new Exception(appE.Message + " - StackTrace: " + appE.StackTrace);
            }
            catch (Exception ex)
            {
                throw new Exception("Ocorreram problemas durante a atualização da nota Versao 1.01 Nacional: " + ex.Message + " - StackTrace: " + ex.StackTrace);
            }
        }
    }
}
