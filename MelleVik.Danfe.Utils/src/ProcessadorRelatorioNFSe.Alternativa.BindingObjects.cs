/*
 * Fills the tables of the dsNFSeDanfe dataset from NFSe XML so the report can bind to them, with
 * each row keyed by IdNotaFiscal. One group of methods walks the Nfse element itself and looks up
 * each child by name in the given namespace; PreencherServico hands on to PreencherValores so both
 * rows share one IdServico. The Abrasf group reads elements already picked out in a
 * BindingObjectsAbrasf. PreencherNotaFiscalCancelada drives that group, repeating the rows for
 * each page under a new id and setting the shared tipoPagina field. Class-level values such as
 * MunicipioPrestador, MunicipioTomador, LocalPrestacao and CodigoTomador replace or extend what
 * the XML holds when they are set.
 */
using System;
using System.Net.Http;
using System.Xml.Linq;

namespace MelleVik.Danfe.Utils
{
    public partial class ProcessadorRelatorioNFSe : IDisposable
    {
        // Metodos Private Gravacao Nfse Autorizada

        private void PreencherNfseDefault(XElement elNfse, int pagina, string xmlns, ref BindingObjects e)
        {
            // Adds one NotaFiscal row and one IdentificacaoNF row for the given page, both keyed
            // by e.IdNotaFiscal; a null Nfse element adds nothing. The Competencia lookup further
            // down reads InfDeclaracaoPrestacaoServico without a null check, so that element is
            // expected to exist.
            if (elNfse == null) return;

            // The NotaFiscal row records only the page number; TotalPaginas is left empty here.
            var nfNotaFiscal = dsNFSeDanfe.NotaFiscal.NewNotaFiscalRow();
            nfNotaFiscal.IdNotaFiscal = e.IdNotaFiscal.ToString();

            nfNotaFiscal.TotalPaginas = string.Empty;

            nfNotaFiscal.Pagina = pagina.ToString();
            dsNFSeDanfe.NotaFiscal.AddNotaFiscalRow(nfNotaFiscal);

            // The IdentificacaoNF row holds the note number, verification code, issue date, tax
            // regime flags and RPS data under the same IdNotaFiscal.
            var nfIdentificacaoNF = dsNFSeDanfe.IdentificacaoNF.NewIdentificacaoNFRow();
            nfIdentificacaoNF.IdNotaFiscal = e.IdNotaFiscal.ToString();
            var numero = TratarCampo(elNfse.Element(XName.Get("Numero", xmlns)), TipoCampo.NumeroInteiro);
            // Keeps only the last nine characters, e.g. "202300000000123" becomes "000000123". A
            // shorter value is kept as it is.
            if (numero.Length > 9) numero = numero.Substring(numero.Length - 9);
            // Nine digit characters stay below int.MaxValue, so the cut above keeps the parse from
            // overflowing; text that does not parse leaves _numero at 0.
            int.TryParse(numero, out var _numero);
            // The '#' placeholders drop leading zeros, so "000000123" prints as "123", and a value
            // of 0 prints as an empty string rather than "0".
            nfIdentificacaoNF.Numero = _numero.ToString("###########");
            nfIdentificacaoNF.CodigoVerificacao = TratarCampo(elNfse.Element(XName.Get("CodigoVerificacao", xmlns)), TipoCampo.Texto);
            nfIdentificacaoNF.DataEmissao = TratarCampo(elNfse.Element(XName.Get("DataEmissao", xmlns)), TipoCampo.Data, "dd/MM/yyyy");

            var elDecPrestacao = elNfse.Element(XName.Get("DeclaracaoPrestacaoServico", xmlns));
            var elInfDecPrestacao = elDecPrestacao?.Element(XName.Get("InfDeclaracaoPrestacaoServico", xmlns));

            nfIdentificacaoNF.RegimeEspecialTributacao = TratarCampo(elInfDecPrestacao?.Element(XName.Get("RegimeEspecialTributacao", xmlns)), TipoCampo.Texto);
            nfIdentificacaoNF.OptanteSimplesNacional = TratarCampo(elInfDecPrestacao?.Element(XName.Get("OptanteSimplesNacional", xmlns)), TipoCampo.NumeroInteiro);

            // The IncentivoFiscal element of the XML fills the IncentivadorCultural column.
            nfIdentificacaoNF.IncentivadorCultural = TratarCampo(elInfDecPrestacao?.Element(XName.Get("IncentivoFiscal", xmlns)), TipoCampo.NumeroInteiro);

            var elRps = elInfDecPrestacao?.Element(XName.Get("Rps", xmlns));
            var elIdRps = elRps?.Element(XName.Get("IdentificacaoRps", xmlns));
            // Numero, Serie and Tipo of the RPS are set only when IdentificacaoRps exists;
            // otherwise these columns keep whatever the new row holds.
            if (elIdRps != null)
            {
                nfIdentificacaoNF.NumeroRps = TratarCampo(elIdRps.Element(XName.Get("Numero", xmlns)), TipoCampo.NumeroInteiro);
                nfIdentificacaoNF.Serie = TratarCampo(elIdRps.Element(XName.Get("Serie", xmlns)), TipoCampo.Texto);
                nfIdentificacaoNF.Tipo = TratarCampo(elIdRps.Element(XName.Get("Tipo", xmlns)), TipoCampo.NumeroInteiro);
            }

            var competencia = TratarCampo(elInfDecPrestacao.Element(XName.Get("Competencia", xmlns)), TipoCampo.Texto);
            // Removing hyphens turns a yyyy-MM-dd value into yyyyMMdd, and only an eight-character
            // result is reshaped to MM/yyyy by taking characters 4-5 and then 0-3. Any other
            // length, such as a value that still carries a time part, leaves Competencia empty.
            competencia = competencia.Replace("-", "");
            nfIdentificacaoNF.Competencia = competencia.Length == 8 ? competencia.Substring(4, 2) + "/" + competencia.Substring(0, 4) : string.Empty;
            
            nfIdentificacaoNF.OutrasInformacoes = TratarCampo(elNfse.Element(XName.Get("OutrasInformacoes", xmlns)), TipoCampo.Texto);
            dsNFSeDanfe.IdentificacaoNF.AddIdentificacaoNFRow(nfIdentificacaoNF);
        }

