/*
 * Queries a service invoice by its verification code through a JSON web API and turns the reply
 * into the library's return types. ConverteXmlConsultaNFSePorRps checks a namespaced query XML,
 * keeps its token in TokenEddyData and returns a small unqualified ConsultaLoteXML document.
 * ConsultarLoteXML or ConsultarNFseRpsXml then read the code back from that document and POST
 * token and code through ConsultarNotaAPI, which leaves the raw reply in RetornoApi; a parser
 * builds the result from that field. The conversion must therefore run first on the same instance.
 * Lookups by note number or by RPS number throw NotImplementedException.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web.Script.Serialization;
using System.Web.Services.Protocols;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace MelleVik.Aplicacao.NFSe.EddyData
{
    /// <summary>
    /// State is carried between calls: TokenEddyData is written by the conversion and read by the
    /// query, and RetornoApi is written by ConsultarNotaAPI and read by the parsers. One instance
    /// should therefore not serve overlapping queries.
    /// </summary>
    public class ConsultarNFSeEddyData : IConsultaNotaRpsNFSe, IConsultaLoteXML, IConsultaNotaPorNumeroNFSeXML, IConverteXmlNFSePadrao
    {
        #region Campos
        private readonly Emitente _emitente;
        /// <summary>
        /// The JSON body is POSTed to this address exactly as given; no path is appended.
        /// </summary>
        private readonly string _urlWebService;
        private readonly int _tipoAmbiente;
        /// <summary>
        /// Handed to UtilNFSe.GetProxy each time ConsultarNotaAPI builds a new HttpClient.
        /// </summary>
        private readonly MelleVik.Modelo.Entidades.ConfiguracaoProxy _configProxy;
        /// <summary>
        /// Filled from Ixvinia_Token by ConverteXmlConsultaNFSePorRps. Until then it is null, and
        /// EscaparJson sends an empty token.
        /// </summary>
        private String TokenEddyData;
        /// <summary>
        /// Body of the last reply with newlines removed. The ObterRetorno methods parse it, so they
        /// are only meaningful after a successful ConsultarNotaAPI.
        /// </summary>
        private String RetornoApi;
        #endregion

        #region Construtor

        public ConsultarNFSeEddyData(Emitente emitente, int tipoAmbiente, string urlWebService, X509Certificate2 certificado, Modelo.Entidades.ConfiguracaoProxy configProxy)
        {
            _emitente = emitente;
            _urlWebService = urlWebService;
            _tipoAmbiente = tipoAmbiente;
            _configProxy = configProxy;
        }

        #endregion

        #region Metodos

        /// <summary>
        /// Expects the XML produced by ConverteXmlConsultaNFSePorRps: reads its CodVerificacao,
        /// posts it with the stored token, and maps the reply to a lot result.
        /// </summary>
        public RetornoConsultaLoteNFSe ConsultarLoteXML(string xmlConsultaLote)
        {
            ConsultarNotaAPI(ObterCodVerificacao(xmlConsultaLote));
            return ObterRetornoLoteAPI();
        }

        public RetornoConsultaNFSe ConsultarNFsePorNumeroXML(string xmlConsulta)
        {
            throw new NotImplementedException("Método não disponível para este Padrão de NFSe");
        }

        public RetornoConsultaNFSe ConsultarNFseRps(int numeroRps, string serie)
        {
            throw new NotImplementedException("Método não disponível para este Padrão de NFSe");
        }

        /// <summary>
        /// Prestador and IdentificacaoRps must be direct children of the root, and the token and
        /// code must be children of those. Each missing element throws ApplicationException
        /// carrying the whole input. For code X1 the result is
        /// &lt;ConsultaLoteXML&gt;&lt;CodVerificacao&gt;X1&lt;/CodVerificacao&gt;&lt;/ConsultaLoteXML&gt;,
        /// the shape ObterCodVerificacao reads.
        /// </summary>
        public string ConverteXmlConsultaNFSePorRps(string _xmlConsultaPadrao)
        {
            // Every lookup below is qualified with this namespace. Elements in another namespace,
            // or in none, are reported as missing.
            string nameSpace = "http://www.ixvinia.com.br/HostNFe";
            // Malformed input makes XDocument.Parse throw XmlException, which is not wrapped here.
            XDocument xDoc = XDocument.Parse(_xmlConsultaPadrao);
            XElement ConsultarNfseRpsEnvio =
                xDoc.Root;

            if (ConsultarNfseRpsEnvio == null)
                throw new ApplicationException(string.Format("Não foi possível determinar elemento ConsultarNfseRpsEnvio: {0}", _xmlConsultaPadrao));


            XElement Prestador = ConsultarNfseRpsEnvio.Element(XName.Get("Prestador", nameSpace));
            XElement IdentificacaoRps = ConsultarNfseRpsEnvio.Element(XName.Get("IdentificacaoRps", nameSpace));

            if (Prestador == null)
                throw new ApplicationException(string.Format("Não foi possível determinar elemento Prestador: {0}", _xmlConsultaPadrao));

            if (IdentificacaoRps == null)
                throw new ApplicationException(string.Format("Não foi possível determinar elemento IdentificacaoRps: {0}", _xmlConsultaPadrao));

            XElement Ixvinia_Token = Prestador.Element(XName.Get("Ixvinia_Token", nameSpace));
            XElement CodVerificacao = IdentificacaoRps.Element(XName.Get("CodVerificacao", nameSpace));

            if (Ixvinia_Token == null)
                throw new ApplicationException(string.Format("Não foi possível obter Token do Emitente: {0}", _xmlConsultaPadrao));

            if (CodVerificacao == null)
                throw new ApplicationException(string.Format("Não foi possível obter Código de Verificação: {0}", _xmlConsultaPadrao));


            // The token is kept on the instance rather than in the returned XML, and the later
            // ConsultarNotaAPI depends on it.
            this.TokenEddyData = Ixvinia_Token?.Value;
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.Append("<ConsultaLoteXML>");
            strBuilder.Append(string.Format("<CodVerificacao>{0}</CodVerificacao>", CodVerificacao?.Value));
            strBuilder.Append("</ConsultaLoteXML>");

            return strBuilder.ToString();
        }

        public void SetarNotaFiscal(NotaFiscalServico notaFiscalServico)
        {
            var ax = notaFiscalServico;
        }

        #endregion

        #region Metodos Privados

        /// <summary>
        /// Returns the inside of a JSON string literal: JsonConvert.ToString quotes and escapes the
        /// text, then the outer quotes are cut off. For input a"b the result is a\"b. Null becomes
        /// an empty string.
        /// </summary>
        private static string EscaparJson(object valor)
        {
            string texto = JsonConvert.ToString(valor?.ToString() ?? string.Empty);
            return texto.Substring(1, texto.Length - 2);
        }

        /// <summary>
        /// SecurityElement.Escape replaces &amp;, &lt;, &gt;, " and ' with entities, so values can
        /// sit between the tags built in ObterXmlRetorno. Null gives an empty string.
        /// </summary>
        private static string EscaparXml(object valor)
        {
            return System.Security.SecurityElement.Escape(valor?.ToString() ?? string.Empty);
        }

        /// <summary>
        /// Reads CodVerificacao as an unqualified child of the root, matching
        /// ConverteXmlConsultaNFSePorRps output. If the element is absent, .Value throws
        /// NullReferenceException.
        /// </summary>
        private string ObterCodVerificacao(string xmlConsultaLote)
        {
            XDocument xDoc = XDocument.Parse(xmlConsultaLote);
            XElement Root = xDoc.Root;
            return Root.Element(XName.Get("CodVerificacao")).Value;
        }

        /// <summary>
        /// Sends {token, cod_verificacao} and stores the reply body in RetornoApi. Both async calls
        /// are blocked on with .Result, and the HTTP status code is not examined, so an error body
        /// is stored like any other. Every exception is rethrown as an ApplicationException
        /// carrying TratarMensagensErro's text.
        /// </summary>
        private void ConsultarNotaAPI(string codVerificacao)
        {
            try
            {
                RetornoConsultaLoteNFSe retorno = new RetornoConsultaLoteNFSe();

                string JSONPOST = "{ ";
                JSONPOST += "\"token\": \"" + EscaparJson(this.TokenEddyData) + "\", ";
                JSONPOST += "\"cod_verificacao\": \"" + EscaparJson(codVerificacao) + "\"";
                JSONPOST += " }";

                // Each call creates its own client, routed through the configured proxy.
                HttpClient Cliente = new HttpClient(new HttpClientHandler { Proxy = UtilNFSe.GetProxy(_configProxy) });
                HttpResponseMessage result = Cliente.PostAsync(_urlWebService, new StringContent(JSONPOST, Encoding.UTF8, "application/json")).Result;
                string resultRetorno = result.Content.ReadAsStringAsync().Result;

                StringBuilder strRetorno = new StringBuilder();
                strRetorno.Append(resultRetorno.ToString());
                // Only \n is removed; any \r characters stay in the text that is parsed.
                strRetorno.Replace("\n", "");
                byte[] bytes = Encoding.UTF8.GetBytes(strRetorno.ToString());
                RetornoApi = Encoding.UTF8.GetString(bytes);

                // A leading '?' is dropped before parsing. An empty body makes Substring(0, 1)
                // throw, and the catch below rewraps that.
                if (RetornoApi.Substring(0, 1).Equals("?"))
                    RetornoApi = RetornoApi.Remove(0, 1);

            }
            catch (Exception e)
            {
                string msgErro = TratarMensagensErro.TratarExcecoes(e);
                throw new ApplicationException(msgErro);
            }
        }

        /// <summary>
        /// A null parse gives Situacao NaoRecebido with the fallback message. Otherwise
        /// MensagemRetorno takes 'message', and a missing key throws KeyNotFoundException. Erro is
        /// false on every path, and only a false 'success' sets Situacao, XmlNotas and NumeroLote.
        /// </summary>
        private RetornoConsultaLoteNFSe ObterRetornoLoteAPI()
        {
            Dictionary<string, object> RetornoObjeto = ObterObjetoJSON.ObterObjeto(RetornoApi);
            RetornoConsultaLoteNFSe retorno = new RetornoConsultaLoteNFSe();

            if (RetornoObjeto == null)
            {
                retorno.Erro = false;
                retorno.MensagemRetorno = "Nenhum retorno obtido!";
                retorno.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.NaoRecebido;
                retorno.XmlNotas = null;
                retorno.NumeroLote = string.Empty;
                return retorno;
            }

            retorno.Erro = false;
            retorno.MensagemRetorno = RetornoObjeto["message"].ToString();

            // A null value converts to false. Strings other than true or false, in any case, throw
            // FormatException.
            bool Sucesso = Convert.ToBoolean(RetornoObjeto["success"]);
            if (Sucesso)
            {
            }
            else
            {
                retorno.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.NaoRecebido;
                retorno.XmlNotas = null;
                retorno.NumeroLote = string.Empty;
            }

            return retorno;
        }

        /// <summary>
        /// Differs from the lot parser: a false 'success' sets Erro to true. On success an empty
        /// message is replaced with 'Consulta realizada com sucesso!'. The first dictionary under
        /// 'dados' gives the cancel flag and the XML.
        /// </summary>
        private RetornoConsultaNFSe ObterRetornoConsultaAPI()
        {
            Dictionary<string, object> RetornoObjeto = ObterObjetoJSON.ObterObjeto(RetornoApi);
            RetornoConsultaNFSe retorno = new RetornoConsultaNFSe();

            if (RetornoObjeto == null)
            {
                retorno.Erro = false;
                retorno.MensagemRetorno = "Nenhum retorno obtido!";
                retorno.XmlNotas = null;
                return retorno;
            }

            retorno.Erro = false;
            retorno.MensagemRetorno = RetornoObjeto["message"].ToString();

            bool Sucesso = Convert.ToBoolean(RetornoObjeto["success"]);
            if (Sucesso)
            {
                if (string.IsNullOrEmpty(retorno.MensagemRetorno))
                    retorno.MensagemRetorno = "Consulta realizada com sucesso!";

                if (RetornoObjeto.ContainsKey("dados"))
                {
                    // Only an ArrayList value is read. Any other value makes the cast null, and
                    // XmlNotas and NotaCancelada are left unset.
                    ArrayList array = RetornoObjeto["dados"] as ArrayList;
                    if (array != null)
                    {
                        retorno.NotaCancelada = false;
                        var dicionario = ObterInformacoesRetorno(array);

                        if (dicionario != null && dicionario.Count > 0)
                        {
                            if (dicionario.ContainsKey("estado_documento"))
                            {
                                // Compared after ToUpper, so 'c' also marks the note as cancelled.
                                // Any other value leaves NotaCancelada false.
                                string EstadoDocumento = dicionario["estado_documento"].ToString().ToUpper();
                                if (EstadoDocumento.Equals("C"))
                                    retorno.NotaCancelada = true;
                            }

                            // The whole dictionary is rendered, not only the keys read above.
                            retorno.XmlNotas = ObterXmlRetorno(dicionario);
                        }
                            
                        
                    }
                }
            }
            else
            {
                retorno.Erro = true;
                retorno.XmlNotas = null;
            }

            return retorno;
        }


        /// <summary>
        /// Follows the first element down through nested arrays. For [[{...}]], the inner
        /// dictionary is returned. A first leaf that is not a dictionary, or an empty array, gives
        /// null.
        /// </summary>
        private Dictionary<string, object> ObterInformacoesRetorno(ArrayList dados)
        {
            try
            {
                object obj = dados[0];
                if (obj is ArrayList)
                    obj = ObterInformacoesRetorno(obj as ArrayList);

                return obj as Dictionary<string, object>;

            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Uses the same request as ConsultarLoteXML but parses the reply with
        /// ObterRetornoConsultaAPI. It also expects XML produced by ConverteXmlConsultaNFSePorRps.
        /// </summary>
        public RetornoConsultaNFSe ConsultarNFseRpsXml(string xmlConsulta)
        {
            ConsultarNotaAPI(ObterCodVerificacao(xmlConsulta));
            return ObterRetornoConsultaAPI();
        }

        /// <summary>
        /// Each recognised key becomes an element with the same name inside one group. Within a
        /// group, elements follow the dictionary's order, while the groups themselves are emitted
        /// in a fixed order. Keys not listed in the switch are dropped.
        /// </summary>
        private string ObterXmlRetorno(Dictionary<string, object> dados)
        {
            StringBuilder strBuilderRetorno = new StringBuilder();
            strBuilderRetorno.AppendLine("<Nfse>");
            strBuilderRetorno.AppendLine("<InfNfse>");

            StringBuilder strBuilderRps = new StringBuilder();
            StringBuilder strBuilderTomador = new StringBuilder();
            StringBuilder strBuilderTomadorEndereco = new StringBuilder();
            StringBuilder strBuilderServicos = new StringBuilder();
            StringBuilder strBuilderValores = new StringBuilder();
            StringBuilder strBuilderPrestador = new StringBuilder();
            StringBuilder strBuilderPrestadorEndereco = new StringBuilder();

            strBuilderRps.AppendLine("<Rps>");
            strBuilderTomador.AppendLine("<Tomador>");
            strBuilderTomadorEndereco.AppendLine("<Endereco>");
            strBuilderServicos.AppendLine("<Servicos>");
            strBuilderValores.AppendLine("<Valores>");

            strBuilderPrestador.AppendLine("<Prestador>");
            strBuilderPrestadorEndereco.AppendLine("<Endereco>");

            // Keys are matched case-sensitively, so 'Numero' falls through the switch and is
            // ignored.
            foreach (var item in dados)
            {
                switch (item.Key.ToString())
                {
                    case "numero":
                    case "codverificacao":
                    case "datahoraemissao":
                    case "rps_numero":
                    case "rps_data":
                    case "estado_documento":
                    case "motivo_cancelamento":
                        strBuilderRps.AppendLine(string.Format("<{0}>{1}</{2}>", item.Key, EscaparXml(item.Value), item.Key));
                        break;

                    case "tomador_nome":
                    case "tomador_cnpjcpf":
                    case "tomador_inscmunicipal":
                    case "tomador_email":
                    case "tomador_municipio_prestado":
                        strBuilderTomador.AppendLine(string.Format("<{0}>{1}</{2}>", item.Key, EscaparXml(item.Value), item.Key));
                        break;

                    case "tomador_logradouro":
                    case "tomador_numero":
                    case "tomador_complemento":
                    case "tomador_bairro":
                    case "tomador_cep":
                    case "tomador_municipio":
                    case "tomador_uf":
                        strBuilderTomadorEndereco.AppendLine(string.Format("<{0}>{1}</{2}>", item.Key, EscaparXml(item.Value), item.Key));
                        break;

                    case "prestador_razao":
                    case "prestador_cnpj_cpf":
                    case "prestador_insc_municipal":
                    case "prestador_email":
                        strBuilderPrestador.AppendLine(string.Format("<{0}>{1}</{2}>", item.Key, EscaparXml(item.Value), item.Key));
                        break;


                    case "prestador_logradouro":
                    case "prestador_numero":
                    case "prestador_complemento":
                    case "prestador_bairro":
                    case "prestador_cep":
                    case "prestador_municipio":
                    case "prestador_uf":
                        strBuilderPrestadorEndereco.AppendLine(string.Format("<{0}>{1}</{2}>", item.Key, EscaparXml(item.Value), item.Key));
                        break;

                    case "valortotal":
                    case "basecalculo":
                    case "valoriss":
                    case "issretido":
                    case "valorinss":
                    case "aliqinss":
                    case "valorirrf":
                    case "aliqirrf":
                    case "total_retencao":
                    case "csll":
                    case "aliq_csll":
                    case "cofins":
                    case "aliq_cofins":
                    case "pis":
                    case "aliq_pis":
                    case "valor_aliquota_servico":
                        strBuilderValores.AppendLine(string.Format("<{0}>{1}</{2}>", item.Key, EscaparXml(item.Value), item.Key));
                        break;

                    case "discriminacao":
                        // Append instead of AppendLine keeps discriminacao on the same line as the
                        // Valores block added after it.
                        strBuilderServicos.Append(string.Format("<{0}>{1}</{2}>", item.Key, EscaparXml(item.Value), item.Key));
                        break;
                }

            }

            //Montar xml retono com RPS
            strBuilderRps.AppendLine("</Rps>");

            //Montar xml retono com Prestador
            strBuilderPrestadorEndereco.Append("</Endereco>");
            // Each Endereco is closed and placed inside its parent group before the groups are
            // joined.
            strBuilderPrestador.Append(strBuilderPrestadorEndereco.ToString());
            strBuilderPrestador.AppendLine("</Prestador>");

            //Montar xml retono com Tomador
            strBuilderTomadorEndereco.AppendLine("</Endereco>");

            strBuilderTomador.Append(strBuilderTomadorEndereco.ToString());
            strBuilderTomador.AppendLine("</Tomador>");

            //Montar xml retono com Valores
            strBuilderValores.AppendLine("</Valores>");
            // Valores is nested inside Servicos, after any discriminacao element.
            strBuilderServicos.Append(strBuilderValores.ToString());
            strBuilderServicos.AppendLine("</Servicos>");

            //Motar xml de retorno final
            strBuilderRetorno.Append(strBuilderRps.ToString());
            // The output order is Rps, Prestador, Tomador, Servicos, whatever the key order in the
            // reply.
            strBuilderRetorno.Append(strBuilderPrestador.ToString());
            strBuilderRetorno.Append(strBuilderTomador.ToString());
            strBuilderRetorno.Append(strBuilderServicos.ToString());
            strBuilderRetorno.AppendLine("</InfNfse>");
            strBuilderRetorno.AppendLine("</Nfse>");

            string valueAsString = strBuilderRetorno.ToString();
            // Decomposes to FormD and drops non-spacing marks, which strips accents from both tags
            // and values: 'Ação' becomes 'Acao'.
            valueAsString = new string(valueAsString.Normalize(System.Text.NormalizationForm.FormD).Where(ch => System.Globalization.CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark).ToArray()); var resultado = valueAsString;
            return resultado;

        }

        #endregion

    }
}
