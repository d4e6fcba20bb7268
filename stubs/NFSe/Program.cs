// Stand-in (NFS-e): starts the five loopback NFS-e servers (ports 18091-18095, or from the first argument on) until Ctrl+C.
using System;
using System.Threading;

namespace NFSeStub
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var porta = args.Length > 0 ? int.Parse(args[0]) : 18091;
            Armazem.Inicio = (int)(DateTime.Now - new DateTime(DateTime.Now.Year, 1, 1)).TotalSeconds;
            var servidores = new ServidorHttp[]
            {
                new ServidorAbrasf(porta),
                new ServidorNacional(porta + 1),
                new ServidorGinfes(porta + 2),
                new ServidorDsf(porta + 3),
                new ServidorSaoPaulo(porta + 4)
            };
            foreach (var s in servidores)
            {
                s.Iniciar();
                Console.WriteLine("{0,-18} {1}", s.GetType().Name, s.Endereco);
            }
            Console.WriteLine("NFS-e stand-ins running; Ctrl+C to stop.");
            var fim = new ManualResetEvent(false);
            Console.CancelKeyPress += (o, e) => { e.Cancel = true; fim.Set(); };
            fim.WaitOne();
            foreach (var s in servidores) s.Parar();
            return 0;
        }
    }
}
