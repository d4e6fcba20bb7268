/*
 * Sends an NFSe batch XML to a SigIssWeb REST service and reads back the protocol code. Both
 * transmit entry points post LoteNFSe.XmlLoteGerado to the nfes endpoint after getting a token
 * from ObterToken, which the consultation class also calls. SetarDadosAcesso must run first so the
 * login has a user and a password. The response XML goes into _xmlRetorno, and ObterRetornoEnvio
 * maps it to a RetornoEnvioLoteNFSe; web errors become error results instead of exceptions.
 */
using System;
using System.IO;
using System.Net;
using System.Xml.Linq;
using Newtonsoft.Json;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;

namespace MelleVik.Aplicacao.NFSe.SigIssWeb
{
    public class EnvioLoteSigIssWeb : IEnvioLote, IEnvioSigIssWeb
    {
        private readonly string _urlWebService;
        private readonly ConfiguracaoProxy _configProxy;
        private string _xmlRetorno;
        /// <summary>
        /// Numeric login, converted back to text and zero-padded for each token request.
        /// </summary>
        private long _usuario;
        private string _senha;

        public EnvioLoteSigIssWeb(string urlWebService, ConfiguracaoProxy configProxy)
        {
            _urlWebService = urlWebService;
            _configProxy = configProxy;
        }

        /// <summary>
        /// Leading zeros are lost in the parse and restored by the padding in ObterToken: "00123"
        /// becomes 123 and then "00000000000123". Non-numeric input leaves 0, which logs in as
        /// fourteen zeros.
        /// </summary>
        public void SetarDadosAcesso(string usuario, string senha)
        {
            long.TryParse(usuario, out _usuario);
            _senha = senha;
        }

        /// <summary>
        /// The processing type is not read; both entry points send the same request.
        /// </summary>
        public RetornoEnvioLoteNFSe TransmitirEnviarLote(TipoProcessamento tipoProcessamento, LoteNFSe lote)
        {
            return EnviarNota(lote);
        }

        public RetornoEnvioLoteNFSe TransmitirGerarNota(LoteNFSe lote)
        {
            return EnviarNota(lote);
        }

        /// <summary>
        /// Posts the batch XML and converts the reply, requesting a fresh token for every send.
        /// </summary>
        private RetornoEnvioLoteNFSe EnviarNota(LoteNFSe lote)
        {
            try
            {
                var token = ObterToken(_usuario.ToString(), _senha, _urlWebService);
                // The base URL must end with a slash, since "nfes" is appended directly.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_urlWebService + "nfes");
                request.Headers.Add("AUTHORIZATION", token);
                request.Method = "POST";
                request.ContentType = "application/xml";

                var dataStream = request.GetRequestStream();

                // The writer is disposed after the flush, which closes the request body before the
                // response is requested.
                using (var writer = new StreamWriter(request.GetRequestStream()))
                {
                    writer.Write(lote.XmlLoteGerado);
                    writer.Flush();
                }

                // HttpWebRequest throws a WebException for error statuses, so only success codes
                // get past this line.
                var response = (HttpWebResponse)request.GetResponse();

                // Only a 200 body is stored; any other success code leaves _xmlRetorno as it was
                // before this call.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        _xmlRetorno = reader.ReadToEnd();
                    }
                }

                response.Close();

