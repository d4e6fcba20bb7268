/*
 * Cancels an issued service note on a web service through an HTTP GET that carries an
 * authorization token, and reports the outcome as a RetornoCancelamentoNFSe.
 * ConverteXmlCancelaNFSePadrao pulls the note number, series and cancellation reason out of a
 * standard cancellation XML and stores them in instance fields. SetarDadosAcesso stores the login
 * pair. CancelarNFse uses that login to obtain a token from EnvioLoteSigIssWeb.ObterToken and
 * builds the request path from the stored fields. Because this state is mutable and shared by the
 * three methods, one instance serves one cancellation at a time.
 */
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.NFSe.SigIssWeb
{
    /// <summary>
    /// Cancels an issued note with a token-authenticated GET. ConverteXmlCancelaNFSePadrao and
    /// SetarDadosAcesso must run before CancelarNFse.
    /// </summary>
    public class CancelamentoNFSeSigIssWeb : ICancelamentoNFSe, IConverteXmlCancelaNFSeXmlPadrao, ICancelamentoSigIssWeb
    {
        private readonly X509Certificate2 _certificateX509;
        private readonly Emitente _emitente;
        private readonly string _urlWebService;
        /// <summary>
        /// Holds the last response body read, whether from a successful call or from an error
        /// status.
        /// </summary>
        private string _xmlRetorno;
        private readonly int _tipoAmbiente;
        private readonly ConfiguracaoProxy _configProxy;
        private string _xmlCancelamento;
        private int _numeroNf;
        private string _serie;
        private string _motivo;
        private string _usuario, _senha;

        public CancelamentoNFSeSigIssWeb(Emitente emitente, int tipoAmbiente, string urlWebService, X509Certificate2 certificadoX509, ConfiguracaoProxy configProxy, string xmlCancelamento)
        {
            _tipoAmbiente = tipoAmbiente;
            _emitente = emitente;
            _urlWebService = urlWebService;
            _certificateX509 = certificadoX509;
            _configProxy = configProxy;
            _xmlCancelamento = xmlCancelamento;
        }

        public RetornoCancelamentoNFSe CancelarNFse()
        {
            try
            {
                // A new token is requested for every cancellation.
                var token = EnvioLoteSigIssWeb.ObterToken(_usuario, _senha, _urlWebService);
                // The base URL is concatenated directly, so it must end with a slash. Only the
                // reason is escaped. For example, number 123, series A and reason "erro de valor"
                // give the path nfes/cancela/123/serie/A/motivo/erro%20de%20valor.
                var cancelaUrl = _urlWebService + "nfes/cancela/" + _numeroNf + "/serie/" + _serie + "/motivo/" + Uri.EscapeDataString(_motivo);
                var httpRequest = WebRequest.CreateHttp(cancelaUrl);
                // The token is sent as the raw header value, with no scheme prefix.
                httpRequest.Headers.Add("AUTHORIZATION", token);
                httpRequest.Method = "GET";

                using (var httpResponse = httpRequest.GetResponse())
                {
                    var responseStream = httpResponse.GetResponseStream();
                    var stream = new StreamReader(responseStream);
                    // The body is kept in _xmlRetorno, but ObterRetornoCancelamento does not read
                    // it, so a successful result carries an empty XmlRetorno.
                    _xmlRetorno = stream.ReadToEnd();
                }

                // HttpWebRequest raises a WebException for error status codes, so reaching this
                // line is reported as success.
                return ObterRetornoCancelamento();
            }
            catch (WebException webEx)
            {
                // A dropped keep-alive connection is returned as a failure that asks the user to
                // retry later, not thrown.
                if (webEx.Status == WebExceptionStatus.KeepAliveFailure)
                {
                    return new RetornoCancelamentoNFSe { Sucesso = false, Data = DateTime.Now, XmlRetorno = string.Empty, MensagemRetorno = webEx.Message + " - Aguarde alguns minutos e tente novamente" };
                }
                else if (webEx.Status == WebExceptionStatus.ProtocolError)
                {
                    // ProtocolError means the server answered with an error status. The body of
                    // that reply is read from the exception's response.
                    using (var stream = new StreamReader(webEx.Response.GetResponseStream()))
                    {
                        _xmlRetorno = stream.ReadToEndAsync().Result;
                    }

                    // Here the server's error body becomes MensagemRetorno, while XmlRetorno stays
                    // unset.
                    return new RetornoCancelamentoNFSe { Sucesso = false, Data = DateTime.Now, MensagemRetorno = _xmlRetorno };
                }
                else
                    return new RetornoCancelamentoNFSe { Sucesso = false, Data = DateTime.Now, MensagemRetorno = webEx.Message };
            }
            catch (Exception ex)
            {
                // Any error that is not a WebException, including one raised while building the
                // URL, reaches the caller.
                throw ex;
            }
        }

        /// <summary>
        /// Every element is read in the HostNFe namespace along the path
        /// Pedido/InfPedidoCancelamento/IdentificacaoNfse. Numero must be a non-zero integer, and
        /// Serie and the reason must be non-empty.
        /// </summary>
        public void ConverteXmlCancelaNFSePadrao(string _xmlCancelaPadrao, int _anoEmissao)
        {
            var targetNamespace = "http://www.ixvinia.com.br/HostNFe";

            try
            {
                // Malformed XML makes Parse throw. The root element's own name is not checked;
                // only its Pedido child is.
                var doc = XDocument.Parse(_xmlCancelaPadrao);
                var xmlRoot = doc.Root;

                var xElePedido = xmlRoot.Element(XName.Get("Pedido", targetNamespace));
                if (xElePedido == null) throw new ApplicationException("Elemento Pedido não encontrado no XML padrão");

                var xEleIdentificacaoPedido = xElePedido.Element(XName.Get("InfPedidoCancelamento", targetNamespace));
                if (xEleIdentificacaoPedido == null) throw new ApplicationException("Elemento InfPedidoCancelamento não encontrado no XML padrão");

                var xEleIdentificacaoNfse = xEleIdentificacaoPedido.Element(XName.Get("IdentificacaoNfse", targetNamespace));
                if (xEleIdentificacaoNfse == null) throw new ApplicationException("Elemento IdentificacaoNfse não encontrado no XML padrão");

                // A missing Numero gives a null value, which TryParse rejects, and "0" is rejected
                // explicitly. A negative value such as "-5" passes.
                if (!int.TryParse(xEleIdentificacaoNfse.Element(XName.Get("Numero", targetNamespace))?.Value, out _numeroNf) || _numeroNf == 0)
                    throw new Exception("Não foi possível determinar o número da nota");

                // A missing Serie element and an empty one both end in the same exception.
                _serie = xEleIdentificacaoNfse.Element(XName.Get("Serie", targetNamespace))?.Value;
                if (string.IsNullOrEmpty(_serie))
                    throw new Exception("Não foi possível determinar a serie da nota");

                // The reason is read from InfPedidoCancelamento, not from IdentificacaoNfse.
                _motivo = xEleIdentificacaoPedido.Element(XName.Get("Ixvinia_MotivoCancelamento", targetNamespace))?.Value;
                if (string.IsNullOrEmpty(_motivo))
                    throw new Exception("Não foi possível determinar motivo do cancelameento da nota");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The values are stored unchecked and are used only by the next CancelarNFse.
        /// </summary>
        public void SetarDadosAcesso(string usuario, string senha)
        {
            _usuario = usuario;
            _senha = senha;
        }

        private RetornoCancelamentoNFSe ObterRetornoCancelamento()
        {
            // The result is built without looking at the response, so the message and success flag
            // are fixed. Data is the local time at which the result was built.
            var retorno = new RetornoCancelamentoNFSe { Data = DateTime.Now, Sucesso = true, MensagemRetorno = "Nota cancelada com sucesso", XmlRetorno = string.Empty };

            return retorno;
        }
    }
}
