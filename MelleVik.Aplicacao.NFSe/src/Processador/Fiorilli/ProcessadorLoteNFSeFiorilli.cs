/*
 * Turns an incoming NFS-e XML into a signed, schema-checked LoteNFSe, and also rewrites an RPS
 * from the host namespace into a GerarNfseEnvio document. SetConfiguracao must run before
 * ObterLote, because ObterLote copies the stored emitter, certificate and web service onto the
 * lot, and later steps read the X509 certificate and repository. ObterLote picks a single-RPS path
 * or a lot path from the TipoProcessamento given to the constructor. Both paths parse _xmlEnvio
 * into NotaFiscalServico entries, sign it into XmlLoteGerado, then run schema validation on that
 * signed text. The transform methods are independent of that flow and build their output by string
 * concatenation through EscaparXml.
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

namespace MelleVik.Aplicacao.NFSe.Processador.Fiorilli
{
    /// <summary>
    /// Holds per-instance state shared by the private steps, so one instance serves one lot; each
    /// ObterLote call mutates the same _loteAProcessar.
    /// </summary>
    public class ProcessadorLoteNFSeFiorilli : IProcessadorLoteNFSe, IProcessadorFiorilli
    {
        /// <summary>
        /// Created once per processor; notes, status and error messages accumulate on it across
        /// ProcessarNotas, signing and validation.
        /// </summary>
        private readonly LoteNFSe _loteAProcessar = new LoteNFSe();
        private readonly TipoProcessamento _tipoProcessamento;
        /// <summary>
        /// Input XML after the signature-stripping helper; every later step re-parses this string
        /// rather than passing parsed trees between methods.
        /// </summary>
        private string _xmlEnvio;
        /// <summary>
        /// Error text for the note currently being processed; reset at the start of each loop
        /// iteration and appended to the lot's MensagemErro.
        /// </summary>
        private string _mensagemErro;

        private Emitente _emitente;
        /// <summary>
        /// Used only to sign; it must be set through SetConfiguracao before ObterLote, or the
        /// signer receives null.
        /// </summary>
        private X509Certificate2 _certificateX509;
        private Certificado _certificado;
        private IRepositorioLoteNFSe _repoLoteNFse;
        private WebServiceNFSe _webService;

        /// <summary>
        /// Namespace of the incoming "padrão" XML read by
        /// TransformarXmlGerarNFSePadraoEmXmlEspecifico and its helpers.
        /// </summary>
        private const string xmlnsHost = "http://www.ixvinia.com.br/HostNFe";
        /// <summary>
        /// Namespace of the nfse.xsd documents processed by ObterLote; element lookups in _xmlEnvio
        /// only match when they carry it.
        /// </summary>
        private const string xmlns = "http://www.abrasf.org.br/nfse.xsd";

        public ProcessadorLoteNFSeFiorilli(TipoProcessamento tipoProcessamento)
        {
            _tipoProcessamento = tipoProcessamento;
        }

        /// <summary>
        /// Entry point of the processing flow; returns the same LoteNFSe instance held in
        /// _loteAProcessar, now filled with notes and the signed XML.
        /// </summary>
        public LoteNFSe ObterLote(string xmlLote)
        {
            // Copying configuration first matters, because ValidarSchema reads
            // _loteAProcessar.WebService and persists the lot when validation fails.
            _loteAProcessar.Emitente = _emitente;
            _loteAProcessar.Certificado = _certificado;
            _loteAProcessar.WebService = _webService;
            // Any type other than GerarNota, such as GerarLote or SubstituirLote, takes the lot
            // branch.
            if (_tipoProcessamento == TipoProcessamento.GerarNota)
            {
                _xmlEnvio = AssinadorXMLFiorilli.ObtemRpsSemAssinatura(xmlLote);
                return ProcessaGeracaoNota();
            }
            else
            {
                _xmlEnvio = AssinadorXMLFiorilli.ObtemLoteSemAssinatura(xmlLote);
                return ProcessaGeracaoLote();
            }
        }

        /// <summary>
        /// Stores collaborators for later calls; nothing is validated here, so a null argument only
        /// surfaces when a later step uses it. The xmlAdicional argument is not stored.
        /// </summary>
        public void SetConfiguracao(Emitente emitente, Certificado certificado, X509Certificate2 certificateX509, IRepositorioLoteNFSe repoLoteNFse, WebServiceNFSe webService, string xmlAdicional)
        {
            _emitente = emitente;
            _certificado = certificado;
            _certificateX509 = certificateX509;
            _repoLoteNFse = repoLoteNFse;
            _webService = webService;
        }

        #region Processadores de mensagens de processamento

        /// <summary>
        /// Lot path: reads the lot number into Sequencia, then runs note extraction, lot signing
        /// and schema validation in that order; validation needs the signed XML produced by the
        /// signing step.
        /// </summary>
        private LoteNFSe ProcessaGeracaoLote()
        {
            try
            {
                var xArray = XDocument.Parse(_xmlEnvio);
                var xsElmtSource = xArray.Root;
                // A missing LoteRps is tolerated here and Sequencia stays unchanged;
                // ProcessarNotas rejects that case afterwards.
                var loteSource = xsElmtSource.Element(XName.Get("LoteRps", xmlns));
                if (loteSource != null)
                {
                    var numeroLoteSource = loteSource.Element(XName.Get("NumeroLote", xmlns));
                    // Convert.ToInt32 throws FormatException for text such as "12a"; that lands in
                    // the generic catch and is rethrown with the "Não foi possível gerar o lote!"
                    // prefix.
                    if (numeroLoteSource != null) _loteAProcessar.Sequencia = Convert.ToInt32(numeroLoteSource.Value);
                }
            }
            catch (XmlException ex)
            {
                throw new Exception(ex.Message);
            }
            catch (Exception ex)
            {
                throw new Exception("Não foi possível gerar o lote! " + ex);
            }

            ProcessarNotas();
            AssinarXmlLote();
            ValidarSchema();
            return _loteAProcessar;
        }

        /// <summary>
        /// Single-RPS path: same sequence as the lot path but signs the RPS declaration instead of
        /// the lot, and leaves Sequencia untouched.
        /// </summary>
        private LoteNFSe ProcessaGeracaoNota()
        {
            ProcessarNotas();
            AssinarRps();
            ValidarSchema();
            return _loteAProcessar;
        }
        #endregion Processadores de mensagens de processamento

        #region Métodos específicos da NFSe Fiorilli

        /// <summary>
        /// Signs the InfDeclaracaoPrestacaoServico element of _xmlEnvio and stores the result as
        /// the lot's generated XML, which ValidarSchema then checks.
        /// </summary>
        private void AssinarRps()
        {
            var assXml = new AssinadorXMLFiorilli(_certificateX509, _xmlEnvio);
            var xmlAssinado = assXml.AssinarMensagemXml("InfDeclaracaoPrestacaoServico", "Rps");

            _loteAProcessar.SetXmlLoteGerado(xmlAssinado);
        }

        /// <summary>
        /// Lot counterpart of AssinarRps: signs at LoteRps instead; the stored result replaces any
        /// earlier XmlLoteGerado.
        /// </summary>
        private void AssinarXmlLote()
        {
            var assXml = new AssinadorXMLFiorilli(_certificateX509, _xmlEnvio);
            var xmlAssinado = assXml.AssinarMensagemXml("LoteRps", "Rps");

            _loteAProcessar.SetXmlLoteGerado(xmlAssinado);
        }

        /// <summary>
        /// Builds one NotaFiscalServico per Rps element and attaches it to the lot. Per-note data
        /// errors mark the lot Invalido but do not stop the loop.
        /// </summary>
        private void ProcessarNotas()
        {
            var xArray = XDocument.Parse(_xmlEnvio);
            XElement infRps;
            IList<XElement> listaRps = null;
            try
            {
                var xsElmtSource = xArray.Root;
                // Lot types read LoteRps/ListaRps/Rps; other types expect a single Rps directly
                // under the root element.
                if (_tipoProcessamento == TipoProcessamento.GerarLote ||
                    _tipoProcessamento == TipoProcessamento.SubstituirLote)
                {
                    var loteSource = xsElmtSource.Element(XName.Get("LoteRps", xmlns));
                    if (loteSource != null)
                    {
                        var listaXmlNotas = loteSource.Element(XName.Get("ListaRps", xmlns));
                        // NullReferenceException is thrown on purpose so the catch below reports a
                        // structural problem as "Arquivo informado não é um xml válido".
                        if (listaXmlNotas == null) throw new NullReferenceException();
                        var xmlNota = listaXmlNotas.Elements(XName.Get("Rps", xmlns));

                        // A ListaRps with zero Rps children is rejected; the catch-all below
                        // rethrows it with the same message text.
                        if (!xmlNota.Any()) throw new Exception("O arquivo informado não contém Notas Fiscais de Serviço");

                        listaRps = xmlNota.ToList();
                    }
                    else
                    {
                        throw new NullReferenceException();
                    }
                }
                else
                {
                    // For the single-note path, a root without Rps puts a null entry in the list,
                    // and that entry fails inside the loop rather than in this try.
                    var rpsSource = xsElmtSource.Element(XName.Get("Rps", xmlns));
                    listaRps = new List<XElement>() { rpsSource };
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

            // Each iteration creates a fresh note; a note whose declaration is missing aborts the
            // whole loop by throwing.
            foreach (var rps in listaRps)
            {
                // Binds the note to the configured emitter, so _emitente must be set before
                // ObterLote.
                var notaAProcessar = new NotaFiscalServico { IdEmitente = _emitente.Id };
                infRps = rps.Element(XName.Get("InfDeclaracaoPrestacaoServico", xmlns));
                if (infRps == null) throw new Exception("A nota informada não contém informações.");

                // Cleared per note so one note's errors are not repeated onto the next; the lot
                // message still accumulates through the += below.
                _mensagemErro = null;
                var idNota = string.Empty;
                try
                {
                    // Fills NumeroRps and Serie on the note; a missing IdentificacaoRps only sets
                    // _mensagemErro, while a non-numeric Numero throws and is caught below.
                    SetarDadosGeraisNota(infRps, notaAProcessar, idNota);

                    if (!string.IsNullOrEmpty(_mensagemErro))
                    {
                        _loteAProcessar.StatusLote = StatusLote.Invalido;
                    }
                }
                catch (Exception ex)
                {
                    _loteAProcessar.StatusLote = StatusLote.Invalido;
                    _mensagemErro = "Nota: " + idNota + " Mensagem: " + ex.Message;
                }

                try
                {
                    // Loading the RPS node into an XmlDocument happens before the note is added,
                    // so if it raises XmlException the note is skipped and only a message is
                    // appended.
                    var xmlNota = rps.CreateReader();
                    var doc = new XmlDocument();
                    doc.Load(xmlNota);
                    // Stores the raw RPS element text, including its child elements, as the note's
                    // XML.
                    notaAProcessar.NotaXml = rps.ToString();

                    notaAProcessar.Lote = _loteAProcessar;
                    _loteAProcessar.IncluirNotaFiscalServico(notaAProcessar);
                    _loteAProcessar.MensagemErro += _mensagemErro;
                }
                catch (XmlException)
                {
                    _loteAProcessar.MensagemErro += " Erro ao incluir a nota n°: " + idNota + " no lote.";
                }
            }
        }

        /// <summary>
        /// Reads IdentificacaoRps from the nested Rps element of the declaration; a declaration
        /// without that nested Rps makes rpsAux null and the next line throws.
        /// </summary>
        private void SetarDadosGeraisNota(XElement infRps, NotaFiscalServico notaAProcessar, string idNota)
        {
            var rpsAux = infRps.Element(XName.Get("Rps", xmlns));
            var identificacaoRps = rpsAux.Element(XName.Get("IdentificacaoRps", xmlns));
            if (identificacaoRps != null)
            {
                var numeroAux = identificacaoRps.Element(XName.Get("Numero", xmlns));
                if (numeroAux != null)
                {
                    // Convert.ToInt32 throws for empty or non-numeric text, which the caller's
                    // catch turns into an Invalido lot.
                    notaAProcessar.NumeroRps = Convert.ToInt32(numeroAux.Value);
                    idNota = numeroAux.Value;
                }

                var serieAux = identificacaoRps.Element(XName.Get("Serie", xmlns));
                if (serieAux != null) notaAProcessar.Serie = serieAux.Value;
            }
            else
            {
                // Appends rather than assigns, so several missing-element messages for one note
                // would concatenate.
                _mensagemErro += " Elemento IdentificacaoRps não existe";
            }
        }

        /// <summary>
        /// Validates the signed XML against the schema set from SchemasAbrasf; on failure the lot
        /// is saved with its current state before the exception is raised.
        /// </summary>
        private void ValidarSchema()
        {
            try
            {
                var schemas = SchemasAbrasf.ObterSchemasFiorilli();

                // Validation runs on XmlLoteGerado, so it must follow one of the signing methods;
                // before signing there is nothing current to check.
                var validador = new ValidadorSchema(schemas) { ArquivoXML = _loteAProcessar.XmlLoteGerado };

                if (!validador.Validar())
                {
                    string erros = validador.Mensagem;

                    // The lot is persisted without a receipt number, since it was never accepted.
                    _loteAProcessar.NumeroRecibo = string.Empty;
                    // A web service with Id 0 is detached before saving, so the repository is not
                    // handed a web service with that Id.
                    if (_loteAProcessar.WebService.Id == 0) _loteAProcessar.WebService = null;
                    // Saving happens before the throw, so a failed lot is stored even though the
                    // caller receives an exception.
                    _repoLoteNFse.Salvar(_loteAProcessar);

                    throw new ApplicationException("Lote com problemas de validacao de schema. Erros: " + erros);
                }
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        /// <summary>
        /// Lot transformation is not supported for this processor; callers must use the GerarNFSe
        /// transformation instead.
        /// </summary>
        public string TransformarXmlLotePadraoEmXmlEspecifico(string xmlPadrao)
        {
            throw new NotImplementedException("Envio de lote no padrão Fiorilli: somente GerarNFSe é permitido!");
        }

        /// <summary>
        /// Converts the first RPS of a host-namespace lot into a GerarNfseEnvio document in the
        /// nfse.xsd namespace. Each required group is checked in order and reported with the whole
        /// input in the message; the output is built as text, not as an XDocument.
        /// </summary>
        public string TransformarXmlGerarNFSePadraoEmXmlEspecifico(string xmlPadrao)
        {
            try
            {
                var xArray = XDocument.Parse(xmlPadrao);

                var xsElmtSource = xArray.Root;
                // Every check here throws ApplicationException with the full input XML appended,
                // so messages can be large.
                if (xsElmtSource == null) throw new ApplicationException("Elemento Raiz inexistente no envio do lote: " + xmlPadrao);
                var loteSource = xsElmtSource.Element(XName.Get("LoteRps", xmlnsHost));
                if (loteSource == null) throw new ApplicationException("Não identificado grupo LoteRps no xml: " + xmlPadrao);
                var listaRpsSource = loteSource.Element(XName.Get("ListaRps", xmlnsHost));
                if (listaRpsSource == null) throw new ApplicationException("Não identificado grupo ListaRps no xml: " + xmlPadrao);
                var xmlNotas = listaRpsSource.Elements();
                if (xmlNotas == null) throw new ApplicationException("Não foi possível obter relação de RPS no xml: " + xmlPadrao);
                // Only the first child of ListaRps is converted; any further RPS in the lot are
                // ignored.
                var notaSource = xmlNotas.ElementAt(0);
                if (notaSource == null) throw new ApplicationException("Não foi possível deteminar o RPS para envio: " + xmlPadrao);
                var rpsSource = notaSource.Element(XName.Get("Rps", xmlnsHost));
                if (rpsSource == null) throw new ApplicationException("Não foi possível obter o RPS para envio: " + xmlPadrao);
                var identificacaoRps = rpsSource.Element(XName.Get("IdentificacaoRps", xmlnsHost));
                if (identificacaoRps == null) throw new ApplicationException("Não foi possível obter identificação do RPS para envio: " + xmlPadrao);
                // TomadorServico, Prestador, Servico and ConstrucaoCivil are read as siblings of
                // Rps under the note element, not inside Rps.
                var tomador = notaSource.Element(XName.Get("TomadorServico", xmlnsHost));
                if (tomador == null) throw new ApplicationException("Não foi possível determinar o Tomador: " + xmlPadrao);
                var prestador = notaSource.Element(XName.Get("Prestador", xmlnsHost));
                if (prestador == null) throw new ApplicationException("Não foi possível determinar o Prestador: " + xmlPadrao);
                var servico = notaSource.Element(XName.Get("Servico", xmlnsHost));
                if (servico == null) throw new ApplicationException("Não foi possível determinar os dados do Serviço: " + xmlPadrao);
                var valoresSource = servico.Element(XName.Get("Valores", xmlnsHost));
                if (valoresSource == null) throw new ApplicationException("Não foi possível determinar os dados dos Valores do Serviço: " + xmlPadrao);
                // ConstrucaoCivil is optional, so it is not checked for null here; it is tested at
                // the point of use.
                var constCivilSource = notaSource.Element(XName.Get("ConstrucaoCivil", xmlnsHost));
                // The Id attribute is looked up first with the host namespace and then with no
                // namespace, so either form of input is accepted.
                var idNota = notaSource.Attribute(XName.Get("Id", xmlnsHost))?.Value;
                if (string.IsNullOrEmpty(idNota)) idNota = notaSource.Attribute(XName.Get("Id"))?.Value;
                // When an Id is present it is left-padded with zeros to 18 characters; for example
                // "123" becomes "000000000000000123", and the InfDeclaracaoPrestacaoServico line
                // writes Id="rps000000000000000123". Ids of 18 or more characters are left
                // unchanged.
                if (string.IsNullOrEmpty(idNota)) idNota = "rps000000000000000001";
                else idNota = idNota.PadLeft(18, '0') ?? "";
                // An unparseable or missing DataEmissao falls back to the current local time
                // rather than failing.
                DateTime dtEmiss; if (!DateTime.TryParse(rpsSource.Element(XName.Get("DataEmissao", xmlnsHost))?.Value, out dtEmiss)) dtEmiss = DateTime.Now;

                // Output is assembled line by line with AppendLine, so the returned text has a
                // newline after each tag; values pass through EscaparXml, so "A&B" is written as
                // "A&amp;B".
                var retorno = new StringBuilder();
                retorno.AppendLine("<GerarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">");
                retorno.AppendLine("<Rps xmlns=\"http://www.abrasf.org.br/nfse.xsd\">");
                retorno.AppendLine("<InfDeclaracaoPrestacaoServico Id=\"rps" + EscaparXml(idNota) + "\">");

                retorno.AppendLine("<Rps>");
                retorno.AppendLine("<IdentificacaoRps>");
                // A missing child yields null, which EscaparXml returns as null and concatenation
                // writes as an empty element, such as <Numero></Numero>.
                retorno.AppendLine("<Numero>" + EscaparXml(identificacaoRps.Element(XName.Get("Numero", xmlnsHost))?.Value) + "</Numero>");
                retorno.AppendLine("<Serie>" + EscaparXml(identificacaoRps.Element(XName.Get("Serie", xmlnsHost))?.Value) + "</Serie>");
                retorno.AppendLine("<Tipo>" + EscaparXml(identificacaoRps.Element(XName.Get("TipoRps", xmlnsHost))?.Value) + "</Tipo>");
                retorno.AppendLine("</IdentificacaoRps>");
                // DataEmissao and Competencia both come from the same dtEmiss and are written
                // date-only in yyyy-MM-dd form.
                retorno.AppendLine("<DataEmissao>" + dtEmiss.ToString("yyyy-MM-dd") + "</DataEmissao>");
                retorno.AppendLine("<Status>" + EscaparXml(rpsSource.Element(XName.Get("Status", xmlnsHost))?.Value) + "</Status>");
                retorno.AppendLine("</Rps>");
                retorno.AppendLine("<Competencia>" + dtEmiss.ToString("yyyy-MM-dd") + "</Competencia>");

                // Sections are appended in this order: Servico, Prestador, Tomador, then optional
                // ConstrucaoCivil and the tax flags, so the output follows that element sequence.
                retorno.Append(GerarDadosServicos(servico, valoresSource));

                retorno.Append(GerarDadosPrestador());

                retorno.Append(GerarDadosTomador(tomador));

                // The ConstrucaoCivil group is written only when CodigoObra or Art has text, and
                // then each of the two children is written only if it is non-empty.
                if (constCivilSource != null && (!string.IsNullOrEmpty(constCivilSource.Element(XName.Get("CodigoObra", xmlnsHost))?.Value) ||
                    !string.IsNullOrEmpty(constCivilSource.Element(XName.Get("Art", xmlnsHost))?.Value)))
                {
                    retorno.AppendLine("<ConstrucaoCivil>");
                    if (!string.IsNullOrEmpty(constCivilSource.Element(XName.Get("CodigoObra", xmlnsHost))?.Value)) retorno.AppendLine("<CodigoObra>" + EscaparXml(constCivilSource.Element(XName.Get("CodigoObra", xmlnsHost))?.Value) + "</CodigoObra>");
                    if (!string.IsNullOrEmpty(constCivilSource.Element(XName.Get("Art", xmlnsHost))?.Value)) retorno.AppendLine("<Art>" + EscaparXml(constCivilSource.Element(XName.Get("Art", xmlnsHost))?.Value) + "</Art>");
                    retorno.AppendLine("</ConstrucaoCivil>");
                }
                // Each of these three flags is read first in the host namespace, then without a
                // namespace, and omitted entirely when both are empty.
                if (!string.IsNullOrEmpty(notaSource.Element(XName.Get("RegimeEspecialTributacao", xmlnsHost))?.Value)) retorno.AppendLine("<RegimeEspecialTributacao>" + EscaparXml(notaSource.Element(XName.Get("RegimeEspecialTributacao", xmlnsHost))?.Value) + "</RegimeEspecialTributacao>");
                else
                {
                    if (!string.IsNullOrEmpty(notaSource.Element(XName.Get("RegimeEspecialTributacao"))?.Value)) retorno.AppendLine("<RegimeEspecialTributacao>" + EscaparXml(notaSource.Element(XName.Get("RegimeEspecialTributacao"))?.Value) + "</RegimeEspecialTributacao>");
                }
                if (!string.IsNullOrEmpty(notaSource.Element(XName.Get("OptanteSimplesNacional", xmlnsHost))?.Value)) retorno.AppendLine("<OptanteSimplesNacional>" + EscaparXml(notaSource.Element(XName.Get("OptanteSimplesNacional", xmlnsHost))?.Value) + "</OptanteSimplesNacional>");
                else
                {
                    if (!string.IsNullOrEmpty(notaSource.Element(XName.Get("OptanteSimplesNacional"))?.Value)) retorno.AppendLine("<OptanteSimplesNacional>" + EscaparXml(notaSource.Element(XName.Get("OptanteSimplesNacional"))?.Value) + "</OptanteSimplesNacional>");
                }
                if (!string.IsNullOrEmpty(notaSource.Element(XName.Get("IncentivoFiscal", xmlnsHost))?.Value)) retorno.AppendLine("<IncentivoFiscal>" + EscaparXml(notaSource.Element(XName.Get("IncentivoFiscal", xmlnsHost))?.Value) + "</IncentivoFiscal>");
                else
                {
                    if (!string.IsNullOrEmpty(notaSource.Element(XName.Get("IncentivoFiscal"))?.Value)) retorno.AppendLine("<IncentivoFiscal>" + EscaparXml(notaSource.Element(XName.Get("IncentivoFiscal"))?.Value) + "</IncentivoFiscal>");
                }
                retorno.AppendLine("</InfDeclaracaoPrestacaoServico>");
                retorno.AppendLine("</Rps>");
                retorno.AppendLine("</GerarNfseEnvio>");

                // The result is not validated here; schema validation only happens in the
                // ObterLote flow.
                return retorno.ToString();
            }
            catch (Exception ex)
            {
                // Rethrowing with "throw ex" resets the stack trace to this method.
                throw ex;
            }
        }

        /// <summary>
        /// Builds a ConfigAdicional fragment with escaped credentials; the IBGE code is an int, so
        /// it is written directly without escaping.
        /// </summary>
        public string CriarXmlAdicional(string cpfUsuario, string senhaUsuario, int codIbge)
        {
            var retorno = new StringBuilder();
            retorno.AppendLine("<ConfigAdicional>");
            retorno.AppendLine("<UsuarioWebService>" + EscaparXml(cpfUsuario) + "</UsuarioWebService>");
            retorno.AppendLine("<SenhaWebService>" + EscaparXml(senhaUsuario) + "</SenhaWebService>");
            retorno.AppendLine($"<CodIbgePrestador>{codIbge}</CodIbgePrestador>");
            retorno.AppendLine("</ConfigAdicional>");

            return retorno.ToString();
        }

        /// <summary>
        /// Builds the Servico section from the Servico and Valores elements of the input; of the
        /// elements read below, only some are copied into the output.
        /// </summary>
        private string GerarDadosServicos(XElement elServico, XElement elValores)
        {
            try
            {
                var valorServiceSource = elValores.Element(XName.Get("ValorServicos", xmlnsHost));
                var valorDeducaoSource = elValores.Element(XName.Get("ValorDeducoes", xmlnsHost));
                var aliqPisSource = elValores.Element(XName.Get("Ixvinia_AliqPis", xmlnsHost));
                var valorPisSource = elValores.Element(XName.Get("ValorPis", xmlnsHost));
                var aliqCofinsSource = elValores.Element(XName.Get("Ixvinia_AliqCofins", xmlnsHost));
                var valorCofinsSource = elValores.Element(XName.Get("ValorCofins", xmlnsHost));
                var aliqInssSource = elValores.Element(XName.Get("Ixvinia_AliqInss", xmlnsHost));
                var valorInssSource = elValores.Element(XName.Get("ValorInss", xmlnsHost));
                var aliqIrSource = elValores.Element(XName.Get("Ixvinia_AliqIr", xmlnsHost));
                var valorIrSource = elValores.Element(XName.Get("ValorIr", xmlnsHost));
                var aliqCsllSource = elValores.Element(XName.Get("Ixvinia_AliqCsll", xmlnsHost));
                var valorCsllSource = elValores.Element(XName.Get("ValorCsll", xmlnsHost));
                var outrasRetencoesSource = elValores.Element(XName.Get("OutrasRetencoes", xmlnsHost));
                var valTotTributosSource = elValores.Element(XName.Get("ValTotTributos", xmlnsHost));
                var aliqSource = elValores.Element(XName.Get("Aliquota", xmlnsHost));
                var valIssSource = elValores.Element(XName.Get("ValorIss", xmlnsHost));
                var desCondSource = elValores.Element(XName.Get("DescontoCondicionado", xmlnsHost));
                var desIncondSource = elValores.Element(XName.Get("descontoIncondicionado", xmlnsHost));
                var ixviNia_DescricaoResumida = elValores.Element(XName.Get("Ixvinia_DescricaoResumida", xmlnsHost));
                var elBaseCal = elServico.Element(XName.Get("Ixvinia_BaseCalculo", xmlnsHost));
                var elValLiquido = elServico.Element(XName.Get("Ixvinia_ValorLiquidoNfse", xmlnsHost));
                var issRetidoSource = elServico.Element(XName.Get("IssRetido", xmlnsHost));
                var valIssretSource = elServico.Element(XName.Get("Ixvinia_ValorIssRetido", xmlnsHost));
                var respRetSource = elServico.Element(XName.Get("ResponsavelRetencao", xmlnsHost));
                var itemListaTributoSource = elServico.Element(XName.Get("ItemListaServico", xmlnsHost));
                var descricaoSource = elServico.Element(XName.Get("Ixvinia_DescricaoServico", xmlnsHost));
                var cnaeSource = elServico.Element(XName.Get("CodigoCnae", xmlnsHost));
                var codTribMuniSource = elServico.Element(XName.Get("CodigoTributacaoMunicipio", xmlnsHost));
                var codNbsSource = elServico.Element(XName.Get("CodigoNbs", xmlnsHost));
                var discrSource = elServico.Element(XName.Get("Discriminacao", xmlnsHost));
                var codMunSource = elServico.Element(XName.Get("CodigoMunicipio", xmlnsHost));
                var codPaisSource = elServico.Element(XName.Get("CodigoPais", xmlnsHost));
                var exigIssSource = elServico.Element(XName.Get("ExigibilidadeIss", xmlnsHost));
                var munIncidSource = elServico.Element(XName.Get("MunicipioIncidencia", xmlnsHost));
                var ixviNia_NomeMunIncid = elServico.Element(XName.Get("Ixvinia_NomeMunicipioIncidencia", xmlnsHost));
                var numProcessoSource = elServico.Element(XName.Get("NumeroProcesso", xmlnsHost));
                var ixviNia_Observacoes = elServico.Element(XName.Get("Ixvinia_Observacoes", xmlnsHost));

                var retorno = new StringBuilder();
                // ItemListaServico is always written, as an empty element when the source is
                // missing.
                var itemLista = itemListaTributoSource?.Value;
                retorno.AppendLine("<Servico>");

                retorno.AppendLine("<Valores>");

                retorno.AppendLine("<ValorServicos>" + EscaparXml(valorServiceSource?.Value) + "</ValorServicos>");
                // One variable is reused for every amount; TryParse sets it to 0 when parsing
                // fails, so a failed field never inherits the previous field's value.
                decimal valor = 0;
                if (valorDeducaoSource != null)
                {
                    // Dots become commas before parsing with the current culture, and the
                    // original, unmodified text is what gets emitted. For example "0.00" parses to
                    // 0 and is omitted, while "15.30" is emitted as "15.30"; only strictly
                    // positive amounts are written.
                    decimal.TryParse(valorDeducaoSource?.Value.Replace('.', ','), out valor);
                    if (valor > 0) retorno.AppendLine("<ValorDeducoes>" + EscaparXml(valorDeducaoSource?.Value) + "</ValorDeducoes>");
                }
                if (valorPisSource != null)
                {
                    decimal.TryParse(valorPisSource?.Value.Replace('.', ','), out valor);
                    if (valor > 0) retorno.AppendLine("<ValorPis>" + EscaparXml(valorPisSource?.Value) + "</ValorPis>");
                }
                if (valorCofinsSource != null)
                {
                    decimal.TryParse(valorCofinsSource?.Value.Replace('.', ','), out valor);
                    if (valor > 0) retorno.AppendLine("<ValorCofins>" + EscaparXml(valorCofinsSource?.Value) + "</ValorCofins>");
                }
                if (valorInssSource != null)
                {
                    decimal.TryParse(valorInssSource?.Value.Replace('.', ','), out valor);
                    if (valor > 0) retorno.AppendLine("<ValorInss>" + EscaparXml(valorInssSource?.Value) + "</ValorInss>");
                }
                if (valorIrSource != null)
                {
                    decimal.TryParse(valorIrSource?.Value.Replace('.', ','), out valor);
                    if (valor > 0) retorno.AppendLine("<ValorIr>" + EscaparXml(valorIrSource?.Value) + "</ValorIr>");
                }
                if (valorCsllSource != null)
                {
                    decimal.TryParse(valorCsllSource?.Value.Replace('.', ','), out valor);
                    if (valor > 0) retorno.AppendLine("<ValorCsll>" + EscaparXml(valorCsllSource?.Value) + "</ValorCsll>");
                }
                if (outrasRetencoesSource != null)
                {
                    decimal.TryParse(outrasRetencoesSource?.Value.Replace('.', ','), out valor);
                    if (valor > 0) retorno.AppendLine("<OutrasRetencoes>" + EscaparXml(outrasRetencoesSource?.Value) + "</OutrasRetencoes>");
                }
                if (valIssSource != null)
                {
                    decimal.TryParse(valIssSource?.Value.Replace('.', ','), out valor);
                    if (valor > 0) retorno.AppendLine("<ValorIss>" + EscaparXml(valIssSource?.Value) + "</ValorIss>");
                }
                if (aliqSource != null)
                {
                    decimal.TryParse(aliqSource?.Value.Replace('.', ','), out valor);
                    if (valor > 0) retorno.AppendLine("<Aliquota>" + EscaparXml(aliqSource?.Value) + "</Aliquota>");
                }
                if (desIncondSource != null)
                {
                    decimal.TryParse(desIncondSource?.Value.Replace('.', ','), out valor);
                    if (valor > 0) retorno.AppendLine("<DescontoIncondicionado>" + EscaparXml(desIncondSource?.Value) + "</DescontoIncondicionado>");
                }
                if (desCondSource != null)
                {
                    decimal.TryParse(desCondSource?.Value.Replace('.', ','), out valor);
                    if (valor > 0) retorno.AppendLine("<DescontoCondicionado>" + EscaparXml(desCondSource?.Value) + "</DescontoCondicionado>");
                }
                // ValorServicos is always written inside Valores, while every other amount appears
                // only when positive, so a note with no deductions or retentions carries a single
                // value.
                retorno.AppendLine("</Valores>");

                // IssRetido, Discriminacao, CodigoMunicipio and ExigibilidadeISS are always
                // written, even when empty; the other service elements are written only when they
                // have text.
                retorno.AppendLine("<IssRetido>" + EscaparXml(issRetidoSource?.Value) + "</IssRetido>");
                if (!string.IsNullOrEmpty(respRetSource?.Value)) retorno.AppendLine("<ResponsavelRetencao>" + EscaparXml(respRetSource?.Value) + "</ResponsavelRetencao>");

                retorno.AppendLine("<ItemListaServico>" + EscaparXml(itemLista) + "</ItemListaServico>");
                if (!string.IsNullOrEmpty(cnaeSource?.Value)) retorno.AppendLine("<CodigoCnae>" + EscaparXml(cnaeSource?.Value) + "</CodigoCnae>");
                if (!string.IsNullOrEmpty(codTribMuniSource?.Value)) retorno.AppendLine("<CodigoTributacaoMunicipio>" + EscaparXml(codTribMuniSource?.Value) + "</CodigoTributacaoMunicipio>");

                retorno.AppendLine("<Discriminacao>" + EscaparXml(discrSource?.Value) + "</Discriminacao>");

                retorno.AppendLine("<CodigoMunicipio>" + EscaparXml(codMunSource?.Value) + "</CodigoMunicipio>");
                if (!string.IsNullOrEmpty(codPaisSource?.Value)) retorno.AppendLine("<CodigoPais>" + EscaparXml(codPaisSource?.Value) + "</CodigoPais>");

                retorno.AppendLine("<ExigibilidadeISS>" + EscaparXml(exigIssSource?.Value) + "</ExigibilidadeISS>");

                if (!string.IsNullOrEmpty(munIncidSource?.Value)) retorno.AppendLine("<MunicipioIncidencia>" + EscaparXml(munIncidSource?.Value) + "</MunicipioIncidencia>");
                if (!string.IsNullOrEmpty(numProcessoSource?.Value)) retorno.AppendLine("<NumeroProcesso>" + EscaparXml(numProcessoSource?.Value) + "</NumeroProcesso>");

                retorno.AppendLine("</Servico>");
                return retorno.ToString();
            }
            catch (Exception ex)
            {
                // Rethrowing with "throw ex" resets the stack trace to this method.
                throw ex;
            }
        }

        /// <summary>
        /// Prestador comes from the configured emitter instead of the input XML; _webService and
        /// _emitente must therefore be set through SetConfiguracao first.
        /// </summary>
        private string GerarDadosPrestador()
        {
            var retorno = new StringBuilder();
            retorno.AppendLine("<Prestador>");
            retorno.AppendLine("<CpfCnpj>");
            // In the Homologacao environment, fixed literal CNPJ and InscricaoMunicipal values
            // replace the emitter's own data.
            if (_webService.TipoAmbiente == TipoAmbiente.Homologacao) retorno.AppendLine("<Cnpj>01001001000113</Cnpj>");
            else retorno.AppendLine("<Cnpj>" + EscaparXml(_emitente.CNPJ) + "</Cnpj>");
            retorno.AppendLine("</CpfCnpj>");
            if (_webService.TipoAmbiente == TipoAmbiente.Homologacao) retorno.AppendLine("<InscricaoMunicipal>15000</InscricaoMunicipal>");
            else retorno.AppendLine("<InscricaoMunicipal>" + EscaparXml(_emitente.InscricaoMunicipal) + "</InscricaoMunicipal>");
            retorno.AppendLine("</Prestador>");
            return retorno.ToString();
        }

        /// <summary>
        /// Builds the Tomador section; only IdentificacaoTomador is required, while address and
        /// contact are optional and each child is written only when non-empty.
        /// </summary>
        private string GerarDadosTomador(XElement elTomador)
        {
            try
            {
                var retorno = new StringBuilder();

                var idTomador = elTomador.Element(XName.Get("IdentificacaoTomador", xmlnsHost));
                // This check raises a specific message; the CpfCnpj lookup below has no such
                // check.
                if (idTomador == null) throw new ApplicationException("Não localizada Identificação do Tomador");
                var endereco = elTomador.Element(XName.Get("Endereco", xmlnsHost));
                var contato = elTomador.Element(XName.Get("Contato", xmlnsHost));
                var uf = endereco?.Element(XName.Get("Uf", xmlnsHost))?.Value;
                var cpfCnpj = idTomador.Element(XName.Get("CpfCnpj", xmlnsHost));
                var cnpj = cpfCnpj.Element(XName.Get("Cnpj", xmlnsHost));
                var cpf = cpfCnpj.Element(XName.Get("Cpf", xmlnsHost));

                retorno.AppendLine("<Tomador>");

                retorno.AppendLine("<IdentificacaoTomador><CpfCnpj>");
                // Cpf takes precedence when it has text; otherwise Cnpj is written, as an empty
                // element if it is also missing.
                if (!string.IsNullOrEmpty(cpf?.Value)) retorno.AppendLine("<Cpf>" + EscaparXml(cpf?.Value) + "</Cpf>");
                else retorno.AppendLine("<Cnpj>" + EscaparXml(cnpj?.Value) + "</Cnpj>");
                retorno.AppendLine("</CpfCnpj>");
                if (!string.IsNullOrEmpty(idTomador.Element(XName.Get("InscricaoMunicipal", xmlnsHost))?.Value)) retorno.AppendLine("<InscricaoMunicipal>" + EscaparXml(idTomador.Element(XName.Get("InscricaoMunicipal", xmlnsHost))?.Value) + "</InscricaoMunicipal>");
                retorno.AppendLine("</IdentificacaoTomador>");

                retorno.AppendLine("<RazaoSocial>" + EscaparXml(elTomador.Element(XName.Get("RazaoSocial", xmlnsHost))?.Value) + "</RazaoSocial>");

                if (endereco != null)
                {
                    retorno.AppendLine("<Endereco>");
                    if (!string.IsNullOrEmpty(endereco.Element(XName.Get("Endereco", xmlnsHost))?.Value)) retorno.AppendLine("<Endereco>" + EscaparXml(endereco.Element(XName.Get("Endereco", xmlnsHost))?.Value) + "</Endereco>");
                    if (!string.IsNullOrEmpty(endereco.Element(XName.Get("Numero", xmlnsHost))?.Value)) retorno.AppendLine("<Numero>" + EscaparXml(endereco.Element(XName.Get("Numero", xmlnsHost))?.Value) + "</Numero>");
                    if (!string.IsNullOrEmpty(endereco.Element(XName.Get("Complemento", xmlnsHost))?.Value)) retorno.AppendLine("<Complemento>" + EscaparXml(endereco.Element(XName.Get("Complemento", xmlnsHost))?.Value) + "</Complemento>");
                    if (!string.IsNullOrEmpty(endereco.Element(XName.Get("Bairro", xmlnsHost))?.Value)) retorno.AppendLine("<Bairro>" + EscaparXml(endereco.Element(XName.Get("Bairro", xmlnsHost))?.Value) + "</Bairro>");
                    if (!string.IsNullOrEmpty(endereco.Element(XName.Get("CodigoMunicipio", xmlnsHost))?.Value)) retorno.AppendLine("<CodigoMunicipio>" + EscaparXml(endereco.Element(XName.Get("CodigoMunicipio", xmlnsHost))?.Value) + "</CodigoMunicipio>");
                    if (!string.IsNullOrEmpty(endereco.Element(XName.Get("Uf", xmlnsHost))?.Value)) retorno.AppendLine("<Uf>" + EscaparXml(endereco.Element(XName.Get("Uf", xmlnsHost))?.Value) + "</Uf>");
                    // CodigoPais is written only when Uf equals "EX" ignoring case; for "sp" or
                    // any other value it is left out even if present.
                    if (uf != null && uf.ToUpper().Equals("EX"))
                    {
                        if (!string.IsNullOrEmpty(endereco.Element(XName.Get("CodigoPais", xmlnsHost))?.Value)) retorno.AppendLine("<CodigoPais>" + EscaparXml(endereco.Element(XName.Get("CodigoPais", xmlnsHost))?.Value) + "</CodigoPais>");
                    }
                    if (!string.IsNullOrEmpty(endereco.Element(XName.Get("Cep", xmlnsHost))?.Value)) retorno.AppendLine("<Cep>" + EscaparXml(endereco.Element(XName.Get("Cep", xmlnsHost))?.Value) + "</Cep>");
                    retorno.AppendLine("</Endereco>");
                }

                // The Contato group is written only when Telefone or Email has text, so it never
                // appears empty.
                if (contato != null && (!string.IsNullOrEmpty(contato.Element(XName.Get("Telefone", xmlnsHost))?.Value) || !string.IsNullOrEmpty(contato.Element(XName.Get("Email", xmlnsHost))?.Value)))
                {
                    retorno.AppendLine("<Contato>");
                    if (!string.IsNullOrEmpty(contato.Element(XName.Get("Telefone", xmlnsHost))?.Value)) retorno.AppendLine("<Telefone>" + EscaparXml(contato.Element(XName.Get("Telefone", xmlnsHost))?.Value) + "</Telefone>");
                    if (!string.IsNullOrEmpty(contato.Element(XName.Get("Email", xmlnsHost))?.Value)) retorno.AppendLine("<Email>" + EscaparXml(contato.Element(XName.Get("Email", xmlnsHost))?.Value) + "</Email>");
                    retorno.AppendLine("</Contato>");
                }
                retorno.AppendLine("</Tomador>");
                return retorno.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// SecurityElement.Escape replaces &lt;, &gt;, &amp;, " and ' with XML entities and returns
        /// null for null input, which callers concatenate as an empty value.
        /// </summary>
        private static string EscaparXml(string valor)
        {
            return SecurityElement.Escape(valor);
        }
        #endregion Métodos específicos da NFSe Fiorilli
    }
}
