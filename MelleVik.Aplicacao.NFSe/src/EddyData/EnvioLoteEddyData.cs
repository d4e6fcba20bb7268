/*
 * Sends one service invoice to a JSON web API and writes the outcome back onto the lot.
 * TransmitirEnviarLote, also reached through TransmitirGerarNota with Normal processing, first
 * calls ComunicarWebApiEnvio. That method deserializes the lot's generated XML into
 * ReqEnvioLoteRPS, flattens it into one hand-built JSON object, POSTs it and keeps the raw reply
 * in retornoAPI. ObterRetornoServicoLote then parses that field, so the two must run in this order
 * on the same instance. On success the lot's first note receives the number and verification code
 * cut out of the reply message.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web.Script.Serialization;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace MelleVik.Aplicacao.NFSe.EddyData
{
    /// <summary>
    /// retornoAPI carries the reply from the send step to the parse step, so one instance should
    /// not handle overlapping sends.
    /// </summary>
    public class EnvioLoteEddyData : IEnvioLote, IEnvioLoteEddyData
    {
        private readonly X509Certificate2 _certificado;
        private readonly string _urlWebService;
        private readonly int _tipoAmbiente;
        private readonly MelleVik.Modelo.Entidades.ConfiguracaoProxy _configProxy;
        private string retornoAPI;
        private XElement xmlItensNota;

        # region Construtores

        public EnvioLoteEddyData(int tipoAmbiente, string urlWebService, X509Certificate2 certificado, MelleVik.Modelo.Entidades.ConfiguracaoProxy configProxy, EnumTipoSistema tipoSistema)
        {
            _tipoAmbiente = tipoAmbiente;
            _urlWebService = urlWebService;
            _certificado = certificado;
            _configProxy = configProxy;
        }

        #endregion

        #region Metodos

        /// <summary>
        /// The lot XML must deserialize as ReqEnvioLoteRPS, and Cabecalho, Tomador, DadosRPS,
        /// Valores, Prestador and Servicos are used without null checks. Any exception is rethrown
        /// as an ApplicationException carrying TratarMensagensErro's text.
        /// </summary>
        private void ComunicarWebApiEnvio(Modelo.Entidades.TipoProcessamento tipoProcessamento, LoteNFSe lote)
        {
            try
            {
                ReqEnvioLoteRPS reqRPS = new ReqEnvioLoteRPS();
                XmlSerializer serializer = new XmlSerializer(typeof(ReqEnvioLoteRPS));
                StringReader sr = new StringReader(lote.XmlLoteGerado);
                reqRPS = (ReqEnvioLoteRPS)serializer.Deserialize(sr);
                sr.Close();

                var Cabecalho = reqRPS.Cabecalho;
                var Tomador = reqRPS.Cabecalho.Tomador;
                var DadosRPS = reqRPS.Cabecalho.DadosRPS;
                var Valores = reqRPS.Cabecalho.DadosRPS.Valores;
                var Prestador = reqRPS.Cabecalho.DadosRPS.Prestador;
                var Servicos = reqRPS.Cabecalho.DadosRPS.Servicos;

                // The '0.00' pattern with en-US always gives a dot decimal separator and two
                // places, whatever the machine culture. 1234.5 becomes 1234.50, with no thousands
                // separator.
                CultureInfo usCulture = new CultureInfo("en-US");

                //Montar informacoes dos itens da nota "Codigo_Atividade"|"Descricao_Servico"|"BaseCalculo"|"Aliquota"|"ValorIssServico"|"ISSRetido"|"ValorRetido"
                StringBuilder strBuilderItensDaNota = new StringBuilder();
                // The single item line is pipe-delimited: |code|description|base|rate|ISS|retained
                // rate|retained value|#. For code 1.01, base 100, rate 2, ISS 2 and no retention
                // it reads |1.01|desc|100.00|2.00|2.00|0.00|0.00|#.
                strBuilderItensDaNota.Append("|" + Servicos.codigo_atividade);
                strBuilderItensDaNota.Append("|" + Servicos.desc_servico.Trim());
                strBuilderItensDaNota.Append("|" + Valores.base_calculo.ToString("0.00", usCulture));
                strBuilderItensDaNota.Append("|" + Servicos.valor_aliquota.ToString("0.00", usCulture));
                strBuilderItensDaNota.Append("|" + Valores.valor_iss.ToString("0.00", usCulture));
                // With a positive retention the service rate is repeated as the retained rate.
                // Otherwise both retained fields are written as 0.00.
                if (Valores.valor_retencao_iss > 0)
                {
                    strBuilderItensDaNota.Append("|" + Servicos.valor_aliquota.ToString("0.00", usCulture)); //Aliquota tem que ser a mesma do codigo
                    strBuilderItensDaNota.Append("|" + Valores.valor_retencao_iss.ToString("0.00", usCulture) + "|#");
                }
                else
                    strBuilderItensDaNota.Append("|0.00|0.00" + "|#");

                //Obter JSON com os dados da invocacao do servico para enviar nota
                string JSONPOST = "{ ";
                // Each text value is escaped with EscaparJson before being placed between quotes.
                // Numeric values are sent as quoted strings in the en-US form above.
                JSONPOST += "\"tomador_nome\": \"" + EscaparJson(Tomador.tomador_nome) + "\", ";
                JSONPOST += "\"tomador_cnpjcpf\": \"" + EscaparJson(Tomador.tomador_cnpjcpf) + "\", ";
                JSONPOST += "\"tomador_inscrmunicipal\": \"" + EscaparJson(Tomador.tomador_inscrmunicipal) + "\", ";
                JSONPOST += "\"tomador_cep\": \"" + EscaparJson(Tomador.tomador_cep) + "\", ";
                JSONPOST += "\"tomador_logradouro\": \"" + EscaparJson(Tomador.tomador_logradouro) + "\", ";
                JSONPOST += "\"tomador_numero\": \"" + EscaparJson(Tomador.tomador_numero) + "\", ";
                JSONPOST += "\"tomador_bairro\": \"" + EscaparJson(Tomador.tomador_bairro) + "\", ";
                JSONPOST += "\"tomador_email\": \"" + EscaparJson(Tomador.tomador_email) + "\", ";
                JSONPOST += "\"tomador_complemento\": \"" + EscaparJson(Tomador.tomador_complemento) +"\", ";
                JSONPOST += "\"tomador_uf\": \"" + EscaparJson(Tomador.tomador_uf) + "\", ";
                JSONPOST += "\"tomador_municipio\": \"" + EscaparJson(Tomador.tomador_municipio) + "\", ";
                JSONPOST += "\"local_prestacao\": \"" + EscaparJson(DadosRPS.local_prestacao) + "\", ";

                JSONPOST += "\"natureza_operacao\": \"" + EscaparJson(DadosRPS.natureza_operacao) + "\", ";
                JSONPOST += "\"token\": \"" + EscaparJson(DadosRPS.token) + "\", ";
                JSONPOST += "\"datahoraemissao\": \"" + EscaparJson(DadosRPS.datahoraemissao) + "\", ";
                JSONPOST += "\"rps_numero\": \"" + EscaparJson(DadosRPS.rps_numero.ToString()) + "\", ";
                JSONPOST += "\"rps_data\": \"" + EscaparJson(DadosRPS.rps_data) + "\", ";
                JSONPOST += "\"discriminacao\": \"" + EscaparJson(DadosRPS.discriminacao) + "\", ";
                // Trim needs observacao to be non-null; a null value throws, and the catch below
                // rewraps it.
                JSONPOST += "\"observacao\": \"" + EscaparJson(DadosRPS.observacao.Trim()) + "\", ";
                JSONPOST += "\"valor_deducoes\": \"" + Valores.valor_deducoes.ToString("0.00", usCulture) + "\", ";
                JSONPOST += "\"base_calculo\": \"" + Valores.base_calculo.ToString("0.00", usCulture) + "\", ";
                JSONPOST += "\"valor_iss\": \"" + Valores.valor_iss.ToString("0.00", usCulture) + "\", ";
                JSONPOST += "\"valor_retencao_iss\": \"" + Valores.valor_retencao_iss.ToString("0.00", usCulture) + "\", ";
                JSONPOST += "\"aliq_inss\": \"" + Valores.aliq_inss.ToString("0.00", usCulture) + "\", ";
                JSONPOST += "\"valor_inss\": \"" + Valores.valor_inss.ToString("0.00", usCulture) + "\", ";
                JSONPOST += "\"aliq_irrf\": \"" + Valores.aliq_irrf.ToString("0.00", usCulture) + "\", ";
                JSONPOST += "\"valor_irrf\": \"" + Valores.valor_irrf.ToString("0.00", usCulture) + "\", ";
                JSONPOST += "\"aliq_csll\": \"" + Valores.aliq_csll.ToString("0.00", usCulture) + "\", ";
                JSONPOST += "\"valor_csll\": \"" + Valores.valor_csll.ToString("0.00", usCulture) + "\", ";
                JSONPOST += "\"aliq_cofins\": \"" + Valores.aliq_cofins.ToString("0.00", usCulture) + "\", ";
                JSONPOST += "\"valor_cofins\": \"" + Valores.valor_cofins.ToString("0.00", usCulture) + "\", ";
                JSONPOST += "\"aliq_pis\": \"" + Valores.aliq_pis.ToString("0.00", usCulture) + "\", ";
                JSONPOST += "\"valor_pis\": \"" + Valores.valor_pis.ToString("0.00", usCulture) + "\", ";
                JSONPOST += "\"prestador_nome\": \"" + EscaparJson(Prestador.prestador_nome) + "\", ";
                JSONPOST += "\"prestador_razao\": \"" + EscaparJson(Prestador.prestador_razao) + "\", ";
                JSONPOST += "\"prestador_cnpjcpf\": \"" + EscaparJson(Prestador.prestador_cnpjcpf) + "\", ";
                JSONPOST += "\"prestador_inscrmunicipal\": \"" + EscaparJson(Prestador.prestador_inscrmunicipal) + "\", ";
                JSONPOST += "\"prestador_endereco\": \"" + EscaparJson(Prestador.prestador_endereco) + "\", ";
                JSONPOST += "\"prestador_logradouro\": \"" + EscaparJson(Prestador.prestador_logradouro) + "\", ";
                JSONPOST += "\"prestador_numero\": \"" + EscaparJson(Prestador.prestador_numero.ToString()) + "\", ";
                JSONPOST += "\"prestador_complemento\": \"" + EscaparJson(Prestador.prestador_complemento) + "\", ";
                JSONPOST += "\"prestador_bairro\": \"" + EscaparJson(Prestador.prestador_bairro) + "\", ";
                JSONPOST += "\"prestador_cep\": \"" + EscaparJson(Prestador.prestador_cep) + "\", ";
                JSONPOST += "\"prestador_municipio\": \"" + EscaparJson(Prestador.prestador_municipio) + "\", ";
                JSONPOST += "\"prestador_uf\": \"" + EscaparJson(Prestador.prestador_uf) + "\", ";
                JSONPOST += "\"prestador_email\": \"" + EscaparJson(Prestador.prestador_email) + "\", ";
                JSONPOST += "\"estado_documento\": \"" + EscaparJson(Prestador.estado_documento) + "\", ";
                // Dots are removed from the activity code only in this field, so 1.01 is sent as
                // 101. The item line above keeps the code as given.
                JSONPOST += "\"codigo_atividade\": \"" + EscaparJson(Servicos.codigo_atividade.Replace(".", "")) + "\", ";
                JSONPOST += "\"desc_servico\": \"" + EscaparJson(Servicos.desc_servico) + "\", ";
                JSONPOST += "\"valor_aliquota\": \"" + Servicos.valor_aliquota.ToString("0.00", usCulture) + "\", ";
                // The IBPT fields are always sent as empty text or 0.00.
                JSONPOST += "\"codigo_ibpt\": \"\", ";
                JSONPOST += "\"ibpt_estadual\": \"0.00\", ";
                JSONPOST += "\"ibpt_federal\": \"0.00\", ";
                JSONPOST += "\"ibpt_municipal\": \"0.00\", ";
                JSONPOST += "\"ibpt_descricao\": \"\", ";
                // Trim affects only the ends of the whole item line; spaces inside it stay.
                JSONPOST += "\"itens_servico\": \"" + EscaparJson(strBuilderItensDaNota.ToString().Trim()) + "\"";
                JSONPOST += "  }";

                // ServicePointManager is process-wide, so this protocol choice applies to later
                // connections in the application domain as well, not only to this client.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

                // Each send creates its own client, routed through the configured proxy.
                HttpClient Cliente = new HttpClient(new HttpClientHandler { Proxy = UtilNFSe.GetProxy(_configProxy) });
                HttpContent requestContent = new StringContent(JSONPOST, Encoding.UTF8, "application/json");
                // Blocks on .Result. The status code is not checked, so an error body is parsed
                // like a normal reply.
                HttpResponseMessage result = Cliente.PostAsync(_urlWebService, requestContent).Result;
                string resultRetorno = result.Content.ReadAsStringAsync().Result;

                StringBuilder strRetorno = new StringBuilder();
                strRetorno.Append(resultRetorno.ToString());
                // Only \n is removed before the reply is stored.
                strRetorno.Replace("\n", "");
                byte[] bytes = Encoding.UTF8.GetBytes(strRetorno.ToString());
                retornoAPI = Encoding.UTF8.GetString(bytes);

                // A leading '?' is dropped. An empty body makes Substring throw, and the catch
                // below rewraps that.
                if (retornoAPI.Substring(0, 1).Equals("?"))
                    retornoAPI = retornoAPI.Remove(0, 1);

            }
            catch (Exception e)
            {
                string msgErro = TratarMensagensErro.TratarExcecoes(e);
                throw new ApplicationException(msgErro);
            }
        }

        /// <summary>
        /// Any failure, including the ApplicationException from ComunicarWebApiEnvio, becomes a new
        /// ApplicationException with the 'TransmitirEnvioLote' prefix. Only the original Message is
        /// kept; the inner exception is not attached.
        /// </summary>
        public RetornoEnvioLoteNFSe TransmitirEnviarLote(Modelo.Entidades.TipoProcessamento tipoProcessamento, LoteNFSe loteATransmitir)
        {
            try
            {
                ComunicarWebApiEnvio(tipoProcessamento, loteATransmitir);
                return ObterRetornoServicoLote(loteATransmitir);
            }
            catch (Exception e)
            {
                throw new ApplicationException(string.Format("Ocorreram problemas 'TransmitirEnvioLote' ao enviar o rps.\nMensagem: {0}", e.Message));
            }
        }

        /// <summary>
        /// The result starts pessimistic, with Erro true, a fallback message and empty protocol and
        /// XML, and is filled from the parsed reply. Erro is the negation of 'success'. The message
        /// is the 'message' text followed by each 'dados' entry as 'key: value', with no separator
        /// between entries.
        /// </summary>
        private RetornoEnvioLoteNFSe ObterRetornoServicoLote(LoteNFSe lote)
        {
            RetornoEnvioLoteNFSe retorno = new RetornoEnvioLoteNFSe();

            StringBuilder retornoEnvio = new StringBuilder();
            // JavaScriptSerializer throws on text that is not JSON, and TransmitirEnviarLote
            // rewraps that.
            System.Collections.Generic.Dictionary<string, object> dados = ObterObjetoJSON(this.retornoAPI);

            retorno.Erro = true;
            retorno.MensagemRetorno = "Nao foi possivel obter retorno do envio";
            retorno.Protocolo = string.Empty;
            retorno.RetNotaXMLAutorizado = string.Empty;


            if (dados.Count > 0)
            {
                if (dados.ContainsKey("success"))
                    retorno.Erro = !Convert.ToBoolean(dados["success"]);

                if (dados.ContainsKey("message"))
                {
                    // Angle brackets are turned into parentheses, so '<b>x</b>' becomes
                    // '(b)x(/b)'. Environment.NewLine sequences are then removed.
                    var mensagem = dados["message"].ToString().Replace('<', '(').Replace('>', ')');
                    retornoEnvio.Append(mensagem.Replace(System.Environment.NewLine, ""));
                }

                if (dados.ContainsKey("dados"))
                {
                    if (dados["dados"] != null)
                    {
                        // Only a JSON object under 'dados' is listed. An array or a scalar fails
                        // the as-cast and is skipped.
                        Dictionary<string, object> itens = dados["dados"] as Dictionary<string, object>;

                        if (itens != null)
                        {
                            foreach (var item in itens)
                            {
                                retornoEnvio.Append(item.Key + ": " + item.Value?.ToString());
                            }
                        }
                    }
                }

                if (retornoEnvio.Length > 0)
                    retorno.MensagemRetorno = retornoEnvio.ToString();

                if (retorno.Erro)
                {
                    retorno.Protocolo = string.Empty;
                    retorno.RetNotaXMLAutorizado = string.Empty;
                }
                else
                {
                    // On this path 'message' must be present; without it the indexer throws
                    // KeyNotFoundException.
                    string mensagemSucesso = dados["message"].ToString();
                    string Nfseid = string.Empty;
                    string Protocolo = string.Empty;

                    // The number and the code are cut out of the message text by colon position. A
                    // message without 'Cod.Verificacao' leaves both empty.
                    if (mensagemSucesso.Contains("Cod.Verificacao"))
                    {
                        if (mensagemSucesso.Contains("Homologação"))
                        {

                            // This branch needs at least three colon parts. For parts 'A', ' 12 B'
                            // and ' 34', Nfseid is ' 34'. Protocolo is '12', the second token
                            // after splitting part 1 on spaces, because that part begins with a
                            // space.
                            string[] retorno1 = mensagemSucesso.Split(':');
                            Nfseid = retorno1[2];
                            string[] retorno2 = retorno1[1].Split(' ');
                            Protocolo = retorno2[1];
                        }
                        else
                        {
                            // With four or more parts, part 1 is the number and part 3, trimmed,
                            // is the code: 'A', ' 12', 'B', ' XY' gives ' 12' and 'XY'. Fewer than
                            // four parts leaves both empty.
                            string[] retorno1 = mensagemSucesso.Split(':');
                            if (retorno1.Length > 3)
                            {
                                Nfseid = retorno1[1];
                                Protocolo = retorno1[3].Trim();
                            }
                        }
                    }

                    // int.TryParse accepts the surrounding spaces left by Split. An empty or
                    // non-numeric Nfseid gives 0.
                    int.TryParse(Nfseid, out int numeroNota);
                    retorno.Protocolo = Protocolo;
                    // Only the first note of the lot is updated. First throws if the list is
                    // empty.
                    NotaFiscalServico notaFiscalServico = lote.ListaDeNotasFiscaisServico.First();

                    retorno.RetNotaXMLAutorizado = string.Empty;
                    notaFiscalServico.NumeroProtocolo = retorno.Protocolo;
                    // The code and the protocol hold the same value, so StatusNota is
                    // AutorizadoComSucesso whenever a code was parsed and AguardandoProcessamento
                    // otherwise.
                    notaFiscalServico.CodVerificacao = retorno.Protocolo;
                    notaFiscalServico.NumeroNota = numeroNota;
                    notaFiscalServico.StatusNota = !String.IsNullOrEmpty(notaFiscalServico.CodVerificacao) ? StatusNota.AutorizadoComSucesso : StatusNota.AguardandoProcessamento;
                    // Values are copied onto the lot's first note. NumeroProtocolo is set to empty
                    // here, while the other fields take the values computed above.
                    lote.ListaDeNotasFiscaisServico.First().NumeroRps = notaFiscalServico.NumeroRps;
                    lote.ListaDeNotasFiscaisServico.First().NumeroProtocolo = string.Empty;
                    lote.ListaDeNotasFiscaisServico.First().MensagemNota = retorno.MensagemRetorno;
                    lote.ListaDeNotasFiscaisServico.First().NumeroNota = notaFiscalServico.NumeroNota;
                    lote.ListaDeNotasFiscaisServico.First().CodVerificacao = notaFiscalServico.CodVerificacao;
                    lote.ListaDeNotasFiscaisServico.First().RetNotaXmlAutorizado = retorno.RetNotaXMLAutorizado;
                    lote.ListaDeNotasFiscaisServico.First().NotaXml = notaFiscalServico.NotaXml;
                    lote.ListaDeNotasFiscaisServico.First().NotaXmlAutorizado = retorno.RetNotaXMLAutorizado;
                    lote.ListaDeNotasFiscaisServico.First().StatusNota = notaFiscalServico.StatusNota;
                }
            }
            // Applied on every path, including the fallback message when the reply has no entries.
            retorno.MensagemRetorno = UtilNFSe.RetirarCaracteresEspeciais(retorno.MensagemRetorno);

            return retorno;
        }

        /// <summary>
        /// Same as TransmitirEnviarLote with TipoProcessamento.Normal.
        /// </summary>
        public RetornoEnvioLoteNFSe TransmitirGerarNota(LoteNFSe lote)
        {
            return TransmitirEnviarLote(Modelo.Entidades.TipoProcessamento.Normal, lote);
        }

        /// <summary>
        /// Returns the inside of a JSON string literal, so for input a"b the result is a\"b. Null
        /// becomes an empty string.
        /// </summary>
        private static string EscaparJson(object valor)
        {
            string texto = JsonConvert.ToString(valor?.ToString() ?? string.Empty);
            return texto.Substring(1, texto.Length - 2);
        }

        /// <summary>
        /// Nested JSON objects come back as Dictionary&lt;string, object&gt;, which the 'dados'
        /// cast in ObterRetornoServicoLote relies on.
        /// </summary>
        private Dictionary<string, object> ObterObjetoJSON(string responseData)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            return serializer.Deserialize<Dictionary<string, object>>(responseData);

        }

        public void SetarItensNota (XElement _xmlItensNota)

        {
            this.xmlItensNota = _xmlItensNota;

        }
        #endregion
    }
}
