/*
 * Sends an NF-e event to the SEFAZ event reception service and reads the reply into a
 * RetornoEnvioEventoNFe. The constructor asks FabricaWebService for a reception client for the
 * emitter's schema version and state, then sets its URL and certificate. EnviarEventoNFe sets the
 * TLS protocol, calls the client as NFeRecepcaoEvento4 and passes the reply to LeituraXML.
 * LeituraXML reads the batch-level fields, then reads the first child of retEvento, whose values
 * override them. Codes 577 to 579 replace the message with a clock-difference explanation.
 */
using System;
using System.Net;
using System.Web.Services.Protocols;
using System.Xml;
using MelleVik.Aplicacao.Sefaz.FabricaWebService;
using MelleVik.Aplicacao.Sefaz.V4_RecepcaoEvento;
using MelleVik.Modelo.Entidades;
using System.Security.Cryptography.X509Certificates;

namespace MelleVik.Aplicacao.Sefaz
{
    public class EnvioEventoNFe
    {
        private readonly Emitente emitente;
        private readonly X509Certificate2 certificado;
        private readonly ConfiguracaoProxy configProxy;
        private readonly int tipoAmbiente;
        private readonly string codigoEvento;
        private readonly SoapHttpClientProtocol recepcionarEventoNFe;
        private readonly string xmlEventoNFe;

        public EnvioEventoNFe(Emitente _emitente, X509Certificate2 _certificado, int _tipoAmbiente, ConfiguracaoProxy _configProxy, string _urlWebService, string codEvento, string _xmlEventoNFe)
        {
            emitente = _emitente;
            certificado = _certificado;
            tipoAmbiente = _tipoAmbiente;
            configProxy = _configProxy;
            codigoEvento = codEvento;
            xmlEventoNFe = _xmlEventoNFe;
            // The proxy configuration is handed to the factory together with false as the last
            // argument; ManifestacaoDestinatario makes the same call with true.
            recepcionarEventoNFe = new FabricaWebService.FabricaWebService().ObterRecepcaoEvento(emitente.VersaoSchema, emitente.Estado, configProxy, false);
            recepcionarEventoNFe.Url = _urlWebService;
            recepcionarEventoNFe.ClientCertificates.Add(certificado);
        }

        /// <summary>
        /// Envio do Evento ao WebService
        /// </summary>
        /// <returns>Retorno WebService em String</returns>
        public RetornoEnvioEventoNFe EnviarEventoNFe()
        {
            try
            {
                ServicePointManager.SecurityProtocol = Util.DefinirProtocoloSeguranca(emitente, TipoWebService.RecepcaoEvento);
                // The client is cast to NFeRecepcaoEvento4; if the factory returned another type,
                // the cast throws and is rewrapped by the catch below.
                var xmlRetorno = ((NFeRecepcaoEvento4)recepcionarEventoNFe).nfeRecepcaoEvento(Util.GetXmlStringAs_XmlNode(xmlEventoNFe));

                var retorno = LeituraXML(xmlRetorno);

                // For these codes the xMotivo text is replaced by a message quoting SEFAZ's
                // registration time and the local creation time recorded in LeituraXML.
                if ((retorno.CStat == 577) || (retorno.CStat == 578) || (retorno.CStat == 579))
                {
                    retorno.MensagemRetorno = string.Format("Código Erro: {0}. O horário atual do computador onde está instalador", retorno.CStat) + "o Host/WebService está diferente em relação ao horiário da Sefaz." + Environment.NewLine
                                              + "Acerte o horário do computador ou utilize a configuração do programa Host para corrigira diferença." + Environment.NewLine + "[Data-Hora Sefaz: " + retorno.DataRegistroEvento + " Data-Hora Atual Host/WebService: " + retorno.DataCriacaoEvento + "]";
                }

                return retorno;
            }
            catch (Exception excecao)
            {
                string msg = TratarMensagensErro.TratarExcecoes(excecao);
                throw new Exception(msg, excecao);
            }

        }

