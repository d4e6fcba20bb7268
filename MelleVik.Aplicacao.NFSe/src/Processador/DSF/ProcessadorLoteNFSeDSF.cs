/*
 * Turns a host-neutral NFS-e XML into either the legacy DSF ReqEnvioLoteRPS layout or an ABRASF
 * 2.04 message, and later reads such a message back into a LoteNFSe holding its notes and signed
 * XML. Callers first pass emitter, certificates and web-service data through SetConfiguracao, and
 * SetarCodIbgePrestador for the legacy tomador inscription, because nearly every path dereferences
 * _emitente and the 2.04 path reads _webService. The Transformar methods build their output by
 * string concatenation, escaping each value with SecurityElement.Escape. ObterLote then picks a
 * flow from the emitter's schema version and the processing type, builds the note list from the
 * XML and signs it. Working XML passes between steps in _xmlEnvio, per-RPS error text in
 * _mensagemErro, and every ObterLote call returns the same _loteAProcessar instance.
 */
using MelleVik.Aplicacao.NFSe.DSF;
using MelleVik.Aplicacao.NFSe.Schema;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using MelleVik.Modelo.Repositorios;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.NFSe.Processador.DSF
{
    /// <summary>
    /// Processador de Lote NFSe responsável por construir ou realizar subir um lote pronto a cidade conveniada DSF.
    /// </summary>
    public class ProcessadorLoteNFSeDSF : IProcessadorLoteNFSe, IProcessadorDSF
    {
        /// <summary>
        /// Single result object of this processor: ObterLote and its helpers fill it in place, and
        /// every ObterLote call returns this same instance rather than a new lot.
        /// </summary>
        private readonly LoteNFSe _loteAProcessar = new LoteNFSe();
        /// <summary>
        /// Set once in the constructor. It picks between the legacy single-RPS and lot flows in
        /// ObterLote, and for 2.04 lots it picks whether the root tag is EnviarLoteRpsEnvio or
        /// EnviarLoteRpsSincrono.
        /// </summary>
        private readonly TipoProcessamento _tipoProcessamento;
        /// <summary>
        /// Working XML handed from step to step. It is set from the input in ObterLote or
        /// ObterLoteV204, read by the parsing and signing steps, and replaced by GerarTagAssinatura
        /// once the hash has been written into Assinatura.
        /// </summary>
        private string _xmlEnvio;
        /// <summary>
        /// Error text for the RPS being processed. The loops reset it to null before each RPS, the
        /// SetarDadosGerais methods append to it, and it is then added to the lot's MensagemErro.
        /// </summary>
        private string _mensagemErro;

        /// <summary>
        /// Compared with the tomador's CodigoMunicipio in ObterDadosTomador. It stays null until
        /// SetarCodIbgePrestador runs, and a null value never matches, so no tomador inscription is
        /// written in the legacy layout until then.
        /// </summary>
        private string _codIbgePrestador;
        /// <summary>
        /// Held only for GetIdAssinatura and SetIdAssinatura; no other member of this class reads
        /// it.
        /// </summary>
        private string _idAssinatura;
        private Emitente _emitente;
        /// <summary>
        /// Certificate handed to the signers: AssinadorXMLDSF on the legacy flow and
        /// AssinaturaDSFUberlandia on the 2.04 flow.
        /// </summary>
        private X509Certificate2 _certificateX509;
        private Certificado _certificado;
        private IRepositorioLoteNFSe _repoLoteNFse;
        /// <summary>
        /// ObterLoteV204 reads its TipoWebService to choose between the synchronous and
        /// asynchronous 2.04 flows, and ObterLote copies it onto the lot.
        /// </summary>
        private WebServiceNFSe _webService;
        /// <summary>
        /// Namespace of every element in the neutral input XML. All input lookups in the
        /// Transformar methods and the Gerar builders are made with XName.Get under this namespace.
        /// </summary>
        private const string xmlnsHost = "http://www.ixvinia.com.br/HostNFe";

        /// <summary>
        /// Only the processing type is fixed here. The configuration comes later through
        /// SetConfiguracao, which must run before ObterLote or the Transformar methods, because
        /// they dereference _emitente.
        /// </summary>
        public ProcessadorLoteNFSeDSF(TipoProcessamento tipoProcessamento)
        {
            _tipoProcessamento = tipoProcessamento;
        }

        /// <summary>
        /// Copies the configuration onto the lot and then routes the input. Schema v204 goes to
        /// ObterLoteV204. Otherwise the Rps type removes the signature from a single-RPS message
        /// and runs ProcessaGeracaoNota, and any other type removes it from a lot message and runs
        /// ProcessaGeracaoLote.
        /// </summary>
        public LoteNFSe ObterLote(string xmlLote)
        {
            // Emitente, certificate and web service are copied onto the lot on every call, so the
            // lot carries what the latest SetConfiguracao stored.
            _loteAProcessar.Emitente = _emitente;
            _loteAProcessar.Certificado = _certificado;
            _loteAProcessar.WebService = _webService;

            // The version is checked before the processing type, so for v204 emitters
            // _tipoProcessamento does not choose the flow here; the web service type does, inside
            // ObterLoteV204.
            if (_emitente.VersaoNfse == VersaoSchemaNfse.v204)
                return ObterLoteV204(xmlLote);
            else
            {
                if (_tipoProcessamento == TipoProcessamento.Rps)
                {
                    // AssinadorXMLDSF returns the XML without its signature block; AssinarRps
                    // later signs the result again after the Assinatura hash has been rewritten.
                    _xmlEnvio = AssinadorXMLDSF.ObtemRpsSemAssinatura(xmlLote);
                    return ProcessaGeracaoNota();
                }
                else
                {
                    _xmlEnvio = AssinadorXMLDSF.ObtemLoteSemAssinatura(xmlLote);
                    return ProcessaGeracaoLote();
                }
            }
        }

        /// <summary>
        /// Serve para o emitente que será a base para a nota a ser gerada
        /// </summary>
        /// <param name="emitente">emitente que será associado a nota para ser gerada</param>
        /// <param name="certificado">armazena os dados do certificado</param>
        /// <param name="certificateX509">armazena o certificado selecionado</param>
        /// <param name="repoLoteNFse">serve para salvar as informações do lote de nota que será gerado </param>
        /// <param name="webService">armazena os dados do webservice que será realizada a transmissao</param>
        /// <param name="xmlAdicional">campo não utilizado no DSF</param>
        public void SetConfiguracao(Emitente emitente, Certificado certificado, X509Certificate2 certificateX509, IRepositorioLoteNFSe repoLoteNFse, WebServiceNFSe webService, string xmlAdicional)
        {
            // Only stores the references and validates none of them, so a null emitente shows up
            // later as an exception in ObterLote or in the Transformar methods.
            _emitente = emitente;
            _certificado = certificado;
            _certificateX509 = certificateX509;
            _repoLoteNFse = repoLoteNFse;
            _webService = webService;
        }

        #region MÉTODOS VERSÃO 2.04

        /// <summary>
        /// Método que monta o lote de acordo com o passado na entrada do sistema no modelo Abrasf 2.04
        /// </summary>
        /// <param name="xmlLote">parâmetro passado que armazena os dados do lote a serem inseridos</param>
        /// <returns>retorna o lote montado no formato da abrasf 2.04</returns>
        private LoteNFSe ObterLoteV204(string xmlLote)
        {
            // ABRASF namespace expected on every element of the 2.04 message; the local functions
            // below capture this constant.
            const string xmlns = "http://www.abrasf.org.br/nfse.xsd";
            try
            {
                // Parsing here only reads NumeroLote into Sequencia, and only for non-synchronous
                // services. Example: NumeroLote 42 gives Sequencia 42. A non-numeric value makes
                // Convert.ToInt32 throw, which the second catch reports with the 'Não foi possível
                // gerar o lote' prefix.
                var doc = XDocument.Parse(xmlLote, LoadOptions.None);
                var root = doc.Root;

                if (_webService.TipoWebService != TipoWebServiceNFSe.Sincrono)
                {
                    var loteRps = root.Element(XName.Get("LoteRps", xmlns));
                    if (loteRps != null)
                    {
                        var numeroLote = loteRps.Element(XName.Get("NumeroLote", xmlns));
                        if (numeroLote != null)
                            _loteAProcessar.Sequencia = Convert.ToInt32(numeroLote.Value);
                    }

                    _xmlEnvio = xmlLote;
                }
                else
                    _xmlEnvio = xmlLote;
            }
            catch (XmlException ex)
            {
                // Malformed XML is rethrown with the parser message alone, while any other failure
                // gets the prefix in the next catch.
                throw new Exception(ex.Message);
            }
            catch (Exception ex)
            {
                throw new Exception("Não foi possível gerar o lote: " + ex.Message);
            }

            // A synchronous service expects one Rps directly under the root and gets one inner
            // signature. Any other service expects LoteRps/ListaRps and also gets a lot-level
            // signature. In both cases the notes are built before signing, and the signed XML is
            // stored on the lot last.
            if (_webService.TipoWebService == TipoWebServiceNFSe.Sincrono)
            {
                ProcessarRpsV204();
                AssinarLoteSincronoV204();
            }
            else
            {
                ProcessarLoteV204();
                AssinarLoteAssincronoV204();
            }

            return _loteAProcessar;

            // Builds one NotaFiscalServico for each Rps in LoteRps/ListaRps. A missing LoteRps or
            // ListaRps, or an empty list, throws before any note is created. A problem inside one
            // RPS only marks the lot Processado_Com_Erro and adds text to its MensagemErro.
            void ProcessarLoteV204()
            {
                XDocument docLote = XDocument.Parse(_xmlEnvio, LoadOptions.None);
                XElement infRps;
                IList<XElement> listaRps = null;

                try
                {
                    var rootLote = docLote.Root;
                    var elLoteRps = rootLote.Element(XName.Get("LoteRps", xmlns));
                    if (elLoteRps == null)
                        throw new NullReferenceException("Não encontrado o elemento LoteRps");

                    var elListaRps = elLoteRps.Element(XName.Get("ListaRps", xmlns));
                    if (elListaRps == null)
                        throw new NullReferenceException("Não encontrado o elemento ListaRps");

                    var elementosRps = elListaRps.Elements(XName.Get("Rps", xmlns));
                    if (!elementosRps.Any())
                        throw new Exception("O arquivo informado não contém RPS a serem enviados!");

                    listaRps = elementosRps.ToList();
                }
                catch (Exception erro)
                {
                    throw erro;
                }

                foreach (var element in listaRps)
                {
                    // Each note carries the Id of the configured emitter.
                    NotaFiscalServico notaAProcessar = new NotaFiscalServico { IdEmitente = _emitente.Id };

                    // The first child node must be the InfDeclaracaoPrestacaoServico element. If
                    // it is text or a comment, the cast yields null and the whole lot stops with
                    // an exception.
                    infRps = element.FirstNode as XElement;

                    if (infRps == null)
                        throw new Exception("Xml não contém RPS informado!");

                    // Reset for each RPS so that errors from the previous RPS are not repeated in
                    // this one's message.
                    _mensagemErro = null;
                    var idNota = string.Empty;

                    // Reading failures, such as a non-numeric Numero making Convert.ToInt32 throw,
                    // are caught here, so the note is still added to the lot while the status
                    // becomes Processado_Com_Erro.
                    try
                    {
                        SetarDadosGeraisNotaV204(infRps, notaAProcessar, idNota);

                        if (!string.IsNullOrEmpty(_mensagemErro))
                            _loteAProcessar.StatusLote = StatusLote.Processado_Com_Erro;
                    }
                    catch (Exception erro)
                    {
                        _loteAProcessar.StatusLote = StatusLote.Processado_Com_Erro;
                        // Message format for a failed RPS: 'Rps: ' plus the identifier, then ' -
                        // Mensagem: ' and the exception text.
                        _mensagemErro = "Rps: " + idNota + " - Mensagem: " + erro.Message;
                    }

                    try
                    {
                        // Loading the element into an XmlDocument checks that it reads as XML. If
                        // that throws XmlException, the note is left out of the lot and only a
                        // message is appended.
                        XmlReader leitura = element.CreateReader();
                        XmlDocument myXml = new XmlDocument();
                        myXml.Load(leitura);

                        // NotaXml keeps the whole Rps element, and the note points back to this
                        // lot.
                        notaAProcessar.NotaXml = element.ToString();
                        notaAProcessar.Lote = _loteAProcessar;
                        _loteAProcessar.IncluirNotaFiscalServico(notaAProcessar);
                        // MensagemErro accumulates across all RPS elements of the lot; a null
                        // _mensagemErro adds nothing to it.
                        _loteAProcessar.MensagemErro += _mensagemErro;
                    }
                    catch (XmlException)
                    {
                        _loteAProcessar.MensagemErro = _loteAProcessar.MensagemErro + " Erro ao incluir a nota Nº " + idNota + " no lote";
                    }
                }
            }

            // Handles the synchronous message: the root must hold one Rps element directly, and
            // one note is built from it with no parent lot. Any exception in this function,
            // including a missing Rps, is caught and marks the lot Processado_Com_Erro instead of
            // propagating.
            void ProcessarRpsV204()
            {
                try
                {
                    NotaFiscalServico notaAProcessar = new NotaFiscalServico { IdEmitente = _emitente.Id };
                    var idNota = string.Empty;

                    XDocument docRps = XDocument.Parse(_xmlEnvio, LoadOptions.None);
                    var rootRps = docRps.Root;
                    var elRps = rootRps.Element(XName.Get("Rps", xmlns));
                    if (elRps == null)
                        throw new NullReferenceException("Não encontrado o elemento Rps");

                    var infRps = elRps.FirstNode as XElement;
                    if (infRps == null)
                        throw new Exception("Xml não contém RPS!");

                    SetarDadosGeraisNotaV204(infRps, notaAProcessar, idNota);

                    if (!string.IsNullOrEmpty(_mensagemErro))
                        _loteAProcessar.StatusLote = StatusLote.Processado_Com_Erro;

                    XmlReader leitura = rootRps.CreateReader();
                    XmlDocument myXml = new XmlDocument();
                    myXml.Load(leitura);

                    // Unlike the lot flow, NotaXml holds the whole root message, and MensagemErro
                    // is assigned rather than appended, so it reflects only this RPS.
                    notaAProcessar.NotaXml = rootRps.ToString();
                    notaAProcessar.Lote = null;
                    _loteAProcessar.IncluirNotaFiscalServico(notaAProcessar);
                    _loteAProcessar.MensagemErro = _mensagemErro;
                }
                catch (Exception erro)
                {
                    _loteAProcessar.StatusLote = StatusLote.Processado_Com_Erro;
                    _mensagemErro = "Rps com erro: " + erro.Message;
                }
            }

            // Signs in two passes over the document held by AssinaturaDSFUberlandia. The first
            // pass covers each InfDeclaracaoPrestacaoServico inside Rps, the second covers LoteRps
            // under EnviarLoteRpsEnvio. SetarDadosIniciais must run first, because both Assinar
            // calls and conteudoXML work on the document it loads.
            void AssinarLoteAssincronoV204()
            {
                AssinaturaDSFUberlandia.SetarDadosIniciais(_xmlEnvio, _certificateX509);
                AssinaturaDSFUberlandia.Assinar("Rps", "InfDeclaracaoPrestacaoServico", "Id", true);

                XmlNodeList contentList = AssinaturaDSFUberlandia.conteudoXML.GetElementsByTagName("ListaRps");

                // For each ListaRps, only the first Rps and the first SignatureValue inside it
                // receive the Id, which is derived from the signed element's Id. Example: Id
                // ID_15A1 becomes ID_ASSINATURA_15A1.
                foreach (XmlNode node in contentList)
                {
                    var node2 = (XmlElement)node;

                    XmlElement elRps = (XmlElement)node2.GetElementsByTagName("Rps")[0];
                    XmlElement elConteudoAssinado = (XmlElement)elRps.GetElementsByTagName("InfDeclaracaoPrestacaoServico")[0];
                    var id = elConteudoAssinado.GetAttribute("Id").Replace("ID_", "");

                    XmlElement elSignValue = (XmlElement)elRps.GetElementsByTagName("SignatureValue")[0];

                    elSignValue.SetAttribute("Id", "ID_ASSINATURA_" + id);
                }

                // The lot signature is added after the SignatureValue Ids are set, so those
                // attributes are already in the document when this call runs.
                AssinaturaDSFUberlandia.Assinar("EnviarLoteRpsEnvio", "LoteRps", "Id", true);

                // The text of the signed document becomes the lot's generated XML through
                // SetXmlLoteGerado.
                string xmlAssinado = AssinaturaDSFUberlandia.conteudoXML.InnerXml;
                _loteAProcessar.SetXmlLoteGerado(xmlAssinado);
            }

            // Synchronous counterpart of the signing step. It signs InfDeclaracaoPrestacaoServico
            // once, then gives the first SignatureValue in the document the Id ID_ASSINATURA_
            // followed by the signed element's Id without its ID_ prefix. No lot-level signature
            // is added.
            void AssinarLoteSincronoV204()
            {
                AssinaturaDSFUberlandia.SetarDadosIniciais(_xmlEnvio, _certificateX509);
                AssinaturaDSFUberlandia.Assinar("Rps", "InfDeclaracaoPrestacaoServico", "Id", true);

                XmlElement elConteudoAssinado = (XmlElement)AssinaturaDSFUberlandia.conteudoXML.GetElementsByTagName("InfDeclaracaoPrestacaoServico")[0];
                XmlElement elSignValue = (XmlElement)AssinaturaDSFUberlandia.conteudoXML.GetElementsByTagName("SignatureValue")[0];
                var id = elConteudoAssinado.GetAttribute("Id").Replace("ID_", "");
                elSignValue.SetAttribute("Id", "ID_ASSINATURA_" + id);

                string xmlAssinado = AssinaturaDSFUberlandia.conteudoXML.InnerXml;
                _loteAProcessar.SetXmlLoteGerado(xmlAssinado.ToString());
            }

            // Fills NumeroRps and Serie from Rps/IdentificacaoRps inside infRps. A missing Rps or
            // IdentificacaoRps only appends text to _mensagemErro, which the caller turns into the
            // Processado_Com_Erro status.
            void SetarDadosGeraisNotaV204(XElement infRps, NotaFiscalServico notaAProcessar, string idNota)
            {
                XElement elRps = infRps.Element(XName.Get("Rps", xmlns));
                if (elRps == null)
                {
                    _mensagemErro += " Elemento RPS não existe";
                }
                else
                {
                    XElement identificacaoRps = elRps.Element(XName.Get("IdentificacaoRps", xmlns));
                    if (identificacaoRps != null)
                    {
                        XElement numeroRps = identificacaoRps.Element(XName.Get("Numero", xmlns));
                        if (numeroRps != null)
                        {
                            // Convert.ToInt32 throws on non-numeric text, and the callers catch
                            // that. A missing Numero or Serie inside IdentificacaoRps adds no
                            // message at all.
                            notaAProcessar.NumeroRps = Convert.ToInt32(numeroRps.Value);
                            idNota = numeroRps.Value;
                        }

                        XElement serie = identificacaoRps.Element(XName.Get("Serie", xmlns));
                        if (serie != null)
                            notaAProcessar.Serie = serie.Value;
                    }
                    else
                    {
                        _mensagemErro += " Elemento IdentificacaoRps não existe";
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Legacy lot flow. It reads NumeroLote from LoteRps in the lot namespace into Sequencia,
        /// then builds the notes, writes the Assinatura hash and signs, in that order. Example:
        /// NumeroLote 7 gives Sequencia 7, while a missing LoteRps or NumeroLote leaves Sequencia
        /// as it was.
        /// </summary>
        private LoteNFSe ProcessaGeracaoLote()
        {
            try
            {
                XDocument doc = XDocument.Parse(_xmlEnvio, LoadOptions.None);
                XElement root = doc.Root;
                XElement loteRps = root.Element(XName.Get("LoteRps", "http://localhost:8080/WsNFe2/lote"));
                if (loteRps != null)
                {
                    XElement numeroEl = loteRps.Element(XName.Get("NumeroLote", "http://localhost:8080/WsNFe2/lote"));
                    if (numeroEl != null)
                        _loteAProcessar.Sequencia = Convert.ToInt32(numeroEl.Value);
                }
            }
            catch (XmlException ex)
            {
                throw new Exception(ex.Message);
            }
            catch (Exception ex)
            {
                // Other failures, such as a non-numeric NumeroLote, are wrapped with the full
                // ToString text of the exception, stack trace included.
                throw new Exception("Não foi possível gerar o lote! " + ex.ToString());
            }

            ProcessarNotas();
            AssinarRps();
            ValidarSchema();
            return _loteAProcessar;
        }

        /// <summary>
        /// Legacy single-RPS flow. It runs the same steps as ProcessaGeracaoLote but reads no lot
        /// number, so Sequencia keeps whatever the lot already held.
        /// </summary>
        private LoteNFSe ProcessaGeracaoNota()
        {
            ProcessarNotas();
            AssinarRps();
            ValidarSchema();
            return _loteAProcessar;
        }

        /// <summary>
        /// GerarTagAssinatura must run before the XML signature, because it rewrites _xmlEnvio with
        /// the hash in Assinatura. AssinadorXMLDSF then signs that updated text, called with the
        /// element name Lote.
        /// </summary>
        private void AssinarRps()
        {
            GerarTagAssinatura();
            AssinadorXMLDSF assinaDSF = new AssinadorXMLDSF(_certificateX509, _xmlEnvio);
            var xmlAssinado = assinaDSF.AssinarMensagemXml("Lote", "");

            _loteAProcessar.SetXmlLoteGerado(xmlAssinado);
        }

        private void AssinarXMLLote()
        {
            AssinadorXMLDSF assinaDSF = new AssinadorXMLDSF(_certificateX509, _xmlEnvio);
            var xmlAssinado = assinaDSF.AssinarMensagemXml("LoteRps", "Rps");

            _loteAProcessar.SetXmlLoteGerado(xmlAssinado);
        }

        /// <summary>
        /// Percorre os nós de Nota Fiscal do xml, responsável por lançar as regras de negócio específicas do layout DSF
        /// </summary>
        private void ProcessarNotas()
        {
            // Produces exactly one note: the root's Lote element, with no namespace, is wrapped in
            // a one-item list, and its RPS child supplies the note data.
            XDocument doc = XDocument.Parse(_xmlEnvio, LoadOptions.None);
            XElement infRps;
            IList<XElement> listaRps = null;

            try
            {
                var root = doc.Root;
                var lote = root.Element(XName.Get("Lote", ""));
                listaRps = new List<XElement> { lote };
            }
            catch (NullReferenceException)
            {
                throw new Exception("Arquivo informado não é um xml válido");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

            foreach (var element in listaRps)
            {
                //MONTA O OBJETO BASE DE NOTA
                NotaFiscalServico notaAProcessar = new NotaFiscalServico { IdEmitente = _emitente.Id };

                // A Lote without an RPS child throws and stops the whole processing. Field errors
                // inside RPS, by contrast, only mark the lot.
                infRps = element.Element(XName.Get("RPS", ""));

                if (infRps == null)
                    throw new Exception("A nota informada não contém informações.");

                _mensagemErro = null;
                var idNota = string.Empty;

                // Field errors are caught so the note still joins the lot; the message format is
                // 'Nota: ' plus the identifier, then ' Mensagem: ' and the exception text.
                try
                {
                    SetarDadosGeraisNota(infRps, notaAProcessar, idNota);

                    if (!string.IsNullOrEmpty(_mensagemErro))
                    {
                        _loteAProcessar.StatusLote = StatusLote.Processado_Com_Erro;
                    }
                }
                catch (Exception ex)
                {
                    _loteAProcessar.StatusLote = StatusLote.Processado_Com_Erro;
                    _mensagemErro = "Nota: " + idNota + " Mensagem: " + ex.Message;
                }

                try
                {
                    // As on the 2.04 flow, the XmlDocument load only checks that the element reads
                    // as XML. NotaXml keeps the whole Lote element, not only RPS.
                    XmlReader leitura = element.CreateReader();
                    XmlDocument myXml = new XmlDocument();
                    myXml.Load(leitura);

                    notaAProcessar.NotaXml = element.ToString();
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

        private void ValidarSchema()
        {
            try
            {
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        /// <summary>
        /// Legacy counterpart of SetarDadosGeraisNotaV204. It reads NumeroRPS and SerieRPS directly
        /// under RPS with no namespace and appends one message per missing element. Example: an RPS
        /// without SerieRPS leaves Serie unset and adds ' Elemento SerieRps não existe', which
        /// marks the lot Processado_Com_Erro.
        /// </summary>
        private void SetarDadosGeraisNota(XElement infRps, NotaFiscalServico notaAProcessar, string idNota)
        {
            XElement numeroRps = infRps.Element(XName.Get("NumeroRPS", ""));
            if (numeroRps != null)
            {
                notaAProcessar.NumeroRps = Convert.ToInt32(numeroRps.Value);
                idNota = numeroRps.Value;
            }
            else
            {
                _mensagemErro += " Elemento NumeroRps não existe";
            }

            XElement serie = infRps.Element(XName.Get("SerieRPS", ""));
            if (serie != null)
            {
                notaAProcessar.Serie = serie.Value;
            }
            else
            {
                _mensagemErro += " Elemento SerieRps não existe";
            }
        }

        /// <summary>
        /// Computes the DSF hash placed in Assinatura. Selected RPS fields are joined into one
        /// fixed-width string, hashed with SHA-1 over its UTF-8 bytes and written as lowercase hex.
        /// Each lookup takes the first matching tag anywhere in the document, and a missing tag
        /// makes InnerText throw NullReferenceException.
        /// </summary>
        private void GerarTagAssinatura()
        {
            XmlDocument myXml = new XmlDocument();
            myXml.LoadXml(_xmlEnvio);
            var conteudo = "";

            string nrInscMunicipal = myXml.DocumentElement.GetElementsByTagName("InscricaoMunicipalPrestador")[0].InnerText;
            string serieRps = myXml.DocumentElement.GetElementsByTagName("SerieRPS")[0].InnerText;
            string nrRps = myXml.DocumentElement.GetElementsByTagName("NumeroRPS")[0].InnerText;
            // Convert.ToDateTime parses with the current culture, and only the date part is used,
            // formatted as yyyyMMdd.
            DateTime dtEmissaoRps = Convert.ToDateTime(myXml.DocumentElement.GetElementsByTagName("DataEmissaoRPS")[0].InnerText);
            string nrTributacao = myXml.DocumentElement.GetElementsByTagName("Tributacao")[0].InnerText;
            string situacaoRps = myXml.DocumentElement.GetElementsByTagName("SituacaoRPS")[0].InnerText;
            // Retention flag: 'N' when TipoRecolhimento is exactly 'A', otherwise 'S'.
            // TransformarXmlLotePadraoEmXmlEspecifico writes 'R' when ISS is withheld and 'A'
            // otherwise.
            string possuiRetencao = "S";
            if (myXml.DocumentElement.GetElementsByTagName("TipoRecolhimento")[0].InnerText == "A")
            {
                possuiRetencao = "N";
            }
            // Only dots are removed, so an amount written as 100.00 becomes 10000, the value in
            // cents; an amount written with a comma would keep the comma.
            string valServicos = myXml.DocumentElement.GetElementsByTagName("ValorTotalServicos")[0].InnerText.Replace(".", "");
            string valDeducoes = myXml.DocumentElement.GetElementsByTagName("ValorTotalDeducoes")[0].InnerText.Replace(".", "");
            string codServico = myXml.DocumentElement.GetElementsByTagName("CodigoAtividade")[0].InnerText;
            string cnpjTomador = myXml.DocumentElement.GetElementsByTagName("CPFCNPJTomador")[0].InnerText;
            // Field widths are: inscription 11, series 5 padded right with spaces, RPS number 12,
            // date 8, tributacao 2 padded right, situation 1, retention 1, services 15, deductions
            // 15, activity code 10, tomador document 14. Padding never cuts, so a longer value
            // widens the string. Example: inscription 12345, series NF, number 7 and tributacao T
            // give 00000012345, 'NF   ', 000000000007 and 'T '.
            conteudo = nrInscMunicipal.PadLeft(11, '0') + serieRps.PadRight(5, ' ') + nrRps.PadLeft(12, '0') + dtEmissaoRps.ToString("yyyyMMdd") + nrTributacao.PadRight(2, ' ') +
                       situacaoRps + possuiRetencao + valServicos.PadLeft(15, '0') + valDeducoes.PadLeft(15, '0') + codServico.PadLeft(10, '0') + cnpjTomador.PadLeft(14, '0');

            // The 20-byte SHA-1 result becomes 40 lowercase hex characters through the x2 format.
            SHA1 HASH = new SHA1Managed();
            byte[] hashValue;
            UTF8Encoding objUtf8Encode = new UTF8Encoding();
            hashValue = HASH.ComputeHash(objUtf8Encode.GetBytes(conteudo));
            string hashCodigoAssinatura = string.Concat(hashValue.Select(b => b.ToString("x2")));

            // Assinatura is the empty placeholder written by
            // TransformarXmlLotePadraoEmXmlEspecifico. Writing the hash back into _xmlEnvio makes
            // it part of what AssinarRps signs next.
            myXml.DocumentElement.GetElementsByTagName("Assinatura")[0].InnerText = hashCodigoAssinatura;
            _xmlEnvio = myXml.OuterXml;
        }

        /// <summary>
        /// Builds the legacy DSF lot message from the neutral input. It walks the required path
        /// root, identification, EnviarLoteRpsEnvio, LoteRps, ListaRps and its first child, and
        /// throws ApplicationException carrying the whole input when a step is missing. Only the
        /// first child of ListaRps is converted, and QtdRPS is copied from the input as it stands.
        /// </summary>
        public string TransformarXmlLotePadraoEmXmlEspecifico(string xmlPadrao)
        {
            try
            {
                const string xmlnsTp = "http://localhost:8080/WsNFe2/tp";
                const string xmlns = "http://localhost:8080/WsNFe2/lote";
                const string xmlnsXsi = "http://www.w3.org/2001/XMLSchema-instance";
                const string xsiSchemaLocation = "http://localhost:8080/WsNFe2/lote http://localhost:8080/WsNFe2/xsd/ReqEnvioLoteRPS.xsd";
                // Parse throws XmlException for malformed input, and the outer catch rethrows it.
                var doc = XDocument.Parse(xmlPadrao);
                var cnpjEmitente = string.Empty;

                //Campos que são convergentes ao layout DSF
                var root = doc.Root;

                if (root == null)
                    throw new ApplicationException("Elemento Raiz inexistente no envio do lote: " + xmlPadrao);

                var infIdentificacao = root.Element(XName.Get("Ixvinia_Identificacao", xmlnsHost));
                if (infIdentificacao == null)
                    throw new ApplicationException("Elemento Ixvinia_Identificacao não encontrado no envio do Lote: " + xmlPadrao);

                var EnviarLoteRpsEnvio = root.Element(XName.Get("EnviarLoteRpsEnvio", xmlnsHost));
                if (EnviarLoteRpsEnvio == null)
                    throw new ApplicationException("Elemento EnviarLoteRpsEnvio não encontrado no envio do Lote: " + xmlPadrao);

                var LoteRps = EnviarLoteRpsEnvio.Element(XName.Get("LoteRps", xmlnsHost));
                if (LoteRps == null)
                    throw new ApplicationException("Elemento LoteRps não encontrado no envio do lote: " + xmlPadrao);

                var listRps = LoteRps.Element(XName.Get("ListaRps", xmlnsHost));
                if (listRps == null)
                    throw new ApplicationException("Não foi possível determinar Lista de Rps: " + xmlPadrao);

                // An empty ListaRps makes ElementAt(0) throw ArgumentOutOfRangeException, which
                // the outer catch rethrows.
                var rps = listRps.Elements();
                if (rps == null)
                    throw new ApplicationException("Não foi possível determinar Relação de Rps: " + xmlPadrao);

                var itemRPS = rps.ElementAt(0);
                if (itemRPS == null)
                    throw new ApplicationException("Não foi possível determinar o RPS para envio: " + xmlPadrao);

                var infRPS = itemRPS.Element(XName.Get("Rps", xmlnsHost));
                if (infRPS == null)
                    throw new ApplicationException("Não foi possível determinar o RPS: " + xmlPadrao);

                var infIdentificacaoRps = infRPS.Element(XName.Get("IdentificacaoRps", xmlnsHost));
                if (infIdentificacaoRps == null)
                    throw new ApplicationException("Não foi possível identificar o RPS: " + xmlPadrao);

                var infTomador = itemRPS.Element(XName.Get("TomadorServico", xmlnsHost));
                if (infTomador == null)
                    throw new ApplicationException("Não foi possível determinar o Tomador: " + xmlPadrao);

                // Contato is optional. Without it, the null-conditional reads below leave the
                // tomador's DDD and phone tags empty.
                var infContatoTomador = infTomador.Element(XName.Get("Contato", xmlnsHost));

                var infAtendimento = itemRPS.Element(XName.Get("Prestador", xmlnsHost));
                if (infAtendimento == null)
                    throw new ApplicationException("Não foi possível determinar o Prestador: " + xmlPadrao);

                var infServicos = itemRPS.Element(XName.Get("Servico", xmlnsHost));
                if (infServicos == null)
                    throw new ApplicationException("Não foi possível determinar dados do Servico: " + xmlPadrao);

                var infValores = infServicos.Element(XName.Get("Valores", xmlnsHost));
                if (infValores == null)
                    throw new ApplicationException("Não foi possível determinar Valores do Servico: " + xmlPadrao);

                // These three elements are not checked. The legacy item loop below enumerates
                // Ixvinia_ItensServico, while the 2.04 builders emit nothing for a missing
                // ConstrucaoCivil.
                var infItens = infServicos.Element(XName.Get("Ixvinia_ItensServico", xmlnsHost));
                var infCobranca = itemRPS.Element(XName.Get("Ixvinia_Cobranca", xmlnsHost));
                var infConstrucaoCivil = itemRPS.Element(XName.Get("ConstrucaoCivil", xmlnsHost));

                // The version check comes only after the shared element chain is validated, so
                // v204 input must also pass every check above.
                if (_emitente.VersaoNfse == VersaoSchemaNfse.v204)
                    return ObterXmlEnvioLoteAbrasfV204(infIdentificacao, EnviarLoteRpsEnvio, LoteRps, itemRPS, infRPS, infIdentificacaoRps, infServicos, infTomador, infContatoTomador, infAtendimento, infValores, infItens, infCobranca, infConstrucaoCivil);

                StringBuilder infRecebido = new StringBuilder();

                // Missing totals fall back to 0.00 below; IssRetido defaults to 2 and
                // ExigibilidadeIss to 1 when absent or not an integer.
                var valorTotalServicos = infIdentificacao.Element(XName.Get("Ixvinia_ValorTotalServicos", xmlnsHost))?.Value;
                var valorTotalDeducoes = infIdentificacao.Element(XName.Get("Ixvinia_ValorTotalDeducoes", xmlnsHost))?.Value;
                var issRetido = infServicos.Element(XName.Get("IssRetido", xmlnsHost))?.Value;
                var exigibilidadeIss = infServicos.Element(XName.Get("ExigibilidadeIss", xmlnsHost))?.Value;
                var discriminacao = infServicos.Element(XName.Get("Discriminacao", xmlnsHost))?.Value;
                var observacoesNota = UtilNFSe.RetirarCaracteresEspeciais(infServicos.Element(XName.Get("Ixvinia_Observacoes", xmlnsHost))?.Value);
                // The lot Id comes from the first attribute of the ListaRps child, whatever its
                // name, so the order of attributes in the input matters.
                var idLote = itemRPS.Attributes().ElementAt(0)?.Value;
                var idRps = infIdentificacaoRps.Element(XName.Get("Numero", xmlnsHost))?.Value;

                if (string.IsNullOrEmpty(valorTotalServicos)) valorTotalServicos = "0.00";
                if (string.IsNullOrEmpty(valorTotalDeducoes)) valorTotalDeducoes = "0.00";
                if (!int.TryParse(issRetido, out var issRetidoIxvinia)) issRetidoIxvinia = 2;
                if (!int.TryParse(exigibilidadeIss, out var exigibilidadeIssIxvinia)) exigibilidadeIssIxvinia = 1;

                // Maps ExigibilidadeIss to the DSF Tributacao letter: 2 or 3 give E, 5 gives I, 6
                // or 7 give K, 8 gives H, and anything else, including the default 1 and the value
                // 4, gives T. Example: ExigibilidadeIss 7 writes Tributacao K and marks every item
                // Tributavel N.
                string tributacaoDSF = "T";
                switch (exigibilidadeIssIxvinia)
                {
                    case 2:
                        tributacaoDSF = "E";
                        break;
                    case 3:
                        tributacaoDSF = "E";
                        break;
                    case 5:
                        tributacaoDSF = "I";
                        break;
                    case 6:
                    case 7:
                        tributacaoDSF = "K";
                        break;
                    case 8:
                        tributacaoDSF = "H";
                        break;
                    default:
                        tributacaoDSF = "T";
                        break;
                }

                //CABECALHO
                infRecebido.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                // The message is written as text. SecurityElement.Escape returns null for null
                // input, and concatenating null adds nothing, so a missing source element yields
                // an empty tag rather than an error.
                infRecebido.Append("<ns1:ReqEnvioLoteRPS xmlns:ns1=\"" + xmlns + "\" xmlns:tipos=\"" + xmlnsTp + "\" ");
                infRecebido.AppendLine("xmlns:xsi=\"" + xmlnsXsi + "\" xsi:schemaLocation=\"" + xsiSchemaLocation + "\">");
                // The emitter's trimmed and cleaned name is used for both RazaoSocialRemetente and
                // RazaoSocialPrestador.
                string razaoSocialClear = SecurityElement.Escape(UtilNFSe.RetirarCaracteresEspeciais(_emitente.RazaoSocial.Trim()));

                infRecebido.AppendLine("<Cabecalho>");
                // CodCidade and later CidadeTomador come from the SIAFI-code elements of the
                // input, while the tomador inscription check in ObterDadosTomador compares
                // CodigoMunicipio instead.
                infRecebido.AppendLine("<CodCidade>" + SecurityElement.Escape(infIdentificacao.Element(XName.Get("Ixvinia_CodSiafiPrestador", xmlnsHost))?.Value) + "</CodCidade>");
                infRecebido.AppendLine("<CPFCNPJRemetente>" + SecurityElement.Escape(infIdentificacao.Element(XName.Get("Ixvinia_CNPJEmitente", xmlnsHost))?.Value) + "</CPFCNPJRemetente>");
                infRecebido.AppendLine("<RazaoSocialRemetente>" + razaoSocialClear + "</RazaoSocialRemetente>");
                infRecebido.AppendLine("<transacao />");
                // dtInicio and dtFim both carry today's local date.
                infRecebido.AppendLine("<dtInicio>" + DateTime.Now.ToString("yyyy-MM-dd") + "</dtInicio>");
                infRecebido.AppendLine("<dtFim>" + DateTime.Now.ToString("yyyy-MM-dd") + "</dtFim>");
                infRecebido.AppendLine("<QtdRPS>" + SecurityElement.Escape(LoteRps.Element(XName.Get("QuantidadeRps", xmlnsHost))?.Value) + "</QtdRPS>");
                infRecebido.AppendLine("<ValorTotalServicos>" + SecurityElement.Escape(valorTotalServicos) + "</ValorTotalServicos>");
                infRecebido.AppendLine("<ValorTotalDeducoes>" + SecurityElement.Escape(valorTotalDeducoes) + "</ValorTotalDeducoes>");
                infRecebido.AppendLine("<Versao>1</Versao>");
                infRecebido.AppendLine("<MetodoEnvio>WS</MetodoEnvio>");
                infRecebido.AppendLine("</Cabecalho>");
                //lOTE
                infRecebido.AppendLine("<Lote Id=\"lote:" + SecurityElement.Escape(idLote) + "\">");

                //RPS
                infRecebido.AppendLine("<RPS Id=\"rps:" + SecurityElement.Escape(idRps) + "\">");
                // Written empty here; GerarTagAssinatura later fills it with the SHA-1 hex when
                // ObterLote processes this message.
                infRecebido.AppendLine("<Assinatura></Assinatura>");
                infRecebido.AppendLine("<InscricaoMunicipalPrestador>" + SecurityElement.Escape(_emitente.InscricaoMunicipal.Trim()) + "</InscricaoMunicipalPrestador>");
                infRecebido.AppendLine("<RazaoSocialPrestador>" + razaoSocialClear + "</RazaoSocialPrestador>");
                infRecebido.AppendLine("<TipoRPS>RPS</TipoRPS>");
                // SerieRPS and SituacaoRPS are fixed values, and both feed the hash string built
                // in GerarTagAssinatura, so changing either one changes Assinatura.
                infRecebido.AppendLine("<SerieRPS>NF</SerieRPS>");
                infRecebido.AppendLine("<NumeroRPS>" + SecurityElement.Escape(idRps) + "</NumeroRPS>");
                infRecebido.AppendLine("<DataEmissaoRPS>" + SecurityElement.Escape(infRPS.Element(XName.Get("DataEmissao", xmlnsHost))?.Value) + "</DataEmissaoRPS>");
                infRecebido.AppendLine("<SituacaoRPS>N</SituacaoRPS>");
                infRecebido.AppendLine("<SeriePrestacao>99</SeriePrestacao>");

                //TOMADOR
                infRecebido.Append(ObterDadosTomador(infTomador));

                //ITENS DA NOTA
                infRecebido.AppendLine("<CodigoAtividade>" + SecurityElement.Escape(infServicos.Element(XName.Get("CodigoCnae", xmlnsHost))?.Value) + "</CodigoAtividade>");
                // The rate and the tax amounts below are copied as text, without parsing or
                // rounding.
                infRecebido.AppendLine("<AliquotaAtividade>" + SecurityElement.Escape(infValores.Element(XName.Get("Aliquota", xmlnsHost))?.Value) + "</AliquotaAtividade>");
                // R only when IssRetido parses to exactly 1; otherwise A, which includes the
                // default 2 used when IssRetido is missing.
                infRecebido.AppendLine("<TipoRecolhimento>" + (issRetidoIxvinia == 1 ? "R" : "A") + "</TipoRecolhimento>");
                infRecebido.AppendLine("<MunicipioPrestacao>" + SecurityElement.Escape(infServicos.Element(XName.Get("MunicipioIncidencia", xmlnsHost))?.Value) + "</MunicipioPrestacao>");
                infRecebido.AppendLine("<MunicipioPrestacaoDescricao>" + SecurityElement.Escape(infServicos.Element(XName.Get("Ixvinia_NomeMunicipioIncidencia", xmlnsHost))?.Value) + "</MunicipioPrestacaoDescricao>");
                infRecebido.AppendLine("<Operacao>A</Operacao>");
                infRecebido.AppendLine("<Tributacao>" + tributacaoDSF + "</Tributacao>");
                infRecebido.AppendLine("<ValorPIS>" + SecurityElement.Escape(infValores.Element(XName.Get("ValorPis", xmlnsHost))?.Value) + "</ValorPIS>");
                infRecebido.AppendLine("<ValorCOFINS>" + SecurityElement.Escape(infValores.Element(XName.Get("ValorCofins", xmlnsHost))?.Value) + "</ValorCOFINS>");
                infRecebido.AppendLine("<ValorINSS>" + SecurityElement.Escape(infValores.Element(XName.Get("ValorInss", xmlnsHost))?.Value) + "</ValorINSS>");
                infRecebido.AppendLine("<ValorIR>" + SecurityElement.Escape(infValores.Element(XName.Get("ValorIr", xmlnsHost))?.Value) + "</ValorIR>");
                infRecebido.AppendLine("<ValorCSLL>" + SecurityElement.Escape(infValores.Element(XName.Get("ValorCsll", xmlnsHost))?.Value) + "</ValorCSLL>");
                infRecebido.AppendLine("<AliquotaPIS>" + SecurityElement.Escape(infValores.Element(XName.Get("Ixvinia_AliqPis", xmlnsHost))?.Value) + "</AliquotaPIS>");
                infRecebido.AppendLine("<AliquotaCOFINS>" + SecurityElement.Escape(infValores.Element(XName.Get("Ixvinia_AliqCofins", xmlnsHost))?.Value) + "</AliquotaCOFINS>");
                infRecebido.AppendLine("<AliquotaINSS>" + SecurityElement.Escape(infValores.Element(XName.Get("Ixvinia_AliqInss", xmlnsHost))?.Value) + "</AliquotaINSS>");
                infRecebido.AppendLine("<AliquotaIR>" + SecurityElement.Escape(infValores.Element(XName.Get("Ixvinia_AliqIr", xmlnsHost))?.Value) + "</AliquotaIR>");
                infRecebido.AppendLine("<AliquotaCSLL>" + SecurityElement.Escape(infValores.Element(XName.Get("Ixvinia_AliqCsll", xmlnsHost))?.Value) + "</AliquotaCSLL>");
                // observacoesNota was cleaned of special characters above and is trimmed here, so
                // DescricaoRPS carries the observations rather than Discriminacao.
                infRecebido.AppendLine("<DescricaoRPS>" + SecurityElement.Escape(observacoesNota.Trim()) + "</DescricaoRPS>");
                infRecebido.AppendLine("<DDDPrestador>" + SecurityElement.Escape(infAtendimento.Element(XName.Get("Ixvinia_DDDPrestador", xmlnsHost))?.Value) + "</DDDPrestador>");
                infRecebido.AppendLine("<TelefonePrestador>" + SecurityElement.Escape(infAtendimento.Element(XName.Get("Ixvinia_TelefonePrestador", xmlnsHost))?.Value) + "</TelefonePrestador>");
                // The null-conditional on the contact stops a missing Contato from throwing; its
                // DDD and phone then become empty tags.
                infRecebido.AppendLine("<DDDTomador>" + SecurityElement.Escape(infContatoTomador?.Element(XName.Get("Ixvinia_DDDTomador", xmlnsHost))?.Value) + "</DDDTomador>");
                infRecebido.AppendLine("<TelefoneTomador>" + SecurityElement.Escape(infContatoTomador?.Element(XName.Get("Telefone", xmlnsHost))?.Value) + "</TelefoneTomador>");

                //ITENS
                infRecebido.AppendLine("<Itens>");
                // Every child of Ixvinia_ItensServico becomes an Item, so that element must be
                // present here.
                foreach (var item in infItens.Elements())
                {
                    // Each item's description, quantity and amounts are copied as text from the
                    // matching child elements.
                    infRecebido.AppendLine("<Item>");
                    infRecebido.AppendLine("<DiscriminacaoServico>" + SecurityElement.Escape(item.Element(XName.Get("Ixvinia_Descricao", xmlnsHost))?.Value) + "</DiscriminacaoServico>");
                    infRecebido.AppendLine("<Quantidade>" + SecurityElement.Escape(item.Element(XName.Get("Ixvinia_Quantidade", xmlnsHost))?.Value) + "</Quantidade>");
                    infRecebido.AppendLine("<ValorUnitario>" + SecurityElement.Escape(item.Element(XName.Get("Ixvinia_ValorUnitario", xmlnsHost))?.Value) + "</ValorUnitario>");
                    infRecebido.AppendLine("<ValorTotal>" + SecurityElement.Escape(item.Element(XName.Get("Ixvinia_ValorTotal", xmlnsHost))?.Value) + "</ValorTotal>");
                    // Items are taxable (S) only for Tributacao T or H, and every item of the RPS
                    // gets the same flag.
                    if (tributacaoDSF.Equals("T") || tributacaoDSF.Equals("H"))
                        infRecebido.AppendLine("<Tributavel>S</Tributavel>");
                    else
                        infRecebido.AppendLine("<Tributavel>N</Tributavel>");

                    infRecebido.AppendLine("</Item>");
                }
                infRecebido.AppendLine("</Itens>");

                // RPS and Lote are closed together because the message holds exactly one RPS.
                infRecebido.AppendLine("</RPS></Lote>");
                infRecebido.AppendLine("</ns1:ReqEnvioLoteRPS>");

                return infRecebido.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// v204 emitters get a GerarNfseEnvio message. Other emitters get the same legacy lot
        /// layout as TransformarXmlLotePadraoEmXmlEspecifico, which checks the version again and
        /// then takes the legacy branch.
        /// </summary>
        public string TransformarXmlGerarNFSePadraoEmXmlEspecifico(string xmlPadrao)
        {
            if (_emitente.VersaoNfse == VersaoSchemaNfse.v204)
                return ObterXmlGerarNFSeAbrasfV204(xmlPadrao);

            return TransformarXmlLotePadraoEmXmlEspecifico(xmlPadrao);
        }

        /// <summary>
        /// Writes the legacy tomador tags. IdentificacaoTomador, CpfCnpj and Endereco must exist,
        /// and so must CodigoMunicipio, since Equals is called on its value. Special characters are
        /// removed from names and address parts before escaping.
        /// </summary>
        private string ObterDadosTomador(XElement elTomador)
        {
            var infTomador = elTomador.Element(XName.Get("IdentificacaoTomador", xmlnsHost));
            var elCpfCnpj = infTomador.Element(XName.Get("CpfCnpj", xmlnsHost));
            var cpfTomador = elCpfCnpj.Element(XName.Get("Cpf", xmlnsHost));
            var cnpjTomador = elCpfCnpj.Element(XName.Get("Cnpj", xmlnsHost));
            var enderecoTomador = elTomador.Element(XName.Get("Endereco", xmlnsHost));
            var infContatoTomador = elTomador.Element(XName.Get("Contato", xmlnsHost));

            var insMunicipalTomador = infTomador.Element(XName.Get("InscricaoMunicipal", xmlnsHost))?.Value;
            var inscricaoMunicipalObrigatoria = infTomador.Element(XName.Get("Ixvinia_InscricaoMunicipalObrigatoria", xmlnsHost));
            var inscricaoEstadual = infTomador.Element(XName.Get("Ixvinia_InscricaoEstadual", xmlnsHost));

            var complementoTomador = UtilNFSe.RetirarCaracteresEspeciais(enderecoTomador.Element(XName.Get("Complemento", xmlnsHost))?.Value);
            var codMunicipioTomador = enderecoTomador.Element(XName.Get("CodigoMunicipio", xmlnsHost))?.Value;
            var razaoSocialTomador = UtilNFSe.RetirarCaracteresEspeciais(elTomador.Element(XName.Get("RazaoSocial", xmlnsHost))?.Value);
            var enderecoTomadorTomador = UtilNFSe.RetirarCaracteresEspeciais(enderecoTomador.Element(XName.Get("Endereco", xmlnsHost))?.Value);
            var bairroTomador = UtilNFSe.RetirarCaracteresEspeciais(enderecoTomador.Element(XName.Get("Bairro", xmlnsHost))?.Value);
            var cidadeNomeTomador = UtilNFSe.RetirarCaracteresEspeciais(enderecoTomador.Element(XName.Get("Ixvinia_Cidade", xmlnsHost))?.Value);

            // The tomador's inscription is written, left-padded to 8 digits, only when its
            // CodigoMunicipio equals the code set by SetarCodIbgePrestador and an inscription is
            // present; otherwise the element is empty. Example: inscription 1234 in the same
            // municipality gives 00001234.
            StringBuilder infTomadorDSF = new StringBuilder();

            ////TOMADOR
            if (codMunicipioTomador.Equals(_codIbgePrestador) && !string.IsNullOrEmpty(insMunicipalTomador))
                infTomadorDSF.AppendLine("<InscricaoMunicipalTomador>" + SecurityElement.Escape(insMunicipalTomador.PadLeft(8, '0')) + "</InscricaoMunicipalTomador>");
            else
                infTomadorDSF.AppendLine("<InscricaoMunicipalTomador/>");

            // CPF wins when both CPF and CNPJ exist; with neither present, reading
            // cnpjTomador.Value throws.
            if (cpfTomador != null)
                infTomadorDSF.AppendLine("<CPFCNPJTomador>" + SecurityElement.Escape(cpfTomador.Value) + "</CPFCNPJTomador>");
            else
                infTomadorDSF.AppendLine("<CPFCNPJTomador>" + SecurityElement.Escape(cnpjTomador.Value) + "</CPFCNPJTomador>");

            infTomadorDSF.AppendLine("<RazaoSocialTomador>" + SecurityElement.Escape(razaoSocialTomador) + "</RazaoSocialTomador>");
            infTomadorDSF.AppendLine("<TipoLogradouroTomador>" + SecurityElement.Escape(enderecoTomador.Element(XName.Get("Ixvinia_TipoLogradouro", xmlnsHost))?.Value) + "</TipoLogradouroTomador>");
            infTomadorDSF.AppendLine("<LogradouroTomador>" + SecurityElement.Escape(enderecoTomadorTomador) + "</LogradouroTomador>");
            infTomadorDSF.AppendLine("<NumeroEnderecoTomador>" + SecurityElement.Escape(enderecoTomador.Element(XName.Get("Numero", xmlnsHost))?.Value) + "</NumeroEnderecoTomador>");
            // The complement tag is left out entirely when empty, while TipoBairroTomador is
            // always the literal Bairro.
            if (!string.IsNullOrEmpty(complementoTomador))
                infTomadorDSF.AppendLine("<ComplementoEnderecoTomador>" + SecurityElement.Escape(complementoTomador) + "</ComplementoEnderecoTomador>");
            infTomadorDSF.AppendLine("<TipoBairroTomador>Bairro</TipoBairroTomador>");
            infTomadorDSF.AppendLine("<BairroTomador>" + SecurityElement.Escape(bairroTomador) + "</BairroTomador>");
            infTomadorDSF.AppendLine("<CidadeTomador>" + SecurityElement.Escape(enderecoTomador.Element(XName.Get("Ixvinia_CodSiafiTomador", xmlnsHost))?.Value) + "</CidadeTomador>");
            infTomadorDSF.AppendLine("<CidadeTomadorDescricao>" + SecurityElement.Escape(cidadeNomeTomador) + "</CidadeTomadorDescricao>");
            infTomadorDSF.AppendLine("<CEPTomador>" + SecurityElement.Escape(enderecoTomador.Element(XName.Get("Cep", xmlnsHost))?.Value) + "</CEPTomador>");
            // The literal '-' is written when Contato or its e-mail is missing or empty.
            if (infContatoTomador == null || string.IsNullOrEmpty(infContatoTomador.Element(XName.Get("Email", xmlnsHost))?.Value))
                infTomadorDSF.AppendLine("<EmailTomador>-</EmailTomador>");
            else
                infTomadorDSF.AppendLine("<EmailTomador>" + SecurityElement.Escape(infContatoTomador.Element(XName.Get("Email", xmlnsHost))?.Value) + "</EmailTomador>");

            return infTomadorDSF.ToString();
        }

        /// <summary>
        /// Must be called before a legacy message is transformed, or no tomador municipal
        /// inscription is written.
        /// </summary>
        public void SetarCodIbgePrestador(string codIbgePrestador)
        {
            _codIbgePrestador = codIbgePrestador;
        }

        /// <summary>
        /// Builds the ABRASF 2.04 lot with a single RPS from elements the caller has already
        /// located. Numbers that fail to parse become 0, so an absent NumeroLote writes 0, and an
        /// absent RegimeEspecialTributacao is left out.
        /// </summary>
        private string ObterXmlEnvioLoteAbrasfV204(XElement elIxviniaIdentificacao, XElement elEnviarLoteRpsEnvio, XElement elLoteRps, XElement elDeclaracao, XElement elRps
            , XElement elIdRps, XElement elServico, XElement elTomador, XElement elContato, XElement elPrestador, XElement elValores, XElement elItensServico
            , XElement elCobranca, XElement elConstrucao)
        {
            const string xmlns = "http://www.abrasf.org.br/nfse.xsd";
            const string xmlns2 = "http://www.w3.org/2000/09/xmldsig#";
            try
            {
                int.TryParse(elLoteRps.Element(XName.Get("NumeroLote", xmlnsHost))?.Value, out var numeroLote);
                int.TryParse(elIdRps.Element(XName.Get("Numero", xmlnsHost))?.Value, out var nroRps);
                int.TryParse(elDeclaracao.Element(XName.Get("RegimeEspecialTributacao", xmlnsHost))?.Value, out var regimeEspecialTrib);
                int.TryParse(elDeclaracao.Element(XName.Get("OptanteSimplesNacional", xmlnsHost))?.Value, out var optanteSimplesNacional);

                var serieRps = elIdRps.Element(XName.Get("Serie", xmlnsHost))?.Value;
                var tipoRps = elIdRps.Element(XName.Get("TipoRps", xmlnsHost))?.Value;
                // Competencia is the first day of the emission month: day 17 gives day 1 of the
                // same month and year. An unparsable DataEmissao leaves the default DateTime, so
                // both dates print with year 0001.
                DateTime.TryParse(elRps.Element(XName.Get("DataEmissao", xmlnsHost))?.Value, out var dataEmissao);
                DateTime competencia = new DateTime(dataEmissao.Year, dataEmissao.Month, 1);

                // The root tag follows the processing type: Lote_Assincrono gives
                // EnviarLoteRpsEnvio, and any other type gives EnviarLoteRpsSincrono.
                var typeTag = _tipoProcessamento == TipoProcessamento.Lote_Assincrono ? "EnviarLoteRpsEnvio" : "EnviarLoteRpsSincrono";
                // The 2.04 signing step strips ID_ from this Id to name SignatureValue. Example:
                // RPS 15, series A and type 1 give ID_15A1.
                string id = string.Format("ID_{0}{1}{2}", nroRps, serieRps, tipoRps);

                StringBuilder bodyRecebido = new StringBuilder();
                // xmlns makes the ABRASF namespace the default for every unprefixed tag, and ns2
                // declares the XML-DSig prefix.
                bodyRecebido.AppendLine("<" + typeTag + " xmlns=\"" + xmlns + "\" xmlns:ns2=\"" + xmlns2 + "\">");
                // The LoteRps Id and versao are fixed, and QuantidadeRps is always 1 because only
                // one RPS is written.
                bodyRecebido.AppendLine("<LoteRps Id=\"Lote\" versao=\"2.04\">");
                bodyRecebido.AppendLine(string.Format("<NumeroLote>{0}</NumeroLote>", numeroLote));
                bodyRecebido.AppendLine("<Prestador>");
                bodyRecebido.AppendLine("<CpfCnpj>");
                // The provider data comes from the configured emitter, not from the input, and is
                // written twice: once for the lot and once inside the declaration.
                bodyRecebido.AppendLine("<Cnpj>" + SecurityElement.Escape(_emitente.CNPJ) + "</Cnpj>");
                bodyRecebido.AppendLine("</CpfCnpj>");
                bodyRecebido.AppendLine("<InscricaoMunicipal>" + SecurityElement.Escape(_emitente.InscricaoMunicipal) + "</InscricaoMunicipal>");
                bodyRecebido.AppendLine("</Prestador>");
                bodyRecebido.AppendLine("<QuantidadeRps>1</QuantidadeRps>");
                bodyRecebido.AppendLine("<ListaRps>");
                bodyRecebido.AppendLine("<Rps>");
                bodyRecebido.AppendLine("<InfDeclaracaoPrestacaoServico Id=\"" + SecurityElement.Escape(id) + "\">");
                bodyRecebido.AppendLine("<Rps Id=\"rps\">");
                bodyRecebido.AppendLine("<IdentificacaoRps>");
                bodyRecebido.AppendLine(string.Format("<Numero>{0}</Numero>", nroRps));
                bodyRecebido.AppendLine("<Serie>" + SecurityElement.Escape(elIdRps.Element(XName.Get("Serie", xmlnsHost))?.Value) + "</Serie>");
                bodyRecebido.AppendLine("<Tipo>" + SecurityElement.Escape(elIdRps.Element(XName.Get("TipoRps", xmlnsHost))?.Value) + "</Tipo>");
                bodyRecebido.AppendLine("</IdentificacaoRps>");
                bodyRecebido.AppendLine("<DataEmissao>" + dataEmissao.ToString("yyyy-MM-dd") + "</DataEmissao>");
                bodyRecebido.AppendLine("<Status>" + SecurityElement.Escape(elRps.Element(XName.Get("Status", xmlnsHost))?.Value) + "</Status>");
                bodyRecebido.AppendLine("</Rps>");
                bodyRecebido.AppendLine("<Competencia>" + competencia.ToString("yyyy-MM-dd") + "</Competencia>");

                // The optanteSimplesNacional value parsed above decides, inside GerarDadosValores,
                // whether Aliquota is written.
                bodyRecebido.Append(GerarDadosServico(elServico, elValores, optanteSimplesNacional));

                bodyRecebido.AppendLine("<Prestador>");
                bodyRecebido.AppendLine("<CpfCnpj>");
                bodyRecebido.AppendLine("<Cnpj>" + SecurityElement.Escape(_emitente.CNPJ) + "</Cnpj>");
                bodyRecebido.AppendLine("</CpfCnpj>");
                bodyRecebido.AppendLine("<InscricaoMunicipal>" + SecurityElement.Escape(_emitente.InscricaoMunicipal) + "</InscricaoMunicipal>");
                bodyRecebido.AppendLine("</Prestador>");

                bodyRecebido.Append(GerarDadosTomador(elTomador, elContato));

                var construcaoCivil = GerarDadosConstrucaoCivil(elConstrucao);
                if (!string.IsNullOrEmpty(construcaoCivil))
                    bodyRecebido.Append(construcaoCivil);

                // RegimeEspecialTributacao is written only for a positive parsed value, while
                // OptanteSimplesNacional and IncentivoFiscal below are copied as text and become
                // empty tags when absent.
                if (regimeEspecialTrib > 0)
                    bodyRecebido.AppendLine(string.Format("<RegimeEspecialTributacao>{0}</RegimeEspecialTributacao>", regimeEspecialTrib));

                bodyRecebido.AppendLine("<OptanteSimplesNacional>" + SecurityElement.Escape(elDeclaracao.Element(XName.Get("OptanteSimplesNacional", xmlnsHost))?.Value) + "</OptanteSimplesNacional>");
                bodyRecebido.AppendLine("<IncentivoFiscal>" + SecurityElement.Escape(elDeclaracao.Element(XName.Get("IncentivoFiscal", xmlnsHost))?.Value) + "</IncentivoFiscal>");
                bodyRecebido.AppendLine("</InfDeclaracaoPrestacaoServico>");
                bodyRecebido.AppendLine("</Rps>");
                bodyRecebido.AppendLine("</ListaRps>");
                bodyRecebido.AppendLine("</LoteRps>");
                bodyRecebido.Append("</" + typeTag + ">");

                return bodyRecebido.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Runs the same validation chain as TransformarXmlLotePadraoEmXmlEspecifico, then writes a
        /// GerarNfseEnvio with one Rps directly under the root and no LoteRps wrapper, the shape
        /// ProcessarRpsV204 reads on the synchronous flow.
        /// </summary>
        private string ObterXmlGerarNFSeAbrasfV204(string xmlPadrao)
        {
            const string xmlns = "http://www.abrasf.org.br/nfse.xsd";
            const string xmlns2 = "http://www.w3.org/2000/09/xmldsig#";
            try
            {
                var doc = XDocument.Parse(xmlPadrao);
                var cnpjEmitente = string.Empty;

                //Campos que são convergentes ao layout DSF
                var root = doc.Root;

                if (root == null)
                    throw new ApplicationException("Elemento Raiz inexistente no envio do lote: " + xmlPadrao);

                var infIdentificacao = root.Element(XName.Get("Ixvinia_Identificacao", xmlnsHost));
                if (infIdentificacao == null)
                    throw new ApplicationException("Elemento Ixvinia_Identificacao não encontrado no envio do Lote: " + xmlPadrao);

                var loteRPS = root.Element(XName.Get("EnviarLoteRpsEnvio", xmlnsHost));
                if (loteRPS == null)
                    throw new ApplicationException("Elemento EnviarLoteRpsEnvio não encontrado no envio do Lote: " + xmlPadrao);

                var LoteRps = loteRPS.Element(XName.Get("LoteRps", xmlnsHost));
                if (LoteRps == null)
                    throw new ApplicationException("Elemento LoteRps não encontrado no envio do lote: " + xmlPadrao);

                var listRps = LoteRps.Element(XName.Get("ListaRps", xmlnsHost));
                if (listRps == null)
                    throw new ApplicationException("Não foi possível determinar Lista de Rps: " + xmlPadrao);

                var rps = listRps.Elements();
                if (rps == null)
                    throw new ApplicationException("Não foi possível determinar Relação de Rps: " + xmlPadrao);

                var itemRPS = rps.ElementAt(0);
                if (itemRPS == null)
                    throw new ApplicationException("Não foi possível determinar o RPS para envio: " + xmlPadrao);

                var infRPS = itemRPS.Element(XName.Get("Rps", xmlnsHost));
                if (infRPS == null)
                    throw new ApplicationException("Não foi possível determinar o RPS: " + xmlPadrao);

                var infIdentificacaoRps = infRPS.Element(XName.Get("IdentificacaoRps", xmlnsHost));
                if (infIdentificacaoRps == null)
                    throw new ApplicationException("Não foi possível identificar o RPS: " + xmlPadrao);

                var infTomador = itemRPS.Element(XName.Get("TomadorServico", xmlnsHost));
                if (infTomador == null)
                    throw new ApplicationException("Não foi possível determinar o Tomador: " + xmlPadrao);

                var infContatoTomador = infTomador.Element(XName.Get("Contato", xmlnsHost));

                var infAtendimento = itemRPS.Element(XName.Get("Prestador", xmlnsHost));
                if (infAtendimento == null)
                    throw new ApplicationException("Não foi possível determinar o Prestador: " + xmlPadrao);

                var infServicos = itemRPS.Element(XName.Get("Servico", xmlnsHost));
                if (infServicos == null)
                    throw new ApplicationException("Não foi possível determinar dados do Servico: " + xmlPadrao);

                var infValores = infServicos.Element(XName.Get("Valores", xmlnsHost));
                if (infValores == null)
                    throw new ApplicationException("Não foi possível determinar Valores do Servico: " + xmlPadrao);

                var infItens = infServicos.Element(XName.Get("Ixvinia_ItensServico", xmlnsHost));            
                var infCobranca = itemRPS.Element(XName.Get("Ixvinia_Cobranca", xmlnsHost));
                var infConstrucaoCivil = itemRPS.Element(XName.Get("ConstrucaoCivil", xmlnsHost));

                int.TryParse(LoteRps.Element(XName.Get("NumeroLote", xmlnsHost))?.Value, out var numeroLote);
                int.TryParse(infIdentificacaoRps.Element(XName.Get("Numero", xmlnsHost))?.Value, out int nroRps);
                // RegimeEspecialTributacao and OptanteSimplesNacional are read from the ListaRps
                // child itself, as in the lot variant.
                int.TryParse(itemRPS.Element(XName.Get("RegimeEspecialTributacao", xmlnsHost))?.Value, out var regimeEspecialTrib);
                int.TryParse(itemRPS.Element(XName.Get("OptanteSimplesNacional", xmlnsHost))?.Value, out var optanteSimplesNacional);

                var serieRps = infIdentificacaoRps.Element(XName.Get("Serie", xmlnsHost))?.Value;
                var tipoRps = infIdentificacaoRps.Element(XName.Get("TipoRps", xmlnsHost))?.Value;
                DateTime.TryParse(infRPS.Element(XName.Get("DataEmissao", xmlnsHost))?.Value, out DateTime dataEmissao);
                DateTime competencia = new DateTime(dataEmissao.Year, dataEmissao.Month, 1);

                string id = string.Format("ID_{0}{1}{2}", nroRps, serieRps, tipoRps);

                StringBuilder bodyRecebido = new StringBuilder();
                // Same namespace declarations as the lot variant, so the signer and the readers
                // find every tag in the ABRASF namespace.
                bodyRecebido.AppendLine("<GerarNfseEnvio xmlns=\"" + xmlns + "\" xmlns:ns2=\"" + xmlns2 + "\">");
                bodyRecebido.AppendLine("<Rps>");
                bodyRecebido.AppendLine("<InfDeclaracaoPrestacaoServico Id=\"" + SecurityElement.Escape(id) + "\">");
                bodyRecebido.AppendLine("<Rps Id=\"rps\">");
                bodyRecebido.AppendLine("<IdentificacaoRps>");
                bodyRecebido.AppendLine(string.Format("<Numero>{0}</Numero>", nroRps));
                bodyRecebido.AppendLine("<Serie>" + SecurityElement.Escape(serieRps) + "</Serie>");
                bodyRecebido.AppendLine("<Tipo>" + SecurityElement.Escape(tipoRps) + "</Tipo>");
                bodyRecebido.AppendLine("</IdentificacaoRps>");
                bodyRecebido.AppendLine("<DataEmissao>" + dataEmissao.ToString("yyyy-MM-dd") + "</DataEmissao>");
                bodyRecebido.AppendLine("<Status>" + SecurityElement.Escape(infRPS.Element(XName.Get("Status", xmlnsHost))?.Value) + "</Status>");
                bodyRecebido.AppendLine("</Rps>");
                bodyRecebido.AppendLine("<Competencia>" + competencia.ToString("yyyy-MM-dd") + "</Competencia>");

                bodyRecebido.Append(GerarDadosServico(infServicos, infValores, optanteSimplesNacional));

                bodyRecebido.AppendLine("<Prestador>");
                bodyRecebido.AppendLine("<CpfCnpj>");
                bodyRecebido.AppendLine("<Cnpj>" + SecurityElement.Escape(_emitente.CNPJ) + "</Cnpj>");
                bodyRecebido.AppendLine("</CpfCnpj>");
                bodyRecebido.AppendLine("<InscricaoMunicipal>" + SecurityElement.Escape(_emitente.InscricaoMunicipal) + "</InscricaoMunicipal>");
                bodyRecebido.AppendLine("</Prestador>");

                bodyRecebido.Append(GerarDadosTomador(infTomador, infContatoTomador));

                var construcaoCivil = GerarDadosConstrucaoCivil(infConstrucaoCivil);
                if (!string.IsNullOrEmpty(construcaoCivil))
                    bodyRecebido.AppendLine(construcaoCivil);

                if (regimeEspecialTrib > 0)
                    bodyRecebido.AppendLine(string.Format("<RegimeEspecialTributacao>{0}</RegimeEspecialTributacao>", regimeEspecialTrib));

                bodyRecebido.AppendLine("<OptanteSimplesNacional>" + SecurityElement.Escape(itemRPS.Element(XName.Get("OptanteSimplesNacional", xmlnsHost))?.Value) + "</OptanteSimplesNacional>");
                bodyRecebido.AppendLine("<IncentivoFiscal>" + SecurityElement.Escape(itemRPS.Element(XName.Get("IncentivoFiscal", xmlnsHost))?.Value) + "</IncentivoFiscal>");
                bodyRecebido.AppendLine("</InfDeclaracaoPrestacaoServico>");
                bodyRecebido.AppendLine("</Rps>");
                bodyRecebido.Append("</GerarNfseEnvio>");

                return bodyRecebido.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds the Servico block. ItemListaServico must be present, since Contains runs on its
        /// value. A value without a dot is parsed as an integer and formatted with a literal dot.
        /// Example: 1401 becomes 14.01, 105 becomes 01.05, and non-numeric text becomes 00.00.
        /// </summary>
        private string GerarDadosServico(XElement elServico, XElement elValores, int optanteSimplesNacional)
        {
            var itemListaServico = elServico.Element(XName.Get("ItemListaServico", xmlnsHost))?.Value;
            // A missing or unparsable IssRetido writes 0, while ResponsavelRetencao is written
            // only when positive.
            int.TryParse(elServico.Element(XName.Get("IssRetido", xmlnsHost))?.Value, out var issRetido);
            int.TryParse(elServico.Element(XName.Get("ResponsavelRetencao", xmlnsHost))?.Value, out var responsavelRetencao);
            if (!itemListaServico.Contains("."))
            {
                int.TryParse(elServico.Element(XName.Get("ItemListaServico", xmlnsHost))?.Value, out var val);
                itemListaServico = val.ToString("00\\.00", System.Globalization.CultureInfo.InvariantCulture);
            }
            var exigibilidadeIss = elServico.Element(XName.Get("ExigibilidadeIss", xmlnsHost))?.Value;

            StringBuilder bodyServico = new StringBuilder();
            bodyServico.AppendLine("<Servico>");
            // Valores is built first and placed at the top of Servico.
            bodyServico.AppendLine(GerarDadosValores(elValores, elServico, optanteSimplesNacional));
            bodyServico.AppendLine(string.Format("<IssRetido>{0}</IssRetido>", issRetido));
            if (responsavelRetencao > 0)
                bodyServico.AppendLine(string.Format("<ResponsavelRetencao>{0}</ResponsavelRetencao>", responsavelRetencao));
            bodyServico.AppendLine("<ItemListaServico>" + SecurityElement.Escape(itemListaServico) + "</ItemListaServico>");
            // CodigoCnae needs a non-empty value, while CodigoNbs is written whenever its element
            // exists, even if empty.
            if (elServico.Element(XName.Get("CodigoCnae", xmlnsHost)) != null && !string.IsNullOrEmpty(elServico.Element(XName.Get("CodigoCnae", xmlnsHost))?.Value))
                bodyServico.AppendLine("<CodigoCnae>" + SecurityElement.Escape(elServico.Element(XName.Get("CodigoCnae", xmlnsHost))?.Value) + "</CodigoCnae>");
            if (elServico.Element(XName.Get("CodigoNbs", xmlnsHost)) != null)
                bodyServico.AppendLine("<CodigoNbs>" + SecurityElement.Escape(elServico.Element(XName.Get("CodigoNbs", xmlnsHost))?.Value) + "</CodigoNbs>");
            bodyServico.AppendLine("<CodigoTributacaoMunicipio>" + SecurityElement.Escape(elServico.Element(XName.Get("CodigoTributacaoMunicipio", xmlnsHost))?.Value) + "</CodigoTributacaoMunicipio>");
            bodyServico.AppendLine("<Discriminacao>" + SecurityElement.Escape(elServico.Element(XName.Get("Discriminacao", xmlnsHost))?.Value) + "</Discriminacao>");
            bodyServico.AppendLine("<CodigoMunicipio>" + SecurityElement.Escape(elServico.Element(XName.Get("CodigoMunicipio", xmlnsHost))?.Value) + "</CodigoMunicipio>");

            // ExigibilidadeIss must be present, since Equals is called on it, and only the value 4
            // adds CodigoPais.
            if (exigibilidadeIss.Equals("4"))
                bodyServico.AppendLine("<CodigoPais>" + SecurityElement.Escape(elServico.Element(XName.Get("CodigoPais", xmlnsHost))?.Value) + "</CodigoPais>");

            bodyServico.AppendLine("<ExigibilidadeISS>" + SecurityElement.Escape(exigibilidadeIss) + "</ExigibilidadeISS>");
            bodyServico.AppendLine("<MunicipioIncidencia>" + SecurityElement.Escape(elServico.Element(XName.Get("MunicipioIncidencia", xmlnsHost))?.Value) + "</MunicipioIncidencia>");
            // NumeroProcesso is optional and left out when empty.
            if (!string.IsNullOrEmpty(elServico.Element(XName.Get("NumeroProcesso", xmlnsHost))?.Value))
                bodyServico.AppendLine("<NumeroProcesso>" + SecurityElement.Escape(elServico.Element(XName.Get("NumeroProcesso", xmlnsHost))?.Value) + "</NumeroProcesso>");
            bodyServico.AppendLine("</Servico>");

            return bodyServico.ToString();
        }

        /// <summary>
        /// Builds Valores. Each amount is parsed with decimal.TryParse under the current culture
        /// only to decide whether to write it, and the tag then carries the original text.
        /// ValorServicos is always written; the others appear only when above zero.
        /// </summary>
        private string GerarDadosValores(XElement elValores, XElement elServicos, int optanteSimplesNacional)
        {
            decimal.TryParse(elValores.Element(XName.Get("ValorServicos", xmlnsHost))?.Value, out var valServicos);
            decimal.TryParse(elValores.Element(XName.Get("ValorDeducoes", xmlnsHost))?.Value, out var valDeducoes);
            decimal.TryParse(elValores.Element(XName.Get("ValorPis", xmlnsHost))?.Value, out var valPis);
            decimal.TryParse(elValores.Element(XName.Get("ValorCofins", xmlnsHost))?.Value, out var valCofins);
            decimal.TryParse(elValores.Element(XName.Get("ValorInss", xmlnsHost))?.Value, out var valInss);
            decimal.TryParse(elValores.Element(XName.Get("ValorIr", xmlnsHost))?.Value, out var valIr);
            decimal.TryParse(elValores.Element(XName.Get("ValorCsll", xmlnsHost))?.Value, out var valCsll);
            decimal.TryParse(elValores.Element(XName.Get("OutrasRetencoes", xmlnsHost))?.Value, out var valOutrasRetencoes);
            decimal.TryParse(elValores.Element(XName.Get("ValTotTributos", xmlnsHost))?.Value, out var valTotalTributos);
            decimal.TryParse(elValores.Element(XName.Get("ValorIss", xmlnsHost))?.Value, out var valIss);
            decimal.TryParse(elValores.Element(XName.Get("Aliquota", xmlnsHost))?.Value, out var aliquota);
            decimal.TryParse(elValores.Element(XName.Get("DescontoIncondicionado", xmlnsHost))?.Value, out var valDescontoIC);
            decimal.TryParse(elValores.Element(XName.Get("DescontoCondicionado", xmlnsHost))?.Value, out var valDescontoC);
            decimal.TryParse(elServicos.Element(XName.Get("Ixvinia_ValorIssRetido", xmlnsHost))?.Value, out var ixvinia_ValorIssRetido);
            

            StringBuilder bodyValores = new StringBuilder();
            bodyValores.AppendLine("<Valores>");
            bodyValores.AppendLine("<ValorServicos>" + SecurityElement.Escape(elValores.Element(XName.Get("ValorServicos", xmlnsHost))?.Value) + "</ValorServicos>");
            if (valDeducoes > decimal.Zero)
                bodyValores.AppendLine("<ValorDeducoes>" + SecurityElement.Escape(elValores.Element(XName.Get("ValorDeducoes", xmlnsHost))?.Value) + "</ValorDeducoes>");
            if (valPis > decimal.Zero)
                bodyValores.AppendLine("<ValorPis>" + SecurityElement.Escape(elValores.Element(XName.Get("ValorPis", xmlnsHost))?.Value) + "</ValorPis>");
            if (valCofins > decimal.Zero)
                bodyValores.AppendLine("<ValorCofins>" + SecurityElement.Escape(elValores.Element(XName.Get("ValorCofins", xmlnsHost))?.Value) + "</ValorCofins>");
            if (valInss > decimal.Zero)
                bodyValores.AppendLine("<ValorInss>" + SecurityElement.Escape(elValores.Element(XName.Get("ValorInss", xmlnsHost))?.Value) + "</ValorInss>");
            if (valIr > decimal.Zero)
                bodyValores.AppendLine("<ValorIr>" + SecurityElement.Escape(elValores.Element(XName.Get("ValorIr", xmlnsHost))?.Value) + "</ValorIr>");
            if (valCsll > decimal.Zero)
                bodyValores.AppendLine("<ValorCsll>" + SecurityElement.Escape(elValores.Element(XName.Get("ValorCsll", xmlnsHost))?.Value) + "</ValorCsll>");
            if (valOutrasRetencoes > decimal.Zero)
                bodyValores.AppendLine("<OutrasRetencoes>" + SecurityElement.Escape(elValores.Element(XName.Get("OutrasRetencoes", xmlnsHost))?.Value) + "</OutrasRetencoes>");
            // ValorIss only when no ISS is withheld, that is, when Ixvinia_ValorIssRetido is
            // absent or parses as zero.
            if (valIss > decimal.Zero && ixvinia_ValorIssRetido == decimal.Zero)
                bodyValores.AppendLine("<ValorIss>" + SecurityElement.Escape(elValores.Element(XName.Get("ValorIss", xmlnsHost))?.Value) + "</ValorIss>");
            // Aliquota is written for Simples Nacional option 1 with ISS withheld, or option 2
            // without withholding, and a positive rate in both cases. Example: Aliquota 2.00 with
            // option 2 and no withheld amount writes it, while option 1 with no withheld amount
            // does not.
            if ((aliquota > decimal.Zero && optanteSimplesNacional == 1 && ixvinia_ValorIssRetido > decimal.Zero) || (aliquota > decimal.Zero && optanteSimplesNacional == 2 && ixvinia_ValorIssRetido == decimal.Zero))
                bodyValores.AppendLine("<Aliquota>" + SecurityElement.Escape(elValores.Element(XName.Get("Aliquota", xmlnsHost))?.Value) + "</Aliquota>");
            if (valDescontoIC > decimal.Zero)
                bodyValores.AppendLine("<DescontoIncondicionado>" + SecurityElement.Escape(elValores.Element(XName.Get("DescontoIncondicionado", xmlnsHost))?.Value) + "</DescontoIncondicionado>");
            if (valDescontoC > decimal.Zero)
                bodyValores.AppendLine("<DescontoCondicionado>" + SecurityElement.Escape(elValores.Element(XName.Get("DescontoCondicionado", xmlnsHost))?.Value) + "</DescontoCondicionado>");
            bodyValores.Append("</Valores>");
            return bodyValores.ToString();
        }

        /// <summary>
        /// Builds TomadorServico for 2.04. IdentificacaoTomador, CpfCnpj, Endereco and Uf must
        /// exist, since Equals is called on Uf. Uf EX switches from Endereco to EnderecoExterior
        /// holding a single comma-joined text.
        /// </summary>
        private string GerarDadosTomador(XElement elTomador, XElement elContato)
        {
            var infTomador = elTomador.Element(XName.Get("IdentificacaoTomador", xmlnsHost));
            var elCpfCnpj = infTomador.Element(XName.Get("CpfCnpj", xmlnsHost));
            var cpfTomador = elCpfCnpj.Element(XName.Get("Cpf", xmlnsHost));
            var cnpjTomador = elCpfCnpj.Element(XName.Get("Cnpj", xmlnsHost));
            var insMunicipalTomador = infTomador.Element(XName.Get("InscricaoMunicipal", xmlnsHost));
            var enderecoTomador = elTomador.Element(XName.Get("Endereco", xmlnsHost));
            bool.TryParse(infTomador.Element(XName.Get("Ixvinia_InscricaoMunicipalObrigatoria", xmlnsHost))?.Value, out var inscricaoMunicipalObrigatoria);
            var razaoSocial = elTomador.Element(XName.Get("RazaoSocial", xmlnsHost))?.Value;
            var endereco = enderecoTomador.Element(XName.Get("Endereco", xmlnsHost))?.Value;
            var numero = enderecoTomador.Element(XName.Get("Numero", xmlnsHost))?.Value;
            var complemento = enderecoTomador.Element(XName.Get("Complemento", xmlnsHost))?.Value;
            var bairro = enderecoTomador.Element(XName.Get("Bairro", xmlnsHost))?.Value;
            var cidade = enderecoTomador.Element(XName.Get("Ixvinia_Cidade", xmlnsHost))?.Value;
            var uf = enderecoTomador.Element(XName.Get("Uf", xmlnsHost))?.Value;
            
            var enderecoCompletoExt = string.Empty;

            // The cleaned values feed both the Endereco sub-tags and the EnderecoExterior text.
            razaoSocial = UtilNFSe.RetirarCaracteresEspeciais(razaoSocial);
            endereco = UtilNFSe.RetirarCaracteresEspeciais(endereco);
            complemento = UtilNFSe.RetirarCaracteresEspeciais(complemento);
            bairro = UtilNFSe.RetirarCaracteresEspeciais(bairro);
            cidade = UtilNFSe.RetirarCaracteresEspeciais(cidade);

            // Dots and dashes are stripped from the inscription: 12.345-6 becomes 123456.
            var inscMunicipalTomador = insMunicipalTomador?.Value.Replace(".", "").Replace("-", "");

            // For a foreign tomador, the non-empty address, number, complement, district and city
            // are joined with ', ', followed by Uf and by Cep when that element exists. Example:
            // Rua A, 10, no complement, Centro, C, EX and Cep 999 give 'Rua A, 10, Centro, C, EX,
            // 999'.
            if (uf.Equals("EX"))
            {
                enderecoCompletoExt = endereco.Trim();
                if (!string.IsNullOrEmpty(numero)) { if (string.IsNullOrEmpty(enderecoCompletoExt)) enderecoCompletoExt = numero.Trim(); else enderecoCompletoExt = enderecoCompletoExt + ", " + numero.Trim(); }
                if (!string.IsNullOrEmpty(complemento)) { if (string.IsNullOrEmpty(enderecoCompletoExt)) enderecoCompletoExt = complemento.Trim(); else enderecoCompletoExt = enderecoCompletoExt + ", " + complemento.Trim(); }
                if (!string.IsNullOrEmpty(bairro)) { if (string.IsNullOrEmpty(enderecoCompletoExt)) enderecoCompletoExt = bairro.Trim(); else enderecoCompletoExt = enderecoCompletoExt + ", " + bairro.Trim(); }
                if (!string.IsNullOrEmpty(cidade)) { if (string.IsNullOrEmpty(enderecoCompletoExt)) enderecoCompletoExt = cidade.Trim(); else enderecoCompletoExt = enderecoCompletoExt + ", " + cidade.Trim(); }
                if (string.IsNullOrEmpty(enderecoCompletoExt)) enderecoCompletoExt = uf.Trim(); else enderecoCompletoExt = enderecoCompletoExt + ", " + uf.Trim();
                if (enderecoTomador.Element(XName.Get("Cep", xmlnsHost)) != null)
                {
                    if (string.IsNullOrEmpty(enderecoCompletoExt)) enderecoCompletoExt = enderecoTomador.Element(XName.Get("Cep", xmlnsHost))?.Value; else enderecoCompletoExt = enderecoCompletoExt + ", " + enderecoTomador.Element(XName.Get("Cep", xmlnsHost))?.Value;
                }
            }            

            StringBuilder bodyTomador = new StringBuilder();
            bodyTomador.AppendLine("<TomadorServico>");
            bodyTomador.AppendLine("<IdentificacaoTomador>");
            bodyTomador.AppendLine("<CpfCnpj>");
            // CPF wins when both exist, and with neither present an empty Cnpj tag is written.
            if (cpfTomador != null)
                bodyTomador.AppendLine("<Cpf>" + SecurityElement.Escape(cpfTomador?.Value) + "</Cpf>");
            else
                bodyTomador.AppendLine("<Cnpj>" + SecurityElement.Escape(cnpjTomador?.Value) + "</Cnpj>");
            bodyTomador.AppendLine("</CpfCnpj>");
            // The inscription is written when Ixvinia_InscricaoMunicipalObrigatoria parses as true
            // or a non-empty inscription exists; with the flag true and no inscription, the tag is
            // empty.
            if (inscricaoMunicipalObrigatoria || (insMunicipalTomador != null && !string.IsNullOrEmpty(insMunicipalTomador?.Value)))
                bodyTomador.AppendLine("<InscricaoMunicipal>" + SecurityElement.Escape(inscMunicipalTomador) + "</InscricaoMunicipal>");
            bodyTomador.AppendLine("</IdentificacaoTomador>");
            bodyTomador.AppendLine("<RazaoSocial>" + SecurityElement.Escape(elTomador.Element(XName.Get("RazaoSocial", xmlnsHost))?.Value) + "</RazaoSocial>");
            
            // Domestic tomadores get the structured Endereco with Complemento only when non-empty,
            // while foreign ones get CodigoPais and the joined text built above.
            if (!uf.Equals("EX"))
            {
                bodyTomador.AppendLine("<Endereco>");
                bodyTomador.AppendLine("<Endereco>" + SecurityElement.Escape(endereco) + "</Endereco>");
                bodyTomador.AppendLine("<Numero>" + SecurityElement.Escape(numero) + "</Numero>");
                if (!string.IsNullOrEmpty(complemento))
                    bodyTomador.AppendLine("<Complemento>" + SecurityElement.Escape(complemento) + "</Complemento>");
                bodyTomador.AppendLine("<Bairro>" + SecurityElement.Escape(bairro) + "</Bairro>");
                bodyTomador.AppendLine("<CodigoMunicipio>" + SecurityElement.Escape(enderecoTomador.Element(XName.Get("CodigoMunicipio", xmlnsHost))?.Value) + "</CodigoMunicipio>");
                bodyTomador.AppendLine("<Uf>" + SecurityElement.Escape(uf) + "</Uf>");
                bodyTomador.AppendLine("<Cep>" + SecurityElement.Escape(enderecoTomador.Element(XName.Get("Cep", xmlnsHost))?.Value) + "</Cep>");
                bodyTomador.AppendLine("</Endereco>");
            }
            else
            {
                bodyTomador.AppendLine("<EnderecoExterior>");
                bodyTomador.AppendLine("<CodigoPais>" + SecurityElement.Escape(enderecoTomador.Element(XName.Get("CodigoPais", xmlnsHost))?.Value) + "</CodigoPais>");
                bodyTomador.AppendLine("<EnderecoCompletoExterior>" + SecurityElement.Escape(enderecoCompletoExt.Trim()) + "</EnderecoCompletoExterior>");
                bodyTomador.AppendLine("</EnderecoExterior>");
            }

            // Contato is written only when the phone or the e-mail is non-empty, and each sub-tag
            // only when it has a value.
            if (elContato != null)
            {
                var telefone = elContato.Element(XName.Get("Telefone", xmlnsHost))?.Value;
                var email = elContato.Element(XName.Get("Email", xmlnsHost))?.Value;
                if (!string.IsNullOrEmpty(telefone) || !string.IsNullOrEmpty(email))
                {
                    bodyTomador.AppendLine("<Contato>");
                    if (!string.IsNullOrEmpty(telefone))
                        bodyTomador.AppendLine("<Telefone>" + SecurityElement.Escape(telefone) + "</Telefone>");
                    if (!string.IsNullOrEmpty(email))
                        bodyTomador.AppendLine("<Email>" + SecurityElement.Escape(email) + "</Email>");
                    bodyTomador.AppendLine("</Contato>");
                }
            }

            bodyTomador.AppendLine("</TomadorServico>");

            return bodyTomador.ToString();
        }

        /// <summary>
        /// Returns an empty string when the element is missing or has neither CodigoObra nor Art,
        /// so callers can skip it with IsNullOrEmpty.
        /// </summary>
        private string GerarDadosConstrucaoCivil(XElement elConstrucao)
        {
            if (elConstrucao != null)
            {
                StringBuilder construcaoCivil = new StringBuilder();
                var codigoObra = elConstrucao.Element(XName.Get("CodigoObra", xmlnsHost))?.Value;
                var art = elConstrucao.Element(XName.Get("Art", xmlnsHost))?.Value;

                if (!string.IsNullOrEmpty(codigoObra) || !string.IsNullOrEmpty(art))
                {
                    construcaoCivil.AppendLine("<ConstrucaoCivil>");
                    if (!string.IsNullOrEmpty(codigoObra))
                        construcaoCivil.AppendLine("<CodigoObra>" + SecurityElement.Escape(codigoObra) + "</CodigoObra>");
                    if (!string.IsNullOrEmpty(art))
                        construcaoCivil.AppendLine("<Art>" + SecurityElement.Escape(art) + "</Art>");
                    construcaoCivil.AppendLine("</ConstrucaoCivil>");
                }
                return construcaoCivil.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns what SetIdAssinatura last stored, or null before any call.
        /// </summary>
        public string GetIdAssinatura()
        {
            return _idAssinatura;
        }

        public void SetIdAssinatura(string idAssinatura)
        {
            _idAssinatura = idAssinatura;
        }
    }
}
