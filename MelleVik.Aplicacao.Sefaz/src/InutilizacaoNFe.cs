/*
 * Sends an invalidation request to the invalidation web service and parses its answer. The
 * constructor obtains a SOAP client from FabricaWebService for the issuer's schema version, state
 * and document model, then sets its URL and attaches the certificate. InutilizarNFe sets the
 * process-wide security protocol through Util.DefinirProtocoloSeguranca, casts the client to the
 * concrete type the schema version calls for, posts the request as an XmlNode and passes the reply
 * to LeituraXML. Errors from any step are rethrown as an Exception whose message comes from
 * TratarMensagensErro.TratarExcecoes, with the original kept as inner exception.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Web.Services.Protocols;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Aplicacao.Sefaz
{
    public class InutilizacaoNFe
    {
        private Emitente emitente;
        private X509Certificate2 certificado;
        private ConfiguracaoProxy proxy;

        private SoapHttpClientProtocol nfeInutilizacao;

        private readonly TipoModeloNF tipoModelo;

        string xmlInutilizacao;
        public InutilizacaoNFe(Emitente _emitente, X509Certificate2 _certificado, string _urlWebService, ConfiguracaoProxy _proxy, string _xmlInutilizacao, TipoModeloNF modeloNF)
        {

            this.emitente = _emitente;
            this.certificado = _certificado;
            this.proxy = _proxy;

            this.xmlInutilizacao = _xmlInutilizacao;

            tipoModelo = modeloNF;


            FabricaWebService.FabricaWebService fabrica = new FabricaWebService.FabricaWebService();

            // The proxy settings are passed only to the factory; this class does not read them
            // again. The cast requires the factory to return a SoapHttpClientProtocol.
            nfeInutilizacao = (SoapHttpClientProtocol)fabrica.ObterInutilizacao(emitente.VersaoSchema, emitente.Estado, _proxy, modeloNF);

            nfeInutilizacao.Url = _urlWebService;

            nfeInutilizacao.ClientCertificates.Add(this.certificado);
        }

        public RetornoInutilizacao InutilizarNFe()
        {
            // ServicePointManager.SecurityProtocol is a static setting, so this affects every
            // later request in the process; model 55 selects TipoWebService.Inutilizacao and any
            // other model TipoWebService.NotaFiscalConsumidor.
            System.Net.ServicePointManager.SecurityProtocol = Util.DefinirProtocoloSeguranca(
                emitente, tipoModelo == TipoModeloNF.NotaFiscalModelo55
                ? TipoWebService.Inutilizacao
                : TipoWebService.NotaFiscalConsumidor);

            try
            {
                XmlNode nfeRetInutilizacao = null;

                // For v_3_10 the client's runtime type decides the call: NfeInutilizacao3, the
                // V3BA client, or the V2 client with nfeInutilizacaoNF2; v_4_0 casts directly to
                // NFeInutilizacao4, so another client type throws InvalidCastException there.
                switch (emitente.VersaoSchema)
                {
                    case VersaoSchema.v_3_10:

                        if (nfeInutilizacao is V3_Inutilizacao.NfeInutilizacao3)
                            nfeRetInutilizacao = ((V3_Inutilizacao.NfeInutilizacao3)nfeInutilizacao).nfeInutilizacaoNF(Util.GetXmlStringAs_XmlNode(xmlInutilizacao));
                        else if (nfeInutilizacao is V3BA_Inutilizacao.NfeInutilizacao)
                            nfeRetInutilizacao = ((V3BA_Inutilizacao.NfeInutilizacao)nfeInutilizacao).nfeInutilizacaoNF(Util.GetXmlStringAs_XmlNode(xmlInutilizacao));

                        else if (nfeInutilizacao is V2_Inutilizacao.NfeInutilizacao2)
                            nfeRetInutilizacao = ((V2_Inutilizacao.NfeInutilizacao2)nfeInutilizacao).nfeInutilizacaoNF2(Util.GetXmlStringAs_XmlNode(xmlInutilizacao));


                        break;
                    case VersaoSchema.v_4_0:

                        nfeRetInutilizacao = ((V4_Inutilizacao.NFeInutilizacao4)nfeInutilizacao).nfeInutilizacaoNF(Util.GetXmlStringAs_XmlNode(xmlInutilizacao));

                        break;
                }

                RetornoInutilizacao retorno = LeituraXML(nfeRetInutilizacao);

                return retorno;

            }
            catch (Exception ex)
            {
                string strErro = TratarMensagensErro.TratarExcecoes(ex);

                throw new Exception(strErro, ex);
            }
        }

        private static RetornoInutilizacao LeituraXML(XmlNode xmlNode)
        {
            try
            {
                XmlNode doc = xmlNode;

                RetornoInutilizacao retorno = new RetornoInutilizacao();

                // Status and message are read from direct children and from inside infInut; the
                // loop runs in document order, so a later occurrence overwrites an earlier one.
                foreach (XmlNode no in doc.ChildNodes)
                {
                    switch (no.Name)
                    {
                        case "cStat":
                            // short.Parse throws on non-numeric or out-of-range text; the catch
                            // below turns that into an Exception carrying the message and stack
                            // trace as text.
                            retorno.Status = short.Parse(no.InnerText);
                            break;
                        case "xMotivo":
                            retorno.Mensagem = no.InnerText;
                            break;
                        case "infInut":
                            foreach (XmlNode infNo in no.ChildNodes)
                            {
                                switch (infNo.Name)
                                {
                                    case "cStat":
                                        retorno.Status = short.Parse(infNo.InnerText);
                                        break;
                                    case "xMotivo":
                                        retorno.Mensagem = infNo.InnerText;
                                        break;
                                }

                            }
                            break;
                    }
                }

                // The full reply is kept whether or not cStat or xMotivo were found, so callers
                // can still compare Status with RetornoInutilizacao.StatusInutilizado or inspect
                // the raw XML.
                retorno.xmlRetorno = xmlNode.OuterXml;
                return retorno;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Ocorreram problemas durante a verificação do retorno. Erro: {0} - StackTrace: {1}",
                                ex.Message, ex.StackTrace));
            }
        }
    }
}
