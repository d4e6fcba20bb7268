using System;
using System.Linq;
using System.Xml.Linq;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;

namespace MelleVik.Aplicacao.NFSe.Ginfes
{
    /// <summary>
    /// Copies the note number, verification code and authorised XML from the Ginfes query replies
    /// onto the lot's notes. Elements are found by local name, so both the version 3 (tipos_v03) and the GISS 2.04 (tipos-v2_04) CompNfse are read.
    /// </summary>
    public class AtualizaLoteNFSeGinfes : IAtualizaLoteNFSe
    {
        public virtual void RealizaAtualizacaoLote(LoteNFSe lote, RetornoConsultaLoteNFSe retornoConsulta)
        {
            try
            {
                foreach (var xmlNota in retornoConsulta.XmlNotas)
                {
                    // Each reply goes onto the note of the batch with the same RPS number; a reply whose RPS is not in the batch is skipped.
                    string numeroRps = XDocument.Parse(xmlNota).Descendants().FirstOrDefault(e => e.Name.LocalName == "IdentificacaoRps")?
                                                .Elements().FirstOrDefault(e => e.Name.LocalName == "Numero")?.Value;
                    NotaFiscalServico notaFiscalServico = lote.ListaDeNotasFiscaisServico.FirstOrDefault(n => n.NumeroRps.ToString() == numeroRps);
                    if (notaFiscalServico == null)
                        continue;

                    AtualizaNota(notaFiscalServico, xmlNota);
                    notaFiscalServico.StatusNota = StatusNota.Autorizada;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Ocorreram problemas durante a atualizacao do lote: {0} -  StackTrace: {1}", ex.Message, ex.StackTrace));
            }
        }

        public void AtualizaNota(NotaFiscalServico nota, string xmlNotaAutorizada)
        {
            XElement root = XDocument.Parse(xmlNotaAutorizada).Root;
            XElement infNFSe = root?.DescendantsAndSelf().FirstOrDefault(e => e.Name.LocalName == "InfNfse");

            if (infNFSe == null)
                throw new ApplicationException("Ocorreram problemas ao ler o xml (Elemento InfNfse) de Retorno da Consulta na atualizacao da Nota");

            nota.CodVerificacao = infNFSe.Elements().First(e => e.Name.LocalName == "CodigoVerificacao").Value;
            nota.NumeroNota = Convert.ToInt32(infNFSe.Elements().First(e => e.Name.LocalName == "Numero").Value);
            nota.NotaXmlAutorizado = xmlNotaAutorizada;

            if (nota.DataHora == null || nota.DataHora == DateTime.MinValue)
                nota.DataHora = DateTime.Now;
        }
    }
}
