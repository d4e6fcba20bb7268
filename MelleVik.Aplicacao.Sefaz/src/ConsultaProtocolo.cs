/*
 * Queries a document's protocol status through a web service and returns its reason text and reply
 * XML. The constructors build the client from the factory using the schema version, state, proxy
 * and model. The second constructor replaces that client when it is given a non-empty query state.
 * ConsultarNFe sets the process-wide security protocol and picks the operation by version and
 * client type. It then requires a reply, optionally saves it in debug mode, and has
 * VerificarRetornoConsulta parse it. Failures inside ConsultarNFe's try are passed through
 * TratarMensagensErro.TratarExcecoes and rethrown with the original as the inner exception.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using System.Web.Services.Protocols;
using MelleVik.Aplicacao.Sefaz.FabricaWebService;
using MelleVik.Modelo;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Aplicacao.Sefaz
{
    public class ConsultaProtocolo
    {
        private string chaveAcesso;
        private int tipoAmbiente;
        private Emitente emitente;
        private string xmlRetornoConsulta;
        private SoapHttpClientProtocol nfeConsultaProtocolo;
        private ConfiguracaoProxy configProxy;
        private readonly string xmlDadosMensagem;
        private string estadoConsulta;

        public ConsultaProtocolo(string _chaveAcesso, int _tipoAmbiente, X509Certificate _certificadoX509, Emitente _emitente, string urlWebService, ConfiguracaoProxy proxy, string _xmlDadosMensagem, TipoModeloNF modeloNF)
        {
            this.chaveAcesso = _chaveAcesso;
            tipoAmbiente = _tipoAmbiente;
            this.emitente = _emitente;
            this.configProxy = proxy;
            this.xmlDadosMensagem = _xmlDadosMensagem;
            // No initializer or earlier code sets estadoConsulta, so it is always empty here and
            // this constructor always queries with the emitter's state.
            if (string.IsNullOrEmpty(estadoConsulta))
            {
                estadoConsulta = emitente.Estado;
            }
            nfeConsultaProtocolo = new FabricaWebService.FabricaWebService().ObterConsultaProtocolo(_emitente.VersaoSchema, estadoConsulta, proxy, modeloNF);
            nfeConsultaProtocolo.Url = urlWebService;
            nfeConsultaProtocolo.ClientCertificates.Add(_certificadoX509);
        }

        /// <summary>
        /// The chained constructor has already built a client for the emitter's state. A non-empty
        /// estadoConsulta replaces that client with one for the given state, using the same URL and
        /// certificate; a null or empty value keeps the first client.
        /// </summary>
        public ConsultaProtocolo(string _chaveAcesso, int _tipoAmbiente, X509Certificate _certificadoX509, Emitente _emitente, string urlWebService, string estadoConsulta, ConfiguracaoProxy _proxy, string _xmlDadosMensagem, TipoModeloNF modeloNF)
            : this(_chaveAcesso, _tipoAmbiente, _certificadoX509, _emitente, urlWebService, _proxy, _xmlDadosMensagem, modeloNF)
        {
            if (!string.IsNullOrEmpty(estadoConsulta))
            {
                this.estadoConsulta = estadoConsulta;
                nfeConsultaProtocolo = new FabricaWebService.FabricaWebService().ObterConsultaProtocolo(_emitente.VersaoSchema, estadoConsulta, _proxy, modeloNF);
                nfeConsultaProtocolo.Url = urlWebService;
                nfeConsultaProtocolo.ClientCertificates.Add(_certificadoX509);
            }
        }

        public RetornoConsultaProtocolo ConsultarNFe()
        {
            // This call is outside the try, so an exception here reaches the caller without going
            // through TratarExcecoes.
            System.Net.ServicePointManager.SecurityProtocol = Util.DefinirProtocoloSeguranca(emitente, TipoWebService.WS_Consulta);
            try
            {
                System.Xml.XmlNode nodoConsulta = null;

                // v4_00_BA tries NfeConsulta3 and then the BA type, and otherwise casts directly
                // to NfeConsulta2, which throws InvalidCastException for any other client.
                // Versions with no case leave nodoConsulta null, which the check below rejects.
                switch (emitente.VersaoSchema)
                {
                    case VersaoSchema.v4_00:
                        V4_ConsultaNF.NFeConsultaProtocolo4 servico = (V4_ConsultaNF.NFeConsultaProtocolo4)nfeConsultaProtocolo;
                        nodoConsulta = servico.nfeConsultaNF(Util.GetXmlStringAs_XmlNode(xmlDadosMensagem));
                        break;
                    case VersaoSchema.v4_00_BA:
                        if (nfeConsultaProtocolo is V3_ConsultaNF.NfeConsulta3 == true)
                        {
                            V3_ConsultaNF.NfeConsulta3 servico3 = (V3_ConsultaNF.NfeConsulta3)nfeConsultaProtocolo;
                            nodoConsulta = servico3.nfeConsultaNF(Util.GetXmlStringAs_XmlNode(xmlDadosMensagem));
                        }
                        else if (nfeConsultaProtocolo is V3BA_ConsultaNF.NfeConsulta == true)
                        {
                            V3BA_ConsultaNF.NfeConsulta servico3 = (V3BA_ConsultaNF.NfeConsulta)nfeConsultaProtocolo;
                            nodoConsulta = servico3.nfeConsultaNF(Util.GetXmlStringAs_XmlNode(xmlDadosMensagem));
                        }
                        else
                        {
                            V2_ConsultaNF.NfeConsulta2 servico2 = (V2_ConsultaNF.NfeConsulta2)nfeConsultaProtocolo;
                            nodoConsulta = servico2.nfeConsultaNF2(Util.GetXmlStringAs_XmlNode(xmlDadosMensagem));

                        }
                        break;
                }

                //valida o return do nodoConsulta
                if (!(nodoConsulta != null && nodoConsulta.OuterXml != null))
                {
                    throw new ApplicationException(string.Format("O Sefaz não retornou o XML da consulta da Nota."));
                }

                xmlRetornoConsulta = nodoConsulta.OuterXml;
                // The reply is saved before parsing, so a reply that fails to parse is still kept
                // for inspection.
                if(ConfiguracaoHost.FlagDebug) ConfiguracaoHost.SalvarXmlFuncaoDebug("RetornoConsultarNFeSefaz.xml", xmlRetornoConsulta);

                RetornoConsultaProtocolo retorno = VerificarRetornoConsulta();
                return retorno;
            }
            catch (Exception ex)
            {
                string erro = TratarMensagensErro.TratarExcecoes(ex);
                throw new Exception(erro, ex);
            }
        }

        /// <summary>
        /// v4_00_HomologacaoNacional, v4_00 and v4_00_BA all use LerXmlRetornoV310; any other
        /// version returns null. Parse and read errors are rethrown as an Exception that keeps only
        /// the message.
        /// </summary>
        private RetornoConsultaProtocolo VerificarRetornoConsulta()
        {
            try
            {
                RetornoConsultaProtocolo retorno = null;
                XDocument xmlDocumentoRetorno = XDocument.Parse(xmlRetornoConsulta);
                XElement elementoRetConsNFe = xmlDocumentoRetorno.Root;

                switch (emitente.VersaoSchema)
                {
                    case VersaoSchema.v4_00_HomologacaoNacional:
                    case VersaoSchema.v4_00:
                        retorno = LerXmlRetornoV310(elementoRetConsNFe);
                        break;

                    case VersaoSchema.v4_00_BA:
                        retorno = LerXmlRetornoV310(elementoRetConsNFe);
                        break;
                }

                return retorno;
            }
            catch(Exception ex)
            {
                throw new Exception(string.Format("Ocorreram problemas durante a verificacao do retorno da Consulta. Erro: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Reads only xMotivo, and a missing xMotivo throws. XElement.ToString indents its output,
        /// so XmlRetorno is a reformatted copy rather than the exact reply text.
        /// </summary>
        private static RetornoConsultaProtocolo LerXmlRetornoV310(XElement elementoRetConsNFe)
        {
            RetornoConsultaProtocolo retornoConsultaProtocolo = new RetornoConsultaProtocolo();

            XElement xmotivo = elementoRetConsNFe.Element("{http://www.portalfiscal.inf.br/nfe}xMotivo");

            retornoConsultaProtocolo.MensagemRetorno = xmotivo.Value;
            retornoConsultaProtocolo.XmlRetorno = elementoRetConsNFe.ToString();
            return retornoConsultaProtocolo;
        }

        /// <summary>
        /// Sets the message from the matching event for status "101". For cUF "35" with status
        /// "100" it also edits the XML: a reply with procEventoNFe tpEvento "110111" and xEvento
        /// "E" ends with cStat "101", xMotivo "E" and message "E". A missing cUF throws whenever
        /// cStat exists.
        /// </summary>
        private static RetornoConsultaProtocolo LerXmlRetornoV200(XElement elementoRetConsNFe)
        {
            RetornoConsultaProtocolo retornoConsultaProtocolo = new RetornoConsultaProtocolo();

            XElement xmotivo = elementoRetConsNFe.Element("{http://www.portalfiscal.inf.br/nfe}xMotivo");

            XElement elementoUF = elementoRetConsNFe.Element("{http://www.portalfiscal.inf.br/nfe}cUF");
            string xmotivoNovo;

            XElement elementoStatus = elementoRetConsNFe.Element(XName.Get("cStat", "http://www.portalfiscal.inf.br/nfe"));
            if (elementoStatus != null)
            {
                if (elementoStatus.Value == "101" && VerificarRetornoCancelamento(elementoRetConsNFe, out xmotivoNovo) == true)
                {
                    retornoConsultaProtocolo.MensagemRetorno = xmotivoNovo; 

                }
            }



            if (elementoStatus != null && elementoUF.Value == "35" && elementoStatus.Value == "100")
            {
                if (VerificarRetornoCancelamento(elementoRetConsNFe, out xmotivoNovo) == true)
                {
                    elementoStatus.Value = "101";
                    xmotivo.Value = xmotivoNovo;
                    retornoConsultaProtocolo.MensagemRetorno = xmotivoNovo; 
                }
            }

            // If the matched event had no xEvento, the text is empty and this falls back to
            // xMotivo, which the block above may have just set to empty too.
            if (string.IsNullOrEmpty(retornoConsultaProtocolo.MensagemRetorno)) 
                retornoConsultaProtocolo.MensagemRetorno = xmotivo.Value;
                


            retornoConsultaProtocolo.XmlRetorno = elementoRetConsNFe.ToString();
            return retornoConsultaProtocolo;
        }

        /// <summary>
        /// Scans procEventoNFe children of the root in document order through retEvento and
        /// infEvento. It returns true at the first one whose tpEvento is "110111", with its xEvento
        /// text or empty. Otherwise it returns false with an empty message.
        /// </summary>
        private static bool VerificarRetornoCancelamento(XElement elementoRetConsNFe, out string mensagem)
        {
            mensagem = string.Empty;

            IEnumerable<XElement> procEventoNotaList = elementoRetConsNFe.Elements(XName.Get("procEventoNFe", "http://www.portalfiscal.inf.br/nfe"));
            foreach (XElement procEventoNota in procEventoNotaList)
            {
                XElement retEvento = procEventoNota.Element(XName.Get("retEvento", "http://www.portalfiscal.inf.br/nfe"));
                if (retEvento != null)
                {
                    XElement infEvento = retEvento.Element(XName.Get("infEvento", "http://www.portalfiscal.inf.br/nfe"));
                    if (infEvento != null)
                    {
                        XElement tpEvento = infEvento.Element(XName.Get("tpEvento", "http://www.portalfiscal.inf.br/nfe"));
                        XElement xevento = infEvento.Element(XName.Get("xEvento", "http://www.portalfiscal.inf.br/nfe"));
                        if (tpEvento != null && tpEvento.Value == "110111")
                        {
                            if (xevento != null) mensagem = xevento.Value;
                            return true;
                        }
                    }
                }
            }
            return false;
        }


    }

    /// <summary>
    /// MensagemRetorno holds the reply's xMotivo, and XmlRetorno holds the indented root element
    /// text.
    /// </summary>
    public class RetornoConsultaProtocolo
    {
        public string XmlRetorno { get; set; }
        public string MensagemRetorno { get; set; }
    }
}
