/*
 * Queries an issued national service invoice over HTTPS with a client certificate and turns the
 * JSON reply into a RetornoConsultaNFSe. The access key is shared state.
 * ConverteXmlConsultaNFSePorRps reads it from the standard query XML, or ObterRetornoConsultaDPS
 * takes it from a reply, and ConsultarNFseRpsXml then builds the request URL from that field, so
 * one of them must run first. ConsultarNFseRpsXml stores the response body, which both Obter
 * methods parse. The two differ only in what they return when the body carries chaveAcesso.
 */
using Newtonsoft.Json.Linq;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using MelleVik.Modelo.Tools;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.NFSe.Nacional
{
    public class ConsultarNFSeNacional : IConsultaNotaRpsNFSe, IConverteXmlNFSePadrao
    {
        readonly String _urlWebService;
        readonly X509Certificate2 _certificateX509;
        readonly int _tipoAmbiente;
        readonly Emitente _emitente;
        readonly ConfiguracaoProxy _configProxy;
        /// <summary>
        /// Raw body of the last query response; despite the name it is parsed as JSON.
        /// </summary>
        string _xmlRetornoConsulta;
        /// <summary>
        /// Access key placed in the query URL; written by ConverteXmlConsultaNFSePorRps and by
        /// ObterRetornoConsultaDPS.
        /// </summary>
        string chaveAcesso;
        NotaFiscalServico notaFiscal;

        public ConsultarNFSeNacional(Emitente emitente
            , int tipoAmbiente
            , String urlWebService
            , X509Certificate2 certificateX509
            , ConfiguracaoProxy configProxy)
        {
            _emitente = emitente;
            _urlWebService = urlWebService;
            _tipoAmbiente = tipoAmbiente;
            _certificateX509 = certificateX509;
            _configProxy = configProxy;
        }
        public RetornoConsultaNFSe ConsultarNFseRps(int numeroRps, string serie)
        {
            throw new NotImplementedException("Consulta por RPS não disponível pra NFSe Nacional. Utilize a Consulta por DPS!");
        }

        public RetornoConsultaNFSe ConsultarNFseRpsXml(string xmlConsulta)
        {
            try
            {
                // Sets the protocol on the process-wide ServicePointManager, so the setting holds
                // for every later connection in the application, not just this request.
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.Host);

                // The certificate is presented as the TLS client certificate when connecting to
                // the service.
                WebRequestHandler handler = new WebRequestHandler();
                handler.ClientCertificates.Add(_certificateX509);

                HttpClient cliente = new HttpClient(handler);

                // While chaveAcesso is still null, the path ends at "/nfse/" and the service reply
                // decides the outcome.
                string caminho = _urlWebService + "/nfse/" + chaveAcesso; ;
                // Blocks on .Result and reads the body for any HTTP status; error replies are
                // recognised later by their JSON content, not by the status code.
                HttpResponseMessage resposta = cliente.GetAsync(caminho).Result;
                _xmlRetornoConsulta = resposta.Content.ReadAsStringAsync().Result;

                if (ConfiguracaoHost.FlagDebug)
                    ConfiguracaoHost.SalvarXmlFuncaoDebug("XmlRetornoGeraNFseNacional.xml", _xmlRetornoConsulta);

                return ObterRetornoConsultaChaveAcessoNFSe();
            }
            catch (Exception ex)
            {
                // Wraps every failure, including JSON parse errors from
                // ObterRetornoConsultaChaveAcessoNFSe, and keeps the original as the inner
                // exception.
                throw new Exception("Falha ao Consultar NFSe Nacional pelo número do DPS. Mensagem: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns the ChaveAcessoNFSe value under the root's IdentificacaoRps, both looked up in
        /// the fixed namespace below, and also keeps it in chaveAcesso for the next query. Throws
        /// when IdentificacaoRps is absent or the key is absent or empty.
        /// </summary>
        public string ConverteXmlConsultaNFSePorRps(string _xmlConsultaPadrao)
        {           
            var nameSpace = "http://www.ixvinia.com.br/HostNFe";
            XDocument xDoc = XDocument.Parse(_xmlConsultaPadrao);
            XElement xRoot = xDoc.Root;
            XElement xIdentificacaoRps = xRoot.Element(XName.Get("IdentificacaoRps", nameSpace)) ?? throw 
                new Exception("IdentificacaoRps não encontrado no xml de consulta: " + _xmlConsultaPadrao);
            chaveAcesso = xIdentificacaoRps.Element(XName.Get("ChaveAcessoNFSe", nameSpace))?.Value;

            if (string.IsNullOrEmpty(chaveAcesso))
                throw new Exception("Chave de Acesso não encontrado no xml (Campo: ChaveAcessoNFSe)!");

            return chaveAcesso;
        }

        /// <summary>
        /// A chaveAcesso member in the reply means success: the key is stored in the field and a
        /// non-error result with empty XmlNotas is returned. Otherwise an erro member marks the
        /// result as an error, and a reply with neither returns Erro false with an empty message.
        /// </summary>
        public RetornoConsultaNFSe ObterRetornoConsultaDPS()
        {
            var ret = new RetornoConsultaNFSe()
            {
                Erro = false,
                MensagemRetorno = string.Empty,
                NotaCancelada = false,
                XmlNotas = string.Empty
            };

            JObject retornoObject = JObject.Parse(_xmlRetornoConsulta);

            if (retornoObject["chaveAcesso"] != null)
            {
                chaveAcesso = (string)retornoObject["chaveAcesso"];
                return ret;
            }

            if (retornoObject["erro"] != null)
            {
                ret.Erro = true;
                if (retornoObject["erro"] is JArray)
                {
                    JArray erroArray = retornoObject["erro"] as JArray;
                    bool primeiraMensagemErro = true;
                    foreach (var erro in erroArray)
                    {
                        var codigo = (string)erro["codigo"];
                        var descricao = (string)erro["descricao"];

                        var complemento = string.Empty;

                        if (erro["complemento"] != null)
                            complemento = (string)erro["complemento"];

                        // Messages are joined with no separator, and the complement follows the
                        // description directly: [{codigo E1, descricao A}, {codigo E2, descricao
                        // B, complemento C}] gives "E1 - AE2 - BC".
                        if (primeiraMensagemErro)
                            ret.MensagemRetorno = codigo + " - " + descricao + (!string.IsNullOrEmpty(complemento) ? complemento : string.Empty);
                        else
                            ret.MensagemRetorno += (codigo + " - " + descricao + (!string.IsNullOrEmpty(complemento) ? complemento : string.Empty));

                        primeiraMensagemErro = false;
                    }
                }
                else
                {
                    // A single error object yields "codigo - descricao" without the complement;
                    // any other JSON type under erro leaves the message empty while Erro stays
                    // true.
                    if (retornoObject["erro"] is JObject erroObject)
                    {
                        ret.MensagemRetorno = string.Format("{0} - {1}", erroObject["codigo"], erroObject["descricao"]);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Handles errors the same way as ObterRetornoConsultaDPS, but on success it decompresses
        /// the base64 gzip in nfseXmlGZipB64 into XmlNotas, so the result carries the invoice XML
        /// itself.
        /// </summary>
        public RetornoConsultaNFSe ObterRetornoConsultaChaveAcessoNFSe()
        {
            var ret = new RetornoConsultaNFSe()
            {
                Erro = false,
                MensagemRetorno = string.Empty,
                NotaCancelada = false,
                XmlNotas = string.Empty
            };

            JObject retornoObject = JObject.Parse(_xmlRetornoConsulta);

            if (retornoObject["chaveAcesso"] != null)
            {
                ret.MensagemRetorno = "Consulta realizada com sucesso!";
                ret.XmlNotas = UtilNFSe.UnCompressXmlToGZipBase64((string)retornoObject["nfseXmlGZipB64"]);
                return ret;
            }

            if (retornoObject["erro"] != null)
            {
                ret.Erro = true;
                if (retornoObject["erro"] is JArray)
                {
                    JArray erroArray = retornoObject["erro"] as JArray;
                    bool primeiraMensagemErro = true;
                    foreach (var erro in erroArray)
                    {
                        var codigo = (string)erro["codigo"];
                        var descricao = (string)erro["descricao"];

                        var complemento = string.Empty;

                        if (erro["complemento"] != null)
                            complemento = (string)erro["complemento"];

                        if (primeiraMensagemErro)
                            ret.MensagemRetorno = codigo + " - " + descricao + (!string.IsNullOrEmpty(complemento) ? complemento : string.Empty);
                        else
                            ret.MensagemRetorno += (codigo + " - " + descricao + (!string.IsNullOrEmpty(complemento) ? complemento : string.Empty));

                        primeiraMensagemErro = false;
                    }
                }
                else
                {
                    if (retornoObject["erro"] is JObject erroObject)
                    {
                        ret.MensagemRetorno = string.Format("{0} - {1}", erroObject["codigo"], erroObject["descricao"]);
                    }
                }
            }

            return ret;
        }

        public void SetarNotaFiscal(NotaFiscalServico notaFiscalServico)
        {
            notaFiscal = notaFiscalServico;
        }
    }
}
