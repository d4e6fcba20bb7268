/*
 * Sends an already built correction-letter event XML to an event reception web service and reads
 * the reply into a RetornoCartaCorrecao. The constructor gets the client from the factory using
 * the schema version, state and proxy, then binds the URL and certificate. RetCartaCorrecaoNFe
 * sets the process-wide security protocol, picks the call by schema version and, for v4_00_BA, by
 * the client's runtime type, then passes the reply node to LeituraXML. Status codes 577 to 579 get
 * a replacement message comparing Sefaz and local times. Every failure is passed through
 * TratarMensagensErro.TratarExcecoes and rethrown with the original as the inner exception.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Web.Services.Protocols;
using System.Xml.Linq;
using MelleVik.Aplicacao.Sefaz.FabricaWebService;
using MelleVik.Modelo;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Aplicacao.Sefaz
{
    public class CartaCorrecaoNFe
    {
        private readonly string chaveAcesso;
        private readonly string correcao;
        private readonly int tipoAmbiente;
        private Emitente emitente;
        private readonly string numeroLote;
        private readonly int sequenciaEvento;
        private readonly X509Certificate2 certificado;
        private SoapHttpClientProtocol nfeCartaCorrecao;
        private TimeSpan diferencaHora;
        /// <summary>
        /// Overwritten with DateTime.Now on every read, and reported as DataCriacaoEvento.
        /// </summary>
        private DateTime dataEvento;
        private readonly ConfiguracaoProxy configProxy;
        private readonly string xmlCartaCorrecao;

        public CartaCorrecaoNFe(string _chaveAcesso, string _numeroLote, string _correcao, int _tipoAmbiente, X509Certificate2 _certificadoX509, Emitente _emitente, string _urlWebService, TimeSpan _diferencaHora, ConfiguracaoProxy _proxy, int _sequenciaEvento, string _xmlCartaCorrecao)
        {
            chaveAcesso = _chaveAcesso;
            correcao = _correcao;
            this.tipoAmbiente = _tipoAmbiente;
            this.emitente = _emitente;
            certificado = _certificadoX509;
            this.numeroLote = _numeroLote;
            diferencaHora = _diferencaHora;
            configProxy = _proxy;
            this.sequenciaEvento = _sequenciaEvento;
            this.xmlCartaCorrecao = _xmlCartaCorrecao;
            // The client type returned here must be one of the types the switch in
            // RetCartaCorrecaoNFe casts to.
            this.nfeCartaCorrecao = new FabricaWebService.FabricaWebService().ObterRecepcaoEvento(_emitente.VersaoSchema, _emitente.Estado, _proxy, false);
            this.nfeCartaCorrecao.Url = _urlWebService;
            this.nfeCartaCorrecao.ClientCertificates.Add(certificado);
        }

        public RetornoCartaCorrecao RetCartaCorrecaoNFe()
        {
            try
            {
                System.Net.ServicePointManager.SecurityProtocol = Util.DefinirProtocoloSeguranca(emitente, TipoWebService.WS_RecepcaoEvento);

                XmlNode nodoEnvioCCe = null;
                
                // v4_00 casts to NFeRecepcaoEvento4 directly. v4_00_BA tries three client types in
                // order, and if none matches, nodoEnvioCCe stays null and LeituraXML fails on it.
                // Any other version throws ArgumentOutOfRangeException, which also goes through
                // the catch below.
                switch (emitente.VersaoSchema)
                {
                    case VersaoSchema.v4_00:
                        V4_RecepcaoEvento.NFeRecepcaoEvento4 servico4 = (V4_RecepcaoEvento.NFeRecepcaoEvento4)nfeCartaCorrecao;
                        nodoEnvioCCe = servico4.nfeRecepcaoEvento(Util.GetXmlStringAs_XmlNode(xmlCartaCorrecao));
                        break;

                    case VersaoSchema.v4_00_BA:
                        if (nfeCartaCorrecao is V3_RecepcaoEvento.RecepcaoEvento == true)
                        {
                            V3_RecepcaoEvento.RecepcaoEvento servico3 = (V3_RecepcaoEvento.RecepcaoEvento)nfeCartaCorrecao;
                            nodoEnvioCCe = servico3.nfeRecepcaoEvento(Util.GetXmlStringAs_XmlNode(xmlCartaCorrecao));
                        }
                        else if (nfeCartaCorrecao is V3BA_RecepcaoEvento.RecepcaoEvento == true)
                        {
                            V3BA_RecepcaoEvento.RecepcaoEvento servico3 = (V3BA_RecepcaoEvento.RecepcaoEvento)nfeCartaCorrecao;
                            nodoEnvioCCe = servico3.nfeRecepcaoEvento(Util.GetXmlStringAs_XmlNode(xmlCartaCorrecao));
                        }
                        else if (nfeCartaCorrecao is V2_RecepcaoEvento.RecepcaoEvento == true)
                        {
                            V2_RecepcaoEvento.RecepcaoEvento servico2 = (V2_RecepcaoEvento.RecepcaoEvento)nfeCartaCorrecao;
                            nodoEnvioCCe = servico2.nfeRecepcaoEvento(Util.GetXmlStringAs_XmlNode(xmlCartaCorrecao));
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                RetornoCartaCorrecao retorno = LeituraXML(nodoEnvioCCe);

                // For these codes the Sefaz reason is replaced. DataRegistroEvento comes from the
                // reply's event dhRegEvento, and DataCriacaoEvento comes from the local clock at
                // read time.
                if (retorno.Cstat == 577 || retorno.Cstat == 578 || retorno.Cstat == 579)
                {
                    retorno.Mensagem = string.Format("Código Erro: {0}. O horário atual do computador onde está instalado o Host/WebService está diferente em relação ao horário da sefaz. {1}",
                        retorno.Cstat, string.Format("Acerte o horário do computador ou utilize a configuração do programa Host para corrigir a diferença.   {0}[Data-Hora Sefaz: {1} Data-Hora Atual Host/WebService: {2}]",
                        Environment.NewLine, retorno.DataRegistroEvento, retorno.DataCriacaoEvento));
                }

                return retorno;
            }
            catch (Exception ex)
            {
                string erro = TratarMensagensErro.TratarExcecoes(ex);
                throw new Exception(erro, ex);
            }
        }

        /// <summary>
        /// Ler e retornar o XML de retorno enviado pelo SEFAZ
        /// </summary>
        private RetornoCartaCorrecao LeituraXML(XmlNode xmlNode)
        {
            try
            {
                // With the "zzz" specifier the creation time is local time followed by its UTC
                // offset, such as "-03:00".
                dataEvento = DateTime.Now;

                XmlNode root = xmlNode;

                RetornoCartaCorrecao retorno = new RetornoCartaCorrecao();

                // XmlSolicitacaoCartaCorrecao is the evento actually sent in xmlCartaCorrecao, kept
                // unformatted so its signature still verifies.
                XDocument createXmlSolicitacao = new XDocument(XDocument.Parse(xmlCartaCorrecao, LoadOptions.PreserveWhitespace).Root.Element(XName.Get("evento", "http://www.portalfiscal.inf.br/nfe")));



                retorno.DataCriacaoEvento = dataEvento.ToString("yyyy-MM-ddTHH:mm:sszzz");
                // If the request root has no evento child in the nfe namespace, Root is null here
                // and the read fails with the wrapped Exception.
                retorno.XmlSolicitacaoCartaCorrecao = createXmlSolicitacao.Root.ToString(SaveOptions.DisableFormatting);

                // Children are handled in document order, and later values overwrite earlier ones.
                // When retEvento follows the lot's cStat and xMotivo, the event's values replace
                // them. The top-level dhRegEvento is ignored.
                foreach (XmlNode childNode in root.ChildNodes) //LOTE
                    switch (childNode.Name)
                    {
                        case "cStat":
                            // short.Parse throws on non-numeric text, and the catch below wraps
                            // that error.
                            retorno.Cstat = short.Parse(childNode.InnerText);
                            break;
                        case "xMotivo":
                            retorno.Mensagem = childNode.InnerText;
                            break;
                        case "dhRegEvento":
                            break;
                        case "retEvento":
                            // Only the first child of retEvento is searched. xEvento appends "
                            // status-text" using whatever Cstat has been read so far: with Cstat
                            // 135 and xEvento "E" it adds " 135-E".
                            foreach (XmlNode aux in childNode.FirstChild.ChildNodes)
                                switch (aux.Name)
                                {
                                    case "chNFe":
                                        retorno.ChaveAcesso = aux.InnerText;
                                        break;

                                    case "cStat":
                                        retorno.Cstat = short.Parse(aux.InnerText);
                                        break;

                                    case "xMotivo":
                                        retorno.Mensagem = aux.InnerText;
                                        break;

                                    case "xEvento":
                                        retorno.Mensagem += string.Format(" {0}-{1}", retorno.Cstat, aux.InnerText);
                                        break;

                                    case "nProt":
                                        retorno.NumeroProtocolo = long.Parse(aux.InnerText);
                                        break;

                                    case "dhRegEvento":
                                        retorno.DataRegistroEvento = string.Format(aux.InnerText);
                                        break;

                                }

                            // XmlRetorno holds only the retEvento element, not the whole reply;
                            // with several retEvento children the last one wins.
                            retorno.XmlRetorno = childNode.OuterXml;
                            break;
                    }

                return retorno;

            }

            catch (Exception ex)
            {
                throw new Exception(string.Format("Ocorreram problemas durante a verificacao do retorno. Erro: {0} - StackTrace: {1}", ex.Message, ex.StackTrace));
            }
        }
    }

    /// <summary>
    /// Cstat is a short, so these int constants compare with it through widening.
    /// </summary>
    public class RetornoCartaCorrecao
    {
        public const int StatusRegistradoVinculado = 135;
        public const int StatusRegistradoNaoVinculado = 136;
        public const int StatusLoteEventoProcessado = 129;

        public string XmlSolicitacaoCartaCorrecao { get; set; }
        public string XmlRetorno { get; set; }
        public string DataRegistroEvento { get; set; }
        public string DataCriacaoEvento { get; set; }
        public string Mensagem { get; set; }
        public short Cstat { get; set; }
        public string ChaveAcesso { get; set; }
        public long NumeroProtocolo { get; set; }
    }
}