        /// <summary>
        /// Adds the Prestador row. PrestadorServico must hold IdentificacaoPrestador and Endereco,
        /// because both are read without null checks; CpfCnpj and Contato may be missing. The logo
        /// comes from UmEmitente rather than from the XML.
        /// </summary>
        private void PreencherPrestador(XElement elementoInfNfse, string xmlns, ref BindingObjects e)
        {
            if (elementoInfNfse == null) return;
            var elPrestador = elementoInfNfse.Element(XName.Get("PrestadorServico", xmlns));
            var elIdentPrestador = elPrestador.Element(XName.Get("IdentificacaoPrestador", xmlns));
            var elCnpjCpf = elIdentPrestador.Element(XName.Get("CpfCnpj", xmlns));
            var elEndereco = elPrestador.Element(XName.Get("Endereco", xmlns));
            var elContato = elPrestador.Element(XName.Get("Contato", xmlns));

            var nfPrestador = dsNFSeDanfe.Prestador.NewPrestadorRow();
            nfPrestador.IdNotaFiscal = e.IdNotaFiscal.ToString();
            nfPrestador.Imagem = UmEmitente.Logotipo;
            nfPrestador.RazaoSocial = TratarCampo(elPrestador.Element(XName.Get("RazaoSocial", xmlns)), TipoCampo.Texto);
            nfPrestador.NomeFantasia = TratarCampo(elPrestador.Element(XName.Get("NomeFantasia", xmlns)), TipoCampo.Texto);

            if (elCnpjCpf != null)
            {
                var elCnpj = elCnpjCpf.Element(XName.Get("Cnpj", xmlns));
                var elCpf = elCnpjCpf.Element(XName.Get("Cpf", xmlns));
                // When both elements are present, Cpf wins. The D11 and D14 widths match the 11
                // and 14 digit slots of the CPF and CNPJ masks, and either document goes into the
                // Cnpj column.
                if (elCpf != null)
                    nfPrestador.Cnpj = TratarCampo(elCpf, TipoCampo.NumeroInteiro, "D11", "###.###.###-##");
                else
                    nfPrestador.Cnpj = TratarCampo(elCnpj, TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##");
            }
            nfPrestador.InscricaoMunicipal = TratarCampo(elIdentPrestador.Element(XName.Get("InscricaoMunicipal", xmlns)), TipoCampo.NumeroInteiro);

            // Street and number are joined into one column as "street, number".
            nfPrestador.Endereco = TratarCampo(elEndereco.Element(XName.Get("Endereco", xmlns)), TipoCampo.Texto) + ", " + TratarCampo(elEndereco.Element(XName.Get("Numero", xmlns)), TipoCampo.Texto);
            nfPrestador.Complemento = TratarCampo(elEndereco.Element(XName.Get("Complemento", xmlns)), TipoCampo.Texto);
            nfPrestador.Bairro = TratarCampo(elEndereco.Element(XName.Get("Bairro", xmlns)), TipoCampo.Texto);
            nfPrestador.Cep = TratarCampo(elEndereco.Element(XName.Get("Cep", xmlns)), TipoCampo.NumeroInteiro, "D8", "##.###-###");

            var codMunicipio = TratarCampo(elEndereco.Element(XName.Get("CodigoMunicipio", xmlns)), TipoCampo.NumeroInteiro);
            // A non-empty MunicipioPrestador replaces the code read from the XML; the XML value is
            // still read either way.
            if (string.IsNullOrEmpty(MunicipioPrestador))
                nfPrestador.CodMunicipio = codMunicipio;
            else
                nfPrestador.CodMunicipio = MunicipioPrestador;

            nfPrestador.Uf = TratarCampo(elEndereco.Element(XName.Get("Uf", xmlns)), TipoCampo.Texto);

            if (elContato != null)
            {
                if (elContato.Element(XName.Get("Telefone", xmlns)) != null)
                {
                    // The raw element text goes to TratarTelefone without passing through
                    // TratarCampo.
                    var telefoneValor = elContato.Element(XName.Get("Telefone", xmlns)).Value;                        
                    nfPrestador.Telefone = TratarTelefone(telefoneValor);
                }
                // Email is set only when the element exists, whereas the Tomador fill below calls
                // TratarCampo for Email whether or not the element is there.
                if (elContato.Element(XName.Get("Email", xmlns)) != null)
                    nfPrestador.Email = TratarCampo(elContato.Element(XName.Get("Email", xmlns)), TipoCampo.Texto);
            }

            dsNFSeDanfe.Prestador.AddPrestadorRow(nfPrestador);
        }

        /// <summary>
        /// Adds the Tomador row, or nothing when the Nfse element, DeclaracaoPrestacaoServico, its
        /// InfDeclaracaoPrestacaoServico or Tomador is missing. Below Tomador, IdentificacaoTomador
        /// and CpfCnpj are optional, but Endereco is read without a check and so must be present.
        /// </summary>
        private void PreencherTomador(XElement elementoInfNfse, string xmlns, ref BindingObjects e)
        {
            if (elementoInfNfse == null) return;
            var elDecPrestacao = elementoInfNfse.Element(XName.Get("DeclaracaoPrestacaoServico", xmlns));
            if (elDecPrestacao == null) return;
            var elInfDecPrestacao = elDecPrestacao.Element(XName.Get("InfDeclaracaoPrestacaoServico", xmlns));
            if (elInfDecPrestacao == null) return;
            var eltomador = elInfDecPrestacao.Element(XName.Get("Tomador", xmlns));
            if (eltomador == null) return;
            var elIdTomador = eltomador.Element(XName.Get("IdentificacaoTomador", xmlns));
            var elCpfCnpj = elIdTomador?.Element(XName.Get("CpfCnpj", xmlns));
            var elCnpj = elCpfCnpj?.Element(XName.Get("Cnpj", xmlns));
            var elCpf = elCpfCnpj?.Element(XName.Get("Cpf", xmlns));
            var elEndereco = eltomador.Element(XName.Get("Endereco", xmlns));
            var elContato = eltomador.Element(XName.Get("Contato", xmlns));

            var nfTomador = dsNFSeDanfe.Tomador.NewTomadorRow();
            nfTomador.IdNotaFiscal = e.IdNotaFiscal.ToString();
            nfTomador.RazaoSocial = TratarCampo(eltomador.Element(XName.Get("RazaoSocial", xmlns)), TipoCampo.Texto);
            nfTomador.InscricaoMunicipal = TratarCampo(elIdTomador?.Element(XName.Get("InscricaoMunicipal", xmlns)), TipoCampo.Texto);

            // With CodigoTomador set, it is trimmed and appended to the name, so "Name" and " 42 "
            // give "Name - 42)".
            if (!string.IsNullOrEmpty(CodigoTomador)) nfTomador.RazaoSocial = nfTomador.RazaoSocial + " - " + CodigoTomador.Trim() + ")";

            // Cpf takes precedence over Cnpj; when neither element exists, the Cnpj branch runs
            // with a null element.
            if (elCpf != null)
                nfTomador.CNPJ_CPF = TratarCampo(elCpf, TipoCampo.NumeroInteiro, "D11", "###.###.###-##");
            else
                nfTomador.CNPJ_CPF = TratarCampo(elCnpj, TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##");

            nfTomador.Endereco = TratarCampo(elEndereco.Element(XName.Get("Endereco", xmlns)), TipoCampo.Texto) + ", " + TratarCampo(elEndereco.Element(XName.Get("Numero", xmlns)), TipoCampo.Texto);
            nfTomador.Complemento = TratarCampo(elEndereco.Element(XName.Get("Complemento", xmlns)), TipoCampo.Texto);
            nfTomador.Bairro = TratarCampo(elEndereco.Element(XName.Get("Bairro", xmlns)), TipoCampo.Texto);
            // The D8 width matches the eight digit slots of the ##.###-### mask.
            nfTomador.Cep = TratarCampo(elEndereco.Element(XName.Get("Cep", xmlns)), TipoCampo.NumeroInteiro, "D8", "##.###-###");
            nfTomador.Uf = TratarCampo(elEndereco.Element(XName.Get("Uf", xmlns)), TipoCampo.Texto);

            var codMunicipio = TratarCampo(elEndereco.Element(XName.Get("CodigoMunicipio", xmlns)), TipoCampo.NumeroInteiro);

            // A non-empty MunicipioTomador replaces the municipality code read from the XML.
            if (string.IsNullOrEmpty(MunicipioTomador))
                nfTomador.CodMunicipio = codMunicipio;
            else
                nfTomador.CodMunicipio = MunicipioTomador;


            if (elContato != null)
            {
                if (elContato.Element(XName.Get("Telefone", xmlns)) != null)
                {
                    var telefoneValor = elContato.Element(XName.Get("Telefone", xmlns)).Value;                        
                    nfTomador.Telefone = TratarTelefone(telefoneValor);
                }
                nfTomador.Email = TratarCampo(elContato.Element(XName.Get("Email", xmlns)), TipoCampo.Texto);
            }

            dsNFSeDanfe.Tomador.AddTomadorRow(nfTomador);

        }

        /// <summary>
        /// Adds one Servico row and then hands the ValoresNfse and Servico/Valores elements to
        /// PreencherValores. DeclaracaoPrestacaoServico, its InfDeclaracaoPrestacaoServico and
        /// Servico are read before any check, so they are expected to exist.
        /// </summary>
        private void PreencherServico(XElement elementoInfNfse, string xmlns, TipoPagina tipoPagina, ref BindingObjects e)
        {
            if (elementoInfNfse == null) return;
            var elDecPrestacao = elementoInfNfse.Element(XName.Get("DeclaracaoPrestacaoServico", xmlns));
            var elInfDecPrestacao = elDecPrestacao.Element(XName.Get("InfDeclaracaoPrestacaoServico", xmlns));

            var elServico = elInfDecPrestacao.Element(XName.Get("Servico", xmlns));
            var elValoresNfse = elementoInfNfse.Element(XName.Get("ValoresNfse", xmlns));
            var elValores = elServico.Element(XName.Get("Valores", xmlns));

            if (elServico == null) return;

            var nfServico = dsNFSeDanfe.Servico.NewServicoRow();
            nfServico.IdNotaFiscal = e.IdNotaFiscal.ToString();
            // IdServico reuses the note id, and the same value is passed on to PreencherValores so
            // the Valores row links back to this Servico row.
            nfServico.IdServico = e.IdNotaFiscal.ToString();
            nfServico.ItemListaServico = TratarCampo(elServico.Element(XName.Get("ItemListaServico", xmlns)), TipoCampo.Texto);
            nfServico.CodigoTributacaoMunicipio = TratarCampo(elServico.Element(XName.Get("CodigoTributacaoMunicipio", xmlns)), TipoCampo.Texto);
            // DescricaoTributacao comes from the class rather than from the XML.
            nfServico.DescricaoTributacao = DescricaoTributacao;

            var codigo = TratarCampo(elServico.Element(XName.Get("CodigoMunicipio", xmlns)), TipoCampo.NumeroInteiro);
            // A non-empty LocalPrestacao replaces the municipality code read from the Servico
            // element.
            if (string.IsNullOrEmpty(LocalPrestacao))
                nfServico.CodigoMunicipio = codigo;
            else
                nfServico.CodigoMunicipio = LocalPrestacao;

            dsNFSeDanfe.Servico.AddServicoRow(nfServico);

            // Values are filled only after the Servico row is added, so a missing ValoresNfse or
            // Valores skips the values row but leaves the Servico row in place.
            PreencherValores(elValoresNfse, elValores, nfServico.IdServico, xmlns, tipoPagina, ref e);
        }

        /// <summary>
        /// Adds the Valores row linked to idServico. Base, rate, ISS and net value come from
        /// ValoresNfse, while the individual tax amounts, deductions and discounts come from
        /// Servico/Valores. When either element is missing, no row is added.
        /// </summary>
        private void PreencherValores(XElement elValoresNfse,
            XElement elValores,
            string idServico,
            string xmlns,
            TipoPagina tipoPagina,
            ref BindingObjects e)
        {
            if (elValoresNfse == null || elValores == null) return;

            var nfValores = dsNFSeDanfe.Valores.NewValoresRow();
            nfValores.IdNotaFiscal = e.IdNotaFiscal.ToString();
            nfValores.IdServico = idServico;
            // On any page type other than Normal, every amount shows textoAsterisco, so only a
            // Normal page prints real values; IssRetido is filled for every page type below.
            if (tipoPagina != TipoPagina.Normal)
            {
                nfValores.BaseCalculo = textoAsterisco;
                nfValores.Aliquota = textoAsterisco;
                nfValores.ValorIss = textoAsterisco;
                nfValores.ValorLiquidoNfse = textoAsterisco;
                nfValores.ValorCofins = textoAsterisco;
                nfValores.ValorPis = textoAsterisco;
                nfValores.ValorCsll = textoAsterisco;
                nfValores.ValorDeducoes = textoAsterisco;
                nfValores.ValorInss = textoAsterisco;
                nfValores.ValorIr = textoAsterisco;
                nfValores.ValorIssRetido = textoAsterisco;
                nfValores.ValorServicos = textoAsterisco;
                nfValores.DescontoCondicionado = textoAsterisco;
                nfValores.DescontoIncondicionado = textoAsterisco;
                nfValores.OutrasRetencoes = textoAsterisco;
            }
            else
            {
                // Amounts use the N2 format, which gives two decimal places.
                nfValores.BaseCalculo = TratarCampo(elValoresNfse.Element(XName.Get("BaseCalculo", xmlns)), TipoCampo.NumeroValor, "N2");
                nfValores.Aliquota = TratarCampo(elValoresNfse.Element(XName.Get("Aliquota", xmlns)), TipoCampo.NumeroValor, "N2");
                nfValores.ValorIss = TratarCampo(elValoresNfse.Element(XName.Get("ValorIss", xmlns)), TipoCampo.NumeroValor, "N2");
                nfValores.ValorLiquidoNfse = TratarCampo(elValoresNfse.Element(XName.Get("ValorLiquidoNfse", xmlns)), TipoCampo.NumeroValor, "N2");
                nfValores.ValorCofins = TratarCampo(elValores.Element(XName.Get("ValorCofins", xmlns)), TipoCampo.NumeroValor, "N2");
                nfValores.ValorPis = TratarCampo(elValores.Element(XName.Get("ValorPis", xmlns)), TipoCampo.NumeroValor, "N2");
                nfValores.ValorCsll = TratarCampo(elValores.Element(XName.Get("ValorCsll", xmlns)), TipoCampo.NumeroValor, "N2");
                nfValores.ValorDeducoes = TratarCampo(elValores.Element(XName.Get("ValorDeducoes", xmlns)), TipoCampo.NumeroValor, "N2");
                nfValores.IssRetido = TratarCampo(elValores.Element(XName.Get("IssRetido", xmlns)), TipoCampo.NumeroInteiro);
                nfValores.ValorInss = TratarCampo(elValores.Element(XName.Get("ValorInss", xmlns)), TipoCampo.NumeroValor, "N2");
                nfValores.ValorIr = TratarCampo(elValores.Element(XName.Get("ValorIr", xmlns)), TipoCampo.NumeroValor, "N2");
                nfValores.ValorIssRetido = TratarCampo(elValores.Element(XName.Get("ValorIssRetido", xmlns)), TipoCampo.NumeroValor, "N2");
                nfValores.ValorServicos = TratarCampo(elValores.Element(XName.Get("ValorServicos", xmlns)), TipoCampo.NumeroValor, "N2");
                nfValores.DescontoCondicionado = TratarCampo(elValores.Element(XName.Get("DescontoCondicionado", xmlns)), TipoCampo.NumeroValor, "N2");
                nfValores.DescontoIncondicionado = TratarCampo(elValores.Element(XName.Get("DescontoIncondicionado", xmlns)), TipoCampo.NumeroValor, "N2");
                nfValores.OutrasRetencoes = TratarCampo(elValores.Element(XName.Get("OutrasRetencoes", xmlns)), TipoCampo.NumeroValor, "N2");
            }

            // IssRetido is read whatever the page type, and a "0" is stored as "2", so an XML
            // value of 0 displays the same as 2.
            nfValores.IssRetido = TratarCampo(elValores.Element(XName.Get("IssRetido", xmlns)), TipoCampo.NumeroInteiro);
            if (nfValores.IssRetido.Equals("0")) nfValores.IssRetido = "2";
            dsNFSeDanfe.Valores.AddValoresRow(nfValores);
        }

        // Metodos privates Gravacao Nfses Canceladas
        private void PreencherNotaFiscalCancelada(ref BindingObjectsAbrasf e)
        {
            // Builds the dataset rows for one cancelled note. The page count comes from the
            // Discriminacao text. With one page, tipoPagina stays Normal; with more pages, it is
            // Ultima for every page except the last, which switches back to Normal. Because e is
            // passed by ref, the caller sees IdNotaFiscal advanced to the id of the last page.
            tipoPagina = TipoPagina.Normal;

            var discriminacao = TratarCampo(e.elServico.Element(XName.Get("Discriminacao", e.xmlns)), TipoCampo.Texto);

            var totalPaginas = 0;
            // A page count of 0 or 1 produces a single set of rows, because the repeat loop below
            // starts at 2.
            totalPaginas = ObterTotalPaginas(discriminacao);

            if (totalPaginas > 1)
                tipoPagina = TipoPagina.Ultima;

            // Every page id is recorded in ListaIdNotaFiscal, starting with this first one.
            ListaIdNotaFiscal.Add(e.IdNotaFiscal);

            //Notafiscal
            PreencherAbrasf(1, ref e);
            PreencherPrestadorAbrasf(ref e);
            // The Tomador row is added only when the binding holds a Tomador element, so a note
            // without one has no Tomador row for that id.
            if (e.elTomador != null)
                PreencherTomadorAbrasf(ref e);

            PreencherServicoAbrasf(ref e);

            PreencherProcessamentoNFSeCancelada(ref e);

            GerarDadosNFSeCancelada(e.IdNotaFiscal);

            // The service description rows are generated once, under the id of the first page
            // only.
            GerarDadosDescricaoServico(discriminacao, e.IdNotaFiscal);

            // Caso seja necessário realizar repetição por página
            for (int cont = 2; cont <= totalPaginas; cont++)
            {
                // Each extra page takes the next id. Starting at 10 with 3 pages, rows are added
                // for 10, 11 and 12, and e.IdNotaFiscal ends at 12.
                var idNotaFiscal = e.IdNotaFiscal;
                e.IdNotaFiscal = ++idNotaFiscal;

                ListaIdNotaFiscal.Add(e.IdNotaFiscal);

                if (cont == totalPaginas) 
                    tipoPagina = TipoPagina.Normal;

                // Every page is written as page 1 in its NotaFiscal row; the pages differ only by
                // id.
                PreencherAbrasf(1, ref e);
                PreencherPrestadorAbrasf(ref e);
                if (e.elTomador != null)
                   PreencherTomadorAbrasf(ref e);
                PreencherServicoAbrasf(ref e);
                PreencherProcessamentoNFSeCancelada(ref e);
                GerarDadosNFSeCancelada(e.IdNotaFiscal);
            }
            // CorrigirItensNota runs once, after rows exist for all pages, and receives the page
            // count.
            CorrigirItensNota(totalPaginas);
        }

        /// <summary>
        /// Adds the NotaFiscal and IdentificacaoNF rows for the Abrasf layout from elements already
        /// resolved in e: note data from elInfNfse, declaration data from elInfDecPrestacao and
        /// service data from elServico. Those three must be set, while elIdentRps may be null.
        /// </summary>
        private void PreencherAbrasf(int pagina, ref BindingObjectsAbrasf e)
        {
            var nfNotaFiscal = dsNFSeDanfe.NotaFiscal.NewNotaFiscalRow();
            nfNotaFiscal.IdNotaFiscal = e.IdNotaFiscal.ToString();
            nfNotaFiscal.TotalPaginas = string.Empty;
            nfNotaFiscal.Pagina = pagina.ToString();
            dsNFSeDanfe.NotaFiscal.AddNotaFiscalRow(nfNotaFiscal);

            var nfIdentificacaoNF = dsNFSeDanfe.IdentificacaoNF.NewIdentificacaoNFRow();
            nfIdentificacaoNF.IdNotaFiscal = e.IdNotaFiscal.ToString();

            // A missing Numero leaves an empty string; a present one goes to Formatar with a
            // nine-place pattern.
            var elNumero = e.elInfNfse.Element(XName.Get("Numero", e.xmlns));
            if (elNumero == null) nfIdentificacaoNF.Numero = string.Empty;
            else
                nfIdentificacaoNF.Numero = Formatar(elNumero.Value,"#########");
            nfIdentificacaoNF.CodigoVerificacao = TratarCampo(e.elInfNfse.Element(XName.Get("CodigoVerificacao", e.xmlns)), TipoCampo.Texto);
            nfIdentificacaoNF.DataEmissao = TratarCampo(e.elInfNfse.Element(XName.Get("DataEmissao", e.xmlns)), TipoCampo.Data, "dd/MM/yyyy");            
            nfIdentificacaoNF.RegimeEspecialTributacao = TratarCampo(e.elInfDecPrestacao.Element(XName.Get("RegimeEspecialTributacao", e.xmlns)), TipoCampo.NumeroInteiro);
            nfIdentificacaoNF.OptanteSimplesNacional = TratarCampo(e.elInfDecPrestacao.Element(XName.Get("OptanteSimplesNacional", e.xmlns)), TipoCampo.NumeroInteiro);
            nfIdentificacaoNF.IncentivadorCultural = TratarCampo(e.elInfDecPrestacao.Element(XName.Get("IncentivoFiscal", e.xmlns)), TipoCampo.NumeroInteiro);
            if (e.elIdentRps != null)
            {
                nfIdentificacaoNF.NumeroRps = TratarCampo(e.elIdentRps.Element(XName.Get("Numero", e.xmlns)), TipoCampo.NumeroInteiro);
                nfIdentificacaoNF.Serie = TratarCampo(e.elIdentRps.Element(XName.Get("Serie", e.xmlns)), TipoCampo.Texto);
                nfIdentificacaoNF.Tipo = TratarCampo(e.elIdentRps.Element(XName.Get("Tipo", e.xmlns)), TipoCampo.NumeroInteiro);
            }

            // NaturezaOperacao comes from the service's Exigibilidade code through
            // ObterNaturezaOperacaoAbrasf.
            var exigibilidade = TratarCampo(e.elServico.Element(XName.Get("Exigibilidade", e.xmlns)), TipoCampo.NumeroInteiro);
            nfIdentificacaoNF.NaturezaOperacao = ObterNaturezaOperacaoAbrasf(exigibilidade);

            // Unlike the default path, which slices the text, Competencia here is handed to
            // TratarCampo as a date and printed as month/year.
            nfIdentificacaoNF.Competencia = TratarCampo(e.elInfDecPrestacao.Element(XName.Get("Competencia", e.xmlns)), TipoCampo.Data, "MM/yyyy");

            dsNFSeDanfe.IdentificacaoNF.AddIdentificacaoNFRow(nfIdentificacaoNF);
        }

        /// <summary>
        /// Adds the Prestador row for the Abrasf layout. CNPJ and municipal registration come from
        /// UmEmitente, not from the XML. Name, address and contact come from PrestadorServico,
        /// which, together with its Endereco, must be present.
        /// </summary>
        private void PreencherPrestadorAbrasf(ref BindingObjectsAbrasf e)
        {
            if (e.elInfNfse == null) return;
            var elPrestador = e.elInfNfse.Element(XName.Get("PrestadorServico", e.xmlns));
            var elEndereco = elPrestador?.Element(XName.Get("Endereco", e.xmlns));
            var elContato = elPrestador?.Element(XName.Get("Contato", e.xmlns));

            var nfPrestador = dsNFSeDanfe.Prestador.NewPrestadorRow();
            nfPrestador.IdNotaFiscal = e.IdNotaFiscal.ToString();
            nfPrestador.Imagem = UmEmitente.Logotipo;
            nfPrestador.RazaoSocial = TratarCampo(elPrestador.Element(XName.Get("RazaoSocial", e.xmlns)), TipoCampo.Texto);
            // XML names are case-sensitive, so only an element spelled nomeFantasia fills
            // NomeFantasia.
            nfPrestador.NomeFantasia = TratarCampo(elPrestador.Element(XName.Get("nomeFantasia", e.xmlns)), TipoCampo.Texto);
            nfPrestador.Cnpj = Formatar(UmEmitente.CNPJ, "##.###.###/####-##");
            nfPrestador.InscricaoMunicipal = UmEmitente.InscricaoMunicipal;
            nfPrestador.Endereco = TratarCampo(elEndereco.Element(XName.Get("Endereco", e.xmlns)), TipoCampo.Texto) + ", " + TratarCampo(elEndereco.Element(XName.Get("Numero", e.xmlns)), TipoCampo.Texto);
            nfPrestador.Bairro = TratarCampo(elEndereco.Element(XName.Get("Bairro", e.xmlns)), TipoCampo.Texto);
            var codMunicipio = TratarCampo(elEndereco.Element(XName.Get("CodigoMunicipio", e.xmlns)), TipoCampo.NumeroInteiro);
            if (string.IsNullOrEmpty(MunicipioPrestador))
                nfPrestador.CodMunicipio = codMunicipio;
            else
                nfPrestador.CodMunicipio = MunicipioPrestador;

            nfPrestador.Uf = TratarCampo(elEndereco.Element(XName.Get("Uf", e.xmlns)), TipoCampo.Texto);

            // Dots and hyphens are stripped before masking, so a CEP stored as plain digits or
            // already masked reaches Formatar in the same form, e.g. "12.345-678" becomes
            // "12345678".
            var cep = elEndereco.Element(XName.Get("Cep", e.xmlns))?.Value;

            if (string.IsNullOrEmpty(cep)) nfPrestador.Cep = string.Empty;
            else
                nfPrestador.Cep = Formatar(cep.Replace(".", "").Replace("-", ""), "##.###-###");
            if (elContato != null)
            {
                if (elContato.Element(XName.Get("Telefone", e.xmlns)) != null)
                {
                    // Here the phone text passes through TratarCampo before TratarTelefone.
                    var telefoneValor = TratarCampo(elContato.Element(XName.Get("Telefone", e.xmlns)), TipoCampo.Texto);                        
                    nfPrestador.Telefone = TratarTelefone(telefoneValor);
                }
                if (elContato.Element(XName.Get("Email", e.xmlns)) != null)
                {
                    // Email is the raw element text, not passed through TratarCampo.
                    nfPrestador.Email = elContato.Element(XName.Get("Email", e.xmlns))?.Value;
                }
            }

            dsNFSeDanfe.Prestador.AddPrestadorRow(nfPrestador);
        }

        /// <summary>
        /// Adds the Tomador row for the Abrasf layout. A NifTomador element marks a foreign taker,
        /// and that choice decides the document field, which address element is read and which
        /// address columns get filled. e.elTomador and its IdentificacaoTomador must be present.
        /// </summary>
        private void PreencherTomadorAbrasf(ref BindingObjectsAbrasf e)
        {
            var elIdentTomador = e.elTomador?.Element(XName.Get("IdentificacaoTomador", e.xmlns));
            var elCpfCnpj = elIdentTomador?.Element(XName.Get("CpfCnpj", e.xmlns));
            var elNifTomad = e.elTomador?.Element(XName.Get("NifTomador", e.xmlns));
            XElement elEndereco;
            if (elNifTomad != null)
                elEndereco = e.elTomador?.Element(XName.Get("EnderecoExterior", e.xmlns));
            else
                elEndereco = e.elTomador?.Element(XName.Get("Endereco", e.xmlns));

            var nfTomador = dsNFSeDanfe.Tomador.NewTomadorRow();
            nfTomador.IdNotaFiscal = e.IdNotaFiscal.ToString();
            nfTomador.RazaoSocial = TratarCampo(e.elTomador.Element(XName.Get("RazaoSocial", e.xmlns)), TipoCampo.Texto);
            nfTomador.InscricaoMunicipal = TratarCampo(elIdentTomador.Element(XName.Get("InscricaoMunicipal", e.xmlns)), TipoCampo.Texto);

            // CodigoTomador is appended after " - " without trimming.
            if (!string.IsNullOrEmpty(CodigoTomador)) nfTomador.RazaoSocial = nfTomador.RazaoSocial + " - " + CodigoTomador;

            if (elNifTomad == null)
            {
                // Without a Cnpj element, the Cpf is used. Despite its name, elCNpj holds that Cpf
                // element, and elCPf below holds the Cnpj element.
                if (elCpfCnpj.Element(XName.Get("Cnpj", e.xmlns)) == null)
                {
                    var elCNpj = elCpfCnpj.Element(XName.Get("Cpf", e.xmlns));
                    nfTomador.CNPJ_CPF = TratarCampo(elCNpj, TipoCampo.NumeroInteiro, "D11", "###.###.###-##");
                }
                else
                {
                    var elCPf = elCpfCnpj.Element(XName.Get("Cnpj", e.xmlns));
                    nfTomador.CNPJ_CPF = TratarCampo(elCPf, TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##");
                }

            }
            else
            {
                // For a foreign taker, the NIF text fills CNPJ_CPF without any mask.
                nfTomador.CNPJ_CPF = TratarCampo(elNifTomad, TipoCampo.Texto);
            }

            if (elNifTomad == null)
            {
                nfTomador.Endereco = TratarCampo(elEndereco.Element(XName.Get("Endereco", e.xmlns)), TipoCampo.Texto) + ", " + TratarCampo(elEndereco.Element(XName.Get("Numero", e.xmlns)), TipoCampo.Texto);
                nfTomador.Complemento = TratarCampo(elEndereco.Element(XName.Get("Complemento", e.xmlns)), TipoCampo.Texto);
                nfTomador.Bairro = TratarCampo(elEndereco.Element(XName.Get("Bairro", e.xmlns)), TipoCampo.Texto);

                // As with the provider, dots and hyphens are removed before the ##.###-### mask is
                // applied; an empty or missing CEP leaves the column empty.
                var cep = elEndereco.Element(XName.Get("Cep", e.xmlns))?.Value;
                if (!string.IsNullOrEmpty(cep))
                    nfTomador.Cep = Formatar(cep.Replace(".", "").Replace("-", ""), "##.###-###");
                else
                    nfTomador.Cep = string.Empty;
                var codMunicipio = TratarCampo(elEndereco.Element(XName.Get("CodigoMunicipio", e.xmlns)), TipoCampo.NumeroInteiro);
                if (string.IsNullOrEmpty(MunicipioTomador))
                    nfTomador.CodMunicipio = codMunicipio;
                else
                    nfTomador.CodMunicipio = MunicipioTomador;
                nfTomador.Uf = TratarCampo(elEndereco.Element(XName.Get("Uf", e.xmlns)), TipoCampo.Texto);
            }
            else
            {
                // For a foreign taker, only Endereco is set, taken from EnderecoCompletoExterior;
                // Complemento, Bairro, Cep, CodMunicipio and Uf keep the new row's values.
                nfTomador.Endereco = TratarCampo(elEndereco.Element(XName.Get("EnderecoCompletoExterior", e.xmlns)), TipoCampo.Texto);
            }
            // Contact data comes from e.elContato rather than from a child of elTomador.
            if (e.elContato != null)
            {
                if (e.elContato.Element(XName.Get("Telefone", e.xmlns)) != null)
                {
                    var telefoneValor = e.elContato.Element(XName.Get("Telefone", e.xmlns))?.Value;                        
                    nfTomador.Telefone = TratarTelefone(telefoneValor);
                }
                if (e.elContato.Element(XName.Get("Email", e.xmlns)) != null)
                    nfTomador.Email = e.elContato.Element(XName.Get("Email", e.xmlns))?.Value;
            }

            dsNFSeDanfe.Tomador.AddTomadorRow(nfTomador);
        }

        /// <summary>
        /// Adds the Servico row for the Abrasf layout, with both ids taken from the current
        /// IdNotaFiscal. No Valores row is added here, and CodigoTributacaoMunicipio is always left
        /// empty.
        /// </summary>
        private void PreencherServicoAbrasf(ref BindingObjectsAbrasf e)
        {
            var nfServico = dsNFSeDanfe.Servico.NewServicoRow();
            nfServico.IdNotaFiscal = e.IdNotaFiscal.ToString();
            nfServico.IdServico = e.IdNotaFiscal.ToString();
            nfServico.ItemListaServico = TratarCampo(e.elServico.Element(XName.Get("ItemListaServico", e.xmlns)), TipoCampo.Texto);
            nfServico.DescricaoTributacao = DescricaoTributacao;
            nfServico.CodigoTributacaoMunicipio = string.Empty;
            nfServico.CodigoMunicipio = TratarCampo(e.elServico.Element(XName.Get("CodigoMunicipio", e.xmlns)), TipoCampo.NumeroInteiro);
            // A non-empty LocalPrestacao replaces the municipality code read from the XML.
            if (!string.IsNullOrEmpty(LocalPrestacao)) nfServico.CodigoMunicipio = LocalPrestacao;

            dsNFSeDanfe.Servico.AddServicoRow(nfServico);
        }
    }
}
