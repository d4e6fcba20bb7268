/*
 * Converts a standard input XML into one of three outgoing lot layouts, and turns an outgoing lot
 * text into a signed LoteNFSe. SetConfiguracao must run first, and SetarCodIbgePrestador before
 * any builder whose output depends on it, because almost every method reads _emitente, _webService
 * or codIbgePrestador. TransformarXmlLotePadraoEmXmlEspecifico picks a string builder by
 * _emitente.VersaoNfse and writes the lot tag by tag from elements in xmlnsPadrao. ObterLote picks
 * the matching reader by the same version: it strips signature content from the input into
 * _xmlLote, reads the lot number and each Rps into the shared _loteAProcessar, then signs; only
 * the default path also validates against schemas. _xmlLote and _mensagemErro are instance state
 * passed between these private steps, so those steps depend on the order in which the entry points
 * call them.
 */
using MelleVik.Aplicacao.NFSe.Schema;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using MelleVik.Modelo.Repositorios;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web.Services.Description;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

namespace MelleVik.Aplicacao.NFSe.Processador.Ginfes
{
  /// <summary>
  /// Implements both lot-processing interfaces with one set of fields. Configuration comes through
  /// SetConfiguracao rather than the constructor, so an instance built with only a
  /// TipoProcessamento has null _emitente, _webService and _repoLoteNFse until that call.
  /// </summary>
  public class ProcessadorLoteNFSeGinfes : IProcessadorLoteNFSe, IProcessadorGissOnLine
  {
    /// <summary>
    /// Fixed at construction. It decides only which AssinadorXMLGinfes helper prepares the incoming
    /// text before parsing, RpsAssinado versus any other value, in ObterLoteGinfes, ObterLoteV203
    /// and ObterLoteV204.
    /// </summary>
    private readonly TipoProcessamento _tipoProcessamento;
    /// <summary>
    /// Working copy of the lot text. The ObterLote* methods set it to the prepared unsigned text,
    /// and each processing step parses it again. AssinarXML overwrites it with the signed text,
    /// while the V203 and V204 signing steps leave it unsigned and store their result only on
    /// _loteAProcessar.
    /// </summary>
    private string _xmlLote;
    /// <summary>
    /// Per-note scratch message. Each note loop resets it to null, the SetarDadosGerais* methods
    /// append to it, and the loop then adds it to _loteAProcessar.MensagemErro; a non-empty value
    /// marks the lot RpsComErro.
    /// </summary>
    private string _mensagemErro;
    /// <summary>
    /// Set by SetConfiguracao. It drives version dispatch and supplies the CNPJ, InscricaoMunicipal
    /// and Id written into every generated lot and note.
    /// </summary>
    private Emitente _emitente;
    /// <summary>
    /// The certificate passed to every AssinadorXMLGinfes created for signing; nothing else here
    /// uses it.
    /// </summary>
    private X509Certificate2 _certificateX509;
    private Certificado _certificado;
    /// <summary>
    /// Used only by ValidarSchema, to save the lot when schema validation fails.
    /// </summary>
    private IRepositorioLoteNFSe _repoLoteNFse;
    /// <summary>
    /// Copied onto the lot. ObterDadosRps_V204 also reads its TipoAmbiente to decide whether
    /// InfDeclaracaoPrestacaoServico gets an Id attribute.
    /// </summary>
    private WebServiceNFSe _webService;
    /// <summary>
    /// Created once with the instance and never replaced, so every ObterLote* call fills the same
    /// LoteNFSe. Emitente, certificate and web service are reassigned, notes are added through
    /// IncluirNotaFiscalServico, and messages are appended to MensagemErro.
    /// </summary>
    readonly LoteNFSe _loteAProcessar = new LoteNFSe();

    /// <summary>
    /// Set only through SetarCodIbgePrestador and null until then. ObterDadosRps compares it with a
    /// fixed literal to choose the InfRps Id format, and ObterDadosValoresServicoVersaoV203 does
    /// the same to choose the totTrib content; null matches neither.
    /// </summary>
    private string codIbgePrestador;

    /// <summary>
    /// The standard XML Schema instance namespace, declared with the xsi prefix on the root of the
    /// default-layout lot.
    /// </summary>
    private const string xmlnsxsi = @"http://www.w3.org/2001/XMLSchema-instance";
    /// <summary>
    /// Namespace of the lot root and its LoteRps element in the default and 2.03 layouts.
    /// ProcessaLote, ProcessarNotas and the V203 readers look LoteRps up in it. The 2.04 methods
    /// declare a local variable of the same name, which hides this constant inside them.
    /// </summary>
    private const string xmlns = @"http://www.ginfes.com.br/servico_enviar_lote_rps_envio_v03.xsd";
    /// <summary>
    /// Namespace behind the tipos prefix, holding NumeroLote, ListaRps, Rps, InfRps and
    /// IdentificacaoRps in the default and 2.03 layouts. The readers use it to find those elements
    /// after parsing.
    /// </summary>
    private const string xmlnstipos = @"http://www.ginfes.com.br/tipos_v03.xsd";
    /// <summary>
    /// Namespace of the standard input XML that the default, 2.03 and 2.04 builders read every
    /// field from.
    /// </summary>
    private const string xmlnsPadrao = "http://www.ixvinia.com.br/HostNFe";

    /// <summary>
    /// Fixes only the processing type; nothing else is usable until SetConfiguracao runs.
    /// </summary>
    public ProcessadorLoteNFSeGinfes( TipoProcessamento tipoProcessamento )
    {
      _tipoProcessamento = tipoProcessamento;
    }

    /// <summary>
    /// Entry point that turns an already specific lot text into a LoteNFSe. It first copies the
    /// configuration onto _loteAProcessar, so SetConfiguracao must have run; otherwise reading
    /// _emitente.VersaoNfse throws NullReferenceException.
    /// </summary>
    public LoteNFSe ObterLote( string xmlLote )
    {
      _loteAProcessar.Emitente = _emitente;
      _loteAProcessar.Certificado = _certificado;
      _loteAProcessar.WebService = _webService;

      // VersaoSemanticaCNS and unknown versions use the default reader.
      // TransformarXmlLotePadraoEmXmlEspecifico handles VersaoSemanticaCNS differently and returns
      // an empty string for it. ObterLoteV203 and ObterLoteV204 repeat the three assignments
      // above, setting the same fields to the same values.
      switch (_emitente.VersaoNfse)
      {
        case VersaoSchemaNfse.VersaoGinfesPadrao:
        case VersaoSchemaNfse.VersaoSemanticaCNS:
          return ObterLoteGinfes(xmlLote);
        case VersaoSchemaNfse.VersaoGinfes203:
          return ObterLoteV203( xmlLote );
        case VersaoSchemaNfse.VersaoGinfes204:
          return ObterLoteV204( xmlLote );
        default:
          return ObterLoteGinfes(xmlLote);
      }
    }


    #region [ Métodos ]

    /// <summary>
    /// Stores the collaborators that every later call uses. Nothing is checked here; a null
    /// emitente or certificate surfaces later as a NullReferenceException inside the builders or
    /// the signer.
    /// </summary>
    public void SetConfiguracao( Emitente emitente, Certificado certificado, X509Certificate2 certificateX509, IRepositorioLoteNFSe repoLoteNFse,
      WebServiceNFSe webService, string xmlAdicional )
    {
      _emitente = emitente;
      _certificado = certificado;
      _certificateX509 = certificateX509;
      _repoLoteNFse = repoLoteNFse;
      _webService = webService;
    }

    /// <summary>
    /// Default-layout pipeline over _xmlLote: read the lot number, build one NotaFiscalServico per
    /// Rps, sign, then validate. ValidarSchema checks XmlLoteGerado, which only AssinarXML sets, so
    /// validation must come after signing. Because ProcessarNotas runs before AssinarXML, each
    /// stored NotaXml is copied from the unsigned text.
    /// </summary>
    private LoteNFSe ProcessaLote()
    {
      try
      {
        // Only LoteRps and NumeroLote matter here. A missing LoteRps or NumeroLote leaves
        // Sequencia at its previous value instead of failing.
        XDocument xmlDoc = XDocument.Parse( _xmlLote, LoadOptions.None );
        XElement elLote = xmlDoc.Root;
        XElement elLoteRps = elLote.Element( XName.Get( "LoteRps", xmlns ) );
        if (elLoteRps != null)
        {
          XElement elNumLote = elLoteRps.Element( XName.Get( "NumeroLote", xmlnstipos ) );
          if (elNumLote != null)
            _loteAProcessar.Sequencia = Convert.ToInt32( elNumLote.Value );
        }
      }
      catch (XmlException ex)
      {
        // Malformed text surfaces here with the parser message kept. Any other failure is
        // rewrapped below with the exception's full ToString, stack trace included, in the
        // message.
        throw new Exception( string.Format( "XmlException: ProcessaLote: {0}", ex.Message ) );
      }
      catch (Exception ex)
      {
        throw new Exception( "Não foi possível gerar o lote! " + ex.ToString() );
      }

      ProcessarNotas();

      AssinarXML();

      ValidarSchema();

      return _loteAProcessar;
    }

    /// <summary>
    /// Signs the LoteRps element inside the EnviarLoteRpsEnvio root, as the arguments name them.
    /// The signed text then becomes both the new _xmlLote and the lot's generated XML, so anything
    /// reading _xmlLote afterwards sees the signed version.
    /// </summary>
    private void AssinarXML()
    {
      AssinadorXMLGinfes AssinadorXml = new AssinadorXMLGinfes( _certificateX509, _xmlLote );
      var xmlAssinado = AssinadorXml.AssinarMensagemXml( "LoteRps", "EnviarLoteRpsEnvio" );
      _xmlLote = xmlAssinado;
      _loteAProcessar.SetXmlLoteGerado( _xmlLote );
    }

    /// <summary>
    /// Splits a default-layout lot into notes. A missing LoteRps or ListaRps produces the
    /// not-a-valid-XML message, and an empty ListaRps produces its own message; both abort the
    /// whole lot before any note is built. After that, each Rps is processed on its own.
    /// </summary>
    private void ProcessarNotas()
    {
      // The same unsigned _xmlLote that ProcessaLote read is parsed again here; no parsed document
      // is shared between the steps.
      XDocument xmlDoc = XDocument.Parse( _xmlLote, LoadOptions.None );
      IList<XElement> notasFiscais = null;
      XElement infRps;
      try
      {
        var elLote = xmlDoc.Root;
        var elLoteRps = elLote.Element( XName.Get( "LoteRps", xmlns ) );
        if (elLoteRps != null)
        {
          var elListaRps = elLoteRps.Element( XName.Get( "ListaRps", xmlnstipos ) );
          // NullReferenceException is thrown on purpose, so that a missing ListaRps and a missing
          // LoteRps reach the same catch and give the same message.
          if (elListaRps == null)
            throw new NullReferenceException();
          var elRps = elListaRps.Elements( XName.Get( "Rps", xmlnstipos ) );
          if (!elRps.Any())
            throw new Exception( "O arquivo informado não contém Notas Fiscais de Serviço" );
          else
            notasFiscais = elRps.ToList();
        }
        else
        {
          throw new NullReferenceException();
        }
      }
      catch (NullReferenceException)
      {
        throw new Exception( "Arquivo informado não é um xml válido" );
      }
      catch (Exception ex)
      {
        // Other exceptions, such as the empty-list one, are rethrown as a plain Exception that
        // keeps only the message.
        throw new Exception( ex.Message );
      }

      // Each Rps becomes one NotaFiscalServico linked to the emitente. Example: a ListaRps with
      // three Rps adds three notes even when one of them has a non-numeric Numero; only a missing
      // InfRps stops the loop.
      foreach (var notaFiscal in notasFiscais)
      {
        NotaFiscalServico notaAProcessar = new NotaFiscalServico();
        notaAProcessar.IdEmitente = _emitente.Id;

        infRps = notaFiscal.Element( XName.Get( "InfRps", xmlnstipos ) );
        // This throws out of the method. Notes already passed to IncluirNotaFiscalServico stay on
        // the shared lot, and the later notes are not processed.
        if (infRps == null)
          throw new Exception( "A nota informada não contém informações." );

        string idNota = String.Empty;
        // Reset for each note, so a message from the previous Rps is not appended a second time.
        _mensagemErro = null;
        try
        {
          // Errors reported through _mensagemErro and thrown errors both set the lot to
          // RpsComErro, but neither stops the note from being added below. Nothing sets the status
          // back, so one bad note marks the whole lot.
          SetarDadosGeraisNota( infRps, notaAProcessar, idNota );
          if (!String.IsNullOrEmpty( _mensagemErro ))
          {
            _loteAProcessar.StatusLote = StatusLote.RpsComErro;
          }
        }
        catch (Exception ex)
        {
          _loteAProcessar.StatusLote = StatusLote.RpsComErro;
          _mensagemErro = string.Format( "Nota: {0} Mensagem: {1}", idNota, ex.Message );
        }
        try
        {
          System.Xml.XmlReader xr = notaFiscal.CreateReader();
          XmlDocument xmlNt = new XmlDocument();
          xmlNt.Load( xr );
          notaAProcessar.NotaXml = xmlNt.InnerXml;

          notaAProcessar.Lote = _loteAProcessar;
          _loteAProcessar.IncluirNotaFiscalServico( notaAProcessar );
          // The note's message is appended even when it is null; concatenating null leaves
          // MensagemErro unchanged, or empty if it was null.
          _loteAProcessar.MensagemErro += _mensagemErro;
        }
        catch (XmlException)
        {
          // Only an XmlException while copying the Rps skips the note. It is then not added to the
          // lot, and a message naming it is appended instead.
          _loteAProcessar.MensagemErro += string.Format( " Erro ao incluir a nota n°: {0} no lote.", idNota );
        }
      }
    }

    /// <summary>
    /// Validates the signed lot text against the schemas from SchemasAbrasf.ObterSchemasGinfes. A
    /// valid lot is left untouched and is not saved here. An invalid lot keeps the validator
    /// message in MensagemPreValidacao, gets an empty NumeroRecibo and is saved through
    /// _repoLoteNFse; ProcessaLote still returns it.
    /// </summary>
    private void ValidarSchema()
    {
      try
      {
        var schemas = SchemasAbrasf.ObterSchemasGinfes();
        var validadorSchema = new ValidadorSchema( schemas );

        validadorSchema.ArquivoXML = _loteAProcessar.XmlLoteGerado;

        if (!validadorSchema.Validar())
        {
          string msgAux = string.Empty;
          msgAux = validadorSchema.Mensagem;
          _loteAProcessar.MensagemPreValidacao = validadorSchema.Mensagem;
          _loteAProcessar.NumeroRecibo = string.Empty;
          // A web service whose Id is 0 is detached before saving, so the repository receives the
          // lot with a null WebService instead of that instance.
          if (_loteAProcessar.WebService.Id == 0)
            _loteAProcessar.WebService = null;
          _repoLoteNFse.Salvar( _loteAProcessar );
        }
      }
      catch (ApplicationException)
      {
        throw;
      }
    }

    /// <summary>
    /// Copies the RPS number and series from IdentificacaoRps onto the note. A missing
    /// IdentificacaoRps is reported through _mensagemErro rather than thrown, while a non-numeric
    /// Numero throws and is caught per note by ProcessarNotas. A missing Numero or Serie on its own
    /// is skipped without any message.
    /// </summary>
    private void SetarDadosGeraisNota( XElement infRps, NotaFiscalServico notaAProcessar, string idNota )
    {
      XElement rps = infRps.Element( XName.Get( "IdentificacaoRps", xmlnstipos ) );
      if (rps != null)
      {
        XElement numero = rps.Element( XName.Get( "Numero", xmlnstipos ) );
        if (numero != null)
        {
          // Example: Numero '000123' gives NumeroRps 123.
          notaAProcessar.NumeroRps = Convert.ToInt32( numero.Value );
          idNota = numero.Value;
        }
        XElement serie = rps.Element( XName.Get( "Serie", xmlnstipos ) );
        if (serie != null)
          notaAProcessar.Serie = serie.Value;
      }
      else
      {
        _mensagemErro += " Elemento IdentificacaoRps não existe";
      }
    }

    /// <summary>
    /// Chooses which AssinadorXMLGinfes helper prepares the input, based on _tipoProcessamento,
    /// then runs the default pipeline. ProcessaLote parses only the helper's result, never the raw
    /// input.
    /// </summary>
    private LoteNFSe ObterLoteGinfes( string xmlLote )
    {
      if (_tipoProcessamento == TipoProcessamento.RpsAssinado)
        _xmlLote = AssinadorXMLGinfes.ObtemRpsSemAssinatura( xmlLote );
      else
        _xmlLote = AssinadorXMLGinfes.ObtemLoteSemAssinatura( xmlLote );

      return ProcessaLote();
    }

