/*
 * Queries the status of an RPS batch through the SOAP client: the caller's request XML is
 * deserialized and sent with the certificate, an optional proxy and the web-service credentials,
 * and the response is kept in retConsulta. ObterRetornoConsultaLoteRps then maps the response's
 * messages, numeric Situacao and issued notes into a RetornoConsultaLoteNFSe, with
 * MensagemXmlConsulta building the notes text. SetXmlAdicional must be called before
 * ConsultarLoteXML, or the credentials are sent as null.
 */
#region Usings
using MelleVik.Aplicacao.NFSe.Interfaces;
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using MelleVik.Modelo.Entidades;
#endregion

namespace MelleVik.Aplicacao.NFSe.Fiorilli
{
    public class ConsultaLoteFiorilli : IConsultaLoteXML, IConfiguracaoAdicional
    {
        #region Variáveis de Instância
        private readonly int _tipoAmbiente;
        private readonly string _urlWebService;
        private readonly X509Certificate2 _certificateX509;
        private readonly ConfiguracaoProxy _configProxy;
        private readonly Emitente _emitente;
        /// <summary>
        /// Default namespace for deserializing ConsultarLoteRpsEnvio; the request's root and
        /// elements must be in it to bind.
        /// </summary>
        private const string xmlns = "http://www.abrasf.org.br/nfse.xsd";
        /// <summary>
        /// Written by ConsultarLoteWebService and read by both result builders, so they only work
        /// after a call on this instance.
        /// </summary>
        private ConsultarLoteRpsResposta retConsulta;

        public string UsuarioWebService { get; private set; }
        public string SenhaWebService { get; private set; }

        #endregion

        public ConsultaLoteFiorilli(Emitente emitente, int tipoAmbiente, string urlWebService, X509Certificate2 certificado, ConfiguracaoProxy configProxy)
        {
            _tipoAmbiente = tipoAmbiente;
            _urlWebService = urlWebService;
            _certificateX509 = certificado;
            _configProxy = configProxy;
            _emitente = emitente;
        }

        #region Métodos Públicos

        /// <summary>
        /// Errors from ConsultarLoteWebService arrive already as ApplicationExceptions; here they
        /// are wrapped again, with the inner message followed by its stack trace.
        /// </summary>
        public RetornoConsultaLoteNFSe ConsultarLoteXML(string xmlConsultaLote)
        {
            try
            {
                ConsultarLoteWebService(xmlConsultaLote);
                return ObterRetornoConsultaLoteRps();
            }
            catch (Exception e)
            {
                throw new ApplicationException(String.Format("Ocorreram problemas ao consultar o lote rps. {0}{1}{2}", e.Message, Environment.NewLine, e.StackTrace));
            }
        }

        #endregion

        #region Métodos Privados

        private void ConsultarLoteWebService(string xmlConsultaLote)
        {
            try
            {
                using (var WS = new IssWebWS())
                {
                    WS.Url = _urlWebService;

                    // A proxy is set only when a configuration with UsaProxy exists; PortaProxy is
                    // used only with UsaPorta, otherwise local addresses bypass the proxy.
                    if (_configProxy != null)
                        if (_configProxy.UsaProxy)
                        {
                            var credential = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            IWebProxy proxy;

                            if (_configProxy.UsaPorta)
                                proxy = new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy);
                            else
                                proxy = new WebProxy(_configProxy.Endereco.Trim(), true);

                            // Credentials are attached only when authentication is required and
                            // the user name has non-blank text.
                            if (_configProxy.RequerAutenticacao)
                                if (!String.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = credential;

                            WS.Proxy = proxy;
                        }

                    WS.ClientCertificates.Add(_certificateX509);

                    ConsultarLoteRpsEnvio objConsultaLoteRpsEnvio = ObterConsultaLoteRpsEnvio(xmlConsultaLote);

                    // UsuarioWebService and SenhaWebService are null here unless SetXmlAdicional
                    // ran first.
                    retConsulta = WS.consultarLoteRps(objConsultaLoteRpsEnvio, UsuarioWebService, SenhaWebService);
                }
            }
            catch (Exception ex)
            {
                // Any failure in the block, deserialization included, becomes an
                // ApplicationException holding only the text from TratarExcecoes.
                var Mensagem = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(Mensagem);
            }
        }

        private ConsultarLoteRpsEnvio ObterConsultaLoteRpsEnvio(string xmlConsultaLote)
        {
            var objConsultaLoteRpsEnvio = new ConsultarLoteRpsEnvio();
            var Serializer = new XmlSerializer(typeof(ConsultarLoteRpsEnvio), xmlns);

            var reader = new StringReader(xmlConsultaLote);
            objConsultaLoteRpsEnvio = Serializer.Deserialize(reader) as ConsultarLoteRpsEnvio;
            reader.Close();

            return objConsultaLoteRpsEnvio;
        }

