/*
 * Looks up a national NFS-e by its access key over HTTPS, using the client certificate. It GETs
 * {url}/nfse/{key} and parses the JSON into a RetornoConsultaNFSe with the decompressed note XML,
 * or joins the service's error messages. For a note that was found, it then GETs the note's events
 * and marks it cancelled if a cancellation event is present. Lookup by plain note number is not
 * supported.
 */
using Newtonsoft.Json.Linq;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.Schema;
using MelleVik.Modelo.Entidades;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;

namespace MelleVik.Aplicacao.NFSe.Nacional
{
    public class ConsultarNFSeChaveAcesso : IConsultaNotaPorNumeroNFSe, IConsultaNotaPorNumeroNFSeXML
    {
        private readonly string _urlWebService;
        private readonly X509Certificate2 _certificateX509;
        /// <summary>
        /// Raw JSON body of the last note GET; ObterRetornoConsultaNFSe reads it after
        /// ConsultarNFsePorNumeroXML stores it.
        /// </summary>
        private string _xmlRetornoConsulta;
        private readonly int _tipoAmbiente;
        private readonly Emitente _emitente;
        private readonly ConfiguracaoProxy _configProxy;

        public ConsultarNFSeChaveAcesso(Emitente emitente, int tipoAmbiente,
                                         string urlWebService,
                                         X509Certificate2 certificateX509,
                                         ConfiguracaoProxy configProxy)
        {
            _emitente = emitente;
            _tipoAmbiente = tipoAmbiente;
            _urlWebService = urlWebService;
            _certificateX509 = certificateX509;
            _configProxy = configProxy;
        }

        /// <summary>
        /// Any failure, including network errors, non-JSON bodies or a missing events array, is
        /// wrapped in a single Exception whose inner exception is the original.
        /// </summary>
        public RetornoConsultaNFSe ConsultarNFsePorNumeroXML(string chaveAcesso)
        {
            try
            {
                // This assignment changes the protocol for the whole process, not only for this
                // client.
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.Nacional);

                // Cria handler com certificado
                var handler = new WebRequestHandler();
                handler.ClientCertificates.Add(_certificateX509);
                var httpClient = new HttpClient(handler);

                // Montar URL
                string requestUri = _urlWebService + "/nfse/" + chaveAcesso;

                // Executar GET
                HttpResponseMessage response = httpClient.GetAsync(requestUri).Result;
                // The status code is not checked; the body decides the outcome, so an HTTP error
                // reply with a JSON "erro" body is handled like any other error reply.
                _xmlRetornoConsulta = response.Content.ReadAsStringAsync().Result;

                if (ConfiguracaoHost.FlagDebug) ConfiguracaoHost.SalvarXmlFuncaoDebug("XmlRetornoGeraNFseNacional.xml", _xmlRetornoConsulta);

                // Must run after _xmlRetornoConsulta is set, because it reads that field instead
                // of taking a parameter.
                var retorno = ObterRetornoConsultaNFSe();

                // A cancelled note keeps its XML; the cancellation is its event 101101 in GET {url}/nfse/{key}/eventos.
                if (!retorno.Erro)
                    retorno.NotaCancelada = (JObject.Parse(httpClient.GetAsync(requestUri + "/eventos").Result.Content.ReadAsStringAsync().Result)["eventos"] as JArray)?
                                            .Any(e => (int?)e["tipoEvento"] == 101101) == true;

                return retorno;
            }
            catch (Exception e)
            {
                throw new Exception($"Falha ao Consultar NFSe Nacional pela chave de acesso. Mensagem: {e.Message}", e);
            }
        }

        /// <summary>
        /// Success depends only on chaveAcesso being present, and then nfseXmlGZipB64 is
        /// decompressed. NotaCancelada is set by the caller from the note's events.
        /// </summary>
        private RetornoConsultaNFSe ObterRetornoConsultaNFSe()
        {
            RetornoConsultaNFSe retorno = new RetornoConsultaNFSe
            {
                Erro = false,
                MensagemRetorno = string.Empty,
                NotaCancelada = false,
                XmlNotas = string.Empty
            };
            JObject jsonObject = JObject.Parse(_xmlRetornoConsulta);
            // A reply containing chaveAcesso counts as found; nfseXmlGZipB64 is then assumed to be
            // present too.
            if (jsonObject["chaveAcesso"] != null)
            {
                retorno.Erro = false;
                retorno.MensagemRetorno = "Consulta realizada com sucesso!";
                retorno.XmlNotas = UtilNFSe.UnCompressXmlToGZipBase64((string)jsonObject["nfseXmlGZipB64"]);
            }
            else
            {
                retorno.Erro = true;
                // The service sends "erro" either as an array or as a single object, so both
                // shapes are handled; any other shape leaves the message empty while Erro stays
                // true.
                if (jsonObject["erro"] is JArray)
                {
                    var jsonErro = jsonObject["erro"] as JArray;
                    if (jsonErro != null)
                    {
                        bool primeiroErro = true;
                        foreach (var jErro in jsonErro)
                        {
                            string erroCodigo = (string)jErro["codigo"];
                            string erroDescricao = (string)jErro["descricao"];
                            string erroComplemento = string.Empty;

                            if (jErro["complemento"] != null)
                                erroComplemento = (string)jErro["complemento"];

                            // Each entry is code, " - ", description, then any complement right
                            // after it; later entries are added to the end of the text with no
                            // separator between them.
                            if (primeiroErro)
                                retorno.MensagemRetorno = erroCodigo + " - " + erroDescricao + (!string.IsNullOrEmpty(erroComplemento) ? erroComplemento : string.Empty);
                            else
                                retorno.MensagemRetorno += erroCodigo + " - " + erroDescricao + (!string.IsNullOrEmpty(erroComplemento) ? erroComplemento : string.Empty);

                            primeiroErro = false;
                        }
                    }
                }
                else
                {
                    //{"erro":{"codigo":"E015","descricao":"O campo Chave de Acesso não foi informado."}}
                    var jsonErro = jsonObject["erro"] as JObject;
                    if (jsonErro != null)
                        retorno.MensagemRetorno = $"{jsonErro["codigo"]} - {jsonErro["descricao"]}";
                }
            }
            return retorno;
        }

        public RetornoConsultaNFSe ConsultarNFsePorNumero(int numeroNota)
        {
            // Only lookup by access key is implemented; any call here throws
            // NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
