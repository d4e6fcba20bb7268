/*
 * Turns NFS-e XML into rows of the typed report DataSet dsNFSeDanfe, covering two XML layouts: one
 * with Rps, InfNfse and Valores elements, and one with infDPS, enderNac and host-namespace Ixvinia
 * elements. Each entry method first works out how many pages the note needs, then adds one set of
 * rows per page (NotaFiscal, IdentificacaoNF, Prestador, Tomador when present, Servico and Valores
 * for the first layout), keyed by IdNotaFiscal, which goes up by one for each extra page. The
 * shared tipoPagina field carries the page state from the entry method into the service fill, so
 * it must be set before each page is filled. Class fields such as MunicipioPrestador,
 * MunicipioTomador, LocalPrestacao and CodigoTomador override or extend what the XML says.
 */
using System;
using System.Xml.Linq;

namespace MelleVik.Danfe.Utils
{
    public partial class ProcessadorRelatorioNFSe : IDisposable
    {
        #region Metodos privados

        /// <summary>
        /// Builds a one-line description of the construction site ("obra") from optional child
        /// elements of elNotaFiscal, returning the text with a leading line break.
        /// </summary>
        private string ObterDadosObra(ref ContextoNotaFiscal e)
        {
            // NFS-e
            //
            string nome_obra = e.elNotaFiscal.Element(XName.Get("nome_obra")) != null ? e.elNotaFiscal.Element(XName.Get("nome_obra"))?.Value : string.Empty;
            // Every tag here is looked up without a namespace, and a missing tag becomes an empty
            // string, so an absent element and an empty element are treated the same.
            string cep = e.elNotaFiscal.Element(XName.Get("cep_obra")) != null ? e.elNotaFiscal.Element(XName.Get("cep_obra"))?.Value : string.Empty;
            string cidade = e.elNotaFiscal.Element(XName.Get("cidade_obra")) != null ? e.elNotaFiscal.Element(XName.Get("cidade_obra"))?.Value : string.Empty;
            string uf = e.elNotaFiscal.Element(XName.Get("uf_obra")) != null ? e.elNotaFiscal.Element(XName.Get("uf_obra"))?.Value : string.Empty;
            string bairro = e.elNotaFiscal.Element(XName.Get("bairro_obra")) != null ? e.elNotaFiscal.Element(XName.Get("bairro_obra"))?.Value : string.Empty;
            string logradouro = e.elNotaFiscal.Element(XName.Get("logradouro_obra")) != null ? e.elNotaFiscal.Element(XName.Get("logradouro_obra"))?.Value : string.Empty;
            string numero = e.elNotaFiscal.Element(XName.Get("logradouro_numero_obra")) != null ? e.elNotaFiscal.Element(XName.Get("logradouro_numero_obra"))?.Value : string.Empty;
            string complemento = e.elNotaFiscal.Element(XName.Get("logradouro_complemento_obra")) != null ? e.elNotaFiscal.Element(XName.Get("logradouro_complemento_obra"))?.Value : string.Empty;
            string inscImobFiscal = e.elNotaFiscal.Element(XName.Get("insc_imobiliaria_fiscal_obra")) != null ? e.elNotaFiscal.Element(XName.Get("insc_imobiliaria_fiscal_obra"))?.Value : string.Empty;
            string cno = e.elNotaFiscal.Element(XName.Get("cno_obra")) != null ? e.elNotaFiscal.Element(XName.Get("cno_obra"))?.Value : string.Empty;
            string cidadeExterior = e.elNotaFiscal.Element(XName.Get("cidade_exterior_obra")) != null ? e.elNotaFiscal.Element(XName.Get("cidade_exterior_obra"))?.Value : string.Empty;
            string estadoRegiaoExterior = e.elNotaFiscal.Element(XName.Get("estado_regiao_exterior_obra")) != null ? e.elNotaFiscal.Element(XName.Get("estado_regiao_exterior_obra"))?.Value : string.Empty;
            string codigoNbs = e.elNotaFiscal.Element(XName.Get("codigo_nbs")) != null ? e.elNotaFiscal.Element(XName.Get("codigo_nbs"))?.Value : string.Empty;

            // Temos dados da Obra?
            //
            var txtAviso = "\n";
            // Segments are added in a fixed order, and only for non-empty values. With just
            // nome_obra "A" and bairro "B" present, the result is "\nNome da Obra: A, bairro: B".
            // If nome_obra is missing, the text starts with " - Endereco da Obra:" or a comma.
            if (!string.IsNullOrEmpty(nome_obra)) txtAviso += "Nome da Obra: " + nome_obra.Trim();
            if (!string.IsNullOrEmpty(logradouro)) txtAviso += " - Endereco da Obra: " + logradouro.Trim();
            if (!string.IsNullOrEmpty(numero)) txtAviso += ", numero: " + numero.Trim();
            if (!string.IsNullOrEmpty(complemento)) txtAviso += ", complemento: " + complemento.Trim();
            if (!string.IsNullOrEmpty(bairro)) txtAviso += ", bairro: " + bairro.Trim();
            if (!string.IsNullOrEmpty(cidade)) txtAviso += ", cidade: " + cidade.Trim();
            if (!string.IsNullOrEmpty(cep)) txtAviso += ", CEP: " + Formatar(cep, "##.###-###").Trim();
            // These last three values are appended exactly as read, without Trim, unlike the
            // segments above.
            if (!string.IsNullOrEmpty(inscImobFiscal)) txtAviso += ", Insc. Imobiliária: " + inscImobFiscal;
            if (!string.IsNullOrEmpty(cno)) txtAviso += ", CNO: " + cno;
            if (!string.IsNullOrEmpty(codigoNbs)) txtAviso += ", Código NBS: " + codigoNbs;

            // When no field is present, the result is the single "\n" it started with.
            return txtAviso;
        }

