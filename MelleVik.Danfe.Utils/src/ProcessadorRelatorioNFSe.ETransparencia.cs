/*
 * Turns an authorized NFS-e XML into rows of the report's typed dataset for two layouts: a
 * Reg20Item record, optionally paired with a unified document carrying items, billing and
 * additional data, and a CompNfse/Nfse/InfNfse layout. Each entry point parses the XML, locates
 * the note element and passes it to an Adicionar method. That method estimates the page count from
 * the service description and writes one set of NotaFiscal, IdentificacaoNF, Prestador, Tomador,
 * Servico and value rows per page, keyed by a page id that starts at 1. The shared tipoPagina
 * field puts textoAsterisco into the money fields on every page but the last when there is more
 * than one page. After the pages, CorrigirItensNota runs, and ProcessarNotaParaExportacao is
 * called last.
 */
using System;
using System.Xml.Linq;

namespace MelleVik.Danfe.Utils
{
    public partial class ProcessadorRelatorioNFSe : IDisposable
    {
        /// <summary>
        /// Entry point for the Reg20Item layout. It parses both XML strings, builds the rows for a
        /// single note and then runs the export step. It returns true whenever parsing succeeds,
        /// because a malformed string makes XDocument.Parse throw before anything is added.
        /// </summary>
        private bool ProcessarImpressaoETransparencia(string xmlUnificado, string xmlAutorizado)
        {
            //só contempla emissão de uma única nota
            XDocument xDoc = XDocument.Parse(xmlAutorizado);
            XElement element = xDoc.Root;

            // The unified document is parsed even if the authorized one has no root element, but
            // it is only used inside AdicionarNotaETransparencia.
            XDocument xDocUnificado = XDocument.Parse(xmlUnificado);
            XElement elementRootUnificado = xDocUnificado.Root;
            
            // Page ids start at 1 and grow by one per extra page inside
            // AdicionarNotaETransparencia. Every row of a page shares that id as its key.
            ushort IdNotaFiscal = 1;
            if (element != null)
            {
                AdicionarNotaETransparencia(element, IdNotaFiscal, elementRootUnificado);
            }
            // Runs after every page's rows are in the dataset, so the export sees the complete
            // note.
            ProcessarNotaParaExportacao();
            return true;
        }