        /// <summary>
        /// Trata o retorno do webservice
        /// </summary>
        /// <param name="xmlRetorno">Xml Protocolo do Evento</param>
        /// <returns></returns>
        private RetornoEnvioEventoNFe LeituraXML(XmlNode xmlRetorno)
        {
            try
            {
                var retNode = (XmlNode) xmlRetorno;

                // DataCriacaoEvento is the local time at which the reply is read, with its UTC
                // offset (for example ending in "-03:00"); it is not taken from the reply.
                var retorno = new RetornoEnvioEventoNFe
                {
                    DataCriacaoEvento = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"),
                    XmlEnvioEvento = xmlEventoNFe
                };

                // Batch-level cStat, xMotivo and dhRegEvento are read as they appear; a retEvento
                // then overwrites them with the event's own values, and with several retEvento
                // elements the last one wins.
                foreach (XmlNode item in retNode.ChildNodes)
                {
                    switch (item.Name)
                    {
                        case "cStat":
                            // short.Parse throws on empty or non-numeric text, and that error ends
                            // in the catch below.
                            retorno.CStat = short.Parse(item.InnerText);
                            break;
                        case "xMotivo":
                            retorno.MensagemRetorno = item.InnerText;
                            break;
                        case "dhRegEvento":
                            retorno.DataRegistroEvento = item.InnerText;
                            break;
                        case "retEvento":
                            // Only the first child of retEvento is read.
                            var retEventoNode = item.FirstChild;
                            
                            foreach (XmlNode retAttr in retEventoNode.ChildNodes)
                            {
                                switch (retAttr.Name)
                                {
                                    case "chNFe":
                                        retorno.ChaveAcesso = retAttr.InnerText;
                                        break;
                                    case "cStat":
                                        retorno.CStat = short.Parse(retAttr.InnerText);
                                        break;
                                    case "xMotivo":
                                        retorno.MensagemRetorno = retAttr.InnerText;
                                        break;
                                    case "xEvento":
                                        // Appends using the cStat read so far, so cStat and
                                        // xMotivo must come before xEvento. For example, xMotivo
                                        // "Evento registrado", cStat 135 and xEvento
                                        // "Cancelamento" give "Evento registrado - 135 -
                                        // Cancelamento".
                                        retorno.MensagemRetorno += string.Format(" - {0} - {1}", retorno.CStat, retAttr.InnerText);
                                        break;
                                    case "nProt":
                                        retorno.NumeroProtocolo = long.Parse(retAttr.InnerText);
                                        break;
                                    case "dhRegEvento":
                                        retorno.DataRegistroEvento = retAttr.InnerText;
                                        break;
                                }
                            }

                            // XmlRetorno holds only the retEvento element; with no retEvento it
                            // stays null.
                            retorno.XmlRetorno = item.OuterXml;

                            break;
                    }
                }

                return retorno;
            }
            catch (Exception ex)
            {
                throw new Exception("Ocorreram problemas durante a verificacao do retorno. Erro: " + ex.Message + " - StackTrace: " + ex.StackTrace);
            }
        }
    }

    public class RetornoEnvioEventoNFe
    {
        /// <summary>
        /// Named cStat values that callers can compare CStat against.
        /// </summary>
        public const int StatusRegistradoVinculado = 135;
        public const int StatusRegistradoNaoVinculado = 136;
        public const int StatusLoteEventoProcessado = 128;
        public string XmlEnvioEvento { get; set; }
        public string DataCriacaoEvento { get; set; }
        public string DataRegistroEvento { get; set; }
        public short CStat { get; set; }
        public string MensagemRetorno { get; set; }
        public string ChaveAcesso { get; set; }
        public long NumeroProtocolo { get; set; }
        public string XmlRetorno { get; set; }
    }
}
