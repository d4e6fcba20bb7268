/*
 * Exposes three SOAP operations that forward a caller's GNRE XML to the Sefaz GNRE services:
 * sending a batch, querying batch results and querying per-UF configuration. Each picks the
 * homologation or production proxy from the tipoAmbiente argument. Every operation first calls
 * SetarDados, which loads the Emitente for the CNPJ and its named Certificado into instance fields
 * and checks that the X509 certificate and its private key can be read; the other helpers read
 * those fields, so SetarDados must run first. Each call then sets process-wide TLS settings on
 * ServicePointManager, attaches the client certificate and sends a SOAP 1.2 request with a
 * versaoDados 2.00 header. Replies to the batch send and the UF query are reshaped by LerXmlEnvio
 * and LerXmlConfiguracao into a simpler XmlRetorno document, while the guide query returns the
 * service's inner XML unchanged.
 */
using MelleVik.Aplicacao.Sefaz;
using MelleVik.Danfe.Utils;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Repositorios;
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.ServicoWCF
{
    #region GnreTransmissao

    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public class GnreTransmissao : WebServicePadrao
    {
        #region Construtores

        /// <summary>
        /// Resolves the repositories from a new Registry; SetarDados depends on repositorioEmitente
        /// being set here before any web method runs.
        /// </summary>
        public GnreTransmissao()
        {
            registry = new Registry();
            repositorioEmitente = registry.ObterDependencia<IRepositorioEmitente>();
            repositorioWebService = registry.ObterDependencia<IRepositorioWebService>();
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the repositories are resolved before the
        /// proxy configuration is stored.
        /// </summary>
        public GnreTransmissao(ConfiguracaoProxy _proxy)
            : this()
        {
            proxy = _proxy;
        }

        #endregion

        #region Atributos

        private readonly Registry registry;
        private IRepositorioEmitente repositorioEmitente;
        private readonly IRepositorioWebService repositorioWebService;
        /// <summary>
        /// Set by SetarDados at the start of each web method and later passed to
        /// Util.DefinirProtocoloSeguranca to choose the TLS protocols.
        /// </summary>
        private Emitente emitente;
        /// <summary>
        /// The certificate record matched by name in SetarDados; every later ObterCertificadoX509
        /// call builds the X509 certificate from it.
        /// </summary>
        private Certificado certificado;
        private readonly ConfiguracaoProxy proxy;
        /// <summary>
        /// Filled in SetarDados from the integer argument; Enum.Parse accepts any integer text, so
        /// values not defined in TipoAmbiente are stored without error.
        /// </summary>
        private TipoAmbiente tipoAmbiente;
        /// <summary>
        /// Holds the X509 certificate loaded in SetarDados once its private key has been read
        /// successfully.
        /// </summary>
        X509Certificate2 certificadoX509;

        #endregion

        #region Métodos

        /// <summary>
        /// Transmite um lote com 1 ou mais notas fiscais GNRE.
        /// </summary>
        /// <param name="cnpj">CNPJ do emitente</param>
        /// <param name="nomeCertificado">Nome do certificado</param> 
        /// <param name="tipoAmbiente">Ambiente de transmissao. 1 - produção. 2 - homologaÇão</param>
        /// <param name="xmlGnre">xml do gnre de lote. GnreLote_v100.xsd</param>
        /// <returns>
        /// string. xml de retorno do webservice sefaz ja mais amigavel
        /// </returns>
        [WebMethod]
        public string GnreEnviarLote(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlGnre)
        {
            // Called outside the try block, so an unknown CNPJ, an unknown certificate name or an
            // unreadable certificate reaches the caller as an exception from the web method rather
            // than as the returned string.
            SetarDados(cnpj, nomeCertificado, tipoAmbiente);
            try
            {
                OnStartProcessing("Ínicio: Enviar Lote");
                var versaoCertificado = string.Empty;
                // ValidarParametros either throws or returns true, so the expiry check always runs
                // after it.
                if (ValidarParametros())
                    versaoCertificado = VerificarValidadeCertificado();
                // obter o xml do lote
                var xmlGnreXmlDocument = new XmlDocument();
                // Malformed XML or a null xmlGnre throws here and ends in the catch, which returns
                // the exception text.
                xmlGnreXmlDocument.LoadXml(xmlGnre.ToString());

                // ServicePointManager settings are static, so this callback and the protocol
                // chosen for the emitente apply to every HTTP request made in the application
                // domain afterwards, not only to this call; the callback accepts the server
                // certificate only when there are no SSL policy errors.
                System.Net.ServicePointManager.ServerCertificateValidationCallback = (s, x, chain, errors) =>
                {
                    return errors == SslPolicyErrors.None;
                };
                // setar configurações de protocolo de segurança para o envio
                System.Net.ServicePointManager.SecurityProtocol = Util.DefinirProtocoloSeguranca(emitente, TipoWebService.Envio);

                // obter o retorno da chamada ao webservice
                var retorno = string.Empty;

                // Compares the raw argument: only the Homologacao value selects the homologation
                // proxy, and any other integer, including undefined ones, goes to production.
                if (tipoAmbiente == (int)TipoAmbiente.Homologacao)
                {
                    // Each environment has its own generated proxy type, so the two branches
                    // cannot share one variable; both are switched to SOAP 1.2 before the call.
                    var _wsGNRELote = new Sefaz.GnreEnvioLoteHomologacao.GnreLoteRecepcao
                    {
                        SoapVersion = SoapProtocolVersion.Soap12
                    };

                    var _gnreCabec = new Sefaz.GnreEnvioLoteHomologacao.gnreCabecMsg();
                    // The header object travels with the request as the SOAP header carrying
                    // versaoDados.
                    _gnreCabec.versaoDados = "2.00";
                    _wsGNRELote.gnreCabecMsgValue = _gnreCabec;

                    // Attaches the certificate as the TLS client certificate for this proxy only.
                    _wsGNRELote.ClientCertificates.Add(new CertificadoX509().ObterCertificadoX509(certificado));
                    // The reply node's InnerXml holds its child elements without the outer
                    // element; that text is what LerXmlEnvio wraps and reads.
                    retorno = _wsGNRELote.processar(xmlGnreXmlDocument).InnerXml.ToString();
                }
                else
                {
                    // Production proxy, set up the same way as the homologation one.
                    var _wsGNRELote = new Sefaz.GnreEnvioLoteProducao.GnreLoteRecepcao
                    {
                        SoapVersion = SoapProtocolVersion.Soap12
                    };

                    var _gnreCabec = new Sefaz.GnreEnvioLoteProducao.gnreCabecMsg();
                    _gnreCabec.versaoDados = "2.00";
                    _wsGNRELote.gnreCabecMsgValue = _gnreCabec;

                    _wsGNRELote.ClientCertificates.Add(new CertificadoX509().ObterCertificadoX509(certificado));
                    retorno = _wsGNRELote.processar(xmlGnreXmlDocument).InnerXml.ToString();
                }



                // Runs before LerXmlEnvio, so a failure while reading the reply calls
                // OnEndProcessing a second time from the catch.
                OnEndProcessing("Fim: Enviar Lote");
                // Converts the reply into an XmlRetorno with CodigoSituacao, DescricaoSituacao and
                // Recibo; a failure here throws ServicoException, which the catch returns as text.
                var xmlRetorno = LerXmlEnvio(retorno);

                return xmlRetorno.ToString();
            }
            catch (Exception exception)
            {
                OnEndProcessing("Fim: Enviar Lote");
                // Callers receive the exception's full text, including type and stack trace,
                // instead of XML, so they have to tell the two kinds of string apart.
                return exception.ToString();
            }
        }


        

       
        /// <summary>
        /// Solicita o processamento do Lote pela GNRE.
        /// </summary>
        /// <param name="cnpj">CNPJ do emitente</param>
        /// <param name="nomeCertificado">Nome do certificado</param> 
        /// <param name="tipoAmbiente">Ambiente de transmissao. 1 - produção. 2 - homologaÇão</param>
        /// <param name="xmlGnre">xml do gnre de lote. GnreConsulta_v100.xsd</param>
        /// <returns>string. xml de retorno do webservice sefaz ja mais amigavel </returns>
        [WebMethod]
        public string GnreConsultarGuias(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlGnre)
        {
            // As in GnreEnviarLote, lookup failures in SetarDados propagate as exceptions because
            // they happen before the try block.
            SetarDados(cnpj, nomeCertificado, tipoAmbiente);
            try
            {
                OnStartProcessing("Ínicio: Consultar Guias");
                var versaoCertificado = string.Empty;
                if (ValidarParametros())
                    versaoCertificado = VerificarValidadeCertificado();

                // Reapplies the same process-wide server-certificate check and emitente protocol
                // as GnreEnviarLote; here they are set before the request XML is parsed.
                System.Net.ServicePointManager.ServerCertificateValidationCallback = (s, x, chain, errors) =>
                {
                    return errors == SslPolicyErrors.None;
                };
                // setar configurações de protocolo de segurança para o envio
                System.Net.ServicePointManager.SecurityProtocol = Util.DefinirProtocoloSeguranca(emitente, TipoWebService.Envio);
                // obter o xml do lote
                var xmlGnreXmlDocument = new XmlDocument();
                xmlGnreXmlDocument.LoadXml(xmlGnre.ToString());

                // obter o retorno da chamada ao webservice
                var retorno = string.Empty;

                // Same environment rule as GnreEnviarLote: anything other than Homologacao uses
                // the production GnreResultadoLote proxy.
                if (tipoAmbiente == (int)TipoAmbiente.Homologacao)
                {
                    var _wsGNRELote = new Sefaz.GnreConsultaGuiasHomologacao.GnreResultadoLote
                    {
                        SoapVersion = SoapProtocolVersion.Soap12
                    };

                    var _gnreCabec = new Sefaz.GnreConsultaGuiasHomologacao.gnreCabecMsg();
                    _gnreCabec.versaoDados = "2.00";
                    _wsGNRELote.gnreCabecMsgValue = _gnreCabec;

                    _wsGNRELote.ClientCertificates.Add(new CertificadoX509().ObterCertificadoX509(certificado));
                    // The result node's InnerXml is returned unchanged, so unlike the other two
                    // operations this reply is not reshaped into XmlRetorno.
                    retorno = _wsGNRELote.consultar(xmlGnreXmlDocument).InnerXml.ToString();
                }
                else
                {
                    var _wsGNRELote = new Sefaz.GnreConsultaGuiasProducao.GnreResultadoLote
                    {
                        SoapVersion = SoapProtocolVersion.Soap12
                    };

                    var _gnreCabec = new Sefaz.GnreConsultaGuiasProducao.gnreCabecMsg();
                    _gnreCabec.versaoDados = "2.00";
                    _wsGNRELote.gnreCabecMsgValue = _gnreCabec;

                    _wsGNRELote.ClientCertificates.Add(new CertificadoX509().ObterCertificadoX509(certificado));
                    retorno = _wsGNRELote.consultar(xmlGnreXmlDocument).InnerXml.ToString();
                }

                OnEndProcessing("Fim: Consultar Guias");
                return retorno;
            }
            catch (Exception exception)
            {
                OnEndProcessing("Fim: Consultar Guias");
                // Any failure from parsing through the SOAP call is returned as the exception
                // text, as in GnreEnviarLote.
                return exception.ToString();
            }
        }

        /// <summary>
        /// Retorna campos e lote obrigatorios e seus detalhamentos, por UF
        /// </summary>
        /// <param name="cnpj">CNPJ do emitente</param>
        /// <param name="nomeCertificado">Nome do certificado</param>
        /// <param name="tipoAmbiente">Ambiente de transmissao. 1 - produção. 2 - homologaÇão</param>
        /// <param name="xmlGnre">xml do gnre de lote. GnreConfiguracaoUF_v100.xsd</param>
        /// <returns>string. xml de retorno do webservice sefaz ja mais amigavel </returns>
        [WebMethod]
        public string GnreConfiguracaoUF(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlGnre)
        {
            // Outside the try, so SetarDados failures propagate as exceptions, while every later
            // failure is turned into the fixed XmlRetorno in the catch.
            SetarDados(cnpj, nomeCertificado, tipoAmbiente);
            var versaoCertificado = string.Empty;
            try
            {
                OnStartProcessing("Ínicio: Consultar Configurações");
                if (ValidarParametros())
                    versaoCertificado = VerificarValidadeCertificado();

                System.Net.ServicePointManager.ServerCertificateValidationCallback = (s, x, chain, errors) =>
                {
                    return errors == SslPolicyErrors.None;
                };
                // setar configurações de protocolo de segurança para o envio
                System.Net.ServicePointManager.SecurityProtocol = Util.DefinirProtocoloSeguranca(emitente, TipoWebService.Envio);
                // obter o xml do lote
                var xmlGnreXmlDocument = new XmlDocument();
                xmlGnreXmlDocument.LoadXml(xmlGnre.ToString());

                // obter o retorno da chamada ao webservice
                var retorno = string.Empty;

                // Homologacao selects the GnreConfigUFHomologacao proxy; every other value goes to
                // production.
                if (tipoAmbiente == (int)TipoAmbiente.Homologacao)
                {
                    var _wsGNRELote = new Sefaz.GnreConfigUFHomologacao.GnreConfigUF();
                    var _gnreCabec = new Sefaz.GnreConfigUFHomologacao.gnreCabecMsg();
                    _wsGNRELote.SoapVersion = SoapProtocolVersion.Soap12;
                    _gnreCabec.versaoDados = "2.00";
                    _wsGNRELote.gnreCabecMsgValue = _gnreCabec;

                    _wsGNRELote.ClientCertificates.Add(new CertificadoX509().ObterCertificadoX509(certificado));
                    // This InnerXml is passed to LerXmlConfiguracao, which copies status, revenue
                    // details, products and extra fields into XmlRetorno.
                    retorno = _wsGNRELote.consultar(xmlGnreXmlDocument).InnerXml.ToString();
                }
                else
                {
                    var _wsGNRELote = new Sefaz.GnreConfigUFProducao.GnreConfigUF();
                    var _gnreCabec = new Sefaz.GnreConfigUFProducao.gnreCabecMsg();
                    _wsGNRELote.SoapVersion = SoapProtocolVersion.Soap12;
                    _gnreCabec.versaoDados = "2.00";
                    _wsGNRELote.gnreCabecMsgValue = _gnreCabec;

                    _wsGNRELote.ClientCertificates.Add(new CertificadoX509().ObterCertificadoX509(certificado));
                    retorno = _wsGNRELote.consultar(xmlGnreXmlDocument).InnerXml.ToString();
                }

                OnEndProcessing("Fim: Consultar Configurações");

                var xmlRetorno = LerXmlConfiguracao(retorno);

                return xmlRetorno.ToString();
            }
            catch
            {
                // The bare catch discards the cause: parse errors, certificate checks, transport
                // errors and LerXmlConfiguracao failures all produce the same reply with
                // CodigoSituacao 000 and a fixed description, so a caller cannot tell them apart
                // from this output.
                OnEndProcessing("Fim: Consultar Configurações");

                StringBuilder xmlContent = new StringBuilder();
                xmlContent.Append(@"<?xml version=""1.0"" encoding=""UTF-8""?>");
                xmlContent.Append(@"<XmlRetorno>");
                xmlContent.Append(@"<CodigoSituacao>000</CodigoSituacao>");
                xmlContent.Append(@"<DescricaoSituacao>Detalhamento não encontrado</DescricaoSituacao>");
                xmlContent.Append(@"</XmlRetorno>");

                return xmlContent.ToString();
            }

        }

        #endregion

        #region Métodos privados

        /// <summary>
        /// Loads the per-request state the other helpers read: the Emitente for the CNPJ, its
        /// Certificado matched by Nome and the parsed environment. It then proves that the X509
        /// certificate and its private key are reachable. It throws ServicoException for an unknown
        /// CNPJ, a missing certificate name or an unreadable certificate, and ApplicationException
        /// when the private key cannot be read.
        /// </summary>
        private void SetarDados(string cnpj, string nomeCertificado, int tipoAmbiente)
        {
            #region Valida emitente

            emitente = repositorioEmitente.ObterPorCNPJ(cnpj);
            if (emitente == null)
            {
                throw new ServicoException(string.Format("Nao foi encontrado nenhum emitente com o CNPJ: {0}", cnpj));
            }

            #endregion

            #region Valida certificado

            // String equality makes the match exact and case-sensitive; if several certificates
            // share the name, the first in the list is used.
            certificado = emitente.ListaDeCertificados.Where(x => x.Nome == nomeCertificado).FirstOrDefault();
            if (certificado == null)
            {
                throw new ServicoException(string.Format("Nao foi encontrado nenhum Certificado com o nome {0} para o emitente: {1} - {2}", nomeCertificado, emitente.RazaoSocial, emitente.CNPJ));
            }

            #endregion

            #region Validar se o certificado esta conectado na acessar
            try
            {
                // Loads the certificate only to prove it is reachable; the result is not kept.
                new CertificadoX509().ObterCertificadoX509(certificado);
            }
            catch (Exception ex)
            {
                // The message combines the certificate's Nome and TipoLocal with the original
                // exception's message and stack trace.
                throw new ServicoException(string.Format("Nao foi possivel acessar o certificadoX509 \"{0}\" em {3}\\nMy. Mensagem: {1} {2}", certificado.Nome, ex.Message, ex.StackTrace, certificado.TipoLocal));
            }

            #endregion

            // Enum.Parse on the integer's text accepts any number, so an undefined value becomes
            // an unnamed TipoAmbiente instead of failing.
            this.tipoAmbiente = (TipoAmbiente)Enum.Parse(typeof(TipoAmbiente), tipoAmbiente.ToString());

            #region Valida certificado

            try
            {
                this.certificadoX509 = new CertificadoX509().ObterCertificadoX509(certificado);
                if (certificado != null)
                {
                    // Reading PrivateKey makes the key be opened, so a certificate whose private
                    // key is missing or inaccessible fails at this point.
                    var key = this.certificadoX509.PrivateKey;
                }
            }
            catch (Exception ex)
            {
                // Wrapped as ApplicationException rather than ServicoException, with the original
                // message after a line break.
                throw new ApplicationException(string.Format("Ocorreram problemas ao acessar o certificado. Verifique se o mesmo está conectado/instalado corretamente.{0}{1}", Environment.NewLine, ex.Message));
            }

            #endregion
        }

        /// <summary>
        /// Returns the versao attribute of the document's root element, or "1.00" otherwise. When
        /// the attribute is missing, .Value throws and the catch supplies the default; unparsable
        /// text ends the same way. For a root like &lt;x versao="2.00"&gt; the result is "2.00".
        /// </summary>
        private string ObterVersaoXml(string _xmlGnre)
        {
            var _versao = "1.00";
            try
            {
                var _xml = XDocument.Parse(_xmlGnre);
                var _root = _xml.Root;

                if (_root == null)
                    return _versao;

                var _attrVersao = _root.Attribute("versao").Value;
                if (_attrVersao == null)
                    return _versao;

                _versao = _attrVersao;
                return _versao;
            }
            catch
            {
                return _versao;
            }
        }

        /// <summary>
        /// Returns a warning text when the certificate expires within 30 days of now, otherwise an
        /// empty string; only the date parts are compared. The expiry comes from
        /// GetExpirationDateString as local-time text and is parsed back with Convert.ToDateTime in
        /// the current culture. If that parse fails, the inner catch falls through to the empty
        /// string, so an unreadable date never blocks the call. Example: an expiry 20 days ahead is
        /// on or before the alert date 30 days ahead, so the warning is returned; an expiry 45 days
        /// ahead gives an empty string.
        /// </summary>
        private string VerificarValidadeCertificado()
        {
            try
            {
                var data_vencto = new CertificadoX509().ObterCertificadoX509(certificado).GetExpirationDateString();
                var dataAlerta = DateTime.Now.AddDays(30);

                try
                {
                    if (dataAlerta.Date >= Convert.ToDateTime(data_vencto).Date)
                        return string.Format(" Certificado digital vence em: {0}", data_vencto);
                }
                catch (Exception)
                {
                }

                return string.Empty;
            }
            catch (Exception ex)
            {
                // Only failures while loading the certificate reach here; they become
                // ServicoException with the inner message, or with the stack trace when there is
                // no inner exception.
                throw new ServicoException(string.Format("Não foi possível verificar a validade do certificado digital. {0}{1}", ex.Message, (ex.InnerException != null) ? ex.InnerException.Message : ex.StackTrace));
            }

        }

        /// <summary>
        /// Loads the certificate and reads its private key, throwing ApplicationException when
        /// either step fails; nothing is stored.
        /// </summary>
        private void ValidarCertificadoEstaConectado()
        {
            try
            {
                var _certificadoX509 = new CertificadoX509().ObterCertificadoX509(certificado);
                if (certificado != null)
                {
                    var key = _certificadoX509.PrivateKey;
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format("Ocorreram problemas ao acessar o certificado. Verifique se o mesmo está conectado/instalado corretamente.{0}{1}", Environment.NewLine, ex.Message));
            }
        }

        /// <summary>
        /// Returns true or throws: a load failure becomes ServicoException, and a private key
        /// failure from ValidarCertificadoEstaConectado becomes ApplicationException.
        /// </summary>
        private bool ValidarParametros()
        {
            try
            {
                new CertificadoX509().ObterCertificadoX509(certificado);
            }
            catch (Exception ex)
            {
                throw new ServicoException(string.Format("Nao foi possivel acessar o certificadoX509 \"{0}\" em {3}.\\nMensagem {1} {2}", certificado.Nome, ex.Message, ex.StackTrace, certificado.TipoLocal));
            }

            this.ValidarCertificadoEstaConectado();

            return true;
        }

        /// <summary>
        /// Turns a batch-send reply into the XmlRetorno shape. The reply's InnerXml may hold
        /// several sibling elements, so it is wrapped in XmlRetornoConsulta to give a single root
        /// before parsing. Only the top-level ns1:situacaoRecepcao (codigo, descricao) and
        /// ns1:recibo (numero) are read; everything else is ignored.
        /// </summary>
        private string LerXmlEnvio(string xmlGnre)
        {
            // Defaults used when an element is absent: recibo and codigo "0", descricao empty.
            // Names are compared with the literal ns1: prefix, so a reply using another prefix
            // leaves all three at these defaults.
            var _recibo = "0";
            var _xCodigo = "0";
            var _xMotivo = "";

            var xmlContent = new StringBuilder();

            try
            {
                #region Lendo o xml da consulta

                #region Preenche o xml para a leitura

                xmlContent.Append(@"<?xml version=""1.0"" encoding=""UTF-8""?>");
                xmlContent.Append("<XmlRetornoConsulta>" + xmlGnre + "</XmlRetornoConsulta>");

                #endregion

                #region Leitura do xml de envio

                var _xmlNode = Util.GetXmlStringAs_XmlNode(xmlContent.ToString());

                foreach (XmlNode retConsGnreNode in _xmlNode.ChildNodes)
                {
                    switch (retConsGnreNode.Name)
                    {
                        case "ns1:situacaoRecepcao":

                            // If codigo or descricao appear more than once, the last one wins.
                            foreach (XmlNode rstNode in retConsGnreNode.ChildNodes)
                            {
                                switch (rstNode.Name)
                                {
                                    case "ns1:codigo":
                                        _xCodigo = rstNode.InnerText;
                                        break;
                                    case "ns1:descricao":
                                        _xMotivo = rstNode.InnerText;
                                        break;
                                }
                            }
                            break;

                        case "ns1:recibo":

                            #region Lendo a tag dadosRecibo

                            // Only numero is taken from the recibo element.
                            foreach (XmlNode dadosReciboNode in retConsGnreNode.ChildNodes)
                            {
                                switch (dadosReciboNode.Name)
                                {
                                    case "ns1:numero":
                                        _recibo = dadosReciboNode.InnerText;
                                        break;
                                }
                            }

                            #endregion

                            break;
                    }
                }

                #endregion

                #region Preenche o xml de retorno

                // InnerText values are concatenated directly into the elements. Example: codigo
                // 100, an empty descricao and numero 123 give
                // <XmlRetorno><CodigoSituacao>100</CodigoSituacao><DescricaoSituacao></DescricaoSituacao><Recibo>123</Recibo></XmlRetorno>
                // after the declaration.
                xmlContent = new StringBuilder();
                xmlContent.Append(@"<?xml version=""1.0"" encoding=""UTF-8""?>");
                xmlContent.Append("<XmlRetorno>");
                xmlContent.Append("<CodigoSituacao>" + _xCodigo + "</CodigoSituacao>");
                xmlContent.Append("<DescricaoSituacao>" + _xMotivo + "</DescricaoSituacao>");
                xmlContent.Append("<Recibo>" + _recibo + "</Recibo>");
                xmlContent.Append("</XmlRetorno>");

                #endregion

                #endregion
            }
            catch (Exception ex)
            {
                // Parse failures are rethrown as ServicoException carrying only the inner or outer
                // message.
                throw new ServicoException(ex.InnerException != null ? ex.InnerException.Message : ex.Message);
            }

            return xmlContent.ToString();
        }

        /// <summary>
        /// Rebuilds the UF configuration reply as XmlRetorno while walking it, so the output order
        /// follows the reply's order and elements the reply lacks are simply absent. Under
        /// ns1:receitas, each ns1:receita contributes its exigeDetalhamentoReceita,
        /// detalhamentosReceita, exigeProduto, produtos and campoExtra elements, all placed
        /// directly under XmlRetorno. Several receitas therefore produce repeated sibling groups
        /// with nothing marking where one ends. The locals _codigo, _xMotivo and _exige only hold
        /// the last values read.
        /// </summary>
        private string LerXmlConfiguracao(string xmlGnre)
        {
            var _codigo = "0";
            var _xMotivo = "";
            var _exige = "N";
            var xmlContent = new StringBuilder();

            try
            {
                #region Lendo o xml da consulta

                #region Preenche o xml para a leitura

                xmlContent.Append(@"<?xml version=""1.0"" encoding=""UTF-8""?>");
                // Wrapped in one root because the reply's InnerXml can hold several sibling
                // elements.
                xmlContent.Append("<XmlRetornoConsulta>" + xmlGnre + "</XmlRetornoConsulta>");

                #endregion

                #region Leitura do xml de envio

                var _xmlNode = Util.GetXmlStringAs_XmlNode(xmlContent.ToString());

                // The builder is reused for the output once the wrapped input has been parsed.
                xmlContent = new StringBuilder();
                xmlContent.Append(@"<?xml version=""1.0"" encoding=""UTF-8""?>");
                xmlContent.Append("<XmlRetorno>");

                foreach (XmlNode retConfigUFNode in _xmlNode.ChildNodes)
                {
                    switch (retConfigUFNode.Name)
                    {
                        case "ns1:situacaoConsulta":
                            foreach (XmlNode rstNode in retConfigUFNode.ChildNodes)
                            {
                                switch (rstNode.Name)
                                {
                                    case "ns1:codigo":
                                        _codigo = rstNode.InnerText;
                                        // CodigoSituacao and DescricaoSituacao are written only
                                        // when the reply contains them; unlike LerXmlEnvio, no
                                        // default elements are emitted.
                                        xmlContent.Append("<CodigoSituacao>" + _codigo + "</CodigoSituacao>");
                                        break;
                                    case "ns1:descricao":
                                        _xMotivo = rstNode.InnerText;
                                        xmlContent.Append("<DescricaoSituacao>" + _xMotivo + "</DescricaoSituacao>");
                                        break;
                                }
                            }
                            break;
                        case "ns1:receitas":
                            foreach (XmlNode receitasNode in retConfigUFNode.ChildNodes)
                            {

                                switch (receitasNode.Name)
                                {
                                    case "ns1:receita":
                                        #region Ler o retorno NFeConfigReceita

                                        foreach (XmlNode retorno in receitasNode.ChildNodes)
                                        {
                                            switch (retorno.Name)
                                            {
                                                case "ns1:exigeDetalhamentoReceita":
                                                    _exige = retorno.InnerText;
                                                    xmlContent.Append("<exigeDetalhamentoReceita>" + _exige + "</exigeDetalhamentoReceita>");
                                                    break;
                                                case "ns1:detalhamentosReceita":
                                                    xmlContent.Append("<detalhamentosReceita>");
                                                    foreach (XmlNode detRec in retorno.ChildNodes)
                                                    {
                                                        // A detalhamentoReceita wrapper is written for every
                                                        // child node, but only children named
                                                        // ns1:detalhamentoReceita fill it with codigo and
                                                        // descricao, so any other child yields an empty
                                                        // wrapper.
                                                        xmlContent.Append("<detalhamentoReceita>");
                                                        switch (detRec.Name)
                                                        {
                                                            case "ns1:detalhamentoReceita":

                                                                #region Ler o retorno Detalhamento da Receita

                                                                foreach (XmlNode detRecNode in detRec.ChildNodes)
                                                                {
                                                                    switch (detRecNode.Name)
                                                                    {
                                                                        case "ns1:codigo":
                                                                            xmlContent.Append("<codigo>" + detRecNode.InnerText + "</codigo>");
                                                                            break;
                                                                        case "ns1:descricao":
                                                                            xmlContent.Append("<descricao>" + detRecNode.InnerText + "</descricao>");
                                                                            break;
                                                                    }
                                                                }

                                                                #endregion

                                                                break;
                                                        }
                                                        xmlContent.Append("</detalhamentoReceita>");
                                                    }
                                                    xmlContent.Append("</detalhamentosReceita>");
                                                    break;
                                                case "ns1:exigeProduto":
                                                    xmlContent.Append("<exigeProduto>" + retorno.InnerText + "</exigeProduto>");
                                                    break;
                                                case "ns1:produtos":
                                                    xmlContent.Append("<produtos>");
                                                    foreach (XmlNode prod in retorno.ChildNodes)
                                                    {
                                                        // Same pattern as detalhamentosReceita: one produto
                                                        // wrapper per child node, filled only for
                                                        // ns1:produto children.
                                                        xmlContent.Append("<produto>");
                                                        switch (prod.Name)
                                                        {
                                                            case "ns1:produto":
                                                                foreach (XmlNode prodNode in prod.ChildNodes)
                                                                {
                                                                    switch (prodNode.Name)
                                                                    {
                                                                        case "ns1:codigo":
                                                                            xmlContent.Append("<codigo>" + prodNode.InnerText + "</codigo>");
                                                                            break;
                                                                        case "ns1:descricao":
                                                                            xmlContent.Append("<descricao>" + prodNode.InnerText + "</descricao>");
                                                                            break;
                                                                    }
                                                                }
                                                                break;
                                                        }
                                                        xmlContent.Append("</produto>");
                                                    }
                                                    xmlContent.Append("</produtos>");
                                                    break;
                                                case "ns1:camposAdicionais":
                                                    // No wrapper element here: each campoAdicional
                                                    // contributes only its codigo, as a campoExtra
                                                    // sibling. Example: two extra fields with codigos 12
                                                    // and 34 give
                                                    // <campoExtra>12</campoExtra><campoExtra>34</campoExtra>.
                                                    foreach (XmlNode campAdic in retorno.ChildNodes)
                                                    {
                                                        switch (campAdic.Name)
                                                        {
                                                            case "ns1:campoAdicional":
                                                                foreach (XmlNode campo in campAdic.ChildNodes)
                                                                {
                                                                    switch (campo.Name)
                                                                    {
                                                                        case "ns1:codigo":
                                                                            xmlContent.Append("<campoExtra>" + campo.InnerText + "</campoExtra>");
                                                                            break;
                                                                    }
                                                                }
                                                                break;
                                                        }
                                                    }
                                                    break;
                                            }
                                        }

                                        #endregion
                                        break;
                                }
                            }
                            break;
                    }
                }

                // The closing tag is appended only when the walk finishes; any exception discards
                // the partial text and becomes ServicoException, which GnreConfiguracaoUF turns
                // into its fixed 000 reply.
                xmlContent.Append("</XmlRetorno>");
                #endregion

                #endregion
            }
            catch (Exception ex)
            {
                throw new ServicoException(ex.InnerException != null ? ex.InnerException.Message : ex.Message);
            }

            return xmlContent.ToString();
        }

        #endregion
    }

    #endregion
}
