/*
 * Serializes a CT-e event outcome into an EventoCTe XML string. The output has a StatusNota whose
 * value is fixed by the status alone, and the returned XML is included only on success.
 */
using System.Text;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Aplicacao.ServicoWCF
{
    public class ResultEventoCTe:ResultPadrao
    {
        #region Objetos Globais
        private readonly string xmlRetorno;
        private readonly string mensagem;
        private readonly StatusEventoCTe statusEventoCTe;
        #endregion

        #region Construtor
        public ResultEventoCTe(StatusEventoCTe _status, string _mensagem, string _xmlRetorno)
        {
            xmlRetorno = _xmlRetorno;
            mensagem = _mensagem;
            statusEventoCTe = _status;
        }
        #endregion 
        /// <summary>
        /// Only the message passes through ConverterCaractersEspeciais, and the status is written
        /// as the enum's integer value.
        /// </summary>
        public override string ToString()
        {
            var s = new StringBuilder();
            s.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            s.Append("<EventoCTe>");
            s.Append("<Mensagem>"+ ConverterCaractersEspeciais(mensagem) +"</Mensagem>");
            s.Append(string.Format("<Status>{0}</Status>",(int) statusEventoCTe));
            //Status Evento
            if (statusEventoCTe == StatusEventoCTe.Ok)
            {
                // StatusNota is the literal 1 for Ok and the literal 3 for any other status; no
                // value from the reply is used. xmlRetorno is embedded unchanged only for Ok.
                s.Append("<StatusNota>1</StatusNota>");
                s.Append("<XmlRetorno>" + xmlRetorno + "</XmlRetorno>");
            }
            else
                s.Append("<StatusNota>3</StatusNota>");

            s.Append("</EventoCTe>");
            return ConvertUTF8(s.ToString());
        }
    }
}
