/*
 * Builds the text reply for a query of a service-invoice lot as a ConsultaLote XML element. The
 * constructor stores the query status, receipt number, return message and optional returned lot.
 * ToString then writes the numeric status codes, the receipt and the message, and lists the lot's
 * invoices when the lot reports successful distribution. The finished string goes through the
 * inherited ConvertUTF8 before it is returned.
 */
namespace MelleVik.Aplicacao.ServicoWCF.NFSe
{
    using System.Text;
    using MelleVik.Modelo.Entidades;
    using MelleVik.Modelo.Entidades.NFSe;

    public class ResultConsultaLoteNFSe : ResultPadrao
    {
        private readonly StatusConsulta _statusConsulta;
        private readonly string _numeroRecibo;
        private readonly string _mensagemRetorno;
        private readonly LoteNFSe _loteRetorno;
        /// <summary>
        /// Set this before calling ToString for it to appear; it is appended right after the return
        /// message, and if it is null only the return message is written.
        /// </summary>
        public string mensagemValidadeCertificado;

        public ResultConsultaLoteNFSe(StatusConsulta statusConsulta, string numeroRecibo, string msgRetorno, LoteNFSe loteRetorno)
        {
            _numeroRecibo = numeroRecibo;
            _mensagemRetorno = msgRetorno;
            _loteRetorno = loteRetorno;
            _statusConsulta = statusConsulta;
        }

        public override string ToString()
        {
            StringBuilder s = new StringBuilder();
            s.Append("<ConsultaLote>");
            // Casting the enum to int writes its numeric code rather than its name.
            s.Append(string.Format("<StatusConsulta>{0}</StatusConsulta>", (int)_statusConsulta));

            if (_loteRetorno != null)
            {
                // When the query is Ok, the lot's own status code is written. Otherwise 1 is
                // written if the message contains the not-yet-processed phrase, and 0 if it does
                // not. For example, a failed query whose message contains that phrase yields
                // <StatusLote>1</StatusLote>.
                if (_statusConsulta == StatusConsulta.Ok)
                    s.Append(string.Format("<StatusLote>{0}</StatusLote>", (int)_loteRetorno.StatusLote));
                
                else
                {
                    s.Append(_mensagemRetorno.Contains("Lote de RPS ainda não processado")
                                 ? string.Format("<StatusLote>{0}</StatusLote>", 1)
                                 : string.Format("<StatusLote>{0}</StatusLote>", 0));
                }
            }
            else
            {
                // Without a returned lot, the lot status is always 0.
                s.Append(string.Format("<StatusLote>{0}</StatusLote>", 0));
            }

            // The message is escaped for XML; the receipt number is appended as it is.
            s.Append("<NumeroRecibo>" + _numeroRecibo + "</NumeroRecibo>");
            s.Append("<MensagemStatus>" + ConverterCaractersEspeciais(_mensagemRetorno + mensagemValidadeCertificado) + "</MensagemStatus>");

            if (_loteRetorno != null)
            {
                // Only a lot with status DistribuicaoSucesso gets a NotasDoLote element; any other
                // status leaves it out.
                if (_loteRetorno.StatusLote == StatusLote.DistribuicaoSucesso)
                {
                    s.Append("<NotasDoLote>");
                    if (_loteRetorno != null)
                    {
                        foreach (NotaFiscalServico notaFiscalServico in _loteRetorno.ListaDeNotasFiscaisServico)
                        {
                            s.Append("<Nota>");
                            // Invoice values are appended without the escaping applied to the
                            // message. XmlDistribuicaoNota embeds the authorised note XML inline.
                            s.Append("<NumeroRps>"); s.Append(notaFiscalServico.NumeroRps); s.Append("</NumeroRps>");
                            s.Append("<NumeroNota>"); s.Append(notaFiscalServico.NumeroNota); s.Append("</NumeroNota>");
                            s.Append("<StatusNota>"); s.Append((int)notaFiscalServico.StatusNota); s.Append("</StatusNota>");
                            s.Append("<MensagemNota>"); s.Append(notaFiscalServico.MensagemNota); s.Append("</MensagemNota>");
                            s.Append("<NumeroProtocolo>"); s.Append(notaFiscalServico.NumeroProtocolo); s.Append("</NumeroProtocolo>");
                            s.Append("<CodigoVerificacao>"); s.Append(notaFiscalServico.CodVerificacao); s.Append("</CodigoVerificacao>");
                            s.Append("<XmlDistribuicaoNota>"); s.Append(notaFiscalServico.NotaXmlAutorizado); s.Append("</XmlDistribuicaoNota>");
                            s.Append("</Nota>");
                        }
                    }
                    s.Append("</NotasDoLote>");    
                }
            }

            s.Append("</ConsultaLote>");
            return ConvertUTF8(s.ToString());
        }
    }
}
