/*
 * Turns parsed NFS-e XML into rows of the report data set dsNFSeDanfe: a Valores row for the
 * ABRASF layout, and for the national layout the NotaFiscal, IdentificacaoNF, Prestador, Tomador,
 * Servico and Valores rows. GerarPaginasNacional drives the national path. It joins the service
 * description, works out a page count and sets the shared tipoPagina field, then calls the row
 * builders once for the first page and again for each extra page under a new IdNotaFiscal. Both
 * value builders read tipoPagina, and while it is Ultima they write textoAsterisco instead of
 * amounts. UmEmitente.ConfigDanfse.TipoLayoutNFSe switches the Dalterel formatting in several
 * builders.
 */
using System;
using System.Linq;
using System.Xml.Linq;

using BarcodeLib;

using CrystalDecisions.CrystalReports.Engine;

using DevExpress.XtraPrinting;

using MelleVik.Danfe.Utils.Nfse200;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.Dto;
using MelleVik.Modelo.Enums;
using MelleVik.Modelo.Tools;

namespace MelleVik.Danfe.Utils
{
    public partial class ProcessadorRelatorioNFSe : IDisposable
    {
        /// <summary>
        /// Adds one Valores row for an ABRASF note. Amounts come mostly from e.elValores, while
        /// base, net value and the fallback ISS and rate come from elInfNfse/ValoresNfse. The e
        /// argument is only read here.
        /// </summary>
        void PreencherValoresAbrasf(ref DadosNfseAbrasf e)
        {
            var resumo = this.dsNFSeDanfe.Valores.NewValoresRow();
            resumo.IdNotaFiscal = e.IdNotaFiscal.ToString();
            resumo.IdServico = e.IdNotaFiscal.ToString();
            // When elServico is missing, IssRetido defaults to "2". That default skips the
            // retained-ISS adjustment further down, which runs only for "1".
            if (e.elServico != null)
                resumo.IssRetido = TratarCampo(e.elServico.Element(XName.Get("IssRetido", e.xmlns)), TipoCampo.NumeroInteiro);
            else
                resumo.IssRetido = "2";

            // ValoresNfse must exist under elInfNfse, because its children are read without a null
            // check. A missing ValorIss or Aliquota child just yields null.
            var elValorISS = e.elInfNfse.Element(XName.Get("ValoresNfse", e.xmlns)).Element(XName.Get("ValorIss", e.xmlns));
            var elValorAliquota = e.elInfNfse.Element(XName.Get("ValoresNfse", e.xmlns)).Element(XName.Get("Aliquota", e.xmlns));

            // Buscar valores IxviNia a partir do campo ValorIss
            var elValorIssIxvinia = e.elValores.Element(XName.Get("ValorIss", e.xmlns));
            // These elValores elements take priority for the rate and the retained ISS. The
            // ValoresNfse ones above are fallbacks or overrides, as chosen below.
            var elAliquotaISSIxvinia = e.elValores.Element(XName.Get("Aliquota", e.xmlns));
            var elIssRetidoIxvinia = e.elValores.Element(XName.Get("ValorIssRetido", e.xmlns));

            decimal valorIssRetidoIxvinia;
            // Dots become commas before parsing with the current culture, so "12.50" is read as
            // 12,50 on a comma-decimal culture. A missing element (null) or unparsable text leaves
            // valorIssRetidoIxvinia at 0.
            decimal.TryParse(elIssRetidoIxvinia?.Value.Replace('.', ','), out valorIssRetidoIxvinia);

            // A page marked Ultima shows textoAsterisco in each amount field set here instead of
            // values, so amounts print only on pages in the Normal state.
            if (tipoPagina == TipoPagina.Ultima)
            {
                resumo.ValorPis = textoAsterisco;
                resumo.ValorCofins = textoAsterisco;
                resumo.ValorCsll = textoAsterisco;
                resumo.ValorInss = textoAsterisco;
                resumo.ValorDeducoes = textoAsterisco;
                resumo.ValorIr = textoAsterisco;
                resumo.ValorIssRetido = textoAsterisco;
                resumo.ValorLiquidoNfse = textoAsterisco;
                resumo.ValorIss = textoAsterisco;
                resumo.ValorPis = textoAsterisco;
                resumo.ValorServicos = textoAsterisco;
                resumo.DescontoCondicionado = textoAsterisco;
                resumo.DescontoIncondicionado = textoAsterisco;
                resumo.BaseCalculo = textoAsterisco;
                resumo.Aliquota = textoAsterisco;
                resumo.OutrasRetencoes = textoAsterisco;
            }
            else
            {
                // Each amount goes through TratarCampo as NumeroValor with the "N2" format, so all
                // printed values share the two-decimal layout.
                resumo.ValorServicos = TratarCampo(e.elValores.Element(XName.Get("ValorServicos", e.xmlns)), TipoCampo.NumeroValor, "N2");
                resumo.ValorDeducoes = TratarCampo(e.elValores.Element(XName.Get("ValorDeducoes", e.xmlns)), TipoCampo.NumeroValor, "N2");
                resumo.ValorPis = TratarCampo(e.elValores.Element(XName.Get("ValorPis", e.xmlns)), TipoCampo.NumeroValor, "N2");
                resumo.ValorCofins = TratarCampo(e.elValores.Element(XName.Get("ValorCofins", e.xmlns)), TipoCampo.NumeroValor, "N2");
                resumo.ValorInss = TratarCampo(e.elValores.Element(XName.Get("ValorInss", e.xmlns)), TipoCampo.NumeroValor, "N2");
                resumo.ValorIr = TratarCampo(e.elValores.Element(XName.Get("ValorIr", e.xmlns)), TipoCampo.NumeroValor, "N2");
                resumo.ValorCsll = TratarCampo(e.elValores.Element(XName.Get("ValorCsll", e.xmlns)), TipoCampo.NumeroValor, "N2");
                resumo.OutrasRetencoes = TratarCampo(e.elValores.Element(XName.Get("OutrasRetencoes", e.xmlns)), TipoCampo.NumeroValor, "N2");
                resumo.DescontoIncondicionado = TratarCampo(e.elValores.Element(XName.Get("DescontoIncondicionado", e.xmlns)), TipoCampo.NumeroValor, "N2");
                resumo.DescontoCondicionado = TratarCampo(e.elValores.Element(XName.Get("DescontoCondicionado", e.xmlns)), TipoCampo.NumeroValor, "N2");
                // BaseCalculo is read from ValoresNfse, not from elValores like the other amounts
                // above.
                resumo.BaseCalculo = TratarCampo(e.elInfNfse.Element(XName.Get("ValoresNfse", e.xmlns)).Element(XName.Get("BaseCalculo", e.xmlns)), TipoCampo.NumeroValor, "N2");

                // Always filled from the parsed number. A missing or bad ValorIssRetido prints as
                // zero in N2 format and may be replaced below.
                resumo.ValorIssRetido = valorIssRetidoIxvinia.ToString("N2");
                // The rate from elValores wins. The ValoresNfse rate is used only when elValores
                // has no Aliquota.
                if (elAliquotaISSIxvinia != null)
                    resumo.Aliquota = TratarCampo(elAliquotaISSIxvinia, TipoCampo.NumeroValor, "N2");
                else
                    resumo.Aliquota = TratarCampo(elValorAliquota, TipoCampo.NumeroValor, "N2");

                // Here the priority is reversed compared with the rate: ValoresNfse/ValorIss wins,
                // and elValores/ValorIss is the fallback.
                if (elValorISS != null)
                    resumo.ValorIss = TratarCampo(elValorISS, TipoCampo.NumeroValor, "N2");
                else
                    resumo.ValorIss = TratarCampo(e.elValores.Element(XName.Get("ValorIss", e.xmlns)), TipoCampo.NumeroValor, "N2");


                // Coloca o valor do ISSRetido IxviNia onde já não existe informação no campo valorIssRetido
                if (resumo.IssRetido.Equals("1"))
                {
                    // Example: IssRetido "1", no ValorIssRetido (parsed as 0) and an elValores
                    // ValorIss of 30.00 give ValorIssRetido "30,00". A non-zero parsed retained
                    // value is kept as is.
                    if (valorIssRetidoIxvinia == decimal.Zero && elValorIssIxvinia != null)
                        resumo.ValorIssRetido = TratarCampo(elValorIssIxvinia, TipoCampo.NumeroValor, "N2");

                    if (elValorISS != null)
                        resumo.ValorIss = TratarCampo(elValorISS, TipoCampo.NumeroValor, "N2");
                }

                // Net value comes from ValoresNfse, and that element is again assumed present.
                resumo.ValorLiquidoNfse = TratarCampo(e.elInfNfse.Element(XName.Get("ValoresNfse", e.xmlns)).Element(XName.Get("ValorLiquidoNfse", e.xmlns)), TipoCampo.NumeroValor, "N2");
            }

            // The row is added on both the asterisk and the value branch, so every call adds
            // exactly one Valores row.
            this.dsNFSeDanfe.Valores.AddValoresRow(resumo);
        }

