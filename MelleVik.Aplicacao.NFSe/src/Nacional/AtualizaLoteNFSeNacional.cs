/*
 * Fills an existing NotaFiscalServico from the XML of an authorised national NFS-e by walking root
 * → infNFSe → DPS → infDPS in the sped NFS-e namespace. The verification code, note number and RPS
 * number are read from these elements, and the full XML is stored on the note. Every failure
 * leaves as a plain Exception, with the message and stack trace folded into its text. Lot-level
 * updating is not supported by this implementation.
 */
using System;
using System.Xml.Linq;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades.NFSe;

namespace MelleVik.Aplicacao.NFSe.Nacional
{
    public class AtualizaLoteNFSeNacional : IAtualizaLoteNFSe
    {
        public void AtualizaNota(NotaFiscalServico nota, string xmlNotaAutorizada)
        {
            string ns = "http://www.sped.fazenda.gov.br/nfse";
            try
            {
                XDocument xmlDoc = XDocument.Parse(xmlNotaAutorizada);
                // An ApplicationException thrown anywhere in the try block is caught below and
                // rethrown as a plain Exception carrying its message and stack trace.
                XElement xmlRetorno = xmlDoc.Root ?? throw new ApplicationException("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualizacao da Nota");

                XElement xmlNota = xmlRetorno.Element(XName.Get("infNFSe", ns)) ?? throw new ApplicationException("Elemento InfNFSe não localizado no xml autorizado!");
                XElement dps = xmlNota.Element(XName.Get("DPS", ns)) ?? throw new ApplicationException("Elemento DPS não localizado no xml autorizado!");
                XElement infDps = dps.Element(XName.Get("infDPS", ns)) ?? throw new ApplicationException("Elemento InfDPS não localizado no xml autorizado!");

                // chaveNfse é o atributo Id
                string chaveNfse = xmlNota.Attribute(XName.Get("Id"))?.Value;
                // The Id attribute sits on infNFSe itself, not on a child element, and it is
                // mandatory: its value with the first three characters removed becomes both
                // CodVerificacao and NumeroProtocolo.
                if (string.IsNullOrEmpty(chaveNfse))
                    throw new ApplicationException("Não foi possível obter o Código de Verificação através do atributo do xml!");
                
                string numeroNota = xmlNota.Element(XName.Get("nNFSe", ns))?.Value;
                if (string.IsNullOrEmpty(numeroNota))
                    throw new ApplicationException("Não foi possível obter o número da nota do xml!");
                // The DPS Id and nDPS are optional; when nDPS is missing, Convert.ToInt32 receives
                // null and NumeroRps becomes 0 rather than failing.
                string numeroDps = infDps.Attribute(XName.Get("Id"))?.Value.Substring(3);
                string numeroRPS = infDps.Element(XName.Get("nDPS", ns))?.Value;

                nota.CodVerificacao = chaveNfse.Substring(3);
                // Convert.ToInt32 throws on non-numeric text such as "12A"; that lands in the
                // generic catch and gets the "atualizacao do lote" prefix.
                nota.NumeroNota = Convert.ToInt32(numeroNota);
                nota.NumeroRps = Convert.ToInt32(numeroRPS);
                nota.NumeroProtocolo = nota.CodVerificacao;
                nota.NotaXmlAutorizado = xmlNotaAutorizada;
                // An existing timestamp is kept, so calling this again on an already dated note
                // does not move its date.
                if (nota.DataHora == null || nota.DataHora == DateTime.MinValue) nota.DataHora = DateTime.Now;
            }
            catch (ApplicationException exapp)
            {
                throw new Exception(exapp.Message + " - StackTrace: " + exapp.StackTrace);
            }
            catch (Exception ex)
            {
                throw new Exception("Ocorreram problemas durante a atualizacao do lote: " + ex.Message + " -  StackTrace: " + ex.StackTrace);
            }
        }

        public void RealizaAtualizacaoLote(LoteNFSe lote, RetornoConsultaLoteNFSe retornoConsulta)
        {
            // This class updates single notes only; any call to the lot-level method throws
            // NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
