/*
 * Sends one generate-note request to the Siappa SOAP endpoint and turns the reply into a
 * RetornoEnvioLoteNFSe. The request and the reply live in instance fields. SetarGerarNFSe stores
 * the request, ComunicarWebService sends it and stores the reply, and ObterRetornoGerarNFSe reads
 * that reply. These must run in that order, and one instance should not serve concurrent sends.
 * The URL, certificate and proxy settings come from the constructor and stay fixed for the
 * object's life.
 */
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.WSSiappaGerarNFSe;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace MelleVik.Aplicacao.NFSe.Siappa
{
    /// <summary>
    /// Generates one note through the Siappa SOAP service. Call order: SetarGerarNFSe with the
    /// request built by ProcessadorLoteSiappa, then TransmitirGerarNota.
    /// </summary>
    public class EnvioLoteSiappa : IEnvioLote, IEnvioLoteSiappa
    {
        private sdt_ws_001_in_gera_nfse_x_pnfse gerarNFSe;
        /// <summary>
        /// Written by ComunicarWebService and read by ObterRetornoGerarNFSe; it stays null until a
        /// send has returned.
        /// </summary>
        private sdt_ws_001_out_gera_nfse_x_pnfse retorno;

        private readonly int _tipoAmbiente;
        private readonly string _urlWebService;
        private readonly X509Certificate2 _certificado;
        private readonly ConfiguracaoProxy _configProxy;
        private readonly EnumTipoSistema _tipoSistema;

        public EnvioLoteSiappa(int tipoAmbiente, string urlWebService, X509Certificate2 certificado, ConfiguracaoProxy configProxy, EnumTipoSistema tipoSistema)
        {
            _tipoAmbiente = tipoAmbiente;
            _urlWebService = urlWebService;
            _certificado = certificado;
            _configProxy = configProxy;
            _tipoSistema = tipoSistema;
        }

        public void SetarGerarNFSe(sdt_ws_001_in_gera_nfse_x_pnfse _gerarNFSe)
        {
            gerarNFSe = _gerarNFSe;
        }

        /// <summary>
        /// Siappa only generates notes one at a time, so a lot is sent as GerarNota.
        /// </summary>
        public RetornoEnvioLoteNFSe TransmitirEnviarLote(TipoProcessamento tipoProcessamento, LoteNFSe lote)
        {
            return TransmitirGerarNota(lote);
        }

        /// <summary>
        /// The send and the reading of the reply run inside one try. A network error and a reply
        /// that cannot be read, such as a null status, both surface as the same
        /// ApplicationException.
        /// </summary>
        public RetornoEnvioLoteNFSe TransmitirGerarNota(LoteNFSe lote)
        {
            try
            {
                ComunicarWebService();
                return ObterRetornoGerarNFSe();
            }
            catch (Exception ex)
            {
                // Only ex.Message survives. The original exception and its stack trace are not
                // attached as InnerException.
                throw new ApplicationException("Ocorreram problemas ao Gerar NFSe: 'GerarNfse'. \n Mensagem: " + ex.Message);
            }
        }

        void ComunicarWebService()
        {
            // ServicePointManager.SecurityProtocol is process-wide, so the protocol chosen for
            // this tipoSistema also applies to every connection the process opens afterwards.
            ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, _tipoSistema);

            // The SOAP client is disposed when the block ends, after the reply has been copied
            // into the retorno field.
            using (var servico = new ws_gera_nfse_x_pnfse())
            {
                servico.Url = _urlWebService;
                if (_configProxy != null && _configProxy.UsaProxy)
                {
                    var credenciais = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                    // With UsaPorta, the proxy uses the host plus PortaProxy. Otherwise it uses
                    // the address alone, with bypass for local addresses turned on. Endereco is
                    // trimmed in both cases.
                    IWebProxy oProxy = _configProxy.UsaPorta
                        ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                        : new WebProxy(_configProxy.Endereco.Trim(), true);

                    // Credentials are attached only when authentication is required and the user
                    // name is not blank. A whitespace-only name leaves the proxy without
                    // credentials.
                    if (_configProxy.RequerAutenticacao)
                        if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                            oProxy.Credentials = credenciais;

                    servico.Proxy = oProxy;
                }

                servico.ClientCertificates.Add(_certificado);
                retorno = servico.Execute(gerarNFSe);
            }
        }

        /// <summary>
        /// Same reading as the Siappa cancellation: only status "N", in any case, is a failure.
        /// The serialized reply is kept as the authorised note XML.
        /// </summary>
        RetornoEnvioLoteNFSe ObterRetornoGerarNFSe()
        {
            // Serializing the reply and parsing it again keeps only the root element's text,
            // without the XML declaration the StringWriter output begins with. That text goes into
            // XmlReciboProtocolo in every case, and into RetNotaXMLAutorizado on success.
            XmlSerializer ser = new XmlSerializer(retorno.GetType());
            StringWriter sw = new StringWriter();
            ser.Serialize(sw, retorno);
            var xmlRetorno = XDocument.Parse(sw.ToString()).Root.ToString();
            sw.Close();

            // Starts as an error, so only the explicit success branch below clears Erro.
            var retornoEnvio = new RetornoEnvioLoteNFSe { Erro = true, XmlReciboProtocolo = xmlRetorno };

            // Example: status "n" or "N" keeps Erro true and builds "Código: {code} Mensagem:
            // {text}". "S" or any other non-null status becomes a success, with the validation
            // code as Protocolo.
            if (retorno.ws_001_out_status_retorno.ToUpper().Equals("N"))
            {
                retornoEnvio.MensagemRetorno = string.Format("Código: {0} Mensagem: {1}", retorno.ws_001_out_codigo_retorno, retorno.ws_001_out_msg_retorno);
            }
            else
            {
                retornoEnvio.Erro = false;
                retornoEnvio.Protocolo = retorno.ws_001_out_codigo_validacao;
                retornoEnvio.RetNotaXMLAutorizado = xmlRetorno;
                retornoEnvio.MensagemRetorno = retorno.ws_001_out_msg_retorno;
            }

            return retornoEnvio;
        }
    }
}
