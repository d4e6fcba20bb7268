/*
 * Builds the rows of the typed report DataSet dsNFSeDanfe for a service invoice read from XML,
 * with one set of methods per input shape: DadosProcessamentoNFSeAbrasf (names in its own xmlns),
 * DadosProcessamentoNFSe (unqualified names) and DadosProcessamentoNFSeSergipe. PrepararNFSe and
 * PrepararNFSeSergipe drive the flow. Each works out a page count from the Ixvinia_ item elements
 * or from the Discriminacao text. For every page it adds a NotaFiscal/IdentificacaoNF header and
 * Prestador, Tomador, Servico and Valores rows, all keyed by the same IdNotaFiscal, and raises
 * that id through the ref argument for each extra page. The shared tipoPagina field is set before
 * those rows are written; while it is Ultima, every Valores amount is textoAsterisco, so only the
 * final page shows real values. Item or description lines are generated once, under the first
 * page's id, and CorrigirItensNota runs last with the page count.
 */
using BarcodeLib;
using DevExpress.XtraReports.UI;
using System;
using System.Data;
using System.Drawing.Printing;
using System.IO.Compression;
using System.Xml.Linq;
using ProcessadorRelatorioFP;
using MelleVik.Modelo.Entidades;
using Utils.ComponenteImagem;

