// Stand-in (NFS-e): base of the loopback HTTP servers; one HttpListener on 127.0.0.1, one request at a time.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace NFSeStub
{
    /// <summary>
    /// Runs one HttpListener on a background thread that reads each request body as UTF-8, hands it
    /// to Atender under the Trava lock and writes the Resposta back. Any exception becomes a 500
    /// carrying its message, and Parar ends the loop by stopping the listener.
    /// </summary>
    public abstract class ServidorHttp : IDisposable
    {
        private HttpListener _listener;
        private Thread _thread;
        protected readonly object Trava = new object();

        public int Porta { get; private set; }
        public string Endereco { get { return "http://127.0.0.1:" + Porta + "/"; } }

        protected ServidorHttp(int porta)
        {
            Porta = porta;
        }

        public void Iniciar()
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add(Endereco);
            _listener.Start();
            _thread = new Thread(Laco) { IsBackground = true, Name = GetType().Name };
            _thread.Start();
        }

        public void Parar()
        {
            if (_listener == null) return;
            try { _listener.Stop(); _listener.Close(); } catch { }
            _listener = null;
        }

        public void Dispose() { Parar(); }

        private void Laco()
        {
            while (_listener != null && _listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch { break; }
                try
                {
                    string corpo;
                    using (var leitor = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                        corpo = leitor.ReadToEnd();
                    Resposta r;
                    lock (Trava)
                        r = Atender(ctx.Request, corpo);
                    Enviar(ctx, r);
                }
                catch (Exception ex)
                {
                    Log("erro: " + ex);
                    try { Enviar(ctx, new Resposta(500, "text/plain; charset=utf-8", ex.Message)); } catch { }
                }
            }
        }

        private static void Enviar(HttpListenerContext ctx, Resposta r)
        {
            ctx.Response.StatusCode = r.Status;
            ctx.Response.ContentType = r.TipoConteudo;
            ctx.Response.ContentLength64 = r.Corpo.Length;
            ctx.Response.OutputStream.Write(r.Corpo, 0, r.Corpo.Length);
            ctx.Response.OutputStream.Close();
        }

        protected abstract Resposta Atender(HttpListenerRequest requisicao, string corpo);

        protected void Log(string texto)
        {
            Console.WriteLine("[{0} {1:HH:mm:ss}] {2}", GetType().Name, DateTime.Now, texto);
        }
    }

    public class Resposta
    {
        public int Status;
        public string TipoConteudo;
        public byte[] Corpo;

        public Resposta(int status, string tipoConteudo, string corpo)
            : this(status, tipoConteudo, Encoding.UTF8.GetBytes(corpo)) { }

        public Resposta(int status, string tipoConteudo, byte[] corpo)
        {
            Status = status;
            TipoConteudo = tipoConteudo;
            Corpo = corpo;
        }
    }
}
