/*
 * Runs the service host as a console process: load and validate the host settings, start the
 * service, block until a signal, then stop it. Exit code 0 means a normal stop. Failed validation
 * prints each message to standard error and returns 1, and any exception is written to standard
 * error and the log and also returns 1.
 */
using System;
using System.IO;
using MelleVik.Aplicacao.HostWCF.ServicoWCF;
using MelleVik.Modelo.Entidades;
using Mono.Unix;
using Mono.Unix.Native;

namespace MelleVik.Aplicacao.HostWCF
{
    /// <summary>
    /// Start of the Host: settings beside the executable, firewall rules, then the service runs until
    /// Ctrl-C or SIGTERM.
    /// </summary>
    public static class Program
    {
        private static readonly GravadorLog gravadorLog = new GravadorLog();

        public static int Main()
        {
            // The settings file and hibernate.cfg.xml are read from the current directory.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            try
            {
                ConfiguracaoHost.VerificarArquivoConfigHibernateExiste();
                ConfiguracaoHost configuracao = new ConfiguracaoHost().ObterConfiguracao();
                if (!configuracao.Validar())
                {
                    configuracao.MensagemValidacao.ForEach(Console.Error.WriteLine);
                    return 1;
                }

                var host = new HostingServicoNFe(configuracao);
                // The handlers are attached before IniciarServico so that the start message is
                // recorded.
                host.AfterServiceStart += () => Registrar("Serviço iniciado em " + configuracao.EnderecoCompletoHost);
                host.AfterServiceStop += () => Registrar("Serviço parado");
                host.CriarRegrasFirewall();
                host.IniciarServico();

                // Blocks the main thread until either SIGINT or SIGTERM arrives.
                UnixSignal.WaitAny(new[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) });
                host.PararServico();
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                // Only the message is logged, and the stack trace is dropped.
                gravadorLog.GravarLog(ex.Message);
                return 1;
            }
        }

        private static void Registrar(string mensagem)
        {
            Console.WriteLine(mensagem);
            gravadorLog.GravarLog(mensagem);
        }
    }
}
