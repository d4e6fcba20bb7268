/*
 * Cancels a service invoice through the publica SOAP service. ConverteXmlCancelaNFSePadrao reads
 * an internal cancellation request in the HostNFe namespace, rebuilds it as a CancelarNfseEnvio
 * document for the service, signs it and stores it in _xmlCancelamento, replacing the XML given to
 * the constructor. CancelarNFse sends whatever _xmlCancelamento holds, using the certificate and
 * an optional proxy, keeps the raw answer in _xmlRetorno and hands it to ObterRetornoCancelamento,
 * which turns it into a success flag and a message. For the converted request to be the one sent,
 * the conversion has to run before CancelarNFse.
 */
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;
using MelleVik.Aplicacao.NFSe.WSPublicaItajai;
using MelleVik.Aplicacao.NFSe.Schema;
using MelleVik.Modelo.Entidades.NFSe;

namespace MelleVik.Aplicacao.NFSe.Publica
{
    public class CancelamentoNFSePublica : ICancelamentoNFSe, IConverteXmlCancelaNFSeXmlPadrao
    {
        /// <summary>
        /// Serves both as the TLS client certificate and as the signing certificate.
        /// </summary>
        private readonly X509Certificate2 _certificateX509;
        private readonly Emitente _emitente;
        private readonly string _urlWebService;
        private string _xmlRetorno;
        private readonly int _tipoAmbiente;
        private readonly ConfiguracaoProxy _configProxy;
        /// <summary>
        /// Holds the request body sent by CancelarNFse; the constructor sets it and
        /// ConverteXmlCancelaNFSePadrao overwrites it.
        /// </summary>
        private string _xmlCancelamento;
        /// <summary>
        /// Namespace of the internal request that the conversion reads; xmlns below is the service
        /// namespace, used for the outgoing request and the response.
        /// </summary>
        private const string xmlnsHost = "http://www.ixvinia.com.br/HostNFe";
        private const string xmlns = "http://www.publica.inf.br";

        public CancelamentoNFSePublica(Emitente emitente, int tipoAmbiente, string urlWebService, X509Certificate2 certificadoX509, ConfiguracaoProxy configProxy, string xmlCancelamento)
        {
            _tipoAmbiente = tipoAmbiente;
            _emitente = emitente;
            _urlWebService = urlWebService;
            _certificateX509 = certificadoX509;
            _configProxy = configProxy;
            _xmlCancelamento = xmlCancelamento;
        }

        public RetornoCancelamentoNFSe CancelarNFse()
        {
            try
            {
                // Adds a handler that accepts the server certificate only when there are no SSL
                // policy errors; the handler is added again on every call.
                ServicePointManager.ServerCertificateValidationCallback += (sender, certificate, chain, errors) => errors == SslPolicyErrors.None;
                using (ServicesService wsPublica = new ServicesService())
                {
                    wsPublica.Url = _urlWebService;

                    // A proxy is set only when a configuration exists and UsaProxy is on; the port
                    // is used only when UsaPorta is set, otherwise the address alone is passed and
                    // local addresses bypass the proxy.
                    if (_configProxy != null)
                        if (_configProxy.UsaProxy)
                        {
                            NetworkCredential objCrededential = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                            WebProxy objWebProxy;
                            if (_configProxy.UsaPorta)
                                objWebProxy = new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy);
                            else objWebProxy = new WebProxy(_configProxy.Endereco.Trim(), true);

                            // Credentials are attached only when authentication is required and
                            // the user name is not blank.
                            if (_configProxy.RequerAutenticacao)
                                if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    objWebProxy.Credentials = objCrededential;

                            wsPublica.Proxy = objWebProxy;
                        }
                    
                    wsPublica.ClientCertificates.Add(_certificateX509);

                    // The response is kept in a field because ObterRetornoCancelamento reads it
                    // from there after the client is disposed.
                    _xmlRetorno = wsPublica.CancelarNfse(_xmlCancelamento);
                }

                var retorno = ObterRetornoCancelamento();

                return retorno;
            }
            catch (Exception e)
            {
                // Every failure, including parse errors in the response, is reduced to a message
                // by TratarMensagensErro and rethrown as ApplicationException.
                string mensagem = TratarMensagensErro.TratarExcecoes(e);
                throw new ApplicationException(mensagem);
            }
        }

