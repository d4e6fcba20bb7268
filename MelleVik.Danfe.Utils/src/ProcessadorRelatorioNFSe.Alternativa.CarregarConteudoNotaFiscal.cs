/*
 * Fills the typed dataset dsNFSeDanfe with one row per table for a single NFSe, reading mostly
 * from the flat XML element e.elNotaFiscal, plus some fields from e.elIxviniaIdentificacao,
 * e.elDadosPrestador and e.rootUnificado. Every method follows the same pattern: create a new row,
 * set IdNotaFiscal from s.idNotaFiscal as the common key, map the XML fields through TratarCampo,
 * Formatar or TratarTelefone, then add the row. Class state is shared across the methods:
 * UmEmitente supplies fallback data, the logo and the layout setting, while tipoPagina,
 * textoAsterisco, CodigoTomador, DescricaoTributacao and LocalPrestacao come from elsewhere in the
 * class. The FS_GO_Goiania layout changes several fields. Each call appends a row, so calling a
 * method twice for the same note adds a duplicate row.
 */
using System;
using System.Xml.Linq;
using CrystalDecisions.CrystalReports.Engine;
using MelleVik.Modelo;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.ParserXml;
using MelleVik.Modelo.Tools;
using MelleVik.Modelo.Validacao;
using System.Runtime.InteropServices;

namespace MelleVik.Danfe.Utils
{
  /// <summary>
  /// Implementa os métodos necessários para imprimir as NFSe!
  /// </summary>
  public partial class ProcessadorRelatorioNFSe : IDisposable
  {
    /// <summary>
    /// Adds one NotaFiscal row and one IdentificacaoNF row. pagina defaults to 1 when the caller
    /// omits it, and TotalPaginas is left empty here.
    /// </summary>
    private void PreencherIdentificacao([Optional, DefaultParameterValue(1)] int pagina, ref CarregarConteudoNotaFiscalEventArgs e, ref CarregadaConteudoNotaFiscalEventArgs s)
    {
      var linhaNotaFiscal = dsNFSeDanfe.NotaFiscal.NewNotaFiscalRow();
      linhaNotaFiscal.IdNotaFiscal = s.idNotaFiscal.ToString();
      linhaNotaFiscal.TotalPaginas = string.Empty;
      linhaNotaFiscal.Pagina = pagina.ToString();
      dsNFSeDanfe.NotaFiscal.AddNotaFiscalRow(linhaNotaFiscal);

      var linhaIdentificacao = dsNFSeDanfe.IdentificacaoNF.NewIdentificacaoNFRow();
      linhaIdentificacao.IdNotaFiscal = s.idNotaFiscal.ToString();

      // numero_nf is checked for null before Formatar is called, so a missing element yields an
      // empty number.
      var numero_nf = e.elNotaFiscal.Element("numero_nf");
      if(numero_nf != null)
        linhaIdentificacao.Numero = Formatar(numero_nf.Value, "#########");
      else
        linhaIdentificacao.Numero = string.Empty;
      linhaIdentificacao.CodigoVerificacao = TratarCampo(e.elNotaFiscal.Element("codigo"), (TipoCampo.Texto));

      linhaIdentificacao.DataEmissao = TratarCampo(e.elNotaFiscal.Element("data_emissao"), (TipoCampo.Data), "dd/MM/yyyy");

      linhaIdentificacao.RegimeEspecialTributacao = TratarCampo(e.elNotaFiscal.Element("regime"), TipoCampo.Texto);
      // A regime value of exactly "S" marks the note as Simples Nacional ("1"); any other value,
      // including an empty one, gives "2".
      if(linhaIdentificacao.RegimeEspecialTributacao.Equals("S"))
        linhaIdentificacao.OptanteSimplesNacional = "1"; //sim
      else
        linhaIdentificacao.OptanteSimplesNacional = "2"; //não
      // Incentivador cultural is not read from the XML; it is always "2".
      linhaIdentificacao.IncentivadorCultural = "2"; //não

      linhaIdentificacao.NumeroRps = TratarCampo(e.elNotaFiscal.Element("rps"), (TipoCampo.NumeroInteiro));

      linhaIdentificacao.Serie = TratarCampo(e.elNotaFiscal.Element("serie"), TipoCampo.Texto);

      linhaIdentificacao.SerieRPS = TratarCampo(e.elNotaFiscal.Element("serie_rps"), TipoCampo.Texto);

      linhaIdentificacao.Tipo = "1"; //Normal
      linhaIdentificacao.NaturezaOperacao = string.Empty;
      // Competencia is read from the same data_emissao element and format as DataEmissao, so both
      // show the same date.
      linhaIdentificacao.Competencia = TratarCampo(e.elNotaFiscal.Element("data_emissao"), (TipoCampo.Data), "dd/MM/yyyy");
      // Only the Goiania layout fills OutrasInformacoes, using the namespaced
      // Ixvinia_DadosAdicionais element under the unified root. Literal backslash-n sequences are
      // removed and the result is trimmed. For other layouts the column is never set.
      if(UmEmitente.ConfigDanfse != null && UmEmitente.ConfigDanfse.TipoLayoutNFSe == TipoLayoutDanfse.FS_GO_Goiania)
        linhaIdentificacao.OutrasInformacoes = TratarCampo(e.rootUnificado.Element(XName.Get("Ixvinia_DadosAdicionais", xmlnsHost)), TipoCampo.Texto).Replace("\\n", "").Trim();
      dsNFSeDanfe.IdentificacaoNF.AddIdentificacaoNFRow(linhaIdentificacao);
    }

