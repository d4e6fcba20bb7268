/*
 * Builds a Betha NFS-e lot from an incoming XML, either a lot of RPS or a single RPS, depending on
 * the TipoProcessamento given to the constructor. SetConfiguracao must be called before ObterLote,
 * because ObterLote copies the emitter, certificate and web service onto the lot. ObterLote strips
 * any existing signature, turns each Rps into a NotaFiscalServico added to the lot, signs the XML
 * and validates it against the Betha schemas. Problems with a single note are recorded on the lot
 * as an error status and message, while a schema failure saves the lot and throws.
 */
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.Schema;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using MelleVik.Modelo.Repositorios;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

namespace MelleVik.Aplicacao.NFSe.Processador.Betha
{
    public class ProcessadorLoteNFSeBetha : IProcessadorLoteNFSe
    {
        private readonly TipoProcessamento _tipoProcessamento;
        private string _xmlEnvio;
        private string _mensagemErro;
        /// <summary>
        /// One lot object per processor: every ObterLote call fills and returns this same instance.
        /// </summary>
        private readonly LoteNFSe _loteAProcessar = new LoteNFSe();
        private Emitente _emitente;
        private X509Certificate2 _certificateX509;
        private Certificado _certificado;
        private IRepositorioLoteNFSe _repoLoteNFse;
        private WebServiceNFSe _webService;

        public ProcessadorLoteNFSeBetha(TipoProcessamento tipoProcessamento)
        {
            _tipoProcessamento = tipoProcessamento;
        }
        /// <summary>
        /// TipoNota handles a single Rps; every other value handles a full lot with a LoteRps
        /// element.
        /// </summary>
        public LoteNFSe ObterLote(string xmlLote)
        {
            _loteAProcessar.Emitente = _emitente;
            _loteAProcessar.Certificado = _certificado;
            _loteAProcessar.WebService = _webService;

            if (_tipoProcessamento == TipoProcessamento.TipoNota)
            {
                // The signature is removed before parsing, and the XML is then signed again with
                // this processor's certificate.
                _xmlEnvio = AssinadorXMLBetha.ObtemRpsSemAssinatura(xmlLote);
                return ProcessaGeracaoNota();
            }
            else
            {
                _xmlEnvio = AssinadorXMLBetha.ObtemLoteSemAssinatura(xmlLote);
                return ProcessaGeracaoLote();
            }
        }

        /// <summary>
        /// xmlAdicional is accepted for the interface but not stored.
        /// </summary>
        public void SetConfiguracao(Emitente emitente, Certificado certificado,
                                    X509Certificate2 certificateX509,
                                    IRepositorioLoteNFSe repoLoteNFse,
                                    WebServiceNFSe webService,
                                    string xmlAdicional)
        {
            _emitente = emitente;
            _certificado = certificado;
            _certificateX509 = certificateX509;
            _repoLoteNFse = repoLoteNFse;
            _webService = webService;
        }

        /// <summary>
        /// The lot number is optional: if LoteRps or NumeroLote is missing, Sequencia keeps its
        /// current value. A non-numeric NumeroLote fails with "Não foi possível gerar o lote!".
        /// </summary>
        private LoteNFSe ProcessaGeracaoLote()
        {
            try
            {
                var xdoc = XDocument.Parse(_xmlEnvio);
                var xNfse = xdoc.Root;
                var xLoteRps = xNfse.Element(XName.Get("LoteRps", "http://www.betha.com.br/e-nota-contribuinte-ws"));
                if (xLoteRps != null)
                {
                    var xNumeroLote = xLoteRps.Element(XName.Get("NumeroLote", "http://www.betha.com.br/e-nota-contribuinte-ws"));
                    if (xNumeroLote != null) _loteAProcessar.Sequencia = Convert.ToInt32(xNumeroLote.Value);
                }

            }
            catch (XmlException excpt)
            {
                throw new Exception(excpt.Message);
            }
            catch (Exception excpt)
            {
                throw new Exception("Não foi possível gerar o lote! " + excpt.ToString());
            }

            // Order matters: the notes are read from the unsigned _xmlEnvio, and the signed result
            // is what ValidarSchema checks.
            ProcessarNotas();

            AssinarXMLLote();

            ValidarSchema();

            return _loteAProcessar;
        }

