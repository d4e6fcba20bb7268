/*
 * Serializes a lot query into XML. Query status, lot status, receipt number, messages and stack
 * trace always appear, and an authorized lot adds its note data and any EPEC registration. Callers
 * set mensagemValidadeCertificado, the EPEC properties and stackTrace after construction, before
 * calling ToString. The text passes through ConvertUTF8 and is saved to a debug file when
 * FlagDebug is set.
 */
using MelleVik.Modelo.Entidades;
using System.Text;
using System.Web.Services;



namespace MelleVik.Aplicacao.ServicoWCF
{
    public class ResultConsultaLote : ResultPadrao 
    {
        private readonly StatusConsulta _statusConsulta;
        private readonly long _numeroRecibo;
        private readonly string _mensagemRetorno;
        private readonly Lote _loteRetorno;
        /// <summary>
        /// Public field written by callers after construction and appended directly after the
        /// return message.
        /// </summary>
        public string mensagemValidadeCertificado; 
        
        /// <summary>
        /// Written only when the lot is Autorizado and both EPEC values are non-empty.
        /// </summary>
        public string NumeroRegistroEPEC { get; set; }
        public string DataHoraRegistroEPEC { get; set; }
        /// <summary>
        /// Always emitted and escaped, even when empty.
        /// </summary>
        public string stackTrace { get; set; }
        
        public ResultConsultaLote(StatusConsulta statusConsulta, long numeroRecibo, string msgRetorno, Lote loteRetorno)
        {
            _numeroRecibo = numeroRecibo;
            _mensagemRetorno = msgRetorno;
            _loteRetorno = loteRetorno;
            _statusConsulta = statusConsulta;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<ConsultaLote>");
            sb.Append(string.Format("<StatusConsulta>{0}</StatusConsulta>", (int)this._statusConsulta));
            // StatusLote falls back to 0 when there is no lot or the query was not Ok, so the
            // lot's own status appears only for an Ok query.
            if(_loteRetorno != null)
            {
            if(this._statusConsulta == StatusConsulta.Ok)
                sb.Append(string.Format("<StatusLote>{0}</StatusLote>", (int)this._loteRetorno.StatusLote));
            else
                sb.Append(string.Format("<StatusLote>{0}</StatusLote>", 0));
            }else
            {
                sb.Append(string.Format("<StatusLote>{0}</StatusLote>", 0));

            }
            
            sb.Append(string.Format("<NumeroRecibo>{0}</NumeroRecibo>", this._numeroRecibo));
            // The certificate warning follows the return message with no separator. Both pass
            // through ConverterCaractersEspeciais, as does StackTrace below.
            sb.Append("<MensagemStatus>" + this.ConverterCaractersEspeciais(this._mensagemRetorno) +this.ConverterCaractersEspeciais( this.mensagemValidadeCertificado) + "</MensagemStatus>");
            sb.Append("<StackTrace>" + this.ConverterCaractersEspeciais(stackTrace) + "</StackTrace>");
            // The note block depends on the lot being Autorizado, not on the query status; with no
            // lot the whole block is skipped.
            if(_loteRetorno!= null)
            if (this._loteRetorno.StatusLote == StatusLote.Autorizado)
            {
                if (!string.IsNullOrEmpty(this.NumeroRegistroEPEC) && !string.IsNullOrEmpty(this.DataHoraRegistroEPEC))
                {
                    // EPEC values are written unescaped.
                    sb.Append("<NumeroRegistroEPEC>" + NumeroRegistroEPEC + "</NumeroRegistroEPEC>");
                    sb.Append("<DataHoraRegistroEPEC>" + DataHoraRegistroEPEC + "</DataHoraRegistroEPEC>");
                }

                sb.Append("<NotasDoLote>");
                if (_loteRetorno != null)
                {
                    // Each note writes number, numeric code, key, status as an integer, message,
                    // protocol and distribution XML. Of these, only the message is escaped, so the
                    // distribution document is embedded as XML.
                    foreach (var notaFiscal in this._loteRetorno.ListaDeNotasFiscais)
                    {
                        sb.Append("<Nota>");
                        sb.Append("<NumeroNota>");
                        sb.Append(notaFiscal.NumeroDocumento);
                        sb.Append("</NumeroNota>");
                        sb.Append("<CampoNumericoChaveNota>");
                        sb.Append(notaFiscal.CodigoNumerico);
                        sb.Append("</CampoNumericoChaveNota>");
                        sb.Append("<chaveAcesso>");
                        sb.Append(notaFiscal.ChaveAcesso);
                        sb.Append("</chaveAcesso>");

                        sb.Append("<StatusNota>");
                        sb.Append((int)notaFiscal.StatusNota);
                        sb.Append("</StatusNota>");
                        sb.Append("<MensagemNota>");
                        sb.Append(this.ConverterCaractersEspeciais(notaFiscal.MensagemNota));
                        sb.Append("</MensagemNota>");
                        sb.Append("<NumeroProtocolo>");
                        sb.Append(notaFiscal.NumeroProtocolo);
                        sb.Append("</NumeroProtocolo>");
                        sb.Append("<XmlDistribuicaoNota>");
                        sb.Append(notaFiscal.DocDistribuicaoNota);
                        sb.Append("</XmlDistribuicaoNota>");
                        sb.Append("</Nota>");
                    }


                }
                sb.Append("</NotasDoLote>");
            }

            sb.Append("</ConsultaLote>");

            string retornoLote = ConvertUTF8(sb.ToString());

            if (ConfiguracaoHost.FlagDebug) ConfiguracaoHost.SalvarXmlFuncaoDebug("RetornoConsultaLoteHost.xml", retornoLote);
            return retornoLote;
        }
    }
}
