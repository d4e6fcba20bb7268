/*
 * Sends a recipient manifestation event for an NF-e to SEFAZ and reads the reply into a
 * RetornoManifestacao. The constructor asks FabricaWebService for a reception client, passing true
 * as the last argument, and sets the client's URL and certificate. RetManifestacaoDestinatario
 * picks the generated client type from the emitter's schema version and, for V200, from the
 * client's runtime type. It then sends the stored XML and passes the reply to LeituraXML. Codes
 * 577 to 579 replace the message with a clock-difference text, and every failure is rethrown with
 * a message from TratarMensagensErro.
 */
using System;
using System.Web.Services.Protocols;
using System.Xml;
using MelleVik.Aplicacao.Sefaz.FabricaWebService;
using MelleVik.Modelo.Entidades;
using MelleVik.Aplicacao.Sefaz.V2_RecepcaoEvento;
using MelleVik.Aplicacao.Sefaz.V3_RecepcaoEvento;
using MelleVik.Aplicacao.Sefaz.V3BA_RecepcaoEvento;
using MelleVik.Aplicacao.Sefaz.V4AN_RecepcaoEvento;
using System.Security.Cryptography.X509Certificates;

namespace MelleVik.Aplicacao.Sefaz
{
    public class ManifestacaoDestinatario
    {
        Emitente emitente;
        X509Certificate2 certificado;
        SoapHttpClientProtocol nfeManifesta;
        ConfiguracaoProxy configProxy;
        readonly string xmlManifesta;

        public ManifestacaoDestinatario(X509Certificate2 _certificadoX509, Emitente _emitente, string _urlWebService, ConfiguracaoProxy _proxy, string _xmlManifesta)
        {
            emitente = _emitente;
            certificado = _certificadoX509;
            configProxy = _proxy;
            xmlManifesta = _xmlManifesta;
            nfeManifesta = new FabricaWebService.FabricaWebService().ObterRecepcaoEvento(_emitente.VersaoSchema, _emitente.Estado, _proxy, true);
            nfeManifesta.Url = _urlWebService;
            nfeManifesta.ClientCertificates.Add(certificado);
        }

