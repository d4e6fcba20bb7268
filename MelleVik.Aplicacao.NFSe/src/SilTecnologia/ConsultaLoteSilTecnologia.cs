/*
 * Sends a query XML to a municipal service-invoice (NFS-e) web service and turns the XML it
 * returns into result objects. The emitter's VersaoNfse picks the protocol: for PME_BH_v2 a WCF
 * channel over BasicHttpsBinding with a client certificate calls consultarLoteRps or
 * consultarNfsePorRps, and otherwise the nfdSaida SOAP proxy call sends CPF, hashed password and
 * municipal registration along with the XML. Each Comunicar method stores the raw response in
 * _xmlRetornoServico, and the matching Obter method then parses that field, so a parse only reads
 * the response of the call just before it on the same instance. Transport and parse failures are
 * reformatted through TratarMensagensErro and rethrown as ApplicationException.
 */
using System;
using System.Net;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.ServiceModel;
using MelleVik.Aplicacao.NFSe.Interfaces;
using System.Security.Cryptography.X509Certificates;
using MelleVik.Aplicacao.NFSe.WSSilTecnologiaSaida;
using MelleVik.Aplicacao.NFSe.WebServiceSilTecnologia;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Aplicacao.NFSe.SilTecnologia
{
    /// <summary>
    /// Serves three query interfaces from one instance. All of them share the single response
    /// field, so two calls running on one instance at once would overwrite each other's response.
    /// </summary>
    public class ConsultaLoteSilTecnologia : IConsultaLoteXML, IConsultaLoteXMLSilTecnologia, IConsultaNotaRpsNFSe
    {
        #region[Propriedades]

        /// <summary>
        /// Raw response text of the last web service call. Every Comunicar method overwrites it,
        /// and every Obter method reads it.
        /// </summary>
        private string _xmlRetornoServico;
        private readonly X509Certificate2 _certificado;
        private readonly string _urlWebService;
        private readonly int _tipoAmbiente;
        private readonly Emitente _emitente;
        private readonly ConfiguracaoProxy _configProxy;
        /// <summary>
        /// These three are not set by the constructor and stay null until SetarDadosAcesso runs.
        /// The PME_BH_v2 path reads _umCertificado.TipoLocal, so that call must come first.
        /// </summary>
        private string _cpfUsuario;
        private string _senhaAcesso;
        private Certificado _umCertificado;

        #endregion

        #region[Construtores]
        public ConsultaLoteSilTecnologia(Emitente emitente, int tipoAmbiente, string urlWebService, X509Certificate2 certificado, ConfiguracaoProxy configProxy)
        {
            _tipoAmbiente = tipoAmbiente;
            _urlWebService = urlWebService;
            _certificado = certificado;
            _configProxy = configProxy;
            _emitente = emitente;
        }
        #endregion

        #region[Metodos Publicos]

        /// <summary>
        /// The password is stored as the UtilNFSe.CriarHash result, never in plain form. A null or
        /// empty password becomes string.Empty, so the legacy call sends an empty string rather
        /// than null. Only the certificate's TipoLocal is used, to choose the certificate store.
        /// </summary>
        public void SetarDadosAcesso(string cpfUsuario, string senhaAcesso, Certificado certificado)
        {
            _cpfUsuario = cpfUsuario;
            _senhaAcesso = !string.IsNullOrEmpty(senhaAcesso) ? UtilNFSe.CriarHash(senhaAcesso) : string.Empty;
            _umCertificado = certificado;
        }

        /// <summary>
        /// PME_BH_v2 emitters go through the WCF batch query and its parser. Every other version
        /// goes through nfdSaida and the NOTA_FISCAL parser.
        /// </summary>
        public RetornoConsultaLoteNFSe ConsultarLoteXML(string xmlConsultaLote)
        {
            if (_emitente.VersaoNfse == VersaoSchemaNfse.PME_BH_v2)
            {
                this.ComunicarWebServiceConsultaNovo(xmlConsultaLote);
                return this.ObterRetornoConsultaLoteNovo();
            }

            this.ComunicarWebServiceConsulta(xmlConsultaLote);
            return this.ObterRetornoConsultaLote();
        }

        /// <summary>
        /// Always uses the WCF consultarNfsePorRps path, whatever VersaoNfse is, and reports the
        /// result in the batch result type.
        /// </summary>
        public RetornoConsultaLoteNFSe ConsultarNFSeRpsSilTecnologia(string xmlConsultaRps)
        {
            this.ComunicarWebServiceConsultaRps(xmlConsultaRps);
            return this.ObterRetornoConsultaLoteRpsNovo();
        }

        /// <summary>
        /// For non-v2 emitters the input is returned unchanged, except that an XML declaration is
        /// put in front with no line break. For example, "&lt;a/&gt;" becomes the declaration
        /// immediately followed by "&lt;a/&gt;".
        /// </summary>
        public string ObterXmlConsultaRecibo(string xmlConsultaLote)
        {
            try
            {
                if (_emitente.VersaoNfse == VersaoSchemaNfse.PME_BH_v2)
                    return this.ObterXmlConsultaReciboNovo(xmlConsultaLote);

                var stringBuilderXml = new StringBuilder();
                stringBuilderXml.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                stringBuilderXml.Append(xmlConsultaLote);

                return stringBuilderXml.ToString();
            }
            catch (Exception excecao)
            {
                throw excecao;
            }
        }

        #endregion

        #region[Metodos Privados]
        /// <summary>
        /// Reads the RPS number and series from the IdentificacaoRps element of a previous request.
        /// It then builds a ConsultarNfseRpsEnvio request with Tipo fixed at 1 and the emitter's
        /// CNPJ and trimmed InscricaoMunicipal as the provider.
        /// </summary>
        private string ObterXmlConsultaReciboNovo(string xmlConsultaLote)
        {
            try
            {
                string namespaceBh = "http://www.ixvinia.com.br/HostNFe";
                var xdoc = XDocument.Parse(xmlConsultaLote);
                var xmlRoot = xdoc.Root;

                // Each lookup tries the namespaced name first and then the same name without a
                // namespace, so both qualified and unqualified input documents are accepted.
                var xmlIdentificacaoRps = xmlRoot.Element(XName.Get("IdentificacaoRps", namespaceBh));

                if(xmlIdentificacaoRps == null)
                {
                    xmlIdentificacaoRps = xmlRoot.Element(XName.Get("IdentificacaoRps"));
                    if (xmlIdentificacaoRps == null)
                        throw new Exception("Não encontrado elemento IdentificacaoRps");
                }

                var xmlIdentificacaoRpsNumero = xmlIdentificacaoRps.Element(XName.Get("Numero", namespaceBh));
                var xmlIdentificacaoRpsSerie = xmlIdentificacaoRps.Element(XName.Get("Serie", namespaceBh));

                if(xmlIdentificacaoRpsNumero == null)
                {
                    xmlIdentificacaoRpsNumero = xmlIdentificacaoRps.Element(XName.Get("Numero"));
                    if (xmlIdentificacaoRpsNumero == null)
                        throw new Exception("Não encontrado o número do RPS para consulta");
                }

                // Serie is optional. If it is absent in both forms, serieRps is null and the
                // concatenation writes an empty <Serie></Serie>.
                if (xmlIdentificacaoRpsSerie == null)
                    xmlIdentificacaoRpsSerie = xmlIdentificacaoRps.Element(XName.Get("Serie"));

                string protocolo = xmlIdentificacaoRpsNumero.Value;
                string serieRps = xmlIdentificacaoRpsSerie?.Value;
                
                // An empty Numero element fails here. A whitespace-only value passes, because
                // IsNullOrEmpty does not trim.
                if (string.IsNullOrEmpty(protocolo))
                    throw new Exception("Xml Retorno do envio do lote não contém número do protocolo de envio!");

                var stringBuilderXml = new StringBuilder();
                stringBuilderXml.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");

                // The output elements carry no namespace, even though the input lookup prefers the
                // namespaced form. AppendLine puts each tag on its own line.
                stringBuilderXml.AppendLine("<ConsultarNfseRpsEnvio>");
                stringBuilderXml.AppendLine("<IdentificacaoRps>");
                stringBuilderXml.AppendLine("<Numero>"+ protocolo + "</Numero>");
                stringBuilderXml.AppendLine("<Serie>" + serieRps + "</Serie>");
                stringBuilderXml.AppendLine("<Tipo>1</Tipo>");
                stringBuilderXml.AppendLine("</IdentificacaoRps>");

                stringBuilderXml.AppendLine("<Prestador>");
                stringBuilderXml.AppendLine("<CpfCnpj>");
                stringBuilderXml.AppendLine("<Cnpj>" + _emitente.CNPJ + "</Cnpj>");
                stringBuilderXml.AppendLine("</CpfCnpj>");
                stringBuilderXml.AppendLine("<InscricaoMunicipal>" + _emitente.InscricaoMunicipal.Trim() + "</InscricaoMunicipal>");
                stringBuilderXml.AppendLine("</Prestador>");
                stringBuilderXml.AppendLine("</ConsultarNfseRpsEnvio>");
                return stringBuilderXml.ToString();
            }
            catch (Exception excecao)
            {
                // Every failure above, including the element-not-found exceptions and parse
                // errors, is rethrown with the emitter's TipoSistema in front. Only the message is
                // kept; the inner exception is not attached.
                throw new Exception("Erro ao obter Xml de Consulta - " + _emitente.TipoSistema.ToString() +" - "+ excecao.Message);
            }
        }

        #region[Comunicar Servicos]

        /// <summary>
        /// Legacy call: a generated SOAP proxy gets the URL, an optional proxy and the client
        /// certificate, then posts the query XML with the credentials set by SetarDadosAcesso.
        /// </summary>
        private void ComunicarWebServiceConsulta(string xmlConsultaLote)
        {
            try
            {
                // The server certificate is accepted only when there are no SSL policy errors. The
                // delegate is attached to the process-wide ServicePointManager, so it applies to
                // every HTTP connection in the process, not only this one.
                ServicePointManager.ServerCertificateValidationCallback += delegate (object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors){ return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;};
                // The TLS protocol choice comes from UtilNFSe and is also process-wide. It is set
                // before the proxy object opens any connection.
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.SilTecnologia);

                using (var ws = new WSSaidaService())
                {
                    ws.Url = _urlWebService;

                    // With UsaPorta the proxy uses the configured port. Otherwise the
                    // WebProxy(string, bool) overload is used, where true bypasses the proxy for
                    // local addresses. Credentials are attached only when RequerAutenticacao is
                    // set and the user name is not blank.
                    if (_configProxy != null && _configProxy.UsaProxy)
                    {
                        var credential = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                        var proxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);
                        if (_configProxy.RequerAutenticacao)
                        {
                            if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                proxy.Credentials = credential;
                        }

                        ws.Proxy = proxy;
                    }

                    // The certificate object is presented for mutual TLS. The WCF methods instead
                    // look it up by subject name.
                    ws.ClientCertificates.Add(_certificado);

                    // The response string is kept as-is for ObterRetornoConsultaLote or
                    // ObterRetornoConsultaNFSe to parse.
                    _xmlRetornoServico = ws.nfdSaida(_cpfUsuario, _senhaAcesso, _emitente.InscricaoMunicipal, xmlConsultaLote);
                }
            }
            catch (Exception ex)
            {
                // Any failure, whether connection, proxy or SOAP fault, leaves _xmlRetornoServico
                // holding the previous value and surfaces as an ApplicationException with the
                // formatted message.
                string mensagemErroFormatada = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagemErroFormatada);
            }
        }

        /// <summary>
        /// The channel factory finds the client certificate by the subject name of _certificado in
        /// the My store of the location chosen from _umCertificado. The certificate must therefore
        /// be installed there; holding the X509Certificate2 in memory is not enough.
        /// </summary>
        private void ComunicarWebServiceConsultaNovo(string xmlConsulta)
        {
            try
            {
                StoreLocation local = _umCertificado.TipoLocal == Certificado.Local.LocalMachine ? StoreLocation.LocalMachine : StoreLocation.CurrentUser;

                Uri enderecoWebService = new Uri(this._urlWebService);
                BasicHttpsBinding httpsBinding = new BasicHttpsBinding();
                httpsBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;

                using (var clientWS = new ChannelFactory<Abrasf23>(httpsBinding, new EndpointAddress(enderecoWebService)))
                {
                    clientWS.Credentials.ClientCertificate.SetCertificate(this._certificado.SubjectName.Name, local, StoreName.My);

                    Abrasf23 client = clientWS.CreateChannel();

                    consultarLoteRpsRequest request = new consultarLoteRpsRequest
                    {
                        Body = new consultarLoteRpsRequestBody
                        {
                            xml = xmlConsulta
                        }
                    };

                    consultarLoteRpsResponse response = client.consultarLoteRps(request);
                    // The @ escapes the C# keyword "return", which is the name of the generated
                    // body field that holds the response XML.
                    this._xmlRetornoServico = response.Body.@return;
                }
            }
            catch (Exception ex)
            {
                string mensagemErroFormatada = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagemErroFormatada);
            }
        }

        /// <summary>
        /// Same channel setup as ComunicarWebServiceConsultaNovo, but it sends a
        /// consultarNfsePorRps request. Its response is read by ObterRetornoConsultaLoteRpsNovo or
        /// ObterRetornoConsultaRpsNovo.
        /// </summary>
        private void ComunicarWebServiceConsultaRps(string xmlConsultaRps)
        {
            try
            {
                StoreLocation local = _umCertificado.TipoLocal == Certificado.Local.LocalMachine ? StoreLocation.LocalMachine : StoreLocation.CurrentUser;

                Uri enderecoWebService = new Uri(this._urlWebService);
                BasicHttpsBinding httpsBinding = new BasicHttpsBinding();
                httpsBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;

                using (var clientWS = new ChannelFactory<Abrasf23>(httpsBinding, new EndpointAddress(enderecoWebService)))
                {
                    clientWS.Credentials.ClientCertificate.SetCertificate(this._certificado.SubjectName.Name, local, StoreName.My);

                    Abrasf23 client = clientWS.CreateChannel();

                    consultarNfsePorRpsRequest request = new consultarNfsePorRpsRequest
                    {
                        Body = new consultarNfsePorRpsRequestBody
                        {
                            xml = xmlConsultaRps
                        }
                    };

                    consultarNfsePorRpsResponse response = client.consultarNfsePorRps(request);
                    this._xmlRetornoServico = response.Body.@return;
                }
            }
            catch (Exception ex)
            {
                string mensagemErroFormatada = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagemErroFormatada);
            }
        }

        #endregion

        #region[Obter Retorno de Consulta]

        /// <summary>
        /// Parses the legacy response, which has either an nfderro element or an nfdok element
        /// under the root. This method has no try block, so a parse exception goes straight to the
        /// caller.
        /// </summary>
        private RetornoConsultaLoteNFSe ObterRetornoConsultaLote()
        {
            var retorno = new RetornoConsultaLoteNFSe();
            var xdoc = XDocument.Parse(this._xmlRetornoServico);
            var xmlRoot = xdoc.Root;

            if (xmlRoot != null)
            {
                var xmlNFderro = xmlRoot.Element(XName.Get("nfderro"));
                var xmlNFdok = xmlRoot.Element(XName.Get("nfdok"));

                if (xmlNFderro != null)
                {
                    XAttribute numNfd = xmlNFderro.Attribute(XName.Get("numeronfd"));
                    XAttribute codigoErro = xmlNFderro.Attribute(XName.Get("codigoerro"));
                    retorno.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComErro;
                    // The two appends have no separator. An error code of 12 gives "Código: 12Sem
                    // mensagem processada".
                    retorno.MensagemRetorno += "Código: " + codigoErro?.Value;
                    retorno.MensagemRetorno += "Sem mensagem processada";
                }
                else
                {
                    // When there is no nfderro, the response is taken to contain
                    // nfdok/NewDataSet/NOTA_FISCAL. That element is stored with formatting
                    // disabled, so it stays on a single line.
                    string numeroNfd = xmlNFdok.Attribute(XName.Get("numeronfd"))?.Value;
                    var xmlNewDataSet = xmlNFdok.Element(XName.Get("NewDataSet"));
                    var xmlNotaFiscal = xmlNewDataSet.Element(XName.Get("NOTA_FISCAL"));

                    retorno.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComSucesso;
                    retorno.XmlNotas.Add(xmlNotaFiscal.ToString(SaveOptions.DisableFormatting));
                    retorno.MensagemRetorno = "A Nota Fiscal está autorizada";
                }

                return retorno;
            }

            return retorno;
        }

        /// <summary>
        /// Parses the v2 batch response. Situacao comes from the root, and any error list forces
        /// ProcessadoComErro with Erro set to true. An empty response or a missing root returns
        /// NaoProcessado without throwing.
        /// </summary>
        private RetornoConsultaLoteNFSe ObterRetornoConsultaLoteNovo()
        {
            var retorno = new RetornoConsultaLoteNFSe()
            {
                Erro = false,
                MensagemRetorno = string.Empty,
                XmlNotas = null
            };

            try
            {
                if(string.IsNullOrEmpty(_xmlRetornoServico))
                {
                    retorno.Erro = true;
                    retorno.MensagemRetorno = "Xml Retorno Consulta Lote SilTecnologia vazio";
                    retorno.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.NaoProcessado;
                    return retorno;
                }

                var xdoc = XDocument.Parse(_xmlRetornoServico);
                var xmlRoot = xdoc.Root;

                if (xmlRoot == null)
                {
                    retorno.Erro = true;
                    retorno.MensagemRetorno = "Elemento Raiz do XML de Retorno não encontrado";
                    retorno.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.NaoProcessado;
                    return retorno;
                }

                // A missing or non-numeric Situacao leaves situacao at 0, which maps to
                // NaoProcessado. For example, "<Situacao>4</Situacao>" is cast straight to enum
                // value 4, with no range check.
                int.TryParse(xmlRoot.Element(XName.Get("Situacao"))?.Value, out int situacao);
                if (situacao > 0)
                    retorno.Situacao = (RetornoConsultaLoteNFSe.SituacaoLote)situacao;
                else
                    retorno.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.NaoProcessado;

                var xlmListaNfse = xmlRoot.Element(XName.Get("ListaNfse"));
                var xmlListaMsgRetorno = xmlRoot.Element(XName.Get("ListaMensagemRetorno"));
                var xmlMsgRetornoLote = xmlRoot.Element(XName.Get("ListaMensagemRetornoLote"));

                var stringBuilderMsgErro = new StringBuilder();
                var stringBuilderMsgAlerta = new StringBuilder();

                //msg erro
                if (xmlListaMsgRetorno != null)
                {
                    // CR and LF are removed inside each field, so every message takes exactly one
                    // line. Two messages give two lines, each of the form "Código: X - Mensagem: Y
                    // - Correção: Z".
                    foreach (var xmlMsgRetorno in xmlListaMsgRetorno.Elements())
                    {
                        string codigoMsg = xmlMsgRetorno.Element(XName.Get("Codigo"))?.Value.Replace("\n", "").Replace("\r", "");
                        string mensagemMsg = xmlMsgRetorno.Element(XName.Get("Mensagem"))?.Value.Replace("\n", "").Replace("\r", "");
                        string correcaoMsg = xmlMsgRetorno.Element(XName.Get("Correcao"))?.Value.Replace("\n", "").Replace("\r", "");

                        stringBuilderMsgErro.AppendLine("Código: " + codigoMsg + " - Mensagem: " + mensagemMsg + " - Correção: " + correcaoMsg);
                    }

                    retorno.MensagemRetorno = stringBuilderMsgErro.ToString();
                    retorno.Erro = true;
                    retorno.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComErro;
                }

                //situacao lote
                if (xmlMsgRetornoLote != null)
                {
                    // Codigo keeps any line breaks, and only the message text is stripped. If
                    // ListaMensagemRetorno already filled MensagemRetorno, the batch text is
                    // appended after the trailing newline left by AppendLine.
                    string codigoLote = xmlMsgRetornoLote.Element(XName.Get("Codigo"))?.Value;
                    string mensagemLote = xmlMsgRetornoLote.Element(XName.Get("MensagemRetorno"))?.Value.Replace("\n", "").Replace("\r", "");

                    if(string.IsNullOrEmpty(retorno.MensagemRetorno))
                        retorno.MensagemRetorno = "Código: " + codigoLote + " - Mensagem: " + mensagemLote;
                    else
                        retorno.MensagemRetorno += " - Retorno Lote: Código = " + codigoLote + " - Mensagem = " + mensagemLote;
                       
                    retorno.Erro = true;
                    retorno.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComErro;
                }
                
                //notas fiscais 
                if (xlmListaNfse != null)
                {
                    var xmlListaCompNfse = xlmListaNfse.Elements(XName.Get("CompNfse"));
                    var xmlListaMsgAlertaRetorno = xlmListaNfse.Element(XName.Get("ListaMensagemAlertaRetorno"));
                }

                return retorno;
            }
            catch (Exception ex)
            {
                string mensagemFormatada = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagemFormatada);
            }
        }

        /// <summary>
        /// Reads only ListaMensagemRetorno from a consultarNfsePorRps response. Without messages
        /// the result keeps Erro false, an empty message, XmlNotas null and the enum's default
        /// Situacao.
        /// </summary>
        private RetornoConsultaLoteNFSe ObterRetornoConsultaLoteRpsNovo()
        {
            var retorno = new RetornoConsultaLoteNFSe()
            {
                Erro = false,
                MensagemRetorno = string.Empty,
                XmlNotas = null
            };
            try
            {
                if (string.IsNullOrEmpty(_xmlRetornoServico))
                {
                    retorno.Erro = true;
                    retorno.MensagemRetorno = "Xml Retorno Consulta NFse SilTecnologia vazio";
                    retorno.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.NaoProcessado;
                    return retorno;
                }

                var xDoc = XDocument.Parse(_xmlRetornoServico);
                XElement xmlRoot = xDoc.Root;
                XElement xmlCompNfse = xmlRoot.Element(XName.Get("CompNfse"));
                XElement xmlListaMsgRetorno = xmlRoot.Element(XName.Get("ListaMensagemRetorno"));

                if (xmlListaMsgRetorno != null)
                {
                    foreach (var xmlMsgRetorno in xmlListaMsgRetorno.Elements())
                    {
                        string codigo = xmlMsgRetorno.Element(XName.Get("Codigo"))?.Value.Replace("\n", "").Replace("\r", "");
                        string mensagem = xmlMsgRetorno.Element(XName.Get("Mensagem"))?.Value.Replace("\n", "").Replace("\r", "");
                        string correcao = xmlMsgRetorno.Element(XName.Get("Correcao"))?.Value.Replace("\n", "").Replace("\r", "");

                        retorno.Erro = true;
                        // Each message replaces the previous one, so with two messages only the
                        // second one's text is returned.
                        retorno.MensagemRetorno = "Código: " + codigo + " - Mensagem: " + mensagem + " - Correção: " + correcao;
                        retorno.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComErro;
                        retorno.XmlNotas = null;
                    }
                }

                return retorno;
            }
            catch (Exception ex)
            {
                string mensagemFormatada = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagemFormatada);
            }
        }
        #endregion

        #endregion

        #region[IConsultaNotaRpsNFSe]
        /// <summary>
        /// Lookup by number and series is not supported for this system and always throws.
        /// </summary>
        public RetornoConsultaNFSe ConsultarNFseRps(int numeroRps, string serie)
        {
            throw new NotImplementedException("Opção não implementada para Sistema SilTecnologia");
        }

        /// <summary>
        /// PME_BH_v2 emitters use the WCF consultarNfsePorRps path. Other versions send the XML
        /// through nfdSaida and parse the NOTA_FISCAL layout.
        /// </summary>
        public RetornoConsultaNFSe ConsultarNFseRpsXml(string xmlConsulta)
        {
            if (_emitente.VersaoNfse == VersaoSchemaNfse.PME_BH_v2)
            {
                this.ComunicarWebServiceConsultaRps(xmlConsulta);
                return ObterRetornoConsultaRpsNovo();
            }
            
            this.ComunicarWebServiceConsulta(xmlConsulta);
            return this.ObterRetornoConsultaNFSe();
        }

        /// <summary>
        /// Unlike the batch parser, this one never throws. Any exception is swallowed, and if the
        /// raw response is not empty it becomes the error message.
        /// </summary>
        private RetornoConsultaNFSe ObterRetornoConsultaNFSe()
        {
            var retorno = new RetornoConsultaNFSe();
            try
            {
                var xdoc = XDocument.Parse(this._xmlRetornoServico);
                var xmlRoot = xdoc.Root;

                if (xmlRoot != null)
                {
                    var xmlNFderro = xmlRoot.Element(XName.Get("nfderro"));
                    var xmlNFdok = xmlRoot.Element(XName.Get("nfdok"));

                    if (xmlNFderro != null)
                    {
                        XAttribute numNfd = xmlNFderro.Attribute(XName.Get("numeronfd"));
                        XAttribute codigoErro = xmlNFderro.Attribute(XName.Get("codigoerro"));
                        retorno.Erro = true;
                        // The result is the same unseparated text as in the batch parser, for
                        // example "Código: 12Sem mensagem processada".
                        retorno.MensagemRetorno = retorno.MensagemRetorno + "Código: " + codigoErro?.Value;
                        retorno.MensagemRetorno = retorno.MensagemRetorno + "Sem mensagem processada";
                    }
                    else
                    {
                        string numeroNfd = xmlNFdok.Attribute(XName.Get("numeronfd"))?.Value;
                        var xmlNewDataSet = xmlNFdok.Element(XName.Get("NewDataSet"));
                        var xmlNotaFiscal = xmlNewDataSet.Element(XName.Get("NOTA_FISCAL"));

                        retorno.Erro = false;
                        // NOTA_FISCAL is stored as one unformatted string, because this result
                        // type holds a single XML rather than a list.
                        retorno.XmlNotas = xmlNotaFiscal.ToString(SaveOptions.DisableFormatting);
                        retorno.MensagemRetorno = "A Nota Fiscal está autorizada";
                    }
                }
                else
                {
                    retorno.Erro = true;
                    retorno.MensagemRetorno = "Elemento Raiz Inexistente no retorno: " + this._xmlRetornoServico;
                    retorno.NotaCancelada = false;
                    retorno.XmlNotas = string.Empty;
                }

            }
            catch
            {
                // A non-XML reply, such as a plain-text error, is returned whole in
                // MensagemRetorno with Erro true. If the response is empty, the object is returned
                // with only its constructor defaults.
                if (!string.IsNullOrEmpty(this._xmlRetornoServico))
                {
                    retorno.Erro = true;
                    retorno.MensagemRetorno = this._xmlRetornoServico;
                }
            }

            return retorno;
        }

        /// <summary>
        /// Parses the v2 RPS response. Any ListaMensagemRetorno makes the result an error, with
        /// only the last message kept. Otherwise the CompNfse element is returned as the invoice
        /// XML.
        /// </summary>
        private RetornoConsultaNFSe ObterRetornoConsultaRpsNovo()
        {
            var retorno = new RetornoConsultaNFSe()
            {
                Erro = false,
                MensagemRetorno = string.Empty,
                NotaCancelada = false,
                XmlNotas = null
            };

            try
            {
                if (string.IsNullOrEmpty(_xmlRetornoServico))
                {
                    retorno.Erro = true;
                    retorno.MensagemRetorno = "Xml Retorno Consulta NFse SilTecnologia vazio";
                    return retorno;
                }

                var xdoc = XDocument.Parse(this._xmlRetornoServico);
                var xmlRoot = xdoc.Root;

                var xmlNota = xmlRoot.Element(XName.Get("CompNfse"));
                var xmlMsgRetorno = xmlRoot.Element(XName.Get("ListaMensagemRetorno"));

                //msg erro
                if (xmlMsgRetorno != null)
                {
                    foreach (var msgRetorno in xmlMsgRetorno.Elements())
                    {
                        var codigoMsg = msgRetorno.Element(XName.Get("Codigo"))?.Value.Replace("\n", "").Replace("\r", "");
                        var mensagemMsg = msgRetorno.Element(XName.Get("Mensagem"))?.Value.Replace("\n", "").Replace("\r", "");
                        var correcaoMsg = msgRetorno.Element(XName.Get("Correcao"))?.Value.Replace("\n", "").Replace("\r", "");

                        retorno.Erro = true;
                        retorno.MensagemRetorno = "Código: " + codigoMsg + " - Mensagem: " + mensagemMsg + " - Correção: " + correcaoMsg;
                    }

                    // This early return keeps XmlNotas null whenever the service reported
                    // messages, even if a CompNfse element is also present.
                    return retorno;
                }

                retorno.MensagemRetorno = "Nota Fiscal autorizada com sucesso!";
                // Here XElement.ToString keeps its default indentation, unlike the single-line
                // output of the legacy parsers. If there is neither CompNfse nor a message list,
                // xmlNota is null and the failure ends in the catch as an ApplicationException.
                retorno.XmlNotas = xmlNota.ToString();
                return retorno;
            }
            catch (Exception ex)
            {
                string mensagemFormatada = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagemFormatada);
            }
        }
        #endregion

    }
}
