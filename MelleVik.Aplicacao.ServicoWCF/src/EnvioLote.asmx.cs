/*
 * Receives a lot of NF-e or NFC-e notes as XML and sends it to Sefaz: it reads the note model,
 * loads the emitente, its certificate and the state's web service addresses from the repositories,
 * checks the certificate, signs each note, validates the schema, and then sends either a normal
 * lot reception or an EPEC event. The lot is saved through IRepositorioLote and returned as a
 * ResultEnvioLote string. The same class builds NFC-e QR code data and runs Sefaz status queries,
 * which also send an expiry warning by e-mail. EnviarLote keeps its working data in instance
 * fields, so ObterModeloNFDoXml must run before SetarDados, SetarDados before ValidarParametros,
 * and ValidarParametros before ProcessarEnvio.
 */
#region Using

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Services;
using System.Xml;
using System.Xml.Linq;
using Unity;
using MelleVik.Aplicacao.Processador;
using MelleVik.Aplicacao.Sefaz;
using MelleVik.Aplicacao.Sefaz.ValidadorSchema;
using MelleVik.Modelo.Entidades;
using WebService = MelleVik.Modelo.Entidades.WebService;
using MelleVik.Modelo.Repositorios;
using MelleVik.Modelo.Tools;

using System.Net.Mail;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using StatusServicoServidor = MelleVik.Aplicacao.Sefaz.StatusServico;
#endregion

