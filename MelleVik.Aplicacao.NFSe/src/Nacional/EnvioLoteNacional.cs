/*
 * Sends one DPS to the national portal, turns the JSON answer into a RetornoEnvioLoteNFSe and
 * updates the lot's messages when the DPS is rejected. TransmitirGerarNota gzips and
 * base64-encodes the lot's generated XML and posts it as JSON with the client certificate. It
 * keeps the raw body in _xmlRetornoServico and then calls ObterRetornoGerarNFse, which reads that
 * field and so depends on it being filled first. Batch sending through TransmitirEnviarLote always
 * throws.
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
using System.Text;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.NFSe.Nacional
{
    public class EnvioLoteNacional : IEnvioLote
    {
        string _xmlRetornoServico;
        readonly X509Certificate2 _certificado;
        readonly string _urlWebService;
        readonly int _tipoAmbiente;
        readonly ConfiguracaoProxy _configProxy;

        public EnvioLoteNacional(int tipoAmbiente
            , String urlWebService
            , X509Certificate2 certificado
            , ConfiguracaoProxy configProxy)
        {
            _tipoAmbiente = tipoAmbiente;
            _urlWebService = urlWebService;
            _certificado = certificado;
            _configProxy = configProxy;
        }
        public RetornoEnvioLoteNFSe TransmitirEnviarLote(TipoProcessamento tipoProcessamento, LoteNFSe lote)
        {
            throw new NotImplementedException("TransmitirEnviarLote não disponível para o padrão Nacional");
        }

        public RetornoEnvioLoteNFSe TransmitirGerarNota(LoteNFSe lote)
        {
            try
            {
                System.Net.ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.Host);

                String dpsGZipBase64 = UtilNFSe.CompressXmlToGZipBase64(lote.XmlLoteGerado);
                // The JSON is built by string concatenation; base64 text holds only letters,
                // digits, '+', '/' and '=', so it needs no JSON escaping.
                var json = "{ \"dpsXmlGZipB64\": \"" + dpsGZipBase64 + "\" }";

                WebRequestHandler handler = new WebRequestHandler();
                handler.ClientCertificates.Add(_certificado);

                HttpClient cliente = new HttpClient(handler);
                cliente.DefaultRequestHeaders.Accept.Clear();

                HttpContent content = new StringContent(json, Encoding.UTF8, "application/json");

                // Blocks on .Result and reads the body for any HTTP status; the outcome is decided
                // from the body alone.
                HttpResponseMessage resposta = cliente.PostAsync(_urlWebService + "/nfse", content).Result;

                _xmlRetornoServico = resposta.Content.ReadAsStringAsync().Result;

                if (ConfiguracaoHost.FlagDebug)
                    ConfiguracaoHost.SalvarXmlFuncaoDebug(Utils.GetNomeArquivo("XmlRetornoGerarNFseNacional"), _xmlRetornoServico);

                return ObterRetornoGerarNFse(lote);
            }
            catch (Exception ex)
            {
                // Wraps every failure, including JSON parse or decompression errors from
                // ObterRetornoGerarNFse, and keeps the original as the inner exception.
                throw new Exception("Falha ao TransmitirGerarNota Nacional. Mensagem: " + ex.Message, ex);
            }
        }

        private RetornoEnvioLoteNFSe ObterRetornoGerarNFse(LoteNFSe lote)
        {
            var ret = new RetornoEnvioLoteNFSe()
            {
                Erro = false,
                MensagemRetorno = string.Empty,
                Protocolo = string.Empty,
                RetNotaXMLAutorizado = string.Empty,
                XmlReciboProtocolo = string.Empty
            };

            // An HTML body would make JObject.Parse throw, so it is turned into an ordinary error
            // result first; the check ignores case.
            if (_xmlRetornoServico.ToLowerInvariant().Contains("<!doctype html") ||
                _xmlRetornoServico.ToLowerInvariant().Contains("<html>") ||
                _xmlRetornoServico.ToLowerInvariant().Contains("<head>"))
            {
                ret.Erro = true;
                ret.MensagemRetorno = "Portal Nacional retornou um HTML e não um Json";
                return ret;
            }

            JObject retornoObject = JObject.Parse(_xmlRetornoServico);

            // Both values appear only in the error text; a missing dataHoraProcessamento gives
            // null and an empty date in the message.
            DateTime? dhProcessamento = retornoObject.Value<DateTime?>("dataHoraProcessamento");
            string idDPS = (string)retornoObject["idDPS"];

            if (retornoObject["erros"] != null)
            {
                JArray erroArray = retornoObject["erros"] as JArray;
                ret.Erro = true;
                bool primeiraMensagemErro = true;

                // Error keys here are capitalised (Codigo, Descricao, Complemento), and entries
                // are separated by "; ". Two errors give "E1 - A - C1; E2 - B - C2", and a missing
                // complement leaves a trailing " - ".
                foreach (var erro in erroArray)
                {
                    var codigo = (string)erro["Codigo"];
                    var descricao = (string)erro["Descricao"];
                    var complemento = (string)erro["Complemento"];

                    if (primeiraMensagemErro)
                        ret.MensagemRetorno = codigo + " - " + descricao + " - " + complemento;
                    else
                        ret.MensagemRetorno += ("; " + codigo + " - " + descricao + " - " + complemento);

                    primeiraMensagemErro = false;
                }

                // The DPS id and date follow the last error with no separator, as in "...C2DPS No:
                // 123 - Data: " plus the short date in the current culture.
                ret.MensagemRetorno += "DPS No: " + idDPS + " - Data: " + (dhProcessamento.HasValue ? dhProcessamento.GetValueOrDefault().ToShortDateString() : null);

                lote.MensagemLote = "DPS não processado por erro.";
                lote.MensagemErro = ret.MensagemRetorno;
            }
            else if (retornoObject["chaveAcesso"] != null && retornoObject["nfseXmlGZipB64"] != null)
            {
                // Reached only when both the access key and the compressed invoice are present; a
                // reply with only one of them falls to the final error branch.
                string chaveAcesso = (string)retornoObject["chaveAcesso"];
                string nfseXmlGZipB64 = (string)retornoObject["nfseXmlGZipB64"];
                string xmlAutorizado = UtilNFSe.UnCompressXmlToGZipBase64(nfseXmlGZipB64);
                // The large compressed field is removed after decompression, so the stored receipt
                // JSON keeps only the remaining response members such as the access key.
                retornoObject.Remove("nfseXmlGZipB64");

                ret.MensagemRetorno = "Nota Fiscal Gerada com sucesso!";
                // The access key is reported as the protocol of the generated invoice.
                ret.Protocolo = chaveAcesso;
                ret.RetNotaXMLAutorizado = xmlAutorizado;
                ret.XmlReciboProtocolo = retornoObject.ToString();
            }
            else
            {
                // Any other JSON counts as an error, and the full raw body goes into the message
                // and onto the lot.
                ret.Erro = true;
                ret.MensagemRetorno = "Portal Nacional retornou um Json sem erros e sem chave de acesso: " + _xmlRetornoServico;
                lote.MensagemLote = "DPS não processado por erro.";
                lote.MensagemErro = ret.MensagemRetorno;
            }

            return ret;
        }
    }
}
