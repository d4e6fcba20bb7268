/*
 * Turns the outcome of sending a batch of notes into an XML reply. The constructor maps the batch
 * entity's StatusLote to the reply status and a default message. ToString then writes an XML
 * declaration, the status, the message with any certificate-expiry text appended, the stack trace,
 * the receipt fields for a sent batch and one Nota element per note in the batch. Per-note
 * distribution documents appear only for a processed batch. The result passes through ConvertUTF8
 * and, with the host debug flag on, is saved to a file.
 */
using MelleVik.Modelo.Entidades;
using System.Linq;
using System.Text;

namespace MelleVik.Aplicacao.ServicoWCF
{
    public class ResultEnvioLote : ResultPadrao
    {
        private readonly Modelo.Entidades.Lote LoteRetorno;

        /// <summary>
        /// A null lote (the send failed before the batch was built) gives NaoEnviado.
        /// </summary>
        public ResultEnvioLote(Modelo.Entidades.Lote lote)
        {
            LoteRetorno = lote;

            // Starts empty so the StackTrace element is written empty unless the caller assigns a
            // trace.
            StackTrace = string.Empty;

            switch (lote?.StatusLote)
            {
                case Modelo.Entidades.StatusLote.Enviado:
                    StatusLote = StatusEnvioLote.Enviado;
                    MensagemLote = "Lote enviado para processamento com sucesso.";
                    break;
                case Modelo.Entidades.StatusLote.Processado:
                    StatusLote = StatusEnvioLote.Processado;
                    MensagemLote = "Lote processado.";
                    break;
                case Modelo.Entidades.StatusLote.CriadoParaEnvio:
                    StatusLote = StatusEnvioLote.NaoEnviado;
                    MensagemLote = "Lote não enviado.";
                    break;
                // A batch processed with problems is reported with the same Processado code as a
                // clean one; only the message tells them apart.
                case Modelo.Entidades.StatusLote.ProcessadoComProblemas:
                    StatusLote = StatusEnvioLote.Processado;
                    MensagemLote = "Lote processado - Requisitante com problemas";
                    break;
                // Any other entity status gives NaoEnviado and leaves MensagemLote null; the
                // concatenation in ToString then contributes an empty string.
                default:
                    StatusLote = StatusEnvioLote.NaoEnviado;
                    break;
            }

            LoteRetorno = lote;
        }

        /// <summary>
        /// The private setter means only the constructor decides the reported status, from the
        /// entity passed in.
        /// </summary>
        public StatusEnvioLote StatusLote { get; private set; }
        public string MensagemLote { get; set; }
        public string MensagemCertificadoExpirado { get; set; }
        public string StackTrace { get; set; }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            stringBuilder.Append("<EnvioLote>");
            stringBuilder.Append(string.Format("<StatusLote>{0}</StatusLote>", (int)StatusLote));
            // Both parts are joined before escaping; a null part adds nothing, so with neither set
            // the element is empty.
            stringBuilder.Append("<MensagemStatus>" + ConverterCaractersEspeciais(MensagemLote + MensagemCertificadoExpirado) + "</MensagemStatus>");
            stringBuilder.Append("<StackTrace>" + ConverterCaractersEspeciais(StackTrace) + "</StackTrace>");

            // Enviado is only reached for a non-null batch, so LoteRetorno can be dereferenced
            // here without a check.
            if (StatusLote == Aplicacao.ServicoWCF.StatusEnvioLote.Enviado)
            {
                stringBuilder.Append("<NumeroRecibo>" + LoteRetorno.NumeroRecibo + "</NumeroRecibo>");
                stringBuilder.Append("<TempoMedio>" + LoteRetorno.TempoMedioResposta + "</TempoMedio>");
            }

            if (StatusLote == Aplicacao.ServicoWCF.StatusEnvioLote.Enviado || StatusLote == Aplicacao.ServicoWCF.StatusEnvioLote.Processado)
            {
                if (LoteRetorno != null)
                {
                    if (LoteRetorno.XmlRetEvento != null)
                        stringBuilder.Append("<XmlRetEvento>" + this.LoteRetorno.XmlRetEvento + "</XmlRetEvento>");
                }
            }

            stringBuilder.Append("<NotasDoLote>");
            // The NotasDoLote wrapper is always written; it stays empty when no batch was passed.
            if (LoteRetorno != null)
            {
                foreach (NotaFiscal notaFiscal in LoteRetorno.ListaDeNotasFiscais)
                {
                    stringBuilder.Append("<Nota>");
                    stringBuilder.Append("<NumeroNota>");
                    stringBuilder.Append(notaFiscal.NumeroDocumento);
                    stringBuilder.Append("</NumeroNota>");
                    stringBuilder.Append("<CampoNumericoChaveNota>");
                    stringBuilder.Append(notaFiscal.CodigoNumerico);
                    stringBuilder.Append("</CampoNumericoChaveNota>");
                    stringBuilder.Append("<chaveAcesso>");
                    stringBuilder.Append(notaFiscal.ChaveAcesso);
                    stringBuilder.Append("</chaveAcesso>");
                    stringBuilder.Append("<StatusNota>");
                    stringBuilder.Append((int)notaFiscal.StatusNota);
                    stringBuilder.Append("</StatusNota>");
                    stringBuilder.Append("<MensagemNota>");
                    // Only the note message is escaped; the key, protocol and note XML go in as
                    // they are, so NotaXml is embedded as markup.
                    stringBuilder.Append(ConverterCaractersEspeciais(notaFiscal.MensagemNota));
                    stringBuilder.Append("</MensagemNota>");
                    stringBuilder.Append("<NumeroProtocolo>");
                    stringBuilder.Append(notaFiscal.NumeroProtocolo);
                    stringBuilder.Append("</NumeroProtocolo>");
                    stringBuilder.Append("<XmlNota>");
                    stringBuilder.Append(notaFiscal.NotaXml);
                    stringBuilder.Append("</XmlNota>");

                    // Distribution documents are written only for a Processado batch, which
                    // includes one processed with problems.
                    if (StatusLote == Aplicacao.ServicoWCF.StatusEnvioLote.Processado)
                    {
                        stringBuilder.Append("<XmlDistribuicaoNota>");
                        stringBuilder.Append(notaFiscal.DocDistribuicaoNota);
                        stringBuilder.Append("</XmlDistribuicaoNota>");
                    }

                    stringBuilder.Append("</Nota>");
                }
            }
            stringBuilder.Append("</NotasDoLote>");

            stringBuilder.Append("</EnvioLote>");

            string result = ConvertUTF8(stringBuilder.ToString());
            if (ConfiguracaoHost.FlagDebug) ConfiguracaoHost.SalvarXmlFuncaoDebug("RetornoEnvioHost.xml", result);
            return result;
        }
    }
}