        /// <summary>
        /// Builds the data set rows for a national-layout note, one set per page, with consecutive
        /// ids after the first page. The Dalterel layout gets a single set whatever countPaginas is.
        /// </summary>
        void GerarPaginasNacional(ref DadosNfseNacional e)
        {
            // Resetting tipoPagina here keeps an Ultima state left from an earlier note from
            // hiding this note's values.
            String observacoes = null;
            this.tipoPagina = TipoPagina.Normal;

            // The additional data sits in the host namespace (xmlnsHost) under rootUnificado, not
            // in the note's own namespace.
            var elDadosAdicionais = e.rootUnificado.Element(XName.Get("Ixvinia_DadosAdicionais", xmlnsHost));
            if (elDadosAdicionais != null)
                observacoes = elDadosAdicionais.Value;

            // desc becomes xDescServ, then xInfComp, then xOutInf, joined with "\n", with empty
            // parts skipped. A missing elInfoCompl counts as empty.
            var desc = TratarCampo(e.elCServ.Element(XName.Get("xDescServ", e.xmlns)), TipoCampo.Texto);
            var infoCompl = e.elInfoCompl == null ? string.Empty : TratarCampo(e.elInfoCompl.Element(XName.Get("xInfComp", e.xmlns)), TipoCampo.Texto);
            var outrasInformacoes = TratarCampo(e.elInfNfse.Element(XName.Get("xOutInf", e.xmlns)), TipoCampo.Texto);
            if (!String.IsNullOrEmpty(infoCompl))
                desc = desc + "\n" + infoCompl;
            if (!String.IsNullOrEmpty(outrasInformacoes))
                desc = desc + "\n" + outrasInformacoes;

            // At least one page is produced even when the description is empty.
            var countPaginas = 1;

            // Boleto Dalterel não imprime Obs adicional na Nota
            if (UmEmitente.ConfigDanfse.TipoLayoutNFSe == TipoLayoutDanfse.Dalterel)
                observacoes = string.Empty;

            //Verificar tamanho do serviço para saber se precisa mais páginas
            if (e.elIxviniaItens != null)
            {
                // With Ixvinia items, the observations are merged with the ObterObservacoes result
                // using " - ". When there are no prior observations, the ObterObservacoes result
                // alone is used.
                if (string.IsNullOrEmpty(observacoes))
                    observacoes = ObterObservacoes(desc, e.elIxviniaVencimentos);
                else
                    observacoes = observacoes + " - " + ObterObservacoes(desc, e.elIxviniaVencimentos);

                // On this branch the page count comes only from ObterTotalPaginasIxvinia, so
                // desc's own length does not count.
                countPaginas = ObterTotalPaginasIxvinia(e.elIxviniaItens, e.elIxviniaVencimentos, observacoes);
            }
            else
            {
                // Without Ixvinia items the observations go into desc, so they count toward the
                // pages.
                if (!string.IsNullOrEmpty(observacoes))
                    desc = desc + "\n" + observacoes;

                // The item count of desc, which now includes the observations, drives the page
                // count below.
                int qtdItens = ObterQtdItensNota(desc);

                // The loop is a ceiling division by totalItensPorPagina. For example, 25 items at
                // 10 per page give 25→15 (2 pages), then 15→5 (3 pages), so 3 pages. Zero to 10
                // items stay at 1 page.
                while (qtdItens > totalItensPorPagina)
                {
                    countPaginas++;
                    qtdItens = qtdItens - totalItensPorPagina;
                }
            }

            // Layout Dalterel imprime em páginas diferentes a nota e as suas cópias
            if (UmEmitente.ConfigDanfse.TipoLayoutNFSe != TipoLayoutDanfse.Dalterel)
            {
                // With more than one page, the pages before the last are built in the Ultima
                // state, so their amounts print as asterisks.
                if (countPaginas > 1)
                    this.tipoPagina = TipoPagina.Ultima;
            }

            // Each generated page id is recorded in ListaIdNotaFiscal, starting with the original
            // IdNotaFiscal.
            ListaIdNotaFiscal.Add(e.IdNotaFiscal);

            // The page argument is 1 here and on every extra page. TotalPaginas is left empty by
            // GerarIdentificacaoNacional.
            GerarIdentificacaoNacional(1, ref e);

            ObterDadosPrestador(ref e);

            // ObterDadosTomador also returns early on a null elTomador, so this check only skips
            // the call.
            if (e.elTomador != null)
                ObterDadosTomador(ref e);

            ObterDadosServico(ref e);

            ObterValoresNota(ref e);

            // The cancellation data and the description rows are generated for the first id only;
            // extra pages add cancellation data but no description rows.
            GerarDadosNFSeCancelada(e.IdNotaFiscal);

            GerarDadosDescricaoServico(desc, e.IdNotaFiscal);

            ObterDadosIdentificacaoNota(ref e);

            // Layout Dalterel imprime em páginas diferentes a nota e as suas cópias
            if (UmEmitente.ConfigDanfse.TipoLayoutNFSe != TipoLayoutDanfse.Dalterel)
            {
                // Because e is passed by ref, each extra page moves the caller's IdNotaFiscal
                // forward. For example, an id of 40 with 3 pages yields rows for 40, 41 and 42,
                // and the caller sees 42 afterwards.
                for (int i = 2; i <= countPaginas; i++)
                {
                    e.IdNotaFiscal++;
                    ListaIdNotaFiscal.Add(e.IdNotaFiscal);

                    // Switching to Normal before building the last page's rows makes it the one
                    // page that shows the real amounts.
                    if (i == countPaginas)
                        this.tipoPagina = TipoPagina.Normal;

                    GerarIdentificacaoNacional(1, ref e);

                    ObterDadosPrestador(ref e);

                    if (e.elTomador != null)
                        ObterDadosTomador(ref e);

                    ObterDadosServico(ref e);

                    ObterValoresNota(ref e);

                    ObterDadosIdentificacaoNota(ref e);

                    GerarDadosNFSeCancelada(e.IdNotaFiscal);
                }

                // Runs once after all pages exist, with the total page count. It is skipped on
                // Dalterel, where only one page is built.
                CorrigirItensNota(countPaginas);
            }
        }

