/*
 * Turns an authorized NFS-e XML into rows of the typed DsDanfeNFSe data set that the invoice
 * report reads, with entry points for a Ginfes 2.04 layout, the Smar APD ABRASF layout and an
 * EddyData layout. Each ProcessarImpressao method parses the text, finds the note element, fills
 * tables starting from note id 1, then calls ProcessarNotaParaExportacao. On the Smar APD path,
 * AdicionarNotaSmarApd settles the namespace once and passes it to the GerarDados methods, which
 * add rows to the NotaFiscal, IdentificacaoNF, Prestador, Tomador, Servico and Valores tables,
 * linked by IdNotaFiscal. When the service description needs several pages, each page gets its own
 * id and its own set of rows, and money fields show the asterisk text on every page except the
 * last. The instance fields tipoPagina and ListaIdNotaFiscal are changed during this work, so the
 * calls for one note must run in the order AdicionarNotaSmarApd uses.
 */
using BarcodeLib;
using MelleVik.Modelo.Entidades;
using System;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace MelleVik.Danfe.Utils
{
    ///<summary>
    /// Processador dos dados para a impressão da NFSe<br/>
    /// Esta classe é responsável por processar os dados retornados pelo webservice da prefeitura de acordo com a sua interpretação<br/>
    /// Em seguida os dados serão colocados em uma DataTable que será passada para um relatório visualizador de nota fiscal<br/>
    /// Veja a documentação<para></para>
    /// Nessa classe estão os métodos para gerar os dados da nota de acordo com o padrão ABRASF
    ///</summary>
    public partial class ProcessadorRelatorioNFSe : IDisposable
    {
        #region Geração dos dados de valores para o modelo Ginfes 2.04

        /// <summary>
        /// Carrega os valores do serviço que são retornados em um xml elemento padrão do modelo Ginfes v2.04
        /// </summary>
        /// <param name="nfseServico">Elemento do XML que regenta os dados de valores</param>
        /// <param name="idServico">Código do serviço</param>
        /// <param name="idNotaFiscal">Código da Nota Fiscal</param>
        /// <param name="xmlns">Caso o elemento conter namespace é informado qual é</param>
        /// <param name="tipoPagina">Enum informando se a página é normal ou é a última página quando é necessário mais de uma página para imprimir a nota</param>
        private void GerarDadosValoresServicoGinfes(XContainer nfseServico, string idServico, ushort idNotaFiscal, string xmlns, TipoPagina tipoPagina)
        {
            // Builds one Valores row for a service. When tipoPagina is not Normal, every money
            // field and the rate are set to textoAsterisco, so amounts are printed only on the
            // page that carries them. IssRetido is read on every page.
            DsDanfeNFSe.ValoresRow umValores = dsNFSeDanfe.Valores.NewValoresRow();
            umValores.IdNotaFiscal = idNotaFiscal.ToString();
            umValores.IdServico = idServico;

            // Each ternary reads the named child of nfseServico under the given namespace and
            // formats it with N2. A missing element is passed to TratarCampo as null.
            umValores.ValorCofins = (tipoPagina == TipoPagina.Normal) ? TratarCampo(nfseServico.Element(XName.Get("ValorCofins", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            umValores.ValorCsll = (tipoPagina == TipoPagina.Normal) ? TratarCampo(nfseServico.Element(XName.Get("ValorCsll", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            umValores.ValorDeducoes = (tipoPagina == TipoPagina.Normal) ? TratarCampo(nfseServico.Element(XName.Get("ValorDeducoes", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            umValores.IssRetido = TratarCampo(nfseServico.Element(XName.Get("IssRetido", xmlns)), TipoCampo.NumeroInteiro);
            umValores.ValorInss = (tipoPagina == TipoPagina.Normal) ? TratarCampo(nfseServico.Element(XName.Get("ValorInss", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            umValores.ValorIr = (tipoPagina == TipoPagina.Normal) ? TratarCampo(nfseServico.Element(XName.Get("ValorIr", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            umValores.ValorIss = (tipoPagina == TipoPagina.Normal) ? TratarCampo(nfseServico.Element(XName.Get("ValorIss", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            umValores.ValorIssRetido = (tipoPagina == TipoPagina.Normal) ? TratarCampo(nfseServico.Element(XName.Get("ValorIssRetido", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            umValores.ValorLiquidoNfse = (tipoPagina == TipoPagina.Normal) ? TratarCampo(nfseServico.Element(XName.Get("ValorLiquidoNfse", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            umValores.ValorPis = (tipoPagina == TipoPagina.Normal) ? TratarCampo(nfseServico.Element(XName.Get("ValorPis", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            umValores.ValorServicos = (tipoPagina == TipoPagina.Normal) ? TratarCampo(nfseServico.Element(XName.Get("ValorServicos", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            // This reassigns the value already formatted on the line above and adds a currency
            // prefix. For example, a formatted value V becomes "R$ V". On other page types it
            // stays textoAsterisco.
            umValores.ValorServicos = (tipoPagina == TipoPagina.Normal) ? string.Format("R$ {0}", umValores.ValorServicos) : textoAsterisco;
            umValores.DescontoCondicionado = (tipoPagina == TipoPagina.Normal) ? TratarCampo(nfseServico.Element(XName.Get("DescontoCondicionado", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            umValores.DescontoIncondicionado = (tipoPagina == TipoPagina.Normal) ? TratarCampo(nfseServico.Element(XName.Get("DescontoIncondicionado", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;

            umValores.BaseCalculo = (tipoPagina == TipoPagina.Normal) ? TratarCampo(nfseServico.Element(XName.Get("BaseCalculo", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            // The rate is read twice: once here as raw text to decide how it is formatted, and
            // again through TratarCampo in the else branch below.
            XElement aliquota = nfseServico.Element(XName.Get("Aliquota", xmlns));
            string fAliquota = (aliquota != null) ? aliquota.Value : string.Empty;
            // The split separates the rate text at its dots. A value that is not one dot followed
            // by more than two decimals, such as "2.50" or "5", takes the else branch and is
            // formatted by TratarCampo with N2.
            string[] array = fAliquota.Split(new char[] { '.' });
            if (tipoPagina == TipoPagina.Normal)
            {
                // A rate written as a fraction with more than two decimals, such as "0.0500",
                // splits into ["0", "0500"] and enters this branch, where it is turned into a
                // percentage.
                if (array.Length == 2 && array[1].Length > 2)
                {
                    if (array[1].Length > 2)
                    {
                        decimal dAliquota;
                        // If the text does not parse as a decimal, the raw XML text is printed
                        // unchanged.
                        if (!decimal.TryParse(fAliquota, out dAliquota))
                            umValores.Aliquota = fAliquota;
                        else
                            umValores.Aliquota = string.Format("{0:f2}", (decimal.Parse(fAliquota.Replace(".", ",")) * 100));
                    }
                    
                }
                else
                {
                    umValores.Aliquota = TratarCampo(nfseServico.Element(XName.Get("Aliquota", xmlns)), TipoCampo.NumeroValor, "N2");
                }
            }
            else
            {
                // Pages that are not Normal print the asterisk text in place of the rate.
                umValores.Aliquota = textoAsterisco;
            }
            umValores.OutrasRetencoes = (tipoPagina == TipoPagina.Normal) ? TratarCampo(nfseServico.Element(XName.Get("OutrasRetencoes", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            // The row is added only after every column is set. Its IdNotaFiscal and IdServico tie
            // it to the matching note and service rows.
            dsNFSeDanfe.Valores.AddValoresRow(umValores);
        }

        #endregion

        /// <summary>
        /// Recebe o código da natureza da operação e retorna a descrição
        /// </summary>
        ///<param name="codigo">Código da Natureza da Operação</param> 
        ///<returns>Descrição da Natureza da Operação para imprimir na nota fiscal</returns>
        private string ObterNaturezaOperacaoGinfes(string codigo)
        {
            // Maps the single-digit code to the printed text. Any value outside "1" to "6",
            // including null or empty, falls to default and prints the same text as code "1".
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

        #region Nfse abrasf

        /// <summary>
        /// Parses the XML (XDocument.Parse throws on malformed text), looks up the note element
        /// and, if one is found, loads it under note id 1. ProcessarNotaParaExportacao runs even
        /// when no note element was found, and the method always returns true.
        /// </summary>
        private bool ProcessarImpressaoGinfesV204(String xmlAutorizado)
        {
            // The whole document is loaded into memory before the note element is searched for.
            var xml = XDocument.Parse(xmlAutorizado);
            var nfseRaiz = ObterDataSetGinfesTagXml(xml);

            ushort idNotaFiscal = 1;
            if (nfseRaiz != null)
                AdicionarNotaGinfesTagXml(nfseRaiz,idNotaFiscal);
            ProcessarNotaParaExportacao();
            return true;
        }

        /// <summary>
        /// Processar os dados do xml autorizado de acordo com o padrão da Smar APD
        /// </summary>
        /// <param name="_xmlNFSe">O xml que contém os dados da nota</param>
        private bool ProcessarImpressaoSmarAPD(string _xmlNFSe)
        {
            // Same flow as the Ginfes entry point: parse, find the Nfse element, load it as note
            // id 1 when found, then export. The method always returns true, even when the root
            // matched none of the expected names.
            var xml = XDocument.Parse(_xmlNFSe);
            XElement dsXml = ObterDataSetSmarApd(xml);

            ushort idNotaFiscal = 1;
            if (dsXml != null)
                AdicionarNotaSmarApd(dsXml, idNotaFiscal);
            ProcessarNotaParaExportacao();

            return true;
        }

        /// <summary>
        /// Carrega em um lemento principal os dados de eventos da nota
        /// </summary>
        /// <param name="xDoc">O xml que regente os dados da nota</param>
        /// <returns>Elemento principal com os dados de eventos</returns>
        private XElement ObterDataSetSmarApd(XDocument xDoc)
        {
            // Every element is tried under the ABRASF namespace and then with no namespace, so
            // both qualified and unqualified documents are accepted.
            string xmlns = "http://www.abrasf.org.br/nfse.xsd";

            var root = xDoc.Root;
            XElement jd = null;

            // Comparing root.Name to a plain string converts that string to an XName with no
            // namespace, so each condition accepts the element both with and without the ABRASF
            // namespace.
            if (root.Name == XName.Get("CompNfse", xmlns) || root.Name == "CompNfse")
            {
                // For the CompNfse and XmlNota wrappers, the Nfse child is tried under the
                // namespace first and then without one. This covers documents where the wrapper
                // and the child use different namespaces.
                jd = root.Element(XName.Get("Nfse", xmlns));

                if (jd == null)
                    jd = root.Element(XName.Get("Nfse"));
            }
            else if (root.Name == XName.Get("XmlNota", xmlns) || root.Name == "XmlNota")
            {
                jd = root.Element(XName.Get("Nfse", xmlns));

                if (jd == null)
                    jd = root.Element(XName.Get("Nfse"));
            }
            else if (root.Name == XName.Get("Nfse", xmlns) || root.Name == "Nfse")
            {
                // The root itself is the Nfse element, so it is returned as is.
                jd = root;
            }
            // This is null when the root is none of CompNfse, XmlNota or Nfse, or when a wrapper
            // has no Nfse child. Callers skip loading in that case.
            return jd;
        }

        /// <summary>
        /// Adiciona os elementos do xml em um DataSet que será carregado na DataTable que será processada no relatorio visualizador de nota fiscal
        /// </summary>
        /// <param name="dsXml">Dataset que contém os registros do xml</param>
        /// <param name="idNotaFiscal">Código da nota fiscal</param>
        private void AdicionarNotaSmarApd(XElement dsXml, ushort idNotaFiscal)
        {
            // This namespace is used for every lookup in the note unless InfNfse is found only
            // without a namespace.
            string xmlns = "http://www.abrasf.org.br/nfse.xsd";

            // The page type starts as Normal, so a note that fits on one page prints its values on
            // that page.
            tipoPagina = TipoPagina.Normal;

            XElement infNfseXml = dsXml.Element(XName.Get("InfNfse", xmlns));
            // If InfNfse exists only without a namespace, xmlns becomes empty, and every later
            // lookup for this note, including those in the GerarDados methods, uses unqualified
            // names. InfNfse must exist in one of the two forms, because the next line reads from
            // it.
            if (infNfseXml == null)
            {
                infNfseXml = dsXml.Element(XName.Get("InfNfse"));
                if (infNfseXml != null)
                    xmlns = string.Empty;
            }
            // Each step of DeclaracaoPrestacaoServico / InfDeclaracaoPrestacaoServico / Servico
            // gives null when its parent is missing, so a note without this chain reaches the
            // later code with servicoXml null.
            XElement jrXml = infNfseXml.Element(XName.Get("DeclaracaoPrestacaoServico", xmlns));
            XElement infDeclaracaoPrestacaoServicoXml = (jrXml == null) ? null : jrXml.Element(XName.Get("InfDeclaracaoPrestacaoServico", xmlns));
            XElement servicoXml = (infDeclaracaoPrestacaoServicoXml == null) ? null : infDeclaracaoPrestacaoServicoXml.Element(XName.Get("Servico", xmlns));

            string discriminacao = string.Empty;
            if (servicoXml != null)
                discriminacao = TratarCampo(servicoXml.Element(XName.Get("Discriminacao", xmlns)), TipoCampo.Texto);

            // When there is no Servico element, totalPaginas stays 0. The note is then loaded once
            // and the loop below is skipped.
            int totalPaginas = 0;
            if (servicoXml != null)
                totalPaginas = ObterTotalPaginas(discriminacao);

            // With more than one page, the first page is marked Ultima, so its money fields become
            // asterisks. Only the final iteration of the loop below switches back to Normal and
            // prints the real values.
            if (totalPaginas > 1)
                tipoPagina = TipoPagina.Ultima;

            // ListaIdNotaFiscal collects one id per printed page, in page order.
            ListaIdNotaFiscal.Add(idNotaFiscal);

            // The pagina argument is the page number: 1 here, and the loop index for later pages.
            GerarDadosNotaFiscalSmarApd(infNfseXml, idNotaFiscal, 1, xmlns);
            // The first page gets the full set of rows under the starting id. The description rows
            // are added once, under this first id only.
            GerarDadosPrestadorSmarApd(infNfseXml, idNotaFiscal, xmlns);
            GerarDadosTomadorSmarApd(infNfseXml, idNotaFiscal, xmlns);
            GerarDadosServicoSmarApd(infNfseXml, idNotaFiscal, xmlns, tipoPagina);
            GerarDadosNFSeCancelada(idNotaFiscal);

            GerarDadosDescricaoServico(discriminacao, idNotaFiscal);

            // Example with totalPaginas = 3: page 1 uses id 1 as Ultima, page 2 uses id 2 as
            // Ultima, and page 3 uses id 3 as Normal. The same InfNfse is read again for every
            // page.
            if (totalPaginas >= 2)
            {
                for (int i = 2; i <= totalPaginas; i++)
                {
                    // Ids are consecutive, one per page, so the starting id plus totalPaginas - 1
                    // must fit in a ushort.
                    idNotaFiscal++;

                    ListaIdNotaFiscal.Add(idNotaFiscal);
                    if (i == totalPaginas)
                        tipoPagina = TipoPagina.Normal;

                    GerarDadosNotaFiscalSmarApd(infNfseXml, idNotaFiscal, i, xmlns);
                    GerarDadosPrestadorSmarApd(infNfseXml, idNotaFiscal, xmlns);
                    GerarDadosTomadorSmarApd(infNfseXml, idNotaFiscal, xmlns);
                    GerarDadosServicoSmarApd(infNfseXml, idNotaFiscal, xmlns, tipoPagina);
                    GerarDadosNFSeCancelada(idNotaFiscal);
                }
            }
            // This runs after every page has been added, and it receives the page count, which is
            // 0 when there is no Servico element.
            CorrigirItensNota(totalPaginas);
        }

        /// <summary>
        /// Carrega em um elemento do XML os dados da nota fiscal
        /// </summary>
        /// <param name="elInfNfse">Elemento que regente os dados da nota fiscal</param>
        /// <param name="idNotaFiscal">Código da nota</param>
        /// <param name="pagina">Número da página</param>
        /// <param name="xmlns">Endereço do namespace</param>
        private void GerarDadosNotaFiscalSmarApd(XElement elInfNfse, ushort idNotaFiscal, int pagina, string xmlns)
        {
            // A null InfNfse adds no rows at all, not even the NotaFiscal row.
            if (elInfNfse == null)
                return;

            // Each lookup below gives null when its parent is missing. The Rps and
            // IdentificacaoRps branch is handled, but InfDeclaracaoPrestacaoServico and Servico
            // are read directly further down, so they must be present.
            XElement lrXml = elInfNfse.Element(XName.Get("DeclaracaoPrestacaoServico", xmlns));
            XElement infDeclaracaoPrestacaoServicoXml = (lrXml == null) ? null : lrXml.Element(XName.Get("InfDeclaracaoPrestacaoServico", xmlns));
            XElement rpsXml = (infDeclaracaoPrestacaoServicoXml == null) ? null : infDeclaracaoPrestacaoServicoXml.Element(XName.Get("Rps", xmlns));
            XElement identificacaoRpsXml = (rpsXml == null) ? null : rpsXml.Element(XName.Get("IdentificacaoRps", xmlns));
            XElement servicoXml = (infDeclaracaoPrestacaoServicoXml == null) ? null : infDeclaracaoPrestacaoServicoXml.Element(XName.Get("Servico", xmlns));

            DsDanfeNFSe.NotaFiscalRow linhaNota = dsNFSeDanfe.NotaFiscal.NewNotaFiscalRow();
            linhaNota.IdNotaFiscal = idNotaFiscal.ToString();
            // TotalPaginas is left empty, and Pagina carries the number passed by the caller: 1
            // for the first page, or the loop index.
            linhaNota.TotalPaginas = string.Empty;
            linhaNota.Pagina = pagina.ToString();
            dsNFSeDanfe.NotaFiscal.AddNotaFiscalRow(linhaNota);

            DsDanfeNFSe.IdentificacaoNFRow linha = dsNFSeDanfe.IdentificacaoNF.NewIdentificacaoNFRow();
            
            linha.IdNotaFiscal = idNotaFiscal.ToString();
            var numeroNotaXml = elInfNfse.Element(XName.Get("Numero", xmlns));
            if (numeroNotaXml == null)
                linha.Numero = string.Empty;
            else
            {
                int numeroNF;
                // If the number is not an integer, TryParse leaves numeroNF at 0, so "0" is
                // formatted. Leading zeros are dropped, for example "000123" becomes "123" before
                // Formatar applies its mask.
                int.TryParse(numeroNotaXml.Value, out numeroNF);
                linha.Numero = Formatar(numeroNF.ToString(), "#########");
            }
            linha.CodigoVerificacao = TratarCampo(elInfNfse.Element(XName.Get("CodigoVerificacao", xmlns)), TipoCampo.Texto);
            // The emission date is printed as day/month/year, while Competencia below uses only
            // month/year.
            linha.DataEmissao = TratarCampo(elInfNfse.Element(XName.Get("DataEmissao", xmlns)), TipoCampo.Data, "dd/MM/yyyy");
            linha.RegimeEspecialTributacao = TratarCampo(infDeclaracaoPrestacaoServicoXml.Element(XName.Get("RegimeEspecialTributacao", xmlns)), TipoCampo.NumeroInteiro);
            linha.OptanteSimplesNacional = TratarCampo(infDeclaracaoPrestacaoServicoXml.Element(XName.Get("OptanteSimplesNacional", xmlns)), TipoCampo.NumeroInteiro);
            // The report column IncentivadorCultural is filled from the IncentivoFiscal tag.
            linha.IncentivadorCultural = TratarCampo(infDeclaracaoPrestacaoServicoXml.Element(XName.Get("IncentivoFiscal", xmlns)), TipoCampo.NumeroInteiro);

            // Without an IdentificacaoRps element, the RPS number, series and type are printed as
            // empty strings.
            if (identificacaoRpsXml != null)
            {
                linha.NumeroRps = TratarCampo(identificacaoRpsXml.Element(XName.Get("Numero", xmlns)), TipoCampo.NumeroInteiro);
                linha.Serie = TratarCampo(identificacaoRpsXml.Element(XName.Get("Serie", xmlns)), TipoCampo.Texto);
                linha.Tipo = TratarCampo(identificacaoRpsXml.Element(XName.Get("Tipo", xmlns)), TipoCampo.NumeroInteiro);
            }
            else
            {
                linha.NumeroRps = string.Empty;
                linha.Serie = string.Empty;
                linha.Tipo = string.Empty;
            }

            // The nature of operation comes from the ExigibilidadeISS code under Servico and is
            // translated to text by ObterNaturezaOperacaoAbrasf.
            string naturezaOperacao = TratarCampo(servicoXml.Element(XName.Get("ExigibilidadeISS", xmlns)), TipoCampo.NumeroInteiro);
            linha.NaturezaOperacao = ObterNaturezaOperacaoAbrasf(naturezaOperacao);

            linha.Competencia = TratarCampo(infDeclaracaoPrestacaoServicoXml.Element(XName.Get("Competencia", xmlns)), TipoCampo.Data, "MM/yyyy");

            dsNFSeDanfe.IdentificacaoNF.AddIdentificacaoNFRow(linha);
        }

        /// <summary>
        /// Carrega os dados do prestador de serviço em um elemento do xml
        /// </summary>
        /// <param name="elInfNfse">Elemento que regente os dados do xml</param>
        /// <param name="idNotaFiscal">Código da nota</param>
        /// <param name="xmlns">Namespace da tag</param>
        private void GerarDadosPrestadorSmarApd(XElement elInfNfse, ushort idNotaFiscal, string xmlns)
        {
            if (elInfNfse == null)
                return;

            // Only the provider's name, trade name, address and contact come from the XML. The
            // logo, CNPJ and municipal registration come from UmEmitente.
            XElement prestadorServicoXml = elInfNfse.Element(XName.Get("PrestadorServico", xmlns));
            XElement enderecoXml = (prestadorServicoXml == null) ? null : prestadorServicoXml.Element(XName.Get("Endereco", xmlns));
            XElement contatoXml = (prestadorServicoXml == null) ? null : prestadorServicoXml.Element(XName.Get("Contato", xmlns));

            DsDanfeNFSe.PrestadorRow linha = dsNFSeDanfe.Prestador.NewPrestadorRow();
            linha.IdNotaFiscal = idNotaFiscal.ToString();
            linha.Imagem = UmEmitente.Logotipo;
            linha.RazaoSocial = TratarCampo(prestadorServicoXml.Element(XName.Get("RazaoSocial", xmlns)), TipoCampo.Texto);
            linha.NomeFantasia = TratarCampo(prestadorServicoXml.Element(XName.Get("NomeFantasia", xmlns)), TipoCampo.Texto);
            linha.Cnpj = Formatar(UmEmitente.CNPJ, "##.###.###/####-##");
            linha.InscricaoMunicipal = UmEmitente.InscricaoMunicipal;
            // The street and number are joined with ", ", so a street "Rua A" with number "10"
            // prints as "Rua A, 10".
            linha.Endereco = TratarCampo(enderecoXml.Element(XName.Get("Endereco", xmlns)), TipoCampo.Texto) + ", " + TratarCampo(enderecoXml.Element(XName.Get("Numero", xmlns)), TipoCampo.Texto);
            linha.Bairro = TratarCampo(enderecoXml.Element(XName.Get("Bairro", xmlns)), TipoCampo.Texto);
            string codMunicipio = TratarCampo(enderecoXml.Element(XName.Get("CodigoMunicipio", xmlns)), TipoCampo.NumeroInteiro);
            // A non-empty MunicipioPrestador replaces the municipality code read from the XML.
            if (string.IsNullOrEmpty(MunicipioPrestador))
                linha.CodMunicipio = codMunicipio;
            else
                linha.CodMunicipio = MunicipioPrestador;
            linha.Uf = TratarCampo(enderecoXml.Element(XName.Get("Uf", xmlns)), TipoCampo.Texto);

            // Value is read directly, so the provider address must contain a Cep element. Dots and
            // dashes are removed before masking, for example "01.310-100" becomes "01310100" and
            // is then masked as ##.###-###.
            string cep = enderecoXml.Element(XName.Get("Cep", xmlns)).Value;
            if (string.IsNullOrEmpty(cep))
                linha.Cep = string.Empty;
            else
                linha.Cep = Formatar(cep.Replace(".", "").Replace("-", ""), "##.###-###");

            // Telefone is set only when both Contato and Telefone exist. Otherwise the column
            // keeps whatever the new row already holds.
            if (contatoXml != null)
            {

                if (contatoXml.Element(XName.Get("Telefone", xmlns)) != null)
                {
                    string telefone = contatoXml.Element(XName.Get("Telefone", xmlns)).Value;
                    linha.Telefone = TratarTelefone(telefone);
                }
            }
            // When there is no Contato element, reading from contatoXml throws, and the catch
            // leaves the e-mail empty.
            try
            {
                linha.Email = TratarCampo(contatoXml.Element(XName.Get("Email", xmlns)), TipoCampo.Texto);
            }
            catch
            {
                linha.Email = string.Empty;
            }

            dsNFSeDanfe.Prestador.AddPrestadorRow(linha);
        }

        /// <summary>
        /// Carrega os dados do tomador do serviço em um elemento do xml
        /// </summary>
        /// <param name="elInfNfse">Elemento que regente os dados da nota</param>
        /// <param name="idNotaFiscal">Código da nota</param>
        /// <param name="xmlns">Namespace da tag</param>
        private void GerarDadosTomadorSmarApd(XElement elInfNfse, ushort idNotaFiscal, string xmlns)
        {
            if (elInfNfse == null)
                return;

            // The taker is searched in four places, in this order:
            // InfDeclaracaoPrestacaoServico/TomadorServico, InfDeclaracaoPrestacaoServico/Tomador,
            // InfNfse/TomadorServico, and InfNfse/Tomador.
            XElement lrXml = elInfNfse.Element(XName.Get("DeclaracaoPrestacaoServico", xmlns));
            XElement infDeclaracaoPrestacaoServicoXml = (lrXml == null) ? null : lrXml.Element(XName.Get("InfDeclaracaoPrestacaoServico", xmlns));
            XElement tomadorXml = (infDeclaracaoPrestacaoServicoXml == null) ? null : infDeclaracaoPrestacaoServicoXml.Element(XName.Get("TomadorServico", xmlns));

            if (tomadorXml == null)
                tomadorXml = (infDeclaracaoPrestacaoServicoXml == null) ? null : infDeclaracaoPrestacaoServicoXml.Element(XName.Get("Tomador", xmlns));

            //Caso a tag Tomador não esteja dentro da InfDeclaracaoPrestacaoServico
            if (tomadorXml == null)
            {
                tomadorXml = elInfNfse.Element(XName.Get("TomadorServico", xmlns));

                if (tomadorXml == null)
                    tomadorXml = elInfNfse.Element(XName.Get("Tomador", xmlns));
            }

            // When none of the four places holds a taker, no Tomador row is added for this note
            // id.
            if (tomadorXml == null)
                return;

            XElement identificacaoTomadorXml = (tomadorXml == null) ? null : tomadorXml.Element(XName.Get("IdentificacaoTomador", xmlns));
            XElement cpfCnpjXml = (identificacaoTomadorXml == null) ? null : identificacaoTomadorXml.Element(XName.Get("CpfCnpj", xmlns));
            XElement enderecoXml;
            XElement contatoXml;

            DsDanfeNFSe.TomadorRow linha = dsNFSeDanfe.Tomador.NewTomadorRow();
            linha.IdNotaFiscal = idNotaFiscal.ToString();

            // Under schema 2.03, the address, contact, name and municipal registration are read
            // from IdentificacaoTomador first. For the address, contact and name, the code falls
            // back to the Tomador element itself when they are missing there. Other versions read
            // them straight from Tomador.
            if (UmEmitente.VersaoNfse == VersaoSchemaNfse.VersaoNfse203)
            {
                enderecoXml = (identificacaoTomadorXml == null) ? null : identificacaoTomadorXml.Element(XName.Get("Endereco", xmlns));
                if (enderecoXml == null)
                    enderecoXml = tomadorXml.Element(XName.Get("Endereco", xmlns));

                contatoXml = (identificacaoTomadorXml == null) ? null : identificacaoTomadorXml.Element(XName.Get("Contato", xmlns));
                if (contatoXml == null)
                    contatoXml = tomadorXml.Element(XName.Get("Contato", xmlns));

                linha.RazaoSocial = TratarCampo(identificacaoTomadorXml.Element(XName.Get("RazaoSocial", xmlns)), TipoCampo.Texto);
                if (string.IsNullOrEmpty(linha.RazaoSocial))
                    linha.RazaoSocial = TratarCampo(tomadorXml.Element(XName.Get("RazaoSocial", xmlns)), TipoCampo.Texto);
                linha.InscricaoMunicipal = TratarCampo(identificacaoTomadorXml.Element(XName.Get("InscricaoMunicipal", xmlns)), TipoCampo.Texto);
            }
            else
            {
                contatoXml = (tomadorXml == null) ? null : tomadorXml.Element(XName.Get("Contato", xmlns));
                enderecoXml = (tomadorXml == null) ? null : tomadorXml.Element(XName.Get("Endereco", xmlns));

                linha.RazaoSocial = TratarCampo(tomadorXml.Element(XName.Get("RazaoSocial", xmlns)), TipoCampo.Texto);
                linha.InscricaoMunicipal = TratarCampo(tomadorXml.Element(XName.Get("InscricaoMunicipal", xmlns)), TipoCampo.Texto);
            }

            // A configured CodigoTomador is appended to the name, so "Cliente" with code " 42 "
            // prints as "Cliente - (42)".
            if (!string.IsNullOrEmpty(CodigoTomador))
                linha.RazaoSocial = linha.RazaoSocial + " - (" + CodigoTomador.Trim() + ")";

            // CpfCnpj must exist here. When it has no Cnpj child, the Cpf child is used, and a Cpf
            // value longer than 11 characters is printed with the 14-digit CNPJ mask. When Cpf is
            // also missing, the comparison against null is false, so the CPF format receives a
            // null element.
            if (cpfCnpjXml.Element(XName.Get("Cnpj", xmlns)) == null)
            {
                XElement cpfXml = cpfCnpjXml.Element(XName.Get("Cpf", xmlns));
                if (cpfXml?.Value.Length > 11)
                    linha.CNPJ_CPF = TratarCampo(cpfXml, TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##");
                else
                    linha.CNPJ_CPF = TratarCampo(cpfXml, TipoCampo.NumeroInteiro, "D11", "###.###.###-##");
            }
            else
            {
                XElement cnpjXml = cpfCnpjXml.Element(XName.Get("Cnpj", xmlns));
                linha.CNPJ_CPF = TratarCampo(cnpjXml, TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##");
            }

            // The address, CEP, municipality and state below are read from enderecoXml without a
            // null check, so the taker must have an Endereco element in one of the places tried
            // above.
            linha.Endereco = TratarCampo(enderecoXml.Element(XName.Get("Endereco", xmlns)), TipoCampo.Texto) + ", " + TratarCampo(enderecoXml.Element(XName.Get("Numero", xmlns)), TipoCampo.Texto);
            linha.Complemento = TratarCampo(enderecoXml.Element(XName.Get("Complemento", xmlns)), TipoCampo.Texto);
            linha.Bairro = TratarCampo(enderecoXml.Element(XName.Get("Bairro", xmlns)), TipoCampo.Texto);

            string cep = enderecoXml.Element(XName.Get("Cep", xmlns)).Value;

            if (!string.IsNullOrEmpty(cep))
                linha.Cep = Formatar(cep.Replace(".", "").Replace("-", ""), "##.###-###");
            else
                linha.Cep = string.Empty;

            string codMunicipio = TratarCampo(enderecoXml.Element(XName.Get("CodigoMunicipio", xmlns)), TipoCampo.NumeroInteiro);
            // A non-empty MunicipioTomador replaces the municipality code read from the XML.
            if (string.IsNullOrEmpty(MunicipioTomador))
                linha.CodMunicipio = codMunicipio;
            else
                linha.CodMunicipio = MunicipioTomador;

            linha.Uf = TratarCampo(enderecoXml.Element(XName.Get("Uf", xmlns)), TipoCampo.Texto);

            // The phone and e-mail are filled only when a Contato element was found. The phone
            // also needs a Telefone child.
            if (contatoXml != null)
            {
                if (contatoXml.Element(XName.Get("Telefone", xmlns)) != null)
                {
                    string telefone = contatoXml.Element(XName.Get("Telefone", xmlns)).Value;
                    linha.Telefone = TratarTelefone(telefone);
                }
                linha.Email = TratarCampo(contatoXml.Element(XName.Get("Email", xmlns)), TipoCampo.Texto);
            }

            dsNFSeDanfe.Tomador.AddTomadorRow(linha);
        }

        /// <summary>
        /// Carrega os dados do serviço prestado em um elemento do XML
        /// </summary>
        /// <param name="elInfNfse">Elemento Principal que contém os itens que regente os dados da nota</param>
        /// <param name="idNotaFiscal">Código da nota</param>
        /// <param name="xmlns">Namespace da tag</param>
        /// <param name="tipoPagina">Qual o tipo de página atual</param>
        private void GerarDadosServicoSmarApd(XElement elInfNfse, ushort idNotaFiscal, string xmlns, TipoPagina tipoPagina)
        {
            if (elInfNfse == null)
                return;

            XElement lrXml = elInfNfse.Element(XName.Get("DeclaracaoPrestacaoServico", xmlns));
            XElement infDeclaracaoPrestacaoServicoXml = (lrXml == null) ? null : lrXml.Element(XName.Get("InfDeclaracaoPrestacaoServico", xmlns));
            XElement servicoXml = (infDeclaracaoPrestacaoServicoXml == null) ? null : infDeclaracaoPrestacaoServicoXml.Element(XName.Get("Servico", xmlns));

            // Without a Servico element, neither a Servico row nor a Valores row is added for this
            // note id.
            if (servicoXml == null)
                return;

            XElement valoresXml = servicoXml.Element(XName.Get("Valores", xmlns));

            DsDanfeNFSe.ServicoRow linhaServico = dsNFSeDanfe.Servico.NewServicoRow();
            linhaServico.IdNotaFiscal = idNotaFiscal.ToString();
            // IdServico reuses the note id, so each page has exactly one service, and its Valores
            // row is linked through that same value.
            linhaServico.IdServico = idNotaFiscal.ToString();
            linhaServico.ItemListaServico = TratarCampo(servicoXml.Element(XName.Get("ItemListaServico", xmlns)), TipoCampo.Texto);
            linhaServico.DescricaoTributacao = DescricaoTributacao;
            // The municipal tax code column is always left empty. DescricaoTributacao comes from
            // the instance field, not from the XML.
            linhaServico.CodigoTributacaoMunicipio = string.Empty;
            linhaServico.CodigoMunicipio = TratarCampo(servicoXml.Element(XName.Get("CodigoMunicipio", xmlns)), TipoCampo.NumeroInteiro);

            // A non-empty LocalPrestacao replaces the service municipality read from the XML.
            if (!string.IsNullOrEmpty(LocalPrestacao))
                linhaServico.CodigoMunicipio = LocalPrestacao;

            dsNFSeDanfe.Servico.AddServicoRow(linhaServico);

            // The values row is built after the service row has been added, using the same
            // IdServico and the page type passed in by AdicionarNotaSmarApd.
            GerarDadosValoresServicoSmarApd(elInfNfse, valoresXml, linhaServico.IdServico, idNotaFiscal, xmlns, tipoPagina);
        }

        /// <summary>
        /// Carrega os dados de valores do serviço prestado em um elemento do XML
        /// </summary>
        /// <param name="elInfNfse">Elemento do XML que regenta os dados dos valores de notas</param>
        /// <param name="elValores">Elemento do XML que regenta os valores da nota do serviço</param>
        /// <param name="idServico">Código do serviço lançado</param>
        /// <param name="IdNotaFiscal">Código da nota fiscal</param>
        /// <param name="xmlns">Endereço do namespace</param>
        /// <param name="tipoPagina">Informa qual é a página atual</param>
        private void GerarDadosValoresServicoSmarApd(XElement elInfNfse, XElement elValores, string idServico, ushort IdNotaFiscal, string xmlns, TipoPagina tipoPagina)
        {

            XElement valoresNfse = elInfNfse?.Element(XName.Get("ValoresNfse", xmlns));
            XElement declaracaoPrestacaoServicoXml = elInfNfse.Element(XName.Get("DeclaracaoPrestacaoServico", xmlns));
            XElement infDeclaracaoPrestacaoServicoXml = declaracaoPrestacaoServicoXml?.Element(XName.Get("InfDeclaracaoPrestacaoServico", xmlns));
            XElement servicoXml = infDeclaracaoPrestacaoServicoXml?.Element(XName.Get("Servico", xmlns));

            // Most amounts come from Servico/Valores (elValores), but the base, rate, ISS and net
            // value are taken from InfNfse/ValoresNfse further down.
            DsDanfeNFSe.ValoresRow linha = dsNFSeDanfe.Valores.NewValoresRow();
            linha.IdNotaFiscal = IdNotaFiscal.ToString();
            linha.IdServico = idServico;
            // On pages that are not Normal, each amount is the asterisk text, so only the last
            // page of a multi-page note shows numbers.
            linha.ValorServicos = (tipoPagina == TipoPagina.Normal) ? TratarCampo(elValores.Element(XName.Get("ValorServicos", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            linha.ValorDeducoes = (tipoPagina == TipoPagina.Normal) ? TratarCampo(elValores.Element(XName.Get("ValorDeducoes", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            linha.ValorPis = (tipoPagina == TipoPagina.Normal) ? TratarCampo(elValores.Element(XName.Get("ValorPis", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            linha.ValorCofins = (tipoPagina == TipoPagina.Normal) ? TratarCampo(elValores.Element(XName.Get("ValorCofins", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            linha.ValorInss = (tipoPagina == TipoPagina.Normal) ? TratarCampo(elValores.Element(XName.Get("ValorInss", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            linha.ValorIr = (tipoPagina == TipoPagina.Normal) ? TratarCampo(elValores.Element(XName.Get("ValorIr", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            linha.ValorCsll = (tipoPagina == TipoPagina.Normal) ? TratarCampo(elValores.Element(XName.Get("ValorCsll", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            linha.OutrasRetencoes = (tipoPagina == TipoPagina.Normal) ? TratarCampo(elValores.Element(XName.Get("OutrasRetencoes", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            linha.ValorIss = (tipoPagina == TipoPagina.Normal) ? TratarCampo(elValores.Element(XName.Get("ValorIss", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            linha.DescontoIncondicionado = (tipoPagina == TipoPagina.Normal) ? TratarCampo(elValores.Element(XName.Get("DescontoIncondicionado", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            linha.DescontoCondicionado = (tipoPagina == TipoPagina.Normal) ? TratarCampo(elValores.Element(XName.Get("DescontoCondicionado", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;

            // These four lines read ValoresNfse directly, so on a Normal page the note must
            // contain it. The rate is formatted with N2 as it stands, without the percentage
            // conversion used in the Ginfes method.
            linha.BaseCalculo = (tipoPagina == TipoPagina.Normal) ? TratarCampo(elInfNfse.Element(XName.Get("ValoresNfse", xmlns)).Element(XName.Get("BaseCalculo", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            linha.Aliquota = (tipoPagina == TipoPagina.Normal) ? TratarCampo(elInfNfse.Element(XName.Get("ValoresNfse", xmlns)).Element(XName.Get("Aliquota", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            // This reassigns ValorIss, so the ValoresNfse value replaces the one read from Valores
            // a few lines above.
            linha.ValorIss = (tipoPagina == TipoPagina.Normal) ? TratarCampo(elInfNfse.Element(XName.Get("ValoresNfse", xmlns)).Element(XName.Get("ValorIss", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            linha.ValorLiquidoNfse = (tipoPagina == TipoPagina.Normal) ? TratarCampo(elInfNfse.Element(XName.Get("ValoresNfse", xmlns)).Element(XName.Get("ValorLiquidoNfse", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            linha.ValorIssRetido = (tipoPagina == TipoPagina.Normal) ? TratarCampo(elValores.Element(XName.Get("ValorIssRetido", xmlns)), TipoCampo.NumeroValor, "N2") : textoAsterisco;

            // When the Servico element is missing, IssRetido defaults to "2". Otherwise the tag is
            // read on every page type.
            if (servicoXml != null)
                linha.IssRetido = TratarCampo(servicoXml.Element(XName.Get("IssRetido", xmlns)), TipoCampo.NumeroInteiro);
            else
                linha.IssRetido = "2";

            dsNFSeDanfe.Valores.AddValoresRow(linha);
        }

        #endregion


        
        #region EDDYDATA v1.02 - Francinópolis-PI
        /// <summary>
        /// Processar os dados do xml autorizados
        /// </summary>
        /// <param name="_arquivoXml">O xml que contém os dados da nota</param>
        private bool ProcessarImpressaoEddyData(string _arquivoXml)
        {
            // The parsed root is passed whole to AdicionarNotaXmlPadrao as note id 1. The method
            // then exports and returns true.
            var xml = XDocument.Parse(_arquivoXml);
            var dsXml = xml.Root;

            ushort idNotaFiscal = 1;
            if (dsXml != null)
            {
                AdicionarNotaXmlPadrao(dsXml, idNotaFiscal);
            }
            ProcessarNotaParaExportacao();
            return true;
        }

        #endregion
    }
}
