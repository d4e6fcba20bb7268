/*
 * Two SOAP services query SEFAZ for the protocol status of an NF-e or NFC-e, identified by its
 * 44-digit access key, and return the answer as an XML string. ConsultaNFe stores the emitter, its
 * named certificate and the query endpoint in instance fields. It then looks up the stored note,
 * builds or accepts the query XML and calls ConsultaProtocolo. When a stored note was found, it
 * writes the response back into that note's lote. Each public call refills these shared fields in
 * a fixed order, so a call depends on the steps before it in the same call. ConsultaNFeEntrada
 * does the same setup for a key issued by another party: it picks the endpoint from the state code
 * in the key and works on an unsaved NotaFiscal.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web.Services;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Linq;
using MelleVik.Modelo.Entidades;
using WebService = MelleVik.Modelo.Entidades.WebService;
using MelleVik.Aplicacao.Sefaz;
using MelleVik.Modelo.Repositorios;
using System.ServiceModel.Web;
using MelleVik.Danfe.Utils;

namespace MelleVik.Aplicacao.ServicoWCF
{
    /// <summary>
    /// Both entry points, by key or by ready-made query XML, run SetarDados, then ObterNotaFiscal,
    /// then RealizarConsultaNFe. Exceptions raised before RealizarConsultaNFe reach the SOAP caller
    /// as exceptions. Failures inside it come back as a result with Erro status.
    /// </summary>
    [WebService(Namespace = "http://MelleVik.WebServices/ConsultaNFe")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public class ConsultaNFe : WebServicePadrao
    {

        /// <summary>
        /// Resolves the three repositories from a new Registry; every other member assumes they are
        /// set.
        /// </summary>
        public ConsultaNFe()
        {
            Registry registry = new Registry();
            repositorioEmitente = registry.ObterDependencia<IRepositorioEmitente>();
            repositorioWebService = registry.ObterDependencia<IRepositorioWebService>();
            repositorioLote = registry.ObterDependencia<IRepositorioLote>();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the repositories are resolved too, then keeps
        /// the proxy settings that RealizarConsultaNFe passes to ConsultaProtocolo. With the
        /// parameterless constructor, proxy stays null.
        /// </summary>
        public ConsultaNFe(ConfiguracaoProxy _proxy)
            : this()
        {
            proxy = _proxy;
        }


        IRepositorioEmitente repositorioEmitente;
        IRepositorioWebService repositorioWebService;
        IRepositorioLote repositorioLote;
        /// <summary>
        /// Filled by SetarDados; emitente, certificado and webService must be set before
        /// ObterNotaFiscal and RealizarConsultaNFe run.
        /// </summary>
        Emitente emitente;
        WebService webService;
        Certificado certificado;
        /// <summary>
        /// Null when no stored note matches the key; RealizarConsultaNFe then skips the contingency
        /// check and the lote update.
        /// </summary>
        NotaFiscal notaFiscal;
        TipoAmbiente tipoAmbiente;
        /// <summary>
        /// Set from the key before SetarDados, which branches on it to pick the NFC-e or NF-e
        /// endpoint.
        /// </summary>
        TipoModeloNF tipoModeloNF;
        private readonly ConfiguracaoProxy proxy;

        public string ConsultarNFe(string _cnpj, string _nomeCertificado, int _tipoAmbiente, string _chaveAcesso)
        {
            // An empty key returns the incomplete-information XML at once, without touching the
            // repositories.
            if (string.IsNullOrEmpty(_chaveAcesso))
                return GerarInformacaoIncompleta("Não é possível consultar NFe sem Chave de Acesso. Por favor, transmita a nota e refaça a consulta, se for o caso.");

            // Substring(20, 2) is the model field of the access key, characters 21–22. Enum.Parse
            // reads numeric text as the underlying value, so 65 maps to the TipoModeloNF member
            // whose value is 65.
            tipoModeloNF = (TipoModeloNF)Enum.Parse(typeof(TipoModeloNF), _chaveAcesso.Substring(20, 2), true);

            // Order matters: SetarDados fills emitente and webService, and the number-and-series
            // fallback in ObterNotaFiscal passes both to the repository.
            SetarDados(_cnpj, _nomeCertificado, _tipoAmbiente, _chaveAcesso);
            ObterNotaFiscal(_chaveAcesso);

            // The query XML is built from the emitter, the parsed environment and the key, so
            // SetarDados must have run first.
            string xmlConsultaNFe = GeraXmlConsulta(_chaveAcesso);

            if (ConfiguracaoHost.FlagDebug)
                ConfiguracaoHost.SalvarXmlFuncaoDebug("ConsultarNFe.xml", xmlConsultaNFe);

            return RealizarConsultaNFe(_cnpj, _nomeCertificado, _tipoAmbiente, xmlConsultaNFe);
        }

        /// <summary>
        /// Same pipeline as ConsultarNFe, but the key is read from the caller's XML and that XML is
        /// sent as given instead of being regenerated.
        /// </summary>
        public string ConsultarNFeXml(string cnpj, string nomeCertificado, int tipoAmbiente, string XmlConsultaNFe)
        {
            if (string.IsNullOrEmpty(XmlConsultaNFe))
                return GerarInformacaoIncompleta("Não é possível efetuar consulta por XML sem envio do XML.");

            // XDocument.Parse throws on malformed XML; this happens outside any catch, so the
            // exception reaches the caller.
            string chaveAcesso = ObterChaveAcessoDoXML(XmlConsultaNFe);

            tipoModeloNF = (TipoModeloNF)Enum.Parse(typeof(TipoModeloNF), chaveAcesso.Substring(20, 2), true);

            SetarDados(cnpj, nomeCertificado, tipoAmbiente, chaveAcesso);
            ObterNotaFiscal(chaveAcesso);

            if (ConfiguracaoHost.FlagDebug)
                ConfiguracaoHost.SalvarXmlFuncaoDebug("ConsultarNFe.xml", XmlConsultaNFe);

            return RealizarConsultaNFe(cnpj, nomeCertificado, tipoAmbiente, XmlConsultaNFe);
        }


        /// <summary>
        /// Delegates to GeradorXml, casting tipoAmbiente back to int for its constructor.
        /// </summary>
        private string GeraXmlConsulta(string _chaveAcesso)
        {
            GeradorXml geradorXml = new GeradorXml(emitente, (int)tipoAmbiente, _chaveAcesso);

            string xmlTrasmissao = geradorXml.GeraXmlConsultaNFe();

            return xmlTrasmissao;
        }

        /// <summary>
        /// Runs the SEFAZ call and turns both success and failure into a ResultConsultaNFe
        /// serialized with ToString. The key is read again from the request XML, so both entry
        /// points report the key actually sent.
        /// </summary>
        private string RealizarConsultaNFe(string cnpj, string nomeCertificado, int tipoAmbiente, string XmlConsultaNFe)
        {
            //Obter chave de acesso do XML
            string chaveAcesso = ObterChaveAcessoDoXML(XmlConsultaNFe);

            // Every exception below, including the ServicoException thrown by the inner blocks, is
            // caught by the outer handler and returned as an Erro result.
            try
            {
                OnStartProcessing("Ínicio: Consultar NFe");

                //verificar validade CERTIFICADO
                string diasVencimentoCertificado = VerificarValidadeCertificado();

                // A stored note may carry SVC-AN or SVC-RS contingency. In that case
                // VerificarEmissaoSVC replaces webService with the national contingency endpoint;
                // otherwise the endpoint chosen in SetarDados stays.
                if (notaFiscal != null)
                {
                    VerificarEmissaoSVC(notaFiscal);
                }

                RetornoConsultaProtocolo retorno;

                try
                {
                    // The certificate is loaded again for the call. ConsultaProtocolo receives the
                    // key, environment, certificate, emitter, endpoint URL, proxy, request XML and
                    // model.
                    var cert = new CertificadoX509().ObterCertificadoX509(certificado);
                    ConsultaProtocolo consultaProtocolo = new ConsultaProtocolo(chaveAcesso, tipoAmbiente, cert, emitente, webService.URL, proxy, XmlConsultaNFe, tipoModeloNF);
                    OnStartProcessing("Ínicio: Consultar NFe - Comunicação WebService");
                    retorno = consultaProtocolo.ConsultarNFe();
                    OnEndProcessing("Fim: Consultar NFe - Comunicação WebService");
                }
                catch (Exception eCon)
                {
                    // The end event is raised here too, so the communication start and end events
                    // stay paired when the call fails.
                    OnEndProcessing("Fim: Consultar NFe - Comunicação WebService");
                    throw new ServicoException("Não foi possivel realizar a consulta " + eCon.Message);
                }

                // Only a stored note is updated: AtualizaNota applies the response XML to it, then
                // its whole lote is saved. A failure here produces an Erro result even though
                // SEFAZ has already answered.
                if (notaFiscal != null)
                {
                    try
                    {
                        //Atualizar o Status
                        AtualizaLote.AtualizaNota(notaFiscal, retorno.XmlRetorno);
                        repositorioLote.Salvar(notaFiscal.Lote);
                    }
                    catch (Exception eNotaFiscal)
                    {
                        throw new ServicoException("Não foi possível atualizar os dados da nota fiscal. " + eNotaFiscal.Message);
                    }
                }

                // The message is the SEFAZ message, a period and a space, then the expiry notice
                // from VerificarValidadeCertificado. That notice is either empty or starts with a
                // space.
                ResultConsultaNFe resultado = new ResultConsultaNFe(chaveAcesso, StatusConsultaNFe.Ok, notaFiscal, retorno.MensagemRetorno + ". " + diasVencimentoCertificado, retorno.XmlRetorno);

                OnEndProcessing("Fim: Consultar NFe");

                return resultado.ToString();
            }
            catch (Exception ex)
            {
                // The error result carries the exception message and an empty response XML;
                // notaFiscal is whatever the earlier steps found, possibly null.
                OnEndProcessing("Fim: Consultar NFe");
                ResultConsultaNFe resultado = new ResultConsultaNFe(chaveAcesso, StatusConsultaNFe.Erro, notaFiscal, string.Format("{0}", ex.Message), "");
                return resultado.ToString();
            }
        }

        /// <summary>
        /// Reads the chNFe element that is a direct child of the root, in the portal fiscal NF-e
        /// namespace.
        /// </summary>
        private string ObterChaveAcessoDoXML(string xml)
        {
            XDocument element = XDocument.Parse(xml);
            XElement root = element.Root;
            var x = root.Element("{http://www.portalfiscal.inf.br/nfe}chNFe");
            string chaveAcesso = x.Value;
            
            if (string.IsNullOrEmpty(chaveAcesso))
            {
                return GerarInformacaoIncompleta(string.Format("Nao foi possível encontrar a chave de acesso no xml enviado", notaFiscal));
            }
            return chaveAcesso;
        }

        /// <summary>
        /// Resolves the emitter by CNPJ, the certificate by exact name among the emitter's
        /// certificates, the environment and the endpoint. It throws ServicoException at the first
        /// missing piece.
        /// </summary>
        private void SetarDados(string cnpj, string nomeCertificado, int tipoAmbiente, string chaveAcesso)
        {
            // Verificar se o CNPJ possui cadastro
            emitente = repositorioEmitente.ObterPorCNPJ(cnpj);
            if (emitente == null) throw new ServicoException("Nao foi encontrado nenhum emitente com o CNPJ: " + cnpj);

            // Verificar se o Emitente possui Certificado
            if (emitente.ListaDeCertificados != null)
                certificado = emitente.ListaDeCertificados.Where(x => x.Nome == nomeCertificado).FirstOrDefault();

            if (certificado == null)
            {
                throw new ServicoException("Nao foi encontrado nenhum Certificado com o nome " + nomeCertificado + " para o emitente: " + emitente.RazaoSocial + " - " + emitente.CNPJ);
            }

            //Obter WebService
            this.tipoAmbiente = (TipoAmbiente)Enum.Parse(typeof(TipoAmbiente), tipoAmbiente.ToString());
            // NFC-e, model 65, always uses the state's NFCeConsultaProtocolo endpoint; any other
            // model gets its endpoint from the emission type in the key.
            if (tipoModeloNF == TipoModeloNF.G65)
                webService = repositorioWebService.ObterWebServiceEstado(emitente.Estado, this.tipoAmbiente, TipoServico.NFE, TipoWebService.NFCeConsultaProtocolo, emitente.VersaoSchema);
            else
            {
                //Obtem modelo de emissão
                VerificarEmissaoSVC(chaveAcesso);
            }

            // A repository lookup that finds nothing leaves webService null, and that case is
            // rejected here.
            if (webService == null)
            {
                throw new ServicoException("Nao foi localizado nenhum Web Service com os dados informados");
            }

            // Verificar se o Certificado Selecionado está válido
            try
            {
                // The first load only checks that the certificate opens; its error message
                // includes the storage location TipoLocal.
                new CertificadoX509().ObterCertificadoX509(certificado);
            }
            catch (Exception ex)
            {
                throw new ServicoException("Nao foi possivel acessar o certificadoX509 \"" + certificado.Nome + "\" " + string.Format(" em {0}\nMy. Mensagem: {1} {2}", certificado.TipoLocal, ex.Message, ex.StackTrace));
            }
            // Any exception raised while loading the certificate again or reading its PrivateKey
            // is reported here as an ApplicationException about the certificate's connection or
            // installation.
            try
            {
                X509Certificate2 _x509Cert = new CertificadoX509().ObterCertificadoX509(certificado);
                if (certificado != null)
                {
                    AsymmetricAlgorithm _x509PrivateKey = _x509Cert.PrivateKey;
                }
            }
            catch (Exception e)
            {
                throw new ApplicationException("Ocorreram problemas ao acessar o certificado. Verifique se o mesmo está conectado/instalado corretamente." + Environment.NewLine + e.Message + " - StackTrace: " + e.StackTrace);
            }
        }

        /// <summary>
        /// Returns a notice when the certificate expires within about a month, otherwise an empty
        /// string.
        /// </summary>
        private string VerificarValidadeCertificado()
        {
            try
            {
                var x509 = new CertificadoX509().ObterCertificadoX509(certificado);
                var dtValidade = x509.GetExpirationDateString();
                // The comparison date is today moved one month ahead, with the day capped at 28 so
                // the date always exists. On 31 January it becomes 28 February; on 15 December it
                // becomes 15 January of the next year.
                var dtComparacao = new DateTime(DateTime.Now.Month == 12 ? DateTime.Now.Year + 1 : DateTime.Now.Year, DateTime.Now.Month == 12 ? 1 : DateTime.Now.Month + 1, DateTime.Now.Day > 28 ? 28 : DateTime.Now.Day).Date;
                try
                {
                    // The expiry text is parsed with Convert.ToDateTime and the current culture; a
                    // parse failure is ignored and leads to the empty return. Example: a
                    // certificate expiring on 20 February, checked on 31 January, gives 28
                    // February ≥ 20 February, so the notice is returned.
                    if (dtComparacao.Date >= Convert.ToDateTime(dtValidade).Date)
                    {
                        return string.Format(" Certificado digital vence em: {0}", dtValidade);
                    }
                }
                catch (Exception e)
                {
                }
                return string.Empty;
            }
            catch (Exception e)
            {
                // A failure to load the certificate is reported with the inner exception's message
                // when there is one, otherwise with the stack trace.
                throw new ServicoException(string.Format("Não foi possível verificar a validade do certificado digital. {0}{1}", e.Message, e.InnerException != null ? e.InnerException.Message : e.StackTrace));
            }
        }

        /// <summary>
        /// Obtem o Web Service quando é EPEC
        /// </summary>
        /// <param name="lote">Variavel do tipo Lote</param>
        /// <returns>Verdadeiro quando o lote foi emitido em modo EPEC</returns>
        private bool EhEmissaoEmModoEPEC(Lote lote)
        {
            try
            {
                // Only a lote sent through the NFeEventoEPEC endpoint switches webService to the
                // national NFeConsultaEPEC endpoint for the lote emitter's schema version. Other
                // lotes leave webService unchanged and return false.
                if (lote.WebService.TipoWebService == TipoWebService.NFeEventoEPEC)
                {
                    //O evento EPEC é registrado na Sefaz Virtual
                    webService = repositorioWebService.ObterWebServiceNacional(tipoAmbiente, TipoServico.NFE, TipoWebService.NFeConsultaEPEC, lote.Emitente.VersaoSchema);
                    if (webService == null)
                    {
                        throw new ApplicationException("Não foi possível encontrar o webservice de consulta EPEC. Verifique os dados no banco e tente novamente.");
                    }
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // The ApplicationException for a missing EPEC endpoint is also caught here and
                // rewrapped as ServicoException.
                throw new ServicoException(string.Format("Não foi possível verificar se o modo de emissão é do tipo EPEC. {0}{1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : ex.StackTrace));
            }
        }

        /// <summary>
        /// Obtem o Webservice que serão usados quando o tipo de emissão é SVC-AN e SVC-RS
        /// </summary>
        /// <param name="notaFiscal">Objeto do tipo notafiscal do qual será consultado o tipo de emissão</param>
        private void VerificarEmissaoSVC(NotaFiscal notaFiscal)
        {
            // TipoEmissaoChave 6 and 7 select the SVC-AN and SVC-RS national endpoints. Any other
            // value keeps the current webService, so the null check fails only when no endpoint
            // was chosen earlier either.
            try
            {
                //SVC-AN
                if (notaFiscal.TipoEmissaoChave == 6)
                {
                    webService = repositorioWebService.ObterWebServiceNacional(tipoAmbiente, TipoServico.SVCAN, TipoWebService.NFeConsultaProtocolo, emitente.VersaoSchema);
                }
                //SVC-RS
                if (notaFiscal.TipoEmissaoChave == 7)
                {
                    webService = repositorioWebService.ObterWebServiceNacional(tipoAmbiente, TipoServico.SVCRS, TipoWebService.NFeConsultaProtocolo, emitente.VersaoSchema);
                }
                if (webService == null)
                {
                    throw new ApplicationException("Não foi possível encontrar o webservice de contingência requerido. Verifique os dados no banco e tente novamente.");
                }
            }
            catch (Exception ex)
            {
                throw new ServicoException(string.Format("Não foi possível verificar se o modo de emissão é do tipo SVC.{0}{1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : ex.StackTrace));
            }
        }

        /// <summary>
        /// Checks the key and reads its 35th character, the emission type field; for example, a key
        /// with 6 there leads to SVC-AN. Keys longer than 44 characters still pass the length
        /// check.
        /// </summary>
        private void VerificarEmissaoSVC(string chaveAcesso)
        {
            if (string.IsNullOrEmpty(chaveAcesso))
                throw new ServicoException("Não foi possível determinar tipo de emissão porque a chave de acesso está vazia");

            if (chaveAcesso.Length < 44)
                throw new ServicoException("Chave de acesso com tamanho incorreto: " + chaveAcesso);

            if (!int.TryParse(chaveAcesso.Substring(34, 1), out int pos35))
                throw new ServicoException("Não foi possível determinar o tipo de emissão: Chave de Acesso: " + chaveAcesso + " - Tipo Emissão: " + chaveAcesso.Substring(34, 1));

            ObterWebService(pos35);
        }

        /// <summary>
        /// Maps emission type 1 to the emitter's state endpoint and 6 or 7 to the national
        /// contingency endpoints. Any other digit, such as 9, throws, and the exception is
        /// rewrapped with the type, message and stack trace.
        /// </summary>
        private void ObterWebService(int _tipoEmissao)
        {
            try
            {
                switch (_tipoEmissao)
                {
                    //Normal
                    case 1:
                        webService = repositorioWebService.ObterWebServiceEstado(emitente.Estado, this.tipoAmbiente, TipoServico.NFE, TipoWebService.NFeConsultaProtocolo, emitente.VersaoSchema);
                        break;

                    // SVC-AN
                    case 6:
                        webService = repositorioWebService.ObterWebServiceNacional(tipoAmbiente, TipoServico.SVCAN, TipoWebService.NFeConsultaProtocolo, emitente.VersaoSchema);
                        break;

                    // SVC-RS
                    case 7:
                        webService = repositorioWebService.ObterWebServiceNacional(tipoAmbiente, TipoServico.SVCRS, TipoWebService.NFeConsultaProtocolo, emitente.VersaoSchema);
                        break;

                    default:
                        throw new Exception(string.Format("Tipo de Emissão inválido: {0}", _tipoEmissao));
                }
            }
            catch (Exception ex)
            {
                string innerStackTrace = ex.InnerException != null ? ex.InnerException.Message + " - StackTrace: " + ex.StackTrace : "StackTrace: " + ex.StackTrace;
                throw new ServicoException("Não foi possível obter WebService para o tipo de Emissão: " + string.Format("{0}: {1} - {2}", _tipoEmissao, ex.Message, innerStackTrace));
            }
        }

        /// <summary>
        /// Metodo para localizar a nota por <param name="chaveAcesso">Chave de Acesso</param>
        /// </summary>
        private void ObterNotaFiscal(string chaveAcesso)
        {
            // The first lookup accepts only an authorized note; a null result is allowed at every
            // step and leaves notaFiscal null.
            notaFiscal = repositorioLote.ObterNotaEspecificaAutorizada(chaveAcesso);

            // Caso não localize verificar novamente, porém validando sem o status
            if (notaFiscal == null)
                notaFiscal = repositorioLote.ObterNotaEspecifica(chaveAcesso);

            // Se ainda assim não encontrar, tentar novamente com número e série, pois a NFCe pode ter trocado de CSC
            if (notaFiscal == null)
            {
                //numero
                if (!int.TryParse(chaveAcesso.Substring(25, 9), out int numero))
                    return;

                //série
                if (!int.TryParse(chaveAcesso.Substring(22, 3), out int serie))
                    return;

                // Key characters 26–34 hold the number and 23–25 the series, so series 001 and
                // number 000001234 are passed as 1 and 1234. Non-numeric text in either field
                // returns early with notaFiscal still null.
                notaFiscal = repositorioLote.ObterNotaEspecificaPorNumero(numero, serie, emitente, webService);
            }
        }

        /// <summary>
        /// Builds the short reply for rejected input: status 2, an empty key and cStat 0. The
        /// message is escaped with SecurityElement.Escape, so characters such as &lt; and &amp;
        /// keep the XML well formed.
        /// </summary>
        private string GerarInformacaoIncompleta(string Mensagem)
        {
            var resultado = new StringBuilder();

            resultado.Append("<ConsultaNFe>");
            resultado.Append("<Mensagem>" + System.Security.SecurityElement.Escape(Mensagem) + "</Mensagem>");
            resultado.Append(string.Format("<StatusConsulta>{0}</StatusConsulta>", 2));
            resultado.Append("<ChaveAcessoNota></ChaveAcessoNota>");
            resultado.Append("<cStat>0</cStat>");
            resultado.Append("</ConsultaNFe>");
            return resultado.ToString();
        }
    }


    [WebService(Namespace = "http://MelleVik.WebServices/ConsultaNFeEntrada")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public partial class ConsultaNFeEntrada : WebServicePadrao
    {
        /// <summary>
        /// Resolves the same repositories as ConsultaNFe; this service keeps its own separate
        /// lookup state.
        /// </summary>
        public ConsultaNFeEntrada()
        {
            Registry registry = new Registry();
            repositorioEmitente = registry.ObterDependencia<IRepositorioEmitente>();
            repositorioWebService = registry.ObterDependencia<IRepositorioWebService>();
            repositorioLote = registry.ObterDependencia<IRepositorioLote>();
        }

        /// <summary>
        /// Chains to the parameterless constructor before storing the proxy.
        /// </summary>
        public ConsultaNFeEntrada(ConfiguracaoProxy _proxy)
            : this()
        {
            proxy = _proxy;
        }

        IRepositorioEmitente repositorioEmitente;
        IRepositorioWebService repositorioWebService;
        IRepositorioLote repositorioLote;
        Emitente emitente;
        WebService webService;
        Certificado certificado;
        NotaFiscal notaFiscal;
        TipoAmbiente tipoAmbiente;
        ConfiguracaoProxy proxy;
        /// <summary>
        /// State returned by Util.ObtemSiglaEstado for the key's state code; this state, not the
        /// emitter's, selects the endpoint.
        /// </summary>
        string estadoConsulta;
        string _chaveAcesso = string.Empty;

        /// <summary>
        /// SetarDados must run before ObterWebService, which reads emitente and tipoAmbiente; only
        /// then is the query XML generated and sent.
        /// </summary>
        public string ConsultarNFeEntrada(string cnpj, string nomeCertificado, int tipoAmbiente, string chaveAcesso)
        {
            SetarDados(cnpj, nomeCertificado, tipoAmbiente);

            ObterWebService(chaveAcesso);

            string xmlConsultaNFeEntrada = GerarXmlConsultaNFE();

            return RealizarConsultaNFeEntrada(cnpj, nomeCertificado, tipoAmbiente, xmlConsultaNFeEntrada);
        }

        /// <summary>
        /// ObterDadosXml runs on the supplied XML before SetarDados, and the XML is then sent as
        /// given.
        /// </summary>
        public string ConsultarNFeEntradaXml(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlConsultaNfeEntrada)
        {
            ObterDadosXml(xmlConsultaNfeEntrada);

            SetarDados(cnpj, nomeCertificado, tipoAmbiente);

            return RealizarConsultaNFeEntrada(cnpj, nomeCertificado, tipoAmbiente, xmlConsultaNfeEntrada);
        }

        /// <summary>
        /// Same checks as ConsultaNFe.SetarDados except for the endpoint, which ObterWebService
        /// chooses from the key.
        /// </summary>
        private void SetarDados(string cnpj, string nomeCertificado, int tipoAmbiente)
        {
            // Verificar se o CNPJ possui cadastro
            emitente = repositorioEmitente.ObterPorCNPJ(cnpj);

            if (emitente == null)
                throw new ServicoException(string.Format("Nao foi encontrado nenhum emitente com o CNPJ: {0}", cnpj));

            // Verificar se o Emitente possui Certificado
            certificado = emitente.ListaDeCertificados.Where(x => x.Nome == nomeCertificado).FirstOrDefault();

            if (certificado == null)
                throw new ServicoException(string.Format("Nao foi encontrado nenhum Certificado com o nome {0} para o emitente: {1} - {2}", nomeCertificado, emitente.RazaoSocial, emitente.CNPJ));

            // The int is turned into its decimal text and parsed back, which yields the
            // TipoAmbiente member with that numeric value.
            this.tipoAmbiente = (TipoAmbiente)Enum.Parse(typeof(TipoAmbiente), tipoAmbiente.ToString());

            // Verificar se o Certificado Selecionado está válido
            try
            {
                new CertificadoX509().ObterCertificadoX509(certificado);
            }
            catch (Exception ex)
            {
                throw new ServicoException(string.Format("Nao foi possivel acessar o certificadoX509 \"{0}\" em {3}\\nMy. Mensagem: {1} {2}", certificado.Nome, ex.Message, ex.StackTrace, certificado.TipoLocal));
            }
            // Any exception raised while loading the certificate again or reading its PrivateKey
            // is reported as an ApplicationException, without a stack trace.
            try
            {
                X509Certificate2 _x509Cert = new CertificadoX509().ObterCertificadoX509(certificado);
                if (certificado != null)
                {
                    AsymmetricAlgorithm _x509PrivateKey = _x509Cert.PrivateKey;
                }
            }
            catch (Exception e)
            {
                throw new ApplicationException("Ocorreram problemas ao acessar o certificado. Verifique se o mesmo está conectado/instalado corretamente." + Environment.NewLine + e.Message);
            }
        }

        /// <summary>
        /// Requires exactly 44 characters; the first two are the state code, which
        /// Util.ObtemSiglaEstado turns into the state used for the endpoint lookup.
        /// </summary>
        private void ObterWebService(string chaveAcesso)
        {
            if (string.IsNullOrEmpty(chaveAcesso) || (chaveAcesso.Length != 44))
            {
                throw new ServicoException("A chave de acesso informada é inválida.");
            }

            string siglaUF = chaveAcesso.Substring(0, 2);
            estadoConsulta = Util.ObtemSiglaEstado(siglaUF);

            webService = repositorioWebService.ObterWebServiceEstado(estadoConsulta, tipoAmbiente, TipoServico.NFE, TipoWebService.NFeConsultaProtocolo, emitente.VersaoSchema);

            if (webService == null)
                throw new ServicoException("Nao foi localizado nenhum Web Service com os dados informados. UF: " + siglaUF);

            // A new NotaFiscal, not loaded from the repository, carries the key and series through
            // the rest of the query.
            notaFiscal = new NotaFiscal();
            SetarInformacoesNota(notaFiscal, chaveAcesso);
        }

        /// <summary>
        /// Fills in the key, the series from characters 23–25, a new Lote holding the emitter, the
        /// emitter id and an empty XML.
        /// </summary>
        private void SetarInformacoesNota(NotaFiscal notaFiscal, string chaveAcesso)
        {
            notaFiscal.ChaveAcesso = chaveAcesso;
            notaFiscal.Serie = chaveAcesso.Substring(22, 3);
            Lote lote = new Lote() { Emitente = emitente };
            notaFiscal.Lote = lote;
            notaFiscal.IdEmitente = emitente.Id;
            notaFiscal.NotaXml = string.Empty;
        }

        /// <summary>
        /// Same expiry check as in ConsultaNFe: the notice is returned when expiry falls on or
        /// before the same day next month, with the day capped at 28.
        /// </summary>
        private string VerificarValidadeCertificado()
        {
            try
            {
                var x509 = new CertificadoX509().ObterCertificadoX509(certificado);
                var dtValidade = x509.GetExpirationDateString();
                var dtComparacao = new DateTime(DateTime.Now.Month == 12 ? DateTime.Now.Year + 1 : DateTime.Now.Year, DateTime.Now.Month == 12 ? 1 : DateTime.Now.Month + 1, DateTime.Now.Day > 28 ? 28 : DateTime.Now.Day).Date;
                try
                {
                    if (dtComparacao.Date >= Convert.ToDateTime(dtValidade).Date)
                    {
                        return string.Format(" Certificado digital vence em: {0}", dtValidade);
                    }
                }
                catch (Exception e)
                {
                }
                return string.Empty;
            }
            catch (Exception e)
            {
                throw new ServicoException(string.Format("Não foi possível verificar a validade do certificado digital. {0}{1}", e.Message, e.InnerException != null ? e.InnerException.Message : e.StackTrace));
            }
        }
    }
}