        /// <summary>
        /// Adds the NotaFiscal row and the IdentificacaoNF row for the current IdNotaFiscal.
        /// Number, DPS data, tax regime and competence are read from infNFSe, infDPS and regTrib.
        /// </summary>
        void GerarIdentificacaoNacional(int pagina, ref DadosNfseNacional e)
        {
            var resumo = dsNFSeDanfe.NotaFiscal.NewNotaFiscalRow();
            resumo.IdNotaFiscal = e.IdNotaFiscal.ToString();
            resumo.TotalPaginas = string.Empty;
            resumo.Pagina = pagina.ToString();
            this.dsNFSeDanfe.NotaFiscal.AddNotaFiscalRow(resumo);

            var identificacao = this.dsNFSeDanfe.IdentificacaoNF.NewIdentificacaoNFRow();

            // The Id attribute is read without a namespace, and its absence leaves
            // CodigoVerificacao null.
            var codigoVerificacao = e.elInfNfse.Attribute(XName.Get("Id"))?.Value;

            identificacao.IdNotaFiscal = e.IdNotaFiscal.ToString();
            var elnNFSe = GetElement("nNFSe", e.elInfNfse, e.xmlns);
            if (elnNFSe == null)
                identificacao.Numero = string.Empty;
            else
                identificacao.Numero = Formatar(elnNFSe.Value, "#########");

            // Substring(3) drops the first three characters of Id, so "XYZ0001" becomes "0001". A
            // present Id shorter than three characters would make Substring throw.
            identificacao.CodigoVerificacao = codigoVerificacao != null ? codigoVerificacao.Substring(3) : null;
            // Date fields go through TratarCampo as TipoCampo.Data with an explicit format string,
            // and the counters as NumeroInteiro.
            identificacao.DataEmissao = TratarCampo(e.elInfDps.Element(XName.Get("dhEmi", e.xmlns)), TipoCampo.Data, "dd/MM/yyyy");
            identificacao.RegimeEspecialTributacao = TratarCampo(e.elregTrib.Element(XName.Get("regEspTrib", e.xmlns)), TipoCampo.NumeroInteiro);
            identificacao.OptanteSimplesNacional = TratarCampo(e.elregTrib.Element(XName.Get("opSimpNac", e.xmlns)), TipoCampo.NumeroInteiro);
            identificacao.Serie = TratarCampo(e.elInfDps.Element(XName.Get("serie", e.xmlns)), TipoCampo.NumeroInteiro);
            identificacao.NumeroRps = TratarCampo(e.elInfDps.Element(XName.Get("nDPS", e.xmlns)), TipoCampo.NumeroInteiro);
            // The RPS series just mirrors serie, and Tipo and NaturezaOperacao have no source in
            // this layout.
            identificacao.SerieRPS = identificacao.Serie;
            identificacao.Tipo = string.Empty;
            identificacao.NaturezaOperacao = string.Empty;

            // dCompet is formatted and then parsed back with the current culture. When the element
            // is missing or the parse fails, dtComp stays default(DateTime) and Competencia prints
            // as "01/0001".
            var dCompet = TratarCampo(e.elInfDps.Element(XName.Get("dCompet", e.xmlns)), TipoCampo.Data, "dd/MM/yyyy");
            DateTime dtComp;
            DateTime.TryParse(dCompet, out dtComp);
            identificacao.Competencia = dtComp.ToString("MM/yyyy");

            // Only Dalterel fills OutrasInformacoes. Literal backslash-n sequences (two
            // characters, not newlines) are removed before trimming.
            if (UmEmitente.ConfigDanfse.TipoLayoutNFSe == TipoLayoutDanfse.Dalterel)
                identificacao.OutrasInformacoes = TratarCampo(e.rootUnificado.Element(XName.Get("Ixvinia_DadosAdicionais", xmlnsHost)), TipoCampo.Texto).Replace("\\n", "").Trim();

            this.dsNFSeDanfe.IdentificacaoNF.AddIdentificacaoNFRow(identificacao);
        }