                return ObterRetornoEnvio();
            }
            catch(WebException webEx)
            {
                // A dropped keep-alive connection becomes an error result that suggests retrying
                // later.
                if(webEx.Status == WebExceptionStatus.KeepAliveFailure)
                {
                    return new RetornoEnvioLoteNFSe
                    {
                        Erro = true,
                        Protocolo = string.Empty,
                        XmlReciboProtocolo = string.Empty,
                        RetNotaXMLAutorizado = string.Empty,
                        MensagemRetorno = webEx.Message + " - Aguarde alguns minutos e tente novamente"
                    };
                }
                else if (webEx.Status == WebExceptionStatus.ProtocolError)
                {
                    using (var reader = new StreamReader(webEx.Response.GetResponseStream()))
                    {
                        // The error body is kept with every "<br>" removed and returned as the
                        // message.
                        _xmlRetorno = reader.ReadToEndAsync().Result.Replace("<br>","");

                    }

                    return new RetornoEnvioLoteNFSe
                    {
                        Erro = true,
                        Protocolo = string.Empty,
                        XmlReciboProtocolo = string.Empty,
                        RetNotaXMLAutorizado = string.Empty,
                        MensagemRetorno = _xmlRetorno
                    };
                }
                else
                {
                    // Other transport failures return only the exception message.
                    return new RetornoEnvioLoteNFSe
                    {
                        Erro = true,
                        Protocolo = string.Empty,
                        XmlReciboProtocolo = string.Empty,
                        RetNotaXMLAutorizado = string.Empty,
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
        /// Logs in and returns the raw response body, which callers put in the AUTHORIZATION header
        /// unchanged.
        /// </summary>
        public static string ObterToken(string usuario, string senha, string urlWebService)
        {
            try
            {
                string url = urlWebService + "login";
                // JsonConvert.ToString quotes and escapes both values, and the login is padded to
                // 14 characters, so "123" becomes "00000000000123". A null user throws here and is
                // wrapped below.
                string json = "{ \"login\": " + JsonConvert.ToString(usuario.PadLeft(14, '0')) + ", \"senha\": " + JsonConvert.ToString(senha) + " }";
                var oUtilNFSe = new UtilNFSe();
                // Both settings are process-wide and apply to every later request managed by
                // ServicePointManager, not only this one.
                ServicePointManager.SecurityProtocol = oUtilNFSe.DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.NFSePublica);
                ServicePointManager.Expect100Continue = false;
                var request = WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Credentials = CredentialCache.DefaultCredentials;
                var writer = new StreamWriter(request.GetRequestStream());
                writer.Write(json);
                writer.Close();

                var reader = new StreamReader(request.GetResponse().GetResponseStream());
                var retorno = reader.ReadToEnd();
                reader.Close();
                request.GetResponse().Close();

                return retorno;
            }
            catch(Exception ex)
            {
                // Failures are rethrown as a plain Exception carrying only the inner message.
                throw new Exception("Erro ao obter token de autorização: " + ex.Message);
            }
            
        }

        /// <summary>
        /// A non-empty codigo element in the response root marks success. It becomes the protocol,
        /// and the whole root is kept as both the receipt and the authorized XML.
        /// </summary>
        private RetornoEnvioLoteNFSe ObterRetornoEnvio()
        {
            var retorno = new RetornoEnvioLoteNFSe();

            try
            {

                var doc = XDocument.Parse(_xmlRetorno);
                var raiz = doc.Root;
                var protocolo = raiz.Element(XName.Get("codigo"))?.Value;
                var numero = raiz.Element(XName.Get("numero_nf"))?.Value;
                var serie = raiz.Element(XName.Get("serie"))?.Value;

                if (!string.IsNullOrEmpty(protocolo))
                {
                    retorno.Erro = false;
                    retorno.MensagemRetorno = "Nota fiscal autorizada com sucesso!";
                    retorno.Protocolo = protocolo;
                    retorno.RetNotaXMLAutorizado = raiz.ToString();
                    retorno.XmlReciboProtocolo = raiz.ToString();
                }

                else
                {
                    // A well-formed reply without codigo is an error with an empty protocol and
                    // empty XML fields.
                    retorno.Erro = true;
                    retorno.MensagemRetorno = "Retorno sem código de verificação";
                    retorno.Protocolo = string.Empty;
                    retorno.RetNotaXMLAutorizado = string.Empty;
                    retorno.XmlReciboProtocolo = string.Empty;

                }
            }

            catch (Exception ex)
            {
                // Parse failures, including a null _xmlRetorno, are returned as error results.
                retorno.Erro = true;
                retorno.MensagemRetorno = ex.Message;
                retorno.Protocolo = string.Empty;
                retorno.RetNotaXMLAutorizado = string.Empty;
                retorno.XmlReciboProtocolo = string.Empty;

            }

            return retorno;
        }
    }
}
