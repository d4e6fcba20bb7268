/*
 * Prepares NFS-e submissions for the GovDigital provider along two paths. ObterLote takes an
 * Abrasf-namespace XML, passes it through AssinadorXMLAbrasf's unsigned-extraction helpers, reads
 * each RPS into a NotaFiscalServico attached to one shared LoteNFSe, signs the XML with the
 * configured X509 certificate and validates the signed result against the GovDigital schemas. When
 * validation fails, the lote is saved through the repository and an exception is thrown.
 * TransformarXmlGerarNFSePadraoEmXmlEspecifico instead reads a host-namespace document and
 * rebuilds its first RPS as a GerarNfseEnvio string, delegating the Valores, Servico, Prestador
 * and Tomador blocks to helper methods. SetConfiguracao must run before either path, because note
 * creation, the Prestador block, signing and the repository save all read the fields it sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Linq;

using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using MelleVik.Modelo.Repositorios;

using MelleVik.Aplicacao.NFSe.Schema;

namespace MelleVik.Aplicacao.NFSe.Processador.GovDigital
{
    /// <summary>
    /// State lives in fields that the steps share: _xmlEnvio and _mensagemErro are overwritten as
    /// processing runs, while _loteAProcessar is created once per instance, so every ObterLote call
    /// on the same object adds notes and error text to the same LoteNFSe.
    /// </summary>
    public class ProcessadorLoteNFSeGovDigital : IProcessadorLoteNFSe
    {
        /// <summary>
        /// Chooses two things: whether ObterLote signs a single Rps or a LoteRps, and whether
        /// ProcessarNotas reads a ListaRps (TESTE, ATIVACAO) or one root-level Rps (any other
        /// value).
        /// </summary>
        private readonly TipoProcessamento _tipoProcessamento;
        private readonly LoteNFSe _loteAProcessar = new LoteNFSe();
        /// <summary>
        /// Set once by ObterLote and then read by ProcessaGeracaoLote, ProcessarNotas and both
        /// signing methods, so signing always works on the input XML, not on anything rebuilt from
        /// the notes.
        /// </summary>
        private string _xmlEnvio;
        /// <summary>
        /// Per-note error text: ProcessarNotas clears it before each note, SetarDadosGeraisNota
        /// appends to it, and it is then added to the lote's MensagemErro.
        /// </summary>
        private string _mensagemErro;
        private Emitente _emitente;
        private X509Certificate2 _certificateX509;
        private Certificado _certificado;
        private IRepositorioLoteNFSe _repoLoteNFse;
        private WebServiceNFSe _webService;

        // Namespace do HOST para o XML de entrada do GovDigital (diferente do Abrasf padrao)
        private const string xmlnsHost = "http://www.ixvinia.com.br/HostNFe";

        /// <summary>
        /// Construtor
        /// </summary>
        /// <param name="tipoProcessamento">Definido pelo schema a ser enviado. Informado RPS a classe apenas assina o XML enviado e valida o schema,
        /// <remarks> e informado LOTE todo o mecanismo de geração de lote é utilizado a partir do XML gerado pela aplicação</remarks></param>
        public ProcessadorLoteNFSeGovDigital(TipoProcessamento tipoProcessamento)
        {
            _tipoProcessamento = tipoProcessamento;
        }

        /// <summary>
        /// Entry point of the signing path; the result is the same LoteNFSe instance each time, now
        /// holding the notes, the signed XML and any status or error set along the way.
        /// </summary>
        public LoteNFSe ObterLote(string xmlLote)
        {
            // These values are null unless SetConfiguracao ran first; ProcessarNotas would then
            // fail on _emitente.Id.
            _loteAProcessar.Emitente = _emitente;
            _loteAProcessar.Certificado = _certificado;
            _loteAProcessar.WebService = _webService;
            // RPS mode signs a single Rps; every other mode is handled as a lote with a LoteRps
            // number.
            if (_tipoProcessamento == TipoProcessamento.RPS)
            {
                _xmlEnvio = AssinadorXMLAbrasf.ObtemRpsSemAssinatura(xmlLote);
                return ProcessaGeracaoNota();
            }
            _xmlEnvio = AssinadorXMLAbrasf.ObtemLoteSemAssinatura(xmlLote);
            return ProcessaGeracaoLote();
        }

        /// <summary>
        /// Only stores references; nothing is checked here, so a null emitente, certificate or
        /// repository shows up later as a failure during note creation, signing or schema
        /// validation.
        /// </summary>
        public void SetConfiguracao(Emitente emitente, Certificado certificado, X509Certificate2 certificateX509, 
                                    IRepositorioLoteNFSe repoLoteNFse, WebServiceNFSe webService, string xmlAdicional)
        {
            _emitente = emitente;
            _certificado = certificado;
            _certificateX509 = certificateX509;
            _repoLoteNFse = repoLoteNFse;
            _webService = webService;
        }

        #region Metodos para Processar XMLs Abrasf

        /// <summary>
        /// Order matters: the notes are read first, signing then sets XmlLoteGerado, and
        /// ValidarSchema validates exactly that signed string.
        /// </summary>
        private LoteNFSe ProcessaGeracaoLote()
        {
            // Carregar o Nr Lote para controle do retorno
            try
            {
                // A second parse of the same XML happens in ProcessarNotas; this one only looks
                // for the lote number.
                XDocument xdoc = XDocument.Parse(_xmlEnvio, LoadOptions.None);
                XElement xElementoRaiz = xdoc.Root;
                // A missing LoteRps or NumeroLote is not an error here: Sequencia keeps its
                // current value and processing continues.
                XElement loteRps = xElementoRaiz.Element(XName.Get("LoteRps", "http://www.abrasf.org.br/nfse.xsd"));
                if (loteRps != null)
                {
                    XElement numeroLote = loteRps.Element(XName.Get("NumeroLote", "http://www.abrasf.org.br/nfse.xsd"));
                    // Convert.ToInt32 throws FormatException for non-numeric text such as "A1" and
                    // OverflowException above int.MaxValue; both land in the general catch below.
                    if (numeroLote != null)
                        _loteAProcessar.Sequencia = Convert.ToInt32(numeroLote.Value);
                }                
            }
            catch (XmlException xmlEx)
            {
                // Only the parser message survives; the original exception is not attached.
                throw new Exception(xmlEx.Message);
            }
            catch (Exception ex)
            {
                // Other failures, such as a bad NumeroLote, are reported with the full ToString
                // text of the original exception, stack trace included.
                throw new Exception("Não foi possível gerar o lote! " + ex.ToString());
            }

            // Each step depends on the one before it, so reordering these calls would validate an
            // XmlLoteGerado that has not been set yet.
            ProcessarNotas();
            AssinarXMLLote();
            ValidarSchema();
            return _loteAProcessar;
        }

        /// <summary>
        /// Same sequence as the lote path but without reading a lote number, and signing targets
        /// the Rps element instead of LoteRps.
        /// </summary>
        private LoteNFSe ProcessaGeracaoNota()
        {
            ProcessarNotas();
            AssinarRps();
            ValidarSchema();
            return _loteAProcessar;
        }

        /// <summary>
        /// The signed string replaces the lote's generated XML, which ValidarSchema then reads; the
        /// string arguments are passed to the signer as given.
        /// </summary>
        private void AssinarRps()
        {
            AssinadorXMLAbrasf assinardorXMLAbrasf = new AssinadorXMLAbrasf(_certificateX509, _xmlEnvio);

            string xmlAssinado = assinardorXMLAbrasf.AssinarMensagemXml("InfDeclaracaoPrestacaoServico", "Rps");

            _loteAProcessar.SetXmlLoteGerado(xmlAssinado);
        }

        /// <summary>
        /// Identical to AssinarRps except for the first argument given to the signer.
        /// </summary>
        private void AssinarXMLLote()
        {
            AssinadorXMLAbrasf assinardorXMLAbrasf = new AssinadorXMLAbrasf(_certificateX509, _xmlEnvio);

            string xmlAssinado = assinardorXMLAbrasf.AssinarMensagemXml("LoteRps", "Rps");

            _loteAProcessar.SetXmlLoteGerado(xmlAssinado);
        }

        /// <summary>
        /// Builds one NotaFiscalServico per RPS. A structural error in the document stops the whole
        /// run, while a problem inside one note only flags the lote and is recorded in its error
        /// text.
        /// </summary>
        private void ProcessarNotas()
        {
            // This parse is outside the try below, so malformed XML propagates here as a raw
            // XmlException.
            XDocument xdoc = XDocument.Parse(_xmlEnvio, LoadOptions.None);
            XElement xElementoRaiz = xdoc.Root;
            XElement xElementoBuscado;
            IList<XElement> xInfRps = null;

            try
            {
                // These two modes expect root/LoteRps/ListaRps/Rps, all in the Abrasf namespace.
                if (_tipoProcessamento == TipoProcessamento.TESTE || _tipoProcessamento == TipoProcessamento.ATIVACAO)
                {
                    XElement loteRps = xElementoRaiz.Element(XName.Get("LoteRps", "http://www.abrasf.org.br/nfse.xsd"));
                    if (loteRps != null)
                    {
                        XElement listaRps = loteRps.Element(XName.Get("ListaRps", "http://www.abrasf.org.br/nfse.xsd"));
                        // Thrown on purpose so the catch below turns a missing ListaRps into the
                        // same "not a valid xml" message as a missing LoteRps.
                        if (listaRps == null)
                            throw new NullReferenceException();

                        IEnumerable<XElement> rpsEnumeravel = listaRps.Elements(XName.Get("Rps", "http://www.abrasf.org.br/nfse.xsd"));
                        // An empty ListaRps gets its own message; the general catch below rethrows
                        // it with that message text.
                        if (!rpsEnumeravel.Any())
                            throw new Exception("O arquivo informado não contém Notas Fiscais de Serviço");

                        xInfRps = rpsEnumeravel.ToList();
                    }
                    else
                    {
                        // A missing LoteRps also goes to the "not a valid xml" message.
                        throw new NullReferenceException();
                    }
                }
                else
                {
                    // Other modes expect the Rps directly under the root. It is wrapped in a
                    // one-item list so the loop below handles both shapes the same way.
                    XElement rps = xElementoRaiz.Element(XName.Get("Rps", "http://www.abrasf.org.br/nfse.xsd"));
                    xInfRps = new List<XElement>() { rps };
                }
            }
            catch (NullReferenceException)
            {
                // Any NullReferenceException from the lookups above, thrown on purpose or not,
                // becomes this one message.
                throw new Exception("Arquivo informado não é um xml válido");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            
            // Notes are added in document order; a missing InfDeclaracaoPrestacaoServico throws
            // and ends the loop, leaving any notes already added in the lote.
            foreach (XElement infRps in xInfRps)
            {
                NotaFiscalServico notaAProcessar = new NotaFiscalServico { IdEmitente = _emitente.Id };
                xElementoBuscado = infRps.Element(XName.Get("InfDeclaracaoPrestacaoServico", "http://www.abrasf.org.br/nfse.xsd"));
                if (xElementoBuscado == null) throw new Exception("A nota informada não contém informações.");

                // Cleared for each note so an earlier note's error is not counted again.
                _mensagemErro = null;
                string idNota = string.Empty;
                try
                {
                    // idNota is passed by ref so that the number read before a later failure is
                    // still visible to the catch below.
                    SetarDadosGeraisNota(xElementoBuscado, notaAProcessar, ref idNota);

                    // SetarDadosGeraisNota reports a missing IdentificacaoRps by appending text
                    // instead of throwing, so that case is detected here.
                    if (!string.IsNullOrEmpty(_mensagemErro))
                    {
                        _loteAProcessar.StatusLote = StatusLote.FalhaValidacao;
                    }
                }
                catch (Exception ex)
                {
                    // The status is never reset in this loop, so one failing note leaves the whole
                    // lote at FalhaValidacao. If Numero itself failed to parse, idNota is still
                    // empty and the message reads "Nota:  Mensagem: ...".
                    _loteAProcessar.StatusLote = StatusLote.FalhaValidacao;
                    _mensagemErro = "Nota: " + idNota + " Mensagem: " + ex.Message;
                }

                try
                {
                    // Loading the RPS into an XmlDocument is where an XmlException can arise; when
                    // it does, the note is not added and only the error text below is recorded.
                    XmlReader xReader = infRps.CreateReader();
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.Load(xReader);

                    // The stored XML is the whole Rps element, including its Abrasf namespace.
                    notaAProcessar.NotaXml = infRps.ToString();
                    
                    notaAProcessar.Lote = _loteAProcessar;
                    // Notes that failed validation are still included; only the lote status and
                    // message record the problem.
                    _loteAProcessar.IncluirNotaFiscalServico(notaAProcessar);

                    // String concatenation treats a null _mensagemErro, or a null MensagemErro, as
                    // empty, so a clean note adds nothing.
                    _loteAProcessar.MensagemErro += _mensagemErro;
                }
                catch (XmlException)
                {
                    _loteAProcessar.MensagemErro += " Erro ao incluir a nota n°: " + idNota + " no lote.";
                }
            }
        }

        /// <summary>
        /// Runs after signing, so it checks the signed XML against the GovDigital schema set.
        /// </summary>
        private void ValidarSchema()
        {
            try
            {
                Dictionary<System.IO.Stream, string> listaSchemas = SchemasAbrasf.ObterSchemasGovDigital();

                ValidadorSchema validador = new ValidadorSchema(listaSchemas) { ArquivoXML = _loteAProcessar.XmlLoteGerado };
                // On failure the lote is saved with an empty NumeroRecibo before the exception is
                // thrown, so the failed attempt is persisted; this needs the repository from
                // SetConfiguracao.
                if (!validador.Validar())
                {
                    string msgErro = validador.Mensagem;
                    _loteAProcessar.NumeroRecibo = string.Empty;
                    _repoLoteNFse.Salvar(_loteAProcessar);
                    throw new ApplicationException("Lote com problemas de validacao de schema. Erros: " + msgErro);
                }
            }
            catch (ApplicationException)
            {
                throw;
            }
        }


        /// <summary>
        /// Despite its name, infRps here receives the InfDeclaracaoPrestacaoServico element; the
        /// Rps looked up below is its child.
        /// </summary>
        private void SetarDadosGeraisNota(XElement infRps, NotaFiscalServico notaAProcessar, ref string idNota)
        {
            // A missing Rps child leaves this null, and the next line then throws
            // NullReferenceException, which ProcessarNotas catches and turns into a
            // FalhaValidacao.
            XElement xElementoRps = infRps.Element(XName.Get("Rps", "http://www.abrasf.org.br/nfse.xsd"));
            XElement xElementoIdentificacao = xElementoRps.Element(XName.Get("IdentificacaoRps", "http://www.abrasf.org.br/nfse.xsd"));
            if (xElementoIdentificacao != null)
            {
                XElement xElementoNumero = xElementoIdentificacao.Element(XName.Get("Numero", "http://www.abrasf.org.br/nfse.xsd"));
                if (xElementoNumero != null)
                {
                    // Convert.ToInt32 throws on text such as "12a", before idNota is assigned, so
                    // the caller reports that note without a number.
                    notaAProcessar.NumeroRps = Convert.ToInt32(xElementoNumero.Value);
                    idNota = xElementoNumero.Value;
                }
                    

                XElement xElementoSerie = xElementoIdentificacao.Element(XName.Get("Serie", "http://www.abrasf.org.br/nfse.xsd"));
                if (xElementoSerie != null)
                    notaAProcessar.Serie = xElementoSerie.Value;
            }
            else
            {
                // Appended with a leading space so several messages can be joined; ProcessarNotas
                // sees the non-empty text and flags the lote.
                _mensagemErro += " Elemento IdentificacaoRps não existe";
            }
        }

        #endregion Metodos para Processar Abrasf

        #region Reconstrução XMLs - Padrão GovDigital (Webservice Própria, baseado nas especificações Abrasf)
        /// <summary>
        /// Always throws, so callers of this processor have to use the GerarNFSe transform instead.
        /// </summary>
        public string TransformarXmlLotePadraoEmXmlEspecifico(string xmlPadrao)
        {
            throw new NotImplementedException("Envio de lote no padrão GovDigital: somente GerarNFSe é permitido!");
        }

        /// <summary>
        /// Rebuilds the first RPS of a host-namespace document as a GerarNfseEnvio string in the
        /// Abrasf namespace; the result is not signed here. Any exception inside, including the
        /// ApplicationExceptions thrown on purpose, is wrapped by the outer catch with a prefix and
        /// the full input XML.
        /// </summary>
        public string TransformarXmlGerarNFSePadraoEmXmlEspecifico(string xmlPadrao)
        {
            try
            {
                const string ns = "http://www.abrasf.org.br/nfse.xsd";

                // Carrega o XML via XDocument
                XDocument doc = XDocument.Parse(xmlPadrao);

                // Busca os elementos com tratamento de null-check
                XElement root = doc.Root
                    ?? throw new ApplicationException("Elemento Raiz inexistente no envio Lote: " + xmlPadrao);

                // The path read is root/LoteRps/ListaRps/first child/Rps/IdentificacaoRps. A
                // missing step throws a message that names the element and includes the whole
                // input.
                XElement eLoteRps = root.Element(XName.Get("LoteRps", xmlnsHost))
                    ?? throw new ApplicationException("Elemento LoteRps não identificado no XML: " + xmlPadrao);

                XElement eListaRps = eLoteRps.Element(XName.Get("ListaRps", xmlnsHost))
                    ?? throw new ApplicationException("Elemento ListaRps não identificado no XML: " + xmlPadrao);

                // With an empty ListaRps the next statement's ElementAt(0) throws
                // ArgumentOutOfRangeException, which the outer catch wraps.
                IEnumerable<XElement> listaRespostas = eListaRps.Elements()
                    ?? throw new ApplicationException("Nenhum Elemento InfDeclaracaoPrestacaoServico localizado no XML: " + xmlPadrao);

                // Only the first child of ListaRps is used, whatever its name; any further RPS in
                // the input are ignored.
                XElement eInfRps = listaRespostas.ElementAt(0)
                    ?? throw new ApplicationException("Nenhum Elemento Rps localizado no XML: " + xmlPadrao);

                XElement eRps = eInfRps.Element(XName.Get("Rps", xmlnsHost))
                    ?? throw new ApplicationException("Não foi possível identificar o RPS para envio: " + xmlPadrao);

                XElement eIdentificacaoRps = eRps.Element(XName.Get("IdentificacaoRps", xmlnsHost))
                    ?? throw new ApplicationException("Elemento IdentificacaoRps não encontrado: " + xmlPadrao);

                // Prestador must exist in the input, but its content is not read: the output
                // Prestador comes from the configured emitente.
                XElement eInfDeclaracaoServ = eInfRps.Element(XName.Get("Prestador", xmlnsHost))
                    ?? throw new ApplicationException("Elemento Prestador não localizado no XML: " + xmlPadrao);

                XElement eTomadorServ = eInfRps.Element(XName.Get("TomadorServico", xmlnsHost))
                    ?? throw new ApplicationException("Elemento TomadorServico não localizado no XML: " + xmlPadrao);

                XElement eServico = eInfRps.Element(XName.Get("Servico", xmlnsHost))
                    ?? throw new ApplicationException("Elemento Servico não localizado no XML: " + xmlPadrao);

                XElement eValores = eServico.Element(XName.Get("Valores", xmlnsHost))
                    ?? throw new ApplicationException("Elemento Valores não localizado no XML: " + xmlPadrao);

                XElement eConstrucaoCivil = eInfRps.Element(XName.Get("ConstrucaoCivil", xmlnsHost));

                // Datas basicas
                XElement eDataEmissao = eRps.Element(XName.Get("DataEmissao", xmlnsHost))
                    ?? eRps.Element(XName.Get("DataEmissao")); // tenta sem namespace tambem
                DateTime dataEmissao;
                // A missing or unparseable DataEmissao falls back to the current local time
                // instead of failing.
                if (!DateTime.TryParse(eDataEmissao?.Value, out dataEmissao))
                    dataEmissao = DateTime.Now;

                // Numero do lote
                int numeroLote;
                int.TryParse(eLoteRps.Element(XName.Get("NumeroLote", xmlnsHost))?.Value, out numeroLote);

                // Numero e Serie do RPS
                int numeroRps;
                // TryParse leaves 0 when Numero is missing or not an integer, which yields
                // Id="Rps0" and Numero 0 in the output.
                int.TryParse(eIdentificacaoRps.Element(XName.Get("Numero", xmlnsHost))?.Value, out numeroRps);
                string serieRps = eIdentificacaoRps.Element(XName.Get("Serie", xmlnsHost))?.Value;

                // Regime Especial de Tributacao (TAG adicional GovDigital - RegimeEspecialTributacao vs RegimeEspecial Abrasf)
                int regimeEspecialTributacao;
                // Missing or non-numeric text gives 0, and the tag is then left out of the output.
                int.TryParse(eInfRps.Element(XName.Get("RegimeEspecialTributacao", xmlnsHost))?.Value, out regimeEspecialTributacao);

                // The serie is the only RPS field checked for content; this exception is also
                // wrapped by the outer catch.
                if (string.IsNullOrEmpty(serieRps))
                    throw new ApplicationException("Serie da NFse não pode estar em branco!");

                // Montar XML no formato GovDigital
                StringBuilder sbXmlGovDigital = new StringBuilder();

                // Declaração raiz
                sbXmlGovDigital.AppendLine("<GerarNfseEnvio xmlns=\"" + ns + "\">");
                // Every element appended below inherits the default Abrasf namespace declared on
                // GerarNfseEnvio, because they are written as unprefixed text.
                sbXmlGovDigital.AppendLine("<Rps>");

                // --- InfDeclaracaoPrestacaoServico (elemento real do XML Abrasf - GovDigital) ---
                sbXmlGovDigital.AppendLine("<InfDeclaracaoPrestacaoServico Id=\"Rps" + numeroRps + "\">");
                // The order of blocks written here is Rps, Competencia, Servico, Prestador,
                // Tomador, then the optional regime and the two flags; moving a block changes the
                // element sequence that the receiving schema sees.
                sbXmlGovDigital.AppendLine("<Rps>");
                sbXmlGovDigital.AppendLine("<IdentificacaoRps>");
                // Numero is the parsed integer, so leading zeros are lost: "007" is written as 7,
                // and the Id above becomes "Rps7".
                sbXmlGovDigital.AppendLine(string.Format("<Numero>{0}</Numero>", numeroRps));
                sbXmlGovDigital.AppendLine("<Serie>" + SecurityElement.Escape(serieRps) + "</Serie>");
                // Tipo and Status are fixed at 1 whatever the input says.
                sbXmlGovDigital.AppendLine("<Tipo>1</Tipo>");
                sbXmlGovDigital.AppendLine("</IdentificacaoRps>");
                // Only the date part is kept; the same date is used for Competencia below.
                sbXmlGovDigital.AppendLine(string.Format("<DataEmissao>{0:yyyy-MM-dd}</DataEmissao>", dataEmissao));
                sbXmlGovDigital.AppendLine("<Status>1</Status>");
                sbXmlGovDigital.AppendLine("</Rps>");
                sbXmlGovDigital.AppendLine(string.Format("<Competencia>{0:yyyy-MM-dd}</Competencia>", dataEmissao));

                // --- Bloco Serviço ---
                sbXmlGovDigital.AppendLine("<Servico>");
                // Valores comes first inside Servico, followed by the service fields, matching the
                // order the helper summaries describe.
                sbXmlGovDigital.Append(GerarDadosValoresServico(eValores));
                sbXmlGovDigital.Append(GerarDadosServicos(eServico));
                sbXmlGovDigital.AppendLine("</Servico>");

                // --- Bloco Prestador ---
                sbXmlGovDigital.Append(GerarDadosPrestador());

                // --- Bloco Tomador ---
                sbXmlGovDigital.Append(GerarDadosTomador(eTomadorServ, eServico));

                // --- Campos adicionais GovDigital no fim do InfDeclaracaoPrestacaoServico ---
                if (regimeEspecialTributacao > 0)
                    sbXmlGovDigital.AppendLine("<RegimeEspecialTributacao>" + regimeEspecialTributacao + "</RegimeEspecialTributacao>");
                // OptanteSimplesNacional and IncentivoFiscal are required: if either is missing,
                // .Value on null throws and the whole transform fails.
                sbXmlGovDigital.AppendLine("<OptanteSimplesNacional>" + SecurityElement.Escape(eInfRps.Element(XName.Get("OptanteSimplesNacional", xmlnsHost)).Value) + "</OptanteSimplesNacional>");
                sbXmlGovDigital.AppendLine("<IncentivoFiscal>" + SecurityElement.Escape(eInfRps.Element(XName.Get("IncentivoFiscal", xmlnsHost)).Value) + "</IncentivoFiscal>");

                sbXmlGovDigital.AppendLine("</InfDeclaracaoPrestacaoServico>");
                sbXmlGovDigital.AppendLine("</Rps>");
                sbXmlGovDigital.AppendLine("</GerarNfseEnvio>");

                // The string has no XML declaration and still contains line breaks from
                // AppendLine.
                return sbXmlGovDigital.ToString();
            }
            catch (Exception ex)
            {
                // The wrapped message keeps only ex.Message, not the inner exception, and repeats
                // the full input XML.
                throw new ApplicationException("Erro ao montar XML GovDigital de Gerar NFSe: " + ex.Message + " - XmlPadrão: " + xmlPadrao);
            }
        }


        /// <summary>
        /// Bloco Valores - elementos obrigatorios na sequencia definida pelo XSD GovDigital
        /// </summary>
        private string GerarDadosValoresServico(XElement elValores)
        {
            // Valores possíveis de redução e imposto
            decimal valorDeducoes;
            // Every element read in this method must exist in Valores, including the
            // Ixvinia_Aliq* and ValTotTributos ones that are never written out, because .Value on
            // a missing element throws. TryParse uses the current culture, and unparseable text
            // counts as zero.
            decimal.TryParse(elValores.Element(XName.Get("ValorDeducoes", xmlnsHost)).Value, out valorDeducoes);

            decimal aliqPis;
            decimal.TryParse(elValores.Element(XName.Get("Ixvinia_AliqPis", xmlnsHost)).Value, out aliqPis);

            decimal valorPis;
            decimal.TryParse(elValores.Element(XName.Get("ValorPis", xmlnsHost)).Value, out valorPis);

            decimal aliqCofins;
            decimal.TryParse(elValores.Element(XName.Get("Ixvinia_AliqCofins", xmlnsHost)).Value, out aliqCofins);

            decimal valorCofins;
            decimal.TryParse(elValores.Element(XName.Get("ValorCofins", xmlnsHost)).Value, out valorCofins);

            decimal aliqInss;
            decimal.TryParse(elValores.Element(XName.Get("Ixvinia_AliqInss", xmlnsHost)).Value, out aliqInss);

            decimal valorInss;
            decimal.TryParse(elValores.Element(XName.Get("ValorInss", xmlnsHost)).Value, out valorInss);

            decimal aliqIr;
            decimal.TryParse(elValores.Element(XName.Get("Ixvinia_AliqIr", xmlnsHost)).Value, out aliqIr);

            decimal valorIr;
            decimal.TryParse(elValores.Element(XName.Get("ValorIr", xmlnsHost)).Value, out valorIr);

            decimal aliqCsll;
            decimal.TryParse(elValores.Element(XName.Get("Ixvinia_AliqCsll", xmlnsHost)).Value, out aliqCsll);

            decimal valorCsll;
            decimal.TryParse(elValores.Element(XName.Get("ValorCsll", xmlnsHost)).Value, out valorCsll);

            decimal outrasRetencoes;
            decimal.TryParse(elValores.Element(XName.Get("OutrasRetencoes", xmlnsHost)).Value, out outrasRetencoes);

            decimal valorTributos;
            decimal.TryParse(elValores.Element(XName.Get("ValTotTributos", xmlnsHost)).Value, out valorTributos);

            decimal valorIss;
            decimal.TryParse(elValores.Element(XName.Get("ValorIss", xmlnsHost)).Value, out valorIss);

            decimal aliquota;
            decimal.TryParse(elValores.Element(XName.Get("Aliquota", xmlnsHost)).Value, out aliquota);

            decimal descondicionado;
            decimal.TryParse(elValores.Element(XName.Get("DescontoIncondicionado", xmlnsHost)).Value, out descondicionado);

            decimal descCondicionado;
            decimal.TryParse(elValores.Element(XName.Get("DescontoCondicionado", xmlnsHost)).Value, out descCondicionado);

            StringBuilder sbValores = new StringBuilder();
            sbValores.AppendLine("<Valores>");
            // ValorServicos is always written as given in the input, without being parsed.
            sbValores.AppendLine("<ValorServicos>" + SecurityElement.Escape(elValores.Element(XName.Get("ValorServicos", xmlnsHost)).Value) + "</ValorServicos>");
            // Each optional value is written only when its parsed amount is above zero, and the
            // original input text, not the parsed decimal, is what gets written; for example
            // ValorPis "0.00" is omitted while "12.50" is copied as "12.50".
            if (valorDeducoes > decimal.Zero)
                sbValores.AppendLine("<ValorDeducoes>" + SecurityElement.Escape(elValores.Element(XName.Get("ValorDeducoes", xmlnsHost)).Value) + "</ValorDeducoes>");

            if (valorPis > decimal.Zero)
                sbValores.AppendLine("<ValorPis>" + SecurityElement.Escape(elValores.Element(XName.Get("ValorPis", xmlnsHost)).Value) + "</ValorPis>");
                
            if (valorCofins > decimal.Zero )
                sbValores.AppendLine("<ValorCofins>" + SecurityElement.Escape(elValores.Element(XName.Get("ValorCofins", xmlnsHost)).Value) + "</ValorCofins>");
                
            if (valorInss > decimal.Zero)
                sbValores.AppendLine("<ValorInss>" + SecurityElement.Escape(elValores.Element(XName.Get("ValorInss", xmlnsHost)).Value) + "</ValorInss>");
                
            if (valorIr > decimal.Zero)
                sbValores.AppendLine("<ValorIr>" + SecurityElement.Escape(elValores.Element(XName.Get("ValorIr", xmlnsHost)).Value) + "</ValorIr>");
                
            if (valorCsll > decimal.Zero)
                sbValores.AppendLine("<ValorCsll>" + SecurityElement.Escape(elValores.Element(XName.Get("ValorCsll", xmlnsHost)).Value) + "</ValorCsll>");

            if(outrasRetencoes > decimal.Zero)
                sbValores.AppendLine("<OutrasRetencoes>" + SecurityElement.Escape(elValores.Element(XName.Get("OutrasRetencoes", xmlnsHost)).Value) + "</OutrasRetencoes>");

            if (valorIss > decimal.Zero)
                sbValores.AppendLine("<ValorIss>" + SecurityElement.Escape(elValores.Element(XName.Get("ValorIss", xmlnsHost)).Value) + "</ValorIss>");

            if (aliquota > decimal.Zero)
                sbValores.AppendLine("<Aliquota>" + SecurityElement.Escape(elValores.Element(XName.Get("Aliquota", xmlnsHost)).Value) + "</Aliquota>");

            // DescontoIncondicionado is written unconditionally, even when it is zero, unlike
            // DescontoCondicionado below.
            sbValores.AppendLine("<DescontoIncondicionado>" + SecurityElement.Escape(elValores.Element(XName.Get("DescontoIncondicionado", xmlnsHost)).Value) + "</DescontoIncondicionado>");
            if (descCondicionado > decimal.Zero)
                sbValores.AppendLine("<DescontoCondicionado>" + SecurityElement.Escape(elValores.Element(XName.Get("DescontoCondicionado", xmlnsHost)).Value) + "</DescontoCondicionado>");

            sbValores.AppendLine("</Valores>");

            return sbValores.ToString();
        }

        /// <summary>
        /// Bloco Servico - cada sub-elemento na ordem do XSD GovDigital
        /// </summary>
        private string GerarDadosServicos(XElement elServico)
        {
            // ItemListaServico, IssRetido and every other element read in this method must exist,
            // since .Value on a missing element throws and fails the transform.
            string itemListaServico = elServico.Element(XName.Get("ItemListaServico", xmlnsHost)).Value;
            // Undotted codes get a dot after the first two characters: "0107" becomes "01.07".
            // Input shorter than four characters makes Substring throw, and any characters after
            // the fourth are dropped, so "01070" also becomes "01.07".
            if (!itemListaServico.Contains("."))
                itemListaServico = itemListaServico.Substring(0, 2) + "." + itemListaServico.Substring(2, 2);

            string issRetido = elServico.Element(XName.Get("IssRetido", xmlnsHost)).Value;

            StringBuilder sbServico = new StringBuilder();
            sbServico.AppendLine("<IssRetido>" + SecurityElement.Escape(issRetido) + "</IssRetido>");

            // ResponsavelRetencao is read and written only when IssRetido is exactly "1";
            // otherwise it is not needed in the input.
            if (issRetido == "1")
                sbServico.AppendLine("<ResponsavelRetencao>" + SecurityElement.Escape(elServico.Element(XName.Get("ResponsavelRetencao", xmlnsHost)).Value) + "</ResponsavelRetencao>");

            // The output ItemListaServico keeps the raw input text; only CodigoTributacaoMunicipio
            // gets the dotted form computed above.
            sbServico.AppendLine("<ItemListaServico>" + SecurityElement.Escape(elServico.Element(XName.Get("ItemListaServico", xmlnsHost)).Value) + "</ItemListaServico>");
            sbServico.AppendLine("<CodigoCnae>" + SecurityElement.Escape(elServico.Element(XName.Get("CodigoCnae", xmlnsHost)).Value) + "</CodigoCnae>");
            sbServico.AppendLine("<CodigoTributacaoMunicipio>" + SecurityElement.Escape(itemListaServico) + "</CodigoTributacaoMunicipio>");
            sbServico.AppendLine("<Discriminacao>" + SecurityElement.Escape(elServico.Element(XName.Get("Discriminacao", xmlnsHost)).Value) + "</Discriminacao>");
            sbServico.AppendLine("<CodigoMunicipio>" + SecurityElement.Escape(elServico.Element(XName.Get("CodigoMunicipio", xmlnsHost)).Value) + "</CodigoMunicipio>");
            // The Servico country code is fixed, while the Tomador's CodigoPais is copied from the
            // input Servico element.
            sbServico.AppendLine("<CodigoPais>1058</CodigoPais>");
            sbServico.AppendLine("<ExigibilidadeISS>" + SecurityElement.Escape(elServico.Element(XName.Get("ExigibilidadeIss", xmlnsHost)).Value) + "</ExigibilidadeISS>");
            sbServico.AppendLine("<MunicipioIncidencia>" + SecurityElement.Escape(elServico.Element(XName.Get("MunicipioIncidencia", xmlnsHost)).Value) + "</MunicipioIncidencia>");
            // MunicipioPrestacao repeats the input CodigoMunicipio; no separate input element is
            // read for it.
            sbServico.AppendLine("<MunicipioPrestacao>" + SecurityElement.Escape(elServico.Element(XName.Get("CodigoMunicipio", xmlnsHost)).Value) + "</MunicipioPrestacao>");
            // Dots are removed from the NBS code: "1.2345.67" is written as "1234567".
            sbServico.AppendLine("<CodigoNBS>" + SecurityElement.Escape(elServico.Element(XName.Get("CodigoNbs", xmlnsHost)).Value.Replace(".", "")) + "</CodigoNBS>");
            // Input names are matched case-sensitively and differ in case from the output tags,
            // for example cIndOp is read and CIndOp is written.
            sbServico.AppendLine("<CIndOp>" + SecurityElement.Escape(elServico.Element(XName.Get("cIndOp", xmlnsHost)).Value) + "</CIndOp>");
            sbServico.AppendLine("<CClassTribReg>" + SecurityElement.Escape(elServico.Element(XName.Get("cClassTribReg", xmlnsHost)).Value) + "</CClassTribReg>");

            return sbServico.ToString();
        }

        /// <summary>
        /// Bloco Prestador - usa CNPJ e InscricaoMunicipal da configuração do emitente
        /// </summary>
        private string GerarDadosPrestador()
        {
            // Uses _emitente, so SetConfiguracao must have been called; with a null emitente this
            // throws and the transform fails.
            StringBuilder sbPrestador = new StringBuilder();
            sbPrestador.Append("<Prestador>");
            sbPrestador.AppendLine("<CpfCnpj>");
            // CNPJ and InscricaoMunicipal are copied exactly as configured, with only XML escaping
            // applied.
            sbPrestador.AppendLine("<Cnpj>" + SecurityElement.Escape(_emitente.CNPJ) + "</Cnpj>");
            sbPrestador.AppendLine("</CpfCnpj>");
            sbPrestador.AppendLine("<InscricaoMunicipal>" + SecurityElement.Escape(_emitente.InscricaoMunicipal) + "</InscricaoMunicipal>");
            sbPrestador.AppendLine("</Prestador>");
            return sbPrestador.ToString();
        }

        /// <summary>
        /// Bloco Tomador - monta integralmente o Tomador no padrão GovDigital
        /// </summary>
        private string GerarDadosTomador(XElement elTomador, XElement elServico)
        {
            // IdentificacaoTomador and CpfCnpj are required; a missing one leaves a null that
            // throws on the next lookup.
            XElement eIdentTomador = elTomador.Element(XName.Get("IdentificacaoTomador", xmlnsHost));
            XElement eCpfCnpj = eIdentTomador.Element(XName.Get("CpfCnpj", xmlnsHost));
            // When both Cpf and Cnpj are present, Cpf wins; when neither is present, the Cnpj
            // branch below throws on a null element.
            XElement eCpf = eCpfCnpj.Element(XName.Get("Cpf", xmlnsHost));
            XElement eCnpj = eCpfCnpj.Element(XName.Get("Cnpj", xmlnsHost));

            XElement eEndereco = elTomador.Element(XName.Get("Endereco", xmlnsHost));
            XElement eContato = elTomador.Element(XName.Get("Contato", xmlnsHost));

            // Optional: when absent or empty, no InscricaoMunicipal is written for the tomador.
            string inscricaoEstadual = eIdentTomador.Element(XName.Get("Ixvinia_InscricaoEstadual", xmlnsHost))?.Value;

            StringBuilder sbTomador = new StringBuilder();
            sbTomador.AppendLine("<Tomador>");

            // IdentificacaoTomador: CpfCnpj + InscricaoMunicipal
            sbTomador.AppendLine("<IdentificacaoTomador>");
            sbTomador.AppendLine("<CpfCnpj>");
            // Only one identifier is ever written inside CpfCnpj.
            if (eCpf != null)
                sbTomador.AppendLine("<Cpf>" + SecurityElement.Escape(eCpf.Value) + "</Cpf>");
            else
                sbTomador.AppendLine("<Cnpj>" + SecurityElement.Escape(eCnpj.Value) + "</Cnpj>");
            sbTomador.AppendLine("</CpfCnpj>");

            // InscricaoEstadual no XML GovDigital fica dentro de IdentificacaoTomador como InscricaoMunicipal quando existe
            if (!string.IsNullOrEmpty(inscricaoEstadual))
                sbTomador.Append("<InscricaoMunicipal>" + SecurityElement.Escape(inscricaoEstadual) + "</InscricaoMunicipal>");

            // RazaoSocial and the Endereco block with all six of its children are required in the
            // input; only Contato and its children are optional.
            sbTomador.AppendLine("</IdentificacaoTomador>");

            // RazaoSocial
            sbTomador.AppendLine("<RazaoSocial>" + SecurityElement.Escape(elTomador.Element(XName.Get("RazaoSocial", xmlnsHost)).Value) + "</RazaoSocial>");

            // Endereco
            sbTomador.AppendLine("<Endereco>");
            // The inner Endereco tag repeats the name of its parent block, as in the input
            // structure.
            sbTomador.AppendLine("<Endereco>" + SecurityElement.Escape(eEndereco.Element(XName.Get("Endereco", xmlnsHost)).Value) + "</Endereco>");
            sbTomador.AppendLine("<Numero>" + SecurityElement.Escape(eEndereco.Element(XName.Get("Numero", xmlnsHost)).Value) + "</Numero>");
            sbTomador.AppendLine("<Bairro>" + SecurityElement.Escape(eEndereco.Element(XName.Get("Bairro", xmlnsHost)).Value) + "</Bairro>");
            sbTomador.AppendLine("<CodigoMunicipio>" + SecurityElement.Escape(eEndereco.Element(XName.Get("CodigoMunicipio", xmlnsHost)).Value) + "</CodigoMunicipio>");
            sbTomador.AppendLine("<Uf>" + SecurityElement.Escape(eEndereco.Element(XName.Get("Uf", xmlnsHost)).Value) + "</Uf>");
            // CodigoPais is taken from the input Servico element, not from the tomador's address.
            sbTomador.AppendLine("<CodigoPais>" + SecurityElement.Escape(elServico.Element(XName.Get("CodigoPais", xmlnsHost)).Value) + "</CodigoPais>");
            sbTomador.AppendLine("<Cep>" + SecurityElement.Escape(eEndereco.Element(XName.Get("Cep", xmlnsHost)).Value) + "</Cep>");
            sbTomador.AppendLine("</Endereco>");

            // Contato
            if (eContato != null)
            {
                // Telefone and Email are each optional; a Contato with neither still produces an
                // empty Contato element.
                XElement eTelefone = eContato.Element(XName.Get("Telefone", xmlnsHost));
                XElement eEmail = eContato.Element(XName.Get("Email", xmlnsHost));
                sbTomador.AppendLine("<Contato>");
                if (eTelefone != null) sbTomador.AppendLine("<Telefone>" + SecurityElement.Escape(eTelefone.Value) + "</Telefone>");
                if (eEmail != null) sbTomador.AppendLine("<Email>" + SecurityElement.Escape(eEmail.Value) + "</Email>");
                sbTomador.AppendLine("</Contato>");
            }

            sbTomador.AppendLine("</Tomador>");

            return sbTomador.ToString();
        }

        #endregion
    }
}