        /// <summary>
        /// Fills the Prestador row from emit and enderNac, or from the Ixvinia fields when
        /// enderNac is missing.
        /// </summary>
        void ObterDadosPrestador(ref DadosNfseNacional e)
        {
            // Read from the Ixvinia identification block in the host namespace. It is null when
            // the element is absent, and it is copied to CodMunicipio below.
            var codMunicipio = GetElement("Ixvinia_MunicipioPrestador", e.elIxviniaIdentificacao, xmlnsHost)?.Value;

            var prestador = this.dsNFSeDanfe.Prestador.NewPrestadorRow();
            prestador.IdNotaFiscal = e.IdNotaFiscal.ToString();
            // Logo and CNPJ come from the emitter configuration (UmEmitente), not from the XML.
            prestador.Imagem = UmEmitente.Logotipo;
            prestador.Cnpj = MelleVik.Modelo.Tools.Utils.FormatarCNPJ(UmEmitente.CNPJ);

            // The municipal registration uses the configured value first, then IM from prest, then
            // IM from emit. It stays unset if none applies.
            if (!string.IsNullOrEmpty(UmEmitente.InscricaoMunicipal))
                prestador.InscricaoMunicipal = UmEmitente.InscricaoMunicipal;
            else
            {
                if (e.elPrest != null)
                    prestador.InscricaoMunicipal = TratarCampo(e.elPrest.Element(XName.Get("IM", e.xmlns)), TipoCampo.Texto);
                else if (e.elEmit != null)
                    prestador.InscricaoMunicipal = TratarCampo(e.elEmit.Element(XName.Get("IM", e.xmlns)), TipoCampo.Texto);
            }

            // The Prestador row is added only inside this block, so a note without emit gets no
            // Prestador row for this id.
            if (e.elEmit != null)
            {
                // emit
                var elEnderNac = GetElement("enderNac", e.elEmit, e.xmlns);
                prestador.RazaoSocial = TratarCampo(e.elEmit.Element(XName.Get("xNome", e.xmlns)), TipoCampo.Texto);
                prestador.NomeFantasia = TratarCampo(e.elEmit.Element(XName.Get("xFant", e.xmlns)), TipoCampo.Texto);
                prestador.CodMunicipio = codMunicipio;

                if (elEnderNac != null)
                {
                    prestador.Endereco = TratarCampo(elEnderNac.Element(XName.Get("xLgr", e.xmlns)), TipoCampo.Texto);

                    // Dalterel joins the number to the street text, so "Rua A" and "12" print as
                    // "Rua A, 12"; other layouts keep the number in Numero.
                    if (UmEmitente.ConfigDanfse.TipoLayoutNFSe != TipoLayoutDanfse.Dalterel)
                        prestador.Numero = TratarCampo(elEnderNac.Element(XName.Get("nro", e.xmlns)), TipoCampo.Texto);
                    else
                        prestador.Endereco = prestador.Endereco + ", " + TratarCampo(elEnderNac.Element(XName.Get("nro", e.xmlns)), TipoCampo.Texto);

                    // Complement, district, state, CEP, phone and e-mail all come from emit and
                    // enderNac. The CEP is read as an integer and passed the "D8" and "##.###-###"
                    // formats.
                    prestador.Complemento = TratarCampo(elEnderNac.Element(XName.Get("xCompl", e.xmlns)), TipoCampo.Texto);
                    prestador.Bairro = TratarCampo(elEnderNac.Element(XName.Get("xBairro", e.xmlns)), TipoCampo.Texto);
                    prestador.Uf = TratarCampo(elEnderNac.Element(XName.Get("UF", e.xmlns)), TipoCampo.Texto);
                    prestador.Cep = TratarCampo(elEnderNac.Element(XName.Get("CEP", e.xmlns)), TipoCampo.NumeroInteiro, "D8", "##.###-###");
                    prestador.Telefone = TratarTelefone(TratarCampo(e.elEmit.Element(XName.Get("fone", e.xmlns)), TipoCampo.Texto));
                    prestador.Email = TratarCampo(e.elEmit.Element(XName.Get("email", e.xmlns)), TipoCampo.Texto);
                }
                else
                {
                    // Without enderNac, the address comes from the Ixvinia issuer data in the host
                    // namespace, with the same Dalterel rule for the number.
                    prestador.Endereco = TratarCampo(e.elDadosPrestador.Element(XName.Get("Ixvinia_Endereco", xmlnsHost)), TipoCampo.Texto);

                    if (UmEmitente.ConfigDanfse.TipoLayoutNFSe == TipoLayoutDanfse.Dalterel)
                        prestador.Endereco = prestador.Endereco + ", " + TratarCampo(e.elDadosPrestador.Element(XName.Get("Ixvinia_Numero", xmlnsHost)), TipoCampo.Texto);
                    else
                        prestador.Numero = TratarCampo(e.elDadosPrestador.Element(XName.Get("Ixvinia_Numero", xmlnsHost)), TipoCampo.Texto);

                    prestador.Complemento = TratarCampo(e.elDadosPrestador.Element(XName.Get("Ixvinia_Complemento", xmlnsHost)), TipoCampo.Texto);
                    prestador.Bairro = TratarCampo(e.elDadosPrestador.Element(XName.Get("Ixvinia_Bairro", xmlnsHost)), TipoCampo.Texto);
                    prestador.Uf = TratarCampo(e.elDadosPrestador.Element(XName.Get("Ixvinia_UF", xmlnsHost)), TipoCampo.Texto);
                    prestador.Cep = TratarCampo(e.elDadosPrestador.Element(XName.Get("Ixvinia_CEP", xmlnsHost)), TipoCampo.NumeroValor, "D8", "##.###-###");
                    // The phone goes through TratarTelefone in both branches, so both sources get
                    // the same formatting.
                    prestador.Telefone = TratarTelefone(TratarCampo(e.elDadosPrestador.Element(XName.Get("Ixvinia_Telefone", xmlnsHost)), TipoCampo.Texto));
                    prestador.Email = TratarCampo(e.elDadosPrestador.Element(XName.Get("Ixvinia_Email", xmlnsHost)), TipoCampo.Texto);
                }

                this.dsNFSeDanfe.Prestador.AddPrestadorRow(prestador);
            }
        }

