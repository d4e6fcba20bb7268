/*
 * Converts a standard NFS-e XML, read in the host namespace, into the GIAP text layout, and wraps
 * already converted GIAP XML in a LoteNFSe. SetConfiguracao has to run first, because the stored
 * Emitente decides the output layout through VersaoNfse and also supplies the Id, CNPJ and
 * municipal registration. Both public Transformar methods go through ObterXmlEnvio. It writes a
 * nested nfe document for schema v202 and an EnviarLoteRpsEnvio document for any other version,
 * building each as a string with escaped values. ObterLote then parses the v202 shape again to
 * read the lot and RPS numbers.
 */
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using MelleVik.Modelo.Repositorios;
using System;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Globalization;

namespace MelleVik.Aplicacao.NFSe.Processador.Giap
{
    /// <summary>
    /// Holds the configuration and a single lot between calls, so one instance serves one emitter
    /// setup at a time.
    /// </summary>
    public class ProcessadorNFSeGiap : IProcessadorLoteNFSe
    {
        private string _xmlLote;
        private Emitente _emitente;
        private X509Certificate2 _certificadoX509;
        private Certificado _certificado;
        private IRepositorioLoteNFSe _repoLoteNFse;
        private WebServiceNFSe _webService;
        /// <summary>
        /// Namespace used to look up the input elements; the XML built by the converters is written
        /// without any namespace.
        /// </summary>
        private const string xmlnsHost = "http://www.ixvinia.com.br/HostNFe";

        /// <summary>
        /// Created once with the processor. Every ObterLote call fills and returns this same
        /// instance rather than a new lot.
        /// </summary>
        private readonly LoteNFSe _loteAProcessar = new LoteNFSe();

        public ProcessadorNFSeGiap(TipoProcessamento tipoProcessamento)
        {
        }

        /// <summary>
        /// Copies the configured emitter, certificate and web service onto the lot before parsing,
        /// so SetConfiguracao must already have run. With no emitter, ProcessarLote fails on
        /// _emitente.Id and reports it as "Não foi possível gerar o Lote".
        /// </summary>
        public LoteNFSe ObterLote(string xmlLote)
        {
            this._loteAProcessar.Emitente = this._emitente;
            this._loteAProcessar.Certificado = this._certificado;
            this._loteAProcessar.WebService = this._webService;
            this._xmlLote = xmlLote;

            return this.ProcessarLote();
        }

        public void SetConfiguracao(Emitente emitente, Certificado certificado, X509Certificate2 certificateX509, IRepositorioLoteNFSe repoLoteNFse, WebServiceNFSe webService, string xmlAdicional)
        {
            this._emitente = emitente;
            this._certificado = certificado;
            this._repoLoteNFse = repoLoteNFse;
            this._webService = webService;
        }

        /// <summary>
        /// Same conversion as TransformarXmlLotePadraoEmXmlEspecifico: both delegate to
        /// ObterXmlEnvio, so a single-note request and a lot request give identical output.
        /// </summary>
        public string TransformarXmlGerarNFSePadraoEmXmlEspecifico(string xmlPadrao)
        {
            return ObterXmlEnvio(xmlPadrao);
        }

        public string TransformarXmlLotePadraoEmXmlEspecifico(string xmlPadrao)
        {
            return ObterXmlEnvio(xmlPadrao);
        }

