/*
 * Converts a host-format RPS submission into a national-layout DPS document, then wraps the DPS in
 * a single-note lot and signs it. TransformarXmlGerarNFSePadraoEmXmlEspecifico reads elements in
 * the host namespace and builds the DPS as text. The GerarDados methods each return one XML
 * fragment, and the parent method appends them in the order the layout expects. ObterLote takes a
 * DPS string, records its number, series and infDPS text as a NotaFiscalServico in the shared lot,
 * and stores the signed XML there. SetConfiguracao must run before ObterLote, because both the
 * note data and the signature depend on the emitter, certificate and web service it stores.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using MelleVik.Aplicacao.NFSe.Schema;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using MelleVik.Modelo.Repositorios;

namespace MelleVik.Aplicacao.NFSe.Processador.Nacional
{
    /// <summary>
    /// Holds configuration in fields. A single LoteNFSe is created per instance, so every ObterLote
    /// call on the same processor adds its note to, and signs into, that same lot.
    /// </summary>
    public class ProcessadorLoteNFSeNacional: IProcessadorLoteNFSe
    {
        /// <summary>
        /// Created once with the processor and never replaced. ObterLote fills its Emitente,
        /// Certificado and WebService, ProcessarNota adds the note to it, and AssinarDPS stores the
        /// signed XML on it.
        /// </summary>
        private readonly LoteNFSe _loteAProcessar = new LoteNFSe();

        #region Atributos

        /// <summary>
        /// The DPS text handed to ObterLote. ProcessarNota parses it and AssinarDPS signs it, so it
        /// must hold the national-layout DPS rather than the host-format input.
        /// </summary>
        private string _xmlEnvio;
        private string _mensagemErro;

        #endregion

        #region Propriedades

        /// <summary>
        /// Namespace of the generated DPS. It is written as the default xmlns on the root, and
        /// ProcessarNota looks up infDPS, nDPS and serie in it.
        /// </summary>
        private readonly string xmlns = "http://www.sped.fazenda.gov.br/nfse";

        /// <summary>
        /// Namespace of every element read from the host-format input. The input lookups pass this
        /// namespace to XName.Get, except for a few construction-site names in
        /// GerarDadosConstrucaoCivil.
        /// </summary>
        private const string xmlnsHost = "http://www.ixvinia.com.br/HostNFe";

        #endregion

        private Emitente _emitente;

        /// <summary>
        /// Certificate passed to the signer in AssinarDPS. It is set only by SetConfiguracao.
        /// </summary>
        X509Certificate2 _certificateX509;

        Certificado _certificado;

        IRepositorioLoteNFSe _repoLoteNFse;

        WebServiceNFSe _webService;

        private string _codIbge;
        #region Metodos Interface IProcessadorLoteNFSe

        /// <summary>
        /// Copies the configured emitter, certificate and web service onto the lot, keeps the DPS
        /// text and runs note extraction followed by signing. It returns the same lot instance on
        /// every call. If SetConfiguracao has not run, _emitente is null and ProcessarNota fails
        /// when it reads _emitente.Id.
        /// </summary>
        public LoteNFSe ObterLote(string xmlLote)
        {
            _loteAProcessar.Emitente = _emitente;
            _loteAProcessar.Certificado = _certificado;
            _loteAProcessar.WebService = _webService;

            // Must be stored before ProcessaGeracaoNota, because ProcessarNota and AssinarDPS both
            // read the DPS text from this field and not from a parameter.
            _xmlEnvio = xmlLote;

            return ProcessaGeracaoNota();
        }

        /// <summary>
        /// Stores the collaborators that later calls depend on: the emitter for CNPJ, municipal
        /// registration and Id, the certificate for signing, and the repository and web service.
        /// The xmlAdicional argument is not stored.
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
        /// Converte xml padrão em Xml do Layout Nacional.
        /// </summary>
        public string TransformarXmlGerarNFSePadraoEmXmlEspecifico(string xmlPadrao)
        {
            // Walks the input down a fixed path: root, identification and EnviarLoteRpsEnvio, then
            // LoteRps, ListaRps and its first child, then Rps and IdentificacaoRps. Each required
            // step throws ApplicationException with the whole input in its message. Only the first
            // child of ListaRps is converted, and any further RPS entries are ignored. The result
            // is an unsigned DPS string.
            try
            {
                // Preenchimento Layout Nacional com os valores da API.
                // Localização dos Elementos.
                // - Todo o XML padrão.
                XDocument xmlPadraoXml = XDocument.Parse(xmlPadrao);

                // - Elemento Raiz do XML padrão.
                XElement elRaiz = xmlPadraoXml.Root ?? throw new System.ApplicationException($"Elemento Raiz inexistente no envio Lote: {xmlPadrao}");

                // - Elemento Identificação (dentro do XML padrão - Pré Layout Nacional - Ambiente e código do IBGe do Prestador) 
                XElement elIdentificacao = elRaiz.Element(XName.Get("Ixvinia_Identificacao", xmlnsHost)) ?? throw new System.ApplicationException($"Nenhum elemento Ixvinia_Identificacao encontrado no XML: {xmlPadrao}");

                // - Identificação do elemento ABRASF (EnviarLoteRpsEnvio).
                XElement elLoteRpsEnvio = elRaiz.Element(XName.Get("EnviarLoteRpsEnvio", xmlnsHost)) ?? throw new System.ApplicationException($"Nenhum elemente EnviarLoteRpsEnvio encontrado no XML: {xmlPadrao}");

                // - Elemento Lote RPS.
                XElement elRps_LoteRps = elLoteRpsEnvio.Element(XName.Get("LoteRps", xmlnsHost)) ?? throw new System.ApplicationException($"Elemento LoteRps não identificado no XML: {xmlPadrao}");

                // - Elemento ListaRps.
                XElement elRps_ListaRps = elRps_LoteRps.Element(XName.Get("ListaRps", xmlnsHost)) ?? throw new System.ApplicationException($"Elemento ListaRps não identificado no XML: {xmlPadrao}");

                // - Lista dos InfDeclaracaoPrestacaoServico.
                IEnumerable<XElement> elelInfDeclaracaoPrestacaoServicoCollection = elRps_ListaRps.Elements() ?? throw new ApplicationException($"Nenhum Elemento InfDeclaracaoPrestacaoServico localizado no XML: {xmlPadrao}");

                // - Item do primeiro InfDeclaracaoPrestacaoServico.
                XElement elInfDeclaracaoPrestacaoServico = elelInfDeclaracaoPrestacaoServicoCollection.ElementAt(0) ?? throw new System.ApplicationException($"Nenhum Elemento Rps localizado no XML: {xmlPadrao}");

                // - Elemento Rps.
                XElement elRps = elInfDeclaracaoPrestacaoServico.Element(XName.Get("Rps", xmlnsHost)) ?? throw new System.ApplicationException($"Não foi possível identificar o RPS para envio: {xmlPadrao}");

                // Number, series and issue date for the DPS are read from this element further
                // down.
                XElement elIdentificacaoRps = elRps.Element(XName.Get("IdentificacaoRps", xmlnsHost)) ?? throw new System.ApplicationException($"Elemento IdentificacaoRps não encontrado: {xmlPadrao}");

                // - Elemento Prestador.
                XElement elPrestador = elInfDeclaracaoPrestacaoServico.Element(XName.Get("Prestador", xmlnsHost)) ?? throw new System.ApplicationException($"Elemento Prestador não localizado no XML: {xmlPadrao}");

                // - Elemento Ixvinia Endereco Prestador.
                XElement elEndPrestador = elPrestador.Element(XName.Get("Ixvinia_EnderecoPrestador", xmlnsHost)) ?? throw new System.ApplicationException($"Elemento Ixvinia_EnderecoPrestador não encontrado: {xmlPadrao}");

                // - Elemento Tomador.
                XElement elTomador = elInfDeclaracaoPrestacaoServico.Element(XName.Get("TomadorServico", xmlnsHost)) ?? throw new System.ApplicationException($"Elemento TomadorServico não localizado no XML: {xmlPadrao}");

                // - Elemento Serviço.
                XElement elServico = elInfDeclaracaoPrestacaoServico.Element(XName.Get("Servico", xmlnsHost)) ?? throw new System.ApplicationException($"Elemento Servico não localizado no XML: {xmlPadrao}");

                // - Elemento Valores do serviço.
                XElement elValoresServico = elServico.Element(XName.Get("Valores", xmlnsHost)) ?? throw new System.ApplicationException($"Elemento Valores não localizado no XML: {xmlPadrao}");

				// The IBS/CBS group is required here, and GerarDadosIBSCBS also expects its
				// valores/trib/gIBSCBS path to be present.
				XElement elIBSCBS = elInfDeclaracaoPrestacaoServico.Element(XName.Get("IBSCBS", xmlnsHost)) ?? throw new System.ApplicationException($"Elemento IBSCBS não encontrado: {xmlPadrao}");

				// Unlike the groups above, a missing environment element does not throw at this
				// point. Enum.Parse on elAmbiente.Value below then fails with a
				// NullReferenceException instead.
				XElement elAmbiente = elIdentificacao.Element(XName.Get("Ixvinia_Ambiente", xmlnsHost));

                // - Inclusão da tag Construção Civil.
                XElement elConstCivil = elInfDeclaracaoPrestacaoServico.Element(XName.Get("ConstrucaoCivil", xmlnsHost));

                // Obtenção dos dados referente a DPS.

                // - Data e Hora de Emissão do DPS.
                XElement elDataEmissao = elIdentificacaoRps.Element(XName.Get("DataEmissao", xmlnsHost)) ?? elIdentificacaoRps.Element(XName.Get("DataEmissao"));

                // Both the DataEmissao element in the host namespace and one without a namespace
                // are accepted. A missing or unparsable value falls back to the current local
                // time. Parsing uses the current culture.
                DateTime dataHoraEmissao = DateTime.Now;
                if (!DateTime.TryParse(elDataEmissao?.Value, out dataHoraEmissao))
                {
                   dataHoraEmissao = DateTime.Now;
                }

                // - Local de emissão da Nota na Prefeitura.
				 string codigoMunicipio = elIdentificacao.Element(XName.Get("Ixvinia_IbgePrestador", xmlnsHost))?.Value;
                // The IBGE code feeds both the DPS Id and cLocEmi, so a missing or empty value
                // stops the conversion.
                if (string.IsNullOrEmpty(codigoMunicipio))
                {
                    throw new System.ApplicationException($"Não foi possível obter o código IBGE do Prestador no XML padrão: {xmlPadrao}");
                }

                // May be null. GerarDadosPrestador then writes an empty regEspTrib element,
                // because Escapar passes null through.
                string regimeEspecialPrestadorServico = elInfDeclaracaoPrestacaoServico.Element(XName.Get("RegimeEspecialTributacao", xmlnsHost))?.Value;

                StringBuilder parInfDPS = new StringBuilder();
                // The environment text is matched against TipoAmbiente member names ignoring case,
                // or taken as a numeric value. It is written below as its integer value. A text
                // that matches no member makes Enum.Parse throw.
                TipoAmbiente tipoAmb = (TipoAmbiente)Enum.Parse(typeof(TipoAmbiente), elAmbiente.Value, true);

                //Número da DPS.
                int.TryParse(elIdentificacaoRps.Element(XName.Get("Numero", xmlnsHost))?.Value, out int nDPS);
                //Número de série da DPS.
                int.TryParse(elIdentificacaoRps.Element(XName.Get("Serie", xmlnsHost))?.Value, out int numSerie);
                // Id da DPS.
                string idDPS = $"{codigoMunicipio:0000000}2{_emitente.CNPJ}{numSerie:00000}{nDPS:000000000000000}";

                // The DPS is built by string concatenation, not through an XML writer. Every value
                // taken from the input goes through Escapar so that characters such as & or <
                // cannot break the markup.
                parInfDPS.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                parInfDPS.AppendLine("<DPS xmlns=\"" + xmlns + "\" versao=\"1.01\">");
                // The Id is DPS plus idDPS. idDPS is the IBGE code as read, then a literal 2, then
                // the emitter CNPJ, the series padded to 5 digits and the number padded to 15. For
                // example, code 1234567, series 1 and number 42 give 1234567, 2, the CNPJ, 00001
                // and 000000000000042. A missing or non-numeric Numero or Serie leaves 0 and pads
                // to zeros.
                parInfDPS.AppendLine($"<infDPS Id=\"DPS{Escapar(idDPS)}\">");
                // Cast to int so the numeric value of the enum member is written, not its name.
                parInfDPS.AppendLine($"<tpAmb>{(int)tipoAmb}</tpAmb>");
                // ISO-style local time with the UTC offset, such as -03:00, taken from zzz.
                parInfDPS.AppendLine($"<dhEmi>{dataHoraEmissao:yyyy-MM-ddTHH:mm:sszzz}</dhEmi>");
                parInfDPS.AppendLine("<verAplic>HostMelleVik_3.11</verAplic>"); // Versão da aplicação.
                parInfDPS.AppendLine($"<serie>{numSerie}</serie>");
                parInfDPS.AppendLine($"<nDPS>{nDPS}</nDPS>");
                // The competence date is the date part of the same issue timestamp, so both fall
                // back together to the current time.
                parInfDPS.AppendLine($"<dCompet>{dataHoraEmissao:yyyy-MM-dd}</dCompet>");
                parInfDPS.AppendLine("<tpEmit>1</tpEmit>"); // Assumir que a emissão seja por prestador.
                parInfDPS.AppendLine($"<cLocEmi>{Escapar(codigoMunicipio)}</cLocEmi>");

                // The fragment order here fixes the child order of infDPS: prest, toma, serv,
                // valores, IBSCBS. GerarDadosTomador may return an empty string, in which case
                // only a line break is added and no toma group is written.
                parInfDPS.AppendLine(GerarDadosPrestador(elPrestador, elEndPrestador, elInfDeclaracaoPrestacaoServico, regimeEspecialPrestadorServico));
                parInfDPS.AppendLine(GerarDadosTomador(elTomador));
                parInfDPS.AppendLine(GerarDadosServico(elServico, elConstCivil));
                parInfDPS.AppendLine(GerarDadosValores(elPrestador, elServico ,elValoresServico, elInfDeclaracaoPrestacaoServico));
				parInfDPS.AppendLine(GerarDadosIBSCBS(elIBSCBS));

                parInfDPS.Append("</infDPS>");            
                parInfDPS.Append("</DPS>");

                return parInfDPS.ToString();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Gera dados do prestador referente a AIDF.
        /// Os dados necessários são retirados dos campos extras do HostMelleVik e informados no DPS.
        /// </summary>
        public string GerarDadosPrestador(XElement elPrestador, XElement elEndPrestador, XElement elDeclaracao, string regimeEspecial)
        {
            // Builds the prest group from the emitter configuration and the input. CNPJ and IM
            // come from _emitente. Phone, e-mail, CAEPF and tax regime come from the XML. Optional
            // elements are written only when their source text is non-empty.
            StringBuilder xmlDadosPrestador = new StringBuilder();

            //Dados do Prestador.
            string optanteSimplesNacional = elDeclaracao.Element(XName.Get("OptanteSimplesNacional", xmlnsHost))?.Value;
            
            // DDD and number are joined with nothing between them. For example, DDD 11 and number
            // 55550000 give fone 1155550000. With no DDD the number is used alone.
            string telPrestadorDDD = elPrestador.Element(XName.Get("Ixvinia_DDDPrestador", xmlnsHost))?.Value;
            string telPrestadorNumero = elPrestador.Element(XName.Get("Ixvinia_TelefonePrestador", xmlnsHost))?.Value;
            string email = elEndPrestador.Element(XName.Get("Ixvinia_Email", xmlnsHost))?.Value;

            string caepfPrestador = elPrestador.Element(XName.Get("CAEPF", xmlnsHost))?.Value;

            if (!string.IsNullOrEmpty(telPrestadorDDD))
                telPrestadorNumero = telPrestadorDDD + telPrestadorNumero;

            xmlDadosPrestador.AppendLine("<prest>");
            // The prestador CNPJ is taken from the configured emitter, not from the input, so it
            // always matches the CNPJ used in the DPS Id.
            xmlDadosPrestador.AppendLine("<CNPJ>" + Escapar(_emitente.CNPJ) + "</CNPJ>");
            if (!string.IsNullOrEmpty(caepfPrestador))
                xmlDadosPrestador.AppendLine("<CAEPF>" + Escapar(caepfPrestador) + "</CAEPF>");
            if (!string.IsNullOrWhiteSpace(_emitente.InscricaoMunicipal))
            {
                xmlDadosPrestador.AppendLine("<IM>" + Escapar(_emitente.InscricaoMunicipal) + "</IM>");
            }

            if (!string.IsNullOrEmpty(telPrestadorNumero))
                xmlDadosPrestador.AppendLine("<fone>" + Escapar(telPrestadorNumero) + "</fone>");
            if (!string.IsNullOrEmpty(email))
                xmlDadosPrestador.AppendLine("<email>" + Escapar(UtilNFSe.GetFirstEmail(email)) + "</email>");

            xmlDadosPrestador.AppendLine("<regTrib>");
            // opSimpNac is written even when the source element is absent, and then comes out
            // empty. The same source value decides below whether regApTribSN is added.
            xmlDadosPrestador.AppendLine("<opSimpNac>" + Escapar(optanteSimplesNacional) + "</opSimpNac>");

            // Campos do Simples Nacional.
            // Regime de Apuracao
            if (optanteSimplesNacional == "3")
            {
                // regApTribSN is emitted only when OptanteSimplesNacional is exactly the string 3,
                // and its value is copied from the declaration.
                xmlDadosPrestador.AppendLine("<regApTribSN>" +
                                              Escapar(elDeclaracao.Element(XName.Get("Ixvinia_RegTpTribSN", xmlnsHost))?.Value) +
                                              "</regApTribSN>");
            }

            // Written unconditionally, so a null regime produces an empty element.
            xmlDadosPrestador.AppendLine("<regEspTrib>" + Escapar(regimeEspecial) + "</regEspTrib>");

            xmlDadosPrestador.AppendLine("</regTrib>");
            xmlDadosPrestador.Append("</prest>");

            return xmlDadosPrestador.ToString();
        }

        /// <summary>
        /// Gera dados do Tomador referente a AIDF.
        /// Os dados necessários são retirados dos campos da Nota Fiscal do HostMelleVik e informados no DPS.
        /// </summary>
        public string GerarDadosTomador(XElement elTomador)
        {
            // Builds the toma group or returns an empty string. The empty result happens when
            // IdentificacaoTomador is missing, or when CPF, CNPJ and NIF are all absent, empty or
            // made only of zeros. A present IdentificacaoTomador without CpfCnpj throws. The
            // address and contact subgroups are optional.
            StringBuilder xmlDadosTomador = new StringBuilder();

            XElement elTomEnd = elTomador.Element(XName.Get("Endereco", xmlnsHost));
            XElement elTomContato = elTomador.Element(XName.Get("Contato", xmlnsHost));

            // The opening tag is added before the early returns. Those returns give string.Empty,
            // not the builder, so the open tag is discarded with it.
            xmlDadosTomador.AppendLine("<toma>");

            XElement elTomIdentificacao = elTomador.Element(XName.Get("IdentificacaoTomador", xmlnsHost));

            if (elTomador == null || elTomIdentificacao == null)
            {
                return string.Empty;
            }

            // The state code decides between a foreign and a national address below. It is null
            // when there is no Endereco.
            string uf = elTomEnd?.Element(XName.Get("Uf", xmlnsHost))?.Value;

            XElement elCpfCnpjTomador = elTomIdentificacao.Element(XName.Get("CpfCnpj", xmlnsHost)) ?? throw new System.ApplicationException($"Elemento CpfCnpj do Tomador não encontrado no XML: {elTomador}");

            XElement elCpfTomador = elCpfCnpjTomador.Element(XName.Get("Cpf", xmlnsHost));
            XElement elCnpjTomador = elCpfCnpjTomador.Element(XName.Get("Cnpj", xmlnsHost));
            XElement elNifTomador = elCpfCnpjTomador.Element(XName.Get("NIF", xmlnsHost));

            // A document made only of zeros counts as missing. For example, Cpf 00000000000 with
            // no Cnpj or NIF yields no toma group at all.
            if (!IsNotJustZeros(elCpfTomador?.Value) && !IsNotJustZeros(elCnpjTomador?.Value) && !IsNotJustZeros(elNifTomador?.Value))
                return string.Empty;

            string caepfTomador = elTomIdentificacao.Element(XName.Get("CAEPF", xmlnsHost))?.Value;

            // Only one identifier is written, chosen in the order CPF, CNPJ, NIF by element
            // presence. A present but all-zero Cpf is still chosen over a valid Cnpj, because the
            // zero check above only asks whether any of the three has a non-zero value.
            if (elCpfTomador != null)
                xmlDadosTomador.AppendLine("<CPF>" + Escapar(elCpfTomador.Value) + "</CPF>");
            else if (elCnpjTomador != null)
                xmlDadosTomador.AppendLine("<CNPJ>" + Escapar(elCnpjTomador.Value) + "</CNPJ>");
            else if (elNifTomador != null)
                xmlDadosTomador.AppendLine("<NIF>" + Escapar(elNifTomador.Value) + "</NIF>");

            if (!string.IsNullOrEmpty(caepfTomador))
                xmlDadosTomador.AppendLine("<CAEPF>" + Escapar(caepfTomador) + "</CAEPF>");

            // IM is added only when InscricaoMunicipal exists and has text.
            if (elTomIdentificacao.Element(XName.Get("InscricaoMunicipal", xmlnsHost)) != null && !string.IsNullOrEmpty(elTomIdentificacao.Element(XName.Get("InscricaoMunicipal", xmlnsHost))?.Value)) xmlDadosTomador.AppendLine("<IM>" + Escapar(elTomIdentificacao.Element(XName.Get("InscricaoMunicipal", xmlnsHost))?.Value) + "</IM>");

            // xNome is always written. With no RazaoSocial it is empty.
            xmlDadosTomador.AppendLine("<xNome>" + Escapar(elTomador.Element(XName.Get("RazaoSocial", xmlnsHost))?.Value) + "</xNome>");

            // Without an Endereco the optional end group is left out.
            if (elTomEnd != null)
            {
                xmlDadosTomador.AppendLine("<end>");

                // A state of EX, in any letter case, selects the foreign address group with
                // country, postal code, city and region. Any other value, including null, selects
                // the national group with municipality code and CEP.
                if (string.Equals(uf, "EX", StringComparison.OrdinalIgnoreCase))
                {
                    xmlDadosTomador.AppendLine("<endExt>");
                    xmlDadosTomador.AppendLine("<cPais>" + Escapar(elTomEnd.Element(XName.Get("CodigoPais", xmlnsHost))?.Value) +
                                               "</cPais>");
                    xmlDadosTomador.AppendLine("<cEndPost>" + Escapar(elTomEnd.Element(XName.Get("Cep", xmlnsHost))?.Value) + "</cEndPost>");
                    xmlDadosTomador.AppendLine("<xCidade>" + Escapar(elTomEnd.Element(XName.Get("Ixvinia_Cidade", xmlnsHost))?.Value) + "</xCidade>");
                    xmlDadosTomador.AppendLine("<xEstProvReg>" + Escapar(elTomEnd.Element(XName.Get("Ixvinia.UfExterior", xmlnsHost))?.Value) + "</xEstProvReg>");
                    xmlDadosTomador.AppendLine("</endExt>");
                }
                else
                {
                    xmlDadosTomador.AppendLine("<endNac>");
                    xmlDadosTomador.AppendLine("<cMun>" +
                                               Escapar(elTomEnd.Element(XName.Get("CodigoMunicipio", xmlnsHost))?.Value) + "</cMun>");
                    xmlDadosTomador.AppendLine("<CEP>" + Escapar(elTomEnd.Element(XName.Get("Cep", xmlnsHost))?.Value) + "</CEP>");
                    xmlDadosTomador.AppendLine("</endNac>");
                }

                // Street, number and district follow either address variant. Complement is the
                // only optional line.
                xmlDadosTomador.AppendLine("<xLgr>" +
                                           Escapar(elTomEnd.Element(XName.Get("Endereco", xmlnsHost))?.Value) + "</xLgr>");

                xmlDadosTomador.AppendLine("<nro>" +
                                           Escapar(elTomEnd.Element(XName.Get("Numero", xmlnsHost))?.Value) + "</nro>");

                if (!string.IsNullOrEmpty(elTomEnd.Element(XName.Get("Complemento", xmlnsHost))?.Value))
                    xmlDadosTomador.AppendLine("<xCpl>" +
                                               Escapar(elTomEnd.Element(XName.Get("Complemento", xmlnsHost))?.Value) + "</xCpl>");

                xmlDadosTomador.AppendLine("<xBairro>" +
                                           Escapar(elTomEnd.Element(XName.Get("Bairro", xmlnsHost))?.Value) + "</xBairro>");

                xmlDadosTomador.AppendLine("</end>");
            }

            // Only phone and e-mail are written from the contact group, and each only when
            // non-empty. The DDD read here is not combined with the phone, unlike in the prestador
            // group.
            if (elTomContato != null)
            {
                string dddTomador = elTomContato.Element(XName.Get("Ixvinia_DDDTomador", xmlnsHost))?.Value;
                string telefoneTomador = elTomContato.Element(XName.Get("Telefone", xmlnsHost))?.Value;
                string emailTomador = elTomContato.Element(XName.Get("Email", xmlnsHost))?.Value;

                if (!string.IsNullOrEmpty(telefoneTomador))
                    xmlDadosTomador.AppendLine("<fone>" + Escapar(telefoneTomador) + "</fone>");
                if (!string.IsNullOrEmpty(emailTomador))
                    xmlDadosTomador.AppendLine("<email>" + Escapar(UtilNFSe.GetFirstEmail(emailTomador)) + "</email>");
            }

            xmlDadosTomador.Append("</toma>");

            return xmlDadosTomador.ToString();
        }

        /// <summary>
        /// Gera dados de Serviços referente a AIDF.
        /// Os dados necessários são retirados dos campos da Nota Fiscal e Serviços do HostMelleVik e informados no DPS.
        /// </summary>
        public string GerarDadosServico(XElement elServico, XElement elConstrucao) 
        {
            // Builds the serv group: place of service, service codes and description, and then the
            // optional obra and infoCompl subgroups. Whether each optional group appears depends
            // on whether its source text is non-empty.
            string codPais = elServico.Element(XName.Get("Ixvinia_PaisPrestacao", xmlnsHost))?.Value;
            string ixviniaObs = elServico.Element(XName.Get("Ixvinia_Observacoes", xmlnsHost))?.Value;

            string inscricaoImobiliaria = elConstrucao?.Element(XName.Get("CodigoObra", xmlnsHost))?.Value;
            string codArt = elConstrucao?.Element(XName.Get("Art", xmlnsHost))?.Value;

            // The internal contributor code is taken from the first item only. With no item list
            // or an empty list it stays empty and cIntContrib is not written.
            var elItensServico = elServico.Element(XName.Get("Ixvinia_ItensServico", xmlnsHost))?.Elements();
            string ixviniaContribInterno = string.Empty;
            if (elItensServico != null)
            {
                XElement elIxviniaCodigoInterno = elItensServico.FirstOrDefault();
                if (elIxviniaCodigoInterno != null)
                    ixviniaContribInterno = elIxviniaCodigoInterno.Element(XName.Get("Ixvinia_CodigoInterno", xmlnsHost))?.Value;
            }

            StringBuilder xmlDadosServico = new StringBuilder();

            xmlDadosServico.AppendLine("<serv>");

            xmlDadosServico.AppendLine("<locPrest>");

            // cLocPrestacao is always written, from MunicipioIncidencia. The same value is
            // compared with the prestador municipality in GerarDadosValores.
            xmlDadosServico.AppendLine("<cLocPrestacao>" + Escapar(elServico.Element(XName.Get("MunicipioIncidencia", xmlnsHost))?.Value) + "</cLocPrestacao>");

            if (!string.IsNullOrEmpty(codPais))
                xmlDadosServico.AppendLine("<cPaisPrestacao>" + Escapar(codPais) + "</cPaisPrestacao>");
            xmlDadosServico.AppendLine("</locPrest>");

            xmlDadosServico.AppendLine("<cServ>");
            // Dots are removed from the tax code. For example, 01.02.03 becomes 010203. A missing
            // element gives null, which Escapar passes on, so cTribNac comes out empty.
            string cTribNac = elServico.Element(XName.Get("CodigoTributacaoMunicipio", xmlnsHost))?.Value.Replace(".", "");

            xmlDadosServico.AppendLine("<cTribNac>" + Escapar(cTribNac) + "</cTribNac>");

            if (!string.IsNullOrEmpty(elServico.Element(XName.Get("Ixvinia_cTribMun", xmlnsHost))?.Value))
                xmlDadosServico.AppendLine("<cTribMun>" + Escapar(elServico.Element(XName.Get("Ixvinia_cTribMun", xmlnsHost))?.Value) + "</cTribMun>");

            xmlDadosServico.AppendLine("<xDescServ>" + Escapar(elServico.Element(XName.Get("Discriminacao", xmlnsHost))?.Value) + "</xDescServ>");

            // Same dot stripping for the NBS code. For example, 1.0101.00.00 becomes 101010000.
            string nbs = elServico.Element(XName.Get("CodigoNbs", xmlnsHost))?.Value.Replace(".", "");

            xmlDadosServico.AppendLine("<cNBS>" + Escapar(nbs) + "</cNBS>");

            if (!string.IsNullOrEmpty(ixviniaContribInterno))
                xmlDadosServico.AppendLine("<cIntContrib>" + Escapar(ixviniaContribInterno) + "</cIntContrib>");

            xmlDadosServico.AppendLine("</cServ>");

            // The obra group is added only when CodigoObra has text, so GerarDadosConstrucaoCivil
            // is entered from here with a construction code present.
            if (!string.IsNullOrEmpty(inscricaoImobiliaria))
                xmlDadosServico.AppendLine(GerarDadosConstrucaoCivil(elConstrucao));

            // infoCompl appears when either the ART code or the observations text is non-empty.
            // GerarDadosInfoCompl then writes only the non-empty parts.
            if (!string.IsNullOrEmpty(codArt) || !string.IsNullOrEmpty(ixviniaObs))
                xmlDadosServico.AppendLine(GerarDadosInfoCompl(codArt, ixviniaObs));

            xmlDadosServico.Append("</serv>");

            return xmlDadosServico.ToString();
        }

        /// <summary>
        /// Gera dados da Construção Civil (obra).
        /// Os dados necessários são retirados dos campos da Nota Fiscal do HostMelleVik e informados no DPS.
        /// </summary>
        public string GerarDadosConstrucaoCivil(XElement elConstrucao)
        {
            // Builds the obra group. The optional property registration comes first. Then a
            // non-empty CodigoObra produces cObra. Without one, a site address is written, in
            // foreign form when a city element with text is present and otherwise as a CEP.
            StringBuilder xmlConstrucaoCivil = new StringBuilder();

            xmlConstrucaoCivil.AppendLine("<obra>");

            string codObra = elConstrucao.Element(XName.Get("CodigoObra", xmlnsHost))?.Value;
            string inscImobFisc = elConstrucao.Element(XName.Get("Ixvinia_InscImobFisc", xmlnsHost))?.Value;

            if (!string.IsNullOrEmpty(inscImobFisc))
                xmlConstrucaoCivil.AppendLine("<inscImobFisc>" + Escapar(inscImobFisc) + "</inscImobFisc>");

            if (!string.IsNullOrEmpty(codObra))
                xmlConstrucaoCivil.AppendLine("<cObra>" + Escapar(codObra) + "</cObra>");
            else
            {
                xmlConstrucaoCivil.AppendLine("<end>");
                // This presence check and the CEP read in the foreign branch look up names with no
                // namespace. The city, region and national CEP reads use the host namespace.
                if (elConstrucao.Element(XName.Get("Ixvinia_Cidade_Exterior_Obra")) != null && !string.IsNullOrEmpty(elConstrucao.Element(XName.Get("Ixvinia_Cidade_Exterior_Obra"))?.Value))
                {
                    xmlConstrucaoCivil.AppendLine("<endExt>");
                    xmlConstrucaoCivil.AppendLine("<cEndPost>" + Escapar(elConstrucao.Element(XName.Get("Ixvinia_Cep_Obra"))?.Value) + "</cEndPost>");
                    xmlConstrucaoCivil.AppendLine("<xCidade>" + Escapar(elConstrucao.Element(XName.Get("Ixvinia_Cidade_Exterior_Obra", xmlnsHost))?.Value) + "</xCidade>");
                    xmlConstrucaoCivil.AppendLine("<xEstProvReg>" + Escapar(elConstrucao.Element(XName.Get("Ixvinia_Estado_Regiao_Exterior_Obra", xmlnsHost))?.Value) + "</xEstProvReg>");
                    xmlConstrucaoCivil.AppendLine("</endExt>");
                }
                else
                    xmlConstrucaoCivil.AppendLine("<CEP>" + Escapar(elConstrucao.Element(XName.Get("Ixvinia_Cep_Obra", xmlnsHost))?.Value) + "</CEP>");

                xmlConstrucaoCivil.AppendLine("<xLgr>" + Escapar(elConstrucao.Element(XName.Get("Ixvinia_Logradouro_Obra", xmlnsHost))?.Value) + "</xLgr>");
                xmlConstrucaoCivil.AppendLine("<nro>" + Escapar(elConstrucao.Element(XName.Get("Ixvinia_Logradouro_Numero_Obra", xmlnsHost))?.Value) + "</nro>");
                if (!string.IsNullOrEmpty(elConstrucao.Element(XName.Get("Ixvinia_Logradouro_Complemento_Obra", xmlnsHost))?.Value))
                    xmlConstrucaoCivil.AppendLine("<xCpl>" + Escapar(elConstrucao.Element(XName.Get("Ixvinia_Logradouro_Complemento_Obra", xmlnsHost))?.Value) + "</xCpl>");
                xmlConstrucaoCivil.AppendLine("<xBairro>" + Escapar(elConstrucao.Element(XName.Get("Ixvinia_Bairro_Obra", xmlnsHost))?.Value) + "</xBairro>");

                xmlConstrucaoCivil.AppendLine("</end>");
            }
            
            xmlConstrucaoCivil.Append("</obra>");

            return xmlConstrucaoCivil.ToString();
        }

        /// <summary>
        /// Writes infoCompl with idDocTec from the ART code and xInfComp from the observations,
        /// skipping whichever is empty. Called only when at least one has text, so the group is
        /// never empty from GerarDadosServico.
        /// </summary>
        public string GerarDadosInfoCompl(string codArt, string ixviniaObs)
        {   
            StringBuilder xmlInfoCompl = new StringBuilder();

            xmlInfoCompl.AppendLine("<infoCompl>");

            if (!string.IsNullOrEmpty(codArt))
                xmlInfoCompl.AppendLine("<idDocTec>" + Escapar(codArt) + "</idDocTec>");

            if (!string.IsNullOrEmpty(ixviniaObs))
                xmlInfoCompl.AppendLine("<xInfComp>" + Escapar(ixviniaObs) + "</xInfComp>");

            xmlInfoCompl.Append("</infoCompl>");

            return xmlInfoCompl.ToString();
        }

        /// <summary>
        /// Builds the valores group: service value, discounts, then trib with municipal, federal
        /// and total-tax subgroups. Numbers are written with two decimals and a point through
        /// InvariantCulture. For example, source text 12,5 is parsed as 12.5 and written as 12.50.
        /// </summary>
        public string GerarDadosValores(XElement elPrestador, XElement elServico, XElement elValores, XElement elDeclaracao)
        {
            StringBuilder xmlValores = new StringBuilder();

            // Optional total-tax source group. vTotTrib and pTotTrib are read only from inside it,
            // so both are null when it is absent.
            XElement totTrib = elValores.Element(XName.Get("Ixvinia_TotTrib", xmlnsHost));
            XElement vTotTrib = totTrib?.Element(XName.Get("Ixvinia_vTotTrib", xmlnsHost));
            XElement pTotTrib = totTrib?.Element(XName.Get("Ixvinia_pTotTrib", xmlnsHost));

            // Defaults stay 0 when the corresponding source group or element is missing.
            decimal vTotTribFed = 0;
            decimal vTotTribEst = 0;
            decimal vTotTribMun = 0;
            decimal pTotTribFed = 0;
            decimal pTotTribEst = 0;
            decimal pTotTribMun = 0;

            // Each decimal source value has its point turned into a comma and is parsed with a
            // comma as the decimal separator. A missing or unparsable value leaves 0.
            int.TryParse(elValores.Element(XName.Get("Ixvinia_PisCofinsRet", xmlnsHost))?.Value, out int tpRetPisCofins);
            decimal.TryParse(elValores.Element(XName.Get("DescontoIncondicionado", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out decimal vDescIncond);
            decimal.TryParse(elValores.Element(XName.Get("DescontoCondicionado", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out decimal vDescCond);
            decimal.TryParse(elValores.Element(XName.Get("Ixvinia_BasePisCofins", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out decimal vBCPisCofins);
            decimal.TryParse(elValores.Element(XName.Get("Ixvinia_BasePisCofins_Escriturado", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out decimal vBCPisCofins_Esc);
            decimal.TryParse(elValores.Element(XName.Get("Ixvinia_AliqPis", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out decimal pAliqPis);
            decimal.TryParse(elValores.Element(XName.Get("Ixvinia_AliqPis_Escriturado", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out decimal pAliqPis_Esc);
            decimal.TryParse(elValores.Element(XName.Get("ValorPis", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out decimal valorPis);
            decimal.TryParse(elValores.Element(XName.Get("Ixvinia_ValorPis_Escriturado", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out decimal valorPis_Esc);
            decimal.TryParse(elValores.Element(XName.Get("Ixvinia_AliqCofins", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out decimal pAliqCofins);
            decimal.TryParse(elValores.Element(XName.Get("Ixvinia_AliqCofins_Escriturado", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out decimal pAliqCofins_Esc);
            decimal.TryParse(elValores.Element(XName.Get("ValorCofins", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out decimal valorCofins);
            decimal.TryParse(elValores.Element(XName.Get("Ixvinia_ValorCofins_Escriturado", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out decimal valorCofins_Esc);
            decimal.TryParse(elValores.Element(XName.Get("ValorInss", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out decimal valorInss);
            decimal.TryParse(elValores.Element(XName.Get("ValorIr", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out decimal valorIr);
            decimal.TryParse(elValores.Element(XName.Get("ValorCsll", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out decimal valorCsll);
            decimal.TryParse(elValores.Element(XName.Get("Ixvinia_ValorCsll_Escriturado", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out decimal valorCsll_Esc);
            decimal.TryParse(elValores.Element(XName.Get("Aliquota", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out decimal pAliqIss);
            // Source code 1 is mapped to 2. Any other value, including a missing or non-numeric
            // one that parses to 0, is mapped to 1.
            int.TryParse(elServico.Element(XName.Get("IssRetido", xmlnsHost))?.Value, out int tpRetIssqn);
            if (tpRetIssqn == 1)
                tpRetIssqn = 2;
            else
                tpRetIssqn = 1;

            #region TotTrib

            // The federal, state and municipal amounts are parsed only when their group exists. A
            // failed parse sets the out variable to 0.
            if (vTotTrib != null)
            {
                decimal.TryParse(vTotTrib.Element(XName.Get("Ixvinia_vTotTribFed", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out vTotTribFed);
                decimal.TryParse(vTotTrib.Element(XName.Get("Ixvinia_vTotTribEst", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out vTotTribEst);
                decimal.TryParse(vTotTrib.Element(XName.Get("Ixvinia_vTotTribMun", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out vTotTribMun);
            }
                
            if (pTotTrib != null)
            {
                decimal.TryParse(pTotTrib.Element(XName.Get("Ixvinia_pTotTribFed", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out pTotTribFed);
                decimal.TryParse(pTotTrib.Element(XName.Get("Ixvinia_pTotTribEst", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out pTotTribEst);
                decimal.TryParse(pTotTrib.Element(XName.Get("Ixvinia_pTotTribMun", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out pTotTribMun);
            }
                
            #endregion
            
            xmlValores.AppendLine("<valores>");

            xmlValores.AppendLine("<vServPrest>");
            // vServ copies the source text as is, escaped but not parsed or reformatted, unlike
            // the other amounts in this group.
            xmlValores.AppendLine("<vServ>" + Escapar(elValores.Element(XName.Get("ValorServicos", xmlnsHost))?.Value) + "</vServ>");
            xmlValores.AppendLine("</vServPrest>");

            // The discount group is written only when at least one discount is positive. Inside
            // it, each discount appears only when it is positive.
            if (vDescIncond > 0 || vDescCond > 0)
            {
                xmlValores.AppendLine("<vDescCondIncond>");
                if (vDescIncond > 0)
                    xmlValores.AppendLine("<vDescIncond>" + vDescIncond.ToString("#0.00", CultureInfo.InvariantCulture) + "</vDescIncond>");
                if (vDescCond > 0)
                    xmlValores.AppendLine("<vDescCond>" + vDescCond.ToString("0.00", CultureInfo.InvariantCulture) + "</vDescCond>");
                xmlValores.AppendLine("</vDescCondIncond>");
            }

            xmlValores.AppendLine("<trib>");

            #region Tributacao Municipal
            
            // tribISSQN is written as the parsed integer, 0 when missing. The value 2 additionally
            // emits tpImunidade.
            int.TryParse(elServico.Element(XName.Get("ExigibilidadeIss", xmlnsHost))?.Value, out int tribISSQN);
            xmlValores.AppendLine("<tribMun>");
            xmlValores.AppendLine($"<tribISSQN>{tribISSQN}</tribISSQN>");
            if (tribISSQN == 2)
                xmlValores.AppendLine("<tpImunidade>" + Escapar(elServico.Element(XName.Get("Ixvinia_TpImunidade", xmlnsHost))?.Value) + "</tpImunidade>");
            xmlValores.AppendLine($"<tpRetISSQN>{tpRetIssqn}</tpRetISSQN>");
            
            string optanteSN = elDeclaracao.Element(XName.Get("OptanteSimplesNacional", xmlnsHost))?.Value;
            string cLocIncidencia = elServico.Element(XName.Get("MunicipioIncidencia", xmlnsHost))?.Value;
            XElement elEndPrestador = elPrestador.Element(XName.Get("Ixvinia_EnderecoPrestador", xmlnsHost));
            // Requires the prestador address group. The caller already made it mandatory when
            // locating it for GerarDadosPrestador.
            string cMunPrestador = elEndPrestador.Element(XName.Get("Ixvinia_CodMunicipio", xmlnsHost))?.Value;
            decimal.TryParse(elServico.Element(XName.Get("Ixvinia_ValorIssRetido", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out decimal valorIssRetido);

            // By && precedence this reads (pAliq > 0 and SN option 3 and retained ISS > 0) or
            // (incidence municipality differs from the prestador one and pAliq > 0 and retained
            // ISS > 0). Both branches need a positive rate and a positive retained ISS.
            if (pAliqIss > 0 && optanteSN == "3" && valorIssRetido > 0 || cLocIncidencia != cMunPrestador && pAliqIss > 0 && valorIssRetido > 0)
                xmlValores.AppendLine("<pAliq>" + pAliqIss.ToString("0.00", CultureInfo.InvariantCulture) + "</pAliq>");

            xmlValores.AppendLine("</tribMun>");
            
            #endregion
            
            #region Tributacao Federal
            
            xmlValores.AppendLine("<tribFed>");
            xmlValores.AppendLine("<piscofins>");
            // The PIS/COFINS base, rates and values use the _Escriturado source elements. The
            // plain base, rate and value parsed above are not written here. Missing values come
            // out as 0.00.
            xmlValores.AppendLine("<CST>" + Escapar(elValores.Element(XName.Get("Ixvinia_CSTPisCofins", xmlnsHost))?.Value) + "</CST>");
            xmlValores.AppendLine("<vBCPisCofins>" + vBCPisCofins_Esc.ToString("0.00", CultureInfo.InvariantCulture) + "</vBCPisCofins>");
            xmlValores.AppendLine("<pAliqPis>" + pAliqPis_Esc.ToString("0.00", CultureInfo.InvariantCulture) + "</pAliqPis>");
            xmlValores.AppendLine("<pAliqCofins>" + pAliqCofins_Esc.ToString("0.00", CultureInfo.InvariantCulture) + "</pAliqCofins>");
            xmlValores.AppendLine("<vPis>" + valorPis_Esc.ToString("0.00", CultureInfo.InvariantCulture) + "</vPis>");
            xmlValores.AppendLine("<vCofins>" + valorCofins_Esc.ToString("0.00", CultureInfo.InvariantCulture) + "</vCofins>");
            xmlValores.AppendLine($"<tpRetPisCofins>{tpRetPisCofins}</tpRetPisCofins>");
            xmlValores.AppendLine("</piscofins>");

            // The CP, IRRF and CSLL retentions are each written only when positive.
            if (valorInss > 0) xmlValores.AppendLine("<vRetCP>" + valorInss.ToString("0.00", CultureInfo.InvariantCulture) + "</vRetCP>");
            if (valorIr > 0) xmlValores.AppendLine("<vRetIRRF>" + valorIr.ToString("0.00", CultureInfo.InvariantCulture) + "</vRetIRRF>");
            if (valorCsll > 0) xmlValores.AppendLine("<vRetCSLL>" + valorCsll.ToString("0.00", CultureInfo.InvariantCulture) + "</vRetCSLL>");

            xmlValores.AppendLine("</tribFed>");
            
            #endregion
            
            #region totTrib
            
            // totTrib is always written. When the source has no Ixvinia_TotTrib, it stays empty.
            xmlValores.AppendLine("<totTrib>");

            // Inside totTrib, vTotTrib takes precedence. When it is written, pTotTrib and
            // indTotTrib are skipped.
            if (totTrib != null)
            {
                bool totBlock = false;
                if (vTotTrib != null)
                {
                    xmlValores.AppendLine("<vTotTrib>");
                    xmlValores.AppendLine("<vTotTribFed>" + vTotTribFed.ToString("0.00", CultureInfo.InvariantCulture) + "</vTotTribFed>");
                    xmlValores.AppendLine("<vTotTribEst>" + vTotTribEst.ToString("0.00", CultureInfo.InvariantCulture) + "</vTotTribEst>");
                    xmlValores.AppendLine("<vTotTribMun>" + vTotTribMun.ToString("0.00", CultureInfo.InvariantCulture) + "</vTotTribMun>");
                    xmlValores.AppendLine("</vTotTrib>");
                    totBlock = true;
                }

                // pTotTrib is used only when there is no vTotTrib.
                if (pTotTrib != null && !totBlock)
                {
                    xmlValores.AppendLine("<pTotTrib>");
                    xmlValores.AppendLine("<pTotTribFed>" + pTotTribFed.ToString("0.00", CultureInfo.InvariantCulture) + "</pTotTribFed>");
                    xmlValores.AppendLine("<pTotTribEst>" + pTotTribEst.ToString("0.00", CultureInfo.InvariantCulture) + "</pTotTribEst>");
                    xmlValores.AppendLine("<pTotTribMun>" + pTotTribMun.ToString("0.00", CultureInfo.InvariantCulture) + "</pTotTribMun>");
                    xmlValores.AppendLine("</pTotTrib>");
                }

                // indTotTrib is copied when vTotTrib was not written, the source has the indicator
                // and the SN option is not 1. It can follow a pTotTrib block.
                if (!totBlock)
                {
                    if (totTrib.Element(XName.Get("Ixvinia_indTotTrib", xmlnsHost)) != null && !optanteSN.Equals("1"))
                        xmlValores.AppendLine("<indTotTrib>" + Escapar(totTrib.Element(XName.Get("Ixvinia_indTotTrib", xmlnsHost))?.Value) + "</indTotTrib>");
                }

                // pTotTribSN does not depend on the amount or percentage blocks. It needs only the
                // source element and an SN option other than 1.
                if (totTrib.Element(XName.Get("Ixvinia_pTotTribSN", xmlnsHost)) != null && !optanteSN.Equals("1"))
                    xmlValores.AppendLine("<pTotTribSN>" + Escapar(totTrib.Element(XName.Get("Ixvinia_pTotTribSN", xmlnsHost))?.Value) + "</pTotTribSN>");
            }
            
            #endregion
            
            xmlValores.AppendLine("</totTrib>");
            
            xmlValores.AppendLine("</trib>");

            xmlValores.Append("</valores>");

            return xmlValores.ToString();
        }

        /// <summary>
        /// Builds the IBSCBS group from the required source group. The header fields are followed
        /// by valores/trib/gIBSCBS with CST, classification, optional presumed-credit code and
        /// optional gTribRegular.
        /// </summary>
        private string GerarDadosIBSCBS(XElement elIbsCbs)
        {
            // These lookups are chained without null checks. A missing valores, trib or gIBSCBS
            // makes a later .Element call throw a NullReferenceException.
            XElement elValores = elIbsCbs.Element(XName.Get("valores", xmlnsHost));
            XElement elTrib = elValores.Element(XName.Get("trib", xmlnsHost));
            XElement elGibsCbs = elTrib.Element(XName.Get("gIBSCBS", xmlnsHost));
            XElement elTribRegular = elGibsCbs.Element(XName.Get("gTribRegular", xmlnsHost));
            XElement elDif = elGibsCbs.Element(XName.Get("gDif", xmlnsHost));
            
            StringBuilder sbIbsCbs = new StringBuilder();

            sbIbsCbs.AppendLine("<IBSCBS>");
            
            // finNFSe, indFinal and indDest are always written and come out empty when absent.
            sbIbsCbs.AppendLine("<finNFSe>" + Escapar(elIbsCbs.Element(XName.Get("finNFSe", xmlnsHost))?.Value) + "</finNFSe>");
            sbIbsCbs.AppendLine("<indFinal>" + Escapar(elIbsCbs.Element(XName.Get("indFinal", xmlnsHost))?.Value) + "</indFinal>");
            
            string cIndOp = elIbsCbs.Element(XName.Get("cIndOp", xmlnsHost))?.Value;
            // An absent or empty cIndOp is replaced by the fixed default 050101.
            if (string.IsNullOrEmpty(cIndOp))
            {
                cIndOp = "050101";
            }

            sbIbsCbs.AppendLine("<cIndOp>" + Escapar(cIndOp) + "</cIndOp>");
            
            // tpOper and gRefNFSe are copied as text only when non-empty. gRefNFSe is written with
            // its escaped text value, not its child elements.
            if (!string.IsNullOrEmpty(elIbsCbs.Element(XName.Get("tpOper", xmlnsHost))?.Value))
                sbIbsCbs.AppendLine("<tpOper>" + Escapar(elIbsCbs.Element(XName.Get("tpOper", xmlnsHost))?.Value) + "</tpOper>");
            if (!string.IsNullOrEmpty(elIbsCbs.Element(XName.Get("gRefNFSe", xmlnsHost))?.Value))
                sbIbsCbs.AppendLine("<gRefNFSe>" + Escapar(elIbsCbs.Element(XName.Get("gRefNFSe", xmlnsHost))?.Value) + "</gRefNFSe>");
            if (!string.IsNullOrEmpty(elIbsCbs.Element(XName.Get("tpEnteGov", xmlnsHost))?.Value))
            {
                string tpEnteGov = elIbsCbs.Element(XName.Get("tpEnteGov", xmlnsHost))?.Value;
                // A tpEnteGov of exactly 0 is treated as not informed and is omitted.
                if (tpEnteGov != "0")
                    sbIbsCbs.AppendLine(
                        "<tpEnteGov>" + Escapar(elIbsCbs.Element(XName.Get("tpEnteGov", xmlnsHost))?.Value) + "</tpEnteGov>");
            }
            
            sbIbsCbs.AppendLine("<indDest>" + Escapar(elIbsCbs.Element(XName.Get("indDest", xmlnsHost))?.Value) + "</indDest>");
            
            sbIbsCbs.AppendLine("<valores>");
            
            sbIbsCbs.AppendLine("<trib>");
            
            sbIbsCbs.AppendLine("<gIBSCBS>");
            sbIbsCbs.AppendLine("<CST>" + Escapar(elGibsCbs.Element(XName.Get("CST", xmlnsHost))?.Value) + "</CST>");
            sbIbsCbs.AppendLine("<cClassTrib>" + Escapar(elGibsCbs.Element(XName.Get("cClassTrib", xmlnsHost))?.Value) + "</cClassTrib>");

            // cCredPres is written only when the element exists and has text.
            if (elGibsCbs.Element(XName.Get("cCredPres", xmlnsHost)) != null &&
                !string.IsNullOrEmpty(elGibsCbs.Element(XName.Get("cCredPres", xmlnsHost))?.Value))
                sbIbsCbs.AppendLine("<cCredPres>" + Escapar(elGibsCbs.Element(XName.Get("cCredPres", xmlnsHost))?.Value) + "</cCredPres>");


            // gTribRegular is written only when at least one of CSTReg or cClassTribReg has text,
            // and then it contains just the non-empty ones.
            if (elTribRegular != null)
            {
                string cstReg = elTribRegular.Element(XName.Get("CSTReg", xmlnsHost))?.Value;
                string cClassTribReg = elTribRegular.Element(XName.Get("cClassTribReg", xmlnsHost))?.Value;

                if (!string.IsNullOrEmpty(cstReg) || !string.IsNullOrEmpty(cClassTribReg))
                {
                    sbIbsCbs.AppendLine("<gTribRegular>");

                    if (!string.IsNullOrEmpty(cstReg))
                        sbIbsCbs.AppendLine("<CSTReg>" + Escapar(cstReg) + "</CSTReg>");
                   
                    if (!string.IsNullOrEmpty(cClassTribReg))
                        sbIbsCbs.AppendLine("<cClassTribReg>" + Escapar(cClassTribReg) + "</cClassTribReg>");

                    sbIbsCbs.AppendLine("</gTribRegular>");
                }
            }
                
            sbIbsCbs.AppendLine("</gIBSCBS>");

            sbIbsCbs.AppendLine("</trib>");

            sbIbsCbs.AppendLine("</valores>");
            
            sbIbsCbs.Append("</IBSCBS>");

            return sbIbsCbs.ToString();
        }

        /// <summary>
        /// The lot path is not supported for this layout. Calls always throw
        /// NotImplementedException, and single-note generation goes through ObterLote.
        /// </summary>
        public string TransformarXmlLotePadraoEmXmlEspecifico(string xmlPadrao)
        {
            throw new NotImplementedException("Envio por lote não implementado para o padrão Nacional");
        }

        #endregion

        #region Métodos Privados

        /// <summary>
        /// Note extraction must run before signing: ProcessarNota adds the note to the lot, and
        /// AssinarDPS then stores the signed DPS on that same lot.
        /// </summary>
        private LoteNFSe ProcessaGeracaoNota()
        {

            ProcessarNota();
            AssinarDPS();

            return _loteAProcessar;
        }

        private void ProcessarNota()
        {
            // Expects a root whose infDPS child is in the DPS namespace. A different root
            // structure leaves infDPS null, and the following Element call then throws.
            XDocument loteXml = XDocument.Parse(_xmlEnvio);
            XElement elRaiz = loteXml.Root;
            XElement infDPS = elRaiz.Element(XName.Get("infDPS", xmlns));
            NotaFiscalServico nfServico = new NotaFiscalServico
            {
                IdEmitente = _emitente.Id
            };

            XElement elNDPS = infDPS.Element(XName.Get("nDPS", xmlns));
            XElement elSerie = infDPS.Element(XName.Get("serie", xmlns));
            // Convert.ToInt32 throws on non-numeric text. A missing nDPS leaves NumeroRps at its
            // default.
            if (elNDPS != null)
                nfServico.NumeroRps = Convert.ToInt32(elNDPS.Value);

            if (elSerie != null)
            {
                string serie = elSerie?.Value;
                // A series longer than 3 characters loses its first two. For example, 00012
                // becomes 012, while 1 or 123 is kept unchanged.
                if (serie.Length > 3)
                    nfServico.Serie = serie.Substring(2);
                else
                    nfServico.Serie = serie;
            }

            XmlReader xmlReader = infDPS.CreateReader();
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(xmlReader);

            // NotaXml holds the unsigned infDPS text, because it is taken from the parsed DPS
            // before AssinarDPS runs.
            nfServico.NotaXml = infDPS.ToString();

            // The note and the lot reference each other: the note points to the lot and is added
            // to its collection.
            nfServico.Lote = _loteAProcessar;

            _loteAProcessar.IncluirNotaFiscalServico(nfServico);

        }

        /// <summary>
        /// Signs the stored DPS text with the configured certificate, passing infDPS and DPS as
        /// element names, and saves the string returned by the signer as the lot's generated XML.
        /// </summary>
        private void AssinarDPS()
        {
            AssinadorXMLAbrasf assinadorXml = new AssinadorXMLAbrasf(_certificateX509, _xmlEnvio);
            _loteAProcessar.SetXmlLoteGerado(assinadorXml.AssinarMensagemXml("infDPS", "DPS"));
        }

        /// <summary>
        /// Validates the lot's generated XML against the national schema set. On failure it records
        /// the validator message in MensagemPreValidacao instead of throwing, so it must run after
        /// AssinarDPS has set XmlLoteGerado.
        /// </summary>
        private void ValidarSchema()
        {
            try
            {
                Dictionary<Stream, string> schemaNFSeNacionalColl = SchemasAbrasf.ObterSchemasNFSeNacionalVersao100();
                ValidadorSchema validador = new ValidadorSchema(schemaNFSeNacionalColl)
                {
                    ArquivoXML = _loteAProcessar.XmlLoteGerado
                };

                if (!validador.Validar())
                    _loteAProcessar.MensagemPreValidacao = validador.Mensagem;

            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        /// <summary>
        /// Replaces the XML-special characters &lt;, &gt;, &amp;, " and ' with entities. For
        /// example, A&amp;B becomes A&amp;amp;B. Null stays null, and concatenating it produces an
        /// empty element such as &lt;IM&gt;&lt;/IM&gt;.
        /// </summary>
        private static string Escapar(string valor)
        {
            return valor == null ? null : SecurityElement.Escape(valor);
        }

        /// <summary>
        /// Returns true when the text has at least one character other than 0. For example, 000
        /// gives false and 0010 gives true. Null or empty gives false, so absent documents and
        /// all-zero documents are treated the same.
        /// </summary>
        private bool IsNotJustZeros(string input)
        {
            if (string.IsNullOrEmpty(input))
                return false;
            foreach (var character in input)
            {
                if (character != '0')
                    return true;
            }

            return false;
        }

        #endregion
    }
}
