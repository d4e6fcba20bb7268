/*
 * Runs one unified XML sample in the Host namespace through the processor factory and the
 * per-system processors, then parses each result and checks root names, RPS numbers, amounts and
 * codes. Processador builds and configures a processor before any transformation. Lote, Valor and
 * NaCultura cut the EnviarLoteRpsEnvio element out of the sample, read one output element, and run
 * a call under a chosen thread culture. Tests that sign call CertificadoDeTeste, which needs a
 * matching certificate in the current user's personal store. The IssNet test also sends and
 * queries against a local stub server, which it stops in a finally block.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using MelleVik.Aplicacao.NFSe.Factories;
using MelleVik.Aplicacao.NFSe.Processador;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using Xunit;

namespace MelleVik.Tests.NFSe
{
    /// <summary>The host's unified XML taken through the city processors, and the NFS-e factories.</summary>
    public class ProcessadorNFSeTests
    {
        /// <summary>
        /// Every element of the unified sample sits in this default namespace. Lookups must
        /// therefore use XName.Get(name, Host), because a bare local name finds nothing. It is
        /// internal so other test classes can reuse it.
        /// </summary>
        internal const string Host = "http://www.ixvinia.com.br/HostNFe";
        /// <summary>
        /// This fragment is appended twice in the sample: inside Valores, and again directly under
        /// Servico after IssRetido. Each of its element names therefore occurs twice in the input,
        /// and a Single lookup on one of them in the unified XML would throw.
        /// </summary>
        const string Valores = "<Ixvinia_BaseCalculo>100.00</Ixvinia_BaseCalculo><Ixvinia_CSTPisCofins>01</Ixvinia_CSTPisCofins><Ixvinia_BasePisCofins>0</Ixvinia_BasePisCofins><Ixvinia_BasePisCofins_Escriturado>0</Ixvinia_BasePisCofins_Escriturado><Ixvinia_AliqPis>0</Ixvinia_AliqPis><Ixvinia_AliqPis_Escriturado>0</Ixvinia_AliqPis_Escriturado><Ixvinia_ValorPis_Escriturado>0</Ixvinia_ValorPis_Escriturado><Ixvinia_AliqCofins>0</Ixvinia_AliqCofins><Ixvinia_AliqCofins_Escriturado>0</Ixvinia_AliqCofins_Escriturado><Ixvinia_ValorCofins_Escriturado>0</Ixvinia_ValorCofins_Escriturado><Ixvinia_AliqInss>0</Ixvinia_AliqInss><Ixvinia_AliqIr>0</Ixvinia_AliqIr><Ixvinia_AliqCsll>0</Ixvinia_AliqCsll><ValTotTributos>0</ValTotTributos><Ixvinia_ValorLiquidoNfse>100.00</Ixvinia_ValorLiquidoNfse><Ixvinia_ValorIssRetido>0</Ixvinia_ValorIssRetido>";
        /// <summary>
        /// Holds RPS number 15, series 1, ValorServicos 100.00, ValorIss 2.00, IssRetido 2 and
        /// ItemListaServico 01.07. Tests derive variants with string Replace on exact substrings
        /// such as "&lt;Serie&gt;1&lt;/Serie&gt;", "&lt;CodigoObra/&gt;" or
        /// "&lt;Cep&gt;01002000&lt;/Cep&gt;", so editing this text can turn a Replace into a silent
        /// no-op. The two Cep values differ so that a Replace reaches only the taker's address.
        /// </summary>
        internal static readonly string Unificado = "<Ixvinia xmlns=\"" + Host + "\"><Ixvinia_Identificacao><Ixvinia_CNPJEmitente>10426147000100</Ixvinia_CNPJEmitente><Ixvinia_CodSiafiPrestador>7107</Ixvinia_CodSiafiPrestador><Ixvinia_Ambiente>Homologacao</Ixvinia_Ambiente><Ixvinia_IbgePrestador>3550308</Ixvinia_IbgePrestador></Ixvinia_Identificacao>"
            + "<EnviarLoteRpsEnvio><LoteRps><NumeroLote>7</NumeroLote><QuantidadeRps>1</QuantidadeRps><ListaRps><InfDeclaracaoPrestacaoServico Id=\"1\">"
            + "<Rps Id=\"1\"><IdentificacaoRps><Numero>15</Numero><Serie>1</Serie><TipoRps>1</TipoRps></IdentificacaoRps><DataEmissao>2026-12-14T10:00:00</DataEmissao><Status>1</Status></Rps><Competencia>2026-12-14</Competencia>"
            + "<Servico><Valores><ValorServicos>100.00</ValorServicos><ValorDeducoes>0</ValorDeducoes><ValorPis>0</ValorPis><ValorCofins>0</ValorCofins><ValorInss>0</ValorInss><ValorIr>0</ValorIr><ValorCsll>0</ValorCsll><OutrasRetencoes>0</OutrasRetencoes><ValorIss>2.00</ValorIss><Aliquota>2.00</Aliquota><DescontoIncondicionado>0</DescontoIncondicionado><DescontoCondicionado>0</DescontoCondicionado>" + Valores
            + "<Ixvinia_TotTrib><Ixvinia_vTotTrib><Ixvinia_vTotTribFed>0</Ixvinia_vTotTribFed><Ixvinia_vTotTribEst>0</Ixvinia_vTotTribEst><Ixvinia_vTotTribMun>0</Ixvinia_vTotTribMun></Ixvinia_vTotTrib></Ixvinia_TotTrib></Valores>"
            + "<IssRetido>2</IssRetido>" + Valores + "<ItemListaServico>01.07</ItemListaServico><CodigoTributacaoMunicipio>010701</CodigoTributacaoMunicipio><CodigoTributacaoNacional>010701</CodigoTributacaoNacional><Discriminacao>Suporte tecnico</Discriminacao><CodigoCnae>6209100</CodigoCnae>"
            + "<Ixvinia_ItensServico><Item><Ixvinia_Descricao>Suporte</Ixvinia_Descricao><Ixvinia_Quantidade>1</Ixvinia_Quantidade><Ixvinia_ValorUnitario>100.00</Ixvinia_ValorUnitario><Ixvinia_ValorTotal>100.00</Ixvinia_ValorTotal></Item></Ixvinia_ItensServico>"
            + "<CodigoMunicipio>3550308</CodigoMunicipio><ExigibilidadeISS>1</ExigibilidadeISS><ExigibilidadeIss>1</ExigibilidadeIss><CodigoPais>1058</CodigoPais><MunicipioIncidencia>3550308</MunicipioIncidencia></Servico>"
            + "<Prestador><CpfCnpj><Cnpj>10426147000100</Cnpj></CpfCnpj><InscricaoMunicipal>12345</InscricaoMunicipal><Ixvinia_EnderecoPrestador><Endereco>Rua A</Endereco><Numero>1</Numero><Bairro>Centro</Bairro><CodigoMunicipio>3550308</CodigoMunicipio><Uf>SP</Uf><Cep>01001000</Cep></Ixvinia_EnderecoPrestador></Prestador>"
            + "<TomadorServico><IdentificacaoTomador><CpfCnpj><Cnpj>11222333000181</Cnpj></CpfCnpj></IdentificacaoTomador><RazaoSocial>TOMADOR TESTE LTDA</RazaoSocial><Endereco><Endereco>Rua B</Endereco><Numero>2</Numero><Bairro>Centro</Bairro><CodigoMunicipio>3550308</CodigoMunicipio><Uf>SP</Uf><Cep>01002000</Cep></Endereco><Contato><Telefone>1133334444</Telefone><Email>tomador@teste.example</Email></Contato></TomadorServico>"
            + "<RegimeEspecialTributacao>0</RegimeEspecialTributacao><OptanteSimplesNacional>2</OptanteSimplesNacional><IncentivoFiscal>2</IncentivoFiscal><ConstrucaoCivil><CodigoObra/><Art/></ConstrucaoCivil>"
            + "<IBSCBS><valores><trib><gIBSCBS><CST>000</CST><cClassTrib>000001</cClassTrib></gIBSCBS></trib></valores></IBSCBS></InfDeclaracaoPrestacaoServico></ListaRps></LoteRps></EnviarLoteRpsEnvio></Ixvinia>";

        /// <summary>
        /// Asks the factory for the processor matching the system and processing type, then calls
        /// SetConfiguracao before returning it, so callers get a processor ready to transform. The
        /// X509 certificate defaults to null, and only the signing tests pass one. The
        /// WebServiceNFSe carries the same system as the issuer.
        /// </summary>
        internal static IProcessadorLoteNFSe Processador(EnumTipoSistema sistema, TipoProcessamento tipo, VersaoSchemaNfse versao, X509Certificate2 certificado = null)
        {
            // The CNPJ matches both Ixvinia_CNPJEmitente and the Prestador Cnpj in the sample, and
            // the registration matches its InscricaoMunicipal.
            var emitente = new Emitente { CNPJ = "10426147000100", InscricaoMunicipal = "12345", RazaoSocial = "MELLEVIK EMISSOR DE TESTE LTDA", TipoSistema = sistema, VersaoNfse = versao };
            var processador = FactoryProcessadorLoteNFSe.NewProcessadorLoteNFSe(sistema, tipo);
            processador.SetConfiguracao(emitente, new Certificado(), certificado, null, new WebServiceNFSe { TipoSistema = sistema }, null);
            return processador;
        }

        // The lot-based layouts get the EnviarLoteRpsEnvio element, DSF and Nacional the whole unified XML (as the service hands them).
        [Theory]
        [InlineData(EnumTipoSistema.Abrasf202, TipoProcessamento.Assincrono, VersaoSchemaNfse.v2_02, true, "EnviarLoteRpsEnvio", "http://www.abrasf.org.br/nfse.xsd", "Numero")]
        [InlineData(EnumTipoSistema.Ginfes, TipoProcessamento.Assincrono, VersaoSchemaNfse.V201, true, "EnviarLoteRpsEnvio", "http://www.ginfes.com.br/servico_enviar_lote_rps_envio_v03.xsd", "Numero")]
        [InlineData(EnumTipoSistema.Ginfes, TipoProcessamento.Assincrono, VersaoSchemaNfse.VersaoGinfes204, true, "EnviarLoteRpsEnvio", "http://www.giss.com.br/enviar-lote-rps-envio-v2_04.xsd", "Numero")]
        [InlineData(EnumTipoSistema.DSF, TipoProcessamento.Assincrono, VersaoSchemaNfse.NaoDefinido, false, "ReqEnvioLoteRPS", "http://localhost:8080/WsNFe2/lote", "NumeroRPS")]
        [InlineData(EnumTipoSistema.Nacional, TipoProcessamento.NotaEspecifica, VersaoSchemaNfse.NaoDefinido, false, "DPS", "http://www.sped.fazenda.gov.br/nfse", "nDPS")]
        public void Transforma_o_xml_unificado_no_layout_da_cidade(EnumTipoSistema sistema, TipoProcessamento tipo, VersaoSchemaNfse versao, bool lote, string raiz, string ns, string elementoNumeroRps)
        {
            var processador = Processador(sistema, tipo, versao);
            // For lot layouts only the EnviarLoteRpsEnvio element is passed. Its ToString output
            // declares the Host namespace itself, so the fragment parses on its own.
            var entrada = lote ? XDocument.Parse(Unificado).Root.Element(XName.Get("EnviarLoteRpsEnvio", Host)).ToString() : Unificado;

            // Only the Nacional row uses NotaEspecifica, so only that row goes through the
            // GerarNFSe transformation.
            var xml = tipo == TipoProcessamento.NotaEspecifica
                ? processador.TransformarXmlGerarNFSePadraoEmXmlEspecifico(entrada)
                : processador.TransformarXmlLotePadraoEmXmlEspecifico(entrada);

            var doc = XDocument.Parse(xml);
            // The root is compared by full name, so a layout with the right local name but the
            // wrong namespace fails.
            Assert.Equal(XName.Get(raiz, ns), doc.Root.Name);
            // Matching on local name across all descendants lets one check serve layouts that nest
            // and name the RPS number differently. "15" is the sample's Numero.
            Assert.Contains(doc.Descendants(), e => e.Name.LocalName == elementoNumeroRps && e.Value == "15");
        }

        /// <summary>
        /// Sets the thread culture, runs the call and restores the previous culture in finally,
        /// even if the call throws, so later tests on the same thread keep their culture. Under
        /// pt-BR a comma is the decimal separator, so running there shows whether amounts keep the
        /// host's dot.
        /// </summary>
        static string NaCultura(string cultura, Func<string> transformar)
        {
            var anterior = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(cultura);
            try { return transformar(); }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = anterior; }
        }

        /// <summary>
        /// Throws NullReferenceException if the root has no EnviarLoteRpsEnvio child in the Host
        /// namespace.
        /// </summary>
        static string Lote(string unificado) => XDocument.Parse(unificado).Root.Element(XName.Get("EnviarLoteRpsEnvio", Host)).ToString();

        /// <summary>
        /// Single throws when the element is missing or repeated, so each name checked this way
        /// must occur exactly once in the output.
        /// </summary>
        static string Valor(string xml, string elemento) => XDocument.Parse(xml).Descendants().Single(e => e.Name.LocalName == elemento).Value;

        // The host's amounts have a dot for decimals, whatever culture the process runs under; the city layouts take
        // them, and the codes, as the host sent them.
        [Fact]
        public void Layouts_da_cidade_levam_valores_e_codigos_do_xml_unificado()
        {
            // Sets deductions to 5.00, the unconditional discount to 10.50 and the special regime
            // to 1. Each target substring occurs once in the sample, so each Replace changes one
            // element.
            var entrada = Unificado.Replace("<ValorDeducoes>0</ValorDeducoes>", "<ValorDeducoes>5.00</ValorDeducoes>")
                .Replace("<DescontoIncondicionado>0</DescontoIncondicionado>", "<DescontoIncondicionado>10.50</DescontoIncondicionado>")
                .Replace("<RegimeEspecialTributacao>0</RegimeEspecialTributacao>", "<RegimeEspecialTributacao>1</RegimeEspecialTributacao>");

            // The expected values trace straight from the input: code 010701 unchanged, ValorIss
            // "2.00" with its two decimals, and deductions "5.00" from the replacement above.
            var webIss = NaCultura("en-US", () => Processador(EnumTipoSistema.Abrasf202, TipoProcessamento.Assincrono, VersaoSchemaNfse.v2_02).TransformarXmlLotePadraoEmXmlEspecifico(Lote(entrada)));
            Assert.Equal(new[] { "010701", "2.00", "5.00" }, new[] { Valor(webIss, "CodigoTributacaoMunicipio"), Valor(webIss, "ValorIss"), Valor(webIss, "ValorDeducoes") });

            // Runs under pt-BR, so a processor that formats with the current culture would write
            // "10,50" and fail the check below.
            var issNet = NaCultura("pt-BR", () => Processador(EnumTipoSistema.IssNet, TipoProcessamento.Assincrono, VersaoSchemaNfse.V202).TransformarXmlLotePadraoEmXmlEspecifico(Lote(entrada)));
            Assert.Equal("10.50", Valor(issNet, "DescontoIncondicionado"));

            var issIntegra = NaCultura("en-US", () => Processador(EnumTipoSistema.IssIntegra, TipoProcessamento.Assincrono, VersaoSchemaNfse.NaoDefinido).TransformarXmlLotePadraoEmXmlEspecifico(Lote(entrada)));
            Assert.Equal(new[] { "100.00", "10.50" }, new[] { Valor(issIntegra, "ValorServicos"), Valor(issIntegra, "DescontoIncondicionado") });

            var nacional = NaCultura("en-US", () => Processador(EnumTipoSistema.Nacional, TipoProcessamento.NotaEspecifica, VersaoSchemaNfse.NaoDefinido).TransformarXmlGerarNFSePadraoEmXmlEspecifico(entrada));
            Assert.Equal("10.50", Valor(nacional, "vDescIncond"));

            // Runs under whatever culture the thread already has. The input inserts CodigoNbs,
            // cIndOp and cClassTribReg after CodigoCnae, which occurs once. Only the
            // EnviarLoteRpsEnvio element is then passed, even though this is the GerarNFSe
            // transformation.
            var govDigital = Processador(EnumTipoSistema.GovDigital, TipoProcessamento.NotaEspecifica, VersaoSchemaNfse.NaoDefinido).TransformarXmlGerarNFSePadraoEmXmlEspecifico(Lote(entrada.Replace("</CodigoCnae>", "</CodigoCnae><CodigoNbs>101010100</CodigoNbs><cIndOp>100301</cIndOp><cClassTribReg>000001</cClassTribReg>")));
            // RegimeEspecialTributacao "1" comes from the replacement made when entrada was built.
            Assert.Equal(new[] { "5.00", "1" }, new[] { Valor(govDigital, "ValorDeducoes"), Valor(govDigital, "RegimeEspecialTributacao") });
        }

        // An ordinary service: no construction group, no item list, a taker without address.
        [Fact]
        public void Dps_nacional_sem_obra_itens_e_endereco_do_tomador()
        {
            var doc = XDocument.Parse(Unificado);
            // Remove on a sequence detaches every matching element, and all names need the Host
            // namespace to match.
            doc.Descendants(XName.Get("ConstrucaoCivil", Host)).Remove();
            doc.Descendants(XName.Get("Ixvinia_ItensServico", Host)).Remove();
            // Elements, not Descendants, removes only the taker's direct Endereco child. The inner
            // Endereco street element goes with it, and the provider's Ixvinia_EnderecoPrestador
            // is untouched.
            doc.Descendants(XName.Get("TomadorServico", Host)).Elements(XName.Get("Endereco", Host)).Remove();

            var dps = Processador(EnumTipoSistema.Nacional, TipoProcessamento.NotaEspecifica, VersaoSchemaNfse.NaoDefinido).TransformarXmlGerarNFSePadraoEmXmlEspecifico(doc.ToString());

            // Single requires exactly one toma element in the DPS. The CNPJ expected below is the
            // taker's Cnpj from the sample.
            var toma = XDocument.Parse(dps).Descendants().Single(e => e.Name.LocalName == "toma");
            Assert.Equal("11222333000181", toma.Elements().Single(e => e.Name.LocalName == "CNPJ").Value);
            Assert.DoesNotContain(toma.Elements(), e => e.Name.LocalName == "end");
        }

        [Fact]
        public void Siappa_guarda_o_numero_do_rps_e_le_os_valores_com_ponto()
        {
            // The cast throws InvalidCastException if the factory returns another type for Siappa.
            // It gives the test access to ObterGerarNFSe on the concrete processor.
            var processador = (Aplicacao.NFSe.Processador.Siappa.ProcessadorLoteSiappa)Processador(EnumTipoSistema.Siappa, TipoProcessamento.NotaEspecifica, VersaoSchemaNfse.NaoDefinido);
            // The series becomes 3 and the call runs under pt-BR, where a dot is the group
            // separator. Reading the value as 100.0, as asserted below, needs the dot taken as the
            // decimal point.
            var xml = NaCultura("pt-BR", () => processador.TransformarXmlGerarNFSePadraoEmXmlEspecifico(Unificado.Replace("<Serie>1</Serie>", "<Serie>3</Serie>")));

            // ObterLote parses the transformed XML. ObterGerarNFSe is then read from the same
            // processor instance.
            Assert.Equal(15, processador.ObterLote(xml).ListaDeNotasFiscaisServico.Single().NumeroRps);
            Assert.Equal(100.0, processador.ObterGerarNFSe().ws_001_in_nfse_valor_bruto);
            // IssRetido 2: not withheld, so no withholding location and no rate.
            Assert.Equal(new object[] { "", 0.0 }, new object[] { processador.ObterGerarNFSe().ws_001_in_nfse_local_retencao, processador.ObterGerarNFSe().ws_001_in_nfse_aliquota_aplicada });
        }

        /// <summary>
        /// Opens the current user's personal store read-only and searches by subject name. With
        /// validOnly false, a certificate that does not chain to a trusted root still matches. If
        /// none is found it throws InvalidOperationException with a setup hint; otherwise it
        /// returns the first match.
        /// </summary>
        internal static X509Certificate2 CertificadoDeTeste()
        {
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            var achados = store.Certificates.Find(X509FindType.FindBySubjectName, "MELLEVIK EMISSOR DE TESTE LTDA", false);
            if (achados.Count == 0)
                throw new InvalidOperationException("Certificado de teste ausente: rode stubs/Certificado/criar-certificado.sh (setup.sh).");
            return achados[0];
        }

        // Giap 2.02 reads the unified XML through XmlUnificadoParser: the construction work's code reaches the note.
        [Fact]
        public void Giap_leva_o_codigo_da_obra()
        {
            // Sets the works code to OB77, adds the taker's city after its Cep and inserts
            // Ixvinia_LocalPrestacao before RegimeEspecialTributacao. The whole unified XML is
            // passed here, not just the Lote element.
            var entrada = Unificado.Replace("<CodigoObra/>", "<CodigoObra>OB77</CodigoObra>")
                .Replace("<Cep>01002000</Cep>", "<Cep>01002000</Cep><Ixvinia_Cidade>Sao Paulo</Ixvinia_Cidade>")
                .Replace("<RegimeEspecialTributacao>", "<Ixvinia_LocalPrestacao>Sao Paulo</Ixvinia_LocalPrestacao><RegimeEspecialTributacao>");
            var xml = Processador(EnumTipoSistema.Giap, TipoProcessamento.Assincrono, VersaoSchemaNfse.v202).TransformarXmlLotePadraoEmXmlEspecifico(entrada);
            // A raw string check, so the element must be written with exactly this name, without a
            // prefix or attributes.
            Assert.Contains("<codigoObra>OB77</codigoObra>", xml);
        }

        [Fact]
        public void Lote_nacional_leva_a_DPS_assinada()
        {
            // Passing the certificate lets the DPS be signed. ObterLote then builds the lot from
            // the transformed XML.
            var processador = Processador(EnumTipoSistema.Nacional, TipoProcessamento.NotaEspecifica, VersaoSchemaNfse.NaoDefinido, CertificadoDeTeste());
            var lote = processador.ObterLote(processador.TransformarXmlGerarNFSePadraoEmXmlEspecifico(Unificado));

            // The lot's XML root is the DPS itself, and the xmldsig Signature is a direct child of
            // that root.
            var dps = XDocument.Parse(lote.XmlLoteGerado).Root;
            Assert.Equal("DPS", dps.Name.LocalName);
            Assert.NotNull(dps.Element(XName.Get("Signature", "http://www.w3.org/2000/09/xmldsig#")));
            Assert.Single(lote.ListaDeNotasFiscaisServico);
        }

        // ISSNet padrão nacional v1.01: the first RPS becomes the lot's one DPS, built and signed; the lot's
        // query by protocol takes the national route (ConsultarLoteDps) and gives the note its number.
        [Fact]
        public void IssNet_nacional_leva_o_rps_a_dps_assinada_do_lote()
        {
            // VersaoNfse Nacional_101 goes on this issuer, which is then used for configuration,
            // sending and the query.
            var emitente = new Emitente { CNPJ = "10426147000100", InscricaoMunicipal = "12345", TipoSistema = EnumTipoSistema.IssNet, VersaoNfse = VersaoSchemaNfse.Nacional_101 };
            // Cast to the concrete processor type so SetarCodIbge can be called on it.
            var processador = (Aplicacao.NFSe.Processador.Abrasf.ProcessadorLoteNFSeAbrasf)Aplicacao.NFSe.Processador.FactoryProcessadorLoteNFSe.NewProcessadorLoteNFSe(EnumTipoSistema.IssNet, TipoProcessamento.Assincrono);
            processador.SetConfiguracao(emitente, new Certificado(), CertificadoDeTeste(), null, new WebServiceNFSe { TipoSistema = EnumTipoSistema.IssNet }, null);
            // The IBGE code matches the sample's Ixvinia_IbgePrestador.
            processador.SetarCodIbge("3550308");
            // Replacing ">01.07<", which occurs only in ItemListaServico, gives the six-digit code
            // "010701" without the dot.
            var lote = processador.ObterLote(processador.TransformarXmlLotePadraoEmXmlEspecifico(Unificado.Replace(">01.07<", ">010701<")));

            XNamespace ns = "http://www.sped.fazenda.gov.br/nfse", ds = "http://www.w3.org/2000/09/xmldsig#";
            // Single requires exactly one DPS anywhere under the lot's root.
            var dps = XDocument.Parse(lote.XmlLoteGerado).Root.Descendants(ns + "DPS").Single();
            var inf = dps.Element(ns + "infDPS");
            // Each expected value traces to the sample: provider CNPJ, taker CNPJ, Discriminacao
            // as the service description, ValorServicos as vServ, and cClassTrib from the IBSCBS
            // group.
            Assert.Equal(new[] { "10426147000100", "11222333000181", "Suporte tecnico", "100.00", "000001" }, new[] { inf.Element(ns + "prest").Element(ns + "CNPJ").Value,
                inf.Element(ns + "toma").Element(ns + "CNPJ").Value, inf.Element(ns + "serv").Descendants(ns + "xDescServ").Single().Value,
                inf.Element(ns + "valores").Descendants(ns + "vServ").Single().Value, inf.Element(ns + "IBSCBS").Descendants(ns + "cClassTrib").Single().Value });
            Assert.NotNull(dps.Element(ds + "Signature"));
            Assert.Equal(15, lote.ListaDeNotasFiscaisServico.Single().NumeroRps);

            // The stub listens on a fixed port. Parar runs in finally, so a failed assertion still
            // releases it.
            var servidor = new NFSeStub.ServidorAbrasf(18185);
            servidor.Iniciar();
            try
            {
                var url = servidor.Endereco + "nfse";
                var envio = FactoryEnvioLoteNFSe.NewEnvioLote(EnumTipoSistema.IssNet, 2, url, CertificadoDeTeste(), null);
                ((Aplicacao.NFSe.Interfaces.IEnvioLoteAbrasf)envio).SetarDadosAcesso(null, null, emitente);
                // The protocol returned by the send is stored as NumeroRecibo, and the query below
                // is built from it.
                lote.NumeroRecibo = envio.TransmitirEnviarLote(TipoProcessamento.Assincrono, lote).Protocolo;
                var consulta = FactoryConsultaLoteNFSeXML.NewConsultaLoteXML(emitente, 2, url, CertificadoDeTeste(), null);
                // Builds the national query XML from the stored protocol and sends it to the same
                // stub URL.
                var retorno = consulta.ConsultarLoteXML(((Aplicacao.NFSe.Interfaces.IConsultaLoteXmlIssNet)consulta).ObterXmlConsultaLoteIssNetNacionalV101(lote.NumeroRecibo));
                ((Aplicacao.NFSe.Interfaces.IAtualizaLoteNFSeIssNet)FactoryAtualizaLoteNFSe.NewAtualizaLoteNFSe(EnumTipoSistema.IssNet)).RealizaAtualizacaoLoteIssNetNacional(lote, retorno);
                var nota = lote.ListaDeNotasFiscaisServico.Single();
                // Requires a positive number, Autorizada status and a 50-character verification
                // code. MensagemRetorno is the failure message, so the stub's reply shows when the
                // check fails.
                Assert.True(nota.NumeroNota > 0 && nota.StatusNota == StatusNota.Autorizada && nota.CodVerificacao.Length == 50, retorno.MensagemRetorno);
            }
            finally
            {
                servidor.Parar();
            }
        }

        [Fact]
        // São Paulo has no XML padrão conversion: its lot is built from the city layout the client sends.
        public void Lote_de_Sao_Paulo_leva_o_RPS_com_a_assinatura_da_prefeitura()
        {
            // Cabecalho and RPS declare xmlns="", which puts them in no namespace. That is why
            // plain-name lookups like Element("RPS") find them in the result. Assinatura starts
            // empty here.
            var pedido = "<PedidoEnvioRPS xmlns=\"http://www.prefeitura.sp.gov.br/nfe\"><Cabecalho xmlns=\"\" Versao=\"1\"><CPFCNPJRemetente><CNPJ>10426147000100</CNPJ></CPFCNPJRemetente></Cabecalho>"
                + "<RPS xmlns=\"\"><Assinatura></Assinatura><ChaveRPS><InscricaoPrestador>12345678</InscricaoPrestador><SerieRPS>A</SerieRPS><NumeroRPS>15</NumeroRPS></ChaveRPS><TipoRPS>RPS</TipoRPS>"
                + "<DataEmissao>2026-12-14</DataEmissao><StatusRPS>N</StatusRPS><TributacaoRPS>T</TributacaoRPS><ValorServicos>100.00</ValorServicos><ValorDeducoes>0.00</ValorDeducoes><CodigoServico>02660</CodigoServico>"
                + "<AliquotaServicos>0.02</AliquotaServicos><ISSRetido>false</ISSRetido><CPFCNPJTomador><CNPJ>11222333000181</CNPJ></CPFCNPJTomador><Discriminacao>Suporte tecnico</Discriminacao></RPS></PedidoEnvioRPS>";
            var processador = Processador(EnumTipoSistema.SaoPaulo, TipoProcessamento.Assincrono, VersaoSchemaNfse.NaoDefinido, CertificadoDeTeste());

            // ObterLote reads the city layout directly; no transformation runs first.
            var lote = processador.ObterLote(pedido);

            var doc = XDocument.Parse(lote.XmlLoteGerado);
            // The RPS Assinatura must now be filled, and exactly one xmldsig Signature must appear
            // in the whole document.
            Assert.False(string.IsNullOrEmpty(doc.Root.Element("RPS").Element("Assinatura").Value));
            Assert.Single(doc.Descendants(XName.Get("Signature", "http://www.w3.org/2000/09/xmldsig#")));
            Assert.Equal(15, lote.ListaDeNotasFiscaisServico.Single().NumeroRps);
        }

        // One issuer's system must reach the same provider to send, query, cancel and update.
        [Theory]
        [InlineData(EnumTipoSistema.Ginfes)]
        [InlineData(EnumTipoSistema.GinfessPrestaNota)]
        [InlineData(EnumTipoSistema.Abrasf202)]
        [InlineData(EnumTipoSistema.ABRASF)]
        [InlineData(EnumTipoSistema.DSF)]
        [InlineData(EnumTipoSistema.Betha)]
        [InlineData(EnumTipoSistema.EddyData)]
        [InlineData(EnumTipoSistema.Fiorilli)]
        [InlineData(EnumTipoSistema.SaoPaulo)]
        [InlineData(EnumTipoSistema.SmarAPD)]
        [InlineData(EnumTipoSistema.Publica)]
        [InlineData(EnumTipoSistema.IssIntegra)]
        [InlineData(EnumTipoSistema.Giap)]
        [InlineData(EnumTipoSistema.FGMais)]
        [InlineData(EnumTipoSistema.Nacional)]
        public void Fabricas_levam_o_sistema_ao_mesmo_provedor(EnumTipoSistema sistema)
        {
            var emitente = new Emitente { CNPJ = "10426147000100", InscricaoMunicipal = "12345", TipoSistema = sistema };
            // All four services are only constructed, against an address where no server is
            // started, with null certificates.
            object[] servicos =
            {
                FactoryEnvioLoteNFSe.NewEnvioLote(sistema, 2, "http://127.0.0.1:18199/", null, null),
                FactoryConsultaNotaRpsNFSe.NewConsultaNotaRpsNFSe(emitente, 2, "http://127.0.0.1:18199/", null, null),
                FactoryCancelamentoNFSe.NewCancelamentoNFSe(emitente, 2, "http://127.0.0.1:18199/", null, null, null),
                FactoryAtualizaLoteNFSe.NewAtualizaLoteNFSe(sistema)
            };

            // The runtime type's namespace stands for the provider. Distinct collapsing to one
            // value means the send, query, cancel and update types all lie in a single namespace.
            Assert.Single(servicos.Select(s => s.GetType().Namespace).Distinct());
            // The processor factory must also produce a processor for every listed system.
            Assert.NotNull(FactoryProcessadorLoteNFSe.NewProcessadorLoteNFSe(sistema, TipoProcessamento.Assincrono));
        }
    }
}
