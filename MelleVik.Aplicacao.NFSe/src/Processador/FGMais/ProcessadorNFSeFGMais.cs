/*
 * Converts a standard NFSe XML, whose elements sit in the host namespace under EnviarLoteRpsEnvio,
 * into a flat EnvNfe string of fixed tags in no namespace, and wraps an already converted XML into
 * a lot holding one note. SetConfiguracao must run first: ObterLote copies the stored emitter,
 * certificate and web service onto the lot, and both the lot step and the conversion read the
 * emitter's Id or CNPJ. The RPS Numero that the conversion writes to ctr is what ObterLote later
 * reads back as the lot's Sequencia. One LoteNFSe instance lives in the processor and is filled
 * and returned by every ObterLote call.
 */
using System;
using System.Linq;
using System.Security;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Linq;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using MelleVik.Modelo.Repositorios;
using MelleVik.Modelo.Tools;

namespace MelleVik.Aplicacao.NFSe.Processador.FGMais
{
    /// <summary>
    /// Holds the configuration passed to SetConfiguracao and the one lot that ObterLote fills; the
    /// conversion methods read only _emitente from that state.
    /// </summary>
    public class ProcessadorNFSeFGMais : IProcessadorLoteNFSe
    {
        private readonly TipoProcessamento _tipoProcesamento;
        /// <summary>
        /// Created once with the processor and never replaced, so a second ObterLote call
        /// overwrites its fields and calls IncluirNotaFiscalServico on the same object again
        /// instead of starting a fresh lot.
        /// </summary>
        private readonly LoteNFSe _loteAProcessar = new LoteNFSe();
        private string _xmlLote;
        private string _mensagemErro;
        private Emitente _emitente;
        private X509Certificate2 _certificateX509;
        private Certificado _certificado;
        private IRepositorioLoteNFSe _repoLoteNFse;
        private WebServiceNFSe _webService;

        /// <summary>
        /// Every lookup in the standard XML qualifies names with this namespace; an element in no
        /// namespace or in another one is not matched and reads as missing.
        /// </summary>
        private const string xmlnsHost = "http://www.ixvinia.com.br/HostNFe";

        public ProcessadorNFSeFGMais(TipoProcessamento tipoProcessamento)
        {
            _tipoProcesamento = tipoProcessamento;
        }

        /// <summary>
        /// Copies configuration onto the lot before parsing. If SetConfiguracao was not called,
        /// null values are copied, and reading _emitente.Id in ProcessarLote throws, which reaches
        /// the caller as "Não foi possível gerar o Lote".
        /// </summary>
        public LoteNFSe ObterLote(string xmlLote)
        {
            _loteAProcessar.Emitente = _emitente;
            _loteAProcessar.Certificado = _certificado;
            _loteAProcessar.WebService = _webService;
            _xmlLote = xmlLote;

            return ProcessarLote();
        }

        /// <summary>
        /// Only stores references and checks nothing, so a null argument fails later, where that
        /// field is first read.
        /// </summary>
        public void SetConfiguracao(Emitente emitente, Certificado certificado, X509Certificate2 certificateX509, IRepositorioLoteNFSe repoLoteNFse, WebServiceNFSe webService, string xmlAdicional)
        {
            _emitente = emitente;
            _certificado = certificado;
            _certificateX509 = certificateX509;
            _repoLoteNFse = repoLoteNFse;
            _webService = webService;
        }

