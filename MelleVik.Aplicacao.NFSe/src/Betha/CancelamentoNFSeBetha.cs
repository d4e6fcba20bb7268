/*
 * Cancels a Betha NFS-e by signing the cancellation XML given to the constructor, sending it with
 * a CancelamentoRps header to the homologation or production service, and parsing the reply into a
 * RetornoCancelamentoNFSe. CancelarNFse runs the steps in a fixed order. Signing replaces
 * _xmlCancelamento with the signed text, the service call stores the raw reply in _xmlRetorno, and
 * ObterRetornoCancelamento reads that field to decide success and build the message. Both service
 * branches repeat the same proxy and certificate setup, so a change to one has to be made in both
 * to keep them alike.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.Schema;
using MelleVik.Aplicacao.NFSe.Betha.homologacao;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Aplicacao.NFSe.Betha
{
    /// <summary>
    /// Signs a caller-supplied cancellation request and sends it to Betha, choosing the
    /// homologation or production client by environment.
    /// </summary>
    public class CancelamentoNFSeBetha : ICancelamentoNFSe
    {
        private readonly X509Certificate2 _certificateX509;
        private readonly Emitente _emitente;
        private readonly string _urlWebService;
        /// <summary>
        /// Null until a service call returns. ObterRetornoCancelamento parses it, so it only holds
        /// a reply after the call in CancelarNFse has succeeded.
        /// </summary>
        private string _xmlRetorno;
        private readonly int _tipoAmbiente;
        private readonly ConfiguracaoProxy _configProxy;
        /// <summary>
        /// Not readonly because CancelarNFse replaces the caller's text with the signed request
        /// before sending it.
        /// </summary>
        private string _xmlCancelamento;

        public CancelamentoNFSeBetha(
            Emitente emitente,
            int tipoAmbiente,
            string urlWebService,
            X509Certificate2 certificateX509,
            ConfiguracaoProxy configProxy,
            string xmlCancelamento
            )
        {
            _tipoAmbiente = tipoAmbiente;
            _emitente = emitente;
            _urlWebService = urlWebService;
            _certificateX509 = certificateX509;
            _configProxy = configProxy;
            _xmlCancelamento = xmlCancelamento;
        }
        

        public RetornoCancelamentoNFSe CancelarNFse()
        {
            try
            {           
                // The field holds the signed form after this call. CancelarNfse signs whatever the
                // field currently holds.
                _xmlCancelamento = AssinarXmlCancelamento();

                // The header is built unsigned and sent apart from the data as nfseCabecMsg, so
                // signing covers only the cancellation body.
                string cabec = new CabecalhoBetha(TipoWebServiceBetha.CancelamentoRps).MensagemXml();

                // Environment 2 uses the homologation client, and any other value uses production.
                // The URL still comes from the caller and must match the chosen environment.
                if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
                {
                    using (NfseWSService nfseWs = new NfseWSService())
                    {
                        nfseWs.Url = _urlWebService;

                        // A proxy is set only when a configuration exists and UsaProxy is on. With
                        // UsaPorta it is built from the host and PortaProxy; without it the
                        // address is used whole, with local addresses bypassed.
                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            NetworkCredential credenciais = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                            IWebProxy proxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);

                            // Credentials are attached only when authentication is required and
                            // the user name has non-blank text, so a password with no user name is
                            // ignored.
                            if (_configProxy.RequerAutenticacao)
                            {
                                if ((!String.IsNullOrEmpty(_configProxy.Usuario)) && (_configProxy.Usuario.Trim().Length > 0))
                                    proxy.Credentials = credenciais;
                            }
                            nfseWs.Proxy = proxy;
                        }

                        // The same certificate that signed the request is added as the client
                        // certificate of the HTTPS call.
                        nfseWs.ClientCertificates.Add(_certificateX509);

                        CancelarNfse canc = new CancelarNfse();
                        canc.nfseCabecMsg = cabec;
                        // This is the signed request, because the signing step at the start of the
                        // try has already replaced the field.
                        canc.nfseDadosMsg = _xmlCancelamento;

                        // The reply is kept in _xmlRetorno for ObterRetornoCancelamento. That
                        // parser runs outside the try, so its failures are not turned into
                        // ApplicationException.
                        _xmlRetorno = nfseWs.CancelarNfse(canc).@return;
                    }
                }
                else
                {
                    // Same steps as the homologation branch, but with the client and request types
                    // from the production namespace.
                    using (MelleVik.Aplicacao.NFSe.Betha.producao.NfseWSService nfseWs = new MelleVik.Aplicacao.NFSe.Betha.producao.NfseWSService())
                    {
                        nfseWs.Url = _urlWebService;

                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            NetworkCredential credenciais = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                            IWebProxy proxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                            {
                                if ((!String.IsNullOrEmpty(_configProxy.Usuario)) && (_configProxy.Usuario.Trim().Length > 0))
                                    proxy.Credentials = credenciais;
                            }
                            nfseWs.Proxy = proxy;
                        }

                        nfseWs.ClientCertificates.Add(_certificateX509);

                        MelleVik.Aplicacao.NFSe.Betha.producao.CancelarNfse canc = new MelleVik.Aplicacao.NFSe.Betha.producao.CancelarNfse();
                        canc.nfseCabecMsg = cabec;
                        canc.nfseDadosMsg = _xmlCancelamento;

                        _xmlRetorno = nfseWs.CancelarNfse(canc).@return;
                    }
                }

            }
            catch (Exception ex)
            {
                // TratarMensagensErro reduces the exception to a message. The new
                // ApplicationException carries no inner exception, so callers lose the original
                // type and stack trace.
                string msg = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(msg);
                
            }

            // Reached only when the call succeeded, so _xmlRetorno holds the service reply.
            return ObterRetornoCancelamento();
        }

        private string AssinarXmlCancelamento()
        {
            // The returned string becomes the request body. The signer receives the certificate,
            // the current request text and the element names InfPedidoCancelamento and Pedido.
            AssinadorXMLBetha axml = new AssinadorXMLBetha(_certificateX509, _xmlCancelamento);

            return axml.AssinarMensagemXml("InfPedidoCancelamento", "Pedido");
        }

        

        /// <summary>
        /// Parses the reply stored by the service call. If the document has no root, the result is
        /// returned with none of its fields set.
        /// </summary>
        private RetornoCancelamentoNFSe ObterRetornoCancelamento()
        {
            RetornoCancelamentoNFSe retornoCancelamentoNfse = new RetornoCancelamentoNFSe();
            XDocument xml = XDocument.Parse(_xmlRetorno);

            XElement root = xml.Root;

            if (root != null)
            {
                string msgRetorno = string.Empty;
                bool sucesso = false;

                // The raw reply is always returned unformatted, whatever the outcome.
                retornoCancelamentoNfse.XmlRetorno = root.ToString(SaveOptions.DisableFormatting);

                // Each level is looked up in the Betha namespace first and then with no namespace,
                // so replies in either form are accepted.
                XElement retCancelamento = root.Element(XName.Get("RetCancelamento", @"http://www.betha.com.br/e-nota-contribuinte-ws")) ??
                                            root.Element(XName.Get("RetCancelamento"));

                if (retCancelamento != null)
                {
                    XElement nfseCancelamento = retCancelamento.Element(XName.Get("NfseCancelamento", @"http://www.betha.com.br/e-nota-contribuinte-ws")) ??
                                                retCancelamento.Element(XName.Get("NfseCancelamento"));

                    if (nfseCancelamento != null)
                    {
                        XElement confirmacao = nfseCancelamento.Element(XName.Get("Confirmacao", @"http://www.betha.com.br/e-nota-contribuinte-ws")) ??
                                               nfseCancelamento.Element(XName.Get("Confirmacao"));

                        // Success only requires a Confirmacao element to exist. Its content is not
                        // checked.
                        sucesso = confirmacao != null;
                    }
                }

                // Sucesso is false when any of RetCancelamento, NfseCancelamento or Confirmacao is
                // missing.
                retornoCancelamentoNfse.Sucesso = sucesso;

                if (!sucesso)
                {
                    // Error messages are read in the Betha namespace only. Each entry adds
                    // "Código: x - Descrição: y - Correção: z" and skips missing parts, so the
                    // text ends with a separator.
                    XElement elementoMsgRet = root.Element(XName.Get("ListaMensagemRetorno", @"http://www.betha.com.br/e-nota-contribuinte-ws"));

                    // Without ListaMensagemRetorno, the failure message stays empty.
                    if (elementoMsgRet != null)
                    {
                        var elementoMensagemRet = elementoMsgRet.Elements(XName.Get("MensagemRetorno", @"http://www.betha.com.br/e-nota-contribuinte-ws"));

                        if (elementoMensagemRet != null)
                        {
                            // Entries are appended with no separator of their own. For example,
                            // Codigo E1 with Mensagem A, followed by Codigo E2 with Mensagem B and
                            // Correcao C, gives "Código: E1 - Descrição: A - Código: E2 -
                            // Descrição: B - Correção: C  ".
                            foreach (var elementoMsgRetorno in elementoMensagemRet)
                            {
                                XElement elementoCodigo = elementoMsgRetorno.Element(XName.Get("Codigo", @"http://www.betha.com.br/e-nota-contribuinte-ws"));

                                if (elementoCodigo != null)
                                    msgRetorno += string.Format("Código: {0} - ", elementoCodigo.Value);

                                XElement elementoMensagem = elementoMsgRetorno.Element(XName.Get("Mensagem", @"http://www.betha.com.br/e-nota-contribuinte-ws"));

                                if (elementoMensagem != null)
                                    msgRetorno += string.Format("Descrição: {0} - ", elementoMensagem.Value);

                                XElement elementoCorrecao = elementoMsgRetorno.Element(XName.Get("Correcao", @"http://www.betha.com.br/e-nota-contribuinte-ws"));

                                if (elementoCorrecao != null)
                                    msgRetorno += string.Format("Correção: {0}  ", elementoCorrecao.Value);
                            }
                        }
                    }
                }
                else
                {
                    // When Confirmacao is present, any ListaMensagemRetorno in the reply is
                    // ignored and this fixed text is returned.
                    msgRetorno = "A NFSe foi cancelada com sucesso.";
                }

                retornoCancelamentoNfse.MensagemRetorno = msgRetorno;
            }

            return retornoCancelamentoNfse;
        }
    }
}
