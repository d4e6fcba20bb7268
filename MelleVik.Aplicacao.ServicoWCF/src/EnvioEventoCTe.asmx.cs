/*
 * Signs and sends a CT-e event XML to the state web service and returns the outcome as a
 * serialized ResultEventoCTe. EnviarEventoCTe runs its steps in a fixed order, and each step
 * depends on fields the earlier one filled. ObterDadosXml reads the issuing body code from the XML
 * into siglaEstado and codUF. SetarDados then uses those codes to load the emitter, its named
 * certificate, the environment and the web-service endpoint. AssinarXml signs the infEvento
 * element with the certificate that SetarDados loaded. RealizarEnvioEvento sends the signed XML
 * and turns every failure in the send into an error result instead of an exception.
 */
namespace MelleVik.Aplicacao.ServicoWCF
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.Remoting;
    using System.Security.Cryptography.X509Certificates;
    using System.Web.Services;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Schema;
    using MelleVik.Aplicacao.Processador;
    using MelleVik.Aplicacao.Sefaz;
    using MelleVik.Aplicacao.Sefaz.ValidadorSchema;
    using MelleVik.Aplicacao.NFSe;
    using MelleVik.Infraestrutura.Persistencia;
    using MelleVik.Modelo.Entidades;
    using WebService = MelleVik.Modelo.Entidades.WebService;
    using MelleVik.Modelo.Repositorios;

    /// <summary>
    /// Sets the SOAP namespace under which this service's messages are published. The fields below
    /// are per-call working state, so one instance must not process two calls at the same time.
    /// </summary>
    [WebService(Namespace = "http://MelleVik.WebServices/CTeEnvioEvento/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public class EnvioEventoCTe : WebServicePadrao
    {
        #region Variaveis Globais de Dependência do WEbService
        /// <summary>
        /// Repositorio principal de emitente
        /// </summary>
        private readonly IRepositorioEmitente repositorioEmitente;
        /// <summary>
        /// Repositorio principal de WebService
        /// </summary>
        private readonly IRepositorioWebService repositorioWebService;
        #endregion

        #region Variaveis Globais do WebService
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
        /// Variável para receber o tipo do emitente de htp az homolog
        /// </summary>
        private TipoAmbiente tipoAmbiente;

        /// <summary>
        /// Configurações de Proxy
        /// </summary>
        private readonly ConfiguracaoProxy proxy;

        /// <summary>
        /// Variável que irá receber o X509 certificado
        /// </summary>
        private X509Certificate2 certificadoX509;

        /// <summary>
        /// Reset to empty at the start of each send and placed into the error result when the send
        /// fails.
        /// </summary>
        private string xmlRetornoEnvio;

        /// <summary>
        /// State abbreviation derived from cOrgao; it is the key used to look up the CT-e event web
        /// service.
        /// </summary>
        private string siglaEstado;

        /// <summary>
        /// The raw cOrgao value, handed unchanged to CTeEnvioEvento.
        /// </summary>
        private string codUF;
        #endregion

        #region Construtores
        /// <summary>
        /// Resolves both repositories through Registry. With this constructor proxy stays null, and
        /// that null is what gets passed to CTeEnvioEvento.
        /// </summary>
        public EnvioEventoCTe()
        {
            var registry = new Registry();
            repositorioEmitente = registry.ObterDependencia<IRepositorioEmitente>();
            repositorioWebService = registry.ObterDependencia<IRepositorioWebService>();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the repositories are resolved before the
        /// proxy is stored.
        /// </summary>
        public EnvioEventoCTe(ConfiguracaoProxy _proxy) : this()
        {
            proxy = _proxy;
        }
        #endregion

        /// <summary>
        /// Web service principal  para envio de evento de cte
        /// </summary>
        /// <param name="_cnpjEmitente">CNPJ do emitente para envio evento</param>
        /// <param name="_nomeCertificado">Nome do certificado para envio</param>
        /// <param name="_tipoDeAmbiente">Tipo de ambiente que será enviado</param>
        /// <param name="_xmlEnvioEventoCTe">Xml de envio de evento de cte</param>
        /// <returns>Xml de retorno do envio do evento cte</returns>
        public string EnviarEventoCTe(string _cnpjEmitente, string _nomeCertificado, int _tipoDeAmbiente, string _xmlEnvioEventoCTe)
        {
            // Must run first: SetarDados needs siglaEstado for the web-service lookup. Any
            // exception from these three steps reaches the caller directly, unlike the send step,
            // which catches its own errors.
            ObterDadosXml(_xmlEnvioEventoCTe);
            SetarDados(_cnpjEmitente, _nomeCertificado, _tipoDeAmbiente);
            // Signing needs certificadoX509, which SetarDados loads, so this call can't move above
            // it.
            var xmlAssinado = AssinarXml(_xmlEnvioEventoCTe);

            return RealizarEnvioEvento(xmlAssinado);
        }


        /// <summary>
        /// Two catch layers. The inner one turns a communication failure into a ServicoException
        /// carrying the original message. The outer one turns any exception into a ResultEventoCTe
        /// with status Erro, so this method always returns a string and never throws.
        /// </summary>
        private string RealizarEnvioEvento(string _xmlEnvioEventoCTe)
        {
            try
            {
                OnStartProcessing("Inicio: Envio de Evento do CTe");

                RetornoEnvioEventoCTe retorno = null;
                xmlRetornoEnvio = string.Empty;
                try
                {
                    // Builds the sender from the stored Certificado entity, the endpoint URL found
                    // in SetarDados, the optional proxy and the UF code taken from the XML.
                    var envioEvento = new CTeEnvioEvento(new CertificadoX509().ObterCertificadoX509(certificado)
                        , emitente
                        , webService.URL
                        , proxy
                        , codUF
                        , _xmlEnvioEventoCTe);

                    OnStartProcessing("Inicio: Enviar Evento CTe - Comunicação WebService");
                    retorno = envioEvento.EnviaEventoCteV4();
                    OnEndProcessing("Fim: Enviar Evento CTe - Comunicação WebService");
                }
                catch (Exception ex)
                {
                    OnEndProcessing("Fim: Envio de Evento do CTe");
                    throw new ServicoException("Não foi possível realizar o envio. Mensagem: " + ex.Message);
                }

                // Only reached when the send succeeded, so retorno is non-null here. Its status,
                // message and returned XML are copied as they are into the result.
                var result = new ResultEventoCTe(retorno.Status, retorno.Mensagem, retorno.XmlRetorno);
                OnEndProcessing("Fim: Envio Evento CTe");
                return result.ToString();
            }
            catch (Exception exception)
            {
                OnEndProcessing("Fim: Envio de Evento do CTe");
                var resultErro = new ResultEventoCTe(StatusEventoCTe.Erro, exception.Message, xmlRetornoEnvio);
                var retorno = resultErro.ToString();
                return retorno;
            }

        }

        private void SetarDados(string _cnpjEmitente, string _nomeCertificado, int _tipoAmbiente)
        {

            // A missing CNPJ stops the whole call, because this exception is thrown before
            // RealizarEnvioEvento's catch is in place.
            emitente = repositorioEmitente.ObterPorCNPJ(_cnpjEmitente);
            if (emitente == null)
                throw new ServerException("Nao foi encontrado nenhum emitente com o cnpj " + _cnpjEmitente);

            // Matches the certificate name exactly (case-sensitive). If several certificates share
            // the name, the first one wins.
            certificado = emitente.ListaDeCertificados.Where(x => x.Nome == _nomeCertificado).FirstOrDefault();
            if (certificado == null)
                throw new ServicoException("Nao foi encontrado nenhum Certificado com o nome " + _nomeCertificado + " para o emitente: "
                    + emitente.RazaoSocial + " - " + emitente.CNPJ);

            try
            {
                // The integer is converted to text and parsed, and a numeric string maps to the
                // enum member with that number.
                tipoAmbiente = (TipoAmbiente)Enum.Parse(typeof(TipoAmbiente), _tipoAmbiente.ToString());
            }
            catch (Exception exception)
            {
                throw new ServicoException("Nao foi possivel encontrar o tipo de ambiente solicitado, Erro: " + exception.Message + " - " + exception.StackTrace);
            }

            // The lookup always asks for Producao service type and CTeEventos, with the state
            // taken from the XML and the schema version taken from the emitter.
            webService = repositorioWebService.ObterWebServiceEstado(siglaEstado,
                tipoAmbiente,
                TipoServico.Producao,
                TipoWebService.CTeEventos,
                emitente.VersaoSchema);

            if (webService == null)
            {
                var sbErrorDados = new System.Text.StringBuilder();
                sbErrorDados.AppendLine("Nao foi encontrado nenhum WebService com os dados informados:");
                sbErrorDados.AppendLine("Estado: " + siglaEstado);
                sbErrorDados.AppendLine("Ambiente: " + tipoAmbiente);
                sbErrorDados.AppendLine("Tipo WebService: " + TipoWebService.CTeEventos);
                throw new ServicoException(sbErrorDados.ToString());
            }

            try
            {
                // The certificate is loaded here so a missing or inaccessible certificate fails
                // before signing. The error message names the certificate and its store location.
                certificadoX509 = new CertificadoX509().ObterCertificadoX509(certificado);
            }
            catch (Exception ex)
            {
                var errorCertificado = "Nao foi possível acessar o certificadoX509 \"" + certificado.Nome + "\" em " + certificado.TipoLocal.ToString() + @"\nMy. Mensagem: " + ex.Message + " - " + ex.StackTrace;
                throw new ServicoException(errorCertificado);
            }
        }

        private void ObterDadosXml(string _xmlEnvioEventoCTe)
        {
            // The root is expected to be the event element, with infEvento as its direct child in
            // the CT-e namespace.
            var xDocument = XDocument.Parse(_xmlEnvioEventoCTe);

            var infEvento = xDocument.Root.Element(XName.Get("{http://www.portalfiscal.inf.br/cte}infEvento"));
            ServicoException.LancarSetNulo(infEvento, "Não foi possível encontrar o elemento 'infEvento' no xml");

            // Value is the concatenated text of all descendants, so this fails only when infEvento
            // contains no text at all.
            if (string.IsNullOrEmpty(infEvento.Value))
            {
                throw new ServicoException("Não foi enviado o estado na tag 'infEvento'.");
            }

            var cOrgao = infEvento.Element(XName.Get("{http://www.portalfiscal.inf.br/cte}cOrgao"));
            ServicoException.LancarSetNulo(cOrgao, "Não foi possível encontrar o elemento 'cOrgao' no xml");

            if (string.IsNullOrEmpty(cOrgao.Value))
            {
                throw new ServicoException("Não foi enviado o estado na tag 'cOrgao'.");
            }

            // siglaEstado is used for the endpoint lookup, while codUF keeps the numeric code
            // exactly as sent.
            siglaEstado = Util.ObtemSiglaEstado(cOrgao.Value);
            codUF = cOrgao.Value;
        }

        private string AssinarXml(string _xmlAssinar)
        {
            var xDocument = XDocument.Parse(_xmlAssinar);

            // Rejects a document with more than one infEvento under the root, because only one Id
            // can be signed per call.
            if (xDocument.Root.Elements(XName.Get("{http://www.portalfiscal.inf.br/cte}infEvento")).Count() > 1)
            {
                var errorResult = new ResultEventoCTe(StatusEventoCTe.Erro, "Existe mais de uma Tag 'infEvento' enviada. Só é permitida uma.", string.Empty);
                throw new ServicoException(errorResult.ToString());
            }

            var elementEventoCTe = xDocument.Root;
            ServicoException.LancarSetNulo(elementEventoCTe, "Não foi encontrada a tag 'eventoCTe' no xml de Evento de CTe", "M00045");

            var elementinfEvento = elementEventoCTe.Element(XName.Get("{http://www.portalfiscal.inf.br/cte}infEvento"));
            ServicoException.LancarSetNulo(elementEventoCTe, "Não foi encontrada a tag 'infEvento' no xml de Evento de CTe", "M00046");

            var attributeinfId = elementinfEvento.Attribute("Id");
            ServicoException.LancarSetNulo(attributeinfId, "Não foi encontrado o atributo 'Id' no xml de Evento de CTe", "M00047");

            // An empty Id would produce the reference "#", which points at no element, so it is
            // rejected here.
            if (string.IsNullOrEmpty(attributeinfId.Value))
            {
                var errorResult = new ResultEventoCTe(StatusEventoCTe.Erro, "Não foi encontrado o valor do atributo 'Id' no xml de Evento de CTe.", string.Empty);
                throw new ServicoException(errorResult.ToString());
            }

            // Any existing Signature is removed so the event is signed from unsigned content.
            // Resubmitting an already signed XML therefore replaces the old signature instead of
            // adding a second one.
            var signature = elementEventoCTe.Element(XName.Get("{http://www.w3.org/2000/09/xmldsig#}Signature"));
            if (signature != null) signature.Remove();

            var reader = elementEventoCTe.CreateReader();
            reader.MoveToContent();

            // Serializes the root element, without any XML declaration, as the input to the
            // signer.
            var xmlAssinar = reader.ReadOuterXml();
            var assinador = new AssinadorArquivoXml(certificadoX509, xmlAssinar);
            // The reference URI is "#" followed by the Id attribute, which selects the infEvento
            // element inside the same document for the signature.
            var tagAssinar = "#" + attributeinfId.Value;

            var xmlAssinado = assinador.AssinarMensagemXml(tagAssinar, null);

            elementEventoCTe.Remove();

            var documentoEventoAssinado = XDocument.Parse(xmlAssinado);
            var eventoCTe = documentoEventoAssinado.Root;

            var reader2 = documentoEventoAssinado.Root.CreateReader();
            reader2.MoveToContent();

            // Returns the signed root element as a string, again without an XML declaration.
            var xmlCriado = reader2.ReadOuterXml();
            return xmlCriado;
        }
    }
}
