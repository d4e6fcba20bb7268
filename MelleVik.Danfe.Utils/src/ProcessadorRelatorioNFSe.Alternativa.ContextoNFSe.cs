/*
 * Turns the XML of an ABRASF-layout service invoice into rows of the dsNFSeDanfe data set that a
 * report prints, with one set of identification, provider, taker, service and value rows per page.
 * GerarPaginasNFSe and GerarPaginasNFSeUnificado first count how many pages the service
 * description or the Ixvinia items need. They then write the rows for page one, the description or
 * items once, and the rows for each further page, raising IdNotaFiscal by one per page so every
 * page has its own key. The shared tipoPagina field drives masking: while it is Ultima, amounts
 * are written as textoAsterisco, and only the last page is switched back to Normal so it shows the
 * real values. ObterElementoNfse locates the Nfse element to print, and AdicionarDadosServico with
 * AdicionarDadosValores fill service and value rows from an Nfse's Servico and Valores children.
 */
using System;
using System.Xml.Linq;

namespace MelleVik.Danfe.Utils
{
    public partial class ProcessadorRelatorioNFSe : IDisposable
    {
        /// <summary>
        /// Adds one Servico row and, through AdicionarDadosValores, one Valores row for the note id
        /// held in e. When Servico has no Valores child it returns before writing anything, so such
        /// a note gets neither row.
        /// </summary>
        private void AdicionarDadosServico(XElement elValoresNfse, XElement nfse, string xmlns, TipoPagina tipoPagina, ref ContextoServico e)
        {
            // Servico is read as a direct child of nfse, and Valores as a child of Servico, both
            // in the namespace passed in.
            XElement elServico = nfse.Element(XName.Get("Servico", xmlns));
            XElement elValores = elServico.Element(XName.Get("Valores", xmlns));
            if (elValores == null)
                return;

            DsDanfeNFSe.ServicoRow servicoRow = dsNFSeDanfe.Servico.NewServicoRow();

            // IdServico reuses the note id, so the service and value rows of a page share the key
            // of that page's NotaFiscal row.
            servicoRow.IdNotaFiscal = e.IdNotaFiscal.ToString();
            servicoRow.IdServico = e.IdNotaFiscal.ToString();
            servicoRow.ItemListaServico = TratarCampo(elServico.Element(XName.Get("ItemListaServico", xmlns)), TipoCampo.Texto);
            servicoRow.CodigoTributacaoMunicipio = TratarCampo(elServico.Element(XName.Get("CodigoTributacaoMunicipio", xmlns)), TipoCampo.Texto);
            servicoRow.DescricaoTributacao = DescricaoTributacao;

            // The municipality code from the XML is only a fallback; a non-empty LocalPrestacao
            // replaces it on the row.
            string codMunicipio = TratarCampo(elServico.Element(XName.Get("CodigoMunicipio", xmlns)), TipoCampo.NumeroInteiro);

            if (string.IsNullOrEmpty(LocalPrestacao))
                servicoRow.CodigoMunicipio = codMunicipio;
            else
                servicoRow.CodigoMunicipio = LocalPrestacao;

            dsNFSeDanfe.Servico.AddServicoRow(servicoRow);

            // The id just written is passed on so the Valores row links to this Servico row; ref e
            // carries the same context through.
            AdicionarDadosValores(elValoresNfse, elServico, elValores, servicoRow.IdServico, xmlns, tipoPagina, ref e);
        }

