/*
 * Serializes the result of sending an NF-e event into a RetEnvioEventoNFe XML string, always
 * echoing the XML that was sent and adding the reply details only when the status is Ok.
 */
using System.Text;

namespace MelleVik.Aplicacao.ServicoWCF
{
    public class ResultEnvioEventoNFe : ResultPadrao
    {
        #region Objetos Globais
        private readonly string xmlRetorno;
        private readonly string mensagem;
        private readonly string cStat;
        private readonly string chaveAcesso;
        /// <summary>
        /// Status reuses StatusConsultaNFe; its integer value is written as Status.
        /// </summary>
        private StatusConsultaNFe statusEnvioEvento;
        private readonly string xmlEnvio;
        #endregion

        #region Construtores Públicos
        public ResultEnvioEventoNFe(StatusConsultaNFe status, string mensagem, string chaveAcesso,
                                    string cStat, string xmlRetorno, string xmlEnvio)
        {
            statusEnvioEvento = status;
            this.mensagem = mensagem;
            this.chaveAcesso = chaveAcesso;
            this.cStat = cStat;
            this.xmlRetorno = xmlRetorno;
            this.xmlEnvio = xmlEnvio;
        }
        #endregion
        
        /// <summary>
        /// Each element is written on its own line. ChaveAcessoNota and XmlEnviado appear for every
        /// status, while StatusNota and XmlRetornoEnvio appear only for Ok. Everything except the
        /// message is inserted without passing through ConverterCaractersEspeciais, so both XML
        /// fields appear as nested markup.
        /// </summary>
        public override string ToString()
        {
            var s = new StringBuilder();
            s.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            s.AppendLine("<RetEnvioEventoNFe>");
            s.AppendLine("<Mensagem>"+ ConverterCaractersEspeciais(mensagem) +"</Mensagem>");
            s.AppendLine(string.Format("<Status>{0}</Status>",(int) statusEnvioEvento));
            s.AppendLine("<ChaveAcessoNota>" + chaveAcesso + "</ChaveAcessoNota>");
            if (statusEnvioEvento == StatusConsultaNFe.Ok)
            {   
                s.AppendLine("<StatusNota>" + cStat + "</StatusNota>");
                s.AppendLine("<XmlRetornoEnvio>" + xmlRetorno + "</XmlRetornoEnvio>");
            }
            s.AppendLine("<XmlEnviado>" + xmlEnvio + "</XmlEnviado>");
            s.AppendLine("</RetEnvioEventoNFe>");

            return ConvertUTF8(s.ToString());
        }
    }
}
