/*
 * Queries a Giap NFS-e by verification code over HTTP. ConverteXmlConsultaNFSePorRps turns the
 * unified consultation XML into a Giap consulta body, and SetarDadosEnvio supplies the token.
 * ConsultarNFseRpsXml posts that body and passes the raw reply to ObterRetornoConsulta, which
 * decides between not found and success. The reply is shared through _xmlRetornoConsulta. Errors
 * from the HTTP call or from parsing come back as a RetornoConsultaNFSe with Erro set instead of
 * an exception.
 */
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using System;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.NFSe.Giap
{
    public class ConsultarNotaGiap : IConsultaNotaRpsNFSe, IConsultaNfseGiap, IConverteXmlNFSePadrao
    {
        private readonly string _urlWebService;
        private readonly X509Certificate2 _certificateX509;
        private readonly int _tipoAmbiente;
        private readonly Emitente _emitente;
        private readonly ConfiguracaoProxy _configProxy;
        /// <summary>
        /// Raw reply stored by ConsultarNFseRpsXml and read by ObterRetornoConsulta.
        /// </summary>
        private string? _xmlRetornoConsulta;
        private string? _token;
        private NotaFiscalServico _notaFiscalServico;

        public ConsultarNotaGiap(Emitente emitente, int tipoAmbiente, string urlWebService, X509Certificate2 certificateX509, ConfiguracaoProxy configProxy)
        {
            _emitente = emitente;
            _urlWebService = urlWebService;
            _certificateX509 = certificateX509;
            _configProxy = configProxy;
            _tipoAmbiente = tipoAmbiente;
        }

        public RetornoConsultaNFSe ConsultarNFseRps(int numeroRps, string serie)
        {
            throw new NotImplementedException("Giap não implementa consulta por RPS");
        }

        public RetornoConsultaNFSe ConsultarNFseRpsXml(string xmlConsulta)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                var httpClient = new HttpClient();
                var content = new StringContent(xmlConsulta, Encoding.UTF8, "application/xml");
                var request = new HttpRequestMessage();
                request.Method = HttpMethod.Post;
                request.RequestUri = new Uri(_urlWebService);
                // Authorization is the municipal registration and the token joined by a hyphen,
                // e.g. "123" and "abc" give "123-abc"; a null token adds nothing after the hyphen.
                request.Headers.Add("Authorization", _emitente.InscricaoMunicipal + "-" + _token);
                request.Content = content;

                var response = httpClient.SendAsync(request).Result;
                // Non-2xx statuses throw here, so on HTTP errors the reply body is neither read
                // nor parsed.
                response.EnsureSuccessStatusCode();

                _xmlRetornoConsulta = response.Content.ReadAsStringAsync().Result;
                return ObterRetornoConsulta();
            }
            catch (Exception ex)
            {
                // Joins the messages of up to two inner exceptions with " - "; deeper ones are
                // dropped.
                var mensagemErro = ex.Message;
                if (ex.InnerException != null)
                {
                    mensagemErro = $"{mensagemErro} - {ex.InnerException.Message}";
                    if (ex.InnerException.InnerException != null)
                        mensagemErro = $"{mensagemErro} - {ex.InnerException.InnerException.Message}";
                }
                return new RetornoConsultaNFSe
                {
                    Erro = true,
                    MensagemRetorno = mensagemErro,
                    NotaCancelada = false,
                    XmlNotas = string.Empty
                };
            }
        }

        /// <summary>
        /// Reads CodVerificacao under ConsultarNfseRpsEnvio/IdentificacaoRps in the namespace
        /// below. This method has no catch, so a missing ConsultarNfseRpsEnvio or IdentificacaoRps
        /// throws to the caller. A missing CodVerificacao yields an empty codigoVerificacao
        /// element.
        /// </summary>
        public string ConverteXmlConsultaNFSePorRps(string _xmlConsultaPadrao)
        {

            string nameSpace = "http://www.ixvinia.com.br/HostNFe";
            XDocument xmlNfses = XDocument.Parse(_xmlConsultaPadrao);
            XElement rootNFse = xmlNfses.Root;
            XElement? consultaRpsElement = rootNFse.Element(XName.Get("ConsultarNfseRpsEnvio", nameSpace));
            XElement? indentificacaoRpsElement = consultaRpsElement.Element(XName.Get("IdentificacaoRps", nameSpace));
            var codVerificacao = indentificacaoRpsElement.Element(XName.Get("CodVerificacao", nameSpace))?.Value;

            StringBuilder xmlRetorno = new StringBuilder();
            // Body shape: consulta holding inscricaoMunicipal from the emitente and
            // codigoVerificacao, one element per line.
            xmlRetorno.AppendLine("<consulta>");
            xmlRetorno.AppendLine("<inscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</inscricaoMunicipal>");
            xmlRetorno.AppendLine("<codigoVerificacao>" + codVerificacao + "</codigoVerificacao>");
            xmlRetorno.AppendLine("</consulta>");

            return xmlRetorno.ToString();
        }

        public void SetarDadosEnvio(string token)
        {
            _token = token;
        }

        public void SetarNotaFiscal(NotaFiscalServico notaFiscalServico)
        {
            _notaFiscalServico = notaFiscalServico;
        }

        /// <summary>
        /// notaExiste is compared with "NAO" after ToUpper, so "nao" also means not found. Any
        /// other value, such as "SIM", counts as success and returns the whole reply in XmlNotas. A
        /// missing notaExiste element makes ToUpper throw, and the catch turns that into an error
        /// result with the exception message.
        /// </summary>
        private RetornoConsultaNFSe ObterRetornoConsulta()
        {
            try
            {
                XDocument xmlRetorno = XDocument.Parse(_xmlRetornoConsulta);

                XElement rootRetorno = xmlRetorno.Root;

                var notaExiste = rootRetorno.Element(XName.Get("notaExiste"))?.Value;
                if (notaExiste.ToUpper().Equals("NAO"))
                {
                    return new RetornoConsultaNFSe
                    {
                        Erro = true,
                        MensagemRetorno = "Nota Fiscal não encontrada na prefeitura",
                        NotaCancelada = false,
                        XmlNotas = string.Empty
                    };
                }

                return new RetornoConsultaNFSe
                {
                    Erro = false,
                    MensagemRetorno = "Consulta realizada com sucesso!",
                    NotaCancelada = false,
                    XmlNotas = _xmlRetornoConsulta
                };
            } catch (Exception ex)
            {
                // Parse or lookup failures leave NotaCancelada and XmlNotas at the type's
                // defaults, unlike the other error results.
                return new RetornoConsultaNFSe
                {
                    Erro = true,
                    MensagemRetorno = ex.Message
                };
            }
        }
    }
}
