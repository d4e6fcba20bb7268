/*
 * Cancels an issued NFS-e through the FGMais web service. CancelarNFse reads the note number,
 * municipality code and cancellation reason from the XML given to the constructor, and picks the
 * prefeitura CNPJ from that code. It then calls ComunicarWebService, which sets the TLS protocol,
 * an optional proxy and the client certificate, calls CancelaNfe and hands the reply array to
 * TratarRetorno. The access user and password come from SetarDadosAcesso, so that method must run
 * before CancelarNFse.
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
    using MelleVik.Modelo.Tools;

    public class CancelaNFSeFGMais : ICancelamentoNFSe, ICancelamentoNFSeFGMais
    {
        private readonly string _urlWebService;
        private readonly int _tipoAmbiente;
        private readonly Emitente _emitente;
        private readonly ConfiguracaoProxy _configProxy;
        private readonly X509Certificate2 _certificateX509;
        private readonly string _xmlCancelamento;
        private readonly string _cnpjEmitente;
        /// <summary>
        /// Every element lookup in CancelarNFse uses this namespace, so elements in another
        /// namespace or in none are not found, and the required ones then raise the "não
        /// encontrado" errors.
        /// </summary>
        private const string xmlnsHost = "http://www.ixvinia.com.br/HostNFe";
        /// <summary>
        /// Set only in CancelarNFse when the municipality code matches; otherwise it keeps its
        /// earlier value, which is null on a new instance, and is sent that way.
        /// </summary>
        private string _cnpjPrefeitura;
        /// <summary>
        /// Filled only by SetarDadosAcesso; if that has not run before CancelarNFse, the user and
        /// password go to the service as null.
        /// </summary>
        private string _usuario;
        private string _senha;
        private string _ctr;
        private string _obs;
        private string _ibgePrestador;

        public CancelaNFSeFGMais(Emitente emitente, int tipoAmbiente, string urlWebService, X509Certificate2 certificateX509,
            ConfiguracaoProxy configProxy, string xmlCancelamento)
        {
            this._emitente = emitente;
            this._urlWebService = urlWebService;
            this._certificateX509 = certificateX509;
            this._configProxy = configProxy;
            this._urlWebService = urlWebService;
            _xmlCancelamento = xmlCancelamento;
            // A null proxy setting becomes one with UsaProxy false, so ComunicarWebService goes
            // down its no-proxy branch.
            if (_configProxy == null)
            {
                _configProxy = new ConfiguracaoProxy() { UsaProxy = false };
            }

            // The CNPJ is formatted once and reused on every call; a null emitente throws here.
            _cnpjEmitente = Utils.FormatarCNPJ(_emitente.CNPJ);
        }

        public RetornoCancelamentoNFSe CancelarNFse()
        {
            try
            {
                XDocument xdoc = XDocument.Parse(_xmlCancelamento);
                XElement xmlPadrao = xdoc.Root;
                // Pedido, InfPedidoCancelamento and IdentificacaoNfse are required and throw when
                // absent, while Numero, CodigoMunicipio and the reason are optional and become
                // null.
                XElement xmlPedido = xmlPadrao.Element(XName.Get("Pedido", xmlnsHost)) ?? throw new ApplicationException("Elemento Pedido não encontrado no XML padrão");
                XElement xmlInfPedidoCancelamento = xmlPedido.Element(XName.Get("InfPedidoCancelamento", xmlnsHost)) ?? throw new ApplicationException("Elemento InfPedidoCancelamento não encontrado no XML padrão");
                XElement xmlIdNfse = xmlInfPedidoCancelamento.Element(XName.Get("IdentificacaoNfse", xmlnsHost)) ?? throw new ApplicationException("Elemento IdentificacaoNfse não encontrado no XML padrão");
                _ctr = xmlIdNfse.Element(XName.Get("Numero", xmlnsHost))?.Value;
                _ibgePrestador = xmlIdNfse.Element(XName.Get("CodigoMunicipio", xmlnsHost))?.Value;
                _obs = xmlInfPedidoCancelamento.Element(XName.Get("Ixvinia_MotivoCancelamento", xmlnsHost))?.Value;

                // Only this one fixed municipality code maps to a fixed prefeitura CNPJ.
                if (!string.IsNullOrEmpty(_ibgePrestador)&& _ibgePrestador.Equals("3539509"))
                    _cnpjPrefeitura = "45.370.707/0001-28";

                return ComunicarWebService();
            }
            catch (Exception ex)
            {
                // Any failure, including the ApplicationException from ComunicarWebService,
                // reaches the caller as a plain Exception that carries only the message text.
                throw new Exception(ex.Message);
            }
        }

        private RetornoCancelamentoNFSe ComunicarWebService()
        {
            try
            {
                // SecurityProtocol is process-wide, so this also sets the protocols for every
                // other ServicePointManager connection in the process.
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.FGMais);
                using (FGMaisCancelamento.producao.webservice neInter = new FGMaisCancelamento.producao.webservice())
                {
                    neInter.Url = this._urlWebService;

                    if (_configProxy != null && _configProxy.UsaProxy)
                    {
                        NetworkCredential nc = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                        // With UsaPorta the proxy is built from the address and port; otherwise it
                        // uses the address alone, and local addresses bypass it.
                        WebProxy wp = (_configProxy.UsaPorta) ?
                            new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) :
                            new WebProxy(_configProxy.Endereco.Trim(), true);
                        if (_configProxy.RequerAutenticacao)
                        {
                            // Credentials are attached only when authentication is required and
                            // the user name is not blank, so a user of "  " sends none.
                            if (!String.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                            {
                                wp.Credentials = nc;
                            }
                        }

                        neInter.Proxy = wp;
                    }

                    neInter.ClientCertificates.Add(this._certificateX509);

                    // Arguments in order: access user, password, prefeitura CNPJ, formatted
                    // emitente CNPJ, note number, a fixed "1", and the reason.
                    var result = neInter.CancelaNfe(_usuario, _senha, this._cnpjPrefeitura, _cnpjEmitente, _ctr, "1", _obs);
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

        private RetornoCancelamentoNFSe TratarRetorno(Array retorno)
        {
            try
            {
                // Data is stamped with the local time at which the reply is read, and XmlRetorno
                // stays empty in both outcomes.
                RetornoCancelamentoNFSe retorNFse = new RetornoCancelamentoNFSe()
                {
                    Sucesso = false,
                    Data = DateTime.Now,
                    MensagemRetorno = string.Empty,
                    XmlRetorno = string.Empty,
                };

                // Only the first element is read. A reply of exactly "OK" sets Sucesso, while any
                // other text, for example "ok", goes into MensagemRetorno with Sucesso false. An
                // empty array or one of another element type throws, and the caller gets an
                // ApplicationException.
                if (((FGMaisCancelamento.producao.CancelaNfe[])retorno)[0].okk.ToString().Equals("OK"))
                    retorNFse.Sucesso = true;
                else
                    retorNFse.MensagemRetorno = ((FGMaisCancelamento.producao.CancelaNfe[])retorno)[0].okk.ToString();

                return retorNFse;
            }
            catch (Exception ex)
            {
                throw new ApplicationException(ex.Message);
            }
        }

        public void SetarDadosAcesso(string usuario, string senha)
        {
            this._usuario = usuario;
            this._senha = senha;
        }
    }
}
