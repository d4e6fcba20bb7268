/*
 * Turns RPS XML into a signed, schema-checked LoteNFSe, and separately rewrites host-format XML
 * into an ABRASF-based municipal text layout. ObterLote removes any signature from the input.
 * ProcessarNotas then fills a NotaFiscalServico from its Rps element, AssinarRps signs the
 * envelope with the configured certificate, and ValidarSchema checks the signed result, saving the
 * lot and throwing when it fails. The two public Transformar methods build their output as strings
 * with StringBuilder, pulling each value through XName lookups and escaping it with EscaparXml.
 * SetConfiguracao must run before any of these, since each of them reads the emitter it stores.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using MelleVik.Aplicacao.NFSe.Schema;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using MelleVik.Modelo.Repositorios;

namespace MelleVik.Aplicacao.NFSe.Processador.SmarAPD
{
    /// <summary>
    /// Implements IProcessadorLoteNFSe. An instance keeps its per-lot state in fields, so one
    /// processor serves one configuration, and every ObterLote call returns the same
    /// _loteAProcessar object rather than a new lot.
    /// </summary>
    public class ProcessadorLoteNFSeSmarAPD : IProcessadorLoteNFSe
    {
        private readonly TipoProcessamento _tipoProcessamento;
        /// <summary>
        /// Created once together with the processor. ObterLote fills and returns this object, and
        /// ValidarSchema may persist it through the repository.
        /// </summary>
        private readonly LoteNFSe _loteAProcessar = new LoteNFSe();
        /// <summary>
        /// Unsigned envelope set by ObterLote. ProcessarNotas parses this text and AssinarRps signs
        /// it, so it must be assigned before either runs.
        /// </summary>
        private string _xmlEnvio;
        /// <summary>
        /// Per-note error text. It is cleared at the start of each note, extended by
        /// SetarDadosGeraisNota, and then appended to the lot's MensagemErro when the note is
        /// added.
        /// </summary>
        private string _mensagemErro;
        private Emitente _emitente;
        /// <summary>
        /// Used only by AssinarRps to sign the envelope.
        /// </summary>
        private System.Security.Cryptography.X509Certificates.X509Certificate2 _certificateX509;
        /// <summary>
        /// Copied onto the lot, together with the web service, at the start of ObterLote.
        /// </summary>
        private Certificado _certificado;
        /// <summary>
        /// Used only in ValidarSchema, to persist a lot whose signed XML fails the schema.
        /// </summary>
        private IRepositorioLoteNFSe _repoLoteNFse;
        private WebServiceNFSe _webService;

        // namespace
        private const string xmlnsAbrasf = "http://www.abrasf.org.br/nfse.xsd";
        /// <summary>
        /// The lot transform expects LoteRps in this namespace but its children in xmlnsAbrasf. The
        /// GerarNfse transform looks up every input element in this namespace. ProcessarNotas reads
        /// only xmlnsAbrasf.
        /// </summary>
        private const string xmlnsHost = "http://www.ixvinia.com.br/HostNFe";

        /// <summary>
        /// Only stores the processing type. The emitter, certificate, repository and web service
        /// arrive later through SetConfiguracao.
        /// </summary>
        public ProcessadorLoteNFSeSmarAPD(TipoProcessamento tipoProcessamento)
        {
            _tipoProcessamento = tipoProcessamento;
        }

        /// <summary>
        /// The lot's configuration is copied first. The output of ObtemRpsSemAssinatura then
        /// becomes _xmlEnvio, the single text that ProcessarNotas parses and AssinarRps signs, and
        /// only after that does ProcessaGeracaoNota run.
        /// </summary>
        public LoteNFSe ObterLote(string xmlLote)
        {
            // Seta configurações
            _loteAProcessar.Emitente = _emitente;
            // A null certificate or web service is copied as is; nothing here checks that
            // SetConfiguracao ran.
            _loteAProcessar.Certificado = _certificado;
            _loteAProcessar.WebService = _webService;

            // Recupera xml do Prestador desassinado e salva o xml no lote a ser processado
            _xmlEnvio = AssinadorXMLAbrasf.ObtemRpsSemAssinatura(xmlLote);

            // Processa o lote
            return ProcessaGeracaoNota();
        }

        /// <summary>
        /// Stores what the other methods need. Call it before ObterLote or either Transformar
        /// method, since those dereference _emitente; ObterLote also uses the certificate and the
        /// repository. Calling it again replaces the stored values for later calls.
        /// </summary>
        public void SetConfiguracao(Emitente emitente, Certificado certificado, System.Security.Cryptography.X509Certificates.X509Certificate2 certificateX509, IRepositorioLoteNFSe repoLoteNFse, WebServiceNFSe webService, string xmlAdicional)
        {
            _emitente = emitente;
            _certificado = certificado;
            _certificateX509 = certificateX509;
            _repoLoteNFse = repoLoteNFse;
            _webService = webService;
        }

        #region .:Private Methods:.
        
        /// <summary>
        /// The sequence is fixed. ProcessarNotas reads _xmlEnvio, AssinarRps turns the same text
        /// into XmlLoteGerado, and ValidarSchema validates XmlLoteGerado, so validation must come
        /// after signing. A schema failure saves the lot and throws, so the lot is returned only
        /// when validation passes. Per-note conversion errors are recorded on the lot instead of
        /// being thrown.
        /// </summary>
        private LoteNFSe ProcessaGeracaoNota()
        {
            ProcessarNotas();
            AssinarRps();
            ValidarSchema();
            return _loteAProcessar;
        }

        /// <summary>
        /// Signs the whole unsigned envelope _xmlEnvio, not the per-note XML collected by
        /// ProcessarNotas. It passes the element names InfDeclaracaoPrestacaoServico and Rps to
        /// AssinarMensagemXml, and stores the returned text with SetXmlLoteGerado for ValidarSchema
        /// to read.
        /// </summary>
        private void AssinarRps()
        {
            AssinadorXMLAbrasf assinadorXml = new AssinadorXMLAbrasf(_certificateX509, _xmlEnvio);
            var xmlNotaAssinado = assinadorXml.AssinarMensagemXml("InfDeclaracaoPrestacaoServico", "Rps");
            _loteAProcessar.SetXmlLoteGerado(xmlNotaAssinado);
        }

        /// <summary>
        /// Reads the Rps child of the envelope root, builds a NotaFiscalServico tied to the
        /// emitter, fills its RPS number and series, and adds it to the lot with its XML. Malformed
        /// _xmlEnvio makes XDocument.Parse throw straight out, and a missing
        /// InfDeclaracaoPrestacaoServico throws as well. Field conversion failures only mark the
        /// lot with StatusLote.ErroConvertidoEntrada and a message, and the note is still added.
        /// </summary>
        private void ProcessarNotas()
        {
            // pega a lista de notas no XML
            XDocument xDocNota = XDocument.Parse(_xmlEnvio, LoadOptions.None);
            XElement elInfNfse;
            // Filled inside the try below.
            IList<XElement> listaNotas = null;
            try
            {
                XElement rootNota = xDocNota.Root;
                // Element returns only the first Rps child of the root, so the list always holds
                // exactly one entry.
                XElement xElementRps = rootNota.Element(XName.Get("Rps", xmlnsAbrasf));
                listaNotas = new List<XElement> { xElementRps };
            }
            catch (NullReferenceException)
            {
                throw new Exception("Arquivo informado não é um xml válido");
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            // processa cada nota no xml
            foreach (XElement nota in listaNotas)
            {
                // Each note starts tied to the configured emitter's Id. A null _emitente fails
                // here, outside both try blocks, so the exception leaves the method.
                var notaProcessadaDevolver = new NotaFiscalServico {IdEmitente = _emitente.Id};

                // Note data sits under InfDeclaracaoPrestacaoServico inside the Rps element.
                // Without it the whole call throws instead of marking the lot.
                elInfNfse = nota.Element(XName.Get("InfDeclaracaoPrestacaoServico", xmlnsAbrasf));
                if (elInfNfse == null) throw new Exception("A nota informada não contém informações.");

                // Reset for each note so that text from an earlier note is not appended a second
                // time.
                _mensagemErro = null;
                string idNota = string.Empty;
                // Any exception in this block, for example a FormatException when Numero is "12A",
                // lands in the catch below and becomes the lot's error status and message.
                try
                {
                    // Incluiri outros campos gerais da nota
                    SetarDadosGeraisNota(elInfNfse, notaProcessadaDevolver, idNota);

                    // SetarDadosGeraisNota reports a missing IdentificacaoRps through
                    // _mensagemErro rather than by throwing, so a non-empty message also marks the
                    // lot.
                    if (!string.IsNullOrEmpty(_mensagemErro))
                    {
                        _loteAProcessar.StatusLote = StatusLote.ErroConvertidoEntrada;
                    }
                }
                catch (Exception e)
                {
                    // The catch overwrites _mensagemErro, which replaces any text appended before
                    // the failure with the formatted note and exception message.
                    _loteAProcessar.StatusLote = StatusLote.ErroConvertidoEntrada;
                    _mensagemErro = string.Format("Nota: {0} Mensagem: {1}", idNota, e.Message);
                }

                //adicionando o xml da nota
                try
                {
                    // Loading the element into a throwaway XmlDocument is the only check here. An
                    // XmlException skips adding the note and only appends a message to the lot.
                    XmlReader reader = nota.CreateReader();
                    XmlDocument xmlTemp = new XmlDocument();
                    xmlTemp.Load(reader);

                    //Adiciono a NF ao lote
                    notaProcessadaDevolver.NotaXml = nota.ToString();
                    notaProcessadaDevolver.Lote = _loteAProcessar;
                    _loteAProcessar.IncluirNotaFiscalServico(notaProcessadaDevolver);
                    // A null _mensagemErro adds nothing to the concatenation, so the lot's message
                    // grows only with notes that had errors.
                    _loteAProcessar.MensagemErro += _mensagemErro;
                }
                catch (XmlException)
                {
                    // The note is not included in this branch, but the lot status is left as it
                    // was.
                    _loteAProcessar.MensagemErro += string.Format(" Erro ao incluir a nota n°: {0} no lote.", idNota);
                }
            }
        }

        /// <summary>
        /// Reads IdentificacaoRps from the Rps child of the given InfDeclaracaoPrestacaoServico
        /// element. Numero and Serie are each optional. A missing Rps child throws
        /// NullReferenceException, which ProcessarNotas catches and records on the lot.
        /// </summary>
        private void SetarDadosGeraisNota(XElement infRps, NotaFiscalServico notaAProcessar, string idNota)
        {
            var rps = infRps.Element(XName.Get("Rps", xmlnsAbrasf));
            XName xIdentificacaoRps = XName.Get("IdentificacaoRps", xmlnsAbrasf);
            XElement elIdentificacaoRps = rps.Element(xIdentificacaoRps);
            if (elIdentificacaoRps != null)
            {
                XElement elNumero = elIdentificacaoRps.Element(XName.Get("Numero", xmlnsAbrasf));
                if (elNumero != null)
                {
                    // Convert.ToInt32 accepts only integer text. For example "00042" gives 42,
                    // while "4.2" or an empty value throws FormatException into the caller's
                    // catch.
                    notaAProcessar.NumeroRps = Convert.ToInt32(elNumero.Value);
                    idNota = elNumero.Value;
                }

                XElement elSerie = elIdentificacaoRps.Element(XName.Get("Serie", xmlnsAbrasf));
                // Worked example of the trimming below: "A1234" has length 5, so Substring(2)
                // keeps "234", while "12" is stored unchanged.
                if (elSerie != null)
                {
                    //Rps no Modelo tem a propriedade Serie com tamanho máximo de 3 chars.
                    //É verificado se a uma série tiver mais que 3 chars, ela vai pegar os 3 últimos, de resto pega a série da forma como é informada.
                    if (elSerie.Value.Length > 3)
                        notaAProcessar.Serie = elSerie.Value.Substring(elSerie.Value.Length - 3);
                    else
                        notaAProcessar.Serie = elSerie.Value;
                }
            }
            else
            {
                // The leading space keeps appended messages apart. ProcessarNotas marks the lot as
                // an input conversion error whenever this text is present.
                _mensagemErro += " Elemento IdentificacaoRps não existe";
            }
        }

        /// <summary>
        /// Validates XmlLoteGerado, so AssinarRps must have stored it first. On failure the receipt
        /// number is cleared and the lot is saved through the repository. An ApplicationException
        /// carrying the validator's message is then thrown, so in that case the caller never
        /// receives the lot as a return value.
        /// </summary>
        private void ValidarSchema()
        {
            try
            {

                // SchemasAbrasf supplies the schema set for this layout. ValidadorSchema reports
                // the outcome through Validar and the details through Mensagem.
                var schemas = SchemasAbrasf.ObterSchemasSmarAPD();

                ValidadorSchema validador = new ValidadorSchema(schemas);
                validador.ArquivoXML = _loteAProcessar.XmlLoteGerado;

                if (!validador.Validar())
                {
                    var mensagem = validador.Mensagem;
                    // Cleared before saving so the stored failed lot carries no receipt number.
                    _loteAProcessar.NumeroRecibo = string.Empty;

                    _repoLoteNFse.Salvar(_loteAProcessar);
                    throw new ApplicationException(string.Format("Lote com problemas de validacao de schema. Erros: {0}", mensagem));
                }
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        /// <summary>
        /// O IXVINIA tem seu xml padrão. Cada prefeitura tem seu xml apesar de ser ABRASF.
        /// Então esta rotina será para transformar o XML do IXVINIA no XML SMARAPD
        /// Uma vez que os dois estejam iguais e a prefeitura não tem algum diferencial, retirar esse código.
        /// </summary>
        /// <param name="xmlPadrao">caminho do xml padrao para converter no formato especifico</param>
        /// <returns>string do novo xml</returns>
        public string TransformarXmlLotePadraoEmXmlEspecifico(string xmlPadrao)
        {
            // Builds an EnviarLoteRpsEnvio lot from a host document whose root has a LoteRps child
            // in xmlnsHost, with NumeroLote, QuantidadeRps and ListaRps children in xmlnsAbrasf.
            // Each infDeclaracaoPrestacaoServico element in ListaRps, with a lowercase i, becomes
            // one Rps block through ObterDadosRps. An empty list yields a lot with no Rps blocks.
            // Any failure, including a missing required child deep inside ObterDadosRps, is
            // rethrown as ApplicationException with the input XML appended.
            var xmlEspecifico = new StringBuilder();
            try
            {
                // XDocument.Parse throws on malformed text, and the catch below turns that into
                // the same ApplicationException.
                XDocument xDocNota = XDocument.Parse(xmlPadrao);
                XElement xRootLoteRps = xDocNota.Root;

                // PEGA ELEMENTO ORIGINAL
                XElement xLoteRps = xRootLoteRps.Element(XName.Get("LoteRps", xmlnsHost)) ?? throw new ApplicationException("Não identificado grupo LoteRps. XML: " + xmlPadrao);
                XElement xNumeroLote = xLoteRps.Element(XName.Get("NumeroLote", xmlnsAbrasf));
                XElement xQuantidadeRps = xLoteRps.Element(XName.Get("QuantidadeRps", xmlnsAbrasf));
                XElement xListaRps = xLoteRps.Element(XName.Get("ListaRps", xmlnsAbrasf));
                // NumeroLote and ListaRps are required, while QuantidadeRps is optional and
                // handled where it is written.
                if (xNumeroLote == null) throw new ApplicationException("Não foi possível determinar o número do Lote: " + xmlPadrao);
                if (xListaRps == null) throw new ApplicationException("Não foi possível determinar Lista de Rps: " + xmlPadrao);
                IEnumerable<XElement> infDec = xListaRps.Elements(XName.Get("infDeclaracaoPrestacaoServico", xmlnsAbrasf)) ?? throw new ApplicationException("Não foi possível determinar Relação de Rps: " + xmlPadrao);

                // COMEÇA A CRIAR A ESTRUTURA DO XML ESPECIFICO DA PREFEITURA  -  Smar APD
                xmlEspecifico.AppendLine("<EnviarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">");
                // The lot number serves both as the LoteRps Id attribute and as NumeroLote. It is
                // escaped so that quotes or ampersands cannot break the attribute.
                xmlEspecifico.AppendLine("<LoteRps Id=\"" + EscaparXml(xNumeroLote.Value) + "\">");
                xmlEspecifico.AppendLine("<NumeroLote>" + EscaparXml(xNumeroLote.Value) + "</NumeroLote>");
                // CNPJ and municipal registration come from the configured emitter, not from the
                // input document.
                xmlEspecifico.AppendLine("<Cnpj>" + _emitente.CNPJ + "</Cnpj>");
                xmlEspecifico.AppendLine("<InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</InscricaoMunicipal>");
                // A missing QuantidadeRps is written as 1. The value is never derived from the
                // number of RPS in ListaRps.
                xmlEspecifico.AppendLine("<QuantidadeRps>" + (xQuantidadeRps != null ? EscaparXml(xQuantidadeRps.Value) : "1") + "</QuantidadeRps>");

                xmlEspecifico.AppendLine("<tipos:ListaRps>");

                // montando a lista de rps 
                foreach (var elInfDec in infDec)
                {
                    // Each RPS is rendered on its own, in the document order of ListaRps.
                    xmlEspecifico.AppendLine(ObterDadosRps(elInfDec));
                }

                xmlEspecifico.AppendLine("</tipos:ListaRps></LoteRps></EnviarLoteRpsEnvio>");

                return xmlEspecifico.ToString();
            }
            catch (System.Exception e)
            {
                throw new ApplicationException("Erro ao montar XML SMARAPD de Envio Lote: " + e.Message + " - XmlPadrão: " + xmlPadrao);
            }
        }

        /// <summary>
        /// Maps one input declaration to an Rps and InfRps block. Most lookups call .Value without
        /// a null check, so all of these must exist: the Id attribute in xmlnsAbrasf, Rps,
        /// IdentificacaoRps with Numero, Serie and TipoRps, DataEmissao, Status, Servico with its
        /// code, description and municipality children, the three tax flags, and TomadorServico.
        /// Otherwise a NullReferenceException reaches the caller's catch.
        /// </summary>
        private string ObterDadosRps(XElement elInfDec)
        {
            var strBuilderInfRps = new StringBuilder();

            // ABAIXO - PEGA ELEMENTOS ORIGINAIS
            var elPrestador = elInfDec.Element(XName.Get("Prestador", xmlnsAbrasf));
            var elTomador = elInfDec.Element(XName.Get("TomadorServico", xmlnsAbrasf));
            var elConstrucaoCivil = elInfDec.Element(XName.Get("ConstrucaoCivil", xmlnsAbrasf));
            var elServico = elInfDec.Element(XName.Get("Servico", xmlnsAbrasf));
            var id = elInfDec.Attribute(XName.Get("Id", xmlnsAbrasf)).Value;

            var elRps = elInfDec.Element(XName.Get("Rps", xmlnsAbrasf));
            var elIdentificacao = elRps.Element(XName.Get("IdentificacaoRps", xmlnsAbrasf));
            var numero = elIdentificacao.Element(XName.Get("Numero", xmlnsAbrasf)).Value;
            var serie = elIdentificacao.Element(XName.Get("Serie", xmlnsAbrasf)).Value;
            var tipo = elIdentificacao.Element(XName.Get("TipoRps", xmlnsAbrasf)).Value;
            var dataEmissao = elRps.Element(XName.Get("DataEmissao", xmlnsAbrasf)).Value;
            var status = elRps.Element(XName.Get("Status", xmlnsAbrasf)).Value;
            // ExigibilidadeIss is optional. When it is absent, NaturezaOperacao is written as 1;
            // when present, its text is copied as is.
            var natOper = elServico.Element(XName.Get("ExigibilidadeIss", xmlnsAbrasf)) != null
                                ? elServico.Element(XName.Get("ExigibilidadeIss", xmlnsAbrasf)).Value
                                : "1"; // não existe no xml original
            var itemLista = elServico.Element(XName.Get("ItemListaServico", xmlnsAbrasf)).Value;
            var codCnae = elServico.Element(XName.Get("CodigoCnae", xmlnsAbrasf)).Value;
            var codTrib = elServico.Element(XName.Get("CodigoTributacaoMunicipio", xmlnsAbrasf)).Value;
            var discriminacao = elServico.Element(XName.Get("Discriminacao", xmlnsAbrasf)).Value;
            var codMunicipio = elServico.Element(XName.Get("CodigoMunicipio", xmlnsAbrasf)).Value;

            strBuilderInfRps.AppendLine(string.Format("<Rps><InfRps Id=\"{0}\"", EscaparXml(elIdentificacao.Value)));
            strBuilderInfRps.AppendLine("<IdentificacaoRps>");
            strBuilderInfRps.AppendLine(string.Format("<Numero>{0}</Numero>", EscaparXml(numero)));
            strBuilderInfRps.AppendLine(string.Format("<Serie>{0}</Serie>", EscaparXml(serie)));
            strBuilderInfRps.AppendLine(string.Format("<Tipo>{0}</Tipo>", EscaparXml(tipo)));
            strBuilderInfRps.AppendLine("</IdentificacaoRps>");
            strBuilderInfRps.AppendLine(string.Format("<DataEmissao>{0}</DataEmissao>", EscaparXml(dataEmissao)));
            strBuilderInfRps.AppendLine(string.Format("<NaturezaOperacao>{0}</NaturezaOperacao>", EscaparXml(natOper)));
            strBuilderInfRps.AppendLine(string.Format("<RegimeEspecialTributacao>{0}</RegimeEspecialTributacao>", EscaparXml(elInfDec.Element(XName.Get("RegimeEspecialTributacao", xmlnsAbrasf)).Value)));
            strBuilderInfRps.AppendLine(string.Format("<OptanteSimplesNacional>{0}</OptanteSimplesNacional>", EscaparXml(elInfDec.Element(XName.Get("OptanteSimplesNacional", xmlnsAbrasf)).Value)));
            // The input IncentivoFiscal value is written under the output name IncentivoCultural.
            strBuilderInfRps.AppendLine(string.Format("<IncentivoCultural>{0}</IncentivoCultural>", EscaparXml(elInfDec.Element(XName.Get("IncentivoFiscal", xmlnsAbrasf)).Value)));
            strBuilderInfRps.AppendLine(string.Format("<Status>{0}</Status>", EscaparXml(status)));

            strBuilderInfRps.AppendLine("<Servico>");
            // Valores is nested first inside Servico, ahead of ItemListaServico. ObterDadosValores
            // also reads IssRetido and the extra totals from this same Servico element.
            strBuilderInfRps.AppendLine(ObterDadosValores(elServico));
            strBuilderInfRps.AppendLine(string.Format("<ItemListaServico>{0}</ItemListaServico>", EscaparXml(itemLista)));
            // CodigoCnae must exist in the input, but it is written only when its text is
            // non-empty.
            if (!string.IsNullOrEmpty(codCnae))
                strBuilderInfRps.AppendLine(string.Format("<CodigoCnae>{0}</CodigoCnae>", EscaparXml(codCnae)));
            strBuilderInfRps.AppendLine(string.Format("<CodigoTributacaoMunicipio>{0}</CodigoTributacaoMunicipio>", EscaparXml(codTrib)));
            strBuilderInfRps.AppendLine(string.Format("<Discriminacao>{0}</Discriminacao>", EscaparXml(discriminacao)));
            strBuilderInfRps.AppendLine(string.Format("<CodigoMunicipio>{0}</CodigoMunicipio>", EscaparXml(codMunicipio)));
            strBuilderInfRps.AppendLine("</Servico>");

            // Prestador data is taken from the emitter, so any Prestador content in the input is
            // not copied.
            strBuilderInfRps.AppendLine(ObterDadosPrestador());

            // Tomador is required. ConstrucaoCivil below is optional and contributes only a line
            // break when absent.
            strBuilderInfRps.AppendLine(ObterDadosTomador(elTomador, "Tomador"));

            strBuilderInfRps.AppendLine(ObterConstrucaoCivil(elConstrucaoCivil));

            strBuilderInfRps.AppendLine("</InfRps></Rps>");

            return strBuilderInfRps.ToString();
        }

        /// <summary>
        /// Ixvinia_BaseCalculo, IssRetido, Ixvinia_ValorLiquidoNfse and Ixvinia_ValorIssRetido
        /// are read from Servico, not Valores, and all of these plus every Valores child are
        /// required. ValorServicos and IssRetido are always written; the rest are skipped when
        /// empty.
        /// </summary>
        private string ObterDadosValores(XElement elServico)
        {
            // Output order follows the AppendLine sequence below, with IssRetido placed between
            // ValorCsll and ValorIss. For example, Valores with ValorServicos "100.00" and an
            // empty ValorPis produces ValorServicos and IssRetido but no ValorPis element.
            var strBuilderValores = new StringBuilder();

            // DADOS DO XML ORIGINAL
            var elValores = elServico.Element(XName.Get("Valores", xmlnsAbrasf));
            // A missing Valores element, or a missing child of either Servico or Valores, throws
            // NullReferenceException, which the lot transform's outer catch wraps.
            var BaseCalculo = elServico.Element(XName.Get("Ixvinia_BaseCalculo", xmlnsAbrasf)).Value;
            var issRetido = elServico.Element(XName.Get("IssRetido", xmlnsAbrasf)).Value;
            var ValorLiquidoNfse = elServico.Element(XName.Get("Ixvinia_ValorLiquidoNfse", xmlnsAbrasf)).Value;
            var ValorIssRetido = elServico.Element(XName.Get("Ixvinia_ValorIssRetido", xmlnsAbrasf)).Value;

            var valorServico = elValores.Element(XName.Get("ValorServicos", xmlnsAbrasf)).Value;
            var valorDeducoes = elValores.Element(XName.Get("ValorDeducoes", xmlnsAbrasf)).Value;
            var valorPis = elValores.Element(XName.Get("ValorPis", xmlnsAbrasf)).Value;
            var valorCofins = elValores.Element(XName.Get("ValorCofins", xmlnsAbrasf)).Value;
            var valorInss = elValores.Element(XName.Get("ValorInss", xmlnsAbrasf)).Value;
            var valorIr = elValores.Element(XName.Get("ValorIr", xmlnsAbrasf)).Value;
            var valorCsll = elValores.Element(XName.Get("ValorCsll", xmlnsAbrasf)).Value;
            var outRetenc = elValores.Element(XName.Get("OutrasRetencoes", xmlnsAbrasf)).Value;
            var valTotTrib = elValores.Element(XName.Get("ValTotTributos", xmlnsAbrasf)).Value;
            var valIss = elValores.Element(XName.Get("ValorIss", xmlnsAbrasf)).Value;
            var aliquota = elValores.Element(XName.Get("Aliquota", xmlnsAbrasf)).Value;
            var descIncond = elValores.Element(XName.Get("DescontoIncondicionado", xmlnsAbrasf)).Value;
            var descCond = elValores.Element(XName.Get("DescontoCondicionado", xmlnsAbrasf)).Value;

            // COMEÇA A MONTAR NOVO XML
            strBuilderValores.AppendLine("<Valores>");
            // Values are copied as text with no parsing or number formatting, unlike
            // ObterDadosValoresXmlPadrao, which normalizes Aliquota.
            strBuilderValores.AppendLine("<ValorServicos>" + EscaparXml(valorServico) + "</ValorServicos>");
            if (!string.IsNullOrEmpty(valorDeducoes))
                strBuilderValores.AppendLine("<ValorDeducoes>" + EscaparXml(valorDeducoes) + "</ValorDeducoes>");
            if (!string.IsNullOrEmpty(valorPis))
                strBuilderValores.AppendLine("<ValorPis>" + EscaparXml(valorPis) + "</ValorPis>");
            if (!string.IsNullOrEmpty(valorCofins))
                strBuilderValores.AppendLine("<ValorCofins>" + EscaparXml(valorCofins) + "</ValorCofins>");
            if (!string.IsNullOrEmpty(valorInss))
                strBuilderValores.AppendLine("<ValorInss>" + EscaparXml(valorInss) + "</ValorInss>");
            if (!string.IsNullOrEmpty(valorIr))
                strBuilderValores.AppendLine("<ValorIr>" + EscaparXml(valorIr) + "</ValorIr>");
            if (!string.IsNullOrEmpty(valorCsll))
                strBuilderValores.AppendLine("<ValorCsll>" + EscaparXml(valorCsll) + "</ValorCsll>");
            strBuilderValores.AppendLine("<IssRetido>" + EscaparXml(issRetido) + "</IssRetido>");
            if (!string.IsNullOrEmpty(valIss))
                strBuilderValores.AppendLine(string.Format("<ValorIss>{0}</ValorIss>", EscaparXml(valIss)));
            if (!string.IsNullOrEmpty(outRetenc))
                strBuilderValores.AppendLine("<OutrasRetencoes>" + EscaparXml(outRetenc) + "</OutrasRetencoes>");
            if (!string.IsNullOrEmpty(valTotTrib))
                strBuilderValores.AppendLine("<ValTotTributos>" + EscaparXml(valTotTrib) + "</ValTotTributos>");
            if (!string.IsNullOrEmpty(valorIr))
                strBuilderValores.AppendLine("<ValorIr>" + EscaparXml(valorIr) + "</ValorIr>");
            if (!string.IsNullOrEmpty(BaseCalculo))
                strBuilderValores.AppendLine("<BaseCalculo>" + EscaparXml(BaseCalculo) + "</BaseCalculo>");
            if (!string.IsNullOrEmpty(aliquota))
                strBuilderValores.AppendLine("<Aliquota>" + EscaparXml(aliquota) + "</Aliquota>");
            if (!string.IsNullOrEmpty(ValorLiquidoNfse))
                strBuilderValores.AppendLine("<ValorLiquidoNfse>" + EscaparXml(aliquota) + "</ValorLiquidoNfse>"); //<aliquota pois consta no layout prefeitura aliquota para valor raliquido.
            if (!string.IsNullOrEmpty(ValorIssRetido))
                strBuilderValores.AppendLine("<ValorIssRetido>" + EscaparXml(ValorIssRetido) + "</ValorIssRetido>");
            if (!string.IsNullOrEmpty(descCond))
                strBuilderValores.AppendLine("<DescontoCondicionado>" + EscaparXml(descCond) + "</DescontoCondicionado>");
            if (!string.IsNullOrEmpty(descIncond))
                strBuilderValores.AppendLine("<DescontoIncondicionado>" + EscaparXml(descIncond) + "</DescontoIncondicionado>");
            strBuilderValores.AppendLine("</Valores>");

            return strBuilderValores.ToString();
        }

        /// <summary>
        /// Writes Cnpj and InscricaoMunicipal directly under Prestador, without the CpfCnpj wrapper
        /// that ObterDadosPrestadorXmlPadrao adds.
        /// </summary>
        private string ObterDadosPrestador()
        {
            var strBuilderPrest = new StringBuilder();

            //PRESTADOR - não existe dados de prestador no xml
            //CNPJ e IM vem do emitente
            //preenche
            strBuilderPrest.AppendLine("<Prestador>");
            strBuilderPrest.AppendLine("<Cnpj>" + _emitente.CNPJ + "</Cnpj>");
            strBuilderPrest.AppendLine("<InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</InscricaoMunicipal>");
            strBuilderPrest.AppendLine("</Prestador>");

            return strBuilderPrest.ToString();
        }

        /// <summary>
        /// Builds the Tomador group under the element name given in tag, trimmed, and falls back to
        /// Tomador when tag is null or empty. RazaoSocial and Endereco are required, while Contato
        /// is optional.
        /// </summary>
        private string ObterDadosTomador(XElement elTomador, string tag)
        {
            var strBuilderTomador = new StringBuilder();
            if (string.IsNullOrEmpty(tag)) tag = "Tomador";
            // DADOS DO XML ORIGINAL
            strBuilderTomador.AppendLine("<" + tag.Trim() + "><IdentificacaoTomador><CpfCnpj>");
            var idTomador = elTomador.Element(XName.Get("IdentificacaoTomador", xmlnsAbrasf));
            var cpfCnpj = idTomador.Element(XName.Get("CpfCnpj", xmlnsAbrasf));
            var cpf = cpfCnpj.Element(XName.Get("Cpf", xmlnsAbrasf));
            var cnpj = cpfCnpj.Element(XName.Get("Cnpj", xmlnsAbrasf));
            var im = idTomador.Element(XName.Get("InscricaoMunicipal", xmlnsAbrasf));
            var endereco = elTomador.Element(XName.Get("Endereco", xmlnsAbrasf));
            var contato = elTomador.Element(XName.Get("Contato", xmlnsAbrasf));

            // Cpf is preferred over Cnpj. When neither exists, cnpj.Value throws
            // NullReferenceException.
            if (cpf != null)
                strBuilderTomador.AppendLine("<Cpf>" + EscaparXml(cpf.Value) + "</Cpf>");
            else
                strBuilderTomador.AppendLine("<Cnpj>" + EscaparXml(cnpj.Value) + "</Cnpj>");
            strBuilderTomador.AppendLine("</CpfCnpj>");
            // Written whenever the element exists, even when its text is empty.
            if (im != null) strBuilderTomador.AppendLine("<InscricaoMunicipal>" + EscaparXml(im.Value) + "</InscricaoMunicipal>");
            strBuilderTomador.AppendLine("</IdentificacaoTomador>");
            strBuilderTomador.AppendLine("<RazaoSocial>" + EscaparXml(elTomador.Element(XName.Get("RazaoSocial", xmlnsAbrasf)).Value) + "</RazaoSocial>");

            // ENDERECO
            strBuilderTomador.AppendLine(ObterEndereco(endereco));

            // CONTATO
            strBuilderTomador.AppendLine(ObterDadosContato(contato));

            strBuilderTomador.AppendLine("</" + tag.Trim() + ">");

            return strBuilderTomador.ToString();
        }

        /// <summary>
        /// Copies the seven address children into a nested Endereco, and each one is required. A
        /// missing child, or a null elEndereco, throws NullReferenceException.
        /// </summary>
        private string ObterEndereco(XElement elEndereco)
        {
            var strBuilderEndereco = new StringBuilder();

            // DADOS DO XML ORIGINAL
            strBuilderEndereco.AppendLine("<Endereco>");
            strBuilderEndereco.AppendLine("<Endereco>" + EscaparXml(elEndereco.Element(XName.Get("Endereco", xmlnsAbrasf)).Value) + "</Endereco>"); //logradouro
            strBuilderEndereco.AppendLine("<Numero>" + EscaparXml(elEndereco.Element(XName.Get("Numero", xmlnsAbrasf)).Value) + "</Numero>");
            strBuilderEndereco.AppendLine("<Complemento>" + EscaparXml(elEndereco.Element(XName.Get("Complemento", xmlnsAbrasf)).Value) + "</Complemento>");
            strBuilderEndereco.AppendLine("<Bairro>" + EscaparXml(elEndereco.Element(XName.Get("Bairro", xmlnsAbrasf)).Value) + "</Bairro>");
            strBuilderEndereco.AppendLine("<CodigoMunicipio>" + EscaparXml(elEndereco.Element(XName.Get("CodigoMunicipio", xmlnsAbrasf)).Value) + "</CodigoMunicipio>");
            strBuilderEndereco.AppendLine("<Uf>" + EscaparXml(elEndereco.Element(XName.Get("Uf", xmlnsAbrasf)).Value) + "</Uf>");
            strBuilderEndereco.AppendLine("<Cep>" + EscaparXml(elEndereco.Element(XName.Get("Cep", xmlnsAbrasf)).Value) + "</Cep>");
            strBuilderEndereco.AppendLine("</Endereco>");

            return strBuilderEndereco.ToString();
        }

        /// <summary>
        /// Returns an empty string when there is no Contato, so the caller's AppendLine adds only a
        /// line break. When Contato exists, the wrapper is always written, even with neither
        /// Telefone nor Email inside.
        /// </summary>
        private string ObterDadosContato(XElement elContato)
        {
            if (elContato != null)
            {
                var strBuilderCont = new StringBuilder();
                // DADOS DO XML ORIGINAL
                strBuilderCont.AppendLine("<Contato>");
                if (elContato.Element(XName.Get("Telefone", xmlnsAbrasf)) != null)
                    strBuilderCont.AppendLine("<Telefone>" + EscaparXml(elContato.Element(XName.Get("Telefone", xmlnsAbrasf)).Value) + "</Telefone>");
                if (elContato.Element(XName.Get("Email", xmlnsAbrasf)) != null)
                    strBuilderCont.AppendLine("<Email>" + EscaparXml(elContato.Element(XName.Get("Email", xmlnsAbrasf)).Value) + "</Email>");
                strBuilderCont.AppendLine("</Contato>");

                return strBuilderCont.ToString();
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Optional group: absence gives an empty string, and presence requires both CodigoObra and
        /// Art.
        /// </summary>
        private string ObterConstrucaoCivil(XElement elConstrucao)
        {
            if (elConstrucao != null)
            {
                var strBuilderConstru = new StringBuilder();
                // DADOS DO XML ORIGINAL
                strBuilderConstru.AppendLine("<ConstrucaoCivil>");
                strBuilderConstru.AppendLine("<CodigoObra>" + EscaparXml(elConstrucao.Element(XName.Get("CodigoObra", xmlnsAbrasf)).Value) + "</CodigoObra>");
                strBuilderConstru.AppendLine("<Art>" + EscaparXml(elConstrucao.Element(XName.Get("Art", xmlnsAbrasf)).Value) + "</Art>");
                strBuilderConstru.AppendLine("</ConstrucaoCivil>");

                return strBuilderConstru.ToString();
            }else
                return string.Empty;
        }

        /// <summary>
        /// O IXVINIA tem seu xml padrão. Cada prefeitura tem seu xml apesar de ser ABRASF.
        /// Então esta rotina será para transformar o XML do IXVINIA no XML SMARAPD
        /// Uma vez que os dois estejam iguais e a prefeitura não tem algum diferencial, retirar esse código.
        /// </summary>
        /// <param name="xmlPadrao">caminho do xml padrao para converter no formato especifico</param>
        /// <returns>string do novo xml</returns>
        public string TransformarXmlGerarNFSePadraoEmXmlEspecifico(string xmlPadrao)
        {
            // Converts only the first child element of ListaRps, whatever its name, into a
            // GerarNfseEnvio message with an XML declaration, and ignores further RPS. Every input
            // lookup uses xmlnsHost. Optional values read with ?.Value become empty elements when
            // missing, because EscaparXml(null) returns null and string concatenation treats null
            // as empty. Every exception, including the structural ApplicationExceptions below, is
            // rewrapped by the catch with a prefixed message.
            var xmlEspecifico = new StringBuilder();
            try
            {
                XDocument xDocNota = XDocument.Parse(xmlPadrao);
                XElement xRootLoteRps = xDocNota.Root;
                // XDocument.Parse throws first on malformed text, so this check only covers a
                // parsed document that has no root.
                if (xRootLoteRps == null) throw new ApplicationException("Elemento Raiz Inexistente. Salve o XML e confira.");

                // PEGA ELEMENTO ORIGINAL
                XElement xLoteRps = xRootLoteRps.Element(XName.Get("LoteRps", xmlnsHost));
                if (xLoteRps == null) throw new ApplicationException("Não identificado grupo LoteRps. Salve o XML e confira.");
                XElement xListaRps = xLoteRps.Element(XName.Get("ListaRps", xmlnsHost));
                if (xListaRps == null) throw new ApplicationException("Não foi possível determinar Lista de Rps. Salve o XML e confira.");
                var infDec = xListaRps.Elements();
                if (infDec == null) throw new ApplicationException("Não foi possível determinar Relação de Rps. Salve o XML e confira.");
                // ElementAt(0) throws ArgumentOutOfRangeException on an empty ListaRps, and the
                // outer catch turns it into an ApplicationException.
                var elInfDec = infDec.ElementAt(0);
                if (elInfDec == null) throw new ApplicationException("Não foi possível determinar o RPS para envio. Salve o XML e confira.");
                var xRps = elInfDec.Element(XName.Get("Rps", xmlnsHost));
                if (xRps == null) throw new ApplicationException("Não foi possível determinar elemento RPS. Salve o XML e confira.");
                var elTomador = elInfDec.Element(XName.Get("TomadorServico", xmlnsHost));
                if (elTomador == null) throw new ApplicationException("Não foi possível determinar o Tomador. Salve o XML e confira.");
                // Prestador must exist even though its content is not copied, since
                // ObterDadosPrestadorXmlPadrao takes the CNPJ and registration from the emitter.
                var elPrestador = elInfDec.Element(XName.Get("Prestador", xmlnsHost));
                if (elPrestador == null) throw new ApplicationException("Não foi possível determinar o Prestador. Salve o XML e confira.");
                var elServico = elInfDec.Element(XName.Get("Servico", xmlnsHost));
                if (elServico == null) throw new ApplicationException("Não foi possível determinar dados do Servico. Salve o XML e confira.");

                //FORMATA O XML DO IXVINIA PADRÃO PARA O XML ESPECIFICO DA SMARAPD 
                var strBuilderXmlSmarApd = new StringBuilder();
                // Output is built in a fixed element order: Rps and Competencia, Servico,
                // Prestador, TomadorServico, then the tax flags and InformacoesComplementares.
                // Keep that order when adding fields, since nothing reorders the text afterwards.
                strBuilderXmlSmarApd.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                strBuilderXmlSmarApd.AppendLine("<GerarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">");

                // The Id attribute is read without a namespace. When it is missing, the element is
                // written with an empty Id value.
                var idInf = elInfDec.Attribute(XName.Get("Id"))?.Value;
                strBuilderXmlSmarApd.AppendLine("<Rps xmlns=\"http://www.abrasf.org.br/nfse.xsd\">");
                strBuilderXmlSmarApd.AppendLine("<InfDeclaracaoPrestacaoServico Id=\"" + EscaparXml(idInf) + "\">");

                //DADOS DO RPS
                strBuilderXmlSmarApd.Append(ObterDadosRpsXmlPadrao(xRps));

                //DADOS DO SERVIÇO
                strBuilderXmlSmarApd.AppendLine("<Servico>");
                //OBTER VALORES  
                var elValores = elServico.Element(XName.Get("Valores", xmlnsHost));
                // Valores goes first inside Servico. A missing Valores adds nothing, because
                // ObterDadosValoresXmlPadrao returns an empty string for null.
                strBuilderXmlSmarApd.Append(ObterDadosValoresXmlPadrao(elValores));

                //    OUTROS DADOS DE SERVIÇO          
                var codCnae = elServico.Element(XName.Get("CodigoCnae", xmlnsHost));
                var codNbs = elServico.Element(XName.Get("CodigoNbs", xmlnsHost));
                var identNaoEscibilidade = elServico.Element(XName.Get("IdentifNaoExigibilidade", xmlnsHost));
                var numerprocesso = elServico.Element(XName.Get("NumeroProcesso", xmlnsHost));

                // IssRetido and ItemListaServico are always written, and are empty when missing.
                strBuilderXmlSmarApd.AppendLine("<IssRetido>" + EscaparXml(elServico.Element(XName.Get("IssRetido", xmlnsHost))?.Value) + "</IssRetido>");
                strBuilderXmlSmarApd.AppendLine("<ItemListaServico>" + EscaparXml(elServico.Element(XName.Get("ItemListaServico", xmlnsHost))?.Value) + "</ItemListaServico>");
                if (codCnae != null && !string.IsNullOrEmpty(codCnae.Value)) {
                    // CodigoCnae is kept only when it parses as a positive long. For example
                    // "6201501" is written, while "0", "-5" or "62.01" are dropped.
                    if (long.TryParse(codCnae.Value, out long codC) && codC > 0)
                        strBuilderXmlSmarApd.AppendLine("<CodigoCnae>" + EscaparXml(codCnae.Value) + "</CodigoCnae>");
                }
                // CodigoNbs, IdentifNaoExigibilidade and NumeroProcesso are each written only when
                // present and non-empty.
                if (codNbs != null && !string.IsNullOrEmpty(codNbs.Value))
                    strBuilderXmlSmarApd.AppendLine("<CodigoNbs>" + EscaparXml(codNbs.Value) + "</CodigoNbs>");
                var discriminacao = elServico.Element(XName.Get("Discriminacao", xmlnsHost))?.Value;
                // UtilNFSe removes special characters first, and the remaining text is then
                // escaped.
                discriminacao = UtilNFSe.RetirarCaracteresEspeciais(discriminacao);
                strBuilderXmlSmarApd.AppendLine("<Discriminacao>" + EscaparXml(discriminacao) + "</Discriminacao>");
                strBuilderXmlSmarApd.AppendLine("<CodigoMunicipio>" + EscaparXml(elServico.Element(XName.Get("CodigoMunicipio", xmlnsHost))?.Value) + "</CodigoMunicipio>");
                // The input ExigibilidadeIss is written as ExigibilidadeISS, with ISS in
                // uppercase. MunicipioIncidencia below is always written, and is empty when
                // missing.
                strBuilderXmlSmarApd.AppendLine("<ExigibilidadeISS>" + EscaparXml(elServico.Element(XName.Get("ExigibilidadeIss", xmlnsHost))?.Value) + "</ExigibilidadeISS>");
                if (identNaoEscibilidade != null && !string.IsNullOrEmpty(identNaoEscibilidade.Value))
                    strBuilderXmlSmarApd.AppendLine("<IdentifNaoExigibilidade>" + EscaparXml(identNaoEscibilidade.Value) + "</IdentifNaoExigibilidade>");
                strBuilderXmlSmarApd.AppendLine("<MunicipioIncidencia>" + EscaparXml(elServico.Element(XName.Get("MunicipioIncidencia", xmlnsHost))?.Value) + "</MunicipioIncidencia>");
                if (numerprocesso != null && !string.IsNullOrEmpty(numerprocesso.Value))
                    strBuilderXmlSmarApd.AppendLine("<NumeroProcesso>" + EscaparXml(numerprocesso?.Value) + "</NumeroProcesso>");               

                strBuilderXmlSmarApd.AppendLine("</Servico>");

                //DADOS DO PRESTADOR
                strBuilderXmlSmarApd.Append(ObterDadosPrestadorXmlPadrao());

                //DADOS DO TOMADOR
                strBuilderXmlSmarApd.Append(ObterDadosTomadorXmlPadrao(elTomador));

                //FINAL
                if (elInfDec.Element(XName.Get("RegimeEspecialTributacao", xmlnsHost)) != null)
                    strBuilderXmlSmarApd.AppendLine("<RegimeEspecialTributacao>" + EscaparXml(elInfDec.Element(XName.Get("RegimeEspecialTributacao", xmlnsHost))?.Value) + "</RegimeEspecialTributacao>");
                // RegimeEspecialTributacao above is written only when the element exists, even if
                // empty. OptanteSimplesNacional and IncentivoFiscal are always written, empty when
                // missing. All three are read from the declaration element, not from Servico.
                strBuilderXmlSmarApd.AppendLine("<OptanteSimplesNacional>" + EscaparXml(elInfDec.Element(XName.Get("OptanteSimplesNacional", xmlnsHost))?.Value) + "</OptanteSimplesNacional>");
                strBuilderXmlSmarApd.AppendLine("<IncentivoFiscal>" + EscaparXml(elInfDec.Element(XName.Get("IncentivoFiscal", xmlnsHost))?.Value) + "</IncentivoFiscal>");
                // The input Ixvinia_Observacoes becomes InformacoesComplementares.
                var ixviniaObs = elServico.Element(XName.Get("Ixvinia_Observacoes", xmlnsHost));
                // Written whenever the element exists, including when its text is empty.
                if (ixviniaObs != null)
                    strBuilderXmlSmarApd.AppendLine("<InformacoesComplementares>" + EscaparXml(elServico.Element(XName.Get("Ixvinia_Observacoes", xmlnsHost)).Value) + "</InformacoesComplementares>");

                strBuilderXmlSmarApd.Append("</InfDeclaracaoPrestacaoServico></Rps></GerarNfseEnvio>");

                return strBuilderXmlSmarApd.ToString();
            }
            catch (System.Exception e)
            {
                // Only the inner message is carried into the new ApplicationException, and the
                // input XML is not appended here.
                throw new ApplicationException("Erro ao montar XML SmarApd de Gerar NFSe: " + e.Message);
            }

        }

        /// <summary>
        /// Obtem dados do Rps para o novo XML da prefeitura
        /// </summary>
        /// <param name="elRps">Elemento encontrado no XML do IXVINIA</param>
        /// <returns>string para o novo XML da prefeitura</returns>
        private string ObterDadosRpsXmlPadrao(XElement elRps)
        {
            // Writes the Rps block followed by Competencia, both inside
            // InfDeclaracaoPrestacaoServico. A null element returns an empty string.
            // IdentificacaoRps must exist, because it is dereferenced without a check.
            if (elRps == null) return string.Empty;
            var idInf = elRps.Attribute(XName.Get("Id"))?.Value;
            var elIdentificacao = elRps.Element(XName.Get("IdentificacaoRps", xmlnsHost));
            var dataEmissao = elRps.Element(XName.Get("DataEmissao", xmlnsHost));

            var strBuilderRps = new StringBuilder();
            strBuilderRps.AppendLine("<Rps Id=\"" + EscaparXml(idInf) + "\">");

            strBuilderRps.AppendLine("<IdentificacaoRps>");
            strBuilderRps.AppendLine("<Numero>" + EscaparXml(elIdentificacao.Element(XName.Get("Numero", xmlnsHost))?.Value) + "</Numero>");
            // Serie is always written as 00000, whatever the input holds.
            strBuilderRps.AppendLine("<Serie>00000</Serie>");
            strBuilderRps.AppendLine("<Tipo>" + EscaparXml(elIdentificacao.Element(XName.Get("TipoRps", xmlnsHost))?.Value) + "</Tipo>");
            strBuilderRps.AppendLine("</IdentificacaoRps>");
            // DataEmissao is parsed by Convert.ToDateTime under the current culture and rewritten
            // as yyyy-MM-dd, which drops any time part. Unparseable text throws FormatException,
            // which the caller wraps. A missing element gives the date part of DateTime.MinValue.
            strBuilderRps.AppendLine("<DataEmissao>" + Convert.ToDateTime(dataEmissao?.Value).ToString("yyyy-MM-dd") + "</DataEmissao>");
            strBuilderRps.AppendLine("<Status>" + EscaparXml(elRps.Element(XName.Get("Status", xmlnsHost))?.Value) + "</Status>");
            strBuilderRps.AppendLine("</Rps>");

            // Competencia repeats the emission date, or takes the current local date when
            // DataEmissao is missing.
            if (dataEmissao != null)
                strBuilderRps.AppendLine("<Competencia>" + Convert.ToDateTime(dataEmissao.Value).ToString("yyyy-MM-dd") + "</Competencia>");
            else
                strBuilderRps.AppendLine("<Competencia>" + DateTime.Now.ToString("yyyy-MM-dd") + "</Competencia>");

            return strBuilderRps.ToString();

        }

        /// <summary>
        /// Obtem dados dos valores do Rps para o novo XML da prefeitura
        /// </summary>
        /// <param name="elValores">Elemento de Valores encontrado no XML do IXVINIA</param>
        /// <returns>string para o novo XML da prefeitura</returns>
        private string ObterDadosValoresXmlPadrao(XElement elValores)
        {
            // Every Valores child is written even when missing, giving an empty element, except
            // Aliquota, which is reparsed and rewritten. A null elValores returns an empty string.
            var strBuilderVal = new StringBuilder();
            if (elValores != null)
            {
                // Aliquota is parsed with en-US rules that allow only a decimal point. For example
                // "2.5" becomes 2.5 and is written as 2.50, while "2,5", a sign, spaces or a
                // missing element make TryParse fail and leave 0, written as 0.00.
                decimal.TryParse(elValores.Element(XName.Get("Aliquota", xmlnsHost))?.Value, NumberStyles.AllowDecimalPoint, CultureInfo.CreateSpecificCulture("en-US"), out decimal aliquita);

                strBuilderVal.AppendLine("<Valores>");
                strBuilderVal.AppendLine("<ValorServicos>" + EscaparXml(elValores.Element(XName.Get("ValorServicos", xmlnsHost))?.Value) + "</ValorServicos>");
                strBuilderVal.AppendLine("<ValorDeducoes>" + EscaparXml(elValores.Element(XName.Get("ValorDeducoes", xmlnsHost))?.Value) + "</ValorDeducoes>");
                strBuilderVal.AppendLine("<ValorPis>" + EscaparXml(elValores.Element(XName.Get("ValorPis", xmlnsHost))?.Value) + "</ValorPis>");
                strBuilderVal.AppendLine("<ValorCofins>" + EscaparXml(elValores.Element(XName.Get("ValorCofins", xmlnsHost))?.Value) + "</ValorCofins>");
                strBuilderVal.AppendLine("<ValorInss>" + EscaparXml(elValores.Element(XName.Get("ValorInss", xmlnsHost))?.Value) + "</ValorInss>");
                strBuilderVal.AppendLine("<ValorIr>" + EscaparXml(elValores.Element(XName.Get("ValorIr", xmlnsHost))?.Value) + "</ValorIr>");
                strBuilderVal.AppendLine("<ValorCsll>" + EscaparXml(elValores.Element(XName.Get("ValorCsll", xmlnsHost))?.Value) + "</ValorCsll>");
                strBuilderVal.AppendLine("<OutrasRetencoes>" + EscaparXml(elValores.Element(XName.Get("OutrasRetencoes", xmlnsHost))?.Value) + "</OutrasRetencoes>");
                strBuilderVal.AppendLine("<ValTotTributos>" + EscaparXml(elValores.Element(XName.Get("ValTotTributos", xmlnsHost))?.Value) + "</ValTotTributos>");
                strBuilderVal.AppendLine("<ValorIss>" + EscaparXml(elValores.Element(XName.Get("ValorIss", xmlnsHost))?.Value) + "</ValorIss>");
                // InvariantCulture keeps the point as the decimal separator regardless of the
                // server culture.
                strBuilderVal.AppendLine("<Aliquota>" + aliquita.ToString("0.00", CultureInfo.InvariantCulture) + "</Aliquota>");
                strBuilderVal.AppendLine("<DescontoIncondicionado>" + EscaparXml(elValores.Element(XName.Get("DescontoIncondicionado", xmlnsHost))?.Value) + "</DescontoIncondicionado>");
                strBuilderVal.AppendLine("<DescontoCondicionado>" + EscaparXml(elValores.Element(XName.Get("DescontoCondicionado", xmlnsHost))?.Value) + "</DescontoCondicionado>");              
                strBuilderVal.AppendLine("</Valores>");
            }
            return strBuilderVal.ToString();
        }

        /// <summary>
        /// Obtem dados do Tomador de serviço para o novo XML da prefeitura
        /// </summary>
        /// <param name="elTomador">Elemento de Tomador de serviço encontrado no XML do IXVINIA</param>
        /// <returns>string para o novo XML da prefeitura</returns>
        private string ObterDadosTomadorXmlPadrao(XElement elTomador)
        {
            // Unlike ObterDadosTomador, the wrapper is always TomadorServico, InscricaoMunicipal
            // is skipped when empty, and Contato is added only when it has content.
            // IdentificacaoTomador, CpfCnpj, RazaoSocial and Endereco are required. Cpf is
            // preferred, so Cnpj must exist whenever Cpf is absent.
            var strBuilderTomador = new StringBuilder();
            // DADOS DO XML ORIGINAL
            strBuilderTomador.AppendLine("<TomadorServico><IdentificacaoTomador><CpfCnpj>");
            var idTomador = elTomador.Element(XName.Get("IdentificacaoTomador", xmlnsHost));
            var cpfCnpj = idTomador.Element(XName.Get("CpfCnpj", xmlnsHost));
            var cpf = cpfCnpj.Element(XName.Get("Cpf", xmlnsHost));
            var cnpj = cpfCnpj.Element(XName.Get("Cnpj", xmlnsHost));
            var im = idTomador.Element(XName.Get("InscricaoMunicipal", xmlnsHost));
            var endereco = elTomador.Element(XName.Get("Endereco", xmlnsHost));
            var contato = elTomador.Element(XName.Get("Contato", xmlnsHost));

            if (cpf != null)
                strBuilderTomador.AppendLine("<Cpf>" + EscaparXml(cpf.Value) + "</Cpf>");
            else
                strBuilderTomador.AppendLine("<Cnpj>" + EscaparXml(cnpj.Value) + "</Cnpj>");
            strBuilderTomador.AppendLine("</CpfCnpj>");
            if (im != null && !string.IsNullOrEmpty(im.Value)) strBuilderTomador.AppendLine("<InscricaoMunicipal>" + EscaparXml(im.Value) + "</InscricaoMunicipal>");
            strBuilderTomador.AppendLine("</IdentificacaoTomador>");
            strBuilderTomador.AppendLine("<RazaoSocial>" + EscaparXml(elTomador.Element(XName.Get("RazaoSocial", xmlnsHost)).Value) + "</RazaoSocial>");

            // ENDERECO
            strBuilderTomador.Append(ObterEnderecoXmlPadrao(endereco));

            // CONTATO
            var xmlCont = ObterDadosContatoXmlPadrao(contato);
            // ObterDadosContatoXmlPadrao returns an empty string when there is nothing to send, so
            // the TomadorServico element then ends without Contato.
            if (!string.IsNullOrEmpty(xmlCont))
                strBuilderTomador.Append(xmlCont);

            strBuilderTomador.Append("</TomadorServico>");

            return strBuilderTomador.ToString();
        }

        /// <summary>
        /// Obtem dados do Endereço do tomador de serviço para o novo XML da prefeitura
        /// </summary>
        /// <param name="elEndereco">Elemento de endereço encontrado no XML do IXVINIA</param>
        /// <returns>string para o novo XML da prefeitura</returns>
        private string ObterEnderecoXmlPadrao(XElement elEndereco)
        {
            // Endereco itself must exist, but each child is optional. Missing children give empty
            // elements, except Complemento, which is left out when missing or empty.
            var strBuilderEndereco = new StringBuilder();

            // DADOS DO XML ORIGINAL
            var complemento = elEndereco.Element(XName.Get("Complemento", xmlnsHost))?.Value;
            strBuilderEndereco.AppendLine("<Endereco>");
            strBuilderEndereco.AppendLine("<Endereco>" + EscaparXml(elEndereco.Element(XName.Get("Endereco", xmlnsHost))?.Value) + "</Endereco>"); //logradouro
            strBuilderEndereco.AppendLine("<Numero>" + EscaparXml(elEndereco.Element(XName.Get("Numero", xmlnsHost))?.Value) + "</Numero>");
            if (!string.IsNullOrEmpty(complemento))
                strBuilderEndereco.AppendLine("<Complemento>" + EscaparXml(complemento) + "</Complemento>");
            strBuilderEndereco.AppendLine("<Bairro>" + EscaparXml(elEndereco.Element(XName.Get("Bairro", xmlnsHost))?.Value) + "</Bairro>");
            strBuilderEndereco.AppendLine("<CodigoMunicipio>" + EscaparXml(elEndereco.Element(XName.Get("CodigoMunicipio", xmlnsHost))?.Value) + "</CodigoMunicipio>");
            strBuilderEndereco.AppendLine("<Uf>" + EscaparXml(elEndereco.Element(XName.Get("Uf", xmlnsHost))?.Value) + "</Uf>");
            strBuilderEndereco.AppendLine("<Cep>" + EscaparXml(elEndereco.Element(XName.Get("Cep", xmlnsHost))?.Value) + "</Cep>");
            strBuilderEndereco.AppendLine("</Endereco>");

            return strBuilderEndereco.ToString();
        }

        /// <summary>
        /// Obtem dados do contato do tomador de serviço para o novo XML da prefeitura
        /// </summary>
        /// <param name="elContato">Elemento de contato encontrado no XML do IXVINIA</param>
        /// <returns>string para o novo XML da prefeitura</returns>
        private string ObterDadosContatoXmlPadrao(XElement elContato)
        {
            // Returns an empty string both for a null element and for a Contato whose Telefone and
            // Email are both empty, so an empty Contato wrapper never reaches the output.
            if (elContato != null)
            {
                var strBuilderCont = new StringBuilder();
                // DADOS DO XML ORIGINAL
                var telefone = elContato.Element(XName.Get("Telefone", xmlnsHost))?.Value;
                var email = elContato.Element(XName.Get("Email", xmlnsHost))?.Value;
                if (!string.IsNullOrEmpty(telefone) || !string.IsNullOrEmpty(email))
                {
                    strBuilderCont.AppendLine("<Contato>");
                    if (!string.IsNullOrEmpty(telefone))
                        strBuilderCont.AppendLine("<Telefone>" + EscaparXml(telefone) + "</Telefone>");
                    if (!string.IsNullOrEmpty(email))
                        strBuilderCont.AppendLine("<Email>" + EscaparXml(email) + "</Email>");
                    strBuilderCont.AppendLine("</Contato>");
                }

                return strBuilderCont.ToString();
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Obtem dados para a construção civil para o novo XML da prefeitura
        /// </summary>
        /// <param name="elConstrucao">Elemento de Construção encontrado no XML do IXVINIA</param>
        /// <returns>string para o novo XML da prefeitura</returns>
        private string ObterConstrucaoCivilXmlPadrao(XElement elConstrucao)
        {
            // Optional group: a null element yields an empty string, and otherwise CodigoObra and
            // Art must both exist.
            if (elConstrucao != null)
            {
                var strBuilderConstru = new StringBuilder();
                // DADOS DO XML ORIGINAL
                strBuilderConstru.AppendLine("<ConstrucaoCivil>");
                strBuilderConstru.AppendLine("<CodigoObra>" + EscaparXml(elConstrucao.Element(XName.Get("CodigoObra", xmlnsHost)).Value) + "</CodigoObra>");
                strBuilderConstru.AppendLine("<Art>" + EscaparXml(elConstrucao.Element(XName.Get("Art", xmlnsHost)).Value) + "</Art>");
                strBuilderConstru.AppendLine("</ConstrucaoCivil>");

                return strBuilderConstru.ToString();
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Obtem dados do Prestador para o novo XML da prefeitura
        /// </summary>
        /// <returns>string para o novo XML da prefeitura</returns>
        private string ObterDadosPrestadorXmlPadrao()
        {
            // Prestador is filled from the emitter, with the CNPJ wrapped in CpfCnpj, unlike
            // ObterDadosPrestador in the lot transform, which writes Cnpj directly.
            var strBuilderPrest = new StringBuilder();

            //PRESTADOR - não existe dados de prestador no xml
            //CNPJ e IM vem do emitente
            //preenche
            strBuilderPrest.AppendLine("<Prestador>");
            strBuilderPrest.AppendLine("<CpfCnpj><Cnpj>" + _emitente.CNPJ + "</Cnpj></CpfCnpj>");
            strBuilderPrest.AppendLine("<InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</InscricaoMunicipal>");
            strBuilderPrest.AppendLine("</Prestador>");

            return strBuilderPrest.ToString();
        }

        /// <summary>
        /// SecurityElement.Escape replaces &lt;, &gt;, &amp;, double quote and apostrophe with
        /// entity references, so "A&amp;B" becomes "A&amp;amp;B". A null value passes through
        /// unchanged, and concatenation then renders it as an empty string.
        /// </summary>
        private static string EscaparXml(string valor)
        {
            return valor == null ? null : SecurityElement.Escape(valor);
        }

        #endregion
    }
}