    /// <summary>
    /// Método responsável por gerar o XML específico a partir de um XML padrão Ixvinia
    /// </summary>
    /// <returns></returns>
    public string TransformarXmlLotePadraoEmXmlEspecifico( string xmlPadrao )
    {
      // Picks a builder by the emitente's layout version; all of them read the same standard input
      // in xmlnsPadrao. Like ObterLote, this needs SetConfiguracao to have run first.
      string xmlResult;
      switch (_emitente.VersaoNfse)
      {
        case VersaoSchemaNfse.VersaoGinfesPadrao:
          xmlResult = GerarXmlGinfes( xmlPadrao );
          break;
        case VersaoSchemaNfse.VersaoGinfes203:
          xmlResult = GerarXmlVersaoV203( xmlPadrao );
          break;
        case VersaoSchemaNfse.VersaoGinfes204:
          xmlResult = GerarXmlVersaoV204( xmlPadrao );
          break;
        // No lot text is built for this version: the caller receives an empty string, not an
        // exception.
        case VersaoSchemaNfse.VersaoSemanticaCNS:
          xmlResult = string.Empty;
          break;
        default:
          xmlResult = GerarXmlGinfes( xmlPadrao );
          break;
      }

      return xmlResult;
    }

    /// <summary>
    /// Builds the default lot as text. The root declares the xsi, default and tipos namespaces.
    /// LoteRps uses the input NumeroLote as both its Id and its NumeroLote, followed by the
    /// emitente's CNPJ and InscricaoMunicipal. Then one ObterDadosRps fragment is written per
    /// InfDeclaracaoPrestacaoServico, in input order.
    /// </summary>
    private string GerarXmlGinfes( string xmlPadrao )
    {
      StringBuilder xmlGinfes = new StringBuilder();

      try
      {
        // Parse failures, the ApplicationExceptions thrown below and any NullReferenceException
        // from a missing required element inside ObterDadosRps all end in the catch at the bottom.
        // That catch wraps them once more and appends the whole input XML to the message.
        XDocument xmlDoc = XDocument.Parse( xmlPadrao );
        XElement elroot = xmlDoc.Root;
        XElement elLoteRps = elroot.Element( XName.Get( "LoteRps", xmlnsPadrao ) );
        if (elLoteRps == null)
        {
          throw new ApplicationException( "Não identificado grupo LoteRps. XML: " + xmlPadrao );
        }
        XElement elNumeroLote = elLoteRps.Element( XName.Get( "NumeroLote", xmlnsPadrao ) );
        if (elNumeroLote == null)
        {
          throw new ApplicationException( "Não foi possível determinar o número do Lote: " + xmlPadrao );
        }

        XElement elListaRps = elLoteRps.Element( XName.Get( "ListaRps", xmlnsPadrao ) );
        if (elListaRps == null)
        {
          throw new ApplicationException( "Não foi possível determinar Lista de Rps: " + xmlPadrao );
        }

        var elInfDecs = elListaRps.Elements( XName.Get( "InfDeclaracaoPrestacaoServico", xmlnsPadrao ) );
        if (elInfDecs == null)
        {
          throw new ApplicationException( "Não foi possível determinar Relação de Rps: " + xmlPadrao );
        }
        XElement elQtdeRps = elLoteRps.Element( XName.Get( "QuantidadeRps", xmlnsPadrao ) );
        // QuantidadeRps is copied from the input, not counted. When it is absent it defaults to
        // '1', even if ListaRps holds three InfDeclaracaoPrestacaoServico entries.
        string qtdeRps = elQtdeRps != null ? elQtdeRps.Value : "1";

        xmlGinfes.AppendLine(
          "<EnviarLoteRpsEnvio xmlns:xsi=\"" + xmlnsxsi + "\" " +
                              "xmlns=\"" + xmlns + "\" " +
                              "xmlns:tipos=\"" + xmlnstipos + "\">" );

        // Input values go through EscaparXml before being placed in markup. NumeroLote '15' gives
        // LoteRps Id '15' and NumeroLote 15.
        xmlGinfes.AppendLine( "<LoteRps Id=\"" + EscaparXml( elNumeroLote.Value ) + "\">" );
        xmlGinfes.AppendLine( "<tipos:NumeroLote>" + EscaparXml( elNumeroLote.Value ) + "</tipos:NumeroLote>" );
        xmlGinfes.AppendLine( "<tipos:Cnpj>" + _emitente.CNPJ + "</tipos:Cnpj>" );
        xmlGinfes.AppendLine( "<tipos:InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</tipos:InscricaoMunicipal>" );
        xmlGinfes.AppendLine( "<tipos:QuantidadeRps>" + EscaparXml( qtdeRps ) + "</tipos:QuantidadeRps>" );
        xmlGinfes.AppendLine( "<tipos:ListaRps>" );

        foreach (XElement elInfDec in elInfDecs)
        {
          xmlGinfes.AppendLine( ObterDadosRps( elInfDec ) );
        }

        // These closing tags must match the three elements opened above: tipos:ListaRps, LoteRps
        // and the root.
        xmlGinfes.AppendLine( "</tipos:ListaRps></LoteRps></EnviarLoteRpsEnvio>" );

        return xmlGinfes.ToString();
      }
      catch (Exception ex)
      {
        throw new ApplicationException( "Erro ao montar XML Ginfes de Envio Lote: " + ex.Message + " - XmlPadrão: " + xmlPadrao );
      }
    }

    /// <summary>
    /// Does not rebuild the RPS. It takes the Rps child of the input root in the namespace written
    /// literally here, serializes it as it is, and wraps it in a GerarNfseEnvio element that
    /// declares that same namespace as its default. A missing Rps, or input that cannot be parsed,
    /// ends in an ApplicationException with the input appended.
    /// </summary>
    public string TransformarXmlGerarNFSePadraoEmXmlEspecifico( string xmlPadrao )
    {
      StringBuilder xmlGinfes = new StringBuilder();

      try
      {
        XDocument xmlDoc = XDocument.Parse( xmlPadrao );
        XElement elroot = xmlDoc.Root;
        XElement elInfRps = elroot.Element( XName.Get( "Rps", "http://www.abrasf.org.br/nfse.xsd" ) );

        if (elInfRps == null)
        {
          throw new ApplicationException( "Não identificado o grupo GerarNfseEnvio. XML: " + xmlPadrao );
        }

        xmlGinfes.AppendLine(
          "<GerarNfseEnvio xmlns=\"" + "http://www.abrasf.org.br/nfse.xsd" + "\">" );

        xmlGinfes.Append( elInfRps.ToString() );

        xmlGinfes.Append( "</GerarNfseEnvio>" );

        return xmlGinfes.ToString();
      }
      catch (Exception ex)
      {
        throw new ApplicationException( "Erro ao montar XML Ginfes de Gerar NFSe: " + ex.Message + " - XmlPadrão: " + xmlPadrao );
      }
    }

    /// <summary>
    /// Método responsável por tratar o XML no padrão da versão 0.03 do Ginfes
    /// </summary>
    /// <param name="xmlPadrao"></param>
    /// <returns></returns>
    private string GerarXmlVersaoV203( string xmlPadrao )
    {
      // Builds the 2.03 lot. The root and LoteRps carry the ns1 prefix and the typed fields carry
      // the tipos prefix. LoteRps gets the Id 'LOTE' plus the input NumeroLote, so '15' gives
      // 'LOTE15'. Any failure is rewrapped as ApplicationException with the full input appended.
      StringBuilder xmlV203 = new StringBuilder();

      try
      {
        XDocument xmlDoc = XDocument.Parse( xmlPadrao );
        XElement elroot = xmlDoc.Root;
        XElement elLoteRps = elroot.Element( XName.Get( "LoteRps", xmlnsPadrao ) );
        if (elLoteRps == null)
        {
          throw new ApplicationException( "Não foi identificado o grupo LoteRps. XML: " + xmlPadrao );
        }
        XElement elNumeroLote = elLoteRps.Element( XName.Get( "NumeroLote", xmlnsPadrao ) );
        if (elNumeroLote == null)
        {
          throw new ApplicationException( "Não foi possível determinar o número do Lote: " + xmlPadrao );
        }

        XElement elListaRps = elLoteRps.Element( XName.Get( "ListaRps", xmlnsPadrao ) );
        if (elListaRps == null)
        {
          throw new ApplicationException( "Não foi possível determinar Lista de Rps: " + xmlPadrao );
        }
        IEnumerable<XElement> elLstInfDeclaracaoPrestacaoServico;

        elLstInfDeclaracaoPrestacaoServico = elListaRps.Elements( XName.Get( "InfDeclaracaoPrestacaoServico", xmlnsPadrao ) );

        if (elLstInfDeclaracaoPrestacaoServico == null)
        {
          throw new ApplicationException( "Não foi possível determinar Relação de Rps: " + xmlPadrao );
        }

        XElement elQtdeRps = elLoteRps.Element( XName.Get( "QuantidadeRps", xmlnsPadrao ) );
        string qtdeRps = elQtdeRps != null ? elQtdeRps.Value : "1";

        string idLote = "LOTE" + elNumeroLote.Value;
        // Append rather than AppendLine is used here, so LoteRps starts on the same line as the
        // root; this affects whitespace only.
        xmlV203.Append( "<ns1:EnviarLoteRpsEnvio xmlns:ns1=\"" + xmlns + "\" " +
                              "xmlns:tipos=\"" + xmlnstipos + "\" " +
                             ">" );


        xmlV203.AppendLine( "<ns1:LoteRps Id=\"" + EscaparXml( idLote ) + "\">" );
        xmlV203.AppendLine( "<tipos:NumeroLote>" + EscaparXml( elNumeroLote.Value ) + "</tipos:NumeroLote>" );
        xmlV203.AppendLine( "<tipos:Cnpj>" + _emitente.CNPJ + "</tipos:Cnpj>" );
        xmlV203.AppendLine( "<tipos:InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</tipos:InscricaoMunicipal>" );
        xmlV203.AppendLine( "<tipos:QuantidadeRps>" + EscaparXml( qtdeRps ) + "</tipos:QuantidadeRps>" );
        xmlV203.AppendLine( "<tipos:ListaRps>" );

        foreach (XElement elInfDec in elLstInfDeclaracaoPrestacaoServico)
        {
          // Each call appends one complete tipos:Rps element to xmlV203 through the ref parameter,
          // in input order.
          ObterDadosRps_V203( elInfDec, ref xmlV203 );
        }

        xmlV203.AppendLine( "</tipos:ListaRps>" );
        xmlV203.AppendLine( "</ns1:LoteRps></ns1:EnviarLoteRpsEnvio>" );

        return xmlV203.ToString();
      }
      catch (Exception ex)
      {
        throw new ApplicationException( "Erro ao montar XML Ginfes de Envio Lote Versão 0.03: " + ex.Message + " - XmlPadrao: " + xmlPadrao );
      }
    }

    /// <summary>
    /// Método responsável por tratar o XML no padrão da versão 2.04
    /// </summary>
    /// <param name="xmlPadrao"></param>
    /// <returns></returns>
    private string GerarXmlVersaoV204( string xmlPadrao )
    {
      // Builds the 2.04 lot. The three local variables below hide the class-level namespaces
      // inside this method only: ns2 is the types namespace, ns4 the envelope and ns3 the
      // signature namespace declared on the root. LoteRps gets the Id 'LOTE' plus NumeroLote and
      // versao '2.04', and the prestador's Cnpj is nested under CpfCnpj. Failures are rewrapped as
      // ApplicationException with the input appended.
      StringBuilder xmlV204 = new StringBuilder();
      string xmlnsTipos = "http://www.giss.com.br/tipos-v2_04.xsd";
      string xmlnsDsig = "http://www.w3.org/2000/09/xmldsig#";
      string xmlns = "http://www.giss.com.br/enviar-lote-rps-envio-v2_04.xsd";

      try
      {
        XDocument xmlDoc = XDocument.Parse( xmlPadrao );
        XElement elroot = xmlDoc.Root;
        XElement elLoteRps = elroot.Element( XName.Get( "LoteRps", xmlnsPadrao ) );
        if (elLoteRps == null)
        {
          throw new ApplicationException( "Não identificado grupo LoteRps. XML: " + xmlPadrao );
        }
        XElement elNumeroLote = elLoteRps.Element( XName.Get( "NumeroLote", xmlnsPadrao ) );
        if (elNumeroLote == null)
        {
          throw new ApplicationException( "Não foi possível determinar o número do Lote: " + xmlPadrao );
        }

        XElement elListaRps = elLoteRps.Element( XName.Get( "ListaRps", xmlnsPadrao ) );
        if (elListaRps == null)
        {
          throw new ApplicationException( "Não foi possível determinar Lista de Rps: " + xmlPadrao );
        }

        var elMembros = elListaRps.Elements( XName.Get( "InfDeclaracaoPrestacaoServico", xmlnsPadrao ) );

        if (elMembros == null)
        {
          throw new ApplicationException( "Não foi possível determinar Relação de Rps: " + xmlPadrao );
        }
        XElement elQtdeRps = elLoteRps.Element( XName.Get( "QuantidadeRps", xmlnsPadrao ) );
        string qtdeRps = elQtdeRps != null ? elQtdeRps.Value : "1";

        string idLote = "LOTE" + elNumeroLote.Value;
        xmlV204.AppendLine( "<ns4:EnviarLoteRpsEnvio xmlns:ns2=\"" + xmlnsTipos + "\" " +
                              "xmlns:ns4=\"" + xmlns + "\" " +
                              "xmlns:ns3=\"" + xmlnsDsig + "\">" );


        xmlV204.AppendLine( "<ns4:LoteRps Id=\"" + EscaparXml( idLote ) + "\" versao=\"2.04\">" );
        xmlV204.AppendLine( "<ns2:NumeroLote>" + EscaparXml( elNumeroLote.Value ) + "</ns2:NumeroLote>" );
        xmlV204.AppendLine( "<ns2:Prestador>" );
        xmlV204.AppendLine( "<ns2:CpfCnpj>" );
        xmlV204.AppendLine( "<ns2:Cnpj>" + _emitente.CNPJ + "</ns2:Cnpj>" );
        xmlV204.AppendLine( "</ns2:CpfCnpj>" );
        // InscricaoMunicipal is trimmed here, unlike in the default and 2.03 builders. A null
        // value throws and ends in the ApplicationException below.
        xmlV204.AppendLine( "<ns2:InscricaoMunicipal>" + _emitente.InscricaoMunicipal.Trim() + "</ns2:InscricaoMunicipal>" );
        xmlV204.AppendLine( "</ns2:Prestador>" );
        xmlV204.AppendLine( "<ns2:QuantidadeRps>" + EscaparXml( qtdeRps ) + "</ns2:QuantidadeRps>" );
        xmlV204.AppendLine( "<ns2:ListaRps>" );

        foreach (XElement elInfDec in elMembros)
        {
          // ObterDadosRps_V204 returns a finished ns2:Rps fragment for each entry; Append keeps
          // the fragment's own line breaks.
          xmlV204.Append( ObterDadosRps_V204( elInfDec ) );
        }

        xmlV204.AppendLine( "</ns2:ListaRps>" );
        xmlV204.AppendLine( "</ns4:LoteRps>" );
        xmlV204.AppendLine( "</ns4:EnviarLoteRpsEnvio>" );

        return xmlV204.ToString();
      }
      catch (Exception ex)
      {
        throw new ApplicationException( "Erro ao montar XML Ginfes de Envio Lote Versão 2.04: " + ex.Message + " - XmlPadrao: " + xmlPadrao );
      }
    }