        /// <summary>
        /// Locates the Reg20Item record, decides how many pages the note needs, then emits the
        /// header, provider, taker and service rows once per page. The description or item rows are
        /// added only on the first page.
        /// </summary>
        private void AdicionarNotaETransparencia(XElement root, ushort idNotaFiscal, XElement rootUnificado)
        {
            // The first lookup at each level uses this namespace. The second uses no namespace.
            // After Reg20Item is found, its real namespace replaces this value.
            string xmlns = "NFe";

            // Each wrapper level falls back to its parent when missing, so the chain ListaNFSe,
            // ConsultaNFSe, Reg20 also accepts documents that start lower in that chain. For
            // example, a root that directly holds Reg20Item leaves all three variables pointing at
            // root.
            XElement elListaNFSe = root.Element(XName.Get("ListaNFSe", xmlns)); //BH
            if (elListaNFSe == null) elListaNFSe = root.Element(XName.Get("ListaNFSe")); //SBC
            if (elListaNFSe == null) elListaNFSe = root;

            XElement elConsNFSe = elListaNFSe.Element(XName.Get("ConsultaNFSe", xmlns)); //BH
            if (elConsNFSe == null) elConsNFSe = elListaNFSe.Element(XName.Get("ConsultaNFSe"));  //SBC
            if (elConsNFSe == null) elConsNFSe = elListaNFSe;

            XElement elConsNFSeRps = elConsNFSe.Element(XName.Get("Reg20", xmlns)); //BH
            if (elConsNFSeRps == null) elConsNFSeRps = elConsNFSe.Element(XName.Get("Reg20")); //SBC
            if (elConsNFSeRps == null) elConsNFSeRps = elConsNFSe;

            XElement elReg20Item = elConsNFSeRps.Element(XName.Get("Reg20Item", xmlns));
            if (elReg20Item == null) elReg20Item = elConsNFSeRps.Element(XName.Get("Reg20Item"));
            //SBC
            if (elReg20Item == null) elReg20Item = root.Element(XName.Get("Reg20Item", xmlns));
            if (elReg20Item == null) elReg20Item = root.Element(XName.Get("Reg20Item"));

            if (elReg20Item == null) throw new ApplicationException("Não encontrado elemento principal para impressão!");
            // Every later child lookup uses the namespace actually found on Reg20Item, so fields
            // resolve whether the record carries a namespace or not.
            xmlns = elReg20Item.Name.NamespaceName;
            
            // A present Ixvinia_ItensServico element switches both page counting and detail rows
            // to the item path. Without it, the free-text description is used.
            XElement elItensNota = rootUnificado.Element(XName.Get("Ixvinia_ItensServico", xmlnsHost));
            XElement elObservacoes = rootUnificado.Element(XName.Get("Ixvinia_Cobranca", xmlnsHost));
            // The null-conditional turns a missing Ixvinia_DadosAdicionais into a null
            // observation, which the item path then fills from ObterObservacoes.
            string strObservacao = rootUnificado.Element(XName.Get("Ixvinia_DadosAdicionais", xmlnsHost))?.Value;

            //Fazer uma pré-análise da discriminação do serviço para saber se irá gerar mais de uma página
            tipoPagina = TipoPagina.Normal;
            // tipoPagina, set just above, is a class field rather than a local. It starts as
            // Normal and is later flipped to Ultima and back again while the pages are generated.
            string discriminacao = string.Empty;
            string deducoes = string.Empty;
            int totalPaginasNFe = 0;

            // Deductions, when present, are appended to the service text after a newline, so page
            // counting and printing both include them.
            discriminacao = TratarCampo(elReg20Item.Element(XName.Get("DiscrSrv", xmlns)));
            deducoes = TratarCampo(elReg20Item.Element(XName.Get("DiscrDed", xmlns)));
            if (!string.IsNullOrEmpty(deducoes)) discriminacao = discriminacao + "\n" + deducoes.Trim();

            if (elItensNota != null)
            {
                // Additional data from the unified document takes priority. The observation is
                // derived from the description and billing element only when that data is null or
                // empty.
                if (string.IsNullOrEmpty(strObservacao)) strObservacao = ObterObservacoes(discriminacao, elObservacoes);
                
                // On the item path the page count depends on the items, billing and observation,
                // not on the description text.
                totalPaginasNFe = ObterTotalPaginasIxvinia(elItensNota, elObservacoes, strObservacao);
            }
            else totalPaginasNFe = ObterTotalPaginas(discriminacao);

            //se vai ser mais de uma página não imprime real e sim asteriscos na última página
            if (totalPaginasNFe > 1) tipoPagina = TipoPagina.Ultima;

            //gera a primeira NF (igual da SP)
            ListaIdNotaFiscal.Add(idNotaFiscal);
            // First page. With more than one page tipoPagina is Ultima here, so its value fields
            // print textoAsterisco.
            GerarDadosNotaFiscalETransparencia(elReg20Item, idNotaFiscal, 1, xmlns);
            // Same order as on the extra pages: header, provider, taker, service with values, then
            // the cancellation row for the same id.
            GerarDadosPrestadorETransparencia(elReg20Item, idNotaFiscal, xmlns);
            GerarDadosTomadorETransparencia(elReg20Item, idNotaFiscal, xmlns);
            GerarDadosServicoETransparencia(elReg20Item, idNotaFiscal, xmlns, tipoPagina);
            GerarDadosNFSeCancelada(idNotaFiscal);
            //no caso da Santos gera os itens aqui mesmo e já finaliza retornando
            if(elItensNota != null)
            {
                // Items or the description are emitted only under the first page id, never under
                // the extra pages generated below.
                GerarItensNota(elItensNota, elObservacoes, strObservacao, idNotaFiscal);
            }
            else GerarDadosDescricaoServico(discriminacao, idNotaFiscal);

            //agora cria as NFs adicionais
            for (int i = 2; i <= totalPaginasNFe; i++)
            {
                // Example with totalPaginasNFe = 3: the ids are 1, 2 and 3. Ids 1 and 2 get
                // textoAsterisco values, and id 3 gets the real ones once tipoPagina returns to
                // Normal. With 0 or 1 page this loop does not run, and page 1 stays Normal.
                idNotaFiscal += 1;
                ListaIdNotaFiscal.Add(idNotaFiscal);
                
                // Only the last page switches back to Normal, so the amounts print once, at the
                // end of the note.
                if (i == totalPaginasNFe) tipoPagina = TipoPagina.Normal;
                GerarDadosNotaFiscalETransparencia(elReg20Item, idNotaFiscal, i, xmlns);  //campos com asteriscos não são impressos
                GerarDadosPrestadorETransparencia(elReg20Item, idNotaFiscal, xmlns);
                GerarDadosTomadorETransparencia(elReg20Item, idNotaFiscal, xmlns);
                GerarDadosServicoETransparencia(elReg20Item, idNotaFiscal, xmlns, tipoPagina);  //campos com asteriscos não são impressos
                GerarDadosNFSeCancelada(idNotaFiscal);
            }

            // Runs once after all pages exist and receives the final page count.
            CorrigirItensNota(totalPaginasNFe);
        }

