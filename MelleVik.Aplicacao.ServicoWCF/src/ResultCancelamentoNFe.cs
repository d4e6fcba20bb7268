/*
 * Serializes a cancellation outcome into an XML string with a UTF-8 declaration. The message,
 * numeric status and access key are always written. The note status and the SEFAZ reply are added
 * only when the status is Ok.
 */
using MelleVik.Modelo.Entidades;
using System.Text;



namespace MelleVik.Aplicacao.ServicoWCF
{
    public class ResultCancelamentoNFe : ResultPadrao
    {
        private string xmlRetorno;
        private string mensagem;
        private string cStat;
        private string chaveAcesso;
        private readonly StatusConsultaNFe statusCancelamento;

        public ResultCancelamentoNFe(StatusConsultaNFe status, string mensagem, string chaveAcesso, string cstat, string xmlRetorno)
        {
            statusCancelamento = status;
            this.mensagem = mensagem;
            this.cStat = cstat;
            this.chaveAcesso = chaveAcesso;
            this.xmlRetorno = xmlRetorno;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            sb.Append("<CancelamentoNFe>");
            // Only the message is escaped; the access key, cStat and reply XML are inserted as
            // given, so the reply stays nested as real elements.
            sb.Append(string.Format("<Mensagem>{0}</Mensagem>", ConverterCaractersEspeciais(this.mensagem)));
            sb.Append(string.Format("<Status>{0}</Status>", (int)this.statusCancelamento));
            sb.Append(string.Format("<ChaveAcessoNota>{0}</ChaveAcessoNota>", this.chaveAcesso));
            if (this.statusCancelamento == StatusConsultaNFe.Ok)
            {
                sb.Append(string.Format("<StatusNota>{0}</StatusNota>", this.cStat));
                sb.Append(string.Format("<XmlRetornoConsulta>{0}</XmlRetornoConsulta>", this.xmlRetorno));
            }
            sb.Append("</CancelamentoNFe>");

            // After ConvertUTF8, the text is also written to a debug file when
            // ConfiguracaoHost.FlagDebug is set.
            string xmlRetornoCancelamentoLote = ConvertUTF8(sb.ToString());

            if (ConfiguracaoHost.FlagDebug) ConfiguracaoHost.SalvarXmlFuncaoDebug("RetornoCancelamentoNFeHost.xml", xmlRetornoCancelamentoLote);
            return xmlRetornoCancelamentoLote;
        }
    }
}