    /// <summary>
    /// Adds the provider (Prestador) row. Fields absent from the note fall back to UmEmitente, and
    /// the CNPJ and logo always come from UmEmitente.
    /// </summary>
    private void PreencherPrestador(ref CarregarConteudoNotaFiscalEventArgs e, ref CarregadaConteudoNotaFiscalEventArgs s)
    {
      var telefone = string.Empty;
      // Despite its name, telefoneDanfse holds the cidade_prestador text. Further down it becomes
      // CodMunicipio in upper case.
      var telefoneDanfse = TratarCampo(e.elNotaFiscal.Element("cidade_prestador"), TipoCampo.Texto);
      // The phone number comes from elDadosPrestador only when that element exists; otherwise it
      // stays empty before TratarTelefone formats it.
      if(e.elDadosPrestador != null)
        telefone = TratarCampo(e.elDadosPrestador.Element(XName.Get("Ixvinia_Telefone", xmlnsHost)), TipoCampo.Texto);

      #region Montar a linha do prestador
      // tomadorIcms holds the provider's im_prestador value. When it is non-empty it takes
      // priority over UmEmitente.InscricaoMunicipal.
      var tomadorIcms = TratarCampo(e.elNotaFiscal.Element("im_prestador"), TipoCampo.Texto);
      var linhaPrestador = dsNFSeDanfe.Prestador.NewPrestadorRow();
      linhaPrestador.IdNotaFiscal = s.idNotaFiscal.ToString();
      linhaPrestador.Imagem = UmEmitente.Logotipo;
      linhaPrestador.RazaoSocial = TratarCampo(e.elNotaFiscal.Element("razao_social_prestador"), TipoCampo.Texto);
      // An empty razao_social_prestador falls back to the emitter's name. NomeFantasia then copies
      // whichever value was chosen.
      if(string.IsNullOrEmpty(linhaPrestador.RazaoSocial))
      {
        linhaPrestador.RazaoSocial = UmEmitente.RazaoSocial;
      }
      linhaPrestador.NomeFantasia = linhaPrestador.RazaoSocial;
      linhaPrestador.Cnpj = MelleVik.Modelo.Tools.Utils.FormatarCNPJ(UmEmitente.CNPJ);

      if(!string.IsNullOrEmpty(tomadorIcms))
        linhaPrestador.InscricaoMunicipal = tomadorIcms;
      else
        linhaPrestador.InscricaoMunicipal = UmEmitente.InscricaoMunicipal;
      // The Goiania layout keeps street and number in separate columns. Other layouts join them as
      // "street, number", which gives a trailing ", " when the number is empty.
      if(UmEmitente.ConfigDanfse != null && UmEmitente.ConfigDanfse.TipoLayoutNFSe == TipoLayoutDanfse.FS_GO_Goiania)
      {
        linhaPrestador.Endereco = TratarCampo(e.elNotaFiscal.Element("endereco_prestador"), TipoCampo.Texto);
        linhaPrestador.Numero = TratarCampo(e.elNotaFiscal.Element("numero_ende_prestador"), TipoCampo.Texto);
      }
      else
        linhaPrestador.Endereco = TratarCampo(e.elNotaFiscal.Element("endereco_prestador"), TipoCampo.Texto) + ", " + TratarCampo(e.elNotaFiscal.Element("numero_ende_prestador"), TipoCampo.Texto);

      linhaPrestador.Complemento = TratarCampo(e.elNotaFiscal.Element("complemento_ende_prestador"), TipoCampo.Texto);
      linhaPrestador.Bairro = TratarCampo(e.elNotaFiscal.Element("bairro_prestador"), TipoCampo.Texto);
      linhaPrestador.CodMunicipio = telefoneDanfse.ToUpper(); // nome da cidade
      linhaPrestador.Uf = TratarCampo(e.elNotaFiscal.Element("uf_prestador"), TipoCampo.Texto);
      // The null-conditional passes a null string to Formatar when cep_prestador is missing.
      linhaPrestador.Cep = Formatar(e.elNotaFiscal.Element("cep_prestador")?.Value, "##.###-###");
      linhaPrestador.Telefone = TratarTelefone(telefone);
      linhaPrestador.Email = TratarCampo(e.elNotaFiscal.Element("email_prestador"), TipoCampo.Texto);
      dsNFSeDanfe.Prestador.AddPrestadorRow(linhaPrestador);
      #endregion
    }

