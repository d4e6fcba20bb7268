// Stand-in for an SMTP server: loopback sink that accepts every message and writes it to a folder as a .eml file.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SmtpStub
{
    /// <summary>
    /// Speaks the SMTP commands a System.Net.Mail.SmtpClient sends (EHLO/HELO, AUTH LOGIN/PLAIN,
    /// MAIL, RCPT, DATA, RSET, NOOP, QUIT); STARTTLS is not offered. Credentials are accepted as
    /// given. Each message (envelope headers plus the DATA text) becomes one file in Pasta.
    /// </summary>
    public class ServidorSmtp
    {
        private readonly TcpListener listener;
        private Thread thread;
        private int contador;

        public string Pasta { get; private set; }
        public int Porta { get; private set; }

        public ServidorSmtp(int porta, string pasta)
        {
            Porta = porta;
            Pasta = pasta;
            listener = new TcpListener(IPAddress.Loopback, porta);
        }

        public void Iniciar()
        {
            Directory.CreateDirectory(Pasta);
            listener.Start();
            thread = new Thread(Ouvir) { IsBackground = true };
            thread.Start();
        }

        public void Parar()
        {
            listener.Stop();
        }

        private void Ouvir()
        {
            while (true)
            {
                TcpClient cliente;
                try { cliente = listener.AcceptTcpClient(); }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }
                new Thread(() => Atender(cliente)) { IsBackground = true }.Start();
            }
        }

        private void Atender(TcpClient cliente)
        {
            using (cliente)
            using (var stream = cliente.GetStream())
            {
                var leitor = new StreamReader(stream, Encoding.ASCII);
                var escritor = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                string remetente = null;
                var destinatarios = new StringBuilder();

                escritor.WriteLine("220 127.0.0.1 SmtpStub");
                string linha;
                while ((linha = leitor.ReadLine()) != null)
                {
                    // Only the first four characters pick the command, so a line such as "EHLOX"
                    // is handled as EHLO, whereas a standard SMTP server matches the whole verb.
                    string comando = linha.Length >= 4 ? linha.Substring(0, 4).ToUpperInvariant() : linha.ToUpperInvariant();
                    switch (comando)
                    {
                        case "EHLO":
                            escritor.WriteLine("250-127.0.0.1");
                            escritor.WriteLine("250 AUTH LOGIN PLAIN");
                            break;
                        case "HELO":
                            escritor.WriteLine("250 127.0.0.1");
                            break;
                        case "AUTH":
                            if (linha.ToUpperInvariant().StartsWith("AUTH LOGIN"))
                            {
                                escritor.WriteLine("334 VXNlcm5hbWU6");
                                leitor.ReadLine();
                                escritor.WriteLine("334 UGFzc3dvcmQ6");
                                leitor.ReadLine();
                            }
                            else if (linha.Trim().Split(' ').Length < 3)
                            {
                                escritor.WriteLine("334 ");
                                leitor.ReadLine();
                            }
                            escritor.WriteLine("235 2.7.0 Authentication successful");
                            break;
                        case "MAIL":
                            remetente = linha.Substring(linha.IndexOf(':') + 1).Trim();
                            destinatarios.Clear();
                            escritor.WriteLine("250 OK");
                            break;
                        case "RCPT":
                            destinatarios.Append(destinatarios.Length > 0 ? ", " : "").Append(linha.Substring(linha.IndexOf(':') + 1).Trim());
                            escritor.WriteLine("250 OK");
                            break;
                        case "DATA":
                            escritor.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                            var dados = new StringBuilder();
                            while ((linha = leitor.ReadLine()) != null && linha != ".")
                                dados.Append(linha.StartsWith("..") ? linha.Substring(1) : linha).Append("\r\n");
                            // The message is saved and acknowledged even when no MAIL or RCPT came
                            // before DATA (sender null, recipients empty), whereas a standard SMTP
                            // server refuses DATA without them with a 503 reply.
                            Gravar(remetente, destinatarios.ToString(), dados.ToString());
                            escritor.WriteLine("250 OK");
                            break;
                        case "QUIT":
                            escritor.WriteLine("221 Bye");
                            return;
                        case "RSET":
                            remetente = null;
                            destinatarios.Clear();
                            escritor.WriteLine("250 OK");
                            break;
                        case "NOOP":
                            escritor.WriteLine("250 OK");
                            break;
                        default:
                            escritor.WriteLine("502 Command not implemented");
                            break;
                    }
                }
            }
        }

        private void Gravar(string remetente, string destinatarios, string dados)
        {
            string nome = string.Format("{0:yyyyMMddHHmmssfff}-{1}.eml", DateTime.Now, Interlocked.Increment(ref contador));
            string texto = "X-Envelope-From: " + remetente + "\r\nX-Envelope-To: " + destinatarios + "\r\n" + dados;
            File.WriteAllText(Path.Combine(Pasta, nome), texto, new UTF8Encoding(false));
        }
    }
}