        /// <summary>
        /// Fills one Valores row. With tipoPagina Normal each amount is formatted by TratarCampo
        /// with N2; any other page type puts textoAsterisco in every amount, while IssRetido is
        /// read on every page type.
        /// </summary>
        private void AdicionarDadosValores(XElement elValoresNfse, XElement elServico, XElement elValores, string idServico, string xmlns, TipoPagina tipoPagina, ref ContextoServico e)
        {
            DsDanfeNFSe.ValoresRow valoresRow = dsNFSeDanfe.Valores.NewValoresRow();
            valoresRow.IdNotaFiscal = e.IdNotaFiscal.ToString();
            valoresRow.IdServico = idServico;

            // The net value is parsed into a decimal here because it also decides the fallback to
            // ValorServicos near the end of the method.
            decimal valorLiquidoNfse;
            valorLiquidoNfse = 0;

            // Dots become commas before decimal.TryParse, which uses the current culture; under a
            // comma-decimal culture "1500.75" turns into "1500,75" and parses as 1500.75. A failed
            // parse leaves 0.
            if (elValores.Element(XName.Get("ValorLiquidoNfse", xmlns)) != null)
                decimal.TryParse(elValores.Element(XName.Get("ValorLiquidoNfse", xmlns))?.Value.Replace('.', ','), out valorLiquidoNfse);

            // A zero or unparsable net value in Valores falls back to ValorLiquidoNfse under
            // elValoresNfse; if that one fails too, TryParse writes 0 again.
            if (valorLiquidoNfse == 0)
            {
                decimal.TryParse(elValoresNfse.Element(XName.Get("ValorLiquidoNfse", xmlns))?.Value.Replace('.', ','), out valorLiquidoNfse);
            }

            // Every amount follows one pattern: the formatted XML value on a Normal page, the
            // masked placeholder otherwise.
            valoresRow.ValorCofins = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("ValorCofins", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            valoresRow.ValorCsll = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("ValorCsll", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            valoresRow.ValorDeducoes = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("ValorDeducoes", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;

            // IssRetido comes from Servico, not from Valores, and is kept even on masked pages.
            valoresRow.IssRetido = TratarCampo(elServico.Element(XName.Get("IssRetido", xmlns)), TipoCampo.NumeroInteiro);
            
            valoresRow.ValorInss = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("ValorInss", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            valoresRow.ValorIr = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("ValorIr", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            valoresRow.ValorIss = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("ValorIss", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            valoresRow.ValorIssRetido = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("ValorIssRetido", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            // The net value comes from the decimal parsed above, formatted with N2, and not from a
            // TratarCampo call.
            valoresRow.ValorLiquidoNfse = tipoPagina == TipoPagina.Normal ? valorLiquidoNfse.ToString("N2") : textoAsterisco;
            valoresRow.ValorPis = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("ValorPis", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            valoresRow.ValorServicos = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("ValorServicos", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            // Reads the value written on the line above and prefixes "R$ ", so the two lines must
            // stay in this order; on masked pages both give textoAsterisco.
            valoresRow.ValorServicos = tipoPagina == TipoPagina.Normal ? string.Format("R$ {0}", valoresRow.ValorServicos) : textoAsterisco;
            valoresRow.DescontoCondicionado = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("DescontoCondicionado", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            valoresRow.DescontoIncondicionado = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("DescontoIncondicionado", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            // BaseCalculo is the one amount in this method taken from elValoresNfse instead of
            // Valores.
            valoresRow.BaseCalculo = tipoPagina == TipoPagina.Normal ? TratarCampo(elValoresNfse.Element(XName.Get("BaseCalculo", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;

            var aliquota = elValores.Element(XName.Get("Aliquota", xmlns));
            string aliquotaValor = aliquota == null ? string.Empty : aliquota.Value;
            // The value is split on dots only to count them. With exactly one dot and more than
            // two decimals, it takes the branch below. Otherwise it goes through the N2 formatting.
            string[] split = aliquotaValor.Split(new char[] { '.' });

            if (tipoPagina == TipoPagina.Normal)
            {
                // Example: "0.0500" splits into "0" and "0500"; four decimals take this branch,
                // parse to 0.05 and print 5 with two decimals, turning a fraction into a
                // percentage. "5.00" has only two decimals and goes to the N2 path unchanged.
                if (split.Length == 2 && split[1].Length > 2)
                {
                    decimal tempAliq;
                    // When the rate cannot be parsed, the raw XML text is shown as it is.
                    if (!decimal.TryParse(aliquotaValor.Replace(".", ","), out tempAliq))
                        valoresRow.Aliquota = aliquotaValor;
                    else
                        valoresRow.Aliquota = string.Format("{0:f2}", tempAliq * 100);
                }              
                else
                    valoresRow.Aliquota = TratarCampo(elValores.Element(XName.Get("Aliquota", xmlns)), TipoCampo.NumeroValor, "N2");
            }
            else
                valoresRow.Aliquota = textoAsterisco;

            valoresRow.OutrasRetencoes = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("OutrasRetencoes", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;

            // When both net values were 0 or unparsable, the row shows ValorServicos instead,
            // which by now already carries the "R$ " prefix, or textoAsterisco on masked pages.
            if (valorLiquidoNfse == 0)
                valoresRow.ValorLiquidoNfse = valoresRow.ValorServicos;

            dsNFSeDanfe.Valores.AddValoresRow(valoresRow);
        }

        /// <summary>
        /// Builds all pages of one note. The page count comes from ObterTotalPaginasIxvinia when
        /// Ixvinia items exist, otherwise from ObterTotalPaginas on the Discriminacao text. Because
        /// e is passed by ref, the caller sees IdNotaFiscal at the last page's id on return.
        /// </summary>
        private void GerarPaginasNFSe(ref ContextoNFSe e)
        {
            // tipoPagina is a field read by the Gerar methods, so it is set here before any row of
            // this note is written.
            tipoPagina = TipoPagina.Normal;
            string valorServico = TratarCampo(e.elServico.Element(XName.Get("Discriminacao", e.xmlns)), TipoCampo.Texto);

            int totalPaginas = 0;

            if (e.elIxviniaItens != null)
                totalPaginas = ObterTotalPaginasIxvinia(e.elIxviniaItens, e.elIxviniaVencimentos, e.dadosAdicionais);
            else
                totalPaginas = ObterTotalPaginas(valorServico);

            // Example: with 3 pages, pages 1 and 2 are written as Ultima with masked values and
            // the loop switches page 3 back to Normal; with 0 or 1 page the single page stays
            // Normal.
            if (totalPaginas > 1)
                tipoPagina = TipoPagina.Ultima;

            // Page one keeps the id the caller passed; the ids of later pages are added inside the
            // loop.
            ListaIdNotaFiscal.Add((int)e.IdNotaFiscal);

            // Page one gets identification, provider, taker, service, value and cancellation rows,
            // in the same order as every later page.
            GerarDadosIdentificacao(1, ref e);
            GerarDadosPrestador(ref e);
            GerarDadosTomador(ref e);
            GerarDadosServico(ref e);
            GerarDadosValores(ref e);
            GerarDadosNFSeCancelada(e.IdNotaFiscal);

            // Items or description text are written once, under the first page's id, not repeated
            // per page; CorrigirItensNota receives the page count after all pages exist.
            if (e.elIxviniaItens != null)
            {
                // When no additional data came in, observations are built from the description and
                // due dates and written back into e; this happens after the page count was already
                // taken.
                if (String.IsNullOrEmpty(e.dadosAdicionais))
                    e.dadosAdicionais = ObterObservacoes(valorServico, e.elIxviniaVencimentos);

                GerarItensNota(e.elIxviniaItens, e.elIxviniaVencimentos, e.dadosAdicionais, e.IdNotaFiscal);
            }
            else
            {
                GerarDadosDescricaoServico(valorServico, e.IdNotaFiscal);
            }

            // Each further page takes the next id, for example a note starting at 10 with 3 pages
            // uses 10, 11 and 12, and gets its own copy of every header row under that id.
            for (int i = 2; i <= totalPaginas; i++)
            {
                ListaIdNotaFiscal.Add(++e.IdNotaFiscal);

                // Only the last page returns to Normal, so its values print unmasked.
                if (i == totalPaginas)
                    tipoPagina = TipoPagina.Normal;

                GerarDadosIdentificacao(i, ref e);
                GerarDadosPrestador(ref e);
                GerarDadosTomador(ref e);
                GerarDadosServico(ref e);
                GerarDadosValores(ref e);
                GerarDadosNFSeCancelada(e.IdNotaFiscal);
            }

            // Runs once, after all pages are written, with the final page count.
            CorrigirItensNota(totalPaginas);
        }

        /// <summary>
        /// Writes a NotaFiscal row with the page number and an IdentificacaoNF row for the current
        /// id; TotalPaginas is left empty here.
        /// </summary>
        private void GerarDadosIdentificacao(int pagina, ref ContextoNFSe e)
        {
            DsDanfeNFSe.NotaFiscalRow notaFiscalRow = dsNFSeDanfe.NotaFiscal.NewNotaFiscalRow();
            notaFiscalRow.IdNotaFiscal = e.IdNotaFiscal.ToString();
            notaFiscalRow.TotalPaginas = string.Empty;
            notaFiscalRow.Pagina = pagina.ToString();
            dsNFSeDanfe.NotaFiscal.AddNotaFiscalRow(notaFiscalRow);

            DsDanfeNFSe.IdentificacaoNFRow identificacaoNFRow = dsNFSeDanfe.IdentificacaoNF.NewIdentificacaoNFRow();
            identificacaoNFRow.IdNotaFiscal = e.IdNotaFiscal.ToString();

            // A missing Numero gives an empty string instead of a masked value.
            var elNumero = e.elInfNfse.Element(XName.Get("Numero", e.xmlns));

            if (elNumero == null)
                identificacaoNFRow.Numero = string.Empty;
            else
                identificacaoNFRow.Numero = Formatar(elNumero.Value, "#########");

            identificacaoNFRow.CodigoVerificacao = TratarCampo(e.elInfNfse.Element(XName.Get("CodigoVerificacao", e.xmlns)), TipoCampo.Texto);
            identificacaoNFRow.DataEmissao = TratarCampo(e.elInfNfse.Element(XName.Get("DataEmissao", e.xmlns)), TipoCampo.Data, "dd/MM/yyyy");
            // These three come from InfDeclaracaoPrestacaoServico, while number, verification code
            // and issue date come from InfNfse; IncentivadorCultural is filled from the
            // IncentivoFiscal element.
            identificacaoNFRow.RegimeEspecialTributacao = TratarCampo(e.elInfDecPrest.Element(XName.Get("RegimeEspecialTributacao", e.xmlns)), TipoCampo.NumeroInteiro);
            identificacaoNFRow.OptanteSimplesNacional = TratarCampo(e.elInfDecPrest.Element(XName.Get("OptanteSimplesNacional", e.xmlns)), TipoCampo.NumeroInteiro);
            identificacaoNFRow.IncentivadorCultural = TratarCampo(e.elInfDecPrest.Element(XName.Get("IncentivoFiscal", e.xmlns)), TipoCampo.NumeroInteiro);

            // Without IdentificacaoRps the RPS number, series and type are set to empty strings.
            if (e.elIdentRps != null)
            {
                identificacaoNFRow.NumeroRps = TratarCampo(e.elIdentRps.Element(XName.Get("Numero", e.xmlns)), TipoCampo.NumeroInteiro);
                identificacaoNFRow.Serie = TratarCampo(e.elIdentRps.Element(XName.Get("Serie", e.xmlns)), TipoCampo.Texto);
                identificacaoNFRow.Tipo = TratarCampo(e.elIdentRps.Element(XName.Get("Tipo", e.xmlns)), TipoCampo.NumeroInteiro);
            }
            else
            {
                identificacaoNFRow.NumeroRps = string.Empty;
                identificacaoNFRow.Serie = string.Empty;
                identificacaoNFRow.Tipo = string.Empty;
            }

            // The ExigibilidadeISS code is turned into the nature-of-operation text by
            // ObterNaturezaOperacaoAbrasf.
            string exigibilidadeIss = TratarCampo(e.elServico.Element(XName.Get("ExigibilidadeISS", e.xmlns)), TipoCampo.NumeroInteiro);
            identificacaoNFRow.NaturezaOperacao = ObterNaturezaOperacaoAbrasf(exigibilidadeIss);
            // Competencia is shown as month and year only.
            identificacaoNFRow.Competencia = TratarCampo(e.elInfDecPrest.Element(XName.Get("Competencia", e.xmlns)), TipoCampo.Data, "MM/yyyy");
            dsNFSeDanfe.IdentificacaoNF.AddIdentificacaoNFRow(identificacaoNFRow);
        }

        /// <summary>
        /// Writes one Prestador row. Logo, CNPJ and municipal registration come from UmEmitente,
        /// not from the XML; name, address and contact come from PrestadorServico under InfNfse. No
        /// row is written when InfNfse is missing.
        /// </summary>
        private void GerarDadosPrestador(ref ContextoNFSe e)
        {
            if (e.elInfNfse == null) return;
      
            XElement elPrestador = e.elInfNfse.Element(XName.Get("PrestadorServico", e.xmlns));

            var elEndereco = elPrestador?.Element(XName.Get("Endereco", e.xmlns));
            var elContato = elPrestador?.Element(XName.Get("Contato", e.xmlns));

            DsDanfeNFSe.PrestadorRow prestadorRow = dsNFSeDanfe.Prestador.NewPrestadorRow();
            prestadorRow.IdNotaFiscal = e.IdNotaFiscal.ToString();
            prestadorRow.Imagem = UmEmitente.Logotipo;
            prestadorRow.RazaoSocial = TratarCampo(elPrestador.Element(XName.Get("RazaoSocial", e.xmlns)), TipoCampo.Texto);
            prestadorRow.NomeFantasia = TratarCampo(elPrestador.Element(XName.Get("NomeFantasia", e.xmlns)), TipoCampo.Texto);
            prestadorRow.Cnpj = Formatar(UmEmitente.CNPJ, "##.###.###/####-##");
            prestadorRow.InscricaoMunicipal = UmEmitente.InscricaoMunicipal;
            // Street and number are joined with ", ".
            prestadorRow.Endereco = TratarCampo(elEndereco.Element(XName.Get("Endereco", e.xmlns)), TipoCampo.Texto) + ", " + TratarCampo(elEndereco.Element(XName.Get("Numero", e.xmlns)), TipoCampo.Texto);
            prestadorRow.Bairro = TratarCampo(elEndereco.Element(XName.Get("Bairro", e.xmlns)), TipoCampo.Texto);

            string codigoMunicipio = TratarCampo(elEndereco.Element(XName.Get("CodigoMunicipio", e.xmlns)), TipoCampo.NumeroInteiro);
            // A non-empty MunicipioPrestador replaces the XML code; the same setting also picks
            // the namespace in ObterElementoNfse.
            if (string.IsNullOrEmpty(MunicipioPrestador))
                prestadorRow.CodMunicipio = codigoMunicipio;
            else
                prestadorRow.CodMunicipio = MunicipioPrestador;

            prestadorRow.Uf = TratarCampo(elEndereco.Element(XName.Get("Uf", e.xmlns)), TipoCampo.Texto);

            // Dots and dashes are stripped before masking, so "12.345-678" and "12345678" reach
            // Formatar as the same digits.
            string cep = elEndereco.Element(XName.Get("Cep", e.xmlns)).Value;
            if (string.IsNullOrEmpty(cep))
                prestadorRow.Cep = string.Empty;
            else
                prestadorRow.Cep = Formatar(cep.Replace(".", "").Replace("-", ""), "##.###-###");

            // Contato is optional; without it Telefone and Email stay unset on the row.
            if (elContato != null)
            {
                // The telephone is set only when its element exists, after TratarCampo and
                // TratarTelefone.
                if (elContato.Element(XName.Get("Telefone", e.xmlns)) != null)
                {
                    string fone = TratarCampo(elContato.Element(XName.Get("Telefone", e.xmlns)), TipoCampo.Texto);
                    prestadorRow.Telefone = TratarTelefone(fone);
                }
                
                // Any exception while reading the email leaves an empty string instead.
                try {
                    prestadorRow.Email = TratarCampo(elContato.Element(XName.Get("Email", e.xmlns)), TipoCampo.Texto);
                }
                catch {
                    prestadorRow.Email = string.Empty;
                } 
            }

            dsNFSeDanfe.Prestador.AddPrestadorRow(prestadorRow);
        }

        /// <summary>
        /// Writes one Tomador row from Tomador under InfDeclaracaoPrestacaoServico; it returns
        /// without a row when InfNfse or Tomador is missing.
        /// </summary>
        private void GerarDadosTomador(ref ContextoNFSe e)
        {
            if (e.elInfNfse == null) return;
      
            XElement elTomador = e.elInfDecPrest?.Element(XName.Get("Tomador", e.xmlns));
            if (elTomador == null) return;

            var elIdTomador = elTomador?.Element(XName.Get("IdentificacaoTomador", e.xmlns));
            var elCpfCnpj = elIdTomador?.Element(XName.Get("CpfCnpj", e.xmlns));
            var elEndereco = elTomador?.Element(XName.Get("Endereco", e.xmlns));
            var elContato = elTomador?.Element(XName.Get("Contato", e.xmlns));

            DsDanfeNFSe.TomadorRow tomadorRow = dsNFSeDanfe.Tomador.NewTomadorRow();
            tomadorRow.IdNotaFiscal = e.IdNotaFiscal.ToString();
            tomadorRow.RazaoSocial = TratarCampo(elTomador.Element(XName.Get("RazaoSocial", e.xmlns)), TipoCampo.Texto);

            // A non-empty CodigoTomador is trimmed and appended to the name, for example "X" with
            // code " 42 " gives "X - (42)".
            if (!string.IsNullOrEmpty(CodigoTomador))
                tomadorRow.RazaoSocial = tomadorRow.RazaoSocial + " - (" + CodigoTomador.Trim() + ")";

            tomadorRow.InscricaoMunicipal = TratarCampo(elTomador.Element(XName.Get("InscricaoMunicipal", e.xmlns)), TipoCampo.Texto);

            // Cnpj is used when present; otherwise Cpf is read with the D11 format and CPF mask
            // instead of D14 and the CNPJ mask.
            if (elCpfCnpj.Element(XName.Get("Cnpj", e.xmlns)) == null)
            {
                var elCPF = elCpfCnpj.Element(XName.Get("Cpf", e.xmlns));
                tomadorRow.CNPJ_CPF = TratarCampo(elCPF, TipoCampo.NumeroInteiro, "D11", "###.###.###-##");
            }
            else
            {
                var elCNPJ = elCpfCnpj.Element(XName.Get("Cnpj", e.xmlns));
                tomadorRow.CNPJ_CPF = TratarCampo(elCNPJ, TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##");
            }

            tomadorRow.Endereco = TratarCampo(elEndereco.Element(XName.Get("Endereco", e.xmlns)), TipoCampo.Texto) + ", " + TratarCampo(elEndereco.Element(XName.Get("Numero", e.xmlns)), TipoCampo.Texto);
            tomadorRow.Complemento = TratarCampo(elEndereco.Element(XName.Get("Complemento", e.xmlns)), TipoCampo.Texto);
            tomadorRow.Bairro = TratarCampo(elEndereco.Element(XName.Get("Bairro", e.xmlns)), TipoCampo.Texto);

            // The CEP gets the same stripping and mask as the provider's.
            string cep = elEndereco.Element(XName.Get("Cep", e.xmlns)).Value;
            if (!string.IsNullOrEmpty(cep))
                tomadorRow.Cep = Formatar(cep.Replace(".", "").Replace("-", ""), "##.###-###");
            else
                tomadorRow.Cep = string.Empty;

            string codigoMunicipio = TratarCampo(elEndereco.Element(XName.Get("CodigoMunicipio", e.xmlns)), TipoCampo.NumeroInteiro);
            // A non-empty MunicipioTomador replaces the XML municipality code.
            if (string.IsNullOrEmpty(MunicipioTomador))
                tomadorRow.CodMunicipio = codigoMunicipio;
            else
                tomadorRow.CodMunicipio = MunicipioTomador;

            tomadorRow.Uf = TratarCampo(elEndereco.Element(XName.Get("Uf", e.xmlns)), TipoCampo.Texto);

            if (elContato != null)
            {
                if (elContato.Element(XName.Get("Telefone", e.xmlns)) != null)
                {
                    // Here the raw element Value goes to TratarTelefone without TratarCampo,
                    // unlike the provider's telephone.
                    string fone = elContato.Element(XName.Get("Telefone", e.xmlns)).Value;
                    tomadorRow.Telefone = TratarTelefone(fone);
                }

                tomadorRow.Email = TratarCampo(elContato.Element(XName.Get("Email", e.xmlns)), TipoCampo.Texto);
            }

            dsNFSeDanfe.Tomador.AddTomadorRow(tomadorRow);
        }

        /// <summary>
        /// Writes the Servico row for one page of GerarPaginasNFSe, keyed by the page's id;
        /// CodigoTributacaoMunicipio is always empty here, unlike in AdicionarDadosServico.
        /// </summary>
        private void GerarDadosServico(ref ContextoNFSe e)
        {
            DsDanfeNFSe.ServicoRow servicoRow = dsNFSeDanfe.Servico.NewServicoRow();

            servicoRow.IdNotaFiscal = e.IdNotaFiscal.ToString();
            servicoRow.IdServico = e.IdNotaFiscal.ToString();
            servicoRow.ItemListaServico = TratarCampo(e.elServico.Element(XName.Get("ItemListaServico", e.xmlns)), TipoCampo.Texto);
            servicoRow.DescricaoTributacao = DescricaoTributacao;
            servicoRow.CodigoTributacaoMunicipio = string.Empty;

            servicoRow.CodigoMunicipio = TratarCampo(e.elServico.Element(XName.Get("CodigoMunicipio", e.xmlns)), TipoCampo.NumeroInteiro);

            // LocalPrestacao, when set, replaces the code read from the XML on the line above.
            if (!string.IsNullOrEmpty(LocalPrestacao))
                servicoRow.CodigoMunicipio = LocalPrestacao;

            dsNFSeDanfe.Servico.AddServicoRow(servicoRow);
        }

        /// <summary>
        /// Writes the Valores row for one page. On Ultima pages every amount is textoAsterisco and
        /// IssRetido is not set; on Normal pages amounts are formatted with N2.
        /// </summary>
        private void GerarDadosValores(ref ContextoNFSe e)
        {
            DsDanfeNFSe.ValoresRow valoresRow = dsNFSeDanfe.Valores.NewValoresRow();

            valoresRow.IdNotaFiscal = e.IdNotaFiscal.ToString();
            valoresRow.IdServico = e.IdNotaFiscal.ToString();

            if (tipoPagina == TipoPagina.Ultima)
            {
                valoresRow.ValorPis = textoAsterisco;
                valoresRow.ValorCofins = textoAsterisco;
                valoresRow.ValorCsll = textoAsterisco;
                valoresRow.ValorInss = textoAsterisco;
                valoresRow.ValorDeducoes = textoAsterisco;
                valoresRow.ValorIr = textoAsterisco;
                valoresRow.ValorIssRetido = textoAsterisco;
                valoresRow.ValorLiquidoNfse = textoAsterisco;
                valoresRow.ValorIss = textoAsterisco;
                valoresRow.ValorPis = textoAsterisco;
                valoresRow.ValorServicos = textoAsterisco;
                valoresRow.DescontoCondicionado = textoAsterisco;
                valoresRow.DescontoIncondicionado = textoAsterisco;
                valoresRow.BaseCalculo = textoAsterisco;
                valoresRow.Aliquota = textoAsterisco;
                valoresRow.OutrasRetencoes = textoAsterisco;
            }
            else
            {
                // Most amounts come from e.elValores, the Valores element of the declaration.
                valoresRow.ValorServicos = TratarCampo(e.elValores.Element(XName.Get("ValorServicos", e.xmlns)), TipoCampo.NumeroValor, "N2");
                valoresRow.ValorDeducoes = TratarCampo(e.elValores.Element(XName.Get("ValorDeducoes", e.xmlns)), TipoCampo.NumeroValor, "N2");
                valoresRow.ValorPis = TratarCampo(e.elValores.Element(XName.Get("ValorPis", e.xmlns)), TipoCampo.NumeroValor, "N2");
                valoresRow.ValorCofins = TratarCampo(e.elValores.Element(XName.Get("ValorCofins", e.xmlns)), TipoCampo.NumeroValor, "N2");
                valoresRow.ValorInss = TratarCampo(e.elValores.Element(XName.Get("ValorInss", e.xmlns)), TipoCampo.NumeroValor, "N2");
                valoresRow.ValorIr = TratarCampo(e.elValores.Element(XName.Get("ValorIr", e.xmlns)), TipoCampo.NumeroValor, "N2");
                valoresRow.ValorCsll = TratarCampo(e.elValores.Element(XName.Get("ValorCsll", e.xmlns)), TipoCampo.NumeroValor, "N2");
                
                valoresRow.OutrasRetencoes = TratarCampo(e.elValores.Element(XName.Get("OutrasRetencoes", e.xmlns)), TipoCampo.NumeroValor, "N2");
                valoresRow.ValorIss = TratarCampo(e.elValores.Element(XName.Get("ValorIss", e.xmlns)), TipoCampo.NumeroValor, "N2");
                valoresRow.DescontoIncondicionado = TratarCampo(e.elValores.Element(XName.Get("DescontoIncondicionado", e.xmlns)), TipoCampo.NumeroValor, "N2");
                valoresRow.DescontoCondicionado = TratarCampo(e.elValores.Element(XName.Get("DescontoCondicionado", e.xmlns)), TipoCampo.NumeroValor, "N2");
                // Base, rate, ISS and net value come from ValoresNfse under InfNfse; the ValorIss
                // set from Valores a few lines up is overwritten by the next but one line.
                valoresRow.BaseCalculo = TratarCampo(e.elInfNfse.Element(XName.Get("ValoresNfse", e.xmlns)).Element(XName.Get("BaseCalculo", e.xmlns)), TipoCampo.NumeroValor, "N2");
                valoresRow.Aliquota = TratarCampo(e.elInfNfse.Element(XName.Get("ValoresNfse", e.xmlns)).Element(XName.Get("Aliquota", e.xmlns)), TipoCampo.NumeroValor, "N2");
                valoresRow.ValorIss = TratarCampo(e.elInfNfse.Element(XName.Get("ValoresNfse", e.xmlns)).Element(XName.Get("ValorIss", e.xmlns)), TipoCampo.NumeroValor, "N2");
                valoresRow.ValorLiquidoNfse = TratarCampo(e.elInfNfse.Element(XName.Get("ValoresNfse", e.xmlns)).Element(XName.Get("ValorLiquidoNfse", e.xmlns)), TipoCampo.NumeroValor, "N2");
                valoresRow.ValorIssRetido = TratarCampo(e.elValores.Element(XName.Get("ValorIssRetido", e.xmlns)), TipoCampo.NumeroValor, "N2");

                
                // Without a Servico element IssRetido defaults to "2".
                if (e.elServico != null)
                    valoresRow.IssRetido = TratarCampo(e.elServico.Element(XName.Get("IssRetido", e.xmlns)), TipoCampo.NumeroInteiro);
                else
                    valoresRow.IssRetido = "2"; //Não retido.                
            }

            dsNFSeDanfe.Valores.AddValoresRow(valoresRow);
        }

        /// <summary>
        /// Finds the Nfse element to print, accepting a root that holds CompNfse, a root that is
        /// CompNfse, or a root that is Nfse itself, and throws ApplicationException when none fits.
        /// </summary>
        private XElement ObterElementoNfse(XDocument xml, ref ContextoNFSeUnificado e)
        {
            string xmlns = string.Empty;

            // The municipality name is upper-cased before the comparison, so any casing of UBERABA
            // picks the namespace without ".xsd"; every other value picks the ".xsd" one.
            if (MunicipioPrestador.ToUpper().Equals("UBERABA"))
                xmlns = "http://www.abrasf.org.br/nfse";
            else
                xmlns = "http://www.abrasf.org.br/nfse.xsd";

            XElement rootRelatorio = xml.Root;
            // CompNfse is looked up first in the chosen namespace, then with no namespace.
            XElement elCompNfse = rootRelatorio.Element(XName.Get("CompNfse", xmlns));

            if (elCompNfse == null)
                elCompNfse = rootRelatorio.Element(XName.Get("CompNfse"));

            // When no child CompNfse exists, the root itself may be the CompNfse element.
            if (elCompNfse == null)
            {
                if (rootRelatorio.Name.LocalName == XName.Get("CompNfse", xmlns))
                    elCompNfse = rootRelatorio;
                else
                {
                    if (rootRelatorio.Name.LocalName.Equals("CompNfse"))
                        elCompNfse = rootRelatorio;
                }
            }

            XElement elNfse = null;
            // Inside CompNfse, Nfse is also looked up with the namespace first and then without
            // one.
            if (elCompNfse != null)
            {
                elNfse = elCompNfse.Element(XName.Get("Nfse", xmlns));

                if (elNfse == null)
                    elNfse = elCompNfse.Element(XName.Get("Nfse"));
            }
            else
            {
                if (rootRelatorio.Name.LocalName == XName.Get("CompNfse", xmlns))
                {                  
                    elNfse = rootRelatorio.Element(XName.Get("Nfse", xmlns));

                    if (elNfse == null)
                        elNfse = rootRelatorio.Element(XName.Get("Nfse"));
                }
                else
                {
                    // A root that is Nfse in the chosen namespace is used directly.
                    if (rootRelatorio.Name == XName.Get("Nfse", xmlns))
                        elNfse = rootRelatorio;
                }
            }

            // With no Nfse found, the caller gets an ApplicationException instead of a null
            // element.
            if (elNfse == null)
                throw new ApplicationException("XML não contém elementos para impressão!");

            return elNfse;
        }

        /// <summary>
        /// Builds every page of an invoice wrapped with the Ixvinia_ elements, which are read in
        /// the xmlnsHost namespace. Paging, id increments and masking follow GerarPaginasNFSe.
        /// </summary>
        private void GerarPaginasNFSeUnificado(ref ContextoNFSeUnificado e)
        {
            // The Ixvinia_ elements are direct children of rootUnificado; items, billing and
            // additional data are optional and stay null when absent.
            XElement elIdentificacao = e.rootUnificado.Element(XName.Get("Ixvinia_Identificacao", xmlnsHost));
            XElement elItens = e.rootUnificado.Element(XName.Get("Ixvinia_ItensServico", xmlnsHost));
            XElement elVencimento = e.rootUnificado.Element(XName.Get("Ixvinia_Cobranca", xmlnsHost));
            string dadosAdicionais = e.rootUnificado.Element(XName.Get("Ixvinia_DadosAdicionais", xmlnsHost))?.Value;
            tipoPagina = TipoPagina.Normal;


            // InfNfse is read from e.dsXml in the fixed ".xsd" namespace, whatever
            // MunicipioPrestador holds.
            string xmlns = "http://www.abrasf.org.br/nfse.xsd";
            var elInfNfseUnificado = e.dsXml.Element(XName.Get("InfNfse", xmlns));

            if (elInfNfseUnificado == null)
            {
                elInfNfseUnificado = e.dsXml.Element(XName.Get("InfNfse"));

                if (elInfNfseUnificado != null)
                    throw new ApplicationException("Xml não contém elementos de nota para Impressão!");
            }

            XElement elDeclaracao = elInfNfseUnificado.Element(XName.Get("DeclaracaoPrestacaoServico", xmlns));
            XElement elInfDecPrest = elDeclaracao.Element(XName.Get("InfDeclaracaoPrestacaoServico", xmlns));
            XElement elServico = elInfDecPrest.Element(XName.Get("Servico", xmlns));

            // Servico may be absent, which leaves the description empty.
            string valorServico = string.Empty;

            if (elServico != null)
                valorServico = TratarCampo(elServico.Element(XName.Get("Discriminacao", xmlns)), TipoCampo.Texto);


            // With no items and an empty description the count stays 0, the loop below never runs
            // and the single page stays Normal.
            int totalPaginas = 0;

            if (elItens != null)
                totalPaginas = ObterTotalPaginasIxvinia(elItens, elVencimento, dadosAdicionais) ;
            else
            {
                if (!String.IsNullOrEmpty(valorServico))
                    totalPaginas = ObterTotalPaginas(valorServico);
            }

            if (totalPaginas > 1)
                tipoPagina = TipoPagina.Ultima;

            // Paging works as in GerarPaginasNFSe, except that service and value rows come from
            // GerarDadosServicoUnificado, which receives tipoPagina as an argument.
            ListaIdNotaFiscal.Add((int)e.IdNotaFiscal);

            GerarDadosIdentificacaoUnificado(elInfNfseUnificado, 1, xmlns, ref e);
            GerarDadosPrestadorUnificado(elInfNfseUnificado, xmlns, ref e);
            GerarDadosTomadorUnificado(elInfNfseUnificado, xmlns, ref e);
            GerarDadosServicoUnificado(elInfNfseUnificado, xmlns, tipoPagina, ref e);
            GerarDadosNFSeCancelada(e.IdNotaFiscal);

            // Unlike GerarPaginasNFSe, an empty dadosAdicionais is passed on as read, not filled
            // from ObterObservacoes.
            if (elItens != null)
                GerarItensNota(elItens, elVencimento, dadosAdicionais, e.IdNotaFiscal);
            else
                GerarDadosDescricaoServico(valorServico, e.IdNotaFiscal);

            // Later pages take the following ids and repeat the header rows, with only the last
            // one switched to Normal.
            for (int i = 2; i <= totalPaginas; i++)
            {
                ListaIdNotaFiscal.Add(++e.IdNotaFiscal);

                if (i == totalPaginas)
                    tipoPagina = TipoPagina.Normal;

                GerarDadosIdentificacaoUnificado(elInfNfseUnificado, i, xmlns, ref e);
                GerarDadosPrestadorUnificado(elInfNfseUnificado, xmlns, ref e);
                GerarDadosTomadorUnificado(elInfNfseUnificado, xmlns, ref e);
                GerarDadosServicoUnificado(elInfNfseUnificado, xmlns, tipoPagina, ref e);
                GerarDadosNFSeCancelada(e.IdNotaFiscal);
            }

            // Runs once after all pages, with the final page count.
            CorrigirItensNota(totalPaginas);
        }

    }
}
