/*
 * Serializes a recipient-manifestation outcome into a ManifestacaoDestinatario XML string; the
 * ManifestacaoDestinatario web method returns this text for both Ok and Erro results.
 */
using System.Text;
namespace MelleVik.Aplicacao.ServicoWCF
{
    public class ResultManifestacaoDestinatario : ResultPadrao
    {
        #region Objetos Globais
        private string xmlRetorno;
        private string mensagem;
        private string cStat;
        private readonly StatusManifestacao statusManifestacao;
        #endregion

        #region Construtores

        public ResultManifestacaoDestinatario(StatusManifestacao status, string mensagem,string cstat, string xmlRetorno)
        {
            statusManifestacao = status;
            this.mensagem = mensagem;
            cStat = cstat;
            this.xmlRetorno = xmlRetorno;
        }

        #endregion


        /// <summary>
        /// Status is the enum's integer value. For Ok only, StatusNota carries the cStat text and
        /// XmlRetorno embeds the returned XML unchanged; only the message passes through
        /// ConverterCaractersEspeciais.
        /// </summary>
        public override string ToString()
        {
            StringBuilder s = new StringBuilder();
            s.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            s.Append("<ManifestacaoDestinatario>");
            s.Append(string.Format("<Mensagem>{0}</Mensagem>", ConverterCaractersEspeciais(mensagem)));
            s.Append(string.Format("<Status>{0}</Status>", (int)statusManifestacao));
            if (statusManifestacao == StatusManifestacao.Ok)
            {
                s.Append(string.Format("<StatusNota>{0}</StatusNota>",cStat));
                s.Append(string.Format("<XmlRetorno>{0}</XmlRetorno>", xmlRetorno));
            }
            s.Append("</ManifestacaoDestinatario>");
            return ConvertUTF8(s.ToString());
        }
    }
}
