/*
 * Copies the results of an authorized service invoice response onto invoice entities: the
 * verification code, the invoice number, the raw authorized XML and, when missing, a timestamp.
 * Both methods parse XML whose root holds Nfse/InfNfse in the publica namespace, which is the
 * shape of each CompNfse string that ConsultaLoteNFSePublica collects into XmlNotas. AtualizaNota
 * updates one given note, while RealizaAtualizacaoLote walks every returned XML and picks the
 * matching note of the lot. Failures in either method are rethrown as plain Exception carrying the
 * message and stack trace.
 */
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades.NFSe;
using System;
using System.Linq;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.NFSe.Publica
{
    public class AtualizaLoteNFSePublica : IAtualizaLoteNFSe
    {
        /// <summary>
        /// Every element lookup is qualified with this namespace, so unqualified elements in the
        /// response are not found.
        /// </summary>
        private const string xmlns = "http://www.publica.inf.br";

        /// <summary>
        /// Parses one authorized response and writes its RPS number, verification code, invoice
        /// number and XML onto nota; StatusNota is left as it was.
        /// </summary>
        public void AtualizaNota(NotaFiscalServico nota, string xmlNotaAutorizada)
        {
            try
            {
                var xmlRetorno = XDocument.Parse(xmlNotaAutorizada);

                XElement elementConsultaNfseRps = xmlRetorno.Root ?? throw new ApplicationException("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualizacao do Lote");

                // Only the Nfse and InfNfse lookups throw descriptive errors; a missing
                // CodigoVerificacao, Numero or IdentificacaoRps below fails with a
                // NullReferenceException, which the general catch handles.
                var elementCompNfse = elementConsultaNfseRps.Element(XName.Get("Nfse", xmlns)) ?? throw new ApplicationException("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualizacao do Lote");
                var elementInfNfse = elementCompNfse.Element(XName.Get("InfNfse", xmlns)) ?? throw new ApplicationException("Ocorreram problemas ao ler o xml (Elemento InfNfse) de Retorno da Consulta na atualizacao da Nota");
                var elementCodigoVerificacao = elementInfNfse.Element(XName.Get("CodigoVerificacao", xmlns));

                var codigoVerificacao = elementCodigoVerificacao.Value;

                var elementNumero = elementInfNfse.Element(XName.Get("Numero", xmlns));
                // Drops the first four characters before converting, e.g. Numero "000000000042"
                // becomes "00000042" and then 42; a value shorter than four characters throws
                // ArgumentOutOfRangeException.
                var numNota = Convert.ToInt32(elementNumero.Value.Substring(4, elementNumero.Value.Length - 4));

                var elementIdentificacaoRps = elementInfNfse.Element(XName.Get("IdentificacaoRps", xmlns));
                var elementNumeroRps = elementIdentificacaoRps.Element(XName.Get("Numero", xmlns));
                nota.NumeroRps = Convert.ToInt32(elementNumeroRps.Value);
                nota.CodVerificacao = codigoVerificacao;
                nota.NumeroNota = numNota;
                nota.NotaXmlAutorizado = xmlNotaAutorizada;

                // Keeps an existing timestamp; only null or DateTime.MinValue is replaced with the
                // local current time.
                if (nota.DataHora == null || nota.DataHora == DateTime.MinValue) nota.DataHora = DateTime.Now;
            }
            catch (ApplicationException ex)
            {
                // ApplicationException messages pass through without a prefix, while any other
                // failure gets the generic lot-update prefix below.
                throw new Exception($"{ex.Message} - StackTrace: {ex.StackTrace}");
            }
            catch (Exception e)
            {
                throw new Exception($"Ocorreram problemas durante a atualizacao do lote: {e.Message} -  StackTrace: {e.StackTrace}");
            }
        }

        public void RealizaAtualizacaoLote(LoteNFSe lote, RetornoConsultaLoteNFSe retornoConsulta)
        {
            try
            {
                foreach (var nota in retornoConsulta.XmlNotas)
                {
                    var xmlRetorno = XDocument.Parse(nota);

                    var elementConsultaNfseRps = xmlRetorno.Root ?? throw new ApplicationException("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualizacao do Lote");

                    var elementCompNfse = elementConsultaNfseRps.Element(XName.Get("Nfse", xmlns)) ?? throw new ApplicationException("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualizacao do Lote");
                    var elementInfNfse = elementCompNfse.Element(XName.Get("InfNfse", xmlns)) ?? throw new ApplicationException("Ocorreram problemas ao ler o xml (Elemento InfNfse) de Retorno da Consulta na atualizacao do Lote");

                    // With exactly one note in the lot, that note is taken whatever its RPS
                    // number; otherwise the note whose NumeroRps equals IdentificacaoRps/Numero is
                    // chosen, and First throws if none matches, which ends in the general catch.
                    var notaFiscalServico = lote.ListaDeNotasFiscaisServico.Count() == 1
                        ? lote.ListaDeNotasFiscaisServico.First()
                        : lote.ListaDeNotasFiscaisServico.First(n => n.NumeroRps == Convert.ToInt32(elementInfNfse.Element(XName.Get("IdentificacaoRps", xmlns)).Element(XName.Get("Numero", xmlns)).Value));
                    var elementCodigoVerificacao = elementInfNfse.Element(XName.Get("CodigoVerificacao", xmlns));
                    var codigoVerificacao = elementCodigoVerificacao.Value;

                    var elementNumero = elementInfNfse.Element(XName.Get("Numero", xmlns));
                    // Uses the same four-character prefix removal as AtualizaNota.
                    var numNota = Convert.ToInt32(elementNumero.Value.Substring(4, elementNumero.Value.Length - 4));

                    notaFiscalServico.CodVerificacao = codigoVerificacao;
                    notaFiscalServico.NumeroNota = numNota;
                    notaFiscalServico.NotaXmlAutorizado = nota;
                    // Unlike AtualizaNota, this marks the note as authorized and leaves NumeroRps
                    // unchanged.
                    notaFiscalServico.StatusNota = Modelo.Entidades.StatusNota.Autorizada;

                    if (notaFiscalServico.DataHora == null || notaFiscalServico.DataHora == DateTime.MinValue) notaFiscalServico.DataHora = DateTime.Now;
                }
            }
            catch (ApplicationException ex)
            {
                throw new Exception($"{ex.Message} - StackTrace: {ex.StackTrace}");
            }
            catch (Exception e)
            {
                throw new Exception($"Ocorreram problemas durante a atualizacao do lote: {e.Message} -  StackTrace: {e.StackTrace}");
            }
        }
    }
}
