/*
 * Serializes the outcome of an NF-e correction-letter request into a CartaCorrecaoNFe XML string;
 * StatusNota and XmlRetornoConsulta are added only when the status is Ok.
 */
using System.Text;

namespace MelleVik.Aplicacao.ServicoWCF
{
    public class ResultCartaCorrecaoNFe : ResultPadrao
    {
        #region Objetos Globais
        private string xmlRetorno;
        private string mensagem;
        private string cStat;
        private string chaveAcesso;
        /// <summary>
        /// This type uses StatusConsultaNFe, and the integer value of that enum is what is written
        /// as Status.
        /// </summary>
        private readonly StatusConsultaNFe statusCartaCorrecao;
        #endregion Objetos Globais

        #region Construtores Públicos
        public ResultCartaCorrecaoNFe(StatusConsultaNFe status, string mensagem, string chaveAcesso, string cstat, string xmlRetorno)
        {
            statusCartaCorrecao = status;
            this.mensagem = mensagem;
            cStat = cstat;
            this.chaveAcesso = chaveAcesso;
            this.xmlRetorno = xmlRetorno;
        }
        #endregion Construtores Públicos

        /// <summary>
        /// Only the message passes through ConverterCaractersEspeciais. The access key, cStat and
        /// returned XML are inserted as given, so xmlRetorno appears as nested markup inside
        /// XmlRetornoConsulta. The whole text is then passed to ConvertUTF8.
        /// </summary>
        public override string ToString()
        {
            StringBuilder s = new StringBuilder();
            s.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            s.Append("<CartaCorrecaoNFe>");
            s.Append(string.Format("<Mensagem>{0}</Mensagem>", ConverterCaractersEspeciais(mensagem)));
            s.Append(string.Format("<Status>{0}</Status>", (int)statusCartaCorrecao));
            s.Append(string.Format("<ChaveAcessoNota>{0}</ChaveAcessoNota>", chaveAcesso));
            
            if (statusCartaCorrecao == StatusConsultaNFe.Ok)
            {
                s.Append(string.Format("<StatusNota>{0}</StatusNota>", cStat));
                s.Append(string.Format("<XmlRetornoConsulta>{0}</XmlRetornoConsulta>", xmlRetorno));
            }
            s.Append("</CartaCorrecaoNFe>");

            return ConvertUTF8(s.ToString());
        }
    }
}
