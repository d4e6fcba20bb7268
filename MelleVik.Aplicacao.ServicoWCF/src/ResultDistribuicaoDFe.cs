/*
 * Serializes a DF-e distribution outcome into a DistribuicaoDFe XML string, including the returned
 * XML only when the status is Ok.
 */
using System.Text;

namespace MelleVik.Aplicacao.ServicoWCF
{
    public class ResultDistribuicaoDFe:ResultPadrao
    {
        #region Objetos Globais
        private readonly string xmlRetorno;
        private readonly string mensagem;
        private readonly StatusDistribuicaoDFe statusDistribuicaoDFe;
        #endregion

        #region Construtores

        public ResultDistribuicaoDFe(StatusDistribuicaoDFe status, string mensagem, string xmlRetorno)
        {
            statusDistribuicaoDFe = status;
            this.mensagem = mensagem;
            this.xmlRetorno = xmlRetorno;
        }

        #endregion
        
        /// <summary>
        /// Status is written as the enum's integer value. Only the message passes through
        /// ConverterCaractersEspeciais, while xmlRetorno is inserted unchanged as nested markup.
        /// For any status other than Ok, xmlRetorno is left out, and the result is passed to
        /// ConvertUTF8.
        /// </summary>
        public override string ToString()
        {
            var s = new StringBuilder();
            s.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            s.Append("<DistribuicaoDFe>");
            s.Append(string.Format("<Mensagem>{0}</Mensagem>", ConverterCaractersEspeciais(mensagem)));
            s.Append(string.Format("<Status>{0}</Status>", (int)statusDistribuicaoDFe));
            if (statusDistribuicaoDFe == StatusDistribuicaoDFe.Ok)
            {
                s.Append(string.Format("<XmlRetorno>{0}</XmlRetorno>", xmlRetorno));
            }
            s.Append("</DistribuicaoDFe>");
            return ConvertUTF8(s.ToString());
        }
    }
}