namespace MelleVik.Aplicacao.ServicoWCF
{
    /// <summary>
    /// Summary description for EnvioLote
    /// </summary>
    [WebService(Namespace = "http://MelleVik.WebServices/EnvioLote")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public class EnvioLote : WebServicePadrao
    {
        /// <summary>
        /// Resolves the repositories and processors through ObterDependencia; both constructors
        /// create it, so it is available to every method.
        /// </summary>
        private readonly Registry registry;
        private IRepositorioEmitente repositorioEmitente;
        private IRepositorioWebService repositorioWebService;
        
        /// <summary>
        /// Builds the registry and takes the emitente and web service repositories from it. The
        /// proxy stays null unless the overload below is used.
        /// </summary>
        public EnvioLote()
        {
            registry = new Registry();
            repositorioEmitente = registry.ObterDependencia<IRepositorioEmitente>();
            repositorioWebService = registry.ObterDependencia<IRepositorioWebService>();
        }

        /// <summary>
        /// Stores the proxy handed later to RecepcaoLote, RecepcaoEPEC and the status query
        /// objects; running this() first means the repositories are still resolved.
        /// </summary>
        public EnvioLote(ConfiguracaoProxy _proxy): this()
        {
            this.proxy = _proxy;
        }
        
        /// <summary>
        /// Emitente loaded by CNPJ. The later steps of an EnviarLote call read it, and
        /// ProcessarEnvio overwrites its IE with the IE from the lot XML.
        /// </summary>
        private Emitente emitente;
        
        /// <summary>
        /// Certificate record chosen by name from the emitente's list; each signing and Sefaz call
        /// turns it into an X509Certificate2 through CertificadoX509.
        /// </summary>
        private Certificado certificado; // certificado

        /// <summary>
        /// Sefaz endpoint used for sending. SetarDados sets it first, then VerificarEmissaoSVC or
        /// ProcessarEnvioNotaEPEC may replace it with a national SVC or EPEC endpoint.
        /// </summary>
        private WebService webServiceEnvio;

        /// <summary>
        /// Status service endpoint. SetarDados requires it to be found, and the status query
        /// methods also set it.
        /// </summary>
        private WebService webServiceStatus;

        private ConfiguracaoProxy proxy;

        /// <summary>
        /// Raw XML received by EnviarLote. ProcessarEnvio builds the lot from it, and the EPEC path
        /// signs its evento element.
        /// </summary>
        private string XmlNotasAProcessar;

        /// <summary>
        /// Lot being built and saved. It stays null until ProcessarEnvio runs, so the error path of
        /// EnviarLote has to check for null.
        /// </summary>
        private Lote loteASalvar;

        private TipoAmbiente tipoAmbiente;

        private TipoModeloNF tipoModeloNF;

        /// <summary>
        /// When true, notes are not sent through normal lot reception; ProcessarEnvio sends an EPEC
        /// event instead, unless the lot holds security-form notes.
        /// </summary>
        private bool naoEnviarNotaContingencia;

        /// <summary>
        /// Set by the AssinarXmlNota worker when signing finishes; the calling thread polls it to
        /// know when to stop waiting.
        /// </summary>
        private bool execucaoCompletada;

        /// <summary>
        /// Main entry point. It runs the whole send and always answers with a serialized
        /// ResultEnvioLote, even on failure, so callers must read the status and message inside the
        /// result rather than expect a SOAP fault.
        /// </summary>
        [WebMethod]
        public string EnviarLote(string cnpj, string nomeCertificado, int tipoAmbiente, string notasAProcessar, bool naoEnviarNotaContingencia)
        {
            try
            {
                // In debug mode the incoming XML is written to XmlEnvio.xml before any parsing, so
                // input that fails later can still be inspected.
                if (ConfiguracaoHost.FlagDebug)
                    ConfiguracaoHost.SalvarXmlFuncaoDebug("XmlEnvio.xml", notasAProcessar);

                // The model must be known before SetarDados, because SetarDados picks the QR code
                // endpoint for NFC-e and the authorization endpoint otherwise.
                ObterModeloNFDoXml(notasAProcessar);

                SetarDados(cnpj, nomeCertificado, tipoAmbiente, notasAProcessar, naoEnviarNotaContingencia);

                OnStartProcessing("Ínicio: Enviar Lote");

                // Stays empty unless the certificate expires within the next 30 days; it is passed
                // to the result as MensagemCertificadoExpirado.
                string certificadoValido = string.Empty;

                ResultEnvioLote resultado;

                // ValidarParametros either returns true or throws, so in practice the send is
                // skipped only by an exception.
                if (ValidarParametros())
                {
                    certificadoValido = VerificarValidadeCertificado();
                    // A certificate that expired before today is rejected; one that expires today
                    // still passes, because only the date parts are compared. The date string is
                    // parsed with Convert.ToDateTime, so it uses the current culture.
                    string data = new CertificadoX509().ObterCertificadoX509(this.certificado).GetExpirationDateString();
                    if (Convert.ToDateTime(data).Date < DateTime.Now.Date)
                        throw new Exception("Certificado vencido em " + data);

                    ProcessarEnvio();
                }

                // ResultEnvioLote is built from loteASalvar after ProcessarEnvio has filled in
                // status, receipt and return data.
                resultado = new ResultEnvioLote(this.loteASalvar)
                {
                    MensagemCertificadoExpirado = certificadoValido
                };

                OnEndProcessing("Fim: Enviar Lote");

                return resultado.ToString();
            }
            catch (Exception exc)
            {
                // If the lot was already built, it is marked NAO_ENVIADO_SEFAZ before serializing.
                // If the failure came earlier (emitente, certificate or XML), the result is built
                // from a null lot.
                if (this.loteASalvar != null)
                    this.loteASalvar.StatusLote = StatusLote.NAO_ENVIADO_SEFAZ;
                // The exception message and stack trace go into the returned XML instead of being
                // thrown on to the SOAP caller.
                var resultado = new ResultEnvioLote(this.loteASalvar)
                {
                    MensagemLote = "Mensagem: " + exc.Message,
                    StackTrace = exc.StackTrace
                };

                OnEndProcessing("Fim: Enviar Lote");

                return resultado.ToString();
            }
        }
                
        /// <summary>
        /// Método para retorno dos dados do QRCode e da Hash para assinatura digital
        /// </summary>
        /// <param name="cnpj">CNPJ do Emitente</param>
        /// <param name="chaveAcesso">Chave de Acesso da NFCe</param>
        /// <param name="tipoAmbiente">Ambiente: 1 - Produção, 2: Homologação</param>
        /// <param name="senha">Senha de acesso ao método</param>
        /// <returns></returns>
        [WebMethod]
        public string GetQrCodeHash(string cnpj, string chaveAcesso, int tipoAmbiente, string senha)
        {
            // Builds the NFC-e QR code hash, parameters and consultation link for a key. Every
            // failure returns only the exception message as plain text instead of the
            // ResultGetQrCodeHash XML.
            try
            {
                // Access needs a password equal, by ordinal (case-sensitive) comparison, to the
                // fixed value in the code; a null or empty password is refused.
                if (string.IsNullOrEmpty(senha) || !senha.Equals("SENHA_QRCODE_PLACEHOLDER", StringComparison.Ordinal))
                    throw new Exception("Usuário não autorizado!");

                // A CNPJ is accepted if Utils treats it as alphanumeric or if it parses as a long.
                if (!Utils.IsCnpjAlphanumeric(cnpj) && !long.TryParse(cnpj, out long result))
                    throw new Exception("CNPJ não é um valor válido!");

                // An access key must have exactly 44 characters, because the model is read at a
                // fixed position.
                if (chaveAcesso.Length != 44)
                    throw new Exception("Chave de acesso inválida!");

                // Characters at indexes 20 and 21 hold the model: for a key with "65" there,
                // Enum.Parse reads the numeric string as value 65 and the check below passes as
                // NFCE; any other value fails.
                string modelo = chaveAcesso.Substring(20, 2);
                this.tipoModeloNF = (TipoModeloNF)Enum.Parse(typeof(TipoModeloNF), modelo, true);
                if (this.tipoModeloNF != TipoModeloNF.NFCE)
                    throw new Exception("Modelo informado na chave de acesso não é de NFCe (65)");

                // This call uses the emitente field too, so it replaces any emitente set before on
                // the same instance.
                this.emitente = repositorioEmitente.ObterPorCNPJ(cnpj);

                if (this.emitente == null)
                    throw new Exception("Não encontrado emitente para o CNPJ: " + Utils.FormatarCNPJ(cnpj));

                // Without both the CSC and the Id Token the QR code hash cannot be computed, so
                // the call stops before looking up the web service.
                if (string.IsNullOrEmpty(this.emitente.CodigoCSC) || string.IsNullOrEmpty(this.emitente.IdToken))
                    throw new Exception("Não informado Codigo CSC ou Id Token no cadastro do emitente");

                // The QR code web service record gives both URLChave (passed to the QRCode
                // constructor) and URLQRCode (used for the consultation link).
                this.webServiceEnvio = repositorioWebService.ObterWebServiceEstado(emitente.Estado, (TipoAmbiente)tipoAmbiente, TipoServico.NFE, TipoWebService.TIPO_WEBSERVICE_QRCODE, emitente.VersaoSchema);

                if (this.webServiceEnvio == null)
                    throw new ServicoException("Não foi possível encontrar o webservice de envio.");

                var qrcode = new MelleVik.Aplicacao.Sefaz.ValidadorSchema.QRCode(chaveAcesso, emitente, webServiceEnvio.URLChave);
                // The returned array is read by position: index 0 is the hash, 1 the query
                // parameters, 2 the consultation link.
                string[] dados = qrcode.ObterLinkConsulta(webServiceEnvio.URLQRCode, emitente.Estado, (TipoAmbiente)tipoAmbiente);

                // The XML is built by string concatenation, so the three values are inserted
                // exactly as QRCode returned them.
                StringBuilder versaoRetorno = new StringBuilder();
                versaoRetorno.Append("<ResultGetQrCodeHash>");
                versaoRetorno.Append("<HashQrCode>" + dados[0] + "</HashQrCode>");
                versaoRetorno.Append("<ParametrosQrCode>" + dados[1] + "</ParametrosQrCode>");
                versaoRetorno.Append("<LinkConsulta>" + dados[2] + "</LinkConsulta>");
                versaoRetorno.Append("</ResultGetQrCodeHash>");
                return versaoRetorno.ToString();
            }
            catch (Exception exc)
            {
                return exc.Message;
            }
        }
        
        /// <summary>
        /// Sets tipoModeloNF from the mod element of the first note. The NFe (or infNFe) element is
        /// looked up directly under the root, then infNFe, ide and mod under it; if any step is
        /// missing, the model falls back to NFE.
        /// </summary>
        private void ObterModeloNFDoXml(string _xmlNotas)
        {
            try
            {
                // A string that is not well-formed XML throws here and comes out as a
                // ServicoException with the parse error in its message.
                XDocument xdoc = XDocument.Parse(_xmlNotas);
                XElement xmlRoot = xdoc.Root;

                XElement eNFe = xmlRoot.Element(XName.Get("NFe", "http://www.portalfiscal.inf.br/nfe"));
                if (eNFe == null)
                {
                    eNFe = xmlRoot.Element(XName.Get("infNFe", "http://www.portalfiscal.inf.br/nfe"));
                }

                //Pega o modelo da nota
                if (eNFe == null)
                {
                    this.tipoModeloNF = TipoModeloNF.NFE;
                    return;
                }

                XElement infNFe = eNFe.Element(XName.Get("infNFe", "http://www.portalfiscal.inf.br/nfe"));
                if (infNFe == null)
                {
                    this.tipoModeloNF = TipoModeloNF.NFE;
                    return;
                }

                XElement ide = infNFe.Element(XName.Get("ide", "http://www.portalfiscal.inf.br/nfe"));
                if (ide == null)
                {
                    this.tipoModeloNF = TipoModeloNF.NFE;
                    return;
                }

                XElement xMod = ide.Element(XName.Get("mod", "http://www.portalfiscal.inf.br/nfe"));

                if (xMod == null)
                {
                    this.tipoModeloNF = TipoModeloNF.NFE;
                    return;
                }

                // Enum.Parse takes the text of mod, such as "65", and ignores case; a value it
                // cannot parse throws and is wrapped below.
                this.tipoModeloNF = (TipoModeloNF)Enum.Parse(typeof(TipoModeloNF), xMod.Value, true);
            }
            catch (Exception exc)
            {
                throw new ServicoException("Erro ao obter Modelo da Nota: " + exc.Message);
            }
        }

        /// <summary>
        /// Método responsável por mostrar mensagem caso certificado digital
        /// esteja próximo de vencer, ou seja, 30 dias antes de vencer
        /// </summary>
        /// <returns></returns>
        private string VerificarValidadeCertificado()
        {
            // Returns a warning when the certificate expires within 30 days and an empty string
            // otherwise. For example, expiry 20 days away is 10 days before today+30, so the
            // warning is returned.
            try
            {
                string data = new CertificadoX509().ObterCertificadoX509(this.certificado).GetExpirationDateString();

                DateTime dthoje = DateTime.Now.AddDays(30);
                // If the expiry string cannot be parsed as a date, the inner catch leaves the
                // warning out and the method returns empty instead of failing.
                try
                {
                    if (dthoje.Date >= Convert.ToDateTime(data).Date)
                        return " Certificado digital vence em: " + data;
                }
                catch (Exception) { }

                return string.Empty;
            }
            catch (Exception exc)
            {

                // Failure to load the certificate is reported with the inner exception message
                // when there is one, else with the stack trace.
                throw new ServicoException("Não foi possível verificar a validade do certificado digital. " + exc.Message + (exc.InnerException != null ? exc.InnerException.Message : exc.StackTrace));
            }

        }

        /// <summary>
        /// Método que valida se o certificado está instalado/conectado na máquina
        /// </summary>
        private void ValidarCertificadoEstaConectado()
        {
            // Reading PrivateKey forces access to the certificate's private key, so a certificate
            // that is missing or has no usable key fails here.
            try
            {
                var certificado = new CertificadoX509().ObterCertificadoX509(this.certificado);
                if (this.certificado != null)
                {
                    var PrivateKey = certificado.PrivateKey;
                }
            }
            catch (Exception exc)
            {
                // Any access failure becomes an ApplicationException asking to reconnect or
                // reinstall the certificate, with the original message added.
                throw new ApplicationException("Ocorreram problemas ao acessar o certificado. Verifique se o mesmo está conectado/instalado corretamente." + Environment.NewLine + exc.Message);
            }
        }

        /// <summary>
        /// Método que validar os dados: cnpj, tipo do ambiente, existencia do certificado, emitente.
        /// </summary>
        private bool ValidarParametros()
        {
            // First checks that the certificate can be loaded at all, reporting its name and
            // TipoLocal, then checks that its private key can be reached. It returns true or
            // throws.
            try
            {
                CertificadoX509 cert = new CertificadoX509();
                cert.ObterCertificadoX509(this.certificado);
            }
            catch (Exception exc)
            {
                throw new ServicoException("Nao foi possivel acessar o certificadoX509 " + this.certificado.Nome +
                    string.Format(" em {0}.\nMensagem {1} {2}", this.certificado.TipoLocal, exc.Message, exc.StackTrace));
            }

            ValidarCertificadoEstaConectado();

            return true;
        }

        /// <summary>
        /// If any note carries the SVCAN or SVCRS key emission type, webServiceEnvio is replaced
        /// with the national contingency authorization endpoint. When both kinds appear, SVCRS wins
        /// because it is assigned last; with neither, the endpoint from SetarDados is kept.
        /// </summary>
        private void VerificarEmissaoSVC(Lote lote)
        {
            try
            {
                //modo de emissão SVCAN
                var listaSVCAN = from x in lote.ListaDeNotasFiscais
                                 where x.TipoEmissaoChave == (int)TipoEmissao.SCAN
                                 select x;

                //modo de emissão SVCRS
                var listaSVCRS = from x in lote.ListaDeNotasFiscais
                                 where x.TipoEmissaoChave == (int)TipoEmissao.SVRS
                                 select x;

                // Only the key emission type (TipoEmissaoChave) is checked here, not TipoEmissao
                // as in the EPEC and security-form checks.
                if (listaSVCAN.Count() > 0)
                    this.webServiceEnvio = repositorioWebService.ObterWebServiceNacional(this.tipoAmbiente, TipoServico.SVCAN, TipoWebService.TIPO_WEBSERVICE_AUTORIZACAO, emitente.VersaoSchema);

                if (listaSVCRS.Count() > 0)
                    this.webServiceEnvio = repositorioWebService.ObterWebServiceNacional(this.tipoAmbiente, TipoServico.SVCRS, TipoWebService.TIPO_WEBSERVICE_AUTORIZACAO, emitente.VersaoSchema);


                // Also throws when a contingency lookup returned null, since that null overwrote
                // the state endpoint.
                if (this.webServiceEnvio == null)
                {
                    throw new System.ApplicationException("Não foi possível encontrar webService de Contingência SVC. Verifique os dados no banco e tente novamente.");
                }
            }
            catch (Exception exc)
            {

                throw new ServicoException("Não foi possível verificar se o modo de emissão é Contingência SVC. " + exc.Message + (exc.InnerException != null ? exc.InnerException.Message : exc.StackTrace));
            }
        }

        /// <summary>
        /// True if at least one note in the lot has EPEC contingency emission.
        /// </summary>
        private bool VerificarEmissaoNotaEPEC(Lote lote)
        {
            var lista = from x in lote.ListaDeNotasFiscais
                        where x.TipoEmissao == (int)TipoEmissao.CONTIGENCIA_EPEC
                        select x;

            return lista.Any();
        }

        /// <summary>
        /// True if any note uses the SCAN or SVRS security-form contingency types; ProcessarEnvio
        /// uses this to decide whether to send EPEC.
        /// </summary>
        private bool VerificarEmissaoNotaFS(Lote lote)
        {
            var lista = from x in lote.ListaDeNotasFiscais
                        where x.TipoEmissao == (int)TipoEmissao.CONTIGENCIA_SCAN || x.TipoEmissao == (int)TipoEmissao.CONTIGENCIA_FORMULARIO_SEGURANCA_SVRS
                        select x;

            return lista.Any();
        }

        /// <summary>
        /// Sends the EPEC event for the lot to the national recepção de evento endpoint and saves
        /// the lot with the event return as both lot XML and event return XML.
        /// </summary>
        private void ProcessarEnvioNotaEPEC()
        {
            var repLote = this.registry.ObterDependencia<IRepositorioLote>();

            try
            {
                this.webServiceEnvio = repositorioWebService.ObterWebServiceNacional(this.tipoAmbiente, TipoServico.EPEC, TipoWebService.TIPO_WEBSERVICE_RECEPCAO_EVENTO, emitente.VersaoSchema);
                if (this.webServiceEnvio == null)
                {
                    throw new ServicoException("Não foi encontrado nenhum webservice " +
                            string.Format("cadastrado do Tipo EPEC com ambiente de {0}", this.tipoAmbiente));
                }

                // The incoming XML is signed here, and that signed XML is what RecepcaoEPEC sends,
                // not a lot rebuilt from the notes.
                string xmlASalvar = this.AssinarXMLEPEC(this.XmlNotasAProcessar);

                var recepcaoEPEC = new RecepcaoEPEC(loteASalvar, tipoAmbiente, webServiceEnvio.URL, new CertificadoX509().ObterCertificadoX509(certificado), emitente, proxy, xmlASalvar);
                var retornoRecepcao = recepcaoEPEC.EnviarEPEC();

                // Only the two EPEC success codes defined on RecepcaoEPEC are accepted; any other
                // code stops before the lot is saved.
                if (retornoRecepcao.Cstat != RecepcaoEPEC.EPECAutorizado && retornoRecepcao.Cstat != RecepcaoEPEC.EPECRegistrado)
                {
                    throw new ServicoException("Não foi possível enviar o lote em EPEC - " + retornoRecepcao.Mensagem);
                }

                this.loteASalvar.WebService = this.webServiceEnvio;
                this.loteASalvar.SetXmlLoteGerado(retornoRecepcao.XmlRetorno);
                this.loteASalvar.SetXmlRetEvento(retornoRecepcao.XmlRetorno);
                this.loteASalvar.TipoAmbiente = webServiceEnvio.TipoAmbiente;
                this.loteASalvar.TipoServico = webServiceEnvio.TipoServico;
                // The EPEC registration number is stored in NumeroRecibo, the field that holds the
                // receipt number on the normal path.
                this.loteASalvar.NumeroRecibo = retornoRecepcao.NumeroRegistroEPEC;

                repLote.Salvar(this.loteASalvar); 

            }
            catch (ServicoException exc)
            {
                // ServicoException passes through unwrapped so its message keeps a single prefix.
                throw exc;
            }
            catch (Exception exc)
            {
                // For other failures, such as a timeout, the lot is still saved without return
                // data, on a best-effort basis; a failure to save is ignored and the original
                // error is reported.
                try
                {
                    this.loteASalvar.WebService = this.webServiceEnvio;
                    repLote.Salvar(this.loteASalvar); // salvar o lote, sem os retornos no caso de cair no estouro de timeout exc

                }
                catch (Exception) { }

                string strInnerEx = exc.InnerException != null ? exc.InnerException.Message : "";
                throw new ServicoException("Não foi possível enviar o lote em EPEC. " + exc.Message + strInnerEx);
            }
        }

        /// <summary>
        /// Builds the lot from the XML, picks the endpoint, signs each note (and adds a new QR code
        /// for NFC-e), validates the schema, then sends by EPEC or by normal reception. In every
        /// branch that reaches Sefaz, or fails schema validation, the lot is saved.
        /// </summary>
        private void ProcessarEnvio()
        {
            var processadorLote = this.registry.ObterDependencia<IProcessadorLote>();

            this.loteASalvar = processadorLote.ObterLote(this.XmlNotasAProcessar);

            //salvar webservice do modo de emissão SVCRS/SVCAN
            VerificarEmissaoSVC(this.loteASalvar);

            // The emitente and endpoint held by this instance replace whatever came from parsing
            // the XML. Only the IE from the XML's emitente is kept, copied onto the repository
            // emitente first.
            this.loteASalvar.Certificado = this.certificado;

            if (this.loteASalvar.Emitente != null)
            {
                this.emitente.IE = this.loteASalvar.Emitente.IE;
            }

            this.loteASalvar.Emitente = this.emitente;
            this.loteASalvar.WebService = this.webServiceEnvio;
            this.loteASalvar.TipoAmbiente = webServiceEnvio.TipoAmbiente;
            this.loteASalvar.TipoServico = webServiceEnvio.TipoServico;
            this.loteASalvar.TipoWebService = webServiceEnvio.TipoWebService;

            // Each note is linked to the repository emitente's Id and signed with the same
            // certificate before the lot XML is built.
            foreach (var notaFiscal in this.loteASalvar.ListaDeNotasFiscais)
            {
                //obs. pegar da tag emit, nao do lote
                notaFiscal.IdEmitente = this.emitente.Id;
                var assinadorArquivoXml = new AssinadorArquivoXml(new CertificadoX509().ObterCertificadoX509(this.certificado), notaFiscal);
                assinadorArquivoXml.AssinarXml();

                // For NFC-e the QR code is computed again after signing; the note XML is replaced
                // only when CalcularLink returns true.
                if (this.tipoModeloNF == TipoModeloNF.NFCE)
                {
                    //Estrategia: o XML gerado já vem com a hashQrCode, 
                    // mas para a contingencia offline precisa-se gerar um novo QRCode para enviar a Sefaz
                    var qrcode = new MelleVik.Aplicacao.Sefaz.ValidadorSchema.QRCode(emitente, notaFiscal.NotaXml, webServiceEnvio.URLChave);
                    if (qrcode.CalcularLink())
                    {
                        qrcode.GerarLinkConsulta(webServiceEnvio.URLQRCode, emitente.Estado, this.tipoAmbiente);
                        qrcode.AddLinkQRCode();
                        notaFiscal.NotaXml = qrcode.ArquivoXML;
                    }
                }
            }

            var repLote = this.registry.ObterDependencia<IRepositorioLote>();

            ValidacaoLote validacaoLote = new ValidacaoLote(this.loteASalvar);
            // On schema errors the lot is still saved, with its generated XML and an empty
            // receipt, so the failed attempt is recorded before the exception.
            if (!string.IsNullOrEmpty(validacaoLote.ValidaSchemaXml()))
            {
                string mensErros = validacaoLote.ValidaSchemaXml();
                this.loteASalvar.SetXmlLoteGerado(Util.ObterXMLLote(this.loteASalvar, this.tipoModeloNF));
                this.loteASalvar.NumeroRecibo = string.Empty;
                repLote.Salvar(this.loteASalvar);
                throw new ServicoException("Lote com problemas de validacao de schema. Erros: " + mensErros);
            }

            // With the flag set, EPEC runs only when no note uses security-form contingency. If
            // such notes exist, nothing is sent and this method saves nothing further.
            if (naoEnviarNotaContingencia)
            {
                if (!VerificarEmissaoNotaFS(this.loteASalvar))
                {
                    ProcessarEnvioNotaEPEC();
                }
            }
            else
            {
                // The lot XML is generated before sending so the saved lot holds exactly what was
                // sent even if the send fails.
                this.loteASalvar.SetXmlLoteGerado(Util.ObterXMLLote(this.loteASalvar, this.tipoModeloNF));

                try
                {
                    var recepcao = new RecepcaoLote(this.loteASalvar, new CertificadoX509().ObterCertificadoX509(this.certificado), this.proxy);

                    OnStartProcessing("Ínicio: Enviar Lote - Comunicação WebService");

                    recepcao.EnviarLote();

                    OnEndProcessing("Fim: Enviar Lote - Comunicação WebService");

                    // A lot Sefaz did not receive is reported with Sefaz's XMotivo text; the catch
                    // below still saves the lot.
                    if (!recepcao.LoteRecebidoPelaSefaz())
                    {
                        string mens = recepcao.RetornoEnvioLote.XMotivo;
                        throw new ApplicationException(mens);
                    }


                    this.loteASalvar.StatusLote = recepcao.ObterStatusLote();
                    this.loteASalvar.NumeroRecibo = recepcao.RetornoEnvioLote.NRec;
                    this.loteASalvar.TempoMedioResposta = recepcao.RetornoEnvioLote.TMed;

                    //Atualizar as notas aqui
                    if (this.loteASalvar.StatusLote == StatusLote.PROCESSADO)
                    {
                        try
                        {
                            AtualizaLote.RealizaAtualizacaoLote(this.loteASalvar, recepcao.RetornoEnvioLote.XmlRetornoServico);
                        }
                        catch (Exception exc)
                        {
                            throw new ServicoException("Nao foi possivel atualizar o Lote. Mensagem: " + exc.Message);
                        }
                    }

                    repLote.Salvar(this.loteASalvar); // salvar o lote, sem os retornos no caso de cair no estouro de timeout exc

                }
                catch (Exception exc)
                {
                    // Any failure in sending or updating ends here. The lot is saved again with a
                    // non-null receipt, and a save failure is added to the thrown message.
                    string msErr = string.Empty;

                    try
                    {
                        if (string.IsNullOrEmpty(this.loteASalvar.NumeroRecibo))
                            this.loteASalvar.NumeroRecibo = string.Empty;
                        repLote.Salvar(this.loteASalvar); // salvar o lote, sem os retornos no caso de cair no estouro de timeout exc

                    }
                    catch (Exception ex)
                    {
                        msErr = "Erro ao salvar lote: " + ex.Message;
                    }

                    if (!string.IsNullOrEmpty(msErr))
                        throw new ServicoException("Nao foi possivel enviar o lote. Mensagem: " + exc.Message + " - " + msErr + " ");
                    else
                        throw new ServicoException("Nao foi possivel enviar o lote. Mensagem: " + exc.Message);
                }
            }
        }

        /// <summary>
        /// <p>Método para assinar a Nota</p>
        /// <p>Se erro aconteça dispara exceção</p>
        /// </summary>
        private void AssinarXmlNota(NotaFiscal nota)
        {
            // Signs one note on a thread-pool thread while the caller polls the completion flag,
            // giving up after 15 seconds with a ServicoException that carries ResultMensagem code
            // M00001 and the note.
            execucaoCompletada = false;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                var assinadorArquivoXml = new AssinadorArquivoXml(new CertificadoX509().ObterCertificadoX509(this.certificado), nota);
                assinadorArquivoXml.AssinarXml();

                if (this.tipoModeloNF == TipoModeloNF.NFCE)
                {
                    //Estrategia: o XML gerado já vem com a hashQrCode, 
                    // mas para a contingencia offline precisa-se gerar um novo QRCode para enviar a Sefaz
                    var qrcode = new MelleVik.Aplicacao.Sefaz.ValidadorSchema.QRCode(emitente, nota.NotaXml, webServiceEnvio.URLChave);
                    if (qrcode.CalcularLink())
                    {
                        qrcode.GerarLinkConsulta(webServiceEnvio.URLQRCode, emitente.Estado, this.tipoAmbiente);
                        qrcode.AddLinkQRCode();
                        nota.NotaXml = qrcode.ArquivoXML;
                    }
                }
                execucaoCompletada = true;
            });
            // The wait loop checks the elapsed time against the start on each pass and throws once
            // more than 15 seconds have passed without the flag being set.
            var t1 = DateTime.Now;
            while (!execucaoCompletada)
            {
                if (DateTime.Now.Subtract(t1).TotalSeconds > 15)
                {
                    string mens = @"Ocorreram problemas ao acessar o certificado digital." + Environment.NewLine +
                        @"Certificado está inacessível, tente reconectar ou reinstalar.";

                    var resultado = new ResultMensagem("M00001", mens, nota);
                    throw new ServicoException(resultado.ToString());
                }
            }
        }

