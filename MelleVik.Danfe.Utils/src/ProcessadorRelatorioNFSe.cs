/*
 * Turns an NFS-e XML, an RPS XML or a pre-note XML into a PDF held in a stream. The three
 * processing entry points first clear the shared typed DataSet and the list of note ids. For an
 * NFS-e, the issuer's TipoSistema and VersaoNfse choose how the input is converted and which
 * ProcessarImpressao* routine reads it. The routines add rows to dsNFSeDanfe keyed by IdNotaFiscal
 * and register the ids they use. An export step then builds a per-id DataSet through CriarDataSet,
 * renders it with a Crystal Reports document and stores the PDF in NFSeStream or RPSStream.
 * Callers read that stream afterwards through GetDanfseStream or GetRpsStream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Danfe.Utils
{
    public partial class ProcessadorRelatorioNFSe : IDisposable
    {
        #region Atributos
        // Namespace comuns
        private const string xmlnsHost = "http://www.ixvinia.com.br/HostNFe";
        private const string textoAsterisco = "*********";
        // Dataset para geração do relatório
        private readonly DsDanfeNFSe dsNFSeDanfe;
        // Dados do emitente
        private Emitente UmEmitente;
        // Códigos de municípios
        private string MunicipioPrestador;
        /// <summary>
        /// Copied unchanged into each Servico row built by GerarDadosServicoGinfes.
        /// </summary>
        private string DescricaoTributacao;
        /// <summary>
        /// When non-empty, it replaces the municipality code read from the tomador address.
        /// </summary>
        private string MunicipioTomador;
        /// <summary>
        /// When non-empty, its trimmed value is appended to the tomador name. For example, "Cliente
        /// X" with " 42 " becomes "Cliente X - (42)".
        /// </summary>
        private string CodigoTomador;
        /// <summary>
        /// When non-empty, it replaces the service municipality code read from
        /// Servico/CodigoMunicipio.
        /// </summary>
        private string LocalPrestacao;
        private decimal ValorLiquidoNFSe;
        private string Discriminacao;
        private bool NFSeCancelada = false;
        /// <summary>
        /// Ids in the order CriarDataSet processes them. The Ginfes path adds one id per page it
        /// fills. Each entry point replaces the list with an empty one before processing.
        /// </summary>
        private List<int> ListaIdNotaFiscal;
        #endregion

        #region Dispose

        /// <summary>
        /// Only suppresses finalization. NFSeStream and RPSStream are not closed here, so callers
        /// who obtained them through the getters own them.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Propriedades

        /// <summary>
        /// Set by ProcessarNotaParaExportacao to the PDF of the last NFS-e or pre-note. It is null
        /// until such an export succeeds.
        /// </summary>
        private Stream NFSeStream { get; set; }
        /// <summary>
        /// Set by ProcessarRPSParaExportacao. It is kept apart from NFSeStream, so one instance can
        /// hold both PDFs.
        /// </summary>
        private Stream RPSStream { get; set; }

        /// <summary>
        /// Page-role flag shared between AdicionarNotaGinfes and GerarDadosServicoGinfes. It is
        /// Ultima while the earlier pages of a multipage note are built, and Normal for a single
        /// page and for the last page.
        /// </summary>
        private TipoPagina tipoPagina = TipoPagina.Normal;
        private int totalItensPorPagina = 18;

        #endregion

        #region Construtores

        /// <summary>
        /// ProcessarDanfeNFSe and ProcessarRPS read TipoSistema from the issuer, so it must be
        /// non-null. The DataSet is created once here and reused, being cleared on every call.
        /// </summary>
        public ProcessadorRelatorioNFSe(Emitente _emitente)
        {
            UmEmitente = _emitente;
            dsNFSeDanfe = new DsDanfeNFSe();
        }

        #endregion

        #region Processadores de Relatorios
        /// <summary>
        /// Processa o xml de acordo com as dependencias, retorna se ocorreu sucesso.
        /// </summary>
        /// <param name="_xmlNFSe">Arquivo XML de NFSe.</param>
        public bool ProcessarDanfeNFSe(string _xmlNFSe)
        {
            // Both resets happen before conversion so that rows and page ids from a previous call
            // on this instance do not leak into this report.
            ListaIdNotaFiscal = new List<int>();
            dsNFSeDanfe.Clear();

            try
            {
                string xmlConvertido = string.Empty;

                // First pass: it turns the raw input into the XML the print routine will read. The
                // IssNet case guarded by v100 is tested before the unguarded IssNet case.
                // GovDigital uses ObterXmlAutorizadoNovo, and every other system not listed uses
                // ObterXmlAutorizado.
                switch (UmEmitente.TipoSistema)
                {
                    case EnumTipoSistema.IssNet when UmEmitente.VersaoNfse == VersaoSchemaNfse.v100:
                        xmlConvertido = ObterXmlAutorizadoIssNetNacionalV101(_xmlNFSe);
                        break;

                    case EnumTipoSistema.IssNet:
                        xmlConvertido = ObterXmlAutorizadoIssNetV204(_xmlNFSe);
                        break;

                    default:
                        {
                            xmlConvertido = UmEmitente.TipoSistema == EnumTipoSistema.GovDigital ? ObterXmlAutorizadoNovo(_xmlNFSe) : ObterXmlAutorizado(_xmlNFSe);
                            break;
                        }
                }

                // A null conversion result stops processing here, so no print routine is given a
                // null string.
                if (xmlConvertido == null)
                    throw new ApplicationException("Xml da Nota não encontrado ou em formato inesperado. Xml Autorizado: " + xmlConvertido);

                // Second pass: it picks the print routine. Some routines receive both the raw
                // input and the converted XML, some only the converted XML, and EddyData only the
                // raw input. The guarded cases for IssDsf v204, Ginfes v204 and IssNet v100 come
                // before their unguarded cases. Sampli, SigCorporativo, Orleans, Invalido and any
                // unlisted value throw. Every branch either returns a routine's result or throws.
                switch (UmEmitente.TipoSistema)
                {
                    case EnumTipoSistema.GovDigital:
                        return ProcessarImpressaoGovDigital(xmlConvertido);

                    case EnumTipoSistema.IssDsf when UmEmitente.VersaoNfse == VersaoSchemaNfse.v204:
                        return ProcessarImpressaoDSFV204(_xmlNFSe, xmlConvertido);

                    case EnumTipoSistema.IssDsf:
                        return ProcessarImpressaoDSF(_xmlNFSe, xmlConvertido);

					case EnumTipoSistema.Betha:
						return ProcessarImpressaoBetha(_xmlNFSe, xmlConvertido);

					case EnumTipoSistema.SaoPaulo:
                        return ProcessarImpressaoSaoPaulo(_xmlNFSe, xmlConvertido);

                    case EnumTipoSistema.Sampli:
                    case EnumTipoSistema.SigCorporativo:
                    case EnumTipoSistema.Orleans:

                        throw new ApplicationException("Impressão não implementada para o Sistema: " + UmEmitente.TipoSistema);

                    case EnumTipoSistema.IssWeb:
                        return ProcessarImpressaoWebIssV202(xmlConvertido);

                    case EnumTipoSistema.Ginfes when UmEmitente.VersaoNfse == VersaoSchemaNfse.v204:
                        return ProcessarImpressaoGinfesV204(xmlConvertido);

                    case EnumTipoSistema.Ginfes:
                        return ProcessarImpressaoGinfes(xmlConvertido);

                    case EnumTipoSistema.Fiorilli:
                        return ProcessarImpressaoFiorilli(_xmlNFSe, xmlConvertido);

                    case EnumTipoSistema.EddyData:
                        return ProcessarImpressaoEddyData(_xmlNFSe);

                    case EnumTipoSistema.SmarAPD:
                        return ProcessarImpressaoSmarAPD(xmlConvertido);

                    case EnumTipoSistema.Publica:
                        return ProcessarImpressaoPublica(xmlConvertido);

                    case EnumTipoSistema.IssDsfGinfes:
                        return ProcessarImpressaoDSFGinfes(xmlConvertido);

                    case EnumTipoSistema.IssNet when UmEmitente.VersaoNfse == VersaoSchemaNfse.v100:
                        return ProcessarImpressaoIssNetV101(xmlConvertido, _xmlNFSe);

                    case EnumTipoSistema.IssNet:
                        return ProcessarImpressaoIssNetV204(xmlConvertido, _xmlNFSe);

                    case EnumTipoSistema.IssIntegra:
                        return ProcessarImpressaoIssIntegra(xmlConvertido);

                    case EnumTipoSistema.Transparencia:
                        return ProcessarImpressaoETransparencia(_xmlNFSe, xmlConvertido);

                    case EnumTipoSistema.Simpliss:
                        return ProcessarImpressaoSimpliss(xmlConvertido);

                    case EnumTipoSistema.SigIssWeb:
                        return ProcessarImpressaoSigIssWeb(xmlConvertido, _xmlNFSe);

                    case EnumTipoSistema.Giap:
                        return ProcessarImpressaoGiap(xmlConvertido, _xmlNFSe);

                    // IssDsf204 and NACIONAL share one routine. IssDsf204 is a separate enum value
                    // from IssDsf with VersaoNfse v204, which goes to ProcessarImpressaoDSFV204.
                    case EnumTipoSistema.IssDsf204:
                    case EnumTipoSistema.NACIONAL:
                        return ProcessarImpressaoNacional(xmlConvertido, _xmlNFSe);

					case EnumTipoSistema.Invalido:
                    default:
                        throw new ApplicationException(string.Format("Tipo de Sistema não encontrado: {0}", UmEmitente.TipoSistema));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Processa o xml de acordo com as dependencias, retorna se ocorreu sucesso.
        /// </summary>
        /// <param name="arquivoXML">Arquivo XML de NFSe.</param>
        public bool ProcessarRPS(string arquivoXML)
        {
            // Stays false unless ProcessarImpressaoRPSDSF sets it.
            var resultado = false;
            ListaIdNotaFiscal = new List<int>();
            dsNFSeDanfe.Clear();

            try
            {
                var xmlAutorizado = string.Empty;

                // Only IssDsf issuers can print an RPS. For any other system, xmlAutorizado stays
                // an empty string rather than null. It passes the null check below, and the else
                // branch then throws.
                if (UmEmitente.TipoSistema == EnumTipoSistema.IssDsf)
                    xmlAutorizado = ObterXmlAutorizado(arquivoXML);

                if (xmlAutorizado == null)
                    throw new ApplicationException("Xml do RPS não encontrado ou em formato inesperado. Xml RPS: " + xmlAutorizado);

                if (UmEmitente.TipoSistema == EnumTipoSistema.IssDsf)
                    resultado = ProcessarImpressaoRPSDSF(arquivoXML, xmlAutorizado);
                else
                    throw new ApplicationException("Impressão do RPS não implementada para o padrão: " + UmEmitente.TipoSistema);

                return resultado;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        #endregion

        /// <summary>
        /// Builds a preview from an unsent submission envelope rather than an authorized note. The
        /// path it walks is root, EnviarLoteRpsEnvio, LoteRps, ListaRps,
        /// InfDeclaracaoPrestacaoServico, all in the xmlnsHost namespace.
        /// </summary>
        public bool VisualizarPreNota(string arquivoXml)
        {
            ListaIdNotaFiscal = new List<int>();
            dsNFSeDanfe.Clear();
            try
            {
                var xDoc = XDocument.Parse(arquivoXml);

                XElement elRoot = xDoc.Root;
                // Each ?? throw makes its element mandatory, and the first one missing ends the
                // call with a message naming it. Ixvinia_Identificacao is only checked for
                // presence here.
                XElement elIxviniaIdent = elRoot.Element(XName.Get("Ixvinia_Identificacao", xmlnsHost)) ?? throw new ApplicationException("Não foi encontrado o elemento Ixvinia_Identificacao no xml enviado!");
                XElement elEnviarLoteRPS = elRoot.Element(XName.Get("EnviarLoteRpsEnvio", xmlnsHost)) ?? throw new ApplicationException("Não foi encontrado o elemento EnviarLoteRpsEnvio no xml enviado");
                XElement elLoteRPS = elEnviarLoteRPS.Element(XName.Get("LoteRps", xmlnsHost)) ?? throw new ApplicationException("Não foi encontrado o elemento LoteRps no xml enviado");
                XElement elListaRPS = elLoteRPS.Element(XName.Get("ListaRps", xmlnsHost)) ?? throw new ApplicationException("Não foi encontrado o elemento ListaRps no xml enviado");

                XElement elInfDecPrestacao = elListaRPS.Element(XName.Get("InfDeclaracaoPrestacaoServico", xmlnsHost)) ?? throw new ApplicationException("Não foi encontrado o elemento InfDeclaracaoPrestacaoServico no xml enviado");

                XElement elRPS = elInfDecPrestacao.Element(XName.Get("Rps", xmlnsHost));
                XElement elServico = elInfDecPrestacao.Element(XName.Get("Servico", xmlnsHost));
                XElement elPrestador = elInfDecPrestacao.Element(XName.Get("Prestador", xmlnsHost));
                XElement elTomador = elInfDecPrestacao.Element(XName.Get("TomadorServico", xmlnsHost));

                var elIxviniaItens = elServico.Element(XName.Get("Ixvinia_ItensServico", xmlnsHost));
                // Ixvinia_ItensServico and Ixvinia_Cobranca are optional. Nothing here checks for
                // them before they are passed on.
                var elIxviniaCobranca = elInfDecPrestacao.Element(XName.Get("Ixvinia_Cobranca", xmlnsHost));

                // Rps, Servico, Prestador and TomadorServico are fetched together above and
                // validated one at a time here, each with its own message.
                if (elRPS == null)
                    throw new ApplicationException("Não foi encontrado o elemento RPS no xml enviado");

                if (elServico == null)
                    throw new ApplicationException("Não foi encontrado o elemento Servico no xml enviado");

                if (elPrestador == null)
                    throw new ApplicationException("Não foi encontrado o elemento Prestador no xml enviado");

                if (elTomador == null)
                    throw new ApplicationException("Não foi encontrado o elemento TomadorServico no xml enviado");

                // A missing Discriminacao gives null. Observations, when present, are appended
                // after a newline: "Consultoria" and "Pago via boleto" become "Consultoria\nPago
                // via boleto". With no Discriminacao, the text starts with the newline.
                var discriminacao = elServico.Element(XName.Get("Discriminacao", xmlnsHost))?.Value;
                var dadosAdicionais = elServico.Element(XName.Get("Ixvinia_Observacoes", xmlnsHost))?.Value;

                if (!string.IsNullOrEmpty(dadosAdicionais))
                    discriminacao = discriminacao + "\n" + dadosAdicionais;

                // Fills dsNFSeDanfe from the pre-note elements, passing them by ref. If no id gets
                // registered, CriarDataSet still reads id 1.
                ObterDadosNotaFiscal(ref elRPS, ref elServico, ref elTomador, ref elIxviniaItens, discriminacao, ref elIxviniaCobranca, 1);

                // Writes NFSeStream, the same stream used for authorized notes, so a preview
                // replaces any earlier NFS-e PDF on this instance.
                ProcessarNotaParaExportacao();

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #region Retorno de Streams
        /// <summary>
        /// Both getters return whatever the last export stored, or null if none has run. They
        /// render nothing themselves.
        /// </summary>
        public Stream GetDanfseStream() { return NFSeStream; }
        public Stream GetRpsStream() { return RPSStream; }
        #endregion

        #region Métodos Privados
        /// <summary>
        /// Processa o danfe e grava no stream, para posterior obtenção através das propriedades de getters do Stream.
        /// </summary>
        private void ProcessarNotaParaExportacao()
        {
            try
            {
                var crExportOptions = new ExportOptions { ExportFormatType = ExportFormatType.PortableDocFormat };

                // The report binds to a DataSet rebuilt per page id, not to dsNFSeDanfe itself.
                DsDanfeNFSe dsAtual = CriarDataSet();
                var report = GerarExportacaoReport(dsAtual);

                // ExportToStream renders the whole report to PDF. The report is disposed
                // afterwards, while the stream stays with this instance.
                NFSeStream = report.ExportToStream(ExportFormatType.PortableDocFormat);
                report.Dispose();
            }
            catch (Exception ex)
            {
                // Any failure in building the DataSet, creating the report or exporting is
                // reported as a new ApplicationException whose text holds the original message and
                // inner exception.
                throw new ApplicationException(string.Format("Ocorreram problemas ao realizar a exportação para pdf.\n{0}\n{1}", ex.Message, ex.InnerException));
            }
        }

        /// <summary>
        /// Processa o danfe e grava no stream, para posterior obtenção através das propriedades de getters do Stream.
        /// </summary>
        private void ProcessarRPSParaExportacao()
        {
            try
            {
                var crExportOptions = new ExportOptions { ExportFormatType = ExportFormatType.PortableDocFormat };

                DsDanfeNFSe dsAtual = CriarDataSet();
                // Same flow as ProcessarNotaParaExportacao but with the RPS report layout.
                var report = GerarExportacaoRPSReport(dsAtual);

                RPSStream = report.ExportToStream(ExportFormatType.PortableDocFormat);
                report.Dispose();
            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format("Ocorreram problemas ao realizar a exportação para pdf.\n{0}\n{1}", ex.Message, ex.InnerException));
            }
        }

        /// <summary>
        /// Método para gerar um novo DataSet.
        /// </summary>
        private DsDanfeNFSe CriarDataSet()
        {
            // dsTemp is a full copy of the collected rows. The DsNotaFiscalServico.GerarTabela*
            // helpers read from it and write into the empty ds, one id at a time.
            var dsTemp = (dsNFSeDanfe.Copy() as DsDanfeNFSe);
            var ds = new DsDanfeNFSe();

            // With no ids registered, id 1 is used. A routine that wrote rows under id 1 without
            // registering it still gets them printed.
            if (ListaIdNotaFiscal.Count == 0)
            {
                if (ListaIdNotaFiscal == null)
                    ListaIdNotaFiscal = new List<int>();

                ListaIdNotaFiscal.Add(1);
            }

            // Ids are handled in list order, and every id goes through the same sequence of
            // tables, so page 1's rows come before page 2's. A duplicate id in the list would pass
            // through these helpers twice.
            foreach (var idNotaFiscal in ListaIdNotaFiscal)
            {
                DsNotaFiscalServico.GerarTabelaNotaFiscal(ds, dsTemp, idNotaFiscal);
                DsNotaFiscalServico.GerarTabelaIdentificacaoNF(ds, dsTemp, idNotaFiscal);
                DsNotaFiscalServico.GerarTabelaPrestador(ds, dsTemp, idNotaFiscal);
                DsNotaFiscalServico.GerarTabelaTomador(ds, dsTemp, idNotaFiscal);
                DsNotaFiscalServico.GerarTabelaServicos(ds, dsTemp, idNotaFiscal);
                DsNotaFiscalServico.GerarTabelaValores(ds, dsTemp, idNotaFiscal);
                DsNotaFiscalServico.GerarTabelaItens(ds, dsTemp, idNotaFiscal);
                DsNotaFiscalServico.GerarTabelaRpsSubstituido(ds, dsTemp, idNotaFiscal);
                DsNotaFiscalServico.GerarTabelaOrgaoGerador(ds, dsTemp, idNotaFiscal);
                DsNotaFiscalServico.GerarTabelaIdentificacaoIntermediario(ds, dsTemp, idNotaFiscal);
                DsNotaFiscalServico.GerarTabelaConstrucaoCivil(ds, dsTemp, idNotaFiscal);
                DsNotaFiscalServico.GerarTabelaNfseCancelamento(ds, dsTemp, idNotaFiscal);
                DsNotaFiscalServico.GerarTabelaDadosIBSCBS(ds, dsTemp, idNotaFiscal);
                DsNotaFiscalServico.GerarTabelaDestinatarioIBSCBS(ds, dsTemp, idNotaFiscal);
            }

            return ds;
        }
        #endregion

        #region Tratamento de Notas

        /// <summary>
        /// Processa o xml enviado retornado um datatable para o relatório, da nota da GINFES.
        /// </summary>
        /// <param name="_arquivoXml">Caminho completo para o arquivo xml.</param>
        private bool ProcessarImpressaoGinfes(string _arquivoXml)
        {
            // Parses the converted XML and locates the Nfse element. ObterDataSetGinfes throws
            // when there is none, so reaching the export means a note was added as id 1.
            var xDoc = XDocument.Parse(_arquivoXml);
            var elIxviniaNfseTiposList = ObterDataSetGinfes(xDoc);

            // ushort matches AdicionarNotaGinfes' parameter. Continuation pages take ids counted
            // up from this value.
            ushort idNota = 1;
            if (elIxviniaNfseTiposList != null)
                AdicionarNotaGinfes(elIxviniaNfseTiposList, idNota);

            ProcessarNotaParaExportacao();
            return true;
        }

        /// <summary>
        /// Método para obter o elemento da nota do xml do arquivo
        /// </summary>
        /// <param name="xml">XML de onde será obtida a nota.</param>
        private XElement ObterDataSetGinfes(XDocument xml)
        {
            const string xmlnsDefault = "http://www.ginfes.com.br/tipos_v03.xsd";

            const string xmlnsGinfesConsultarLoteResposta = "http://www.ginfes.com.br/servico_consultar_lote_rps_resposta_v03.xsd";
            const string xmlnsGinfesConsultarNfseRpsResposta = "http://www.ginfes.com.br/servico_consultar_nfse_rps_resposta_v03.xsd";
            const string xmlnsGinfesConsultarNfseResposta = "http://www.ginfes.com.br/servico_consultar_nfse_resposta_v03.xsd";

            XElement xDocRoot = xml.Root;
            // Caso xml de nota autorizada
            XElement elComp = xDocRoot.Element(XName.Get("CompNfse", xmlnsGinfesConsultarLoteResposta));
            // CompNfse is looked for as a child of the root under the lote response namespace,
            // then the nfse-by-rps response namespace, then the nfse query response namespace. The
            // first match is kept.
            if (elComp == null)
            {
                elComp = xDocRoot.Element(XName.Get("CompNfse", xmlnsGinfesConsultarNfseRpsResposta));

                if (elComp == null)
                    elComp = xDocRoot.Element(XName.Get("CompNfse", xmlnsGinfesConsultarNfseResposta));
            }

            if (elComp == null)
                elComp = xDocRoot.Element(XName.Get("CompNfse", xmlnsGinfesConsultarLoteResposta));

            if (elComp == null)
                elComp = xDocRoot.Element(XName.Get("CompNfse", xmlnsGinfesConsultarNfseRpsResposta));
            
            // When no child matched, the root itself is taken as CompNfse if its local name is
            // CompNfse, in any namespace or none.
            if (elComp == null)
            {
                if (xDocRoot.Name.LocalName == XName.Get("CompNfse", xmlnsGinfesConsultarLoteResposta).LocalName)
                {
                    elComp = xDocRoot;
                }
                else if (xDocRoot.Name.LocalName == XName.Get("CompNfse", xmlnsGinfesConsultarNfseRpsResposta).LocalName)
                {
                    elComp = xDocRoot;
                }
                else if (xDocRoot.Name.LocalName == XName.Get("CompNfse", xmlnsGinfesConsultarNfseResposta).LocalName)
                {
                    elComp = xDocRoot;
                }
                else if (xDocRoot.Name.LocalName == XName.Get("CompNfse").LocalName)
                {
                    elComp = xDocRoot;
                }
            }

            if (elComp == null)
            {
                if (xDocRoot.Name == XName.Get("CompNfse", xmlnsGinfesConsultarLoteResposta))
                    elComp = xDocRoot;
            }

            // This check runs even after a child CompNfse was found. A root named CompNfse in the
            // nfse-by-rps namespace replaces that earlier choice with the root.
            if (xDocRoot.Name == XName.Get("CompNfse", xmlnsGinfesConsultarNfseRpsResposta))
                elComp = xDocRoot;

            XElement elNfse = null;
            // Inside CompNfse, Nfse is looked up in this order: the types namespace, the two
            // response namespaces, then no namespace.
            if (elComp != null)
            {
                elNfse = elComp.Element(XName.Get("Nfse", xmlnsDefault));

                if (elNfse == null)
                    elNfse = elComp.Element(XName.Get("Nfse", xmlnsGinfesConsultarNfseRpsResposta));

                if (elNfse == null)
                    elNfse = elComp.Element(XName.Get("Nfse", xmlnsGinfesConsultarNfseResposta));

                if (elNfse == null)
                    elNfse = elComp.Element(XName.Get("Nfse"));
            }
            else
            {
                // Caso xml seja de uma nfse em Recepcionar Lote, GerarNFSe ou Emitir. 
                if (xDocRoot.Name.LocalName.Equals("Nfse"))
                    elNfse = xDocRoot;
            }

            // The returned element is never null. A document that is neither a CompNfse wrapper
            // nor a root named Nfse ends here with an exception. A root Nfse with no CompNfse
            // child is returned as is.
            if (elNfse == null)
                throw new ApplicationException("Xml não contém elementos para impressão!");

            return elNfse;
        }

        /// <summary>
        /// Método que encapsula a adição de uma nota fiscal aos respectivos datasets.
        /// </summary>
        /// <param name="dsXml">Elemento do xml que contém a nota.</param>
        /// <param name="idNotaFiscal">ID da nota que será adicionada.</param>
        private void AdicionarNotaGinfes(XElement dsXml, ushort idNotaFiscal)
        {
            // Resets the shared flag so an Ultima state left by a previous note is not carried
            // over.
            tipoPagina = TipoPagina.Normal;
            string xmlnsDefault = "http://www.ginfes.com.br/tipos_v03.xsd";
            // InfNfse is looked up in the types namespace, then with no namespace. In the second
            // case xmlnsDefault becomes empty, so every later lookup in the Gerar* helpers also
            // uses no namespace.
            XElement infNfse = dsXml.Element(XName.Get("InfNfse", xmlnsDefault));
            if (infNfse == null)
            {
                infNfse = dsXml.Element(XName.Get("InfNfse"));
                if (infNfse != null)
                    xmlnsDefault = string.Empty;
            }
            var servicosTags = infNfse.Element(XName.Get("Servico", xmlnsDefault));
            var descricaoServico = TratarCampo(servicosTags.Element(XName.Get("Discriminacao", xmlnsDefault)), TipoCampo.Texto);
            // ObterTotalPaginas derives the count from the description text. With a count of 1,
            // only the block before the loop runs and tipoPagina stays Normal.
            int totalPaginas = 0;
            if (servicosTags != null)
                totalPaginas = ObterTotalPaginas(descricaoServico);

            // Example: totalPaginas = 3 gives ids 1, 2 and 3 for pages 1 to 3. Pages 1 and 2 are
            // built as Ultima, and page 3 is reset to Normal inside the loop.
            if (totalPaginas > 1)
                tipoPagina = TipoPagina.Ultima;

            ListaIdNotaFiscal.Add(idNotaFiscal);
            GerarDadosNotaFiscalGinfes(infNfse, idNotaFiscal, 1, xmlnsDefault);
            GerarDadosPrestadorGinfes(infNfse, idNotaFiscal, xmlnsDefault);
            GerarDadosTomadorGinfes(infNfse, idNotaFiscal, xmlnsDefault);
            GerarDadosServicoGinfes(infNfse, idNotaFiscal, xmlnsDefault, tipoPagina);

            // GerarDadosDescricaoServico is called only here, with the first page's id. The loop
            // does not call it for later ids.
            GerarDadosNFSeCancelada(idNotaFiscal);
            GerarDadosDescricaoServico(descricaoServico, idNotaFiscal);

            // Each extra page gets the next id, registered in ListaIdNotaFiscal before its rows
            // are built. It repeats the header, prestador, tomador and service rows.
            for (int i = 2; i <= totalPaginas; i++)
            {
                idNotaFiscal += 1;
                ListaIdNotaFiscal.Add(idNotaFiscal);
                if (i == totalPaginas)
                    tipoPagina = TipoPagina.Normal;

                GerarDadosNotaFiscalGinfes(infNfse, idNotaFiscal, i, xmlnsDefault);
                GerarDadosPrestadorGinfes(infNfse, idNotaFiscal, xmlnsDefault);
                GerarDadosTomadorGinfes(infNfse, idNotaFiscal, xmlnsDefault);
                GerarDadosServicoGinfes(infNfse, idNotaFiscal, xmlnsDefault, tipoPagina);

                GerarDadosNFSeCancelada(idNotaFiscal);
            }

            // Called once, after the rows of every page are in dsNFSeDanfe, with the total page
            // count.
            CorrigirItensNota(totalPaginas);
        }

        /// <summary>
        /// Obtém os dados da Identificação da Nota Fiscal.
        /// Número, Código de Identificação, Data de Emissão, Detalhe Tributário do município (Versão 1), Detalhe Tributário do município (Versão 2),
        /// Detalhe Tributário do município(Versão 3), Mês e Ano de Referência, Regime Especial de Tributação(5), Optante pelo Simples Nacional(6),
        /// Incentivador de Cultura(7).
        /// </summary>
        /// <param name="nfse">Elementos das informações da Nota Fiscal</param>
        /// <param name="idNotaFiscal">Id da Nota</param>
        /// <param name="xmlNs">namespace do xml fornecido</param>
        private void GerarDadosNotaFiscalGinfes(XContainer nfse, int idNotaFiscal, int numeroPagina, string xmlNs)
        {
            // A null element adds no rows at all for this id.
            if (nfse == null)
                return;

            // One NotaFiscal row per page. Pagina holds this page's number and TotalPaginas is
            // left empty.
            var dtNota = dsNFSeDanfe.NotaFiscal.NewNotaFiscalRow();

            dtNota.IdNotaFiscal = idNotaFiscal.ToString();
            dtNota.TotalPaginas = string.Empty;
            dtNota.Pagina = numeroPagina.ToString();

            dsNFSeDanfe.NotaFiscal.AddNotaFiscalRow(dtNota);

            // The identification row is repeated for every page id, because each page is its own
            // set of rows.
            var dt = dsNFSeDanfe.IdentificacaoNF.NewIdentificacaoNFRow();

            dt.IdNotaFiscal = idNotaFiscal.ToString();
            dt.Numero = TratarCampo(nfse.Element(XName.Get("Numero", xmlNs)), TipoCampo.NumeroInteiro);
            dt.CodigoVerificacao = TratarCampo(nfse.Element(XName.Get("CodigoVerificacao", xmlNs)), TipoCampo.NumeroInteiro);
            dt.DataEmissao = TratarCampo(nfse.Element(XName.Get("DataEmissao", xmlNs)), TipoCampo.Data, "dd/MM/yyyy");
            dt.RegimeEspecialTributacao = TratarCampo(nfse.Element(XName.Get("RegimeEspecialTributacao", xmlNs)), TipoCampo.NumeroInteiro);
            dt.OptanteSimplesNacional = TratarCampo(nfse.Element(XName.Get("OptanteSimplesNacional", xmlNs)), TipoCampo.NumeroInteiro);
            dt.IncentivadorCultural = TratarCampo(nfse.Element(XName.Get("IncentivadorCultural", xmlNs)), TipoCampo.NumeroInteiro);

            // Identificação do Rps
            var elIdentificacaoRps = nfse.Element(XName.Get("IdentificacaoRps", xmlNs));
            // Without IdentificacaoRps, the series, type, RPS number and nature fields are not
            // assigned.
            if (elIdentificacaoRps != null)
            {
                dt.Serie = TratarCampo(elIdentificacaoRps.Element(XName.Get("Serie", xmlNs)), TipoCampo.Texto);
                dt.Tipo = TratarCampo(elIdentificacaoRps.Element(XName.Get("Tipo", xmlNs)), TipoCampo.NumeroInteiro);
                dt.NumeroRps = TratarCampo(elIdentificacaoRps.Element(XName.Get("Numero", xmlNs)), TipoCampo.NumeroInteiro);
                var naturezaOperacao =
                    TratarCampo(elIdentificacaoRps.Element(XName.Get("NaturezaOperacao", xmlNs)), TipoCampo.NumeroInteiro);
                dt.IdNaturezaOperacao = naturezaOperacao;
                // The numeric code goes to IdNaturezaOperacao and the text from
                // ObterNaturezaOperacaoGinfes goes to NaturezaOperacao.
                dt.NaturezaOperacao = ObterNaturezaOperacaoGinfes(naturezaOperacao);
            }

            var competenciaNfse =
                TratarCampo(nfse.Element(XName.Get("Competencia", xmlNs)), TipoCampo.Texto);
            // Dashes are removed, then an 8-character value is read as yyyyMMdd and shown as
            // MM/yyyy: a value in yyyy-MM-dd form becomes MM/yyyy. Any other length, such as one
            // with a time part, leaves Competencia empty.
            competenciaNfse = competenciaNfse.Replace("-", "");
            dt.Competencia = competenciaNfse.Length == 8 ? competenciaNfse.Substring(4, 2) + "/" + competenciaNfse.Substring(0, 4) : string.Empty;

            dsNFSeDanfe.IdentificacaoNF.AddIdentificacaoNFRow(dt);

        }

        /// <summary>
        /// Obtém os dados do Prestador de Serviço da Nota Fiscal.
        /// Razão Social, CNPJ, Inscrição Municipal, Endereço, UF e CEP, Telefone, Cidade de Prestação(11).
        /// </summary>
        /// <param name="elementoNFse">Elemento das informações do Prestador de Serviço</param>
        /// <param name="idNotaFiscal">Id da Nota</param>
        /// <param name="xmlNs">namespace do xml fornecido</param>
        private void GerarDadosPrestadorGinfes(XContainer elementoNFse, ushort idNotaFiscal, string xmlNs)
        {
            if (elementoNFse == null)
                return;

            // PrestadorServico, IdentificacaoPrestador and Endereco are dereferenced without
            // checks, so the XML must contain them. Only Contato may be absent.
            var prestadorElemento = elementoNFse.Element(XName.Get("PrestadorServico", xmlNs));
            var identificacaoPrestador = prestadorElemento.Element(XName.Get("IdentificacaoPrestador", xmlNs));
            var enderecoPrestador = prestadorElemento.Element(XName.Get("Endereco", xmlNs));
            var contatoPrestador = prestadorElemento.Element(XName.Get("Contato", xmlNs));

            var dsPrestador = dsNFSeDanfe.Prestador.NewPrestadorRow();

            dsPrestador.IdNotaFiscal = idNotaFiscal.ToString();
            // The logo comes from the issuer rather than the XML, so every page carries the same
            // image.
            dsPrestador.Imagem = UmEmitente.Logotipo;
            dsPrestador.RazaoSocial = TratarCampo(prestadorElemento.Element(XName.Get("RazaoSocial", xmlNs)), TipoCampo.Texto);
            // D14 is the .NET format that zero-pads an integer to 14 digits. The second string is
            // the display mask handed to TratarCampo.
            dsPrestador.Cnpj = TratarCampo(identificacaoPrestador.Element(XName.Get("Cnpj", xmlNs)), TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##");
            dsPrestador.InscricaoMunicipal = TratarCampo(identificacaoPrestador.Element(XName.Get("InscricaoMunicipal", xmlNs)), TipoCampo.NumeroInteiro);
            dsPrestador.Endereco = TratarCampo(enderecoPrestador.Element(XName.Get("Endereco", xmlNs)), TipoCampo.Texto) + ", " +
                                   TratarCampo(enderecoPrestador.Element(XName.Get("Numero", xmlNs)), TipoCampo.NumeroInteiro);
            dsPrestador.Bairro = TratarCampo(enderecoPrestador.Element(XName.Get("Bairro", xmlNs)), TipoCampo.Texto);
            dsPrestador.Cep = TratarCampo(enderecoPrestador.Element(XName.Get("Cep", xmlNs)), TipoCampo.NumeroInteiro, "D8", "##.###-###");
            string codMunicipio = TratarCampo(enderecoPrestador.Element(XName.Get("CodigoMunicipio", xmlNs)), TipoCampo.NumeroInteiro);
            // The XML code is used only when MunicipioPrestador is empty.
            if (string.IsNullOrEmpty(MunicipioPrestador))
                dsPrestador.CodMunicipio = codMunicipio;
            else
                dsPrestador.CodMunicipio = MunicipioPrestador;
            dsPrestador.Uf = TratarCampo(enderecoPrestador.Element(XName.Get("Uf", xmlNs)), TipoCampo.Texto);
            if (contatoPrestador != null)
            {
                if (contatoPrestador.Element(XName.Get("Telefone", xmlNs)) != null)
                {
                    var telContato = (string)contatoPrestador.Element(XName.Get("Telefone", xmlNs)).Value;
                    dsPrestador.Telefone = TratarTelefone(telContato);
                }
            }
            // Email is read inside a try because contatoPrestador may be null here. Any failure
            // leaves Email empty.
            try
            {
                dsPrestador.Email = TratarCampo(contatoPrestador.Element(XName.Get("Email", xmlNs)), TipoCampo.Texto);
            }
            catch
            {
                dsPrestador.Email = string.Empty;
            }

            dsNFSeDanfe.Prestador.AddPrestadorRow(dsPrestador);
        }

        /// <summary>
        /// Obtém os dados do Tomador de Serviço da Nota Fiscal.
        /// Razão Social, CNPJ-CPF, Inscrição Municipal, Endereço, UF e CEP, Telefone, Cidade de Prestação(11).
        /// </summary>
        /// <param name="elementNFse">Elemento das informações do Tomador de Serviço</param>
        /// <param name="idNotaFiscal">Id da Nota</param>
        /// <param name="xmlns">namespace do xml fornecido</param>
        private void GerarDadosTomadorGinfes(XContainer elementNFse, ushort idNotaFiscal, string xmlns)
        {
            // Unlike the prestador, a missing TomadorServico is allowed. It adds no Tomador row
            // for this page.
            var tomadorElemento = elementNFse.Element(XName.Get("TomadorServico", xmlns));
            if (tomadorElemento == null)
                return;
            var identificacaoTomador = tomadorElemento.Element(XName.Get("IdentificacaoTomador", xmlns));
            // identificacaoTomador and cpfCnpjTomador may be null. The ?. lookups then pass
            // TratarCampo a null element.
            var cpfCnpjTomador = identificacaoTomador?.Element(XName.Get("CpfCnpj", xmlns));
            var enderecoTomador = tomadorElemento.Element(XName.Get("Endereco", xmlns));
            var contatoTomador = tomadorElemento.Element(XName.Get("Contato", xmlns));

            var dsTomador = dsNFSeDanfe.Tomador.NewTomadorRow();
            dsTomador.IdNotaFiscal = idNotaFiscal.ToString();
            dsTomador.InscricaoMunicipal = TratarCampo(identificacaoTomador?.Element(XName.Get("InscricaoMunicipal", xmlns)), TipoCampo.NumeroInteiro);
            dsTomador.RazaoSocial = TratarCampo(tomadorElemento.Element(XName.Get("RazaoSocial", xmlns)), TipoCampo.Texto);

            if (!string.IsNullOrEmpty(CodigoTomador))
                dsTomador.RazaoSocial = dsTomador.RazaoSocial + " - (" + CodigoTomador.Trim() + ")";

            // Cnpj wins when present. Otherwise Cpf is formatted with 11-digit padding and the CPF
            // mask, even when Cpf is missing too.
            if (cpfCnpjTomador?.Element(XName.Get("Cnpj", xmlns)) == null)
            {
                var cpf = cpfCnpjTomador?.Element(XName.Get("Cpf", xmlns));
                dsTomador.CNPJ_CPF = TratarCampo(cpf, TipoCampo.NumeroInteiro, "D11", "###.###.###-##");
            }
            else
            {
                var cnpj = cpfCnpjTomador.Element(XName.Get("Cnpj", xmlns));
                dsTomador.CNPJ_CPF = TratarCampo(cnpj, TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##");
            }
            // The tomador's Endereco element is dereferenced unguarded, so it must be present
            // whenever TomadorServico is.
            dsTomador.Endereco = TratarCampo(enderecoTomador.Element(XName.Get("Endereco", xmlns)), TipoCampo.Texto) + ", " +
                                 TratarCampo(enderecoTomador.Element(XName.Get("Numero", xmlns)), TipoCampo.NumeroInteiro);
            dsTomador.Complemento = TratarCampo(enderecoTomador.Element(XName.Get("Complemento", xmlns)), TipoCampo.Texto);
            dsTomador.Bairro = TratarCampo(enderecoTomador.Element(XName.Get("Bairro", xmlns)), TipoCampo.Texto);
            dsTomador.Cep = TratarCampo(enderecoTomador.Element(XName.Get("Cep", xmlns)), TipoCampo.NumeroInteiro, "D8", "##.###-###");
            var codMunicipio = TratarCampo(enderecoTomador.Element(XName.Get("CodigoMunicipio", xmlns)), TipoCampo.NumeroInteiro);
            // The XML code is used only when MunicipioTomador is empty.
            if (string.IsNullOrEmpty(MunicipioTomador))
                dsTomador.CodMunicipio = codMunicipio;
            else
                dsTomador.CodMunicipio = MunicipioTomador;

            // Telefone and Email are set only when Contato exists. Otherwise those columns are not
            // assigned.
            if (contatoTomador != null)
            {
                if (contatoTomador.Element(XName.Get("Telefone", xmlns)) != null)
                {
                    var telContato = (string)contatoTomador.Element(XName.Get("Telefone", xmlns)).Value;
                    dsTomador.Telefone = TratarTelefone(telContato);
                }
                dsTomador.Email = TratarCampo(contatoTomador.Element(XName.Get("Email", xmlns)), TipoCampo.Texto);
            }
            dsTomador.Uf = TratarCampo(enderecoTomador.Element(XName.Get("Uf", xmlns)), TipoCampo.Texto);

            dsNFSeDanfe.Tomador.AddTomadorRow(dsTomador);
        }

        /// <summary>
        /// Obtém os dados dos Dados de Serviço do Usuário.
        /// Discriminação do Serviço, Código da Atividade, Dados das informações do Usuário(10)
        /// </summary>
        /// <param name="nfse">Elemento das informações do Serviço do Usuário</param>
        /// <param name="idNotaFiscal">Id da Nota</param>
        /// <param name="xmlns">namespace do xml fornecido</param>
        private void GerarDadosServicoGinfes(XElement nfse, ushort idNotaFiscal, string xmlns, TipoPagina tipoPagina)
        {
            // Servico must exist. When Valores is missing, no Servico row and no values rows are
            // added for this page.
            var servicosTags = nfse.Element(XName.Get("Servico", xmlns));
            var valoresTags = servicosTags.Element(XName.Get("Valores", xmlns));
            if (valoresTags == null)
                return;
            var dtServico = dsNFSeDanfe.Servico.NewServicoRow();

            dtServico.IdNotaFiscal = idNotaFiscal.ToString();
            // IdServico reuses the note id, giving one service row per page. The values rows link
            // to it through that id.
            dtServico.IdServico = idNotaFiscal.ToString();
            dtServico.ItemListaServico =
                TratarCampo(servicosTags.Element(XName.Get("ItemListaServico", xmlns)), TipoCampo.Texto);
            dtServico.CodigoTributacaoMunicipio =
                TratarCampo(servicosTags.Element(XName.Get("CodigoTributacaoMunicipio", xmlns)), TipoCampo.Texto);
            dtServico.DescricaoTributacao = DescricaoTributacao;
            var codMunicipioServico = TratarCampo(servicosTags.Element(XName.Get("CodigoMunicipio", xmlns)),
                TipoCampo.NumeroInteiro);
            // The XML code is used only when LocalPrestacao is empty.
            if (string.IsNullOrEmpty(LocalPrestacao))
                dtServico.CodigoMunicipio = codMunicipioServico;
            else
                dtServico.CodigoMunicipio = LocalPrestacao;
            dsNFSeDanfe.Servico.AddServicoRow(dtServico);

            // The values rows are built after the Servico row is added, using its IdServico and
            // the page role passed in.
            GerarDadosValoresServicoGinfes(valoresTags, dtServico.IdServico, idNotaFiscal, xmlns, tipoPagina);
        }
        #endregion
    }
}
