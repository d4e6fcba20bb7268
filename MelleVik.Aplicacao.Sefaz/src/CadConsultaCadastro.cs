/*
 * Queries a taxpayer registry web service over SOAP and turns its XML reply into a
 * RetConsultaCadastro. The constructor gets a client from the factory and binds it to the URL and
 * the client certificate. When the state code is "MG" it gets a dedicated client; otherwise the
 * client depends on the emitter's schema version. RealizaConsultaCadastro then runs one of three
 * senders. Each sender parses the request XML, optionally attaches a proxy, calls the service and
 * stores the reply text in retornoXmlConsultCadastro. A reader then parses that shared field: MG
 * replies are read directly, and the others go through LeXmlRetornoConsulta and then
 * VerificaStatusRetorno.
 */
using System;
using System.Xml.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web.Services.Protocols;
using System.Xml;
using MelleVik.Aplicacao.Sefaz.FabricaWebService;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Aplicacao.Sefaz
{
    public class CadConsultaCadastro
    {
        /// <summary>
        /// Compared with "MG" in the constructor and again in RealizaConsultaCadastro, so it
        /// decides both the client type and the reader. It is also converted by
        /// Util.ObtemCodEstadoIbge for the header's cUF.
        /// </summary>
        private readonly string siglaEstado;
        private readonly string inscriEstadual;
        private readonly string cnpjContribuinte;
        private readonly string cpfContribuinte;
        private readonly Emitente emitente;
        /// <summary>
        /// Each sender casts this client to the concrete generated type it expects, so the
        /// factory's choice must match the sender that RealizaConsultaCadastro picks; otherwise the
        /// cast throws InvalidCastException.
        /// </summary>
        private SoapHttpClientProtocol consultCadastro;
        /// <summary>
        /// Written only by the senders and read only by the readers. It stays null if no sender
        /// stored a reply, and XDocument.Parse then throws in the reader.
        /// </summary>
        private string retornoXmlConsultCadastro;
        private ConfiguracaoProxy configProxy;
        /// <summary>
        /// Public and assignable after construction; each sender parses it only when called, so a
        /// change made before RealizaConsultaCadastro is what gets sent.
        /// </summary>
        public string xmlConsultaCadastro;

        /// <summary>
        /// codEstado must not be null because Equals is called on it. Outside the MG branch,
        /// emitente must also not be null because its VersaoSchema is read. The certificate is
        /// added to the client's ClientCertificates so it is presented on the HTTPS connection.
        /// </summary>
        public CadConsultaCadastro(string codEstado, string inscricaoEstadual, string cnpjContribuinte, string cpfContribuinte, X509Certificate certificadoX509, string urlWebService, Emitente emitente, ConfiguracaoProxy _proxy, string _xmlConsultaCadastro)
        {
            siglaEstado = codEstado;
            inscriEstadual = inscricaoEstadual;
            this.cnpjContribuinte = cnpjContribuinte;
            this.cpfContribuinte = cpfContribuinte;
            this.emitente = emitente;
            configProxy = _proxy;
            xmlConsultaCadastro = _xmlConsultaCadastro;
            // The MG client must stay in step with RealizaConsultaCadastroMG, which casts it to
            // the V4_ConsultaCadastroMG type.
            if (siglaEstado.Equals("MG"))
                consultCadastro = new FabricaWebService.FabricaWebService().ObterConsultaCadastroMG();
            else
                consultCadastro = new FabricaWebService.FabricaWebService().ObterConsultaCadastro(this.emitente.VersaoSchema);
            consultCadastro.Url = urlWebService;
            consultCadastro.ClientCertificates.Add(certificadoX509);
        }


        /// <summary>
        /// The send step's exceptions go through TratarMensagensErro.TratarExcecoes and are
        /// rethrown with the original as the inner exception. The reading step is outside that try,
        /// so its errors reach the caller unchanged, including the ApplicationException for a
        /// rejected status.
        /// </summary>
        public RetConsultaCadastro RealizaConsultaCadastro()
        {
            try
            {
                if (siglaEstado.Equals("MG"))
                    RealizaConsultaCadastroMG();
                else
                {
                    // v3_10 and v4_00_BA share the consultaCadastro2 sender, and v4_00 uses the
                    // consultaCadastro sender. Any other version matches no case, so nothing is
                    // sent and the reader later fails on the null reply.
                    switch (emitente.VersaoSchema)
                    {
                        case VersaoSchema.v3_10:
                        case VersaoSchema.v4_00_BA:
                            RealizaConsultaCadastro2();
                            break;
                        case VersaoSchema.v4_00:
                            RealizaConsultaCadastro4();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                string erro = TratarMensagensErro.TratarExcecoes(ex);
                throw new Exception(erro, ex);
            }


            // The same MG test picks the reader that matches how the chosen sender stored the
            // reply.
            if (siglaEstado.Equals("MG"))
                return VerificaRetConsultaCadastroMG();
            else
                return VerificaRetConsultaCadastro();
        }


        /// <summary>
        /// Unlike the other two senders, this one does not set
        /// ServicePointManager.SecurityProtocol, so whatever process-wide value is already in
        /// effect applies.
        /// </summary>
        private void RealizaConsultaCadastro2()
        {
            //Define o cabeçalho da mensagem
            try
            {
                NFeConsultaCadastro2.CadConsultaCadastro2 servico2 = (NFeConsultaCadastro2.CadConsultaCadastro2)consultCadastro;

                // The header carries versaoDados "2.00" and the state's numeric code as text in
                // cUF.
                servico2.nfeCabecMsgValue = new NFeConsultaCadastro2.nfeCabecMsg
                {
                    versaoDados = "2.00",
                    cUF = Util.ObtemCodEstadoIbge(siglaEstado).ToString()
                };

                // Parsing before any proxy or network work means malformed request XML fails
                // before a connection is attempted.
                XDocument xml = XDocument.Parse(xmlConsultaCadastro, LoadOptions.None);

                // With UsaPorta the proxy uses the address and PortaProxy. Otherwise it uses the
                // trimmed address with bypass for local addresses turned on.
                if (configProxy != null && configProxy.UsaProxy)
                {
                    var nc = new NetworkCredential(configProxy.Usuario, configProxy.Senha);
                    IWebProxy wp = configProxy.UsaPorta ? new WebProxy(configProxy.Endereco.Trim(), configProxy.PortaProxy) : new WebProxy(configProxy.Endereco.Trim(), true);
                    // Credentials are attached only when authentication is required and the user
                    // name is not blank; otherwise the proxy is used without credentials.
                    if (configProxy.RequerAutenticacao)
                    {
                        if (!string.IsNullOrEmpty(configProxy.Usuario) && configProxy.Usuario.Trim().Length > 0)
                            wp.Credentials = nc;
                    }
                    servico2.Proxy = wp;
                }



                // The XDocument root is reloaded as an XmlDocument because the generated operation
                // takes a System.Xml node; the whole document is passed.
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml.Root.ToString());

                XmlNode node = servico2.consultaCadastro2(doc);
                retornoXmlConsultCadastro = node.OuterXml;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Follows the same steps as RealizaConsultaCadastro2, but sets the security protocol
        /// first, sends no header and calls consultaCadastro.
        /// </summary>
        private void RealizaConsultaCadastro4()
        {
            try
            {
                // ServicePointManager.SecurityProtocol is process-wide, so this value also applies
                // to later requests from any other code in the process.
                ServicePointManager.SecurityProtocol = Util.DefinirProtocoloSeguranca(emitente, TipoWebService.WS_ConsultaCadastroDFe);

                V4_ConsultaCadastro.CadConsultaCadastro4 servico2 = (V4_ConsultaCadastro.CadConsultaCadastro4)consultCadastro;

                XDocument xml = XDocument.Parse(xmlConsultaCadastro, LoadOptions.None);

                if (configProxy != null && configProxy.UsaProxy)
                {
                    var nc = new NetworkCredential(configProxy.Usuario, configProxy.Senha);
                    IWebProxy wp = configProxy.UsaPorta ? new WebProxy(configProxy.Endereco.Trim(), configProxy.PortaProxy) : new WebProxy(configProxy.Endereco.Trim(), true);
                    if (configProxy.RequerAutenticacao)
                    {
                        if (!String.IsNullOrEmpty(configProxy.Usuario) && configProxy.Usuario.Trim().Length > 0)
                            wp.Credentials = nc;
                    }
                    servico2.Proxy = wp;
                }



                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml.Root.ToString());

                XmlNode node = servico2.consultaCadastro(doc);
                retornoXmlConsultCadastro = node.OuterXml;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void RealizaConsultaCadastroMG()
        {
            try
            {
                // Sets the security protocol, a header with versaoDados "2.00", and the request
                // wrapped in nfeDadosMsg.Any; the reply arrives as an object array.
                ServicePointManager.SecurityProtocol = Util.DefinirProtocoloSeguranca(emitente, TipoWebService.WS_ConsultaCadastroDFe);

                V4_ConsultaCadastroMG.CadConsultaCadastro4 servicoMG = (V4_ConsultaCadastroMG.CadConsultaCadastro4)consultCadastro;

                servicoMG.nfeCabecMsgValue = new V4_ConsultaCadastroMG.nfeCabecMsg
                {
                    versaoDados = "2.00",
                    cUF = Util.ObtemCodEstadoIbge(siglaEstado).ToString()
                };

                XDocument xml = XDocument.Parse(xmlConsultaCadastro, LoadOptions.None);



                if (configProxy != null && configProxy.UsaProxy)
                {
                    var nc = new NetworkCredential(configProxy.Usuario, configProxy.Senha);
                    IWebProxy wp = configProxy.UsaPorta ? new WebProxy(configProxy.Endereco.Trim(), configProxy.PortaProxy) : new WebProxy(configProxy.Endereco.Trim(), true);
                    if (configProxy.RequerAutenticacao)
                    {
                        if (!string.IsNullOrEmpty(configProxy.Usuario) && configProxy.Usuario.Trim().Length > 0)
                            wp.Credentials = nc;
                    }
                    servicoMG.Proxy = wp;
                }



                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml.Root.ToString());

                V4_ConsultaCadastroMG.nfeDadosMsg nfeDadosMsg = new V4_ConsultaCadastroMG.nfeDadosMsg();
                nfeDadosMsg.Any = new XmlNode[] { doc };

                // Each element is cast to XmlNode[], and the third node of each array longer than
                // two is kept. For example, [[a,b],[x,y,z]] stores z's OuterXml. If several arrays
                // qualify, the last one wins; if none does, the field stays null. An element of
                // another type makes the cast throw.
                object[] data = servicoMG.consultaCadastro(nfeDadosMsg);
                if (data != null && data.Length > 0)
                {
                    foreach (var movimentoOuCabec in data)
                    {
                        var xnds = (XmlNode[])movimentoOuCabec;

                        if (xnds.Length > 2)
                            retornoXmlConsultCadastro = xnds[2].OuterXml;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// ApplicationException, which here only comes from VerificaStatusRetorno, is rethrown
        /// keeping just its message. Any other error becomes a plain Exception with the stack trace
        /// text appended to the message.
        /// </summary>
        private RetConsultaCadastro VerificaRetConsultaCadastro()
        {
            try
            {
                RetConsultaCadastro retorno = LeXmlRetornoConsulta();
                VerificaStatusRetorno(retorno.statusConsulta, retorno.mensagemRetorno);
                return retorno;
            }
            catch (ApplicationException ex)
            {
                throw new ApplicationException(string.Format("{0}", ex.Message));
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0} - StackTrace: {1}", ex.Message, ex.StackTrace));
            }
        }


        /// <summary>
        /// Reads cStat, UF and xMotivo directly under the reply's root, not under infCad. It never
        /// calls VerificaStatusRetorno, so any status is returned without throwing. A missing
        /// element makes .Value throw, which is rethrown as an Exception with the stack trace text.
        /// </summary>
        private RetConsultaCadastro VerificaRetConsultaCadastroMG()
        {
            try
            {
                RetConsultaCadastro retorno = new RetConsultaCadastro();


                XDocument xmlRetorno = XDocument.Parse(retornoXmlConsultCadastro);
                XElement element = xmlRetorno.Root;

                //Pega o elemento infCad
                string ns = @"http://www.portalfiscal.inf.br/nfe";
                XElement elementoComRetornoDaConsultaMG = element.Element(XName.Get("infCad", ns));

                XElement elementoStatus = element.Element(XName.Get("cStat", ns));
                XElement elementoUF = element.Element(XName.Get("UF", ns));
                XElement elementoXmotivo = element.Element(XName.Get("xMotivo", ns));



                retorno.statusConsulta = elementoStatus.Value;
                retorno.ufRetorno = elementoUF.Value;
                // For status "259" the UF is appended to the reason: xMotivo "X" with UF "AB"
                // gives "X - AB".
                if (retorno.statusConsulta == "259")
                    retorno.mensagemRetorno = elementoXmotivo.Value + " - " + elementoUF.Value;
                else
                    retorno.mensagemRetorno = elementoXmotivo.Value;


                // The stored reply is wrapped in a retConsCad element in the nfe namespace by
                // string concatenation, so the resulting text is not parsed again.
                StringBuilder sb = new StringBuilder();
                sb.Append(@"<retConsCad xmlns=""http://www.portalfiscal.inf.br/nfe"">");
                sb.Append(retornoXmlConsultCadastro);
                sb.Append(@"</retConsCad>");
                retorno.xmlRetorno = sb.ToString();

                return retorno;
            }
            catch (ApplicationException ex)
            {
                throw new ApplicationException(ex.Message);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - StackTrace: " + ex.StackTrace);
            }
        }



        /// <summary>
        /// Looks for infCons under the root and reads cStat, UF and xMotivo from it. Every failure,
        /// including the missing-infCons ApplicationException and a missing child's null reference,
        /// is caught below and turned into a plain Exception with the read-problem prefix.
        /// </summary>
        private RetConsultaCadastro LeXmlRetornoConsulta()
        {
            RetConsultaCadastro retorno = new RetConsultaCadastro();

            try
            {
                XDocument xmlRetorno = XDocument.Parse(retornoXmlConsultCadastro);
                XElement element = xmlRetorno.Root;

                //Pega o elemento infCons
                XElement elementoComRetornoDaConsulta = element.Element("{http://www.portalfiscal.inf.br/nfe}infCons");
                if (elementoComRetornoDaConsulta == null)
                    throw new ApplicationException("Elemento infCons não encontrado");

                XElement elementoStatus = elementoComRetornoDaConsulta.Element("{http://www.portalfiscal.inf.br/nfe}cStat");
                XElement elementoUF = elementoComRetornoDaConsulta.Element("{http://www.portalfiscal.inf.br/nfe}UF");
                XElement elementoXmotivo = elementoComRetornoDaConsulta.Element("{http://www.portalfiscal.inf.br/nfe}xMotivo");


                // Applies the same "259" rule as the MG reader: for that status the UF is appended
                // to the reason.
                retorno.statusConsulta = elementoStatus.Value;
                retorno.ufRetorno = elementoUF.Value;
                if (retorno.statusConsulta == "259")
                    retorno.mensagemRetorno = elementoXmotivo.Value + " - " + elementoUF.Value;
                else
                    retorno.mensagemRetorno = elementoXmotivo.Value;


                // Unlike the MG path, the reply text is kept unchanged, with no wrapping element.
                retorno.xmlRetorno = retornoXmlConsultCadastro;

                return retorno;
            }
            catch (Exception ex)
            {
                throw new Exception("Ocorreram problemas na leitura do Xml de Retorno. Erro: " + ex.Message);
            }
        }

        /// <summary>
        /// Only "111" and "112" pass. Any other code, including null, reaches default and throws an
        /// ApplicationException carrying the Sefaz message.
        /// </summary>
        private static void VerificaStatusRetorno(string codStatus, string mensagemRetorno)
        {
            //Cáculo realizado em cima do retorno do Status da Consulta.
            switch (codStatus)
            {
                //Valores do campo Status podem ser 111 ou 112. 
                //os demais indicam falha na consulta, e não são tratados.
                case "111": //consulta localizada para um unico contribuinte
                    break;
                case "112": //consulta feita atraves do cnpj e retorno com mais de um contribuinte
                    break;
                default:
                    throw new ApplicationException(mensagemRetorno);
            }
        }
    }

    /// <summary>
    /// statusConsulta holds the cStat text, ufRetorno holds UF, and mensagemRetorno holds xMotivo,
    /// with " - UF" appended for "259". xmlRetorno holds the reply, wrapped in retConsCad for MG.
    /// </summary>
    public class RetConsultaCadastro
    {
        public string statusConsulta;
        public string xmlRetorno;
        public string mensagemRetorno;
        public string ufRetorno;
    }
}