        #region NFSe

        /// <summary>
        /// Entry point for the first layout. It counts pages from the item count of discriminacao,
        /// fills page 1 in full, and then adds identification, provider, taker and service rows for
        /// each further page under a new id.
        /// </summary>
        private void PreencherNFSeDataSet(ref ContextoNFSe e)
        {
            tipoPagina = TipoPagina.Normal;
            var totalPaginas = 1;
            // Worked example, assuming totalItensPorPagina is 30: with 70 items the loop runs
            // twice (70 to 40 to 10), giving 3 pages. With 30 or fewer items, including zero, the
            // note stays at 1 page.
            var qtdItens = ObterQtdItensNota(e.discriminacao);
            // Each pass takes one page's worth of items, giving the rounded-up quotient.
            while (qtdItens > totalItensPorPagina)
            {
                totalPaginas++;
                qtdItens = qtdItens - totalItensPorPagina;
            }
            // In PreencherServicoDataSet, Ultima makes the Valores row show textoAsterisco instead
            // of amounts. Every page but the last therefore gets asterisks, and only the final
            // page, reset to Normal in the loop below, gets the real values.
            if (totalPaginas > 1) tipoPagina = TipoPagina.Ultima;

            // Adiciona o Id da NF na lista.
            ListaIdNotaFiscal.Add(e.IdNotaFiscal);

            // The order matters because every row reads e.IdNotaFiscal as it stands at the time of
            // the call, which ties all rows of page 1 to the same id.
            PreencherIdentificacaoNFDataSet(1, ref e);
            PreencherPrestadorDataSet(ref e);
            // The taker block is optional here. Without elTomador, no Tomador row is added for the
            // page.
            if (e.elTomador != null) PreencherTomadorDataSet(ref e);
            PreencherServicoDataSet(ref e);
            // Cancellation data and the service description are produced only for the first page's
            // id. Later pages get only the four row groups in the loop.
            GerarDadosNFSeCancelada(e.IdNotaFiscal);
            GerarDadosDescricaoServico(e.discriminacao, e.IdNotaFiscal);

            // Pages 2..totalPaginas each receive the next IdNotaFiscal. Because e is passed by
            // ref, the caller sees IdNotaFiscal advanced by totalPaginas - 1. Only the first id is
            // added to ListaIdNotaFiscal in this method.
            for (var i = 2; i <= totalPaginas; i++)
            {
                e.IdNotaFiscal++;
                // Switching to Normal just before the last page is filled is what makes that page
                // carry the real amounts.
                if (i == totalPaginas) tipoPagina = TipoPagina.Normal;

                PreencherIdentificacaoNFDataSet(i, ref e);
                PreencherPrestadorDataSet(ref e);
                if (e.elTomador != null) PreencherTomadorDataSet(ref e);
                PreencherServicoDataSet(ref e);
            }

            // Quando for processar um relatório que contem notas processadas anteriormente no DataSet, é necessário corrigir o total de páginas
            CorrigirItensNota(totalPaginas);
        }

