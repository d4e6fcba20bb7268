/*
 * Queries one service note (NFSe) by its RPS identification and turns the web service reply into a
 * RetornoConsultaNFSe. ConsultarNFseRpsXml picks the route from the emitter's schema version.
 * Versao204 goes through CallDSFV204 with a proxy from SetarProxy and is parsed by
 * ObterRetornoConsultaNFseRpsV204. Every other version uses a LoteRpsService client and is parsed
 * by ObterRetornoConsultaNFSeRps. Both routes store the raw reply in _xmlRetornoConsulta before
 * the parse method reads it, so a send must always come before its parse.
 * ConverteXmlConsultaNFSePorRps builds the request body for either version from a generic request
 * plus the emitter's own CNPJ and municipal registration.
 */
using System;
using System.Net;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.Schema;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using MelleVik.Modelo.Tools;

namespace MelleVik.Aplicacao.NFSe.DSF
{
    public class ConsultaNFSePorRpsDSF : IConsultaNotaRpsNFSe, IConverteXmlNFSePadrao
    {
        private readonly int _tipoAmbiente;
        private readonly string _urlWebService;
        private readonly System.Security.Cryptography.X509Certificates.X509Certificate2 _certificateX509;
        private readonly ConfiguracaoProxy _configProxy;
        private readonly Emitente _emitente;
        /// <summary>
        /// Raw reply of the latest call, written by ConsultarNFseRpsXml or ConsultarNFseRpsXmlV204
        /// and read by the two parse methods, so one instance holds only one reply at a time.
        /// </summary>
        private string _xmlRetornoConsulta;


        public ConsultaNFSePorRpsDSF(Emitente emitente, int tipoAmbiente, string urlWebService, System.Security.Cryptography.X509Certificates.X509Certificate2 certificateX509, ConfiguracaoProxy configProxy)
        {
            _emitente = emitente;
            _tipoAmbiente = tipoAmbiente;
            _certificateX509 = certificateX509;
            _configProxy = configProxy;
            _urlWebService = urlWebService;
        }


        /// <summary>
        /// Always throws NotSupportedException; lookups by number and series have to go through
        /// ConsultarNFseRpsXml with a ready request body.
        /// </summary>
        public RetornoConsultaNFSe ConsultarNFseRps(int numeroRps, string serie)
        {
            throw new NotSupportedException();
        }


        public RetornoConsultaNFSe ConsultarNFseRpsXml(string xmlConsulta)
        {
            try
            {

                // ServicePointManager.SecurityProtocol is process-wide, so the protocol chosen
                // here also applies to every other HTTP connection the process opens afterwards,
                // not only to this query.
                ServicePointManager.SecurityProtocol = new UtilNFSe().
                    DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.DSF);

                // The Versao204 route returns here and never reaches the LoteRpsService block
                // below; its proxy comes from SetarProxy, which applies the same rules as that
                // block.
                if(_emitente.VersaoNfse == VersaoSchemaNfse.Versao204)
                {
                    ConsultarNFseRpsXmlV204(xmlConsulta);
                    return ObterRetornoConsultaNFseRpsV204();
                }


                using (var ws = new LoteRpsService { Url = _urlWebService })
                {
                    // The property pattern is false when _configProxy is null, so a missing
                    // configuration means a direct connection.
                    if (_configProxy is {UsaProxy: true})
                    {
                        var credenciais = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                        // With UsaPorta the trimmed address and PortaProxy form the proxy; without
                        // it the address is used alone, and the second argument true makes local
                        // addresses bypass the proxy.
                        var proxy = _configProxy.UsaPorta
                            ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                            : new WebProxy(_configProxy.Endereco.Trim(), true);

                        // Credentials are attached only when authentication is required and the
                        // user name has at least one non-blank character; a user of "   " leaves
                        // the proxy without credentials even though they were built above.
                        if (_configProxy.RequerAutenticacao)
                        {
                            if (!String.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                proxy.Credentials = credenciais;
                        }

                        ws.Proxy = proxy;
                    }

                    // The certificate is presented as the TLS client certificate on the call.
                    ws.ClientCertificates.Add(_certificateX509);
                    // The reply must be stored before ObterRetornoConsultaNFSeRps runs, because
                    // that method reads the field rather than taking a parameter.
                    _xmlRetornoConsulta = ws.consultarNFSeRps(xmlConsulta);

                    return ObterRetornoConsultaNFSeRps();
                }
            }
            catch (Exception ex)
            {
                // Every failure, including XML parse errors raised while reading the reply,
                // surfaces as an ApplicationException whose text comes from
                // TratarMensagensErro.TratarExcecoes; the caught exception is not attached as
                // InnerException.
                var mensagemErro = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException($"{mensagemErro}");
            }
        }


