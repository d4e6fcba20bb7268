/*
 * Serializes a cadastro query result as XML: numeric status, escaped message and the SEFAZ reply
 * embedded unescaped in retornoConsSefaz, passed through ConvertUTF8 with no XML declaration.
 */
using MelleVik.Modelo.Entidades;
using System.Text;



namespace MelleVik.Aplicacao.ServicoWCF
{
    public class ResultConsultaCadastro : ResultPadrao
    {
        private string mensagem;
        private string xmlRetConsultaCadastro;
        private readonly StatusConsultaCadastro statusConsultaCadastro;

        public ResultConsultaCadastro(StatusConsultaCadastro statusConsulta, string mensagem, string xmlRetorno)
        {
            this.statusConsultaCadastro = statusConsulta;
            this.mensagem = mensagem;
            this.xmlRetConsultaCadastro = xmlRetorno;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<ConsultaCadastro>");
            sb.Append(string.Format("<Status>{0}</Status>", (int)this.statusConsultaCadastro));
            sb.Append("<Mensagem>" + ConverterCaractersEspeciais(this.mensagem) + "</Mensagem>");
            sb.Append("<retornoConsSefaz>");
            // The reply is written whatever the status, so an error result carries whatever string
            // the caller passed.
            sb.Append(this.xmlRetConsultaCadastro);
            sb.Append("</retornoConsSefaz>");
            sb.Append("</ConsultaCadastro>");
            return ConvertUTF8(sb.ToString());
        }
    }
}