    /// <summary>
    /// Maps one standard InfDeclaracaoPrestacaoServico to a default-layout tipos:Rps fragment.
    /// Required inputs are read with .Value directly. A missing Rps, an IdentificacaoRps child,
    /// DataEmissao, Status, a required Servico child, RegimeEspecialTributacao,
    /// OptanteSimplesNacional or IncentivoFiscal therefore throws NullReferenceException, which
    /// GerarXmlGinfes wraps. Values are copied as text, with no parsing or reformatting.
    /// </summary>
    private string ObterDadosRps( XElement elInfDec )
    {
      StringBuilder retorno = new StringBuilder();

      XElement elPrestador = elInfDec.Element( XName.Get( "Prestador", xmlnsPadrao ) );
      XElement elTomador = elInfDec.Element( XName.Get( "TomadorServico", xmlnsPadrao ) );
      XElement elConstrucaoCivil = elInfDec.Element( XName.Get( "ContrucaoCivil", xmlnsPadrao ) );
      XElement elServico = elInfDec.Element( XName.Get( "Servico", xmlnsPadrao ) );


      // The Id attribute is looked up in the xmlns namespace. An unqualified Id attribute does not
      // match, and idInfDec is then null.
      string idInfDec = elInfDec.Attribute( XName.Get( "Id", xmlns ) )?.Value;

      XElement elRps = elInfDec.Element( XName.Get( "Rps", xmlnsPadrao ) );

      // The Value of this element, used below as the InfRps Id when codIbgePrestador does not
      // match the literal, is the concatenated text of all its descendants. Numero 12, Serie A and
      // TipoRps 1 give '12A1', while the matching case gives 'Id12'.
      XElement elIdentificacaoRps = elRps.Element( XName.Get( "IdentificacaoRps", xmlnsPadrao ) );
      string numeroRps = elIdentificacaoRps.Element( XName.Get( "Numero", xmlnsPadrao ) ).Value;

      string serieRps = elIdentificacaoRps.Element( XName.Get( "Serie", xmlnsPadrao ) ).Value;

      string tipoRps = elIdentificacaoRps.Element( XName.Get( "TipoRps", xmlnsPadrao ) ).Value;

      string dataEmissao = elRps.Element( XName.Get( "DataEmissao", xmlnsPadrao ) ).Value;

      string status = elRps.Element( XName.Get( "Status", xmlnsPadrao ) ).Value;

      // NaturezaOperacao takes the ExigibilidadeIss text when that element exists, and '1'
      // otherwise.
      string naturezaOperacao = elServico.Element( XName.Get( "ExigibilidadeIss", xmlnsPadrao ) ) != null ? elServico.Element( XName.Get( "ExigibilidadeIss", xmlnsPadrao ) ).Value : "1";

      string itemListaServico = elServico.Element( XName.Get( "ItemListaServico", xmlnsPadrao ) ).Value;

      string codigoCnae = elServico.Element( XName.Get( "CodigoCnae", xmlnsPadrao ) ).Value;

      string codigoTributacaoMunicipio = elServico.Element( XName.Get( "CodigoTributacaoMunicipio", xmlnsPadrao ) ).Value;

      string discriminacao = elServico.Element( XName.Get( "Discriminacao", xmlnsPadrao ) ).Value;

      string codigoMunicipio = elServico.Element( XName.Get( "CodigoMunicipio", xmlnsPadrao ) ).Value;

      string regimeEspecialTributacao = elInfDec.Element( XName.Get( "RegimeEspecialTributacao", xmlnsPadrao ) ).Value;

      string optanteSimples = elInfDec.Element( XName.Get( "OptanteSimplesNacional", xmlnsPadrao ) ).Value;

      string incentivador = elInfDec.Element( XName.Get( "IncentivoFiscal", xmlnsPadrao ) ).Value;

      //Adequado layout de acordo com o padrão do município
      if (codIbgePrestador == "3524303")
        retorno.AppendLine( "<tipos:Rps><tipos:InfRps Id=\"Id" + EscaparXml( numeroRps ) + "\">" );
      else
        retorno.AppendLine( "<tipos:Rps><tipos:InfRps Id=\"" + EscaparXml( elIdentificacaoRps.Value ) + "\">" );
      retorno.AppendLine( "<tipos:IdentificacaoRps>" );
      retorno.AppendLine( "<tipos:Numero>" + EscaparXml( numeroRps ) + "</tipos:Numero>" );
      retorno.AppendLine( "<tipos:Serie>" + EscaparXml( serieRps ) + "</tipos:Serie>" );
      retorno.AppendLine( "<tipos:Tipo>" + EscaparXml( tipoRps ) + "</tipos:Tipo>" );
      retorno.AppendLine( "</tipos:IdentificacaoRps>" );
      retorno.AppendLine( "<tipos:DataEmissao>" + EscaparXml( dataEmissao ) + "</tipos:DataEmissao>" );
      retorno.AppendLine( "<tipos:NaturezaOperacao>" + EscaparXml( naturezaOperacao ) + "</tipos:NaturezaOperacao>" );
      retorno.AppendLine( "<tipos:RegimeEspecialTributacao>" + EscaparXml( regimeEspecialTributacao ) + "</tipos:RegimeEspecialTributacao>" );
      retorno.AppendLine( "<tipos:OptanteSimplesNacional>" + EscaparXml( optanteSimples ) + "</tipos:OptanteSimplesNacional>" );
      retorno.AppendLine( "<tipos:IncentivoCultural>" + EscaparXml( incentivador ) + "</tipos:IncentivoCultural>" );
      retorno.AppendLine( "<tipos:Status>" + EscaparXml( status ) + "</tipos:Status>" );

      //*************************************
      // SERVIÇO
      //*************************************
      retorno.AppendLine( "<tipos:Servico>" );

      // The Valores block comes first inside tipos:Servico. It is followed, in this order, by the
      // item, CNAE, tributacao, discriminacao and municipio tags.
      retorno.AppendLine( ObterDadosValores( elServico ) );

      retorno.AppendLine( "<tipos:ItemListaServico>" + EscaparXml( itemListaServico ) + "</tipos:ItemListaServico>" );
      // The CodigoCnae element must exist in the input, but its tag is written only when the text
      // is non-empty.
      if (!String.IsNullOrEmpty( codigoCnae ))
        retorno.AppendLine( "<tipos:CodigoCnae>" + EscaparXml( codigoCnae ) + "</tipos:CodigoCnae>" );
      retorno.AppendLine( "<tipos:CodigoTributacaoMunicipio>" + EscaparXml( codigoTributacaoMunicipio ) + "</tipos:CodigoTributacaoMunicipio>" );
      retorno.AppendLine( "<tipos:Discriminacao>" + EscaparXml( discriminacao ) + "</tipos:Discriminacao>" );
      retorno.AppendLine( "<tipos:CodigoMunicipio>" + EscaparXml( codigoMunicipio ) + "</tipos:CodigoMunicipio>" );
      retorno.AppendLine( "</tipos:Servico>" );


      //*************************************
      // PRESTADOR
      //*************************************
      retorno.AppendLine( ObterDadosPrestador() );

      //*************************************
      // TOMADOR
      //*************************************
      retorno.AppendLine( ObterDadosTomador( elTomador ) );

      //*************************************
      // CONSTRUCAO CIVIL
      //*************************************
      retorno.AppendLine( ObterConstrucaoCivil( elConstrucaoCivil ) );

      // Closes InfRps and Rps together. ConstrucaoCivil, when present, is therefore the last child
      // of InfRps.
      retorno.AppendLine( "</tipos:InfRps></tipos:Rps>" );

      return retorno.ToString();
    }

    /// <summary>
    /// Builds the default-layout tipos:Valores block. The base, the retained-ISS flag, the net
    /// value and the retained ISS come from Servico; all other values come from Servico/Valores.
    /// Every input element listed must exist, because each is read with .Value directly.
    /// ValorServicos and IssRetido are always written; the others only when their text is
    /// non-empty, so '0.00' is still written while an empty element is omitted.
    /// </summary>
    private string ObterDadosValores( XElement elServico )
    {
      StringBuilder retorno = new StringBuilder();

      XElement elValores = elServico.Element( XName.Get( "Valores", xmlnsPadrao ) );

      string BaseCalculo = elServico.Element( XName.Get( "Ixvinia_BaseCalculo", xmlnsPadrao ) ).Value;

      string issRetido = elServico.Element( XName.Get( "IssRetido", xmlnsPadrao ) ).Value;

      string ValorLiquidoNfse = elServico.Element( XName.Get( "Ixvinia_ValorLiquidoNfse", xmlnsPadrao ) ).Value;

      string ValorIssRetido = elServico.Element( XName.Get( "Ixvinia_ValorIssRetido", xmlnsPadrao ) ).Value;

      string valorServicos = elValores.Element( XName.Get( "ValorServicos", xmlnsPadrao ) ).Value;

      string valorDeducoes = elValores.Element( XName.Get( "ValorDeducoes", xmlnsPadrao ) ).Value;

      string valorPis = elValores.Element( XName.Get( "ValorPis", xmlnsPadrao ) ).Value;

      string valorCofins = elValores.Element( XName.Get( "ValorCofins", xmlnsPadrao ) ).Value;

      string valorInss = elValores.Element( XName.Get( "ValorInss", xmlnsPadrao ) ).Value;

      string valorIr = elValores.Element( XName.Get( "ValorIr", xmlnsPadrao ) ).Value;

      string valorCsll = elValores.Element( XName.Get( "ValorCsll", xmlnsPadrao ) ).Value;

      string outrasRetencoes = elValores.Element( XName.Get( "OutrasRetencoes", xmlnsPadrao ) ).Value;

      string valTotTributos = elValores.Element( XName.Get( "ValTotTributos", xmlnsPadrao ) ).Value;

      string valorIss = elValores.Element( XName.Get( "ValorIss", xmlnsPadrao ) ).Value;

      string aliquota = elValores.Element( XName.Get( "Aliquota", xmlnsPadrao ) ).Value;

      string descontoIncondicionado = elValores.Element( XName.Get( "DescontoIncondicionado", xmlnsPadrao ) ).Value;

      string descontoCondicionado = elValores.Element( XName.Get( "DescontoCondicionado", xmlnsPadrao ) ).Value;

      retorno.AppendLine( "<tipos:Valores>" );
      retorno.AppendLine( "<tipos:ValorServicos>" + EscaparXml( valorServicos ) + "</tipos:ValorServicos>" );
      if (!String.IsNullOrEmpty( valorDeducoes ))
        retorno.AppendLine( "<tipos:ValorDeducoes>" + EscaparXml( valorDeducoes ) + "</tipos:ValorDeducoes>" );
      if (!String.IsNullOrEmpty( valorPis ))
        retorno.AppendLine( "<tipos:ValorPis>" + EscaparXml( valorPis ) + "</tipos:ValorPis>" );
      if (!String.IsNullOrEmpty( valorCofins ))
        retorno.AppendLine( "<tipos:ValorCofins>" + EscaparXml( valorCofins ) + "</tipos:ValorCofins>" );
      if (!String.IsNullOrEmpty( valorInss ))
        retorno.AppendLine( "<tipos:ValorInss>" + EscaparXml( valorInss ) + "</tipos:ValorInss>" );
      if (!String.IsNullOrEmpty( valorIr ))
        retorno.AppendLine( "<tipos:ValorIr>" + EscaparXml( valorIr ) + "</tipos:ValorIr>" );
      if (!String.IsNullOrEmpty( valorCsll ))
        retorno.AppendLine( "<tipos:ValorCsll>" + EscaparXml( valorCsll ) + "</tipos:ValorCsll>" );
      retorno.AppendLine( "<tipos:IssRetido>" + EscaparXml( issRetido ) + "</tipos:IssRetido>" );
      if (!String.IsNullOrEmpty( valorIss ))
        retorno.AppendLine( "<tipos:ValorIss>" + EscaparXml( valorIss ) + "</tipos:ValorIss>" );
      if (!String.IsNullOrEmpty( outrasRetencoes ))
        retorno.AppendLine( "<tipos:OutrasRetencoes>" + EscaparXml( outrasRetencoes ) + "</tipos:OutrasRetencoes>" );
      if (!String.IsNullOrEmpty( BaseCalculo ))
        retorno.AppendLine( "<tipos:BaseCalculo>" + EscaparXml( BaseCalculo ) + "</tipos:BaseCalculo>" );
      if (!String.IsNullOrEmpty( aliquota ))
        retorno.AppendLine( "<tipos:Aliquota>" + EscaparXml( aliquota ) + "</tipos:Aliquota>" );
      if (!String.IsNullOrEmpty( ValorLiquidoNfse ))
        retorno.AppendLine( "<tipos:ValorLiquidoNfse>" + EscaparXml( ValorLiquidoNfse ) + "</tipos:ValorLiquidoNfse>" );
      if (!String.IsNullOrEmpty( ValorIssRetido ))
        retorno.AppendLine( "<tipos:ValorIssRetido>" + EscaparXml( ValorIssRetido ) + "</tipos:ValorIssRetido>" );
      if (!String.IsNullOrEmpty( descontoCondicionado ))
        retorno.AppendLine( "<tipos:DescontoCondicionado>" + EscaparXml( descontoCondicionado ) + "</tipos:DescontoCondicionado>" );
      if (!String.IsNullOrEmpty( descontoIncondicionado ))
        retorno.AppendLine( "<tipos:DescontoIncondicionado>" + EscaparXml( descontoIncondicionado ) + "</tipos:DescontoIncondicionado>" );
      retorno.AppendLine( "</tipos:Valores>" );

      return retorno.ToString();
    }

    /// <summary>
    /// The Prestador block comes from the configured emitente, not from the input Prestador
    /// element. Every note in the lot therefore carries the same CNPJ and InscricaoMunicipal.
    /// </summary>
    private string ObterDadosPrestador()
    {
      StringBuilder retorno = new StringBuilder();

      retorno.AppendLine( "<tipos:Prestador>" );
      retorno.AppendLine( "<tipos:Cnpj>" + _emitente.CNPJ + "</tipos:Cnpj>" );
      retorno.AppendLine( "<tipos:InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</tipos:InscricaoMunicipal>" );
      retorno.AppendLine( "</tipos:Prestador>" );

      return retorno.ToString();
    }

    /// <summary>
    /// Builds tipos:Tomador from TomadorServico. IdentificacaoTomador, CpfCnpj, RazaoSocial and
    /// Endereco are required. Cpf is preferred when both exist; without Cpf, Cnpj must exist or its
    /// .Value throws. InscricaoMunicipal is written whenever the element exists, even when empty.
    /// Contato is optional.
    /// </summary>
    private string ObterDadosTomador( XElement elTomador )
    {
      StringBuilder retorno = new StringBuilder();

      // Opens three nested elements at once; their closing tags are spread over the appends below.
      retorno.AppendLine( "<tipos:Tomador><tipos:IdentificacaoTomador><tipos:CpfCnpj>" );

      XElement elIdentificacaoTomador = elTomador.Element( XName.Get( "IdentificacaoTomador", xmlnsPadrao ) );
      XElement elCpfCnpjTomador = elIdentificacaoTomador.Element( XName.Get( "CpfCnpj", xmlnsPadrao ) );
      XElement elCpf = elCpfCnpjTomador.Element( XName.Get( "Cpf", xmlnsPadrao ) );
      XElement elCnpj = elCpfCnpjTomador.Element( XName.Get( "Cnpj", xmlnsPadrao ) );
      XElement elInscMunicipalTomador = elIdentificacaoTomador.Element( XName.Get( "InscricaoMunicipal", xmlnsPadrao ) );
      XElement elEndereco = elTomador.Element( XName.Get( "Endereco", xmlnsPadrao ) );
      XElement elContato = elTomador.Element( XName.Get( "Contato", xmlnsPadrao ) );
      XElement elRazaoSocial = elTomador.Element( XName.Get( "RazaoSocial", xmlnsPadrao ) );

      if (elCpf != null)
        retorno.AppendLine( "<tipos:Cpf>" + EscaparXml( elCpf.Value ) + "</tipos:Cpf>" );
      else
        retorno.AppendLine( "<tipos:Cnpj>" + EscaparXml( elCnpj.Value ) + "</tipos:Cnpj>" );

      retorno.AppendLine( "</tipos:CpfCnpj>" );

      if (elInscMunicipalTomador != null)
        retorno.AppendLine( "<tipos:InscricaoMunicipal>" + EscaparXml( elInscMunicipalTomador.Value ) + "</tipos:InscricaoMunicipal>" );

      retorno.AppendLine( "</tipos:IdentificacaoTomador>" );

      retorno.AppendLine( "<tipos:RazaoSocial>" + EscaparXml( elRazaoSocial.Value ) + "</tipos:RazaoSocial>" );

      retorno.AppendLine( ObterEndereco( elEndereco ) );

      //Dados do contato - opcional Ginfes
      retorno.AppendLine( ObterDadosContato( elContato ) );
      retorno.AppendLine( "</tipos:Tomador>" );

      return retorno.ToString();
    }

    /// <summary>
    /// Every address tag is always written. A missing child gives an empty tag: ?. yields null,
    /// SecurityElement.Escape returns null for null, and concatenation treats null as empty, so a
    /// missing Complemento gives an empty Complemento element. The address element passed in must
    /// itself exist.
    /// </summary>
    private string ObterEndereco( XElement elemento )
    {
      StringBuilder retorno = new StringBuilder();

      XElement elEnderecoRua = elemento.Element( XName.Get( "Endereco", xmlnsPadrao ) );
      XElement elEnderecoNumero = elemento.Element( XName.Get( "Numero", xmlnsPadrao ) );
      XElement elEnderecoComplemento = elemento.Element( XName.Get( "Complemento", xmlnsPadrao ) );
      XElement elEnderecoBairro = elemento.Element( XName.Get( "Bairro", xmlnsPadrao ) );
      XElement elEnderecoCdMunicipio = elemento.Element( XName.Get( "CodigoMunicipio", xmlnsPadrao ) );
      XElement elEnderecoUf = elemento.Element( XName.Get( "Uf", xmlnsPadrao ) );
      XElement elEnderecoCep = elemento.Element( XName.Get( "Cep", xmlnsPadrao ) );

      retorno.AppendLine( "<tipos:Endereco>" );
      retorno.AppendLine( "<tipos:Endereco>" + EscaparXml( elEnderecoRua?.Value ) + "</tipos:Endereco>" );
      retorno.AppendLine( "<tipos:Numero>" + EscaparXml( elEnderecoNumero?.Value ) + "</tipos:Numero>" );
      retorno.AppendLine( "<tipos:Complemento>" + EscaparXml( elEnderecoComplemento?.Value ) + "</tipos:Complemento>" );
      retorno.AppendLine( "<tipos:Bairro>" + EscaparXml( elEnderecoBairro?.Value ) + "</tipos:Bairro>" );
      retorno.AppendLine( "<tipos:CodigoMunicipio>" + EscaparXml( elEnderecoCdMunicipio?.Value ) + "</tipos:CodigoMunicipio>" );
      retorno.AppendLine( "<tipos:Uf>" + EscaparXml( elEnderecoUf?.Value ) + "</tipos:Uf>" );
      retorno.AppendLine( "<tipos:Cep>" + EscaparXml( elEnderecoCep?.Value ) + "</tipos:Cep>" );
      retorno.AppendLine( "</tipos:Endereco>" );

      return retorno.ToString();
    }

