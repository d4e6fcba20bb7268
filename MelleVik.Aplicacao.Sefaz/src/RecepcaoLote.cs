/*
 * Sends a generated NF-e lote to the authorization web service and records the answer. The
 * constructor fixes the client, its URL (taken from the lote's WebService) and the certificate.
 * EnviarLote picks the client call by schema version and passes the returned XML to
 * RetornoEnvioLote. Its CStat then drives ObterStatusLote and LoteRecebidoPelaSefaz. Those two
 * only answer meaningfully after EnviarLote has run: before that, CStat is null and they report
 * ProblemasComEnvio and false.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Linq;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Aplicacao.Sefaz
{
    public class RecepcaoLote
    {
        private readonly Lote lote;
        private readonly X509Certificate2 certificadoX509;
        private SoapHttpClientProtocol servicoClient;
        private ConfiguracaoProxy proxy;

        /// <summary>
        /// This public field is filled in place by EnviarLote and created only once. A second send
        /// overwrites most values, but DhRecbto and TMed keep their earlier values unless the new
        /// reply has cStat 103.
        /// </summary>
        public RetEnvioLote RetornoEnvioLote = new RetEnvioLote();

        /// <summary>
        /// These codes are compared as strings, so the reply text must match exactly, with no
        /// padding or leading zeros.
        /// </summary>
        const string LoteRecebidoComSucesso = "103";
        private const string LoteProcessado = "104";


        public RecepcaoLote(Lote lote, X509Certificate2 certificadoX509, ConfiguracaoProxy proxy)
        {
            this.lote = lote;
            this.certificadoX509 = certificadoX509;
            this.proxy = proxy;

            servicoClient = new FabricaWebService.FabricaWebService().ObterRecepcaoLote(this.lote.Emitente.VersaoSchema, lote.Emitente.Estado, proxy);
            servicoClient.Url = lote.WebService.URL;
            servicoClient.ClientCertificates.Add(certificadoX509);
        }

        public void EnviarLote()
        {
            // SecurityProtocol is a process-wide static, so this choice also applies to any other
            // connection opened later in the same process.
            ServicePointManager.SecurityProtocol = Util.DefinirProtocoloSeguranca(lote.Emitente, TipoWebService.Conexao);
            XmlNode retorno = null;
            try
            {
                // For v310 the concrete client type decides which generated proxy is called;
                // V2_Autorizacao is the fallback, so any other client type fails at that cast. A
                // version with no case leaves retorno null and ends in the ApplicationException
                // below.
                switch (lote.Emitente.VersaoSchema)
                {
                    case VersaoSchema.v200:
                        retorno = ((V4_Autorizacao.NFeAutorizacao4)servicoClient).nfeAutorizacaoLote(Util.GetXmlStringAs_XmlNode(lote.XmlLoteGerado));
                        break;

                    case VersaoSchema.v310:


                        if (servicoClient is V3_Autorizacao.NfeAutorizacao3)
                        {
                            retorno = ((V3_Autorizacao.NfeAutorizacao3)servicoClient).nfeAutorizacaoLote(Util.GetXmlStringAs_XmlNode(lote.XmlLoteGerado));
                        }
                        else if (servicoClient is V3BA_Autorizacao.NfeAutorizacao)
                        {
                            retorno = ((V3BA_Autorizacao.NfeAutorizacao)servicoClient).nfeAutorizacaoLote(Util.GetXmlStringAs_XmlNode(lote.XmlLoteGerado));
                        }
                        else
                        {
                            retorno = ((V2_Autorizacao.NfeAutorizacao)servicoClient).nfeAutorizacaoLote(Util.GetXmlStringAs_XmlNode(lote.XmlLoteGerado));
                        }
                        break;
                    case VersaoSchema.v400:
                        retorno = ((V4_Autorizacao.NFeAutorizacao4)servicoClient).nfeAutorizacaoLote(Util.GetXmlStringAs_XmlNode(lote.XmlLoteGerado));
                        break;
                }

                if (retorno != null && retorno.OuterXml != null)
                {
                    // The debug copy is saved before parsing, so it is kept even when the reply
                    // then fails to parse.
                    if (ConfiguracaoHost.FlagDebug) ConfiguracaoHost.SalvarXmlFuncaoDebug("RetornoEnvioLoteSefaz.xml", retorno.OuterXml);
                    RetornoEnvioLote.ObterRetornoServico(retorno.OuterXml);
                }
                else
                {
                    throw new ApplicationException("O Sefaz não retornou o XML do envio de lote.");
                }
            }
            catch (Exception excecao)
            {
                // Every failure, including the ApplicationException above and parse errors from
                // ObterRetornoServico, becomes a new Exception with the URL appended; the original
                // exception is not kept as inner.
                var msgTratamento = TratarMensagensErro.TratarExcecoes(excecao);
                throw new Exception(msgTratamento + " - URL: " + servicoClient.Url);
            }
        }

        public StatusLote ObterStatusLote()
        {
            // "103" maps to EnviadoSucesso and "104" to Autorizado; anything else, including a
            // null CStat, maps to ProblemasComEnvio.
            if (RetornoEnvioLote.CStat == LoteRecebidoComSucesso)
            {
                return StatusLote.EnviadoSucesso;
            }

            if (RetornoEnvioLote.CStat == LoteProcessado)
            {
                return StatusLote.Autorizado;
            }

            return StatusLote.ProblemasComEnvio;
        }

        public bool LoteRecebidoPelaSefaz()
        {
            bool loteRecebido = false;
            if (RetornoEnvioLote.CStat == LoteRecebidoComSucesso || RetornoEnvioLote.CStat == LoteProcessado)
            {
                loteRecebido = true;
            }
            return loteRecebido;
        }


        /// <summary>
        /// Holds the values read from one authorization reply; the setters are internal, so only
        /// this assembly fills them.
        /// </summary>
        public class RetEnvioLote
        {
            public string XmlRetornoServico { get; internal set; }
            public string CStat { get; internal set; }
            public string XMotivo { get; internal set; }
            public string VerAplic { get; internal set; }
            public string CUf { get; internal set; }
            public string NRec { get; internal set; }
            public string DhRecbto { get; internal set; }
            public string TMed { get; internal set; }

            public void ObterRetornoServico(string xmlRetorno)
            {
                // XDocument.Parse throws on malformed XML, and that exception reaches EnviarLote's
                // catch.
                var xDoc = XDocument.Parse(xmlRetorno);
                var element = xDoc.Root;

                if (element == null)
                {
                    throw new ApplicationException("Ocorreram problemas ao ler o retorno do envio de lotes: " + XmlRetornoServico);
                }

                // Elements are looked up only as direct children of the root, in the NF-e
                // namespace. cStat, xMotivo, cUF and verAplic must be present, because their Value
                // is read without a null check.
                var verAplic = element.Element("{http://www.portalfiscal.inf.br/nfe}verAplic");
                var cStat = element.Element("{http://www.portalfiscal.inf.br/nfe}cStat");
                var xMotivo = element.Element("{http://www.portalfiscal.inf.br/nfe}xMotivo");
                var cUf = element.Element("{http://www.portalfiscal.inf.br/nfe}cUF");
                var dhRecbto = element.Element("{http://www.portalfiscal.inf.br/nfe}dhRecbto");

                XmlRetornoServico = xmlRetorno;
                CStat = cStat.Value;
                XMotivo = xMotivo.Value;
                CUf = cUf.Value;
                VerAplic = verAplic.Value;
                // The receipt number stays "0" whenever the status is not 103.
                NRec = "0"; //Evitar erro, caso o valor nao exista

                if (CStat == LoteRecebidoComSucesso)
                {
                    var infRec = element.Element("{http://www.portalfiscal.inf.br/nfe}infRec");
                    // Parsing through long normalizes the number, so "000000123" becomes "123",
                    // and a non-numeric nRec throws. With status 103, infRec and its tMed child
                    // must exist.
                    NRec = long.Parse(infRec.Element("{http://www.portalfiscal.inf.br/nfe}nRec").Value).ToString();
                    DhRecbto = dhRecbto?.Value;
                    TMed = infRec.Element("{http://www.portalfiscal.inf.br/nfe}tMed").Value;
                }
            }
        }
    }
}
