/*
 * Exception type for service errors, with static helpers that throw it when a given object is
 * null.
 */
using System;

namespace MelleVik.Aplicacao.ServicoWCF
{
    [Serializable]
    public class ServicoException : ApplicationException
    {
        public ServicoException(string message) : base(message) {}
        public ServicoException(string message, Exception innerException) : base(message, innerException) {}
        public ServicoException(){}

        public static void LancarSetNulo(object objeto, string mensagem)
        {
            if (objeto == null)
                throw new ServicoException(mensagem);
        }

        /// <summary>
        /// The message becomes the ToString of a ResultMensagem with the error code. mensagem goes
        /// through string.Format with no arguments, so any braces in it must be doubled.
        /// </summary>
        public static void LancarSetNulo(object objeto, string mensagem, string codigoerro)
        {
            if (objeto == null)
            {
                var re = new ResultMensagem(codigoerro, string.Format(mensagem), null); ;
                throw new ServicoException(re.ToString());
            }
        }
    }
}
