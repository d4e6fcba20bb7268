/*
 * Cancels a service note by signing a cancellation request, sending it to the web service and
 * turning the XML reply into a RetornoCancelamentoNFSe. CancelarNFse picks the client by the
 * emitter's schema version. v2 goes through ProcessarEnvioV2 with the WSSaoPauloRTCSync client,
 * and every other version uses the WebServiceSaoPaulo client; both get the same proxy and
 * certificate setup. Before sending, GerarTagAssinatura rewrites _xmlCancelamento with a per-note
 * signature and a document signature. The reply is held in _xmlRetorno and read by a parser for
 * that version.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.NFSeSaoPaulo;
using MelleVik.Aplicacao.NFSe.Processador.NFSeSaoPaulo;
using MelleVik.Aplicacao.NFSe.Schema;
using MelleVik.Aplicacao.NFSe.WebServiceSaoPaulo;
using MelleVik.Aplicacao.NFSe.WSSaoPauloRTCSync;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Aplicacao.NFSe.NFSeSaoPaulo
{
    public class CancelamentoNFSeSaoPaulo : ICancelamentoNFSe
    {
        private readonly X509Certificate2 _certificateX509;
        private readonly Emitente _emitente;
        private readonly string _urlWebService;
        private string _xmlRetorno;
        private readonly int _tipoAmbiente;
        private readonly ConfiguracaoProxy _configProxy;
        private string _xmlCancelamento;

        /// <summary>
        /// A null configProxy is replaced with one that has UsaProxy false, so later code can read
        /// UsaProxy without a null check.
        /// </summary>
        public CancelamentoNFSeSaoPaulo(Emitente emitente, int tipoAmbiente, string urlWebService, X509Certificate2 certificateX509, ConfiguracaoProxy configProxy, string xmlCancelamento)
        {
            _tipoAmbiente = tipoAmbiente;
            _emitente = emitente;
            _urlWebService = urlWebService;
            _certificateX509 = certificateX509;
            _configProxy = configProxy;
            _xmlCancelamento = xmlCancelamento;

            if (_configProxy == null)
            {
                _configProxy = new ConfiguracaoProxy() { UsaProxy = false };
            }
        }

        /// <summary>
        /// Any exception that reaches this catch, including one from the v2 path, becomes an
        /// ApplicationException whose message is built by TratarMensagensErro.
        /// </summary>
        public RetornoCancelamentoNFSe CancelarNFse()
        {
            try
            {
                if (_emitente.VersaoNfse == VersaoSchemaNfse.v2) return ProcessarEnvioV2();

                GerarTagAssinatura();

                using (var webService = new MelleVik.Aplicacao.NFSe.WebServiceSaoPaulo.LoteNFe())
                {
                    webService.Url = _urlWebService;

                    if (_configProxy.UsaProxy)
                    {
                        var credencial = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                        // With UsaPorta set, the proxy uses the address and PortaProxy. Otherwise
                        // it takes only the address, and the true argument makes it bypass local
                        // addresses.
                        IWebProxy proxyObj = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);

                        if (_configProxy.RequerAutenticacao)
                        {
                            // Credentials are attached only when authentication is required and
                            // the user name has non-blank text.
                            if (!string.IsNullOrEmpty(_configProxy.Usuario) && (_configProxy.Usuario.Trim().Length > 0))
                                proxyObj.Credentials = credencial;
                        }

                        webService.Proxy = proxyObj;
                    }

                    // The certificate is presented on the HTTPS connection, and the same
                    // certificate signs the request.
                    webService.ClientCertificates.Add(_certificateX509);

                    // The first argument is the schema number from CabecalhoNFSeSaoPaulo. On this
                    // path it is 1, because v2 has already returned.
                    _xmlRetorno = webService.CancelamentoNFe(CabecalhoNFSeSaoPaulo.VersaoSchema(_emitente.VersaoNfse), _xmlCancelamento);

                    return ObterRetornoCancelamento();
                }
            }
            catch (Exception ex)
            {
                var mensagemErro = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagemErro);
            }
        }

        /// <summary>
        /// Uses the same proxy and certificate setup as CancelarNFse, but with the other client,
        /// and VersaoSchema yields 2. Errors from signing or sending propagate to the catch in
        /// CancelarNFse, while errors from reading the reply are handled inside
        /// ObterRetornoCancelamentoV2.
        /// </summary>
        private RetornoCancelamentoNFSe ProcessarEnvioV2()
        {
            GerarTagAssinatura();

            using (var webService = new MelleVik.Aplicacao.NFSe.WSSaoPauloRTCSync.LoteNFe())
            {
                webService.Url = _urlWebService;

                if (_configProxy.UsaProxy)
                {
                    var credencial = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                    IWebProxy proxyObj = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);

                    if (_configProxy.RequerAutenticacao)
                    {
                        if (!string.IsNullOrEmpty(_configProxy.Usuario) && (_configProxy.Usuario.Trim().Length > 0))
                            proxyObj.Credentials = credencial;
                    }
                    webService.Proxy = proxyObj;
                }

                webService.ClientCertificates.Add(_certificateX509);

                _xmlRetorno = webService.CancelamentoNFe(CabecalhoNFSeSaoPaulo.VersaoSchema(_emitente.VersaoNfse), _xmlCancelamento);

                return ObterRetornoCancelamentoV2();
            }
        }

        /// <summary>
        /// _xmlCancelamento must have a Detalhe element holding ChaveNFe with InscricaoPrestador
        /// and NumeroNFe. If Detalhe is missing, a specific message is thrown.
        /// </summary>
        private void GerarTagAssinatura()
        {
            var xmlDoc = XDocument.Parse(_xmlCancelamento);
            var rootElement = xmlDoc.Root;
            var detalheElement = rootElement.Element(XName.Get("Detalhe")) ?? throw new ApplicationException("Não foi encontrada especificação da nota a cancelar!");
            var inscricaoPrestador = detalheElement.Element(XName.Get("ChaveNFe")).Element(XName.Get("InscricaoPrestador")).Value;
            var numeroNFe = detalheElement.Element(XName.Get("ChaveNFe")).Element(XName.Get("NumeroNFe")).Value;
            var assinaturaElement = detalheElement.Element(XName.Get("AssinaturaCancelamento"));

            // The signed text is the inscricao padded to 8 digits followed by the note number
            // padded to 12. For example, inscricao 1234567 and note 42 give 01234567000000000042.
            // PadLeft does not shorten longer values.
            var stringCNPJeNumeroNFe = (inscricaoPrestador).PadLeft(8, '0') + (numeroNFe).PadLeft(12, '0');

            var xml = new XmlDocument();
            xml.LoadXml(_xmlCancelamento);

            // Only the first AssinaturaCancelamento element in the document receives the value
            // from SignRPS.
            xml.DocumentElement.GetElementsByTagName("AssinaturaCancelamento")[0].InnerText = ProcessadorLoteNFSeSaoPaulo.SignRPS(_certificateX509, stringCNPJeNumeroNFe);
            string xmlString = xml.OuterXml;

            var assinadorXmlNfeSP = new AssinadorXMLNFSeSaoPaulo(_certificateX509, xmlString);
            // The whole request, which now carries the note signature, is signed as
            // PedidoCancelamentoNFe and replaces _xmlCancelamento. The order matters, because the
            // document signature must cover the already filled note signature.
            _xmlCancelamento = assinadorXmlNfeSP.AssinarMensagemXml("PedidoCancelamentoNFe", "");
        }

        /// <summary>
        /// Reads the reply on the non-v2 path. It looks for Cabecalho first in the namespace held
        /// in xmlns and then without a namespace. In the second case xmlns becomes empty, so all
        /// later lookups also use no namespace.
        /// </summary>
        private RetornoCancelamentoNFSe ObterRetornoCancelamento()
        {
            int codigoAlerta = 0;
            int codigoErro = 0;
            string mensagemAlerta = string.Empty;
            string mensagemErro = string.Empty;
            bool temErro = false;
            var sb = new StringBuilder();
            string xmlns = "http://www.prefeitura.gov.sp.br/nfe";

            var retorno = new RetornoCancelamentoNFSe();

            var xmlDoc = XDocument.Parse(_xmlRetorno);
            var rootElement = xmlDoc.Root;
            retorno.XmlRetorno = rootElement.ToString();

            var cabecalhoElement = rootElement.Element(XName.Get("Cabecalho", xmlns));
            if (cabecalhoElement == null)
            {
                cabecalhoElement = rootElement.Element(XName.Get("Cabecalho"));
                if (cabecalhoElement == null) throw new ApplicationException("Não foi possível obter o Cabecalho do xml de retorno");
                xmlns = string.Empty;
            }

            var alertaElement = rootElement.Element(XName.Get("Alerta", xmlns));
            var erroElement = rootElement.Element(XName.Get("Erro", xmlns));
            if (cabecalhoElement != null)
            {
                var sucessoElement = cabecalhoElement.Element(XName.Get("Sucesso", xmlns));
                // A missing Sucesso counts as failure. Text other than true or false makes
                // Convert.ToBoolean throw, and CancelarNFse turns that into an
                // ApplicationException.
                if (sucessoElement == null) retorno.Sucesso = false;
                else retorno.Sucesso = Convert.ToBoolean(sucessoElement.Value);
            }

            if (alertaElement != null)
            {
                // Alerta and Erro must each have Codigo and Descricao children, or reading Value
                // throws. A non-numeric code leaves the code at 0.
                temErro = int.TryParse(alertaElement.Element(XName.Get("Codigo", xmlns)).Value, out codigoAlerta);
                mensagemAlerta = alertaElement.Element(XName.Get("Descricao", xmlns)).Value;
            }

            if (erroElement != null)
            {
                temErro = int.TryParse(erroElement.Element(XName.Get("Codigo", xmlns)).Value, out codigoErro);
                mensagemErro = erroElement.Element(XName.Get("Descricao", xmlns)).Value;
            }

            if (retorno.Sucesso)
            {
                retorno.MensagemRetorno = "Nota Fiscal Cancelada com sucesso!";
            }
            else
            {
                sb.AppendLine("Problemas ao cancelar Nota Fiscal: ");
                // Codes of 0, including unparsed ones, are left out, so a failed reply may yield
                // only the heading line.
                if (codigoAlerta > 0) sb.AppendLine(string.Format("Alerta: {0} - {1}", codigoAlerta, mensagemAlerta));
                if (codigoErro > 0) sb.AppendLine(string.Format("Erro: {0} - {1}", codigoErro, mensagemErro));
                retorno.MensagemRetorno = sb.ToString();
            }

            return retorno;
        }

        /// <summary>
        /// Reads the reply on the v2 path using names without a namespace. Any error while reading
        /// is caught here and returned as an unsuccessful result instead of being thrown.
        /// </summary>
        private RetornoCancelamentoNFSe ObterRetornoCancelamentoV2()
        {
            RetornoCancelamentoNFSe retorno = new RetornoCancelamentoNFSe() { Sucesso = false, Data = DateTime.Now, MensagemRetorno = string.Empty, XmlRetorno = string.Empty };
            try
            {
                var xmlDoc = XDocument.Parse(_xmlRetorno);
                var rootElement = xmlDoc.Root;
                retorno.XmlRetorno = rootElement.ToString();

                var elCabecalho = rootElement.Element(XName.Get("Cabecalho"));
                var elAlerta = rootElement.Element(XName.Get("Alerta"));
                var elErro = rootElement.Element(XName.Get("Erro"));

                // A missing Sucesso, or a value other than true or false, leaves temSucesso false.
                // A missing Cabecalho throws on this access, and the catch below handles it.
                bool.TryParse(elCabecalho.Element(XName.Get("Sucesso"))?.Value, out bool temSucesso);

                retorno.Sucesso = temSucesso;
                // Error text comes first, and alert text is appended directly after it with no
                // separator.
                if (elErro != null) retorno.MensagemRetorno = ObterMensagemRetorno(elErro);
                if (elAlerta != null)
                {
                    if (string.IsNullOrEmpty(retorno.MensagemRetorno)) retorno.MensagemRetorno = ObterMensagemRetorno(elAlerta);
                    else retorno.MensagemRetorno += ObterMensagemRetorno(elAlerta);
                }

                // On success the collected messages are replaced, so alerts from a successful
                // reply are not returned.
                if (retorno.Sucesso) retorno.MensagemRetorno = "Nota fiscal cancelada com sucesso!";
            }
            catch (Exception ex)
            {
                retorno.MensagemRetorno = TratarMensagensErro.TratarExcecoes(ex);
                retorno.Sucesso = false;
            }

            return retorno;
        }

        /// <summary>
        /// Builds text from Codigo and Descricao children in document order. A pair is emitted once
        /// both values are non-empty, and then both are reset. For example, Codigo 101, Descricao
        /// X, Codigo 202, Descricao Y give "Código: 101 - Mensagem: X - Código: 202 - Mensagem: Y".
        /// A Codigo with no later Descricao is dropped, and a second Codigo before a Descricao
        /// overwrites the first.
        /// </summary>
        private string ObterMensagemRetorno(XElement elMensagens)
        {
            var mensagem = string.Empty;
            var codigo = string.Empty;
            var descricao = string.Empty;

            foreach (var childElement in elMensagens.Elements())
            {
                switch (childElement.Name.LocalName)
                {
                    case "Codigo":
                        codigo = childElement?.Value;
                        break;
                    case "Descricao":
                        descricao = childElement?.Value;
                        break;
                    default:
                        break;
                }
                if (!string.IsNullOrEmpty(codigo) && !string.IsNullOrEmpty(descricao))
                {
                    if (string.IsNullOrEmpty(mensagem)) mensagem = "Código: " + codigo + " - Mensagem: " + descricao;
                    else mensagem += " - Código: " + codigo + " - Mensagem: " + descricao;
                    codigo = string.Empty;
                    descricao = string.Empty;
                }
            }

            return mensagem;
        }
    }
}