        public RetornoManifestacao RetManifestacaoDestinatario()
        {
            try
            {
                XmlNode xmlRetorno = null;

                // Only V4 and V200 are handled; any other version throws
                // ArgumentOutOfRangeException, which the catch turns into a rewritten exception.
                switch (emitente.VersaoSchema)
                {
                    case VersaoSchema.V4:
                        // V4 calls nfeRecepcaoEventoNF on the V4AN client; the cast throws if the
                        // factory returned another type.
                        xmlRetorno = ((MelleVik.Aplicacao.Sefaz.V4AN_RecepcaoEvento.NFeRecepcaoEvento4)nfeManifesta).nfeRecepcaoEventoNF(Util.GetXmlStringAs_XmlNode(xmlManifesta));
                        break;
                    case VersaoSchema.V200:
                        // For V200 the concrete type decides: V3 is tried first, then V3BA, and
                        // any other client is cast to the V2 type.
                        if (nfeManifesta is MelleVik.Aplicacao.Sefaz.V3_RecepcaoEvento.RecepcaoEvento)
                        {
                            xmlRetorno = ((MelleVik.Aplicacao.Sefaz.V3_RecepcaoEvento.RecepcaoEvento)nfeManifesta).nfeRecepcaoEvento(Util.GetXmlStringAs_XmlNode(xmlManifesta));
                        }
                        else if (nfeManifesta is MelleVik.Aplicacao.Sefaz.V3BA_RecepcaoEvento.RecepcaoEvento)
                        {
                            xmlRetorno = ((MelleVik.Aplicacao.Sefaz.V3BA_RecepcaoEvento.RecepcaoEvento)nfeManifesta).nfeRecepcaoEvento(Util.GetXmlStringAs_XmlNode(xmlManifesta));
                        }
                        else
                        {
                            xmlRetorno = ((MelleVik.Aplicacao.Sefaz.V2_RecepcaoEvento.RecepcaoEvento)nfeManifesta).nfeRecepcaoEvento(Util.GetXmlStringAs_XmlNode(xmlManifesta));
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                RetornoManifestacao retorno = new RetornoManifestacao();

                // A null reply becomes an explicit exception before parsing is attempted.
                if (xmlRetorno == null)
                {
                    throw new Exception("SEFAZ retornou um XML NULO");
                }

                retorno = LeituraXML(xmlRetorno);

                // The xMotivo text is replaced, and only SEFAZ's registration time is quoted,
                // because no local creation time is recorded here.
                if (retorno.Cstat == 577 || retorno.Cstat == 578 || retorno.Cstat == 579)
                {
                    retorno.Mensagem =
                        $"Código Erro: {retorno.Cstat}. O horário atual do computador onde está instalado o Host/WebService está diferente em relação ao horário da sefaz. {$"Acerte o horário do computador ou utilize a configuração do programa Host para corrigir a diferença. {Environment.NewLine}[Data-Hora Sefaz: {retorno.DataRegistroEvento} ]"}";
                }

                return retorno;
            }
            catch (Exception excecao)
            {
                string msg = TratarMensagensErro.TratarExcecoes(excecao);
                throw new Exception(msg, excecao);
            }
        }
        private RetornoManifestacao LeituraXML(XmlNode xmlNode)
        {
            try
            {
                var retNode = xmlNode;
                var manRetorno = new RetornoManifestacao();

                // Top-level cStat and xMotivo are read first, then overwritten by those inside the
                // first child of retEvento.
                foreach (XmlNode item in retNode.ChildNodes)
                {
                    switch (item.Name)
                    {
                        case "cStat":
                            manRetorno.Cstat = short.Parse(item.InnerText);
                            break;
                        case "xMotivo":
                            manRetorno.Mensagem = item.InnerText;
                            break;
                        // The batch-level registration time is ignored; DataRegistroEvento comes
                        // only from inside retEvento.
                        case "dhRegEvento":
                            break;
                        case "retEvento":
                            foreach (XmlNode retEventoAttr in item.FirstChild.ChildNodes)
                            {
                                switch (retEventoAttr.Name)
                                {
                                    case "cStat":
                                        // short.Parse throws on empty or non-numeric text, which
                                        // ends in the catch below.
                                        manRetorno.Cstat = short.Parse(retEventoAttr.InnerText);
                                        break;
                                    case "xMotivo":
                                        manRetorno.Mensagem = retEventoAttr.InnerText;
                                        break;
                                    case "xEvento":
                                        // Appended with a leading space and no spaces around the
                                        // dash. For example, xMotivo "Evento registrado", cStat
                                        // 135 and xEvento "Ciencia da Operacao" give "Evento
                                        // registrado 135-Ciencia da Operacao".
                                        manRetorno.Mensagem += string.Format(" {0}-{1}", manRetorno.Cstat, retEventoAttr.InnerText);
                                        break;
                                    case "dhRegEvento":
                                        manRetorno.DataRegistroEvento = string.Format(retEventoAttr.InnerText);
                                        break;
                                }
                            }

                            // XmlRetorno holds only the retEvento element and stays null when none
                            // is present.
                            manRetorno.XmlRetorno = item.OuterXml;

                            break;
                    }
                }
                return manRetorno;
            }
            catch (Exception ex)
            {
                // Only the text of the original error is kept; the calling method's catch wraps
                // this again through TratarMensagensErro.
                throw new Exception("Ocorreram problemas durante a verificacao do retorno. Erro: " + ex.Message + " - StackTrace: " + ex.StackTrace);
            }
        }
    }

    public class RetornoManifestacao
    {
        public string XmlRetorno { get; set; }
        public string DataRegistroEvento { get; set; }
        public string Mensagem { get; set; }
        public short Cstat { get; set; }
    }
}