    /// <summary>
    /// Returns an empty string when TomadorServico has no Contato, and the caller appends that as a
    /// blank line. Telefone and Email are each optional, so a Contato with neither still produces
    /// an empty tipos:Contato element.
    /// </summary>
    private string ObterDadosContato( XElement elContato )
    {
      if (elContato != null)
      {
        StringBuilder retorno = new StringBuilder();

        XElement elTelefone = elContato.Element( XName.Get( "Telefone", xmlnsPadrao ) );
        XElement elEmail = elContato.Element( XName.Get( "Email", xmlnsPadrao ) );

        retorno.AppendLine( "<tipos:Contato>" );
        if (elTelefone != null)
          retorno.AppendLine( "<tipos:Telefone>" + EscaparXml( elTelefone.Value ) + "</tipos:Telefone>" );
        if (elEmail != null)
          retorno.AppendLine( "<tipos:Email>" + EscaparXml( elEmail.Value ) + "</tipos:Email>" );
        retorno.AppendLine( "</tipos:Contato>" );

        return retorno.ToString();
      }
      else
        return string.Empty;
    }

    /// <summary>
    /// Optional block: without input it returns an empty string. When the block is present, both
    /// CodigoObra and Art must exist, or .Value throws.
    /// </summary>
    private string ObterConstrucaoCivil( XElement elConstrucao )
    {
      if (elConstrucao != null)
      {
        StringBuilder retorno = new StringBuilder();

        XElement codigoObra = elConstrucao.Element( XName.Get( "CodigoObra", xmlnsPadrao ) );
        XElement art = elConstrucao.Element( XName.Get( "Art", xmlnsPadrao ) );

        retorno.AppendLine( "<tipos:ConstrucaoCivil>" );
        retorno.AppendLine( "<tipos:CodigoObra>" + EscaparXml( codigoObra.Value ) + "</tipos:CodigoObra>" );
        retorno.AppendLine( "<tipos:Art>" + EscaparXml( art.Value ) + "</tipos:Art>" );
        retorno.AppendLine( "</tipos:ConstrucaoCivil>" );

        return retorno.ToString();
      }
      else
        return string.Empty;
    }
    #endregion Métodos

    #region [ Métodos - Versão 2.04 ]
    /// <summary>
    /// Método responsável por gerar o xml do DPS utilizando XML Padrão Ixvinia
    /// </summary>
    /// <param name="xmlLote"></param>
    /// <returns></returns>
    public LoteNFSe ObterLoteV204( string xmlLote )
    {
      // Entry point for 2.04 lots. It copies the configuration onto the lot as ObterLote does,
      // then prepares the input with the V204 helper chosen by _tipoProcessamento, passing the
      // 2.04 envelope namespace in both cases.
      _loteAProcessar.Emitente = _emitente;
      _loteAProcessar.Certificado = _certificado;
      _loteAProcessar.WebService = _webService;

      if (_tipoProcessamento == TipoProcessamento.RpsAssinado)
        _xmlLote = AssinadorXMLGinfes.ObtemRpsSemAssinaturaV204( xmlLote, "http://www.giss.com.br/enviar-lote-rps-envio-v2_04.xsd" );
      else
        _xmlLote = AssinadorXMLGinfes.ObtemLoteSemAssinaturaV204( xmlLote, "http://www.giss.com.br/enviar-lote-rps-envio-v2_04.xsd" );

      // This path ends after signing: it runs no schema validation and makes no repository save.
      return ProcessarLoteV204();
    }
    /// <summary>
    /// Método responsável por processar o XML Padrão Ixvinia no lote de envio V 2.04
    /// </summary>
    /// <returns></returns>
    private LoteNFSe ProcessarLoteV204()
    {
      // Same lot-number step as ProcessaLote, but against the 2.04 namespaces, which are local
      // variables here. NumeroLote '7' gives Sequencia 7, and a missing LoteRps or NumeroLote
      // leaves Sequencia unchanged. Conversion failures are rethrown with only their message.
      try
      {
        string xmlns = "http://www.giss.com.br/enviar-lote-rps-envio-v2_04.xsd";
        string xmlnstipos = "http://www.giss.com.br/tipos-v2_04.xsd";
        XDocument xmlDoc = XDocument.Parse( _xmlLote, LoadOptions.None );
        XElement elLote = xmlDoc.Root;
        XElement elLoteRps = elLote.Element( XName.Get( "LoteRps", xmlns ) );

        if (elLoteRps != null)
        {
          XElement elNumLote = elLoteRps.Element( XName.Get( "NumeroLote", xmlnstipos ) );
          if (elNumLote != null)
            _loteAProcessar.Sequencia = Convert.ToInt32( elNumLote.Value );
        }
      }
      catch (XmlException ex)
      {
        throw new Exception( "XmlException: ProcessarLoteV204: " + ex.Message );
      }
      catch (Exception ex)
      {
        throw new Exception( "Não foi possível gerar o lote! " + ex.Message );
      }
      // Notes are read from the unsigned _xmlLote before signing, so each NotaXml holds the
      // unsigned Rps.
      ProcessarNotasV204();

      AssinarXmlGissOnLineV204();

      return _loteAProcessar;
    }

    /// <summary>
    /// Signs in two passes with the same certificate. The first pass uses the Rps and
    /// InfDeclaracaoPrestacaoServico names, the Id attribute and the types namespace. The second
    /// uses EnviarLoteRpsEnvio, LoteRps and the envelope namespace, and its signer is built from
    /// the first pass's output, so the final text carries both results. That text goes only to the
    /// lot through SetXmlLoteGerado; _xmlLote stays unsigned.
    /// </summary>
    private void AssinarXmlGissOnLineV204()
    {
      string xmlns = "http://www.giss.com.br/enviar-lote-rps-envio-v2_04.xsd";
      string xmlnstipos = "http://www.giss.com.br/tipos-v2_04.xsd";
      string rps = "Rps";
      string infDec = "InfDeclaracaoPrestacaoServico";
      string id = "Id";
      string tagEnvio = "EnviarLoteRpsEnvio";
      string tagAssinada = "LoteRps";

      try
      {
        AssinadorXMLGinfes AssinadorXml = new AssinadorXMLGinfes( _certificateX509, _xmlLote );
        var xmlAssinadoRps = AssinadorXml.AssinarXmlGissOnLineV204A( rps, infDec, id, xmlnstipos );

        AssinadorXMLGinfes AssinadorXmlLote = new AssinadorXMLGinfes( _certificateX509, xmlAssinadoRps );
        var xmlAssinadoLote = AssinadorXmlLote.AssinarXmlGissOnLineV204A( tagEnvio, tagAssinada, id, xmlns );
        _loteAProcessar.SetXmlLoteGerado( xmlAssinadoLote );

        // With ConfiguracaoHost.FlagDebug set, the final signed text is also saved under a fixed
        // file name.
        if (ConfiguracaoHost.FlagDebug)
          ConfiguracaoHost.SalvarXmlFuncaoDebug( "EnviarLoteRpsEnvio.xml", xmlAssinadoLote );
      }
      catch (Exception ex)
      {
        // Failures are rethrown as a plain Exception that carries only the original message.
        throw new Exception( ex.Message );
      }
    }

    /// <summary>
    /// Método responsável por processar as notas do XML Padrão Ixvinia para o lote de envio V 2.04
    /// </summary>
    /// <returns></returns>
    private void ProcessarNotasV204()
    {
      // Same note loop as ProcessarNotas, adapted to 2.04. Each Rps must contain
      // InfDeclaracaoPrestacaoServico, and a missing one aborts the remaining notes.
      // SetarDadosGeraisNotaV204 receives that element, so the number and series come from the
      // Rps/IdentificacaoRps inside it.
      string xmlns = "http://www.giss.com.br/enviar-lote-rps-envio-v2_04.xsd";
      string xmlnstipos = "http://www.giss.com.br/tipos-v2_04.xsd";
      XDocument xmlDoc = XDocument.Parse( _xmlLote, LoadOptions.None );
      IList<XElement> notasFiscais = null;
      XElement infDeclaracaoPrestacaoServico;
      try
      {
        XElement elLote = xmlDoc.Root;
        XElement elLoteRps = elLote.Element( XName.Get( "LoteRps", xmlns ) );
        if (elLoteRps != null)
        {
          XElement elListaRps = elLoteRps.Element( XName.Get( "ListaRps", xmlnstipos ) );
          if (elListaRps == null)
            throw new NullReferenceException();
          var elMembros = elListaRps.Elements( XName.Get( "Rps", xmlnstipos ) );
          if (!elMembros.Any())
            throw new Exception( "O arquivo informado não contém Notas Fiscais de Serviço" );
          else
            notasFiscais = elMembros.ToList();
        }
        else
          throw new NullReferenceException();
      }
      catch (NullReferenceException)
      {
        throw new Exception( "Arquivo informado não é um xml válido" );
      }
      catch (Exception ex)
      {
        throw new Exception( ex.Message );
      }

      foreach (var notaFiscal in notasFiscais)
      {
        NotaFiscalServico notaAProcessar = new NotaFiscalServico();
        notaAProcessar.IdEmitente = _emitente.Id;

        infDeclaracaoPrestacaoServico = notaFiscal.Element( XName.Get( "InfDeclaracaoPrestacaoServico", xmlnstipos ) );
        if (infDeclaracaoPrestacaoServico == null)
          throw new Exception( "A nota informada não contém informações" );

        _mensagemErro = null;
        string idNota = string.Empty;
        try
        {
          // If the inner Rps element is missing, SetarDadosGeraisNotaV204 throws
          // NullReferenceException. The catch below then marks the lot RpsComErro, and the note is
          // still added.
          SetarDadosGeraisNotaV204( infDeclaracaoPrestacaoServico, notaAProcessar, idNota );
          if (!String.IsNullOrEmpty( _mensagemErro ))
            _loteAProcessar.StatusLote = StatusLote.RpsComErro;
        }
        catch (Exception ex)
        {
          _loteAProcessar.StatusLote = StatusLote.RpsComErro;
          _mensagemErro = "Nota: " + idNota + " Mensagem " + ex.Message;
        }
        try
        {
          System.Xml.XmlReader xr = notaFiscal.CreateReader();
          XmlDocument xmlNt = new XmlDocument();
          xmlNt.Load( xr );
          notaAProcessar.NotaXml = xmlNt.InnerXml;

          notaAProcessar.Lote = _loteAProcessar;
          _loteAProcessar.IncluirNotaFiscalServico( notaAProcessar );
          _loteAProcessar.MensagemErro += _mensagemErro;
        }
        catch (XmlException)
        {
          _loteAProcessar.MensagemErro += " Erro ao incluir Nota n. " + idNota + " no lote.";
        }
      }
    }

    /// <summary>
    /// The parameter named infRps receives InfDeclaracaoPrestacaoServico; the RPS number and series
    /// sit one level deeper, under its Rps/IdentificacaoRps in the 2.04 types namespace. A missing
    /// IdentificacaoRps appends a message. A missing Rps or a non-numeric Numero throws to the
    /// caller's per-note catch.
    /// </summary>
    private void SetarDadosGeraisNotaV204( XElement infRps, NotaFiscalServico notaAProcessar, string idNota )
    {
      string xmlns = "http://www.giss.com.br/tipos-v2_04.xsd";
      XElement rps = infRps.Element( XName.Get( "Rps", xmlns ) );
      XElement rpsPadrao = rps.Element( XName.Get( "IdentificacaoRps", xmlns ) );
      if (rpsPadrao != null)
      {
        XElement numero = rpsPadrao.Element( XName.Get( "Numero", xmlns ) );
        if (numero != null)
        {
          notaAProcessar.NumeroRps = Convert.ToInt32( numero.Value );
          idNota = numero.Value;
        }
        XElement serie = rpsPadrao.Element( XName.Get( "Serie", xmlns ) );
        if (serie != null)
          notaAProcessar.Serie = serie.Value;
      }
      else
      {
        _mensagemErro += " Elemento IdentificacaoRps não existe";
      }
    }

    #endregion

    /// <summary>
    /// Changes only codIbgePrestador. It must be called before the builders run for the
    /// prestador-specific branches in ObterDadosRps and ObterDadosValoresServicoVersaoV203 to
    /// apply.
    /// </summary>
    public void SetarCodIbgePrestador( string _codIbgePrestador )
    {
      codIbgePrestador = _codIbgePrestador;
    }

    /// <summary>
    /// SecurityElement.Escape replaces the five XML-special characters with entities; for example,
    /// an ampersand becomes the amp entity and a less-than sign the lt entity. Null input returns
    /// null, which string concatenation then writes as nothing.
    /// </summary>
    private static string EscaparXml( string valor )
    {
      return SecurityElement.Escape( valor );
    }

    #region [ Métodos - Versão 2.02 2.03 ]
    /// <summary>
    /// Método responsável por gerar o xml do DPS utilizando XML Padrão Ixvinia
    /// </summary>
    /// <param name="xmlLote"></param>
    /// <returns></returns>
    public LoteNFSe ObterLoteV203( string xmlLote )
    {
      // Entry point for 2.03 lots. The helper for signed RPS input receives the types namespace
      // and the helper for signed lot input receives the envelope namespace, both class-level
      // constants. ProcessarLoteV203 then runs on the result.
      _loteAProcessar.Emitente = _emitente;
      _loteAProcessar.Certificado = _certificado;
      _loteAProcessar.WebService = _webService;

      if (_tipoProcessamento == TipoProcessamento.RpsAssinado)
        _xmlLote = AssinadorXMLGinfes.ObtemRpsSemAssinaturaV204( xmlLote, xmlnstipos );
      else
        _xmlLote = AssinadorXMLGinfes.ObtemLoteSemAssinaturaV204( xmlLote, xmlns );

      // Like the 2.04 path, this ends after signing, with no schema validation and no save.
      return ProcessarLoteV203();
    }
    /// <summary>
    /// Método responsável por processar o XML Padrão Ixvinia no lote de envio V 2.03
    /// </summary>
    /// <returns></returns>
    private LoteNFSe ProcessarLoteV203()
    {
      // Reads NumeroLote into Sequencia using the class-level namespaces. Unlike the other two lot
      // readers, the generic catch keeps the original exception as InnerException.
      try
      {
        XDocument xmlDoc = XDocument.Parse( _xmlLote, LoadOptions.None );
        XElement elLote = xmlDoc.Root;
        XElement elLoteRps = elLote.Element( XName.Get( "LoteRps", xmlns ) );

        if (elLoteRps != null)
        {
          XElement elNumLote = elLoteRps.Element( XName.Get( "NumeroLote", xmlnstipos ) );
          if (elNumLote != null)
            _loteAProcessar.Sequencia = Convert.ToInt32( elNumLote.Value );
        }
      }
      catch (XmlException ex)
      {
        throw new Exception( "XmlException: ProcesarLoteV203: " + ex.Message );
      }
      catch (Exception e)
      {
        throw new Exception( "Não foi possível gerar o lote: " + e.Message, e );
      }

      ProcessarNotasV203();

      AssinarXmlGinfesV203();

      return _loteAProcessar;
    }

    private void ProcessarNotasV203()
    {
      // Note loop for 2.03, with the same structure checks and per-note flow as ProcessarNotas. On
      // rewrap the original exception is kept as the inner exception. A Rps without InfRps aborts
      // the remaining notes.
      XDocument xmlDoc = XDocument.Parse( _xmlLote, LoadOptions.None );
      IList<XElement> notasFiscais = null;
      XElement infRps;
      try
      {
        XElement elLote = xmlDoc.Root;
        XElement elLoteRps = elLote.Element( XName.Get( "LoteRps", xmlns ) );
        if (elLoteRps != null)
        {
          // The ?? throw sends a missing ListaRps into the NullReferenceException catch, which
          // gives the same not-valid-XML message as a missing LoteRps.
          XElement elListaRps = elLoteRps.Element( XName.Get( "ListaRps", xmlnstipos ) ) ?? throw new NullReferenceException();
          var elRps = elListaRps.Elements( XName.Get( "Rps", xmlnstipos ) );
          if (!elRps.Any())
            throw new Exception( "O arquivo informado não contém Notas Fiscais de Serviço!" );
          else
            notasFiscais = elRps.ToList();
        }
        else
          throw new NullReferenceException();
      }
      catch (NullReferenceException)
      {
        throw new Exception( "Arquivo informado não é um xml válido!" );
      }
      catch (Exception ex)
      {
        throw new Exception( ex.Message, ex );
      }

      foreach (var notaFiscal in notasFiscais)
      {
        NotaFiscalServico notaAProcessar = new NotaFiscalServico();
        notaAProcessar.IdEmitente = _emitente.Id;

        infRps = notaFiscal.Element( XName.Get( "InfRps", xmlnstipos ) );
        if (infRps == null)
          throw new Exception( "O Rps informado não contém informações!" );

        _mensagemErro = null;
        string idRps = String.Empty;
        try
        {
          SetarDadosGeraisNotaV203( infRps, notaAProcessar, idRps );
          if (!String.IsNullOrEmpty( _mensagemErro ))
            _loteAProcessar.StatusLote = StatusLote.RpsComErro;
        }
        catch (Exception ex)
        {
          _loteAProcessar.StatusLote = StatusLote.RpsComErro;
          _mensagemErro = "Rps " + idRps + " Mensagem " + ex.Message;
        }
        try
        {
          System.Xml.XmlReader xr = notaFiscal.CreateReader();
          XmlDocument xmlNt = new XmlDocument();
          xmlNt.Load( xr );
          notaAProcessar.NotaXml = xmlNt.InnerXml;

          notaAProcessar.Lote = _loteAProcessar;
          _loteAProcessar.IncluirNotaFiscalServico( notaAProcessar );
          _loteAProcessar.MensagemErro += _mensagemErro;
        }
        catch (XmlException)
        {
          _loteAProcessar.MensagemErro += " Erro ao incluir Nota n. " + idRps + " no lote.";
        }
      }
    }