        /// <summary>
        /// Adds the NotaFiscal row for the page and the IdentificacaoNF row for the same id,
        /// reading note number, verification code and issue date from InfNfse, tax regime flags
        /// from InfDeclaracao, and the RPS series, type and number.
        /// </summary>
        private void PreencherIdentificacaoNFDataSet(int pagina, ref ContextoNFSe e)
        {
            // NotaFiscal
            //
            var itemNotaFiscal = dsNFSeDanfe.NotaFiscal.NewNotaFiscalRow();
            itemNotaFiscal.IdNotaFiscal = e.IdNotaFiscal.ToString();
            // TotalPaginas is left empty on each row. The page count is only passed on afterwards,
            // through CorrigirItensNota.
            itemNotaFiscal.TotalPaginas = string.Empty;
            itemNotaFiscal.Pagina = pagina.ToString();
            dsNFSeDanfe.NotaFiscal.AddNotaFiscalRow(itemNotaFiscal);

            // IdentificacaoNF
            //
            var itemIdentificacaoNF = dsNFSeDanfe.IdentificacaoNF.NewIdentificacaoNFRow();
            // IdentificacaoRps is tried first in the document namespace and then without a
            // namespace. At least one of the two must exist, because its children are read below
            // without a null check.
            var elIdentificacaoRps = e.elRps.Element(XName.Get("IdentificacaoRps", e.xmlns));
            if (elIdentificacaoRps == null) elIdentificacaoRps = e.elRps.Element(XName.Get("IdentificacaoRps"));

            itemIdentificacaoNF.IdNotaFiscal = e.IdNotaFiscal.ToString();
            itemIdentificacaoNF.Numero = TratarCampo(e.elInfNfse.Element(XName.Get("Numero", e.xmlns)), TipoCampo.NumeroInteiro);
            itemIdentificacaoNF.CodigoVerificacao = TratarCampo(e.elInfNfse.Element(XName.Get("CodigoVerificacao", e.xmlns)), TipoCampo.Texto);
            itemIdentificacaoNF.DataEmissao = TratarCampo(e.elInfNfse.Element(XName.Get("DataEmissao", e.xmlns)), TipoCampo.Data, "dd/MM/yyyy");

            // IncentivadorCultural is filled from the IncentivoFiscal element.
            itemIdentificacaoNF.RegimeEspecialTributacao = TratarCampo(e.elInfDeclaracao.Element(XName.Get("RegimeEspecialTributacao", e.xmlns)), TipoCampo.NumeroInteiro);
            itemIdentificacaoNF.OptanteSimplesNacional = TratarCampo(e.elInfDeclaracao.Element(XName.Get("OptanteSimplesNacional", e.xmlns)), TipoCampo.NumeroInteiro);
            itemIdentificacaoNF.IncentivadorCultural = TratarCampo(e.elInfDeclaracao.Element(XName.Get("IncentivoFiscal", e.xmlns)), TipoCampo.NumeroInteiro);

            itemIdentificacaoNF.Serie = TratarCampo(elIdentificacaoRps.Element(XName.Get("Serie", e.xmlns)), TipoCampo.Texto);
            itemIdentificacaoNF.Tipo = TratarCampo(elIdentificacaoRps.Element(XName.Get("Tipo", e.xmlns)), TipoCampo.NumeroInteiro);
            itemIdentificacaoNF.NumeroRps = TratarCampo(elIdentificacaoRps.Element(XName.Get("Numero", e.xmlns)), TipoCampo.NumeroInteiro);
            itemIdentificacaoNF.NaturezaOperacao = string.Empty;

            var competencia = TratarCampo(e.elInfDeclaracao.Element(XName.Get("Competencia", e.xmlns)), TipoCampo.Data, "dd/MM/yyyy");
            // The formatted date is parsed back with the current culture. If parsing fails,
            // dtCompentencia keeps default(DateTime), and Competencia becomes month "01" and year
            // "0001".
            DateTime.TryParse(competencia, out var dtCompentencia);
            // Only month and year are kept, as "MM/yyyy".
            itemIdentificacaoNF.Competencia = dtCompentencia.Month.ToString("00") + "/" + dtCompentencia.Year.ToString("0000");

            dsNFSeDanfe.IdentificacaoNF.AddIdentificacaoNFRow(itemIdentificacaoNF);
        }

        /// <summary>
        /// Adds the provider row for the current id. Logo, CNPJ and municipal registration come
        /// from UmEmitente, and the rest comes from the Prestador element, whose Endereco child is
        /// required.
        /// </summary>
        private void PreencherPrestadorDataSet(ref ContextoNFSe e)
        {
            var elEndereco = e.elPrestador.Element(XName.Get("Endereco", e.xmlns));
            var elContato = e.elPrestador.Element(XName.Get("Contato", e.xmlns));

            // Prestador
            //
            var itemPrestador = dsNFSeDanfe.Prestador.NewPrestadorRow();
            itemPrestador.IdNotaFiscal = e.IdNotaFiscal.ToString();
            itemPrestador.Imagem = UmEmitente.Logotipo;
            itemPrestador.RazaoSocial = TratarCampo(e.elPrestador.Element(XName.Get("RazaoSocial", e.xmlns)), TipoCampo.Texto);
            // The CNPJ must parse as a 64-bit integer. It is padded to 14 digits by the custom
            // format, so 1234567000189 becomes "01.234.567/0001-89".
            itemPrestador.Cnpj = Convert.ToInt64(UmEmitente.CNPJ).ToString(@"00\.000\.000\/0000\-00");
            itemPrestador.InscricaoMunicipal = UmEmitente.InscricaoMunicipal;
            itemPrestador.Endereco = TratarCampo(elEndereco.Element(XName.Get("Endereco", e.xmlns)), TipoCampo.Texto) + ", " +
                                     TratarCampo(elEndereco.Element(XName.Get("Numero", e.xmlns)), TipoCampo.Texto);
            itemPrestador.Complemento = TratarCampo(elEndereco.Element(XName.Get("Complemento", e.xmlns)), TipoCampo.Texto);
            itemPrestador.Bairro = TratarCampo(elEndereco.Element(XName.Get("Bairro", e.xmlns)), TipoCampo.Texto);
            // A non-empty MunicipioPrestador replaces the municipality code from the XML address.
            if (!string.IsNullOrEmpty(MunicipioPrestador)) itemPrestador.CodMunicipio = MunicipioPrestador;
            else itemPrestador.CodMunicipio = TratarCampo(elEndereco.Element(XName.Get("CodigoMunicipio", e.xmlns)), TipoCampo.NumeroInteiro);
            itemPrestador.Uf = TratarCampo(elEndereco.Element(XName.Get("Uf", e.xmlns)), TipoCampo.Texto);
            // The CEP goes through TratarCampo with "D8" and a CEP mask as arguments.
            itemPrestador.Cep = TratarCampo(elEndereco.Element(XName.Get("Cep", e.xmlns)), TipoCampo.NumeroInteiro, "D8", "##.###-###");
            // Contato is optional. Without it, Telefone and Email stay unset on the row.
            if (elContato != null)
            {
                itemPrestador.Telefone = TratarCampo(elContato.Element(XName.Get("Telefone", e.xmlns)), TipoCampo.Texto);
                itemPrestador.Email = TratarCampo(elContato.Element(XName.Get("Email", e.xmlns)), TipoCampo.Texto);
            }

            dsNFSeDanfe.Prestador.AddPrestadorRow(itemPrestador);
        }

