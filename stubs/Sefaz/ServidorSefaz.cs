// Stand-in for the SEFAZ / SVC / AN / CT-e / GNRE web services: loopback SOAP 1.1/1.2 server that routes on the body's root element.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace SefazStub
{
    /// <summary>
    /// One HttpListener on 127.0.0.1. Each POST carries a SOAP envelope; the message inside the
    /// operation wrapper (nfeDadosMsg, cteDadosMsg, gnreDadosMsg, or a wrapped method element) is
    /// handed to BaseSefaz, and its answer goes back inside the result element the client expects.
    /// </summary>
    public class ServidorSefaz
    {
        public const string Soap11 = "http://schemas.xmlsoap.org/soap/envelope/";
        public const string Soap12 = "http://www.w3.org/2003/05/soap-envelope";

        private readonly HttpListener listener = new HttpListener();
        private Thread thread;

        public BaseSefaz Base { get; private set; }
        public string Endereco { get; private set; }

        public ServidorSefaz(int porta, string pastaDados)
        {
            // Plain HTTP on loopback with no client certificate, whereas the real web services are
            // reached over HTTPS and require the caller's client certificate.
            Endereco = "http://127.0.0.1:" + porta + "/";
            listener.Prefixes.Add(Endereco);
            Base = new BaseSefaz(pastaDados);
        }

        public void Iniciar()
        {
            listener.Start();
            thread = new Thread(Ouvir) { IsBackground = true };
            thread.Start();
        }

        public void Parar()
        {
            listener.Stop();
            listener.Close();
        }

        private void Ouvir()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Atender(ctx));
            }
        }

        private void Atender(HttpListenerContext ctx)
        {
            string versaoSoap = Soap11;
            try
            {
                string corpo;
                using (var leitor = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                    corpo = leitor.ReadToEnd();

                var envelope = new XmlDocument { PreserveWhitespace = true };
                envelope.LoadXml(corpo);
                versaoSoap = envelope.DocumentElement.NamespaceURI == Soap12 ? Soap12 : Soap11;

                XmlElement body = PrimeiroElemento(envelope.DocumentElement, "Body");
                XmlElement raiz = body == null ? null : PrimeiroFilho(body);
                if (raiz == null)
                    throw new InvalidOperationException("Envelope SOAP sem corpo");

                string metodo = ObterMetodo(ctx.Request);
                // Wrapped style: <metodo><xxxDadosMsg>mensagem</xxxDadosMsg></metodo>.
                bool wrapped = raiz.LocalName == metodo;
                XmlElement mensagem = ObterMensagem(raiz);
                if (mensagem == null)
                    throw new InvalidOperationException("Mensagem vazia em " + raiz.LocalName);

                var cUF = ObterCabecalho(envelope, "cUF");
                string retorno = Base.Processar(mensagem, ctx.Request.Url.AbsolutePath, cUF);

                string ns = raiz.NamespaceURI;
                string resposta;
                if (wrapped)
                    resposta = "<" + metodo + "Response xmlns=\"" + ns + "\"><" + metodo + "Result>" + retorno + "</" + metodo + "Result></" + metodo + "Response>";
                else
                {
                    string resultado = raiz.LocalName == "nfeDadosMsg" && ns.EndsWith("4") ? "nfeResultMsg" : metodo + "Result";
                    resposta = "<" + resultado + " xmlns=\"" + ns + "\">" + retorno + "</" + resultado + ">";
                }
                Responder(ctx, versaoSoap, 200, resposta);
            }
            catch (Exception ex)
            {
                string codigo = versaoSoap == Soap12 ? "soap:Receiver" : "soap:Server";
                string falha = versaoSoap == Soap12
                    ? "<soap:Fault><soap:Code><soap:Value>" + codigo + "</soap:Value></soap:Code><soap:Reason><soap:Text xml:lang=\"pt-BR\">" + Escapar(ex.Message) + "</soap:Text></soap:Reason></soap:Fault>"
                    : "<soap:Fault><faultcode>" + codigo + "</faultcode><faultstring>" + Escapar(ex.Message) + "</faultstring></soap:Fault>";
                try { Responder(ctx, versaoSoap, 500, falha); } catch (Exception) { }
            }
        }

        private static void Responder(HttpListenerContext ctx, string versaoSoap, int status, string conteudoBody)
        {
            string xml = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + versaoSoap + "\"><soap:Body>" + conteudoBody + "</soap:Body></soap:Envelope>";
            byte[] bytes = Encoding.UTF8.GetBytes(xml);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = (versaoSoap == Soap12 ? "application/soap+xml" : "text/xml") + "; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.OutputStream.Close();
        }

        /// <summary>SOAP 1.1 SOAPAction header, or the action parameter of the SOAP 1.2 Content-Type.</summary>
        private static string ObterMetodo(HttpListenerRequest req)
        {
            string acao = req.Headers["SOAPAction"];
            if (string.IsNullOrEmpty(acao) && req.ContentType != null)
            {
                foreach (var parte in req.ContentType.Split(';'))
                {
                    var p = parte.Trim();
                    if (p.StartsWith("action=", StringComparison.OrdinalIgnoreCase))
                        acao = p.Substring(7);
                }
            }
            acao = (acao ?? string.Empty).Trim('"');
            int barra = acao.LastIndexOf('/');
            return barra >= 0 ? acao.Substring(barra + 1) : acao;
        }

        /// <summary>The first element below the SOAP wrapper whose namespace is not the wrapper's.</summary>
        private static XmlElement ObterMensagem(XmlElement raiz)
        {
            foreach (XmlNode no in raiz.GetElementsByTagName("*"))
            {
                if (no.NamespaceURI != raiz.NamespaceURI)
                    return (XmlElement)no;
            }
            return null;
        }

        private static string ObterCabecalho(XmlDocument envelope, string nome)
        {
            XmlElement header = PrimeiroElemento(envelope.DocumentElement, "Header");
            if (header == null) return null;
            foreach (XmlNode no in header.GetElementsByTagName("*"))
                if (no.LocalName == nome) return no.InnerText;
            return null;
        }

        private static XmlElement PrimeiroElemento(XmlElement pai, string nomeLocal)
        {
            foreach (XmlNode no in pai.ChildNodes)
                if (no is XmlElement && no.LocalName == nomeLocal) return (XmlElement)no;
            return null;
        }

        private static XmlElement PrimeiroFilho(XmlElement pai)
        {
            foreach (XmlNode no in pai.ChildNodes)
                if (no is XmlElement) return (XmlElement)no;
            return null;
        }

        public static string Escapar(string texto)
        {
            return System.Security.SecurityElement.Escape(texto ?? string.Empty);
        }
    }
}
