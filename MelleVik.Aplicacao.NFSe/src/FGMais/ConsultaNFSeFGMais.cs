/*
 * Queries the FGMais web service for an NFS-e by RPS number and document type and returns either a
 * link to the note or the service's message. The number and type come either directly from
 * ConsultarNfseRps or from a host-namespace XML parsed by ConsultarNfseRpsXml. Both methods store
 * them in fields and call ComunicarWebService, which sets TLS, an optional proxy and the client
 * certificate, calls ConsultaNfe and passes the reply to TratarRetorno. SetarDadosAcesso must
 * supply the user, password and prefeitura CNPJ first, because the fields are sent exactly as they
 * stand. Calls on one instance share these fields, so a document type read in one query carries
 * over into the next.
 */
namespace MelleVik.Aplicacao.NFSe.FGMais
{
    using System;
    using System.Net;
    using System.Net.Security;
    using System.Security.Cryptography.X509Certificates;
    using System.Xml.Linq;
    using MelleVik.Aplicacao.NFSe.Interfaces;
    using MelleVik.Modelo.Entidades;
    using MelleVik.Modelo.Entidades.NFSe;
    using MelleVik.Modelo.Tools;

    public class ConsultaNFSeFGMais : IConsultaNotaRpsNFSe, IConverteXmlNFSePadrao, IConsultaNotaRpsNFSeFGMais
    {
        // atributos de referencia ao webservice
        private readonly string _urlWebService;
        private readonly X509Certificate2 _certificateX509;
        private readonly int _tipoAmbiente;
        private readonly Emitente _emitente;
        private readonly ConfiguracaoProxy _configProxy;

        // atributos para envio da consulta
        private readonly string _cnpjEmitente;
        /// <summary>
        /// Hold the parameters of the most recent query and are not reset between calls.
        /// </summary>
        private int _numeroRps;
        private int _tipoDoc;
        private string _usuario;
        private string _senha;
        /// <summary>
        /// Given by the caller through SetarDadosAcesso, whereas the cancellation class derives it
        /// from the municipality code.
        /// </summary>
        private string _cnpjPrefeitura;
        private NotaFiscalServico _notaFiscal;
        private const string xmlnsHost = "http://www.ixvinia.com.br/HostNFe";

        /// <summary>
        /// The proxy setting is kept even when null, and ComunicarWebService tests it for null
        /// itself. A null emitente throws while the CNPJ is formatted.
        /// </summary>
        public ConsultaNFSeFGMais(Emitente emitente, int tipoAmbiente, string urlWebService, X509Certificate2 certificadoX509, ConfiguracaoProxy configProxy)
        {
            _emitente = emitente;
            _tipoAmbiente = tipoAmbiente;
            _urlWebService = urlWebService;
            _certificateX509 = certificadoX509;
            _configProxy = configProxy;
            _cnpjEmitente = Utils.FormatarCNPJ(_emitente.CNPJ);
        }

        /// <summary>
        /// Only the number is set here. _tipoDoc keeps the value from an earlier
        /// ConsultarNFseRpsXml call, or falls back to 2 if there was none.
        /// </summary>
        public RetornoConsultaNFSe ConsultarNFseRps(int numeroRps, string serie)
        {
            _numeroRps = numeroRps;
            if (_tipoDoc == 0)
                _tipoDoc = 2;
            return ComunicarWebService();
        }

        public RetornoConsultaNFSe ConsultarNFseRpsXml(string xmlConsulta)
        {
            try
            {
                XDocument xdoc = XDocument.Parse(xmlConsulta);
                XElement xmlPadrao = xdoc.Root;
                // If IdentificacaoRps is missing, xmlIdRps is null and the next line throws, which
                // reaches the caller as a plain Exception.
                XElement xmlIdRps = xmlPadrao.Element(XName.Get("IdentificacaoRps", xmlnsHost));
                // TryParse writes 0 on failure, so a missing or non-numeric Numero is sent as "0".
                // Likewise a Tipo of "abc" becomes 0 and is then replaced by 2, while a Tipo of
                // "1" is sent as "1".
                Int32.TryParse(xmlIdRps.Element(XName.Get("Numero", xmlnsHost))?.Value, out _numeroRps);
                Int32.TryParse(xmlIdRps.Element(XName.Get("Tipo", xmlnsHost))?.Value, out _tipoDoc);
                if(_tipoDoc==0)
                    _tipoDoc = 2;

                return ComunicarWebService();
            }
            catch (Exception ex)
            {
                // Only the message text is passed on to the caller, in a plain Exception.
                throw new Exception(ex.Message);
            }            
        }

