/*
 * Reads authorized NFS-e XML in three layouts (ISSNet 2.04 under the ABRASF namespace, ISSNet 1.01
 * under the sped namespace, and WebISS 2.02) and turns each note into rows of the shared typed
 * dataset dsNFSeDanfe. Each entry point parses the XML strings and finds the note element, trying
 * the namespaced name first and then the unqualified one. It then sets tipoPagina, records the
 * note id in ListaIdNotaFiscal and calls the GerarDados helpers, which add Nota Fiscal,
 * Identificação, Prestador, Tomador, Serviço and Valores rows linked by IdNotaFiscal. Each entry
 * point ends with ProcessarNotaParaExportacao. Class state such as CodigoTomador,
 * MunicipioTomador, MunicipioPrestador, LocalPrestacao and DescricaoTributacao replaces or extends
 * what the XML holds. In WebISS the discrimination text decides how many pages to generate, and
 * each page gets its own id and its own copy of the rows.
 */
#region Using
using System;
using System.Xml;
using System.Xml.Linq;

using MelleVik.Modelo.Entidades;

using DevExpress.XtraReports.UI;


#endregion

namespace MelleVik.Danfe.Utils
{
    /// <summary>
    /// Classe para criar o PDF e ir guardando os PDFs criados para unificar
    /// </summary>
    public partial class ProcessadorRelatorioNFSe : IDisposable
    {
        #region Issnet

