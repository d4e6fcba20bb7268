/*
 * Fills the typed dataset dsNFSeDanfe from the XML of an issued service note or from a batch RPS,
 * and links every row it writes to the note id as text. Its tables are NotaFiscal,
 * IdentificacaoNF, Prestador, Tomador, Servico, Valores and Itens. The ABRASF and national
 * routines walk a note page by page. Each page takes the next id and gets its own page,
 * identification, provider, taker, service and values rows, while the service lines go only to the
 * first id and the page count then goes to CorrigirItensNota. The shared field tipoPagina is
 * Ultima on every page of a multi-page note except the last, and every values routine that reads
 * it prints asterisks instead of amounts on those pages. The DSF, São Paulo, SigIssWeb and
 * per-system routines are called piece by piece, so any row they fetch with FindByIdNotaFiscal
 * must already have been added for the same id by an earlier call.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace MelleVik.Danfe.Utils
{
	/// <summary>
	/// Rotinas de montagem chamadas pelos processadores de cada sistema (e pela pré-visualização)
	/// que nenhuma outra parte da classe define; seguem as rotinas irmãs das demais partes.
	/// </summary>
	public partial class ProcessadorRelatorioNFSe
	{
		#region Pré-visualização (RPS do lote)

		/// <summary>
		/// Elementos do lote de RPS lidos por VisualizarPreNota e passados às rotinas de geração
		/// da pré-visualização (GerarNotaRps e seguintes).
		/// </summary>
		private struct DadosRps
		{
			/// <summary>
			/// Parent of elRps, the declaration that also holds Prestador; set by
			/// ObterDadosNotaFiscal.
			/// </summary>
			public XElement elInfDecPrestacao;
			public XElement elRps;
			public XElement elServico;
			public XElement elPrestador;
			public XElement elTomador;
			public XElement elIxviniaItens;
			public XElement elIxviniaCobranca;
			public string discriminacao;
			/// <summary>
			/// Read by CriarItensIxvinia and passed on to GerarItensNota.
			/// </summary>
			public string dadosAdicionais;
			/// <summary>
			/// Id of the note being previewed; every row written for it uses this value as text.
			/// </summary>
			public ushort IdNotaFiscal;
		}

		/// <summary>
		/// Packs the RPS elements into a DadosRps and hands it to GerarNotaRps. The declaration and
		/// the provider are not parameters: they are taken as the parent of elRps and that parent's
		/// Prestador child in xmlnsHost, so elRps must have a parent. The ref parameters are only
		/// read here.
		/// </summary>
		private void ObterDadosNotaFiscal(ref XElement elRps, ref XElement elServico, ref XElement elTomador, ref XElement elIxviniaItens,
			string discriminacao, ref XElement elIxviniaCobranca, ushort idNotaFiscal)
		{
			var dados = new DadosRps
			{
				elInfDecPrestacao = elRps.Parent,
				elRps = elRps,
				elServico = elServico,
				elPrestador = elRps.Parent.Element(XName.Get("Prestador", xmlnsHost)),
				elTomador = elTomador,
				elIxviniaItens = elIxviniaItens,
				elIxviniaCobranca = elIxviniaCobranca,
				discriminacao = discriminacao,
				IdNotaFiscal = idNotaFiscal
			};

			// Passed by ref, so GerarNotaRps and the helpers below work on this one struct rather
			// than on copies of it.
			GerarNotaRps(ref dados);
		}

		/// <summary>
		/// Service row of the preview, built by the same ABRASF routine as issued notes but always
		/// in xmlnsHost.
		/// </summary>
		private void GerarDadosServico(ref DadosRps dados)
		{
			GerarServicoAbrasf(dados.elServico, dados.IdNotaFiscal, xmlnsHost);
		}

		/// <summary>
		/// No ValoresNfse group is passed, so every amount comes from Servico/Valores. A missing
		/// Servico yields a null Valores element through the null-conditional.
		/// </summary>
		private void GerarDadosValores(ref DadosRps dados)
		{
			GerarValoresAbrasf(dados.elServico?.Element(XName.Get("Valores", xmlnsHost)), dados.elServico, null, dados.IdNotaFiscal, xmlnsHost);
		}

		/// <summary>
		/// Items and billing come from the Ixvinia groups, together with dadosAdicionais, all under
		/// the struct's note id.
		/// </summary>
		private void CriarItensIxvinia(ref DadosRps dados)
		{
			GerarItensNota(dados.elIxviniaItens, dados.elIxviniaCobranca, dados.dadosAdicionais, dados.IdNotaFiscal);
		}

		/// <summary>
		/// Turns the free-text discriminacao into description lines for the struct's note id.
		/// </summary>
		private void CriarItensDiscriminacao(ref DadosRps dados)
		{
			GerarDadosDescricaoServico(dados.discriminacao, dados.IdNotaFiscal);
		}

		#endregion

		#region ABRASF 2.0x (InfNfse / DeclaracaoPrestacaoServico)

		/// <summary>
		/// Monta todas as páginas de uma nota no leiaute ABRASF 2.0x: os itens do unificador
		/// (Ixvinia_ItensServico) quando existem, senão as linhas da discriminação.
		/// </summary>
		private void AdicionarNotaAbrasf(XElement elInfNfse, XElement elInfDecPrest, string xmlns, ushort idNotaFiscal,
			XElement elIxviniaItens, XElement elIxviniaVencimentos, string dadosAdicionais)
		{
			// Reset first because tipoPagina is a shared field that a previous note may have left
			// as Ultima.
			tipoPagina = TipoPagina.Normal;

			// Servico and the values inside it come from the declaration, not from InfNfse.
			var elServico = GetElement("Servico", elInfDecPrest, xmlns);
			var discriminacao = TratarCampo(GetElement("Discriminacao", elServico, xmlns));
			// OutrasInformacoes of the authorised note is appended after a line break, so it is
			// paginated together with the description; it also goes separately into the
			// identification row.
			var outrasInformacoes = TratarCampo(GetElement("OutrasInformacoes", elInfNfse, xmlns));
			if (!string.IsNullOrEmpty(outrasInformacoes))
				discriminacao += "\n" + outrasInformacoes;

			// The page count comes from the Ixvinia items when that group exists, otherwise from
			// the combined description text.
			var totalPaginas = elIxviniaItens != null
				? ObterTotalPaginasIxvinia(elIxviniaItens, elIxviniaVencimentos, dadosAdicionais)
				: ObterTotalPaginas(discriminacao);

			// On a multi-page note, every page except the last prints asterisks for the amounts.
			// Example: 3 pages starting at id 5 give ids 5 and 6 as Ultima and id 7 as Normal with
			// the real values.
			if (totalPaginas > 1)
				tipoPagina = TipoPagina.Ultima;

			// Math.Max keeps one page even when the count is 0. tipoPagina then stays Normal,
			// because it was only switched for counts above 1.
			for (var pagina = 1; pagina <= Math.Max(totalPaginas, 1); pagina++)
			{
				// Each extra page is a separate note id. idNotaFiscal is a value parameter, so the
				// caller only learns the ids through ListaIdNotaFiscal.
				if (pagina > 1)
					idNotaFiscal++;
				// Switches back to Normal on the last page of a multi-page note, so only that page
				// carries the amounts.
				if (pagina > 1 && pagina == totalPaginas)
					tipoPagina = TipoPagina.Normal;

				ListaIdNotaFiscal.Add(idNotaFiscal);
				// Every page gets the full header with its own id, and the page number goes into
				// the NotaFiscal row.
				GerarIdentificacaoAbrasf(elInfNfse, elInfDecPrest, idNotaFiscal, pagina, xmlns);
				// The authorised PrestadorServico of InfNfse wins. The declaration's Prestador is
				// the fallback, and for it GerarPrestadorAbrasf reads CpfCnpj and
				// InscricaoMunicipal directly.
				GerarPrestadorAbrasf(GetElement("PrestadorServico", elInfNfse, xmlns) ?? GetElement("Prestador", elInfDecPrest, xmlns), idNotaFiscal, xmlns);
				// Both TomadorServico and Tomador are looked up in the declaration, never in
				// InfNfse.
				GerarTomadorAbrasf(GetElement("TomadorServico", elInfDecPrest, xmlns) ?? GetElement("Tomador", elInfDecPrest, xmlns), idNotaFiscal, xmlns);
				GerarServicoAbrasf(elServico, idNotaFiscal, xmlns);
				GerarValoresAbrasf(GetElement("Valores", elServico, xmlns), elServico, GetElement("ValoresNfse", elInfNfse, xmlns), idNotaFiscal, xmlns);
				GerarDadosNFSeCancelada(idNotaFiscal);

				// Service lines are written once, under the first id; CorrigirItensNota then
				// receives the page count to work with them across the ids.
				if (pagina == 1)
				{
					if (elIxviniaItens != null)
						GerarItensNota(elIxviniaItens, elIxviniaVencimentos, dadosAdicionais, idNotaFiscal);
					else
						GerarDadosDescricaoServico(discriminacao, idNotaFiscal);
				}
			}

			// Receives the raw count, which can be 0 even though one page was written.
			CorrigirItensNota(totalPaginas);
		}

		/// <summary>
		/// Adds the NotaFiscal row for this page, with TotalPaginas left empty, and then its
		/// identification row.
		/// </summary>
		private void GerarIdentificacaoAbrasf(XElement elInfNfse, XElement elInfDecPrest, ushort idNotaFiscal, int pagina, string xmlns)
		{
			var nota = dsNFSeDanfe.NotaFiscal.NewNotaFiscalRow();
			nota.IdNotaFiscal = idNotaFiscal.ToString();
			nota.TotalPaginas = string.Empty;
			nota.Pagina = pagina.ToString();
			dsNFSeDanfe.NotaFiscal.AddNotaFiscalRow(nota);

			var identificacao = dsNFSeDanfe.IdentificacaoNF.NewIdentificacaoNFRow();
			identificacao.IdNotaFiscal = idNotaFiscal.ToString();
			identificacao.Numero = TratarCampo(GetElement("Numero", elInfNfse, xmlns), TipoCampo.NumeroInteiro);
			identificacao.CodigoVerificacao = TratarCampo(GetElement("CodigoVerificacao", elInfNfse, xmlns), TipoCampo.Texto);
			identificacao.DataEmissao = TratarCampo(GetElement("DataEmissao", elInfNfse, xmlns), TipoCampo.Data, "dd/MM/yyyy");
			identificacao.OutrasInformacoes = TratarCampo(GetElement("OutrasInformacoes", elInfNfse, xmlns), TipoCampo.Texto);
			// RegimeEspecialTributacao, OptanteSimplesNacional and IncentivoFiscal are read from
			// the declaration, not from InfNfse.
			identificacao.RegimeEspecialTributacao = TratarCampo(GetElement("RegimeEspecialTributacao", elInfDecPrest, xmlns), TipoCampo.NumeroInteiro);
			identificacao.OptanteSimplesNacional = TratarCampo(GetElement("OptanteSimplesNacional", elInfDecPrest, xmlns), TipoCampo.NumeroInteiro);
			identificacao.IncentivadorCultural = TratarCampo(GetElement("IncentivoFiscal", elInfDecPrest, xmlns), TipoCampo.NumeroInteiro);

			// RPS number, series and type come from Rps/IdentificacaoRps of the declaration.
			var elIdentificacaoRps = GetElement("IdentificacaoRps", GetElement("Rps", elInfDecPrest, xmlns), xmlns);
			identificacao.NumeroRps = TratarCampo(GetElement("Numero", elIdentificacaoRps, xmlns), TipoCampo.NumeroInteiro);
			identificacao.Serie = TratarCampo(GetElement("Serie", elIdentificacaoRps, xmlns), TipoCampo.Texto);
			identificacao.Tipo = TratarCampo(GetElement("Tipo", elIdentificacaoRps, xmlns), TipoCampo.NumeroInteiro);

			// Competencia is taken from the declaration first, then from InfNfse. When it parses
			// as a date, only a two-digit month, a slash and a four-digit year are kept; a missing
			// or unparseable value gives an empty string.
			var competencia = TratarCampo(GetElement("Competencia", elInfDecPrest, xmlns) ?? GetElement("Competencia", elInfNfse, xmlns), TipoCampo.Texto);
			identificacao.Competencia = DateTime.TryParse(competencia, out var dataCompetencia)
				? $"{dataCompetencia.Month:00}/{dataCompetencia.Year}"
				: string.Empty;

			dsNFSeDanfe.IdentificacaoNF.AddIdentificacaoNFRow(identificacao);
		}

		/// <summary>
		/// Handles two shapes of provider. InfNfse/PrestadorServico keeps its CNPJ and municipal
		/// registration under IdentificacaoPrestador; the declaration's Prestador has no such
		/// group, so elIdent falls back to elPrestador itself.
		/// </summary>
		private void GerarPrestadorAbrasf(XElement elPrestador, ushort idNotaFiscal, string xmlns)
		{
			var elIdent = GetElement("IdentificacaoPrestador", elPrestador, xmlns) ?? elPrestador;
			// The CNPJ may sit under CpfCnpj or directly under the identification group.
			var elCnpj = GetElement("Cnpj", GetElement("CpfCnpj", elIdent, xmlns), xmlns) ?? GetElement("Cnpj", elIdent, xmlns);
			var elEndereco = GetElement("Endereco", elPrestador, xmlns);
			var elContato = GetElement("Contato", elPrestador, xmlns);

			var linha = dsNFSeDanfe.Prestador.NewPrestadorRow();
			linha.IdNotaFiscal = idNotaFiscal.ToString();
			// The logo always comes from UmEmitente.
			linha.Imagem = UmEmitente.Logotipo;
			// Element is used instead of GetElement here, so a null elPrestador or a missing
			// RazaoSocial falls back to the emitter's name.
			linha.RazaoSocial = elPrestador?.Element(XName.Get("RazaoSocial", xmlns)) != null
				? TratarCampo(GetElement("RazaoSocial", elPrestador, xmlns), TipoCampo.Texto)
				: UmEmitente.RazaoSocial;
			linha.NomeFantasia = TratarCampo(GetElement("NomeFantasia", elPrestador, xmlns), TipoCampo.Texto);
			// Without a CNPJ element, the emitter's CNPJ is masked instead. D14 and D8 are .NET
			// zero-padding formats whose widths match the 14- and 8-digit masks.
			linha.Cnpj = elCnpj != null
				? TratarCampo(elCnpj, TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##")
				: Formatar(UmEmitente.CNPJ, "##.###.###/####-##");
			linha.InscricaoMunicipal = TratarCampo(GetElement("InscricaoMunicipal", elIdent, xmlns), TipoCampo.Texto);
			// Street and number are joined with a comma even when either one is empty.
			linha.Endereco = TratarCampo(GetElement("Endereco", elEndereco, xmlns), TipoCampo.Texto) + ", " + TratarCampo(GetElement("Numero", elEndereco, xmlns), TipoCampo.Texto);
			linha.Complemento = TratarCampo(GetElement("Complemento", elEndereco, xmlns), TipoCampo.Texto);
			linha.Bairro = TratarCampo(GetElement("Bairro", elEndereco, xmlns), TipoCampo.Texto);
			linha.Cep = TratarCampo(GetElement("Cep", elEndereco, xmlns), TipoCampo.NumeroInteiro, "D8", "##.###-###");
			var municipio = TratarCampo(GetElement("CodigoMunicipio", elEndereco, xmlns), TipoCampo.NumeroInteiro);
			// A non-empty MunicipioPrestador replaces the code read from the XML.
			linha.CodMunicipio = string.IsNullOrEmpty(MunicipioPrestador) ? municipio : MunicipioPrestador;
			linha.Uf = TratarCampo(GetElement("Uf", elEndereco, xmlns), TipoCampo.Texto);
			linha.Telefone = TratarTelefone(TratarCampo(GetElement("Telefone", elContato, xmlns), TipoCampo.Texto));
			linha.Email = TratarCampo(GetElement("Email", elContato, xmlns), TipoCampo.Texto);

			dsNFSeDanfe.Prestador.AddPrestadorRow(linha);
		}

		private void GerarTomadorAbrasf(XElement elTomador, ushort idNotaFiscal, string xmlns)
		{
			// With no taker, nothing is added, so that id has no Tomador row.
			if (elTomador == null)
				return;

			var elIdent = GetElement("IdentificacaoTomador", elTomador, xmlns);
			var elCpfCnpj = GetElement("CpfCnpj", elIdent, xmlns);
			var elEndereco = GetElement("Endereco", elTomador, xmlns);
			var elContato = GetElement("Contato", elTomador, xmlns);

			var linha = dsNFSeDanfe.Tomador.NewTomadorRow();
			linha.IdNotaFiscal = idNotaFiscal.ToString();
			linha.RazaoSocial = TratarCampo(GetElement("RazaoSocial", elTomador, xmlns), TipoCampo.Texto);
			// A taker code, when set, is trimmed and appended in parentheses.
			if (!string.IsNullOrEmpty(CodigoTomador))
				linha.RazaoSocial = linha.RazaoSocial + " - (" + CodigoTomador.Trim() + ")";
			// Uses the CNPJ when a Cnpj element exists under CpfCnpj; otherwise uses the CPF with
			// the 11-digit mask.
			linha.CNPJ_CPF = GetElement("Cnpj", elCpfCnpj, xmlns) != null
				? TratarCampo(GetElement("Cnpj", elCpfCnpj, xmlns), TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##")
				: TratarCampo(GetElement("Cpf", elCpfCnpj, xmlns), TipoCampo.NumeroInteiro, "D11", "###.###.###-##");
			linha.InscricaoMunicipal = TratarCampo(GetElement("InscricaoMunicipal", elIdent, xmlns), TipoCampo.Texto);
			linha.Endereco = TratarCampo(GetElement("Endereco", elEndereco, xmlns), TipoCampo.Texto) + ", " + TratarCampo(GetElement("Numero", elEndereco, xmlns), TipoCampo.Texto);
			linha.Complemento = TratarCampo(GetElement("Complemento", elEndereco, xmlns), TipoCampo.Texto);
			linha.Bairro = TratarCampo(GetElement("Bairro", elEndereco, xmlns), TipoCampo.Texto);
			linha.Cep = TratarCampo(GetElement("Cep", elEndereco, xmlns), TipoCampo.NumeroInteiro, "D8", "##.###-###");
			var municipio = TratarCampo(GetElement("CodigoMunicipio", elEndereco, xmlns), TipoCampo.NumeroInteiro);
			// A non-empty MunicipioTomador replaces the code read from the XML.
			linha.CodMunicipio = string.IsNullOrEmpty(MunicipioTomador) ? municipio : MunicipioTomador;
			linha.Uf = TratarCampo(GetElement("Uf", elEndereco, xmlns), TipoCampo.Texto);
			linha.Telefone = TratarTelefone(TratarCampo(GetElement("Telefone", elContato, xmlns), TipoCampo.Texto));
			linha.Email = TratarCampo(GetElement("Email", elContato, xmlns), TipoCampo.Texto);

			dsNFSeDanfe.Tomador.AddTomadorRow(linha);
		}

		/// <summary>
		/// One service row per page id, since IdServico reuses the note id. Nothing is added for a
		/// null Servico.
		/// </summary>
		private void GerarServicoAbrasf(XElement elServico, ushort idNotaFiscal, string xmlns)
		{
			if (elServico == null)
				return;

			var servico = dsNFSeDanfe.Servico.NewServicoRow();
			servico.IdNotaFiscal = idNotaFiscal.ToString();
			servico.IdServico = idNotaFiscal.ToString();
			servico.ItemListaServico = TratarCampo(GetElement("ItemListaServico", elServico, xmlns), TipoCampo.Texto);
			servico.CodigoTributacaoMunicipio = TratarCampo(GetElement("CodigoTributacaoMunicipio", elServico, xmlns), TipoCampo.Texto);
			servico.CodCnae = TratarCampo(GetElement("CodigoCnae", elServico, xmlns), TipoCampo.Texto);
			// DescricaoTributacao and LocalPrestacao come from the processor, not the XML; a
			// non-empty LocalPrestacao replaces the municipality code.
			servico.DescricaoTributacao = DescricaoTributacao;
			var municipio = TratarCampo(GetElement("CodigoMunicipio", elServico, xmlns), TipoCampo.NumeroInteiro);
			servico.CodigoMunicipio = string.IsNullOrEmpty(LocalPrestacao) ? municipio : LocalPrestacao;

			dsNFSeDanfe.Servico.AddServicoRow(servico);
		}

		/// <summary>
		/// Valores do serviço: cada valor vem de ValoresNfse (resultado autorizado) quando existe,
		/// senão de Servico/Valores; páginas Ultima recebem asteriscos.
		/// </summary>
		private void GerarValoresAbrasf(XElement elValores, XElement elServico, XElement elValoresNfse, ushort idNotaFiscal, string xmlns)
		{
			var valores = dsNFSeDanfe.Valores.NewValoresRow();
			valores.IdNotaFiscal = idNotaFiscal.ToString();
			valores.IdServico = idNotaFiscal.ToString();

			// Prefers ValoresNfse and falls back to Servico/Valores field by field, so a partial
			// ValoresNfse still gets the remaining amounts from the declaration. tipoPagina is
			// read as each field is built, so the current page decides between amount and
			// asterisks.
			Func<string, string> valor = nome => tipoPagina == TipoPagina.Normal
				? TratarCampo(GetElement(nome, elValoresNfse, xmlns) ?? GetElement(nome, elValores, xmlns), TipoCampo.NumeroValor, "N2")
				: textoAsterisco;

			valores.ValorServicos = valor("ValorServicos");
			valores.ValorDeducoes = valor("ValorDeducoes");
			valores.ValorPis = valor("ValorPis");
			valores.ValorCofins = valor("ValorCofins");
			valores.ValorInss = valor("ValorInss");
			valores.ValorIr = valor("ValorIr");
			valores.ValorCsll = valor("ValorCsll");
			valores.OutrasRetencoes = valor("OutrasRetencoes");
			valores.ValorIss = valor("ValorIss");
			valores.ValorIssRetido = valor("ValorIssRetido");
			valores.BaseCalculo = valor("BaseCalculo");
			valores.ValorLiquidoNfse = valor("ValorLiquidoNfse");
			valores.DescontoCondicionado = valor("DescontoCondicionado");
			valores.DescontoIncondicionado = valor("DescontoIncondicionado");

			decimal aliquota;
			// The aliquota also prefers ValoresNfse. The point becomes a comma before parsing with
			// the current culture, which fits a comma decimal separator, and a failed parse leaves
			// 0.
			decimal.TryParse((GetElement("Aliquota", elValoresNfse, xmlns) ?? GetElement("Aliquota", elValores, xmlns))?.Value.Replace('.', ','), out aliquota);
			// Values below 1 are read as fractions: 0.05 becomes 5, while 2.5 stays 2.5 and 0
			// stays 0.
			if (aliquota < 1)
				aliquota = aliquota * 100;
			valores.Aliquota = tipoPagina == TipoPagina.Normal ? aliquota.ToString("N2") : textoAsterisco;

			// IssRetido is looked for in Servico first, then in Valores.
			valores.IssRetido = TratarCampo(GetElement("IssRetido", elServico, xmlns) ?? GetElement("IssRetido", elValores, xmlns), TipoCampo.NumeroInteiro);
			// A 0 is printed as 2, the same code GerarValoresNacional writes when tpRetISSQN is
			// not 2.
			if (valores.IssRetido.Equals("0"))
				valores.IssRetido = "2";

			dsNFSeDanfe.Valores.AddValoresRow(valores);
		}

		#endregion

		#region Sistemas no leiaute ABRASF 2.0x

		/// <summary>
		/// Returns the first InfNfse in document order, matching the local name only, or null when
		/// the document has none.
		/// </summary>
		private XElement ObterDataSetGinfesTagXml(XDocument xml)
		{
			// The InfNfse may sit under CompNfse/Nfse, under Nfse or be reached from the root,
			// in the ABRASF namespace or without one.
			return xml.Root.DescendantsAndSelf().FirstOrDefault(x => x.Name.LocalName == "InfNfse");
		}

		private void AdicionarNotaGinfesTagXml(XElement elInfNfse, ushort idNotaFiscal)
		{
			// The namespace is taken from InfNfse itself, so documents with and without the ABRASF
			// namespace are read alike.
			var xmlns = elInfNfse.Name.NamespaceName;
			// The declaration is DeclaracaoPrestacaoServico/InfDeclaracaoPrestacaoServico under
			// InfNfse. No Ixvinia groups are passed, so the description lines come from
			// Discriminacao.
			var elInfDecPrest = GetElement("InfDeclaracaoPrestacaoServico", GetElement("DeclaracaoPrestacaoServico", elInfNfse, xmlns), xmlns);
			AdicionarNotaAbrasf(elInfNfse, elInfDecPrest, xmlns, idNotaFiscal, null, null, null);
		}

		private void AdicionarNotaFiscalEddyData(XElement elInfNfse, XElement elInfDecPrest, XElement elIdentificacaoRps, XElement elServico,
			ushort idNotaFiscal, int pagina, XElement elIxviniaItens, XElement elIxviniaVencimentos, string dadosAdicionais)
		{
			// Only InfNfse, its declaration and the Ixvinia groups reach AdicionarNotaAbrasf,
			// which finds the other elements itself; the namespace is the one of InfNfse.
			AdicionarNotaAbrasf(elInfNfse, elInfDecPrest, elInfNfse.Name.NamespaceName, idNotaFiscal, elIxviniaItens, elIxviniaVencimentos, dadosAdicionais);
		}

		private void AdicionarNotaDSFV204(int pagina, XElement elIxviniaDadosPrestador, XElement elPrestador, XElement elInfNfse, XElement elInfDecPrest,
			XElement elTomador, XElement elServicos, string xmlns, XElement elValores, XElement elIxviniaItens, XElement elIxviniaVencimentos,
			string itenServico, string dadosAdicionais, ushort idNotaFiscal, XElement elValoresNfse)
		{
			// Same flow with the caller's namespace; AdicionarNotaAbrasf numbers the pages itself,
			// starting at 1.
			AdicionarNotaAbrasf(elInfNfse, elInfDecPrest, xmlns, idNotaFiscal, elIxviniaItens, elIxviniaVencimentos, dadosAdicionais);
		}

		private void AdicionarNotaGov(ushort idNotaFiscal, XElement elPrestador, XElement elRps, XElement elInfNfse, string xmlns,
			XElement elTomador, XElement elServico, XElement elValoresNfse, string discriminacao)
		{
			// The declaration is taken as the parent of Rps, so elRps must not be null.
			AdicionarNotaAbrasf(elInfNfse, elRps.Parent, xmlns, idNotaFiscal, null, null, null);
		}

		/// <summary>
		/// Adds the identification row for the given page and returns the aliquota through the ref
		/// parameter. Servico/Valores/Aliquota of the declaration is preferred over ValoresNfse.
		/// Unlike GerarValoresAbrasf, values below 1 are not scaled, and a failed parse sets 0.
		/// </summary>
		private void GerarDadosNotaFiscalIssNetV204(XElement elInfNfse, XElement elInfDecPrestacao, XElement elDeclaracao, ushort idNotaFiscal,
			int pagina, string xmlns, ref decimal aliquota)
		{
			GerarIdentificacaoAbrasf(elInfNfse, elInfDecPrestacao, idNotaFiscal, pagina, xmlns);
			var elAliquota = GetElement("Aliquota", GetElement("Valores", GetElement("Servico", elInfDecPrestacao, xmlns), xmlns), xmlns)
				?? GetElement("Aliquota", GetElement("ValoresNfse", elInfNfse, xmlns), xmlns);
			decimal.TryParse(elAliquota?.Value.Replace('.', ','), out aliquota);
		}

		private void GerarDadosPrestadorIssNetV204(XElement elInfNfse, ushort idNotaFiscal, string xmlns)
		{
			// Only the authorised PrestadorServico is used here, without the declaration fallback.
			GerarPrestadorAbrasf(GetElement("PrestadorServico", elInfNfse, xmlns), idNotaFiscal, xmlns);
		}

		private void GerarDadosTomadorIssNetv204(XElement elInfNfse, XElement elInfDecPrestacao, ushort idNotaFiscal, string xmlns)
		{
			GerarTomadorAbrasf(GetElement("TomadorServico", elInfDecPrestacao, xmlns) ?? GetElement("Tomador", elInfDecPrestacao, xmlns), idNotaFiscal, xmlns);
		}

		/// <summary>
		/// Linha de serviço e linhas da discriminação desta nota de página única.
		/// </summary>
		private void GerarDadosServicoIssNetv204(XElement elInfNfse, XElement elInfDecPrestacao, ushort idNotaFiscal, string xmlns, TipoPagina tipoPagina)
		{
			// Discriminacao alone becomes the description here; OutrasInformacoes is not appended
			// as it is in AdicionarNotaAbrasf.
			var elServico = GetElement("Servico", elInfDecPrestacao, xmlns);
			GerarServicoAbrasf(elServico, idNotaFiscal, xmlns);
			GerarDadosDescricaoServico(TratarCampo(GetElement("Discriminacao", elServico, xmlns)), idNotaFiscal);
			// A page count of 1, as this path never splits the note.
			CorrigirItensNota(1);
		}

		/// <summary>
		/// Valores da nota (ABRASF ou nacional, pelo nome do elemento); o que falta no xml
		/// autorizado é lido do grupo do unificador com o mesmo nome.
		/// </summary>
		private void CarregarDadosValoresServicoIssNet(XElement elValores, string idServico, ushort idNotaFiscal, string xmlns, string xmlnsUnificado,
			XElement elUnificado, ref string valorCofins, ref string valorCsll, ref string valorDeducoes, ref string valorInss, ref string valorIr,
			ref string valorIssRetido, ref string valorLiquidoNfse, ref string valorIss, ref string aliquotaServico, ref string valorPis,
			ref string valorServicos, ref string descontoCondicionado, ref string descontoIncondicionado, ref string baseCalculo,
			ref string outrasRetencoes, ref string issRetido)
		{
			// Each field lists the ABRASF name first and the national name second. For each name
			// the authorised values are tried before the Ixvinia group, so for COFINS the order is
			// ValorCofins in elValores, ValorCofins in elUnificado, vCofins in elValores, then
			// vCofins in elUnificado. Select is lazy, so the search stops at the first hit. Pages
			// other than Normal get asterisks without any lookup.
			Func<string[], string> valor = nomes =>
			{
				if (tipoPagina != TipoPagina.Normal)
					return textoAsterisco;
				var el = nomes.Select(n => GetElement(n, elValores, xmlns) ?? GetElement(n, elUnificado, xmlnsUnificado)).FirstOrDefault(e => e != null);
				return TratarCampo(el, TipoCampo.NumeroValor, "N2");
			};

			valorCofins = valor(new[] { "ValorCofins", "vCofins" });
			valorCsll = valor(new[] { "ValorCsll", "vRetCSLL" });
			valorDeducoes = valor(new[] { "ValorDeducoes", "vCalcDR" });
			valorInss = valor(new[] { "ValorInss", "vRetCP" });
			valorIr = valor(new[] { "ValorIr", "vRetIRRF" });
			valorIssRetido = valor(new[] { "ValorIssRetido", "vTotalRet" });
			valorLiquidoNfse = valor(new[] { "ValorLiquidoNfse", "vLiq" });
			valorIss = valor(new[] { "ValorIss", "vISSQN" });
			aliquotaServico = valor(new[] { "Aliquota", "pAliqAplic" });
			valorPis = valor(new[] { "ValorPis", "vPis" });
			// Nacional: infNFSe/valores has no vServ; the declared value is the DPS one (infDPS/valores/vServPrest/vServ).
			var vServDps = GetElement("vServ", elValores, xmlns) == null ? elValores?.Parent?.Descendants(XName.Get("vServ", xmlns)).FirstOrDefault() : null;
			// The DPS value is used only on Normal pages. Otherwise valor supplies the asterisks,
			// and without a DPS value the usual name lookup runs. The DPS vServ is only sought
			// when elValores has no direct vServ child, and it is the first vServ found anywhere
			// under the parent of elValores.
			valorServicos = vServDps != null && tipoPagina == TipoPagina.Normal ? TratarCampo(vServDps, TipoCampo.NumeroValor, "N2") : valor(new[] { "ValorServicos", "vServ" });
			descontoCondicionado = valor(new[] { "DescontoCondicionado", "vDescCond" });
			descontoIncondicionado = valor(new[] { "DescontoIncondicionado", "vDescIncond" });
			baseCalculo = valor(new[] { "BaseCalculo", "vBC" });
			// OutrasRetencoes has no national counterpart name.
			outrasRetencoes = valor(new[] { "OutrasRetencoes" });

			// IssRetido is looked for beside the values group first, then inside it, only in the
			// authorised namespace and never in the Ixvinia group; a 0 becomes 2 as in
			// GerarValoresAbrasf.
			issRetido = TratarCampo(GetElement("IssRetido", elValores?.Parent, xmlns) ?? GetElement("IssRetido", elValores, xmlns), TipoCampo.NumeroInteiro);
			if (issRetido.Equals("0"))
				issRetido = "2";
		}

		/// <summary>
		/// The parent of elPrestador is treated as InfNfse for the identification row, and the
		/// namespace comes from the declaration. This call creates the IdentificacaoNF row that
		/// AdicionarDadosRpsBetha later completes.
		/// </summary>
		private void AdicionarDadosPrestadorServicoBetha(int pagina, XElement elDadosPrestador, XElement elPrestador, XElement elInfDec, ushort idNotaFiscal)
		{
			var xmlns = elInfDec.Name.NamespaceName;
			GerarIdentificacaoAbrasf(elPrestador?.Parent, elInfDec, idNotaFiscal, pagina, xmlns);
			GerarPrestadorAbrasf(elPrestador, idNotaFiscal, xmlns);
		}

		/// <summary>
		/// Adds the service row and the description from Discriminacao in the element's own
		/// namespace, as a single page.
		/// </summary>
		private void AdicionarDadosServicoBetha(XElement elServico, ushort idNotaFiscal)
		{
			var xmlns = elServico.Name.NamespaceName;
			GerarServicoAbrasf(elServico, idNotaFiscal, xmlns);
			GerarDadosDescricaoServico(TratarCampo(GetElement("Discriminacao", elServico, xmlns)), idNotaFiscal);
			CorrigirItensNota(1);
		}

		/// <summary>
		/// A identificação do RPS completa a linha de identificação da nota.
		/// </summary>
		private void AdicionarDadosRpsBetha(XElement elIdRps, ushort idNotaFiscal)
		{
			// Needs the row already added for this id by GerarIdentificacaoAbrasf. With no RPS
			// element or no such row, nothing changes; otherwise the number, series and type are
			// overwritten.
			var identificacao = dsNFSeDanfe.IdentificacaoNF.FindByIdNotaFiscal(idNotaFiscal.ToString());
			if (elIdRps == null || identificacao == null)
				return;

			var xmlns = elIdRps.Name.NamespaceName;
			identificacao.NumeroRps = TratarCampo(GetElement("Numero", elIdRps, xmlns), TipoCampo.NumeroInteiro);
			identificacao.Serie = TratarCampo(GetElement("Serie", elIdRps, xmlns), TipoCampo.Texto);
			identificacao.Tipo = TratarCampo(GetElement("Tipo", elIdRps, xmlns), TipoCampo.NumeroInteiro);
		}

		private void AdicionarDadosValoresServicoBetha(XElement elValoresNfse, ushort idNotaFiscal)
		{
			// Servico is the first descendant of the values group's parent with that local name,
			// in any namespace.
			var elServico = elValoresNfse?.Parent.Descendants().FirstOrDefault(x => x.Name.LocalName == "Servico");
			var xmlns = elValoresNfse?.Name.NamespaceName ?? string.Empty;
			GerarValoresAbrasf(GetElement("Valores", elServico, xmlns), elServico, elValoresNfse, idNotaFiscal, xmlns);
		}

		private void AdicionarDadosTomadorBetha(XElement elTomador, ushort idNotaFiscal)
		{
			// Uses the namespace of the taker element itself, or an empty string when there is no
			// taker, in which case GerarTomadorAbrasf adds nothing.
			GerarTomadorAbrasf(elTomador, idNotaFiscal, elTomador?.Name.NamespaceName ?? string.Empty);
		}

		#endregion

		#region Leiaute nacional (infNFSe / DPS)

		/// <summary>
		/// The same page loop as AdicionarNotaAbrasf, for the national layout. The pagina argument
		/// is overwritten by the loop, which always starts at 1.
		/// </summary>
		private void AdicionarNotaNacional(int pagina, XElement elIxviniaDadosPrestador, XElement elEmit, XElement elInfNFse, XElement elInfDPS,
			XElement elTomador, XElement elServicos, string xmlns, XElement elValores, XElement elIxviniaItens, XElement elIxviniaVencimentos,
			XElement elItemServico, XElement elRegTrib, string dadosAdicionais, ushort idNotaFiscal, XElement elValoresDPS)
		{
			tipoPagina = TipoPagina.Normal;

			// The description is the service text xDescServ followed by xInfComp from infoCompl.
			var discriminacao = TratarCampo(GetElement("xDescServ", elItemServico, xmlns));
			var infoCompl = TratarCampo(GetElement("xInfComp", GetElement("infoCompl", elServicos, xmlns), xmlns));
			if (!string.IsNullOrEmpty(infoCompl))
				discriminacao += "\n" + infoCompl;
			// dadosAdicionais joins the description only when there are no Ixvinia items; with
			// items it reaches GerarItensNota instead, so it is printed once either way.
			if (elIxviniaItens == null && !string.IsNullOrEmpty(dadosAdicionais))
				discriminacao += "\n" + dadosAdicionais;

			var totalPaginas = elIxviniaItens != null
				? ObterTotalPaginasIxvinia(elIxviniaItens, elIxviniaVencimentos, dadosAdicionais)
				: ObterTotalPaginas(discriminacao);

			if (totalPaginas > 1)
				tipoPagina = TipoPagina.Ultima;

			for (pagina = 1; pagina <= Math.Max(totalPaginas, 1); pagina++)
			{
				if (pagina > 1)
					idNotaFiscal++;
				if (pagina > 1 && pagina == totalPaginas)
					tipoPagina = TipoPagina.Normal;

				ListaIdNotaFiscal.Add(idNotaFiscal);
				GerarIdentificacaoNacional(elInfNFse, elInfDPS, elRegTrib, idNotaFiscal, pagina, xmlns);
				// The provider combines the authorised emit group with the DPS prest group, which
				// supplies the CNPJ and IM when emit lacks them.
				GerarPrestadorNacional(elEmit, GetElement("prest", elInfDPS, xmlns), idNotaFiscal, xmlns);
				GerarTomadorNacional(elTomador, idNotaFiscal, xmlns);
				GerarServicoNacional(elServicos, idNotaFiscal, xmlns);
				// Both groups are needed: the authorised totals come from infNFSe, while the
				// service value, discounts and federal taxes come from the DPS.
				GerarValoresNacional(elValores, elValoresDPS, idNotaFiscal, xmlns);
				GerarDadosNFSeCancelada(idNotaFiscal);

				if (pagina == 1)
				{
					if (elIxviniaItens != null)
						GerarItensNota(elIxviniaItens, elIxviniaVencimentos, dadosAdicionais, idNotaFiscal);
					else
						GerarDadosDescricaoServico(discriminacao, idNotaFiscal);
				}
			}

			CorrigirItensNota(totalPaginas);
		}

		/// <summary>
		/// Works like GerarIdentificacaoAbrasf but reads infNFSe, infDPS and the regime group. RPS
		/// type and nature of operation have no source here and are set empty.
		/// </summary>
		private void GerarIdentificacaoNacional(XElement elInfNFse, XElement elInfDPS, XElement elRegTrib, ushort idNotaFiscal, int pagina, string xmlns)
		{
			var nota = dsNFSeDanfe.NotaFiscal.NewNotaFiscalRow();
			nota.IdNotaFiscal = idNotaFiscal.ToString();
			nota.TotalPaginas = string.Empty;
			nota.Pagina = pagina.ToString();
			dsNFSeDanfe.NotaFiscal.AddNotaFiscalRow(nota);

			var identificacao = dsNFSeDanfe.IdentificacaoNF.NewIdentificacaoNFRow();
			identificacao.IdNotaFiscal = idNotaFiscal.ToString();
			identificacao.Numero = TratarCampo(GetElement("nNFSe", elInfNFse, xmlns), TipoCampo.NumeroInteiro);
			// The verification code is the infNFSe Id without its three-letter prefix.
			var id = elInfNFse?.Attribute("Id")?.Value;
			// An Id of three characters or fewer, or no Id at all, gives an empty code.
			identificacao.CodigoVerificacao = id != null && id.Length > 3 ? id.Substring(3) : string.Empty;
			identificacao.DataEmissao = TratarCampo(GetElement("dhEmi", elInfDPS, xmlns), TipoCampo.Data, "dd/MM/yyyy");
			identificacao.RegimeEspecialTributacao = TratarCampo(GetElement("regEspTrib", elRegTrib, xmlns), TipoCampo.NumeroInteiro);
			identificacao.OptanteSimplesNacional = TratarCampo(GetElement("opSimpNac", elRegTrib, xmlns), TipoCampo.NumeroInteiro);
			// The series is treated as a whole number here, while the ABRASF routine treats it as
			// text.
			identificacao.Serie = TratarCampo(GetElement("serie", elInfDPS, xmlns), TipoCampo.NumeroInteiro);
			identificacao.NumeroRps = TratarCampo(GetElement("nDPS", elInfDPS, xmlns), TipoCampo.NumeroInteiro);
			identificacao.Tipo = string.Empty;
			identificacao.NaturezaOperacao = string.Empty;
			identificacao.OutrasInformacoes = TratarCampo(GetElement("xOutInf", elInfNFse, xmlns), TipoCampo.Texto);
			// dCompet parsed as a date keeps only its month and year; an unparseable or missing
			// value gives an empty string.
			identificacao.Competencia = DateTime.TryParse(GetElement("dCompet", elInfDPS, xmlns)?.Value, out var competencia)
				? competencia.ToString("MM/yyyy")
				: string.Empty;

			dsNFSeDanfe.IdentificacaoNF.AddIdentificacaoNFRow(identificacao);
		}

		/// <summary>
		/// Name, trade name, address and contact come only from emit; the CNPJ prefers emit and
		/// falls back to prest.
		/// </summary>
		private void GerarPrestadorNacional(XElement elEmit, XElement elPrest, ushort idNotaFiscal, string xmlns)
		{
			var elEnderNac = GetElement("enderNac", elEmit, xmlns);

			var prestador = dsNFSeDanfe.Prestador.NewPrestadorRow();
			prestador.IdNotaFiscal = idNotaFiscal.ToString();
			prestador.Imagem = UmEmitente.Logotipo;
			prestador.RazaoSocial = TratarCampo(GetElement("xNome", elEmit, xmlns), TipoCampo.Texto);
			prestador.NomeFantasia = TratarCampo(GetElement("xFant", elEmit, xmlns), TipoCampo.Texto);
			prestador.Cnpj = TratarCampo(GetElement("CNPJ", elEmit, xmlns) ?? GetElement("CNPJ", elPrest, xmlns), TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##");
			// A municipal registration configured on UmEmitente wins over the XML, where prest is
			// tried before emit.
			prestador.InscricaoMunicipal = !string.IsNullOrEmpty(UmEmitente.InscricaoMunicipal)
				? UmEmitente.InscricaoMunicipal
				: TratarCampo(GetElement("IM", elPrest, xmlns) ?? GetElement("IM", elEmit, xmlns), TipoCampo.Texto);
			// Street and number go to separate columns here, while the other provider routines
			// join them with a comma.
			prestador.Endereco = TratarCampo(GetElement("xLgr", elEnderNac, xmlns), TipoCampo.Texto);
			prestador.Numero = TratarCampo(GetElement("nro", elEnderNac, xmlns), TipoCampo.Texto);
			prestador.Complemento = TratarCampo(GetElement("xCpl", elEnderNac, xmlns), TipoCampo.Texto);
			prestador.Bairro = TratarCampo(GetElement("xBairro", elEnderNac, xmlns), TipoCampo.Texto);
			prestador.Uf = TratarCampo(GetElement("UF", elEnderNac, xmlns), TipoCampo.Texto);
			prestador.Cep = TratarCampo(GetElement("CEP", elEnderNac, xmlns), TipoCampo.NumeroInteiro, "D8", "##.###-###");
			var municipio = TratarCampo(GetElement("cMun", elEnderNac, xmlns), TipoCampo.NumeroInteiro);
			prestador.CodMunicipio = string.IsNullOrEmpty(MunicipioPrestador) ? municipio : MunicipioPrestador;
			prestador.Telefone = TratarTelefone(TratarCampo(GetElement("fone", elEmit, xmlns), TipoCampo.Texto));
			prestador.Email = TratarCampo(GetElement("email", elEmit, xmlns), TipoCampo.Texto);

			dsNFSeDanfe.Prestador.AddPrestadorRow(prestador);
		}

		private void GerarTomadorNacional(XElement elToma, ushort idNotaFiscal, string xmlns)
		{
			if (elToma == null)
				return;

			// The address lines come from end, while the CEP and the municipality code come from
			// its endNac child.
			var elEnd = GetElement("end", elToma, xmlns);
			var elEndNac = GetElement("endNac", elEnd, xmlns);

			var tomador = dsNFSeDanfe.Tomador.NewTomadorRow();
			tomador.IdNotaFiscal = idNotaFiscal.ToString();
			tomador.RazaoSocial = TratarCampo(GetElement("xNome", elToma, xmlns), TipoCampo.Texto);
			if (!string.IsNullOrEmpty(CodigoTomador))
				tomador.RazaoSocial = tomador.RazaoSocial + " - (" + CodigoTomador.Trim() + ")";
			// Uses the CNPJ when present; otherwise uses the CPF with the 11-digit mask.
			tomador.CNPJ_CPF = GetElement("CNPJ", elToma, xmlns) != null
				? TratarCampo(GetElement("CNPJ", elToma, xmlns), TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##")
				: TratarCampo(GetElement("CPF", elToma, xmlns), TipoCampo.NumeroInteiro, "D11", "###.###.###-##");
			tomador.InscricaoMunicipal = TratarCampo(GetElement("IM", elToma, xmlns), TipoCampo.Texto);
			tomador.Endereco = TratarCampo(GetElement("xLgr", elEnd, xmlns), TipoCampo.Texto) + ", " + TratarCampo(GetElement("nro", elEnd, xmlns), TipoCampo.Texto);
			tomador.Complemento = TratarCampo(GetElement("xCpl", elEnd, xmlns), TipoCampo.Texto);
			tomador.Bairro = TratarCampo(GetElement("xBairro", elEnd, xmlns), TipoCampo.Texto);
			tomador.Cep = TratarCampo(GetElement("CEP", elEndNac, xmlns), TipoCampo.NumeroInteiro, "D8", "##.###-###");
			var municipio = TratarCampo(GetElement("cMun", elEndNac, xmlns), TipoCampo.NumeroInteiro);
			tomador.CodMunicipio = string.IsNullOrEmpty(MunicipioTomador) ? municipio : MunicipioTomador;
			tomador.Telefone = TratarTelefone(TratarCampo(GetElement("fone", elToma, xmlns), TipoCampo.Texto));
			tomador.Email = TratarCampo(GetElement("email", elToma, xmlns), TipoCampo.Texto);

			dsNFSeDanfe.Tomador.AddTomadorRow(tomador);
		}

		/// <summary>
		/// Service codes come from cServ: cTribNac fills ItemListaServico and cTribMun the
		/// municipal code. The place of service is locPrest/cLocPrestacao unless LocalPrestacao is
		/// set.
		/// </summary>
		private void GerarServicoNacional(XElement elServ, ushort idNotaFiscal, string xmlns)
		{
			var elCServ = GetElement("cServ", elServ, xmlns);

			var servico = dsNFSeDanfe.Servico.NewServicoRow();
			servico.IdNotaFiscal = idNotaFiscal.ToString();
			servico.IdServico = idNotaFiscal.ToString();
			servico.ItemListaServico = TratarCampo(GetElement("cTribNac", elCServ, xmlns), TipoCampo.Texto);
			servico.CodigoTributacaoMunicipio = TratarCampo(GetElement("cTribMun", elCServ, xmlns), TipoCampo.Texto);
			servico.DescricaoTributacao = DescricaoTributacao;
			var municipio = TratarCampo(GetElement("cLocPrestacao", GetElement("locPrest", elServ, xmlns), xmlns), TipoCampo.NumeroInteiro);
			servico.CodigoMunicipio = string.IsNullOrEmpty(LocalPrestacao) ? municipio : LocalPrestacao;

			dsNFSeDanfe.Servico.AddServicoRow(servico);
		}

		/// <summary>
		/// Totais de infNFSe/valores (resultado autorizado) e valores declarados em infDPS/valores.
		/// </summary>
		private void GerarValoresNacional(XElement elValoresNFSe, XElement elValoresDPS, ushort idNotaFiscal, string xmlns)
		{
			// DPS tax groups: tribMun holds the municipal rate and the retention type, and tribFed
			// holds the federal retentions, with PIS and COFINS one level deeper in piscofins.
			var elTrib = GetElement("trib", elValoresDPS, xmlns);
			var elTribMun = GetElement("tribMun", elTrib, xmlns);
			var elTribFed = GetElement("tribFed", elTrib, xmlns);
			var elPisCofins = GetElement("piscofins", elTribFed, xmlns);
			var elDescontos = GetElement("vDescCondIncond", elValoresDPS, xmlns);

			// Every amount follows one rule: N2 formatting on Normal pages, asterisks otherwise.
			Func<XElement, string> valor = el => tipoPagina == TipoPagina.Normal ? TratarCampo(el, TipoCampo.NumeroValor, "N2") : textoAsterisco;

			var valores = dsNFSeDanfe.Valores.NewValoresRow();
			valores.IdNotaFiscal = idNotaFiscal.ToString();
			valores.IdServico = idNotaFiscal.ToString();
			valores.ValorServicos = valor(GetElement("vServ", GetElement("vServPrest", elValoresDPS, xmlns), xmlns));
			valores.DescontoIncondicionado = valor(GetElement("vDescIncond", elDescontos, xmlns));
			valores.DescontoCondicionado = valor(GetElement("vDescCond", elDescontos, xmlns));
			valores.ValorDeducoes = valor(GetElement("vCalcDR", elValoresNFSe, xmlns));
			valores.BaseCalculo = valor(GetElement("vBC", elValoresNFSe, xmlns));
			// The applied rate of the authorised note is preferred, with the declared pAliq as the
			// fallback; neither gets the below-1 scaling of GerarValoresAbrasf.
			valores.Aliquota = valor(GetElement("pAliqAplic", elValoresNFSe, xmlns) ?? GetElement("pAliq", elTribMun, xmlns));
			valores.ValorIss = valor(GetElement("vISSQN", elValoresNFSe, xmlns));
			valores.ValorIssRetido = valor(GetElement("vTotalRet", elValoresNFSe, xmlns));
			valores.ValorLiquidoNfse = valor(GetElement("vLiq", elValoresNFSe, xmlns));
			valores.ValorPis = valor(GetElement("vPis", elPisCofins, xmlns));
			valores.ValorCofins = valor(GetElement("vCofins", elPisCofins, xmlns));
			valores.ValorInss = valor(GetElement("vRetCP", elTribFed, xmlns));
			valores.ValorIr = valor(GetElement("vRetIRRF", elTribFed, xmlns));
			valores.ValorCsll = valor(GetElement("vRetCSLL", elTribFed, xmlns));
			// With no national source, this is the empty lookup on Normal pages and asterisks on
			// the others.
			valores.OutrasRetencoes = valor(null);
			// tpRetISSQN 2 (retained by the taker) prints as retained ("1"); anything else as "2".
			valores.IssRetido = TratarCampo(GetElement("tpRetISSQN", elTribMun, xmlns), TipoCampo.NumeroInteiro) == "2" ? "1" : "2";

			dsNFSeDanfe.Valores.AddValoresRow(valores);
		}

		private void GerarDadosNotaFiscalIssNetV101(XElement elEmit, XElement elInfDPS, ushort idNotaFiscal, int pagina, string xmlns, ref decimal aliquota)
		{
			// The parent of elEmit is taken as infNFSe, and regTrib is read under infDPS/prest.
			GerarIdentificacaoNacional(elEmit?.Parent, elInfDPS, GetElement("regTrib", GetElement("prest", elInfDPS, xmlns), xmlns), idNotaFiscal, pagina, xmlns);
			var elTribMun = GetElement("tribMun", GetElement("trib", GetElement("valores", elInfDPS, xmlns), xmlns), xmlns);
			// Returns pAliq from infDPS/valores/trib/tribMun, or 0 when it is missing or
			// unparseable.
			decimal.TryParse(GetElement("pAliq", elTribMun, xmlns)?.Value.Replace('.', ','), out aliquota);
		}

		private void GerarDadosPrestadorIssNetV101(XElement elEmit, XElement elPrest, XElement elDadosPrestador, ushort idNotaFiscal, string xmlns)
		{
			GerarPrestadorNacional(elEmit, elPrest, idNotaFiscal, xmlns);
		}

		private void GerarDadosTomadorIssNetv101(XElement elInfoCompl, XElement elToma, ushort idNotaFiscal, string xmlns)
		{
			GerarTomadorNacional(elToma, idNotaFiscal, xmlns);
		}

		/// <summary>
		/// Linha de serviço (com a alíquota lida na identificação) e linhas da descrição do
		/// serviço e das informações complementares, nesta nota de página única.
		/// </summary>
		private void GerarDadosServicoIssNetv101(XElement elCServ, XElement elValoresDPS, XElement elInfoCompl, ushort idNotaFiscal, string xmlns,
			TipoPagina tipoPagina, decimal aliquota)
		{
			// The parent of cServ is the serv group that GerarServicoNacional expects.
			GerarServicoNacional(elCServ?.Parent, idNotaFiscal, xmlns);

			var descricao = TratarCampo(GetElement("xDescServ", elCServ, xmlns));
			var infoCompl = TratarCampo(GetElement("xInfComp", elInfoCompl, xmlns));
			if (!string.IsNullOrEmpty(infoCompl))
				descricao += "\n" + infoCompl;
			// The tipoPagina tested here is the parameter, which hides the field of the same name.
			// A positive aliquota on a Normal page adds one line, so 5 prints as 5 with two
			// decimals followed by a percent sign.
			if (tipoPagina == TipoPagina.Normal && aliquota > 0)
				descricao += "\nAlíquota ISS: " + aliquota.ToString("N2") + "%";
			GerarDadosDescricaoServico(descricao, idNotaFiscal);
			CorrigirItensNota(1);
		}

		/// <summary>
		/// Vencimentos da cobrança do unificador, como linhas de itens da nota.
		/// </summary>
		private void GerarDadosFaturaIssNetV101(XElement elIxviniaVencimentos, ushort idNotaFiscal)
		{
			// Numbering continues after the items already stored for this id: with 3 description
			// lines, the first due date becomes item 4. elIxviniaVencimentos must not be null.
			var idServico = dsNFSeDanfe.Itens.Count(x => x.IdNotaFiscal == idNotaFiscal.ToString());
			foreach (var elVencimento in elIxviniaVencimentos.Elements())
			{
				var item = dsNFSeDanfe.Itens.NewItensRow();
				item.IdNotaFiscal = idNotaFiscal.ToString();
				item.IdServico = (++idServico).ToString();
				// Each due-date element becomes one line made of its children's values, joined by
				// spaces in document order.
				item.Discriminacao = string.Join(" ", elVencimento.Elements().Select(x => x.Value));
				dsNFSeDanfe.Itens.AddItensRow(item);
			}
		}

		#endregion

		#region DSF, São Paulo e SigIssWeb (xml autorizado convertido, sem namespace)

		/// <summary>
		/// Prestador com os dados cadastrais do emitente e o endereço do grupo
		/// Ixvinia_DadosPrestador do unificador.
		/// </summary>
		private void GerarPrestadorIxvinia(XElement elDadosPrestador, string razaoSocial, string inscricaoMunicipal, int idNotaFiscal)
		{
			// The CNPJ, logo and municipality always come from the emitter and the processor
			// settings; the name and the registration fall back to the emitter only when the given
			// values are empty.
			var prestador = dsNFSeDanfe.Prestador.NewPrestadorRow();
			prestador.IdNotaFiscal = idNotaFiscal.ToString();
			prestador.Imagem = UmEmitente.Logotipo;
			prestador.RazaoSocial = string.IsNullOrEmpty(razaoSocial) ? UmEmitente.RazaoSocial : razaoSocial;
			prestador.Cnpj = Formatar(UmEmitente.CNPJ, "##.###.###/####-##");
			prestador.InscricaoMunicipal = string.IsNullOrEmpty(inscricaoMunicipal) ? UmEmitente.InscricaoMunicipal : inscricaoMunicipal;
			// The address fields are read from the Ixvinia group in xmlnsHost.
			prestador.Endereco = TratarCampo(GetElement("Ixvinia_Endereco", elDadosPrestador, xmlnsHost)) + ", " + TratarCampo(GetElement("Ixvinia_Numero", elDadosPrestador, xmlnsHost));
			prestador.Complemento = TratarCampo(GetElement("Ixvinia_Complemento", elDadosPrestador, xmlnsHost));
			prestador.Bairro = TratarCampo(GetElement("Ixvinia_Bairro", elDadosPrestador, xmlnsHost));
			prestador.Uf = TratarCampo(GetElement("Ixvinia_UF", elDadosPrestador, xmlnsHost));
			prestador.Cep = TratarCampo(GetElement("Ixvinia_CEP", elDadosPrestador, xmlnsHost), TipoCampo.NumeroInteiro, "D8", "##.###-###");
			prestador.CodMunicipio = MunicipioPrestador;
			prestador.Telefone = TratarTelefone(TratarCampo(GetElement("Ixvinia_Telefone", elDadosPrestador, xmlnsHost)));
			prestador.Email = TratarCampo(GetElement("Ixvinia_Email", elDadosPrestador, xmlnsHost));
			dsNFSeDanfe.Prestador.AddPrestadorRow(prestador);
		}

		/// <summary>
		/// Adds the page row only, with TotalPaginas empty, for callers that build the
		/// identification row themselves.
		/// </summary>
		private void GerarPaginaNota(int idNotaFiscal, int pagina)
		{
			var nota = dsNFSeDanfe.NotaFiscal.NewNotaFiscalRow();
			nota.IdNotaFiscal = idNotaFiscal.ToString();
			nota.TotalPaginas = string.Empty;
			nota.Pagina = pagina.ToString();
			dsNFSeDanfe.NotaFiscal.AddNotaFiscalRow(nota);
		}

		/// <summary>
		/// Página, identificação da nota e prestador. Os números da nota e do RPS vêm do grupo
		/// Prestador do xml convertido (ou de Ixvinia_EspecificoNFSe quando informado).
		/// </summary>
		private void AdicionarDadosPrestadorServicoDSF(int pagina, XElement elIxviniaDadosPrestador, XElement elPrestador, XElement elEspecifico, int idNotaFiscal)
		{
			// Looks first at an unqualified child of the converted Prestador, whose xml has no
			// namespace, then at Ixvinia_EspecificoNFSe in xmlnsHost.
			Func<string, string> campo = nome => TratarCampo(elPrestador?.Element(nome) ?? GetElement(nome, elEspecifico, xmlnsHost));

			GerarPaginaNota(idNotaFiscal, pagina);

			var identificacao = dsNFSeDanfe.IdentificacaoNF.NewIdentificacaoNFRow();
			identificacao.IdNotaFiscal = idNotaFiscal.ToString();
			identificacao.Numero = campo("NumeroNota");
			identificacao.CodigoVerificacao = campo("CodigoVerificacao");
			// The emission date is read only from Prestador.
			identificacao.DataEmissao = TratarCampo(elPrestador?.Element("DataEmissao"), TipoCampo.Data, "dd/MM/yyyy");
			identificacao.NumeroRps = campo("NumeroRPS");
			identificacao.Serie = campo("SerieRPS");
			identificacao.Tipo = campo("TipoRPS");
			// A formatted dd/MM/yyyy date has 10 characters, and Substring(3, 7) keeps MM/yyyy;
			// any other length, including an empty date, gives an empty competence.
			identificacao.Competencia = identificacao.DataEmissao.Length == 10 ? identificacao.DataEmissao.Substring(3, 7) : string.Empty;
			dsNFSeDanfe.IdentificacaoNF.AddIdentificacaoNFRow(identificacao);

			// The name and the registration from the xml override the emitter's only when they are
			// non-empty.
			GerarPrestadorIxvinia(elIxviniaDadosPrestador, campo("RazaoSocialPrestador"), campo("InscricaoMunicipalPrestador"), idNotaFiscal);
		}

		private void AdicionarDadosDadosServicoDSF(XElement elServicosPrestados, int idNotaFiscal)
		{
			var servico = dsNFSeDanfe.Servico.NewServicoRow();
			servico.IdNotaFiscal = idNotaFiscal.ToString();
			servico.IdServico = idNotaFiscal.ToString();
			// CodigoAtividade fills the service list item. The municipality is the text
			// description from the xml unless LocalPrestacao is set.
			servico.ItemListaServico = TratarCampo(elServicosPrestados?.Element("CodigoAtividade"));
			servico.CodCnae = TratarCampo(elServicosPrestados?.Element("CodigoCnae"));
			servico.CodigoTributacaoMunicipio = TratarCampo(elServicosPrestados?.Element("CodigoTributacaoMunicipio"));
			servico.DescricaoTributacao = DescricaoTributacao;
			servico.CodigoMunicipio = string.IsNullOrEmpty(LocalPrestacao) ? TratarCampo(elServicosPrestados?.Element("MunicipioPrestacaoDescricao")) : LocalPrestacao;
			dsNFSeDanfe.Servico.AddServicoRow(servico);
		}

		private void AdicionarDadosTomadorDSF(XElement elTomador, int idNotaFiscal)
		{
			if (elTomador == null)
				return;

			// Reads unqualified names, as the converted taker has no namespace.
			Func<string, string> campo = nome => TratarCampo(elTomador.Element(nome));
			var documento = campo("CPFCNPJTomador");

			var tomador = dsNFSeDanfe.Tomador.NewTomadorRow();
			tomador.IdNotaFiscal = idNotaFiscal.ToString();
			tomador.RazaoSocial = campo("RazaoSocialTomador");
			if (!string.IsNullOrEmpty(CodigoTomador))
				tomador.RazaoSocial = tomador.RazaoSocial + " - (" + CodigoTomador.Trim() + ")";
			// More than 11 characters takes the CNPJ mask, otherwise the CPF mask: 14 digits print
			// as a CNPJ and 11 as a CPF.
			tomador.CNPJ_CPF = documento.Length > 11 ? Formatar(documento, "##.###.###/####-##") : Formatar(documento, "###.###.###-##");
			tomador.InscricaoMunicipal = campo("InscricaoMunicipalTomador");
			tomador.Endereco = campo("LogradouroTomador") + ", " + campo("NumeroEnderecoTomador");
			tomador.Complemento = campo("ComplementoEnderecoTomador");
			tomador.Bairro = campo("BairroTomador");
			tomador.Cep = TratarCampo(elTomador.Element("CEPTomador"), TipoCampo.NumeroInteiro, "D8", "##.###-###");
			tomador.CodMunicipio = string.IsNullOrEmpty(MunicipioTomador) ? campo("CidadeTomadorDescricao") : MunicipioTomador;
			// The area code and the number are joined before TratarTelefone formats them.
			tomador.Telefone = TratarTelefone(campo("DDDTomador") + campo("TelefoneTomador"));
			tomador.Email = campo("EmailTomador");
			dsNFSeDanfe.Tomador.AddTomadorRow(tomador);
		}

		/// <summary>
		/// A condição de pagamento vai para as informações da nota, cada filho em uma linha.
		/// </summary>
		private void AdicionarDadosCondicaoPagamentoDSF(XElement elDadosPagamento, int idNotaFiscal)
		{
			// Needs the identification row of this id, added earlier by
			// AdicionarDadosPrestadorServicoDSF; without it, or without payment data, nothing
			// changes.
			var identificacao = dsNFSeDanfe.IdentificacaoNF.FindByIdNotaFiscal(idNotaFiscal.ToString());
			if (elDadosPagamento == null || identificacao == null)
				return;

			// Replaces any OutrasInformacoes with one line per child, written as element name,
			// colon and value.
			identificacao.OutrasInformacoes = string.Join("\n", elDadosPagamento.Elements().Select(x => x.Name.LocalName + ": " + x.Value));
		}

		/// <summary>
		/// Um item por Item do xml (sem nota, distribuídos depois por CorrigirItensNota) e os
		/// valores da nota com o total dos itens.
		/// </summary>
		private void AdicionarDadosValoresServicoDSF(XElement elItens, int idNotaFiscal)
		{
			// Item numbers restart at 1 on each call.
			var idServico = 0;
			decimal total = 0;
			foreach (var elItem in elItens.Elements())
			{
				var item = dsNFSeDanfe.Itens.NewItensRow();
				// Items are stored with an empty note id rather than this one.
				item.IdNotaFiscal = string.Empty;
				item.IdServico = (++idServico).ToString();
				item.Discriminacao = TratarCampo(elItem.Element("DiscriminacaoServico"));
				item.Quantidade = TratarCampo(elItem.Element("Quantidade"), TipoCampo.NumeroValor, "N2");
				item.ValorUnitario = TratarCampo(elItem.Element("ValorUnitario"), TipoCampo.NumeroValor, "N2");
				item.ValorTotal = TratarCampo(elItem.Element("ValorTotal"), TipoCampo.NumeroValor, "N2");
				// The total sums the ValorTotal values, each parsed with the point-to-comma swap;
				// a missing or unparseable value adds 0. Items of 10.50 and 4.50 give 15.00.
				decimal.TryParse(elItem.Element("ValorTotal")?.Value.Replace('.', ','), out var valorItem);
				total += valorItem;
				dsNFSeDanfe.Itens.AddItensRow(item);
			}

			var valores = dsNFSeDanfe.Valores.NewValoresRow();
			valores.IdNotaFiscal = idNotaFiscal.ToString();
			valores.IdServico = idNotaFiscal.ToString();
			// Service value and net value both print the item total on Normal pages and asterisks
			// otherwise; the other amounts are not set here.
			valores.ValorServicos = tipoPagina == TipoPagina.Normal ? total.ToString("N2") : textoAsterisco;
			valores.ValorLiquidoNfse = tipoPagina == TipoPagina.Normal ? total.ToString("N2") : textoAsterisco;
			dsNFSeDanfe.Valores.AddValoresRow(valores);
		}

		private void AdicionarDadosPrestadorServicoSaoPaulo(ushort idNotaFiscal, XElement elDadosPrestador, XElement elPrestadorServico)
		{
			// Always page 1, and no Ixvinia_EspecificoNFSe group is passed.
			AdicionarDadosPrestadorServicoDSF(1, elDadosPrestador, elPrestadorServico, null, idNotaFiscal);
		}

		private void AdicionarDadosServicoSaoPaulo(XElement elServicosPrestados, ushort idNotaFiscal)
		{
			AdicionarDadosDadosServicoDSF(elServicosPrestados, idNotaFiscal);
		}

		private void AdicionarDadosTomadorSaoPaulo(XElement elTomador, ushort idNotaFiscal)
		{
			AdicionarDadosTomadorDSF(elTomador, idNotaFiscal);
		}

		private void AdicionarDadosCondicaoPagamentoSaoPaulo(XElement elDadosPagamento, ushort idNotaFiscal)
		{
			AdicionarDadosCondicaoPagamentoDSF(elDadosPagamento, idNotaFiscal);
		}

		private void AdicionarDadosPrestadorServicoSigIssWeb(ushort idNotaFiscal, XElement elDadosPrestador, XElement elNotaFiscal)
		{
			// Registers the id and adds page 1; this is the row that
			// AdicionarDadosAtividadeSigIssWeb later marks as having one total page.
			ListaIdNotaFiscal.Add(idNotaFiscal);
			GerarPaginaNota(idNotaFiscal, 1);
			GerarPrestadorIxvinia(elDadosPrestador, TratarCampo(elNotaFiscal.Element("prestador_razao")), TratarCampo(elNotaFiscal.Element("prestador_insc_municipal")), idNotaFiscal);
		}

		private void AdicionarDadosIdentificacaoNotaSigIssWeb(ushort idNotaFiscal, XElement elNotaFiscal)
		{
			var identificacao = dsNFSeDanfe.IdentificacaoNF.NewIdentificacaoNFRow();
			identificacao.IdNotaFiscal = idNotaFiscal.ToString();
			identificacao.Numero = TratarCampo(elNotaFiscal.Element("numero"), TipoCampo.NumeroInteiro);
			identificacao.CodigoVerificacao = TratarCampo(elNotaFiscal.Element("codverificacao"));
			identificacao.DataEmissao = TratarCampo(elNotaFiscal.Element("datahoraemissao"), TipoCampo.Data, "dd/MM/yyyy");
			identificacao.NumeroRps = TratarCampo(elNotaFiscal.Element("rps_numero"), TipoCampo.NumeroInteiro);
			// A 10-character dd/MM/yyyy emission date gives MM/yyyy; any other length gives an
			// empty competence.
			identificacao.Competencia = identificacao.DataEmissao.Length == 10 ? identificacao.DataEmissao.Substring(3, 7) : string.Empty;
			dsNFSeDanfe.IdentificacaoNF.AddIdentificacaoNFRow(identificacao);
		}

		private void AdicionarDadosTomadorSigIssWeb(ushort idNotaFiscal, XElement elTomador)
		{
			if (elTomador == null)
				return;

			// Fields are read as unqualified children of the taker.
			Func<string, string> campo = nome => TratarCampo(elTomador.Element(nome));
			var documento = campo("tomador_cnpjcpf");

			var tomador = dsNFSeDanfe.Tomador.NewTomadorRow();
			tomador.IdNotaFiscal = idNotaFiscal.ToString();
			tomador.RazaoSocial = campo("tomador_nome");
			tomador.CNPJ_CPF = documento.Length > 11 ? Formatar(documento, "##.###.###/####-##") : Formatar(documento, "###.###.###-##");
			tomador.Endereco = campo("tomador_logradouro") + ", " + campo("tomador_numero");
			tomador.Complemento = campo("tomador_complemento");
			tomador.Bairro = campo("tomador_bairro");
			tomador.Uf = campo("tomador_uf");
			tomador.Cep = TratarCampo(elTomador.Element("tomador_cep"), TipoCampo.NumeroInteiro, "D8", "##.###-###");
			tomador.CodMunicipio = string.IsNullOrEmpty(MunicipioTomador) ? campo("tomador_municipio") : MunicipioTomador;
			tomador.Email = campo("tomador_email");
			dsNFSeDanfe.Tomador.AddTomadorRow(tomador);
		}

		/// <summary>
		/// Uma linha de serviço com a primeira atividade e uma linha de item por atividade.
		/// </summary>
		private void AdicionarDadosAtividadeSigIssWeb(ushort idNotaFiscal, XElement elAtividades)
		{
			// A missing activities group becomes an empty list: the service row is still added,
			// and no items follow.
			var atividades = elAtividades?.Elements().ToList() ?? new System.Collections.Generic.List<XElement>();

			var servico = dsNFSeDanfe.Servico.NewServicoRow();
			servico.IdNotaFiscal = idNotaFiscal.ToString();
			servico.IdServico = idNotaFiscal.ToString();
			servico.ItemListaServico = TratarCampo(atividades.FirstOrDefault()?.Element("codigo_atividade"));
			servico.DescricaoTributacao = DescricaoTributacao;
			servico.CodigoMunicipio = LocalPrestacao;
			dsNFSeDanfe.Servico.AddServicoRow(servico);

			var idServico = 0;
			foreach (var elAtividade in atividades)
			{
				var item = dsNFSeDanfe.Itens.NewItensRow();
				item.IdNotaFiscal = idNotaFiscal.ToString();
				item.IdServico = (++idServico).ToString();
				item.Discriminacao = TratarCampo(elAtividade.Element("descricao")) ;
				item.ValorTotal = TratarCampo(elAtividade.Element("valortotal"), TipoCampo.NumeroValor, "N2");
				dsNFSeDanfe.Itens.AddItensRow(item);
			}

			// Needs the NotaFiscal row added for this id by
			// AdicionarDadosPrestadorServicoSigIssWeb, which must therefore run first; here its
			// page count is set to 1.
			dsNFSeDanfe.NotaFiscal.FindByIdNotaFiscal(idNotaFiscal.ToString()).TotalPaginas = "1";
		}

		private void AdicionarDadosAliquotaSigiIssWeb(ushort idNotaFiscal, XElement elAliquotas)
		{
			// Only the first aliquota entry is read. tipoPagina is not checked here, so these
			// amounts never become asterisks, and ValorServicos and ValorLiquidoNfse both take
			// valortotal.
			var elAliquota = elAliquotas?.Elements().FirstOrDefault();
			Func<string, string> valor = nome => TratarCampo(elAliquota?.Element(nome), TipoCampo.NumeroValor, "N2");

			var valores = dsNFSeDanfe.Valores.NewValoresRow();
			valores.IdNotaFiscal = idNotaFiscal.ToString();
			valores.IdServico = idNotaFiscal.ToString();
			valores.ValorServicos = valor("valortotal");
			valores.BaseCalculo = valor("basecalculo");
			valores.Aliquota = valor("aliquota");
			valores.ValorIss = valor("valoriss");
			valores.ValorDeducoes = valor("valor_deducoes");
			valores.ValorInss = valor("valorinss");
			valores.ValorIssRetido = valor("issretido");
			valores.ValorLiquidoNfse = valor("valortotal");
			dsNFSeDanfe.Valores.AddValoresRow(valores);
		}

		#endregion
	}
}