    /// <summary>
    /// Adds the Tomador row. The CNPJ/CPF format depends on the exterior flag and on the person
    /// type.
    /// </summary>
    private void PreencherTomador(ref CarregarConteudoNotaFiscalEventArgs e, ref CarregadaConteudoNotaFiscalEventArgs s)
    {
      var linhaTomador = dsNFSeDanfe.Tomador.NewTomadorRow();
      linhaTomador.IdNotaFiscal = s.idNotaFiscal.ToString();

      linhaTomador.RazaoSocial = TratarCampo(e.elNotaFiscal.Element("razao_social_destinatario"), TipoCampo.Texto);
      // The CodigoTomador suffix is appended only when a code exists and the emitter's config asks
      // for it, for example "ACME - 123".
      if (!string.IsNullOrEmpty(CodigoTomador) && UmEmitente.ConfigDanfse != null && UmEmitente.ConfigDanfse.ImprimirCodigoTomador)
        linhaTomador.RazaoSocial = linhaTomador.RazaoSocial+" - "+ CodigoTomador;

      var pessoa_util = TratarCampo(e.elNotaFiscal.Element("pessoa_destinatario"), TipoCampo.Texto);
      int exterior_dest;
      // If exterior_dest is missing or not numeric, TryParse leaves 0, so the note is handled as
      // domestic.
      int.TryParse(TratarCampo(e.elNotaFiscal.Element("exterior_dest"), TipoCampo.NumeroInteiro),out exterior_dest);
      // A foreign recipient's document is copied as plain text with no mask, because it need not
      // follow Brazilian CPF/CNPJ rules.
      if (exterior_dest == 1) 
          linhaTomador.CNPJ_CPF = TratarCampo(e.elNotaFiscal.Element("cnpj_cpf_destinatario"), TipoCampo.Texto);
      else
      {
          // Person type "F" is matched case-sensitively. It is passed as an integer with D11, the
          // .NET format that left-pads to 11 digits, and the CPF mask. Any other value goes
          // through FormatarCNPJ.
          if (pessoa_util.Equals("F"))
          {
              linhaTomador.CNPJ_CPF = TratarCampo(e.elNotaFiscal.Element("cnpj_cpf_destinatario"), TipoCampo.NumeroInteiro, "D11", "###.###.###-##");
          }
          else
          {
              var CNPJ_CPF_util = TratarCampo(e.elNotaFiscal.Element("cnpj_cpf_destinatario"), TipoCampo.Texto);
              linhaTomador.CNPJ_CPF =MelleVik.Modelo.Tools.Utils.FormatarCNPJ(CNPJ_CPF_util);
          }
      }
        

      // Same street and number split as in PreencherPrestador: separate columns for Goiania,
      // joined with ", " otherwise.
      if(UmEmitente.ConfigDanfse != null && UmEmitente.ConfigDanfse.TipoLayoutNFSe == TipoLayoutDanfse.FS_GO_Goiania)
      {
        linhaTomador.Endereco = TratarCampo(e.elNotaFiscal.Element("endereco_destinatario"), TipoCampo.Texto);
        linhaTomador.Numero = TratarCampo(e.elNotaFiscal.Element("numero_ende_destinatario"), TipoCampo.Texto);
      }
      else
        linhaTomador.Endereco = TratarCampo(e.elNotaFiscal.Element("endereco_destinatario"), TipoCampo.Texto) + ", " + TratarCampo(e.elNotaFiscal.Element("numero_ende_destinatario"), TipoCampo.Texto);

      linhaTomador.Complemento = TratarCampo(e.elNotaFiscal.Element("complemento_ende_destinatario"), TipoCampo.Texto);
      linhaTomador.Bairro = TratarCampo(e.elNotaFiscal.Element("bairro_destinatario"), TipoCampo.Texto);
      linhaTomador.CodMunicipio = TratarCampo(e.elNotaFiscal.Element("cidade_destinatario"), TipoCampo.Texto);// nome da cidade
      linhaTomador.Uf = TratarCampo(e.elNotaFiscal.Element("uf_destinatario"), TipoCampo.Texto);
      linhaTomador.Cep = Formatar(e.elNotaFiscal.Element("cep_destinatario")?.Value, "##.###-###");
      linhaTomador.Telefone = TratarTelefone(TratarCampo(e.elNotaFiscal.Element("fone_destinatario"), TipoCampo.Texto));
      linhaTomador.Email = TratarCampo(e.elNotaFiscal.Element("email_destinatario"), TipoCampo.Texto);

      dsNFSeDanfe.Tomador.AddTomadorRow(linhaTomador);
    }