        void ObterDadosTomador(ref DadosNfseNacional e)
        {
            // This makes the method a no-op for notes without a tomador, even if the caller skips
            // its own check.
            if (e.elTomador == null) return;

            // elIxviniaIdentificacao must exist, because Element is called on it directly. Missing
            // children become empty strings, not null.
            var codMunicipio = e.elIxviniaIdentificacao.Element(XName.Get("Ixvinia_MunicipioTomador", xmlnsHost))?.Value ?? string.Empty;
            var uf = e.elIxviniaIdentificacao.Element(XName.Get("Ixvinia_UFTomador", xmlnsHost))?.Value ?? string.Empty;

            var tomador = this.dsNFSeDanfe.Tomador.NewTomadorRow();
            tomador.IdNotaFiscal = e.IdNotaFiscal.ToString();

            // toma
            var elEndereco = e.elTomador.Element(XName.Get("end", e.xmlns));
            // When end or endNac is missing, only the name, CNPJ/CPF and municipal registration
            // are filled, and the row is still added.
            var elEnderNac = elEndereco?.Element(XName.Get("endNac", e.xmlns));
            tomador.RazaoSocial = TratarCampo(e.elTomador.Element(XName.Get("xNome", e.xmlns)), TipoCampo.Texto);

            // Example: a name of "Cliente X" and CodigoTomador "123" print as "Cliente X - (123)",
            // but only when the configuration turns ImprimirCodigoTomador on.
            if (!String.IsNullOrEmpty(this.CodigoTomador) && UmEmitente.ConfigDanfse.ImprimirCodigoTomador)
                tomador.RazaoSocial = tomador.RazaoSocial + " - (" + this.CodigoTomador + ")";

            // CNPJ wins when present. Otherwise the CPF is read as an integer with the "D11" and
            // "###.###.###-##" formats.
            if (e.elTomador.Element(XName.Get("CNPJ", e.xmlns)) != null)
            {
                var cnpj = e.elTomador.Element(XName.Get("CNPJ", e.xmlns)).Value;
                tomador.CNPJ_CPF = MelleVik.Modelo.Tools.Utils.FormatarCNPJ(cnpj);
            }
            else
                tomador.CNPJ_CPF = TratarCampo(e.elTomador.Element(XName.Get("CPF", e.xmlns)), TipoCampo.NumeroInteiro, "D11", "###.###.###-##");

            tomador.InscricaoMunicipal = TratarCampo(e.elTomador.Element(XName.Get("IM", e.xmlns)), TipoCampo.Texto);

            if (elEnderNac != null)
            {
                // Street, number, complement and district are read from end, while CEP and cMun
                // are read from its endNac child.
                tomador.Endereco = TratarCampo(elEndereco.Element(XName.Get("xLgr", e.xmlns)), TipoCampo.Texto);

                // This is the opposite of the issuer block: here the other layouts join the number
                // to the street, and Dalterel keeps it in Numero.
                if (UmEmitente.ConfigDanfse.TipoLayoutNFSe != TipoLayoutDanfse.Dalterel)
                    tomador.Endereco = tomador.Endereco + ", " + TratarCampo(elEndereco.Element(XName.Get("nro", e.xmlns)), TipoCampo.Texto);
                else
                    tomador.Numero = TratarCampo(elEndereco.Element(XName.Get("nro", e.xmlns)), TipoCampo.Texto);

                tomador.Complemento = TratarCampo(elEndereco.Element(XName.Get("xCompl", e.xmlns)), TipoCampo.Texto);
                tomador.Bairro = TratarCampo(elEndereco.Element(XName.Get("xBairro", e.xmlns)), TipoCampo.Texto);
                tomador.Cep = TratarCampo(elEnderNac.Element(XName.Get("CEP", e.xmlns)), TipoCampo.NumeroInteiro, "D8", "##.###-###");

                // The municipality code from the Ixvinia identification wins over cMun from the
                // address.
                if (!string.IsNullOrEmpty(codMunicipio))
                    tomador.CodMunicipio = codMunicipio;
                else
                    tomador.CodMunicipio = TratarCampo(elEnderNac.Element(XName.Get("cMun", e.xmlns)), TipoCampo.NumeroInteiro);

                // The state comes only from the Ixvinia identification block and is empty when
                // that block has none.
                tomador.Uf = uf;
                tomador.Telefone = TratarTelefone(TratarCampo(e.elTomador.Element(XName.Get("fone", e.xmlns)), TipoCampo.Texto));
                tomador.Email = TratarCampo(e.elTomador.Element(XName.Get("email", e.xmlns)), TipoCampo.Texto);
            }

            this.dsNFSeDanfe.Tomador.AddTomadorRow(tomador);
        }

