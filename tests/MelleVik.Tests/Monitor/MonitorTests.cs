/*
 * Drives FrmMonitor through its private handlers, called by reflection. It works against a random
 * temp folder and the monitor's own settings file, which each test rewrites with XmlSerializer
 * before creating the form. One test turns watched XML into a PDF and logs an unreadable file. One
 * makes the export fail and catches the error e-mail on a one-message SMTP listener. One fills the
 * settings form from Application.Idle and restarts the monitor to read the saved values back.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Serialization;
using MelleVik.Danfe;
using MelleVik.Danfe.Utils;
using MelleVik.Modelo.Entidades;
using MelleVik.Tests.Relatorios;
using Xunit;

namespace MelleVik.Tests.Monitor
{
    /// <summary>
    /// The DANFE monitor's jobs through its own forms. The forms need an X display (run under xvfb-run) and,
    /// like the program, MONO_IOMAP=all. One class: the tests share the settings file beside the program.
    /// </summary>
    public class MonitorTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own random folder, which the settings make the watched
        /// folder and Dispose deletes.
        /// </summary>
        private readonly string pasta = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// The path comes from FrmMonitor itself, so the tests write exactly the file the form
        /// reads.
        /// </summary>
        private static string ArquivoConfig => FrmMonitor.ObterNomeArquivoConfiguracao();
        private static string PastaLog => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");

        public MonitorTests()
        {
            Amostras.EmPortugues();
            // Creating Cancelado also creates the watched folder itself; the first test puts the
            // cancellation file there.
            Directory.CreateDirectory(Path.Combine(pasta, "Cancelado"));
            // The log folder is removed so the log assertion sees only entries written during this
            // test.
            if (Directory.Exists(PastaLog)) Directory.Delete(PastaLog, true);
        }

        public void Dispose()
        {
            // The settings file sits beside the program and is shared by all tests, so it is
            // removed after each one.
            File.Delete(ArquivoConfig);
            Directory.Delete(pasta, true);
        }

        [Fact]
        public void XmlDaPastaViraPdfOCanceladoLevaATarjaEOXmlQuebradoFicaNoLog()
        {
            var pdf = Directory.CreateDirectory(Path.Combine(pasta, "pdf")).FullName;
            Gravar(Exportacao(pdf));
            var xml = Path.Combine(pasta, Amostras.Chave + "-nfe.xml");
            var can = Path.Combine(pasta, "Cancelado", Amostras.Chave + "-can.xml");
            var quebrado = Path.Combine(pasta, "quebrado-nfe.xml");
            File.WriteAllText(xml, Amostras.NFe());
            File.WriteAllText(can, "<procEventoNFe/>");
            // Not well-formed XML: the monitor must leave this file in place and write a log entry
            // for it.
            File.WriteAllText(quebrado, "<nfeProc");

            using (var monitor = new FrmMonitor())
                Chamar(monitor, "timerDanfes_Tick", null, EventArgs.Empty);

            // With NomeArquivoPDF 1 and the sample note, the test expects the PDF under the name
            // 000001234.pdf.
            var texto = Amostras.Texto(File.ReadAllBytes(Path.Combine(pdf, "000001234.pdf")));
            Assert.Contains("NOTA FISCAL CANCELADA", texto);
            Assert.Contains("DESTINATARIO TESTE", texto);
            // Once the PDF exists, both the note and its cancellation file are gone from the
            // folders, while the broken file stays.
            Assert.False(File.Exists(xml) || File.Exists(can));
            Assert.True(File.Exists(quebrado));
            Assert.Contains("Ocorreram problemas ao ler o arquivo xml", string.Concat(Directory.GetFiles(PastaLog).Select(File.ReadAllText)));
        }

        [Fact]
        public void ExportacaoQueFalhaGuardaOXmlEEnviaOEmailDeErro()
        {
            // A plain file named arquivo makes the export folder arquivo/pdf impossible to create,
            // so the PDF export fails.
            File.WriteAllText(Path.Combine(pasta, "arquivo"), "");
            var config = Exportacao(Path.Combine(pasta, "arquivo", "pdf"));
            // The SMTP settings point at the loopback listener below, on the same port 18131, with
            // SSL off.
            config.ConfigEmail = new Email { EmailRemetente = "operador@empresa.example", ServidorSmtp = "127.0.0.1", Porta = 18131, Usuario = "operador", Senha = "segredo", NaoUsarSsl = true };
            Gravar(config);
            var xml = Path.Combine(pasta, Amostras.Chave + "-nfe.xml");
            File.WriteAllText(xml, Amostras.NFe());
            var servidor = new TcpListener(IPAddress.Loopback, 18131);
            servidor.Start();
            try
            {
                // The listener accepts on a worker thread, so the monitor, running on this thread,
                // can complete its SMTP exchange.
                var email = Task.Run(() => ReceberEmail(servidor));
                using (var monitor = new FrmMonitor())
                    Chamar(monitor, "timerDanfes_Tick", null, EventArgs.Empty);

                // After the failed export, the XML stays in the watched folder.
                Assert.True(File.Exists(xml));
                // Waits at most ten seconds for the message; Result is read only after Wait has
                // returned true.
                Assert.True(email.Wait(10000));
                Assert.Contains("exportação para pdf", email.Result);
            }
            finally
            {
                servidor.Stop();
            }
        }

        [Fact]
        public void ConfiguracaoSalvaNaTelaEhLidaNaProximaPartida()
        {
            Gravar(new Configuracoes { PastaMonitoramento = pasta, TempoPesquisa = 30 });
            using (var monitor = new FrmMonitor())
            {
                EventHandler preencher = null;
                // Application.Idle fires only inside a running message loop, and here only the
                // loop that the menu handler runs while the settings form is open can raise it.
                // The handler therefore fills the form from there and returns early on idle
                // moments before the form appears.
                preencher = (s, e) =>
                {
                    var tela = Application.OpenForms.OfType<FrmConfiguracao>().FirstOrDefault();
                    if (tela == null) return;
                    // Unsubscribes first, so the form is filled and confirmed only once.
                    Application.Idle -= preencher;
                    // TempoPesquisa is set through the form's property; the other fields through
                    // their private TextBox fields.
                    tela.TempoPesquisa = 45;
                    foreach (var campo in new[] { "txtEmail=operador@empresa.example", "txtServidorSmtp=127.0.0.1", "txtUsuario=operador", "txtSenha=segredo", "txtPorta=18025" })
                        ((TextBox)Campo(tela, campo.Split('=')[0])).Text = campo.Split('=')[1];
                    // Clicking OK through its private handler saves the values, and the menu
                    // handler call above then returns.
                    Chamar(tela, "btnOK_Click", null, EventArgs.Empty);
                };
                Application.Idle += preencher;
                Chamar(monitor, "menuItemConfiguracoes_Click", null, EventArgs.Empty);
                // The running monitor holds the password as typed, while the file written by OK
                // must not contain it.
                Assert.Equal("segredo", Configuracao(monitor).ConfigEmail.Senha);
            }

            Assert.DoesNotContain("segredo", File.ReadAllText(ArquivoConfig));
            // A new FrmMonitor reads the file again, so these values come from disk, with the
            // password restored.
            using (var proximaPartida = new FrmMonitor())
            {
                Assert.Equal(45, Configuracao(proximaPartida).TempoPesquisa);
                Assert.Equal("segredo", Configuracao(proximaPartida).ConfigEmail.Senha);

                // An empty sender keeps the stored e-mail settings, still encrypted in the file.
                EventHandler limpar = null;
                limpar = (s, e) =>
                {
                    var tela = Application.OpenForms.OfType<FrmConfiguracao>().FirstOrDefault();
                    if (tela == null) return;
                    Application.Idle -= limpar;
                    ((TextBox)Campo(tela, "txtEmail")).Text = "";
                    Chamar(tela, "btnOK_Click", null, EventArgs.Empty);
                };
                Application.Idle += limpar;
                Chamar(proximaPartida, "menuItemConfiguracoes_Click", null, EventArgs.Empty);
            }

            Assert.DoesNotContain("segredo", File.ReadAllText(ArquivoConfig));
        }

        /// <summary>
        /// Export settings: the watched folder is the test folder, polled every 60 seconds, with
        /// printing, export and PDF generation switched on and the PDFs written to caminhoPdf.
        /// </summary>
        private Configuracoes Exportacao(string caminhoPdf) => new Configuracoes
        {
            PastaMonitoramento = pasta, TempoPesquisa = 60, OpcaoImpressao = true, HabilitarExportacao = true,
            GerarPdfSemImpressao = true, CaminhoExportacao = caminhoPdf, NomeArquivoPDF = 1
        };

        private static void Gravar(Configuracoes config)
        {
            // File.Create truncates an existing file, so nothing from an earlier, longer settings
            // file remains.
            using (var arquivo = File.Create(ArquivoConfig))
                new XmlSerializer(typeof(Configuracoes)).Serialize(arquivo, config);
        }

        /// <summary>
        /// Reads a private instance field by name. A wrong name makes GetField return null, and the
        /// call then throws.
        /// </summary>
        private static object Campo(object objeto, string nome) =>
            objeto.GetType().GetField(nome, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(objeto);

        private static Configuracoes Configuracao(FrmMonitor monitor) => (Configuracoes)Campo(monitor, "Configuracao");

        /// <summary>
        /// Invokes a private instance method by name with the given arguments; the tests pass a
        /// null sender and EventArgs.Empty, as an event would.
        /// </summary>
        private static object Chamar(object objeto, string metodo, params object[] argumentos) =>
            objeto.GetType().GetMethod(metodo, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(objeto, argumentos);

        /// <summary>Takes one message over SMTP on the listener and returns its decoded body.</summary>
        private static string ReceberEmail(TcpListener servidor)
        {
            // Blocks until the monitor connects, and serves that single connection only.
            using (var cliente = servidor.AcceptTcpClient())
            using (var fluxo = cliente.GetStream())
            {
                var leitor = new StreamReader(fluxo);
                var escritor = new StreamWriter(fluxo) { AutoFlush = true, NewLine = "\r\n" };
                var mensagem = new StringBuilder();
                var dados = false;
                // Speaks just enough SMTP: a 220 greeting, 250 to each command, 354 to DATA, and
                // 221 once QUIT arrives or the connection closes.
                escritor.WriteLine("220 teste");
                for (var linha = leitor.ReadLine(); linha != null && !linha.StartsWith("QUIT"); linha = leitor.ReadLine())
                {
                    // In data mode every line but the terminating dot is kept. The dot gets 250 ok
                    // and, since it does not start with DATA, ends data mode.
                    if (dados && linha != ".") { mensagem.Append(linha).Append('\n'); continue; }
                    escritor.WriteLine(linha.StartsWith("DATA") ? "354 dados" : "250 ok");
                    dados = linha.StartsWith("DATA");
                }
                escritor.WriteLine("221 fim");
                var texto = mensagem.ToString();
                // The lines were joined with \n, so the headers end at the first \n\n and the body
                // starts two characters after it.
                var corpo = texto.Substring(texto.IndexOf("\n\n") + 2);
                // If base64 appears anywhere in the message, the body is decoded as UTF-8 after
                // its line breaks are removed; otherwise it is returned as received.
                return texto.Contains("base64") ? Encoding.UTF8.GetString(Convert.FromBase64String(corpo.Replace("\n", ""))) : corpo;
            }
        }
    }
}
