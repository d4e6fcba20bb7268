/*
 * Applies Sefaz replies to lots and notas fiscais. It reads cStat, nProt and xMotivo from the
 * returned XML and uses them to set StatusNota, NumeroProtocolo and MensagemNota. For authorized
 * or denied notas it also builds the distribution document through GeraXmlProcNFe, joining a
 * protNFe fragment with the nota's own XML. RealizaAtualizacaoLote matches each protNFe of a lot
 * query to a nota by access key. The AtualizaNota overloads handle a single nota's protocol,
 * cancellation, correction letter or event reply. ObterStatusNota turns a cStat string into a
 * StatusNota, while ModificarXMLProtocolo and GerarDocAutorizadoEPEC write a protNFe fragment by
 * string concatenation before it goes to GeraXmlProcNFe.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Aplicacao.Sefaz
{
    /// <summary>
    /// Holds no state of its own; each update method reads and changes only the objects passed in
    /// and returns nothing.
    /// </summary>
    public static class AtualizaLote
    {
        /// <summary>
        /// The root may hold any number of protNFe children, and a root with none leaves the lot
        /// unchanged. Notas of the lot that no protNFe matches are also left as they were.
        /// </summary>
        public static void RealizaAtualizacaoLote(Lote lote, string xmlRetornoConsulta)
        {
            try
            {
                // XDocument.Parse throws XmlException on malformed text, which reaches the generic
                // catch below and comes out with the "Ocorreram problemas durante a atualizacao do
                // lote" prefix.
                var _xmlRetornoConsulta = XDocument.Parse(xmlRetornoConsulta);

                var xml = _xmlRetornoConsulta.Root;
                if (xml is null)
                {
                    throw new ApplicationException(string.Format("Ocorreram problemas ao ler o xml de Retorno da Consulta na atualizacao do Lote"));
                }

                // Only direct children of the root in the NF-e namespace are read; a protNFe
                // nested deeper or without that namespace is not found.
                var protocoloElements = xml.Elements("{http://www.portalfiscal.inf.br/nfe}protNFe").ToList();

                foreach (var protNfeElement in protocoloElements)
                {
                    var infProtElement = protNfeElement.Element("{http://www.portalfiscal.inf.br/nfe}infProt");

                    if (infProtElement != null)
                    {
                        var chaveAcesso = infProtElement.Element("{http://www.portalfiscal.inf.br/nfe}chNFe");

                        // The match is exact string equality on ChaveAcesso; if two notas share a
                        // key, only the first one in ListaDeNotasFiscais is updated.
                        var nota =
                            lote.ListaDeNotasFiscais.Where(x => x.ChaveAcesso == chaveAcesso.Value)
                                .FirstOrDefault();

                        // A key that no nota in the lot carries goes to the else branch and aborts
                        // the whole loop. protNFe entries after it are not applied, while notas
                        // handled before it keep their changes.
                        if (nota != null)
                        {
                            var cStat = infProtElement.Element("{http://www.portalfiscal.inf.br/nfe}cStat");
                            // cStat must be present. 100 and 150 map to Autorizada, 101 and 151 to
                            // Cancelada, 110, 205 and 301 to 303 to Denegada, and anything else to Rejeitada.
                            nota.StatusNota = ObterStatusNota(cStat.Value);

                            var nProt = infProtElement.Element("{http://www.portalfiscal.inf.br/nfe}nProt");
                            // A missing or empty nProt keeps the nota's earlier NumeroProtocolo. A
                            // non-numeric value makes Convert.ToInt64 throw FormatException, which
                            // the generic catch wraps.
                            if (nProt != null)
                            {
                                if (!string.IsNullOrEmpty(nProt.Value))
                                    nota.NumeroProtocolo = Convert.ToInt64(nProt.Value);
                            }

                            var xMotivo = infProtElement.Element("{http://www.portalfiscal.inf.br/nfe}xMotivo");
                            // For example, cStat 100 with xMotivo "Autorizado o uso da NF-e" gives
                            // MensagemNota "100 - Autorizado o uso da NF-e".
                            nota.MensagemNota = cStat.Value + " - " + xMotivo.Value;

                            // Only Autorizada and Denegada get a distribution document. Here the
                            // protNFe element is passed as it came, namespace included, whereas
                            // the single-nota readers first write it again through
                            // ModificarXMLProtocolo.
                            if (nota.StatusNota == StatusNota.Autorizada || nota.StatusNota == StatusNota.Denegada)
                            {
                                var xmlBuilder = new GeraXmlProcNFe(protNfeElement.ToString(), nota.NotaXml, lote.Emitente.VersaoSchema);
                                nota.DocDistribuicaoNota = xmlBuilder.GerarXmlProcNFe();
                            }

                            // An existing timestamp is kept; DataHora is filled with local time
                            // only when it is null or DateTime.MinValue.
                            if (!nota.DataHora.HasValue || nota.DataHora.Value == DateTime.MinValue)
                                nota.DataHora = DateTime.Now;
                        }
                        else
                        {
                            var cStat = infProtElement.Element("{http://www.portalfiscal.inf.br/nfe}cStat");
                            var xMotivo = infProtElement.Element("{http://www.portalfiscal.inf.br/nfe}xMotivo");
                            var statusErro = cStat.Value + " - " + xMotivo.Value;
                            var msgErro = statusErro + ". Verifique se a chave de acesso no IXVINIA2003 está correta: " + chaveAcesso.Value;

                            throw new ApplicationException(msgErro);
                        }
                    }
                    else
                    {
                        // A protNFe without infProt also aborts the loop, and the message carries
                        // the whole received XML.
                        throw new ApplicationException("Erro ao ler o Xml de retorno da Consulta, elemento infProt nao foi encontrado " + xmlRetornoConsulta);
                    }
                }
            }
            catch (ApplicationException ex)
            {
                // ApplicationExceptions raised above are rethrown as a plain Exception with their
                // stack trace text appended to the message; the original is not attached as
                // InnerException.
                throw new Exception(ex.Message + " - StackTrace: " + ex.StackTrace);
            }
            catch (Exception ex)
            {
                // Every other failure gets the generic prefix. An exception thrown inside the
                // catch above does not pass through this sibling handler, so messages are never
                // prefixed twice.
                throw new Exception("Ocorreram problemas durante a atualizacao do lote: " + ex.Message + " -  StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// The reader is chosen by the emitter's schema: PL_007 uses LerDadosXmlV200, and PL_008
        /// and PL_009_V4 use LerDadosXmlV310. Any other schema leaves the nota unchanged without
        /// raising an error. nota.Lote.Emitente must be set.
        /// </summary>
        public static void AtualizaNota(NotaFiscal nota, string protocolo)
        {
            switch (nota.Lote.Emitente.VersaoSchema)
            {
                case VersaoSchema.PL_007:
                    LerDadosXmlV200(nota, protocolo);
                    break;
                case VersaoSchema.PL_008:
                    LerDadosXmlV310(nota, protocolo);
                    break;
                case VersaoSchema.PL_009_V4:
                    LerDadosXmlV310(nota, protocolo);
                    break;
            }
        }

        /// <summary>
        /// Only the five success codes defined in RetornoCancelamento change the nota. Any other
        /// Cstat returns at once and leaves StatusNota and DocCancelamentoNota as they were.
        /// </summary>
        public static void AtualizaNota(NotaFiscal nota, RetornoCancelamento retorno)
        {
            if (retorno.Cstat == RetornoCancelamento.StatusCancelado ||
                retorno.Cstat == RetornoCancelamento.StatusCanceladoForaPrazo ||
                retorno.Cstat == RetornoCancelamento.StatusCanceladoEventoForaPrazo ||
                retorno.Cstat == RetornoCancelamento.CancelamentoHomologadoForaPrazo ||
                retorno.Cstat == RetornoCancelamento.StatusLoteEventoProcessado)
            {
                GeraXmlProcNFe xmlBuilder;

                // An emitter on PL_008 builds with PL_008; every other schema, PL_009_V4 included,
                // builds with PL_007.
                if (nota.Lote.Emitente.VersaoSchema == VersaoSchema.PL_008)
                    xmlBuilder = new GeraXmlProcNFe(retorno.XmlRetorno, retorno.XmlSolicitacaoCancelamento, VersaoSchema.PL_008);
                else
                    xmlBuilder = new GeraXmlProcNFe(retorno.XmlRetorno, retorno.XmlSolicitacaoCancelamento, VersaoSchema.PL_007);

                // DocCancelamentoNota and StatusNota are set only after GeraXmlProcNFeCancelada
                // returns, so if it throws the nota keeps its old status.
                var xml = xmlBuilder.GeraXmlProcNFeCancelada();
                nota.DocCancelamentoNota = xml;
                nota.StatusNota = StatusNota.Cancelada;

            }
        }

        /// <summary>
        /// Accepts the same five RetornoCancelamento codes as the cancellation overload. On success
        /// only DocCartaCorrecaoNota is set, and StatusNota is not touched.
        /// </summary>
        public static void AtualizaNota(NotaFiscal nota, RetornoCartaCorrecao retorno)
        {
            if (retorno.Cstat == RetornoCancelamento.StatusCancelado ||
                retorno.Cstat == RetornoCancelamento.StatusCanceladoForaPrazo ||
                retorno.Cstat == RetornoCancelamento.StatusCanceladoEventoForaPrazo ||
                retorno.Cstat == RetornoCancelamento.CancelamentoHomologadoForaPrazo ||
                retorno.Cstat == RetornoCancelamento.StatusLoteEventoProcessado)
            {
                GeraXmlProcNFe xmlBuilder;

                if (nota.Lote.Emitente.VersaoSchema == VersaoSchema.PL_008)
                    xmlBuilder = new GeraXmlProcNFe(retorno.XmlRetorno, retorno.XmlSolicitacaoCartaCorrecao, VersaoSchema.PL_008);
                else
                    xmlBuilder = new GeraXmlProcNFe(retorno.XmlRetorno, retorno.XmlSolicitacaoCartaCorrecao, VersaoSchema.PL_007);

                var xml = xmlBuilder.GeraXmlProcNFeCartaCorrecao();
                nota.DocCartaCorrecaoNota = xml;
            }
        }

        /// <summary>
        /// Uses the same five success codes. The document is always built with PL_007, whatever the
        /// emitter's schema, and is stored in DocCartaCorrecaoNota.
        /// </summary>
        public static void AtualizaNota(NotaFiscal nota, RetornoEnvioEventoNFe retorno)
        {
            if (retorno.CStat == RetornoCancelamento.StatusCancelado ||
                retorno.CStat == RetornoCancelamento.StatusCanceladoForaPrazo ||
                retorno.CStat == RetornoCancelamento.StatusCanceladoEventoForaPrazo ||
                retorno.CStat == RetornoCancelamento.CancelamentoHomologadoForaPrazo ||
                retorno.CStat == RetornoCancelamento.StatusLoteEventoProcessado)
            {
                var xmlBuilder = new GeraXmlProcNFe(retorno.XmlRetorno, retorno.XmlEnvioEvento, VersaoSchema.PL_007);
                var xml = xmlBuilder.GeraXmlProcNFeEnvioEvento();
                nota.DocCartaCorrecaoNota = xml;
            }
        }

        /// <summary>
        /// The reply's root carries cStat, nProt and xMotivo directly, plus a protNFe or
        /// procEventoNFe children depending on the status. This reader follows the same steps as
        /// LerDadosXmlV200.
        /// </summary>
        private static void LerDadosXmlV310(NotaFiscal nota, string protocolo)
        {
            var _protocolo = XDocument.Parse(protocolo);

            var xml = _protocolo.Root;

            var cStatElement = xml.Element("{http://www.portalfiscal.inf.br/nfe}cStat");
            nota.StatusNota = ObterStatusNota(cStatElement.Value);

            // The root-level nProt, when present, is applied first; for Autorizada or Denegada the
            // nProt inside protNFe/infProt below overrides it.
            var nProtElement = xml.Element("{http://www.portalfiscal.inf.br/nfe}nProt");
            if (nProtElement != null)
            {
                // No empty-string check is made here, so an empty nProt makes Convert.ToInt64
                // throw FormatException to the caller.
                nota.NumeroProtocolo = Convert.ToInt64(nProtElement.Value);
            }

            var xMotivoElement = xml.Element("{http://www.portalfiscal.inf.br/nfe}xMotivo");
            nota.MensagemNota = cStatElement.Value + " - " + xMotivoElement.Value;

            if (nota.StatusNota == StatusNota.Autorizada || nota.StatusNota == StatusNota.Denegada)
            {
                var protNfeElement = xml.Element("{http://www.portalfiscal.inf.br/nfe}protNFe");

                if (protNfeElement != null)
                {
                    var infProtElement = protNfeElement.Element(System.Xml.Linq.XName.Get("infProt", "http://www.portalfiscal.inf.br/nfe"));

                    if (infProtElement != null)
                    {
                        var nProt = infProtElement.Element(System.Xml.Linq.XName.Get("nProt", "http://www.portalfiscal.inf.br/nfe"));
                        if (nProt != null)
                        {
                            nota.NumeroProtocolo = Convert.ToInt64(nProt.Value);
                        }
                    }
                }

                // protNFe is written again by ModificarXMLProtocolo before the merge, so only its
                // eight infProt fields and a version attribute reach the distribution document.
                var xmlBuilder = new GeraXmlProcNFe(ModificarXMLProtocolo(nota.Lote.Emitente.VersaoSchema, protNfeElement.ToString(SaveOptions.None)), nota.NotaXml, nota.Lote.Emitente.VersaoSchema);
                nota.DocDistribuicaoNota = xmlBuilder.GerarXmlProcNFe();
            }
            else if(nota.StatusNota == StatusNota.Cancelada)
            { 
                // The procEventoNFe siblings under the root are inspected one by one in document
                // order.
                var eventosCancelamento = xml.Elements(System.Xml.Linq.XName.Get("procEventoNFe", "http://www.portalfiscal.inf.br/nfe"));

                foreach (var eventoCancelamento in eventosCancelamento)
                {
                    var retEventoElement = eventoCancelamento.Element(System.Xml.Linq.XName.Get("retEvento", "http://www.portalfiscal.inf.br/nfe"));
                    if (retEventoElement != null)
                    {
                        var infEventoElement = retEventoElement.Element(System.Xml.Linq.XName.Get("infEvento", "http://www.portalfiscal.inf.br/nfe"));
                        if (infEventoElement != null)
                        {
                            var tpEventoElement = infEventoElement.Element(System.Xml.Linq.XName.Get("tpEvento", "http://www.portalfiscal.inf.br/nfe"));
                            var xEventoElement = infEventoElement.Element(System.Xml.Linq.XName.Get("xEvento", "http://www.portalfiscal.inf.br/nfe"));
                            // Each event with an xEvento overwrites MensagemNota, so the last such
                            // event wins. For example, cStat 101 followed by two events gives "101
                            // - " plus the second event's xEvento.
                            if (xEventoElement != null)
                            {
                                nota.MensagemNota = string.Format("{0} - {1}", cStatElement.Value, xEventoElement.Value);
                            }

                            // Only an event whose tpEvento is 110111 is stored, whole and
                            // indented, as DocCancelamentoNota; if several match, the last one is
                            // kept.
                            if (tpEventoElement != null && tpEventoElement.Value == "110111")
                            {
                                var xmlProtocoloCancelamento = eventoCancelamento.ToString(SaveOptions.None);
                                nota.DocCancelamentoNota = xmlProtocoloCancelamento;
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Works for PL_007 replies with the same steps as LerDadosXmlV310. Its string.Format call
        /// yields the same "cStat - xMotivo" text.
        /// </summary>
        private static void LerDadosXmlV200(NotaFiscal nota, string protocolo)
        {
            var _protocolo = XDocument.Parse(protocolo);

            var xml = _protocolo.Root;
            var cStatElement = xml.Element("{http://www.portalfiscal.inf.br/nfe}cStat");
            nota.StatusNota = ObterStatusNota(cStatElement.Value);

            var nProtElement = xml.Element("{http://www.portalfiscal.inf.br/nfe}nProt");
            if (nProtElement != null)
            {
                nota.NumeroProtocolo = Convert.ToInt64(nProtElement.Value);
            }

            var xMotivoElement = xml.Element("{http://www.portalfiscal.inf.br/nfe}xMotivo");
            nota.MensagemNota = string.Format("{0} - {1}", cStatElement.Value, xMotivoElement.Value);

            if (nota.StatusNota == StatusNota.Autorizada || nota.StatusNota == StatusNota.Denegada)
            {
                var protNfeElement = xml.Element("{http://www.portalfiscal.inf.br/nfe}protNFe");

                if (protNfeElement != null)
                {
                    var infProtElement = protNfeElement.Element(System.Xml.Linq.XName.Get("infProt", "http://www.portalfiscal.inf.br/nfe"));

                    if (infProtElement != null)
                    {
                        var nProt = infProtElement.Element(System.Xml.Linq.XName.Get("nProt", "http://www.portalfiscal.inf.br/nfe"));
                        if (nProt != null)
                        {
                            nota.NumeroProtocolo = Convert.ToInt64(nProt.Value);
                        }
                    }
                }

                // Same ModificarXMLProtocolo step as the PL_008 and PL_009_V4 reader, driven by
                // the emitter's schema.
                var xmlBuilder = new GeraXmlProcNFe(ModificarXMLProtocolo(nota.Lote.Emitente.VersaoSchema, protNfeElement.ToString(SaveOptions.None)), nota.NotaXml, nota.Lote.Emitente.VersaoSchema);
                nota.DocDistribuicaoNota = xmlBuilder.GerarXmlProcNFe();
            }
            else if (nota.StatusNota == StatusNota.Cancelada)
            {           
                var eventosCancelamento = xml.Elements(System.Xml.Linq.XName.Get("procEventoNFe", "http://www.portalfiscal.inf.br/nfe"));

                foreach (var eventoCancelamento in eventosCancelamento)
                {
                    var retEventoElement = eventoCancelamento.Element(System.Xml.Linq.XName.Get("retEvento", "http://www.portalfiscal.inf.br/nfe"));
                    if (retEventoElement != null)
                    {
                        var infEventoElement = retEventoElement.Element(System.Xml.Linq.XName.Get("infEvento", "http://www.portalfiscal.inf.br/nfe"));
                        if (infEventoElement != null)
                        {
                            var tpEventoElement = infEventoElement.Element(System.Xml.Linq.XName.Get("tpEvento", "http://www.portalfiscal.inf.br/nfe"));
                            var xEventoElement = infEventoElement.Element(System.Xml.Linq.XName.Get("xEvento", "http://www.portalfiscal.inf.br/nfe"));
                            if(xEventoElement != null)
                            {
                                nota.MensagemNota = string.Format("{0} - {1}", cStatElement.Value, xEventoElement.Value);
                            }

                            if (tpEventoElement != null && tpEventoElement.Value == "110111")
                            {
                                var xmlProtocoloCancelamento = eventoCancelamento.ToString(SaveOptions.None);
                                nota.DocCancelamentoNota = xmlProtocoloCancelamento;
                            }
                        }

                    }
                }

            }
        }

        /// <summary>
        /// Rebuilds protNFe from the first child of the given root, read as infProt, copying only
        /// tpAmb, verAplic, chNFe, dhRecbto, nProt, digVal, cStat and xMotivo. Any other attribute
        /// or child node is dropped, and the output has no namespace declaration.
        /// </summary>
        private static string ModificarXMLProtocolo(VersaoSchema versao, string xmlProtocolo)
        {
            try
            {
                var xmlProt = new XmlDocument();
                xmlProt.LoadXml(xmlProtocolo);
                var xmlNode = xmlProt.DocumentElement.FirstChild;

                var tpAmbiente = string.Empty;
                var verAplicativo = string.Empty;
                var chaveAcesso = string.Empty;
                var dataRecebimento = string.Empty;
                var protocolo = string.Empty;
                var assinatura = string.Empty;
                var cStat = string.Empty;
                var mensagem = string.Empty;

                // Names are compared lower-cased, and fields that are missing stay empty and come
                // out as empty elements such as <digVal></digVal>. An element with no text has no
                // FirstChild; the resulting exception is rewrapped by the catch below.
                foreach (XmlNode item in xmlNode.ChildNodes)
                {
                    if (item.Name.ToLower() == "tpAmb".ToLower())
                        tpAmbiente = item.FirstChild.Value;
                    if (item.Name.ToLower() == "verAplic".ToLower())
                        verAplicativo = item.FirstChild.Value;
                    if (item.Name.ToLower() == "chNFe".ToLower())
                        chaveAcesso = item.FirstChild.Value;
                    if (item.Name.ToLower() == "dhRecbto".ToLower())
                        dataRecebimento = item.FirstChild.Value;
                    if (item.Name.ToLower() == "nProt".ToLower())
                        protocolo = item.FirstChild.Value;
                    if (item.Name.ToLower() == "digVal".ToLower())
                        assinatura = item.FirstChild.Value;
                    if (item.Name.ToLower() == "cStat".ToLower())
                        cStat = item.FirstChild.Value;
                    if (item.Name.ToLower() == "xMotivo".ToLower())
                        mensagem = item.FirstChild.Value;
                }

                // Escrever o conteúdo no StringBuilder.
                var xmlBuilder = new StringBuilder();
                // Montar o protocolo.
                var versaoXml = string.Empty;
                // The version attribute comes from the schema: PL_005 and PL_005_b give 1.00,
                // PL_006 gives 1.10, PL_007 gives 2.00 and PL_008 gives 3.10. Any other value,
                // PL_009_V4 included, gives 4.00.
                switch (versao)
                {
                    case VersaoSchema.PL_005:
                    case VersaoSchema.PL_005_b:
                        versaoXml = "1.00";
                        break;
                    case VersaoSchema.PL_006:
                        versaoXml = "1.10";
                        break;
                    case VersaoSchema.PL_007:
                        versaoXml = "2.00";
                        break;
                    case VersaoSchema.PL_008:
                        versaoXml = "3.10";
                        break;
                    default:
                        versaoXml = "4.00";
                        break;
                }
                // Elements are written in a fixed order whatever their order in the input, with
                // values inserted as raw text.
                xmlBuilder.Append(string.Format("<protNFe versao=\"{0}\">", versaoXml));
                xmlBuilder.Append("<infProt>");
                xmlBuilder.Append(string.Format("<tpAmb>{0}</tpAmb>", tpAmbiente));
                xmlBuilder.Append(string.Format("<verAplic>{0}</verAplic>", verAplicativo));
                xmlBuilder.Append(string.Format("<chNFe>{0}</chNFe>", chaveAcesso));
                xmlBuilder.Append(string.Format("<dhRecbto>{0}</dhRecbto>", dataRecebimento));
                xmlBuilder.Append(string.Format("<nProt>{0}</nProt>", protocolo));
                xmlBuilder.Append(string.Format("<digVal>{0}</digVal>", assinatura));
                xmlBuilder.Append(string.Format("<cStat>{0}</cStat>", cStat));
                xmlBuilder.Append(string.Format("<xMotivo>{0}</xMotivo>", mensagem));
                xmlBuilder.Append("</infProt>");
                xmlBuilder.Append("</protNFe>");
                return xmlBuilder.ToString();
            }
            catch (Exception ex)
            {
                // Any failure, malformed input included, surfaces with the original exception kept
                // as InnerException.
                throw new Exception("O XMl de protocolo de uso não está correto! \n" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Shared by RealizaAtualizacaoLote and both single-nota readers. The comparison is exact,
        /// so " 100" or "0100" falls to Rejeitada.
        /// </summary>
        private static StatusNota ObterStatusNota(string cStat)
        {
            // Denial codes map to Denegada; any other code, including an empty string, maps to
            // Rejeitada.
            switch (cStat)
            {
                case "110":
                case "205":
                case "301":
                case "302":
                case "303":
                    return StatusNota.Denegada;
                case "100":
                case "150":
                    return StatusNota.Autorizada;
                case "101":
                case "151":
                    return StatusNota.Cancelada;
                default:
                    return StatusNota.Rejeitada;
            }
        }

        #region : Contingencia EPEC :

        /// <summary>
        /// Marks an EPEC-registered lot: the lot becomes Aceito and takes the EPEC reply as its
        /// XML. Every nota in it becomes AutorizadaEPEC with the same protocol number,
        /// NumeroRegistroEPEC, and a distribution document built from a written protNFe.
        /// </summary>
        public static void AtualizaLoteEPEC(Lote lote, RetornoConsultaEPEC retornoEPEC)
        {
            try
            {
                // The lot status and XML are set before the notas, so if a later nota fails the
                // lot already reads Aceito while the remaining notas keep their old state.
                lote.StatusLote = StatusLote.Aceito;
                lote.SetXmlLoteGerado(retornoEPEC.XmlRetorno);

                foreach (var nota in lote.ListaDeNotasFiscais)
                {
                    nota.StatusNota = StatusNota.AutorizadaEPEC;
                    nota.NumeroProtocolo = Convert.ToInt64(retornoEPEC.NumeroRegistroEPEC);
                    // GerarDocAutorizadoEPEC output is used as it is, without
                    // ModificarXMLProtocolo, because it is written in the same element layout.
                    var xmlBuilder = new GeraXmlProcNFe(GerarDocAutorizadoEPEC(nota, retornoEPEC), nota.NotaXml, nota.Lote.Emitente.VersaoSchema);
                    nota.DocDistribuicaoNota = xmlBuilder.GerarXmlProcNFe();
                }

            }
            catch (Exception ex)
            {
                // The new ApplicationException carries only the message text, not the original
                // exception.
                throw new ApplicationException(string.Format("Ocorreram problemas ao atualizar o lote EPEC. {0}", ex.Message));
            }
        }

        /// <summary>
        /// Writes a protNFe fragment from EPEC data rather than from a Sefaz protocol. cStat is
        /// fixed at 100, which ObterStatusNota reads as Autorizada. digVal is left empty, verAplic
        /// is fixed at 1.10, and tpAmb is the integer value of TipoAmbiente.
        /// </summary>
        public static string GerarDocAutorizadoEPEC(NotaFiscal nota, RetornoConsultaEPEC retornoEPEC)
        {
            var xmlDocAutorizado = new StringBuilder();

            string versaoXml = string.Empty;

            // Only PL_007 (2.00) and PL_008 (3.10) set a version; for any other schema versaoXml
            // stays empty and the attribute is written with an empty value.
            switch (nota.Lote.Emitente.VersaoSchema)
            {
                case VersaoSchema.PL_007:
                    versaoXml = "2.00";
                    break;
                case VersaoSchema.PL_008:
                    versaoXml = "3.10";
                    break;
            }

            xmlDocAutorizado.Append(string.Format("<protNFe versao=\"{0}\">", versaoXml));
            xmlDocAutorizado.Append("<infProt>");
            xmlDocAutorizado.Append(string.Format("<tpAmb>{0}</tpAmb>", (int)nota.Lote.TipoAmbiente));
            xmlDocAutorizado.Append(string.Format("<verAplic>{0}</verAplic>", "1.10"));
            xmlDocAutorizado.Append(string.Format("<chNFe>{0}</chNFe>", nota.ChaveAcesso));
            xmlDocAutorizado.Append(string.Format("<dhRecbto>{0}</dhRecbto>", retornoEPEC.DataHoraRegistroEPEC));
            xmlDocAutorizado.Append(string.Format("<nProt>{0}</nProt>", retornoEPEC.NumeroRegistroEPEC));
            xmlDocAutorizado.Append(string.Format("<digVal>{0}</digVal>", ""));
            xmlDocAutorizado.Append(string.Format("<cStat>{0}</cStat>", "100"));
            xmlDocAutorizado.Append(string.Format("<xMotivo>{0}</xMotivo>", retornoEPEC.Mensagem));
            xmlDocAutorizado.Append("</infProt>");
            xmlDocAutorizado.Append("</protNFe>");

            return xmlDocAutorizado.ToString();
        }

        #endregion
    }
}
