/*
 * Queries an NFS-e RPS batch on a GINFES SOAP web service and turns the XML answer into a
 * RetornoConsultaLoteNFSe. ConsultarLote stores the receipt in _numeroRecibo and branches on the
 * emitter's schema version. For v2.04 it sends one signed ConsultarLoteRps request. Otherwise it
 * first asks for the batch situation, and only when the batch is reported as processed, with
 * success or with error, does it send a second request for the batch itself. Each web service call
 * writes the raw answer into _xmlRetornoConsulta, and the matching Obter... parser reads that
 * field right after, so every parse depends on the call just before it. Two calls running at once
 * on one instance would share both mutable fields.
 */
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;


namespace MelleVik.Aplicacao.NFSe.Ginfes
{
    /// <summary>
    /// Serves both entry points: a caller passes either a bare receipt number or a request XML from
    /// which the receipt is extracted.
    /// </summary>
    public class ConsultaLoteGinfes : IConsultaLote, IConsultaLoteXML
    {
        /// <summary>
        /// Only the value of TipoAmbiente.Homologacao selects the homologation client on the v3
        /// path, and every other value selects production; the v2.04 path ignores this field.
        /// </summary>
        private readonly int _tipoAmbiente;
        /// <summary>
        /// Written into the generated client's Url before every call, so it overrides whatever
        /// endpoint the proxy class was generated with.
        /// </summary>
        private readonly string _urlWebService;
        private readonly X509Certificate2 _certificateX509;
        /// <summary>
        /// May be null; null, or UsaProxy not true, leaves the client's default proxy untouched.
        /// </summary>
        private readonly ConfiguracaoProxy _configProxy;
        /// <summary>
        /// Supplies VersaoNfse, which chooses the v3 or v2.04 path, the CNPJ and InscricaoMunicipal
        /// written into every request, and the input for the TLS protocol choice.
        /// </summary>
        private readonly Emitente _emitente;

        /// <summary>
        /// Set by ConsultarLote and read by the message builders as the Protocolo value, so the
        /// builders must run after it is assigned.
        /// </summary>
        private string _numeroRecibo;
        /// <summary>
        /// Holds the last raw SOAP answer; it is overwritten by each call, and the parsers read it
        /// without receiving it as a parameter.
        /// </summary>
        private string _xmlRetornoConsulta;

        /// <summary>
        /// Stores the arguments without checking them, so a null emitter or certificate only fails
        /// once a query runs.
        /// </summary>
        public ConsultaLoteGinfes(Emitente emitente, int tipoAmbiente, string urlWebService, X509Certificate2 certificateX509, ConfiguracaoProxy configProxy)
        {
            _tipoAmbiente = tipoAmbiente;
            _urlWebService = urlWebService;
            _certificateX509 = certificateX509;
            _configProxy = configProxy;
            this._emitente = emitente;
        }

        #region Metodos GINFES
        /// <summary>
        /// Returns the situation result as it stands when the batch is in any state other than the
        /// two processed states, with the message formatted by ConsultaWebServiceStatusLote.
        /// </summary>
        public RetornoConsultaLoteNFSe ConsultarLote(string numeroRecibo)
        {
            this._numeroRecibo = numeroRecibo;

            // v2.04 answers carry the situation and the notes in one response, so the separate
            // situation query is skipped.
            if (_emitente.VersaoNfse == VersaoSchemaNfse.v204)
                return ConsultaLoteV204();

            RetornoConsultaLoteNFSe retorno = ConsultarSituacaoLote();

            if (retorno.Situacao == RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComSucesso || retorno.Situacao == RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComErro)
            {

                // Replaces the situation result entirely, so NumeroLote and the formatted
                // situation text from the first call are not carried into the returned object.
                retorno = ConsultaLote();

                // Angle brackets in the accumulated messages become spaces, so "campo <Cnpj>
                // invalido" is returned as "campo  Cnpj  invalido".
                retorno.MensagemRetorno = retorno.MensagemRetorno.Replace('<', ' ');
                retorno.MensagemRetorno = retorno.MensagemRetorno.Replace('>', ' ');
            }
            return retorno;
        }

