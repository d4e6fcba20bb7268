/*
 * Converts RPS XML from the host's standard namespace into the layout of the target namespace,
 * then parses the converted XML into a LoteNFSe and signs it. Callers store collaborators with
 * SetConfiguracao, build the specific XML with one of the Transformar methods, then pass it to
 * ObterLote. ObterLote picks a path from the processing type given to the constructor. The
 * single-note path runs ProcessarNota then AssinarRps; the batch path reads NumeroLote, then runs
 * ProcessarNotas then AssinarRpsLote. Both paths fill the one shared _loteAProcessar instance. The
 * series read during transformation, or set through SetarSerieNota, is kept in _salvaSerie and
 * copied into each parsed note.
 */
using MelleVik.Aplicacao.NFSe.Schema;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using MelleVik.Modelo.Repositorios;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.NFSe.Processador.Publica
{
    /// <summary>
    /// Processor for a single processing mode chosen at construction. Its instance fields carry
    /// state between the transformation calls and ObterLote, so one instance serves one sequence of
    /// calls.
    /// </summary>
    public class ProcessadorLoteNFSePublica : IProcessadorLoteNFSe, IProcessadorPublica
    {
        /// <summary>
        /// Decides in ObterLote which path runs; any value other than the three handled there makes
        /// ObterLote return null.
        /// </summary>
        private readonly TipoProcessamento _tipoProcessamento;
        /// <summary>
        /// XML passed to ObterLote. Each step parses it again on its own, and the signers take it
        /// as their input.
        /// </summary>
        private string xmlEnvio;
        private Emitente _emitente;
        private X509Certificate2 _certificadoX509;
        private Certificado _certificado;
        private IRepositorioLoteNFSe _repoLoteNFse;
        /// <summary>
        /// The only lot this processor fills. Every ObterLote call works on and returns this same
        /// instance.
        /// </summary>
        private readonly LoteNFSe _loteAProcessar = new LoteNFSe();
        private WebServiceNFSe _webService;

        /// <summary>
        /// Namespace of the incoming standard XML read by the Transformar methods.
        /// </summary>
        private const string xmlnsHost = "http://www.ixvinia.com.br/HostNFe";
        /// <summary>
        /// Namespace of the generated XML, and of the elements the ObterLote paths look up.
        /// </summary>
        private const string xmlns = "http://www.publica.inf.br";
        /// <summary>
        /// Error text for the note being parsed. It is reset before each note and appended to the
        /// lot's MensagemErro when the note is added.
        /// </summary>
        private string _mensagemErro;
        /// <summary>
        /// Series read from the input IdentificacaoRps, or set by SetarSerieNota.
        /// SetarDadosGeraisNota copies it into each note, while the generated XML always carries
        /// the fixed series 5000.
        /// </summary>
        private string _salvaSerie;

        /// <summary>
        /// Only records the mode; collaborators arrive later through SetConfiguracao.
        /// </summary>
        public ProcessadorLoteNFSePublica(TipoProcessamento tipoProcessamento)
        {
            _tipoProcessamento = tipoProcessamento;
        }

        /// <summary>
        /// Returns the shared lot after filling it from xmlLote, or null when the mode is not one
        /// of the handled values.
        /// </summary>
        public LoteNFSe ObterLote(string xmlLote)
        {
            // Configuration is copied onto the lot before parsing, so the lot carries the emitter,
            // certificate and web service even when a later step throws.
            _loteAProcessar.Emitente = _emitente;
            _loteAProcessar.Certificado = _certificado;
            _loteAProcessar.WebService = _webService;

            xmlEnvio = xmlLote;
            LoteNFSe retorno = null;
            // Both sending modes share the batch path; GerarNota takes the single-note path.
            switch (_tipoProcessamento)
            {
                case TipoProcessamento.DireraEnviar:
                case TipoProcessamento.FireSoapEnviar:
                    retorno = ProcessarGeracaoLote();
                    break;
                case TipoProcessamento.GerarNota:
                    retorno = ProcessarGeracaoNota();
                    break;
            }

            return retorno;
        }

        /// <summary>
        /// Must run before ObterLote and the Transformar methods, since they read _emitente and
        /// _certificadoX509 without null checks.
        /// </summary>
        public void SetConfiguracao(Emitente emitente, Certificado certificado, X509Certificate2 certificateX509, IRepositorioLoteNFSe repoLoteNFse, WebServiceNFSe webService, string xmlAdicional)
        {
            _emitente = emitente;
            _certificado = certificado;
            _certificadoX509 = certificateX509;
            _repoLoteNFse = repoLoteNFse;
            _webService = webService;
        }

        /// <summary>
        /// Parsing runs before signing. The signer works on xmlEnvio and not on the parsed notes,
        /// and its output becomes the lot's generated XML.
        /// </summary>
        private LoteNFSe ProcessarGeracaoNota()
        {
            ProcessarNota();
            AssinarRps();
            return _loteAProcessar;
        }

        /// <summary>
        /// Reads the lot number from root/LoteRps/NumeroLote, then parses every Rps and signs at
        /// both RPS and lot level.
        /// </summary>
        private LoteNFSe ProcessarGeracaoLote()
        {
            try
            {
                XDocument xDoc = XDocument.Parse(xmlEnvio, LoadOptions.None);
                XElement elRoot = xDoc.Root;
                XElement elLoteRps = elRoot.Element(XName.Get("LoteRps", xmlns));

                if (elLoteRps != null)
                {
                    XElement elNumeroLote = elLoteRps.Element(XName.Get("NumeroLote", xmlns));
                    // Convert.ToInt32 turns "12" into 12; a value that is not numeric throws
                    // FormatException, which the general catch below wraps with the full exception
                    // text.
                    if (elNumeroLote != null) _loteAProcessar.Sequencia = Convert.ToInt32(elNumeroLote.Value);
                }
            }
            catch (XmlException exception)
            {
                // Errors from parsing the XML keep only their message in a plain Exception.
                throw new Exception(exception.Message);
            }
            catch (Exception exception)
            {
                throw new Exception($"Não foi possível gerar o lote! {exception}");

            }

            // These run outside the try, so their own exceptions reach the caller without the "Não
            // foi possível gerar o lote" prefix.
            ProcessarNotas();
            AssinarRpsLote();

            return _loteAProcessar;
        }

        /// <summary>
        /// Single-note parsing. It expects the root to have an Rps child in the target namespace
        /// and builds one NotaFiscalServico from it.
        /// </summary>
        private void ProcessarNota()
        {
            // Parsing sits outside the try, so malformed XML surfaces as the XmlException from
            // XDocument.Parse.
            XDocument xDocument = XDocument.Parse(xmlEnvio, LoadOptions.None);
            IList<XElement> xmlElements;
            try
            {
                XElement elRoot = xDocument.Root;
                var xmlRps = elRoot.Element(XName.Get("Rps", xmlns));
                xmlElements = new List<XElement> { xmlRps };
            }
            catch (NullReferenceException)
            {
                throw new Exception("Arquivo informado não é um xml válido");
            }
            catch (Exception excepion)
            { throw new Exception(excepion.Message); }

            foreach (XElement elRps in xmlElements)
            {
                var notaServico = new NotaFiscalServico { IdEmitente = _emitente.Id };

                // InfRps is accepted either in the target namespace or with no namespace; only
                // when both are missing does the note fail.
                XElement infRps = elRps.Element(XName.Get("InfRps", xmlns));
                if (infRps == null)
                {
                    infRps = elRps.Element(XName.Get("InfRps"));
                    if (infRps == null)
                        throw new Exception("A nota informada não contém informações.");
                }
                // Reset here so text from an earlier note cannot be appended twice.
                _mensagemErro = null;
                string idNota = string.Empty;
                // A failure while reading note data does not drop the note. The lot is marked
                // FalhaEnviarRps, the message is recorded, and the note is still added below.
                try
                {
                    SetarDadosGeraisNota(infRps, notaServico, idNota);

                    if (!String.IsNullOrEmpty(_mensagemErro))
                    {
                        _loteAProcessar.StatusLote = StatusLote.FalhaEnviarRps;
                    }
                }
                catch (Exception e)
                {
                    _loteAProcessar.StatusLote = StatusLote.FalhaEnviarRps;

                    _mensagemErro = "Nota: " + idNota + " Mensagem: " + e.Message;
                }
                try
                {
                    // Loading the element into an XmlDocument confirms it reads as XML. On
                    // XmlException the note is not added, and only a short message goes to the
                    // lot.
                    XmlReader declaracao = elRps.CreateReader();
                    var doc = new XmlDocument();
                    doc.Load(declaracao);

                    // Stores the element's serialized text, including the InfRps subtree.
                    notaServico.NotaXml = elRps.ToString();
                    notaServico.Lote = _loteAProcessar;

                    _loteAProcessar.IncluirNotaFiscalServico(notaServico);
                    // Appending a null _mensagemErro adds nothing, so notes without errors leave
                    // MensagemErro unchanged.
                    _loteAProcessar.MensagemErro += _mensagemErro;
                }
                catch (XmlException)
                {
                    _loteAProcessar.MensagemErro += " Erro ao incluir a nota n°: " + idNota + " no lote.";
                }
            }
        }

        /// <summary>
        /// Signs the InfRps inside Rps over the whole xmlEnvio and stores the signed text as the
        /// lot's generated XML.
        /// </summary>
        private void AssinarRps()
        {
            var assinador = new AssinadorXMLAbrasf(_certificadoX509, xmlEnvio);
            string xmlAssinado = assinador.AssinarRpsPublica("InfRps", "Rps");
            _loteAProcessar.SetXmlLoteGerado(xmlAssinado);
        }

        /// <summary>
        /// Validates the lot's generated XML against the schemas from SchemasAbrasf. On failure it
        /// clears NumeroRecibo, saves the lot through the repository, then throws an
        /// ApplicationException carrying the validator's message.
        /// </summary>
        private void ValidarSchema()
        {
            try
            {
                Dictionary<System.IO.Stream, string> schemas = SchemasAbrasf.ObterSchemasPublica();

                var validador = new ValidadorSchema(schemas)
                {
                    ArquivoXML = _loteAProcessar.XmlLoteGerado
                };

                if (!validador.Validar())
                {
                    string mensagem = validador.Mensagem;
                    _loteAProcessar.NumeroRecibo = String.Empty;

                    // Salva o lote com sequencia atual na tabela do banco... caso nota correta, não gere outro...
                    _repoLoteNFse.Salvar(_loteAProcessar);

                    throw new ApplicationException("Lote com problemas de validação de schema. Erros: " + mensagem);
                }
            }
            catch (ApplicationException)
            {
                // Rethrows with the original stack; exceptions of other types are not caught here
                // and propagate unchanged.
                throw;
            }
        }

        /// <summary>
        /// Batch parsing. It walks root/LoteRps/ListaRps/Rps in the target namespace and builds one
        /// NotaFiscalServico per Rps found.
        /// </summary>
        private void ProcessarNotas()
        {
            XDocument xDocument = XDocument.Parse(xmlEnvio, LoadOptions.None);
            IList<XElement> xmlElements = null;
            try
            {
                XElement elRoot = xDocument.Root;
                XElement elLote = elRoot.Element(XName.Get("LoteRps", xmlns));
                if (elLote != null)
                {
                    // A missing ListaRps is turned into NullReferenceException so the catch below
                    // reports it as an invalid XML file.
                    var xmlLista = elLote.Element(XName.Get("ListaRps", xmlns)) ?? throw new NullReferenceException();
                    var elDeclaracao = xmlLista.Elements(XName.Get("Rps", xmlns));
                    // An empty ListaRps is rejected; the general catch rethrows it with the same
                    // message.
                    if (!elDeclaracao.Any())
                        throw new Exception("O arquivo informado não contém RPS de Serviços!");

                    xmlElements = elDeclaracao.ToList();
                }
            }
            catch (NullReferenceException)
            {
                throw new Exception("Arquivo informado não é um xml válido");
            }
            catch (Exception excepion)
            { throw new Exception(excepion.Message); }

            foreach (XElement elRps in xmlElements)
            {
                var notaServico = new NotaFiscalServico { IdEmitente = _emitente.Id };

                // Unlike the single-note path, there is no fallback to an InfRps without a
                // namespace.
                XElement infRps = elRps.Element(XName.Get("InfRps", xmlns)) ?? throw new Exception("Rps não contém informações");

                // Cleared per RPS so each note's error text stands alone.
                _mensagemErro = null;
                string idRps = String.Empty;

                // As in ProcessarNota, a data error flags the lot as FalhaEnviarRps but the RPS is
                // still added.
                try
                {
                    SetarDadosGeraisNota(infRps, notaServico, idRps);

                    if (!String.IsNullOrEmpty(_mensagemErro))
                        _loteAProcessar.StatusLote = StatusLote.FalhaEnviarRps;
                }
                catch (Exception e)
                {
                    _loteAProcessar.StatusLote = StatusLote.FalhaEnviarRps;
                    _mensagemErro = "Rps: " + idRps + " - Mensagem: " + e.Message;
                }
                try
                {
                    // Stores doc.InnerXml, the text reloaded through XmlDocument, rather than the
                    // element's ToString output used by the single-note path.
                    XmlReader declaracao = elRps.CreateReader();
                    var doc = new XmlDocument();
                    doc.Load(declaracao);
                    notaServico.NotaXml = doc.InnerXml;
                    notaServico.Lote = _loteAProcessar;

                    _loteAProcessar.IncluirNotaFiscalServico(notaServico);
                    _loteAProcessar.MensagemErro += _mensagemErro;
                }
                catch (XmlException)
                {
                    _loteAProcessar.MensagemErro += "Erro ao incluir RPS no: " + idRps + " no lote";
                }
            }
        }

        /// <summary>
        /// Signs in two passes. First each InfRps inside Rps is signed. Then the output of that
        /// pass is signed again at LoteRps within EnviarLoteRpsEnvio, so the lot signature is
        /// computed over XML that already holds the RPS signatures.
        /// </summary>
        private void AssinarRpsLote()
        {
            string elementoRps = "Rps";
            string ElementoInf = "InfRps"; // Nome do elemento cuja assinatura do atributo será realizada. Ex: Conforme manual Versão V01.
            string elementoLote = "EnviarLoteRpsEnvio";
            // Element whose attribute the lot-level signature references, paired with the root
            // element name above.
            string ElementoLoteInf = "LoteRps";

            try
            {
                var assinadorXmlAbrasfRps = new AssinadorXMLAbrasf(_certificadoX509, xmlEnvio);
                string xmlAssinadoRps = assinadorXmlAbrasfRps.AssinarRpsPublica(elementoRps, ElementoInf);

                // The second signer receives xmlAssinadoRps, not xmlEnvio; swapping the order
                // would leave the RPS signatures outside the lot signature.
                var assinadorXmlAbrasfLote = new AssinadorXMLAbrasf(_certificadoX509, xmlAssinadoRps);
                string xmlAssinadoLote = assinadorXmlAbrasfLote.AssinarRpsPublica(elementoLote, ElementoLoteInf);

                _loteAProcessar.SetXmlLoteGerado(xmlAssinadoLote);

                // In debug mode the signed lot is written to a file whose name holds the current
                // date and time. For example, 9:05:07 adds "_09_05_07" after the date.
                if (ConfiguracaoHost.FlagDebug)
                {
                    var data = DateTime.Now.ToString("yyyy-MM-dd");
                    data += $"_{DateTime.Now.Hour:00}_{DateTime.Now.Minute:00}_{DateTime.Now.Second:00}";
                    string nomeArq = $"EnviarLoteRpsEnvio_{data}.xml";

                    ConfiguracaoHost.SalvarXmlFuncaoDebug(nomeArq, xmlAssinadoLote);
                }
            }
            catch (Exception e)
            {
                // Any failure in signing or in the debug dump is rewrapped with only its message.
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Copies the RPS number from IdentificacaoRps/Numero into NumeroRps, then sets Serie from
        /// _salvaSerie. A missing IdentificacaoRps does not throw; it adds text to _mensagemErro,
        /// which the callers check right after this call.
        /// </summary>
        private void SetarDadosGeraisNota(XElement infRps, NotaFiscalServico notaAProcessar, string idNota)
        {
            var elIdentificadorRps = infRps.Element(XName.Get("IdentificacaoRps", xmlns));
            if (elIdentificadorRps != null)
            {
                XElement elNumeroRps = elIdentificadorRps.Element(XName.Get("Numero", xmlns));
                if (elNumeroRps != null)
                {
                    // Non-numeric text throws FormatException here, and the caller's catch turns
                    // it into a FalhaEnviarRps status.
                    notaAProcessar.NumeroRps = Convert.ToInt32(elNumeroRps.Value);

                    idNota = elNumeroRps.Value;
                }

                notaAProcessar.Serie = this._salvaSerie;
            }
            else
            {
                _mensagemErro += " Elemento IdentificacaoRps não existe";
            }
        }

        /// <summary>
        /// Builds a GerarNfseEnvio document with one Rps from the first
        /// InfDeclaracaoPrestacaoServico under LoteRps/ListaRps. Each required element in the chain
        /// throws an ApplicationException carrying the whole input when missing. ConstrucaoCivil
        /// and the charge element are read but not emitted.
        /// </summary>
        public string TransformarXmlGerarNFSePadraoEmXmlEspecifico(string xmlPadrao)
        {

            try
            {
                XDocument xDoc = XDocument.Parse(xmlPadrao);
                XElement elRoot = xDoc.Root ?? throw new ApplicationException("Elemento Raiz inexistente: " + xmlPadrao);

                XElement elLoteRps = elRoot.Element(XName.Get("LoteRps", xmlnsHost)) ?? throw new ApplicationException("Não localizado o elemento LoteRps no xml: " + xmlPadrao);

                XElement elListaRps = elLoteRps.Element(XName.Get("ListaRps", xmlnsHost)) ?? throw new ApplicationException("Não localizado o elemento ListaRps no xml: " + xmlPadrao);

                XElement elInfRps = elListaRps.Element(XName.Get("InfDeclaracaoPrestacaoServico", xmlnsHost)) ?? throw new ApplicationException("Não localizado o elemento InfDeclaracaoPrestacaoServico no xml: " + xmlPadrao);

                XElement elRps = elInfRps.Element(XName.Get("Rps", xmlnsHost)) ?? throw new ApplicationException("Não localizado o elemento Rps no xml: " + xmlPadrao);

                XElement elIdRps = elRps.Element(XName.Get("IdentificacaoRps", xmlnsHost)) ?? throw new ApplicationException("Não localizado o elemento IdentificaoRps no xml: " + xmlPadrao);

                XElement elServico = elInfRps.Element(XName.Get("Servico", xmlnsHost)) ?? throw new ApplicationException("Não localizado o elemento Servico no xml: " + xmlPadrao);

                XElement elPrestador = elInfRps.Element(XName.Get("Prestador", xmlnsHost)) ?? throw new ApplicationException("Não localizado o elemento Prestador no xml: " + xmlPadrao);

                XElement elTomador = elInfRps.Element(XName.Get("TomadorServico", xmlnsHost)) ?? throw new ApplicationException("Não localizado o elemento TomadorServico no xml: " + xmlPadrao);

                XElement elConstrucao = elInfRps.Element(XName.Get("ConstrucaoCivil", xmlnsHost));

                XElement elCobranca = elInfRps.Element(XName.Get("Ixvinia_Cobranca", xmlnsHost));

                XElement elibscbs = elInfRps.Element(XName.Get("IBSCBS", xmlnsHost));

                // The Id attribute is taken from the host namespace first, then without a
                // namespace. When neither exists, Escape(null) returns null and the output gets
                // id="".
                var atId = elInfRps.Attribute(XName.Get("Id", xmlnsHost)) ?? elInfRps.Attribute(XName.Get("Id"));

                var xml = new StringBuilder();

                xml.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                xml.Append("<GerarNfseEnvio xmlns=\"http://www.publica.inf.br\">");
                xml.Append("<Rps>");
                // The output attribute is lowercase "id", whatever the input's attribute name.
                xml.Append("<InfRps id=\"" + EscaparTexto(atId?.Value) + "\">");

                // Also stores the input series in _salvaSerie as a side effect.
                xml.Append(MontarIdentificacaoRps(elIdRps));

                xml.Append("<DataEmissao>" + EscaparTexto(elRps.Element(XName.Get("DataEmissao", xmlnsHost))?.Value) + "</DataEmissao>");
                xml.Append("<NaturezaOperacao>" + EscaparTexto(elInfRps.Element(XName.Get("NaturezaOperacao", xmlnsHost))?.Value) + "</NaturezaOperacao>");
                xml.Append("<OptanteSimplesNacional>" + EscaparTexto(elInfRps.Element(XName.Get("OptanteSimplesNacional", xmlnsHost))?.Value) + "</OptanteSimplesNacional>");
                // The input IncentivoFiscal value is written under the output name
                // IncentivadorCultural.
                xml.Append("<IncentivadorCultural>" + EscaparTexto(elInfRps.Element(XName.Get("IncentivoFiscal", xmlnsHost))?.Value) + "</IncentivadorCultural>");
                xml.Append("<Status>" + EscaparTexto(elRps.Element(XName.Get("Status", xmlnsHost))?.Value) + "</Status>");


                // The Servico, Prestador and Tomador blocks appear in the output in this append
                // order. MontarDadosServicos also throws for v04 emitters whose input lacks
                // IBSCBS.
                xml.Append(MontarDadosServicos(elServico, elibscbs));

                xml.Append(MontarDadosPrestador());

                xml.Append(MontarDadosTomador(elTomador));

                xml.Append("</InfRps></Rps>");
                xml.Append("</GerarNfseEnvio>");

                return xml.ToString();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Builds an EnviarLoteRpsEnvio document holding exactly one Rps, taken from the first
        /// InfDeclaracaoPrestacaoServico in the input. The required-element chain works as in the
        /// single-note transform, with Valores also required.
        /// </summary>
        public string TransformarXmlLotePadraoEmXmlEspecifico(string xmlPadrao)
        {
            var xml = new StringBuilder();
            try
            {
                string xmln = xmlns;
                string xmlns_xsi = "http://www.w3.org/2001/XMLSchema-instance";
                string xmlns_schemaLocation = "http://www.publica.inf.br/schema_nfse_v03.xsd";

                XDocument xDoc = XDocument.Parse(xmlPadrao);
                XElement elRoot = xDoc.Root ?? throw new ApplicationException("Elemento Raiz inexistente: " + xmlPadrao);

                XElement elLoteRps = elRoot.Element(XName.Get("LoteRps", xmlnsHost)) ?? throw new ApplicationException("Não localizado o elemento LoteRps no xml: " + xmlPadrao);

                XElement elListaRps = elLoteRps.Element(XName.Get("ListaRps", xmlnsHost)) ?? throw new ApplicationException("Não localizado o elemento ListaRps no xml: " + xmlPadrao);

                XElement elInfRps = elListaRps.Element(XName.Get("InfDeclaracaoPrestacaoServico", xmlnsHost)) ?? throw new ApplicationException("Não localizado o elemento InfDeclaracaoPrestacaoServico no xml: " + xmlPadrao);

                XElement elRps = elInfRps.Element(XName.Get("Rps", xmlnsHost)) ?? throw new ApplicationException("Não localizado o elemento Rps no xml: " + xmlPadrao);

                XElement elIdRps = elRps.Element(XName.Get("IdentificacaoRps", xmlnsHost)) ?? throw new ApplicationException("Não localizado o elemento IdentificaoRps no xml: " + xmlPadrao);

                XElement elServico = elInfRps.Element(XName.Get("Servico", xmlnsHost)) ?? throw new ApplicationException("Não localizado o elemento Servico no xml: " + xmlPadrao);

                XElement elValores = elServico.Element(XName.Get("Valores", xmlnsHost)) ?? throw new ApplicationException("Não localizado o elemento Valores no xml: " + xmlPadrao);

                XElement elPrestador = elInfRps.Element(XName.Get("Prestador", xmlnsHost)) ?? throw new ApplicationException("Não localizado o elemento Prestador no xml: " + xmlPadrao);

                XElement elTomador = elInfRps.Element(XName.Get("TomadorServico", xmlnsHost)) ?? throw new ApplicationException("Não localizado o elemento TomadorServico no xml: " + xmlPadrao);

                XElement elConstrucao = elInfRps.Element(XName.Get("ConstrucaoCivil", xmlnsHost));

                XElement elCobranca = elInfRps.Element(XName.Get("Ixvinia_Cobranca", xmlnsHost));

                XElement elibscbs = elInfRps.Element(XName.Get("IBSCBS", xmlnsHost));

                int numeroLote;
                // TryParse leaves 0 on missing or non-numeric text, so the lot id becomes "LOTE0".
                // A NumeroLote of 15 gives id "LOTE15" and NumeroLote 15.
                int.TryParse(elLoteRps.Element(XName.Get("NumeroLote", xmlnsHost))?.Value, out numeroLote);

                int numeroRps;
                // A Numero of 42 gives Rps id "RPS42" and InfRps id "Inf42"; a missing or invalid
                // value gives 0 in both.
                int.TryParse(elIdRps.Element(XName.Get("Numero", xmlnsHost))?.Value, out numeroRps);

                DateTime competencia;
                // A failed parse leaves DateTime.MinValue, which the yyyy-MM format below writes
                // as "0001-01". Only year and month of a parsed value reach Competencia.
                DateTime.TryParse(elRps.Element(XName.Get("DataEmissao", xmlnsHost))?.Value, out competencia);

                // Kept for SetarDadosGeraisNota during a later ObterLote; the output Serie stays
                // fixed at 5000 and Tipo at 1.
                _salvaSerie = elIdRps.Element(XName.Get("Serie", xmlnsHost))?.Value;

                xml.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                xml.Append($"<EnviarLoteRpsEnvio xmlns=\"{xmln}\" xmlns:xsi=\"{xmlns_xsi}\" xsi:schemaLocation=\"{xmlns_schemaLocation}\">");

                xml.Append($"<LoteRps id=\"LOTE{numeroLote}\" versao=\"3.01\">");
                xml.Append($"<NumeroLote>{numeroLote}</NumeroLote>");
                xml.Append("<Cnpj>" + _emitente.CNPJ + "</Cnpj>");
                xml.Append("<InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</InscricaoMunicipal>");
                // QuantidadeRps is copied from the input even though only one Rps is written.
                xml.Append("<QuantidadeRps>" + EscaparTexto(elLoteRps.Element(XName.Get("QuantidadeRps", xmlnsHost))?.Value) + "</QuantidadeRps>");

                xml.Append("<ListaRps>");
                xml.Append($"<Rps id=\"RPS{numeroRps}\">");

                xml.Append($"<InfRps id=\"Inf{numeroRps}\">");
                xml.Append("<IdentificacaoRps>");
                xml.Append($"<Numero>{numeroRps}</Numero>");
                xml.Append("<Serie>5000</Serie>");
                xml.Append("<Tipo>1</Tipo>");
                xml.Append("</IdentificacaoRps>");
                xml.Append("<DataEmissao>" + EscaparTexto(elRps.Element(XName.Get("DataEmissao", xmlnsHost))?.Value) + "</DataEmissao>");
                xml.Append("<NaturezaOperacao>" + EscaparTexto(elInfRps.Element(XName.Get("NaturezaOperacao", xmlnsHost))?.Value) + "</NaturezaOperacao>");
                xml.Append("<OptanteSimplesNacional>" + EscaparTexto(elInfRps.Element(XName.Get("OptanteSimplesNacional", xmlnsHost))?.Value) + "</OptanteSimplesNacional>");
                xml.Append("<IncentivadorCultural>" + EscaparTexto(elInfRps.Element(XName.Get("IncentivoFiscal", xmlnsHost))?.Value) + "</IncentivadorCultural>");
                xml.Append($"<Competencia>{competencia:yyyy-MM}</Competencia>");
                xml.Append("<Status>" + EscaparTexto(elRps.Element(XName.Get("Status", xmlnsHost))?.Value) + "</Status>");

                GerarDadosServicosLote(elServico, elValores, xml);

                GerarDadosPrestadorLote(elPrestador, xml);

                GerarDadosTomadorLote(elTomador, xml);

                // ConstrucaoCivil is optional; when it is absent nothing is written for it.
                if (elConstrucao != null)
                    GerarDadosConstrucaoCivilLote(elConstrucao, xml);

                xml.Append("</InfRps>");
                xml.Append("</Rps>");
                xml.Append("</ListaRps>");
                xml.Append("</LoteRps>");
                xml.Append("</EnviarLoteRpsEnvio>");

                return xml.ToString();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Copies Numero and TipoRps (written as Tipo) into an IdentificacaoRps block. It records
        /// the input series in _salvaSerie while writing the fixed series 5000.
        /// </summary>
        private string MontarIdentificacaoRps(XElement elIdRps)
        {
            var xml = new StringBuilder();

            xml.Append("<IdentificacaoRps>");
            xml.Append("<Numero>" + EscaparTexto(elIdRps.Element(XName.Get("Numero", xmlnsHost))?.Value) + "</Numero>");

            _salvaSerie = elIdRps.Element(XName.Get("Serie", xmlnsHost))?.Value;
            xml.Append("<Serie>5000</Serie>");
            xml.Append("<Tipo>" + EscaparTexto(elIdRps.Element(XName.Get("TipoRps", xmlnsHost))?.Value) + "</Tipo>");
            xml.Append("</IdentificacaoRps>");

            return xml.ToString();
        }

        /// <summary>
        /// Writes Servico/Valores according to the emitter's schema version. v03 omits the six
        /// deduction and federal values and adds a TributosFederais/PisCofins block with
        /// TipoRetencaoPisCofins fixed at 2. Every version other than v03 writes the six values,
        /// and only v04 adds cNBS.
        /// </summary>
        private string MontarDadosServicos(XElement elServico, XElement elIBSCBS)
        {
            XElement elValores = elServico.Element(XName.Get("Valores", xmlnsHost)) ?? throw new ApplicationException("Não encontrado o elemento Valores no xml");

            // For v04 the IBSCBS element must exist in the input; only its presence is checked
            // here.
            if (_emitente.VersaoNfse == VersaoSchemaNfse.v04 && elIBSCBS == null) throw new ApplicationException("Não encontrado o elemento IBSCBS no xml");

            var xml = new StringBuilder();

            xml.Append("<Servico>");
            xml.Append("<Valores>");
            xml.Append("<ValorServicos>" + EscaparTexto(elValores.Element(XName.Get("ValorServicos", xmlnsHost))?.Value) + "</ValorServicos>");

            if (_emitente.VersaoNfse != VersaoSchemaNfse.v03)
            {
                xml.Append("<ValorDeducoes>" + EscaparTexto(elValores.Element(XName.Get("ValorDeducoes", xmlnsHost))?.Value) + "</ValorDeducoes>");
                xml.Append("<ValorPis>" + EscaparTexto(elValores.Element(XName.Get("ValorPis", xmlnsHost))?.Value) + "</ValorPis>");
                xml.Append("<ValorCofins>" + EscaparTexto(elValores.Element(XName.Get("ValorCofins", xmlnsHost))?.Value) + "</ValorCofins>");
                xml.Append("<ValorInss>" + EscaparTexto(elValores.Element(XName.Get("ValorInss", xmlnsHost))?.Value) + "</ValorInss>");
                xml.Append("<ValorIr>" + EscaparTexto(elValores.Element(XName.Get("ValorIr", xmlnsHost))?.Value) + "</ValorIr>");
                xml.Append("<ValorCsll>" + EscaparTexto(elValores.Element(XName.Get("ValorCsll", xmlnsHost))?.Value) + "</ValorCsll>");
            }

            // IssRetido is read from Servico, not from Valores, but written inside Valores.
            xml.Append("<IssRetido>" + EscaparTexto(elServico.Element(XName.Get("IssRetido", xmlnsHost))?.Value) + "</IssRetido>");
            xml.Append("<ValorIss>" + EscaparTexto(elValores.Element(XName.Get("ValorIss", xmlnsHost))?.Value) + "</ValorIss>");
            xml.Append("<OutrasRetencoes>" + EscaparTexto(elValores.Element(XName.Get("OutrasRetencoes", xmlnsHost))?.Value) + "</OutrasRetencoes>");
            xml.Append("<Aliquota>" + EscaparTexto(elValores.Element(XName.Get("Aliquota", xmlnsHost))?.Value) + "</Aliquota>");
            xml.Append("<DescontoIncondicionado>" + EscaparTexto(elValores.Element(XName.Get("DescontoIncondicionado", xmlnsHost))?.Value) + "</DescontoIncondicionado>");
            xml.Append("<DescontoCondicionado>" + EscaparTexto(elValores.Element(XName.Get("DescontoCondicionado", xmlnsHost))?.Value) + "</DescontoCondicionado>");

            if (_emitente.VersaoNfse == VersaoSchemaNfse.v03)
            {
                xml.Append("<TributosFederais>");
                xml.Append("<PisCofins>");
                xml.Append("<CST>" + EscaparTexto(elValores.Element(XName.Get("Ixvinia_CSTPisCofins", xmlnsHost))?.Value) + "</CST>");
                xml.Append("<ValorBasePisCofins>" + EscaparTexto(elValores.Element(XName.Get("Ixvinia_BasePisCofins", xmlnsHost))?.Value) + "</ValorBasePisCofins>");
                xml.Append("<PercentualAliquotaPis>" + EscaparTexto(elValores.Element(XName.Get("Ixvinia_AliqPis", xmlnsHost))?.Value) + "</PercentualAliquotaPis>");
                xml.Append("<PercentualAliquotaCofins>" + EscaparTexto(elValores.Element(XName.Get("Ixvinia_AliqCofins", xmlnsHost))?.Value) + "</PercentualAliquotaCofins>");
                xml.Append("<TipoRetencaoPisCofins>2</TipoRetencaoPisCofins>");
                xml.Append("</PisCofins>");
                xml.Append("</TributosFederais>");
            }

            xml.Append("</Valores>");

            // The output ItemListaServico takes its value from the input
            // CodigoTributacaoMunicipio.
            xml.Append("<ItemListaServico>" + EscaparTexto(elServico.Element(XName.Get("CodigoTributacaoMunicipio", xmlnsHost))?.Value) + "</ItemListaServico>");

            xml.Append("<Discriminacao>" + EscaparTexto(elServico.Element(XName.Get("Discriminacao", xmlnsHost))?.Value) + "</Discriminacao>");

            xml.Append("<CodigoMunicipio>" + EscaparTexto(elServico.Element(XName.Get("CodigoMunicipio", xmlnsHost))?.Value) + "</CodigoMunicipio>");

            if (_emitente.VersaoNfse == VersaoSchemaNfse.v04)
            {
                xml.Append("<cNBS>" + EscaparTexto(elServico.Element(XName.Get("CodigoNbs", xmlnsHost))?.Value) + "</cNBS>");
            }

            xml.Append("</Servico>");

            // The block is encoded to UTF-8 bytes and decoded back before it is returned.
            return ConverterUTF8(xml.ToString());
        }

        /// <summary>
        /// Prestador data comes from the configured emitter, not from the input Prestador element.
        /// </summary>
        private string MontarDadosPrestador()
        {
            var xml = new StringBuilder();

            xml.Append("<Prestador>");
            xml.Append("<Cnpj>" + _emitente.CNPJ + "</Cnpj>");
            xml.Append("<InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</InscricaoMunicipal>");
            xml.Append("</Prestador>");

            return xml.ToString();
        }

        /// <summary>
        /// IdentificacaoTomador, CpfCnpj and Endereco are required and throw ApplicationException
        /// when missing. Contato is optional.
        /// </summary>
        private string MontarDadosTomador(XElement elTomador)
        {
            var elContato = elTomador.Element(XName.Get("Contato", xmlnsHost));
            XElement elIdTomador = elTomador.Element(XName.Get("IdentificacaoTomador", xmlnsHost)) ?? throw new ApplicationException("Não encontrada identificação do tomador no xml");
            XElement elcpfCnpj = elIdTomador.Element(XName.Get("CpfCnpj", xmlnsHost)) ?? throw new ApplicationException("Não encontrado CPF/CNPJ do tomador no xml");
            XElement elEndereco = elTomador.Element(XName.Get("Endereco", xmlnsHost)) ?? throw new ApplicationException("Não encontrado endereço do tomador no xml");
            XElement elcpf = elcpfCnpj.Element(XName.Get("Cpf", xmlnsHost));
            XElement elcnpj = elcpfCnpj.Element(XName.Get("Cnpj", xmlnsHost));
            string complemento = elEndereco.Element(XName.Get("Complemento", xmlnsHost))?.Value;

            var xml = new StringBuilder();

            xml.Append("<Tomador>");
            xml.Append("<IdentificacaoTomador>");
            xml.Append("<CpfCnpj>");
            // Cpf wins whenever its element exists, even if empty; otherwise Cnpj is written, as
            // an empty element when it is also missing.
            if (elcpf != null) xml.Append("<Cpf>" + EscaparTexto(elcpf?.Value) + "</Cpf>");
            else xml.Append("<Cnpj>" + EscaparTexto(elcnpj?.Value) + "</Cnpj>");
            xml.Append("</CpfCnpj>");
            xml.Append("</IdentificacaoTomador>");
            xml.Append("<RazaoSocial>" + EscaparTexto(elTomador.Element(XName.Get("RazaoSocial", xmlnsHost))?.Value) + "</RazaoSocial>");
            xml.Append("<Endereco>");
            xml.Append("<Endereco>" + EscaparTexto(elEndereco.Element(XName.Get("Endereco", xmlnsHost))?.Value) + "</Endereco>");
            xml.Append("<Numero>" + EscaparTexto(elEndereco.Element(XName.Get("Numero", xmlnsHost))?.Value) + "</Numero>");
            // Complemento is written only when it has text.
            if (!String.IsNullOrEmpty(complemento)) xml.Append("<Complemento>" + EscaparTexto(complemento) + "</Complemento>");
            xml.Append("<Bairro>" + EscaparTexto(elEndereco.Element(XName.Get("Bairro", xmlnsHost))?.Value) + "</Bairro>");
            xml.Append("<CodigoMunicipio>" + EscaparTexto(elEndereco.Element(XName.Get("CodigoMunicipio", xmlnsHost))?.Value) + "</CodigoMunicipio>");
            xml.Append("<Uf>" + EscaparTexto(elEndereco.Element(XName.Get("Uf", xmlnsHost))?.Value) + "</Uf>");
            xml.Append("<Cep>" + EscaparTexto(elEndereco.Element(XName.Get("Cep", xmlnsHost))?.Value) + "</Cep>");
            xml.Append("</Endereco>");

            // Contato is written only for v04 emitters, only when at least one of Telefone or
            // Email has text, and each child only when it has text. The output uses the element
            // name EMail.
            if (_emitente.VersaoNfse == VersaoSchemaNfse.v04 && elContato != null)
            {
                var telefone = elContato.Element(XName.Get("Telefone", xmlnsHost));
                var email = elContato.Element(XName.Get("Email", xmlnsHost));

                if ((telefone != null && !string.IsNullOrEmpty(telefone.Value)) ||
                    (email != null && !string.IsNullOrEmpty(email.Value)))
                {
                    xml.Append("<Contato>");
                    if (telefone != null && !string.IsNullOrEmpty(telefone?.Value))
                        xml.Append("<Telefone>" + EscaparTexto(telefone.Value) + "</Telefone>");

                    if (email != null && !string.IsNullOrEmpty(email?.Value))
                        xml.Append("<EMail>" + EscaparTexto(email?.Value) + "</EMail>");

                    xml.Append("</Contato>");
                }

            }

            xml.Append("</Tomador>");

            return xml.ToString();
        }

        /// <summary>
        /// Builds an IBSCBS block with the incidence municipality code and name and a single vBC
        /// value, all read from the Servico element.
        /// </summary>
        private string MontarDadosIBSCBS(XElement elServico, XElement elIBSCBS)
        {
            var xml = new StringBuilder();

            xml.Append("<IBSCBS>");
            xml.Append("<cLocalidadeIncid>" + EscaparTexto(elServico.Element(XName.Get("MunicipioIncidencia", xmlnsHost))?.Value) + "</cLocalidadeIncid>");
            xml.Append("<xLocalidadeIncid>" + EscaparTexto(elServico.Element(XName.Get("Ixvinia_MunicipioIncidencia", xmlnsHost))?.Value) + "</xLocalidadeIncid>");
            xml.Append("<valores>");
            xml.Append("<vBC>" + EscaparTexto(elServico.Element(XName.Get("Ixvinia_BaseCalculo", xmlnsHost))?.Value) + "</vBC>");
            xml.Append("</valores>");
            xml.Append("</IBSCBS>");

            return xml.ToString();
        }

        /// <summary>
        /// Encodes the text to UTF-8 bytes and decodes them back with the same encoding.
        /// </summary>
        private string ConverterUTF8(string mensagem)
        {
            Encoding utf8 = Encoding.UTF8;

            byte[] utf8Bytes = utf8.GetBytes(mensagem);

            return utf8.GetString(utf8Bytes);
        }

        /// <summary>
        /// SecurityElement.Escape replaces &lt;, &gt;, &amp;, " and ' with XML entities and returns
        /// null for null input, which string concatenation writes as nothing.
        /// </summary>
        private static string EscaparTexto(string valor)
        {
            return SecurityElement.Escape(valor);
        }

        /// <summary>
        /// Returns the series last stored by a transformation or by SetarSerieNota, or null if
        /// neither has run.
        /// </summary>
        public string ObterSerieNota()
        {
            return _salvaSerie;
        }

        public void SetarSerieNota(string _serie)
        {
            _salvaSerie = _serie;
        }

        /// <summary>
        /// Writes the lot's service block with only ValorServicos and IssRetido inside Valores.
        /// Unlike MontarDadosServicos, ItemListaServico comes from the input element of the same
        /// name, and the version is not checked.
        /// </summary>
        private void GerarDadosServicosLote(XElement elServico, XElement elValores, StringBuilder xml)
        {
            xml.Append("<Servico>");
            xml.Append("<Valores>");
            xml.Append("<ValorServicos>" + EscaparTexto(elValores.Element(XName.Get("ValorServicos", xmlnsHost))?.Value) + "</ValorServicos>");
            xml.Append("<IssRetido>" + EscaparTexto(elServico.Element(XName.Get("IssRetido", xmlnsHost))?.Value) + "</IssRetido>");
            xml.Append("</Valores>");
            xml.Append("<ItemListaServico>" + EscaparTexto(elServico.Element(XName.Get("ItemListaServico", xmlnsHost))?.Value) + "</ItemListaServico>");
            xml.Append("<Discriminacao>" + EscaparTexto(elServico.Element(XName.Get("Discriminacao", xmlnsHost))?.Value) + "</Discriminacao>");
            xml.Append("<CodigoMunicipio>" + EscaparTexto(elServico.Element(XName.Get("CodigoMunicipio", xmlnsHost))?.Value) + "</CodigoMunicipio>");
            xml.Append("</Servico>");
        }

        /// <summary>
        /// The Prestador id attribute is fixed at "0001", and the CNPJ is wrapped in CpfCnpj,
        /// unlike the single-note Prestador block.
        /// </summary>
        private void GerarDadosPrestadorLote(XElement elPrestador, StringBuilder xml)
        {
            xml.Append("<Prestador id=\"0001\">");
            xml.Append("<CpfCnpj>");
            xml.Append("<Cnpj>" + _emitente.CNPJ + "</Cnpj>");
            xml.Append("</CpfCnpj>");
            xml.Append("<InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</InscricaoMunicipal>");
            xml.Append("</Prestador>");
        }

        /// <summary>
        /// There are no guards here. A missing IdentificacaoTomador, CpfCnpj or Endereco throws
        /// NullReferenceException, which TransformarXmlLotePadraoEmXmlEspecifico lets through.
        /// </summary>
        private void GerarDadosTomadorLote(XElement elTomador, StringBuilder xml)
        {
            XElement elIdTomador = elTomador.Element(XName.Get("IdentificacaoTomador", xmlnsHost));
            XElement elcpfCnpj = elIdTomador.Element(XName.Get("CpfCnpj", xmlnsHost));
            XElement elEndereco = elTomador.Element(XName.Get("Endereco", xmlnsHost));
            XElement elContato = elTomador.Element(XName.Get("Contato", xmlnsHost));
            XElement elcpf = elcpfCnpj.Element(XName.Get("Cpf", xmlnsHost));
            XElement elcnpj = elcpfCnpj.Element(XName.Get("Cnpj", xmlnsHost));


            xml.Append("<Tomador>");
            xml.Append("<IdentificacaoTomador>");
            xml.Append("<CpfCnpj>");
            // Cpf is used only when it has text; an empty Cpf falls back to Cnpj.
            if (elcpf != null && !string.IsNullOrEmpty(elcpf?.Value))
                xml.Append("<Cpf>" + EscaparTexto(elcpf?.Value) + "</Cpf>");
            else
                xml.Append("<Cnpj>" + EscaparTexto(elcnpj?.Value) + "</Cnpj>");
            xml.Append("</CpfCnpj>");
            xml.Append("</IdentificacaoTomador>");
            xml.Append("<RazaoSocial>" + EscaparTexto(elTomador.Element(XName.Get("RazaoSocial", xmlnsHost))?.Value) + "</RazaoSocial>");
            xml.Append("<Endereco>");
            xml.Append("<Endereco>" + EscaparTexto(elEndereco.Element(XName.Get("Endereco", xmlnsHost))?.Value) + "</Endereco>");
            xml.Append("<Numero>" + EscaparTexto(elEndereco.Element(XName.Get("Numero", xmlnsHost))?.Value) + "</Numero>");
            if (!String.IsNullOrEmpty(elEndereco.Element(XName.Get("Complemento", xmlnsHost))?.Value))
                xml.Append("<Complemento>" + EscaparTexto(elEndereco.Element(XName.Get("Complemento", xmlnsHost))?.Value) + "</Complemento>");
            xml.Append("<Bairro>" + EscaparTexto(elEndereco.Element(XName.Get("Bairro", xmlnsHost))?.Value) + "</Bairro>");
            xml.Append("<CodigoMunicipio>" + EscaparTexto(elEndereco.Element(XName.Get("CodigoMunicipio", xmlnsHost))?.Value) + "</CodigoMunicipio>");
            xml.Append("<Uf>" + EscaparTexto(elEndereco.Element(XName.Get("Uf", xmlnsHost))?.Value) + "</Uf>");
            xml.Append("<Cep>" + EscaparTexto(elEndereco.Element(XName.Get("Cep", xmlnsHost))?.Value) + "</Cep>");
            xml.Append("</Endereco>");

            // Contato is written for any schema version, and the child uses the name Email.
            if (elContato != null)
            {
                // Missing Telefone or Email elements become empty strings, so the checks below
                // only need to test for emptiness.
                var telefone = elContato.Element(XName.Get("Telefone", xmlnsHost))?.Value ?? String.Empty;
                var email = elContato.Element(XName.Get("Email", xmlnsHost))?.Value ?? String.Empty;
                if ((!String.IsNullOrEmpty(telefone)) || (!String.IsNullOrEmpty(email)))
                {
                    xml.Append("<Contato>");
                    if (!String.IsNullOrEmpty(telefone)) xml.Append("<Telefone>" + EscaparTexto(telefone) + "</Telefone>");
                    if (!String.IsNullOrEmpty(email)) xml.Append("<Email>" + EscaparTexto(email) + "</Email>");
                    xml.Append("</Contato>");
                }
            }
            xml.Append("</Tomador>");
        }

        /// <summary>
        /// ConstrucaoCivil is written only when CodigoObra or Art has text, and each child is
        /// written only when it has text. Both empty means no block at all.
        /// </summary>
        private void GerarDadosConstrucaoCivilLote(XElement elConstrucao, StringBuilder xml)
        {
            XElement elCodigoObra = elConstrucao.Element(XName.Get("CodigoObra", xmlnsHost));
            XElement elArt = elConstrucao.Element(XName.Get("Art", xmlnsHost));
            if (!string.IsNullOrEmpty(elCodigoObra?.Value) || !string.IsNullOrEmpty(elArt?.Value))
            {
                xml.Append("<ConstrucaoCivil>");
                if (!string.IsNullOrEmpty(elCodigoObra?.Value))
                    xml.Append("<CodigoObra>" + EscaparTexto(elCodigoObra?.Value) + "</CodigoObra>");

                if (!string.IsNullOrEmpty(elArt?.Value))
                    xml.Append("<Art>" + EscaparTexto(elArt?.Value) + "</Art>");

                xml.Append("</ConstrucaoCivil>");
            }
        }
    }
}