    /// <summary>
    /// Two-pass signing like the 2.04 method, but with Rps and InfRps as the first pair and the
    /// class-level types and envelope namespaces. The signed text goes only to the lot, and
    /// _xmlLote stays unsigned. With the debug flag on, the text is saved under its own file name.
    /// </summary>
    private void AssinarXmlGinfesV203()
    {
      string rps = "Rps";
      string infDec = "InfRps";
      string id = "Id";
      string tagEnvio = "EnviarLoteRpsEnvio";
      string tagAssinada = "LoteRps";

      try
      {
        AssinadorXMLGinfes AssinadorXml = new AssinadorXMLGinfes( _certificateX509, _xmlLote );
        var xmlAssinadoRps = AssinadorXml.AssinarXmlGissOnLineV204A( rps, infDec, id, xmlnstipos );

        AssinadorXMLGinfes AssinadorXmlLote = new AssinadorXMLGinfes( _certificateX509, xmlAssinadoRps );
        var xmlAssinadoLote = AssinadorXmlLote.AssinarXmlGissOnLineV204A( tagEnvio, tagAssinada, id, xmlns );
        _loteAProcessar.SetXmlLoteGerado( xmlAssinadoLote );

        if (ConfiguracaoHost.FlagDebug)
          ConfiguracaoHost.SalvarXmlFuncaoDebug( "EnviarLoteRpsEnvio_GinfesV203.xml", xmlAssinadoLote );
      }
      catch (Exception ex)
      {
        throw new Exception( ex.Message, ex );
      }
    }

    /// <summary>
    /// Same as SetarDadosGeraisNota, except that a missing IdentificacaoRps also sets Serie to an
    /// empty string.
    /// </summary>
    private void SetarDadosGeraisNotaV203( XElement infRps, NotaFiscalServico notaAProcessar, string idRps )
    {
      XElement rps = infRps.Element( XName.Get( "IdentificacaoRps", xmlnstipos ) );
      if (rps != null)
      {
        XElement numero = rps.Element( XName.Get( "Numero", xmlnstipos ) );
        if (numero != null)
        {
          notaAProcessar.NumeroRps = Convert.ToInt32( numero.Value );
          idRps = numero.Value;
        }
        XElement serie = rps.Element( XName.Get( "Serie", xmlnstipos ) );
        if (serie != null)
          notaAProcessar.Serie = serie.Value;
      }
      else
      {
        _mensagemErro += " Elemento IdentificacaoRps não existe";
        notaAProcessar.Serie = String.Empty;
      }
    }

    /// <summary>
    /// Appends one tipos:Rps for the 2.03 layout directly into the caller's builder. The InfRps Id
    /// is 'ID' plus the unqualified Id attribute of InfDeclaracaoPrestacaoServico, so Id '5' gives
    /// 'ID5'; a missing attribute throws. The inner Rps must also carry an Id attribute, and every
    /// input read with .Value directly, including CodigoPais, ExigibilidadeIss and
    /// MunicipioIncidencia, must exist.
    /// </summary>
    private void ObterDadosRps_V203( XElement elInfDec, ref StringBuilder xmlV203 )
    {
      XElement elPrestador = elInfDec.Element( XName.Get( "Prestador", xmlnsPadrao ) );
      XElement elTomador = elInfDec.Element( XName.Get( "TomadorServico", xmlnsPadrao ) );
      XElement elConstrucaoCivil = elInfDec.Element( XName.Get( "ConstrucaoCivil", xmlnsPadrao ) );
      XElement elServico = elInfDec.Element( XName.Get( "Servico", xmlnsPadrao ) );


      string idInfDec = "ID" + elInfDec.Attribute( XName.Get( "Id" ) ).Value;

      XElement elRps = elInfDec.Element( XName.Get( "Rps", xmlnsPadrao ) );
      string idRps = "RPS" + elRps.Attribute( XName.Get( "Id" ) ).Value;

      XElement elIdentificacaoRps = elRps.Element( XName.Get( "IdentificacaoRps", xmlnsPadrao ) );
      string numeroRps = elIdentificacaoRps.Element( XName.Get( "Numero", xmlnsPadrao ) ).Value;

      string serieRps = elIdentificacaoRps.Element( XName.Get( "Serie", xmlnsPadrao ) ).Value;
      string tipoRps = elIdentificacaoRps.Element( XName.Get( "TipoRps", xmlnsPadrao ) ).Value;

      string status = elRps.Element( XName.Get( "Status", xmlnsPadrao ) ).Value;
      DateTime dataEmissao;
      // DateTime.TryParse uses the current culture. On failure, dataEmissao keeps
      // default(DateTime), and that default is what gets written as DataEmissao.
      DateTime.TryParse( elRps.Element( XName.Get( "DataEmissao", xmlnsPadrao ) ).Value, out dataEmissao );

      // NaturezaOperacao comes from an Exigibilidade element here, not ExigibilidadeIss as in the
      // default layout, and defaults to '1' when that element is missing.
      string naturezaOperacao = elServico.Element( XName.Get( "Exigibilidade", xmlnsPadrao ) ) != null ? elServico.Element( XName.Get( "Exigibilidade", xmlnsPadrao ) ).Value : "1";
      string itemListaServico = elServico.Element( XName.Get( "ItemListaServico", xmlnsPadrao ) ).Value;
      string codigoCnae = elServico.Element( XName.Get( "CodigoCnae", xmlnsPadrao ) ).Value;
      string codigoTributacaoMunicipio = elServico.Element( XName.Get( "CodigoTributacaoMunicipio", xmlnsPadrao ) ).Value;
      string discriminacao = elServico.Element( XName.Get( "Discriminacao", xmlnsPadrao ) ).Value;
      string codigoMunicipio = elServico.Element( XName.Get( "CodigoMunicipio", xmlnsPadrao ) ).Value;
      string codigoPais = elServico.Element( XName.Get( "CodigoPais", xmlnsPadrao ) ).Value;
      string exigibilidadeIss = elServico.Element( XName.Get( "ExigibilidadeIss", xmlnsPadrao ) ).Value;
      string municipioIncidencia = elServico.Element( XName.Get( "MunicipioIncidencia", xmlnsPadrao ) ).Value;


      string regimeEspecialTributacao = elInfDec.Element( XName.Get( "RegimeEspecialTributacao", xmlnsPadrao ) ).Value;
      string optanteSimples = elInfDec.Element( XName.Get( "OptanteSimplesNacional", xmlnsPadrao ) ).Value;
      string incentivador = elInfDec.Element( XName.Get( "IncentivoFiscal", xmlnsPadrao ) ).Value;

      if (!String.IsNullOrEmpty( itemListaServico ) && !itemListaServico.Contains( "." ))
      {
        int aux;
        int.TryParse( itemListaServico, out aux );

        //formata para o padrão do tcloud 
        itemListaServico = aux.ToString( "00\\.00", CultureInfo.InvariantCulture );
      }

      xmlV203.AppendLine( "<tipos:Rps>" );

      xmlV203.AppendLine( "<tipos:InfRps Id=\"" + EscaparXml( idInfDec ) + "\">" );
      xmlV203.AppendLine( "<tipos:IdentificacaoRps>" );
      xmlV203.AppendLine( "<tipos:Numero>" + EscaparXml( numeroRps ) + "</tipos:Numero>" );
      xmlV203.AppendLine( "<tipos:Serie>" + EscaparXml( serieRps ) + "</tipos:Serie>" );
      xmlV203.AppendLine( "<tipos:TipoRps>" + EscaparXml( tipoRps ) + "</tipos:TipoRps>" );
      xmlV203.AppendLine( "</tipos:IdentificacaoRps>" );
      // Because the date was parsed first, it is written in one fixed form whatever the input form
      // was: date and 24-hour time separated by a literal T.
      xmlV203.AppendLine( "<tipos:DataEmissao>" + $"{dataEmissao:yyyy-MM-ddTHH:mm:ss}" + "</tipos:DataEmissao>" );
      xmlV203.AppendLine( "<tipos:NaturezaOperacao>" + EscaparXml( naturezaOperacao ) + "</tipos:NaturezaOperacao>" );
      xmlV203.AppendLine( "<tipos:RegimeEspecialTributacao>" + EscaparXml( regimeEspecialTributacao ) + "</tipos:RegimeEspecialTributacao>" );
      xmlV203.AppendLine( "<tipos:OptanteSimplesNacional>" + EscaparXml( optanteSimples ) + "</tipos:OptanteSimplesNacional>" );
      // The 2.03 tag is named IncentivadorCultural. It is filled from the same IncentivoFiscal
      // input that the default layout writes as IncentivoCultural.
      xmlV203.AppendLine( "<tipos:IncentivadorCultural>" + EscaparXml( incentivador ) + "</tipos:IncentivadorCultural>" );
      xmlV203.AppendLine( "<tipos:Status>" + EscaparXml( status ) + "</tipos:Status>" );

      //*************************************
      // SERVIÇO
      //*************************************

      ObterServicoV203( elServico, elInfDec, ref xmlV203 );

      // Prestador and Tomador follow the Servico block appended just above; the optional
      // ConstrucaoCivil comes last inside InfRps.
      ObterPrestadorV203( ref xmlV203 );

      ObterDadosTomadorV203( elTomador, ref xmlV203 );

      //*************************************
      // CONSTRUCAO CIVIL
      //*************************************
      if (elConstrucaoCivil != null)
      {
        // ConstrucaoCivil is written only when the input block has a CodigoObra; Art is optional
        // inside it.
        XElement elCodigoObra = elConstrucaoCivil.Element( XName.Get( "CodigoObra", xmlnsPadrao ) );
        if (elCodigoObra != null)
        {
          xmlV203.AppendLine( "<tipos:ConstrucaoCivil>" );
          if (elConstrucaoCivil.Element( XName.Get( "CodigoObra", xmlnsPadrao ) ) != null)
            xmlV203.AppendLine( "<tipos:CodigoObra>" + EscaparXml( elConstrucaoCivil.Element( XName.Get( "CodigoObra", xmlnsPadrao ) ).Value ) + "</tipos:CodigoObra>" );
          if (elConstrucaoCivil.Element( XName.Get( "Art", xmlnsPadrao ) ) != null)
            xmlV203.AppendLine( "<tipos:Art>" + EscaparXml( elConstrucaoCivil.Element( XName.Get( "Art", xmlnsPadrao ) ).Value ) + "</tipos:Art>" );
          xmlV203.AppendLine( "</tipos:ConstrucaoCivil>" );
        }
      }

      xmlV203.AppendLine( "</tipos:InfRps>" );
      xmlV203.AppendLine( "</tipos:Rps>" );
    }

    /// <summary>
    /// Writes the emitente's CNPJ directly under Prestador, without the CpfCnpj wrapper used in
    /// 2.04, and leaves InscricaoMunicipal untrimmed.
    /// </summary>
    private void ObterPrestadorV203( ref StringBuilder xmlV203 )
    {
      xmlV203.AppendLine( "<tipos:Prestador>" );
      xmlV203.AppendLine( "<tipos:Cnpj>" + _emitente.CNPJ + "</tipos:Cnpj>" );
      xmlV203.AppendLine( "<tipos:InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</tipos:InscricaoMunicipal>" );
      xmlV203.AppendLine( "</tipos:Prestador>" );
    }

    /// <summary>
    /// Writes the 2.03 Tomador block. IdentificacaoTomador and CpfCnpj are required, and Cpf is
    /// preferred. With neither Cpf nor Cnpj, an empty Cnpj tag is written instead of throwing,
    /// because of the ?. lookups. InscricaoMunicipal is written only when non-empty. RazaoSocial,
    /// Endereco and its Endereco, Numero, Complemento, Bairro, CodigoMunicipio, Uf and Cep children
    /// are required.
    /// </summary>
    private void ObterDadosTomadorV203( XElement elTomador, ref StringBuilder xmlV203 )
    {
      XElement elTomadorIdentificacaoTomador = elTomador.Element( XName.Get( "IdentificacaoTomador", xmlnsPadrao ) );
      XElement elCpfCnpj = elTomadorIdentificacaoTomador.Element( XName.Get( "CpfCnpj", xmlnsPadrao ) );
      XElement elCpf = elCpfCnpj.Element( XName.Get( "Cpf", xmlnsPadrao ) );
      XElement elCnpj = elCpfCnpj.Element( XName.Get( "Cnpj", xmlnsPadrao ) );
      XElement elTomadorEndereco = elTomador.Element( XName.Get( "Endereco", xmlnsPadrao ) );
      XElement elContato = elTomador.Element( XName.Get( "Contato", xmlnsPadrao ) );
      string inscricaoMunicipal = elTomadorIdentificacaoTomador.Element( XName.Get( "InscricaoMunicipal", xmlnsPadrao ) )?.Value;

      xmlV203.AppendLine( "<tipos:Tomador>" );
      xmlV203.AppendLine( "<tipos:IdentificacaoTomador>" );
      xmlV203.AppendLine( "<tipos:CpfCnpj>" );
      if (elCpf != null)
        xmlV203.AppendLine( "<tipos:Cpf>" + EscaparXml( elCpf?.Value ) + "</tipos:Cpf>" );
      else
        xmlV203.AppendLine( "<tipos:Cnpj>" + EscaparXml( elCnpj?.Value ) + "</tipos:Cnpj>" );
      xmlV203.AppendLine( "</tipos:CpfCnpj>" );
      if (!String.IsNullOrEmpty( inscricaoMunicipal ))
        xmlV203.AppendLine( "<tipos:InscricaoMunicipal>" + EscaparXml( inscricaoMunicipal ) + "</tipos:InscricaoMunicipal>" );
      xmlV203.AppendLine( "</tipos:IdentificacaoTomador>" );
      xmlV203.AppendLine( "<tipos:RazaoSocial>" + EscaparXml( elTomador.Element( XName.Get( "RazaoSocial", xmlnsPadrao ) ).Value ) + "</tipos:RazaoSocial>" );

      xmlV203.AppendLine( "<tipos:Endereco>" );
      xmlV203.AppendLine( "<tipos:Endereco>" + EscaparXml( elTomadorEndereco.Element( XName.Get( "Endereco", xmlnsPadrao ) ).Value ) + "</tipos:Endereco>" );
      xmlV203.AppendLine( "<tipos:Numero>" + EscaparXml( elTomadorEndereco.Element( XName.Get( "Numero", xmlnsPadrao ) ).Value ) + "</tipos:Numero>" );
      // The Complemento element must exist, but its tag is omitted when the text is empty.
      if (!String.IsNullOrEmpty( elTomadorEndereco.Element( XName.Get( "Complemento", xmlnsPadrao ) ).Value ))
        xmlV203.AppendLine( "<tipos:Complemento>" + EscaparXml( elTomadorEndereco.Element( XName.Get( "Complemento", xmlnsPadrao ) ).Value ) + "</tipos:Complemento>" );
      xmlV203.AppendLine( "<tipos:Bairro>" + EscaparXml( elTomadorEndereco.Element( XName.Get( "Bairro", xmlnsPadrao ) ).Value ) + "</tipos:Bairro>" );
      xmlV203.AppendLine( "<tipos:CodigoMunicipio>" + EscaparXml( elTomadorEndereco.Element( XName.Get( "CodigoMunicipio", xmlnsPadrao ) ).Value ) + "</tipos:CodigoMunicipio>" );
      xmlV203.AppendLine( "<tipos:Uf>" + EscaparXml( elTomadorEndereco.Element( XName.Get( "Uf", xmlnsPadrao ) ).Value ) + "</tipos:Uf>" );
      xmlV203.AppendLine( "<tipos:Cep>" + EscaparXml( elTomadorEndereco.Element( XName.Get( "Cep", xmlnsPadrao ) ).Value ) + "</tipos:Cep>" );
      xmlV203.AppendLine( "</tipos:Endereco>" );
      // Contato is written only when it holds a non-empty Telefone or Email, and each inner tag is
      // skipped when its own value is empty.
      if (elContato != null)
      {
        //Dados do contato
        string email = elContato.Element( XName.Get( "Email", xmlnsPadrao ) )?.Value;
        string telefone = elContato.Element( XName.Get( "Telefone", xmlnsPadrao ) )?.Value;
        if (!String.IsNullOrEmpty( email ) || !String.IsNullOrEmpty( telefone ))
        {
          xmlV203.AppendLine( "<tipos:Contato>" );
          if (!String.IsNullOrEmpty( telefone ))
            xmlV203.AppendLine( "<tipos:Telefone>" + EscaparXml( telefone ) + "</tipos:Telefone>" );
          if (!String.IsNullOrEmpty( email ))
            xmlV203.AppendLine( "<tipos:Email>" + EscaparXml( email ) + "</tipos:Email>" );
          xmlV203.AppendLine( "</tipos:Contato>" );
        }
      }
      xmlV203.AppendLine( "</tipos:Tomador>" );
    }

