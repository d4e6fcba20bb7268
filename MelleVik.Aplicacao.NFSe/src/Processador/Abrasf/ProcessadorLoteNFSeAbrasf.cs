/*
 * Turns an incoming NFS-e lot or single RPS XML into a LoteNFSe ready to send. ObterLote strips
 * any existing signature and picks a path by processing mode and the web service's system type.
 * Each lot path reads the lot number, builds one NotaFiscalServico per Rps element, signs the XML
 * and validates it against schemas. SetConfiguracao must run first, since every path reads the
 * emitter, certificate and web service it stores. Processing shares the mutable _xmlEnvio string
 * and the single _loteAProcessar instance: signing stores the final XML on the lot and validation
 * reads it back, so the order is parse, process notes, sign, validate. Per-note field errors are
 * recorded on the lot, while structural errors in the document throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Linq;
using MelleVik.Aplicacao.NFSe.Schema;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using MelleVik.Modelo.Repositorios;
using EnviarLoteRpsEnvio = MelleVik.Aplicacao.NFSe.WSSimpliss.EnviarLoteRpsEnvio;
using VersaoSchema = MelleVik.Modelo.Entidades.VersaoSchemaNfse;

namespace MelleVik.Aplicacao.NFSe.Processador.Abrasf
{
    public partial class ProcessadorLoteNFSeAbrasf : IProcessadorLoteNFSe, IProcessadorWebIss, IProcessadorSimpliss
    {
        /// <summary>
        /// Fixed at construction. XmlNota sends ObterLote down the single-RPS path, and XmlLote or
        /// XmlRps make note processing expect a LoteRps/ListaRps/Rps chain; any other mode reads
        /// one Rps directly under the root.
        /// </summary>
        private readonly TipoProcessamento _tipoProcessamento;
        /// <summary>
        /// The unsigned XML being worked on. ObterLote sets it, and AssinarXmlLoteWebIss rewrites
        /// it after replacing ListaRps with signed Rps elements.
        /// </summary>
        private string _xmlEnvio;
        /// <summary>
        /// Per-note error text. It is reset before each note and appended to the lot's MensagemErro
        /// once the note is included.
        /// </summary>
        private string _mensagemErro;

        private const string xmlnsHost = "http://www.ixvinia.com.br/HostNFe";

        private Emitente _emitente;
        /// <summary>
        /// X509 certificate handed to every signer constructed in these methods.
        /// </summary>
        private X509Certificate2 _certificateX509;
        private Certificado _certificado;
        private IRepositorioLoteNFSe _repoLoteNFse;
        /// <summary>
        /// Its TipoSistema drives dispatch in ObterLote, ProcessaGeracaoLote and AssinarXmlLote,
        /// while ProcessarNotas and SetarDadosGeraisNota switch on the emitter's TipoSistema
        /// instead.
        /// </summary>
        private WebServiceNFSe _webService;
        /// <summary>
        /// One lot per processor instance. ObterLote fills it and returns this same object, so a
        /// second ObterLote call on the same processor passes further notes into it.
        /// </summary>
        private readonly LoteNFSe _loteAProcessar = new LoteNFSe();
        private string _codIbge;
        /// <summary>
        /// ABRASF namespace used by the WebIss methods; ProcessaGeracaoLote, ProcessarNotas and
        /// SetarDadosGeraisNota declare locals of the same name that shadow it.
        /// </summary>
        private readonly string xmlns = "http://www.abrasf.org.br/nfse.xsd";

        private EnviarLoteRpsEnvio EnviarLoteRpsEnvio;
        private XElement root;
        private XElement elLoteRps;
        private XElement elListaRps;
        private IEnumerable<XElement> elInfDeclaracao;
        private XElement elDeclaracao;
        private XElement elRps;
        private XElement elIdRps;
        private XElement elPrestador;
        private XElement elTomador;
        private XElement elServico;
        private XElement elValores;
        private XElement elConstrucao;
        private XElement elDataEmissao;
        private DateTime dataEmissao;

        public ProcessadorLoteNFSeAbrasf(TipoProcessamento tipoProcessamento) => _tipoProcessamento = tipoProcessamento;

        /// <summary>
        /// Copies emitter, certificate and web service onto the lot, then dispatches. XmlNota
        /// always goes to ProcessaGeracaoNota, whatever the system type. WebIss chooses its V202 or
        /// plain path by the emitter's schema version. IssNet and Simpliss receive the XML as
        /// passed in, and the systems listed in the switch have their signature stripped and
        /// continue to ProcessaGeracaoLote.
        /// </summary>
        public LoteNFSe ObterLote(string xmlLote)
        {
            _loteAProcessar.Emitente = _emitente;
            _loteAProcessar.Certificado = _certificado;
            _loteAProcessar.WebService = _webService;
            if (_tipoProcessamento == TipoProcessamento.XmlNota)
            {
                _xmlEnvio = AssinadorXMLAbrasf.ObtemRpsSemAssinatura(xmlLote);
                return ProcessaGeracaoNota();
            }

            if (_webService.TipoSistema == EnumTipoSistema.WebIss)
            {
                // Only V202 takes the V202 path; any other version of a WebIss emitter uses
                // lot-level signature removal and ProcessaGeracaoLoteWebIss.
                if (_emitente.VersaoNfse == VersaoSchema.V202)
                {
                    _xmlEnvio = AssinadorXMLAbrasf.ObtemRpsSemAssinaturaV202(xmlLote);
                    return ProcessaGeracaoLoteWebIssV202();
                }
                else
                {
                    _xmlEnvio = AssinadorXMLAbrasf.ObtemLoteSemAssinatura(xmlLote);
                    return ProcessaGeracaoLoteWebIss();
                }
            }

            if (_webService.TipoSistema == EnumTipoSistema.IssNet)
            {
                // No signature removal happens here for IssNet or Simpliss; the raw lot XML goes
                // straight to their generation paths.
                _xmlEnvio = xmlLote;
                return ObterLoteIssNet();
            }
            if (_webService.TipoSistema == EnumTipoSistema.Simpliss)
            {
                _xmlEnvio = xmlLote;
                return ProcessarGeracaoLoteSimpliss();
            }

            // This switch only decides how the existing signature is stripped; every case then
            // continues to ProcessaGeracaoLote.
            switch (_webService.TipoSistema)
            {
                case EnumTipoSistema.Integra:
                case EnumTipoSistema.FGMaiss:
                case EnumTipoSistema.iiSystem:
                case EnumTipoSistema.Equiplano:
                case EnumTipoSistema.WebIss:
                case EnumTipoSistema.Abrasf202:
                case EnumTipoSistema.Abrasf203:
                case EnumTipoSistema.Abrasf204:
                case EnumTipoSistema.Abaco:
                case EnumTipoSistema.ABRASF:
                case EnumTipoSistema.ABRASFV2:
                case EnumTipoSistema.CDATAV2:
                case EnumTipoSistema.NotaBlu:
                case EnumTipoSistema.Recife:
                case EnumTipoSistema.Taubate:
                case EnumTipoSistema.Fiorilli:
                case EnumTipoSistema.Imbituba:
                case EnumTipoSistema.Floripa:
                case EnumTipoSistema.DSFG:
                case EnumTipoSistema.Santos:
                case EnumTipoSistema.Campinas:
                case EnumTipoSistema.Cuiaba:
                case EnumTipoSistema.EmbarqueNFe:
                case EnumTipoSistema.ISSOnLine:
                    _xmlEnvio = AssinadorXMLAbrasf.ObtemLoteSemAssinatura(xmlLote);
                    break;
                // Maceio uses a separate signature-removal routine from the other listed systems.
                case EnumTipoSistema.Maceio:
                    _xmlEnvio = AssinadorXMLAbrasf.ObterLoteSemAssinaturaDSFGinfes(xmlLote);
                    break;
            }

            return ProcessaGeracaoLote();
        }

        /// <summary>
        /// Stores the dependencies every generation path reads; call it before ObterLote.
        /// </summary>
        public void SetConfiguracao(Emitente emitente, Certificado certificado, X509Certificate2 certificateX509, IRepositorioLoteNFSe repoLoteNFse, WebServiceNFSe webService,
            string xmlAdicional)
        {
            _emitente = emitente;
            _certificado = certificado;
            _certificateX509 = certificateX509;
            _repoLoteNFse = repoLoteNFse;
            _webService = webService;
        }

        /// <summary>
        /// Reads NumeroLote into Sequencia, then processes notes, signs and validates in that
        /// order. Signing must come before validation because ValidarSchema reads the XML that
        /// AssinarXmlLote stored on the lot. Example: a NumeroLote of 15 gives Sequencia 15; a
        /// missing LoteRps or NumeroLote leaves Sequencia untouched; a value such as 1A fails
        /// Convert.ToInt32 and is rethrown with the prefix "Não foi possível gerar o lote!" plus
        /// the full exception text.
        /// </summary>
        private LoteNFSe ProcessaGeracaoLote()
        {
            try
            {
                // Default namespace for the lookups below. The switch overrides it for Maceio,
                // IssNet and Simpliss; the empty string used for Simpliss matches elements that
                // have no namespace.
                var xmlns = "http://www.abrasf.org.br/nfse.xsd";

                switch (_webService.TipoSistema)
                {
                    case EnumTipoSistema.Integra:
                    case EnumTipoSistema.FGMaiss:
                    case EnumTipoSistema.iiSystem:
                    case EnumTipoSistema.Equiplano:
                    case EnumTipoSistema.WebIss:
                    case EnumTipoSistema.Abrasf202:
                    case EnumTipoSistema.Abrasf203:
                    case EnumTipoSistema.Abrasf204:
                    case EnumTipoSistema.Abaco:
                    case EnumTipoSistema.ABRASF:
                    case EnumTipoSistema.ABRASFV2:
                    case EnumTipoSistema.CDATAV2:
                    case EnumTipoSistema.NotaBlu:
                    case EnumTipoSistema.Recife:
                    case EnumTipoSistema.Taubate:
                    case EnumTipoSistema.Fiorilli:
                    case EnumTipoSistema.Imbituba:
                    case EnumTipoSistema.Floripa:
                    case EnumTipoSistema.DSFG:
                    case EnumTipoSistema.Santos:
                    case EnumTipoSistema.Campinas:
                    case EnumTipoSistema.Cuiaba:
                    case EnumTipoSistema.EmbarqueNFe:
                    case EnumTipoSistema.ISSOnLine:
                        break;
                    case EnumTipoSistema.Maceio:

                        xmlns = "http:/www.abrasf.org.br/nfse.xsd";
                        break;
                    case EnumTipoSistema.IssNet:
                        // For IssNet the namespace depends on the emitter's schema version: V204
                        // uses the bare ABRASF namespace, while other versions use the IssNet
                        // envio schema namespace.
                        if (_emitente.VersaoNfse == VersaoSchemaNfse.V204)
                            xmlns = "http://www.abrasf.org.br";
                        else
                            xmlns = @"http://www.issnetonline.com.br/webserviceabrasf/vsd/servico_enviar_lote_rps_envio.xsd";
                        break;
                    case EnumTipoSistema.Simpliss:
                        xmlns = string.Empty;
                        break;
                }

                // A malformed document raises XmlException, which is rethrown below as a plain
                // Exception carrying only its message.
                var xDocument = XDocument.Parse(_xmlEnvio, LoadOptions.None);
                var root = xDocument.Root;
                var loteRps = root.Element(XName.Get("LoteRps", xmlns));
                if (loteRps != null)
                {
                    var element = loteRps.Element(XName.Get("NumeroLote", xmlns));
                    if (element != null) _loteAProcessar.Sequencia = Convert.ToInt32(element.Value);
                }
            }
            catch (XmlException e)
            {
                throw new Exception(e.Message);
            }
            catch (Exception ex)
            {
                throw new Exception("Não foi possível gerar o lote! " + ex);
            }

            ProcessarNotas();
            AssinarXmlLote();
            // IssNet validates through its own schema routine; every other system uses
            // ValidarSchema.
            if (_webService.TipoSistema == EnumTipoSistema.IssNet) ValidarSchemaIssNet();
            else ValidarSchema();

            return _loteAProcessar;
        }

        /// <summary>
        /// Single-RPS path. It uses the same note processing, but signs
        /// InfDeclaracaoPrestacaoServico inside Rps instead of LoteRps, and it reads no lot number.
        /// </summary>
        private LoteNFSe ProcessaGeracaoNota()
        {
            ProcessarNotas();
            AssinarRps();
            ValidarSchema();

            return _loteAProcessar;
        }

        #region Métodos ABRASF 2.0
        /// <summary>
        /// Signs InfDeclaracaoPrestacaoServico, with Rps as the second argument, and stores the
        /// signed XML as the lot's generated XML for ValidarSchema to read.
        /// </summary>
        private void AssinarRps()
        {
            var assinador = new AssinadorXMLAbrasf(_certificateX509, _xmlEnvio);

            var xmlAssinado = assinador.AssinarMensagemXml("InfDeclaracaoPrestacaoServico", "Rps");

            _loteAProcessar.SetXmlLoteGerado(xmlAssinado);
        }

        /// <summary>
        /// Chooses signer class and element names by system type; every branch ends with its result
        /// stored through SetXmlLoteGerado.
        /// </summary>
        private void AssinarXmlLote()
        {
            var xmlAssinado = string.Empty;

            if (_webService.TipoSistema == EnumTipoSistema.Fiorilli)
            {
                var assinador = new AssinadorXMLFiorilli(_certificateX509, _xmlEnvio);
                xmlAssinado = assinador.AssinarMensagemXml("LoteRps", "Rps");
            }
            else
            {
                var assinador = new AssinadorXMLAbrasf(_certificateX509, _xmlEnvio);

                if (this._webService.TipoSistema == EnumTipoSistema.Maceio)
                {
                    // Maceio gets two signatures using nfse-prefixed names. InfRps inside Rps is
                    // signed first, then a new signer built from that output signs LoteRps within
                    // EnviarLoteRpsEnvio, so the final XML carries both signatures.
                    xmlAssinado = assinador.AssinarMensagemXml("nfse:InfRps", "nfse:Rps");
                    assinador = new AssinadorXMLAbrasf(_certificateX509, xmlAssinado);
                    xmlAssinado = assinador.AssinarMensagemXml("nfse:LoteRps", "nfse:EnviarLoteRpsEnvio");

                }
                else if (_webService.TipoSistema == EnumTipoSistema.Simpliss)
                {
                    // Simpliss follows the same two-step pattern through AssinarRpsPublica, using
                    // unprefixed names.
                    xmlAssinado = assinador.AssinarRpsPublica("InfRps", "Rps");

                    assinador = new AssinadorXMLAbrasf(_certificateX509, xmlAssinado);
                    xmlAssinado = assinador.AssinarRpsPublica("LoteRps", "EnviarLoteRpsEnvio");
                }
                else
                    xmlAssinado = assinador.AssinarMensagemXml("LoteRps", "Rps");
            }

            _loteAProcessar.SetXmlLoteGerado(xmlAssinado);
        }

        /// <summary>
        /// Collects the Rps elements, then builds one NotaFiscalServico per element, tied to the
        /// emitter's Id and to this lot. The namespace comes from the emitter's system type and
        /// repeats the Maceio and Simpliss choices made in ProcessaGeracaoLote.
        /// </summary>
        private void ProcessarNotas()
        {
            var xmlDoc = XDocument.Parse(_xmlEnvio, LoadOptions.None);
            XElement infDeclaracao;
            IList<XElement> elementsNota = null;
            var xmlns = "http://www.abrasf.org.br/nfse.xsd";
            switch (_emitente.TipoSistema)
            {
                case EnumTipoSistema.Integra:
                case EnumTipoSistema.FGMaiss:
                case EnumTipoSistema.iiSystem:
                case EnumTipoSistema.Equiplano:
                case EnumTipoSistema.WebIss:
                case EnumTipoSistema.Abrasf202:
                case EnumTipoSistema.Abrasf203:
                case EnumTipoSistema.Abrasf204:
                case EnumTipoSistema.Abaco:
                case EnumTipoSistema.ABRASF:
                case EnumTipoSistema.ABRASFV2:
                case EnumTipoSistema.CDATAV2:
                case EnumTipoSistema.NotaBlu:
                case EnumTipoSistema.Recife:
                case EnumTipoSistema.Taubate:
                case EnumTipoSistema.Fiorilli:
                case EnumTipoSistema.Imbituba:
                case EnumTipoSistema.Floripa:
                case EnumTipoSistema.DSFG:
                case EnumTipoSistema.Santos:
                case EnumTipoSistema.Campinas:
                case EnumTipoSistema.Cuiaba:
                case EnumTipoSistema.EmbarqueNFe:
                case EnumTipoSistema.ISSOnLine:
                    break;
                case EnumTipoSistema.Maceio:
                    xmlns = "http:/www.abrasf.org.br/nfse.xsd";
                    break;
                case EnumTipoSistema.Simpliss:
                    xmlns = String.Empty;
                    break;
            }

            try
            {
                var elementNFSe = xmlDoc.Root;
                // Lot modes need the full LoteRps/ListaRps/Rps chain. A missing LoteRps or
                // ListaRps raises NullReferenceException, reported below as "Arquivo informado não
                // é um xml válido". An empty ListaRps throws its own message, which the general
                // catch rewraps unchanged.
                if (_tipoProcessamento == TipoProcessamento.XmlLote || _tipoProcessamento == TipoProcessamento.XmlRps)
                {
                    var lote = elementNFSe.Element(XName.Get("LoteRps", xmlns));
                    if (lote != null)
                    {
                        var listaRps = lote.Element(XName.Get("ListaRps", xmlns)) ??
                                               throw new NullReferenceException();
                        var nfse = listaRps.Elements(XName.Get("Rps", xmlns));
                        if (!nfse.Any())
                            throw new Exception("O arquivo informado não contém Notas Fiscais de Serviço");
                        elementsNota = nfse.ToList();
                    }
                    else
                        throw new NullReferenceException();
                }
                else
                {
                    // Single-note modes take the first Rps directly under the root.
                    var nfse = elementNFSe.Element(XName.Get("Rps", xmlns));
                    elementsNota = new List<XElement>() { nfse };
                }
            }
            catch (NullReferenceException)
            {
                throw new Exception("Arquivo informado não é um xml válido");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

            foreach (var elementNota in elementsNota)
            {
                var notaAProcessar = new NotaFiscalServico { IdEmitente = _emitente.Id };

                // Maceio and Simpliss treat the Rps itself as the container, because
                // SetarDadosGeraisNota then looks for InfRps under it. Other systems descend into
                // InfDeclaracaoPrestacaoServico, under which SetarDadosGeraisNota expects Rps.
                if (_emitente.TipoSistema == EnumTipoSistema.Maceio || _emitente.TipoSistema == EnumTipoSistema.Simpliss)
                    infDeclaracao = elementNota;
                else
                    infDeclaracao = elementNota.Element(XName.Get("InfDeclaracaoPrestacaoServico", xmlns));
                // A note without this element aborts the whole run, unlike field errors, which are
                // only recorded on the lot.
                if (infDeclaracao == null) throw new Exception("A nota informada não contém informações.");

                // Reset so that text from a previous note is not attached to this one.
                _mensagemErro = null;
                var idNota = string.Empty;
                try
                {
                    SetarDadosGeraisNota(infDeclaracao, notaAProcessar, idNota);

                    if (!string.IsNullOrEmpty(_mensagemErro))
                    {
                        _loteAProcessar.StatusLote = StatusLote.Erro;
                    }
                }
                catch (Exception erro)
                {
                    // Any exception while reading fields marks the lot as Erro and replaces the
                    // note's message; examples are a non-numeric Numero or a missing inner Rps or
                    // InfRps. The note is still included below.
                    _loteAProcessar.StatusLote = StatusLote.Erro;
                    _mensagemErro = "Nota: " + idNota + " Mensagem: " + erro.Message;
                }

                try
                {
                    // Loading the element into an XmlDocument only checks that it reads as XML. An
                    // XmlException skips including the note and records a message on the lot
                    // instead.
                    var xmlReader = elementNota.CreateReader();
                    var documentXml = new XmlDocument();
                    documentXml.Load(xmlReader);
                    notaAProcessar.NotaXml = elementNota.ToString();
                    notaAProcessar.Lote = _loteAProcessar;
                    _loteAProcessar.IncluirNotaFiscalServico(notaAProcessar);

                    // The note's error text is appended after inclusion; a null message appends
                    // nothing.
                    _loteAProcessar.MensagemErro += _mensagemErro;
                }
                catch (XmlException)
                {
                    _loteAProcessar.MensagemErro += " Erro ao incluir a nota n°: " + idNota + " no lote.";
                }
            }
        }
        /// <summary>
        /// Validates the signed lot XML against the schema set from ObterSchemasWebIss. A failed
        /// validation is stored in MensagemPreValidacao rather than thrown, so callers have to
        /// check that property.
        /// </summary>
        private void ValidarSchema()
        {
            try
            {
                var schemas = SchemasAbrasf.ObterSchemasWebIss();

                var validador = new ValidadorSchema(schemas);
                validador.ArquivoXML = _loteAProcessar.XmlLoteGerado;

                if (!validador.Validar())
                    _loteAProcessar.MensagemPreValidacao = validador.Mensagem;
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the RPS number and series into the note. For a standard system the path is
        /// InfDeclaracaoPrestacaoServico/Rps/IdentificacaoRps/Numero, and a Numero of 42 gives
        /// NumeroRps 42. For Maceio the path is Rps/InfRps/IdentificacaoRps/Numero in the Maceio
        /// namespace. A missing IdentificacaoRps raises no exception; it appends to _mensagemErro,
        /// which the caller turns into StatusLote.Erro.
        /// </summary>
        private void SetarDadosGeraisNota(XElement infRps, NotaFiscalServico notaAProcessar, string idNota)
        {
            var xmlns = "http://www.abrasf.org.br/nfse.xsd";
            if (_emitente.TipoSistema == EnumTipoSistema.Maceio)
                xmlns = "http:/www.abrasf.org.br/nfse.xsd";
            if (_emitente.TipoSistema == EnumTipoSistema.Simpliss)
                xmlns = string.Empty;

            var rpsSignature = "Rps";
            if (_emitente.TipoSistema == EnumTipoSistema.Maceio || _emitente.TipoSistema == EnumTipoSistema.Simpliss)
                rpsSignature = "InfRps";
            // If this element is absent, inf is null and the next line throws; ProcessarNotas
            // catches that as a note error.
            var inf = infRps.Element(XName.Get(rpsSignature, xmlns));

            var identificacaoRps = inf.Element(XName.Get("IdentificacaoRps", xmlns));
            if (identificacaoRps != null)
            {
                var numero = identificacaoRps.Element(XName.Get("Numero", xmlns));
                if (numero != null)
                {
                    notaAProcessar.NumeroRps = Convert.ToInt32(numero.Value);
                    idNota = numero.Value;
                }

                var serie = identificacaoRps.Element(XName.Get("Serie", xmlns));
                if (serie != null) notaAProcessar.Serie = serie.Value;
            }
            else
            {
                _mensagemErro += " Elemento IdentificacaoRps não existe";
            }
        }


        #endregion

        #region Métodos WebIss
        /// <summary>
        /// WebIss lot path for versions other than V202. It reads the lot number as
        /// ProcessaGeracaoLote does, but always in the ABRASF namespace field, then runs WebIss
        /// note processing, per-RPS signing and version-dependent validation.
        /// </summary>
        private LoteNFSe ProcessaGeracaoLoteWebIss()
        {
            try
            {
                var xDocument = XDocument.Parse(_xmlEnvio, LoadOptions.None);
                var root = xDocument.Root;
                var loteRps = root.Element(XName.Get("LoteRps", xmlns));
                if (loteRps != null)
                {
                    var element = loteRps.Element(XName.Get("NumeroLote", xmlns));
                    if (element != null)
                        _loteAProcessar.Sequencia = Convert.ToInt32(element.Value);
                }
            }
            catch (XmlException e)
            {
                throw new Exception(e.Message);
            }
            catch (Exception ex)
            {
                throw new Exception("Não foi possível gerar o lote! " + ex);
            }

            ProcessarNotasWebIss();
            AssinarXmlLoteWebIss();
            ValidarSchemaWebIss();

            return _loteAProcessar;
        }

        /// <summary>
        /// Follows the same collection and error rules as ProcessarNotas, always in the ABRASF
        /// namespace.
        /// </summary>
        private void ProcessarNotasWebIss()
        {
            var xmlDoc = XDocument.Parse(_xmlEnvio, LoadOptions.None);
            XElement infDeclaracao;
            IList<XElement> elementsNota = null;
            try
            {
                var elementNFSe = xmlDoc.Root;
                if (_tipoProcessamento == TipoProcessamento.XmlLote || _tipoProcessamento == TipoProcessamento.XmlRps)
                {
                    var lote = elementNFSe.Element(XName.Get("LoteRps", xmlns));
                    if (lote != null)
                    {
                        var listaRps = lote.Element(XName.Get("ListaRps", xmlns)) ??
                                               throw new NullReferenceException();
                        var nfse = listaRps.Elements(XName.Get("Rps", xmlns));
                        if (!nfse.Any())
                            throw new Exception("O arquivo informado não contém Notas Fiscais de Serviço");
                        elementsNota = nfse.ToList();
                    }
                    else
                        throw new NullReferenceException();
                }
                else
                {
                    var nfse = elementNFSe.Element(XName.Get("Rps", xmlns));
                    elementsNota = new List<XElement>() { nfse };
                }
            }
            catch (NullReferenceException)
            {
                throw new Exception("Arquivo informado não é um xml válido");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

            foreach (var elementNota in elementsNota)
            {
                var notaAProcessar = new NotaFiscalServico();


                // Takes the first child node of Rps if it is an element, without checking its
                // name. LoadOptions.None drops insignificant whitespace, so this is normally the
                // first child element.
                infDeclaracao = elementNota.FirstNode as XElement;
                if (infDeclaracao == null)
                    throw new Exception("A nota informada não contém informações da tag infDeclaracaoPrestacao.");

                _mensagemErro = null;
                var idNota = string.Empty;
                try
                {
                    SetarDadosGeraisNotaWebIss(infDeclaracao, notaAProcessar, idNota);

                    if (!string.IsNullOrEmpty(_mensagemErro))
                    {
                        _loteAProcessar.StatusLote = StatusLote.Erro;
                    }
                }
                catch (Exception erro)
                {
                    _loteAProcessar.StatusLote = StatusLote.Erro;
                    _mensagemErro = "Nota: " + idNota + " Mensagem: " + erro.Message;
                }

                try
                {
                    var xmlReader = elementNota.CreateReader();
                    var documentXml = new XmlDocument();
                    documentXml.Load(xmlReader);
                    notaAProcessar.NotaXml = elementNota.ToString();
                    notaAProcessar.Lote = _loteAProcessar;
                    _loteAProcessar.IncluirNotaFiscalServico(notaAProcessar);

                    _loteAProcessar.MensagemErro += _mensagemErro;
                }
                catch (XmlException)
                {
                    _loteAProcessar.MensagemErro += string.Format(" Erro ao incluir a nota n°: {0} no lote.", idNota);
                }
            }
        }
        /// <summary>
        /// Signs each Rps separately, then the whole lot. Each Rps under ListaRps is serialized,
        /// signed over InfDeclaracaoPrestacaoServico, parsed back and appended to a fresh ListaRps
        /// that replaces the original, so only Rps elements remain in the list. The rebuilt
        /// document is written back to _xmlEnvio before LoteRps is signed inside
        /// EnviarLoteRpsEnvio, which gives one signature per Rps plus one for the lot.
        /// </summary>
        private void AssinarXmlLoteWebIss()
        {
            var xDocument = XDocument.Parse(_xmlEnvio, LoadOptions.None);
            var root = xDocument.Root;

            var loteElement = root.Element(XName.Get("LoteRps", xmlns));
            var newListaRps = new XElement(XName.Get("ListaRps", xmlns));
            if (loteElement != null)
            {
                var listaRps = loteElement.Elements(XName.Get("ListaRps", xmlns));
                var nodes = listaRps.Nodes();
                var rps = listaRps.Elements(XName.Get("Rps", xmlns));
                var innerMessages = rps.Elements(XName.Get("InfDeclaracaoPrestacaoServico", xmlns));
                foreach (XElement node in nodes)
                {
                    // Matched by local name, ignoring case, so the child's namespace is not
                    // checked.
                    if (node.Name.LocalName.Equals("Rps", StringComparison.InvariantCultureIgnoreCase))
                    {
                        var assinadorAbrasf = new AssinadorXMLAbrasf(_certificateX509, node.ToString());
                        var xmlAssinado = assinadorAbrasf.AssinarRpsWebIss("InfDeclaracaoPrestacaoServico", "Rps");
                        var xdoc = XDocument.Parse(xmlAssinado, LoadOptions.None);
                        var newRoot = xdoc.Root;
                        newListaRps.Add(newRoot);
                    }
                }

                // The replacement happens only after the loop, which keeps the enumerated nodes in
                // place while they are being read.
                loteElement.Element(XName.Get("ListaRps", xmlns)).ReplaceWith(newListaRps);
            }

            // Overwrites the shared unsigned XML with the version that holds the signed Rps
            // elements.
            _xmlEnvio = xDocument.ToString();
            var assinador = new AssinadorXMLAbrasf(_certificateX509, _xmlEnvio);
            var xmlAssinadoLote = assinador.AssinarMensagemXml("LoteRps", "EnviarLoteRpsEnvio");

            _loteAProcessar.SetXmlLoteGerado(xmlAssinadoLote);
        }

        /// <summary>
        /// Uses the V202 schema set for V202 emitters and the default WebIss set otherwise. As in
        /// ValidarSchema, a failure only sets MensagemPreValidacao.
        /// </summary>
        private void ValidarSchemaWebIss()
        {
            try
            {
                var schemas = new Dictionary<Stream, string>();
                if (_emitente.VersaoNfse == VersaoSchema.V202)
                {
                    schemas = SchemasAbrasf.ObterSchemasWebIssV202();
                }
                else
                {
                    schemas = SchemasAbrasf.ObterSchemasWebIss();
                }

                var validador = new ValidadorSchema(schemas);
                validador.ArquivoXML = _loteAProcessar.XmlLoteGerado;

                if (!validador.Validar())
                    _loteAProcessar.MensagemPreValidacao = validador.Mensagem;
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        /// <summary>
        /// WebIss variant of SetarDadosGeraisNota. Its argument is the declaration element, and Rps
        /// is always looked up beneath it in the ABRASF namespace. A missing IdentificacaoRps is
        /// recorded in _mensagemErro.
        /// </summary>
        private void SetarDadosGeraisNotaWebIss(XElement infRps, NotaFiscalServico notaAProcessar, string idNota)
        {
            var rps = infRps.Element(XName.Get("Rps", xmlns));

            var identificacaoRps = rps.Element(XName.Get("IdentificacaoRps", xmlns));
            if (identificacaoRps != null)
            {
                var numero = identificacaoRps.Element(XName.Get("Numero", xmlns));
                if (numero != null)
                {
                    notaAProcessar.NumeroRps = Convert.ToInt32(numero.Value);
                    idNota = numero.Value;
                }

                var serie = identificacaoRps.Element(XName.Get("Serie", xmlns));
                if (serie != null) notaAProcessar.Serie = serie.Value;
            }
            else
            {
                _mensagemErro += " Elemento IdentificacaoRps não existe";
            }
        }
        #endregion
        #region [ Métodos IIS Net ]
        /// <summary>
        /// Selects the IssNet conversion by schema version. V100, V202 and V203 share one
        /// converter, while V204 and Nacional_101 each have their own. Any other version returns an
        /// empty string.
        /// </summary>
        private string ConvertXmlUnificadoToIssNet(string xmlUnificado)
        {
            var xmlIssNEt = string.Empty;
            switch (_emitente.VersaoNfse)
            {
                case VersaoSchemaNfse.V100:
                case VersaoSchemaNfse.V202:
                case VersaoSchemaNfse.V203:
                    xmlIssNEt = ObterXmlIssNetDoXmlPadrao(xmlUnificado);
                    break;
                case VersaoSchemaNfse.V204:
                    xmlIssNEt = ObterXmlIssNetDoXmlPadraoVersao204(xmlUnificado);
                    break;
                case VersaoSchemaNfse.Nacional_101:
                    xmlIssNEt = ObterXmlIssNetNacionalV101(xmlUnificado);
                    break;
            }
            return xmlIssNEt;

        }

        /// <summary>
        /// The default case covers every version except V204 and Nacional_101, which have dedicated
        /// generation paths.
        /// </summary>
        private LoteNFSe ObterLoteIssNet()
        {
            LoteNFSe loteObtido;
            switch (_emitente.VersaoNfse)
            {
                default:
                    loteObtido = ProcessaGeracaoLoteIssNet();
                    break;
                case VersaoSchemaNfse.V204:
                    loteObtido = ProcessarGeracaoLoteIssNetVersao204();
                    break;
                case VersaoSchemaNfse.Nacional_101:
                    loteObtido = ProcessarGeracaoLoteNacionalV101();
                    break;

            }
            return loteObtido;
        }

        /// <summary>
        /// Older IssNet path. LoteRps is in the envio namespace while its NumeroLote child is in
        /// the complex-types namespace, so each lookup needs its own name. Unlike
        /// ProcessaGeracaoLote, parse errors are rethrown with only the inner message. It then
        /// processes notes, signs and validates in the same order as the other lot paths.
        /// </summary>
        private LoteNFSe ProcessaGeracaoLoteIssNet()
        {
            var xmlns = @"http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd";
            var xmlnsEnvio = @"http://www.issnetonline.com.br/webserviceabrasf/vsd/servico_enviar_lote_rps_envio.xsd";

            try
            {
                var xDocument = XDocument.Parse(_xmlEnvio, LoadOptions.None);
                var root = xDocument.Root;
                var loteRps = root.Element(XName.Get("LoteRps", xmlnsEnvio));
                if (loteRps != null)
                {
                    var element = loteRps.Element(XName.Get("NumeroLote", xmlns));
                    if (element != null) _loteAProcessar.Sequencia = Convert.ToInt32(element.Value);
                }
            }
            catch (XmlException e)
            {
                throw new Exception(e.Message);
            }
            catch (Exception ex)
            {
                throw new Exception("Não foi possível gerar o lote: " + ex.Message);
            }

            ProcessarNotaIssNet();
            AssinarXmlLoteIssNet();
            ValidarSchemaIssNet();

            return _loteAProcessar;
        }

        #endregion
    }
}