    /// <summary>
    /// Adds the Servico row. IdServico reuses the note id, so each note has exactly one service row
    /// here.
    /// </summary>
    private void PreencherServico(ref CarregarConteudoNotaFiscalEventArgs e, ref CarregadaConteudoNotaFiscalEventArgs s)
    {
      var linhaServico = dsNFSeDanfe.Servico.NewServicoRow();
      linhaServico.IdNotaFiscal = s.idNotaFiscal.ToString();
      linhaServico.IdServico = s.idNotaFiscal.ToString();
      linhaServico.ItemListaServico = TratarCampo(e.elNotaFiscal.Element("id_codigo_servico"), TipoCampo.Texto);

      // DescriminacaoValores is filled only for the Goiania layout, with literal backslash-n
      // sequences removed. Other layouts leave it unset.
      if(UmEmitente.ConfigDanfse != null && UmEmitente.ConfigDanfse.TipoLayoutNFSe == TipoLayoutDanfse.FS_GO_Goiania)
        linhaServico.DescriminacaoValores = TratarCampo(e.elNotaFiscal.Element("descricao"), TipoCampo.Texto).Replace("\\n", "").Trim();

      // DescricaoTributacao and LocalPrestacao come from class state, not from the note XML.
      linhaServico.DescricaoTributacao = DescricaoTributacao;
      linhaServico.CodigoTributacaoMunicipio = string.Empty;
      linhaServico.CodigoMunicipio = LocalPrestacao;
      dsNFSeDanfe.Servico.AddServicoRow(linhaServico);

    }