        /// <summary>
        /// Reads Numero, Serie and Tipo from IdentificacaoRps in the generic request and writes a
        /// request in the shape the current schema version expects. Prestador and IdentificacaoRps
        /// must be direct children of the root in the nsResponse namespace, or an
        /// ApplicationException carrying the whole input is thrown. A missing Numero, Serie or Tipo
        /// child makes .Value throw NullReferenceException.
        /// </summary>
        public string ConverteXmlConsultaNFSePorRps(string _xmlConsultaPadrao)
        {
            const string nsResponse = "http://www.ixvinia.com.br/HostNFe";
            const string xmlns_ns1 = "http://localhost:8080/WsNFe2/lote";
            const string xmlns_tipos = "http://localhost:8080/WsNFe2/tp";
            const string xmlns_xsi = "http://www.w3.org/2001/XMLSchema-instance";
            const string xsi_schemaLocation = "http://localhost:8080/WsNFe2/lote http://localhost:8080/WsNFe2/xsd/ReqConsultaNFSeRPS.xsd";
            const string nsDsf = "http://www.abrasf.org.br/nfse.xsd";

            // XDocument.Parse throws XmlException on malformed input, before any of the element
            // checks below run.
            XDocument xdoc = XDocument.Parse(_xmlConsultaPadrao);
            var _elmConsulta = xdoc.Root;
            if (_elmConsulta == null)
                throw new ApplicationException("Não foi possível determinar elemento ConsultarNfseRpsEnvio: " + _xmlConsultaPadrao);


            XElement elmPrestador = _elmConsulta.Element(XName.Get("Prestador", nsResponse));
            XElement elmIdentificacaoRps = _elmConsulta.Element(XName.Get("IdentificacaoRps", nsResponse));

            if (elmPrestador == null)
                throw new ApplicationException("Não foi possível determinar elemento Prestador: " + _xmlConsultaPadrao);
            if (elmIdentificacaoRps == null)
                throw new ApplicationException("Não foi possível determinar elemento IdentificacaoRps: " + _xmlConsultaPadrao);

            # region [ Obter valores da identificação ]

            string numeroRps = elmIdentificacaoRps.Element(XName.Get("Numero", nsResponse)).Value;
            string serieRps = elmIdentificacaoRps.Element(XName.Get("Serie", nsResponse)).Value;
            string tipoRps = elmIdentificacaoRps.Element(XName.Get("Tipo", nsResponse)).Value;

            # endregion

            StringBuilder xml = new StringBuilder();

            // In the Versao204 body the provider's CNPJ and municipal registration come from
            // _emitente, not from the request's Prestador element. The RPS fields are copied as
            // read, e.g. Numero 15, Serie A, Tipo 1 become
            // <Numero>15</Numero><Serie>A</Serie><Tipo>1</Tipo>.
            if (_emitente.VersaoNfse == VersaoSchemaNfse.Versao204)
            {
                xml.AppendLine($"<ConsultarNfseRpsEnvio xmlns=\"{nsDsf}\">");
                xml.AppendLine("<IdentificacaoRps>");
                xml.AppendLine($"<Numero>{numeroRps}</Numero>");
                xml.AppendLine($"<Serie>{serieRps}</Serie>");
                xml.AppendLine($"<Tipo>{tipoRps}</Tipo>");
                xml.AppendLine("</IdentificacaoRps>");
                xml.AppendLine("<Prestador>");
                xml.AppendLine("<CpfCnpj>");
                xml.AppendLine($"<Cnpj>{_emitente.CNPJ}</Cnpj>");
                xml.AppendLine("</CpfCnpj>");
                xml.AppendLine($"<InscricaoMunicipal>{_emitente.InscricaoMunicipal}</InscricaoMunicipal>");
                xml.AppendLine("</Prestador>");
                xml.AppendLine("</ConsultarNfseRpsEnvio>");
                return xml.ToString();
            }
            else
            {

                // Other versions use a prefixed ns1 root with the tipos, xsi and schemaLocation
                // declarations, split over two appends that together open a single tag.
                xml.Append("<ns1:ReqConsultaNFSeRPS xmlns:ns1=\"" + xmlns_ns1 + "\" xmlns:tipos=\"" + xmlns_tipos + "\" ");
                xml.AppendLine(" xmlns:xsi=\"" + xmlns_xsi + "\" xsi:schemaLocation=\"" + xsi_schemaLocation + "\">");

                # region [ Cabecalho ]

                xml.AppendLine("<Cabecalho>");
                // The city code comes from Ixvinia_CodSiafiPrestador inside Prestador. If that
                // element is absent, .Value throws.
                xml.AppendLine("<CodCidade>" + elmPrestador.Element(XName.Get("Ixvinia_CodSiafiPrestador", nsResponse)).Value + "</CodCidade>");
                // The sender CNPJ also comes from _emitente, not from the request.
                xml.AppendLine("<CPFCNPJRemetente>" + _emitente.CNPJ + "</CPFCNPJRemetente>");
                xml.AppendLine("<transacao>true</transacao>");
                xml.AppendLine("<Versao>1</Versao>");
                xml.AppendLine("</Cabecalho>");

                # endregion

                // The Lote Id is a fixed literal, identical on every request.
                xml.AppendLine("<Lote Id=\"lote:1ABCDZ\">");

                xml.AppendLine("<RPSConsulta>");
                // The RPS Id is "rps:" followed by the raw number, e.g. number 15 gives Id
                // "rps:15".
                xml.AppendLine("<RPS Id=\"rps:" + numeroRps + "\">");
                // Here the municipal registration is trimmed, unlike the Versao204 body, which
                // writes it as stored.
                xml.AppendLine("<InscricaoMunicipalPrestador>" + _emitente.InscricaoMunicipal.Trim() + "</InscricaoMunicipalPrestador>");
                xml.AppendLine("<NumeroRPS>" + numeroRps + "</NumeroRPS>");
                // SeriePrestacao is a fixed literal here, not the series read from the request.
                xml.AppendLine("<SeriePrestacao>99</SeriePrestacao>");
                xml.AppendLine("</RPS>");
                xml.AppendLine("</RPSConsulta>");

                xml.AppendLine("</Lote>");
                xml.AppendLine("</ns1:ReqConsultaNFSeRPS>");

                return xml.ToString();
            }
        }
        public void SetarNotaFiscal(NotaFiscalServico notaFiscalServico)
        {

        }
        /// <summary>
        /// Parses the non-204 reply in a fixed order: errors, then alerts, then the consulted note,
        /// so later sections can append to or override what earlier ones set. XmlNotas always
        /// receives the whole root without formatting, even when the reply reports errors.
        /// </summary>
        private RetornoConsultaNFSe ObterRetornoConsultaNFSeRps()
        {
            var retorno = new RetornoConsultaNFSe
            {
                Erro = false,
                MensagemRetorno = string.Empty,
                NotaCancelada = false,
                XmlNotas = string.Empty
            };

            var xmlConsulta = XDocument.Parse(_xmlRetornoConsulta);
            var nodeRoot = xmlConsulta.Root;

            if (nodeRoot == null)
            {
                retorno.Erro = true;
                retorno.MensagemRetorno = $"Xml retorno sem o elemento raiz: {_xmlRetornoConsulta}";
            }
            else
            {
                retorno.XmlNotas = nodeRoot.ToString(SaveOptions.DisableFormatting);

                // These sections are looked up with no namespace, so they match only unqualified
                // child elements of the root.
                var nodeNotas = nodeRoot.Element(XName.Get("NotasConsultadas", ""));
                var nodeAlertas = nodeRoot.Element(XName.Get("Alertas", ""));
                var nodeErros = nodeRoot.Element(XName.Get("Erros", ""));

                if (nodeErros != null)
                {
                    var mensager = new StringBuilder();
                    // Each Erros/Erro element is expected to wrap another Erro holding Codigo and
                    // Descricao. An outer Erro without that inner element adds nothing, and if
                    // none has one, Erro stays false.
                    var nodeListErros = nodeErros.Elements(XName.Get("Erro", ""));
                    foreach (var item in nodeListErros)
                    {
                        var nodeErro = item.Element(XName.Get("Erro", ""));

                        if (nodeErro != null)
                        {
                            var nodeCodigo = nodeErro.Element(XName.Get("Codigo", ""));
                            var nodeDescricao = nodeErro.Element(XName.Get("Descricao", ""));
                            // A missing Codigo or Descricao prints as empty text, e.g. only Codigo
                            // 12 gives "Código: 12 - Descrição: ; ".
                            mensager.AppendLine($"Código: {nodeCodigo?.Value} - Descrição: {nodeDescricao?.Value}; ");
                        }
                    }

                    if (mensager.Length > 0)
                    {
                        retorno.Erro = true;
                        retorno.MensagemRetorno = mensager.ToString();
                    }
                }

                if (nodeAlertas != null)
                {
                    var mensager = new StringBuilder();
                    var nodeListAlertas = nodeAlertas.Elements(XName.Get("Alerta", ""));
                    foreach (var item in nodeListAlertas)
                    {
                        // XName.Get with one argument gives the same unqualified name as the
                        // two-argument form with "" used elsewhere.
                        var codigo = item.Element(XName.Get("Codigo"))?.Value;
                        var descricao = item.Element(XName.Get("Descricao"))?.Value;
                        mensager.AppendLine($"Código: {codigo} - Descrição: {descricao}");

                        // Only alert code 1408 flips Erro to true; other alerts contribute text
                        // alone.
                        if (codigo.Equals("1408"))
                            retorno.Erro = true;
                    }

                    // Alert text is appended after any error text instead of replacing it.
                    if (mensager.Length > 0)
                        retorno.MensagemRetorno += mensager.ToString();
                }

                // Only the first Nota is examined, and its presence resets Erro to false even if
                // errors or a 1408 alert set it true. SituacaoRPS "C" marks the note cancelled;
                // any other value, or no SituacaoRPS at all, is reported as authorised.
                if (nodeNotas != null)
                {
                    var nodeNota = nodeNotas.Element(XName.Get("Nota", ""));
                    if (nodeNota != null)
                    {
                        retorno.Erro = false;
                        var situacao = nodeNota.Element(XName.Get("SituacaoRPS", ""))?.Value;
                        if (situacao == "C")
                        {
                            retorno.NotaCancelada = true;
                            retorno.MensagemRetorno += "A Nota Fiscal está cancelada!";
                        }
                        else
                            retorno.MensagemRetorno += "A Nota Fiscal está autorizada!";
                    }
                }
            }

            return retorno;
        }
        /// <summary>
        /// Sends the Versao204 request through CallDSFV204.ComunicarWebService with the operation
        /// and request names passed as literals. The proxy argument is null when no proxy is
        /// configured.
        /// </summary>
        private void ConsultarNFseRpsXmlV204(string xmlConsulta)
        {
            try
            {
                var proxy = SetarProxy();
                _xmlRetornoConsulta = CallDSFV204.
                    ComunicarWebService("ConsultarNfsePorRps", "ConsultarNfsePorRpsRequest", xmlConsulta, _urlWebService, _certificateX509, proxy);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Parses the Versao204 reply, whose elements carry the namespace in ns. A
        /// ListaMensagemRetorno child means a rejection; otherwise the CompNfse element is treated
        /// as the found note. The result starts from RetornoConsultaNFSe's defaults, with no fields
        /// set up front.
        /// </summary>
        private RetornoConsultaNFSe ObterRetornoConsultaNFseRpsV204()
        {
            var ns = "http://www.abrasf.org.br/nfse.xsd";
            var retorno = new RetornoConsultaNFSe();

            var xmlConsulta = XDocument.Parse(_xmlRetornoConsulta);
            var nodeRoot = xmlConsulta.Root;

            if (nodeRoot != null)
            {
                var nodeMensagens = nodeRoot.Element(XName.Get("ListaMensagemRetorno", ns));
                if (nodeMensagens != null)
                {
                    var nodeListaMensagemRetorno = nodeRoot.Elements(XName.Get("ListaMensagemRetorno", ns));
                    var nodeMensagemRetorno = nodeListaMensagemRetorno.Elements(XName.Get("MensagemRetorno", ns));
                    // Elements never returns null, so this branch always runs. Erro becomes true
                    // whenever ListaMensagemRetorno exists, even if it holds no MensagemRetorno.
                    if (nodeMensagemRetorno != null)
                    {
                        string codigo = string.Empty;
                        string mensagem = string.Empty;
                        string correcao = string.Empty;

                        foreach (var item in nodeMensagemRetorno)
                        {
                            codigo = item.Element(XName.Get("Codigo", ns))?.Value;
                            mensagem = item.Element(XName.Get("Mensagem", ns))?.Value;
                            correcao = item.Element(XName.Get("Correcao", ns))?.Value;

                            // Messages are concatenated on one line, e.g. Codigo E10, Mensagem X
                            // and no Correcao give "Código: E10 - Mensagem: X - Correção:  ".
                            retorno.MensagemRetorno += $"Código: {codigo} - Mensagem: {mensagem} - Correção: {correcao} ";
                        }

                        retorno.Erro = true;
                    }
                }
                else
                {

                    var nodeNfse = nodeRoot.Element(XName.Get("CompNfse", ns));
                    if (nodeNfse != null)
                    {
                        // A NfseCancelamento element inside CompNfse is what marks the note as
                        // cancelled; its content is not read.
                        var nodeNfseCancelamento = nodeNfse.Element(XName.Get("NfseCancelamento", ns));
                        if (nodeNfseCancelamento != null)
                            retorno.NotaCancelada = true;
                    }

                    retorno.XmlNotas = nodeNfse.ToString(SaveOptions.DisableFormatting);
                    retorno.Erro = false;
                    if (retorno.NotaCancelada)
                        retorno.MensagemRetorno = "Nota Fiscal Cancelada";
                    else
                        retorno.MensagemRetorno = "Nota Fiscal Autorizada";

                }
            }
            return retorno;
        }
        /// <summary>
        /// Builds the same proxy as the inline block in ConsultarNFseRpsXml, and returns null when
        /// _configProxy is null or UsaProxy is false.
        /// </summary>
        private IWebProxy SetarProxy()
        {
            IWebProxy proxy = null;
            if (_configProxy is { UsaProxy: true })
            {
                var credenciais = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                proxy = _configProxy.UsaPorta
                    ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                    : new WebProxy(_configProxy.Endereco.Trim(), true);

                if (_configProxy.RequerAutenticacao)
                {
                    if (!String.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                        proxy.Credentials = credenciais;
                }

            }

            return proxy;
        }


    }
}