    /// <summary>
    /// Builds the 2.03 Servico: Valores with the federal trib group and an IBSCBS group nested
    /// inside it, followed by the service codes. IBSCBS and its valores, trib and gIBSCBS children
    /// are required, because the chain is read without null checks. Ixvinia_TotTrib is optional and
    /// controls the TotTrib block.
    /// </summary>
    private void ObterServicoV203( XElement elServico, XElement elInfDec, ref StringBuilder xmlV203 )
    {
      XElement elValores = elServico.Element( XName.Get( "Valores", xmlnsPadrao ) );
      XElement elTribFed = elValores.Element( XName.Get( "Ixvinia_TotTrib", xmlnsPadrao ) );

      XElement elIBSCBS = elInfDec.Element( XName.Get( "IBSCBS", xmlnsPadrao ) );
      XElement elValoresIBSCBS = elIBSCBS.Element( XName.Get( "valores", xmlnsPadrao ) );
      XElement elValoresIBSCBSTrib = elValoresIBSCBS.Element( XName.Get( "trib", xmlnsPadrao ) );
      XElement elgIBSCBS = elValoresIBSCBSTrib.Element( XName.Get( "gIBSCBS", xmlnsPadrao ) );

      string BaseCalculo = elServico.Element( XName.Get( "Ixvinia_BaseCalculo", xmlnsPadrao ) ).Value;

      string CSTPisCofins = elValores.Element( XName.Get( "Ixvinia_CSTPisCofins", xmlnsPadrao ) )?.Value;
      string BasePisCofins = elValores.Element( XName.Get( "Ixvinia_BasePisCofins", xmlnsPadrao ) )?.Value;
      string BasePisCofins_escriturado = elValores.Element( XName.Get( "Ixvinia_BasePisCofins_Escriturado", xmlnsPadrao ) )?.Value;
      string PisCofinsRet = elValores.Element( XName.Get( "Ixvinia_PisCofinsRet", xmlnsPadrao ) )?.Value;
      string IssRetido = elServico.Element( XName.Get( "IssRetido", xmlnsPadrao ) ).Value;
      string Ixvinia_ValorLiquidoNfse = elServico.Element( XName.Get( "Ixvinia_ValorLiquidoNfse", xmlnsPadrao ) ).Value;
      string Ixvinia_ValorIssRetido = elServico.Element( XName.Get( "Ixvinia_ValorIssRetido", xmlnsPadrao ) ).Value;
      string valorServicos = elValores.Element( XName.Get( "ValorServicos", xmlnsPadrao ) ).Value;
      string valorDeducoes = elValores.Element( XName.Get( "ValorDeducoes", xmlnsPadrao ) ).Value;
      string AliqPis = elValores.Element( XName.Get( "Ixvinia_AliqPis", xmlnsPadrao ) )?.Value;
      string valorPis = elValores.Element( XName.Get( "ValorPis", xmlnsPadrao ) ).Value;
      string AliqPis_escriturado = elValores.Element( XName.Get( "Ixvinia_AliqPis_Escriturado", xmlnsPadrao ) )?.Value;
      string ValorPis_escriturado = elValores.Element( XName.Get( "Ixvinia_ValorPis_Escriturado", xmlnsPadrao ) )?.Value;
      string AliqCofins = elValores.Element( XName.Get( "Ixvinia_AliqCofins", xmlnsPadrao ) )?.Value;
      string valorCofins = elValores.Element( XName.Get( "ValorCofins", xmlnsPadrao ) ).Value;
      string AliqCofins_escriturado = elValores.Element( XName.Get( "Ixvinia_AliqCofins_Escriturado", xmlnsPadrao ) )?.Value;
      string ValorCofins_escriturado = elValores.Element( XName.Get( "Ixvinia_ValorCofins_Escriturado", xmlnsPadrao ) ).Value;
      string valorInss = elValores.Element( XName.Get( "ValorInss", xmlnsPadrao ) ).Value;
      string valorIr = elValores.Element( XName.Get( "ValorIr", xmlnsPadrao ) ).Value;
      string valorCsll = elValores.Element( XName.Get( "ValorCsll", xmlnsPadrao ) ).Value;
      string outrasRetencoes = elValores.Element( XName.Get( "OutrasRetencoes", xmlnsPadrao ) ).Value;
      string valTotTributos = elValores.Element( XName.Get( "ValTotTributos", xmlnsPadrao ) ).Value;
      string valorIss = elValores.Element( XName.Get( "ValorIss", xmlnsPadrao ) ).Value;
      string aliquota = elValores.Element( XName.Get( "Aliquota", xmlnsPadrao ) ).Value;
      string descontoIncondicionado = elValores.Element( XName.Get( "DescontoIncondicionado", xmlnsPadrao ) ).Value;
      string descontoCondicionado = elValores.Element( XName.Get( "DescontoCondicionado", xmlnsPadrao ) ).Value;

      // Each amount is parsed only to decide whether its tag is written. The dot is swapped for a
      // comma before TryParse, a failed parse leaves 0, and the original input text, not the
      // parsed number, goes into the XML. So '0.00' and negative amounts omit the tag, while
      // '12.50' writes '12.50'.
      decimal.TryParse( BaseCalculo.Replace( '.', ',' ), out decimal dBaseCalculo );
      decimal.TryParse( Ixvinia_ValorIssRetido.Replace( '.', ',' ), out decimal dc_Ixvinia_ValorIssRetido );
      decimal.TryParse( valorServicos.Replace( '.', ',' ), out decimal dValorServicos );
      decimal.TryParse( valorDeducoes.Replace( '.', ',' ), out decimal dValorDeducoes );
      decimal.TryParse( valorPis.Replace( '.', ',' ), out decimal dValorPis );
      decimal.TryParse( AliqPis_escriturado.Replace( '.', ',' ), out decimal dAliqPis_escriturado );
      decimal.TryParse( ValorPis_escriturado.Replace( '.', ',' ), out decimal dValorPis_escriturado );
      decimal.TryParse( AliqCofins.Replace( '.', ',' ), out decimal dAliqCofins );
      decimal.TryParse( valorCofins.Replace( '.', ',' ), out decimal dValorCofins );
      decimal.TryParse( AliqCofins_escriturado.Replace( '.', ',' ), out decimal dAliqCofins_escriturado );
      decimal.TryParse( ValorCofins_escriturado.Replace( '.', ',' ), out decimal dValorCofins_escriturado );
      decimal.TryParse( valorInss.Replace( '.', ',' ), out decimal dValorInss );
      decimal.TryParse( valorIr.Replace( '.', ',' ), out decimal dValorIr );
      decimal.TryParse( valorCsll.Replace( '.', ',' ), out decimal dValorCsll );
      decimal.TryParse( outrasRetencoes.Replace( '.', ',' ), out decimal dOutrasRetencoes );
      decimal.TryParse( valTotTributos.Replace( '.', ',' ), out decimal dValTotTributos );
      decimal.TryParse( valorIss.Replace( '.', ',' ), out decimal dValorIss );
      decimal.TryParse( aliquota.Replace( '.', ',' ), out decimal dAliquota );
      decimal.TryParse( descontoIncondicionado.Replace( '.', ',' ), out decimal dDescontoIncondicionado );
      decimal.TryParse( descontoCondicionado.Replace( '.', ',' ), out decimal dDescontoCondicionado );

      xmlV203.AppendLine( "<tipos:Servico>" );
      xmlV203.AppendLine( "<tipos:Valores>" );
      xmlV203.AppendLine( "<tipos:ValorServicos>" + EscaparXml( valorServicos ) + "</tipos:ValorServicos>" );
      if (dValorDeducoes > 0) xmlV203.AppendLine( "<tipos:ValorDeducoes>" + EscaparXml( valorDeducoes ) + "</tipos:ValorDeducoes>" );
      if (dValorPis > 0) xmlV203.AppendLine( "<tipos:ValorPis>" + EscaparXml( valorPis ) + "</tipos:ValorPis>" );
      if (dValorCofins > 0) xmlV203.AppendLine( "<tipos:ValorCofins>" + EscaparXml( valorCofins ) + "</tipos:ValorCofins>" );
      if (dValorInss > 0) xmlV203.AppendLine( "<tipos:ValorInss>" + EscaparXml( valorInss ) + "</tipos:ValorInss>" );
      if (dValorIr > 0) xmlV203.AppendLine( "<tipos:ValorIr>" + EscaparXml( valorIr ) + "</tipos:ValorIr>" );

      if (dValorCsll > 0) xmlV203.AppendLine( "<tipos:ValorCsll>" + EscaparXml( valorCsll ) + "</tipos:ValorCsll>" );
      // IssRetido, Aliquota and ValorLiquidoNfse are always written whatever their value; the
      // other tags in this block are written only when positive.
      xmlV203.AppendLine( "<tipos:IssRetido>" + EscaparXml( IssRetido ) + "</tipos:IssRetido>" );

      if (dValorIss > 0) xmlV203.AppendLine( "<tipos:ValorIss>" + EscaparXml( valorIss ) + "</tipos:ValorIss>" );
      if (dc_Ixvinia_ValorIssRetido > 0) xmlV203.AppendLine( "<tipos:ValorIssRetido>" + EscaparXml( Ixvinia_ValorIssRetido ) + "</tipos:ValorIssRetido>" );
      if (dOutrasRetencoes > 0) xmlV203.AppendLine( "<tipos:OutrasRetencoes>" + EscaparXml( outrasRetencoes ) + "</tipos:OutrasRetencoes>" );

      if (dBaseCalculo > 0) xmlV203.AppendLine( "<tipos:BaseCalculo>" + EscaparXml( BaseCalculo ) + "</tipos:BaseCalculo>" );
      xmlV203.AppendLine( "<tipos:Aliquota>" + EscaparXml( aliquota ) + "</tipos:Aliquota>" );
      xmlV203.AppendLine( "<tipos:ValorLiquidoNfse>" + EscaparXml( Ixvinia_ValorLiquidoNfse ) + "</tipos:ValorLiquidoNfse>" );
      if (dDescontoIncondicionado > 0) xmlV203.AppendLine( "<tipos:DescontoIncondicionado>" + EscaparXml( descontoIncondicionado ) + "</tipos:DescontoIncondicionado>" );
      if (dDescontoCondicionado > 0) xmlV203.AppendLine( "<tipos:DescontoCondicionado>" + EscaparXml( descontoCondicionado ) + "</tipos:DescontoCondicionado>" );

      // The pisCofins group always writes all seven tags, with no filtering by CST. CST,
      // vBCPisCofins and tpRetPisCofins become empty tags when their inputs are missing.
      xmlV203.AppendLine( "<tipos:trib>" );
      xmlV203.AppendLine( "<tipos:tribFed>" );
      xmlV203.AppendLine( "<tipos:pisCofins>" );
      xmlV203.AppendLine( "<tipos:CST>" + EscaparXml( CSTPisCofins ) + "</tipos:CST>" );
      xmlV203.AppendLine( "<tipos:vBCPisCofins>" + EscaparXml( BasePisCofins_escriturado ) + "</tipos:vBCPisCofins>" );
      xmlV203.AppendLine( "<tipos:pAliqPis>" + EscaparXml( AliqPis_escriturado ) + "</tipos:pAliqPis>" );
      xmlV203.AppendLine( "<tipos:pAliqCofins>" + EscaparXml( AliqCofins_escriturado ) + "</tipos:pAliqCofins>" );
      xmlV203.AppendLine( "<tipos:vPis>" + EscaparXml( ValorPis_escriturado ) + "</tipos:vPis>" );
      xmlV203.AppendLine( "<tipos:vCofins>" + EscaparXml( ValorCofins_escriturado ) + "</tipos:vCofins>" );
      xmlV203.AppendLine( "<tipos:tpRetPisCofins>" + EscaparXml( PisCofinsRet ) + "</tipos:tpRetPisCofins>" );
      xmlV203.AppendLine( "</tipos:pisCofins>" );
      xmlV203.AppendLine( "</tipos:tribFed>" );
      // TotTrib appears only when Ixvinia_TotTrib exists. Its pTotTrib child appears only when
      // Ixvinia_PTotTrib exists inside, and then all three percentage children must be present;
      // otherwise an empty TotTrib is written.
      if (elTribFed != null)
      {
        xmlV203.AppendLine( "<tipos:TotTrib>" );

        //Obter valor do Tot Trib.
        XElement elValorTribMun = elTribFed.Element( XName.Get( "Ixvinia_VTotTrib", xmlnsPadrao ) );

        //Obter valor do PTot Trib.
        XElement elPercentualTribMun = elTribFed.Element( XName.Get( "Ixvinia_PTotTrib", xmlnsPadrao ) );
        if (elPercentualTribMun != null)
        {
          xmlV203.AppendLine( "<tipos:pTotTrib>" );
          xmlV203.AppendLine( "<tipos:pTotTribFed>" + EscaparXml( elPercentualTribMun.Element( XName.Get( "Ixvinia_pTotTribFed", xmlnsPadrao ) ).Value ) + "</tipos:pTotTribFed>" );
          xmlV203.AppendLine( "<tipos:pTotTribEst>" + EscaparXml( elPercentualTribMun.Element( XName.Get( "Ixvinia_pTotTribEst", xmlnsPadrao ) ).Value ) + "</tipos:pTotTribEst>" );
          xmlV203.AppendLine( "<tipos:pTotTribMun>" + EscaparXml( elPercentualTribMun.Element( XName.Get( "Ixvinia_pTotTribMun", xmlnsPadrao ) ).Value ) + "</tipos:pTotTribMun>" );
          xmlV203.AppendLine( "</tipos:pTotTrib>" );
        }


        xmlV203.AppendLine( "</tipos:TotTrib>" );
      }
      xmlV203.AppendLine( "</tipos:trib>" );
      xmlV203.AppendLine( "<tipos:IBSCBS>" );
      xmlV203.AppendLine( "<tipos:finNFSe>" + EscaparXml( elIBSCBS.Element( XName.Get( "finNFSe", xmlnsPadrao ) ).Value ) + "</tipos:finNFSe>" );
      xmlV203.AppendLine( "<tipos:indFinal>" + EscaparXml( elIBSCBS.Element( XName.Get( "indFinal", xmlnsPadrao ) ).Value ) + "</tipos:indFinal>" );
      xmlV203.AppendLine( "<tipos:cIndOp>" + EscaparXml( elIBSCBS.Element( XName.Get( "cIndOp", xmlnsPadrao ) ).Value ) + "</tipos:cIndOp>" );
      xmlV203.AppendLine( "<tipos:indDest>" + EscaparXml( elIBSCBS.Element( XName.Get( "indDest", xmlnsPadrao ) ).Value ) + "</tipos:indDest>" );
      xmlV203.AppendLine( "<tipos:valores>" );
      xmlV203.AppendLine( "<tipos:trib>" );
      xmlV203.AppendLine( "<tipos:gIBSCBS>" );
      xmlV203.AppendLine( "<tipos:CST>" + EscaparXml( elgIBSCBS.Element( XName.Get( "CST", xmlnsPadrao ) ).Value ) + "</tipos:CST>" );
      xmlV203.AppendLine( "<tipos:cClassTrib>" + EscaparXml( elgIBSCBS.Element( XName.Get( "cClassTrib", xmlnsPadrao ) ).Value ) + "</tipos:cClassTrib>" );
      xmlV203.AppendLine( "</tipos:gIBSCBS>" );
      xmlV203.AppendLine( "</tipos:trib>" );
      // cLocalidadeIncid takes Servico/MunicipioIncidencia, and BC takes BCIbsCbs from the IBSCBS
      // trib element rather than from the service values.
      xmlV203.AppendLine( "<tipos:cLocalidadeIncid>" + EscaparXml( elServico.Element( XName.Get( "MunicipioIncidencia", xmlnsPadrao ) ).Value ) + "</tipos:cLocalidadeIncid>" );
      xmlV203.AppendLine( "<tipos:BC>" + EscaparXml( elValoresIBSCBSTrib.Element( XName.Get( "BCIbsCbs", xmlnsPadrao ) ).Value ) + "</tipos:BC>" );
      xmlV203.AppendLine( "</tipos:valores>" );
      xmlV203.AppendLine( "</tipos:IBSCBS>" );
      xmlV203.AppendLine( "</tipos:Valores>" );
      xmlV203.AppendLine( "<tipos:ItemListaServico>" + EscaparXml( elServico.Element( XName.Get( "ItemListaServico", xmlnsPadrao ) ).Value ) + "</tipos:ItemListaServico>" );
      string codCNAE = elServico.Element( XName.Get( "CodigoCnae", xmlnsPadrao ) ).Value;
      // The CodigoCnae tag is omitted when the text is empty or exactly '0'.
      if (!String.IsNullOrEmpty( codCNAE ) && !codCNAE.Equals( "0", StringComparison.OrdinalIgnoreCase ))
        xmlV203.AppendLine( "<tipos:CodigoCnae>" + EscaparXml( elServico.Element( XName.Get( "CodigoCnae", xmlnsPadrao ) ).Value ) + "</tipos:CodigoCnae>" );
      xmlV203.AppendLine( "<tipos:CodigoTributacaoMunicipio>" + EscaparXml( elServico.Element( XName.Get( "CodigoTributacaoMunicipio", xmlnsPadrao ) ).Value ) + "</tipos:CodigoTributacaoMunicipio>" );
      xmlV203.AppendLine( "<tipos:Discriminacao>" + EscaparXml( elServico.Element( XName.Get( "Discriminacao", xmlnsPadrao ) ).Value ) + "</tipos:Discriminacao>" );
      xmlV203.AppendLine( "<tipos:CodigoMunicipio>" + EscaparXml( elServico.Element( XName.Get( "CodigoMunicipio", xmlnsPadrao ) ).Value ) + "</tipos:CodigoMunicipio>" );
      // CodigoNbs is required here and is always written, even when empty.
      xmlV203.AppendLine( "<tipos:CodigoNbs>" + EscaparXml( elServico.Element( XName.Get( "CodigoNbs", xmlnsPadrao ) ).Value ) + "</tipos:CodigoNbs>" );
      xmlV203.AppendLine( "</tipos:Servico>" );
    }



