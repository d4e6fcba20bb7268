/*
 * Base web service that exposes start and end processing events, which subclasses raise with a
 * message. Either event may have no subscribers, and raising it then does nothing.
 */
using System.Web.Services;

namespace MelleVik.Aplicacao.ServicoWCF
{
    public class WebServicePadrao : WebService
    {
        public event Processing StartProcessing;
        public event Processing EndProcessing;

        protected virtual void OnStartProcessing(string mensagem)
        {
            StartProcessing?.Invoke(mensagem);
        }

        protected virtual void OnEndProcessing(string mensagem)
        {
            EndProcessing?.Invoke(mensagem);
        }
    }
}
