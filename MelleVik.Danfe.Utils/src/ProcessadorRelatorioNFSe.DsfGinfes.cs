/*
 * Turns an authorized NFSe XML document into rows of the report dataset dsNFSeDanfe, using the
 * DSFGinfes methods for one XML layout and the IssNet methods for the other. Each Gerar method
 * reads child elements in the namespace string it is given and adds one row to the NotaFiscal,
 * IdentificacaoNF, Prestador, Tomador, Servico or Valores table, keyed by the note id turned into
 * a string. Field values are formatted through TratarCampo, with a TipoCampo and an optional
 * format and mask. Configured properties such as MunicipioPrestador, MunicipioTomador,
 * LocalPrestacao and CodigoTomador replace or extend what the XML holds. For IssNet,
 * AdicionarNotaIssNet repeats the whole set of rows once per page, and the shared tipoPagina field
 * decides whether each page shows the money values or textoAsterisco.
 */
using System;
using System.Xml.Linq;

namespace MelleVik.Danfe.Utils
{
    public partial class ProcessadorRelatorioNFSe : IDisposable
    {
        /// <summary>
        /// Adds the NotaFiscal and IdentificacaoNF rows for one page of a DSFGinfes note. Both rows
        /// carry idNotaFiscal as a string, which is the key that ties them to the other tables. A
        /// null container adds nothing.
        /// </summary>
        private void GerarDadosNotaFiscalDSFGinfes(XContainer nfse, int idNotaFiscal, int numeroPagina, string xmlNs)
        {
            if (nfse == null)
                return;

            #region NotaFiscal
            var notaFiscalRow = this.dsNFSeDanfe.NotaFiscal.NewNotaFiscalRow();
            notaFiscalRow.IdNotaFiscal = idNotaFiscal.ToString();
            // TotalPaginas is left empty here; only the page number of this row is recorded.
            notaFiscalRow.TotalPaginas = string.Empty;
            notaFiscalRow.Pagina = numeroPagina.ToString();
            this.dsNFSeDanfe.NotaFiscal.AddNotaFiscalRow(notaFiscalRow);
            #endregion NotaFiscal

            #region IdentificacaoNF
            var identificacaoRow = this.dsNFSeDanfe.IdentificacaoNF.NewIdentificacaoNFRow();
            identificacaoRow.IdNotaFiscal = idNotaFiscal.ToString();
            identificacaoRow.Numero = TratarCampo(nfse.Element(XName.Get("Numero", xmlNs)), TipoCampo.NumeroInteiro);
            var numero = identificacaoRow.Numero;
            identificacaoRow.CodigoVerificacao = TratarCampo(nfse.Element(XName.Get("CodigoVerificacao", xmlNs)), TipoCampo.NumeroInteiro);
            identificacaoRow.DataEmissao = TratarCampo(nfse.Element(XName.Get("DataEmissao", xmlNs)), TipoCampo.Data, "dd/MM/yyyy");
            identificacaoRow.RegimeEspecialTributacao = TratarCampo(nfse.Element(XName.Get("RegimeEspecialTributacao", xmlNs)), TipoCampo.NumeroInteiro);
            identificacaoRow.OptanteSimplesNacional = TratarCampo(nfse.Element(XName.Get("OptanteSimplesNacional", xmlNs)), TipoCampo.NumeroInteiro);
            identificacaoRow.IncentivadorCultural = TratarCampo(nfse.Element(XName.Get("IncentivadorCultural", xmlNs)), TipoCampo.NumeroInteiro);
            // The RPS block is optional: without IdentificacaoRps, the Serie, Tipo, NumeroRps and
            // both natureza fields are left unset on the row.
            var identDps = nfse.Element(XName.Get("IdentificacaoRps", xmlNs));
            if (identDps != null)
            {
                identificacaoRow.Serie = TratarCampo(identDps.Element(XName.Get("Serie", xmlNs)), TipoCampo.Texto);
                identificacaoRow.Tipo = TratarCampo(identDps.Element(XName.Get("Tipo", xmlNs)), TipoCampo.NumeroInteiro);
                identificacaoRow.NumeroRps = TratarCampo(identDps.Element(XName.Get("Numero", xmlNs)), TipoCampo.NumeroInteiro);
                // In this layout the operation code is read from inside IdentificacaoRps. The raw
                // code goes to IdNaturezaOperacao and its text to NaturezaOperacao.
                var natOp = TratarCampo(identDps.Element(XName.Get("NaturezaOperacao", xmlNs)), TipoCampo.NumeroInteiro);
                identificacaoRow.IdNaturezaOperacao = natOp;
                identificacaoRow.NaturezaOperacao = this.ObterNaturezaOperacaoDSFGinfes(natOp);
            }

            // Dashes are removed so that a date such as "2019-03-01" becomes "20190301", which is
            // then shown as month/year ("03/2019"). Any value whose length is not 8 after this
            // step, for example "2019-03", leaves Competencia empty.
            var comp = TratarCampo(nfse.Element(XName.Get("Competencia", xmlNs)), TipoCampo.Texto);
            comp = comp.Replace("-", "");
            identificacaoRow.Competencia = comp.Length == 8 ? string.Format("{0}/{1}", comp.Substring(4, 2), comp.Substring(0, 4)) : string.Empty;
            this.dsNFSeDanfe.IdentificacaoNF.AddIdentificacaoNFRow(identificacaoRow);
            #endregion IdentificacaoNF
        }