    /// <summary>
    /// Builds one ns2:Rps for the 2.04 lot. InfDeclaracaoPrestacaoServico wraps an inner Rps with
    /// its own Id, followed by Competencia, then Servico (Valores, IssRetido, then the service
    /// codes), Prestador and TomadorServico, and finally OptanteSimplesNacional and
    /// IncentivoFiscal. The Ids are 'ID' and 'RPS' plus the unqualified Id attributes, so '5' gives
    /// 'ID5' and 'RPS5'; a missing attribute throws.
    /// </summary>
    private string ObterDadosRps_V204( XElement elInfDec )
    {
      //SOLUÇÃO TEMPORÁRIA PARA GERAR O XML INFRPS DA VERSÃO 2.03
      StringBuilder retorno = new StringBuilder();

      XElement elPrestador = elInfDec.Element( XName.Get( "Prestador", xmlnsPadrao ) );
      XElement elTomador = elInfDec.Element( XName.Get( "TomadorServico", xmlnsPadrao ) );
      XElement elConstrucaoCivil = elInfDec.Element( XName.Get( "ContrucaoCivil", xmlnsPadrao ) );
      XElement elServico = elInfDec.Element( XName.Get( "Servico", xmlnsPadrao ) );


      string idInfDec = "ID" + elInfDec.Attribute( XName.Get( "Id" ) ).Value;

      XElement elRps = elInfDec.Element( XName.Get( "Rps", xmlnsPadrao ) );
      string idRps = "RPS" + elRps.Attribute( XName.Get( "Id" ) ).Value;

      XElement elIdentificacaoRps = elRps.Element( XName.Get( "IdentificacaoRps", xmlnsPadrao ) );
      string numeroRps = elIdentificacaoRps.Element( XName.Get( "Numero", xmlnsPadrao ) ).Value;

      string serieRps = elIdentificacaoRps.Element( XName.Get( "Serie", xmlnsPadrao ) ).Value;
      string tipoRps = elIdentificacaoRps.Element( XName.Get( "TipoRps", xmlnsPadrao ) ).Value;

      string status = elRps.Element( XName.Get( "Status", xmlnsPadrao ) ).Value;
      DateTime dataEmissao;
      // On a failed parse, dataEmissao keeps its default value. The date is written date-only,
      // both as DataEmissao and as Competencia.
      DateTime.TryParse( elRps.Element( XName.Get( "DataEmissao", xmlnsPadrao ) ).Value, out dataEmissao );

      string naturezaOperacao = elServico.Element( XName.Get( "ExigibilidadeIss", xmlnsPadrao ) ) != null ? elServico.Element( XName.Get( "ExigibilidadeIss", xmlnsPadrao ) ).Value : "1";
      string itemListaServico = elServico.Element( XName.Get( "ItemListaServico", xmlnsPadrao ) ).Value;
      string codigoCnae = elServico.Element( XName.Get( "CodigoCnae", xmlnsPadrao ) ).Value;
      string codigoTributacaoMunicipio = elServico.Element( XName.Get( "CodigoTributacaoMunicipio", xmlnsPadrao ) ).Value;
      // CodigoNbs is optional here: an absent element leaves an empty string, and the tag is
      // skipped after trimming.
      string codigoNbs = string.Empty;
      if (elServico.Element( XName.Get( "CodigoNbs", xmlnsPadrao ) ) != null)
        codigoNbs = elServico.Element( XName.Get( "CodigoNbs", xmlnsPadrao ) )?.Value;
      string discriminacao = elServico.Element( XName.Get( "Discriminacao", xmlnsPadrao ) ).Value;
      string codigoMunicipio = elServico.Element( XName.Get( "CodigoMunicipio", xmlnsPadrao ) ).Value;
      string codigoPais = elServico.Element( XName.Get( "CodigoPais", xmlnsPadrao ) ).Value;
      string exigibilidadeIss = elServico.Element( XName.Get( "ExigibilidadeIss", xmlnsPadrao ) ).Value;
      string municipioIncidencia = elServico.Element( XName.Get( "MunicipioIncidencia", xmlnsPadrao ) ).Value;


      string regimeEspecialTributacao = elInfDec.Element( XName.Get( "RegimeEspecialTributacao", xmlnsPadrao ) ).Value;
      string optanteSimples = elInfDec.Element( XName.Get( "OptanteSimplesNacional", xmlnsPadrao ) ).Value;
      string incentivador = elInfDec.Element( XName.Get( "IncentivoFiscal", xmlnsPadrao ) ).Value;

      // Item codes without a dot are reformatted as two digits, a literal dot and two digits:
      // '1401' becomes '14.01' and '701' becomes '07.01'. Text that already contains a dot is kept
      // as it is, and non-numeric text fails TryParse, leaves 0 and becomes '00.00'.
      if (!String.IsNullOrEmpty( itemListaServico ) && !itemListaServico.Contains( "." ))
      {
        int aux;
        int.TryParse( itemListaServico, out aux );

        //formata para o padrão do tcloud 
        itemListaServico = aux.ToString( "00\\.00", CultureInfo.InvariantCulture );
      }

      retorno.AppendLine( "<ns2:Rps>" );
      // In the Homologacao environment, InfDeclaracaoPrestacaoServico is written without an Id
      // attribute; in any other environment it gets idInfDec. This reads _webService, so
      // SetConfiguracao must have supplied one.
      if (_webService.TipoAmbiente == TipoAmbiente.Homologacao)
        retorno.AppendLine( "<ns2:InfDeclaracaoPrestacaoServico>" );
      else
        retorno.AppendLine( "<ns2:InfDeclaracaoPrestacaoServico Id=\"" + EscaparXml( idInfDec ) + "\">" );
      retorno.AppendLine( "<ns2:Rps Id=\"" + EscaparXml( idRps ) + "\">" );
      retorno.AppendLine( "<ns2:IdentificacaoRps>" );
      retorno.AppendLine( "<ns2:Numero>" + EscaparXml( numeroRps ) + "</ns2:Numero>" );
      retorno.AppendLine( "<ns2:Serie>" + EscaparXml( serieRps ) + "</ns2:Serie>" );
      retorno.AppendLine( "<ns2:Tipo>" + EscaparXml( tipoRps ) + "</ns2:Tipo>" );
      retorno.AppendLine( "</ns2:IdentificacaoRps>" );
      retorno.AppendLine( "<ns2:DataEmissao>" + $"{dataEmissao:yyyy-MM-dd}" + "</ns2:DataEmissao>" );
      retorno.AppendLine( "<ns2:Status>" + EscaparXml( status ) + "</ns2:Status>" );
      retorno.AppendLine( "</ns2:Rps>" );

      retorno.AppendLine( $"<ns2:Competencia>{dataEmissao:yyyy-MM-dd}</ns2:Competencia>" );

      //*************************************
      // SERVIÇO
      //*************************************
      retorno.AppendLine( "<ns2:Servico>" );

      // optanteSimples is passed along because, for one prestador code, it selects the totTrib
      // content inside Valores.
      retorno.Append( ObterDadosValoresServicoVersaoV203( elServico, elInfDec, optanteSimples ) );

      retorno.AppendLine( "<ns2:IssRetido>" + EscaparXml( elServico.Element( XName.Get( "IssRetido", xmlnsPadrao ) ).Value ) + "</ns2:IssRetido>" );
      retorno.AppendLine( "<ns2:ItemListaServico>" + EscaparXml( itemListaServico ) + "</ns2:ItemListaServico>" );
      retorno.AppendLine( "<ns2:CodigoTributacaoMunicipio>" + EscaparXml( codigoTributacaoMunicipio ) + "</ns2:CodigoTributacaoMunicipio>" );
      if (!String.IsNullOrEmpty( codigoNbs.Trim() ))
        retorno.AppendLine( "<ns2:CodigoNbs>" + EscaparXml( codigoNbs.Trim() ) + "</ns2:CodigoNbs>" );
      // Discriminacao is trimmed before escaping, so a value made only of spaces becomes an empty
      // tag.
      retorno.AppendLine( "<ns2:Discriminacao>" + EscaparXml( discriminacao.Trim() ) + "</ns2:Discriminacao>" );
      retorno.AppendLine( "<ns2:CodigoMunicipio>" + EscaparXml( codigoMunicipio ) + "</ns2:CodigoMunicipio>" );
      // The CodigoPais tag always carries the fixed literal shown, whatever the input contains.
      retorno.AppendLine( "<ns2:CodigoPais>0076</ns2:CodigoPais>" );
      retorno.AppendLine( "<ns2:ExigibilidadeISS>" + EscaparXml( exigibilidadeIss ) + "</ns2:ExigibilidadeISS>" );
      retorno.AppendLine( "<ns2:MunicipioIncidencia>" + EscaparXml( municipioIncidencia ) + "</ns2:MunicipioIncidencia>" );
      retorno.AppendLine( "</ns2:Servico>" );

      //*************************************
      // PRESTADOR
      //*************************************
      retorno.Append( ObterDadosIdentificacaoPrestadorVersaoV203() );

      //*************************************
      // TOMADOR
      //*************************************
      retorno.Append( ObterDadosIdentificacaoTomadorVersaoV203( elTomador ) );

      retorno.AppendLine( "<ns2:OptanteSimplesNacional>" + EscaparXml( optanteSimples ) + "</ns2:OptanteSimplesNacional>" );
      retorno.AppendLine( "<ns2:IncentivoFiscal>" + EscaparXml( incentivador ) + "</ns2:IncentivoFiscal>" );
      retorno.AppendLine( "</ns2:InfDeclaracaoPrestacaoServico>" );
      retorno.AppendLine( "</ns2:Rps>" );

      return retorno.ToString();
    }

