/*
 * Carries one parsed cancellation-event reply: the sent evento, the returned retEvento, both
 * timestamps, the message, status code, key and protocol. Its five constants are the status codes
 * AtualizaLote accepts as a successful event.
 */
namespace MelleVik.Aplicacao.Sefaz
{
    public class RetornoCancelamento
    {
        public const int StatusCanceladoEventoForaPrazo = 151;
        public const int StatusCancelado = 135;
        public const int StatusCanceladoForaPrazo = 136;
        public const int CancelamentoHomologadoForaPrazo = 155;
        public const int StatusLoteEventoProcessado = 128;
        public string XmlSolicitacaoCancelamento { get; set; }
        public string XmlRetorno { get; set; }
        public string DataRegistroEvento { get; set; }
        public string DataCriacaoEvento { get; set; }
        public string Mensagem { get; set; }
        public short Cstat { get; set; }
        public string ChaveAcesso { get; set; }
        public long NumeroProtocolo { get; set; }
    }
}