    /// <summary>
    /// Adds the Valores row. It parses the federal taxes into decimals for the two totals and
    /// formats the other value columns through TratarCampo with N2.
    /// </summary>
    private void PreencherValores(ref CarregarConteudoNotaFiscalEventArgs e, ref CarregadaConteudoNotaFiscalEventArgs s)
    {
      decimal valor_iss;
      // Dots are turned into commas before parsing, so "12.50" becomes "12,50" and is read under
      // the current culture. A missing element gives a null string, TryParse fails, and the value
      // stays 0.
      decimal.TryParse(e.elNotaFiscal.Element("valor_iss")?.Value.Replace('.', ','), out valor_iss);

      decimal valor_pis;
      decimal.TryParse(e.elNotaFiscal.Element("valor_pis")?.Value.Replace('.', ','), out valor_pis);

      decimal valor_cofins;
      decimal.TryParse(e.elNotaFiscal.Element("valor_cofins")?.Value.Replace('.', ','), out valor_cofins);

      decimal valor_csll;
      decimal.TryParse(e.elNotaFiscal.Element("valor_csll")?.Value.Replace('.', ','), out valor_csll);

      decimal valor_irrf;
      decimal.TryParse(e.elNotaFiscal.Element("valor_irrf")?.Value.Replace('.', ','), out valor_irrf);

      decimal valor_inss;
      decimal.TryParse(e.elNotaFiscal.Element("valor_inss")?.Value.Replace('.', ','), out valor_inss);

      // Example: irrf 10, inss 5 and csll 2 give a withheld federal total of 17. Pis 1.65 plus
      // cofins 7.60 give 9.25 PIS/COFINS due.
      var totalImpostoFedRetidos = valor_irrf + valor_inss + valor_csll;
      var totalPisCofinsDevido = valor_pis + valor_cofins;

      var linhaValores = dsNFSeDanfe.Valores.NewValoresRow();
      linhaValores.IdNotaFiscal = s.idNotaFiscal.ToString();
      linhaValores.IdServico = s.idNotaFiscal.ToString();

      // ISS counts as withheld only when iss_retido is exactly "S". The Goiania layout shows
      // "Sim"/"Não", other layouts show "1"/"2".
      var iss_retido = (TratarCampo(e.elNotaFiscal.Element("iss_retido"), TipoCampo.Texto)).Equals("S");

      if(iss_retido)
        if(UmEmitente.ConfigDanfse != null && UmEmitente.ConfigDanfse.TipoLayoutNFSe == TipoLayoutDanfse.FS_GO_Goiania)
          linhaValores.IssRetido = "Sim"; //sim
        else
          linhaValores.IssRetido = "1"; //sim
      else
      if(UmEmitente.ConfigDanfse != null && UmEmitente.ConfigDanfse.TipoLayoutNFSe == TipoLayoutDanfse.FS_GO_Goiania)
        linhaValores.IssRetido = "Não"; //não
      else
        linhaValores.IssRetido = "2"; //não

      // validaValorIss is formatted once and then shown in either ValorIssRetido or ValorIss,
      // depending on the withholding flag.
      var validaValorIss = TratarCampo(e.elNotaFiscal.Element("valor_iss"), TipoCampo.NumeroValor, "N2");

      //ultima página do relatório
      if(tipoPagina == TipoPagina.Ultima)
      {
        linhaValores.ValorPis = textoAsterisco;
        linhaValores.ValorCofins = textoAsterisco;
        linhaValores.ValorCsll = textoAsterisco;
        linhaValores.ValorInss = textoAsterisco;
        linhaValores.ValorDeducoes = textoAsterisco;
        linhaValores.ValorIr = textoAsterisco;
        linhaValores.ValorIssRetido = textoAsterisco;
        linhaValores.ValorLiquidoNfse = textoAsterisco;
        linhaValores.ValorIss = textoAsterisco;
        linhaValores.ValorServicos = textoAsterisco;
        linhaValores.DescontoCondicionado = textoAsterisco;
        linhaValores.DescontoIncondicionado = textoAsterisco;
        linhaValores.BaseCalculo = textoAsterisco;
        linhaValores.Aliquota = textoAsterisco;
        linhaValores.OutrasRetencoes = textoAsterisco;
        linhaValores.ValorPisDevido = textoAsterisco;
        linhaValores.ValorCofinsDevido = textoAsterisco;
        linhaValores.TotalImpFedRetidos = textoAsterisco;
        linhaValores.TotalPisCofinsDevido = textoAsterisco;
      }
      else
      {
          // The Goiania layout shows valor_nf as the note total and valor_servico as the service
          // value. Other layouts use valor_nf as the service value.
          if(UmEmitente.ConfigDanfse != null && UmEmitente.ConfigDanfse.TipoLayoutNFSe == TipoLayoutDanfse.FS_GO_Goiania)
          {
              linhaValores.ValorTotalNF = TratarCampo(e.elNotaFiscal.Element("valor_nf"), TipoCampo.NumeroValor, "N2");
              linhaValores.ValorServicos = TratarCampo(e.elNotaFiscal.Element("valor_servico"), TipoCampo.NumeroValor, "N2");
          }
          else
              linhaValores.ValorServicos = TratarCampo(e.elNotaFiscal.Element("valor_nf"), TipoCampo.NumeroValor, "N2");

          linhaValores.ValorDeducoes = TratarCampo(e.elNotaFiscal.Element("deducao"), TipoCampo.NumeroValor, "N2");
          linhaValores.ValorPisDevido = TratarCampo(e.elNotaFiscal.Element("valor_pis"), TipoCampo.NumeroValor, "N2");
          linhaValores.ValorCofinsDevido = TratarCampo(e.elNotaFiscal.Element("valor_cofins"), TipoCampo.NumeroValor, "N2");
          linhaValores.ValorCsll = TratarCampo(e.elNotaFiscal.Element("valor_csll"), TipoCampo.NumeroValor, "N2");
          linhaValores.ValorInss = TratarCampo(e.elNotaFiscal.Element("valor_inss"), TipoCampo.NumeroValor, "N2");
          linhaValores.ValorIr = TratarCampo(e.elNotaFiscal.Element("valor_irrf"), TipoCampo.NumeroValor, "N2");
          // The totals use the parsed decimals, not the TratarCampo strings, so a missing element
          // counts as zero in the sum.
          linhaValores.TotalImpFedRetidos = totalImpostoFedRetidos.ToString("N2");
          linhaValores.TotalPisCofinsDevido = totalPisCofinsDevido.ToString("N2");
          // Withheld ISS goes into ValorIssRetido and the other column gets the literal "0.00", or
          // the reverse when it is not withheld.
          if(iss_retido)
          {
              linhaValores.ValorIssRetido = validaValorIss;
              linhaValores.ValorIss = "0.00";
          }
          else
          {
              linhaValores.ValorIssRetido = "0.00";
              linhaValores.ValorIss = validaValorIss;
          }
          // The net value comes from the namespaced Ixvinia_ValorLiquidoNFSe element in
          // elIxviniaIdentificacao, not from elNotaFiscal.
          linhaValores.ValorLiquidoNfse = TratarCampo(e.elIxviniaIdentificacao.Element(XName.Get("Ixvinia_ValorLiquidoNFSe", xmlnsHost)), TipoCampo.NumeroValor, "N2");
          linhaValores.DescontoCondicionado = "0,00";
          linhaValores.DescontoIncondicionado = "0,00";
          // BaseCalculo copies ValorServicos, so it follows the layout choice made above
          // (valor_servico for Goiania, valor_nf otherwise).
          linhaValores.BaseCalculo = linhaValores.ValorServicos;
          linhaValores.Aliquota = TratarCampo(e.elNotaFiscal.Element("aliq_iss"), TipoCampo.NumeroValor, "N2");
          linhaValores.OutrasRetencoes = "0,00";
      }
      dsNFSeDanfe.Valores.AddValoresRow(linhaValores);
    }
    /// <summary>
    /// Adds the IBS/CBS recipient row from the *_cbsibs fields. The structure mirrors
    /// PreencherTomador but masks the CNPJ itself.
    /// </summary>
    private void PreencherDestinatarioIBSCBS(ref CarregarConteudoNotaFiscalEventArgs e, ref CarregadaConteudoNotaFiscalEventArgs s)
    {
        #region Montar a linha do destinatário
        var destinatario = dsNFSeDanfe.DestinatarioIBSCBS.NewDestinatarioIBSCBSRow();
        destinatario.IdNotaFiscal = s.idNotaFiscal.ToString();
        destinatario.RazaoSocial = TratarCampo(e.elNotaFiscal.Element("razao_social_destinatario_cbsibs"), TipoCampo.Texto);
        var pessoa_util = TratarCampo(e.elNotaFiscal.Element("pessoa_destinatario_cbsibs"), TipoCampo.NumeroInteiro);
        // exterior_dest is compared as the string "1". A match copies the document unmasked.
        var exterior_dest = TratarCampo(e.elNotaFiscal.Element("exterior_dest_cbsibs"), TipoCampo.NumeroInteiro);
        if (exterior_dest.Equals("1"))
            destinatario.CNPJCPF = TratarCampo(e.elNotaFiscal.Element("cnpj_cpf_destinatario_cbsibs"), TipoCampo.Texto);
        else
        {
            // "F" is matched here without regard to case. A CPF uses D11 and its mask, and
            // anything else is treated as a CNPJ with D14, for example padded to 14 digits and
            // shown as ##.###.###/####-##.
            if (pessoa_util.Equals("F", StringComparison.OrdinalIgnoreCase))
            {
                destinatario.CNPJCPF = TratarCampo(e.elNotaFiscal.Element("cnpj_cpf_destinatario_cbsibs"), TipoCampo.NumeroInteiro, "D11", "###.###.###-##");
            }
            else
            {
                destinatario.CNPJCPF = TratarCampo(e.elNotaFiscal.Element("cnpj_cpf_destinatario_cbsibs"), TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##");
            }
        }
        destinatario.InscricaoMunicipal = TratarCampo(e.elNotaFiscal.Element("im_destinatario_cbsibs"), (TipoCampo.Texto));

        destinatario.Endereco = TratarCampo(e.elNotaFiscal.Element("endereco_destinatario_cbsibs"), TipoCampo.Texto);
        destinatario.Numero = TratarCampo(e.elNotaFiscal.Element("numero_ende_destinatario_cbsibs"), TipoCampo.Texto);
        destinatario.Complemento = TratarCampo(e.elNotaFiscal.Element("complemento_ende_destinatario_cbsibs"), TipoCampo.Texto);
        destinatario.Bairro = TratarCampo(e.elNotaFiscal.Element("bairro_destinatario_cbsibs"), TipoCampo.Texto);
        // City and UF are concatenated with no separator between them.
        destinatario.Municipio = TratarCampo(e.elNotaFiscal.Element("cidade_destinatario_cbsibs"), TipoCampo.Texto) + TratarCampo(e.elNotaFiscal.Element("uf_destinatario_cbsibs"), TipoCampo.Texto);
        destinatario.CEP = Formatar(e.elNotaFiscal.Element("cep_destinatario_cbsibs")?.Value, "##.###-###");
        destinatario.Telefone = TratarTelefone(TratarCampo(e.elNotaFiscal.Element("fone_destinatario_cbsibs"), TipoCampo.Texto));

        destinatario.Email = TratarCampo(e.elNotaFiscal.Element("email_destinatario_cbsibs"), TipoCampo.Texto);

        dsNFSeDanfe.DestinatarioIBSCBS.AddDestinatarioIBSCBSRow(destinatario);
        #endregion
    }

    /// <summary>
    /// Adds the IBS/CBS tax data row. Codes come from elNotaFiscal and their descriptions from
    /// elIxviniaIdentificacao. Some fields fall back to the namespaced Ixvinia elements when the
    /// note element is absent.
    /// </summary>
    private void PreencherDadosIBSCBS(ref CarregarConteudoNotaFiscalEventArgs e, ref CarregadaConteudoNotaFiscalEventArgs s)
    {
        var dadosCBS = dsNFSeDanfe.DadosIBSCBS.NewDadosIBSCBSRow();
        var consumoPessoal = TratarCampo(e.elNotaFiscal.Element("consumo_pessoal"), (TipoCampo.NumeroInteiro));

        dadosCBS.IdNotaFiscal = s.idNotaFiscal.ToString();
        dadosCBS.CodigoNBS = TratarCampo(e.elNotaFiscal.Element("codigo_nbs"), TipoCampo.Texto);
        dadosCBS.DescricaoNBS = TratarCampo(e.elIxviniaIdentificacao.Element("Ixvinia_Descricao_NBS"), TipoCampo.Texto);
        dadosCBS.CST = TratarCampo(e.elNotaFiscal.Element("cst"), TipoCampo.Texto);
        dadosCBS.DescricaoCST = TratarCampo(e.elIxviniaIdentificacao.Element("Ixvinia_Descricao_CST_RTC"), TipoCampo.Texto);
        // The Ixvinia_CodClassTrib element is used only when c_classtrib is missing entirely. An
        // element that is present but empty still wins.
        if (e.elNotaFiscal.Element("c_classtrib") != null)
            dadosCBS.cClassTrib = TratarCampo(e.elNotaFiscal.Element("c_classtrib"), TipoCampo.Texto);
        else
            dadosCBS.cClassTrib = TratarCampo(e.elIxviniaIdentificacao.Element(XName.Get("Ixvinia_CodClassTrib", xmlnsHost)), TipoCampo.Texto);

        // This lookup uses XName.Get with no namespace, unlike the Ixvinia_CodClassTrib lookup
        // above.
        dadosCBS.DescricaoClassTrib = TratarCampo(e.elIxviniaIdentificacao.Element(XName.Get("Ixvinia_Descricao_CClassTrib")), TipoCampo.Texto);
        dadosCBS.IndOP = TratarCampo(e.elNotaFiscal.Element("ind_op"), TipoCampo.Texto);
        dadosCBS.DescricaoIndOP = TratarCampo(e.elIxviniaIdentificacao.Element("Ixvinia_Descricao_IndOP"), TipoCampo.Texto);
        // Only a consumo_pessoal value of "1" shows "Sim"; any other or empty value shows "Não".
        dadosCBS.ConsumoPessoal = consumoPessoal.Equals("1", StringComparison.InvariantCultureIgnoreCase) ? "Sim" : "Não";
        string vBCIBSCBS;
        // The IBS/CBS base prefers bc_ibs_cbs and falls back to Ixvinia_BaseIBS_CBS only when that
        // element does not exist.
        if (e.elNotaFiscal.Element("bc_ibs_cbs") != null)
            vBCIBSCBS = TratarCampo(e.elNotaFiscal.Element("bc_ibs_cbs"), (TipoCampo.NumeroValor), "N2");
        else
            vBCIBSCBS = TratarCampo(e.elIxviniaIdentificacao.Element(XName.Get("Ixvinia_BaseIBS_CBS", xmlnsHost)), (TipoCampo.NumeroValor), "N2");

        dadosCBS.BaseCalculoIBSCBS = vBCIBSCBS;
        // Each of the state IBS, municipal IBS and CBS groups has a rate, a reduction percentage
        // and a value, all formatted N2.
        dadosCBS.AliqIBSEstadual = TratarCampo(e.elNotaFiscal.Element("aliq_ibs_est"), (TipoCampo.NumeroValor), "N2");
        dadosCBS.PercRedIBSEstadual = TratarCampo(e.elNotaFiscal.Element("reducao_ibs_est"), (TipoCampo.NumeroValor), "N2");
        dadosCBS.ValorIBSEstadual = TratarCampo(e.elNotaFiscal.Element("valor_ibs_est"), (TipoCampo.NumeroValor), "N2");
        dadosCBS.AliqIBSMunicipal = TratarCampo(e.elNotaFiscal.Element("aliq_ibs_mun"), (TipoCampo.NumeroValor), "N2");
        dadosCBS.PercRedIBSMunicipal = TratarCampo(e.elNotaFiscal.Element("reducao_ibs_mun"), (TipoCampo.NumeroValor), "N2");
        dadosCBS.ValorIBSMunicipal = TratarCampo(e.elNotaFiscal.Element("valor_ibs_mun"), (TipoCampo.NumeroValor), "N2");
        dadosCBS.AliqCBS = TratarCampo(e.elNotaFiscal.Element("aliq_cbs"), (TipoCampo.NumeroValor), "N2");
        dadosCBS.PercRedCBS = TratarCampo(e.elNotaFiscal.Element("reducao_cbs"), (TipoCampo.NumeroValor), "N2");
        dadosCBS.ValorCBS = TratarCampo(e.elNotaFiscal.Element("valor_cbs"), (TipoCampo.NumeroValor), "N2");

        dsNFSeDanfe.DadosIBSCBS.AddDadosIBSCBSRow(dadosCBS);
    }
    /// <summary>
    /// Adds the ConstrucaoCivil row for the work site. Every field is read as text, so the CEP is
    /// not masked here, unlike the other CEPs.
    /// </summary>
    private void PreencherConstrucaoCivil(ref CarregarConteudoNotaFiscalEventArgs e, ref CarregadaConteudoNotaFiscalEventArgs s)
    {
        var construcao_civil = dsNFSeDanfe.ConstrucaoCivil.NewConstrucaoCivilRow();
        var cidade_obra = TratarCampo(e.elNotaFiscal.Element("cidade_obra"), (TipoCampo.Texto));
        var uf_obra = TratarCampo(e.elNotaFiscal.Element("uf_obra"), (TipoCampo.Texto));
        construcao_civil.IdNotaFiscal = s.idNotaFiscal.ToString();
        construcao_civil.CodigoObra = TratarCampo(e.elNotaFiscal.Element("cno_obra"), (TipoCampo.Texto));
        construcao_civil.NomeObra = TratarCampo(e.elNotaFiscal.Element("nome_obra"), (TipoCampo.Texto));
        construcao_civil.EnderecoObra = TratarCampo(e.elNotaFiscal.Element("logradouro_obra"), (TipoCampo.Texto));
        construcao_civil.Numero = TratarCampo(e.elNotaFiscal.Element("logradouro_numero_obra"), (TipoCampo.Texto));
        construcao_civil.Complemento = TratarCampo(e.elNotaFiscal.Element("logradouro_complemento_obra"), (TipoCampo.Texto));
        construcao_civil.Bairro = TratarCampo(e.elNotaFiscal.Element("bairro_obra"), (TipoCampo.Texto));
        construcao_civil.CEP = TratarCampo(e.elNotaFiscal.Element("cep_obra"), (TipoCampo.Texto));
        // Builds "city - UF". When both are empty the result is " - ".
        construcao_civil.Municipio = cidade_obra + " - " + uf_obra;
        construcao_civil.InscricaoMobiliaria = TratarCampo(e.elNotaFiscal.Element("insc_imobiliaria_fiscal_obra"), (TipoCampo.Texto));
        dsNFSeDanfe.ConstrucaoCivil.AddConstrucaoCivilRow(construcao_civil);
    }
  }
}
