/*
 * Serializes a CT-e distribution outcome into a DistribuicaoCTe XML string, including the returned
 * XML only when the status is Ok.
 */
using System.Text;

namespace MelleVik.Aplicacao.ServicoWCF
{
    public class ResultDistribuicaoCTe:ResultPadrao
    {
        #region Objetos Globais
        private string xmlRetorno;
        private string mensagem;
        private readonly StatusDistribuicaoCTe statusDistribuicaoDFe;
        #endregion

        #region Construtores

        public ResultDistribuicaoCTe(StatusDistribuicaoCTe status, string mensagem, string xmlRetorno)
        {
            statusDistribuicaoDFe = status;
            this.mensagem = mensagem;
            this.xmlRetorno = xmlRetorno;
        }

        #endregion
        
        /// <summary>
        /// Status is written as the enum's integer value. Only the message passes through
        /// ConverterCaractersEspeciais, while xmlRetorno is inserted unchanged as nested markup.
        /// For any status other than Ok, xmlRetorno is left out entirely.
        /// </summary>
        public override string ToString()
        {
            var s = new StringBuilder();
            s.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            s.Append("<DistribuicaoCTe>");
            s.Append(string.Format("<Mensagem>{0}</Mensagem>", ConverterCaractersEspeciais(mensagem)));
            s.Append(string.Format("<Status>{0}</Status>", (int)statusDistribuicaoDFe));
            if (statusDistribuicaoDFe == StatusDistribuicaoCTe.Ok)
            {
                s.Append(string.Format("<XmlRetorno>{0}</XmlRetorno>", xmlRetorno));
            }
            s.Append("</DistribuicaoCTe>");
            return ConvertUTF8(s.ToString());
        }
    }
}
