/*
 * Queries a CT-e's status at the SEFAZ web service and turns the SOAP reply into a
 * RetornoConsultaCTe. The constructor binds the generated V4 client to the given URL and client
 * certificate. ConsultarCteEnvio then sets the TLS protocol, parses the stored request XML,
 * attaches an optional proxy, calls the service and hands the reply node to TratarRetorno.
 * TratarRetorno maps the reply's cStat to a status and message, and any failure on this path ends
 * as an ErroGeral result rather than a thrown exception. RetornoConsultaCTe.ToString serializes
 * the result as a small XML envelope.
 */
using System;
using System.Net;
using System.Text;
using System.Xml;
using MelleVik.Aplicacao.Sefaz.CTeConsultaV4;
using MelleVik.Modelo.Entidades;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.Sefaz
{
    public class CTeConsulta
    {
        private X509Certificate2 certificado;
        private readonly CTeConsultaV4.CTeConsultaV4 cteConsultaV4;
        private readonly ConfiguracaoProxy proxy;
        private readonly Emitente emitente;
        /// <summary>
        /// Request body as an XML string, parsed again on each call, so malformed XML surfaces as
        /// an ErroGeral result carrying the parser's message.
        /// </summary>
        private readonly string xmlConsultaCTe;

        public CTeConsulta(X509Certificate2 _certificado,Emitente _emitente, string _urlWebService, ConfiguracaoProxy _proxy, string _xmlConsultaCTe)
        {
            certificado = _certificado;
            emitente = _emitente;
            proxy = _proxy;
            xmlConsultaCTe = _xmlConsultaCTe;

            // The client is created once per instance, so the URL, certificate and any proxy set
            // later apply to every call made through this object.
            cteConsultaV4 = new CTeConsultaV4.CTeConsultaV4();
            cteConsultaV4.Url = _urlWebService;
            cteConsultaV4.ClientCertificates.Add(certificado);
        }

        /// <summary>
        /// Consulta CTe diretamente na SEFAZ (sem enviar xml)
        /// </summary>
        /// <returns>Retorno da Sefaz</returns>
        public RetornoConsultaCTe ConsultarCteEnvio()
        {
            try
            {
                // ServicePointManager.SecurityProtocol is process-wide, so this choice also
                // applies to other HTTP requests made later in the same process.
                ServicePointManager.SecurityProtocol = Util.DefinirProtocoloSeguranca(emitente, TipoWebService.CTeConsultaXML);

                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xmlConsultaCTe);

                var xmlNode = xmlDoc.DocumentElement;
                XmlNode stringRetorno;

                #region Carrega Proxy
                // The proxy is set only when a configuration exists and asks for it; otherwise the
                // client keeps its default proxy behaviour.
                if (proxy != null && proxy.UsaProxy)
                {
                    var objCredenciaisProxy = new NetworkCredential(proxy.Usuario, proxy.Senha);
                    // With UsaPorta the trimmed address and the port are used; otherwise the
                    // address alone is used with bypass for local addresses turned on.
                    var objProxy = proxy.UsaPorta ? new WebProxy(proxy.Endereco.Trim(), proxy.PortaProxy) : new WebProxy(proxy.Endereco.Trim(), true);

                    // Credentials are attached only when authentication is required and the user
                    // name has non-blank text; a blank user leaves the proxy without credentials.
                    if (proxy.RequerAutenticacao)
                    {
                        if (!string.IsNullOrEmpty(proxy.Usuario) && proxy.Usuario.Trim().Length > 0)
                            objProxy.Credentials = objCredenciaisProxy;
                    }
                    cteConsultaV4.Proxy = objProxy;
                }
                #endregion

                stringRetorno = cteConsultaV4.cteConsultaCT(xmlNode);

                return TratarRetorno(stringRetorno);
            }
            catch (Exception excecao)
            {
                // Errors from parsing, proxy setup or the SOAP call are returned in the result
                // instead of thrown, with an empty XmlRetorno.
                return new RetornoConsultaCTe { Status = StatusConsultaCTe.ErroGeral, Mensagem = excecao.Message, XmlRetorno = string.Empty };
            }
        }

        /// <summary>
        /// Trata o retorno do webservice
        /// </summary>
        /// <param name="xmlRetorno">Xml de retorno da consulta</param>
        /// <returns>Retorno da consulta do CTe</returns>
        public RetornoConsultaCTe TratarRetorno(XmlNode xmlRetorno)
        {
            const string ns = "http://www.portalfiscal.inf.br/cte";
            // Starts as an error, so any path that does not reach the success branch keeps
            // ErroGeral.
            var retorno = new RetornoConsultaCTe { Status = StatusConsultaCTe.ErroGeral, Mensagem = "Xml retorno vazio", XmlRetorno = string.Empty };

            try
            {
                XDocument xdoc = XDocument.Parse(xmlRetorno.OuterXml);
                XElement xRoot = xdoc.Root;

                // Elements are looked up only in the CT-e namespace, so a reply whose children are
                // unqualified yields null here.
                string cStat = xRoot.Element(XName.Get("cStat", ns))?.Value;
                string xMotivo = xRoot.Element(XName.Get("xMotivo", ns))?.Value;
                XElement element = xRoot.Element(XName.Get("protCTe", ns));

                // A missing or non-numeric cStat leaves codigo at 0, which falls into the error
                // branch.
                int.TryParse(cStat, out int codigo);

                // Cancelado: 101 
                if (codigo != 100 && codigo != 101)
                {
                    // For example, cStat "217" gives "217 - " followed by xMotivo, and Status
                    // stays ErroGeral; only 100 and 101 count as success.
                    retorno.Mensagem = cStat + " - " + xMotivo;
                }
                else
                {
                    retorno.Status = StatusConsultaCTe.Sucesso;
                    retorno.Mensagem = xMotivo;
                }

                retorno.XmlRetorno = xmlRetorno.OuterXml;
                return retorno;
            }
            catch (Exception excecao)
            {
                // A null reply node fails on OuterXml and ends here, keeping ErroGeral and an
                // empty XmlRetorno.
                retorno.Mensagem = "Erro ao tratar retorno da consulta do CTE: " + excecao.Message;
                return retorno;
            }
        }
    }

    public class RetornoConsultaCTe
    {
        public StatusConsultaCTe Status { get; set; }
        public string Mensagem { get; set; }
        public string XmlRetorno { get; set; }

        /// <summary>
        /// Status is written as its integer value and Mensagem is trimmed. XmlRetorno is appended
        /// without escaping, so its markup becomes nested elements of RetConsultaCTE.
        /// </summary>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append("<RetConsultaCTE>");
            stringBuilder.Append($"<Status>{(int)Status}</Status>");
            stringBuilder.Append("<Mensagem>" + Mensagem.Trim() + "</Mensagem>");
            stringBuilder.Append("<XmlRetorno>" + XmlRetorno + "</XmlRetorno>");
            stringBuilder.Append("</RetConsultaCTE>");

            return stringBuilder.ToString();
        }
    }
}