        /// <summary>
        /// Adds the NotaFiscal row with page number and the IdentificacaoNF row for one page id.
        /// Fields the layout does not carry are filled with fixed values.
        /// </summary>
        private void GerarDadosNotaFiscalETransparencia(XElement elReg20Item, ushort idNotaFiscal, int pagina, string xmlns)
        {
            //1. Dados NotaFiscal (não tem informação no XML)
            DsDanfeNFSe.NotaFiscalRow row = dsNFSeDanfe.NotaFiscal.NewNotaFiscalRow();
            // The tax regime text decides the Simples Nacional flag below.
            string simplesNacional = TratarCampo(elReg20Item.Element(XName.Get("TipoTribPre", xmlns)));

            //Se a data veio para impressão no cabeçalho, então eu converto para apresentar somente a data no rodapé
            string diaEmissaoNFSe = TratarCampo(elReg20Item.Element(XName.Get("DtHrGerNf", xmlns)));
            // If DtHrGerNf is missing or does not parse, TryParse leaves DateTime.MinValue, which
            // then feeds both the issue date and the competence.
            DateTime dtDiaEmissaoNFSe;
            DateTime.TryParse(diaEmissaoNFSe, out dtDiaEmissaoNFSe);

            row.IdNotaFiscal = idNotaFiscal.ToString();
            // Left empty here. The page number is set, but the total is not filled in by this
            // method.
            row.TotalPaginas = string.Empty;
            row.Pagina = pagina.ToString();
            dsNFSeDanfe.NotaFiscal.AddNotaFiscalRow(row);

            //2. Dados IdentificacaoNF
            DsDanfeNFSe.IdentificacaoNFRow identificacaoNFrRow = dsNFSeDanfe.IdentificacaoNF.NewIdentificacaoNFRow();
            identificacaoNFrRow.IdNotaFiscal = idNotaFiscal.ToString();
            // The same Reg20Item fields are read again for every page, so all pages of a note
            // repeat the same identification.
            identificacaoNFrRow.Numero = TratarCampo(elReg20Item.Element(XName.Get("NumNf", xmlns)), TipoCampo.NumeroInteiro);
            identificacaoNFrRow.CodigoVerificacao = TratarCampo(elReg20Item.Element(XName.Get("CodVernf", xmlns)));
            identificacaoNFrRow.DataEmissao = dtDiaEmissaoNFSe.ToShortDateString();
            identificacaoNFrRow.RegimeEspecialTributacao = string.Empty;  //não contempla o Ixvinia
            // Compared after ToUpper, so "sn" or "SN" give "1". Any other value, including an
            // empty one, gives "2".
            identificacaoNFrRow.OptanteSimplesNacional = simplesNacional.ToUpper().Equals("SN") ? "1" : "2";
            identificacaoNFrRow.IncentivadorCultural = "2";  //não contempla o Ixvinia
            identificacaoNFrRow.NumeroRps = TratarCampo(elReg20Item.Element(XName.Get("NumRps", xmlns)), TipoCampo.NumeroInteiro);
            identificacaoNFrRow.Serie = TratarCampo(elReg20Item.Element(XName.Get("SerRps", xmlns)));
            identificacaoNFrRow.Tipo = "1";  //não contempla o Ixvinia
            // Built as MM/yyyy from the issue date, with two-digit month and four-digit year
            // padding. An unparsed date yields "01/0001".
            identificacaoNFrRow.Competencia = dtDiaEmissaoNFSe.Month.ToString("00") + "/" + dtDiaEmissaoNFSe.Year.ToString("0000");
            identificacaoNFrRow.OutrasInformacoes = string.Empty;  //não contempla o Ixvinia
            dsNFSeDanfe.IdentificacaoNF.AddIdentificacaoNFRow(identificacaoNFrRow);            
        }

        /// <summary>
        /// Builds the provider row for one page from the Pre-suffixed Reg20Item fields. The logo
        /// and municipal registration come from UmEmitente instead of the XML.
        /// </summary>
        private void GerarDadosPrestadorETransparencia(XElement elReg20Item, ushort idNotaFiscal, string xmlns)
        {
            //4. Dados Prestador
            DsDanfeNFSe.PrestadorRow prestadorRow = dsNFSeDanfe.Prestador.NewPrestadorRow();

            prestadorRow.IdNotaFiscal = idNotaFiscal.ToString();
            prestadorRow.Imagem = UmEmitente.Logotipo;
            prestadorRow.RazaoSocial = TratarCampo(elReg20Item.Element(XName.Get("RazSocPre", xmlns)));
            prestadorRow.Cnpj = TratarCampo(elReg20Item.Element(XName.Get("CpfCnpjPre", xmlns)));
            prestadorRow.InscricaoMunicipal = UmEmitente.InscricaoMunicipal;  //não contempla o Ixvinia (nesta tag)
            
            // The street and number are joined with ", ", so missing parts still leave the
            // separator in the address.
            prestadorRow.Endereco = TratarCampo(elReg20Item.Element(XName.Get("LogPre", xmlns))) + ", " + TratarCampo(elReg20Item.Element(XName.Get("NumEndPre", xmlns)));
            prestadorRow.Complemento = TratarCampo(elReg20Item.Element(XName.Get("ComplEndPre", xmlns)));
            prestadorRow.Bairro = TratarCampo(elReg20Item.Element(XName.Get("BairroPre", xmlns)));
            // TratarCampo gets the numeric field type with the "D8" format and the CEP mask for
            // this postal code.
            prestadorRow.Cep = TratarCampo(elReg20Item.Element(XName.Get("CepPre", xmlns)), TipoCampo.NumeroInteiro, "D8", "##.###-###");
            prestadorRow.Uf = TratarCampo(elReg20Item.Element(XName.Get("SiglaUFPre", xmlns)));
            prestadorRow.CodMunicipio = TratarCampo(elReg20Item.Element(XName.Get("MunPre", xmlns)));
            prestadorRow.Telefone = string.Empty; //não contempla o Ixvinia
            prestadorRow.Email = TratarCampo(elReg20Item.Element(XName.Get("EmailPre", xmlns)));
            dsNFSeDanfe.Prestador.AddPrestadorRow(prestadorRow);
        }

