/*
 * Builds a tagged-text reply for a service-invoice query from an RPS number, a query status, an
 * optional invoice and a message, all fixed at construction. ToString writes the message, status
 * and RPS number, adds invoice details only for an Ok status with an invoice, and hands the text
 * to the inherited ConvertUTF8.
 */
using MelleVik.Modelo.Entidades.NFSe;
using System;
using System.Linq;
using System.Text;

namespace MelleVik.Aplicacao.ServicoWCF.NFSe
{
    public class ResultConsultaNFSe : ResultPadrao
    {
        private readonly MelleVik.Modelo.Entidades.NFSe.NotaFiscalServico _notaFiscal;
        private readonly StatusConsultaNFe _statusConsultaNFe;
        private readonly string _mensagem;
        private readonly string _numeroRps;


        public ResultConsultaNFSe(string numeroRps, StatusConsultaNFe statusConsultaNFe, MelleVik.Modelo.Entidades.NFSe.NotaFiscalServico notaFiscal, string mensagem)
        {
            _notaFiscal = notaFiscal;
            // A message of exactly ". " becomes empty; any other text, null included, is kept as
            // given.
            _mensagem = mensagem != $". " ? mensagem : string.Empty;
            _statusConsultaNFe = statusConsultaNFe;
            _numeroRps = numeroRps;
        }

        public override string ToString()
        {
            StringBuilder s = new StringBuilder();
            s.Append(@"<ConsultaNFe>");
            s.Append(@"<Mensagem>" + _mensagem + "</Mensagem>");
            // Enums are written as their integer values, not their names.
            s.Append($"<StatusConsulta>{(int)_statusConsultaNFe}</StatusConsulta>");
            s.Append($"<NumeroRps>" + _numeroRps + "</NumeroRps>");
            // The invoice is read only inside this branch, so other statuses, and an Ok without
            // a note, never touch _notaFiscal.
            if (_statusConsultaNFe == StatusConsultaNFe.Ok && _notaFiscal != null)
            {
                var xmlValida = _notaFiscal.StatusNota == Modelo.Entidades.StatusNota.Cancelada
                    ? "" : _notaFiscal.NotaXmlAutorizado;

                // This overrides the cancellation rule above: a cancelled invoice with non-empty
                // authorised XML still outputs that XML.
                if (!string.IsNullOrEmpty(_notaFiscal.NotaXmlAutorizado))
                    xmlValida = _notaFiscal.NotaXmlAutorizado;

                s.Append($"<NumeroNota>{_notaFiscal.NumeroNota}</NumeroNota>");
                // A null protocol yields an empty element.
                s.Append($"<NumeroProtocolo>{_notaFiscal.NumeroProtocolo?.Trim()}</NumeroProtocolo>");
                s.Append($"<StatusNota>{(int)_notaFiscal.StatusNota}</StatusNota>");
                s.Append($"<XmlDistribuicaoNota>{xmlValida}</XmlDistribuicaoNota>");
            }
            s.Append(@"</ConsultaNFe>");
            return ConvertUTF8(s.ToString());
        }
    }
}
