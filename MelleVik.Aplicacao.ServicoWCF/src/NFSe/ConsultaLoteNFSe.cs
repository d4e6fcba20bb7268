/*
 * Queries a municipal NFS-e web service for the result of a batch (lote) already sent, brings the
 * stored batch in line with the answer, and returns each outcome as the text of a
 * ResultConsultaLoteNFSe. Four public entry points share one pipeline: find the emitter by CNPJ,
 * resolve the certificate, environment, endpoint and batch into instance fields, check the
 * certificate, build a system-specific query object through a factory, send the query, and on
 * success run a system-specific updater and save the batch. They differ in where the receipt
 * number and the query XML come from: a plain parameter, a provider-format XML, or a host-format
 * XML that also carries the emitter, certificate, environment and credentials. The helpers pass
 * data only through the fields, so ObterEmitente must run before SetarDados, and SetarDados must
 * run before the certificate checks and the factory call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;
using MelleVik.Aplicacao.NFSe;
using MelleVik.Aplicacao.NFSe.Factories;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using MelleVik.Modelo.Repositorios;
using MelleVik.Modelo.Infraestrutura;

namespace MelleVik.Aplicacao.ServicoWCF.NFSe
{
    /// <summary>
    /// Holds the state of one consultation in mutable fields. Each public method overwrites them
    /// step by step, and they keep their values after the call returns.
    /// </summary>
    public class ConsultaLoteNFSe
    {
        #region Variáveis
        /// <summary>
        /// These four repositories are resolved once, in the constructor, and are only read
        /// afterwards.
        /// </summary>
        private readonly IRepositorioEmitente _repositorioEmitente;
        private readonly IRepositorioWebServiceNFSe _repositorioWebService;
        private readonly IRepositorioLoteNFSe _repositorioLote;
        private readonly IRepositorioWebServiceNFSeXml _repositorioWebServiceXml;
        /// <summary>
        /// Filled during a call: _emitente by ObterEmitente, then the certificate, environment,
        /// endpoint and batch by SetarDados. The outer catch blocks pass _lote to the error result,
        /// so it may be null there, or still hold the batch of an earlier call on the same
        /// instance, when the failure happened before SetarDados assigned it.
        /// </summary>
        private Emitente _emitente;
        private WebServiceNFSe _webService;
        private Certificado _certificado;
        private LoteNFSe _lote;
        private TipoAmbiente _tipoAmbiente;
        /// <summary>
        /// Passed unchanged to every query object built by the factories.
        /// </summary>
        private readonly ConfiguracaoProxy _proxy;

        /// <summary>
        /// Usuario, Senha and CpfPrestador are filled only by the host-XML parsers.
        /// CodIbgePrestador is also set by ObterEmitente and SetarDados for specific emitters. When
        /// it is non-empty, SetarDados looks up the endpoint in the XML web-service table instead
        /// of the plain one.
        /// </summary>
        private String Usuario = String.Empty;
        private String Senha = String.Empty;
        private String CodIbgePrestador = String.Empty;
        private String CpfPrestador = String.Empty;
        #endregion

        /// <summary>
        /// Builds a new Registry for each instance and asks it for the four repository
        /// implementations.
        /// </summary>
        public ConsultaLoteNFSe(ConfiguracaoProxy proxy)
        {
            _proxy = proxy;
            var registry = new Registry();
            _repositorioEmitente = registry.ObterDependencia<IRepositorioEmitente>();
            _repositorioWebService = registry.ObterDependencia<IRepositorioWebServiceNFSe>();
            _repositorioLote = registry.ObterDependencia<IRepositorioLoteNFSe>();
            _repositorioWebServiceXml = registry.ObterDependencia<IRepositorioWebServiceNFSeXml>();
        }

        #region Métodos

        /// <summary>
        /// Queries a batch by receipt number. The query object builds its own request, so no caller
        /// XML is involved. An Ok result with the service message comes back both when the batch is
        /// processed and when it is still pending or failed, but only the processed case runs the
        /// updater and saves. Any exception inside the try, including the wrapped ServicoException
        /// ones, becomes an Erro result that carries the receipt and the message followed by a
        /// period.
        /// </summary>
        public string ConsultarLote(string cnpj, string nomeCertificado, int tipoAmbiente, string numeroRecibo,
            string xmlAdicional)
        {
            try
            {
                // obtem o emitente baseado no cnpj informado
                ObterEmitente(cnpj);

                // seta os dados necessarios para a consulta
                SetarDados(nomeCertificado, tipoAmbiente, numeroRecibo);

                // verifica se o certificado é valido e consegue acessar
                VerificaCertificado();
                // Empty unless the certificate expires within about a month. The warning text is
                // attached to every Ok result below.
                string mensagemValidadeCertificado = VerificarValidadeCertificado();

                // obtem a factory para instanciar o objeto de acesso ao web service da NFSe solicitada
                var consultaLote =
                    FactoryConsultaLoteNFSe.NewConsultaLote(_emitente, tipoAmbiente, _webService.URL,
                        new CertificadoX509().ObterCertificadoX509(_certificado), _proxy);

                // Only query objects that implement IConfiguracaoAdicional receive xmlAdicional.
                // For all others the parameter is ignored.
                if (consultaLote is IConfiguracaoAdicional)
                {
                    ((IConfiguracaoAdicional)consultaLote).SetXmlAdicional(xmlAdicional);
                }

                // faz a consulta do lote
                RetornoConsultaLoteNFSe retorno = null;
                // Failures of the web service call are rewrapped so the message says the query
                // failed, as opposed to the update further down.
                try
                {
                    retorno = consultaLote.ConsultarLote(numeroRecibo);
                }
                catch (Exception ex)
                {
                    //retorna o erro caso ocorra algum problema durante o processo de envio para o WebService
                    throw new ServicoException("Nao foi possivel consultar o Lote. Mensagem: " + ex.Message);
                }

                // Only ProcessadoComSucesso updates the service notes of the batch and persists
                // it.
                if (retorno.Situacao == RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComSucesso)
                {
                    try
                    {
                        // atualizar as nfse que fazem parte do lote
                        var atualizaLoteNfse = FactoryAtualizaLoteNFSe.NewAtualizaLoteNFSe(_emitente.TipoSistema);
                        // For SmarapdInfisc the DSFGinfes-specific update entry point is used. The
                        // cast assumes the factory returns an updater that implements
                        // IAtualizaLoteNFSeDSFGinfes for that system.
                        if (_emitente.TipoSistema == EnumTipoSistema.SmarapdInfisc)
                            ((IAtualizaLoteNFSeDSFGinfes)atualizaLoteNfse).RealizaAtualizacaoLoteDSFGinfes(_lote, retorno);
                        else
                            atualizaLoteNfse.RealizaAtualizacaoLote(_lote, retorno);
                        // The status is set only after the updater has run. An update that throws
                        // therefore leaves the batch unsaved and is reported as an update error.
                        _lote.StatusLote = StatusLote.Processado;
                        _repositorioLote.Salvar(_lote);
                    }
                    catch (Exception ex)
                    {
                        throw new ServicoException(string.Format("Nao foi possivel atualizar o Lote. Mensagem: {0}",
                            ex.Message));
                    }
                }
                else
                {

                    // ComErro maps to Erro, and every other non-success situation maps to
                    // AguardandoProcessamento. This branch changes only the in-memory batch that
                    // goes into the result; it does not call Salvar.
                    _lote.StatusLote = retorno.Situacao == RetornoConsultaLoteNFSe.SituacaoLote.ComErro ? StatusLote.Erro : StatusLote.AguardandoProcessamento;

                    var resultado = new ResultConsultaLoteNFSe(StatusConsulta.Ok, numeroRecibo, retorno.MensagemRetorno, _lote)
                    {
                        mensagemValidadeCertificado = mensagemValidadeCertificado
                    };
                    return resultado.ToString();
                }
                var result = new ResultConsultaLoteNFSe(StatusConsulta.Ok, numeroRecibo, retorno.MensagemRetorno, _lote)
                {
                    mensagemValidadeCertificado = mensagemValidadeCertificado
                };
                return result.ToString();
            }
            catch (Exception ex)
            {
                // The receipt passed in is echoed back even on failure.
                var result = new ResultConsultaLoteNFSe(StatusConsulta.Erro, numeroRecibo,
                    string.Format("{0}.", ex.Message), _lote);
                return result.ToString();
            }
        }

        /// <summary>
        /// Same flow as ConsultarLote, except that the caller supplies the provider's own
        /// consultation XML. The receipt number is read out of that XML according to the emitter's
        /// system so the stored batch can be found. The XML itself is what gets sent, except for
        /// São Paulo v01.
        /// </summary>
        public string ConsultarLoteXML(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlConsultaLote)
        {
            try
            {
                // obtem o emitente baseado no cnpj informado
                ObterEmitente(cnpj);

                string numeroRecibo = string.Empty;
                #region obtem numero recibo

                // Each provider family keeps the receipt in a different element and namespace. A
                // missing element makes the helper throw, and the outer catch turns that into an
                // Erro result.
                switch (_emitente.TipoSistema)
                {
                    // DSFGinfes reads Protocolo in the Ginfes v03 consultation namespace.
                    case EnumTipoSistema.DSFGinfes:
                        numeroRecibo = RecuperarNumeroReciboGinfes(xmlConsultaLote);
                        break;
                    // These ABRASF-style systems all carry Protocolo in the ABRASF namespace
                    // directly under the root.
                    case EnumTipoSistema.WEBISS:
                    case EnumTipoSistema.Abrasf202:
                    case EnumTipoSistema.Abrasf203:
                    case EnumTipoSistema.Abrasf204:
                    case EnumTipoSistema.Abaco:
                    case EnumTipoSistema.ABRASF:
                    case EnumTipoSistema.ABRASFV2:
                    case EnumTipoSistema.CDATAV2:
                    case EnumTipoSistema.NotaBlu:
                        numeroRecibo = RecuperarNumeroReciboWebIss(xmlConsultaLote);
                        break;
                    case EnumTipoSistema.eTransparencia:
                        numeroRecibo = RecuperarNumeroReciboeTransparencia(xmlConsultaLote);
                        break;
                    case EnumTipoSistema.EDDY_DATA:
                        numeroRecibo = RecuperarNumeroReciboEddyData(xmlConsultaLote);
                        break;
                    // SmarapdInfisc reads the same ABRASF-namespace Protocolo as the group above,
                    // through its own helper.
                    case EnumTipoSistema.SmarapdInfisc:
                        numeroRecibo = RecuperarNumeroReciboDSFGinfes(xmlConsultaLote);
                        break;
                    case EnumTipoSistema.SaoPaulo:
                        // São Paulo v01 reads Protocolo in the ABRASF namespace. Other São Paulo
                        // versions fall back to Cabecalho/NumeroLote.
                        if (_emitente.VersaoNfse == VersaoSchemaNfse.v01)
                            numeroRecibo = RecuperarNumeroReciboSaoPaulo(xmlConsultaLote);
                        else
                            numeroRecibo = RecuperarNumeroRecibo(xmlConsultaLote);
                        break;
                    // These systems are rejected before any certificate or endpoint work, so the
                    // caller gets an Erro result carrying this message.
                    case EnumTipoSistema.SMARAPD:
                        throw new ServicoException("Consulta Lote XML não implementado para padrão SMARAPD");
                    case EnumTipoSistema.Siappa:
                        throw new ServicoException("Consulta Lote XML não implementado para padrão Siappa");
                    case EnumTipoSistema.SilTecnologiaNovo:
                        throw new ServicoException("Para SilTecnologia utilize XML Padrão HOST para Consultar");
                    case EnumTipoSistema.Siam:
                        throw new ServicoException("Consulta Lote XML não implementado para padrão Siam");
                    // Any system not named above reads NumeroLote under Cabecalho, with no
                    // namespace.
                    default:
                        numeroRecibo = RecuperarNumeroRecibo(xmlConsultaLote);
                        break;
                }

                #endregion

                // seta os dados necessarios para a consulta
                SetarDados(nomeCertificado, tipoAmbiente, numeroRecibo);

                // verifica se o certificado é valido e consegue acessar
                VerificaCertificado();
                // Same expiry check as in ConsultarLote. It runs after SetarDados because it needs
                // _certificado.
                string mensagemValidadeCertificado = VerificarValidadeCertificado();

                // obtem a factory para instanciar o objeto de acesso ao web service da NFSe solicitada
                var consultaLote =
                    FactoryConsultaLoteNFSeXML.NewConsultaLoteXML(_emitente, tipoAmbiente, _webService.URL,
                        new CertificadoX509().ObterCertificadoX509(_certificado), _proxy);

                // faz a consulta do lote
                RetornoConsultaLoteNFSe retorno = null;

                try
                {
                    // For São Paulo v01 the caller's XML is discarded and replaced by one the
                    // query object builds from the receipt number.
                    var consultaLoteXmlSaoPaulo = consultaLote as IConsultaLoteXMLSaoPaulo;
                    if (consultaLoteXmlSaoPaulo != null && _emitente.VersaoNfse == VersaoSchemaNfse.v01)
                        xmlConsultaLote = consultaLoteXmlSaoPaulo.ObterXmlConsultaSituacaoLote(numeroRecibo);

                    retorno = consultaLote.ConsultarLoteXML(xmlConsultaLote);
                }
                catch (Exception ex)
                {
                    //retorna o erro caso ocorra algum problema durante o processo de envio para o WebService
                    throw new ServicoException("Nao foi possivel consultar o Lote. Mensagem: " + ex.Message);
                }

                // Processed batches are updated as in ConsultarLote.
                if (retorno.Situacao == RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComSucesso)
                {
                    try
                    {
                        // atualizar as nfse que fazem parte do lote
                        var atualizaLoteNfse = FactoryAtualizaLoteNFSe.NewAtualizaLoteNFSe(_emitente.TipoSistema);
                        if (_emitente.TipoSistema == EnumTipoSistema.SmarapdInfisc)
                            ((IAtualizaLoteNFSeDSFGinfes)atualizaLoteNfse).RealizaAtualizacaoLoteDSFGinfes(_lote, retorno);
                        else
                            atualizaLoteNfse.RealizaAtualizacaoLote(_lote, retorno);
                        _lote.StatusLote = StatusLote.Processado;

                        // salva somente se tem nota fiscal
                        if (_lote.ListaDeNotasFiscaisServico.Count() != 0)
                            _repositorioLote.Salvar(_lote);
                    }
                    catch (Exception ex)
                    {
                        throw new ServicoException("Nao foi possivel atualizar o Lote. Mensagem: " + ex.Message);
                    }
                }
                else
                {
                    // EDDY_DATA distinguishes more situations: NaoRecebido becomes Cancelado, and
                    // any situation not listed falls back to Aberto. Every other system uses the
                    // two-way Erro/AguardandoProcessamento mapping. Neither path saves the batch.
                    if (_emitente.TipoSistema == EnumTipoSistema.EDDY_DATA)
                    {
                        switch (retorno.Situacao)
                        {
                            case RetornoConsultaLoteNFSe.SituacaoLote.ComErro:
                                _lote.StatusLote = StatusLote.Erro;
                                break;
                            case RetornoConsultaLoteNFSe.SituacaoLote.AguardandoProcessamento:
                                _lote.StatusLote = StatusLote.AguardandoProcessamento;
                                break;
                            case RetornoConsultaLoteNFSe.SituacaoLote.NaoRecebido:
                                _lote.StatusLote = StatusLote.Cancelado;
                                break;
                            case RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComSucesso:
                                _lote.StatusLote = StatusLote.Processado;
                                break;
                            default:
                                _lote.StatusLote = StatusLote.Aberto;
                                break;
                        }
                    }
                    else
                    {
                        _lote.StatusLote = retorno.Situacao == RetornoConsultaLoteNFSe.SituacaoLote.ComErro ?
                            StatusLote.Erro : StatusLote.AguardandoProcessamento;
                    }
                    var resultado = new ResultConsultaLoteNFSe(StatusConsulta.Ok, numeroRecibo, retorno.MensagemRetorno, _lote)
                    {
                        mensagemValidadeCertificado = mensagemValidadeCertificado
                    };
                    return resultado.ToString();
                }

                var result = new ResultConsultaLoteNFSe(StatusConsulta.Ok, numeroRecibo, retorno.MensagemRetorno, _lote)
                {
                    mensagemValidadeCertificado = mensagemValidadeCertificado
                };
                return result.ToString();
            }
            catch (Exception ex)
            {
                // Unlike ConsultarLote, the error result here carries a null receipt and no
                // trailing period.
                var result = new ResultConsultaLoteNFSe(StatusConsulta.Erro, null, ex.Message, _lote);
                return result.ToString();
            }
        }
        #endregion

        #region Métodos Auxiliares
        /// <summary>
        /// Resolves the certificate, environment, endpoint and batch for the current _emitente, so
        /// ObterEmitente must have run first. Endpoint lookup order: when CodIbgePrestador is set,
        /// an exact XML-table record, then the first record of the XML table for the emitter's
        /// system; when nothing was found that way, the plain table by system, environment and
        /// service type. Errors it raises itself stay ServicoException; anything else is wrapped
        /// with its stack trace.
        /// </summary>
        private void SetarDados(string nomeCertificado, int tipoAmbiente, string numeroRecibo)
        {
            try
            {
                // Takes the first certificate whose Nome matches exactly, so a duplicated name
                // resolves to the earlier entry in the emitter's list.
                _certificado =
                    _emitente.ListaDeCertificados.Where(x => x.Nome == nomeCertificado).FirstOrDefault();

                if (_certificado == null)
                    throw new ServicoException("Nao foi encontrado nenhum Certificado com o nome " + nomeCertificado + " para o emitente: " +
                                             _emitente.RazaoSocial + " - " + _emitente.CNPJ);

                // Enum.Parse on the integer's text accepts any numeric value, including one
                // TipoAmbiente does not name, so an out-of-range tipoAmbiente passes this line
                // unchanged.
                _tipoAmbiente = (TipoAmbiente)Enum.Parse(typeof(TipoAmbiente), tipoAmbiente.ToString());
                // Fixed code values for one specific CNPJ/system pair and for São Paulo v01. Their
                // only effect here is to route the lookup below through the XML web-service table.
                // A value left by an earlier call is not cleared.
                if (_emitente.CNPJ.Equals("10426147000100") && _emitente.TipoSistema == EnumTipoSistema.SmarapdInfisc)
                    CodIbgePrestador = "3549904";
                if (_emitente.TipoSistema == EnumTipoSistema.SaoPaulo && _emitente.VersaoNfse == VersaoSchemaNfse.v01)
                    CodIbgePrestador = "3550308";

                WebServiceNFSeXml webController = null;
                // The exact lookup also filters by the emitter's schema version.
                // IssIntegraABRASFv204 is looked up under the status-of-processing service type,
                // while every other system uses the batch-consultation type.
                if (!string.IsNullOrEmpty(CodIbgePrestador))
                {
                    var versaoSchema = _emitente.GetVersaoSchemaNFSe();
                    if(_emitente.TipoSistema == EnumTipoSistema.IssIntegraABRASFv204)
                        webController = _repositorioWebServiceXml.ObterWebService(_tipoAmbiente, _emitente.TipoSistema, TipoWebServiceNFSe.SOLICITAR_STATUS_PROCESSAMENTO_LOTE, CodIbgePrestador, versaoSchema);
                    else
                        webController = _repositorioWebServiceXml.ObterWebService(_tipoAmbiente, _emitente.TipoSistema, TipoWebServiceNFSe.CONSULTAR_LOTE_RPS_ENVIO, CodIbgePrestador, versaoSchema);

                    // The fallback ignores code and schema version and always searches the
                    // batch-consultation type, taking the first record returned.
                    if (webController == null)
                    {
                        IList<WebServiceNFSeXml> listaXml = _repositorioWebServiceXml.ObterListaWebService(_tipoAmbiente, _emitente.TipoSistema, TipoWebServiceNFSe.CONSULTAR_LOTE_RPS_ENVIO);
                        if (listaXml != null && listaXml.Count > 0)
                            webController = listaXml[0];
                    }
                }
                // An XML-table record is copied into a WebServiceNFSe so the rest of the class
                // handles both tables the same way. The Id copied here can later be compared
                // against 0 before saving.
                if(webController != null)
                    _webService = new WebServiceNFSe()
                    {
                        Id = webController.Id,
                        TipoAmbiente = webController.TipoAmbiente,
                        TipoWebService = webController.TipoWebService,
                        TipoSistema = webController.TipoSistema,
                        URL = webController.URLWebService,
                        Versao = webController.Versao
                    };
                else
                    _webService = _repositorioWebService.ObterPorTipo(_emitente.TipoSistema, _tipoAmbiente,
                        TipoWebServiceNFSe.CONSULTAR_LOTE_RPS_ENVIO);

                // Neither table yielded an endpoint, so the consultation stops before any
                // certificate or network work.
                if (_webService == null)
                {
                    var sb = new StringBuilder();
                    sb.AppendLine("Não foi possível encontrar o webservice de envio com os dados informados: ");
                    sb.AppendLine(string.Format("Tipo de Sistema: {0}, Ambiente: {1}, Tipo WebService: ConsultaProtocolo",
                        _emitente.TipoSistema, _tipoAmbiente));
                    sb.AppendLine("Verifique os endereços cadastrados no banco de dados(WebService) e o tipo de ambiente informado.");
                    throw new ServicoException(sb.ToString());
                }
                // The batch is looked up by emitter and receipt number.
                _lote = _repositorioLote.ObterPorNumeroRecibo(_emitente, numeroRecibo);
                // When no batch is stored for the receipt, a fresh one is built (Id 0, Sequencia
                // 1, Versao 1, status Aberto) and tied to the resolved certificate and endpoint.
                // It is persisted only if a later step calls Salvar.
                if (_lote == null)
                    _lote = new LoteNFSe()
                        {
                            Certificado = _certificado,
                            Emitente = _emitente,
                            Id = 0,
                            MensagemErro = string.Empty,
                            MensagemPreValidacao = string.Empty,
                            NumeroRecibo = numeroRecibo,
                            Sequencia = 1,
                            StatusLote = StatusLote.Aberto,
                            Versao = 1,
                            WebService = _webService,
                            XmlReciboProtocolo = string.Empty,
                        };
                if (_lote == null)
                    throw new ServicoException("Nao foi encontrado nenhum lote com o numero de Recibo: " + numeroRecibo);

            }
            catch (ServicoException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Anything else, such as a failed Enum.Parse, a null certificate list or a
                // repository error, is wrapped together with its stack trace.
                throw new ServicoException(string.Format("Nao foi possivel encontrar o tipo de ambiente solicitado, Erro: {0} - {1}", ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Loads the emitter by CNPJ into _emitente and fails with a ServicoException when none
        /// exists. Every entry point calls it first.
        /// </summary>
        private void ObterEmitente(string cnpj)
        {
            _emitente = _repositorioEmitente.ObterPorCNPJ(cnpj);
            if (_emitente == null)
                throw new ServicoException("Nao foi encontrado nenhum emitente com o CNPJ: " + cnpj);

            // The same fixed code for that CNPJ/system pair as in SetarDados. The host-XML parsers
            // overwrite CodIbgePrestador right after calling this method.
            if (_emitente.CNPJ.Equals("10426147000100") && _emitente.TipoSistema == EnumTipoSistema.SmarapdInfisc)
                CodIbgePrestador = "3549904";
        }


        /// <summary>
        /// Default receipt reader: the NumeroLote text of Cabecalho under the root, both without a
        /// namespace. A missing Cabecalho or NumeroLote makes the chained access throw a
        /// NullReferenceException.
        /// </summary>
        private string RecuperarNumeroRecibo(string xmlConsultaLote)
        {

            XDocument doc = XDocument.Parse(xmlConsultaLote);
            XElement root = doc.Root;
            XElement cabecalho = root.Element(XName.Get("Cabecalho", ""));

            string numeroRecibo = cabecalho.Element(XName.Get("NumeroLote", "")).Value;

            return numeroRecibo;
        }

        /// <summary>
        /// Reads Protocolo in the ABRASF nfse.xsd namespace directly under the root. Deeper or
        /// differently namespaced elements are not found.
        /// </summary>
        private string RecuperarNumeroReciboWebIss(string xmlConsultaLote)
        {
            XDocument doc = XDocument.Parse(xmlConsultaLote);
            XElement root = doc.Root;

            string numeroRecibo = root.Element(XName.Get("Protocolo", "http://www.abrasf.org.br/nfse.xsd")).Value;

            return numeroRecibo;
        }

        /// <summary>
        /// The namespace name is the literal string "NFe", so only a Protocolo element declared
        /// with exactly that namespace matches.
        /// </summary>
        private string RecuperarNumeroReciboeTransparencia(string xmlConsultaLote)
        {
            XDocument doc = XDocument.Parse(xmlConsultaLote);
            XElement root = doc.Root;

            string numeroRecibo = root.Element(XName.Get("Protocolo", "NFe")).Value;

            return numeroRecibo;
        }

        /// <summary>
        /// Matches only Protocolo in the Ginfes v03 consultation namespace, directly under the
        /// root.
        /// </summary>
        private static string RecuperarNumeroReciboGinfes(string xmlConsultaLote)
        {
            XDocument doc = XDocument.Parse(xmlConsultaLote);
            XElement root = doc.Root;

            string numeroRecibo = root.Element(XName.Get("Protocolo", "http://www.ginfes.com.br/servico_consultar_lote_rps_envio_v03.xsd")).Value;

            return numeroRecibo;
        }

        /// <summary>
        /// EDDY_DATA carries CodVerificacao without a namespace, and that value is used as the
        /// receipt number.
        /// </summary>
        private static string RecuperarNumeroReciboEddyData(string xmlConsultaLote)
        {
            XDocument doc = XDocument.Parse(xmlConsultaLote);
            XElement root = doc.Root;

            string numeroRecibo = root.Element(XName.Get("CodVerificacao")).Value;

            return numeroRecibo;
        }

        /// <summary>
        /// Same lookup as RecuperarNumeroReciboWebIss: Protocolo in the ABRASF nfse.xsd namespace.
        /// </summary>
        private static string RecuperarNumeroReciboDSFGinfes(string xmlConsultaLote)
        {
            XDocument doc = XDocument.Parse(xmlConsultaLote);
            XElement root = doc.Root;

            string numeroRecibo = root.Element(XName.Get("Protocolo", "http://www.abrasf.org.br/nfse.xsd")).Value;

            return numeroRecibo;
        }

        /// <summary>
        /// Uses the namespace without the .xsd suffix. The null-conditional access returns null
        /// instead of throwing when Protocolo is absent, and SetarDados then searches the batch
        /// with a null receipt.
        /// </summary>
        private string RecuperarNumeroReciboSaoPaulo(string xmlConsulaLote)
        {
            var ns = "http://www.abrasf.org.br/nfse";
            XDocument doc = XDocument.Parse(xmlConsulaLote);
            XElement root = doc.Root;

            XElement prestador = root.Element(XName.Get("Prestador", ns));

            string protocolo = root.Element(XName.Get("Protocolo", ns))?.Value;

            return protocolo;
        }
		
        /// <summary>
        /// Two checks: the certificate must load, and its private key must be readable. Loading
        /// failures mention the certificate name and store location.
        /// </summary>
        private void VerificaCertificado()
        {
            try
            {
                new CertificadoX509().ObterCertificadoX509(_certificado);
            }
            catch (Exception erro)
            {
                throw new ServicoException("Nao foi possivel acessar o certificadoX509 \"" + _certificado.Nome + "\" " +
                                         "em " + _certificado.TipoLocal +
                                         "\\nMy. Mensagem: " + erro.Message + " " + erro.StackTrace);
            }
            // Runs only after the load above succeeded, so a missing certificate is reported with
            // the first message, not the connection message.
            ValidarCertificadoEstaConectado();
        }

        /// <summary>
        /// Reading PrivateKey makes the framework open the private key, which throws when the key
        /// cannot be accessed by the process. The value itself is discarded.
        /// </summary>
        private void ValidarCertificadoEstaConectado()
        {
            try
            {
                X509Certificate2 x509 = new CertificadoX509().ObterCertificadoX509(_certificado);
                if (_certificado != null)
                {
                    var chave = x509.PrivateKey;
                }
            }
            catch (Exception ex)
            {
                string msgErro = "Ocorreram problemas ao acessar o certificado. Verifique se o mesmo está conectado/instalado corretamente."
                    + Environment.NewLine + ex.Message;

                // Raised as ApplicationException, not ServicoException. The outer catch of each
                // public method still turns it into an Erro result.
                throw new ApplicationException(msgErro);
            }
        }

        /// <summary>
        /// Returns a warning when the certificate expires on or before a reference day about one
        /// month ahead, or an empty string otherwise.
        /// </summary>
        private string VerificarValidadeCertificado()
        {
            try
            {
                string vencCertificado = new CertificadoX509().ObterCertificadoX509(_certificado).GetExpirationDateString();

                // The reference day is the same day of next month, capped at 28 so that every
                // month has it; December rolls into January of the next year. Example: month 5,
                // day 15 gives month 6, day 15; month 12, day 31 gives month 1, day 28 of the next
                // year.
                var dataVerificar = new DateTime(DateTime.Now.Month == 12 ? DateTime.Now.Year + 1 : DateTime.Now.Year,
                                                  (DateTime.Now.Month == 12 ? 1 : (DateTime.Now.Month + 1)),
                                                  DateTime.Now.Day > 28 ? 28 : DateTime.Now.Day).Date;

                try
                {
                    // The expiry string from GetExpirationDateString is parsed back with
                    // Convert.ToDateTime, which uses the current culture. An expiry equal to the
                    // reference day already produces the warning.
                    if (dataVerificar.Date >= Convert.ToDateTime(vencCertificado).Date)
                    {
                        return " Certificado digital vence em: " + vencCertificado;
                    }
                }
                catch (Exception) { } //Caso nao consega validar a data pula, e retorna vazio

                // Reached both when the expiry is later than the reference day and when parsing
                // failed.
                return string.Empty;
            }
            catch (Exception ex)
            {
                // Prefers the inner exception's message and uses the stack trace when there is
                // none.
                var error = ex.InnerException != null ? ex.InnerException.Message : ex.StackTrace;
                throw new ServicoException("Não foi possível verificar a validade do certificado digital. " + ex.Message + " - " + error);
            }
        }
        #endregion

        /// <summary>
        /// Queries a batch from a host-format XML that names the emitter, certificate, system,
        /// environment and credentials, instead of taking them as parameters. The protocol is the
        /// CodVerificacao of the XML. The request actually sent depends on the query object's
        /// interfaces and the emitter's system and version: a stored receipt XML for SilTecnologia,
        /// XML built from the protocol for several systems, or the host XML itself.
        /// </summary>
        public string ConsultarLoteXmlPadrao(string xml)
        {
            try
            {
                //----------- Obter Informações do Xml Host--------------
                var protocolo = ObterDadosXmlPadrao(xml);

                // verifica se o certificado é valido e consegue acessar
                VerificaCertificado();
                string mensagemValidadeCertificado = VerificarValidadeCertificado();

                // obtem a factory para instanciar o objeto de acesso ao web service da NFSe solicitada
                var consultaLote =
                    FactoryConsultaLoteNFSeXML.NewConsultaLoteXML(_emitente, (int)_tipoAmbiente, _webService.URL,
                        new CertificadoX509().ObterCertificadoX509(_certificado), _proxy);

                var xmlConsultaLote = string.Empty;
                // Simpliss query objects need the user and password taken from the Prestador
                // element of the host XML.
                if (consultaLote is IConsultaLoteXmlSimpliss)
                    ((IConsultaLoteXmlSimpliss)consultaLote).SetarDadosAcesso(Usuario, Senha);

                //----- Salvar o Xml Consultar Rps Envio quando SilTecnologia--------
                var xmlSil = consultaLote as IConsultaLoteXMLSilTecnologia;
                // SilTecnologia queries are built from the receipt XML stored on the batch, so a
                // batch without one, including a new unsaved batch, cannot be queried.
                if (xmlSil != null)
                {
                    if (string.IsNullOrEmpty(_lote.XmlReciboProtocolo))
                        throw new ServicoException(string.Format("Lote No. {0} do Recibo: {1} não possui XmlReciboProtocolo!", _lote.Id, protocolo));

                    // The host XML is replaced here by the stored receipt XML before the request
                    // is built.
                    xml = _lote.XmlReciboProtocolo;
                    xmlSil.SetarDadosAcesso(Usuario, Senha, _certificado);
                    xmlConsultaLote = xmlSil.ObterXmlConsultaRecibo(xml);
                }
                else
                {
                    switch (_emitente.TipoSistema)
                    {
                        // ISSNet builds its request from the protocol: the national-version
                        // builder for v_Nacional, and the v204 builder for every other version.
                        case EnumTipoSistema.ISSNet:
                            if (_emitente.VersaoNfse == VersaoSchemaNfse.v_Nacional)
                                xmlConsultaLote = ((IConsultaLoteXmlIssNet)consultaLote).ObterXmlConsultaLoteIssNetNacionalV101(protocolo);
                            else
                                xmlConsultaLote = ((IConsultaLoteXmlIssNet)consultaLote).ObterXmlConsultaLoteIssNetV204(protocolo);
                            break;
                        // IssIntegra also needs the prestador code read from the host XML.
                        case EnumTipoSistema.IssIntegraABRASFv204:
                            xmlConsultaLote =
                                ((IConsultaLoteXmlIssIntegra)consultaLote).ObterXmlConsultaLote(protocolo,
                                    CodIbgePrestador);
                            break;
                        // For other systems the query object's interfaces decide.
                        // IConsultaLoteXmlPadrao builds the request for WEBISS and SimplissISS and
                        // sends the host XML as is for the rest; IConsultaLoteXmlDSF converts the
                        // host XML; anything else sends the host XML unchanged.
                        default:
                            var padrao = consultaLote as IConsultaLoteXmlPadrao;
                            if (padrao != null)
                            {
                                if (_emitente.TipoSistema == EnumTipoSistema.WEBISS)
                                {
                                    // Any VersaoNfse with a non-zero numeric value selects the
                                    // WebIss batch builder. The zero-valued version uses the
                                    // situation query builder instead.
                                    if ((int)_emitente.VersaoNfse > 0)
                                        xmlConsultaLote = padrao.ObterXmlConsultaLoteWebIss(protocolo, CodIbgePrestador);
                                    else
                                        xmlConsultaLote = padrao.ObterXmlConsultaSituacaoLote(protocolo, CodIbgePrestador);
                                }
                                else
                                {
                                    if (_emitente.TipoSistema == EnumTipoSistema.SimplissISS)
                                    {
                                        xmlConsultaLote = ((IConsultaLoteXmlSimpliss)consultaLote).ObterXmlConsultaSituacaoLoteSimpliss(protocolo);
                                    }
                                    else
                                        xmlConsultaLote = xml;
                                }
                            }
                            else
                            {
                                //caso seja um objeto de duas dsf
                                var dsf = consultaLote as IConsultaLoteXmlDSF;
                                if (dsf != null)
                                {
                                    // DSF version v02 uses the ABRASF v204 conversion, and every
                                    // other version uses the older DSF conversion.
                                    if (_emitente.VersaoNfse == VersaoSchemaNfse.v02)
                                        xmlConsultaLote = dsf.ObterXmlConsultaLoteDSFAbrasfV204(xml);
                                    else
                                        xmlConsultaLote = dsf.ObterXmlConsultaLoteDSF(xml);
                                }
                                else
                                    xmlConsultaLote = xml;
                            }
                            break;
                    }
                }

                // Runs after the switch, so for query objects that implement
                // IConsultaLoteXmlPublica this request replaces whatever was built above.
                var consPublica = consultaLote as IConsultaLoteXmlPublica;
                if (consPublica != null)
                {
                    xmlConsultaLote = consPublica.ObterXmlConsultaLote(protocolo);
                }
                // faz a consulta do lote
                RetornoConsultaLoteNFSe retorno = null;

                #region faz consulta do lote

                try
                {
                    // Every path ends up calling the same ConsultarLoteXML with the prepared
                    // request.
                    retorno = consultaLote.ConsultarLoteXML(xmlConsultaLote);
                }
                catch (Exception ex)
                {
                    //retorna o erro caso ocorra algum problema durante o processo de envio para o WebService
                    throw new ServicoException("Nao foi possivel consultar o Lote (Xml Padrão Host). Mensagem: " + ex.Message);
                }
                #endregion

                var numeroRecibo = string.Empty;

                // A processed batch is updated by a system-specific path, then marked Processado
                // and saved.
                if (retorno.Situacao == RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComSucesso)
                {
                    try
                    {
                        // atualizar as nfse que fazem parte do lote
                        var atualizaLoteNfse = FactoryAtualizaLoteNFSe.NewAtualizaLoteNFSe(_emitente.TipoSistema);
                        // Systems not named in any case reach the status change and save without
                        // any updater call.
                        switch (_emitente.TipoSistema)
                        {
                            case EnumTipoSistema.Viana:
                            case EnumTipoSistema.SmarapdComCidop:
                            case EnumTipoSistema.SMARAPD:
                            case EnumTipoSistema.ISSNetOnline:
                            case EnumTipoSistema.EDDY_DATA:
                            case EnumTipoSistema.SaoPaulo:
                            case EnumTipoSistema.SilTecnologia:
                            case EnumTipoSistema.SimplissISSWeb:
                            case EnumTipoSistema.PublicaPascoal:
                            case EnumTipoSistema.DSFGinfes:
                            case EnumTipoSistema.eTransparencia:
                            case EnumTipoSistema.Siappa:
                            case EnumTipoSistema.Siam:
                                atualizaLoteNfse.RealizaAtualizacaoLote(_lote, retorno);
                                break;
                            // SMARAPDv203 needs the DSF v204 update entry point only for version
                            // v02.
                            case EnumTipoSistema.SMARAPDv203:
                                if (_emitente.VersaoNfse == VersaoSchemaNfse.v02)
                                    ((IAtualizaNotaRpsDSF)atualizaLoteNfse)
                                        .RealizaAtualizacaoLoteDSFV204(_lote, retorno);
                                else
                                    atualizaLoteNfse.RealizaAtualizacaoLote(_lote, retorno);
                                break;
                            // For WEBISS, one fixed prestador code selects a dedicated updater
                            // interface. Any other code uses the generic update.
                            case EnumTipoSistema.WEBISS:
                                if (CodIbgePrestador.Equals("3170107"))
                                    ((IAtualizaLoteNFSeWebIssUberaba)atualizaLoteNfse).RealizaAtualizacaoLoteWebIssUberaba(_lote, retorno);
                                else
                                    atualizaLoteNfse.RealizaAtualizacaoLote(_lote, retorno);
                                break;
                            case EnumTipoSistema.SmarapdInfisc:
                                ((IAtualizaLoteNFSeDSFGinfes)atualizaLoteNfse)
                                    .RealizaAtualizacaoLoteDSFGinfes(_lote, retorno);
                                break;
                            // The ISSNet updater is chosen by schema version in
                            // AtualizarLoteIssNetGeral.
                            case EnumTipoSistema.ISSNet:
                                AtualizarLoteIssNetGeral(_lote, retorno, atualizaLoteNfse);
                                break;
                            // The IssIntegra updater receives the environment before updating.
                            case EnumTipoSistema.IssIntegraABRASFv204:
                                ((IAtualizaLoteNFSeIssIntegra)atualizaLoteNfse).SetarTipoAmbiente((int)_tipoAmbiente);
                                atualizaLoteNfse.RealizaAtualizacaoLote(_lote, retorno);
                                break;
                            // For SilTecnologiaNovo v2_03 the service notes come from a separate
                            // RPS query. Its out parameter replaces retorno, so the message
                            // returned below comes from that second query.
                            case EnumTipoSistema.SilTecnologiaNovo:
                                if (_emitente.VersaoNfse == VersaoSchemaNfse.v2_03)
                                {
                                    //Nova consulta NFSe por RPS
                                    ConsultarNFSeRpsEnvioSilTecnologiaNovo(_lote, out retorno, protocolo, atualizaLoteNfse, consultaLote);
                                }
                                else
                                    atualizaLoteNfse.RealizaAtualizacaoLote(_lote, retorno);
                                break;
                            case EnumTipoSistema.SimplissISS:
                                ((IAtualizaLoteNFSeSimpliss)atualizaLoteNfse).RealizaAtualizacaoLoteSimpliss(_lote, retorno);
                                break;
                        }


                        // Set and saved after whichever path ran above, including the
                        // SilTecnologiaNovo path whose replaced retorno may not be a success.
                        _lote.StatusLote = StatusLote.Processado;

                        _repositorioLote.Salvar(_lote);
                    }
                    catch (Exception ex)
                    {
                        throw new ServicoException("Nao foi possivel atualizar o Lote. Mensagem: " + ex.Message);
                    }
                }
                else
                {
                    // The same two-way mapping as ConsultarLote, unsaved, with the protocol echoed
                    // back as the receipt.
                    _lote.StatusLote = retorno.Situacao == RetornoConsultaLoteNFSe.SituacaoLote.ComErro ? StatusLote.Erro : StatusLote.AguardandoProcessamento;

                    var resultSit = new ResultConsultaLoteNFSe(StatusConsulta.Ok, protocolo, retorno.MensagemRetorno, _lote)
                    {
                        mensagemValidadeCertificado = mensagemValidadeCertificado
                    };
                    return resultSit.ToString();
                }

                var result = new ResultConsultaLoteNFSe(StatusConsulta.Ok, protocolo, retorno.MensagemRetorno, _lote)
                {
                    mensagemValidadeCertificado = mensagemValidadeCertificado
                };
                return result.ToString();
            }
            catch (Exception ex)
            {
                var result = new ResultConsultaLoteNFSe(StatusConsulta.Erro, null, ex.Message, _lote);
                return result.ToString();
            }
        }

        /// <summary>
        /// Queries the processing situation of a batch from a host-format XML. It follows
        /// ConsultarLoteXmlPadrao, but the endpoint is resolved for the situation service type, the
        /// request is always built from the protocol and CodIbgePrestador, and only the generic
        /// updater runs on success.
        /// </summary>
        public string ConsultarSituacaoLoteXmlPadrao(string xml)
        {
            try
            {
                //----------- Obter Informações do Xml Host--------------
                var protocolo = ObterDadosSituacaoLoteXmlPadrao(xml);

                // verifica se o certificado é valido e consegue acessar
                VerificaCertificado();
                string mensagemValidadeCertificado = VerificarValidadeCertificado();

                // obtem a factory para instanciar o objeto de acesso ao web service da NFSe solicitada
                var consultaLote =
                    FactoryConsultaLoteNFSeXML.NewConsultaLoteXML(_emitente, (int)_tipoAmbiente, _webService.URL,
                        new CertificadoX509().ObterCertificadoX509(_certificado), _proxy);

                var xmlConsultaLote = string.Empty;
                // Only IssIntegraABRASFv204 uses its own builder. Every other system's query
                // object must implement IConsultaLoteXmlPadrao; otherwise the cast throws and the
                // call returns an Erro result.
                if (_emitente.TipoSistema == EnumTipoSistema.IssIntegraABRASFv204)
                    xmlConsultaLote = ((IConsultaLoteXmlIssIntegra)consultaLote).ObterXmlConsultaSituacaoLote(protocolo, CodIbgePrestador);
                else
                    xmlConsultaLote = ((IConsultaLoteXmlPadrao)consultaLote).ObterXmlConsultaSituacaoLote(protocolo, CodIbgePrestador);
                
                // faz a consulta do lote
                RetornoConsultaLoteNFSe retorno = null;

                #region faz consulta do lote

                try
                {

                    // The request is sent through the same interface that built it.
                    if (_emitente.TipoSistema == EnumTipoSistema.IssIntegraABRASFv204)
                        retorno = ((IConsultaLoteXmlIssIntegra)consultaLote).ConsultarSituacaoLote(xmlConsultaLote);
                    else
                        retorno = ((IConsultaLoteXmlPadrao)consultaLote).ConsultarSituacaoLote(xmlConsultaLote);
                }
                catch (Exception ex)
                {
                    //retorna o erro caso ocorra algum problema durante o processo de envio para o WebService
                    throw new ServicoException("Não foi possível consultar Situação do Lote (Xml Unificado Host). Mensagem: " + ex.Message);
                }
                #endregion

                ResultConsultaLoteNFSe result = null;
                if (retorno.Situacao == RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComSucesso)
                {
                    try
                    {
                        // atualizar as nfse que fazem parte do lote
                        var atualizaLoteNfse = FactoryAtualizaLoteNFSe.NewAtualizaLoteNFSe(_emitente.TipoSistema);
                        atualizaLoteNfse.RealizaAtualizacaoLote(_lote, retorno);
                        _lote.StatusLote = StatusLote.Processado;
                        // A web service whose Id is 0 is detached from the batch before saving, so
                        // the repository is not given an endpoint reference without an Id.
                        if (_lote.WebService != null)
                        {
                            if (_lote.WebService.Id == 0)
                                _lote.WebService = null;
                        }
                        _repositorioLote.Salvar(_lote);
                        result = new ResultConsultaLoteNFSe(StatusConsulta.Ok, protocolo, retorno.MensagemRetorno, _lote)
                        {
                            mensagemValidadeCertificado = mensagemValidadeCertificado
                        };
                    }
                    catch (Exception ex)
                    {
                        throw new ServicoException("Nao foi possivel atualizar o Lote. Mensagem: " + ex.Message);
                    }
                }
                else
                {
                    _lote.StatusLote = retorno.Situacao == RetornoConsultaLoteNFSe.SituacaoLote.ComErro ? StatusLote.Erro : StatusLote.AguardandoProcessamento;

                    result = new ResultConsultaLoteNFSe(StatusConsulta.Ok, protocolo, retorno.MensagemRetorno, _lote)
                    {
                        mensagemValidadeCertificado = mensagemValidadeCertificado
                    };
                }
                // Both branches assign result, so it is never null at this point.
                return result.ToString();
            }
            catch (Exception ex)
            {
                var result = new ResultConsultaLoteNFSe(StatusConsulta.Erro, null, ex.Message, _lote);
                return result.ToString();
            }
        }

        /// <summary>
        /// Parses the host-format XML for batch consultation. It expects, in the host namespace, an
        /// identification element and a ConsultarNfseRpsEnvio element under the root, the latter
        /// containing Prestador and IdentificacaoRps. It then loads the emitter, credentials,
        /// environment and prestador code, calls SetarDados with the CodVerificacao as the receipt,
        /// and returns that code.
        /// </summary>
        private string ObterDadosXmlPadrao(string xml)
        {
            try
            {

                string urlHost = "http://www.ixvinia.com.br/HostNFe";

                XDocument doc = XDocument.Parse(xml);
                XElement root = doc.Root;

                XElement identificacao = root.Element(XName.Get("Ixvinia_Identificacao", urlHost));
                XElement consultarlote = root.Element(XName.Get("ConsultarNfseRpsEnvio", urlHost));
                // Missing elements are reported with the whole XML in the message.
                if (consultarlote == null)
                    throw new ServicoException("Não encontrado elemento ConsultarNfseRpsEnvio: " + xml);

                XElement identificacaoRps = consultarlote.Element(XName.Get("IdentificacaoRps", urlHost));
                XElement prestador = consultarlote.Element(XName.Get("Prestador", urlHost));
                if (prestador == null)
                    throw new ServicoException("Não encontrado elemento Prestador: " + xml);

                var cnpjEmitente = identificacao.Element(XName.Get("Ixvinia_CNPJEmitente", urlHost))?.Value;
                var nomeCertificado = identificacao.Element(XName.Get("Ixvinia_Certificado", urlHost))?.Value;
                var ixviniaTipoSistema = identificacao.Element(XName.Get("Ixvinia_TipoSistema", urlHost));
                // The system name is matched ignoring case. A missing Ixvinia_TipoSistema element
                // passes null to Enum.Parse, which throws.
                EnumTipoSistema tipoSistema = (EnumTipoSistema)Enum.Parse(typeof(EnumTipoSistema), ixviniaTipoSistema?.Value, true);

                // obtem o emitente baseado no cnpj informado
                ObterEmitente(cnpjEmitente);
                _emitente.TipoSistema = tipoSistema;

                Usuario = prestador.Element(XName.Get("Ixvinia_UsuarioAcesso", urlHost))?.Value;
                Senha = prestador.Element(XName.Get("Ixvinia_SenhaAcesso", urlHost))?.Value;
                CpfPrestador = prestador.Element(XName.Get("Ixvinia_CpfPrestador", urlHost))?.Value;
                // This replaces any code ObterEmitente set for the fixed CNPJ; a missing element
                // leaves it null.
                CodIbgePrestador = identificacao.Element(XName.Get("Ixvinia_IbgePrestador", urlHost))?.Value;

                var ixviniaAmbiente = identificacao.Element(XName.Get("Ixvinia_Ambiente", urlHost));
                // Without an environment element, the default TipoAmbiente value (numeric zero) is
                // used.
                if (ixviniaAmbiente != null)
                    _tipoAmbiente = (TipoAmbiente)Enum.Parse(typeof(TipoAmbiente), ixviniaAmbiente.Value);
                else
                    _tipoAmbiente = default(TipoAmbiente);

                // For SilTecnologiaNovo in homologation, fixed credentials replace those read from
                // the XML.
                if (_emitente.TipoSistema == EnumTipoSistema.SilTecnologiaNovo && _tipoAmbiente == TipoAmbiente.Homologacao)
                {
                    Usuario = "55555555555";
                    Senha = "<senha-homologacao>";
                }

                // Checked only after the emitter and credentials have already been loaded into the
                // fields.
                if (identificacaoRps == null)
                    throw new ServicoException("Não encontrado elemento para identificação do Rps: " + xml);

                string protocolo = identificacaoRps.Element(XName.Get("CodVerificacao", urlHost))?.Value;

                //Setar Informações após obter todas as informações necessárias.
                SetarDados(nomeCertificado, (int)_tipoAmbiente, protocolo);
                return protocolo;
            }
            catch (Exception ex)
            {
                // Rethrows into the public method's outer catch, which builds the Erro result.
                throw ex;
            }
        }

        /// <summary>
        /// Host-XML parser for situation queries. It differs from ObterDadosXmlPadrao in the
        /// ConsultarSituacaoLoteRpsEnvio element, in checking IdentificacaoRps before anything is
        /// loaded, in having no SilTecnologia credential override, and in resolving the endpoint
        /// through SetarDadosSituacaoLote.
        /// </summary>
        private string ObterDadosSituacaoLoteXmlPadrao(string xml)
        {
            try
            {

                string urlHost = "http://www.ixvinia.com.br/HostNFe";

                XDocument doc = XDocument.Parse(xml);
                XElement root = doc.Root;

                XElement identificacao = root.Element(XName.Get("Ixvinia_Identificacao", urlHost));
                XElement consultarSituacao = root.Element(XName.Get("ConsultarSituacaoLoteRpsEnvio", urlHost));
                if (consultarSituacao == null)
                    throw new ServicoException("Não encontrado elemento ConsultarSituacaoLoteRpsEnvio: " + xml);

                XElement prestador = consultarSituacao.Element(XName.Get("Prestador", urlHost));
                if (prestador == null)
                    throw new ServicoException("Não encontrado elemento Prestador: " + xml);

                XElement identificacaoRps = consultarSituacao.Element(XName.Get("IdentificacaoRps", urlHost));
                if (identificacaoRps == null)
                    throw new ServicoException("Não encontrado elemento Identificacao: " + xml);

                var cnpjEmitente = identificacao.Element(XName.Get("Ixvinia_CNPJEmitente", urlHost))?.Value;
                var nomeCertificado = identificacao.Element(XName.Get("Ixvinia_Certificado", urlHost))?.Value;
                var ixviniaTipoSistema = identificacao.Element(XName.Get("Ixvinia_TipoSistema", urlHost));
                EnumTipoSistema tipoSistema = (EnumTipoSistema)Enum.Parse(typeof(EnumTipoSistema), ixviniaTipoSistema?.Value, true);

                // obtem o emitente baseado no cnpj informado
                ObterEmitente(cnpjEmitente);
                _emitente.TipoSistema = tipoSistema;

                Usuario = prestador.Element(XName.Get("Ixvinia_UsuarioAcesso", urlHost))?.Value;
                Senha = prestador.Element(XName.Get("Ixvinia_SenhaAcesso", urlHost))?.Value;
                CpfPrestador = prestador.Element(XName.Get("Ixvinia_CpfPrestador", urlHost))?.Value;
                CodIbgePrestador = identificacao.Element(XName.Get("Ixvinia_IbgePrestador", urlHost))?.Value;

                var ixviniaAmbiente = identificacao.Element(XName.Get("Ixvinia_Ambiente", urlHost));
                if (ixviniaAmbiente != null)
                    _tipoAmbiente = (TipoAmbiente)Enum.Parse(typeof(TipoAmbiente), ixviniaAmbiente.Value);
                else
                    _tipoAmbiente = default(TipoAmbiente);

                string protocolo = identificacaoRps.Element(XName.Get("CodVerificacao", urlHost))?.Value;

                //Setar Informações após obter todas as informações necessárias.
                SetarDadosSituacaoLote(nomeCertificado, _tipoAmbiente, protocolo, TipoWebServiceNFSe.CONSULTAR_SITUACAO_LOTE_RPS_ENVIO);
                return protocolo;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Runs SetarDados in full, then resolves the endpoint again for the given service type and
        /// stores it on the batch. Inside this method the parameter _tipoAmbiente shadows the field
        /// of the same name; the caller passes the field's value, so both are equal.
        /// </summary>
        private void SetarDadosSituacaoLote(string _nomeCertificado, TipoAmbiente _tipoAmbiente, string _numeroRecibo, TipoWebServiceNFSe tipoWebServiceNFSe)
        {
            // SetarDados still supplies the certificate and the batch. The endpoint it resolved is
            // replaced below, and it throws when no batch-consultation endpoint exists even if a
            // situation endpoint does.
            SetarDados(_nomeCertificado, (int)_tipoAmbiente, _numeroRecibo);

            WebServiceNFSeXml webController = null;
            if (!string.IsNullOrEmpty(CodIbgePrestador))
            {
                var versaoSchema = _emitente.GetVersaoSchemaNFSe();
                // Unlike SetarDados, there is no IssIntegra special case: the requested service
                // type is used for both the exact lookup and the fallback list.
                webController = _repositorioWebServiceXml.ObterWebService(_tipoAmbiente, _emitente.TipoSistema, tipoWebServiceNFSe, CodIbgePrestador, versaoSchema);
                if (webController == null)
                {
                    IList<WebServiceNFSeXml> listaXml = _repositorioWebServiceXml.ObterListaWebService(_tipoAmbiente, _emitente.TipoSistema, tipoWebServiceNFSe);
                    if (listaXml != null && listaXml.Count > 0)
                        webController = listaXml[0];
                }
            }
            if (webController != null)
                _webService = new WebServiceNFSe()
                {
                    Id = webController.Id,
                    TipoAmbiente = webController.TipoAmbiente,
                    TipoWebService = webController.TipoWebService,
                    TipoSistema = webController.TipoSistema,
                    URL = webController.URLWebService,
                    Versao = webController.Versao
                };
            else
                _webService = _repositorioWebService.ObterPorTipo(_emitente.TipoSistema, _tipoAmbiente,
                    tipoWebServiceNFSe);

            if (_webService == null)
            {
                var sb = new StringBuilder();
                sb.AppendLine("Não foi possível encontrar o webservice de envio com os dados informados: ");
                sb.AppendLine(string.Format("Tipo de Sistema: {0}, Ambiente: {1}, Tipo WebService: ConsultaProtocolo",
                    _emitente.TipoSistema, _tipoAmbiente));
                sb.AppendLine("Verifique os endereços cadastrados no banco de dados(WebService) e o tipo de ambiente informado.");
                throw new ServicoException(sb.ToString());
            }

            // Assigned to the batch, whether it was loaded or newly built, so a later save
            // references the situation endpoint.
            _lote.WebService = _webService;
        }

        /// <summary>
        /// Builds a ConsultarNfseRpsEnvio request for SilTecnologiaNovo from the batch XML stored
        /// when the batch was generated, sends it, and returns the answer through retorno. When the
        /// answer is not a success, the batch status is set with the usual two-way mapping.
        /// </summary>
        private void ConsultarNFSeRpsEnvioSilTecnologiaNovo(LoteNFSe lote, out RetornoConsultaLoteNFSe retorno,
            string numRecibo, IAtualizaLoteNFSe atualizacaoLoteNFse, IConsultaLoteXML consultaLote)
        {
            try
            {
                XDocument doc = XDocument.Parse(lote.XmlLoteGerado);
                XElement root = doc.Root;

                // All names are matched without a namespace, and Element returns only the first
                // match, so only the first Rps of the list is used. Any missing step makes a later
                // access throw, which is wrapped below.
                XElement loteRps = root.Element(XName.Get("LoteRps"));
                XElement listaRps = loteRps.Element(XName.Get("ListaRps"));
                XElement rps = listaRps.Element(XName.Get("Rps"));

                XElement InfDeclaracaoPrestacaoServico = rps.Element(XName.Get("InfDeclaracaoPrestacaoServico"));
                XElement rpsInsideRpsElement = InfDeclaracaoPrestacaoServico.Element(XName.Get("Rps"));
                XElement identificacaoRps = rpsInsideRpsElement.Element(XName.Get("IdentificacaoRps"));
                XElement prestador = InfDeclaracaoPrestacaoServico.Element(XName.Get("Prestador"));

                // The XElement copy constructor clones IdentificacaoRps and Prestador, so the
                // stored batch XML is not modified.
                XElement consultarNfseRpsElement = new XElement("ConsultarNfseRpsEnvio");
                consultarNfseRpsElement.Add(new XElement(identificacaoRps));
                consultarNfseRpsElement.Add(new XElement(prestador));

                // The caller only reaches this method for SilTecnologiaNovo, and the cast assumes
                // the query object implements IConsultaLoteXMLSilTecnologia.
                retorno = ((IConsultaLoteXMLSilTecnologia)consultaLote).ConsultarNFSeRpsSilTecnologia(consultarNfseRpsElement.ToString());
                if (retorno.Situacao == RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComSucesso)
                {
                }
                else
                {
                    _lote.StatusLote = retorno.Situacao == RetornoConsultaLoteNFSe.SituacaoLote.ComErro ? StatusLote.Erro : StatusLote.AguardandoProcessamento;

                    var resultSit = new ResultConsultaLoteNFSe(StatusConsulta.Ok, numRecibo, retorno.MensagemRetorno, lote);
                }
            }
            catch (Exception ex)
            {
                // Wrapped as a plain Exception. The caller's update catch turns it into a
                // ServicoException about updating the batch.
                throw new Exception("Erro ao obter xml consulta NFSe Por RPS de SilTecnologia, Versão 2.03: " + ex.Message);
            }
        }

        /// <summary>
        /// Chooses the ISSNet update entry point by emitter schema version: v01, v2_02 and v2_03
        /// share the base one, v02 uses V204, and v_Nacional uses the national one. Any other
        /// version performs no update.
        /// </summary>
        private void AtualizarLoteIssNetGeral(LoteNFSe _lote, RetornoConsultaLoteNFSe retorno, IAtualizaLoteNFSe atualizacaoLoteNFSe)
        {
            var iissNet = atualizacaoLoteNFSe as IAtualizaLoteNFSeIssNet;
            switch (_emitente.VersaoNfse)
            {
                case VersaoSchemaNfse.v01:
                case VersaoSchemaNfse.v2_03:
                case VersaoSchemaNfse.v2_02:
                    iissNet.RealizaAtualizacaoLoteIssNet(_lote, retorno);
                    break;
                case VersaoSchemaNfse.v02:
                    iissNet.RealizaAtualizacaoLoteIssNetV204(_lote, retorno);
                    break;
                case VersaoSchemaNfse.v_Nacional:
                    iissNet.RealizaAtualizacaoLoteIssNetNacional(_lote, retorno);
                    break;
            }
        }
    }
}
