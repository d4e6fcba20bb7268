/*
 * Cancels a service invoice by deserializing a cancellation XML into a ReqEnvioLoteRPS object and
 * posting its taker, RPS, value, provider and service data as a hand-built JSON body to the
 * configured web service. The XML is either the one given to the constructor or the one stored
 * later by ConverteXmlCancelaNFSePadrao. CancelarNFse runs the flow: deserialize, build the JSON
 * with TextoJson escaping and en-US number formatting, POST through a proxy-aware HttpClient, tidy
 * the response text, then map its success and message keys into a RetornoCancelamentoNFSe. The
 * private Obter* helpers turn elements of the xmlns namespace into XML fragments whose tag names
 * are the same as the property names CancelarNFse reads. _xmlCancelamento is the only state that
 * changes, so the conversion call must come before CancelarNFse for its XML to be the one sent.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web.Script.Serialization;
using System.Xml.Linq;
using System.Xml.Serialization;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;

namespace MelleVik.Aplicacao.NFSe.EddyData
{
  public class CancelamentoNFSeEddyData : ICancelamentoNFSe, IConverteXmlCancelaNFSeXmlPadrao
  {
    #region Atributos

    private readonly X509Certificate2 _certificateX509;
    private readonly Emitente _emitente;
    private readonly string _urlWebService;
    private readonly int _tipoAmbiente;
    private readonly ConfiguracaoProxy _configProxy;
    /// <summary>
    /// Not readonly because TransformarXmlLotePadraoEmXmlEspecifico overwrites it; CancelarNFse
    /// deserializes whatever value it holds at the moment of the call.
    /// </summary>
    private string _xmlCancelamento;
    /// <summary>
    /// Namespace for every element lookup in the Obter* helpers; an element in another namespace,
    /// or in none, is not found, so those helpers either throw or write an empty tag for it.
    /// </summary>
    private const string xmlns = "http://www.ixvinia.com.br/HostNFe";

    #endregion Atributos

    #region Construtor

    /// <summary>
    /// Stores the arguments without checking them; a null or malformed xmlCancelamento only fails
    /// later inside CancelarNFse, where it surfaces as an ApplicationException.
    /// </summary>
    public CancelamentoNFSeEddyData(Emitente emitente, int tipoAmbiente, string urlWebService, X509Certificate2 certificadoX509,
      ConfiguracaoProxy configProxy, string xmlCancelamento)
    {
      _tipoAmbiente = tipoAmbiente;
      _emitente = emitente;
      _urlWebService = urlWebService;
      _certificateX509 = certificadoX509;
      _configProxy = configProxy;
      _xmlCancelamento = xmlCancelamento;
    }

    #endregion Construtor

    #region Funcoes Publicas

    /// <summary>
    /// Failures up to and including the response cleanup are rethrown as ApplicationException
    /// carrying the text from TratarMensagensErro. The response is parsed after the try block, so a
    /// body that is not a JSON object reaches the caller as the serializer's own exception. A JSON
    /// object without the expected keys gives Sucesso false with a default message.
    /// </summary>
    public RetornoCancelamentoNFSe CancelarNFse()
    {
      string resultRestFulAPI = string.Empty;
      try
      {
        ReqEnvioLoteRPS loteRPS = new ReqEnvioLoteRPS();
        // XmlSerializer maps the stored XML onto ReqEnvioLoteRPS; invalid XML makes Deserialize
        // throw InvalidOperationException, which the catch below converts.
        var s1 = new XmlSerializer(typeof(ReqEnvioLoteRPS));
        var sr = new System.IO.StringReader(_xmlCancelamento);
        loteRPS = (ReqEnvioLoteRPS)s1.Deserialize(sr);
        sr.Close();

        // A missing section (Cabecalho, Tomador, DadosRPS, Valores, Prestador or Servicos) is null
        // after deserialization, and the first property access on it throws
        // NullReferenceException, which is reported through the catch.
        var req = loteRPS.Cabecalho;
        var tomador = loteRPS.Cabecalho.Tomador;
        var dadosRPS = loteRPS.Cabecalho.DadosRPS;
        var valores = loteRPS.Cabecalho.DadosRPS.Valores;
        var prestador = loteRPS.Cabecalho.DadosRPS.Prestador;
        var dadosServicos = loteRPS.Cabecalho.DadosRPS.Servicos;
        // en-US makes the decimal separator a period whatever the machine culture; with the format
        // 0.00 a value of 1234.5 becomes 1234.50, with no group separator.
        System.Globalization.CultureInfo cultureInfo = new System.Globalization.CultureInfo("en-US");

        #region Montar Input
        // The body is concatenated by hand: each text value goes through TextoJson so quotes and
        // backslashes are escaped, numbers are written as quoted strings, and only the last entry
        // lacks the trailing comma, so any new key must keep that pattern.
        string data = "{ ";
        data += "\"tomador_nome\": \"" + TextoJson(tomador.tomador_nome) + "\", ";
        data += "\"tomador_cnpjcpf\": \"" + TextoJson(tomador.tomador_cnpjcpf) + "\", ";
        data += "\"tomador_inscrmunicipal\": \"" + TextoJson(tomador.tomador_inscrmunicipal) + "\", ";
        data += "\"tomador_cep\": \"" + TextoJson(tomador.tomador_cep) + "\", ";
        data += "\"tomador_logradouro\": \"" + TextoJson(tomador.tomador_logradouro) + "\", ";
        data += "\"tomador_numero\": \"" + TextoJson(tomador.tomador_numero) + "\", ";
        data += "\"tomador_bairro\": \"" + TextoJson(tomador.tomador_bairro) + "\", ";
        data += "\"tomador_email\": \"" + TextoJson(tomador.tomador_email) + "\", ";
        data += "\"tomador_complemento\": \"" + TextoJson(tomador.tomador_complemento) + "\", ";
        data += "\"tomador_uf\": \"" + TextoJson(tomador.tomador_uf) + "\", ";
        data += "\"tomador_municipio\": \"" + TextoJson(tomador.tomador_municipio) + "\", ";
        data += "\"local_prestacao\": \"" + TextoJson(dadosRPS.local_prestacao) + "\", ";
        data += "\"token\": \"" + TextoJson(dadosRPS.token) + "\", ";
        data += "\"dataohoraemissao\": \"" + TextoJson(dadosRPS.datahoraemissao) + "\", ";
        // string.Format turns the value into text before escaping; a null value becomes an empty
        // string.
        data += "\"rps_numero\": \"" + TextoJson(string.Format("{0}", dadosRPS.rps_numero)) + "\", ";
        data += "\"rps_data\": \"" + TextoJson(dadosRPS.rps_data) + "\", ";
        data += "\"discriminacao\": \"" + TextoJson(dadosRPS.discriminacao) + "\", ";
        data += "\"observacao\": \"" + TextoJson(dadosRPS.observacao) + "\", ";
        data += "\"valor_deducoes\": \"" + valores.valor_deducoes.ToString("0.00", cultureInfo) + "\", ";
        data += "\"base_calculo\": \"" + valores.base_calculo.ToString("0.00", cultureInfo) + "\", ";
        data += "\"valor_retencao_iss\": \"" + valores.valor_retencao_iss.ToString("0.00", cultureInfo) + "\", ";
        data += "\"aliq_inss\": \"" + valores.aliq_inss.ToString("0.00", cultureInfo) + "\", ";
        data += "\"valor_inss\": \"" + valores.valor_inss.ToString("0.00", cultureInfo) + "\", ";
        data += "\"aliq_irrf\": \"" + valores.aliq_irrf.ToString("0.00", cultureInfo) + "\", ";
        data += "\"valor_irrf\": \"" + valores.valor_irrf.ToString("0.00", cultureInfo) + "\", ";
        data += "\"aliq_csll\": \"" + valores.aliq_csll.ToString("0.00", cultureInfo) + "\", ";
        data += "\"valor_csll\": \"" + valores.valor_csll.ToString("0.00", cultureInfo) + "\", ";
        data += "\"aliq_cofins\": \"" + valores.aliq_cofins.ToString("0.00", cultureInfo) + "\", ";
        data += "\"valor_cofins\": \"" + valores.valor_cofins.ToString("0.00", cultureInfo) + "\", ";
        data += "\"aliq_pis\": \"" + valores.aliq_pis.ToString("0.00", cultureInfo) + "\", ";
        data += "\"valor_pis\": \"" + valores.valor_pis.ToString("0.00", cultureInfo) + "\", ";
        data += "\"prestador_nome\": \"" + TextoJson(prestador.prestador_nome) + "\", ";
        data += "\"prestador_razao\": \"" + TextoJson(prestador.prestador_razao) + "\", ";
        data += "\"prestador_cnpjcpf\": \"" + TextoJson(prestador.prestador_cnpjcpf) + "\", ";
        data += "\"prestador_inscrmunicipal\": \"" + TextoJson(prestador.prestador_inscrmunicipal) + "\", ";
        data += "\"prestador_endereco\": \"" + TextoJson(prestador.prestador_endereco) + "\", ";
        data += "\"prestador_logradouro\": \"" + TextoJson(prestador.prestador_logradouro) + "\", ";
        data += "\"prestador_numero\": \"" + TextoJson(string.Format("{0}", prestador.prestador_numero)) + "\", ";
        data += "\"prestador_complemento\": \"" + TextoJson(prestador.prestador_complemento) + "\", ";
        data += "\"prestador_bairro\": \"" + TextoJson(prestador.prestador_bairro) + "\", ";
        data += "\"prestador_cep\": \"" + TextoJson(prestador.prestador_cep) + "\", ";
        data += "\"prestador_municipio\": \"" + TextoJson(prestador.prestador_municipio) + "\", ";
        data += "\"prestador_uf\": \"" + TextoJson(prestador.prestador_uf) + "\", ";
        data += "\"prestador_email\": \"" + TextoJson(prestador.prestador_email) + "\", ";
        // estado_documento is fixed to C here regardless of what the XML holds, so every request
        // from this method goes out as a cancellation.
        data += "\"estado_documento\": \"" + "C" + "\", ";
        data += "\"codigo_atividade\": \"" + TextoJson(dadosServicos.codigo_atividade) + "\", ";
        data += "\"desc_servico\": \"" + TextoJson(dadosServicos.desc_servico) + "\", ";
        data += "\"valor_aliquota\": \"" + dadosServicos.valor_aliquota.ToString("0.00", cultureInfo) + "\"";
        data += " }";
        #endregion

        // A new HttpClient using the proxy from UtilNFSe.GetProxy is created on each call; .Result
        // blocks the calling thread until the POST completes, and a failure arrives wrapped in
        // AggregateException for the catch.
        HttpClient httpClient = new HttpClient(new HttpClientHandler { Proxy = UtilNFSe.GetProxy(_configProxy) });
        var resultAPI = httpClient.PostAsync(_urlWebService, new StringContent(data, Encoding.UTF8, "application/json")).Result;
        // The HTTP status code is not checked, so the body of an error response is passed on to
        // parsing just like a success body.
        var resultadoHttpClient = resultAPI.Content.ReadAsStringAsync().Result;

        string verificaCont = resultadoHttpClient.ToString();
        // Removes every newline and every question mark from the body, including any that appear
        // inside the message text.
        verificaCont = verificaCont.Replace("\n", "").Replace("?", "");
        byte[] acentos = System.Text.Encoding.UTF8.GetBytes(verificaCont);
        resultRestFulAPI = System.Text.Encoding.UTF8.GetString(acentos);
        // On an empty body Substring(0, 1) throws ArgumentOutOfRangeException, which the catch
        // turns into an ApplicationException.
        if (resultRestFulAPI.Substring(0, 1).Equals("?")) resultRestFulAPI = resultRestFulAPI.Remove(0, 1);
      }
      catch (Exception ex)
      {
        // The new exception carries only the message text; the original exception is not attached
        // as InnerException.
        string mensagemErro = TratarMensagensErro.TratarExcecoes(ex);
        throw new ApplicationException(mensagemErro);
      }
      return ObterRetornoCancelamento(resultRestFulAPI);
    }

    /// <summary>
    /// Recebe Xml de cancelamento do Lote de acordo com modelo pré-definico pela Ixvinia
    /// e transforma para o Xml no modelo do webservice do RPS (Envio de nota) 
    /// </summary>
    /// <param name="_xmlCancelaPadrao">Xml do Cancelamento de Lote baseado no modelo padr?o da Ixvinia</param>
    public void ConverteXmlCancelaNFSePadrao(string _xmlCancelaPadrao, int _anoEmissao)
    {
      try
      {
        // The given XML replaces the one passed to the constructor and is what the next
        // CancelarNFse call deserializes.
        TransformarXmlLotePadraoEmXmlEspecifico(_xmlCancelaPadrao);
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }

    #endregion Funcoes Publicas

    #region Funcoes Privadas

    /// <summary>
    /// Starts from Sucesso false and a fixed message, so an empty object or one lacking these keys
    /// still gives a definite result. For a body of {"success":true,"message":"ok"} the result has
    /// Sucesso true and MensagemRetorno ok; Convert.ToBoolean also accepts the text true or false.
    /// </summary>
    private RetornoCancelamentoNFSe ObterRetornoCancelamento(string _retornoApi)
    {
      RetornoCancelamentoNFSe retorno = new RetornoCancelamentoNFSe();
      var code_list = new StringBuilder();

      Dictionary<string, object> jsonRetApi = this.ObterObjetoJSON(_retornoApi);
      retorno.Sucesso = false;
      retorno.MensagemRetorno = "Nao foi possivel obter retorno de cancelamento";
      if (jsonRetApi.Count > 0)
      {
        if (jsonRetApi.ContainsKey("success"))
          retorno.Sucesso = Convert.ToBoolean(jsonRetApi["success"]);

        if (jsonRetApi.ContainsKey("message"))
          retorno.MensagemRetorno = jsonRetApi["message"].ToString();
      }
      return retorno;
    }

    /// <summary>
    /// Recebe o Xml de lote padrão Ixvinia e o guarda para o Cancelamento de Nota
    /// </summary>
    /// <param name="xmlPadrao"></param>
    private void TransformarXmlLotePadraoEmXmlEspecifico(string xmlPadrao)
    {
      try
      {
        _xmlCancelamento = xmlPadrao;
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }

    /// <summary>
    /// Builds a Tomador fragment from the taker element. IdentificacaoTomador and CpfCnpj are
    /// required and raise ApplicationException with the element's XML when missing; every other
    /// element is optional and yields an empty tag.
    /// </summary>
    private string ObterDadosTomador(XElement elTomador)
    {
      XElement elIdentTom = elTomador.Element(XName.Get("IdentificacaoTomador", xmlns)) ??
                            throw new ApplicationException(string.Format("Não foi possível determinar a identificação do Tomador: {0}", elTomador));
      XElement elCpfCnpj = elIdentTom.Element(XName.Get("CpfCnpj", xmlns)) ??
                                throw new ApplicationException(string.Format("Não foi possível determinar o Cpf/CNPJ do Tomador: {0}", elTomador));
      XElement elCpf = elCpfCnpj.Element(XName.Get("Cpf", xmlns));
      XElement elCnpj = elCpfCnpj.Element(XName.Get("Cnpj", xmlns));
      XElement elInsMun = elIdentTom.Element(XName.Get("InscricaoMunicipal", xmlns));
      XElement elRazao = elTomador.Element(XName.Get("RazaoSocial", xmlns));
      XElement elEnd = elTomador.Element(XName.Get("Endereco", xmlns));
      XElement elContato = elTomador.Element(XName.Get("Contato", xmlns));

      // The null-conditional chain lets a missing Endereco or Contato produce empty address and
      // contact tags instead of throwing.
      XElement elEnd2 = elEnd?.Element(XName.Get("Endereco", xmlns));
      XElement elNumero = elEnd?.Element(XName.Get("Numero", xmlns));
      XElement elComplemento = elEnd?.Element(XName.Get("Complemento", xmlns));
      XElement elBairro = elEnd?.Element(XName.Get("Bairro", xmlns));
      XElement elCodMun = elEnd?.Element(XName.Get("CodigoMunicipio", xmlns));
      XElement elUf = elEnd?.Element(XName.Get("Uf", xmlns));
      XElement elCodPais = elEnd?.Element(XName.Get("CodigoPais", xmlns));
      XElement elCep = elEnd?.Element(XName.Get("Cep", xmlns));

      XElement elTelefone = elContato?.Element(XName.Get("Telefone", xmlns));
      XElement elEmail = elContato?.Element(XName.Get("Email", xmlns));

      StringBuilder xmlTomador = new StringBuilder();
      xmlTomador.AppendLine("<Tomador>");
      xmlTomador.AppendLine("<tomador_nome>" + elRazao?.Value + "</tomador_nome>");
      // Cpf is used when present, even if Cnpj also exists; with neither child the tag is empty.
      xmlTomador.AppendLine("<tomador_cnpjcpf>" + (elCpf == null ? elCnpj?.Value : elCpf.Value) + "</tomador_cnpjcpf>");
      xmlTomador.AppendLine("<tomador_inscrmunicipal>" + elInsMun?.Value + "</tomador_inscrmunicipal>");
      xmlTomador.AppendLine("<tomador_cep>" + elCep?.Value + "</tomador_cep>");
      xmlTomador.AppendLine("<tomador_logradouro>" + elEnd2?.Value + "</tomador_logradouro>");
      xmlTomador.AppendLine("<tomador_numero>" + elNumero?.Value + "</tomador_numero>");
      xmlTomador.AppendLine("<tomador_bairro>" + elBairro?.Value + "</tomador_bairro>");
      xmlTomador.AppendLine("<tomador_email>" + elEmail?.Value + "</tomador_email>");
      xmlTomador.AppendLine("<tomador_complemento>" + elComplemento?.Value + "</tomador_complemento>");
      xmlTomador.AppendLine("<tomador_uf>" + elUf?.Value + "</tomador_uf>");
      // tomador_municipio is filled from CodigoMunicipio, so it carries the municipality code
      // rather than a name.
      xmlTomador.AppendLine("<tomador_municipio>" + elCodMun?.Value + "</tomador_municipio>");
      xmlTomador.AppendLine("</Tomador>");
      return xmlTomador.ToString();
    }

    /// <summary>
    /// Requires Rps, Servico, Prestador and the IdentificacaoRps inside Rps, each failure naming
    /// the declaration element. The tags are returned loose, with no enclosing element, unlike the
    /// other helpers.
    /// </summary>
    private string ObterDadosRps(XElement elDeclaracao)
    {
      XElement elIdentRps = elDeclaracao.Element(XName.Get("Rps", xmlns)) ??
                            throw new ApplicationException(string.Format("Erro ao determinar Rps: {0}", elDeclaracao));
      XElement elServ = elDeclaracao.Element(XName.Get("Servico", xmlns)) ??
                  throw new ApplicationException(string.Format("Erro ao determinar Dados do Servico: {0}", elDeclaracao));
      XElement elPrest = elDeclaracao.Element(XName.Get("Prestador", xmlns)) ??
                  throw new ApplicationException(string.Format("Erro ao determinar Dados do Prestador: {0}", elDeclaracao));

      XElement elIdent = elIdentRps.Element(XName.Get("IdentificacaoRps", xmlns)) ??
                         throw new ApplicationException(string.Format("Erro ao determinar identificação do Rps: {0}", elDeclaracao));
      XElement elNum = elIdent.Element(XName.Get("Numero", xmlns));
      XElement elSerie = elIdent.Element(XName.Get("Serie", xmlns));
      XElement elTipoRps = elIdent.Element(XName.Get("TipoRps", xmlns));
      XElement elDtEmis = elIdentRps.Element(XName.Get("DataEmissao", xmlns));
      XElement elDiscriminacao = elServ.Element(XName.Get("Discriminacao", xmlns));
      XElement elObservacoes = elServ.Element(XName.Get("Ixvinia_Observacoes", xmlns));
      // The token is read from the Prestador child, while the place of service is read from the
      // declaration element itself.
      XElement elToken = elPrest.Element(XName.Get("Ixvinia_Token", xmlns));
      XElement elLocalPrest = elDeclaracao.Element(XName.Get("Ixvinia_LocalPrestacao", xmlns));

      StringBuilder xmlRps = new StringBuilder();
      xmlRps.AppendLine("<token>" + elToken?.Value + "</token>");
      xmlRps.AppendLine("<local_prestacao>" + elLocalPrest?.Value + "</local_prestacao>");
      // DataEmissao feeds both datahoraemissao and rps_data, so the two tags always carry the same
      // text.
      xmlRps.AppendLine("<datahoraemissao>" + elDtEmis?.Value + "</datahoraemissao>");
      xmlRps.AppendLine("<rps_numero>" + elNum?.Value + "</rps_numero>");
      xmlRps.AppendLine("<rps_data>" + elDtEmis?.Value + "</rps_data>");
      xmlRps.AppendLine("<discriminacao>" + elDiscriminacao?.Value + "</discriminacao>");
      xmlRps.AppendLine("<observacao>" + elObservacoes?.Value + "</observacao>");
      return xmlRps.ToString();
    }

    /// <summary>
    /// Servico and its Valores child are required. Base of calculation and retained ISS are read
    /// from Servico, while every other amount and rate comes from Valores, so an element placed
    /// under the other parent yields an empty tag.
    /// </summary>
    private string ObterDadosValores(XElement elDeclaracao)
    {
      XElement elServ = elDeclaracao.Element(XName.Get("Servico", xmlns)) ??
                  throw new ApplicationException(string.Format("Erro ao determinar Dados do Serviço para Valores: {0}", elDeclaracao));
      XElement elValores = elServ.Element(XName.Get("Valores", xmlns)) ??
                        throw new ApplicationException(string.Format("Erro ao determinar Valores do Rps: {0}", elDeclaracao));

      XElement elValDeducoes = elValores.Element(XName.Get("ValorDeducoes", xmlns));
      XElement elBaseCalculo = elServ.Element(XName.Get("Ixvinia_BaseCalculo", xmlns));
      XElement elValIss = elServ.Element(XName.Get("Ixvinia_ValorIssRetido", xmlns));
      XElement elAliquotaInss = elValores.Element(XName.Get("Ixvinia_AliqInss", xmlns));
      XElement elValInss = elValores.Element(XName.Get("ValorInss", xmlns));
      XElement elAliquotaIr = elValores.Element(XName.Get("Ixvinia_AliqIr", xmlns));
      XElement elValIr = elValores.Element(XName.Get("ValorIr", xmlns));
      XElement elAliquotaCsll = elValores.Element(XName.Get("Ixvinia_AliqCsll", xmlns));
      XElement elValCsll = elValores.Element(XName.Get("ValorCsll", xmlns));
      XElement elAliquotaCofins = elValores.Element(XName.Get("Ixvinia_AliqCofins", xmlns));
      XElement elValCofins = elValores.Element(XName.Get("ValorCofins", xmlns));
      XElement elAliquotaPis = elValores.Element(XName.Get("Ixvinia_AliqPis", xmlns));
      XElement elValPis = elValores.Element(XName.Get("ValorPis", xmlns));

      StringBuilder xmlValores = new StringBuilder();

      xmlValores.AppendLine("<Valores>");
      xmlValores.AppendLine("<valor_deducoes>" + elValDeducoes?.Value + "</valor_deducoes>");
      xmlValores.AppendLine("<base_calculo>" + elBaseCalculo?.Value + "</base_calculo>");
      xmlValores.AppendLine("<valor_retencao_iss>" + elValIss?.Value + "</valor_retencao_iss>");
      xmlValores.AppendLine("<aliq_inss>" + elAliquotaInss?.Value + "</aliq_inss>");
      xmlValores.AppendLine("<valor_inss>" + elValInss?.Value + "</valor_inss>");
      xmlValores.AppendLine("<aliq_irrf>" + elAliquotaIr?.Value + "</aliq_irrf>");
      xmlValores.AppendLine("<valor_irrf>" + elValIr?.Value + "</valor_irrf>");
      xmlValores.AppendLine("<aliq_csll>" + elAliquotaCsll?.Value + "</aliq_csll>");
      xmlValores.AppendLine("<valor_csll>" + elValCsll?.Value + "</valor_csll>");
      xmlValores.AppendLine("<aliq_cofins>" + elAliquotaCofins?.Value + "</aliq_cofins>");
      xmlValores.AppendLine("<valor_cofins>" + elValCofins?.Value + "</valor_cofins>");
      xmlValores.AppendLine("<aliq_pis>" + elAliquotaPis?.Value + "</aliq_pis>");
      xmlValores.AppendLine("<valor_pis>" + elValPis?.Value + "</valor_pis>");
      xmlValores.AppendLine("</Valores>");
      return xmlValores.ToString();
    }

    /// <summary>
    /// Requires Ixvinia_EnderecoPrestador. Name, CNPJ and municipal registration come from
    /// _emitente rather than the XML, with RazaoSocial upper-cased for both name tags; a null
    /// _emitente or RazaoSocial throws NullReferenceException here.
    /// </summary>
    private string ObterDadosPrestador(XElement elPrestador)
    {
      XElement elEnd = elPrestador.Element(XName.Get("Ixvinia_EnderecoPrestador", xmlns)) ??
            throw new ApplicationException(string.Format("Não foi possível determinar Endereço do Prestador: {0}", elPrestador));

      XElement elLogradouro = elEnd.Element(XName.Get("Ixvinia_Logradouro", xmlns));
      XElement elNumero = elEnd.Element(XName.Get("Ixvinia_Numero", xmlns));
      XElement elComplemento = elEnd.Element(XName.Get("Ixvinia_Complemento", xmlns));
      XElement elBairro = elEnd.Element(XName.Get("Ixvinia_Bairro", xmlns));
      XElement elCep = elEnd.Element(XName.Get("Ixvinia_Cep", xmlns));
      XElement elCodMunicipio = elEnd.Element(XName.Get("Ixvinia_CodMunicipio", xmlns));
      XElement elCidade = elEnd.Element(XName.Get("Ixvinia_Cidade", xmlns));
      XElement elUf = elEnd.Element(XName.Get("Ixvinia_UF", xmlns));
      XElement elEmail = elEnd.Element(XName.Get("Ixvinia_Email", xmlns));
      XElement elEstadoRPS = elPrestador.Element(XName.Get("Ixvinia_EstadoDocumento", xmlns));
      XElement elMotivoCanc = elPrestador.Element(XName.Get("Ixvinia_MotivoCancelamento", xmlns));

      // The state maps Normal to N and Cancelado to C; a missing element or any other text,
      // including a different letter case, keeps the default H.
      string estadoDoc = "H";
      if (elEstadoRPS != null)
      {
        switch (elEstadoRPS.Value)
        {
          case "Normal":
            estadoDoc = "N";
            break;
          case "Cancelado":
            estadoDoc = "C";
            break;
        }
      }
      StringBuilder xmlPrestador = new StringBuilder();
      xmlPrestador.AppendLine("<Prestador>");
      xmlPrestador.AppendLine("<prestador_nome>" + _emitente.RazaoSocial.ToUpper() + "</prestador_nome>");
      xmlPrestador.AppendLine("<prestador_razao>" + _emitente.RazaoSocial.ToUpper() + "</prestador_razao>");
      xmlPrestador.AppendLine("<prestador_cnpjcpf>" + _emitente.CNPJ + "</prestador_cnpjcpf>");
      xmlPrestador.AppendLine("<prestador_inscrmunicipal>" + _emitente.InscricaoMunicipal + "</prestador_inscrmunicipal>");
      // Both the address and the street element come from Ixvinia_Logradouro.
      xmlPrestador.AppendLine("<prestador_endereco>" + elLogradouro?.Value + "</prestador_endereco>");
      xmlPrestador.AppendLine("<prestador_logradouro>" + elLogradouro?.Value + "</prestador_logradouro>");
      xmlPrestador.AppendLine("<prestador_numero>" + elNumero?.Value + "</prestador_numero>");
      xmlPrestador.AppendLine("<prestador_complemento>" + elComplemento?.Value + "</prestador_complemento>");
      xmlPrestador.AppendLine("<prestador_bairro>" + elBairro?.Value + "</prestador_bairro>");
      xmlPrestador.AppendLine("<prestador_cep>" + elCep?.Value + "</prestador_cep>");
      xmlPrestador.AppendLine("<codigo_municipio_prestador>" + elCodMunicipio?.Value + "</codigo_municipio_prestador>");
      xmlPrestador.AppendLine("<prestador_municipio>" + elCidade?.Value + "</prestador_municipio>");
      xmlPrestador.AppendLine("<prestador_uf>" + elUf?.Value + "</prestador_uf>");
      xmlPrestador.AppendLine("<prestador_email>" + elEmail?.Value + "</prestador_email>");
      xmlPrestador.AppendLine("<estado_documento>" + estadoDoc + "</estado_documento>");
      // The reason tag is written only for state C; if Ixvinia_MotivoCancelamento is missing the
      // tag is still written, but empty.
      if(estadoDoc.Equals("C"))
        xmlPrestador.AppendLine("<motivo_cancelamento>" + elMotivoCanc?.Value + "</motivo_cancelamento>");
      xmlPrestador.AppendLine("</Prestador>");
      return xmlPrestador.ToString();
    }

    /// <summary>
    /// No element is required here: a missing CodigoTributacaoMunicipio, description, Valores or
    /// Aliquota just leaves the matching tag empty.
    /// </summary>
    private string ObterDadosServicos(XElement elServico)
    {
      XElement elCodigoTributacaoMunicipio = elServico.Element(XName.Get("CodigoTributacaoMunicipio", xmlns));
      XElement elIxviniaDescricaoServico = elServico.Element(XName.Get("Ixvinia_DescricaoServico", xmlns));
      XElement elValores = elServico.Element(XName.Get("Valores", xmlns));
      XElement elAliquota = elValores?.Element(XName.Get("Aliquota", xmlns));
      StringBuilder xmlServico = new StringBuilder();
      xmlServico.AppendLine("<Servicos>");
      xmlServico.AppendLine("<codigo_atividade>" + elCodigoTributacaoMunicipio?.Value + "</codigo_atividade>");
      xmlServico.AppendLine("<desc_servico>" + elIxviniaDescricaoServico?.Value + "</desc_servico>");
      xmlServico.AppendLine("<valor_aliquota>" + elAliquota?.Value + "</valor_aliquota>");
      xmlServico.AppendLine("</Servicos>");
      return xmlServico.ToString();
    }

    /// <summary>
    /// Serializes the value's string form as a JSON string literal and cuts off the surrounding
    /// quotes, giving escaped content ready to sit between the quotes CancelarNFse writes. For the
    /// value ab"c the serializer returns "ab\"c" and the result is ab\"c; null becomes an empty
    /// string through Convert.ToString.
    /// </summary>
    private static string TextoJson(object valor)
    {
      string serializado = new JavaScriptSerializer().Serialize(Convert.ToString(valor));
      return serializado.Substring(1, serializado.Length - 2);
    }

    /// <summary>
    /// Expects a JSON object at the top level; malformed text or a top-level array makes
    /// Deserialize throw. Nested values come back as the serializer's usual types, such as bool for
    /// true and Dictionary&lt;string, object&gt; for objects.
    /// </summary>
    private Dictionary<string, object> ObterObjetoJSON(string responseData)
    {
      var sr = new JavaScriptSerializer();
      var jsonInfo = sr.Deserialize<Dictionary<string, object>>(responseData);
      return jsonInfo;
    }

    #endregion Funcoes Privadas

  }
}
