/*
 * Queries a municipal electronic service-invoice (NFS-e) web service for the result of a
 * previously submitted RPS batch, and can also ask only for the batch's processing status.
 * ConsultarLoteXML switches on the emitter's TipoSistema to pick a transport (generated SOAP
 * clients, CallAbrasfV204 helpers or the Simpliss service), and each transport leaves the raw
 * reply in _xmlRetornoConsulta or in a typed response field. A matching Obter... parser then turns
 * that reply into a RetornoConsultaLoteNFSe, collecting CompNfse XML on success and concatenated
 * code/message/correction text on failure. The public Obter...Xml builders produce request bodies
 * and, in some cases, also store the protocol in _numeroRecibo and the IBGE code in
 * _codIbgePrestador, so they must run before the matching query method that reads those fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

using MelleVik.Aplicacao.NFSe.AbrasfJoseense.Homologacao;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Tools;

using tc = MelleVik.Aplicacao.NFSe.WSSimpliss;


namespace MelleVik.Aplicacao.NFSe.Abrasf
{
    public class ConsultaLoteAbrasf : IConsultaLoteXML, IConsultaLoteXmlPadrao, IConsultaLoteXmlIssNet, IConsultaLoteXmlSimpliss
    {
        /// <summary>
        /// Compared only with (int)TipoAmbiente.Homologacao; every other value sends the query to
        /// the production client classes.
        /// </summary>
        private readonly int _tipoAmbiente;
        private readonly string _urlWebService;
        private readonly X509Certificate2 _certificateX509;
        private readonly ConfiguracaoProxy _configProxy;
        private readonly Emitente _emitente;
        /// <summary>
        /// Protocol of the batch being queried. Only ObterXmlConsultaSituacaoLoteSimpliss and
        /// ObterXmlConsultaSituacaoLoteWebIssUberaba set it; the Simpliss second step and
        /// MensagemXmlConsultaSituacao read it back.
        /// </summary>
        private string _numeroRecibo;
        /// <summary>
        /// Typed request and response pair for the DSFGinfes path: the Envio field is filled by
        /// deserialising the caller's XML, the Resposta field by the SOAP call, and
        /// ObterRetornoConsultaLoteRpsDSFGinfes reads the Resposta field of the matching
        /// environment.
        /// </summary>
        private ConsultarLoteRpsConsultarLoteRpsEnvio ConsultarLoteRpsEnvioHomo;
        private ConsultarLoteRpsResponseConsultarLoteRpsResposta RespostaLoteRpsEnvioHomo;
        private AbrasfJoseense.Producao.ConsultarLoteRpsConsultarLoteRpsEnvio ConsultarLoteRpsEnvioProd;
        private AbrasfJoseense.Producao.ConsultarLoteRpsResponseConsultarLoteRpsResposta RespostaLoteRpsEnvioProd;
        /// <summary>
        /// Raw reply XML shared between each sending method and the parser called right after it;
        /// every call overwrites it, so a parser must run before the next query.
        /// </summary>
        private string _xmlRetornoConsulta;
        /// <summary>
        /// Chooses the branch in ConsultarSituacaoLote; it is set by ObterXmlConsultaLoteWebIss and
        /// ObterXmlConsultaSituacaoLote, and stays as the constructor value until one of them runs.
        /// </summary>
        private string _codIbgePrestador = String.Empty;

        /// <summary>
        /// Access pair sent as P1/P2 with every Simpliss call; SetarDadosAcesso sets it and nothing
        /// else does.
        /// </summary>
        private string _usuarioAcesso;
        private string _senhaAcesso;

        /// <summary>
        /// Stores the connection settings for every later call. The certificate is attached to each
        /// SOAP client and the proxy configuration may be null, in which case no proxy is set on
        /// the clients.
        /// </summary>
        public ConsultaLoteAbrasf(Emitente emitente, int tipoAmbiente, string urlWebService, X509Certificate2 certificado, ConfiguracaoProxy configProxy)
        {
            _tipoAmbiente = tipoAmbiente;
            _urlWebService = urlWebService;
            _certificateX509 = certificado;
            _configProxy = configProxy;
            _emitente = emitente;
            _numeroRecibo = String.Empty;
        }

        /// <summary>
        /// Entry point for the full batch query. Each case pairs one sending method with the parser
        /// that reads what that sender stored, so the two calls must stay in this order. A
        /// TipoSistema value with no case leaves retorno null, and any exception, including those
        /// already wrapped by the senders, is wrapped again with its message and stack trace.
        /// </summary>
        public RetornoConsultaLoteNFSe ConsultarLoteXML(string xmlConsultaLote)
        {
            try
            {
                RetornoConsultaLoteNFSe retorno = null;
                string xmlCabecalho = String.Empty;
                switch (_emitente.TipoSistema)
                {
                    case EnumTipoSistema.Ipm:
                    case EnumTipoSistema.Abrasf202:
                    case EnumTipoSistema.Abrasf203:
                    case EnumTipoSistema.Abrasf204:
                    case EnumTipoSistema.Abaco:
                    case EnumTipoSistema.ABRASF:
                    case EnumTipoSistema.ABRASFV2:
                    case EnumTipoSistema.CDATAV2:
                    case EnumTipoSistema.NotaBlu:
                    case EnumTipoSistema.WebFisco:
                    case EnumTipoSistema.Betha:
                    case EnumTipoSistema.Thema:
                    case EnumTipoSistema.Infisc:
                    case EnumTipoSistema.Itibia:
                    case EnumTipoSistema.Equiplano:
                    case EnumTipoSistema.Gissonline:
                    case EnumTipoSistema.Agili:
                    case EnumTipoSistema.e_TecnoNFSe:
                    case EnumTipoSistema.Governa://1.0
                    case EnumTipoSistema.ISSDataWeb://1.0
                    case EnumTipoSistema.OrdemTecnologia://1.0
                    case EnumTipoSistema.Riosoft://1.0
                    case EnumTipoSistema.Sistemas4R: //1.0)
                        // Standard ABRASF header for the ConsultaRps operation; the cases listed
                        // above share one v2.02 client and one parser.
                        xmlCabecalho = new CabecalhoAbrasf(TipoWebServiceAbrasf.ConsultaRps).MensagemXml();
                        ConsultaLoteWebService(xmlCabecalho, xmlConsultaLote);
                        retorno = ObterRetornoConsultaLoteRps();
                        break;

                    case EnumTipoSistema.Joinville:
                        // Joinville passes its schema version to the header builder and, inside
                        // ConsultaLoteWebService, gets its own security-protocol choice.
                        xmlCabecalho = new CabecalhoAbrasf(TipoWebServiceAbrasf.ConsultaRps).MensagemXml((int)_emitente.VersaoNfse);
                        ConsultaLoteWebService(xmlCabecalho, xmlConsultaLote);
                        retorno = ObterRetornoConsultaLoteRps();
                        break;                   
                    // DSFGinfes goes through typed SOAP objects rather than strings, so it has its
                    // own sender and parser.
                    case EnumTipoSistema.DSFGinfes:
                        xmlCabecalho = new CabecalhoAbrasf(TipoWebServiceAbrasf.ConsultaRps).MensagemXml();
                        ConsultaLoteWebServiceDSFGinfes(xmlCabecalho, xmlConsultaLote);
                        retorno = ObterRetornoConsultaLoteRpsDSFGinfes();
                        break;
                    case EnumTipoSistema.IssNet:
                        // IssNet version v101 uses the national DPS layout (ConsultarLoteDps);
                        // every other IssNet version uses the ABRASF 2.04 ConsultarLoteRps call.
                        if (_emitente.VersaoNfse == VersaoSchemaNfse.v101)
                        {
                            ConsultaLoteWebServicesIssNetNacionalV101(xmlConsultaLote);
                            retorno = ObterRetornoConsultaLoteDpsIssNet();
                        }
                        else
                        {
                            ConsultaLoteWebServiceIssNetV204(xmlConsultaLote);
                            retorno = ObterRetornoConsultaLoteRpsIssNetV204();
                        }                        
                        break;
                    case EnumTipoSistema.Simpliss:
                        //Primeiramente consulto o staus do lote na prefeitura e, se estiver pronto, 
                        //consulto as notas do lote.
                        ConsultarSituacaoLoteSimpliss(xmlConsultaLote);
                        retorno = ObterRetornoConsultaSituacaoLoteSimpliss();
                        // The Simpliss status query alone does not return notes. Only when the
                        // parsed status is ProcessadoComSucesso is the lot query sent, built from
                        // _numeroRecibo, which ObterXmlConsultaSituacaoLoteSimpliss stored when
                        // the caller's status XML was built; any other status is returned as the
                        // final answer.
                        if (retorno.Situacao == RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComSucesso)
                        {
                            xmlConsultaLote = ObterXmlConsultaLoteSimpliss(_numeroRecibo);
                            ConsultaLoteSimpliss(xmlConsultaLote);
                            retorno = ObterRetornoConsultaLoteSimpliss();
                        }
                        break;                    
                }
                return retorno;
            }
            catch (Exception ex)
            {
                // ApplicationException keeps only the text of the inner exception, with the stack
                // trace appended to the message rather than as an InnerException.
                throw new ApplicationException("Ocorreram problemas ao consultar o lote rps. " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sends ConsultarLoteRps through the WSUberaba client of the current environment and
        /// stores the reply string in _xmlRetornoConsulta without parsing it. The proxy and
        /// certificate set-up is the same as in the other SOAP senders of this class.
        /// </summary>
        public void ConsultarLoteWebIssUberaba(string xmlCabecalho, string xmlConsulta)
        {
            try
            {

                // ServicePointManager.SecurityProtocol is process-wide, so the value chosen here
                // stays in force for any later HTTPS call in the same process until another method
                // sets it again.
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(_emitente, _emitente.TipoSistema);
                
                // The homologation and production clients are separate generated classes, so the
                // whole set-up block is duplicated for each.
                if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
                {
                    using (WSUberabaHomologacao.NfseServices ws = new WSUberabaHomologacao.NfseServices())
                    {
                        ws.Url = _urlWebService;
                        // A proxy is used only when a configuration exists and UsaProxy is true;
                        // otherwise the client keeps its default proxy behaviour.
                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            NetworkCredential AccountIdentity = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                            // With UsaPorta the proxy is host plus PortaProxy; otherwise the
                            // address is used with the bypass-on-local flag set to true.
                            IWebProxy proxy = _configProxy.UsaPorta
                                                  ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                                                  : new WebProxy(_configProxy.Endereco.Trim(), true);

                            // Credentials are attached only when authentication is required and
                            // the user name has a non-blank character, so a blank user sends an
                            // unauthenticated proxy request even when RequerAutenticacao is set.
                            if (_configProxy.RequerAutenticacao)
                            {
                                if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = AccountIdentity;
                            }

                            ws.Proxy = proxy;
                        }
                        // The client certificate is added on every call, because each call creates
                        // a new client instance.
                        ws.ClientCertificates.Add(_certificateX509);

                        _xmlRetornoConsulta = ws.ConsultarLoteRps(xmlCabecalho, xmlConsulta);
                    }
                }
                else
                {
                    using (WSUberabaProducao.NfseServices ws = new WSUberabaProducao.NfseServices())
                    {
                        ws.Url = _urlWebService;

                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            NetworkCredential AccountIdentity = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                            IWebProxy proxy = _configProxy.UsaPorta
                                                  ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                                                  : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                            {
                                if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = AccountIdentity;
                            }

                            ws.Proxy = proxy;
                        }
                        ws.ClientCertificates.Add(_certificateX509);

                        _xmlRetornoConsulta = ws.ConsultarLoteRps(xmlCabecalho, xmlConsulta);
                    }
                }
            }
            catch (Exception ex)
            {

                // A fault whose text contains the not-yet-processed phrase is rethrown with its
                // original message, skipping TratarExcecoes, so callers can match that phrase and
                // retry later.
                if (ex.Message.Contains("Lote de RPS ainda não processado"))
                    throw new ApplicationException(ex.Message);

                // Every other failure is turned into text by TratarMensagensErro and rethrown as
                // ApplicationException, which drops the original exception type.
                var msgErro = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(msgErro);
            }
        }

        /// <summary>
        /// Sender used by the generic ABRASF cases and by Joinville: posts header plus body to the
        /// v2.02 ConsultarLoteRps operation and leaves the reply in _xmlRetornoConsulta for
        /// ObterRetornoConsultaLoteRps.
        /// </summary>
        private void ConsultaLoteWebService(string xmlCabecalho, string xmlConsultaLote)
        {
            try
            {
                // No emitter is passed; Joinville selects its own protocol setting and every other
                // caller reaching this method selects the one registered for Ipm.
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null,
                                                                                                    _emitente.TipoSistema == EnumTipoSistema.Joinville ? EnumTipoSistema.Joinville : EnumTipoSistema.Ipm);
                if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
                {
                    using (AbrasfV202.homologacao.NfseWSService ws = new AbrasfV202.homologacao.NfseWSService())
                    {
                        ws.Url = _urlWebService;
                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            NetworkCredential AccountIdentity = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                            IWebProxy proxy = _configProxy.UsaPorta
                                                  ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                                                  : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                            {
                                if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = AccountIdentity;
                            }

                            ws.Proxy = proxy;
                        }
                        ws.ClientCertificates.Add(_certificateX509);

                        // The reply is kept as a string; parsing happens afterwards in
                        // ConsultarLoteXML, so a reply that is not XML surfaces there, not here.
                        _xmlRetornoConsulta = ws.ConsultarLoteRps(xmlCabecalho, xmlConsultaLote);
                    }
                }
                else
                {
                    // The production client lives in a namespace spelled Abrasfv202, unlike the
                    // AbrasfV202 used for homologation above.
                    using (Abrasfv202.producao.NfseWSService ws = new Abrasfv202.producao.NfseWSService())
                    {
                        ws.Url = _urlWebService;

                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            NetworkCredential AccountIdentity = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                            IWebProxy proxy = _configProxy.UsaPorta
                                                  ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                                                  : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                            {
                                if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = AccountIdentity;
                            }

                            ws.Proxy = proxy;
                        }
                        ws.ClientCertificates.Add(_certificateX509);

                        _xmlRetornoConsulta = ws.ConsultarLoteRps(xmlCabecalho, xmlConsultaLote);
                    }
                }


            }
            catch (Exception ex)
            {
                var msgErro = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(msgErro);
            }
        }

        /// <summary>
        /// DSFGinfes sender: converts the caller's XML into the environment-specific request type,
        /// calls the typed ConsultarLoteRps and keeps the typed response in the matching Resposta
        /// field.
        /// </summary>
        private void ConsultaLoteWebServiceDSFGinfes(string xmlCabecalho, string xmlConsultaLote)
        {
            try
            {
                // Protocol is chosen for DSFGinfes without an emitter, so settings tied to a
                // particular emitter do not apply on this path.
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.DSFGinfes);

                if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
                {
                    // Deserialisation runs before the client is created, so a request XML whose
                    // root does not match the generated type fails before any network call.
                    ObterConsultaLoteRpsEnvioHomo(xmlConsultaLote);
                    using (NotaFiscalSoap ws = new NotaFiscalSoap())
                    {
                        ws.Url = _urlWebService;
                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            NetworkCredential AccountIdentity = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                            IWebProxy proxy = _configProxy.UsaPorta
                                                  ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                                                  : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                            {
                                if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = AccountIdentity;
                            }

                            ws.Proxy = proxy;
                        }
                        ws.ClientCertificates.Add(_certificateX509);
                        // The homologation response is stored in RespostaLoteRpsEnvioHomo; the
                        // parser checks _tipoAmbiente the same way to decide which field to read.
                        RespostaLoteRpsEnvioHomo = ws.ConsultarLoteRps(ConsultarLoteRpsEnvioHomo);
                    }
                }
                else
                {
                    // Production uses the AbrasfJoseense.Producao types, which are distinct from
                    // the homologation types imported at the top of the file, so the two cannot be
                    // swapped.
                    ObterConsultaLoteRpsEnvioProd(xmlConsultaLote);
                    using (AbrasfJoseense.Producao.NotaFiscalSoap ws = new AbrasfJoseense.Producao.NotaFiscalSoap())
                    {
                        ws.Url = _urlWebService;

                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            NetworkCredential AccountIdentity = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                            IWebProxy proxy = _configProxy.UsaPorta
                                                  ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                                                  : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                            {
                                if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = AccountIdentity;
                            }

                            ws.Proxy = proxy;
                        }
                        ws.ClientCertificates.Add(_certificateX509);
                        RespostaLoteRpsEnvioProd = ws.ConsultarLoteRps(ConsultarLoteRpsEnvioProd);
                    }
                }


            }
            catch (Exception ex)
            {
                var msgErro = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(msgErro);
            }
        }

        /// <summary>
        /// IssNet ABRASF 2.04 sender. The SOAP envelope and certificate handling live in
        /// CallAbrasfV204, which receives the operation name ConsultarLoteRps and no header;
        /// exceptions leave this method unchanged.
        /// </summary>
        private void ConsultaLoteWebServiceIssNetV204(string xmlConsultaLote)
        {
            try
            {
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.IssNet);
                // The final argument is passed as null to the helper; the reply string is kept for
                // ObterRetornoConsultaLoteRpsIssNetV204.
                _xmlRetornoConsulta = CallAbrasfV204.CallWebService(xmlConsultaLote, "ConsultarLoteRps", _urlWebService, _certificateX509, null);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// IssNet national v1.01 sender. It writes the outgoing and returned XML to files through
        /// SalvarXmlFuncaoDebug around the call, so both are captured when that function is active.
        /// </summary>
        private void ConsultaLoteWebServicesIssNetNacionalV101(string xmlConsultaLote)
        {
            try
            {
                // Utils.GetNomeArquivo builds the file name from the given prefix; the request
                // copy is taken before the header is built.
                ConfiguracaoHost.SalvarXmlFuncaoDebug(Utils.GetNomeArquivo("ConsultarLoteIssNetEnvio"), xmlConsultaLote);
                
                // The header for this call is built with the RecepcaoRps type through the IssNet
                // national builder, not the ConsultaRps type used by the ABRASF cases.
                string xmlCab = new CabecalhoAbrasf(TipoWebServiceAbrasf.RecepcaoRps).MensagemXmlIssNetNacionalV101();
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.IssNet);
                // The operation name ConsultarLoteDps and the separate header are passed to
                // CallWebServiceNacional101, and the reply is kept for
                // ObterRetornoConsultaLoteDpsIssNet.
                _xmlRetornoConsulta = CallAbrasfV204.CallWebServiceNacional101(xmlConsultaLote, "ConsultarLoteDps", _urlWebService, xmlCab, _certificateX509, null);
                ConfiguracaoHost.SalvarXmlFuncaoDebug(Utils.GetNomeArquivo("ConsultarLoteIssNetRet"), _xmlRetornoConsulta);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Turns the caller's XML into the homologation request type. XmlSerializer throws
        /// InvalidOperationException when the root element or namespace does not match, and the
        /// as-cast leaves the field null if another type comes back.
        /// </summary>
        private void ObterConsultaLoteRpsEnvioHomo(string xmlConsultaLote)
        {
            XmlSerializer ser = new XmlSerializer(typeof(ConsultarLoteRpsConsultarLoteRpsEnvio));
            StringReader rdr = new StringReader(xmlConsultaLote);
            ConsultarLoteRpsEnvioHomo = ser.Deserialize(rdr) as ConsultarLoteRpsConsultarLoteRpsEnvio;
            rdr.Close();
        }

        /// <summary>
        /// Same conversion as ObterConsultaLoteRpsEnvioHomo but into the production type, filling
        /// ConsultarLoteRpsEnvioProd.
        /// </summary>
        private void ObterConsultaLoteRpsEnvioProd(string xmlConsultaLote)
        {
            XmlSerializer ser = new XmlSerializer(typeof(AbrasfJoseense.Producao.ConsultarLoteRpsConsultarLoteRpsEnvio));
            StringReader rdr = new StringReader(xmlConsultaLote);
            ConsultarLoteRpsEnvioProd = ser.Deserialize(rdr) as AbrasfJoseense.Producao.ConsultarLoteRpsConsultarLoteRpsEnvio;
            rdr.Close();
        }

        /// <summary>
        /// Builds the IssNet v1 ConsultarLoteRpsEnvio body with the prestador's CNPJ, trimmed
        /// municipal registration and the given protocol. Values are concatenated without escaping,
        /// so a character such as an ampersand in a value makes XDocument.Parse below throw
        /// XmlException.
        /// </summary>
        public string ObterXmlConsultaLoteIssNet(string numRecibo)
        {
            StringBuilder xmlsb = new StringBuilder();
            var tiposComplexos = "http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd";
            var tiposSimples = "http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_simples.xsd";
            var consultarLoteRpsEnvio = "http://www.issnetonline.com.br/webserviceabrasf/vsd/servico_consultar_lote_rps_envio.xsd";

            // The root uses the request schema as default namespace, while Cnpj and
            // InscricaoMunicipal carry the tc prefix bound to the complex-types schema.
            xmlsb.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            xmlsb.Append("<ConsultarLoteRpsEnvio xmlns=\"" + consultarLoteRpsEnvio + "\" xmlns:ts=\"" + tiposSimples + "\" xmlns:tc=\"" + tiposComplexos + "\">");
            xmlsb.Append("<Prestador>");
            xmlsb.Append("<tc:CpfCnpj>");
            xmlsb.Append("<tc:Cnpj>" + _emitente.CNPJ + "</tc:Cnpj>");
            xmlsb.Append("</tc:CpfCnpj>");
            xmlsb.Append("<tc:InscricaoMunicipal>" + _emitente.InscricaoMunicipal.Trim() + "</tc:InscricaoMunicipal>");
            xmlsb.Append("</Prestador>");
            xmlsb.Append("<Protocolo>" + numRecibo + "</Protocolo>");
            xmlsb.Append("</ConsultarLoteRpsEnvio>");

            var nXml = string.Empty;
            // The string is parsed and saved again so the result is checked as well-formed XML and
            // comes back indented with a UTF-8 declaration.
            var xDoc = XDocument.Parse(xmlsb.ToString());

            var ms = new MemoryStream();
            var writerSettings = new XmlWriterSettings()
            {
                Encoding = Encoding.UTF8,
                ConformanceLevel = ConformanceLevel.Document,
                Indent = true
            };
            // The writer targets a MemoryStream; Flush is needed before reading so every byte
            // written so far is in the stream.
            using (var writer = XmlWriter.Create(ms, writerSettings))
            {
                xDoc.Save(writer);
                writer.Flush();

                // The stream position is moved back to the start before reading, since writing
                // left it at the end; the StreamReader turns the UTF-8 bytes back into a string.
                var sr = new StreamReader(ms);
                ms.Seek(0, SeekOrigin.Begin);
                nXml = sr.ReadToEnd();
            }
            return nXml;
        }

        /// <summary>
        /// Builds the IssNet ABRASF 2.04 body in the single nfse.xsd namespace with no XML
        /// declaration. The municipal registration is not trimmed here, unlike the v1 builder.
        /// </summary>
        public string ObterXmlConsultaLoteIssNetV204(string numRecibo)
        {
            var xmlsb = new StringBuilder();
            var schemaAbrasfv2 = "http://www.abrasf.org.br/nfse.xsd";

            // AppendLine puts a line break after every element, so the output has whitespace
            // between tags.
            xmlsb.AppendLine("<ConsultarLoteRpsEnvio xmlns=\"" + schemaAbrasfv2 + "\">");
            xmlsb.AppendLine("<Prestador>");
            xmlsb.AppendLine("<CpfCnpj>");
            xmlsb.AppendLine("<Cnpj>" + _emitente.CNPJ + "</Cnpj>");
            xmlsb.AppendLine("</CpfCnpj>");
            xmlsb.AppendLine("<InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</InscricaoMunicipal>");
            xmlsb.AppendLine("</Prestador>");
            xmlsb.AppendLine("<Protocolo>" + numRecibo + "</Protocolo>");
            xmlsb.AppendLine("</ConsultarLoteRpsEnvio>");

            return xmlsb.ToString();
        }

        /// <summary>
        /// Builds the IssNet national v1.01 ConsultarLoteDpsEnvio body with CNPJ and IM directly
        /// under Prestador, in the namespace that ObterRetornoConsultaLoteDpsIssNet also uses when
        /// reading the reply.
        /// </summary>
        public string ObterXmlConsultaLoteIssNetNacionalV101(string numRecibo)
        {
            var xmlsb = new StringBuilder();
            var schemaAbrasfv2 = "http://www.sped.fazenda.gov.br/nfse";

            // The xmldsig namespace is declared under the ns2 prefix on the root, although no
            // element below uses it.
            xmlsb.AppendLine("<ConsultarLoteDpsEnvio xmlns=\"" + schemaAbrasfv2 + "\" xmlns:ns2=\"http://www.w3.org/2000/09/xmldsig#\">");
            xmlsb.AppendLine("<Prestador>");
            xmlsb.AppendLine("<CNPJ>" + _emitente.CNPJ + "</CNPJ>");
            xmlsb.AppendLine("<IM>" + _emitente.InscricaoMunicipal + "</IM>");
            xmlsb.AppendLine("</Prestador>");
            xmlsb.AppendLine("<Protocolo>" + numRecibo + "</Protocolo>");
            xmlsb.AppendLine("</ConsultarLoteDpsEnvio>");

            return xmlsb.ToString();
        }

        /// <summary>
        /// Stores the IBGE code for ConsultarSituacaoLote and builds a lot query body only for
        /// Joinville with a schema version above zero. For every other combination it returns an
        /// empty string.
        /// </summary>
        public string ObterXmlConsultaLoteWebIss(string numRecibo, string codIbgePrestador)
        {
            // The code is stored before the try block, so it is kept even if building the XML
            // fails.
            _codIbgePrestador = codIbgePrestador;
            try
            {
                string nXml = string.Empty;
                // Example: Joinville with VersaoNfse cast to 2 gives
                // MontarXmlConsultaLoteWebIssUberaba's output; Joinville with version 0, or any
                // other system, returns the initial empty nXml.
                if (_emitente.TipoSistema == EnumTipoSistema.Joinville && (int)_emitente.VersaoNfse > 0)
                {
                    nXml = MontarXmlConsultaLoteWebIssUberaba(numRecibo);
                }

                return nXml;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds the ConsultarLoteRpsEnvio body whose layout depends on VersaoNfse: a value above
        /// zero switches the default namespace to nfse.xsd and wraps Cnpj in CpfCnpj.
        /// </summary>
        private string MontarXmlConsultaLoteWebIssUberaba(string numRecibo)
        {
            var tiposCompexos = "http://www.abrasf.org.br/nfse";
            var tiposSimples = "http://www.w3.org/2001/XMLSchema";

            if ((int)_emitente.VersaoNfse > 0)
                tiposCompexos = "http://www.abrasf.org.br/nfse.xsd";

            var xmlsb = new StringBuilder();
            xmlsb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");

            xmlsb.AppendLine("<ConsultarLoteRpsEnvio xmlns=\"" + tiposCompexos + "\" xmlns:xsd=\"" + tiposSimples + "\">");
            xmlsb.AppendLine("<Prestador>");
            // The CpfCnpj open and close tags are added by two separate checks of the same
            // condition, so both must change together to keep the XML balanced.
            if ((int)_emitente.VersaoNfse > 0)
                xmlsb.AppendLine("<CpfCnpj>");
            xmlsb.AppendLine("<Cnpj>" + _emitente.CNPJ + "</Cnpj>");
            if ((int)_emitente.VersaoNfse > 0)
                xmlsb.AppendLine("</CpfCnpj>");

            xmlsb.AppendLine("<InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</InscricaoMunicipal>");
            xmlsb.AppendLine("</Prestador>");
            xmlsb.AppendLine("<Protocolo>" + numRecibo + "</Protocolo>");
            xmlsb.AppendLine("</ConsultarLoteRpsEnvio>");

            return xmlsb.ToString();
        }

        /// <summary>
        /// Parses the ABRASF ConsultarLoteRps reply stored in _xmlRetornoConsulta. A
        /// ListaMensagemRetorno means failure or pending; without it, every CompNfse under
        /// ListaNfse is added to XmlNotas and the batch is reported as authorised.
        /// </summary>
        private RetornoConsultaLoteNFSe ObterRetornoConsultaLoteRps()
        {
            var retorno = new RetornoConsultaLoteNFSe();
            var tiposComplexos = "http://www.abrasf.org.br/nfse.xsd";

            // Joinville on a schema version below 1 answers in the namespace without .xsd; every
            // other case uses nfse.xsd, and this single namespace is used for every element looked
            // up below.
            if (_emitente.TipoSistema == EnumTipoSistema.Joinville && (int)_emitente.VersaoNfse < 1)
                tiposComplexos = "http://www.abrasf.org.br/nfse";

            var xDoc = XDocument.Parse(_xmlRetornoConsulta);
            var xRoot = xDoc.Root;
            if (xRoot != null)
            {
                // Presence of ListaMensagemRetorno is checked before ListaNfse, so a reply
                // carrying both is treated as a message reply and its notes are ignored.
                if (xRoot.Element(XName.Get("ListaMensagemRetorno", tiposComplexos)) != null)
                {
                    var listaMensagemRetorno = xRoot.Element(XName.Get("ListaMensagemRetorno", tiposComplexos));
                    var mensagensRetorno = listaMensagemRetorno.Elements(XName.Get("MensagemRetorno", tiposComplexos));
                    var temMensagemNaoProcessado = false;
                    if (mensagensRetorno != null)
                    {
                        foreach (var mensagemRetorno in mensagensRetorno)
                        {
                            //Coletando algumas informações do retorno da prefeitura:
                            var codigo = mensagemRetorno.Element(XName.Get("Codigo", tiposComplexos)).Value;
                            // Codigo and Mensagem are read with .Value directly, so each
                            // MensagemRetorno must contain both; Correcao is optional and an
                            // absent one adds an empty correction.
                            var mensagem = mensagemRetorno.Element(XName.Get("Mensagem", tiposComplexos)).Value;
                            var correcao = mensagemRetorno.Element(XName.Get("Correcao", tiposComplexos))?.Value;

                            retorno.MensagemRetorno = retorno.MensagemRetorno + "Código: " + codigo + " - ";
                            retorno.MensagemRetorno = retorno.MensagemRetorno + "Mensagem: " + mensagem + " - ";
                            retorno.MensagemRetorno = retorno.MensagemRetorno + "Correção: " + correcao + " ";

                            // Any single E178 or L999 among the messages marks the whole batch
                            // NaoProcessado. Example: codes E178 and E160 give NaoProcessado;
                            // codes E160 alone give ProcessadoComErro.
                            if (!string.IsNullOrEmpty(codigo) && (codigo.Equals("E178") || codigo.Equals("L999")))
                                temMensagemNaoProcessado = true;
                        }
                    }
                    //Analisando o código de retorno, verifico se acabou de enviar o lote, se estiver sendo processado ou já processada
                    if (temMensagemNaoProcessado)
                        retorno.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.NaoProcessado;
                    else
                        retorno.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComErro;
                }
                else
                {
                    // Without a message list the reply must contain ListaNfse, since its Elements
                    // call has no null check.
                    var listaNfse = xRoot.Element(XName.Get("ListaNfse", tiposComplexos));
                    var compNfses = listaNfse.Elements(XName.Get("CompNfse", tiposComplexos));
                    foreach (var compNfse in compNfses)
                    {
                        // DisableFormatting keeps each CompNfse as one line of XML, including its
                        // namespace declaration.
                        retorno.XmlNotas.Add(compNfse.ToString(SaveOptions.DisableFormatting));
                    }
                    retorno.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComSucesso;
                    retorno.MensagemRetorno += "A Nota Fiscal está Autorizada";
                }
            }
            return retorno;
        }

        /// <summary>
        /// Reads the typed DSFGinfes response for the current environment. Unlike the string
        /// parsers, Situacao is reassigned for each message, so the last message decides the
        /// result.
        /// </summary>
        private RetornoConsultaLoteNFSe ObterRetornoConsultaLoteRpsDSFGinfes()
        {
            var retorno = new RetornoConsultaLoteNFSe()
            {
                Erro = false,
                MensagemRetorno = string.Empty,
                NumeroLote = string.Empty,
                Situacao = RetornoConsultaLoteNFSe.SituacaoLote.NaoProcessado,
                XmlNotas = new List<string>()
            };

            if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
            {
                // A non-empty ListaMensagemRetorno array means messages; an empty one means the
                // notes in ListaNfse are read. The array itself is dereferenced, so it must not be
                // null.
                if (RespostaLoteRpsEnvioHomo.ListaMensagemRetorno.Length != 0)
                {
                    foreach (var itemMensagemRetorno in RespostaLoteRpsEnvioHomo.ListaMensagemRetorno)
                    {
                        retorno.MensagemRetorno = retorno.MensagemRetorno + "Codigo: " + itemMensagemRetorno.Codigo + " ";
                        retorno.MensagemRetorno = retorno.MensagemRetorno + "Mensagem: " + itemMensagemRetorno.Mensagem + " ";
                        retorno.MensagemRetorno = retorno.MensagemRetorno + "Correcao: " + itemMensagemRetorno.Correcao;
                        // In homologation E10, E178 and L999 leave the batch NaoProcessado.
                        // Example: messages E178 then E45 end as ProcessadoComErro, and messages
                        // E45 then E10 end as NaoProcessado.
                        if (itemMensagemRetorno.Codigo.Equals("E10") || itemMensagemRetorno.Codigo.Equals("E178") || itemMensagemRetorno.Codigo.Equals("L999"))
                            retorno.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.NaoProcessado; //Lote não processado
                        else
                            retorno.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComErro; //Lote processado com erro
                    }
                }
                else
                {
                    foreach (tcCompNfse compNfse in RespostaLoteRpsEnvioHomo.ListaNfse)
                    {
                        retorno.XmlNotas.Add(compNfse.Nfse.ToString());
                    }
                    retorno.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComSucesso;
                    retorno.MensagemRetorno += "A Nota está autorizada";
                }
            }
            else
            {
                // Production follows the same rules with the production response type.
                if (RespostaLoteRpsEnvioProd.ListaMensagemRetorno.Length != 0)
                {
                    foreach (var itemMensagemRetorno in RespostaLoteRpsEnvioProd.ListaMensagemRetorno)
                    {
                        retorno.MensagemRetorno = retorno.MensagemRetorno + "Codigo: " + itemMensagemRetorno.Codigo + " ";
                        retorno.MensagemRetorno = retorno.MensagemRetorno + "Mensagem: " + itemMensagemRetorno.Mensagem + " ";
                        retorno.MensagemRetorno = retorno.MensagemRetorno + "Correcao: " + itemMensagemRetorno.Correcao;
                        // Production treats only E178 and L999 as not yet processed; E10 here
                        // leads to ProcessadoComErro, unlike in homologation.
                        if (itemMensagemRetorno.Codigo.Equals("E178") || itemMensagemRetorno.Codigo.Equals("L999"))
                            retorno.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.NaoProcessado; //Lote não processado
                        else
                            retorno.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComErro; //Lote processado com erro
                    }
                }
                else
                {
                    foreach (AbrasfJoseense.Producao.tcCompNfse compNfse in RespostaLoteRpsEnvioProd.ListaNfse)
                    {
                        retorno.XmlNotas.Add(compNfse.Nfse.ToString());
                    }
                    retorno.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComSucesso;
                    retorno.MensagemRetorno += "A Nota está autorizada";
                }
            }
            return retorno;

        }

        /// <summary>
        /// Parses the IssNet ABRASF 2.04 reply in the nfse.xsd namespace. It follows
        /// ObterRetornoConsultaLoteRps, except that every field of a message is optional and code
        /// 99999 also counts as not yet processed.
        /// </summary>
        private RetornoConsultaLoteNFSe ObterRetornoConsultaLoteRpsIssNetV204()
        {
            var retorno = new RetornoConsultaLoteNFSe();
            var schemaAbrasfv2 = "http://www.abrasf.org.br/nfse.xsd";

            try
            {
                var xDoc = XDocument.Parse(_xmlRetornoConsulta);
                var xRoot = xDoc.Root;
                if (xRoot != null)
                {
                    if (xRoot.Element(XName.Get("ListaMensagemRetorno", schemaAbrasfv2)) != null)
                    {
                        var listaMensagemRetorno = xRoot.Element(XName.Get("ListaMensagemRetorno", schemaAbrasfv2));
                        var mensagensRetorno = listaMensagemRetorno.Elements(XName.Get("MensagemRetorno", schemaAbrasfv2));
                        var temMensagemNaoProcessado = false;
                        var codigo = string.Empty;
                        var mensagem = string.Empty;
                        var correcao = string.Empty;

                        if (mensagensRetorno != null)
                        {
                            foreach (var mensagemRetorno in mensagensRetorno)
                            {
                                codigo = mensagemRetorno.Element(XName.Get("Codigo", schemaAbrasfv2))?.Value;
                                mensagem = mensagemRetorno.Element(XName.Get("Mensagem", schemaAbrasfv2))?.Value;
                                correcao = mensagemRetorno.Element(XName.Get("Correcao", schemaAbrasfv2))?.Value;

                                // When the reply has code 99999 and no correction text, a fixed
                                // wait-and-retry instruction is put in its place.
                                if (string.IsNullOrEmpty(correcao) && codigo.Equals("99999"))
                                    correcao = "Aguarde alguns minutos e consulte novamente";

                                retorno.MensagemRetorno += "Código: " + codigo + " - Mensagem: " + mensagem + " - Correção: " + correcao + " ";

                                // Example: a reply with codes L999 and E10 yields NaoProcessado
                                // because one code matched; a reply with only E10 yields
                                // ProcessadoComErro.
                                if (!string.IsNullOrEmpty(codigo))
                                    if (codigo.Equals("E178") || codigo.Equals("L999") || codigo.Equals("99999"))
                                        temMensagemNaoProcessado = true;
                            }
                        }
                        //Analisando o código de retorno, verifico se acabou de enviar o lote, se estiver sendo processado ou já processada //Implementado mais 1 tempo de espera
                        if (temMensagemNaoProcessado)
                            retorno.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.NaoProcessado;
                        else
                            retorno.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComErro;
                    }
                    else
                    {
                        var listaNfse = xRoot.Element(XName.Get("ListaNfse", schemaAbrasfv2));
                        var compNfses = listaNfse.Elements(XName.Get("CompNfse", schemaAbrasfv2));
                        foreach (var compNfse in compNfses)
                        {
                            retorno.XmlNotas.Add(compNfse.ToString(SaveOptions.DisableFormatting));
                        }
                        retorno.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComSucesso;
                        retorno.MensagemRetorno += "Nota Fiscal está autorizada";
                    }
                }

                return retorno;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Parses the IssNet national v1.01 reply in the sped.fazenda.gov.br/nfse namespace. The
        /// result starts as NaoRecebido, and code comparisons here ignore case.
        /// </summary>
        private RetornoConsultaLoteNFSe ObterRetornoConsultaLoteDpsIssNet()
        {
            var schemaNfseNacional = "http://www.sped.fazenda.gov.br/nfse";
            var retorno = new RetornoConsultaLoteNFSe()
            {
                Erro = false,
                MensagemRetorno = string.Empty,
                NumeroLote = string.Empty,
                Situacao = RetornoConsultaLoteNFSe.SituacaoLote.NaoRecebido,
                XmlNotas = new List<string>()
            };

            try
            {
                var xDoc = XDocument.Parse(_xmlRetornoConsulta);
                var xRoot = xDoc.Root;
                if (xRoot == null)
                {
                    retorno.Erro = true;
                    retorno.MensagemRetorno = "Prefeitura retornou xml vazio ou sem elemento raiz";
                    return retorno;
                }

                // A message list under either name takes priority over ListaNfse.
                var listaMensagens = xRoot.Element(XName.Get("ListaMensagemRetorno", schemaNfseNacional)) ?? xRoot.Element(XName.Get("ListaMensagemRetornoLote", schemaNfseNacional)); //existe retorno de prefeitura com "ListaMensagemRetorno" e outras com 'ListaMensagemRetornoLote'
                // ListaNfse is looked up at the same time but only used when no message list was
                // found.
                var listaNfse = xRoot.Element(XName.Get("ListaNfse", schemaNfseNacional));

                if (listaMensagens != null)
                {
                    var mensagensRetorno = listaMensagens.Elements(XName.Get("MensagemRetorno", schemaNfseNacional));
                    var temMensagemNaoProcessado = false;
                    var codigo = string.Empty;
                    var mensagem = string.Empty;
                    var correcao = string.Empty;
                    if (mensagensRetorno != null)
                    {
                        foreach (var mensagemRetorno in mensagensRetorno)
                        {
                            codigo = mensagemRetorno.Element(XName.Get("Codigo", schemaNfseNacional))?.Value;
                            mensagem = mensagemRetorno.Element(XName.Get("Mensagem", schemaNfseNacional))?.Value;
                            correcao = mensagemRetorno.Element(XName.Get("Correcao", schemaNfseNacional))?.Value;

                            // Like the 2.04 parser, a 99999 code without correction text gets the
                            // fixed wait instruction.
                            if (string.IsNullOrEmpty(correcao) && codigo.Equals("99999", StringComparison.OrdinalIgnoreCase))
                                correcao = "Aguarde alguns minutos e consulte novamente";

                            retorno.MensagemRetorno += "Código: " + codigo + " - Mensagem: " + mensagem + " - Correção: " + correcao + " ";

                            // E178, L999 and 99999 in any letter case set the not-processed flag;
                            // any other code leaves it for ProcessadoComErro.
                            if (!string.IsNullOrEmpty(codigo))
                                if (codigo.Equals("E178", StringComparison.OrdinalIgnoreCase) || codigo.Equals("L999", StringComparison.OrdinalIgnoreCase)
                                    || codigo.Equals("99999", StringComparison.OrdinalIgnoreCase))
                                    temMensagemNaoProcessado = true;
                        }
                    }
                    //Analisando o código de retorno, verifico se acabou de enviar o lote, se estiver sendo processado ou já processada //Implementado mais 1 tempo de espera
                    if (temMensagemNaoProcessado)
                        retorno.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.NaoProcessado;
                    else
                        retorno.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComErro;
                }
                else
                {
                    // When neither message list is present, the reply must carry ListaNfse for
                    // this call to succeed.
                    var compNfses = listaNfse.Elements(XName.Get("CompNfse", schemaNfseNacional));
                    foreach (var compNfse in compNfses)
                    {
                        retorno.XmlNotas.Add(compNfse.ToString(SaveOptions.DisableFormatting));
                    }
                    retorno.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComSucesso;
                    retorno.MensagemRetorno += "Nota Fiscal está autorizada";
                }

                return retorno;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        //Metodos usados pela NFSe Simpliss
        public void SetarDadosAcesso(string usuario, string senha)
        {
            // Both values are sent as P1 and P2 of the ddDuasStrings access object in
            // ConsultaLoteSimpliss and ConsultarSituacaoLoteSimpliss, so this must be called
            // before any Simpliss query.
            _usuarioAcesso = usuario;
            _senhaAcesso = senha;
        }

        /// <summary>
        /// Builds the Simpliss ConsultarSituacaoLoteRpsEnvio body and remembers the protocol, which
        /// ConsultarLoteXML later reuses to build the lot query once the status is
        /// ProcessadoComSucesso.
        /// </summary>
        public string ObterXmlConsultaSituacaoLoteSimpliss(string protocolo)
        {
            var xmlsb = new StringBuilder();
            var schemasimpliss = @"http://www.sistema.com.br/Nfse/arquivos/nfse_3.xsd";
            xmlsb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            xmlsb.AppendLine("<ConsultarSituacaoLoteRpsEnvio>");
            // The root has no namespace; Prestador and Protocolo each declare the Simpliss schema
            // namespace themselves, a layout that the generated Simpliss types must accept when
            // the text is deserialised.
            xmlsb.AppendLine("<Prestador xmlns=\"" + schemasimpliss + "\">");
            xmlsb.AppendLine("<Cnpj>" + _emitente.CNPJ + "</Cnpj>");
            xmlsb.AppendLine("<InscricaoMunicipal>" + _emitente.InscricaoMunicipal.Trim() + "</InscricaoMunicipal>");
            xmlsb.AppendLine("</Prestador>");
            xmlsb.AppendLine("<Protocolo xmlns=\"" + schemasimpliss + "\">" + protocolo + "</Protocolo>");
            xmlsb.AppendLine("</ConsultarSituacaoLoteRpsEnvio>");

            // The protocol is saved only by this builder on the Simpliss path, so the two-step
            // query in ConsultarLoteXML depends on the status XML having been built here.
            _numeroRecibo = protocolo;

            return xmlsb.ToString();
        }

        /// <summary>
        /// Same structure as the status request but with root ConsultarLoteRpsEnvio; it does not
        /// touch _numeroRecibo.
        /// </summary>
        public string ObterXmlConsultaLoteSimpliss(string protocolo)
        {
            var xmlsb = new StringBuilder();
            var schemasimpliss = @"http://www.sistema.com.br/Nfse/arquivos/nfse_3.xsd";
            xmlsb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            xmlsb.AppendLine("<ConsultarLoteRpsEnvio>");
            xmlsb.AppendLine("<Prestador xmlns=\"" + schemasimpliss + "\">");
            xmlsb.AppendLine("<Cnpj>" + _emitente.CNPJ + "</Cnpj>");
            xmlsb.AppendLine("<InscricaoMunicipal>" + _emitente.InscricaoMunicipal.Trim() + "</InscricaoMunicipal>");
            xmlsb.AppendLine("</Prestador>");
            xmlsb.AppendLine("<Protocolo xmlns=\"" + schemasimpliss + "\">" + protocolo + "</Protocolo>");
            xmlsb.AppendLine("</ConsultarLoteRpsEnvio>");

            return xmlsb.ToString();
        }

        /// <summary>
        /// Simpliss lot query: deserialises the request text into the generated type, calls
        /// ConsultarLoteRps with the access pair and serialises the typed response back into
        /// _xmlRetornoConsulta for ObterRetornoConsultaLoteSimpliss.
        /// </summary>
        private void ConsultaLoteSimpliss(string xmlConsultaLote)
        {
            try
            {
                // Simpliss uses the protocol setting registered for Ipm.
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.Ipm);
                // P1 and P2 come from SetarDadosAcesso; they are null if it was never called.
                tc.ddDuasStrings acesso = new tc.ddDuasStrings()
                    {
                        P1 = _usuarioAcesso,
                        P2 = _senhaAcesso
                    };
                tc.ConsultarLoteRpsEnvio consulta = ObterConsultaLoteRpsEnvioSimpliss(xmlConsultaLote);
                using (tc.NfseService ws = new tc.NfseService())
                {
                    ws.Url = _urlWebService;
                    // The response is turned back into XML text so the same XDocument-based
                    // parsing style as the other systems can be used.
                    tc.ConsultarLoteRpsResposta resposta = ws.ConsultarLoteRps(consulta, acesso);
                    ObterConsultaLoteRespostaSimpliss(resposta);
                }
            }
            catch (Exception ex)
            {
                var msgErro = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(msgErro);
            }
        }

        /// <summary>
        /// Simpliss status query, built the same way as ConsultaLoteSimpliss but for
        /// ConsultarSituacaoLoteRps; its serialised response is read by
        /// ObterRetornoConsultaSituacaoLoteSimpliss.
        /// </summary>
        private void ConsultarSituacaoLoteSimpliss(string xmlConsulta)
        {
            try
            {
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.Ipm);
                tc.ddDuasStrings acesso = new tc.ddDuasStrings()
                    {
                        P1 = _usuarioAcesso,
                        P2 = _senhaAcesso
                    };
                // The caller's text must match tc.ConsultarSituacaoLoteRpsEnvio, as produced by
                // ObterXmlConsultaSituacaoLoteSimpliss.
                tc.ConsultarSituacaoLoteRpsEnvio consulta = ObterConsultaSituacaoLoteSimpliss(xmlConsulta);
                using (tc.NfseService ws = new tc.NfseService())
                {
                    ws.Url = _urlWebService;
                    tc.ConsultarSituacaoLoteRpsResposta resposta = ws.ConsultarSituacaoLoteRps(consulta, acesso);
                    ObterConsultaSituacaoLoteRespostaSimpliss(resposta);
                }
            }
            catch (Exception ex)
            {
                var msgErro = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(msgErro);
            }
        }

        /// <summary>
        /// XmlSerializer throws InvalidOperationException when the text does not match
        /// tc.ConsultarLoteRpsEnvio, which ConsultaLoteSimpliss reports through
        /// TratarMensagensErro.
        /// </summary>
        private tc.ConsultarLoteRpsEnvio ObterConsultaLoteRpsEnvioSimpliss(string xmlConsultaLote)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(tc.ConsultarLoteRpsEnvio));
            StringReader leitor = new StringReader(xmlConsultaLote);
            var consulta = serializer.Deserialize(leitor) as tc.ConsultarLoteRpsEnvio;
            leitor.Close();
            return consulta;
        }

        /// <summary>
        /// Serialises the typed lot response into _xmlRetornoConsulta for the string parser.
        /// </summary>
        private void ObterConsultaLoteRespostaSimpliss(tc.ConsultarLoteRpsResposta respostaConsultaLote)
        {
            XmlSerializer serializador = new XmlSerializer(typeof(tc.ConsultarLoteRpsResposta));
            StringWriter gravador = new StringWriter();
            serializador.Serialize(gravador, respostaConsultaLote);
            // StringWriter reports UTF-16, so the serializer writes encoding utf-16 in the
            // declaration; Replace changes that label, and any other occurrence of the same text,
            // to utf-8.
            _xmlRetornoConsulta = gravador.ToString().Replace("utf-16", "utf-8");
            gravador.Close();
        }

        /// <summary>
        /// Same deserialisation as ObterConsultaLoteRpsEnvioSimpliss for the status request type.
        /// </summary>
        private tc.ConsultarSituacaoLoteRpsEnvio ObterConsultaSituacaoLoteSimpliss(string xmlConsulta)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(tc.ConsultarSituacaoLoteRpsEnvio));
            StringReader leitor = new StringReader(xmlConsulta);
            var consulta = serializer.Deserialize(leitor) as tc.ConsultarSituacaoLoteRpsEnvio;
            leitor.Close();
            return consulta;
        }

        /// <summary>
        /// Same serialisation as ObterConsultaLoteRespostaSimpliss for the status response type.
        /// </summary>
        private void ObterConsultaSituacaoLoteRespostaSimpliss(tc.ConsultarSituacaoLoteRpsResposta resposta)
        {
            XmlSerializer serializador = new XmlSerializer(typeof(tc.ConsultarSituacaoLoteRpsResposta));
            StringWriter gravador = new StringWriter();
            serializador.Serialize(gravador, resposta);
            _xmlRetornoConsulta = gravador.ToString().Replace("utf-16", "utf-8");
            gravador.Close();
        }

        /// <summary>
        /// Parses the Simpliss lot reply. The notes list decides first: if ListaNfse exists, every
        /// CompNfse is collected and the result is success, otherwise messages are examined.
        /// XmlNotas stays null in the non-success cases, so callers must check it.
        /// </summary>
        private RetornoConsultaLoteNFSe ObterRetornoConsultaLoteSimpliss()
        {
            var retornoLote = new RetornoConsultaLoteNFSe()
                {
                    Erro = false,
                    MensagemRetorno = string.Empty,
                    NumeroLote = string.Empty,
                    Situacao = RetornoConsultaLoteNFSe.SituacaoLote.NaoProcessado,
                    XmlNotas = null
                };

            var xDoc = XDocument.Parse(_xmlRetornoConsulta);
            var xRoot = xDoc.Root;
            var schemaSimpliss = @"http://www.sistema.com.br/Nfse/arquivos/nfse_3.xsd";
            // Elements returns a sequence, possibly empty, so the null check further down is
            // always passed and an empty sequence simply yields no messages.
            var xListaMensagemRetorno = xRoot.Elements(XName.Get("ListaMensagemRetorno", schemaSimpliss));
            var xListaNfse = xRoot.Element(XName.Get("ListaNfse", schemaSimpliss));
            var compNfses = xListaNfse?.Elements(XName.Get("CompNfse", schemaSimpliss));
            // Unlike the ABRASF parsers, ListaNfse here wins over messages, and a ListaNfse with
            // no CompNfse still counts as ProcessadoComSucesso with an empty list.
            if (compNfses != null)
            {
                retornoLote.XmlNotas = new List<string>();
                foreach (var compNfse in compNfses)
                {
                    retornoLote.XmlNotas.Add(compNfse.ToString(SaveOptions.DisableFormatting));
                }
                retornoLote.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComSucesso;
                retornoLote.MensagemRetorno += "Nota Fiscal está autorizada";
            }
            else
            {
                if (xListaMensagemRetorno != null)
                {
                    var listaMensagemRetorno = xListaMensagemRetorno.Elements(XName.Get("MensagemRetorno", schemaSimpliss));
                    var temMensagemNaoProcessado = false;
                    if (listaMensagemRetorno != null)
                    {
                        foreach (var mensagemRetorno in listaMensagemRetorno)
                        {
                            var codigo = mensagemRetorno.Element(XName.Get("Codigo", schemaSimpliss))?.Value;
                            var mensagem = mensagemRetorno.Element(XName.Get("Mensagem", schemaSimpliss))?.Value;
                            var correcao = mensagemRetorno.Element(XName.Get("Correcao", schemaSimpliss))?.Value;

                            retornoLote.MensagemRetorno += $"Código: {codigo} - Mensagem: {mensagem} - Correção: {correcao}";
                            // Codigo is used without a null check here, so each MensagemRetorno
                            // must carry one.
                            if (codigo.Equals("E178") || codigo.Equals("L999"))
                                temMensagemNaoProcessado = true;
                        }
                    }
                    // With no E178/L999 the result becomes ProcessadoComErro; with one it keeps
                    // the initial NaoProcessado. A reply with neither notes nor messages also
                    // keeps NaoProcessado.
                    if (!temMensagemNaoProcessado)
                        retornoLote.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComErro;
                }
            }

            return retornoLote;
        }

        /// <summary>
        /// Parses the Simpliss status reply: reads NumeroLote and the numeric Situacao, lets any
        /// returned message force ProcessadoComErro, and otherwise writes a fixed text for the
        /// status.
        /// </summary>
        private RetornoConsultaLoteNFSe ObterRetornoConsultaSituacaoLoteSimpliss()
        {
            var retornoLote = new RetornoConsultaLoteNFSe()
                {
                    Erro = false,
                    MensagemRetorno = string.Empty,
                    NumeroLote = string.Empty,
                    Situacao = RetornoConsultaLoteNFSe.SituacaoLote.NaoProcessado,
                    XmlNotas = null
                };
            var xDoc = XDocument.Parse(_xmlRetornoConsulta);

            var xRoot = xDoc.Root;
            var schemaSimpliss = @"http://www.sistema.com.br/Nfse/arquivos/nfse_3.xsd";
            if (xRoot != null)
            {
                var numeroLote = xRoot.Element(XName.Get("NumeroLote", schemaSimpliss))?.Value;
                // A missing or non-numeric Situacao makes TryParse yield 0, which the next check
                // ignores.
                int.TryParse(xRoot.Element(XName.Get("Situacao", schemaSimpliss))?.Value, out int valorTemporario);

                if (!string.IsNullOrEmpty(numeroLote))
                    retornoLote.NumeroLote = numeroLote;

                // Only positive values are cast to the enum. Example: Situacao "4" becomes
                // (SituacaoLote)4, while "0" or "abc" leave NaoProcessado.
                if (valorTemporario > 0)
                    retornoLote.Situacao = (RetornoConsultaLoteNFSe.SituacaoLote)valorTemporario;
            }
            // The message list is read even when the root check above failed, so this line depends
            // on the parsed document having a root.
            var xListaMensagemRetorno = xRoot.Element(XName.Get("ListaMensagemRetorno", schemaSimpliss));
            if (xListaMensagemRetorno != null)
            {
                var listaMensagemRetorno = xListaMensagemRetorno.Elements(XName.Get("MensagemRetorno", schemaSimpliss));

                if (listaMensagemRetorno != null)
                {
                    foreach (var mensagemRetorno in listaMensagemRetorno)
                    {
                        {
                            {
                                var codigo = mensagemRetorno.Element(XName.Get("Codigo", schemaSimpliss))?.Value;
                                var mensagem = mensagemRetorno.Element(XName.Get("Mensagem", schemaSimpliss))?.Value;
                                var correcao = mensagemRetorno.Element(XName.Get("Correcao", schemaSimpliss))?.Value;

                                retornoLote.MensagemRetorno += $"Código: {codigo} - Mensagem: {mensagem} - Correção: {correcao}";
                                // Any message at all overrides the parsed Situacao with
                                // ProcessadoComErro; ConsultarLoteXML then skips the second
                                // Simpliss call.
                                retornoLote.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComErro;

                            }
                        }
                    }
                }
            }
            else
            {
                // These texts replace MensagemRetorno only when no message list exists. A status
                // value outside these four keeps the initial empty text.
                switch (retornoLote.Situacao)
                {
                    case RetornoConsultaLoteNFSe.SituacaoLote.NaoRecebido:
                        {
                            retornoLote.MensagemRetorno = "Lote não recebido!";
                            break;
                        }
                    case RetornoConsultaLoteNFSe.SituacaoLote.NaoProcessado:
                        {
                            retornoLote.MensagemRetorno = "Lote não processado! Aguarde alguns minutos e consulte novamente!";
                            break;
                        }
                    case RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComErro:
                        {
                            retornoLote.MensagemRetorno = "Lote processado com erro. Faça uma consulta de lote para obter detalhes";
                            break;
                        }
                    case RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComSucesso:
                        {
                            retornoLote.MensagemRetorno = "Lote processado com sucesso! Efetue uma consulta de Lote para obter a nota!";
                            break;
                        }
                }
            }

            return retornoLote;
        }

        //Métodos para consultar a situação do Lote RPS
        public RetornoConsultaLoteNFSe ConsultarSituacaoLote(string xmlConsulta)
        {

            // The IBGE code must have been stored earlier by ObterXmlConsultaSituacaoLote or
            // ObterXmlConsultaLoteWebIss; when it equals 3170107 the WSUberaba status call is
            // used.
            if (_codIbgePrestador.Equals("3170107"))
            {
                this.ConsultarSituacaoLoteWebIssUberaba(xmlConsulta);
                return ObterRetornoConsultaStatusLoteRpsWebIssUberaba();
            }
            else if (_emitente.TipoSistema == EnumTipoSistema.Simpliss)
            {
                // The Simpliss branch returns the status only; it never fetches the notes, unlike
                // the Simpliss case in ConsultarLoteXML.
                this.ConsultarSituacaoLoteSimpliss(xmlConsulta);
                return ObterRetornoConsultaSituacaoLoteSimpliss();
            }
            else
            {
                // The generic branch ignores xmlConsulta: ConsultaWebServiceStatusLote builds and
                // signs its own body from the emitter and _numeroRecibo.
                string xmlCabecalho = new CabecalhoAbrasf(TipoWebServiceAbrasf.RecepcaoRps).MensagemXml();

                try
                {
                    // Exceptions are wrapped a second time here, so the message contains the text
                    // already produced by TratarMensagensErro plus this stack trace.
                    RetornoConsultaLoteNFSe result = ConsultaWebServiceStatusLote(xmlCabecalho);
                    return result;
                }
                catch (Exception ex)
                {
                    throw new ApplicationException(String.Format("Ocorreram problemas ao consultar o lote rps. {0}{1}{2}", ex.Message, Environment.NewLine, ex.StackTrace));
                }
            }
        }

        /// <summary>
        /// Sends ConsultarSituacaoLoteRps through the WSUberaba client with the caller's XML and a
        /// RecepcaoRps header, leaving the reply for
        /// ObterRetornoConsultaStatusLoteRpsWebIssUberaba.
        /// </summary>
        private void ConsultarSituacaoLoteWebIssUberaba(string xmlConsulta)
        {
            try
            {

                // Unlike the other senders, the emitter itself is passed to choose the security
                // protocol.
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(_emitente, _emitente.TipoSistema);
                // The header is built here rather than passed in, using the RecepcaoRps type.
                string xmlCabecalho = new CabecalhoAbrasf(TipoWebServiceAbrasf.RecepcaoRps).MensagemXml();

                if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
                {
                    using (WSUberabaHomologacao.NfseServices ws = new WSUberabaHomologacao.NfseServices())
                    {
                        ws.Url = _urlWebService;
                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            NetworkCredential AccountIdentity = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                            IWebProxy proxy = _configProxy.UsaPorta
                                                  ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                                                  : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                            {
                                if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = AccountIdentity;
                            }

                            ws.Proxy = proxy;
                        }
                        ws.ClientCertificates.Add(_certificateX509);

                        // The reply string is parsed only after this method returns, in
                        // ConsultarSituacaoLote.
                        _xmlRetornoConsulta = ws.ConsultarSituacaoLoteRps(xmlCabecalho, xmlConsulta);
                    }
                }
                else
                {
                    using (WSUberabaProducao.NfseServices ws = new WSUberabaProducao.NfseServices())
                    {
                        ws.Url = _urlWebService;

                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            NetworkCredential AccountIdentity = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                            IWebProxy proxy = _configProxy.UsaPorta
                                                  ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                                                  : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                            {
                                if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = AccountIdentity;
                            }

                            ws.Proxy = proxy;
                        }
                        ws.ClientCertificates.Add(_certificateX509);

                        _xmlRetornoConsulta = ws.ConsultarSituacaoLoteRps(xmlCabecalho, xmlConsulta);
                    }
                }
            }
            catch (Exception ex)
            {
                var msgErro = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(msgErro);
            }
        }

        /// <summary>
        /// Generic ABRASF status query: sends the signed body from MensagemXmlConsultaSituacao,
        /// parses it with ObterRetornoConsultaStatusLoteRps, then replaces MensagemRetorno with a
        /// summary.
        /// </summary>
        private RetornoConsultaLoteNFSe ConsultaWebServiceStatusLote(string xmlCabecalho)
        {
            try
            {
                var mensagem = string.Empty;
                RetornoConsultaLoteNFSe resultado = null;

                if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
                {
                    using (homologacao.NfseServices ws = new homologacao.NfseServices())
                    {
                        ws.Url = _urlWebService;
                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            NetworkCredential AccountIdentity = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                            IWebProxy proxy = _configProxy.UsaPorta
                                                  ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                                                  : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                            {
                                if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = AccountIdentity;
                            }

                            ws.Proxy = proxy;
                        }
                        ws.ClientCertificates.Add(_certificateX509);

                        // The request body is rebuilt and signed for each call from the emitter
                        // data and _numeroRecibo.
                        _xmlRetornoConsulta = ws.ConsultarSituacaoLoteRps(xmlCabecalho, this.MensagemXmlConsultaSituacao());
                    }
                    // Parsing runs after the using block, once the client is disposed; only the
                    // stored string is needed.
                    resultado = ObterRetornoConsultaStatusLoteRps();
                }
                else
                {
                    using (producao.NfseServices ws = new producao.NfseServices())
                    {
                        ws.Url = _urlWebService;

                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            NetworkCredential AccountIdentity = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                            IWebProxy proxy = _configProxy.UsaPorta
                                                  ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                                                  : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                            {
                                if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = AccountIdentity;
                            }

                            ws.Proxy = proxy;
                        }
                        ws.ClientCertificates.Add(_certificateX509);

                        _xmlRetornoConsulta = ws.ConsultarSituacaoLoteRps(xmlCabecalho, this.MensagemXmlConsultaSituacao());
                    }
                    resultado = ObterRetornoConsultaStatusLoteRps();
                }

                // The summary replaces what the parser collected. When Erro is false, the message
                // texts gathered from ListaMensagemRetorno are lost and only lot number and status
                // remain, e.g. "Situação do Lote:" then a new line and "Numero: 15 - Status: "
                // followed by the enum value. ObterRetornoConsultaStatusLoteRps does not set Erro,
                // so which branch runs depends on the value a new RetornoConsultaLoteNFSe starts
                // with.
                mensagem = string.Format("Situação do Lote:{0}{1}",
                                         Environment.NewLine,
                               (resultado.Erro
                                    ? resultado.MensagemRetorno
                                    : string.Format("Numero: {0} - Status: {1}", resultado.NumeroLote, resultado.Situacao)));

                resultado.MensagemRetorno = mensagem;
                return resultado;
            }
            catch (Exception ex)
            {
                var msgErro = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(msgErro);
            }
        }

        /// <summary>
        /// Parses the generic ABRASF status reply, in which each part sits in its own namespace:
        /// lot number and status in the status-service schema, ListaMensagemRetorno unqualified,
        /// MensagemRetorno in tipos_complexos and its fields in tipos_simples.
        /// </summary>
        private RetornoConsultaLoteNFSe ObterRetornoConsultaStatusLoteRps()
        {
            var retorno = new RetornoConsultaLoteNFSe();

            var xDoc = XDocument.Parse(_xmlRetornoConsulta);
            var xRoot = xDoc.Root;
            if (xRoot != null)
            {
                // Missing NumeroLote or Situacao leave the result's defaults in place.
                var numeroLote = xRoot.Element(XName.Get("NumeroLote", "http://www.abrasf.org.br/servico_consultar_situacao_lote_rps.xsd"));
                var situacaoLoteRps = xRoot.Element(XName.Get("Situacao", "http://www.abrasf.org.br/servico_consultar_situacao_lote_rps.xsd"));

                if (numeroLote != null) retorno.NumeroLote = numeroLote.Value;
                // Enum.Parse accepts either a member name or a numeric string; text matching
                // neither throws, and ConsultaWebServiceStatusLote wraps that failure.
                if (situacaoLoteRps != null) retorno.Situacao = (RetornoConsultaLoteNFSe.SituacaoLote)Enum.Parse(typeof(RetornoConsultaLoteNFSe.SituacaoLote), situacaoLoteRps.Value);

                // The list is looked up with no namespace only; a qualified ListaMensagemRetorno
                // is not found and no messages are collected.
                if (xRoot.Element("ListaMensagemRetorno") != null)
                {
                    var listaMensagemRetorno = xRoot.Element("ListaMensagemRetorno");

                    var mensagensRetorno = listaMensagemRetorno.Elements(XName.Get("MensagemRetorno", "http://www.abrasf.org.br/tipos_complexos.xsd"));
                    if (mensagensRetorno != null)
                    {
                        foreach (var mensagemRetorno in mensagensRetorno)
                        {
                            // Codigo and Mensagem are required by the direct .Value calls;
                            // Correcao may be absent and then adds an empty value before the
                            // trailing space.
                            retorno.MensagemRetorno += string.Format("{0}", mensagemRetorno.Element(XName.Get("Codigo", "http://www.abrasf.org.br/tipos_simples.xsd")).Value);
                            retorno.MensagemRetorno += string.Format(" {0}", mensagemRetorno.Element(XName.Get("Mensagem", "http://www.abrasf.org.br/tipos_simples.xsd")).Value);
                            retorno.MensagemRetorno += string.Format(" {0} ", mensagemRetorno.Element(XName.Get("Correcao", "http://www.abrasf.org.br/tipos_simples.xsd"))?.Value);
                        }
                    }
                }
            }
            return retorno;

        }

        /// <summary>
        /// Parses the WSUberaba status reply, with every element in the namespace without .xsd, and
        /// falls back to a fixed text for two statuses when no messages are returned.
        /// </summary>
        private RetornoConsultaLoteNFSe ObterRetornoConsultaStatusLoteRpsWebIssUberaba()
        {
            var retorno = new RetornoConsultaLoteNFSe();
            var tiposComplexos = "http://www.abrasf.org.br/nfse";

            var xDoc = XDocument.Parse(_xmlRetornoConsulta);
            var xRoot = xDoc.Root;
            if (xRoot != null)
            {
                var numeroLote = xRoot.Element(XName.Get("NumeroLote", tiposComplexos));
                var situacaoLoteRps = xRoot.Element(XName.Get("Situacao", tiposComplexos));

                if (numeroLote != null) retorno.NumeroLote = numeroLote.Value;
                // Same parsing rule as the generic status reader: a name or number accepted by
                // Enum.Parse, anything else throws.
                if (situacaoLoteRps != null) retorno.Situacao = (RetornoConsultaLoteNFSe.SituacaoLote)Enum.Parse(typeof(RetornoConsultaLoteNFSe.SituacaoLote), situacaoLoteRps.Value);

                // The list is matched in the nfse namespace or unqualified, while its children
                // and their fields are in the nfse namespace.
                var listaMensagemRetorno = xRoot.Element(XName.Get("ListaMensagemRetorno", tiposComplexos)) ?? xRoot.Element("ListaMensagemRetorno");
                if (listaMensagemRetorno != null)
                {
                    var mensagensRetorno = listaMensagemRetorno.Elements(XName.Get("MensagemRetorno", tiposComplexos));
                    if (mensagensRetorno != null)
                    {
                        foreach (var mensagemRetorno in mensagensRetorno)
                        {
                            retorno.MensagemRetorno = retorno.MensagemRetorno + "Código: " + mensagemRetorno.Element(XName.Get("Codigo", tiposComplexos)).Value;
                            retorno.MensagemRetorno = retorno.MensagemRetorno + " Mensagem: " + mensagemRetorno.Element(XName.Get("Mensagem", tiposComplexos)).Value;
                            retorno.MensagemRetorno = retorno.MensagemRetorno + " Correção: " + mensagemRetorno.Element(XName.Get("Correcao", tiposComplexos))?.Value + " ";
                        }
                    }
                }
                else
                {
                    // Only NaoProcessado and ProcessadoComErro get a fallback text; any other
                    // status leaves MensagemRetorno as constructed.
                    if (retorno.Situacao == RetornoConsultaLoteNFSe.SituacaoLote.NaoProcessado)
                        retorno.MensagemRetorno = "Lote não processado! Aguarde alguns minutos e consulte novamente!";
                    else if (retorno.Situacao == RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComErro)
                        retorno.MensagemRetorno = "Lote Processado com erro. Faça uma consulta por RPS para obter detalhes";
                }
            }

            return retorno;
        }

        /// <summary>
        /// Builds the generic ConsultarSituacaoLoteRpsEnvio body with the prestador data under the
        /// tipos prefix and the stored protocol, then returns it signed.
        /// </summary>
        private string MensagemXmlConsultaSituacao()
        {
            StringBuilder xmlsb = new StringBuilder();

            xmlsb.AppendLine("<ConsultarSituacaoLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/servico_consultar_situacao_lote_rps_envio.xsd\" xmlns:tipos=\"http://www.abrasf.org.br/tipos_complexos.xsd\">");
            xmlsb.AppendLine("<Prestador>");
            xmlsb.AppendLine("<tipos:Cnpj>" + _emitente.CNPJ + "</tipos:Cnpj>");
            xmlsb.AppendLine("<tipos:InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</tipos:InscricaoMunicipal>");
            xmlsb.AppendLine("</Prestador>");
            // Protocolo comes from _numeroRecibo, which the constructor sets to empty and which is
            // changed only by the two Obter...SituacaoLote... builders shown above.
            xmlsb.AppendLine("<Protocolo>" + _numeroRecibo + "</Protocolo>");
            xmlsb.AppendLine("</ConsultarSituacaoLoteRpsEnvio>");

            // The root element name is given as the tag to sign.
            var xmlAssinado = this.AssinarMensagem(xmlsb.ToString(), "ConsultarSituacaoLoteRpsEnvio");

            return xmlAssinado;
        }

        /// <summary>
        /// Creates a signer bound to this instance's certificate and the given XML and passes
        /// tagAAssinar as both arguments of AssinarMensagemXml.
        /// </summary>
        private string AssinarMensagem(string mensagemXml, string tagAAssinar)
        {
            MelleVik.Aplicacao.NFSe.Schema.AssinadorXMLAbrasf assinador = new MelleVik.Aplicacao.NFSe.Schema.AssinadorXMLAbrasf(_certificateX509, mensagemXml);
            return assinador.AssinarMensagemXml(tagAAssinar, tagAAssinar);
        }


        /// <summary>
        /// Stores the IBGE code for ConsultarSituacaoLote and builds the status request. Only code
        /// 3170107 is supported; any other code throws a plain Exception naming the emitter's
        /// TipoSistema.
        /// </summary>
        public string ObterXmlConsultaSituacaoLote(string numRecibo, string codIbgePrestador)
        {
            this._codIbgePrestador = codIbgePrestador;

            // The code is stored before this check, so even a code that then throws still changes
            // the branch that ConsultarSituacaoLote takes later.
            if (codIbgePrestador.Equals("3170107"))
                return this.ObterXmlConsultaSituacaoLoteWebIssUberaba(numRecibo);
            else
                throw new Exception("Consulta Situação do Lote não implementada por Sistema " + _emitente.TipoSistema.ToString());
        }

        /// <summary>
        /// Builds the WSUberaba status body in the namespace without .xsd, with Cnpj directly under
        /// Prestador, and saves the protocol to _numeroRecibo.
        /// </summary>
        public string ObterXmlConsultaSituacaoLoteWebIssUberaba(string numRecibo)
        {

            var tiposCompexos = "http://www.abrasf.org.br/nfse";
            var tiposSimples = "http://www.w3.org/2001/XMLSchema";

            var xmlsb = new StringBuilder();

            _numeroRecibo = numRecibo;

            // Append with no line breaks yields a single-line document that starts with a UTF-8
            // declaration, unlike the AppendLine builders elsewhere in the class.
            xmlsb.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            xmlsb.Append("<ConsultarSituacaoLoteRpsEnvio xmlns=\"" + tiposCompexos + "\" xmlns:xsd=\"" + tiposSimples + "\">");
            xmlsb.Append("<Prestador>");
            xmlsb.Append("<Cnpj>" + _emitente.CNPJ + "</Cnpj>");
            xmlsb.Append("<InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</InscricaoMunicipal>");
            xmlsb.Append("</Prestador>");
            xmlsb.Append("<Protocolo>" + numRecibo + "</Protocolo>");
            xmlsb.Append("</ConsultarSituacaoLoteRpsEnvio>");
            return xmlsb.ToString();
        }
    }
}
