/*
 * Queries a Betha NFSe web service for the note issued from a given RPS number and series, and
 * turns the XML reply into a RetornoConsultaNFSe. ConsultarNFseRps first stores the number and
 * series in fields and builds a header with CabecalhoBetha. ConsultaPorRpsWebService then builds
 * the request body with MontarXmlConsultaRPS, calls either the homologacao or the producao SOAP
 * proxy, and leaves the raw reply in _xmlRetornoConsulta. ObterRetornoConsultaSituacao parses that
 * field, so the three steps must run in this order. The query inputs and the reply live in
 * instance fields, and each call overwrites the previous call's state.
 */
using MelleVik.Aplicacao.NFSe.Betha.homologacao;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using System;
using System.Net;
using System.Text;
using System.Xml.Linq;
using NFeHomologacao = MelleVik.Aplicacao.NFSe.Betha.homologacao;
using NFeProducao = MelleVik.Aplicacao.NFSe.Betha.producao;

namespace MelleVik.Aplicacao.NFSe.Betha
{
    /// <summary>
    /// ConsultarNFseRpsXml always throws NotSupportedException, so ConsultarNFseRps is the only
    /// member here that sends a query.
    /// </summary>
    public class ConsultaNotaRpsNFSeBetha : IConsultaNotaRpsNFSe
    {
        #region Atributos
        private readonly string _urlWebService;
        private readonly System.Security.Cryptography.X509Certificates.X509Certificate2 _certificateX509;
        /// <summary>
        /// _numeroRps and _serie carry the arguments of ConsultarNFseRps into MontarXmlConsultaRPS,
        /// which takes no parameters; they keep the last queried values.
        /// </summary>
        private int _numeroRps;
        private string _serie;
        /// <summary>
        /// Raw reply XML, written by ConsultaPorRpsWebService and parsed afterwards by
        /// ObterRetornoConsultaSituacao.
        /// </summary>
        private string _xmlRetornoConsulta;
        /// <summary>
        /// Only TipoAmbiente.Homologacao selects the homologacao proxy; every other value goes to
        /// the producao one.
        /// </summary>
        private readonly int _tipoAmbiente;
        private readonly Emitente _emitente;
        private readonly ConfiguracaoProxy _configProxy;
        /// <summary>
        /// Serves as the default xmlns of the request body and qualifies every element name looked
        /// up in the reply. A reply in another namespace matches nothing, so the result keeps its
        /// initial values: no error, not cancelled, empty texts.
        /// </summary>
        private const string xmlns = "http://www.betha.com.br/e-nota-contribuinte-ws";
        #endregion

        #region Construtores

        public ConsultaNotaRpsNFSeBetha(Emitente emitente, int tipoAmbiente, string urlWebService, System.Security.Cryptography.X509Certificates.X509Certificate2 certificateX509, ConfiguracaoProxy configProxy)
        {
            _emitente = emitente;
            _tipoAmbiente = tipoAmbiente;
            _urlWebService = urlWebService;
            _certificateX509 = certificateX509;
            _configProxy = configProxy;
        }
        #endregion Construtores

