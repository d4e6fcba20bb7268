/*
 * Turns authorized NF-e XML documents into DANFE reports. Each XML is read into a DataSet whose
 * schema ReadXml infers, its groups are formatted and copied into the shared DataSetDanfe, and
 * Crystal Reports renders PDFs from that data. ProcessarDanfe drives each note: it estimates the
 * number of item rows and pages, calls AdicionaNota once per page for the header tables, and uses
 * GerarDadosItens to add item rows plus their continuation rows. CorrigirItensNasNotas then
 * assigns those rows to the pages. Fields such as idProduto, ListaIdNotaFiscal, ListaAliquotaCST
 * and the body-message flags carry state between these calls, so the order of the calls matters.
 */
using System;
using System.IO;
using System.Xml;
using MelleVik.Modelo;
using BarcodeLib;
using System.Drawing;
using System.Data;
using System.Reflection;
using System.Drawing.Imaging;
using System.Globalization;
using CrystalDecisions.Shared;
using CrystalDecisions.CrystalReports.Engine;
using System.Text;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Danfe.Utils
{
    /// <summary>
    /// Classe processadora dos relatório para impressão Danfe
    /// Processa e exporta Arquivos
    /// </summary>
    public class ProcessadorRelatorio : IDisposable
    {
        /// <summary>
        /// Running number for Itens, ICMS and IPI rows. It is never reset, so IdProduto values keep
        /// growing across notes and across calls on one instance, and they stay unique as the key
        /// of Itens. GerarImpostoVazio and the zero-tax rows read the current value to tie their
        /// tax rows to the item row just added.
        /// </summary>
        private int idProduto = 0;
        /// <summary>
        /// When true, cancellation comes from the caller's flag rather than from a file in the
        /// monitoring folder, and the logo comes from LogotipoStream. Every processed note is also
        /// rendered at the end into one PDF stream instead of one file per note.
        /// </summary>
        private bool Web { get; set; }
        /// <summary>
        /// CNPJ taken from the XML being printed. It is compared with CnpjImpressao to decide
        /// whether the ICMS ST detail text for notes issued by third parties is generated in
        /// GerarDadosICMS and counted in ObterInfoAdicionais.
        /// </summary>
        private string CnpjEmitenteNFe;
        /// <summary>
        /// CNPJ of the company doing the printing. Equals is called on this value for every item,
        /// so SetarCnpjImpressao must run before any note that has det rows is processed.
        /// </summary>
        private string CnpjImpressao;
        /// <summary>
        /// Path that SalvarArquivoEmDisco writes the layout bytes to. It is set together with
        /// LayoutRPT in SetarConfigDanfe.
        /// </summary>
        private string NomeArquivoLayout;
        private byte[] LayoutRPT;
        /// <summary>
        /// Set from the versao attribute of infNFe by ObterDataSet for each XML. The value "2.00"
        /// switches dates to the dEmi and dSaiEnt fields. Any other value, including empty text,
        /// uses dhEmi and dhSaiEnt and picks the matching embedded schema.
        /// </summary>
        private string VersaoNFe = string.Empty;
        /// <summary>
        /// Counts retries of a failed custom layout load in GerarExportacaoReport. Once it is
        /// nonzero, no further retry happens for the lifetime of the instance.
        /// </summary>
        private int tentativas = 0;
        /// <summary>
        /// Set by VerificaExibicaoMsgCorpoNota while the identification row is built.
        /// GerarDadosInformacaoAdicional reads it within the same AdicionaNota call to decide
        /// whether MsgTempCorpoNota is printed.
        /// </summary>
        private bool ExibirMsgCorpoNota { get; set; }
        /// <summary>
        /// Ids of the NotaFiscal rows, one per page, of the note currently being built.
        /// CriarDataSet copies only these ids into the report data, so each exported PDF holds a
        /// single note.
        /// </summary>
        private List<ushort> ListaIdNotaFiscal { get; set; }
        private string MsgTempCorpoNota { get; set; }
        /// <summary>
        /// Page capacity as configured, saved at the start of ProcessarDanfe. The delivery-address
        /// reduction is made to the shared settings, and this value lets each note and the end of
        /// the call restore it.
        /// </summary>
        private int RegistrosPorPagina = 0;
        /// <summary>
        /// Set by ProcessarDanfeSimplificado and never cleared. It keeps GerarExportacaoReport from
        /// setting the opcaoAgrupar parameter for every later report on this instance.
        /// </summary>
        private bool fl_simplificado = false;

        /// <summary>
        /// DataSet apartir do xml de importação
        /// </summary>
        private readonly DataSetDanfe dsDanfe;
        /// <summary>
        /// Padrão de quantidade para registros por página
        /// </summary>
        private const int RegistroPorPaginaPadrao = 17;
        /// <summary>
        /// Padrão de quantidade para registros com observações ou fatura
        /// </summary>
        private const int RegistroSegPaginaPadrao = 71;
        /// <summary>
        /// Padrão de quantidade para quebra de caracteres
        /// </summary>
        private const int QtdQuebraDescricaoPadrao = 42;
        /// <summary>
        /// Configurações da impressão e de exportação
        /// </summary>
        private Configuracoes Configuracao { get; set; }

        /// <summary>
        /// PDF streams keyed by note id. ExportarPdfUnico stores the combined web PDF under key 1,
        /// and GetDanfeStream and GetListDanfeStream hand the streams out.
        /// </summary>
        private Dictionary<int, Stream> ListaDanfesStream { get; set; }

        /// <summary>
        /// Guarda a Lista de Alíquota e CST contidos na NF-e
        /// </summary>
        private Dictionary<string, decimal> ListaAliquotaCST { get; set; }
        /// <summary>
        /// Titulo que será exibido na Tototalização de Aliq. e CST
        /// </summary>
        private const string TituloTotalizacao = "   TITULO";
        /// <summary>
        /// Host settings loaded by SetarConfigDanfe. A CONSOLE_FILE host type makes
        /// GerarExportacaoReport write the layout bytes to disk before loading a custom layout in
        /// desktop mode.
        /// </summary>
        private MelleVik.Modelo.Entidades.ConfiguracaoHost configHost;

        /// <summary>
        /// Construtor do Gerenciador de Relatórios
        /// </summary>
        /// <param name="configuracao">
        /// Dados de configuração da Impressão do Danfe
        /// Defina e Popule os dados quando for solicitar a impressão do XML
        /// </param>
        public ProcessadorRelatorio(Configuracoes configuracao, bool web = false)
        {
            this.Web = web;
            this.Configuracao = configuracao;

            // Writes the default back into the Configuracoes instance passed in, so the caller
            // sees 17 afterwards as well.
            if (this.Configuracao.RegistroPorPagina == 0) this.Configuracao.RegistroPorPagina = RegistroPorPaginaPadrao;

            // Filled per note by ProcessarDanfe and read by CriarDataSet when the note is
            // exported.
            this.ListaIdNotaFiscal = new List<ushort>();
            this.ListaDanfesStream = new Dictionary<int, Stream>();

            // One DataSetDanfe per instance. Every page of every processed note is added to it,
            // and nothing in this class clears it.
            this.dsDanfe = new DataSetDanfe();
        }

        public void SetarConfigDanfe(string nomeArquivo, byte[] layoutRPT)
        {
            this.NomeArquivoLayout = nomeArquivo;
            // These bytes are what SalvarArquivoEmDisco writes when a custom layout has to be
            // materialized on disk.
            this.LayoutRPT = layoutRPT;
            this.configHost = new ConfiguracaoHost();
            try
            {
                // If ObterConfiguracao throws, the error is swallowed and configHost stays the
                // default instance created just above.
                this.configHost = this.configHost.ObterConfiguracao();
            }
            catch
            {

            }
        }

        public void SetarCnpjImpressao(string _cnpjImpressao, string _cnpjDoXml)
        {
            // When these two values differ, GerarDadosICMS prints the ST details and desoneration
            // motive as extra item rows, and ObterInfoAdicionais reserves page space for them.
            this.CnpjImpressao = _cnpjImpressao;
            this.CnpjEmitenteNFe = _cnpjDoXml;
        }

        /// <summary>
        /// Checa se Existe Nota Fiscal para Impressão
        /// </summary>
        /// <returns>TRUE caso exista NFe para impressão e FALSE caso contrário</returns>
        public bool ExisteNotasImpressao()
        {
            // Counts every NotaFiscal row in dsDanfe, so the pages of all notes processed so far
            // on this instance are included.
            return (this.dsDanfe.NotaFiscal.Count > 0);
        }

        /// <summary>
        /// Retorna o DataSet com os dados processados do XML
        /// </summary>
        /// <returns></returns>
        public DataSetDanfe GetDataSet()
        {
            return this.dsDanfe;
        }

        /// <summary>
        /// Retorna a Stream da nota com o id especificado
        /// </summary>
        /// <param name="idNotaFiscal">ID da Nota que se deseja obter a Stream</param>
        /// <returns>Stream da coleção de DANFes</returns>
        public Stream GetDanfeStream(int idNotaFiscal)
        {
            Stream value = null;

            // Returns null when no stream is stored under the id, for example in desktop mode,
            // where PDFs go to files.
            if (ListaDanfesStream.ContainsKey(idNotaFiscal))
            {
                value = ListaDanfesStream[idNotaFiscal];
            }

            return value;
        }

        /// <summary>
        /// Retorna a Lista de DANFes em Streams
        /// </summary>
        /// <returns>Lista de DANFes em Stream</returns>
        public List<Stream> GetListDanfeStream()
        {
            // Values come in the dictionary's enumeration order. From here the caller holds the
            // streams.
            return ListaDanfesStream.Select(danfe => danfe.Value).ToList();
        }

        /// <summary>
        /// Processa o xml passado e Exporta o Relatório
        /// </summary>
        /// <param name="xmlDanfe">XML Autorizado e não alterado</param>
        /// <remarks>
        /// Favor setar os dados de impressão caso montadas configurações manualmente no construtor da classe 
        /// Setar somente quando precisar reimprimir ou Alterar configuração de impressão
        /// </remarks>
        /// <exception cref="Exception">Gera erro mas não é tratado internamente remeter try catch ao chamar este metodo.</exception>
        public bool ProcessarDanfe(string xmlDanfe, bool _cancelada)
        {
            List<ListaDanfe> lista = new List<ListaDanfe>();
            // The flag is only read in web mode, where it decides the cancellation banner. Desktop
            // mode looks for a cancellation file instead.
            ListaDanfe danfe = new ListaDanfe() { XmlDanfe = xmlDanfe, FlagCancelada = _cancelada };
            lista.Add(danfe);
            return ProcessarDanfe(lista);
        }

        public bool ProcessarDanfe(List<string> xmlsDanfe)
        {
            List<ListaDanfe> lista = new List<ListaDanfe>();
            foreach (var item in xmlsDanfe)
            {
                // Every XML given to this overload is treated as not cancelled.
                ListaDanfe danfe = new ListaDanfe() { XmlDanfe = item, FlagCancelada = false };
                lista.Add(danfe);
            }
            return ProcessarDanfe(lista);
        }

        /// <summary>
        /// Processa o xml passado e Exporta o Relatório
        /// </summary>
        /// <param name="xmlsDanfe">XML Autorizado e não alterado</param>
        /// <remarks>
        /// Favor setar os dados de impressão caso montadas configurações manualmente no construtor da classe 
        /// Setar somente quando precisar reimprimir ou Alterar configuração de impressão
        /// </remarks>
        /// <exception cref="Exception">Gera erro mas não é tratado internamente remeter try catch ao chamar este metodo.</exception>
        public bool ProcessarDanfe(List<ListaDanfe> xmlsDanfe)
        {
            // Page ids start at 1 in each call. Each page of each note takes the next value, so
            // one note can use several consecutive ids.
            ushort idNotaFiscal = 0;
            bool retorno = false;
            // Saves the configured capacity so the delivery-address reduction below can be undone
            // for each note and at the end.
            RegistrosPorPagina = Configuracao.RegistroPorPagina;
            foreach (var item in xmlsDanfe)
            {
                // The first page of the note gets the next id. Extra pages continue the sequence
                // inside the page loop below.
                idNotaFiscal++;
                // Each note is exported on its own, so the list holds only this note's pages.
                ListaIdNotaFiscal.Clear();
                ListaIdNotaFiscal.Add(idNotaFiscal);
                // Each note sums only its own ICMS per rate and CST.
                ListaAliquotaCST = null;

                // Restores the configured capacity, which the previous note may have lowered by 3
                // because it had a delivery address.
                Configuracao.RegistroPorPagina = RegistrosPorPagina;
                                
                // Without a custom layout the built-in reports are used. Zero limits then fall
                // back to 17 rows on the first page, 71 rows on later pages and 42 characters per
                // description line.
                if (string.IsNullOrEmpty(Configuracao.LayoutDanfe))
                {
                    if (Configuracao.RegistroPorPagina == 0) Configuracao.RegistroPorPagina = RegistroPorPaginaPadrao;
                    if (Configuracao.RegistroSegPagina == 0) Configuracao.RegistroSegPagina = RegistroSegPaginaPadrao;
                    if (Configuracao.QtdCharDescricaoProdutos == 0) Configuracao.QtdCharDescricaoProdutos = QtdQuebraDescricaoPadrao;                    
                }

                // The returned DataSet is disposed at the end of this note, after its values have
                // been copied into dsDanfe.
                using (DataSet ds = ObterDataSet(item.XmlDanfe))
                {
                    // An XML without the infNFe table adds no rows. The export call after this
                    // block still runs with the id taken for it.
                    if (ds.Tables["infNfe"] != null)
                    {
                        //Calcula o total de espaços que serão ocupados pelos produtos
                        int qtdEsperado = ObterQtdLinhasNota(ds);

                        //Calcula o número de linhas extras que serão necessárias caso a descrição do produto
                        //ultrapasse o número de caracteres definido na propriedade QtdCharDescricaoProdutos
                        int qtdQuebraDescricao = 0;
                        if (ds.Tables.Contains("det"))
                        {
                            // A zero QtdCharDescricaoProdutos disables wrapping, so no overflow
                            // rows are counted.
                            if (Configuracao.QtdCharDescricaoProdutos > 0) qtdQuebraDescricao = ObterQuebraDescricao(ds.Tables["det"]);

                            int qtdInfoAdicionais = 0;
                            // Counts the extra rows GerarDadosItens will add for infAdProd, order
                            // references, the tributable unit and the ICMS detail text. The
                            // counting rules here must follow the generating rules there;
                            // otherwise qtdPaginas no longer matches the rows that
                            // CorrigirItensNasNotas distributes. With NaoImprimirInfoAdcionaisProduto
                            // only infAdProd is left out; the other rows are still generated.
                            qtdInfoAdicionais = ObterInfoAdicionais(ds.Tables["det"]);

                            int qtdTotalizacao = 0;
                            // Besides counting rows, this fills ListaAliquotaCST, which
                            // GerarDadosTotalizacao reads once the items have been generated.
                            if (Configuracao.ImprimirTotalizacaoAliqCST) qtdTotalizacao = GerarTotalizacaoAliquotaCST(ds.Tables["det"]);

                            // Example: 10 det rows with 2 FCI lines, 3 wrapped description lines,
                            // 4 additional-info rows and a totalization of 3 keys give 12 + 3 + 4
                            // + 3 = 22 expected rows.
                            qtdEsperado += qtdQuebraDescricao;
                            qtdEsperado += qtdInfoAdicionais;
                            qtdEsperado += qtdTotalizacao;
                        }

                        // A delivery address takes the space of 3 item rows on the first page, so
                        // the first-page capacity shrinks, for example from 17 to 14.
                        // CorrigirItensNasNotas later uses the same reduced value.
                        if (ds.Tables["entrega"] != null)
                            Configuracao.RegistroPorPagina -= 3;

                        //Setando a quantidade de Registros por Página - Primeira Página
                        //Se o usuário informar a quantidade de Registros por Página - Outra página
                        //utiliza esta informação
                        int qtdRegistrosPagina = Configuracao.RegistroSegPagina > 0 ? Configuracao.RegistroSegPagina : Configuracao.RegistroPorPagina;

                        //Define que a primeira página será também a última página
                        int qtdPaginas = 1;

                        //Caso a quantidade de produtos esperado ultrapasse a quantidade de registros
                        //informada pelo usuário uma outra página será necessária 
                        if (qtdEsperado > Configuracao.RegistroPorPagina)
                        {
                            //Temos que subtrair os registros da página inicial
                            qtdEsperado -= Configuracao.RegistroPorPagina;

                            //Divide o total de registros esperado pela quantidade de registro por página esperada 
                            decimal vlrTotalPaginas = Convert.ToDecimal(qtdEsperado) / qtdRegistrosPagina;

                            //Adquirindo o número inteiro daquela divisão
                            int qtdAdicionalPaginas = (int)vlrTotalPaginas;

                            //Apurando a diferença
                            decimal diferenca = vlrTotalPaginas - qtdAdicionalPaginas;

                            //Caso a diferença seja maior que zero será necessário uma página adcional
                            qtdPaginas += qtdAdicionalPaginas;
                            // Example: 40 expected rows, 17 on the first page and 71 on later
                            // pages give 40 − 17 = 23 and 23 / 71 ≈ 0.32. The whole part is 0 and
                            // the remainder adds one page, so 1 + 0 + 1 = 2 pages. Without a
                            // later-page value, 52 rows at 17 per page give 35 / 17 ≈ 2.06, so 1 +
                            // 2 + 1 = 4 pages.
                            if (diferenca > 0) qtdPaginas += 1;
                            // This branch runs only when the rows exceed one page, so the count is
                            // already at least 2 here.
                            if (qtdPaginas == 0) qtdPaginas = 1; //numero minimo
                        }

                        // A page of type Ultima carries the real totals, the IM, ISSQN and volume
                        // data. Other pages get ********* in those fields.
                        TipoPagina tipoPagina = TipoPagina.Normal;

                        // With totals on the first page, a separate capacity for later pages, or
                        // the built-in layout, the first page always carries the real totals.
                        if (Configuracao.TotaisPrimeiraPagina || Configuracao.RegistroSegPagina > 0)
                            tipoPagina = TipoPagina.Ultima;
                        else if (string.IsNullOrEmpty(Configuracao.LayoutDanfe))
                            tipoPagina = TipoPagina.Ultima;
                        else
                        {
                            // For a custom layout without those options, the first page carries
                            // the totals only when it is also the only page.
                            if (qtdPaginas == 1)
                                tipoPagina = TipoPagina.Ultima;
                            else
                                tipoPagina = TipoPagina.Normal;
                        }

                        //Adcionando a nota das observações, natureza da operação e campos 
                        //que não possuem detalhamento por página
                        if (!AdicionaNota(ds, idNotaFiscal, 1, tipoPagina, item.FlagCancelada))
                        {
                            // The note is skipped entirely, export included, when
                            // GerarDadosNotaFiscal refuses it. That happens for a missing infNFe
                            // or for a banner case with NaoPermitirImpressaoXmlNaoAutorizado set.
                            // Its id stays used.
                            continue;
                        }

                        //Gerando os itens
                        if (ds.Tables.Contains("det"))
                            GerarDadosItens(ds.Tables["det"], idNotaFiscal);

                        //Gerar dados de totalização
                        if (ListaAliquotaCST != null && ListaAliquotaCST.Count > 0 &&
                            Configuracao.ImprimirTotalizacaoAliqCST)
                            GerarDadosTotalizacao();

                        //Gera as páginas adicionais da nota
                        for (byte pagina = 2; pagina <= qtdPaginas; pagina++)
                        {
                            // Each extra page gets a full set of header rows under a new id. Item
                            // rows are attached to the page later by CorrigirItensNasNotas.
                            idNotaFiscal++;
                            ListaIdNotaFiscal.Add(idNotaFiscal);

                            // With totals on the first page, later pages never carry them.
                            if (Configuracao.TotaisPrimeiraPagina)
                                tipoPagina = TipoPagina.Normal;
                            else
                            {
                                // Otherwise only the last page carries the totals.
                                if (pagina == qtdPaginas)
                                    tipoPagina = TipoPagina.Ultima;
                                else
                                    tipoPagina = TipoPagina.Normal;
                            }

                            // The result is ignored. The first page was already accepted with the
                            // same XML, so the later pages follow the same path.
                            AdicionaNota(ds, idNotaFiscal, pagina, tipoPagina, item.FlagCancelada);
                        }

                        // Must run after all pages exist. It picks up the NotaFiscal rows whose
                        // TotalPaginas is still empty, and those are exactly this note's pages.
                        CorrigirItensNasNotas(qtdPaginas);
                    }
                }


                // Desktop mode exports each note as soon as it is built. The id passed is the one
                // of its last page, which is used to name the file.
                if (!Web)
                    ProcessarNotaParaExportacao(idNotaFiscal);
            }

            // The shared settings get back the configured capacity the last note may have lowered.
            Configuracao.RegistroPorPagina = RegistrosPorPagina;

            // Reflects every NotaFiscal row on this instance, not only those added in this call.
            if (dsDanfe.NotaFiscal.Count == 0)
                retorno = false;
            else
                retorno = true;

            // Web mode renders every page of every note in dsDanfe into a single PDF.
            if (Web)
                ExportarPdfUnico();

            return retorno;
        }

        public bool ProcessarDanfeSimplificado(List<ListaDanfe> xmlsDanfe)
        {
            ushort idNotaFiscal = 0;
            bool retorno = false;
            // The simplified flow adds only header rows: there are no item rows, no page count and
            // no totalization, and each note is a single page carrying the totals.
            fl_simplificado = true;

            foreach (var item in xmlsDanfe)
            {
                idNotaFiscal++;
                ListaIdNotaFiscal.Clear();
                // Only this note's id is exported, as in ProcessarDanfe.
                ListaIdNotaFiscal.Add(idNotaFiscal);

                using (DataSet ds = ObterDataSet(item.XmlDanfe))
                {
                    if (ds.Tables["infNfe"] != null)
                    {
                        //Adcionando a nota das observações, natureza da operação e campos 
                        //que não possuem detalhamento por página
                        if (!AdicionaNota(ds, idNotaFiscal, 1, TipoPagina.Ultima, item.FlagCancelada))
                        {
                            // A refused note is skipped together with its export.
                            continue;
                        }
                    }
                }

                // Same per-note export as in ProcessarDanfe, but always with the single page id.
                if (!Web)
                    ProcessarNotaParaExportacao(idNotaFiscal);
            }

            if (dsDanfe.NotaFiscal.Count == 0)
                retorno = false;
            else
                retorno = true;

            if (Web)
                ExportarPdfUnico();

            return retorno;
        }

        /// <summary>
        /// Verifica se a descrição do produto excederá a quantidade de caracteres definida na propriedade 
        /// "QtdCharDescricaoProdutos" e retorna a quantidade de novas linhas que serão necessárias
        /// </summary>
        /// <param name="tabela">Tabela que possui os itens da nota</param>
        /// <returns>retorna o total de linhas que serão necessárias utilizar caso a descrição do produto exceda o valor da propriedade "QtdCharDescricaoProdutos"</returns>
        private int ObterQuebraDescricao(DataTable tabela)
        {
            // Result is the number of extra rows needed for xProd and FCI texts that exceed the
            // character limit, summed over all det rows.
            int totalLinhasAdcionais = 0;
            string descricaoItem = string.Empty;
            int qtdNovaDesc = 0;
            string infoProduto = string.Empty;

            // A null table counts as no extra rows.
            if (tabela == null) return 0;

            foreach (DataRow row in tabela.Rows)
            {
                // det rows without a prod child are skipped, the same as in GerarDadosItens.
                if (row.GetChildRows("det_prod").Length == 0)
                {
                    continue;
                }

                DataRow rowProduto = row.GetChildRows("det_prod")[0];

                descricaoItem = TratarCampo(rowProduto, "xProd");
                string cProduto = TratarCampo(rowProduto, "cProd");
                // The FCI text is measured with its prefix, exactly as GerarDadosItens prints it.
                string nFci = string.IsNullOrEmpty(TratarCampo(rowProduto, "nFCI")) ? string.Empty : "FCI: " + TratarCampo(rowProduto, "nFCI");

                qtdNovaDesc = 0;
                infoProduto = string.Empty;

                //Caso descrição do produto ultrapasse a quantidade de caracteres desejados,
                //uma nova linha será inserida com o restante da descrição
                if (descricaoItem.Length > Configuracao.QtdCharDescricaoProdutos)
                {
                    // Each pass counts one row while the rest is longer than the limit, then one
                    // row for the last piece, which is ceil((L − Q) / Q) rows. With Q = 42 and a
                    // 100-character xProd, 58 characters remain after the first line and split
                    // into 42 and 16, so 2 rows are counted. GerarDescricaoProduto creates the
                    // same two rows.
                    qtdNovaDesc = descricaoItem.Length - Configuracao.QtdCharDescricaoProdutos;
                    infoProduto = descricaoItem.Substring(Configuracao.QtdCharDescricaoProdutos, qtdNovaDesc);

                    while (!string.IsNullOrEmpty(infoProduto))
                    {
                        if (infoProduto.Length > Configuracao.QtdCharDescricaoProdutos)
                        {
                            // One full-length overflow line. The loop goes on with what follows
                            // it.
                            totalLinhasAdcionais++;
                            descricaoItem = infoProduto;
                            infoProduto = string.Empty;

                            qtdNovaDesc = descricaoItem.Length - Configuracao.QtdCharDescricaoProdutos;
                            infoProduto = descricaoItem.Substring(Configuracao.QtdCharDescricaoProdutos, qtdNovaDesc);
                        }
                        else
                        {
                            // The last, shorter piece ends the loop.
                            totalLinhasAdcionais++;
                            infoProduto = string.Empty;
                        }
                    }
                }

                qtdNovaDesc = 0;
                infoProduto = string.Empty;

                //Refaz a mesma operação agora para a descrição do FCI - Ficha de Conteúdo de Importação
                if (nFci.Length > Configuracao.QtdCharDescricaoProdutos)
                {
                    // nFCI is measured with the "FCI: " prefix GerarDadosItens prints. The first FCI
                    // line is counted in ObterQtdLinhasNota; this loop counts only the overflow.
                    qtdNovaDesc = nFci.Length - Configuracao.QtdCharDescricaoProdutos;
                    infoProduto = nFci.Substring(Configuracao.QtdCharDescricaoProdutos, qtdNovaDesc);

                    while (!string.IsNullOrEmpty(infoProduto))
                    {
                        if (infoProduto.Length > Configuracao.QtdCharDescricaoProdutos)
                        {
                            totalLinhasAdcionais++;
                            descricaoItem = infoProduto;
                            infoProduto = string.Empty;

                            qtdNovaDesc = descricaoItem.Length - Configuracao.QtdCharDescricaoProdutos;
                            infoProduto = descricaoItem.Substring(Configuracao.QtdCharDescricaoProdutos, qtdNovaDesc);
                        }
                        else
                        {
                            totalLinhasAdcionais++;
                            infoProduto = string.Empty;
                        }
                    }
                }
            }

            // Used by ProcessarDanfe only to size the page count.
            return totalLinhasAdcionais;
        }

        /// <summary>
        /// Calcula quantidade de linhas que serão ocupadas com as informações do produtos
        /// </summary>
        /// <param name="dsXml">Dados do xml do arquivo</param>
        /// <returns>Total de linhas ocupadas com os registros dos produtos</returns>
        private int ObterQtdLinhasNota(DataSet dsXml)
        {
            // Base row count: one row per det, plus one for each product with an nFCI, plus one
            // for each item with a nonzero Simples Nacional credit unless NaoImprimirCreditoSN is
            // set. The last two mirror the FCI row and the credit row built in GerarDadosItens.
            int qtd = 0;

            if (dsXml.Tables.Contains("det"))
            {
                // Every det row counts once, whether or not it has a prod child.
                qtd = dsXml.Tables["det"].Rows.Count;

                foreach (DataRow row in dsXml.Tables["det"].Rows)
                {
                    if (row.GetChildRows("det_prod").Length == 0)
                    {
                        continue;
                    }

                    DataRow rowProduto = row.GetChildRows("det_prod")[0];
                    string nroFCI = TratarCampo(rowProduto, "nFCI");

                    // A product with an nFCI gets one FCI line. Its overflow lines are counted in
                    // ObterQuebraDescricao.
                    if (!string.IsNullOrEmpty(nroFCI))
                        qtd++;
                    
                    //Verificardo Produto do Simples Nacional e se possui credito do SImples Nacional                    
                    if (row.GetChildRows("det_imposto").Length == 0)
                    {
                        continue;
                    }

                    System.Data.DataRow rowImposto = row.GetChildRows("det_imposto")[0];

                    if (rowImposto.GetChildRows("imposto_ICMS").Length == 0)
                    {
                        continue;
                    }

                    // ObterICMS takes the first ICMS group found in its fixed order. When none is
                    // found, no credit row is counted.
                    DataRow rowICMS = ObterICMS(rowImposto.GetChildRows("imposto_ICMS")[0]);

                    if (rowICMS == null)
                    {
                        continue;
                    }

                    // No format string is passed, so the value is the raw XML text, or "0,00" when
                    // the column is missing. Only whether it parses to zero matters here.
                    string vlrCred = TratarCampo(rowICMS, "vCredICMSSN", TipoCampo.NumeroValor);

                    decimal vlrCreditoSN = 0;
                    decimal.TryParse(vlrCred, out vlrCreditoSN);

                    // Zero credits and a disabled credit print add nothing, matching the condition
                    // in GerarDadosItens.
                    if (vlrCreditoSN == 0 || Configuracao.NaoImprimirCreditoSN)
                    {
                        continue;
                    }

                    qtd++;
                }
            }

            // Base row count for the note, before wrapping and additional info are added.
            return qtd;
        }

        private int ObterInfoAdicionais(DataTable tabela)
        {
            // Counts the rows GerarDadosItens adds from infAdProd (unless
            // NaoImprimirInfoAdcionaisProduto is set), the order reference, the tributable unit
            // and, for third-party notes, the ICMS detail text.
            int qtd = 0;

            // Segments separated by "### " each start a new printed row.
            string[] sep = new string[] { "### " };

            if (tabela == null) return 0;

            foreach (DataRow row in tabela.Rows)
            {
                if (row.GetChildRows("det_prod").Length == 0)
                {
                    continue;
                }

                DataRow rowProduto = row.GetChildRows("det_prod")[0];
                // The ICMS group of this det row is read further down only for notes issued by
                // third parties.
                DataRow rowImposto = row.GetChildRows("det_imposto")[0];

                // infAdProd is read from the det row itself, not from the prod row, just as in
                // GerarDadosItens.
                string infAdProd = Configuracao.NaoImprimirInfoAdcionaisProduto ? string.Empty : TratarCampo(row, "infAdProd");
                string uCom = TratarCampo(rowProduto, "uCom");
                string uTrib = TratarCampo(rowProduto, "uTrib");
                // A tributable unit that differs from the commercial unit adds the row
                // GerarInformacoesUnidadeTrib creates.
                if (!uTrib.Equals(uCom))
                    qtd++;

                string xPed = TratarCampo(rowProduto, "xPed");
                string nItemPed = TratarCampo(rowProduto, "nItemPed");

                if (!string.IsNullOrEmpty(infAdProd))
                {
                    // Text containing the #RESTICMS# marker is cleared before counting.
                    if (infAdProd.Contains("#RESTICMS#"))
                        infAdProd = string.Empty;
                }

                // Same wording as in GerarDadosItens, so the reference has the same length and
                // wraps into the same number of rows.
                if (Configuracao.ImprimirPedidoESequencia && !string.IsNullOrEmpty(xPed))
                {
                    if (string.IsNullOrEmpty(infAdProd))
                        infAdProd = "Ref. ao Pedido Nr: " + xPed + " - Item: " + nItemPed + "";
                    else
                        infAdProd = infAdProd + "Ref. Pedido Nr: " + xPed + " - Item: " + nItemPed + "";
                }

                if (!string.IsNullOrEmpty(infAdProd))
                {
                    // Empty segments are dropped, so "A### ### B" counts the two segments A and B.
                    string[] restoDescricao = infAdProd.Split(sep, StringSplitOptions.RemoveEmptyEntries);

                    if (restoDescricao.Length != 0)
                    {
                        for (int i = 0; i < restoDescricao.Length; i++)
                        {
                            string restoDescricao2 = restoDescricao[i].ToString();

                            // One row for each segment, before any wrapping.
                            qtd++;

                            // A segment longer than the limit adds its overflow rows. With Q = 42,
                            // a 100-character segment counts 1 + 2 = 3 rows, the same three pieces
                            // of 42, 42 and 16 characters that GerarDescricaoProduto creates.
                            if (restoDescricao2.Length > Configuracao.QtdCharDescricaoProdutos
                                && Configuracao.QtdCharDescricaoProdutos > 0)
                            {
                                infAdProd = restoDescricao2;
                                int qtdNovaDescricao_infAdPro = infAdProd.Length - Configuracao.QtdCharDescricaoProdutos;
                                string novaDescricao_infAdPro = infAdProd.Substring(Configuracao.QtdCharDescricaoProdutos, qtdNovaDescricao_infAdPro);
                                while (!string.IsNullOrEmpty(novaDescricao_infAdPro))
                                {
                                    if (novaDescricao_infAdPro.Length > Configuracao.QtdCharDescricaoProdutos)
                                    {
                                        qtd++;
                                        infAdProd = novaDescricao_infAdPro;
                                        novaDescricao_infAdPro = string.Empty;
                                        qtdNovaDescricao_infAdPro = infAdProd.Length - Configuracao.QtdCharDescricaoProdutos;
                                        novaDescricao_infAdPro = infAdProd.Substring(Configuracao.QtdCharDescricaoProdutos, qtdNovaDescricao_infAdPro);
                                    }
                                    else
                                    {
                                        qtd++;
                                        novaDescricao_infAdPro = string.Empty;
                                    }
                                }
                            }
                        }
                    }
                }

                //Caso seja diferente significa que foi emitido por Terceiros
                //Verificar quais parâmetros de ICMS ST serão impressos quando for emitida por terceiros
                if (!CnpjImpressao.Equals(CnpjEmitenteNFe))
                {
                    // Builds the same ICMS detail text GerarDadosICMS returns, with the same
                    // labels and N2-formatted values in a different order, so the length and the
                    // row count come out the same.
                    if (rowImposto.GetChildRows("imposto_ICMS").Length != 0)
                    {
                        string fieldMotDeson = string.Empty;
                        System.Data.DataRow rowICMS = ObterICMS(rowImposto.GetChildRows("imposto_ICMS")[0]);

                        if (rowICMS == null)
                        {
                            // Without a recognized ICMS group the rest of this det row is skipped.
                            // The rows above are already counted.
                            continue;
                        }

                        // Only these three groups carry a desoneration motive in the text.
                        if (rowICMS.Table.TableName == "ICMS40" || rowICMS.Table.TableName == "ICMS41" || rowICMS.Table.TableName == "ICMS51")
                        {
                            // Raw text, or "0,00" when the column is missing.
                            // ChecarMotivoDesoneracao maps unknown codes to empty text.
                            string desonMotCalculo = TratarCampo(rowICMS, "motDesICMS", TipoCampo.NumeroValor);

                            if (!string.IsNullOrEmpty(desonMotCalculo))
                                fieldMotDeson = ChecarMotivoDesoneracao(desonMotCalculo);
                        }

                        decimal vlrIVAST;
                        decimal.TryParse(TratarCampo(rowICMS, "pMVAST", TipoCampo.NumeroValor, "N2"), out vlrIVAST);

                        decimal vlrIVADif;
                        decimal.TryParse(TratarCampo(rowICMS, "pRedBCST", TipoCampo.NumeroValor, "N2"), out vlrIVADif);

                        decimal vlrICMSST;
                        decimal.TryParse(TratarCampo(rowICMS, "vICMSST", TipoCampo.NumeroValor, "N2"), out vlrICMSST);

                        decimal vlrRedBC;
                        decimal.TryParse(TratarCampo(rowICMS, "pRedBC", TipoCampo.NumeroValor, "N2"), out vlrRedBC);

                        decimal vlrBaseST;
                        decimal.TryParse(TratarCampo(rowICMS, "vBCST", TipoCampo.NumeroValor, "N2"), out vlrBaseST);

                        decimal vlrAliqST;
                        decimal.TryParse(TratarCampo(rowICMS, "pICMSST", TipoCampo.NumeroValor, "N2"), out vlrAliqST);

                        // Each value is parsed only to test for > 0. A value that fails to parse
                        // counts as zero and its label is left out.
                        if (vlrIVAST > 0)
                        {
                            if (!string.IsNullOrEmpty(fieldMotDeson))
                                fieldMotDeson += " - IVA: " + TratarCampo(rowICMS, "pMVAST", TipoCampo.NumeroValor, "N2");
                            else
                                fieldMotDeson = "IVA: " + TratarCampo(rowICMS, "pMVAST", TipoCampo.NumeroValor, "N2");
                        }

                        if (vlrIVADif > 0)
                        {
                            if (!string.IsNullOrEmpty(fieldMotDeson))
                                fieldMotDeson += " - % Redução Base ST: " + TratarCampo(rowICMS, "pRedBCST", TipoCampo.NumeroValor, "N2");
                            else
                                fieldMotDeson = "% Redução Base ST: " + TratarCampo(rowICMS, "pRedBCST", TipoCampo.NumeroValor, "N2");
                        }

                        if (vlrRedBC > 0)
                        {
                            if (!string.IsNullOrEmpty(fieldMotDeson))
                                fieldMotDeson += " - % Redução Base ICMS: " + TratarCampo(rowICMS, "pRedBC", TipoCampo.NumeroValor, "N2");
                            else
                                fieldMotDeson = "% Redução Base ICMS: " + TratarCampo(rowICMS, "pRedBC", TipoCampo.NumeroValor, "N2");
                        }

                        if (vlrICMSST > 0)
                        {
                            if (!string.IsNullOrEmpty(fieldMotDeson))
                                fieldMotDeson += " - Valor ICMS ST: " + TratarCampo(rowICMS, "vICMSST", TipoCampo.NumeroValor, "N2");
                            else
                                fieldMotDeson = "Valor ICMS ST: " + TratarCampo(rowICMS, "vICMSST", TipoCampo.NumeroValor, "N2");
                        }

                        if (vlrAliqST > 0)
                        {
                            if (!string.IsNullOrEmpty(fieldMotDeson))
                                fieldMotDeson += " - Aliq. ST: " + TratarCampo(rowICMS, "pICMSST", TipoCampo.NumeroValor, "N2");
                            else
                                fieldMotDeson = "Aliq. ST: " + TratarCampo(rowICMS, "pICMSST", TipoCampo.NumeroValor, "N2");
                        }

                        if (vlrBaseST > 0)
                        {
                            if (!string.IsNullOrEmpty(fieldMotDeson))
                                fieldMotDeson += " - Base ST: " + TratarCampo(rowICMS, "vBCST", TipoCampo.NumeroValor, "N2");
                            else
                                fieldMotDeson = "Base ST: " + TratarCampo(rowICMS, "vBCST", TipoCampo.NumeroValor, "N2");
                        }

                        // Counts one row for the first line and ceil((length − Q) / Q) rows for
                        // the rest. A 100-character text with Q = 42 leaves 58, the loop takes 42
                        // off once and leaves 16, and the final check adds 1, so 3 rows in all.
                        if (!string.IsNullOrEmpty(fieldMotDeson))
                        {
                            qtd++;

                            if (Configuracao.QtdCharDescricaoProdutos > 0 && fieldMotDeson.Length > Configuracao.QtdCharDescricaoProdutos)
                            {
                                int qtdNovaDescInf = fieldMotDeson.Length - Configuracao.QtdCharDescricaoProdutos;
                                string descInf1 = fieldMotDeson.Substring(0, Configuracao.QtdCharDescricaoProdutos);

                                // Each pass stands for one more full-length line.
                                while (qtdNovaDescInf > Configuracao.QtdCharDescricaoProdutos)
                                {
                                    qtdNovaDescInf = qtdNovaDescInf - Configuracao.QtdCharDescricaoProdutos;
                                    descInf1 = descInf1.Substring(0, Configuracao.QtdCharDescricaoProdutos);
                                    qtd++;
                                }

                                if (qtdNovaDescInf > 0)
                                    qtd++;
                            }
                        }

                    }
                }
            }

            // Added by ProcessarDanfe to the expected row count.
            return qtd;
        }

        /// <summary>
        /// Exporta o Relatório de acordo com o Código da Nota Fiscal informado. Chamar em Background Thread
        /// </summary>
        /// <param name="idNotaFiscal"></param>
        private void ProcessarNotaParaExportacao(ushort idNotaFiscal)
        {
            try
            {
                // Nothing is exported unless HabilitarExportacao or Web is set.
                if (Configuracao.HabilitarExportacao || Web)
                {
                    ExportarPdf(idNotaFiscal);
                }
            }
            catch (Exception ex)
            {
                // Any export error is rethrown as an ApplicationException whose message carries
                // the original message and the inner exception text. The original exception is not
                // attached as InnerException.
                throw new ApplicationException(string.Format("Ocorreram problemas ao realizar a exportação para pdf.{0}{1}{2}{3}", Environment.NewLine, ex.Message, Environment.NewLine, ex.InnerException));
            }
        }

        /// <summary>
        /// Gera o Documento PDF
        /// </summary>
        /// <param name="idNotaFiscal">Id da Nota Fiscal que será exportada</param>
        private void ExportarPdf(ushort idNotaFiscal)
        {
            // PDF is the only export format used in this class.
            ExportOptions exportOpts = new ExportOptions() { ExportFormatType = ExportFormatType.PortableDocFormat };

            // Desktop exports go to a file named by GerarNomeArquivoPdf under CaminhoExportacao,
            // or under the application folder when that setting is empty.
            if (!Web)
            {
                //Gera o nome do arquivo
                string nomeArquivo = GerarNomeArquivoPdf(idNotaFiscal);

                //Seta as opções de exportação
                DiskFileDestinationOptions diskOpts = ExportOptions.CreateDiskFileDestinationOptions();
                exportOpts.ExportDestinationType = ExportDestinationType.DiskFile;
                diskOpts.DiskFileName = nomeArquivo;
                exportOpts.ExportDestinationOptions = diskOpts;
            }

            //Pega a cópia da tabela de observaçãoo
            using (DataSetDanfe dsNota = CriarDataSet())
            {
                //Gera o relatório passando o dataset
                using (ReportDocument crtRpt = GerarExportacaoReport(dsNota))
                {
                    //Exporta o arquivo
                    if (Web)
                    {
                        // A stream already stored for this id is replaced.
                        Stream stream = crtRpt.ExportToStream(ExportFormatType.PortableDocFormat);

                        if (ListaDanfesStream.ContainsKey(idNotaFiscal)) ListaDanfesStream[idNotaFiscal] = stream;
                        else ListaDanfesStream.Add(idNotaFiscal, stream);
                    }
                    else
                    {
                        // Writes the PDF to the disk file configured above.
                        crtRpt.Export(exportOpts);
                    }

                    //Fecha o relatório
                    crtRpt.Close();
                    crtRpt.Dispose();
                }
            }
        }

        private void ExportarPdfUnico()
        {
            // Uses dsDanfe directly instead of CriarDataSet, so every note processed on this
            // instance goes into one document.
            using (ReportDocument crtRpt = GerarExportacaoReport(dsDanfe))
            {
                Stream stream = crtRpt.ExportToStream(ExportFormatType.PortableDocFormat);

                // Stored under key 1, which is what GetDanfeStream(1) returns.
                ListaDanfesStream.Add(1, stream);
                crtRpt.Close();
                crtRpt.Dispose();
            }
        }

        /// <summary>
        /// Monta o DataSet apartir dos dados importados e armazenados na instância de DataSetDanfe
        /// </summary>
        private DataSetDanfe CriarDataSet()
        {
            // The report gets a new DataSetDanfe filled for every id currently in
            // ListaIdNotaFiscal, that is, the pages of the note being exported.
            DataSetDanfe dsNota = dsDanfe.Copy() as DataSetDanfe;
            DataSetDanfe dsDanfeNovo = new DataSetDanfe();
            DsNotaFiscalUtil dsNFUtil = new DsNotaFiscalUtil();

            // The report tables are filled id by id in ListaIdNotaFiscal order, which is page
            // order.
            foreach (ushort idnota in ListaIdNotaFiscal)
            {
                dsNFUtil.GerarTabelaNotaFiscal(dsDanfeNovo, dsNota, idnota);
                dsNFUtil.GerarTabelaIdentificacaoNf(dsDanfeNovo, dsNota, idnota);
                dsNFUtil.GerarTabelaEmitente(dsDanfeNovo, dsNota, idnota);
                dsNFUtil.GerarTabelaDestinatario(dsDanfeNovo, dsNota, idnota);
                dsNFUtil.GerarTabelaLocalEntrega(dsDanfeNovo, dsNota, idnota);
                dsNFUtil.GerarTabelaLocalRetirada(dsDanfeNovo, dsNota, idnota);
                dsNFUtil.GerarTabelaTotalIcms(dsDanfeNovo, dsNota, idnota);
                dsNFUtil.GerarTabelaTotalIssqn(dsDanfeNovo, dsNota, idnota);
                dsNFUtil.GerarTabelaTotalRetencoes(dsDanfeNovo, dsNota, idnota);
                dsNFUtil.GerarTabelaTransportadora(dsDanfeNovo, dsNota, idnota);
                dsNFUtil.GerarTabelaFatura(dsDanfeNovo, dsNota, idnota);
                dsNFUtil.GerarTabelaDuplicatas(dsDanfeNovo, dsNota, idnota);
                dsNFUtil.GerarTabelaObservacoes(dsDanfeNovo, dsNota, idnota);
                dsNFUtil.GerarTabelaInformacaoAdicional(dsDanfeNovo, dsNota, idnota);
                dsNFUtil.GerarTabelaExportacao(dsDanfeNovo, dsNota, idnota);
                dsNFUtil.GerarTabelaItens(dsDanfeNovo, dsNota, idnota);
                dsNFUtil.GerarTabelaVolumes(dsDanfeNovo, dsNota, idnota);
                dsNFUtil.GerarTabelaIcms(dsDanfeNovo, dsNota, idnota);
                dsNFUtil.GerarTabelaIpi(dsDanfeNovo, dsNota, idnota);
            }

            return dsDanfeNovo;
        }

        /// <summary>
        /// Este método corrige a informação dos itens nas notas
        /// </summary>
        /// <param name="totalPaginas">Número total de páginas da NFe</param>
        /// <remarks>
        /// Durante a geração do DataSet os itens são preenchidos nas notas como string.Empty
        /// isto foi feito pois não é possível zerar um campo da tabela de itens após adcionado. Assim fez-se
        /// necessário esperar que todos os produtos fossem adcionados ao final para que pudéssemos gerar a quebra de página.
        /// </remarks>
        private void CorrigirItensNasNotas(int totalPaginas)
        {
            // Running position of a row within the note, written to Ordem.
            int qtd = 0;

            using (DataView viewItens = new DataView(dsDanfe.Itens))
            {
                // Rows generated for the current note still have an empty IdNotaFiscal. Rows of
                // earlier notes already have one and are filtered out.
                viewItens.RowFilter = string.Format("IdNotaFiscal = '{0}'", string.Empty);
                // Continuation rows share their parent's CampoOrdenacao and carry the parent's id
                // in IdProdutoReferencia. This sort therefore keeps them right after the parent in
                // creation order, whatever the ordering option.
                viewItens.Sort = "CampoOrdenacao, IdProdutoReferencia, IdProduto";

                using (DataView viewNotas = new DataView(dsDanfe.NotaFiscal))
                {
                    // The pages of the current note are the only NotaFiscal rows whose
                    // TotalPaginas is still empty, as GerarDadosNotaFiscal leaves it.
                    viewNotas.RowFilter = string.Format("TotalPaginas = '{0}'", string.Empty);

                    // A snapshot of the page rows, so filling TotalPaginas below cannot change the
                    // loop.
                    using (DataTable notasEditar = viewNotas.ToTable())
                    {
                        foreach (DataRow row in notasEditar.Rows)
                        {
                            //Obtem o registro da NotaFiscal pelo id passado
                            DataSetDanfe.NotaFiscalRow nota = dsDanfe.NotaFiscal.FindByIdNotaFiscal(row["IdNotaFiscal"].ToString());

                            //Seta o total de páginas com o número total da NFe
                            nota.BeginEdit();
                            // Every page of the note gets the same page total.
                            nota.TotalPaginas = totalPaginas.ToString();
                            nota.EndEdit();
                            nota.AcceptChanges();

                            //Obtém os itens da nota que serão impressos na página atual
                            DataTable itensVinculados = viewItens.ToTable(); 
                            // The snapshot taken just above excludes rows given to earlier pages,
                            // because their IdNotaFiscal no longer matches the filter. Each page
                            // therefore starts at the next unassigned row.
                            int rows = 0;
                            List<string> lista = new List<string>();

                            foreach (DataRow item in itensVinculados.Rows)
                            {
                                // Page 1 takes RegistroPorPagina rows. With RegistroSegPagina set,
                                // later pages take that many, otherwise RegistroPorPagina again.
                                // With 17 and 71 and 40 rows, page 1 gets Ordem 1 to 17 and page 2
                                // gets 18 to 40.
                                if (Configuracao.RegistroSegPagina > 0)
                                {
                                    if (nota.Pagina.Equals("1"))
                                    {
                                        if (rows >= Configuracao.RegistroPorPagina) break;
                                    }
                                    else
                                    {
                                        if (rows >= Configuracao.RegistroSegPagina) break;
                                    }
                                }
                                else
                                {
                                    if (rows >= Configuracao.RegistroPorPagina) break;
                                }

                                // The snapshot rows are copies, so the real row is looked up in
                                // Itens by its IdProduto key.
                                DataSetDanfe.ItensRow itensNota = (DataSetDanfe.ItensRow)dsDanfe.Itens.Rows.Find(item["IdProduto"].ToString());
                                // qtd runs across all pages, so Ordem numbers the note's rows
                                // continuously.
                                qtd++;
                                itensNota.BeginEdit();
                                itensNota.IdNotaFiscal = nota.IdNotaFiscal;
                                itensNota.Ordem = qtd;
                                // AcceptChanges ends the edit and commits the new IdNotaFiscal,
                                // which takes the row out of viewItens for the next page.
                                itensNota.AcceptChanges();
                                rows++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adciciona a nota fiscal na coleção
        /// </summary>
        /// <param name="dsXml">Dados do Xml</param>
        /// <param name="idNotaFiscal">ID da nota que está sendo processada</param>
        /// <param name="numeroPagina">Número da página que está sendo processada</param>
        /// <param name="tipoPagina">Indica se o parâmetro passado é da primeira, última ou normal</param>
        /// <returns></returns>
        private bool AdicionaNota(DataSet dsXml, ushort idNotaFiscal, ushort numeroPagina, TipoPagina tipoPagina, bool cancelada)
        {                        
            // The NotaFiscal row has to be accepted first. When it is refused, nothing else is
            // added for this page.
            if (!GerarDadosNotaFiscal(dsXml.Tables["infNFe"], idNotaFiscal, numeroPagina, dsXml.Tables["retEvento"], cancelada))
            {
                return false;
            }

            // Besides returning nNF for the duplicates, this sets the body-message state that
            // GerarDadosInformacaoAdicional reads further down, so the order of these calls
            // matters.
            string numeroNF = GerarDadosIdentificacaoNF(dsXml.Tables["ide"], idNotaFiscal, dsXml.Tables["retEvento"]);
            // The Emitente row has to exist before GerarDadosItens runs, because that method looks
            // it up by the same id.
            GerarDadosEmitente(dsXml.Tables["emit"], idNotaFiscal, tipoPagina);
            GerarDadosDestinatario(dsXml.Tables["dest"], idNotaFiscal);
            GerarDadosLocalRetirada(dsXml.Tables["retirada"], idNotaFiscal);
            // Each group passes null when its XML element is absent. The methods then add no row,
            // except for the additional information.
            GerarDadosLocalEntrega(dsXml.Tables["entrega"], idNotaFiscal);

            // retTrib feeds the IRRF fields of the ICMS totals as well as the retention totals
            // below.
            GerarDadosTotalICMS(dsXml.Tables["ICMSTot"], dsXml.Tables["retTrib"], idNotaFiscal, tipoPagina);
            GerarDadosTotalISSQN(dsXml.Tables["ISSQNtot"], idNotaFiscal, tipoPagina);
            GerarDadosTotalRetencoes(dsXml.Tables["retTrib"], idNotaFiscal);
            // Also adds the Volumes and Lacres rows from the transp group.
            GerarDadosTransportadora(dsXml.Tables["transp"], idNotaFiscal, tipoPagina);
            GerarDadosFatura(dsXml.Tables["fat"], idNotaFiscal);
            GerarDadosDuplicatas(dsXml.Tables["dup"], idNotaFiscal, numeroNF);
            // ICMSTot is passed in too, but the additional-information row is built from infAdic
            // and the body message.
            GerarDadosInformacaoAdicional(dsXml.Tables["infAdic"], dsXml.Tables["ICMSTot"], idNotaFiscal);
            GerarDadosObservacoes(dsXml.Tables["obsCont"], idNotaFiscal);

            GerarDadosExportacao(dsXml.Tables["exporta"], idNotaFiscal);

            return true;
        }

        /// <summary>
        /// Transforma a string de acordo com o tipo informando e aplica uma formatação adicional caso a mesma for informada
        /// </summary>
        /// <param name="valor">Valor do campo que está sendo recuperado do xml</param>
        /// <param name="tipo">Tipo que indica como o campo será formatado Data, NumeroInteiro ou NumeroValor</param>
        /// <param name="formatacao">Formatação adcional que será aplicaca no campo D2 ou N5</param>
        /// <returns>Campo formatado</returns>
        private static string TratarValor(string valor, TipoCampo tipo, string formatacao, string mascara)
        {
            // Returns the raw text unchanged when neither a format string nor a mask is given,
            // apart from the entity replacement.
            string ret = valor;

            // Without a format string no conversion is done, and the text only goes through the
            // mask or the entity replacement below.
            if (!string.IsNullOrEmpty(formatacao))
            {
                switch (tipo)
                {
                    case TipoCampo.Data:
                        ret = string.IsNullOrEmpty(ret) ? string.Empty : ret;
                        // For dates the format string only enables conversion. The output is
                        // always day/month/year with hours, minutes and seconds, and the offset in
                        // the text is dropped after parsing.
                        ret = DateTimeOffset.Parse(ret).DateTime.ToString("dd/MM/yyyy HH:mm:ss");
                        break;
                    // Empty integers become 0, so "D9" turns empty text into nine zeros and "123"
                    // into "000000123".
                    case TipoCampo.NumeroInteiro: ret = string.IsNullOrEmpty(ret) ? "0" : ret;
                        ret = Convert.ToInt64(ret).ToString(formatacao);
                        break;
                    case TipoCampo.NumeroValor:
                        ret = string.IsNullOrEmpty(ret) ? "0" : ret;
                        // XML decimals use a dot, so they are parsed with en-US and then formatted
                        // in the current culture. Under pt-BR, "1234.5" with "N2" becomes
                        // "1.234,50".
                        ret = Convert.ToDecimal(ret, new CultureInfo("en-US")).ToString(formatacao);
                        break;
                    case TipoCampo.Hora:
                        ret = string.IsNullOrEmpty(ret) ? "0" : ret;
                        ret = Convert.ToDateTime(ret).ToString(formatacao);
                        break;
                }
            }

            // A mask takes the place of the entity replacement, since masked values are digit
            // fields.
            if (!string.IsNullOrEmpty(mascara))
                ret = Formatar(ret, mascara);
            else
            {
                ret = ConverterCaractersEspeciais(ret);
            }

            return ret;
        }

        private static string TratarCampo(DataRow row, string nomeCampo, TipoCampo tipo, string formatacao, string mascara)
        {
            // A column missing from the XML group gives a fixed default with no formatting or
            // mask: "0" for integers, "0,00" for values and empty text otherwise. Callers test for
            // "0" to detect a missing CNPJ or CPF.
            if (!row.Table.Columns.Contains(nomeCampo))
            {
                if (tipo == TipoCampo.NumeroInteiro)
                    return "0";
                else if (tipo == TipoCampo.NumeroValor)
                    return "0,00";
                else
                    return string.Empty;
            }

            // DBNull becomes empty text, which TratarValor then treats as 0 for numeric types.
            string ret = row[nomeCampo].ToString();

            ret = TratarValor(ret, tipo, formatacao, mascara);

            return ret;
        }

        /// <summary>
        /// Converte os campos escapados em código ansi para o padrão da linguagem da .Net que geram os pdfs
        /// </summary>
        /// <param name="valor">Valor do campo que está sendo recuperado do xml</param>
        /// <returns>campo escapado convetido para o sistemas da net</returns>
        private static string ConverterCaractersEspeciais(string valor)
        {
            // The replacements run in sequence, so "&amp;lt;" ends up as "<".
            string ret = string.Empty;

            ret = valor.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">")
                               .Replace("&apos;", "'").Replace("&quot;", "\"").Replace("&#39;", "'");

            return ret;
        }

        /// <summary>
        /// Formata os campos de acordo com a máscara informada
        /// </summary>
        /// <param name="valor">Valor do campo que está sendo recuperado do xml</param>
        /// <param name="mascara">Máscara que será aplicada para formatar o campo</param>
        /// <returns>Campo formatado de acordo com a máscara</returns>
        private static string Formatar(string valor, string mascara)
        {
            // Only the digits of the value are kept. Dots, commas and other symbols are replaced
            // by the mask's own characters.
            var sbNum = new StringBuilder();

            foreach (char item in valor)
            {
                if (char.IsNumber(item))
                    sbNum.Append(item);
            }

            int i = mascara.Length, j = sbNum.Length;
            // Walks the mask from the right and consumes one '#' per digit to find where the
            // output starts. Mask text to the left of that point is dropped.
            while (j > 0 && i > 0)
            {
                if (mascara[--i] == '#') j--;
            }

            var result = new StringBuilder();

            // Example: "12345" with "####-####" gives "1-2345". Extra digits are cut from the
            // left, so "123456" with "##-##" gives "34-56". A weight "12,000" with "###.###,###"
            // stays "12,000".
            for (; i < mascara.Length; i++)
            {
                result.Append((mascara[i] == '#') ? sbNum[j++] : mascara[i]);
            }

            return result.ToString();
        }

        private static string TratarCampo(DataRow row, string nomeCampo, TipoCampo tipo, string formatacao)
        {
            // A null mask means TratarValor applies the entity replacement instead.
            return TratarCampo(row, nomeCampo, tipo, formatacao, null);
        }

        /// <summary>
        /// Trata a string de acordo com o tipo informando
        /// </summary>
        /// <param name="row">DataRow do campo a ser tratado</param>
        /// <param name="nomeCampo">Nome do campo a ser tratado</param>
        /// <param name="tipo">Tipo do campo que está sendo passado</param>
        /// <returns>Campo com o Tipo rpprio corrigido</returns>
        private static string TratarCampo(DataRow row, string nomeCampo, TipoCampo tipo)
        {
            // No format string is passed, so numbers and dates keep their XML text.
            string ret = TratarCampo(row, nomeCampo, tipo, null);

            if (tipo == TipoCampo.Data)
            {
                // A 25-character ISO date-time whose offset is +00:00 or -00:00 is cut to its
                // first 19 characters, the date and time without offset. Other offsets are kept.
                if (ret.Length > 19 && ret.Length == 25 && ret.Substring(20, 5).Equals("00:00"))
                {
                    ret = ret.Substring(0, 19);
                }
            }

            return ret;
        }

        private static string TratarCampo(DataRow row, string nomeCampo)
        {
            // Texto with no format string only goes through the entity replacement.
            return TratarCampo(row, nomeCampo, TipoCampo.Texto);
        }

        private static string TratarDataSemHora(DataRow row, string nomeCampo)
        {
            // A missing column gives empty text.
            if (!row.Table.Columns.Contains(nomeCampo))
                return string.Empty;

            string ret = row[nomeCampo].ToString();

            ret = string.IsNullOrEmpty(ret) ? string.Empty : ret;
            // Parses with DateTimeOffset and keeps only day/month/year, so the time and the offset
            // of the XML value are dropped.
            ret = DateTimeOffset.Parse(ret).DateTime.ToString("dd/MM/yyyy");

            return ret;
        }

        /// <summary>
        /// Gera a Tabela da Nota Fiscal no DataSet que será importado pelos relatórios
        /// </summary>
        /// <param name="table">Tabela que estão os dados da Nota Fiscal</param>
        /// <param name="idNotaFiscal">ID que a nota receberá</param>
        /// <param name="numeroPagina">Número da página daquela Nota</param>
        /// <param name="evento">Dados do Evento</param>        
        private bool GerarDadosNotaFiscal(DataTable table, int idNotaFiscal, ushort numeroPagina, DataTable evento, bool cancelada)
        {
            // Without infNFe the page is refused, and AdicionaNota stops.
            if (table == null) return false;

            DataSetDanfe.NotaFiscalRow nf = dsDanfe.NotaFiscal.NewNotaFiscalRow();
            bool notaFiscalCancelada = false;

            // TotalPaginas stays empty until CorrigirItensNasNotas fills it. That empty value is
            // how it finds the current note's pages.
            nf.IdNotaFiscal = idNotaFiscal.ToString();
            nf.TotalPaginas = string.Empty;
            nf.Pagina = numeroPagina.ToString();
            nf.ChaveAcesso = TratarCampo(table.Rows[0], "Id");

            if (!string.IsNullOrEmpty(nf.ChaveAcesso))
            {
                // The Id attribute holds a three-character prefix before the 44-digit key. The
                // prefix is dropped.
                nf.ChaveAcesso = nf.ChaveAcesso.Substring(3, nf.ChaveAcesso.Length - 3);
                // The barcode is built from the bare digits. The spaced display form is applied
                // only at the end of this method.
                nf.CodigoBarraChaveAcesso = GerarCodigoBarra(nf.ChaveAcesso);
            }

            nf.VersaoLayout = TratarCampo(table.Rows[0], "versao");

            // The contingency key and its barcode are computed for every note, whatever its
            // emission type.
            nf.ChaveAcessoContingencia = ObterChaveAcessoContingencia(table.DataSet);
            nf.CodigoBarraChaveAcessoContingencia = GerarCodigoBarra(nf.ChaveAcessoContingencia);

            bool nfeCancelada = false;

            if (evento != null)
            {
                // With a retEvento present, the event's infEvento supplies protocol and
                // registration time, and no banner message is shown.
                DataTable infEvento = evento.DataSet.Tables["infEvento"];

                // cStat is formatted with D3, so it compares as three-digit text. Only 135 and 136
                // copy nProt.
                string cStat = TratarCampo(infEvento.Rows[0], "cStat", TipoCampo.NumeroInteiro, "D3");

                nf.Mensagem = string.Empty;
                nf.ExibirMensagem = false;

                if (cStat == "136" || cStat == "135")
                    nf.NumeroProtocolo = TratarCampo(infEvento.Rows[0], "nProt");
                else
                    nf.NumeroProtocolo = string.Empty;

                nf.DataRecebimento = TratarCampo(infEvento.Rows[0], "dhRegEvento", TipoCampo.Data, "dd/MM/yyyy HH:mm:ss");
                nfeCancelada = true;
            }
            else
            {
                // Without an event, infProt decides the banner. A missing protocol shows a
                // warning, and a status other than 100 shows xMotivo.
                DataTable infProt = table.DataSet.Tables["infProt"];
                DataTable ide = table.DataSet.Tables["ide"];
                if (infProt != null)
                    nf.Mensagem = TratarCampo(infProt.Rows[0], "xMotivo");
                else
                    nf.Mensagem = "XML Sem Protocolo de autorização!";

                if (infProt != null)
                {
                    nf.DataRecebimento = TratarCampo(infProt.Rows[0], "dhRecbto", TipoCampo.Data, "dd/MM/yyyy HH:mm:ss");
                    nf.NumeroProtocolo = TratarCampo(infProt.Rows[0], "nProt");
                    nf.Mensagem = TratarCampo(infProt.Rows[0], "xMotivo");

                    string cStat = TratarCampo(infProt.Rows[0], "cStat");
                    if (cStat != "100")
                        nf.ExibirMensagem = true;
                    else
                    {
                        if (!Web)
                        {
                            // Desktop mode looks for "<key>-can.xml" in the Cancelado subfolder of
                            // PastaMonitoramento. ChaveAcesso has no spaces yet here, so the file
                            // name is the bare key.
                            string arquivoCanc = Path.Combine(Configuracao.PastaMonitoramento, "Cancelado", nf.ChaveAcesso.Trim() + "-can.xml");

                            if (File.Exists(arquivoCanc))
                            {
                                nf.ExibirMensagem = true;
                                nf.Mensagem = "NOTA FISCAL CANCELADA";
                                notaFiscalCancelada = true;
                            }
                            else
                            {
                                nf.ExibirMensagem = false;
                                notaFiscalCancelada = false;
                            }
                        }
                        else
                        {
                            // Web mode takes cancellation from the caller's flag.
                            if (cancelada)
                            {
                                nf.ExibirMensagem = true;
                                nf.Mensagem = "NOTA FISCAL CANCELADA";
                                notaFiscalCancelada = cancelada;
                            }
                            else
                            {
                                nf.ExibirMensagem = false;
                                notaFiscalCancelada = false;
                            }
                        }
                    }
                }
                else
                {
                    nf.ExibirMensagem = true;
                    nf.Mensagem = "DANFE NÃO AUTORIZADO. NÃO POSSUI PROTOCOLO";
                }

                // nfeCancelada here holds whether tpEmis is 5. In that case a banner that is not a
                // cancellation is hidden.
                nfeCancelada = TratarCampo(ide.Rows[0], "tpEmis", TipoCampo.NumeroInteiro, "D1") == "5";

                if (nfeCancelada && !notaFiscalCancelada)
                {
                    nf.ExibirMensagem = false;
                    nf.Mensagem = string.Empty;
                }

                // tpAmb 2 always shows a banner.
                bool nfeHomolog = TratarCampo(ide.Rows[0], "tpAmb", TipoCampo.NumeroInteiro, "D1") == "2";

                if (nfeHomolog)
                {
                    nf.ExibirMensagem = true;

                    // A cancelled note keeps its cancellation text and gets the homologation note
                    // appended. Otherwise the homologation text replaces the message.
                    if (notaFiscalCancelada)
                        nf.Mensagem += " - DANFE IMPRESSO EM HOMOLOGACAO. SEM VALOR FISCAL";
                    else
                        nf.Mensagem = @"DANFE IMPRESSO EM HOMOLOGAÇÃO. SEM VALOR FISCAL";
                }
            }

            if (nf.ExibirMensagem)
            {
                // Every banner case is refused when NaoPermitirImpressaoXmlNaoAutorizado is set:
                // missing protocol, rejected status, cancellation and homologation. No row is
                // added.
                if (Configuracao.NaoPermitirImpressaoXmlNaoAutorizado)
                {
                    return false;
                }
            }

            // The 44 digits become 11 groups of 4, and the 36-digit contingency key becomes 9
            // groups of 4.
            nf.ChaveAcesso = Formatar(nf.ChaveAcesso, "#### #### #### #### #### #### #### #### #### #### ####");
            nf.ChaveAcessoContingencia = Formatar(nf.ChaveAcessoContingencia, "#### #### #### #### #### #### #### #### ####");

            // The row is added only now, after every refusal check has passed.
            dsDanfe.NotaFiscal.AddNotaFiscalRow(nf);

            return true;
        }

        private void VerificaExibicaoMsgCorpoNota(string tpEmis, string natOp, bool contigencia, string mensagemContigencia, DataTable evento)
        {
            ExibirMsgCorpoNota = false;
            // MsgTempCorpoNota starts as MensagemObsNota. ExibirMsgCorpoNota decides whether
            // GerarDadosInformacaoAdicional prints it.
            MsgTempCorpoNota = Configuracao.MensagemObsNota;

            // In contingency the message is always shown.
            if (contigencia)
            {
                ExibirMsgCorpoNota = true;
                // For tpEmis 4 the text names EPEC when an event table exists and DPEC otherwise,
                // followed by the contingency time and justification.
                if (tpEmis == "4")
                {
                    if (evento != null)
                        MsgTempCorpoNota = string.Format("DANFE impresso em contingência - EPEC regularmente recebida pela Receita Federal do Brasil - {0}", mensagemContigencia);
                    else
                        MsgTempCorpoNota = string.Format("DANFE impresso em contingência - DPEC regularmente recebida pela Receita Federal do Brasil - {0}", mensagemContigencia);
                }
                else
                {
                    // Other contingency types put the configured observation between the fixed
                    // warning and the contingency time and justification.
                    MsgTempCorpoNota = string.Format("" +
                        "*DANFE EM CONTINGÊNCIA, IMPRESSO EM DECORRÊNCIA DE PROBLEMAS TÉCNICOS* {0} {1}",
                                                         Configuracao.MensagemObsNota,
                                                         mensagemContigencia);
                }
            }

            // A configured observation is shown when TipoOperacoes is empty, or when natOp
            // contains any of its comma-separated entries. The entries are compared
            // case-insensitively and not trimmed, so " VENDA" needs the leading space in natOp.
            if (!string.IsNullOrEmpty(Configuracao.MensagemObsNota))
            {
                if (string.IsNullOrEmpty(Configuracao.TipoOperacoes))
                {
                    ExibirMsgCorpoNota = true;
                }
                else
                {
                    string[] ListaTiposOper = Configuracao.TipoOperacoes.Split(',');

                    foreach (string tipoOp in ListaTiposOper)
                    {
                        if (natOp.ToUpper().Contains(tipoOp.ToUpper()))
                        {
                            ExibirMsgCorpoNota = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gera a Tabela da Identificação da Nota Fiscal no DataSet que será importado pelos relatórios
        /// </summary>
        /// <param name="table">Tabela que estão os dados da Identificação da Nota Fiscal</param>
        /// <param name="idNotaFiscal">ID da Nota Fiscal carregada na Tabela da Nota Fiscal</param>
        /// <param name="evento">Dados do Evento</param>
        private string GerarDadosIdentificacaoNF(DataTable table, int idNotaFiscal, DataTable evento)
        {
            // Without ide no row is added and empty text is returned, so the duplicates keep their
            // own numbers.
            if (table == null) return string.Empty;

            DataSetDanfe.IdentificacaoNFRow idNF = dsDanfe.IdentificacaoNF.NewIdentificacaoNFRow();

            idNF.IdNotaFiscal = idNotaFiscal.ToString();
            idNF.cUF = TratarCampo(table.Rows[0], "cUF", TipoCampo.NumeroInteiro, "D2");
            idNF.cNF = TratarCampo(table.Rows[0], "cNF", TipoCampo.NumeroInteiro, "D9");
            idNF.natOp = TratarCampo(table.Rows[0], "natOp");
            idNF.indPag = TratarCampo(table.Rows[0], "indPag", TipoCampo.NumeroInteiro, "D1");
            idNF.mod = TratarCampo(table.Rows[0], "mod");
            idNF.serie = TratarCampo(table.Rows[0], "serie", TipoCampo.NumeroInteiro, "D3");
            // nNF is padded to nine digits. The padded form is also what the barcode and the
            // duplicates receive.
            idNF.nNF = TratarCampo(table.Rows[0], "nNF", TipoCampo.NumeroInteiro, "D9");
            idNF.CodigoBarraNumeroNota = GerarCodigoBarra(idNF.nNF);

            // Version 2.00 has separate date fields. The exit time comes from the clock at
            // printing time, not from the XML.
            if (VersaoNFe == "2.00")
            {
                idNF.dEmi = TratarCampo(table.Rows[0], "dEmi", TipoCampo.Data, "dd/MM/yyyy");
                idNF.dSaiEmi = TratarCampo(table.Rows[0], "dSaiEnt", TipoCampo.Data, "dd/MM/yyyy");

                if (!string.IsNullOrEmpty(idNF.dSaiEmi))
                    idNF.hSaiEmi = DateTime.Now.ToString("HH:mm:ss");
            }
            else
            {
                // dhEmi keeps its ISO text, with the offset trimmed only when it is zero, and is
                // parsed again to keep day/month/year.
                string dhEmi = TratarCampo(table.Rows[0], "dhEmi", TipoCampo.Data);
                idNF.dEmi = DateTimeOffset.Parse(dhEmi).DateTime.ToString("dd/MM/yyyy");              

                if (table.Columns.Contains("dhSaiEnt"))
                {
                    string dhSaiEnt = TratarCampo(table.Rows[0], "dhSaiEnt", TipoCampo.Data);
                    idNF.dSaiEmi = DateTimeOffset.Parse(dhSaiEnt).DateTime.ToString("dd/MM/yyyy");
                    // Exit time is shown as hours and minutes only.
                    idNF.hSaiEmi = DateTimeOffset.Parse(dhSaiEnt).DateTime.ToString("HH:mm");
                }
                else
                    idNF.dSaiEmi = string.Empty;

                bool datasConvertidasEntradaESaida = false;
                bool datasConvertidasEmissao = false;
                // With NaoImprimirDataSaida, exit date and time are blanked only when the exit
                // date equals the emission date. Both are parsed back from their dd/MM/yyyy text
                // with the current culture, and when either fails to parse both are kept.
                if (!string.IsNullOrEmpty(idNF.dSaiEmi) && Configuracao.NaoImprimirDataSaida)
                {
                    DateTime dataEmissao;
                    datasConvertidasEmissao = DateTime.TryParse(idNF.dEmi, out dataEmissao);

                    DateTime dataEntradaSaida;
                    datasConvertidasEntradaESaida = DateTime.TryParse(idNF.dSaiEmi, out dataEntradaSaida);

                    if (datasConvertidasEntradaESaida && datasConvertidasEmissao)
                    {
                        if (dataEmissao == dataEntradaSaida)
                        {
                            idNF.dSaiEmi = string.Empty;
                            idNF.hSaiEmi = string.Empty;
                        }
                    }
                }
            }

            idNF.tpNF = TratarCampo(table.Rows[0], "tpNF", TipoCampo.NumeroInteiro, "D1");
            idNF.cMunFG = TratarCampo(table.Rows[0], "cMunFG", TipoCampo.NumeroInteiro, "D7");
            idNF.tpImp = TratarCampo(table.Rows[0], "tpImp", TipoCampo.NumeroInteiro, "D1");
            idNF.tpEmis = TratarCampo(table.Rows[0], "tpEmis", TipoCampo.NumeroInteiro, "D1");
            idNF.cDV = TratarCampo(table.Rows[0], "cDV", TipoCampo.NumeroInteiro, "D1");
            idNF.tpAmb = TratarCampo(table.Rows[0], "tpAmb", TipoCampo.NumeroInteiro, "D1");
            idNF.finNFe = TratarCampo(table.Rows[0], "finNFe", TipoCampo.NumeroInteiro, "D1");
            idNF.procEmi = TratarCampo(table.Rows[0], "procEmi", TipoCampo.NumeroInteiro, "D1");
            idNF.verProc = TratarCampo(table.Rows[0], "verProc");
            // Fixed footer text carrying the current year.
            idNF.Copyright = "Copyright © " + DateTime.Now.Year.ToString("0000") + " Exemplo Sistemas - www.sistemas.example";

            // These tpEmis values count as contingency. dhCont and xJust then go into the body
            // message.
            bool contingencia = idNF.tpEmis == "7" || idNF.tpEmis == "6" || idNF.tpEmis == "5" || idNF.tpEmis == "4" || idNF.tpEmis == "2";
            string mensagemContigencia = string.Empty;
            if (contingencia)
            {
                mensagemContigencia = string.Format("{0} {1}",
                    Convert.ToDateTime(TratarCampo(table.Rows[0], "dhCont", TipoCampo.Data)).ToString("dd/MM/yyyy HH:mm:ss"),
                    TratarCampo(table.Rows[0], "xJust", TipoCampo.Texto));
            }

            // Must run before GerarDadosInformacaoAdicional for this page, which reads the flags
            // set here.
            VerificaExibicaoMsgCorpoNota(idNF.tpEmis, idNF.natOp, contingencia, mensagemContigencia, evento);

            dsDanfe.IdentificacaoNF.AddIdentificacaoNFRow(idNF);

            // Returned for the duplicate numbering in GerarDadosDuplicatas.
            return idNF.nNF;
        }

        /// <summary>
        /// Gera a Tabela do Emitente no DataSet que será importado pelos relatórios
        /// </summary>
        /// <param name="table">Tabela do Emitente</param>
        /// <param name="idNotaFiscal">ID da Nota Fiscal carregada na Tabela da Nota Fiscal</param>
        /// <param name="tipoPagina">Página da Nota Fiscal (Primeira, Última ou Normal) 
        /// Caso a Página for a "Última" será atribuido o valor da Inscrição Municipal no XML, caso não tenha de "*********"</param>
        private void GerarDadosEmitente(DataTable table, int idNotaFiscal, TipoPagina tipoPagina)
        {
            if (table == null) return;

            DataSetDanfe.EmitenteRow emitente = dsDanfe.Emitente.NewEmitenteRow();

            emitente.IdNotaFiscal = idNotaFiscal.ToString();

            // A 14-digit CNPJ is shown as two digits, dot, three, dot, three, slash, four, hyphen,
            // two.
            emitente.CNPJ_CPF = TratarCampo(table.Rows[0], "CNPJ", TipoCampo.NumeroInteiro, "D14", @"##.###.###/####-##");

            // The CPF is read only when the CNPJ result is empty.
            if (string.IsNullOrEmpty(emitente.CNPJ_CPF))
                emitente.CNPJ_CPF = TratarCampo(table.Rows[0], "CPF", TipoCampo.NumeroInteiro, "D11", @"###.###.###-##");

            emitente.xNome = TratarCampo(table.Rows[0], "xNome");
            emitente.xFant = TratarCampo(table.Rows[0], "xFant");
            emitente.IE = TratarCampo(table.Rows[0], "IE");
            emitente.IEST = TratarCampo(table.Rows[0], "IEST");
            // The municipal registration shows only on a page of type Ultima.
            emitente.IM = tipoPagina == TipoPagina.Ultima ? TratarCampo(table.Rows[0], "IM") : "*********";
            emitente.CNAE = TratarCampo(table.Rows[0], "CNAE");

            // The logo bytes are read again for every page.
            emitente.Imagem = ObtemImagem();

            emitente.CRT = TratarCampo(table.Rows[0], "CRT");

            string foneTmp = string.Empty;
            if (table.Rows[0].GetChildRows("emit_enderEmit").Length != 0)
            {
                DataRow rowEmitente = table.Rows[0].GetChildRows("emit_enderEmit")[0];

                emitente.xLgr = TratarCampo(rowEmitente, "xLgr");
                emitente.nro = TratarCampo(rowEmitente, "nro");
                emitente.xCpl = TratarCampo(rowEmitente, "xCpl");
                emitente.xBairro = TratarCampo(rowEmitente, "xBairro");
                emitente.cMun = TratarCampo(rowEmitente, "cMun", TipoCampo.NumeroInteiro, "D7");
                emitente.xMun = TratarCampo(rowEmitente, "xMun");
                emitente.UF = TratarCampo(rowEmitente, "UF");
                emitente.CEP = TratarCampo(rowEmitente, "CEP", TipoCampo.NumeroInteiro, "D8", @"##.###-###");
                emitente.cPais = TratarCampo(rowEmitente, "cPais", TipoCampo.NumeroInteiro, "D4");
                emitente.xPais = TratarCampo(rowEmitente, "xPais");
                // The raw length, before formatting, chooses the phone mask below.
                if (rowEmitente.Table.Columns.Contains("fone")) foneTmp = rowEmitente["fone"].ToString();

                if (!string.IsNullOrEmpty(foneTmp))
                {
                    // 8 digits give four-hyphen-four, and 11 digits give area code plus five and
                    // four. Any other length is padded to 10 digits and shown as area code plus
                    // four and four.
                    int qtdTel = foneTmp.Length;
                    switch (qtdTel)
                    {
                        case 8: emitente.fone = TratarCampo(rowEmitente, "fone", TipoCampo.NumeroInteiro, "D8", @"####-####");
                            break;
                        case 11: emitente.fone = TratarCampo(rowEmitente, "fone", TipoCampo.NumeroInteiro, "D11", @"## #####-####");
                            break;
                        default: emitente.fone = TratarCampo(rowEmitente, "fone", TipoCampo.NumeroInteiro, "D10", @"## ####-####");
                            break;
                    }
                }
            }

            dsDanfe.Emitente.AddEmitenteRow(emitente);
        }

        /// <summary>
        /// Processa a remoção dos caracteres reservados para código da entidade
        /// </summary>
        /// <param name="nomeRazaoSocial"></param>
        /// <returns></returns>
        private string RetirarCodigoEntidade(string nomeRazaoSocial)
        {
            if (Configuracao.NaoExibirCodEntidade)
            {
                // With NaoExibirCodEntidade, everything from the last "(" is cut, so "NOME (123)"
                // becomes "NOME " with its trailing space. A name without "(" is returned
                // unchanged.
                if (nomeRazaoSocial.LastIndexOf("(") == -1)
                    return nomeRazaoSocial;

                string nomeSemCodigo = nomeRazaoSocial.Remove(nomeRazaoSocial.LastIndexOf("("));
                return nomeSemCodigo;
            }

            return nomeRazaoSocial;
        }

        /// <summary>
        /// Gera a tabela do Destinatário no DataSet que será importado pelos relatórios
        /// </summary>
        /// <param name="table">Tabela do Destinatário</param>
        /// <param name="idNotaFiscal">ID da Nota Fiscal carregada na Tabela da Nota Fiscal</param>
        private void GerarDadosDestinatario(DataTable table, int idNotaFiscal)
        {
            if (table == null) return;

            DataSetDanfe.DestinatarioRow dest = dsDanfe.Destinatario.NewDestinatarioRow();

            dest.IdNotaFiscal = idNotaFiscal.ToString();
            dest.CNPJ_CPF = TratarCampo(table.Rows[0], "CNPJ", TipoCampo.NumeroInteiro, "D14", @"##.###.###/####-##");

            // A missing CNPJ column comes back as "0" from TratarCampo, which triggers the CPF
            // lookup.
            if (string.IsNullOrEmpty(dest.CNPJ_CPF) || dest.CNPJ_CPF == "0")
                dest.CNPJ_CPF = TratarCampo(table.Rows[0], "CPF", TipoCampo.NumeroInteiro, "D11", @"###.###.###-##");

            string strDest = TratarCampo(table.Rows[0], "xNome");
            // The destination name may lose its trailing code in parentheses, depending on
            // NaoExibirCodEntidade.
            dest.xNome = RetirarCodigoEntidade(strDest);
            dest.IE = TratarCampo(table.Rows[0], "IE");
            dest.ISUF = TratarCampo(table.Rows[0], "ISUF");
            // The XML field is the lowercase email, stored in eMail.
            dest.eMail = TratarCampo(table.Rows[0], "email");

            if (table.Rows[0].GetChildRows("dest_enderDest").Length != 0)
            {
                DataRow rowDestinatario = table.Rows[0].GetChildRows("dest_enderDest")[0];

                dest.xLgr = TratarCampo(rowDestinatario, "xLgr");
                dest.nro = TratarCampo(rowDestinatario, "nro");
                dest.xCpl = TratarCampo(rowDestinatario, "xCpl");
                dest.xBairro = TratarCampo(rowDestinatario, "xBairro");
                dest.cMun = TratarCampo(rowDestinatario, "cMun", TipoCampo.NumeroInteiro, "D7");
                dest.xMun = TratarCampo(rowDestinatario, "xMun");
                dest.UF = TratarCampo(rowDestinatario, "UF");
                dest.CEP = TratarCampo(rowDestinatario, "CEP", TipoCampo.NumeroInteiro, "D8", @"##.###-###");
                dest.cPais = TratarCampo(rowDestinatario, "cPais", TipoCampo.NumeroInteiro, "D4");
                dest.xPais = TratarCampo(rowDestinatario, "xPais");

                string foneTmp = string.Empty;
                if (rowDestinatario.Table.Columns.Contains("fone")) foneTmp = rowDestinatario["fone"].ToString();

                if (!string.IsNullOrEmpty(foneTmp))
                {
                    int qtdTel = foneTmp.Length;
                    switch (qtdTel)
                    {
                        case 8: dest.fone = TratarCampo(rowDestinatario, "fone", TipoCampo.NumeroInteiro, "D8", @"####-####");
                            break;
                        case 11: dest.fone = TratarCampo(rowDestinatario, "fone", TipoCampo.NumeroInteiro, "D11", @"## #####-####");
                            break;
                        default: dest.fone = TratarCampo(rowDestinatario, "fone", TipoCampo.NumeroInteiro, "D10", @"## ####-####");
                            break;
                    }
                }
            }

            dsDanfe.Destinatario.AddDestinatarioRow(dest);
        }

        /// <summary>
        /// Gera a tabela do Local de Retirada no DataSet que será importado pelos relatórios
        /// </summary>
        /// <param name="table">Tabela do Local de Retirada</param>
        /// <param name="idNotaFiscal">ID da Nota Fiscal carregada na Tabela da Nota Fiscal</param>
        private void GerarDadosLocalRetirada(DataTable table, int idNotaFiscal)
        {
            if (table == null) return;

            DataSetDanfe.LocalRetiradaRow localRetirada = dsDanfe.LocalRetirada.NewLocalRetiradaRow();

            localRetirada.IdNotaFiscal = idNotaFiscal.ToString();
            // retirada has no nested address row. Every field is read from the group itself.
            localRetirada.CNPJ = TratarCampo(table.Rows[0], "CNPJ", TipoCampo.NumeroInteiro, "D14", @"##.###.###/####-##");
            localRetirada.xLgr = TratarCampo(table.Rows[0], "xLgr");
            localRetirada.nro = TratarCampo(table.Rows[0], "nro");
            localRetirada.xCpl = TratarCampo(table.Rows[0], "xCpl");
            localRetirada.xBairro = TratarCampo(table.Rows[0], "xBairro");
            localRetirada.cMun = TratarCampo(table.Rows[0], "cMun", TipoCampo.NumeroInteiro, "D7");
            localRetirada.xMun = TratarCampo(table.Rows[0], "xMun");
            localRetirada.UF = TratarCampo(table.Rows[0], "UF");

            dsDanfe.LocalRetirada.AddLocalRetiradaRow(localRetirada);
        }

        /// <summary>
        /// Gera a tabela de transferência do Local de Entrega no DataSet que será importado pelos relatórios
        /// </summary>
        /// <param name="table">Tabela do Local de Entrega</param>
        /// <param name="idNotaFiscal">ID da Nota Fiscal carregada na Tabela da Nota Fiscal</param>
        private void GerarDadosLocalEntrega(DataTable table, int idNotaFiscal)
        {
            if (table == null) return;

            //Pegar a informação de qual campo está preenchido. Respeitando a atribuição feita na Schema de validação eles são 
            //preenchidos apenas com 1 dos campos.
            DataSetDanfe.LocalEntregaRow localEntrega = dsDanfe.LocalEntrega.NewLocalEntregaRow();

            string cnpj = TratarCampo(table.Rows[0], "CNPJ", TipoCampo.NumeroInteiro, "D14", @"##.###.###/####-##");
            string cpf = TratarCampo(table.Rows[0], "CPF", TipoCampo.NumeroInteiro, "D11", @"###.###.###-##");

            // Missing columns come back as "0". They are cleared so the choice below sees them as
            // absent.
            if (cpf.Equals("0"))
                cpf = string.Empty;

            if (cnpj.Equals("0"))
                cnpj = string.Empty;

            localEntrega.IdNotaFiscal = idNotaFiscal.ToString();
            // CPF wins when both are present.
            localEntrega.CNPJ = !string.IsNullOrEmpty(cpf) ? cpf : cnpj;
            localEntrega.xNome = TratarCampo(table.Rows[0], "xNome");
            localEntrega.xLgr = TratarCampo(table.Rows[0], "xLgr");
            localEntrega.nro = TratarCampo(table.Rows[0], "nro");
            localEntrega.xCpl = TratarCampo(table.Rows[0], "xCpl");
            localEntrega.xBairro = TratarCampo(table.Rows[0], "xBairro");
            localEntrega.cMun = TratarCampo(table.Rows[0], "cMun", TipoCampo.NumeroInteiro, "D7");
            localEntrega.xMun = TratarCampo(table.Rows[0], "xMun");
            localEntrega.UF = TratarCampo(table.Rows[0], "UF");
            localEntrega.CEP = TratarCampo(table.Rows[0], "CEP", TipoCampo.NumeroInteiro, "D8", @"##.###-###");
            // No format string, so the raw cPais text is kept, or "0" when missing.
            localEntrega.cPais = TratarCampo(table.Rows[0], "cPais", TipoCampo.NumeroInteiro);
            localEntrega.xPais = TratarCampo(table.Rows[0], "xPais");
            localEntrega.fone = TratarCampo(table.Rows[0], "fone");
            localEntrega.email = TratarCampo(table.Rows[0], "email");
            localEntrega.IE = TratarCampo(table.Rows[0], "IE");            

            dsDanfe.LocalEntrega.AddLocalEntregaRow(localEntrega);
        }

        /// <summary>
        /// Gera as tabelas dos Itens no DataSet que será importado pelos relatórios
        /// </summary>
        /// <param name="table">Tabela dos Itens</param>
        /// <param name="idNotaFiscal">ID da Nota Fiscal carregada na Tabela da Nota Fiscal</param>
        private void GerarDadosItens(DataTable table, int idNotaFiscal)
        {
            if (table == null) return;

            foreach (DataRow rowItem in table.Rows)
            {
                // A det without a prod child produces no rows at all.
                if (rowItem.GetChildRows("det_prod").Length == 0)
                {
                    continue;
                }

                DataRow rowProduto = rowItem.GetChildRows("det_prod")[0];

                DataSetDanfe.ItensRow itemProduto = dsDanfe.Itens.NewItensRow();

                // idProduto advances before each row. Its value also keys the ICMS and IPI rows
                // created for this item further down.
                idProduto++;
                
                // An empty IdNotaFiscal marks the row as not yet placed on a page.
                // CorrigirItensNasNotas assigns it.
                itemProduto.IdNotaFiscal = string.Empty;
                itemProduto.IdProduto = idProduto.ToString().PadLeft(7, '0');
                itemProduto.cProd = TratarCampo(rowProduto, "cProd");

                int resultado;
                // Numeric codes are padded to 7 digits so text sorting follows numeric order: "25"
                // becomes "0000025" and sorts before "0000100". Other codes, including ones too
                // large for int, are kept as they are.
                if (int.TryParse(itemProduto.cProd, out resultado))
                    itemProduto.OrdemCodProduto = itemProduto.cProd.PadLeft(7, '0');
                else
                    itemProduto.OrdemCodProduto = itemProduto.cProd;

                itemProduto.cEAN = TratarCampo(rowProduto, "cEAN");

                string descricao = TratarCampo(rowProduto, "xProd");                
                string descComp = string.Empty;

                // With NaoImprimirInfoAdcionaisProduto set, only the order reference can still
                // produce additional-info rows.
                if (!Configuracao.NaoImprimirInfoAdcionaisProduto)
                    descComp = TratarCampo(rowItem, "infAdProd");

                string xPed = TratarCampo(rowProduto, "xPed");
                string nItemPed = TratarCampo(rowProduto, "nItemPed");
                string uCom = TratarCampo(rowProduto, "uCom");
                string uTrib = TratarCampo(rowProduto, "uTrib");

                // Same wording as in ObterInfoAdicionais, so the counted length matches.
                if (!string.IsNullOrEmpty(xPed) && Configuracao.ImprimirPedidoESequencia)
                {
                    if (string.IsNullOrEmpty(descComp))
                        descComp = "Ref. ao Pedido Nr: " + xPed + " - Item: " + nItemPed + "";
                    else
                        descComp = descComp + "Ref. Pedido Nr: " + xPed + " - Item: " + nItemPed + "";
                }

                // The main row shows the first Q characters. The rest becomes continuation rows
                // further down.
                if (Configuracao.QtdCharDescricaoProdutos > 0 && descricao.Length > Configuracao.QtdCharDescricaoProdutos)
                    itemProduto.xProd = descricao.Substring(0, Configuracao.QtdCharDescricaoProdutos);
                else
                    itemProduto.xProd = descricao;

                itemProduto.NCM = TratarCampo(rowProduto, "NCM");
                itemProduto.EXTIPI = TratarCampo(rowProduto, "EXTIPI");
                itemProduto.genero = TratarCampo(rowProduto, "genero");
                itemProduto.CFOP = TratarCampo(rowProduto, "CFOP", TipoCampo.NumeroInteiro, "D4");
                itemProduto.uCom = TratarCampo(rowProduto, "uCom");

                // The Emitente row added by AdicionaNota for this note must exist here.
                DataSetDanfe.EmitenteRow emitente = dsDanfe.Emitente.Where(x => x.IdNotaFiscal == idNotaFiscal.ToString()).FirstOrDefault<DataSetDanfe.EmitenteRow>();
                // One fixed emitter CNPJ, checked below, forces four decimals whatever
                // ImprimirQtd4Casas says.
                bool qtd4casas = Configuracao.ImprimirQtd4Casas;

                //Emitente específico sempre imprime a quantidade com 4 casas decimais
                if (emitente.CNPJ_CPF == "11.222.333/0001-81")
                    qtd4casas = true;

                itemProduto.qCom = TratarCampo(rowProduto, "qCom", TipoCampo.NumeroValor, qtd4casas ? "N4" : "N2");

                // Unit price with two or four decimals, according to PrecoComDuasCasasDecimais.
                if (Configuracao.PrecoComDuasCasasDecimais)                
                    itemProduto.vUnCom = TratarCampo(rowProduto, "vUnCom", TipoCampo.NumeroValor, "N2");                
                else
                    itemProduto.vUnCom = TratarCampo(rowProduto, "vUnCom", TipoCampo.NumeroValor, "N4");
                
                itemProduto.vProd = TratarCampo(rowProduto, "vProd", TipoCampo.NumeroValor, "N2");
                itemProduto.cEANTrib = TratarCampo(rowProduto, "cEANTrib");
                itemProduto.uTrib = TratarCampo(rowProduto, "uTrib");
                itemProduto.qTrib = TratarCampo(rowProduto, "qTrib", TipoCampo.NumeroValor, "N4");
                itemProduto.vUnTrib = TratarCampo(rowProduto, "vUnTrib", TipoCampo.NumeroValor, "N4");
                itemProduto.vFrete = TratarCampo(rowProduto, "vFrete", TipoCampo.NumeroValor, "N2");
                itemProduto.vSeg = TratarCampo(rowProduto, "vSeg", TipoCampo.NumeroValor, "N2");
                itemProduto.vDesc = TratarCampo(rowProduto, "vDesc", TipoCampo.NumeroValor, "N2");

                //Descrição da FCI
                string nFCIDescricao = string.Empty;

                if (!string.IsNullOrEmpty(TratarCampo(rowProduto, "nFCI")))
                    nFCIDescricao = "FCI: " + TratarCampo(rowProduto, "nFCI");

                // CampoOrdenacao is computed once here and copied onto every continuation row of
                // this item.
                itemProduto.CampoOrdenacao = GetOrdenacao(itemProduto);
                // A main row refers to itself. Its continuation rows have higher IdProduto values,
                // so it sorts first among them.
                itemProduto.IdProdutoReferencia = itemProduto.IdProduto;

                // The row is added before the tax rows and continuation rows, so its IdProduto
                // precedes theirs.
                dsDanfe.Itens.AddItensRow(itemProduto);

                string tipoDesonIcms = string.Empty;
                if (rowItem.GetChildRows("det_imposto").Length != 0)
                {
                    DataRow rowImposto = rowItem.GetChildRows("det_imposto")[0];

                    if (rowImposto.GetChildRows("imposto_ICMS").Length != 0)
                    {
                        // vTotTrib is read only when the item has an ICMS group.
                        itemProduto.vTotTrib = TratarCampo(rowImposto, "vTotTrib", TipoCampo.NumeroValor, "N2");

                        DataRow rowICMS = ObterICMS(rowImposto.GetChildRows("imposto_ICMS")[0]);

                        // Adds the ICMS row and returns the third-party ST text, which is printed
                        // after the other continuation rows.
                        tipoDesonIcms = GerarDadosICMS(rowICMS, itemProduto.IdProduto);
                    }
                    else
                    { 
                        DataSetDanfe.ICMSRow icmsItens = dsDanfe.ICMS.NewICMSRow();

                        // idProduto still equals this item's number, so the zero row is keyed to
                        // it.
                        icmsItens.IdProduto = idProduto.ToString().PadLeft(7, '0');
                        icmsItens.vICMS = "0.00";
                        icmsItens.vBC = "0.00";
                        icmsItens.pICMS = "0.00";

                        dsDanfe.ICMS.AddICMSRow(icmsItens);
                    }

                    if (rowImposto.GetChildRows("imposto_IPI").Length != 0)
                    {                        
                        // A missing IPITrib or IPINT group still yields an IPI row, holding only
                        // IdProduto.
                        DataRow rowIPI = ObterIPI(rowImposto.GetChildRows("imposto_IPI")[0]);                        
                        GerarDadosIPI(rowIPI, itemProduto.IdProduto);                        
                    }
                    else
                    {
                        DataSetDanfe.IPIRow iPIItens = dsDanfe.IPI.NewIPIRow();

                        iPIItens.IdProduto = idProduto.ToString().PadLeft(7, '0');
                        iPIItens.cEnq = "000";
                        iPIItens.vBC = "0.00";
                        iPIItens.vIPI = "0.00";
                        iPIItens.pIPI = "0.00";

                        dsDanfe.IPI.AddIPIRow(iPIItens);
                    }
                }

                //Como a descrição do produto ultrapassa a quantidade limite de caracteres o excedente é 
                //colocado em uma nova linha. Aqui o campo qCom e vProd é colocado em branco
                if (Configuracao.QtdCharDescricaoProdutos > 0 && descricao.Length > Configuracao.QtdCharDescricaoProdutos)
                {
                    // Continuation rows for the rest of xProd come right after the main row.
                    int qtdDescricao = Configuracao.QtdCharDescricaoProdutos;
                    int qtdNovaDescricao = descricao.Length - qtdDescricao;
                    string descricaoItem = descricao.Substring(qtdDescricao, qtdNovaDescricao);
                    GerarDescricaoProduto(itemProduto, descricaoItem);
                }

                //Caso esteja marcada a propriedade para que não se imprima o campo de ICMS de
                //Aproveitamento de crédito ele pula o insert
                if (!Configuracao.NaoImprimirCreditoSN)
                {
                    // The credit row is added only for a credit above zero, and only when
                    // NaoImprimirCreditoSN is off, matching the count in ObterQtdLinhasNota.
                    if (rowItem.GetChildRows("det_imposto").Length != 0)
                    {
                        DataRow rowImposto = rowItem.GetChildRows("det_imposto")[0];

                        if (rowImposto.GetChildRows("imposto_ICMS").Length != 0)
                        {
                            DataRow rowICMS = ObterICMS(rowImposto.GetChildRows("imposto_ICMS")[0]);

                            if (rowICMS != null)
                            {
                                // Formatted in the current culture and parsed back the same way,
                                // so only the sign of the value decides.
                                string vlrCred = TratarCampo(rowICMS, "vCredICMSSN", TipoCampo.NumeroValor, "N2");
                                string pCred = TratarCampo(rowICMS, "pCredSN", TipoCampo.NumeroValor, "N2");

                                decimal vlrCreditoSN = 0;
                                decimal.TryParse(vlrCred, out vlrCreditoSN);

                                if (vlrCreditoSN > 0)
                                {

                                    #region AproveitamentoCredito

                                    // The credit row takes the next number. Its ICMS and IPI rows
                                    // below use that same value.
                                    idProduto++;

                                    DataSetDanfe.ItensRow itemProd2 = dsDanfe.Itens.NewItensRow();

                                    itemProd2.IdNotaFiscal = string.Empty;
                                    itemProd2.IdProduto = idProduto.ToString().PadLeft(7, '0');
                                    itemProd2.cProd = string.Empty;
                                    // The credit row keeps the parent's code order, sort key and
                                    // reference, so it sorts under the item.
                                    itemProd2.OrdemCodProduto = itemProduto.OrdemCodProduto;
                                    itemProd2.xProd = "Aproveitamento Crédito Simples Nacional";
                                    itemProd2.cEAN = string.Empty;
                                    itemProd2.NCM = string.Empty;
                                    itemProd2.EXTIPI = string.Empty;
                                    itemProd2.genero = string.Empty;
                                    itemProd2.CFOP = string.Empty;
                                    itemProd2.uCom = string.Empty;
                                    itemProd2.qCom = string.Empty;
                                    itemProd2.vUnCom = string.Empty;
                                    itemProd2.vProd = string.Empty;
                                    itemProd2.cEANTrib = string.Empty;
                                    itemProd2.uTrib = string.Empty;
                                    itemProd2.qTrib = string.Empty;
                                    itemProd2.vUnTrib = string.Empty;
                                    itemProd2.vFrete = string.Empty;
                                    itemProd2.vSeg = string.Empty;
                                    itemProd2.vDesc = string.Empty;

                                    itemProd2.CampoOrdenacao = itemProduto.CampoOrdenacao;
                                    itemProd2.IdProdutoReferencia = itemProduto.IdProduto;

                                    dsDanfe.Itens.AddItensRow(itemProd2);

                                    DataSetDanfe.ICMSRow icmsItens = dsDanfe.ICMS.NewICMSRow();

                                    icmsItens.IdProduto = idProduto.ToString().PadLeft(7, '0');
                                    icmsItens.vBC = string.Empty;
                                    // The credit rate and value are shown in the ICMS columns of
                                    // this row.
                                    icmsItens.pICMS = pCred;
                                    icmsItens.vICMS = vlrCred;

                                    dsDanfe.ICMS.AddICMSRow(icmsItens);

                                    DataSetDanfe.IPIRow ipiItens = dsDanfe.IPI.NewIPIRow();

                                    ipiItens.IdProduto = idProduto.ToString().PadLeft(7, '0');
                                    ipiItens.cEnq = string.Empty;
                                    ipiItens.vBC = string.Empty;
                                    ipiItens.vIPI = string.Empty;
                                    ipiItens.pIPI = string.Empty;

                                    dsDanfe.IPI.AddIPIRow(ipiItens);
                                    
                                    #endregion

                                }
                            }
                        }
                    }
                }

                // The FCI text takes one row, or a first row plus overflow rows when it is longer
                // than the limit.
                if (!string.IsNullOrEmpty(nFCIDescricao))
                {
                    if (Configuracao.QtdCharDescricaoProdutos > 0 && nFCIDescricao.Length > Configuracao.QtdCharDescricaoProdutos)
                    {
                        GerarDescricaoProduto(itemProduto, nFCIDescricao.Substring(0, Configuracao.QtdCharDescricaoProdutos));
                        
                        int qtdDescricao = Configuracao.QtdCharDescricaoProdutos;
                        int qtdNovaDescricao = nFCIDescricao.Length - qtdDescricao;
                        string descricaoItem = nFCIDescricao.Substring(qtdDescricao, qtdNovaDescricao);
                        GerarDescricaoProduto(itemProduto, descricaoItem);
                    }
                    else
                        GerarDescricaoProduto(itemProduto, nFCIDescricao);
                }

                // Additional info carrying the #RESTICMS# marker is left out entirely, order
                // reference included.
                if (!string.IsNullOrEmpty(descComp) && !descComp.Contains("#RESTICMS#"))
                {
                    GerarInformacoesAdicionais(itemProduto, descComp);
                }

                // A tributable unit that differs from uCom adds a row with that unit, quantity and
                // price.
                if (!uTrib.Equals(uCom))
                {
                    GerarInformacoesUnidadeTrib(rowProduto, itemProduto, emitente);
                }

                // The third-party ICMS detail text comes last, wrapped like the FCI text.
                if (!string.IsNullOrEmpty(tipoDesonIcms))
                {
                    if (Configuracao.QtdCharDescricaoProdutos > 0 && tipoDesonIcms.Length > Configuracao.QtdCharDescricaoProdutos)
                    {
                        GerarDescricaoProduto(itemProduto, tipoDesonIcms.Substring(0, Configuracao.QtdCharDescricaoProdutos));

                        int qtdDescricao = Configuracao.QtdCharDescricaoProdutos;
                        int qtdNovaDescricao = tipoDesonIcms.Length - qtdDescricao;
                        string descricaoItem = tipoDesonIcms.Substring(qtdDescricao, qtdNovaDescricao);
                        GerarDescricaoProduto(itemProduto, descricaoItem);
                    }
                    else
                        GerarDescricaoProduto(itemProduto, tipoDesonIcms);
                }
                
            }

            // Marks every Itens row unchanged before CorrigirItensNasNotas edits them.
            dsDanfe.Itens.AcceptChanges();
        }

        private string GetOrdenacao(DataSetDanfe.ItensRow _item)
        {
            string ret = string.Empty;

            // Each option accepts its number or its name. OpcaoAgruparItens prefixes
            // InformacaoAdicional, so rows group by that field first.
            switch (Configuracao.OpcaoOrdenacao)
            {
                case "1":
                case "Descricao":
                    if (Configuracao.OpcaoAgruparItens)
                        ret = _item.InformacaoAdicional + _item.xProd;
                    else
                        ret = _item.xProd;
                    break;
                case "2":
                case "NCM":
                    // NCM order appends IdProduto, so items with the same NCM keep their input
                    // order.
                    if (Configuracao.OpcaoAgruparItens)
                        ret = _item.InformacaoAdicional + _item.NCM + _item.IdProduto;
                    else
                        ret = _item.NCM + _item.IdProduto;
                    break;
                case "3":
                case "CodProduto":
                    if (Configuracao.OpcaoAgruparItens)
                        ret = _item.InformacaoAdicional + _item.OrdemCodProduto;
                    else
                        ret = _item.OrdemCodProduto;
                    break;
                // Any other option sorts by IdProduto, which is input order.
                default:
                    if(Configuracao.OpcaoAgruparItens)
                        ret = _item.InformacaoAdicional + _item.IdProduto;
                    else
                        ret = _item.IdProduto;
                    break;
            }

            return ret;
        }

        private void GerarInformacoesAdicionais(DataSetDanfe.ItensRow _item, string _infAdPro)
        {
            string[] sep = new string[] { "### " };

            StringBuilder restoDescricao_inf = new StringBuilder();

            // Each "### "-separated segment starts a new row and is wrapped by
            // GerarDescricaoProduto. Empty segments are dropped, and text with no non-empty
            // segment is printed as given.
            string[] restoDescricao = _infAdPro.Split(sep, StringSplitOptions.RemoveEmptyEntries);

            if (restoDescricao.Length != 0)
            {
                for (int i = 0; i < restoDescricao.Length; i++)
                {
                    GerarDescricaoProduto(_item, restoDescricao[i].ToString());
                }
            }
            else
                GerarDescricaoProduto(_item, _infAdPro);
        }

        private void GerarInformacoesUnidadeTrib(DataRow _rowItem, DataSetDanfe.ItensRow _item, DataSetDanfe.EmitenteRow _emitente)
        {
            #region Informações Unidade Trib

            DataSetDanfe.ItensRow itemProduto = dsDanfe.Itens.NewItensRow();

            idProduto++;

            itemProduto.IdNotaFiscal = string.Empty;
            itemProduto.IdProduto = idProduto.ToString().PadLeft(7, '0');

            itemProduto.cProd = string.Empty;
            itemProduto.xProd = string.Empty;

            // The row shows the tributable unit in the commercial unit column, with qTrib and
            // vUnTrib in the quantity and price columns.
            itemProduto.uCom = _item.uTrib;

            bool qtd4casas = Configuracao.ImprimirQtd4Casas;
            //Emitente específico sempre imprime a quantidade com 4 casas decimais
            if (_emitente.CNPJ_CPF == "11.222.333/0001-81")
                qtd4casas = true;

            itemProduto.qCom = TratarCampo(_rowItem, "qTrib", TipoCampo.NumeroValor, qtd4casas ? "N4" : "N2");

            if (Configuracao.PrecoComDuasCasasDecimais)
                itemProduto.vUnCom = TratarCampo(_rowItem, "vUnTrib", TipoCampo.NumeroValor, "N2");
            else
                itemProduto.vUnCom = TratarCampo(_rowItem, "vUnTrib", TipoCampo.NumeroValor, "N4");

            // The total is recomputed from the formatted texts in the current culture: 2,00 times
            // 1,5000 gives 3,00.
            decimal vlrQtd = Convert.ToDecimal(itemProduto.qCom);
            decimal vlrVlrUnit = Convert.ToDecimal(itemProduto.vUnCom);
            decimal vlrTotal = vlrQtd * vlrVlrUnit;

            itemProduto.vProd = string.Format("{0:N2}", vlrTotal);

            itemProduto.OrdemCodProduto = _item.OrdemCodProduto;

            // Takes the parent's sort key and reference, so the row follows the item.
            itemProduto.CampoOrdenacao = GetOrdenacao(_item);
            itemProduto.IdProdutoReferencia = _item.IdProduto;

            dsDanfe.Itens.AddItensRow(itemProduto);

            // Blank tax rows keyed to this row's id.
            GerarImpostoVazio();

            #endregion
        }

        private void GerarDescricaoProduto(DataSetDanfe.ItensRow _item, string _novaDescricao)
        {
            string restoDescricao = string.Empty;
            // quantidade tracks the characters not yet emitted, so the last partial piece is added
            // exactly once.
            int quantidade = _novaDescricao.Length;

            // With a limit of 42, 100 characters give rows of 42, 42 and 16, and empty text gives
            // no row. A zero limit disables wrapping: the whole text becomes one row.
            if (Configuracao.QtdCharDescricaoProdutos > 0)
            {
                while (_novaDescricao.Length > Configuracao.QtdCharDescricaoProdutos)
                {
                    restoDescricao = _novaDescricao.Substring(0, Configuracao.QtdCharDescricaoProdutos);
                    int qtdNovaDescricao = _novaDescricao.Length - restoDescricao.Length;

                    CriaNovoItem(_item, restoDescricao);

                    _novaDescricao = _novaDescricao.Substring(Configuracao.QtdCharDescricaoProdutos, qtdNovaDescricao);
                    restoDescricao = string.Empty;

                    quantidade = quantidade - Configuracao.QtdCharDescricaoProdutos;
                }

                if (quantidade > 0)
                    CriaNovoItem(_item, _novaDescricao);
            }
            else
                CriaNovoItem(_item, _novaDescricao);
        }

        private void CriaNovoItem(DataSetDanfe.ItensRow _item, string restoDescricao)
        {
            DataSetDanfe.ItensRow itemProd2 = dsDanfe.Itens.NewItensRow();

            idProduto++;

            itemProd2.IdNotaFiscal = string.Empty;
            itemProd2.IdProduto = idProduto.ToString().PadLeft(7, '0');
            itemProd2.cProd = string.Empty;
            // Leading spaces are trimmed, so a piece cut just before a space does not start
            // indented.
            itemProd2.xProd = restoDescricao.ToString().TrimStart();
            itemProd2.qCom = string.Empty;
            itemProd2.vProd = string.Empty;
            itemProd2.OrdemCodProduto = _item.OrdemCodProduto;
            // The parent's sort key and id keep the row under its parent in CorrigirItensNasNotas.
            itemProd2.CampoOrdenacao = GetOrdenacao(_item);
            itemProd2.IdProdutoReferencia = _item.IdProduto;

            dsDanfe.Itens.AddItensRow(itemProd2);

            // Every text-only row still gets ICMS and IPI rows with its own id.
            GerarImpostoVazio();
        }

        private void GerarDadosTotalizacao()
        {
            string custRef = string.Empty;
            string valorTotalizacao = string.Empty;
            DataSetDanfe.ItensRow novoItemTemp = dsDanfe.Itens.NewItensRow();
            
            // ListaAliquotaCST is created with the title entry first. The title row's id becomes
            // custRef, the IdProdutoReferencia of every value row, and the title row is kept in
            // novoItemTemp for their sort key.
            foreach (KeyValuePair<string, decimal> item in ListaAliquotaCST)
            {
                if (item.Key.Equals(TituloTotalizacao))
                {
                    //Cria novo item para inserir o texto de titulo de totalização
                    DataSetDanfe.ItensRow novoItemProduto = dsDanfe.Itens.NewItensRow();
                    idProduto++;

                    novoItemProduto.IdNotaFiscal = string.Empty;
                    novoItemProduto.IdProduto = idProduto.ToString().PadLeft(7, '0');
                    novoItemProduto.cProd = string.Empty;
                    novoItemProduto.qCom = string.Empty;
                    novoItemProduto.vProd = string.Empty;
                    // Fixed title text shown in the description column.
                    valorTotalizacao = "zz TOTAL POR ALIQUOTA/CST zz";
                    novoItemProduto.xProd = valorTotalizacao;
                    // The title has an empty reference, so it sorts before the value rows that
                    // refer to it.
                    novoItemProduto.IdProdutoReferencia = string.Empty;
                    custRef = novoItemProduto.IdProduto;

                    //Para o tipo de ordenacao abaixo a codigo do produto é zerado;
                    //Assim a Statement não terá onde grudar mas por isso não agrupa por item ordenação por NCM
                    novoItemProduto.NCM = string.Empty;
                    // For NCM and code ordering, a run of Z characters places the block after keys
                    // made of digits. Otherwise the title's own id, the highest so far, serves as
                    // its code and as its sort key.
                    switch (Configuracao.OpcaoOrdenacao)
                    {
                        case "2":
                            novoItemProduto.CampoOrdenacao = "ZZZZZZZZ";
                            break;
                        case "3":
                            novoItemProduto.CampoOrdenacao = "ZZZZZZZ";
                            break;
                        default:
                            novoItemProduto.OrdemCodProduto = custRef;
                            novoItemProduto.CampoOrdenacao = GetOrdenacao(novoItemProduto);
                            break;
                    }

                    dsDanfe.Itens.AddItensRow(novoItemProduto);

                    novoItemTemp = novoItemProduto;

                    //Insere dados em branco para ICM e IPI para que ao agrupar não exiba a exceção
                    GerarImpostoVazio();
                }
                else
                {
                    // Each key becomes "Aliq: <rate> CST: <cst> - VALOR: <sum>", with the sum
                    // formatted with grouping and two decimals in the current culture.
                    valorTotalizacao = string.Format("{0} - VALOR: {1:###,##0.00}", item.Key, item.Value);

                    // Text longer than the description limit is split at " - " into two rows, the
                    // rate/CST part and the value part.
                    if (Configuracao.QtdCharDescricaoProdutos > 0 && valorTotalizacao.Length > Configuracao.QtdCharDescricaoProdutos)
                    {
                        string[] sep = new string[] { " - " };
                        StringBuilder restoDescricao_inf = new StringBuilder();
                        string[] restoDescricao = valorTotalizacao.Split(sep, StringSplitOptions.RemoveEmptyEntries);

                        if (restoDescricao.Length != 0)
                        {
                            for (int i = 0; i < restoDescricao.Length; i++)
                            {
                                //Cria novo item para inserir o texto de titulo de totalização
                                DataSetDanfe.ItensRow novoItemProduto = dsDanfe.Itens.NewItensRow();
                                idProduto++;

                                novoItemProduto.IdNotaFiscal = string.Empty;
                                novoItemProduto.IdProduto = idProduto.ToString().PadLeft(7, '0');
                                novoItemProduto.cProd = string.Empty;
                                novoItemProduto.qCom = string.Empty;
                                novoItemProduto.vProd = string.Empty;
                                novoItemProduto.xProd = restoDescricao[i].ToString();
                                novoItemProduto.IdProdutoReferencia = custRef;

                                //Para o tipo de ordenacao abaixo a codigo do produto é zerado;
                                //Assim a Statement não terá onde grudar mas por isso não agrupa por item ordenação por NCM
                                switch (Configuracao.OpcaoOrdenacao)
                                {
                                    case "2":
                                        novoItemProduto.CampoOrdenacao = "ZZZZZZZZ";
                                        break;
                                    case "3":
                                        novoItemProduto.CampoOrdenacao = "ZZZZZZZ";
                                        break;
                                    default:
                                        novoItemProduto.OrdemCodProduto = custRef;
                                        novoItemProduto.CampoOrdenacao = GetOrdenacao(novoItemTemp);
                                        break;
                                }

                                dsDanfe.Itens.AddItensRow(novoItemProduto);

                                //Insere dados em branco para ICM e IPI para que ao agrupar não exiba a exceção
                                GerarImpostoVazio();
                            }                            
                        }
                        else
                        {
                            DataSetDanfe.ItensRow novoItemProduto = dsDanfe.Itens.NewItensRow();
                            idProduto++;

                            novoItemProduto.IdNotaFiscal = string.Empty;
                            novoItemProduto.IdProduto = idProduto.ToString().PadLeft(7, '0');
                            novoItemProduto.cProd = string.Empty;
                            novoItemProduto.qCom = string.Empty;
                            novoItemProduto.vProd = string.Empty;
                            novoItemProduto.xProd = valorTotalizacao;
                            novoItemProduto.IdProdutoReferencia = custRef;

                            //Para o tipo de ordenacao abaixo a codigo do produto é zerado;
                            //Assim a Statement não terá onde grudar mas por isso não agrupa por item ordenação por NCM
                            switch (Configuracao.OpcaoOrdenacao)
                            {
                                case "2":
                                    novoItemProduto.CampoOrdenacao = "ZZZZZZZZ";
                                    break;
                                case "3":
                                    novoItemProduto.CampoOrdenacao = "ZZZZZZZ";
                                    break;
                                default:
                                    novoItemProduto.OrdemCodProduto = custRef;
                                    novoItemProduto.CampoOrdenacao = GetOrdenacao(novoItemTemp);
                                    break;
                            }

                            dsDanfe.Itens.AddItensRow(novoItemProduto);

                            //Insere dados em branco para ICM e IPI para que ao agrupar não exiba a exceção
                            GerarImpostoVazio();
                        }
                    }
                    else
                    {
                        DataSetDanfe.ItensRow novoItemProduto = dsDanfe.Itens.NewItensRow();
                        idProduto++;

                        novoItemProduto.IdNotaFiscal = string.Empty;
                        novoItemProduto.IdProduto = idProduto.ToString().PadLeft(7, '0');
                        novoItemProduto.cProd = string.Empty;
                        novoItemProduto.qCom = string.Empty;
                        novoItemProduto.vProd = string.Empty;
                        novoItemProduto.xProd = valorTotalizacao;
                        novoItemProduto.IdProdutoReferencia = custRef;

                        //Para o tipo de ordenacao abaixo a codigo do produto é zerado;
                        //Assim a Statement não terá onde grudar mas por isso não agrupa por item ordenação por NCM
                        switch (Configuracao.OpcaoOrdenacao)
                        {
                            case "2":
                                novoItemProduto.CampoOrdenacao = "ZZZZZZZZ";
                                break;
                            case "3":
                                novoItemProduto.CampoOrdenacao = "ZZZZZZZ";
                                break;
                            default:
                                novoItemProduto.OrdemCodProduto = custRef;
                                novoItemProduto.CampoOrdenacao = GetOrdenacao(novoItemTemp);
                                break;
                        }

                        dsDanfe.Itens.AddItensRow(novoItemProduto);

                        //Insere dados em branco para ICM e IPI para que ao agrupar não exiba a exceção
                        GerarImpostoVazio();
                    }
                }
            }
        }

        /// <summary>
        /// Adds blank ICMS and IPI rows keyed by the current idProduto, so every Itens row has
        /// matching tax rows even when it only holds text.
        /// </summary>
        private void GerarImpostoVazio()
        {
            DataSetDanfe.ICMSRow icmsItens = dsDanfe.ICMS.NewICMSRow();

            icmsItens.IdProduto = idProduto.ToString().PadLeft(7, '0');
            icmsItens.vICMS = string.Empty;
            icmsItens.vBC = string.Empty;
            icmsItens.pICMS = string.Empty;

            dsDanfe.ICMS.AddICMSRow(icmsItens);

            DataSetDanfe.IPIRow iPIItens = dsDanfe.IPI.NewIPIRow();

            iPIItens.IdProduto = idProduto.ToString().PadLeft(7, '0');
            iPIItens.cEnq = string.Empty;
            iPIItens.vBC = string.Empty;
            iPIItens.vIPI = string.Empty;
            iPIItens.pIPI = string.Empty;

            dsDanfe.IPI.AddIPIRow(iPIItens);
        }

        /// <summary>
        /// Gera a tabela de totalização de aliquotas de CST
        /// </summary>
        /// <param name="table"></param>
        private int GerarTotalizacaoAliquotaCST(DataTable table)
        {
            // Sums vICMS per rate and CST. The dictionary is created with the title as its first
            // entry; ProcessarDanfe clears it before each note, so the sums cover one note only.
            // Returns the number of keys, title included.
            if (table == null) return 0;

            decimal vlrIcms = 0, aliqicms = 0;

            string aliqTexto;
            string keyTot = string.Empty;

            // Created on first use with the title entry. ProcessarDanfe resets it to null before
            // each note.
            if (ListaAliquotaCST == null)
            {
                ListaAliquotaCST = new Dictionary<string, decimal>
                {
                    {TituloTotalizacao, 0}
                };
            }

            foreach (DataRow rowItem in table.Rows)
            {
                if (rowItem.GetChildRows("det_prod").Length == 0)
                {
                    continue;
                }

                // det rows without a prod child add nothing to the sums.
                DataRow rowProduto = rowItem.GetChildRows("det_prod")[0];

                DataSetDanfe.ItensRow itemProduto = dsDanfe.Itens.NewItensRow();

                if (Configuracao.PrecoComDuasCasasDecimais)                
                    itemProduto.vUnCom = TratarCampo(rowProduto, "vUnCom", TipoCampo.NumeroValor, "N2");                
                else
                    itemProduto.vUnCom = TratarCampo(rowProduto, "vUnCom", TipoCampo.NumeroValor, "N4");

                if (rowItem.GetChildRows("det_imposto").Length != 0)
                {
                    DataRow rowImposto = rowItem.GetChildRows("det_imposto")[0];

                    if (rowImposto.GetChildRows("imposto_ICMS").Length != 0)
                    {
                        itemProduto.vTotTrib = TratarCampo(rowImposto, "vTotTrib", TipoCampo.NumeroValor, "N2");

                        DataRow rowICMS = ObterICMS(rowImposto.GetChildRows("imposto_ICMS")[0]);

                        DataSetDanfe.ICMSRow icmsItens = dsDanfe.ICMS.NewICMSRow();

                        icmsItens.orig = TratarCampo(rowICMS, "orig", TipoCampo.NumeroInteiro, "D1");

                        if (rowICMS == null)
                        {
                            continue;
                        }

                        // CST is formatted with D2, so it equals "0" only when the column is
                        // missing, as in Simples Nacional groups. The three-digit CSOSN is then
                        // the CST: CSOSN 102 gives "102", while ICMS00 with origin 0 gives "000".
                        string tempCST = TratarCampo(rowICMS, "CST", TipoCampo.NumeroInteiro, "D2");

                        if (icmsItens.orig == "0" && tempCST == "0" ||
                            icmsItens.orig == "1" && tempCST == "0" ||
                            icmsItens.orig == "2" && tempCST == "0")
                        {
                            icmsItens.CST = TratarCampo(rowICMS, "CSOSN", TipoCampo.NumeroInteiro, "D3");
                        }
                        else
                        {
                            icmsItens.CST = icmsItens.orig + tempCST;
                        }

                        icmsItens.pICMS = TratarCampo(rowICMS, "pICMS", TipoCampo.NumeroValor, "N2");

                        //Caso tenha valor na rejeição de motivo de desoneração o valor atribuido a tag de vlr icms será zero
                        bool isICMSDeson = false;
                        // For ICMS40, 41 and 51 with a motive present, the amount summed is zero.
                        if (rowICMS.Table.TableName == "ICMS40" || rowICMS.Table.TableName == "ICMS41" || rowICMS.Table.TableName == "ICMS51")
                        {
                            string desoneracaoICMS = TratarCampo(rowICMS, "motDesICMS", TipoCampo.NumeroValor);
                            if (!string.IsNullOrEmpty(desoneracaoICMS))
                            {
                                isICMSDeson = true;
                            }
                        }

                        icmsItens.vICMS = isICMSDeson ? "0.00" : TratarCampo(rowICMS, "vICMS", TipoCampo.NumeroValor, "N2");

                        aliqTexto = icmsItens.pICMS.Replace(',', '.');

                        // The key uses the rate parsed back from its N2 text, for example "Aliq:
                        // 18,00 CST: 000" under pt-BR. Amounts with the same rate and CST add up
                        // under one key.
                        bool convertido = decimal.TryParse(icmsItens.vICMS, out vlrIcms);
                        convertido = decimal.TryParse(icmsItens.pICMS, out aliqicms);

                        keyTot = string.Format("Aliq: {0:00.00} CST: {1}", aliqicms, icmsItens.CST);

                        if (ListaAliquotaCST != null)
                        {
                            if (ListaAliquotaCST.Count > 0)
                            {
                                if (ListaAliquotaCST.ContainsKey(keyTot))
                                    ListaAliquotaCST[keyTot] += vlrIcms;
                                else
                                {
                                    ListaAliquotaCST.Add(keyTot, vlrIcms);
                                }
                            }
                            else
                            {
                                ListaAliquotaCST.Add(keyTot, vlrIcms);
                            }
                        }
                    }
                    //Caso o item não tenha sido baixo e informação não tenha sido informada o sistema dá problema
                    //Assim inserimos um registro em branco nesses campos para que não dê problema
                    else
                    {
                        // Items without an ICMS group add to the sums only for one fixed product
                        // code.
                        if (TratarCampo(rowProduto, "cProd") == "8888888")
                        {
                            DataSetDanfe.ICMSRow icmsItens = dsDanfe.ICMS.NewICMSRow();

                            icmsItens.vICMS = "0.00";
                            icmsItens.pICMS = "0.00";

                            bool convertido = decimal.TryParse(icmsItens.vICMS, out vlrIcms);
                            aliqTexto = icmsItens.pICMS.Replace(',', '.');
                            convertido = decimal.TryParse(icmsItens.pICMS, out aliqicms);

                            keyTot = string.Format("Aliq: {0:00.00} CST: {1}", aliqicms, icmsItens.CST);

                            if (ListaAliquotaCST != null)
                            {
                                if (ListaAliquotaCST.Count > -1)
                                    ListaAliquotaCST[keyTot] += vlrIcms;
                                else
                                {
                                    ListaAliquotaCST.Add(keyTot, vlrIcms);
                                }
                            }
                        }
                    }
                }

            }

            // The key count includes the title, and ProcessarDanfe uses it as the number of
            // totalization rows.
            return ListaAliquotaCST.Count;
        }

        /// <summary>
        /// Gera a tabela do IPI no DataSet que será importado pelos relatórios
        /// </summary>
        /// <param name="rowIPI">Registro do IPI do item</param>
        /// <param name="idProduto">ID do produto</param>
        private void GerarDadosIPI(DataRow rowIPI, string idProduto)
        {
            DataSetDanfe.IPIRow ipiItens = dsDanfe.IPI.NewIPIRow();

            ipiItens.IdProduto = idProduto.PadLeft(7, '0');

            // Without an IPITrib or IPINT group the row is still added, with only IdProduto set.
            if (rowIPI == null)
            {
                dsDanfe.IPI.AddIPIRow(ipiItens);
            }
            else
            {
                ipiItens.clEnq = TratarCampo(rowIPI, "clEnq");
                // The producer CNPJ is padded to 14 digits and masked like the other CNPJ fields.
                ipiItens.CNPJProd = TratarCampo(rowIPI, "CNPJProd", TipoCampo.NumeroInteiro, "D14", @"##.###.###/####-##");
                ipiItens.cSelo = TratarCampo(rowIPI, "cSelo");
                ipiItens.qSelo = TratarCampo(rowIPI, "qSelo", TipoCampo.NumeroInteiro);
                ipiItens.cEnq = TratarCampo(rowIPI, "cEnq");
                ipiItens.CST = TratarCampo(rowIPI, "CST");
                ipiItens.vBC = TratarCampo(rowIPI, "vBC", TipoCampo.NumeroValor, "N2");
                ipiItens.qUnid = TratarCampo(rowIPI, "qUnid", TipoCampo.NumeroValor, "N4");
                ipiItens.vUnid = TratarCampo(rowIPI, "vUnid", TipoCampo.NumeroValor, "N4");
                ipiItens.pIPI = TratarCampo(rowIPI, "pIPI", TipoCampo.NumeroValor, "N2");
                ipiItens.vIPI = TratarCampo(rowIPI, "vIPI", TipoCampo.NumeroValor, "N2");

                dsDanfe.IPI.AddIPIRow(ipiItens);
            }
        }

        /// <summary>
        /// Obtem a tag de IPI verificando se a empresa optou por uma alíquota em porcentagem ou alíquota por unidade
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        private static DataRow ObterIPI(DataRow row)
        {
            // IPITrib is checked before IPINT. The first group present is returned, or null when
            // neither is.
            string[] names = {"IPI_IPITrib", "IPI_IPINT"};

            foreach (var item in names)
            {
                if (row.GetChildRows(item).Length != 0)
                    return row.GetChildRows(item)[0];
            }
            return null;
        }

        /// <summary>
        /// Gera a tabela do ICMS no DataSet que será importado pelos relatórios
        /// </summary>
        /// <param name="rowICMS">Registro do ICMS do item</param>
        /// <param name="idProduto">ID do produto</param>
        private string GerarDadosICMS(DataRow rowICMS, string idProduto)
        {
            string fieldMotDeson = string.Empty;

            DataSetDanfe.ICMSRow icmsItens = dsDanfe.ICMS.NewICMSRow();

            icmsItens.IdProduto = idProduto.PadLeft(7, '0');

            if (rowICMS == null)
            {
                dsDanfe.ICMS.AddICMSRow(icmsItens);
                return string.Empty;
            }

            icmsItens.orig = TratarCampo(rowICMS, "orig", TipoCampo.NumeroInteiro, "D1");
            string tempCST = TratarCampo(rowICMS, "CST", TipoCampo.NumeroInteiro, "D2");

            // Groups with a CSOSN column show origin plus CSOSN, so origin 0 with CSOSN 102 gives
            // "0102". Other groups show origin plus the two-digit CST, for example "000".
            if (rowICMS.Table.Columns.Contains("CSOSN"))
                icmsItens.CST = icmsItens.orig + TratarCampo(rowICMS, "CSOSN", TipoCampo.NumeroInteiro, "D3");
            else
            {                
                // The CST equals "0" only when the column is missing, and the CSOSN is then used
                // alone.
                if (icmsItens.orig == "0" && tempCST == "0" ||
                    icmsItens.orig == "1" && tempCST == "0" ||
                    icmsItens.orig == "2" && tempCST == "0")
                {
                    icmsItens.CST = TratarCampo(rowICMS, "CSOSN", TipoCampo.NumeroInteiro, "D3");
                }             
                else
                    icmsItens.CST = icmsItens.orig + tempCST;
            }

            icmsItens.modBC = TratarCampo(rowICMS, "modBC", TipoCampo.NumeroInteiro, "D1");
            icmsItens.vBC = TratarCampo(rowICMS, "vBC", TipoCampo.NumeroValor, "N2");
            icmsItens.pICMS = TratarCampo(rowICMS, "pICMS", TipoCampo.NumeroValor, "N2");

            bool isICMSDeson = false;
            // For ICMS40, 41 and 51, a non-empty motDesICMS zeroes the shown vICMS; that includes
            // the "0,00" default for a missing column. The motive text goes into the detail only
            // for third-party notes.
            if (rowICMS.Table.TableName == "ICMS40" || rowICMS.Table.TableName == "ICMS41" || rowICMS.Table.TableName == "ICMS51")
            {
                string desoneracaoICMS = TratarCampo(rowICMS, "motDesICMS", TipoCampo.NumeroValor);

                if (!string.IsNullOrEmpty(desoneracaoICMS))
                {
                    if (!CnpjImpressao.Equals(CnpjEmitenteNFe))
                        fieldMotDeson = ChecarMotivoDesoneracao(desoneracaoICMS);

                    isICMSDeson = true;
                }
            }

            // "0.00" is written literally, not culture-formatted like the other values.
            icmsItens.vICMS = isICMSDeson ? "0.00" : TratarCampo(rowICMS, "vICMS", TipoCampo.NumeroValor, "N2");

            icmsItens.modBCST = TratarCampo(rowICMS, "modBCST", TipoCampo.NumeroInteiro, "D1");
            icmsItens.pMVAST = TratarCampo(rowICMS, "pMVAST", TipoCampo.NumeroValor, "N2");
            icmsItens.pRedBCST = TratarCampo(rowICMS, "pRedBCST", TipoCampo.NumeroValor, "N2");
            icmsItens.vBCST = TratarCampo(rowICMS, "vBCST", TipoCampo.NumeroValor, "N2");
            icmsItens.pICMSST = TratarCampo(rowICMS, "pICMSST", TipoCampo.NumeroValor, "N2");
            icmsItens.vICMSST = TratarCampo(rowICMS, "vICMSST", TipoCampo.NumeroValor, "N2");
            icmsItens.pRedBC = TratarCampo(rowICMS, "pRedBC", TipoCampo.NumeroValor, "N2");

            dsDanfe.ICMS.AddICMSRow(icmsItens);

            //Caso a NF-e tenha sido emitida por terceiros nasce a necessidade de imprimir todo o processo de ICMS ST
            //pois neste caso o fisco precisa saber como a nota foi apurada
            if (!CnpjImpressao.Equals(CnpjEmitenteNFe))
            {
                // The detail text is built only for third-party notes. Values are parsed only to
                // test for > 0, and their labels appear in the order below, joined by " - ".
                decimal vlrIVAST;
                decimal.TryParse(icmsItens.pMVAST, out vlrIVAST);

                decimal vlrIVADif;
                decimal.TryParse(icmsItens.pRedBCST, out vlrIVADif);

                decimal vlrRedBC;
                decimal.TryParse(icmsItens.pRedBC, out vlrRedBC);

                decimal vlrICMSST;
                decimal.TryParse(icmsItens.vICMSST, out vlrICMSST);

                decimal vlrAliqST;
                decimal.TryParse(icmsItens.pICMSST, out vlrAliqST);

                decimal vlrBaseST;
                decimal.TryParse(icmsItens.vBCST, out vlrBaseST);

                if (vlrRedBC > 0)
                {
                    if (!string.IsNullOrEmpty(fieldMotDeson))
                        fieldMotDeson += " - % Redução Base ICMS: " + icmsItens.pRedBC;
                    else
                        fieldMotDeson = "% Redução Base ICMS: " + icmsItens.pRedBC;
                }

                if (vlrIVAST > 0)
                {
                    if (!string.IsNullOrEmpty(fieldMotDeson))
                        fieldMotDeson += " - IVA: " + icmsItens.pMVAST;
                    else
                        fieldMotDeson = "IVA: " + icmsItens.pMVAST;
                }

                if (vlrIVADif > 0)
                {
                    if (!string.IsNullOrEmpty(fieldMotDeson))
                        fieldMotDeson += " - % Redução Base ST: " + icmsItens.pRedBCST;
                    else
                        fieldMotDeson = "% Redução Base ST: " + icmsItens.pRedBCST;
                }

                if (vlrBaseST > 0)
                {
                    if (!string.IsNullOrEmpty(fieldMotDeson))
                        fieldMotDeson += " - Base ST: " + icmsItens.vBCST;
                    else
                        fieldMotDeson = "Base ST: " + icmsItens.vBCST;
                }

                if (vlrAliqST > 0)
                {
                    if (!string.IsNullOrEmpty(fieldMotDeson))
                        fieldMotDeson += " - Aliq. ST: " + icmsItens.pICMSST;
                    else
                        fieldMotDeson = "Aliq. ST: " + icmsItens.pICMSST;
                }
                
                if (vlrICMSST > 0)
                {
                    if (!string.IsNullOrEmpty(fieldMotDeson))
                        fieldMotDeson += " - Valor ICMS ST: " + icmsItens.vICMSST;
                    else
                        fieldMotDeson = "Valor ICMS ST: " + icmsItens.vICMSST;
                }               
            }

            // Empty for the issuer's own notes. Otherwise GerarDadosItens prints it as
            // continuation rows.
            return fieldMotDeson;
        }

        /// <summary>
        /// Validação do código ref. a tag de desoneração de ICMS
        /// </summary>
        /// <param name="tagMotivoDesoneracao"></param>
        /// <returns></returns>
        private string ChecarMotivoDesoneracao(string tagMotivoDesoneracao)
        {
            string motivo = string.Empty;

            // Codes not listed, including 2 and any non-integer text, give empty text and so add
            // nothing.
            switch (tagMotivoDesoneracao)
            {
                case "1":
                    motivo = "1=Táxi";
                    break;
                case "3":
                    motivo = "3=Produtor Agropecuário";
                    break;
                case "4":
                    motivo = "4=Frotista/Locadora";
                    break;
                case "5":
                    motivo = "5=Diplomático/Consular";
                    break;
                case "6":
                    motivo = "6=Utilitários e Motocicletas da Amazônia Ocidental e Áreas de Livre Comércio (Resolução 714/88 e 790/94 – CONTRAN e suas alterações)";
                    break;
                case "7":
                    motivo = "7=SUFRAMA";
                    break;
                case "8":
                    motivo = "8=Venda a Órgão Público";
                    break;
                case "9":
                    motivo = "9=Outros";
                    break;
                case "10":
                    motivo = "10=Deficiente Condutor (Convênio ICMS 38/12)";
                    break;
                case "11":
                    motivo = "11=Deficiente Não Condutor (Convênio ICMS 38/12)";
                    break;
                case "12":
                    motivo = "12=Órgão de fomento e desenvolvimento agropecuário";
                    break;
            }

            return motivo;
        }

        /// <summary>
        /// Obtem a tag CST de acordo com o tipo de CST utilizado
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        private static DataRow ObterICMS(DataRow row)
        {
            // Groups are tried in this fixed order and the first with a child row wins. The names
            // follow the parent_child naming of the relations ReadXml infers.
            string[] names = {"ICMS_ICMS00", "ICMS_ICMS02", "ICMS_ICMS10", "ICMS_ICMS15",  "ICMS_ICMS20", "ICMS_ICMS30", "ICMS_ICMS40", "ICMS_ICMS41",
                             "ICMS_ICMS51", "ICMS_ICMS53", "ICMS_ICMS60", "ICMS_ICMS61", "ICMS_ICMS70", "ICMS_ICMS90", "ICMS_ICMSSN101", "ICMS_ICMSSN102",
                             "ICMS_ICMSSN201", "ICMS_ICMSSN202", "ICMS_ICMSSN500", "ICMS_ICMSSN900", "ICMS_ICMSST", "ICMS_ICMSPART"};

            foreach (var item in names)
            {
                if (row.GetChildRows(item).Length != 0)
                    return row.GetChildRows(item)[0];
            }
            return null;
        }

        /// <summary>
        /// Gera a tabela do Total do ICMS no DataSet que será importado pelos relatórios
        /// </summary>
        /// <param name="table">Tabela do Total do ICMS</param>
        /// <param name="idNotaFiscal">ID da Nota Fiscal carregada na Tabela da Nota Fiscal</param>
        /// <param name="tipoPagina">Página da Nota Fiscal (Primeira, Última ou Normal) 
        /// Caso a Página for a "Última" serão atribuidos os valores do XML, caso contrário "*********"</param>
        private void GerarDadosTotalICMS(DataTable table, DataTable tableIrrf, int idNotaFiscal, TipoPagina tipoPagina)
        {
            if (table == null) return;

            DataSetDanfe.TotalICMSRow totalICMS = dsDanfe.TotalICMS.NewTotalICMSRow();

            totalICMS.IdNotaFiscal = idNotaFiscal.ToString();
            // Every total shows ********* except on a page of type Ultima.
            totalICMS.vBC = tipoPagina == TipoPagina.Ultima ? TratarCampo(table.Rows[0], "vBC", TipoCampo.NumeroValor, "N2") : "*********";
            totalICMS.vICMS = tipoPagina == TipoPagina.Ultima ? TratarCampo(table.Rows[0], "vICMS", TipoCampo.NumeroValor, "N2") : "*********";
            totalICMS.vICMSDeson = tipoPagina == TipoPagina.Ultima ? TratarCampo(table.Rows[0], "vICMSDeson", TipoCampo.NumeroValor, "N2") : "*********";
            totalICMS.vFCP = tipoPagina == TipoPagina.Ultima ? TratarCampo(table.Rows[0], "vFCP", TipoCampo.NumeroValor, "N2") : "*********";
            totalICMS.vBCST = tipoPagina == TipoPagina.Ultima ? TratarCampo(table.Rows[0], "vBCST", TipoCampo.NumeroValor, "N2") : "*********";
            totalICMS.vST = tipoPagina == TipoPagina.Ultima ? TratarCampo(table.Rows[0], "vST", TipoCampo.NumeroValor, "N2") : "*********";
            // vSTDetalhado keeps the XML vST, while vST is replaced below by vST plus vFCPST.
            totalICMS.vSTDetalhado = tipoPagina == TipoPagina.Ultima ? TratarCampo(table.Rows[0], "vST", TipoCampo.NumeroValor, "N2") : "*********";
            totalICMS.vFCPST = tipoPagina == TipoPagina.Ultima ? TratarCampo(table.Rows[0], "vFCPST", TipoCampo.NumeroValor, "N2") : "*********";
            totalICMS.vProd = tipoPagina == TipoPagina.Ultima ? TratarCampo(table.Rows[0], "vProd", TipoCampo.NumeroValor, "N2") : "*********";
            totalICMS.vFrete = tipoPagina == TipoPagina.Ultima ? TratarCampo(table.Rows[0], "vFrete", TipoCampo.NumeroValor, "N2") : "*********";
            totalICMS.vSeg = tipoPagina == TipoPagina.Ultima ? TratarCampo(table.Rows[0], "vSeg", TipoCampo.NumeroValor, "N2") : "*********";
            totalICMS.vDesc = tipoPagina == TipoPagina.Ultima ? TratarCampo(table.Rows[0], "vDesc", TipoCampo.NumeroValor, "N2") : "*********";
            totalICMS.vII = tipoPagina == TipoPagina.Ultima ? TratarCampo(table.Rows[0], "vII", TipoCampo.NumeroValor, "N2") : "*********";
            totalICMS.vIPI = tipoPagina == TipoPagina.Ultima ? TratarCampo(table.Rows[0], "vIPI", TipoCampo.NumeroValor, "N2") : "*********";
            totalICMS.vIPIDevol = tipoPagina == TipoPagina.Ultima ? TratarCampo(table.Rows[0], "vIPIDevol", TipoCampo.NumeroValor, "N2") : "*********";
            totalICMS.vPIS = tipoPagina == TipoPagina.Ultima ? TratarCampo(table.Rows[0], "vPIS", TipoCampo.NumeroValor, "N2") : "*********";
            totalICMS.vCOFINS = tipoPagina == TipoPagina.Ultima ? TratarCampo(table.Rows[0], "vCOFINS", TipoCampo.NumeroValor, "N2") : "*********";
            totalICMS.vOutro = tipoPagina == TipoPagina.Ultima ? TratarCampo(table.Rows[0], "vOutro", TipoCampo.NumeroValor, "N2") : "*********";
            totalICMS.vNF = tipoPagina == TipoPagina.Ultima ? TratarCampo(table.Rows[0], "vNF", TipoCampo.NumeroValor, "N2") : "*********";
            totalICMS.vTotTrib = tipoPagina == TipoPagina.Ultima ? TratarCampo(table.Rows[0], "vTotTrib", TipoCampo.NumeroValor, "N2") : "*********";
            // IRRF comes from retTrib. Without it, the last page shows zero.
            if (tableIrrf != null)
            {
                totalICMS.vBCIRRF = tipoPagina == TipoPagina.Ultima ? TratarCampo(tableIrrf.Rows[0], "vBCIRRF", TipoCampo.NumeroValor, "N2") : "*********";
                totalICMS.vIRRF = tipoPagina == TipoPagina.Ultima ? TratarCampo(tableIrrf.Rows[0], "vIRRF", TipoCampo.NumeroValor, "N2") : "*********";
            }
            else
            {
                totalICMS.vBCIRRF = tipoPagina == TipoPagina.Ultima ? "0,00" : "*********";
                totalICMS.vIRRF = tipoPagina == TipoPagina.Ultima ? "0,00" : "*********";
            }

            // vST 100,00 and vFCPST 20,00 give vST 120,00 while vSTDetalhado stays 100,00. The
            // texts are parsed in the same current culture they were formatted in.
            if (tipoPagina == TipoPagina.Ultima)
            {
                decimal vlrSTSemFCP;
                decimal.TryParse(totalICMS.vST, out vlrSTSemFCP);

                decimal vlrFCPSt;
                decimal.TryParse(totalICMS.vFCPST, out vlrFCPSt);

                decimal vlrSTTotal = vlrSTSemFCP + vlrFCPSt;

                totalICMS.vST = vlrSTTotal.ToString("N2");
            }

            dsDanfe.TotalICMS.AddTotalICMSRow(totalICMS);
        }

        /// <summary>
        /// Gera a tabela do Total do ISS no DataSet que será importado pelos relatórios
        /// </summary>
        /// <param name="table">Tabela do Total do ISSQN</param>
        /// <param name="idNotaFiscal">ID da Nota Fiscal carregada na Tabela da Nota Fiscal</param>
        /// <param name="tipoPagina">Página da Nota Fiscal (Primeira, Última ou Normal) 
        /// Caso a Página for a "Última" serão atribuidos os valores do XML, caso contrário "*********"</param>
        private void GerarDadosTotalISSQN(DataTable table, int idNotaFiscal, TipoPagina tipoPagina)
        {
            if (table == null) return;

            DataSetDanfe.TotalISSQNRow totalISSQN = dsDanfe.TotalISSQN.NewTotalISSQNRow();

            totalISSQN.IdNotaFiscal = idNotaFiscal.ToString();
            // ISSQN totals are masked on pages that are not of type Ultima.
            totalISSQN.vServ = tipoPagina == TipoPagina.Ultima ? TratarCampo(table.Rows[0], "vServ", TipoCampo.NumeroValor, "N2") : "*********";
            totalISSQN.vBC = tipoPagina == TipoPagina.Ultima ? TratarCampo(table.Rows[0], "vBC", TipoCampo.NumeroValor, "N2") : "*********";
            totalISSQN.vISS = tipoPagina == TipoPagina.Ultima ? TratarCampo(table.Rows[0], "vISS", TipoCampo.NumeroValor, "N2") : "*********";
            totalISSQN.vPIS = tipoPagina == TipoPagina.Ultima ? TratarCampo(table.Rows[0], "vPIS", TipoCampo.NumeroValor, "N2") : "*********";
            totalISSQN.vCOFINS = tipoPagina == TipoPagina.Ultima ? TratarCampo(table.Rows[0], "vCOFINS", TipoCampo.NumeroValor, "N2") : "*********";

            dsDanfe.TotalISSQN.AddTotalISSQNRow(totalISSQN);
        }

        /// <summary>
        /// Gera a tabela do Total das Retenções no DataSet que será importado pelos relatórios
        /// </summary>
        /// <param name="table">Tabela do Total das Retenções</param>
        /// <param name="idNotaFiscal">ID da Nota Fiscal carregada na Tabela da Nota Fiscal</param>
        private void GerarDadosTotalRetencoes(DataTable table, int idNotaFiscal)
        {
            if (table == null) return;

            DataSetDanfe.TotalRetencoesRow totRetencoes = dsDanfe.TotalRetencoes.NewTotalRetencoesRow();

            totRetencoes.IdNotaFiscal = idNotaFiscal.ToString();
            // Retention totals are printed on every page, not only on the one carrying the totals.
            totRetencoes.vRetPIS = TratarCampo(table.Rows[0], "vRetPIS", TipoCampo.NumeroValor, "N2");
            totRetencoes.vRetCOFINS = TratarCampo(table.Rows[0], "vRetCOFINS", TipoCampo.NumeroValor, "N2");
            totRetencoes.vRetCSLL = TratarCampo(table.Rows[0], "vRetCSLL", TipoCampo.NumeroValor, "N2");
            totRetencoes.vBCIRRF = TratarCampo(table.Rows[0], "vBCIRRF", TipoCampo.NumeroValor, "N2");
            totRetencoes.vIRRF = TratarCampo(table.Rows[0], "vIRRF", TipoCampo.NumeroValor, "N2");
            totRetencoes.vBCRetPrev = TratarCampo(table.Rows[0], "vBCRetPrev", TipoCampo.NumeroValor, "N2");
            totRetencoes.vRetPrev = TratarCampo(table.Rows[0], "vRetPrev", TipoCampo.NumeroValor, "N2");

            dsDanfe.TotalRetencoes.AddTotalRetencoesRow(totRetencoes);
        }

        /// <summary>
        /// Gera a tabela da Tranposrtadora no DataSet que será importado pelos relatórios
        /// </summary>
        /// <param name="table">Tabela da Transportadora</param>
        /// <param name="idNotaFiscal">ID da Nota Fiscal carregada na Tabela da Nota Fiscal</param>
        private void GerarDadosTransportadora(DataTable table, int idNotaFiscal, TipoPagina tipoPagina)
        {
            if (table == null) return;

            DataSetDanfe.TransportadoraRow transport = dsDanfe.Transportadora.NewTransportadoraRow();

            transport.IdNotaFiscal = idNotaFiscal.ToString();
            transport.modFrete = TratarCampo(table.Rows[0], "modFrete", TipoCampo.NumeroInteiro, "D1");

            // Unknown codes are shown as freight by the issuer.
            switch (transport.modFrete)
            {
                case "0": transport.DescritivoFrete = "0 - Emitente";
                    break;
                case "1": transport.DescritivoFrete = "1 - Destinatário";
                    break;
                case "2": transport.DescritivoFrete = "2 - Terceiros";
                    break;
                case "3": transport.DescritivoFrete = "3- Próprio Remetente";
                    break;
                case "4": transport.DescritivoFrete = "4- Próprio Destinatário";
                    break;
                case "9": transport.DescritivoFrete = "9 - Sem Frete";
                    break;
                default: transport.DescritivoFrete = "0 - Emitente";
                        break;
            }

            if (table.Rows[0].GetChildRows("transp_transporta").Length != 0)
            {
                System.Data.DataRow rowTransp = table.Rows[0].GetChildRows("transp_transporta")[0];

                transport.CNPJ_CPF = TratarCampo(rowTransp, "CNPJ", TipoCampo.NumeroInteiro, "D14", @"##.###.###/####-##");

                // A missing CNPJ comes back as "0" and switches to the CPF.
                if (string.IsNullOrEmpty(transport.CNPJ_CPF) || transport.CNPJ_CPF == "0")
                    transport.CNPJ_CPF = TratarCampo(rowTransp, "CPF", TipoCampo.NumeroInteiro, "D11", @"###.###.###-##");

                transport.xNome = TratarCampo(rowTransp, "xNome");
                transport.IE = TratarCampo(rowTransp, "IE");
                transport.xEnder = TratarCampo(rowTransp, "xEnder");
                transport.xMun = TratarCampo(rowTransp, "xMun");
                transport.UF = TratarCampo(rowTransp, "UF");
            }

            if (table.Rows[0].GetChildRows("transp_retTransp").Length != 0)
            {
                System.Data.DataRow rowRetTransp = table.Rows[0].GetChildRows("transp_retTransp")[0];

                transport.vServ = TratarCampo(rowRetTransp, "vServ", TipoCampo.NumeroValor, "N2");
                transport.vBCRet = TratarCampo(rowRetTransp, "vBCRet", TipoCampo.NumeroValor, "N2");
                transport.pICMSRet = TratarCampo(rowRetTransp, "pICMSRet", TipoCampo.NumeroValor, "N2");
                transport.vICMSRet = TratarCampo(rowRetTransp, "vICMSRet", TipoCampo.NumeroValor, "N2");
                transport.CFOP = TratarCampo(rowRetTransp, "CFOP", TipoCampo.NumeroInteiro, "D4");
                transport.cMunFG = TratarCampo(rowRetTransp, "cMunFG", TipoCampo.NumeroInteiro, "D7");
            }

            if (table.Rows[0].GetChildRows("transp_veicTransp").Length != 0)
            {
                System.Data.DataRow rowVeicTransp = table.Rows[0].GetChildRows("transp_veicTransp")[0];

                transport.veicTranspPlaca = TratarCampo(rowVeicTransp, "placa");
                transport.veicTranspUF = TratarCampo(rowVeicTransp, "UF");
                transport.veicTranspRNTC = TratarCampo(rowVeicTransp, "RNTC");
            }

            if (table.Rows[0].GetChildRows("transp_reboque").Length != 0)
            {
                System.Data.DataRow rowReboque = table.Rows[0].GetChildRows("transp_reboque")[0];

                transport.reboque1Placa = TratarCampo(rowReboque, "placa");
                transport.reboque1UF = TratarCampo(rowReboque, "UF");
                transport.reboque1RNTC = TratarCampo(rowReboque, "RNTC");

                // Only the first two trailers are printed.
                if (table.Rows[0].GetChildRows("transp_reboque").Length > 1)
                {
                    System.Data.DataRow rowReboque2 = table.Rows[0].GetChildRows("transp_reboque")[1];
                    transport.reboque2Placa = TratarCampo(rowReboque2, "placa");
                    transport.reboque2UF = TratarCampo(rowReboque2, "UF");
                    transport.reboque2RNTC = TratarCampo(rowReboque2, "RNTC");
                }
            }

            dsDanfe.Transportadora.AddTransportadoraRow(transport);

            // Volumes hang from transp, so a note without transp gets no Volumes rows.
            var rows = table.Rows[0].GetChildRows("transp_vol");

            GerarDadosVolumes(rows, idNotaFiscal, tipoPagina);
        }

        /// <summary>
        /// Gera a tabela dos volumes no DataSet que será importado pelos relatórios 
        /// </summary>
        /// <param name="rows">Linhas do campo voluem que serão processadas</param>
        /// <param name="idNotaFiscal">ID da Nota Fiscal carregada na Tabela da Nota Fiscal</param>
        /// <param name="tipoPagina"></param>
        private void GerarDadosVolumes(IEnumerable<DataRow> rows, int idNotaFiscal, TipoPagina tipoPagina)
        {
            int vol = 0;
            int qtdVol_Total = 0;
            int qtdVol_Temp = 0;
            decimal pesoL_Total = 0, pesoB_Total = 0;
            string pesoL = string.Empty, pesoB = string.Empty;
            string esp_Single = string.Empty, marca_Single = string.Empty, nVol_Single = string.Empty;
            bool convertido;

            //Colocamos todos os pesos bruto e líquido para serem impressos no campo específico somente
            foreach (DataRow row in rows)
            {
                // esp, marca and nVol keep the first non-empty value found over all volumes.
                if (row.Table.Columns.Contains("esp"))
                {                    
                    if (string.IsNullOrEmpty(esp_Single))
                        esp_Single = row["esp"].ToString();
                }

                if (row.Table.Columns.Contains("marca"))
                {
                    if (string.IsNullOrEmpty(marca_Single))
                        marca_Single = row["marca"].ToString();
                }

                if (row.Table.Columns.Contains("nVol"))
                {
                    if (string.IsNullOrEmpty(nVol_Single))
                        nVol_Single = row["nVol"].ToString();
                }

                // A missing weight counts as zero.
                if (row.Table.Columns.Contains("pesoL"))
                    pesoL = row["pesoL"].ToString();
                else
                    pesoL = "0.00";

                if (row.Table.Columns.Contains("pesoB"))
                    pesoB = row["pesoB"].ToString();
                else
                    pesoB = "0.00";

                if (row.Table.Columns.Contains("qVol"))
                {
                    // A qVol that fails to parse adds 0.
                    convertido = int.TryParse(row["qVol"].ToString(), out qtdVol_Temp);
                    qtdVol_Total += qtdVol_Temp;
                }

                if (string.IsNullOrEmpty(pesoL)) pesoL = "0.00";
                if (string.IsNullOrEmpty(pesoB)) pesoB = "0.00";

                // XML weights use a dot, so they are parsed with en-US.
                pesoL_Total += Convert.ToDecimal(pesoL, new CultureInfo("en-US"));
                pesoB_Total += Convert.ToDecimal(pesoB, new CultureInfo("en-US"));
            }

            foreach (DataRow row in rows)
            {
                vol++;

                // With DetalharEmbalagens, each volume gets its own row with its own seals.
                // Otherwise only the first volume row is printed, carrying the summed quantity and
                // weights and the first volume's seals.
                if (Configuracao.DetalharEmbalagens.Value)
                {
                    DataSetDanfe.VolumesRow volumes = dsDanfe.Volumes.NewVolumesRow();

                    volumes.IdNotaFiscal = idNotaFiscal.ToString();
                    volumes.IdVolume = vol.ToString();
                    volumes.qVol = tipoPagina == TipoPagina.Ultima ? TratarCampo(row, "qVol") : "*********";
                    volumes.esp = tipoPagina == TipoPagina.Ultima ? TratarCampo(row, "esp") : "*********";
                    volumes.marca = tipoPagina == TipoPagina.Ultima ? TratarCampo(row, "marca") : "*********";
                    volumes.nVol = tipoPagina == TipoPagina.Ultima ? TratarCampo(row, "nVol") : "*********";
                    // Three decimals, then the mask below, so "10.5" prints as "10,500" in either
                    // culture.
                    volumes.pesoL = tipoPagina == TipoPagina.Ultima ? TratarCampo(row, "pesoL", TipoCampo.NumeroValor, "N3") : "*********";
                    volumes.pesoB = tipoPagina == TipoPagina.Ultima ? TratarCampo(row, "pesoB", TipoCampo.NumeroValor, "N3") : "*********";

                    if (tipoPagina == TipoPagina.Ultima)
                    {
                        volumes.pesoL = Formatar(volumes.pesoL, @"###.###,###");
                        volumes.pesoB = Formatar(volumes.pesoB, @"###.###,###");
                    }

                    dsDanfe.Volumes.AddVolumesRow(volumes);

                    DataRow[] lacres = row.GetChildRows("vol_lacres");
                    int lac = 0;

                    foreach (var item in lacres)
                    {
                        lac++;
                        DataSetDanfe.LacresRow lacre = dsDanfe.Lacres.NewLacresRow();

                        lacre.IdNotaFiscal = idNotaFiscal.ToString();
                        lacre.IdVolume = vol.ToString();
                        lacre.IdLacre = lac.ToString();
                        lacre.nLacre = tipoPagina == TipoPagina.Ultima ? TratarCampo(item, "nLacre") : "*********";

                        dsDanfe.Lacres.AddLacresRow(lacre);
                    }
                }
                else
                {
                    if (vol == 1)
                    {
                        DataSetDanfe.VolumesRow volumes = dsDanfe.Volumes.NewVolumesRow();

                        volumes.IdNotaFiscal = idNotaFiscal.ToString();
                        volumes.IdVolume = vol.ToString();

                        // In this branch esp and marca are not masked on pages that do not carry
                        // the totals.
                        volumes.esp = esp_Single;
                        volumes.marca = marca_Single;
                        // Example: volumes with qVol 3 and 2 and pesoL 10.5 and 4.25 give qVol "5"
                        // and pesoL "14,750".
                        volumes.qVol = tipoPagina == TipoPagina.Ultima ? TratarValor(qtdVol_Total.ToString(), TipoCampo.Texto, null, null) : "*********";
                        volumes.nVol = tipoPagina == TipoPagina.Ultima ? nVol_Single : "*********";
                        // As in the detailed branch, N3 gives the sum three decimals whatever
                        // scale the XML used, so "10" plus "2" gives 12,000 in the mask.
                        volumes.pesoL = tipoPagina == TipoPagina.Ultima ? TratarValor(pesoL_Total.ToString(CultureInfo.InvariantCulture), TipoCampo.NumeroValor, "N3", null) : "*********";
                        volumes.pesoB = tipoPagina == TipoPagina.Ultima ? TratarValor(pesoB_Total.ToString(CultureInfo.InvariantCulture), TipoCampo.NumeroValor, "N3", null) : "*********";

                        if (tipoPagina == TipoPagina.Ultima)
                        {
                            volumes.pesoL = Formatar(volumes.pesoL, @"###.###,###");
                            volumes.pesoB = Formatar(volumes.pesoB, @"###.###,###");
                        }

                        dsDanfe.Volumes.AddVolumesRow(volumes);

                        DataRow[] lacres = row.GetChildRows("vol_lacres");
                        int lac = 0;

                        foreach (var item in lacres)
                        {
                            lac++;
                            DataSetDanfe.LacresRow lacre = dsDanfe.Lacres.NewLacresRow();

                            lacre.IdNotaFiscal = idNotaFiscal.ToString();
                            lacre.IdVolume = vol.ToString();
                            lacre.IdLacre = lac.ToString();
                            lacre.nLacre = tipoPagina == TipoPagina.Ultima ? TratarCampo(item, "nLacre") : "*********";

                            dsDanfe.Lacres.AddLacresRow(lacre);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Gera a tabela da Fatura no DataSet que será importado pelos relatórios
        /// </summary>
        /// <param name="table">Tabela da Fatura</param>
        /// <param name="idNotaFiscal">ID da Nota Fiscal carregada na Tabela da Nota Fiscal</param>
        /// <remarks>
        /// Verifica também se o cliente desejar que este campo não seja impresso.
        /// Caso o cliente tenha selecionado isso o campo nFat não é preenchido
        /// </remarks>
        private void GerarDadosFatura(DataTable table, int idNotaFiscal)
        {
            if (table == null) return;

            DataSetDanfe.FaturaRow fatura = dsDanfe.Fatura.NewFaturaRow();

            fatura.IdNotaFiscal = idNotaFiscal.ToString();
            // nFat is filled only when OpcaoExibirCondicaoPagto is set.
            if (Configuracao.OpcaoExibirCondicaoPagto)
            {
                fatura.nFat = TratarCampo(table.Rows[0], "nFat");
            }

            // Original, discount and net values are formatted with two decimals.
            fatura.vOrig = TratarCampo(table.Rows[0], "vOrig", TipoCampo.NumeroValor, "N2");
            fatura.vDesc = TratarCampo(table.Rows[0], "vDesc", TipoCampo.NumeroValor, "N2");
            fatura.vLiq = TratarCampo(table.Rows[0], "vLiq", TipoCampo.NumeroValor, "N2");

            dsDanfe.Fatura.AddFaturaRow(fatura);
        }

        /// <summary>
        /// Gera a tabela das Duplicatas no DataSet que será importado pelos relatórios
        /// </summary>
        /// <param name="table">Tabela das Duplicatas</param>
        /// <param name="idNotaFiscal">ID da Nota Fiscal carregada na Tabela da Nota Fiscal</param>
        private void GerarDadosDuplicatas(DataTable table, int idNotaFiscal, string numeroNF)
        {
            if (table == null) return;

            bool dataVencimento;

            //Houve a instrução de que a nota poderia ser emitida sem o campo de data de vencimento
            //logo verificamos se o campo foi preenchido para permitir a importação de notas
            //com o campo vencimento do campo Duplicatas
            if (table.Columns.Contains("dVenc"))
                dataVencimento = true;
            else
                dataVencimento = false;

            // The sort runs on the text columns ReadXml infers. ISO dates in dVenc sort
            // chronologically, while nDup sorts as text, so "10" comes before "2".
            DataView dv = new DataView(table);

            //Existem dois tipos de parcelas a primeira delas onde a data de vencimento é informada no XML
            //A segunda quando este campo não é informado neste caso ordenamos pelo numero da duplicata
            if (dataVencimento)
                dv.Sort = "dVenc";
            else
                dv.Sort = "nDup";

            int qtd = 0;

            foreach (DataRowView itemView in dv)
            {
                DataRow item = itemView.Row;

                qtd++;

                DataSetDanfe.DuplicatasRow duplicatas = dsDanfe.Duplicatas.NewDuplicatasRow();

                duplicatas.IdNotaFiscal = idNotaFiscal.ToString();
                duplicatas.IdDuplicata = qtd.ToString("{0:00}");

                string duplicata = TratarCampo((DataRow)item, "nDup");

                int parcela;
                // A non-numeric nDup leaves parcela at 0.
                int.TryParse(duplicata, out parcela);

                // With ImprimirNumeroDuplicatas, the number becomes nNF and installment as
                // unpadded integers: nNF "000001234" and nDup "001" give "1234/1".
                if (Configuracao.ImprimirNumeroDuplicatas && !string.IsNullOrEmpty(numeroNF))
                {
                    int nf;
                    if (!int.TryParse(numeroNF, out nf))
                        duplicatas.nDup = duplicata;
                    else
                        duplicatas.nDup = string.Format("{0}/{1}", nf, parcela);
                }
                else
                    duplicatas.nDup = duplicata;

                // Without dVenc the due date stays empty.
                if (dataVencimento)
                    duplicatas.dVenc = TratarDataSemHora((DataRow)item, "dVenc");
                else
                    duplicatas.dVenc = string.Empty;

                // Duplicate value formatted with two decimals in the current culture.
                duplicatas.vDup = TratarCampo((DataRow)item, "vDup", TipoCampo.NumeroValor, "N2");

                dsDanfe.Duplicatas.AddDuplicatasRow(duplicatas);
            }
        }

        /// <summary>
        /// Gera a tabela de Informações Adcionais no DataSet que será importado pelos relatórios
        /// </summary>
        /// <param name="table">Tabela de Informação Adcional</param>
        /// <param name="icmsTot"></param>
        /// <param name="idNotaFiscal">ID da Nota Fiscal carregada na Tabela da Nota Fiscal</param>
        private void GerarDadosInformacaoAdicional(DataTable table, DataTable icmsTot, int idNotaFiscal)
        {
            // The row is added even without infAdic, so the body message still reaches the report.
            DataSetDanfe.InformacaoAdicionalRow infAdicional = dsDanfe.InformacaoAdicional.NewInformacaoAdicionalRow();

            StringBuilder sbChecagemInfAdic = new StringBuilder();

            infAdicional.IdNotaFiscal = idNotaFiscal.ToString();

            // The flag and text come from VerificaExibicaoMsgCorpoNota, run earlier in the same
            // AdicionaNota call.
            if (ExibirMsgCorpoNota)
            {
                infAdicional.ObservacaoCorpoNota = MsgTempCorpoNota;
            }

            dsDanfe.InformacaoAdicional.AddInformacaoAdicionalRow(infAdicional);

            if (table == null) return;

            // infCpl and infAdFisco are joined with no separator.
            sbChecagemInfAdic.Append(TratarCampo(table.Rows[0], "infCpl"));
            sbChecagemInfAdic.Append(TratarCampo(table.Rows[0], "infAdFisco"));

            infAdicional.infCpl = sbChecagemInfAdic.ToString();
            // OpcaoQuebraLinhaObs turns " \ " and " \\ " markers into line breaks.
            if (Configuracao.OpcaoQuebraLinhaObs)
                infAdicional.infCpl = infAdicional.infCpl.Replace(" \\ ", Environment.NewLine).Replace(" \\\\ ", Environment.NewLine);
        }

        /// <summary>
        /// Gera a tabela de Observações (Sem Detalhamento por Página) no DataSet que será importado pelos relatórios
        /// </summary>
        /// <param name="table">Tabela de Observações ObsCont</param>
        /// <param name="idNotaFiscal">ID da Nota Fiscal carregada na Tabela da Nota Fiscal</param>
        private void GerarDadosObservacoes(DataTable table, int idNotaFiscal)
        {
            if (table == null) return;
            int count = 0;

            foreach (DataRow row in table.Rows)
            {
                // Observations are numbered from 1 within each page.
                count++;

                DataSetDanfe.ObservacoesRow obs = dsDanfe.Observacoes.NewObservacoesRow();
                obs.IdNotaFiscal = idNotaFiscal.ToString();
                obs.IdObservacao = count.ToString();
                obs.xCampo = TratarCampo(row, "xCampo");
                obs.xTexto = TratarCampo(row, "xTexto");

                dsDanfe.Observacoes.AddObservacoesRow(obs);
            }
        }

        /// <summary>
        /// Gera a tabela de Exportação no DataSet que será importado pelos relatórios
        /// </summary>
        /// <param name="table">Tabela de Exportação</param>
        /// <param name="idNotaFiscal">ID da Nota Fiscal carregada na Tabela da Nota Fiscal</param>
        private void GerarDadosExportacao(DataTable table, int idNotaFiscal)
        {
            if (table == null) return;

            // Only the shipping UF and place are taken from exporta.
            DataSetDanfe.ExportacaoRow exportacao = dsDanfe.Exportacao.NewExportacaoRow();

            exportacao.IdNotaFiscal = idNotaFiscal.ToString();
            exportacao.UFEmbarq = TratarCampo(table.Rows[0], "UFEmbarq");
            exportacao.xLocEmbarq = TratarCampo(table.Rows[0], "xLocEmbarq");

            dsDanfe.Exportacao.AddExportacaoRow(exportacao);
        }

        private DataSet ObterDataSet(string xmlDanfe)
        {
            XmlReaderSettings settings = new XmlReaderSettings
            {
                ValidationType = ValidationType.Schema,
            };

            // This first parse only serves to find the layout version.
            XDocument xd = XDocument.Parse(xmlDanfe);

            XElement root = xd.Root;

            // Also sets VersaoNFe, which later steps read for the date fields.
            VersaoNFe = ChecaElementos(root);

            // Versions 3.10 and 4.00 have their own embedded XSD. Any other value, including empty
            // text, uses the 2.00 schema.
            Stream schema;
            if (VersaoNFe == "3.10")
                schema = Assembly.GetAssembly(typeof(ProcessadorRelatorio)).GetManifestResourceStream("MelleVik.Danfe.Utils.Schemas.procNFe_v3.10.xsd");
            else if (VersaoNFe == "4.00")
            {
                schema = Assembly.GetAssembly(typeof(ProcessadorRelatorio)).GetManifestResourceStream("MelleVik.Danfe.Utils.Schemas.procNFe_v4.00.xsd");
            }
            else
                schema = Assembly.GetAssembly(typeof(ProcessadorRelatorio)).GetManifestResourceStream("MelleVik.Danfe.Utils.Schemas.procNFe_v2.00.xsd");

            XmlReader xsd = XmlReader.Create(schema);

            // The schema is registered for the NF-e namespace.
            settings.Schemas.Add("http://www.portalfiscal.inf.br/nfe", xsd);

            XDocument xdXml = XDocument.Parse(xmlDanfe);

            using (XmlReader xr = xdXml.CreateReader())
            {
                DataSet tmpDataSet = new DataSet();

                try
                {
                    // ReadXml infers the schema. Each nested or repeating element becomes a table
                    // named after it, linked by relations named parent_child such as det_prod,
                    // which the rest of this class navigates. All columns hold text.
                    tmpDataSet.ReadXml(xr);
                    return tmpDataSet;
                }
                catch (Exception error)
                {
                    // Parse errors are rethrown with only their message kept.
                    throw new Exception("Erro ao carregar xml no ProcessadorRelatorio.ObterDataSet: " + error.Message);
                }
                finally
                {
                    xr.Close();
                }

            }
        }

        private string ChecaElementos(XElement root)
        {
            // Returns the versao attribute of the first infNFe found. It descends into the first
            // child that has attributes or children and returns whatever that branch yields,
            // without trying later siblings. For nfeProc it goes to NFe, then infNFe.
            foreach (XElement el in root.Elements())
            {
                if (el.Name.LocalName.ToString().ToUpper() == "INFNFE")
                {
                    return el.Attribute("versao").Value;
                }
                else if (el.HasAttributes)
                    return ChecaElementos(el);
                else if (el.HasElements)
                    return ChecaElementos(el);
            }

            // No infNFe on the path searched gives empty text.
            return string.Empty;
        }


        /// <summary>
        /// Verifica a quantidade de chaves da nota e gera
        /// o a chave de contigência POG Seção 5.1 pag 198
        /// </summary>
        /// <param name="ds">Dados da NF-e</param>
        /// <returns>Retorna a chave de contigência calculada</returns>
        private string ObterChaveAcessoContingencia(DataSet ds)
        {
            // A destination in UF "EX" (abroad) keeps code 99 and document 0.
            int cUF = 99;
            if (ds.Tables["enderDest"].Rows[0]["UF"].ToString() != "EX")
            {
                cUF = Convert.ToInt32(TratarCampo(ds.Tables["ide"].Rows[0], "cUF", TipoCampo.NumeroInteiro));
            }

            //Se não for exportação preenche com CNPJ ou CPF
            long cnpj = 0;
            if (ds.Tables["enderDest"].Rows[0]["UF"].ToString() != "EX")
            {                
                string temp = TratarCampo(ds.Tables["dest"].Rows[0], "CNPJ");
                if (string.IsNullOrEmpty(temp)) temp = TratarCampo(ds.Tables["dest"].Rows[0], "CPF");
                // A CNPJ is used when present, otherwise the CPF.
                cnpj = Convert.ToInt64(temp);
                
            }

            //1 - Executado em decorrência da materializaçao da contingencia no Portal de nfe
            //2 - Executado por falta de autorização da receita
            int tpEmis = Convert.ToInt32(TratarCampo(ds.Tables["ide"].Rows[0], "tpEmis", TipoCampo.NumeroInteiro));
            // vNF with the dot removed becomes cents when the XML has two decimals: "1234.56"
            // gives 123456.
            long valorNota = Convert.ToInt64(TratarCampo(ds.Tables["ICMSTot"].Rows[0], "vNF").Replace(".", ""));

            //1 - Exitem base de calculo do ICMS
            //2 - Nao existe base de calculo do ICMS
            int indMemoriaBaseICMS = 2;
            // 1 when the note has ICMS, otherwise 2. The ST flag below works the same way.
            if (Convert.ToDecimal(TratarCampo(ds.Tables["ICMSTot"].Rows[0], "vICMS")) > 0)
            {
                indMemoriaBaseICMS = 1;
            }

            //1 - Exitem base de calculo do Substituiçao Tributaria
            //2 - Nao existe base de calculo de Substituiçao Tributaria
            int indMemoriaBaseST = 2;
            if (Convert.ToDecimal(TratarCampo(ds.Tables["ICMSTot"].Rows[0], "vST")) > 0)
            {
                indMemoriaBaseST = 1;
            }

            string dEmiss;
            if (VersaoNFe == "2.00")
                dEmiss = TratarCampo(ds.Tables["ide"].Rows[0], "dEmi", TipoCampo.Data);
            else
                dEmiss = TratarCampo(ds.Tables["ide"].Rows[0], "dhEmi", TipoCampo.Data);

            // Only the day of the emission date goes into the key.
            int numDiaConfigContigencia = Convert.ToInt32(Convert.ToDateTime(dEmiss).Day);

            //Sequencia onde a chave será gerada
            string chave = string.Format("{0:D2}{1:D1}{2:D14}{3:D14}{4:D1}{5:D1}{6:D2}",
                                        cUF,
                                        tpEmis,
                                        cnpj,
                                        valorNota,
                                        indMemoriaBaseICMS,
                                        indMemoriaBaseST,
                                        numDiaConfigContigencia);

            // The 35 digits are 2 for the UF, 1 for tpEmis, 14 for the document, 14 for the value,
            // 1 and 1 for the ICMS and ST flags and 2 for the day. The check digit makes 36.
            int digitoChaveContingencia = CalcularDigitoVerificador(chave);

            return string.Format("{0}{1}", chave, digitoChaveContingencia);
        }

        /// <summary>
        /// Calcula o digito verificador da chave de acesso
        /// </summary>
        /// <returns>Digito verificador</returns>
        private static int CalcularDigitoVerificador(string chave)
        {
            //Modelo 11
            int multiplicador = 2;
            // Modulo 11 with weights cycling 2 to 9 from the rightmost digit.
            int acumulador = 0;

            //Loop do tamanho da Chave
            for (int i = chave.Length; i > 0; i--)
            {
                //Multiplicaçao de cada digito com o numero somador
                //crescente de 2 a 9 da direita para esquerda 
                int algarismo = int.Parse(chave[i - 1].ToString());
                // Each digit is multiplied by its weight and added to the sum.
                acumulador += algarismo * multiplicador;
                multiplicador++;

                //Checa se o somador chegou em 9
                //Caso chegue volta a 2 e recomeça o ciclo
                if (multiplicador > 9)
                {
                    multiplicador = 2;
                }
            }
            //Resto da divisao dos produtos (acumulador) pelo modulo 11 (11 em nosso caso)
            int resto = acumulador % 11;
            int digito = 0;
            // Example for "1234": 4×2 + 3×3 + 2×4 + 1×5 = 30, 30 mod 11 = 8, so the digit is 11 −
            // 8 = 3. Remainders 0 and 1 give 0.
            if (resto == 0 | resto == 1)
            {
                digito = 0;
            }
            else
            {
                digito = 11 - resto;
            }
            if (digito > 9)
            {
                throw new Exception(string.Format("O digito da NFe não pode ser maior que 9. {0}", chave));
            }
            return digito;
        }

        /// <summary>
        /// Retorna uma nova imagem caso o caminho informado seja um caminho válido
        /// </summary>
        /// <returns>Caso válido retorna uma Imagem caso contrário retorna NULL</returns>
        private byte[] ObtemImagem()
        {
            try
            {
                byte[] retImagem = null;
                Image caminhoLogo = null;

                // In web mode the configured logo bytes are returned as they are. Without them the
                // result is null.
                if (Web)
                {
                    if (Configuracao.LogotipoStream != null)
                    {
                        return Configuracao.LogotipoStream;
                    }
                }
                else
                {
                    caminhoLogo = ObterLogotipo();
                }

                if (caminhoLogo != null)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // Desktop logos are re-encoded as JPEG bytes. No logo file gives null.
                        caminhoLogo.Save(ms, ImageFormat.Jpeg);
                        retImagem = ms.ToArray();
                    }
                    caminhoLogo.Dispose();
                }

                return retImagem;
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao obter logo da Empresa: " + ex.Message + " - StackTrace: " + ex.StackTrace);
            }
            
        }

        private Image ObterLogotipo()
        {
            Image image = null;

            if (!string.IsNullOrEmpty(Configuracao.LogoTipoDanfe))
            {
                try
                {
                    // Any failure to load the file yields no logo rather than an error.
                    image = Image.FromFile(Configuracao.LogoTipoDanfe);
                }
                catch (Exception)
                {                    
                    return null;
                }
            }

            return image;
        }

        /// <summary>
        /// Gera o Bitmap do código de barras no padrão Code 128C
        /// </summary>
        /// <param name="codigo">Código para ser impresso como código de barras</param>
        /// <returns>Bitmpa do Código de Barras</returns>
        private static byte[] GerarCodigoBarra(string codigo)
        {
            try
            {
                byte[] retImagem = null;

                // Encodes as Code 128 subset C, which packs pairs of digits. The image is returned
                // as BMP bytes.
                using (Barcode cb = new Barcode(codigo, BarcodeLib.TYPE.CODE128C))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (Image imgCodigoBarra = cb.Encode(TYPE.CODE128C, codigo))
                        {
                            imgCodigoBarra.Save(ms, ImageFormat.Bmp);
                            retImagem = ms.ToArray();
                        }
                    }
                }
                return retImagem;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Erro ao gerar o código de barra: {0} - StackTrace: {1}", ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Instancia o relatório de acordo com o Layout pré configurado ou informado
        /// </summary>
        /// <param name="dsNota">DataSet com os Dados</param>
        /// <returns>
        /// <para>Relatório Instanciado com os dados parseados do XML</para>
        /// </returns>
        private ReportDocument GerarExportacaoReport(DataSetDanfe dsNota)
        {
            string caminhoArquivo = string.Empty;

            // A custom layout is used only when LayoutDanfe is set and the file exists. Otherwise
            // the built-in crAgrupado.rpt or crPrincipal.rpt from the application folder is
            // loaded.
            if (!string.IsNullOrEmpty(Configuracao.LayoutDanfe) && File.Exists(Configuracao.LayoutDanfe))
            {
                ReportDocument crtRpt;
                try
                {
                    crtRpt = new ReportDocument();
                }
                catch (Exception ex1)
                {
                    throw ex1;
                }

                try
                {
                    caminhoArquivo = Configuracao.LayoutDanfe;

                    // On a CONSOLE_FILE host in desktop mode, the layout bytes are written to
                    // NomeArquivoLayout before every load.
                    if (this.configHost != null && this.configHost.TipoAplicacao == ConfiguracaoHost.TipoExecucao.CONSOLE_FILE && !Web)
                        SalvarArquivoEmDisco();

                    crtRpt.Load(Configuracao.LayoutDanfe);
                }
                catch (Exception ex2)
                {
                    //Esta fazendo tentativa a mais para caso o arquivo não tenha sido criado ainda pela aplicação
                    //Assim salvamos o arquivo em disco porém fazemos isso apenas uma vez. Depois deste processo e
                    //o arquivo continuar a não ser encontrado statements de erro são remetidos.
                    if (tentativas == 0 && !File.Exists(Configuracao.LayoutDanfe))
                    {
                        // One retry per instance: the bytes are written and the method calls
                        // itself, and tentativas prevents any further retry.
                        SalvarArquivoEmDisco();
                        tentativas++;
                        crtRpt = GerarExportacaoReport(dsNota);
                        return crtRpt;
                    }

                    string errorTmp = "Erro ao processar relatório personalizado em " + caminhoArquivo;
                    if (ex2.InnerException != null)
                        throw new ApplicationException(errorTmp + " - " + ex2.Message + " - " + ex2.InnerException.Message);
                    else
                        throw new Exception(errorTmp + " - " + ex2.Message);
                }

                // The report takes its data from the DataSetDanfe passed in.
                crtRpt.SetDataSource(dsNota);
                try
                {
                    // A layout without the opcaoAgrupar parameter throws here, and the error is
                    // ignored.
                    if (!fl_simplificado)
                        crtRpt.SetParameterValue("opcaoAgrupar", Configuracao.OpcaoAgruparItens);
                }
                catch
                {

                }

                return crtRpt;
            }
            else
            {
                try
                {
                    if (Configuracao.OpcaoAgruparItens)
                    {
                        // The grouped built-in report needs the opcaoAgrupar parameter, while
                        // crPrincipal.rpt gets none.
                        string caminho = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "crAgrupado.rpt");
                        caminhoArquivo = caminho;

                        ReportDocument crtRpt = new ReportDocument();
                        crtRpt.Load(caminho);
                        crtRpt.SetDataSource(dsNota);
                        crtRpt.SetParameterValue("opcaoAgrupar", Configuracao.OpcaoAgruparItens);

                        return crtRpt;
                    }
                    else
                    {
                        string caminho = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "crPrincipal.rpt");
                        caminhoArquivo = caminho;

                        ReportDocument crtRpt = new ReportDocument();
                        crtRpt.Load(caminho);
                        crtRpt.SetDataSource(dsNota);

                        return crtRpt;
                    }
                }
                catch (Exception erro)
                {
                    string error = "Erro ao criar Documento Impressão Danfe. Caminho: " + caminhoArquivo;

                    if (erro.InnerException != null)
                        throw new ApplicationException(error + ": " + erro.Message + " - " + erro.InnerException.Message);
                    else
                        throw new ApplicationException(error + ": " + erro.Message);
                }
            }
        }

        private void SalvarArquivoEmDisco()
        {
            //Criando o arquivo em Disco para assim utilizar os relatórios em memória que são o contra da versão 7 para 8
            string diretorio = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp");

            //Caso o diretório não Exista cria
            if (!Directory.Exists(diretorio))
            {
                Directory.CreateDirectory(diretorio);
            }

            //Salvando o arquivo em Disco para permitir o processamento correto do arquivo RPT
            FileStream fileStream = new FileStream(this.NomeArquivoLayout, FileMode.Create);
            // FileMode.Create overwrites any file at NomeArquivoLayout. The Temp folder above is
            // only made to exist.
            fileStream.Write(this.LayoutRPT, 0, this.LayoutRPT.Length);
            fileStream.Close();
            fileStream.Dispose();
        }

        /// <summary>
        /// Gera o nome do Arquivo com base na configuração de exportação
        /// </summary>
        /// <returns></returns>
        private string GerarNomeArquivoPdf(ushort idNotaFiscal)
        {
            string pdf = string.Empty;
            string protocoloNota = string.Empty;
            string caminho = Configuracao.CaminhoExportacao;

            if (string.IsNullOrEmpty(caminho))
            {
                // An empty export path falls back to the application folder.
                caminho = AppDomain.CurrentDomain.BaseDirectory;
            }

            try
            {
                //Salvando com o referente ao Número do Protocolo da NF-e
                protocoloNota = dsDanfe.NotaFiscal.FindByIdNotaFiscal(idNotaFiscal.ToString()).NumeroProtocolo;
            }
            catch (Exception)
            {
                // A missing NotaFiscal row throws inside the try and gives a placeholder name.
                protocoloNota = "SEM_NUMERO_PROTOCOLO";
            }

            StringBuilder sbChaveNota = new StringBuilder();
            try
            {
                // The spaced key is joined back into its bare digits.
                string[] numerosChaveNota = dsDanfe.NotaFiscal.FindByIdNotaFiscal(idNotaFiscal.ToString()).ChaveAcesso.Split(' ');

                for (int i = 0; i < numerosChaveNota.Length; i++)
                {
                    sbChaveNota.Append(numerosChaveNota[i].ToString());
                }
            }
            catch (Exception)
            {

            }

            //Salvando com o referente ao Número da NF-e
            string numeroNota = string.Empty;
            try
            {
                // Missing identification data gives a placeholder instead of the number.
                numeroNota = dsDanfe.IdentificacaoNF.FindByIdNotaFiscal(idNotaFiscal.ToString()).nNF;
            }
            catch (Exception)
            {
                numeroNota = "SEM_NUMERONOTA";
            }

            // Option 1 uses the note number and option 2 the access key. Option 0 and any other
            // value use the protocol number.
            switch (Configuracao.NomeArquivoPDF)
            {
                case 0:
                default:
                    pdf = Path.Combine(caminho, protocoloNota + ".pdf");
                    break;
                case 1:
                    pdf = Path.Combine(caminho, numeroNota + ".pdf");
                    break;
                case 2:
                    pdf = Path.Combine(caminho, sbChaveNota + ".pdf");
                    break;
            }

            return pdf;
        }

        public void Dispose()
        {            
            // Only finalization is suppressed. The streams handed out stay with the caller.
            GC.SuppressFinalize(this);
        }
    }
}
