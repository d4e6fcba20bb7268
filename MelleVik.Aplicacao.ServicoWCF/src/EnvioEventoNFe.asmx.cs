/*
 * Signs an NF-e or NFC-e event batch and sends it to the event web service. On success it updates
 * the stored invoice's lot, and every result is returned as a serialized ResultEnvioEventoNFe.
 * EnviarEvento reads the key, event type, lot and sequence from the XML. It then loads the
 * emitter, certificate and endpoint, fetches the matching invoice, signs the evento element and
 * dispatches on the event code. Only one event code has a sender; any other code is signed but
 * answered with a "not implemented" error. All step failures are caught in EnviarEvento and
 * returned as error results with code "999".
 */
namespace MelleVik.Aplicacao.ServicoWCF
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;
    using System.Web.Services;
    using System.Xml.Linq;
    using MelleVik.Aplicacao.Processador;
    using MelleVik.Aplicacao.Sefaz;
    using MelleVik.Aplicacao.Sefaz.ValidadorSchema;
    using MelleVik.Infraestrutura.Persistencia;
    using MelleVik.Modelo.Entidades;
    using WebService = MelleVik.Modelo.Entidades.WebService;
    using MelleVik.Modelo.Repositorios;

    [WebService(Namespace = "http://MelleVik.WebServices/EnvioEvento")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public class EnvioEventoNFE : WebServicePadrao
    {
        #region Variaveis Globais

        private readonly Registry registry;

        private IRepositorioEmitente repositorioEmitente;

        private IRepositorioWebService repositorioWebService;

        private IRepositorioLote repositorioLote;

        /// <summary>
        /// Variável Global para funcionar como base dos dados do emitente que está sendo pesquisado
        /// </summary>
        private Emitente emitente;

        /// <summary>
        /// Variável Global para ser usada como base do certificado do emitente a ser pesquisado
        /// </summary>
        private Certificado certificado;

        /// <summary>
        /// Variável Global para conter os dados do webservice a ser realizado o envio
        /// </summary>
        private WebService webService;

        /// <summary>
        /// Configurações de Proxy
        /// </summary>
        private readonly ConfiguracaoProxy proxy;

        private NotaFiscal notaFiscal;

        /// <summary>
        /// Variável que irá receber o X509 certificado
        /// </summary>
        private X509Certificate2 certificadoX509;

        /// <summary>
        /// Variável para receber o tipo do emitente de htp az homolog
        /// </summary>
        private TipoAmbiente tipoAmbiente;

        private string codigoEvento;

        private string chaveAcesso;

        private int numeroLote;

        private int sequenciaEvento;

        private TipoModeloNF tipoModeloNF;

        /// <summary>
        /// Namespace applied to every element lookup in this class.
        /// </summary>
        private const string xmlns = "http://www.portalfiscal.inf.br/nfe";

        /// <summary>
        /// Keeps the raw input so AssinarXML can parse it again without taking a parameter.
        /// </summary>
        private string XmlEventoAProcessar;

        #endregion

        #region Construtores

        /// <summary>
        /// Resolves the emitter, web-service and lot repositories through a local Registry
        /// instance.
        /// </summary>
        public EnvioEventoNFE(ConfiguracaoProxy _proxy)
        {
            proxy = _proxy;

            var registry = new Registry();
            repositorioEmitente = registry.ObterDependencia<IRepositorioEmitente>();
            repositorioWebService = registry.ObterDependencia<IRepositorioWebService>();
            repositorioLote = registry.ObterDependencia<IRepositorioLote>();
        }

        #endregion
        /// <summary>
        /// Método responsável em enviar o evento
        /// </summary>
        /// <param name="cnpj">CNPJ</param>
        /// <param name="nomeCertificado">Nome do Certificado</param>
        /// <param name="_tipoAmbiente">Tipo de ambiente</param>
        /// <param name="xmlEvento">Xml de envio do evento de NFE</param>
        /// <returns>Retorno do WebService com a descrição do evento realizado</returns>
        public string EnviarEvento(string cnpj, string nomeCertificado, int _tipoAmbiente, string xmlEvento)
        {
            // Everything below shares one catch, which returns an Erro result with code "999" and
            // the original XML. Callers therefore never receive an exception from this method.
            try
            {
                if (string.IsNullOrEmpty(xmlEvento)) throw new Exception("Não foi enviado conteudo no xml de envio");
                // Casts the integer directly, so any number is accepted as an environment value.
                tipoAmbiente = (TipoAmbiente)_tipoAmbiente;
                XmlEventoAProcessar = xmlEvento;

                // Order matters here. SetarDados and ObterNotaFiscal both read chaveAcesso, which
                // ObterDadosXml fills. AssinarXML needs certificadoX509 from SetarDados and uses
                // notaFiscal in its error messages.
                ObterDadosXml(xmlEvento);
                SetarDados(cnpj, nomeCertificado, _tipoAmbiente);                
                ObterNotaFiscal();

                var xmlAssinado = AssinarXML();
                string retorno;
                // Signing happens before this switch, so an unsupported event code still goes
                // through signing. Its only effect is the empty retorno checked below.
                switch (codigoEvento)
                {
                    case "110750":
                        retorno = RealizarEnvioEventoECONF(xmlAssinado);break;
                  
                    default:
                        retorno = string.Empty;break;
                }

                // Unknown event codes fall through to an empty string and are answered with an
                // error that includes the signed XML.
                if (string.IsNullOrEmpty(retorno))
                    return new ResultEnvioEventoNFe(StatusConsultaNFe.Erro, "Evento " + codigoEvento + " ainda não implementado!", string.Empty, "999", string.Empty, xmlAssinado).ToString();
                return retorno;
            }
            catch (Exception ex)
            {
                var resultError = new ResultEnvioEventoNFe(StatusConsultaNFe.Erro, ex.Message, string.Empty, "999", string.Empty, xmlEvento);
                return resultError.ToString();
            }
        }

        private void ObterDadosXml(string xmlEvento)
        {
            var documentoXml = XDocument.Parse(xmlEvento);
            // The root holds idLote and the evento element; infEvento and its fields sit one level
            // deeper, inside evento.
            var eventoXml = documentoXml.Root;

            var elementEvento = eventoXml.Element(XName.Get("evento", xmlns));
            ServicoException.LancarSetNulo(elementEvento, "Impossível obter o elemento 'evento' do xml de envio de evento", "M00033");

            var elementIdLote = eventoXml.Element(XName.Get("idLote", xmlns));
            ServicoException.LancarSetNulo(elementIdLote, "Impossível obter o elemento 'idLote' do xml de envio de evento", "M000048");

            var elementinfEvento = elementEvento.Element(XName.Get("infEvento", xmlns));
            ServicoException.LancarSetNulo(elementinfEvento, "Impossível obter o elemento 'infEvento' do xml de envio de evento", "M00034");

            var elementtpEvento = elementinfEvento.Element(XName.Get("tpEvento", xmlns));
            ServicoException.LancarSetNulo(elementtpEvento, "Impossível obter o elemento 'tpEvento' do xml de envio de evento", "M00036");

            var elementchNFe = elementinfEvento.Element(XName.Get("chNFe", xmlns));
            ServicoException.LancarSetNulo(elementchNFe, "Impossível obter o elemento 'chNFe' do xml de envio de evento", "M00038");

            var elementnSeqEvento = elementinfEvento.Element(XName.Get("nSeqEvento", xmlns));
            ServicoException.LancarSetNulo(elementnSeqEvento, "Impossível obter o elemento 'nSeqEvento' do xml de envio de evento", "M00043");

            chaveAcesso = elementchNFe?.Value;
            codigoEvento = elementtpEvento?.Value;
            // If idLote or nSeqEvento is not an integer, TryParse leaves numeroLote or
            // sequenciaEvento at 0 instead of failing.
            int.TryParse(elementIdLote?.Value, out numeroLote);
            int.TryParse(elementnSeqEvento?.Value, out sequenciaEvento);
        }

        private void SetarDados(string cnpj, string nomeCertificado, int _tipoAmbiente)
        {

            emitente = repositorioEmitente.ObterPorCNPJ(cnpj);
            if (emitente == null)
                throw new ServicoException("Não foi encontrado nenhum emitente com o CNPJ: " + cnpj);

            certificado = emitente.ListaDeCertificados.Where(x => x.Nome.Equals(nomeCertificado)).FirstOrDefault();
            if (certificado == null)
                throw new ServicoException("Não foi encontrado nenhum certificado como nome " + nomeCertificado + " para o emitente " + emitente.RazaoSocial + " - " + emitente.CNPJ);

            // Takes the two-digit model code from positions 20–21 of the access key and parses it
            // into TipoModeloNF. A key shorter than 22 characters throws here.
            tipoModeloNF = (TipoModeloNF)Enum.Parse(typeof(TipoModeloNF), chaveAcesso.Substring(20, 2), true);
            // NFC-e events use the emitter's own state for the endpoint lookup. All other models
            // use the fixed state key "SVRS" and RecepcaoEventoNFe.
            if (tipoModeloNF == TipoModeloNF.NFCe)
                webService = repositorioWebService.ObterWebServiceEstado(emitente.Estado,
                                                                   tipoAmbiente,
                                                                   TipoServico.Producao,
                                                                   TipoWebService.RecepcaoEventoNFCe,
                                                                   emitente.VersaoSchema);
            else
                webService = repositorioWebService.ObterWebServiceEstado("SVRS",
                                                                   tipoAmbiente,
                                                                   TipoServico.Producao,
                                                                   TipoWebService.RecepcaoEventoNFe,
                                                                   emitente.VersaoSchema);

            if (webService == null)
                throw new ServicoException("Não foi localizado nenhum webservice com os dados informados!");
                
            
            try
            {
                // A failure to load the certificate is reported as a ServicoException that names
                // the certificate and its store location.
                new CertificadoX509().ObterCertificadoX509(certificado);
            }
            catch (Exception ex)
            {
                throw new ServicoException("Nao foi possivel acessar o certificadoX509 \"" + certificado.Nome + "\" " +
                    string.Format("em {0}My.\nMensagem: {1} {2}", certificado.TipoLocal, ex.Message, ex.StackTrace));
            }
            try
            {
                // Reading PrivateKey inside this try means any exception it throws is wrapped in
                // the ApplicationException below.
                certificadoX509 = new CertificadoX509().ObterCertificadoX509(certificado);
                if (certificado != null)
                {
                    var privateKey = certificadoX509.PrivateKey;
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Ocorreram problemas ao acessar o certificado. " +
                                               "Verifique se o mesmo está conectado/instalado corretamente." + Environment.NewLine +
                                               ex.Message);
            }
        }

        private void ObterNotaFiscal()
        {
            // Looks up the invoice by access key. The result may be null, and in that case the
            // send still happens but nothing is persisted afterwards.
            notaFiscal = repositorioLote.ObterNotaEspecifica(chaveAcesso);
        }

        private string AssinarXML()
        {
            var documentoXMl = XDocument.Parse(XmlEventoAProcessar);

            // Rejects more than one infEvento under the root, so only one event is signed per
            // call.
            if (documentoXMl.Root.Elements(XName.Get("infEvento", xmlns)).Count() > 1)
            {
                var resultErro = new ResultMensagem("M00015"
                    , "Existe mais de uma tag 'infEvento' enviada. Só é possível enviar um evento de cada vez.", notaFiscal);
                throw new ServicoException(resultErro.ToString());
            }

            var elementEventoCte = documentoXMl.Root.Element(XName.Get("evento", xmlns));
            ServicoException.LancarSetNulo(elementEventoCte, "Não foi encontrado a tag 'evento' no xml de envio do evento.", "M00045");

            var elementInfEvento = elementEventoCte.Element(XName.Get("infEvento", xmlns));
            ServicoException.LancarSetNulo(elementInfEvento, "Não foi encontrado a tag 'infEvento' no xml de envio.", "M00046");

            var attributeIdInfEvento = elementInfEvento.Attribute("Id");
            ServicoException.LancarSetNulo(attributeIdInfEvento, "Não foi encontrado o atributdo 'Id' do elemento 'infEvento' no xml de envio."
                , "M00047");

            // An empty Id would make the reference just "#", so it is rejected before signing.
            if (string.IsNullOrEmpty(attributeIdInfEvento.Value))
            {
                var errorResultMessage = new ResultMensagem("M00014"
                        , "Não foi encontrado valor no atributo 'ID' do xml de CartaCorrecao.", notaFiscal);
                throw new ServicoException(errorResultMessage.ToString());
            }

            // Removing an old Signature means the evento is always signed from unsigned content,
            // so a resubmitted XML does not collect several signatures.
            var elementSignature = elementEventoCte.Element(XName.Get("{http://www.w3.org/2000/09/xmldsig#}Signature"));
            if (elementSignature != null) elementSignature.Remove();

            var reader = elementEventoCte.CreateReader();
            reader.MoveToContent();

            var xmlAssinar = reader.ReadOuterXml();
            var assinador = new AssinadorArquivoXml(certificadoX509, xmlAssinar);
            // The reference "#Id" points the signature at the infEvento element with that Id.
            var tagAssinar = "#" + attributeIdInfEvento.Value;

            // Obtém o xml assinado
            var xmlAssinado = assinador.AssinarMensagemXml(tagAssinar, "infEvento");

            // The unsigned evento is taken out of the envelope, and the signed copy is appended at
            // the end of the root. idLote and any other siblings keep their places.
            elementEventoCte.Remove();

            var documentoEventoAssinado = XDocument.Parse(xmlAssinado);
            var elementEventoCTe = documentoEventoAssinado.Root;

            documentoXMl.Root.Add(elementEventoCTe);

            var reader2 = documentoXMl.Root.CreateReader();
            reader2.MoveToContent();

            // Returns the whole envelope, including idLote and the signed evento, as a string
            // without an XML declaration.
            var xmlCriado = reader2.ReadOuterXml();
            return xmlCriado;
        }

        /// <summary>
        /// Envia o evento
        /// </summary>
        /// <param name="xmlAssinado">XML assinado do evento</param>
        /// <returns>XML de retorna com o STATUS do envio do evento</returns>
        private string RealizarEnvioEventoECONF(string xmlAssinado)
        {
            // The outer catch turns any failure, including one while persisting the invoice, into
            // an Erro result. That result carries the access key and the signed XML.
            try
            {
                OnStartProcessing("Ínicio: Envio Evento NFe");
                var mensagem = VerificarValidadeCertificado();

                RetornoEnvioEventoNFe result;
                try
                {
                    // The endpoint URL comes from SetarDados and the certificate from
                    // certificadoX509. The environment is passed as its integer value.
                    var eventoNfe = new EnvioEventoNFe(
                        emitente,
                        certificadoX509,
                        (int)tipoAmbiente,
                        proxy,
                        webService.URL,
                        codigoEvento,
                        xmlAssinado);

                    // Realiza o envio do evento NFe
                    OnStartProcessing("Inicio: Envio Evento NFe - Comunicação WebService");
                    result = eventoNfe.EnviarEventoNFe();
                    OnStartProcessing("Fim: Envio Evento NFe - Comunicação WebService");
                }
                catch (Exception ex)
                {
                    throw new ServicoException("Não foi possivel realizar o evento: " + ex.Message);
                }

                // Verifica se foi encontrado a nota que será enviado o evento.
                if (notaFiscal != null)
                {
                    try
                    {
                        // Verifica se o retorno é de sucesso para salvar o evento na nota
                        if (result.CStat == RetornoEnvioEventoNFe.StatusRegistradoVinculado || result.CStat == RetornoEnvioEventoNFe.StatusRegistradoNaoVinculado || result.CStat == RetornoEnvioEventoNFe.StatusLoteEventoProcessado)
                        {
                            // Atualiza os dados da nota fiscal e do lote
                            AtualizaLote.AtualizaNota(notaFiscal, result);

                            // Salva os dados do lote da nota
                            repositorioLote.Salvar(notaFiscal.Lote);

                            result.XmlRetorno = notaFiscal.DocCartaCorrecaoNota;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new ServicoException("Não foi possível atualizar os dados da nota fiscal. " + ex.Message);
                    }
                }

                // Status is Ok whenever the web service answered, whatever CStat says. CStat is
                // passed as a string so the caller can tell acceptance from rejection.
                var resultado = new ResultEnvioEventoNFe(StatusConsultaNFe.Ok
                    , result.MensagemRetorno
                    , chaveAcesso
                    , result.CStat.ToString()
                    , result.XmlRetorno
                    , xmlAssinado);

                OnEndProcessing("Fim: Envio Evento NFe");
                return resultado.ToString();
            }
            catch (Exception exception)
            {
                OnEndProcessing("Fim: Envio Evento NFe");
                var result = new ResultEnvioEventoNFe(StatusConsultaNFe.Erro, exception.Message, chaveAcesso, string.Empty
                    , string.Empty, xmlAssinado);
                var retorno = result.ToString();
                return retorno;
            }
        }

        /// <summary>
        /// Método responsável em verificar o certificado
        /// </summary>
        private string VerificarValidadeCertificado()
        {
            try
            {
                var Cert = new CertificadoX509().ObterCertificadoX509(certificado);

                // The expiration date comes back as a string, and Convert.ToDateTime below parses
                // it with the current culture.
                var pegarValidade = Cert.GetExpirationDateString();

                // Builds the same day of the next month. Month 12 rolls over to month 1 of the
                // next year, and days after 28 are clamped to 28 so the constructor never receives
                // an invalid day. For example, day 31 of month 12 becomes day 28 of month 1 of the
                // following year.
                var dataPlus30Dias = new DateTime(
                        DateTime.Now.Month == 12 ? DateTime.Now.Year + 1 : DateTime.Now.Year,
                        DateTime.Now.Month == 12 ? 1 : DateTime.Now.Month + 1,
                        DateTime.Now.Day > 28 ? 28 : DateTime.Now.Day).Date;

                try
                {
                    // Compares dates only, ignoring time of day. If the certificate expires on or
                    // before the computed date, a warning text is returned; a parse failure is
                    // swallowed and the method falls through to an empty string.
                    if (dataPlus30Dias.Date >= Convert.ToDateTime(pegarValidade).Date)
                    {
                        return " Certificado digital vence em: " + pegarValidade;
                    }
                }
                catch (Exception)
                {
                }

                return string.Empty;

            }
            catch (Exception cex)
            {
                throw new ServicoException("Não foi possível verificar a validade do certificado digital. " + cex.Message + (cex.InnerException != null ? cex.InnerException.Message : cex.StackTrace));
            }
        }
    }
}
