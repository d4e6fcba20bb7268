/*
 * Cancels an issued service invoice (NFS-e) through the web service for the issuer's system type,
 * then marks the matching stored invoice as cancelled and returns a serialized result. Two public
 * entry points share one pipeline: resolve issuer, certificate and web service URL into fields;
 * find or build the invoice record; check the certificate; build a canceller through
 * FactoryCancelamentoNFSe and call CancelarNfse; save the lote on success. CancelarNFSe takes the
 * issuer data as arguments and the provider's own cancellation XML. CancelarNFSeXmlPadrao takes
 * one wrapper XML that carries identification, credentials and a normalized cancellation request.
 * Both turn every exception into an Erro result instead of throwing.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;
using MelleVik.Aplicacao.NFSe;
using MelleVik.Aplicacao.NFSe.Factories;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.WebSigISS;
using MelleVik.Modelo;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using MelleVik.Modelo.Repositorios;

// ReSharper disable UnusedVariable
#pragma warning disable 168

namespace MelleVik.Aplicacao.ServicoWCF.NFSe
{
    /// <summary>
    /// Holds the state of one cancellation in instance fields, so the helper methods must run in
    /// the order the entry points call them; each call overwrites the fields left by the previous
    /// one.
    /// </summary>
    public class CancelamentoNFSe
    {

        /// <summary>
        /// Repositories are resolved once in the constructor and reused by every call on this
        /// instance.
        /// </summary>
        private readonly IRepositorioEmitente _repositorioEmitente;
        private readonly IRepositorioWebServiceNFSe _repositorioWebService;
        private readonly IRepositorioLoteNFSe _repositorioLote;
        private readonly IRepositorioWebServiceNFSeXml _repositorioWebServiceXml;
        /// <summary>
        /// Issuer loaded by CNPJ in SetarDados; its TipoSistema selects the number-extraction
        /// branch, the web service and the canceller built by the factory.
        /// </summary>
        private Emitente _emitente;
        /// <summary>
        /// Either a copy built from a WebServiceNFSeXml record or one taken from the by-type
        /// repository; its URL is passed to the factory.
        /// </summary>
        private WebServiceNFSe _webService;
        private Certificado _certificado;
        /// <summary>
        /// Invoice being cancelled: either the stored one found by number or an unsaved
        /// placeholder, and the source of the note number written into the result.
        /// </summary>
        private NotaFiscalServico _notaFiscal;
        /// <summary>
        /// Set by SetarDados in the first path, but by ObterDadosXml before SetarDados in the
        /// wrapper path, because that SetarDados overload reads it without setting it.
        /// </summary>
        private TipoAmbiente _tipoAmbiente;
        private readonly ConfiguracaoProxy _proxy;

        /// <summary>
        /// Issue year read from the wrapper XML; stays 0 when the element is missing or not
        /// numeric, and is passed to canceller types that convert the normalized XML.
        /// </summary>
        private int AnoEmissao;
        /// <summary>
        /// Access user, password and token are read from the wrapper XML only, so they are null on
        /// the CancelarNFSe path; the password and user may be replaced later by fixed test values.
        /// </summary>
        private string _usuarioAcesso;
        private string _senhaAcesso;
        /// <summary>
        /// IBGE code of the provider's city from the wrapper; sent to one canceller type and
        /// written into the XML from GerarXmlAdicional.
        /// </summary>
        private string ibgePrestador;
        private string _tokenAcesso;

        public CancelamentoNFSe(ConfiguracaoProxy configProxy)
        {
            // The proxy configuration is handed to every canceller the factory builds.
            _proxy = configProxy;
            // A new Registry is created per instance and used only here to resolve the four
            // repositories.
            var registry = new Registry();
            _repositorioEmitente = registry.ObterDependencia<IRepositorioEmitente>();
            _repositorioLote = registry.ObterDependencia<IRepositorioLoteNFSe>();
            _repositorioWebService = registry.ObterDependencia<IRepositorioWebServiceNFSe>();
            _repositorioWebServiceXml = registry.ObterDependencia<IRepositorioWebServiceNFSeXml>();
        }

        /// <summary>
        /// Cancels using the provider-format XML in xmlCancelamento; tipoAmbiente is the numeric
        /// value of TipoAmbiente and xmlAdicional may carry CodIbgePrestador for choosing the web
        /// service.
        /// </summary>
        public string CancelarNFSe(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlCancelamento,
            string xmlAdicional)
        {
            try
            {
                // Must run first: SetarNotaFiscal, the certificate checks and the factory call all
                // read the issuer, certificate and web service it sets.
                SetarDados(cnpj, nomeCertificado, tipoAmbiente, xmlAdicional);

                // Reads the note number out of the provider XML so the matching stored invoice can
                // be updated after a successful cancellation.
                SetarNotaFiscal(xmlCancelamento);

                VerificaCertificado();

                // Returns a warning text when the certificate expires within about a month, or an
                // empty string; it is appended to the returned message.
                var validadeCertificado = VerificarValidadeCertificado();

                RetornoCancelamentoNFSe result;

                // Inner try wraps any canceller failure with a fixed prefix; the outer catch then
                // turns it into an Erro result.
                try
                {
                    // The raw provider XML is passed unchanged to the factory; this path does not
                    // convert it.
                    var cancelamentoNFSe = FactoryCancelamentoNFSe.NewCancelamentoNFSe(_emitente, tipoAmbiente,
                        _webService.URL,
                        new CertificadoX509().ObterCertificadoX509(_certificado), _proxy, xmlCancelamento);

                    // Only cancellers implementing IConfiguracaoAdicional receive the extra XML;
                    // others ignore it.
                    if (cancelamentoNFSe is IConfiguracaoAdicional)
                        ((IConfiguracaoAdicional) cancelamentoNFSe).SetXmlAdicional(xmlAdicional);

                    result = cancelamentoNFSe.CancelarNFse();
                }
                catch (Exception ex)
                {
                    throw new ServicoException("Não foi possivel realizar o cancelamento " + ex.Message);
                }

                // The invoice status changes only when the web service reports success; on failure
                // nothing is saved and the result still carries Ok with Sucesso false.
                if (_notaFiscal != null)
                {
                    try
                    {
                        if (result.Sucesso)
                        {
                            _notaFiscal.StatusNota = StatusNota.Cancelada;
                            if (_notaFiscal.Lote.WebService != null)
                            {
                                // A web service with Id 0 is removed from the lote before saving,
                                // so the save does not include that web service.
                                if (_notaFiscal.Lote.WebService.Id == 0)
                                    _notaFiscal.Lote.WebService = null;
                            }

                            // A null receipt number is normalized to an empty string before the
                            // lote is saved.
                            if (string.IsNullOrEmpty(_notaFiscal.Lote.NumeroRecibo))
                                _notaFiscal.Lote.NumeroRecibo = string.Empty;

                            _repositorioLote.Salvar(_notaFiscal.Lote);
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new ServicoException(string.Format("Não foi possível atualizar os dados da nota fiscal. {0}", ex.Message));
                    }
                }

                // Status Ok here means the call itself completed; whether the invoice was actually
                // cancelled is in result.Sucesso, and the certificate warning is appended to the
                // provider message.
                var retorno = new ResultCancelamentoNFSe(StatusConsultaNFe.Ok,
                    result.MensagemRetorno + " " + validadeCertificado,
                    _notaFiscal.NumeroNota, result.Sucesso, result.XmlRetorno);

                return retorno.ToString();
            }
            catch (Exception ex)
            {
                // The note number is reported when it was already resolved, otherwise 0.
                int notaFiscal = 0;
                if (_notaFiscal != null)
                    notaFiscal = _notaFiscal.NumeroNota;

                var retorno =
                    new ResultCancelamentoNFSe(StatusConsultaNFe.Erro, ex.Message, notaFiscal, false, string.Empty);

                return retorno.ToString();
            }
        }
        
        /// <summary>
        /// Chooses the element path for the note number by the issuer's system type, then loads
        /// that invoice or builds an unsaved placeholder for it.
        /// </summary>
        private void SetarNotaFiscal(string xmlCancelamento)
        {
            var numeroNotaReference = 0;

            switch (_emitente.TipoSistema)
            {
                case EnumTipoSistema.GinfesOnLine:
                {
                    // For GinfesOnLine, one specific issuer CNPJ is read with the multi-namespace
                    // reader; every other issuer of that type uses the single-element reader.
                    if (_emitente.CNPJ.Equals("00144112000116"))
                        numeroNotaReference = RecuperarNumeroNotaGissOnLine(xmlCancelamento);
                    else
                        numeroNotaReference = RecuperarNumeroNotaGinfes(xmlCancelamento);
                    break;
                }
                case EnumTipoSistema.Ginfes:
                    numeroNotaReference = RecuperarNumeroNotaGinfes(xmlCancelamento);
                    break;
                // All these system types share one request layout, read by the same helper.
                case EnumTipoSistema.GinfesPadraoGov:
                case EnumTipoSistema.Abrasf202:
                case EnumTipoSistema.Abrasf203:
                case EnumTipoSistema.Abrasf204:
                case EnumTipoSistema.Abaco:
                case EnumTipoSistema.ABRASF:
                case EnumTipoSistema.ABRASFV2:
                case EnumTipoSistema.CDATAV2:
                case EnumTipoSistema.NotaBlu:
                    numeroNotaReference = RecuperarNumeroNotaGovDigital(xmlCancelamento);
                    break;
                case EnumTipoSistema.SistemaDsf:
                    numeroNotaReference = RecuperarNumeroNotaDSF(xmlCancelamento);
                    break;
                case EnumTipoSistema.WebIss:
                    numeroNotaReference = RecuperarNumeroNotaWebIss(xmlCancelamento);
                    break;
                case EnumTipoSistema.SistemaBetha:
                    numeroNotaReference = RecuperarNumeroNotaBetha(xmlCancelamento);
                    break;

                case EnumTipoSistema.eTransparencia:
                    numeroNotaReference = RecuperarNumeroNotaeTransparencia(xmlCancelamento);
                    break;
                case EnumTipoSistema.Fiorilli:
                    numeroNotaReference = RecuperarNumeroNotaFiorilli(xmlCancelamento);
                    break;
                case EnumTipoSistema.SaoPaulo:
                    numeroNotaReference = RecuperarNumeroNotaSaoPaulo(xmlCancelamento);
                    break;
                case EnumTipoSistema.SigISS:
                    numeroNotaReference = RecuperarNumeroNotaSigIss(xmlCancelamento);
                    break;
                case EnumTipoSistema.DsfGinfes:
                    numeroNotaReference = RecuperarNumeroNotaDSFGinfes(xmlCancelamento);
                    break;
                default:
                    // A system type without a branch here cannot be cancelled on this path and
                    // fails before any web service call.
                    throw new ArgumentOutOfRangeException();
            }

            // The extraction helpers return 0 when the number text does not parse, so the lookup
            // then runs with number 0.
            _notaFiscal = _repositorioLote.ObterNotaEspecifica(_emitente, numeroNotaReference);

            // No stored invoice: a placeholder lote is built from the current issuer, certificate
            // and web service so that a successful cancellation can still be saved.
            if (_notaFiscal == null)
            {
                _notaFiscal = new NotaFiscalServico
                {
                    Lote = new LoteNFSe(),
                    Serie = string.Empty,
                    StatusNota = StatusNota.NaoAutorizada,
                    NumeroRps = 0,
                    NumeroNota = numeroNotaReference,
                    NumeroProtocolo = string.Empty,
                    IdEmitente = _emitente.Id,
                };
                _notaFiscal.Lote.Emitente = _emitente;
                _notaFiscal.Lote.Certificado = _certificado;
                _notaFiscal.Lote.WebService = _webService;
                _notaFiscal.Lote.Sequencia = 0;
                _notaFiscal.Lote.StatusLote = StatusLote.NaoAutorizado;
            }
        }

        /// <summary>
        /// Walks root, Pedido, InfPedidoCancelamento, IdentificacaoNfse, Numero, all in the same
        /// namespace; a missing step throws NullReferenceException, which the caller turns into an
        /// Erro result.
        /// </summary>
        private int RecuperarNumeroNotaGovDigital(string xmlCancelamento)
        {
            var xdoc = XDocument.Parse(xmlCancelamento);
            var elementRoot = xdoc.Root;
            var pedido = elementRoot.Element(XName.Get("Pedido", "http://www.abrasf.org.br/nfse.xsd"));
            var cancelamento = pedido.Element(XName.Get("InfPedidoCancelamento", "http://www.abrasf.org.br/nfse.xsd"));
            var identificacaoNfse = cancelamento.Element(XName.Get("IdentificacaoNfse", "http://www.abrasf.org.br/nfse.xsd"));
            var notaReference = identificacaoNfse.Element(XName.Get("Numero", "http://www.abrasf.org.br/nfse.xsd")).Value;

            // A value that is not an integer, such as "12a", leaves the number at 0 instead of
            // throwing.
            int.TryParse(notaReference, out var numeroNota);

            return numeroNota;
        }

        /// <summary>
        /// Walks Lote, Nota, NumeroNota with no namespace.
        /// </summary>
        private int RecuperarNumeroNotaDSF(string xmlCancelamento)
        {
            var xdoc = XDocument.Parse(xmlCancelamento);
            var elementRoot = xdoc.Root;
            var lote = elementRoot.Element(XName.Get("Lote", ""));
            var nota = lote.Element(XName.Get("Nota", ""));
            var notaReference = nota.Element(XName.Get("NumeroNota", "")).Value;

            int.TryParse(notaReference, out var numeroNota);

            return numeroNota;
        }

        /// <summary>
        /// Same path as the other ABRASF-style readers, with a namespace URI that lacks the ".xsd"
        /// suffix.
        /// </summary>
        private int RecuperarNumeroNotaWebIss(string xmlCancelamento)
        {
            var xdoc = XDocument.Parse(xmlCancelamento);
            var elementRoot = xdoc.Root;
            var pedido =
                elementRoot.Element(XName.Get("Pedido", "http://www.abrasf.org.br/nfse"));
            var cancelamento =
                pedido.Element(XName.Get("InfPedidoCancelamento", "http://www.abrasf.org.br/nfse"));
            var identificacaoNfse =
                cancelamento.Element(XName.Get("IdentificacaoNfse", "http://www.abrasf.org.br/nfse"));
            var notaReference = identificacaoNfse.Element(XName.Get("Numero", "http://www.abrasf.org.br/nfse"))
                .Value;

            int.TryParse(notaReference, out var numeroNota);

            return numeroNota;
        }

        /// <summary>
        /// Same Pedido path, qualified with this system's own namespace.
        /// </summary>
        private int RecuperarNumeroNotaBetha(string xmlCancelamento)
        {
            var xdoc = XDocument.Parse(xmlCancelamento);
            var elementRoot = xdoc.Root;
            var pedido =
                elementRoot.Element(XName.Get("Pedido", "http://www.betha.com.br/e-nota-contribuinte-ws"));
            var cancelamento = pedido.Element(XName.Get("InfPedidoCancelamento",
                "http://www.betha.com.br/e-nota-contribuinte-ws"));
            var identificacaoNfse = cancelamento.Element(XName.Get("IdentificacaoNfse",
                "http://www.betha.com.br/e-nota-contribuinte-ws"));
            var notaReference = identificacaoNfse.Element(XName.Get("Numero",
                    "http://www.betha.com.br/e-nota-contribuinte-ws"))
                .Value;

            int.TryParse(notaReference, out var numeroNota);

            return numeroNota;
        }

        /// <summary>
        /// Reads Nota and NumeroNota directly under the root, qualified with the namespace "NFe".
        /// </summary>
        private int RecuperarNumeroNotaeTransparencia(string xmlCancelamento)
        {
            var xdoc = XDocument.Parse(xmlCancelamento);
            var elementRoot = xdoc.Root;
            var nota = elementRoot.Element(XName.Get("Nota", "NFe"));
            var notaReference = nota.Element(XName.Get("NumeroNota", "NFe")).Value;

            
            int.TryParse(notaReference, out var numeroNota);

            return numeroNota;
        }

        private int RecuperarNumeroNotaFiorilli(string xmlCancelamento)
        {
            var xdoc = XDocument.Parse(xmlCancelamento);
            var elementRoot = xdoc.Root;
            var pedido = elementRoot.Element(XName.Get("Pedido", "http://www.abrasf.org.br/nfse.xsd"));
            var cancelamento = pedido.Element(XName.Get("InfPedidoCancelamento", "http://www.abrasf.org.br/nfse.xsd"));
            var identificacaoNfse = cancelamento.Element(XName.Get("IdentificacaoNfse", "http://www.abrasf.org.br/nfse.xsd"));
            var notaReference = identificacaoNfse.Element(XName.Get("Numero", "http://www.abrasf.org.br/nfse.xsd"))
                .Value;

            int.TryParse(notaReference, out var numeroNota);

            return numeroNota;
        }

        /// <summary>
        /// Deserializes the whole request into tcDadosCancelaNota with XmlSerializer and returns
        /// its nota member already as an int; a document that does not match that type throws.
        /// </summary>
        private int RecuperarNumeroNotaSigIss(string xmlCancelamento)
        {
            var cancelarNota = new tcDadosCancelaNota();
            var xmlSerializer = new XmlSerializer(typeof(tcDadosCancelaNota));
            var reader = new StringReader(xmlCancelamento);
            cancelarNota = xmlSerializer.Deserialize(reader) as tcDadosCancelaNota;
            reader.Close();

            return cancelarNota.nota;
        }

        private int RecuperarNumeroNotaSaoPaulo(string xmlCancelamento)
        {
            var xdoc = XDocument.Parse(xmlCancelamento);
            var strNamespace = "http://www.prefeitura.sp.gov.br/nfe";
            var elementRoot = xdoc.Root;
            // Detalhe is tried in the namespace first and then without one; if neither exists the
            // number is 0.
            var pedido = elementRoot.Element(XName.Get("Detalhe", strNamespace));
            if (pedido == null)
            {
                pedido = elementRoot.Element(XName.Get("Detalhe"));
                if (pedido == null)
                    return 0;

                strNamespace = string.Empty;
            }

            // ChaveNFe and NumeroNFe are looked up without a namespace whichever way Detalhe was
            // found.
            var cancelamento = pedido.Element(XName.Get("ChaveNFe"));
            var LoteNFe = cancelamento.Element(XName.Get("NumeroNFe")).Value;

            int.TryParse(LoteNFe, out var numeroNota);

            return numeroNota;
        }

        private int RecuperarNumeroNotaGinfes(string xmlCancelamento)
        {
            var xdoc = XDocument.Parse(xmlCancelamento);
            var elementRoot = xdoc.Root;

            // Here NumeroNfse is a direct child of the root rather than nested in a Pedido.
            var cancelamento = elementRoot.Element(XName.Get("NumeroNfse", "http://www.ginfes.com.br/servico_cancelar_nfse_envio")).Value;
            int.TryParse(cancelamento, out var numeroNota);

            return numeroNota;
        }

        private int RecuperarNumeroNotaDSFGinfes(string xmlCancelamento)
        {
            var xDoc = XDocument.Parse(xmlCancelamento);
            var elementRoot = xDoc.Root;
            var strNamespace = "http://www.abrasf.org.br/nfse.xsd";

            var pedido = elementRoot.Element(XName.Get("Pedido", strNamespace));
            var infPedidoCancelamento = pedido.Element(XName.Get("InfPedidoCancelamento", strNamespace));
            var identificacaoNfse = infPedidoCancelamento.Element(XName.Get("IdentificacaoNfse", strNamespace));
            var numero = identificacaoNfse.Element(XName.Get("Numero", strNamespace)).Value;

            int.TryParse(numero, out var number);

            return number;
        }

        /// <summary>
        /// Accepts the request with elements in any of three namespace forms: the request
        /// namespace, the types namespace or none; each level is tried in that order.
        /// </summary>
        private int RecuperarNumeroNotaGissOnLine(string xmlCancelamento)
        {
            var xdoc = XDocument.Parse(xmlCancelamento);
            var nsAbr = "http://www.ginfes.com.br/servico_cancelar_nfse_envio_v03.xsd";
            var elementRoot = xdoc.Root;
            // Each missing level raises ServicoException naming the path reached, instead of a
            // NullReferenceException.
            var pedido = elementRoot.Element(XName.Get("Pedido", nsAbr)) ?? elementRoot.Element(XName.Get("Pedido"));
            if (pedido == null)
                throw new ServicoException("Não foi possível obter número da nota no XML: [RecuperarNumeroNotaGissOnLine] root->Pedido");

            var cancelamento = pedido.Element(XName.Get("InfPedidoCancelamento", nsAbr)) ?? pedido.Element(XName.Get("InfPedidoCancelamento", "http://www.ginfes.com.br/tipos_v03.xsd")) ?? pedido.Element(XName.Get("InfPedidoCancelamento"));
            if (cancelamento == null)
                throw new ServicoException("Não foi possível obter número da nota no XML: [RecuperarNumeroNotaGissOnLine] root-Pedido-InfPedidoCancelamento");

            var identificacaoNfse = cancelamento.Element(XName.Get("IdentificacaoNfse", nsAbr)) ?? cancelamento.Element(XName.Get("IdentificacaoNfse", "http://www.ginfes.com.br/tipos_v03.xsd")) ?? cancelamento.Element(XName.Get("IdentificacaoNfse"));
            if (identificacaoNfse == null)
                throw new ServicoException("Não foi possível obter número da nota no XML: [RecuperarNumeroNotaGissOnLine] root-Pedido-InfPedidoCancelamento-IdentificacaoNfse");

            // Both NumeroNfse and Numero are accepted; all NumeroNfse variants are tried before
            // any Numero variant.
            var notaReference = identificacaoNfse.Element(XName.Get("NumeroNfse", nsAbr)) ??
                                identificacaoNfse.Element(XName.Get("NumeroNfse", "http://www.ginfes.com.br/tipos_v03.xsd")) ??
                                identificacaoNfse.Element(XName.Get("NumeroNfse")) ??   
                                identificacaoNfse.Element(XName.Get("Numero", nsAbr)) ??
                                identificacaoNfse.Element(XName.Get("Numero", "http://www.ginfes.com.br/tipos_v03.xsd")) ??
                                identificacaoNfse.Element(XName.Get("Numero"));
            if (notaReference == null)
                throw new ServicoException("Não foi possível obter número da nota no XML: [RecuperarNumeroNotaGissOnLine] root-Pedido-InfPedidoCancelamento-IdentificacaoNfse-Numero");

            int.TryParse(notaReference.Value, out var number);

            // Unlike the other readers, a number that is missing or does not parse (0) is rejected
            // here.
            if (number == 0)
                throw new ServicoException("Não foi possível obter número da nota no XML: [RecuperarNumeroNotaGissOnLine] root-Pedido-InfPedidoCancelamento-IdentificacaoNfse-Numero");

            return number;
        }

        /// <summary>
        /// Fills _emitente, _certificado, _tipoAmbiente and _webService for the CancelarNFSe path,
        /// throwing ServicoException when issuer, certificate or web service cannot be found.
        /// </summary>
        private void SetarDados(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlAdicional)
        {
            _emitente = _repositorioEmitente.ObterPorCNPJ(cnpj);

            if (_emitente == null)
                throw new ServicoException("Nao foi encontrado nenhum emitente com o CNPJ: " + cnpj);

            // The certificate must be registered on the issuer under exactly this name; the first
            // match is used.
            _certificado =
                _emitente.ListaDeCertificados.Where(x => x.Nome == nomeCertificado).FirstOrDefault();

            if (_certificado == null)
                throw new ServicoException("Nao foi encontrado nenhum Certificado com o nome " +
                                           nomeCertificado +
                                           " para o emitente: " + _emitente.RazaoSocial +
                                           " - " + _emitente.CNPJ);

            // Enum.Parse on the decimal text of the number maps the integer to the TipoAmbiente
            // member with that value, for example 2 to the member whose value is 2.
            _tipoAmbiente =
                (TipoAmbiente) Enum.Parse(typeof(TipoAmbiente), tipoAmbiente.ToString());

            string codIbge = string.Empty;
            // The IBGE code comes from the extra XML when given; ObterCodIbgeCidade returns an
            // empty string on any parse problem.
            if (!string.IsNullOrEmpty(xmlAdicional))
                codIbge = ObterCodIbgeCidade(xmlAdicional);

            // Fixed IBGE codes replace the parsed one for one specific issuer of this type, and
            // for any issuer of this system type on schema version 4.
            if (_emitente.CNPJ.Equals("10426147000100") && _emitente.TipoSistema == EnumTipoSistema.DsfGinfes)
                codIbge = "3549904";
            
            if (_emitente.TipoSistema == EnumTipoSistema.SaoPaulo && _emitente.VersaoNfse == VersaoSchemaNfse.Versao4)
                codIbge = "3550308";

            WebServiceNFSeXml webServiceXml = null;

            // With an IBGE code, the web service is looked up by city and schema version, falling
            // back to the first entry for the system type and environment; with none, this step is
            // skipped.
            if (!string.IsNullOrEmpty(codIbge))
            {
                var versaoSchema = _emitente.GetVersaoSchemaNFSe();
                webServiceXml = _repositorioWebServiceXml.ObterWebService(_tipoAmbiente, _emitente.TipoSistema, TipoWebServiceNFSe.CancelarNFe, codIbge, versaoSchema);

                if (webServiceXml == null)
                {
                    var lstWebServices = _repositorioWebServiceXml.ObterListaWebService(_tipoAmbiente, _emitente.TipoSistema, TipoWebServiceNFSe.CancelarNFe);
                    if (lstWebServices != null && lstWebServices.Count > 0)
                        webServiceXml = lstWebServices[0];
                }
            }
            
            // A record found by city is copied into a WebServiceNFSe; otherwise the by-type
            // repository entry is used.
            if (webServiceXml != null)
            {
                _webService = new WebServiceNFSe
                {
                    Id = webServiceXml.Id,
                    TipoAmbiente = webServiceXml.TipoAmbiente,
                    TipoWebService = webServiceXml.TipoWebService,
                    TipoSistema = webServiceXml.TipoSistema,
                    URL = webServiceXml.URLWebService,
                    Versao = webServiceXml.Versao
                };
            }

            else _webService = _repositorioWebService.ObterPorTipo(_emitente.TipoSistema, _tipoAmbiente,
                TipoWebServiceNFSe.CancelarNFe);

            // Neither source found a web service: the message lists system type, environment and
            // service type for checking the database entries.
            if (_webService == null)
            {
                StringBuilder stringMensagem = new StringBuilder();
                stringMensagem.AppendLine(
                    "Não foi possível encontrar o webservice de envio com os dados informados: ");
                stringMensagem.AppendLine(string.Format("Tipo de Sistema: {0}, Ambiente: {1}, Tipo WebService: {2}",
                    _emitente.TipoSistema,
                    _tipoAmbiente, TipoWebServiceNFSe.CancelarNFe));

                stringMensagem.AppendLine(
                    "Verifique os endereços cadastrados no banco de dados(WebService) e o tipo de ambiente informado.");
                throw new ServicoException(stringMensagem.ToString());
            }
        }

        /// <summary>
        /// Reads CodIbgePrestador from directly under the root of the extra XML; an absent element
        /// or XML that fails to parse yields an empty string.
        /// </summary>
        private string ObterCodIbgeCidade(string xmlAdicional)
        {
            try
            {
                var xDoc = XDocument.Parse(xmlAdicional);
                var elementRoot = xDoc.Root;
                string codIbgePrestador = string.Empty;

                codIbgePrestador = elementRoot.Element(XName.Get("CodIbgePrestador")) != null ? 
                                elementRoot.Element(XName.Get("CodIbgePrestador")).Value : string.Empty; 

                return codIbgePrestador;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Loads the X509 certificate once to confirm it can be found, then checks that its private
        /// key can be read.
        /// </summary>
        private void VerificaCertificado()
        {
            try
            {
                var certificadoX509 = new CertificadoX509().ObterCertificadoX509(_certificado);
            }
            catch (Exception ex)
            {
                // The message shows the certificate name and store location with the My store,
                // plus the exception message and stack trace.
                var mensagem = "Não foi possível acessar o certificadoX509 \"" + _certificado.Nome + "\" em " + _certificado.TipoLocal.ToString() + "\\My. " +
                        "Mensagem: " + ex.Message + " - " + ex.StackTrace;
                throw new ServicoException(mensagem);
            }

            ValidarCertificadoEstaConectado();
        }

        /// <summary>
        /// Reading PrivateKey forces access to the key, which fails when the key cannot be reached;
        /// this one wraps the failure in ApplicationException, not ServicoException.
        /// </summary>
        private void ValidarCertificadoEstaConectado()
        {
            try
            {
                var certificadoX509 = new CertificadoX509().ObterCertificadoX509(_certificado);
                if (_certificado != null)
                {
                    var privateKey = certificadoX509.PrivateKey;
                }
            }
            catch (Exception ex)
            {
                var mensagem = "Ocorreram problemas ao acessar o certificado. Verifique se o mesmo está conectado/instalado corretamente." + Environment.NewLine + ex.Message;
                throw new System.ApplicationException(mensagem);
            }
        }

        /// <summary>
        /// Returns a warning when the certificate expires on or before the same day next month,
        /// with the day capped at 28.
        /// </summary>
        private string VerificarValidadeCertificado()
        {
            try
            {
                var expResult = new CertificadoX509().ObterCertificadoX509(_certificado).GetExpirationDateString();

                // Examples: on 15 March the reference is 15 April; on 30 December it is 28 January
                // of the next year; on 31 January it is 28 February.
                var dtReference =
                    new DateTime(DateTime.Now.Month == 12 ? DateTime.Now.Year + 1 : DateTime.Now.Year,
                            DateTime.Now.Month == 12 ? 1 : DateTime.Now.Month + 1, DateTime.Now.Day > 28 ? 28 : DateTime.Now.Day)
                        .Date;
                try
                {
                    // The expiry text from GetExpirationDateString is parsed with the current
                    // culture; if parsing fails the warning is silently skipped.
                    if (dtReference.Date >= Convert.ToDateTime(expResult).Date)
                    {
                        return " Certificado digital vence em: " + expResult;
                    }
                }
                catch (Exception)
                {
                }

                return string.Empty;
            }
            catch (Exception ex)
            {
                var inner = ex.InnerException != null ? ex.InnerException.Message : ex.StackTrace;
                throw new ServicoException(
                    "Não foi possível verificar a validade do certificado digital. " +
                    ex.Message + " - " + inner);
            }
        }
        
        /// <summary>
        /// Cancels from the wrapper XML: ObterDadosXml resolves issuer, environment, credentials
        /// and invoice from its identification block and returns the payload for the canceller.
        /// </summary>
        public string CancelarNFSeXmlPadrao(string xmlCancelamento)
        {
            var notaFiscal = 0;

            try
            {
                // In debug mode the incoming XML is saved before any parsing, so it is kept even
                // when parsing fails.
                if (ConfiguracaoHost.FlagDebug)
                    ConfiguracaoHost.SalvarXmlFuncaoDebug("XmlUnificadoCancelamento.xml", xmlCancelamento);

                var xmlParse = ObterDadosXml(xmlCancelamento);

                VerificaCertificado();

                var validadeCertificado = VerificarValidadeCertificado();

                // The factory receives an empty string unless the system type needs something
                // else: FGmaisUberaba gets the note number as text, RJMJames the payload from
                // ObterDadosXml.
                var xmlConsulta = string.Empty;
                if (_notaFiscal != null)
                {
                    notaFiscal = _notaFiscal.NumeroNota;

                    if (_emitente.TipoSistema == EnumTipoSistema.FGmaisUberaba)
                        xmlConsulta = notaFiscal.ToString();
                    else if (_emitente.TipoSistema == EnumTipoSistema.RJMJames)
                        xmlConsulta = xmlParse;
                }

                RetornoCancelamentoNFSe result;

                try
                {
                    // The factory is given _tipoAmbiente as parsed from the wrapper, not an
                    // argument.
                    var cancelamentoNFSe = FactoryCancelamentoNFSe.NewCancelamentoNFSe(_emitente, (int) _tipoAmbiente,
                        _webService.URL,
                        new CertificadoX509().ObterCertificadoX509(_certificado), _proxy, xmlConsulta);

                    // Each optional interface receives only the credentials it needs; a canceller
                    // can implement several of them.
                    var siappa = cancelamentoNFSe as ICancelamentoSiappa;
                    if (siappa != null) siappa.SetarSenhaAcesso(_senhaAcesso);

                    var simpliss = cancelamentoNFSe as IConsultaNfseRpsSimpliss;
                    if (simpliss != null) simpliss.SetarDadosAcesso(_usuarioAcesso, _senhaAcesso);

                    var sigIss = cancelamentoNFSe as ICancelamentoSigIssWeb;
                    if (sigIss != null) sigIss.SetarDadosAcesso(_usuarioAcesso, _senhaAcesso);

                    var silConsulta = cancelamentoNFSe as ICancelamentoNFSeSilTecnologia;
                    if (silConsulta != null)
                    {
                        // In Homologacao fixed test credentials replace the wrapper's values; they
                        // stay in the fields, so later setters in this method and
                        // GerarXmlAdicional receive them too.
                        if (_tipoAmbiente == TipoAmbiente.Homologacao)
                        {
                            _usuarioAcesso = "55555555555";
                            _senhaAcesso = "1234";
                        }

                        silConsulta.SetarDadosUsuario(_usuarioAcesso, _senhaAcesso, ibgePrestador, _certificado);
                        // This canceller converts the normalized payload itself, before the
                        // generic conversion below.
                        silConsulta.ConverteXmlCancelaNFSePadrao(xmlParse);
                    }

                    // These test credentials are set after the earlier setters have already run,
                    // so they reach only GerarXmlAdicional and the later FGMais setter.
                    if (_emitente.TipoSistema == EnumTipoSistema.Fiorilli && _tipoAmbiente == TipoAmbiente.Homologacao)
                    {
                        _usuarioAcesso = "01001001000113";
                        _senhaAcesso = "123456";
                    }

                    // Builds the extra XML from the current fields, so it reflects any
                    // test-credential override made above.
                    if (cancelamentoNFSe is IConfiguracaoAdicional)
                    {
                        ((IConfiguracaoAdicional)cancelamentoNFSe).SetXmlAdicional(GerarXmlAdicional());
                    }

                    var xmlCancelamentoNota = cancelamentoNFSe as IConverteXmlCancelaNFSeXmlPadrao;
                    if (xmlCancelamentoNota != null)
                        xmlCancelamentoNota.ConverteXmlCancelaNFSePadrao(xmlParse, AnoEmissao);

                    if (cancelamentoNFSe is ICancelamentoNFSeFGMais)
                        ((ICancelamentoNFSeFGMais)cancelamentoNFSe).SetarDadosAcesso(_usuarioAcesso, _senhaAcesso);

                    if (cancelamentoNFSe is ICancelamentoGiap)
                        ((ICancelamentoGiap)cancelamentoNFSe).SetarDadosAcesso(_tokenAcesso);

                    result = cancelamentoNFSe.CancelarNFse();
                }
                catch (Exception ex)
                {
                    throw new ServicoException("Não foi possivel realizar o cancelamento " + ex.Message);
                }

                // As in CancelarNFSe, the lote is saved only when the provider reports success;
                // its receipt number is not normalized here.
                if (_notaFiscal != null)
                {
                    try
                    {
                        if (result.Sucesso)
                        {
                            _notaFiscal.StatusNota = StatusNota.Cancelada;

                            if (_notaFiscal.Lote.WebService != null)
                            {
                                if (_notaFiscal.Lote.WebService.Id == 0)
                                    _notaFiscal.Lote.WebService = null;
                            }

                            _repositorioLote.Salvar(_notaFiscal.Lote);
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new ServicoException("Não foi possível atualizar os dados da nota fiscal. " + ex.Message);
                    }
                }

                var retorno = new ResultCancelamentoNFSe(StatusConsultaNFe.Ok,
                    result.MensagemRetorno + " " + validadeCertificado,
                    _notaFiscal.NumeroNota, result.Sucesso, result.XmlRetorno);

                var xmlRetorno = retorno.ToString();

                // The serialized result is also saved to a debug file when debug mode is on.
                if (ConfiguracaoHost.FlagDebug)
                    ConfiguracaoHost.SalvarXmlFuncaoDebug("CancelamentoGovDigitalRetHost.xml", xmlRetorno);
                
                return retorno.ToString();
            }
            catch (Exception ex)
            {
                if (_notaFiscal != null)
                    notaFiscal = _notaFiscal.NumeroNota;

                var retorno =
                    new ResultCancelamentoNFSe(StatusConsultaNFe.Erro, ex.Message, notaFiscal, false,
                        string.Empty);
                return retorno.ToString();
            }
        }

        /// <summary>
        /// Parses the wrapper, fills the environment, credential and IBGE fields, calls SetarDados
        /// and SetarNotaFiscalXmlPadrao, enforces a protocol number, and returns the payload the
        /// canceller should receive.
        /// </summary>
        private string ObterDadosXml(string xmlCancelamento)
        {
            var nsHostNFe = "http://www.ixvinia.com.br/HostNFe";

            try
            {
                var xdoc = XDocument.Parse(xmlCancelamento);
                var elementRoot = xdoc.Root;
               
                if (elementRoot == null)
                    throw new ServicoException("Xml sem elemento Raiz: " + xmlCancelamento);
               
                // The identification block is required; without it the XML is rejected as not
                // being the wrapper format.
                var ixviniaIdentificacao = elementRoot.Element(XName.Get("Ixvinia_Identificacao", nsHostNFe));
               
                if (ixviniaIdentificacao == null)
                    throw new ServicoException("Não é um XML padrão HOST: + " + xmlCancelamento);

                var cnpj = ixviniaIdentificacao.Element(XName.Get("Ixvinia_CNPJEmitente", nsHostNFe));
                var ambiente = ixviniaIdentificacao.Element(XName.Get("Ixvinia_Ambiente", nsHostNFe));
                var ibgePrestador = ixviniaIdentificacao.Element(XName.Get("Ixvinia_IbgePrestador", nsHostNFe));
                var municipioPrestador = ixviniaIdentificacao.Element(XName.Get("Ixvinia_MunicipioPrestador", nsHostNFe));
                var tipoSistema = ixviniaIdentificacao.Element(XName.Get("Ixvinia_TipoSistema", nsHostNFe));
                var certificado = ixviniaIdentificacao.Element(XName.Get("Ixvinia_Certificado", nsHostNFe));
                var anoEmissaoNFSe = ixviniaIdentificacao.Element(XName.Get("Ixvinia_AnoEmissaoNFSe", nsHostNFe));
                // A missing or non-numeric year leaves AnoEmissao at 0.
                int.TryParse(anoEmissaoNFSe?.Value, out AnoEmissao);

                // Credentials are optional and stay null when their elements are absent.
                _usuarioAcesso = ixviniaIdentificacao.Element(XName.Get("Ixvinia_UsuarioAcesso", nsHostNFe))?.Value;
                _senhaAcesso = ixviniaIdentificacao.Element(XName.Get("Ixvinia_SenhaAcesso", nsHostNFe))?.Value;
                _tokenAcesso = ixviniaIdentificacao.Element(XName.Get("Ixvinia_Token", nsHostNFe))?.Value;

                // The normalized cancellation request must be present under CancelarNfseEnvio in
                // the wrapper namespace.
                var ixviniaCancelamento = elementRoot.Element(XName.Get("CancelarNfseEnvio", nsHostNFe));

                if (ixviniaCancelamento == null)
                    throw new ServicoException("Nenhum Xml para Cancelar NFSe: " + xmlCancelamento);

                var strCnpj = cnpj.Value;
                var strMunicipio = string.Empty;

                try
                {
                    // Must be set before SetarDados, which uses _tipoAmbiente for the web service
                    // lookup; the text is matched to a member name or number ignoring case.
                    _tipoAmbiente = (TipoAmbiente)Enum.Parse(typeof(TipoAmbiente), ambiente.Value, true);
                }
                catch (Exception ex)
                {
                    var erro = "Não foi possível encontrar o tipo de ambiente solicitado: " +
                        "Ambiente: " + ambiente.Value + ". Exceção: " + ex.Message + " - " + ex.StackTrace;
                    throw new ServicoException(erro);
                }

                // CNPJ, IBGE, municipality, system type and certificate are read with .Value
                // without null checks, so a missing element throws NullReferenceException.
                this.ibgePrestador = ibgePrestador.Value;
                strMunicipio = municipioPrestador.Value;
                var codIbgeCidade = this.ibgePrestador;
                // The system type comes from the wrapper, not from the stored issuer; SetarDados
                // overwrites the issuer's type with it.
                var pTipoSistema =
                    (EnumTipoSistema)Enum.Parse(typeof(EnumTipoSistema), tipoSistema.Value, true);
                var nomeCertificado = certificado.Value;

                SetarDados(strCnpj, nomeCertificado, codIbgeCidade, pTipoSistema);


                SetarNotaFiscalXmlPadrao(ixviniaCancelamento.ToString());

                // The Giap type is refused in Homologacao before any web service call.
                if (_emitente.TipoSistema == EnumTipoSistema.Giap && _tipoAmbiente == TipoAmbiente.Homologacao)
                    throw new ServicoException("Padrão Giap não possui cancelamento em homologação!");

                // Apart from the listed system types, a cancellation needs a protocol number on
                // the invoice, which SetarNotaFiscalXmlPadrao may have filled from the lote or the
                // wrapper.
                if (
                    _emitente.TipoSistema != EnumTipoSistema.ISSComercio &&
                    _emitente.TipoSistema != EnumTipoSistema.ISSIntegrado &&
                    _emitente.TipoSistema != EnumTipoSistema.EDoc &&
                    _emitente.TipoSistema != EnumTipoSistema.SystemPro &&
                    _emitente.TipoSistema != EnumTipoSistema.SistemaDsf &&
                    _emitente.TipoSistema != EnumTipoSistema.GinfesPadraoGov &&
                    _emitente.TipoSistema != EnumTipoSistema.eGoverneSistemas &&
                    _emitente.TipoSistema != EnumTipoSistema.RJMJames &&
                    _emitente.TipoSistema != EnumTipoSistema.Giap &&
                    !(_emitente.TipoSistema == EnumTipoSistema.Giap2)
                )
                {
                    if (string.IsNullOrEmpty(_notaFiscal.NumeroProtocolo))
                        throw new ApplicationException(
                            string.Format("Nota Fiscal No: {0} sem protocolo de autorizacao", _notaFiscal.NumeroNota));
                }

                // By default the payload is the CancelarNfseEnvio element serialized as text.
                var cancelamentoSaida = ixviniaCancelamento.ToString();

                // One system type sends the invoice XML stored on the record, another sends only
                // the note number unless its schema version is 4.
                if (_emitente.TipoSistema == EnumTipoSistema.Floripa)
                    cancelamentoSaida = _notaFiscal.NotaXml;
                else if (_emitente.TipoSistema == EnumTipoSistema.FGmaisUberaba)
                {
                    // FG Mais Simpliss Versao V3
                    if (!(_emitente.VersaoNfse == VersaoSchemaNfse.Versao4))
                        cancelamentoSaida = _notaFiscal.NumeroNota.ToString();

                }

                return cancelamentoSaida;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Variant used by the wrapper path: the system type is imposed on the loaded issuer and
        /// _tipoAmbiente must already be set by the caller.
        /// </summary>
        private void SetarDados(string cnpj, string nomeCertificado, string codIbge, EnumTipoSistema _tipoSistema)
        {
            _emitente = _repositorioEmitente.ObterPorCNPJ(cnpj);

            if (_emitente == null)
                throw new ServicoException("Não foi encontrado nenhum emitente com o CNPJ " + cnpj + " ");

            // The issuer object now carries the requested type, which then drives web service
            // lookup, payload rules and the factory.
            _emitente.TipoSistema = _tipoSistema;

            _certificado =
                _emitente.ListaDeCertificados.Where(x => x.Nome == nomeCertificado).FirstOrDefault();

            if (_certificado == null)
            {
                string erro = "Não foi encontrado nenhum certificado com o nome " + nomeCertificado +
                              " para o emitente " + _emitente.RazaoSocial + " - " + _emitente.CNPJ;
                throw new ServicoException(erro);
            }

            WebServiceNFSeXml webServiceXml = null;

            // Same lookup order as the other SetarDados: by city and schema version, then the
            // first entry for the type, then the by-type repository.
            if (!string.IsNullOrEmpty(codIbge))
            {
                var versaoSchema = _emitente.GetVersaoSchemaNFSe();
                webServiceXml = _repositorioWebServiceXml.ObterWebService(_tipoAmbiente, _emitente.TipoSistema, TipoWebServiceNFSe.CancelarNFe,  codIbge, versaoSchema);

                if (webServiceXml == null)
                {
                    var lstWebServices = _repositorioWebServiceXml.ObterListaWebService(_tipoAmbiente, _emitente.TipoSistema, TipoWebServiceNFSe.CancelarNFe);
                    if (lstWebServices != null && lstWebServices.Count > 0)
                        webServiceXml = lstWebServices[0];
                }
            }

            if (webServiceXml != null)
            {
                // The copy takes the issuer's overridden system type rather than the type stored
                // on the record.
                _webService = new WebServiceNFSe
                {
                    Id = webServiceXml.Id,
                    TipoAmbiente = webServiceXml.TipoAmbiente,
                    TipoWebService = webServiceXml.TipoWebService,
                    TipoSistema = _emitente.TipoSistema,
                    URL = webServiceXml.URLWebService,
                    Versao = webServiceXml.Versao
                };
            }

            else _webService = _repositorioWebService.ObterPorTipo(_emitente.TipoSistema, _tipoAmbiente,
                TipoWebServiceNFSe.CancelarNFe);

            if (_webService == null)
            {
                StringBuilder stringMensagem = new StringBuilder();
                stringMensagem.AppendLine(
                    "Não foi possível encontrar o webservice de envio com os dados informados: ");
                stringMensagem.Append(string.Format("Tipo de Sistema: {0}, Ambiente: {1}, ", _emitente.TipoSistema,
                    _tipoAmbiente));
                stringMensagem.AppendLine(string.Format("Tipo WebService: {0}", TipoWebServiceNFSe.CancelarNFe));
                stringMensagem.AppendLine(
                    "Verifique os endereços cadastrados no banco de dados (WebServiceNFSe) e o tipo de ambiente informado.");
                throw new ServicoException(stringMensagem.ToString());
            }
        }

        /// <summary>
        /// Reads the note number, verification code and protocol from the normalized request, then
        /// loads the stored invoice or builds a placeholder, filling protocol and code where
        /// missing.
        /// </summary>
        private void SetarNotaFiscalXmlPadrao(string _xmlCancela)
        {
            var nsHostNFe = "http://www.ixvinia.com.br/HostNFe";

            try
            {
                var xdoc = XDocument.Parse(_xmlCancela);
                // Each required level throws with its own message; Numero must exist and parse to
                // a nonzero number, while code and protocol are optional.
                var cancelarElement = xdoc.Root ?? throw new System.Exception("Nenhum cancelamento encontrado!");
                var pedidoElement = cancelarElement.Element(XName.Get("Pedido", nsHostNFe)) ?? throw new System.Exception("Nenhum pedido de cancelamento encontrado!");
                var infPedidoCancelElement = pedidoElement.Element(XName.Get("InfPedidoCancelamento", nsHostNFe)) ?? throw new System.Exception("Sem informações do Pedido de cancelamento");
                var identificacaoNFeElement = infPedidoCancelElement.Element(XName.Get("IdentificacaoNfse", nsHostNFe)) ?? throw new System.Exception("Nota Fiscal não identificada no xml Padrão!");
                var numeroNotaElement = identificacaoNFeElement.Element(XName.Get("Numero", nsHostNFe));
                var codVerificacao = identificacaoNFeElement.Element(XName.Get("CodigoVerificacao", nsHostNFe))?.Value;
                var protocolo = identificacaoNFeElement.Element(XName.Get("NumProtocolo", nsHostNFe))?.Value;
                
                if (numeroNotaElement == null)
                    throw new System.Exception("Número da nota não encontrado no xml Padrão!");

                int.TryParse(numeroNotaElement?.Value, out int _numeroNota);
                if (_numeroNota == 0)
                    throw new System.Exception("Número da nota não informado no xml Padrão!");

                // Uses _emitente, so SetarDados must have run first.
                _notaFiscal = _repositorioLote.ObterNotaEspecifica(_emitente, _numeroNota);

                if (_notaFiscal == null)
                {
                    // The placeholder takes code and protocol from the request, empty when absent,
                    // and its lote uses the protocol as receipt number.
                    _notaFiscal = new NotaFiscalServico
                    {
                        Lote = new LoteNFSe(),
                        Serie = string.Empty,
                        StatusNota = StatusNota.NaoAutorizada,
                        NumeroRps = 0,
                        NumeroNota = _numeroNota,
                        CodVerificacao = codVerificacao ?? string.Empty,
                        NumeroProtocolo = protocolo ?? string.Empty,
                        IdEmitente = _emitente.Id,
                    };
                    _notaFiscal.Lote.Emitente = _emitente;
                    _notaFiscal.Lote.Certificado = _certificado;
                    _notaFiscal.Lote.WebService = _webService;
                    _notaFiscal.Lote.Sequencia = 0;
                    _notaFiscal.Lote.StatusLote = StatusLote.NaoAutorizado;
                    _notaFiscal.Lote.NumeroRecibo = _notaFiscal.NumeroProtocolo;
                }
                else
                {
                    // A stored invoice without protocol takes the lote's receipt number, or
                    // otherwise the request's protocol, which may be null.
                    if (string.IsNullOrEmpty(_notaFiscal.NumeroProtocolo))
                    {
                        if (!string.IsNullOrEmpty(_notaFiscal.Lote.NumeroRecibo))
                            _notaFiscal.NumeroProtocolo = _notaFiscal.Lote.NumeroRecibo;
                        else
                        {
                            _notaFiscal.NumeroProtocolo = protocolo;
                            _notaFiscal.Lote.NumeroRecibo = protocolo;
                        }
                    }

                    // A stored verification code is kept; only a missing one is filled from the
                    // request.
                    if (string.IsNullOrEmpty(_notaFiscal.CodVerificacao))
                    {
                        _notaFiscal.CodVerificacao = codVerificacao;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds the ConfigAdicional XML from the user, password and IBGE fields as they are at
        /// call time; its CodIbgePrestador element is the one ObterCodIbgeCidade reads on the other
        /// path.
        /// </summary>
        private string GerarXmlAdicional()
        {
            StringBuilder xmlAdicional = new StringBuilder();
            xmlAdicional.AppendLine("<ConfigAdicional>");
            xmlAdicional.AppendLine("<UsuarioWebService>" + _usuarioAcesso + "</UsuarioWebService>");
            xmlAdicional.AppendLine("<SenhaWebService>" + _senhaAcesso + "</SenhaWebService>");
            xmlAdicional.AppendLine("<CodIbgePrestador>" + ibgePrestador + "</CodIbgePrestador>");
            xmlAdicional.AppendLine("</ConfigAdicional>");

            return xmlAdicional.ToString();
        }
    }
}
