/*
 * Sends a single RPS to the SigISS GerarNota web service and maps the reply back onto the lot's
 * first note. TransmitirGerarNota drives the flow. ComunicarWebServiceEnvio deserializes the lot's
 * generated XML into the request, fills in the emitter's identity, calls the service, and keeps
 * the reply and error array in instance fields. ObterRetornoGerarNFSe then reads those fields, so
 * the two must run in that order on the same instance. On success, the protocol, verification code
 * and note number are cut out of the print link, and an authorized-note XML is built around the
 * original lot XML. SetXmlAdicional or SetXmlAdicionalPadrao load the web-service user, password
 * and IBGE code from a small XML block.
 */
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.WebSigISS;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace MelleVik.Aplicacao.NFSe.SigISS
{
    /// <summary>
    /// Supports only the synchronous generate-note path; the lot-based send always throws.
    /// </summary>
    public class EnvioLoteSigISS : IEnvioLote, IConfiguracaoAdicional
    {
        private readonly X509Certificate2 _certificado;
        private readonly EnumTipoSistema _tipoSistema;
        private readonly string _urlWebService;
        private readonly int _tipoAmbiente;
        private readonly ConfiguracaoProxy _configProxy;
        /// <summary>
        /// Reply of the last GerarNota call, and each send overwrites it, so one instance holds the
        /// outcome of one send at a time.
        /// </summary>
        private tcRetornoNota retGerarNFSe;
        /// <summary>
        /// Error array returned through the out parameter next to the reply; it is iterated only
        /// when Resultado is 0.
        /// </summary>
        private tcEstruturaDescricaoErros[] descricaoErros;

        /// <summary>
        /// These three are set only by SetXmlAdicional or SetXmlAdicionalPadrao; before either
        /// runs, SenhaWebService is null and the request falls back to the emitter's CodigoCSC.
        /// </summary>
        public string UsuarioWebService { get; private set; }
        public string SenhaWebService { get; private set; }
        public string CodIbgePrestador { get; private set; }

        /// <summary>
        /// Only stores the arguments; nothing is checked here, so bad values show up only when a
        /// note is sent.
        /// </summary>
        public EnvioLoteSigISS(int tipoAmbiente, string urlWebService, X509Certificate2 certificado, ConfiguracaoProxy configProxy, EnumTipoSistema tipoSistema)
        {
            _tipoAmbiente = tipoAmbiente;
            _certificado = certificado;
            _urlWebService = urlWebService;
            _configProxy = configProxy;
            _tipoSistema = tipoSistema;
        }

        /// <summary>
        /// Always throws, because this service is used through TransmitirGerarNota instead of a lot
        /// submission.
        /// </summary>
        public RetornoEnvioLoteNFSe TransmitirEnviarLote(TipoProcessamento tipoProcessamento, LoteNFSe lote)
        {
            throw new ApplicationException("Método não diponível para WebService SigCorp/SigISS");
        }

        /// <summary>
        /// Any failure, including messages already rewritten by ComunicarWebServiceEnvio, is
        /// wrapped once more so the text names this method; the caught exception is not attached as
        /// inner exception.
        /// </summary>
        public RetornoEnvioLoteNFSe TransmitirGerarNota(LoteNFSe lote)
        {
            try
            {
                ComunicarWebServiceEnvio(TipoProcessamento.EnvioSincromo, lote);
                return ObterRetornoGerarNFSe(lote);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format("Ocorreram problemas '{1}' ao enviar o rps.\nMensagem: {0}", ex.Message, nameof(TransmitirGerarNota)));
            }
        }

        /// <summary>
        /// The proxy is applied only when a configuration exists and UsaProxy is set; with UsaPorta
        /// the address and port are used, otherwise the address is passed whole with local
        /// addresses bypassed.
        /// </summary>
        private void ComunicarWebServiceEnvio(TipoProcessamento tipoProcessamento, LoteNFSe lote)
        {
            try
            {
                using (var ws = new WebServiceSigISS())
                {
                    ws.Url = _urlWebService;
                    if (_configProxy != null)
                    {
                        if (_configProxy.UsaProxy)
                        {
                            var credentials = new System.Net.NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            var proxy = _configProxy.UsaPorta ? new System.Net.WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new System.Net.WebProxy(_configProxy.Endereco.Trim(), true);
                            // Credentials are attached only when authentication is required and
                            // the user name is not blank; otherwise the proxy is used without
                            // credentials.
                            if (_configProxy.RequerAutenticacao)
                                if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = credentials;

                            ws.Proxy = proxy;
                        }
                    }

                    // The certificate must be on the client before the call so it can be presented
                    // during the TLS handshake.
                    ws.ClientCertificates.Add(_certificado);
                    // The lot XML must already be a serialized tcDescricaoRps; the identity fields
                    // set below overwrite whatever it carried.
                    var _tcDescricaoRps = ObterGerarNFSe(lote.XmlLoteGerado);
                    _tcDescricaoRps.ccm = lote.Emitente.InscricaoMunicipal;
                    _tcDescricaoRps.cnpj = lote.Emitente.CNPJ;
                    // An empty configured password counts as unset, so the CSC code is sent in its
                    // place.
                    _tcDescricaoRps.senha = !string.IsNullOrEmpty(SenhaWebService) ? SenhaWebService : lote.Emitente.CodigoCSC;

                    // Both outputs go to fields rather than being returned; ObterRetornoGerarNFSe
                    // reads them afterwards.
                    retGerarNFSe = ws.GerarNota(_tcDescricaoRps, out descricaoErros);
                }
            }
            catch (Exception ex)
            {
                // Only the text produced by TratarExcecoes survives in the new exception.
                string msgErro = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(msgErro);
            }
        }

        /// <summary>
        /// Deserializes the lot XML with XmlSerializer; malformed XML or a root that does not match
        /// the type throws InvalidOperationException.
        /// </summary>
        private tcDescricaoRps ObterGerarNFSe(string xmlGerado)
        {
            var tcDescricaoRps = new tcDescricaoRps();
            var ser = new XmlSerializer(typeof(tcDescricaoRps));
            var sr = new StringReader(xmlGerado);
            tcDescricaoRps = ser.Deserialize(sr) as tcDescricaoRps;

            sr.Close();

            return tcDescricaoRps;
        }

        /// <summary>
        /// Resultado 0 means failure: each error becomes one line of id, process and message, and
        /// protocol and XML are left empty. Any other value is treated as success and updates the
        /// lot's first note.
        /// </summary>
        private RetornoEnvioLoteNFSe ObterRetornoGerarNFSe(LoteNFSe lote)
        {
            var retornoEnvioRPS = new RetornoEnvioLoteNFSe { Erro = false };

            if (retGerarNFSe.Resultado == 0)
            {
                var retornoErro = new StringBuilder();
                // Relies on descricaoErros being filled whenever Resultado is 0.
                foreach (var erro in descricaoErros)
                    retornoErro.AppendLine(string.Format("Id Nota: {0} - Processo: {1} - Erro: {2}", erro.id, erro.DescricaoProcesso, erro.DescricaoErro));

                // Escaped with ConverterCaractersEspeciais, so a '<' in a service message arrives
                // as '&lt;'.
                retornoEnvioRPS.MensagemRetorno = ConverterCaractersEspeciais(retornoErro.ToString());
                retornoEnvioRPS.Protocolo = string.Empty;
                retornoEnvioRPS.RetNotaXMLAutorizado = string.Empty;
                retornoEnvioRPS.Erro = true;
            }
            else
            {
                // Each value is the second piece after splitting on its pair of markers. For
                // "h/i?id=77&hash=AB&nota=5&nfe=310&ccm=9" the results are protocol "77", code
                // "AB" and number 310. If the first marker of a pair is absent, index 1 does not
                // exist and the call throws.
                var protocoloSeparador = retGerarNFSe.LinkImpressao.Split(new[] { "?id=", "&hash=" }, StringSplitOptions.RemoveEmptyEntries);
                var codVerificacaoSeparador = retGerarNFSe.LinkImpressao.Split(new[] { "&hash=", "&nota=" }, StringSplitOptions.RemoveEmptyEntries);
                var numNotaSeparador = retGerarNFSe.LinkImpressao.Split(new[] { "&nfe=", "&ccm=" }, StringSplitOptions.RemoveEmptyEntries);

                retornoEnvioRPS.Erro = false;
                var nota = lote.ListaDeNotasFiscaisServico.First();
                retornoEnvioRPS.Protocolo = protocoloSeparador != null ? protocoloSeparador[1] ?? string.Empty : string.Empty;
                nota.CodVerificacao = codVerificacaoSeparador != null ? codVerificacaoSeparador[1] ?? string.Empty : string.Empty;
                // Convert.ToInt32 throws FormatException when the text between '&nfe=' and '&ccm='
                // is not numeric.
                nota.NumeroNota = numNotaSeparador != null ? Convert.ToInt32(numNotaSeparador[1]) : nota.NumeroNota;
                // Only a non-empty protocol overwrites the note's stored one, so an earlier
                // protocol survives an empty value.
                if (!string.IsNullOrEmpty(retornoEnvioRPS.Protocolo))
                    nota.NumeroProtocolo = retornoEnvioRPS.Protocolo;

                // The success text depends on the note's protocol, which may have been set before
                // this call.
                if (!string.IsNullOrEmpty(nota.NumeroProtocolo))
                    retornoEnvioRPS.MensagemRetorno = "Nota Fiscal gerada com sucesso!";
                else
                    retornoEnvioRPS.MensagemRetorno = string.Empty;

                // Built after MensagemRetorno is settled so the message is embedded in the
                // authorized XML.
                retornoEnvioRPS.RetNotaXMLAutorizado = ObterXmlAutorizado(lote, retGerarNFSe, nota, retornoEnvioRPS.MensagemRetorno);

                // ajusta nota para atualizar o lote
                lote.ListaDeNotasFiscaisServico.First().NumeroRps = nota.NumeroRps;
                lote.ListaDeNotasFiscaisServico.First().NumeroProtocolo = nota.NumeroProtocolo;
                lote.ListaDeNotasFiscaisServico.First().MensagemNota = retornoEnvioRPS.MensagemRetorno;
                lote.ListaDeNotasFiscaisServico.First().NumeroNota = nota.NumeroNota;
                lote.ListaDeNotasFiscaisServico.First().CodVerificacao = nota.CodVerificacao;
                lote.ListaDeNotasFiscaisServico.First().RetNotaXmlAutorizado = retornoEnvioRPS.RetNotaXMLAutorizado;
                lote.ListaDeNotasFiscaisServico.First().NotaXml = nota.NotaXml;
                lote.ListaDeNotasFiscaisServico.First().NotaXmlAutorizado = retornoEnvioRPS.RetNotaXMLAutorizado;
                lote.ListaDeNotasFiscaisServico.First().StatusNota = nota.StatusNota;
            }

            return retornoEnvioRPS;
        }

        /// <summary>
        /// Wraps the lot XML in notaAutorizada and appends a protocoloAutorizacao block with RPS
        /// number, message, note number, verification code and the link pieces. An XML declaration,
        /// when present, stays in front of the wrapper so the result still starts with it.
        /// </summary>
        private string ObterXmlAutorizado(LoteNFSe lote, tcRetornoNota retGerarNFSe, NotaFiscalServico nota, string mensagemRetorno)
        {
            var sb = new StringBuilder();

            if (lote.XmlLoteGerado.Contains("<?xml"))
            {
                // Example: '<?xml version="1.0"?><r/>' yields header '<?xml version="1.0"?>' and
                // data '<r/>'; IndexOf takes the first '?>' in the string.
                var _cabeçalho = lote.XmlLoteGerado.Substring(0, lote.XmlLoteGerado.IndexOf("?>") + 2);
                var _dadosNota = lote.XmlLoteGerado.Substring(lote.XmlLoteGerado.IndexOf("?>") + 2);

                sb.Append(_cabeçalho);
                sb.Append("<notaAutorizada>");
                sb.Append(_dadosNota);
            }
            else
            {
                sb.Append("<notaAutorizada>");
                sb.Append(lote.XmlLoteGerado);
            }

            sb.Append("<protocoloAutorizacao>");
            sb.Append(string.Format("<numeroRPS>{0}</numeroRPS>", nota.NumeroRps));
            sb.Append("<mensagem>" + mensagemRetorno + "</mensagem>");
            sb.Append(string.Format("<numeroNota>{0}</numeroNota>", nota.NumeroNota));
            sb.Append("<autenticidade>" + nota.CodVerificacao + "</autenticidade>");
            sb.Append(ObterLinkImpressao(retGerarNFSe.LinkImpressao));
            sb.Append("</protocoloAutorizacao>");
            sb.Append("</notaAutorizada>");

            return sb.ToString();
        }

        /// <summary>
        /// Splits the link on '&amp;' and emits each piece as a numbered element, so
        /// 'a?id=1&amp;hash=X' gives
        /// '&lt;link0&gt;a?id=1&lt;/link0&gt;&lt;link1&gt;hash=X&lt;/link1&gt;'.
        /// </summary>
        private string ObterLinkImpressao(string linkImpressao)
        {
            var linkImpressaoSeparador = linkImpressao.Split('&');
            short nLink = 0;
            if (linkImpressaoSeparador.Length > 0)
            {
                var retorno = new StringBuilder();
                foreach (var link in linkImpressaoSeparador)
                {
                    retorno.Append(string.Format("<link{0}>{1}</link{0}>", nLink, link));
                    nLink++;
                }

                return retorno.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Escapes '&amp;' first so the entities added afterwards are not escaped again, e.g.
        /// 'a&lt;b&amp;c' becomes 'a&amp;lt;b&amp;amp;c'; it then replaces a few two-character
        /// sequences with accented letters. Null yields an empty string.
        /// </summary>
        public string ConverterCaractersEspeciais(string valor)
        {
            var enValueAux = string.Empty;

            if (valor != null)
                enValueAux = valor.Replace("&", "&amp;")
                    .Replace("<", "&lt;")
                    .Replace(">", "&gt;")
                    .Replace("'", "&apos;")
                    .Replace("\"", "&quot;")
                    .Replace("'", "&#39;");

            if (!string.IsNullOrEmpty(enValueAux))
                enValueAux = enValueAux.Replace("Ã§", "ç").Replace("Ã£", "ã").Replace("Ãº", "ú").Replace("Ã¡", "á");

            return enValueAux;
        }

        /// <summary>
        /// The root name is not checked, only its three child elements. Empty input or a missing
        /// element throws ArgumentException with the expected structure; malformed XML throws from
        /// XDocument.Parse. Empty element values are accepted.
        /// </summary>
        public void SetXmlAdicional(string xmlAdicional)
        {
            var strEstrutura = new StringBuilder();
            strEstrutura.AppendLine("Root: ConfigAdicional");
            strEstrutura.AppendLine("Elementos: UsuarioWebService, SenhaWebService, CodIbgePrestador");
            if (string.IsNullOrEmpty(xmlAdicional))
            {
                throw new ArgumentException(string.Format("Não foi passado o parametro obrigatorio xmlAdicional. Estrutura esperada:{0}{1}",
                    Environment.NewLine, strEstrutura.ToString()));
            }

            var docConfig = XDocument.Parse(xmlAdicional);
            var rootConfig = docConfig.Root;

            if (rootConfig == null)
                throw new ArgumentException(string.Format("XmlAdicional em formato incorreto. Root esperado:{0}{1}",
                    Environment.NewLine, strEstrutura.ToString()));

            if (rootConfig.Element(XName.Get("UsuarioWebService")) == null)
                throw new ArgumentException(string.Format("XmlAdicional em formato incorreto. Elemento UsuarioWebService esperado:{0}{1}",
                    Environment.NewLine, strEstrutura.ToString()));

            if (rootConfig.Element(XName.Get("SenhaWebService")) == null)
                throw new ArgumentException(string.Format("XmlAdicional em formato incorreto. Elemento SenhaWebService esperado:{0}{1}",
                    Environment.NewLine, strEstrutura.ToString()));

            if (rootConfig.Element(XName.Get("CodIbgePrestador")) == null)
                throw new ArgumentException(string.Format("XmlAdicional em formato incorreto. Elemento CodIbgePrestador esperado:{0}{1}",
                    Environment.NewLine, strEstrutura.ToString()));

            // Values are assigned only after every check passes, so a failed call leaves earlier
            // settings unchanged.
            UsuarioWebService = rootConfig.Element(XName.Get("UsuarioWebService")).Value;
            SenhaWebService = rootConfig.Element(XName.Get("SenhaWebService")).Value;
            CodIbgePrestador = rootConfig.Element(XName.Get("CodIbgePrestador")).Value;
        }

        /// <summary>
        /// Same rules as SetXmlAdicional but with the Ixvinia_ element names. The error texts name
        /// the elements without the prefix.
        /// </summary>
        public void SetXmlAdicionalPadrao(string xmlAdicional)
        {
            // As in SetXmlAdicional, the root name listed in the message is not checked.
            var strEstrutura = new StringBuilder();
            strEstrutura.AppendLine("Root: Ixvinia_Identificacao");
            strEstrutura.AppendLine("Elementos: Ixvinia_IbgePrestador, Ixvinia_UsuarioWebService, Ixvinia_SenhaWebService");
            if (string.IsNullOrEmpty(xmlAdicional))
                throw new ArgumentException(string.Format("Não foi passado o parâmetro obrigatório XmlAdicional. Estrutura Esperada: {0}{1}",
                    Environment.NewLine, strEstrutura.ToString()));

            var docConfig = XDocument.Parse(xmlAdicional);
            var rootAdicional = docConfig.Root;

            if (rootAdicional == null)
                throw new ArgumentException(string.Format("XmlAdicional em formato incorreto. Root esperado:{0}{1}",
                    Environment.NewLine, strEstrutura.ToString()));

            if (rootAdicional.Element(XName.Get("Ixvinia_UsuarioWebService")) == null)
                throw new ArgumentException(string.Format("XmlAdicional em formato incorreto. Elemento UsuarioWebService esperado:{0}{1}",
                    Environment.NewLine, strEstrutura.ToString()));

            if (rootAdicional.Element(XName.Get("Ixvinia_SenhaWebService")) == null)
                throw new ArgumentException(string.Format("XmlAdicional em formato incorreto. Elemento SenhaWebService esperado:{0}{1}",
                    Environment.NewLine, strEstrutura.ToString()));

            if (rootAdicional.Element(XName.Get("Ixvinia_IbgePrestador")) == null)
                throw new ArgumentException(string.Format("XmlAdicional em formato incorreto. Elemento CodIbgePrestador esperado:{0}{1}",
                    Environment.NewLine, strEstrutura.ToString()));

            UsuarioWebService = rootAdicional.Element(XName.Get("Ixvinia_UsuarioWebService")).Value;
            SenhaWebService = rootAdicional.Element(XName.Get("Ixvinia_SenhaWebService")).Value;
            CodIbgePrestador = rootAdicional.Element(XName.Get("Ixvinia_IbgePrestador")).Value;
        }
    }
}
