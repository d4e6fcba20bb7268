/*
 * Runs three kinds of fiscal query against remote web services: a contributor registration lookup,
 * a CTe consultation and a CTe document distribution query. Each public method follows the same
 * order. It reads its inputs into instance fields, then SetarDados resolves the emitter by CNPJ,
 * the certificate by name, the environment and the endpoint URL. Last, a Realizar method builds a
 * communication object from the X509 certificate, URL, proxy and XML, calls it and turns the
 * outcome into a result string. Failures during input reading and SetarDados propagate as
 * exceptions, while failures in the Realizar step come back as an error result string. State moves
 * between the steps only through fields, so concurrent calls on one instance would overwrite each
 * other's data.
 */
using MelleVik.Aplicacao.Sefaz;
using MelleVik.Danfe.Utils;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Repositorios;
using System;
using System.Linq;
using System.Runtime.Remoting;
using System.Text;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.ServicoWCF
{
    #region "Consulta Cadastro"

    /// <summary>
    /// Rotina para execução de Consultas de cadastro de contribuintes na sefaz - NFe - por WCF (ConsultaCadastro.svc)
    /// </summary>
    [System.Web.Services.WebService(Namespace = "http://MelleVik.WebServices/ConsultaCadastro")]
    [System.Web.Services.WebServiceBinding(ConformsTo = System.Web.Services.WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class ConsultaCadastro : WebServicePadrao
    {
        #region "Variáveis"
        /// <summary>
        /// Both repositories are resolved once in the parameterless constructor and are only read
        /// by SetarDados.
        /// </summary>
        private IRepositorioEmitente repositorioEmitente;
        private IRepositorioWebService repositorioWebService;
        /// <summary>
        /// Emitente, certificado, webService and tipoAmbiente stay null until SetarDados succeeds,
        /// and RealizarConsultaCadastro reads them afterwards.
        /// </summary>
        private Emitente emitente;
        private Certificado certificado;
        private WebService webService;
        private TipoAmbiente tipoAmbiente;

        /// <summary>
        /// Stays null unless the proxy constructor is used, and is handed unchanged to
        /// CadConsultaCadastro.
        /// </summary>
        private ConfiguracaoProxy proxy = null;

        /// <summary>
        /// Cleared at the start of each query and placed as the XML part of the error result.
        /// </summary>
        private string xmlRetornoConsulta;
        /// <summary>
        /// The contributor identifiers are filled either by ValidaParametros (punctuation stripped)
        /// or by ObterDadosXml (values taken as they appear in the XML).
        /// </summary>
        private string inscriEstadualContrib;
        private string cnpjContrib;
        private string cpfContrib;
        /// <summary>
        /// Set from the caller's argument or from the UF tag, then stored again by SetarDados once
        /// the endpoint lookup succeeds.
        /// </summary>
        private string siglaEstado;
        #endregion

        #region "Construtores"
        public ConsultaCadastro()
        {
            Registry registry = new Registry();
            repositorioEmitente = registry.ObterDependencia<IRepositorioEmitente>();
            repositorioWebService = registry.ObterDependencia<IRepositorioWebService>();
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the repositories are resolved before
        /// the proxy is stored.
        /// </summary>
        public ConsultaCadastro(ConfiguracaoProxy _proxy)
            : this()
        {
            this.proxy = _proxy;
        }
        #endregion

        #region "Métodos da interface IConsultaCadastro"
        /// <summary>
        /// The order is required: ValidaParametros fills the contributor fields and SetarDados
        /// fills emitente and siglaEstado, and GeraXmlConsultaCad reads both. Exceptions from these
        /// first three steps reach the caller; only the final step converts errors into a result
        /// string.
        /// </summary>
        public string ConsultarCadastro(string _cnpjEmitente, string _nomeCertificado, int _tipoDeAmbiente, string _siglaEstado, string _inscricaoEstadual, string _cnpjContribuinte, string _cpfContribuinte)
        {
            // At least one of IE, CNPJ or CPF must be non-empty, otherwise a ServicoException
            // prefixed "Parametros invalidos" is thrown.
            ValidaParametros(_cpfContribuinte, _cnpjContribuinte, _inscricaoEstadual);

            SetarDados(_cnpjEmitente, _nomeCertificado, _tipoDeAmbiente, _siglaEstado);

            var xmlConsultaCadastro = this.GeraXmlConsultaCad();

            return RealizarConsultaCadastro(_cnpjEmitente, _nomeCertificado, _tipoDeAmbiente, xmlConsultaCadastro);
        }

        /// <summary>
        /// Sends a caller-built XML instead of generating one. Contributor data comes from the XML
        /// through ObterDadosXml, so ValidaParametros and its at-least-one-identifier check are not
        /// applied on this path.
        /// </summary>
        public string ConsultarCadastroXml(string _cnpjEmitente, string _nomeCertificado, int _tipoDeAmbiente, string _xmlConsultaCadastro)
        {
            ObterDadosXml(_xmlConsultaCadastro);

            // this.siglaEstado was just filled from the UF tag, and SetarDados writes it back to
            // the same field after the endpoint lookup.
            SetarDados(_cnpjEmitente, _nomeCertificado, _tipoDeAmbiente, this.siglaEstado);

            // The caller's XML is sent exactly as received.
            return RealizarConsultaCadastro(_cnpjEmitente, _nomeCertificado, _tipoDeAmbiente, _xmlConsultaCadastro);
        }
        #endregion

        #region "Métodos privados"
        /// <summary>
        /// Two nested try blocks. The inner one wraps any failure while building or calling the
        /// communication object into a ServicoException with a fixed prefix. The outer one catches
        /// everything, including that wrapper, and returns an Erro result string. The result is
        /// always a ResultConsultaCadastro rendered with ToString.
        /// </summary>
        private string RealizarConsultaCadastro(string _cnpjEmitente, string _nomeCertificado, int _tipoDeAmbiente, string _xmlConsultaCadastro)
        {
            try
            {
                OnStartProcessing("Ínicio: Consultar Cadastro");

                RetConsultaCadastro retornoCadastro = null;

                this.xmlRetornoConsulta = string.Empty;

                try
                {
                    // The certificate is read from the store again here, even though SetarDados
                    // already checked that it can be read.
                    CertificadoX509 certificadoX509 = new CertificadoX509();
                    CadConsultaCadastro cadConsultaCadastro = new CadConsultaCadastro(this.siglaEstado, this.inscriEstadualContrib, this.cnpjContrib, this.cpfContrib,
                                                                                            certificadoX509.ObterCertificadoX509(certificado), webService.URL,
                                                                                            emitente, proxy, _xmlConsultaCadastro);

                    // Start and end messages are paired; the catch below emits the matching end
                    // message when the call fails.
                    OnStartProcessing("Ínicio: Consultar Cadastro - Comunicação WebService");
                    retornoCadastro = cadConsultaCadastro.RealizaConsultaCadastro();
                    OnEndProcessing("Fim: Consultar Cadastro - Comunicação WebService");
                }
                catch (Exception ex)
                {
                    OnEndProcessing("Fim: Consultar Cadastro - Comunicação WebService");
                    // A failure such as "timeout" becomes "Não foi possível realizar a consulta.
                    // Mensagem: timeout", and the outer catch places that text in the Erro result.
                    throw new ServicoException(string.Format("Não foi possível realizar a consulta. Mensagem: {0}", ex.Message));
                }

                // Ok only means the remote call returned. The service's own message and XML are
                // passed through unchanged for the caller to interpret.
                ResultConsultaCadastro resultConsultaCadastro = new ResultConsultaCadastro(StatusConsultaCadastro.Ok, retornoCadastro.mensagemRetorno, retornoCadastro.xmlRetorno);

                OnEndProcessing("Fim: Consultar Cadastro");

                return resultConsultaCadastro.ToString();
            }
            catch (Exception ex)
            {
                // When the inner call failed, this is the second end message, after the
                // communication end message from the inner catch.
                OnEndProcessing("Fim: Consultar Cadastro");

                ResultConsultaCadastro resultConsultaCadastro = new ResultConsultaCadastro(StatusConsultaCadastro.Erro, ex.Message, this.xmlRetornoConsulta);

                return resultConsultaCadastro.ToString();
            }
        }

        /// <summary>
        /// Seta os dados na classe ConsultaCadastro, para realização da consulta.
        /// </summary>
        private void SetarDados(string cnpjEmitente, string nomeCertificado, int tipoDeAmbiente, string siglaEstado)
        {
            // An unknown CNPJ raises ServerException rather than the ServicoException used by the
            // other checks.
            emitente = repositorioEmitente.ObterPorCNPJ(cnpjEmitente);
            if (emitente == null)
                throw new ServerException(string.Format("Nao foi encontrado nenhum emitente com o cnpj {0}", cnpjEmitente));

            // The match is on the exact, case-sensitive certificate name; if several certificates
            // share the name, the first one in the list is used.
            certificado = emitente.ListaDeCertificados.Where(x => x.Nome == nomeCertificado).FirstOrDefault();
            if (certificado == null)
                throw new ServicoException(string.Format("Nao foi encontrado nenhum Certificado com o nome {0} para o emitente: {1} - {2}", nomeCertificado, emitente.RazaoSocial, emitente.CNPJ));

            try
            {
                // The integer is turned into its decimal string and parsed as the enum, so for
                // example 2 becomes (TipoAmbiente)2.
                tipoAmbiente = (TipoAmbiente)Enum.Parse(typeof(TipoAmbiente), tipoDeAmbiente.ToString());
            }
            catch (Exception ex)
            {
                throw new ServicoException(string.Format("Nao foi possivel encontrar o tipo de ambiente solicitado, Erro: {0} - {1}", ex.Message, ex.StackTrace));
            }

            // The endpoint is chosen by state, environment, NFe service, ConsultaCadastro type and
            // the emitter's schema version; a null result means no matching configuration.
            webService = repositorioWebService.ObterWebServiceEstado(siglaEstado, tipoAmbiente, TipoServico.NFe, TipoWebService.ConsultaCadastro, emitente.VersaoSchema);
            if (webService == null)
            {
                StringBuilder erro = new StringBuilder();
                erro.AppendLine("Nao foi encontrado nenhum WebService com os dados informados:");
                erro.AppendLine(string.Format("Estado: {0}", siglaEstado));
                erro.AppendLine(string.Format("Ambiente: {0}", tipoAmbiente.ToString()));
                erro.AppendLine(string.Format("Tipo WebService: ConsultaCadastro"));

                throw new ServicoException(erro.ToString());
            }

            // The field is stored only after the emitter, certificate, environment and endpoint
            // have all resolved.
            this.siglaEstado = siglaEstado;

            // This read acts as an early probe: the certificate is discarded, but an inaccessible
            // one fails here with a message naming the certificate instead of failing later inside
            // the consultation.
            try
            {
                CertificadoX509 certificadoX509 = new CertificadoX509();
                certificadoX509.ObterCertificadoX509(certificado);
            }
            catch (Exception ex)
            {
                throw new ServicoException(string.Format("Nao foi possivel acessar o certificadoX509 \"{0}\" em LOCAL_MACHINE\\nMy. Mensagem: {1} {2}", certificado.Nome, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Valida os parâmetros enviados pelo cliente.
        /// Remove todos os caracteres especiais.
        /// </summary>
        private void ValidaParametros(string cpfContribuinte, string cnpjContribuinte, string inscricaoEstadual)
        {
            // Only ".", "-" and "/" are removed; for example "12.345.678/0001-90" becomes
            // "12345678000190", while spaces and other characters stay. An empty argument leaves
            // its field unchanged.
            try
            {
                if (string.IsNullOrEmpty(inscricaoEstadual) && string.IsNullOrEmpty(cnpjContribuinte) && string.IsNullOrEmpty(cpfContribuinte))
                    throw new ServicoException("E preciso informar a Inscricao Estadual, CNPJ ou CPF do contribuinte para realizacao da consulta");

                if (!string.IsNullOrEmpty(inscricaoEstadual))
                {
                    this.inscriEstadualContrib = inscricaoEstadual.Replace(".", "").Replace("-", "").Replace("/", "");
                }

                if (!string.IsNullOrEmpty(cpfContribuinte))
                {
                    this.cpfContrib = cpfContribuinte.Replace("-", "").Replace(".", "").Replace("/", "");
                }

                if (!string.IsNullOrEmpty(cnpjContribuinte))
                {
                    this.cnpjContrib = cnpjContribuinte.Replace("/", "").Replace(".", "").Replace("-", "");
                }
            }
            catch (ServicoException ex)
            {
                // The only ServicoException that can reach this catch is the missing-identifier
                // one above, which is rethrown with the "Parametros invalidos. Erro: " prefix.
                throw new ServicoException(string.Format("Parametros invalidos. Erro: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Gera o Xml de Consulta de Cadastro de Contribuinte.
        /// </summary>
        private string GeraXmlConsultaCad()
        {
            // Depends on siglaEstado and emitente from SetarDados. Identifiers that were not
            // supplied are passed as null.
            GeradorXml geradorXml = new GeradorXml(this.siglaEstado, this.emitente, this.inscriEstadualContrib, this.cnpjContrib, this.cpfContrib);

            return geradorXml.GeraXmlConsultaCadastro();
        }

        private void ObterDadosXml(string _xmlConsultaCadastro)
        {
            // Malformed XML makes XDocument.Parse throw, and that exception reaches the caller of
            // ConsultarCadastroXml directly.
            XDocument xDocument = XDocument.Parse(_xmlConsultaCadastro);

            // infCons must be a direct child of the root in the portalfiscal NFe namespace; the
            // child tags below are looked up in the same namespace.
            XElement xmlInfConsulta = xDocument.Root.Element(XName.Get("{http://www.portalfiscal.inf.br/nfe}" + "infCons"));
            ServicoException.LancarSetNulo(xmlInfConsulta, "Não foi possível encontrar o elemento 'infCons' no xml de consulta de cadastro");
            XElement xmlUF = xmlInfConsulta.Element(XName.Get("{http://www.portalfiscal.inf.br/nfe}" + "UF"));
            ServicoException.LancarSetNulo(xmlUF, "Não foi possível encontrar o elemento 'UF' no xml de consulta de cadastro");
            // A UF tag that is present but empty is rejected as well.
            if (string.IsNullOrEmpty(xmlUF.Value))
            {
                throw new ServicoException("Não foi enviado o estado na tag 'UF'.");
            }

            this.siglaEstado = xmlUF.Value;

            XElement xmlIE = xmlInfConsulta.Element(XName.Get("{http://www.portalfiscal.inf.br/nfe}" + "IE"));
            XElement xmlCnpj = xmlInfConsulta.Element(XName.Get("{http://www.portalfiscal.inf.br/nfe}" + "CNPJ"));
            XElement xmlCpf = xmlInfConsulta.Element(XName.Get("{http://www.portalfiscal.inf.br/nfe}" + "CPF"));

            // Missing IE, CNPJ or CPF tags become empty strings rather than null, and present
            // values keep any punctuation.
            this.inscriEstadualContrib = xmlIE != null ? xmlIE.Value : string.Empty;
            this.cnpjContrib = xmlCnpj != null ? xmlCnpj.Value : string.Empty;
            this.cpfContrib = xmlCpf != null ? xmlCpf.Value : string.Empty;
        }
        #endregion
    }

    #endregion

    #region "Consulta CTe"

    /// <summary>
    /// Rotina para execução de Consultas de CTe na sefaz por WCF
    /// </summary>
    [System.Web.Services.WebService(Namespace = "http://MelleVik.WebServices/CTeEnvioEvento/")]
    [System.Web.Services.WebServiceBinding(ConformsTo = System.Web.Services.WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class ConsultaCTe : WebServicePadrao
    {
        #region "Variáveis"
        /// <summary>
        /// Repositories and proxy are readonly, so they are fixed once construction finishes.
        /// </summary>
        private readonly IRepositorioEmitente repositorioEmitente;
        private readonly IRepositorioWebService repositorioWebService;
        private Emitente emitente;
        private Certificado certificado;

        private WebService webService;
        private TipoAmbiente tipoAmbiente;

        private readonly ConfiguracaoProxy proxy = null;

        /// <summary>
        /// Assigned by SetarDados when the certificate can be read, and left null when that read
        /// fails.
        /// </summary>
        private System.Security.Cryptography.X509Certificates.X509Certificate2 certificadoX509;

        /// <summary>
        /// Filled by ObterSiglaEstado, which must run before SetarDados because SetarDados uses it
        /// for the endpoint lookup.
        /// </summary>
        private string siglaEstado;
        #endregion

        #region "Construtores"
        public ConsultaCTe()
        {
            Registry registry = new Registry();
            repositorioEmitente = registry.ObterDependencia<IRepositorioEmitente>();
            repositorioWebService = registry.ObterDependencia<IRepositorioWebService>();
        }

        public ConsultaCTe(ConfiguracaoProxy _proxy) : this()
        {
            proxy = _proxy;
        }
        #endregion  

        /// <summary>
        /// The state is derived from the access key first, because SetarDados reads siglaEstado
        /// from the field rather than from a parameter.
        /// </summary>
        public string ConsultarCTe(string _cnpjEmitente, string _nomeCertificado, int _tipoAmbiente, string _xmlConsultaCTe)
        {
            if (string.IsNullOrEmpty(_xmlConsultaCTe)) throw new ServerException("XmlConsultaCTe está vazio ou nulo!");


            ObterSiglaEstado(_xmlConsultaCTe);

            SetarDados(_cnpjEmitente, _nomeCertificado, _tipoAmbiente);

            return RealizarConsultaCTe(_xmlConsultaCTe);
        }

        /// <summary>
        /// Takes the first two characters of chCTe, a direct child of the root in the portalfiscal
        /// CTe namespace; a key beginning "35" yields codUF "35" for Util.ObtemSiglaEstado. Any
        /// failure, including a key shorter than two characters, is rethrown as a plain Exception
        /// prefixed "Erro ao obter sigla do estado do CTe: ".
        /// </summary>
        private void ObterSiglaEstado(string _xmlConsultaCTe)
        {
            try
            {
                var doc = XDocument.Parse(_xmlConsultaCTe);
                var root = doc.Root;

                // The null-conditional gives null when chCTe is absent, and the check below
                // rejects that together with an empty key.
                var chaveXML = root.Element(XName.Get("chCTe", "http://www.portalfiscal.inf.br/cte"))?.Value;


                if (string.IsNullOrEmpty(chaveXML)) throw new Exception("Chave de acesso do CTe não informada no xml!");

                var codUF = chaveXML.Substring(0, 2);


                siglaEstado = Aplicacao.Sefaz.Util.ObtemSiglaEstado(codUF);

            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao obter sigla do estado do CTe: " + ex.Message);
            }
        }

        /// <summary>
        /// On success, the RetornoConsultaCTe from the remote call is rendered with its own
        /// ToString. On failure, a new one with status Erro, the exception message and an empty
        /// XmlRetorno is rendered instead.
        /// </summary>
        private string RealizarConsultaCTe(string _xmlConsultaCTe)
        {
            RetornoConsultaCTe retornoConsultaCTe = null;
            try
            {
                OnStartProcessing("Inicio: Envio de Consulta do CTe");

                try
                {
                    // The certificate is read from the store again here, separately from the copy
                    // SetarDados keeps in the field.
                    CTeConsulta cTeRecepcao = new CTeConsulta(new CertificadoX509().ObterCertificadoX509(certificado), emitente, webService.URL, this.proxy, _xmlConsultaCTe);

                    OnStartProcessing("Inicio: Envio de Consulta do CTe - Comunicação WebService");
                    retornoConsultaCTe = cTeRecepcao.ConsultarCteEnvio();
                    OnEndProcessing("Fim: Envio de Consulta do CTe - Comunicação WebService");
                }
                catch (Exception ex)
                {
                    // On failure, this emits the overall end message rather than the communication
                    // one, and the outer catch then emits the same overall end message a second
                    // time.
                    OnEndProcessing("Fim: Envio de Consulta do CTe");
                    throw new ServicoException("Não foi possível realizar a consulta. Mensagem: "+ex.Message);
                }

                return retornoConsultaCTe.ToString();
            }
            catch (Exception ex)
            {
                OnEndProcessing("Fim: Envio de Consulta do CTe");

                retornoConsultaCTe = new RetornoConsultaCTe
                {
                    Status = StatusConsultaCTe.Erro,
                    Mensagem = ex.Message,
                    XmlRetorno = string.Empty
                };

                return retornoConsultaCTe.ToString();
            }
        }

        /// <summary>
        /// Mirrors the cadastro version, but the state comes from the field set by ObterSiglaEstado
        /// and the endpoint is looked up with TipoServico.NFe and TipoWebService.CTeConsulta.
        /// </summary>
        private void SetarDados(string _cnpjEmitente, string _nomeCertificado, int _tipoAmbiente)
        {
            emitente = repositorioEmitente.ObterPorCNPJ(_cnpjEmitente);
            if (emitente == null)
                throw new ServerException("Nao foi encontrado nenhum emitente com o cnpj " + _cnpjEmitente);

            certificado = emitente.ListaDeCertificados.Where(x => x.Nome == _nomeCertificado).FirstOrDefault();
            if (certificado == null)
                throw new ServicoException("Nao foi encontrado nenhum Certificado com o nome " + _nomeCertificado + " para o emitente: " + emitente.RazaoSocial + " - " + emitente.CNPJ);

            try
            {
                tipoAmbiente = (TipoAmbiente)Enum.Parse(typeof(TipoAmbiente), _tipoAmbiente.ToString());
            }
            catch (Exception ex)
            {
                throw new ServicoException("Nao foi possivel encontrar o tipo de ambiente solicitado, Erro: " + ex.Message + " - " + ex.StackTrace);
            }

            webService = repositorioWebService.ObterWebServiceEstado(siglaEstado, tipoAmbiente, TipoServico.NFe, TipoWebService.CTeConsulta, emitente.VersaoSchema);
            if (webService == null)
            {
                StringBuilder erro = new StringBuilder();
                erro.AppendLine("Nao foi encontrado nenhum WebService com os dados informados:");
                erro.AppendLine("Estado: " + siglaEstado);
                erro.AppendLine("Ambiente: " + tipoAmbiente.ToString());
                erro.AppendLine("Tipo WebService: " + TipoWebService.CTeConsulta.ToString());

                throw new ServicoException(erro.ToString());
            }

            // A failure reading the certificate is swallowed here. It surfaces only when
            // RealizarConsultaCTe reads the certificate again, and then as an Erro result string.
            try
            {
                CertificadoX509 certificadoX509 = new CertificadoX509();
                this.certificadoX509 = certificadoX509.ObterCertificadoX509(certificado);
            }
            catch (Exception)
            {
            }
        }
    }

    #endregion

    #region "Consulta Distribuição DFe de CTe"

    /// <summary>
    /// Rotina para execução de Consultas da distribuição de documentos fiscais eletrônicos do CTe na sefaz - NFe - por WCF (ConsultaCadastro.svc)
    /// </summary>
    [System.Web.Services.WebService(Namespace = "http://MelleVik.WebServices/ConsultaDistribuicaoDFeCTe")]
    [System.Web.Services.WebServiceBinding(ConformsTo = System.Web.Services.WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class ConsultaDistribuicaoDFeCTe : WebServicePadrao
    {
        #region "Variáveis"
        private IRepositorioEmitente repositorioEmitente;
        private IRepositorioWebService repositorioWebService;
        private Emitente emitente;
        private Certificado certificado;
        private WebService webService;
        private TipoAmbiente tipoAmbiente;
        /// <summary>
        /// Stays null unless the proxy constructor is used, and is passed unchanged to
        /// CTeDistribuicaoDfe.
        /// </summary>
        private ConfiguracaoProxy proxy = null;

        /// <summary>
        /// Cleared at the start of each query and used as the XML part of the error result.
        /// </summary>
        private string xmlRetornoConsulta;

        /// <summary>
        /// Holds the raw cUFAutor value; the endpoint lookup here ignores it, and it only appears
        /// in the not-found error text.
        /// </summary>
        private string siglaEstado;
        #endregion

        #region "Construtores"

        public ConsultaDistribuicaoDFeCTe()
        {
            Registry registry = new Registry();
            repositorioEmitente = registry.ObterDependencia<IRepositorioEmitente>();
            repositorioWebService = registry.ObterDependencia<IRepositorioWebService>();
        }

        public ConsultaDistribuicaoDFeCTe(ConfiguracaoProxy _proxy): this()
        {
            this.proxy = _proxy;
        }

        #endregion

        /// <summary>
        /// Parses cUFAutor from the caller's XML, resolves emitter, certificate and national
        /// endpoint, then sends the XML unchanged.
        /// </summary>
        public string ConsultarDistribuicaoDFeCTeXML(string _cnpjEmitente, string _nomeCertificado, int _tipoDeAmbiente, string _xmlConsultaDistribuicaoDFeCTe)
        {
            ObterDadosXml(_xmlConsultaDistribuicaoDFeCTe);

            SetarDados(_cnpjEmitente, _nomeCertificado, _tipoDeAmbiente, this.siglaEstado);

            return RealizarConsultaDistribuicaoDFeCTe(_xmlConsultaDistribuicaoDFeCTe);
        }

        /// <summary>
        /// Same two-level error handling as the cadastro query: inner failures are wrapped with a
        /// fixed prefix, and the outer catch returns an Erro result string instead of throwing.
        /// </summary>
        private string RealizarConsultaDistribuicaoDFeCTe(string _xmlConsultaDistribuicaoDFeCTe)
        {
            try
            {
                OnStartProcessing("Ínicio: Consultar Distribuição de documentos fiscais eletrônicos de CTe");

                RetornoDistribuicaoCTe retornoDistribuicaoCTe = null;

                this.xmlRetornoConsulta = string.Empty;

                ResultDistribuicaoCTe resultDistribuicaoCTe;

                try
                {
                    CertificadoX509 certificadoX509 = new CertificadoX509();
                    // The emitter is not passed here; only the certificate, endpoint URL, proxy
                    // and the caller's XML reach CTeDistribuicaoDfe.
                    CTeDistribuicaoDfe cTeDistribuicaoDfe = new CTeDistribuicaoDfe(certificadoX509.ObterCertificadoX509(certificado),
                                                                                       webService.URL, proxy, _xmlConsultaDistribuicaoDFeCTe);

                    OnStartProcessing("Ínicio: Consultar Distribuição de documentos fiscais eletrônicos de CTe - Comunicação WebService");
                    retornoDistribuicaoCTe = cTeDistribuicaoDfe.ObterDistribuicaoDFe();
                    OnEndProcessing("Fim: Consultar Distribuição de documentos fiscais eletrônicos  de CTe - Comunicação WebService");
                }
                catch (Exception ex)
                {
                    OnEndProcessing("Fim: Consultar Distribuição de documentos fiscais eletrônicos  de CTe - Comunicação WebService");
                    throw new ServicoException(string.Format("Não foi possível realizar a consulta. Mensagem: {0}", ex.Message));
                }

                // Ok means the call returned; the service's Mensagem and XmlRetorno are copied
                // through for the caller to interpret.
                resultDistribuicaoCTe = new ResultDistribuicaoCTe(StatusDistribuicaoCTe.Ok, retornoDistribuicaoCTe.Mensagem, retornoDistribuicaoCTe.XmlRetorno);

                OnEndProcessing("Fim: Consultar Distribuição de documentos fiscais eletrônicos de CTe");

                return resultDistribuicaoCTe.ToString();
            }
            catch (Exception ex)
            {
                // When the inner call failed, this is the second end message, after the
                // communication end message.
                OnEndProcessing("Fim: Consultar Distribuição de documentos fiscais eletrônicos de CTe");

                ResultDistribuicaoCTe resultDistribuicaoDFeCTe = new ResultDistribuicaoCTe(StatusDistribuicaoCTe.Erro, ex.Message, this.xmlRetornoConsulta);

                return resultDistribuicaoDFeCTe.ToString();
            }
        }

        /// <summary>
        /// Seta os dados na classe ConsultaDistribuicaoDFeCTe, para realização da consulta.
        /// </summary>
        private void SetarDados(string cnpjEmitente, string nomeCertificado, int tipoDeAmbiente, string siglaEstado)
        {
            emitente = repositorioEmitente.ObterPorCNPJ(cnpjEmitente);
            if (emitente == null)
                throw new ServerException(string.Format("Nao foi encontrado nenhum emitente com o cnpj {0}", cnpjEmitente));

            certificado = emitente.ListaDeCertificados.Where(x => x.Nome == nomeCertificado).FirstOrDefault();
            if (certificado == null)
                throw new ServicoException(string.Format("Nao foi encontrado nenhum Certificado com o nome {0} para o emitente: {1} - {2}", nomeCertificado, emitente.RazaoSocial, emitente.CNPJ));

            try
            {
                // The integer is parsed as the enum through its decimal string, so for example 1
                // becomes (TipoAmbiente)1.
                tipoAmbiente = (TipoAmbiente)Enum.Parse(typeof(TipoAmbiente), tipoDeAmbiente.ToString());
            }
            catch (Exception ex)
            {
                throw new ServicoException(string.Format("Nao foi possivel encontrar o tipo de ambiente solicitado, Erro: {0} - {1}", ex.Message, ex.StackTrace));
            }

            // A national endpoint is used: the lookup takes environment, the CTe service, the
            // distribution type and the emitter's schema version, but no state.
            webService = repositorioWebService.ObterWebServiceNacional(tipoAmbiente, TipoServico.CTe, TipoWebService.ConsultaDistribuicaoDFeCTe, emitente.VersaoSchema);

            if (webService == null)
            {
                StringBuilder erro = new StringBuilder();
                erro.AppendLine("Nao foi encontrado nenhum WebService com os dados informados:");
                erro.AppendLine(string.Format("Estado: {0}", siglaEstado));
                erro.AppendLine(string.Format("Ambiente: {0}", tipoAmbiente.ToString()));
                erro.AppendLine(string.Format("Tipo WebService: ConsultaDistribuicaoDFeCTe"));

                throw new ServicoException(erro.ToString());
            }

            this.siglaEstado = siglaEstado;

            // Probe read, with the result discarded: an inaccessible certificate fails here with a
            // message naming it, before any communication starts.
            try
            {
                CertificadoX509 certificadoX509 = new CertificadoX509();
                certificadoX509.ObterCertificadoX509(certificado);
            }
            catch (Exception ex)
            {
                throw new ServicoException(string.Format("Nao foi possivel acessar o certificadoX509 \"{0}\" em LOCAL_MACHINE\\nMy. Mensagem: {1} {2}", certificado.Nome, ex.Message, ex.StackTrace));
            }
        }

        private void ObterDadosXml(string _xmlConsultaDistribuicaoDFeCTe)
        {
            XDocument xDocument = XDocument.Parse(_xmlConsultaDistribuicaoDFeCTe);

            // cUFAutor must be a direct child of the root in the portalfiscal CTe namespace, and
            // an empty value is rejected just below.
            XElement xmlUF = xDocument.Root.Element(XName.Get("{http://www.portalfiscal.inf.br/cte}" + "cUFAutor"));
            ServicoException.LancarSetNulo(xmlUF, "Não foi possível encontrar o elemento 'cUFAutor' no xml");
            if (string.IsNullOrEmpty(xmlUF.Value))
            {
                throw new ServicoException("Não foi enviado o estado na tag 'cUFAutor'.");
            }

            // The value is stored exactly as sent in the tag, with no conversion.
            this.siglaEstado = xmlUF.Value;
        }
    }

    #endregion
}
