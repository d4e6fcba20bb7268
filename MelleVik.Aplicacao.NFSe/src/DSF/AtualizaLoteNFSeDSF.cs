/*
 * Reads the XML that DSF NFS-e query services return and copies the authorization data
 * (verification code, note number, RPS number, raw XML) into NotaFiscalServico entities. The two
 * batch methods write each returned XML into the first note of the batch. AtualizaNota and the two
 * RPS methods update the note they are given. The RPS methods return silently when the expected
 * structure or numbers are missing, and on success they remember the note for ObterNotaAtualizada.
 * The V204 methods read elements in the ABRASF 2.04 namespace, while the others read unqualified
 * names. Every failure is rethrown as a plain Exception whose message carries the stack trace
 * text.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;

namespace MelleVik.Aplicacao.NFSe.DSF
{
    public class AtualizaLoteNFSeDSF : IAtualizaLoteNFSe, IAtualizaNotaRpsDSF, IAtualizaLoteNFSePadrao
    {
        /// <summary>
        /// Set only by AtualizaNotaRps and AtualizaNotaRpsV204 on success. It is null until one of
        /// them succeeds, and a later early return leaves the previous note in place.
        /// </summary>
        private NotaFiscalServico NotaFiscal;

        public void RealizaAtualizacaoLote(LoteNFSe lote, RetornoConsultaLoteNFSe retornoConsulta)
        {
            try
            {
                // Every XML in the list is written into the same first note, so when several are
                // returned the last one wins.
                foreach (string nota in retornoConsulta.XmlNotas)
                {
                    XDocument documentoConsultaLote = XDocument.Parse(nota);
                    XElement rootDocumentoConsulta = documentoConsultaLote.Root;

                    if (rootDocumentoConsulta == null)
                        throw new ApplicationException("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualizacao do Lote");

                    // No namespace is given, so a namespaced ListaNFSe does not match and the
                    // method throws.
                    XElement listaNfSe = rootDocumentoConsulta.Element(XName.Get("ListaNFSe"));

                    if (listaNfSe == null)
                        throw new ApplicationException("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualizacao do Lote");

                    XElement consultaNfse = listaNfSe.Element(XName.Get("ConsultaNFSe", ""));

                    if (consultaNfse == null)
                        throw new ApplicationException("Ocorreram problemas ao ler o xml (Elemento ConsultaNFSe) de Retorno da Consulta na atualizacao do Lote");

                    // First throws InvalidOperationException on an empty list, and the catch below
                    // wraps it.
                    NotaFiscalServico notaFiscal = lote.ListaDeNotasFiscaisServico.First();

                    XElement codVerificacao = consultaNfse.Element(XName.Get("CodigoVerificacao", ""));
                    // A missing CodigoVerificacao or NumeroNFe causes a NullReferenceException,
                    // which reaches the generic catch.
                    string codVerif = codVerificacao.Value;

                    XElement numeroNota = consultaNfse.Element(XName.Get("NumeroNFe", ""));
                    // Convert.ToInt32 throws FormatException on non-numeric text and
                    // OverflowException on values outside the Int32 range.
                    Int32 numNota = Convert.ToInt32(numeroNota.Value);

                    notaFiscal.CodVerificacao = codVerif;
                    notaFiscal.NumeroNota = numNota;
                    notaFiscal.NotaXmlAutorizado = nota;
                    notaFiscal.StatusNota = StatusNota.Autorizado;
                    // A timestamp is filled in only when it is absent or MinValue, so an existing
                    // emission time is kept.
                    if (!notaFiscal.DataHora.HasValue || notaFiscal.DataHora.Value == DateTime.MinValue)
                        notaFiscal.DataHora = DateTime.Now;
                }
            }
            catch (ApplicationException e)
            {
                // The structural ApplicationExceptions keep their own message; any other error
                // gets the generic prefix below.
                throw new Exception(e.Message + " - StackTrace: " + e.StackTrace);
            }
            catch (Exception e)
            {
                throw new Exception("Ocorreram problemas durante a atualizacao do lote: " + e.Message + " -  StackTrace: " + e.StackTrace);
            }
        }

        public void RealizaAtualizacaoLoteDSFV204(LoteNFSe lote, RetornoConsultaLoteNFSe retornoConsulta)
        {
            try
            {
                string namespace_ = "http://www.abrasf.org.br/nfse.xsd";
                foreach (var r in retornoConsulta.XmlNotas)
                {
                    var xmlNota = XDocument.Parse(r);
                    var raizNota = xmlNota.Root;

                    if (raizNota == null)
                        throw new Exception("Xml de nota autorizada sem elemento raiz!");

                    // The namespaced element is tried first and the unqualified one second;
                    // InfNfse below follows the same order.
                    var nfe = raizNota.Element(XName.Get("Nfse", namespace_));
                    if (nfe == null)
                        nfe = raizNota.Element(XName.Get("Nfse"));

                    if (nfe == null)
                        throw new Exception("Não encontrado elemento Nfse no xml");

                    var infNfse = nfe.Element(XName.Get("InfNfse", namespace_));
                    if (infNfse == null)
                        infNfse = nfe.Element(XName.Get("InfNfse"));
                    if (infNfse == null)
                        throw new Exception("Não encontrado elemento InfNfse no xml");

                    var notaFiscal = lote.ListaDeNotasFiscaisServico.First();

                    // A missing CodigoVerificacao leaves the code null without throwing.
                    var codigoVerificacao = infNfse.Element(XName.Get("CodigoVerificacao", namespace_))?.Value;

                    // Convert.ToInt32 returns 0 for a null string, so a missing Numero sets
                    // NumeroNota to 0 instead of throwing.
                    var numeroNota = Convert.ToInt32(infNfse.Element(XName.Get("Numero", namespace_))?.Value);

                    notaFiscal.CodVerificacao = codigoVerificacao;
                    notaFiscal.NumeroNota = Convert.ToInt32(numeroNota);
                    notaFiscal.NotaXmlAutorizado = r;
                    notaFiscal.StatusNota = StatusNota.Autorizado;
                    if (!notaFiscal.DataHora.HasValue || notaFiscal.DataHora.Value == DateTime.MinValue)
                        notaFiscal.DataHora = DateTime.Now;
                }
            }
            catch (Exception e)
            {
                // All errors here, including the "not found" ones, are wrapped the same way with
                // no prefix.
                throw new Exception(e.Message + " - StackTrace: " + e.StackTrace);
            }
        }

        /// <summary>
        /// Takes the same path as RealizaAtualizacaoLote but also reads NumeroRPS. It does not set
        /// StatusNota and does not record the note for ObterNotaAtualizada.
        /// </summary>
        public void AtualizaNota(NotaFiscalServico nota, string xmlNotaAutorizada)
        {
            try
            {
                XDocument documentoConsultaLote = XDocument.Parse(xmlNotaAutorizada);

                XElement rootDocumentoConsulta = documentoConsultaLote.Root;
                if (rootDocumentoConsulta == null)
                {
                    throw new ApplicationException("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualizacao do Lote");
                }

                XElement listaNfSe = rootDocumentoConsulta.Element(XName.Get("ListaNFSe", ""));
                if (listaNfSe == null)
                {
                    throw new ApplicationException("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualizacao do Lote");
                }

                XElement consultaNfse = listaNfSe.Element(XName.Get("ConsultaNFSe", ""));
                if (consultaNfse == null)
                {
                    throw new ApplicationException("Ocorreram problemas ao ler o xml (Elemento ConsultaNFSe) de Retorno da Consulta na atualizacao da Nota");
                }

                XElement codVerificacao = consultaNfse.Element(XName.Get("CodigoVerificacao", ""));
                string codVerif = codVerificacao.Value;

                XElement numeroNota = consultaNfse.Element(XName.Get("NumeroNFe", ""));
                Int32 numNota = Convert.ToInt32(numeroNota.Value);

                XElement numeroRps = consultaNfse.Element(XName.Get("NumeroRPS", ""));
                // Every value is parsed before this assignment, so a bad NumeroNFe leaves the note
                // untouched. A bad NumeroRPS throws here, also before any field is written.
                nota.NumeroRps = Convert.ToInt32(numeroRps.Value);

                nota.CodVerificacao = codVerif;
                nota.NumeroNota = numNota;
                nota.NotaXmlAutorizado = xmlNotaAutorizada;
                if (!nota.DataHora.HasValue || nota.DataHora.Value == DateTime.MinValue)
                    nota.DataHora = DateTime.Now;
            }
            catch (ApplicationException e)
            {
                throw new Exception(String.Format("{0} - StackTrace: {1}", e.Message, e.StackTrace));
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("Ocorreram problemas durante a atualizacao do lote: {0} -  StackTrace: {1}", e.Message, e.StackTrace));
            }
        }

        /// <summary>
        /// Reads NotasConsultadas/Nota. When either element is missing or a number does not parse,
        /// it returns with the note unchanged.
        /// </summary>
        public void AtualizaNotaRps(NotaFiscalServico nota, string xmlNotaAutorizada)
        {
            try
            {
                XDocument documentoConsultaLote = XDocument.Parse(xmlNotaAutorizada);

                XElement rootDocumentoConsulta = documentoConsultaLote.Root;
                XElement notasConsultadas = rootDocumentoConsulta.Element(XName.Get("NotasConsultadas", ""));
                if (notasConsultadas == null) return;

                XElement notaElement = notasConsultadas.Element(XName.Get("Nota", ""));
                if (notaElement == null) return;

                // A missing child element here throws a NullReferenceException, which the generic
                // catch wraps.
                string numeroRps = notaElement.Element(XName.Get("NumeroRPS", "")).Value;
                string numeroNota = notaElement.Element(XName.Get("NumeroNota", "")).Value;
                string codVerificacao = notaElement.Element(XName.Get("CodigoVerificacao", "")).Value;

                // Both numbers are parsed before any assignment, so the note is updated completely
                // or not at all.
                if (!int.TryParse(numeroRps, out int numRps)) return;
                if (!int.TryParse(numeroNota, out int numNfse)) return;

                nota.NumeroRps = numRps;
                nota.NumeroNota = numNfse;
                nota.CodVerificacao = codVerificacao;
                // The protocol number receives the same value as the verification code.
                nota.NumeroProtocolo = codVerificacao;
                // Only the Nota element is stored, unformatted, not the whole response.
                nota.NotaXmlAutorizado = notaElement.ToString(SaveOptions.DisableFormatting);

                if (!nota.DataHora.HasValue || nota.DataHora.Value == DateTime.MinValue)
                    nota.DataHora = DateTime.Now;

                NotaFiscal = nota;
            }
            catch (ApplicationException e)
            {
                throw new Exception(e.Message + " - StackTrace: " + e.StackTrace);
            }
            catch (Exception e)
            {
                throw new Exception("Ocorreram problemas durante a atualizacao do lote: " + e.Message + " -  StackTrace: " + e.StackTrace);
            }
        }

        /// <summary>
        /// Walks
        /// Nfse/InfNfse/DeclaracaoPrestacaoServico/InfDeclaracaoPrestacaoServico/Rps/IdentificacaoRps,
        /// all in the ABRASF namespace and with no unqualified fallback. Any missing step returns
        /// with the note unchanged.
        /// </summary>
        public void AtualizaNotaRpsV204(NotaFiscalServico nota, string xmlNotaAutorizada)
        {
            try
            {
                string namespace_ = "http://www.abrasf.org.br/nfse.xsd";
                XDocument documentoConsulta = XDocument.Parse(xmlNotaAutorizada);
                XElement raiz = documentoConsulta.Root;

                XElement respostaConsultaNotaV02 = raiz.Element(XName.Get("Nfse", namespace_));
                if (respostaConsultaNotaV02 == null) return;

                XElement infNFSe = respostaConsultaNotaV02.Element(XName.Get("InfNfse", namespace_));
                if (infNFSe == null) return;

                XElement declaracaoPrestacaoServico = infNFSe.Element(XName.Get("DeclaracaoPrestacaoServico", namespace_));
                if (declaracaoPrestacaoServico == null) return;

                XElement infDeclaracaoPrestacaoServico = declaracaoPrestacaoServico.Element(XName.Get("InfDeclaracaoPrestacaoServico", namespace_));
                if (infDeclaracaoPrestacaoServico == null) return;

                XElement rps = infDeclaracaoPrestacaoServico.Element(XName.Get("Rps", namespace_));
                if (rps == null) return;

                XElement identificacaoRps = rps.Element(XName.Get("IdentificacaoRps", namespace_));
                if (identificacaoRps == null) return;

                string numeroRps = identificacaoRps.Element(XName.Get("Numero", namespace_))?.Value;
                // Both numbers come from elements named Numero: the note number from InfNfse and
                // the RPS number from IdentificacaoRps.
                string numeroNota = infNFSe.Element(XName.Get("Numero", namespace_))?.Value;
                string codVerificacao = infNFSe.Element(XName.Get("CodigoVerificacao", namespace_))?.Value;

                // TryParse returns false for null, so a missing Numero also ends the method here.
                if (!int.TryParse(numeroRps, out int numRps)) return;
                if (!int.TryParse(numeroNota, out int numNfse)) return;

                nota.NumeroRps = numRps;
                nota.NumeroNota = numNfse;
                nota.CodVerificacao = codVerificacao;
                nota.NumeroProtocolo = codVerificacao;
                // The whole Nfse element is stored, unformatted.
                nota.NotaXmlAutorizado = respostaConsultaNotaV02.ToString(SaveOptions.DisableFormatting);

                if (!nota.DataHora.HasValue || nota.DataHora.Value == DateTime.MinValue)
                    nota.DataHora = DateTime.Now;

                NotaFiscal = nota;
            }
            catch (ApplicationException e)
            {
                throw new Exception(e.Message + " - StackTrace: " + e.StackTrace);
            }
            catch (Exception e)
            {
                throw new Exception("Ocorreram problemas durante a atualizacao da nota: " + e.Message + " -  StackTrace: " + e.StackTrace);
            }
        }

        /// <summary>
        /// Returns the note last completed by one of the RPS methods, or null.
        /// </summary>
        public NotaFiscalServico ObterNotaAtualizada()
        {
            return NotaFiscal;
        }
    }
}
