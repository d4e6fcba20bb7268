/*
 * Converts a standard NFSe lot XML into the XML text a specific municipal system expects, building
 * the output by string concatenation rather than through an XML writer.
 * TransformarXmlLotePadraoEmXmlEspecifico and TransformarXmlGerarNFSePadraoEmXmlEspecifico choose
 * a converter from _emitente.TipoSistema and _emitente.VersaoNfse. The Simpliss builders turn
 * pieces of the source document, read in the xmlnsHost namespace, into Servico, Prestador, Tomador
 * and OrgaoGerador fragments. The webiss_cep path builds a whole GerarNfseEnvio document for the
 * first RPS of the lot. State shared through the class includes _emitente, _codIbge (filled by
 * SetarCodIbge before MontarOrgaoGerador reads it) and the dataEmissao field written by
 * ObterElementosXmlUnificado.
 */
using MelleVik.Modelo.Entidades;
using System;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;
using System.Xml;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.NFSe.Processador.Abrasf
{
  public partial class ProcessadorLoteNFSeAbrasf : IProcessadorLoteNFSe, IProcessadorWebIss, IProcessadorSimpliss
  {
    /// <summary>
    /// Returns a Servico fragment; elServico must have a Valores child, because elValores is
    /// dereferenced without a null check. Each optional amount is parsed only to decide whether its
    /// tag appears: a missing, unparsable, zero or negative value parses to 0 or less and the tag
    /// is left out. When the tag is written, its text is the escaped original string, not the
    /// parsed number, so "10.50" stays "10.50".
    /// </summary>
    private string MontarServicosSimpliss(XElement elServico, XElement elItensServico)
    {
      StringBuilder sb = new StringBuilder();
      XElement elValores = elServico.Element(XName.Get("Valores", xmlnsHost));

      var codigoTributacaoMunicipio = elServico.Element(XName.Get("CodigoTributacaoMunicipio", xmlnsHost))?.Value;
      var cnae = elServico.Element(XName.Get("CodigoCnae", xmlnsHost))?.Value;
      var regimeTributacao = elServico.Element(XName.Get("MunicipioIncidencia", xmlnsHost))?.Value;

      // TryParse uses the current culture here; a failed parse leaves the out value at 0, which
      // then suppresses the matching tag below.
      decimal.TryParse(elValores.Element(XName.Get("ValorDeducoes", xmlnsHost))?.Value, out decimal vDeducoes);
      decimal.TryParse(elValores.Element(XName.Get("ValorPis", xmlnsHost))?.Value, out decimal vPis);
      decimal.TryParse(elValores.Element(XName.Get("ValorCofins", xmlnsHost))?.Value, out decimal vCofins);
      decimal.TryParse(elValores.Element(XName.Get("ValorInss", xmlnsHost))?.Value, out decimal vInss);
      decimal.TryParse(elValores.Element(XName.Get("ValorIr", xmlnsHost))?.Value, out decimal vIr);
      decimal.TryParse(elValores.Element(XName.Get("ValorCsll", xmlnsHost))?.Value, out decimal vCsll);
      decimal.TryParse(elValores.Element(XName.Get("ValorIss", xmlnsHost))?.Value, out decimal vIss);
      // ValorIssRetido, BaseCalculo and ValorLiquidoNfse are read from the Servico element under
      // the Ixvinia_ names, not from Valores.
      decimal.TryParse(elServico.Element(XName.Get("Ixvinia_ValorIssRetido", xmlnsHost))?.Value, out decimal ValorIssRetido);
      decimal.TryParse(elValores.Element(XName.Get("OutrasRetencoes", xmlnsHost))?.Value, out decimal vOutrasRetencoes);
      decimal.TryParse(elServico.Element(XName.Get("Ixvinia_BaseCalculo", xmlnsHost))?.Value, out decimal vBaseCalculo);
      decimal.TryParse(elValores.Element(XName.Get("Aliquota", xmlnsHost))?.Value, out decimal vAliquota);
      // Aliquota is parsed twice: vAliquota (current culture) decides whether the tag is written,
      // and vAliquotaInvariante, which accepts only digits and a point, supplies the printed
      // value. For "2.5" the tag becomes <Aliquota>2.50</Aliquota>.
      decimal.TryParse(elValores.Element(XName.Get("Aliquota", xmlnsHost))?.Value, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out decimal vAliquotaInvariante);
      decimal.TryParse(elServico.Element(XName.Get("Ixvinia_ValorLiquidoNfse", xmlnsHost))?.Value, out decimal vLiquidoNfse);
      decimal.TryParse(elValores.Element(XName.Get("DescontoIncondicionado", xmlnsHost))?.Value, out decimal DescontoIncondicionado);
      decimal.TryParse(elValores.Element(XName.Get("DescontoCondicionado", xmlnsHost))?.Value, out decimal descontoCondicionado);

      sb.AppendLine("<Servico>");
      sb.AppendLine("<Valores>");
      // ValorServicos is always written; if the source element is missing, EscaparTextoXml returns
      // null and the concatenation yields an empty <ValorServicos></ValorServicos>.
      sb.AppendLine("<ValorServicos>" + EscaparTextoXml(elValores.Element(XName.Get("ValorServicos", xmlnsHost))?.Value) + "</ValorServicos>");
      if (vDeducoes > 0) sb.AppendLine("<ValorDeducoes>" + EscaparTextoXml(elValores.Element(XName.Get("ValorDeducoes", xmlnsHost))?.Value) + "</ValorDeducoes>");
      if (vPis > 0) sb.AppendLine("<ValorPis>" + EscaparTextoXml(elValores.Element(XName.Get("ValorPis", xmlnsHost))?.Value) + "</ValorPis>");
      if (vCofins > 0) sb.AppendLine("<ValorCofins>" + EscaparTextoXml(elValores.Element(XName.Get("ValorCofins", xmlnsHost))?.Value) + "</ValorCofins>");
      if (vInss > 0) sb.AppendLine("<ValorInss>" + EscaparTextoXml(elValores.Element(XName.Get("ValorInss", xmlnsHost))?.Value) + "</ValorInss>");
      if (vIr > 0) sb.AppendLine("<ValorIr>" + EscaparTextoXml(elValores.Element(XName.Get("ValorIr", xmlnsHost))?.Value) + "</ValorIr>");
      if (vCsll > 0) sb.AppendLine("<ValorCsll>" + EscaparTextoXml(elValores.Element(XName.Get("ValorCsll", xmlnsHost))?.Value) + "</ValorCsll>");
      // IssRetido is always emitted and is read from Servico, not from Valores; an absent source
      // gives an empty element.
      sb.AppendLine("<IssRetido>" + EscaparTextoXml(elServico.Element(XName.Get("IssRetido", xmlnsHost))?.Value) + "</IssRetido>");
      if (ValorIssRetido > 0) sb.AppendLine("<ValorIssRetido>" + EscaparTextoXml(elServico.Element(XName.Get("Ixvinia_ValorIssRetido", xmlnsHost))?.Value) + "</ValorIssRetido>");
      if (vOutrasRetencoes > 0) sb.AppendLine("<OutrasRetencoes>" + EscaparTextoXml(elValores.Element(XName.Get("OutrasRetencoes", xmlnsHost))?.Value) + "</OutrasRetencoes>");
      if (vIss > 0) sb.AppendLine("<ValorIss>" + EscaparTextoXml(elValores.Element(XName.Get("ValorIss", xmlnsHost))?.Value) + "</ValorIss>");
      if (vBaseCalculo > 0) sb.AppendLine("<BaseCalculo>" + EscaparTextoXml(elServico.Element(XName.Get("Ixvinia_BaseCalculo", xmlnsHost))?.Value) + "</BaseCalculo>");
      // This is the only amount that is reformatted: "#0.00" with the invariant culture always
      // prints two decimals and a point separator.
      if (vAliquota > 0) sb.AppendLine("<Aliquota>" + vAliquotaInvariante.ToString("#0.00", System.Globalization.CultureInfo.InvariantCulture) + "</Aliquota>");
      if (vLiquidoNfse > 0) sb.AppendLine("<ValorLiquidoNfse>" + EscaparTextoXml(elServico.Element(XName.Get("Ixvinia_ValorLiquidoNfse", xmlnsHost))?.Value) + "</ValorLiquidoNfse>");
      if (DescontoIncondicionado > 0) sb.AppendLine("<DescontoIncondicionado>" + EscaparTextoXml(elValores.Element(XName.Get("DescontoIncondicionado", xmlnsHost))?.Value) + "</DescontoIncondicionado>");
      if (descontoCondicionado > 0) sb.AppendLine("<DescontoCondicionado>" + EscaparTextoXml(elValores.Element(XName.Get("DescontoCondicionado", xmlnsHost))?.Value) + "</DescontoCondicionado>");
      sb.AppendLine("</Valores>");
      // ItemListaServico, Discriminacao and CodigoMunicipio are always written, empty when absent,
      // while CodigoCnae and CodigoTributacaoMunicipio appear only when they have text.
      sb.AppendLine("<ItemListaServico>" + EscaparTextoXml(elServico.Element(XName.Get("ItemListaServico", xmlnsHost))?.Value) + "</ItemListaServico>");
      if (!string.IsNullOrEmpty(cnae)) sb.AppendLine("<CodigoCnae>" + EscaparTextoXml(cnae) + "</CodigoCnae>");
      if (!string.IsNullOrEmpty(codigoTributacaoMunicipio)) sb.AppendLine("<CodigoTributacaoMunicipio>" + EscaparTextoXml(codigoTributacaoMunicipio) + "</CodigoTributacaoMunicipio>");
      sb.AppendLine("<Discriminacao>" + EscaparTextoXml(elServico.Element(XName.Get("Discriminacao", xmlnsHost))?.Value) + "</Discriminacao>");
      sb.AppendLine("<CodigoMunicipio>" + EscaparTextoXml(elServico.Element(XName.Get("CodigoMunicipio", xmlnsHost))?.Value) + "</CodigoMunicipio>");

      // Every child of elItensServico, whatever its name, becomes one ItensServico block, placed
      // after CodigoMunicipio; no children means no blocks. Absent Ixvinia_ fields give empty
      // tags.
      foreach (XElement el in elItensServico.Elements())
      {
        sb.AppendLine("<ItensServico>");
        sb.AppendLine("<Descricao>" + EscaparTextoXml(el.Element(XName.Get("Ixvinia_Descricao", xmlnsHost))?.Value) + "</Descricao>");
        sb.AppendLine("<Quantidade>" + EscaparTextoXml(el.Element(XName.Get("Ixvinia_Quantidade", xmlnsHost))?.Value) + "</Quantidade>");
        sb.AppendLine("<ValorUnitario>" + EscaparTextoXml(el.Element(XName.Get("Ixvinia_ValorUnitario", xmlnsHost))?.Value) + "</ValorUnitario>");
        sb.AppendLine("</ItensServico>");
      }

      sb.AppendLine("</Servico>");
      return sb.ToString();
    }
    /// <summary>
    /// Builds the Prestador fragment from _emitente instead of the source XML; the CNPJ is written
    /// unescaped, and InscricaoMunicipal is trimmed, so it must not be null.
    /// </summary>
    private string MontarPrestadorSimpliss()
    {
      StringBuilder sb = new StringBuilder();
      sb.AppendLine("<Prestador>");
      sb.AppendLine("<Cnpj>" + _emitente.CNPJ + "</Cnpj>");
      sb.AppendLine("<InscricaoMunicipal>" + _emitente.InscricaoMunicipal.Trim() + "</InscricaoMunicipal>");
      sb.AppendLine("</Prestador>");
      return sb.ToString();
    }
    /// <summary>
    /// Builds the Tomador fragment; IdentificacaoTomador, CpfCnpj and Endereco must all exist,
    /// since they are dereferenced directly. Contato is optional.
    /// </summary>
    private string MontarTomadorSimpliss(XElement elTomador)
    {
      StringBuilder sb = new StringBuilder();
      XElement elIdentificacaoTomador = elTomador.Element(XName.Get("IdentificacaoTomador", xmlnsHost));
      XElement elCpfCnpj = elIdentificacaoTomador.Element(XName.Get("CpfCnpj", xmlnsHost));
      string insMunicipal = elIdentificacaoTomador.Element(XName.Get("InscricaoMunicipal", xmlnsHost))?.Value;
      var insEstadual = elIdentificacaoTomador.Element(XName.Get("Ixvinia_InscricaoEstadual", xmlnsHost))?.Value;
      string cpf = elCpfCnpj.Element(XName.Get("Cpf", xmlnsHost))?.Value;
      string cnpj = elCpfCnpj.Element(XName.Get("Cnpj", xmlnsHost))?.Value;
      XElement elEndereco = elTomador.Element(XName.Get("Endereco", xmlnsHost));
      XElement elContato = elTomador.Element(XName.Get("Contato", xmlnsHost));
      sb.AppendLine("<Tomador>");
      sb.AppendLine("<IdentificacaoTomador>");
      sb.AppendLine("<CpfCnpj>");
      // Exactly one document number is written: Cpf if it has text, otherwise Cnpj, which becomes
      // an empty <Cnpj></Cnpj> when both are missing.
      if (!string.IsNullOrEmpty(cpf)) sb.AppendLine("<Cpf>" + EscaparTextoXml(cpf) + "</Cpf>"); else sb.AppendLine("<Cnpj>" + EscaparTextoXml(cnpj) + "</Cnpj>");
      sb.AppendLine("</CpfCnpj>");
      // The municipal registration is trimmed before escaping; the state registration, read from
      // Ixvinia_InscricaoEstadual, is written as is.
      if (!string.IsNullOrEmpty(insMunicipal)) sb.AppendLine("<InscricaoMunicipal>" + EscaparTextoXml(insMunicipal.Trim()) + "</InscricaoMunicipal>");
      if (!string.IsNullOrEmpty(insEstadual)) sb.AppendLine("<InscricaoEstadual>" + EscaparTextoXml(insEstadual) + "</InscricaoEstadual>");
      sb.AppendLine("</IdentificacaoTomador>");
      sb.AppendLine("<RazaoSocial>" + EscaparTextoXml(elTomador.Element(XName.Get("RazaoSocial", xmlnsHost))?.Value) + "</RazaoSocial>");
      sb.AppendLine("<Endereco>");
      sb.AppendLine("<Endereco>" + EscaparTextoXml(elEndereco.Element(XName.Get("Endereco", xmlnsHost))?.Value) + "</Endereco>");
      sb.AppendLine("<Numero>" + EscaparTextoXml(elEndereco.Element(XName.Get("Numero", xmlnsHost))?.Value) + "</Numero>");
      // Complemento is the only optional address field; the others are written even when empty.
      if (!string.IsNullOrEmpty(elEndereco.Element(XName.Get("Complemento", xmlnsHost))?.Value)) sb.AppendLine("<Complemento>" + EscaparTextoXml(elEndereco.Element(XName.Get("Complemento", xmlnsHost))?.Value) + "</Complemento>");
      sb.AppendLine("<Bairro>" + EscaparTextoXml(elEndereco.Element(XName.Get("Bairro", xmlnsHost))?.Value) + "</Bairro>");
      sb.AppendLine("<CodigoMunicipio>" + EscaparTextoXml(elEndereco.Element(XName.Get("CodigoMunicipio", xmlnsHost))?.Value) + "</CodigoMunicipio>");
      sb.AppendLine("<Uf>" + EscaparTextoXml(elEndereco.Element(XName.Get("Uf", xmlnsHost))?.Value) + "</Uf>");
      sb.AppendLine("<Cep>" + EscaparTextoXml(elEndereco.Element(XName.Get("Cep", xmlnsHost))?.Value) + "</Cep>");
      sb.AppendLine("</Endereco>");
      // Contato is emitted only when the element exists and at least one of Telefone or Email has
      // text, so an empty contact block is never written.
      if (elContato != null)
      {
        string telefone = elContato.Element(XName.Get("Telefone", xmlnsHost))?.Value;
        string email = elContato.Element(XName.Get("Email", xmlnsHost))?.Value;
        if (!string.IsNullOrEmpty(telefone) || !string.IsNullOrEmpty(email))
        {
          sb.AppendLine("<Contato>");
          if (!string.IsNullOrEmpty(telefone)) sb.AppendLine("<Telefone>" + EscaparTextoXml(telefone) + "</Telefone>");
          if (!string.IsNullOrEmpty(email)) sb.AppendLine("<Email>" + EscaparTextoXml(email) + "</Email>");
          sb.AppendLine("</Contato>");
        }
      }
      sb.AppendLine("</Tomador>");
      return sb.ToString();
    }
    /// <summary>
    /// Builds OrgaoGerador from _codIbge and _emitente.Estado, both unescaped; SetarCodIbge must
    /// run first or the municipality code is written empty.
    /// </summary>
    private string MontarOrgaoGerador()
    {
      StringBuilder sb = new StringBuilder();
      sb.AppendLine("<OrgaoGerador>");
      sb.AppendLine("<CodigoMunicipio>" + _codIbge + "</CodigoMunicipio>");
      sb.AppendLine("<Uf>" + _emitente.Estado + "</Uf>");
      sb.AppendLine("</OrgaoGerador>");
      return sb.ToString();
    }
    /// <summary>
    /// Chooses the converter by _emitente.TipoSistema. A system type not listed leaves xml empty,
    /// and a converter that returns null or empty leads to the same result: a
    /// NotImplementedException naming the system type.
    /// </summary>
    public string TransformarXmlLotePadraoEmXmlEspecifico(string xmlPadrao)
    {
      string xml = String.Empty;
      switch (_emitente.TipoSistema)
      {
        case EnumTipoSistema.webiss_cep:
        case EnumTipoSistema.Abrasf202:
        case EnumTipoSistema.Abrasf203:
        case EnumTipoSistema.Abrasf204:
        case EnumTipoSistema.Abaco:
        case EnumTipoSistema.ABRASF:
        case EnumTipoSistema.ABRASFV2:
        case EnumTipoSistema.CDATAV2:
        case EnumTipoSistema.NotaBlu:
          // All Abrasf-style types, including webiss_cep, NotaBlu and CDATAV2, share the WebIss
          // path, which then branches on the schema version.
          xml = ObterXmlWebIssDoXmlPadrao(xmlPadrao);
          break;
        case EnumTipoSistema.IssNet:
        case EnumTipoSistema.pjbank:
          xml = ConvertXmlUnificadoToIssNet(xmlPadrao);
          break;
        case EnumTipoSistema.vevd_abrasf:
          xml = ObterXmlSimplissDoXmlPadrao(xmlPadrao);
          break;
      }
      if (string.IsNullOrEmpty(xml))
        throw new NotImplementedException(string.Format("Sistema {0} não implementado Xml Padrão", _emitente.TipoSistema));
      return xml;
    }
    /// <summary>
    /// Supported only for webiss_cep with a VersaoNfse above NaoDefinido, a comparison that depends
    /// on the order of the enum values; anything else throws NotImplementedException.
    /// </summary>
    public string TransformarXmlGerarNFSePadraoEmXmlEspecifico(string xmlPadrao)
    {
      if (_emitente.TipoSistema == EnumTipoSistema.webiss_cep && _emitente.VersaoNfse > VersaoSchemaNfse.NaoDefinido)
        return ObterXmlGerarNFSeWebIssDoXmlPadrao(xmlPadrao);
      else
        throw new NotImplementedException(string.Format("Método GerarNFSe Padrão {0} não implementado!", _emitente.TipoSistema));
    }
    /// <summary>
    /// Schema v2_02 goes to ObterXmlWebIssV202 and every other version to ObterXmlWebIss.
    /// </summary>
    private string ObterXmlWebIssDoXmlPadrao(string xmlPadrao)
    {
      string xml;
      if (_emitente.VersaoNfse == VersaoSchemaNfse.v2_02)
        xml = ObterXmlWebIssV202(xmlPadrao);
      else
        xml = ObterXmlWebIss(xmlPadrao);
      return xml;
    }
    /// <summary>
    /// Builds a complete GerarNfseEnvio document for the first RPS in ListaRps only. Every required
    /// element is checked, and a missing one raises ApplicationException with the whole input XML
    /// appended to the message.
    /// </summary>
    private string ObterXmlGerarNFSeWebIssDoXmlPadrao(string xmlPadrao)
    {
      var xmlnsRps = "http://www.abrasf.org.br/nfse.xsd";
      var xmlns = "http://www.w3.org./2001/XMLSchema";
      var xmlnsi = "http://www.w3.org/2001/XMLSchema-instance";

      try
      {
        var xml = XDocument.Parse(xmlPadrao);
        var elPadrao = xml.Root;
        if (elPadrao == null)
          throw new ApplicationException("Elemento Raiz inexistente no envio Lote: " + xmlPadrao);
        var elLoteRps = elPadrao.Element(XName.Get("LoteRps", xmlnsHost));
        if (elLoteRps == null)
          throw new ApplicationException("Elemento LoteRps não identificado no XML: " + xmlPadrao);
        var elListaRps = elLoteRps.Element(XName.Get("ListaRps", xmlnsHost));
        if (elListaRps == null)
          throw new ApplicationException("Elemento ListaRps não identificado no XML: " + xmlPadrao);
        var lstEl = elListaRps.Elements();
        if (lstEl == null)
          throw new ApplicationException("Nenhum Elemento InfDeclaracaoPrestacaoServico localizado no XML: " + xmlPadrao);
        // With an empty ListaRps, ElementAt(0) throws ArgumentOutOfRangeException before the null
        // check below is reached.
        var el = lstEl.ElementAt(0);
        if (el == null)
          throw new ApplicationException("Nenhum Elemento Rps localizado no XML: " + xmlPadrao);
        var elRps = el.Element(XName.Get("Rps", xmlnsHost));
        if (elRps == null)
          throw new ApplicationException("Não foi possível identificar o RPS para envio: " + xmlPadrao);
        var elidentifRps = elRps.Element(XName.Get("IdentificacaoRps", xmlnsHost));
        if (elidentifRps == null)
          throw new ApplicationException("Elemento IdentificacaoRps não encontrado: " + xmlPadrao);
        var elPrest = el.Element(XName.Get("Prestador", xmlnsHost));
        if (elPrest == null)
          throw new ApplicationException("Elemento Prestador não localizado no XML: " + xmlPadrao);
        var elTomador = el.Element(XName.Get("TomadorServico", xmlnsHost));
        if (elTomador == null)
          throw new ApplicationException("Elemento TomadorServico não localizado no XML: " + xmlPadrao);
        var elServ = el.Element(XName.Get("Servico", xmlnsHost));
        if (elServ == null)
          throw new ApplicationException("Elemento Servico não localizado no XML: " + xmlPadrao);
        var elValoresServ = elServ.Element(XName.Get("Valores", xmlnsHost));
        if (elValoresServ == null)
          throw new ApplicationException("Elemento Valores não localizado no XML: " + xmlPadrao);
        // IBSCBS is required here, while ConstrucaoCivil is optional and only read when present.
        var elIBSCBS = el.Element(XName.Get("IBSCBS", xmlnsHost)) ?? throw new ApplicationException("Elemento IBSCBS não encontrado: " + xmlPadrao);
        var elConstrCivil = el.Element(XName.Get("ConstrucaoCivil", xmlnsHost));
        // DataEmissao is looked up first in the host namespace and then with no namespace. A
        // missing or unparsable date falls back to DateTime.Now.
        var elDtEmiss = elRps.Element(XName.Get("DataEmissao", xmlnsHost));
        if (elDtEmiss == null)
          elDtEmiss = elRps.Element(XName.Get("DataEmissao"));
        if (!DateTime.TryParse(elDtEmiss?.Value, out DateTime dataEmissao))
          dataEmissao = DateTime.Now;
        StringBuilder sb = new StringBuilder();
        int.TryParse(elLoteRps.Element(XName.Get("NumeroLote", xmlnsHost))?.Value, out int numLote);
        int.TryParse(elidentifRps.Element(XName.Get("Numero", xmlnsHost))?.Value, out int nRps);
        string serieRps = elidentifRps.Element(XName.Get("Serie", xmlnsHost))?.Value;
        int.TryParse(el.Element(XName.Get("RegimeEspecialTributacao", xmlnsHost))?.Value, out int regimeTributacao);
        sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
        // The same three namespace declarations appear on GerarNfseEnvio and on the outer Rps
        // wrapper, so Rps and its children share the default namespace held in xmlnsRps.
        sb.AppendLine("<GerarNfseEnvio xmlns:xsi=\"" + xmlnsi + "\" xmlns:xsd=\"" + xmlns + "\" xmlns=\"" + xmlnsRps + "\">");
        sb.AppendLine("<Rps xmlns:xsi=\"" + xmlnsi + "\" xmlns:xsd=\"" + xmlns + "\" xmlns=\"" + xmlnsRps + "\">");
        // Both Ids use the RPS number left-padded to eight digits: Numero "123" gives Inf00000123
        // and Rps00000123. A non-numeric Numero parses to 0 and gives Inf00000000, while the
        // Numero tag still carries the original text.
        sb.AppendLine("<InfDeclaracaoPrestacaoServico Id=\"Inf" + nRps.ToString().PadLeft(8, '0') + "\">");
        sb.AppendLine("<Rps Id=\"Rps" + nRps.ToString().PadLeft(8, '0') + "\">");
        sb.AppendLine("<IdentificacaoRps>");
        sb.AppendLine("<Numero>" + EscaparTextoXml(elidentifRps.Element(XName.Get("Numero", xmlnsHost))?.Value) + "</Numero>");
        sb.AppendLine("<Serie>" + EscaparTextoXml(elidentifRps.Element(XName.Get("Serie", xmlnsHost))?.Value) + "</Serie>");
        // The RPS type is fixed at 1, whatever the source says.
        sb.AppendLine("<Tipo>1</Tipo>");
        sb.AppendLine("</IdentificacaoRps>");
        // DataEmissao and Competencia both come from the same dataEmissao and are printed
        // date-only as yyyy-MM-dd, so the time of day is dropped.
        sb.AppendLine("<DataEmissao>" + dataEmissao.ToString("yyyy-MM-dd") + "</DataEmissao>");
        sb.AppendLine("<Status>" + EscaparTextoXml(elRps.Element(XName.Get("Status", xmlnsHost))?.Value) + "</Status>");
        sb.AppendLine("</Rps>");
        sb.AppendLine("<Competencia>" + dataEmissao.ToString("yyyy-MM-dd") + "</Competencia>");
        // The fragments are appended in a fixed order (Servico, Prestador, Tomador, then
        // ConstrucaoCivil and the flags), and the output elements keep that order.
        sb.Append(MontarServicosWebIssV202(elServ));
        sb.Append(this.MontarPrestadorWebIssV202(elPrest));
        sb.Append(this.MontarTomadorWebIssV202(elTomador));
        // ConstrucaoCivil is written only if the element exists and CodigoObra or Art has text;
        // each child appears only when it is non-empty.
        if (elConstrCivil != null)
        {
          string codigoObra = elConstrCivil.Element(XName.Get("CodigoObra", xmlnsHost))?.Value;
          string art = elConstrCivil.Element(XName.Get("Art", xmlnsHost))?.Value;
          if (!string.IsNullOrEmpty(codigoObra) || !string.IsNullOrEmpty(art))
          {
            sb.AppendLine("<ConstrucaoCivil>");
            if (!string.IsNullOrEmpty(codigoObra)) sb.AppendLine("<CodigoObra>" + EscaparTextoXml(codigoObra) + "</CodigoObra>");
            if (!string.IsNullOrEmpty(art)) sb.AppendLine("<Art>" + EscaparTextoXml(art) + "</Art>");
            sb.AppendLine("</ConstrucaoCivil>");
          }
        }
        // RegimeEspecialTributacao is optional, whereas OptanteSimplesNacional and IncentivoFiscal
        // are always written, empty when absent.
        if (!string.IsNullOrEmpty(el.Element(XName.Get("RegimeEspecialTributacao", xmlnsHost))?.Value))
          sb.AppendLine("<RegimeEspecialTributacao>" + EscaparTextoXml(el.Element(XName.Get("RegimeEspecialTributacao", xmlnsHost))?.Value) + "</RegimeEspecialTributacao>");
        sb.AppendLine("<OptanteSimplesNacional>" + EscaparTextoXml(el.Element(XName.Get("OptanteSimplesNacional", xmlnsHost))?.Value) + "</OptanteSimplesNacional>");
        sb.AppendLine("<IncentivoFiscal>" + EscaparTextoXml(el.Element(XName.Get("IncentivoFiscal", xmlnsHost))?.Value) + "</IncentivoFiscal>");

        // The IBSCBS block is the last child of InfDeclaracaoPrestacaoServico.
        sb.Append(MontarIBsCbsWebIssV202(elIBSCBS));
        sb.AppendLine("</InfDeclaracaoPrestacaoServico>");
        // This closes the outer Rps wrapper opened with the namespace declarations; the inner Rps
        // with the Id was already closed after Status.
        sb.AppendLine("</Rps>");
        sb.AppendLine("</GerarNfseEnvio>");
        return sb.ToString();
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }
    /// <summary>
    /// Builds the IBSCBS block; the lowercase chain valores/trib/gIBSCBS must exist under the given
    /// element, or the first missing step throws NullReferenceException. finNFSe, indFinal,
    /// indDest, CST and cClassTrib are copied as escaped text and are empty when absent.
    /// </summary>
    private string MontarIBsCbsWebIssV202(XElement elIbsCbs)
    {
      var valores = elIbsCbs.Element(XName.Get("valores", xmlnsHost));
      var trib = valores.Element(XName.Get("trib", xmlnsHost));
      var gIBSCBS = trib.Element(XName.Get("gIBSCBS", xmlnsHost));
      StringBuilder sb = new StringBuilder();
      sb.AppendLine("<IBSCBS>");
      sb.AppendLine("<finNFSe>" + EscaparTextoXml(elIbsCbs.Element(XName.Get("finNFSe", xmlnsHost))?.Value) + "</finNFSe>");
      sb.AppendLine("<indFinal>" + EscaparTextoXml(elIbsCbs.Element(XName.Get("indFinal", xmlnsHost))?.Value) + "</indFinal>");
      // cIndOp is a fixed value written for every document, not read from the source.
      sb.AppendLine("<cIndOp>050101</cIndOp>");
      sb.AppendLine("<indDest>" + EscaparTextoXml(elIbsCbs.Element(XName.Get("indDest", xmlnsHost))?.Value) + "</indDest>");
      sb.AppendLine("<valores>");
      sb.AppendLine("   <trib>");
      sb.AppendLine("      <gIBSCBS>");
      sb.AppendLine("         <CST>" + EscaparTextoXml(gIBSCBS.Element(XName.Get("CST", xmlnsHost))?.Value) + "</CST>");
      sb.AppendLine("         <cClassTrib>" + EscaparTextoXml(gIBSCBS.Element(XName.Get("cClassTrib", xmlnsHost))?.Value) + "</cClassTrib>");
      sb.AppendLine("      </gIBSCBS>");
      sb.AppendLine("   </trib>");
      sb.AppendLine("</valores>");
      sb.AppendLine("</IBSCBS>");
      return sb.ToString();
    }

    /// <summary>
    /// Escapes &amp;, &lt;, &gt;, " and ' as XML entities, so "A&amp;B" becomes "A&amp;amp;B". Null
    /// is returned as null, which concatenation turns into an empty element body.
    /// </summary>
    private static string EscaparTextoXml(string texto)
    {
      return texto == null ? null : System.Security.SecurityElement.Escape(texto);
    }

    /// <summary>
    /// Stores the municipality code that MontarOrgaoGerador later writes into OrgaoGerador.
    /// </summary>
    public void SetarCodIbge(string codIbge)
    {
      this._codIbge = codIbge;
    }
    /// <summary>
    /// Runs the same structural checks as the GerarNfse path on the first RPS of the lot and throws
    /// ApplicationException naming the missing element. The only value it keeps is the emission
    /// date, stored in the dataEmissao field.
    /// </summary>
    private void ObterElementosXmlUnificado(string xmlunificado)
    {
      var xml = XDocument.Parse(xmlunificado);
      var elUnificado = xml.Root ?? throw new ApplicationException("Elemento Raiz inexistente no envio Lote: " + xmlunificado);
      var elLoteRps = elUnificado.Element(XName.Get("LoteRps", xmlnsHost)) ?? throw new ApplicationException("Elemento LoteRps não identificado no XML: " + xmlunificado);
      var elListaRps = elLoteRps.Element(XName.Get("ListaRps", xmlnsHost)) ?? throw new ApplicationException("Elemento ListaRps não identificado no XML: " + xmlunificado);
      var lstEl = elListaRps.Elements() ?? throw new ApplicationException("Nenhum Elemento InfDeclaracaoPrestacaoServico localizado no XML: " + xmlunificado);
      // An empty ListaRps makes ElementAt(0) throw ArgumentOutOfRangeException instead of reaching
      // the ?? branch.
      var el = lstEl.ElementAt(0) ?? throw new ApplicationException("Nenhum Elemento Rps localizado no XML: " + xmlunificado);
      var elRps = el.Element(XName.Get("Rps", xmlnsHost)) ?? throw new ApplicationException("Não foi possível identificar o RPS para envio: " + xmlunificado);
      var elidentifRps = elRps.Element(XName.Get("IdentificacaoRps", xmlnsHost)) ?? throw new ApplicationException("Elemento IdentificacaoRps não encontrado: " + xmlunificado);
      var elPrest = el.Element(XName.Get("Prestador", xmlnsHost)) ?? throw new ApplicationException("Elemento Prestador não localizado no XML: " + xmlunificado);
      var elTomador = el.Element(XName.Get("TomadorServico", xmlnsHost)) ?? throw new ApplicationException("Elemento TomadorServico não localizado no XML: " + xmlunificado);
      var elServ = el.Element(XName.Get("Servico", xmlnsHost)) ?? throw new ApplicationException("Elemento Servico não localizado no XML: " + xmlunificado);
      var elValoresdServ = elServ.Element(XName.Get("Valores", xmlnsHost)) ?? throw new ApplicationException("Elemento Valores não localizado no XML: " + xmlunificado);
      var elConstrCivil = el.Element(XName.Get("ConstrucaoCivil", xmlnsHost));
      // Looks for DataEmissao first in the host namespace and then with no namespace.
      var elDtEmiss = elRps.Element(XName.Get("DataEmissao", xmlnsHost)) ?? elRps.Element(XName.Get("DataEmissao"));
      // Parses straight into the field; on failure it is overwritten with DateTime.Now, so after
      // this call dataEmissao always holds a usable value.
      if (!DateTime.TryParse(elDtEmiss?.Value, out this.dataEmissao))
        this.dataEmissao = DateTime.Now;
    }
  }
}
