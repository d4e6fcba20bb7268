/*
 * Sends a caller-built query XML to a SOAP web service to learn the last RPS sequence number and
 * turns the reply into a RetornoConsultaSeqRPS. ConsultarSeqRpsXml first calls
 * ConsultaSeqRpsWebService, which sets up a LoteRpsService client with the URL, an optional proxy
 * and the client certificate, and stores the raw reply in _xmlRetornoConsultaSeqRps.
 * ObterRetornoConsultaSeqRps then parses that field. The two steps must run in this order on the
 * same instance, and calls that overlap on one instance share the reply field. Transport failures
 * are thrown as exceptions, while unreadable replies come back as a result flagged with Erro.
 */
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.NFSe.DSF
{
    public class ConsultaSeqRpsNFseXmlDSF : IConsultaSeqRpsNFSeXml
    {
        private readonly int _tipoAmbiente;
        private readonly string _urlWebService;
        private readonly X509Certificate2 _certificateX509;
        private readonly ConfiguracaoProxy _configProxy;
        private readonly Emitente _emitente;
        /// <summary>
        /// Raw reply text handed from the web call to the parser; it stays null until a call to
        /// consultarSequencialRps returns.
        /// </summary>
        private string _xmlRetornoConsultaSeqRps;

        public ConsultaSeqRpsNFseXmlDSF(Emitente emitente, int tipoAmbiente, string urlWebService, X509Certificate2 certificateX509, ConfiguracaoProxy configProxy)
        {
            _tipoAmbiente = tipoAmbiente;
            _urlWebService = urlWebService;
            _certificateX509 = certificateX509;
            _configProxy = configProxy;
            _emitente = emitente;
        }

        /// <summary>
        /// Any failure, including the ApplicationException already raised by the web call, is
        /// wrapped again, so the final message holds the inner message, a newline and the inner
        /// stack trace.
        /// </summary>
        public RetornoConsultaSeqRPS ConsultarSeqRpsXml(string xmlConsulta)
        {
            try
            {
                ConsultaSeqRpsWebService(xmlConsulta);
                return ObterRetornoConsultaSeqRps();
            }
            catch (Exception e)
            {
                throw new ApplicationException(string.Format("Ocorreram problemas ao consultar sequencia RPS. {0}{1}{2}",
                    (object)e.Message, (object)Environment.NewLine, (object)e.StackTrace));
            }
        }

        private void ConsultaSeqRpsWebService(string xmlConsultaSeqRps)
        {
            try
            {
                using (var lo = new LoteRpsService())
                {
                    lo.Url = _urlWebService;

                    // Configurações do proxy
                    if (_configProxy != null && _configProxy.UsaProxy)
                    {
                        NetworkCredential networkCredentials = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                        // With UsaPorta the proxy is built from host and port; otherwise the
                        // address string is used as given and local addresses bypass the proxy.
                        var objProxy = _configProxy.UsaPorta
                            ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                            : new WebProxy(_configProxy.Endereco.Trim(), true);

                        // Credentials are attached only when authentication is required and
                        // Usuario holds a non-blank value; a whitespace-only user leaves the proxy
                        // anonymous.
                        if (_configProxy.RequerAutenticacao)
                        {
                            if (!string.IsNullOrEmpty(_configProxy.Usuario) &&
                                _configProxy.Usuario.Trim().Length > 0) objProxy.Credentials = networkCredentials;
                        }
                        lo.Proxy = objProxy;
                    }

                    lo.ClientCertificates.Add(_certificateX509);
                    _xmlRetornoConsultaSeqRps = lo.consultarSequencialRps(xmlConsultaSeqRps);
                }
            }
            catch (Exception ex)
            {
                // The caught exception is reduced to the text produced by TratarMensagensErro, and
                // only that text goes into the new exception.
                string mensagemErro = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagemErro);
            }
        }

        /// <summary>
        /// Erro starts true and becomes false only after a root element is read. Elements are
        /// looked up with no namespace, so a namespaced NroUltimoRps is not found and yields 0.
        /// Example: the reply &lt;R&gt;&lt;NroUltimoRps&gt;15&lt;/NroUltimoRps&gt;&lt;/R&gt; gives
        /// NroUltimoRPS 15, SeriePrestacao empty and Erro false. Text that is not an integer makes
        /// Convert throw, and the catch then returns the raw reply as MensagemRetorno with Erro
        /// still true.
        /// </summary>
        private RetornoConsultaSeqRPS ObterRetornoConsultaSeqRps()
        {
            var retorno = new RetornoConsultaSeqRPS
            {
                Erro = true
            };

            try
            {
                var xDocument = XDocument.Parse(_xmlRetornoConsultaSeqRps);

                var rootElement = xDocument.Root;
                if (rootElement != null)
                {
                    retorno.NroUltimoRPS = rootElement.Element(XName.Get("NroUltimoRps")) != null
                        ? Convert.ToInt32(rootElement.Element(XName.Get("NroUltimoRps")).Value)
                        : 0;

                    retorno.SeriePrestacao = rootElement.Element(XName.Get("SeriePrestacao")) != null
                        ? rootElement.Element(XName.Get("SeriePrestacao")).Value
                        : String.Empty;

                    retorno.MensagemRetorno = "Consulta Sequencia RPS realizada com sucesso!";
                    retorno.Erro = false;
                }
                else
                {
                    retorno.NroUltimoRPS = 0;
                    retorno.SeriePrestacao = String.Empty;
                    retorno.MensagemRetorno = _xmlRetornoConsultaSeqRps;
                }
            }
            catch
            {
                retorno.NroUltimoRPS = 0;
                retorno.SeriePrestacao = String.Empty;
                retorno.MensagemRetorno = _xmlRetornoConsultaSeqRps;
            }

            return retorno;
        }
    }
}