        /// <summary>
        /// Adds the Prestador row of a DSFGinfes note, reading the PrestadorServico block and its
        /// IdentificacaoPrestador, Endereco and Contato children.
        /// </summary>
        private void GerarDadosPrestadorDSFGinfes(XContainer elementoNFse, ushort idNotaFiscal, string xmlNs)
        {
            if (elementoNFse == null)
                return;

            var dados = elementoNFse.Element(XName.Get("PrestadorServico", xmlNs));
            var identPrestador = dados.Element(XName.Get("IdentificacaoPrestador", xmlNs));
            var endPrestador = dados.Element(XName.Get("Endereco", xmlNs));
            var contatoPrestador = dados.Element(XName.Get("Contato", xmlNs));

            var prestadorRow = this.dsNFSeDanfe.Prestador.NewPrestadorRow();
            prestadorRow.IdNotaFiscal = idNotaFiscal.ToString();
            // The logo comes from the configured emitente, not from the XML.
            prestadorRow.Imagem = this.UmEmitente.Logotipo;
            prestadorRow.RazaoSocial = TratarCampo(dados.Element(XName.Get("RazaoSocial", xmlNs)), TipoCampo.Texto);
            // The CNPJ is formatted with "D14" and then masked, so a number with fewer digits is
            // padded with leading zeros before the mask is applied.
            prestadorRow.Cnpj = TratarCampo(identPrestador.Element(XName.Get("Cnpj", xmlNs)), TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##");
            prestadorRow.InscricaoMunicipal = TratarCampo(identPrestador.Element(XName.Get("InscricaoMunicipal", xmlNs)), TipoCampo.NumeroInteiro);
            // Endereco joins street and number, for example "Rua A" and "10" give "Rua A, 10". The
            // number is also stored on its own in Numero.
            prestadorRow.Endereco = TratarCampo(endPrestador.Element(XName.Get("Endereco", xmlNs)), TipoCampo.Texto) + ", " + TratarCampo(endPrestador.Element(XName.Get("Numero", xmlNs)), TipoCampo.NumeroInteiro);
            prestadorRow.Bairro = TratarCampo(endPrestador.Element(XName.Get("Bairro", xmlNs)), TipoCampo.Texto);
            prestadorRow.Cep = TratarCampo(endPrestador.Element(XName.Get("Cep", xmlNs)), TipoCampo.NumeroInteiro, "D8", "##.###-###");
            prestadorRow.Numero = TratarCampo(endPrestador.Element(XName.Get("Numero", xmlNs)), TipoCampo.NumeroInteiro);
            var mun = TratarCampo(endPrestador.Element(XName.Get("CodigoMunicipio", xmlNs)), TipoCampo.NumeroInteiro);
            // A non-empty MunicipioPrestador overrides the CodigoMunicipio read from the XML.
            if (string.IsNullOrEmpty(this.MunicipioPrestador))
                prestadorRow.CodMunicipio = mun;
            else
                prestadorRow.CodMunicipio = this.MunicipioPrestador;

            prestadorRow.Uf = TratarCampo(endPrestador.Element(XName.Get("Uf", xmlNs)), TipoCampo.Texto);

            // With no Contato block, Telefone is set to empty. With a Contato block that has no
            // Telefone, the field is not assigned at all.
            if (contatoPrestador != null)
            {
                if (contatoPrestador.Element(XName.Get("Telefone", xmlNs)) != null)
                {
                    var telefone = contatoPrestador.Element(XName.Get("Telefone", xmlNs)).Value;
                    prestadorRow.Telefone = TratarTelefone(telefone);
                }
            }
            else
            {
                prestadorRow.Telefone = string.Empty;
            }

            // When Contato is absent, TratarCampo receives a null element for Email.
            prestadorRow.Email = TratarCampo(contatoPrestador != null ? contatoPrestador.Element(XName.Get("Email", xmlNs)) : null, TipoCampo.Texto);

            this.dsNFSeDanfe.Prestador.AddPrestadorRow(prestadorRow);
        }

        /// <summary>
        /// Adds the Tomador row. A note without TomadorServico gets no Tomador row, and the method
        /// returns before touching any other element.
        /// </summary>
        private void GerarDadosTomadorDSFGinfes(XContainer elementNFse, ushort idNotaFiscal, string xmlns)
        {
            var tomador = elementNFse.Element(XName.Get("TomadorServico", xmlns));
            if (tomador == null)
                return;

            var identTomador = tomador.Element(XName.Get("IdentificacaoTomador", xmlns));
            var cpfCnpj = identTomador.Element(XName.Get("CpfCnpj", xmlns));
            var endTomador = tomador.Element(XName.Get("Endereco", xmlns));
            var contato = tomador.Element(XName.Get("Contato", xmlns));

            var tomadorRow = this.dsNFSeDanfe.Tomador.NewTomadorRow();
            tomadorRow.IdNotaFiscal = idNotaFiscal.ToString();
            tomadorRow.InscricaoMunicipal = TratarCampo(identTomador.Element(XName.Get("InscricaoMunicipal", xmlns)), TipoCampo.NumeroInteiro);
            tomadorRow.RazaoSocial = TratarCampo(tomador.Element(XName.Get("RazaoSocial", xmlns)), TipoCampo.Texto);
            
            // A configured CodigoTomador is appended to the name, trimmed, for example "Cliente X"
            // and " 123 " give "Cliente X - (123)".
            if (!string.IsNullOrEmpty(this.CodigoTomador))
            {
                tomadorRow.RazaoSocial = tomadorRow.RazaoSocial + " - (" + this.CodigoTomador.Trim() + ")";
            }

            // A CNPJ is used when present. Otherwise the Cpf element is read and formatted as 11
            // digits with the CPF mask, for example 12345678901 gives "123.456.789-01".
            if (cpfCnpj.Element(XName.Get("Cnpj", xmlns)) == null)
            {
                var cpf = cpfCnpj.Element(XName.Get("Cpf", xmlns));
                tomadorRow.CNPJ_CPF = TratarCampo(cpf, TipoCampo.NumeroInteiro, "D11", "###.###.###-##");
            }
            else
            {
                var cnpj = cpfCnpj.Element(XName.Get("Cnpj", xmlns));
                tomadorRow.CNPJ_CPF = TratarCampo(cnpj, TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##");
            }
            
            tomadorRow.Endereco = TratarCampo(endTomador.Element(XName.Get("Endereco", xmlns)), TipoCampo.Texto) + ", " + TratarCampo(endTomador.Element(XName.Get("Numero", xmlns)), TipoCampo.NumeroInteiro);
            tomadorRow.Complemento = TratarCampo(endTomador.Element(XName.Get("Complemento", xmlns)), TipoCampo.Texto);
            tomadorRow.Bairro = TratarCampo(endTomador.Element(XName.Get("Bairro", xmlns)), TipoCampo.Texto);
            tomadorRow.Cep = TratarCampo(endTomador.Element(XName.Get("Cep", xmlns)), TipoCampo.NumeroInteiro, "D8", "##.###-###");
            var mun = TratarCampo(endTomador.Element(XName.Get("CodigoMunicipio", xmlns)), TipoCampo.NumeroInteiro);
            // A non-empty MunicipioTomador replaces the CodigoMunicipio found in the XML.
            if (string.IsNullOrEmpty(this.MunicipioTomador))
                tomadorRow.CodMunicipio = mun;
            else
                tomadorRow.CodMunicipio = this.MunicipioTomador;

            // Telefone and Email are assigned only when a Contato block exists. Telefone is also
            // skipped when the block has no Telefone element.
            if (contato != null)
            {
                if (contato.Element(XName.Get("Telefone", xmlns)) != null)
                {
                    string telefone = contato.Element(XName.Get("Telefone", xmlns)).Value;

                    tomadorRow.Telefone = TratarTelefone(telefone);
                }

                tomadorRow.Email = TratarCampo(contato.Element(XName.Get("Email", xmlns)), TipoCampo.Texto);
            }
            
            tomadorRow.Uf = TratarCampo(endTomador.Element(XName.Get("Uf", xmlns)), TipoCampo.Texto);

            this.dsNFSeDanfe.Tomador.AddTomadorRow(tomadorRow);
        }

        /// <summary>
        /// Adds the Servico row and then its Valores row. Without a Valores block under Servico,
        /// the method returns before adding either row.
        /// </summary>
        private void GerarDadosServicoDSFGinfes(XElement nfse, ushort idNotaFiscal, string xmlns, TipoPagina tipoPagina)
        {
            var dados = nfse.Element(XName.Get("Servico", xmlns));
            var valores = dados.Element(XName.Get("Valores", xmlns));
            if (valores == null)
                return;

            var servicoRow = this.dsNFSeDanfe.Servico.NewServicoRow();
            servicoRow.IdNotaFiscal = idNotaFiscal.ToString();
            // Each note has a single service, so IdServico reuses the note id.
            // GerarDadosValoresServicoDSFGinfes uses this id to link the Valores row back to this
            // row.
            servicoRow.IdServico = idNotaFiscal.ToString();
            servicoRow.ItemListaServico = TratarCampo(dados.Element(XName.Get("ItemListaServico", xmlns)), TipoCampo.Texto);
            servicoRow.CodigoTributacaoMunicipio = TratarCampo(dados.Element(XName.Get("CodigoTributacaoMunicipio", xmlns)), TipoCampo.Texto);
            // DescricaoTributacao comes from the processor's configuration, not from the XML.
            servicoRow.DescricaoTributacao = this.DescricaoTributacao;
            var prestServ = TratarCampo(dados.Element(XName.Get("CodigoMunicipio", xmlns)), TipoCampo.NumeroInteiro);
            // A non-empty LocalPrestacao overrides the service municipality read from the XML.
            if (string.IsNullOrEmpty(this.LocalPrestacao))
                servicoRow.CodigoMunicipio = prestServ;
            else
                servicoRow.CodigoMunicipio = this.LocalPrestacao;

            this.dsNFSeDanfe.Servico.AddServicoRow(servicoRow);

            // Called after the Servico row has been added, so the Valores row always refers to a
            // service row that already exists.
            this.GerarDadosValoresServicoDSFGinfes(valores, servicoRow.IdServico, idNotaFiscal, xmlns, tipoPagina);
        }

        /// <summary>
        /// Fills the Valores row. When tipoPagina is Normal, each amount is read and formatted with
        /// "N2". For any other page type the amount becomes textoAsterisco, so the values appear on
        /// only one page of the printed note.
        /// </summary>
        private void GerarDadosValoresServicoDSFGinfes(XContainer nfseServico, string idServico, ushort idNotaFiscal, string xmlns, TipoPagina tipoPagina)
        {
            var valoresRow = this.dsNFSeDanfe.Valores.NewValoresRow();
            valoresRow.IdNotaFiscal = idNotaFiscal.ToString();
            valoresRow.IdServico = idServico;
            valoresRow.ValorCofins = tipoPagina == TipoPagina.Normal ? TratarCampo(nfseServico.Element(XName.Get("ValorCofins", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            valoresRow.ValorCsll = tipoPagina == TipoPagina.Normal ? TratarCampo(nfseServico.Element(XName.Get("ValorCsll", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            valoresRow.ValorDeducoes = tipoPagina == TipoPagina.Normal ? TratarCampo(nfseServico.Element(XName.Get("ValorDeducoes", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            valoresRow.IssRetido = tipoPagina == TipoPagina.Normal ? TratarCampo(nfseServico.Element(XName.Get("IssRetido", xmlns)), TipoCampo.NumeroInteiro) : textoAsterisco;
            valoresRow.ValorInss = tipoPagina == TipoPagina.Normal ? TratarCampo(nfseServico.Element(XName.Get("ValorInss", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            valoresRow.ValorIr = tipoPagina == TipoPagina.Normal ? TratarCampo(nfseServico.Element(XName.Get("ValorIr", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            valoresRow.ValorIss = tipoPagina == TipoPagina.Normal ? TratarCampo(nfseServico.Element(XName.Get("ValorIss", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            valoresRow.ValorIssRetido = tipoPagina == TipoPagina.Normal ? TratarCampo(nfseServico.Element(XName.Get("ValorIssRetido", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            valoresRow.ValorLiquidoNfse = tipoPagina == TipoPagina.Normal ? TratarCampo(nfseServico.Element(XName.Get("ValorLiquidoNfse", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            valoresRow.ValorPis = tipoPagina == TipoPagina.Normal ? TratarCampo(nfseServico.Element(XName.Get("ValorPis", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            valoresRow.ValorServicos = tipoPagina == TipoPagina.Normal ? TratarCampo(nfseServico.Element(XName.Get("ValorServicos", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            // Prefixes the currency sign onto the value formatted just above, for example
            // "1.234,56" becomes "R$ 1.234,56". On pages that are not Normal it stays
            // textoAsterisco.
            valoresRow.ValorServicos = tipoPagina == TipoPagina.Normal ? "R$ " + valoresRow.ValorServicos : textoAsterisco;            
            valoresRow.DescontoCondicionado = tipoPagina == TipoPagina.Normal ? TratarCampo(nfseServico.Element(XName.Get("DescontoCondicionado", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            valoresRow.DescontoIncondicionado = tipoPagina == TipoPagina.Normal ? TratarCampo(nfseServico.Element(XName.Get("DescontoIncondicionado", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            valoresRow.BaseCalculo = tipoPagina == TipoPagina.Normal ? TratarCampo(nfseServico.Element(XName.Get("BaseCalculo", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            // A missing Aliquota element is treated as empty text, so the split below always has
            // at least one part.
            var elmAliq = nfseServico.Element(XName.Get("Aliquota", xmlns));
            var strAliq = elmAliq == null ? string.Empty : elmAliq.Value;
            var partesAliq = strAliq.Split('.');
            // The rate is hidden only on pages of type Ultima. Unlike the amounts above, it is
            // still shown for other page types that are not Normal.
            if (tipoPagina == TipoPagina.Ultima)
            {
                valoresRow.Aliquota = textoAsterisco;
            }
            else
            {
                // A rate written with more than two decimal places is taken as a fraction and
                // shown as a percentage. For example "0.0500" has four decimals, becomes "0,0500",
                // and in a culture that uses a comma as the decimal separator prints as 5 × 1 =
                // "5,00". Rates with two decimals or fewer, or without a dot, go through
                // TratarCampo as an ordinary "N2" value.
                if (partesAliq.Length == 2 && partesAliq[1].Length > 2)
                {
                    if (partesAliq[1].Length > 2)
                    {
                        decimal auxAliq;
                        // Text that TryParse rejects is shown exactly as it appears in the XML.
                        if (!decimal.TryParse(strAliq, out auxAliq))
                            valoresRow.Aliquota = strAliq;
                        else
                            valoresRow.Aliquota = string.Format("{0:f2}", decimal.Parse(strAliq.Replace(".", ",")) * 100);
                    }
                }
                else
                    valoresRow.Aliquota = TratarCampo(nfseServico.Element(XName.Get("Aliquota", xmlns)), TipoCampo.NumeroValor, "N2");
            }
            
            valoresRow.OutrasRetencoes = tipoPagina == TipoPagina.Normal ? TratarCampo(nfseServico.Element(XName.Get("OutrasRetencoes", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;

            this.dsNFSeDanfe.Valores.AddValoresRow(valoresRow);
        }

        /// <summary>
        /// Maps the DSFGinfes natureza de operação code from "1" to "6" to its description. Any
        /// other value, including an empty code, falls back to the text used for "1".
        /// </summary>
        private string ObterNaturezaOperacaoDSFGinfes(string codigo)
        {
            switch (codigo)
            {
                case "1":
                    return "Tributação no município";
                case "2":
                    return "Tributação fora do município";
                case "3":
                    return "Isenção";
                case "4":
                    return "Imune";
                case "5":
                    return "Exigibilidade suspensa por decisão judicial";
                case "6":
                    return "Exigibilidade suspensa por procedimento administrativo";
                default:
                    return "Tributação no município";
            }
        }

        /// <summary>
        /// Entry point for an IssNet document. It parses the XML, locates the Nfse element and
        /// builds every page of the note starting from id 1, then runs the export step. It reports
        /// true whenever it returns normally; parse or lookup failures surface as exceptions
        /// instead.
        /// </summary>
        private bool ProcessarImpressaoIssNet(string xmlAutorizado)
        {
            XDocument xmlNotasAutorizadas = XDocument.Parse(xmlAutorizado);
            var xNotaFiscal = this.ObterDataSetIssNet(xmlNotasAutorizadas);
            // The first page is always id 1. AdicionarNotaIssNet increments the id for each
            // further page.
            ushort notaFiscalId = 1;
            if (xNotaFiscal != null)
            {
                this.AdicionarNotaIssNet(xNotaFiscal, notaFiscalId);
            }

            // Runs after all rows for the note have been added to the dataset.
            this.ProcessarNotaParaExportacao();

            return true;
        }

        /// <summary>
        /// Looks for Nfse directly under the root, trying each candidate namespace in turn. If none
        /// matches, the root itself is used as the Nfse element, which allows documents whose root
        /// already is the note.
        /// </summary>
        private XElement ObterDataSetIssNet(XDocument xml)
        {
            string xmlns = "http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd";
            string xmlns1 = "http://www.issnetonline.com.br/webserviceabrasf/vsd/servico_consultar_nfse_rps_resposta.xsd";
            string xmlns2 = "http://www.issnetonline.com.br/webserviceabrasf/vsd/servico_consultar_nfse_rps_resposta.xsd";

            var root = xml.Root;

            var nfse = root.Element(XName.Get("Nfse", xmlns));
            if (nfse == null)
                nfse = root.Element(XName.Get("Nfse", xmlns1));

            if (nfse == null)
                nfse = root.Element(XName.Get("Nfse", xmlns2));

            if (nfse == null)
                nfse = root;

            if(nfse == null)
                throw new ApplicationException("Não encontrado o elemento Nfse para impressao");

            return nfse;
        }

        /// <summary>
        /// Builds all report rows for one IssNet note, possibly over several pages. It finds
        /// InfNfse by trying the response namespaces, then the complex-types namespace, then no
        /// namespace. The namespace that matches is kept in xmlns and used for every later lookup,
        /// so all children must share the namespace of InfNfse.
        /// </summary>
        private void AdicionarNotaIssNet(XElement xElement, ushort idNotaFiscal)
        {
            string xmlns1 = "http://www.issnetonline.com.br/webserviceabrasf/vsd/servico_consultar_nfse_rps_resposta.xsd";
            string xmlns2 = "http://www.issnetonline.com.br/webserviceabrasf/vsd/servico_consultar_nfse_rps_resposta.xsd";
            string xmlns3 = "http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd";

            string xmlns = xmlns1;
            var infNfse = xElement.Element(XName.Get("InfNfse", xmlns));
            if (infNfse == null)
            {
                xmlns = xmlns2;
                infNfse = xElement.Element(XName.Get("InfNfse", xmlns));
                if (infNfse == null)
                {
                    xmlns = xmlns3;
                    infNfse = xElement.Element(XName.Get("InfNfse", xmlns));
                    if (infNfse == null)
                    {
                        xmlns = string.Empty;
                        infNfse = xElement.Element(XName.Get("InfNfse", xmlns));
                    }
                }
            }

            if (infNfse == null)
                throw new ApplicationException("Não encontrado elemento InfNfse para impressão");

            // tipoPagina is instance state read by the Gerar methods, so it has to be reset for
            // each note before the first page is built.
            this.tipoPagina = TipoPagina.Normal;

            var discrimhinacao = string.Empty;
            var totalPaginas = 0;
            var serv = infNfse.Element(XName.Get("Servico", xmlns));
            if (serv == null)
            {
                serv = infNfse.Element(XName.Get("Servico", xmlns));
                if(serv == null)
                    serv = infNfse.Element(XName.Get("Servico", xmlns));
            }

            // The page count comes from the length of the Discriminacao text as measured by
            // ObterTotalPaginas. Without a Servico element the count stays 0, and only the first
            // page is produced.
            if (serv != null)
            {
                discrimhinacao = TratarCampo(serv.Element(XName.Get("Discriminacao", xmlns)), TipoCampo.Texto);
                totalPaginas = this.ObterTotalPaginas(discrimhinacao);
            }

            // With several pages, the first pages are marked Ultima and only the last one is
            // switched back to Normal below. For example, with 3 pages, ids 1 and 2 show asterisks
            // and id 3 shows the values.
            if (totalPaginas > 1)
                this.tipoPagina = TipoPagina.Ultima;

            // Each page is recorded in ListaIdNotaFiscal and gets its own full set of rows under
            // its id.
            this.ListaIdNotaFiscal.Add(idNotaFiscal);
            this.GerarDadosNotaFiscalIssNet(infNfse, idNotaFiscal, 1, xmlns);
            this.GerarDadosPrestadorIssNet(infNfse, idNotaFiscal, xmlns);
            this.GerarDadosTomadorIssNet(infNfse, idNotaFiscal, xmlns);
            this.GerarDadosServicoIssNet(infNfse, idNotaFiscal, xmlns, this.tipoPagina);
            this.GerarDadosNFSeCancelada(idNotaFiscal);
            // The service description rows are added only once, under the first page's id.
            this.GerarDadosDescricaoServico(discrimhinacao, idNotaFiscal);

            // Pages 2 to totalPaginas repeat the same rows under consecutive ids. For example, a
            // 3-page note starting at id 1 uses ids 2 and 3 in this loop, and each page gets its
            // own page number j.
            for (int j = 2; j <= totalPaginas; j++)
            {
                idNotaFiscal++;
                this.ListaIdNotaFiscal.Add(idNotaFiscal);
                if (j == totalPaginas)
                    this.tipoPagina = TipoPagina.Normal;

                this.GerarDadosNotaFiscalIssNet(infNfse, idNotaFiscal, j, xmlns);
                this.GerarDadosPrestadorIssNet(infNfse, idNotaFiscal, xmlns);
                this.GerarDadosTomadorIssNet(infNfse, idNotaFiscal, xmlns);
                this.GerarDadosServicoIssNet(infNfse, idNotaFiscal, xmlns, this.tipoPagina);
                this.GerarDadosNFSeCancelada(idNotaFiscal);
            }

            this.CorrigirItensNota(totalPaginas);
        }

        /// <summary>
        /// Adds the NotaFiscal and IdentificacaoNF rows for one IssNet page. It reads the same
        /// fields as the DSFGinfes version, but here CodigoVerificacao is read as text and
        /// OutrasInformacoes is included.
        /// </summary>
        private void GerarDadosNotaFiscalIssNet(XElement nfse, ushort idNotaFiscal, int pagina, string xmlnstc)
        {
            if (nfse == null)
                return;

            #region NotaFiscal
            var notaFiscalRow = this.dsNFSeDanfe.NotaFiscal.NewNotaFiscalRow();
            notaFiscalRow.IdNotaFiscal = idNotaFiscal.ToString();
            notaFiscalRow.Pagina = pagina.ToString();
            notaFiscalRow.TotalPaginas = string.Empty;
            this.dsNFSeDanfe.NotaFiscal.AddNotaFiscalRow(notaFiscalRow);
            #endregion NotaFiscal

            #region IdentificacaoNF
            var identificacaoRow = this.dsNFSeDanfe.IdentificacaoNF.NewIdentificacaoNFRow();
            identificacaoRow.IdNotaFiscal = idNotaFiscal.ToString();
            identificacaoRow.Numero = TratarCampo(nfse.Element(XName.Get("Numero", xmlnstc)), TipoCampo.NumeroInteiro);
            var numero = identificacaoRow.Numero;
            identificacaoRow.CodigoVerificacao = TratarCampo(nfse.Element(XName.Get("CodigoVerificacao", xmlnstc)), TipoCampo.Texto);
            identificacaoRow.DataEmissao = TratarCampo(nfse.Element(XName.Get("DataEmissao", xmlnstc)), TipoCampo.Data, "dd/MM/yyyy");
            identificacaoRow.RegimeEspecialTributacao = TratarCampo(nfse.Element(XName.Get("RegimeEspecialTributacao", xmlnstc)), TipoCampo.NumeroInteiro);
            identificacaoRow.OptanteSimplesNacional = TratarCampo(nfse.Element(XName.Get("OptanteSimplesNacional", xmlnstc)), TipoCampo.NumeroInteiro);
            identificacaoRow.IncentivadorCultural = TratarCampo(nfse.Element(XName.Get("IncentivadorCultural", xmlnstc)), TipoCampo.NumeroInteiro);
            identificacaoRow.OutrasInformacoes = TratarCampo(nfse.Element(XName.Get("OutrasInformacoes", xmlnstc)), TipoCampo.Texto);
            var identDps = nfse.Element(XName.Get("IdentificacaoRps", xmlnstc));
            if (identDps != null)
            {
                identificacaoRow.Serie = TratarCampo(identDps.Element(XName.Get("Serie", xmlnstc)), TipoCampo.Texto);
                identificacaoRow.Tipo = TratarCampo(identDps.Element(XName.Get("Tipo", xmlnstc)), TipoCampo.NumeroInteiro);
                identificacaoRow.NumeroRps = TratarCampo(identDps.Element(XName.Get("Numero", xmlnstc)), TipoCampo.NumeroInteiro);
            }

            // In this layout NaturezaOperacao sits directly under InfNfse rather than inside
            // IdentificacaoRps. Its description comes from ObterNaturezaOperacaoAbrasf.
            var testenatop = TratarCampo(nfse.Element(XName.Get("NaturezaOperacao", xmlnstc)), TipoCampo.NumeroInteiro);
            identificacaoRow.IdNaturezaOperacao = testenatop;
            identificacaoRow.NaturezaOperacao = this.ObterNaturezaOperacaoAbrasf(testenatop);

            // Characters 4–5 are read as the month and 0–3 as the year, for example "20190301"
            // gives "03/2019". A value shorter than six characters makes Substring throw.
            var comp = TratarCampo(nfse.Element(XName.Get("Competencia", xmlnstc)), TipoCampo.Texto);
            identificacaoRow.Competencia = comp.Substring(4, 2) + "/" + comp.Substring(0, 4);
            this.dsNFSeDanfe.IdentificacaoNF.AddIdentificacaoNFRow(identificacaoRow);
            
            #endregion IdentificacaoNF
        }

        /// <summary>
        /// Adds the Prestador row for an IssNet note. The CNPJ is nested inside CpfCnpj, the state
        /// is read from Estado and the municipality code from Cidade.
        /// </summary>
        private void GerarDadosPrestadorIssNet(XElement nfse, ushort idNotaFiscal, string xmlnstc)
        {
            if (nfse == null)
                return;

            var dados = nfse.Element(XName.Get("PrestadorServico", xmlnstc));
            var identPrestador = dados.Element(XName.Get("IdentificacaoPrestador", xmlnstc));
            var cpfcnpj = identPrestador.Element(XName.Get("CpfCnpj", xmlnstc));
            var endPrestador = dados.Element(XName.Get("Endereco", xmlnstc));
            var contatoPrestador = dados.Element(XName.Get("Contato", xmlnstc));

            var prestadorRow = this.dsNFSeDanfe.Prestador.NewPrestadorRow();
            prestadorRow.IdNotaFiscal = idNotaFiscal.ToString();
            prestadorRow.Imagem = this.UmEmitente.Logotipo;
            prestadorRow.RazaoSocial = TratarCampo(dados.Element(XName.Get("RazaoSocial", xmlnstc)), TipoCampo.Texto);
            prestadorRow.Cnpj = TratarCampo(cpfcnpj.Element(XName.Get("Cnpj", xmlnstc)), TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##");
            prestadorRow.InscricaoMunicipal = TratarCampo(identPrestador.Element(XName.Get("InscricaoMunicipal", xmlnstc)), TipoCampo.NumeroInteiro);
            // The street number is kept as text here rather than as an integer, for example "Rua
            // A, 10B".
            prestadorRow.Endereco = TratarCampo(endPrestador.Element(XName.Get("Endereco", xmlnstc)), TipoCampo.Texto) + ", " + TratarCampo(endPrestador.Element(XName.Get("Numero", xmlnstc)), TipoCampo.Texto);
            prestadorRow.Complemento = TratarCampo(endPrestador.Element(XName.Get("Complemento", xmlnstc)), TipoCampo.Texto);
            prestadorRow.Bairro = TratarCampo(endPrestador.Element(XName.Get("Bairro", xmlnstc)), TipoCampo.Texto);
            prestadorRow.Uf = TratarCampo(endPrestador.Element(XName.Get("Estado", xmlnstc)), TipoCampo.Texto);
            prestadorRow.Cep = TratarCampo(endPrestador.Element(XName.Get("Cep", xmlnstc)), TipoCampo.NumeroInteiro, "D8", "##.###-###");
            var mun = TratarCampo(endPrestador.Element(XName.Get("Cidade", xmlnstc)), TipoCampo.NumeroInteiro);
            // A non-empty MunicipioPrestador replaces the code taken from Cidade.
            if (string.IsNullOrEmpty(this.MunicipioPrestador))
                prestadorRow.CodMunicipio = mun;
            else
                prestadorRow.CodMunicipio = this.MunicipioPrestador;
            // Without a Contato block, neither Telefone nor Email is assigned. Inside the block, a
            // missing Telefone becomes an empty string.
            if (contatoPrestador != null)
            {
                if (contatoPrestador.Element(XName.Get("Telefone", xmlnstc)) != null)
                {
                    string telefone = contatoPrestador.Element(XName.Get("Telefone", xmlnstc)).Value;
                    prestadorRow.Telefone = TratarTelefone(telefone);
                }
                else
                    prestadorRow.Telefone = string.Empty;

                prestadorRow.Email = TratarCampo(contatoPrestador.Element(XName.Get("Email", xmlnstc)), TipoCampo.Texto);
            }
            this.dsNFSeDanfe.Prestador.AddPrestadorRow(prestadorRow);
        }
    }
}
