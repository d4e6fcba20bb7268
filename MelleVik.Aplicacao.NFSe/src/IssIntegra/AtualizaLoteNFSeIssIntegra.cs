/*
 * Marks service invoices as authorized by copying the invoice number, verification code and XML
 * from an ISS query return into them. SetarTipoAmbiente picks the namespace kept in xmlnsII.
 * ObterNotaAtualizada tries that namespace first for every element lookup and then falls back to
 * unqualified names, so SetarTipoAmbiente should be called before either update method; until then
 * xmlnsII is empty and both lookups search for the same unqualified name. AtualizaNota handles one
 * invoice and RealizaAtualizacaoLote walks each XML of a lot query. Both delegate to
 * ObterNotaAtualizada, which changes the given invoice and its lot in place.
 */
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using System;
using System.Linq;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.NFSe.IssIntegra
{
    public class AtualizaLoteNFSeIssIntegra : IAtualizaLoteNFSe, IAtualizaLoteNFSeIssIntegra
    {
        #region [ Propriedades ]
        /// <summary>
        /// Namespace URI used for the element lookups; empty until SetarTipoAmbiente runs.
        /// </summary>
        string xmlnsII = string.Empty;
        #endregion

        public void AtualizaNota(NotaFiscalServico nota, string xmlNotaAutorizada)
        {
            try
            {
                // The invoice object is modified in place, so the caller sees the new number,
                // status and XML through its own reference.
                nota = ObterNotaAtualizada(nota, xmlNotaAutorizada);
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception, including the ApplicationException
                // raised for a missing Nfse or InfNfse; the original message and stack trace are
                // folded into the text and no inner exception is kept.
                throw new Exception("Ocorreram problemas durante a atualização da Nota: " + ex.Message + " - StackTrace: " + ex.StackTrace);
            }
        }

        public void RealizaAtualizacaoLote(LoteNFSe lote, RetornoConsultaLoteNFSe retornoConsulta)
        {
            try
            {
                // Each returned XML is applied to the invoice of the lot with its RPS number, or to
                // the first invoice when none matches. An empty invoice list makes First throw.
                foreach (string xmlNota in retornoConsulta.XmlNotas)
                {
                    // Takes the Numero under the first IdentificacaoRps anywhere in the document,
                    // matching by local name so any namespace works; if either element is absent,
                    // numeroRps is null and no invoice matches by number.
                    string numeroRps = XDocument.Parse(xmlNota).Descendants().FirstOrDefault(e => e.Name.LocalName == "IdentificacaoRps")?
                                                .Elements().FirstOrDefault(e => e.Name.LocalName == "Numero")?.Value;
                    NotaFiscalServico nota = lote.ListaDeNotasFiscaisServico.FirstOrDefault(n => n.NumeroRps.ToString() == numeroRps)
                                             ?? lote.ListaDeNotasFiscaisServico.First();
                    nota = ObterNotaAtualizada(nota, xmlNota);
                }
            }
            catch (ApplicationException exAp)
            {
                // ObterNotaAtualizada throws ApplicationException when Nfse or InfNfse is missing;
                // its message is passed on without the lot prefix added below.
                throw new Exception(exAp.Message + " - StackTrace: " + exAp.StackTrace);
            }
            catch (Exception ex)
            {
                throw new Exception("Ocorreram problemas durante a atualizacao do lote: " + ex.Message + " - StackTrace: " + ex.StackTrace);
            }
        }

        public void SetarTipoAmbiente(int _tipoAmbiente)
        {
            // Homologacao selects the test namespace; any other value, including numbers outside
            // the enum, selects the production one.
            var ambiente = (TipoAmbiente)_tipoAmbiente;
            if (ambiente == TipoAmbiente.Homologacao)
                xmlnsII = "urn:IssIntelHomologacao";
            else
                xmlnsII = "urn:IssIntel";
        }

        /// <summary>
        /// Locates CompNfse, then Nfse, then InfNfse, trying at each level the namespaced name
        /// first and the unqualified name second, and also accepting the root itself as the
        /// container, so the XML may be a wrapper holding CompNfse, a bare CompNfse or a bare Nfse.
        /// </summary>
        private NotaFiscalServico ObterNotaAtualizada(NotaFiscalServico nota, string xmlNota)
        {
            // Text that is not well-formed XML throws here, and the calling method wraps the
            // exception.
            XDocument xDoc = XDocument.Parse(xmlNota);
            XElement xRoot = xDoc.Root;
            XElement xCompNfe = xRoot.Element(XName.Get("CompNfse", xmlnsII));

            if (xCompNfe == null)
            {
                xCompNfe = xRoot.Element(XName.Get("CompNfse"));
                if (xCompNfe == null)
                {
                    if (xRoot.Name.LocalName == XName.Get("CompNfse", xmlnsII))
                        xCompNfe = xRoot;
                    else if (xRoot.Name.LocalName == XName.Get("CompNfse"))
                        xCompNfe = xRoot;
                    else if (xRoot.Name.LocalName.Equals("CompNfse"))
                        xCompNfe = xRoot;
                }
            }

            XElement xNfse = null;
            if (xCompNfe == null)
            {
                xNfse = xRoot.Element(XName.Get("Nfse", xmlnsII));
                if (xNfse == null)
                {
                    xNfse = xRoot.Element(XName.Get("Nfse"));
                    if (xNfse == null)
                        if (xRoot.Name == XName.Get("Nfse", xmlnsII))
                            xNfse = xRoot;
                        else if (xRoot.Name.LocalName.Equals("Nfse"))
                            xNfse = xRoot;
                }
            }
            else
            {
                xNfse = xCompNfe.Element(XName.Get("Nfse", xmlnsII));
                if (xNfse == null)
                {
                    xNfse = xCompNfe.Element(XName.Get("Nfse"));
                    if (xNfse == null)
                        if (xCompNfe.Name.LocalName == XName.Get("Nfse", xmlnsII))
                            xNfse = xCompNfe;
                        else if (xCompNfe.Name.LocalName == XName.Get("Nfse"))
                            xNfse = xCompNfe;
                        else if (xCompNfe.Name.Equals("Nfse"))
                            xNfse = xCompNfe;
                }
            }

            // Last fallback is an unqualified Nfse directly under the root; without one the query
            // return is rejected.
            if (xNfse == null)
            {
                xNfse = xRoot.Element(XName.Get("Nfse"));
                if (xNfse == null)
                    throw new ApplicationException("Elemento Nfse não encontrado no xml de retorno da Consulta");
            }

            XElement xInfNfse = xNfse.Element(XName.Get("InfNfse", xmlnsII));
            if (xInfNfse == null)
            {
                xInfNfse = xNfse.Element(XName.Get("InfNfse"));
                if (xInfNfse == null)
                    throw new ApplicationException("Elemento InfNfse não encontrado no xml de retorno da Consulta");
            }

            // Numero and CodigoVerificacao use the same namespaced-then-unqualified lookup; a
            // missing Numero makes the parse below throw, while a missing CodigoVerificacao leaves
            // the code null.
            XElement xNumero = xInfNfse.Element(XName.Get("Numero", xmlnsII));
            XElement xCodVerificacao = xInfNfse.Element(XName.Get("CodigoVerificacao", xmlnsII));

            if (xNumero == null)
                xNumero = xInfNfse.Element(XName.Get("Numero"));

            if (xCodVerificacao == null)
                xCodVerificacao = xInfNfse.Element(XName.Get("CodigoVerificacao"));

            // The first four characters of Numero are dropped before parsing: "202400000123"
            // becomes "00000123" and then 123. A value shorter than four characters makes
            // Substring throw, and non-numeric text leaves numeroNota at 0.
            int.TryParse(xNumero.Value.Substring(4, xNumero.Value.Length - 4), out int numeroNota);
            var codVerificacao = xCodVerificacao?.Value;

            nota.CodVerificacao = codVerificacao;
            nota.NumeroNota = numeroNota;
            nota.NotaXmlAutorizado = xmlNota;
            nota.MensagemNota = "Nota Fiscal Autorizada";
            nota.StatusNota = StatusNota.Autorizada;

            // The protocol is copied from the lot's receipt number; a null receipt becomes an
            // empty string on both the lot and the invoice.
            if (string.IsNullOrEmpty(nota.Lote.NumeroRecibo))
            {
                nota.NumeroProtocolo = string.Empty;
                nota.Lote.NumeroRecibo = string.Empty;
            }
            else
                nota.NumeroProtocolo = nota.Lote.NumeroRecibo;

            // An existing emission time is kept; only an unset value gets the current local time.
            if (nota.DataHora == null || nota.DataHora == DateTime.MinValue)
                nota.DataHora = DateTime.Now;

            return nota;
        }     
    }
}
