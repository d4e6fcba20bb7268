/*
 * Cancels a note on the national NFS-e service by sending a cancellation event.
 * ConverteXmlCancelaNFSePadrao must run first: it reads the in-house standard cancellation XML,
 * sets the access key, and builds and signs a pedRegEvento document. CancelarNFse then gzips and
 * Base64-encodes that signed XML, wraps it in JSON and POSTs it with the client certificate to the
 * note's events endpoint. ObterRetornoCancelamento turns the JSON reply into a
 * RetornoCancelamentoNFSe, with success only when the reply carries the event XML.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.Schema;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;

namespace MelleVik.Aplicacao.NFSe.Nacional
{
    /// <summary>
    /// Instances keep per-request state (access key, outgoing XML, raw reply), so each cancellation
    /// needs its own object.
    /// </summary>
    public class CancelamentoNFSeNacional : ICancelamentoNFSe, IConverteXmlCancelaNFSeXmlPadrao
    {
        private readonly X509Certificate2 _certificateX509;
        private readonly Emitente _emitente;
        private readonly string _urlWebService;
        /// <summary>
        /// Raw reply body from the last POST; despite its name it holds JSON, which
        /// ObterRetornoCancelamento parses.
        /// </summary>
        private string _xmlRetorno;
        private readonly int _tipoAmbiente;
        private readonly ConfiguracaoProxy _configProxy;
        /// <summary>
        /// Holds the constructor value until ConverteXmlCancelaNFSePadrao replaces it with the
        /// signed pedRegEvento XML that CancelarNFse sends.
        /// </summary>
        private string _xmlCancelamento;
        /// <summary>
        /// Set only by ConverteXmlCancelaNFSePadrao; if that has not run, the events URL is built
        /// with an empty key segment.
        /// </summary>
        private string chaveAcesso;

        public CancelamentoNFSeNacional(Emitente emitente, int tipoAmbiente,
                                            string urlWebService,
                                            X509Certificate2 certificadoX509,
                                            ConfiguracaoProxy configProxy,
                                            string xmlCancelamento)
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
            // Sets the process-wide ServicePointManager protocol, so it affects every later
            // connection in the process, not just this request.
            ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.Nacional);

            string xmlDPSCompactGZipB64 = UtilNFSe.CompressXmlToGZipBase64(_xmlCancelamento);

            // The JSON is built by concatenation; if the helper returns standard Base64, it
            // contains no quotes or backslashes, so nothing needs escaping.
            string pedidoRegistroEventoXmlGZipB64 = "{ \"pedidoRegistroEventoXmlGZipB64\": \"" + xmlDPSCompactGZipB64 + "\" }";

            var handler = new WebRequestHandler();
            // The service authenticates the caller by the client certificate attached to this
            // handler.
            handler.ClientCertificates.Add(_certificateX509);
            var httpClient = new HttpClient(handler);
            httpClient.DefaultRequestHeaders.Accept.Clear();

            HttpContent content = new StringContent(pedidoRegistroEventoXmlGZipB64, Encoding.UTF8, "application/json");
            // The endpoint is {url}/nfse/{chaveAcesso}/eventos. The .Result calls block until the
            // POST and the body read finish.
            HttpResponseMessage response = httpClient.PostAsync(_urlWebService + "/nfse/" + chaveAcesso + "/eventos", content).Result;
            // The HTTP status code is not inspected; ObterRetornoCancelamento decides success from
            // the body alone.
            _xmlRetorno = response.Content.ReadAsStringAsync().Result;

            if (ConfiguracaoHost.FlagDebug) ConfiguracaoHost.SalvarXmlFuncaoDebug("XmlRetornoCancelarNFseNacional.xml", _xmlRetorno);

            return ObterRetornoCancelamento();
        }

        public void ConverteXmlCancelaNFSePadrao(string _xmlCancelaPadrao, int _anoEmissao)
        {
            string ns = "http://www.ixvinia.com.br/HostNFe";
            try
            {
                XDocument xmlDoc = XDocument.Parse(_xmlCancelaPadrao);
                XElement xmlSuporte = xmlDoc.Root;
                XElement pedido = xmlSuporte.Element(XName.Get("Pedido", ns)) ?? throw new ApplicationException("Elemento Pedido não encontrado no XML padrão");
                XElement infPedidoCancelamento = pedido.Element(XName.Get("InfPedidoCancelamento", ns)) ?? throw new ApplicationException("Elemento InfPedidoCancelamento não encontrado no XML padrão");
                XElement identificacaoNfse = infPedidoCancelamento.Element(XName.Get("IdentificacaoNfse", ns)) ?? throw new ApplicationException("Elemento IdentificacaoNfse não encontrado no XML padrão");

                // The zzz specifier gives the offset as +hh:mm or -hh:mm, so dhEvento carries the
                // local offset.
                string data = DateTimeOffset.Now.ToString("yyyy-MM-dd'T'HH:mm:sszzz");
                string numeroNota = identificacaoNfse.Element(XName.Get("Numero", ns))?.Value;
                string motivoCancelamento = infPedidoCancelamento.Element(XName.Get("CodigoCancelamento", ns))?.Value;
                string justificativaCancelamento = infPedidoCancelamento.Element(XName.Get("Ixvinia_MotivoCancelamento", ns))?.Value;
                chaveAcesso = identificacaoNfse.Element(XName.Get("CodigoVerificacao", ns))?.Value; //Este campo é a Chave de Acesso da Nota, o Codigo Verificação é o nome antigo desse campo e agora é a Chave).
                // The event Id is "PRE", then the key, then the event code; a key K yields
                // "PREK101101".
                string id = "PRE" + chaveAcesso + "101101";

                StringBuilder xmlCancelamento = new StringBuilder();
                xmlCancelamento.AppendLine(@"<?xml version=""1.0"" encoding=""UTF-8""?>");
                xmlCancelamento.AppendLine(@"<pedRegEvento xmlns=""http://www.sped.fazenda.gov.br/nfse"" versao=""1.01"">");
                xmlCancelamento.AppendLine(@"<infPedReg xmlns=""http://www.sped.fazenda.gov.br/nfse"" Id=""" + id + @""">");
                xmlCancelamento.AppendLine(string.Format(@"<tpAmb>{0}</tpAmb>", _tipoAmbiente));
                xmlCancelamento.AppendLine(@"<verAplic>3.0</verAplic>");
                xmlCancelamento.AppendLine(@"<dhEvento>" + data + @"</dhEvento>");
                xmlCancelamento.AppendLine(@"<CNPJAutor>" + _emitente.CNPJ + @"</CNPJAutor>");
                xmlCancelamento.AppendLine(@"<chNFSe>" + chaveAcesso + @"</chNFSe>");
                xmlCancelamento.AppendLine(@"<e101101>"); //101101 significa o 'CANCELAMENTO DE NFS-E' (tabela de tipos de evento).
                xmlCancelamento.AppendLine(@"<xDesc>Cancelamento de NFS-e</xDesc>");
                xmlCancelamento.AppendLine(@"<cMotivo>" + motivoCancelamento + @"</cMotivo>");
                // Only the free-text justification is passed through SecurityElement.Escape, so
                // characters such as & or < in it become XML entities.
                xmlCancelamento.AppendLine(@"<xMotivo>" + SecurityElement.Escape(justificativaCancelamento) + @"</xMotivo>");
                xmlCancelamento.AppendLine(@"</e101101>");
                xmlCancelamento.AppendLine(@"</infPedReg>");
                xmlCancelamento.AppendLine(@"</pedRegEvento>");

                var arquivoAssinado = new AssinadorXMLAbrasf(_certificateX509, xmlCancelamento.ToString());
                // The signer receives the element names "infPedReg" and "pedRegEvento"; the signed
                // result replaces _xmlCancelamento, which is what CancelarNFse sends.
                _xmlCancelamento = arquivoAssinado.AssinarMensagemXml("infPedReg", "pedRegEvento");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Starts from a failed result stamped with the current time. It succeeds only if the reply
        /// has no "erro" and has "eventoXmlGZipB64". A reply with neither key stays failed with an
        /// empty message, and a body that is not JSON makes JObject.Parse throw.
        /// </summary>
        private RetornoCancelamentoNFSe ObterRetornoCancelamento()
        {
            RetornoCancelamentoNFSe retorno = new RetornoCancelamentoNFSe();
            retorno.Data = DateTime.Now;
            retorno.MensagemRetorno = string.Empty;
            retorno.Sucesso = false;

            // Parse JSON response
            JObject jsonResponse = JObject.Parse(_xmlRetorno);

            // Data
            DateTime? dataHoraProcessamento = jsonResponse.Value<DateTime?>("dataHoraProcessamento");

            // Errors arrive as an array of objects with codigo, descricao and complemento fields.
            if (jsonResponse["erro"] != null)
            {
                // Tratar erros
                var erros = jsonResponse["erro"] as JArray;
                int numeroErro = 0;
                retorno.Sucesso = false;
                bool primeiroErro = true;

                foreach (var erro in erros)
                {
                    string codigo = (string)erro["codigo"];
                    string descricao = (string)erro["descricao"];
                    string complemento = (string)erro["complemento"];

                    // The first error sets the message and each later one is appended after "; ".
                    // Two errors give "A - x - y ; B - z - w ".
                    if (primeiroErro)
                        retorno.MensagemRetorno = $"{codigo} - {descricao} - {complemento} ";
                    else
                        retorno.MensagemRetorno += $"; {codigo} - {descricao} - {complemento} ";

                    primeiroErro = false;
                    numeroErro++;
                }

                // If dataHoraProcessamento is absent, the null-conditional leaves only " - Data: "
                // with no date.
                retorno.MensagemRetorno += " - Data: " + dataHoraProcessamento?.ToShortDateString();
            }
            else
            {
                // Sucesso
                if (jsonResponse["eventoXmlGZipB64"] != null)
                {
                    string eventoXmlGZipB64 = (string)jsonResponse["eventoXmlGZipB64"];

                    // The returned event XML is decompressed back to text and exposed as
                    // XmlRetorno.
                    string eventoXml = UtilNFSe.UnCompressXmlToGZipBase64(eventoXmlGZipB64);

                    jsonResponse.Remove("eventoXmlGZipB64");
                    retorno.XmlRetorno = eventoXml;
                    retorno.MensagemRetorno = "Nota Fiscal Cancelada com sucesso!";
                    retorno.Sucesso = true;
                }
            }

            return retorno;
        }
    }
}
