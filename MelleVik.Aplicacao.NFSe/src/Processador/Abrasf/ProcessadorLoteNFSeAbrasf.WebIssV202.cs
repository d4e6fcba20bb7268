/*
 * Converts an intermediate RPS lote XML, read in the xmlnsHost namespace, into the text payloads
 * of two municipal services, and runs the WebIss 2.02 lote pipeline. ObterXmlIssNetNacionalV101
 * and ObterXmlWebIssV202 each take only the first entry of ListaRps and rebuild one document by
 * hand with a StringBuilder. They hand the prestador, tomador, serviço and valores blocks to the
 * Montar helpers. ProcessaGeracaoLoteWebIssV202 reads NumeroLote from _xmlEnvio, turns each Rps
 * into a NotaFiscalServico on _loteAProcessar, signs each Rps and then the whole message, and last
 * calls ValidarSchemaWebIss. These steps share _xmlEnvio, _loteAProcessar, _mensagemErro,
 * _emitente, _codIbge and the certificate as instance state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.ServiceModel;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Security.Cryptography.X509Certificates;
using MelleVik.Modelo.Entidades;
using MelleVik.Aplicacao.NFSe.Schema;
using MelleVik.Modelo.Entidades.NFSe;
using MelleVik.Aplicacao.NFSe.WSSimpliss;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Security;


namespace MelleVik.Aplicacao.NFSe.Processador.Abrasf
{
    #region class ProcessadorLoteNFSeAbrasf

    public partial class ProcessadorLoteNFSeAbrasf : IProcessadorLoteNFSe, IProcessadorWebIss, IProcessadorSimpliss
    {
        /// <summary>
        /// Throws ApplicationException, with the whole input XML in its message, as soon as a
        /// required element is absent. The required path is root, EnviarLoteRpsEnvio, LoteRps,
        /// ListaRps, its first child, then Rps/IdentificacaoRps, TomadorServico, Prestador,
        /// Servico/Valores and IBSCBS. Every other element is optional and read through
        /// null-conditional access.
        /// </summary>
        private string ObterXmlIssNetNacionalV101(string xmlUnificado)
        {
            // Namespace of the generated EnviarLoteDpsEnvio; the input is still read in xmlnsHost.
            var xmlns = "http://www.sped.fazenda.gov.br/nfse";
            try
            {
                string cpf = string.Empty,
                    cnpj = string.Empty;

                XDocument xDoc = XDocument.Parse(xmlUnificado);
                XElement root = xDoc.Root ?? throw new ApplicationException($"Elemento raiz inexistente no xml de envio: {xmlUnificado}");
                XElement elIxviniaIdentificacao = root.Element(XName.Get("Ixvinia_Identificacao", xmlnsHost)) ?? throw new ApplicationException($"Elemento {"Ixvinia_Identificacao"} não encontrado: {xmlUnificado}");
                XElement elRoot = root.Element(XName.Get("EnviarLoteRpsEnvio", xmlnsHost)) ?? throw new ApplicationException($"Elemento {"EnviarLoteRpsEnvio"} não encontrado: {xmlUnificado}");
                XElement elLoteRps = elRoot.Element(XName.Get("LoteRps", xmlnsHost)) ?? throw new ApplicationException($"Elemento LoteRPS não encontrado. XML: {xmlUnificado}");
                XElement elListaRps = elLoteRps.Element(XName.Get("ListaRps", xmlnsHost)) ?? throw new ApplicationException($"Elemento ListaRPS não encontrado: {xmlUnificado}");
                IEnumerable<XElement> hInfDps = elListaRps.Elements() ?? throw new ApplicationException($"ListaRps sem elementos InfDeclaracaoPrestacaoServico: {xmlUnificado}");
                // Only the first child of ListaRps is converted, so the output declares
                // QuantidadeDps 1 whatever the input holds.
                XElement ellistaRps = hInfDps.ElementAt(0) ?? throw new ApplicationException($"Nenhum elemento InfDeclaracaoPrestacaoServico encontrado. {xmlUnificado}");
                XElement elRps = ellistaRps.Element(XName.Get("Rps", xmlnsHost)) ?? throw new ApplicationException($"Nenhum elemento Rps encontrado: {xmlUnificado}");
                XElement elIdentificaca = elRps.Element(XName.Get("IdentificacaoRps", xmlnsHost)) ?? throw new ApplicationException($"Elemento IdentificacaoRps não encontrado: {xmlUnificado}");

                var elTomadoRps = ellistaRps.Element(XName.Get("TomadorServico", xmlnsHost)) ?? throw new ApplicationException($"Elemento TomadoServico não encontrado: {xmlUnificado}");
                XElement elPrestadorRps = ellistaRps.Element(XName.Get("Prestador", xmlnsHost)) ?? throw new ApplicationException($"Elemento Prestador não encontrado: {xmlUnificado}");
                XElement elServicoRps = ellistaRps.Element(XName.Get("Servico", xmlnsHost)) ?? throw new ApplicationException($"Elemento Servico não encontrado: {xmlUnificado}");
                XElement elValores = elServicoRps.Element(XName.Get("Valores", xmlnsHost)) ?? throw new ApplicationException($"Elemento Valores não encontrado no xml: {xmlUnificado}");
                XElement ElIBSCBSRps = ellistaRps.Element(XName.Get("IBSCBS", xmlnsHost)) ?? throw new ApplicationException($"Elemento IBSCBS não encontrado: {xmlUnificado}");

                XElement elImpostoTotal = elValores.Element(XName.Get("Ixvinia_TotTrib", xmlnsHost));
                XElement elCobranca = ellistaRps.Element(XName.Get("Ixvinia_Cobranca", xmlnsHost));
                XElement elAmbinete = elIxviniaIdentificacao.Element(XName.Get("Ixvinia_Ambiente", xmlnsHost));
                XElement elConstrucaoCivil = ellistaRps.Element(XName.Get("ConstrucaoCivil", xmlnsHost));
                XElement elIdTomador = elTomadoRps.Element(XName.Get("IdentificacaoTomador", xmlnsHost));
                XElement elCpfCnpjTomador = elIdTomador?.Element(XName.Get("CpfCnpj", xmlnsHost));
                var ibgePS = elIxviniaIdentificacao.Element(XName.Get("Ixvinia_IbgePrestador", xmlnsHost))?.Value;
                var municIncid = elServicoRps.Element(XName.Get("MunicipioIncidencia", xmlnsHost))?.Value;
                // MunicipioIncidencia from the input is overwritten, so incidence is always taken
                // as this processor's _codIbge.
                municIncid = _codIbge;


                // True whenever Ixvinia_IbgePrestador differs from _codIbge, including when that
                // element is absent.
                bool isPSFora = !municIncid.Equals(ibgePS);
                // Parsing is case-insensitive. A missing Ixvinia_Ambiente passes null and
                // Enum.Parse throws.
                var tpAmb = (MelleVik.Modelo.Entidades.TipoAmbiente)Enum.Parse(typeof(MelleVik.Modelo.Entidades.TipoAmbiente), elAmbinete?.Value, true);
                var discriminacao = elServicoRps.Element(XName.Get("Discriminacao", xmlnsHost))?.Value;


                if (elCpfCnpjTomador != null)
                {
                    cpf = elCpfCnpjTomador.Element(XName.Get("Cpf", xmlnsHost))?.Value;
                    cnpj = elCpfCnpjTomador.Element(XName.Get("Cnpj", xmlnsHost))?.Value;
                }

                // A missing or non-numeric value leaves the TryParse result at 0, so NumeroLote,
                // serie or nDPS can be emitted as 0 instead of failing here.
                int.TryParse(elLoteRps.Element(XName.Get("NumeroLote", xmlnsHost))?.Value, out int nLote);
                int.TryParse(ellistaRps.Element(XName.Get("RegimeEspecialTributacao", xmlnsHost))?.Value, out int regTrib);
                int.TryParse(ellistaRps.Element(XName.Get("OptanteSimplesNacional", xmlnsHost))?.Value, out int usSimpNac);
                int.TryParse(ellistaRps.Element(XName.Get("Ixvinia_RegTpTribSN", xmlnsHost))?.Value, out int tpTribSN);
                int.TryParse(elIdentificaca.Element(XName.Get("Numero", xmlnsHost))?.Value, out int nDps);
                int.TryParse(elIdentificaca.Element(XName.Get("Serie", xmlnsHost))?.Value, out int seDps);
                // An absent or unparsable DataEmissao leaves dhEmi at DateTime.MinValue, which
                // then feeds both dhEmi and dCompet below.
                DateTime.TryParse(elRps.Element(XName.Get("DataEmissao", xmlnsHost))?.Value, out DateTime dhEmi);
                var elIBSCBS = ellistaRps.Element(XName.Get("IBSCBS", xmlnsHost)) ?? throw new ApplicationException($"Elemento IBSCBS não encontrado: {xmlUnificado}");

                StringBuilder sbXML = new StringBuilder();
                // Built from _codIbge, the digit 2, the emitter CNPJ, the serie padded to 5 digits
                // and the number padded to 15. For serie 1 and number 42 the tail is
                // 00001000000000000042.
                var idLote = $"{_codIbge}2{_emitente.CNPJ}{seDps:00000}{nDps:000000000000000}";

                //Montagem o Xml
                sbXML.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                sbXML.AppendLine($"<EnviarLoteDpsEnvio xmlns=\"{xmlns}\">");
                // The lote Id is Lote followed by the unpadded number, e.g. Lote42.
                sbXML.AppendLine($"<LoteDps Id=\"Lote{nLote}\" versao=\"1.01\">");
                sbXML.AppendLine($"<NumeroLote>{nLote}</NumeroLote>");
                // The lote-level prestador block comes from
                // MontarPrestadorValidadorISSNetNacionalV101, which takes no input element.
                sbXML.AppendLine(MontarPrestadorValidadorISSNetNacionalV101());
                sbXML.AppendLine($"<QuantidadeDps>1</QuantidadeDps>");
                sbXML.AppendLine($"<ListaDps>");
                sbXML.AppendLine($"<DPS versao=\"1.01\">");

                // The single DPS is identified as DPS plus idLote.
                sbXML.AppendLine($"<infDPS Id=\"DPS{idLote}\">");

                sbXML.AppendLine($"<tpAmb>{(int)tpAmb}</tpAmb>");
                // The zzz specifier writes the local UTC offset after the time, e.g. -03:00.
                sbXML.AppendLine($"<dhEmi>{dhEmi:yyyy-MM-ddTHH:mm:sszzz}</dhEmi>");
                sbXML.AppendLine($"<verAplic>HostMelleVik_3.11</verAplic>");
                sbXML.AppendLine($"<serie>{seDps}</serie>");
                sbXML.AppendLine($"<nDPS>{nDps}</nDPS>");
                // The competence date is the emission date without its time.
                sbXML.AppendLine($"<dCompet>{dhEmi:yyyy-MM-dd}</dCompet>");
                sbXML.AppendLine($"<tpEmit>1</tpEmit>");
                sbXML.AppendLine($"<cLocEmi>{_codIbge}</cLocEmi>");
                // usSimpNac is the parsed OptanteSimplesNacional value, 0 when missing or
                // non-numeric.
                sbXML.AppendLine(MontarPrestadorISSNetNacionalV101(elPrestadorRps, usSimpNac));
                sbXML.AppendLine(MontarTomadorIssNetNacional(elTomadoRps));
                sbXML.AppendLine(MontarServicosIssNetNacionalV101(elServicoRps, elConstrucaoCivil));
                // isPSFora, from the municipality comparison above, is passed to the helper that
                // builds the valores block.
                sbXML.AppendLine(MontarValoresIssNetNacional(elValores, elServicoRps, usSimpNac, isPSFora));
                // Uses the IBSCBS element already required above; the block is always emitted.
                sbXML.AppendLine(MontarIbsCbsIssNetNacional(ElIBSCBSRps));

                sbXML.AppendLine($"</infDPS>");
                sbXML.AppendLine($"</DPS>");
                sbXML.AppendLine($"</ListaDps>");
                sbXML.AppendLine($"</LoteDps>");
                sbXML.AppendLine($"</EnviarLoteDpsEnvio>");

                return sbXML.ToString();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Processa xml Issweb
        /// </summary>
        private LoteNFSe ProcessaGeracaoLoteWebIssV202()
        {
            try
            {
                // _xmlEnvio is parsed here only to read NumeroLote; the note and signing steps
                // parse it again themselves.
                XDocument xDoc = XDocument.Parse(_xmlEnvio, LoadOptions.None);
                XElement root = xDoc.Root;

                XElement elLoteRps = root.Element(XName.Get("LoteRps", xmlns));
                if (elLoteRps != null)
                {
                    var atrId = elLoteRps.Element(XName.Get("NumeroLote", xmlns))?.Value;
                    int.TryParse(atrId, out int nLote);

                    // A missing LoteRps leaves Sequencia unchanged; a non-numeric NumeroLote sets
                    // it to 0.
                    _loteAProcessar.Sequencia = nLote;

                }
            }
            catch (XmlException xe)
            {
                // Malformed XML surfaces with the parser message only, while other failures get
                // the WebIss 2.02 prefix and the full exception text.
                throw new Exception(xe.Message);
            }
            catch (Exception e)
            {
                throw new Exception($"Não foi possível gerar Lote WebIss Versão 2.02: {e.ToString()}");
            }
            // Notes are read from the unsigned _xmlEnvio. Signing afterwards overwrites _xmlEnvio,
            // so this order keeps each NotaXml free of the Rps signatures.
            ProcessarNotasWebIssV202();

            //Se for Assinado apenas o Lote
            AssinarXmlLoteWebIssV202();

            // Runs only after the signed lote has been stored on _loteAProcessar.
            ValidarSchemaWebIss();

            return _loteAProcessar;
        }
        /// <summary>
        /// Creates one NotaFiscalServico per Rps child of LoteRps/ListaRps and adds it to
        /// _loteAProcessar. Errors in one note are added to the lote's MensagemErro and mark it
        /// ErroSchema without stopping the loop, while structural errors abort with an exception.
        /// </summary>
        private void ProcessarNotasWebIssV202()
        {

            XDocument xDoc = XDocument.Parse(_xmlEnvio, LoadOptions.None);
            XElement elementoAux;
            IList<XElement> notas = null;
            try
            {
                XElement root = xDoc.Root;
                XElement elLoteRps = root.Element(XName.Get("LoteRps", xmlns));
                if (elLoteRps != null)
                {
                    XElement elListaRps = elLoteRps.Element(XName.Get("ListaRps", xmlns));
                    // A missing ListaRps is signalled with NullReferenceException so the catch
                    // below reports it as an invalid XML file.
                    if (elListaRps == null)
                        throw new NullReferenceException();

                    var elRp = elListaRps.Elements(XName.Get("Rps", xmlns));
                    if (!elRp.Any())
                        throw new Exception("O arquivo informado não contém Notas Fiscais de Serviço");

                    notas = elRp.ToList();
                }
            }
            catch (NullReferenceException)
            {
                throw new Exception("Arquivo informado não é um xml válido");
            }
            catch (Exception e)
            {
                // Any other failure, including the no-notes case, is rethrown with its message
                // only.
                throw new Exception(e.Message);

            }


            foreach (XElement infRps in notas)
            {
                NotaFiscalServico notaAProcessar = new NotaFiscalServico
                {
                    IdEmitente = _emitente.Id
                };

                // The first child node must be an element, the per-note data read by
                // SetarDadosGeraisNotaWebIssV202. A leading text or comment node, or an empty Rps,
                // aborts the whole lote.
                elementoAux = infRps.FirstNode as XElement;
                if (elementoAux == null)
                    throw new Exception("A nota informada não contém informações na Tag InfRps");

                // Reset per note so a message belongs only to the note being read;
                // SetarDadosGeraisNotaWebIssV202 appends to it.
                _mensagemErro = null;
                var idNota = string.Empty;

                try
                {
                    SetarDadosGeraisNotaWebIssV202(elementoAux, notaAProcessar, idNota);

                    // Missing data reported through _mensagemErro marks the whole lote ErroSchema,
                    // but the note is still added below.
                    if (!string.IsNullOrEmpty(_mensagemErro))
                        _loteAProcessar.StatusLote = StatusLote.ErroSchema;
                }
                catch (Exception ex)
                {
                    _loteAProcessar.StatusLote = StatusLote.ErroSchema;
                    // The exception becomes a message instead of propagating, so the remaining
                    // notes are still processed and this note is still added.
                    _mensagemErro = $"Nota: {idNota} Mensagem: {ex.Message}";
                }
                try
                {
                    //Criando Reader para obter o xml da nota a partir de um elemento
                    XmlReader reader = infRps.CreateReader();
                    XmlDocument document = new XmlDocument();
                    // Loading into an XmlDocument checks well-formedness: if it raises
                    // XmlException, the note is not added and only a message is appended.
                    document.Load(reader);

                    notaAProcessar.NotaXml = infRps.ToString();
                    notaAProcessar.Lote = _loteAProcessar;

                    _loteAProcessar.IncluirNotaFiscalServico(notaAProcessar);
                    // MensagemErro accumulates across notes; a null _mensagemErro appends nothing.
                    _loteAProcessar.MensagemErro += _mensagemErro;
                }
                catch (XmlException)
                {
                    _loteAProcessar.MensagemErro += $" Erro ao incluir a Nota Nº {idNota} no lote";
                }
            }
        }
        /// <summary>
        /// Assinar o Xml Lote caso a Prefeitura esteja apenas assinando o lote
        /// </summary>
        private void AssinarXmlLoteWebIssV202()
        {
            XDocument xDoc = XDocument.Parse(_xmlEnvio, LoadOptions.None);
            XElement root = xDoc.Root;
            XElement elLoteRps = root.Element(XName.Get("LoteRps", xmlns));
            // New ListaRps that receives the individually signed Rps elements and then replaces
            // the original list.
            XElement elListaRps = new XElement(XName.Get("ListaRps", xmlns));

            if (elLoteRps != null)
            {
                IEnumerable<XElement> elementosListaRps =

                     elLoteRps.Elements(XName.Get("ListaRps", xmlns));

                IEnumerable<XNode> hNodes =
                    elementosListaRps.Nodes();

                var hRps = elementosListaRps.Elements(XName.Get("Rps", xmlns));

                IEnumerable<XElement> hInfDPs =
                   hRps.Elements(XName.Get("InfDeclaracaoPrestacaoServico", xmlns));


                // Only children whose local name is Rps, compared case-insensitively, are signed
                // and copied; any other child of ListaRps is left out of the rebuilt list.
                foreach (XElement infeDps in hNodes)
                {
                    //Assinando as infecs
                    if (infeDps.Name.LocalName.Equals("Rps", StringComparison.InvariantCultureIgnoreCase))
                    {
                        var assinarRps2 = new AssinadorXMLAbrasf(_certificateX509, infeDps.ToString());
                        // Each Rps is signed on its own through AssinadorXMLAbrasf, and the
                        // returned string is parsed back into an element.
                        var rpsAssinado2 = assinarRps2.AssinarRpsWebIss("InfDeclaracaoPrestacaoServico", "Rps");
                        XDocument xDoc2 = XDocument.Parse(rpsAssinado2, LoadOptions.None);
                        XElement ad = xDoc2.Root;
                        elListaRps.Add(ad);
                    }
                }
                //Substitui elemento ListaRps pelo conjunto de elementos assinados individualmente
                elLoteRps.Element(XName.Get("ListaRps", xmlns)).ReplaceWith(elListaRps);
            }
            // _xmlEnvio now holds the per-Rps signatures but not the message-level one, which
            // exists only in the value given to SetXmlLoteGerado.
            _xmlEnvio = xDoc.ToString();

            //Assina Xml Inteiro
            var assinar = new AssinadorXMLAbrasf(_certificateX509, _xmlEnvio);
            // Message-level signing runs last, on text that already contains the Rps signatures.
            var loteAssinado = assinar.AssinarMensagemXml("LoteRps", "EnviarLoteRpsEnvio");

            _loteAProcessar.SetXmlLoteGerado(loteAssinado);
        }
        /// <summary>
        /// Seta os dados gerais da Nota
        /// </summary>
        /// <param name="infRps">Informações dos dados de uma Nota</param>
        /// <param name="notaAProcessar">Nota a ser processada</param>
        private void SetarDadosGeraisNotaWebIssV202(XElement infRps, NotaFiscalServico notaAProcessar, string idNota)
        {
            // infRps is the first child element of a lote Rps, and it must have its own Rps child.
            // elRps is used without a check, and the resulting NullReferenceException is recorded
            // by ProcessarNotasWebIssV202 as ErroSchema.
            XElement elRps = infRps.Element(XName.Get("Rps", xmlns));

            XElement elIdentificacaoRps = elRps.Element(XName.Get("IdentificacaoRps", xmlns));
            if (elIdentificacaoRps != null)
            {
                int.TryParse(elIdentificacaoRps.Element(XName.Get("Numero", xmlns))?.Value, out int numero);
                var serie = elIdentificacaoRps.Element(XName.Get("Serie", xmlns))?.Value;

                // Numbers that are zero, negative or unparsable leave NumeroRps untouched.
                if (numero > 0)
                {
                    notaAProcessar.NumeroRps = numero;
                    idNota = numero.ToString();
                }

                notaAProcessar.Serie = serie;
                // A missing Serie is stored as an empty string, not null.
                if (string.IsNullOrEmpty(notaAProcessar.Serie))
                    notaAProcessar.Serie = string.Empty;
            }
            else
                _mensagemErro += " Elemento IdentificacaoRps não existe";
        }
        /// <summary>
        /// Gerar um Xml padrao Webiss sem as tags do header SOAP e retorna para o server
        /// </summary>
        /// <param name="xmlpadrao">xml padrao a partir das classes</param>
        /// <returns></returns>
        private string ObterXmlWebIssV202(string xmlpadrao)
        {
            // Default namespace of the ABRASF output; the input is read in xmlnsHost.
            var xmlnsAbrasf = "http://www.abrasf.org.br/nfse.xsd";
            var xsi = "http://www.w3.org./2001/XMLSchema";
            var xscShem = "http://www.w3.org/2001/XMLSchema-instance";
            try
            {
                XDocument xDoc = XDocument.Parse(xmlpadrao);
                var root = xDoc.Root;

                if (root == null)
                    throw new ApplicationException($"Elemento Raiz inexistente no envio Lote: {xmlpadrao}");

                // Here LoteRps is a direct child of the root, unlike the IssNet conversion, where
                // it sits under EnviarLoteRpsEnvio.
                XElement elLoteRps = root.Element(XName.Get("LoteRps", xmlnsHost));
                if (elLoteRps == null)
                    throw new ApplicationException($"Elemento LoteRps não identificado no XML: {xmlpadrao}");

                XElement elListap = elLoteRps.Element(XName.Get("ListaRps", xmlnsHost));

                if (elListap == null)
                    throw new ApplicationException($"Elemento ListaRps não identificado no XML: {xmlpadrao}");

                IEnumerable<XElement> hInfDps = elListap.Elements();

                if (hInfDps == null)
                    throw new ApplicationException($"Nenhum Elemento InfDeclaracaoPrestacaoServico localizado no XML: {xmlpadrao}");

                // Only the first ListaRps child is converted, and QuantidadeRps is written as 1.
                var ellistaDps = hInfDps.ElementAt(0);
                if (ellistaDps == null)
                    throw new ApplicationException($"Nenhum Elemento Rps localizado no XML: {xmlpadrao}");

                var elDps = ellistaDps.Element(XName.Get("Rps", xmlnsHost));
                if (elDps == null)
                    throw new ApplicationException($"Não foi possível identificar o RPS para envio: {xmlpadrao}");


                XElement elIdentificacaoRps = elDps.Element(XName.Get("IdentificacaoRps", xmlnsHost));
                if (elIdentificacaoRps == null)
                    throw new ApplicationException($"Elemento IdentificacaoRps não encontrado: {xmlpadrao}");

                XElement prestadorDps = ellistaDps.Element(XName.Get("Prestador", xmlnsHost));
                if (prestadorDps == null)
                    throw new ApplicationException($"Elemento Prestador não localizado no XML: {xmlpadrao}");

                XElement tomadorServico = ellistaDps.Element(XName.Get("TomadorServico", xmlnsHost));
                if (tomadorServico == null)
                    throw new ApplicationException($"Elemento TomadorServico não localizado no XML: {xmlpadrao}");

                XElement elServico = ellistaDps.Element(XName.Get("Servico", xmlnsHost));
                if (elServico == null)
                    throw new ApplicationException($"Elemento Servico não localizado no XML: {xmlpadrao}");

                XElement elValores = elServico.Element(XName.Get("Valores", xmlnsHost));
                if (elValores == null)
                    throw new ApplicationException($"Elemento Valores não localizado no XML: {xmlpadrao}");

                // Optional; it is emitted below only when CodigoObra or Art has text.
                XElement elConstrCiv = ellistaDps.Element(XName.Get("ConstrucaoCivil", xmlnsHost));


                //Data de emissão da NFSe
                var dataEmissao = elDps.Element(XName.Get("DataEmissao", xmlnsHost));
                // Falls back to a DataEmissao without namespace when the host-namespace element is
                // missing.
                if (dataEmissao == null)
                    dataEmissao = elDps.Element(XName.Get("DataEmissao"));

                // A missing or unparsable date uses the current local time, which then fills both
                // DataEmissao and Competencia.
                if (!DateTime.TryParse(dataEmissao?.Value, out DateTime hEmissao))
                    hEmissao = DateTime.Now;

                StringBuilder sbXML = new StringBuilder();

                // Non-numeric values yield 0, giving Ids such as Lote000000 and Inf00000000.
                int.TryParse(elLoteRps.Element(XName.Get("NumeroLote", xmlnsHost))?.Value, out int nLote);
                int.TryParse(elIdentificacaoRps.Element(XName.Get("Numero", xmlnsHost))?.Value, out int nDps);
                var serieDps = elIdentificacaoRps.Element(XName.Get("Serie", xmlnsHost))?.Value;
                int.TryParse(ellistaDps.Element(XName.Get("RegimeEspecialTributacao", xmlnsHost))?.Value, out int regTrib);


                //Montagem o Xml
                sbXML.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                sbXML.AppendLine("<EnviarLoteRpsEnvio xmlns:xsi=\"" + xscShem + "\" xmlns:xsd=\"" + xsi + "\" xmlns=\"" + xmlnsAbrasf + "\">");
                // The lote number is padded to six digits: lote 42 gives Lote000042.
                sbXML.AppendLine("<LoteRps Id=\"Lote" + nLote.ToString().PadLeft(6, '0') + "\" versao=\"2.02\">");

                sbXML.AppendLine($"<NumeroLote>{nLote}</NumeroLote>");
                sbXML.AppendLine("<CpfCnpj>");
                // CNPJ and InscricaoMunicipal come from _emitente, not from the input Prestador,
                // and are written without escaping.
                sbXML.AppendLine("<Cnpj>" + _emitente.CNPJ + "</Cnpj>");
                sbXML.AppendLine("</CpfCnpj>");
                sbXML.AppendLine("<InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</InscricaoMunicipal>");
                sbXML.AppendLine("<QuantidadeRps>1</QuantidadeRps>");
                sbXML.AppendLine("<ListaRps>");

                // The Rps wrapper redeclares the same three namespaces as the root.
                sbXML.AppendLine($"<Rps xmlns:xsi=\"" + xscShem + "\" xmlns:xsd=\"" + xsi + "\" xmlns=\"" + xmlnsAbrasf + "\">");
                // Inf and Rps Ids pad the RPS number to eight digits: number 7 gives Inf00000007
                // and Rps00000007.
                sbXML.AppendLine($"<InfDeclaracaoPrestacaoServico Id=\"Inf" + nDps.ToString().PadLeft(8, '0') + "\">");
                sbXML.AppendLine($"<Rps Id=\"Rps" + nDps.ToString().PadLeft(8, '0') + "\">");

                sbXML.AppendLine($"<IdentificacaoRps>");
                // SecurityElement.Escape replaces <, >, &, quote and apostrophe with entities; a
                // missing element yields an empty tag.
                sbXML.AppendLine($"<Numero>" + SecurityElement.Escape(elIdentificacaoRps.Element(XName.Get("Numero", xmlnsHost))?.Value) + "</Numero>");
                sbXML.AppendLine($"<Serie>" + SecurityElement.Escape(elIdentificacaoRps.Element(XName.Get("Serie", xmlnsHost))?.Value) + "</Serie>");
                sbXML.AppendLine($"<Tipo>1</Tipo>");
                sbXML.AppendLine($"</IdentificacaoRps>");
                sbXML.AppendLine($"<DataEmissao>" + hEmissao.ToString("yyyy-MM-dd") + "</DataEmissao>");
                sbXML.AppendLine($"<Status>" + SecurityElement.Escape(elDps.Element(XName.Get("Status", xmlnsHost))?.Value) + "</Status>");
                sbXML.AppendLine($"</Rps>");
                sbXML.AppendLine($"<Competencia>" + hEmissao.ToString("yyyy-MM-dd") + "</Competencia>");


                // Blocks are appended in the order Servico, Prestador, Tomador, then the optional
                // ConstrucaoCivil.
                sbXML.Append(MontarServicosWebIssV202(elServico));
                sbXML.Append(MontarPrestadorWebIssV202(prestadorDps));
                sbXML.Append(MontarTomadorWebIssV202(tomadorServico));


                if (elConstrCiv != null)
                {
                    var codObra = elConstrCiv.Element(XName.Get("CodigoObra", xmlnsHost))?.Value;
                    var art = elConstrCiv.Element(XName.Get("Art", xmlnsHost))?.Value;
                    if (!string.IsNullOrEmpty(codObra) || !string.IsNullOrEmpty(art))
                    {
                        sbXML.AppendLine("<ConstrucaoCivil>");
                        if (!string.IsNullOrEmpty(codObra))
                        {
                            sbXML.AppendLine("<CodigoObra>" + SecurityElement.Escape(codObra) + "</CodigoObra>");
                        }

                        if (!string.IsNullOrEmpty(art))
                        {
                            sbXML.AppendLine("<Art>" + SecurityElement.Escape(art) + "</Art>");
                        }

                        sbXML.AppendLine("</ConstrucaoCivil>");
                    }
                }

                // RegimeEspecialTributacao is written only when it has text, while
                // OptanteSimplesNacional and IncentivoFiscal below are always written, empty if
                // absent.
                if (!string.IsNullOrEmpty(ellistaDps.Element(XName.Get("RegimeEspecialTributacao", xmlnsHost))?.Value))
                {
                    sbXML.AppendLine("<RegimeEspecialTributacao>" + SecurityElement.Escape(ellistaDps.Element(XName.Get("RegimeEspecialTributacao", xmlnsHost))?.Value) + "</RegimeEspecialTributacao>");
                }

                sbXML.AppendLine("<OptanteSimplesNacional>" + SecurityElement.Escape(ellistaDps.Element(XName.Get("OptanteSimplesNacional", xmlnsHost))?.Value) + "</OptanteSimplesNacional>");
                sbXML.AppendLine("<IncentivoFiscal>" + SecurityElement.Escape(ellistaDps.Element(XName.Get("IncentivoFiscal", xmlnsHost))?.Value) + "</IncentivoFiscal>");
                sbXML.AppendLine("</InfDeclaracaoPrestacaoServico>");
                sbXML.AppendLine("</Rps>");
   
                sbXML.AppendLine("</ListaRps>");
                sbXML.AppendLine("</LoteRps>");
                sbXML.AppendLine("</EnviarLoteRpsEnvio>");



                return sbXML.ToString();

            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Writes the Servico block of the WebIss 2.02 RPS from the host-namespace Servico element:
        /// Valores first, then retention, service codes, description and municipality fields, each
        /// escaped.
        /// </summary>
        private string MontarServicosWebIssV202(XElement elServico)
        {
            StringBuilder sbXML = new StringBuilder();

            sbXML.AppendLine("<Servico>");

            //codificado o campo Valores
            sbXML.Append(MontarValoresWebIssV202(elServico));

            // IssRetido is always written, empty when absent.
            sbXML.AppendLine("<IssRetido>" + SecurityElement.Escape(elServico.Element(XName.Get("IssRetido", xmlnsHost))?.Value) + "</IssRetido>");

            XElement responsavelRetencao = elServico.Element(XName.Get("ResponsavelRetencao", xmlnsHost));
            if (responsavelRetencao != null)
            {
                // Written only when it parses to a positive number; 0 or non-numeric text leaves
                // it out.
                int.TryParse(responsavelRetencao?.Value, out int responsavelRetencao1);
                if (responsavelRetencao1 > 0)
                    sbXML.AppendLine("<ResponsavelRetencao>" + SecurityElement.Escape(responsavelRetencao?.Value) + "</ResponsavelRetencao>");
            }

            var itemListaServico = elServico.Element(XName.Get("ItemListaServico", xmlnsHost))?.Value;
            // Dots, hyphens and slashes are stripped, so 14.01 becomes 1401; the element must be
            // present, since Replace is called on its value directly.
            itemListaServico = itemListaServico.Replace(".", "").Replace("-", "").Replace("/", "");
            sbXML.AppendLine("<ItemListaServico>" + SecurityElement.Escape(itemListaServico) + "</ItemListaServico>");

            // CodigoCnae is written whenever the element exists, even empty, unlike
            // CodigoTributacaoMunicipio, which needs text.
            if (elServico.Element(XName.Get("CodigoCnae", xmlnsHost)) != null)
                sbXML.AppendLine("<CodigoCnae>" + SecurityElement.Escape(elServico.Element(XName.Get("CodigoCnae", xmlnsHost))?.Value) + "</CodigoCnae>");

            if (!string.IsNullOrEmpty(elServico.Element(XName.Get("CodigoTributacaoMunicipio", xmlnsHost))?.Value))
            {
                var codTributacaoMun = elServico.Element(XName.Get("CodigoTributacaoMunicipio", xmlnsHost))?.Value;
                if (!string.IsNullOrEmpty(codTributacaoMun))
                {
                    sbXML.AppendLine("<CodigoTributacaoMunicipio>" + SecurityElement.Escape(codTributacaoMun) + "</CodigoTributacaoMunicipio>");
                }
            }

            // Dots are removed; a missing element gives an empty tag, because the null-conditional
            // also skips Replace.
            var codigoNbs = elServico.Element(XName.Get("CodigoNbs", xmlnsHost))?.Value.Replace(".", "");
            sbXML.AppendLine("<CodigoNbs>" + SecurityElement.Escape(codigoNbs) + "</CodigoNbs>");

            //Removendo Acentuação da Discriminação
            var discriminacao = UtilNFSe.RetirarCaracteresEspeciais(elServico.Element(XName.Get("Discriminacao", xmlnsHost))?.Value);
            sbXML.AppendLine("<Discriminacao>" + SecurityElement.Escape(discriminacao) + "</Discriminacao>");
            // CodigoMunicipio is always written; CodigoPais and MunicipioIncidencia below only
            // when they carry text.
            sbXML.AppendLine("<CodigoMunicipio>" + SecurityElement.Escape(elServico.Element(XName.Get("CodigoMunicipio", xmlnsHost))?.Value) + "</CodigoMunicipio>");
            if (!string.IsNullOrEmpty(elServico.Element(XName.Get("CodigoPais", xmlnsHost))?.Value))
                sbXML.AppendLine("<CodigoPais>" + SecurityElement.Escape(elServico.Element(XName.Get("CodigoPais", xmlnsHost))?.Value) + "</CodigoPais>");

            // Read from the input element ExigibilidadeIss and written under the tag
            // ExigibilidadeISS.
            sbXML.AppendLine("<ExigibilidadeISS>" + SecurityElement.Escape(elServico.Element(XName.Get("ExigibilidadeIss", xmlnsHost))?.Value) + "</ExigibilidadeISS>");

            if (!string.IsNullOrEmpty(elServico.Element(XName.Get("MunicipioIncidencia", xmlnsHost))?.Value))
                sbXML.AppendLine($"<MunicipioIncidencia>{SecurityElement.Escape(elServico.Element(XName.Get("MunicipioIncidencia", xmlnsHost))?.Value)}</MunicipioIncidencia>");

            sbXML.AppendLine("</Servico>");
            return sbXML.ToString();
        }
    }
    #endregion class ProcessadorLoteNFSeAbrasf
}
