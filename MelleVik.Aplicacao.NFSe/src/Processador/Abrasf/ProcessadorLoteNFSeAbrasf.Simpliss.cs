/*
 * Builds and processes NFS-e lot XML for two layouts. For WebISS it writes the Valores, Prestador
 * and Tomador groups as text fragments; for SimplIss it converts a standard lot whose elements are
 * in the xmlnsHost namespace. For SimplIss, ProcessarGeracaoLoteSimpliss reads the lot number from
 * _xmlEnvio, ProcessarNotaSimpliss turns each Rps into a NotaFiscalServico attached to
 * _loteAProcessar, and the unsigned text is stored as the lot's generated XML.
 * AssinarXmlLoteSimpliss signs each Rps and then the LoteRps, replacing that stored XML, and
 * ValidarSchemaSimpliss checks whatever XML is stored when it runs. The methods share _xmlEnvio,
 * _loteAProcessar, _emitente and _mensagemErro, and per-note errors travel through _mensagemErro
 * into the lot's status and message.
 */
using Microsoft.Win32;
using MelleVik.Aplicacao.NFSe.WSSimpliss;
using MelleVik.Aplicacao.NFSe.Schema;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.NFSe.Processador.Abrasf
{
    public partial class ProcessadorLoteNFSeAbrasf : IProcessadorLoteNFSe, IProcessadorWebIss, IProcessadorSimpliss
    {
        /// <summary>
        /// WebISS implementação
        /// </summary>
        private string MontarValoresWebIssV202(XElement elServico)
        {
            // Builds the WebISS Valores group as text from the host Valores element under the
            // given service element. That element must exist, since every lookup below is made on
            // it without a null check. ValorServicos is copied as text, while every other amount
            // is reparsed and written only when positive.
            XElement elValores = elServico.Element(XName.Get("Valores", xmlnsHost));

            StringBuilder xValores = new StringBuilder();

            xValores.AppendLine("<Valores>");
            // ValorServicos is always written, even empty when the host element is missing, and
            // its text passes through without reformatting.
            xValores.AppendLine("<ValorServicos>" + elValores.Element(XName.Get("ValorServicos", xmlnsHost))?.Value + "</ValorServicos>");

            decimal vValorDeducoes;
            // Host values like "12.50" are parsed with the invariant culture, whose decimal
            // separator is the dot. A missing element or unparsable text leaves the
            // value at zero.
            decimal.TryParse(elValores.Element(XName.Get("ValorDeducoes", xmlnsHost))?.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out vValorDeducoes);

            decimal vValorPIS;
            decimal.TryParse(elValores.Element(XName.Get("ValorPis", xmlnsHost))?.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out vValorPIS);

            decimal vValorCofins;
            decimal.TryParse(elValores.Element(XName.Get("ValorCofins", xmlnsHost))?.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out vValorCofins);

            decimal vValorINSS;
            decimal.TryParse(elValores.Element(XName.Get("ValorInss", xmlnsHost))?.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out vValorINSS);

            decimal vValorIR;
            decimal.TryParse(elValores.Element(XName.Get("ValorIr", xmlnsHost))?.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out vValorIR);

            decimal vValorCSLL;
            decimal.TryParse(elValores.Element(XName.Get("ValorCsll", xmlnsHost))?.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out vValorCSLL);

            decimal vValorIss;
            decimal.TryParse(elValores.Element(XName.Get("ValorIss", xmlnsHost))?.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out vValorIss);

            decimal vOutrasRetencoes;
            decimal.TryParse(elValores.Element(XName.Get("OutrasRetencoes", xmlnsHost))?.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out vOutrasRetencoes);

            decimal vDescontoIncondicionado;
            decimal.TryParse(elValores.Element(XName.Get("DescontoIncondicionado", xmlnsHost))?.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out vDescontoIncondicionado);

            decimal vDescontoCondicionado;
            decimal.TryParse(elValores.Element(XName.Get("DescontoCondicionado", xmlnsHost))?.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out vDescontoCondicionado);

            decimal vAliquota;
            decimal.TryParse(elValores.Element(XName.Get("Aliquota", xmlnsHost))?.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out vAliquota);

            // Each optional amount is emitted only when greater than zero, so zero, negative,
            // missing or unparsable values leave the element out. The "#0.00" invariant format
            // always gives two decimals with a dot: 3.5 becomes "3.50" and 0.456 becomes "0.46".
            // Output order follows these if blocks, so OutrasRetencoes precedes ValorIss here even
            // though ValorIss is parsed first.
            if (vValorDeducoes > decimal.Zero)
                xValores.AppendLine("<ValorDeducoes>" + vValorDeducoes.ToString("#0.00", System.Globalization.CultureInfo.InvariantCulture) + "</ValorDeducoes>");

            if (vValorPIS > decimal.Zero)
                xValores.AppendLine("<ValorPis>" + vValorPIS.ToString("#0.00", System.Globalization.CultureInfo.InvariantCulture) + "</ValorPis>");

            if (vValorCofins > decimal.Zero)
                xValores.AppendLine("<ValorCofins>" + vValorCofins.ToString("#0.00", System.Globalization.CultureInfo.InvariantCulture) + "</ValorCofins>");

            if (vValorINSS > decimal.Zero)
                xValores.AppendLine("<ValorInss>" + vValorINSS.ToString("#0.00", System.Globalization.CultureInfo.InvariantCulture) + "</ValorInss>");

            if (vValorIR > decimal.Zero)
                xValores.AppendLine("<ValorIr>" + vValorIR.ToString("#0.00", System.Globalization.CultureInfo.InvariantCulture) + "</ValorIr>");

            if (vValorCSLL > decimal.Zero)
                xValores.AppendLine("<ValorCsll>" + vValorCSLL.ToString("#0.00", System.Globalization.CultureInfo.InvariantCulture) + "</ValorCsll>");

            if (vOutrasRetencoes > decimal.Zero)
                xValores.AppendLine("<OutrasRetencoes>" + vOutrasRetencoes.ToString("#0.00", System.Globalization.CultureInfo.InvariantCulture) + "</OutrasRetencoes>");

            if (vValorIss > decimal.Zero)
                xValores.AppendLine("<ValorIss>" + vValorIss.ToString("#0.00", System.Globalization.CultureInfo.InvariantCulture) + "</ValorIss>");

            if (vDescontoIncondicionado > decimal.Zero)
                xValores.AppendLine("<DescontoIncondicionado>" + vDescontoIncondicionado.ToString("#0.00", System.Globalization.CultureInfo.InvariantCulture) + "</DescontoIncondicionado>");

            if (vDescontoCondicionado > decimal.Zero)
                xValores.AppendLine("<DescontoCondicionado>" + vDescontoCondicionado.ToString("#0.00", System.Globalization.CultureInfo.InvariantCulture) + "</DescontoCondicionado>");

            xValores.AppendLine("</Valores>");
            // The result is plain text with one element per line and no XML declaration or
            // namespace.
            return xValores.ToString();
        }

        /// <summary>
        /// Writes the WebISS Prestador group entirely from the _emitente field. The provider is
        /// always identified by Cnpj, never Cpf, together with its municipal registration. These
        /// values are inserted as they stand, without the character cleanup applied to the taker.
        /// </summary>
        private string MontarPrestadorWebIssV202(XElement elPrestador)
        {
            StringBuilder xPrestador = new StringBuilder();

            xPrestador.AppendLine("<Prestador>");
            xPrestador.AppendLine("<CpfCnpj>");
            xPrestador.AppendLine("<Cnpj>" + _emitente.CNPJ + "</Cnpj>");
            xPrestador.AppendLine("</CpfCnpj>");
            xPrestador.AppendLine("<InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</InscricaoMunicipal>");
            xPrestador.AppendLine("</Prestador>");

            return xPrestador.ToString();
        }

        /// <summary>
        /// Builds the WebISS Tomador group from the host taker element. IdentificacaoTomador, its
        /// CpfCnpj child and Endereco must be present, because they are dereferenced without
        /// checks; Contato is optional.
        /// </summary>
        private string MontarTomadorWebIssV202(XElement elTomador)
        {
            StringBuilder xTomador = new StringBuilder();
            XElement elIdentificacaoTomador = elTomador.Element(XName.Get("IdentificacaoTomador", xmlnsHost));
            XElement elCpfCnpj;
            elCpfCnpj = elIdentificacaoTomador.Element(XName.Get("CpfCnpj", xmlnsHost));

            string vInscricaoMunicipal = elIdentificacaoTomador.Element(XName.Get("InscricaoMunicipal", xmlnsHost))?.Value;
            string vCPF = elCpfCnpj.Element(XName.Get("Cpf", xmlnsHost))?.Value;
            string vCNPJ = elCpfCnpj.Element(XName.Get("Cnpj", xmlnsHost))?.Value;

            XElement elEndereco = elTomador.Element(XName.Get("Endereco", xmlnsHost));
            XElement elContato = elTomador.Element(XName.Get("Contato", xmlnsHost));

            xTomador.AppendLine("<Tomador>");
            xTomador.AppendLine("<IdentificacaoTomador>");
            xTomador.AppendLine("<CpfCnpj>");

            // Cpf wins when it has text; otherwise Cnpj is written, which yields an empty Cnpj
            // element when neither is present.
            if (!string.IsNullOrEmpty(vCPF))
                xTomador.AppendLine("<Cpf>" + vCPF + "</Cpf>");
            else
                xTomador.AppendLine("<Cnpj>" + vCNPJ + "</Cnpj>");

            xTomador.AppendLine("</CpfCnpj>");
            
            // The taker's municipal registration is optional and is omitted when missing or empty.
            if(!string.IsNullOrEmpty(vInscricaoMunicipal))
                xTomador.AppendLine("<InscricaoMunicipal>" + vInscricaoMunicipal + "</InscricaoMunicipal>");

            xTomador.AppendLine("</IdentificacaoTomador>");

            // Free-text name and address fields go through UtilNFSe.RetirarCaracteresEspeciais
            // before being written; number, city code, state and postal code are copied unchanged.
            string vRazaoSocial = UtilNFSe.RetirarCaracteresEspeciais(elTomador.Element(XName.Get("RazaoSocial", xmlnsHost))?.Value);
            string vEndereco = UtilNFSe.RetirarCaracteresEspeciais(elEndereco.Element(XName.Get("Endereco", xmlnsHost))?.Value);
            string vComplemento = UtilNFSe.RetirarCaracteresEspeciais(elEndereco.Element(XName.Get("Complemento", xmlnsHost))?.Value);
            string vBairro = UtilNFSe.RetirarCaracteresEspeciais(elEndereco.Element(XName.Get("Bairro", xmlnsHost))?.Value);
           
            xTomador.AppendLine("<RazaoSocial>" + vRazaoSocial + "</RazaoSocial>");
            xTomador.AppendLine("<Endereco>");
            xTomador.AppendLine("<Endereco>" + vEndereco + "</Endereco>");
            xTomador.AppendLine("<Numero>" + elEndereco.Element(XName.Get("Numero", xmlnsHost))?.Value + "</Numero>");

            // The presence test uses the raw Complemento text, while the value written is the
            // cleaned vComplemento.
            if (!string.IsNullOrEmpty(elEndereco.Element(XName.Get("Complemento", xmlnsHost))?.Value))
                xTomador.AppendLine("<Complemento>" + vComplemento + "</Complemento>");

            xTomador.AppendLine("<Bairro>" + vBairro + "</Bairro>");
            xTomador.AppendLine("<CodigoMunicipio>" + elEndereco.Element(XName.Get("CodigoMunicipio", xmlnsHost))?.Value + "</CodigoMunicipio>");
            xTomador.AppendLine("<Uf>" + elEndereco.Element(XName.Get("Uf", xmlnsHost))?.Value + "</Uf>");
            xTomador.AppendLine("<Cep>" + elEndereco.Element(XName.Get("Cep", xmlnsHost))?.Value + "</Cep>");
            xTomador.AppendLine("</Endereco>");

            // The Contato group appears only when the host has one. Inside it, Telefone and Email
            // are each written only when non-empty, so a Contato with no children can be emitted.
            if (elContato != null)
            {
                xTomador.AppendLine("<Contato>");
                if (!string.IsNullOrEmpty(elContato.Element(XName.Get("Telefone", xmlnsHost))?.Value))
                    xTomador.AppendLine("<Telefone>" + elContato.Element(XName.Get("Telefone", xmlnsHost))?.Value + "</Telefone>");
                if (!string.IsNullOrEmpty(elContato.Element(XName.Get("Email", xmlnsHost))?.Value))
                    xTomador.Append("<Email>" + elContato.Element(XName.Get("Email", xmlnsHost))?.Value + "</Email>");
                xTomador.AppendLine("</Contato>");
            }

            xTomador.AppendLine("</Tomador>");

            return xTomador.ToString();
        }

        private string ObterXmlWebIss(string xmlpadrao)
        {
            return string.Empty;
        }

        /// <summary>
        /// Public accessors that read and replace the EnviarLoteRpsEnvio member of the WSSimpliss
        /// type.
        /// </summary>
        public WSSimpliss.EnviarLoteRpsEnvio ObterLoteRpsEnvioSimpliss()
        {
            return EnviarLoteRpsEnvio;
        }
        
        public void SetarLoteRpsEnvioSimpliss(WSSimpliss.EnviarLoteRpsEnvio _envioLote)
        {
            this.EnviarLoteRpsEnvio = _envioLote;          
        }

        /// <summary>
        /// Converts a standard lot into SimplIss EnviarLoteRpsEnvio text holding only the first RPS
        /// of ListaRps. Each required group is looked up in turn, and a missing one raises an
        /// ApplicationException whose message carries the whole input XML. The service, provider
        /// and taker parts come from MontarServicosSimpliss, MontarPrestadorSimpliss and
        /// MontarTomadorSimpliss.
        /// </summary>
        private string ObterXmlSimplissDoXmlPadrao(string xmlPadrao)
        {
            try
            {
                //Namespace utilizado: Pode ser alterado caso a versão mude
                const string xmlYns = @"http://www.sistema.com.br/Nfse/arquivos/nfse_3.xsd";
                const string xmlnsxsi = @"http://www.w3.org/2001/XMLSchema-instance";
                const string xsd = @"http://www.w3.org/2001/XMLSchema";

                // Malformed input makes XDocument.Parse throw XmlException, which leaves through
                // the catch below with its type unchanged.
                XDocument xDocument = XDocument.Parse(xmlPadrao);

                //Elemento Raiz
                XElement xPadraoRoot = xDocument.Root;

                if (xPadraoRoot == null)
                    throw new ApplicationException("Elemento Raiz inexistente no envio lote: " + xmlPadrao);

                // Input lookups use xmlnsHost, so an input whose elements are in another namespace
                // fails at this first check.
                XElement xPadraoLoteRps = xPadraoRoot.Element(XName.Get("LoteRps", xmlnsHost));

                if (xPadraoLoteRps == null)
                    throw new ApplicationException("Não identificado grupo LoteRps. XML: " + xmlPadrao);

                XElement xPadraoListaRps = xPadraoLoteRps.Element(XName.Get("ListaRps", xmlnsHost));

                if (xPadraoListaRps == null)
                    throw new ApplicationException("Não foi possível determinar Lista de Rps: " + xmlPadrao);

                IEnumerable<XElement> xRPSconteudo = xPadraoListaRps.Elements();

                if (xRPSconteudo == null)
                    throw new ApplicationException("Não foi possível determinar Relação de Rps: " + xmlPadrao);

                // Only the first child of ListaRps is converted; later RPS are ignored and
                // QuantidadeRps is written as 1. That first child is a wrapper whose inner Rps
                // supplies IdentificacaoRps, DataEmissao and Status. TomadorServico, Prestador,
                // Servico, ConstrucaoCivil and the tax flags are read from the wrapper itself.
                XElement xPadraoRps = xRPSconteudo.ElementAt(0);

                if (xPadraoRps == null)
                    throw new ApplicationException("Não foi possível determinar o RPS para envio: " + xmlPadrao);

                XElement xPadroaRps = xPadraoRps.Element(XName.Get("Rps", xmlnsHost));

                if (xPadroaRps == null)
                    throw new ApplicationException("Não foi possível determinar o RPS: " + xmlPadrao);

                XElement xIdentificacaoRpsPadrao = xPadroaRps.Element(XName.Get("IdentificacaoRps", xmlnsHost));

                if (xIdentificacaoRpsPadrao == null)
                    throw new ApplicationException("Não foi possível identificar o RPS: " + xmlPadrao);

                XElement xTomadorServicoPadrao = xPadraoRps.Element(XName.Get("TomadorServico", xmlnsHost));

                if (xTomadorServicoPadrao == null)
                    throw new ApplicationException("Não foi possível determinar o Tomador: " + xmlPadrao);

                XElement xPrestadorPadrao = xPadraoRps.Element(XName.Get("Prestador", xmlnsHost));

                if (xPrestadorPadrao == null)
                    throw new ApplicationException("Não foi possível determinar o Prestador: " + xmlPadrao);

                XElement xServicoCompletoPadrao = xPadraoRps.Element(XName.Get("Servico", xmlnsHost));

                if (xServicoCompletoPadrao == null)
                    throw new ApplicationException("Não foi possível determinar dados do Servico: " + xmlPadrao);

                // SimplIss requires at least one child in Ixvinia_ItensServico, so an absent or
                // empty group stops the conversion.
                XElement xItensServicoPadrao = xServicoCompletoPadrao.Element(XName.Get("Ixvinia_ItensServico", xmlnsHost));

                if (xItensServicoPadrao == null)
                    throw new ApplicationException("Não encontrado Ixvinia_ItensServico e é obrigatório para o padrão SimplIss");

                if (!xItensServicoPadrao.HasElements)
                    throw new ApplicationException("Elemento Ixvinia_ItensServico não possui itens e o padrão SimplIss exige");

                // ConstrucaoCivil is optional and is only tested when the output is assembled.
                XElement xConstrucaoCivilPadrao = xPadraoRps.Element(XName.Get("ConstrucaoCivil", xmlnsHost));

                // A missing or unparsable NumeroLote or RegimeEspecialTributacao becomes 0 and is
                // still written; a lot number of "abc" yields id="0" and NumeroLote 0.
                int vNumeroLote;
                int.TryParse(xPadraoLoteRps.Element(XName.Get("NumeroLote", xmlnsHost))?.Value, out vNumeroLote);

                string vSerieRPS = xIdentificacaoRpsPadrao.Element(XName.Get("Serie", xmlnsHost))?.Value;
                
                int vRegimeESpecial;
                int.TryParse(xPadraoRps.Element(XName.Get("RegimeEspecialTributacao", xmlnsHost))?.Value, out vRegimeESpecial);

                StringBuilder xml = new StringBuilder();
                xml.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                // The root carries only the xsi and xsd prefixes. The default SimplIss namespace
                // is declared on LoteRps, so LoteRps and every unprefixed element below it are in
                // that namespace, while EnviarLoteRpsEnvio has none.
                xml.AppendLine("<EnviarLoteRpsEnvio xmlns:xsi=\"" + xmlnsxsi + "\" xmlns:xsd=\"" + xsd + "\">");
                // The LoteRps id attribute repeats the lot number, and the InfRps id below repeats
                // the RPS Numero.
                xml.AppendLine("<LoteRps id=\"" + vNumeroLote.ToString() + "\" xmlns=\"" + xmlYns + "\">");
                xml.AppendLine($"<NumeroLote>{vNumeroLote}</NumeroLote>");
                // The lot's CNPJ and municipal registration come from _emitente, not from the
                // input.
                xml.AppendLine("<Cnpj>" + _emitente.CNPJ + "</Cnpj>");
                xml.AppendLine("<InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</InscricaoMunicipal>");
                xml.AppendLine("<QuantidadeRps>1</QuantidadeRps>");
                xml.AppendLine("<ListaRps>");
                xml.AppendLine("<Rps>");
                xml.AppendLine("<InfRps id=\"" + xIdentificacaoRpsPadrao.Element(XName.Get("Numero", xmlnsHost))?.Value + "\">");
                xml.AppendLine("<IdentificacaoRps>");
                xml.AppendLine("<Numero>" + xIdentificacaoRpsPadrao.Element(XName.Get("Numero", xmlnsHost))?.Value + "</Numero>");
                xml.AppendLine("<Serie>" + vSerieRPS + "</Serie>");
                // Tipo is fixed at 1 whatever the input holds.
                xml.AppendLine($"<Tipo>1</Tipo>");
                xml.AppendLine("</IdentificacaoRps>");
                xml.AppendLine("<DataEmissao>" + xPadroaRps.Element(XName.Get("DataEmissao", xmlnsHost))?.Value + "</DataEmissao>");
                xml.AppendLine("<NaturezaOperacao>" + xPadraoRps.Element(XName.Get("NaturezaOperacao", xmlnsHost))?.Value + "</NaturezaOperacao>");
                xml.AppendLine($"<RegimeEspecialTributacao>{vRegimeESpecial}</RegimeEspecialTributacao>");
                xml.AppendLine("<OptanteSimplesNacional>" + xPadraoRps.Element(XName.Get("OptanteSimplesNacional", xmlnsHost))?.Value + "</OptanteSimplesNacional>");
                // The host IncentivoFiscal value is written under the SimplIss name
                // IncentivadorCultural.
                xml.AppendLine("<IncentivadorCultural>" + xPadraoRps.Element(XName.Get("IncentivoFiscal", xmlnsHost))?.Value + "</IncentivadorCultural>");
                xml.AppendLine("<Status>" + xPadroaRps.Element(XName.Get("Status", xmlnsHost))?.Value + "</Status>");

                // The order of these appends fixes the element order inside InfRps: services,
                // provider, taker, then the optional construction data.
                xml.Append(MontarServicosSimpliss(xServicoCompletoPadrao, xItensServicoPadrao));

                xml.Append(MontarPrestadorSimpliss());

                xml.Append(MontarTomadorSimpliss(xTomadorServicoPadrao));

                if (xConstrucaoCivilPadrao != null)
                {
                    string vCodObra = xConstrucaoCivilPadrao.Element(XName.Get("CodigoObra", xmlnsHost))?.Value;
                    string vArt = xConstrucaoCivilPadrao.Element(XName.Get("Art", xmlnsHost))?.Value;

                    // ConstrucaoCivil is emitted only when CodigoObra has text; Art is then
                    // written even if empty.
                    if (!string.IsNullOrEmpty(vCodObra))
                    {
                        xml.AppendLine("<ConstrucaoCivil>");
                        xml.AppendLine("<CodigoObra>" + vCodObra + "</CodigoObra>");
                        xml.AppendLine("<Art>" + vArt + "</Art>");
                        xml.AppendLine("</ConstrucaoCivil>");
                    }
                }

                xml.AppendLine("</InfRps>");
                xml.AppendLine("</Rps>");
                xml.AppendLine("</ListaRps>");
                xml.AppendLine("</LoteRps>");
                xml.AppendLine("</EnviarLoteRpsEnvio>");

                return xml.ToString();


            }
            catch (Exception ex)
            {                
                throw ex;
            }
        }

        #region SIMPLISS

        /// <summary>
        /// Sets the lot sequence from the SimplIss XML in _xmlEnvio, builds the lot's notes and
        /// stores the still unsigned XML as the lot's generated XML. LoteRps is searched first in
        /// the SimplIss namespace and then with no namespace, and whichever namespace matched is
        /// reused for NumeroLote.
        /// </summary>
        private LoteNFSe ProcessarGeracaoLoteSimpliss()
        {
            string xmlns = @"http://www.sistema.com.br/Nfse/arquivos/nfse_3.xsd";

            try
            {
                XDocument xDoc = XDocument.Parse(_xmlEnvio, LoadOptions.None);
                XElement xRoot = xDoc.Root;
                XElement xLoteRps = xRoot.Element(XName.Get("LoteRps", xmlns));
                // Fallback for input without the SimplIss default namespace; clearing xmlns makes
                // the NumeroLote lookup use the unqualified name.
                if (xLoteRps == null)
                {
                    xLoteRps = xRoot.Element(XName.Get("LoteRps"));
                    if (xLoteRps != null)
                        xmlns = string.Empty;
                }

                // When LoteRps is found neither way, Sequencia keeps its previous value; when it
                // is found, an unparsable NumeroLote sets Sequencia to 0.
                if (xLoteRps != null)
                {
                    int vNumeroLote;
                    int.TryParse(xLoteRps.Element(XName.Get("NumeroLote", xmlns))?.Value, out vNumeroLote);
                    _loteAProcessar.Sequencia = vNumeroLote;
                }
            }
            catch (XmlException vXmlExc)
            {
                // Malformed XML is rethrown as a plain Exception with only the parser's message,
                // while any other failure includes ex.ToString(), stack trace and all. The
                // ProcessarNotaSimpliss call below sits outside these handlers, so its exceptions
                // reach the caller unwrapped.
                throw new Exception(vXmlExc.Message);
            }
            catch (Exception ex)
            {
                throw new Exception("Não foi possível gerar Lote SimplIss: " + ex.ToString());
            }

            //Processando a nota
            ProcessarNotaSimpliss();

            //Setando o XML do Lote final para retorno
            _loteAProcessar.SetXmlLoteGerado(_xmlEnvio);

            // Returns the same _loteAProcessar instance, now holding Sequencia, the notes and the
            // generated XML.
            return _loteAProcessar;
        }

        /// <summary>
        /// Parses _xmlEnvio again and turns each Rps under LoteRps/ListaRps into a
        /// NotaFiscalServico added to _loteAProcessar. Per-note errors do not stop the loop: they
        /// mark the lot RetornoComErro and are appended to its MensagemErro.
        /// </summary>
        private void ProcessarNotaSimpliss()
        {
            const string xmlns = @"http://www.sistema.com.br/Nfse/arquivos/nfse_3.xsd";

            XDocument xRaiz = XDocument.Parse(_xmlEnvio, LoadOptions.None);

            XElement xInf;
            IList<XElement> lstItens = null;
            // strNs starts as the SimplIss namespace and becomes empty when LoteRps is found only
            // unqualified. It is passed to SetarDadosGeraisNotaSimpliss so the note fields are
            // read in the same namespace.
            string strNs = xmlns;
            try
            {
                XElement xRootDaNota = xRaiz.Root;
                XElement xLote = xRootDaNota.Element(XName.Get("LoteRps", xmlns));
                if (xLote == null)
                {
                    xLote = xRootDaNota.Element(XName.Get("LoteRps"));
                    if (xLote != null)
                        strNs = string.Empty;
                }

                if (xLote != null)
                {
                    XElement xListaRPS = xLote.Element(XName.Get("ListaRps", strNs));
                    // A missing ListaRps becomes the "not a valid xml" message through the
                    // NullReferenceException handler below.
                    if (xListaRPS == null) throw new NullReferenceException();
                    var lRPSs = xListaRPS.Elements(XName.Get("Rps", strNs));
                    // This exception is caught by the general handler, which rethrows a new
                    // Exception with the same message.
                    if (!lRPSs.Any())
                        throw new Exception("O arquivo informado não contém Notas Fiscais de Serviços");
                    lstItens = lRPSs.ToList();
                }
            }
            catch (NullReferenceException)
            {
                throw new Exception("Arquivo informado não é um xml válido");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }


            foreach (XElement XElementoinformado in lstItens)
            {
                NotaFiscalServico vNotaFiscalServico = new NotaFiscalServico()
                {
                    IdEmitente = this._emitente.Id
                };

                 // InfRps is taken as the first child node of each Rps, not by name, so whatever
                 // element comes first is treated as InfRps. A first node that is not an element
                 // gives null, and the exception below stops the whole loop.
                 xInf = XElementoinformado.FirstNode as XElement;

                if (xInf == null)
                    throw new Exception("A nota informada não contém informações na Tag InfRps");

                // Reset for each note so that the message appended to the lot below belongs to
                // this note only.
                this._mensagemErro = null;

                string vIdNotaSimpliss = string.Empty;
                try
                {
                    SetarDadosGeraisNotaSimpliss(xInf, vNotaFiscalServico, vIdNotaSimpliss, strNs);

                    // SetarDadosGeraisNotaSimpliss reports missing data by appending to
                    // _mensagemErro rather than throwing, so the text is checked here to flag the
                    // lot.
                    if (!string.IsNullOrEmpty(this._mensagemErro))
                        this._loteAProcessar.StatusLote = StatusLote.RetornoComErro;
                }
                catch (Exception ex)
                {
                    _loteAProcessar.StatusLote = StatusLote.RetornoComErro;
                    _mensagemErro = "Nota: " + vIdNotaSimpliss + " Mensagem: " + ex.Message;
                }

                try
                {
                    // If loading the Rps element into an XmlDocument raises XmlException, the note
                    // is not added and a lot message is recorded instead. Otherwise the note keeps
                    // the Rps element text as NotaXml and is linked to the lot in both directions.
                    XmlReader vXmlReader = XElementoinformado.CreateReader();
                    System.Xml.XmlDocument vXmlDocument = new System.Xml.XmlDocument();
                    vXmlDocument.Load(vXmlReader);
                    vNotaFiscalServico.NotaXml = XElementoinformado.ToString();
                    vNotaFiscalServico.Lote = this._loteAProcessar;
                    this._loteAProcessar.IncluirNotaFiscalServico(vNotaFiscalServico);
                    // Appending a null _mensagemErro leaves MensagemErro unchanged, so only notes
                    // with errors add text.
                    this._loteAProcessar.MensagemErro += this._mensagemErro;
                }
                catch (XmlException)
                {
                    this._loteAProcessar.MensagemErro += " erro ao incluir a Nota No " + vIdNotaSimpliss + " no lote";
                }
            }
        }

        /// <summary>
        /// Signs the SimplIss lot with _certificateX509. Each Rps under ListaRps is signed on its
        /// own through AssinadorXMLAbrasf, the signed Rps elements replace the original ListaRps,
        /// and the resulting document is signed again at the LoteRps level. The final text is
        /// stored as the lot's generated XML, while _xmlEnvio keeps the version with only the RPS
        /// signatures.
        /// </summary>
        private void AssinarXmlLoteSimpliss(string xmlns)
        {
            XDocument xDocEnvio = XDocument.Parse(_xmlEnvio, LoadOptions.None);
            XElement xRootEnvio = xDocEnvio.Root;
            XElement xLoteRps = xRootEnvio.Element(XName.Get("LoteRps", xmlns));
            // A fresh ListaRps collects the signed copies and replaces the original list after the
            // loop, so only Rps children survive in it.
            XElement xListaRPSAux = new XElement(XName.Get("ListaRps", xmlns));

            if (xLoteRps != null)
            {
                IEnumerable<XElement> xListaLoteEnvio = xLoteRps.Elements(XName.Get("ListaRps", xmlns));
                IEnumerable<XNode> xRpsEnvio = xListaLoteEnvio.Nodes();
                IEnumerable<XElement> xRPSPrincipaisEnvio = xListaLoteEnvio.Elements(XName.Get("Rps", xmlns));
                IEnumerable<XElement> xInfRPSPrincipaisEnvio = xRPSPrincipaisEnvio.Elements(XName.Get("InfRps", xmlns));

                // Iterates every child node of ListaRps as an XElement and matches names
                // case-insensitively on the local name only.
                foreach (XElement xLote in xRpsEnvio)
                {
                    if (xLote.Name.LocalName.Equals("Rps", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The Rps is serialized on its own and signed as text; the signed string
                        // is parsed back so its root element can be added to the new list.
                        AssinadorXMLAbrasf assinarXMLR = new AssinadorXMLAbrasf(_certificateX509, xLote.ToString());
                        string xmlRPSEnvio = assinarXMLR.AssinarRpsPublica("InfRps", "Rps");

                        XDocument xDocRPSEnvio = XDocument.Parse(xmlRPSEnvio, LoadOptions.None);
                        XElement xRootRPSEnvio = xDocRPSEnvio.Root;

                        xListaRPSAux.Add(xRootRPSEnvio);
                    }
                }

                // Swaps the unsigned list for the signed one in the parsed document. When LoteRps
                // is absent in the given namespace, the document stays as parsed.
                xLoteRps.Element(XName.Get("ListaRps", xmlns)).ReplaceWith(xListaRPSAux);
            }

            // XDocument.ToString() leaves out any XML declaration and reformats the markup. This
            // text, already holding the RPS signatures, is what gets handed to the lot-level
            // signer.
            _xmlEnvio = xDocEnvio.ToString();

            AssinadorXMLAbrasf assinarXMLL = new AssinadorXMLAbrasf(_certificateX509, _xmlEnvio);
            string xmlLote = assinarXMLL.AssinarRpsPublica("LoteRps", "EnviarLoteRpsEnvio");

            // The lot-signed text replaces whatever generated XML the lot held, such as the
            // unsigned text stored by ProcessarGeracaoLoteSimpliss.
            _loteAProcessar.SetXmlLoteGerado(xmlLote);
        }

        /// <summary>
        /// Validates the lot's current XmlLoteGerado against the SimplIss schemas from
        /// SchemasAbrasf and stores the validator's result in MensagemPreValidacao. It therefore
        /// checks signed or unsigned XML depending on whether AssinarXmlLoteSimpliss ran first.
        /// </summary>
        private void ValidarSchemaSimpliss()
        {
            try
            {
                Dictionary<Stream, string> Schemas = SchemasAbrasf.ObterSchemasSimpliss();
                ValidadorSchema ValidadorDeSchema = new ValidadorSchema(Schemas) { ArquivoXML = _loteAProcessar.XmlLoteGerado };
                _loteAProcessar.MensagemPreValidacao = ValidadorDeSchema.ValidarSimpliss();
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        /// <summary>
        /// Copies the RPS number and series from IdentificacaoRps into the note, reading names in
        /// the namespace the caller found. Numero is kept only when it parses to a positive int, so
        /// "15" sets NumeroRps to 15 while "0", "abc" or a missing element leave it as it was.
        /// Serie is always assigned and is null when absent. A missing IdentificacaoRps is reported
        /// by appending to _mensagemErro, not by throwing.
        /// </summary>
        private void SetarDadosGeraisNotaSimpliss(XElement InfRps, NotaFiscalServico notaAProcessar, string idNota, string xmlns)
        {
            XElement X_IdentificacaoRps = InfRps.Element(XName.Get("IdentificacaoRps", xmlns));

            if (X_IdentificacaoRps != null)
            {
                int vNumero;
                int.TryParse(X_IdentificacaoRps.Element(XName.Get("Numero", xmlns))?.Value, out vNumero);
                string vSerie = X_IdentificacaoRps.Element(XName.Get("Serie", xmlns))?.Value;

                if (vNumero > 0)
                {
                    notaAProcessar.NumeroRps = vNumero;
                    idNota = vNumero.ToString();
                }

                notaAProcessar.Serie = vSerie;
            }
            else
                this._mensagemErro += "Elemento IdentificacaoRps não existe";
        }

        #endregion SIMPLISS
    }
}