        /// <summary>
        /// Expects the converted EnvNfe XML, not the standard one. It reads the root's ctr child as
        /// the lot sequence and keeps the whole string both as the lot's generated XML and as the
        /// XML of its only note.
        /// </summary>
        private LoteNFSe ProcessarLote()
        {
            try
            {
                XDocument xmlGeraLoteRps = XDocument.Parse(_xmlLote);
                XElement xmlRoot = xmlGeraLoteRps.Root;

                if (xmlRoot != null)
                {
                    // ctr is looked up without a namespace, matching the unqualified tags that
                    // ObterXmlEspecifico writes. A missing ctr gives null, and
                    // Convert.ToInt32(null) yields 0; text such as "12A" throws FormatException,
                    // which the general handler below catches. Example: <ctr>15</ctr> gives
                    // Sequencia 15.
                    string controleEnvio = xmlRoot.Element("ctr")?.Value;
                    _loteAProcessar.Sequencia = Convert.ToInt32(controleEnvio);
                }

                // The RPS number is 0 and the series is empty whatever the XML holds; the emitter
                // id comes from the configured emitter.
                var notaAProcessar = new NotaFiscalServico
                {
                    NumeroRps = 0,
                    Serie = "",
                    NotaXml = _xmlLote,
                    IdEmitente = _emitente.Id
                };

                // Set to Criado on every call, replacing any earlier status of the shared lot.
                _loteAProcessar.StatusLote = StatusLote.Criado;

                _loteAProcessar.SetXmlLoteGerado(_xmlLote);
                notaAProcessar.Lote = _loteAProcessar;
                _loteAProcessar.IncluirNotaFiscalServico(notaAProcessar);
                
                return _loteAProcessar;
            }
            catch (XmlException ex)
            {
                // Only a parse failure gets this prefix. Both handlers rethrow a new Exception
                // that carries only the original message text.
                throw new Exception("Erro ao obter Lote: " + ex.Message);
            }
            catch (Exception ex)
            {
                throw new Exception("Não foi possível gerar o Lote: " + ex.Message);
            }
        }

