/*
 * Builds, signs and sends a cancellation request for an electronic service invoice (NFSe), then
 * turns the web service reply into a RetornoCancelamentoNFSe. The emitter's schema version picks
 * one of two paths: a legacy lot layout sent through the LoteRpsService client, or a version 2.04
 * layout sent through CallDSFV204. ConverteXmlCancelaNFSePadrao rewrites a unified cancellation
 * XML into the chosen layout and stores it in _xmlCancelamento, so it must run before CancelarNFse
 * when the caller passes unified XML. CancelarNFse then signs that stored string, keeps the raw
 * reply in _xmlRetorno and hands it to the parser for the same version.
 */
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.Schema;
using MelleVik.Modelo.Entidades;
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.NFSe.DSF
{
    /// <summary>
    /// One instance carries the request XML between conversion, signing and sending, so its fields
    /// are rewritten as the request moves through those stages.
    /// </summary>
    public class CancelamentoNFSeDSF : ICancelamentoNFSe, IConverteXmlCancelaNFSeXmlPadrao
    {
        private readonly X509Certificate2 _certificateX509;
        private readonly Emitente _emitente;
        private readonly string _urlWebService;
        /// <summary>
        /// Raw reply text, written by whichever send path ran and read only by the two parsers; it
        /// stays null until a request has been sent.
        /// </summary>
        private string _xmlRetorno;
        private readonly int _tipoAmbiente;
        private readonly ConfiguracaoProxy _configProxy;
        /// <summary>
        /// Starts as the constructor argument, is replaced by the converter's output, and is then
        /// replaced again by the signed XML just before it is sent.
        /// </summary>
        private string _xmlCancelamento;

        /// <summary>
        /// Only stores its arguments and checks nothing, so a null emitente or certificate fails
        /// only later, at its first use.
        /// </summary>
        public CancelamentoNFSeDSF(Emitente emitente, int tipoAmbiente,
            string urlWebService, X509Certificate2 certificateX509,
            ConfiguracaoProxy configProxy, string xmlCancelamento)
        {
            _tipoAmbiente = tipoAmbiente;
            _emitente = emitente;
            _urlWebService = urlWebService;
            _certificateX509 = certificateX509;
            _configProxy = configProxy;
            _xmlCancelamento = xmlCancelamento;
        }

        /// <summary>
        /// The whole send step runs inside one try, so any exception there, including those
        /// rethrown by CancelarNfseV204, reaches the caller as an ApplicationException carrying the
        /// text built by TratarExcecoes. The legacy reply is parsed after the try, so parse errors
        /// there reach the caller unchanged.
        /// </summary>
        public RetornoCancelamentoNFSe CancelarNFse()
        {
            try
            {
                // Version 2.04 returns early and skips the legacy signing and the process-wide
                // SecurityProtocol change below.
                if (_emitente.VersaoNfse == VersaoSchemaNfse.DSFVersao2_04)
                    return CancelarNfseV204();

                //Assinar o Xml de envio
                _xmlCancelamento = AssinarXmlCancelamento();

                //Define o protocolo de segurança para a comunicação SSL com o Webservice.
                System.Net.ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.DSF);

                //Inclui o certificado no HEADER da comunicação
                using (var cabecalho = new LoteRpsService())
                {
                    // The endpoint comes from the constructor and must be set before the cancelar
                    // call.
                    cabecalho.Url = _urlWebService;

                    // A proxy is attached only when a configuration exists and UsaProxy is true;
                    // otherwise the client keeps its default proxy handling.
                    if (_configProxy != null)
                    {
                        if (_configProxy.UsaProxy == true)
                        {
                            NetworkCredential networkCredential = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            IWebProxy proxy;
                            // With UsaPorta the proxy is built from host and port; otherwise only
                            // the address is used, with the second argument true so local
                            // addresses bypass the proxy.
                            if (_configProxy.UsaPorta == true)
                            {
                                proxy = new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy);
                            }
                            else
                            {
                                proxy = new WebProxy(_configProxy.Endereco.Trim(), true);
                            }

                            // Credentials are attached only when authentication is required and
                            // the user name has a non-blank character; a user name of spaces
                            // leaves the proxy without credentials.
                            if (_configProxy.RequerAutenticacao == true)
                            {
                                //Se possui Usuario precisa passar as credenciais
                                if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = networkCredential;
                            }
                            cabecalho.Proxy = proxy;
                        }
                    }

                    // The emitter certificate is offered as the TLS client certificate in addition
                    // to the XML signature.
                    cabecalho.ClientCertificates.Add(_certificateX509);

                    //Envia o Xml para o Webservice e captura a resposta do mesmo
                    _xmlRetorno = cabecalho.cancelar(_xmlCancelamento);
                }
            }
            catch (Exception ex)
            {
                // Turns any failure into readable text and rethrows it, so callers see only
                // ApplicationException from the send step.
                string erro = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(erro);
            }

            // Reached only after a successful send, so _xmlRetorno holds the legacy reply here.
            return ObterRetornoCancelamento();
        }

        /// <summary>
        /// Signs with the 2.04 signer, builds a proxy by the same rules as the legacy path, sends
        /// through CallDSFV204 and parses with the ABRASF-namespace parser. Its exceptions go back
        /// to CancelarNFse, which wraps them.
        /// </summary>
        private RetornoCancelamentoNFSe CancelarNfseV204()
        {
            try
            {
                AssinarXmlCancelamentoVersaoV204();

                //Necessário para o Xml de cancelamento
                string metodo = "CancelarNfse";
                // The operation name and request element name are passed as they are to
                // ComunicarWebService together with the signed XML.
                string parametroRequest = "CancelarNfseRequest";

                // Stays null when there is no proxy configuration or UsaProxy is not true, and is
                // passed on as null in that case.
                IWebProxy webProxy = null;
                if (_configProxy != null)
                {
                    if (_configProxy.UsaProxy == true)
                    {
                        NetworkCredential networkCredential = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                        if (_configProxy.UsaPorta == true)
                        {
                            webProxy = new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy);
                        }
                        else
                        {
                            webProxy = new WebProxy(_configProxy.Endereco.Trim(), true);
                        }

                        if (_configProxy.RequerAutenticacao == true)
                        {
                            //Se possui Usuario precisa passar as credenciais
                            if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                webProxy.Credentials = networkCredential;
                        }
                    }
                }

                // The reply is stored in the field first, because ObterRetornoCancelamentoV204
                // reads it from there and not from a parameter.
                _xmlRetorno = CallDSFV204.ComunicarWebService(metodo, parametroRequest, _xmlCancelamento
                                                                        , _urlWebService, _certificateX509, webProxy);

                return ObterRetornoCancelamentoV204();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Signs the current _xmlCancelamento at the Lote element and returns the signed text,
        /// which the caller writes back into the field.
        /// </summary>
        private string AssinarXmlCancelamento()
        {
            //Carregar o Xml para ser assinado
            AssinadorXMLDSF uTil = new AssinadorXMLDSF(_certificateX509, _xmlCancelamento);

            return uTil.AssinarMensagemXml("Lote", "");
        }

        /// <summary>
        /// Assina o pedido de cancelamento pela tag InfPedidoCancelamento e ajusta o Id da tag SignatureValue
        /// </summary>
        private void AssinarXmlCancelamentoVersaoV204()
        {
            // AssinaturaDSFUberlandia keeps its document in static members, so SetarDadosIniciais
            // must come before Assinar and conteudoXML must be read afterwards; every instance
            // shares that one document.
            try
            {
                //carrega o xml que será assinado.
                AssinaturaDSFUberlandia.SetarDadosIniciais(_xmlCancelamento, _certificateX509);

                //Assina o cancelamento da nota pela tag infPedidoCancelamento
                AssinaturaDSFUberlandia.Assinar("Pedido", "InfPedidoCancelamento", "Id", true);

                // Takes the first element of each name found; if either is missing, the cast or
                // the later GetAttribute throws, and CancelarNFse wraps the error.
                XmlElement infPedidoCancelamento = (XmlElement)AssinaturaDSFUberlandia.conteudoXML.GetElementsByTagName("InfPedidoCancelamento")[0];
                XmlElement signatureValue = (XmlElement)AssinaturaDSFUberlandia.conteudoXML.GetElementsByTagName("SignatureValue")[0];
                // Every "ID_" is removed. For example, Id "ID_PEDIDO_CANCELAMENTO_123" becomes
                // "PEDIDO_CANCELAMENTO_123", so SignatureValue gets
                // "ID_ASSINATURA_PEDIDO_CANCELAMENTO_123".
                string idXml = infPedidoCancelamento.GetAttribute("Id").Replace("ID_", "");
                //Corrige a tag signatureValue para atender as condições de xsd do webservice
                signatureValue.SetAttribute("Id", "ID_ASSINATURA_" + idXml);

                // The signed document, including the adjusted SignatureValue Id, replaces the
                // request text that is sent next.
                _xmlCancelamento = AssinaturaDSFUberlandia.conteudoXML.InnerXml;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reads the legacy reply: success starts from Cabecalho/Sucesso, any Erro or Alerta found
        /// forces it to false, and their code and description pairs are joined into one message.
        /// Nothing is filled in when the document has no root.
        /// </summary>
        private RetornoCancelamentoNFSe ObterRetornoCancelamento()
        {
            RetornoCancelamentoNFSe retornoNFSe = new RetornoCancelamentoNFSe();

            XDocument xml = XDocument.Parse(_xmlRetorno);
            XElement xRoot = xml.Root;
            if (xRoot != null)
            {
                // Cabecalho is taken as present; without it the next line throws a
                // NullReferenceException outside the try in CancelarNFse.
                var Cabecalho = xRoot.Element(XName.Get("Cabecalho", "")); //De acordo com o Xsd retornado pela DSF, se fosse Lote e pedido, era sem namespace
                var Sucesso = Cabecalho.Element(XName.Get("Sucesso", "")) ?? Cabecalho.Element(XName.Get("Sucesso")); //Necessário neste elemento, pois o método local vem sem namespace, mas o de homologação ainda tem
                // A missing Sucesso means failure; Convert.ToBoolean accepts "true" or "false" in
                // any letter case and throws FormatException for other text.
                bool sucesso = (Sucesso != null && Convert.ToBoolean(Sucesso.Value));
                string mensagem = string.Empty;
                // The raw reply is kept unformatted, whatever the outcome.
                retornoNFSe.XmlRetorno = xRoot.ToString(SaveOptions.DisableFormatting);

                //mensagens de erro
                var erros = xRoot.Elements(XName.Get("Erros", "")); //De acordo com o Xsd retornado pela DSF, se fosse Lote e pedido, era sem namespace
                // Elements returns an empty sequence rather than null, so with no Erros the loop
                // simply runs zero times.
                if (erros != null)
                {
                    foreach (var item in erros)
                    {
                        // Only the first Erro inside each Erros group is read.
                        var erro = item.Element(XName.Get("Erro", ""));
                        if (erro != null)
                        {
                            sucesso = false;
                            var erroCodigo = erro.Element(XName.Get("Codigo", "")) ?? erro.Element(XName.Get("Codigo")); //Necessário nos metodos sem namespace de produção
                            var erroDescricao = erro.Element(XName.Get("Descricao", "")) ?? erro.Element(XName.Get("Descricao")); //Necessário nos metodos sem namespace de produção
                            // Each error adds text such as "Código: 10 - Descrição: text ", so
                            // several errors are joined one after another in a single string.
                            mensagem += "Código: " + (erroCodigo != null ? erroCodigo.Value : string.Empty) + " - ";
                            mensagem += "Descrição: " + (erroDescricao != null ? erroDescricao.Value : string.Empty) + " ";
                        }
                    }
                }

                //mensagens de alerta
                var alertas = xRoot.Elements(XName.Get("Alertas", "")); //De acordo com o Xsd retornado pela DSF, se fosse Lote e pedido, era sem namespace
                if (alertas != null)
                {
                    foreach (var item in alertas)
                    {
                        // Alerts are handled like errors: any Alerta also marks the cancellation
                        // as failed and adds its code and description to the message.
                        var erro = item.Element(XName.Get("Alerta", ""));
                        if (erro != null)
                        {
                            sucesso = false;
                            var erroCodigo = erro.Element(XName.Get("Codigo", "")) ?? erro.Element(XName.Get("Codigo")); //Necessário nos metodos sem namespace de produção
                            var erroDescricao = erro.Element(XName.Get("Descricao", "")) ?? erro.Element(XName.Get("Descricao")); //Necessário nos metodos sem namespace de produção
                            mensagem += "Código: " + (erroCodigo != null ? erroCodigo.Value : string.Empty) + " - ";
                            mensagem += "Descrição: " + (erroDescricao != null ? erroDescricao.Value : string.Empty) + " ";
                        }
                    }
                }
                // The success text replaces the message only when
                // NotasCanceladas/Nota/CodigoVerificacao exists; a success without that element
                // returns an empty message.
                if (sucesso == true)
                {
                    var notaCancelada = xRoot.Element(XName.Get("NotasCanceladas", ""));
                    if (notaCancelada != null)
                    {
                        var nota = notaCancelada.Element(XName.Get("Nota", ""));
                        if (nota != null)
                        {
                            var codigoVerificacao = nota.Element(XName.Get("CodigoVerificacao", ""));
                            if (codigoVerificacao != null)
                            {
                                mensagem = "A NFSe foi cancelada com sucesso";
                            }
                        }
                    }
                }
                retornoNFSe.MensagemRetorno = mensagem;
                retornoNFSe.Sucesso = sucesso;
            }
            return retornoNFSe;
        }

        /// <summary>
        /// Reads the 2.04 reply. Sucesso starts false and Data is the local time of parsing. Any
        /// ListaMensagemRetorno means failure, even if RetCancelamento is also present; only
        /// RetCancelamento without that list sets success.
        /// </summary>
        private RetornoCancelamentoNFSe ObterRetornoCancelamentoV204()
        {
            RetornoCancelamentoNFSe retornoNFSe = new RetornoCancelamentoNFSe()
            {
                Sucesso = false,
                Data = DateTime.Now,
                MensagemRetorno = string.Empty,
            };
            // All expected reply elements are looked up in the ABRASF namespace first.
            string nsNFSe = "http://www.abrasf.org.br/nfse.xsd";

            XDocument xml = XDocument.Parse(_xmlRetorno);
            XElement xRoot = xml.Root;
            if (xRoot != null)
            {
                var retCancelamento = xRoot.Element(XName.Get("RetCancelamento", nsNFSe)); //Se é o elemento quer dizer que a nota foi cancelada
                var listaMensagemRetorno = xRoot.Element(XName.Get("ListaMensagemRetorno", nsNFSe));
                if (listaMensagemRetorno != null)
                {
                    var mensagemRetornoLote = listaMensagemRetorno.Elements(XName.Get("MensagemRetorno", nsNFSe));

                    string codigo;
                    string mensagem;
                    string correcao;
                    foreach (var item in mensagemRetornoLote)
                    {
                        codigo = item.Element(XName.Get("Codigo", nsNFSe))?.Value;
                        // When the namespaced child is missing or empty, the same name without a
                        // namespace is tried; a value missing from both stays null and prints as
                        // empty text.
                        if (string.IsNullOrEmpty(codigo)) //Em produção continua sem namespace, em homologação com namespace
                            codigo = item.Element(XName.Get("Codigo"))?.Value; //Em produção continua sem namespace, em homologação com namespace

                        mensagem = item.Element(XName.Get("Mensagem", nsNFSe))?.Value;
                        if (string.IsNullOrEmpty(mensagem)) //Em produção continua sem namespace, em homologação com namespace
                            mensagem = item.Element(XName.Get("Mensagem"))?.Value;

                        correcao = item.Element(XName.Get("Correcao", nsNFSe))?.Value;
                        if (string.IsNullOrEmpty(correcao)) //Em produção continua sem namespace, em homologação com namespace
                            correcao = item.Element(XName.Get("Correcao"))?.Value;

                        //erro
                        retornoNFSe.MensagemRetorno += $"Código: {codigo} - Mensagem: {mensagem} - Correção: {correcao} ";
                    }
                }
                else
                {
                    //Quando não retorna ListaMensagemRetorno, mas retorna o RetCancelamento é
                    //por que o cancelamento da nota foi realizado com sucesso
                    if (retCancelamento != null)
                    {
                        retornoNFSe.Sucesso = true;
                        retornoNFSe.MensagemRetorno = "Nota Cancelada com sucesso!";
                    }
                }
            }
            else
                retornoNFSe.MensagemRetorno = "Xml retorno sem elemento raiz para obter informações";

            // Unlike the legacy parser, the stored reply uses the default ToString, which indents
            // the XML.
            retornoNFSe.XmlRetorno = xRoot.ToString();

            return retornoNFSe;
        }

        /// <summary>
        /// Picks the output layout by schema version and leaves the result in _xmlCancelamento for
        /// CancelarNFse to sign; nothing is returned.
        /// </summary>
        public void ConverteXmlCancelaNFSePadrao(string _xmlCancelaPadrao, int _anoEmissao)
        {
            if (_emitente.VersaoNfse == VersaoSchemaNfse.DSFVersao2_04)
            {
                GerarXmlCancelamentoDSFV204(_xmlCancelaPadrao);
            }
            else
            {
                string ns = "http://www.ixvinia.com.br/HostNFe";
                string nsLote = "http://localhost:8080/WsNFe2/lote";
                string nsTip = "http://localhost:8080/WsNFe2/tp";
                string nsXsi = "http://www.w3.org/2001/XMLSchema-instance";
                // The schemaLocation pairs the lot namespace with an xsd path made by removing
                // "/lote" from that namespace and adding "/xsd/ReqCancelamentoNFSe.xsd".
                string xsiSchemaLocal = $"{nsLote} {nsLote.Replace("/lote", "")}/xsd/ReqCancelamentoNFSe.xsd";
                try
                {
                    XDocument xmlCanc = XDocument.Parse(_xmlCancelaPadrao);
                    // A missing root or a missing required group stops the conversion with an
                    // ApplicationException, which the catch rethrows.
                    XElement xRoot = xmlCanc.Root ?? throw new ApplicationException("Xml não possui elemento raiz: " + _xmlCancelaPadrao);

                    XElement Pedido = xRoot.Element(XName.Get("Pedido", ns)) ?? throw new ApplicationException("Não encontrado o grupo Pedido: " + _xmlCancelamento);

                    XElement infPedidoCancelamento = Pedido.Element(XName.Get("InfPedidoCancelamento", ns)) ?? throw new ApplicationException("Não encontrado o grupo InfPedidoCancelamento: " + _xmlCancelaPadrao);
                    XElement identificacaoNfse = infPedidoCancelamento.Element(XName.Get("IdentificacaoNfse", ns)) ?? throw new ApplicationException("Não encontrado o grupo IdentificacaoNfse: " + _xmlCancelamento);
                    // Id is read as an attribute without a namespace; it becomes the Lote Id.
                    string idLote = infPedidoCancelamento.Attribute(XName.Get("Id"))?.Value;

                    //Campos necessários para o cancelamento
                    string numeroNFSe = identificacaoNfse.Element(XName.Get("Numero", ns))?.Value;
                    string codigoVerificacao = identificacaoNfse.Element(XName.Get("CodigoVerificacao", ns))?.Value;
                    var motivoCanc = infPedidoCancelamento.Element(XName.Get("Ixvinia_MotivoCancelamento", ns))?.Value;

                    // A fixed Id is used when the input gives none or an empty one, so the Lote
                    // element always carries an Id for the signer.
                    if (string.IsNullOrEmpty(idLote))
                        idLote = "lote:ABCDZ";

                    StringBuilder sbNfse = new StringBuilder();

                    // The XML is built as text, not through XDocument, so element order and
                    // prefixes are exactly as written here.
                    sbNfse.Append("<ns1:ReqCancelamentoNFSe xmlns:ns1=\"" + nsLote + "\" xmlns:tipos=\"" + nsTip +
                            "\" ");
                    sbNfse.AppendLine("xmlns:xsi=\"" + nsXsi + "\" xsi:schemaLocation=\"" + xsiSchemaLocal + "\">");

                    sbNfse.AppendLine("<Cabecalho>");
                    sbNfse.AppendLine("<CodCidade>" + identificacaoNfse.Element(XName.Get("CodigoMunicipio", ns))?.Value + "</CodCidade>");
                    sbNfse.AppendLine("<CPFCNPJRemetente>" + _emitente.CNPJ + "</CPFCNPJRemetente>");
                    // The header always declares a transactional request with layout version 1.
                    sbNfse.AppendLine("<transacao>true</transacao>");
                    sbNfse.AppendLine("<Versao>1</Versao>");
                    sbNfse.AppendLine("</Cabecalho>");

                    // SecurityElement.Escape replaces markup characters in the escaped values and
                    // returns null for null input, which the concatenation turns into an empty
                    // attribute or element.
                    sbNfse.AppendLine("<Lote Id=\"" + System.Security.SecurityElement.Escape(idLote) + "\">");
                    // The Nota Id is the invoice number with a "nota:" prefix, e.g. number 123
                    // gives "nota:123".
                    sbNfse.AppendLine("<Nota Id=\"nota:" + System.Security.SecurityElement.Escape(numeroNFSe) + "\">");
                    sbNfse.AppendLine("<InscricaoMunicipalPrestador>" + _emitente.InscricaoMunicipal + "</InscricaoMunicipalPrestador>");
                    sbNfse.AppendLine("<NumeroNota>" + System.Security.SecurityElement.Escape(numeroNFSe) + "</NumeroNota>");
                    sbNfse.AppendLine("<CodigoVerificacao>" + System.Security.SecurityElement.Escape(codigoVerificacao) + "</CodigoVerificacao>");
                    sbNfse.AppendLine("<MotivoCancelamento>" + System.Security.SecurityElement.Escape(motivoCanc) + "</MotivoCancelamento>");
                    sbNfse.AppendLine("</Nota>");
                    sbNfse.AppendLine("</Lote>");

                    sbNfse.AppendLine("</ns1:ReqCancelamentoNFSe>");

                    // Overwrites any XML given to the constructor; a later CancelarNFse signs and
                    // sends this text.
                    _xmlCancelamento = sbNfse.ToString();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Builds an ABRASF CancelarNfseEnvio from the same unified input. The invoice number,
        /// municipality code and cancellation code are copied in without escaping. Any failure is
        /// rethrown as a plain Exception that keeps only the original message text.
        /// </summary>
        public void GerarXmlCancelamentoDSFV204(string _xmlCancelaPadrao)
        {
            try
            {
                string ns = "http://www.ixvinia.com.br/HostNFe";

                XDocument xmlCanc = XDocument.Parse(_xmlCancelaPadrao);
                XElement xRoot = xmlCanc.Root ?? throw new ApplicationException("Xml não possui elemento raiz: " + _xmlCancelaPadrao);

                XElement Pedido = xRoot.Element(XName.Get("Pedido", ns)) ?? throw new ApplicationException("Não encontrado o grupo Pedido: " + _xmlCancelamento);

                XElement infPedidoCancelamento = Pedido.Element(XName.Get("InfPedidoCancelamento", ns)) ?? throw new ApplicationException("Não encontrado o grupo InfPedidoCancelamento: " + _xmlCancelaPadrao);
                XElement identificacaoNfse = infPedidoCancelamento.Element(XName.Get("IdentificacaoNfse", ns)) ?? throw new ApplicationException("Não encontrado o grupo IdentificacaoNfse: " + _xmlCancelamento);

                //Campos necessários para o cancelamento
                string numeroNFSe = identificacaoNfse.Element(XName.Get("Numero", ns))?.Value;
                // The cancellation code comes from InfPedidoCancelamento; if it is missing, the
                // CodigoCancelamento element is written empty.
                var codCancelamento = infPedidoCancelamento.Element(XName.Get("CodigoCancelamento", ns))?.Value;

                // E.g. number 456 gives "ID_PEDIDO_CANCELAMENTO_456", the Id that
                // AssinarXmlCancelamentoVersaoV204 signs by and later reuses for the
                // SignatureValue Id.
                var Id = "ID_PEDIDO_CANCELAMENTO_" + numeroNFSe;

                StringBuilder sbCancelarNfse = new StringBuilder();
                // The default namespace puts every element below it in the ABRASF namespace, which
                // the reply parser and the signer's tag lookups rely on.
                sbCancelarNfse.AppendLine("<CancelarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\" xmlns:ns2=\"http://www.w3.org/2000/09/xmldsig#\">");
                sbCancelarNfse.AppendLine("<Pedido>");
                sbCancelarNfse.AppendLine("<InfPedidoCancelamento Id=\"" + Id + "\">");
                sbCancelarNfse.AppendLine("<IdentificacaoNfse>");
                sbCancelarNfse.AppendLine("<Numero>" + numeroNFSe + "</Numero>");
                sbCancelarNfse.AppendLine("<CpfCnpj>");
                sbCancelarNfse.AppendLine("<Cnpj>" + _emitente.CNPJ + "</Cnpj>");
                sbCancelarNfse.AppendLine("</CpfCnpj>");
                sbCancelarNfse.AppendLine("<InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</InscricaoMunicipal>");
                sbCancelarNfse.AppendLine("<CodigoMunicipio>" + identificacaoNfse.Element(XName.Get("CodigoMunicipio", ns))?.Value + "</CodigoMunicipio>");
                sbCancelarNfse.AppendLine("</IdentificacaoNfse>");
                sbCancelarNfse.AppendLine("<CodigoCancelamento>" + codCancelamento + "</CodigoCancelamento>");
                sbCancelarNfse.AppendLine("</InfPedidoCancelamento>");
                sbCancelarNfse.AppendLine("</Pedido>");

                sbCancelarNfse.AppendLine("</CancelarNfseEnvio>");

                // Replaces the request text; CancelarNFse then sends it through the 2.04 path
                // because the same version check selects it there.
                _xmlCancelamento = sbCancelarNfse.ToString();
            }
            catch (Exception ex)
            {
                // The new exception keeps only the message text of the original one, with a fixed
                // prefix.
                throw new Exception("Erro ao converter XML Unificado para o xml DSF Versão 2.04: " + ex.Message);
            }
        }
    }
}
