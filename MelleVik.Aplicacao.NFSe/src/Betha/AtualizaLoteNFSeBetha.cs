/*
 * Copies the results of a Betha NFS-e query into the application's note entities.
 * RealizaAtualizacaoLote walks each returned note XML of a query result and writes the number,
 * verification code, authorized XML and Autorizada status onto a note of the given lot.
 * AtualizaNota does the same for one known note from a single authorized XML, and also takes the
 * RPS number from that XML. Both read the XML with LINQ to XML under the single Betha namespace.
 * Both rethrow any failure as a plain Exception whose message carries the original message and
 * stack trace.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;

namespace MelleVik.Aplicacao.NFSe.Betha
{
    public class AtualizaLoteNFSeBetha : IAtualizaLoteNFSe
    {
        /// <summary>
        /// Every element lookup below is qualified with this namespace, so a reply whose elements
        /// use another namespace, or none, fails the InfNfse check and is reported as unreadable.
        /// </summary>
        private const string xmlns = @"http://www.betha.com.br/e-nota-contribuinte-ws";

        public void RealizaAtualizacaoLote(LoteNFSe lote, RetornoConsultaLoteNFSe retornoConsulta)
        {
            try
            {
                // Each reply updates the note of the lot whose RPS number it carries, or the first
                // note when no note matches.
                foreach (var xmlNota in retornoConsulta.XmlNotas)
                {
                    // Parse throws XmlException on malformed text; that reaches the general catch
                    // and stops the loop, while notes updated by earlier replies keep their
                    // changes.
                    XDocument xmlDocument = XDocument.Parse(xmlNota);
                    XElement root = xmlDocument.Root;

                    if (root == null)
                    {
                        throw new ApplicationException(string.Format("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualizacao do Lote"));
                    }

                    XElement infNFSe = root.Element(XName.Get("InfNfse", xmlns));

                    if (infNFSe == null)
                    {
                        throw new ApplicationException(string.Format("Ocorreram problemas ao ler o xml (Elemento InfNfse) de Retorno da Consulta na atualizacao do Lote"));
                    }

                    // Elements on a sequence yields nothing once any level is missing, so a reply
                    // without the full path down to IdentificacaoRps/Numero gives null here
                    // instead of throwing.
                    XElement numeroRpsNota = infNFSe.Elements(XName.Get("DeclaracaoPrestacaoServico", xmlns))
                        .Elements(XName.Get("InfDeclaracaoPrestacaoServico", xmlns))
                        .Elements(XName.Get("Rps", xmlns))
                        .Elements(XName.Get("IdentificacaoRps", xmlns))
                        .Elements(XName.Get("Numero", xmlns))
                        .FirstOrDefault();

                    int numRps;
                    NotaFiscalServico notaFiscalServico = null;
                    // Example: a reply carrying RPS number 15, against a lot holding notes with
                    // NumeroRps 14 and 15, updates the second note; a value such as "15a" fails
                    // TryParse and the first note is used. First() on an empty lot throws
                    // InvalidOperationException, which is reported through the general catch.
                    if (numeroRpsNota != null && int.TryParse(numeroRpsNota.Value, out numRps))
                        notaFiscalServico = lote.ListaDeNotasFiscaisServico.FirstOrDefault(n => n.NumeroRps == numRps);
                    if (notaFiscalServico == null)
                        notaFiscalServico = lote.ListaDeNotasFiscaisServico.First();

                    // codigo verificacao da nfse
                    XElement cVerificacao = infNFSe.Element(XName.Get("CodigoVerificacao", xmlns));
                    // Element returns null when CodigoVerificacao or Numero is absent, so .Value
                    // then throws NullReferenceException, and a non-numeric Numero makes
                    // Convert.ToInt32 throw FormatException; both end in the general catch.
                    string codigoVerificacao = cVerificacao.Value;

                    // Element searches only the direct children of InfNfse, so this reads the
                    // NFS-e number and not the RPS Numero nested deeper in the declaration.
                    XElement numNfse = infNFSe.Element(XName.Get("Numero", xmlns));
                    int numNota = Convert.ToInt32(numNfse.Value);
                    
                    notaFiscalServico.CodVerificacao = codigoVerificacao;
                    notaFiscalServico.NumeroNota = numNota;
                    notaFiscalServico.NotaXmlAutorizado = xmlNota;
                    // Only the lot update sets the status; AtualizaNota leaves StatusNota as it
                    // was.
                    notaFiscalServico.StatusNota = StatusNota.Autorizada;

                    // The timestamp is filled only when unset or MinValue, so a note that is
                    // already dated keeps its date across repeated queries.
                    if (notaFiscalServico.DataHora == null || notaFiscalServico.DataHora == DateTime.MinValue)
                        notaFiscalServico.DataHora = DateTime.Now;
                }
            }
            catch (ApplicationException exc)
            {
                // This catch must come before the general one, because ApplicationException
                // derives from Exception and C# rejects a catch placed after one for its base
                // type; it keeps the validation message without a prefix.
                throw new Exception(string.Format("{0} - StackTrace: {1}", exc.Message, exc.StackTrace));
            }
            catch (Exception ex)
            {
                // Any other failure gets a generic prefix, and only text is carried over: the new
                // exception has no inner exception.
                throw new Exception(string.Format("Ocorreram problemas durante a atualizacao do lote: {0} -  StackTrace: {1}", ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Fills one note from a single authorized NFS-e XML. Unlike the lot update, it requires
        /// the DeclaracaoPrestacaoServico, InfDeclaracaoPrestacaoServico and Rps levels, reports
        /// each missing level by name, and overwrites NumeroRps with the value found there.
        /// </summary>
        public void AtualizaNota(NotaFiscalServico nota, string xmlNotaAutorizada)
        {
            try
            {
                XDocument xmlDocument = XDocument.Parse(xmlNotaAutorizada);
                XElement root = xmlDocument.Root;

                if (root == null)
                {
                    throw new ApplicationException(string.Format("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualizacao do Lote"));
                }

                XElement infNFSe = root.Element(XName.Get("InfNfse", xmlns));

                if (infNFSe == null)
                {
                    throw new ApplicationException("Ocorreram problemas ao ler o xml (Elemento InfNfse) de Retorno da Consulta na atualizacao da Nota");
                }

                // codigo verificacao da nfse
                XElement cVerificacao = infNFSe.Element(XName.Get("CodigoVerificacao", xmlns));
                string codigoVerificacao = cVerificacao.Value;

                XElement numNfse = infNFSe.Element(XName.Get("Numero", xmlns));
                int numNota = Convert.ToInt32(numNfse.Value);

                XElement declaracaoPrestadorServico = infNFSe.Element(XName.Get("DeclaracaoPrestacaoServico", xmlns));

                if (declaracaoPrestadorServico == null)
                {
                    throw new ApplicationException("Ocorreram problemas ao ler o xml (Elemento DeclaracaoPrestacaoServico)");
                }

                XElement infDps = declaracaoPrestadorServico.Element(XName.Get("InfDeclaracaoPrestacaoServico", xmlns));

                if (infDps == null)
                {
                    throw new ApplicationException("Ocorreram problemas ao ler o xml (Elemento InfDeclaracaoPrestacaoServico)");
                }

                XElement rps = infDps.Element(XName.Get("Rps", xmlns));

                if (rps == null)
                {
                    throw new ApplicationException("Ocorreram problemas ao ler o xml (Elemento Rps)");
                }

                XElement identificacaoRps = rps.Element(XName.Get("IdentificacaoRps", xmlns));
                // IdentificacaoRps and its Numero are not checked, so their absence or a
                // non-numeric number surfaces as NullReferenceException or FormatException in the
                // general catch.
                XElement numeroRps = identificacaoRps.Element(XName.Get("Numero", xmlns));
                nota.NumeroRps = Convert.ToInt32(numeroRps.Value);

                nota.CodVerificacao = codigoVerificacao;
                nota.NumeroNota = numNota;
                nota.NotaXmlAutorizado = xmlNotaAutorizada;

                if (nota.DataHora == null || nota.DataHora == DateTime.MinValue)
                    nota.DataHora = DateTime.Now;
            }
            catch (ApplicationException exc)
            {
                throw new Exception(string.Format("{0} - StackTrace: {1}", exc.Message, exc.StackTrace));
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Ocorreram problemas durante a atualizacao do lote: {0} -  StackTrace: {1}", ex.Message, ex.StackTrace));
            }
        }
    }
}
