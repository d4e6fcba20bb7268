/*
 * Builds the report dataset `dsNFSeDanfe` for printing an NFS-e from its XML, filling the
 * NotaFiscal, IdentificacaoNF, Prestador, Tomador, Servico and Valores tables with rows keyed by
 * the page's IdNotaFiscal as a string. ProcessarImpressaoIssIntegra parses the text,
 * ObterDataSetIssIntegra locates the Nfse element, and AdicionarNotaIssIntegra locates InfNfse and
 * calls the IssIntegra row builders once per printed page before ProcessarNotaParaExportacao runs.
 * The WebIssV202 builders read a declaration element with null-tolerant lookups and none of them
 * is called in this file. Shared state includes the `tipoPagina` field, `ListaIdNotaFiscal` and
 * override properties such as CodigoTomador, MunicipioTomador, MunicipioPrestador, LocalPrestacao
 * and DescricaoTributacao.
 */
namespace MelleVik.Danfe.Utils
{
    using CrystalDecisions.CrystalReports.Engine;
    using MelleVik.Modelo.Entidades;
    using System;
    using System.Drawing.Imaging;
    using System.Xml.Linq;
    using System.Xml.XPath;

    public partial class ProcessadorRelatorioNFSe : IDisposable
    {
        /// <summary>
        /// Adds one Tomador row from the declaration's InfDeclaracaoPrestacaoServico/Tomador
        /// element, or adds nothing when the declaration, that child or the Tomador element is
        /// missing.
        /// </summary>
        private void GerarDadosTomadorWebIssV202(XElement elDeclaracao, UInt16 idNotaFiscal, string xmlns)
        {
            #region Tag Infnfse

            if (elDeclaracao == null)
                return;
            var elInfDeclaracao = elDeclaracao.Element(XName.Get("InfDeclaracaoPrestacaoServico", xmlns));
            if (elInfDeclaracao == null)
                return;

            var eltomador = elInfDeclaracao.Element(XName.Get("Tomador", xmlns));
            if (eltomador == null)
                return;

                // Inner lookups use ?. so a missing IdentificacaoTomador, CpfCnpj, Endereco or
                // Contato leaves those fields to whatever TratarCampo yields for null instead of
                // aborting the row.
                var eltomadorIde = eltomador.Element(XName.Get("IdentificacaoTomador", xmlns));
                var eltomadorCnpjCpf = eltomadorIde?.Element(XName.Get("CpfCnpj", xmlns));
                var eltomadorCnpj = eltomadorCnpjCpf?.Element(XName.Get("Cnpj", xmlns));
                var eltomadorCpf = eltomadorCnpjCpf?.Element(XName.Get("Cpf", xmlns));

                var eltomadorEndereco = eltomador.Element(XName.Get("Endereco", xmlns));
                var eltomadorContato = eltomador.Element(XName.Get("Contato", xmlns));

                // The row is created here but only added to the table after every field is set.
                var noofertatomador = dsNFSeDanfe.Tomador.NewTomadorRow();
                noofertatomador.IdNotaFiscal = idNotaFiscal.ToString();
                noofertatomador.RazaoSocial = TratarCampo(eltomador.Element(XName.Get("RazaoSocial", xmlns)), TipoCampo.Texto);
                noofertatomador.InscricaoMunicipal = TratarCampo(eltomadorIde?.Element(XName.Get("InscricaoMunicipal", xmlns)), TipoCampo.Texto);

                // A non-empty CodigoTomador is appended after the name, trimmed first: a name
                // "Loja" with CodigoTomador " 42 " becomes "Loja - 42".
                if (!string.IsNullOrEmpty(this.CodigoTomador))
                    noofertatomador.RazaoSocial = noofertatomador.RazaoSocial + " - " + CodigoTomador.Trim();

                // CPF takes precedence: the CNPJ branch is used whenever no Cpf element exists,
                // including when CpfCnpj itself is absent. The D11 and D14 specifiers pad the
                // number to 11 or 14 digits before the mask, so CPF 12345678901 is passed with
                // "###.###.###-##".
                if (eltomadorCpf != null)
                    noofertatomador.CNPJ_CPF = TratarCampo(eltomadorCpf, TipoCampo.NumeroInteiro, "D11", "###.###.###-##");
                else
                    noofertatomador.CNPJ_CPF = TratarCampo(eltomadorCnpj, TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##");

                // The street and number are joined with ", ", so the separator appears even when
                // both parts are empty.
                noofertatomador.Endereco = TratarCampo(eltomadorEndereco?.Element(XName.Get("Endereco", xmlns)), TipoCampo.Texto) + ", " +
                    TratarCampo(eltomadorEndereco?.Element(XName.Get("Numero", xmlns)), TipoCampo.Texto);
                noofertatomador.Complemento = TratarCampo(eltomadorEndereco?.Element(XName.Get("Complemento", xmlns)), TipoCampo.Texto);
                noofertatomador.Bairro = TratarCampo(eltomadorEndereco?.Element(XName.Get("Bairro", xmlns)), TipoCampo.Texto);
                noofertatomador.Cep = TratarCampo(eltomadorEndereco?.Element(XName.Get("Cep", xmlns)), TipoCampo.NumeroInteiro, "D8", "##.###-###");
                noofertatomador.Uf = TratarCampo(eltomadorEndereco?.Element(XName.Get("Uf", xmlns)), TipoCampo.Texto);

                // A non-empty MunicipioTomador replaces the municipality code read from the XML;
                // the XML value is used only when the override is null or empty.
                string codigoMunicipioAux = TratarCampo(eltomadorEndereco?.Element(XName.Get("CodigoMunicipio", xmlns)), TipoCampo.NumeroInteiro);
                if (string.IsNullOrEmpty(this.MunicipioTomador))
                    noofertatomador.CodMunicipio = codigoMunicipioAux;
                else
                    noofertatomador.CodMunicipio = MunicipioTomador;

                // Telefone is read from the raw element value and only formatted when the element
                // exists; Email is passed to TratarCampo even when its element is missing.
                if (eltomadorContato != null)
                {
                    if (eltomadorContato.Element(XName.Get("Telefone", xmlns)) != null)
                    {
                        string telefone = eltomadorContato.Element(XName.Get("Telefone", xmlns)).Value;
                        noofertatomador.Telefone = TratarTelefone(telefone);
                    }
                    noofertatomador.Email = TratarCampo(eltomadorContato.Element(XName.Get("Email", xmlns)), TipoCampo.Texto);
                }

            #endregion

            // The row is added with IdNotaFiscal as its key, which links it to the NotaFiscal row
            // of the same page.
            dsNFSeDanfe.Tomador.AddTomadorRow(noofertatomador);
        }

        /// <summary>
        /// Adds a Servico row from InfDeclaracaoPrestacaoServico/Servico and then its Valores row,
        /// and returns without adding anything when either input element, the declaration info or
        /// Servico is missing.
        /// </summary>
        private void GerarDadosServicoWebIssV202(XElement elInfNFse, XElement elDeclaracao, UInt16 idNotaFiscal, string xmlns, TipoPagina tipoPagina)
        {
            if (elDeclaracao == null || elInfNFse == null)
                return;

            var elInfDeclaracao =  elDeclaracao.Element(XName.Get("InfDeclaracaoPrestacaoServico", xmlns));
            if (elInfDeclaracao == null)
                return;

            #region Tag Servico
            // Valores is taken before the Servico null check using ?., so it is simply null when
            // Servico is absent.
            var elServico = elInfDeclaracao.Element(XName.Get("Servico", xmlns));
            var elValores = elServico?.Element(XName.Get("Valores", xmlns));

            if (elServico == null)
                return;

            // IdServico reuses the note's id, so each page holds exactly one service row and the
            // Valores row joins to it through the same id.
            DsDanfeNFSe.ServicoRow servico = dsNFSeDanfe.Servico.NewServicoRow();
            servico.IdNotaFiscal = idNotaFiscal.ToString();
            servico.IdServico = idNotaFiscal.ToString();
            servico.ItemListaServico = TratarCampo(elServico.Element(XName.Get("ItemListaServico", xmlns)), TipoCampo.Texto);
            servico.CodigoTributacaoMunicipio = TratarCampo(elServico.Element(XName.Get("CodigoTributacaoMunicipio", xmlns)), TipoCampo.Texto);
            servico.DescricaoTributacao = this.DescricaoTributacao;

            // A non-empty LocalPrestacao overrides the service municipality code from the XML.
            string codigoMunicipio = TratarCampo(elServico.Element(XName.Get("CodigoMunicipio", xmlns)), TipoCampo.NumeroInteiro);
            if (string.IsNullOrEmpty(this.LocalPrestacao))
                servico.CodigoMunicipio = codigoMunicipio;
            else
                servico.CodigoMunicipio = LocalPrestacao;

            #endregion

            // The Servico row is added before the values method runs; if that method returns
            // early, the service row stays without a Valores row.
            dsNFSeDanfe.Servico.AddServicoRow(servico);

            // Passes both the NFS-e info element and the declared Servico, since the values method
            // reads computed totals from the former and declared amounts from the latter.
            GerarDadosValoresServicoWebIssV202(elInfNFse, elServico, elValores, servico.IdServico, idNotaFiscal, xmlns, tipoPagina);
        }

        /// <summary>
        /// Adds one Valores row combining two sources: BaseCalculo, Aliquota, ValorIss and
        /// ValorLiquidoNfse come from InfNfse/ValoresNfse, while the remaining amounts come from
        /// the declared Servico/Valores. It returns without adding a row when either of the two
        /// parameters checked first is null.
        /// </summary>
        private void GerarDadosValoresServicoWebIssV202(XElement elInfNfse, XElement elServico, XElement elValores, string idServico, UInt16 idNotaFiscal, string xmlns, TipoPagina tipoPagina)
        {
            if (elValores == null  || elInfNfse == null)
                return;

            // ValoresNfse is first looked up in the given namespace and then without a namespace,
            // to accept files where it is unqualified.
            XElement elValoresNfse = elInfNfse.Element(XName.Get("ValoresNfse", xmlns));
            if (elValoresNfse == null)  elValoresNfse = elInfNfse.Element(XName.Get("ValoresNfse"));

            DsDanfeNFSe.ValoresRow valores = dsNFSeDanfe.Valores.NewValoresRow();
            valores.IdNotaFiscal = idNotaFiscal.ToString();
            valores.IdServico = idServico;

            // The dot is swapped for a comma before decimal.TryParse, which uses the current
            // culture. A failed parse or a missing element leaves aliquota at 0.
            decimal aliquota;
            decimal.TryParse(elValoresNfse?.Element(XName.Get("Aliquota", xmlns))?.Value.Replace('.', ','), out aliquota);

            // A rate below 1 is treated as a fraction and scaled to a percentage, while a rate of
            // 1 or more is kept: "0.05" becomes 5 and prints "5.00" with culture separators; "5"
            // stays 5.
            if (aliquota < 1)
                aliquota = aliquota * 100;

            //Se não for final da página, preenche com "*", caso contrário realiza impressão dos valores.
            valores.BaseCalculo = ((int)tipoPagina == 0 ? TratarCampo(elValoresNfse?.Element(XName.Get("BaseCalculo", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco);
            // Each amount is printed only when tipoPagina converts to 0; any other page type
            // prints `textoAsterisco` in place of the number.
            valores.Aliquota = ((int)tipoPagina == 0 ? aliquota.ToString("N2") : textoAsterisco);
            valores.ValorIss = ((int)tipoPagina == 0 ? TratarCampo(elValoresNfse?.Element(XName.Get("ValorIss", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco);
            valores.ValorLiquidoNfse = ((int)tipoPagina == 0 ? TratarCampo(elValoresNfse?.Element(XName.Get("ValorLiquidoNfse", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco);

            valores.ValorCofins = ((int)tipoPagina == 0 ? TratarCampo(elValores.Element(XName.Get("ValorCofins", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco);
            valores.ValorPis = ((int)tipoPagina == 0 ? TratarCampo(elValores.Element(XName.Get("ValorPis", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco);
            valores.ValorCsll = ((int)tipoPagina == 0 ? TratarCampo(elValores.Element(XName.Get("ValorCsll", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco);
            valores.ValorDeducoes = ((int)tipoPagina == 0 ? TratarCampo(elValores.Element(XName.Get("ValorDeducoes", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco);
            // IssRetido is read from Servico, not from Valores, and is not masked by page type; a
            // value of "0" is rewritten to "2" and every other value is kept.
            valores.IssRetido = TratarCampo(elServico?.Element(XName.Get("IssRetido", xmlns)), TipoCampo.NumeroInteiro);
            if (valores.IssRetido.Equals("0")) valores.IssRetido = "2";
            valores.ValorInss = ((int)tipoPagina == 0 ? TratarCampo(elValores.Element(XName.Get("ValorInss", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco);
            valores.ValorIr = ((int)tipoPagina == 0 ? TratarCampo(elValores.Element(XName.Get("ValorIr", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco);
            valores.ValorIssRetido = ((int)tipoPagina == 0 ? TratarCampo(elValores.Element(XName.Get("ValorIssRetido", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco);
            valores.ValorServicos = ((int)tipoPagina == 0 ? TratarCampo(elValores.Element(XName.Get("ValorServicos", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco);
            valores.DescontoCondicionado = ((int)tipoPagina == 0 ? TratarCampo(elValores.Element(XName.Get("DescontoCondicionado", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco);
            valores.DescontoIncondicionado = ((int)tipoPagina == 0 ? TratarCampo(elValores.Element(XName.Get("DescontoIncondicionado", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco);
            valores.OutrasRetencoes = ((int)tipoPagina == 0 ? TratarCampo(elValores.Element(XName.Get("OutrasRetencoes", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco);

            // The row carries both the page id and the service id that GerarDadosServicoWebIssV202
            // assigned.
            dsNFSeDanfe.Valores.AddValoresRow(valores);
        }

        /// <summary>
        /// Parses the XML text, fills the dataset for a note that starts at id 1 and then runs
        /// ProcessarNotaParaExportacao. It returns true whenever nothing throws; malformed XML
        /// makes XDocument.Parse throw, and a document without Nfse makes ObterDataSetIssIntegra
        /// throw.
        /// </summary>
        private bool ProcessarImpressaoIssIntegra(string _arquivoXml)
        {
            var xDoc = XDocument.Parse(_arquivoXml);
            var dsXml = ObterDataSetIssIntegra(xDoc);

            // The first page always gets id 1; AdicionarNotaIssIntegra gives further pages
            // consecutive ids.
            UInt16 idNotaFiscal = 1;
            if (dsXml != null)
                AdicionarNotaIssIntegra(dsXml, idNotaFiscal);

            // Runs after all rows are added, so it sees the complete set of pages.
            ProcessarNotaParaExportacao();
            return true;
        }

        /// <summary>
        /// Returns the Nfse element to print, or throws ApplicationException when none is found.
        /// Both the homologation namespace and the production namespace are accepted, and for
        /// CompNfse also no namespace.
        /// </summary>
        private XElement ObterDataSetIssIntegra(XDocument xDoc)
        {
            #region Nota Fiscal Completa

            string xmlns = "urn:IssIntelHomologacao";
            string xmlns2 = "urn:IssIntel";

            var root = xDoc.Root;

            // CompNfse as a child of the root is tried in the production namespace first, then the
            // homologation one, then unqualified.
            XElement compNfse = root.Element(XName.Get("CompNfse", xmlns2));
            if (compNfse == null)
            {
                compNfse = root.Element(XName.Get("CompNfse", xmlns));
                if (compNfse == null)
                    compNfse = root.Element(XName.Get("CompNfse"));
            }

            // When no child matches, the root itself may be CompNfse, matched by either namespace
            // or by local name alone.
            if (compNfse == null)
            {
                if (root.Name == XName.Get("CompNfse", xmlns2))
                    compNfse = root;
                else if (root.Name == XName.Get("CompNfse", xmlns))
                    compNfse = root;
                else if (root.Name.LocalName.Equals("CompNfse"))
                    compNfse = root;
            }

            // Inside CompNfse, Nfse is searched with the same three-step namespace order.
            XElement nfse = null;
            if (compNfse != null)
            {
                nfse = compNfse.Element(XName.Get("Nfse", xmlns2));
                if (nfse == null)
                {
                    nfse = compNfse.Element(XName.Get("Nfse", xmlns));
                    if (nfse == null)
                        nfse = compNfse.Element(XName.Get("Nfse"));
                }
            }
            else
            {
                // Without a CompNfse wrapper, the root is accepted as Nfse only when it is in one
                // of the two urn namespaces.
                if (root.Name == XName.Get("Nfse", xmlns2))
                    nfse = root;
                else if (root.Name == XName.Get("Nfse", xmlns))
                    nfse = root;
            }

            if (nfse == null) throw new ApplicationException("XML não contém elementos para impressão!");

            return nfse;

            #endregion
        }

        /// <summary>
        /// Finds InfNfse, decides how many pages the description needs and adds one set of report
        /// rows per page, with consecutive ids starting at idNotaFiscal. It sets the shared
        /// `tipoPagina` field and appends every page id to ListaIdNotaFiscal.
        /// </summary>
        private void AdicionarNotaIssIntegra(XElement dsXml, UInt16 idNotaFiscal)
        {
            // The field is reset first so a previous note's page type does not carry over into
            // this one.
            tipoPagina = TipoPagina.Normal;

            // `xmlns3` ends up holding the namespace in which InfNfse was actually found, and
            // every later child lookup uses it, so the children must share that namespace.
            string xmlns = "urn:IssIntel";
            string xmlns2 = "urn:IssIntelHomologacao";
            string xmlns3 = xmlns;

            // Search order is production namespace, homologation namespace, then unqualified; when
            // all three fail an ApplicationException is thrown.
            XElement infNfse = dsXml.Element(XName.Get("InfNfse", xmlns));
            if (infNfse == null)
            {
                infNfse = dsXml.Element(XName.Get("InfNfse", xmlns2));
                if (infNfse == null)
                {
                    infNfse = dsXml.Element(XName.Get("InfNfse"));
                    if (infNfse == null)
                        throw new ApplicationException("XMl não contém elementos de nota para Impressão!");
                    else
                        xmlns3 = string.Empty;
                }
                else
                    xmlns3 = xmlns2;
            }

            // Servico is optional here: without it the description stays empty and the page count
            // stays 0.
            var servico = infNfse.Element(XName.Get("Servico", xmlns3));

            string discriminacao = string.Empty;
            if (servico != null)
                discriminacao = TratarCampo(servico.Element(XName.Get("Discriminacao", xmlns3)), TipoCampo.Texto);

            // OutrasInformacoes is appended to the description on a new line, so it takes part in
            // the page count: "Serviço A" plus "Obs" gives "Serviço A\nObs".
            string outrasInformacoes = TratarCampo(infNfse.Element(XName.Get("OutrasInformacoes", xmlns3)), TipoCampo.Texto);

            if (!string.IsNullOrEmpty(outrasInformacoes))
                discriminacao = discriminacao + "\n" + outrasInformacoes;
            
            // With no Servico, total stays 0; the loop below then does not run and a single page
            // is produced.
            int total = 0;
            if (servico != null)
                total = ObterTotalPaginas(discriminacao);
            // With more than one page, the first page is built with TipoPagina.Ultima, so its
            // amounts are filled with textoAsterisco.
            if (total > 1) tipoPagina = TipoPagina.Ultima;

            // The first page's rows are built with page number 1.
            ListaIdNotaFiscal.Add(idNotaFiscal);
            GerarDadosNotaFiscalIssIntegra(infNfse, idNotaFiscal, 1, xmlns3);
            GerarDadosPrestadorIssIntegra(infNfse, idNotaFiscal, xmlns3);
            GerarDadosTomadorIssIntegra(infNfse, idNotaFiscal, xmlns3);
            GerarDadosServicoIssIntegra(infNfse, idNotaFiscal, xmlns3, tipoPagina);
            GerarDadosNFSeCancelada(idNotaFiscal);

            // Description rows are added only once, under the first page's id, and not inside the
            // loop.
            GerarDadosDescricaoServico(discriminacao, idNotaFiscal);

            // Builds pages 2 to total with the next ids. For total = 3, ids 1, 2 and 3 are
            // created; pages 1 and 2 use Ultima and page 3 switches to Normal, the same type a
            // single-page note gets.
            for (int contador = 2; contador <= total; contador++)
            {
                idNotaFiscal = (UInt16)(idNotaFiscal + 1);
                ListaIdNotaFiscal.Add(idNotaFiscal);

                // Only the last page gets TipoPagina.Normal, the page type that makes the values
                // rows print real amounts.
                if (contador == total)
                    tipoPagina = TipoPagina.Normal;

                GerarDadosNotaFiscalIssIntegra(infNfse, idNotaFiscal, contador, xmlns3);
                GerarDadosPrestadorIssIntegra(infNfse, idNotaFiscal, xmlns3);
                GerarDadosTomadorIssIntegra(infNfse, idNotaFiscal, xmlns3);
                GerarDadosServicoIssIntegra(infNfse, idNotaFiscal, xmlns3, tipoPagina);
                GerarDadosNFSeCancelada(idNotaFiscal);
            }

            // Runs after every page exists, receiving the computed page count, 0 included.
            CorrigirItensNota(total);
        }

        /// <summary>
        /// Adds the NotaFiscal and IdentificacaoNF rows for one page. TotalPaginas is left empty,
        /// and the caller passes the page number.
        /// </summary>
        private void GerarDadosNotaFiscalIssIntegra(XElement elNfse, UInt16 idNotaFiscal, int pagina, string xmlns)
        {
            #region Tag Nfse

            // Nothing is added when the NFS-e info element is null.
            if (elNfse == null)
                return;

                #region NotaFiscal

                DsDanfeNFSe.NotaFiscalRow notaFiscal = dsNFSeDanfe.NotaFiscal.NewNotaFiscalRow();
                notaFiscal.IdNotaFiscal = idNotaFiscal.ToString();
                // TotalPaginas is left empty here even though AdicionarNotaIssIntegra knows the
                // count.
                notaFiscal.TotalPaginas = string.Empty;
                notaFiscal.Pagina = pagina.ToString();

                dsNFSeDanfe.NotaFiscal.AddNotaFiscalRow(notaFiscal);

                #endregion

                #region IdentificacaoNF

                DsDanfeNFSe.IdentificacaoNFRow identificacaoNF = dsNFSeDanfe.IdentificacaoNF.NewIdentificacaoNFRow();
                identificacaoNF.IdNotaFiscal = idNotaFiscal.ToString();
                // Numero is the NFS-e number as given in the XML.
                var numeroNFSe = TratarCampo(elNfse.Element(XName.Get("Numero", xmlns)), TipoCampo.NumeroInteiro);
                // The first four characters are dropped, and the remainder is parsed as an int:
                // "12340000056" becomes "0000056", then 56.
                numeroNFSe = numeroNFSe.Substring(4, numeroNFSe.Length - 4);
                int numeroAux;
                int.TryParse(numeroNFSe, out numeroAux);
                // The "#" custom format drops leading zeros and turns 0 into an empty string, so a
                // failed parse prints no number at all.
                identificacaoNF.Numero = numeroAux.ToString("##########");
                identificacaoNF.CodigoVerificacao = TratarCampo(elNfse.Element(XName.Get("CodigoVerificacao", xmlns)), TipoCampo.Texto);
                identificacaoNF.DataEmissao = TratarCampo(elNfse.Element(XName.Get("DataEmissao", xmlns)), TipoCampo.Data, "dd/MM/yyyy");
                // These optional fields are read with ?. and are passed to TratarCampo as null
                // when absent.
                identificacaoNF.RegimeEspecialTributacao = TratarCampo(elNfse?.Element(XName.Get("RegimeEspecialTributacao", xmlns)), TipoCampo.Texto);

                identificacaoNF.OptanteSimplesNacional = TratarCampo(elNfse?.Element(XName.Get("OptanteSimplesNacional", xmlns)), TipoCampo.NumeroInteiro);
                identificacaoNF.IncentivadorCultural = TratarCampo(elNfse?.Element(XName.Get("IncentivadorCultural", xmlns)), TipoCampo.NumeroInteiro);

                // RPS number, series and type are set only when IdentificacaoRps exists; otherwise
                // those columns keep their defaults.
                var elIdenRps = elNfse?.Element(XName.Get("IdentificacaoRps", xmlns));
                if (elIdenRps != null)
                {
                    identificacaoNF.NumeroRps = TratarCampo(elIdenRps.Element(XName.Get("Numero", xmlns)), TipoCampo.NumeroInteiro);
                    identificacaoNF.Serie = TratarCampo(elIdenRps.Element(XName.Get("Serie", xmlns)), TipoCampo.Texto);
                    identificacaoNF.Tipo = TratarCampo(elIdenRps.Element(XName.Get("Tipo", xmlns)), TipoCampo.NumeroInteiro);
                }

                // Competencia is shown as month/year: a value that DateTime.TryParse reads as
                // month 5 of year Y gives "05/Y", and an unparsable value gives an empty string.
                string competencia = TratarCampo(elNfse.Element(XName.Get("Competencia", xmlns)), TipoCampo.Texto);
                DateTime teste;
                if (DateTime.TryParse(competencia, out teste))
                    identificacaoNF.Competencia = string.Format("{0}/{1}", teste.Month.ToString("00"), teste.Year);
                else
                    identificacaoNF.Competencia = string.Empty;

                // This text also appears in the description, because AdicionarNotaIssIntegra
                // appends it there.
                identificacaoNF.OutrasInformacoes = TratarCampo(elNfse.Element(XName.Get("OutrasInformacoes", xmlns)), TipoCampo.Texto);

                dsNFSeDanfe.IdentificacaoNF.AddIdentificacaoNFRow(identificacaoNF);

                #endregion

            #endregion

        }

        ///Controle para datatable Prestador.
        private void GerarDadosPrestadorIssIntegra(XElement elNfse, UInt16 idNotaFiscal, string xmlns)
        {
            #region Tag PrestadorServico
            // Nothing is added when the NFS-e info element is null.
            if (elNfse == null)
                return;


                // Unlike the WebIss tomador code, these lookups have no null checks:
                // PrestadorServico, IdentificacaoPrestador and Endereco must exist, or a
                // NullReferenceException is thrown before the row is added.
                var elPrestador = elNfse.Element(XName.Get("PrestadorServico", xmlns));
                var elIdenPrestador = elPrestador.Element(XName.Get("IdentificacaoPrestador", xmlns));
                var elCnpj = elIdenPrestador.Element(XName.Get("Cnpj", xmlns));

                var elEnderecoPrestador = elPrestador.Element(XName.Get("Endereco", xmlns));
                var elPrestadorContato = elPrestador.Element(XName.Get("Contato", xmlns));

                var noofertPrestador = dsNFSeDanfe.Prestador.NewPrestadorRow();
                noofertPrestador.IdNotaFiscal = idNotaFiscal.ToString();
                // The logo comes from the configured emitter object, not from the XML, so every
                // page shows the same image.
                noofertPrestador.Imagem = this.UmEmitente.Logotipo;
                noofertPrestador.RazaoSocial = TratarCampo(elPrestador.Element(XName.Get("RazaoSocial", xmlns)), TipoCampo.Texto);
                noofertPrestador.Cnpj = TratarCampo(elCnpj, TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##");
                // The municipal registration is read as an integer field here, while the tomador's
                // is read as text.
                noofertPrestador.InscricaoMunicipal = TratarCampo(elIdenPrestador.Element(XName.Get("InscricaoMunicipal", xmlns)), TipoCampo.NumeroInteiro);
                noofertPrestador.Endereco = TratarCampo(elEnderecoPrestador.Element(XName.Get("Endereco", xmlns)), TipoCampo.Texto) + ", " +
                    TratarCampo(elEnderecoPrestador.Element(XName.Get("Numero", xmlns)), TipoCampo.Texto);
                noofertPrestador.Complemento = TratarCampo(elEnderecoPrestador.Element(XName.Get("Complemento", xmlns)), TipoCampo.Texto);
                noofertPrestador.Bairro = TratarCampo(elEnderecoPrestador.Element(XName.Get("Bairro", xmlns)), TipoCampo.Texto);
                noofertPrestador.Cep = TratarCampo(elEnderecoPrestador.Element(XName.Get("Cep", xmlns)), TipoCampo.NumeroInteiro, "D8", "##.###-###");
                noofertPrestador.Uf = TratarCampo(elEnderecoPrestador.Element(XName.Get("Uf", xmlns)), TipoCampo.Texto);

                string codigoMunicipioAux = TratarCampo(elEnderecoPrestador.Element(XName.Get("CodigoMunicipio", xmlns)), TipoCampo.NumeroInteiro);
                // A non-empty MunicipioPrestador overrides the provider's municipality code from
                // the XML.
                if (string.IsNullOrEmpty(this.MunicipioPrestador))
                    noofertPrestador.CodMunicipio = codigoMunicipioAux;
                else
                    noofertPrestador.CodMunicipio = MunicipioPrestador;

                if (elPrestadorContato != null)
                {
                    if (elPrestadorContato.Element(XName.Get("Telefone", xmlns)) != null)
                    {
                        var telPrestador = elPrestadorContato.Element(XName.Get("Telefone", xmlns)).Value;
                        noofertPrestador.Telefone = TratarTelefone(telPrestador);
                    }

                    // Email is set only when its element exists, so a missing email leaves the
                    // column at its default.
                    if (elPrestadorContato.Element(XName.Get("Email", xmlns)) != null)
                        noofertPrestador.Email = TratarCampo(elPrestadorContato.Element(XName.Get("Email", xmlns)), TipoCampo.Texto);
                }
                #endregion

            #region Prestador
            // Added under the page id, matching the NotaFiscal row for that page.
            dsNFSeDanfe.Prestador.AddPrestadorRow(noofertPrestador);
            #endregion
        }

        /// <summary>
        /// Adds a Tomador row from TomadorServico for one page, following the same field rules as
        /// GerarDadosTomadorWebIssV202.
        /// </summary>
        private void GerarDadosTomadorIssIntegra(XElement elNfse, UInt16 idNotaFiscal, string xmlns)
        {
            #region Tag TomadorServico
            if (elNfse == null)
                return;

                // These lookups are not null-tolerant: TomadorServico, IdentificacaoTomador,
                // CpfCnpj and Endereco must be present, or a NullReferenceException is thrown.
                var eltomador = elNfse.Element(XName.Get("TomadorServico", xmlns));
                var eltomadorIde = eltomador.Element(XName.Get("IdentificacaoTomador", xmlns));
                var eltomadorCnpjCpf = eltomadorIde.Element(XName.Get("CpfCnpj", xmlns));
                var eltomadorCnpj = eltomadorCnpjCpf.Element(XName.Get("Cnpj", xmlns));
                var eltomadorCpf = eltomadorCnpjCpf.Element(XName.Get("Cpf", xmlns));

                var eltomadorEndereco = eltomador.Element(XName.Get("Endereco", xmlns));
                var eltomadorContato = eltomador.Element(XName.Get("Contato", xmlns));

                var noofertatomador = dsNFSeDanfe.Tomador.NewTomadorRow();
                noofertatomador.IdNotaFiscal = idNotaFiscal.ToString();
                noofertatomador.RazaoSocial = TratarCampo(eltomador.Element(XName.Get("RazaoSocial", xmlns)), TipoCampo.Texto);
                noofertatomador.InscricaoMunicipal = TratarCampo(eltomadorIde.Element(XName.Get("InscricaoMunicipal", xmlns)), TipoCampo.Texto);

                if (!string.IsNullOrEmpty(this.CodigoTomador))
                    noofertatomador.RazaoSocial = noofertatomador.RazaoSocial + " - " + CodigoTomador.Trim();

                // CPF is preferred; the CNPJ element is used only when no Cpf element exists.
                if (eltomadorCpf != null)
                    noofertatomador.CNPJ_CPF = TratarCampo(eltomadorCpf, TipoCampo.NumeroInteiro, "D11", "###.###.###-##");
                else
                    noofertatomador.CNPJ_CPF = TratarCampo(eltomadorCnpj, TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##");

                noofertatomador.Endereco = TratarCampo(eltomadorEndereco.Element(XName.Get("Endereco", xmlns)), TipoCampo.Texto) + ", " +
                    TratarCampo(eltomadorEndereco.Element(XName.Get("Numero", xmlns)), TipoCampo.Texto);
                noofertatomador.Complemento = TratarCampo(eltomadorEndereco.Element(XName.Get("Complemento", xmlns)), TipoCampo.Texto);
                noofertatomador.Bairro = TratarCampo(eltomadorEndereco.Element(XName.Get("Bairro", xmlns)), TipoCampo.Texto);
                noofertatomador.Cep = TratarCampo(eltomadorEndereco.Element(XName.Get("Cep", xmlns)), TipoCampo.NumeroInteiro, "D8", "##.###-###");
                noofertatomador.Uf = TratarCampo(eltomadorEndereco.Element(XName.Get("Uf", xmlns)), TipoCampo.Texto);

                // A non-empty MunicipioTomador overrides the municipality code from the XML.
                string codigoMunicipioAux = TratarCampo(eltomadorEndereco.Element(XName.Get("CodigoMunicipio", xmlns)), TipoCampo.NumeroInteiro);
                if (string.IsNullOrEmpty(this.MunicipioTomador))
                    noofertatomador.CodMunicipio = codigoMunicipioAux;
                else
                    noofertatomador.CodMunicipio = MunicipioTomador;

                if (eltomadorContato != null)
                {
                    if (eltomadorContato.Element(XName.Get("Telefone", xmlns)) != null)
                    {
                        var telPrestador = eltomadorContato.Element(XName.Get("Telefone", xmlns)).Value;
                        noofertatomador.Telefone = TratarTelefone(telPrestador);
                    }
                    // Email is passed to TratarCampo even when the element is missing.
                    noofertatomador.Email = TratarCampo(eltomadorContato.Element(XName.Get("Email", xmlns)), TipoCampo.Texto);
                }
            #endregion

            #region Tomador
            dsNFSeDanfe.Tomador.AddTomadorRow(noofertatomador);
            #endregion
        }

        /// <summary>
        /// Adds the Servico row for one page and then its Valores row. It returns without adding
        /// either when the info element or Servico is missing.
        /// </summary>
        private void GerarDadosServicoIssIntegra(XElement elNfse, UInt16 idNotaFiscal, string xmlns, TipoPagina tipoPagina)
        {
            #region Tag Servico
            if (elNfse == null)
                return;

                var elServico = elNfse.Element(XName.Get("Servico", xmlns));

                if (elServico == null)
                    return;

                var elValores = elServico.Element(XName.Get("Valores", xmlns));

                DsDanfeNFSe.ServicoRow servico = dsNFSeDanfe.Servico.NewServicoRow();
                servico.IdNotaFiscal = idNotaFiscal.ToString();
                // The service id equals the page id, giving one service row per page.
                servico.IdServico = idNotaFiscal.ToString();
                servico.ItemListaServico = TratarCampo(elServico.Element(XName.Get("ItemListaServico", xmlns)), TipoCampo.Texto);
                // In this layout the municipal tax code comes from the CodigoTributacao element
                // and is stored in the CodigoTributacaoMunicipio column.
                servico.CodigoTributacaoMunicipio = TratarCampo(elServico.Element(XName.Get("CodigoTributacao", xmlns)), TipoCampo.Texto);
                servico.DescricaoTributacao = this.DescricaoTributacao;

                string codigoMunicipio = TratarCampo(elServico.Element(XName.Get("CodigoMunicipio", xmlns)), TipoCampo.NumeroInteiro);
                if (string.IsNullOrEmpty(this.LocalPrestacao))
                    servico.CodigoMunicipio = codigoMunicipio;
                else
                    servico.CodigoMunicipio = LocalPrestacao;

                // Added before the values method runs, so a missing Valores element still leaves
                // the service row in place.
                dsNFSeDanfe.Servico.AddServicoRow(servico);

                // Values here come from Servico/Valores only; there is no separate computed-values
                // element in this layout.
                GerarDadosValoresServicoIssIntegra(elValores, servico.IdServico, idNotaFiscal, xmlns, tipoPagina);

            #endregion

        }

        /// <summary>
        /// Adds one Valores row from Servico/Valores, or nothing when Valores is null. Amounts
        /// print only when tipoPagina converts to 0, and the others show textoAsterisco.
        /// </summary>
        private void GerarDadosValoresServicoIssIntegra(XElement elValores, string idServico, UInt16 IdNotaFiscal, string xmlns, TipoPagina tipoPagina)
        {
            if (elValores == null)
                return;

                DsDanfeNFSe.ValoresRow valores = dsNFSeDanfe.Valores.NewValoresRow();
                valores.IdNotaFiscal = IdNotaFiscal.ToString();
                valores.IdServico = idServico;

                decimal aliquota;
                // The dot is swapped for a comma before parsing with the current culture, and a
                // missing element or a failed parse leaves 0.
                decimal.TryParse(elValores.Element(XName.Get("Aliquota", xmlns))?.Value.Replace('.', ','), out aliquota);
                // The rate is always scaled by 100, unlike the WebIss version, which scales only
                // values below 1: "0.02" prints 2.00, while "2" would print 200.00.
                aliquota = aliquota * 100;

                //Se não for final da página, preenche com "*", caso contrário realiza impressão dos valores.
                valores.BaseCalculo = ((int)tipoPagina == 0 ? TratarCampo(elValores.Element(XName.Get("BaseCalculo", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco);
                valores.Aliquota = ((int)tipoPagina == 0 ? aliquota.ToString("N2") : textoAsterisco);
                valores.ValorIss = ((int)tipoPagina == 0 ? TratarCampo(elValores.Element(XName.Get("ValorIss", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco);
                valores.ValorLiquidoNfse = ((int)tipoPagina == 0 ? TratarCampo(elValores.Element(XName.Get("ValorLiquidoNfse", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco);
                valores.ValorCofins = ((int)tipoPagina == 0 ? TratarCampo(elValores.Element(XName.Get("ValorCofins", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco);
                valores.ValorPis = ((int)tipoPagina == 0 ? TratarCampo(elValores.Element(XName.Get("ValorPis", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco);
                valores.ValorCsll = ((int)tipoPagina == 0 ? TratarCampo(elValores.Element(XName.Get("ValorCsll", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco);
                valores.ValorDeducoes = ((int)tipoPagina == 0 ? TratarCampo(elValores.Element(XName.Get("ValorDeducoes", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco);
                // IssRetido is read from Valores in this layout, is not masked by page type, and
                // "0" is rewritten to "2".
                valores.IssRetido = TratarCampo(elValores.Element(XName.Get("IssRetido", xmlns)), TipoCampo.NumeroInteiro);
                if (valores.IssRetido.Equals("0")) valores.IssRetido = "2";
                valores.ValorInss = ((int)tipoPagina == 0 ? TratarCampo(elValores.Element(XName.Get("ValorInss", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco);
                valores.ValorIr = ((int)tipoPagina == 0 ? TratarCampo(elValores.Element(XName.Get("ValorIr", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco);
                valores.ValorIssRetido = ((int)tipoPagina == 0 ? TratarCampo(elValores.Element(XName.Get("ValorIssRetido", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco);
                valores.ValorServicos = ((int)tipoPagina == 0 ? TratarCampo(elValores.Element(XName.Get("ValorServicos", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco);
                valores.DescontoCondicionado = ((int)tipoPagina == 0 ? TratarCampo(elValores.Element(XName.Get("DescontoCondicionado", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco);
                valores.DescontoIncondicionado = ((int)tipoPagina == 0 ? TratarCampo(elValores.Element(XName.Get("DescontoIncondicionado", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco);
                valores.OutrasRetencoes = ((int)tipoPagina == 0 ? TratarCampo(elValores.Element(XName.Get("OutrasRetencoes", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco);

                // The row is keyed by both the page id and the service id, which are equal here.
                dsNFSeDanfe.Valores.AddValoresRow(valores);
        }
    }
}
