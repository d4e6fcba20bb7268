/*
 * Asks the web service for the result of a previously sent lote, using a prepared request message,
 * and classifies the reply. ConsultaResultadoProcessamento calls the client chosen by schema
 * version and stores the reply XML in retornoXmlConsulta. Only then does it call
 * VerificaRetornoConsulta, which parses that field. VerificaStatusLoteRetorno maps the cStat text
 * to a StatusLote or throws. Failures in the call are reworded by TratarMensagensErro, with the
 * original kept as inner exception.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Linq;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Aplicacao.Sefaz
{
    public class RetRecepcaoLote
    {
        private readonly long numeroRecibo;
        private readonly TipoAmbiente tipoAmbiente;
        private readonly Emitente emitente;
        private SoapHttpClientProtocol consProcessamentoLote;
        private ConfiguracaoProxy proxy;
        private string retornoXmlConsulta;
        /// <summary>
        /// This request body is sent unchanged on every call; the caller builds it.
        /// </summary>
        private readonly string xmlDadosMensagem;

        public RetRecepcaoLote(long numeroRecibo, TipoAmbiente tipoAmbiente, Emitente emitente, X509Certificate2 certificadoX509, string urlWebService, ConfiguracaoProxy proxy, string _xmlDadosMensagem)
        {
            this.numeroRecibo = numeroRecibo;
            this.tipoAmbiente = tipoAmbiente;
            this.emitente = emitente;
            this.proxy = proxy;
            xmlDadosMensagem = _xmlDadosMensagem;

            consProcessamentoLote = new FabricaWebService.FabricaWebService().ObterRetRecepcaoLote(this.emitente.VersaoSchema, this.emitente.Estado, proxy);

            consProcessamentoLote.Url = urlWebService;
            consProcessamentoLote.ClientCertificates.Add(certificadoX509);
        }

        public RetornoConsulta ConsultaResultadoProcessamento()
        {
            // This process-wide setting is chosen here for the Autorizacao service type.
            ServicePointManager.SecurityProtocol = Util.DefinirProtocoloSeguranca(emitente, TipoWebService.Autorizacao);
            XmlNode xmlRetornoNode = null;
            try
            {
                // Only v400 and v310 are dispatched. For any other version xmlRetornoNode stays
                // null, so the ApplicationException below is raised and then wrapped by the catch.
                switch (emitente.VersaoSchema)
                {
                    case VersaoSchema.v400:
                        xmlRetornoNode = ((V4_RetAutorizacao.NFeRetAutorizacao4)consProcessamentoLote).nfeRetAutorizacaoLote(Util.GetXmlStringAs_XmlNode(xmlDadosMensagem));
                        break;
                    case VersaoSchema.v310:
                        // For v310 the client types are tried in turn with as-casts.
                        // V2_RetAutorizacao is the last resort, and a client of yet another type
                        // makes that cast throw.
                        var retAutorizacao310 = consProcessamentoLote as V3_RetAutorizacao.NfeRetAutorizacao3;

                        if (retAutorizacao310 != null)
                        {
                            xmlRetornoNode = retAutorizacao310.nfeRetAutorizacao(Util.GetXmlStringAs_XmlNode(xmlDadosMensagem));
                        }
                        else
                        {
                            var retAutorizacao310BA = consProcessamentoLote as V3BA_RetAutorizacao.NfeRetAutorizacao;

                            if (retAutorizacao310BA != null)
                            {
                                xmlRetornoNode = retAutorizacao310BA.nfeRetAutorizacaoLote(Util.GetXmlStringAs_XmlNode(xmlDadosMensagem));
                            }
                            else
                            {
                                xmlRetornoNode = ((V2_RetAutorizacao.NfeRetAutorizacao)consProcessamentoLote).nfeRetAutorizacaoLote(Util.GetXmlStringAs_XmlNode(xmlDadosMensagem));
                            }
                        }
                        break;
                }

                if (xmlRetornoNode != null && xmlRetornoNode.OuterXml != null)
                {
                    if (ConfiguracaoHost.FlagDebug) ConfiguracaoHost.SalvarXmlFuncaoDebug("RetornoConsultaLoteSefaz.xml", xmlRetornoNode.OuterXml);
                    retornoXmlConsulta = xmlRetornoNode.OuterXml;
                }
                else
                {
                    throw new ApplicationException("O Sefaz não retornou o XML do envio de lote.");
                }
            }
            catch (Exception excecao)
            {
                throw new Exception(TratarMensagensErro.TratarExcecoes(excecao), excecao);
            }

            // This call runs outside the try, so its exceptions reach the caller without
            // TratarExcecoes rewording.
            return VerificaRetornoConsulta();
        }

        private RetornoConsulta VerificaRetornoConsulta()
        {
            RetornoConsulta retLoteRetorno = new RetornoConsulta();
            try
            {
                var xd = XDocument.Parse(retornoXmlConsulta);
                var elemento = xd.Root;
                // verAplicTag holds the cStat element. Both cStat and xMotivo must exist, because
                // their Value is read directly.
                var verAplicTag = elemento.Element("{http://www.portalfiscal.inf.br/nfe}cStat");
                var statusLote = elemento.Element("{http://www.portalfiscal.inf.br/nfe}xMotivo");

                // This runs before MensagemRetorno is set, so an unmapped code throws and no
                // result is returned. For example, "105" gives EnviadoSucesso.
                retLoteRetorno.StatusLoteRetorno = VerificaStatusLoteRetorno(verAplicTag.Value, statusLote.Value);
                retLoteRetorno.MensagemRetorno = statusLote.Value;

                var cMsg = elemento.Element("{http://www.portalfiscal.inf.br/nfe}cMsg");
                var xMsg = elemento.Element("{http://www.portalfiscal.inf.br/nfe}xMsg");

                // When both cMsg and xMsg are present they are appended after xMotivo: xMotivo
                // "Lote processado", cMsg "200" and xMsg "Aviso" give "Lote processado 200 Aviso".
                if (cMsg != null && xMsg != null)
                {
                    string msgNovaSefaz = string.Format("{0} {1}", cMsg.Value, xMsg.Value);
                    retLoteRetorno.MensagemRetorno += string.Format(" {0}", msgNovaSefaz);
                }

                retLoteRetorno.XmlRetorno = elemento.ToString();
                return retLoteRetorno;
            }
            catch (ApplicationException excecao)
            {
                // An ApplicationException from VerificaStatusLoteRetorno is rethrown as a new one
                // carrying only its message, which is the xMotivo text.
                throw new ApplicationException(excecao.Message);
            }
            catch (Exception ex)
            {
                // Any other failure, such as a missing cStat or malformed XML, becomes a generic
                // Exception carrying the message and stack trace as text.
                throw new Exception("Ocorreram problemas durante a verificacao do retorno da Consulta. Erro: " + ex.Message + " - StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// "104" gives Autorizado, "105" EnviadoSucesso and "106" NaoEncontrado, while both "248"
        /// and "223" give ComDenegacao. Any other code throws an ApplicationException whose message
        /// is mensagemStatus.
        /// </summary>
        private static StatusLote VerificaStatusLoteRetorno(string codStatus, string mensagemStatus)
        {
            switch (codStatus)
            {
                case "104":
                    return StatusLote.Autorizado;
                case "105":
                    return StatusLote.EnviadoSucesso;
                case "106":
                    return StatusLote.NaoEncontrado;
                case "248":
                    return StatusLote.ComDenegacao;
                case "223":
                    return StatusLote.ComDenegacao;
                default:
                    throw new ApplicationException(string.Format(mensagemStatus));
            }
        }
    }

    /// <summary>
    /// Dados retornados na consulta do Envio de lotes da NFe.
    /// Contém o lote verificado, a mensagem de erro e o Xml de retorno
    /// </summary>
    public class RetornoConsulta
    {
        /// <summary>
        /// StatusLoteRetorno comes from the mapped cStat; XmlRetorno holds the whole root element
        /// as serialized by XElement.ToString.
        /// </summary>
        public StatusLote StatusLoteRetorno;
        public string XmlRetorno;

        public string MensagemRetorno;
    }
}