        /// <summary>
        /// Signs the evento element of an EPEC request and returns the whole root as XML with the
        /// signed evento in place of the original.
        /// </summary>
        private string AssinarXMLEPEC(string xmlEnvioEPEC)
        {
            XDocument doc = XDocument.Parse(xmlEnvioEPEC);
            XElement eEvento = doc.Root.Element(XName.Get("{http://www.portalfiscal.inf.br/nfe}evento"));
            // LancarSetNulo is called with codes M00045 to M00047 for a missing evento, infEvento
            // or Id attribute.
            ServicoException.LancarSetNulo(eEvento, "Não foi encontrado a tag 'evento' no xml de EPEC.", "M00045");

            XElement eInfEvento = eEvento.Element(XName.Get("{http://www.portalfiscal.inf.br/nfe}infEvento"));
            ServicoException.LancarSetNulo(eInfEvento, "Não foi encontrado a tag 'infEvento' no xml de EPEC.", "M00046");

            var xAttrId = eInfEvento.Attribute("Id");
            ServicoException.LancarSetNulo(xAttrId, "Não foi encontrado o atributdo 'Id' do elemento 'infEvento' no xml de EPEC.", "M00047");

            // Any existing XML-DSig Signature on the evento is removed first so the signature
            // covers the element without the old one.
            XElement oldSignature = eEvento.Element(XName.Get("{http://www.w3.org/2000/09/xmldsig#}Signature"));
            if (oldSignature != null)
            {
                oldSignature.Remove();
            }
            using (XmlReader reader = eEvento.CreateReader())
            {
                reader.MoveToContent();
                string xmlParaAssinar = reader.ReadOuterXml();

                AssinadorArquivoXml assinador = new AssinadorArquivoXml(new CertificadoX509().ObterCertificadoX509(this.certificado), xmlParaAssinar);
                // The signature reference points to the infEvento Id, e.g. Id "ID123" becomes
                // "#ID123".
                string idRef = "#" + xAttrId.Value;
                string xmlAssinado = assinador.AssinarMensagemXml(idRef, null);

                // The signed evento is appended as the root's last child, so it ends up after any
                // siblings that followed the original.
                eEvento.Remove();
                XDocument docEventoAssinado = XDocument.Parse(xmlAssinado);
                XElement elementoAssinado = docEventoAssinado.Root;
                doc.Root.Add(elementoAssinado);

                using (XmlReader r = doc.Root.CreateReader())
                {
                    r.MoveToContent();
                    return r.ReadOuterXml();
                }
            }
        }