namespace MelleVik.Danfe.Utils
{
    public partial class ProcessadorRelatorioNFSe : IDisposable
    {
        /// <summary>
        /// Adds one Tomador row from the customer element of DadosProcessamentoNFSeAbrasf,
        /// resolving every child name in dadosTomador.xmlns. The CodigoTomador, MunicipioTomador
        /// and LocalPrestacao members override or extend what the XML says.
        /// </summary>
        private void PrepararTomador(ref DadosProcessamentoNFSeAbrasf dadosTomador)
        {
            //Identificação do Tomador
            XElement ttIdentificacaoTomador = dadosTomador.elTomador.Element(XName.Get("IdentificacaoTomador", dadosTomador.xmlns));
            // IdentificacaoTomador, its CpfCnpj child and the Endereco element are dereferenced
            // below without null checks, so the XML must contain all three.
            XElement ttCpfCnpjTomador = ttIdentificacaoTomador.Element(XName.Get("CpfCnpj", dadosTomador.xmlns));

            //Endereço do Tomador
            XElement ttEnderecoTomador = dadosTomador.elTomador.Element(XName.Get("Endereco", dadosTomador.xmlns));

            // The new row stays detached until AddTomadorRow at the end of the method, so every
            // column is filled before the table sees it.
            DsDanfeNFSe.TomadorRow umTomadorRow = this.dsNFSeDanfe.Tomador.NewTomadorRow();
            umTomadorRow.IdNotaFiscal = dadosTomador.IdNotaFiscal.ToString();
            umTomadorRow.RazaoSocial = TratarCampo(dadosTomador.elTomador.Element(XName.Get("RazaoSocial", dadosTomador.xmlns)), TipoCampo.Texto);

            // A blank or null CodigoTomador leaves the name as read; otherwise the trimmed code is
            // appended, so "CLIENTE X" with " 0042 " becomes "CLIENTE X - (0042)".
            if (!String.IsNullOrEmpty(CodigoTomador))
                umTomadorRow.RazaoSocial = umTomadorRow.RazaoSocial + " - (" + CodigoTomador.Trim() + ")";

            // Cpf is tested first. Cnpj is read only when Cpf is absent, with a 14-digit pad
            // format and CNPJ mask instead of the 11-digit CPF ones.
            if (ttCpfCnpjTomador.Element(XName.Get("Cpf", dadosTomador.xmlns)) != null)
                umTomadorRow.CNPJ_CPF = TratarCampo(ttCpfCnpjTomador.Element(XName.Get("Cpf", dadosTomador.xmlns)), TipoCampo.NumeroInteiro, "D11", "###.###.###-##");
            else
                umTomadorRow.CNPJ_CPF = TratarCampo(ttCpfCnpjTomador.Element(XName.Get("Cnpj", dadosTomador.xmlns)), TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##");

            umTomadorRow.InscricaoMunicipal = TratarCampo(ttIdentificacaoTomador.Element(XName.Get("InscricaoMunicipal", dadosTomador.xmlns)), TipoCampo.Texto);
            // Street and number are joined as "street, number"; if both are empty the column still
            // holds ", ".
            umTomadorRow.Endereco = TratarCampo(ttEnderecoTomador.Element(XName.Get("Endereco", dadosTomador.xmlns)), TipoCampo.Texto) + ", " + TratarCampo(ttEnderecoTomador.Element(XName.Get("Numero", dadosTomador.xmlns)), TipoCampo.Texto);
            umTomadorRow.Complemento = TratarCampo(ttEnderecoTomador.Element(XName.Get("Complemento", dadosTomador.xmlns)), TipoCampo.Texto);
            umTomadorRow.Bairro = TratarCampo(ttEnderecoTomador.Element(XName.Get("Bairro", dadosTomador.xmlns)), TipoCampo.Texto);

            // A non-empty MunicipioTomador replaces the CodigoMunicipio from the XML.
            if (!String.IsNullOrEmpty(MunicipioTomador))
                umTomadorRow.CodMunicipio = MunicipioTomador;
            else
                umTomadorRow.CodMunicipio = TratarCampo(ttEnderecoTomador.Element(XName.Get("CodigoMunicipio", dadosTomador.xmlns)), TipoCampo.NumeroInteiro);

            umTomadorRow.Uf = TratarCampo(ttEnderecoTomador.Element(XName.Get("Uf", dadosTomador.xmlns)), TipoCampo.Texto);
            umTomadorRow.Cep = TratarCampo(ttEnderecoTomador.Element(XName.Get("Cep", dadosTomador.xmlns)), TipoCampo.NumeroInteiro, "D8", "##.###-###");

            this.dsNFSeDanfe.Tomador.AddTomadorRow(umTomadorRow);
        }

        /// <summary>
        /// Adds the Servico row and the matching Valores row for one page of an Abrasf-shaped note.
        /// Both rows use IdNotaFiscal as their id and as IdServico.
        /// </summary>
        private void PrepararServico(ref DadosProcessamentoNFSeAbrasf dadosServico)
        {
            //Informações de Serviços
            DsDanfeNFSe.ServicoRow dtRowServico = this.dsNFSeDanfe.Servico.NewServicoRow();
            dtRowServico.IdNotaFiscal = dadosServico.IdNotaFiscal.ToString();
            // IdServico repeats the page id, so there is exactly one Servico and one Valores row
            // per page id.
            dtRowServico.IdServico = dadosServico.IdNotaFiscal.ToString();
            dtRowServico.ItemListaServico = TratarCampo(dadosServico.elServicos.Element(XName.Get("ItemListaServico", dadosServico.xmlns)), TipoCampo.Texto);
            // The tax description comes from elInfNfse, while the other service fields come from
            // elServicos.
            dtRowServico.DescricaoTributacao = TratarCampo(dadosServico.elInfNfse.Element(XName.Get("DescricaoCodigoTributacaoMunicipio", dadosServico.xmlns)), TipoCampo.Texto);
            dtRowServico.CodigoTributacaoMunicipio = TratarCampo(dadosServico.elServicos.Element(XName.Get("CodigoTributacaoMunicipio", dadosServico.xmlns)), TipoCampo.NumeroInteiro);

            // A non-empty LocalPrestacao wins over MunicipioIncidencia from the XML.
            if (!String.IsNullOrEmpty(LocalPrestacao))
                dtRowServico.CodigoMunicipio = LocalPrestacao;
            else
                dtRowServico.CodigoMunicipio = TratarCampo(dadosServico.elServicos.Element(XName.Get("MunicipioIncidencia", dadosServico.xmlns)), TipoCampo.NumeroInteiro);

            this.dsNFSeDanfe.Servico.AddServicoRow(dtRowServico);

            //Informações de Valores
            DsDanfeNFSe.ValoresRow valorRow = this.dsNFSeDanfe.Valores.NewValoresRow();
            valorRow.IdNotaFiscal = dadosServico.IdNotaFiscal.ToString();
            valorRow.IdServico = dadosServico.IdNotaFiscal.ToString();

            // This reads the tipoPagina field, not a parameter, so the caller must set the field
            // before calling.
            if (tipoPagina == TipoPagina.Ultima)
            {
                valorRow.ValorPis = ProcessadorRelatorioNFSe.textoAsterisco;
                valorRow.ValorCofins = ProcessadorRelatorioNFSe.textoAsterisco;
                valorRow.ValorInss = ProcessadorRelatorioNFSe.textoAsterisco;
                valorRow.ValorDeducoes = ProcessadorRelatorioNFSe.textoAsterisco;
                valorRow.ValorIr = ProcessadorRelatorioNFSe.textoAsterisco;
                valorRow.ValorIssRetido = ProcessadorRelatorioNFSe.textoAsterisco;
                valorRow.ValorLiquidoNfse = ProcessadorRelatorioNFSe.textoAsterisco;
                valorRow.ValorIss = ProcessadorRelatorioNFSe.textoAsterisco;
                valorRow.ValorCsll = ProcessadorRelatorioNFSe.textoAsterisco;
                valorRow.ValorServicos = ProcessadorRelatorioNFSe.textoAsterisco;
                valorRow.DescontoCondicionado = ProcessadorRelatorioNFSe.textoAsterisco;
                valorRow.DescontoIncondicionado = ProcessadorRelatorioNFSe.textoAsterisco;
                valorRow.BaseCalculo = ProcessadorRelatorioNFSe.textoAsterisco;
                valorRow.Aliquota = ProcessadorRelatorioNFSe.textoAsterisco;
                valorRow.OutrasRetencoes = ProcessadorRelatorioNFSe.textoAsterisco;
            }
            else
            {
                // Most amounts come from elValores, but ValorLiquidoNfse, ValorIss and BaseCalculo
                // come from elValoresNfse. Each is passed to TratarCampo with the "N2" format.
                valorRow.ValorPis = TratarCampo(dadosServico.elValores.Element(XName.Get("ValorPis", dadosServico.xmlns)), TipoCampo.NumeroValor, "N2");
                valorRow.ValorCofins = TratarCampo(dadosServico.elValores.Element(XName.Get("ValorCofins", dadosServico.xmlns)), TipoCampo.NumeroValor, "N2");
                valorRow.ValorInss = TratarCampo(dadosServico.elValores.Element(XName.Get("ValorInss", dadosServico.xmlns)), TipoCampo.NumeroValor, "N2");
                valorRow.ValorDeducoes = TratarCampo(dadosServico.elValores.Element(XName.Get("ValorDeducoes", dadosServico.xmlns)), TipoCampo.NumeroValor, "N2");
                valorRow.ValorIr = TratarCampo(dadosServico.elValores.Element(XName.Get("ValorIr", dadosServico.xmlns)), TipoCampo.NumeroValor, "N2");
                valorRow.ValorIssRetido = TratarCampo(dadosServico.elValores.Element(XName.Get("ValorIssRetido", dadosServico.xmlns)), TipoCampo.NumeroValor, "N2");
                valorRow.ValorLiquidoNfse = TratarCampo(dadosServico.elValoresNfse.Element(XName.Get("ValorLiquidoNfse", dadosServico.xmlns)), TipoCampo.NumeroValor, "N2");
                valorRow.ValorIss = TratarCampo(dadosServico.elValoresNfse.Element(XName.Get("ValorIss", dadosServico.xmlns)), TipoCampo.NumeroValor, "N2");
                valorRow.ValorCsll = TratarCampo(dadosServico.elValores.Element(XName.Get("ValorCsll", dadosServico.xmlns)), TipoCampo.NumeroValor, "N2");
                valorRow.ValorServicos = TratarCampo(dadosServico.elValores.Element(XName.Get("ValorServicos", dadosServico.xmlns)), TipoCampo.NumeroValor, "N2");
                // The two discounts and OutrasRetencoes are not read from the XML; they are always
                // "0,00" on value pages.
                valorRow.DescontoCondicionado = "0,00";
                valorRow.DescontoIncondicionado = "0,00";
                valorRow.BaseCalculo = TratarCampo(dadosServico.elValoresNfse.Element(XName.Get("BaseCalculo", dadosServico.xmlns)), TipoCampo.NumeroValor, "N2");
                valorRow.Aliquota = TratarCampo(dadosServico.elValores.Element(XName.Get("AliqIss", dadosServico.xmlns)), TipoCampo.NumeroValor, "N2");
                valorRow.OutrasRetencoes = "0,00";
            }

            // IssRetido is set outside the branch, so it is filled in on masked pages too.
            valorRow.IssRetido = TratarCampo(dadosServico.elServicos.Element(XName.Get("IssRetido", dadosServico.xmlns)), TipoCampo.NumeroInteiro);

            this.dsNFSeDanfe.Valores.AddValoresRow(valorRow);
        }

        /// <summary>
        /// Turns one DadosProcessamentoNFSe into one or more report pages. The note's IdNotaFiscal
        /// is raised once per extra page through the ref argument, so the caller sees the id of the
        /// last page afterwards.
        /// </summary>
        private void PrepararNFSe(ref DadosProcessamentoNFSe dadosNFSe)
        {
            // Ixvinia_ elements are looked up in xmlnsHost. The layout elements below use
            // XName.Get without a namespace, which matches only unqualified elements.
            XElement ttIxviniaIdentificacao = dadosNFSe.rootUnificado.Element(XName.Get("Ixvinia_Identificacao", xmlnsHost));
            // Any of these three lookups may return null; only the item list decides which path is
            // taken below.
            XElement ttIxviniaItensServico = dadosNFSe.rootUnificado.Element(XName.Get("Ixvinia_ItensServico", xmlnsHost));
            XElement ttIxviniaCobranca = dadosNFSe.rootUnificado.Element(XName.Get("Ixvinia_Cobranca", xmlnsHost));
            // The null-conditional gives null when Ixvinia_DadosAdicionais is missing, which the
            // later IsNullOrEmpty check treats the same as empty text.
            string ttIxviniaInformacoesAdicionais = dadosNFSe.rootUnificado.Element(XName.Get("Ixvinia_DadosAdicionais", xmlnsHost))?.Value;

            // tipoPagina is a field shared with the Valores writers, so it is reset here so that
            // no value is carried over from an earlier note.
            tipoPagina = TipoPagina.Normal;

            string discriminacao = TratarCampo(dadosNFSe.elNFe.Element(XName.Get("Discriminacao")), TipoCampo.Texto);
            // This stays 0 when there are no Ixvinia items and the description is empty. One page
            // is still generated below, and the loop does not run.
            int umTotalPaginas = 0;

            // Ixvinia items, when present, decide the page count. The Discriminacao text is used
            // only when they are absent.
            if (ttIxviniaItensServico != null)
                umTotalPaginas = ObterTotalPaginasIxvinia(ttIxviniaItensServico, ttIxviniaCobranca, ttIxviniaInformacoesAdicionais);
            else
            {
                if (!String.IsNullOrEmpty(discriminacao))
                    umTotalPaginas = ObterTotalPaginas(discriminacao);
            }

            // With 3 pages, pages 1 and 2 are written as Ultima (values masked) and the loop
            // switches to Normal at i == 3, so only the third page shows amounts. With 0 or 1 page
            // it stays Normal.
            if (umTotalPaginas > 1)
                tipoPagina = TipoPagina.Ultima;

            // Page ids are recorded in the order they are created; the first page keeps the
            // incoming IdNotaFiscal.
            ListaIdNotaFiscal.Add(dadosNFSe.IdNotaFiscal);
            GerarPaginaNFSe(1, ref dadosNFSe);
            // ttIxviniaIdentificacao is passed on and dereferenced by the Prestador, Tomador and
            // Servico writers, so Ixvinia_Identificacao must be present.
            PrepararPrestador(ttIxviniaIdentificacao, ref dadosNFSe);
            PrepararTomador(ttIxviniaIdentificacao, ref dadosNFSe);
            // The current field value is passed as the argument, so this overload masks values
            // exactly when the field says so.
            PrepararServico(ttIxviniaIdentificacao, tipoPagina, ref dadosNFSe);
            GerarDadosNFSeCancelada(dadosNFSe.IdNotaFiscal);

            if (ttIxviniaItensServico != null)
            {
                // Observations are built from the description and billing data only when
                // Ixvinia_DadosAdicionais is missing or empty.
                if (String.IsNullOrEmpty(ttIxviniaInformacoesAdicionais))
                    ttIxviniaInformacoesAdicionais = ObterObservacoes(discriminacao, ttIxviniaCobranca);

                // Items and description lines are generated once, before the loop, keyed to the
                // first page's id.
                GerarItensNota(ttIxviniaItensServico, ttIxviniaCobranca, ttIxviniaInformacoesAdicionais, dadosNFSe.IdNotaFiscal);
            }
            else
                GerarDadosDescricaoServico(discriminacao, dadosNFSe.IdNotaFiscal);

            // Gera NFSe da próxima página se existir
            for (int i = 2; i <= umTotalPaginas; i++)
            {
                // The pre-increment writes the new id back into dadosNFSe, so the page writers
                // below, and the caller, see N+1, N+2 and so on.
                ListaIdNotaFiscal.Add(++dadosNFSe.IdNotaFiscal);

                // Masking stops on the final page, which then carries the real amounts.
                if (i == umTotalPaginas)
                    tipoPagina = TipoPagina.Normal;

                GerarPaginaNFSe(i, ref dadosNFSe);
                PrepararPrestador(ttIxviniaIdentificacao, ref dadosNFSe);
                PrepararTomador(ttIxviniaIdentificacao, ref dadosNFSe);
                PrepararServico(ttIxviniaIdentificacao, tipoPagina, ref dadosNFSe);
                GerarDadosNFSeCancelada(dadosNFSe.IdNotaFiscal);
            }

            //Agrupando as decrições pelo ID
            CorrigirItensNota(umTotalPaginas);
        }

        /// <summary>
        /// Adds the NotaFiscal page row and the IdentificacaoNF header row for one page, both keyed
        /// by the current IdNotaFiscal.
        /// </summary>
        private void GerarPaginaNFSe(int pagina, ref DadosProcessamentoNFSe dadosNFSe)
        {
            //Informações de página
            DsDanfeNFSe.NotaFiscalRow notaRow = this.dsNFSeDanfe.NotaFiscal.NewNotaFiscalRow();
            notaRow.IdNotaFiscal = dadosNFSe.IdNotaFiscal.ToString();
            // TotalPaginas is left empty here; only the page number is written.
            notaRow.TotalPaginas = string.Empty;
            notaRow.Pagina = pagina.ToString();

            this.dsNFSeDanfe.NotaFiscal.AddNotaFiscalRow(notaRow);

            //Informações do cabeçalho
            DsDanfeNFSe.IdentificacaoNFRow identificacaoNFrow = this.dsNFSeDanfe.IdentificacaoNF.NewIdentificacaoNFRow();
            identificacaoNFrow.IdNotaFiscal = dadosNFSe.IdNotaFiscal.ToString();

            // ChaveNFe and ChaveRPS are dereferenced without null checks, so both must exist under
            // elNFe.
            XElement ttChaveNFe = dadosNFSe.elNFe.Element(XName.Get("ChaveNFe"));
            XElement ttChaveRPS = dadosNFSe.elNFe.Element(XName.Get("ChaveRPS"));

            string numeroNFSe = TratarCampo(ttChaveNFe.Element(XName.Get("NumeroNFe")), TipoCampo.NumeroInteiro);
            int numeroTemp;
            // A value that is not a valid int (non-numeric, or above int.MaxValue) leaves
            // numeroTemp at 0.
            int.TryParse(numeroNFSe, out numeroTemp);
            // The "#" placeholders drop leading zeros and render 0 as an empty string. "00123"
            // prints as "123", and a failed parse prints nothing.
            identificacaoNFrow.Numero = numeroTemp.ToString("###########");

            identificacaoNFrow.CodigoVerificacao = TratarCampo(ttChaveNFe.Element(XName.Get("CodigoVerificacao")), TipoCampo.Texto);

            // The formatted date is parsed back with the current culture, so its day/month order
            // must match that culture for DataTemp to be correct.
            string dataEmissao = TratarCampo(dadosNFSe.elNFe.Element(XName.Get("DataEmissaoNFe")), TipoCampo.Data, "dd/MM/yyyy");
            DateTime DataTemp;
            DateTime.TryParse(dataEmissao, out DataTemp);
            // The displayed date is taken from a second TratarCampo call with the same arguments,
            // not from DataTemp.
            identificacaoNFrow.DataEmissao = TratarCampo(dadosNFSe.elNFe.Element(XName.Get("DataEmissaoNFe")), TipoCampo.Data, "dd/MM/yyyy");
            identificacaoNFrow.RegimeEspecialTributacao = string.Empty;

            identificacaoNFrow.OptanteSimplesNacional = TratarCampo(dadosNFSe.elNFe.Element(XName.Get("OpcaoSimples")), TipoCampo.NumeroInteiro);
            // IncentivadorCultural is fixed to "1", and the other empty columns have no source in
            // this layout.
            identificacaoNFrow.IncentivadorCultural = "1";

            identificacaoNFrow.Serie = TratarCampo(ttChaveRPS.Element(XName.Get("SerieRPS")), TipoCampo.Texto);
            identificacaoNFrow.Tipo = string.Empty;
            identificacaoNFrow.NumeroRps = TratarCampo(ttChaveRPS.Element(XName.Get("NumeroRPS")), TipoCampo.NumeroInteiro);
            identificacaoNFrow.NaturezaOperacao = string.Empty;

            // Month and year come from DataTemp. Month 3 gives "03/" plus the four-digit year, and
            // a failed parse leaves DateTime.MinValue, giving "01/0001".
            identificacaoNFrow.Competencia = DataTemp.Month.ToString("00") + "/" + DataTemp.Year.ToString("0000");

            this.dsNFSeDanfe.IdentificacaoNF.AddIdentificacaoNFRow(identificacaoNFrow);
        }

        /// <summary>
        /// Adds the Prestador row for one page, mixing emitter data held by the class (logo, CNPJ,
        /// municipal registration) with address fields from EnderecoPrestador and the municipality
        /// from the Ixvinia identification.
        /// </summary>
        private void PrepararPrestador(XElement elIxviniaIdentificacao, ref DadosProcessamentoNFSe dadosNFSE)
        {
            //Identificação do Prestador
            DsDanfeNFSe.PrestadorRow prestadorRow = this.dsNFSeDanfe.Prestador.NewPrestadorRow();

            //Endereço do Prestador
            XElement ttEnderecoPrestador = dadosNFSE.elNFe.Element(XName.Get("EnderecoPrestador"));

            prestadorRow.IdNotaFiscal = dadosNFSE.IdNotaFiscal.ToString();
            // The logo, CNPJ and municipal registration come from UmEmitente, not from the XML, so
            // every page and note processed by this instance shows the same emitter.
            prestadorRow.Imagem = this.UmEmitente.Logotipo;
            prestadorRow.RazaoSocial = TratarCampo(dadosNFSE.elNFe.Element(XName.Get("RazaoSocialPrestador")), TipoCampo.Texto);

            // The CNPJ text is converted to a number and re-masked with escaped literals; the 0
            // placeholders restore leading zeros, so "01234567000189" becomes
            // "01.234.567/0001-89". Convert.ToInt64 throws if the text is not numeric.
            prestadorRow.Cnpj = Convert.ToInt64(this.UmEmitente.CNPJ).ToString(@"00\.000\.000\/0000\-00");
            prestadorRow.InscricaoMunicipal = this.UmEmitente.InscricaoMunicipal;

            string tipoLogradouro = TratarCampo(ttEnderecoPrestador.Element(XName.Get("TipoLogradouro")), TipoCampo.Texto);
            string logradouro = TratarCampo(ttEnderecoPrestador.Element(XName.Get("Logradouro")), TipoCampo.Texto);
            string numeroEndereco = TratarCampo(ttEnderecoPrestador.Element(XName.Get("NumeroEndereco")), TipoCampo.Texto);
            // Pieces are joined as "type street, number", for example "RUA" "DAS FLORES" "100"
            // gives "RUA DAS FLORES, 100".
            prestadorRow.Endereco = tipoLogradouro + " " + logradouro + ", " + numeroEndereco;

            prestadorRow.Bairro = TratarCampo(ttEnderecoPrestador.Element(XName.Get("Bairro")), TipoCampo.Texto);
            prestadorRow.Cep = TratarCampo(ttEnderecoPrestador.Element(XName.Get("CEP")), TipoCampo.NumeroInteiro, "D8", "##.###-###");
            // The municipality comes from Ixvinia_MunicipioPrestador in xmlnsHost, not from the
            // address element.
            prestadorRow.CodMunicipio = TratarCampo(elIxviniaIdentificacao.Element(XName.Get("Ixvinia_MunicipioPrestador", xmlnsHost)), TipoCampo.Texto);
            prestadorRow.Uf = TratarCampo(ttEnderecoPrestador.Element(XName.Get("UF")), TipoCampo.Texto);

            // No phone source exists in this layout, so it is always empty.
            prestadorRow.Telefone = string.Empty;
            prestadorRow.Email = TratarCampo(dadosNFSE.elNFe.Element(XName.Get("EmailPrestador")), TipoCampo.Texto);

            this.dsNFSeDanfe.Prestador.AddPrestadorRow(prestadorRow);
        }

        /// <summary>
        /// Responsável por criar DataSet Tomador com os valores disponibilizados na NFSe
        /// </summary>
        private void PrepararTomador(XElement elIxviniaIdentificacao, ref DadosProcessamentoNFSe dadosNFSE)
        {
            //Identificação do Tomador
            DsDanfeNFSe.TomadorRow tomadorRow = this.dsNFSeDanfe.Tomador.NewTomadorRow();

            //Endereço do Tomador
            XElement ttEnderecoTomador = dadosNFSE.elNFe.Element(XName.Get("EnderecoTomador"));
            // EnderecoTomador and CPFCNPJTomador are used without null checks and must be present.
            XElement ttCPFCNPJTomador = dadosNFSE.elNFe.Element(XName.Get("CPFCNPJTomador"));

            tomadorRow.IdNotaFiscal = dadosNFSE.IdNotaFiscal.ToString();
            tomadorRow.RazaoSocial = TratarCampo(dadosNFSE.elNFe.Element(XName.Get("RazaoSocialTomador")), TipoCampo.Texto);
            tomadorRow.InscricaoMunicipal = TratarCampo(dadosNFSE.elNFe.Element(XName.Get("InscricaoMunicipalTomador")), TipoCampo.Texto);

            string tipoLogradouro = TratarCampo(ttEnderecoTomador.Element(XName.Get("TipoLogradouro")), TipoCampo.Texto);
            string logradouro = TratarCampo(ttEnderecoTomador.Element(XName.Get("Logradouro")), TipoCampo.Texto);
            string numeroEndereco = TratarCampo(ttEnderecoTomador.Element(XName.Get("NumeroEndereco")), TipoCampo.Texto);
            tomadorRow.Endereco = tipoLogradouro + " " + logradouro + ", " + numeroEndereco;

            tomadorRow.Complemento = TratarCampo(ttEnderecoTomador.Element(XName.Get("Complemento")), TipoCampo.Texto);
            tomadorRow.Bairro = TratarCampo(ttEnderecoTomador.Element(XName.Get("Bairro")), TipoCampo.Texto);
            tomadorRow.Cep = TratarCampo(ttEnderecoTomador.Element(XName.Get("CEP")), TipoCampo.NumeroInteiro, "D8", "##.###-###");
            // As with the provider, the municipality code comes from the Ixvinia identification
            // element.
            tomadorRow.CodMunicipio = TratarCampo(elIxviniaIdentificacao.Element(XName.Get("Ixvinia_MunicipioTomador", xmlnsHost)), TipoCampo.Texto);
            tomadorRow.Uf = TratarCampo(ttEnderecoTomador.Element(XName.Get("UF")), TipoCampo.Texto);

            // Unlike the Abrasf overload, CodigoTomador is appended untrimmed, and only after the
            // other fields are set.
            if (!String.IsNullOrEmpty(CodigoTomador))
                tomadorRow.RazaoSocial = tomadorRow.RazaoSocial + " - (" + CodigoTomador + ")";

            // CPF takes priority; CNPJ is read only when no CPF element exists.
            if (ttCPFCNPJTomador.Element(XName.Get("CPF")) != null)
                tomadorRow.CNPJ_CPF = TratarCampo(ttCPFCNPJTomador.Element(XName.Get("CPF")), TipoCampo.NumeroInteiro, "D11", "###.###.###-##");
            else
                tomadorRow.CNPJ_CPF = TratarCampo(ttCPFCNPJTomador.Element(XName.Get("CNPJ")), TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##");

            tomadorRow.Telefone = string.Empty;
            tomadorRow.Email = TratarCampo(dadosNFSE.elNFe.Element(XName.Get("EmailTomador")), TipoCampo.Texto);

            this.dsNFSeDanfe.Tomador.AddTomadorRow(tomadorRow);
        }

        /// <summary>
        /// Responsável por criar DataSet Serviço com os valores disponibilizados na NFSe
        /// </summary>
        private void PrepararServico(XElement elIxviniaIdentificacao, TipoPagina tipoPagina, ref DadosProcessamentoNFSe dadosNFSE)
        {
            // Adds the Servico and Valores rows for one page. Here the masking decision comes from
            // the tipoPagina parameter, which shadows the field.
            DsDanfeNFSe.ServicoRow dtRowServico = this.dsNFSeDanfe.Servico.NewServicoRow();
            dtRowServico.IdNotaFiscal = dadosNFSE.IdNotaFiscal.ToString();
            dtRowServico.IdServico = dadosNFSE.IdNotaFiscal.ToString();
            // CodigoServico is read as an integer field into ItemListaServico.
            dtRowServico.ItemListaServico = TratarCampo(dadosNFSE.elNFe.Element(XName.Get("CodigoServico")), TipoCampo.NumeroInteiro);
            // The tax description comes from a class member, so it is the same for every page and
            // note.
            dtRowServico.DescricaoTributacao = this.DescricaoTributacao;
            dtRowServico.CodCnae = string.Empty;
            dtRowServico.CodigoTributacaoMunicipio = string.Empty;
            dtRowServico.CodigoMunicipio = TratarCampo(elIxviniaIdentificacao.Element(XName.Get("Ixvinia_LocalPrestacao", xmlnsHost)), TipoCampo.Texto);
            this.dsNFSeDanfe.Servico.AddServicoRow(dtRowServico);

            //Informações de Valores
            DsDanfeNFSe.ValoresRow valorRow = this.dsNFSeDanfe.Valores.NewValoresRow();
            valorRow.IdNotaFiscal = dadosNFSE.IdNotaFiscal.ToString();
            valorRow.IdServico = dadosNFSE.IdNotaFiscal.ToString();

            // Ultima pages get textoAsterisco in every amount column.
            if (tipoPagina == TipoPagina.Ultima)
            {
                valorRow.ValorPis = ProcessadorRelatorioNFSe.textoAsterisco;
                valorRow.ValorCofins = ProcessadorRelatorioNFSe.textoAsterisco;
                valorRow.ValorCsll = ProcessadorRelatorioNFSe.textoAsterisco;
                valorRow.ValorInss = ProcessadorRelatorioNFSe.textoAsterisco;
                valorRow.ValorDeducoes = ProcessadorRelatorioNFSe.textoAsterisco;
                valorRow.ValorIr = ProcessadorRelatorioNFSe.textoAsterisco;
                valorRow.ValorIssRetido = ProcessadorRelatorioNFSe.textoAsterisco;
                valorRow.ValorLiquidoNfse = ProcessadorRelatorioNFSe.textoAsterisco;
                valorRow.ValorIss = ProcessadorRelatorioNFSe.textoAsterisco;
                valorRow.ValorPis = ProcessadorRelatorioNFSe.textoAsterisco;
                valorRow.ValorServicos = ProcessadorRelatorioNFSe.textoAsterisco;
                valorRow.DescontoCondicionado = ProcessadorRelatorioNFSe.textoAsterisco;
                valorRow.DescontoIncondicionado = ProcessadorRelatorioNFSe.textoAsterisco;
                valorRow.BaseCalculo = ProcessadorRelatorioNFSe.textoAsterisco;
                valorRow.Aliquota = ProcessadorRelatorioNFSe.textoAsterisco;
                valorRow.OutrasRetencoes = ProcessadorRelatorioNFSe.textoAsterisco;
            }
            else
            {
                //Valor IR são tratados em Decimal para não dar erro de conversão de formatação
                string aliquotaServicos = TratarCampo(dadosNFSE.elNFe.Element(XName.Get("AliquotaServicos")), TipoCampo.NumeroValor);
                // The amounts are kept as text first, so they can be parsed as decimals below.
                string valorServicos = TratarCampo(dadosNFSE.elNFe.Element(XName.Get("ValorServicos")), TipoCampo.NumeroValor);
                string valorISS = TratarCampo(dadosNFSE.elNFe.Element(XName.Get("ValorISS")), TipoCampo.NumeroValor);

                decimal umaAliquotaServicosTemp;
                // Replacing '.' with ',' makes "1500.50" read as 1500.50 only where the current
                // culture uses ',' as the decimal separator; a failed parse leaves 0.
                decimal.TryParse(aliquotaServicos.Replace('.', ','), out umaAliquotaServicosTemp);

                decimal umValorServicosTemp;
                decimal.TryParse(valorServicos.Replace('.', ','), out umValorServicosTemp);

                decimal umValorIssTemp;
                decimal.TryParse(valorISS.Replace('.', ','), out umValorIssTemp);

                // This layout supplies no federal withholdings, so those columns are fixed at
                // "0,00".
                valorRow.ValorPis = "0,00";
                valorRow.ValorCofins = "0,00";
                valorRow.ValorInss = "0,00";
                valorRow.ValorCsll = "0,00";
                valorRow.ValorDeducoes = "0,00";
                valorRow.ValorIr = "0,00";
                valorRow.ValorIssRetido = "0,00";
                // The net value is the service value itself, formatted "N2" with the current
                // culture, for example "1.500,50" under pt-BR.
                valorRow.ValorLiquidoNfse = umValorServicosTemp.ToString("N2");
                valorRow.ValorIss = umValorIssTemp.ToString("N2");
                valorRow.ValorPis = "0,00";
                // ValorServicos and BaseCalculo reuse the already formatted net value string.
                valorRow.ValorServicos = valorRow.ValorLiquidoNfse;
                valorRow.DescontoCondicionado = "0,00";
                valorRow.DescontoIncondicionado = "0,00";
                valorRow.BaseCalculo = valorRow.ValorLiquidoNfse;
                // The rate is a fraction in the XML, so it is multiplied by 100: 0.05 becomes
                // "5,00".
                valorRow.Aliquota = (umaAliquotaServicosTemp * 100).ToString("N2");
                valorRow.OutrasRetencoes = "0,00";
            }

            // ISSRetido is read from dadosNFSE.root rather than elNFe. Only the text "true", in
            // any letter case, gives "1"; anything else, including an empty field, gives "2".
            if (TratarCampo(dadosNFSE.root.Element(XName.Get("ISSRetido")), TipoCampo.Texto).ToUpper().Equals("TRUE"))
                valorRow.IssRetido = "1";
            else
                valorRow.IssRetido = "2";

            this.dsNFSeDanfe.Valores.AddValoresRow(valorRow);
        }

        /// <summary>
        /// Same page flow as PrepararNFSe for the Sergipe shape, with the id field idNotaFiscal
        /// raised through the ref argument for each extra page.
        /// </summary>
        private void PrepararNFSeSergipe(ref DadosProcessamentoNFSeSergipe dadosNFSe)
        {
            XElement ttIxviniaIdentificacao = dadosNFSe.rootUnificado.Element(XName.Get("Ixvinia_Identificacao", xmlnsHost));
            XElement ttIxviniaItensServico = dadosNFSe.rootUnificado.Element(XName.Get("Ixvinia_ItensServico", xmlnsHost));
            XElement ttIxviniaCobranca = dadosNFSe.rootUnificado.Element(XName.Get("Ixvinia_Cobranca", xmlnsHost));
            string ttIxviniaInformacoesAdicionais = dadosNFSe.rootUnificado.Element(XName.Get("Ixvinia_DadosAdicionais", xmlnsHost))?.Value;

            tipoPagina = TipoPagina.Normal;

            int umTotalPaginas = 0;
            // Discriminacao is read from elServico in dadosNFSe.xmlns, unlike the unqualified
            // lookup in PrepararNFSe.
            string discriminacao = TratarCampo(dadosNFSe.elServico.Element(XName.Get("Discriminacao", dadosNFSe.xmlns)), TipoCampo.Texto);

            if (ttIxviniaItensServico != null)
                umTotalPaginas = ObterTotalPaginasIxvinia(ttIxviniaItensServico, ttIxviniaCobranca, ttIxviniaInformacoesAdicionais);
            else
            {
                if (!String.IsNullOrEmpty(discriminacao))
                {
                    // The Sergipe page counter takes the processing data by ref, so it may read
                    // from or change dadosNFSe.
                    umTotalPaginas = ObterTotalPaginasSergipe(discriminacao, ref dadosNFSe);
                }
            }

            if (umTotalPaginas > 1)
                tipoPagina = TipoPagina.Ultima;

            ListaIdNotaFiscal.Add(dadosNFSe.idNotaFiscal);
            GerarPaginaNFSeSergipe(1, ref dadosNFSe);
            PrepararPrestadorSergipe(ttIxviniaIdentificacao, ref dadosNFSe);
            PrepararTomadorSergipe(ttIxviniaIdentificacao, ref dadosNFSe);
            PrepararServicoSergipe(ttIxviniaIdentificacao, tipoPagina, ref dadosNFSe);
            GerarDadosNFSeCancelada(dadosNFSe.idNotaFiscal);

            if (ttIxviniaItensServico != null)
            {
                // There is no ObterObservacoes fallback here, so a missing Ixvinia_DadosAdicionais
                // reaches GerarItensNota as null.
                GerarItensNota(ttIxviniaItensServico, ttIxviniaCobranca, ttIxviniaInformacoesAdicionais, dadosNFSe.idNotaFiscal);
            }
            else
                GerarDadosDescricaoServicoSergipe(discriminacao, ref dadosNFSe);

            // Gera NFSe da próxima página se existir
            for (int i = 2; i <= umTotalPaginas; i++)
            {
                // Each extra page gets the next id, written back into dadosNFSe.idNotaFiscal.
                ListaIdNotaFiscal.Add(++dadosNFSe.idNotaFiscal);

                if (i == umTotalPaginas)
                    tipoPagina = TipoPagina.Normal;

                GerarPaginaNFSeSergipe(i, ref dadosNFSe);
                PrepararPrestadorSergipe(ttIxviniaIdentificacao, ref dadosNFSe);
                PrepararTomadorSergipe(ttIxviniaIdentificacao, ref dadosNFSe);
                PrepararServicoSergipe(ttIxviniaIdentificacao, tipoPagina, ref dadosNFSe);
                GerarDadosNFSeCancelada(dadosNFSe.idNotaFiscal);
            }

            //Agrupando as decrições pelo ID
            CorrigirItensNota(umTotalPaginas);
        }

        /// <summary>
        /// Writes the NotaFiscal and IdentificacaoNF rows for one Sergipe page, reading header
        /// fields from elInfNfse and elInfDec in dadosNFSe.xmlns.
        /// </summary>
        private void GerarPaginaNFSeSergipe(int pagina, ref DadosProcessamentoNFSeSergipe dadosNFSe)
        {
            //Informações de página
            DsDanfeNFSe.NotaFiscalRow notaRow = this.dsNFSeDanfe.NotaFiscal.NewNotaFiscalRow();
            notaRow.IdNotaFiscal = dadosNFSe.idNotaFiscal.ToString();
            notaRow.TotalPaginas = string.Empty;
            notaRow.Pagina = pagina.ToString();

            this.dsNFSeDanfe.NotaFiscal.AddNotaFiscalRow(notaRow);

            //Informações do cabeçalho
            DsDanfeNFSe.IdentificacaoNFRow identificacaoNFrow = this.dsNFSeDanfe.IdentificacaoNF.NewIdentificacaoNFRow();
            identificacaoNFrow.IdNotaFiscal = dadosNFSe.idNotaFiscal.ToString();

            string numeroNFSe = TratarCampo(dadosNFSe.elInfNfse.Element(XName.Get("Numero", dadosNFSe.xmlns)), TipoCampo.NumeroInteiro);
            int numeroTemp;
            int.TryParse(numeroNFSe, out numeroTemp);
            // As in GerarPaginaNFSe, "#" placeholders print all digits but render a failed parse
            // (0) as an empty string.
            identificacaoNFrow.Numero = numeroTemp.ToString("#########");

            identificacaoNFrow.CodigoVerificacao = TratarCampo(dadosNFSe.elInfNfse.Element(XName.Get("CodigoVerificacao", dadosNFSe.xmlns)), TipoCampo.Texto);
            identificacaoNFrow.DataEmissao = TratarCampo(dadosNFSe.elInfNfse.Element(XName.Get("DataEmissao", dadosNFSe.xmlns)), TipoCampo.Data, "dd/MM/yyyy");
            identificacaoNFrow.RegimeEspecialTributacao = string.Empty;

            // Simples Nacional and incentive flags come from elInfDec as integers, instead of the
            // fixed "1" used for the other layout.
            identificacaoNFrow.OptanteSimplesNacional = TratarCampo(dadosNFSe.elInfDec.Element(XName.Get("OptanteSimplesNacional", dadosNFSe.xmlns)), TipoCampo.NumeroInteiro);
            identificacaoNFrow.IncentivadorCultural = TratarCampo(dadosNFSe.elInfDec.Element(XName.Get("IncentivoFiscal", dadosNFSe.xmlns)), TipoCampo.NumeroInteiro);

            // elIdRps is optional; without it, series, type and RPS number are empty strings.
            if (dadosNFSe.elIdRps != null)
            {
                identificacaoNFrow.Serie = TratarCampo(dadosNFSe.elIdRps.Element(XName.Get("Serie", dadosNFSe.xmlns)), TipoCampo.Texto);
                identificacaoNFrow.Tipo = TratarCampo(dadosNFSe.elIdRps.Element(XName.Get("Tipo", dadosNFSe.xmlns)), TipoCampo.NumeroInteiro);
                identificacaoNFrow.NumeroRps = TratarCampo(dadosNFSe.elIdRps.Element(XName.Get("Numero", dadosNFSe.xmlns)), TipoCampo.NumeroInteiro);
            }
            else
            {
                identificacaoNFrow.Serie = string.Empty;
                identificacaoNFrow.Tipo = string.Empty;
                identificacaoNFrow.NumeroRps = string.Empty;
            }

            // The competence date is round-tripped through text and a culture-dependent parse. An
            // unparsable value gives "01/0001".
            string competencia = TratarCampo(dadosNFSe.elInfDec.Element(XName.Get("Competencia", dadosNFSe.xmlns)), TipoCampo.Data, "dd/MM/yyyy");
            DateTime DataTemp;
            DateTime.TryParse(competencia, out DataTemp);
            identificacaoNFrow.Competencia = DataTemp.Month.ToString("00") + "/" + DataTemp.Year.ToString("0000");

            this.dsNFSeDanfe.IdentificacaoNF.AddIdentificacaoNFRow(identificacaoNFrow);
        }

        /// <summary>
        /// Adds the Prestador row for a Sergipe page: emitter logo, CNPJ and registration come from
        /// UmEmitente, the rest from elPrestador in dadosNFSE.xmlns.
        /// </summary>
        private void PrepararPrestadorSergipe(XElement elIxviniaIdentificacao, ref DadosProcessamentoNFSeSergipe dadosNFSE)
        {
            //Identificação do Prestador
            DsDanfeNFSe.PrestadorRow prestadorRow = this.dsNFSeDanfe.Prestador.NewPrestadorRow();

            //Endereço do Prestador
            XElement ttEnderecoPrestador = dadosNFSE.elPrestador.Element(XName.Get("Endereco", dadosNFSE.xmlns));
            // Contato may be absent; it is checked before use, unlike Endereco.
            XElement ttContatoPrestador = dadosNFSE.elPrestador.Element(XName.Get("Contato", dadosNFSE.xmlns));

            prestadorRow.IdNotaFiscal = dadosNFSE.idNotaFiscal.ToString();
            prestadorRow.Imagem = this.UmEmitente.Logotipo;
            prestadorRow.RazaoSocial = TratarCampo(dadosNFSE.elPrestador.Element(XName.Get("RazaoSocial", dadosNFSE.xmlns)), TipoCampo.Texto);

            prestadorRow.Cnpj = Convert.ToInt64(this.UmEmitente.CNPJ).ToString(@"00\.000\.000\/0000\-00");
            prestadorRow.InscricaoMunicipal = this.UmEmitente.InscricaoMunicipal;
            // Street and number go to separate columns here instead of being joined into Endereco.
            prestadorRow.Endereco = TratarCampo(ttEnderecoPrestador.Element(XName.Get("Endereco", dadosNFSE.xmlns)), TipoCampo.Texto);
            prestadorRow.Numero = TratarCampo(ttEnderecoPrestador.Element(XName.Get("Numero", dadosNFSE.xmlns)), TipoCampo.Texto);
            prestadorRow.Complemento = TratarCampo(ttEnderecoPrestador.Element(XName.Get("Complemento", dadosNFSE.xmlns)), TipoCampo.Texto);
            prestadorRow.Bairro = TratarCampo(ttEnderecoPrestador.Element(XName.Get("Bairro", dadosNFSE.xmlns)), TipoCampo.Texto);
            prestadorRow.Cep = TratarCampo(ttEnderecoPrestador.Element(XName.Get("Cep", dadosNFSE.xmlns)), TipoCampo.NumeroInteiro, "D8", "##.###-###");
            // The municipality again comes from the Ixvinia identification in xmlnsHost.
            prestadorRow.CodMunicipio = TratarCampo(elIxviniaIdentificacao.Element(XName.Get("Ixvinia_MunicipioPrestador", xmlnsHost)), TipoCampo.Texto);

            prestadorRow.Uf = TratarCampo(ttEnderecoPrestador.Element(XName.Get("Uf", dadosNFSE.xmlns)), TipoCampo.Texto);

            // Without Contato, Telefone and Email are left unassigned on the row.
            if (ttContatoPrestador != null)
            {
                prestadorRow.Telefone = TratarCampo(ttContatoPrestador.Element(XName.Get("Telefone", dadosNFSE.xmlns)), TipoCampo.Texto);
                prestadorRow.Email = TratarCampo(ttContatoPrestador.Element(XName.Get("Email", dadosNFSE.xmlns)), TipoCampo.Texto);
            }

            this.dsNFSeDanfe.Prestador.AddPrestadorRow(prestadorRow);
        }
    }
}
