  /*
   * Turns a standard RPS submission XML into a request object for the SIAPPA NFS-e generation
   * service, then wraps the submitted XML in a one-note lot. The transform methods read the first
   * RPS and its identification, taker, service and value elements and fill the shared _gerarNFSe
   * field. That field can be read back with ObterGerarNFSe or replaced with SetarNFSeGerar.
   * SetConfiguracao must run before the transform, because the transform reads the emitter's CNPJ.
   * The field must be filled before ObterLote, which takes the RPS number from it when it builds
   * the note.
   */
  using MelleVik.Aplicacao.NFSe.WSSiappaGerarNFSe;
  using MelleVik.Modelo.Entidades;
  using MelleVik.Modelo.Entidades.NFSe;
  using MelleVik.Modelo.Repositorios;
  using System;
  using System.Globalization;
  using System.Linq;
  using System.Security.Cryptography.X509Certificates;
  using System.Xml.Linq;

  namespace MelleVik.Aplicacao.NFSe.Processador.Siappa
  {
  public class ProcessadorLoteSiappa : IProcessadorLoteNFSe, IProcessadorSiappa
  {
    private readonly TipoProcessamento _tipoProcessamento;
    /// <summary>
    /// Created once per processor, so every ObterLote call on the same instance fills and returns
    /// this same LoteNFSe object.
    /// </summary>
    private readonly LoteNFSe _loteAProcessar = new LoteNFSe();
    private string xmlEnvio;
    private Emitente _emitente;
    private X509Certificate2 _certificadoX509;
    private Certificado _certificado;
    private IRepositorioLoteNFSe _repoLoteNFse;
    private WebServiceNFSe _webService;
    /// <summary>
    /// Every element lookup in the transform uses this namespace, so an element with the right
    /// local name in another namespace counts as absent.
    /// </summary>
    private const string xmlnsHost = "http://www.ixvinia.com.br/HostNFe";
    private const string xmlns = "http://www.publica.inf.br";

    private sdt_ws_001_in_gera_nfse_x_pnfse _gerarNFSe;

    public ProcessadorLoteSiappa(TipoProcessamento tipoProcessamento)
    {
      _tipoProcessamento = tipoProcessamento;
    }

    /// <summary>
    /// Copies the configured emitter, certificate and web service onto the lot and keeps the XML as
    /// the text to send. It then builds the lot's single note, so SetConfiguracao and the transform
    /// (or SetarNFSeGerar) must have run first.
    /// </summary>
    public LoteNFSe ObterLote(string xmlLote)
    {
      _loteAProcessar.Emitente = _emitente;
      _loteAProcessar.Certificado = _certificado;
      _loteAProcessar.WebService = _webService;

      xmlEnvio = xmlLote;

      return ProcessarGeracaoNota();
    }


    /// <summary>
    /// Only stores the collaborators, and it does no checking; a null emitter surfaces later as a
    /// failure in the transform or in ObterLote.
    /// </summary>
    public void SetConfiguracao(Emitente emitente, Certificado certificado, X509Certificate2 certificateX509,
      IRepositorioLoteNFSe repoLoteNFse, WebServiceNFSe webService, string xmlAdicional)
    {
      _emitente = emitente;
      _certificado = certificado;
      _certificadoX509 = certificateX509;
      _repoLoteNFse = repoLoteNFse;
      _webService = webService;
    }
    private LoteNFSe ProcessarGeracaoNota()
    {
      ProcessarNotas();

      return _loteAProcessar;
    }

    /// <summary>
    /// Builds one note from the prepared request and the stored XML. Serie is empty and NumeroNota
    /// is 0 because no note number exists before the service answers.
    /// </summary>
    private void ProcessarNotas()
    {
      try
      {
        // The RPS number comes from _gerarNFSe. If neither the transform nor SetarNFSeGerar has
        // run, reading it throws a null reference, which the handler below reports as an invalid
        // XML file.
        var notaLote = new NotaFiscalServico
        {
          NumeroRps = _gerarNFSe.ws_001_in_pnfse_det_seq,
          Serie = string.Empty,
          NotaXml = xmlEnvio,
          Lote = _loteAProcessar,
          NumeroNota = 0,
          IdEmitente = _emitente.Id
        };

        _loteAProcessar.IncluirNotaFiscalServico(notaLote);
        _loteAProcessar.MensagemErro = string.Empty;

        _loteAProcessar.SetXmlLoteGerado(xmlEnvio);
      }
      catch (NullReferenceException)
      {
        // Any null reference met while building the note, including a missing request or emitter,
        // is reported with this fixed invalid-XML message.
        throw new Exception("Arquivo informado não é um xml válido!");
      }
      catch (Exception e)
      {
        // Other failures keep only their message, and the exception type and stack are dropped.
        throw new Exception(e.Message);
      }
    }

    /// <summary>
    /// Walks a fixed element path and throws an ApplicationException naming the first missing
    /// element. On success it leaves the filled request in _gerarNFSe and returns the first RPS
    /// element as XML text.
    /// </summary>
    public string TransformarXmlGerarNFSePadraoEmXmlEspecifico(string xmlPadrao)
    {
      try
      {
        var doc = XDocument.Parse(xmlPadrao);

        var rootEl = doc.Root;
        if (rootEl == null) throw new ApplicationException("Elemento Raiz inexistente no envio lote: " + xmlPadrao);

        var ixviniaIndentificacaoEl = rootEl.Element(XName.Get("Ixvinia_Identificacao", xmlnsHost));
        if (ixviniaIndentificacaoEl == null) throw new ApplicationException("Elemento Ixvinia_Identificacao não encontrado: " + xmlPadrao);

        var enviarLoteRpsEl = rootEl.Element(XName.Get("EnviarLoteRpsEnvio", xmlnsHost));
        if (enviarLoteRpsEl == null) throw new ApplicationException("Elemento EnviarLoteRpsEnvio não encontrado: " + xmlPadrao);

        var loteEl = enviarLoteRpsEl.Element(XName.Get("LoteRps", xmlnsHost));
        if (loteEl == null) throw new ApplicationException("Elemento LoteRps não encontrado: " + xmlPadrao);
        var listaRpsEl = loteEl.Element(XName.Get("ListaRps", xmlnsHost));
        if (listaRpsEl == null) throw new ApplicationException("Elemento ListaRps não encontrado: " + xmlPadrao);
        var rpsList = listaRpsEl.Elements();
        if (rpsList == null) throw new ApplicationException("Não foi possível determinar Relação de Rps: " + xmlPadrao);

        // Only the first child of ListaRps is used, and any further RPS entries are ignored. An
        // empty list makes ElementAt throw, and the outer handler rewraps that.
        var rpsEl = rpsList.ElementAt(0);
        if (rpsEl == null) throw new ApplicationException("Não foi possível determinar o RPS para envio: " + xmlPadrao);
        var infDeclaracaoPrestacaoServicoEl = rpsEl.Element(XName.Get("Rps", xmlnsHost));
        if (infDeclaracaoPrestacaoServicoEl == null) throw new ApplicationException("Elemento Rps não encontrado: " + xmlPadrao);
        var rpsInfoEl = infDeclaracaoPrestacaoServicoEl.Element(XName.Get("IdentificacaoRps", xmlnsHost));
        if (rpsInfoEl == null) throw new ApplicationException("Elemento IdentificacaoRps não encontrado: " + xmlPadrao);

        // TOMADOR
        var tomadorServicoEl = rpsEl.Element(XName.Get("TomadorServico", xmlnsHost));
        if (tomadorServicoEl == null) throw new ApplicationException("Elemento TomadorServico não encontrado: " + xmlPadrao);
        var identificacaoTomadorEl = tomadorServicoEl.Element(XName.Get("IdentificacaoTomador", xmlnsHost));
        if (identificacaoTomadorEl == null) throw new ApplicationException("Elemento IdentificacaoTomador não encontrado: " + xmlPadrao);
        var cpfCnpjEl = identificacaoTomadorEl.Element(XName.Get("CpfCnpj", xmlnsHost));
        var cpfCnpj = string.Empty;
        var natOperacao = string.Empty;
        // The taker's nature follows which document is present: a Cpf element gives "F" with its
        // value, and otherwise the Cnpj value is used with "J".
        if (cpfCnpjEl.Element(XName.Get("Cpf", xmlnsHost)) != null)
        {
          cpfCnpj = cpfCnpjEl.Element(XName.Get("Cpf", xmlnsHost))?.Value;
          natOperacao = "F";
        }
        else
        {
          cpfCnpj = cpfCnpjEl.Element(XName.Get("Cnpj", xmlnsHost))?.Value;
          natOperacao = "J";
        }
        var contatoEl = tomadorServicoEl.Element(XName.Get("Contato", xmlnsHost));
        var enviarMail = false;
        var email = string.Empty;
        // Email sending is switched on only by a non-empty EMail inside Contato; a missing Contato
        // or an empty address gives "N".
        if (contatoEl != null)
        {
          email = contatoEl.Element(XName.Get("EMail", xmlnsHost))?.Value;
          enviarMail = !string.IsNullOrEmpty(email);
        }

        var enderecoEl = tomadorServicoEl.Element(XName.Get("Endereco", xmlnsHost));

        // SERVIÇO
        var serviceEl = rpsEl.Element(XName.Get("Servico", xmlnsHost));
        if (serviceEl == null) throw new ApplicationException("Elemento Servico não encontrado: " + xmlPadrao);

        var valoresEl = serviceEl.Element(XName.Get("Valores", xmlnsHost));
        if (valoresEl == null) throw new ApplicationException("Elemento Valores não encontrado: " + xmlPadrao);

        // A missing or non-numeric value leaves the number at 0; a Serie of "A", for example, is
        // sent as block 0.
        int.TryParse(ixviniaIndentificacaoEl.Element(XName.Get("Ixvinia_UsuarioAcesso", xmlnsHost))?.Value, out var selloAuxXML);
        int.TryParse(rpsInfoEl.Element(XName.Get("Serie", xmlnsHost))?.Value, out var serieAuxXML);
        int.TryParse(rpsInfoEl.Element(XName.Get("Numero", xmlnsHost))?.Value, out var numeroAuxXML);
        var ambienteEl = ixviniaIndentificacaoEl.Element(XName.Get("Ixvinia_Ambiente", xmlnsHost));
        var ambiente = TipoAmbiente.Homologacao;
        // The environment name is matched case-insensitively, so "producao" and "Producao" both
        // select Producao. An unknown name makes Enum.Parse throw, which the outer handler
        // rewraps. With no environment element the value stays Homologacao.
        if (ambienteEl != null) ambiente = (TipoAmbiente)Enum.Parse(typeof(TipoAmbiente), ambienteEl.Value, true);

        // The execution option is "D" only for Producao and "T" for every other environment,
        // including the Homologacao default.
        _gerarNFSe = new sdt_ws_001_in_gera_nfse_x_pnfse()
        {
          ws_001_in_prest_insc_seq = selloAuxXML,
          ws_001_in_prest_cnpj = _emitente.CNPJ,
          ws_001_in_pnfse_senha = ixviniaIndentificacaoEl.Element(XName.Get("Ixvinia_SenhaAcesso", xmlnsHost))?.Value,
          ws_001_in_pnfse_bloco_seq = serieAuxXML,
          ws_001_in_pnfse_det_seq = numeroAuxXML,
          ws_001_in_pnfse_det_cod_val = ixviniaIndentificacaoEl.Element(XName.Get("Ixvinia_CodigoVerificacao", xmlnsHost))?.Value,
          ws_001_in_nfse_opcao_envio_e_mail = enviarMail ? "S" : "N",
          ws_001_in_opcao_execucao = ambiente == TipoAmbiente.Producao ? "D" : "T",
          ws_001_in_tom_nat = natOperacao,
          ws_001_in_tom_cpf_cnpj = cpfCnpj,
          ws_001_in_tom_nome_rso = tomadorServicoEl.Element(XName.Get("RazaoSocial", xmlnsHost))?.Value
        };
        // Address fields and the taker email are filled only when Endereco exists, so with no
        // address the email is not sent in the request even when the email flag is "S".
        if (enderecoEl != null)
        {
          _gerarNFSe.ws_001_in_tom_end_log_tip = enderecoEl.Element(XName.Get("Ixvinia_TipoLogradouro", xmlnsHost))?.Value;
          _gerarNFSe.ws_001_in_tom_end_log_des = enderecoEl.Element(XName.Get("Endereco", xmlnsHost))?.Value;
          _gerarNFSe.ws_001_in_tom_end_nro = enderecoEl.Element(XName.Get("Numero", xmlnsHost))?.Value;
          _gerarNFSe.ws_001_in_tom_end_compl = enderecoEl.Element(XName.Get("Complemento", xmlnsHost))?.Value;
          _gerarNFSe.ws_001_in_tom_end_bairro = enderecoEl.Element(XName.Get("Bairro", xmlnsHost))?.Value;
          _gerarNFSe.ws_001_in_tom_end_cidade = enderecoEl.Element(XName.Get("Ixvinia_Cidade", xmlnsHost))?.Value;
          _gerarNFSe.ws_001_in_tom_end_uf = enderecoEl.Element(XName.Get("Uf", xmlnsHost))?.Value;
          _gerarNFSe.ws_001_in_tom_end_cep = enderecoEl.Element(XName.Get("Cep", xmlnsHost))?.Value;
          if (enviarMail)
          {
            _gerarNFSe.ws_001_in_tom_e_mail = email;
          }
        }
        if (serviceEl != null)
        {
          var issRetido = serviceEl.Element(XName.Get("IssRetido", xmlnsHost))?.Value;
          // ItemListaServico is parsed as an integer: "0107" becomes 107, while "01.07" fails and
          // leaves 0.
          short.TryParse(serviceEl.Element(XName.Get("ItemListaServico", xmlnsHost)).Value, out var itemListaServico);
          // Values are parsed with the invariant culture, so "1500.50" gives 1500.50; a missing or
          // unparsable value becomes 0, and both are sent as double.
          decimal.TryParse(valoresEl.Element(XName.Get("ValorServicos", xmlnsHost))?.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out var valorBruto);
          decimal.TryParse(valoresEl.Element(XName.Get("ValorDeducoes", xmlnsHost))?.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out var valorDeducoes);
          _gerarNFSe.ws_001_in_nfse_cod_atividade = itemListaServico;
          _gerarNFSe.ws_001_in_nfse_desc_resumida = serviceEl.Element(XName.Get("Ixvinia_DescricaoResumida", xmlnsHost))?.Value;
          _gerarNFSe.ws_001_in_nfse_desc_detalhada = serviceEl.Element(XName.Get("Discriminacao", xmlnsHost))?.Value;
          _gerarNFSe.ws_001_in_nfse_valor_bruto = (double)valorBruto;
          _gerarNFSe.ws_001_in_nfse_valor_deducoes = (double)valorDeducoes;

          // Only IssRetido 1 means withheld. Any other value (missing, empty, 2 for not
          // withheld) sends no withholding location.
          if (issRetido != "1")
          {
            _gerarNFSe.ws_001_in_nfse_local_retencao = string.Empty;
          }
          else
          {
            var codMunicipio = serviceEl.Element(XName.Get("CodigoMunicipio", xmlnsHost))?.Value;
            var municipioIncidencia = serviceEl.Element(XName.Get("MunicipioIncidencia", xmlnsHost))?.Value;

            // A withheld tax goes to the local-retention flag. When the incidence municipality
            // matches the service municipality (both 100), the flag is "N" and the rate is sent.
            // When they differ (100 and 200), the flag is "S" and no rate is set.
            if (municipioIncidencia.Equals(codMunicipio))
            {
              // An Aliquota of "0.05" is sent as 0.05 with no scaling; a missing value is sent as
              // 0.
              Double.TryParse(valoresEl.Element(XName.Get("Aliquota", xmlnsHost))?.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var aliq);
              _gerarNFSe.ws_001_in_nfse_local_retencao = "N";
              _gerarNFSe.ws_001_in_nfse_aliquota_aplicada = aliq;
            }
            else
            {
              _gerarNFSe.ws_001_in_nfse_local_retencao = "S";
            }
          }
        }

        // The returned text is only the first ListaRps child as XML, while the service fields live
        // in _gerarNFSe.
        return rpsEl.ToString();
      }
      catch (Exception e)
      {
        // Every failure is rethrown with its message, and the original
        // exception is not attached.
        throw new ApplicationException("Erro ao montar XML padrão SIAPPA de Gerar NFSe: " + e.Message);
      }
    }

    /// <summary>
    /// Lot requests take the same path as single-note generation, so the two methods give the same
    /// result and leave the same state.
    /// </summary>
    public string TransformarXmlLotePadraoEmXmlEspecifico(string xmlPadrao)
    {
      return TransformarXmlGerarNFSePadraoEmXmlEspecifico(xmlPadrao);
    }

    public sdt_ws_001_in_gera_nfse_x_pnfse ObterGerarNFSe()
    {
      return _gerarNFSe;
    }
    /// <summary>
    /// Replaces whatever the transform built, and ObterLote then takes its RPS number from the
    /// object supplied here.
    /// </summary>
    public void SetarNFSeGerar(sdt_ws_001_in_gera_nfse_x_pnfse _nfseGerar)
    {
      _gerarNFSe = _nfseGerar;
    }
  }
  }
