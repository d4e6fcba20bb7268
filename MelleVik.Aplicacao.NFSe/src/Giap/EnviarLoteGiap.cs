/*
 * Sends a Giap NFS-e lote XML over HTTP and turns the city's reply into a RetornoEnvioLoteNFSe.
 * SetarDadosEnvio must run first because the Authorization header reads the emitente and token it
 * stores. TransmitirEnviarLote and TransmitirGerarNota then record a processing mode and call
 * ComunicarWebService, which posts lote.XmlLoteGerado and keeps the reply in _xmlRetornoEnvio.
 * ObterRetornoWebService reads that field and reports success when statusEmissao is "200". After
 * an HTTP error it is tried again, so a message in the reply body can still be reported.
 */
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.NFSe.Giap
{
    public class EnviarLoteGiap : IEnvioLote, IEnvioGiap
    {
        /// <summary>
        /// Raw reply body. It is reset at the start of each call, so the error path never parses a
        /// reply left over from an earlier call.
        /// </summary>
        private string _xmlRetornoEnvio;
        private readonly X509Certificate2 _certificado;
        private readonly string _urlWebService;
        private readonly int _tipoAmbiente;
        private readonly ConfiguracaoProxy _configProxy;
        private TipoProcessamento _tipoProcessamento;
        /// <summary>
        /// Null until SetarDadosEnvio runs; reading InscricaoMunicipal before then throws, and
        /// ComunicarWebService returns that as an error result.
        /// </summary>
        private Emitente _emitente;
        private string? _token;


        public EnviarLoteGiap(int tipoAmbiente, string urlWebService, X509Certificate2 certificado, ConfiguracaoProxy configProxy)
        {
            _tipoAmbiente = tipoAmbiente;
            _urlWebService = urlWebService;
            _certificado = certificado;
            _configProxy = configProxy;
        }

        public RetornoEnvioLoteNFSe TransmitirEnviarLote(TipoProcessamento tipoProcessamento, LoteNFSe lote)
        {
            _tipoProcessamento = TipoProcessamento.EnviarLote;
            return ComunicarWebService(lote);
        }

        public RetornoEnvioLoteNFSe TransmitirGerarNota(LoteNFSe lote)
        {
            _tipoProcessamento = TipoProcessamento.GerarNota;
            return ComunicarWebService(lote);
        }

        private RetornoEnvioLoteNFSe ComunicarWebService(LoteNFSe lote)
        {
            try
            {
                // Clearing first matters for the catch block below, which treats a non-empty value
                // as proof that this call received a body.
                _xmlRetornoEnvio = string.Empty;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                var httpClient = new HttpClient();
                var requestMessage = new HttpRequestMessage
                {
                    Method = HttpMethod.Post,
                    RequestUri = new Uri(_urlWebService),
                    Headers = {
                        { "Authorization", _emitente.InscricaoMunicipal + "-" + _token }
                    },
                    Content = new StringContent(lote.XmlLoteGerado)
                    {
                        Headers = { ContentType = new MediaTypeHeaderValue("application/xml") }
                    }
                };

                // Send the request and await the response
                using (var responseMessage = httpClient.SendAsync(requestMessage).Result)
                {                    
                    // The body is read before the status check, so a 4xx or 5xx reply still leaves
                    // its content in _xmlRetornoEnvio for the catch block.
                    _xmlRetornoEnvio = responseMessage.Content.ReadAsStringAsync().Result;
                    responseMessage.EnsureSuccessStatusCode(); // Check for HTTP success
                }

                return ObterRetornoWebService();
            }
            catch (Exception ex)
            {

                if (!String.IsNullOrEmpty(_xmlRetornoEnvio)) // se o xml é diferente de vazio mesmo repassando uma exception, significa que no retorno da prefeitura tem uma mensagem que pode ser aproveitada
                {
                    // If parsing that body fails too, the second exception is discarded and the
                    // generic error with the original message is returned.
                    try
                    {
                        return ObterRetornoWebService();
                    }
                    catch (Exception)
                    {
                    }
                }

                return new RetornoEnvioLoteNFSe
                {
                    Erro = true,
                    MensagemRetorno = ex.Message,
                    Protocolo = string.Empty,
                    RetNotaXMLAutorizado = string.Empty,
                    XmlReciboProtocolo = string.Empty
                };
            }
        }

        /// <summary>
        /// Starts from a success result with empty fields and switches to error on an empty reply
        /// or on a status other than "200". Status and messages come from a notaFiscal child when
        /// one exists and otherwise from the root. On "200" the protocol is the notaFiscal
        /// codigoVerificacao, and the raw reply is stored as both receipt and authorized XML.
        /// </summary>
        private RetornoEnvioLoteNFSe ObterRetornoWebService()
        {
            var retornoEnvio = new RetornoEnvioLoteNFSe
            {
                Erro = false,
                MensagemRetorno = string.Empty,
                Protocolo = string.Empty,
                RetNotaXMLAutorizado = string.Empty,
                XmlReciboProtocolo = string.Empty
            };

            if (string.IsNullOrEmpty(_xmlRetornoEnvio))
            {
                retornoEnvio.Erro = true;
                retornoEnvio.MensagemRetorno = "Prefeitura retornou xml vazio";
                return retornoEnvio;
            }

            // Runs before parsing, so the reply is saved even when it turns out not to be valid
            // XML.
            if (ConfiguracaoHost.FlagDebug)
                ConfiguracaoHost.SalvarXmlFuncaoDebug("RetornoEnvioNFseGiap.xml", _xmlRetornoEnvio);

            XDocument xmlRetorno = XDocument.Parse(_xmlRetornoEnvio);
            XElement rootRetorno= xmlRetorno.Root;

            XElement? notaFiscal = rootRetorno.Element(XName.Get("notaFiscal"));
            string codigoRetorno;
            if(notaFiscal == null)
            {
                codigoRetorno = rootRetorno.Element(XName.Get("statusEmissao"))?.Value;
                retornoEnvio.MensagemRetorno = rootRetorno.Element(XName.Get("messages"))?.Value;
            } else
            {
                codigoRetorno = notaFiscal.Element(XName.Get("statusEmissao")).Value;
                retornoEnvio.MensagemRetorno = notaFiscal.Element(XName.Get("messages")).Value;
            }

            if (!codigoRetorno.Equals("200"))
                retornoEnvio.Erro = true;
            else
            {
                retornoEnvio.Protocolo = notaFiscal.Element(XName.Get("codigoVerificacao")).Value;
                retornoEnvio.XmlReciboProtocolo = _xmlRetornoEnvio;
                retornoEnvio.RetNotaXMLAutorizado = _xmlRetornoEnvio;
            }

            return retornoEnvio;
        }

        /// <summary>
        /// Must be called before either Transmit method. The token may be null, which leaves the
        /// Authorization header as the registration followed by a bare hyphen.
        /// </summary>
        public void SetarDadosEnvio(Emitente emitente, string? token)
        {
            _emitente = emitente;
            _token = token;
        }
    }
}
