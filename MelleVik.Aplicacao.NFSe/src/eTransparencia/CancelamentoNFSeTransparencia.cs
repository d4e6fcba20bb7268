/*
 * Sends an NFS-e cancellation request to the eTransparencia SOAP service and turns its reply into
 * a RetornoCancelamentoNFSe. The request XML given to the constructor is used twice.
 * ObterCancelaNFe maps its Login and Nota elements onto the service's Sdt_CancelaNFE object before
 * the call, and ObterRetornoCancelamento copies it into the result afterwards. CancelarNFse stores
 * the service reply in retCancelamento and only then builds the result from it. A null proxy
 * configuration is replaced at construction by one with UsaProxy false, so later code reads it
 * without a null check.
 */
using System;
using System.Net;
using System.Xml.Linq;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using MelleVik.Aplicacao.NFSe.WSETransparencia;
using Sdt_RetornoCancelaNFE = MelleVik.Aplicacao.NFSe.WSETransparencia.Sdt_RetornoCancelaNFE;
using Sdt_RetornoCancelaNFEMessage = MelleVik.Aplicacao.NFSe.WSETransparencia.Sdt_RetornoCancelaNFEMessage;

namespace MelleVik.Aplicacao.NFSe.eTransparencia
{
    public class CancelamentoNFSeTransparencia : ICancelamentoNFSe
    {
        private readonly System.Security.Cryptography.X509Certificates.X509Certificate2 _certificateX509;
        private readonly Emitente _emitente;
        private readonly string _urlWebService;
        /// <summary>
        /// Holds the service reply between the call in CancelarNFse and ObterRetornoCancelamento;
        /// it stays null until a call returns.
        /// </summary>
        private Sdt_RetornoCancelaNFE retCancelamento;
        private readonly int _tipoAmbiente;
        private readonly ConfiguracaoProxy _configProxy;
        private string _xmlCancelamento;

        public CancelamentoNFSeTransparencia(
            Emitente emitente,
            int tipoAmbiente,
            string urlWebService,
            System.Security.Cryptography.X509Certificates.X509Certificate2 certificateX509,
            ConfiguracaoProxy configProxy,
            string xmlCancelamento)
        {
            _tipoAmbiente = tipoAmbiente;
            _emitente = emitente;
            _urlWebService = urlWebService;
            _certificateX509 = certificateX509;
            _configProxy = configProxy;
            _xmlCancelamento = xmlCancelamento;
            if (_configProxy == null)
            {
                _configProxy = new ConfiguracaoProxy { UsaProxy = false };
            }
        }
        public RetornoCancelamentoNFSe CancelarNFse()
        {
            try
            {
                // ServicePointManager.SecurityProtocol is process-wide, so this setting also
                // applies to every later connection made through ServicePointManager, not only to
                // this one.
                System.Net.ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null,
                                                                 MelleVik.Modelo.Entidades.EnumTipoSistema.eTransparencia);

                using (ws_nfe ws_Conexao = new ws_nfe())
                {
                    ws_Conexao.Url = _urlWebService;

                    if (_configProxy.UsaProxy)
                    {
                        var credential = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                        // With UsaPorta the proxy is the trimmed host plus PortaProxy; otherwise
                        // Endereco is taken as a full address and local addresses bypass the
                        // proxy.
                        var proxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);

                        if (_configProxy.RequerAutenticacao)
                        {
                            // Credentials are attached only when authentication is required and
                            // the user name has non-blank text, so a user of "  " leaves the proxy
                            // without credentials.
                            if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                proxy.Credentials = credential;
                        }

                        ws_Conexao.Proxy = proxy;
                    }

                    ws_Conexao.ClientCertificates.Add(_certificateX509);
                    // Built inside the try, so a malformed request XML or a missing element also
                    // ends up as an ApplicationException from TratarMensagensErro.
                    Sdt_CancelaNFE x = ObterCancelaNFe(_xmlCancelamento);

                    this.retCancelamento = ws_Conexao.CANCELANOTAELETRONICA(x);
                }
            }
            catch (Exception ex)
            {
                string mensagemRetorno = TratarMensagensErro.TratarExcecoes(ex);

                throw new System.ApplicationException(mensagemRetorno);
            }

            // Runs outside the try, so any error while building the result is not passed through
            // TratarMensagensErro.
            return ObterRetornoCancelamento();
        }

        /// <summary>
        /// Every element is looked up in the namespace named "NFe"; an element missing from the
        /// request makes .Value throw NullReferenceException.
        /// </summary>
        private Sdt_CancelaNFE ObterCancelaNFe(string xmlConsulta)
        {
            var consultaPorNota = new Sdt_CancelaNFE();
            var xmlDocument = XDocument.Parse(xmlConsulta);

            var xmlRoot = xmlDocument.Root;

            var login = xmlRoot.Element(XName.Get("Login", "NFe"));
            var consultaLogin = new Sdt_CancelaNFELogin
            {
                CodigoContribuinte = login.Element(XName.Get("CodigoContribuinte", "NFe")).Value
                                                  ,

                CodigoUsuario = login.Element(XName.Get("CodigoUsuario", "NFe")).Value
            };

            var xmlSdtNotaCancela = xmlRoot.Element(XName.Get("Nota", "NFe"));
            // NumeroRps is parsed with the thread's current culture; ValorNota is parsed with the
            // invariant culture, so its decimal separator is a dot.
            var sdtNotaCancela = new Sdt_CancelaNFENota
            {
                SerieRPS = xmlSdtNotaCancela.Element(XName.Get("SerieRPS", "NFe")).Value
                                                    ,
                NumeroRps = System.Convert.ToInt32(xmlSdtNotaCancela.Element(XName.Get("NumeroRps", "NFe")).Value)
                                                    ,
                ValorNota = System.Convert.ToDouble(xmlSdtNotaCancela.Element(XName.Get("ValorNota", "NFe")).Value, System.Globalization.CultureInfo.InvariantCulture)
                                                    ,
                MotivoCancelamento = xmlSdtNotaCancela.Element(XName.Get("MotivoCancelamento", "NFe")).Value
                                                    ,
                PodeCancelarGuia = xmlSdtNotaCancela.Element(XName.Get("PodeCancelarGuia", "NFe")).Value
            };

            consultaPorNota.Login = consultaLogin;
            consultaPorNota.Nota = sdtNotaCancela;
            return consultaPorNota;
        }

        private RetornoCancelamentoNFSe ObterRetornoCancelamento()
        {
            RetornoCancelamentoNFSe retornoCancelamentoEPM = new RetornoCancelamentoNFSe();
            string retorno = string.Empty;
            bool sucessoCancelamento = false;
            // Success depends only on the Retorno flag. Service messages are appended in both
            // cases, each after a space: a failure with messages "A" and "B" gives " A B", and a
            // success gives the fixed text followed by them.
            if (retCancelamento.Retorno)
            {
                sucessoCancelamento = true;
                retorno = "A NFSe foi cancelada com sucesso";
            }
            else
                sucessoCancelamento = false;

            foreach (Sdt_RetornoCancelaNFEMessage item in retCancelamento.Messages)
                retorno += " " + item.Description;

            // XmlRetorno receives the request XML as re-serialized by XDocument, not the service
            // reply.
            var xmlDocument = XDocument.Parse(_xmlCancelamento);

            var xmlRoot = xmlDocument.Root;

            retornoCancelamentoEPM.XmlRetorno = xmlRoot.ToString();
            retornoCancelamentoEPM.MensagemRetorno = retorno;
            retornoCancelamentoEPM.Sucesso = sucessoCancelamento;

            return retornoCancelamentoEPM;
        }
    }
}
