/*
 * Looks up one NFS-e by its RPS number, series and type on the SmarAPD service, and maps the
 * answer to RetornoConsultaNFSe. ConsultarNFseRps builds the request itself, while
 * ConsultarNFseRpsXml sends XML the caller supplies. Both choose the transport by the emitter's
 * schema version: ver_203 uses the Abrasf24 client, and any other version uses NfseWSService with
 * a ConsultarNFSePorRps header. Each transport method stores the raw answer in _xmlRetornoConsulta
 * for the matching Obter method to parse, so the two must run in that order on the same instance.
 * ConverteXmlConsultaNFSePorRps reads a request in another namespace and rebuilds it with the same
 * request builder.
 */
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.WebServiceSmarApdSertaozinho;
using MelleVik.Aplicacao.NFSe.WSSmarApdSertaozinho;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.NFSe.SmarAPD
{
    public class ConsultaNotaRpsNFSeSmarApd : IConsultaNotaRpsNFSe, IConverteXmlNFSePadrao
    {
        private readonly string _urlWebService;
        private readonly X509Certificate2 _certificateX509;
        /// <summary>
        /// Raw answer from the last web service call. It is written by ConsumirWebService or
        /// ConsumirWebServiceV204 and read right after by the matching Obter method.
        /// </summary>
        private string _xmlRetornoConsulta;
        private readonly int _tipoAmbiente;
        private readonly Emitente _emitente;
        private readonly ConfiguracaoProxy _configProxy;

        /// <summary>
        /// Construtor
        /// </summary>
        /// <param name="emitente">Dados do emitente - Prestador</param>
        /// <param name="tipoAmbiente">Tipo do ambiente: 1-Produção / 2-Homologação</param>
        /// <param name="urlWebService">Url para até o Web Service</param>
        /// <param name="certificado">Certificado digital</param>
        /// <param name="configProxy">Configuração de proxy</param>
        public ConsultaNotaRpsNFSeSmarApd(Emitente emitente, int tipoAmbiente, string urlWebService, X509Certificate2 certificado, ConfiguracaoProxy configProxy)
        {
            _emitente = emitente;
            _tipoAmbiente = tipoAmbiente;
            _urlWebService = urlWebService;
            _certificateX509 = certificado;
            _configProxy = configProxy;
        }

        /// <summary>
        /// Passes tipo 0, which GerarXMLConsultaRPSSmarAPD turns into 1. A query for RPS 10 series
        /// "A" therefore sends Tipo 1. Exceptions, including those from the transport and parse
        /// steps, are rethrown from the catch block.
        /// </summary>
        public RetornoConsultaNFSe ConsultarNFseRps(int numeroRps, string serie)
        {
            try
            {
                var xmlConsulta = GerarXMLConsultaRPSSmarAPD(numeroRps, serie, 0);

                if (_emitente.VersaoNfse == VersaoSchemaNfse.ver_203)
                {
                    ConsumirWebServiceV204(xmlConsulta);
                    return ObterRetornoConsultaV204();
                }
                else
                {
                    ConsumirWebService(xmlConsulta);
                    return ObterRetornoConsulta();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Unlike ConsultarNFseRps, this method has no try block. Transport ApplicationExceptions
        /// and XML parse errors reach the caller directly. Both branches assign retornoConsulta, so
        /// the initial null is replaced before the return.
        /// </summary>
        public RetornoConsultaNFSe ConsultarNFseRpsXml(string xmlConsulta)
        {
            RetornoConsultaNFSe retornoConsulta = null;

            if (_emitente.VersaoNfse == VersaoSchemaNfse.ver_203)
            {
                ConsumirWebServiceV204(xmlConsulta);
                retornoConsulta = ObterRetornoConsultaV204();
            }
            else
            {
                ConsumirWebService(xmlConsulta);
                retornoConsulta = ObterRetornoConsulta();
            }

            return retornoConsulta;
        }

        /// <summary>
        /// Método para consumir o Web Service
        /// </summary>
        private void ConsumirWebService(string _xmlConsulta)
        {
            try
            {
                // Adds another process-wide certificate check on each call. It accepts the server
                // only when no SSL policy errors were reported.
                System.Net.ServicePointManager.ServerCertificateValidationCallback += delegate
                                                                                       (System.Object obj, X509Certificate certificate, X509Chain chain,
                                                                                        System.Net.Security.SslPolicyErrors errors)
                                                                                       {
                                                                                           return errors == System.Net.Security.SslPolicyErrors.None;
                                                                                       };

                // The header names the ConsultarNFSePorRps operation. Only this older transport
                // builds and sends a header.
                var mensagemXmlCabecalho = new CabecalhoSmarAPD(TipoWebServiceSmarAPD.ConsultarNFSePorRps).MensagemXml();

                using (NfseWSService webService = new NfseWSService())
                {
                    webService.Url = _urlWebService;

                    // Proxy rules match the V204 path: port only with UsaPorta, local addresses
                    // bypassed otherwise, credentials only when authentication is required and
                    // Usuario is not blank.
                    if (_configProxy != null && _configProxy.UsaProxy)
                    {
                        NetworkCredential credenciais = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                        IWebProxy proxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) :
                                                                    new WebProxy(_configProxy.Endereco.Trim(), true);

                        if (_configProxy.RequerAutenticacao)
                        {
                            if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                proxy.Credentials = credenciais;
                        }

                        webService.Proxy = proxy;
                    }


                    //insere o certificado digital do emitente na mensagem do web service
                    webService.ClientCertificates.Add(_certificateX509);

                    //monta a mensagem para envio
                    var cabItens = new input()
                    {
                        nfseCabecMsg = mensagemXmlCabecalho,
                        nfseDadosMsg = _xmlConsulta
                    };

                    // The answer XML comes back in outputXML and is kept for ObterRetornoConsulta.
                    var msgRetorno = webService.ConsultarNfsePorRps(cabItens);
                    _xmlRetornoConsulta = msgRetorno.outputXML;
                }

            }
            catch (Exception ex)
            {
                // The thrown ApplicationException carries only the text from TratarExcecoes, with
                // no inner exception.
                string mensagemErro = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagemErro);
            }
        }

        /// <summary>
        /// Método para consumir o Web Service versão 2.04
        /// </summary>
        private void ConsumirWebServiceV204(string _xmlConsulta)
        {
            try
            {
                System.Net.ServicePointManager.ServerCertificateValidationCallback += delegate
                                                                                               (System.Object obj, X509Certificate certificate, X509Chain chain,
                                                                                                System.Net.Security.SslPolicyErrors errors)
                                                                                               {
                                                                                                   return errors == System.Net.Security.SslPolicyErrors.None;
                                                                                               };

                // Sets the global TLS protocol for this municipality before the Abrasf24 client
                // connects. Other requests in the process are affected as well.
                System.Net.ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.Sertaozinho);

                using (Abrasf24 webService = new Abrasf24())
                {
                    webService.Url = _urlWebService;

                    if (_configProxy != null && _configProxy.UsaProxy)
                    {
                        NetworkCredential credenciais = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                        IWebProxy proxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) :
                                                                    new WebProxy(_configProxy.Endereco.Trim(), true);

                        if (_configProxy.RequerAutenticacao)
                        {
                            if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                proxy.Credentials = credenciais;
                        }

                        webService.Proxy = proxy;
                    }


                    //insere o certificado digital do emitente na mensagem do web service
                    webService.ClientCertificates.Add(_certificateX509);

                    // The 2.04 client takes the request XML string alone and returns the answer
                    // XML string directly.
                    _xmlRetornoConsulta = webService.consultarNfsePorRps(_xmlConsulta);
                }
            }
            catch (Exception ex)
            {
                string mensagemErro = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagemErro);
            }
        }

        /// <summary>
        /// Método que obtem os dados retornados
        /// </summary>
        /// <returns></returns>
        private RetornoConsultaNFSe ObterRetornoConsulta()
        {
            // Answer elements are looked up in the ABRASF nfse.xsd namespace, the same one the
            // request builder uses for its root. A ListaMensagemRetorno means the query failed;
            // otherwise a CompNfse is expected directly under the root.
            var retorno = new RetornoConsultaNFSe();

            var xDoc = XDocument.Parse(_xmlRetornoConsulta);

            //Resgata as informações do root do XML
            var xRoot = xDoc.Root;

            if (xRoot != null)
            {
                var nsAbrasf204 = "http://www.abrasf.org.br/nfse.xsd";
                if (xRoot.Element(XName.Get("ListaMensagemRetorno", "http://www.abrasf.org.br/nfse.xsd")) != null)
                {
                    var listMensagemRetorno =
                        xRoot.Element(XName.Get("ListaMensagemRetorno", "http://www.abrasf.org.br/nfse.xsd"));

                    var itensMensagemRetorno =
                        listMensagemRetorno.Elements(XName.Get("MensagemRetorno", "http://www.abrasf.org.br/nfse.xsd"));

                    if (itensMensagemRetorno != null)
                    {
                        foreach (var element in itensMensagemRetorno)
                        {
                            // Codigo and Mensagem must be present, or this throws
                            // NullReferenceException; a missing Correcao gives empty text.
                            // Messages are concatenated; for example,
                            // codes A and B give "Código: A - Mensagem: ... - Correção: ...
                            // Código: B - ...".
                            retorno.MensagemRetorno += $"Código: {element.Element(XName.Get("Codigo", nsAbrasf204)).Value} - ";
                            retorno.MensagemRetorno += $"Mensagem: {element.Element(XName.Get("Mensagem", nsAbrasf204)).Value} - ";
                            retorno.MensagemRetorno += $"Correção: {element.Element(XName.Get("Correcao", nsAbrasf204))?.Value} ";
                        }

                        // Erro becomes true whenever ListaMensagemRetorno is present, even if it
                        // holds no MensagemRetorno items.
                        retorno.Erro = true;
                    }
                }
                else
                {
                    // Walks CompNfse, Nfse, InfNfse, DeclaracaoPrestacaoServico,
                    // InfDeclaracaoPrestacaoServico, Rps and Status. If any step is missing, the
                    // next .Element call is made on null and throws NullReferenceException.
                    var compNfse = xRoot.Element(XName.Get("CompNfse", nsAbrasf204));

                    var nfse = compNfse.Element(XName.Get("Nfse", nsAbrasf204));

                    var infNfse = nfse.Element(XName.Get("InfNfse", nsAbrasf204));

                    var declPrestServ = infNfse.Element(XName.Get("DeclaracaoPrestacaoServico", nsAbrasf204));

                    var infDeclPrestServ = declPrestServ.Element(XName.Get("InfDeclaracaoPrestacaoServico", nsAbrasf204));

                    var rps = infDeclPrestServ.Element(XName.Get("Rps", nsAbrasf204));

                    var status = rps.Element(XName.Get("Status", nsAbrasf204));

                    // A non-numeric Status leaves situacaoRps at 0, so the note is not marked
                    // cancelled. Status "2" sets NotaCancelada. Status "1" leaves it at its
                    // default.
                    int.TryParse(status.Value, out var situacaoRps);

                    if (situacaoRps == 2)
                        retorno.NotaCancelada = true;

                    // XmlNotas receives the whole CompNfse on one line. MensagemRetorno is
                    // assigned, not appended, so it holds only the success text.
                    retorno.XmlNotas = compNfse.ToString(SaveOptions.DisableFormatting);
                    retorno.Erro = false;
                    retorno.MensagemRetorno = "A Nota Fiscal Autorizada";
                }
            }

            return retorno;
        }

        /// <summary>
        /// Método que obtem os dados retornados
        /// </summary>
        /// <returns></returns>
        private RetornoConsultaNFSe ObterRetornoConsultaV204()
        {
            // Mirrors ObterRetornoConsulta for the 2.04 answer. Error elements are matched by
            // local name without a namespace, and ?. on every child turns missing Codigo or
            // Mensagem into empty text instead of an exception.
            var retorno = new RetornoConsultaNFSe();

            var xDoc = XDocument.Parse(_xmlRetornoConsulta);

            //Resgata as informações do root do XML
            var xRoot = xDoc.Root;

            if (xRoot != null)
            {
                if (xRoot.Element(XName.Get("ListaMensagemRetorno")) != null)
                {
                    var listMensagemRetorno = xRoot.Element(XName.Get("ListaMensagemRetorno"));

                    var itensMensagemRetorno = listMensagemRetorno.Elements(XName.Get("MensagemRetorno"));

                    if (itensMensagemRetorno != null)
                    {
                        foreach (var element in itensMensagemRetorno)
                        {
                            retorno.MensagemRetorno += "Código: " + element.Element(XName.Get("Codigo"))?.Value + " - ";
                            retorno.MensagemRetorno += "Mensagem: " + element.Element(XName.Get("Mensagem"))?.Value + " - ";
                            retorno.MensagemRetorno += "Correção: " + element.Element(XName.Get("Correcao"))?.Value + " ";
                        }

                        retorno.Erro = true;
                    }
                }
                else
                {
                    var nsAbrasf202 = string.Empty;
                    var compNfse = xRoot.Element(XName.Get("CompNfse", nsAbrasf202));

                    var nfse = compNfse.Element(XName.Get("Nfse", nsAbrasf202));

                    var infNfse = nfse.Element(XName.Get("InfNfse", nsAbrasf202));

                    var declPrestServ = infNfse.Element(XName.Get("DeclaracaoPrestacaoServico", nsAbrasf202));

                    var infDeclPrestServ = declPrestServ.Element(XName.Get("InfDeclaracaoPrestacaoServico", nsAbrasf202));

                    var rps = infDeclPrestServ.Element(XName.Get("Rps", nsAbrasf202));

                    var status = rps.Element(XName.Get("Status", nsAbrasf202));

                    // Same rule as the older reader: "2" marks the note as cancelled, and
                    // unparsable text counts as 0.
                    int.TryParse(status.Value, out var situacaoRps);

                    if (situacaoRps == 2)
                        retorno.NotaCancelada = true;

                    retorno.XmlNotas = compNfse.ToString(SaveOptions.DisableFormatting);
                    retorno.Erro = false;
                    retorno.MensagemRetorno = "A Nota Fiscal Autorizada";
                }
            }

            return retorno;
        }

        /// <summary>
        /// Gera XML para consulta com o identificador RPS
        /// </summary>
        private string GerarXMLConsultaRPSSmarAPD(int numeroRps, string serie, int tipo)
        {
            // Builds the request with a UTF-8 XML declaration, the provider taken from _emitente,
            // and the given RPS identification. Example: numeroRps 15, serie "A", tipo 0 produce
            // Numero 15, Serie A, Tipo 1. Values are inserted as text without escaping.
            StringBuilder mensagemXml = new StringBuilder();

            // A tipo of 0 is replaced by 1. Any other value passes through unchanged, so 3 stays
            // 3.
            if (tipo == 0)
                tipo = 1; // forçando tipo RPS

            //Declaração de codificação
            mensagemXml.AppendLine(@"<?xml version=""1.0"" encoding=""UTF-8""?>");

            mensagemXml.AppendLine(@"<ConsultarNfseRpsEnvio xmlns=""http://www.abrasf.org.br/nfse.xsd"">");

            mensagemXml.AppendLine("<Prestador>");
            mensagemXml.AppendLine("<CpfCnpj><Cnpj>" + _emitente.CNPJ + "</Cnpj></CpfCnpj>");
            mensagemXml.AppendLine("<InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</InscricaoMunicipal>");
            mensagemXml.AppendLine("</Prestador>");

            mensagemXml.AppendLine("<IdentificacaoRps>");
            mensagemXml.AppendLine($"<Numero>{numeroRps}</Numero>");
            mensagemXml.AppendLine("<Serie>" + serie + "</Serie>");
            mensagemXml.AppendLine($"<Tipo>{tipo}</Tipo>");
            mensagemXml.AppendLine("</IdentificacaoRps>");

            mensagemXml.AppendLine("</ConsultarNfseRpsEnvio>");

            return mensagemXml.ToString();
        }

        /// <summary>
        /// Método que converte o XML Padrão para o formato do XML SmarAPD
        /// </summary>
        /// <param name="_xmlConsultaPadrao">xml a ser convertido</param>
        /// <returns>XML formatado para a prefeitura</returns>
        public string ConverteXmlConsultaNFSePorRps(string _xmlConsultaPadrao)
        {
            // Namespace of the incoming standard-format request. Every element lookup below uses
            // it, so a request in another namespace finds nothing.
            var _nameSpaceElm = "http://www.ixvinia.com.br/HostNFe";

            var stringBuilder = new StringBuilder();

            //Carregar o XMl PAdrão para a class XDocument
            XDocument xDocument = XDocument.Parse(_xmlConsultaPadrao);

            //Resgata as informações do root do XML
            var xRoot = xDocument.Root;

            //Retornar o objeto com o nome do elemento jUneamente com o nameSpace                        
            var prestador = xRoot.Element(XName.Get("Prestador", _nameSpaceElm));
            // Each lookup depends on the one before it. A missing Prestador, CpfCnpj or
            // IdentificacaoRps makes the next call throw NullReferenceException.
            var cpfCnpj = prestador.Element(XName.Get("CpfCnpj", _nameSpaceElm));
            var cnpj = cpfCnpj.Element(XName.Get("Cnpj", _nameSpaceElm));
            var inscricaoMunicipal = prestador.Element(XName.Get("InscricaoMunicipal", _nameSpaceElm));
            var identificacaoRps = xRoot.Element(XName.Get("IdentificacaoRps", _nameSpaceElm));
            var numero = identificacaoRps.Element(XName.Get("Numero", _nameSpaceElm));
            var serie = identificacaoRps.Element(XName.Get("Serie", _nameSpaceElm));
            var tipo = identificacaoRps.Element(XName.Get("Tipo", _nameSpaceElm));

            // Only Numero and Tipo from the input reach the output. The provider data comes from
            // _emitente, and the series is the fixed "00000". Convert.ToInt32 throws
            // FormatException on non-numeric text, and a Tipo of 0 becomes 1 in the builder.
            return GerarXMLConsultaRPSSmarAPD(Convert.ToInt32(numero.Value), ("00000"), Convert.ToInt32(tipo.Value));
        }

        public void SetarNotaFiscal(NotaFiscalServico notaFiscalServico)
        {
            var nota = notaFiscalServico;
        }
    }
}
