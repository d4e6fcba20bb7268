/*
 * Serializes the result of an NF-e download into a DownloadNFe XML string; the DownloadNFe web
 * method returns this text for both Ok and Erro outcomes.
 */
using System.Text;

namespace MelleVik.Aplicacao.ServicoWCF
{
    public class ResultDownloadNFe : ResultPadrao
    {
        #region Objetos Globais

        private string xmlRetorno;
        private string mensagem;
        private readonly StatusDownloadNFe statusDownloadNFe;
        #endregion

        #region Construtores

        public ResultDownloadNFe(StatusDownloadNFe status, string mensagem, string xmlRetorno)
        {
            statusDownloadNFe = status;
            this.mensagem = mensagem;
            this.xmlRetorno = xmlRetorno;
        }
        #endregion

        /// <summary>
        /// Status is the enum's integer value. Only the message passes through
        /// ConverterCaractersEspeciais, and xmlRetorno is embedded unchanged only for Ok, so
        /// whatever XML an Erro result carries is never written.
        /// </summary>
        public override string ToString()
        {
            StringBuilder s = new StringBuilder();
            s.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            s.Append("<DownloadNFe>");
            s.Append(string.Format("<Mensagem>{0}</Mensagem>", ConverterCaractersEspeciais(mensagem)));
            s.Append(string.Format("<Status>{0}</Status>", (int)statusDownloadNFe));
            if (statusDownloadNFe == StatusDownloadNFe.Ok)
            {
                s.Append(string.Format("<XmlRetorno>{0}</XmlRetorno>", xmlRetorno));
            }
            s.Append("</DownloadNFe>");
            return ConvertUTF8(s.ToString());
        }
    }
}