        /// <summary>
        /// Adds one Servico row keyed by IdNotaFiscal for both the note and service ids. The
        /// cleaned description goes into DescriminacaoValores only on Dalterel.
        /// </summary>
        void ObterDadosServico(ref DadosNfseNacional e)
        {
            var outrasInformacoes = TratarCampo(e.elInfNfse.Element(XName.Get("xOutInf", e.xmlns)), TipoCampo.Texto);
            var desc = TratarCampo(e.elCServ.Element(XName.Get("xDescServ", e.xmlns)), TipoCampo.Texto);
            // Removes literal backslash-n sequences. The split and join below then collapse runs
            // of spaces, so "A  \nB" becomes "A  B" and then "A B"; tabs and real newlines are
            // left alone.
            desc = desc.Replace("\\n", "");
            var aux = desc.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var aux2 = string.Join(" ", aux);

            // Other information is appended with " - " instead of the "\n" used for desc in
            // GerarPaginasNacional.
            if (!String.IsNullOrEmpty(outrasInformacoes))
                aux2 = aux2 + " - " + outrasInformacoes;

            var servico = this.dsNFSeDanfe.Servico.NewServicoRow();
            servico.IdNotaFiscal = e.IdNotaFiscal.ToString();
            servico.IdServico = e.IdNotaFiscal.ToString();
            servico.ItemListaServico = TratarCampo(e.elCServ.Element(XName.Get("cTribNac", e.xmlns)), TipoCampo.Texto);
            servico.DescricaoTributacao = TratarCampo(e.elInfNfse.Element(XName.Get("xTribNac", e.xmlns)), TipoCampo.Texto);
            // The municipal tax code copies cTribNac, so both fields print the same value.
            servico.CodigoTributacaoMunicipio = servico.ItemListaServico;
            // CodigoMunicipio is filled with the xLocPrestacao text of infNFSe.
            servico.CodigoMunicipio = TratarCampo(e.elInfNfse.Element(XName.Get("xLocPrestacao", e.xmlns)), TipoCampo.Texto);

            // Only the Dalterel layout prints the joined description in this field.
            if (UmEmitente.ConfigDanfse.TipoLayoutNFSe == TipoLayoutDanfse.Dalterel)
                servico.DescriminacaoValores = aux2;

            this.dsNFSeDanfe.Servico.AddServicoRow(servico);
        }

