/*
 * Converts service-invoice XML between a host format and the layouts a municipal web service
 * accepts, and prepares signed lotes for sending. ObterLote stores XML that is already in the
 * target layout and runs ProcessarGeracaoNota. Depending on the processing type and the emitter's
 * schema version, that method reads the RPS or DPS number into a NotaFiscalServico, adds it to the
 * one shared lote, and replaces the lote's XML with a version signed through AssinadorXMLAbrasf.
 * The public Transformar methods instead build the target XML as escaped text from host-namespace
 * input: an Abrasf GerarNfseEnvio, an Abrasf lote, a tbnfd document or the national NFSe 1.01
 * document. Private helpers assemble each one by appending sections in a fixed order.
 * SetConfiguracao must run before any of these because nearly every path reads the emitter, and
 * the environment setter must run before lote conversion for its environment checks to apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Globalization;
using System.Security;
using MelleVik.Aplicacao.NFSe.Schema;

namespace MelleVik.Aplicacao.NFSe.Processador.SilTecnologia
{
  /// <summary>
  /// Each instance keeps one LoteNFSe for its whole life and a processing type fixed at
  /// construction. Configuration arrives through setters, so an instance carries state from one
  /// call to the next, and ObterLote returns the same lote object every time.
  /// </summary>
  public class ProcessadorLoteNFseSilTecnologia : IProcessadorLoteNFSe, IProcessadorSilTecnologia
  {
    /// <summary>
    /// Created once and never replaced. Every ObterLote call fills and returns this same object,
    /// and each parsed nota is handed to its IncluirNotaFiscalServico.
    /// </summary>
    private readonly Modelo.Entidades.NFSe.LoteNFSe _loteAProcessar = new Modelo.Entidades.NFSe.LoteNFSe();
    /// <summary>
    /// Fixed by the constructor. Only the value GerarNFSe selects GerarNota; every other value goes
    /// to ProcessarNotas.
    /// </summary>
    private readonly Modelo.Entidades.TipoProcessamento _tipoProcessamento;
    /// <summary>
    /// Holds the XML given to ObterLote, which the nota builders parse and the signers receive. If
    /// ProcessarGeracaoNota is called directly before ObterLote, this is still null and
    /// XDocument.Parse throws.
    /// </summary>
    private string _xmlEnvio;
    /// <summary>
    /// Read by nearly every path for the schema version, CNPJ, name and municipal registration. If
    /// SetConfiguracao has not run, these reads throw NullReferenceException.
    /// </summary>
    private Modelo.Entidades.Emitente _emitente;
    /// <summary>
    /// The certificate handed to AssinadorXMLAbrasf by all three signing methods.
    /// </summary>
    private X509Certificate2 _certificateX509;
    private Modelo.Entidades.Certificado _certificado;
    private Modelo.Repositorios.IRepositorioLoteNFSe _repoLoteNFse;
    private Modelo.Entidades.NFSe.WebServiceNFSe _webService;
    /// <summary>
    /// Set only by the environment setter; if that setter is never called, this keeps the enum's
    /// default value. Only TransformarXmlLotePadraoEmXmlEspecifico reads it, and there Homologacao
    /// swaps in fixed activity-code and CNPJ literals.
    /// </summary>
    private Modelo.Entidades.TipoAmbiente _tipoAmbiente;
    /// <summary>
    /// Written by ProcessarNotas, GerarNota or ObterNotaFiscal, then added to the lote. It is
    /// overwritten on every call, so it only ever refers to the latest nota.
    /// </summary>
    private Modelo.Entidades.NFSe.NotaFiscalServico nota;
    /// <summary>
    /// Namespace of the host-format input read by the Transformar methods and their helpers.
    /// Lookups with it find nothing in input that uses no namespace, except where a fallback to the
    /// unqualified name is coded.
    /// </summary>
    private const string xmlnsHost = "http://www.ixvinia.com.br/HostNFe";
    /// <summary>
    /// Only ObterNumeroRps looks elements up in this namespace. The GerarNfseEnvio output declares
    /// the same namespace URI as its default.
    /// </summary>
    private const string xmlns = "http://www.abrasf.org.br/nfse.xsd";

    /// <summary>
    /// The processing type cannot change afterwards, so switching between GerarNFSe and lote
    /// processing needs a new instance.
    /// </summary>
    public ProcessadorLoteNFseSilTecnologia(Modelo.Entidades.TipoProcessamento tipoProcessamento)
    {
      _tipoProcessamento = tipoProcessamento;
    }

    /// <summary>
    /// Only stores the environment. It must be called before
    /// TransformarXmlLotePadraoEmXmlEspecifico for the Homologacao substitutions to take effect.
    /// </summary>
    public void SetarDadosSilTecnologia(Modelo.Entidades.TipoAmbiente tipoAmbiente)
    {
      _tipoAmbiente = tipoAmbiente;
    }

    /// <summary>
    /// Copies the configured emitter, certificate record and web service onto the lote, stores the
    /// XML and runs the chosen flow. Because the lote is reused, values from an earlier call stay
    /// on it unless they are overwritten.
    /// </summary>
    public Modelo.Entidades.NFSe.LoteNFSe ObterLote(string xmlLote)
    {
      // The configuration is copied on every call, so a later SetConfiguracao takes effect on the
      // next ObterLote.
      _loteAProcessar.Emitente = _emitente;
      _loteAProcessar.Certificado = _certificado;
      _loteAProcessar.WebService = _webService;
      _xmlEnvio = xmlLote;
      return ProcessarGeracaoNota();

    }

    /// <summary>
    /// Only stores references for later calls and validates nothing. A null argument therefore
    /// fails later, at the first path that dereferences it.
    /// </summary>
    public void SetConfiguracao(Modelo.Entidades.Emitente emitente, Modelo.Entidades.Certificado certificado, X509Certificate2 certificateX509, MelleVik.Modelo.Repositorios.IRepositorioLoteNFSe repoLoteNFse, MelleVik.Modelo.Entidades.NFSe.WebServiceNFSe webService, string xmlAdicional)
    {
      _emitente = emitente;
      _certificado = certificado;
      _certificateX509 = certificateX509;
      _repoLoteNFse = repoLoteNFse;
      _webService = webService;
    }

    /// <summary>
    /// Chooses the flow by processing type and returns the shared lote. Exceptions from either flow
    /// reach the caller because nothing here catches them.
    /// </summary>
    public Modelo.Entidades.NFSe.LoteNFSe ProcessarGeracaoNota()
    {
      if (_tipoProcessamento == Modelo.Entidades.TipoProcessamento.GerarNFSe)
        GerarNota();
      else
        ProcessarNotas();

      return _loteAProcessar;
    }

    /// <summary>
    /// Handles XML that is already in lote form. It walks LoteRps, ListaRps, the first Rps,
    /// InfDeclaracaoPrestacaoServico, the inner Rps and IdentificacaoRps by unqualified names, so
    /// these elements must carry no namespace. A missing step throws NullReferenceException.
    /// </summary>
    private void ProcessarNotas()
    {

      try
      {
        XDocument documento = XDocument.Parse(_xmlEnvio);
        XElement root = documento.Root;
        XElement loteRps = root.Element(XName.Get("LoteRps"));
        XElement listaRps = loteRps.Element(XName.Get("ListaRps"));
        XElement rps = listaRps.Element(XName.Get("Rps"));
        XElement elInfDeclaracao = rps.Element(XName.Get("InfDeclaracaoPrestacaoServico"));
        XElement elRpsDeclaracao = elInfDeclaracao.Element(XName.Get("Rps"));
        XElement elIdentificacaoRps = elRpsDeclaracao.Element(XName.Get("IdentificacaoRps"));
        // Numero may be absent at this step: Convert.ToInt32 on a null string yields 0. A
        // non-numeric value, however, throws FormatException.
        string numeroRps = elIdentificacaoRps.Element(XName.Get("Numero"))?.Value;
        // Unlike GerarNota, this builder also records the emitter Id, which again requires
        // _emitente to be set.
        nota = new Modelo.Entidades.NFSe.NotaFiscalServico
        {
          NumeroRps = Convert.ToInt32(numeroRps),
          Serie = string.Empty,
          NotaXml = _xmlEnvio,
          Lote = _loteAProcessar,
          NumeroNota = 0,
          IdEmitente = _emitente.Id
        };

        _loteAProcessar.IncluirNotaFiscalServico(nota);
        _loteAProcessar.MensagemErro = string.Empty;
        // The unsigned XML is stored first and AssinarRps then replaces it. If signing throws, the
        // exception propagates and the lote keeps the unsigned XML and the added nota.
        _loteAProcessar.SetXmlLoteGerado(_xmlEnvio);

        AssinarRps();

      }
      catch (Exception ex)
      {
        // Rethrows the same exception object, so the caller sees the original type and message.
        throw ex;
      }

    }

    /// <summary>
    /// Signs the lote XML held in _xmlEnvio with the configured certificate, passing LoteRps and
    /// EnviarLoteRpsEnvio as the signer's element names. The signed text becomes the lote's
    /// generated XML.
    /// </summary>
    private void AssinarRps()
    {
      AssinadorXMLAbrasf assinador = new AssinadorXMLAbrasf(_certificateX509, _xmlEnvio);
      string xmlNotaGerada = assinador.AssinarMensagemXml("LoteRps", "EnviarLoteRpsEnvio");
      _loteAProcessar.SetXmlLoteGerado(xmlNotaGerada);


    }

    /// <summary>
    /// Handles generation of a single nota. The emitter's schema version chooses both the parser
    /// (ObterNotaFiscal for national 1.01, ObterNumeroRps otherwise) and the signer (AssinarDps or
    /// AssinarRpsGerarNfse). The two version checks below must stay in agreement.
    /// </summary>
    private void GerarNota()
    {
      try
      {


        // Parsing happens before any branch, so malformed XML throws XmlException before a nota is
        // built.
        XDocument documento = XDocument.Parse(_xmlEnvio);
        XElement root = documento.Root;

        if (_emitente.VersaoNfse == Modelo.Entidades.VersaoSchemaNfse.pnNacionalV101)
        {
          ObterNotaFiscal(root);
        }
        else
        {
          int numeroRps = this.ObterNumeroRps(root);
          nota = new Modelo.Entidades.NFSe.NotaFiscalServico
          {
            NumeroRps = numeroRps,
            Serie = string.Empty,
            NotaXml = _xmlEnvio,
            Lote = _loteAProcessar,
            NumeroNota = 0
          };
        }


        // At this point nota holds the object built by whichever branch ran. It is added before
        // signing, so a failed signature still leaves it in the lote.
        _loteAProcessar.IncluirNotaFiscalServico(nota);
        _loteAProcessar.MensagemErro = string.Empty;
        _loteAProcessar.SetXmlLoteGerado(_xmlEnvio);

        if (_emitente.VersaoNfse == Modelo.Entidades.VersaoSchemaNfse.pnNacionalV101)
        {
          AssinarDps();
        }
        else
        {
          AssinarRpsGerarNfse();
        }
      }
      catch (Exception ex)
      {
        throw ex;
      }


    }
    /// <summary>
    /// Reads the RPS number from a GerarNfseEnvio-shaped document in the Abrasf namespace. A
    /// missing element or Numero is rethrown as ApplicationException, and only the original message
    /// is kept. A present but non-numeric Numero yields 1: '15' gives 15, while 'A1' gives 1.
    /// </summary>
    private int ObterNumeroRps(XElement root)
    {
      // Navega estrutura Abrasf: Rps -> InfDeclaracaoPrestacaoServico -> Rps -> IdentificacaoRps
      try
      {
        XElement xRps = root.Element(XName.Get("Rps", xmlns))
          ?? throw new Exception("Elemento Rps do elemento Raiz não encontrado no xml de envio!");

        XElement xInfDPS = xRps.Element(XName.Get("InfDeclaracaoPrestacaoServico", xmlns))
          ?? throw new Exception("Elemento InfDeclaracaoPrestacaoServico não encontrado no xml de envio");

        XElement xRpsInterno = xInfDPS.Element(XName.Get("Rps", xmlns))
          ?? throw new Exception("Elemento Rps do InfDeclaracaoPrestacao não encontrado no xml de envio");

        XElement xIdentificacaoRps = xRpsInterno.Element(XName.Get("IdentificacaoRps", xmlns))
          ?? throw new Exception("Elemento IdentificacaoRps não encontrado no xml de envio");

        string? sNumRps = xIdentificacaoRps.Element(XName.Get("Numero", xmlns))?.Value;
        if (sNumRps is null)
        {
          throw new Exception("Número do RPS não encontrado no xml de envio");
        }

        // An empty Numero also fails TryParse and becomes 1, the same as any other non-numeric
        // text.
        if (!int.TryParse(sNumRps, out int numeroRps))
          numeroRps = 1;

        return numeroRps;
      }
      catch (Exception ex)
      {
        throw new ApplicationException("Erro ao obter numero do RPS na Geração da Nota: " + ex.Message);
      }
    }
    /// <summary>
    /// Reads national-layout fields using the national namespace held in the local xmlns, which
    /// hides the class constant of the same name. The nota is created first so that NumeroRps and
    /// Serie can be filled in as they are read.
    /// </summary>
    private void ObterNotaFiscal(XElement root)
    {
      try
      {

        string xmlns = "http://www.sped.fazenda.gov.br/nfse";
        nota = new Modelo.Entidades.NFSe.NotaFiscalServico
        {
          NotaXml = _xmlEnvio,
          Lote = _loteAProcessar,
          NumeroNota = 0
        };

        // infNFSe, DPS and infDPS are required. A missing one throws NullReferenceException, which
        // the catch below wraps with the inner exception kept.
        XElement infNfse = root.Element(XName.Get("infNFSe", xmlns));
        XElement dps = infNfse.Element(XName.Get("DPS", xmlns));
        XElement infDps = dps.Element(XName.Get("infDPS", xmlns));
        XElement xnDfSE = infNfse.Element(XName.Get("nDFSe", xmlns));
        XElement xSerie = infDps.Element(XName.Get("serie", xmlns));
        // nDFSe is read from infNFSe, not from infDPS. '42' gives 42, and an absent or non-numeric
        // value gives 1.
        if (!int.TryParse(xnDfSE?.Value, out int numeroRps))
          numeroRps = 1;
        nota.NumeroRps = numeroRps;

        if (xSerie != null)
        {
          string? sSerie = xSerie?.Value;
          // A series longer than three characters loses its first two: '00012' becomes '012'.
          // Values such as '1' or '123' are kept as read.
          if (sSerie.Length > 3)
            nota.Serie = sSerie.Substring(2);
          else
            nota.Serie = sSerie;
        }
        else
          nota.Serie = string.Empty;
      }
      catch (Exception ex)
      {
        throw new ApplicationException("Erro ao obter Número do DPS na Geração da Nota: " + ex.Message, ex);
      }
    }
    /// <summary>
    /// Signs the GerarNfseEnvio XML, passing InfDeclaracaoPrestacaoServico and Rps as the element
    /// names, and replaces the lote's generated XML with the result.
    /// </summary>
    private void AssinarRpsGerarNfse()
    {
      AssinadorXMLAbrasf assinador = new AssinadorXMLAbrasf(_certificateX509, _xmlEnvio);
      string xmlNotaGerada = assinador.AssinarMensagemXml("InfDeclaracaoPrestacaoServico", "Rps");
      _loteAProcessar.SetXmlLoteGerado(xmlNotaGerada);
    }

    /// <summary>
    /// National-layout signing goes through AssinarMensagemXmlSha1 with infNFSe and NFSe as the
    /// element names. Its result replaces the lote XML.
    /// </summary>
    private void AssinarDps()
    {
      AssinadorXMLAbrasf assinador = new AssinadorXMLAbrasf(_certificateX509, _xmlEnvio);
      var xmlNotaGerada = assinador.AssinarMensagemXmlSha1("infNFSe", "NFSe");
      _loteAProcessar.SetXmlLoteGerado(xmlNotaGerada);
    }

    /// <summary>
    /// Converts a host-format GerarNFSe document. National 1.01 emitters go to
    /// TransformarXmlUnificadoEmXmlNacionalV101; every other version gets an Abrasf GerarNfseEnvio
    /// built as text. Either way the returned string is unsigned.
    /// </summary>
    public string TransformarXmlGerarNFSePadraoEmXmlEspecifico(string xmlPadrao)
    {
      if (_emitente.VersaoNfse == Modelo.Entidades.VersaoSchemaNfse.pnNacionalV101)
      {
        try
        {
          return TransformarXmlUnificadoEmXmlNacionalV101(xmlPadrao);
        }
        catch (Exception e)
        {
          // Rewraps the national conversion error with the same message and keeps the original as
          // the inner exception.
          throw new Exception(e.Message, e);
        }
      }
      else
      {
        try
        {
          XDocument documento = XDocument.Parse(xmlPadrao);

          XElement root = documento.Root ?? throw new ApplicationException("Elemento Raiz inexistente na geração da NFSe: " + xmlPadrao);


          // The input path is root, then LoteRps, then ListaRps, then its first child whatever
          // that child is named. Every step uses the host namespace.
          XElement lote = root.Element(XName.Get("LoteRps", xmlnsHost))
            ?? throw new ApplicationException("Elemento LoteRps não encontrado. XML: " + xmlPadrao);

          XElement relacaoRps = lote.Element(XName.Get("ListaRps", xmlnsHost))
            ?? throw new ApplicationException("Elemento ListaRps não encontrado: " + xmlPadrao);

          IEnumerable<XElement> listaRps = relacaoRps.Elements()
            ?? throw new ApplicationException("Não foi possível determinar Relação de Rps: " + xmlPadrao);

          // ElementAt(0) never returns null. An empty ListaRps makes it throw
          // ArgumentOutOfRangeException, which the catch below turns into the generic conversion
          // error.
          XElement rpsEnvio = listaRps.ElementAt(0)
            ?? throw new ApplicationException("Não foi possível determinar o RPS para envio: " + xmlPadrao);

          // The Id comes from the namespaced attribute, then the unqualified one, then a default.
          // A value that starts with a digit gets a prefix: '15' becomes 'Dec15', 'Abc' stays
          // 'Abc', and no Id at all gives 'Dec00001'.
          string infId = rpsEnvio.Attribute(XName.Get("Id", xmlnsHost))?.Value;
          if (string.IsNullOrEmpty(infId))
          {
            infId = rpsEnvio.Attribute(XName.Get("Id"))?.Value;
            if (string.IsNullOrEmpty(infId))
              infId = "Dec00001";
          }
          if (int.TryParse(infId.Substring(0, 1), out int _))
            infId = "Dec" + infId;

          XElement rps = rpsEnvio.Element(XName.Get("Rps", xmlnsHost))
              ?? throw new ApplicationException("Elemento Rps não encontrado: " + xmlPadrao);

          // The inner Rps follows the same rule with its own prefix: '7' becomes 'Rps7', and no Id
          // gives 'Rps00001'.
          string rpsId = rps.Attribute(XName.Get("Id", xmlnsHost))?.Value;
          if (string.IsNullOrEmpty(rpsId))
          {
            rpsId = rps.Attribute(XName.Get("Id"))?.Value;
            if (string.IsNullOrEmpty(rpsId))
              rpsId = "Rps00001";
          }
          if (int.TryParse(rpsId.Substring(0, 1), out int _))
            rpsId = "Rps" + rpsId;

          XElement idRps = rps.Element(XName.Get("IdentificacaoRps", xmlnsHost))
            ?? throw new ApplicationException("Elemento IdentificacaoRps não encontrado: " + xmlPadrao);


          // TomadorServico and Servico are read from the first ListaRps child, not from the inner
          // Rps.
          XElement xmlElTomador = rpsEnvio.Element(XName.Get("TomadorServico", xmlnsHost))
            ?? throw new ApplicationException("Elemento TomadorServico não encontrado: " + xmlPadrao);

          XElement xmlElServico = rpsEnvio.Element(XName.Get("Servico", xmlnsHost))
            ?? throw new ApplicationException("Elemento Servico não encontrado: " + xmlPadrao);


          // Valores is required here. ObterDadosServicoAbrasf reads it again and would throw
          // NullReferenceException without it.
          XElement xmlElValores = xmlElServico.Element(XName.Get("Valores", xmlnsHost))
            ?? throw new ApplicationException("Elemento Valores não encontrado: " + xmlPadrao);

          XElement xmlElConstCivil = rpsEnvio.Element(XName.Get("ConstrucaoCivil", xmlnsHost));

          // A missing unqualified Id attribute leaves the value at 0. The Numero read uses .Value
          // directly, so a missing Numero element throws NullReferenceException, reported by the
          // catch.
          int.TryParse(rpsEnvio.Attribute(XName.Get("Id"))?.Value, out int idNota);
          int.TryParse(rps.Attribute(XName.Get("Id"))?.Value, out int idRpsDec);
          int.TryParse(idRps.Element(XName.Get("Numero", xmlnsHost)).Value, out int numeroRps);

          // DataEmissao must exist because .Value is read directly. An unparsable date falls back
          // to the current time.
          string sDataEmissao = rps.Element(XName.Get("DataEmissao", xmlnsHost)).Value;
          if (!DateTime.TryParse(sDataEmissao, out DateTime dataEmissao))
            dataEmissao = DateTime.Now;


          // The declaration and the default namespace are literal text. Values are escaped one at
          // a time with Escapar as they are appended.
          StringBuilder builder = new StringBuilder();
          builder.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
          builder.AppendLine("<GerarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">");
          builder.AppendLine("<Rps>");
          builder.AppendLine("<InfDeclaracaoPrestacaoServico>");
          // Order inside InfDeclaracaoPrestacaoServico: Rps followed by Competencia, then Servico,
          // Prestador, Tomador, the optional ConstrucaoCivil, and finally the three flags.
          builder.Append(ObterDadosRpsAbrasf(rps));
          builder.Append(ObterDadosServicoAbrasf(xmlElServico));
          builder.Append(ObterDadosPrestadorAbrasf());
          builder.Append(ObterDadosTomadorAbrasf(xmlElTomador));
          if (xmlElConstCivil != null)
          {
            // Montar o elemento ConstrucaoCivil - usar somente se preenchido
            string? codObra = xmlElConstCivil.Element(XName.Get("CodigoObra", xmlnsHost))?.Value;
            string? art = xmlElConstCivil.Element(XName.Get("Art", xmlnsHost))?.Value;
            if (!string.IsNullOrEmpty(codObra) || !string.IsNullOrEmpty(art))
            {
              builder.AppendLine("<ConstrucaoCivil>");
              if (!string.IsNullOrEmpty(codObra))
                builder.AppendLine("<CodigoObra>" + Escapar(codObra) + "</CodigoObra>");
              if (!string.IsNullOrEmpty(art))
                builder.AppendLine("<Art>" + Escapar(art) + "</Art>");
              builder.AppendLine("</ConstrucaoCivil>");
            }
          }
          // The flags are copied as read. A missing source element gives null, Escapar keeps the
          // null, and the concatenation then writes an empty element such as an empty
          // IncentivoFiscal.
          builder.AppendLine("<RegimeEspecialTributacao>" + Escapar(rpsEnvio.Element(XName.Get("RegimeEspecialTributacao", xmlnsHost))?.Value) + "</RegimeEspecialTributacao>");
          builder.AppendLine("<OptanteSimplesNacional>" + Escapar(rpsEnvio.Element(XName.Get("OptanteSimplesNacional", xmlnsHost))?.Value) + "</OptanteSimplesNacional>");
          builder.AppendLine("<IncentivoFiscal>" + Escapar(rpsEnvio.Element(XName.Get("IncentivoFiscal", xmlnsHost))?.Value) + "</IncentivoFiscal>");
          builder.AppendLine("</InfDeclaracaoPrestacaoServico>");
          builder.AppendLine("</Rps>");
          builder.AppendLine("</GerarNfseEnvio>");



          return builder.ToString();
        }
        catch (Exception e)
        {
          // Every failure, including the explicit ApplicationExceptions above, is rewrapped with
          // the full input XML in the message and no inner exception.
          throw new ApplicationException("Erro ao montar XML SMARAPD SilTecnologia - GerarNFSe: " + e.Message + " - XmlPadrão: " + xmlPadrao);
        }
      }

    }

    /// <summary>
    /// Converts a host-format lote into one of two outputs chosen by the emitter's schema version.
    /// abrasfv2_04 gets an EnviarLoteRpsEnvio lote holding one RPS; any other version gets a tbnfd
    /// document. Only the first ListaRps child is used, and the required elements are checked up
    /// front for both outputs.
    /// </summary>
    public string TransformarXmlLotePadraoEmXmlEspecifico(string xmlPadrao)
    {
      try
      {
        XDocument documento = XDocument.Parse(xmlPadrao);
        XElement root = documento.Root;
        if (root == null)
          throw new ApplicationException("Elemento Raiz inexistente no envio Lote: " + xmlPadrao);

        int numeroLote = 0;
        XElement lote = root.Element(XName.Get("LoteRps", xmlnsHost));
        if (lote == null)
          throw new ApplicationException("Elemento LoteRps não encontrado. XML: " + xmlPadrao);

        // NumeroLote is looked up in the host namespace, then unqualified. An absent element gives
        // 1. A present but non-numeric value gives 0, because TryParse resets its out value: '25'
        // gives 25, while 'L25' gives 0.
        XElement xmlElNumLote = lote.Element(XName.Get("NumeroLote", xmlnsHost));
        if (xmlElNumLote == null)
          xmlElNumLote = lote.Element(XName.Get("NumeroLote"));
        if (xmlElNumLote != null)
          int.TryParse(xmlElNumLote.Value, out numeroLote);
        else
          numeroLote = 1;

        XElement relacaoRps = lote.Element(XName.Get("ListaRps", xmlnsHost));
        if (relacaoRps == null)
          throw new ApplicationException("Elemento ListaRps não encontrado: " + xmlPadrao);

        IEnumerable<XElement> listaRps = relacaoRps.Elements();
        if (listaRps == null)
          throw new ApplicationException("Não foi possível determinar Relação de Rps: " + xmlPadrao);

        XElement rpsEnvio = listaRps.ElementAt(0);
        if (rpsEnvio == null)
          throw new ApplicationException("Não foi possível determinar o RPS para envio: " + xmlPadrao);

        XElement rps = rpsEnvio.Element(XName.Get("Rps", xmlnsHost));
        if (rps == null)
          throw new ApplicationException("Elemento Rps não encontrado: " + xmlPadrao);

        XElement idRps = rps.Element(XName.Get("IdentificacaoRps", xmlnsHost));
        if (idRps == null)
          throw new ApplicationException("Elemento IdentificacaoRps não encontrado: " + xmlPadrao);


        XElement xmlElTomador = rpsEnvio.Element(XName.Get("TomadorServico", xmlnsHost));
        if (xmlElTomador == null)
          throw new ApplicationException("Elemento TomadorServico não encontrado: " + xmlPadrao);

        XElement xmlElServico = rpsEnvio.Element(XName.Get("Servico", xmlnsHost));
        if (xmlElServico == null)
          throw new ApplicationException("Elemento Servico não encontrado: " + xmlPadrao);


        XElement xmlElValores = xmlElServico.Element(XName.Get("Valores", xmlnsHost));
        if (xmlElValores == null)
          throw new ApplicationException("Elemento Valores não encontrado: " + xmlPadrao);

        // Ixvinia_ItensServico is required for both layouts, although only the legacy layout
        // reads the items.
        XElement xmlElItensServico = xmlElServico.Element(XName.Get("Ixvinia_ItensServico", xmlnsHost));
        if (xmlElItensServico == null)
          throw new ApplicationException("Elemento Ixvinia_ItensServico não encontrado: " + xmlPadrao);

        IEnumerable<XElement> lstItensServico = xmlElItensServico.Elements();
        if (lstItensServico == null)
          throw new ApplicationException("Itens do Servico não encontrado: " + xmlPadrao);


        XElement xmlElCobranca = rpsEnvio.Element(XName.Get("Ixvinia_Cobranca", xmlnsHost));

        int.TryParse(rpsEnvio.Attribute(XName.Get("Id"))?.Value, out int idNota);
        int.TryParse(rps.Attribute(XName.Get("Id"))?.Value, out int idRpsDec);
        // Numero must exist here, because .Value on a missing element throws; the catch below
        // wraps that error.
        int.TryParse(idRps.Element(XName.Get("Numero", xmlnsHost)).Value, out int numeroRps);

        // Only the exact text '1' marks ISS as withheld. Values such as '01', ' 1' or 'true' leave
        // it false.
        XElement elIssRetido = xmlElServico.Element(XName.Get("IssRetido", xmlnsHost));
        bool issRetido = false;
        if (elIssRetido != null)
        {
          if (elIssRetido.Value.Equals("1"))
            issRetido = true;
        }

        string codAtividade = xmlElServico.Element(XName.Get("CodigoTributacaoMunicipio", xmlnsHost))?.Value;
        // In Homologacao the activity code is replaced by a fixed literal, whatever the input
        // holds.
        if (_tipoAmbiente == Modelo.Entidades.TipoAmbiente.Homologacao)
          codAtividade = "1602";

        string aliqIss = xmlElValores.Element(XName.Get("Aliquota", xmlnsHost))?.Value;

        string municipioPrestador = xmlElServico.Element(XName.Get("CodigoMunicipio", xmlnsHost))?.Value;
        string municipioIncidencia = xmlElServico.Element(XName.Get("MunicipioIncidencia", xmlnsHost))?.Value;

        // Defaults to 'True' and becomes 'False' only when both municipality codes are present and
        // differ as ordinal strings. For example, '100' and '200' give False, and a missing
        // incidence code gives True.
        string tributadoNoMunicipio = "True";
        if (!string.IsNullOrEmpty(municipioPrestador) && !string.IsNullOrEmpty(municipioIncidencia))
        {
          if (!municipioPrestador.Equals(municipioIncidencia))
            tributadoNoMunicipio = "False";
        }

        StringBuilder builder = new StringBuilder();

        // DataEmissao follows the same rule as the other builders: a missing element throws, and
        // an unparsable date gives DateTime.Now.
        string sDataEmissao = rps.Element(XName.Get("DataEmissao", xmlnsHost)).Value;
        if (!DateTime.TryParse(sDataEmissao, out DateTime dataEmissao))
          dataEmissao = DateTime.Now;


        if (_emitente.VersaoNfse == Modelo.Entidades.VersaoSchemaNfse.abrasfv2_04)
        {
          // This output has no XML declaration and no namespace, and the lote version attribute is
          // the literal 2.03.
          builder.AppendLine("<EnviarLoteRpsEnvio>");
          // The lote Id attribute and NumeroLote carry the same number, so lote 25 gets Id 25 and
          // NumeroLote 25.
          builder.AppendLine(string.Format("<LoteRps versao=\"2.03\" Id=\"{0}\">", numeroLote));
          builder.AppendLine(string.Format("<NumeroLote>{0}</NumeroLote>", numeroLote));
          builder.AppendLine("<CpfCnpj>");
          // In Homologacao the header CNPJ is a fixed literal. ObterDadosPrestadorAbrasf below
          // still writes the emitter's real CNPJ.
          if (_tipoAmbiente == Modelo.Entidades.TipoAmbiente.Homologacao)
            builder.AppendLine("<Cnpj>99999999999999</Cnpj>");
          else
            builder.AppendLine("<Cnpj>" + _emitente.CNPJ + "</Cnpj>");
          builder.AppendLine("</CpfCnpj>");
          // Trim is called on the registration, so a null InscricaoMunicipal on the emitter throws
          // here.
          builder.AppendLine("<InscricaoMunicipal>" + _emitente.InscricaoMunicipal.Trim() + "</InscricaoMunicipal>");
          // QuantidadeRps is fixed at 1 because only the first ListaRps child is converted.
          builder.AppendLine("<QuantidadeRps>1</QuantidadeRps>");
          builder.AppendLine("<ListaRps><Rps><InfDeclaracaoPrestacaoServico>");

          builder.Append(ObterDadosRpsAbrasf(rps));
          builder.Append(ObterDadosServicoAbrasf(xmlElServico));
          builder.Append(ObterDadosPrestadorAbrasf());
          builder.Append(ObterDadosTomadorAbrasf(xmlElTomador));

          // Unlike the GerarNfseEnvio output, this lote writes no ConstrucaoCivil and no
          // RegimeEspecialTributacao.
          builder.AppendLine("<OptanteSimplesNacional>" + Escapar(rpsEnvio.Element(XName.Get("OptanteSimplesNacional", xmlnsHost))?.Value) + "</OptanteSimplesNacional>");
          builder.AppendLine("<IncentivoFiscal>" + Escapar(rpsEnvio.Element(XName.Get("IncentivoFiscal", xmlnsHost))?.Value) + "</IncentivoFiscal>");
          builder.AppendLine("</InfDeclaracaoPrestacaoServico></Rps></ListaRps>");
          builder.AppendLine("</LoteRps></EnviarLoteRpsEnvio>");
        }
        else
        {
          // Legacy layout order: RPS data, tomador, the optional cobranca, services, the
          // observation, three empty carrier tags, the values, then the fixed RT fields.
          builder.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\" ?>");
          builder.AppendLine("<tbnfd><nfd>");
          builder.Append(ObterDadosRps(rps, issRetido));
          builder.Append(ObterDadosTomador(xmlElTomador));
          // The tbfatura block is written only when Ixvinia_Cobranca is present.
          if (xmlElCobranca != null)
            builder.Append(ObterCobranca(xmlElCobranca));
          builder.Append(ObterDadosServico(lstItensServico, issRetido, codAtividade, aliqIss));
          builder.AppendLine("<observacao>" + Escapar(xmlElServico.Element(XName.Get("Ixvinia_Observacoes", xmlnsHost))?.Value) + "</observacao>");
          builder.AppendLine("<razaotransportadora />");
          builder.AppendLine("<cpfcnpjtransportadora />");
          builder.AppendLine("<enderecotransportadora />");
          builder.Append(ObterValoresNFSe(xmlElValores));
          builder.AppendLine("<tributadonomunicipio>" + tributadoNoMunicipio + "</tributadonomunicipio>");
          // numerort repeats the RPS number as text, and codigoseriert is a fixed literal.
          builder.AppendLine("<numerort>" + Escapar(idRps.Element(XName.Get("Numero", xmlnsHost))?.Value) + "</numerort>");
          builder.AppendLine("<codigoseriert>7</codigoseriert>");
          // Both dates follow the emission date. dataemissaort uses the current culture's short
          // date pattern; fatorgerador joins the month and four-digit year with a slash.
          builder.AppendLine("<dataemissaort>" + dataEmissao.ToShortDateString() + "</dataemissaort>");
          builder.AppendLine("<fatorgerador>" + dataEmissao.ToString("MM/yyyy") + "</fatorgerador>");
          builder.AppendLine("</nfd></tbnfd>");
        }

        return builder.ToString();
      }
      catch (Exception e)
      {
        // Uses the same wrapping as the GerarNFSe builder: the message plus the input XML, and no
        // inner exception.
        throw new ApplicationException("Erro ao montar XML SMARAPD SilTecnologia de Envio Lote: " + e.Message + " - XmlPadrão: " + xmlPadrao);
      }
    }

    /// <summary>
    /// Writes the five federal withholding amounts for the legacy layout, turning dots into commas:
    /// '12.50' becomes '12,50'. All five source elements are required, since Replace on a missing
    /// value throws NullReferenceException.
    /// </summary>
    private string ObterValoresNFSe(XElement elValores)
    {
      StringBuilder builder = new StringBuilder();

      string pis = elValores.Element(XName.Get("ValorPis", xmlnsHost))?.Value;
      string cofins = elValores.Element(XName.Get("ValorCofins", xmlnsHost))?.Value;
      string csll = elValores.Element(XName.Get("ValorCsll", xmlnsHost))?.Value;
      string irrf = elValores.Element(XName.Get("ValorIr", xmlnsHost))?.Value;
      string inss = elValores.Element(XName.Get("ValorInss", xmlnsHost))?.Value;

      builder.AppendLine("<pis>" + Escapar(pis.Replace('.', ',')) + "</pis>");
      builder.AppendLine("<cofins>" + Escapar(cofins.Replace('.', ',')) + "</cofins>");
      builder.AppendLine("<csll>" + Escapar(csll.Replace('.', ',')) + "</csll>");
      builder.AppendLine("<irrf>" + Escapar(irrf.Replace('.', ',')) + "</irrf>");
      builder.AppendLine("<inss>" + Escapar(inss.Replace('.', ',')) + "</inss>");
      // The two construction-deduction tags are always written empty.
      builder.AppendLine("<descdeducoesconstrucao />");
      builder.AppendLine("<totaldeducoesconstrucao />");

      return builder.ToString();
    }

    /// <summary>
    /// Builds the nfd header fields. Numero, Serie, TipoRps, Status and DataEmissao must all exist
    /// because .Value is read directly. The catch rethrows the same exception, which the caller
    /// then wraps.
    /// </summary>
    private string ObterDadosRps(XElement elRps, bool issRetido)
    {
      StringBuilder builder = new StringBuilder();

      try
      {
        XElement idRps = elRps.Element(XName.Get("IdentificacaoRps", xmlnsHost));

        string numeroRps = idRps.Element(XName.Get("Numero", xmlnsHost)).Value;
        string serieRps = idRps.Element(XName.Get("Serie", xmlnsHost)).Value;
        string tipoRps = idRps.Element(XName.Get("TipoRps", xmlnsHost)).Value;
        string status = elRps.Element(XName.Get("Status", xmlnsHost)).Value;

        string sDataEmissao = elRps.Element(XName.Get("DataEmissao", xmlnsHost)).Value;
        if (!DateTime.TryParse(sDataEmissao, out DateTime dataEmissao))
          dataEmissao = DateTime.Now;

        // numeronfd is always 0 and codigocidade is a fixed literal. Only the series, the nature
        // code chosen from issRetido, the emitter's registration and the date vary.
        builder.AppendLine("<numeronfd>0</numeronfd>");
        builder.AppendLine("<codseriedocumento>" + Escapar(serieRps) + "</codseriedocumento>");
        builder.AppendLine("<codnaturezaoperacao>" + ObterNaturezaOperacao(issRetido) + "</codnaturezaoperacao>");
        builder.AppendLine("<codigocidade>3</codigocidade>");
        // The emitter's registration is written as stored, without passing through Escapar.
        builder.AppendLine("<inscricaomunicipalemissor>" + _emitente.InscricaoMunicipal + "</inscricaomunicipalemissor>");
        builder.AppendLine("<dataemissao>" + dataEmissao.ToShortDateString() + "</dataemissao>");
        return builder.ToString();
      }
      catch (Exception e)
      {
        throw e;
      }

    }

    /// <summary>
    /// Builds the legacy tomador fields and returns an empty string for a null tomador.
    /// IdentificacaoTomador is required and throws ApplicationException when missing. CpfCnpj,
    /// Endereco and RazaoSocial are also required and throw NullReferenceException when missing.
    /// </summary>
    private string ObterDadosTomador(XElement elTomador)
    {
      StringBuilder builder = new StringBuilder();

      if (elTomador == null)
        return string.Empty;

      XElement idTomador = elTomador.Element(XName.Get("IdentificacaoTomador", xmlnsHost));
      if (idTomador == null)
        throw new ApplicationException("Elemento IdentificacaoTomador não encontrado!");

      XElement cpfCnpj = idTomador.Element(XName.Get("CpfCnpj", xmlnsHost));
      string cpf = string.Empty;
      string tipoPessoa = string.Empty;
      // A present Cpf wins and sets the person type to F. Otherwise Cnpj is read, which may be
      // null and then gives an empty tag, and the type is J.
      if (cpfCnpj.Element(XName.Get("Cpf", xmlnsHost)) != null)
      {
        cpf = cpfCnpj.Element(XName.Get("Cpf", xmlnsHost))?.Value;
        tipoPessoa = "F";
      }
      else
      {
        cpf = cpfCnpj.Element(XName.Get("Cnpj", xmlnsHost))?.Value;
        tipoPessoa = "J";
      }

      XElement contato = elTomador.Element(XName.Get("Contato", xmlnsHost));
      bool tomadorContato = false;
      string email = string.Empty;
      string telefone = string.Empty;
      if (contato != null)
      {
        // The element here is named EMail, and name matching is case-sensitive. The email tag gets
        // a value only when this value is non-empty.
        email = contato.Element(XName.Get("EMail", xmlnsHost))?.Value;
        tomadorContato = !string.IsNullOrEmpty(email);
        telefone = contato.Element(XName.Get("Telefone", xmlnsHost))?.Value;
      }

      XElement endereco = elTomador.Element(XName.Get("Endereco", xmlnsHost));
      string rua = endereco.Element(XName.Get("Endereco", xmlnsHost))?.Value;
      string complemento = endereco.Element(XName.Get("Complemento", xmlnsHost))?.Value;
      string enderecoNota = string.Empty;
      // The complement is appended after a marker: 'Rua A' with 'Sala 2' gives 'Rua A - Compl:
      // Sala 2'.
      if (!string.IsNullOrEmpty(complemento))
        enderecoNota = rua + " - Compl: " + complemento;
      else
        enderecoNota = rua;

      string razaoSocial = elTomador.Element(XName.Get("RazaoSocial", xmlnsHost))?.Value;
      // The name is escaped before Trim runs, so the trimmed text is the escaped one. Trim on a
      // missing name throws.
      razaoSocial = Escapar(razaoSocial);

      builder.AppendLine("<razaotomador>" + razaoSocial.Trim() + "</razaotomador>");
      builder.AppendLine("<nomefantasiatomador />");
      builder.AppendLine("<enderecotomador>" + Escapar(enderecoNota) + "</enderecotomador>");
      builder.AppendLine("<numeroendereco>" + Escapar(endereco.Element(XName.Get("Numero", xmlnsHost))?.Value) + "</numeroendereco>");
      builder.AppendLine("<cidadetomador>" + Escapar(endereco.Element(XName.Get("Ixvinia_Cidade", xmlnsHost))?.Value) + "</cidadetomador>");
      builder.AppendLine("<estadotomador>" + Escapar(endereco.Element(XName.Get("Uf", xmlnsHost))?.Value) + "</estadotomador>");
      // paistomador is always the literal Brasil, whatever the address holds.
      builder.AppendLine("<paistomador>Brasil</paistomador>");
      builder.AppendLine("<fonetomador>" + Escapar(telefone) + "</fonetomador>");
      builder.AppendLine("<faxtomador />");

      builder.AppendLine("<ceptomador>" + Escapar(endereco.Element(XName.Get("Cep", xmlnsHost))?.Value) + "</ceptomador>");
      builder.AppendLine("<bairrotomador>" + Escapar(endereco.Element(XName.Get("Bairro", xmlnsHost))?.Value) + "</bairrotomador>");

      if (tomadorContato)
        builder.AppendLine("<emailtomador>" + Escapar(email) + "</emailtomador>");
      else
        builder.AppendLine("<emailtomador />");

      builder.AppendLine("<tppessoa>" + tipoPessoa + "</tppessoa>");
      builder.AppendLine("<cpfcnpjtomador>" + Escapar(cpf) + "</cpfcnpjtomador>");
      builder.AppendLine("<inscricaoestadualtomador>" + Escapar(idTomador.Element(XName.Get("Ixvinia_InscricaoEstadual", xmlnsHost))?.Value) + "</inscricaoestadualtomador>");
      builder.AppendLine("<inscricaomunicipaltomador>" + Escapar(idTomador.Element(XName.Get("InscricaoMunicipal", xmlnsHost))?.Value) + "</inscricaomunicipaltomador>");

      return builder.ToString();
    }

    /// <summary>
    /// Writes one fatura per child of Ixvinia_Cobranca. Ixvinia_Valor is required in each child,
    /// because Replace on null throws. No children gives an empty tbfatura.
    /// </summary>
    private string ObterCobranca(XElement elCobranca)
    {
      StringBuilder builder = new StringBuilder();

      IEnumerable<XElement> faturas = elCobranca.Elements();

      builder.AppendLine("<tbfatura>");
      foreach (XElement fatura in faturas)
      {
        string valor = fatura.Element(XName.Get("Ixvinia_Valor", xmlnsHost))?.Value;
        builder.AppendLine("<fatura>");
        // The number and due date are escaped as read; only the value gets the dot-to-comma swap.
        builder.AppendLine("<numfatura>" + Escapar(fatura.Element(XName.Get("Ixvinia_NumTitulo", xmlnsHost))?.Value) + "</numfatura>");
        builder.AppendLine("<vencimentofatura>" + Escapar(fatura.Element(XName.Get("Ixvinia_Vencimento", xmlnsHost))?.Value) + "</vencimentofatura>");
        builder.AppendLine("<valorfatura>" + Escapar(valor.Replace('.', ',')) + "</valorfatura>");
        builder.AppendLine("</fatura>");
      }
      builder.Append("</tbfatura>");

      return builder.ToString();
    }

    /// <summary>
    /// Writes one servico per item. Every item gets the same activity code, rate and withholding
    /// flag. Ixvinia_ValorUnitario and the rate must be present, because Replace on null throws.
    /// </summary>
    private string ObterDadosServico(IEnumerable<XElement> elItens, bool issRetido, string CodAtividade, string AliqIss)
    {
      StringBuilder builder = new StringBuilder();
      builder.AppendLine("<tbservico>");

      string issRetidoStr = issRetido ? "True" : "False";
      foreach (XElement itemServ in elItens)
      {
        string valorItem = itemServ.Element(XName.Get("Ixvinia_ValorUnitario", xmlnsHost))?.Value;
        string descricao = itemServ.Element(XName.Get("Ixvinia_Descricao", xmlnsHost))?.Value;
        // The description is cleaned by UtilNFSe.RetirarCaracteresEspeciais and then escaped, so
        // any special characters the cleaner leaves still become entities.
        descricao = UtilNFSe.RetirarCaracteresEspeciais(descricao);

        builder.AppendLine("<servico>");
        // The quantity is copied as read, without the dot-to-comma swap applied to the money
        // fields.
        builder.AppendLine("<quantidade>" + Escapar(itemServ.Element(XName.Get("Ixvinia_Quantidade", xmlnsHost))?.Value) + "</quantidade>");
        builder.AppendLine("<descricao>" + Escapar(descricao) + "</descricao>");
        builder.AppendLine("<codatividade>" + Escapar(CodAtividade) + "</codatividade>");
        builder.AppendLine("<valorunitario>" + Escapar(valorItem.Replace('.', ',')) + "</valorunitario>");
        builder.AppendLine("<aliquota>" + Escapar(AliqIss.Replace('.', ',')) + "</aliquota>");
        builder.AppendLine("<impostoretido>" + issRetidoStr + "</impostoretido>");
        builder.AppendLine("</servico>");
      }
      builder.Append("</tbservico>");

      return builder.ToString();
    }

    /// <summary>
    /// Maps the withholding flag to one of two fixed nature codes: '512' when withheld, '511'
    /// otherwise.
    /// </summary>
    private string ObterNaturezaOperacao(bool issRetido)
    {
      return issRetido ? "512" : "511";
    }

    /// <summary>
    /// Escapes the five XML special characters with SecurityElement.Escape, so 'A &amp; B' becomes
    /// 'A &amp;amp; B'. Null stays null, which string concatenation then writes as nothing.
    /// </summary>
    private static string? Escapar(string? texto)
    {
      return texto == null ? null : SecurityElement.Escape(texto);
    }

    /// <summary>
    /// Writes the Abrasf Rps block and the Competencia that follows it. Numero falls back to 1 when
    /// missing, non-numeric or 0, so '0' and 'X' both give 1. Serie and DataEmissao must exist.
    /// </summary>
    private string ObterDadosRpsAbrasf(XElement elRps)
    {
      StringBuilder builder = new StringBuilder();
      XElement idRps = elRps.Element(XName.Get("IdentificacaoRps", xmlnsHost));
      int.TryParse(idRps.Element(XName.Get("Numero", xmlnsHost))?.Value, out int numeroRps);
      if (numeroRps == 0) numeroRps = 1;
      string serieRps = idRps.Element(XName.Get("Serie", xmlnsHost)).Value;

      string sDataEmissao = elRps.Element(XName.Get("DataEmissao", xmlnsHost)).Value;
      if (!DateTime.TryParse(sDataEmissao, out DateTime dataEmissao))
        dataEmissao = DateTime.Now;

      builder.AppendLine("<Rps>");
      builder.AppendLine("<IdentificacaoRps>");
      builder.AppendLine(string.Format("<Numero>{0}</Numero>", numeroRps));
      builder.AppendLine("<Serie>" + Escapar(serieRps) + "</Serie>");
      // Tipo and Status are always 1, whatever the input RPS holds.
      builder.AppendLine("<Tipo>1</Tipo>");
      builder.AppendLine("</IdentificacaoRps>");
      builder.AppendLine("<DataEmissao>" + dataEmissao.ToString("yyyy-MM-dd") + "</DataEmissao>");
      builder.AppendLine("<Status>1</Status>");
      builder.AppendLine("</Rps>");
      // Competencia uses the emission date, so it and DataEmissao come out as the same yyyy-MM-dd
      // text.
      builder.AppendLine("<Competencia>" + dataEmissao.ToString("yyyy-MM-dd") + "</Competencia>");

      return builder.ToString();
    }

    /// <summary>
    /// Writes the Abrasf Servico block. ValorServicos is copied as read. The other amounts are
    /// parsed after a dot-to-comma swap under the current culture and written in invariant format
    /// with two decimals, so 6.5 gives '6.50'.
    /// </summary>
    private string ObterDadosServicoAbrasf(XElement elServico)
    {
      StringBuilder builder = new StringBuilder();

      XElement xmlElValores = elServico.Element(XName.Get("Valores", xmlnsHost));
      // Valores para o RPS Abrasf
      decimal.TryParse(xmlElValores.Element(XName.Get("ValorDeducoes", xmlnsHost))?.Value.Replace('.', ','), out decimal vDed);
      decimal.TryParse(xmlElValores.Element(XName.Get("ValorPis", xmlnsHost))?.Value.Replace('.', ','), out decimal vPis);
      decimal.TryParse(xmlElValores.Element(XName.Get("ValorCofins", xmlnsHost))?.Value.Replace('.', ','), out decimal vCofins);
      decimal.TryParse(xmlElValores.Element(XName.Get("ValorInss", xmlnsHost))?.Value.Replace('.', ','), out decimal vINSS);
      decimal.TryParse(xmlElValores.Element(XName.Get("ValorIr", xmlnsHost))?.Value.Replace('.', ','), out decimal vIR);
      decimal.TryParse(xmlElValores.Element(XName.Get("ValorCsll", xmlnsHost))?.Value.Replace('.', ','), out decimal vCsll);
      decimal.TryParse(xmlElValores.Element(XName.Get("ValorIss", xmlnsHost))?.Value.Replace('.', ','), out decimal vIss);
      decimal.TryParse(elServico.Element(XName.Get("Ixvinia_ValorIssRetido", xmlnsHost))?.Value.Replace('.', ','), out decimal vIssRet);
      decimal.TryParse(xmlElValores.Element(XName.Get("OutrasRetencoes", xmlnsHost))?.Value.Replace('.', ','), out decimal vOutrasRet);
      decimal.TryParse(xmlElValores.Element(XName.Get("ValTotTributos", xmlnsHost))?.Value.Replace('.', ','), out decimal vTotTributos);
      decimal.TryParse(elServico.Element(XName.Get("Ixvinia_BaseCalculo", xmlnsHost))?.Value.Replace('.', ','), out decimal vBC);
      decimal.TryParse(elServico.Element(XName.Get("Ixvinia_ValorLiquidoNfse", xmlnsHost))?.Value.Replace('.', ','), out decimal vLiq);
      decimal.TryParse(xmlElValores.Element(XName.Get("DescontoIncondicionado", xmlnsHost))?.Value.Replace('.', ','), out decimal vDescIncond);
      decimal.TryParse(xmlElValores.Element(XName.Get("DescontoCondicionado", xmlnsHost))?.Value.Replace('.', ','), out decimal vDescCond);
      decimal.TryParse(xmlElValores.Element(XName.Get("Aliquota", xmlnsHost))?.Value.Replace('.', ','), out decimal vAliq);

      string codigoTributacaoMunicipio = elServico.Element(XName.Get("CodigoTributacaoMunicipio", xmlnsHost))?.Value;
      string codigoNbs = elServico.Element(XName.Get("CodigoNbs", xmlnsHost))?.Value;

      builder.AppendLine("<Servico>");
      builder.AppendLine("<Valores>");
      builder.AppendLine("<ValorServicos>" + Escapar(xmlElValores.Element(XName.Get("ValorServicos", xmlnsHost))?.Value) + "</ValorServicos>");
      // A zero, negative, missing or unparsable amount leaves its tag out entirely.
      if (vDed > 0) builder.AppendLine("<ValorDeducoes>" + vDed.ToString("#0.00", CultureInfo.InvariantCulture) + "</ValorDeducoes>");
      if (vPis > 0) builder.AppendLine("<ValorPis>" + vPis.ToString("#0.00", CultureInfo.InvariantCulture) + "</ValorPis>");
      if (vCofins > 0) builder.AppendLine("<ValorCofins>" + vCofins.ToString("#0.00", CultureInfo.InvariantCulture) + "</ValorCofins>");
      if (vINSS > 0) builder.AppendLine("<ValorInss>" + vINSS.ToString("#0.00", CultureInfo.InvariantCulture) + "</ValorInss>");
      if (vIR > 0) builder.AppendLine("<ValorIr>" + vIR.ToString("#0.00", CultureInfo.InvariantCulture) + "</ValorIr>");
      if (vCsll > 0) builder.AppendLine("<ValorCsll>" + vCsll.ToString("#0.00", CultureInfo.InvariantCulture) + "</ValorCsll>");
      if (vOutrasRet > 0) builder.AppendLine("<OutrasRetencoes>" + vOutrasRet.ToString("#0.00", CultureInfo.InvariantCulture) + "</OutrasRetencoes>");
      if (vTotTributos > 0) builder.AppendLine("<ValTotTributos>" + vTotTributos.ToString("#0.00", CultureInfo.InvariantCulture) + "</ValTotTributos>");
      if (vIss > 0) builder.AppendLine("<ValorIss>" + vIss.ToString("#0.00", CultureInfo.InvariantCulture) + "</ValorIss>");
      if (vAliq > 0) builder.AppendLine("<Aliquota>" + vAliq.ToString("#0.00", CultureInfo.InvariantCulture) + "</Aliquota>");
      if (vDescIncond > 0) builder.AppendLine("<DescontoIncondicionado>" + vDescIncond.ToString("#0.00", CultureInfo.InvariantCulture) + "</DescontoIncondicionado>");
      if (vDescCond > 0) builder.AppendLine("<DescontoCondicionado>" + vDescCond.ToString("#0.00", CultureInfo.InvariantCulture) + "</DescontoCondicionado>");
      builder.AppendLine("</Valores>");


      builder.AppendLine("<IssRetido>" + Escapar(elServico.Element(XName.Get("IssRetido", xmlnsHost))?.Value) + "</IssRetido>");
      builder.AppendLine("<ItemListaServico>" + Escapar(elServico.Element(XName.Get("ItemListaServico", xmlnsHost))?.Value) + "</ItemListaServico>");
      // CodigoCnae is written whenever the element exists, even when it is empty.
      // CodigoTributacaoMunicipio and CodigoNbs are written only when they have a non-empty value.
      if (elServico.Element(XName.Get("CodigoCnae", xmlnsHost)) != null)
        builder.AppendLine("<CodigoCnae>" + Escapar(elServico.Element(XName.Get("CodigoCnae", xmlnsHost))?.Value) + "</CodigoCnae>");
      if (!string.IsNullOrEmpty(codigoTributacaoMunicipio))
        builder.AppendLine("<CodigoTributacaoMunicipio>" + Escapar(codigoTributacaoMunicipio) + "</CodigoTributacaoMunicipio>");
      if (!string.IsNullOrEmpty(codigoNbs))
        builder.AppendLine("<CodigoNbs>" + Escapar(codigoNbs) + "</CodigoNbs>");
      builder.AppendLine("<Discriminacao>" + Escapar(elServico.Element(XName.Get("Discriminacao", xmlnsHost))?.Value) + "</Discriminacao>");
      builder.AppendLine("<CodigoMunicipio>" + Escapar(elServico.Element(XName.Get("CodigoMunicipio", xmlnsHost))?.Value) + "</CodigoMunicipio>");
      builder.AppendLine("<CodigoPais>" + Escapar(elServico.Element(XName.Get("CodigoPais", xmlnsHost))?.Value) + "</CodigoPais>");
      // The source element is ExigibilidadeIss, while the output tag is spelled ExigibilidadeISS.
      builder.AppendLine("<ExigibilidadeISS>" + Escapar(elServico.Element(XName.Get("ExigibilidadeIss", xmlnsHost))?.Value) + "</ExigibilidadeISS>");
      builder.AppendLine("<MunicipioIncidencia>" + Escapar(elServico.Element(XName.Get("MunicipioIncidencia", xmlnsHost))?.Value) + "</MunicipioIncidencia>");
      builder.AppendLine("</Servico>");

      return builder.ToString();
    }

    /// <summary>
    /// The prestador identity comes from the emitter, not from the input XML, and is written
    /// without Escapar. The CNPJ here is not affected by Homologacao.
    /// </summary>
    private string ObterDadosPrestadorAbrasf()
    {
      StringBuilder builder = new StringBuilder();
      builder.AppendLine("<Prestador>");
      builder.AppendLine("<CpfCnpj>");
      builder.AppendLine("<Cnpj>" + _emitente.CNPJ + "</Cnpj>");
      builder.AppendLine("</CpfCnpj>");
      builder.AppendLine("<InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</InscricaoMunicipal>");
      builder.AppendLine("</Prestador>");
      return builder.ToString();
    }

    /// <summary>
    /// Writes the Abrasf Tomador. IdentificacaoTomador and CpfCnpj are required, and when Cpf is
    /// absent Cnpj must exist because its Value is read directly. Endereco and Contato are optional
    /// groups.
    /// </summary>
    private string ObterDadosTomadorAbrasf(XElement elTomador)
    {
      StringBuilder builder = new StringBuilder();
      XElement xmlIdTomador = elTomador.Element(XName.Get("IdentificacaoTomador", xmlnsHost));
      XElement xmlCpfCnpj = xmlIdTomador.Element(XName.Get("CpfCnpj", xmlnsHost));
      XElement xmlCpf = xmlCpfCnpj.Element(XName.Get("Cpf", xmlnsHost));
      XElement xmlCnpj = xmlCpfCnpj.Element(XName.Get("Cnpj", xmlnsHost));
      string xmlInscrMunicipal = xmlIdTomador.Element(XName.Get("InscricaoMunicipal", xmlnsHost))?.Value;
      XElement xmlEndereco = elTomador.Element(XName.Get("Endereco", xmlnsHost));
      XElement xmlContato = elTomador.Element(XName.Get("Contato", xmlnsHost));

      builder.AppendLine("<Tomador>");
      builder.AppendLine("<IdentificacaoTomador>");
      builder.AppendLine("<CpfCnpj>");
      if (xmlCpf != null)
        builder.AppendLine("<Cpf>" + Escapar(xmlCpf.Value) + "</Cpf>");
      else
        builder.AppendLine("<Cnpj>" + Escapar(xmlCnpj.Value) + "</Cnpj>");
      builder.AppendLine("</CpfCnpj>");
      if (!string.IsNullOrEmpty(xmlInscrMunicipal))
        builder.AppendLine("<InscricaoMunicipal>" + Escapar(xmlInscrMunicipal) + "</InscricaoMunicipal>");
      builder.AppendLine("</IdentificacaoTomador>");
      builder.AppendLine("<RazaoSocial>" + Escapar(elTomador.Element(XName.Get("RazaoSocial", xmlnsHost))?.Value) + "</RazaoSocial>");
      if (xmlEndereco != null)
      {
        builder.AppendLine("<Endereco>");
        builder.AppendLine("<Endereco>" + Escapar(xmlEndereco.Element(XName.Get("Endereco", xmlnsHost))?.Value) + "</Endereco>");
        // Numero is required inside Endereco, because .Value is read without a null check.
        builder.AppendLine("<Numero>" + Escapar(xmlEndereco.Element(XName.Get("Numero", xmlnsHost)).Value) + "</Numero>");
        // An existing but empty Complemento still produces a tag, since only a missing element
        // gives null.
        if (xmlEndereco.Element(XName.Get("Complemento", xmlnsHost))?.Value != null)
          builder.AppendLine("<Complemento>" + Escapar(xmlEndereco.Element(XName.Get("Complemento", xmlnsHost))?.Value) + "</Complemento>");
        builder.AppendLine("<Bairro>" + Escapar(xmlEndereco.Element(XName.Get("Bairro", xmlnsHost))?.Value) + "</Bairro>");
        builder.AppendLine("<CodigoMunicipio>" + Escapar(xmlEndereco.Element(XName.Get("CodigoMunicipio", xmlnsHost))?.Value) + "</CodigoMunicipio>");
        builder.AppendLine("<Uf>" + Escapar(xmlEndereco.Element(XName.Get("Uf", xmlnsHost))?.Value) + "</Uf>");
        builder.AppendLine("<CodigoPais>" + Escapar(xmlEndereco.Element(XName.Get("CodigoPais", xmlnsHost))?.Value) + "</CodigoPais>");
        builder.AppendLine("<Cep>" + Escapar(xmlEndereco.Element(XName.Get("Cep", xmlnsHost))?.Value) + "</Cep>");
        builder.AppendLine("</Endereco>");
      }
      if (xmlContato != null)
      {
        string? xtelefone = xmlContato.Element(XName.Get("Telefone", xmlnsHost))?.Value;
        string? xemail = xmlContato.Element(XName.Get("Email", xmlnsHost))?.Value;
        // Contato is written only when the telephone or email is non-empty. This builder reads the
        // element named Email.
        if (!string.IsNullOrEmpty(xtelefone) || !string.IsNullOrEmpty(xemail))
        {
          builder.AppendLine("<Contato>");
          if (!string.IsNullOrEmpty(xtelefone))
            builder.AppendLine("<Telefone>" + Escapar(xtelefone) + "</Telefone>");
          if (!string.IsNullOrEmpty(xemail))
            builder.AppendLine("<Email>" + Escapar(xemail) + "</Email>");
          builder.AppendLine("</Contato>");
        }
      }
      builder.AppendLine("</Tomador>");

      return builder.ToString();
    }

    /// <summary>
    /// Builds the national 1.01 NFSe document. NFSe holds infNFSe with the header fields, emit and
    /// valores, followed by DPS, which holds infDPS with its identification, prest, toma, serv and
    /// valores. The input must wrap the identification data and the EnviarLoteRpsEnvio lote under
    /// one root. Any failure is rethrown as Exception with the inner exception kept.
    /// </summary>
    private string TransformarXmlUnificadoEmXmlNacionalV101(string xmlPadrao)
    {
      StringBuilder xml = new();

      const string xmlnsTipos = "http://www.sped.fazenda.gov.br/nfse";

      try
      {
        XDocument documento = XDocument.Parse(xmlPadrao);

        XElement root = documento.Root ?? throw new ApplicationException("Elemento Raiz inexistente no envio Lote: " + xmlPadrao);

        // The input root must hold Ixvinia_Identificacao and EnviarLoteRpsEnvio as direct
        // children, both in the host namespace.
        XElement xmlElIdentificacao = root.Element(XName.Get("Ixvinia_Identificacao", xmlnsHost))
          ?? throw new ApplicationException("Nenhum elemento Ixvinia_Identificacao encontrado no XML: " + xmlPadrao);

        XElement xmlElEnvioRps = root.Element(XName.Get("EnviarLoteRpsEnvio", xmlnsHost))
          ?? throw new ApplicationException("Nenhum elemente EnviarLoteRpsEnvio encontrado no XML: " + xmlPadrao);

        XElement xmlElLote = xmlElEnvioRps.Element(XName.Get("LoteRps", xmlnsHost))
          ?? throw new ApplicationException("Elemento LoteRps não identificado no XML: " + xmlPadrao);

        XElement xmlElRelacaoRps = xmlElLote.Element(XName.Get("ListaRps", xmlnsHost))
          ?? throw new ApplicationException("Elemento ListaRps não identificado no XML: " + xmlPadrao);

        // As in the GerarNfseEnvio builder, the first ListaRps child is taken as the declaration
        // whatever its name, and an empty list throws from ElementAt.
        IEnumerable<XElement> rpsEnvio = xmlElRelacaoRps.Elements()
          ?? throw new ApplicationException("Nenhum Elemento InfDeclaracaoPrestacaoServico localizado no XML: " + xmlPadrao);

        XElement xmlElDeclaracao = rpsEnvio.ElementAt(0)
          ?? throw new ApplicationException("Nenhum Elemento Rps localizado no XML: " + xmlPadrao);

        XElement xmlElRps = xmlElDeclaracao.Element(XName.Get("Rps", xmlnsHost))
          ?? throw new ApplicationException("Não foi possível identificar o RPS para envio: " + xmlPadrao);

        XElement idRps = xmlElRps.Element(XName.Get("IdentificacaoRps", xmlnsHost))
          ?? throw new ApplicationException("Elemento IdentificacaoRps não encontrado: " + xmlPadrao);

        XElement xmlElPrestador = xmlElDeclaracao.Element(XName.Get("Prestador", xmlnsHost))
          ?? throw new ApplicationException("Elemento Prestador não localizado no XML: " + xmlPadrao);

        XElement xmlElEndPrestador = xmlElPrestador.Element(XName.Get("Ixvinia_EnderecoPrestador", xmlnsHost))
          ?? throw new ApplicationException("Elemento Ixvinia_EnderecoPrestador não encontrado: " + xmlPadrao);

        XElement xmlElTomador = xmlElDeclaracao.Element(XName.Get("TomadorServico", xmlnsHost))
          ?? throw new ApplicationException("Elemento TomadorServico não localizado no XML: " + xmlPadrao);


        XElement xmlElServico = xmlElDeclaracao.Element(XName.Get("Servico", xmlnsHost))
            ?? throw new ApplicationException("Elemento Servico não localizado no XML: " + xmlPadrao);

        XElement xmlElValores = xmlElServico.Element(XName.Get("Valores", xmlnsHost))
          ?? throw new ApplicationException("Elemento Valores não localizado no XML: " + xmlPadrao);

        XElement xmlElAmbiente = xmlElIdentificacao.Element(XName.Get("Ixvinia_Ambiente", xmlnsHost));

        XElement xmlElConstrucao = xmlElDeclaracao.Element(XName.Get("ConstrucaoCivil", xmlnsHost));

        // DataEmissao is looked up in the host namespace, then without one. A missing or
        // unparsable date gives the current time, which then feeds dhProc, dhEmi, dCompet and the
        // competence part of the key.
        XElement temp = xmlElRps.Element(XName.Get("DataEmissao", xmlnsHost)) ?? xmlElRps.Element(XName.Get("DataEmissao"));

        if (!DateTime.TryParse(temp?.Value, out DateTime dataEmissao))
          dataEmissao = DateTime.Now;

        // The prestador IBGE code is required. It becomes cLocEmi and the start of both keys.
        string? ibgePrestador = xmlElIdentificacao.Element(XName.Get("Ixvinia_IbgePrestador", xmlnsHost))?.Value;
        if (string.IsNullOrEmpty(ibgePrestador))
          throw new ApplicationException("Não foi possível obter o código IBGE do Prestador no XML padrão: " + xmlPadrao);

        string? regimeEspecial = xmlElDeclaracao.Element(XName.Get("RegimeEspecialTributacao", xmlnsHost))?.Value;

        // Ixvinia_Ambiente is required. Enum.Parse accepts a member name in any case or a numeric
        // value, and throws on anything else. The value is written below as the enum's integer.
        Modelo.Entidades.TipoAmbiente tpAmb = (Modelo.Entidades.TipoAmbiente)Enum.Parse(typeof(Modelo.Entidades.TipoAmbiente), xmlElAmbiente.Value, ignoreCase: true);

        // A missing or non-numeric Numero or Serie gives 0, which then appears zero-padded in the
        // keys.
        int.TryParse(idRps.Element(XName.Get("Numero", xmlnsHost))?.Value, out int nrodfse);
        int.TryParse(idRps.Element(XName.Get("Serie", xmlnsHost))?.Value, out int serie);
        var competencia = dataEmissao.ToString("yyMM");
        // Key pattern: IBGE code, literal 12, CNPJ, number padded to 13 digits, yyMM, number
        // padded to 9 digits. The IBGE code is a string, so its 0000000 pattern has no effect and
        // it is inserted as read. Number 42 appears as 0000000000042 and 000000042.
        var chDPS = string.Format("{0:0000000}12{1}{2:0000000000000}{3}{4:000000000}", ibgePrestador, _emitente.CNPJ, nrodfse, competencia, nrodfse);
        // The second key is the IBGE code, literal 2, CNPJ, the series padded to 5 digits and the
        // number padded to 15. Series 1 and number 42 give 00001 and 000000000000042.
        var chNFSe = string.Format("{0:0000000}2{1}{2:00000}{3:000000000000000}", ibgePrestador, _emitente.CNPJ, serie, nrodfse);
        // Only this key goes through UtilNFSe.CalcularDigitoInfNFSeNacional, and the string it
        // returns replaces the key before use.
        chDPS = UtilNFSe.CalcularDigitoInfNFSeNacional(chDPS);

        xml.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
        xml.AppendLine("<NFSe xmlns=\"" + xmlnsTipos + "\" versao=\"1.01\">");
        // infNFSe's Id is NFS followed by the chDPS key; infDPS's Id below is DPS followed by the
        // chNFSe key.
        xml.AppendLine("<infNFSe Id=\"NFS" + Escapar(chDPS) + "\">");
        xml.AppendLine("<xLocEmi>" + Escapar(xmlElIdentificacao.Element(XName.Get("Ixvinia_MunicipioPrestador", xmlnsHost))?.Value) + "</xLocEmi>");
        xml.AppendLine("<xLocPrestacao>" + Escapar(xmlElDeclaracao.Element(XName.Get("Ixvinia_LocalPrestacao", xmlnsHost))?.Value) + "</xLocPrestacao>");
        // nNFSe is always 0, and the processing fields that follow are fixed literals, not values
        // taken from the input.
        xml.AppendLine("<nNFSe>0</nNFSe>");
        xml.AppendLine("<cLocIncid>" + Escapar(xmlElServico.Element(XName.Get("MunicipioIncidencia", xmlnsHost))?.Value) + "</cLocIncid>");
        xml.AppendLine("<xLocIncid>" + Escapar(xmlElIdentificacao.Element(XName.Get("Ixvinia_MunicipioPrestador", xmlnsHost))?.Value) + "</xLocIncid>");
        // Dots are removed from the municipal taxation code, so '01.07.01' becomes '010701'. A
        // missing element gives an empty tag.
        xml.AppendLine("<xTribNac>" + Escapar(xmlElServico.Element(XName.Get("CodigoTributacaoMunicipio", xmlnsHost))?.Value.Replace(".", "")) + "</xTribNac>");
        xml.AppendLine("<verAplic>SIGR_1.00.205</verAplic>");
        xml.AppendLine("<ambGer>1</ambGer>");
        xml.AppendLine("<tpEmis>2</tpEmis>");
        xml.AppendLine("<cStat>100</cStat>");
        // The zzz part appends the UTC offset, such as -03:00. For a DateTime this offset is the
        // local machine's, not one read from the input.
        xml.AppendLine(string.Format("<dhProc>{0:yyyy-MM-ddTHH:mm:sszzz}</dhProc>", dataEmissao));
        xml.AppendLine(string.Format("<nDFSe>{0}</nDFSe>", nrodfse));
        // emit and the infNFSe valores are appended here, before DPS opens, and this order must be
        // kept to match the nesting.
        CreateEmitNFSe(xmlElPrestador, ref xml);
        CreateValoresInfNFSe(xmlElServico, xmlElValores, xmlElDeclaracao, ref xml);
        xml.AppendLine("<DPS xmlns=\"" + xmlnsTipos + "\" versao=\"1.01\">");
        xml.AppendLine("<infDPS Id=\"DPS" + Escapar(chNFSe) + "\">");
        // tpAmb is written as the enum's integer value, not its name.
        xml.AppendLine(string.Format("<tpAmb>{0}</tpAmb>", (int)tpAmb));
        xml.AppendLine(string.Format("<dhEmi>{0:yyyy-MM-ddTHH:mm:sszzz}</dhEmi>", dataEmissao));
        xml.AppendLine("<verAplic>SIGR_1.00.205</verAplic>");
        // serie is the parsed integer, so a series written as '001' comes out as 1.
        xml.AppendLine(string.Format("<serie>{0}</serie>", serie));
        xml.AppendLine(string.Format("<nDPS>{0}</nDPS>", nrodfse));
        xml.AppendLine(string.Format("<dCompet>{0:yyyy-MM-dd}</dCompet>", dataEmissao));
        xml.AppendLine("<tpEmit>1</tpEmit>");
        xml.AppendLine("<cLocEmi>" + Escapar(ibgePrestador) + "</cLocEmi>");
        // The helpers append prest, toma, serv and valores inside infDPS in this order.
        // CreateTomadorNFSe may leave out toma entirely.
        CreatePrestadorNFSe(xmlElPrestador, xmlElEndPrestador, xmlElDeclaracao, regimeEspecial, ref xml);
        CreateTomadorNFSe(xmlElTomador, ref xml);
        CreateServicoNFSe(xmlElServico, xmlElConstrucao, ref xml);
        CreateValoresNFSe(xmlElServico, xmlElValores, xmlElDeclaracao, ref xml);
        xml.AppendLine("</infDPS>");
        xml.AppendLine("</DPS>");
        xml.AppendLine("</infNFSe>");
        xml.Append("</NFSe>");

        return xml.ToString();
      }
      catch (Exception e)
      {
        throw new Exception("Falha ao gerar xml Padrão Nacional para SilTecnologia: " + e.Message, e);
      }
    }
    /// <summary>
    /// Writes emit from the emitter's CNPJ and name plus the prestador address group, which must
    /// exist. The area code is prepended only when both it and the phone are set and the phone has
    /// fewer than 10 characters: '11' with '987654321' gives '11987654321', while a 10-character
    /// phone is kept as is.
    /// </summary>
    private void CreateEmitNFSe(XElement elPrestador, ref StringBuilder xml)
    {
      XElement xmlElEndPrestador = elPrestador.Element(XName.Get("Ixvinia_EnderecoPrestador", xmlnsHost));

      string telefone = elPrestador.Element(XName.Get("Ixvinia_TelefonePrestador", xmlnsHost))?.Value;
      string dddPrestador = elPrestador.Element(XName.Get("Ixvinia_DDDPrestador", xmlnsHost))?.Value;
      var email = xmlElEndPrestador.Element(XName.Get("Ixvinia_Email", xmlnsHost))?.Value;
      if (!string.IsNullOrEmpty(telefone) && !string.IsNullOrEmpty(dddPrestador) && telefone.Length < 10)
        telefone = dddPrestador + telefone;

      xml.AppendLine("<emit>");
      // The CNPJ is written without escaping, while the name goes through Escapar.
      xml.AppendLine("<CNPJ>" + _emitente.CNPJ + "</CNPJ>");
      xml.AppendLine("<xNome>" + Escapar(_emitente.RazaoSocial) + "</xNome>");
      xml.AppendLine("<enderNac>");
      xml.AppendLine("<xLgr>" + Escapar(xmlElEndPrestador.Element(XName.Get("Ixvinia_Logradouro", xmlnsHost))?.Value) + "</xLgr>");
      xml.AppendLine("<nro>" + Escapar(xmlElEndPrestador.Element(XName.Get("Ixvinia_Numero", xmlnsHost))?.Value) + "</nro>");
      // xCpl appears only for a non-empty complement. The other address tags are always written,
      // and are empty when their source is missing.
      if (!string.IsNullOrEmpty(xmlElEndPrestador.Element(XName.Get("Ixvinia_Complemento", xmlnsHost))?.Value))
        xml.AppendLine("<xCpl>" + Escapar(xmlElEndPrestador.Element(XName.Get("Ixvinia_Complemento", xmlnsHost))?.Value) + "</xCpl>");
      xml.AppendLine("<xBairro>" + Escapar(xmlElEndPrestador.Element(XName.Get("Ixvinia_Bairro", xmlnsHost))?.Value) + "</xBairro>");
      xml.AppendLine("<cMun>" + Escapar(xmlElEndPrestador.Element(XName.Get("Ixvinia_CodMunicipio", xmlnsHost))?.Value) + "</cMun>");
      xml.AppendLine("<UF>" + Escapar(xmlElEndPrestador.Element(XName.Get("Ixvinia_UF", xmlnsHost))?.Value) + "</UF>");
      xml.AppendLine("<CEP>" + Escapar(xmlElEndPrestador.Element(XName.Get("Ixvinia_Cep", xmlnsHost))?.Value) + "</CEP>");
      xml.AppendLine("</enderNac>");
      if (!string.IsNullOrEmpty(telefone))
        xml.AppendLine("<fone>" + Escapar(telefone) + "</fone>");
      // The email is written as read here, whereas prest passes it through UtilNFSe.GetFirstEmail.
      if (!string.IsNullOrEmpty(email))
        xml.AppendLine("<email>" + Escapar(email) + "</email>");
      xml.AppendLine("</emit>");
    }

    /// <summary>
    /// Writes the valores group inside infNFSe. Amounts are parsed after a dot-to-comma swap under
    /// the current culture, and an absent or unparsable amount counts as 0.
    /// </summary>
    private void CreateValoresInfNFSe(XElement elServico, XElement elValores, XElement elDeclaracao, ref StringBuilder xml)
    {
      XElement xmlElTotTrib = elValores.Element(XName.Get("Ixvinia_TotTrib", xmlnsHost))?.Element(XName.Get("Ixvinia_vTotTrib", xmlnsHost));

      decimal vFedTrib = 0, vEstTrib = 0, vMunTrib = 0;

      decimal.TryParse(elValores.Element(XName.Get("ValorDeducoes", xmlnsHost))?.Value.Replace('.', ','), out decimal vDeducoes);
      decimal.TryParse(elValores.Element(XName.Get("DescontoIncondicionado", xmlnsHost))?.Value.Replace('.', ','), out decimal vDescIncond);
      decimal.TryParse(elValores.Element(XName.Get("DescontoCondicionado", xmlnsHost))?.Value.Replace('.', ','), out decimal vDescCond);
      decimal.TryParse(elValores.Element(XName.Get("Ixvinia_BasePisCofins", xmlnsHost))?.Value.Replace('.', ','), out decimal vBc);
      decimal.TryParse(elValores.Element(XName.Get("Ixvinia_AliqPis", xmlnsHost))?.Value.Replace('.', ','), out decimal xPpis);
      decimal.TryParse(elValores.Element(XName.Get("ValorPis", xmlnsHost))?.Value.Replace('.', ','), out decimal vPis);
      decimal.TryParse(elValores.Element(XName.Get("Ixvinia_AliqCofins", xmlnsHost))?.Value.Replace('.', ','), out decimal xPcofins);
      decimal.TryParse(elValores.Element(XName.Get("ValorCofins", xmlnsHost))?.Value.Replace('.', ','), out decimal vCofins);
      decimal.TryParse(elValores.Element(XName.Get("ValorInss", xmlnsHost))?.Value.Replace('.', ','), out decimal vINSS);
      decimal.TryParse(elValores.Element(XName.Get("ValorIr", xmlnsHost))?.Value.Replace('.', ','), out decimal vIr);
      decimal.TryParse(elValores.Element(XName.Get("ValorCsll", xmlnsHost))?.Value.Replace('.', ','), out decimal vCsll);
      decimal.TryParse(elValores.Element(XName.Get("OutrasRetencoes", xmlnsHost))?.Value.Replace('.', ','), out decimal vOutros);
      decimal.TryParse(elServico.Element(XName.Get("Ixvinia_ValorIssRetido", xmlnsHost))?.Value.Replace('.', ','), out decimal vIssRet);
      decimal.TryParse(elValores.Element(XName.Get("Aliquota", xmlnsHost))?.Value.Replace('.', ','), out decimal pAliqApl);

      //valor estimado de tributo elemento totTrib

      if (xmlElTotTrib != null)
      {
        decimal.TryParse(xmlElTotTrib.Element(XName.Get("Ixvinia_vTotTribFed", xmlnsHost))?.Value.Replace('.', ','), out vFedTrib);
        decimal.TryParse(xmlElTotTrib.Element(XName.Get("Ixvinia_vTotTribEst", xmlnsHost))?.Value.Replace('.', ','), out vEstTrib);
        decimal.TryParse(xmlElTotTrib.Element(XName.Get("Ixvinia_vTotTribMun", xmlnsHost))?.Value.Replace('.', ','), out vMunTrib);
      }

      // This sum covers the federal taxes, other retentions and the withheld ISS. Deductions,
      // discounts and the tax estimates are not included. For example, PIS 6.50 and COFINS 30
      // give 36.50.
      decimal vTotRet = vPis + vCofins + vINSS + vIr + vCsll + vOutros + vIssRet;

      // Only the exact text '1' skips the tax block. A missing element gives null, which is not
      // '1', so the block is written in that case.
      String opSimpNac = elDeclaracao.Element(XName.Get("OptanteSimplesNacional", xmlnsHost))?.Value;

      // Abertura Valores 
      xml.AppendLine("<valores>");
      //Inicio Elementos exclusivos caso seja uma nota de não optante pelo simples nacional ou tenha imposto a ser retido
      if (opSimpNac != "1")
      {
        xml.AppendLine("<vBC>" + Escapar(elServico.Element(XName.Get("Ixvinia_BaseCalculo", xmlnsHost))?.Value) + "</vBC>");
        // The rate is written with two decimals in invariant format, so 2 gives 2.00 and a missing
        // rate gives 0.00. vBC and vISSQN are copied as read.
        xml.AppendLine("<pAliqAplic>" + pAliqApl.ToString("0.00", CultureInfo.InvariantCulture) + "</pAliqAplic>");
        xml.AppendLine("<vISSQN>" + Escapar(elValores.Element(XName.Get("ValorIss", xmlnsHost))?.Value) + "</vISSQN>");
        if (vTotRet > 0)
        {
          xml.AppendLine("<vTotalRet>" + vTotRet.ToString("#0.00", CultureInfo.InvariantCulture) + "</vTotalRet>");
        }
      }
      //Fim dos elementos exclusivos
      xml.AppendLine("<vLiq>" + Escapar(elServico.Element(XName.Get("Ixvinia_ValorLiquidoNfse", xmlnsHost))?.Value) + "</vLiq>");
      xml.AppendLine("</valores>");
    }

    /// <summary>
    /// Writes prest. Unlike emit, it prepends the area code whenever that code is non-empty: '11'
    /// with '987654321' gives '11987654321', and '11' with no phone gives '11'. regimeEspecial is
    /// written as passed, and is empty when null.
    /// </summary>
    private void CreatePrestadorNFSe(XElement elPrestador, XElement elEndPrestador, XElement elDeclaracao, string regimeEspecial, ref StringBuilder xml)
    {
      string opSimpNac = elDeclaracao.Element(XName.Get("OptanteSimplesNacional", xmlnsHost))?.Value;
      string dddPrestador = elPrestador.Element(XName.Get("Ixvinia_DDDPrestador", xmlnsHost))?.Value;
      string telefone = elPrestador.Element(XName.Get("Ixvinia_TelefonePrestador", xmlnsHost))?.Value;
      string email = elEndPrestador.Element(XName.Get("Ixvinia_Email", xmlnsHost))?.Value;
      string caepf = elPrestador.Element(XName.Get("CAEPF", xmlnsHost))?.Value;
      if (!string.IsNullOrEmpty(dddPrestador))
        telefone = dddPrestador + telefone;

      xml.AppendLine("<prest>");
      xml.AppendLine("<CNPJ>" + _emitente.CNPJ + "</CNPJ>");
      if (!string.IsNullOrEmpty(caepf))
        xml.AppendLine("<CAEPF>" + Escapar(caepf) + "</CAEPF>");
      // IM is written only for a non-blank registration, and is not escaped.
      if (!string.IsNullOrWhiteSpace(_emitente.InscricaoMunicipal))
      {
        xml.AppendLine("<IM>" + _emitente.InscricaoMunicipal + "</IM>");
      }
      if (!string.IsNullOrEmpty(telefone))
        xml.AppendLine("<fone>" + Escapar(telefone) + "</fone>");
      if (!string.IsNullOrEmpty(email))
        xml.AppendLine("<email>" + Escapar(UtilNFSe.GetFirstEmail(email)) + "</email>");
      xml.AppendLine("<regTrib>");
      xml.AppendLine("<opSimpNac>" + Escapar(opSimpNac) + "</opSimpNac>");
      // regApTribSN is added only when opSimpNac is exactly '3'.
      if (opSimpNac == "3")
        xml.AppendLine("<regApTribSN>" + Escapar(elDeclaracao.Element(XName.Get("Ixvinia_RegTpTribSN", xmlnsHost))?.Value) + "</regApTribSN>");
      xml.AppendLine("<regEspTrib>" + Escapar(regimeEspecial) + "</regEspTrib>");
      xml.AppendLine("</regTrib>");
      xml.Append("</prest>");
    }

    /// <summary>
    /// Writes toma. Endereco and its Uf are required: a missing one throws NullReferenceException.
    /// A missing IdentificacaoTomador or CpfCnpj throws ApplicationException carrying the tomador
    /// XML.
    /// </summary>
    private void CreateTomadorNFSe(XElement elTomador, ref StringBuilder xml)
    {
      XElement xmlElEndereco = elTomador.Element(XName.Get("Endereco", xmlnsHost));
      XElement xmlElContato = elTomador.Element(XName.Get("Contato", xmlnsHost));
      string uf = xmlElEndereco.Element(XName.Get("Uf", xmlnsHost))?.Value;


      XElement xmlElId = elTomador.Element(XName.Get("IdentificacaoTomador", xmlnsHost))
        ?? throw new ApplicationException(string.Format("Elemento IdentificacaoTomador não encontrado no XML: {0}", elTomador));
      XElement xmlElCpfCnpj = xmlElId.Element(XName.Get("CpfCnpj", xmlnsHost))
        ?? throw new ApplicationException(string.Format("Elemento CpfCnpj do Tomador não encontrado no XML: {0}", elTomador));

      var xmlCpf = xmlElCpfCnpj.Element(XName.Get("Cpf", xmlnsHost));
      var xmlCnpj = xmlElCpfCnpj.Element(XName.Get("Cnpj", xmlnsHost));
      var xmlNif = xmlElCpfCnpj.Element(XName.Get("NIF", xmlnsHost));

      // Pula se a Identificação do Tomador estiver zero preenchida
      if (((xmlCpf != null) && (string.IsNullOrWhiteSpace(xmlCpf.Value) || !UtilNFSe.IsNotJustZeros(xmlCpf.Value))) ||
         ((xmlCnpj != null) && (string.IsNullOrWhiteSpace(xmlCnpj.Value) || !UtilNFSe.IsNotJustZeros(xmlCnpj.Value))) ||
         ((xmlNif != null) && (string.IsNullOrWhiteSpace(xmlNif.Value) || !UtilNFSe.IsNotJustZeros(xmlNif.Value))))
      {
        // A present identifier that is blank or all zeros makes the method return before writing
        // anything, so the DPS gets no toma group. When none of Cpf, Cnpj or NIF exists, toma is
        // still written, just without an identifier.
        return;
      }

      xml.AppendLine("<toma>");
      string? caepf = xmlElId.Element(XName.Get("CAEPF", xmlnsHost))?.Value;
      // Precedence is Cpf, then Cnpj, then NIF, and only one of them is written.
      if (xmlCpf != null)
        xml.AppendLine("<CPF>" + Escapar(xmlCpf.Value) + "</CPF>");
      else if (xmlCnpj != null)
        xml.AppendLine("<CNPJ>" + Escapar(xmlCnpj.Value) + "</CNPJ>");
      else if (xmlNif != null)
        xml.AppendLine("<NIF>" + Escapar(xmlNif.Value) + "</NIF>");

      if (!string.IsNullOrEmpty(caepf))
        xml.AppendLine("<CAEPF>" + Escapar(caepf) + "</CAEPF>");
      if (xmlElId.Element(XName.Get("InscricaoMunicipal", xmlnsHost)) != null && !string.IsNullOrEmpty(xmlElId.Element(XName.Get("InscricaoMunicipal", xmlnsHost))?.Value))
        xml.AppendLine("<IM>" + Escapar(xmlElId.Element(XName.Get("InscricaoMunicipal", xmlnsHost))?.Value) + "</IM>");
      xml.AppendLine("<xNome>" + Escapar(elTomador.Element(XName.Get("RazaoSocial", xmlnsHost))?.Value) + "</xNome>");
      xml.AppendLine("<end>");
      // Uf EX, in any case, selects the foreign address with country, postal code, city and
      // region. Any other Uf gives the national group with municipality and CEP. The street fields
      // follow in both cases.
      if (uf.Equals("EX", StringComparison.OrdinalIgnoreCase))
      {
        xml.AppendLine("<endExt>");
        xml.AppendLine("<cPais>" + Escapar(xmlElEndereco.Element(XName.Get("CodigoPais", xmlnsHost))?.Value) + "</cPais>");
        xml.AppendLine("<cEndPost>" + Escapar(xmlElEndereco.Element(XName.Get("Cep", xmlnsHost))?.Value) + "</cEndPost>");
        xml.AppendLine("<xCidade>" + Escapar(xmlElEndereco.Element(XName.Get("Ixvinia_Cidade", xmlnsHost))?.Value) + "</xCidade>");
        xml.AppendLine("<xEstProvReg>" + Escapar(xmlElEndereco.Element(XName.Get("Ixvinia.UfExterior", xmlnsHost))?.Value) + "</xEstProvReg>");
        xml.AppendLine("</endExt>");
      }
      else
      {
        xml.AppendLine("<endNac>");
        xml.AppendLine("<cMun>" + Escapar(xmlElEndereco.Element(XName.Get("CodigoMunicipio", xmlnsHost))?.Value) + "</cMun>");
        xml.AppendLine("<CEP>" + Escapar(xmlElEndereco.Element(XName.Get("Cep", xmlnsHost))?.Value) + "</CEP>");
        xml.AppendLine("</endNac>");
      }
      xml.AppendLine("<xLgr>" + Escapar(xmlElEndereco.Element(XName.Get("Endereco", xmlnsHost))?.Value) + "</xLgr>");
      xml.AppendLine("<nro>" + Escapar(xmlElEndereco.Element(XName.Get("Numero", xmlnsHost))?.Value) + "</nro>");
      if (!string.IsNullOrEmpty(xmlElEndereco.Element(XName.Get("Complemento", xmlnsHost))?.Value))
        xml.AppendLine("<xCpl>" + Escapar(xmlElEndereco.Element(XName.Get("Complemento", xmlnsHost))?.Value) + "</xCpl>");
      xml.AppendLine("<xBairro>" + Escapar(xmlElEndereco.Element(XName.Get("Bairro", xmlnsHost))?.Value) + "</xBairro>");
      xml.AppendLine("</end>");
      if (xmlElContato != null)
      {
        string? dddTomador = xmlElContato.Element(XName.Get("Ixvinia_DDDTomador", xmlnsHost))?.Value;
        string? telefone = xmlElContato.Element(XName.Get("Telefone", xmlnsHost))?.Value;
        string? email = xmlElContato.Element(XName.Get("Email", xmlnsHost))?.Value;
        // The phone is written as read, and the email passes through UtilNFSe.GetFirstEmail.
        if (!string.IsNullOrEmpty(telefone))
          xml.AppendLine("<fone>" + Escapar(telefone) + "</fone>");
        if (!string.IsNullOrEmpty(email))
          xml.AppendLine("<email>" + Escapar(UtilNFSe.GetFirstEmail(email)) + "</email>");
      }

      xml.Append("</toma>");
    }

    /// <summary>
    /// Writes serv: the location, the service codes, then the optional obra and optional
    /// complementary info. MunicipioIncidencia fills cLocPrestacao, and the codes lose their dots,
    /// so an NBS of '1.0101.10' becomes '1010110'.
    /// </summary>
    private void CreateServicoNFSe(XElement elServico, XElement elConstrucao, ref StringBuilder xml)
    {
      string paisPrestacao = elServico.Element(XName.Get("Ixvinia_PaisPrestacao", xmlnsHost))?.Value;
      string observacoes = elServico.Element(XName.Get("Ixvinia_Observacoes", xmlnsHost))?.Value;
      // ConstrucaoCivil is optional. When it is absent, no obra group or ART is written.
      string codigoObra = elConstrucao?.Element(XName.Get("CodigoObra", xmlnsHost))?.Value;
      string art = elConstrucao?.Element(XName.Get("Art", xmlnsHost))?.Value;
      // Ixvinia_ItensServico must exist and hold at least one item: Elements() on a missing
      // element throws, and ElementAt(0) throws on an empty list. Only the first item's internal
      // code is used.
      IEnumerable<XElement> lstItensServico = elServico.Element(XName.Get("Ixvinia_ItensServico", xmlnsHost)).Elements();
      string codigoInterno = string.Empty;
      if (lstItensServico != null)
      {
        XElement? item = lstItensServico.ElementAt(0);
        if (item != null)
          codigoInterno = item.Element(XName.Get("Ixvinia_CodigoInterno", xmlnsHost))?.Value;
      }
      xml.AppendLine("<serv>");
      xml.AppendLine("<locPrest>");
      xml.AppendLine("<cLocPrestacao>" + Escapar(elServico.Element(XName.Get("MunicipioIncidencia", xmlnsHost))?.Value) + "</cLocPrestacao>");
      if (!string.IsNullOrEmpty(paisPrestacao))
        xml.AppendLine("<cPaisPrestacao>" + Escapar(paisPrestacao) + "</cPaisPrestacao>");
      xml.AppendLine("</locPrest>");
      xml.AppendLine("<cServ>");

      string? cTribNac = elServico.Element(XName.Get("CodigoTributacaoMunicipio", xmlnsHost))?.Value.Replace(".", "");
      xml.AppendLine("<cTribNac>" + Escapar(cTribNac) + "</cTribNac>");

      if (!string.IsNullOrEmpty(elServico.Element(XName.Get("Ixvinia_cTribMun", xmlnsHost))?.Value))
        xml.AppendLine("<cTribMun>" + Escapar(elServico.Element(XName.Get("Ixvinia_cTribMun", xmlnsHost))?.Value) + "</cTribMun>");

      xml.AppendLine("<xDescServ>" + Escapar(elServico.Element(XName.Get("Discriminacao", xmlnsHost))?.Value) + "</xDescServ>");
      string? cNBS = elServico.Element(XName.Get("CodigoNbs", xmlnsHost))?.Value.Replace(".", "");
      // cNBS is always written, and is empty when CodigoNbs is missing.
      xml.AppendLine("<cNBS>" + Escapar(cNBS) + "</cNBS>");

      if (!string.IsNullOrEmpty(codigoInterno))
        xml.AppendLine("<cIntContrib>" + Escapar(codigoInterno) + "</cIntContrib>");
      xml.AppendLine("</cServ>");

      // obra requires a non-empty CodigoObra, which guarantees that CreateObraNFSe receives an
      // existing construction element.
      if (!string.IsNullOrEmpty(codigoObra))
        CreateObraNFSe(elConstrucao, ref xml);

      if (!string.IsNullOrEmpty(art) || !string.IsNullOrEmpty(observacoes))
        CreateInfoComplNFSe(art, observacoes, ref xml);

      xml.Append("</serv>");
    }

    /// <summary>
    /// Writes the valores group inside infDPS: the service value, the optional discounts, municipal
    /// taxation and totTrib.
    /// </summary>
    private void CreateValoresNFSe(XElement elServico, XElement elValores, XElement? elDeclaracao, ref StringBuilder xml)
    {
      XElement? xmlElTotTribGrupo = elServico.Element(XName.Get("Ixvinia_TotTrib", xmlnsHost));
      XElement? xmlElTotTrib = xmlElTotTribGrupo?.Element(XName.Get("Ixvinia_vTotTrib", xmlnsHost));

      decimal vFedTrib = 0, vEstTrib = 0, vMunTrib = 0;

      int.TryParse(elValores.Element(XName.Get("Ixvinia_PisCofinsRet", xmlnsHost))?.Value, out int tribISSQN_PisCofins);
      if (tribISSQN_PisCofins == 0) tribISSQN_PisCofins = 2;
      decimal.TryParse(elValores.Element(XName.Get("DescontoIncondicionado", xmlnsHost))?.Value.Replace('.', ','), out decimal vDescIncond);
      decimal.TryParse(elValores.Element(XName.Get("DescontoCondicionado", xmlnsHost))?.Value.Replace('.', ','), out decimal vDescCond);
      decimal.TryParse(elValores.Element(XName.Get("Ixvinia_BasePisCofins", xmlnsHost))?.Value.Replace('.', ','), out decimal vBc);
      decimal.TryParse(elValores.Element(XName.Get("Ixvinia_AliqPis", xmlnsHost))?.Value.Replace('.', ','), out decimal xPpis);
      decimal.TryParse(elValores.Element(XName.Get("ValorPis", xmlnsHost))?.Value.Replace('.', ','), out decimal vPis);
      decimal.TryParse(elValores.Element(XName.Get("Ixvinia_AliqCofins", xmlnsHost))?.Value.Replace('.', ','), out decimal xPcofins);
      decimal.TryParse(elValores.Element(XName.Get("ValorCofins", xmlnsHost))?.Value.Replace('.', ','), out decimal vCofins);
      decimal.TryParse(elValores.Element(XName.Get("ValorInss", xmlnsHost))?.Value.Replace('.', ','), out decimal vInss);
      decimal.TryParse(elValores.Element(XName.Get("ValorIr", xmlnsHost))?.Value.Replace('.', ','), out decimal vIr);
      decimal.TryParse(elValores.Element(XName.Get("ValorCsll", xmlnsHost))?.Value.Replace('.', ','), out decimal vCsll);
      decimal.TryParse(elValores.Element(XName.Get("Aliquota", xmlnsHost))?.Value.Replace('.', ','), out decimal pAliqApl);
      int.TryParse(elServico.Element(XName.Get("IssRetido", xmlnsHost))?.Value, out int tribISSQN);

      // The withholding flag is inverted into tpRetISSQN: IssRetido '1' gives 2, and any other
      // value, including missing or unparsable, gives 1.
      if (tribISSQN == 1) tribISSQN = 2; else tribISSQN = 1;

      //valor estimado de tributo elemento totTrib

      if (xmlElTotTrib != null)
      {
        decimal.TryParse(xmlElTotTrib.Element(XName.Get("Ixvinia_vTotTribFed", xmlnsHost))?.Value.Replace('.', ','), out vFedTrib);
        decimal.TryParse(xmlElTotTrib.Element(XName.Get("Ixvinia_vTotTribEst", xmlnsHost))?.Value.Replace('.', ','), out vEstTrib);
        decimal.TryParse(xmlElTotTrib.Element(XName.Get("Ixvinia_vTotTribMun", xmlnsHost))?.Value.Replace('.', ','), out vMunTrib);
      }

      // Abertura Valores 
      xml.AppendLine("<valores>");
      xml.AppendLine("<vServPrest>");
      xml.AppendLine("<vServ>" + Escapar(elValores.Element(XName.Get("ValorServicos", xmlnsHost))?.Value) + "</vServ>");
      xml.AppendLine("</vServPrest>");
      //Inicio dos Elementos exclusivos caso a Nota tenha Descontos Condicionados e/ou Incondicionados
      if (vDescIncond > 0 || vDescCond > 0)
      {
        xml.AppendLine("<vDescCondIncond>");
        // Each discount appears only when above zero. Both formats give two decimals, so 5 becomes
        // 5.00.
        if (vDescIncond > 0)
          xml.AppendLine("<vDescIncond>" + vDescIncond.ToString("#0.00", CultureInfo.InvariantCulture) + "</vDescIncond>");
        if (vDescCond > 0)
          xml.AppendLine("<vDescCond>" + vDescCond.ToString("0.00", CultureInfo.InvariantCulture) + "</vDescCond>");
        xml.AppendLine("</vDescCondIncond>");
      }
      //Fim dos elementos exclusivos
      xml.AppendLine("<trib>");
      // ExigibilidadeIss is written as its integer, or 0 when missing or non-numeric. Only the
      // value 2 adds tpImunidade.
      int.TryParse(elServico.Element(XName.Get("ExigibilidadeIss", xmlnsHost))?.Value, out int tribMunISSQN);

      xml.AppendLine("<tribMun>");
      xml.AppendLine($"    <tribISSQN>{tribMunISSQN}</tribISSQN>");
      if (tribMunISSQN == 2)
        xml.AppendLine("    <tpImunidade>" + Escapar(elServico.Element(XName.Get("Ixvinia_TpImunidade", xmlnsHost))?.Value) + "</tpImunidade>");

      xml.AppendLine($"    <tpRetISSQN>{tribISSQN}</tpRetISSQN>");
      xml.AppendLine("</tribMun>");

      xml.AppendLine("<totTrib>");
      // When the Ixvinia_TotTrib group exists, indTotTrib is written only if its source element
      // does. When the group is absent, a fixed pTotTribSN literal is written instead.
      if (xmlElTotTribGrupo != null)
      {
        if (xmlElTotTribGrupo.Element(XName.Get("Ixvinia_IndTotTrib", xmlnsHost)) != null)
          xml.AppendLine("<indTotTrib>" + Escapar(xmlElTotTribGrupo.Element(XName.Get("Ixvinia_IndTotTrib", xmlnsHost))?.Value) + "</indTotTrib>");
      }
      else
      {
        xml.AppendLine("<pTotTribSN>14.03</pTotTribSN>");
      }
      xml.AppendLine("</totTrib>");

      xml.AppendLine("</trib>");
      xml.Append("</valores>");
    }

    /// <summary>
    /// Writes obra: an optional inscImobFisc first, then cObra when CodigoObra is non-empty,
    /// otherwise an address group. CreateServicoNFSe calls this only with a non-empty CodigoObra,
    /// so that call always writes cObra.
    /// </summary>
    private void CreateObraNFSe(XElement elConstrucao, ref StringBuilder xml)
    {
      xml.AppendLine("<obra>");
      string codObra = elConstrucao.Element(XName.Get("CodigoObra",xmlnsHost))?.Value;
      string inscImobFis = elConstrucao.Element(XName.Get("Ixvinia_InscImobFisc",xmlnsHost))?.Value;
      if (!string.IsNullOrEmpty(inscImobFis))
        xml.AppendLine("<inscImobFisc>" + Escapar(inscImobFis) + "</inscImobFisc>");
      if (!string.IsNullOrEmpty(codObra))
      {
        xml.AppendLine("<cObra>" + Escapar(codObra) + "</cObra>");
      }
      else
      {
        xml.AppendLine("<end>");
        // The foreign branch is chosen by an unqualified Ixvinia_Cidade_Exterior_Obra with a
        // non-empty value. Its CEP is also read unqualified, while the city and region use the
        // host namespace.
        if (elConstrucao.Element(XName.Get("Ixvinia_Cidade_Exterior_Obra")) != null && !string.IsNullOrEmpty(elConstrucao.Element(XName.Get("Ixvinia_Cidade_Exterior_Obra"))?.Value))
        {
          xml.AppendLine("<endExt>");
          xml.AppendLine("<cEndPost>" + Escapar(elConstrucao.Element(XName.Get("Ixvinia_Cep_Obra"))?.Value) + "</cEndPost>");
          xml.AppendLine("<xCidade>" + Escapar(elConstrucao.Element(XName.Get("Ixvinia_Cidade_Exterior_Obra", xmlnsHost))?.Value) + "</xCidade>");
          xml.AppendLine("<xEstProvReg>" + Escapar(elConstrucao.Element(XName.Get("Ixvinia_Estado_Regiao_Exterior_Obra", xmlnsHost))?.Value) + "</xEstProvReg>");
          xml.AppendLine("</endExt>");
        }
        else
          xml.AppendLine("<CEP>" + Escapar(elConstrucao.Element(XName.Get("Ixvinia_Cep_Obra", xmlnsHost))?.Value) + "</CEP>");
        xml.AppendLine("<xLgr>" + Escapar(elConstrucao.Element(XName.Get("Ixvinia_Logradouro_Obra", xmlnsHost))?.Value) + "</xLgr>");
        xml.AppendLine("<nro>" + Escapar(elConstrucao.Element(XName.Get("Ixvinia_Logradouro_Numero_Obra", xmlnsHost))?.Value) + "</nro>");
        if (!string.IsNullOrEmpty(elConstrucao.Element(XName.Get("Ixvinia_Logradouro_Complemento_Obra", xmlnsHost))?.Value))
          xml.AppendLine("<xCpl>" + Escapar(elConstrucao.Element(XName.Get("Ixvinia_Logradouro_Complemento_Obra", xmlnsHost))?.Value) + "</xCpl>");
        xml.AppendLine("<xBairro>" + Escapar(elConstrucao.Element(XName.Get("Ixvinia_Bairro_Obra", xmlnsHost))?.Value) + "</xBairro>");
        xml.AppendLine("</end>");
      }
      xml.Append("</obra>");
    }

    /// <summary>
    /// Writes infoCompl with the ART as idDocTec and the observations as xInfComp, each only when
    /// non-empty. The caller makes sure at least one of them is set.
    /// </summary>
    private void CreateInfoComplNFSe(string? codArt, string? ixviniaObs, ref StringBuilder xml)
    {
      xml.AppendLine("<infoCompl>");
      if (!string.IsNullOrEmpty(codArt))
        xml.AppendLine("<idDocTec>" + Escapar(codArt) + "</idDocTec>");
      if (!string.IsNullOrEmpty(ixviniaObs))
        xml.AppendLine("<xInfComp>" + Escapar(ixviniaObs) + "</xInfComp>");
      xml.AppendLine("</infoCompl>");
    }
  }
}
