/*
 * Cancels an issued service invoice through a SmarAPD web service, choosing one of two SOAP
 * clients by the emitter's schema version. The request XML comes from the constructor, or
 * ConverteXmlCancelaNFSePadrao rebuilds and signs it from an internal HostNFe-namespace document;
 * either way it lands in _xmlCancelamento, so conversion must run before CancelarNfse to take
 * effect. Each transport method applies the optional proxy and the client certificate, stores the
 * raw reply in _xmlRetorno, and then calls its own parser. That parser turns the confirmation or
 * error elements into a RetornoCancelamentoNFSe.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.Schema;
using MelleVik.Aplicacao.NFSe.WebServiceSmarApdSertaozinho;
using MelleVik.Modelo.Entidades;


namespace MelleVik.Aplicacao.NFSe.SmarAPD
{
    public class CancelamentoNFSeSmarAPD : ICancelamentoNFSe, IConverteXmlCancelaNFSeXmlPadrao
    {

        private readonly X509Certificate2 _certificateX509;

        private readonly Emitente _emitente;

        private readonly string _urlWebService;

        /// <summary>
        /// Written by whichever transport method ran and read only by its matching parser, which
        /// parses it with XDocument.Parse and therefore needs well-formed XML.
        /// </summary>
        private string _xmlRetorno;

        private readonly int _tipoAmbiente;

        private readonly ConfiguracaoProxy _configProxy;

        /// <summary>
        /// Starts as the constructor argument; ConverteXmlCancelaNFSePadrao overwrites it with the
        /// signed document, and both transports send whatever it holds at call time.
        /// </summary>
        private string _xmlCancelamento = string.Empty;


        public CancelamentoNFSeSmarAPD(Emitente emitente, int tipoAmbiente, string urlWebService,
            X509Certificate2 certificadoX509, ConfiguracaoProxy configProxy, string xmlCancelamento)
        {
            _tipoAmbiente = tipoAmbiente;
            _emitente = emitente;
            _urlWebService = urlWebService;
            _certificateX509 = certificadoX509;
            _configProxy = configProxy;
            _xmlCancelamento = xmlCancelamento;
        }

        /// <summary>
        /// Only VersaoSchemaNfse.v2_04 goes to the Abrasf24 client; every other version uses
        /// NfseWSService with a separate header message.
        /// </summary>
        public RetornoCancelamentoNFSe CancelarNFse()
        {
            if (_emitente.VersaoNfse == VersaoSchemaNfse.v2_04)
                return ComunicarWebServiceV204();

            return ComunicarWebService();
        }


        public RetornoCancelamentoNFSe ComunicarWebService()
        {
            try
            {

                // The header is built for the CancelarNFSe type and sent as nfseCabecMsg, next to
                // the cancellation XML in nfseDadosMsg.
                var nfseCabeçalho =
                    new CabecalhoSmarAPD(TipoWebServiceSmarAPD.CancelarNFSe).MensagemXml();

                using (var objWebservice = new NfseWSService())
                {


                    objWebservice.Url = _urlWebService;

                    // A port is used only when UsaPorta is set; otherwise the address is passed
                    // with local bypass enabled. Credentials are attached only when authentication
                    // is required and the user name has a non-blank character, so Usuario "  "
                    // leaves the proxy without credentials.
                    if (_configProxy != null && _configProxy.UsaProxy)
                    {
                        var credencial = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                        var proxy = _configProxy.UsaPorta
                            ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                            : new WebProxy(_configProxy.Endereco.Trim(), true);

                        if (_configProxy.RequerAutenticacao)
                            if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                proxy.Credentials = credencial;

                        objWebservice.Proxy = proxy;
                    }

                    // The same certificate that signs the cancellation XML is offered as the TLS
                    // client certificate.
                    objWebservice.ClientCertificates.Add(_certificateX509);

                    var inputCacelar = new input()
                    {
                        nfseCabecMsg = nfseCabeçalho,
                        nfseDadosMsg = _xmlCancelamento
                    };

                    // Only outputXML from the reply is kept, and the client is disposed before any
                    // parsing happens.
                    var result = objWebservice.CancelarNfse(inputCacelar);

                    _xmlRetorno = result.outputXML;
                }
            }
            catch (Exception ex)
            {
                // A failure in header building, client setup or the call reaches the caller as an
                // ApplicationException carrying the text produced by TratarMensagensErro.
                var mensagemErro = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagemErro);
            }

            // Runs outside the try block, so an unparsable reply surfaces as the parser's own
            // exception rather than as an ApplicationException.
            var retornoCancelamento = ObterRetornoCancelamento();
            return retornoCancelamento;
        }

        public RetornoCancelamentoNFSe ComunicarWebServiceV204()
        {
            try
            {

                // ServicePointManager.SecurityProtocol is process-wide, so this choice also
                // applies to other HTTP connections in the same process.
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null,
                    EnumTipoSistema.NFSe_RSSS_RSISS_RSMonitoramento);

                using (var objWebservice = new WSSmarApdSertaozinho.Abrasf24())
                {

                    objWebservice.Url = _urlWebService;

                    if (_configProxy != null && _configProxy.UsaProxy)
                    {
                        var credencial = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                        var proxy = _configProxy.UsaPorta
                            ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                            : new WebProxy(_configProxy.Endereco.Trim(), true);

                        if (_configProxy.RequerAutenticacao)
                            if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                proxy.Credentials = credencial;

                        objWebservice.Proxy = proxy;
                    }

                    objWebservice.ClientCertificates.Add(_certificateX509);

                    // The v2.04 client takes the signed XML as a single string with no separate
                    // header and returns the reply text directly.
                    _xmlRetorno = objWebservice.cancelarNfse(_xmlCancelamento);

                }
            }
            catch (Exception ex)
            {
                var mensagemErro = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagemErro);
            }

            var retornoCancelamento = ObterRetornoCancelamentoV204();
            return retornoCancelamento;
        }

        /// <summary>
        /// Reads Id, Numero and CodigoCancelamento from the HostNFe-namespace request, while the
        /// CNPJ and municipal registration come from the emitter. A missing Pedido,
        /// InfPedidoCancelamento, IdentificacaoNfse, Numero or CodigoCancelamento element throws
        /// NullReferenceException, but a missing Id attribute only produces Id="".
        /// </summary>
        public void ConverteXmlCancelaNFSePadrao(string _xmlCancelaPadrao, int anoEmissao)
        {
            try
            {
                var strb = new StringBuilder();

                var xnsIe = "http://www.ixvinia.com.br/HostNFe";
                var xns = "http://www.abrasf.org.br/nfse.xsd";

                var xDoc = XDocument.Parse(_xmlCancelaPadrao);
                var xRoot = xDoc.Root;

                var xPedido = xRoot.Element(XName.Get("Pedido", xnsIe));
                var xInfPedCancelameno = xPedido.Element(XName.Get("InfPedidoCancelamento", xnsIe));
                var xAtributoId = xInfPedCancelameno.Attribute(XName.Get("Id"));
                var xIdentNfse = xInfPedCancelameno.Element(XName.Get("IdentificacaoNfse", xnsIe));
                var xNumero = xIdentNfse.Element(XName.Get("Numero", xnsIe));
                var xCpfCnpj = xIdentNfse.Element(XName.Get("CpfCnpj", xnsIe));
                var xInscMunicipal = xIdentNfse.Element(XName.Get("InscricaoMunicipal", xnsIe));
                var xCodMunicipio = xIdentNfse.Element(XName.Get("CodigoMunicipio", xnsIe));
                var xCodigoCancelam = xInfPedCancelameno.Element(XName.Get("CodigoCancelamento", xnsIe));


                // Pedido redeclares the ABRASF default namespace, and the emitter's document
                // number always goes into a Cnpj element whatever its length.
                strb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                strb.AppendLine("<CancelarNfseEnvio xmlns=\"" + xns + "\">");
                strb.AppendLine("<Pedido xmlns=\"" + xns + "\" > ");
                strb.AppendLine("<InfPedidoCancelamento Id=\"" + xAtributoId?.Value + "\">");
                strb.AppendLine("<IdentificacaoNfse>");
                strb.AppendLine("<Numero>" + xNumero.Value + "</Numero>");
                strb.AppendLine("<CpfCnpj>");
                strb.AppendLine("<Cnpj>" + _emitente.CNPJ + "</Cnpj>");
                strb.AppendLine("</CpfCnpj>");
                strb.AppendLine("<InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</InscricaoMunicipal>");
                strb.AppendLine("</IdentificacaoNfse>");
                strb.AppendLine("<CodigoCancelamento>" + xCodigoCancelam.Value + "</CodigoCancelamento>");
                strb.AppendLine("</InfPedidoCancelamento>");
                strb.AppendLine("</Pedido>");
                strb.AppendLine("</CancelarNfseEnvio>");

                // The signer is given InfPedidoCancelamento and Pedido as its element names; the
                // signed string replaces any XML passed to the constructor.
                _xmlCancelamento = AssinarXmlCancelamento(strb.ToString());

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private string AssinarXmlCancelamento(string _xmlAssinar)
        {
            var assinadorXmlCanc = new AssinadorXMLAbrasf(_certificateX509, _xmlAssinar);
            return assinadorXmlCanc.AssinarMensagemXml("InfPedidoCancelamento", "Pedido");
        }

        /// <summary>
        /// Parses the NfseWSService reply in the ABRASF namespace. The cancellation counts as a
        /// success when RetCancelamento/NfseCancelamento/Confirmacao exists and carries at least
        /// one attribute; anything else is a failure. On failure, only the first MensagemRetorno of
        /// a root-level ListaMensagemRetorno is reported.
        /// </summary>
        private RetornoCancelamentoNFSe ObterRetornoCancelamento()
        {
            var retornoCancelamentoNFSe = new RetornoCancelamentoNFSe();

            var xDocRetorno = XDocument.Parse(_xmlRetorno);
            var xRootRetorno = xDocRetorno.Root;
            var xnsNfeP = "http://www.abrasf.org.br/nfse.xsd";

            // The compact root XML is stored for both success and failure, so callers can inspect
            // the raw reply.
            retornoCancelamentoNFSe.XmlRetorno = xRootRetorno?.ToString(SaveOptions.DisableFormatting);

            if (xRootRetorno != null)
            {
                var xRetCancel = xRootRetorno.Element(XName.Get("RetCancelamento", xnsNfeP));
                var xNfseCancel = xRetCancel?.Element(XName.Get("NfseCancelamento", xnsNfeP));
                var xConfirm = xNfseCancel?.Element(XName.Get("Confirmacao", xnsNfeP));
                var xAtributoId = xConfirm?.FirstAttribute;
                if (xAtributoId != null)
                {
                    retornoCancelamentoNFSe.Sucesso = true;
                    retornoCancelamentoNFSe.MensagemRetorno = "A NFSe foi cancelada com sucesso!";
                }
                else
                {
                    retornoCancelamentoNFSe.Sucesso = false;

                    // Each lookup tries the ABRASF namespace first and then no namespace, so an
                    // error list in either form is found.
                    var xListaErros =
                        xRootRetorno.Element(XName.Get("ListaMensagemRetorno", xnsNfeP)) ??
                        xRootRetorno.Element(XName.Get("ListaMensagemRetorno"));

                    // When no error list or message is present, Sucesso is false and
                    // MensagemRetorno keeps the default value of a new RetornoCancelamentoNFSe.
                    if (xListaErros != null)
                    {
                        var xMsgRet = xListaErros.Element(XName.Get("MensagemRetorno", xnsNfeP)) ??
                                      xListaErros.Element(XName.Get("MensagemRetorno"));

                        if (xMsgRet != null)
                        {
                            var xCodRet = xMsgRet.Element(XName.Get("Codigo", xnsNfeP)) ??
                                          xMsgRet.Element(XName.Get("Codigo"));

                            var xMsgReg = xMsgRet.Element(XName.Get("Mensagem", xnsNfeP)) ??
                                          xMsgRet.Element(XName.Get("Mensagem"));

                            var xCorRet = xMsgRet.Element(XName.Get("Correcao", xnsNfeP)) ??
                                          xMsgRet.Element(XName.Get("Correcao"));

                            // With Codigo "E79", Mensagem "x" and no Correcao, this gives "Código:
                            // E79 Mensagem: x Correção:  ".
                            var msgRetornoWebService = $"Código: {xCodRet?.Value ?? string.Empty} " +
                                                       $"Mensagem: {xMsgReg?.Value ?? string.Empty} " +
                                                       $"Correção: {xCorRet?.Value ?? string.Empty} ";

                            retornoCancelamentoNFSe.MensagemRetorno = msgRetornoWebService;
                        }

                    }
                }
            }

            return retornoCancelamentoNFSe;
        }

        /// <summary>
        /// Handles the Abrasf24 reply in the same shape, but looks elements up with no namespace.
        /// Success requires the echoed CodigoCancelamento under
        /// Confirmacao/Pedido/InfPedidoCancelamento, not an attribute on Confirmacao.
        /// </summary>
        private RetornoCancelamentoNFSe ObterRetornoCancelamentoV204()
        {
            var retornoCancelamentoNFSe = new RetornoCancelamentoNFSe();

            var xDocRetorno = XDocument.Parse(_xmlRetorno);
            var xRootRetorno = xDocRetorno.Root;
            // An empty namespace makes XName.Get match only elements with no namespace.
            var xnsNfeP = string.Empty;

            retornoCancelamentoNFSe.XmlRetorno = xRootRetorno?.ToString(SaveOptions.DisableFormatting);

            if (xRootRetorno != null)
            {
                var xRetCancel = xRootRetorno.Element(XName.Get("RetCancelamento", xnsNfeP));
                var xNfseCancel = xRetCancel?.Element(XName.Get("NfseCancelamento", xnsNfeP));
                var xConfirm = xNfseCancel?.Element(XName.Get("Confirmacao", xnsNfeP));

                var xPedido = xConfirm?.Element(XName.Get("Pedido", xnsNfeP));
                var xInfPedCancel = xPedido?.Element(XName.Get("InfPedidoCancelamento", xnsNfeP));
                var xCodCanc = xInfPedCancel?.Element(XName.Get("CodigoCancelamento", xnsNfeP));

                if (xCodCanc != null)
                {
                    retornoCancelamentoNFSe.Sucesso = true;
                    retornoCancelamentoNFSe.MensagemRetorno = "A NFSe foi cancelada com sucesso!";
                }
                else
                {
                    retornoCancelamentoNFSe.Sucesso = false;

                    var xListaErros =
                        xRootRetorno.Element(XName.Get("ListaMensagemRetorno", xnsNfeP)) ??
                        xRootRetorno.Element(XName.Get("ListaMensagemRetorno"));

                    if (xListaErros != null)
                    {
                        var xMsgRet = xListaErros.Element(XName.Get("MensagemRetorno", xnsNfeP)) ??
                                      xListaErros.Element(XName.Get("MensagemRetorno"));

                        if (xMsgRet != null)
                        {
                            var xCodRet = xMsgRet.Element(XName.Get("Codigo", xnsNfeP)) ??
                                          xMsgRet.Element(XName.Get("Codigo"));

                            var xMsgReg = xMsgRet.Element(XName.Get("Mensagem", xnsNfeP)) ??
                                          xMsgRet.Element(XName.Get("Mensagem"));

                            var xCorRet = xMsgRet.Element(XName.Get("Correcao", xnsNfeP)) ??
                                          xMsgRet.Element(XName.Get("Correcao"));

                            // Parts are separated by " - " here, e.g. "Código: E79 - Mensagem: x -
                            // Correção: y ".
                            var msgRetornoCancelNfseBetha = "Código: " + (xCodRet != null ? xCodRet.Value : string.Empty) + " - ";
                            msgRetornoCancelNfseBetha = msgRetornoCancelNfseBetha + "Mensagem: " + (xMsgReg != null ? xMsgReg.Value : string.Empty) + " - ";
                            msgRetornoCancelNfseBetha = msgRetornoCancelNfseBetha + "Correção: " + (xCorRet != null ? xCorRet.Value : string.Empty) + " ";

                            retornoCancelamentoNFSe.MensagemRetorno = msgRetornoCancelNfseBetha;
                        }

                    }
                }
            }

            return retornoCancelamentoNFSe;
        }
    }

}
