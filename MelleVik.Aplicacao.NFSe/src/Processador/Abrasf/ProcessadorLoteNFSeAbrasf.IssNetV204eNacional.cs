/*
 * Converts and prepares NFS-e batch XML for the IssNet 2.04 ABRASF layout and for the national DPS
 * layout, as part of the ProcessadorLoteNFSeAbrasf partial class. For 2.04, a standard document is
 * rewritten into an EnviarLoteRpsEnvio message carrying one RPS. Each RPS in _xmlEnvio is turned
 * into a NotaFiscalServico added to _loteAProcessar, the RPS and then the lote are signed with
 * _certificateX509, and the stored XmlLoteGerado is checked against schemas. For the national
 * layout, ProcessarGeracaoLoteNacionalV101 reads the lote number, registers the DPS elements, then
 * signs each DPS and the lote and stores the result. The methods share instance fields: _xmlEnvio
 * is read by several of them and rewritten by the signing steps, _mensagemErro collects per-note
 * errors, and _loteAProcessar receives notes, status and generated XML.
 */
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using MelleVik.Aplicacao.NFSe.Schema;
using MelleVik.Aplicacao.NFSe.WSSimpliss;

namespace MelleVik.Aplicacao.NFSe.Processador.Abrasf
{
    public partial class ProcessadorLoteNFSeAbrasf : IProcessadorLoteNFSe, IProcessadorWebIss, IProcessadorSimpliss
    {
        #region Métodos Privados
        /// <summary>
        /// Builds the 2.04 send message as text from a standard document, reading input elements in
        /// the xmlnsHost namespace and writing output in the ABRASF namespace held in the local
        /// xmlns. Only the first child of ListaRps is used, so any further RPS are dropped.
        /// Prestador data come from _emitente, not from the input. A missing LoteRps, ListaRps,
        /// Rps, IdentificacaoRps, TomadorServico, Prestador or Servico group raises an
        /// ApplicationException carrying the whole input text.
        /// </summary>
        private string ObterXmlIssNetDoXmlPadraoVersao204(string xmlPadrao)
        {
            // Used for the output root only; every lookup in the input uses xmlnsHost instead.
            string xmlns = "http://www.abrasf.org.br/nfse.xsd";
            try
            {
                XDocument xmlEnvio = XDocument.Parse(xmlPadrao);
                XElement root = xmlEnvio.Root;
                if (root == null)
                    throw new ApplicationException("Elemento raiz inexistente no xml de envio: " + xmlPadrao);
                XElement loteRps = root.Element(XName.Get("LoteRps", xmlnsHost));
                if (loteRps == null)
                    throw new ApplicationException("Não identificado grupo LoteRps. XML: " + xmlPadrao);
                XElement lstRps = loteRps.Element(XName.Get("ListaRps", xmlnsHost));
                if (lstRps == null)
                    throw new ApplicationException("Não foi possível determinar a Lista de Rps: " + xmlPadrao);
                IEnumerable<XElement> rps = lstRps.Elements();
                if (rps == null)
                    throw new ApplicationException("Não foi possível determinar a Relação de Rps: " + xmlPadrao);
                // Takes the first child whatever its name; its inner Rps holds the identification,
                // while TomadorServico, Prestador, Servico and ConstrucaoCivil are read from this
                // outer element. An empty ListaRps makes ElementAt throw
                // ArgumentOutOfRangeException.
                XElement xmlRPS = rps.ElementAt(0);
                if (xmlRPS == null)
                    throw new ApplicationException("Não foi possível determinar o RPS para envio: " + xmlPadrao);
                XElement infRPS = xmlRPS.Element(XName.Get("Rps", xmlnsHost));
                if (infRPS == null)
                    throw new ApplicationException("Não foi possível determinar o RPS único para envio: " + xmlPadrao);
                XElement infIdRps = infRPS.Element(XName.Get("IdentificacaoRps", xmlnsHost));
                if (infIdRps == null)
                    throw new ApplicationException("Não foi possível identificar o RPS: " + xmlPadrao);
                XElement infTomadorServico = xmlRPS.Element(XName.Get("TomadorServico", xmlnsHost));
                if (infTomadorServico == null)
                    throw new ApplicationException("Não foi possível determinar o Tomador do Servico: " + xmlPadrao);
                XElement infPrestador = xmlRPS.Element(XName.Get("Prestador", xmlnsHost));
                if (infPrestador == null)
                    throw new ApplicationException("Não foi possível determinar o Prestador do Servico: " + xmlPadrao);
                XElement servico = xmlRPS.Element(XName.Get("Servico", xmlnsHost));
                if (servico == null)
                    throw new ApplicationException("Não foi possível determinar os dados do Servico: " + xmlPadrao);
                // Value is decoded text, so the limit counts decoded characters. For example,
                // "&amp;" in the source counts as one character.
                string discriminacao = servico.Element(XName.Get("Discriminacao", xmlnsHost))?.Value;
                //colocado no valor 2000 de acordo com:
                //20_2_Material Complementar - Layouts XML NFS-e menores.xlsm (aba versões em branco, layout webiss versão 2.04, elemento Discriminacao)
                if (discriminacao.Length > 2000)
                    throw new ApplicationException("Elemento Discriminacao do XML não pode ter mais de 2000 caracteres. Verifique quantidade de itens e observações do pedido: " + xmlPadrao);
                // ConstrucaoCivil is optional; when absent its block is skipped below.
                XElement construcaoCivil = xmlRPS.Element(XName.Get("ConstrucaoCivil", xmlnsHost));
                XElement infIdTomador = infTomadorServico.Element(XName.Get("IdentificacaoTomador", xmlnsHost));
                XElement infCpfCnpj = infIdTomador?.Element(XName.Get("CpfCnpj", xmlnsHost));
                // cpf and cnpj stay empty when IdentificacaoTomador or CpfCnpj is missing, and
                // then the tomador block is left out of the output.
                string cpf = string.Empty;
                string cnpj = string.Empty;
                if (infCpfCnpj != null)
                {
                    cpf = infCpfCnpj.Element(XName.Get("Cpf", xmlnsHost))?.Value;
                    cnpj = infCpfCnpj.Element(XName.Get("Cnpj", xmlnsHost))?.Value;
                }
                StringBuilder newXml = new StringBuilder();
                // Failed parses leave zero: a missing NumeroLote gives Id="LOTE0", and a missing
                // regime leaves reg at 0, which omits RegimeEspecialTributacao. Example:
                // NumeroLote 57 yields <LoteRps Id="LOTE57" versao="2.04">.
                int.TryParse(loteRps.Element(XName.Get("NumeroLote", xmlnsHost))?.Value, out int numLote);
                int.TryParse(xmlRPS.Element(XName.Get("RegimeEspecialTributacao", xmlnsHost))?.Value, out int reg);
                int.TryParse(infIdRps.Element(XName.Get("Numero", xmlnsHost))?.Value, out int numRps);
                DateTime dtEmissao;
                // If DataEmissao cannot be parsed, dtEmissao stays DateTime.MinValue and both
                // DataEmissao and Competencia are written as 0001-01-01; the yyyy-MM-dd format
                // drops any time of day.
                DateTime.TryParse(infRPS.Element(XName.Get("DataEmissao", xmlnsHost))?.Value, out dtEmissao);
                string serieRps = infIdRps.Element(XName.Get("Serie", xmlnsHost))?.Value;

                // monta cabeçalho do xml
                newXml.AppendLine($"<EnviarLoteRpsEnvio xmlns=\"{xmlns}\">");
                newXml.AppendLine($"<LoteRps Id=\"LOTE{numLote}\" versao=\"2.04\">");
                newXml.AppendLine($"<NumeroLote>{numLote}</NumeroLote>");

                // monta o prestador
                newXml.AppendLine("<Prestador>");
                newXml.AppendLine("<CpfCnpj>");
                newXml.AppendLine("<Cnpj>" + _emitente.CNPJ + "</Cnpj>");
                newXml.AppendLine("</CpfCnpj>");
                newXml.AppendLine("<InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</InscricaoMunicipal>");
                newXml.AppendLine("</Prestador>");

                // Fixed at 1 because only one RPS is copied into ListaRps.
                newXml.AppendLine("<QuantidadeRps>1</QuantidadeRps>");

                newXml.AppendLine("<ListaRps><Rps>");
                newXml.AppendLine("<InfDeclaracaoPrestacaoServico>");
                newXml.AppendLine("<Rps>");
                newXml.AppendLine("<IdentificacaoRps>");
                // Numero and Serie are copied as text; the input's TipoRps is written under the
                // name Tipo.
                newXml.AppendLine("<Numero>" + infIdRps.Element(XName.Get("Numero", xmlnsHost))?.Value + "</Numero>");
                newXml.AppendLine("<Serie>" + infIdRps.Element(XName.Get("Serie", xmlnsHost))?.Value + "</Serie>");
                newXml.AppendLine("<Tipo>" + infIdRps.Element(XName.Get("TipoRps", xmlnsHost))?.Value + "</Tipo>");
                newXml.AppendLine("</IdentificacaoRps>");
                newXml.AppendLine($"<DataEmissao>{dtEmissao:yyyy-MM-dd}</DataEmissao>");
                newXml.AppendLine("<Status>" + infRPS.Element(XName.Get("Status", xmlnsHost))?.Value + "</Status>");
                newXml.AppendLine("</Rps>");
                // Competencia reuses the emission date.
                newXml.AppendLine($"<Competencia>{dtEmissao:yyyy-MM-dd}</Competencia>");
                // The order of appends is the element order of the output: Rps, Competencia, the
                // servico block, Prestador, tomador, construção civil, regime,
                // OptanteSimplesNacional, IncentivoFiscal; moving one changes the sequence of the
                // produced document.
                newXml.Append(this.MontarServicosIssNetV204(servico, xmlRPS));

                // monta o prestador
                newXml.AppendLine("<Prestador>");
                newXml.AppendLine("<CpfCnpj>");
                newXml.AppendLine("<Cnpj>" + _emitente.CNPJ + "</Cnpj>");
                newXml.AppendLine("</CpfCnpj>");
                newXml.AppendLine("<InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</InscricaoMunicipal>");
                newXml.AppendLine("</Prestador>");
                // A tomador with only Cpf or only Cnpj filled still gets its block; one with
                // neither is omitted entirely, whatever else TomadorServico contains.
                if (!string.IsNullOrEmpty(cpf) || !string.IsNullOrEmpty(cnpj))
                    newXml.AppendLine($"{MontarTomadorIssNetV204(infTomadorServico)}");
                if (construcaoCivil != null)
                {
                    // The helper may return an empty string, in which case nothing is appended.
                    string retornoConstrucao = ObterXmlIssNetConstrucao(construcaoCivil);
                    if (!string.IsNullOrEmpty(retornoConstrucao))
                        newXml.AppendLine(retornoConstrucao);
                }
                if (reg > 0)
                    newXml.AppendLine($"<RegimeEspecialTributacao>{reg}</RegimeEspecialTributacao>");

                // OptanteSimplesNacional and IncentivoFiscal are always written, empty when absent
                // from the input.
                newXml.AppendLine("<OptanteSimplesNacional>" +
                                  xmlRPS.Element(XName.Get("OptanteSimplesNacional", xmlnsHost))?.Value +
                                  "</OptanteSimplesNacional>");
                newXml.AppendLine("<IncentivoFiscal>" + xmlRPS.Element(XName.Get("IncentivoFiscal", xmlnsHost))?.Value +
                                  "</IncentivoFiscal>");
                newXml.AppendLine("</InfDeclaracaoPrestacaoServico>");
                //encerra xml
                newXml.AppendLine("</Rps></ListaRps>");
                newXml.AppendLine("</LoteRps>");
                // Append rather than AppendLine so the text ends at the closing root tag.
                newXml.Append("</EnviarLoteRpsEnvio>");
                return newXml.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Turns each Rps of ListaRps in _xmlEnvio into a NotaFiscalServico on _loteAProcessar.
        /// Errors while reading a note's data mark the whole lote as ERRO but do not stop the loop,
        /// so the note is still included and its message added to the lote's MensagemErro.
        /// </summary>
        private void ProcessarNotaIssNetVersao204()
        {
            string xmlns = "http://www.abrasf.org.br/nfse.xsd";
            // Parsing sits outside the try, so malformed XML surfaces as the parser's XmlException
            // directly.
            XDocument xmlEnvio = XDocument.Parse(_xmlEnvio, LoadOptions.None);
            List<XElement> listaRpsEnvio = null;
            try
            {
                XElement enviarLoteRpsEnvio = xmlEnvio.Root;
                XElement loteRps =
                    enviarLoteRpsEnvio.Element(XName.Get("LoteRps", xmlns)) ??
                    throw new NullReferenceException("Não encontrado o elemento LoteRps");
                XElement listaRps =
                    loteRps.Element(XName.Get("ListaRps", xmlns)) ??
                    throw new NullReferenceException("Não encontrado o elemento ListaRps");
                // Only Rps children in the ABRASF namespace count; an empty list is rejected
                // before any note is built.
                IEnumerable<XElement> relacaoRps = listaRps.Elements(XName.Get("Rps", xmlns));
                if (!relacaoRps.Any())
                    throw new Exception("O arquivo informado não contém RPS a serem enviados!");
                listaRpsEnvio = relacaoRps.ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            foreach (XElement item in listaRpsEnvio)
            {
                NotaFiscalServico notaAProcessar
                    = new NotaFiscalServico { IdEmitente = _emitente.Id };
                // FirstNode is the first child of the outer Rps (insignificant whitespace is not
                // kept with LoadOptions.None); it is handed to SetarDadosGeraisNotaIssNetV204,
                // which looks for a nested Rps inside it. A comment or text as first node throws
                // and ends the loop.
                XElement rps = item.FirstNode as XElement;
                if (rps == null)
                    throw new Exception("Xml não contém RPS informado!");
                // Reset per note so one note's errors are not appended again for the next note.
                _mensagemErro = null;

                string idNota = string.Empty;
                try
                {
                    // idNota is passed by ref so the catch can name the note; it is filled only
                    // after Numero converts, so a Numero of "12A" yields "Rps:  - Mensagem: "
                    // followed by the conversion error.
                    this.SetarDadosGeraisNotaIssNetV204(rps, notaAProcessar, ref idNota);
                    // The helper reports missing elements through _mensagemErro instead of
                    // throwing.
                    if (!string.IsNullOrEmpty(_mensagemErro))
                        _loteAProcessar.StatusLote = StatusLote.ERRO;
                }
                catch (Exception ex)
                {
                    _loteAProcessar.StatusLote = StatusLote.ERRO;
                    _mensagemErro = "Rps: " + idNota + " - Mensagem: " +
                                    ex.Message;
                }

                try
                {
                    // Loading the element into an XmlDocument checks that it reads as XML; on
                    // XmlException the note is not included and only a short message naming idNota
                    // is added.
                    XmlReader xRPS = item.CreateReader();
                    XmlDocument rpsXml = new XmlDocument();
                    rpsXml.Load(xRPS);
                    // NotaXml keeps the whole outer Rps element as text, in whatever state
                    // _xmlEnvio had when this method ran.
                    notaAProcessar.NotaXml = item.ToString();
                    notaAProcessar.Lote = _loteAProcessar;
                    _loteAProcessar.IncluirNotaFiscalServico(notaAProcessar);
                    // A null _mensagemErro adds no text.
                    _loteAProcessar.MensagemErro += _mensagemErro;
                }
                catch (XmlException)
                {
                    _loteAProcessar.MensagemErro += " Erro ao incluir a nota Nº " + idNota +
                                                    " no lote";
                }
            }
        }
        /// <summary>
        /// Signs every Rps of the 2.04 lote one by one, then signs the lote and stores the result
        /// through SetXmlLoteGerado. In between, _xmlEnvio is overwritten with the version holding
        /// signed RPS but no lote signature.
        /// </summary>
        private void AssinarXmlLoteIssNetVersao204()
        {

            string xmlns = "http://www.abrasf.org.br/nfse.xsd";
            XDocument xmlEnvio = XDocument.Parse(_xmlEnvio, LoadOptions.None);
            XElement root = xmlEnvio.Root;
            XElement loteRps = root.Element(XName.Get("LoteRps", xmlns));
            XElement newLista = new XElement(XName.Get("ListaRps", xmlns));
            if (loteRps != null)
            {
                // Elements and Nodes on the sequence cover every ListaRps child of LoteRps, though
                // only the first ListaRps is replaced below.
                IEnumerable<XElement> ListaRps = loteRps.Elements(XName.Get("ListaRps", xmlns));
                IEnumerable<XNode> rpsNode = ListaRps.Nodes();
                IEnumerable<XElement> rps = ListaRps.Elements(XName.Get("Rps", xmlns));
                IEnumerable<XElement> infRps = rps.Elements(XName.Get("InfDeclaracaoPrestacaoServico", xmlns));
                // The foreach casts each child node to XElement, so ListaRps is expected to hold
                // only elements; elements not named Rps are skipped and so are not carried into
                // the new list.
                foreach (XElement xmlRps in rpsNode)
                {
                    // The match ignores case and namespace, so an element named "RPS" in any
                    // namespace is also signed.
                    if (xmlRps.Name.LocalName.Equals("Rps", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Each Rps is signed on its own text, passing
                        // InfDeclaracaoPrestacaoServico and Rps as element names; the result is
                        // reparsed so its root can be added to the new list.
                        AssinadorXMLAbrasf assinador = new AssinadorXMLAbrasf(_certificateX509, xmlRps.ToString());
                        string rpsAssinado = assinador.AssinarRpsIssNetV204("InfDeclaracaoPrestacaoServico", "Rps");
                        
                        XDocument x = XDocument.Parse(rpsAssinado, LoadOptions.None);
                        XElement newRps = x.Root;
                        newLista.Add(newRps);
                    }
                }
                // Replaces the original ListaRps with the list of signed RPS, keeping its position
                // inside LoteRps.
                loteRps.Element(XName.Get("ListaRps", xmlns)).ReplaceWith(newLista);
            }
            // If LoteRps is missing, _xmlEnvio is just re-serialised and the lote is still signed
            // below.
            _xmlEnvio = xmlEnvio.ToString();
            //----------------------------------------------------------------------
            // Assinado XML complemento Lote.
            //----------------------------------------------------------------------
            AssinadorXMLAbrasf assinadorLote = new AssinadorXMLAbrasf(_certificateX509, _xmlEnvio);
            // Lote signing runs on text that already contains the RPS signatures, naming LoteRps
            // and EnviarLoteRpsSincronoEnvio.
            string loteAssinado = assinadorLote.AssinarRpsIssNetV204("LoteRps", "EnviarLoteRpsSincronoEnvio");
            XDocument xEnvio = XDocument.Parse(loteAssinado, LoadOptions.None);
            // Root.ToString() gives only the root element, without any XML declaration the signer
            // may have returned.
            string ret = xEnvio.Root.ToString(); // Retorna o XML final.
            _loteAProcessar.SetXmlLoteGerado(ret);
        }
        /// <summary>
        /// Validates _loteAProcessar.XmlLoteGerado, so it must run after the lote is signed and
        /// stored; the validation result goes to MensagemPreValidacao instead of being thrown.
        /// </summary>
        private void ValidarSchemaIssNetVersao204()
        {
            try
            {
                // Schemas are chosen by the web-service type; the dictionary maps each schema
                // stream to a string.
                Dictionary<Stream, string> schemas = SchemasAbrasf.OBterSchemasIssNetVersao204(_webService.TipoWebService);

                //----------------------------------------------------------------------
                // Validar o XML com o Schema do Emissor
                //----------------------------------------------------------------------
                ValidadorSchema validarSchema = new ValidadorSchema(schemas)
                { ArquivoXML = _loteAProcessar.XmlLoteGerado };
                _loteAProcessar.MensagemPreValidacao = validarSchema.ValidarIssNetV204();
            }
            catch (ApplicationException)
            {
                throw;
            }
        }
        /// <summary>
        /// Reads the nested Rps and its IdentificacaoRps to fill NumeroRps and Serie. Missing
        /// elements add text to _mensagemErro and return early; a non-numeric or too large Numero
        /// makes Convert.ToInt32 throw FormatException or OverflowException for the caller to
        /// catch.
        /// </summary>
        private void SetarDadosGeraisNotaIssNetV204(XElement infRps, NotaFiscalServico notaAProcessar, ref string idNota)
        {
            string xmlns = "http://www.abrasf.org.br/nfse.xsd";
            XElement xRPS = infRps.Element(XName.Get("Rps", xmlns));
            if (xRPS == null)
            {
                // Messages start with a space because they are concatenated after other text in
                // _mensagemErro and MensagemErro.
                _mensagemErro += " Elemento RPS não existe";
                return;
            }
            //Identificação do Rps
            XElement infIDRps = xRPS.Element(XName.Get("IdentificacaoRps", xmlns));
            if (infIDRps != null)
            {
                XElement numRps = infIDRps.Element(XName.Get("Numero", xmlns));
                if (numRps != null)
                {
                    notaAProcessar.NumeroRps = Convert.ToInt32(numRps.Value);
                    idNota = numRps.Value;
                }
                // Serie is optional; when missing the property is left unset.
                XElement numSerie = infIDRps.Element(XName.Get("Serie", xmlns));
                if (numSerie != null)
                {
                    notaAProcessar.Serie = numSerie.Value;
                }
            }
            else
            {
                _mensagemErro += " Elemento IdentificacaoRps não existe";
                return;
            }
        }
        /// <summary>
        /// Entry point for the national layout: reads LoteDps/NumeroLote into the lote's Sequencia,
        /// registers the DPS, signs them and the lote, and stores the signed _xmlEnvio as
        /// XmlLoteGerado. Notes are built before signing, so each NotaXml holds the unsigned DPS.
        /// </summary>
        private LoteNFSe ProcessarGeracaoLoteNacionalV101()
        {
            const string xmlns = "http://www.sped.fazenda.gov.br/nfse";
            try
            {
                XDocument xmlEnvio = XDocument.Parse(_xmlEnvio, LoadOptions.None);

                XElement root = xmlEnvio.Root;

                XElement loteDPS = root.Element(XName.Get("LoteDps", xmlns)) ??
                                   throw new Exception("Não foi possível determinar o elemento LoteDps: " + _xmlEnvio);
                XElement infNumLote = loteDPS.Element(XName.Get("NumeroLote", xmlns)) ??
                                      throw new Exception("Não foi possível obter o número do Lote: " + _xmlEnvio);
                // Example: NumeroLote "105" sets Sequencia to 105; a non-numeric value throws and
                // is wrapped below.
                _loteAProcessar.Sequencia = Convert.ToInt32(infNumLote.Value);

            }
            catch (XmlException xe)
            {
                // Parse errors are rethrown with only their message; the original exception is not
                // kept as inner exception.
                throw new Exception(xe.Message);
            }
            catch (Exception ex)
            {
                // Missing elements land here, so the message reads "Não foi possível gerar o lote:
                // Não foi possível determinar o elemento LoteDps: " followed by the input.
                throw new Exception("Não foi possível gerar o lote: " + ex.Message, ex);
            }

            // These calls are outside the try, so their exceptions reach the caller unwrapped.
            this.ProcessarNotaIssNetVersaoNacional101(xmlns);
            // The one-argument overload rewrites _xmlEnvio with the signed lote, which is why
            // _xmlEnvio is stored only after it.
            this.AssinarXmlLoteIssNetVersaoNacional101(xmlns);
            _loteAProcessar.SetXmlLoteGerado(_xmlEnvio);
            return _loteAProcessar;
        }
        /// <summary>
        /// Same flow as the 2.04 note step, for DPS elements in the national namespace, with one
        /// difference: a DPS whose nDPS fails conversion rethrows after marking the lote ERRO,
        /// which stops the whole lote, while a missing nDPS only records a message and the loop
        /// continues.
        /// </summary>
        private void ProcessarNotaIssNetVersaoNacional101(string xmlns)
        {
            XDocument xmlEnvio = XDocument.Parse(_xmlEnvio, LoadOptions.None);
            List<XElement> listaDpsEnvio = null;

            try
            {
                XElement root = xmlEnvio.Root;
                XElement loteDps = root.Element(XName.Get("LoteDps", xmlns))??
                    throw new NullReferenceException("Não encontrado o elemento LoteDps");
                XElement listaDps = loteDps.Element(XName.Get("ListaDps", xmlns))??
                    throw new NullReferenceException("Não encontrado o elemento ListaDps");
                IEnumerable<XElement> relacaoDps = listaDps.Elements(XName.Get("DPS", xmlns));
                if (!relacaoDps.Any())
                    throw new Exception("O arquivo informado não contém DPS a ser enviado!");
                listaDpsEnvio = relacaoDps.ToList();

            }
            catch (Exception ex)
            {
                throw ex;
            }

            foreach (XElement item in listaDpsEnvio)
            {
                NotaFiscalServico notaAProcessar
                    = new NotaFiscalServico { IdEmitente = _emitente.Id };
                // FirstNode is taken as the DPS content that holds nDPS and serie.
                XElement nDps = item.FirstNode as XElement;
                if (nDps == null)
                    throw new Exception("Xml não contém DPS!");
                _mensagemErro = null;

                string idNota = string.Empty;
                try
                {
                    //------------------------------------------------------------------
                    // Alimentar os dados da nota
                    //------------------------------------------------------------------
                    XElement infDPS = nDps.Element(XName.Get("nDPS", xmlns));
                    XElement infSerie = nDps.Element(XName.Get("serie", xmlns));
                    if (infDPS == null)
                    {
                        _mensagemErro += " Não encontrado o número do DPS";
                        _loteAProcessar.StatusLote = StatusLote.ERRO;
                    }
                    else
                    {
                        // idNota is set only after conversion succeeds; for nDPS "x1" the message
                        // becomes "Dps:  - Mensagem: " plus the conversion error, and because of
                        // the rethrow it is left in _mensagemErro, not appended to MensagemErro
                        // here.
                        notaAProcessar.NumeroRps = Convert.ToInt32(infDPS.Value);
                        idNota = infDPS.Value;
                    }
                    if (infSerie != null)
                        notaAProcessar.Serie = infSerie.Value;
                }
                catch (Exception ex)
                {
                    _loteAProcessar.StatusLote = StatusLote.ERRO;
                    _mensagemErro = "Dps: " + idNota + " - Mensagem: " +
                                    ex.Message;
                    throw;
                }
                try
                {
                    XmlReader xRps = item.CreateReader();
                    XmlDocument rpsXml = new XmlDocument();
                    rpsXml.Load(xRps);
                    notaAProcessar.NotaXml = item.ToString();
                    notaAProcessar.Lote = _loteAProcessar;
                    _loteAProcessar.IncluirNotaFiscalServico(notaAProcessar);
                    _loteAProcessar.MensagemErro += _mensagemErro;
                }
                catch (Exception ex)
                {
                    // Any exception here, not only XmlException, skips inclusion of this note and
                    // records its message in the lote.
                    _loteAProcessar.MensagemErro += " Erro ao incluir a nota nº " + idNota +
                                                    " no lote: " + ex.Message;
                }
            }
        }
        /// <summary>
        /// Signs one DPS on its own, naming infDPS and DPS, and returns the signed text. With
        /// ConfiguracaoHost.FlagDebug set, the text before and after signing is saved as
        /// DPS{idDPS}_{yyyyMMdd}_SemAssinatura.xml and DPS{idDPS}_{yyyyMMdd}_ComAssinatura.xml. The
        /// initial parse makes invalid XML throw before signing.
        /// </summary>
        private string AssinarXmlDPSIssNetVersaoNacional101(string xmlEnvio, string xmlns, string idDPS)
        {
            XDocument xmlLote = XDocument.Parse(xmlEnvio, LoadOptions.None);
            XElement root = xmlLote.Root;
            // Eight-digit local date, year, month and day zero padded, used only in debug file
            // names.
            string date = $"{DateTime.Now.Year:0000}{DateTime.Now.Month:00}{DateTime.Now.Day:00}";

            if (ConfiguracaoHost.FlagDebug)
            {
                string nomeArquivo = $"DPS{idDPS}_{date}_SemAssinatura.xml";
                ConfiguracaoHost.SalvarXmlFuncaoDebug(nomeArquivo, xmlEnvio);
            }
            AssinadorXMLAbrasf assinador = new AssinadorXMLAbrasf(_certificateX509, xmlEnvio);
            string loteAssinado = assinador.AssinarMensagemXml("infDPS", "DPS");
            if (ConfiguracaoHost.FlagDebug)
            {
                string nomeArquivo = $"DPS{idDPS}_{date}_ComAssinatura.xml";
                ConfiguracaoHost.SalvarXmlFuncaoDebug(nomeArquivo, loteAssinado);
            }
            return loteAssinado;
            
        }
        /// <summary>
        /// Signs the whole lote text with LoteDps and EnviarLoteDpsEnvio without signing individual
        /// DPS, and returns the signer's output as is, unlike the one-argument overload, which
        /// keeps only the root element. Debug copies before and after use
        /// Lote{NumeroLote}_{yyyyMMdd} names.
        /// </summary>
        private string AssinarXmlLoteIssNetVersaoNacional101(string xmlEnvio, string xmlns)
        {

            XDocument xmlLote = XDocument.Parse(xmlEnvio, LoadOptions.None);
            XElement root = xmlLote.Root;
            XElement loteDps = root.Element(XName.Get("LoteDps", xmlns));
            string date = $"{DateTime.Now.Year:0000}{DateTime.Now.Month:00}{DateTime.Now.Day:00}";
            // idLote feeds only the debug file names; a missing NumeroLote gives names such as
            // Lote_yyyyMMdd_SemAssinatura.xml.
            string idLote = loteDps.Element(XName.Get("NumeroLote", xmlns))?.Value;

            if (ConfiguracaoHost.FlagDebug)
            {
                string nomeArquivo = $"Lote{idLote}_{date}_SemAssinatura.xml";
                ConfiguracaoHost.SalvarXmlFuncaoDebug(nomeArquivo, xmlEnvio);
            }
            AssinadorXMLAbrasf assinadorLote = new AssinadorXMLAbrasf(_certificateX509, xmlEnvio);
            string loteAssinado = assinadorLote.AssinarMensagemXml("LoteDps", "EnviarLoteDpsEnvio");

            if (ConfiguracaoHost.FlagDebug)
            {
                string nomeArquivo = $"Lote{idLote}_{date}_ComAssinatura.xml";
                ConfiguracaoHost.SalvarXmlFuncaoDebug(nomeArquivo, loteAssinado);
            }
            return loteAssinado;

        }
        /// <summary>
        /// National counterpart of AssinarXmlLoteIssNetVersao204: signs each DPS, replaces ListaDps
        /// with the signed ones, signs the lote and leaves the final root element in _xmlEnvio,
        /// saving debug copies of the unsigned input and the final result.
        /// </summary>
        private void AssinarXmlLoteIssNetVersaoNacional101(string xmlns)
        {

            XDocument xmlLote = XDocument.Parse(_xmlEnvio, LoadOptions.None);
            XElement root = xmlLote.Root;
            XElement loteDps = root.Element(XName.Get("LoteDps", xmlns));
            string date = $"{DateTime.Now.Year:0000}{DateTime.Now.Month:00}{DateTime.Now.Day:00}";
            string idLote = loteDps.Element(XName.Get("NumeroLote", xmlns))?.Value;

            if (ConfiguracaoHost.FlagDebug)
            {
                string nomeArquivo = $"Lote{idLote}_{date}_SemAssinatura.xml";
                ConfiguracaoHost.SalvarXmlFuncaoDebug(nomeArquivo, _xmlEnvio);
            }
            XElement newLista = new XElement(XName.Get("ListaDps", xmlns));
            if (loteDps != null)
            {
                IEnumerable<XElement> ListaDps = loteDps.Elements(XName.Get("ListaDps", xmlns));
                IEnumerable<XNode> dpsNode = ListaDps.Nodes();                
                // Cast<XElement> throws on any non-element child; elements not named DPS (any
                // case, any namespace) are dropped from the new list.
                foreach (XElement xmlDPS in dpsNode.Cast<XElement>())
                {
                    if (xmlDPS.Name.LocalName.Equals("DPS", StringComparison.InvariantCultureIgnoreCase))
                    {
                        AssinadorXMLAbrasf assinador = new AssinadorXMLAbrasf(_certificateX509, xmlDPS.ToString());
                        // Each DPS is signed on its own text before the lote signature, so the
                        // lote is signed over text that already contains them.
                        string dpsAssinado = assinador.AssinarMensagemXml("infDPS", "DPS");

                        XDocument x = XDocument.Parse(dpsAssinado, LoadOptions.None);
                        XElement newDps = x.Root;
                        newLista.Add(newDps);
                    }
                }
                // Only the first ListaDps is replaced.
                loteDps.Element(XName.Get("ListaDps", xmlns)).ReplaceWith(newLista);
            }
            _xmlEnvio = xmlLote.ToString();
            //----------------------------------------------------------------------
            // Assinado XML complemento Lote.
            //----------------------------------------------------------------------
            AssinadorXMLAbrasf assinadorLote = new AssinadorXMLAbrasf(_certificateX509, _xmlEnvio);
            string loteAssinado = assinadorLote.AssinarMensagemXml("LoteDps", "EnviarLoteDpsEnvio");
            XDocument xEnvio = XDocument.Parse(loteAssinado, LoadOptions.None);
            // Keeps only the root element, so any XML declaration from the signer is dropped.
            _xmlEnvio = xEnvio.Root.ToString(); // Retorna o XML final.

            if (ConfiguracaoHost.FlagDebug)
            {
                string nomeArquivo = $"Lote{idLote}_{date}_ComAssinatura.xml";
                ConfiguracaoHost.SalvarXmlFuncaoDebug(nomeArquivo, _xmlEnvio);
            }
        }
        /// <summary>
        /// Recursively moves an element tree into no namespace and removes its xmlns declarations,
        /// while child elements named Signature are placed in the XML-DSig namespace with their
        /// content untouched. Only children are tested for the Signature name; the element passed
        /// in is always stripped.
        /// </summary>
        private void RemoverNamespaces(XElement elemento)
        {
            // Remover namespace do elemento atual
            elemento.Name = XNamespace.None + elemento.Name.LocalName;

            // Remover namespace dos atributos
            foreach (XAttribute attr in elemento.Attributes().ToArray())
            {
                // Attributes are iterated over a ToArray snapshot because removing them from the
                // live collection would disturb the enumeration; prefixed attributes that are not
                // declarations keep their own namespace.
                if (attr.IsNamespaceDeclaration)
                {
                    attr.Remove();
                }
            }

            // Percorrer os elementos filhos recursivamente
            foreach (XElement filho in elemento.Elements())
            {
                // Signature subtrees are not recursed into, so their children keep whatever
                // namespace they had.
                if (filho.Name.LocalName != "Signature")
                {
                    RemoverNamespaces(filho);
                }
                else
                {
                    // Renaming keeps the xmldsig namespace on Signature even though its parent has
                    // just lost its own.
                    filho.Name = XNamespace.Get("http://www.w3.org/2000/09/xmldsig#") + filho.Name.LocalName;
                }
            }
        }
        #endregion
    }
}