        /// <summary>
        /// Builds the taker row for one page from the Tom-suffixed Reg20Item fields.
        /// </summary>
        private void GerarDadosTomadorETransparencia(XElement elReg20Item, ushort idNotaFiscal, string xmlns)
        {
            //5. Dados Tomador
            DsDanfeNFSe.TomadorRow tomadorRow = dsNFSeDanfe.Tomador.NewTomadorRow();
            tomadorRow.IdNotaFiscal = idNotaFiscal.ToString();
            tomadorRow.RazaoSocial = TratarCampo(elReg20Item.Element(XName.Get("RazSocTom", xmlns)));
            tomadorRow.InscricaoMunicipal = string.Empty;  //não contempla o Ixvinia
            // When CodigoTomador is set, it is appended to the name after " - ". The Simpliss path
            // wraps the same code in parentheses.
            if (!string.IsNullOrEmpty(CodigoTomador)) tomadorRow.RazaoSocial += " - " + CodigoTomador.Trim();
            tomadorRow.CNPJ_CPF = TratarCampo(elReg20Item.Element(XName.Get("CpfCnpjTom", xmlns)));
            
            tomadorRow.Endereco = TratarCampo(elReg20Item.Element(XName.Get("LogTom", xmlns))) + ", " + TratarCampo(elReg20Item.Element(XName.Get("NumEndTom", xmlns)));
            tomadorRow.Complemento = TratarCampo(elReg20Item.Element(XName.Get("ComplEndTom", xmlns)));
            tomadorRow.Bairro = TratarCampo(elReg20Item.Element(XName.Get("BairroTom", xmlns)));
            tomadorRow.Cep = TratarCampo(elReg20Item.Element(XName.Get("CepTom", xmlns)), TipoCampo.NumeroInteiro, "D8", "##.###-###");
            tomadorRow.Uf = TratarCampo(elReg20Item.Element(XName.Get("SiglaUFTom", xmlns)));
            tomadorRow.CodMunicipio = TratarCampo(elReg20Item.Element(XName.Get("MunTom", xmlns)));
            tomadorRow.Telefone = string.Empty;  //não contempla o Ixvinia
            // This element name uses "EMailTom", unlike "EmailPre" on the provider side, and the
            // lookup must match the XML exactly.
            tomadorRow.Email = TratarCampo(elReg20Item.Element(XName.Get("EMailTom", xmlns)));
            dsNFSeDanfe.Tomador.AddTomadorRow(tomadorRow);
        }

        /// <summary>
        /// Adds one Servico row per page, using the page id as the service id too, then chains into
        /// the values row for that same id. The tipoPagina parameter hides the field of the same
        /// name.
        /// </summary>
        private void GerarDadosServicoETransparencia(XElement elReg20Item, ushort idNotaFiscal, string xmlns, TipoPagina tipoPagina)
        {
            //6. Dados Serviço
            DsDanfeNFSe.ServicoRow servicoRow = dsNFSeDanfe.Servico.NewServicoRow();
            servicoRow.IdNotaFiscal = idNotaFiscal.ToString();
            servicoRow.IdServico = idNotaFiscal.ToString();
            servicoRow.CodigoTributacaoMunicipio = TratarCampo(elReg20Item.Element(XName.Get("CodSrv", xmlns)), TipoCampo.NumeroInteiro);
            // This layout has no separate service-list item, so the municipal service code is
            // reused for it.
            servicoRow.ItemListaServico = servicoRow.CodigoTributacaoMunicipio;
            servicoRow.DescricaoTributacao = DescricaoTributacao;  //definida pelo código tibuário em ObterTotalPaginas()
            servicoRow.CodCnae = string.Empty;  //não contempla o Ixvinia
            //ocorre erro de conversão de DBNULL --> string no Danfe
            string municipioAcumulado = TratarCampo(elReg20Item.Element(XName.Get("MunLocPre", xmlns)));
            // The MunLocPre element takes priority, and LocalPrestacao is only the fallback. The
            // Simpliss path uses the opposite precedence.
            if (!string.IsNullOrEmpty(municipioAcumulado)) servicoRow.CodigoMunicipio = municipioAcumulado;
            else servicoRow.CodigoMunicipio = LocalPrestacao;
            // The service row is added before the values row is built, and the values row points
            // back to it through IdServico.
            dsNFSeDanfe.Servico.AddServicoRow(servicoRow);

            //tratar os valores, subnotas Valor do Servico
            GerarDadosValoresServicoETransparencia(elReg20Item, servicoRow.IdServico, idNotaFiscal, xmlns, tipoPagina);

        } //GerarDadosServicoETransparencia

