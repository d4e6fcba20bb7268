/*
 * Builds the XML reply text for a send attempt from its status, message, certificate warning, web
 * service URL, receipt and the notes of the lot.
 */
using System.Text;
using MelleVik.Modelo.Entidades.NFSe;

namespace MelleVik.Aplicacao.ServicoWCF.NFSePadrao
{
    public class ResultEnvioLoteNFSePadrao : ResultPadrao
    {
        public ResultEnvioLoteNFSePadrao(StatusEnvioLote statusLote, string mensagemLote, LoteNFSe lote, WebServiceNFSe webServiceXml)
        {
            StatusLote = statusLote;
            MensagemLote = mensagemLote;
            LoteRetorno = lote;
            WebServiceNFSe = webServiceXml;
        }

        /// <summary>
        /// Only the constructor sets these private values. NumeroRecibo and
        /// MensagemCertificadoExpirado are public so callers can set them after construction.
        /// </summary>
        private StatusEnvioLote StatusLote { set; get; }
        private string MensagemLote { set; get; }
        public string NumeroRecibo { set; get; }
        private LoteNFSe LoteRetorno { set; get; }
        private WebServiceNFSe WebServiceNFSe { set; get; }
        public string MensagemCertificadoExpirado { get; set; }

        /// <summary>
        /// The document is assembled by string concatenation. Values such as MensagemNota and
        /// RetNotaXmlAutorizado are inserted as raw text, so XML content in them becomes nested
        /// markup.
        /// </summary>
        public override string ToString()
        {

            StringBuilder x = new StringBuilder();
            x.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            x.Append("<EnvioLote>");
            // The status is written as its numeric enum value.
            x.Append(string.Format("<StatusLote>{0}</StatusLote>", (int)StatusLote));
            // The certificate warning is appended directly after the message. It starts with a
            // space when present.
            x.Append(string.Format("<MensagemStatus>{0}{1}</MensagemStatus>", MensagemLote, MensagemCertificadoExpirado));
            x.Append(string.Format("<WebServiceUtilizado>{0}</WebServiceUtilizado>", WebServiceNFSe != null ? WebServiceNFSe.URL : string.Empty));
            // The receipt appears only for sent lots. A null receipt writes an empty element.
            if (StatusLote == StatusEnvioLote.Enviado)
            {
                x.Append(string.Format("<NumeroRecibo>{0}</NumeroRecibo>", NumeroRecibo));
            }
            x.Append("<NotasDoLote>");
            // A null lot, as in an early failure, still produces an empty NotasDoLote element.
            if (LoteRetorno != null)
            {
                foreach (NotaFiscalServico item in LoteRetorno.ListaDeNotasFiscaisServico)
                {
                    x.Append("<Nota>");
                    x.Append("<NumeroRps>");
                    x.Append(item.NumeroRps);
                    x.Append("</NumeroRps>");
                    x.Append("<StatusNota>");
                    x.Append((int)item.StatusNota);
                    x.Append("</StatusNota>");
                    x.Append("<MensagemNota>");
                    x.Append(item.MensagemNota);
                    x.Append("</MensagemNota>");
                    x.Append("<RetNotaXmlAutorizado>");
                    x.Append(item.RetNotaXmlAutorizado);
                    x.Append("</RetNotaXmlAutorizado>");
                    x.Append("<XmlNota>");
                    // The authorized XML takes priority, and the original NotaXml is used only
                    // when the authorized XML is null.
                    x.Append(item.NotaXmlAutorizado ?? item.NotaXml);
                    x.Append("</XmlNota>");
                    x.Append("</Nota>");
                }
            }
            x.Append("</NotasDoLote>");
            x.Append("</EnvioLote>");

            // ConvertUTF8 is inherited from ResultPadrao.
            return ConvertUTF8(x.ToString());
        }
    }
}