    /// <summary>
    /// gera parcial do xml de valores de uma nota(nfse)
    /// </summary>
    /// <param name="elServico"></param>
    /// <param name="elInfDec"></param>
    /// <param name="optanteSimples"></param>
    /// <returns></returns>
    private string ObterDadosValoresServicoVersaoV203( XElement elServico, XElement elInfDec, string optanteSimples )
    {
      //SOLUÇÃO TEMPORÁRIA PARA GERAR O XML INFRPS DA VERSÃO 2.03
      StringBuilder retorno = new StringBuilder();

      // Builds the 2.04 ns2:Valores group for ObterDadosRps_V204. Ixvinia_TotTrib under Valores is
      // required, because its children are read without a null check. The IBSCBS chain is optional
      // and checked step by step, and the IBSCBS output is written only when gIBSCBS is found.
      XElement elValores = elServico.Element( XName.Get( "Valores", xmlnsPadrao ) );
      XElement elTribFed = elValores.Element( XName.Get( "Ixvinia_TotTrib", xmlnsPadrao ) );
      XElement elVTotTrib = elTribFed.Element( XName.Get( "Ixvinia_vTotTrib", xmlnsPadrao ) );
      XElement elPTotTrib = elTribFed.Element( XName.Get( "Ixvinia_pTotTrib", xmlnsPadrao ) );
      XElement elIndTotTrib = elTribFed.Element( XName.Get( "Ixvinia_indTotTrib", xmlnsPadrao ) );

      XElement elIBSCBS = elInfDec.Element( XName.Get( "IBSCBS", xmlnsPadrao ) );
      XElement elValoresIBSCBS = null;
      XElement elValoresIBSCBSTrib = null;
      XElement elgIBSCBS = null;
      string vBC = String.Empty;
      decimal dVBC = 0;
      if (elIBSCBS != null)
      {
        elValoresIBSCBS = elIBSCBS.Element( XName.Get( "valores", xmlnsPadrao ) );


        if (elValoresIBSCBS != null)
        {
          elValoresIBSCBSTrib = elValoresIBSCBS.Element( XName.Get( "trib", xmlnsPadrao ) );

          if (elValoresIBSCBSTrib != null)
          {
            elgIBSCBS = elValoresIBSCBSTrib.Element( XName.Get( "gIBSCBS", xmlnsPadrao ) );
            vBC = elValoresIBSCBSTrib.Element( XName.Get( "BCIbsCbs", xmlnsPadrao ) )?.Value;
            if (vBC != null)
              decimal.TryParse( vBC, out dVBC );
          }
        }
      }

      //Trib Federais
      string issRetido = elServico.Element( XName.Get( "IssRetido", xmlnsPadrao ) )?.Value;
      string BaseCalculo = elServico.Element( XName.Get( "Ixvinia_BaseCalculo", xmlnsPadrao ) )?.Value;
      string CSTPisCofins = elValores.Element( XName.Get( "Ixvinia_CSTPisCofins", xmlnsPadrao ) )?.Value;
      string BasePisCofins = elValores.Element( XName.Get( "Ixvinia_BasePisCofins", xmlnsPadrao ) )?.Value;
      string BasePisCofins_escriturado = elValores.Element( XName.Get( "Ixvinia_BasePisCofins_Escriturado", xmlnsPadrao ) )?.Value;
      // Ixvinia_PisCofinsRet is parsed as an integer. Absent or non-numeric input gives 0, which
      // is written as tpRetPisCofins.
      int.TryParse( elValores.Element( XName.Get( "Ixvinia_PisCofinsRet", xmlnsPadrao ) )?.Value, out int PisCofinsRet );
      string AliqPis = elValores.Element( XName.Get( "Ixvinia_AliqPis", xmlnsPadrao ) )?.Value;
      string AliqPis_escriturado = elValores.Element( XName.Get( "Ixvinia_AliqPis_Escriturado", xmlnsPadrao ) )?.Value;
      string ValorPis_escriturado = elValores.Element( XName.Get( "Ixvinia_ValorPis_Escriturado", xmlnsPadrao ) )?.Value;
      string AliqCofins = elValores.Element( XName.Get( "Ixvinia_AliqCofins", xmlnsPadrao ) )?.Value;
      string AliqCofins_escriturado = elValores.Element( XName.Get( "Ixvinia_AliqCofins_Escriturado", xmlnsPadrao ) )?.Value;
      string ValorCofins_escriturado = elValores.Element( XName.Get( "Ixvinia_ValorCofins_Escriturado", xmlnsPadrao ) )?.Value;
      string AliqInss = elValores.Element( XName.Get( "Ixvinia_AliqInss", xmlnsPadrao ) )?.Value;
      string AliqIr = elValores.Element( XName.Get( "Ixvinia_AliqIr", xmlnsPadrao ) )?.Value;
      string AliqCsll = elValores.Element( XName.Get( "Ixvinia_AliqCsll", xmlnsPadrao ) )?.Value;
      string valorServicos = elValores.Element( XName.Get( "ValorServicos", xmlnsPadrao ) )?.Value;
      string valorDeducoes = elValores.Element( XName.Get( "ValorDeducoes", xmlnsPadrao ) )?.Value;
      string valorPis = elValores.Element( XName.Get( "ValorPis", xmlnsPadrao ) )?.Value;
      string valorCofins = elValores.Element( XName.Get( "ValorCofins", xmlnsPadrao ) )?.Value;
      string valorInss = elValores.Element( XName.Get( "ValorInss", xmlnsPadrao ) )?.Value;
      string valorIr = elValores.Element( XName.Get( "ValorIr", xmlnsPadrao ) )?.Value;
      string valorCsll = elValores.Element( XName.Get( "ValorCsll", xmlnsPadrao ) )?.Value;
      string outrasRetencoes = elValores.Element( XName.Get( "OutrasRetencoes", xmlnsPadrao ) )?.Value;
      string valTotTributos = elValores.Element( XName.Get( "ValTotTributos", xmlnsPadrao ) )?.Value;
      string valorIss = elValores.Element( XName.Get( "ValorIss", xmlnsPadrao ) )?.Value;
      string descontoIncondicionado = elValores.Element( XName.Get( "DescontoIncondicionado", xmlnsPadrao ) )?.Value;
      string descontoCondicionado = elValores.Element( XName.Get( "DescontoCondicionado", xmlnsPadrao ) )?.Value;

      //IBS - CBS
      string Ixvinia_BaseCalculo = elServico.Element( XName.Get( "Ixvinia_BaseCalculo", xmlnsPadrao ) )?.Value;
      string Ixvinia_ValorLiquidoNfse = elServico.Element( XName.Get( "Ixvinia_ValorLiquidoNfse", xmlnsPadrao ) )?.Value;
      string Ixvinia_ValorIssRetido = elServico.Element( XName.Get( "Ixvinia_ValorIssRetido", xmlnsPadrao ) )?.Value;

      // As in ObterServicoV203, amounts are parsed only for the positive check, after swapping dot
      // for comma, and the original text is written. Every string passed to Replace must be
      // non-null, so the corresponding input elements must exist.
      decimal.TryParse( BasePisCofins.Replace( '.', ',' ), out decimal dBasePisCofins );
      decimal.TryParse( BasePisCofins_escriturado.Replace( '.', ',' ), out decimal dBasePisCofins_escriturado );
      decimal.TryParse( ValorPis_escriturado.Replace( '.', ',' ), out decimal dValorPis_escriturado );
      decimal.TryParse( AliqPis_escriturado.Replace( '.', ',' ), out decimal dAliqPis_escriturado );
      decimal.TryParse( AliqCofins_escriturado.Replace( '.', ',' ), out decimal dAliqCofins_escriturado );
      decimal.TryParse( ValorCofins_escriturado.Replace( '.', ',' ), out decimal dValorCofins_escriturado );
      decimal.TryParse( Ixvinia_BaseCalculo.Replace( '.', ',' ), out decimal dc_Ixvinia_BaseCalculo );
      decimal.TryParse( Ixvinia_ValorLiquidoNfse.Replace( '.', ',' ), out decimal dc_Ixvinia_ValorLiquidoNfse );
      decimal.TryParse( Ixvinia_ValorIssRetido.Replace( '.', ',' ), out decimal dc_Ixvinia_ValorIssRetido );
      decimal.TryParse( valorServicos.Replace( '.', ',' ), out decimal dValorServicos );
      decimal.TryParse( valorDeducoes.Replace( '.', ',' ), out decimal dValorDeducoes );
      decimal.TryParse( valorPis.Replace( '.', ',' ), out decimal dValorPis );
      decimal.TryParse( valorCofins.Replace( '.', ',' ), out decimal dValorCofins );
      decimal.TryParse( valorInss.Replace( '.', ',' ), out decimal dValorInss );
      decimal.TryParse( valorIr.Replace( '.', ',' ), out decimal dValorIr );
      decimal.TryParse( valorCsll.Replace( '.', ',' ), out decimal dValorCsll );
      decimal.TryParse( outrasRetencoes.Replace( '.', ',' ), out decimal dOutrasRetencoes );
      decimal.TryParse( valTotTributos.Replace( '.', ',' ), out decimal dValTotTributos );
      decimal.TryParse( valorIss.Replace( '.', ',' ), out decimal dValorIss );
      decimal.TryParse( descontoIncondicionado.Replace( '.', ',' ), out decimal dDescontoIncondicionado );
      decimal.TryParse( descontoCondicionado.Replace( '.', ',' ), out decimal dDescontoCondicionado );

      // Aliquota is parsed without the comma swap and divided by 100 before the positive check. An
      // input of '5' gives 0.05; zero, missing or non-numeric input omits the tag.
      decimal.TryParse( elValores.Element( XName.Get( "Aliquota", xmlnsPadrao ) )?.Value, out decimal dAliquota );
      dAliquota = dAliquota / 100;

      retorno.AppendLine( "<ns2:Valores>" );
      retorno.AppendLine( "<ns2:ValorServicos>" + EscaparXml( valorServicos ) + "</ns2:ValorServicos>" );
      if (dValorDeducoes > 0) retorno.AppendLine( "<ns2:ValorDeducoes>" + EscaparXml( valorDeducoes ) + "</ns2:ValorDeducoes>" );
      if (dValorPis > 0) retorno.AppendLine( "<ns2:ValorPis>" + EscaparXml( valorPis ) + "</ns2:ValorPis>" );
      if (dValorCofins > 0) retorno.AppendLine( "<ns2:ValorCofins>" + EscaparXml( valorCofins ) + "</ns2:ValorCofins>" );
      if (dValorInss > 0) retorno.AppendLine( "<ns2:ValorInss>" + EscaparXml( valorInss ) + "</ns2:ValorInss>" );
      if (dValorIr > 0) retorno.AppendLine( "<ns2:ValorIr>" + EscaparXml( valorIr ) + "</ns2:ValorIr>" );
      if (dValorIss > 0) retorno.AppendLine( "<ns2:ValorIss>" + EscaparXml( valorIss ) + "</ns2:ValorIss>" );
      if (dAliquota > 0) retorno.AppendLine( "<ns2:Aliquota>" + dAliquota.ToString( "0\\.0000", CultureInfo.InvariantCulture ) + "</ns2:Aliquota>" );
      if (dDescontoIncondicionado > 0) retorno.AppendLine( "<ns2:DescontoIncondicionado>" + EscaparXml( descontoIncondicionado ) + "</ns2:DescontoIncondicionado>" );
      if (dDescontoCondicionado > 0) retorno.AppendLine( "<ns2:DescontoCondicionado>" + EscaparXml( descontoCondicionado ) + "</ns2:DescontoCondicionado>" );

      retorno.AppendLine( "<ns2:trib>" );
      retorno.AppendLine( "<ns2:tribFed>" );
      retorno.AppendLine( "<ns2:piscofins>" );
      retorno.AppendLine( "<ns2:CST>" + EscaparXml( CSTPisCofins ) + "</ns2:CST>" );
      // For CST '00', '08' and '09', only the CST tag is written inside piscofins. Any other CST
      // adds each escriturado base, rate and value tag when positive, and always adds
      // tpRetPisCofins. Ixvinia_CSTPisCofins must exist, since Equals is called on its value.
      if (!CSTPisCofins.Equals( "00" ) && !CSTPisCofins.Equals( "08" ) && !CSTPisCofins.Equals( "09" ))
      {
        if (dBasePisCofins_escriturado > 0) retorno.AppendLine( "<ns2:vBCPisCofins>" + EscaparXml( BasePisCofins_escriturado ) + "</ns2:vBCPisCofins>" );
        if (dAliqPis_escriturado > 0) retorno.AppendLine( "<ns2:pAliqPis>" + EscaparXml( AliqPis_escriturado ) + "</ns2:pAliqPis>" );
        if (dAliqCofins_escriturado > 0) retorno.AppendLine( "<ns2:pAliqCofins>" + EscaparXml( AliqCofins_escriturado ) + "</ns2:pAliqCofins>" );
        if (dValorPis_escriturado > 0) retorno.AppendLine( "<ns2:vPis>" + EscaparXml( ValorPis_escriturado ) + "</ns2:vPis>" );
        if (dValorCofins_escriturado > 0) retorno.AppendLine( "<ns2:vCofins>" + EscaparXml( ValorCofins_escriturado ) + "</ns2:vCofins>" );
        retorno.AppendLine( $"<ns2:tpRetPisCofins>{PisCofinsRet}</ns2:tpRetPisCofins>" );
      }
      retorno.AppendLine( "</ns2:piscofins>" );
      retorno.AppendLine( "</ns2:tribFed>" );
      retorno.AppendLine( "  <ns2:totTrib>" );
      // totTrib always carries fixed zero percentages. For the prestador code tested here with
      // optanteSimples '1', it holds the single pTotTribSN; in every other case it holds the
      // three-part pTotTrib. The leading spaces only indent the text.
      if (codIbgePrestador == "3543907")
      {
        if (optanteSimples == "1")
        {
          retorno.AppendLine( "    <ns2:pTotTribSN>0.00</ns2:pTotTribSN>" );
        }
        else
        {
          retorno.AppendLine( "    <ns2:pTotTrib>" );
          retorno.AppendLine( "      <ns2:pTotTribFed>0.00</ns2:pTotTribFed>" );
          retorno.AppendLine( "      <ns2:pTotTribEst>0.00</ns2:pTotTribEst>" );
          retorno.AppendLine( "      <ns2:pTotTribMun>0.00</ns2:pTotTribMun>" );
          retorno.AppendLine( "    </ns2:pTotTrib>" );
        }
      }
      else
      {
        retorno.AppendLine( "    <ns2:pTotTrib>" );
        retorno.AppendLine( "      <ns2:pTotTribFed>0.00</ns2:pTotTribFed>" );
        retorno.AppendLine( "      <ns2:pTotTribEst>0.00</ns2:pTotTribEst>" );
        retorno.AppendLine( "      <ns2:pTotTribMun>0.00</ns2:pTotTribMun>" );
        retorno.AppendLine( "    </ns2:pTotTrib>" );
      }

      retorno.AppendLine( "  </ns2:totTrib>" );
      retorno.AppendLine( "</ns2:trib>" );
      // IBSCBS takes its header fields from IBSCBS and CST and cClassTrib from gIBSCBS, read with
      // ?., so a missing leaf gives an empty tag. pRedutor is fixed at zero, and vBC carries the
      // Ixvinia_BaseCalculo text only when that value is positive.
      if (elgIBSCBS != null)
      {
        retorno.AppendLine( "<ns2:IBSCBS>" );
        retorno.AppendLine( "<ns2:finNFSe>" + EscaparXml( elIBSCBS.Element( XName.Get( "finNFSe", xmlnsPadrao ) )?.Value ) + "</ns2:finNFSe>" );
        retorno.AppendLine( "<ns2:indFinal>" + EscaparXml( elIBSCBS.Element( XName.Get( "indFinal", xmlnsPadrao ) )?.Value ) + "</ns2:indFinal>" );
        retorno.AppendLine( "<ns2:cIndOp>" + EscaparXml( elIBSCBS.Element( XName.Get( "cIndOp", xmlnsPadrao ) )?.Value ) + "</ns2:cIndOp>" );
        retorno.AppendLine( "<ns2:indDest>" + EscaparXml( elIBSCBS.Element( XName.Get( "indDest", xmlnsPadrao ) )?.Value ) + "</ns2:indDest>" );
        retorno.AppendLine( "<ns2:valores>" );
        retorno.AppendLine( " <ns2:trib>" );
        retorno.AppendLine( "    <ns2:gIBSCBS>" );
        retorno.AppendLine( "      <ns2:CST>" + EscaparXml( elgIBSCBS.Element( XName.Get( "CST", xmlnsPadrao ) )?.Value ) + "</ns2:CST>" );
        retorno.AppendLine( "      <ns2:cClassTrib>" + EscaparXml( elgIBSCBS.Element( XName.Get( "cClassTrib", xmlnsPadrao ) )?.Value ) + "</ns2:cClassTrib>" );
        retorno.AppendLine( "    </ns2:gIBSCBS>" );
        retorno.AppendLine( " </ns2:trib>" );
        retorno.AppendLine( "<ns2:cLocalidadeIncid>" + EscaparXml( elServico.Element( XName.Get( "MunicipioIncidencia", xmlnsPadrao ) )?.Value ) + "</ns2:cLocalidadeIncid>" );
        retorno.AppendLine( "<ns2:pRedutor>0.00</ns2:pRedutor>" );
        if (dc_Ixvinia_BaseCalculo > 0) retorno.AppendLine( "<ns2:vBC>" + EscaparXml( BaseCalculo ) + "</ns2:vBC>" );
        retorno.AppendLine( "</ns2:valores>" );
        retorno.AppendLine( "</ns2:IBSCBS>" );
      }
      retorno.AppendLine( "</ns2:Valores>" );

      return retorno.ToString();
    }

    /// <summary>
    /// Prestador block for 2.04: the emitente's CNPJ wrapped in CpfCnpj and a trimmed
    /// InscricaoMunicipal. A null InscricaoMunicipal throws.
    /// </summary>
    private string ObterDadosIdentificacaoPrestadorVersaoV203()
    {
      StringBuilder retorno = new StringBuilder();

      retorno.AppendLine( "<ns2:Prestador>" );
      retorno.AppendLine( "<ns2:CpfCnpj>" );
      retorno.AppendLine( "<ns2:Cnpj>" + _emitente.CNPJ + "</ns2:Cnpj>" );
      retorno.AppendLine( "</ns2:CpfCnpj>" );
      retorno.AppendLine( "<ns2:InscricaoMunicipal>" + _emitente.InscricaoMunicipal.Trim() + "</ns2:InscricaoMunicipal>" );
      retorno.AppendLine( "</ns2:Prestador>" );

      return retorno.ToString();
    }

    /// <summary>
    /// Static and internal: it reads only its argument, xmlnsPadrao and EscaparXml, so it needs no
    /// configured instance. It writes ns2:TomadorServico with Cpf preferred; without Cpf, the Cnpj
    /// element must exist or .Value throws. RazaoSocial, Endereco and its Endereco, Numero, Bairro,
    /// CodigoMunicipio, Uf and Cep children are required. Complemento and InscricaoMunicipal are
    /// skipped when missing or empty.
    /// </summary>
    internal static string ObterDadosIdentificacaoTomadorVersaoV203( XElement elTomador )
    {
      //SOLUÇÃO TEMPORÁRIA PARA GERAR O XML INFRPS DA VERSÃO 2.03
      XElement elTomadorIdentificacaoTomador = elTomador.Element( XName.Get( "IdentificacaoTomador", xmlnsPadrao ) );
      XElement elCpfCnpj = elTomadorIdentificacaoTomador.Element( XName.Get( "CpfCnpj", xmlnsPadrao ) );
      XElement elCpf = elCpfCnpj.Element( XName.Get( "Cpf", xmlnsPadrao ) );
      XElement elCnpj = elCpfCnpj.Element( XName.Get( "Cnpj", xmlnsPadrao ) );
      XElement elInscricaoMunicipal = elTomadorIdentificacaoTomador.Element( XName.Get( "InscricaoMunicipal", xmlnsPadrao ) );
      XElement elTomadorEndereco = elTomador.Element( XName.Get( "Endereco", xmlnsPadrao ) );
      XElement elContato = elTomador.Element( XName.Get( "Contato", xmlnsPadrao ) );
      XElement razaoSocial = elTomador.Element( XName.Get( "RazaoSocial", xmlnsPadrao ) );

      StringBuilder retorno = new StringBuilder();

      retorno.AppendLine( "<ns2:TomadorServico>" );
      retorno.AppendLine( "<ns2:IdentificacaoTomador>" );
      retorno.AppendLine( "<ns2:CpfCnpj>" );
      if (elCpf != null)
        retorno.AppendLine( "<ns2:Cpf>" + EscaparXml( elCpf.Value ) + "</ns2:Cpf>" );
      else
        retorno.AppendLine( "<ns2:Cnpj>" + EscaparXml( elCnpj.Value ) + "</ns2:Cnpj>" );
      retorno.AppendLine( "</ns2:CpfCnpj>" );

      if (elInscricaoMunicipal != null && !String.IsNullOrEmpty( elInscricaoMunicipal.Value ))
        retorno.AppendLine( "<ns2:InscricaoMunicipal>" + EscaparXml( elInscricaoMunicipal.Value ) + "</ns2:InscricaoMunicipal>" );

      retorno.AppendLine( "</ns2:IdentificacaoTomador>" );

      retorno.AppendLine( "<ns2:RazaoSocial>" + EscaparXml( razaoSocial.Value ) + "</ns2:RazaoSocial>" );

      retorno.AppendLine( "<ns2:Endereco>" );
      retorno.AppendLine( "<ns2:Endereco>" + EscaparXml( elTomadorEndereco.Element( XName.Get( "Endereco", xmlnsPadrao ) ).Value ) + "</ns2:Endereco>" );
      retorno.AppendLine( "<ns2:Numero>" + EscaparXml( elTomadorEndereco.Element( XName.Get( "Numero", xmlnsPadrao ) ).Value ) + "</ns2:Numero>" );
      if (elTomadorEndereco.Element( XName.Get( "Complemento", xmlnsPadrao ) ) != null)
      {
        if (!String.IsNullOrEmpty( elTomadorEndereco.Element( XName.Get( "Complemento", xmlnsPadrao ) ).Value ))
          retorno.AppendLine( "<ns2:Complemento>" + EscaparXml( elTomadorEndereco.Element( XName.Get( "Complemento", xmlnsPadrao ) ).Value ) + "</ns2:Complemento>" );
      }
      retorno.AppendLine( "<ns2:Bairro>" + EscaparXml( elTomadorEndereco.Element( XName.Get( "Bairro", xmlnsPadrao ) ).Value ) + "</ns2:Bairro>" );
      retorno.AppendLine( "<ns2:CodigoMunicipio>" + EscaparXml( elTomadorEndereco.Element( XName.Get( "CodigoMunicipio", xmlnsPadrao ) ).Value ) + "</ns2:CodigoMunicipio>" );
      retorno.AppendLine( "<ns2:Uf>" + EscaparXml( elTomadorEndereco.Element( XName.Get( "Uf", xmlnsPadrao ) ).Value ) + "</ns2:Uf>" );
      retorno.AppendLine( "<ns2:Cep>" + EscaparXml( elTomadorEndereco.Element( XName.Get( "Cep", xmlnsPadrao ) ).Value ) + "</ns2:Cep>" );
      retorno.AppendLine( "</ns2:Endereco>" );
      // When Contato exists, Telefone is required inside it and Email is optional. Unlike the 2.03
      // tomador, an empty Telefone still produces its tag.
      if (elContato != null)
      {
        retorno.AppendLine( "<ns2:Contato>" );
        retorno.AppendLine( "<ns2:Telefone>" + EscaparXml( elContato.Element( XName.Get( "Telefone", xmlnsPadrao ) ).Value ) + "</ns2:Telefone>" );
        if (elContato.Element( XName.Get( "Email", xmlnsPadrao ) ) != null)
          retorno.AppendLine( "<ns2:Email>" + EscaparXml( elContato.Element( XName.Get( "Email", xmlnsPadrao ) ).Value ) + "</ns2:Email>" );
        retorno.AppendLine( "</ns2:Contato>" );
      }
      retorno.AppendLine( "</ns2:TomadorServico>" );

      return retorno.ToString();
    }

    #endregion

  }
}
