/*
 * Cancels an authorized NF-e or NFC-e at the Sefaz by sending a cancellation event. The event is
 * either built from the key, protocol and justification, or taken from XML sent by the caller and
 * signed again. Each public call fills instance fields in a fixed order: the note model is read
 * from the access key, SetarDados loads the emitter, certificate, environment and endpoint, and
 * ObterNotaFiscal loads the stored note, the batch number and any contingency endpoint. Only then
 * is the XML generated or signed. RealizarCancelamentoNFe sends it, saves the stored note's batch
 * when the status shows acceptance, and turns any error inside it into an error result; failures
 * in the earlier steps reach the caller as exceptions.
 */
using MelleVik.Aplicacao.Sefaz;
using MelleVik.Modelo;
using MelleVik.Modelo.Entidades;
using WebService = MelleVik.Modelo.Entidades.WebService;
using MelleVik.Modelo.Repositorios;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Xml;
using System.Xml.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;

namespace MelleVik.Aplicacao.ServicoWCF
{
    /// <summary>
    /// Per-request data lives in instance fields, so each call overwrites whatever an earlier call
    /// on the same instance left behind.
    /// </summary>
    [WebService(Namespace = "http://MelleVik.WebServices/CancelamentoNFe")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public class CancelamentoNFe : WebServicePadrao
    {
        #region Variaveis

        /// <summary>
        /// Both constructors resolve the three repositories through Registry.
        /// </summary>
        private IRepositorioEmitente repositorioEmitente;
        private IRepositorioWebService repositorioWebService;
        private IRepositorioLote repositorioLote;

        /// <summary>
        /// Emitter, certificate and endpoint are chosen by SetarDados and reused by every later
        /// step; VerificarEmissaoSVC may replace the endpoint with a contingency one.
        /// </summary>
        private Emitente emitente;
        private WebService webService;
        private Certificado certificado;
        /// <summary>
        /// Null when the key is not found locally; the cancellation is still sent, but nothing is
        /// saved afterwards.
        /// </summary>
        private NotaFiscal notaFiscal;
        private TipoAmbiente tipoAmbiente;
        private ConfiguracaoProxy proxy;
        private TipoModeloNF tipoModeloNF;

        /// <summary>
        /// Stays zero with the parameterless constructor, and is passed unchanged to the XML
        /// generator and to the Sefaz call.
        /// </summary>
        private TimeSpan tempoAjuste;
        private string chaveAcesso;
        private string numeroProtocolo;
        private string justificativa;
        /// <summary>
        /// Holds the stored batch sequence, or "1" when there is no stored note or batch.
        /// </summary>
        private string numeroLote;
        private GeradorXml geradorXml;
        /// <summary>
        /// Set by SetarDados and used to sign in both GerarXmlCancelamento and AssinarXML.
        /// </summary>
        private X509Certificate2 certificadoX509;

        #endregion Variaveis

        #region CancelamentoNFe()
        /// <summary>
        /// Leaves tempoAjuste at zero and proxy null; both are passed along as they are.
        /// </summary>
        public CancelamentoNFe()
        {
            Registry registry = new Registry();

            repositorioEmitente = registry.ObterDependencia<IRepositorioEmitente>();
            repositorioLote = registry.ObterDependencia<IRepositorioLote>();
            repositorioWebService = registry.ObterDependencia<IRepositorioWebService>();
        }
        #endregion

        #region CancelamentoNFe(TimeSpan tempoAjusteSefaz, ConfiguracaoProxy _proxy)
        public CancelamentoNFe(TimeSpan tempoAjusteSefaz, ConfiguracaoProxy _proxy)
        {
            tempoAjuste = tempoAjusteSefaz;
            proxy = _proxy;
            Registry registry = new Registry();

            repositorioEmitente = registry.ObterDependencia<IRepositorioEmitente>();
            repositorioLote = registry.ObterDependencia<IRepositorioLote>();
            repositorioWebService = registry.ObterDependencia<IRepositorioWebService>();
        }
        #endregion CancelamentoNFe(TimeSpan tempoAjusteSefaz, ConfiguracaoProxy _proxy)

        #region SetarDiferencaHora()
        private void SetarDiferencaHora()
        {
            try
            {

            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region CancelarNFe(string cnpj, string nomeCertificado, int tipoAmbiente, string _chaveAcesso, string _numeroProtocolo, string _justificativa)
        /// <summary>
        /// Realiza o cancelamento de uma nota autorizada no webservice.
        /// </summary>
        public string CancelarNFe(string cnpj, string nomeCertificado, int tipoAmbiente, string _chaveAcesso, string _numeroProtocolo, string _justificativa)
        {
            // Takes the two characters at zero-based index 20 of the key as the model. This has to
            // come before SetarDados, which uses it to choose the NFC-e or NF-e event endpoint. A
            // key shorter than 22 characters, or text that does not parse, throws here and reaches
            // the caller as an exception, not as a result string.
            tipoModeloNF = (TipoModeloNF)Enum.Parse(typeof(TipoModeloNF), _chaveAcesso.Substring(20, 2), true);

            SetarDados(cnpj, nomeCertificado, tipoAmbiente);

            chaveAcesso = _chaveAcesso;
            numeroProtocolo = _numeroProtocolo;
            justificativa = _justificativa;

            // Runs after SetarDados because the contingency check inside it needs the emitter and
            // the environment.
            ObterNotaFiscal(chaveAcesso, numeroProtocolo, justificativa);

            // Needs certificadoX509 from SetarDados and numeroLote from ObterNotaFiscal.
            string xmlCancelamento = GerarXmlCancelamento();
            if (ConfiguracaoHost.FlagDebug)
                ConfiguracaoHost.SalvarXmlFuncaoDebug("CancelarNFeEnvio.xml", xmlCancelamento);

            return RealizarCancelamentoNFe(tipoAmbiente, xmlCancelamento);
        }
        #endregion

        #region CancelarNFeXml(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlCancelarNFe)
        /// <summary>
        /// Realiza o cancelamento de uma nota autorizada no webservice passando o xml direto.
        /// </summary>
        public string CancelarNFeXml(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlCancelarNFe)
        {
            // Fills chaveAcesso, numeroProtocolo and justificativa from the XML first, since the
            // next line reads the model from that key.
            ObterDadosXml(xmlCancelarNFe);
            tipoModeloNF = (TipoModeloNF)Enum.Parse(typeof(TipoModeloNF), chaveAcesso.Substring(20, 2), true);
            SetarDados(cnpj, nomeCertificado, tipoAmbiente);

            // The protocol and justification were already checked as non-empty; here the stored
            // note, the batch and the contingency endpoint are loaded.
            ObterNotaFiscal(chaveAcesso, numeroProtocolo, justificativa);

            // Assina o xml enviado.
            string xmlCancelamento = AssinarXML(xmlCancelarNFe);
            if (ConfiguracaoHost.FlagDebug)
                ConfiguracaoHost.SalvarXmlFuncaoDebug("CancelarNFeEnvio.xml", xmlCancelamento);

            return RealizarCancelamentoNFe(tipoAmbiente, xmlCancelamento);
        }
        #endregion

        #region RealizarCancelamentoNFe(int tipoAmbiente, string xmlCancelamento)
        /// <summary>
        /// Reads the fields set by the earlier steps, so calling it directly without them will most
        /// likely fail and return an error result.
        /// </summary>
        public string RealizarCancelamentoNFe(int tipoAmbiente, string xmlCancelamento)
        {
            // Any exception in this block, including the wrapped ones below, becomes an Erro
            // result with only the message and the access key.
            try
            {
                // Log de Vida do Aplicativo.
                OnStartProcessing("Ínicio: Cancelar NFe");

                // Verifica se o certificado digital utilizado está a ponto de expirar.
                string mensagemValidade = VerificarValidadeCertificado();

                RetornoCancelamento retorno;
                try
                {
                    // Loads the certificate again from the store for the Sefaz call.
                    X509Certificate2 certificadoX509 = new CertificadoX509().ObterCertificadoX509(this.certificado);

                    // Realiza o cancelamento da nota na sefaz
                    MelleVik.Aplicacao.Sefaz.CancelamentoNFe cancel = new MelleVik.Aplicacao.Sefaz.CancelamentoNFe(this.chaveAcesso, this.numeroLote,
                                                                                            this.numeroProtocolo, this.justificativa, tipoAmbiente,
                                                                                            certificadoX509, this.emitente, this.webService.URL, this.tempoAjuste, proxy, xmlCancelamento);
                    // Log de Vida do Aplicativo.
                    OnStartProcessing("Ínicio: Cancelar NFe - Comunicação WebService");
                    retorno = cancel.CancelarNFe();
                    // Log de Vida do Aplicativo.
                    OnEndProcessing("Fim: Cancelar NFe - Comunicação WebService");
                }
                catch (Exception ex)
                {
                    // Communication errors are wrapped with a prefix; the outer catch turns them
                    // into the error result.
                    throw new ServicoException(String.Format("Não foi possivel realizar o cancelamento {0}", ex.Message));
                }

                // Se tiver encontrado a nota fiscal, salva os dados do cancelamento.
                if (this.notaFiscal != null)
                {
                    // The condition below is true when Cstat equals any of the four accepted
                    // cancellation statuses, or StatusLoteEventoProcessado. For example,
                    // StatusCancelado makes the inner conjunction false, so its negation is true;
                    // any other status leaves the stored note untouched but still returns Ok.
                    try
                    {
                        // Atualiza somente quando o cancelamento foi aceito
                        if (!(retorno.Cstat != RetornoCancelamento.StatusCancelado && retorno.Cstat != RetornoCancelamento.StatusCanceladoForaPrazo && retorno.Cstat != RetornoCancelamento.CancelamentoHomologadoForaPrazo && retorno.Cstat != RetornoCancelamento.StatusCanceladoEventoForaPrazo) || retorno.Cstat == RetornoCancelamento.StatusLoteEventoProcessado)
                        {
                            // Atualiza os dados da nota fiscal e do lote.
                            AtualizaLote.AtualizaNota(this.notaFiscal, retorno);
                            // Salva o lote.
                            this.repositorioLote.Salvar(this.notaFiscal.Lote);

                            // AtualizaLote may mark the note as cancelled; only then is the
                            // returned XML replaced by the stored cancellation document.
                            if(this.notaFiscal.StatusNota == StatusNota.Cancelada)
                            {
                                retorno.XmlRetorno = this.notaFiscal.DocCancelamentoNota;
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        // A save failure is reported as an error even though the Sefaz has already
                        // accepted the cancellation.
                        throw new ServicoException(String.Format("Não foi possível atualizar os dados da nota fiscal. {0}", ex.Message));
                    }
                }

                // Define e preenche o retorno do cancelamento
                var result = new ResultCancelamentoNFe(StatusConsultaNFe.Ok, string.Format("{0}. {1}", retorno.Mensagem, mensagemValidade), this.chaveAcesso,
                                                                    retorno.Cstat.ToString(), retorno.XmlRetorno);
                // Log de Vida do Aplicativo.
                OnEndProcessing("Fim: Cancelar NFe");

                // The message joins the Sefaz message and the expiry warning, so with no warning
                // it ends in ". ".
                return result.ToString();
            }
            catch (Exception ex)
            {
                // Log de Vida do Aplicativo.
                OnEndProcessing("Fim: Cancelar NFe");

                // Define e preenche o erro ocorrido durante o processo.
                var result = new ResultCancelamentoNFe(StatusConsultaNFe.Erro, ex.Message, this.chaveAcesso, String.Empty, String.Empty);
                // The error result carries empty status and XML.
                return result.ToString();
            }
        }
        #endregion

        #region VerificarEmissaoSVC()
        /// <summary>
        /// Switches to a national contingency endpoint when the emission type is 6 (SVCAN) or 7
        /// (SVCRS); every other type keeps the state endpoint set by SetarDados.
        /// </summary>
        private void VerificarEmissaoSVC()
        {
            // Stays zero when the key character is not a digit, so no contingency endpoint is
            // chosen.
            int tipoEmissao = 0;
            try
            {
                // The stored note's emission type takes precedence over the key character at index
                // 34.
                if (this.notaFiscal != null)
                    tipoEmissao = this.notaFiscal.TipoEmissaoChave;
                else
                    // Obtém o caracter da chave de acesso que é o tipo da emissão/forma e por consequencia define o webservice
                    int.TryParse(chaveAcesso.Substring(34, 1), out tipoEmissao);

                if (tipoEmissao == 6)
                {
                    webService = this.repositorioWebService.ObterWebServiceNacional(tipoAmbiente, TipoServico.SVCAN, TipoWebService.RecepcaoEvento, emitente.VersaoSchema);
                }

                if (tipoEmissao == 7)
                {
                    webService = this.repositorioWebService.ObterWebServiceNacional(tipoAmbiente, TipoServico.SVCRS, TipoWebService.RecepcaoEvento, emitente.VersaoSchema);
                }

                // Can be null here only when a national lookup found nothing, since SetarDados
                // already rejects a missing state endpoint.
                if (webService == null)
                {
                    throw new ApplicationException("Não foi possível encontrar o webservice de contingência requerido. Verifique os dados no banco e tente novamente.");
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the one above, is rethrown with code M00029 and either
                // the inner message or the stack trace.
                ResultMensagem mensagem = new ResultMensagem("M00029", string.Format("Não foi possível verificar se o modo de emissão é do tipo SVC.{0}{1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : ex.StackTrace), notaFiscal);
                throw new ServicoException(mensagem.ToString());
            }
        }
        #endregion

        #region SetarDados()
        /// <summary>
        /// Resolves the emitter by CNPJ, its certificate by exact name, the environment and the
        /// event endpoint, then checks that the certificate and its private key can be reached.
        /// Each missing piece stops the call with an exception.
        /// </summary>
        private void SetarDados(string cnpj, string nomeCertificado, int tipoAmbiente)
        {
            // Obtem os dados do emitente e do certificado.
            this.emitente = this.repositorioEmitente.ObterPorCNPJ(cnpj);
            if (this.emitente == null)
            {
                throw new ServicoException("Nao foi encontrado nenhum emitente com o CNPJ: " + cnpj);
            }

            // The first certificate whose name matches exactly, with case sensitivity, is chosen.
            this.certificado = this.emitente.ListaDeCertificados.Where(x => x.Nome == nomeCertificado).FirstOrDefault();
            
            // Caso não encontre o certificado cadastrado para o emitente
            if (this.certificado == null)
            {
                throw new ServicoException("Nao foi encontrado nenhum Certificado com o nome " + nomeCertificado + " para o emitente: " + this.emitente.RazaoSocial + " - " + this.emitente.CNPJ);
            }

            // Any integer parses here, even one that is not defined in TipoAmbiente.
            this.tipoAmbiente = (TipoAmbiente)Enum.Parse(typeof(TipoAmbiente), tipoAmbiente.ToString());
            // tipoModeloNF must already be set; NFC-e uses the RecepcaoEventoNFCe endpoint, and
            // every other model uses RecepcaoEvento.
            if (this.tipoModeloNF == TipoModeloNF.NFCe)
                this.webService = this.repositorioWebService.ObterWebServiceEstado(this.emitente.Estado, this.tipoAmbiente, TipoServico.Autorizacao, TipoWebService.RecepcaoEventoNFCe, emitente.VersaoSchema);
            else
                this.webService = this.repositorioWebService.ObterWebServiceEstado(this.emitente.Estado, this.tipoAmbiente, TipoServico.Autorizacao, TipoWebService.RecepcaoEvento, emitente.VersaoSchema);
            if (this.webService == null)
            {
                throw new ServicoException("Nao foi localizado nenhum Web Service com os dados informados");
            }

            // Verifica se o certificado pode ser obtido no repositório
            try
            {
                CertificadoX509 certificadoX509 = new CertificadoX509();
                // The loaded certificate is discarded; this only turns a store lookup failure into
                // a message naming the store location.
                certificadoX509.ObterCertificadoX509(certificado);
            }
            catch (Exception ex)
            {
                string msg = "Não foi possível acessar o certificadoX509 \"" + certificado.Nome + "\" em "
                    + string.Format("{0}\nMy. Mensagem: {1} - {2}", certificado.TipoLocal, ex.Message, ex.StackTrace);
                throw new ServicoException(msg);
            }

            try
            {
                // Acessa o certificado e chave privada para garantir que está acessível
                CertificadoX509 certificadoX509 = new CertificadoX509();
                // This is the certificate instance kept for signing.
                this.certificadoX509 = certificadoX509.ObterCertificadoX509(this.certificado);
                // Reading PrivateKey forces access to the key, so a missing or inaccessible key
                // fails here and not later during signing.
                if (this.certificado != null)
                {
                    // Acessa a chave privada por meio da variavel para garantir que está acessivel
                    System.Security.Cryptography.AsymmetricAlgorithm chavePrivada = this.certificadoX509.PrivateKey;
                }
            }
            catch (Exception ex)
            {
                // Raised as ApplicationException, not ServicoException, unlike the other checks.
                throw new ApplicationException("Ocorreram problemas ao acessar o certificado." +
                                              "Verifique se o mesmo está conectado/instalado corretamente." + Environment.NewLine +
                                               ex.Message);
            }

            SetarDiferencaHora();
        }
        #endregion

        #region VerificarValidadeCertificado()
        /// <summary>
        /// Returns a warning text when the certificate expires within about one month, and an empty
        /// string otherwise.
        /// </summary>
        private string VerificarValidadeCertificado()
        {
            try
            {
                CertificadoX509 certificadoX509 = new CertificadoX509();
                var expireDate = certificadoX509.ObterCertificadoX509(certificado).GetExpirationDateString();

                // Data de controle para alertar que o certificado está perto do vencimento
                var dataControle = new DateTime(DateTime.Now.Month == 12 ? DateTime.Now.Year + 1 : DateTime.Now.Year,
                                                DateTime.Now.Month == 12 ? 1 : DateTime.Now.Month + 1,
                                                DateTime.Now.Day > 28 ? 28 : DateTime.Now.Day).Date;

                // The control date is today moved one month ahead, with the day capped at 28 so
                // that it exists in every month. Day 31 becomes day 28 of the next month, and
                // December rolls to January of the next year. If the expiry string cannot be
                // converted with the current culture, the inner catch swallows the error and no
                // warning is given.
                try
                {
                    // Verifica se a data de vencimento do certificado é anterior ou igual à data de controle.
                    if (dataControle.Date >= Convert.ToDateTime(expireDate).Date)
                    {
                        return string.Format(" Certificado digital vence em: {0}", expireDate);
                    }
                }
                catch (Exception)
                {
                }

                return string.Empty;
            }
            catch (Exception ex)
            {
                // retorna com erro
                throw new ServicoException(string.Format("Não foi possível verificar a validade do certificado digital. {0}{1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : ex.StackTrace));
            }
        }
        #endregion

        #region ObterNotaFiscal(string chaveAcesso, string numeroProtocolo, string justificativa)
        private void ObterNotaFiscal(string chaveAcesso, string numeroProtocolo, string justificativa)
        {
            // May return null; the cancellation then goes ahead without local data.
            this.notaFiscal = this.repositorioLote.ObterNotaEspecifica(chaveAcesso);

            if (String.IsNullOrEmpty(numeroProtocolo))
            {
                ResultMensagem mensagem = new ResultMensagem("M00022", String.Format("O número do protocolo deve ser informado."), notaFiscal);
                throw new ServicoException(mensagem.ToString());
            }

            if (String.IsNullOrEmpty(justificativa))
            {
                ResultMensagem mensagem = new ResultMensagem("M00021", String.Format("A justificativa para o cancelamento deve ser informada."), notaFiscal);
                throw new ServicoException(mensagem.ToString());
            }

            // Caso a nota ou o lote não seja encontrado, usa o lote 1, assim o cancelamento poderá ocorrer mesmo
            // não sendo informado um lote pelo sistema
            this.numeroLote = this.notaFiscal != null ? this.notaFiscal.Lote != null ? this.notaFiscal.Lote.Sequencia.ToString() : "1" : "1";

            if (String.IsNullOrEmpty(numeroLote))
            {
                ResultMensagem mensagem = new ResultMensagem("M00020", String.Format("Não foi possível obter o numero do lote da nota fiscal."), notaFiscal);
                throw new ServicoException(mensagem.ToString());
            }

            // Runs last so it can use the stored note's emission type when there is one.
            VerificarEmissaoSVC();
        }
        #endregion ObterNotaFiscal(string chaveAcesso, string numeroProtocolo, string justificativa)

        #region ObterDadosXml(string _xmlCancelaNfe)
        /// <summary>
        /// Reads the event only from root/evento/infEvento/detEvento in the NF-e namespace, taking
        /// the first matching element at each level.
        /// </summary>
        private void ObterDadosXml(string _xmlCancelaNfe)
        {
            // Abri o xml como documento para manipular mais facilmente os dados obtidos
            XDocument doc = XDocument.Parse(_xmlCancelaNfe);

            // Obtém as tags necessárias para realizar o preenchimento dos campos que precisamos e efetuar o cancelamento
            XElement tagEvento = doc.Root.Element(XNamespace.Get("http://www.portalfiscal.inf.br/nfe") + "evento");
            ServicoException.LancarSetNulo(tagEvento, "Impossível obter elemento 'evento' no xml enviado para cancelamento", "M00033");

            XElement tagInfEvento = tagEvento.Element(XNamespace.Get("http://www.portalfiscal.inf.br/nfe") + "infEvento");
            ServicoException.LancarSetNulo(tagInfEvento, "Impossível obter elemento 'infEvento' no xml enviado para cancelamento", "M00034");

            XElement tagDetEvento = tagInfEvento.Element(XNamespace.Get("http://www.portalfiscal.inf.br/nfe") + "detEvento");
            ServicoException.LancarSetNulo(tagDetEvento, "Impossível obter elemento 'detEvento' no xml enviado para cancelamento", "M00035");

            // Verifica se o tipo do evento informado é o código de cancelamento (110111)
            XElement tagTipoEvento = tagInfEvento.Element("{http://www.portalfiscal.inf.br/nfe}tpEvento");
            ServicoException.LancarSetNulo(tagTipoEvento, "Impossível obter elemento 'tpEvento' no xml enviado para cancelamento", "M00036");
            // The comparison is exact and ordinal, so surrounding whitespace fails the check.
            if (!string.Equals(tagTipoEvento.Value, "110111"))
            {
                ResultMensagem mensagem = new ResultMensagem("M00019", String.Format("O Tipo de evento enviado no xml deve ser o de cancelamento (110111)"), notaFiscal);
                throw new ServicoException(mensagem.ToString());
            }

            // Variaveis para obter os dados necessários para cancelamento da nota.
            XElement tagChave = tagInfEvento.Element("{http://www.portalfiscal.inf.br/nfe}chNFe");
            ServicoException.LancarSetNulo(tagChave, "Impossível obter elemento 'chNFe' no xml enviado", "M00038");
            if (string.IsNullOrEmpty(tagChave.Value))
            {
                ResultMensagem mensagem = new ResultMensagem("M00018", String.Format("Deve ser informada a chave de acesso no xml de cancelamento na tag 'chNFe'. Valor Informado '{0}'", tagChave.Value), notaFiscal);
                throw new ServicoException(mensagem.ToString());
            }

            XElement tagProtocolo = tagDetEvento.Element("{http://www.portalfiscal.inf.br/nfe}nProt");
            ServicoException.LancarSetNulo(tagProtocolo, "Impossível obter elemento 'nProt' no xml enviado", "M00040");
            if (string.IsNullOrEmpty(tagProtocolo.Value))
            {
                ResultMensagem mensagem = new ResultMensagem("M00017", String.Format("Deve ser informada o Protocolo no xml de cancelamento na tag 'nProt'. Valor Informado '{0}'", tagProtocolo.Value), notaFiscal);
                throw new ServicoException(mensagem.ToString());
            }

            XElement tagJustificativa = tagDetEvento.Element("{http://www.portalfiscal.inf.br/nfe}xJust");
            ServicoException.LancarSetNulo(tagJustificativa, "Impossível obter elemento 'xJust' no xml enviado", "M00042");
            if (string.IsNullOrEmpty(tagJustificativa.Value))
            {
                ResultMensagem mensagem = new ResultMensagem("M00016", String.Format("Deve ser informada a Justificativa no xml de cancelamento na tag 'xJust '. Valor Informado '{0}'", tagJustificativa.Value), notaFiscal);
                throw new ServicoException(mensagem.ToString());
            }

            // The fields are assigned only after every check passes, so rejected XML leaves the
            // earlier values in place.
            this.chaveAcesso = tagChave.Value;
            this.numeroProtocolo = tagProtocolo.Value;
            this.justificativa = tagJustificativa.Value;
        }
        #endregion

        #region GerarXmlCancelamento()
        /// <summary>
        /// Efetua a geração do xml de cancelamento de nota fiscal.
        /// </summary>
        /// <returns></returns>
        private string GerarXmlCancelamento()
        {
            // The Id is "ID110111", then the key, then sequence 1 formatted as "01".
            string Id = String.Format("ID110111{0}{1:00}", this.chaveAcesso, 1);

            this.geradorXml = new GeradorXml(   Id, numeroLote, chaveAcesso, (int)tipoAmbiente,
                                                this.emitente.CNPJ, this.numeroProtocolo, this.justificativa,
                                                this.tempoAjuste, this.certificadoX509);

            // The generator receives the certificate loaded in SetarDados and signs with it.
            return geradorXml.GeraXmlCancelamento();
        }
        #endregion

        #region AssinarXML(string xmlCancelarNFe)
        /// <summary>
        /// Efetua a assinatura do xml de cancelamento de nota fiscal.
        /// </summary>
        /// <returns></returns>
        private string AssinarXML(string xmlCancelarNFe)
        {
            // Cria o objeto do XML
            XDocument docXmlEnvioCancelamento = XDocument.Parse(xmlCancelarNFe);

            // Verifica se tem mais de um elemento "infEvento", o que indica que possui mais de um evento e para esse caso o WS não aceita.
            if (docXmlEnvioCancelamento.Root.Elements(XNamespace.Get("http://www.portalfiscal.inf.br/nfe") + "infEvento").Count() > 1)
            {
                // Counts infEvento elements directly under the root; the one inside evento is not
                // counted here.
                ResultMensagem mensagem = new ResultMensagem("M00015", String.Format("Existe mais de uma tag 'infEvento' enviada. Só é possível enviar um evento de cancelamento de cada vez."), notaFiscal);
                throw new ServicoException(mensagem.ToString());
            }

            XElement tag_evento = docXmlEnvioCancelamento.Root.Element(XNamespace.Get("http://www.portalfiscal.inf.br/nfe") + "evento");
            ServicoException.LancarSetNulo(tag_evento, "Não foi encontrado a tag 'evento' no xml de cancelamento.", "M00045");

            XElement tag_infEvento = tag_evento.Element(XNamespace.Get("http://www.portalfiscal.inf.br/nfe") + "infEvento");
            ServicoException.LancarSetNulo(tag_infEvento, "Não foi encontrado a tag 'infEvento' no xml de cancelamento.", "M00046");

            // Its value becomes the reference URI of the new signature.
            XAttribute atributoTagId = tag_infEvento.Attribute("Id");
            ServicoException.LancarSetNulo(atributoTagId, "Não foi encontrado o atributdo 'Id' do elemento 'infEvento' no xml de cancelamento.", "M00047");
            if (string.IsNullOrEmpty(atributoTagId.Value))
            {
                ResultMensagem mensagem = new ResultMensagem("M00014", String.Format("Não foi encontrado valor no atributo 'ID' do xml de cancelamento."), notaFiscal);
                throw new ServicoException(mensagem.ToString());
            }

            // Verifica se já foi informada a Signature no xml de cancelamento e remove caso exista nele, pois o Nfe provider assina novamente
            XElement tag_Signature = tag_evento.Element(XNamespace.Get("http://www.w3.org/2000/09/xmldsig#") + "Signature");
            if (tag_Signature != null)
            {
                tag_Signature.Remove();
            }

            // Obtém o xml da tag evento para assiná-la novamente.
            XmlReader xmlReaderEvento = tag_evento.CreateReader();
            xmlReaderEvento.MoveToContent();
            // Serializes evento, now without any old signature, as the text to be signed.
            string EventoToSign = xmlReaderEvento.ReadOuterXml();

            // Cria o objeto que assina o xml de cancelamento.
            Sefaz.ValidadorSchema.AssinadorArquivoXml assinaCanc = new Sefaz.ValidadorSchema.AssinadorArquivoXml(certificadoX509, EventoToSign);
            // Points the signature reference at the event Id, for example "#ID110111" followed by
            // the key and "01".
            string nomeTag = "#" + atributoTagId.Value;
            string assinarTag = assinaCanc.AssinarMensagemXml(nomeTag, null);

            // Remove o xml e atualiza com o assinado.
            tag_evento.Remove();

            // Converte o elemento assinado que está em string para Xelemente.
            XDocument elemento = XDocument.Parse(assinarTag);
            // The signed text is parsed again so that it can replace the original evento.
            XElement tagEventoAssinado = elemento.Root;

            // The signed evento is appended as the last child of the root, so it moves behind any
            // siblings that came after it.
            docXmlEnvioCancelamento.Root.Add(tagEventoAssinado);

            // Cria o reader para obter o Xml.
            XmlReader xmlReader = docXmlEnvioCancelamento.Root.CreateReader();
            // The result is the root element's outer XML, without an XML declaration.
            xmlReader.MoveToContent();
            // Lê o xml.
            string xmlCancelamentoAssinado = xmlReader.ReadOuterXml();
            // Retorna o xml.
            return xmlCancelamentoAssinado;
        }
        #endregion
    }
}
