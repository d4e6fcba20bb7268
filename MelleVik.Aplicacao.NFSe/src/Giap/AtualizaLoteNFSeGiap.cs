/*
 * Updates NotaFiscalServico entries from Giap XML responses whose root holds unqualified
 * codigoVerificacao and numeroNota children. AtualizaNota applies one given XML to one note.
 * RealizaAtualizacaoLote takes the first note of a lote and the first XML of a consultation
 * result, and it also sets the protocol and the authorized status. Both reject a response without
 * a usable note number and rewrap every failure as a plain Exception that carries the stack trace
 * in its message.
 */
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using System;
using System.Linq;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.NFSe.Giap
{
    public class AtualizaLoteNFSeGiap : IAtualizaLoteNFSe
    {

        public void AtualizaNota(NotaFiscalServico nota, string xmlNotaAutorizada)
        {
            try
            {
                XDocument xmlRetorno = XDocument.Parse(xmlNotaAutorizada);
                XElement root = xmlRetorno.Root;
                if (root == null)
                    throw new ApplicationException("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualizacao da Nota");

                var codVerificacao = root.Element(XName.Get("codigoVerificacao"))?.Value;
                // TryParse leaves numeroNota at 0 when the element is missing or not an integer
                // (for example "abc"), so both cases fall into the zero check below.
                int.TryParse(root.Element(XName.Get("numeroNota"))?.Value, out int numeroNota);

                // Verifica se a nota foi encontrada antes de atualizar
                if (numeroNota == 0)
                    throw new ApplicationException("Não foi possível determinar o numero da nota");

                nota.NumeroNota = numeroNota;
                // The code is null when codigoVerificacao is absent and is copied as is.
                nota.CodVerificacao = codVerificacao;

                // The XML is stored even when no verification code was found.
                nota.NotaXmlAutorizado = xmlNotaAutorizada;
                
                if (nota.DataHora == null || nota.DataHora == DateTime.MinValue)
                    nota.DataHora = DateTime.Now;
            }
            catch (ApplicationException ex)
            {
                throw new Exception($"{ex.Message} - StackTrace: {ex.StackTrace}");
            }
            catch (Exception ex)
            {
                throw new Exception($"Ocorreram problemas durante a atualizacao da Nota: {ex.Message} - StackTrace: {ex.StackTrace}");
            }
        }

        public void RealizaAtualizacaoLote(LoteNFSe lote, RetornoConsultaLoteNFSe retornoConsulta)
        {
            try
            {
                // Only the first note and the first XML are processed and any further entries are
                // ignored, so the pairing is only meaningful for a lote with one note.
                NotaFiscalServico? nota = lote.ListaDeNotasFiscaisServico.FirstOrDefault();
                string xml = retornoConsulta.XmlNotas.FirstOrDefault();

                if (nota == null)
                    throw new ApplicationException("Não foi possível localizar nota no lote!");

                // A null or empty first XML is rejected here, so Parse never receives an empty
                // string.
                if (string.IsNullOrEmpty(xml))
                    throw new ApplicationException("Não foi possível localizar xml de consulta da nota!");

                XDocument xmlRetorno = XDocument.Parse(xml);

                XElement root = xmlRetorno.Root;
                if (root == null)
                    throw new ApplicationException("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualizacao da Nota");

                var codVerificacao = root.Element(XName.Get("codigoVerificacao"))?.Value;
                int.TryParse(root.Element(XName.Get("numeroNota"))?.Value, out int numeroNota);

                // Verifica se a nota foi encontrada antes de atualizar
                if (numeroNota == 0)
                    throw new ApplicationException("Não foi possível determinar o numero da nota");


                // The protocol number is overwritten unconditionally with the verification code,
                // and the status is set to NotaAutorizada; AtualizaNota does neither.
                nota.NumeroProtocolo = codVerificacao;
                nota.NumeroNota = numeroNota;
                nota.CodVerificacao = codVerificacao;
                nota.NotaXmlAutorizado = xml;
                nota.StatusNota = StatusNota.NotaAutorizada;

                if (nota.DataHora == null || nota.DataHora == DateTime.MinValue)
                    nota.DataHora = DateTime.Now;


            } catch(ApplicationException ex)
            {
                throw new Exception($"{ex.Message} - StackTrace: {ex.StackTrace}");
            }
            catch (Exception ex)
            {
                throw new Exception($"Ocorreram problemas durante a atualizacao do lote: {ex.Message} -  StackTrace: {ex.StackTrace}");
            }
        }

    }
}
