/*
 * Reads an ABRASF-namespaced authorized NFS-e XML and copies its note number, verification code
 * and RPS number onto a NotaFiscalServico. AtualizaNota walks CompNfse, Nfse and InfNfse, then
 * DeclaracaoPrestacaoServico, InfDeclaracaoPrestacaoServico, Rps and IdentificacaoRps in a fixed
 * order, and throws an ApplicationException at the first missing level. It writes to the note only
 * after every lookup and conversion has succeeded. Every failure leaves as a plain Exception whose
 * message carries the original stack trace as text.
 */
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades.NFSe;
using System;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.NFSe.Fiorilli
{
    public class AtualizaLoteNFSeFiorilli : IAtualizaLoteNFSe
    {
        /// <summary>
        /// Namespace that qualifies every element lookup below; elements in another namespace or in
        /// none are not found and trigger the missing-element exceptions.
        /// </summary>
        const string xmlns = "http://www.abrasf.org.br/nfse.xsd";

        public void RealizaAtualizacaoLote(LoteNFSe lote, RetornoConsultaLoteNFSe retornoConsulta)
        {
            throw new NotImplementedException();
        }

        public void AtualizaNota(NotaFiscalServico nota, string xmlNotaAutorizada)
        {
            try
            {
                // Invalid XML makes Parse throw an XmlException, which is not an
                // ApplicationException, so it ends in the second catch with the 'atualizacao do
                // lote' prefix.
                XDocument xmlRetornoGerarNfse = XDocument.Parse(xmlNotaAutorizada);

                XElement rootConsulta = xmlRetornoGerarNfse.Root;
                if (rootConsulta == null)
                    throw new ApplicationException("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualizacao do Lote");

                XElement? compNfseElement = rootConsulta.Element(XName.Get("CompNfse", xmlns));
                if (compNfseElement == null)
                    throw new ApplicationException("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualizacao do Lote");

                XElement? nfseElement = compNfseElement.Element(XName.Get("Nfse", xmlns));
                if (nfseElement == null)
                    throw new ApplicationException("Ocorreram problemas ao ler o xml (Elemento InfNfse) de Retorno da Consulta na atualizacao da Nota");

                XElement? infNfse = nfseElement.Element(XName.Get("InfNfse", xmlns));
                if (infNfse == null)
                    throw new ApplicationException("Ocorreram problemas ao ler o xml (Elemento InfNfse) de Retorno da Consulta na atualizacao da Nota");

                XElement? numeroNotaElement = infNfse?.Element(XName.Get("Numero", xmlns));
                if (numeroNotaElement == null)
                    throw new ApplicationException("Ocorreram problemas ao ler o xml (Elemento Numero - Numero da Nota) de Retorno da Consulta na atualizacao da Nota");

                // Convert.ToInt32 turns text such as "1520" into 1520; a non-numeric or
                // out-of-range value throws FormatException or OverflowException before the note
                // is touched.
                var numeroNota = 0;
                if (numeroNotaElement != null)
                    numeroNota = Convert.ToInt32(numeroNotaElement.Value);

                // CodigoVerificacao is optional: when it is absent the code stays empty, and that
                // later stops the XML from being stored on the note.
                XElement? codVerificacaoElement = infNfse?.Element(XName.Get("CodigoVerificacao", xmlns));
                var codVerificacao = string.Empty;
                if (codVerificacaoElement != null)
                    codVerificacao = codVerificacaoElement.Value;


                XElement declaracaoPrestacaoServico = infNfse.Element(XName.Get("DeclaracaoPrestacaoServico", xmlns));
                if (declaracaoPrestacaoServico == null)
                    throw new ApplicationException("Ocorreram problemas ao ler o xml (Elemento DeclaracaoPrestacaoServico) de Retorno da Consulta na atualização da nota!");

                XElement infDeclaracaoPrestacaoServico = declaracaoPrestacaoServico.Element(XName.Get("InfDeclaracaoPrestacaoServico", xmlns));
                if (infDeclaracaoPrestacaoServico == null)
                    throw new ApplicationException("Ocorreram problemas ao ler o xml (Elemento InfDeclaracaoPrestacaoServico) de Retorno da Consulta na atualização da nota!");

                XElement elementoRps = infDeclaracaoPrestacaoServico.Element(XName.Get("Rps", xmlns));
                if (elementoRps == null)
                    throw new ApplicationException("Ocorreram problemas ao ler o xml (Elemento Rps) de Retorno da Consulta na atualização da nota!");

                XElement numeroRpsElement = elementoRps.Element(XName.Get("IdentificacaoRps", xmlns)).Element(XName.Get("Numero", xmlns));
                if (numeroRpsElement == null)
                    throw new ApplicationException("Ocorreram problemas ao ler o xml (Elemento Numero) de Retorno da Consulta na atualização da nota!");

                // All writes to the note happen from here on, after every read has succeeded, so a
                // failure earlier in the method leaves the note unchanged.
                nota.NumeroRps = Convert.ToInt32(numeroRpsElement.Value);
                // An existing protocol number is kept; only a null or empty one is filled with the
                // verification code.
                if (String.IsNullOrEmpty(nota.NumeroProtocolo))
                    nota.NumeroProtocolo = codVerificacao;
                nota.CodVerificacao = codVerificacao;
                nota.NumeroNota = numeroNota;
                // The authorized XML is stored only when a verification code was found.
                if (!String.IsNullOrEmpty(codVerificacao))
                    nota.NotaXmlAutorizado = xmlNotaAutorizada;
                // Keeps an earlier timestamp; only a null or DateTime.MinValue date is replaced
                // with the current local time.
                if (nota.DataHora == null || nota.DataHora == DateTime.MinValue)
                    nota.DataHora = DateTime.Now;

            } catch (ApplicationException ex)
            {
                // Rethrows as a plain Exception, so callers cannot catch ApplicationException
                // specifically, and the stack trace survives only inside the message text.
                throw new Exception($"{ex.Message} - StackTrace: {ex.StackTrace}");
            } catch (Exception ex)
            {
                throw new Exception($"Ocorreram problemas durante a atualizacao do lote: {ex.Message} -  StackTrace: {ex.StackTrace}");
            }
        }
    }
}
