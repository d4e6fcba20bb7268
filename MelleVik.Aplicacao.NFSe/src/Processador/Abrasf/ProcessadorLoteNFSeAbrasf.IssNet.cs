/*
 * Converts RPS batch XML into the ISS-Net send layout and then processes, signs and schema-checks
 * that batch, all through the shared _loteAProcessar, _emitente and _webService fields.
 * ObterXmlIssNetDoXmlPadrao reads one RPS from an input in the xmlnsHost namespace and builds an
 * EnviarLoteRpsEnvio string, with ObterDadosServicosIssNet, ObterDadosPrestadorIssNet and
 * ObterDadosTomadorIssNet supplying the nested Servico, Prestador and Tomador fragments.
 * ProcessarNotaIssNet walks _xmlEnvio in that same layout and adds one NotaFiscalServico per Rps
 * to the lote, recording data errors on the lote instead of stopping. AssinarXmlLoteIssNet signs
 * _xmlEnvio and stores the result as XmlLoteGerado, which ValidarSchemaIssNet then validates.
 * ProcessarGeracaoLoteIssNetVersao204 reads the lote number from the ABRASF namespace before
 * calling the 2.04 note-processing and signing steps.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using MelleVik.Aplicacao.NFSe.Schema;

namespace MelleVik.Aplicacao.NFSe.Processador.Abrasf
{
    public partial class ProcessadorLoteNFSeAbrasf
    {
        /// <summary>
        /// Fills _loteAProcessar with one NotaFiscalServico per Rps in _xmlEnvio; per-note data
        /// problems set the lote status and message, while structural problems in the envelope
        /// throw.
        /// </summary>
        private void ProcessarNotaIssNet()
        {
            // ListaRps and Rps live in the complex-types namespace, while LoteRps is in the envio
            // namespace, which matches what ObterXmlIssNetDoXmlPadrao writes: an unprefixed
            // LoteRps under the default envio namespace with tc-prefixed children.
            string xmlns = @"http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd";
            string xmlnsEnvio = @"http://www.issnetonline.com.br/webserviceabrasf/vsd/servico_enviar_lote_rps_envio.xsd";

            XDocument xmlEnvio = XDocument.Parse(this._xmlEnvio, LoadOptions.None);

            IList<XElement> notasAProcessar = null;
            XElement notaAProcessar;

            try
            {
                var root = xmlEnvio.Root;

                //getting XML Nodes
                var elLoteRps = root.Element(XName.Get("LoteRps", xmlnsEnvio)) ?? throw new NullReferenceException("Não encontrado o elemento LoteRps");
                // Elements returns an empty sequence rather than null, so the Any check below is
                // what rejects a ListaRps with no Rps children.
                var elListaRps = elLoteRps.Element(XName.Get("ListaRps", xmlns)) ?? throw new NullReferenceException("Não encontrado o elemento ListaRps");
                var elListaNotas = elListaRps.Elements(XName.Get("Rps", xmlns));

                if (!elListaNotas.Any())
                    throw new Exception("O arquivo informado não contém RPS a serem enviados!");

                // Materialized once so the loop below does not re-query the XML tree.
                notasAProcessar = elListaNotas.ToList();
            }
            catch (Exception e)
            {
                throw e;
            }

            foreach (var notaXml in notasAProcessar)
            {

                // Each note starts with only the emitter id; the remaining fields are filled from
                // the XML and later attached to the lote.
                var notaFiscalServico = new NotaFiscalServico
                {
                    IdEmitente = this._emitente.Id
                };

                // The first child node of Rps is taken as the InfRps. If that node is a comment or
                // text, the cast yields null and the exception is thrown outside any try, which
                // stops the whole loop and leaves the remaining Rps unprocessed.
                notaAProcessar = notaXml.FirstNode as XElement;
                if (notaAProcessar == null)
                    throw new Exception("Xml não contém RPS informado!");

                // Cleared for each note so that a previous note's error is not appended to the
                // lote a second time.
                _mensagemErro = null;

                // Passed by reference so that the catch below can name the RPS; it stays empty
                // when the failure happens before the number is read.
                var idNota = string.Empty;

                try
                {
                    // A missing IdentificacaoRps does not throw; it only appends to _mensagemErro,
                    // so the message is checked afterwards to mark the lote.
                    SetarDadosGeraisNotaIssNet(notaAProcessar, notaFiscalServico, ref idNota);
                    if (!string.IsNullOrEmpty(_mensagemErro))
                        _loteAProcessar.StatusLote = StatusLote.Escrita_Dados_Erro_DadosInconsistentes;
                }
                catch (Exception e)
                {
                    _loteAProcessar.StatusLote = StatusLote.Escrita_Dados_Erro_DadosInconsistentes;
                    // Replaces any message collected before the exception, so the lote receives
                    // only this text for the note.
                    _mensagemErro = "Rps: " + idNota + " - Mensagem: " + e.Message;
                }

                #region Escreve dados XML e Nota Fiscal no lote
                try
                {
                    // Loading the Rps into an XmlDocument raises XmlException on unreadable
                    // content, in which case the note is neither stored nor its message appended.
                    XmlReader reader = notaXml.CreateReader();
                    XmlDocument doc = new XmlDocument();
                    doc.Load(reader);

                    // The raw Rps element, including its InfRps, is kept as the note's XML.
                    notaFiscalServico.NotaXml = notaXml.ToString();
                    notaFiscalServico.Lote = this._loteAProcessar;

                    // The note is added even when its data was flagged as inconsistent; only the
                    // lote status and message record the problem.
                    this._loteAProcessar.IncluirNotaFiscalServico(notaFiscalServico);
                    // Appending a null message leaves the lote message unchanged, because string
                    // concatenation treats null as empty.
                    _loteAProcessar.MensagemErro += _mensagemErro;
                }
                #endregion
                catch (XmlException)
                {
                    // Here idNota can be empty when the number was never read, giving "Nº  no
                    // lote".
                    _loteAProcessar.MensagemErro += " Erro ao incluir a nota Nº " + idNota + " no lote";
                }
            }
        }

        /// <summary>
        /// Signs the lote XML held in _xmlEnvio with the configured certificate and makes the
        /// signed text the lote's generated XML.
        /// </summary>
        private void AssinarXmlLoteIssNet()
        {
            AssinadorXMLAbrasf assinador = new AssinadorXMLAbrasf(this._certificateX509, this._xmlEnvio);
            // The two names passed here are the LoteRps element and the EnviarLoteRpsEnvio root
            // that ObterXmlIssNetDoXmlPadrao produces.
            var retornoAssinatura = assinador.AssinarRpsIssNet("LoteRps", "EnviarLoteRpsEnvio");
            _loteAProcessar.SetXmlLoteGerado(retornoAssinatura);
        }

        /// <summary>
        /// Copies the RPS number and series from an InfRps into the note; a missing
        /// IdentificacaoRps is reported through _mensagemErro rather than thrown.
        /// </summary>
        private void SetarDadosGeraisNotaIssNet(XElement infRps, NotaFiscalServico notaAProcessar, ref string idNota)
        {
            string xmlns = @"http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd";

            XElement elIdentificadaoRps = infRps.Element(XName.Get("IdentificacaoRps", xmlns));
            if (elIdentificadaoRps != null)
            {
                XElement elNumeroRps = elIdentificadaoRps.Element(XName.Get("Numero", xmlns));
                if (elNumeroRps != null)
                {
                    // Convert.ToInt32 throws FormatException on non-numeric text and
                    // OverflowException beyond the int range; the caller catches both, and idNota
                    // is still empty at that point.
                    notaAProcessar.NumeroRps = Convert.ToInt32(elNumeroRps.Value);
                    // Set only after the conversion succeeds, so idNota always holds a value that
                    // parsed as an int.
                    idNota = elNumeroRps.Value;
                }

                // Serie is optional; when it is absent the note keeps its default series.
                XElement elSerieRps = elIdentificadaoRps.Element(XName.Get("Serie", xmlns));
                if (elSerieRps != null)
                    notaAProcessar.Serie = elSerieRps.Value;
            }
            else
            {
                // The leading space separates this text from any message already present.
                _mensagemErro += " Elemento IdentificacaoRps não existe";
            }
        }

        /// <summary>
        /// Validates the lote's generated XML against the ISS-Net schemas and stores the outcome on
        /// the lote instead of throwing it.
        /// </summary>
        private void ValidarSchemaIssNet()
        {
            try
            {
                // The schema set depends on the web service type, so different service operations
                // are checked against different schemas.
                var schemaEnvio = SchemasAbrasf.ObterSchemasIssNet(this._webService.TipoWebService);

                // ArquivoXML reads XmlLoteGerado, which AssinarXmlLoteIssNet sets; calling this
                // before the lote XML has been generated validates whatever value the lote
                // currently holds.
                ValidadorSchema vs = new ValidadorSchema(schemaEnvio)
                {
                    ArquivoXML = this._loteAProcessar.XmlLoteGerado
                };

                // Validation messages are stored for later inspection; an empty or null result
                // here does not stop the flow.
                this._loteAProcessar.MensagemPreValidacao = vs.ValidarIssNet();
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        /// <summary>
        /// O lote padrão traz uma única nota; o layout da ISS-Net espera um lote que pode conter várias notas,
        /// por isso somente o primeiro RPS existente dentro do LoteRps é utilizado e o lote é gerado com QuantidadeRps igual a 1.
        /// </summary>
        public string ObterXmlIssNetDoXmlPadrao(string xmlPadrao)
        {
            // Three namespaces are declared on the output: the envio namespace as the default, ts
            // for simple types and tc for complex types. The input is read from xmlnsHost only.
            string xmlnsI = @"http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd";
            string xmlns = @"http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_simples.xsd";
            string xmlnsEnvio = @"http://www.issnetonline.com.br/webserviceabrasf/vsd/servico_enviar_lote_rps_envio.xsd";

            try
            {
                var docXml = XDocument.Parse(xmlPadrao);
                var serie = string.Empty;


                var elRoot = docXml.Root;

                if (elRoot == null)
                    throw new ApplicationException("Elemento Raiz inexistente no envio lote: " + xmlPadrao);

                // Each required group is checked in turn, and the full input XML is put into the
                // exception message so the failing document can be seen.
                var elLoteRps = elRoot.Element(XName.Get("LoteRps", xmlnsHost));
                if (elLoteRps == null)
                    throw new ApplicationException("Não identificado grupo LoteRps. XML: " + xmlPadrao);

                var elListaRps = elLoteRps.Element(XName.Get("ListaRps", xmlnsHost));
                if (elListaRps == null)
                    throw new ApplicationException("Não foi possível determinar Lista de Rps: " + xmlPadrao);

                // Elements never returns null, so the real requirement is at least one child,
                // which the next step needs.
                var elListRps = elListaRps.Elements();
                if (elListRps == null)
                    throw new ApplicationException("Não foi possível determinar Relação de Rps: " + xmlPadrao);

                // The first child of ListaRps is taken whatever its name; ElementAt throws if
                // ListaRps has no child elements.
                var elRps = elListRps.ElementAt(0);
                if (elRps == null)
                    throw new ApplicationException("Não foi possível determinar o RPS para envio: " + xmlPadrao);

                // Inside that outer child, the Rps element holds identification, DataEmissao and
                // Status, while TomadorServico, Prestador, Servico and the tax flags are read from
                // the outer child itself.
                var elInfRps = elRps.Element(XName.Get("Rps", xmlnsHost));
                if (elInfRps == null)
                    throw new ApplicationException("Não foi possível determinar o RPS: " + xmlPadrao);

                var elIdentificacaoRps = elInfRps.Element(XName.Get("IdentificacaoRps", xmlnsHost));
                if (elIdentificacaoRps == null)
                    throw new ApplicationException("Não foi possível identificar o RPS: " + xmlPadrao);

                var elTomador = elRps.Element(XName.Get("TomadorServico", xmlnsHost));
                if (elTomador == null)
                    throw new ApplicationException("Não foi possível determinar o Tomador: " + xmlPadrao);

                var elPrestador = elRps.Element(XName.Get("Prestador", xmlnsHost));
                if (elPrestador == null)
                    throw new ApplicationException("Não foi possível determinar o Prestador: " + xmlPadrao);

                var elServico = elRps.Element(XName.Get("Servico", xmlnsHost));
                if (elServico == null)
                    throw new ApplicationException("Não foi possível determinar dados do Servico: " + xmlPadrao);

                var xmlEnvio = new StringBuilder();

                // If NumeroLote is missing or not an integer, TryParse leaves 0, so the lote is
                // sent with number 0 instead of failing.
                int numeroLote;

                // Lote
                int.TryParse(elLoteRps.Element(XName.Get("NumeroLote", xmlnsHost))?.Value, out numeroLote);
                // In homologation the series is always "8", whatever the input says; in production
                // it comes from IdentificacaoRps and may be null.
                if (this._webService.TipoAmbiente == TipoAmbiente.Homologacao)
                    serie = "8";
                else
                    serie = elIdentificacaoRps.Element(XName.Get("Serie", xmlnsHost))?.Value;

                int regimeEspecial;
                // An absent or unparsable RegimeEspecialTributacao gives 0, which causes the
                // element to be left out below.
                int.TryParse(elRps.Element(XName.Get("RegimeEspecialTributacao", xmlnsHost))?.Value, out regimeEspecial);

                // LoteRps is written without a prefix, so it falls in the default envio namespace,
                // while all its children use tc; ProcessarNotaIssNet searches with exactly these
                // namespaces.
                xmlEnvio.Append("<EnviarLoteRpsEnvio xmlns=\"" + xmlnsEnvio + "\" xmlns:ts=\"" + xmlns + "\" xmlns:tc=\"" + xmlnsI + "\">");
                xmlEnvio.Append("<LoteRps>");
                xmlEnvio.Append(string.Format("<tc:NumeroLote>{0}</tc:NumeroLote>", numeroLote));
                xmlEnvio.Append("<tc:CpfCnpj>");
                // The lote header always uses the emitter's registered CNPJ and municipal
                // registration, never values from the input. SecurityElement.Escape returns null
                // for null input, so a missing value becomes an empty element.
                xmlEnvio.Append("<tc:Cnpj>" + SecurityElement.Escape(this._emitente.CNPJ) + "</tc:Cnpj>");
                xmlEnvio.Append("</tc:CpfCnpj>");
                xmlEnvio.Append("<tc:InscricaoMunicipal>" + SecurityElement.Escape(this._emitente.InscricaoMunicipal) + "</tc:InscricaoMunicipal>");
                // The count is fixed at 1 because exactly one Rps is written below.
                xmlEnvio.Append("<tc:QuantidadeRps>1</tc:QuantidadeRps>");
                xmlEnvio.Append("<tc:ListaRps><tc:Rps>");

                xmlEnvio.Append("<tc:InfRps>");
                xmlEnvio.Append("<tc:IdentificacaoRps>");
                // Input TipoRps is written as Tipo, and absent numbers or types produce empty
                // elements.
                xmlEnvio.Append("<tc:Numero>" + SecurityElement.Escape(elIdentificacaoRps.Element(XName.Get("Numero", xmlnsHost))?.Value) + "</tc:Numero>");
                xmlEnvio.Append("<tc:Serie>" + SecurityElement.Escape(serie) + "</tc:Serie>");
                xmlEnvio.Append("<tc:Tipo>" + SecurityElement.Escape(elIdentificacaoRps.Element(XName.Get("TipoRps", xmlnsHost))?.Value) + "</tc:Tipo>");
                xmlEnvio.Append("</tc:IdentificacaoRps>");
                xmlEnvio.Append("<tc:DataEmissao>" + SecurityElement.Escape(elInfRps.Element(XName.Get("DataEmissao", xmlnsHost))?.Value) + "</tc:DataEmissao>");
                xmlEnvio.Append("<tc:NaturezaOperacao>" + SecurityElement.Escape(elRps.Element(XName.Get("NaturezaOperacao", xmlnsHost))?.Value) + "</tc:NaturezaOperacao>");
                // Values above 4 are replaced by 1, and 0 or less omits the element. For example,
                // 6 is sent as 1, 3 is sent as 3, and an empty input sends nothing.
                if (regimeEspecial > 0)
                {
                    if (regimeEspecial > 4)
                        regimeEspecial = 1;
                    xmlEnvio.Append(string.Format("<tc:RegimeEspecialTributacao>{0}</tc:RegimeEspecialTributacao>", regimeEspecial));
                }
                xmlEnvio.Append("<tc:OptanteSimplesNacional>" + SecurityElement.Escape(elRps.Element(XName.Get("OptanteSimplesNacional", xmlnsHost))?.Value) + "</tc:OptanteSimplesNacional>");
                // The input's IncentivoFiscal value is written under the IncentivadorCultural
                // element name.
                xmlEnvio.Append("<tc:IncentivadorCultural>" + SecurityElement.Escape(elRps.Element(XName.Get("IncentivoFiscal", xmlnsHost))?.Value) + "</tc:IncentivadorCultural>");
                xmlEnvio.Append("<tc:Status>" + SecurityElement.Escape(elInfRps.Element(XName.Get("Status", xmlnsHost))?.Value) + "</tc:Status>");

                // The fragments are appended in this order, Servico then Prestador then Tomador,
                // inside InfRps; each helper returns a complete tc-prefixed element.
                xmlEnvio.Append(ObterDadosServicosIssNet(elServico));
                xmlEnvio.Append(ObterDadosPrestadorIssNet(elPrestador));
                xmlEnvio.Append(ObterDadosTomadorIssNet(elTomador));

                xmlEnvio.Append("</tc:InfRps>");

                xmlEnvio.Append("</tc:Rps></tc:ListaRps>");
                xmlEnvio.Append("</LoteRps>");
                xmlEnvio.Append("</EnviarLoteRpsEnvio>");

                return xmlEnvio.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds the tc:Servico fragment. Most amounts are written only when they parse above
        /// zero, and the original text is copied rather than the parsed number.
        /// </summary>
        private string ObterDadosServicosIssNet(XElement elServicos)
        {
            StringBuilder xmlServicos = new StringBuilder();

            // Valores must be present, because elValores is dereferenced without a null check by
            // every amount read below.
            XElement elValores = elServicos.Element(XName.Get("Valores", xmlnsHost));

            string codTributMunicipio = elServicos.Element(XName.Get("CodigoTributacaoMunicipio", xmlnsHost))?.Value;
            string cnaeServico = elServicos.Element(XName.Get("CodigoCnae", xmlnsHost))?.Value;
            string municipioIncidencia = elServicos.Element(XName.Get("MunicipioIncidencia", xmlnsHost))?.Value;

            // Homologation replaces the municipal tax code, CNAE and municipality with fixed
            // values, so the input values are only sent in production.
            if (this._webService.TipoAmbiente == TipoAmbiente.Homologacao)
            {
                codTributMunicipio = "7";
                cnaeServico = "4530703";
                municipioIncidencia = "999";
            }

            decimal valorDeducoes;
            // These TryParse calls use the current culture; absent or unparsable text gives 0,
            // which omits the matching element.
            decimal.TryParse(elValores.Element(XName.Get("ValorDeducoes", xmlnsHost))?.Value, out valorDeducoes);

            decimal valorPis;
            decimal.TryParse(elValores.Element(XName.Get("ValorPis", xmlnsHost))?.Value, out valorPis);

            decimal valorCofins;
            decimal.TryParse(elValores.Element(XName.Get("ValorCofins", xmlnsHost))?.Value, out valorCofins);

            decimal valorInss;
            decimal.TryParse(elValores.Element(XName.Get("ValorInss", xmlnsHost))?.Value, out valorInss);

            decimal valorIr;
            decimal.TryParse(elValores.Element(XName.Get("ValorIr", xmlnsHost))?.Value, out valorIr);

            decimal valorCsll;
            decimal.TryParse(elValores.Element(XName.Get("ValorCsll", xmlnsHost))?.Value, out valorCsll);

            decimal valorIss;
            decimal.TryParse(elValores.Element(XName.Get("ValorIss", xmlnsHost))?.Value, out valorIss);

            decimal valorIssRetido;
            // Ixvinia_ValorIssRetido, Ixvinia_ValorLiquidoNfse and Ixvinia_BaseCalculo are read
            // from Servico, not from Valores like the other amounts.
            decimal.TryParse(elServicos.Element(XName.Get("Ixvinia_ValorIssRetido", xmlnsHost))?.Value, out valorIssRetido);

            decimal valorOutrasRetencoes;
            decimal.TryParse(elValores.Element(XName.Get("OutrasRetencoes", xmlnsHost))?.Value, out valorOutrasRetencoes);

            decimal aliquota;
            decimal.TryParse(elValores.Element(XName.Get("Aliquota", xmlnsHost))?.Value, out aliquota);

            decimal valorLiquidoNfse;
            decimal.TryParse(elServicos.Element(XName.Get("Ixvinia_ValorLiquidoNfse", xmlnsHost))?.Value, out valorLiquidoNfse);

            decimal descontoIncondicionado;
            decimal.TryParse(elValores.Element(XName.Get("DescontoIncondicionado", xmlnsHost))?.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out descontoIncondicionado);

            xmlServicos.Append("<tc:Servico><tc:Valores>");
            // ValorServicos is always written, and an absent input gives an empty element.
            xmlServicos.Append("<tc:ValorServicos>" + SecurityElement.Escape(elValores.Element(XName.Get("ValorServicos", xmlnsHost))?.Value) + "</tc:ValorServicos>");

            // The parsed value only decides whether the element appears. For example, input
            // "150.00" that parses above zero is sent as the text "150.00", not as a reformatted
            // number.
            if (valorDeducoes > 0)
                xmlServicos.Append("<tc:ValorDeducoes>" + SecurityElement.Escape(elValores.Element(XName.Get("ValorDeducoes", xmlnsHost))?.Value) + "</tc:ValorDeducoes>");

            if (valorPis > 0)
                xmlServicos.Append("<tc:ValorPis>" + SecurityElement.Escape(elValores.Element(XName.Get("ValorPis", xmlnsHost))?.Value) + "</tc:ValorPis>");

            if (valorCofins > 0)
                xmlServicos.Append("<tc:ValorCofins>" + SecurityElement.Escape(elValores.Element(XName.Get("ValorCofins", xmlnsHost))?.Value) + "</tc:ValorCofins>");

            if (valorInss > 0)
                xmlServicos.Append("<tc:ValorInss>" + SecurityElement.Escape(elValores.Element(XName.Get("ValorInss", xmlnsHost))?.Value) + "</tc:ValorInss>");

            if (valorIr > 0)
                xmlServicos.Append("<tc:ValorIr>" + SecurityElement.Escape(elValores.Element(XName.Get("ValorIr", xmlnsHost))?.Value) + "</tc:ValorIr>");

            if (valorCsll > 0)
                xmlServicos.Append("<tc:ValorCsll>" + SecurityElement.Escape(elValores.Element(XName.Get("ValorCsll", xmlnsHost))?.Value) + "</tc:ValorCsll>");

            // IssRetido is always written from Servico, independent of whether any retained amount
            // is present.
            xmlServicos.Append("<tc:IssRetido>" + SecurityElement.Escape(elServicos.Element(XName.Get("IssRetido", xmlnsHost))?.Value) + "</tc:IssRetido>");

            // ValorIss is written only when there is no retained ISS; when Ixvinia_ValorIssRetido
            // is above zero, only ValorIssRetido appears. Example: ValorIss 50 and retained 50
            // give only ValorIssRetido 50.
            if (valorIss > 0 && valorIssRetido == 0)
                xmlServicos.Append("<tc:ValorIss>" + SecurityElement.Escape(elValores.Element(XName.Get("ValorIss", xmlnsHost))?.Value) + "</tc:ValorIss>");
            
            if (valorIssRetido > 0)
                xmlServicos.Append("<tc:ValorIssRetido>" + SecurityElement.Escape(elServicos.Element(XName.Get("Ixvinia_ValorIssRetido", xmlnsHost))?.Value) + "</tc:ValorIssRetido>");
            
            if (valorOutrasRetencoes > 0)
                xmlServicos.Append("<tc:OutrasRetencoes>" + SecurityElement.Escape(elValores.Element(XName.Get("OutrasRetencoes", xmlnsHost))?.Value) + "</tc:OutrasRetencoes>");

            // BaseCalculo is always written, taken from Servico's Ixvinia_BaseCalculo, and is
            // empty when that element is absent.
            xmlServicos.Append("<tc:BaseCalculo>" + SecurityElement.Escape(elServicos.Element(XName.Get("Ixvinia_BaseCalculo", xmlnsHost))?.Value) + "</tc:BaseCalculo>");
            
            if (aliquota > 0)
                xmlServicos.Append("<tc:Aliquota>" + SecurityElement.Escape(elValores.Element(XName.Get("Aliquota", xmlnsHost))?.Value) + "</tc:Aliquota>");
            
            if (valorLiquidoNfse > 0)
                xmlServicos.Append("<tc:ValorLiquidoNfse>" + SecurityElement.Escape(elServicos.Element(XName.Get("Ixvinia_ValorLiquidoNfse", xmlnsHost))?.Value) + "</tc:ValorLiquidoNfse>");

            // This element is always written and, unlike the others, comes from the parsed decimal
            // formatted with the invariant culture. So an absent or unparsable
            // DescontoIncondicionado is sent as "0".
            xmlServicos.Append(string.Format(CultureInfo.InvariantCulture, "<tc:DescontoIncondicionado>{0}</tc:DescontoIncondicionado>", descontoIncondicionado));

            // DescontoCondicionado is always written with the raw input text, which can be empty.
            xmlServicos.Append("<tc:DescontoCondicionado>" + SecurityElement.Escape(elValores.Element(XName.Get("DescontoCondicionado", xmlnsHost))?.Value) + "</tc:DescontoCondicionado>");
            xmlServicos.Append("</tc:Valores>");

            // After Valores, the descriptive fields follow in a fixed order, with
            // MunicipioIncidencia sent under the MunicipioPrestacaoServico element name.
            xmlServicos.Append("<tc:ItemListaServico>" + SecurityElement.Escape(elServicos.Element(XName.Get("ItemListaServico", xmlnsHost))?.Value) + "</tc:ItemListaServico>");
            xmlServicos.Append("<tc:CodigoCnae>" + SecurityElement.Escape(cnaeServico) + "</tc:CodigoCnae>");
            xmlServicos.Append("<tc:CodigoTributacaoMunicipio>" + SecurityElement.Escape(codTributMunicipio) + "</tc:CodigoTributacaoMunicipio>");
            xmlServicos.Append("<tc:Discriminacao>" + SecurityElement.Escape(elServicos.Element(XName.Get("Discriminacao", xmlnsHost))?.Value) + "</tc:Discriminacao>");
            xmlServicos.Append("<tc:MunicipioPrestacaoServico>" + SecurityElement.Escape(municipioIncidencia) + "</tc:MunicipioPrestacaoServico>");
            xmlServicos.Append("</tc:Servico>");

            return xmlServicos.ToString();
        }

        /// <summary>
        /// Builds tc:Prestador only from _emitente, so the prestador in the output always matches
        /// the CNPJ in the lote header.
        /// </summary>
        private string ObterDadosPrestadorIssNet(XElement elPrestador)
        {
            StringBuilder xmlPrestador = new StringBuilder();

            xmlPrestador.Append("<tc:Prestador>");
            xmlPrestador.Append("<tc:CpfCnpj>");
            xmlPrestador.Append("<tc:Cnpj>" + SecurityElement.Escape(this._emitente.CNPJ) + "</tc:Cnpj>");
            xmlPrestador.Append("</tc:CpfCnpj>");
            // Trim is called on InscricaoMunicipal, so a null value throws NullReferenceException
            // here.
            xmlPrestador.Append("<tc:InscricaoMunicipal>" + SecurityElement.Escape(this._emitente.InscricaoMunicipal.Trim()) + "</tc:InscricaoMunicipal>");
            xmlPrestador.Append("</tc:Prestador>");

            return xmlPrestador.ToString();
        }

        /// <summary>
        /// Builds tc:Tomador from TomadorServico. IdentificacaoTomador, CpfCnpj and Endereco must
        /// exist, because each is dereferenced without a check.
        /// </summary>
        private string ObterDadosTomadorIssNet(XElement elTomador)
        {
            XElement elIdentificacaoTomador = elTomador.Element(XName.Get("IdentificacaoTomador", xmlnsHost));
            XElement elCpfCnpj = elIdentificacaoTomador.Element(XName.Get("CpfCnpj", xmlnsHost));
            XElement elCpf = elCpfCnpj.Element(XName.Get("Cpf", xmlnsHost));
            XElement elCnpj = elCpfCnpj.Element(XName.Get("Cnpj", xmlnsHost));
            XElement elInscMunicipal = elIdentificacaoTomador.Element(XName.Get("InscricaoMunicipal", xmlnsHost));

            XElement elEnderecoTomador = elTomador.Element(XName.Get("Endereco", xmlnsHost));
            XElement elContatoTomador = elTomador.Element(XName.Get("Contato", xmlnsHost));

            var cpfCnpj = 0;
            // Cpf wins when both are present. Example: Cpf and Cnpj both given gives only Cpf;
            // only Cnpj gives Cnpj; neither gives an empty Cnpj element.
            if (elCpf != null) cpfCnpj = 1; else cpfCnpj = 2;

            XElement elInscrMunicObrigatorio = elIdentificacaoTomador.Element(XName.Get("Ixvinia_InscricaoMunicipalObrigatoria", xmlnsHost));

            bool InscrMunic = false;
            // Convert.ToBoolean accepts only "true" or "false" in any letter case; other text
            // throws FormatException, which propagates out of ObterXmlIssNetDoXmlPadrao.
            if (elInscrMunicObrigatorio != null) InscrMunic = Convert.ToBoolean(elInscrMunicObrigatorio.Value);

            string inscricaoMunicipal = elInscMunicipal?.Value;
            string razaoSocial = elTomador.Element(XName.Get("RazaoSocial", xmlnsHost))?.Value;

            string endereco = elEnderecoTomador.Element(XName.Get("Endereco", xmlnsHost))?.Value;
            string numero = elEnderecoTomador.Element(XName.Get("Numero", xmlnsHost))?.Value;
            string complemento = elEnderecoTomador.Element(XName.Get("Complemento", xmlnsHost))?.Value;
            string bairro = elEnderecoTomador.Element(XName.Get("Bairro", xmlnsHost))?.Value;
            string cidade = elEnderecoTomador.Element(XName.Get("CodigoMunicipio", xmlnsHost))?.Value;
            string estado = elEnderecoTomador.Element(XName.Get("Uf", xmlnsHost))?.Value;
            string cep = elEnderecoTomador.Element(XName.Get("Cep", xmlnsHost))?.Value;

            // Name and address parts are cleaned by UtilNFSe and then trimmed before escaping;
            // city, state and postal code are not cleaned.
            razaoSocial = UtilNFSe.RetirarCaracteresEspeciais(razaoSocial).Trim();
            endereco = UtilNFSe.RetirarCaracteresEspeciais(endereco).Trim();
            numero = UtilNFSe.RetirarCaracteresEspeciais(numero).Trim();
            complemento = UtilNFSe.RetirarCaracteresEspeciais(complemento).Trim();
            bairro = UtilNFSe.RetirarCaracteresEspeciais(bairro).Trim();

            StringBuilder xmlTomadorServico = new StringBuilder();

            xmlTomadorServico.Append("<tc:Tomador>");
            xmlTomadorServico.Append("<tc:IdentificacaoTomador>");
            xmlTomadorServico.Append("<tc:CpfCnpj>");

            // Uf must be present, since Equals is called on it here before the later null-or-empty
            // check.
            if (!estado.Equals("EX"))
            {
                switch (cpfCnpj)
                {
                    case 1:
                        xmlTomadorServico.Append("<tc:Cpf>" + SecurityElement.Escape(elCpf?.Value) + "</tc:Cpf>");
                        break;
                    case 2:
                        xmlTomadorServico.Append("<tc:Cnpj>" + SecurityElement.Escape(elCnpj?.Value) + "</tc:Cnpj>");
                        break;
                }
            }
            else
            {
                // For an "EX" state, a fixed all-zero Cpf is written whatever identification the
                // input holds.
                xmlTomadorServico.Append("<tc:Cpf>00000000000</tc:Cpf>");
            }

            xmlTomadorServico.Append("</tc:CpfCnpj>");

            // When Ixvinia_InscricaoMunicipalObrigatoria exists, it alone decides whether the
            // tomador's InscricaoMunicipal is written. Otherwise it is written only when it is
            // non-empty and the tomador's CodigoMunicipio equals _codIbge. In that case
            // CodigoMunicipio must be present, or Equals throws.
            if (elInscrMunicObrigatorio != null)
            {
                if (InscrMunic)
                    xmlTomadorServico.Append("<tc:InscricaoMunicipal>" + SecurityElement.Escape(inscricaoMunicipal.Trim()) + "</tc:InscricaoMunicipal>");
            }
            else
            {
                if (!string.IsNullOrEmpty(inscricaoMunicipal) && cidade.Equals(this._codIbge))
                    xmlTomadorServico.Append("<tc:InscricaoMunicipal>" + SecurityElement.Escape(inscricaoMunicipal.Trim()) + "</tc:InscricaoMunicipal>");
            }
            xmlTomadorServico.Append("</tc:IdentificacaoTomador>");


            // RazaoSocial is always written, even when empty after cleaning.
            xmlTomadorServico.Append("<tc:RazaoSocial>" + SecurityElement.Escape(razaoSocial) + "</tc:RazaoSocial>");

            xmlTomadorServico.Append("<tc:Endereco>");

            // Each address part is written only when non-empty after cleaning, so the Endereco
            // wrapper can end up with no children.
            if (!string.IsNullOrEmpty(endereco))
                xmlTomadorServico.Append("<tc:Endereco>" + SecurityElement.Escape(endereco) + "</tc:Endereco>");

            if (!string.IsNullOrEmpty(numero))
                xmlTomadorServico.Append("<tc:Numero>" + SecurityElement.Escape(numero) + "</tc:Numero>");

            if (!string.IsNullOrEmpty(complemento))
                xmlTomadorServico.Append("<tc:Complemento>" + SecurityElement.Escape(complemento) + "</tc:Complemento>");

            if (!string.IsNullOrEmpty(bairro))
                xmlTomadorServico.Append("<tc:Bairro>" + SecurityElement.Escape(bairro) + "</tc:Bairro>");

            if (!string.IsNullOrEmpty(cidade))
            {
                // When a CodigoMunicipio is present and the state is "EX", the city is replaced by
                // a fixed code; without a CodigoMunicipio no Cidade element is written at all.
                if (estado.Equals("EX"))
                    xmlTomadorServico.Append("<tc:Cidade>9999999</tc:Cidade>");
                else
                    xmlTomadorServico.Append("<tc:Cidade>" + SecurityElement.Escape(cidade) + "</tc:Cidade>");
            }

            if (!string.IsNullOrEmpty(estado))
                xmlTomadorServico.Append("<tc:Estado>" + SecurityElement.Escape(estado) + "</tc:Estado>");

            if (!string.IsNullOrEmpty(cep))
                xmlTomadorServico.Append("<tc:Cep>" + SecurityElement.Escape(cep) + "</tc:Cep>");

            xmlTomadorServico.Append("</tc:Endereco>");

            // Contato is written whenever the input has a Contato element, even if neither
            // Telefone nor Email is non-empty, which leaves an empty Contato.
            if (elContatoTomador != null)
            {
                xmlTomadorServico.Append("<tc:Contato>");
                if (!string.IsNullOrEmpty(elContatoTomador.Element(XName.Get("Telefone", xmlnsHost))?.Value))
                    xmlTomadorServico.Append("<tc:Telefone>" + SecurityElement.Escape(elContatoTomador.Element(XName.Get("Telefone", xmlnsHost))?.Value) + "</tc:Telefone>");

                if (!string.IsNullOrEmpty(elContatoTomador.Element(XName.Get("Email", xmlnsHost))?.Value))
                    xmlTomadorServico.Append("<tc:Email>" + SecurityElement.Escape(elContatoTomador.Element(XName.Get("Email", xmlnsHost))?.Value) + "</tc:Email>");

                xmlTomadorServico.Append("</tc:Contato>");
            }

            xmlTomadorServico.Append("</tc:Tomador>");

            return xmlTomadorServico.ToString();
        }
        /// <summary>
        /// Reads the lote number for the ABRASF 2.04 layout and then runs the 2.04 note-processing
        /// and signing steps on the same _loteAProcessar, which it returns.
        /// </summary>
        private LoteNFSe ProcessarGeracaoLoteIssNetVersao204()
        {
            string xmlns = @"http://www.abrasf.org.br/nfse.xsd";

            try
            {
                XDocument xmlEnvio = XDocument.Parse(this._xmlEnvio, LoadOptions.None);

                var elRoot = xmlEnvio.Root;
                // Unlike the ISS-Net layout above, here LoteRps and NumeroLote are both looked up
                // in the single ABRASF namespace.
                var elLoteRps = elRoot.Element(XName.Get("LoteRps", xmlns));

                if (elLoteRps != null)
                {
                    var elNumeroLote = elLoteRps.Element(XName.Get("NumeroLote", xmlns));
                    // When LoteRps or NumeroLote is missing, Sequencia keeps its current value;
                    // non-numeric text throws FormatException, which is wrapped below.
                    if (elNumeroLote != null)
                        _loteAProcessar.Sequencia = Convert.ToInt32(elNumeroLote.Value);
                }
            }
            catch (XmlException e)
            {
                // Malformed XML is rethrown with only the parser message, without the generic
                // prefix used below.
                throw new Exception(e.Message);
            }
            catch (Exception e)
            {
                // Any other failure, such as a lote number that does not convert, is reported with
                // this prefix.
                throw new Exception("Não foi possível gerar o lote: " + e.Message);
            }

            // Note processing runs only after Sequencia has been set, and signing runs after the
            // notes have been processed.
            ProcessarNotaIssNetVersao204();

            AssinarXmlLoteIssNetVersao204();

            return _loteAProcessar;
        }
    }
}
