// Stand-in (NFS-e): SOAP 1.1/1.2 layer of the loopback servers: reads the operation and its string parameters, wraps the answer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace NFSeStub
{
    public abstract class ServidorSoap : ServidorHttp
    {
        protected ServidorSoap(int porta) : base(porta) { }

        /// <summary>The answer's return element (e.g. unqualified outputXML or return, RetornoXML in the operation's namespace); null puts the answer's XML itself in the response.</summary>
        protected abstract XName ElementoRetorno(string operacao, XNamespace nsOperacao);

        /// <summary>Runs one operation; argumentos are the operation's parameters in order, as XML text.</summary>
        protected abstract string Operar(string operacao, IList<string> argumentos);

        protected override Resposta Atender(HttpListenerRequest requisicao, string corpo)
        {
            if (requisicao.HttpMethod != "POST")
                return AtenderGet(requisicao);

            XDocument envelope;
            try { envelope = XDocument.Parse(corpo); }
            catch (Exception ex) { return Falha("http://schemas.xmlsoap.org/soap/envelope/", "Envelope SOAP inválido: " + ex.Message); }

            var nsSoap = envelope.Root.Name.Namespace;
            var body = envelope.Root.Elements().FirstOrDefault(e => e.Name.LocalName == "Body");
            var op = body == null ? null : body.Elements().FirstOrDefault();
            if (op == null)
                return Falha(nsSoap.NamespaceName, "Envelope SOAP sem operação no Body");

            var nomeOp = op.Name.LocalName;
            var operacao = nomeOp.EndsWith("Request") ? nomeOp.Substring(0, nomeOp.Length - "Request".Length) : nomeOp;
            var argumentos = op.Elements().Select(Conteudo).ToList();
            Log(operacao + " (" + argumentos.Count + " parâmetro(s))");

            string retorno;
            try { retorno = Operar(operacao, argumentos); }
            catch (FalhaSoap ex) { return Falha(nsSoap.NamespaceName, ex.Message); }

            var nsOp = op.Name.Namespace;
            var nomeResposta = nomeOp.EndsWith("Request") ? operacao + "Response" : nomeOp + "Response";
            var nomeRetorno = ElementoRetorno(operacao, nsOp);
            var elRetorno = nomeRetorno == null ? XElement.Parse(retorno) : new XElement(nomeRetorno, retorno);
            var elResposta = new XElement(nsOp + nomeResposta, elRetorno);
            if (nsOp != XNamespace.None)
                elResposta.Add(new XAttribute(XNamespace.Xmlns + "ns2", nsOp.NamespaceName));
            var resposta = new XElement(nsSoap + "Envelope",
                new XAttribute(XNamespace.Xmlns + "soap", nsSoap.NamespaceName),
                new XElement(nsSoap + "Body", elResposta));
            // No XML declaration: the hand-built clients read Envelope as the document's first child.
            return new Resposta(200, TipoConteudo(nsSoap.NamespaceName), resposta.ToString(SaveOptions.DisableFormatting));
        }

        protected virtual Resposta AtenderGet(HttpListenerRequest requisicao)
        {
            return new Resposta(405, "text/plain; charset=utf-8", "Use POST (SOAP)");
        }

        /// <summary>A parameter is either escaped/CDATA text or XML written inside the element.</summary>
        private static string Conteudo(XElement parametro)
        {
            if (parametro.HasElements)
                return parametro.Elements().First().ToString(SaveOptions.DisableFormatting);
            return parametro.Value.Trim();
        }

        private static string TipoConteudo(string nsSoap)
        {
            return nsSoap == "http://www.w3.org/2003/05/soap-envelope" ? "application/soap+xml; charset=utf-8" : "text/xml; charset=utf-8";
        }

        private static Resposta Falha(string nsSoap, string mensagem)
        {
            XNamespace ns = nsSoap;
            var soap12 = nsSoap == "http://www.w3.org/2003/05/soap-envelope";
            var fault = soap12
                ? new XElement(ns + "Fault",
                    new XElement(ns + "Code", new XElement(ns + "Value", "soap:Receiver")),
                    new XElement(ns + "Reason", new XElement(ns + "Text", new XAttribute(XNamespace.Xml + "lang", "pt-BR"), mensagem)))
                : new XElement(ns + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", mensagem));
            var env = new XElement(ns + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", nsSoap), new XElement(ns + "Body", fault));
            return new Resposta(500, TipoConteudo(nsSoap), env.ToString(SaveOptions.DisableFormatting));
        }
    }

    /// <summary>Answered as a SOAP Fault (unknown operation, unreadable message).</summary>
    public class FalhaSoap : Exception
    {
        public FalhaSoap(string mensagem) : base(mensagem) { }
    }
}
