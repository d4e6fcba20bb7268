/*
 * Loads NFe web-service endpoints from WebServicesNFe.xml in the application's base directory into
 * one static list shared by every instance, and answers lookups from that list. Each lookup loads
 * the file lazily while the list is still null. CarregarWebServicesDoArquivo reads the Producao
 * and Homologacao sections and their optional V310 and V400 children. AddWebservicesXML turns each
 * endpoint element into a WebService whose type, model and service kind come from its attributes
 * and its parent's Id. Lookups match on environment, service kind, web-service type and the
 * version number from GetNovaVersaoEnum, and return the first match or null.
 */
using System;
using System.Xml.Linq;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Repositorios;
using NHibernate;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace MelleVik.Modelo.Infraestrutura.Repositorios
{
    public class RepositorioWebService : RepositorioBase<WebService>, IRepositorioWebService
    {
        #region Fields

        /// <summary>
        /// Producao, Homologacao, V310 and V400 are looked up only in this namespace, so elements
        /// written without it are not found.
        /// </summary>
        private const string HostNFeNamespace = "www.emissor.example/HostNFe";

        /// <summary>
        /// Null until the first load, and replaced by a new list on each load. Every instance reads
        /// this same list.
        /// </summary>
        private static IList<WebService> ListaWebServices;
        #endregion

        #region Construtores

        public RepositorioWebService(ISession session)
            : base(session)
        {
        }
        #endregion

        #region Métodos Estáticos
        /// <summary>
        /// Any failure is rethrown as a plain Exception whose message carries the original message
        /// and stack trace. This covers a missing file, a wrong root, a missing section or a bad
        /// attribute.
        /// </summary>
        public static void CarregarWebServicesDoArquivo()
        {
            string caminhoXML = AppDomain.CurrentDomain.BaseDirectory + "WebServicesNFe.xml";

            try
            {
                var xDoc = XDocument.Load(caminhoXML);
                var webServicesElement = xDoc.Root;

                // Only the local name of the root is checked; its namespace may be anything.
                if (webServicesElement == null || !string.Equals(webServicesElement.Name.LocalName, "WebServices"))
                {
                    throw new ApplicationException("A estrutura do XML de webservices não está no padrão exigido!");
                }

                //PRODUÇÃO
                var producaoElement = webServicesElement.Element(XName.Get("Producao", HostNFeNamespace));
                // If the Producao section is absent, producaoElement is null and this line throws,
                // which the catch below wraps. Both sections are therefore required, while the
                // version children are optional.
                var producaoV310Element = producaoElement.Element(XName.Get("V310", HostNFeNamespace));
                var producaoV400Element = producaoElement.Element(XName.Get("V400", HostNFeNamespace));
                //HOMOLOGAÇÃO
                var homologacaoElement = webServicesElement.Element(XName.Get("Homologacao", HostNFeNamespace));
                var homologacaoV310Element = homologacaoElement.Element(XName.Get("V310", HostNFeNamespace));
                var homologacaoV400Element = homologacaoElement.Element(XName.Get("V400", HostNFeNamespace));

                // The list is assigned before any entry is added. If parsing stops midway, the
                // partly filled list stays in place, and the null checks in the lookups will not
                // load the file again.
                ListaWebServices = new List<WebService>();

                // V310 entries are stored as V310. GetNovaVersaoEnum maps
                // VersaoSchema.V310 to the same value, so the two must change together.
                if (producaoV310Element != null)
                    AddWebservicesXML(producaoV310Element, TipoAmbiente.Producao, NovaVersaoEnum.V310);
                if (producaoV400Element != null)
                    AddWebservicesXML(producaoV400Element, TipoAmbiente.Producao, NovaVersaoEnum.V400);

                if (homologacaoV310Element != null)
                    AddWebservicesXML(homologacaoV310Element, TipoAmbiente.Homologacao, NovaVersaoEnum.V310);
                if (homologacaoV400Element != null)
                    AddWebservicesXML(homologacaoV400Element, TipoAmbiente.Homologacao, NovaVersaoEnum.V400);

                xDoc = null;
            }
            catch (Exception ex)
            {
                // The original exception is not attached as InnerException, so only its text
                // survives.
                throw new Exception("Não foi possível carregar arquivo WebServicesNFe.xml. Mensagem " + ex.Message + " - StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Each child of a version element is one group whose Id attribute names a state or a
        /// contingency/national service. Each grandchild is one endpoint, and the Id attribute must
        /// be present.
        /// </summary>
        private static void AddWebservicesXML(XElement elemento, TipoAmbiente tipoAmbiente, NovaVersaoEnum versao)
        {
            foreach (var webserviceElement in elemento.Elements())
            {
                var siglaUF = webserviceElement.Attribute("Id").Value;
                var tipoServico = TipoServico.Normal;

                // The comparison is case-sensitive. SVCAN, SVCRS and AN choose their own service
                // kind, and any other Id, such as a state abbreviation, keeps Normal.
                switch (siglaUF)
                {
                    case "SVCAN":
                        tipoServico = TipoServico.SVCAN;
                        break;
                    case "SVCRS":
                        tipoServico = TipoServico.SVCRS;
                        break;
                    case "AN":
                        tipoServico = TipoServico.AN;
                        break;
                    default:
                        break;
                }

                foreach (var botElement in webserviceElement.Elements())
                {
                    // The URL is the element's text. URLChave is optional and defaults to an empty
                    // string, but URLQRCode is read without a check, so every endpoint must carry
                    // it. VersaoNFe parses versao's own name back, so V400 gives "V400" and then
                    // V400 again.
                    var novoWebservice = new WebService
                    {
                        Estado = siglaUF.ToString(),
                        TipoAmbiente = tipoAmbiente,
                        Versao = (int)versao,
                        TipoWebService = GetTipoWebService(botElement, versao),
                        TipoServico = tipoServico,
                        URL = botElement.Value,
                        TipoModeloNF = GetTipoModeloNF(botElement),
                        URLChave = botElement.Attribute("URLChave") != null ? botElement.Attribute("URLChave").Value : string.Empty,
                        URLQRCode = botElement.Attribute("URLQRCode").Value,
                        VersaoNFe = (NovaVersaoEnum)Enum.Parse(typeof(NovaVersaoEnum), versao.ToString(), true)
                    };

                    // No duplicate check is made. Repeated entries are all kept, and lookups
                    // return the first one in file order.
                    ListaWebServices.Add(novoWebservice);
                }
            }
        }

        /// <summary>
        /// The ModeloNF attribute is parsed by name, case-sensitively. When it is absent the model
        /// is NFe, and an unknown name throws ArgumentException, which the loader wraps.
        /// </summary>
        private static TipoModeloNF GetTipoModeloNF(XElement element)
        {
            var tipoModelo = element.Attribute("ModeloNF") != null
                            ? (TipoModeloNF)Enum.Parse(typeof(TipoModeloNF), element.Attribute("ModeloNF").Value)
                            : TipoModeloNF.NFe;

            return tipoModelo;
        }

        /// <summary>
        /// Every check below runs, comparing the required Tipo attribute case-insensitively, and
        /// the last match sets the result. A Tipo that matches none keeps DesfazCancelamento.
        /// </summary>
        private static TipoWebService GetTipoWebService(XElement element, NovaVersaoEnum versaoEnum)
        {
            TipoWebService tipo = TipoWebService.DesfazCancelamento;

            #region Válido para NFE e NFCE
            if (element.Attribute("Tipo").Value.Equals("NfeRecepcao", StringComparison.InvariantCultureIgnoreCase))
            {
                tipo = TipoWebService.EnviarLoteNFe;
            }

            if (element.Attribute("Tipo").Value.Equals("NfeRetRecepcao", StringComparison.InvariantCultureIgnoreCase))
            {
                tipo = TipoWebService.ConsultaReciboNFe;
            }

            // NfeAutorizacao yields the same EnviarLoteNFe as NfeRecepcao, and NfeRetAutorizacao
            // the same ConsultaReciboNFe as NfeRetRecepcao. A lookup by type therefore cannot tell
            // such pairs apart within one state, environment and version.
            if (element.Attribute("Tipo").Value.Equals("NfeAutorizacao", StringComparison.InvariantCultureIgnoreCase))
            {
                tipo = TipoWebService.EnviarLoteNFe;
            }

            if (element.Attribute("Tipo").Value.Equals("NfeRetAutorizacao", StringComparison.InvariantCultureIgnoreCase))
            {
                tipo = TipoWebService.ConsultaReciboNFe;
            }

            if (element.Attribute("Tipo").Value.Equals("NfeConsultaProtocolo", StringComparison.InvariantCultureIgnoreCase))
            {
                tipo = TipoWebService.ConsultaProtocoloNFe;
            }

            // Event endpoints are stored as Cancelamento, so any lookup for the event service must
            // ask for that type.
            if (element.Attribute("Tipo").Value.Equals("RecepcaoEvento", StringComparison.InvariantCultureIgnoreCase))
            {
                tipo = TipoWebService.Cancelamento;
            }

            if (element.Attribute("Tipo").Value.Equals("NfeInutilizacao", StringComparison.InvariantCultureIgnoreCase))
            {
                tipo = TipoWebService.Inutilizar;
            }

            if (element.Attribute("Tipo").Value.Equals("NfeConsultaCadastro", StringComparison.InvariantCultureIgnoreCase))
            {
                tipo = TipoWebService.ConsultaCadastro;
            }

            if (element.Attribute("Tipo").Value.Equals("NfeStatusServico", StringComparison.InvariantCultureIgnoreCase))
            {
                tipo = TipoWebService.StatusServico;
            }

            if (element.Attribute("Tipo").Value.Equals("NfeDistribuicaoDFe", StringComparison.InvariantCultureIgnoreCase))
            {
                tipo = TipoWebService.DistribuicaoDFe;
            }

            if (element.Attribute("Tipo").Value.Equals("NfeDownloadNF", StringComparison.InvariantCultureIgnoreCase))
            {
                tipo = TipoWebService.DownloadNfe;
            }

            if (element.Attribute("Tipo").Value.Equals("DistribuicaoCTe", StringComparison.InvariantCultureIgnoreCase))
            {
                tipo = TipoWebService.DistribuicaoDFeCTe;
            }

            if (element.Attribute("Tipo").Value.Equals("RecepcaoEventoCTe", StringComparison.InvariantCultureIgnoreCase))
            {
                tipo = TipoWebService.CancelamentoCTe;
            }

            if (element.Attribute("Tipo").Value.Equals("ConsultaCTe", StringComparison.InvariantCultureIgnoreCase))
            {
                tipo = TipoWebService.ConsultaCTe;
            }

            // The type comes only from Tipo, not from ModeloNF. An entry with ModeloNF NFCe but
            // Tipo NfeAutorizacao still becomes EnviarLoteNFe.
            if (element.Attribute("Tipo").Value.Equals("NfeAutorizacaoNFCe", StringComparison.InvariantCultureIgnoreCase))
            {
                tipo = TipoWebService.EnviarLoteNFCe;
            }

            if (element.Attribute("Tipo").Value.Equals("NfeRetAutorizacaoNFCe", StringComparison.InvariantCultureIgnoreCase))
            {
                tipo = TipoWebService.ConsultaReciboNFCe;
            }

            if (element.Attribute("Tipo").Value.Equals("NfeConsultaProtocoloNFCe", StringComparison.InvariantCultureIgnoreCase))
            {
                tipo = TipoWebService.ConsultaProtocoloNFCe;
            }

            if (element.Attribute("Tipo").Value.Equals("RecepcaoEventoNFCe", StringComparison.InvariantCultureIgnoreCase))
            {
                tipo = TipoWebService.CancelamentoNFCe;
            }

            if (element.Attribute("Tipo").Value.Equals("NfeInutilizacaoNFCe", StringComparison.InvariantCultureIgnoreCase))
            {
                tipo = TipoWebService.InutilizarNFCe;
            }

            if (element.Attribute("Tipo").Value.Equals("NfeStatusServicoNFCe", StringComparison.InvariantCultureIgnoreCase))
            {
                tipo = TipoWebService.StatusServicoNFCe;
            }
            #endregion

            return tipo;
        }
        #endregion

        #region IRepositorioWebService Members

        /// <summary>
        /// The result is compared with WebService.Versao. Any schema other than V310 falls to
        /// V400, for example VersaoSchema.V310 gives (int)V310 and everything else
        /// gives (int)V400.
        /// </summary>
        public int GetNovaVersaoEnum(VersaoSchema versaoSchema)
        {
            // The initial value is never returned, because every switch branch assigns a new one.
            NovaVersaoEnum novaVersao = NovaVersaoEnum.Indefinido;

            switch (versaoSchema)
            {
                case VersaoSchema.V310:
                    novaVersao = NovaVersaoEnum.V310;
                    break;
                case VersaoSchema.V400:
                    novaVersao = NovaVersaoEnum.V400;
                    break;
                default:
                    novaVersao = NovaVersaoEnum.V400;
                    break;
            }

            return (int)novaVersao;
        }

        /// <summary>
        /// The state is not compared here, so tipoServico (for example AN or SVCAN) is what narrows
        /// the match. With Normal, the first entry of any state that fits is returned. A load
        /// failure propagates as thrown by the loader.
        /// </summary>
        public WebService ObterWebServiceNacional(TipoAmbiente tipoAmbiente, TipoServico tipoServico, TipoWebService tipoWebService, VersaoSchema versaoSchema)
        {
            // This runs only on first use; later calls reuse the static list.
            if (ListaWebServices == null)
                CarregarWebServicesDoArquivo();

            if (ListaWebServices != null)
            {
                // For example, Producao with VersaoSchema.V310 matches only entries loaded from
                // Producao/V310, because their Versao holds (int)NovaVersaoEnum.V310.
                var ws = ListaWebServices.FirstOrDefault(x => x.TipoAmbiente == tipoAmbiente && x.TipoServico == tipoServico && x.TipoWebService == tipoWebService && x.Versao == GetNovaVersaoEnum(versaoSchema));
                return ws;
            }
            else
                return null;
        }

        /// <summary>
        /// The state is compared case-insensitively, so "sp" matches an entry whose Id is "SP".
        /// Otherwise the criteria are the same as ObterWebServiceNacional, plus the state.
        /// </summary>
        public WebService ObterWebServiceEstado(string estado, TipoAmbiente tipoAmbiente, TipoServico tipoServico, TipoWebService tipoWebService, VersaoSchema versaoSchema)
        {
            try
            {
                if (ListaWebServices == null)
                    CarregarWebServicesDoArquivo();

                if (ListaWebServices != null)
                {
                    var ws = ListaWebServices.FirstOrDefault(x =>
                        x.Estado.Equals(estado, StringComparison.InvariantCultureIgnoreCase) && x.TipoAmbiente == tipoAmbiente && x.TipoServico == tipoServico && x.TipoWebService == tipoWebService && x.Versao == GetNovaVersaoEnum(versaoSchema));
                    return ws;
                }
                else
                    return null;

            }
            catch (Exception ex)
            {
                // The exception is rewrapped as a plain Exception, so a caller cannot catch it by
                // its original type.
                throw new Exception(ex.Message + " - StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns the shared static list object itself, loading it first when needed. Changes a
        /// caller makes to it are seen by every later lookup in the process.
        /// </summary>
        public IList<WebService> ObterWebServices(string estado, TipoAmbiente tipoAmbiente, TipoWebService tipoWebService)
        {
            try
            {
                if (ListaWebServices == null) CarregarWebServicesDoArquivo();

                return ListaWebServices;

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - StackTrace " + ex.StackTrace);
            }
        }


        #endregion

    }
}