        /// <summary>
        /// Loads the emitente, certificate, environment and both endpoints into fields for the
        /// later steps. It relies on tipoModeloNF already being set, and wraps every failure in a
        /// ServicoException prefixed "Erro ao Setar Dados Envio Lote".
        /// </summary>
        private void SetarDados(string cnpj, string nomeCertificado, int tipoAmbiente, string notasAProcessar, bool naoEnviarNotaContingencia)
        {
            try
            {
                this.emitente = repositorioEmitente.ObterPorCNPJ(cnpj);
                if (this.emitente == null)
                {
                    throw new ServicoException("Não foi encontrado nenhum emitente com o CNPJ " + cnpj + " ");
                }

                // The certificate is the first one whose Nome matches exactly; an emitente with no
                // certificate list leaves it null and fails below.
                if (this.emitente.ListaDeCertificados != null)
                    this.certificado = this.emitente.ListaDeCertificados.Where(x => x.Nome == nomeCertificado).FirstOrDefault();

                if (this.certificado == null)
                {
                    throw new ServicoException("Não foi encontrado nenhum certificado com o nome " + nomeCertificado + " para o emitente " + this.emitente.RazaoSocial + " - " + this.emitente.CNPJ);
                }

                try
                {
                    // The integer is parsed through its string form, so the environment numbers
                    // match TipoAmbiente's numeric values.
                    this.tipoAmbiente = (TipoAmbiente)Enum.Parse(typeof(TipoAmbiente), tipoAmbiente.ToString());
                }
                catch (Exception exc)
                {
                    throw new ServicoException(string.Format("Não foi possível encontrar o tipo de ambiente solicitado {0}. Exceção {1} {2}",
                        tipoAmbiente, exc.Message, exc.StackTrace));
                }


                // NFC-e needs the CSC and token, and uses the QR code endpoint, whose URLChave and
                // URLQRCode ProcessarEnvio needs; NF-e uses the authorization endpoint.
                if (this.tipoModeloNF == TipoModeloNF.NFCE)
                {
                    if (string.IsNullOrEmpty(this.emitente.CodigoCSC) || string.IsNullOrEmpty(this.emitente.IdToken))
                        throw new ServicoException("Código CSC ou Token não informado no Host. Favor realizar o cadastro.");

                    this.webServiceEnvio = repositorioWebService.ObterWebServiceEstado(this.emitente.Estado, this.tipoAmbiente, TipoServico.NFE, TipoWebService.TIPO_WEBSERVICE_QRCODE, emitente.VersaoSchema);
                }
                else
                    this.webServiceEnvio = repositorioWebService.ObterWebServiceEstado(this.emitente.Estado, this.tipoAmbiente, TipoServico.NFE, TipoWebService.TIPO_WEBSERVICE_AUTORIZACAO, emitente.VersaoSchema);

                if (this.webServiceEnvio == null )
                {
                    throw new ServicoException("Não foi possível encontrar o webservice de envio com os dados informados. Verifique os endereços cadastrados no banco de dados(WebService) e o tipo de ambiente informado.");
                }

                // The status endpoint has to exist for the send to continue; NFC-e looks up
                // StatusServicoNFCe and NF-e looks up the standard status type.
                if (this.tipoModeloNF == TipoModeloNF.NFCE)
                    this.webServiceStatus = repositorioWebService.ObterWebServiceEstado(this.emitente.Estado, this.tipoAmbiente, TipoServico.NFE, TipoWebService.StatusServicoNFCe, emitente.VersaoSchema);
                else
                    this.webServiceStatus = repositorioWebService.ObterWebServiceEstado(this.emitente.Estado, this.tipoAmbiente, TipoServico.NFE, TipoWebService.TIPO_WEBSERVICE_STATUS_SERVICO, emitente.VersaoSchema);

                if (this.webServiceStatus == null)
                {
                    throw new ServicoException("Não foi possível encontrar o webservice de status com os dados informados. Verifique os endereços cadastrados no banco de dados(WebService) e o tipo de ambiente informado.");
                }

                // The XML and flag are stored only after every lookup succeeds.
                this.XmlNotasAProcessar = notasAProcessar;
                this.naoEnviarNotaContingencia = naoEnviarNotaContingencia;
            }
            catch (Exception exc)
            {
                throw new ServicoException("Erro ao Setar Dados Envio Lote: " + exc.Message);
            }
        }

