/*
 * Two static builders turn elements read from an input document in the class's xmlnsHost namespace
 * into XML text fragments: MontarXmlValores builds the service-values and taxes block, and
 * MontarXmlIbsCbs builds the IBS/CBS block. Each builds its output in a StringBuilder of
 * unprefixed tags and returns it as a string. Numbers are parsed only to decide whether an
 * optional group is written or to pick a code; the text written is the source element's value,
 * copied as it is. The methods share no state besides xmlnsHost and need no particular call order.
 */
using MelleVik.Modelo;
using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace MelleVik.Aplicacao.NFSe.Processador.Abrasf
{
    public partial class ProcessadorLoteNFSeAbrasf : IProcessadorLoteNFSe, IProcessadorWebIss, IProcessadorSimpliss
    {
        /// <summary>
        /// Reads amounts from elValores and ISSQN flags from elServico, then writes valores in a
        /// fixed order: service amount, optional discounts, optional deductions, and the municipal,
        /// federal and total tax groups. opSimplesNac picks the totTrib form, and flagEnviarAliqIss
        /// controls whether pAliq is written.
        /// </summary>
        internal static string MontarXmlValores(XElement elValores, XElement elServico, int opSimplesNac, bool flagEnviarAliqIss)
        {
            XElement elDescontoIncondicionado = elValores.Element(XName.Get("DescontoIncondicionado", xmlnsHost));
            XElement elDescontoCondicionado = elValores.Element(XName.Get("DescontoCondicionado", xmlnsHost));
            XElement elValorDeducoes = elValores.Element(XName.Get("ValorDeducoes", xmlnsHost));
            // Ixvinia_TotTrib is optional at this point, so its two children stay null when it is
            // absent.
            XElement elTotTrib = elValores.Element(XName.Get("Ixvinia_TotTrib", xmlnsHost));
            XElement elVTotTrib = null;
            XElement elPTotTrib = null;

            if (elTotTrib != null)
            {
                elVTotTrib = elTotTrib.Element(XName.Get("Ixvinia_vTotTrib", xmlnsHost));
                elPTotTrib = elTotTrib.Element(XName.Get("Ixvinia_pTotTrib", xmlnsHost));
            }

            // A failed TryParse leaves its out value at 0. A missing or non-numeric element
            // therefore behaves like zero here and in every parse below.
            Int32.TryParse(elValores.Element(XName.Get("Ixvinia_PisCofinsRet", xmlnsHost))?.Value, out int flagPisCofinsRet);

            // The dot becomes a comma before parsing with the current culture. Under a culture
            // whose decimal separator is the comma, a source value "2.5" becomes "2,5" and parses
            // as 2.5.
            decimal.TryParse(elValores.Element(XName.Get("Aliquota", xmlnsHost))?.Value.Replace('.', ','), out decimal Aliquota);

            decimal.TryParse(elValores.Element(XName.Get("Ixvinia_BasePisCofins_Escriturado", xmlnsHost))?.Value.Replace('.', ','), out decimal vBC_PisCofinsEscriturado);

            decimal.TryParse(elValores.Element(XName.Get("Ixvinia_AliqPis", xmlnsHost))?.Value.Replace('.', ','), out decimal pAliqPis);
            decimal.TryParse(elValores.Element(XName.Get("Ixvinia_AliqPis_Escriturado", xmlnsHost))?.Value.Replace('.', ','), out decimal pAliqPis_Escriturado);
            decimal.TryParse(elValores.Element(XName.Get("ValorPis", xmlnsHost))?.Value.Replace('.', ','), out decimal vPis);
            decimal.TryParse(elValores.Element(XName.Get("Ixvinia_ValorPis_Escriturado", xmlnsHost))?.Value.Replace('.', ','), out decimal vPis_Escriturado);


            decimal.TryParse(elValores.Element(XName.Get("Ixvinia_AliqCofins", xmlnsHost))?.Value.Replace('.', ','), out decimal pAliqCofins);
            decimal.TryParse(elValores.Element(XName.Get("Ixvinia_AliqCofins_Escriturado", xmlnsHost))?.Value.Replace('.', ','), out decimal pAliqCofins_Escriturado);
            decimal.TryParse(elValores.Element(XName.Get("ValorCofins", xmlnsHost))?.Value.Replace('.', ','), out decimal vCofins);
            decimal.TryParse(elValores.Element(XName.Get("Ixvinia_ValorCofins_Escriturado", xmlnsHost))?.Value.Replace('.', ','), out decimal vCofins_Escriturado);

            decimal.TryParse(elValores.Element(XName.Get("ValorInss", xmlnsHost))?.Value.Replace('.', ','), out decimal vRetCP);
            decimal.TryParse(elValores.Element(XName.Get("ValorIr", xmlnsHost))?.Value.Replace('.', ','), out decimal vRetIRRF);
            decimal.TryParse(elValores.Element(XName.Get("ValorCsll", xmlnsHost))?.Value.Replace('.', ','), out decimal vRetCSLL);

            decimal.TryParse(elDescontoIncondicionado?.Value.Replace('.', ','), out decimal vDescIncond);
            decimal.TryParse(elDescontoCondicionado?.Value.Replace('.', ','), out decimal vDescCond);
            decimal.TryParse(elValorDeducoes?.Value.Replace('.', ','), out decimal vDR);

            // These three flags come from the service element, not from the values element.
            Int32.TryParse(elServico.Element(XName.Get("Ixvinia_TpTribISSQN", xmlnsHost))?.Value, out int tpTribISSQN);

            Int32.TryParse(elServico.Element(XName.Get("Ixvinia_TpImunidade", xmlnsHost))?.Value, out int flagImunidade);
            Int32.TryParse(elServico.Element(XName.Get("IssRetido", xmlnsHost))?.Value, out int flagISSQN);

            StringBuilder sb = new StringBuilder();

            sb.AppendLine("<valores>");

            sb.AppendLine("<vServPrest>");
            // vServ is always written, even when ValorServicos is missing, in which case the tag
            // is empty.
            sb.AppendLine("<vServ>" + elValores.Element(XName.Get("ValorServicos", xmlnsHost))?.Value + "</vServ>");
            sb.AppendLine("</vServPrest>");

            // The group is written when either discount is positive, and inside it only the
            // positive ones appear. For example, DescontoIncondicionado "10.00" with no
            // conditional discount gives a group holding only vDescIncond with the text "10.00".
            if (!(vDescIncond <= 0) || vDescCond > 0)
            {
                sb.AppendLine("<vDescCondIncond>");
                if (vDescIncond > 0) sb.AppendLine("<vDescIncond>" + elDescontoIncondicionado?.Value + "</vDescIncond>");
                if (vDescCond > 0) sb.AppendLine("<vDescCond>" + elDescontoCondicionado?.Value + "</vDescCond>");
                sb.AppendLine("</vDescCondIncond>");
            }

            // Zero, negative or unparsable deductions leave out the whole vDedRed group.
            if (vDR > 0)
            {
                sb.AppendLine("<vDedRed>");
                sb.AppendLine("<vDR>" + elValorDeducoes?.Value + "</vDR>");
                sb.AppendLine("</vDedRed>");
            }

            sb.AppendLine("<trib>");

            // InfTribMunicipal
            sb.AppendLine("<tribMun>");
            // Always written; a missing or non-numeric Ixvinia_TpTribISSQN gives 0.
            sb.AppendLine(string.Format("<tribISSQN>{0}</tribISSQN>", tpTribISSQN));
            // tpImunidade appears only for ISSQN type 2, and a missing Ixvinia_TpImunidade writes
            // 0.
            if (tpTribISSQN == 2) // Imunidade
                sb.AppendLine(string.Format("<tpImunidade>{0}</tpImunidade>", flagImunidade));
            // InfTribMunicipal -> ISSRetido
            if (flagISSQN == 2)
                sb.AppendLine("<tpRetISSQN>1</tpRetISSQN>");
            else
                sb.AppendLine("<tpRetISSQN>2</tpRetISSQN>");

            // Only the ISS rate is re-formatted instead of copied: two decimals with a dot, so a
            // parsed 2.5 is written as 2.50, and a missing rate as 0.00.
            if (flagEnviarAliqIss == true)
            {
                sb.AppendLine("<pAliq>" + Aliquota.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "</pAliq>");
            }

            sb.AppendLine("</tribMun>");

            // InfTribFederal
            sb.AppendLine("<tribFed>");

            // InfTribFederal -> piscofins
            sb.AppendLine("<piscofins>");

            // No null check here, so Ixvinia_CSTPisCofins must be present or this throws
            // NullReferenceException.
            sb.AppendLine("<CST>" + elValores.Element(XName.Get("Ixvinia_CSTPisCofins", xmlnsHost)).Value + "</CST>");

            // The escriturado base switches on all five PIS/COFINS detail fields together. Each
            // field is copied as text and is left empty if its element is missing. When the base
            // is zero or absent, piscofins carries only CST and tpRetPisCofins.
            if (vBC_PisCofinsEscriturado > 0)
            {
                sb.AppendLine("<vBCPisCofins>" + elValores.Element(XName.Get("Ixvinia_BasePisCofins_Escriturado", xmlnsHost))?.Value + "</vBCPisCofins>");
                sb.AppendLine("<pAliqPis>" + elValores.Element(XName.Get("Ixvinia_AliqPis_Escriturado", xmlnsHost))?.Value + "</pAliqPis>");
                sb.AppendLine("<pAliqCofins>" + elValores.Element(XName.Get("Ixvinia_AliqCofins_Escriturado", xmlnsHost))?.Value + "</pAliqCofins>");
                sb.AppendLine("<vPis>" + elValores.Element(XName.Get("Ixvinia_ValorPis_Escriturado", xmlnsHost))?.Value + "</vPis>");
                sb.AppendLine("<vCofins>" + elValores.Element(XName.Get("Ixvinia_ValorCofins_Escriturado", xmlnsHost))?.Value + "</vCofins>");
            }

            // Always written; a missing Ixvinia_PisCofinsRet gives 0.
            sb.AppendLine(string.Format("<tpRetPisCofins>{0}</tpRetPisCofins>", flagPisCofinsRet));

            sb.AppendLine("</piscofins>");

            // Each federal withholding is written only when its parsed amount is positive, and it
            // copies the same source element that was parsed.
            if (vRetCP > 0)
                sb.AppendLine("<vRetCP>" + elValores.Element(XName.Get("ValorInss", xmlnsHost))?.Value + "</vRetCP>");

            if (vRetIRRF > 0)
                sb.AppendLine("<vRetIRRF>" + elValores.Element(XName.Get("ValorIr", xmlnsHost))?.Value + "</vRetIRRF>");

            if (vRetCSLL > 0)
                sb.AppendLine("<vRetCSLL>" + elValores.Element(XName.Get("ValorCsll", xmlnsHost))?.Value + "</vRetCSLL>");

            sb.AppendLine("</tribFed>");

            sb.AppendLine("<totTrib>");

            // Simples Nacional (1) sends a fixed 0.00 percentage. Any other value reads
            // elVTotTrib, which is set only when Ixvinia_TotTrib and Ixvinia_vTotTrib exist; if
            // either is missing, this throws NullReferenceException.
            if (opSimplesNac == 1)
            {
                sb.AppendLine("<pTotTribSN>0.00</pTotTribSN>");
            }
            else
            {
                // The three tax totals are copied from the children of Ixvinia_vTotTrib, and a
                // missing child writes an empty element.
                sb.AppendLine("<vTotTrib>");
                sb.AppendLine("<vTotTribFed>" + elVTotTrib.Element(XName.Get("Ixvinia_vTotTribFed", xmlnsHost))?.Value + "</vTotTribFed>");
                sb.AppendLine("<vTotTribEst>" + elVTotTrib.Element(XName.Get("Ixvinia_vTotTribEst", xmlnsHost))?.Value + "</vTotTribEst>");
                sb.AppendLine("<vTotTribMun>" + elVTotTrib.Element(XName.Get("Ixvinia_vTotTribMun", xmlnsHost))?.Value + "</vTotTribMun>");
                sb.AppendLine("</vTotTrib>");
            }

            sb.AppendLine("</totTrib>");
            sb.AppendLine("</trib>");
            // The closing tag is written without a trailing newline, unlike the lines before it.
            sb.Append("</valores>");

            return sb.ToString();
        }

        /// <summary>
        /// Expects elIbsCbs to contain the path valores/trib/gIBSCBS. Each step is read without a
        /// null check, so a missing step throws NullReferenceException. gTribRegular and gDif are
        /// optional and are only null-checked before use.
        /// </summary>
        internal static string MontarXmlIbsCbs(XElement elIbsCbs)
        {
            XElement elValores = elIbsCbs.Element(XName.Get("valores", xmlnsHost));
            XElement elTrib = elValores.Element(XName.Get("trib", xmlnsHost));
            XElement gIBSCBS = elTrib.Element(XName.Get("gIBSCBS", xmlnsHost));
            XElement gTribRegular = gIBSCBS.Element(XName.Get("gTribRegular", xmlnsHost));
            XElement gDif = gIBSCBS.Element(XName.Get("gDif", xmlnsHost));

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<IBSCBS>");
            // finNFSe, indFinal and cIndOp are always written, and a missing source element gives
            // an empty tag.
            sb.AppendLine("<finNFSe>" + elIbsCbs.Element(XName.Get("finNFSe", xmlnsHost))?.Value + "</finNFSe>");
            sb.AppendLine("<indFinal>" + elIbsCbs.Element(XName.Get("indFinal", xmlnsHost))?.Value + "</indFinal>");
            sb.AppendLine("<cIndOp>" + elIbsCbs.Element(XName.Get("cIndOp", xmlnsHost))?.Value + "</cIndOp>");

            // tpOper and gRefNFSe are written only when the source element exists and has
            // non-empty text.
            if (!string.IsNullOrEmpty(elIbsCbs.Element(XName.Get("tpOper", xmlnsHost))?.Value))
                sb.AppendLine("<tpOper>" + elIbsCbs.Element(XName.Get("tpOper", xmlnsHost))?.Value + "</tpOper>");

            if (!string.IsNullOrEmpty(elIbsCbs.Element(XName.Get("gRefNFSe", xmlnsHost))?.Value))
                sb.AppendLine("<gRefNFSe>" + elIbsCbs.Element(XName.Get("gRefNFSe", xmlnsHost))?.Value + "</gRefNFSe>");

            // tpEnteGov is written only when it is present, non-empty and not the text "0", so "0"
            // is treated the same as absent.
            if (!string.IsNullOrEmpty(elIbsCbs.Element(XName.Get("tpEnteGov", xmlnsHost))?.Value))
            {
                string tpEnteGov = elIbsCbs.Element(XName.Get("tpEnteGov", xmlnsHost))?.Value;
                if (tpEnteGov != "0")
                    sb.AppendLine("<tpEnteGov>" + elIbsCbs.Element(XName.Get("tpEnteGov", xmlnsHost))?.Value + "</tpEnteGov>");
            }

            // Always written, like the first three header fields.
            sb.AppendLine("<indDest>" + elIbsCbs.Element(XName.Get("indDest", xmlnsHost))?.Value + "</indDest>");

            sb.AppendLine("<valores>");
            {
                sb.AppendLine("<trib>");
                {
                    sb.AppendLine("<gIBSCBS>");
                    {
                        sb.AppendLine("<CST>" + gIBSCBS.Element(XName.Get("CST", xmlnsHost))?.Value + "</CST>");
                        sb.AppendLine("<cClassTrib>" + gIBSCBS.Element(XName.Get("cClassTrib", xmlnsHost))?.Value + "</cClassTrib>");
                    
                        // cCredPres is optional. It is written only when the element exists with
                        // non-empty text.
                        if (gIBSCBS.Element(XName.Get("cCredPres", xmlnsHost)) != null && !string.IsNullOrEmpty(gIBSCBS.Element(XName.Get("cCredPres", xmlnsHost))?.Value))
                            sb.AppendLine("<cCredPres>" + gIBSCBS.Element(XName.Get("cCredPres", xmlnsHost))?.Value + "</cCredPres>");
                        
                        // An empty gTribRegular is dropped. The group is written only if CSTReg or
                        // cClassTribReg has text, and only the fields with text go inside it.
                        if (gTribRegular != null)
                        {
                            string cstReg = gTribRegular.Element(XName.Get("CSTReg", xmlnsHost))?.Value;
                            string cClassTribReg = gTribRegular.Element(XName.Get("cClassTribReg", xmlnsHost))?.Value;
                            if (!string.IsNullOrEmpty(cstReg) || !string.IsNullOrEmpty(cClassTribReg))
                            {
                                sb.AppendLine("<gTribRegular>");
                                if (!string.IsNullOrEmpty(cstReg))
                                    sb.AppendLine("<CSTReg>" + cstReg + "</CSTReg>");
                                if (!string.IsNullOrEmpty(cClassTribReg))
                                    sb.AppendLine("<cClassTribReg>" + cClassTribReg + "</cClassTribReg>");
                                sb.AppendLine("</gTribRegular>");
                            }
                        }

                        if (gDif != null)
                        {
                            XElement xPdifUF = gDif.Element(XName.Get("pDifUF", xmlnsHost));
                            XElement xPdifMun = gDif.Element(XName.Get("pDifMun", xmlnsHost));
                            XElement xPdifCBS = gDif.Element(XName.Get("pDifCBS", xmlnsHost));

                            // Percentages start at 0, so a missing or unparsable pDif element
                            // counts as zero below.
                            decimal pDifUF = 0; decimal pDifMun = 0; decimal pDifCBS = 0;
                            if (xPdifUF != null)
                                decimal.TryParse(xPdifUF?.Value.Replace('.', ','), out pDifUF);
                            if (xPdifMun != null)
                                decimal.TryParse(xPdifMun?.Value.Replace('.', ','), out pDifMun);
                            if (xPdifCBS != null)
                                decimal.TryParse(xPdifCBS?.Value.Replace('.', ','), out pDifCBS);

                            // gDif is written only when at least one percentage is positive, and
                            // only the positive ones go inside it. For example, pDifUF "10.00",
                            // pDifMun "0" and no pDifCBS give a gDif holding only pDifUF with the
                            // text "10.00".
                            if ((pDifUF > 0 || pDifMun > 0) || pDifCBS > 0)
                            {
                                sb.Append("<gDif>");
                                if (pDifUF > 0) sb.AppendLine("<pDifUF>" + xPdifUF?.Value + "</pDifUF>");
                                if (pDifMun > 0) sb.AppendLine("<pDifMun>" + xPdifMun?.Value + "</pDifMun>");
                                if (pDifCBS > 0) sb.AppendLine("<pDifCBS>" + xPdifCBS?.Value + "</pDifCBS>");
                                sb.Append("</gDif>");
                            }
                        }
                    }
                    sb.AppendLine("</gIBSCBS>");
                }
                sb.AppendLine("</trib>");
            }
            sb.AppendLine("</valores>");

            // As in MontarXmlValores, the fragment ends without a trailing newline.
            sb.Append("</IBSCBS>");

            return sb.ToString();
        }
    }
}
