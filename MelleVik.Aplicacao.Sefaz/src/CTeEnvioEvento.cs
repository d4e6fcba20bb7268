/*
 * Sends a CT-e event to the SEFAZ event reception service and reads the reply into a
 * RetornoEnvioEventoCTe. The constructor prepares two generated clients, the older
 * CteRecepcaoEvento and CTeRecepcaoEventoV4, with the same URL and certificate, so the caller
 * picks the version by calling EnviaEventoCte or EnviaEventoCteV4. Both methods set the TLS
 * protocol, parse the stored event XML, apply an optional proxy to their own client and send the
 * event. Only the older path fills a SOAP header with the state code. Both pass the reply to
 * LeituraXML, which maps cStat to a status, and both rethrow failures with a rewritten message.
 */
using System;
using System.Net;
using System.Xml;
using MelleVik.Aplicacao.Sefaz.CTeRecepcaoEvento;
using MelleVik.Aplicacao.Sefaz.CTeRecepcaoEvento_V4;
using MelleVik.Modelo.Entidades;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.Sefaz
{
    public class CTeEnvioEvento
    {
        private readonly X509Certificate2 certificado;
        private readonly CteRecepcaoEvento cteEnvioEvento;
        private readonly CTeRecepcaoEventoV4 cteEnvioEventoV4;
        private readonly ConfiguracaoProxy configProxy;
        private readonly Emitente emitente;
        private readonly string codUF;
        /// <summary>
        /// Event request as an XML string, parsed again on every send.
        /// </summary>
        private readonly string xmlEnvioEventoCTe;

        public CTeEnvioEvento(X509Certificate2 _certificadoX509, Emitente _emitente, string _urlWebService, ConfiguracaoProxy _proxy, string _codUF, string _xmlEnvioEventoCTe)
        {
            certificado = _certificadoX509;
            configProxy = _proxy;
            emitente = _emitente;
            // State code placed in the SOAP header, used only by EnviaEventoCte.
            codUF = _codUF;
            xmlEnvioEventoCTe = _xmlEnvioEventoCTe;

            cteEnvioEvento = new CteRecepcaoEvento {Url = _urlWebService};
            cteEnvioEventoV4 = new CTeRecepcaoEventoV4() {Url = _urlWebService};

            cteEnvioEvento.ClientCertificates.Add(certificado);
            cteEnvioEventoV4.ClientCertificates.Add(certificado);
        }

        /// <summary>
        /// Envio de Evento CTe
        /// </summary>
        /// <returns></returns>
        public RetornoEnvioEventoCTe EnviaEventoCte()
        {
            try
            {
                // SecurityProtocol is process-wide, so this setting also affects other HTTP
                // requests in the process.
                ServicePointManager.SecurityProtocol = Util.DefinirProtocoloSeguranca(emitente, TipoWebService.RecepcaoEvento);
                var cabecalho = new Cabecalho(VersaoSchema.V4, TipoWebService.CTeRecepcaoEvento);

                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xmlEnvioEventoCTe);
                var xmlNode = xmlDoc.DocumentElement;
                XmlNode xmlRetorno;

                #region Carregando Proxy
                if (configProxy != null)
                {
                    if (configProxy.UsaProxy)
                    {
                        var objCredenciaisProxy = new NetworkCredential(configProxy.Usuario, configProxy.Senha);
                        var objProxy = configProxy.UsaPorta ? new WebProxy(configProxy.Endereco.Trim(), configProxy.PortaProxy) : new WebProxy(configProxy.Endereco.Trim(), true);

                        if (configProxy.RequerAutenticacao)
                        {
                            if (!string.IsNullOrEmpty(configProxy.Usuario) && configProxy.Usuario.Trim().Length > 0)
                                objProxy.Credentials = objCredenciaisProxy;
                        }
                        // The proxy goes only on the older client; the V4 client gets its own in
                        // EnviaEventoCteV4.
                        cteEnvioEvento.Proxy = objProxy;
                    }
                }
                #endregion

                // The header is rebuilt before each call with codUF and versaoDados "3.00".
                cteEnvioEvento.cteCabecMsgValue = new cteCabecMsg() {cUF = codUF, versaoDados = "3.00"};
                xmlRetorno = cteEnvioEvento.cteRecepcaoEvento(xmlNode);

                return LeituraXML(xmlRetorno);
            }
            catch (Exception excecao)
            {
                string msg = TratarMensagensErro.TratarExcecoes(excecao);
                throw new Exception(msg, excecao);
            }
        }

        /// <summary>
        /// Envio de Evento CTe (versão 4)
        /// </summary>
        /// <returns></returns>
        public RetornoEnvioEventoCTe EnviaEventoCteV4()
        {
            try
            {
                ServicePointManager.SecurityProtocol = Util.DefinirProtocoloSeguranca(emitente, TipoWebService.RecepcaoEvento);
                var cabecalho = new Cabecalho(VersaoSchema.V4, TipoWebService.CTeRecepcaoEvento);

                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xmlEnvioEventoCTe);
                var xmlNode = xmlDoc.DocumentElement;
                XmlNode xmlRetorno;

                #region Carregando Proxy
                if (configProxy != null)
                {
                    if (configProxy.UsaProxy)
                    {
                        var objCredenciaisProxy = new NetworkCredential(configProxy.Usuario, configProxy.Senha);
                        var objProxy = configProxy.UsaPorta ? new WebProxy(configProxy.Endereco.Trim(), configProxy.PortaProxy) : new WebProxy(configProxy.Endereco.Trim(), true);

                        if (configProxy.RequerAutenticacao)
                        {
                            if (!string.IsNullOrEmpty(configProxy.Usuario) && configProxy.Usuario.Trim().Length > 0)
                                objProxy.Credentials = objCredenciaisProxy;
                        }
                        // Only the V4 client is configured here, and no SOAP header is assigned on
                        // this path.
                        cteEnvioEventoV4.Proxy = objProxy;
                    }
                }
                #endregion
                
                // Failures here, and in LeituraXML, are caught below and rethrown with a message
                // from TratarMensagensErro and the original as inner exception.
                xmlRetorno = cteEnvioEventoV4.cteRecepcaoEvento(xmlNode);

                return LeituraXML(xmlRetorno);
            }
            catch (Exception excecao)
            {
                string msg = TratarMensagensErro.TratarExcecoes(excecao);
                throw new Exception(msg, excecao);
            }
        }

        /// <summary>
        /// LeituraXML => [Envio do Evento: XmlRetorno, Consulta do Evento: XmlRetorno/retEvento/infEvento]
        /// </summary>
        /// <param name="_xmlRetorno"></param>
        /// <returns></returns>
        private RetornoEnvioEventoCTe LeituraXML(XmlNode _xmlRetorno)
        {
            try
            {
                // Names use the {namespace}local form, so only elements in the CT-e namespace
                // match.
                const string ns = "{http://www.portalfiscal.inf.br/cte}";
                const string infEvento = ns + "infEvento";
                const string cStat = ns + "cStat";
                const string xMotivo = ns + "xMotivo";

                XDocument xdoc = XDocument.Parse(_xmlRetorno.OuterXml);
                var retorno = new RetornoEnvioEventoCTe {Status = StatusEventoCTe.ErroGeral, Mensagem = "Xml Retorno Sem Mensagem", XmlRetorno = string.Empty};
                
                XElement xRoot = xdoc.Root;
                // When infEvento exists under the root it holds cStat and xMotivo; when it is
                // absent, the root itself is read for them.
                var xElement = xRoot.Element(XName.Get(infEvento));

                if (xElement == null)
                {
                    xElement = xdoc.Root;
                }

                if (xElement != null)
                {
                    XElement xStatus = xElement.Element(XName.Get(cStat));
                    XElement xMsg = xElement.Element(XName.Get(xMotivo));

                    // A missing cStat element leaves xStatus null and throws here, which the catch
                    // wraps. Non-numeric text leaves status at 0.
                    int.TryParse(xStatus.Value, out int status);

                    // Only 134, 135 and 136 mark success; every other code, including 0, keeps
                    // ErroGeral.
                    switch (status)
                    {
                        // Aceito
                        case 135:
                        case 136:
                        case 134:
                            retorno.Status = StatusEventoCTe.Sucesso;
                            break;
                    }

                    // The code is prefixed to the reason; for example, 135 with xMotivo "Evento
                    // registrado" gives "135 - Evento registrado".
                    retorno.Mensagem = xMsg != null ? status + " - " + xMsg.Value : "Não foi possível obter mensagem de retorno.";
                }
                else
                {
                    retorno.Mensagem = "Não foi possível obter mensagem de retorno.";
                }

                // The whole reply is kept, not just the element read above.
                retorno.XmlRetorno = _xmlRetorno.OuterXml;
                return retorno;
            }
            catch (Exception ex)
            {
                // The original exception is not attached; its message and stack trace become text,
                // and the calling method's catch then passes this through TratarMensagensErro.
                throw new Exception("Ocorreram problemas durante verificação do retorno: Erro: " + ex.Message + " -  StackTrace: " + ex.StackTrace);
            }
        }
    }

    /// <summary>
    /// Status is ErroGeral unless LeituraXML saw 134, 135 or 136.
    /// </summary>
    public class RetornoEnvioEventoCTe
    {
        public StatusEventoCTe Status { get; set; }
        public string Mensagem { get; set; }
        public string XmlRetorno { get; set; } 
    }
}