        /// <summary>
        /// Erro starts true and only Situacao 4 clears it, so a batch still at 1 or 2 also reports
        /// Erro; a value outside 1 to 4 leaves Situacao unassigned. Returned messages are kept even
        /// when the batch succeeded.
        /// </summary>
        private RetornoConsultaLoteNFSe ObterRetornoConsultaLoteRps()
        {
            var retornoConsultaLoteRps = new RetornoConsultaLoteNFSe();

            if (retConsulta.ListaMensagemRetorno != null)
            {
                foreach (tcMensagemRetorno mensagemRetorno in retConsulta.ListaMensagemRetorno)
                {
                    // Each entry adds three lines (Código, Mensagem, Correção), so two entries
                    // give six lines.
                    var ret = new StringBuilder();
                    ret.AppendLine(string.Format("Código: {0}", mensagemRetorno.Codigo));
                    ret.AppendLine(string.Format("Mensagem: {0}", mensagemRetorno.Mensagem));
                    ret.AppendLine(string.Format("Correção: {0}", mensagemRetorno.Correcao));
                    retornoConsultaLoteRps.MensagemRetorno += ret.ToString();
                }
            }

            retornoConsultaLoteRps.Erro = true;

            switch (retConsulta.Situacao)
            {
                case 1:
                    retornoConsultaLoteRps.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.NaoRecebido;
                    break;
                case 2:
                    retornoConsultaLoteRps.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.NaoProcessado;
                    break;
                case 3:
                    retornoConsultaLoteRps.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComErro;
                    break;
                case 4:
                    retornoConsultaLoteRps.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComSucesso;
                    retornoConsultaLoteRps.Erro = false;
                    break;
            }

            // All notes go into one string, so XmlNotas gets a single entry however many notes
            // came back.
            if (retConsulta.ListaNfse != null)
            {
                retornoConsultaLoteRps.XmlNotas.Add(MensagemXmlConsulta());
            }

            return retornoConsultaLoteRps;
        }

        /// <summary>
        /// Every note adds a CodigoVerificacao and NumeroNFe pair inside one shared ConsultaNFSe
        /// element; two notes give four children in sequence rather than two ConsultaNFSe blocks.
        /// </summary>
        private string MensagemXmlConsulta()
        {
            var xmlRetorno = new StringBuilder();
            xmlRetorno.AppendLine("<ListaNFSe>");
            xmlRetorno.AppendLine("<ConsultaNFSe>");

            foreach (tcCompNfse nfe in retConsulta.ListaNfse.CompNfse)
            {
                xmlRetorno.AppendLine(string.Format("<CodigoVerificacao>{0}</CodigoVerificacao>", nfe.Nfse.InfNfse.CodigoVerificacao));
                xmlRetorno.AppendLine(string.Format("<NumeroNFe>{0}</NumeroNFe>", nfe.Nfse.InfNfse.Numero));
            }

            xmlRetorno.AppendLine("</ConsultaNFSe>");
            xmlRetorno.AppendLine("</ListaNFSe>");

            return xmlRetorno.ToString();
        }

        /// <summary>
        /// Expects a root holding UsuarioWebService and SenhaWebService children in no namespace;
        /// the root name is not checked, empty elements give empty strings, and malformed text
        /// fails inside XDocument.Parse.
        /// </summary>
        public void SetXmlAdicional(string xmlAdicional)
        {
            var sbErroXmlRoot = new StringBuilder();
            sbErroXmlRoot.AppendLine("Root: ConfigAdicional");
            sbErroXmlRoot.AppendLine("Elementos: UsuarioWebService e SenhaWebService");

            if (string.IsNullOrEmpty(xmlAdicional))
            {
                throw new ArgumentException(string.Format("Não foi passado o parametro obrigatorio xmlAdicional. Estrutura esperada:{0}{1}", Environment.NewLine, sbErroXmlRoot.ToString()));
            }
            else
            {
                var docXmlAdicional = XDocument.Parse(xmlAdicional);

                var rootXmlAd = docXmlAdicional.Root;
                if (rootXmlAd == null) throw new ArgumentException(string.Format("XmlAdicional em formato incorreto. Root esperado:{0}{1}", Environment.NewLine, sbErroXmlRoot.ToString()));

                if (rootXmlAd.Element(XName.Get("UsuarioWebService")) == null) throw new ArgumentException(string.Format("XmlAdicional em formato incorreto. Elemento UsuarioWebService esperado:{0}{1}", Environment.NewLine, sbErroXmlRoot.ToString()));
                if (rootXmlAd.Element(XName.Get("SenhaWebService")) == null) throw new ArgumentException(string.Format("XmlAdicional em formato incorreto. Elemento SenhaWebService esperado:{0}{1}", Environment.NewLine, sbErroXmlRoot.ToString()));

                UsuarioWebService = rootXmlAd.Element(XName.Get("UsuarioWebService")).Value;
                SenhaWebService = rootXmlAd.Element(XName.Get("SenhaWebService")).Value;
            }
        }

        /// <summary>
        /// Always throws NotSupportedException.
        /// </summary>
        public void SetXmlAdicionalPadrao(string xmlAdicional)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