        private LoteNFSe ProcessaGeracaoNota()
        {
            ProcessarNotas();

            // A single note is signed at the Rps level and its signed XML is still stored as the
            // lot's generated XML.
            AssinarRps();

            ValidarSchema();

            return _loteAProcessar;
        }

        private void AssinarRps()
        {
            var arquivoAssinado = new AssinadorXMLBetha(_certificateX509, _xmlEnvio);
            // The signer receives "InfDeclaracaoPrestacaoServico" and "Rps"; the signed output
            // becomes the XML that ValidarSchema checks.
            var xmlNotaAssinada = arquivoAssinado.AssinarMensagemXml(
                "InfDeclaracaoPrestacaoServico",
                "Rps");

            _loteAProcessar.SetXmlLoteGerado(xmlNotaAssinada);
        }

        private void AssinarXMLLote()
        {
            var arquivoAssinado = new AssinadorXMLBetha(_certificateX509, _xmlEnvio);
            // Signs with "LoteRps" and "Rps", unlike AssinarRps, which uses the declaration
            // element.
            var xml = arquivoAssinado.AssinarMensagemXml("LoteRps", "Rps");

            _loteAProcessar.SetXmlLoteGerado(xml);
        }

        /// <summary>
        /// A structural failure of the whole file throws, while a bad field in one note only marks
        /// the lot EmErro and adds a message. A note that fails the XmlDocument reload is left out
        /// of the lot.
        /// </summary>
        private void ProcessarNotas()
        {
            var xml = XDocument.Parse(_xmlEnvio);
            XElement xLoteRps;
            IList<XElement> listaNotas = null;
            try
            {
                var xsup = xml.Root;
                if (_tipoProcessamento == TipoProcessamento.Todos
                    || _tipoProcessamento == TipoProcessamento.Sequencia)
                {
                    var xnfse = xsup.Element(XName.Get("LoteRps", "http://www.betha.com.br/e-nota-contribuinte-ws"));
                    if (xnfse != null)
                    {
                        var xlistaRps = xnfse.Element(XName.Get("ListaRps", "http://www.betha.com.br/e-nota-contribuinte-ws"));
                        // A missing ListaRps or LoteRps is signalled with NullReferenceException
                        // so that the catch below reports it as an invalid XML file.
                        if (xlistaRps == null) throw new NullReferenceException();
                        var xRps = xlistaRps.Elements(XName.Get("Rps", "http://www.betha.com.br/e-nota-contribuinte-ws"));
                        if (!xRps.Any()) throw new Exception("O arquivo informado não contém Notas Fiscais de Serviço");
                        listaNotas = xRps.ToList();
                    }
                    else
                    {
                        throw new NullReferenceException();
                    }
                }
                else
                {
                    var xNota = xsup.Element(XName.Get("Rps", "http://www.betha.com.br/e-nota-contribuinte-ws"));
                    // If the root has no Rps, this list holds a null, and the loop below then
                    // fails on it when it reads the child element.
                    listaNotas = new List<XElement> { xNota };

                }
            }
            catch (NullReferenceException)
            {
                throw new Exception("Arquivo informado não é um xml válido");
            }
            catch (Exception ex)
            {
                // Other exceptions are rethrown with only their message, so the original stack
                // trace is not kept.
                throw new Exception(ex.Message);
            }

            foreach (var nota in listaNotas)
            {
                var notaAProcessar = new NotaFiscalServico { IdEmitente = _emitente.Id };
                // Nota
                xLoteRps = nota.Element(XName.Get("InfDeclaracaoPrestacaoServico", "http://www.betha.com.br/e-nota-contribuinte-ws"));
                // This exception is outside any try block, so one note without a declaration stops
                // the whole lot.
                if (xLoteRps == null) throw new Exception("A nota informada não contém informações.");

                // Reset for each note, so a message produced by SetarDadosGeraisNota belongs only
                // to the current note.
                _mensagemErro = null;
                var idNota = string.Empty;

                try
                {
                    SetarDadosGeraisNota(xLoteRps, notaAProcessar, ref idNota);

                    if (!string.IsNullOrEmpty(_mensagemErro))
                    {
                        _loteAProcessar.StatusLote = StatusLote.EmErro;
                    }
                }
                catch (Exception ex)
                {
                    _loteAProcessar.StatusLote = StatusLote.EmErro;
                    // idNota is filled only after a successful numeric conversion, so a bad Numero
                    // gives a message with an empty note id.
                    _mensagemErro = string.Format("Nota: {0} Mensagem: {1}", idNota, ex.Message);
                }

                try
                {
                    // Valida o formato do XML
                    var readerNota = nota.CreateReader();
                    var xmlDoc = new XmlDocument();
                    // Reloading the element into an XmlDocument is used as a well-formedness check
                    // before the note is added.
                    xmlDoc.Load(readerNota);

                    notaAProcessar.NotaXml = nota.ToString();
                    notaAProcessar.Lote = _loteAProcessar;
                    _loteAProcessar.IncluirNotaFiscalServico(notaAProcessar);
                    // The note's error text is appended to the lot only when the note is included;
                    // an excluded note gets only the message below.
                    _loteAProcessar.MensagemErro += _mensagemErro;
                }
                catch (XmlException)
                {
                    _loteAProcessar.MensagemErro += "Erro ao incluir a nota n°: " + idNota + " no lote.";
                }
            }
        }