        /// <summary>
        /// Adds the taker row for the current id. Endereco, IdentificacaoTomador and its CpfCnpj
        /// child must all be present, since they are dereferenced without checks.
        /// </summary>
        private void PreencherTomadorDataSet(ref ContextoNFSe e)
        {
            var elEndereco = e.elTomador.Element(XName.Get("Endereco", e.xmlns));
            var elContato = e.elTomador.Element(XName.Get("Contato", e.xmlns));
            var elIdentificacaoTomador = e.elTomador.Element(XName.Get("IdentificacaoTomador", e.xmlns));
            var elCpfCnpj = elIdentificacaoTomador.Element(XName.Get("CpfCnpj", e.xmlns));

            // Tomador
            //
            var itemTomador = dsNFSeDanfe.Tomador.NewTomadorRow();
            itemTomador.IdNotaFiscal = e.IdNotaFiscal.ToString();
            itemTomador.RazaoSocial = TratarCampo(e.elTomador.Element(XName.Get("RazaoSocial", e.xmlns)), TipoCampo.Texto);
            // A non-empty CodigoTomador is appended to the name, so "Client" with code " 42 "
            // becomes "Client - (42)".
            if (!string.IsNullOrEmpty(CodigoTomador))
                itemTomador.RazaoSocial = itemTomador.RazaoSocial + " - (" + CodigoTomador.Trim() + ")";
            // Cpf takes precedence: Cnpj is read only when no Cpf element exists, each with its
            // own digit count and mask.
            if (elCpfCnpj.Element(XName.Get("Cpf", e.xmlns)) != null)
                itemTomador.CNPJ_CPF = TratarCampo(elCpfCnpj.Element(XName.Get("Cpf", e.xmlns)), TipoCampo.NumeroInteiro, "D11", "###.###.###-##");
            else itemTomador.CNPJ_CPF = TratarCampo(elCpfCnpj.Element(XName.Get("Cnpj", e.xmlns)), TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##");
            itemTomador.InscricaoMunicipal = TratarCampo(elIdentificacaoTomador.Element(XName.Get("InscricaoMunicipal", e.xmlns)), TipoCampo.Texto);
            itemTomador.Endereco = TratarCampo(elEndereco.Element(XName.Get("Endereco", e.xmlns)), TipoCampo.Texto) + ", " +
                                   TratarCampo(elEndereco.Element(XName.Get("Numero", e.xmlns)), TipoCampo.Texto);
            itemTomador.Complemento = TratarCampo(elEndereco.Element(XName.Get("Complemento", e.xmlns)), TipoCampo.Texto);
            itemTomador.Bairro = TratarCampo(elEndereco.Element(XName.Get("Bairro", e.xmlns)), TipoCampo.Texto);
            // MunicipioTomador overrides the address code in the same way as on the provider side.
            if (!string.IsNullOrEmpty(MunicipioTomador)) itemTomador.CodMunicipio = MunicipioTomador;
            else itemTomador.CodMunicipio = TratarCampo(elEndereco.Element(XName.Get("CodigoMunicipio", e.xmlns)), TipoCampo.NumeroInteiro);
            itemTomador.Uf = TratarCampo(elEndereco.Element(XName.Get("Uf", e.xmlns)), TipoCampo.Texto);
            itemTomador.Cep = TratarCampo(elEndereco.Element(XName.Get("Cep", e.xmlns)), TipoCampo.NumeroInteiro, "D8", "##.###-###");
            if (elContato != null)
            {
                // Phone and email are taken raw from the XML and set only when non-empty. The
                // phone is passed through TratarTelefone, and the email is stored unchanged.
                var telefone = elContato.Element(XName.Get("Telefone", e.xmlns))?.Value;
                var email = elContato.Element(XName.Get("Email", e.xmlns))?.Value;
                if (!string.IsNullOrEmpty(telefone)) itemTomador.Telefone = TratarTelefone(telefone);
                if (!string.IsNullOrEmpty(email)) itemTomador.Email = email;
            }

            dsNFSeDanfe.Tomador.AddTomadorRow(itemTomador);
        }

        /// <summary>
        /// Adds one Servico row and one Valores row for the current id. Whether real amounts or
        /// asterisks go into Valores depends on the tipoPagina value set by the caller.
        /// </summary>
        private void PreencherServicoDataSet(ref ContextoNFSe e)
        {
            var elValores = e.elServico.Element(XName.Get("Valores", e.xmlns));

            var itemServico = dsNFSeDanfe.Servico.NewServicoRow();
            itemServico.IdNotaFiscal = e.IdNotaFiscal.ToString();
            // IdServico reuses the note id, so each page has exactly one service linked to it.
            itemServico.IdServico = e.IdNotaFiscal.ToString();
            itemServico.ItemListaServico = TratarCampo(e.elServico.Element(XName.Get("ItemListaServico", e.xmlns)), TipoCampo.Texto);
            // The tax description comes from the class-level Discriminacao field, not from this
            // note's XML.
            itemServico.DescricaoTributacao = Discriminacao;
            itemServico.CodigoTributacaoMunicipio = string.Empty;
            // A non-empty LocalPrestacao replaces MunicipioIncidencia as the service municipality.
            if (!string.IsNullOrEmpty(LocalPrestacao)) itemServico.CodigoMunicipio = LocalPrestacao;
            else itemServico.CodigoMunicipio = TratarCampo(e.elServico.Element(XName.Get("MunicipioIncidencia", e.xmlns)), TipoCampo.NumeroInteiro);
            dsNFSeDanfe.Servico.AddServicoRow(itemServico);

            // IssRetido must exist and hold an integer, or Convert.ToInt32 throws. It is read even
            // for asterisk pages.
            var issRetido = Convert.ToInt32(e.elServico.Element(XName.Get("IssRetido", e.xmlns)).Value);

            var itemValores = dsNFSeDanfe.Valores.NewValoresRow();
            itemValores.IdNotaFiscal = e.IdNotaFiscal.ToString();
            itemValores.IdServico = e.IdNotaFiscal.ToString();

            // Preenche tags dos últimos itens caso páginagação da  DANFE
            // esteja sendo multipla
            if (tipoPagina == TipoPagina.Ultima)
            {
                // Every amount on non-final pages of a multi-page note shows textoAsterisco, so
                // totals appear only once, on the last page.
                itemValores.ValorPis = textoAsterisco;
                itemValores.ValorCofins = textoAsterisco;
                itemValores.ValorInss = textoAsterisco;
                itemValores.ValorDeducoes = textoAsterisco;
                itemValores.ValorIr = textoAsterisco;
                itemValores.ValorIssRetido = textoAsterisco;
                itemValores.ValorLiquidoNfse = textoAsterisco;
                itemValores.ValorIss = textoAsterisco;
                itemValores.ValorCsll = textoAsterisco;
                itemValores.ValorServicos = textoAsterisco;
                itemValores.DescontoCondicionado = textoAsterisco;
                itemValores.DescontoIncondicionado = textoAsterisco;
                itemValores.BaseCalculo = textoAsterisco;
                itemValores.Aliquota = textoAsterisco;
                itemValores.OutrasRetencoes = textoAsterisco;
            }
            else
            {
                // ABRASF v2.04
                //
                itemValores.ValorPis = TratarCampo(elValores.Element(XName.Get("ValorPis", e.xmlns)), TipoCampo.NumeroValor, "N2");
                itemValores.ValorCofins = TratarCampo(elValores.Element(XName.Get("ValorCofins", e.xmlns)), TipoCampo.NumeroValor, "N2");
                itemValores.ValorInss = TratarCampo(elValores.Element(XName.Get("ValorInss", e.xmlns)), TipoCampo.NumeroValor, "N2");
                itemValores.ValorDeducoes = TratarCampo(elValores.Element(XName.Get("ValorDeducoes", e.xmlns)), TipoCampo.NumeroValor, "N2");
                itemValores.ValorIr = TratarCampo(elValores.Element(XName.Get("ValorIr", e.xmlns)), TipoCampo.NumeroValor, "N2");
                itemValores.ValorIssRetido = TratarCampo(elValores.Element(XName.Get("ValorIssRetido", e.xmlns)), TipoCampo.NumeroValor, "N2");
                // Net value, ISS, calculation base and rate come from elValoresNfse. The other
                // amounts come from Valores under the service element.
                itemValores.ValorLiquidoNfse = TratarCampo(e.elValoresNfse.Element(XName.Get("ValorLiquidoNfse", e.xmlns)), TipoCampo.NumeroValor, "N2");
                itemValores.ValorIss = TratarCampo(e.elValoresNfse.Element(XName.Get("ValorIss", e.xmlns)), TipoCampo.NumeroValor, "N2");
                itemValores.ValorCsll = TratarCampo(elValores.Element(XName.Get("ValorCsll", e.xmlns)), TipoCampo.NumeroValor, "N2");
                itemValores.ValorServicos = TratarCampo(elValores.Element(XName.Get("ValorServicos", e.xmlns)), TipoCampo.NumeroValor, "N2");
                itemValores.DescontoCondicionado = TratarCampo(elValores.Element(XName.Get("DescontoCondicionado", e.xmlns)), TipoCampo.NumeroValor, "N2");
                itemValores.DescontoIncondicionado = TratarCampo(elValores.Element(XName.Get("DescontoIncondicionado", e.xmlns)), TipoCampo.NumeroValor, "N2");
                itemValores.BaseCalculo = TratarCampo(e.elValoresNfse.Element(XName.Get("BaseCalculo", e.xmlns)), TipoCampo.NumeroValor, "N2");
                itemValores.Aliquota = TratarCampo(e.elValoresNfse.Element(XName.Get("Aliquota", e.xmlns)), TipoCampo.NumeroValor, "N2");
                itemValores.OutrasRetencoes = TratarCampo(elValores.Element(XName.Get("OutrasRetencoes", e.xmlns)), TipoCampo.NumeroValor, "N2");
                // With issRetido equal to 1, the ISS amount moves to ValorIssRetido, replacing the
                // value read from ValorIssRetido above, and ValorIss is blanked. For example, ISS
                // 50,00 ends up as ValorIssRetido 50,00 with an empty ValorIss.
                if (issRetido == 1)
                {
                    // Se o iss foi retido, a tributacao é Issqn retido.
                    //
                    itemValores.ValorIssRetido = itemValores.ValorIss;
                    itemValores.ValorIss = string.Empty;
                }
            }

            // The retention flag is stored for every page, including asterisk pages.
            itemValores.IssRetido = TratarCampo(e.elServico.Element(XName.Get("IssRetido", e.xmlns)), TipoCampo.NumeroInteiro);

            // Adiciona valores no dataset
            dsNFSeDanfe.Valores.AddValoresRow(itemValores);
        }

        #endregion

        #region Ixvinia NFSe

        /// <summary>
        /// Entry point for the second layout. With an item list, observations are merged into
        /// dadosAdicionais and ObterTotalPaginasIxvinia gives the page count. Otherwise
        /// dadosAdicionais is folded into discriminacao and pages come from the item count, as in
        /// the first layout.
        /// </summary>
        private void PreencherIxviniaNFSeDataSet(ref ContextoIxviniaNFSe e)
        {
            tipoPagina = TipoPagina.Normal;
            var totalPaginas = 1;

            // ObterObservacoes must run before ObterTotalPaginasIxvinia, because the page count is
            // computed from the dadosAdicionais text built here.
            if (e.elIxviniaItens != null)
            {
                // Obtém as observações da NFSe que será gravada na DANFE
                //
                if (string.IsNullOrEmpty(e.dadosAdicionais)) e.dadosAdicionais = ObterObservacoes(e.discriminacao, e.elIxviniaVencimentos);
                else e.dadosAdicionais = e.dadosAdicionais + " - " + ObterObservacoes(e.discriminacao, e.elIxviniaVencimentos);

                // When dadosAdicionais already had text, the observations are joined to it with "
                // - ".
                totalPaginas = ObterTotalPaginasIxvinia(e.elIxviniaItens, e.elIxviniaVencimentos, e.dadosAdicionais);
            }
            else
            {
                // The additional data goes onto its own line of the description before counting,
                // so it counts toward the number of pages.
                if (!string.IsNullOrEmpty(e.dadosAdicionais))
                    e.discriminacao = e.discriminacao + "\n" + e.dadosAdicionais;

                var qtdItens = ObterQtdItensNota(e.discriminacao);
                while (qtdItens > totalItensPorPagina)
                {
                    totalPaginas++;
                    qtdItens = qtdItens - totalItensPorPagina;
                }
            }

            // Verifica se é a última página.
            //
            if (totalPaginas > 1) tipoPagina = TipoPagina.Ultima;
            else tipoPagina = TipoPagina.Normal;

            // Adiciona o Id da NF na lista.
            ListaIdNotaFiscal.Add(e.IdNotaFiscal);

            // Preenche dados da NFSE Paginada
            //
            PreencherIdentificacaoNFIxviniaDataSet(1, ref e);
            // Each page gets the same four fills as in the first layout, except that there is no
            // Valores row here.
            PreencherPrestadorIxviniaDataSet(ref e);
            // No null check is needed at the call site, because PreencherTomadorIxviniaDataSet
            // returns early when elTomador is null.
            PreencherTomadorIxviniaDataSet(ref e);
            PreencherServicoIxviniaDataSet(ref e);
            GerarDadosNFSeCancelada(e.IdNotaFiscal);

            // Gera Itens da nota da DANFE
            if (e.elIxviniaItens != null)
                GerarItensNota(e.elIxviniaItens, e.elIxviniaVencimentos, e.dadosAdicionais, e.IdNotaFiscal);
            else
                GerarDadosDescricaoServico(e.discriminacao, e.IdNotaFiscal);

            // Unlike the first layout, each extra page's id goes into ListaIdNotaFiscal and gets
            // its own cancellation data. Item rows are generated only for the first id.
            for (var i = 2; i <= totalPaginas; i++)
            {
                e.IdNotaFiscal++;
                ListaIdNotaFiscal.Add(e.IdNotaFiscal);
                if (i == totalPaginas) tipoPagina = TipoPagina.Normal;

                PreencherIdentificacaoNFIxviniaDataSet(i, ref e);
                PreencherPrestadorIxviniaDataSet(ref e);
                PreencherTomadorIxviniaDataSet(ref e);
                PreencherServicoIxviniaDataSet(ref e);
                GerarDadosNFSeCancelada(e.IdNotaFiscal);
            }

            // Quando for processar um relatório que contem notas processadas anteriormente no DataSet, é necessário corrigir o total de páginas
            //
            CorrigirItensNota(totalPaginas);
        }

        /// <summary>
        /// Fills the NotaFiscal and IdentificacaoNF rows for the second layout, reading the note
        /// number from elInfNFse, DPS data from elinfDPS and regime flags from elregTrib. Both of
        /// these elements must be present.
        /// </summary>
        private void PreencherIdentificacaoNFIxviniaDataSet(int pagina, ref ContextoIxviniaNFSe e)
        {
            // NotaFiscal
            //
            var itemNotaFiscal = dsNFSeDanfe.NotaFiscal.NewNotaFiscalRow();
            itemNotaFiscal.IdNotaFiscal = e.IdNotaFiscal.ToString();
            itemNotaFiscal.TotalPaginas = string.Empty;
            itemNotaFiscal.Pagina = pagina.ToString();
            dsNFSeDanfe.NotaFiscal.AddNotaFiscalRow(itemNotaFiscal);

            // IdentificacaoNF
            //
            var itemIdentificacaoNF = dsNFSeDanfe.IdentificacaoNF.NewIdentificacaoNFRow();
            var id = e.elInfNFse.Attribute(XName.Get("Id"))?.Value;

            itemIdentificacaoNF.IdNotaFiscal = e.IdNotaFiscal.ToString();
            itemIdentificacaoNF.Numero = TratarCampo(e.elInfNFse.Element(XName.Get("nNFSe", e.xmlns)), TipoCampo.NumeroInteiro);
            // The verification code is the Id attribute without its first three characters. It is
            // null when the attribute is missing.
            itemIdentificacaoNF.CodigoVerificacao = id?.Substring(3);
            itemIdentificacaoNF.DataEmissao = TratarCampo(e.elinfDPS.Element(XName.Get("dhEmi", e.xmlns)), TipoCampo.Data, "dd/MM/yyyy");

            itemIdentificacaoNF.RegimeEspecialTributacao = TratarCampo(e.elregTrib.Element(XName.Get("regEspTrib", e.xmlns)), TipoCampo.NumeroInteiro);
            itemIdentificacaoNF.OptanteSimplesNacional = TratarCampo(e.elregTrib.Element(XName.Get("opSimpNac", e.xmlns)), TipoCampo.NumeroInteiro);

            // The same serie element is stored twice: once handled as an integer for Serie, and
            // once as text for SerieRPS.
            itemIdentificacaoNF.Serie = TratarCampo(e.elinfDPS.Element(XName.Get("serie", e.xmlns)), TipoCampo.NumeroInteiro);
            itemIdentificacaoNF.Tipo = TratarCampo(e.elinfDPS.Element(XName.Get("tpEmit", e.xmlns)), TipoCampo.NumeroInteiro);
            itemIdentificacaoNF.NumeroRps = TratarCampo(e.elinfDPS.Element(XName.Get("nDPS", e.xmlns)), TipoCampo.NumeroInteiro);
            itemIdentificacaoNF.SerieRPS = TratarCampo(e.elinfDPS.Element(XName.Get("serie", e.xmlns)), TipoCampo.Texto);

            itemIdentificacaoNF.NaturezaOperacao = string.Empty;

            // A failed parse leaves dtCompetencia at its default value. Here only day and month
            // are formatted, as "dd/MM".
            var competencia = TratarCampo(e.elinfDPS.Element(XName.Get("nCompet", e.xmlns)), TipoCampo.Data, "dd/MM/yyyy");
            DateTime.TryParse(competencia, out var dtCompetencia);
            itemIdentificacaoNF.Competencia = dtCompetencia.ToString("dd/MM");

            dsNFSeDanfe.IdentificacaoNF.AddIdentificacaoNFRow(itemIdentificacaoNF);
        }

        /// <summary>
        /// Adds the provider row for the second layout, using UmEmitente for logo, CNPJ and
        /// municipal registration, and the enderNac element, which is required, for the address.
        /// </summary>
        private void PreencherPrestadorIxviniaDataSet(ref ContextoIxviniaNFSe e)
        {
            // Ixvinia_MunicipioPrestador must exist under the host namespace, because Value is
            // read without a null check. An empty value falls back to cMun of the address.
            var municipioPrestador = e.elIxviniaIdentificacao.Element(XName.Get("Ixvinia_MunicipioPrestador", xmlnsHost)).Value ?? string.Empty;
            // The phone falls back to an empty string, so TratarTelefone never receives null from
            // here.
            var telefone = TratarCampo(e.elPrestador.Element(XName.Get("fone", e.xmlns)), TipoCampo.Texto) ?? string.Empty;

            // Prestador
            //
            var itemPrestador = dsNFSeDanfe.Prestador.NewPrestadorRow();
            itemPrestador.IdNotaFiscal = e.IdNotaFiscal.ToString();
            itemPrestador.Imagem = UmEmitente.Logotipo;
            var elEnderecoPrestador = e.elPrestador.Element(XName.Get("enderNac", e.xmlns));
            itemPrestador.RazaoSocial = TratarCampo(e.elPrestador.Element(XName.Get("xNome", e.xmlns)), TipoCampo.Texto);
            // CNPJ formatting is delegated to the shared FormatarCNPJ helper, not done with the
            // Int64 format used in the first layout.
            itemPrestador.Cnpj = MelleVik.Modelo.Tools.Utils.FormatarCNPJ(UmEmitente.CNPJ);
            itemPrestador.InscricaoMunicipal = UmEmitente.InscricaoMunicipal;
            itemPrestador.Endereco = TratarCampo(elEnderecoPrestador.Element(XName.Get("xLgr", e.xmlns)), TipoCampo.Texto) + ", " +
                                     TratarCampo(elEnderecoPrestador.Element(XName.Get("nro", e.xmlns)), TipoCampo.Texto);
            itemPrestador.Complemento = TratarCampo(elEnderecoPrestador.Element(XName.Get("xCpl", e.xmlns)), TipoCampo.Texto);
            itemPrestador.Bairro = TratarCampo(elEnderecoPrestador.Element(XName.Get("xBairro", e.xmlns)), TipoCampo.Texto);
            if (!string.IsNullOrEmpty(municipioPrestador)) itemPrestador.CodMunicipio = municipioPrestador;
            else itemPrestador.CodMunicipio = TratarCampo(elEnderecoPrestador.Element(XName.Get("cMun", e.xmlns)), TipoCampo.NumeroInteiro);
            itemPrestador.Uf = TratarCampo(elEnderecoPrestador.Element(XName.Get("UF", e.xmlns)), TipoCampo.Texto);
            itemPrestador.Cep = TratarCampo(elEnderecoPrestador.Element(XName.Get("CEP", e.xmlns)), TipoCampo.NumeroInteiro, "D8", "##.###-###");
            // Email comes from TratarCampo, while the phone goes through TratarTelefone.
            itemPrestador.Telefone = TratarTelefone(telefone);
            itemPrestador.Email = TratarCampo(e.elPrestador.Element(XName.Get("email", e.xmlns)), TipoCampo.Texto);

            dsNFSeDanfe.Prestador.AddPrestadorRow(itemPrestador);
        }

        /// <summary>
        /// Adds the taker row for the second layout, or does nothing when the note has no taker
        /// element.
        /// </summary>
        private void PreencherTomadorIxviniaDataSet(ref ContextoIxviniaNFSe e)
        {
            // Returning here is what lets the caller call this method for every page without
            // checking first.
            if (e.elTomador == null) return;

            // Ixvinia_MunicipioTomador is required in the same way. Ixvinia_UFTomador may be
            // missing and then gives an empty UF.
            var municipioTomador = e.elIxviniaIdentificacao.Element(XName.Get("Ixvinia_MunicipioTomador", xmlnsHost)).Value ?? string.Empty;
            var ufTomador = e.elIxviniaIdentificacao.Element(XName.Get("Ixvinia_UFTomador", xmlnsHost))?.Value ?? string.Empty;
            var telefone = TratarCampo(e.elTomador.Element(XName.Get("fone", e.xmlns)), TipoCampo.Texto);

            // Tomador
            //
            var itemTomador = dsNFSeDanfe.Tomador.NewTomadorRow();
            itemTomador.IdNotaFiscal = e.IdNotaFiscal.ToString();
            // end must exist, and so must its endNac child, because CEP is always read from endNac
            // and cMun is read from it when no host municipality is given.
            var elEnderecoTomador = e.elTomador.Element(XName.Get("end", e.xmlns));
            var elEnderecoNac = elEnderecoTomador.Element(XName.Get("endNac", e.xmlns));
            itemTomador.RazaoSocial = TratarCampo(e.elTomador.Element(XName.Get("xNome", e.xmlns)), TipoCampo.Texto);
            if (!string.IsNullOrEmpty(CodigoTomador))
                itemTomador.RazaoSocial = itemTomador.RazaoSocial + " - (" + CodigoTomador + ")";
            // The order here is the reverse of the first layout: CNPJ is preferred, and CPF is
            // read only when no CNPJ element exists.
            if (e.elTomador.Element(XName.Get("CNPJ", e.xmlns)) != null)
                itemTomador.CNPJ_CPF = TratarCampo(e.elTomador.Element(XName.Get("CNPJ", e.xmlns)), TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##");
            else itemTomador.CNPJ_CPF = TratarCampo(e.elTomador.Element(XName.Get("CPF", e.xmlns)), TipoCampo.NumeroInteiro, "D11", "###.###.###-##");
            itemTomador.InscricaoMunicipal = TratarCampo(e.elTomador.Element(XName.Get("IM", e.xmlns)), TipoCampo.Texto);
            itemTomador.Endereco = TratarCampo(elEnderecoTomador.Element(XName.Get("xLgr", e.xmlns)), TipoCampo.Texto) + ", " +
                                   TratarCampo(elEnderecoTomador.Element(XName.Get("nro", e.xmlns)), TipoCampo.Texto);
            itemTomador.Complemento = TratarCampo(elEnderecoTomador.Element(XName.Get("xCompl", e.xmlns)), TipoCampo.Texto);
            itemTomador.Bairro = TratarCampo(elEnderecoTomador.Element(XName.Get("xBairro", e.xmlns)), TipoCampo.Texto);
            if (!string.IsNullOrEmpty(municipioTomador)) itemTomador.CodMunicipio = municipioTomador;
            else itemTomador.CodMunicipio = TratarCampo(elEnderecoNac.Element(XName.Get("cMun", e.xmlns)), TipoCampo.NumeroInteiro);
            // UF always comes from the host element Ixvinia_UFTomador, never from the address, so
            // it is empty when that element is missing.
            itemTomador.Uf = ufTomador;
            itemTomador.Cep = TratarCampo(elEnderecoNac.Element(XName.Get("CEP", e.xmlns)), TipoCampo.NumeroInteiro, "D8", "##.###-###");
            itemTomador.Email = TratarCampo(e.elTomador.Element(XName.Get("email", e.xmlns)), TipoCampo.Texto);
            // The phone read above can be null here, and it is still passed to TratarTelefone.
            itemTomador.Telefone = TratarTelefone(telefone);

            dsNFSeDanfe.Tomador.AddTomadorRow(itemTomador);
        }

        #endregion

        #endregion
    }
}
