/*
 * Cancels an issued NFSe through the GovDigital SOAP service and turns the service reply into a
 * RetornoCancelamentoNFSe. The request XML is held in one mutable field.
 * ConverteXmlCancelaNFSePadrao can rebuild it from the host's unified layout into the nfse.xsd
 * layout. CancelarNFse then removes any old signature, re-signs it, picks the homologation or
 * production client by environment, applies the proxy and client certificate, and stores the raw
 * reply. The parser reads that reply last. Both the constructor value and the converted value must
 * already hold a Pedido element in the nfse.xsd namespace, or signing fails.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.Schema;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Aplicacao.NFSe.GovDigital
{
    /// <summary>
    /// Implements both the cancellation call and the conversion from the unified layout, so a
    /// caller can convert first and then cancel on the same instance.
    /// </summary>
    public class CancelamentoNFSeGovDigital : ICancelamentoNFSe, IConverteXmlCancelaNFSeXmlPadrao
    {
        private readonly X509Certificate2 _certificateX509;
        private readonly Emitente _emitente;
        private readonly string _urlWebService;
        /// <summary>
        /// Raw reply string written by the web service call in CancelarNFse and parsed afterwards
        /// by ObterRetornoCancelamento; it is null until a call succeeds.
        /// </summary>
        private string _xmlRetorno;
        private readonly int _tipoAmbiente;
        private readonly ConfiguracaoProxy _configProxy;
        /// <summary>
        /// Starts as the XML given to the constructor and is overwritten by
        /// ConverteXmlCancelaNFSePadrao, then by the unsigned copy and finally the signed copy
        /// during CancelarNFse; the signed copy is what is sent.
        /// </summary>
        private string _xmlCancelamento;

        public CancelamentoNFSeGovDigital(Emitente emitente, int tipoAmbiente, string urlWebService, X509Certificate2 certificateX509, ConfiguracaoProxy configProxy, string xmlCancelamento)
        {
            _tipoAmbiente = tipoAmbiente;
            _emitente = emitente;
            _urlWebService = urlWebService;
            _certificateX509 = certificateX509;
            _configProxy = configProxy;
            _xmlCancelamento = xmlCancelamento;
        }

        /// <summary>
        /// Signs, sends and parses in that order; any failure while signing or calling the service
        /// is rethrown as an ApplicationException whose text comes from TratarMensagensErro, while
        /// parsing errors from ObterRetornoCancelamento surface unwrapped because that call sits
        /// outside the try.
        /// </summary>
        public RetornoCancelamentoNFSe CancelarNFse()
        {
            try
            {
                _xmlCancelamento = AssinarXmlCancelamento();
                // ServicePointManager.SecurityProtocol is process-wide, so this setting also
                // affects every other HTTPS call made in the same process afterwards.
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.GovDigital);

                var xmlCabecalho = new CabecalhoGovDigital(TipoWebServiceGovDigital.CancelamentoRps).MensagemXml();

                // Only the Homologacao value selects the homologation client; every other
                // environment value, including unexpected ones, goes to the production client.
                if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
                {
                    using (var service = new MelleVik.Aplicacao.NFSe.GovDigital.homologacao.NfseServiceImplPrataService())
                    {
                        service.Url = _urlWebService;

                        // The proxy is applied only when a configuration exists and UsaProxy is
                        // set; otherwise the client keeps its default proxy behaviour.
                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var credencial = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            // With UsaPorta the proxy is built from host and PortaProxy; without
                            // it the address is used as given and local addresses bypass the
                            // proxy.
                            IWebProxy proxy = _configProxy.UsaPorta ?
                                new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) :
                                new WebProxy(_configProxy.Endereco.Trim(), true);
                            if (_configProxy.RequerAutenticacao)
                            {
                                // Credentials are attached only when authentication is required
                                // and the user name has non-blank text; a blank user leaves the
                                // proxy anonymous even if RequerAutenticacao is true.
                                if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = credencial;
                            }
                            service.Proxy = proxy;
                        }

                        // The emitter's certificate is presented as the TLS client certificate on
                        // this connection.
                        service.ClientCertificates.Add(_certificateX509);
                        _xmlRetorno = service.CancelarNfse(xmlCabecalho, _xmlCancelamento);
                    }
                }
                else //Producao
                {
                    using (var service = new MelleVik.Aplicacao.NFSe.GovDigital.producao.NfseServiceImplPrataService())
                    {
                        service.Url = _urlWebService;

                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var credencial = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            IWebProxy proxy = _configProxy.UsaPorta ?
                                new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) :
                                new WebProxy(_configProxy.Endereco.Trim(), true);
                            if (_configProxy.RequerAutenticacao)
                            {
                                if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = credencial;
                            }
                            service.Proxy = proxy;
                        }

                        service.ClientCertificates.Add(_certificateX509);
                        _xmlRetorno = service.CancelarNfse(xmlCabecalho, _xmlCancelamento);
                    }
                }
            }
            catch (Exception ex)
            {
                var texto = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(texto);
            }

            // Reached only when the call returned without throwing, so _xmlRetorno has been set by
            // one of the two branches.
            return ObterRetornoCancelamento();
        }

        /// <summary>
        /// Writes the unsigned XML back into _xmlCancelamento before signing, so the field never
        /// holds two signatures even if CancelarNFse is called again.
        /// </summary>
        private string AssinarXmlCancelamento()
        {
            _xmlCancelamento = ObterXmlSemAssinatura();
            var assinador = new AssinadorXMLAbrasf(_certificateX509, _xmlCancelamento);
            return assinador.AssinarMensagemXml("InfPedidoCancelamento", "Pedido");
        }

        private string ObterXmlSemAssinatura()
        {
            // Expects the root's direct child Pedido in the nfse.xsd namespace; the unified layout
            // uses a different namespace and so must be converted first.
            var xdoc = XDocument.Parse(_xmlCancelamento);
            var ePedido = xdoc.Root.Element(XName.Get("Pedido", "http://www.abrasf.org.br/nfse.xsd"));
            if (ePedido == null)
            {
                throw new Exception("Não foi possível localizar a tag RPs no xml enviado");
            }

            // Looks for the signature under Pedido in three namespaces in turn: XML-DSig, then
            // nfse.xsd, then none. The first match is removed.
            var eAssinatura = ePedido.Element(XName.Get("Signature", "http://www.w3.org/2000/09/xmldsig#"));
            if (eAssinatura == null)
            {
                eAssinatura = ePedido.Element(XName.Get("Signature", "http://www.abrasf.org.br/nfse.xsd"));
                if (eAssinatura == null)
                    eAssinatura = ePedido.Element(XName.Get("Signature"));
            }

            if (eAssinatura != null)
            {
                eAssinatura.Remove();
            }

            // XDocument.ToString drops any XML declaration and indents the output; this indented
            // text is what the signer receives.
            return xdoc.ToString();
        }

        /// <summary>
        /// Success is decided only by the presence of RetCancelamento/NfseCancelamento/Confirmacao.
        /// Each level is tried first in the nfse.xsd namespace and then without a namespace. The
        /// full reply is kept unformatted in XmlRetorno.
        /// </summary>
        private RetornoCancelamentoNFSe ObterRetornoCancelamento()
        {
            if (ConfiguracaoHost.FlagDebug)
                ConfiguracaoHost.SalvarXmlFuncaoDebug("RetornoCancelamentoGovDigital.xml", _xmlRetorno);

            var retorno = new RetornoCancelamentoNFSe();
            var xdoc = XDocument.Parse(_xmlRetorno);
            var xRetorno = xdoc.Root;
            if (xRetorno != null)
            {
                var mensagemRetorno = string.Empty;
                retorno.XmlRetorno = xRetorno.ToString(SaveOptions.DisableFormatting);

                var eRetCancelamento = xRetorno.Element(XName.Get("RetCancelamento", "http://www.abrasf.org.br/nfse.xsd")) ?? xRetorno.Element(XName.Get("RetCancelamento"));
                var eNfseCancelamento = eRetCancelamento == null ? null :
                    eRetCancelamento.Element(XName.Get("NfseCancelamento", "http://www.abrasf.org.br/nfse.xsd")) ?? eRetCancelamento.Element(XName.Get("NfseCancelamento"));
                var eConfirmacao = eNfseCancelamento == null ? null :
                    eNfseCancelamento.Element(XName.Get("Confirmacao", "http://www.abrasf.org.br/nfse.xsd")) ?? eNfseCancelamento.Element(XName.Get("Confirmacao"));

                var sucesso = eConfirmacao != null;
                retorno.Sucesso = sucesso;

                if (!sucesso)
                {
                    // Error messages are read only in the nfse.xsd namespace, so an unqualified
                    // ListaMensagemRetorno yields failure with an empty MensagemRetorno.
                    var eListaMsg = xRetorno.Element(XName.Get("ListaMensagemRetorno", "http://www.abrasf.org.br/nfse.xsd"));
                    if (eListaMsg != null)
                    {
                        var eMensagens = eListaMsg.Elements(XName.Get("MensagemRetorno", "http://www.abrasf.org.br/nfse.xsd"));
                        if (eMensagens != null)
                        {
                            // Each message adds only the parts present, e.g. Codigo E1 and
                            // Mensagem "Nota inexistente" without Correcao give "Código: E1 -
                            // Descrição: Nota inexistente - ", and further messages follow
                            // directly on the same line.
                            foreach (var mensagem in eMensagens)
                            {
                                var eCodigo = mensagem.Element(XName.Get("Codigo", "http://www.abrasf.org.br/nfse.xsd"));
                                if (eCodigo != null)
                                    mensagemRetorno += string.Format("Código: {0} - ", eCodigo.Value);

                                var eMensagem = mensagem.Element(XName.Get("Mensagem", "http://www.abrasf.org.br/nfse.xsd"));
                                if (eMensagem != null)
                                    mensagemRetorno += string.Format("Descrição: {0} - ", eMensagem.Value);

                                var eCorrecao = mensagem.Element(XName.Get("Correcao", "http://www.abrasf.org.br/nfse.xsd"));
                                if (eCorrecao != null)
                                    mensagemRetorno += string.Format("Correção: {0}  ", eCorrecao.Value);
                            }
                        }
                    }
                }
                else
                {
                    mensagemRetorno = "A NFSe foi cancelada com sucesso.";
                }

                retorno.MensagemRetorno = mensagemRetorno;
            }

            return retorno;
        }

        /// <summary>
        /// Extracts number, municipality code and cancellation code from the unified-layout request
        /// and builds a CancelarNfseEnvio document into _xmlCancelamento; the CNPJ and
        /// InscricaoMunicipal come from the emitter passed to the constructor, not from the input.
        /// </summary>
        public void ConverteXmlCancelaNFSePadrao(string xmlCancelamento, int _anoEmissao)
        {
            try
            {
                var nsHost = "http://www.ixvinia.com.br/HostNFe";
                var xdoc = XDocument.Parse(xmlCancelamento);
                var xRaiz = xdoc.Root;

                // Pedido, InfPedidoCancelamento and IdentificacaoNfse are mandatory and raise a
                // descriptive exception when absent; the three leaf values below are optional.
                var ePedido = xRaiz.Element(XName.Get("Pedido", nsHost)) ?? throw new Exception("Não foi possível encontrar o elemento Pedido no xml");
                var eInfPedido = ePedido.Element(XName.Get("InfPedidoCancelamento", nsHost)) ?? throw new Exception("Não foi possível encontrar o elemento InfPedidoCancalamento no xml");
                var eIdentificacaoNfse = eInfPedido.Element(XName.Get("IdentificacaoNfse", nsHost)) ?? throw new Exception("Não foi possível encontrar o elemento IdentificacaoNfse no xml");

                // A missing leaf gives null, and concatenating null yields an empty element such
                // as <Numero></Numero> rather than an error.
                var numero = eIdentificacaoNfse.Element(XName.Get("Numero", nsHost))?.Value;
                var codigoMunicipio = eIdentificacaoNfse.Element(XName.Get("CodigoMunicipio", nsHost))?.Value;
                var codigoCancelamento = eInfPedido.Element(XName.Get("CodigoCancelamento", nsHost))?.Value;

                var xml = new StringBuilder();
                xml.Append("<CancelarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\" xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\" ");
                xml.AppendLine("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://www.abrasf.org.br/nfse.xsd nfse_v2.01.xsd\">");
                xml.AppendLine("<Pedido>");
                // The Id is always Canc001, whatever the number being cancelled.
                xml.AppendLine("<InfPedidoCancelamento Id=\"Canc001\">");
                xml.AppendLine("<IdentificacaoNfse>");
                xml.AppendLine("<Numero>" + numero + "</Numero>");
                xml.AppendLine("<CpfCnpj>");
                xml.AppendLine("<Cnpj>" + _emitente.CNPJ + "</Cnpj>");
                xml.AppendLine("</CpfCnpj>");
                xml.AppendLine("<InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</InscricaoMunicipal>");
                xml.AppendLine("<CodigoMunicipio>" + codigoMunicipio + "</CodigoMunicipio>");
                xml.AppendLine("</IdentificacaoNfse>");
                xml.AppendLine("<CodigoCancelamento>" + codigoCancelamento + "</CodigoCancelamento>");
                xml.AppendLine("</InfPedidoCancelamento>");
                xml.AppendLine("</Pedido>");
                xml.AppendLine("</CancelarNfseEnvio>");

                // Stored unsigned; CancelarNFse signs it later.
                _xmlCancelamento = xml.ToString();

                if (ConfiguracaoHost.FlagDebug)
                    ConfiguracaoHost.SalvarXmlFuncaoDebug("XmlCancelamentoGerado.xml", _xmlCancelamento);
            }
            catch (Exception ex)
            {
                // Prefixes any parsing or missing-element error so callers can tell conversion
                // failures apart from service failures.
                throw new ApplicationException("Erro ao converter xml unificado para layout prefeitura. " + ex.Message);
            }
        }
    }
}