        private void ValidarSchema()
        {
            try
            {
                // The XML checked is the signed XmlLoteGerado, so signing must come first.
                var listaSchemas = SchemasAbrasf.ObterSchemasBetha();

                var validador = new ValidadorSchema(listaSchemas) { ArquivoXML = _loteAProcessar.XmlLoteGerado };
                var validou = validador.Validar();

                if (!validou)
                {
                    var erros = validador.Mensagem;
                    _loteAProcessar.NumeroRecibo = string.Empty;
                    // The failed lot is saved with an empty receipt number before the exception
                    // leaves, so a caller catching it finds the lot already persisted.
                    _repoLoteNFse.Salvar(_loteAProcessar);
                    throw new ApplicationException(string.Format("Lote com problemas de validacao de schema. Erros: {0}", erros));
                }
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        /// <summary>
        /// infRps is the InfDeclaracaoPrestacaoServico element. If it has no Rps child, the next
        /// line throws NullReferenceException, which the caller records as a note error.
        /// </summary>
        private void SetarDadosGeraisNota(XElement infRps, NotaFiscalServico notaAProcessar, ref string idNota)
        {
            var xRps = infRps.Element(XName.Get("Rps", "http://www.betha.com.br/e-nota-contribuinte-ws"));
            var xIdentificacaoRps = xRps.Element(XName.Get("IdentificacaoRps", "http://www.betha.com.br/e-nota-contribuinte-ws"));
            if (xIdentificacaoRps != null)
            {
                var xNumeroNota = xIdentificacaoRps.Element(XName.Get("Numero", "http://www.betha.com.br/e-nota-contribuinte-ws"));
                if (xNumeroNota != null)
                {
                    // Numero "15" sets NumeroRps to 15 and idNota to "15"; Serie is optional and
                    // only copied when present.
                    notaAProcessar.NumeroRps = Convert.ToInt32(xNumeroNota.Value);
                    idNota = xNumeroNota.Value;
                }
                var xserie = xIdentificacaoRps.Element(XName.Get("Serie", "http://www.betha.com.br/e-nota-contribuinte-ws"));
                if (xserie != null) notaAProcessar.Serie = xserie.Value;
            }
            else
            {
                // This only appends text; the caller sees the non-empty _mensagemErro and marks
                // the lot EmErro.
                _mensagemErro += " Elemento IdentificacaoRps não existe";
            }
        }

        public string TransformarXmlLotePadraoEmXmlEspecifico(string xmlPadrao)
        {
            // Conversion from the standard XML is not supported by this processor; both
            // transformation methods throw NotSupportedException.
            throw new NotSupportedException();
        }

        public string TransformarXmlGerarNFSePadraoEmXmlEspecifico(string xmlPadrao)
        {
            throw new NotSupportedException();
        }
    }
}