        public void SetarDadosAcesso(string usuario, string senha, string cnpjPrefeitura)
        {
            _usuario = usuario;
            _senha = senha;
            _cnpjPrefeitura = cnpjPrefeitura;
        }

        private RetornoConsultaNFSe ComunicarWebService()
        {
            try
            {
                // SecurityProtocol is process-wide, so this also affects other connections in the
                // same process.
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.FGMais);

                using (FGMaisConsulta.producao.webservice neInter = new FGMaisConsulta.producao.webservice())
                {                    
                    neInter.Url = this._urlWebService;

                    if (_configProxy != null && _configProxy.UsaProxy)
                    {
                        NetworkCredential nc = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                        // With UsaPorta the proxy uses the address and port; otherwise it uses the
                        // address alone, with local addresses bypassed.
                        WebProxy wp = (_configProxy.UsaPorta) ?
                            new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) :
                            new WebProxy(_configProxy.Endereco.Trim(), true);
                        if (_configProxy.RequerAutenticacao)
                        {
                            // Credentials are attached only when authentication is required and
                            // the user name is not blank.
                            if (!String.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                            {
                                wp.Credentials = nc;
                            }
                        }

                        neInter.Proxy = wp;
                    }

                    neInter.ClientCertificates.Add(this._certificateX509);

                    // Number and type are sent as text, so RPS 15 of type 2 goes as "15" and "2",
                    // after the user, password, prefeitura CNPJ and formatted emitente CNPJ.
                    var result = neInter.ConsultaNfe(_usuario, _senha, this._cnpjPrefeitura, _cnpjEmitente, _numeroRps.ToString(), _tipoDoc.ToString());
                    return TratarRetorno(result);
                }                
            }
            catch (Exception ex)
            {
                // Any error is turned into a message by TratarMensagensErro.TratarExcecoes and
                // rethrown as ApplicationException.
                var mensagem = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagem);
            }

        }

        private RetornoConsultaNFSe TratarRetorno(Array retorno)
        {
            // Starts out as an error. NotaCancelada and XmlNotas are never changed in this method,
            // so they stay false and empty in every outcome.
            var retornoWs = new RetornoConsultaNFSe
            {
                Erro = true,
                MensagemRetorno = string.Empty,
                NotaCancelada = false,
                XmlNotas = string.Empty
            };
            try
            {
                // Only the first element is read. A link is XML-escaped before it is stored (for
                // example, & becomes &amp;). Any other text is stored raw, and Erro stays true.
                if (((FGMaisConsulta.producao.ConsultaNfe[])retorno)[0].okk.ToString().StartsWith("http"))
                {
                    string linkNfse = ((FGMaisConsulta.producao.ConsultaNfe[])retorno)[0].okk.ToString();
                    retornoWs.Erro = false;
                    retornoWs.MensagemRetorno = System.Security.SecurityElement.Escape(linkNfse);

                }
                else
                    retornoWs.MensagemRetorno = ((FGMaisConsulta.producao.ConsultaNfe[])retorno)[0].okk.ToString();

                return retornoWs;
            }
            catch (Exception ex)
            {
                throw new ApplicationException(ex.Message);
            }
        }

        /// <summary>
        /// Parses the XML and returns its root element serialized again by XElement.ToString, which
        /// leaves out any XML declaration and indents the output. Invalid XML throws from Parse.
        /// </summary>
        public string ConverteXmlConsultaNFSePorRps(string _xmlConsultaPadrao)
        {
            string TXmlns = ConsultaNFSeFGMais.xmlnsHost;

            XDocument xmlDoc = XDocument.Parse(_xmlConsultaPadrao);
            XElement raiz = xmlDoc.Root;

            if (raiz == null)
                throw new ApplicationException(string.Format("Não foi possível determinar elemento ConsultarNfseRpsEnvio: {0}", _xmlConsultaPadrao));

            XElement XMLPrestadorPadrao = raiz.Element(XName.Get("Prestador", TXmlns));
            XElement XMLIdRpsPadrao = raiz.Element(XName.Get("IdentificacaoRps", TXmlns));
           
            return raiz.ToString();
        }

        public void SetarNotaFiscal(NotaFiscalServico notaFiscalServico)
        {
            _notaFiscal = notaFiscalServico;
        }
    }
}