        /// <summary>
        /// Cliente
        /// </summary>
        private void GerarDadosTomadorIssNet(XElement nfse, ushort idNotaFiscal, string xmlnstc)
        {
            // Returns without adding any Tomador row when TomadorServico or IdentificacaoTomador
            // is missing, so the note is printed without a customer block.
            XElement elTomador = nfse.Element(XName.Get("TomadorServico", xmlnstc));
            if (elTomador == null) return;

            XElement elIdentTomador = elTomador.Element(XName.Get("IdentificacaoTomador", xmlnstc));
            if (elIdentTomador == null) return;

            // CpfCnpj, Endereco and Contato are optional here: each later use checks for null or
            // uses ?., so a missing group leaves those fields to whatever TratarCampo returns for
            // a null element.
            XElement elCpfCnpj = elIdentTomador.Element(XName.Get("CpfCnpj", xmlnstc));

            XElement elEndereco = elTomador.Element(XName.Get("Endereco", xmlnstc));
            XElement elContato = elTomador.Element(XName.Get("Contato", xmlnstc));

            DsDanfeNFSe.TomadorRow linha = dsNFSeDanfe.Tomador.NewTomadorRow();
            linha.IdNotaFiscal = idNotaFiscal.ToString();
            if (elIdentTomador != null)
                linha.InscricaoMunicipal = TratarCampo(elIdentTomador.Element(XName.Get("InscricaoMunicipal", xmlnstc)), TipoCampo.Texto);
            linha.RazaoSocial = TratarCampo(elTomador.Element(XName.Get("RazaoSocial", xmlnstc)), TipoCampo.Texto);
            // The customer code from class state is appended after the XML name. For example, with
            // RazaoSocial "Acme" and CodigoTomador " 123 ", the result is "Acme - (123)".
            if (!string.IsNullOrEmpty(CodigoTomador))
                linha.RazaoSocial += " - (" + CodigoTomador.Trim() + ")";
            if (elCpfCnpj != null)
            {
                // A Cnpj child takes precedence. Cpf is read only when Cnpj is absent, and it is
                // given the 11-digit padding format D11 and the CPF mask instead of D14 and the
                // CNPJ mask.
                if (elCpfCnpj.Element(XName.Get("Cnpj", xmlnstc)) == null)
                {
                    XElement elCpf = elCpfCnpj.Element(XName.Get("Cpf", xmlnstc));
                    linha.CNPJ_CPF = TratarCampo(elCpf, TipoCampo.NumeroInteiro, "D11", "###.###.###-##");
                }
                else
                {
                    XElement elCnpj = elCpfCnpj.Element(XName.Get("Cnpj", xmlnstc));
                    linha.CNPJ_CPF = TratarCampo(elCnpj, TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##");
                }
            }

            // The ", " separator is always inserted, even when Endereco or Numero is missing and
            // TratarCampo receives null for them.
            linha.Endereco = TratarCampo(elEndereco?.Element(XName.Get("Endereco", xmlnstc)), TipoCampo.Texto) + ", " + TratarCampo(elEndereco?.Element(XName.Get("Numero", xmlnstc)), TipoCampo.Texto);
            linha.Complemento = TratarCampo(elEndereco?.Element(XName.Get("Complemento", xmlnstc)), TipoCampo.Texto);
            linha.Bairro = TratarCampo(elEndereco?.Element(XName.Get("Bairro", xmlnstc)), TipoCampo.Texto);
            linha.Cep = TratarCampo(elEndereco?.Element(XName.Get("Cep", xmlnstc)), TipoCampo.NumeroInteiro, "D8", "##.###-###");
            // The city code is read from Cidade as an integer, but it is used only when
            // MunicipioTomador is empty. Otherwise the value from class state wins.
            var municipio = TratarCampo(elEndereco?.Element(XName.Get("Cidade", xmlnstc)), TipoCampo.NumeroInteiro);
            if (string.IsNullOrEmpty(MunicipioTomador))
                linha.CodMunicipio = municipio;
            else
                linha.CodMunicipio = MunicipioTomador;
            if (elContato != null)
            {
                // The phone goes through TratarTelefone with the raw element text rather than
                // through TratarCampo, so its formatting differs from the other fields.
                if (elContato.Element(XName.Get("Telefone", xmlnstc)) != null)
                {
                    string telefone = elContato.Element(XName.Get("Telefone", xmlnstc)).Value;
                    linha.Telefone = TratarTelefone(telefone);
                }
                linha.Email = TratarCampo(elContato.Element(XName.Get("Email", xmlnstc)), TipoCampo.Texto);
            }
            linha.Uf = TratarCampo(elEndereco?.Element(XName.Get("Estado", xmlnstc)), TipoCampo.Texto);

            // The row is added only after every field is set. Fields skipped because their element
            // was missing keep the row's default.
            dsNFSeDanfe.Tomador.AddTomadorRow(linha);
        }

        /// <summary>
        /// Servicos/Valores
        /// </summary>
        private void GerarDadosServicoIssNet(XElement nfse, ushort idNotaFiscal, string xmlnstc, TipoPagina tipoPagina)
        {
            // Returns before creating any row when either Servico or Servico/Valores is missing,
            // so neither a Servico row nor a Valores row exists for that note.
            XElement elServico = nfse.Element(XName.Get("Servico", xmlnstc));
            XElement elValores = elServico?.Element(XName.Get("Valores", xmlnstc));


            if (elServico == null || elValores == null) return;

            DsDanfeNFSe.ServicoRow linha = dsNFSeDanfe.Servico.NewServicoRow();
            linha.IdNotaFiscal = idNotaFiscal.ToString();
            // IdServico reuses the note id, giving one service per note. It is the key that ties
            // the Valores row built next to this Servico row.
            linha.IdServico = idNotaFiscal.ToString();

            linha.ItemListaServico = TratarCampo(elServico.Element(XName.Get("ItemListaServico", xmlnstc)), TipoCampo.Texto);
            // The tax description comes from class state, not from the XML.
            linha.DescricaoTributacao = DescricaoTributacao;
            linha.Discriminacao = TratarCampo(elServico.Element(XName.Get("Discriminacao", xmlnstc)), TipoCampo.Texto);
            linha.CodCnae = TratarCampo(elServico.Element(XName.Get("CodigoCnae", xmlnstc)), TipoCampo.Texto);
            linha.CodigoTributacaoMunicipio = TratarCampo(elServico.Element(XName.Get("CodigoTributacaoMunicipio", xmlnstc)), TipoCampo.NumeroInteiro);
            var codigoMunicipio = TratarCampo(elServico.Element(XName.Get("MunicipioPrestacaoServico", xmlnstc)), TipoCampo.NumeroInteiro);
            // LocalPrestacao, when set, replaces the place-of-service code read from
            // MunicipioPrestacaoServico.
            if (string.IsNullOrEmpty(LocalPrestacao))
                linha.CodigoMunicipio = codigoMunicipio;
            else
                linha.CodigoMunicipio = LocalPrestacao;

            dsNFSeDanfe.Servico.AddServicoRow(linha);

            // Called after the Servico row is added, passing the same IdServico so the Valores row
            // links to it.
            this.GerarDadosValoresServicoIssNet(elValores, linha.IdServico, idNotaFiscal, xmlnstc, tipoPagina);
        }

        /// <summary>
        /// Valores do Serviço
        /// </summary>
        private void GerarDadosValoresServicoIssNet(XElement elValores, string idServico, ushort idNotaFiscal, string xmlnstc, TipoPagina tipoPagina)
        {
            // Builds the single Valores row of a service. Every money field except Aliquota
            // follows a two-step pattern: first the value formatted with N2 (two decimals), then
            // the same field prefixed with "R$ ".
            DsDanfeNFSe.ValoresRow linha = dsNFSeDanfe.Valores.NewValoresRow();
            linha.IdNotaFiscal = idNotaFiscal.ToString();
            linha.IdServico = idServico;

            // When tipoPagina is not Normal, both steps yield textoAsterisco, so the amounts are
            // hidden on that page and no "R$ " is added to the asterisks.
            linha.ValorCofins = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("ValorCofins", xmlnstc)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            linha.ValorCofins = tipoPagina == TipoPagina.Normal ? "R$ " + linha.ValorCofins : textoAsterisco;
            linha.ValorCsll = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("ValorCsll", xmlnstc)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            linha.ValorCsll = tipoPagina == TipoPagina.Normal ? "R$ " + linha.ValorCsll : textoAsterisco;
            linha.ValorDeducoes = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("ValorDeducoes", xmlnstc)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            linha.ValorDeducoes = tipoPagina == TipoPagina.Normal ? "R$ " + linha.ValorDeducoes : textoAsterisco;
            // IssRetido is the only field read regardless of tipoPagina. It keeps the raw integer
            // code, and a "0" in the XML is rewritten to "2" before printing.
            linha.IssRetido = TratarCampo(elValores.Element(XName.Get("IssRetido", xmlnstc)), TipoCampo.NumeroInteiro);
            if (linha.IssRetido.Equals("0"))
                linha.IssRetido = "2";
            linha.ValorInss = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("ValorInss", xmlnstc)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            linha.ValorInss = tipoPagina == TipoPagina.Normal ? "R$ " + linha.ValorInss : textoAsterisco;
            linha.ValorIr = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("ValorIr", xmlnstc)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            linha.ValorIr = tipoPagina == TipoPagina.Normal ? "R$ " + linha.ValorIr : textoAsterisco;
            linha.ValorIssRetido = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("ValorIssRetido", xmlnstc)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            linha.ValorIssRetido = tipoPagina == TipoPagina.Normal ? "R$ " + linha.ValorIssRetido : textoAsterisco;
            linha.ValorLiquidoNfse = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("ValorLiquidoNfse", xmlnstc)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            linha.ValorLiquidoNfse = tipoPagina == TipoPagina.Normal ? "R$ " + linha.ValorLiquidoNfse : textoAsterisco;
            linha.ValorIss = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("ValorIss", xmlnstc)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            linha.ValorIss = tipoPagina == TipoPagina.Normal ? "R$ " + linha.ValorIss : textoAsterisco;
            linha.ValorPis = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("ValorPis", xmlnstc)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            linha.ValorPis = tipoPagina == TipoPagina.Normal ? "R$ " + linha.ValorPis : textoAsterisco;
            linha.ValorServicos = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("ValorServicos", xmlnstc)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            linha.ValorServicos = tipoPagina == TipoPagina.Normal ? "R$ " + linha.ValorServicos : textoAsterisco;
            linha.DescontoCondicionado = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("DescontoCondicionado", xmlnstc)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            linha.DescontoCondicionado = tipoPagina == TipoPagina.Normal ? "R$ " + linha.DescontoCondicionado : textoAsterisco;
            linha.DescontoIncondicionado = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("DescontoIncondicionado", xmlnstc)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            linha.DescontoIncondicionado = tipoPagina == TipoPagina.Normal ? "R$ " + linha.DescontoIncondicionado : textoAsterisco;
            linha.BaseCalculo = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("BaseCalculo", xmlnstc)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            linha.BaseCalculo = tipoPagina == TipoPagina.Normal ? "R$ " + linha.BaseCalculo : textoAsterisco;
            // Aliquota is masked like the others on non-Normal pages but is never given the "R$ "
            // prefix.
            linha.Aliquota = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("Aliquota", xmlnstc)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            linha.OutrasRetencoes = tipoPagina == TipoPagina.Normal ? TratarCampo(elValores.Element(XName.Get("OutrasRetencoes", xmlnstc)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            linha.OutrasRetencoes = tipoPagina == TipoPagina.Normal ? "R$ " + linha.OutrasRetencoes : textoAsterisco;

            dsNFSeDanfe.Valores.AddValoresRow(linha);
        }

        /// <summary>
        /// Processar para versao 2.04 para o ISSNet
        /// </summary>
        private bool ProcessarImpressaoIssNetV204(string xmlAutorizado, string xmlUnificado)
        {

            // Starts with the ABRASF namespace. This is switched to an empty string below when the
            // document uses unqualified names.
            var xmlns = "http://www.abrasf.org.br/nfse.xsd";

            // xmlAutorizado carries the authorized note. xmlUnificado is the merged document whose
            // root holds the Ixvinia_* elements in the xmlnsHost namespace.
            XDocument xmlNfeProc = XDocument.Parse(xmlAutorizado);
            XDocument xml = XDocument.Parse(xmlUnificado);

            var root = xml.Root;

            XElement elNfse = ObterDataSetIssNetV204(xmlNfeProc);
            if (elNfse == null)
                return false;

            //Montado pelo Unificador
            var elIdent = root.Element(XName.Get("Ixvinia_Identificacao", xmlnsHost));
            var elItensNfse = root.Element(XName.Get("Ixvinia_ItensServico", xmlnsHost));
            var elVencimentos = root.Element(XName.Get("Ixvinia_Cobranca", xmlnsHost));

            var elInfNfse = elNfse.Element(XName.Get("InfNfse", xmlns));
            var elAdicional = root?.Element(XName.Get("Ixvinia_DadosAdicionais", xmlnsHost))?.Value;

            // If InfNfse is not found under the ABRASF namespace, the unqualified name is tried.
            // When that works, xmlns becomes empty so every later lookup and every helper called
            // below reads unqualified names.
            if (elInfNfse == null)
            {
                elInfNfse = elNfse.Element(XName.Get("InfNfse"));

                if (elInfNfse == null)
                    throw new ApplicationException("Não encontrado elemento InfNfse para impressão");

                xmlns = String.Empty;
            }

            // Each lookup tries xmlns first and then the unqualified name. The ?. chain lets a
            // missing parent produce null instead of throwing.
            var elDeclaracaoPrestacaoServico = elInfNfse.Element(XName.Get("DeclaracaoPrestacaoServico", xmlns));
            if (elDeclaracaoPrestacaoServico == null)
                elDeclaracaoPrestacaoServico = elInfNfse.Element(XName.Get("DeclaracaoPrestacaoServico"));

            var elInfDecPrestacao = elDeclaracaoPrestacaoServico?.Element(XName.Get("InfDeclaracaoPrestacaoServico", xmlns));
            if (elInfDecPrestacao == null)
                elInfDecPrestacao = elDeclaracaoPrestacaoServico?.Element(XName.Get("InfDeclaracaoPrestacaoServico"));

            var elServico = elInfDecPrestacao?.Element(XName.Get("Servico", xmlns));
            if (elServico == null)
                elServico = elInfDecPrestacao?.Element(XName.Get("Servico"));

            var elRps = elInfDecPrestacao?.Element(XName.Get("Rps", xmlns));
            if (elRps == null)
                elRps = elInfDecPrestacao?.Element(XName.Get("Rps"));

            var elTomadorServico = elInfDecPrestacao?.Element(XName.Get("TomadorServico", xmlns));
            if (elTomadorServico == null)
                elTomadorServico = elInfDecPrestacao?.Element(XName.Get("TomadorServico"));

            var elIdentificacaoRps = elRps?.Element(XName.Get("IdentificacaoRps", xmlns));
            if (elIdentificacaoRps == null)
                elIdentificacaoRps = elRps?.Element(XName.Get("IdentificacaoRps"));

            var elValores = elServico?.Element(XName.Get("Valores", xmlns));
            if (elValores == null)
                elValores = elServico?.Element(XName.Get("Valores"));

            var elContato = elTomadorServico?.Element(XName.Get("Contato", xmlns));

            // ISSNet 2.04 prints a single page, so the note always gets id 1 and tipoPagina
            // Normal.
            ushort idNotaFiscal = 1;
            if (elNfse != null)
            {
                this.tipoPagina = TipoPagina.Normal;

                ListaIdNotaFiscal.Add(idNotaFiscal);

                decimal aliquota = 0;
                // The helpers run in order: note identification, provider, customer, service, then
                // the cancellation marker, all under the same id.
                this.GerarDadosNotaFiscalIssNetV204(elInfNfse, elInfDecPrestacao, elDeclaracaoPrestacaoServico, idNotaFiscal, 1, xmlns, ref aliquota);

                this.GerarDadosPrestadorIssNetV204(elInfNfse, idNotaFiscal, xmlns);

                this.GerarDadosTomadorIssNetv204(elInfNfse, elInfDecPrestacao, idNotaFiscal, xmlns);

                this.GerarDadosServicoIssNetv204(elInfNfse, elInfDecPrestacao, idNotaFiscal, xmlns, this.tipoPagina);
                this.GerarDadosNFSeCancelada(idNotaFiscal);
            }

            // The Valores row for this layout is built here from Servico/Valores rather than by
            // GerarDadosValoresServicoIssNet. CarregarDadosValoresServicoIssNet fills the ref
            // strings, also receiving the Ixvinia_Identificacao element of the merged document.
            if (elValores != null)
            {
                DsDanfeNFSe.ValoresRow linha = dsNFSeDanfe.Valores.NewValoresRow();
                linha.IdNotaFiscal = idNotaFiscal.ToString();
                linha.IdServico = idNotaFiscal.ToString();

                // The locals start as empty strings because ref arguments must be definitely
                // assigned. Any value the loader does not set is written to the row as empty.
                string valorCofins = string.Empty, valorCsll = string.Empty, valorDeducoes = string.Empty, valorInss = string.Empty,
                    valorIr = string.Empty, valorIssRetido = string.Empty, valorLiquidoNfse = string.Empty, valorIss = string.Empty,
                    aliquotaServico = string.Empty, valorPis = string.Empty, valorServicos = string.Empty, descontoCondicionado = string.Empty,
                    descontoIncondicionado = string.Empty, baseCalculo = string.Empty, outrasRetencoes = string.Empty, issRetido = string.Empty;

                CarregarDadosValoresServicoIssNet(
                    elValores, 
                    linha.IdServico, 
                    idNotaFiscal,
                    xmlns, 
                    xmlnsHost, 
                    elIdent,
                    ref valorCofins,
                    ref valorCsll,
                    ref valorDeducoes,
                    ref valorInss,
                    ref valorIr,
                    ref valorIssRetido,
                    ref valorLiquidoNfse,
                    ref valorIss,
                    ref aliquotaServico,
                    ref valorPis,
                    ref valorServicos,
                    ref descontoCondicionado,
                    ref descontoIncondicionado,
                    ref baseCalculo,
                    ref outrasRetencoes,
                    ref issRetido);

                linha.ValorCofins = valorCofins;
                linha.ValorCsll = valorCsll;
                linha.ValorDeducoes = valorDeducoes;
                linha.ValorInss = valorInss;
                linha.ValorIr = valorIr;
                linha.ValorIssRetido = valorIssRetido;
                linha.ValorLiquidoNfse = valorLiquidoNfse;
                linha.ValorIss = valorIss;
                linha.Aliquota = aliquotaServico;
                linha.ValorPis = valorPis;
                linha.ValorServicos = valorServicos;
                linha.DescontoCondicionado = descontoCondicionado;
                linha.DescontoIncondicionado = descontoIncondicionado;
                linha.BaseCalculo = baseCalculo;
                linha.OutrasRetencoes = outrasRetencoes;
                linha.IssRetido = issRetido;

                dsNFSeDanfe.Valores.AddValoresRow(linha);
            }

            // Runs only after all rows for the note have been added.
            ProcessarNotaParaExportacao();
            return true;
        }

        /// <summary>
        /// Obter o elemento que contem os dados da Nfse
        /// </summary>
        private XElement ObterDataSetIssNetV204(XDocument xml)
        {
            // Looks for Nfse under the ABRASF namespace, then unqualified. If neither is a child
            // of the root, the root itself is returned, so documents whose root is already Nfse
            // are accepted.
            var xmlns = "http://www.abrasf.org.br/nfse.xsd";

            XElement xmlNfeProc = xml.Root;

            XElement elNfse = xmlNfeProc.Element(XName.Get("Nfse", xmlns));
            if (elNfse == null)
                elNfse = xmlNfeProc.Element(XName.Get("Nfse"));

            if (elNfse == null)
                elNfse = xmlNfeProc;

            //Obrigatório possuir o elemento Nfse
            if (elNfse == null)
                throw new ApplicationException("Não encontrado o elemento Nfse para impressao");

            return elNfse;
        }

        /// <summary>
        /// Processar para versao 1.01 para o ISSNet
        /// </summary>
        private bool ProcessarImpressaoIssNetV101(string xmlAutorizado, string xmlUnificado)
        {
            // ISSNet 1.01 uses the sped namespace. Most lookups below go through GetElement with
            // this namespace.
            var xmlns = "http://www.sped.fazenda.gov.br/nfse";

            XDocument xmlNfeProc = XDocument.Parse(xmlAutorizado);
            XElement xmlroot = xmlNfeProc.Root;

            XDocument xmlNfeUnificado = XDocument.Parse(xmlUnificado);
            var rootUnificado = xmlNfeUnificado.Root;

            // If the root has no NFSe child, the root itself is treated as the NFSe element.
            XElement elNfse = xmlroot.Element(XName.Get("NFSe", xmlns));
            if (elNfse == null)
            {
                elNfse = xmlroot;
            }

            if (elNfse == null)
                throw new ApplicationException("Não encontrado o elemento NFSe para impressão");

            XElement elNode = elNfse;
            if (elNode == null)
                return false;

            // infNFSe, DPS, infDPS, prest, toma, serv and the valores under infDPS are required,
            // and each one missing throws an ApplicationException naming it. emit, cServ,
            // infoCompl and the valores under infNFSe may be null.
            XElement elInfNfse = GetElement("infNFSe", elNode, xmlns);
            if (elInfNfse == null)
                throw new ApplicationException("Não encontrado elemento InfNfse para impressão");

            XElement elEmit = GetElement("emit", elInfNfse, xmlns);

            XElement elDPS = GetElement("DPS", elInfNfse, xmlns);
            if (elDPS == null)
                throw new ApplicationException("Não encontrado elemento DPS para impressão");

            XElement elInfDPS = GetElement("infDPS", elDPS, xmlns);
            if (elInfDPS == null)
                throw new ApplicationException("Não encontrado elemento InfDPS para impressão");

            XElement elPrest = GetElement("prest", elInfDPS, xmlns);
            if (elPrest == null)
                throw new ApplicationException("Não encontrado o elemento prest para impressão");

            XElement elregTrib = GetElement("regTrib", elPrest, xmlns);

            XElement elToma = GetElement("toma", elInfDPS, xmlns);
            if (elToma == null)
                throw new ApplicationException("Não encontrado elemento toma para impressão");

            XElement elServ = GetElement("serv", elInfDPS, xmlns);
            if (elServ == null)
                throw new ApplicationException("Não encontrado o elemento serv para impressão");

            XElement elCserv = GetElement("cServ", elServ, xmlns);
            XElement elinfoCompl = GetElement("infoCompl", elServ, xmlns);

            // Two different valores elements are used: the one under infDPS feeds the service row,
            // and the one under infNFSe feeds the Valores row built further below.
            XElement elValoresDPS = GetElement("valores", elInfDPS, xmlns);
            if (elValoresDPS == null)
                throw new ApplicationException("Não encontrado o elemento valores para impressão");

            XElement elIBSCBS = GetElement("IBSCBS", elInfDPS, xmlns);
            XElement elValoresNFSe = GetElement("valores", elInfNfse, xmlns);


            XElement elIxviniaIdentificacao = GetElement("Ixvinia_Identificacao", rootUnificado, xmlnsHost);
            XElement elDadosPrestador = GetElement("Ixvinia_Prestador", elIxviniaIdentificacao, xmlnsHost);
            // Ixvinia_* elements come from the merged document built by the issuing system, in
            // the xmlnsHost namespace, not from the authorized XML.
            XElement elIxviniaItens = GetElement("Ixvinia_ItensServico", rootUnificado, xmlnsHost);
            XElement elIxviniaVencimentos = GetElement("Ixvinia_Cobranca", rootUnificado, xmlnsHost);
            // Retained taxes come from Ixvinia_Identificacao in the merged document. They are
            // passed to the values loader in the position where the 2.04 path passes the
            // identification element.
            XElement elImpostosRetidos = GetElement("Ixvinia_ImpostosRetidos", elIxviniaIdentificacao, xmlnsHost);

            ushort idNotaFiscal = 1;
            if (elNode != null)
            {
                this.tipoPagina = TipoPagina.Normal;
                ListaIdNotaFiscal.Add(idNotaFiscal);
                decimal aliquota = 0;
                // The rate is computed by the note helper and handed by ref to
                // GerarDadosServicoIssNetv101 below. The note helper must therefore run before the
                // service helper.
                this.GerarDadosNotaFiscalIssNetV101(elEmit, elInfDPS, idNotaFiscal, 1, xmlns, ref aliquota);

                // The provider block merges three sources: emit from the authorized note, prest
                // from the DPS, and Ixvinia_Prestador from the merged document.
                this.GerarDadosPrestadorIssNetV101(elEmit, elPrest, elDadosPrestador, idNotaFiscal, xmlns);

                this.GerarDadosTomadorIssNetv101(elinfoCompl, elToma, idNotaFiscal, xmlns);

                this.GerarDadosServicoIssNetv101(elCserv, elValoresDPS, elinfoCompl, idNotaFiscal, xmlns, this.tipoPagina, aliquota);
                this.GerarDadosNFSeCancelada(idNotaFiscal);
            }
            // Billing rows are added only when the merged document has Ixvinia_Cobranca.
            if (elIxviniaVencimentos != null)
            {
                this.GerarDadosFaturaIssNetV101(elIxviniaVencimentos, idNotaFiscal);
            }

            // When infNFSe has no valores child, no Valores row is added for this note.
            if (elValoresNFSe != null)
            {
                DsDanfeNFSe.ValoresRow linha = dsNFSeDanfe.Valores.NewValoresRow();
                linha.IdNotaFiscal = idNotaFiscal.ToString();
                linha.IdServico = idNotaFiscal.ToString();

                string valorCofins = string.Empty, valorCsll = string.Empty, valorDeducoes = string.Empty, valorInss = string.Empty,
                    valorIr = string.Empty, valorIssRetido = string.Empty, valorLiquidoNfse = string.Empty, valorIss = string.Empty,
                    aliquotaServico = string.Empty, valorPis = string.Empty, valorServicos = string.Empty, descontoCondicionado = string.Empty,
                    descontoIncondicionado = string.Empty, baseCalculo = string.Empty, outrasRetencoes = string.Empty, issRetido = string.Empty;

                CarregarDadosValoresServicoIssNet(
                    elValoresNFSe,
                    linha.IdServico,
                    idNotaFiscal,
                    xmlns,
                    xmlnsHost,
                    elImpostosRetidos,
                    ref valorCofins,
                    ref valorCsll,
                    ref valorDeducoes,
                    ref valorInss,
                    ref valorIr,
                    ref valorIssRetido,
                    ref valorLiquidoNfse,
                    ref valorIss,
                    ref aliquotaServico,
                    ref valorPis,
                    ref valorServicos,
                    ref descontoCondicionado,
                    ref descontoIncondicionado,
                    ref baseCalculo,
                    ref outrasRetencoes,
                    ref issRetido);

                linha.ValorCofins = valorCofins;
                linha.ValorCsll = valorCsll;
                linha.ValorDeducoes = valorDeducoes;
                linha.ValorInss = valorInss;
                linha.ValorIr = valorIr;
                linha.ValorIssRetido = valorIssRetido;
                linha.ValorLiquidoNfse = valorLiquidoNfse;
                linha.ValorIss = valorIss;
                linha.Aliquota = aliquotaServico;
                linha.ValorPis = valorPis;
                linha.ValorServicos = valorServicos;
                linha.DescontoCondicionado = descontoCondicionado;
                linha.DescontoIncondicionado = descontoIncondicionado;
                linha.BaseCalculo = baseCalculo;
                linha.OutrasRetencoes = outrasRetencoes;
                linha.IssRetido = issRetido;

                dsNFSeDanfe.Valores.AddValoresRow(linha);
            }

            ProcessarNotaParaExportacao();
            return true;
        }

        #endregion

        #region WebISS

        /// <summary>
        /// Processar para versao 2.02 do xsd
        /// </summary>
        private bool ProcessarImpressaoWebIssV202(string _arquivoXml)
        {

            // WebISS 2.02 takes only the authorized XML, and there is no merged document.
            XDocument xmlNfeProc = XDocument.Parse(_arquivoXml);
            XElement xmlroot = xmlNfeProc.Root;

            ushort idNotaFiscal = 1;
            if (xmlroot != null)
                this.AdicionarNotaWebIssV202(xmlroot, idNotaFiscal);

            ProcessarNotaParaExportacao();
            return true;
        }

        /// <summary>
        /// Adiciona a nota e as páginas de continuação
        /// </summary>
        /// <param name="dsXml"> TAG: "CompNFSe" </param>
        private void AdicionarNotaWebIssV202(XElement dsXml, ushort idNotaFiscal)
        {
            // Pages start as Normal. When the text spans more than one page, this is switched to
            // Ultima further below.
            this.tipoPagina = TipoPagina.Normal;

            var xmlns = "http://www.abrasf.org.br/nfse.xsd";
            XElement infNfseI = null;

            XElement NfseI = dsXml.Element(XName.Get("CompNfse", xmlns));

            if (NfseI == null)
                NfseI = dsXml.Element(XName.Get("CompNfse", xmlns));

            if (NfseI != null)
            {
                // The InfNfse search tries these paths in order: CompNfse/Nfse/InfNfse,
                // CompNfse/InfNfse, InfNfse directly under the root with the namespace, and
                // finally unqualified InfNfse under the root. If none is found, an
                // ApplicationException is thrown.
                XElement xEleTmp = NfseI.Element(XName.Get("Nfse", xmlns));
                if (xEleTmp == null)
                {
                    xEleTmp = NfseI.Element(XName.Get("InfNfse", xmlns));
                    if (xEleTmp != null)
                        infNfseI = xEleTmp;
                }
                else
                    infNfseI = xEleTmp.Element(XName.Get("InfNfse", xmlns));
            }

            if (infNfseI == null)
                infNfseI = dsXml.Element(XName.Get("InfNfse", xmlns));

            if (infNfseI == null)
            {
                infNfseI = dsXml.Element(XName.Get("InfNfse"));

                if (infNfseI == null)
                    throw new ApplicationException("Xml não contém elementos de nota para Impressão!");
            }


            // DeclaracaoPrestacaoServico is required. Its absence throws the same exception as a
            // missing InfNfse.
            XElement eledeclaracao = infNfseI.Element(XName.Get("DeclaracaoPrestacaoServico", xmlns));
            if (eledeclaracao == null)
                eledeclaracao = infNfseI.Element(XName.Get("DeclaracaoPrestacaoServico"));

            if (eledeclaracao == null)
                throw new ApplicationException("Xml não contém elementos de nota para Impressão!");

            XElement elInfDeclaracao = eledeclaracao?.Element(XName.Get("InfDeclaracaoPrestacaoServico", xmlns));
            XElement elservico = elInfDeclaracao?.Element(XName.Get("Servico", xmlns));

            var textoDiscriminacao = string.Empty;
            if (elservico != null)
                textoDiscriminacao = TratarCampo(elservico.Element(XName.Get("Discriminacao", xmlns)), TipoCampo.Texto);
            // OutrasInformacoes is appended to the discrimination after a newline. The combined
            // text drives both the page count and the description rows.
            var textoAdicional = TratarCampo(infNfseI.Element(XName.Get("OutrasInformacoes", xmlns)), TipoCampo.Texto);

            if (!string.IsNullOrEmpty(textoAdicional))
                textoDiscriminacao += "\n" + textoAdicional;

            // The page count is computed only when Servico exists. Otherwise it stays 0, the
            // extra-page loop does not run, and only the first page is generated.
            int totalPaginas = 0;
            if (elservico != null)
                totalPaginas = this.ObterTotalPaginas(textoDiscriminacao);

            // With 3 pages, pages 1 and 2 are generated with Ultima and only page 3 (set in the
            // loop when x == totalPaginas) with Normal. With one page, the only page stays Normal.
            if (totalPaginas > 1)
                this.tipoPagina = TipoPagina.Ultima;

            this.ListaIdNotaFiscal.Add(idNotaFiscal);

            this.GerarDadosNotaFiscalWebIssV202(infNfseI, eledeclaracao, idNotaFiscal, 1, xmlns);
            this.GerarDadosPrestadorWebIssV202(infNfseI, idNotaFiscal, xmlns);
            this.GerarDadosTomadorWebIssV202(eledeclaracao, idNotaFiscal, xmlns);
            this.GerarDadosServicoWebIssV202(infNfseI, eledeclaracao, idNotaFiscal, xmlns, this.tipoPagina);
            this.GerarDadosNFSeCancelada(idNotaFiscal);
            // The description rows are added once, under the first page's id. The continuation
            // pages receive only the per-page blocks.
            this.GerarDadosDescricaoServico(textoDiscriminacao, idNotaFiscal);

            // Continuation pages get consecutive ids (2, 3, …) and pass x as the page number.
            // Every page repeats the note, provider, customer, service and cancellation rows.
            for (int x = 2; x <= totalPaginas; x++)
            {
                idNotaFiscal++;
                this.ListaIdNotaFiscal.Add(idNotaFiscal);
                if (x == totalPaginas)
                    this.tipoPagina = TipoPagina.Normal;

                this.GerarDadosNotaFiscalWebIssV202(infNfseI, eledeclaracao, idNotaFiscal, x, xmlns);
                this.GerarDadosPrestadorWebIssV202(infNfseI, idNotaFiscal, xmlns);
                this.GerarDadosTomadorWebIssV202(eledeclaracao, idNotaFiscal, xmlns);
                this.GerarDadosServicoWebIssV202(infNfseI, eledeclaracao, idNotaFiscal, xmlns, this.tipoPagina);
                this.GerarDadosNFSeCancelada(idNotaFiscal);
            }

            // Runs after every page's rows exist and receives the final page count.
            this.CorrigirItensNota(totalPaginas);
        }

        /// <summary>
        /// Adds nothing when elNfse is null or when InfDeclaracaoPrestacaoServico or Rps is
        /// missing. In those cases neither the NotaFiscal row nor the IdentificacaoNF row is
        /// created. elDeclaracao is read without a null check, and the caller guarantees it by
        /// throwing first.
        /// </summary>
        private void GerarDadosNotaFiscalWebIssV202(XElement elNfse, XElement elDeclaracao, ushort idNotaFiscal, int pagina, string xmlns)
        {
            if (elNfse == null)
                return;

            XElement elInfDeclaracao = elDeclaracao.Element(XName.Get("InfDeclaracaoPrestacaoServico", xmlns));
            if (elInfDeclaracao == null)
                elInfDeclaracao = elDeclaracao.Element(XName.Get("InfDeclaracaoPrestacaoServico"));

            if (elInfDeclaracao == null)
                return;

            XElement elrps = elInfDeclaracao?.Element(XName.Get("Rps", xmlns));
            if (elrps == null)
                elrps = elInfDeclaracao?.Element(XName.Get("Rps"));

            if(elrps == null)
                return;
             
            DsDanfeNFSe.NotaFiscalRow linhaPessoa = dsNFSeDanfe.NotaFiscal.NewNotaFiscalRow();
            linhaPessoa.IdNotaFiscal = idNotaFiscal.ToString();
            // TotalPaginas is left empty and Pagina is whatever the caller passes.
            linhaPessoa.TotalPaginas = string.Empty;
            linhaPessoa.Pagina = pagina.ToString();

            dsNFSeDanfe.NotaFiscal.AddNotaFiscalRow(linhaPessoa);


            DsDanfeNFSe.IdentificacaoNFRow linhaIdentificacao = dsNFSeDanfe.IdentificacaoNF.NewIdentificacaoNFRow();
            linhaIdentificacao.IdNotaFiscal = idNotaFiscal.ToString();

            // The first four characters of Numero are dropped, and the rest is parsed as an
            // integer. A value shorter than four characters makes Substring throw
            // ArgumentOutOfRangeException.
            string numero = TratarCampo(elNfse.Element(XName.Get("Numero", xmlns)), TipoCampo.NumeroInteiro);
            numero = numero.Substring(4, numero.Length - 4);

            int num;
            Int32.TryParse(numero, out num);

            // The "#" pattern prints no leading zeros, and a zero prints as empty. For example,
            // "201900000123" becomes "00000123", then 123, then "123", while an unparseable
            // remainder leaves num at 0 and an empty Numero.
            linhaIdentificacao.Numero = num.ToString("###########");
            linhaIdentificacao.CodigoVerificacao = TratarCampo(elNfse.Element(XName.Get("CodigoVerificacao", xmlns)), TipoCampo.Texto);
            linhaIdentificacao.DataEmissao = TratarCampo(elNfse.Element(XName.Get("DataEmissao", xmlns)), TipoCampo.Data, "dd/MM/yyyy");

            linhaIdentificacao.RegimeEspecialTributacao = TratarCampo(elInfDeclaracao?.Element(XName.Get("RegimeEspecialTributacao", xmlns)), TipoCampo.Texto);
            linhaIdentificacao.OptanteSimplesNacional = TratarCampo(elInfDeclaracao?.Element(XName.Get("OptanteSimplesNacional", xmlns)), TipoCampo.NumeroInteiro);
            // IncentivadorCultural is filled from the IncentivoFiscal element.
            linhaIdentificacao.IncentivadorCultural = TratarCampo(elInfDeclaracao?.Element(XName.Get("IncentivoFiscal", xmlns)), TipoCampo.NumeroInteiro);


            XElement elIdentRps = elrps?.Element(XName.Get("IdentificacaoRps", xmlns));
            if (elIdentRps != null)
            {
                linhaIdentificacao.NumeroRps = TratarCampo(elIdentRps.Element(XName.Get("Numero", xmlns)), TipoCampo.NumeroInteiro);
                linhaIdentificacao.Serie = TratarCampo(elIdentRps.Element(XName.Get("Serie", xmlns)), TipoCampo.Texto);
                linhaIdentificacao.Tipo = TratarCampo(elIdentRps.Element(XName.Get("Tipo", xmlns)), TipoCampo.NumeroInteiro);
            }

            // Competencia is parsed with DateTime.TryParse in the current culture and shown as a
            // two-digit month, a slash and the year. An empty or unparseable value becomes an
            // empty string.
            var competencia = TratarCampo(elrps?.Element(XName.Get("Competencia", xmlns)), TipoCampo.Texto);
            if (DateTime.TryParse(competencia, out var dataCompetencia))
                linhaIdentificacao.Competencia = $"{dataCompetencia.Month:00}/{dataCompetencia.Year}";
            else
                linhaIdentificacao.Competencia = string.Empty;

            linhaIdentificacao.OutrasInformacoes = TratarCampo(elNfse.Element(XName.Get("OutrasInformacoes", xmlns)), TipoCampo.Texto);

            dsNFSeDanfe.IdentificacaoNF.AddIdentificacaoNFRow(linhaIdentificacao);
        }

        /// <summary>
        /// Only elInfNfse is checked for null. A missing PrestadorServico, IdentificacaoPrestador,
        /// CpfCnpj or Endereco makes the chained Element calls throw NullReferenceException.
        /// </summary>
        private void GerarDadosPrestadorWebIssV202(XElement elInfNfse, ushort idNotaFiscal, string xmlns)
        {
            if (elInfNfse == null)
                return;

            XElement elPrestador = elInfNfse.Element(XName.Get("PrestadorServico", xmlns));
            XElement elIdent = elPrestador.Element(XName.Get("IdentificacaoPrestador", xmlns));
            XElement elCpfCnpj = elIdent.Element(XName.Get("CpfCnpj", xmlns));
            XElement elCnpj = elCpfCnpj.Element(XName.Get("Cnpj", xmlns));
            XElement elEndereco = elPrestador.Element(XName.Get("Endereco", xmlns));
            XElement elContato = elPrestador.Element(XName.Get("Contato", xmlns));

            DsDanfeNFSe.PrestadorRow linha = dsNFSeDanfe.Prestador.NewPrestadorRow();
            linha.IdNotaFiscal = idNotaFiscal.ToString();
            // The logo comes from the UmEmitente object, not from the XML.
            linha.Imagem = UmEmitente.Logotipo;
            linha.RazaoSocial = TratarCampo(elPrestador.Element(XName.Get("RazaoSocial", xmlns)), TipoCampo.Texto);
            linha.NomeFantasia = TratarCampo(elPrestador.Element(XName.Get("NomeFantasia", xmlns)), TipoCampo.Texto);
            // Only Cnpj is read for the provider, with D14 padding and the CNPJ mask. There is no
            // Cpf branch here, unlike the ISSNet customer code.
            linha.Cnpj = TratarCampo(elCnpj, TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##");
            linha.InscricaoMunicipal = TratarCampo(elIdent.Element(XName.Get("InscricaoMunicipal", xmlns)), TipoCampo.NumeroInteiro);
            linha.Endereco = TratarCampo(elEndereco.Element(XName.Get("Endereco", xmlns)), TipoCampo.Texto) + ", " + TratarCampo(elEndereco.Element(XName.Get("Numero", xmlns)), TipoCampo.Texto);
            linha.Complemento = TratarCampo(elEndereco.Element(XName.Get("Complemento", xmlns)), TipoCampo.Texto);
            linha.Bairro = TratarCampo(elEndereco.Element(XName.Get("Bairro", xmlns)), TipoCampo.Texto);
            linha.Cep = TratarCampo(elEndereco.Element(XName.Get("Cep", xmlns)), TipoCampo.NumeroInteiro, "D8", "##.###-###");
            var municipio = TratarCampo(elEndereco.Element(XName.Get("CodigoMunicipio", xmlns)), TipoCampo.NumeroInteiro);
            // MunicipioPrestador, when set, replaces the CodigoMunicipio read from the address.
            if (string.IsNullOrEmpty(MunicipioPrestador))
                linha.CodMunicipio = municipio;
            else
                linha.CodMunicipio = MunicipioPrestador;
            linha.Uf = TratarCampo(elEndereco.Element(XName.Get("Uf", xmlns)), TipoCampo.Texto);

            if (elContato != null)
            {
                if (elContato.Element(XName.Get("Telefone", xmlns)) != null)
                {
                    string telefone = elContato.Element(XName.Get("Telefone", xmlns)).Value;
                    linha.Telefone = TratarTelefone(telefone);
                }
                // Email is set only when the element exists. Otherwise the row keeps its default
                // value for that column.
                if (elContato.Element(XName.Get("Email", xmlns)) != null)
                    linha.Email = TratarCampo(elContato.Element(XName.Get("Email", xmlns)), TipoCampo.Texto);
            }

            dsNFSeDanfe.Prestador.AddPrestadorRow(linha);
        }


        #endregion
    }
}
