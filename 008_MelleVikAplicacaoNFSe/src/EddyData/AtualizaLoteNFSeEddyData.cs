using System;
using System.Linq;
using System.Xml.Linq;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;

namespace MelleVik.Aplicacao.NFSe.EddyData
{
    /// <summary>
    /// Copies the note number, verification code and authorised XML from the EddyData query replies
    /// onto the lot's notes. The query builds an Nfse/InfNfse summary without namespace from the JSON answer.
    /// </summary>
    public class AtualizaLoteNFSeEddyData : IAtualizaLoteNFSe
    {
        public void RealizaAtualizacaoLote(LoteNFSe lote, RetornoConsultaLoteNFSe retornoConsulta)
        {
            try
            {
                foreach (var xmlNota in retornoConsulta.XmlNotas)
                {
                    NotaFiscalServico notaFiscalServico = lote.ListaDeNotasFiscaisServico.First();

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