        /// <summary>
        /// Runs the status query with the default request XML, since passing null leaves
        /// XmlConsultaStatus unset.
        /// </summary>
        public string ConsultaStatusServicoWebService(string cnpj, string nomeCertificado, int tipoAmbiente)
        {
            return this.ConsultaStatusServicoWebService(cnpj, nomeCertificado, tipoAmbiente, null);
        }

        /// <summary>
        /// Método para obter Consulta Status do Serviço diretamente do WebService da Sefaz
        /// </summary>
        /// <param name="cnpj">CNPJ do Emitente</param>
        /// <param name="nomeCertificado">Nome do Certificado</param>
        /// <param name="tipoAmbiente">Tipo do Ambiente (Produção ou Homologação)</param>
        /// <param name="xmlConsultaStatusServico">XML para consulta do Status</param>
        /// <returns>DataProcessamento - Validade do Certificado - MensagemRetorno</returns>
        public string ConsultaStatusServicoWebService(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlConsultaStatusServico)
        {
            //Verificar se o emitente tem cadastrado o certificado que deseja utilizar
            var emitente = repositorioEmitente.ObterPorCNPJ(cnpj);
            // The emitente is kept in a local here, not in the field used by EnviarLote.
            if (emitente == null)
            {
                throw new ServicoException("Não foi encontrado nenhum emitente com o CNPJ: " + cnpj);
            }

            //Obtem Webservice
            this.webServiceStatus = repositorioWebService.ObterWebServiceEstado(
                        emitente.Estado, (TipoAmbiente)tipoAmbiente, TipoServico.NFE, TipoWebService.TIPO_WEBSERVICE_STATUS_SERVICO, emitente.VersaoSchema);

            if (this.webServiceStatus == null)
            {
                throw new ServicoException("Não foi possível encontrar o webservice de status com os dados informados. Verifique os endereços cadastrados no banco de dados(WebService) e o tipo de ambiente informado.");
            }

            // The certificate is matched by exact name and stored in the field; the first match is
            // used.
            this.certificado = emitente.ListaDeCertificados.Where(x => x.Nome == nomeCertificado).FirstOrDefault();

            if (this.certificado == null)
            {
                throw new ServicoException("Não foi encontrado nenhum certificado com o nome " + nomeCertificado + " para o emitente: " + emitente.RazaoSocial + " - " + emitente.CNPJ);
            }

            //Obtem Certificado
            X509Certificate2 X509Certificado;
            try
            {
                CertificadoX509 cert = new CertificadoX509();
                X509Certificado = cert.ObterCertificadoX509(this.certificado);
            }
            catch (Exception exc)
            {
                throw new ServicoException("Nao foi possivel acessar o certificadoX509 \"" + this.certificado.Nome + "\" " +
                    string.Format("em {0}\\My. Mensagem {1} {2}", this.certificado.TipoLocal, exc.Message, exc.StackTrace));
            }

            string dtExpiraCertificado;
            // Verificar validade certificado
            try
            {
                // Reading PrivateKey checks that the key can be reached before the expiry test.
                if (this.certificado != null)
                {
                    var PrivateKey = X509Certificado.PrivateKey;
                }

                var dtValidadeCert = Convert.ToDateTime(X509Certificado.GetExpirationDateString());
                // The warning window here is 15 days: expiry 10 days away is before today+15, so
                // the "vence em" text is used and the warning e-mail is attempted.
                var dthoje = DateTime.Now.AddDays(15);
                if (dthoje.Date >= dtValidadeCert.Date)
                {
                    dtExpiraCertificado = string.Format(" Certificado Digital vence em: {0:dd/MM/yyyy}", dtValidadeCert);
                    EnviarEmail(dtExpiraCertificado, this.certificado.Nome, emitente);

                }
                else
                {
                    dtExpiraCertificado = string.Format(" Validade do Certificado: {0:dd/MM/yyyy}", dtValidadeCert);
                }
            }
            catch (Exception exc)
            {
                throw new ServicoException("Ocorreram problemas ao acessar o certificado. Verifique se o mesmo está conectado/instalado corretamente." + Environment.NewLine + exc.Message);
            }

            //Chama Status Servico
            X509Certificate2 certificado = X509Certificado;
            StatusServicoServidor statusServicoServidor = new StatusServicoServidor(emitente, (TipoAmbiente)tipoAmbiente, certificado, webServiceStatus.URL, this.proxy);

            string cstat;
            string mensagemRetorno;
            try
            {
                statusServicoServidor.XmlConsultaStatus = null;
                // A caller-supplied request XML replaces the default only when it is not empty.
                if (!string.IsNullOrEmpty(xmlConsultaStatusServico))
                {
                    statusServicoServidor.XmlConsultaStatus = xmlConsultaStatusServico;
                }

                statusServicoServidor.VerificarStatusServico();
                cstat = statusServicoServidor.VerificarRetorno().Cstat;
                mensagemRetorno = statusServicoServidor.VerificarRetorno().MensagemRetorno;

                string excMensagem = string.Empty;
                // Code 107 adds Sefaz's message to the result; 108 and 109 throw, and the catch
                // below wraps them in the connection message; any other code leaves the message
                // part empty.
                switch (cstat)
                {
                    case "107":
                        excMensagem = mensagemRetorno;
                        break;
                    case "108":
                        throw new ServicoException("108-Serviço Paralisado Temporariamente.");
                    case "109":
                        throw new ServicoException("109-Serviço Paralisado sem Previsão.");
                }

                string dtHoraProcessamento = statusServicoServidor.VerificarRetorno().DataProcessamento.ToString("dd/MM/yyyy HH:mm:ss");

                // Result format: processing time as dd/MM/yyyy HH:mm:ss, then the certificate
                // text, then the message, separated by " - ".
                string mensagemRetornoFinal = dtHoraProcessamento + " - " + dtExpiraCertificado + " - " + excMensagem;

                return mensagemRetornoFinal;
            }
            catch (Exception exc)
            {
                throw new ServicoException("Não foi posssível conectar com a Sefaz. Verifique se a Sefaz está disponível pelo site: "
                    + "http://www.nfe.fazenda.gov.br/portal/disponibilidade.aspx?versao=0.00&tipoConteudo=Skeuqr8PQBY= "
                    + "Mensagem: " + exc.Message);
            }
        }


