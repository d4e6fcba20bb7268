/*
 * Queries the processing situation of a São Paulo NFS-e lot. ObterXmlConsultaSituacaoLote builds
 * the request body from the emitter CNPJ and a protocol number. ConsultarLoteXML sends any request
 * string through the LoteNFeAsync SOAP client, using the client certificate and an optional proxy,
 * and maps the typed response into a RetornoConsultaLoteNFSe. While mapping, the response is
 * re-serialized to XML, kept in _xmlRetornoConsulta and written to a debug file when the host
 * debug flag is on. Each consultation overwrites that field, so an instance holds only the latest
 * response.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.WSSaoPauloRTCAsync;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Aplicacao.NFSe.NFSeSaoPaulo
{
    public class ConsultaLoteNFSeSaoPaulo : IConsultaLoteXML, IConsultaLoteXMLSaoPaulo
    {
        private readonly int _tipoAmbiente;
        private readonly string _urlWebService;
        private readonly X509Certificate2 _certificateX509;
        private readonly ConfiguracaoProxy _configProxy;
        private readonly Emitente _emitente;
        /// <summary>
        /// Raw XML of the latest response, filled by ObterXmlRetorno after every service call that
        /// returns.
        /// </summary>
        private string _xmlRetornoConsulta;

        public ConsultaLoteNFSeSaoPaulo(Emitente emitente, int tipoAmbiente, string urlWebService, X509Certificate2 certificado, ConfiguracaoProxy configProxy)
        {
            _emitente = emitente;
            _tipoAmbiente = tipoAmbiente;
            _urlWebService = urlWebService;
            _certificateX509 = certificado;
            _configProxy = configProxy;
        }

        public RetornoConsultaLoteNFSe ConsultarLoteXML(string xmlConsultaLote)
        {
            try
            {
                using (LoteNFeAsync ws = new LoteNFeAsync())
                {
                    ws.Url = _urlWebService;

                    if (_configProxy != null && _configProxy.UsaProxy)
                    {
                        NetworkCredential credentialCache = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                        // With UsaPorta the proxy is built from the host plus PortaProxy;
                        // otherwise Endereco is taken as a full proxy address and local addresses
                        // bypass the proxy.
                        System.Net.IWebProxy proxy = ((_configProxy.UsaPorta) ? new System.Net.WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new System.Net.WebProxy(_configProxy.Endereco.Trim(), true));

                        if (_configProxy.RequerAutenticacao)
                        {
                            // Credentials are attached only when authentication is required and
                            // the user name has non-blank text; a whitespace-only user leaves the
                            // proxy anonymous, while an empty password is still sent.
                            if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)                            
                                proxy.Credentials = credentialCache;
                        }

                        ws.Proxy = proxy;
                    }

                    ws.ClientCertificates.Add(_certificateX509);

                    // The schema version argument comes from the emitter's VersaoNfse through
                    // CabecalhoNFSeSaoPaulo.VersaoSchema; the request XML is passed on as given.
                    ConsultaSituacaoLoteResponseRetornoXML retWS = ws.ConsultaSituacaoLoteSync(CabecalhoNFSeSaoPaulo.VersaoSchema(_emitente.VersaoNfse), xmlConsultaLote);                    
                    return ObterRetornoConsultaSituacaoLote(retWS);
                }
            }
            catch (Exception ex)
            {
                // Any failure, from transport to response mapping, leaves this method as an
                // ApplicationException carrying only the message produced by TratarMensagensErro.
                string mensagemTratada = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagemTratada);
            }
        }

        public string ObterXmlConsultaSituacaoLote(string numRecibo)
        {
            StringBuilder xml = new StringBuilder();
            string xmlns = "http://www.prefeitura.sp.gov.br/nfe";
            string xmlns_tipos = "http://www.prefeitura.sp.gov.br/nfe/tipos";            

            // CNPJ and numRecibo are concatenated into the markup as they are, under the default
            // nfe namespace, with the tipos prefix on the child elements.
            xml.AppendLine("<PedidoConsultaSituacaoLote xmlns=\"" + xmlns + "\" xmlns:tipos=\"" + xmlns_tipos + "\">");

            xml.AppendLine("<tipos:CPFCNPJRemetente>");
            xml.AppendLine("<tipos:CNPJ>" + _emitente.CNPJ + "</tipos:CNPJ>");
            xml.AppendLine("</tipos:CPFCNPJRemetente>");

            xml.AppendLine("<tipos:NumeroProtocolo>" + numRecibo + "</tipos:NumeroProtocolo>");

            xml.AppendLine("</PedidoConsultaSituacaoLote>");

            return xml.ToString();
        }

        private RetornoConsultaLoteNFSe ObterRetornoConsultaSituacaoLote(ConsultaSituacaoLoteResponseRetornoXML retWS)
        {
            // A successful response returns exactly these defaults: no error, empty message and
            // lot number, and situation NaoProcessado. Only the failure branch below changes
            // anything.
            RetornoConsultaLoteNFSe retorno = new RetornoConsultaLoteNFSe()
            {
                Erro = false,
                MensagemRetorno = string.Empty,
                NumeroLote = string.Empty,
                Situacao = RetornoConsultaLoteNFSe.SituacaoLote.NaoProcessado
            };

            // Called before Sucesso is checked so the raw XML is captured for both outcomes.
            ObterXmlRetorno(retWS);

            if (!retWS.Sucesso)
            {
                if (retWS.Erro.Length > 0)
                {
                    retorno.Erro = true;
                    foreach (tpEventoAsync err in retWS.Erro)
                    {
                        // Messages are joined with " - ": errors (1, "A") and (2, "B") give
                        // "Código: 1 - Mensagem: A - Código: 2 - Mensagem: B".
                        string mensagem = string.Format("Código: {0} - Mensagem: {1}", err.Codigo, err.Descricao);
                        if (string.IsNullOrWhiteSpace(retorno.MensagemRetorno))
                            retorno.MensagemRetorno = mensagem;
                        else
                            retorno.MensagemRetorno += " - " + mensagem;
                    }
                }
            }

            return retorno;
        }

        private void ObterXmlRetorno(ConsultaSituacaoLoteResponseRetornoXML retWS)
        {
            if (retWS == null)
                return;

            XmlSerializer xs = new XmlSerializer(typeof(ConsultaSituacaoLoteResponseRetornoXML));
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // The tipos prefix and the default namespace make the serialized tags use the same
            // namespaces as the request.
            ns.Add("tipos", @"http://www.prefeitura.sp.gov.br/nfe/tipos");
            ns.Add("", @"http://www.prefeitura.sp.gov.br/nfe");

            XmlWriterSettings settings = new XmlWriterSettings() { Indent = true, OmitXmlDeclaration = true };

            StringBuilder retornoXML = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(retornoXML, settings))
            {
                xs.Serialize(writer, retWS, ns);
            }

            // Parsing and printing through XDocument yields an indented string with no XML
            // declaration.
            XDocument doc = XDocument.Parse(retornoXML.ToString());
            _xmlRetornoConsulta = doc.ToString();

            if (ConfiguracaoHost.FlagDebug) ConfiguracaoHost.SalvarXmlFuncaoDebug(Modelo.Tools.Utils.GetNomeArquivo("ConsultaSituacaoLoteRet"), _xmlRetornoConsulta);
        }

    }
}