        /// <summary>
        /// Both public transforms share one conversion, so a lot request and a single-note request
        /// must arrive in the same standard layout.
        /// </summary>
        public string TransformarXmlGerarNFSePadraoEmXmlEspecifico(string xmlPadrao)
        {
            return ObterXmlEspecifico(xmlPadrao);
        }
        public string TransformarXmlLotePadraoEmXmlEspecifico(string xmlPadrao)
        {
            return ObterXmlEspecifico(xmlPadrao);
        }
        /// <summary>
        /// Only the four outer elements are checked with a message. Ixvinia_Identificacao, Rps,
        /// IdentificacaoRps, Servico, Valores, ItemListaServico, Aliquota, DataEmissao and
        /// TomadorServico must also exist, or the null dereference reaches the catch with the
        /// runtime's message. Tags are written in one fixed sequence, and every slot is emitted
        /// even when it is empty.
        /// </summary>
        private string ObterXmlEspecifico(string xmlPadrao)
        {
            #region Variáveis auxiliares
            // Filled by decimal.TryParse with the current culture. A missing or unparsable value
            // leaves 0, and that tax's base, rate and value are then sent as 0.00.
            decimal totalPISTomador;
            decimal totalCOFINSTomador;
            decimal totalINSSTomador;
            decimal totalIRTomador;
            decimal totalCSLLTomador;
            #endregion

            try
            {
                #region Variáveis
                // Malformed XML throws XmlException here, and the catch at the end rethrows it as
                // a plain Exception with the same message.
                XDocument xmlEnvio = XDocument.Parse(xmlPadrao);

                XElement xmlRoot = xmlEnvio.Root;
                XElement identificacao = xmlRoot.Element(XName.Get("Ixvinia_Identificacao", xmlnsHost));
                // Each lookup descends one level, so the expected path is root,
                // EnviarLoteRpsEnvio, LoteRps, ListaRps, InfDeclaracaoPrestacaoServico. Element
                // returns only the first match, so when ListaRps holds several declarations only
                // the first is converted.
                XElement EnviarLoteRpsEnvio = xmlRoot.Element(XName.Get("EnviarLoteRpsEnvio", xmlnsHost)) ?? throw new Exception("Não foi possível obter o elemento EnviarLoteRpsEnvio do Xml padrão!");
                XElement LoteRps = EnviarLoteRpsEnvio.Element(XName.Get("LoteRps", xmlnsHost)) ?? throw new Exception("Não foi possível obter o elemento LoteRps do Xml padrão!");
                XElement ListaRps = LoteRps.Element(XName.Get("ListaRps", xmlnsHost)) ?? throw new Exception("Não foi possível obter o elemento ListaRps do Xml padrão!");
                XElement InfDeclaracaoPrestacaoServico = ListaRps.Element(XName.Get("InfDeclaracaoPrestacaoServico", xmlnsHost)) ?? throw new Exception("Não foi possível obter o elemento InfDeclaracaoPrestacaoServico do Xml padrão!");
                XElement Rps = InfDeclaracaoPrestacaoServico.Element(XName.Get("Rps", xmlnsHost));
                XElement IdentificacaoRps = Rps.Element(XName.Get("IdentificacaoRps", xmlnsHost));
                XElement Servico = InfDeclaracaoPrestacaoServico.Element(XName.Get("Servico", xmlnsHost));
                XElement Valores = Servico.Element(XName.Get("Valores", xmlnsHost));
                XElement ItemListaServico = Servico.Element(XName.Get("ItemListaServico", xmlnsHost));
                XElement Aliquota = Valores.Element(XName.Get("Aliquota", xmlnsHost));
                // Optional. When it is absent, valtrib and every base for a tax above zero are
                // written as empty tags, because EscaparXml passes null through and concatenation
                // turns the null into an empty string.
                XElement BaseCalculo = Servico.Element(XName.Get("Ixvinia_BaseCalculo", xmlnsHost));

                string discriminacao = Servico.Element(XName.Get("Discriminacao", xmlnsHost))?.Value;
                string aliqPIS = Valores.Element(XName.Get("Ixvinia_AliqPis", xmlnsHost))?.Value;
                string valorPIS = Valores.Element(XName.Get("ValorPis", xmlnsHost))?.Value;
                string aliqCOFINS = Valores.Element(XName.Get("Ixvinia_AliqCofins", xmlnsHost))?.Value;
                string valorCOFINS = Valores.Element(XName.Get("ValorCofins", xmlnsHost))?.Value;
                string aliqINSS = Valores.Element(XName.Get("Ixvinia_AliqInss", xmlnsHost))?.Value;
                string valorINSS = Valores.Element(XName.Get("ValorInss", xmlnsHost))?.Value;
                string aliqIR = Valores.Element(XName.Get("Ixvinia_AliqIr", xmlnsHost))?.Value;
                string valorIR = Valores.Element(XName.Get("ValorIr", xmlnsHost))?.Value;
                string aliqCSLL = Valores.Element(XName.Get("Ixvinia_AliqCsll", xmlnsHost))?.Value;
                string valorCSLL = Valores.Element(XName.Get("ValorCsll", xmlnsHost))?.Value;
                // Compared with exactly "1" further down. Any other text, including "true", leaves
                // the iteser1, alqser1 and valser1 slots empty.
                string simplesNacional = InfDeclaracaoPrestacaoServico.Element(XName.Get("OptanteSimplesNacional", xmlnsHost))?.Value;
                decimal.TryParse(valorPIS, out totalPISTomador);
                decimal.TryParse(valorCOFINS, out totalCOFINSTomador);
                decimal.TryParse(valorINSS, out totalINSSTomador);
                decimal.TryParse(valorIR, out totalIRTomador);
                decimal.TryParse(valorCSLL, out totalCSLLTomador);

                XElement cobranca = InfDeclaracaoPrestacaoServico.Element(XName.Get("Ixvinia_Cobranca", xmlnsHost));
                XElement dataEmissaoNfse = Rps.Element(XName.Get("DataEmissao", xmlnsHost));
                // Parsed with the current culture. A failed parse leaves DateTime.MinValue, so dat
                // is still written and shows that minimum date; the conversion does not stop.
                DateTime.TryParse(dataEmissaoNfse.Value, out DateTime dataEmissao);

                XElement TomadorServico = InfDeclaracaoPrestacaoServico.Element(XName.Get("TomadorServico", xmlnsHost));
                string numeroLote = LoteRps.Element(XName.Get("NumeroLote", xmlnsHost))?.Value;
                // This RPS number becomes ctr, which ObterLote later turns into the lot Sequencia.
                // A non-numeric value is accepted here but makes ObterLote throw.
                string controleEnvio = IdentificacaoRps.Element(XName.Get("Numero", xmlnsHost))?.Value;
                string ibgeCidade = identificacao.Element(XName.Get("Ixvinia_IbgePrestador", xmlnsHost))?.Value;
                string usuarioAcesso = identificacao.Element(XName.Get("Ixvinia_UsuarioAcesso", xmlnsHost))?.Value;
                string senhaAcesso = identificacao.Element(XName.Get("Ixvinia_SenhaAcesso", xmlnsHost))?.Value;

                // Empty strings count as missing, and the check runs before any output is built.
                if (string.IsNullOrEmpty(usuarioAcesso) || string.IsNullOrEmpty(senhaAcesso))
                    throw new Exception("Informar usuário e/ou senha de acesso pra envio da NFSe Padrão FGMais");
                
                string cnpjPrefeitura = string.Empty;
                // prf is filled only for this one IBGE code, with a fixed CNPJ written without
                // escaping; any other code, or none, writes an empty prf.
                if (!string.IsNullOrEmpty(ibgeCidade) && ibgeCidade.Equals("3539509"))
                    cnpjPrefeitura = "45.370.707/0001-28";
                // Reads the configured emitter, so a conversion run before SetConfiguracao fails
                // here with a null reference.
                string cnpj = MelleVik.Modelo.Tools.Utils.FormatarCNPJ(_emitente.CNPJ);

                // Tags are built as text, so element order is exactly the order of the appends
                // below. Most tags end with a line break, but a tag written with Append shares a
                // line with the tag that follows it.
                StringBuilder xmlEspecifico = new StringBuilder();
                #endregion

                #region Xml envio FGMais

                xmlEspecifico.AppendLine("<EnvNfe>");
                // SecurityElement.Escape replaces &, <, >, the quote and the apostrophe with
                // entities, so text such as "A&B" is sent as A&amp;B.
                xmlEspecifico.AppendLine("<usuario>" + EscaparXml(usuarioAcesso) + "</usuario>");
                xmlEspecifico.AppendLine("<pass>" + EscaparXml(senhaAcesso) + "</pass>");
                xmlEspecifico.AppendLine("<prf>" + cnpjPrefeitura + "</prf>");
                xmlEspecifico.AppendLine("<usr>" + EscaparXml(cnpj) + "</usr>");
                xmlEspecifico.AppendLine("<ctr>" + EscaparXml(controleEnvio) + "</ctr>");
                // The tomador tags go between ctr and dat. A missing required tomador child throws
                // inside ObterTomador and reaches the catch below.
                xmlEspecifico.Append(ProcessadorNFSeFGMais.ObterTomador(TomadorServico));
                // The '/' in this custom format is the current culture's date separator.
                xmlEspecifico.Append($"<dat>{dataEmissao:dd/MM/yyyy}</dat>");

                // Without Ixvinia_Cobranca no f-tags are written at all. With it, exactly six
                // instalment slots f1..f6 always follow.
                if (cobranca != null)
                {
                    // Counts the slots written so far. After the loop it holds the number of
                    // titles used, at most six.
                    int nFatura = 0;
                    // Each child of Ixvinia_Cobranca is one title, taken in document order, and a
                    // seventh or later title is dropped. Example: 8 titles fill f1..f6 from the
                    // first six.
                    foreach (XElement nodoTitulo in cobranca.Elements())
                    {
                        nFatura++;
                        xmlEspecifico.AppendLine($"<f{nFatura}n>{EscaparXml(nodoTitulo.Element(XName.Get("Ixvinia_NumTitulo", xmlnsHost))?.Value)}</f{nFatura}n>");
                        xmlEspecifico.AppendLine($"<f{nFatura}d>{EscaparXml(nodoTitulo.Element(XName.Get("Ixvinia_Vencimento", xmlnsHost))?.Value)}</f{nFatura}d>");
                        xmlEspecifico.AppendLine($"<f{nFatura}v>{EscaparXml(nodoTitulo.Element(XName.Get("Ixvinia_Valor", xmlnsHost))?.Value)}</f{nFatura}v>");

                        if (nFatura == 6)
                        {
                            break;
                        }
                    }
                    // Pads the remaining slots with empty n, d and v tags. Example: two titles
                    // fill f1 and f2, and f3 to f6 are then written empty.
                    if (nFatura < 6)
                    {
                        while (nFatura < 6)
                        {
                            nFatura++;
                            xmlEspecifico.AppendLine($"<f{nFatura}n></f{nFatura}n>");
                            xmlEspecifico.AppendLine($"<f{nFatura}d></f{nFatura}d>");
                            xmlEspecifico.AppendLine($"<f{nFatura}v></f{nFatura}v>");
                        }
                    }
                }

                // XElement.Value joins all descendant text. Item 1, rate 1 and value 1 carry the
                // only service line: slots 2 and 3 are written empty here, and slots 4 to 8 after
                // the tax block.
                xmlEspecifico.AppendLine("<item1>" + EscaparXml(ItemListaServico.Value) + "</item1>");
                xmlEspecifico.AppendLine("<item2></item2>");
                xmlEspecifico.AppendLine("<item3></item3>");
                xmlEspecifico.AppendLine("<aliq1>" + EscaparXml(Aliquota.Value) + "</aliq1>");
                xmlEspecifico.AppendLine("<aliq2></aliq2>");
                xmlEspecifico.AppendLine("<aliq3></aliq3>");
                xmlEspecifico.AppendLine("<val1>" + EscaparXml(Valores.Element(XName.Get("ValorServicos", xmlnsHost))?.Value) + "</val1>");
                xmlEspecifico.AppendLine("<val2></val2>");
                xmlEspecifico.AppendLine("<val3></val3>");
                // loc is always the fixed text 0000.
                xmlEspecifico.AppendLine("<loc>0000</loc>");
                // SIM only when IssRetido is exactly "1"; a missing element or any other value,
                // such as "2", gives NAO.
                string isRetido = "NAO";
                if ((Servico.Element(XName.Get("IssRetido", xmlnsHost))?.Value) == "1")
                    isRetido = "SIM";
                xmlEspecifico.AppendLine("<ret>" + isRetido + "</ret>");
                xmlEspecifico.AppendLine("<txt>" + EscaparXml(discriminacao) + "</txt>");
                // The net value is read from Servico, not from Valores as the other amounts are; a
                // missing element gives an empty tag.
                xmlEspecifico.AppendLine("<val>" + EscaparXml(Servico.Element(XName.Get("Ixvinia_ValorLiquidoNfse", xmlnsHost))?.Value) + "</val>");
                xmlEspecifico.AppendLine("<valtrib>" + EscaparXml(BaseCalculo?.Value) + "</valtrib>");
                xmlEspecifico.AppendLine("<iss>" + EscaparXml(Valores.Element(XName.Get("ValorIss", xmlnsHost))?.Value) + "</iss>");
                xmlEspecifico.AppendLine("<issret>" + EscaparXml(Servico.Element(XName.Get("Ixvinia_ValorIssRetido", xmlnsHost))?.Value) + "</issret>");
                xmlEspecifico.AppendLine("<desci>" + EscaparXml(Valores.Element(XName.Get("DescontoIncondicionado", xmlnsHost))?.Value) + "</desci>");
                xmlEspecifico.AppendLine("<desco>" + EscaparXml(Valores.Element(XName.Get("DescontoCondicionado", xmlnsHost))?.Value) + "</desco>");

                // For each of INSS, IR, CSLL, PIS and COFINS, the base, rate and value are sent
                // only when that tax's parsed value is above zero, and all five use
                // Ixvinia_BaseCalculo as the base. Example: ValorIr 15.00 with base 1000.00 gives
                // birrf 1000.00, airrf from Ixvinia_AliqIr and irrf 15.00, while a zero ValorPis
                // sends bpis, apis and pis as 0.00.
                if (totalINSSTomador > decimal.Zero)
                    xmlEspecifico.AppendLine("<binss>" + EscaparXml(BaseCalculo?.Value) + "</binss>");
                else
                    xmlEspecifico.AppendLine("<binss>0.00</binss>");
                if (totalIRTomador > decimal.Zero)
                    xmlEspecifico.AppendLine("<birrf>" + EscaparXml(BaseCalculo?.Value) + "</birrf>");//BC_IR
                else
                    xmlEspecifico.AppendLine("<birrf>0.00</birrf>");
                if (totalCSLLTomador > decimal.Zero)
                    xmlEspecifico.AppendLine("<bcsll>" + EscaparXml(BaseCalculo?.Value) + "</bcsll>");
                else
                    xmlEspecifico.AppendLine("<bcsll>0.00</bcsll>");
                if (totalPISTomador > decimal.Zero)
                    xmlEspecifico.AppendLine("<bpis>" + EscaparXml(BaseCalculo?.Value) + "</bpis>");
                else
                    xmlEspecifico.AppendLine("<bpis>0.00</bpis>");
                if (totalCOFINSTomador > decimal.Zero)
                    xmlEspecifico.AppendLine("<bcofins>" + EscaparXml(BaseCalculo?.Value) + "</bcofins>");
                else
                    xmlEspecifico.AppendLine("<bcofins>0.00</bcofins>");

                // Rates follow all five bases, and values follow all five rates, each group in the
                // order INSS, IR, CSLL, PIS, COFINS. The original text is sent, not the parsed
                // decimal, so the input's number formatting reaches the output.
                if (totalINSSTomador > decimal.Zero)
                    xmlEspecifico.AppendLine("<ainss>" + EscaparXml(aliqINSS) + "</ainss>");
                else
                    xmlEspecifico.AppendLine("<ainss>0.00</ainss>");
                if (totalIRTomador > decimal.Zero)
                    xmlEspecifico.AppendLine("<airrf>" + EscaparXml(aliqIR) + "</airrf>");
                else
                    xmlEspecifico.AppendLine("<airrf>0.00</airrf>");
                if (totalCSLLTomador > decimal.Zero)
                    xmlEspecifico.AppendLine("<acsll>" + EscaparXml(aliqCSLL) + "</acsll>");
                else
                    xmlEspecifico.AppendLine("<acsll>0.00</acsll>");
                if (totalPISTomador > decimal.Zero)
                    xmlEspecifico.AppendLine("<apis>" + EscaparXml(aliqPIS) + "</apis>");
                else
                    xmlEspecifico.AppendLine("<apis>0.00</apis>");
                if (totalCOFINSTomador > decimal.Zero)
                    xmlEspecifico.AppendLine("<acofins>" + EscaparXml(aliqCOFINS) + "</acofins>");
                else
                    xmlEspecifico.AppendLine("<acofins>0.00</acofins>");

                if (totalINSSTomador > decimal.Zero)
                    xmlEspecifico.AppendLine("<inss>" + EscaparXml(valorINSS) + "</inss>");
                else
                    xmlEspecifico.AppendLine("<inss>0.00</inss>");
                if (totalIRTomador > decimal.Zero)
                    xmlEspecifico.AppendLine("<irrf>" + EscaparXml(valorIR) + "</irrf>");
                else
                    xmlEspecifico.AppendLine("<irrf>0.00</irrf>");
                if (totalCSLLTomador > decimal.Zero)
                    xmlEspecifico.AppendLine("<csll>" + EscaparXml(valorCSLL) + "</csll>");
                else
                    xmlEspecifico.AppendLine("<csll>0.00</csll>");
                if (totalPISTomador > decimal.Zero)
                    xmlEspecifico.AppendLine("<pis>" + EscaparXml(valorPIS) + "</pis>");
                else
                    xmlEspecifico.AppendLine("<pis>0.00</pis>");
                if (totalCOFINSTomador > decimal.Zero)
                    xmlEspecifico.AppendLine("<cofins>" + EscaparXml(valorCOFINS) + "</cofins>");
                else
                    xmlEspecifico.AppendLine("<cofins>0.00</cofins>");

                // Service line slots 4 to 8 are always sent empty.
                xmlEspecifico.AppendLine("<item4></item4>");
                xmlEspecifico.AppendLine("<item5></item5>");
                xmlEspecifico.AppendLine("<item6></item6>");
                xmlEspecifico.AppendLine("<item7></item7>");
                xmlEspecifico.AppendLine("<item8></item8>");
                xmlEspecifico.AppendLine("<aliq4></aliq4>");
                xmlEspecifico.AppendLine("<aliq5></aliq5>");
                xmlEspecifico.AppendLine("<aliq6></aliq6>");
                xmlEspecifico.AppendLine("<aliq7></aliq7>");
                xmlEspecifico.AppendLine("<aliq8></aliq8>");
                xmlEspecifico.AppendLine("<val4></val4>");
                xmlEspecifico.AppendLine("<val5></val5>");
                xmlEspecifico.AppendLine("<val6></val6>");
                xmlEspecifico.AppendLine("<val7></val7>");
                xmlEspecifico.AppendLine("<val8></val8>");

                //Cálculo de item de serviço para simples nacional
                if (simplesNacional == "1")
                    xmlEspecifico.AppendLine("<iteser1>" + EscaparXml(ItemListaServico.Value) + "</iteser1>");
                else
                    xmlEspecifico.AppendLine("<iteser1></iteser1>");
                // Only slot 1 of the iteser, alqser and valser groups can carry data. It copies
                // the item, the rate and ValorServicos when OptanteSimplesNacional is "1"; slots 2
                // to 8 are always empty.
                xmlEspecifico.AppendLine("<iteser2></iteser2>");
                xmlEspecifico.AppendLine("<iteser3></iteser3>");
                xmlEspecifico.AppendLine("<iteser4></iteser4>");
                xmlEspecifico.AppendLine("<iteser5></iteser5>");
                xmlEspecifico.AppendLine("<iteser6></iteser6>");
                xmlEspecifico.AppendLine("<iteser7></iteser7>");
                xmlEspecifico.AppendLine("<iteser8></iteser8>");
                if (simplesNacional == "1")
                    xmlEspecifico.AppendLine("<alqser1>" + EscaparXml(Aliquota.Value) + "</alqser1>");
                else
                    xmlEspecifico.AppendLine("<alqser1></alqser1>");
                xmlEspecifico.AppendLine("<alqser2></alqser2>");
                xmlEspecifico.AppendLine("<alqser3></alqser3>");
                xmlEspecifico.AppendLine("<alqser4></alqser4>");
                xmlEspecifico.AppendLine("<alqser5></alqser5>");
                xmlEspecifico.AppendLine("<alqser6></alqser6>");
                xmlEspecifico.AppendLine("<alqser7></alqser7>");
                xmlEspecifico.AppendLine("<alqser8></alqser8>");
                if (simplesNacional == "1")
                    xmlEspecifico.AppendLine("<valser1>" + EscaparXml(Valores.Element(XName.Get("ValorServicos", xmlnsHost))?.Value) + "</valser1>");
                else
                    xmlEspecifico.AppendLine("<valser1></valser1>");
                xmlEspecifico.AppendLine("<valser2></valser2>");
                xmlEspecifico.AppendLine("<valser3></valser3>");
                xmlEspecifico.AppendLine("<valser4></valser4>");
                xmlEspecifico.AppendLine("<valser5></valser5>");
                xmlEspecifico.AppendLine("<valser6></valser6>");
                xmlEspecifico.AppendLine("<valser7></valser7>");
                xmlEspecifico.AppendLine("<valser8></valser8>");
                xmlEspecifico.AppendLine("<paisest></paisest>"); //O campo PAÍS está reservado para futuro. (informar sempre vazio)
                xmlEspecifico.AppendLine("</EnvNfe>");
                #endregion

                // The result is a bare element with no XML declaration and a trailing line break.
                return xmlEspecifico.ToString();
            }
            catch (Exception ex)
            {
                // Every failure is rethrown as a plain Exception with only its message, including
                // a null reference from a missing element. The caller therefore sees the runtime
                // text, not the name of the field.
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// SecurityElement.Escape returns null for null input; in the concatenations here that null
        /// becomes an empty tag body.
        /// </summary>
        private static string EscaparXml(string valor)
        {
            return SecurityElement.Escape(valor);
        }
        /// <summary>
        /// Returns a fragment of sibling tags, not a document. IdentificacaoTomador, CpfCnpj,
        /// RazaoSocial, Ixvinia_InscricaoEstadual and Endereco must be present.
        /// </summary>
        internal static string ObterTomador(XElement elTomador)
        {
            StringBuilder xmlTomador = new StringBuilder();

            XElement identificacaoTomador = elTomador.Element(XName.Get("IdentificacaoTomador", xmlnsHost));
            XElement cpfCnpjTomador = identificacaoTomador.Element(XName.Get("CpfCnpj", xmlnsHost));
            XElement cpfTomador = cpfCnpjTomador.Element(XName.Get("Cpf", xmlnsHost));
            XElement cnpjTomador = cpfCnpjTomador.Element(XName.Get("Cnpj", xmlnsHost));
            // Convert.ToBoolean(null) gives false, so the flag is optional. Only "True" or "False"
            // are accepted, in any letter case; a value such as "1" throws FormatException.
            bool isInscricaoMunicipalTomadorObrigatoria = Convert.ToBoolean(identificacaoTomador.Element(XName.Get("Ixvinia_InscricaoMunicipalObrigatoria", xmlnsHost))?.Value);
            XElement inscricaoMunicipalTomador = identificacaoTomador.Element(XName.Get("InscricaoMunicipal", xmlnsHost));
            // "Required" only means the element must exist: an empty InscricaoMunicipal passes and
            // is sent as an empty im.
            if (isInscricaoMunicipalTomadorObrigatoria && inscricaoMunicipalTomador == null)
                throw new Exception("Não foi informada a inscrição municipal do tomador e informado que é obrigatória!");
            XElement inscricaoEstadualTomador = identificacaoTomador.Element(XName.Get("Ixvinia_InscricaoEstadual", xmlnsHost));
            XElement razaoSocialTomador = elTomador.Element(XName.Get("RazaoSocial", xmlnsHost));

            //Dados Contato Tomador
            XElement enderecoTomador = elTomador.Element(XName.Get("Endereco", xmlnsHost));
            XElement contatoTomador = elTomador.Element(XName.Get("Contato", xmlnsHost));

            // Contato is optional. Without it, or without its Telefone or Email child, fon and
            // mail are written empty.
            string telefoneTomador = string.Empty;
            string emailTomador = string.Empty;
            if (contatoTomador != null)
            {
                telefoneTomador = contatoTomador.Element(XName.Get("Telefone", xmlnsHost))?.Value;
                emailTomador = contatoTomador.Element(XName.Get("Email", xmlnsHost))?.Value;
            }

            // Cpf wins when both are given. When neither is present, cnpjTomador is null and
            // reading its Value throws.
            string cpfCnpj = string.Empty;
            if (cpfTomador != null)
                cpfCnpj = Utils.FormatarCPF(cpfTomador.Value);
            else
                cpfCnpj = Utils.FormatarCNPJ(cnpjTomador.Value);

            xmlTomador.AppendLine("<cnpj>" + EscaparXml(cpfCnpj) + "</cnpj>");//CPF OU CNPJ DO TOMADOR
            xmlTomador.AppendLine("<cnpjn>" + EscaparXml(razaoSocialTomador.Value) + "</cnpjn>");//Razão Social
            xmlTomador.AppendLine("<ie>" + EscaparXml(inscricaoEstadualTomador.Value) + "</ie>");//INSC ESTADUAL
            // Without an inscrição municipal, Append is used, so the empty im and the following
            // lgr share one line.
            if (inscricaoMunicipalTomador != null)
                xmlTomador.AppendLine("<im>" + EscaparXml(inscricaoMunicipalTomador.Value) + "</im>");//INSC MUNICIPAL
            else
                xmlTomador.Append("<im></im>");

            // Address fields come from the Endereco child nested inside the Endereco element, and
            // each missing one becomes an empty tag.
            xmlTomador.AppendLine("<lgr>" + EscaparXml(enderecoTomador.Element(XName.Get("Endereco", xmlnsHost))?.Value) + "</lgr>");//ENDERECO
            xmlTomador.AppendLine("<num>" + EscaparXml(enderecoTomador.Element(XName.Get("Numero", xmlnsHost))?.Value) + "</num>");//NUMERO
            xmlTomador.AppendLine("<cpl>" + EscaparXml(enderecoTomador.Element(XName.Get("Complemento", xmlnsHost))?.Value) + "</cpl>");//COMPLEMENTO
            xmlTomador.AppendLine("<bai>" + EscaparXml(enderecoTomador.Element(XName.Get("Bairro", xmlnsHost))?.Value) + "</bai>");//BAIRRO
            xmlTomador.AppendLine("<cid>" + EscaparXml(enderecoTomador.Element(XName.Get("Ixvinia_Cidade", xmlnsHost))?.Value) + "</cid>");//Ibge_Cidade
            xmlTomador.AppendLine("<est>" + EscaparXml(enderecoTomador.Element(XName.Get("Uf", xmlnsHost))?.Value) + "</est>");//UF
            xmlTomador.AppendLine("<cep>" + EscaparXml(enderecoTomador.Element(XName.Get("Cep", xmlnsHost))?.Value) + "</cep>");//CEP
            xmlTomador.AppendLine("<fon>" + EscaparXml(telefoneTomador) + "</fon>");//TELEFONE
            xmlTomador.AppendLine("<mail>" + EscaparXml(emailTomador) + "</mail>");//EMAIL

            return xmlTomador.ToString();
        }
    }
}