        /// <summary>
        /// Same steps as ConsultaStatusServicoWebService, but with the NFC-e status endpoint, and
        /// with the certificate text before the processing time in the result.
        /// </summary>
        public string ConsultaStatusServicoNFCe(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlConsultaStatusServico)
        {
            var emitente = repositorioEmitente.ObterPorCNPJ(cnpj);

            if (emitente == null)
            {
                throw new ServicoException("Não foi encontrado nenhum emitente com o CNPJ: " + cnpj + " ");
            }

            this.webServiceStatus = repositorioWebService.ObterWebServiceEstado(
                          emitente.Estado, (TipoAmbiente)tipoAmbiente, TipoServico.NFE, TipoWebService.StatusServicoNFCe, emitente.VersaoSchema);

            if (this.webServiceStatus == null)
            {
                throw new ServicoException("Não foi possível encontrar o webservice de status com os dados informados. Verifique os endereços cadastrados no banco de dados(WebService) e o tipo de ambiente informado.");
            }

            this.certificado = emitente.ListaDeCertificados.Where(x => x.Nome == nomeCertificado).FirstOrDefault();
            if (this.certificado == null)
            {
                throw new ServicoException("Não foi encontrado nenhum certificado com o nome " + nomeCertificado + " para o emitente: " + emitente.RazaoSocial + " - " + emitente.CNPJ);
            }

            try
            {
                CertificadoX509 cert = new CertificadoX509();
                cert.ObterCertificadoX509(this.certificado);
            }
            catch (Exception exc)
            {
                throw new ServicoException("Nao foi possivel acessar o certificadoX509 '" + this.certificado.Nome + "' " +
                    string.Format("em {0}\\My. Mensagem {1} {2}", this.certificado.TipoLocal, exc.Message, exc.StackTrace));
            }

            string dtExpiraCertificado;
            // Verificar validade certificado
            X509Certificate2 X509Certificado; ;
            try
            {
                // The certificate is loaded again here, and PrivateKey is read so that a missing
                // key fails inside this try.
                X509Certificado = new CertificadoX509().ObterCertificadoX509(this.certificado);

                if (this.certificado != null)
                {
                    var PrivateKey = X509Certificado.PrivateKey;
                }

                var dtValidadeCert = Convert.ToDateTime(new CertificadoX509().ObterCertificadoX509(this.certificado).GetExpirationDateString());
                // The same 15-day window applies as in the NF-e status query, with the same
                // warning e-mail.
                var dthoje = DateTime.Now.AddDays(15);
                if (dthoje.Date >= dtValidadeCert.Date)
                {
                    dtExpiraCertificado = string.Format(" Certificado Digital vence em: {0:dd/MM/yyyy}", dtValidadeCert);
                    EnviarEmail(dtExpiraCertificado, this.certificado.Nome, emitente);
                }
                else
                {
                    dtExpiraCertificado = string.Format(" Validade do Certificado: {0:dd/MM/yyyy}", dtValidadeCert);
                }
            }
            catch (Exception exc)
            {
                throw new ServicoException("Ocorreram problemas ao acessar o certificado. Verifique se o mesmo está conectado/instalado corretamente." + Environment.NewLine + exc.Message);
            }


            X509Certificate2 certificado = new CertificadoX509().ObterCertificadoX509(this.certificado);
            StatusServicoServidor statusServicoServidor = new StatusServicoServidor(emitente, (TipoAmbiente)tipoAmbiente, certificado, webServiceStatus.URL, this.proxy);
            string cstat;
            string mensagemRetorno;
            try
            {
                statusServicoServidor.XmlConsultaStatus = null;
                if (!string.IsNullOrEmpty(xmlConsultaStatusServico))
                {
                    statusServicoServidor.XmlConsultaStatus = xmlConsultaStatusServico;
                }

                statusServicoServidor.VerificarStatusServico();
                cstat = statusServicoServidor.VerificarRetorno().Cstat;
                mensagemRetorno = statusServicoServidor.VerificarRetorno().MensagemRetorno;
                string excMensagem = string.Empty;
                switch (cstat)
                {
                    // Besides 107, code 225 also passes Sefaz's message through instead of being
                    // treated as an error.
                    case "107":
                        excMensagem = mensagemRetorno;
                        break;
                    case "108":
                        throw new ServicoException("108-Serviço Paralisado Temporariamente.");
                    case "109":
                        throw new ServicoException("109-Serviço Paralisado sem Previsão.");
                    case "225":
                        excMensagem = mensagemRetorno;
                        break;
                }


                string dtHoraProcessamento = statusServicoServidor.VerificarRetorno().DataProcessamento.ToString("dd/MM/yyyy HH:mm:ss");

                // Order differs from the NF-e method: certificate text first, then processing
                // time, then message.
                string mensagemRetornoFinal = dtExpiraCertificado + " - " + dtHoraProcessamento + " - " + excMensagem;

                return mensagemRetornoFinal;
                
            }
            catch (Exception exc)
            {
                throw new ServicoException("Não foi posssível conectar com a Sefaz. Verifique se a Sefaz está disponível pelo site:"
                    + "http://www.nfe.fazenda.gov.br/portal/disponibilidade.aspx?versao=0.00&tipoConteudo=Skeuqr8PQBY= "
                    + "Mensagem: " + exc.Message);
            }
        }


