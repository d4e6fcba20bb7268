/*
 * Turns authorized NFS-e XML in several layouts into rows of the dsNFSeDanfe dataset, one set of
 * rows per printed page. Each ProcessarImpressao* method parses the XML and finds the Nfse element
 * by trying namespace-qualified names first and unqualified ones next. The matching AdicionarNota*
 * method then finds InfNfse, counts pages from the service description and calls the section
 * generators once per page, each page under its own IdNotaFiscal. The tipoPagina field carries
 * state across these calls: it starts as Normal for each note and becomes Ultima for multi-page
 * notes. After all pages, CorrigirItensNota runs, and the entry point then calls
 * ProcessarNotaParaExportacao.
 */
using BarcodeLib;
using System;
using System.Xml.Linq;
using MelleVik.Modelo;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Danfe.Utils
{
    public partial class ProcessadorRelatorioNFSe : IDisposable
    {
        #region Impressão SILAG

        #region Métodos para Gerar Dados Prestador

        /// <summary>
        /// Writes one Valores row for a SILAG note under the given idServico and idNotaFiscal. Most
        /// amounts come from the elValores argument, but ValorIss, BaseCalculo, Aliquota and
        /// ValorLiquidoNfse come from InfNfse/ValoresNfse. IssRetido comes from the declaration.
        /// When tipoPagina is not Normal, every amount is replaced by textoAsterisco. IssRetido is
        /// never masked.
        /// </summary>
        private void GerarDadosValoresServicosSilTecnologiaV203(XElement elInfNfse, XElement elValores, string idServico, ushort idNotaFiscal, TipoPagina tipoPagina)
        {
            // A null InfNfse adds no Valores row at all, rather than an empty one.
            if (elInfNfse == null) return;

            // These lookups use no namespace, so only unqualified DeclaracaoPrestacaoServico,
            // InfDeclaracaoPrestacaoServico and ValoresNfse children are found. A missing DPS
            // makes the next Element call throw.
            XElement elDPS = elInfNfse.Element(XName.Get("DeclaracaoPrestacaoServico"));
            XElement elInfDPS = elDPS.Element(XName.Get("InfDeclaracaoPrestacaoServico"));
            XElement elValoresNfse = elInfNfse.Element(XName.Get("ValoresNfse"));

            var dr = dsNFSeDanfe.Valores.NewValoresRow();
            dr.IdNotaFiscal = idNotaFiscal.ToString();
            dr.IdServico = idServico;
            dr.ValorCofins = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("ValorCofins")), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            dr.ValorCsll = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("ValorCsll")), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            dr.ValorDeducoes = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("ValorDeducoes")), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            // IssRetido is read from the declaration rather than from elValores, and it is shown
            // even on masked pages.
            dr.IssRetido = TratarCampo(elInfDPS.Element(XName.Get("IssRetido")), TipoCampo.NumeroInteiro);
            // A retained-ISS flag of "0" is rewritten to "2", so the report only ever sees the 1/2
            // style. For example, "0" becomes "2", while "1" and "2" pass through unchanged.
            if (dr.IssRetido.Equals("0")) dr.IssRetido = "2";

            dr.ValorInss = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("ValorInss")), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            dr.ValorIr = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("ValorIr")), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            dr.ValorIssRetido = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("ValorIssRetido")), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            // ValorIss, and below it BaseCalculo, Aliquota and ValorLiquidoNfse, are read from
            // ValoresNfse, not from the elValores block passed in.
            dr.ValorIss = tipoPagina == TipoPagina.Normal ? TratarCampo(elValoresNfse.Element(XName.Get("ValorIss")), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            dr.ValorPis = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("ValorPis")), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            dr.ValorServicos = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("ValorServicos")), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            dr.DescontoCondicionado = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("DescontoCondicionado")), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            dr.DescontoIncondicionado = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("DescontoIncondicionado")), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            dr.BaseCalculo = tipoPagina == TipoPagina.Normal ? TratarCampo(elValoresNfse.Element(XName.Get("BaseCalculo")), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            dr.Aliquota = tipoPagina == TipoPagina.Normal ? TratarCampo(elValoresNfse.Element(XName.Get("Aliquota")), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            dr.OutrasRetencoes = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("OutrasRetencoes")), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            dr.ValorLiquidoNfse = tipoPagina == TipoPagina.Normal ? TratarCampo(elValoresNfse.Element(XName.Get("ValorLiquidoNfse")), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            dsNFSeDanfe.Valores.AddValoresRow(dr);
        }

        #endregion

        #endregion

        #region Impressão WebIss

        #region Métodos Públicos

        /// <summary>
        /// Entry point for WebIss XML. _arquivoXml holds the authorized note and _xmlPadrao a
        /// template document whose root is passed by reference to ObterDataSetWebIss. Returns false
        /// without adding rows when no Nfse element is found; otherwise it adds the note as
        /// IdNotaFiscal 1 and prepares it for export. Parse errors from either string propagate to
        /// the caller.
        /// </summary>
        private bool ProcessarImpressaoWebIss(string _xmlPadrao, String _arquivoXml)
        {
            XDocument xDocAutorizacao = XDocument.Parse(_arquivoXml);
            XDocument xDocPadrao = XDocument.Parse(_xmlPadrao);
            XElement rootUnificado = xDocPadrao.Root;

            // rootUnificado is replaced by the found Nfse element only on success; on failure it
            // keeps the template root.
            var Dataset = this.ObterDataSetWebIss(xDocAutorizacao, ref rootUnificado);

            ushort IdNotaFiscal = 1;
            if (Dataset != null)
            {
                // The note always starts at id 1. AdicionarNotaWebIss increments ids for extra
                // pages, so a three-page note uses ids 1, 2 and 3.
                this.AdicionarNotaWebIss(Dataset, IdNotaFiscal);

                ProcessarNotaParaExportacao();

                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion

        #region Métodos Privados

        /// <summary>
        /// Finds the Nfse element of a WebIss document, or returns null. It looks first for a
        /// CompNfse child of the root, in the WebIss namespace and then without one. Next it checks
        /// whether the root itself is CompNfse. If no CompNfse is found, the root is accepted only
        /// when its local name is Nfse. On success the root parameter is also set to the result.
        /// </summary>
        private XElement ObterDataSetWebIss(XDocument xml, ref XElement root)
        {
            var xmlns = "http://www.webiss.inf.br";

            var Root = xml.Root;

            var dsXml = Root.Element(XName.Get("CompNfse", xmlns));

            if (dsXml == null) dsXml = Root.Element(XName.Get("CompNfse", xmlns));
            if (dsXml == null) dsXml = Root.Element(XName.Get("CompNfse"));

            if (dsXml == null) dsXml = Root.Element(XName.Get("CompNfse", xmlns)); 
            if (dsXml == null) dsXml = Root.Element(XName.Get("CompNfse"));

            if (dsXml == null)
            {
                // Root.Name.LocalName is a string and is converted to an XName without a namespace
                // before comparison.
                if (Root.Name.LocalName == XName.Get("CompNfse", xmlns))
                    dsXml = Root;
                else if (Root.Name.LocalName == XName.Get("CompNfse"))
                    dsXml = Root;
            }
 
            if (dsXml == null) if (Root.Name == XName.Get("CompNfse", xmlns)) dsXml = Root;
            // This assignment is not guarded by a null check. A root named CompNfse in the WebIss
            // namespace therefore replaces any CompNfse child found above.
            if (Root.Name == XName.Get("CompNfse", xmlns)) dsXml = Root;

            XElement datasetXml = null;
            if (dsXml != null)
            {
                // Inside CompNfse, the Nfse child is tried with the namespace first and then
                // without one.
                datasetXml = dsXml.Element(XName.Get("Nfse", xmlns));
                if (datasetXml == null) datasetXml = dsXml.Element(XName.Get("Nfse"));

            }
            else
            {
                // Only the local name is compared, so an Nfse root in any namespace, or in none,
                // is accepted.
                if (Root.Name.LocalName.Equals("Nfse"))
                    datasetXml = Root;
            }
            if (datasetXml == null) return null;

            root = datasetXml;

            return datasetXml;
        }

        /// <summary>
        /// Builds the rows for one WebIss note, reusing the Ginfes section generators with the
        /// namespace that was actually found. It requires an InfNfse child, since a missing one
        /// makes the Servico lookup throw. The first page carries the full description text; any
        /// later pages repeat the note, provider, taker, service and cancellation rows under the
        /// next ids.
        /// </summary>
        private void AdicionarNotaWebIss(XElement dsXml, ushort idNotaFiscal)
        {
            // tipoPagina is an instance field. It is reset here so that the state left by a
            // previous note does not leak into this one.
            tipoPagina = TipoPagina.Normal;

            var xmlns = "http://www.webiss.inf.br";

            var infNfse = dsXml.Element(XName.Get("InfNfse", xmlns));
            if (infNfse == null) infNfse = dsXml.Element(XName.Get("InfNfse"));

            if (infNfse == null) infNfse = dsXml.Element(XName.Get("InfNfse", xmlns));
            if (infNfse == null) infNfse = dsXml.Element(XName.Get("InfNfse"));

            if (infNfse == null) infNfse = dsXml.Element(XName.Get("InfNfse", xmlns));
            // When InfNfse exists only without a namespace, xmlns is cleared so that every later
            // lookup in this note, and in the generators, uses unqualified names.
            if (infNfse == null)
            {
                infNfse = dsXml.Element(XName.Get("InfNfse"));
                if (infNfse != null) xmlns = string.Empty;
            }

            var servicoXml = infNfse.Element(XName.Get("Servico", xmlns));
            if (servicoXml == null) servicoXml = infNfse.Element(XName.Get("Servico"));
            string discriminacao = string.Empty;
            if (servicoXml != null)
                discriminacao = TratarCampo(servicoXml.Element(XName.Get("Discriminacao", xmlns)), TipoCampo.Texto);
            // The unqualified Discriminacao is tried when the qualified one is missing or yields
            // empty text.
            if (servicoXml != null && string.IsNullOrEmpty(discriminacao)) discriminacao = TratarCampo(servicoXml.Element(XName.Get("Discriminacao")), TipoCampo.Texto);

            // Without a Servico element, totalPaginas stays 0, the loop below never runs and only
            // the first page is generated.
            var totalPaginas = 0;
            if (servicoXml != null)
                totalPaginas = this.ObterTotalPaginas(discriminacao);

            // With more than one page, tipoPagina is Ultima (asterisks in the values) until the
            // loop reaches the last page, which goes back to Normal and prints the real amounts.
            if (totalPaginas > 1) tipoPagina = TipoPagina.Ultima;
            // Each page id goes into ListaIdNotaFiscal in page order, and the first page is always
            // added.
            this.ListaIdNotaFiscal.Add(idNotaFiscal);
            this.GerarDadosNotaFiscalGinfes(infNfse, idNotaFiscal, 1, xmlns);
            this.GerarDadosPrestadorGinfes(infNfse, idNotaFiscal, xmlns);
            this.GerarDadosTomadorGinfes(infNfse, idNotaFiscal, xmlns);
            this.GerarDadosServicoGinfes(infNfse, idNotaFiscal, xmlns, tipoPagina);
            this.GerarDadosNFSeCancelada(idNotaFiscal);
            // The description rows are generated only once, under the first page's id, while the
            // for loop repeats the other sections for each extra page.
            this.GerarDadosDescricaoServico(discriminacao, idNotaFiscal);
            // Example: with totalPaginas = 3, page 1 uses id 1, and the loop adds id 2 (page 2)
            // and id 3 (page 3), switching back to Normal at i = 3.
            for (int i = 2; i <= totalPaginas; i++)
            {
                ++idNotaFiscal;
                this.ListaIdNotaFiscal.Add(idNotaFiscal);
                if (i == totalPaginas) tipoPagina = TipoPagina.Normal;
                this.GerarDadosNotaFiscalGinfes(infNfse, idNotaFiscal, i, xmlns);
                this.GerarDadosPrestadorGinfes(infNfse, idNotaFiscal, xmlns);
                this.GerarDadosTomadorGinfes(infNfse, idNotaFiscal, xmlns);
                this.GerarDadosServicoGinfes(infNfse, idNotaFiscal, xmlns, tipoPagina);
                this.GerarDadosNFSeCancelada(idNotaFiscal);
            }
            // Called with the page count after every page's rows exist, including 0 when there is
            // no Servico.
            this.CorrigirItensNota(totalPaginas);
        }             

        #endregion Métodos Privados

        #endregion

        #region Impressão Publica

        #region Métodos Públicos

        /// <summary>
        /// Entry point for Publica XML. It parses the document, takes the Nfse element (or the
        /// root) and adds it as note 1. The false branch is reached only if ObterDataSetPublica
        /// returns null, which the shown lookup does not do for a parsed document. Any exception,
        /// including parse errors, is rethrown from the catch.
        /// </summary>
        private bool ProcessarImpressaoPublica(string xmlAutorizacao)
        {
            try
            {
                XDocument xDocAutorizacao = XDocument.Parse(xmlAutorizacao);

                var Dataset = this.ObterDataSetPublica(xDocAutorizacao);

                ushort IdNotaFiscal = 1;
                if (Dataset != null)
                {
                    this.AdicionarNotaPublica(Dataset, IdNotaFiscal);

                    ProcessarNotaParaExportacao();

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion Métodos Públicos

        #region Métodos Privados

        /// <summary>
        /// Finds the Nfse element under CompNfse in the Publica namespace, trying Nfse with and
        /// then without the namespace. If CompNfse or Nfse is missing, it returns the document root
        /// instead. As a result, a parsed document never yields null, and the note lookups later
        /// decide whether the content is usable.
        /// </summary>
        private XElement ObterDataSetPublica(XDocument xDoc)
        {
            var xmlns = "http://www.publica.inf.br";
            var Root = xDoc.Root;
            XElement datasetXml = null;

            XElement compNfse = Root.Element(XName.Get("CompNfse", xmlns));
            if (compNfse == null) compNfse = Root.Element(XName.Get("CompNfse", xmlns));

            if (compNfse != null)
            {
                datasetXml = compNfse.Element(XName.Get("Nfse", xmlns));
                if (datasetXml == null) datasetXml = compNfse.Element(XName.Get("Nfse"));
            }

            if (datasetXml == null) datasetXml = Root;
            return datasetXml;
        }

        /// <summary>
        /// Builds the rows for one Publica note. The InfNfse container is taken from an XmlNota or
        /// Nfse child, in that order and each with or without namespace. One of those children must
        /// exist, or the InfNfse lookup throws. The page loop and masking follow the same pattern
        /// as the WebIss method, but use the Publica generators.
        /// </summary>
        private void AdicionarNotaPublica(XElement dsXml, ushort idNotaFiscal)
        {
            tipoPagina = TipoPagina.Normal;

            var xmlns = "http://www.publica.inf.br";
            var XmlNota = dsXml.Element(XName.Get("XmlNota", xmlns));
            if (XmlNota == null) XmlNota = dsXml.Element(XName.Get("XmlNota"));

            if (XmlNota == null) XmlNota = dsXml.Element(XName.Get("Nfse", xmlns));
            if (XmlNota == null) XmlNota = dsXml.Element(XName.Get("Nfse"));

            var infNfse = XmlNota.Element(XName.Get("InfNfse", xmlns));
            if (infNfse == null) infNfse = XmlNota.Element(XName.Get("InfNfse"));

            // If the container has no InfNfse, the search falls back to an InfNfse directly under
            // dsXml.
            if (infNfse == null) infNfse = dsXml.Element(XName.Get("InfNfse", xmlns));
            if (infNfse == null)
            {
                infNfse = dsXml.Element(XName.Get("InfNfse"));
                // xmlns is cleared only when this last, unqualified lookup succeeds, so that the
                // generators then use unqualified names.
                if (infNfse != null) xmlns = string.Empty;
            }

            var servicoXml = infNfse.Element(XName.Get("Servico", xmlns));
            if (servicoXml == null) servicoXml = infNfse.Element(XName.Get("Servico"));
            string discriminacao = string.Empty;
            if (servicoXml != null)
                discriminacao = TratarCampo(servicoXml.Element(XName.Get("Discriminacao", xmlns)), TipoCampo.Texto);
            if (servicoXml != null && string.IsNullOrEmpty(discriminacao)) discriminacao = TratarCampo(servicoXml.Element(XName.Get("Discriminacao")), TipoCampo.Texto);

            var totalPaginas = 0;
            if (servicoXml != null)
                totalPaginas = this.ObterTotalPaginas(discriminacao);

            // With more than one page, tipoPagina is Ultima (masked) until the loop reaches the
            // last page, which goes back to Normal and prints the real amounts.
            if (totalPaginas > 1) tipoPagina = TipoPagina.Ultima;
            this.ListaIdNotaFiscal.Add(idNotaFiscal);
            this.GerarDadosNotaFiscalPublica(infNfse, idNotaFiscal, 1, xmlns);
            this.GerarDadosPrestadorPublica(infNfse, idNotaFiscal, xmlns);
            this.GerarDadosTomadorPublica(infNfse, idNotaFiscal, xmlns);
            this.GerarDadosServicoPublica(infNfse, idNotaFiscal, xmlns, tipoPagina);
            this.GerarDadosNFSeCancelada(idNotaFiscal);
            // The description is attached only to the first page's id. The loop below repeats the
            // other sections with the following ids.
            this.GerarDadosDescricaoServico(discriminacao, idNotaFiscal);
            for (int i = 2; i <= totalPaginas; i++)
            {
                ++idNotaFiscal;
                this.ListaIdNotaFiscal.Add(idNotaFiscal);
                if (i == totalPaginas) tipoPagina = TipoPagina.Normal;
                this.GerarDadosNotaFiscalPublica(infNfse, idNotaFiscal, i, xmlns);
                this.GerarDadosPrestadorPublica(infNfse, idNotaFiscal, xmlns);
                this.GerarDadosTomadorPublica(infNfse, idNotaFiscal, xmlns);
                this.GerarDadosServicoPublica(infNfse, idNotaFiscal, xmlns, tipoPagina);
                this.GerarDadosNFSeCancelada(idNotaFiscal);
            }
            this.CorrigirItensNota(totalPaginas);
        }

        #region Métodos para Gerar Dados Nota Fiscal

        /// <summary>
        /// Adds the NotaFiscal row for one page and the IdentificacaoNF row for the same id. Each
        /// page gets its own copy of the identification data, which is read from InfNfse with the
        /// given namespace.
        /// </summary>
        private void GerarDadosNotaFiscalPublica(XElement dsXml, ushort idNotaFiscal, int pagina, string xmlns)
        {
            if (dsXml == null) return;

            var drNotaFiscal = dsNFSeDanfe.NotaFiscal.NewNotaFiscalRow();
            drNotaFiscal.IdNotaFiscal = idNotaFiscal.ToString();
            // TotalPaginas is left empty here, and only the page number is set.
            drNotaFiscal.TotalPaginas = string.Empty;
            drNotaFiscal.Pagina = pagina.ToString();
            dsNFSeDanfe.NotaFiscal.AddNotaFiscalRow(drNotaFiscal);

            var drIdentificacaoNF = dsNFSeDanfe.IdentificacaoNF.NewIdentificacaoNFRow();
            drIdentificacaoNF.IdNotaFiscal = idNotaFiscal.ToString();
            var Numero = TratarCampo(dsXml.Element(XName.Get("Numero", xmlns)), TipoCampo.NumeroInteiro);
            if (!string.IsNullOrEmpty(Numero))
            {
                int numero;
                // The first four characters of the note number are dropped and the rest is parsed.
                // For example, "12340000057" gives "0000057" and then 57. If the remainder is not
                // a valid int, TryParse leaves 0 and "0" is stored. A value shorter than four
                // characters makes Substring throw.
                int.TryParse(Numero.Substring(4, Numero.Length - 4), out numero);
                drIdentificacaoNF.Numero = numero.ToString();
            }
            else
            {
                drIdentificacaoNF.Numero = Numero;
            }
            drIdentificacaoNF.CodigoVerificacao = TratarCampo(dsXml.Element(XName.Get("CodigoVerificacao", xmlns)), TipoCampo.Texto);
            drIdentificacaoNF.DataEmissao = TratarCampo(dsXml.Element(XName.Get("DataEmissao", xmlns)), TipoCampo.Data, "dd/MM/yyyy");

            // The special tax regime is set to "2" for every Publica note, whatever the XML holds.
            drIdentificacaoNF.RegimeEspecialTributacao = "2";

            drIdentificacaoNF.OptanteSimplesNacional = TratarCampo(dsXml.Element(XName.Get("OptanteSimplesNacional", xmlns)), TipoCampo.NumeroInteiro);
            drIdentificacaoNF.IncentivadorCultural = TratarCampo(dsXml.Element(XName.Get("IncentivadorCultural", xmlns)), TipoCampo.NumeroInteiro);
            var naturezaOperacao = TratarCampo(dsXml.Element(XName.Get("NaturezaOperacao", xmlns)), TipoCampo.NumeroInteiro);
            drIdentificacaoNF.IdNaturezaOperacao = naturezaOperacao;
            // The code is translated by ObterNaturezaOperacaoPublica, and an unknown code leaves
            // the description empty while IdNaturezaOperacao keeps the raw code.
            drIdentificacaoNF.NaturezaOperacao = ObterNaturezaOperacaoPublica(naturezaOperacao);

            // Series, type and RPS number are filled in only when IdentificacaoRps exists;
            // otherwise those columns are left unset.
            var IdentificacaoRps = dsXml.Element(XName.Get("IdentificacaoRps", xmlns));
            if (IdentificacaoRps != null)
            {
                drIdentificacaoNF.Serie = TratarCampo(IdentificacaoRps.Element(XName.Get("Serie", xmlns)), TipoCampo.Texto);
                drIdentificacaoNF.Tipo = TratarCampo(IdentificacaoRps.Element(XName.Get("Tipo", xmlns)), TipoCampo.NumeroInteiro);
                drIdentificacaoNF.NumeroRps = TratarCampo(IdentificacaoRps.Element(XName.Get("Numero", xmlns)), TipoCampo.NumeroInteiro);
            }

            var competenciatratada = TratarCampo(dsXml.Element(XName.Get("Competencia", xmlns)), TipoCampo.Texto);
            // A hyphenated value swaps its first two parts, so "X-Y" becomes "Y-X". With three
            // parts, "X-Y-Z" also becomes "Y-X" and the third part is dropped. A value without a
            // hyphen is kept as is.
            var competencia = competenciatratada.Split('-');
            if (competencia.Length > 1)
                drIdentificacaoNF.Competencia = competencia[1] + "-" + competencia[0];
            else
                drIdentificacaoNF.Competencia = competenciatratada;

            drIdentificacaoNF.OutrasInformacoes = TratarCampo(dsXml.Element(XName.Get("OutrasInformacoes", xmlns)), TipoCampo.Texto);

            dsNFSeDanfe.IdentificacaoNF.AddIdentificacaoNFRow(drIdentificacaoNF);
        }
        #endregion

        #region Métodos para Gerar Dados Prestador

        /// <summary>
        /// Adds one Prestador row from PrestadorServico. No row is added when PrestadorServico or
        /// IdentificacaoPrestador is missing. An existing PrestadorServico is expected to have an
        /// Endereco child, because the address fields are read from it without a null check.
        /// </summary>
        private void GerarDadosPrestadorPublica(XElement dsXml, ushort idNotaFiscal, string xmlns)
        {
            if (dsXml == null) return;
            var PrestadorServico = dsXml.Element(XName.Get("PrestadorServico", xmlns));
            if (PrestadorServico == null) return;

            var identificacaoPrestador = PrestadorServico.Element(XName.Get("IdentificacaoPrestador", xmlns));
            if (identificacaoPrestador == null) return;

            var PrestadorServicoEndereco = PrestadorServico.Element(XName.Get("Endereco", xmlns));
            var Contato = PrestadorServico.Element(XName.Get("Contato", xmlns));

            var drPrestador = dsNFSeDanfe.Prestador.NewPrestadorRow();
            drPrestador.IdNotaFiscal = idNotaFiscal.ToString();
            // The logo comes from UmEmitente, not from the XML.
            drPrestador.Imagem = UmEmitente.Logotipo;
            drPrestador.RazaoSocial = TratarCampo(PrestadorServico.Element(XName.Get("RazaoSocial", xmlns)), TipoCampo.Texto);
            // The CNPJ is passed to TratarCampo with "D14" zero-padding and the ##.###.###/####-##
            // mask; the CEP below uses "D8" and ##.###-###.
            drPrestador.Cnpj = TratarCampo(identificacaoPrestador.Element(XName.Get("Cnpj", xmlns)), TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##");
            drPrestador.InscricaoMunicipal = TratarCampo(identificacaoPrestador.Element(XName.Get("InscricaoMunicipal", xmlns)), TipoCampo.Texto);
            // The street and number are joined as "street, number".
            drPrestador.Endereco = TratarCampo(PrestadorServicoEndereco.Element(XName.Get("Endereco", xmlns)), TipoCampo.Texto) + ", " + TratarCampo(PrestadorServicoEndereco.Element(XName.Get("Numero", xmlns)), TipoCampo.NumeroInteiro);
            drPrestador.Complemento = TratarCampo(PrestadorServicoEndereco.Element(XName.Get("Complemento", xmlns)), TipoCampo.Texto);
            drPrestador.Bairro = TratarCampo(PrestadorServicoEndereco.Element(XName.Get("Bairro", xmlns)), TipoCampo.Texto);
            drPrestador.Cep = TratarCampo(PrestadorServicoEndereco.Element(XName.Get("Cep", xmlns)), TipoCampo.NumeroInteiro, "D8", "##.###-###");
            var codMunicipio = TratarCampo(PrestadorServicoEndereco.Element(XName.Get("CodigoMunicipio", xmlns)), TipoCampo.NumeroInteiro);
            // A non-empty MunicipioPrestador field takes precedence over the municipality code in
            // the XML.
            if (string.IsNullOrEmpty(MunicipioPrestador))
                drPrestador.CodMunicipio = codMunicipio;
            else
                drPrestador.CodMunicipio = MunicipioPrestador;
            drPrestador.Uf = TratarCampo(PrestadorServicoEndereco.Element(XName.Get("Uf", xmlns)), TipoCampo.Texto);

            // The phone and email are filled in only when Contato exists, and the phone only when
            // a Telefone element is present. Its raw text goes to TratarTelefone.
            if (Contato != null)
            {
                if (Contato.Element(XName.Get("Telefone", xmlns)) != null)
                {
                    string telefonetratado = Contato.Element(XName.Get("Telefone", xmlns)).Value;

                    drPrestador.Telefone = TratarTelefone(telefonetratado);
                }

                drPrestador.Email = TratarCampo(Contato.Element(XName.Get("Email", xmlns)), TipoCampo.Texto);
            }
            dsNFSeDanfe.Prestador.AddPrestadorRow(drPrestador);
        }
        #endregion

        #region Métodos para Gerar Dados Tomador

        /// <summary>
        /// Adds one Tomador row. No row is added when TomadorServico is missing. When
        /// TomadorServico exists, IdentificacaoTomador, CpfCnpj and Endereco must be present,
        /// because they are read without null checks.
        /// </summary>
        private void GerarDadosTomadorPublica(XElement dsXml, ushort idNotaFiscal, string xmlns)
        {
            if (dsXml == null) return;
            var TomadorServico = dsXml.Element(XName.Get("TomadorServico", xmlns));
            if (TomadorServico == null) return;

            var identificacaoTomador = TomadorServico.Element(XName.Get("IdentificacaoTomador", xmlns));
            var cpfcnpj = identificacaoTomador.Element(XName.Get("CpfCnpj", xmlns));
            var TomadorServicoEndereco = TomadorServico.Element(XName.Get("Endereco", xmlns));
            var Contato = TomadorServico.Element(XName.Get("Contato", xmlns));

            var drTomador = dsNFSeDanfe.Tomador.NewTomadorRow();
            drTomador.IdNotaFiscal = idNotaFiscal.ToString();
            drTomador.InscricaoMunicipal = TratarCampo(identificacaoTomador.Element(XName.Get("InscricaoMunicipal", xmlns)), TipoCampo.Texto);
            drTomador.RazaoSocial = TratarCampo(TomadorServico.Element(XName.Get("RazaoSocial", xmlns)), TipoCampo.Texto);
            // A non-empty CodigoTomador is trimmed and appended to the name. For example,
            // "Cliente" with " 42 " becomes "Cliente - (42)".
            if (!String.IsNullOrEmpty(CodigoTomador)) drTomador.RazaoSocial = drTomador.RazaoSocial + " - (" + CodigoTomador.Trim() + ")";

            // A Cpf child wins and is formatted as an 11-digit CPF. Otherwise the Cnpj child is
            // formatted as a 14-digit CNPJ, and TratarCampo receives null when that child is also
            // missing.
            if (cpfcnpj.Element(XName.Get("Cpf", xmlns)) != null)
            {
                var elCpf = cpfcnpj.Element(XName.Get("Cpf", xmlns));
                drTomador.CNPJ_CPF = TratarCampo(elCpf, TipoCampo.NumeroInteiro, "D11", "###.###.###-##");
            }
            else
            {
                var elCnpj = cpfcnpj.Element(XName.Get("Cnpj", xmlns));
                drTomador.CNPJ_CPF = TratarCampo(elCnpj, TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##");
            }

            // Unlike the provider, the taker's address number is read as text, not as an integer.
            drTomador.Endereco = TratarCampo(TomadorServicoEndereco.Element(XName.Get("Endereco", xmlns)), TipoCampo.Texto) + ", " + TratarCampo(TomadorServicoEndereco.Element(XName.Get("Numero", xmlns)), TipoCampo.Texto);
            drTomador.Complemento = TratarCampo(TomadorServicoEndereco.Element(XName.Get("Complemento", xmlns)), TipoCampo.Texto);
            drTomador.Bairro = TratarCampo(TomadorServicoEndereco.Element(XName.Get("Bairro", xmlns)), TipoCampo.Texto);
            drTomador.Cep = TratarCampo(TomadorServicoEndereco.Element(XName.Get("Cep", xmlns)), TipoCampo.NumeroInteiro, "D8", "##.###-###");
            var codMunicipio = TratarCampo(TomadorServicoEndereco.Element(XName.Get("CodigoMunicipio", xmlns)), TipoCampo.NumeroInteiro);
            // A non-empty MunicipioTomador overrides the municipality code in the XML.
            if (string.IsNullOrEmpty(MunicipioTomador))
                drTomador.CodMunicipio = codMunicipio;
            else
                drTomador.CodMunicipio = MunicipioTomador;
            if (Contato != null)
            {
                if (Contato.Element(XName.Get("Telefone", xmlns)) != null)
                {
                    string telefonetratado = Contato.Element(XName.Get("Telefone", xmlns)).Value;

                    drTomador.Telefone = TratarTelefone(telefonetratado);
                }

                drTomador.Email = TratarCampo(Contato.Element(XName.Get("Email", xmlns)), TipoCampo.Texto);
            }
            drTomador.Uf = TratarCampo(TomadorServicoEndereco.Element(XName.Get("Uf", xmlns)), TipoCampo.Texto);
            dsNFSeDanfe.Tomador.AddTomadorRow(drTomador);
        }
        #endregion

        #region Gerar Dados Servico

        /// <summary>
        /// Adds one Servico row and then its Valores row. IdServico is the page's idNotaFiscal as
        /// text, which links the two rows. No rows are added when Servico is missing, and no
        /// Valores row is added when Servico has no Valores child.
        /// </summary>
        private void GerarDadosServicoPublica(XElement dsXml, ushort idNotaFiscal, string xmlns, TipoPagina tipoPagina)
        {
            if (dsXml == null) return;

            var Servico = dsXml.Element(XName.Get("Servico", xmlns));
            if (Servico == null) return;
            var Valores = Servico.Element(XName.Get("Valores", xmlns));

            var drServico = dsNFSeDanfe.Servico.NewServicoRow();
            drServico.IdNotaFiscal = idNotaFiscal.ToString();
            drServico.IdServico = idNotaFiscal.ToString();

            drServico.ItemListaServico = TratarCampo(Servico.Element(XName.Get("ItemListaServico", xmlns)), TipoCampo.Texto);
            drServico.CodigoTributacaoMunicipio = TratarCampo(Servico.Element(XName.Get("CodigoTributacaoMunicipio", xmlns)), TipoCampo.Texto);
            // DescricaoTributacao comes from an instance field, not from the XML.
            drServico.DescricaoTributacao = DescricaoTributacao;

            var CodMunicipio = TratarCampo(Servico.Element(XName.Get("CodigoMunicipio", xmlns)), TipoCampo.NumeroInteiro);
            // A non-empty LocalPrestacao overrides the service municipality code in the XML.
            if (string.IsNullOrEmpty(LocalPrestacao))
                drServico.CodigoMunicipio = CodMunicipio;
            else
                drServico.CodigoMunicipio = LocalPrestacao;

            dsNFSeDanfe.Servico.AddServicoRow(drServico);

            // Runs after the Servico row is added, so each Valores row follows its Servico row.
            GerarDadosValoresPublica(Valores, drServico.IdServico, idNotaFiscal, xmlns, tipoPagina);
        }
        #endregion

        #region Métodos Valores

        /// <summary>
        /// Writes one Valores row from the Publica Valores block. Every amount, including
        /// IssRetido, is replaced by textoAsterisco when tipoPagina is not Normal. A null block
        /// adds no row.
        /// </summary>
        private void GerarDadosValoresPublica(XElement elValores, string idServico, ushort idNotaFiscal, string xmlns, TipoPagina tipoPagina)
        {
            if (elValores == null) return;

            var drServicoValores = dsNFSeDanfe.Valores.NewValoresRow();
            drServicoValores.IdNotaFiscal = idNotaFiscal.ToString();
            drServicoValores.IdServico = idServico;
            drServicoValores.ValorCofins = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("ValorCofins", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            drServicoValores.ValorCsll = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("ValorCsll", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            drServicoValores.ValorDeducoes = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("ValorDeducoes", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            drServicoValores.IssRetido = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("IssRetido", xmlns)), TipoCampo.NumeroInteiro) : textoAsterisco;
            drServicoValores.ValorInss = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("ValorInss", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            drServicoValores.ValorIr = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("ValorIr", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            drServicoValores.ValorIss = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("ValorIss", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            drServicoValores.ValorIssRetido = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("ValorIssRetido", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            drServicoValores.ValorLiquidoNfse = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("ValorLiquidoNfse", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            drServicoValores.ValorPis = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("ValorPis", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            // On normal pages the service value is prefixed with "R$ ", for example "1.234,56"
            // becomes "R$ 1.234,56". Masked pages show only textoAsterisco, with no prefix.
            var vlrServicos = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("ValorServicos", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            drServicoValores.ValorServicos = tipoPagina == TipoPagina.Normal ? "R$ " + vlrServicos : textoAsterisco;
            drServicoValores.DescontoCondicionado = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("DescontoCondicionado", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            drServicoValores.DescontoIncondicionado = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("DescontoIncondicionado", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            drServicoValores.BaseCalculo = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("BaseCalculo", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            // The rate bypasses TratarCampo: the raw text only has its '.' turned into ',', so
            // "2.5" becomes "2,5". A missing element yields null through the ?. operator.
            drServicoValores.Aliquota = tipoPagina == TipoPagina.Normal ? elValores.Element(XName.Get("Aliquota", xmlns))?.Value.Replace('.', ',') : textoAsterisco;
            drServicoValores.OutrasRetencoes = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("OutrasRetencoes", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            dsNFSeDanfe.Valores.AddValoresRow(drServicoValores);
        }
        #endregion

        /// <summary>
        /// Maps a Publica operation-nature code to its printed description. Codes outside the
        /// eleven listed cases return an empty string, and so does null.
        /// </summary>
        private string ObterNaturezaOperacaoPublica(string naturezaOperacao)
        {
            string NaturezaOperacao = String.Empty;
            switch (naturezaOperacao)
            {
                case "101":
                    NaturezaOperacao = "ISS devido para Itajaí";
                    break;
                case "111":
                    NaturezaOperacao = "ISS devido para outro município";
                    break;
                case "121":
                    NaturezaOperacao = "ISS Fixo(Soc.Profissionais)";
                    break;
                case "201":
                    NaturezaOperacao = "ISS retido pelo tomador/ intermediário";
                    break;
                case "301":
                    NaturezaOperacao = "Operação imune, isenta ou não tributada";
                    break;
                case "501":
                    NaturezaOperacao = "ISS devido para Itajaí(Simples Nacional)";
                    break;
                case "511":
                    NaturezaOperacao = "ISS devido para outro município(Simples Nacional)";
                    break;
                case "541":
                    NaturezaOperacao = "MEI(Simples Nacional)";
                    break;
                case "551":
                    NaturezaOperacao = "Escritório Contábil(Simples Nacional)";
                    break;
                case "601":
                    NaturezaOperacao = "ISS retido pelo tomador/ intermediário(Simples Nacional)";
                    break;
                case "701":
                    NaturezaOperacao = "Operação imune, isenta ou não tributada(Simples Nacional)";
                    break;
                default:
                    break;
            }

            return NaturezaOperacao;
        }

        #endregion

        #endregion

        #region Impressão DSF Ginfes

        #region Métodos Públicos

        /// <summary>
        /// Entry point for DSF/Ginfes XML. ObterDataSetDSFGinfes throws an ApplicationException
        /// instead of returning null, so if this method returns at all, a note was added and it
        /// returns true. Export preparation runs whether or not the null check passes.
        /// </summary>
        private bool ProcessarImpressaoDSFGinfes(string _arquivoXml)
        {
            XDocument xDocAutorizacao = XDocument.Parse(_arquivoXml);
            XElement Dataset = ObterDataSetDSFGinfes(xDocAutorizacao);
      
            ushort IdNotaFiscal = 1;
            if (Dataset != null)
            {
                AdicionarNotaDSFGinfes(Dataset, IdNotaFiscal);
            }
            ProcessarNotaParaExportacao();
            return true;
            
        }

        #endregion

        #region Métodos Privados

        /// <summary>
        /// Finds the Nfse element, using the same fallback order as the WebIss lookup but the
        /// namespace string declared here. That string must match the document's namespace exactly
        /// for the qualified lookups to succeed; otherwise the unqualified lookups apply. It throws
        /// when no Nfse element is found.
        /// </summary>
        private XElement ObterDataSetDSFGinfes(XDocument xml)
        {
            var xmlns = "http:/www.abrasf.org.br/nfse.xsd";

            var Root = xml.Root;

            var nfse2_04 = Root.Element(XName.Get("CompNfse", xmlns));

            if (nfse2_04 == null)
            {
                nfse2_04 = Root.Element(XName.Get("CompNfse", xmlns));
                if (nfse2_04 == null) nfse2_04 = Root.Element(XName.Get("CompNfse"));
            }

            if (nfse2_04 == null) nfse2_04 = Root.Element(XName.Get("CompNfse", xmlns));
            if (nfse2_04 == null) nfse2_04 = Root.Element(XName.Get("CompNfse"));

            if (nfse2_04 == null)
            {
                if (Root.Name.LocalName == XName.Get("CompNfse", xmlns)) nfse2_04 = Root;
                else if (Root.Name.LocalName == XName.Get("CompNfse")) nfse2_04 = Root;
            }

            if (nfse2_04 == null) if (Root.Name == XName.Get("CompNfse", xmlns)) nfse2_04 = Root;
            // Unconditional, like the WebIss version: a root named CompNfse in this namespace
            // replaces any CompNfse child found above.
            if (Root.Name == XName.Get("CompNfse", xmlns)) nfse2_04 = Root;

            XElement datasetXml = null;
            if (nfse2_04 != null)
            {
                datasetXml = nfse2_04.Element(XName.Get("Nfse", xmlns));
                if (datasetXml == null) datasetXml = nfse2_04.Element(XName.Get("Nfse"));
            }
            else
            {
                if (Root.Name.LocalName.Equals("Nfse"))
                    datasetXml = Root;
            }

            // Missing content is reported as an exception here, not as a null return.
            if (datasetXml == null) throw new ApplicationException("Xml não contém elementos para impressão!");
            return datasetXml;
        }

        /// <summary>
        /// Builds the rows for one DSF/Ginfes note, using the same page loop and masking rules as
        /// the other layouts. When the qualified InfNfse is missing, xmlns is cleared before the
        /// unqualified lookup. An InfNfse must exist in one form, or the Servico lookup throws.
        /// </summary>
        private void AdicionarNotaDSFGinfes(XElement dsXml, ushort idNotaFiscal)
        {
            var xmlns = "http:/www.abrasf.org.br/nfse.xsd";

            var InfNfse = dsXml.Element(XName.Get("InfNfse", xmlns));
            if (InfNfse == null)
            {
                xmlns = string.Empty;
                InfNfse = dsXml.Element(XName.Get("InfNfse"));
            }

            // Resetting tipoPagina here comes after the InfNfse lookup, but before the page count
            // decides whether to mask.
            tipoPagina = TipoPagina.Normal;

            if (InfNfse == null)
            {
                InfNfse = dsXml.Element(XName.Get("InfNfse"));
                if (InfNfse != null) xmlns = string.Empty;
            }

            string Discriminacao = string.Empty;
            var ServicoXml = InfNfse.Element(XName.Get("Servico", xmlns));
            // Discriminacao is read only with the current xmlns, with no unqualified fallback. It
            // is empty when Servico is missing.
            if (ServicoXml != null) 
                Discriminacao = TratarCampo(ServicoXml.Element(XName.Get("Discriminacao", xmlns)), TipoCampo.Texto);

            var totalPaginas = 0;
            if (ServicoXml != null)
                totalPaginas = this.ObterTotalPaginas(Discriminacao);
            if (totalPaginas > 1) tipoPagina = TipoPagina.Ultima;
            

            this.ListaIdNotaFiscal.Add(idNotaFiscal);
            this.GerarDadosNotaFiscalDSFGinfes(InfNfse, idNotaFiscal, 1, xmlns);
            this.GerarDadosPrestadorDSFGinfes(InfNfse, idNotaFiscal, xmlns);
            this.GerarDadosTomadorDSFGinfes(InfNfse, idNotaFiscal, xmlns);
            this.GerarDadosServicoDSFGinfes(InfNfse, idNotaFiscal, xmlns, tipoPagina);
            this.GerarDadosNFSeCancelada(idNotaFiscal);
            this.GerarDadosDescricaoServico(Discriminacao, idNotaFiscal);
            for (int i = 2; i <= totalPaginas; i++)
            {
                ++idNotaFiscal;
                this.ListaIdNotaFiscal.Add(idNotaFiscal);
                if (i == totalPaginas) tipoPagina = TipoPagina.Normal;
                this.GerarDadosNotaFiscalDSFGinfes(InfNfse, idNotaFiscal, i, xmlns);
                this.GerarDadosPrestadorDSFGinfes(InfNfse, idNotaFiscal, xmlns);
                this.GerarDadosTomadorDSFGinfes(InfNfse, idNotaFiscal, xmlns);
                this.GerarDadosServicoDSFGinfes(InfNfse, idNotaFiscal, xmlns, tipoPagina);
                this.GerarDadosNFSeCancelada(idNotaFiscal);
            }
            // Receives the page count, which is 0 when there is no Servico, after all pages have
            // been generated.
            CorrigirItensNota(totalPaginas);
        }

        #endregion Métodos Privados

        #endregion
    }
}