        /// <summary>
        /// Reads the lot and RPS numbers from _xmlLote, builds one NotaFiscalServico holding the
        /// whole XML, and attaches it to the shared lot, which is marked ready.
        /// </summary>
        private LoteNFSe ProcessarLote()
        {
            try
            {
                // Malformed XML throws XmlException here, which the first catch reports as "Erro
                // ao obter Lote".
                var docLote = XDocument.Parse(_xmlLote);
                var elLote = docLote.Root;
                // numeroRpsLido holds the RPS number. It stays 0 when numeroRps is missing or not
                // numeric.
                var numeroRpsLido = 0;

                if (elLote != null)
                {
                    // This path matches what ObterXmlEnvioV202 writes
                    // (nfe/notaFiscal/dadosPrestador). An EnviarLoteRpsEnvio document has no
                    // notaFiscal child, so Sequencia keeps its previous value and NumeroRps stays
                    // 0.
                    var notaFiscal = elLote.Element(XName.Get("notaFiscal"));
                    if (notaFiscal != null)
                    {
                        var dadosPrestador = notaFiscal.Element(XName.Get("dadosPrestador"));
                        if (dadosPrestador != null)
                        {
                            var loteRps = dadosPrestador.Element(XName.Get("loteRps"));
                            var numeroRps = dadosPrestador.Element(XName.Get("numeroRps"));

                            // loteRps is mandatory once dadosPrestador exists. A missing element
                            // raises NullReferenceException and text such as "abc" raises
                            // FormatException, and both end in the second catch. "12" gives
                            // Sequencia 12.
                            _loteAProcessar.Sequencia = Convert.ToInt32(loteRps.Value);
                            int.TryParse(numeroRps?.Value, out numeroRpsLido);
                        }
                    }
                }

                // The note keeps the full lot XML unchanged and an empty series; its RPS number is
                // 0 unless numeroRps parsed.
                var notaFiscalServico = new NotaFiscalServico
                {
                    NumeroRps = numeroRpsLido,
                    Serie = "",
                    NotaXml = _xmlLote,
                    IdEmitente = _emitente.Id

                };

                // Status and lot XML are set before the note is added, and the note points back to
                // the same lot it is added to.
                _loteAProcessar.StatusLote = StatusLote.Pronto;
                _loteAProcessar.SetXmlLoteGerado(_xmlLote);
                notaFiscalServico.Lote = _loteAProcessar;
                _loteAProcessar.IncluirNotaFiscalServico(notaFiscalServico);

                return _loteAProcessar;
            }
            catch (XmlException ex)
            {
                // Only the message of the caught exception is carried into the new exception; the
                // original is not attached as inner exception.
                throw new Exception("Erro ao obter Lote: " + ex.Message);
            }
            catch (Exception ex)
            {
                throw new Exception("Não foi possível gerar o Lote: " + ex.Message);
            }
        }