        /// <summary>
        /// Adds one Valores row for a national note. Retained taxes come from the Ixvinia retention
        /// block, the amounts due and the ISS from trib, and totals and rate from elValoresNFSe.
        /// </summary>
        void ObterValoresNota(ref DadosNfseNacional e)
        {
            var resumo = this.dsNFSeDanfe.Valores.NewValoresRow();
            resumo.IdNotaFiscal = e.IdNotaFiscal.ToString();
            resumo.IdServico = e.IdNotaFiscal.ToString();

            // vServPrest is dereferenced later without a null check, so it must exist whenever the
            // page is not Ultima.
            var elvServPrest = GetElement("vServPrest", e.elValoresDPS, e.xmlns);
            XElement elISSQN = null;
            XElement elFed = null;
            XElement elPisCofins = null;
            // elValoresDPS must be non-null here. The discount element itself may be missing, in
            // which case both discounts parse as 0.
            var elvDescCondIncond = e.elValoresDPS.Element(XName.Get("vDescCondIncond", e.xmlns));
            // pis and cofins start at 0, so without piscofins the amount due totals "0,00".
            decimal pis = 0;
            decimal cofins = 0;

            decimal irrf;
            // Each retention is parsed after replacing '.' with ',' under the current culture. A
            // missing elImpostosRetidos, missing child or bad text leaves the value at 0.
            decimal.TryParse(e.elImpostosRetidos?.Element(XName.Get("Ixvinia_ValorIRRFRetencao", xmlnsHost))?.Value.Replace('.', ','), out irrf);
            decimal pisRetido;
            decimal.TryParse(e.elImpostosRetidos?.Element(XName.Get("Ixvinia_ValorPISRetencao", xmlnsHost))?.Value.Replace('.', ','), out pisRetido);
            decimal cofinsRetido;
            decimal.TryParse(e.elImpostosRetidos?.Element(XName.Get("Ixvinia_ValorCOFINSRetencao", xmlnsHost))?.Value.Replace('.', ','), out cofinsRetido);
            decimal csll;
            decimal.TryParse(e.elImpostosRetidos?.Element(XName.Get("Ixvinia_ValorCSSLRetencao", xmlnsHost))?.Value.Replace('.', ','), out csll);
            decimal inss;
            decimal.TryParse(e.elImpostosRetidos?.Element(XName.Get("Ixvinia_ValorINSSRetencao", xmlnsHost))?.Value.Replace('.', ','), out inss);
            decimal outrasRetencoes;
            decimal.TryParse(e.elImpostosRetidos?.Element(XName.Get("Ixvinia_ValorOutrasRetencoes", xmlnsHost))?.Value.Replace('.', ','), out outrasRetencoes);
            decimal descCond;
            decimal.TryParse(elvDescCondIncond?.Element(XName.Get("vDescCond", e.xmlns))?.Value.Replace('.', ','), out descCond);
            decimal descIncond;
            decimal.TryParse(elvDescCondIncond?.Element(XName.Get("vDescIncond", e.xmlns))?.Value.Replace('.', ','), out descIncond);

            // Walks trib → tribMun and trib → tribFed → piscofins. Any missing level leaves the
            // deeper elements null, and the later checks rely on that.
            var elTributos = GetElement("trib", e.elValoresDPS, e.xmlns);
            if (elTributos != null)
            {
                elISSQN = GetElement("tribMun", elTributos, e.xmlns);
                elFed = GetElement("tribFed", elTributos, e.xmlns);
            }
            if (elFed != null)
                elPisCofins = GetElement("piscofins", elFed, e.xmlns);

            // Here a tpRetISSQN of "2" counts as retained and is mapped to IssRetido "1", or "Sim"
            // on Dalterel. Any other value, or a missing tribMun, counts as not retained.
            var ehISSRetido = elISSQN != null && TratarCampo(elISSQN.Element(XName.Get("tpRetISSQN", e.xmlns)), TipoCampo.NumeroInteiro).Equals("2");

            // The asterisk branch also hides the PIS/COFINS amounts due and both totals.
            // ValorTotalNF and IssRetido stay unset on such pages.
            if (tipoPagina == TipoPagina.Ultima)
            {
                resumo.ValorPis = textoAsterisco;
                resumo.ValorCofins = textoAsterisco;
                resumo.ValorCsll = textoAsterisco;
                resumo.ValorInss = textoAsterisco;
                resumo.ValorDeducoes = textoAsterisco;
                resumo.ValorIr = textoAsterisco;
                resumo.ValorIssRetido = textoAsterisco;
                resumo.ValorLiquidoNfse = textoAsterisco;
                resumo.ValorIss = textoAsterisco;
                resumo.ValorServicos = textoAsterisco;
                resumo.DescontoCondicionado = textoAsterisco;
                resumo.DescontoIncondicionado = textoAsterisco;
                resumo.BaseCalculo = textoAsterisco;
                resumo.Aliquota = textoAsterisco;
                resumo.OutrasRetencoes = textoAsterisco;
                resumo.ValorPisDevido = textoAsterisco;
                resumo.ValorCofinsDevido = textoAsterisco;
                resumo.TotalImpFedRetidos = textoAsterisco;
                resumo.TotalPisCofinsDevido = textoAsterisco;
            }
            else
            {
                // The printed PIS, COFINS, INSS, IR and CSLL are the retained amounts from the
                // Ixvinia block, not the amounts due in piscofins.
                resumo.ValorPis = pisRetido.ToString("N2");
                resumo.ValorCofins = cofinsRetido.ToString("N2");
                resumo.ValorInss = inss.ToString("N2");
                resumo.ValorIr = irrf.ToString("N2");
                resumo.ValorCsll = csll.ToString("N2");
                resumo.OutrasRetencoes = outrasRetencoes.ToString("N2");

                // These literals assume the comma-decimal output that N2 gives elsewhere.
                // ValorDeducoes is never read from the XML here, and the two ISS fields keep
                // "0,00" unless tribMun sets one of them.
                resumo.ValorDeducoes = "0,00";
                resumo.ValorIssRetido = "0,00";
                resumo.ValorIss = "0,00";

                if (elPisCofins != null)
                {
                    // ValorPisDevido and ValorCofinsDevido are set only inside this block. Without
                    // piscofins they stay unset on the row.
                    decimal.TryParse(elPisCofins.Element(XName.Get("vPis", e.xmlns))?.Value.Replace(".", ","), out pis);
                    decimal.TryParse(elPisCofins.Element(XName.Get("vCofins", e.xmlns))?.Value.Replace(".", ","), out cofins);

                    resumo.ValorPisDevido = pis.ToString("N2");
                    resumo.ValorCofinsDevido = cofins.ToString("N2");
                }

                // Example: vPis 6.50 and vCofins 30.00 give totalImpfed 36.50, printed as "36,50".
                var totalImpfed = pis + cofins;
                resumo.ValorLiquidoNfse = TratarCampo(e.elValoresNFSe.Element(XName.Get("vLiq", e.xmlns)), TipoCampo.NumeroValor, "N2");
                resumo.ValorServicos = TratarCampo(elvServPrest.Element(XName.Get("vServ", e.xmlns)), TipoCampo.NumeroValor, "N2");
                // The total printed on the note is the same text as the service value, with no
                // discount or tax applied.
                resumo.ValorTotalNF = resumo.ValorServicos;
                resumo.DescontoCondicionado = descCond.ToString("N2");
                resumo.DescontoIncondicionado = descIncond.ToString("N2");
                resumo.BaseCalculo = TratarCampo(e.elValoresNFSe.Element(XName.Get("vBC", e.xmlns)), TipoCampo.NumeroValor, "N2");
                resumo.Aliquota = TratarCampo(e.elValoresNFSe.Element(XName.Get("pAliqAplic", e.xmlns)), TipoCampo.NumeroValor, "N2");

                // Only one ISS field gets vISSQN: ValorIss when it is not retained, ValorIssRetido
                // when it is. Without tribMun, IssRetido is left unset and both stay "0,00".
                if (elISSQN != null)
                {
                    if (!ehISSRetido)
                    {
                        if (UmEmitente.ConfigDanfse.TipoLayoutNFSe != TipoLayoutDanfse.Dalterel)
                            resumo.IssRetido = "2";
                        else
                            resumo.IssRetido = "Não";

                        // Pegar no vISSQN da Nota quando não é ISS retido pelo tomador
                        resumo.ValorIss = TratarCampo(e.elValoresNFSe.Element(XName.Get("vISSQN", e.xmlns)), TipoCampo.NumeroValor, "N2");
                    }
                    else
                    {
                        // Dalterel prints the retained flag as words, and other layouts use the
                        // codes "1" and "2".
                        if (UmEmitente.ConfigDanfse.TipoLayoutNFSe != TipoLayoutDanfse.Dalterel)
                            resumo.IssRetido = "1";
                        else
                            resumo.IssRetido = "Sim";

                        // Pegar no vISSQN da Nota quando é ISS retido
                        resumo.ValorIssRetido = TratarCampo(e.elValoresNFSe.Element(XName.Get("vISSQN", e.xmlns)), TipoCampo.NumeroValor, "N2");
                    }
                }

                // Sums IRRF, PIS, COFINS, CSLL and INSS retained, leaving OutrasRetencoes out. For
                // example, 15.00 + 6.50 + 30.00 + 10.00 + 0 gives "61,50".
                resumo.TotalImpFedRetidos = (irrf + pisRetido + cofinsRetido + csll + inss).ToString("N2");
                resumo.TotalPisCofinsDevido = totalImpfed.ToString("N2");
            }

            // Added on both branches, so each call contributes one Valores row for the current
            // IdNotaFiscal.
            this.dsNFSeDanfe.Valores.AddValoresRow(resumo);
        }
    }
}