        /// <summary>
        /// For v2.04 the value passed on as the receipt is read from a different element path and
        /// namespace than for v3; the rest follows ConsultarLote.
        /// </summary>
        public RetornoConsultaLoteNFSe ConsultarLoteXML(string xmlConsultaLote)
        {
            string numeroRecibo = string.Empty;
            if (_emitente.VersaoNfse == VersaoSchemaNfse.v204)
                numeroRecibo = RecuperarNumeroReciboV204(xmlConsultaLote);
            else
                numeroRecibo = RecuperarNumeroReciboGinfes(xmlConsultaLote);

            return ConsultarLote(numeroRecibo);
        }

        /// <summary>
        /// Sends the signed ConsultarLoteRps v3 request and leaves the answer in
        /// _xmlRetornoConsulta without returning it; the homologation and production branches set
        /// up their clients identically.
        /// </summary>
        private void ConsultaLoteWebService(string xmlCabecalho)
        {
            try
            {
                // ServicePointManager.SecurityProtocol is process-wide, so this setting also
                // applies to every other connection opened afterwards in the same AppDomain. The
                // system type is fixed to IxviNia here, whereas the v2.04 path passes the
                // emitter's own TipoSistema.
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(_emitente, EnumTipoSistema.GINFES);

                if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
                {
                    // The using block disposes the SOAP client as soon as the answer string has
                    // been stored.
                    using (MelleVik.Aplicacao.NFSe.Ginfes.homologacao.ServiceGinfesImplService cliente = new MelleVik.Aplicacao.NFSe.Ginfes.homologacao.ServiceGinfesImplService())
                    {
                        cliente.Url = _urlWebService;

                        // Credentials are attached only when RequerAutenticacao is true and
                        // Usuario has non-blank text; otherwise the proxy is used anonymously.
                        if (_configProxy != null && _configProxy.UsaProxy == true)
                        {
                            NetworkCredential credenciais = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                            // With UsaPorta the proxy is built from host and port; otherwise the
                            // address is taken as given, with local addresses bypassing the proxy.
                            // Endereco must be non-null whenever UsaProxy is true, or Trim throws.
                            IWebProxy proxy = _configProxy.UsaPorta == true ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao == true)
                            {
                                if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = credenciais;
                            }

                            cliente.Proxy = proxy;
                        }

                        // The certificate is offered as the TLS client certificate, separately
                        // from the XML signature it also produces.
                        cliente.ClientCertificates.Add(_certificateX509);

                        // The request body is built, schema-checked and signed inside this try, so
                        // schema and signing errors are also rethrown here as "Erro
                        // ConsultaLoteWebService".
                        _xmlRetornoConsulta = cliente.ConsultarLoteRpsV3(xmlCabecalho, MensagemXmlConsultaLote());
                    }
                }
                else
                {
                    using (MelleVik.Aplicacao.NFSe.Ginfes.producao.ServiceGinfesImplService cliente = new MelleVik.Aplicacao.NFSe.Ginfes.producao.ServiceGinfesImplService())
                    {
                        cliente.Url = _urlWebService;

                        if (_configProxy != null && _configProxy.UsaProxy == true)
                        {
                            NetworkCredential credenciais = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                            IWebProxy proxy = _configProxy.UsaPorta == true ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao == true)
                            {
                                if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = credenciais;
                            }

                            cliente.Proxy = proxy;
                        }

                        cliente.ClientCertificates.Add(_certificateX509);

                        _xmlRetornoConsulta = cliente.ConsultarLoteRpsV3(xmlCabecalho, MensagemXmlConsultaLote());
                    }
                }
            }
            catch (Exception ex)
            {
                // Whatever the original exception type, the caller receives an
                // ApplicationException carrying the text produced by TratarMensagensErro.
                string excecaoInterna = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(string.Format("Erro ConsultaLoteWebService: {0}", excecaoInterna));
            }
        }

        /// <summary>
        /// Pelo primeiro metodo se tem a situação do lote, se for concluido com sucesso chama esse metodo para baixar as notas geradas, caso contrario houve erros no processamento da mesma.
        /// </summary>
        private RetornoConsultaLoteNFSe ConsultaLote()
        {
            // The situation query uses the same header construction.
            string xmlCabecalho = new CabecalhoGinfes(TipoWebServiceGinfes.RecepcaoRps).MensagemXml();

            try
            {
                ConsultaLoteWebService(xmlCabecalho);

                return ObterRetornoConsultaLoteRps();
            }
            catch (Exception ex)
            {
                // Failures are wrapped twice, so the final message reads "Ocorreram problemas ao
                // consultar o lote rps. Erro ConsultaLoteWebService: ..." followed by the stack
                // trace.
                throw new ApplicationException(string.Format("Ocorreram problemas ao consultar o lote rps. {0}{1}{2}", ex.Message, Environment.NewLine, ex.StackTrace));
            }
        }

        /// <summary>
        /// The v2.04 path always uses the Producao client class and keeps the call and the parse
        /// inside one try, so a parse failure gets the same wrapper as a network failure.
        /// </summary>
        private RetornoConsultaLoteNFSe ConsultaLoteV204()
        {
            try
            {
                string xmlCabecalho = new CabecalhoGinfes(TipoWebServiceGinfes.RecepcaoRps).MensagemXmlV204();
                // Unlike the v3 path, the TLS protocol is chosen from the emitter's own
                // TipoSistema.
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(_emitente, _emitente.TipoSistema);

                using (MelleVik.Aplicacao.NFSe.GinfesV204.Producao.NfseImplService cliente = new MelleVik.Aplicacao.NFSe.GinfesV204.Producao.NfseImplService())
                {
                    cliente.Url = _urlWebService;
                    // SetarProxy returns null when no proxy is configured, and in that case the
                    // client's default proxy is left alone.
                    IWebProxy proxy = SetarProxy();
                    if (proxy != null) cliente.Proxy = proxy;

                    cliente.ClientCertificates.Add(_certificateX509);

                    _xmlRetornoConsulta = cliente.ConsultarLoteRps(xmlCabecalho, MensagemXmlConsultaLoteV204());
                }

                return ObterRetornoConsultaLoteRpsV204();
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Ocorreram problemas ao consultar lote rps: " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Any ListaMensagemRetorno in the answer decides that the batch failed; without one, the
        /// answer is read as a list of issued notes.
        /// </summary>
        private RetornoConsultaLoteNFSe ObterRetornoConsultaLoteRps()
        {
            RetornoConsultaLoteNFSe retorno = new RetornoConsultaLoteNFSe();
            // Throws when the stored answer is null or not well-formed XML.
            XDocument xdoc = XDocument.Parse(_xmlRetornoConsulta);
            XElement root = xdoc.Root;

            string ns_tipos = "http://www.ginfes.com.br/tipos_v03.xsd";
            if (root != null)
            {
                // The error list is looked up first in the tipos namespace and then without a
                // namespace, because both forms are accepted here.
                XElement xeletListaMessagemRetorno = root.Element(XName.Get("ListaMensagemRetorno", ns_tipos));

                if (xeletListaMessagemRetorno == null)
                {
                    xeletListaMessagemRetorno = root.Element(XName.Get("ListaMensagemRetorno"));
                }

                if (xeletListaMessagemRetorno != null)
                {
                    IEnumerable<XElement> listaMessagemRetorno = xeletListaMessagemRetorno.Elements(XName.Get("MensagemRetorno", ns_tipos));

                    if (listaMessagemRetorno == null)
                        listaMessagemRetorno = xeletListaMessagemRetorno.Elements(XName.Get("MensagemRetorno"));

                    if (listaMessagemRetorno != null)
                    {
                        foreach (var element in listaMessagemRetorno)
                        {
                            // Each MensagemRetorno must carry Codigo and Mensagem in the tipos
                            // namespace; a missing one throws, while Correcao may be absent. Items
                            // accumulate as "codigo mensagem correcao ".
                            string codigo = element.Element(XName.Get("Codigo", ns_tipos)).Value;
                            string mensagem = element.Element(XName.Get("Mensagem", ns_tipos)).Value;
                            string correcao = element.Element(XName.Get("Correcao", ns_tipos))?.Value;
                            retorno.MensagemRetorno += codigo;
                            retorno.MensagemRetorno += " " + mensagem;
                            retorno.MensagemRetorno += " " + correcao + " ";
                        }
                    }

                    // Failure is set as soon as the list element exists, even when it holds no
                    // MensagemRetorno children.
                    retorno.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComErro;
                }
                else
                {
                    // Without an error list, ListaNfse must be present in the response namespace,
                    // or the next line throws a NullReferenceException.
                    XElement xeletListaNfse = root.Element(XName.Get("ListaNfse", "http://www.ginfes.com.br/servico_consultar_lote_rps_resposta_v03.xsd"));
                    IEnumerable<XElement> xelemComparNfse = xeletListaNfse.Elements(XName.Get("CompNfse", "http://www.ginfes.com.br/servico_consultar_lote_rps_resposta_v03.xsd"));

                    foreach (var element in xelemComparNfse)
                    {
                        // Each CompNfse is stored as one unformatted XML string, one entry per
                        // issued note.
                        retorno.XmlNotas.Add(element.ToString(SaveOptions.DisableFormatting));
                    }

                    retorno.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComSucesso;
                    retorno.MensagemRetorno = "Lote Processado com sucesso";
                }
            }
            return retorno;
        }

        /// <summary>
        /// Reads the v2.04 answer, where the Situacao element rather than the presence of an error
        /// list decides the outcome.
        /// </summary>
        private RetornoConsultaLoteNFSe ObterRetornoConsultaLoteRpsV204()
        {
            RetornoConsultaLoteNFSe retorno = new RetornoConsultaLoteNFSe();
            XDocument xdoc = XDocument.Parse(_xmlRetornoConsulta);
            XElement root = xdoc.Root;
            string ns_Consultar_Lote_Rps_Resposta_v2_04 = "http://www.giss.com.br/consultar-lote-rps-resposta-v2_04.xsd";
            string ns_tipos_v_204 = "http://www.giss.com.br/tipos-v2_04.xsd";

            try
            {
                if (root != null)
                {
                    // Situacao is searched in the response namespace, then in the tipos namespace,
                    // then with no namespace; the first non-empty value wins.
                    string tempVal = root.Element(XName.Get("Situacao", ns_Consultar_Lote_Rps_Resposta_v2_04))?.Value;
                    if (string.IsNullOrEmpty(tempVal))
                    {
                        tempVal = root.Element(XName.Get("Situacao", ns_tipos_v_204))?.Value;
                        if (string.IsNullOrEmpty(tempVal))
                            tempVal = root.Element(XName.Get("Situacao"))?.Value;
                    }

                    // If no Situacao is found, tempVal is null and Equals throws. "0" maps to
                    // ProcessadoComErro, and every other text goes to Enum.Parse, which accepts a
                    // member name or a number and throws on unknown names.
                    if (tempVal.Equals("0"))
                        retorno.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComErro;
                    else
                        retorno.Situacao = (RetornoConsultaLoteNFSe.SituacaoLote)Enum.Parse(typeof(RetornoConsultaLoteNFSe.SituacaoLote), tempVal);

                    // Batches not yet received or not yet processed return only a status text,
                    // with no error list read.
                    if (retorno.Situacao == RetornoConsultaLoteNFSe.SituacaoLote.NaoProcessado ||
                        retorno.Situacao == RetornoConsultaLoteNFSe.SituacaoLote.NaoRecebido)
                    {
                        retorno.MensagemRetorno = retorno.Situacao == RetornoConsultaLoteNFSe.SituacaoLote.NaoProcessado
                                                      ? "Lote ainda não processado."
                                                      : "Lote não recebido.";
                        return retorno;
                    }

                    // A situation that matches none of the handled values falls through both
                    // branches below and is returned with its message left unset.
                    if (retorno.Situacao == RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComErro)
                    {
                        XElement xeletListaMessagemRetorno =
                            root.Element(XName.Get("ListaMensagemRetorno", ns_tipos_v_204));
                        XElement xeletListaMessagemRetornoLote =
                            root.Element(XName.Get("ListaMensagemRetornoLote", ns_tipos_v_204));

                        if (xeletListaMessagemRetorno != null)
                        {
                            IEnumerable<XElement> listaMessagemRetorno =
                                xeletListaMessagemRetorno.Elements(XName.Get("MensagemRetorno", ns_tipos_v_204));

                            if (listaMessagemRetorno != null)
                            {
                                foreach (var element in listaMessagemRetorno)
                                {
                                    // Missing parts are tolerated here and become empty text, so
                                    // an item with only Codigo "E10" yields "E10 -  -  ".
                                    var codigo = element.Element(XName.Get("Codigo", ns_tipos_v_204))?.Value;
                                    var mensagem = element.Element(XName.Get("Mensagem", ns_tipos_v_204))?.Value;
                                    var correcao = element.Element(XName.Get("Correcao", ns_tipos_v_204))?.Value;


                                    retorno.MensagemRetorno += codigo + " - " + mensagem + " - " + correcao + " ";
                                }
                            }
                        }

                        // A batch-level message replaces everything gathered from
                        // ListaMensagemRetorno, and only the first MensagemRetorno is used; if it
                        // lacks Mensagem, Value throws.
                        if (xeletListaMessagemRetornoLote != null)
                        {
                            XElement xeletMensagemRetornoLote =
                                xeletListaMessagemRetornoLote.Element(XName.Get("MensagemRetorno",
                                                                                ns_tipos_v_204));

                            if (xeletMensagemRetornoLote != null)
                                retorno.MensagemRetorno =
                                    xeletMensagemRetornoLote.Element(XName.Get("Mensagem", ns_tipos_v_204)).Value;
                        }
                    }

                    if (retorno.Situacao == RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComSucesso)
                    {
                        // ListaNfse is read in the response namespace, while each CompNfse inside
                        // it is read in the tipos namespace.
                        XElement xeletListaNfse = root.Element(XName.Get("ListaNfse", ns_Consultar_Lote_Rps_Resposta_v2_04));

                        if (xeletListaNfse != null)
                        {
                            IEnumerable<XElement> xelemComparNfse = xeletListaNfse.Elements(XName.Get("CompNfse", ns_tipos_v_204));

                            foreach (var element in xelemComparNfse)
                            {
                                retorno.XmlNotas.Add(element.ToString(SaveOptions.DisableFormatting));
                            }
                        }

                        // The success text is set even when ListaNfse is absent and XmlNotas stays
                        // empty.
                        retorno.MensagemRetorno = "Lote Processado com sucesso";
                    }
                }
                else
                {
                    retorno.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComErro;
                    retorno.MensagemRetorno = "Xml de retorno sem elemento raiz";
                }

                return retorno;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reads Protocolo directly under the root in the v3 envio namespace; a missing element
        /// throws a NullReferenceException.
        /// </summary>
        private string RecuperarNumeroReciboGinfes(string xmlConsultaLote)
        {
            XDocument document = XDocument.Parse(xmlConsultaLote);
            XElement root = document.Root;

            string numeroProtocolo =
                root.Element(XName.Get("Protocolo", "http://www.ginfes.com.br/servico_consultar_lote_rps_envio_v03.xsd")).Value;

            return numeroProtocolo;
        }

        /// <summary>
        /// Walks ConsultarNfseRpsEnvio, then IdentificacaoRps, then CodVerificacao in one
        /// namespace. The first two must exist or the walk throws, while a missing CodVerificacao
        /// returns null and yields an empty Protocolo in the v2.04 request.
        /// </summary>
        private string RecuperarNumeroReciboV204(string xmlConsultaLote)
        {
            string ns = "http://www.ixvinia.com.br/HostNFe";

            XDocument document = XDocument.Parse(xmlConsultaLote);
            XElement root = document.Root;

            //como atualmente não recupero o numero do protocolo(Recibo), recupero o codVerificacao
            XElement consultarNfseRpsEnvio = root.Element(XName.Get("ConsultarNfseRpsEnvio", ns));
            XElement identificacaoRps =
                consultarNfseRpsEnvio.Element(XName.Get("IdentificacaoRps", ns));
            XElement codVerificacao =
                identificacaoRps.Element(XName.Get("CodVerificacao", ns));
            return codVerificacao?.Value;
        }
        #endregion

        /// <summary>
        /// Errors from the situation query arrive already wrapped as "Erro na
        /// ConsultaWebServiceStatusLote: ..." and are wrapped once more here with the stack trace.
        /// </summary>
        private RetornoConsultaLoteNFSe ConsultarSituacaoLote()
        {
            string xmlCabecalho = new CabecalhoGinfes(TipoWebServiceGinfes.RecepcaoRps).MensagemXml();
            try
            {
                RetornoConsultaLoteNFSe retorno = ConsultaWebServiceStatusLote(xmlCabecalho);

                return retorno;
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Ocorreram problemas ao consultar o lote rps na Ginfes. " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sends ConsultarSituacaoLoteRpsV3, parses the answer inside the same try, and rewrites
        /// MensagemRetorno into the text ConsultarLote returns for unprocessed batches.
        /// </summary>
        private RetornoConsultaLoteNFSe ConsultaWebServiceStatusLote(string xmlCabecalho)
        {
            try
            {
                string mensagemErro = string.Empty;
                RetornoConsultaLoteNFSe retorno = null;

                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(_emitente, EnumTipoSistema.GINFES);

                if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
                {
                    using (MelleVik.Aplicacao.NFSe.Ginfes.homologacao.ServiceGinfesImplService cliente = new MelleVik.Aplicacao.NFSe.Ginfes.homologacao.ServiceGinfesImplService())
                    {
                        cliente.Url = _urlWebService;

                        if (_configProxy != null && _configProxy.UsaProxy == true)
                        {
                            NetworkCredential credenciais = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                            IWebProxy proxy = _configProxy.UsaPorta == true ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao == true)
                            {
                                if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = credenciais;
                            }

                            cliente.Proxy = proxy;
                        }

                        cliente.ClientCertificates.Add(_certificateX509);

                        // The situation request body is built, validated and signed while this
                        // call is being prepared, so its failures are reported by this method's
                        // catch.
                        _xmlRetornoConsulta = cliente.ConsultarSituacaoLoteRpsV3(xmlCabecalho, MensagemXmlConsultaSituacao());
                    }

                    retorno = ObterRetornoConsultaStatusLoteRps();
                }
                else
                {
                    using (MelleVik.Aplicacao.NFSe.Ginfes.producao.ServiceGinfesImplService cliente = new MelleVik.Aplicacao.NFSe.Ginfes.producao.ServiceGinfesImplService())
                    {
                        cliente.Url = _urlWebService;

                        if (_configProxy != null && _configProxy.UsaProxy == true)
                        {
                            NetworkCredential credenciais = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                            IWebProxy proxy = _configProxy.UsaPorta == true ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao == true)
                            {
                                if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = credenciais;
                            }

                            cliente.Proxy = proxy;
                        }

                        cliente.ClientCertificates.Add(_certificateX509);

                        _xmlRetornoConsulta = cliente.ConsultarSituacaoLoteRpsV3(xmlCabecalho, MensagemXmlConsultaSituacao());
                    }

                    retorno = ObterRetornoConsultaStatusLoteRps();
                }

                // Replaces the parser's text; with Erro it becomes "Situação do Lote:" plus a
                // newline and the error items, otherwise it becomes, for example, "Situação do
                // Lote:" plus a newline and "Numero: 12 - Status: " followed by the enum member
                // name.
                mensagemErro = string.Format("Situação do Lote:{0}{1}", Environment.NewLine, retorno.Erro == true ? retorno.MensagemRetorno : string.Format("Numero: {0} - Status: {1}", retorno.NumeroLote, retorno.Situacao));
                retorno.MensagemRetorno = mensagemErro;

                return retorno;
            }
            catch (Exception ex)
            {
                string excecaoInterna = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(string.Format("Erro na ConsultaWebServiceStatusLote: {0}", excecaoInterna));
            }
        }

        /// <summary>
        /// Reads NumeroLote and Situacao in the situation-response namespace; each is optional, and
        /// an absent Situacao leaves the enum at its default value.
        /// </summary>
        private RetornoConsultaLoteNFSe ObterRetornoConsultaStatusLoteRps()
        {
            RetornoConsultaLoteNFSe retorno = new RetornoConsultaLoteNFSe();
            XDocument document = XDocument.Parse(_xmlRetornoConsulta);
            XElement root = document.Root;

            if (root != null)
            {
                XElement xelemNumLote = root.Element(XName.Get("NumeroLote", "http://www.ginfes.com.br/servico_consultar_situacao_lote_rps_resposta_v03.xsd"));
                XElement xelemSituacaoLote = root.Element(XName.Get("Situacao", "http://www.ginfes.com.br/servico_consultar_situacao_lote_rps_resposta_v03.xsd"));

                if (xelemNumLote != null)
                    retorno.NumeroLote = xelemNumLote.Value;

                // Enum.Parse throws when the text is neither a member name nor a number.
                if (xelemSituacaoLote != null)
                    retorno.Situacao = (RetornoConsultaLoteNFSe.SituacaoLote)Enum.Parse(typeof(RetornoConsultaLoteNFSe.SituacaoLote), xelemSituacaoLote.Value);

                // Here the error list is looked up only without a namespace, unlike in the batch
                // parsers.
                if (root.Element("ListaMensagemRetorno") != null)
                {
                    XElement xeletListaMessagemRetorno = root.Element("ListaMensagemRetorno");
                    IEnumerable<XElement> listaMessagemRetorno = xeletListaMessagemRetorno.Elements(XName.Get("MensagemRetorno", "http://www.ginfes.com.br/tipos_v03.xsd"));

                    if (listaMessagemRetorno != null)
                    {
                        foreach (var element in listaMessagemRetorno)
                        {
                            // Codigo and Mensagem must be present in each item or Value throws;
                            // Correcao may be missing and then adds only spaces.
                            retorno.MensagemRetorno += string.Format("{0}", element.Element(XName.Get("Codigo", "http://www.ginfes.com.br/tipos_v03.xsd")).Value);
                            retorno.MensagemRetorno += string.Format(" {0}", element.Element(XName.Get("Mensagem", "http://www.ginfes.com.br/tipos_v03.xsd")).Value);
                            retorno.MensagemRetorno += string.Format(" {0} ", element.Element(XName.Get("Correcao", "http://www.ginfes.com.br/tipos_v03.xsd"))?.Value);
                        }

                        // Erro is set whenever the error list element exists, including when it
                        // has no items.
                        retorno.Erro = true;
                    }
                }

                else
                {
                    retorno.Erro = false;
                    retorno.MensagemRetorno = string.Format("Situação do Lote: Numero: {0} - Status: {1}", retorno.NumeroLote, retorno.Situacao);
                }
            }

            return retorno;
        }

        /// <summary>
        /// Builds the v3 situation request with the emitter's CNPJ, municipal registration and the
        /// stored receipt, then validates and signs it; the values are inserted as raw text, so
        /// they are expected to contain no XML markup characters.
        /// </summary>
        private string MensagemXmlConsultaSituacao()
        {
            System.Text.StringBuilder msgXml = new System.Text.StringBuilder();
            msgXml.AppendLine("<ConsultarSituacaoLoteRpsEnvio xmlns=\"http://www.ginfes.com.br/servico_consultar_situacao_lote_rps_envio_v03.xsd\" xmlns:tipos=\"http://www.ginfes.com.br/tipos_v03.xsd\">");
            msgXml.AppendLine("<Prestador>");
            msgXml.AppendLine(string.Format("<tipos:Cnpj>{0}</tipos:Cnpj>", _emitente.CNPJ));
            msgXml.AppendLine(string.Format("<tipos:InscricaoMunicipal>{0}</tipos:InscricaoMunicipal>", _emitente.InscricaoMunicipal));
            msgXml.AppendLine("</Prestador>");
            msgXml.AppendLine(string.Format("<Protocolo>{0}</Protocolo>", _numeroRecibo));
            msgXml.AppendLine("</ConsultarSituacaoLoteRpsEnvio>");

            // The schema check runs on the unsigned text, so any failure is reported before
            // signing is attempted; both v3 builders use the same VerConsultaLote check.
            Schema.Ginfes.VerificadorSchemaGinfes verificadorSchemaGinfes = new Schema.Ginfes.VerificadorSchemaGinfes();
            verificadorSchemaGinfes.VerConsultaLote(msgXml.ToString());

            // The tag given to the signer is the root element's local name.
            string tagAAssinar = "ConsultarSituacaoLoteRpsEnvio";

            string mensagemXml = AssinarMensagem(msgXml.ToString(), tagAAssinar);

            return mensagemXml;
        }

        /// <summary>
        /// Identical to the situation request apart from the root element ConsultarLoteRpsEnvio,
        /// its namespace and the signed tag.
        /// </summary>
        private string MensagemXmlConsultaLote()
        {

            StringBuilder msgXml = new StringBuilder();
            msgXml.AppendLine("<ConsultarLoteRpsEnvio xmlns=\"http://www.ginfes.com.br/servico_consultar_lote_rps_envio_v03.xsd\" xmlns:tipos=\"http://www.ginfes.com.br/tipos_v03.xsd\">");
            msgXml.AppendLine("<Prestador>");
            msgXml.AppendLine(string.Format("<tipos:Cnpj>{0}</tipos:Cnpj>", _emitente.CNPJ));
            msgXml.AppendLine(string.Format("<tipos:InscricaoMunicipal>{0}</tipos:InscricaoMunicipal>", _emitente.InscricaoMunicipal));
            msgXml.AppendLine("</Prestador>");
            msgXml.AppendLine(string.Format("<Protocolo>{0}</Protocolo>", _numeroRecibo));
            msgXml.AppendLine("</ConsultarLoteRpsEnvio>");

            Schema.Ginfes.VerificadorSchemaGinfes verificadorSchemaGinfes = new Schema.Ginfes.VerificadorSchemaGinfes();
            verificadorSchemaGinfes.VerConsultaLote(msgXml.ToString());

            string tagAAssinar = "ConsultarLoteRpsEnvio";

            string mensagemXml = AssinarMensagem(msgXml.ToString(), tagAAssinar);

            return mensagemXml;
        }

        /// <summary>
        /// Builds the v2.04 request with ns4 and ns2 prefixes and a CpfCnpj wrapper, trimming
        /// InscricaoMunicipal, which the v3 builders do not do.
        /// </summary>
        private string MensagemXmlConsultaLoteV204()
        {
            string nsConsultarLoteEnvio = @"http://www.giss.com.br/consultar-lote-rps-envio-v2_04.xsd";
            string nsTipos = @"http://www.giss.com.br/tipos-v2_04.xsd";
            StringBuilder msgXml = new StringBuilder();
            msgXml.AppendLine("<ns4:ConsultarLoteRpsEnvio xmlns:ns4=\"" + nsConsultarLoteEnvio + "\" xmlns:ns2=\"" + nsTipos + "\">");
            msgXml.AppendLine("<ns4:Prestador>");
            msgXml.AppendLine("<ns2:CpfCnpj>");
            msgXml.AppendLine("<ns2:Cnpj>" + _emitente.CNPJ + "</ns2:Cnpj>");
            msgXml.AppendLine("</ns2:CpfCnpj>");
            msgXml.AppendLine("<ns2:InscricaoMunicipal>" + _emitente.InscricaoMunicipal.Trim() + "</ns2:InscricaoMunicipal>");
            msgXml.AppendLine("</ns4:Prestador>");
            msgXml.AppendLine("<ns4:Protocolo>" + _numeroRecibo + "</ns4:Protocolo>");
            msgXml.AppendLine("</ns4:ConsultarLoteRpsEnvio>");

            // This path has no schema check, and the signer's output is returned without a result
            // code being examined.
            Schema.AssinadorXMLGinfes assinadorXMLGinfes = new Schema.AssinadorXMLGinfes(_certificateX509, msgXml.ToString());
            string mensagemXml = assinadorXMLGinfes.AssinarXmlGissOnLineV204("ConsultarLoteRpsEnvio", string.Empty, nsConsultarLoteEnvio);

            return mensagemXml;
        }

        /// <summary>
        /// AssinarRpsGinfes returns 0 on success and leaves the signed text in XMLStringAssinado;
        /// any other code throws.
        /// </summary>
        private string AssinarMensagem(string mensagemXml, string tagAAssinar)
        {
            Schema.AssinadorXMLGinfes assinadorXMLGinfes = new Schema.AssinadorXMLGinfes(_certificateX509, mensagemXml);

            int res = assinadorXMLGinfes.AssinarRpsGinfes(tagAAssinar, string.Empty);
            if (res != 0)
            {
                const string erro = "Ocorreram problemas ao assinar o xml, {0} {1}";

                string erroinfratura;

                // Codes 1 and 2 add a certificate hint, so code 2 yields "Ocorreram problemas ao
                // assinar o xml, problemas no certificado digital ou de acesso ao mesmo: " plus
                // MensagemResultado; other codes give only MensagemResultado after the comma.
                switch (res)
                {
                    case 1:
                    case 2:
                        erroinfratura = "problemas no certificado digital ou de acesso ao mesmo:";
                        break;
                    default:
                        erroinfratura = string.Empty;
                        break;
                }
                throw new ApplicationException(string.Format(erro, erroinfratura, assinadorXMLGinfes.MensagemResultado));
            }
            return assinadorXMLGinfes.XMLStringAssinado;
        }

        /// <summary>
        /// Uses the same proxy rules as the inline v3 blocks but returns the proxy instead of
        /// assigning it, giving null when no proxy is configured.
        /// </summary>
        private IWebProxy SetarProxy()
        {
            IWebProxy proxy = null;

            if (_configProxy != null && _configProxy.UsaProxy == true)
            {
                NetworkCredential credenciais = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                proxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);

                if (_configProxy.RequerAutenticacao == true)
                {
                    if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                        proxy.Credentials = credenciais;
                }
            }

            return proxy;
        }
    }
}
