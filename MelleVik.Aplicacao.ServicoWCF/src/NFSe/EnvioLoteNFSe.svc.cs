/*
 * Sends NFSe (electronic service invoice) requests. Input comes either as loose parameters (CNPJ,
 * certificate name, environment code, note XML, extra XML) or as one host-standard XML. The
 * issuer, its certificate and the target webservice are looked up in the repositories. Each public
 * entry first fills the instance fields through SetarDados or ObterXmlNota, then checks the
 * certificate, then runs ProcessarEnvioLote or ProcessarNotaEspecifica. Those two methods read the
 * same fields, pick a processor and a sender from the factories, persist the resulting LoteNFSe
 * and leave it in _loteASalvar. Results return as the string form of ResultEnvioLoteNFSe, and
 * every call overwrites the shared fields, so an instance holds only the latest request's state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.Factories;
using MelleVik.Aplicacao.NFSe.Schema;
using MelleVik.Aplicacao.NFSe.WSSiappaGerarNFSe;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using MelleVik.Infraestrutura.Persistencia;
using MelleVik.Aplicacao.NFSe.Processador;
using MelleVik.Modelo.Repositorios;
using Unity;
using System.Security.Cryptography.X509Certificates;
using MelleVik.Aplicacao.NFSe;
using System.Xml.Linq;
using System.Xml;
using MelleVik.Modelo.Tools;

namespace MelleVik.Aplicacao.ServicoWCF.NFSe
{
    /// <summary>
    /// Settings that only some systems need are kept in fields between the parsing step and the
    /// send step. These are the access credentials, token, city code, note series, DSF signature
    /// id, Siappa request and EddyData items. The send step hands each value only to the processor
    /// or sender interfaces that declare a setter for it.
    /// </summary>
    public class EnvioLoteNFSe
    {
        #region Propriedades

        /// <summary>
        /// Encapsula a criação de uma instancia de unity com mapeamento persistencia.Container
        /// </summary>
        private readonly Registry _registry;

        /// <summary>
        /// Repositorio de acesso aos dados dos Emitente
        /// </summary>
        private readonly IRepositorioEmitente _repositorioEmitente;

        /// <summary>
        /// Repositorio de acesso aos dados dos Webservice para NFSe
        /// </summary>
        private readonly IRepositorioWebServiceNFSe _repositorioWebService;

        /// <summary>
        /// repositorio de acesso aos dados dos Webservice do Emitente para NFSe com xml do webservice especifico.
        /// </summary>
        private readonly IRepositorioWebServiceNFSeXml _repositorioWebServiceXml;

        /// <summary>
        /// Objeto que representa o emitente da requisição
        /// </summary>
        private Emitente _emitente;

        /// <summary>
        /// Objeto que representa o certificado a ser utilizado
        /// </summary>
        private Certificado _certificado;

        /// <summary>
        /// Webservice que será utilizado para envio do Lote de NFe
        /// </summary>
        private WebServiceNFSe _webServiceEnvio;

        /// <summary>
        /// Configuracao Proxy
        /// </summary>
        private readonly ConfiguracaoProxy _proxy;

        /// <summary>
        /// Lista de Notas que serão processadas num único lote
        /// </summary>
        private string _xmlNotasAProcessar;

        /// <summary>
        /// CPF do Usuário WebService ISSNet
        /// </summary>
        private string _cpfUsuario;

        /// <summary>
        /// Senha de Acesso WebService ISSNet
        /// </summary>
        private string _senhaAcesso;

        /// <summary>
        /// Token para uso do sistema WebIss
        /// </summary>
        private string _token;

        /// <summary>
        /// Código da Cidade (IBGE)
        /// </summary>
        private int _codCidade;

        /// <summary>
        /// Códigos de atividades separado 
        /// </summary>
        XElement itensNotas;

        /// <summary>
        /// Serie da Nota caso não seja informada através do XML Unificado
        /// </summary>
        private string _serieNota;

        /// <summary>
        /// Id que deverá assinar o XML DSF
        /// </summary>
        private string _idAssinaturaXml;

        /// <summary>
        /// Lote a ser guardado para retorno do webservice Syscon/CTA de Salvador/BA
        /// </summary>
        private LoteNFSe _loteASalvar;

        /// <summary>
        /// Tipo Ambiente se é Produção ou Homologação
        /// </summary>
        private TipoAmbiente _tipoAmbiente;

        /// <summary>
        /// Nota solicitada para gerar no Siappa Público
        /// </summary>
        private sdt_ws_001_in_gera_nfse_x_pnfse _gerarNFSe;

        #endregion

        /// <summary>
        /// Construtor da classe EnvioLote
        /// </summary>
        /// <param name="proxy">Configuração de Proxy</param>
        public EnvioLoteNFSe(ConfiguracaoProxy proxy)
        {
            // Registry wraps the Unity container. The three repositories are resolved once here
            // and reused by every call on this instance, while IRepositorioLoteNFSe is resolved
            // anew inside each processing method.
            _registry = new Registry();
            _repositorioEmitente = _registry.ObterDependencia<IRepositorioEmitente>();
            _repositorioWebService = _registry.ObterDependencia<IRepositorioWebServiceNFSe>();
            _repositorioWebServiceXml = _registry.ObterDependencia<IRepositorioWebServiceNFSeXml>();
            // The proxy is only read when a sender is built through FactoryEnvioLoteNFSe.
            _proxy = proxy;
        }

        #region Implementacao da interface IEnvioLote

        /// <summary>
        /// Envia Lote de RPS Assincronamente
        /// via ASP ou WCF
        /// 
        /// </summary>
        /// <param name="cnpj"></param>
        /// <param name="nomeCertificado">nome do arquivo do certificado ou Razão Social - Thumbprint - _parteComumCertificado - VRC Certificadora Digtal Ltda</param>
        /// <param name="tipoAmbiente"></param>
        /// <param name="notasAProcessar">Xml das notas a serem processadas não assinadas</param>
        /// <param name="xmlAdicional">código de autenticação do web.manager ou outro formato de xml requisitado pela prefeitura para envio</param>
        /// <returns>true caso tenha sido processado com sucesso</returns>
        public string EnviarLoteAssincrono(string cnpj, string nomeCertificado, int tipoAmbiente, string notasAProcessar, string xmlAdicional)
        {
            // EnviarLote catches its own exceptions and returns them as a result string, so this
            // call does not throw for send failures, and the debug copy below also covers error
            // results.
            String retorno = EnviarLote(TipoProcessamento.Assincrono, cnpj, nomeCertificado, tipoAmbiente, notasAProcessar, xmlAdicional);
            // When ConfiguracaoHost.FlagDebug is set, the serialized result is saved under a name
            // that Utils.GetNomeArquivo builds from a fixed prefix.
            if (ConfiguracaoHost.FlagDebug) ConfiguracaoHost.SalvarXmlFuncaoDebug(Utils.GetNomeArquivo("EnvioLoteAsyncHostRet"), retorno);
            return retorno;
        }

        /// <summary>
        /// Envia Lote de RPS Síncronamente
        /// via ASP ou WCF
        /// </summary>
        /// <param name="cnpj"></param>
        /// <param name="nomeCertificado">nome do arquivo do certificado ou Thumbprint - _parteComumCertificado</param>
        /// <param name="tipoAmbiente"></param>
        /// <param name="notasAProcessar">Xml das notas a serem processadas não assinadas</param>
        /// <param name="xmlAdicional">código de autenticação do web.manager ou outro formato de xml requisitado pela prefeitura para envio</param>
        /// <returns>true caso tenha sido processado com sucesso</returns>
        public string EnviarLoteSincrono(string cnpj, string nomeCertificado, int tipoAmbiente, string notasAProcessar, string xmlAdicional)
        {
            // Same flow as the asynchronous entry, except that SetarDados resolves the Recepcionar
            // webservice and the sender transmits in synchronous mode.
            String retorno = EnviarLote(TipoProcessamento.Sincrono, cnpj, nomeCertificado, tipoAmbiente, notasAProcessar, xmlAdicional);
            if (ConfiguracaoHost.FlagDebug) ConfiguracaoHost.SalvarXmlFuncaoDebug(Utils.GetNomeArquivo("EnvioLoteSyncHostRet"), retorno);
            return retorno;
        }

        /// <summary>
        /// Envia Nota específica para Prefeituras que assim suportam
        /// via ASP ou WCF
        /// 
        /// </summary>
        /// <param name="cnpj"></param>
        /// <param name="nomeCertificado">nome do arquivo do certificado ou Razão Social - Thumbprint - _parteComumCertificado - VRC Certificadora Digtal Ltda</param>
        /// <param name="tipoAmbiente"></param>
        /// <param name="xmlEnvioNota">Xml das notas a serem processadas não assinadas</param>
        /// <param name="xmlAdicional">código de autenticação do web.manager ou outro formato de xml requisitado pela prefeitura para envio</param>
        /// <returns>true caso tenha sido processado com sucesso</returns>
        public string GerarNFSe(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlEnvioNota, string xmlAdicional)
        {
            // Unlike the two lot entries, this one saves no debug copy of the result.
            String retorno = EnviarNotaEspecifica(cnpj, nomeCertificado, tipoAmbiente, xmlEnvioNota, xmlAdicional);
            return retorno;
        }

        /// <summary>
        /// tipoProcessamento decides two things. In SetarDados it selects the webservice kind
        /// (Sincrono gives Recepcionar, Assincrono gives RecepcionarAssincrono, NotaEspecifica
        /// gives NotaEspecifica). In ProcessarEnvioLote it selects the processor and the transmit
        /// mode.
        /// </summary>
        public string EnviarLote(TipoProcessamento tipoProcessamento, string cnpj, string nomeCertificado, int tipoAmbiente, string notasAProcessar, string xmlAdicional)
        {
            try
            {
                // Must run first, because it fills _emitente, _certificado, _tipoAmbiente,
                // _webServiceEnvio and _xmlNotasAProcessar, which every later step reads. A
                // missing emitente, certificate or webservice throws ServicoException here, and
                // the catch below turns it into a NaoEnviado result.
                SetarDados(tipoProcessamento, cnpj, nomeCertificado, tipoAmbiente, notasAProcessar, xmlAdicional);
                string mensagemCertificadoExpirado = string.Empty;
                // ValidarParametros either returns true or throws, so the processing block runs
                // whenever no exception was raised.
                if (ValidarParametros())
                {
                    // Returns a warning text when the certificate expires within 30 days and an
                    // empty string otherwise. The text travels in the result but never blocks the
                    // send.
                    mensagemCertificadoExpirado = VerificarValidadeCertificado();
                    // Passes the caller's extra XML on to SetConfiguracao of the processor.
                    ProcessarEnvioLote(tipoProcessamento, xmlAdicional);
                }
                // ProcessarEnvioLote does not throw when the webservice rejects the lot. It saves
                // the lot with StatusLote.Erro and the service text in MensagemErro, and this
                // check turns that into a NaoEnviado result.
                if (!string.IsNullOrEmpty(_loteASalvar.MensagemErro))
                {
                    var retornoERRO = new ResultEnvioLoteNFSe(StatusEnvioLote.NaoEnviado, "Lote com problemas de envio", _loteASalvar)
                    {
                        NumeroRecibo = _loteASalvar.NumeroRecibo,
                        MensagemCertificadoExpirado = mensagemCertificadoExpirado
                    };
                    return retornoERRO.ToString();
                }
                // Reached when the lot was accepted and saved as Processado; NumeroRecibo carries
                // the returned protocol, or an empty string when the protocol was null.
                var retornoOK = new ResultEnvioLoteNFSe(StatusEnvioLote.Enviado, "Lote enviado com sucesso", _loteASalvar)
                {
                    NumeroRecibo = _loteASalvar.NumeroRecibo,
                    MensagemCertificadoExpirado = mensagemCertificadoExpirado
                };

                return retornoOK.ToString();
            }
            catch (Exception ex)
            {
                // Any exception ends here with status NaoEnviado and the exception message,
                // including those raised by SetarDados before a new lot was built. The lot passed
                // along is whatever _loteASalvar holds at that moment.
                var result = new ResultEnvioLoteNFSe(StatusEnvioLote.NaoEnviado, "Mensagem: " + ex.Message, _loteASalvar);
                return result.ToString();
            }
        }

        public string EnviarNotaEspecifica(string cnpj, string nomeCertificado, int tipoAmbiente, string notasAProcessar, string xmlAdicional)
        {
            try
            {
                // Always uses the NotaEspecifica webservice kind, whatever the caller intends.
                SetarDados(TipoProcessamento.NotaEspecifica, cnpj, nomeCertificado, tipoAmbiente, notasAProcessar, xmlAdicional);
                string mensagemCertificadoExpirado = string.Empty;
                if (ValidarParametros())
                {
                    mensagemCertificadoExpirado = VerificarValidadeCertificado();
                    // Unlike ProcessarEnvioLote, this throws when the webservice reports an error,
                    // so reaching the success result below means the note was accepted and the lot
                    // saved as PreValidado.
                    ProcessarNotaEspecifica(xmlAdicional);
                }
                var retornoOK = new ResultEnvioLoteNFSe(StatusEnvioLote.Enviado, "Nota Gerada Com sucesso", _loteASalvar)
                {
                    NumeroRecibo = _loteASalvar.NumeroRecibo,
                    MensagemCertificadoExpirado= mensagemCertificadoExpirado
                };
                
                return retornoOK.ToString();
            }
            catch (Exception ex)
            {
                // Rejections, XML parse errors and missing configuration all come back as
                // NaoEnviado with the message text, never as an exception.
                var result = new ResultEnvioLoteNFSe(StatusEnvioLote.NaoEnviado, "Mensagem: " + ex.Message, _loteASalvar);
                return result.ToString();
            }
        }

        #endregion

        #region Métodos auxiliares para Implementação da Interface IEnvioLote

        /// <summary>
        /// Monta o Objeto LoteNFSe e envia o Lote para a Prefeitura via webservice
        /// </summary>
        /// <returns></returns>
        private void ProcessarEnvioLote(TipoProcessamento tipoProcessamento, string xmlAdicional)
        {
            // The processor is chosen from the emitente's TipoSistema together with the processing
            // mode. The lot repository resolved next is handed to the processor through
            // SetConfiguracao and is also the one that saves the lot below.
            IProcessadorLoteNFSe processadorLote = FactoryProcessadorLoteNFSe.NewProcessadorLoteNFSe((EnumTipoSistema)_emitente.TipoSistema, tipoProcessamento);
            IRepositorioLoteNFSe repositorioLote = _registry.ObterDependencia<IRepositorioLoteNFSe>();

            try
            {
                // SetConfiguracao must run before the type-specific setters and ObterLote, since
                // they configure the same processor. A fresh X509 object is obtained from the
                // stored Certificado on each such call.
                processadorLote.SetConfiguracao(_emitente, _certificado, new CertificadoX509().ObterCertificadoX509(_certificado), repositorioLote, _webServiceEnvio, xmlAdicional);

                // Each optional interface is probed with 'as', and a processor that implements
                // several of them receives all matching values. _codCidade is passed as decimal
                // text, so a city code never parsed reaches the processor as "0".
                var pWebiss = processadorLote as IProcessadorWebIss;
                if (pWebiss != null)
                    pWebiss.SetarCodIbge(_codCidade.ToString());

                var pIssIntegra = processadorLote as IProcessadorIssIntegra;
                if (pIssIntegra != null)
                    pIssIntegra.SetarCodIbge(_codCidade.ToString());

                // DSF processors get the signature id captured by ObterXmlNota. On the
                // loose-parameter path _idAssinaturaXml keeps whatever an earlier call on this
                // instance set, or null.
                var pDSF = processadorLote as IProcessadorDSF;
                if (pDSF != null)
                {
                    pDSF.SetarCodIbgePrestador(_codCidade.ToString());
                    pDSF.SetIdAssinatura(_idAssinaturaXml);
                }

                // The series captured from the host XML is applied only for processors that
                // implement IProcessadorPublica.
                var pPublica = processadorLote as IProcessadorPublica;
                if (pPublica != null)
                    pPublica.SetarSerieNota(_serieNota);

                // GissOnLine receives the prestador IBGE code only when the emitente uses schema
                // nfse_v2_04.
                var pGissOnLine = processadorLote as IProcessadorGissOnLine;
                if (pGissOnLine != null && _emitente.VersaoNfse == VersaoSchemaNfse.nfse_v2_04)
                    pGissOnLine.SetarCodIbgePrestador(_codCidade.ToString());

                //obterDados lote a partir do xml unificado
                _loteASalvar = processadorLote.ObterLote(_xmlNotasAProcessar);

                // The lot gets the current time, and the loop below reads DateTime.Now again for
                // each note. Note times can therefore differ slightly from the lot time, unlike
                // ProcessarNotaEspecifica, which copies the lot time.
                _loteASalvar.DataHora = DateTime.Now;

                foreach (NotaFiscalServico nota in _loteASalvar.ListaDeNotasFiscaisServico)
                {
                    nota.DataHora = DateTime.Now;
                }
            }
            catch (ServicoException)
            {
                // Only ServicoException is caught, and it is rethrown unchanged. Other exception
                // types also leave this block unwrapped, so neither kind gets the prefix that the
                // second block adds.
                throw;
            }


            try
            {
                // The sender is built for the emitente's system and environment and points at the
                // URL that SetarDados resolved.
                IEnvioLote serviceInterface = FactoryEnvioLoteNFSe.NewEnvioLote((EnumTipoSistema)_emitente.TipoSistema, (int)_tipoAmbiente, _webServiceEnvio.URL, new CertificadoX509().ObterCertificadoX509(_certificado), _proxy);

                // Credentials, token and itensNotas are filled only on the host-XML path
                // (ObterXmlNota and the second SetarDados). On the loose-parameter path they hold
                // values from a previous call on this instance, or null.
                var pSiltecnologia = serviceInterface as IEnvioLoteSilTecnologia;
                if (pSiltecnologia != null)
                    pSiltecnologia.SetarDadosAcesso(_cpfUsuario, _senhaAcesso, _codCidade, _emitente, _certificado);

                var pAbrasf = serviceInterface as IEnvioLoteAbrasf;
                if (pAbrasf != null)
                    pAbrasf.SetarDadosAcesso(_cpfUsuario, _senhaAcesso, _emitente);

                var pIssWeb = serviceInterface as IEnvioSigIssWeb;
                if (pIssWeb != null)
                    pIssWeb.SetarDadosAcesso(_cpfUsuario, _senhaAcesso);

                // EddyData senders receive the item list the processor exposed during
                // ObterXmlNota.
                var servicoEddyData = serviceInterface as IEnvioLoteEddyData;
                if (servicoEddyData != null)
                    servicoEddyData.SetarItensNota(itensNotas);

                var servicoGinfes = serviceInterface as IEnvioGinfes;
                if (servicoGinfes != null)
                    servicoGinfes.SetarEmitente(_emitente);

                var servicoGiap = serviceInterface as IEnvioGiap;
                if (servicoGiap != null)
                    servicoGiap.SetarDadosEnvio(_emitente, _token);

                // IEnvioSaoPaulo is told the actual processing mode, since this method serves both
                // synchronous and asynchronous sends.
                var servicoSaoPaulo = serviceInterface as IEnvioSaoPaulo;
                if (servicoSaoPaulo != null)
                    servicoSaoPaulo.SetarDados(_emitente, tipoProcessamento);

                // DSF senders use TransmitirEnviarLoteDSFV204 when the emitente's schema is
                // nfse_v2_04 and the general TransmitirEnviarLote otherwise. Every other sender
                // goes through TransmitirEnviarLote on IEnvioLote.
                RetornoEnvioLoteNFSe ret = null;
                var servicoDSF = serviceInterface as IEnvioLoteDSF;
                if (servicoDSF != null)
                {
                    if(_emitente.VersaoNfse != VersaoSchemaNfse.nfse_v2_04)
                        ret = serviceInterface.TransmitirEnviarLote(tipoProcessamento, _loteASalvar);
                    else
                        ret = servicoDSF.TransmitirEnviarLoteDSFV204(tipoProcessamento, _loteASalvar);
                }
                else
                    ret = serviceInterface.TransmitirEnviarLote(tipoProcessamento, _loteASalvar);

                // On success the lot becomes Processado, and its receipt number is the returned
                // protocol, or an empty string when the protocol is null.
                if (!ret.Erro)
                {
                    _loteASalvar.StatusLote = StatusLote.Processado;
                    _loteASalvar.NumeroRecibo = ret.Protocolo ?? string.Empty;
                    // XmlReciboProtocolo is kept only for SilTecnologia senders, IssBarueri,
                    // ISSPublica, Giap senders, and Abrasf senders when the system is ISSNet with
                    // schema nfse_v1_01. For every other system it ends up empty.
                    if (serviceInterface is IEnvioLoteSilTecnologia) _loteASalvar.XmlReciboProtocolo = ret.XmlReciboProtocolo;
                    else _loteASalvar.XmlReciboProtocolo = string.Empty;
                    if (_emitente.TipoSistema == EnumTipoSistema.IssBarueri || _emitente.TipoSistema == EnumTipoSistema.ISSPublica)
                        _loteASalvar.XmlReciboProtocolo = ret.XmlReciboProtocolo;

                    // && binds tighter than ||, so this reads as Giap OR (Abrasf AND ISSNet AND
                    // nfse_v1_01). With a Giap sender the protocol XML is kept whatever the system
                    // and schema.
                    if (serviceInterface is IEnvioGiap || serviceInterface is IEnvioLoteAbrasf && _emitente.TipoSistema == EnumTipoSistema.ISSNet
                        && _emitente.VersaoNfse == VersaoSchemaNfse.nfse_v1_01)
                        _loteASalvar.XmlReciboProtocolo = ret.XmlReciboProtocolo;

                    // A WebService with Id 0 is removed from the lot before saving, so the
                    // repository never receives a webservice reference carrying id 0. The error
                    // branch applies the same rule.
                    if (_loteASalvar.WebService.Id == 0)
                        _loteASalvar.WebService = null;
                    repositorioLote.Salvar(_loteASalvar);
                }
                else
                {
                    // A rejection is saved as well, with StatusLote.Erro, the service message in
                    // MensagemErro and no receipt number. The caller reads MensagemErro
                    // (EnviarLote) or StatusLote (the host-XML entries) to report NaoEnviado.
                    _loteASalvar.StatusLote = StatusLote.Erro;
                    _loteASalvar.MensagemErro = ret.MensagemRetorno;
                    _loteASalvar.NumeroRecibo = string.Empty;
                    if (_loteASalvar.WebService.Id == 0)
                        _loteASalvar.WebService = null;
                    repositorioLote.Salvar(_loteASalvar);

                }
            }
            catch (Exception ex)
            {
                // Any failure while building the sender, transmitting or saving becomes a
                // ServicoException with a fixed prefix; only the original message text is carried
                // over.
                throw new ServicoException("Nao foi possivel enviar o lote. " + ex.Message + " ");
            }
        }

        /// <summary>
        /// Monta o Objeto LoteNFSe e envia o Lote para a Prefeitura via webservice
        /// </summary>
        /// <returns></returns>
        private void ProcessarNotaEspecifica(string xmlAdicional)
        {
            // The processor is always created in NotaEspecifica mode, whatever mode the host XML
            // named.
            IProcessadorLoteNFSe processadorLote = FactoryProcessadorLoteNFSe.NewProcessadorLoteNFSe((EnumTipoSistema)_emitente.TipoSistema, TipoProcessamento.NotaEspecifica);
            IRepositorioLoteNFSe repositorioLote = _registry.ObterDependencia<IRepositorioLoteNFSe>();

            try
            {
                // A Fiorilli processor builds the extra XML from the stored user, password and
                // city code, but only when the caller gave none. It has to exist before
                // SetConfiguracao and before the IConfiguracaoAdicional step, since both receive
                // it.
                var procFiorilli = processadorLote as IProcessadorFiorilli;
                if (procFiorilli != null && string.IsNullOrEmpty(xmlAdicional))
                    xmlAdicional = procFiorilli.CriarXmlAdicional(_cpfUsuario, _senhaAcesso, _codCidade);

                processadorLote.SetConfiguracao(_emitente, _certificado, new CertificadoX509().ObterCertificadoX509(_certificado), repositorioLote, _webServiceEnvio, xmlAdicional);

                // The Siappa request that ObterXmlNota captured is handed to the processor before
                // the lot is built.
                var pSiappa = processadorLote as IProcessadorSiappa;
                if (pSiappa != null)
                    pSiappa.SetarNFSeGerar(_gerarNFSe);

                var pPublica = processadorLote as IProcessadorPublica;
                if (pPublica != null)
                    pPublica.SetarSerieNota(_serieNota);

                // ObterLote turns the prepared XML into the LoteNFSe that the sender transmits and
                // the repository saves.
                _loteASalvar = processadorLote.ObterLote(_xmlNotasAProcessar);

                _loteASalvar.DataHora = DateTime.Now;

                foreach (NotaFiscalServico nota in _loteASalvar.ListaDeNotasFiscaisServico)
                {
                    // Every note gets exactly the lot's timestamp.
                    nota.DataHora = _loteASalvar.DataHora;
                }
            }
            catch (ServicoException)
            {
                throw;
            }

            try
            {
                // Built the same way as in ProcessarEnvioLote, so the URL and environment again
                // come from SetarDados or ObterXmlNota.
                IEnvioLote serviceInterface = FactoryEnvioLoteNFSe.NewEnvioLote((EnumTipoSistema)_emitente.TipoSistema, (int)_tipoAmbiente, _webServiceEnvio.URL, new CertificadoX509().ObterCertificadoX509(_certificado), _proxy);

                // Extra XML is forwarded only when non-empty. A null or empty value leaves the
                // sender's additional configuration unset.
                var pConfAdicional = serviceInterface as IConfiguracaoAdicional;
                if (pConfAdicional != null)
                {
                    if (!string.IsNullOrEmpty(xmlAdicional))
                        pConfAdicional.SetXmlAdicional(xmlAdicional);
                }

                // Siappa senders need the same request object the processor received, so the
                // captured _gerarNFSe goes to both sides.
                var pSiappa = serviceInterface as IEnvioLoteSiappa;
                if (pSiappa != null)
                {
                    pSiappa.SetarGerarNFSe(_gerarNFSe);
                }

                var servicoEddyData = serviceInterface as IEnvioLoteEddyData;
                if (servicoEddyData != null)
                    servicoEddyData.SetarItensNota(itensNotas);

                var pSilTecnologia = serviceInterface as IEnvioLoteSilTecnologia;
                if (pSilTecnologia != null)
                    pSilTecnologia.SetarDadosAcesso(_cpfUsuario, _senhaAcesso, _codCidade, _emitente, _certificado);

                var pIssWeb = serviceInterface as IEnvioSigIssWeb;
                if (pIssWeb != null)
                    pIssWeb.SetarDadosAcesso(_cpfUsuario, _senhaAcesso);

                var servicoGiap = serviceInterface as IEnvioGiap;
                if (servicoGiap != null)
                    servicoGiap.SetarDadosEnvio(_emitente, _token);

                var servicoSaoPaulo = serviceInterface as IEnvioSaoPaulo;
                // NotaEspecifica is passed explicitly, matching the only mode this method uses.
                if (servicoSaoPaulo != null)
                    servicoSaoPaulo.SetarDados(_emitente, TipoProcessamento.NotaEspecifica);

                RetornoEnvioLoteNFSe ret = null;
                var servicoDSF = serviceInterface as IEnvioLoteDSF;
                if (servicoDSF != null)
                {
                    // DSF with schema nfse_v2_04 transmits through TransmitirGerarNotaDSFV204;
                    // every other case uses TransmitirGerarNota.
                    if(_emitente.VersaoNfse != VersaoSchemaNfse.nfse_v2_04)
                        ret = serviceInterface.TransmitirGerarNota(_loteASalvar);
                    else
                        ret = servicoDSF.TransmitirGerarNotaDSFV204(_loteASalvar);
                }
                else
                    ret = serviceInterface.TransmitirGerarNota(_loteASalvar);
                // A successful single-note response leaves the lot PreValidado, not Processado.
                // The system-specific helpers below then fill the first note's number,
                // verification code and XML from the response.
                if (!ret.Erro)
                {
                    _loteASalvar.StatusLote = StatusLote.PreValidado;
                    // ISSPublica, and Abrasf204 with any schema other than nfse_v2_02, store an
                    // empty receipt number. Every other system stores ret.Protocolo as returned,
                    // which may be null.
                    if (_emitente.TipoSistema == EnumTipoSistema.ISSPublica || (_emitente.TipoSistema == EnumTipoSistema.Abrasf204 && _emitente.VersaoNfse!= VersaoSchemaNfse.nfse_v2_02))
                        _loteASalvar.NumeroRecibo = string.Empty;
                    else
                        _loteASalvar.NumeroRecibo = ret.Protocolo;

                    // Each helper runs only when a protocol came back. All of them parse
                    // ret.RetNotaXMLAutorizado and write to the first note of the lot.
                    if (_emitente.TipoSistema == EnumTipoSistema.SigIss & !string.IsNullOrEmpty(ret.Protocolo))
                    {
                        //Pegar o numero da nota ou link de autenticidade do xml
                        this.ObterDadosAutorizacaoSigIss(ret);
                    }

                    // For ISSSalvador the helper marks the note NaoEnviado and stores the protocol
                    // as both the verification code and the lot receipt, replacing the
                    // NumeroRecibo set above.
                    if (_emitente.TipoSistema == EnumTipoSistema.ISSSalvador & !string.IsNullOrEmpty(ret.Protocolo))
                        this.ObterDadosEnvioLoteSilTecnologiaNacional101(ret);

                    if (_emitente.TipoSistema == EnumTipoSistema.SigIssWeb && !string.IsNullOrEmpty(ret.Protocolo))
                        this.ObterDadosAutorizacaoSigIssWeb(ret);

                    // DSF responses are parsed only for schema nfse_v2_04; older DSF schemas keep
                    // just the receipt number set above.
                    if (_emitente.TipoSistema == EnumTipoSistema.DSF && _emitente.VersaoNfse == VersaoSchemaNfse.nfse_v2_04 && !string.IsNullOrEmpty(ret.Protocolo))
                        this.ObterDadosAutorizacaoDSFV204(ret);

                    if (_emitente.TipoSistema == EnumTipoSistema.Giap && !string.IsNullOrEmpty(ret.Protocolo))
                    {
                        this.ObterDadosAutorizacaoGiap(ret);
                    }

                    // NACIONAL responses are read in the namespace declared inside
                    // ObterDadosAutorizacaoNacional.
                    if (_emitente.TipoSistema == EnumTipoSistema.NACIONAL && !string.IsNullOrEmpty(ret.Protocolo))
                    {
                        this.ObterDadosAutorizacaoNacional(ret);
                    }

                    if (_loteASalvar.WebService.Id == 0)
                        _loteASalvar.WebService = null;
                    // Only accepted notes reach this save; rejections throw below and leave the
                    // repository untouched.
                    repositorioLote.Salvar(_loteASalvar);
                }
                else
                {
                    // The ApplicationException is caught just below and rewrapped as
                    // ServicoException, so the caller sees the service message after the fixed
                    // prefix.
                    throw new ApplicationException(ret.MensagemRetorno);
                }
            }
            catch (Exception ex)
            {
                throw new ServicoException("Nao foi possivel enviar o lote. " + ex.Message);
            }
        }

        /// <summary>
        /// Processa a Consulta de Atividades do Emitente!!! Com o Utilitario
        /// </summary>
        /// <returns></returns>
        private string ProcessarEnvioConsultaAtividade()
        {
            try
            {
                // Relies on ObterXmlConsultaAtividade having filled _emitente, _certificado,
                // _tipoAmbiente, _webServiceEnvio and the access fields beforehand.
                IEnvioLote serviceInterface = FactoryEnvioLoteNFSe.NewEnvioLote((EnumTipoSistema)_emitente.TipoSistema, (int)_tipoAmbiente, _webServiceEnvio.URL, new CertificadoX509().ObterCertificadoX509(_certificado), _proxy);

                var pSiltecnologia = serviceInterface as IEnvioLoteSilTecnologia;
                if (pSiltecnologia != null)
                {
                    pSiltecnologia.SetarDadosAcesso(_cpfUsuario, _senhaAcesso, _codCidade, _emitente, _certificado);
                    // Queries by the InscricaoMunicipal held on _emitente.
                    // ObterXmlConsultaAtividade passes an empty registration to SetarDados, so the
                    // value comes from the repository record.
                    return pSiltecnologia.ConsultarAtividadesEmitente(_emitente.InscricaoMunicipal);
                }
                else
                {
                    // Any other system gets a fixed explanatory text as a normal return value,
                    // with no exception and no XML.
                    return "Consulta de Atividades do Emitente é um serviço exclusivo da Prefeitura de SilTecnologia - ES";
                }
            }
            catch (Exception ex)
            {
                // Failures from the factory or the query are rewrapped as ServicoException
                // carrying the original message.
                throw new ServicoException(string.Format("Nao foi possivel Consultar Atividades. {0} ", ex.Message));
            }
        }

        /// <summary>
        /// Setar os dados iniciais da requisição para envio do lote
        /// </summary>
        /// <param name="cnpj">CNPJ do emitente</param>
        /// <param name="nomeCertificado">nome do arquivo, ou Razão Social - Thumbprint - _parteComumCertificado - VRC Certificadora Digtal Ltda, ou mesmo uma parte desse nome que será consultado ao atributo IssuserName do Certificado</param>
        /// <param name="tipoAmbiente">Tipo de Seleção do Ambiente para Consumo dos Webservices</param>
        /// <param name="notasAProcessar">Lista de RPS NÃO ASSINADOS</param>
        /// <param name="xmlAdicional"></param>
        private void SetarDados(TipoProcessamento tipoProcessamento, string cnpj, string nomeCertificado, int tipoAmbiente, string notasAProcessar, string xmlAdicional)
        {
            // Loose-parameter counterpart of the six-argument SetarDados. It keeps the emitente's
            // stored TipoSistema and registration and leaves the access credentials and city code
            // untouched.
            _emitente = _repositorioEmitente.ObterPorCNPJ(cnpj);

            if (_emitente == null)
            {
                throw new ServicoException(string.Concat("Não foi encontrado nenhum emitente com o CNPJ ", cnpj, " "));
            }

            // Certificates are matched by exact, case-sensitive Nome. When several share a name,
            // the first in list order wins.
            _certificado = _emitente.ListaDeCertificados.Where(x => x.Nome == nomeCertificado).FirstOrDefault();
            if (_certificado == null)
            {
                throw new ServicoException("Não foi encontrado nenhum certificado com o nome " + nomeCertificado + " para o emitente " + _emitente.RazaoSocial + " - " + _emitente.CNPJ);
            }

            try
            {
                // The integer is parsed through its decimal text. Enum.Parse accepts any numeric
                // string, so a number with no matching TipoAmbiente member still yields a value.
                _tipoAmbiente = (TipoAmbiente)Enum.Parse(typeof(TipoAmbiente), tipoAmbiente.ToString());
            }
            catch (Exception ex)
            {
                throw new ServicoException(String.Format("Não foi possível encontrar o tipo de ambiente solicitado {0}.", tipoAmbiente) + " Exceção " + ex.Message + " " + ex.StackTrace);
            }

            TipoWebServiceNFSe webService;
            // ConsultarNota is not mapped here. It throws ArgumentOutOfRangeException, which the
            // public entries report like any other failure.
            switch (tipoProcessamento)
            {
                case TipoProcessamento.Sincrono:
                    webService = TipoWebServiceNFSe.Recepcionar;
                    break;
                case TipoProcessamento.Assincrono:
                    webService = TipoWebServiceNFSe.RecepcionarAssincrono;
                    break;
                case TipoProcessamento.NotaEspecifica:
                    webService = TipoWebServiceNFSe.NotaEspecifica;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(tipoProcessamento));
            }

            // The IBGE code comes from a CodIbgePrestador element in xmlAdicional when one is
            // present. Two fixed overrides follow, one for a single emitente on Tecnos and one for
            // Softplan with nfse_v1_01, and each replaces whatever was read.
            string codIbge = string.Empty;

            if (!string.IsNullOrEmpty(xmlAdicional))
                codIbge = ObterCodIbgeCidade(xmlAdicional);

            if (_emitente.CNPJ.Equals("10426147000100") && _emitente.TipoSistema == EnumTipoSistema.Tecnos)
                codIbge = "3549904";

            if(_emitente.TipoSistema == EnumTipoSistema.Softplan && _emitente.VersaoNfse == VersaoSchemaNfse.nfse_v1_01)
                codIbge = "3550308";

            // Lookup order: first an exact match on environment, system, webservice kind, IBGE
            // code and schema version. Then the first XML-configured webservice for that
            // environment, system and kind, whatever the city. Last, or when no IBGE code is known
            // at all, the generic record from ObterPorTipo.
            WebServiceNFSeXml webserviceEspecifico = null;
            if (!string.IsNullOrEmpty(codIbge))
            {
                string versaoSchema = _emitente.GetVersaoSchemaNFSe();
                webserviceEspecifico = this._repositorioWebServiceXml.ObterWebService(_tipoAmbiente, (EnumTipoSistema)_emitente.TipoSistema, webService, codIbge, versaoSchema);
                if (webserviceEspecifico == null)
                {
                    // The fallback list ignores both city and schema version, so its first entry
                    // is used even if it was configured for another municipality.
                    IList<WebServiceNFSeXml> listaWebServices = this._repositorioWebServiceXml.ObterListaWebService(_tipoAmbiente, _emitente.TipoSistema, webService);
                    if (listaWebServices != null && listaWebServices.Count > 0)
                        webserviceEspecifico = listaWebServices[0];
                }
            }

            // A city-specific record is copied into a WebServiceNFSe so the rest of the class
            // works with a single type. Its Id is the WebServiceNFSeXml id, and a value of 0 later
            // removes the reference from the saved lot.
            if (webserviceEspecifico != null)
                _webServiceEnvio = new WebServiceNFSe
                {
                    Id = webserviceEspecifico.Id,
                    TipoAmbiente = webserviceEspecifico.TipoAmbiente,
                    TipoWebService = webserviceEspecifico.TipoWebService,
                    TipoSistema = webserviceEspecifico.TipoSistema,
                    URL = webserviceEspecifico.URLWebService,
                    Versao = webserviceEspecifico.Versao
                };
            else
                _webServiceEnvio = _repositorioWebService.ObterPorTipo(_emitente.TipoSistema, _tipoAmbiente, webService);

            // The message lists system, environment and webservice kind so the missing
            // configuration can be found in the database.
            if (_webServiceEnvio == null)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("Não foi possível encontrar o webservice de envio com os dados informados: ");
                sb.AppendLine(string.Format("Tipo de Sistema: {0}, Ambiente: {1}, Tipo WebService: {2}", _emitente.TipoSistema, _tipoAmbiente, webService));
                sb.AppendLine("Verifique os endereços cadastrados no banco de dados(WebService) e o tipo de ambiente informado.");
                throw new ServicoException(sb.ToString());
            }

            // The note XML is stored exactly as received; the processor's ObterLote reads it
            // later.
            _xmlNotasAProcessar = notasAProcessar;

        }

        /// <summary>
        /// Opens the X509 certificate only to prove it can be reached, then discards it. A failure
        /// reports the certificate name and TipoLocal along with the original message and stack
        /// trace.
        /// </summary>
        private bool ValidarParametros()
        {
            //validar certificado digital
            try
            {
                var certificado = new CertificadoX509().ObterCertificadoX509(_certificado);
            }
            catch (Exception ex)
            {
                throw new ServicoException("Nao foi possivel acessar o certificadoX509 \"" + _certificado.Nome + "\" " + string.Format(" em {0}\nMy. Mensagem {1} {2}", _certificado.TipoLocal, ex.Message, ex.StackTrace));
            }

            // Checks the private key separately; that failure surfaces as ApplicationException
            // rather than ServicoException.
            ValidarCertificadoEstaConectado();

            return true;
        }

        /// <summary>
        /// Reading PrivateKey forces access to the key, so a certificate whose private key can't be
        /// reached fails here rather than later during signing.
        /// </summary>
        private void ValidarCertificadoEstaConectado()
        {
            try
            {
                var certificado = new CertificadoX509().ObterCertificadoX509(_certificado);

                if (_certificado != null)
                {
                    var key = certificado.PrivateKey;
                }
            }
            catch (Exception ex)
            {
                // The message asks to check that the certificate is connected or installed and
                // appends the original message on a new line.
                throw new ApplicationException(String.Format("Ocorreram problemas ao acessar o certificado. Verifique se o mesmo está conectado/instalado corretamente.{0}{1}", Environment.NewLine, ex.Message));
            }
        }



        /// <summary>
        /// Verificar a Data de Validade do Certificado Digital
        /// </summary>
        /// <returns>Retorna Mensagem caso o certificado esteja próximo de expirar</returns>
        private string VerificarValidadeCertificado()
        {
            try
            {
                // GetExpirationDateString returns the expiry as local-time text, which is parsed
                // back below and also echoed in the warning.
                string vencimento = new CertificadoX509().ObterCertificadoX509(_certificado).GetExpirationDateString();
                DateTime dataValidade = DateTime.Now.AddDays(30);
                try
                {
                    
                    // Convert.ToDateTime parses with the current culture, and a parse failure is
                    // swallowed so no warning is returned. Example: a certificate expiring in 20
                    // days falls inside the 30-day window and returns the message, while one
                    // expiring in 45 days gives an empty string. Only dates are compared, so
                    // expiry exactly 30 days ahead still warns.
                    if (dataValidade.Date >= Convert.ToDateTime(vencimento).Date)
                    {
                        return string.Format(" Certificado digital vence em: {0}", vencimento);
                    }
                }
                catch (Exception)
                {
                }
                return string.Empty;
            }

            catch (Exception ex)
            {
                // Failures to load the certificate report the inner exception's message when there
                // is one and the stack trace otherwise.
                throw new ServicoException(string.Format("Não foi possível verificar a validade do certificado digital. {0}{1}",
                    ex.Message,
                    ex.InnerException != null ? ex.InnerException.Message : ex.StackTrace));
            }
        }

        /// <summary>
        /// Metodo para obter o numero da Nota em caso de autenticacidade
        /// Obter tb o Código de verificacao tb
        /// </summary>
        /// <remarks>Caracteristico para o Sistema SiG</remarks>
        /// <param name="ret"></param>
        private void ObterDadosAutorizacaoSigIss(RetornoEnvioLoteNFSe ret)
        {
            //Convertendo o retorno em XML para pegar os Protocolos
            XDocument xmlRetorno = XDocument.Parse(ret.RetNotaXMLAutorizado);
            // Every value goes to the first note of the lot; other notes stay as ObterLote built
            // them.
            if (!string.IsNullOrEmpty(ret.Protocolo))
                _loteASalvar.ListaDeNotasFiscaisServico.First().NumeroProtocolo = ret.Protocolo;

            XElement notas = xmlRetorno.Root;
            // protocoloAutorizacao is looked up without a namespace directly under the root. When
            // it is absent, only the protocol is stored and the note keeps its status.
            XElement xNfse = notas.Element(XName.Get("protocoloAutorizacao", ""));
            if (xNfse != null)
            {
                _loteASalvar.ListaDeNotasFiscaisServico.First().CodVerificacao =
                    xNfse.Element(XName.Get("autenticidade", "")).Value;

                // Convert.ToInt32 throws when numeroNota is not an integer text.
                // ProcessarNotaEspecifica rewraps that as ServicoException, and the note is not
                // saved.
                _loteASalvar.ListaDeNotasFiscaisServico.First().NumeroNota
                    = Convert.ToInt32(xNfse.Element(XName.Get("numeroNota", "")).Value);

                // The same response text is stored as both the authorized XML and the return XML.
                _loteASalvar.ListaDeNotasFiscaisServico.First().NotaXmlAutorizado = ret.RetNotaXMLAutorizado;
                _loteASalvar.ListaDeNotasFiscaisServico.First().RetNotaXmlAutorizado = ret.RetNotaXMLAutorizado;
                _loteASalvar.ListaDeNotasFiscaisServico.First().StatusNota = StatusNota.Processado;
                _loteASalvar.ListaDeNotasFiscaisServico.First().MensagemNota = ret.MensagemRetorno;
            }
        }

        /// <summary>
        /// Reads the first Nfse/InfNfse pair in the ABRASF namespace and falls back to the same
        /// names without a namespace. Numero and CodigoVerificacao are always read without a
        /// namespace.
        /// </summary>
        private void ObterDadosAutorizacaoSilTecnologia(RetornoEnvioLoteNFSe ret)
        {
            //Convertendo o retorno em XML para pegar os Protocolos
            string ns = "http://www.abrasf.org.br/nfse.xsd";
            XDocument xmlRetorno = XDocument.Parse(ret.RetNotaXMLAutorizado);
            if (!string.IsNullOrEmpty(ret.Protocolo))
                _loteASalvar.ListaDeNotasFiscaisServico.First().NumeroProtocolo = ret.Protocolo;

            XElement root = xmlRetorno.Root;
            // When Nfse is found only without a namespace, ns is cleared so the InfNfse lookup
            // also uses no namespace.
            XElement nfse = root.Element(XName.Get("Nfse", ns));
            if(nfse == null)
            {
                nfse = root.Element(XName.Get("Nfse"));
                if (nfse != null) ns = string.Empty;
            }

            XElement inf_nfse = nfse.Element(XName.Get("InfNfse", ns));
            if (inf_nfse == null) inf_nfse = nfse.Element(XName.Get("InfNfse"));
            if (inf_nfse != null)
            {
                var numeroNota = inf_nfse.Element(XName.Get("Numero"))?.Value; 
                var codVer = inf_nfse.Element(XName.Get("CodigoVerificacao"))?.Value;
                _loteASalvar.ListaDeNotasFiscaisServico.First().CodVerificacao = codVer;

                int NotaInt;
                // TryParse stores 0 when Numero is missing or not an integer, instead of throwing.
                int.TryParse(numeroNota, out NotaInt);
                _loteASalvar.ListaDeNotasFiscaisServico.First().NumeroNota = NotaInt;
                _loteASalvar.ListaDeNotasFiscaisServico.First().NotaXmlAutorizado = ret.RetNotaXMLAutorizado;
                _loteASalvar.ListaDeNotasFiscaisServico.First().RetNotaXmlAutorizado = ret.RetNotaXMLAutorizado;
                _loteASalvar.ListaDeNotasFiscaisServico.First().StatusNota = StatusNota.Processado;
                _loteASalvar.ListaDeNotasFiscaisServico.First().MensagemNota = ret.MensagemRetorno;
            }
        }

        /// <summary>
        /// Clears the first note's authorization data and marks it NaoEnviado, keeping only the
        /// service message. The protocol then serves as the verification code and the lot receipt.
        /// </summary>
        private void ObterDadosEnvioLoteSilTecnologiaNacional101(RetornoEnvioLoteNFSe ret)
        {
            _loteASalvar.ListaDeNotasFiscaisServico.First().CodVerificacao = string.Empty;
            _loteASalvar.ListaDeNotasFiscaisServico.First().NumeroNota = 0;
            _loteASalvar.ListaDeNotasFiscaisServico.First().NotaXmlAutorizado = string.Empty;
            _loteASalvar.ListaDeNotasFiscaisServico.First().RetNotaXmlAutorizado = string.Empty;
            _loteASalvar.ListaDeNotasFiscaisServico.First().StatusNota = StatusNota.NaoEnviado;
            _loteASalvar.ListaDeNotasFiscaisServico.First().MensagemNota = ret.MensagemRetorno;
            // Replaces the verification code cleared a few lines above.
            _loteASalvar.ListaDeNotasFiscaisServico.First().CodVerificacao = ret.Protocolo;
            _loteASalvar.NumeroRecibo = ret.Protocolo;
        }

        /// <summary>
        /// Obter o Código IBGE da Cidade no Xml passado
        /// </summary>
        /// <param name="xmlAdicional">String contendo o xml Adicional com o Código IBGE da Cidade do Prestador</param>
        /// <returns>Código no formato (9999999)</returns>
        private string ObterCodIbgeCidade(string xmlAdicional)
        {
            // Any parse error, or a CodIbgePrestador element missing directly under the root (it
            // must have no namespace), gives an empty string, which SetarDados treats as no city
            // code.
            try
            {
                XDocument xmlCodIbge = XDocument.Parse(xmlAdicional);
                XElement xEl = xmlCodIbge.Root;
                string codIbge = string.Empty;

                codIbge = xEl.Element(XName.Get("CodIbgePrestador")) != null ? xEl.Element(XName.Get("CodIbgePrestador")).Value : string.Empty;
                return codIbge;
            }
            catch
            {
                return string.Empty;
            }

        }
        /// <summary>
        /// Metodo para obter o numero da Nota em caso de sucesso no Envio
        /// Obter tb o Código de verificacao tb
        /// </summary>
        /// <remarks>Caracteristico para o Sistema SIG IssWeb</remarks>
        /// <param name="ret"></param>
        private void ObterDadosAutorizacaoSigIssWeb(RetornoEnvioLoteNFSe ret)
        {
            //Convertendo o retorno em XML para pegar os Protocolos
            XDocument xmlRetorno = XDocument.Parse(ret.RetNotaXMLAutorizado);
            // Unlike the SigIss helper, the first note is always marked Processado here. codigo
            // and numero_nf are read without a namespace from the root.
            XElement xEl = xmlRetorno.Root;
            _loteASalvar.ListaDeNotasFiscaisServico.First().NumeroProtocolo = ret.Protocolo;
            _loteASalvar.ListaDeNotasFiscaisServico.First().CodVerificacao = xEl.Element(XName.Get("codigo"))?.Value;
            // A missing numero_nf passes null to Convert.ToInt32, which returns 0. A non-numeric
            // value throws.
            _loteASalvar.ListaDeNotasFiscaisServico.First().NumeroNota = Convert.ToInt32(xEl.Element(XName.Get("numero_nf"))?.Value);          
             
            _loteASalvar.ListaDeNotasFiscaisServico.First().NotaXmlAutorizado = ret.RetNotaXMLAutorizado;
            _loteASalvar.ListaDeNotasFiscaisServico.First().RetNotaXmlAutorizado = ret.RetNotaXMLAutorizado;
            _loteASalvar.ListaDeNotasFiscaisServico.First().StatusNota = StatusNota.Processado;
            _loteASalvar.ListaDeNotasFiscaisServico.First().MensagemNota = ret.MensagemRetorno;
        }

        /// <summary>
        /// Nfse and InfNfse must exist in the ABRASF namespace under the root, and Numero is read
        /// in that namespace too. CodVerificacao receives ret.Protocolo, the same value as
        /// NumeroProtocolo.
        /// </summary>
        private void ObterDadosAutorizacaoDSFV204(RetornoEnvioLoteNFSe ret)
        {
            //Convertendo o retorno em XML para pegar os Protocolos
            string ns = "http://www.abrasf.org.br/nfse.xsd";
            XDocument xmlRetorno = XDocument.Parse(ret.RetNotaXMLAutorizado);
            XElement root = xmlRetorno.Root;
            XElement nfse = root.Element(XName.Get("Nfse", ns));
            XElement inf_nfse = nfse.Element(XName.Get("InfNfse", ns));
            var codVer = inf_nfse.Element(XName.Get("CodigoVerificacao", ns))?.Value;
            var numeroNota = inf_nfse.Element(XName.Get("Numero", ns))?.Value;
            
            _loteASalvar.ListaDeNotasFiscaisServico.First().NumeroProtocolo = ret.Protocolo;
            _loteASalvar.ListaDeNotasFiscaisServico.First().CodVerificacao = ret.Protocolo;
            // Convert.ToInt32 gives 0 when Numero is absent and throws when it is not an integer.
            _loteASalvar.ListaDeNotasFiscaisServico.First().NumeroNota = Convert.ToInt32(numeroNota);
            _loteASalvar.ListaDeNotasFiscaisServico.First().NotaXmlAutorizado = ret.RetNotaXMLAutorizado;
            _loteASalvar.ListaDeNotasFiscaisServico.First().RetNotaXmlAutorizado = ret.RetNotaXMLAutorizado;
            _loteASalvar.ListaDeNotasFiscaisServico.First().StatusNota = StatusNota.Processado;
            _loteASalvar.ListaDeNotasFiscaisServico.First().MensagemNota = ret.MensagemRetorno;
        }

        /// <summary>
        /// Metodo para obter o numero da Nota em caso de sucesso no Envio
        /// </summary>
        /// <remarks>Caracteristico para o Sistema Giap</remarks>
        /// <param name="ret"></param>
        private void ObterDadosAutorizacaoGiap(RetornoEnvioLoteNFSe ret)
        {
            //Convertendo o retorno em XML para pegar os Protocolos
            XDocument xmlRetorno = XDocument.Parse(ret.RetNotaXMLAutorizado);
            // notaFiscal is looked up without a namespace under the root. The full response
            // becomes the lot's XmlReciboProtocolo as well as the first note's XML.
            XElement root = xmlRetorno.Root;
            XElement notaFiscal = root.Element(XName.Get("notaFiscal"));
            var numeroNota = notaFiscal.Element(XName.Get("numeroNota"))?.Value;
            //Reportar o Xml Completo do Giap
            _loteASalvar.XmlReciboProtocolo = ret.RetNotaXMLAutorizado;
            _loteASalvar.ListaDeNotasFiscaisServico.First().NumeroProtocolo = ret.Protocolo;
            _loteASalvar.ListaDeNotasFiscaisServico.First().CodVerificacao = ret.Protocolo;
            // The protocol doubles as the verification code, and the note number follows the same
            // Convert.ToInt32 rules as the DSF helper.
            _loteASalvar.ListaDeNotasFiscaisServico.First().NumeroNota = Convert.ToInt32(numeroNota);
            _loteASalvar.ListaDeNotasFiscaisServico.First().NotaXmlAutorizado = ret.RetNotaXMLAutorizado;
            _loteASalvar.ListaDeNotasFiscaisServico.First().RetNotaXmlAutorizado = ret.RetNotaXMLAutorizado;
            _loteASalvar.ListaDeNotasFiscaisServico.First().StatusNota = StatusNota.Processado;
            _loteASalvar.ListaDeNotasFiscaisServico.First().MensagemNota = ret.MensagemRetorno;
            
        }

        /// <summary>
        /// Reads nNFSe under infNFSe in the namespace declared in ns. TryParse stores 0 when the
        /// number is missing or not numeric.
        /// </summary>
        private void ObterDadosAutorizacaoNacional(RetornoEnvioLoteNFSe ret)
        {
            //Convertendo o retorno em XML para pegar os Protocolos
            string ns = "http://www.sped.fazenda.gov.br/nfse";
            XDocument xmlRetorno = XDocument.Parse(ret.RetNotaXMLAutorizado);
            XElement root = xmlRetorno.Root;
            XElement infNfse = root.Element(XName.Get("infNFSe", ns));
            string codVer = infNfse.Element(XName.Get("nNFSe", ns))?.Value;
            int.TryParse(codVer, out int numeroNota);
            // The lot's protocol XML comes from ret.XmlReciboProtocolo, not from the parsed
            // response.
            _loteASalvar.XmlReciboProtocolo = ret.XmlReciboProtocolo;
            _loteASalvar.ListaDeNotasFiscaisServico.First().NumeroProtocolo = ret.Protocolo;
            _loteASalvar.ListaDeNotasFiscaisServico.First().NumeroNota = numeroNota;
            _loteASalvar.ListaDeNotasFiscaisServico.First().StatusNota = StatusNota.Processado;
            _loteASalvar.ListaDeNotasFiscaisServico.First().RetNotaXmlAutorizado = ret.RetNotaXMLAutorizado;
            _loteASalvar.ListaDeNotasFiscaisServico.First().NotaXmlAutorizado = ret.RetNotaXMLAutorizado;
            _loteASalvar.ListaDeNotasFiscaisServico.First().MensagemNota = ret.MensagemRetorno;

        }


        #endregion

        #region Métodos Específicos e Implementação do XML Padrão

        /// <summary>
        /// Metodo que cria um xml de Envio Do Rps síncrono
        /// </summary>
        /// <param name="_xmlEnvio">xml que será utilizado para envio do rps ao webservice</param>
        /// <returns>Retorna um xml de Retorno do envio</returns>
        public string EnviarLoteSincronoXmlPadrao(string _xmlEnvio)
        {
            // ObterXmlNota takes the place of SetarDados here. It reads CNPJ, environment, system,
            // certificate and credentials from the host XML and converts the notes into the
            // system-specific XML.
            try
            {
                ObterXmlNota(_xmlEnvio, TipoProcessamento.Sincrono);
                string mensagemCertificadoExpirado = string.Empty;
                if (ValidarParametros())
                {
                    mensagemCertificadoExpirado = VerificarValidadeCertificado();
                    // No extra XML is passed on this path; the type-specific data comes from
                    // fields that ObterXmlNota filled.
                    ProcessarEnvioLote(TipoProcessamento.Sincrono, null);
                }
                // The status follows the saved lot: StatusLote.Erro gives NaoEnviado with the
                // service's MensagemErro, and anything else gives Enviado.
                StatusEnvioLote retStatusEnvio = _loteASalvar.StatusLote == StatusLote.Erro ? StatusEnvioLote.NaoEnviado : StatusEnvioLote.Enviado;
                string mensagemRetorno = retStatusEnvio == StatusEnvioLote.Enviado ? "Lote enviado com sucesso" : _loteASalvar.MensagemErro;
                var retornoOK = new ResultEnvioLoteNFSe(retStatusEnvio, mensagemRetorno, _loteASalvar)
                {
                    NumeroRecibo = _loteASalvar.NumeroRecibo,
                    MensagemCertificadoExpirado= mensagemCertificadoExpirado
                };

                return retornoOK.ToString();
            }
            catch (Exception ex)
            {
                // Unlike EnviarLote, exceptions propagate to the caller instead of becoming a
                // result string.
                throw ex;
            }
        }

        /// <summary>
        /// Metodo que cria um xml de Envio Do Rps assíncrono
        /// </summary>
        /// <param name="_xmlEnvio">xml que será utilizado para envio do rps ao webservice</param>
        /// <returns>Retorna um xml de Retorno do envio</returns>
        public string EnviarLoteAssincronoXmlPadrao(string _xmlEnvio)
        {
            try
            {
                // Same flow as the synchronous variant, except that the RecepcionarAssincrono
                // webservice is resolved.
                ObterXmlNota(_xmlEnvio, TipoProcessamento.Assincrono);

                string mensagemCertificadoExpirado = string.Empty;
                if (ValidarParametros())
                {
                    mensagemCertificadoExpirado = VerificarValidadeCertificado();
                    ProcessarEnvioLote(TipoProcessamento.Assincrono, null);
                }
                StatusEnvioLote retStatusEnvio = _loteASalvar.StatusLote == StatusLote.Erro ? StatusEnvioLote.NaoEnviado : StatusEnvioLote.Enviado;
                string mensagemRetorno = retStatusEnvio == StatusEnvioLote.Enviado ? "Lote enviado com sucesso" : _loteASalvar.MensagemErro;
                // ?? string.Empty keeps the receipt non-null here, while the synchronous variant
                // passes NumeroRecibo as stored.
                var retornoOK = new ResultEnvioLoteNFSe(retStatusEnvio, mensagemRetorno, _loteASalvar)
                {
                    NumeroRecibo = _loteASalvar.NumeroRecibo ?? string.Empty,
                    MensagemCertificadoExpirado = mensagemCertificadoExpirado
                };

                return retornoOK.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Metodo que cria um xml de Requisição de Consulta de Atividades do Emitente para inscrição Municipal específica, 
        /// neste caso passar o cpf cnpj do emitente assim como usuario e senha que já está no xmlEnvio padrão do host e 
        /// código IBGE do município onde realizará a consulta
        /// </summary>
        /// <param name="_xmlEnvio">xml contendo dados de envio para Consultar lista de serviços, ativiades e Alíquota</param>
        /// <returns>Retorna um xml de Retorno do envio</returns>
        public string ConsultarAtividadesEmitente(string _xmlEnvio)
        {
            try
            {
                // Parsed as Sincrono, so SetarDados resolves the Recepcionar webservice, and its
                // URL is used for the activity query.
                ObterXmlConsultaAtividade(_xmlEnvio, TipoProcessamento.Sincrono);
                string xmlStroRetorno = ProcessarEnvioConsultaAtividade();
                return xmlStroRetorno;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Metodo que cria um xml de Envio Do Rps específico
        /// </summary>
        /// <param name="_xmlEnvio">xml que será utilizado para envio do rps ao webservice</param>
        /// <returns>Retorna um xml de Retorno do envio</returns>
        public string GerarNFSeXmlPadrao(string _xmlEnvio)
        {
            try
            {
                // Debug copies of the input and the result are written only when FlagDebug is set,
                // under fixed file names.
                if (ConfiguracaoHost.FlagDebug) ConfiguracaoHost.SalvarXmlFuncaoDebug("GerarNfseXmlPadraoEnvio.xml", _xmlEnvio);
                // ObterXmlNota in NotaEspecifica mode converts with
                // TransformarXmlGerarNFSePadraoEmXmlEspecifico and resolves the NotaEspecifica
                // webservice.
                ObterXmlNota(_xmlEnvio, TipoProcessamento.NotaEspecifica);
                string mensagemCertificadoExpirado = string.Empty;
                if (ValidarParametros())
                {
                    mensagemCertificadoExpirado = VerificarValidadeCertificado();
                    ProcessarNotaEspecifica(null);
                }
                var retornoOK = new ResultEnvioLoteNFSe(StatusEnvioLote.Enviado, "Nota Gerada Com sucesso", _loteASalvar)
                {
                    NumeroRecibo = _loteASalvar.NumeroRecibo,
                    MensagemCertificadoExpirado = mensagemCertificadoExpirado
                };
                var retornoTotal = retornoOK.ToString();
                if (ConfiguracaoHost.FlagDebug) ConfiguracaoHost.SalvarXmlFuncaoDebug("XmlRetornoGerarNFSeXmlPadrao.xml", retornoTotal);
                return retornoOK.ToString();
            }
            catch (Exception ex)
            {
                // Unlike the other host-XML entries, failures here come back as a NaoEnviado
                // result rather than being thrown.
                var mensagemErro = "Mensagem: " + ex.Message;
                var result = new ResultEnvioLoteNFSe(StatusEnvioLote.NaoEnviado, mensagemErro, _loteASalvar);
                return result.ToString();
            }

        }

        /// <summary>
        /// Transforma o Xml Padrão especifico pra alguns tipos de Sistemas Host 11,webiss,isstramandai , isseditoraweb , saoleopoldo , siat
        /// e toma esse xml de envio em xml unificado.
        /// </summary>
        /// <param name="_xmlPadrao"></param>
        /// <returns></returns>
        public string ConverterXmlPadrao(string _xmlPadrao)
        {
            // Checks the same root, Ixvinia_Identificacao and Ixvinia_TipoSistema elements as
            // ObterXmlNota and picks the processing mode from the system. It then runs the full
            // ObterXmlNota preparation and returns the system-specific XML it produced, without
            // sending anything.
            try
            {
                //definindo o namespace do xml padrão
                string ns = "http://www.ixvinia.com.br/HostNFe";
                //pegando a tag raiz do xml padrão
                XDocument xmlPadrao = XDocument.Parse(_xmlPadrao);
                XElement xmlPadraoRoot = xmlPadrao.Root
                    ?? throw new ServicoException("Xml sem elemento Raiz: " + _xmlPadrao.Trim());
                //pegando a tag identificacao do xml padrão
                XElement tagIdentificacao = xmlPadraoRoot.Element(XName.Get("Ixvinia_Identificacao", ns))
                    ?? throw new ServicoException("Não é um xml Padrão HOST: " + _xmlPadrao.Trim());

                //tirando os dados do cabeçalho do xml unificado
                XElement TipoSistema = tagIdentificacao.Element(XName.Get("Ixvinia_TipoSistema", ns))
                    ?? throw new ServicoException("Não foi possível identificar o tipo de Sistema: " + _xmlPadrao.Trim());

                //Pegando o sistema
                EnumTipoSistema tipoSistema = (EnumTipoSistema)Enum.Parse(typeof(EnumTipoSistema), TipoSistema.Value, true);
                // The system name is parsed case-insensitively, and a name not in EnumTipoSistema
                // throws ArgumentException. Systems not listed in the switch keep this Assincrono
                // default.
                TipoProcessamento tipoProcessamento = TipoProcessamento.Assincrono;
                string mensagemErro = string.Empty;
                bool flagErrorTratarRetorno = false;
                switch (tipoSistema)
                {
                    // Systems listed as unsupported, or not yet implemented, throw
                    // ServicoException after the switch.
                    case EnumTipoSistema.SistemaNaoDefinido:
                        mensagemErro = "Sistema de NFSe não definido";
                        flagErrorTratarRetorno = true;
                        break;
                    case EnumTipoSistema.WebISS:
                    case EnumTipoSistema.DSF:
                    case EnumTipoSistema.Abrasf204:
                    case EnumTipoSistema.Siat:
                    case EnumTipoSistema.Grupo6:
                    case EnumTipoSistema.Materialise:
                    case EnumTipoSistema.Softplan:
                    case EnumTipoSistema.SigIss:
                    case EnumTipoSistema.Tecnos:
                            mensagemErro = String.Format("Sistema {0} não implementa XML Padrão!", tipoSistema);
                            flagErrorTratarRetorno = true;
                            break;
                    // These systems are converted in lot form, so ObterXmlNota resolves the
                    // RecepcionarAssincrono webservice.
                    case EnumTipoSistema.Betha:
                    case EnumTipoSistema.ISSNet:
                    case EnumTipoSistema.BHISS:
                        tipoProcessamento = TipoProcessamento.Assincrono;
                        break;
                    // These systems are converted as single notes, which changes both the
                    // webservice kind and the processor's transform method.
                    case EnumTipoSistema.NotaGaucha:
                    case EnumTipoSistema.Fiorilli:
                    case EnumTipoSistema.Siappa:
                    case EnumTipoSistema.ISSSalvador:
                    case EnumTipoSistema.ISSPublica:
                        tipoProcessamento = TipoProcessamento.NotaEspecifica;
                        break;
                    case EnumTipoSistema.SiapNacional: 
                        mensagemErro = String.Format("Sistema {0} ainda não implementado no HOST", tipoSistema);
                        flagErrorTratarRetorno = true;
                        break;
                }
                if (flagErrorTratarRetorno)
                    throw new ServicoException(mensagemErro);
                
                // ObterXmlNota also resolves emitente, certificate and webservice from the
                // repositories, so conversion fails when they are not registered even though
                // nothing is sent.
                ObterXmlNota(_xmlPadrao, tipoProcessamento);
                return _xmlNotasAProcessar;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Método solicita via Nota especifica o Link de Impressão
        /// </summary>
        /// <param name="_xmlUnificado"></param>
        /// <returns></returns>
        public string SolicitarLinkImpressao(string _xmlUnificado)
        {
            try
            {
                ResultEnvioLoteNFSe retornoOK = null;

                // Must run before the lot is built: it fills _emitente, _certificado,
                // _webServiceEnvio, _tipoAmbiente and _xmlNotasAProcessar, and it throws unless
                // the system is Grupo6.
                NotaFiscalServico nota = ObterDadosXmlLinkImpressao(_xmlUnificado);

                // The lot exists only in memory; nothing in this method saves it.
                LoteNFSe lote = new LoteNFSe
                {
                    Emitente = _emitente,
                    Certificado = _certificado,
                    StatusLote = StatusLote.PreValidado,
                    MensagemErro = string.Empty,
                    MensagemPreValidacao = string.Empty,
                    WebService = _webServiceEnvio,
                    NumeroRecibo = string.Empty,
                    XmlReciboProtocolo = string.Empty,
                    Sequencia = 1,
                    Versao = 0
                };

                StatusEnvioLote status = StatusEnvioLote.NaoEnviado;

                // The sender uses the ConsultaGinfes webservice that SetarDados resolved for
                // ConsultarNota.
                IEnvioLote services = FactoryEnvioLoteNFSe.NewEnvioLote((EnumTipoSistema)_emitente.TipoSistema, (int)_tipoAmbiente, _webServiceEnvio.URL, new CertificadoX509().ObterCertificadoX509(_certificado), _proxy);

                // Only senders implementing IEnvioeTransparencia can request a print link. The
                // request sends _xmlNotasAProcessar, and a second call reads the outcome.
                if (services is IEnvioeTransparencia)
                {
                    ((IEnvioeTransparencia)services).EnviarSolicitacaoLinkImpressao(_xmlNotasAProcessar);
                    RetornoEnvioLoteNFSe retorno = ((IEnvioeTransparencia)services).ObterRetornoLinkImpressao();

                    if (!retorno.Erro)
                    {
                        // On success the response text fills all three XML fields of the note, and
                        // the note and the request XML are attached to the lot.
                        nota.StatusNota = StatusNota.Processado;
                        nota.NotaXmlAutorizado = retorno.RetNotaXMLAutorizado;
                        nota.NotaXml = retorno.RetNotaXMLAutorizado;
                        nota.RetNotaXmlAutorizado = retorno.RetNotaXMLAutorizado;

                        lote.SetXmlLoteGerado(_xmlNotasAProcessar);
                        lote.XmlReciboProtocolo = retorno.XmlReciboProtocolo;
                        lote.IncluirNotaFiscalServico(nota);
                        status = StatusEnvioLote.Enviado;

                    }
                    else
                    {
                        // On rejection the note is marked NaoAutorizado but not added to the lot,
                        // so the returned lot carries no notes.
                        nota.StatusNota = StatusNota.NaoAutorizado;
                        lote.StatusLote = StatusLote.PreValidado;
                        status = StatusEnvioLote.NaoEnviado;
                    }
                    // The receipt number is the protocol from the link response, whether it
                    // succeeded or not.
                    retornoOK = new ResultEnvioLoteNFSe(status, retorno.MensagemRetorno, lote)

                    {
                        NumeroRecibo = retorno.Protocolo,
                        MensagemCertificadoExpirado = string.Empty,
                    };
                }
                else
                {
                    // Any other sender returns a NaoEnviado result with the same text in both
                    // message fields instead of throwing.
                    string msg = string.Format("{0} não possui Solicitação Link Impressão", _emitente.TipoSistema);
                    retornoOK = new ResultEnvioLoteNFSe(status, msg, lote)
                    {
                        NumeroRecibo = string.Empty,
                        MensagemCertificadoExpirado = msg
                    };
                }

                return retornoOK.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Obtem dados do xml do xml padrão em algumas informações necessárias para envio e passar pra objetos relacionados ao xml Unificado,
        /// está apto para tipoSistemas relacionado a "transforma o Xml Padrão especifico pra alguns tipos de Sistemas Host"
        /// </summary>
        /// <param name="_xmlPadrao">xml a ser analisado</param>
        /// <param name="_tipoProcessamento">para saber se em algum momento não usa a variavel de sincrono ou assincrono</param>
        private void ObterXmlNota(string _xmlPadrao, TipoProcessamento _tipoProcessamento)
        {
            //definindo o namespace do xml padrão
            string ns = "http://www.ixvinia.com.br/HostNFe";

            // Parses the host XML, resolves emitente and webservice, fills the credential fields
            // and converts the notes into the processor's XML in _xmlNotasAProcessar. Values the
            // send step needs separately are captured into fields.
            try
            {
                //pegando a tag raiz do xml padrão
                XDocument xmlPadrao = XDocument.Parse(_xmlPadrao);
                XElement xmlPadraoRoot = xmlPadrao.Root
                    ?? throw new ServicoException("Xml sem elemento Raiz: " + _xmlPadrao.Trim());
                //pegando a tag identificacao do xml padrão
                XElement tagIdentificacao = xmlPadraoRoot.Element(XName.Get("Ixvinia_Identificacao", ns))
                    ?? throw new ServicoException("Não é um XML padrão HOST: " + _xmlPadrao.Trim());
                XElement unificado = null;
                // Notes must sit in an EnviarLoteRpsEnvio element in the host namespace directly
                // under the root. Its LoteRps child supplies the fallback municipal registration.
                unificado = xmlPadraoRoot.Element(XName.Get("EnviarLoteRpsEnvio", ns));
                if (unificado == null)
                {
                    throw new ServicoException("Nenhum xml de Nota encontrado: " + _xmlPadrao);
                }

                XElement LoteRps = unificado.Element(XName.Get("LoteRps", ns));

                //tirando os dados do cabeçalho do xml unificado
                XElement cnpj = tagIdentificacao.Element(XName.Get("Ixvinia_CNPJEmitente", ns));
                XElement tpAmb = tagIdentificacao.Element(XName.Get("Ixvinia_Ambiente", ns));
                XElement cCidade = tagIdentificacao.Element(XName.Get("Ixvinia_IbgePrestador", ns));
                XElement cMunicipio = tagIdentificacao.Element(XName.Get("Ixvinia_MunicipioPrestador", ns));
                XElement tpSistema = tagIdentificacao.Element(XName.Get("Ixvinia_TipoSistema", ns));
                XElement tpCertificado = tagIdentificacao.Element(XName.Get("Ixvinia_Certificado", ns));
                XElement cpfUsuario = tagIdentificacao.Element(XName.Get("Ixvinia_UsuarioAcesso", ns));
                XElement senhaUsuario = tagIdentificacao.Element(XName.Get("Ixvinia_SenhaAcesso", ns));
                XElement tokenUsuario = tagIdentificacao.Element(XName.Get("Ixvinia_Token", ns));

                XElement inscMunicipal = LoteRps.Element(XName.Get("InscricaoMunicipal", ns));

                //tirando os dados do cabeçalho do xml unificado e passando para a classe ConfigExecucao
                //tirando o cnpj
                string cnpj_ = cnpj?.Value;

                //tirando a inscricao municipal
                string inscMunicipal_ = inscMunicipal?.Value;

                //tirando o ambiente
                try
                {
                    // The environment name is parsed case-insensitively. For an unknown name the
                    // message includes the exception text and the stack trace with ampersands
                    // removed.
                    _tipoAmbiente = (TipoAmbiente)Enum.Parse(typeof(TipoAmbiente), tpAmb.Value, true);
                }
                catch (Exception ex)
                {
                    string msgError = ex.StackTrace.Replace("&", "");
                    throw new ServicoException("Não foi possível encontrar o tipo de ambiente solicitado " + tpAmb.Value + ". Exceção " + ex.Message + " " + msgError);
                }

                //tirando o Código da cidade IBGE
                string codIBGE = cCidade.Value;

                //tirando o Nome da cidade Munici
                string nomeCidade = cMunicipio.Value;
                //tirando o tipo de sistema
                if (string.IsNullOrEmpty(tpSistema?.Value)) throw new ServicoException("Não foi informado o tipo de sistema da NFSe no xml unificado!");
                // An empty system name throws before parsing, and a name that isn't in
                // EnumTipoSistema throws ArgumentException.
                EnumTipoSistema tipoSistema = (EnumTipoSistema)Enum.Parse(typeof(EnumTipoSistema), tpSistema.Value, true);

                //tipo de Certificado 
                string tipoCertificado = tpCertificado.Value;
                // Credentials and token are optional; a missing element leaves the field null.
                _cpfUsuario = cpfUsuario?.Value;
                _senhaAcesso = senhaUsuario?.Value;
                _token = tokenUsuario?.Value;

                // This city-specific value is replaced further down by int.TryParse on codIBGE,
                // which stores the parsed code, or 0 when the text is not numeric.
                _codCidade = 0;
                if (!string.IsNullOrEmpty(codIBGE))
                {
                    if (codIBGE.Equals("3201308"))
                        _codCidade = 3;
                }
                //setando os atributos do Emitente do xml
                SetarDados(cnpj_, _tipoProcessamento, tipoCertificado, codIBGE, inscMunicipal_, tipoSistema);

                //pegando o Processador e passando ele por parametro para o processador de lote passar as informações necessárias
                IProcessadorLoteNFSe processadorLote = FactoryProcessadorLoteNFSe.NewProcessadorLoteNFSe((EnumTipoSistema)_emitente.TipoSistema, _tipoProcessamento);
                // The processor is chosen by _emitente.TipoSistema, which SetarDados has just
                // replaced with the XML's system unless that was SistemaNaoDefinido. No repository
                // or extra XML is given because this step only converts.
                processadorLote.SetConfiguracao(_emitente, _certificado, new CertificadoX509().ObterCertificadoX509(_certificado), null, _webServiceEnvio, null);

                //de cada processador dentro dressa variável precisa do metodo changeunificado pra tirar aonde a nota está, devido nomeação de tags iguais se replicar excessivo acaba atrapalhando.
                if (tipoSistema == EnumTipoSistema.Elotech || tipoSistema == EnumTipoSistema.Giap)
                    unificado = XElement.Parse(_xmlPadrao);

                // The XML handed to conversion depends on the system. It is the EnviarLoteRpsEnvio
                // element by default, the whole document for Elotech, Giap and SilTecnologia with
                // nfse_v1_01, and the root element for Siappa, DSF and SigIssWeb with nfse_v1_01.
                if (processadorLote is IProcessadorSilTecnologia pSilTecnologia)
                {
                    pSilTecnologia.SetarDadosSilTecnologia(_tipoAmbiente);
                    //condicional para define onde o xml está de fato, nos casos do SilTecnologia isso muda com base no retorno
                    if (_emitente.VersaoNfse == VersaoSchemaNfse.nfse_v1_01)
                        unificado = XElement.Parse(_xmlPadrao);
                }

                if (processadorLote is IProcessadorSiappa || processadorLote is IProcessadorDSF)
                    unificado = xmlPadraoRoot;

                //Tratar os Códigos IBGE para algumas cidades específicas
                int.TryParse(codIBGE, out _codCidade);

                // City-aware processors receive the raw codIBGE text, not _codCidade. A code with
                // leading zeros therefore reaches them unchanged, while _codCidade holds its
                // numeric value.
                var pWebiss = processadorLote as IProcessadorWebIss;
                if (pWebiss != null)
                    pWebiss.SetarCodIbge(codIBGE);

                var pIssIntegra = processadorLote as IProcessadorIssIntegra;
                if (pIssIntegra != null)
                    pIssIntegra.SetarCodIbge(codIBGE);

                var pDSF = processadorLote as IProcessadorDSF;
                if (pDSF != null)
                    pDSF.SetarCodIbgePrestador(codIBGE);

                var pGissOnLine = processadorLote as IProcessadorGissOnLine;
                if (pGissOnLine != null && _emitente.VersaoNfse == VersaoSchemaNfse.nfse_v2_04)
                    pGissOnLine.SetarCodIbgePrestador(codIBGE);

                if(_emitente.TipoSistema == EnumTipoSistema.SigIssWeb &&  _emitente.VersaoNfse == VersaoSchemaNfse.nfse_v1_01)
                    unificado = xmlPadraoRoot;

                // Lot modes convert with TransformarXmlLotePadraoEmXmlEspecifico and single-note
                // mode with TransformarXmlGerarNFSePadraoEmXmlEspecifico. Lots with schema
                // nfse_v1_01 and NACIONAL notes get the full host XML instead of the selected
                // element.
                switch (_tipoProcessamento)
                {
                    case TipoProcessamento.Sincrono:
                    case TipoProcessamento.Assincrono:
                        if (_emitente.VersaoNfse == VersaoSchemaNfse.nfse_v1_01)
                            _xmlNotasAProcessar = processadorLote.TransformarXmlLotePadraoEmXmlEspecifico(_xmlPadrao);
                        else
                            _xmlNotasAProcessar = processadorLote.TransformarXmlLotePadraoEmXmlEspecifico(unificado.ToString());
                        break;
                    // Other modes are not handled in this switch and leave _xmlNotasAProcessar as
                    // it was.
                    case TipoProcessamento.NotaEspecifica:
                        if (_emitente.TipoSistema == EnumTipoSistema.NACIONAL)
                            _xmlNotasAProcessar = processadorLote.TransformarXmlGerarNFSePadraoEmXmlEspecifico(_xmlPadrao);
                        else
                            _xmlNotasAProcessar = processadorLote.TransformarXmlGerarNFSePadraoEmXmlEspecifico(unificado.ToString());
                        break;
                }
                

                // After conversion the processor exposes data the send step needs: the Siappa
                // request, the EddyData items, the Publica series and, for DSF nfse_v2_04, the
                // signature id.
                var pSiappa = processadorLote as IProcessadorSiappa;
                if (pSiappa != null)
                    _gerarNFSe = pSiappa.ObterGerarNFSe();

                var servicoEddyData = processadorLote as IProcessadorEddyData;
                if (servicoEddyData != null)
                    itensNotas = servicoEddyData.ObterItensNota();

                var pPublica = processadorLote as IProcessadorPublica;

                if (pPublica != null)
                    _serieNota = pPublica.ObterSerieNota();

                var pDSFAssinatura = processadorLote as IProcessadorDSF;
                if (pDSFAssinatura != null && _emitente.VersaoNfse == VersaoSchemaNfse.nfse_v2_04)
                    _idAssinaturaXml = pDSFAssinatura.GetIdAssinatura();

                // Saved without checking FlagDebug, unlike the other debug writes in this class.
                ConfiguracaoHost.SalvarXmlFuncaoDebug("GerarNFseXmlEnvio.xml", _xmlNotasAProcessar);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Obtem dados do xml do xml padrão em algumas informações necessárias para envio e passar pra objetos relacionados ao xml Unificado,
        /// está apto para Consulta de Atividades, apenas sistemas que suportam Consultar Atividades
        /// </summary>
        /// <param name="_xmlPadrao">Xml Padrão já pré-definido no Host contendo nota, certificado, cpf/cnpj, usuario e senha e cidade</param>
        /// <param name="_tipoProcessamento"></param>
        private void ObterXmlConsultaAtividade(string _xmlPadrao, TipoProcessamento _tipoProcessamento)
        {
            //definindo o namespace do xml padrão
            string ns = "http://www.ixvinia.com.br/HostNFe";

            try
            {
                //pegando a tag raiz do xml padrão
                XDocument xmlPadrao = XDocument.Parse(_xmlPadrao);
                // Reads the same identification block as ObterXmlNota but needs no note XML. The
                // CNPJ, environment, city, municipality, system and certificate elements must all
                // be present.
                XElement xmlPadraoRoot = xmlPadrao.Root
                    ?? throw new ServicoException("Xml sem elemento Raiz: " + _xmlPadrao);
                //pegando a tag identificacao do xml padrão
                XElement tagIdentificacao = xmlPadraoRoot.Element(XName.Get("Ixvinia_Identificacao", ns))
                    ?? throw new ServicoException("Não é um XML padrão HOST: + " + _xmlPadrao);

                //tirando os dados do cabeçalho do xml unificado
                XElement cnpj = tagIdentificacao.Element(XName.Get("Ixvinia_CNPJEmitente", ns));
                XElement tpAmb = tagIdentificacao.Element(XName.Get("Ixvinia_Ambiente", ns));
                XElement cCidade = tagIdentificacao.Element(XName.Get("Ixvinia_IbgePrestador", ns));
                XElement cMunicipio = tagIdentificacao.Element(XName.Get("Ixvinia_MunicipioPrestador", ns));
                XElement tpSistema = tagIdentificacao.Element(XName.Get("Ixvinia_TipoSistema", ns));
                XElement tpCertificado = tagIdentificacao.Element(XName.Get("Ixvinia_Certificado", ns));
                XElement cpfUsuario = tagIdentificacao.Element(XName.Get("Ixvinia_UsuarioAcesso", ns));
                XElement senhaUsuario = tagIdentificacao.Element(XName.Get("Ixvinia_SenhaAcesso", ns));

                //tirando os dados do cabeçalho do xml unificado e passando para a classe ConfigExecucao
                //tirando o cnpj
                string cnpj_ = cnpj.Value;

                //tirando o ambiente
                try
                {
                    _tipoAmbiente = (TipoAmbiente)Enum.Parse(typeof(TipoAmbiente), tpAmb.Value, true);
                }
                catch (Exception ex)
                {
                    throw new ServicoException(string.Format("Não foi possível encontrar o tipo de ambiente solicitado {0}. Exceção {1} {2}", tpAmb.Value, ex.Message,ex.StackTrace));
                }

                //tirando o Código da cidade IBGE
                string codIBGE = cCidade.Value;

                //tirando o Nome da cidade Munici
                string nomeCidade = cMunicipio.Value;
                //tirando o tipo de sistema

                EnumTipoSistema tipoSistema = (EnumTipoSistema)Enum.Parse(typeof(EnumTipoSistema), tpSistema.Value, true);

                //tipo de Certificado 
                string tipoCertificado = tpCertificado.Value;
                // Credentials and city code are reset on every call. In Homologacao, fixed test
                // credentials replace anything given in the XML; otherwise the values come from
                // the optional elements.
                _cpfUsuario = string.Empty;
                _senhaAcesso = string.Empty;
                _codCidade = 0;
                if (_tipoAmbiente == TipoAmbiente.Homologacao)
                {
                    _cpfUsuario = "55555555555";
                    _senhaAcesso = "1234";
                }
                else
                {
                    if (cpfUsuario != null)
                        _cpfUsuario = cpfUsuario.Value;

                    if (senhaUsuario != null)
                        _senhaAcesso = senhaUsuario.Value;
                }
                // Nothing later in this method overwrites _codCidade, so this value, or 0, is what
                // the SilTecnologia SetarDadosAcesso call receives.
                if (!string.IsNullOrEmpty(codIBGE))
                {
                    if (codIBGE.Equals("3201308"))
                        _codCidade = 7;
                }
                //setando os atributos do Emitente do xml
                SetarDados(cnpj_, _tipoProcessamento, tipoCertificado, codIBGE, string.Empty, tipoSistema);


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Seta os dados do emitente para utilizar nas requisições de Rps via xml padrão
        /// </summary>
        /// <param name="cnpj"></param>
        /// <param name="tipoProcessamento"></param>
        /// <param name="nomeCertificado"></param>
        /// <param name="tipoSistema"></param>
        private void SetarDados(string cnpj, TipoProcessamento tipoProcessamento, string nomeCertificado, string codIbge, string inscMunicipal, EnumTipoSistema tipoSistema)
        {

            // Host-XML counterpart of the loose-parameter SetarDados. Besides resolving emitente,
            // certificate and webservice, it applies the XML's system and registration to the
            // loaded emitente object. It reads _tipoAmbiente, so callers must set that field
            // first.
            _emitente = _repositorioEmitente.ObterPorCNPJ(cnpj);

            if (_emitente == null)
                throw new ServicoException("Não foi encontrado nenhum emitente com o CNPJ " + cnpj);
            // A defined system from the XML replaces the stored TipoSistema on the loaded object.
            // That changes every later choice of processor, sender and webservice.
            if (tipoSistema != EnumTipoSistema.SistemaNaoDefinido)
            {
               
                    _emitente.TipoSistema = tipoSistema;

            }
            // The XML registration is only a fallback for an emitente that has none, and NACIONAL
            // emitentes never take it.
            if (_emitente.TipoSistema != EnumTipoSistema.NACIONAL)
            {
                if (string.IsNullOrEmpty(_emitente.InscricaoMunicipal) && !string.IsNullOrEmpty(inscMunicipal))
                    _emitente.InscricaoMunicipal = inscMunicipal;
            }

            // Homologacao overrides for specific systems replace the registration or the access
            // credentials with fixed test values. They run after the XML values were read, so they
            // win.
            if (_tipoAmbiente == TipoAmbiente.Homologacao && _emitente.TipoSistema == EnumTipoSistema.ISSSalvador)
                _emitente.InscricaoMunicipal = "113532";

            if (_tipoAmbiente == TipoAmbiente.Homologacao && _emitente.TipoSistema == EnumTipoSistema.Materialise)
            {
                _cpfUsuario = "01001001000113";
                _senhaAcesso = "123456";
            }

            // Tests the system passed from the XML rather than _emitente.TipoSistema; both agree
            // whenever the parameter was defined.
            if (tipoSistema == EnumTipoSistema.ISSSalvador)
            {
                if (_tipoAmbiente == TipoAmbiente.Homologacao)
                {
                    _cpfUsuario = "55555555555";
                    _senhaAcesso = "1234";
                }
            }

            // Exact, case-sensitive name match, with the first certificate winning when names
            // repeat.
            _certificado = _emitente.ListaDeCertificados.Where(x => x.Nome == nomeCertificado).FirstOrDefault();

            if (_certificado == null)
            {
                throw new ServicoException("Não foi encontrado nenhum certificado com o nome " + nomeCertificado + " para o emitente " + _emitente.RazaoSocial + " - " + _emitente.CNPJ);
            }


            //adcionando o cabecalho necessario para a execução do webservice
            //como o xml determina qual o tipo do webservice, com base nisso eu saberei qual link acessar
            TipoWebServiceNFSe webservice;

            // ConsultarNota maps to ConsultaGinfes here, which the other SetarDados does not
            // accept.
            switch (tipoProcessamento)
            {
                case TipoProcessamento.Sincrono:
                    webservice = TipoWebServiceNFSe.Recepcionar;
                    break;
                case TipoProcessamento.Assincrono:
                    webservice = TipoWebServiceNFSe.RecepcionarAssincrono;
                    break;
                case TipoProcessamento.NotaEspecifica:
                    webservice = TipoWebServiceNFSe.NotaEspecifica;
                    break;
                case TipoProcessamento.ConsultarNota:
                    webservice = TipoWebServiceNFSe.ConsultaGinfes;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(tipoProcessamento));
            }

            // NACIONAL always uses a fixed IBGE key for the webservice lookup and ignores the city
            // from the XML.
            if (_emitente.TipoSistema == EnumTipoSistema.NACIONAL)
                codIbge = "9999999";

            WebServiceNFSeXml webserviceEspecifico = null;
            if (!string.IsNullOrEmpty(codIbge))
            {
                // From here on the lookup follows the same order as in the other SetarDados: exact
                // city and schema first, then the first record for the system, then ObterPorTipo.
                string versaoSchema = _emitente.GetVersaoSchemaNFSe();
                webserviceEspecifico = this._repositorioWebServiceXml.ObterWebService(_tipoAmbiente, (EnumTipoSistema)_emitente.TipoSistema, webservice, codIbge, versaoSchema);
                if (webserviceEspecifico == null)
                {
                    IList<WebServiceNFSeXml> listaWebServices = this._repositorioWebServiceXml.ObterListaWebService(_tipoAmbiente, _emitente.TipoSistema, webservice);
                    if (listaWebServices != null && listaWebServices.Count > 0)
                        webserviceEspecifico = listaWebServices[0];
                }
            }
            
            if (webserviceEspecifico != null)
                _webServiceEnvio = new WebServiceNFSe { 
                    Id = webserviceEspecifico.Id,
                    TipoAmbiente = webserviceEspecifico.TipoAmbiente,
                    TipoWebService = webserviceEspecifico.TipoWebService,
                    TipoSistema = webserviceEspecifico.TipoSistema,
                    URL = webserviceEspecifico.URLWebService,
                    Versao = webserviceEspecifico.Versao
                };
            else
                _webServiceEnvio = _repositorioWebService.ObterPorTipo(_emitente.TipoSistema, _tipoAmbiente, webservice);

            if (_webServiceEnvio == null)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("Não foi possível encontrar o webservice de envio com os dados informados: ");
                sb.AppendLine(string.Format("Tipo de Sistema: {0}, Ambiente: {1}, Tipo WebService: {2}", _emitente.TipoSistema, _tipoAmbiente, webservice));
                sb.AppendLine("Verifique os endereços cadastrados no banco de dados(WebService) e o tipo de ambiente informado.");
                throw new ServicoException(sb.ToString());
            }

        }

        /// <summary>
        /// Obtem dados do xml unificado pra passar pro objeto de solicitação de link de impressão
        /// </summary>
        /// <param name="_xmlUnificado">xml a ser analisado para Solicitação de link de impressão</param>
        /// <returns>retorna a nota obtida do xmlUnificado com alguns parametros fixos</returns>
        private NotaFiscalServico ObterDadosXmlLinkImpressao(string _xmlUnificado)
        {
            //definindo o namespace do xml de solicitação de link unificado
            string ns = "http://www.ixvinia.com.br/HostNFe";

            // All fields are read directly under the root in the host namespace. The CNPJ,
            // certificate, user code, contributor code and competence month and year elements must
            // be present or a ServicoException names the missing one.
            try
            {
                XDocument xmlPadrao = XDocument.Parse(_xmlUnificado);
                XElement xmlPadraoRoot = xmlPadrao.Root;

                if (xmlPadraoRoot == null)
                    throw new ServicoException("Xml sem elemento raiz: " + _xmlUnificado);

                XElement cnpj = xmlPadraoRoot.Element(XName.Get("CnpjEmitente", ns));
                XElement inscMunicipal = xmlPadraoRoot.Element(XName.Get("InscricaoMunicipal", ns));
                XElement certificado = xmlPadraoRoot.Element(XName.Get("Certificado", ns));
                XElement codIbge = xmlPadraoRoot.Element(XName.Get("CodIbgeEmitente", ns));
                XElement tipoSistema = xmlPadraoRoot.Element(XName.Get("SistemaNFSe", ns));
                XElement ambiente = xmlPadraoRoot.Element(XName.Get("Ambiente", ns));
                XElement codUser = xmlPadraoRoot.Element(XName.Get("CodigoUsuario", ns));
                XElement codConti = xmlPadraoRoot.Element(XName.Get("CodigoContribuinte", ns));
                XElement mesComp = xmlPadraoRoot.Element(XName.Get("CompetenciaMes", ns));
                XElement anoComp = xmlPadraoRoot.Element(XName.Get("CompetenciaAno", ns));

                XElement serieRps = xmlPadraoRoot.Element(XName.Get("SerieRps", ns));
                XElement numeroRps = xmlPadraoRoot.Element(XName.Get("NumeroRps", ns));

                XElement serieNota = xmlPadraoRoot.Element(XName.Get("SerieNota", ns));
                XElement numeroNota = xmlPadraoRoot.Element(XName.Get("NumeroNota", ns));

                if (cnpj == null)
                    throw new ServicoException("CNPJ Emitente não informado no xml");
                if (certificado == null)
                    throw new ServicoException("Certificado do Emitente não informado no xml");
                if (codUser == null)
                    throw new ServicoException("Código do Usuário não informado no xml");
                if (codConti == null)
                    throw new ServicoException("Código do Contribuinte não informado no xml");
                if (mesComp == null)
                    throw new ServicoException("Mês de Compentência não informado no xml");
                if (anoComp == null)
                    throw new ServicoException("Ano de Compentência não informado no xml");

                //tirando os dados do cabeçalho do xml unificado e passando para a classe ConfigExecucao
                //tirando o cnpj
                string cnpj_ = cnpj?.Value;
                string inscMuni = inscMunicipal?.Value;
                //tipo de Certificado
                string cert = certificado?.Value;
                //cod ibge cidade
                string codIbge_ = codIbge?.Value;
                //serie do rps
                string serieRps_ = serieRps?.Value;
                //serie da nota
                string serie = serieNota?.Value;
                // Missing or non-numeric numbers parse to 0. Example: NumeroRps 0 with NumeroNota
                // 0 throws, and NumeroRps 15 with no SerieRps throws. NumeroNota 8 with a
                // SerieNota passes even without RPS data.
                int rps, nota;
                int.TryParse(numeroRps?.Value, out rps);
                int.TryParse(numeroNota?.Value, out nota);

                //tirando a verificação de reenvio do RPS ja enviado
                if (rps == 0 && nota == 0)
                    throw new ServicoException("Informe o número do RPS ou o número da Nota pra solicitação do link");

                // && binds tighter than ||, so the check reads (rps above 0 and no RPS series) or
                // (nota above 0 and no note series).
                if (rps > 0 && string.IsNullOrEmpty(serieRps_) || nota > 0 && string.IsNullOrEmpty(serie))
                    throw new ServicoException("Serie do RPS ou da Nota deve ser informada!");

                // Without SistemaNFSe the system stays SistemaNaoDefinido, so SetarDados keeps the
                // emitente's stored system.
                EnumTipoSistema sistema = EnumTipoSistema.SistemaNaoDefinido;
                if (tipoSistema != null)
                    sistema = (EnumTipoSistema)Enum.Parse(typeof(EnumTipoSistema), tipoSistema.Value, true);

                //tirando o ambiente
                try
                {
                    // A missing Ambiente passes null to Enum.Parse, which throws; that case and
                    // unknown names are both reported as ServicoException.
                    _tipoAmbiente = (TipoAmbiente)Enum.Parse(typeof(TipoAmbiente), ambiente?.Value, true);
                }
                catch (Exception ex)
                {
                    throw new ServicoException("Não foi possível determinar tipo de ambiente solicitado: " + ambiente?.Value + ": Exceção: " + ex.Message);
                }

                // Uses ConsultarNota, so the ConsultaGinfes webservice kind is resolved.
                SetarDados(cnpj_, TipoProcessamento.ConsultarNota, cert, codIbge_, inscMunicipal: inscMuni, tipoSistema: sistema);

                // Checked after SetarDados so the XML's system override applies; only Grupo6 gets
                // past this point.
                if (_emitente.TipoSistema != EnumTipoSistema.Grupo6)
                    throw new ServicoException(string.Format("Sistema {0} não possui serviço de obtenção de Link de Impressão", _emitente.TipoSistema));

                // The note is built in memory with id 0 and an empty LoteNFSe. NumeroNota and
                // NumeroRps hold the parsed values, either of which may be 0.
                var nfse = new NotaFiscalServico
                {
                    Id = 0,
                    CodVerificacao = string.Empty,
                    Lote = new LoteNFSe(),
                    MensagemNota = string.Empty,
                    NotaXml = string.Empty,
                    NotaXmlAutorizado = string.Empty,
                    NumeroNota = nota,
                    NumeroProtocolo = string.Empty,
                    NumeroRps = rps,
                    RetNotaXmlAutorizado = string.Empty,
                    Serie = serie,
                    StatusNota = StatusNota.NaoEnviado,
                    Versao = 1,
                    IdEmitente = _emitente.Id,
                };

                //pegando o Processador e passando ele por parametro para o processador de lote passar as informações necessárias
                IProcessadorLoteNFSe processadorLote = FactoryProcessadorLoteNFSe.NewProcessadorLoteNFSe(_emitente.TipoSistema, TipoProcessamento.ConsultarNota);
                //setando os xmls dentro dos processadores.
                processadorLote.SetConfiguracao(_emitente, _certificado, new CertificadoX509().ObterCertificadoX509(_certificado), null, _webServiceEnvio, null);

                // Only IProcessadorETransparencia processors produce the request XML. Otherwise
                // _xmlNotasAProcessar keeps its previous value.
                var pEtransparency = processadorLote as IProcessadorETransparencia;
                if (pEtransparency != null)
                    _xmlNotasAProcessar = pEtransparency.ObterXmlLinkImpressao(_xmlUnificado);

                return nfse;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion
        /// <summary>
        /// Assinar Xml da NFSe
        /// </summary>
        /// <param name="cnpj"></param>
        /// <param name="uriAssinar"></param>
        /// <param name="tagAdicionar"></param>
        /// <param name="xmlAssinar"></param>
        /// <returns></returns>
        public string AssinarXmlNfse(string cnpj, string uriAssinar, string tagAdicionar,string xmlAssinar)
        {

            // Signs the given XML with the emitente's first certificate in list order, not one
            // chosen by name, and overwrites _emitente and _certificado as a side effect.
            _emitente = _repositorioEmitente.ObterPorCNPJ(cnpj);
            _certificado = _emitente.ListaDeCertificados.FirstOrDefault();
            var certificado = new CertificadoX509().ObterCertificadoX509(_certificado);
            // uriAssinar and tagAdicionar are passed straight to AssinarMensagemXml, and the
            // signed text is returned without being stored.
            AssinadorXMLAbrasf assina = new AssinadorXMLAbrasf(certificado, xmlAssinar);
            var xmlAssinado = assina.AssinarMensagemXml(uriAssinar, tagAdicionar);
            return xmlAssinado;
        }

    }
}
