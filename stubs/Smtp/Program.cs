// Stand-in for an SMTP server: console start of ServidorSmtp.
using System;
using System.IO;
using System.Threading;

namespace SmtpStub
{
    public static class Program
    {
        /// <summary>SmtpStub.exe [porta] [pasta das mensagens]; defaults 18025 and mensagens/ beside the exe.</summary>
        public static int Main(string[] args)
        {
            int porta = args.Length > 0 ? int.Parse(args[0]) : 18025;
            string pasta = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mensagens");

            var servidor = new ServidorSmtp(porta, pasta);
            servidor.Iniciar();
            Console.WriteLine("SmtpStub ouvindo em 127.0.0.1:" + porta + ", mensagens em " + pasta);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