        #region Métodos Públicos
        ///<summary>
        /// Método para consultar uma nota fiscal de serviço Betha pelo número do RPS
        /// </summary>
        /// <param name="numeroRps">número do RPS</param>
        /// <param name="serie">série do RPS</param>
        /// <returns>objeto RetornoConsultaNFSe</returns>
        public RetornoConsultaNFSe ConsultarNFseRps(int numeroRps, string serie)
        {
            // Any failure below, including the ApplicationException raised by the private steps,
            // is rewrapped with its message and stack trace appended to the fixed text.
            try
            {
                _numeroRps = numeroRps;
                _serie = serie;

                //Gerar Cabeçalho xml
                string xmlCabecalho = new CabecalhoBetha(TipoWebServiceBetha.ConsultaRps).MensagemXml();

                //Método consulta NFSe Por Rps
                ConsultaPorRpsWebService(xmlCabecalho);

                //Obter Xml Retorno da Consulta
                RetornoConsultaNFSe retornoConsulta = ObterRetornoConsultaSituacao();

                return retornoConsulta;
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Ocorreram problemas ao consultar NFSe por RPS - Padrão Betha." +
                                               ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion Métodos Públicos

        #region Métodos Privados

        /// <summary>
        /// Builds the request body and sends it with the header as the nfseCabecMsg and
        /// nfseDadosMsg pair of ConsultarNfsePorRps; the returned string is kept for the parsing
        /// step.
        /// </summary>
        private void ConsultaPorRpsWebService(string xmlCabecalho)
        {
            try
            {
                //Montar XML Envio
                string xml = MontarXmlConsultaRPS();

                // The homologacao and producao proxies are separate generated types with the same
                // shape, so the proxy, certificate and request setup is repeated in each branch.
                if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
                {
                    using (NfseWSService consultaRPS = new NfseWSService())
                    {
                        consultaRPS.Url = _urlWebService;

                        #region Proxy
                        //**** Servidor de Proxy ****//
                        if (_configProxy != null)
                        {
                            // A proxy is set only when a configuration exists and UsaProxy is
                            // true; otherwise Proxy is left untouched.
                            if (_configProxy.UsaProxy)
                            {
                                NetworkCredential credenciais = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                                IWebProxy proxy;

                                // With UsaPorta the address and PortaProxy are combined. Otherwise
                                // only the trimmed address is used, and the second argument true
                                // makes local addresses bypass the proxy.
                                if (_configProxy.UsaPorta)
                                    proxy = new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy);
                                else
                                    proxy = new WebProxy(_configProxy.Endereco.Trim(), true);

                                // Credentials are attached only when authentication is required
                                // and Usuario has non-blank text; a user made of spaces leaves the
                                // proxy without credentials.
                                if (_configProxy.RequerAutenticacao)
                                {
                                    if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                        proxy.Credentials = credenciais;
                                }
                                consultaRPS.Proxy = proxy;
                            }
                        }
                        #endregion Proxy

                        // The certificate is presented as the TLS client certificate of the
                        // request.
                        consultaRPS.ClientCertificates.Add(_certificateX509);

                        var nfseCabec = new ConsultarNfsePorRps();
                        nfseCabec.nfseCabecMsg = xmlCabecalho;
                        nfseCabec.nfseDadosMsg = xml;

                        // @return holds the reply XML as a string; nothing is parsed here.
                        _xmlRetornoConsulta = consultaRPS.ConsultarNfsePorRps(nfseCabec).@return;
                    }
                }
                else
                {
                    using (NFeProducao.NfseWSService consultaRPS = new NFeProducao.NfseWSService())
                    {
                        consultaRPS.Url = _urlWebService;

                        #region Proxy
                        //**** Servidor de Proxy ****//
                        if (_configProxy != null)
                        {
                            if (_configProxy.UsaProxy)
                            {
                                NetworkCredential credenciais = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                                IWebProxy proxy;

                                if (_configProxy.UsaPorta)
                                    proxy = new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy);
                                else
                                    proxy = new WebProxy(_configProxy.Endereco.Trim(), true);

                                if (_configProxy.RequerAutenticacao)
                                {
                                    if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                        proxy.Credentials = credenciais;
                                }
                                consultaRPS.Proxy = proxy;
                            }
                        }
                        #endregion Proxy

                        consultaRPS.ClientCertificates.Add(_certificateX509);

                        var nfseCabec = new NFeProducao.ConsultarNfsePorRps
                        {
                            nfseCabecMsg = xmlCabecalho,
                            nfseDadosMsg = xml
                        };
                        _xmlRetornoConsulta = consultaRPS.ConsultarNfsePorRps(nfseCabec).@return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Network and SOAP failures are turned into a message by TratarMensagensErro and
                // rethrown as ApplicationException, which ConsultarNFseRps wraps once more.
                var msgErro = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(msgErro);
            }
        }

        /// <summary>
        /// Starts from no error, not cancelled and empty texts. Error messages are collected first,
        /// and the CompNfse section can then overwrite MensagemRetorno and NotaCancelada.
        /// </summary>
        private RetornoConsultaNFSe ObterRetornoConsultaSituacao()
        {
            try
            {
                // XDocument.Parse throws XmlException for malformed text and ArgumentNullException
                // if the stored reply is null.
                XDocument xDocumentRetornoConsulta = XDocument.Parse(_xmlRetornoConsulta);

                XElement xmlRoot = xDocumentRetornoConsulta.Root;
                if (xmlRoot == null)
                {
                    throw new ApplicationException(
                        string.Format("Problemas ao ler Retorno da Consulta NFSe Por RPS: Betha: {0}",
                                      _xmlRetornoConsulta));
                }

                var retornoConsulta = new RetornoConsultaNFSe
                {
                    Erro = false,
                    NotaCancelada = false,
                    MensagemRetorno = string.Empty,
                    XmlNotas = string.Empty
                };

                XElement xElementRetornoListaMensagem = xmlRoot.Element(XName.Get("ListaMensagemRetorno", xmlns));
                if (xElementRetornoListaMensagem != null)
                {
                    var xElements = xElementRetornoListaMensagem.Elements(XName.Get("MensagemRetorno", xmlns));
                    if (xElements != null)
                    {
                        // Erro becomes true whenever ListaMensagemRetorno is present, even if it
                        // holds no MensagemRetorno children, because Elements yields a sequence,
                        // not null.
                        retornoConsulta.Erro = true;
                        foreach (XElement element in xElements)
                        {
                            // Each message appends "Código: X - Descrição: Y - " plus an optional
                            // correction, in reply order. For codes E1 and E2, the E1 text comes
                            // first and the E2 text follows. Codigo and Mensagem must both exist,
                            // since .Value on a missing element throws.
                            retornoConsulta.MensagemRetorno += $"Código: {element.Element(XName.Get("Codigo", xmlns)).Value} - ";
                            retornoConsulta.MensagemRetorno += $"Descrição: {element.Element(XName.Get("Mensagem", xmlns)).Value} - ";

                            XElement xElementCorrecao = element.Element(XName.Get("Correcao", xmlns));
                            if (xElementCorrecao != null)
                                retornoConsulta.MensagemRetorno += $"Correção: {xElementCorrecao.Value}  ";
                        }
                    }
                }

                XElement xElementRetornoCompNFSe = xmlRoot.Element(XName.Get("CompNfse", xmlns));

                // Stays 0 when the status path is absent or not numeric. In that case neither
                // status branch below runs, and MensagemRetorno keeps any error text.
                int statusSituacaoRps = 0;
                if (xElementRetornoCompNFSe != null)
                {
                    XElement xElementRetornoNfse = xElementRetornoCompNFSe.Element(XName.Get("Nfse", xmlns));
                    XElement xElementRetornoNfseCanc = xElementRetornoCompNFSe.Element(XName.Get("NfseCancelamento", xmlns));
                    XElement xElementRetornoNfseSub = xElementRetornoCompNFSe.Element(XName.Get("NfseSubstituicao", xmlns));

                    if (xElementRetornoNfse != null)
                    {
                        XElement xElementInfNfse = xElementRetornoNfse.Element(XName.Get("InfNfse", xmlns));
                        if (xElementInfNfse != null)
                        {
                            string numeroRetornoNfse = xElementInfNfse.Element(XName.Get("Numero", xmlns)).Value;
                            string codigoVerificacao = xElementInfNfse.Element(XName.Get("CodigoVerificacao", xmlns)).Value;

                            XElement xElementDeclaracaoPrestacaoServico = xElementInfNfse.Element(XName.Get("DeclaracaoPrestacaoServico", xmlns));
                            if (xElementDeclaracaoPrestacaoServico != null)
                            {
                                XElement xElementInfDeclaracaoPrestacaoServico = xElementDeclaracaoPrestacaoServico.Element(XName.Get("InfDeclaracaoPrestacaoServico", xmlns));
                                if (xElementInfDeclaracaoPrestacaoServico != null)
                                {
                                    XElement xElementRps = xElementInfDeclaracaoPrestacaoServico.Element(XName.Get("Rps", xmlns));
                                    if (xElementRps != null)
                                    {
                                        // Once Rps exists, Status must exist too; TryParse leaves
                                        // 0 for non-numeric text.
                                        int.TryParse(xElementRps.Element(XName.Get("Status", xmlns)).Value.ToString(), out statusSituacaoRps);
                                    }
                                }
                            }
                        }

                        // The whole Nfse element is returned as XML text, even when its status
                        // could not be read.
                        retornoConsulta.XmlNotas = xElementRetornoNfse.ToString();

                        // Status 2 and status 1 each replace MensagemRetorno outright, discarding
                        // any error text gathered above.
                        if (statusSituacaoRps == 2)
                        {
                            retornoConsulta.MensagemRetorno = "RPS Cancelado";
                            retornoConsulta.NotaCancelada = true;
                        }
                        else if (statusSituacaoRps == 1)
                        {
                            retornoConsulta.MensagemRetorno = "Nota Fiscal Autorizada";
                            retornoConsulta.NotaCancelada = false;
                        }
                    }

                    // This check runs after the Nfse status, so it takes precedence. A reply with
                    // Status 1 plus a NfseCancelamento element ends with NotaCancelada true and
                    // "Nota Fiscal Cancelada".
                    if (xElementRetornoNfseCanc != null)
                    {
                        retornoConsulta.NotaCancelada = true;
                        retornoConsulta.MensagemRetorno = "Nota Fiscal Cancelada";
                    }
                }
                return retornoConsulta;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds the ConsultarNfseRpsEnvio body, one element per line, from _numeroRps, _serie, a
        /// fixed Tipo of 1, and the emitter's CNPJ and InscricaoMunicipal.
        /// </summary>
        private string MontarXmlConsultaRPS()
        {
            StringBuilder xml = new StringBuilder();

            xml.AppendLine($"<ConsultarNfseRpsEnvio xmlns=\"{xmlns}\">");
            xml.AppendLine("<IdentificacaoRps>");
            xml.AppendLine($"<Numero>{_numeroRps}</Numero>");
            xml.AppendLine($"<Serie>{_serie}</Serie>");
            xml.AppendLine($"<Tipo>1</Tipo>");
            xml.AppendLine("</IdentificacaoRps>");
            xml.AppendLine("<Prestador>");
            xml.AppendLine("<CpfCnpj>");
            xml.AppendLine("<Cnpj>" + _emitente.CNPJ + "</Cnpj>");
            xml.AppendLine("</CpfCnpj>");
            xml.AppendLine($"<InscricaoMunicipal>{_emitente.InscricaoMunicipal}</InscricaoMunicipal>");
            xml.AppendLine("</Prestador>");
            xml.AppendLine("</ConsultarNfseRpsEnvio>");

            return xml.ToString();
        }

        /// <summary>
        /// Always throws NotSupportedException; no request is sent.
        /// </summary>
        public RetornoConsultaNFSe ConsultarNFseRpsXml(string xmlConsulta)
        {
            throw new NotSupportedException("Consulta de NFSe por XML não suportada no padrão Betha.");
        }
        #endregion Métodos Privados
    }
}
