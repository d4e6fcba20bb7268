/*
 * Converts a standard NFS-e lot XML into a flat ReqEnvioLoteRPS document, and turns an XML given
 * to ObterLote into a lot holding one service note. SetConfiguracao stores the emitter,
 * certificate and web service. The transform then parses the input, takes the first RPS
 * declaration and joins the strings built by the ObterDados* helpers, each of which escapes the
 * values it copies. While building the services part, the transform also stores the items element
 * that ObterItensNota returns later. ObterLote deserializes its XML, builds a NotaFiscalServico
 * and attaches it to the single lot object this instance owns. SetConfiguracao must run before
 * both the transform and ObterLote, because both read _emitente.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using MelleVik.Modelo.Repositorios;

namespace MelleVik.Aplicacao.NFSe.Processador.EddyData
{
    public class ProcessadorLoteEddyData : IProcessadorLoteNFSe, IProcessadorEddyData
    {
        private readonly TipoProcessamento _tipoProcessamento;
        private string xmlEnvio;
        /// <summary>
        /// Set only as a side effect of ObterDadosServicos. It holds the Ixvinia_ItensServico
        /// element of the last document transformed, and is null before any transform or when that
        /// element is absent.
        /// </summary>
        private XElement elItensNota;

        #region "Membros"

        /// <summary>
        /// The one lot object this processor fills and returns. It is created with the instance, so
        /// every ObterLote call returns this same object and passes a new note to it, rather than
        /// starting a new lot.
        /// </summary>
        private readonly LoteNFSe _loteAProcessar = new LoteNFSe();
        private Emitente _emitente;
        private System.Security.Cryptography.X509Certificates.X509Certificate2 _certificadoX509;
        private Certificado _certificado;
        private IRepositorioLoteNFSe _repoLoteNFse;
        private WebServiceNFSe _webService;

        #endregion

        #region Construtores

        public ProcessadorLoteEddyData(TipoProcessamento tipoProcessamento)
        {
            _tipoProcessamento = tipoProcessamento;
        }


        #endregion

        #region IProcessadorLoteNFSe Implementation

        /// <summary>
        /// Copies the configured emitter, certificate and web service onto the lot and keeps the
        /// given XML for ProcessarNotas. If SetConfiguracao has not run, reading _emitente.Id
        /// throws a NullReferenceException, which ProcessarNotas reports with its invalid-file
        /// message.
        /// </summary>
        public LoteNFSe ObterLote(string xmlLote)
        {
            _loteAProcessar.Emitente = _emitente;
            _loteAProcessar.Certificado = _certificado;
            _loteAProcessar.WebService = _webService;
            xmlEnvio = xmlLote;
            return ProcessarEnvioSincrono();
        }

        public void SetConfiguracao(Emitente emitente, Certificado certificado, System.Security.Cryptography.X509Certificates.X509Certificate2 certificateX509, IRepositorioLoteNFSe repoLoteNFse, WebServiceNFSe webService, string xmlAdicional)
        {
            _emitente = emitente;
            _certificado = certificado;
            _certificadoX509 = certificateX509;
            _repoLoteNFse = repoLoteNFse;
            _webService = webService;
        }

        #endregion

        private LoteNFSe ProcessarEnvioSincrono()
        {
            ProcessarNotas();
            return _loteAProcessar;
        }

        /// <summary>
        /// Every element looked up in the standard input must carry this namespace. XName.Get pairs
        /// it with each local name, so an element with the right name but no namespace, or another
        /// one, is not found. The elements generated for the output carry no namespace.
        /// </summary>
        private const string xmlns = "http://www.ixvinia.com.br/HostNFe";

        /// <summary>
        /// Deserializes the stored XML with XmlSerializer only to read the RPS number, then passes
        /// a single NotaFiscalServico to the lot and clears its error message. If the deserialized
        /// tree has no Cabecalho or DadosRPS, the property chain hits a null and the
        /// NullReferenceException branch runs.
        /// </summary>
        private void ProcessarNotas()
        {
            try
            {
                var entidadeRaiz = new ReqEnvioLoteRPS();

                var serializer = new XmlSerializer(typeof(ReqEnvioLoteRPS));
                var sr = new StringReader(xmlEnvio);
                entidadeRaiz = serializer.Deserialize(sr) as ReqEnvioLoteRPS;
                sr.Close();

                #region [XmlDocument]
                // Remove a declaração XML do início do documento
                var xml = xmlEnvio.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", "");
                #endregion


                // The Replace above only removes the declaration written exactly with double
                // quotes and "UTF-8"; a declaration with encoding="utf-8" is left in place.
                // NotaXml gets the text after that removal, while SetXmlLoteGerado below gets the
                // original text. Serie starts empty and NumeroNota starts at zero.
                var notaFiscalServico = new NotaFiscalServico
                {
                    NumeroRps = entidadeRaiz.Cabecalho.DadosRPS.rps_numero,
                    Serie = string.Empty,
                    NotaXml = xml,
                    Lote = _loteAProcessar,
                    NumeroNota = 0,
                    IdEmitente = _emitente.Id
                };
                this._loteAProcessar.IncluirNotaFiscalServico(notaFiscalServico);
                this._loteAProcessar.MensagemErro = string.Empty;
                this._loteAProcessar.SetXmlLoteGerado(this.xmlEnvio);            
            }
            catch (NullReferenceException)
            {
                // Reached when a part of the deserialized tree is null or no emitter was
                // configured. Either way, the message speaks of an invalid XML file.
                throw new Exception($"Arquivo informado não é um xml válido!");
            }
            catch (Exception ex)
            {
                // Wraps any other failure in a plain Exception that carries only the message, such
                // as the InvalidOperationException that XmlSerializer throws on malformed XML. The
                // original type and stack trace are not attached as an inner exception.
                throw new Exception($"{ex.Message}");
            }
        }

        /// <summary>
        /// Returns the Ixvinia_ItensServico element captured by the most recent transform, so call
        /// it after TransformarXmlLotePadraoEmXmlEspecifico. The element comes from the parsed
        /// input tree and still carries the input namespace.
        /// </summary>
        public XElement ObterItensNota()
        {
            return elItensNota;
        }

        /// <summary>
        /// Walks Root, LoteRps, ListaRps and the first child of ListaRps, throwing an
        /// ApplicationException that names the missing group and includes the whole input. Only
        /// that first child is converted: a ListaRps with three declarations yields one DadosRPS,
        /// built from the first. The helpers run in append order, so the call to ObterDadosServicos
        /// also updates elItensNota.
        /// </summary>
        public string TransformarXmlLotePadraoEmXmlEspecifico(string xmlPadrao)
        {
            try
            {
                var xmlDoc = XDocument.Parse(xmlPadrao);
                // XDocument.Parse throws XmlException on malformed text before any of these checks
                // run.
                var loteEl = xmlDoc.Root ?? throw new ApplicationException($"Elemento Raiz inexistente no envio lote: {xmlPadrao}");

                var listaRps = loteEl.Element(XName.Get("LoteRps", xmlns)) ?? throw new ApplicationException($"Não identificado grupo LoteRps. XML: {xmlPadrao}");
                var declaracoes = listaRps.Element(XName.Get("ListaRps", xmlns)) ?? throw new ApplicationException($"Não foi possível determinar Lista de Rps: {xmlPadrao}");
                var listaDeclaracoes = declaracoes.Elements() ?? throw new ApplicationException($"Não foi possível determinar Relação de Rps: {xmlPadrao}");
                // ElementAtOrDefault(0) takes the first child element, whatever its name.
                var declaracaoEl = listaDeclaracoes.ElementAtOrDefault(0) ?? throw new ApplicationException($"Não foi possível determinar o RPS para envio: {xmlPadrao}");

                var tomadorEL = declaracaoEl.Element(XName.Get("TomadorServico", xmlns)) ?? throw new ApplicationException($"Não foi possível determinar o Tomador: {xmlPadrao}");
                var prestadorEl = declaracaoEl.Element(XName.Get("Prestador", xmlns)) ?? throw new ApplicationException($"Não foi possível determinar o Prestador: {xmlPadrao}");
                var servicoEl = declaracaoEl.Element(XName.Get("Servico", xmlns)) ?? throw new ApplicationException($"Não foi possível determinar dados do Servico: {xmlPadrao}");


                // Output layout: Tomador sits inside Cabecalho, next to DadosRPS. DadosRPS holds
                // the loose RPS fields directly, followed by the Valores, Prestador and Servicos
                // groups.
                var sb = new StringBuilder();
                sb.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                sb.Append("<ReqEnvioLoteRPS>");
                sb.Append("<Cabecalho>");
                sb.Append(ObterDadosTomador(tomadorEL));
                sb.Append("<DadosRPS>");
                sb.Append(ObterDadosRps(declaracaoEl));
                sb.Append(ObterDadosValores(declaracaoEl));
                sb.Append(ObterDadosPrestador(prestadorEl));
                sb.Append(ObterDadosServicos(servicoEl));
                sb.Append("</DadosRPS>");
                sb.Append("</Cabecalho>");
                sb.Append("</ReqEnvioLoteRPS>");


                // Text goes out as UTF-8 bytes and comes back decoded as UTF-8, so accented
                // characters pass through unchanged whatever the machine's code page.
                var byteList = Encoding.UTF8.GetBytes(sb.ToString());
                return Encoding.UTF8.GetString(byteList);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Generating a single NFS-e uses the same conversion as a lot, so both methods return
        /// identical output for the same input.
        /// </summary>
        public string TransformarXmlGerarNFSePadraoEmXmlEspecifico(string xmlPadrao)
        {
            return TransformarXmlLotePadraoEmXmlEspecifico(xmlPadrao);
        }



        /// <summary>
        /// Only IdentificacaoTomador and its CpfCnpj are required; every other part is optional. A
        /// missing optional element produces an empty tag, such as
        /// &lt;tomador_cep&gt;&lt;/tomador_cep&gt;, because Escapar returns null and concatenating
        /// null adds nothing.
        /// </summary>
        private string ObterDadosTomador(XElement elTomador)
        {
            var elIdentificacao = elTomador.Element(XName.Get("IdentificacaoTomador", xmlns)) ?? throw new ApplicationException($"Não foi possível determinar a identificação do Tomador: {elTomador}");
            var elCpfCnpj = elIdentificacao.Element(XName.Get("CpfCnpj", xmlns)) ?? throw new ApplicationException($"Não foi possível determinar o Cpf/CNPJ do Tomador: {elTomador}");
            var elCpf = elCpfCnpj.Element(XName.Get("Cpf", xmlns));
            var elCnpj = elCpfCnpj.Element(XName.Get("Cnpj", xmlns));
            var elImTomador = elIdentificacao.Element(XName.Get("InscricaoMunicipal", xmlns));
            var elRazaoSocial = elTomador.Element(XName.Get("RazaoSocial", xmlns));
            var elEndereco = elTomador.Element(XName.Get("Endereco", xmlns));
            var elContato = elTomador.Element(XName.Get("Contato", xmlns));

            // The Endereco group has an inner Endereco child that holds the street. If the group
            // is absent, the ?. operator leaves every address value null.
            var elLogradouro = elEndereco?.Element(XName.Get("Endereco", xmlns));
            var elNumero = elEndereco?.Element(XName.Get("Numero", xmlns));
            var elComplemento = elEndereco?.Element(XName.Get("Complemento", xmlns));
            var elBairro = elEndereco?.Element(XName.Get("Bairro", xmlns));
            var elCodMunTomador = elEndereco?.Element(XName.Get("CodigoMunicipio", xmlns));
            var elUfTomador = elEndereco?.Element(XName.Get("Uf", xmlns));
            var elCodPaisTomador = elEndereco?.Element(XName.Get("CodigoPais", xmlns));
            var elCep = elEndereco?.Element(XName.Get("Cep", xmlns));

            var elTelContato = elContato?.Element(XName.Get("Telefone", xmlns));
            var elEmail = elContato?.Element(XName.Get("Email", xmlns));

            var sb = new StringBuilder();
            // Cpf wins when both Cpf and Cnpj are present. When neither is present, the value is
            // null and the tag is written empty.
            string cnpjCpf = elCpf != null ? elCpf.Value : elCnpj?.Value;

            sb.Append("<Tomador>");
            sb.Append("<tomador_nome>" + Escapar(elRazaoSocial?.Value) + "</tomador_nome>");
            sb.Append("<tomador_cnpjcpf>" + Escapar(cnpjCpf) + "</tomador_cnpjcpf>");
            sb.Append("<tomador_inscrmunicipal>" + Escapar(elImTomador?.Value) + "</tomador_inscrmunicipal>");
            sb.Append("<tomador_cep>" + Escapar(elCep?.Value) + "</tomador_cep>");
            sb.Append("<tomador_logradouro>" + Escapar(elLogradouro?.Value) + "</tomador_logradouro>");
            sb.Append("<tomador_numero>" + Escapar(elNumero?.Value) + "</tomador_numero>");
            sb.Append("<tomador_bairro>" + Escapar(elBairro?.Value) + "</tomador_bairro>");
            sb.Append("<tomador_email>" + Escapar(elEmail?.Value) + "</tomador_email>");
            sb.Append("<tomador_complemento>" + Escapar(elComplemento?.Value) + "</tomador_complemento>");
            sb.Append("<tomador_uf>" + Escapar(elUfTomador?.Value) + "</tomador_uf>");
            // tomador_municipio is filled with the municipality code, not a name.
            sb.Append("<tomador_municipio>" + Escapar(elCodMunTomador?.Value) + "</tomador_municipio>");
            sb.Append("</Tomador>");

            return sb.ToString();
        }

        /// <summary>
        /// Returns loose RPS fields with no wrapping element, since the caller places them directly
        /// inside DadosRPS. Rps, Servico, Prestador and IdentificacaoRps are required; each of the
        /// other values is optional and yields an empty tag when missing.
        /// </summary>
        private string ObterDadosRps(XElement elDeclaracao)
        {
            var elRps = elDeclaracao.Element(XName.Get("Rps", xmlns)) ?? throw new ApplicationException($"Erro ao determinar Rps: {elDeclaracao}");
            var elServico = elDeclaracao.Element(XName.Get("Servico", xmlns)) ?? throw new ApplicationException($"Erro ao determinar Dados do Servico: {elDeclaracao}");
            var elPrestador = elDeclaracao.Element(XName.Get("Prestador", xmlns)) ?? throw new ApplicationException($"Erro ao determinar Dados do Prestador: {elDeclaracao}");
            var elIdentRps = elRps.Element(XName.Get("IdentificacaoRps", xmlns)) ?? throw new ApplicationException($"Erro ao determinar identificação do Rps: {elDeclaracao}");
            var elNumero = elIdentRps.Element(XName.Get("Numero", xmlns));
            var elSerie = elIdentRps.Element(XName.Get("Serie", xmlns));
            var elTipoRps = elIdentRps.Element(XName.Get("TipoRps", xmlns));
            var elDataEmissao = elRps.Element(XName.Get("DataEmissao", xmlns));
            var elDiscriminacao = elServico.Element(XName.Get("Discriminacao", xmlns));
            var elObs = elServico.Element(XName.Get("Ixvinia_Observacoes", xmlns));
            var elToken = elPrestador.Element(XName.Get("Ixvinia_Token", xmlns));
            // Read from the declaration level, not from Servico or Prestador like the other
            // Ixvinia fields.
            var elLocalPrestacao = elDeclaracao.Element(XName.Get("Ixvinia_LocalPrestacao", xmlns));

            //EXIGIBILIDADE DO ISS
            var elExigIss = elServico.Element(XName.Get("ExigibilidadeIss", xmlns));
            // Starts as N, so a missing ExigibilidadeIss element also gives N.
            string natOperacao = "N";
            /*
            1 Exigível
            2 Não Incidência
            3 Isenção
            4 Exportação
            5 Imunidade
            6 Exigibilidade Suspensa por Decisão Judicial
            7 Exigibilidade Suspensa por Processo Administrativo
            null - TAG OPCIONAL
            */

            if (elExigIss != null)
            {
                // Worked mapping: "5" gives I; "3", "6" and "7" give S; "1", "2" and "4" give N.
                // Any other text, such as "8", leaves the default N.
                switch (elExigIss.Value) //OS DEMAIS SERÃO TRATADOS COMO INCIDÊNCIA NORMAL
                {
                    case "1":
                    case "2":
                    case "4":
                        natOperacao = "N";
                        break;
                    case "5":
                        natOperacao = "I";
                        break;
                    case "3":
                    case "6":
                    case "7":
                        natOperacao = "S";
                        break;
                }
            }


            var sb = new StringBuilder();
            sb.Append("<token>" + Escapar(elToken?.Value) + "</token>");
            sb.Append("<local_prestacao>" + Escapar(elLocalPrestacao?.Value) + "</local_prestacao>");
            sb.Append("<natureza_operacao>" + natOperacao + "</natureza_operacao>");
            // datahoraemissao and rps_data both receive the same DataEmissao text, unchanged.
            sb.Append("<datahoraemissao>" + Escapar(elDataEmissao?.Value) + "</datahoraemissao>");
            sb.Append("<rps_numero>" + Escapar(elNumero?.Value) + "</rps_numero>");
            sb.Append("<rps_data>" + Escapar(elDataEmissao?.Value) + "</rps_data>");
            sb.Append("<discriminacao>" + Escapar(elDiscriminacao?.Value) + "</discriminacao>");
            sb.Append("<observacao>" + Escapar(elObs?.Value) + "</observacao>");

            return sb.ToString();
        }

        /// <summary>
        /// Servico and Valores are required. Ixvinia_BaseCalculo and Ixvinia_ValorIssRetido are
        /// read from Servico; all the other amounts and rates come from Valores. Every value is
        /// copied as text, with no number parsing or formatting.
        /// </summary>
        private string ObterDadosValores(XElement elDeclaracao)
        {
            var elServico = elDeclaracao.Element(XName.Get("Servico", xmlns)) ?? throw new ApplicationException($"Erro ao determinar Dados do Serviço para Valores: {elDeclaracao}");
            var elValores = elServico.Element(XName.Get("Valores", xmlns)) ?? throw new ApplicationException($"Erro ao determinar Valores do Rps: {elDeclaracao}");
            var elDeducoes = elValores.Element(XName.Get("ValorDeducoes", xmlns));
            var elBaseCalc = elServico.Element(XName.Get("Ixvinia_BaseCalculo", xmlns));
            var elValIssque = elValores.Element(XName.Get("ValorIss", xmlns));
            var elIssRetido = elServico.Element(XName.Get("Ixvinia_ValorIssRetido", xmlns));
            var elAliqInss = elValores.Element(XName.Get("Ixvinia_AliqInss", xmlns));
            var elValorInss = elValores.Element(XName.Get("ValorInss", xmlns));
            var elAliqIr = elValores.Element(XName.Get("Ixvinia_AliqIr", xmlns));
            var elValorIr = elValores.Element(XName.Get("ValorIr", xmlns));
            var elAliqCsll = elValores.Element(XName.Get("Ixvinia_AliqCsll", xmlns));
            var elValorCsll = elValores.Element(XName.Get("ValorCsll", xmlns));
            var elAliqCofins = elValores.Element(XName.Get("Ixvinia_AliqCofins", xmlns));
            var elValorCofins = elValores.Element(XName.Get("ValorCofins", xmlns));
            var elAliqPis = elValores.Element(XName.Get("Ixvinia_AliqPis", xmlns));
            var elValorPis = elValores.Element(XName.Get("ValorPis", xmlns));


            var sb = new StringBuilder();
            sb.Append("<Valores>");
            sb.Append("<valor_deducoes>" + Escapar(elDeducoes?.Value) + "</valor_deducoes>");
            sb.Append("<base_calculo>" + Escapar(elBaseCalc?.Value) + "</base_calculo>");
            sb.Append("<valor_iss>" + Escapar(elValIssque?.Value) + "</valor_iss>");
            sb.Append("<valor_retencao_iss>" + Escapar(elIssRetido?.Value) + "</valor_retencao_iss>");
            sb.Append("<aliq_inss>" + Escapar(elAliqInss?.Value) + "</aliq_inss>");
            sb.Append("<valor_inss>" + Escapar(elValorInss?.Value) + "</valor_inss>");
            sb.Append("<aliq_irrf>" + Escapar(elAliqIr?.Value) + "</aliq_irrf>");
            sb.Append("<valor_irrf>" + Escapar(elValorIr?.Value) + "</valor_irrf>");
            sb.Append("<aliq_csll>" + Escapar(elAliqCsll?.Value) + "</aliq_csll>");
            sb.Append("<valor_csll>" + Escapar(elValorCsll?.Value) + "</valor_csll>");
            sb.Append("<aliq_cofins>" + Escapar(elAliqCofins?.Value) + "</aliq_cofins>");
            sb.Append("<valor_cofins>" + Escapar(elValorCofins?.Value) + "</valor_cofins>");
            sb.Append("<aliq_pis>" + Escapar(elAliqPis?.Value) + "</aliq_pis>");
            sb.Append("<valor_pis>" + Escapar(elValorPis?.Value) + "</valor_pis>");
            sb.Append("</Valores>");

            return sb.ToString();
        }

        /// <summary>
        /// Ixvinia_EnderecoPrestador is required. Name, CNPJ and municipal registration come from
        /// the configured _emitente, not from the XML, so SetConfiguracao must run first. A null
        /// RazaoSocial throws a NullReferenceException at ToUpper.
        /// </summary>
        private string ObterDadosPrestador(XElement elPrestador)
        {
            var elEnderecoPrestador = elPrestador.Element(XName.Get("Ixvinia_EnderecoPrestador", xmlns)) ?? throw new ApplicationException($"Não foi possível determinar Endereço do Prestador: {elPrestador}");
            var elLogradouro = elEnderecoPrestador.Element(XName.Get("Ixvinia_Logradouro", xmlns));
            var elNumero = elEnderecoPrestador.Element(XName.Get("Ixvinia_Numero", xmlns));
            var elComplemento = elEnderecoPrestador.Element(XName.Get("Ixvinia_Complemento", xmlns));
            var elBairro = elEnderecoPrestador.Element(XName.Get("Ixvinia_Bairro", xmlns));
            var elCep = elEnderecoPrestador.Element(XName.Get("Ixvinia_Cep", xmlns));
            var elCodMunicipio = elEnderecoPrestador.Element(XName.Get("Ixvinia_CodMunicipio", xmlns));
            var elCidade = elEnderecoPrestador.Element(XName.Get("Ixvinia_Cidade", xmlns));
            var elUF = elEnderecoPrestador.Element(XName.Get("Ixvinia_UF", xmlns));
            var elEmail = elEnderecoPrestador.Element(XName.Get("Ixvinia_Email", xmlns));
            var elEstadoDoc = elPrestador.Element(XName.Get("Ixvinia_EstadoDocumento", xmlns));
            var elMotivoCancel = elPrestador.Element(XName.Get("Ixvinia_MotivoCancelamento", xmlns));


            // H is kept when Ixvinia_EstadoDocumento is absent or holds anything other than
            // "Normal" or "Cancelado".
            string estadoDoc = "H";
            // "Normal" gives N and "Cancelado" gives C. Matching is exact and case-sensitive, so
            // "cancelado" stays H.
            if (elEstadoDoc != null)
            {
                switch (elEstadoDoc.Value) //OS OUTROS DEMAIS SERÃO TRATADOS COMO DOCUMENTO EM HOMOLOGAÇÃO
                {
                    case "Normal":
                        estadoDoc = "N";
                        break;
                    case "Cancelado":
                        estadoDoc = "C";
                        break;
                }
            }

            var sb = new StringBuilder();
            sb.Append("<Prestador>");
            sb.Append("<prestador_nome>" + Escapar(_emitente.RazaoSocial.ToUpper()) + "</prestador_nome>");
            sb.Append("<prestador_razao>" + Escapar(_emitente.RazaoSocial.ToUpper()) + "</prestador_razao>");
            sb.Append("<prestador_cnpjcpf>" + Escapar(_emitente.CNPJ) + "</prestador_cnpjcpf>");
            sb.Append("<prestador_inscrmunicipal>" + Escapar(_emitente.InscricaoMunicipal) + "</prestador_inscrmunicipal>");
            // The same street value fills both prestador_endereco and prestador_logradouro.
            sb.Append("<prestador_endereco>" + Escapar(elLogradouro?.Value) + "</prestador_endereco>");
            sb.Append("<prestador_logradouro>" + Escapar(elLogradouro?.Value) + "</prestador_logradouro>");
            sb.Append("<prestador_numero>" + Escapar(elNumero?.Value) + "</prestador_numero>");
            sb.Append("<prestador_complemento>" + Escapar(elComplemento?.Value) + "</prestador_complemento>");
            sb.Append("<prestador_bairro>" + Escapar(elBairro?.Value) + "</prestador_bairro>");
            sb.Append("<prestador_cep>" + Escapar(elCep?.Value) + "</prestador_cep>");
            sb.Append("<codigo_municipio_prestador>" + Escapar(elCodMunicipio?.Value) + "</codigo_municipio_prestador>");
            sb.Append("<prestador_municipio>" + Escapar(elCidade?.Value) + "</prestador_municipio>");
            sb.Append("<prestador_uf>" + Escapar(elUF?.Value) + "</prestador_uf>");
            sb.Append("<prestador_email>" + Escapar(elEmail?.Value) + "</prestador_email>");
            sb.Append("<estado_documento>" + estadoDoc + "</estado_documento>");
            // motivo_cancelamento is written only for cancelled documents. AppendLine also adds a
            // line break after that tag.
            if (estadoDoc.Equals("C"))
                sb.AppendLine("<motivo_cancelamento>" + Escapar(elMotivoCancel?.Value) + "</motivo_cancelamento>");
            sb.Append("</Prestador>");

            return sb.ToString();
        }

        /// <summary>
        /// Each call replaces elItensNota, setting it to null when Ixvinia_ItensServico is absent.
        /// Valores and Aliquota are optional here; either one missing yields an empty
        /// valor_aliquota.
        /// </summary>
        private string ObterDadosServicos(XElement elServico)
        {
            var elItemListaSer = elServico.Element(XName.Get("ItemListaServico", xmlns));
            var elItensServico = elServico.Element(XName.Get("Ixvinia_DescricaoServico", xmlns));
            var elValores = elServico.Element(XName.Get("Valores", xmlns));
            var elAliquota = elValores?.Element(XName.Get("Aliquota", xmlns));
            elItensNota = elServico.Element(XName.Get("Ixvinia_ItensServico", xmlns));

            var sb = new StringBuilder();
            sb.Append("<Servicos>");
            sb.Append("<codigo_atividade>" + Escapar(elItemListaSer?.Value) + "</codigo_atividade>");
            sb.Append("<desc_servico>" + Escapar(elItensServico?.Value) + "</desc_servico>");
            sb.Append("<valor_aliquota>" + Escapar(elAliquota?.Value) + "</valor_aliquota>");
            sb.Append("</Servicos>");
            return sb.ToString();
        }

        /// <summary>
        /// SecurityElement.Escape turns &amp;, &lt;, &gt;, " and ' into entities; for example, "A
        /// &amp; B" becomes "A &amp;amp; B". A null input returns null, which the callers write as
        /// an empty tag.
        /// </summary>
        private static string Escapar(string valor)
        {
            return valor == null ? null : System.Security.SecurityElement.Escape(valor);
        }
    }
}
