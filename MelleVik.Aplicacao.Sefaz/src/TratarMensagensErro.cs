/*
 * Turns exceptions from the SEFAZ calls into user-facing Portuguese text giving a reason and an
 * action. TratarExcecoes dispatches by exception type to the web or SOAP formatter. For other
 * types it builds a generic message that includes the exception's own message. The callers in this
 * namespace then wrap the returned text in a new exception.
 */
using System;
using System.Net;
using System.Text;
using System.Web.Services.Protocols;

namespace MelleVik.Aplicacao.Sefaz
{
    public class TratarMensagensErro
    {
        /// <summary>
        /// WebException is tested first, then SoapException. Any other type, including the
        /// ApplicationException the callers raise themselves, gets the generic support text
        /// followed by its own message.
        /// </summary>
        public static string TratarExcecoes(Exception excecao)
        {
            if (excecao is WebException)
            {
                return TratarWebException((WebException)excecao);
            }

            if (excecao is SoapException)
            {
                return TratarSoapException((SoapException)excecao);
            }

            var sb = new StringBuilder();
            sb.Append("Não foi possível efetuar a operação.");
            sb.AppendLine("Ação: Entre em contato com nosso suporte.");
            sb.AppendLine(excecao.Message);
            return sb.ToString();
        }

        private static string TratarWebException(WebException excecaoweb)
        {
            var sb = new StringBuilder();
            var complementoAcoes = string.Empty;

            // The inner exception's message is captured here but shown only in the default branch
            // below, as the complement.
            if (excecaoweb.InnerException != null)
            {
                complementoAcoes = excecaoweb.InnerException?.Message;
            }

            var acaoComplementar = string.Empty;

            // A 503 Service Unavailable response adds a hint naming the status. Like the
            // complement, it appears only in the default branch.
            if (excecaoweb.Response is HttpWebResponse)
            {
                var response = (HttpWebResponse)excecaoweb.Response;
                if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
                    acaoComplementar = string.Format("WebExceptionStatus: {0} - Reiniciar o HOST pode resolver o problema", excecaoweb.Status);
            }

            // Secure channel failure, timeout and name resolution each get fixed text, and only
            // name resolution also shows the exception message. Any other status reports the
            // message, so a ProtocolError with a 503 response gets the default text plus the hint.
            switch (excecaoweb.Status)
            {
                case WebExceptionStatus.SecureChannelFailure:
                    sb.Append("A solicitação foi anulada: Não foi possível criar um canal seguro para SSL/TLS.");
                    sb.AppendLine("Motivo: Problemas com certificado digital ou rejeição do mesmo pela SEFAZ.");
                    sb.AppendLine("Ação: Verificar cadeia do certificado e/ou sua validade.");
                    break;
                case WebExceptionStatus.Timeout:
                    sb.Append("O tempo limite da operação foi atingido.");
                    sb.AppendLine("Motivo: Problemas na conexão com a Internet ou lentidão/queda do servidor da SEFAZ.");
                    sb.AppendLine("Ações: Verificar sua conexão com a Internet; ");
                    sb.AppendLine("Verificar disponibilidade do WebService da SEFAZ através do endereço: ");
                    sb.AppendLine("http://www.nfe.fazenda.gov.br/portal/disponibilidade.aspx?versao=3.10");
                    break;
                case WebExceptionStatus.NameResolutionFailure:
                    sb.Append("Não foi possível se conectar ao servidor da SEFAZ.");
                    sb.AppendLine("Motivo: Problemas na conexão com a Internet.");
                    sb.AppendLine("Ações: Verifique se você está conectado e se consegue navegar na internet");
                    sb.AppendLine("Retorno Host: " + excecaoweb.Message);
                    break;
                default:
                    sb.Append("Erro ao efetuar operação com a SEFAZ.");
                    sb.AppendLine("Motivo: " + excecaoweb.Message);
                    if (!string.IsNullOrEmpty(complementoAcoes))
                        sb.AppendLine("Complento: " + complementoAcoes);
                    sb.AppendLine("Ação: Envie esta mensagem ao Suporte da IXVINIA ");
                    sb.Append("para maiores esclarecimentos e providências.");
                    if (!string.IsNullOrEmpty(acaoComplementar))
                        sb.AppendLine("Ação Complementar: " + acaoComplementar);
                    break;
            }

            return sb.ToString();
        }

        /// <summary>
        /// The text is fixed: nothing from the SoapException itself, such as its message or fault
        /// code, is included.
        /// </summary>
        private static string TratarSoapException(SoapException excecaoSoap)
        {
            var sb = new StringBuilder();
            sb.Append("Não foi possível conectar ao WebService.");
            sb.AppendLine("Motivo: Servidor da Sefaz pode estar fora do ar.");
            sb.AppendLine("Ação: Verificar disponibilidade do Servidor através do site: ");
            sb.AppendLine("http://www.nfe.fazenda.gov.br/portal/disponibilidade.aspx?versao=4.00");
            return sb.ToString();
        }
    }
}