        /// <summary>
        /// Builds the Valores row. On a Normal page it shows the real amounts, and on the other
        /// pages it shows textoAsterisco in every amount field, while IssRetido always carries its
        /// flag.
        /// </summary>
        private void GerarDadosValoresServicoETransparencia(XElement elReg20Item, string idServico, ushort idNotaFiscal, string xmlns, TipoPagina tipoPagina)
        {
            //Tratar os valores
            DsDanfeNFSe.ValoresRow row = dsNFSeDanfe.Valores.NewValoresRow();

            decimal valorIssRetido;
            decimal aliquota;
            decimal valorLiquidoNfse;
            // Dots become commas before parsing. A missing element gives null, so TryParse fails
            // and the amount stays 0.
            decimal.TryParse(elReg20Item.Element(XName.Get("VlIssRet", xmlns))?.Value.Replace('.', ','), out valorIssRetido);
            decimal.TryParse(elReg20Item.Element(XName.Get("AlqIss", xmlns))?.Value.Replace('.', ','), out aliquota);
            decimal.TryParse(elReg20Item.Element(XName.Get("VlNFS", xmlns))?.Value.Replace('.', ','), out valorLiquidoNfse);
            decimal valorDeducao;
            decimal.TryParse(elReg20Item.Element(XName.Get("VlDed", xmlns))?.Value.Replace('.', ','), out valorDeducao);
            // The net value subtracts deductions. For example, VlNFS 1000.00 with VlDed 200.00
            // gives a net of 800.00. A zero or unparsed deduction leaves the net unchanged.
            if (valorDeducao > 0) valorLiquidoNfse -= valorDeducao;

            row.IdNotaFiscal = idNotaFiscal.ToString();
            row.IdServico = idServico;
            row.BaseCalculo = tipoPagina == TipoPagina.Normal ? TratarCampo(elReg20Item.Element(XName.Get("VlBasCalc", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            row.Aliquota = tipoPagina == TipoPagina.Normal ? aliquota.ToString("N2") : textoAsterisco;
            row.ValorIss = tipoPagina == TipoPagina.Normal ? TratarCampo(elReg20Item.Element(XName.Get("VlIss", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            // A non-zero ValorLiquidoNFSe field overrides the net computed from the XML, and the
            // computed value is used only when that field is 0.
            row.ValorLiquidoNfse = tipoPagina == TipoPagina.Normal ? 
                            (ValorLiquidoNFSe == 0 ? valorLiquidoNfse.ToString("N2") : ValorLiquidoNFSe.ToString("N2")) : textoAsterisco;
            //não contempla para o Ixvinia
            row.ValorCofins = tipoPagina == TipoPagina.Normal ? "0,00" : textoAsterisco;
            row.ValorPis = tipoPagina == TipoPagina.Normal ? "0,00" : textoAsterisco;
            row.ValorCsll = tipoPagina == TipoPagina.Normal ? "0,00" : textoAsterisco;                        
            row.ValorDeducoes = tipoPagina == TipoPagina.Normal ? TratarCampo(elReg20Item.Element(XName.Get("VlDed", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            // Any parsed retained ISS above zero marks the tax as retained ("1"). Zero or unparsed
            // marks it as not retained ("2"), matching the 1/2 coding used for the other flags.
            if (valorIssRetido > 0) row.IssRetido = "1";
            else row.IssRetido = "2";

            row.ValorInss = tipoPagina == TipoPagina.Normal ? "0,00" : textoAsterisco;
            row.ValorIr = tipoPagina == TipoPagina.Normal ? "0,00" : textoAsterisco;
            row.ValorIssRetido = tipoPagina == TipoPagina.Normal ? valorIssRetido.ToString("N2") : textoAsterisco;
            // The gross service value is the raw VlNFS, while the net above already has the
            // deductions removed.
            row.ValorServicos = tipoPagina == TipoPagina.Normal ? TratarCampo(elReg20Item.Element(XName.Get("VlNFS", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            row.DescontoCondicionado = tipoPagina == TipoPagina.Normal ? "0,00" : textoAsterisco;
            row.DescontoIncondicionado = tipoPagina == TipoPagina.Normal ? "0,00" : textoAsterisco;
            row.OutrasRetencoes = tipoPagina == TipoPagina.Normal ? "0,00" : textoAsterisco;
            
            dsNFSeDanfe.Valores.AddValoresRow(row);
        }
        #region simpliss

        /// <summary>
        /// Entry point for the CompNfse/Nfse/InfNfse layout. All lookups use the fixed namespace
        /// below.
        /// </summary>
        private bool ProcessarImpressaoSimpliss(string xmlAutorizado)
        {
            string xmlns = "http://www.sistema.com.br/Nfse/arquivos/nfse_3.xsd";
            XDocument xDoc = XDocument.Parse(xmlAutorizado);
            // Resolves to the Nfse element, or to the root itself when the wrappers are absent.
            XElement element = ObterDataSetSimpliss(xDoc, xmlns);
            ushort IdNotaFiscal = 1;
            if (element != null) AdicionarNotaSimpliss(element, IdNotaFiscal, xmlns);
            ProcessarNotaParaExportacao();
            return true;
        }

        /// <summary>
        /// Descends CompNfse and then Nfse, falling back to the root when either level is not
        /// found. For example, a document whose root is Nfse returns that root.
        /// </summary>
        private XElement ObterDataSetSimpliss(XDocument xDoc, string xmlns)
        {
            XElement root = xDoc.Root;
            XElement node = root.Element(XName.Get("CompNfse", xmlns));
            if (node == null) node = root;
            XElement nfse = node.Element(XName.Get("Nfse", xmlns));
            if (nfse == null) nfse = root;
            if (nfse == null) throw new ApplicationException("Não encontrado o elemento Nfse para impressão");
            return nfse;
        }

        /// <summary>
        /// Same page flow as AdicionarNotaETransparencia, reading from InfNfse, but the page count
        /// always comes from the Discriminacao text.
        /// </summary>
        private void AdicionarNotaSimpliss(XElement element, ushort IdNotaFiscal, string xmlns)
        {
            XElement infNfse = element.Element(XName.Get("InfNfse", xmlns));
            // Without InfNfse nothing can be printed, so processing stops with an exception before
            // any row is added.
            if (infNfse == null) throw new ApplicationException("Não encontrado elemento InfNfse para impressão");
            tipoPagina = TipoPagina.Normal;
            string discriminacao = string.Empty;
            int totalPaginasNFe = 0;
            XElement elServico = infNfse.Element(XName.Get("Servico", xmlns));
            // With no Servico element the description stays empty and totalPaginasNFe stays 0, so
            // only the first page is generated, with Normal values.
            if (elServico != null)
            {
                discriminacao = TratarCampo(elServico.Element(XName.Get("Discriminacao", xmlns)));
                totalPaginasNFe = ObterTotalPaginas(discriminacao);
            }
            if (totalPaginasNFe > 1) tipoPagina = TipoPagina.Ultima;   //se vai ser mais de uma página não imprime real e sim asteriscos
            
            // The first page id is registered before its rows are written. Each extra page id is
            // registered the same way in the loop.
            ListaIdNotaFiscal.Add(IdNotaFiscal);
            GerarDadosNotaFiscalSimpliss(infNfse, IdNotaFiscal, 1, xmlns);
            GerarDadosPrestadorSimpliss(infNfse, IdNotaFiscal, xmlns);
            GerarDadosTomadorSimpliss(infNfse, IdNotaFiscal, xmlns);
            GerarDadosServicoSimpliss(infNfse, IdNotaFiscal, xmlns, tipoPagina);
            GerarDadosNFSeCancelada(IdNotaFiscal);
            GerarDadosDescricaoServico(discriminacao, IdNotaFiscal);  //é necessário gerar sempre, mesmo sem discriminação, pois a combinação das tabelas no relatório depende

            // Extra pages repeat header, provider, taker, service and cancellation rows but not
            // the description. Only the last of them returns to Normal values.
            for (int i = 2; i <= totalPaginasNFe; i++)
            {
                IdNotaFiscal += 1;
                ListaIdNotaFiscal.Add(IdNotaFiscal);
                if (i == totalPaginasNFe) tipoPagina = TipoPagina.Normal;

                GerarDadosNotaFiscalSimpliss(infNfse, IdNotaFiscal, i, xmlns);
                GerarDadosPrestadorSimpliss(infNfse, IdNotaFiscal, xmlns);
                GerarDadosTomadorSimpliss(infNfse, IdNotaFiscal, xmlns);
                GerarDadosServicoSimpliss(infNfse, IdNotaFiscal, xmlns, tipoPagina);
                GerarDadosNFSeCancelada(IdNotaFiscal);                
            }

            CorrigirItensNota(totalPaginasNFe);
        }

        /// <summary>
        /// Writes the page header and identification rows from InfNfse fields. The natureza code is
        /// also translated into its description.
        /// </summary>
        private void GerarDadosNotaFiscalSimpliss(XElement elInfNfse, ushort idNotaFiscal, int pagina, string xmlns)
        {
            if (elInfNfse == null) return;

            DsDanfeNFSe.NotaFiscalRow row = dsNFSeDanfe.NotaFiscal.NewNotaFiscalRow();
            row.IdNotaFiscal = idNotaFiscal.ToString();
            row.Pagina = pagina.ToString();
            row.TotalPaginas = string.Empty;
            dsNFSeDanfe.NotaFiscal.AddNotaFiscalRow(row);

            DsDanfeNFSe.IdentificacaoNFRow identificacaoNFrRow = dsNFSeDanfe.IdentificacaoNF.NewIdentificacaoNFRow();
            identificacaoNFrRow.IdNotaFiscal = idNotaFiscal.ToString();
            identificacaoNFrRow.Numero = TratarCampo(elInfNfse.Element(XName.Get("Numero", xmlns)), TipoCampo.NumeroInteiro);
            identificacaoNFrRow.CodigoVerificacao = TratarCampo(elInfNfse.Element(XName.Get("CodigoVerificacao", xmlns)));
            // The issue date is formatted by TratarCampo as dd/MM/yyyy.
            identificacaoNFrRow.DataEmissao = TratarCampo(elInfNfse.Element(XName.Get("DataEmissao", xmlns)), TipoCampo.Data, "dd/MM/yyyy");
            identificacaoNFrRow.RegimeEspecialTributacao = TratarCampo(elInfNfse.Element(XName.Get("RegimeEspecialTribuatacao", xmlns)), TipoCampo.NumeroInteiro);
            identificacaoNFrRow.OptanteSimplesNacional = TratarCampo(elInfNfse.Element(XName.Get("OptanteSimplesNacional", xmlns)), TipoCampo.NumeroInteiro);
            identificacaoNFrRow.IncentivadorCultural = TratarCampo(elInfNfse.Element(XName.Get("IncentivadorCultural", xmlns)), TipoCampo.NumeroInteiro);
            
            XElement identificacaoRps = elInfNfse.Element(XName.Get("IdentificacaoRps", xmlns));
            // Without IdentificacaoRps, the RPS number, series and type are left unassigned on the
            // row.
            if (identificacaoRps != null) { 
                identificacaoNFrRow.NumeroRps = TratarCampo(identificacaoRps.Element(XName.Get("Numero", xmlns)), TipoCampo.NumeroInteiro);
                identificacaoNFrRow.Serie = TratarCampo(identificacaoRps.Element(XName.Get("Serie", xmlns)));
                identificacaoNFrRow.Tipo = TratarCampo(identificacaoRps.Element(XName.Get("Tipo", xmlns)), TipoCampo.NumeroInteiro);
            }

            string natureza = TratarCampo(elInfNfse.Element(XName.Get("NaturezaOperacao", xmlns)), TipoCampo.NumeroInteiro);
            identificacaoNFrRow.IdNaturezaOperacao = natureza;
            // The numeric code stays in IdNaturezaOperacao, and the description text comes from
            // ObterNaturezaOperacaoAbrasf.
            identificacaoNFrRow.NaturezaOperacao = ObterNaturezaOperacaoAbrasf(natureza);
            string dtCompetencia = TratarCampo(elInfNfse.Element(XName.Get("Competencia", xmlns)));
            // Competencia is expected as yyyy-MM... text, with the year in characters 1 to 4 and
            // the month in characters 6 and 7, and it is rebuilt as MM/yyyy. Text shorter than
            // seven characters makes Substring throw.
            identificacaoNFrRow.Competencia = dtCompetencia.Substring(5, 2) + "/" + dtCompetencia.Substring(0, 4);
            
            dsNFSeDanfe.IdentificacaoNF.AddIdentificacaoNFRow(identificacaoNFrRow);
        }

        /// <summary>
        /// Builds the provider row from PrestadorServico. With no InfNfse or no PrestadorServico,
        /// no provider row is added for that page.
        /// </summary>
        private void GerarDadosPrestadorSimpliss(XElement elInfNfse, ushort idNotaFiscal, string xmlns)
        {
            if (elInfNfse == null) return;
            XElement elPrestador = elInfNfse.Element(XName.Get("PrestadorServico", xmlns));
            if (elPrestador == null) return;
            XElement elIdPrestador = elPrestador.Element(XName.Get("IdentificacaoPrestador", xmlns));
            XElement elEndereco = elPrestador.Element(XName.Get("Endereco", xmlns));
            XElement elContato = elPrestador.Element(XName.Get("Contato", xmlns));

            DsDanfeNFSe.PrestadorRow row = dsNFSeDanfe.Prestador.NewPrestadorRow();
            row.IdNotaFiscal = idNotaFiscal.ToString();
            row.Imagem = UmEmitente.Logotipo;
            row.RazaoSocial = TratarCampo(elPrestador.Element(XName.Get("RazaoSocial", xmlns)));
            // The CNPJ is passed with the "D14" format and its mask. IdentificacaoPrestador and
            // Endereco are dereferenced directly, so both must be present.
            row.Cnpj = TratarCampo(elIdPrestador.Element(XName.Get("Cnpj", xmlns)), TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##");
            row.InscricaoMunicipal = TratarCampo(elIdPrestador.Element(XName.Get("InscricaoMunicipal", xmlns)));
            row.Endereco = TratarCampo(elEndereco.Element(XName.Get("Endereco", xmlns))) + ", " + TratarCampo(elEndereco.Element(XName.Get("Numero", xmlns)));
            row.Complemento = TratarCampo(elEndereco.Element(XName.Get("Complemento", xmlns)));
            row.Bairro = TratarCampo(elEndereco.Element(XName.Get("Bairro", xmlns)));
            row.Uf = TratarCampo(elEndereco.Element(XName.Get("Uf", xmlns)));
            row.Cep = TratarCampo(elEndereco.Element(XName.Get("Cep", xmlns)), TipoCampo.NumeroInteiro, "D8", "##.###-###");
            string CodMunicipio = TratarCampo(elEndereco.Element(XName.Get("CodigoMunicipio", xmlns)), TipoCampo.NumeroInteiro);
            // A configured MunicipioPrestador overrides the municipality code read from the
            // address.
            if (string.IsNullOrEmpty(MunicipioPrestador)) row.CodMunicipio = CodMunicipio;
            else row.CodMunicipio = MunicipioPrestador;
            // Without Contato, Telefone and Email stay unassigned. An empty phone is stored as an
            // empty string instead of going through TratarTelefone.
            if (elContato != null)
            {
                string foneSemMascara = elContato.Element(XName.Get("Telefone", xmlns))?.Value;
                if (!string.IsNullOrEmpty(foneSemMascara)) row.Telefone = TratarTelefone(foneSemMascara);
                else row.Telefone = string.Empty;
                row.Email = TratarCampo(elContato.Element(XName.Get("Email", xmlns)));
            }
            dsNFSeDanfe.Prestador.AddPrestadorRow(row);
        }

        /// <summary>
        /// Builds the taker row from TomadorServico, choosing between CNPJ and CPF and letting a
        /// configured municipality override the address code.
        /// </summary>
        private void GerarDadosTomadorSimpliss(XElement elInfNfse, ushort idNotaFiscal, string xmlns)
        {
            if (elInfNfse == null) return;

            XElement elTomador = elInfNfse.Element(XName.Get("TomadorServico", xmlns));
            if (elTomador == null) return;
            XElement elIdTomador = elTomador.Element(XName.Get("IdentificacaoTomador", xmlns));
            // Endereco must be present, because it is dereferenced without a null check. A taker
            // with no IdentificacaoTomador prints with no document or municipal registration.
            XElement elIdCnpjCpf = elIdTomador?.Element(XName.Get("CpfCnpj", xmlns));
            XElement elEndereco = elTomador.Element(XName.Get("Endereco", xmlns));
            XElement elContato = elTomador.Element(XName.Get("Contato", xmlns));

            DsDanfeNFSe.TomadorRow row = dsNFSeDanfe.Tomador.NewTomadorRow();
            row.IdNotaFiscal = idNotaFiscal.ToString();
            row.InscricaoMunicipal = TratarCampo(elIdTomador?.Element(XName.Get("InscricaoMunicipal", xmlns)));
            row.RazaoSocial = TratarCampo(elTomador.Element(XName.Get("RazaoSocial", xmlns)));
            // The taker code is appended in parentheses here, unlike the Reg20Item path.
            if (!string.IsNullOrEmpty(CodigoTomador)) row.RazaoSocial += " - (" + CodigoTomador.Trim() + ")";

            // Cnpj wins when present. Otherwise Cpf is used with the "D11" format and CPF mask,
            // and if neither exists TratarCampo receives null.
            if (elIdCnpjCpf?.Element(XName.Get("Cnpj", xmlns)) == null)
                row.CNPJ_CPF = TratarCampo(elIdCnpjCpf?.Element(XName.Get("Cpf", xmlns)), TipoCampo.NumeroInteiro, "D11", "###.###.###-##");
            else
                row.CNPJ_CPF = TratarCampo(elIdCnpjCpf.Element(XName.Get("Cnpj", xmlns)), TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##");

            row.Endereco = TratarCampo(elEndereco.Element(XName.Get("Endereco", xmlns))) + ", " + TratarCampo(elEndereco.Element(XName.Get("Numero", xmlns)));
            row.Complemento = TratarCampo(elEndereco.Element(XName.Get("Complemento", xmlns)));
            row.Bairro = TratarCampo(elEndereco.Element(XName.Get("Bairro", xmlns)));
            row.Uf = TratarCampo(elEndereco.Element(XName.Get("Uf", xmlns)));
            row.Cep = TratarCampo(elEndereco.Element(XName.Get("Cep", xmlns)), TipoCampo.NumeroInteiro, "D8", "##.###-###");
            string CodMunicipio = TratarCampo(elEndereco.Element(XName.Get("CodigoMunicipio", xmlns)), TipoCampo.NumeroInteiro);
            // A non-empty MunicipioTomador replaces the municipality code read from the address.
            if (string.IsNullOrEmpty(MunicipioTomador)) row.CodMunicipio = CodMunicipio;
            else row.CodMunicipio = MunicipioTomador;
            if (elContato != null)
            {
                string foneSemMascara = elContato.Element(XName.Get("Telefone", xmlns))?.Value;
                if (!string.IsNullOrEmpty(foneSemMascara)) row.Telefone = TratarTelefone(foneSemMascara);
                else row.Telefone = string.Empty;
                row.Email = TratarCampo(elContato.Element(XName.Get("Email", xmlns)));
            }
            dsNFSeDanfe.Tomador.AddTomadorRow(row);
        }

        /// <summary>
        /// Adds the service row and its values. Both Servico and Valores must exist, otherwise
        /// neither row is added for the page.
        /// </summary>
        private void GerarDadosServicoSimpliss(XElement elInfNfse, ushort idNotaFiscal, string xmlns, TipoPagina tipoPagina)
        {
            if (elInfNfse == null) return;
            XElement elServico = elInfNfse.Element(XName.Get("Servico", xmlns));
            XElement elValores = elServico?.Element(XName.Get("Valores", xmlns));
            if (elServico == null || elValores == null) return;
            DsDanfeNFSe.ServicoRow row = dsNFSeDanfe.Servico.NewServicoRow();
            row.IdNotaFiscal = idNotaFiscal.ToString();
            row.IdServico = idNotaFiscal.ToString();
            row.ItemListaServico = TratarCampo(elServico.Element(XName.Get("ListaItemServico", xmlns)));
            row.DescricaoTributacao = DescricaoTributacao;  //definida pelo código tibuário em ObterTotalPaginas()
            row.CodCnae = TratarCampo(elServico.Element(XName.Get("CodigoCnae", xmlns)));
            row.CodigoTributacaoMunicipio = TratarCampo(elServico.Element(XName.Get("CodigoTributacaoMunicipio", xmlns)), TipoCampo.NumeroInteiro);
            string CodMunicipio = TratarCampo(elServico.Element(XName.Get("CodigoMunicipio", xmlns)), TipoCampo.NumeroInteiro);
            // Here a configured LocalPrestacao takes priority over the XML code, the reverse of
            // the Reg20Item path.
            if (string.IsNullOrEmpty(LocalPrestacao)) row.CodigoMunicipio = CodMunicipio;
            else row.CodigoMunicipio = LocalPrestacao;
            dsNFSeDanfe.Servico.AddServicoRow(row);
            // The values for this page are built from the Valores element and linked by IdServico,
            // which equals the page id. tipoPagina decides whether real amounts or textoAsterisco
            // are written.
            GerarDadosValoresServicoSimpliss(elValores, row.IdServico, idNotaFiscal, xmlns, tipoPagina);
        }

        #endregion

    }
}
