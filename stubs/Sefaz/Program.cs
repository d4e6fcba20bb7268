// Stand-in for the SEFAZ / SVC / AN / CT-e / GNRE web services: console start of ServidorSefaz.
using System;
using System.IO;
using System.Threading;

namespace SefazStub
{
    public static class Program
    {
        /// <summary>SefazStub.exe [porta] [pasta de dados]; defaults 18090 and dados/ beside the exe.</summary>
        public static int Main(string[] args)
        {
            int porta = args.Length > 0 ? int.Parse(args[0]) : 18090;
            string dados = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dados");

            var servidor = new ServidorSefaz(porta, dados);
            servidor.Iniciar();
            Console.WriteLine("SefazStub ouvindo em " + servidor.Endereco);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