        /// <summary>
        /// Success is decided by structure alone: the cancellation counts as done when
        /// Cancelamento/Confirmacao/Pedido exists and carries at least one attribute.
        /// </summary>
        private RetornoCancelamentoNFSe ObterRetornoCancelamento()
        {
            try
            {
                RetornoCancelamentoNFSe retorno = new RetornoCancelamentoNFSe();

                var documentXml = XDocument.Parse(_xmlRetorno, LoadOptions.None);
                var root = documentXml.Root ?? throw new ApplicationException("Elemento raiz não encontrado no xml de retorno de cancelamento");
                // The unformatted root is stored whether or not the cancellation succeeded.
                retorno.XmlRetorno = root.ToString(SaveOptions.DisableFormatting);

                var cancelamento = root.Element(XName.Get("Cancelamento", xmlns));
                var confirmacao = cancelamento?.Element(XName.Get("Confirmacao", xmlns));
                var pedido = confirmacao?.Element(XName.Get("Pedido", xmlns));
                var atributo = pedido?.FirstAttribute;

                if (atributo != null)
                {
                    retorno.Sucesso = true;
                    retorno.MensagemRetorno = "A Nfse foi cancelada com sucesso!";
                }
                else
                {
                    retorno.Sucesso = false;

                    // The message list is looked up in the service namespace first and then
                    // without a namespace, but Codigo, Mensagem and Correcao inside each message
                    // are read only in the service namespace, so unqualified children give empty
                    // text.
                    var mensagemRetorno = root.Element(XName.Get("ListaMensagemRetorno", xmlns)) ?? root.Element(XName.Get("ListaMensagemRetorno"));

                    if (mensagemRetorno != null)
                    {
                        var mensagens = mensagemRetorno.Elements(XName.Get("MensagemRetorno", xmlns)) ?? mensagemRetorno.Elements(XName.Get("MensagemRetorno"));

                        if (mensagens != null)
                            foreach (var m in mensagens)
                            {
                                // Messages are appended in document order; a missing child adds
                                // only its label, because the null-conditional yields null text.
                                retorno.MensagemRetorno += "Código: " + m.Element(XName.Get("Codigo", xmlns))?.Value + " ";
                                retorno.MensagemRetorno += "Mensagem: " + m.Element(XName.Get("Mensagem", xmlns))?.Value + " ";
                                retorno.MensagemRetorno += "Correção: " + m.Element(XName.Get("Correcao", xmlns))?.Value;
                            }
                    }
                }

                return retorno;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Builds the outgoing request from the internal one, taking only Numero and
        /// CodigoMunicipio from it, while Cnpj and InscricaoMunicipal come from the emitter.
        /// </summary>
        public void ConverteXmlCancelaNFSePadrao(string _xmlCancelaNfse, int _anoEmissao)
        {
            try
            {
                var mensagemErro = new StringBuilder();

                var xmlCancelamentoPadrao = XDocument.Parse(_xmlCancelaNfse);

                var root = xmlCancelamentoPadrao.Root ?? throw new ApplicationException("Elemento raiz inexistente no xml padrão");

                // The Pedido, InfPedidoCancelamento and IdentificacaoNfse elements are required; a
                // missing Numero or CodigoMunicipio just leaves that tag empty.
                var elementPedido = root.Element(XName.Get("Pedido", xmlnsHost)) ?? throw new ApplicationException("Elemento Pedido não encontrado no XML padrão");
                var elementInfPedidoCancelamento = elementPedido.Element(XName.Get("InfPedidoCancelamento", xmlnsHost)) ?? throw new ApplicationException("Elemento InfPedidoCancelamento não encontrado no XML padrão");
                var elementIdentificacaoNfse = elementInfPedidoCancelamento.Element(XName.Get("IdentificacaoNfse", xmlnsHost)) ?? throw new ApplicationException("Elemento IdentificacaoNfse não encontrado no XML padrão");
                var elementNumero = elementIdentificacaoNfse.Element(XName.Get("Numero", xmlnsHost));
                var elementCodigoMunicipio = elementIdentificacaoNfse.Element(XName.Get("CodigoMunicipio", xmlnsHost));
                var elementCodigoCancelamento = elementInfPedidoCancelamento.Element(XName.Get("CodigoCancelamento", xmlnsHost));
                var elementCodigoVerificacao = elementIdentificacaoNfse.Element(XName.Get("CodigoVerificacao", xmlnsHost));
                var elementMotivoCancelamento = elementInfPedidoCancelamento.Element(XName.Get("Ixvinia_MotivoCancelamento", xmlnsHost));

                mensagemErro.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                mensagemErro.AppendLine("<CancelarNfseEnvio xmlns=\"http://www.publica.inf.br\">");
                mensagemErro.AppendLine("<Pedido>");
                mensagemErro.AppendLine("<InfPedidoCancelamento id=\"Canc001\">");
                mensagemErro.AppendLine("<IdentificacaoNfse>");
                // The invoice number is left-padded with zeros to 15 digits, e.g. "42" becomes
                // "000000000000042".
                mensagemErro.AppendLine("<Numero>" + elementNumero?.Value.PadLeft(15, '0') + "</Numero>");
                mensagemErro.AppendLine("<Cnpj>" + _emitente.CNPJ + "</Cnpj>");
                mensagemErro.AppendLine("<InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</InscricaoMunicipal>");
                mensagemErro.AppendLine("<CodigoMunicipio>" + elementCodigoMunicipio?.Value + "</CodigoMunicipio>");
                mensagemErro.AppendLine("</IdentificacaoNfse>");
                // The cancellation code is always written as the fixed value C999.
                mensagemErro.AppendLine("<CodigoCancelamento>C999</CodigoCancelamento>");
                mensagemErro.AppendLine("</InfPedidoCancelamento>");
                mensagemErro.AppendLine("</Pedido>");
                mensagemErro.AppendLine("</CancelarNfseEnvio>");

                // The signed result replaces the request the constructor stored, so the next
                // CancelarNFse sends it.
                _xmlCancelamento = AssinarXmlCancelamento(mensagemErro.ToString());
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Delegates to AssinadorXMLAbrasf.AssinarRpsPublica with the instance certificate, passing
        /// the element names InfPedidoCancelamento and Pedido, and returns the signed XML string.
        /// </summary>
        private string AssinarXmlCancelamento(string _xmlAssinar)
        {
            var _documentoXml = new AssinadorXMLAbrasf(_certificateX509, _xmlAssinar);
            return _documentoXml.AssinarRpsPublica("InfPedidoCancelamento", "Pedido");
        }
    }
}
