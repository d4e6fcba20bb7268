/*
 * Cancels a Giap NFS-e over HTTP. The expected sequence is ConverteXmlCancelaNFSePadrao to build
 * the Giap request body from the unified cancellation XML, then SetarDadosAcesso to supply the
 * access token, then CancelarNFse. CancelarNFse posts the body and hands the raw response to
 * ObterRetornoCancelamento. State passes between these calls through _xmlCancelamento,
 * _tokenAcesso and _xmlRetorno, so one instance holds one cancellation at a time. CancelarNFse and
 * ObterRetornoCancelamento report failures as a RetornoCancelamentoNFSe with Sucesso false rather
 * than throwing.
 */
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.NFSe.Giap
{
    public class CancelarNFSeGiap : ICancelamentoNFSe, IConverteXmlCancelaNFSeXmlPadrao, ICancelamentoGiap
    {

        private readonly X509Certificate2 _certificateX509;
        private readonly Emitente _emitente;
        private readonly string _urlWebService;
        /// <summary>
        /// Raw response body, written by CancelarNFse and parsed by ObterRetornoCancelamento.
        /// </summary>
        private string? _xmlRetorno;
        private readonly int _tipoAmbiente;
        private readonly ConfiguracaoProxy? _configProxy;
        /// <summary>
        /// Giap request body; only ConverteXmlCancelaNFSePadrao sets it, so it is null until that
        /// method succeeds.
        /// </summary>
        private string? _xmlCancelamento;
        private string? _ibgePrestador;
        /// <summary>
        /// Token set by SetarDadosAcesso and joined with the municipal registration in the
        /// Authorization header.
        /// </summary>
        private string? _tokenAcesso;

        public CancelarNFSeGiap(Emitente emitente, int tipoAmbiente, string urlWebService, X509Certificate2 certificate509, ConfiguracaoProxy? configProxy, string? xmlCancelamento)
        {
            _emitente = emitente;
            _urlWebService = urlWebService;
            _certificateX509 = certificate509;
            _configProxy = configProxy;
            _tipoAmbiente = tipoAmbiente;
        }

        public RetornoCancelamentoNFSe CancelarNFse()
        {
            try
            {
                // Assigns a static, process-wide property, so the value stays set after this call
                // returns.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                var httpClient = new HttpClient();
                // The Authorization header is the trimmed municipal registration and the trimmed
                // token joined by a hyphen, e.g. " 123 " and "abc" give "123-abc". A null token or
                // registration throws inside Trim, and the cancellation then comes back as failed.
                var requestMessage = new HttpRequestMessage
                {
                    Method = HttpMethod.Post,
                    RequestUri = new Uri(_urlWebService),
                    Headers = {
                        { "Authorization", _emitente.InscricaoMunicipal.Trim() + "-" + _tokenAcesso.Trim() }
                    },
                    Content = new StringContent(_xmlCancelamento, Encoding.UTF8)
                    {
                        Headers = { ContentType = new MediaTypeHeaderValue("application/xml") }
                    }
                };

                // Send the request and await the response
                using (var responseMessage = httpClient.SendAsync(requestMessage).Result)
                {
                    // A non-success status throws here before the body is read, so the returned
                    // failure carries only the exception message and an empty XmlRetorno.
                    responseMessage.EnsureSuccessStatusCode(); // Check for HTTP success

                    // Read the response content as a string
                    _xmlRetorno = responseMessage.Content.ReadAsStringAsync().Result;
                }

                return ObterRetornoCancelamento();
            }
            catch (Exception ex)
            {
                // Collects messages down to two inner levels, e.g. outer "A", inner "B" and
                // innermost "C" give "A- B - C"; deeper exceptions are dropped.
                var mensagemErro = ex.Message;
                if (ex.InnerException != null)
                {
                    mensagemErro = $"{mensagemErro}- {ex.InnerException.Message}";
                    if (ex.InnerException.InnerException != null)
                        mensagemErro = $"{mensagemErro} - {ex.InnerException.InnerException.Message}";
                }
                return new RetornoCancelamentoNFSe
                {
                    Sucesso = false,
                    Data = DateTime.Now,
                    MensagemRetorno = mensagemErro,
                    XmlRetorno = string.Empty
                };
            }
        }

        /// <summary>
        /// Reads IdentificacaoNfse/Numero and CodigoCancelamento under Pedido/InfPedidoCancelamento
        /// in the unified XML. From them it writes a Giap body of the form
        /// nfe/cancelaNota/codigoMotivo and numeroNota into _xmlCancelamento.
        /// </summary>
        public void ConverteXmlCancelaNFSePadrao(string _xmlCancelaPadrao, int _anoEmissao)
        {
            try
            {
                // All five elements are looked up in this namespace; unqualified elements in the
                // input are not matched.
                string NameSpace = "http://www.ixvinia.com.br/HostNFe";
                XDocument xmlNfses = XDocument.Parse(_xmlCancelaPadrao);

                XElement rootNFse = xmlNfses.Root;
                XElement? pedidoElement = rootNFse.Element(XName.Get("Pedido", NameSpace));
                if (pedidoElement == null)
                    throw new Exception("Não foi possível determinar o elemento Pedido");

                XElement? infPedidoElement = pedidoElement.Element(XName.Get("InfPedidoCancelamento", NameSpace));
                if (infPedidoElement == null)
                    throw new Exception("Não foi possível determinar o elemento InfPedidoCancelamento");

                XElement? indentificacaoNfseElement = infPedidoElement.Element(XName.Get("IdentificacaoNfse", NameSpace));
                if (indentificacaoNfseElement == null)
                    throw new Exception("Não foi possível determinar o elemento IdentificacaoNfse");

                XElement? numeroNotaElement = indentificacaoNfseElement.Element(XName.Get("Numero", NameSpace));
                if (numeroNotaElement == null)
                    throw new Exception("Não foi possível determinar o elemento Numero");

                XElement? codigoCancelamento = infPedidoElement.Element(XName.Get("CodigoCancelamento", NameSpace));
                if (codigoCancelamento == null)
                    throw new Exception("Não foi possível determinar o elemento CodigoCancelamento");

                // Example: motive 2 and note 150 produce <codigoMotivo>2</codigoMotivo> and
                // <numeroNota>150</numeroNota> inside <nfe><cancelaNota>, one element per line.
                StringBuilder xmlRetorno = new StringBuilder();
                xmlRetorno.AppendLine("<nfe>");
                xmlRetorno.AppendLine("<cancelaNota>");
                xmlRetorno.AppendLine($"<codigoMotivo>" + codigoCancelamento?.Value + "</codigoMotivo>");
                xmlRetorno.AppendLine($"<numeroNota>"+ numeroNotaElement?.Value + "</numeroNota>");
                xmlRetorno.AppendLine("</cancelaNota>");
                xmlRetorno.AppendLine("</nfe>");

                _xmlCancelamento = xmlRetorno.ToString();
            }
            catch (Exception ex)
            {
                // Any failure, including invalid XML or a missing element, is rethrown as a plain
                // Exception that keeps only the message, and _xmlCancelamento is left as it was.
                throw new Exception($"Erro ao gerar converter xml unificado para padrão Giap: {ex.Message}");
            }
        }

        public void SetarDadosAcesso(string? token)
        {
            _tokenAcesso = token;
        }

        /// <summary>
        /// Success requires statusEmissao to be exactly "200". The status is read from a notaFiscal
        /// child when one is present and otherwise from the root, and messages comes from the same
        /// level. A missing status, a null _xmlRetorno or unparseable XML all yield Sucesso false,
        /// with the raw response kept in XmlRetorno.
        /// </summary>
        public RetornoCancelamentoNFSe ObterRetornoCancelamento()
        {
            try
            {
                XDocument xmlRetorno = XDocument.Parse(_xmlRetorno);
                XElement rootRetorno = xmlRetorno.Root;
                RetornoCancelamentoNFSe retornoCancelamento = new RetornoCancelamentoNFSe
                {
                    Sucesso = true,
                    MensagemRetorno = string.Empty,
                    XmlRetorno = _xmlRetorno,
                    Data = DateTime.Now
                };
                string status = string.Empty;
                XElement? notaFiscalElement = rootRetorno.Element(XName.Get("notaFiscal"));
                if(notaFiscalElement != null)
                {
                    status = notaFiscalElement.Element(XName.Get("statusEmissao"))?.Value;
                    retornoCancelamento.MensagemRetorno = notaFiscalElement.Element(XName.Get("messages"))?.Value;
                }
                else
                {
                    status = rootRetorno.Element(XName.Get("statusEmissao"))?.Value;
                    retornoCancelamento.MensagemRetorno = rootRetorno.Element(XName.Get("messages"))?.Value;
                }

                if(status != "200")
                    retornoCancelamento.Sucesso = false;

                return retornoCancelamento;
            }
            catch (Exception ex)
            {
                RetornoCancelamentoNFSe retornoCancelamento = new RetornoCancelamentoNFSe
                {
                    Sucesso = false,
                    MensagemRetorno = ex.Message,
                    XmlRetorno = _xmlRetorno,
                    Data = DateTime.Now
                };
                return retornoCancelamento;
            }
        }
    }
}
