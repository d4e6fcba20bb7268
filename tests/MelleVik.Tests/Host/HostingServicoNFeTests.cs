/*
 * Starts HostingServicoNFe on a loopback port, sends it hand-built SOAP 1.1 requests as a plain
 * RPC client would, and stops it. The start and stop events are counted so each is seen to fire
 * exactly once. The stop count is checked only after the finally block has run.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using MelleVik.Aplicacao.HostWCF.ServicoWCF;
using MelleVik.Aplicacao.ServicoWCF;
using MelleVik.Modelo.Entidades;
using Xunit;

namespace MelleVik.Tests.Host
{
    public class HostingServicoNFeTests
    {
        private const string Ns = "http://MelleVik.WebServices/IxviniaServicoNFe";

        [Fact]
        public void IniciaAtendeChamadasRpcPadraoEPara()
        {
            // Port 18121 differs from the ports of the other tests' servers, so this host does not
            // bind a port another test holds.
            var config = new ConfiguracaoHost { EnderecoHost = "http://127.0.0.1", Porta = 18121, NomeHost = "MelleVikTeste" };
            var host = new HostingServicoNFe(config);
            int iniciado = 0, parado = 0;
            host.AfterServiceStart += () => iniciado++;
            host.AfterServiceStop += () => parado++;

            host.IniciarServico();
            try
            {
                Assert.Equal(1, iniciado);
                // Reply part read unqualified, as a standard RPC client reads it.
                Assert.Equal(IxviniaServicoNFe2.VersaoHostNFe, Chamar(config.EnderecoCompletoHost, "GetVersao", "").Element("GetVersaoResult").Value);
                Assert.StartsWith("1.0.", IxviniaServicoNFe2.VersaoHostNFe);
                // Parameters sent unqualified reach the operation: the unknown CNPJ comes back in the fault.
                Assert.Contains("CNPJ: 99888777000166", Chamar(config.EnderecoCompletoHost, "StatusServico",
                    "<cnpj>99888777000166</cnpj><nomeCertificado>x</nomeCertificado><tipoAmbiente>2</tipoAmbiente>").ToString());
            }
            finally
            {
                host.PararServico();
            }
            Assert.Equal(1, parado);
        }

        /// <summary>
        /// Wraps the parts in an operation element of the service namespace inside a SOAP 1.1
        /// envelope and posts it with the matching quoted SOAPAction. It returns the first node of
        /// the Body, which is the response element or, on a fault, the Fault element.
        /// </summary>
        private static XElement Chamar(string url, string operacao, string partes)
        {
            var requisicao = (HttpWebRequest)WebRequest.Create(url);
            requisicao.Method = "POST";
            requisicao.ContentType = "text/xml; charset=utf-8";
            requisicao.Headers["SOAPAction"] = "\"" + Ns + "/IxviniaServicoNFe/" + operacao + "\"";
            byte[] corpo = Encoding.UTF8.GetBytes("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" +
                "<q:" + operacao + " xmlns:q=\"" + Ns + "\">" + partes + "</q:" + operacao + "></s:Body></s:Envelope>");
            using (var fluxo = requisicao.GetRequestStream())
                fluxo.Write(corpo, 0, corpo.Length);

            WebResponse resposta;
            try { resposta = requisicao.GetResponse(); }
            catch (WebException ex) when (ex.Response != null) { resposta = ex.Response; }
            using (resposta)
                return (XElement)XDocument.Load(resposta.GetResponseStream()).Root.Elements().Last().FirstNode;
        }
    }
}
