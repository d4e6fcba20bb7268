/*
 * Builds the XML reply for a note-status query: the caller's message, the query status and the
 * access key, then, when the query succeeded, a note status derived from the cStat of the returned
 * query XML. When a NotaFiscal entity was passed, ToString also writes that derived status into it
 * and reports its protocol, EPEC registration and distribution or cancellation document. Without
 * one, it reports the derived status and the raw query reply. The assembled string goes through
 * ConvertUTF8 and, with the host debug flag on, is saved to a file before being returned.
 */
using MelleVik.Danfe.Utils;
using MelleVik.Modelo.Entidades;
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.ServicoWCF
{
    public class ResultConsultaNFe : ResultPadrao
    {
        /// <summary>
        /// Entity shared with the caller; ToString overwrites its StatusNota, so calling ToString
        /// changes the note the caller holds.
        /// </summary>
        private Modelo.Entidades.NotaFiscal NotaFiscal;
        private StatusConsultaNFe StatusConsultaNFe;
        private string Mensagem;
        private string ChaveAcesso;
        private string xmlRetConsulta;
        public string NumeroRegistroEPEC;
        public string DataHoraRegistroEPEC;

        public ResultConsultaNFe(string chaveAcesso, StatusConsultaNFe statusConsultaNFe, Modelo.Entidades.NotaFiscal notaFiscal, string mensagem, string xmlRetConsulta)
        {
            NotaFiscal = notaFiscal;
            Mensagem = mensagem;
            this.StatusConsultaNFe = statusConsultaNFe;
            ChaveAcesso = chaveAcesso;
            this.xmlRetConsulta = xmlRetConsulta;
        }

        public override string ToString()
        {
            StringBuilder s = new StringBuilder();

            s.Append("<ConsultaNFe>");
            // Only the message is escaped; the access key and the XML strings appended below go in
            // as they are, so embedded XML lands as child markup.
            s.Append("<Mensagem>" + ConverterCaractersEspeciais(Mensagem) + "</Mensagem>");
            s.Append(string.Format("<StatusConsulta>{0}</StatusConsulta>", (int)StatusConsultaNFe));
            s.Append("<ChaveAcessoNota>" + ChaveAcesso + "</ChaveAcessoNota>");

            XElement cStatElement;
            if (!string.IsNullOrEmpty(xmlRetConsulta))
            {
                XDocument xmlRetConsulta = XDocument.Parse(this.xmlRetConsulta);
                XElement raizXMLRetornoConsulta = xmlRetConsulta.Root;
                // Reads the cStat child in the NFe namespace; if the root has none, cStatElement
                // is null and the status stays CriadaParaEnvio.
                cStatElement = raizXMLRetornoConsulta.Element("{http://www.portalfiscal.inf.br/nfe}cStat");
            }
            else
            {
                // No reply text gives a synthetic cStat of 0, which falls to the default branch,
                // so statusNota ends up CriadaParaEnvio.
                cStatElement = new XElement("cStat");
                cStatElement.SetValue("0");
            }

            StatusNota statusNota = StatusNota.CriadaParaEnvio;
            if (cStatElement != null)
            {
                // A cStat that is not an integer makes Convert.ToInt32 throw, so ToString fails
                // instead of returning XML. Example: 150 maps to Autorizada, 104 to
                // NaoExisteNaSefaz and 999 to CriadaParaEnvio.
                int cStat = Convert.ToInt32(cStatElement.Value);
                switch (cStat)
                {
                    case 100:
                    case 150:
                        statusNota = StatusNota.Autorizada;
                        break;
                    case 101:
                    case 151:
                        statusNota = StatusNota.Cancelada;
                        break;
                    case 110:
                    case 303:
                        statusNota = StatusNota.Denegada;
                        break;
                    case 124:
                        statusNota = StatusNota.DuplicidadeCancelamento;
                        break;
                    case 123:
                        statusNota = StatusNota.NaoExisteNaSefaz;
                        break;
                    case 215:
                        statusNota = StatusNota.Rejeitada;
                        break;
                    case 103:
                    case 104:
                    case 105:
                        statusNota = StatusNota.NaoExisteNaSefaz;
                        break;
                    default:
                        statusNota = StatusNota.CriadaParaEnvio;
                        break;
                }
            }

            //Atualiza o status da nota se a consulta foi 'Ok'
            if (this.StatusConsultaNFe == StatusConsultaNFe.Ok)
            {
                if (NotaFiscal != null)
                {
                    NotaFiscal.StatusNota = statusNota;
                    if (!string.IsNullOrEmpty(NotaFiscal.NumeroRegistroEPEC) && !string.IsNullOrEmpty(NotaFiscal.DataHoraRegistroEPEC))
                    {
                        s.Append("<NumeroRegistroEPEC>" + NotaFiscal.NumeroRegistroEPEC + "</NumeroRegistroEPEC>");
                        s.Append("<DataHoraRegistroEPEC>" + NotaFiscal.DataHoraRegistroEPEC + "</DataHoraRegistroEPEC>");
                    }
                    // A cancelled note reports its cancellation document under
                    // XmlDistribuicaoNota; any other status reports the distribution document.
                    string xml = NotaFiscal.StatusNota == StatusNota.Cancelada ? NotaFiscal.DocCancelamentoNota : NotaFiscal.DocDistribuicaoNota;
                    s.Append("<NumeroProtocolo>");
                    s.Append(NotaFiscal.NumeroProtocolo);
                    s.Append("</NumeroProtocolo>");
                    s.Append("<XmlDistribuicaoNota>" + xml + "</XmlDistribuicaoNota>");
                    // The raw query reply is added only when no distribution document exists, and
                    // this is checked even when the cancellation document was chosen above.
                    if (NotaFiscal.DocDistribuicaoNota == null)
                    {
                        s.Append("<XmlRetConsulta>" + xmlRetConsulta + "</XmlRetConsulta>");
                    }
                    s.Append(string.Format("<StatusNota>{0}</StatusNota>", (int)NotaFiscal.StatusNota));
                }

                else
                {
                    s.Append(string.Format("<StatusNota>{0}</StatusNota>", (int)statusNota));
                    s.Append("<XmlRetConsulta>" + xmlRetConsulta + "</XmlRetConsulta>");
                }
            }

            s.Append("</ConsultaNFe>");
            string result = ConvertUTF8(s.ToString());
            if (ConfiguracaoHost.FlagDebug) ConfiguracaoHost.SalvarXmlFuncaoDebug("RetornoConsultarNFeHost.xml", result);
            return result;
        }
    }
}
