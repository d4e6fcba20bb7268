/*
 * Queries the eTransparencia service for the notes of a lot by protocol and turns the reply into a
 * RetornoConsultaLoteNFSe. The emitter's schema version picks one of two generated clients: v400
 * uses the WSETransparencia_V400 types and fills retConsultaV400, and any other version uses the
 * older types and fills retConsulta. ConsultarLoteXML first performs the call and then reads the
 * reply back through the same version test, so both steps use the same field. When the reply
 * carries notes, their verification codes and numbers are rewritten into a small
 * ListaNFSe/ConsultaNFSe XML text, which AtualizaLoteNFSeTransparencia parses to update the notes.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.WSETransparencia_V400;
using MelleVik.Modelo.Entidades;
using SDT_ConsultaNotasProtocoloOut = MelleVik.Aplicacao.NFSe.WSETransparencia.SDT_ConsultaNotasProtocoloOut;
using SDT_ConsultaNotasProtocoloOutMessage = MelleVik.Aplicacao.NFSe.WSETransparencia.SDT_ConsultaNotasProtocoloOutMessage;
using SDT_ConsultaProtocoloIn = MelleVik.Aplicacao.NFSe.WSETransparencia.SDT_ConsultaProtocoloIn;
using SDT_ConsultaProtocoloInLogin = MelleVik.Aplicacao.NFSe.WSETransparencia.SDT_ConsultaProtocoloInLogin;
using ws_nfe = MelleVik.Aplicacao.NFSe.WSETransparencia.ws_nfe;

namespace MelleVik.Aplicacao.NFSe.eTransparencia
{
    public class ConsultaLoteTransparencia : IConsultaLoteXML
    {
        private readonly string _urlWebService;
        private readonly X509Certificate2 _certificateX509;
        private readonly ConfiguracaoProxy _configProxy;
        private readonly Emitente _emitente;
        /// <summary>
        /// Reply of the older service; filled only when the version is not v400 and read by
        /// TratarRetorno.
        /// </summary>
        private SDT_ConsultaNotasProtocoloOut retConsulta;
        /// <summary>
        /// Reply of the v400 service; filled only for v400 and read by TratarRetornoVersaoV400.
        /// </summary>
        private WSETransparencia_V400.SDT_ConsultaNotasProtocoloOut retConsultaV400;

        public ConsultaLoteTransparencia(
            Emitente emitente,
            int tipoAmbiente,
            string urlWebService,
            X509Certificate2 certificateX509,
            ConfiguracaoProxy configProxy)
        {
            _urlWebService = urlWebService;
            _certificateX509 = certificateX509;
            _configProxy = configProxy;
            _emitente = emitente;
            // A null proxy configuration is replaced by one with UsaProxy false, so the proxy
            // checks later never see null.
            if (_configProxy == null)
            {
                _configProxy = new ConfiguracaoProxy { UsaProxy = false };
            }
        }
        public RetornoConsultaLoteNFSe ConsultarLoteXML(string xmlConsultaLote)
        {
            try
            {
                // Must run before the result is built, since the Tratar methods read the reply
                // field this call sets.
                ConsultaLoteWebService(xmlConsultaLote);

                return ObterRetornoConsultaLoteRps();
            }
            catch (Exception exception)
            {
                // Errors from the call already arrive as ApplicationException from
                // ConsultaLoteWebService; this wraps them, and any error from building the result,
                // once more with the message, a newline and the stack trace.
                throw new System.ApplicationException(string.Format("Ocorreram problemas ao consultar o lote rps. {0}{1}{2}", exception.Message, Environment.NewLine, exception.StackTrace));
            }
        }

        private void ConsultaLoteWebService(string xmlConsultaLote)
        {
            try
            {
                // Sets the process-wide ServicePointManager protocol before either client
                // connects.
                System.Net.ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.eTransparencia);

                // Every version other than v400 goes to the older client.
                if(this._emitente.VersaoNfse != VersaoSchemaNfse.v400)
                {
                    using (ws_nfe ws_Conexao = new ws_nfe())
                    {
                        ws_Conexao.Url = _urlWebService;
                        if (_configProxy.UsaProxy)
                        {
                            var credential = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                            // With UsaPorta the proxy is the trimmed host plus PortaProxy;
                            // otherwise Endereco is a full address with local bypass. Credentials
                            // are set only when authentication is required and Usuario has
                            // non-blank text.
                            var proxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                            {
                                if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = credential;
                            }

                            ws_Conexao.Proxy = proxy;
                        }

                        ws_Conexao.ClientCertificates.Add(_certificateX509);

                        var consulta = ObterProtocoloConsulta(xmlConsultaLote);
                        retConsulta = ws_Conexao.CONSULTANOTASPROTOCOLO(consulta);
                    }
                }
                else
                {
                    using (WSETransparencia_V400.ws_nfe ws_Conexao = new WSETransparencia_V400.ws_nfe())
                    {
                        ws_Conexao.Url = _urlWebService;
                        if (_configProxy.UsaProxy)
                        {
                            var credential = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                            // Same proxy rules as the older branch, applied to the v400 client.
                            var proxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                            {
                                if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = credential;
                            }

                            ws_Conexao.Proxy = proxy;
                        }

                        ws_Conexao.ClientCertificates.Add(_certificateX509);

                        var consultaV400 = ObterProtocoloConsultaV400(xmlConsultaLote);
                        retConsultaV400 = ws_Conexao.CONSULTANOTASPROTOCOLO(consultaV400);
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure in either branch, including parse errors from building the request,
                // is converted by TratarMensagensErro into an ApplicationException.
                string mensagemRetorno = TratarMensagensErro.TratarExcecoes(ex);

                throw new System.ApplicationException(mensagemRetorno);
            }
        }

        /// <summary>
        /// Reads Protocolo and the two Login codes from the request XML, all in the "NFe"
        /// namespace; a missing element makes .Value throw NullReferenceException.
        /// ObterProtocoloConsulta below does the same for the older types.
        /// </summary>
        private WSETransparencia_V400.SDT_ConsultaProtocoloIn ObterProtocoloConsultaV400(string xmlConsulta)
        {
            var protocoloConsulta = new WSETransparencia_V400.SDT_ConsultaProtocoloIn();
            var xmlDocument = XDocument.Parse(xmlConsulta);

            var xmlRoot = xmlDocument.Root;

            protocoloConsulta.Protocolo = xmlRoot.Element(XName.Get("Protocolo", "NFe")).Value;

            var login = xmlRoot.Element(XName.Get("Login", "NFe"));
            var consultaLogin = new WSETransparencia_V400.SDT_ConsultaProtocoloInLogin
            {
                CodigoContribuinte = login.Element(XName.Get("CodigoContribuinte", "NFe")).Value,
                CodigoUsuario = login.Element(XName.Get("CodigoUsuario", "NFe")).Value
            };
            protocoloConsulta.Login = consultaLogin;
            return protocoloConsulta;
        }

        private SDT_ConsultaProtocoloIn ObterProtocoloConsulta(string xmlConsulta)
        {
            var protocoloConsulta = new SDT_ConsultaProtocoloIn();
            var xmlDocument = XDocument.Parse(xmlConsulta);

            var xmlRoot = xmlDocument.Root;

            protocoloConsulta.Protocolo = xmlRoot.Element(XName.Get("Protocolo", "NFe")).Value;

            var login = xmlRoot.Element(XName.Get("Login", "NFe"));
            var consultaLogin = new SDT_ConsultaProtocoloInLogin
            {
                CodigoContribuinte = login.Element(XName.Get("CodigoContribuinte", "NFe")).Value,

                CodigoUsuario = login.Element(XName.Get("CodigoUsuario", "NFe")).Value
            };
            protocoloConsulta.Login = consultaLogin;
            return protocoloConsulta;
        }

        /// <summary>
        /// Serializes the reply back to XML only to pull out the first Reg20 element, looked up
        /// with and without the "NFe" namespace. The result holds one CodigoVerificacao and one
        /// NumeroNFe line per Reg20 item, followed by that first Reg20 XML. For items numbered 101
        /// and 102 it holds two NumeroNFe elements, and AtualizaLoteNFSeTransparencia, reading the
        /// first, takes 101.
        /// </summary>
        private string MensagemXmlConsulta()
        {
            var xs3 = new XmlSerializer(retConsulta.GetType());
            var sw3 = new StringWriter();
            xs3.Serialize(sw3, retConsulta);

            string nfse = string.Empty;

            var xmlDocument = XDocument.Parse(sw3.ToString());

            var xmlRoot = xmlDocument.Root;

            var xmlNotas = xmlRoot.Element(XName.Get("XML_Notas", "NFe")) ?? xmlRoot.Element(XName.Get("XML_Notas"));
            if (xmlNotas != null)
            {
                var notaFiscal = xmlNotas.Element(XName.Get("Reg20", "NFe")) ?? xmlNotas.Element(XName.Get("Reg20"));

                if (notaFiscal != null)
                    nfse = notaFiscal.ToString();
            }

            var message = xmlRoot.ToString();

            sw3.Close();

            //--Aqui eu monto a mensagem de retorno do webservice
            StringBuilder mensagemRetornoWebService = new StringBuilder();
            mensagemRetornoWebService.AppendLine("<ListaNFSe>");
            mensagemRetornoWebService.AppendLine("<ConsultaNFSe>");
            // Reg20 is read here from the typed reply, not from the parsed XML above, so every
            // item is listed, not just the first.
            foreach (MelleVik.Aplicacao.NFSe.WSETransparencia.SDT_ConsultaNotasProtocoloOutXML_NotasReg20Item notasReg20Item in retConsulta.XML_Notas.Reg20)
            {
                mensagemRetornoWebService.AppendLine("<CodigoVerificacao>" + notasReg20Item.CodVernf + "</CodigoVerificacao>");
                mensagemRetornoWebService.AppendLine(string.Format("<NumeroNFe>{0}</NumeroNFe>", notasReg20Item.NumNf));
            }
            // When no Reg20 element was found, nfse is empty and this adds only an empty line.
            mensagemRetornoWebService.AppendLine(nfse);
            mensagemRetornoWebService.AppendLine("</ConsultaNFSe>");
            mensagemRetornoWebService.AppendLine("</ListaNFSe>");

            return mensagemRetornoWebService.ToString();
        }

        /// <summary>
        /// Same steps as MensagemXmlConsulta, applied to the v400 reply type.
        /// </summary>
        private string MensagemXmlConsultaV400()
        {
            var xs3 = new XmlSerializer(retConsultaV400.GetType());
            var sw3 = new StringWriter();
            xs3.Serialize(sw3, retConsultaV400);

            string nfse = string.Empty;

            var xmlDocument = XDocument.Parse(sw3.ToString());

            var xmlRoot = xmlDocument.Root;

            var xmlNotas = xmlRoot.Element(XName.Get("XML_Notas", "NFe")) ?? xmlRoot.Element(XName.Get("XML_Notas"));
            if (xmlNotas != null)
            {
                var notaFiscal = xmlNotas.Element(XName.Get("Reg20", "NFe")) ?? xmlNotas.Element(XName.Get("Reg20"));

                if (notaFiscal != null)
                    nfse = notaFiscal.ToString();
            }

            var message = xmlRoot.ToString();

            sw3.Close();

            //--Aqui eu monto a mensagem de retorno do webservice
            StringBuilder mensagemRetornoWebService = new StringBuilder();
            mensagemRetornoWebService.AppendLine("<ListaNFSe>");
            mensagemRetornoWebService.AppendLine("<ConsultaNFSe>");
            foreach (WSETransparencia_V400.SDTNotasExportReg20Item notasReg20Item in retConsultaV400.XML_Notas.Reg20)
            {
                mensagemRetornoWebService.AppendLine("<CodigoVerificacao>" + notasReg20Item.CodVernf + "</CodigoVerificacao>");
                mensagemRetornoWebService.AppendLine(string.Format("<NumeroNFe>{0}</NumeroNFe>", notasReg20Item.NumNf));
            }
            mensagemRetornoWebService.AppendLine(nfse);
            mensagemRetornoWebService.AppendLine("</ConsultaNFSe>");
            mensagemRetornoWebService.AppendLine("</ListaNFSe>");

            return mensagemRetornoWebService.ToString();
        }

        private RetornoConsultaLoteNFSe ObterRetornoConsultaLoteRps()
        {
            // Repeats the version test of ConsultaLoteWebService, so the reply field that call
            // filled is the one read.
            if(_emitente.VersaoNfse == VersaoSchemaNfse.v400)
                return this.TratarRetornoVersaoV400();
            else
                return TratarRetorno();
        }

        /// <summary>
        /// Erro starts true and is cleared only when Retorno is true and notes are present. If
        /// Retorno is true but there are no notes, Erro stays true, Situacao is left untouched and
        /// the message is empty.
        /// </summary>
        private RetornoConsultaLoteNFSe TratarRetorno()
        {
            RetornoConsultaLoteNFSe retornoConsultaLote =
                new RetornoConsultaLoteNFSe()
                    {
                        Erro = true
                    };
                string retorno = string.Empty;
                bool protocoloValidado;

                // The notes XML is added whenever notes exist, even when Retorno is false, so
                // XmlNotas can be filled while Erro stays true.
                if (retConsulta.XML_Notas != null)
                {
                    var xmlConsultaLote = MensagemXmlConsulta();
                    retornoConsultaLote.XmlNotas.Add(xmlConsultaLote);
                }

                protocoloValidado = retConsulta.Retorno;

                if (protocoloValidado == false)
                {
                    foreach (SDT_ConsultaNotasProtocoloOutMessage message in retConsulta.Messages)
                        retorno = retorno + " " + message.Description;

                    // Each description is preceded by a space, so a match can never start at index
                    // 0 and > 0 finds any occurrence. For the message "Lote em processamento",
                    // retorno is " Lote em processamento", the case-insensitive match is at 9 and
                    // the lot becomes ProcessandoComErro. With no messages, IndexOf returns -1 and
                    // the lot becomes NaoEncontradoLote.
                    retornoConsultaLote.Situacao = retorno.IndexOf(
                        "Processamento", System.StringComparison.InvariantCultureIgnoreCase) > 0
                                                       ? RetornoConsultaLoteNFSe.SituacaoLote.ProcessandoComErro
                                                       : RetornoConsultaLoteNFSe.SituacaoLote.NaoEncontradoLote;
                }

                if (retConsulta.XML_Notas != null)
                {
                    if (protocoloValidado)
                    {
                        retornoConsultaLote.Erro = false;
                        // Appended to an empty string, because failure messages are gathered only
                        // when Retorno is false.
                        retorno += string.Format(@"A Nota Fiscal está Autorizada");
                        retornoConsultaLote.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComSucesso;
                    }
                }

                retornoConsultaLote.MensagemRetorno = retorno;
                return retornoConsultaLote;
        }

        /// <summary>
        /// Same rules as TratarRetorno, applied to the v400 reply and its message type.
        /// </summary>
        private RetornoConsultaLoteNFSe TratarRetornoVersaoV400()
        {
            RetornoConsultaLoteNFSe retornoConsultaLote =
                new RetornoConsultaLoteNFSe()
                {
                    Erro = true
                };
            string retorno = string.Empty;
            bool protocoloValidado;

            if (retConsultaV400.XML_Notas != null)
            {
                var xmlConsultaLote = MensagemXmlConsultaV400();
                retornoConsultaLote.XmlNotas.Add(xmlConsultaLote);
            }

            protocoloValidado = retConsultaV400.Retorno;

            if (protocoloValidado == false)
            {
                foreach (var message in retConsultaV400.Messages)
                    retorno = retorno + " " + message.Description;

                retornoConsultaLote.Situacao = retorno.IndexOf(
                    "Processamento", System.StringComparison.InvariantCultureIgnoreCase) > 0
                                                   ? RetornoConsultaLoteNFSe.SituacaoLote.ProcessandoComErro
                                                   : RetornoConsultaLoteNFSe.SituacaoLote.NaoEncontradoLote;
            }

            if (retConsultaV400.XML_Notas != null)
            {
                if (protocoloValidado)
                {
                    retornoConsultaLote.Erro = false;
                    retorno += "A Nota Fiscal está Autorizada";
                    retornoConsultaLote.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComSucesso;
                }
            }

            retornoConsultaLote.MensagemRetorno = retorno;
            return retornoConsultaLote;
        }
    }
}
