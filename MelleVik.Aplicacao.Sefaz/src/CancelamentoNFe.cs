/*
 * Sends a prepared cancellation event to the Sefaz event reception service and turns the reply
 * into a RetornoCancelamento. The constructor gets a SOAP client from FabricaWebService for the
 * emitter's schema and state, points it at the given URL and attaches the certificate. CancelarNFe
 * then sets the process-wide security protocol, casts the client to the type for the schema, sends
 * xmlCancelamento as an XmlNode and hands the reply to LeituraXML. LeituraXML also records the
 * sent evento and a local creation time, which CancelarNFe uses to explain clock-difference
 * rejections.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Linq;
using MelleVik.Aplicacao.Sefaz.FabricaWebService;
using MelleVik.Aplicacao.Sefaz.V2_RecepcaoEvento;
using MelleVik.Aplicacao.Sefaz.V3BA_RecepcaoEvento;
using MelleVik.Aplicacao.Sefaz.V3_RecepcaoEvento;
using MelleVik.Aplicacao.Sefaz.V4_RecepcaoEvento;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Aplicacao.Sefaz
{
    #region : Informações Gerais :
    /// <summary>
    /// Classe que realiza o cancelamento da nota.
    /// </summary>
    #endregion

    public class CancelamentoNFe
    {
        #region : Declarações :

        private string chaveAcesso;
        private string numeroProtocolo;
        private string justificativa;
        private int tipoAmbiente;
        private Emitente emitente;
        private string numeroLote;
        private X509Certificate2 certificado;
        /// <summary>
        /// Its concrete type comes from the factory; CancelarNFe casts it back to the generated
        /// client for the schema before calling nfeRecepcaoEvento.
        /// </summary>
        private SoapHttpClientProtocol nfeCancelamento;
        /// <summary>
        /// Passed to Util.GetDateTime when LeituraXML stamps the event's creation time.
        /// </summary>
        private TimeSpan diferencaHora;
        /// <summary>
        /// Overwritten on every LeituraXML call; it holds the time reported as DataCriacaoEvento.
        /// </summary>
        private DateTime dataEvento;
        private ConfiguracaoProxy configProxy;
        /// <summary>
        /// The full request document; LeituraXML expects its root to contain an evento element in
        /// the NF-e namespace.
        /// </summary>
        private readonly string xmlCancelamento;
        #endregion

        #region : Construtores :

        /// <summary>
        /// Construtor Padrão
        /// </summary>
        /// <param name="_chaveAcesso"></param>
        /// <param name="_numeroLote"></param>
        /// <param name="_numeroProtocolo"></param>
        /// <param name="_justificativa"></param>
        /// <param name="_tipoAmbiente"></param>
        /// <param name="_certificadoX509"></param>
        /// <param name="_emitente"></param>
        /// <param name="_urlWebService">URL completa do WebService para Cancelamento</param>
        /// <param name="_diferencaHora"></param>
        /// <param name="_proxy"></param>
        /// <param name="_xmlCancelamento"></param>
        public CancelamentoNFe(string _chaveAcesso, string _numeroLote, string _numeroProtocolo, 
            string _justificativa, int _tipoAmbiente, X509Certificate2 _certificadoX509, 
            Emitente _emitente, string _urlWebService, TimeSpan _diferencaHora, 
            ConfiguracaoProxy _proxy, string _xmlCancelamento)
        {
            chaveAcesso = _chaveAcesso;
            numeroProtocolo = _numeroProtocolo;
            justificativa = _justificativa;
            tipoAmbiente = _tipoAmbiente;
            emitente = _emitente;
            certificado = _certificadoX509;
            numeroLote = _numeroLote;
            diferencaHora = _diferencaHora;
            configProxy = _proxy;
            xmlCancelamento = _xmlCancelamento;

            // The client is created and configured once here; Url overrides the client's default
            // endpoint, and the certificate is added for client authentication.
            nfeCancelamento = new FabricaWebService.FabricaWebService().ObterRecepcaoEvento(emitente.VersaoSchema, emitente.Estado,_proxy, false);
            nfeCancelamento.Url = _urlWebService;
            nfeCancelamento.ClientCertificates.Add(certificado);
        }

        #endregion

        #region : Métodos Públicos :

        /// <summary>
        /// Cancelar a Nota Fiscal Eletronica.
        /// </summary>
        /// <returns></returns>
        public RetornoCancelamento CancelarNFe()
        {
            try
            {
                // ServicePointManager.SecurityProtocol is static, so this choice applies to every
                // later HTTPS connection in the process, not just this call.
                ServicePointManager.SecurityProtocol = Util.DefinirProtocoloSeguranca(emitente, TipoWebService.wsdlCancelamento);

                XmlNode node = null;

                // PL_009_V4 uses the version 4 client. PL_008 tries the V3 and V3BA clients and
                // otherwise casts to the V2 client, which throws InvalidCastException if the
                // factory returned none of these. Any other schema throws
                // ArgumentOutOfRangeException, and all of these end in the catch below.
                switch (emitente.VersaoSchema)
                {
                    case VersaoSchema.PL_009_V4:
                        var recepcaoEventoSefazV4 = ((NFeRecepcaoEvento4)nfeCancelamento);
                        node = recepcaoEventoSefazV4.nfeRecepcaoEvento(Util.GetXmlStringAs_XmlNode(xmlCancelamento));
                        break;
                    case VersaoSchema.PL_008:
                        if (nfeCancelamento is V3_RecepcaoEvento.RecepcaoEvento)
                        {
                            var recepcaoEventoSefazV3 = ((V3_RecepcaoEvento.RecepcaoEvento)nfeCancelamento);
                            node = recepcaoEventoSefazV3.nfeRecepcaoEvento(Util.GetXmlStringAs_XmlNode(xmlCancelamento));
                        }
                        else if (nfeCancelamento is V3BA_RecepcaoEvento.RecepcaoEvento)
                        {
                            var recepcaoEventoSefazV3BA = ((V3BA_RecepcaoEvento.RecepcaoEvento)nfeCancelamento);
                            node = recepcaoEventoSefazV3BA.nfeRecepcaoEvento(Util.GetXmlStringAs_XmlNode(xmlCancelamento));
                        }
                        else
                        {
                            var recepcaoEventoSefazV2 = ((V2_RecepcaoEvento.RecepcaoEvento)nfeCancelamento);
                            node = recepcaoEventoSefazV2.nfeRecepcaoEvento(Util.GetXmlStringAs_XmlNode(xmlCancelamento));
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // The request and reply are written to debug files only when
                // ConfiguracaoHost.FlagDebug is on and the reply is not empty.
                if (!string.IsNullOrEmpty(node.OuterXml) && ConfiguracaoHost.FlagDebug)
                {
                    ConfiguracaoHost.SalvarXmlFuncaoDebug("CancelamentoEnvio.xml", xmlCancelamento);
                    ConfiguracaoHost.SalvarXmlFuncaoDebug("RetornoCancelamentoNFeSefaz.xml", node.OuterXml);
                }

                var retorno = LeituraXML(node);

                // For 577, 578 and 579 the Sefaz text in Mensagem is replaced by a
                // clock-difference explanation. It shows DataRegistroEvento from the reply next to
                // DataCriacaoEvento taken locally so the two can be compared.
                if (retorno.Cstat == 577 || retorno.Cstat == 578 || retorno.Cstat == 579)
                {
                    retorno.Mensagem = string.Format("Código Erro: {0}. O horário atual do computador onde está instalado o Host/WebService está diferente em relação ao horário da sefaz. {1}", retorno.Cstat, string.Format("Acerte o horário do computador ou utilize a configuração do programa Host para corrigir a diferença. {0}[Data-Hora Sefaz: {1} Data-Hora Atual Host/WebService: {2}]", Environment.NewLine, retorno.DataRegistroEvento, retorno.DataCriacaoEvento));
                }

                return retorno;
            }
            catch (Exception ex)
            {
                // The original exception is kept as InnerException; the message is whatever
                // TratarMensagensErro.TratarExcecoes builds from it.
                var mensagemErro = TratarMensagensErro.TratarExcecoes(ex);
                throw new Exception(mensagemErro, ex);
            }
        }

        #endregion

        #region : Métodos Privados :

        /// <summary>
        /// Interpretar os dados XML gerados com o arquivo de retorno do SEFAZ.
        /// </summary>
        /// <param name="xmlNode">Arquivo de retorno do SEFAZ.</param>
        private RetornoCancelamento LeituraXML(XmlNode xmlNode)
        {
            // XmlSolicitacaoCancelamento is the evento taken from xmlCancelamento.
            try
            {
                var node = xmlNode;
                var retornoEnvio = new RetornoCancelamento();

                // The evento actually sent in xmlCancelamento, kept unformatted so its signature
                // still verifies.
                var xmlSolicitacaoCancelamento = new XDocument(XDocument.Parse(xmlCancelamento, LoadOptions.PreserveWhitespace).Root.Element(XName.Get("evento", "http://www.portalfiscal.inf.br/nfe")));
                // The creation time is taken when the reply is read, not when the request was
                // built, and is formatted with its UTC offset (zzz).
                dataEvento = Util.GetDateTime(diferencaHora);

                retornoEnvio.DataCriacaoEvento = dataEvento.ToString("yyyy-MM-ddTHH:mm:sszzz");
                retornoEnvio.XmlSolicitacaoCancelamento = xmlSolicitacaoCancelamento.Root.ToString(SaveOptions.DisableFormatting);

                // Nodes are matched by qualified Name, and later values override earlier ones, so
                // Cstat ends as the last cStat met in document order. For example, a root cStat
                // 128 followed by retEvento/infEvento/cStat 135 leaves Cstat at 135, which
                // AtualizaNota accepts as StatusCancelado.
                foreach (XmlNode xmlRetorno in node.ChildNodes)
                {
                    switch (xmlRetorno.Name)
                    {
                        case "cStat":
                            // short.Parse throws on empty or non-numeric text; the catch below
                            // rewraps it.
                            retornoEnvio.Cstat = short.Parse(xmlRetorno.InnerText);
                            break;
                        case "xMotivo":
                            retornoEnvio.Mensagem = xmlRetorno.InnerText;
                            break;
                        case "dhRegEvento":
                            break;
                        case "retEvento":
                            foreach (XmlNode rEventoNode in xmlRetorno.ChildNodes)
                            {
                                switch (rEventoNode.Name)
                                {
                                    case "chNFe":
                                        retornoEnvio.ChaveAcesso = rEventoNode.InnerText;
                                        break;
                                    case "cStat":
                                        retornoEnvio.Cstat = short.Parse(rEventoNode.InnerText);
                                        break;
                                    case "xMotivo":
                                        retornoEnvio.Mensagem = rEventoNode.InnerText;
                                        break;
                                    case "xEvento":
                                        // xEvento appends " <Cstat>-<text>" using the Cstat read
                                        // so far, so the code shown is the event's own only when
                                        // its cStat came first.
                                        retornoEnvio.Mensagem += string.Format(" {0}-{1}", retornoEnvio.Cstat, rEventoNode.InnerText);
                                        break;
                                    case "nProt":
                                        retornoEnvio.NumeroProtocolo = long.Parse(rEventoNode.InnerText);
                                        break;
                                    case "dhRegEvento":
                                        retornoEnvio.DataRegistroEvento = string.Format(rEventoNode.InnerText);
                                        break;
                                    case "infEvento":
                                        foreach (XmlNode item in rEventoNode.ChildNodes)
                                        {
                                            switch (item.Name)
                                            {
                                                case "chNFe":
                                                    retornoEnvio.ChaveAcesso = item.InnerText;
                                                    break;
                                                case "cStat":
                                                    retornoEnvio.Cstat = short.Parse(item.InnerText);
                                                    break;
                                                case "xMotivo":
                                                    retornoEnvio.Mensagem = item.InnerText;
                                                    break;
                                                case "xEvento":
                                                    retornoEnvio.Mensagem += string.Format(" {0}-{1}", retornoEnvio.Cstat, item.InnerText);
                                                    break;
                                                case "nProt":
                                                    retornoEnvio.NumeroProtocolo = long.Parse(item.InnerText);
                                                    break;
                                                case "dhRegEvento":
                                                    retornoEnvio.DataRegistroEvento = string.Format(item.InnerText);
                                                    break;
                                            }
                                        }
                                        break;
                                }
                            }

                            // XmlRetorno keeps the whole retEvento element, which AtualizaNota
                            // passes to GeraXmlProcNFe; with several retEvento elements the last
                            // one wins.
                            retornoEnvio.XmlRetorno = xmlRetorno.OuterXml;
                            break;
                    }
                }

                return retornoEnvio;
            }
            catch (Exception ex)
            {
                // The stack trace goes into the message text and the original is not kept as
                // InnerException; CancelarNFe then wraps this exception again.
                throw new Exception(string.Format("Ocorreram problemas durante a verificacao do retorno. Erro: {0} - StackTrace: {1}", ex.Message, ex.StackTrace));
            }
        }

        #endregion
    }
}
