/*
 * Sends an EPEC event XML to a SOAP event-reception client and turns the reply node into a
 * RetornoRecepcaoEPEC. The constructor sets the client up once with its URL and certificate.
 * EnviarEPEC applies the proxy settings on each send, then hands the returned node to the static
 * LeituraRetornoRecepcaoEPEC. That method can also be called on its own with a reply already in
 * hand. Sending errors are reworded through TratarMensagensErro, and the original is kept as the
 * inner exception.
 */
using System;
using System.Xml;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Web.Services.Protocols;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.Sefaz
{
    public class RecepcaoEPEC
    {
        private readonly Modelo.Entidades.Lote lote;
        private readonly Modelo.Entidades.TipoAmbiente tipoAmbiente;
        private readonly X509Certificate2 certificadoX509;
        private string urlWebService;
        private readonly Modelo.Entidades.Emitente emitente;
        private readonly Modelo.Entidades.ConfiguracaoProxy proxy;
        private readonly string xmlEnvioEPEC;

        private const int TamanhoMaximoXmlEmBytes = 51200;

        private SoapHttpClientProtocol nfeRecepcaoEPEC;

        /// <summary>
        /// These are named cStat values a caller can compare against RetornoRecepcaoEPEC.Cstat;
        /// nothing in this class compares against them.
        /// </summary>
        public const int EPECAutorizado = 124;
        public const int EPECRegistrado = 136;


        public RecepcaoEPEC(Modelo.Entidades.Lote lote, Modelo.Entidades.TipoAmbiente tipoAmbiente, string urlWebService, X509Certificate2 certificadoX509, Modelo.Entidades.Emitente emitente, Modelo.Entidades.ConfiguracaoProxy proxy, string xmlEnvioEPEC)
        {
            this.lote = lote;
            this.tipoAmbiente = tipoAmbiente;
            this.certificadoX509 = certificadoX509;
            this.urlWebService = urlWebService;
            this.emitente = emitente;
            this.proxy = proxy;
            this.xmlEnvioEPEC = xmlEnvioEPEC;
            // The factory gets the emitter's schema version, state and proxy. The client it
            // returns must be a V4_RecepcaoEvento.NFeRecepcaoEvento4, because EnviarEPEC casts to
            // that type. The URL used is the one passed in, not one taken from the lote.
            nfeRecepcaoEPEC = new FabricaWebService.FabricaWebService().ObterRecepcaoEvento(this.emitente.VersaoSchema, this.emitente.Estado, proxy, false);
            nfeRecepcaoEPEC.Url = urlWebService;
            nfeRecepcaoEPEC.ClientCertificates.Add(certificadoX509);
        }

        public RetornoRecepcaoEPEC EnviarEPEC()
        {
            try
            {
                var xd = XDocument.Parse(xmlEnvioEPEC, LoadOptions.None);

                // With no proxy configuration, or with UsaProxy false, the client keeps whatever
                // proxy the factory gave it.
                if (proxy != null)
                {
                    if (proxy.UsaProxy)
                    {
                        NetworkCredential credenciais = new NetworkCredential(proxy.Usuario, proxy.Senha);
                        // With UsaPorta the port comes from PortaProxy. Otherwise only the address
                        // is used, and local addresses bypass the proxy.
                        IWebProxy proxyAux = proxy.UsaPorta ? new WebProxy(proxy.Endereco.Trim(), proxy.PortaProxy) : new WebProxy(proxy.Endereco.Trim(), true);
                        if (proxy.RequerAutenticacao)
                        {
                            // Credentials are attached only when authentication is required and
                            // the user name is not blank; a password with no user name is not
                            // used.
                            if (!string.IsNullOrEmpty(proxy.Usuario) && proxy.Usuario.Trim().Length > 0)
                                proxyAux.Credentials = credenciais;
                        }
                        nfeRecepcaoEPEC.Proxy = proxyAux;
                    }
                }

                // A client of any other type makes this cast throw InvalidCastException, which the
                // catch below turns into the generic support message.
                var xmlRetorno = ((V4_RecepcaoEvento.NFeRecepcaoEvento4)nfeRecepcaoEPEC).nfeRecepcaoEvento(Util.GetXmlStringAs_XmlNode(xmlEnvioEPEC));
                return LeituraRetornoRecepcaoEPEC(xmlRetorno);
            }
            catch (Exception excecao)
            {
                throw new Exception(TratarMensagensErro.TratarExcecoes(excecao), excecao);
            }
        }

        public static RetornoRecepcaoEPEC LeituraRetornoRecepcaoEPEC(XmlNode xmlNode)
        {
            try
            {
                var elemento = xmlNode;
                var retLote = new RetornoRecepcaoEPEC();

                // Values are assigned in document order. The inner cStat and xMotivo of a
                // retEvento that comes after the root-level ones overwrite them. A root-level
                // dhRegEvento is skipped.
                foreach (XmlNode no in elemento.ChildNodes)
                {
                    switch (no.Name)
                    {
                        case "cStat":
                            // short.Parse throws on an empty or non-numeric cStat, and the catch
                            // below reports it only as message and stack-trace text.
                            retLote.Cstat = short.Parse(no.InnerText);
                            break;
                        case "xMotivo":
                            retLote.Mensagem = no.InnerText;
                            break;
                        case "dhRegEvento":
                            break;
                        case "retEvento":
                            // Only the first child of retEvento is read. Order inside it matters:
                            // xEvento is appended using the Cstat read so far. For example, cStat
                            // 136, xMotivo "Registrado" and xEvento "EPEC" give "Registrado
                            // 136-EPEC".
                            foreach (XmlNode noRetinf in no.FirstChild.ChildNodes)
                            {
                                switch (noRetinf.Name)
                                {
                                    case "cStat":
                                        retLote.Cstat = short.Parse(noRetinf.InnerText);
                                        break;
                                    case "xMotivo":
                                        retLote.Mensagem = noRetinf.InnerText;
                                        break;
                                    case "xEvento":
                                        retLote.Mensagem += $" {retLote.Cstat}-{noRetinf.InnerText}";
                                        break;
                                    case "dhRegEvento":
                                        retLote.DataHoraRegistroEPEC = string.Format(noRetinf.InnerText);
                                        break;
                                    case "nProt":
                                        retLote.NumeroRegistroEPEC = string.Format(noRetinf.InnerText);
                                        break;
                                }
                            }
                            // With several retEvento elements, the last one's values and XML are
                            // kept; with none, XmlRetorno stays null.
                            retLote.XmlRetorno = no.OuterXml;
                            break;
                    }
                }
                return retLote;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Ocorreram problemas durante a verificacao do retorno. Erro: {0} - StackTrace: {1}", ex.Message, ex.StackTrace));
            }
        }
    }

    /// <summary>
    /// Holds the result of one EPEC send; Cstat holds the last cStat read, as a number.
    /// </summary>
    public class RetornoRecepcaoEPEC
    {
        public string XmlRetorno { get; set; }

        public string NumeroRegistroEPEC { get; set; }

        public string DataHoraRegistroEPEC { get; set; }

        public int Cstat { get; set; }

        public string Mensagem { get; set; }
    }
}
