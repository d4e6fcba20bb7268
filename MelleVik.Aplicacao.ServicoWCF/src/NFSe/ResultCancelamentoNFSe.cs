/*
 * Holds the result of an NFSe cancellation and serializes it as a CancelamentoNFe XML string,
 * which ToString passes through the inherited ConvertUTF8 before returning it.
 */
using System.Text;

namespace MelleVik.Aplicacao.ServicoWCF.NFSe
{
    public class ResultCancelamentoNFSe : ResultPadrao
    {
        private readonly string _xmlRetorno;
        private readonly string _mensagem;
        private readonly bool _sucesso;
        private readonly int _numeroNota;
        /// <summary>
        /// Decides in ToString whether the Sucesso and XmlRetornoConsulta elements are written.
        /// </summary>
        private readonly StatusConsultaNFe _statusCancelamento;

        public ResultCancelamentoNFSe(StatusConsultaNFe status, string mensagem, int numeroNota, bool sucesso, string xmlRetorno)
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
            s.Append("<CancelamentoNFe>");

            s.Append("<Mensagem>" + _mensagem + "</Mensagem>");
            // The enum is written as its integer value, not its name.
            s.Append(string.Format("<Status>{0}</Status>", (int)_statusCancelamento));
            s.Append(string.Format("<NumeroNota>{0}</NumeroNota>", _numeroNota));
            
            // For any other status only Mensagem, Status and NumeroNota are written, so _sucesso
            // and _xmlRetorno are left out.
            if (_statusCancelamento == StatusConsultaNFe.Ok)
            {
                // A bool formats as True or False.
                s.Append(string.Format("<Sucesso>{0}</Sucesso>", _sucesso));
                s.Append("<XmlRetornoConsulta>" + _xmlRetorno + "</XmlRetornoConsulta>");
            }

            s.Append("</CancelamentoNFe>");

            var result = s.ToString();
            return ConvertUTF8(result);
        }
    }
}