        /// <summary>
        /// Sends the expiry warning to the fixed support address at most once per emitente per
        /// week, using the emitente's own SMTP settings. A log entry saved after a successful send
        /// marks the week as done.
        /// </summary>
        public void EnviarEmail(string mensagem, string nomeCertificado, Emitente emitente)
        {
            try
            {
               
                var repLog = registry.ObterDependencia<IRepositorioLog>();
                GregorianCalendar gc = new GregorianCalendar();
                // The week number comes from the Gregorian calendar with weeks starting on Monday
                // and week 1 being the week that contains the first day of January.
                int nsemana = gc.GetWeekOfYear(DateTime.Now, CalendarWeekRule.FirstDay, DayOfWeek.Monday);

                //verificar se enviou email na semana
                var TestaEmail = repLog.ObterPorSemana(DateTime.Now.Year, nsemana, emitente.Id);
                // An existing log for this year, week and emitente means a warning was already
                // sent, so nothing more is done.
                if (TestaEmail != null)
                    return;

                // Servidor, porta e credenciais vêm da configuração de e-mail do emitente
                emitente.ConfigDanfe.Deserialize();
                Email configEmail = emitente.ConfigDanfe.ConfigDanfe.ConfigEmail;
                // Encrypted settings are decrypted in place before the password is used.
                if (configEmail.Criptografado)
                    configEmail.Descriptografar();

                var sender = new SmtpClient(configEmail.ServidorSmtp, configEmail.Porta);
                sender.Credentials = new NetworkCredential(configEmail.Usuario, configEmail.Senha);
                // SSL is on unless the configuration sets NaoUsarSSL.
                sender.EnableSsl = !configEmail.NaoUsarSSL;

                MailAddress sendeEmail = new MailAddress(configEmail.EmailRemetente, "Suporte Exemplo");
                MailAddress receiveEmail = new MailAddress("suporte@empresa-exemplo.example", "Suporte Exemplo");

                var email = new MailMessage()
                {
                    From = sendeEmail,
                };

                email.To.Add(receiveEmail);

                email.Subject = "Aviso de Vencimento de Certificado Digital";

                email.DeliveryNotificationOptions = DeliveryNotificationOptions.OnSuccess;

                StringBuilder sbMensagem = new StringBuilder();
                sbMensagem.AppendLine("Aviso de vencimento do Certificado: " + nomeCertificado);
                sbMensagem.AppendLine(Environment.NewLine + Environment.NewLine + mensagem);

                email.Body = sbMensagem.ToString();

                // The log is written only after Send returns, so a failed send leaves no log and
                // the warning is tried again on the next status query.
                sender.Send(email);

                Log Log = new Log();
                Log.Id = 0;
                Log.Ano = DateTime.Now.Year;
                Log.Semana = nsemana;
                Log.TipoLog = EnumTipoLog.AVISO_SEMANAL_CERTIFICADO;
                Log.CodEmitente = emitente.Id;
                // The log message joins the expiry text and the certificate name.
                Log.Mensagem = mensagem + ", " + nomeCertificado;
                repLog.Salvar(Log);
            }
            catch (Exception exc)
            {
                // Every failure in sending or logging stops here, so a mail problem does not fail
                // the status query that called this method.
                string erro = exc.Message;
            }

        }
    }
}
