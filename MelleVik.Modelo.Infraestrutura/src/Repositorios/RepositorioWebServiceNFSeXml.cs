/*
 * Loads NFSe web service endpoints from WebServicesNFSe.xml into one static list and answers
 * lookups against it. CarregarWebServiceDoArquivo reads the Producao and Homologacao sections.
 * AddWebServicesXml and the recursive AdicionarElementoWebService turn each ws element into a
 * WebServiceNFSeXml tagged with environment and system type, plus IBGE code, municipality and
 * schema version when it sits under a Cidade. The ObterWebService and ObterListaWebService lookups
 * load the list on first use, and AtualizarListaWebService rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using NHibernate;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using MelleVik.Modelo.Repositorios;
namespace MelleVik.Modelo.Infraestrutura.Repositorios
{
    public class RepositorioWebServiceNFSeXml : RepositorioBase<WebServiceNFSeXml>, IRepositorioWebServiceNFSeXml
    {
        /// <summary>
        /// Static, so every repository instance shares one parsed copy; it stays null until the
        /// first load and is replaced as a whole on each reload.
        /// </summary>
        private static List<WebServiceNFSeXml> ListaWebServiceNFSe;
        /// <summary>
        /// Namespace that the Producao, Homologacao, ws and Cidade elements must carry to be found;
        /// elements in any other namespace are ignored.
        /// </summary>
        const string xmlns = "www.ixvinia.com.br/HostNFe";
        public RepositorioWebServiceNFSeXml(ISession session)
            : base(session)
        {
        }
        public static void CarregarWebServiceDoArquivo()
        {
            // The name is appended straight to the application base directory, so the file is
            // looked for next to the running application, not in the working directory.
            String nomeArquivoXML = AppDomain.CurrentDomain.BaseDirectory + @"WebServicesNFSe.xml";

            try
            {
                var xmlWebService = XDocument.Load(nomeArquivoXML);

                var elementoWebService = xmlWebService.Root;

                // Only the root's local name is checked, so its namespace may differ from the
                // namespace the child elements need.
                if (elementoWebService == null || !elementoWebService.Name.LocalName.Equals("WebServiceNFSe"))
                    throw new ApplicationException("A estrutura do XML de WebService da NFSe não está no padrão exigido!");

                var elementoProducao = elementoWebService.Element(XName.Get("Producao", xmlns));

                var elementoHomologacao = elementoWebService.Element(XName.Get("Homologacao", xmlns));

                // A fresh list is built on every load, so a reload drops earlier entries; Producao
                // entries are added before Homologacao ones.
                ListaWebServiceNFSe = new List<WebServiceNFSeXml>();

                if (elementoProducao != null)
                    AddWebServicesXml(elementoProducao, TipoAmbiente.Producao);
                if (elementoHomologacao != null)
                    AddWebServicesXml(elementoHomologacao, TipoAmbiente.Homologacao);

                xmlWebService = null;
            }
            catch (Exception ex)
            {
                // Any failure, including a malformed file, a wrong root or an unknown Id or Tipo
                // name, surfaces as a plain Exception carrying the original message.
                throw new Exception(string.Format("Não foi possível carregar arquivo WebServiceNFSe.xml. Mensagem: {0}",
                                                  ex.Message));
            }
        }
        /// <summary>
        /// Each direct child of a section, in any namespace, is a system block; a block without an
        /// Id attribute is filed under EnumTipoSistema.Nenhum.
        /// </summary>
        private static void AddWebServicesXml(XElement elemento, TipoAmbiente ambiente)
        {
            foreach (var el in elemento.Elements())
            {
                var tipo = EnumTipoSistema.Nenhum;
                if (el.Attribute("Id") != null)
                    tipo = GetTipoSistema(el);

                AdicionarElementoWebService(el, tipo, ambiente, string.Empty, string.Empty);
            }
        }
        /// <summary>
        /// Adds every ws child first and then recurses into each Cidade child, so entries come out
        /// depth-first in document order.
        /// </summary>
        private static void AdicionarElementoWebService(XElement elementoServico, EnumTipoSistema tipoSistema,
                                                        TipoAmbiente ambiente, string codIbge, string municipio, string versaoSchema = null)
        {
            var ws = elementoServico.Elements(XName.Get("ws", xmlns));

            foreach (var el in ws)
            {
                // The element text is already unescaped once by the parser; the Replace undoes a
                // second level, e.g. source text a&amp;amp;b yields a&b.
                var webServiceXml = new WebServiceNFSeXml
                {
                    TipoAmbiente = ambiente,
                    TipoSistema = tipoSistema,
                    TipoWebService = GetTipoWebService(el),
                    URLWebService = el.Value.Replace("&amp;", "&")
                };

                // Entries from a top-level block, or from a Cidade without CodIBGE, get no city
                // data and keep the entity's defaults for these three properties.
                if (!string.IsNullOrEmpty(codIbge))
                {
                    webServiceXml.CodIbge = codIbge;
                    webServiceXml.VersaoSchema = versaoSchema;
                    webServiceXml.Municipio = municipio;
                }

                ListaWebServiceNFSe.Add(webServiceXml);
            }

            var cidades = elementoServico.Elements(XName.Get("Cidade", xmlns));

            foreach (var el in cidades)
            {
                // A missing CodIBGE or Municipio becomes an empty string, while a missing
                // VersaoSchema stays null.
                var codigoIbge = el.Attribute("CodIBGE") != null ? el.Attribute("CodIBGE").Value : string.Empty;
                var versao = el.Attribute("VersaoSchema")?.Value;
                var municipioCidade = el.Attribute("Municipio") != null ? el.Attribute("Municipio").Value : string.Empty;

                // The Cidade becomes the new parent, so its ws children get its IBGE code and any
                // Cidade nested inside it is read as well.
                AdicionarElementoWebService(el, tipoSistema, ambiente, codigoIbge, municipioCidade, versao);
            }
        }
        private static EnumTipoSistema GetTipoSistema(XElement el)
        {
            EnumTipoSistema tipoSistema = EnumTipoSistema.Nenhum;

            if (el.Attribute("Id") != null)
                tipoSistema = (EnumTipoSistema)Enum.Parse(typeof(EnumTipoSistema), el.Attribute("Id").Value, true);

            return tipoSistema;
        }
        private static TipoWebServiceNFSe GetTipoWebService(XElement elemento)
        {
            var tipoWebService = TipoWebServiceNFSe.Nenhum;

            if (elemento.Attribute("Tipo") != null)
                tipoWebService = (TipoWebServiceNFSe)Enum.Parse(typeof(TipoWebServiceNFSe), elemento.Attribute("Tipo").Value, true);

            return tipoWebService;
        }
        /// <summary>
        /// Forces a reload from disk and returns the static list instance itself.
        /// </summary>
        public IList<WebServiceNFSeXml> AtualizarListaWebService()
        {
            CarregarWebServiceDoArquivo();

            return ListaWebServiceNFSe;
        }
        public WebServiceNFSeXml ObterWebService(TipoAmbiente ambiente, EnumTipoSistema tipoSistema,
                                             TipoWebServiceNFSe tipoWebService, string codIbge, string schema = null)
        {
            // The list is loaded only on the first lookup and then reused until
            // AtualizarListaWebService runs.
            if (ListaWebServiceNFSe == null)
                CarregarWebServiceDoArquivo();

            // The exact match includes VersaoSchema, so with schema omitted only entries whose
            // version is null match here.
            var wsEnc = ListaWebServiceNFSe.Find(x =>
                                                 x.TipoAmbiente == ambiente && x.TipoSistema == tipoSistema &&
                                                 x.TipoWebService == tipoWebService && x.CodIbge == codIbge
                                                 && x.VersaoSchema == schema);

            // Falls back to the first entry with any version, e.g. asking for schema 2.04 when the
            // file lists only 2.03 for that IBGE code returns the 2.03 entry; null if nothing
            // matches.
            if (wsEnc == null)
                wsEnc = ListaWebServiceNFSe.Find(x =>
                                                 x.TipoAmbiente == ambiente && x.TipoSistema == tipoSistema &&
                                                 x.TipoWebService == tipoWebService && x.CodIbge == codIbge);
            return wsEnc;
        }
        public IList<WebServiceNFSeXml> ObterListaWebService(TipoAmbiente ambiente, EnumTipoSistema tipoSistema,
                                                         TipoWebServiceNFSe tipoWebService)
        {
            if (ListaWebServiceNFSe == null)
                CarregarWebServiceDoArquivo();

            return ListaWebServiceNFSe.FindAll(x => x.TipoAmbiente == ambiente && x.TipoSistema == tipoSistema
                                                    && x.TipoWebService == tipoWebService);
        }
        public IList<WebServiceNFSeXml> ObterListaWebService(TipoAmbiente tipoAmbiente)
        {
            if (ListaWebServiceNFSe == null)
                CarregarWebServiceDoArquivo();

            return ListaWebServiceNFSe.FindAll(x => x.TipoAmbiente == tipoAmbiente);
        }
        public IList<WebServiceNFSeXml> ObterListaWebService(TipoAmbiente ambiente, EnumTipoSistema tipoSistema)
        {
            if (ListaWebServiceNFSe == null)
                CarregarWebServiceDoArquivo();

            return ListaWebServiceNFSe.FindAll(x => x.TipoAmbiente == ambiente && x.TipoSistema == tipoSistema);
        }
        public IList<WebServiceNFSeXml> ListarWebServices(TipoAmbiente ambiente, EnumTipoSistema sistema,
                                                      TipoWebServiceNFSe webService, string codIbge, string schema = null)
        {
            // Nenhum values and empty strings act as wildcards, e.g. Producao with sistema Nenhum
            // returns Producao entries of every system.
            if (!string.IsNullOrEmpty(schema))
                return ListaWebServiceNFSe.FindAll(x => (ambiente == TipoAmbiente.Nenhum || x.TipoAmbiente == ambiente)
                                                     && (sistema == EnumTipoSistema.Nenhum || x.TipoSistema == sistema)
                                                     && (webService == TipoWebServiceNFSe.Nenhum || x.TipoWebService == webService)
                                                     && (string.IsNullOrEmpty(codIbge) || x.CodIbge == codIbge)
                                                     && (string.IsNullOrEmpty(schema) || x.VersaoSchema == schema));

            // Without a schema the version is not filtered at all, unlike ObterWebService, where a
            // null schema first prefers entries without a version.
            return ListaWebServiceNFSe.FindAll(x => (ambiente == TipoAmbiente.Nenhum || x.TipoAmbiente == ambiente)
                                                    && (sistema == EnumTipoSistema.Nenhum || x.TipoSistema == sistema)
                                                    && (webService == TipoWebServiceNFSe.Nenhum || x.TipoWebService == webService)
                                                    && (string.IsNullOrEmpty(codIbge) || x.CodIbge == codIbge));
        }
    }
}