        /// <summary>
        /// _emitente is read before the try block, so an unconfigured processor raises a bare
        /// NullReferenceException instead of the wrapped GIAP message.
        /// </summary>
        private string ObterXmlEnvio(string xmlPadrao)
        {
            if (_emitente.VersaoNfse == VersaoSchemaNfse.v202)
                return ObterXmlEnvioV202(xmlPadrao);

            try
            {
                var doc = XDocument.Parse(xmlPadrao);
                // XDocument.Parse rejects input with no root element, so this check only guards
                // the null-annotated Root property.
                var root = doc.Root ?? throw new Exception("Xml Padrão sem elemento raiz.");

                var elAutenticacao = root.Element(XName.Get("Ixvinia_Identificacao", xmlnsHost));

                // The four ancestors down to InfDeclaracaoPrestacaoServico fail with specific
                // messages. Rps, IdentificacaoRps, Servico and Valores below are dereferenced
                // without checks, so if one is missing the failure surfaces as
                // NullReferenceException text inside the generic GIAP message.
                var elEnvio = root.Element(XName.Get("EnviarLoteRpsEnvio", xmlnsHost)) ?? throw new Exception("Não foi possível determinar o elemento EnviarLoteRpsEnvio do xml Padrão.");
                var elLote = elEnvio.Element(XName.Get("LoteRps", xmlnsHost)) ?? throw new Exception("Não foi possível determinar o elemento EnviarLoteRpsEnvio do xml Padrão.");
                var elLista = elLote.Element(XName.Get("ListaRps", xmlnsHost)) ?? throw new Exception("Não foi possível determinar o elemento ListaRps do Xml Padrão");
                var elInfDeclaracao = elLista.Element(XName.Get("InfDeclaracaoPrestacaoServico", xmlnsHost)) ?? throw new Exception("Não foi possível determinar o elemento InfDeclaracaoPrestacaoServico do xml Padrão");

                var elRps = elInfDeclaracao.Element(XName.Get("Rps", xmlnsHost));
                var elIdRps = elRps.Element(XName.Get("IdentificacaoRps", xmlnsHost));

                var elServico = elInfDeclaracao.Element(XName.Get("Servico", xmlnsHost));
                var elValores = elServico.Element(XName.Get("Valores", xmlnsHost));
                var elItensServico = elServico.Element(XName.Get("Ixvinia_ItensServico"));

                var elPrestador = elInfDeclaracao.Element(XName.Get("Prestador", xmlnsHost));
                var elTomador = elInfDeclaracao.Element(XName.Get("TomadorServico", xmlnsHost));
                var elContrucao = elInfDeclaracao.Element(XName.Get("ConstrucaoCivil"));
                var elCobranca = elInfDeclaracao.Element(XName.Get("Ixvinia_Cobranca", xmlnsHost));

                // Quantidade is copied as text, not counted; exactly one Rps is written, taken
                // from the first InfDeclaracaoPrestacaoServico, because Element returns the first
                // match.
                var elQtd = elLote.Element(XName.Get("Quantidade", xmlnsHost));

                // Parsed with the current culture; on failure dataEmissao is DateTime.MinValue and
                // is written as "0001-01-01".
                DateTime.TryParse(elRps.Element(XName.Get("DataEmissao", xmlnsHost))?.Value, out var dataEmissao);

                // A missing or non-numeric value leaves 0, so "L15" becomes
                // <NumeroLote>0</NumeroLote>.
                int.TryParse(elLote.Element(XName.Get("NumeroLote", xmlnsHost))?.Value, out var numeroLote);
                int.TryParse(elIdRps.Element(XName.Get("Numero", xmlnsHost))?.Value, out var numeroRps);

                var stbRetorno = new StringBuilder();

                stbRetorno.AppendLine("<EnviarLoteRpsEnvio>");

                stbRetorno.AppendLine("<LoteRps>");
                stbRetorno.AppendLine($"<NumeroLote>{numeroLote}</NumeroLote>");
                // EscaparXml(null) returns null, which concatenates as empty text, so a missing
                // value still produces the tag pair, e.g. <Cnpj></Cnpj>.
                stbRetorno.AppendLine("<Cnpj>" + EscaparXml(_emitente.CNPJ) + "</Cnpj>");
                stbRetorno.AppendLine("<InscricaoMunicipal>" + EscaparXml(_emitente.InscricaoMunicipal) + "</InscricaoMunicipal>");

                stbRetorno.AppendLine("<QuantidadeRps>" + EscaparXml(elQtd?.Value) + "</QuantidadeRps>");

                stbRetorno.AppendLine("<ListaRps>");

                stbRetorno.AppendLine("<Rps>");

                stbRetorno.AppendLine("<InfRps>");

                stbRetorno.AppendLine("<IdentificacaoRps>");
                stbRetorno.AppendLine($"<Numero>{numeroRps}</Numero>");
                stbRetorno.AppendLine("</IdentificacaoRps>");

                stbRetorno.AppendLine($"<DataEmissao>{dataEmissao:yyyy-MM-dd}</DataEmissao>");

                stbRetorno.AppendLine("<NaturezaOperacao>" + EscaparXml(elInfDeclaracao.Element(XName.Get("NaturezaOperacao", xmlnsHost))?.Value) + "</NaturezaOperacao>");

                stbRetorno.AppendLine("<OptanteSimplesNacional>" + EscaparXml(elInfDeclaracao.Element(XName.Get("OptanteSimplesNacional", xmlnsHost))?.Value) + "</OptanteSimplesNacional>");
                // The IncentivadorCultural tag takes its value from the input's IncentivoFiscal
                // element.
                stbRetorno.AppendLine("<IncentivadorCultural>" + EscaparXml(elInfDeclaracao.Element(XName.Get("IncentivoFiscal", xmlnsHost))?.Value) + "</IncentivadorCultural>");
                stbRetorno.AppendLine("<Status>" + EscaparXml(elRps.Element(XName.Get("Status", xmlnsHost))?.Value) + "</Status>");

                // Fragments from the static helpers are appended inside InfRps, Servico before
                // Tomador, each already ending in a newline.
                stbRetorno.Append(ObterServico(elServico, elValores));

                stbRetorno.Append(ObterTomador(elTomador));

                stbRetorno.AppendLine("</InfRps>");

                stbRetorno.AppendLine("</Rps>");

                stbRetorno.AppendLine("</ListaRps>");

                stbRetorno.AppendLine("</LoteRps>");

                // The result has no XML declaration; it is plain text and becomes XML only for
                // whoever parses it.
                stbRetorno.AppendLine("</EnviarLoteRpsEnvio>");

                return stbRetorno.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception("Não foi possível gerar xml envio padrão GIAP: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds the v202 GIAP document from the structure returned by XmlUnificadoParser.
        /// Elements read with plain .Value must exist; elements read with ?.Value may be absent and
        /// then write empty tags.
        /// </summary>
        private string ObterXmlEnvioV202(string xmlPadrao)
        {
            try
            {
                // The element properties used below come from this parsed structure; any of them
                // that is null where it is dereferenced without ?. aborts the conversion into the
                // catch.
                XmlUnificadoElements xmlParsed = XmlUnificadoParser.ParserStructure(xmlPadrao, xmlnsHost);
                var codigoCidadePrestador = xmlParsed.ElEndPrestador.Element(XName.Get("Ixvinia_Cidade", xmlnsHost))?.Value;
                var ufPrestador = xmlParsed.ElEndPrestador.Element(XName.Get("Uf", xmlnsHost))?.Value;

                // Ixvinia_LocalPrestacao is required. A missing element throws here, and an empty
                // one is rejected just below.
                var nomeLocalPrestacao = xmlParsed.ElInfDeclaracao.Element(XName.Get("Ixvinia_LocalPrestacao", xmlnsHost)).Value;
                var ufPrestacao = xmlParsed.ElInfDeclaracao.Element(XName.Get("Ixvinia_UF_LocalPrestacao", xmlnsHost))?.Value;
                                
                var codigoCidadeTomador = xmlParsed.ElEndTomador.Element(XName.Get("Ixvinia_Cidade", xmlnsHost))?.Value;
                var ufTomador = xmlParsed.ElEndTomador.Element(XName.Get("Uf", xmlnsHost))?.Value;

                if (string.IsNullOrEmpty(nomeLocalPrestacao))
                    throw new Exception("Não informada a tag Ixvinia_UF_LocalPrestacao necessária para a nova versão!");

                var elIdTomador = xmlParsed.ElTomador.Element(XName.Get("IdentificacaoTomador", xmlnsHost));
                var inscEstTomador = elIdTomador?.Element(XName.Get("Ixvinia_InscricaoEstadual", xmlnsHost))?.Value;

                // Set while writing the customer document: F when a Cpf element exists, J
                // otherwise.
                var tipoDoc = string.Empty;

                var stbRetorno = new StringBuilder();

                stbRetorno.AppendLine("<nfe>");

                stbRetorno.AppendLine("<notaFiscal>");

                stbRetorno.AppendLine("<dadosPrestador>");
                // Day-month-year with dashes, unlike the year-first format used by the other
                // layout.
                stbRetorno.AppendLine($"<dataEmissao>{xmlParsed.DataEmissao:dd-MM-yyyy}</dataEmissao>");
                stbRetorno.AppendLine("<im>" + EscaparXml(_emitente.InscricaoMunicipal) + "</im>");
                // loteRps and numeroRps are the values ProcessarLote later reads back into
                // Sequencia and NumeroRps.
                stbRetorno.AppendLine($"<loteRps>{xmlParsed.NumeroLote}</loteRps>");
                stbRetorno.AppendLine($"<numeroRps>{xmlParsed.NumeroRps}</numeroRps>");
                stbRetorno.AppendLine("</dadosPrestador>");

                stbRetorno.AppendLine("<dadosServico>");
                stbRetorno.AppendLine("<cidade>" + EscaparXml(nomeLocalPrestacao) + "</cidade>");
                // Country is fixed for the service location.
                stbRetorno.AppendLine("<pais>" + "Brasil" + "</pais>");
                stbRetorno.AppendLine("<uf>" + EscaparXml(ufPrestacao) + "</uf>");
                stbRetorno.AppendLine("</dadosServico>");

                // The customer's child tags are written in alphabetical order of tag name.
                stbRetorno.AppendLine("<dadosTomador>");

                // Bairro, Cep and Ixvinia_Cidade are read without a null check, so a customer
                // address without them aborts the conversion.
                stbRetorno.AppendLine("<bairro>" + EscaparXml(xmlParsed.ElEndTomador.Element(XName.Get("Bairro", xmlnsHost)).Value) + "</bairro>");
                stbRetorno.AppendLine("<cep>" + EscaparXml(xmlParsed.ElEndTomador.Element(XName.Get("Cep", xmlnsHost)).Value) + "</cep>");

                stbRetorno.AppendLine("<cidade>" + EscaparXml(xmlParsed.ElEndTomador.Element(XName.Get("Ixvinia_Cidade", xmlnsHost)).Value) + "</cidade>");

                // Complemento is left out entirely when it is missing or empty.
                if (!string.IsNullOrEmpty(xmlParsed.ElEndTomador.Element(XName.Get("Complemento", xmlnsHost))?.Value))
                    stbRetorno.AppendLine("<complemento>" + EscaparXml(xmlParsed.ElEndTomador.Element(XName.Get("Complemento", xmlnsHost))?.Value) + "</complemento>");

                // Cpf wins when present. With neither Cpf nor Cnpj the output is an empty
                // documento tagged J.
                if (xmlParsed.ElCPFCNPJTomador.Element(XName.Get("Cpf", xmlnsHost)) != null)
                {
                    stbRetorno.AppendLine("<documento>" + EscaparXml(xmlParsed.ElCPFCNPJTomador.Element(XName.Get("Cpf", xmlnsHost))?.Value) + "</documento>");
                    tipoDoc = "F";
                }
                else
                {
                    stbRetorno.AppendLine("<documento>" + EscaparXml(xmlParsed.ElCPFCNPJTomador.Element(XName.Get("Cnpj", xmlnsHost))?.Value) + "</documento>");
                    tipoDoc = "J";
                }

                // Email is written only when Contato exists and Email is present and non-empty.
                if (xmlParsed.ElContato != null)
                {
                    if (xmlParsed.ElContato.Element(XName.Get("Email", xmlnsHost)) != null && !string.IsNullOrEmpty(xmlParsed.ElContato.Element(XName.Get("Email", xmlnsHost)).Value))
                        stbRetorno.AppendLine("<email>" + EscaparXml(xmlParsed.ElContato.Element(XName.Get("Email", xmlnsHost)).Value) + "</email>");
                }

                if (!string.IsNullOrEmpty(inscEstTomador))
                    stbRetorno.AppendLine("<ie>" + EscaparXml(inscEstTomador) + "</ie>");

                // The street number must be an integer. "S/N" or "12A" fails to parse and is
                // written as 0.
                int.TryParse(xmlParsed.ElEndTomador.Element(XName.Get("Numero", xmlnsHost))?.Value, out var numero);

                stbRetorno.AppendLine("<logradouro>" + EscaparXml(xmlParsed.ElEndTomador.Element(XName.Get("Endereco", xmlnsHost))?.Value) + "</logradouro>");
                stbRetorno.AppendLine("<nomeTomador>" + EscaparXml(xmlParsed.ElTomador.Element(XName.Get("RazaoSocial", xmlnsHost))?.Value) + "</nomeTomador>");
                stbRetorno.AppendLine($"<numero>{numero}</numero>");
                stbRetorno.AppendLine("<pais>Brasil</pais>");
                stbRetorno.AppendLine("<tipoDoc>" + tipoDoc + "</tipoDoc>");
                stbRetorno.AppendLine("<uf>" + EscaparXml(xmlParsed.ElEndTomador.Element(XName.Get("Uf", xmlnsHost))?.Value) + "</uf>");
                
                stbRetorno.AppendLine("</dadosTomador>");

                // A missing or non-numeric IssRetido leaves 0, which falls into the Nao branch
                // below.
                int.TryParse(xmlParsed.ElServico.Element(XName.Get("IssRetido", xmlnsHost))?.Value, out var issRetido);
                // A missing Aliquota makes the whole ?. chain null, so TryParse fails and aliquota
                // is 0. The dot-to-comma swap makes the parse depend on the current culture: where
                // comma is the decimal separator, "2.5" becomes "2,5" and parses as 2.5.
                decimal.TryParse(xmlParsed.ElValores.Element(XName.Get("Aliquota", xmlnsHost))?.Value.Replace('.', ','), out var aliquota);

                // Three input codes count as withheld and become Sim; every other value, parse
                // failures included, becomes Nao.
                if (issRetido == (int)TipoIssRetido.Retido || issRetido == (int)TipoIssRetido.ICMS || issRetido == (int)TipoIssRetido.RetidoSubstituicaoTributaria)
                    issRetido = (int)TipoIssRetidoNfse.Sim;
                else
                    issRetido = (int)TipoIssRetidoNfse.Nao;

                stbRetorno.AppendLine("<detalheServico>");
                // These Valores children are read without a null check, so each one must be
                // present for the conversion to succeed.
                stbRetorno.AppendLine("<cofins>" + EscaparXml(xmlParsed.ElValores.Element(XName.Get("ValorCofins", xmlnsHost)).Value) + "</cofins>");
                stbRetorno.AppendLine("<csll>" + EscaparXml(xmlParsed.ElValores.Element(XName.Get("ValorCsll", xmlnsHost)).Value) + "</csll>");
                stbRetorno.AppendLine("<inss>" + EscaparXml(xmlParsed.ElValores.Element(XName.Get("ValorInss", xmlnsHost)).Value) + "</inss>");
                stbRetorno.AppendLine("<ir>" + EscaparXml(xmlParsed.ElValores.Element(XName.Get("ValorIr", xmlnsHost)).Value) + "</ir>");
                stbRetorno.AppendLine("<deducaoMaterial>" + EscaparXml(xmlParsed.ElValores.Element(XName.Get("ValorDeducoes", xmlnsHost)).Value) + "</deducaoMaterial>");
                stbRetorno.AppendLine("<descontoIncondicionado>" + EscaparXml(xmlParsed.ElValores.Element(XName.Get("DescontoIncondicionado", xmlnsHost)).Value) + "</descontoIncondicionado>");
                stbRetorno.AppendLine($"<issRetido>{issRetido}</issRetido>");
                stbRetorno.AppendLine("<item>");
                // The item code comes from ItemListaServico.
                stbRetorno.AppendLine("<codigo>" + EscaparXml(xmlParsed.ElServico.Element(XName.Get("ItemListaServico", xmlnsHost))?.Value) + "</codigo>");
                
                var codigoCnae = xmlParsed.ElServico.Element(XName.Get("CodigoCnae", xmlnsHost))?.Value;
                // The cnae tag is omitted when the code is empty or exactly "0".
                if(!string.IsNullOrEmpty(codigoCnae) && !codigoCnae.Equals("0", StringComparison.OrdinalIgnoreCase))
                    stbRetorno.AppendLine("<cnae>" + EscaparXml(codigoCnae) + "</cnae>");

                stbRetorno.AppendLine("<nbs>" + EscaparXml(xmlParsed.ElServico.Element(XName.Get("CodigoNbs", xmlnsHost))?.Value) + "</nbs>");
                stbRetorno.AppendLine("<descricao>" + EscaparXml(xmlParsed.ElServico.Element(XName.Get("Discriminacao", xmlnsHost))?.Value) + "</descricao>");
                // Written with invariant culture and two decimals, so 5 becomes "5.00" and a
                // failed parse becomes "0.00".
                stbRetorno.AppendLine("<aliquota>" + aliquota.ToString("0.00", CultureInfo.InvariantCulture) + "</aliquota>");
                stbRetorno.AppendLine("<valor>" + EscaparXml(xmlParsed.ElServico.Element(XName.Get("Ixvinia_ValorLiquidoNfse", xmlnsHost))?.Value) + "</valor>");
                stbRetorno.AppendLine("</item>");

                // codigoObra appears only when a ConstrucaoCivil element exists and its CodigoObra
                // is non-empty.
                if (xmlParsed.ElConstrucaoCivil != null)
                {
                    var codObra = xmlParsed.ElConstrucaoCivil.Element(XName.Get("CodigoObra", xmlnsHost))?.Value;
                    if(!string.IsNullOrEmpty(codObra))
                        stbRetorno.AppendLine("<codigoObra>" + EscaparXml(codObra) + "</codigoObra>");
                }

                stbRetorno.AppendLine("<obs>" + EscaparXml(xmlParsed.ElServico.Element(XName.Get("Ixvinia_Observacoes", xmlnsHost))?.Value) + "</obs>");
                stbRetorno.AppendLine("<pisPasep>" + EscaparXml(xmlParsed.ElValores.Element(XName.Get("ValorPis", xmlnsHost)).Value) + "</pisPasep>");
                    
                stbRetorno.AppendLine("</detalheServico>");

                stbRetorno.AppendLine("</notaFiscal>");

                stbRetorno.AppendLine("</nfe>");

                return stbRetorno.ToString();
            }
            catch (Exception ex)
            {
                // Any failure above, including missing required elements, is reported with this
                // v202 prefix followed by the original message.
                throw new Exception("Não foi possível gerar xml envio padrão GIAP - Versão 2.02: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes the ABRASF-style Servico block for the non-v202 layout. Missing children give
        /// empty tags, but a null elServico or elValores throws.
        /// </summary>
        internal static string ObterServico(XElement elServico, XElement elValores)
        {
            StringBuilder stbRetorno = new StringBuilder();

            stbRetorno.AppendLine("<Servico>");

            stbRetorno.AppendLine("<Valores>");
            stbRetorno.AppendLine("<ValorServicos>" + EscaparXml(elValores.Element(XName.Get("ValorServicos", xmlnsHost))?.Value) + "</ValorServicos>");
            stbRetorno.AppendLine("<ValorDeducoes>" + EscaparXml(elValores.Element(XName.Get("ValorDeducoes", xmlnsHost))?.Value) + "</ValorDeducoes>");
            stbRetorno.AppendLine("<ValorPis>" + EscaparXml(elValores.Element(XName.Get("ValorPis", xmlnsHost))?.Value) + "</ValorPis>");
            stbRetorno.AppendLine("<ValorCofins>" + EscaparXml(elValores.Element(XName.Get("ValorCofins", xmlnsHost))?.Value) + "</ValorCofins>");
            stbRetorno.AppendLine("<ValorInss>" + EscaparXml(elValores.Element(XName.Get("ValorInss", xmlnsHost))?.Value) + "</ValorInss>");
            stbRetorno.AppendLine("<ValorIr>" + EscaparXml(elValores.Element(XName.Get("ValorIr", xmlnsHost))?.Value) + "</ValorIr>");
            stbRetorno.AppendLine("<ValorCsll>" + EscaparXml(elValores.Element(XName.Get("ValorCsll", xmlnsHost))?.Value) + "</ValorCsll>");
            // IssRetido is copied as raw text here, without the Sim/Nao mapping applied in the
            // v202 layout.
            stbRetorno.AppendLine("<IssRetido>" + EscaparXml(elServico.Element(XName.Get("IssRetido", xmlnsHost))?.Value) + "</IssRetido>");
            stbRetorno.AppendLine("<ValorIss>" + EscaparXml(elValores.Element(XName.Get("ValorIss", xmlnsHost))?.Value) + "</ValorIss>");
            stbRetorno.AppendLine("<Aliquota>" + EscaparXml(elValores.Element(XName.Get("Aliquota", xmlnsHost))?.Value) + "</Aliquota>");
            stbRetorno.AppendLine("</Valores>");

            stbRetorno.AppendLine("<ItemListaServico>" + EscaparXml(elServico.Element(XName.Get("ItemListaServico", xmlnsHost))?.Value) + "</ItemListaServico>");
            stbRetorno.AppendLine("<CodigoTributacaoMunicipio>" + EscaparXml(elServico.Element(XName.Get("CodigoTributacaoMunicipio", xmlnsHost))?.Value) + "</CodigoTributacaoMunicipio>");
            stbRetorno.AppendLine("<Discriminacao>" + EscaparXml(elServico.Element(XName.Get("Discriminacao", xmlnsHost))?.Value) + "</Discriminacao>");
            stbRetorno.AppendLine("<CodigoMunicipio>" + EscaparXml(elServico.Element(XName.Get("CodigoMunicipio", xmlnsHost))?.Value) + "</CodigoMunicipio>");

            // Uf is always written empty.
            stbRetorno.AppendLine("<Uf/>");
            stbRetorno.AppendLine("</Servico>");

            return stbRetorno.ToString();
        }

        /// <summary>
        /// Writes the Tomador block for the non-v202 layout. IdentificacaoTomador, its CpfCnpj and
        /// Endereco must exist, because they are dereferenced without checks; Contato is optional.
        /// </summary>
        internal static string ObterTomador(XElement elTomador)
        {
            var elIdTomador = elTomador.Element(XName.Get("IdentificacaoTomador", xmlnsHost));
            var elEndTomador = elTomador.Element(XName.Get("Endereco", xmlnsHost));
            var elContato = elTomador.Element(XName.Get("Contato", xmlnsHost));

            var elCPFCNPJTomador = elIdTomador.Element(XName.Get("CpfCnpj", xmlnsHost));
            var cpfTomador = elCPFCNPJTomador.Element(XName.Get("Cpf", xmlnsHost));
            var cnpjTomador = elCPFCNPJTomador.Element(XName.Get("Cnpj", xmlnsHost));
            var inscMunTomador = elIdTomador.Element(XName.Get("InscricaoMunicipal", xmlnsHost))?.Value;

            var stbRetorno = new StringBuilder();

            stbRetorno.AppendLine("<Tomador>");

            stbRetorno.AppendLine("<IdentificacaoTomador>");
            stbRetorno.AppendLine("<CpfCnpj>");
            // Cpf is preferred; without it a Cnpj tag is written, empty if Cnpj is also missing.
            if (cpfTomador != null)
                stbRetorno.AppendLine("<Cpf>" + EscaparXml(cpfTomador?.Value) + "</Cpf>");
            else
                stbRetorno.AppendLine("<Cnpj>" + EscaparXml(cnpjTomador?.Value) + "</Cnpj>");

            stbRetorno.AppendLine("</CpfCnpj>");
            stbRetorno.AppendLine("</IdentificacaoTomador>");

            stbRetorno.AppendLine("<RazaoSocial>" + EscaparXml(elTomador.Element(XName.Get("RazaoSocial", xmlnsHost))?.Value) + "</RazaoSocial>");

            stbRetorno.AppendLine("<Endereco>");
            stbRetorno.AppendLine("<Endereco>" + EscaparXml(elEndTomador.Element(XName.Get("Endereco", xmlnsHost))?.Value) + "</Endereco>");
            stbRetorno.AppendLine("<Numero>" + EscaparXml(elEndTomador.Element(XName.Get("Numero", xmlnsHost))?.Value) + "</Numero>");

            // Complemento is omitted when missing or empty, unlike the other address fields, which
            // always produce tags.
            if (!string.IsNullOrEmpty(elEndTomador.Element(XName.Get("Complemento", xmlnsHost))?.Value))
                stbRetorno.AppendLine("<Complemento>" + EscaparXml(elEndTomador.Element(XName.Get("Complemento", xmlnsHost))?.Value) + "</Complemento>");

            stbRetorno.AppendLine("<Bairro>" + EscaparXml(elEndTomador.Element(XName.Get("Bairro", xmlnsHost))?.Value) + "</Bairro>");
            stbRetorno.AppendLine("<CodigoMunicipio>" + EscaparXml(elEndTomador.Element(XName.Get("CodigoMunicipio", xmlnsHost))?.Value) + "</CodigoMunicipio>");
            stbRetorno.AppendLine("<Uf>" + EscaparXml(elEndTomador.Element(XName.Get("Uf", xmlnsHost))?.Value) + "</Uf>");
            stbRetorno.AppendLine("<Cep>" + EscaparXml(elEndTomador.Element(XName.Get("Cep", xmlnsHost))?.Value) + "</Cep>");
            stbRetorno.AppendLine("</Endereco>");

            // The Contato block appears only when Telefone or Email exists; an element that exists
            // but is empty still writes an empty tag.
            if (elContato != null)
            {
                XElement telefone = elContato.Element(XName.Get("Telefone", xmlnsHost));
                XElement email = elContato.Element(XName.Get("Email", xmlnsHost));

                if (telefone != null || email != null)
                {
                    stbRetorno.AppendLine("<Contato>");
                    if (telefone != null)
                        stbRetorno.AppendLine("<Telefone>" + EscaparXml(telefone?.Value) + "</Telefone>");

                    if (email != null)
                        stbRetorno.AppendLine("<Email>" + EscaparXml(email?.Value) + "</Email>");

                    stbRetorno.AppendLine("</Contato>");
                }
            }

            stbRetorno.AppendLine("</Tomador>");

            return stbRetorno.ToString();
        }

        /// <summary>
        /// Escapes the five XML special characters with SecurityElement.Escape, e.g. "A&amp;B"
        /// becomes "A&amp;amp;B". Null stays null, which callers turn into empty tag content.
        /// </summary>
        private static string EscaparXml(string valor)
        {
            return valor == null ? null : SecurityElement.Escape(valor);
        }

    }
}
