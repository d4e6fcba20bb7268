/*
 * Turns an exception raised while talking to a municipal NFS-e web service into a Portuguese
 * message for the user, made of a problem line, a "Motivo" reason and an "Ação" action.
 * TratarExcecoes is the only entry point. It sends WebException and SoapException to their private
 * builders, and any other exception gets a generic text followed by its own Message. Each builder
 * fills a fresh StringBuilder and returns its text, so no state is shared between calls.
 */
using System;
using System.Text;


using System.Web.Services.Protocols;
using System.Net;

namespace MelleVik.Aplicacao.NFSe
{
    public class TratarMensagensErro
    {
        /// <summary>
        /// Dispatches on the runtime type, so a subclass of WebException or SoapException also
        /// takes that type's branch. A null argument fails the two type tests and then throws on
        /// the Message access in the last branch.
        /// </summary>
        public static string TratarExcecoes(Exception excecao)
        {
            if (excecao is WebException)
                return TratarWebException((WebException)excecao);

            else if (excecao is SoapException)
                return TratarSoapException((SoapException)excecao);

            else
            {
                StringBuilder msgErro = new StringBuilder();
                msgErro.Append("Não foi possível efetuar a operação.");
                msgErro.AppendLine("Ação: Entre em contato com nosso suporte.");
                msgErro.AppendLine(excecao.Message);
                return msgErro.ToString();

            }
        }

        private static string TratarWebException(WebException excecaoweb)
                   {
            // Sls and Psp hold U+2028 and U+2029, the Unicode line and paragraph separators, so
            // they can be replaced like the other line breaks.
            String Sls = '\u2028'.ToString();
            String Psp = '\u2029'.ToString();
            StringBuilder msgErro = new StringBuilder();

            string mensagem = excecaoweb.Message;
            string complemento = excecaoweb.InnerException != null ? excecaoweb.InnerException.Message : string.Empty;
            // The outer and inner messages are each flattened to one line. "\r\n" is replaced
            // before the single "\n" and "\r", so a Windows line break becomes one space and not
            // two.
            mensagem = mensagem.Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ").Replace(Sls, " ")
                                .Replace(Psp, " "); // "\u2028"    "\u2029"   Representam caractére de nova linha em JSON
            if (!string.IsNullOrEmpty(complemento))
                complemento = complemento.Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ").Replace(Sls, " ")
                                .Replace(Psp, " ");// "\u2028"    "\u2029"   Representam caractére de nova linha em JSON

            // Only SecureChannelFailure, Timeout, NameResolutionFailure and ConnectFailure get
            // tailored text; every other status, ProtocolError included, goes to the default
            // branch.
            switch (excecaoweb.Status)
            {
                case WebExceptionStatus.SecureChannelFailure:
                    msgErro.Append("A solicitação foi anulada: Não foi possível criar um canal seguro para SSL/TLS.");
                    msgErro.AppendLine("Motivo: Problemas com certificado digital ou rejeição do mesmo pelo Servidor de webservices do município.");
                    msgErro.AppendLine("Ação: Verificar cadeia do certificado e/ou sua validade.");
                    break;
                case WebExceptionStatus.Timeout:
                    msgErro.Append("O tempo limite da operação foi atingido.");
                    msgErro.AppendLine("Motivo: Problemas na conexão com a Internet ou lentidão/queda do servidor do Servidor de webservices do município.");
                    msgErro.AppendLine("Ações: Verificar sua conexão com a Internet; ");
                    msgErro.AppendLine("Verificar disponibilidade do WebService da Servidor de webservices do município através do email relacionado ");
                    break;
                case WebExceptionStatus.NameResolutionFailure:
                    msgErro.Append("Não foi possível se conectar ao Servidor de webservices do município.");
                    msgErro.AppendLine("Motivo: Problemas na conexão com a Internet.");
                    msgErro.AppendLine("Ações: Verifique se você está conectado e se consegue navegar na internet");
                    // Uses the raw Message here, not the flattened mensagem, so any line breaks it
                    // holds reach the output unchanged.
                    msgErro.AppendLine("Retorno Host: " + excecaoweb.Message);
                    break;

                case WebExceptionStatus.ConnectFailure:
                    msgErro.AppendLine("Tentativa de Conexão falhou.");

                    // Prefers the flattened inner-exception text as the reason; without an inner
                    // exception it falls back to the flattened outer message.
                    if (excecaoweb.InnerException != null)
                        msgErro.AppendLine("Motivo: " + complemento);

                    else
                        msgErro.AppendLine("Motivo: " + mensagem);

                    msgErro.AppendLine("Ação: Verificar se o serviço da Prefeitura está com alguma instabilidade.");
                    break;

                default:
                    msgErro.AppendLine("Erro ao efetuar operação com o Servidor de webservices do município.");
                    // The reason shown is always the raw outer Message. The flattened inner
                    // message is added as a complement only when it exists and is not empty.
                    if (!string.IsNullOrEmpty(complemento))
                    {
                        msgErro.Append("Motivo: " + excecaoweb.Message);
                        msgErro.AppendLine("Complemento: " + complemento);
                    }
                    else
                        msgErro.AppendLine("Motivo: " + excecaoweb.Message);

                    msgErro.Append("Ação: Envie esta mensagem ao Suporte da IXVINIA ");
                    msgErro.AppendLine("para maiores esclarecimentos e providências.");
                    break;
            }

            return msgErro.ToString();
        }

        /// <summary>
        /// Builds one fixed text for any SOAP fault and appends the fault's own Message as the last
        /// line.
        /// </summary>
        private static string TratarSoapException(SoapException excecaoSoap)
        {
            StringBuilder msgErro = new StringBuilder();

            msgErro.Append("Não foi possível conectar ao WebService.");
            msgErro.AppendLine("Motivo: Servidor de webservices do município pode estar fora do ar.");
            msgErro.AppendLine("Ação: Verificar disponibilidade do Servidor através do email relacionado. ");
            msgErro.AppendLine("Mensagem: " + excecaoSoap.Message);


            return msgErro.ToString();

        }
    }
}
