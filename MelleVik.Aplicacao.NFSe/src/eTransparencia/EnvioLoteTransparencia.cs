/*
 * Sends a single RPS to the eTransparência web service through the ws_nfe client, and separately
 * asks it for a note's print link. TransmitirEnviarLote and TransmitirGerarNota call
 * ComunicarWebServiceEnvio. That method turns the lote's XML into a Sdt_ProcessarpsIn with
 * ObterRpsEnvio, calls PROCESSARPS and keeps the answer in retServico, which the
 * ObterRetornoServico methods then read. EnviarSolicitacaoLinkImpressao fetches raw XML, and
 * SetarRetornoLinkImpressao parses it into retLinkImpressao, which ObterRetornoLinkImpressao
 * returns. Because results live in fields, each reader must run after its matching send on the
 * same instance.
 */
using MelleVik.Aplicacao.NFSe;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.eTransparencia;
using MelleVik.Aplicacao.NFSe.WSETransparencia;
using MelleVik.Modelo;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.NFSe.eTransparencia
{
    /// <summary>
    /// Keeps per-instance state between a send and the read of its result, so one instance should
    /// not be shared by concurrent sends.
    /// </summary>
    public class EnvioLoteTransparencia : IEnvioLote, IEnvioeTransparencia
    {
        /// <summary>
        /// Client certificate added to every ws_nfe call, for TLS client authentication.
        /// </summary>
        private readonly X509Certificate2 _certificado;
        private readonly string _urlWebService;
        /// <summary>
        /// Compared against (int)TipoAmbiente.Homologacao to pick the send branch; every other
        /// value goes to the production branch.
        /// </summary>
        private readonly int _tipoAmbiente;
        private readonly ConfiguracaoProxy _configProxy;

        /// <summary>
        /// Written only by a PROCESSARPS call in ComunicarWebServiceEnvio. It is null until the
        /// first successful send, and the ObterRetornoServico methods dereference it.
        /// </summary>
        private Sdt_ProcessarpsOut retServico;

        /// <summary>
        /// Written only by SetarRetornoLinkImpressao. If parsing throws, the value from an earlier
        /// call is kept.
        /// </summary>
        private RetornoEnvioLoteNFSe retLinkImpressao;

        public EnvioLoteTransparencia(int tipoAmbiente, string urlWebService, X509Certificate2 certificado, ConfiguracaoProxy configProxy)
        {
            _tipoAmbiente = tipoAmbiente;
            _certificado = certificado;
            _urlWebService = urlWebService;
            _configProxy = configProxy;

            // A null proxy configuration is replaced with UsaProxy = false, so later code can read
            // _configProxy.UsaProxy without null checks.
            if (_configProxy == null)
            {
                _configProxy = new ConfiguracaoProxy
                {
                    UsaProxy = false
                };
            }
        }

        /// <summary>
        /// Comunicação Webservice Envio
        /// </summary>
        /// <param name="tipoProcessamento">
        /// Define o tipo de processamento do RPS
        /// </param>
        /// <param name="lote">Lote de nota enviado</param>
        /// <returns></returns>
        private void ComunicarWebServiceEnvio(TipoProcessamento tipoProcessamento, LoteNFSe lote)
        {
            // Any failure here is turned into an ApplicationException carrying
            // TratarMensagensErro's text. That covers proxy setup, XML conversion, the SOAP call,
            // and the unsupported tipoProcessamento case.
            try
            {
                //Define o nivel do Protocolo de Segurança/Criptografia
                //para Transport Layer Security ou em inglês TLS, que é uma atualização da SSL, ou Secure Sockets Layer.
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.ETRANSPARENCIA);

                // Both branches build the client the same way, with this URL, optional proxy and
                // certificate. Only _tipoAmbiente chooses between them.
                if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
                {
                    using (var wsHomologacao = new ws_nfe())
                    {
                        wsHomologacao.Url = _urlWebService;

                        NetworkCredential credentials;
                        IWebProxy proxy;
                        if (_configProxy.UsaProxy)
                        {
                            credentials = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            // When UsaPorta is set, Endereco is used as a host name together with
                            // PortaProxy. Otherwise Endereco is taken as a full proxy address, and
                            // the true argument bypasses the proxy for local addresses.
                            proxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                            {
                                // Credentials are attached only when authentication is required
                                // and the user name is not blank. For example, a Usuario of "   "
                                // trims to length 0, so no credentials are set.
                                if (!String.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = credentials;
                            }

                            wsHomologacao.Proxy = proxy;
                        }

                        wsHomologacao.ClientCertificates.Add(_certificado);

                        switch (tipoProcessamento)
                        {
                            // GerarNota is the only supported processing type. Any other value
                            // throws, and the outer catch rewraps it.
                            case TipoProcessamento.GerarNota:
                                var rpsEnvioGerarNota = ObterRpsEnvio(lote.XmlLoteGerado);
                                // The service answer is stored in retServico instead of being
                                // returned; the caller reads it afterwards through
                                // ObterRetornoServicoLote or ObterRetornoServicoGerarNF.
                                retServico = wsHomologacao.PROCESSARPS(rpsEnvioGerarNota);


                                break;
                            default:
                                throw new ArgumentOutOfRangeException(nameof(tipoProcessamento));
                        }
                    }
                }
                else
                {
                    // Production branch, configured exactly like the homologation branch above.
                    using (var wsProducao = new ws_nfe())
                    {
                        wsProducao.Url = _urlWebService;

                        NetworkCredential credentials;
                        IWebProxy proxy;
                        if (_configProxy.UsaProxy)
                        {
                            credentials = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            proxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                            {
                                if (!String.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = credentials;
                            }

                            wsProducao.Proxy = proxy;
                        }

                        wsProducao.ClientCertificates.Add(_certificado);

                        switch (tipoProcessamento)
                        {
                            case TipoProcessamento.GerarNota:
                                var rpsEnvioGerarNota = ObterRpsEnvio(lote.XmlLoteGerado);
                                retServico = wsProducao.PROCESSARPS(rpsEnvioGerarNota);

                                break;
                            default:
                                throw new ArgumentOutOfRangeException(nameof(tipoProcessamento));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string erro = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(erro);
            }
        }

        /// <summary>
        /// Comunicação Webservice Link Impressao
        /// </summary>
        /// <param name="_xmlLinkImpressao"></param>
        private string ComunicarWebServiceLinkImpressao(string _xmlLinkImpressao)
        {
            try
            {
                ////Define o nivel do Protocolo de Segurança/Criptografia
                ////para Transport Layer Security ou em inglês TLS, que é uma atualização da SSL, ou Secure Sockets Layer.
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.ETRANSPARENCIA);

                string retorno = string.Empty;

                // Unlike the send, this call does not check _tipoAmbiente; it always uses
                // _urlWebService.
                using (ws_nfe wsProducao = new ws_nfe())
                {
                    wsProducao.Url =_urlWebService;

                    if (_configProxy.UsaProxy)
                    {
                        NetworkCredential credentials = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                        IWebProxy proxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);

                        if (_configProxy.RequerAutenticacao)
                        {
                            if (!String.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                proxy.Credentials = credentials;
                        }

                        wsProducao.Proxy = proxy;
                    }

                    wsProducao.ClientCertificates.Add(_certificado);

                    // Returns the service's raw XML string, which SetarRetornoLinkImpressao parses
                    // later.
                    retorno = wsProducao.IMPRESSAOLINKNFSE(_xmlLinkImpressao);
                }

                return retorno;
            }
            catch (Exception ex)
            {
                string erro = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(erro);
            }
        }

        #region Conversão de Objetos

        /// <summary>
        /// Maps the generated lote XML onto the SOAP request objects. Every element name is looked
        /// up in the "NFe" namespace. Values read with .Value directly are required: if such an
        /// element is missing, a NullReferenceException is raised, which ComunicarWebServiceEnvio
        /// rewraps. Values read with ?. are optional and become null when absent.
        /// </summary>
        private Sdt_ProcessarpsIn ObterRpsEnvio(string xmlEnvio)
        {
            Sdt_ProcessarpsIn _rpsEnvio = new Sdt_ProcessarpsIn();

            XDocument xmlDoc = XDocument.Parse(xmlEnvio);
            XElement raiz = xmlDoc.Root;

            //Obtem o login
            XElement login = raiz.Element(XName.Get("Login", "NFe"));
            Sdt_ProcessarpsInLogin _envioLogin = new Sdt_ProcessarpsInLogin
            {
                CodigoContribuinte = login.Element(XName.Get("CodigoContribuinte", "NFe")).Value,
                CodigoUsuario = login.Element(XName.Get("CodigoUsuario", "NFe")).Value
            };

            _rpsEnvio.Login = _envioLogin;

            //Obtem SDTRPS
            SDTRPS _envioSDTRPS = new SDTRPS();
            // Ano, Mes, CPFCNPJ, DTIni, DTFin, TipoTrib, DtAdeSN, AlqIssSN_IP and Versao must all
            // exist under SDTRPS.
            XElement sdsrps = raiz.Element(XName.Get("SDTRPS", "NFe"));
            _envioSDTRPS.Ano = sdsrps.Element(XName.Get("Ano", "NFe")).Value;
            _envioSDTRPS.Mes = sdsrps.Element(XName.Get("Mes", "NFe")).Value;
            _envioSDTRPS.CPFCNPJ = sdsrps.Element(XName.Get("CPFCNPJ", "NFe")).Value;
            _envioSDTRPS.DTIni = sdsrps.Element(XName.Get("DTIni", "NFe")).Value;
            _envioSDTRPS.DTFin = sdsrps.Element(XName.Get("DTFin", "NFe")).Value;
            _envioSDTRPS.TipoTrib = sdsrps.Element(XName.Get("TipoTrib", "NFe")).Value;
            _envioSDTRPS.DtAdeSN = sdsrps.Element(XName.Get("DtAdeSN", "NFe")).Value;
            _envioSDTRPS.AlqIssSN_IP = sdsrps.Element(XName.Get("AlqIssSN_IP", "NFe")).Value;

            // TipoTrib "3" copies only TribTpSusp, and "4" copies only RegApTribSN. For any other
            // value both stay null, even if the XML contains them.
            switch (_envioSDTRPS.TipoTrib)
            {
                case "3":
                    _envioSDTRPS.TribTpSusp = sdsrps.Element(XName.Get("TribTpSusp", "NFe"))?.Value;
                    break;
                case "4":
                    _envioSDTRPS.RegApTribSN = sdsrps.Element(XName.Get("RegApTribSN", "NFe"))?.Value;
                    break;
                default:
                    break;
            }

            _envioSDTRPS.Versao = sdsrps.Element(XName.Get("Versao", "NFe")).Value;

            _rpsEnvio.SDTRPS = _envioSDTRPS;

            //Obtem Primeiro item da lista de RPS
            SDTRPSReg20Item _envioRps = new SDTRPSReg20Item();
            XElement reg20 = sdsrps.Element(XName.Get("Reg20", "NFe"));
            // Only the first Reg20Item is mapped. Any later items are ignored, and the request's
            // Reg20 array always has exactly one entry.
            XElement rpsItem = reg20.Element(XName.Get("Reg20Item", "NFe"));

            _envioRps.TipoNFS = rpsItem.Element(XName.Get("TipoNFS", "NFe")).Value;
            _envioRps.NumRps = rpsItem.Element(XName.Get("NumRps", "NFe")).Value;
            _envioRps.SerRps = rpsItem.Element(XName.Get("SerRps", "NFe")).Value;
            _envioRps.DtEmi = rpsItem.Element(XName.Get("DtEmi", "NFe")).Value;
            _envioRps.RetFonte = rpsItem.Element(XName.Get("RetFonte", "NFe")).Value;
            _envioRps.CodSrv = rpsItem.Element(XName.Get("CodSrv", "NFe")).Value;
            _envioRps.DiscrSrv = rpsItem.Element(XName.Get("DiscrSrv", "NFe")).Value;
            _envioRps.VlNFS = rpsItem.Element(XName.Get("VlNFS", "NFe")).Value;
            _envioRps.VlDed = rpsItem.Element(XName.Get("VlDed", "NFe")).Value;
            _envioRps.DiscrDed = rpsItem.Element(XName.Get("DiscrDed", "NFe"))?.Value;
            _envioRps.VlBasCalc = rpsItem.Element(XName.Get("VlBasCalc", "NFe")).Value;
            _envioRps.AlqIss = rpsItem.Element(XName.Get("AlqIss", "NFe")).Value;
            _envioRps.VlIss = rpsItem.Element(XName.Get("VlIss", "NFe")).Value;
            _envioRps.VlIssRet = rpsItem.Element(XName.Get("VlIssRet", "NFe")).Value;
            _envioRps.CpfCnpTom = rpsItem.Element(XName.Get("CpfCnpTom", "NFe")).Value;
            _envioRps.RazSocTom = rpsItem.Element(XName.Get("RazSocTom", "NFe")).Value;
            _envioRps.TipoLogtom = rpsItem.Element(XName.Get("TipoLogtom", "NFe")).Value;
            _envioRps.LogTom = rpsItem.Element(XName.Get("LogTom", "NFe")).Value;
            _envioRps.NumEndTom = rpsItem.Element(XName.Get("NumEndTom", "NFe")).Value;
            _envioRps.ComplEndTom = rpsItem.Element(XName.Get("ComplEndTom", "NFe")).Value;
            _envioRps.BairroTom = rpsItem.Element(XName.Get("BairroTom", "NFe")).Value;
            _envioRps.MunTom = rpsItem.Element(XName.Get("MunTom", "NFe")).Value;
            _envioRps.SiglaUFTom = rpsItem.Element(XName.Get("SiglaUFTom", "NFe")).Value;
            _envioRps.CepTom = rpsItem.Element(XName.Get("CepTom", "NFe")).Value;
            _envioRps.Telefone = rpsItem.Element(XName.Get("Telefone", "NFe")).Value;
            // From InscricaoMunicipal down to Email1 the fields are optional and become null when
            // absent. The tomador fields above them are required.
            _envioRps.InscricaoMunicipal = rpsItem.Element(XName.Get("InscricaoMunicipal", "NFe"))?.Value;
            _envioRps.TipoLogLocPre = rpsItem.Element(XName.Get("TipoLogLocPre", "NFe"))?.Value;
            _envioRps.LogLocPre = rpsItem.Element(XName.Get("LogLocPre", "NFe"))?.Value;
            _envioRps.NumEndLocPre = rpsItem.Element(XName.Get("NumEndLocPre", "NFe"))?.Value;
            _envioRps.ComplEndLocPre = rpsItem.Element(XName.Get("ComplEndLocPre", "NFe"))?.Value;
            _envioRps.BairroLocPre = rpsItem.Element(XName.Get("BairroLocPre", "NFe"))?.Value;
            _envioRps.MunLocPre = rpsItem.Element(XName.Get("MunLocPre", "NFe"))?.Value;
            _envioRps.SiglaUFLocpre = rpsItem.Element(XName.Get("SiglaUFLocpre", "NFe"))?.Value;
            _envioRps.CepLocPre = rpsItem.Element(XName.Get("CepLocPre", "NFe"))?.Value;
            _envioRps.Email1 = rpsItem.Element(XName.Get("Email1", "NFe"))?.Value;

            _rpsEnvio.SDTRPS.Reg20 = new[] { _envioRps };

            // Reg30, Reg40 and Reg60_RTC are looked up as children of the Reg20Item itself, not of
            // Reg20 or SDTRPS.
            XElement reg30 = rpsItem.Element(XName.Get("Reg30", "NFe"));
            XElement reg40 = rpsItem.Element(XName.Get("Reg40", "NFe"));
            XElement reg50 = rpsItem.Element(XName.Get("Reg50", "NFe"));
            XElement reg60 = rpsItem.Element(XName.Get("Reg60_RTC", "NFe"));

            // Declared outside the Reg40 block so that the number of mapped Reg40 items is still
            // available when the Reg90 footer is filled.
            int ctrItem40 = 0;

            //Obtem Lista de itens de tributos
            if (reg30 != null)
            {
                var reg30Itens = reg30.Elements(XName.Get("Reg30Item", "NFe"));
                var ctr = 0;

                // The array is sized with Count() and then filled by index as the same Elements
                // sequence is enumerated a second time. For example, three Reg30Item elements give
                // positions 0, 1 and 2.
                _rpsEnvio.SDTRPS.Reg20[0].Reg30 = new SDTRPSReg20ItemReg30Item[reg30Itens.Count()];

                foreach (var item30 in reg30Itens)
                {
                    SDTRPSReg20ItemReg30Item _envioItem30 = new SDTRPSReg20ItemReg30Item
                    {
                        TributoSigla = item30.Element(XName.Get("TributoSigla", "NFe")).Value,
                        TributoAliquota = item30.Element(XName.Get("TributoAliquota", "NFe")).Value,
                        TributoValor = item30.Element(XName.Get("TributoValor", "NFe")).Value
                    };

                    // TributoCST and TributoIdRet are copied only when the sigla is exactly "PIS"
                    // or "COFINS" (case-sensitive). Other tributes leave them null.
                    if (_envioItem30.TributoSigla == "PIS" || _envioItem30.TributoSigla == "COFINS")
                    {
                        _envioItem30.TributoCST = item30.Element(XName.Get("TributoCST", "NFe"))?.Value;
                        _envioItem30.TributoIdRet = item30.Element(XName.Get("TributoIdRet", "NFe"))?.Value;
                    }

                    _rpsEnvio.SDTRPS.Reg20[0].Reg30[ctr] = _envioItem30;
                    ctr += 1;
                }
            }

            if (reg40 != null)
            {
                var reg40Itens = reg40.Elements(XName.Get("Reg40Item", "NFe"));

                // A Reg40 element with no Reg40Item children yields an empty array, and ctrItem40
                // stays 0.
                _rpsEnvio.SDTRPS.Reg20[0].Reg40 = new SDTRPSReg20ItemReg40Item[reg40Itens.Count()];

                foreach (var item40 in reg40Itens)
                {
                    SDTRPSReg20ItemReg40Item item40Envio = new SDTRPSReg20ItemReg40Item
                    {
                        SiglaCpoAdc = item40.Element(XName.Get("SiglaCpoAdc", "NFe"))?.Value,
                        ConteudoCpoAdc = item40.Element(XName.Get("ConteudoCpoAdc", "NFe"))?.Value
                    };

                    _rpsEnvio.SDTRPS.Reg20[0].Reg40[ctrItem40] = item40Envio;

                    ctrItem40 += 1;
                }
            }

            // Reg60_RTC must be present, because reg60 is dereferenced without a null check; only
            // its child elements are optional. CST and cClassTrib are read directly under
            // Reg60_RTC and placed into gIBSCBS.
            var reg60Envio = new SDTRPSReg20ItemReg60_RTC
            {
                Finalidade = reg60.Element(XName.Get("Finalidade", "NFe"))?.Value,
                IndConsFin = reg60.Element(XName.Get("IndConsFin", "NFe"))?.Value,
                IndDest = reg60.Element(XName.Get("IndDest", "NFe"))?.Value,
                IndOpeOne = reg60.Element(XName.Get("IndOpeOne", "NFe"))?.Value,
                IndCodOpe = reg60.Element(XName.Get("IndCodOpe", "NFe"))?.Value,
                gIBSCBS = new SDTRPSReg20ItemReg60_RTCgIBSCBS
                {
                    CST = reg60.Element(XName.Get("CST", "NFe"))?.Value,
                    CClassTrib = reg60.Element(XName.Get("cClassTrib", "NFe"))?.Value
                }
            };

            _rpsEnvio.SDTRPS.Reg20[0].Reg60_RTC = reg60Envio;

            SDTRPSReg90 _envioRodape = new SDTRPSReg90();
            // Reg90 must be present with all seven of the following children. QtdReg30 is copied
            // from the XML as-is and is not recounted.
            XElement reg90 = sdsrps.Element(XName.Get("Reg90", "NFe"));

            _envioRodape.QtdRegNormal = reg90.Element(XName.Get("QtdRegNormal", "NFe")).Value;
            _envioRodape.ValorNFS = reg90.Element(XName.Get("ValorNFS", "NFe")).Value;
            _envioRodape.ValorISS = reg90.Element(XName.Get("ValorISS", "NFe")).Value;
            _envioRodape.ValorDed = reg90.Element(XName.Get("ValorDed", "NFe")).Value;
            _envioRodape.ValorIssRetTom = reg90.Element(XName.Get("ValorIssRetTom", "NFe")).Value;
            _envioRodape.QtdReg30 = reg90.Element(XName.Get("QtdReg30", "NFe")).Value;
            _envioRodape.ValorTributos = reg90.Element(XName.Get("ValorTributos", "NFe")).Value;
            // QtdReg40 comes from the items actually mapped, not from the XML. For example, two
            // Reg40Item elements give "2". With zero items the field is left unassigned.
            if (ctrItem40 > 0)
                _envioRodape.QtdReg40 = ctrItem40.ToString();

            _rpsEnvio.SDTRPS.Reg90 = _envioRodape;

            return _rpsEnvio;
        }

        #endregion

        /// <summary>
        /// Método que trata o webservice de retorno e envio e devolve o retorno para o sistema
        /// </summary>
        /// <returns></returns>
        public RetornoEnvioLoteNFSe ObterRetornoServicoLote()
        {
            // Builds the result from retServico, so it needs a prior successful send. Each
            // description is appended after a space; messages "A" and "B" give " A B".
            RetornoEnvioLoteNFSe retornoEnvio = new RetornoEnvioLoteNFSe();

            foreach (var message in retServico.Messages)
            {
                retornoEnvio.MensagemRetorno = retornoEnvio.MensagemRetorno + " " + message.Description;
            }

            retornoEnvio.Protocolo = retServico.Protocolo;

            // An empty or missing Protocolo marks the result as an error, whatever the messages
            // say.
            if (string.IsNullOrEmpty(retornoEnvio.Protocolo))
                retornoEnvio.Erro = true;

            return retornoEnvio;
        }

        /// <summary>
        /// Método que realiza o retorno do serviço no processo GERAÇÃO DE NOTA
        /// </summary>
        /// <param name="loteEnviado"></param>
        /// <returns></returns>
        public RetornoEnvioLoteNFSe ObterRetornoServicoGerarNF(LoteNFSe loteEnviado)
        {
            // Same mapping as ObterRetornoServicoLote, except each description is followed by a
            // space: "A" and "B" give "A B ".
            RetornoEnvioLoteNFSe retornoEnvio = new RetornoEnvioLoteNFSe();

            foreach (var message in retServico.Messages)
            {
                retornoEnvio.MensagemRetorno = retornoEnvio.MensagemRetorno + message.Description + " ";
            }

            retornoEnvio.Protocolo = retServico.Protocolo;
            
            if (string.IsNullOrEmpty(retornoEnvio.Protocolo))
                retornoEnvio.Erro = true;

            return retornoEnvio;
        }

        /// <summary>
        /// Sends with the given processing type and then reads retServico. Errors are wrapped a
        /// second time, so the final message embeds the text produced by TratarMensagensErro.
        /// </summary>
        public RetornoEnvioLoteNFSe TransmitirEnviarLote(TipoProcessamento tipoProcessamento, LoteNFSe loteTransmitir)
        {
            try
            {
                ComunicarWebServiceEnvio(tipoProcessamento, loteTransmitir);

                return ObterRetornoServicoLote();
            }
            catch (Exception ex)
            {
                throw new ApplicationException(
                    $"Ocorreram problemas 'TransmitirEnvioNota' ao enviar o rps. \n Mensagem: {ex.Message}");
            }
        }

        /// <summary>
        /// Always sends as GerarNota. Any type check in ComunicarWebServiceEnvio therefore always
        /// passes.
        /// </summary>
        public RetornoEnvioLoteNFSe TransmitirGerarNota(LoteNFSe loteTransmitir)
        {
            try
            {
                ComunicarWebServiceEnvio(TipoProcessamento.GerarNota, loteTransmitir);

                return ObterRetornoServicoGerarNF(loteTransmitir);
            }
            catch (Exception ex)
            {
                throw new ApplicationException($"Ocorreram problemas 'TransmitirEnvioNota' ao enviar o rps. \n Mensagem: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns nothing. The parsed outcome is stored and must be read afterwards with
        /// ObterRetornoLinkImpressao.
        /// </summary>
        public void EnviarSolicitacaoLinkImpressao(string _xmlLinkImpressao)
        {
            try
            {
                string retornoWs = ComunicarWebServiceLinkImpressao(_xmlLinkImpressao);

                SetarRetornoLinkImpressao(retornoWs);
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Ocorreram problemas 'EnviarSolicitacaoLinkImpressao' ao enviar solicitação.\n" + ex.Message);
            }
        }

        /// <summary>
        /// Every field starts as an empty string with Erro false, so the branches below only set
        /// what differs.
        /// </summary>
        private void SetarRetornoLinkImpressao(string xmlRetorno)
        {
            RetornoEnvioLoteNFSe retornoLink = new RetornoEnvioLoteNFSe()
            {
                Erro = false,
                MensagemRetorno = string.Empty,
                Protocolo = string.Empty,
                RetNotaXMLAutorizado = string.Empty,
                XmlReciboProtocolo = string.Empty
            };

            try
            {
                // A null or empty reply is stored as an error and the method returns before any
                // parsing.
                if (string.IsNullOrEmpty(xmlRetorno))
                {
                    retornoLink.Erro = true;
                    retornoLink.MensagemRetorno = "XML de Retorno Vazio!";
                    retLinkImpressao = retornoLink;
                    return;
                }

                XDocument xmlDoc = XDocument.Parse(xmlRetorno);
                XElement raiz = xmlDoc.Root;

                XElement sucessoNode = raiz.Element(XName.Get("Sucesso", "NFe"));
                bool sucesso;
                // TryParse leaves sucesso false when Sucesso is missing or is not "true"/"false"
                // in any letter case. For example, "True" gives true, while "1" or an absent node
                // send control to the error branch.
                bool.TryParse(sucessoNode?.Value, out sucesso);

                if (!sucesso)
                {
                    retornoLink.Erro = true;
                    XElement messageNode = raiz.Element(XName.Get("Message", "NFe"));
                    // When Message or its children are missing, the values are null and the text
                    // becomes "Código:  - Descrição: ".
                    string codigoRetorno = messageNode?.Element(XName.Get("Id", "NFe"))?.Value;
                    string descricaoRetorno = messageNode?.Element(XName.Get("Description", "NFe"))?.Value;

                    retornoLink.MensagemRetorno = "Código: " + codigoRetorno + " - Descrição: " + descricaoRetorno;
                }
                else
                {
                    XElement listaNotas = raiz.Element(XName.Get("Lista_Notas", "NFe"));
                    // Only the first Nota under Lista_Notas is used. If Lista_Notas is missing,
                    // nota is null and the not-found error below is recorded.
                    XElement nota = listaNotas?.Element(XName.Get("Nota", "NFe"));

                    if (nota != null)
                    {
                        string linkImpressao = nota.Element(XName.Get("LinkImpressao", "NFe"))?.Value;

                        retornoLink.MensagemRetorno = "Consulta Link de Impressão efetuada com sucesso!";
                        // The whole Nota element is kept as XML text, and the link is copied into
                        // both Protocolo and XmlReciboProtocolo. A missing LinkImpressao leaves
                        // both null while Erro stays false.
                        retornoLink.RetNotaXMLAutorizado = nota.ToString();
                        retornoLink.Protocolo = linkImpressao;
                        retornoLink.XmlReciboProtocolo = linkImpressao;
                    }
                    else
                    {
                        retornoLink.Erro = true;
                        retornoLink.MensagemRetorno = "Não encontrado link de impressão da nota";
                    }
                }

                retLinkImpressao = retornoLink;
            }
            catch (Exception ex)
            {
                // Malformed XML ends up here. EnviarSolicitacaoLinkImpressao then wraps this
                // exception again with its own prefix.
                throw new ApplicationException("Erro ao tratar retorno Link Impressão: " + ex.Message);
            }
        }

        public RetornoEnvioLoteNFSe ObterRetornoLinkImpressao()
        {
            // Returns null if no link request has completed on this instance.
            return retLinkImpressao;
        }
    }
}
