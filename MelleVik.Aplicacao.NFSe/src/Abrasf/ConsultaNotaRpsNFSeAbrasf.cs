/*
 * Looks up, in a municipal NFS-e web service, the note issued for an RPS and turns the reply into
 * a RetornoConsultaNFSe. ConsultarNFseRps builds its own request from a number and series.
 * ConsultarNFseRpsXml sends request XML that ConverteXmlConsultaNFSePorRps or
 * MontaXmlConsultaRpsSimpliss produced earlier. In both paths the emitter's TipoSistema and
 * VersaoNfse choose the service proxy, its header and the reader for the reply, and _tipoAmbiente
 * chooses between the homologation and production proxy classes. Each sending method stores the
 * raw reply in _xmlRetornoConsulta, and the matching Obter* reader parses that field, so on one
 * instance a send must always come before its reader.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using MelleVik.Aplicacao.NFSe.AbrasfJoseense.Homologacao;
using MelleVik.Aplicacao.NFSe.AbrasfV202.homologacao;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.Schema;
using MelleVik.Aplicacao.NFSe.WebServiceIssNet.homologacao;
using MelleVik.Aplicacao.NFSe.WSSimpliss;
using MelleVik.Aplicacao.NFSe.WSUberabaHomologacao;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;

namespace MelleVik.Aplicacao.NFSe.Abrasf
{
    /// <summary>
    /// One instance holds one emitter's connection settings and serves four interfaces. The
    /// interface setters (SetarDadosAcesso, SetarCodigoIbgePrestador) add state on top of what the
    /// constructor stores.
    /// </summary>
    public class ConsultaNotaRpsNFSeAbrasf :
        IConsultaNotaRpsNFSe, IConverteXmlNFSePadrao, IConsultaLoteRpsWebIssUberaba,
        IConsultaNfseRpsSimpliss
    {
        #region Membros

        /// <summary>
        /// Assigned to the Url of every proxy and passed to CallAbrasfV204, so it replaces whatever
        /// default endpoint the generated proxy classes carry.
        /// </summary>
        private readonly string _urlWebService;
        /// <summary>
        /// Added to ClientCertificates of the SOAP proxies for client authentication, passed to
        /// CallAbrasfV204, and used by AssinadorXMLAbrasf to sign the V204 request.
        /// </summary>
        private readonly X509Certificate2 _certificateX509;
        /// <summary>
        /// Compared against (int)TipoAmbiente.Homologacao in every send method; any other value,
        /// not just a production code, selects the production proxy classes.
        /// </summary>
        private readonly int _tipoAmbiente;
        /// <summary>
        /// Its TipoSistema and VersaoNfse drive every dispatch in this class, and its CNPJ and
        /// InscricaoMunicipal fill the Prestador block of each generated request.
        /// </summary>
        private readonly Emitente _emitente;
        /// <summary>
        /// May be null; a proxy is built only when it is non-null and UsaProxy is true, otherwise
        /// the web service call uses the default network settings.
        /// </summary>
        private readonly ConfiguracaoProxy _configProxy;
        /// <summary>
        /// Buffer shared between the sending methods and the Obter* readers. Each send overwrites
        /// it, so two queries on one instance must not overlap, or the reader may parse the other
        /// query's reply.
        /// </summary>
        private string _xmlRetornoConsulta;
        private string _codIbgePrestador = string.Empty;
        /// <summary>
        /// _usuario and _senha stay null until SetarDadosAcesso runs. On the SmarAPDESM path they
        /// go into the ddDuasStrings header, so that setter has to be called before
        /// ConsultarNFseRpsXml.
        /// </summary>
        private string _usuario;
        private string _senha;

        #endregion

        #region Construtores

        /// <summary>
        /// Only stores the arguments. Nothing is validated or contacted here, so a null emitter or
        /// URL shows up only when a query runs.
        /// </summary>
        public ConsultaNotaRpsNFSeAbrasf(Emitente emitente, int tipoAmbiente, string urlWebService,
            X509Certificate2 certificateX509, ConfiguracaoProxy configProxy)
        {
            this._emitente = emitente;
            this._tipoAmbiente = tipoAmbiente;
            this._urlWebService = urlWebService;
            this._certificateX509 = certificateX509;
            this._configProxy = configProxy;
        }

        #endregion

        #region Métodos

        #region Métodos para criar consulta por RPs

        /// <summary>
        /// Builds the request itself from the number and series. Jose systems take the typed
        /// DSF/Ginfes proxies. Every other system gets a plain ABRASF request that is sent through
        /// ConsultaNFseRpsWebService and read by ObterRetornoConsulta.
        /// </summary>
        public RetornoConsultaNFSe ConsultarNFseRps(int numeroRps, string serie)
        {
            try
            {
                // This V204 header is what accompanies GerarXMLConsultaRPS's message on the
                // non-Jose path.
                var mensagemCabecalho = new CabecalhoAbrasf(TipoWebServiceAbrasf.ConsultaRps).MensagemXmlV204();

                // Returns at once: the Jose route builds typed request objects and reads typed
                // responses, so it never touches _xmlRetornoConsulta.
                if (this._emitente.TipoSistema == EnumTipoSistema.Jose)
                    return this.ConsultaNfseRpsDSFGinfes(numeroRps, serie);

                // Montar a mensagem XML com o lote de xml
                var mensagemXML = GerarXMLConsultaRPS(numeroRps, serie);

                // Executar o webservice com o cabeçalho e a mensagemXML montada
                ConsultaNFseRpsWebService(mensagemCabecalho, mensagemXML);

                // Retornar o resultado
                return ObterRetornoConsulta();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends XML that was already built for the target system. Example: Guaruja with Versao_4
        /// goes to ConsultaDpsEnvio and ObterRetornoConsultaDpsIssNet. UberlandiaMG with a version
        /// above zero goes to the V202 service. SmarAPDESM goes to Simpliss. Any system without a
        /// branch raises NotImplementedException.
        /// </summary>
        public RetornoConsultaNFSe ConsultarNFseRpsXml(string xmlConsulta)
        {
            try
            {
                string cabecalho = string.Empty;

                // Guaruja has three variants, chosen by VersaoNfse; each uses its own sender and
                // its own reader, because the reply namespaces differ.
                if (this._emitente.TipoSistema == EnumTipoSistema.Guaruja)
                {
                    // The Versao203 enum value routes to the V204 sender and reader, which use the
                    // plain ABRASF namespace.
                    if (this._emitente.VersaoNfse == VersaoSchemaNfse.Versao203)
                    {
                        this.ConsultarNFseRpsIssNetV204(xmlConsulta);
                        return this.ObterRetornoConsultaIssNetV204();
                    }

                    // Versao_4 uses the national DPS layout, whose replies come back in a
                    // different namespace and list cancellations as events.
                    if (this._emitente.VersaoNfse == VersaoSchemaNfse.Versao_4)
                    {
                        this.ConsultaDpsEnvio(xmlConsulta);
                        return ObterRetornoConsultaDpsIssNet();
                    }

                    // Every other Guaruja version uses the v201 header together with
                    // ConsultaNFseRpsWebService.
                    cabecalho = new CabecalhoAbrasf(TipoWebServiceAbrasf.ConsultaRps).MensagemXmlIssNet();

                    this.ConsultaNFseRpsWebService(cabecalho, xmlConsulta);

                    return this.ObterRetornoConsultaIssNet();
                }

                // Both UberlandiaMG variants share ObterRetornoConsultaWebIssUberaba, which
                // chooses its namespace with the same version test as the one below.
                if (this._emitente.TipoSistema == EnumTipoSistema.UberlandiaMG)
                {
                    // Casting the enum to int treats any value whose underlying number is above
                    // zero as the newer layout; only the enum member at zero falls through to the
                    // older service.
                    if ((int)this._emitente.VersaoNfse > 0)
                    {
                        // The numeric version is passed to MensagemXml so that the header states
                        // the same version the request uses.
                        cabecalho = new CabecalhoAbrasf(TipoWebServiceAbrasf.ConsultaRps).MensagemXml((int)this._emitente.VersaoNfse);

                        this.ConsultarNFSeRpsWebIssV202(cabecalho, xmlConsulta);

                        return this.ObterRetornoConsultaWebIssUberaba();
                    }

                    // Header without a version argument, sent to the older NfseServices proxy.
                    cabecalho = new CabecalhoAbrasf(TipoWebServiceAbrasf.ConsultaRps).MensagemXml();

                    this.ConsultaNFSeRpsWebIssUberaba(cabecalho, xmlConsulta);

                    return this.ObterRetornoConsultaWebIssUberaba();

                }
                
                // The Simpliss route needs _usuario and _senha from SetarDadosAcesso, because its
                // service takes them as a header object and not as XML.
                if (this._emitente.TipoSistema == EnumTipoSistema.SmarAPDESM)
                {
                    this.ConsultarNFSeRpsSimpliss(xmlConsulta);

                    return this.ObterRetornoConsultaSimpliss();
                }

                // The message names the unsupported system, for example any TipoSistema not tested
                // above, through the enum's ToString.
                throw new NotImplementedException(
                    "Consulta NFSe Por RPS para o Sistema " + this._emitente.TipoSistema.ToString() + " não implementada");
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        ///     Consulta as NFSe a partir do número do RPS no WebService DSF/Ginfes.
        /// </summary>
        /// <returns>
        ///     Retorna o resultado da consulta
        /// </returns> 
        /// <param name="numeroRps">Número da RPS</param>
        /// <param name="serie">Número da Série</param>
        private RetornoConsultaNFSe ConsultaNfseRpsDSFGinfes(int numeroRps, string serie)
        {
            // Every failure here, including SOAP faults and proxy setup errors, is turned into an
            // ApplicationException whose text comes from TratarMensagensErro.TratarExcecoes.
            try
            {
                // Gerar o xml de consulta
                if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
                {
                    // Homologation and production use separate generated types with the same
                    // names, so each environment builds its own request object.
                    var consultaRps = GerarConsultaRpsDSFGinfesH(numeroRps, serie);

                    using (var ws = new NotaFiscalSoap())
                    {
                        ws.Url = _urlWebService;

                        // With UsaPorta the proxy is built from address and port. Otherwise
                        // WebProxy(address, true) is used, where true bypasses the proxy for local
                        // addresses. Endereco is trimmed, so an address with stray spaces still
                        // parses.
                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var credentials = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            var proxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                            {
                                // Credentials are attached only when RequerAutenticacao is set and
                                // Usuario holds a non-blank value: a user of "  " trims to length
                                // 0 and the proxy goes without credentials.
                                if (!string.IsNullOrEmpty(this._configProxy.Usuario) && this._configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = credentials;
                            }

                            ws.Proxy = proxy;
                        }

                        // The client certificate is added before the call so that the TLS
                        // handshake can present it.
                        ws.ClientCertificates.Add(_certificateX509);

                        // The typed call returns the deserialized response object;
                        // ObterRetornoDSFGinfesH reads it directly, not from _xmlRetornoConsulta.
                        var consulta = ws.ConsultarNfsePorRps(consultaRps);

                        return this.ObterRetornoDSFGinfesH(consulta);
                    }
                }
                else
                {
                    // Production counterpart, built by GerarConsultaRpDSFGinfesP into the
                    // production namespace's types.
                    var consultaRps = GerarConsultaRpDSFGinfesP(numeroRps, serie);

                    // Fully qualified because the using directives import the homologation
                    // NotaFiscalSoap under the same short name.
                    using (var ws = new MelleVik.Aplicacao.NFSe.AbrasfJoseense.Producao.NotaFiscalSoap())
                    {
                        ws.Url = _urlWebService;

                        if (this._configProxy != null && this._configProxy.UsaProxy)
                        {
                            var credentials = new NetworkCredential(this._configProxy.Usuario, this._configProxy.Senha);
                            var proxy = this._configProxy.UsaPorta ? new WebProxy(this._configProxy.Endereco.Trim(), this._configProxy.PortaProxy) : new WebProxy(this._configProxy.Endereco.Trim(), true);

                            if (this._configProxy.RequerAutenticacao)
                            {
                                if (!string.IsNullOrEmpty(this._configProxy.Usuario) && this._configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = credentials;
                            }

                            ws.Proxy = proxy;
                        }

                        ws.ClientCertificates.Add(this._certificateX509);

                        var consulta = ws.ConsultarNfsePorRps(consultaRps);

                        return this.ObterRetornoDSFGinfesP(consulta);
                    }
                }
            }
            catch (Exception e)
            {
                var errRps = TratarMensagensErro.TratarExcecoes(e);
                // Wrapping keeps the caller's exception type uniform: callers of ConsultarNFseRps
                // see ApplicationException for any network or service error on this route.
                throw new ApplicationException(errRps);
            }
        }

        #endregion

        #region Métodos para Consulta por XML

        /// <summary>
        ///     Executa a consulta de um ou mais RPS, conforme o XML passado por parametro
        /// </summary>
        /// <param name="xmlCabecalho">Xml cabecalho de consulta</param>
        /// <param name="xmlConsulta">XML de consulta</param>
        private void ConsultaNFseRpsWebService(string xmlCabecalho, string xmlConsulta)
        {
            try
            {
                // ServicePointManager.SecurityProtocol is process-wide, so this choice also
                // applies to any other request the process makes afterwards.
                ServicePointManager.SecurityProtocol =
                    new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.Guaruja);

                // The homologation Servicos class comes from the imported
                // WebServiceIssNet.homologacao namespace; production uses the class of the same
                // name in WebServiceIssNet.Producao.
                if (this._tipoAmbiente == (int)TipoAmbiente.Homologacao)
                {
                    using (var ws = new Servicos())
                    {
                        ws.Url = this._urlWebService;

                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var credentials = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            var proxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                            {
                                if (!string.IsNullOrEmpty(this._configProxy.Usuario) && this._configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = credentials;
                            }

                            ws.Proxy = proxy;
                        }

                        ws.ClientCertificates.Add(_certificateX509);

                        // This service takes only the request XML; xmlCabecalho is not sent. The
                        // raw reply string is kept for the reader the caller picks.
                        _xmlRetornoConsulta = ws.ConsultaNFSePorRPS(xmlConsulta);
                    }
                }
                else
                {
                    using (var ws = new MelleVik.Aplicacao.NFSe.WebServiceIssNet.Producao.Servicos())
                    {
                        ws.Url = this._urlWebService;

                        if (this._configProxy != null && this._configProxy.UsaProxy)
                        {
                            var credentials = new NetworkCredential(this._configProxy.Usuario, this._configProxy.Senha);
                            var proxy = this._configProxy.UsaPorta ? new WebProxy(this._configProxy.Endereco.Trim(), this._configProxy.PortaProxy) : new WebProxy(this._configProxy.Endereco.Trim(), true);

                            if (this._configProxy.RequerAutenticacao)
                            {
                                if (!string.IsNullOrEmpty(this._configProxy.Usuario) && this._configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = credentials;
                            }

                            ws.Proxy = proxy;
                        }

                        ws.ClientCertificates.Add(this._certificateX509);

                        // Same storage as the homologation branch, so the reader cannot tell which
                        // environment produced the reply.
                        this._xmlRetornoConsulta = ws.ConsultaNFSePorRPS(xmlConsulta);
                    }
                }
            }
            catch (Exception e)
            {
                var errRps = TratarMensagensErro.TratarExcecoes(e);
                throw new ApplicationException(errRps);
            }
        }

        /// <summary>
        /// Sends header and body as two separate string arguments to the V202 NfseWSService; the
        /// caller builds the header with MensagemXml and the emitter's version number.
        /// </summary>
        private void ConsultarNFSeRpsWebIssV202(string cabecalho, string xmlConsulta)
        {
            try
            {
                // The ternary passes UberlandiaMG when the emitter is of that system and Generico
                // otherwise; from the shown caller the first case applies.
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, this._emitente.TipoSistema == EnumTipoSistema.UberlandiaMG ? EnumTipoSistema.UberlandiaMG : EnumTipoSistema.Generico);

                if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
                {
                    using (var ws = new NfseWSService())
                    {
                        ws.Url = this._urlWebService;

                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var credentials = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            var proxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                            {
                                if (!string.IsNullOrEmpty(this._configProxy.Usuario) && this._configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = credentials;
                            }

                            ws.Proxy = proxy;
                        }

                        ws.ClientCertificates.Add(_certificateX509);

                        // The reply is stored for ObterRetornoConsultaWebIssUberaba, which picks
                        // the .xsd namespace because this route runs only for versions above zero.
                        _xmlRetornoConsulta = ws.ConsultarNfsePorRps(cabecalho, xmlConsulta);
                    }
                }
                else
                {
                    using (var ws = new MelleVik.Aplicacao.NFSe.Abrasfv202.producao.NfseWSService())
                    {
                        ws.Url = this._urlWebService;

                        if (this._configProxy != null && this._configProxy.UsaProxy)
                        {
                            var credentials = new NetworkCredential(this._configProxy.Usuario, this._configProxy.Senha);
                            var proxy = this._configProxy.UsaPorta ? new WebProxy(this._configProxy.Endereco.Trim(), this._configProxy.PortaProxy) : new WebProxy(this._configProxy.Endereco.Trim(), true);

                            if (this._configProxy.RequerAutenticacao)
                            {
                                if (!string.IsNullOrEmpty(this._configProxy.Usuario) && this._configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = credentials;
                            }

                            ws.Proxy = proxy;
                        }

                        ws.ClientCertificates.Add(this._certificateX509);

                        this._xmlRetornoConsulta = ws.ConsultarNfsePorRps(cabecalho, xmlConsulta);
                    }
                }
            }
            catch (Exception e)
            {
                var errRps = TratarMensagensErro.TratarExcecoes(e);
                throw new ApplicationException(errRps);
            }
        }

        /// <summary>
        /// Older UberlandiaMG route: the same header-plus-body call shape on the NfseServices
        /// proxies, with the reply read in the namespace without the .xsd suffix.
        /// </summary>
        private void ConsultaNFSeRpsWebIssUberaba(string xmlCabecalho, string xmlConsulta)
        {
            try
            {
                // Unlike the other senders, this one passes the emitter itself to
                // DefinirProtocoloSegurancaNFSe, so the protocol may depend on emitter data.
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(this._emitente, EnumTipoSistema.UberlandiaMG);

                if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
                {
                    using (var ws = new NfseServices())
                    {
                        ws.Url = this._urlWebService;

                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var credentials = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            var proxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                            {
                                if (!string.IsNullOrEmpty(this._configProxy.Usuario) && this._configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = credentials;
                            }

                            ws.Proxy = proxy;
                        }

                        ws.ClientCertificates.Add(_certificateX509);

                        // Stored raw; parsing happens in ObterRetornoConsultaWebIssUberaba.
                        _xmlRetornoConsulta = ws.ConsultarNfsePorRps(xmlCabecalho, xmlConsulta);
                    }
                }
                else
                {
                    using (var ws = new MelleVik.Aplicacao.NFSe.WSUberabaProducao.NfseServices())
                    {
                        ws.Url = this._urlWebService;

                        if (this._configProxy != null && this._configProxy.UsaProxy)
                        {
                            var credentials = new NetworkCredential(this._configProxy.Usuario, this._configProxy.Senha);
                            var proxy = this._configProxy.UsaPorta ? new WebProxy(this._configProxy.Endereco.Trim(), this._configProxy.PortaProxy) : new WebProxy(this._configProxy.Endereco.Trim(), true);

                            if (this._configProxy.RequerAutenticacao)
                            {
                                if (!string.IsNullOrEmpty(this._configProxy.Usuario) && this._configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = credentials;
                            }

                            ws.Proxy = proxy;
                        }

                        ws.ClientCertificates.Add(this._certificateX509);

                        this._xmlRetornoConsulta = ws.ConsultarNfsePorRps(xmlCabecalho, xmlConsulta);
                    }
                }
            }
            catch (Exception e)
            {
                var errRps = TratarMensagensErro.TratarExcecoes(e);
                throw new ApplicationException(errRps);
            }
        }

        /// <summary>
        /// Consulta NFSe por Rps (ABRASF) na ISSNET para Artigo 32  (versao V204)
        /// </summary>
        /// <param name="xmlConsulta">Xml de consulta</param>
        private void ConsultarNFseRpsIssNetV204(string xmlConsulta)
        {
            try
            {
                ServicePointManager.SecurityProtocol =
                    new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.Guaruja);

                // CallAbrasfV204 takes the operation name as a string, here ConsultarNfsePorRps,
                // together with URL and certificate; the final argument is passed as null.
                this._xmlRetornoConsulta = CallAbrasfV204.CallWebService(xmlConsulta, "ConsultarNfsePorRps",
                    this._urlWebService, this._certificateX509, null);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Consulta DPS por RPS (ABRASF) na ISSNET (padrão Nacional) para Artigo 52
        /// </summary>
        /// <param name="xmlConsulta">xml de consulta</param>
        private void ConsultaDpsEnvio(string xmlConsulta)
        {
            try
            {
                // The header is built from CabecalhoAbrasf's national v101 message and goes with
                // the body as a separate argument.
                string cabecalho = new CabecalhoAbrasf(TipoWebServiceAbrasf.RecepcaoRps).MensagemXmlIssNetNacionalV101();
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.Guaruja);

                // Operation ConsultarNfseDps; the reply uses the national namespace, which only
                // ObterRetornoConsultaDpsIssNet reads.
                this._xmlRetornoConsulta = CallAbrasfV204.CallWebServiceNacional101(xmlConsulta, "ConsultarNfseDps", this._urlWebService, cabecalho, this._certificateX509, null);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region Métodos para Ler Retorno

        /// <summary>
        ///     Lê o XML de retorno da consulta e retorna o resultado da consulta
        /// </summary>
        private RetornoConsultaNFSe ObterRetornoConsulta()
        {
            // Reader for ConsultarNFseRps's reply. XDocument.Parse throws if _xmlRetornoConsulta
            // is null or not well-formed, so it must run after a successful send.
            var _mensagemRetorno = new RetornoConsultaNFSe();

            var xNotas = XDocument.Parse(_xmlRetornoConsulta);
            var root = xNotas.Root;

            if (root != null)
            {
                // An error list at the root means rejection. Without it the reply must hold
                // CompNfse, because notaFiscal is then used without a null check.
                if (root.Element(XName.Get("ListaMensagemRetorno", "http://www.abrasf.org.br/nfse.xsd")) != null)
                {
                    var lstMsgRetorno =
                        root.Element(XName.Get("ListaMensagemRetorno", "http://www.abrasf.org.br/nfse.xsd"));

                    var msgRetorno = lstMsgRetorno.Elements(XName.Get("MensagemRetorno", "http://www.abrasf.org.br/nfse.xsd"));

                    if (msgRetorno != null)
                    {
                        foreach (var element in msgRetorno)
                        {
                            // Each MensagemRetorno must carry Codigo and Mensagem, or .Value
                            // throws; Correcao may be absent. One entry gives "Código: E1 -
                            // Mensagem: X - Correção: Y ".
                            _mensagemRetorno.MensagemRetorno +=
                                $"Código: {element.Element(XName.Get("Codigo", "http://www.abrasf.org.br/nfse.xsd")).Value} - ";
                            _mensagemRetorno.MensagemRetorno +=
                                $"Mensagem: {element.Element(XName.Get("Mensagem", "http://www.abrasf.org.br/nfse.xsd")).Value} - ";
                            _mensagemRetorno.MensagemRetorno +=
                                $"Correção: {element.Element(XName.Get("Correcao", "http://www.abrasf.org.br/nfse.xsd"))?.Value} ";
                        }

                        // Erro becomes true even when the list has no MensagemRetorno children,
                        // and MensagemRetorno then keeps its initial value.
                        _mensagemRetorno.Erro = true;
                    }
                }
                else
                {
                    var notaFiscal = root.Element(XName.Get("CompNfse", "http://www.abrasf.org.br/nfse.xsd"));

                    // DisableFormatting writes the note on a single line, with no indentation
                    // added.
                    _mensagemRetorno.XmlNotas = notaFiscal.ToString(SaveOptions.DisableFormatting);
                    _mensagemRetorno.Erro = false;
                    // A CompNfse carrying NfseCancelamento is a cancelled note.
                    _mensagemRetorno.NotaCancelada = notaFiscal.Element(XName.Get("NfseCancelamento", "http://www.abrasf.org.br/nfse.xsd")) != null;
                    // The text depends only on whether NfseCancelamento was found under CompNfse.
                    _mensagemRetorno.MensagemRetorno = _mensagemRetorno.NotaCancelada ? "Nota Fiscal Cancelada" : "A Nota Fiscal Autorizada";
                }
            }

            return _mensagemRetorno;
        }

        /// <summary>
        /// Reads the typed production response. Error messages are joined with no separator between
        /// entries: two messages give "Código: E1 Mensagem: A Correção: XCódigo: E2 ...".
        /// </summary>
        private RetornoConsultaNFSe ObterRetornoDSFGinfesP(
            MelleVik.Aplicacao.NFSe.AbrasfJoseense.Producao.ConsultarNfsePorRpsResponseConsultarNfseRpsResposta retorno)
        {
            var _retorno = new RetornoConsultaNFSe();

            if (retorno.ListaMensagemRetorno != null && retorno.ListaMensagemRetorno.Length > 0)
            {
                foreach (var msg in retorno.ListaMensagemRetorno)
                {
                    _retorno.MensagemRetorno += "Código: " + msg.Codigo + " ";
                    _retorno.MensagemRetorno += "Mensagem: " + msg.Mensagem + " ";
                    _retorno.MensagemRetorno += "Correção: " + msg.Correcao;
                }

                _retorno.Erro = true;
            }
            else
            {
                // With no errors, the typed response is serialized back to XML so that CompNfse
                // can be pulled out as text for XmlNotas.
                var serializer = new XmlSerializer(typeof(MelleVik.Aplicacao.NFSe.AbrasfJoseense.Producao.ConsultarNfsePorRpsResponseConsultarNfseRpsResposta));
                var strWriter = new StringWriter();
                serializer.Serialize(strWriter, retorno);

                var xNotas = XDocument.Parse(strWriter.ToString());

                strWriter.Close();

                var root = xNotas.Root;

                // The CompNfse namespace here differs from the one ObterRetornoConsulta uses, so
                // the serialized type must emit this exact namespace, or notaFiscal is null and
                // ToString throws.
                var notaFiscal = root.Element(XName.Get("CompNfse", "http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd"));

                _retorno.XmlNotas = notaFiscal.ToString(SaveOptions.DisableFormatting);
                _retorno.Erro = false;
                // This route does not check for cancellation; NotaCancelada keeps its initial
                // value.
                _retorno.MensagemRetorno = "Nota Fiscal Autorizada";
            }

            return _retorno;
        }

        /// <summary>
        /// Homologation twin of ObterRetornoDSFGinfesP, built on the homologation response type.
        /// </summary>
        private RetornoConsultaNFSe ObterRetornoDSFGinfesH(
            MelleVik.Aplicacao.NFSe.AbrasfJoseense.Homologacao.ConsultarNfsePorRpsResponseConsultarNfseRpsResposta retorno)
        {
            var _retorno = new RetornoConsultaNFSe();

            if (retorno.ListaMensagemRetorno != null && retorno.ListaMensagemRetorno.Length > 0)
            {
                foreach (var msg in retorno.ListaMensagemRetorno)
                {
                    _retorno.MensagemRetorno += "Código: " + msg.Codigo + " ";
                    _retorno.MensagemRetorno += "Mensagem: " + msg.Mensagem + " ";
                    _retorno.MensagemRetorno += "Correção: " + msg.Correcao;
                }

                _retorno.Erro = true;
            }
            else
            {
                var serializer = new XmlSerializer(typeof(MelleVik.Aplicacao.NFSe.AbrasfJoseense.Homologacao.ConsultarNfsePorRpsResponseConsultarNfseRpsResposta));
                var strWriter = new StringWriter();
                serializer.Serialize(strWriter, retorno);

                var xNotas = XDocument.Parse(strWriter.ToString());

                strWriter.Close();

                var root = xNotas.Root;

                // Same namespace and the same requirement as production: a response with no
                // CompNfse in it fails at ToString.
                var notaFiscal = root.Element(XName.Get("CompNfse", "http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd"));

                _retorno.XmlNotas = notaFiscal.ToString(SaveOptions.DisableFormatting);
                _retorno.Erro = false;
                _retorno.MensagemRetorno = "Nota Fiscal Autorizada";
            }

            return _retorno;
        }

        /// <summary>
        /// Obtém o resultado da consulta V201 na ISSNET
        /// </summary>
        private RetornoConsultaNFSe ObterRetornoConsultaIssNet()
        {
            // v201 replies spread their elements over two namespaces: the response schema and the
            // shared complex-types schema.
            var nsTipoComplexo = "http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd";
            var nsRetorno = "http://www.issnetonline.com.br/webserviceabrasf/vsd/servico_consultar_nfse_rps_resposta.xsd";

            var _retorno = new RetornoConsultaNFSe();
            var xNotas = XDocument.Parse(this._xmlRetornoConsulta);
            var root = xNotas.Root;
            if (root != null)
            {
                // Only the first ListaMensagemRetorno under the root is read.
                var _listaMsgRetorno = root.Element(XName.Get("ListaMensagemRetorno", nsRetorno));
                
                if (_listaMsgRetorno != null)
                {
                    var _msgRetorno = _listaMsgRetorno.Elements(XName.Get("MensagemRetorno", nsRetorno));

                    var _codigo = string.Empty;
                    var _mensagem = string.Empty;
                    var _correcao = string.Empty;

                    if (_msgRetorno != null)
                    {
                        foreach (var element in _msgRetorno)
                        {
                            // Each field is tried in three places: complex-types namespace,
                            // response namespace, then no namespace. An empty value also moves on
                            // to the next place. Example: an unqualified <Codigo>E4</Codigo> is
                            // found only by the third lookup.
                            _codigo = element.Element(XName.Get("Codigo", nsTipoComplexo))?.Value;
                            if (string.IsNullOrEmpty(_codigo))
                            {
                                _codigo = element.Element(XName.Get("Codigo", nsRetorno))?.Value;
                                if (string.IsNullOrEmpty(_codigo))
                                    _codigo = element.Element(XName.Get("Codigo"))?.Value;
                            }

                            _mensagem = element.Element(XName.Get("Mensagem", nsTipoComplexo))?.Value;
                            if (string.IsNullOrEmpty(_mensagem))
                            {
                                _mensagem = element.Element(XName.Get("Mensagem", nsRetorno))?.Value;
                                if (string.IsNullOrEmpty(_mensagem))
                                    _mensagem = element.Element(XName.Get("Mensagem"))?.Value;
                            }

                            _correcao = element.Element(XName.Get("Correcao", nsTipoComplexo))?.Value;
                            if (string.IsNullOrEmpty(_correcao))
                            {
                                _correcao = element.Element(XName.Get("Correcao", nsRetorno))?.Value;
                                if (string.IsNullOrEmpty(_correcao))
                                    _correcao = element.Element(XName.Get("Correcao"))?.Value;
                            }

                            // Fields found nowhere are null and concatenate as empty text, giving
                            // "Código:  - Mensagem: ...".
                            _retorno.MensagemRetorno += "Código: " + _codigo + " - ";
                            _retorno.MensagemRetorno += "Mensagem: " + _mensagem + " - ";
                            _retorno.MensagemRetorno += "Correção: " + _correcao + " ";
                        }

                        // As in the other readers, Erro is true whenever the list element exists,
                        // even if it has no messages.
                        _retorno.Erro = true;
                    }
                }
                else
                {
                    // CompNfse is looked up only in the response namespace.
                    System.Xml.Linq.XElement xCompNfse =
                        root.Element(System.Xml.Linq.XName.Get("CompNfse", nsRetorno));

                    if (xCompNfse != null)
                    {
                        System.Xml.Linq.XElement xNfseCancelamento =
                            xCompNfse.Element(System.Xml.Linq.XName.Get("NfseCancelamento", nsRetorno));

                        // The cancellation marker is accepted either in the response namespace or
                        // without a namespace.
                        if (xNfseCancelamento == null)
                        {
                            xNfseCancelamento =
                                xCompNfse.Element(System.Xml.Linq.XName.Get("NfseCancelamento"));
                        }

                        if (xNfseCancelamento != null)
                            _retorno.NotaCancelada = true;
                    }

                    // Runs even when xCompNfse is null, so a reply with neither an error list nor
                    // CompNfse throws here.
                    _retorno.XmlNotas = xCompNfse.ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
                    _retorno.Erro = false;
                    if (_retorno.NotaCancelada)
                        _retorno.MensagemRetorno = "Nota Fiscal Cancelada";
                    else
                        _retorno.MensagemRetorno = "A Nota Fiscal Autorizada";
                }
            }

            return _retorno;
        }

        /// <summary>
        /// Obtém o resultado da consulta V204 da ISSNET
        /// </summary>
        private RetornoConsultaNFSe ObterRetornoConsultaIssNetV204()
        {
            // V204 replies use the plain ABRASF namespace for every element, so a single lookup
            // per field is enough.
            var nsRetorno = "http://www.abrasf.org.br/nfse.xsd";
            var _retorno = new RetornoConsultaNFSe();
            var xNotas = XDocument.Parse(this._xmlRetornoConsulta);
            var root = xNotas.Root;
            if (root != null)
            {
                var listaMsgRetorno = root.Element(XName.Get("ListaMensagemRetorno", nsRetorno));

                if (listaMsgRetorno != null)
                {
                    // Unlike the v201 reader, this collects MensagemRetorno from every
                    // ListaMensagemRetorno at the root, through the Extensions.Elements overload
                    // for a sequence of containers.
                    var xListaMensagemRetorno = root.Elements(XName.Get("ListaMensagemRetorno", nsRetorno));
                    var xMensagemRetorno = Extensions.Elements(xListaMensagemRetorno,
                        XName.Get("MensagemRetorno", nsRetorno));

                    if (xMensagemRetorno != null)
                    {
                        var codigo = string.Empty;
                        var mensagem = string.Empty;
                        var correcao = string.Empty;

                        foreach (var msg in xMensagemRetorno)
                        {
                            codigo = msg.Element(XName.Get("Codigo", nsRetorno))?.Value;
                            mensagem = msg.Element(XName.Get("Mensagem", nsRetorno))?.Value;
                            correcao = msg.Element(XName.Get("Correcao", nsRetorno))?.Value;

                            // One entry looks like "Código: E1 - Mensagem: X - Correção: Y " and
                            // the entries are appended one after another.
                            _retorno.MensagemRetorno += "Código: " + codigo + " - Mensagem: " + mensagem + " - Correção: " + correcao + " ";
                        }

                        _retorno.Erro = true;
                    }
                }
                else
                {
                    System.Xml.Linq.XElement _compNfse =
                        root.Element(System.Xml.Linq.XName.Get("CompNfse", nsRetorno));

                    if (_compNfse != null)
                    {
                        System.Xml.Linq.XElement _nfseCancelamento =
                            _compNfse.Element(System.Xml.Linq.XName.Get("NfseCancelamento", nsRetorno));

                        if (_nfseCancelamento != null)
                            _retorno.NotaCancelada = true;
                    }

                    // As in the v201 reader, a reply missing CompNfse fails here, because ToString
                    // is called on _compNfse unchecked.
                    _retorno.XmlNotas = _compNfse.ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
                    _retorno.Erro = false;
                    if (_retorno.NotaCancelada)
                        _retorno.MensagemRetorno = "Nota Fiscal Cancelada";
                    else
                        _retorno.MensagemRetorno = "Nota Fiscal Autorizada";
                }
            }

            return _retorno;
        }

        /// <summary>
        /// Reader for the national DPS layout. It starts with Erro and NotaCancelada false, so a
        /// reply with neither an error list nor CompNfse returns as not an error, with no message.
        /// </summary>
        private RetornoConsultaNFSe ObterRetornoConsultaDpsIssNet()
        {
            var nsRetorno = "http://www.sped.fazenda.gov.br/nfse";
            var _retorno = new RetornoConsultaNFSe { Erro = false, NotaCancelada = false };
            var xNotas = XDocument.Parse(this._xmlRetornoConsulta);
            var root = xNotas.Root;

            if (root != null)
            {
                if (root.Element(XName.Get("ListaMensagemRetorno", nsRetorno)) != null)
                {
                    _retorno.Erro = true;
                    _retorno.XmlNotas = string.Empty;

                    var listaMsgRetorno = root.Element(XName.Get("ListaMensagemRetorno", nsRetorno));

                    var msgRetorno = listaMsgRetorno.Elements(XName.Get("MensagemRetorno", nsRetorno));

                    foreach (var msg in msgRetorno)
                    {
                        var codigo = msg.Element(XName.Get("Codigo", nsRetorno))?.Value;
                        var _Mensagem = msg.Element(XName.Get("Mensagem", nsRetorno))?.Value;
                        var correcao = msg.Element(XName.Get("Correcao", nsRetorno))?.Value;

                        // Entries are joined with " - ": the first is "Código: A - Mensagem: B -
                        // Correção: C", and each later one is prefixed with " - Código: ...".
                        if (!string.IsNullOrEmpty(_retorno.MensagemRetorno))
                            _retorno.MensagemRetorno += " - Código: " + codigo + " - Mensagem: " + _Mensagem + " - Correção: " + correcao;
                        else
                            _retorno.MensagemRetorno = "Código: " + codigo + " - Mensagem: " + _Mensagem + " - Correção: " + correcao;
                    }
                }
                else
                {
                    var compNfse = root.Element(XName.Get("CompNfse", nsRetorno));

                    if (compNfse != null)
                    {
                        // Plain ToString keeps the indentation, unlike the DisableFormatting calls
                        // in the other readers.
                        _retorno.XmlNotas = compNfse.ToString();

                        var _lstEventos = compNfse.Element(XName.Get("ListaEvento", nsRetorno));

                        // A ListaEvento that holds no cancellation event sets neither
                        // NotaCancelada nor a message, so MensagemRetorno stays unset.
                        if (_lstEventos != null)
                        {
                            // Delegates to EventoCancelamento, which looks up ListaEvento again
                            // and inspects each of its events.
                            if (EventoCancelamento(compNfse, nsRetorno))
                            {
                                _retorno.NotaCancelada = true;
                                _retorno.MensagemRetorno = "Nota Fiscal Cancelada.";
                            }
                        }
                        else
                            _retorno.MensagemRetorno = "Nota Fiscal autorizada.";
                    }
                }
            }

            return _retorno;
        }

        /// <summary>
        /// National layout: whether the CompNfse's ListaEvento holds a cancellation. An event counts
        /// as one when its infPedReg holds any of these three child elements; events missing
        /// infEvento, pedRegEvento or infPedReg are skipped. Also read by the batch update.
        /// </summary>
        internal static bool EventoCancelamento(XElement compNfse, string nsRetorno)
        {
            // Without ListaEvento there is nothing to inspect, so the note is not treated as
            // cancelled.
            var _lstEventos = compNfse.Element(XName.Get("ListaEvento", nsRetorno));
            if (_lstEventos == null)
                return false;

            foreach (var evento in _lstEventos.Elements(XName.Get("Evento", nsRetorno)))
            {
                // The null-conditional chain yields null as soon as any of the three levels is
                // missing, so incomplete events are skipped without throwing.
                var _infPedReg = evento.Element(XName.Get("infEvento", nsRetorno))?.Element(XName.Get("pedRegEvento", nsRetorno))?.Element(XName.Get("infPedReg", nsRetorno));

                // Finding one of the three event elements in any single event is enough to return
                // true; the loop ends at the first match.
                if (_infPedReg != null && (_infPedReg.Element(XName.Get("e101101", nsRetorno)) != null ||
                    _infPedReg.Element(XName.Get("e105102", nsRetorno)) != null ||
                    _infPedReg.Element(XName.Get("e105104", nsRetorno)) != null))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Reader for both UberlandiaMG routes; the namespace suffix follows the same version test
        /// that chose the sender.
        /// </summary>
        private RetornoConsultaNFSe ObterRetornoConsultaWebIssUberaba()
        {
            var ns = "http://www.abrasf.org.br/nfse";

            // Example: a version enum above zero reads elements in the namespace with the .xsd
            // suffix, while the zero member reads the one without it.
            if ((int)this._emitente.VersaoNfse > 0)
                ns = "http://www.abrasf.org.br/nfse.xsd";

            var retorno = new RetornoConsultaNFSe();
            var xNotas = XDocument.Parse(this._xmlRetornoConsulta);
            var root = xNotas.Root;
            if (root != null)
            {
                if (root.Element(XName.Get("ListaMensagemRetorno", ns)) != null)
                {
                    var listaMsgRetorno = root.Element(XName.Get("ListaMensagemRetorno", ns));
                    var msgRetorno = listaMsgRetorno.Elements(XName.Get("MensagemRetorno", ns));

                    if (msgRetorno != null)
                    {
                        foreach (var element in msgRetorno)
                        {
                            // Codigo and Mensagem are required in every entry, because .Value is
                            // read without a null check; Correcao may be missing.
                            retorno.MensagemRetorno +=
                                $"Código: {element.Element(XName.Get("Codigo", ns)).Value} - ";
                            retorno.MensagemRetorno +=
                                $"Mensagem: {element.Element(XName.Get("Mensagem", ns)).Value} - ";
                            retorno.MensagemRetorno +=
                                $"Correção: {element.Element(XName.Get("Correcao", ns))?.Value} ";
                        }

                        retorno.Erro = true;
                    }
                }
                else
                {
                    // Unlike the other ABRASF readers, a reply without CompNfse is handled: it is
                    // reported as an error rather than thrown.
                    var notaFiscal = root.Element(XName.Get("CompNfse", ns));

                    if (notaFiscal != null)
                    {
                        retorno.XmlNotas = notaFiscal.ToString(SaveOptions.DisableFormatting);
                        retorno.Erro = false;
                        retorno.MensagemRetorno = "A Nota Fiscal Autorizada";
                    }
                    else
                    {
                        // The whole root goes into XmlNotas so that the unexpected reply can still
                        // be inspected.
                        retorno.XmlNotas = root.ToString(SaveOptions.DisableFormatting);
                        retorno.Erro = true;
                        retorno.MensagemRetorno = "Retorno da Prefeitura não devolveu xml corretamente";
                    }
                }
            }

            return retorno;
        }

        #endregion

        #region Métodos para montar XML Consulta RPS

        /// <summary>
        ///     Gerar xml de consulta do RPS conforme layout abrasf
        /// </summary>
        /// <param name="numeroRps">Número da RPS</param>
        /// <param name="serie">Serie</param>
        private string GerarXMLConsultaRPS(int numeroRps, string serie)
        {
            // Builds the ABRASF request for ConsultarNFseRps by joining strings; the values are
            // inserted as they are, without escaping.
            var str = new StringBuilder();

            str.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            str.AppendLine("<ConsultarNfseRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">");
            str.AppendLine("<Prestador>");
            str.AppendLine("<CpfCnpj><Cnpj>" + this._emitente.CNPJ + "</Cnpj></CpfCnpj>");
            str.AppendLine("<InscricaoMunicipal>" + this._emitente.InscricaoMunicipal + "</InscricaoMunicipal>");
            str.AppendLine("</Prestador>");
            str.AppendLine("<IdentificacaoRps>");
            str.AppendLine($"<Numero>{numeroRps}</Numero>");
            str.AppendLine("<Serie>" + serie + "</Serie>");
            // Tipo is written as 1 whatever RPS is being looked up.
            str.AppendLine("<Tipo>1</Tipo>");
            str.AppendLine("</IdentificacaoRps>");
            str.AppendLine("</ConsultarNfseRpsEnvio>");

            return str.ToString();
        }

        /// <summary>
        /// Numero is the integer converted with ToString, so 42 becomes "42"; the series and the
        /// prestador data are copied unchanged.
        /// </summary>
        private MelleVik.Aplicacao.NFSe.AbrasfJoseense.Homologacao.ConsultarNfsePorRpsConsultarNfseRpsEnvio GerarConsultaRpsDSFGinfesH(int numeroRps, string serie)
        {
            return new MelleVik.Aplicacao.NFSe.AbrasfJoseense.Homologacao.ConsultarNfsePorRpsConsultarNfseRpsEnvio
            {
                IdentificacaoRps = new MelleVik.Aplicacao.NFSe.AbrasfJoseense.Homologacao.tcIdentificacaoRps { Numero = numeroRps.ToString(), Serie = serie, Tipo = 1 },
                Prestador = new MelleVik.Aplicacao.NFSe.AbrasfJoseense.Homologacao.tcIdentificacaoPrestador { Cnpj = this._emitente.CNPJ, InscricaoMunicipal = this._emitente.InscricaoMunicipal }
            };
        }

        /// <summary>
        /// Production twin of GerarConsultaRpsDSFGinfesH, built from the production namespace's
        /// types.
        /// </summary>
        private MelleVik.Aplicacao.NFSe.AbrasfJoseense.Producao.ConsultarNfsePorRpsConsultarNfseRpsEnvio GerarConsultaRpDSFGinfesP(int numeroRps, string serie)
        {
            return new MelleVik.Aplicacao.NFSe.AbrasfJoseense.Producao.ConsultarNfsePorRpsConsultarNfseRpsEnvio
            {
                IdentificacaoRps = new MelleVik.Aplicacao.NFSe.AbrasfJoseense.Producao.tcIdentificacaoRps { Numero = numeroRps.ToString(), Serie = serie, Tipo = 1 },
                Prestador = new MelleVik.Aplicacao.NFSe.AbrasfJoseense.Producao.tcIdentificacaoPrestador { Cnpj = this._emitente.CNPJ, InscricaoMunicipal = this._emitente.InscricaoMunicipal }
            };
        }

        #endregion

        #region Métodos para montar XML de Consulta

        /// <summary>
        ///     Converte o XML de Consulta Padrão para o XML específico conforme a prefeitura
        /// </summary>
        /// <param name="_xmlConsultaPadrao">XMl de Consulta Padrão</param>
        /// <returns>Retorna o XML de acordo com o que a prefeitura esta esperando</returns>
        public string ConverteXmlConsultaNFSePorRps(string _xmlConsultaPadrao)
        {
            // The standard request must put Prestador, IdentificacaoRps and their children in this
            // namespace; elements in any other namespace are not found, and the checks below
            // throw.
            var ns = "http://www.ixvinia.com.br/HostNFe";

            var _xmlConsulta = XDocument.Parse(_xmlConsultaPadrao);
            var rootConsulta = _xmlConsulta.Root;

            // The exception carries the whole input XML, so the message can get long.
            if (rootConsulta == null)
            throw new ApplicationException("Não foi possível determinar elemento ConsultarNfseRpsEnvio: " + _xmlConsultaPadrao);

            var xPrestador =
                        rootConsulta.Element(XName.Get("Prestador", ns));
            var xIdentificacaoRps =
                        rootConsulta.Element(XName.Get("IdentificacaoRps", ns));

            if (xPrestador == null)
            throw new ApplicationException("Não foi possível determinar elemento Prestador: " + _xmlConsultaPadrao);
            
            if (xIdentificacaoRps == null)
            throw new ApplicationException("Não foi possível determinar elemento IdentificacaoRps: " + _xmlConsultaPadrao);

            // A missing Numero, Serie or Tipo becomes null and is passed on to the builder below.
            var _numeroRps = xIdentificacaoRps.Element(XName.Get("Numero", ns))?.Value;
            var serie = xIdentificacaoRps.Element(XName.Get("Serie", ns))?.Value;
            var tipo = xIdentificacaoRps.Element(XName.Get("Tipo", ns))?.Value;
            var _CpfPrestador = xPrestador.Element(XName.Get("Ixvinia_CpfPrestador", ns))?.Value;

            // Dispatch mirrors ConsultarNFseRpsXml so that the XML built here suits the sender
            // chosen there for the same emitter.
            if (this._emitente.TipoSistema == EnumTipoSistema.UberlandiaMG)
                return this.MontaXmlConsultaRpsWebIss(_numeroRps, serie, tipo);
            
            if (this._emitente.TipoSistema == EnumTipoSistema.SmarAPDESM)
            {
                return this.MontaXmlConsultaRpsSimpliss(_numeroRps, serie, tipo);
            }
            else if (_emitente.TipoSistema == EnumTipoSistema.Guaruja)
            {
                // Example: Guaruja with Versao_4 produces a DPS query; Versao203 produces the
                // signed V204 request; Versao201, Versao202 and Versao_2_03 produce the v201
                // layout.
                switch (this._emitente.VersaoNfse)
                {
                    case VersaoSchemaNfse.Versao201: 
                    case VersaoSchemaNfse.Versao202:
                    case VersaoSchemaNfse.Versao_2_03:
                        return this.MontaXmlConsultaRpsIssNet(_numeroRps, serie, tipo);

                    case VersaoSchemaNfse.Versao203:
                        return this.MontaXmlConsultaRpsIssNetV204(_numeroRps, serie, tipo);

                    case VersaoSchemaNfse.Versao_4:
                        return this.MontaXmlConsultaDps(_numeroRps, serie);
                }

                // Guaruja versions not listed in the switch fall back to the v201 layout.
                return this.MontaXmlConsultaRpsIssNet(_numeroRps, serie, tipo);
            }

            // Every other system, including Jose, gets the v201 layout; for Jose this method is
            // not on its send path, since ConsultarNFseRps builds its own request.
            return this.MontaXmlConsultaRpsIssNet(_numeroRps, serie, tipo);
        }

        /// <summary>
        /// Montar xml de consulta para Padrão ISSNET (Versão 201)
        /// </summary>
        /// <param name="NumeroRps">Número do RPS</param>
        /// <param name="Serie">Série </param>
        /// <param name="Tipo">Tipo</param>
        private string MontaXmlConsultaRpsIssNet(string NumeroRps, string Serie, string Tipo)
        {
            // The root's default namespace is the response-specific schema, while the fields carry
            // the tc prefix bound to the complex-types schema.
            var tpComplex = "http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd";
            var tpSimple = "http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_simples.xsd";
            var rps = "http://www.issnetonline.com.br/webserviceabrasf/vsd/servico_consultar_nfse_rps_envio.xsd";

            var mensagemXml = new StringBuilder();
            mensagemXml.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            mensagemXml.Append("<ConsultarNfseRpsEnvio xmlns:ts=\"" + tpSimple + "\" xmlns:tc=\"" + tpComplex + "\" xmlns=\"" + rps + "\">");
            mensagemXml.Append("<IdentificacaoRps>");
            mensagemXml.Append("<tc:Numero>" + NumeroRps + "</tc:Numero>");
            mensagemXml.Append("<tc:Serie>" + Serie + "</tc:Serie>");
            mensagemXml.Append("<tc:Tipo>" + Tipo + "</tc:Tipo>");
            mensagemXml.Append("</IdentificacaoRps>");
            mensagemXml.Append("<Prestador>");
            mensagemXml.Append("<tc:CpfCnpj>");
            mensagemXml.Append("<tc:Cnpj>" + this._emitente.CNPJ + "</tc:Cnpj>");
            mensagemXml.Append("</tc:CpfCnpj>");
            // InscricaoMunicipal is trimmed here but CNPJ is not, so spaces stored in the CNPJ
            // reach the request.
            mensagemXml.Append("<tc:InscricaoMunicipal>" + this._emitente.InscricaoMunicipal.Trim() + "</tc:InscricaoMunicipal>");
            mensagemXml.Append("</Prestador>");
            mensagemXml.Append("</ConsultarNfseRpsEnvio>");

            var xml = string.Empty;

            // Parsing checks that the joined string is well-formed before it is written out again.
            var xDoc = XDocument.Parse(mensagemXml.ToString());

            var stm = new MemoryStream();

            // Indent adds line breaks to the output; Encoding.UTF8 makes the writer emit a
            // byte-order mark.
            var settings = new XmlWriterSettings
            {
                Encoding = Encoding.UTF8,
                ConformanceLevel = ConformanceLevel.Document,
                Indent = true
            };

            using (var xtw = XmlWriter.Create(stm, settings))
            {
                xDoc.Save(xtw);
                xtw.Flush();

                // After Save and Flush the stream sits at its end, so it is rewound before
                // reading. StreamReader detects the byte-order mark and leaves it out of the
                // returned text.
                var stmReader = new StreamReader(stm);
                // Volta o leitor para o início da stream
                stm.Seek(0, SeekOrigin.Begin);
                // Lê o conteúdo da stream através do stmReader
                xml = stmReader.ReadToEnd();
            }

            return xml;
        }

        /// <summary>
        /// Montar xml de Consulta para padrão ISSNET (Versão V204)
        /// </summary>
        /// <param name="NumeroRps">Número do RPS</param>
        /// <param name="Serie">Série</param>
        /// <param name="Tipo">Tipo</param>
        private string MontaXmlConsultaRpsIssNetV204(string NumeroRps, string Serie, string Tipo)
        {
            // The V204 request wraps IdentificacaoRps and Prestador in Pedido, and that element is
            // passed to the signer.
            var ns = "http://www.abrasf.org.br/nfse.xsd";

            var mensagemXml = new StringBuilder();
            mensagemXml.AppendLine("<ConsultarNfseRpsEnvio xmlns=\"" + ns + "\">");
            mensagemXml.AppendLine("<Pedido>");
            mensagemXml.AppendLine("<IdentificacaoRps>");
            mensagemXml.AppendLine("<Numero>" + NumeroRps + "</Numero>");
            mensagemXml.AppendLine("<Serie>" + Serie + "</Serie>");
            mensagemXml.AppendLine("<Tipo>" + Tipo + "</Tipo>");
            mensagemXml.AppendLine("</IdentificacaoRps>");
            mensagemXml.AppendLine("<Prestador>");
            mensagemXml.AppendLine("<CpfCnpj>");
            mensagemXml.AppendLine("<Cnpj>" + this._emitente.CNPJ + "</Cnpj>");
            mensagemXml.AppendLine("</CpfCnpj>");
            mensagemXml.AppendLine("<InscricaoMunicipal>" + this._emitente.InscricaoMunicipal + "</InscricaoMunicipal>");
            mensagemXml.AppendLine("</Prestador>");
            mensagemXml.AppendLine("</Pedido>");
            mensagemXml.AppendLine("</ConsultarNfseRpsEnvio>");


            // The signer receives the certificate and the unsigned XML; AssinarRpsIssNetV204 is
            // given the Pedido element name and the root element name.
            var assinador = new AssinadorXMLAbrasf(this._certificateX509, mensagemXml.ToString());

            var xSigned = assinador.AssinarRpsIssNetV204("Pedido", "ConsultarNfseRpsEnvio");

            // The signed result is parsed again, and returning Root.ToString leaves out any XML
            // declaration.
            var doc = XDocument.Parse(xSigned.ToString(), LoadOptions.None);

            var xAssinado = doc.Root;

            return xAssinado.ToString();
        }

        /// <summary>
        /// Builds the national-layout query. The series is forced to "8", so an input of "1" is
        /// sent as "8", and a null series throws on Equals.
        /// </summary>
        private string MontaXmlConsultaDps(string numeroDps, string serie)
        {
            var mensagem = new StringBuilder();

            var ns = "http://www.sped.fazenda.gov.br/nfse";

            if (!serie.Equals("8"))
                serie = "8";

            mensagem.AppendLine("<ConsultarNfseDpsEnvio xmlns=\"" + ns + "\">");
            mensagem.AppendLine("<IdentificacaoDps>");
            mensagem.AppendLine("<NumDPS>" + numeroDps + "</NumDPS>");
            mensagem.AppendLine("<SerieDPS>" + serie + "</SerieDPS>");
            mensagem.AppendLine("</IdentificacaoDps>");
            mensagem.AppendLine("<Prestador>");
            // CNPJ and InscricaoMunicipal are both trimmed in this layout.
            mensagem.AppendLine("<CNPJ>" + _emitente.CNPJ.Trim() +"</CNPJ>");
            mensagem.AppendLine("<IM>" + _emitente.InscricaoMunicipal.Trim() +"</IM>");
            mensagem.AppendLine("</Prestador>");
            mensagem.Append("</ConsultarNfseDpsEnvio>");
            return mensagem.ToString();
        }

        /// <summary>
        /// Versao201 uses the namespace without the .xsd suffix and every other version uses the
        /// suffixed one, which keeps the request in line with the reply reader's namespace.
        /// </summary>
        private string MontaXmlConsultaRpsWebIss(string NumeroRps, string Serie, string Tipo)
        {
            var ns = "http://www.abrasf.org.br/nfse";

            var ns2 = "http://www.w3.org/2001/XMLSchema";

            if (this._emitente.VersaoNfse != VersaoSchemaNfse.Versao201)
                ns = "http://www.abrasf.org.br/nfse.xsd";

            var mensagem = new StringBuilder();

            mensagem.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            // The xsd prefix is declared on the root but is not used by any element written here.
            mensagem.AppendLine("<ConsultarNfseRpsEnvio xmlns:xsd=\"" + ns2 + "\" xmlns=\"" + ns + "\">");
            mensagem.AppendLine("<IdentificacaoRps>");
            mensagem.AppendLine("<Numero>" + NumeroRps + "</Numero>");
            mensagem.AppendLine("<Serie>" + Serie + "</Serie>");
            mensagem.AppendLine("<Tipo>" + Tipo + "</Tipo>");
            mensagem.AppendLine("</IdentificacaoRps>");
            mensagem.AppendLine("<Prestador>");
            mensagem.AppendLine("<CpfCnpj>");
            mensagem.AppendLine("<Cnpj>" + this._emitente.CNPJ + "</Cnpj>");
            mensagem.AppendLine("</CpfCnpj>");
            mensagem.AppendLine("<InscricaoMunicipal>" + this._emitente.InscricaoMunicipal.Trim() + "</InscricaoMunicipal>");
            mensagem.AppendLine("</Prestador>");
            mensagem.AppendLine("</ConsultarNfseRpsEnvio>");

            return mensagem.ToString();
        }

        #endregion

        #region Metódos relacionados a Interface IConverteXmlNFSePadrao

        public void SetarNotaFiscal(NotaFiscalServico notaFiscalServico)
        {
            var _notaFiscalServico = notaFiscalServico;
        }

        public void SetarCodigoIbgePrestador(string codIbge)
        {
            this._codIbgePrestador = codIbge;
        }

        #endregion


        #region Métodos relacionados a Interface IConsultaNfseRpsSimpliss
        /// <summary>
        /// These credentials become P1 and P2 of the ddDuasStrings header in
        /// ConsultarNFSeRpsSimpliss.
        /// </summary>
        public void SetarDadosAcesso(string usuario, string senha)
        {
            this._usuario = usuario;
            this._senha = senha;
        }
        
        /// <summary>
        /// Montar XML de consulta de RPS específico para o padrão Simpliss
        /// </summary>
        /// <param name="numRps">Número do RPS</param>
        /// <param name="serie">Série</param>
        /// <param name="tipo">Tipo</param>
        public string MontaXmlConsultaRpsSimpliss(string numRps, string serie, string tipo)
        {
            // The root is written without a namespace, and IdentificacaoRps and Prestador each
            // declare this one as their default; ObterConsultaNfsePorRpsSimpliss later
            // deserializes the text, so this shape has to match the ConsultarNfseRpsEnvio class.
            string ns = "http://www.sistema.com.br/Nfse/arquivos/nfse_3.xsd";
            StringBuilder ConsultarNfseRpsEnvio = new StringBuilder();
            ConsultarNfseRpsEnvio.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            ConsultarNfseRpsEnvio.AppendLine("<ConsultarNfseRpsEnvio>");
            ConsultarNfseRpsEnvio.AppendLine("<IdentificacaoRps xmlns=\"" + ns + "\">");
            // numRps, serie and tipo are trimmed, so none of them may be null here.
            ConsultarNfseRpsEnvio.AppendLine("<Numero>" + numRps.Trim() + "</Numero>");
            ConsultarNfseRpsEnvio.AppendLine("<Serie>" + serie.Trim() + "</Serie>");
            ConsultarNfseRpsEnvio.AppendLine("<Tipo>" + tipo.Trim() + "</Tipo>");
            ConsultarNfseRpsEnvio.AppendLine("</IdentificacaoRps>");
            ConsultarNfseRpsEnvio.AppendLine("<Prestador xmlns=\"" + ns + "\" >");
            ConsultarNfseRpsEnvio.AppendLine("<Cnpj>" + this._emitente.CNPJ + "</Cnpj>");
            ConsultarNfseRpsEnvio.AppendLine("<InscricaoMunicipal>" + this._emitente.InscricaoMunicipal.Trim() + "</InscricaoMunicipal>");
            ConsultarNfseRpsEnvio.AppendLine("</Prestador>");
            ConsultarNfseRpsEnvio.AppendLine("</ConsultarNfseRpsEnvio>");

            return ConsultarNfseRpsEnvio.ToString();
        }

        /// <summary>
        /// Unlike the other senders, the request goes as a typed object: the XML is deserialized
        /// first, and the typed response is turned back into XML for the reader.
        /// </summary>
        private void ConsultarNFSeRpsSimpliss(string xmlConsulta)
        {
            try
            {
                ServicePointManager.SecurityProtocol =
                    new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.Generico);

                // P1 carries the user and P2 the password, both taken from SetarDadosAcesso.
                ddDuasStrings objCabecalho = new ddDuasStrings { P1 = this._usuario, P2 = this._senha };

                // Deserialization fails when the XML does not fit ConsultarNfseRpsEnvio; that
                // exception is wrapped by the catch below.
                ConsultarNfseRpsEnvio ObjConsultarNfsePorRpsEnvio = ObterConsultaNfsePorRpsSimpliss(xmlConsulta);

                using (NfseService ws = new NfseService())
                {
                    ws.Url = this._urlWebService;

                    ConsultarNfseRpsResposta consultarRps = ws.ConsultarNfsePorRps(ObjConsultarNfsePorRpsEnvio, objCabecalho);

                    // Fills _xmlRetornoConsulta, so ObterRetornoConsultaSimpliss can parse it in
                    // the same way as the string-based routes.
                    this.ObterConsultaNfseRpsRespostaSimpliss(consultarRps);
                }
            }
            catch (Exception e)
            {
                var err = TratarMensagensErro.TratarExcecoes(e);
                throw new ApplicationException(err);
            }
        }

        /// <summary>
        /// Obtém o resultado da consulta no padrão SIMPLISS(Versão 3)
        /// </summary>
        private RetornoConsultaNFSe ObterRetornoConsultaSimpliss()
        {
            // Starts with empty strings and false flags, so a result with no Nfse still has a
            // usable empty message and empty XML.
            var nsRetorno = @"http://www.sistema.com.br/Nfse/arquivos/nfse_3.xsd";
            var _retorno = new RetornoConsultaNFSe { Erro = false, MensagemRetorno = string.Empty, NotaCancelada = false, XmlNotas = string.Empty };
            var xNotas = XDocument.Parse(this._xmlRetornoConsulta);
            var root = xNotas.Root;
            var _listaMsgRetorno = root.Element(XName.Get("ListaMensagemRetorno", nsRetorno));
            var _compNfse = root.Element(XName.Get("CompNfse", nsRetorno));

            if (_listaMsgRetorno != null)
            {
                var _xMensagemRetorno = _listaMsgRetorno.Elements(XName.Get("MensagemRetorno", nsRetorno));

                foreach (var msg in _xMensagemRetorno)
                {
                    var codigo = msg.Element(XName.Get("Codigo", nsRetorno))?.Value;
                    var _mensagem = msg.Element(XName.Get("Mensagem", nsRetorno))?.Value;
                    var correcao = msg.Element(XName.Get("Correcao", nsRetorno))?.Value;

                    _retorno.MensagemRetorno += "Código: " + codigo + " - Mensagem: " + _mensagem + " - Correção: " + correcao;
                }

                _retorno.Erro = true;
            }
            else
            {
                // Without an error list the reply must hold CompNfse, because _compNfse is then
                // used without a null check.
                var xNfseCancelamento = _compNfse.Element(XName.Get("NfseCancelamento", nsRetorno));
                var xNfse = _compNfse.Element(XName.Get("Nfse", nsRetorno));
                _retorno.NotaCancelada = xNfseCancelamento != null;

                // Without an inner Nfse, NotaCancelada can still be true while XmlNotas and
                // MensagemRetorno stay empty.
                if (xNfse != null)
                {
                    // Only the inner Nfse element is kept, unlike the ABRASF readers, which keep
                    // the whole CompNfse.
                    _retorno.XmlNotas = xNfse.ToString(SaveOptions.DisableFormatting);

                    if (xNfseCancelamento != null)
                        _retorno.MensagemRetorno = "Nota Fiscal Cancelada";
                    else
                        _retorno.MensagemRetorno = "Nota Fiscal autorizada";
                }
            }

            return _retorno;
        }

        /// <summary>
        /// Trasformar o xml de consulta em objeto da classe ConsultarNfseRpsEnvio
        /// </summary>
        /// <param name="xmlConsulta">String contendo XML da consulta</param>
        /// <returns>Retorna objeto da classe ConsultarNfseRpsEnvio</returns>
        private ConsultarNfseRpsEnvio ObterConsultaNfsePorRpsSimpliss(string xmlConsulta)
        {
            // XmlSerializer throws InvalidOperationException when the text does not match the
            // class's element names and namespaces.
            XmlSerializer serializer = new XmlSerializer(typeof(ConsultarNfseRpsEnvio));
            StringReader reader = new StringReader(xmlConsulta);
            var retorno = serializer.Deserialize(reader) as ConsultarNfseRpsEnvio;
            reader.Close();
            return retorno;
        }

        /// <summary>
        /// Serializa o objeto da classe de retorno da consulta em string contendo xml
        /// </summary>
        /// <param name="_resposta">Objeto da classe do retorno da consulta</param>
        private void ObterConsultaNfseRpsRespostaSimpliss(ConsultarNfseRpsResposta _resposta)
        {
            // The serializer output becomes the shared reply buffer, so the reader sees the
            // namespaces the generated response class defines.
            XmlSerializer serializer = new XmlSerializer(typeof(ConsultarNfseRpsResposta));
            StringWriter textWriter = new StringWriter();
            serializer.Serialize(textWriter, _resposta);
            this._xmlRetornoConsulta = textWriter.ToString();
            textWriter.Close();
        }

        #endregion

        #endregion
    }
}
