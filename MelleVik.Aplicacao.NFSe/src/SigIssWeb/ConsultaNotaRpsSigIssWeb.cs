/*
 * Looks up an NFSe by RPS number and series on a SigIssWeb REST service and reports whether it is
 * cancelled. ConverteXmlConsultaNFSePorRps pulls the RPS number and series out of the HostNFe XML
 * into fields, and ConsultarNFseRpsXml then passes them to ConsultarNFseRps, so the conversion has
 * to run first. ConsultarNFseRps logs in with the credentials from SetarDadosAcesso through
 * EnvioLoteSigIssWeb.ObterToken, GETs the note XML and hands it to ObterRetornoConsulta. Web
 * errors become error results rather than exceptions.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using Newtonsoft.Json;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;

namespace MelleVik.Aplicacao.NFSe.SigIssWeb
{
    public class ConsultaNotaRpsSigIssWeb : IConsultaNotaRpsNFSe, IConsultaNotaRpsNFSeSigIssWeb, IConverteXmlNFSePadrao
    {

        private readonly string _urlWebService;
        private readonly X509Certificate2 _certificateX509;
        private readonly Emitente _emitente;
        private readonly ConfiguracaoProxy _configProxy;
        private readonly int _tipoAmbiente;
        /// <summary>
        /// Last response body, taken from either the success path or an HTTP error response.
        /// </summary>
        private string _xmlRetorno;
        /// <summary>
        /// Passed to the login call as given; ObterToken left-pads it with zeros to 14 characters.
        /// </summary>
        private string _usuario;
        private string _senha;
        /// <summary>
        /// Filled by ConverteXmlConsultaNFSePorRps and read by ConsultarNFseRpsXml.
        /// </summary>
        private int _numeroRps;
        private string _serie;
        private NotaFiscalServico _notaFiscal;

        public ConsultaNotaRpsSigIssWeb(Emitente emitente, int tipoAmbiente, string urlWebService, X509Certificate2 certificateX509, ConfiguracaoProxy configProxy)
        {
            _emitente = emitente;
            _tipoAmbiente = tipoAmbiente;
            _urlWebService = urlWebService;
            _configProxy = configProxy;
            _certificateX509 = certificateX509;
        }

        /// <summary>
        /// Each call requests a fresh token, so one query makes two HTTP calls.
        /// </summary>
        public RetornoConsultaNFSe ConsultarNFseRps(int numeroRps, string serie)
        {
            try
            {
                // The raw body returned by the login endpoint is used unchanged as the
                // AUTHORIZATION header value.
                var token = EnvioLoteSigIssWeb.ObterToken(_usuario, _senha, _urlWebService);

                // No separator is added after the base URL, so the base must end with a slash. For
                // example, RPS 15 and series A give {base}nfes/pegaxml/15/serierps/A.
                var url = $"{_urlWebService}"
                    + $"nfes/pegaxml/" +
                        $"{numeroRps}/" +
                        $"serierps/" +
                        $"{serie}";

                var request = WebRequest.CreateHttp(url);
                request.Headers.Add("AUTHORIZATION", token);
                request.Method = "GET";
                using (var resp = request.GetResponse())
                {
                    var dataStream = resp.GetResponseStream();
                    var reader = new StreamReader(dataStream);
                    _xmlRetorno = reader.ReadToEnd();
                }

                return ObterRetornoConsulta();
            }
            catch(WebException webEx)
            {
                // A dropped keep-alive connection is reported as an error asking for a retry
                // later.
                if(webEx.Status == WebExceptionStatus.KeepAliveFailure)
                {
                    return new RetornoConsultaNFSe
                    {
                        Erro = true,
                        NotaCancelada = false,
                        XmlNotas = string.Empty,
                        MensagemRetorno = webEx.Message + " - Aguarde alguns minutos e tente novamente"
                    };
                }
                else if(webEx.Status == WebExceptionStatus.ProtocolError)
                {
                    // For HTTP error statuses the server's body is kept as the message, so its
                    // error text reaches the caller.
                    using (StreamReader reader = new StreamReader(webEx.Response.GetResponseStream()))
                    {
                        _xmlRetorno = reader.ReadToEndAsync().Result;
                    }

                    return new RetornoConsultaNFSe
                    {
                        Erro = true,
                        NotaCancelada = false,
                        XmlNotas = string.Empty,
                        MensagemRetorno = _xmlRetorno
                    };
                }
                else
                {
                    // Timeouts, name-resolution errors and other transport failures return only
                    // the exception message.
                    return new RetornoConsultaNFSe
                    {
                        Erro = true,
                        NotaCancelada = false,
                        XmlNotas = string.Empty,
                        MensagemRetorno = webEx.Message
                    };
                }    
                
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The argument is not read. The method uses the number and series stored by the last
        /// ConverteXmlConsultaNFSePorRps call, which are 0 and null if no conversion ran.
        /// </summary>
        public RetornoConsultaNFSe ConsultarNFseRpsXml(string xmlConsulta)
        {
            return ConsultarNFseRps(_numeroRps, _serie);            
        }

        /// <summary>
        /// Validates and stores the RPS number and series, then returns the input unchanged.
        /// </summary>
        public string ConverteXmlConsultaNFSePorRps(string _xmlConsultaPadrao)
        {
            var nameSpace = "http://www.ixvinia.com.br/HostNFe";

            var doc = XDocument.Parse(_xmlConsultaPadrao);
            var raiz = doc.Root;

            if (raiz == null)
                throw new ApplicationException("Não foi possível determinar elemento ConsultarNfseRpsEnvio: " + _xmlConsultaPadrao);

            var IdentificacaoPrestador = raiz.Element(XName.Get("Prestador", nameSpace));
            var IdentificacaoRps = raiz.Element(XName.Get("IdentificacaoRps", nameSpace));

            if (IdentificacaoPrestador == null)
                throw new ApplicationException("Não foi possível determinar elemento Prestador: " + _xmlConsultaPadrao);

            if (IdentificacaoRps == null)
                throw new ApplicationException("Não foi possível determinar elemento IdentificacaoRps: " + _xmlConsultaPadrao);

            // The number must parse as Int32; when it does not, TryParse leaves _numeroRps at 0
            // before the exception is thrown.
            if (!Int32.TryParse(IdentificacaoRps.Element(XName.Get("Numero", nameSpace))?.Value, out _numeroRps))
                throw new ApplicationException("Não foi possível determinar o número do RPS: " + _xmlConsultaPadrao);

            // An empty or missing series is rejected, but whitespace-only text is accepted.
            _serie = IdentificacaoRps.Element(XName.Get("Serie", nameSpace))?.Value;
            if (string.IsNullOrEmpty(_serie))
                throw new ApplicationException("Não foi possível determinar determinar a série do RPS: " + _xmlConsultaPadrao);

            return _xmlConsultaPadrao;
        }

        public void SetarDadosAcesso(string usuario, string senha)
        {
            _usuario = usuario;
            _senha = senha;
        }

        public void SetarNotaFiscal(NotaFiscalServico notaFiscalServico)
        {
            _notaFiscal = notaFiscalServico;
        }

        /// <summary>
        /// Parses the last response, looking up elements with no namespace.
        /// </summary>
        private RetornoConsultaNFSe ObterRetornoConsulta()
        {
            var retorno = new RetornoConsultaNFSe
            {
                Erro = false,
                NotaCancelada = false,
                XmlNotas = string.Empty,
                MensagemRetorno = string.Empty
            };

            try
            {
                var doc = XDocument.Parse(_xmlRetorno);
                var raiz = doc.Root;
                retorno.XmlNotas = raiz.ToString();
                // Only an exact "N" in cancelada marks the note as not cancelled; a missing
                // element or any other value, such as "n", sets NotaCancelada to true.
                if (raiz.Element(XName.Get("cancelada"))?.Value == "N")
                    retorno.NotaCancelada = false;
                else
                    retorno.NotaCancelada = true;
            }
            catch (Exception ex)
            {
                // A parse failure is reported as Erro with the parser's message instead of being
                // thrown.
                retorno.Erro = true;
                retorno.MensagemRetorno = ex.Message;
            }
            return retorno;
        }
    }
}
