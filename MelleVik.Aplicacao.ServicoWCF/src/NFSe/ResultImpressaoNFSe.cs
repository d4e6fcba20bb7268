/*
 * Holds a status, message, success flag, note number and returned XML text, and renders them in
 * ToString as an ImpressaoNFe fragment. Mensagem is always written, while Sucesso and Arquivo are
 * written only when the status is Ok, and the result goes through the inherited ConvertUTF8.
 */
using MelleVik.Modelo;
using System.Text;

namespace MelleVik.Aplicacao.ServicoWCF.NFSe
{
    public class ResultImpressaoNFSe : ResultPadrao
    {
        private readonly string _xmlRetorno;
        private readonly string _mensagem;
        private readonly bool _sucesso;
        private readonly int _numeroNota;
        /// <summary>
        /// This status alone decides whether ToString writes the Sucesso and Arquivo elements.
        /// </summary>
        private readonly StatusConsultaNFe _statusCancelamento;

        public ResultImpressaoNFSe(StatusConsultaNFe status, string mensagem, int numeroNota, bool sucesso, string xmlRetorno)
        {
            _statusCancelamento = status;
            _mensagem = mensagem;
            _sucesso = sucesso;
            _numeroNota = numeroNota;
            _xmlRetorno = xmlRetorno;
        }

        public override string ToString()
        {
            var s = new StringBuilder();
            s.Append("<ImpressaoNFe>");
            s.Append("<Mensagem>" + _mensagem + "</Mensagem>");
            if (_statusCancelamento == StatusConsultaNFe.Ok)
            {
                // The bool formats as True or False, giving for example <Sucesso>True</Sucesso>.
                s.Append(string.Format("<Sucesso>{0}</Sucesso>", _sucesso));
                // The returned XML is placed inside Arquivo as raw text, not as an escaped value.
                s.Append("<Arquivo>" + _xmlRetorno + "</Arquivo>");
            }
            s.Append("</ImpressaoNFe>");
            return ConvertUTF8(s.ToString());
        }
    }
}
