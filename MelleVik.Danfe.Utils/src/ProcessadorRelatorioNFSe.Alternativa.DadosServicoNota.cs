/*
 * Fills the tables of the typed dataset dsNFSeDanfe from service-invoice XML so the NFSe report
 * can print them. ObterElementoNfse finds the Nfse element. GerarDadosNFSe then walks that element
 * and adds identification, provider, taker and cancellation rows once per page, moving to the next
 * note id for each extra page. The methods taking DadosServicoNota build the service, values and
 * item rows. Items come either from the free-text discriminacao or from the detailed Ixvinia item
 * and billing elements. The shared tipoPagina field decides whether GerarDadosServico prints real
 * amounts or the asterisk text, so it must be set before that call.
 */
using MelleVik.Modelo;
using MelleVik.Modelo.Entidades;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace MelleVik.Danfe.Utils
{
    public partial class ProcessadorRelatorioNFSe : IDisposable
    {
        /// <summary>
        /// Carries one note's service data to GerarDadosServico, GerarDadosItensDiscriminacao,
        /// GerarDadosItensDetalhados and GerarDadosPreVisualizacao. The fields are public and
        /// mutable, and GerarDadosItensDiscriminacao overwrites discriminacao in place.
        /// </summary>
        internal sealed class DadosServicoNota
        {
            /// <summary>
            /// Service element read with the xmlnsHost namespace. GerarDadosServico needs it to
            /// contain a Valores child, because that child is used without a null check.
            /// </summary>
            public XElement elServico;
            /// <summary>
            /// Free text whose lines are separated by real line breaks or by the two-character
            /// sequence backslash-n. GerarDadosItensDiscriminacao needs it to be non-null.
            /// </summary>
            public string discriminacao;
            /// <summary>
            /// Written as text into the IdNotaFiscal and IdServico columns of the Servico and
            /// Valores rows, and into the NfseCancelamento row.
            /// </summary>
            public ushort IdNotaFiscal;
            public XElement elIxviniaItens;
            /// <summary>
            /// Optional billing element whose Ixvinia_Duplicata children become item rows. Null
            /// means no duplicata rows are added.
            /// </summary>
            public XElement elIxviniaCobranca;
            /// <summary>
            /// Optional extra text that is appended as text-only item rows. Null or empty adds
            /// nothing.
            /// </summary>
            public string dadosAdicionais;
        }

        /// <summary>
        /// Per-page state for GerarDadosNFSe and the header methods it calls. IdNotaFiscal goes up
        /// by one for each extra page, so after the call it holds the id of the last page.
        /// </summary>
        internal sealed class DadosPaginaNota
        {
            /// <summary>
            /// Key written into every header row. It is a ushort and is widened to int when stored
            /// in ListaIdNotaFiscal.
            /// </summary>
            public ushort IdNotaFiscal;
        }

        /// <summary>
        /// Adds one Servico row and one Valores row, both with IdNotaFiscal and IdServico set to
        /// obj.IdNotaFiscal. Code fields go through TratarCampo as integers and descriptions as
        /// text. CodigoMunicipio is filled from the incidence municipality name element, not from a
        /// numeric code.
        /// </summary>
        private void GerarDadosServico(ref ProcessadorRelatorioNFSe.DadosServicoNota obj)
        {
            DsDanfeNFSe.ServicoRow servicoRow = dsNFSeDanfe.Servico.NewServicoRow();
            // Valores is read once here and reused for the summary description and for every
            // amount below.
            XElement valoresElement = obj.elServico.Element(XName.Get("Valores", xmlnsHost));
            servicoRow.IdNotaFiscal = obj.IdNotaFiscal.ToString();
            servicoRow.IdServico = obj.IdNotaFiscal.ToString();
            servicoRow.ItemListaServico = TratarCampo(obj.elServico.Element(XName.Get("ItemListaServico", xmlnsHost)), TipoCampo.NumeroInteiro);
            servicoRow.DescricaoTributacao = TratarCampo(valoresElement.Element(XName.Get("Ixvinia_DescricaoResumida", xmlnsHost)), TipoCampo.Texto);
            servicoRow.CodCnae = TratarCampo(obj.elServico.Element(XName.Get("CodigoCnae", xmlnsHost)), TipoCampo.NumeroInteiro);
            servicoRow.CodigoTributacaoMunicipio = TratarCampo(obj.elServico.Element(XName.Get("CodigoTributacaoMunicipio", xmlnsHost)), TipoCampo.NumeroInteiro);
            servicoRow.CodigoMunicipio = TratarCampo(obj.elServico.Element(XName.Get("Ixvinia_NomeMunicipioIncidencia", xmlnsHost)), TipoCampo.Texto);
            dsNFSeDanfe.Servico.AddServicoRow(servicoRow);
            DsDanfeNFSe.ValoresRow valoresRow1 = dsNFSeDanfe.Valores.NewValoresRow();
            valoresRow1.IdNotaFiscal = obj.IdNotaFiscal.ToString();
            valoresRow1.IdServico = obj.IdNotaFiscal.ToString();
            // IssRetido is copied on every page type; only the amounts below depend on tipoPagina.
            valoresRow1.IssRetido = TratarCampo(obj.elServico.Element(XName.Get("IssRetido", xmlnsHost)), TipoCampo.NumeroInteiro);
            // Pages marked Ultima show textoAsterisco in every amount column instead of values.
            if (tipoPagina == ProcessadorRelatorioNFSe.TipoPagina.Ultima)
            {
                valoresRow1.ValorPis = textoAsterisco;
                valoresRow1.ValorCofins = textoAsterisco;
                valoresRow1.ValorCsll = textoAsterisco;
                valoresRow1.ValorInss = textoAsterisco;
                valoresRow1.ValorDeducoes = textoAsterisco;
                valoresRow1.ValorIr = textoAsterisco;
                valoresRow1.ValorIssRetido = textoAsterisco;
                valoresRow1.ValorLiquidoNfse = textoAsterisco;
                valoresRow1.ValorIss = textoAsterisco;
                valoresRow1.ValorPis = textoAsterisco;
                valoresRow1.ValorServicos = textoAsterisco;
                valoresRow1.DescontoCondicionado = textoAsterisco;
                valoresRow1.DescontoIncondicionado = textoAsterisco;
                valoresRow1.BaseCalculo = textoAsterisco;
                valoresRow1.Aliquota = textoAsterisco;
                valoresRow1.OutrasRetencoes = textoAsterisco;
            }
            else
            {
                // Each amount is read as NumeroValor text. The three Ixvinia_ amounts come from
                // the service element itself, not from Valores.
                string strAliq = TratarCampo(valoresElement.Element(XName.Get("Aliquota", xmlnsHost)), TipoCampo.NumeroValor);
                string strVs = TratarCampo(valoresElement.Element(XName.Get("ValorServicos", xmlnsHost)), TipoCampo.NumeroValor);
                string strVd = TratarCampo(valoresElement.Element(XName.Get("ValorDeducoes", xmlnsHost)), TipoCampo.NumeroValor);
                string strVp = TratarCampo(valoresElement.Element(XName.Get("ValorPis", xmlnsHost)), TipoCampo.NumeroValor);
                string strVofins = TratarCampo(valoresElement.Element(XName.Get("ValorCofins", xmlnsHost)), TipoCampo.NumeroValor);
                string strVinss = TratarCampo(valoresElement.Element(XName.Get("ValorInss", xmlnsHost)), TipoCampo.NumeroValor);
                string strVir = TratarCampo(valoresElement.Element(XName.Get("ValorIr", xmlnsHost)), TipoCampo.NumeroValor);
                string strVcsll = TratarCampo(valoresElement.Element(XName.Get("ValorCsll", xmlnsHost)), TipoCampo.NumeroValor);
                string strOr = TratarCampo(valoresElement.Element(XName.Get("OutrasRetencoes", xmlnsHost)), TipoCampo.NumeroValor);
                string strVtt = TratarCampo(valoresElement.Element(XName.Get("ValTotTributos", xmlnsHost)), TipoCampo.NumeroValor);
                string strVi = TratarCampo(valoresElement.Element(XName.Get("ValorIss", xmlnsHost)), TipoCampo.NumeroValor);
                string strDi = TratarCampo(valoresElement.Element(XName.Get("DescontoIncondicionado", xmlnsHost)), TipoCampo.NumeroValor);
                string strDc = TratarCampo(valoresElement.Element(XName.Get("DescontoCondicionado", xmlnsHost)), TipoCampo.NumeroValor);
                string strVln = TratarCampo(obj.elServico.Element(XName.Get("Ixvinia_ValorLiquidoNfse", xmlnsHost)), TipoCampo.NumeroValor);
                string strBc = TratarCampo(obj.elServico.Element(XName.Get("Ixvinia_BaseCalculo", xmlnsHost)), TipoCampo.NumeroValor);
                string strVir2 = TratarCampo(obj.elServico.Element(XName.Get("Ixvinia_ValorIssRetido", xmlnsHost)), TipoCampo.NumeroValor);
                decimal result1;
                // Every '.' becomes ',' before parsing with the current culture, so "1500.50" is
                // parsed as "1500,50". When TryParse fails, the out value is 0, so a missing or
                // unreadable amount shows as zero instead of raising an error.
                decimal.TryParse(strAliq.Replace('.', ','), out result1);
                decimal result2;
                decimal.TryParse(strVs.Replace('.', ','), out result2);
                decimal result3;
                decimal.TryParse(strVd.Replace('.', ','), out result3);
                decimal result4;
                decimal.TryParse(strVp.Replace('.', ','), out result4);
                decimal result5;
                decimal.TryParse(strVofins.Replace('.', ','), out result5);
                decimal result6;
                decimal.TryParse(strVinss.Replace('.', ','), out result6);
                decimal result7;
                decimal.TryParse(strVir.Replace('.', ','), out result7);
                decimal result8;
                decimal.TryParse(strVcsll.Replace('.', ','), out result8);
                decimal result9;
                decimal.TryParse(strOr.Replace('.', ','), out result9);
                decimal result10;
                decimal.TryParse(strVtt.Replace('.', ','), out result10);
                decimal result11;
                decimal.TryParse(strVi.Replace('.', ','), out result11);
                decimal result12;
                decimal.TryParse(strDi.Replace('.', ','), out result12);
                decimal result13;
                decimal.TryParse(strDc.Replace('.', ','), out result13);
                decimal result14;
                decimal.TryParse(strVln.Replace('.', ','), out result14);
                decimal result15;
                decimal.TryParse(strBc.Replace('.', ','), out result15);
                decimal result16;
                decimal.TryParse(strVir2.Replace('.', ','), out result16);
                // Amounts are formatted as currency with two decimals in the current culture.
                // Aliquota uses N2, a plain number with no currency symbol.
                valoresRow1.ValorPis = result4.ToString("C2");
                valoresRow1.ValorCofins = result5.ToString("C2");
                valoresRow1.ValorCsll = result8.ToString("C2");
                valoresRow1.ValorInss = result6.ToString("C2");
                valoresRow1.ValorDeducoes = result3.ToString("C2");
                valoresRow1.ValorIr = result7.ToString("C2");
                valoresRow1.ValorIssRetido = result16.ToString("C2");
                valoresRow1.ValorLiquidoNfse = result14.ToString("C2");
                valoresRow1.ValorIss = result11.ToString("C2");
                valoresRow1.ValorServicos = result2.ToString("C2");
                valoresRow1.DescontoCondicionado = result13.ToString("C2");
                valoresRow1.DescontoIncondicionado = result12.ToString("C2");
                valoresRow1.BaseCalculo = result15.ToString("C2");
                valoresRow1.Aliquota = result1.ToString("N2");
                valoresRow1.OutrasRetencoes = result9.ToString("C2");
            }
            // The Valores row is added after both branches, so each call adds exactly one row to
            // Servico and one to Valores.
            dsNFSeDanfe.Valores.AddValoresRow(valoresRow1);
        }

        /// <summary>
        /// Turns the discriminacao text into Itens rows, one per non-blank line, numbering
        /// IdServico from 1 and leaving IdNotaFiscal empty. With SepararDescricaoValor off, each
        /// line is copied whole. With it on, lines naming a quantity are cut into description,
        /// quantity, unit value and total. Lines starting with vencimento become one row per
        /// date-and-amount pair found. Any other line is copied whole.
        /// </summary>
        private void GerarDadosItensDiscriminacao(ref ProcessadorRelatorioNFSe.DadosServicoNota obj)
        {
            // The literal sequence backslash-n is turned into a real line break first, so both
            // forms split lines. The result is written back into obj.discriminacao, where the
            // vencimento branch reads it again.
            obj.discriminacao = obj.discriminacao.Replace("\\n", "\n");
            string[] strArray1 = obj.discriminacao.Split('\n');
            bool flag;
            int idServicoPag = 1;
            foreach (string itemDescricao in strArray1)
            {
                // flag marks whether itensRow is added after the branches. The vencimento branch
                // adds its own rows and leaves flag false.
                flag = false;
                // Blank and whitespace-only lines add no row and do not advance idServicoPag.
                if (string.IsNullOrEmpty(itemDescricao) || string.IsNullOrWhiteSpace(itemDescricao))
                {
                    continue;
                }
                DsDanfeNFSe.ItensRow itensRow = dsNFSeDanfe.Itens.NewItensRow();
                itensRow.IdNotaFiscal = string.Empty;
                itensRow.IdServico = idServicoPag.ToString();
                if (UmEmitente.ConfigDanfse.SepararDescricaoValor)
                {
                    // Keyword checks ignore case because each search runs on the lower-cased line.
                    // The positions found there are then used to cut the original line.
                    if (itemDescricao.ToLower().Contains("qt:") || itemDescricao.ToLower().Contains("qtde:"))
                    {
                        // qtde: wins over qt: when both occur. The unit-value keyword falls back
                        // to vlritem when valor unitario is absent.
                        string dadoQtd = itemDescricao.ToLower().Contains("qtde:") ? "qtde:" : "qt:";
                        string dadoValorUnitario = itemDescricao.ToLower().Contains("valor unitario") ? "valor unitario" : "vlritem";
                        string dadoValorTotal;
                        // When the line holds both total keywords, vlrtotal is chosen.
                        if (itemDescricao.ToLower().Contains("valor total") && itemDescricao.ToLower().Contains("vlrtotal"))
                            dadoValorTotal = "vlrtotal";
                        else
                            dadoValorTotal = itemDescricao.ToLower().Contains("valor total") ? "valor total" : "vlrtotal";
                        // Example: for "Servico X qt: 2 vlritem 10,00 vlrtotal 20,00", idxQtd is
                        // 10, idxValorUnitario is 16 and idxValorTotal is 30. This gives
                        // Discriminacao "Servico X ", Quantidade " 2 " (from after the keyword's
                        // colon up to the space before vlritem), ValorUnitario "10,00" and
                        // ValorTotal "20,00".
                        int idxQtd = itemDescricao.ToLower().IndexOf(dadoQtd);
                        int idxValorUnitario = itemDescricao.ToLower().IndexOf(dadoValorUnitario);
                        int idxValorTotal = itemDescricao.ToLower().IndexOf(dadoValorTotal);
                        int tamanhoCopia = 0;
                        int startIndex = dadoQtd.Equals("qtde") ? 6 : 4;
                        // The offsets skip the keyword plus one following character. valor
                        // unitario has 14 characters and vlritem 7, giving 15 and 8; valor total
                        // and vlrtotal give 12 and 9.
                        int textoValorUnitario = dadoValorUnitario.Equals("valor unitario") ? 15 : 8;
                        int textoValorTotal = dadoValorTotal.Equals("valor total") ? 12 : 9;
                        // Every line in this branch is added as a row, whichever parts are found.
                        flag = true;
                        if (idxQtd == -1)
                            itensRow.Discriminacao = itemDescricao;
                        else
                        {
                            // The description is everything before the quantity keyword.
                            itensRow.Discriminacao = itemDescricao.Remove(idxQtd);
                            if (idxValorUnitario > -1)
                            {
                                int idxDoisPontos = itemDescricao.IndexOf(":", idxQtd);
                                if (idxDoisPontos > -1)
                                {
                                    // The quantity is the text from after the colon up to the
                                    // unit-value keyword. The keyword must come after the colon;
                                    // otherwise the length is negative and Substring throws
                                    // ArgumentOutOfRangeException.
                                    tamanhoCopia = idxValorUnitario - 1 - idxDoisPontos;
                                    itensRow.Quantidade = itemDescricao.Substring(idxDoisPontos + 1, tamanhoCopia);
                                }
                                else
                                {
                                    tamanhoCopia = idxValorUnitario - 1 - (idxQtd + startIndex);
                                    itensRow.Quantidade = itemDescricao.Substring(idxQtd + startIndex, tamanhoCopia);
                                }
                            }
                            else
                                itensRow.Quantidade = string.Empty;
                            if (idxValorTotal > -1)
                            {
                                if (idxValorUnitario > -1)
                                {
                                    // The length stops one character short of the total keyword,
                                    // which drops the separating space.
                                    tamanhoCopia = idxValorTotal - 1 - (idxValorUnitario + textoValorUnitario);
                                    itensRow.ValorUnitario = itemDescricao.Substring(idxValorUnitario + textoValorUnitario, tamanhoCopia);
                                }
                                else
                                    itensRow.ValorUnitario = string.Empty;
                                // The total is everything after the total keyword's offset, up to
                                // the end of the line.
                                itensRow.ValorTotal = itemDescricao.Substring(idxValorTotal + textoValorTotal);
                            }
                            else
                            {
                                // Without a total keyword, the unit value runs to the end of the
                                // line.
                                itensRow.ValorUnitario = idxValorUnitario > -1 ? itemDescricao.Substring(idxValorUnitario + textoValorUnitario) : string.Empty;
                                itensRow.ValorTotal = string.Empty;
                            }
                        }
                    }
                    else
                    {
                        // For due-date lines, the whole discriminacao (not just this line) is
                        // split on ':'. The segment after the first piece that mentions
                        // "vencimento" (or that piece itself when it is the last) is then scanned
                        // word by word. If there is no ':', index1
                        // stays 0 and the whole text is scanned.
                        if (itemDescricao.Trim().ToLower().StartsWith("vencimento"))
                        {
                            string[] strArray2 = obj.discriminacao.Split(':');
                            int index1 = 0;
                            if (strArray2.Length > 1)
                            {
                                for (int index2 = 0; index2 < strArray2.Length; ++index2)
                                {
                                    if (strArray2[index2].Trim().ToLower().Contains("vencimento"))
                                    {
                                        index1 = Math.Min(index2 + 1, strArray2.Length - 1);
                                        break;
                                    }
                                }
                            }
                            // Tokens are split on single spaces, so runs of spaces give empty
                            // tokens. The check below skips those, and a lone '-' token is skipped
                            // too.
                            string[] strArray3 = strArray2[index1].Split(' ');
                            bool flag2 = false;
                            bool flag3 = false;
                            string empty = string.Empty;
                            DateTime result1 = DateTime.Now;
                            decimal result2 = 0M;
                            int num = 0;
                            // Each token is tried as a date until one is found, and as a decimal
                            // until one is found. The label is the first token that parses as
                            // neither and comes before any date or amount of the current pair.
                            foreach (string strA2 in strArray3)
                            {
                                ++num;
                                if (!string.IsNullOrEmpty(strA2) && !string.IsNullOrEmpty(strA2) && !strA2.Equals("-"))
                                {
                                    if (!flag2)
                                        flag2 = DateTime.TryParse(strA2, out result1);
                                    if (!flag3)
                                        flag3 = decimal.TryParse(strA2, out result2);
                                    if (!flag2 && !flag3 && string.IsNullOrEmpty(empty))
                                        empty = strA2;
                                }
                                // Once both a date and an amount are found, in either order, a row
                                // is added with the label, the short date in Quantidade and the
                                // amount as currency in ValorTotal. The flags and the label are
                                // then reset for the next pair.
                                if (flag2 & flag3)
                                {
                                    itensRow.Discriminacao = "Vencimentos: " + empty.Trim();
                                    itensRow.Quantidade = result1.ToShortDateString();
                                    itensRow.ValorUnitario = string.Empty;
                                    itensRow.ValorTotal = result2.ToString("C2");
                                    dsNFSeDanfe.Itens.AddItensRow(itensRow);
                                    flag2 = false;
                                    flag3 = false;
                                    empty = string.Empty;
                                    // A new row is prepared for the next pair. If no further pair
                                    // completes, that row is never added, because flag stays
                                    // false. idServicoPag has already moved on, so later lines
                                    // continue the numbering.
                                    if (num + 1 <= strArray3.Length || num == strArray3.Length)
                                    {
                                        ++idServicoPag;
                                        itensRow = dsNFSeDanfe.Itens.NewItensRow();
                                        itensRow.IdNotaFiscal = string.Empty;
                                        itensRow.IdServico = idServicoPag.ToString();
                                    }
                                }
                            }
                        }
                        else
                        {
                            itensRow.Discriminacao = itemDescricao;
                            flag = true;
                        }
                    }
                }
                else
                {
                    itensRow.Discriminacao = itemDescricao;
                    flag = true;
                }
                // Only rows marked by flag are added here and advance the counter.
                if (flag)
                {
                    dsNFSeDanfe.Itens.AddItensRow(itensRow);
                    ++idServicoPag;
                }
            }
        }

        /// <summary>
        /// Builds Itens rows from structured elements instead of free text. Each Ixvinia_Item
        /// supplies description, quantity, unit value and total, each through TratarCampo.
        /// </summary>
        private void GerarDadosItensDetalhados(ref ProcessadorRelatorioNFSe.DadosServicoNota obj)
        {
            // elIxviniaItens must not be null, while the billing element is optional. One counter
            // numbers the items, then the duplicatas, then the additional lines, so IdServico runs
            // on without gaps across all three groups.
            IEnumerable<XElement> xelements1 = obj.elIxviniaItens.Elements(XName.Get("Ixvinia_Item", xmlnsHost));
            int num = 0;
            foreach (XElement xelement in xelements1)
            {
                DsDanfeNFSe.ItensRow itensRow = dsNFSeDanfe.Itens.NewItensRow();
                ++num;
                itensRow.IdNotaFiscal = string.Empty;
                itensRow.IdServico = num.ToString();
                itensRow.Discriminacao = TratarCampo(xelement.Element(XName.Get("Ixvinia_Descricao", xmlnsHost)), TipoCampo.Texto);
                itensRow.Quantidade = TratarCampo(xelement.Element(XName.Get("Ixvinia_Quantidade", xmlnsHost)), TipoCampo.NumeroInteiro);
                itensRow.ValorUnitario = TratarCampo(xelement.Element(XName.Get("Ixvinia_ValorUnitario", xmlnsHost)), TipoCampo.NumeroValor);
                itensRow.ValorTotal = TratarCampo(xelement.Element(XName.Get("Ixvinia_ValorTotal", xmlnsHost)), TipoCampo.NumeroValor);
                dsNFSeDanfe.Itens.AddItensRow(itensRow);
            }
            if (obj.elIxviniaCobranca != null)
            {
                // Each duplicata puts its title number in Discriminacao, its due date formatted
                // dd/MM/yyyy in the ValorUnitario column and its amount in ValorTotal. Quantidade
                // is left unset.
                IEnumerable<XElement> xelements2 = obj.elIxviniaCobranca.Elements(XName.Get("Ixvinia_Duplicata", xmlnsHost));
                foreach (XElement xelement in xelements2)
                {
                    DsDanfeNFSe.ItensRow itensRow = dsNFSeDanfe.Itens.NewItensRow();
                    ++num;
                    itensRow.IdNotaFiscal = string.Empty;
                    itensRow.IdServico = num.ToString();
                    itensRow.Discriminacao = TratarCampo(xelement.Element(XName.Get("Ixvinia_NumTitulo", xmlnsHost)), TipoCampo.Texto);
                    itensRow.ValorUnitario = TratarCampo(xelement.Element(XName.Get("Ixvinia_Vencimento", xmlnsHost)), TipoCampo.Data, "dd/MM/yyyy");
                    itensRow.ValorTotal = TratarCampo(xelement.Element(XName.Get("Ixvinia_Valor", xmlnsHost)), TipoCampo.NumeroValor);
                    dsNFSeDanfe.Itens.AddItensRow(itensRow);
                }
            }
            // Additional data is split on real line breaks. Unlike GerarDadosItensDiscriminacao,
            // blank lines are kept as empty rows here.
            if (!string.IsNullOrEmpty(obj.dadosAdicionais))
            {
                string[] strArray1 = obj.dadosAdicionais.Split('\n');
                foreach (string str in strArray1)
                {
                    // Each line is split again on the literal backslash-n sequence. When that
                    // yields several pieces, each piece becomes its own text-only row; otherwise
                    // the line is added unchanged. For example, a line A\nB adds two rows, A and
                    // B.
                    string textoComQuebras = str.Replace("\\n", "\n");
                    string[] strArray2 = textoComQuebras.Split('\n');
                    if (strArray2.Length > 1)
                    {
                        foreach (string str2 in strArray2)
                        {
                            DsDanfeNFSe.ItensRow itensRow = dsNFSeDanfe.Itens.NewItensRow();
                            ++num;
                            itensRow.IdNotaFiscal = string.Empty;
                            itensRow.IdServico = num.ToString();
                            itensRow.Discriminacao = str2;
                            itensRow.Quantidade = string.Empty;
                            itensRow.ValorUnitario = string.Empty;
                            itensRow.ValorTotal = string.Empty;
                            dsNFSeDanfe.Itens.AddItensRow(itensRow);
                        }
                    }
                    else
                    {
                        DsDanfeNFSe.ItensRow itensRow = dsNFSeDanfe.Itens.NewItensRow();
                        ++num;
                        itensRow.IdNotaFiscal = string.Empty;
                        itensRow.IdServico = num.ToString();
                        itensRow.Discriminacao = str;
                        itensRow.Quantidade = string.Empty;
                        itensRow.ValorUnitario = string.Empty;
                        itensRow.ValorTotal = string.Empty;
                        dsNFSeDanfe.Itens.AddItensRow(itensRow);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a NfseCancelamento row for obj.IdNotaFiscal with Sucesso set to "true". It uses the
        /// cancellation table to carry a fixed message saying the note is a preview with no fiscal
        /// value.
        /// </summary>
        private void GerarDadosPreVisualizacao(ref ProcessadorRelatorioNFSe.DadosServicoNota obj)
        {
            DsDanfeNFSe.NfseCancelamentoRow cancelamentoRow = dsNFSeDanfe.NfseCancelamento.NewNfseCancelamentoRow();
            cancelamentoRow.IdNotaFiscal = obj.IdNotaFiscal.ToString();
            cancelamentoRow.Sucesso = "true";
            cancelamentoRow.Mensagem = "VISUALIZACAO PRÉ NOTA - SEM VALOR FISCAL";
            dsNFSeDanfe.NfseCancelamento.AddNfseCancelamentoRow(cancelamentoRow);
        }

        /// <summary>
        /// Finds the Nfse element to print. The root may be a container holding CompNfse, CompNfse
        /// itself, or Nfse itself. When none of these yields Nfse in the namespace, an
        /// ApplicationException is thrown, so callers never receive null.
        /// </summary>
        internal static System.Xml.Linq.XElement ObterElementoNfse(System.Xml.Linq.XDocument xml)
        {
            string xmlns = "http://www.giss.com.br/tipos-v2_04.xsd";
            System.Xml.Linq.XElement root = xml.Root;
            System.Xml.Linq.XElement xelement = root.Element(XName.Get("CompNfse", xmlns));
            // Falls back to a CompNfse child that has no namespace.
            if (xelement == null)
                xelement = root.Element((XName)"CompNfse");
            if ((XName)root.Name.LocalName == XName.Get("CompNfse", xmlns))
                xelement = root;
            else if (root.Name.LocalName == "CompNfse")
                xelement = root;
            // The null-conditional call keeps a missing CompNfse from throwing, which leaves the
            // check below for a root that is Nfse itself.
            System.Xml.Linq.XElement nfse = xelement?.Element(XName.Get("Nfse", xmlns));
            if (nfse == null && root.Name == XName.Get("Nfse", xmlns))
                nfse = root;
            if (nfse == null)
                throw new System.ApplicationException("Xml não contém elementos para impressão!");
            return nfse;
        }

        /// <summary>
        /// Fills all header tables for one note and repeats them once per page. ObterTotalPaginas
        /// counts the pages from the service text. The first page also gets the service
        /// description; later pages get only the header rows, each under the next IdNotaFiscal.
        /// CorrigirItensNota runs last with the page count.
        /// </summary>
        private void GerarDadosNFSe(System.Xml.Linq.XElement nfse, ref ProcessadorRelatorioNFSe.DadosPaginaNota obj)
        {
            // tipoPagina is reset on each call because the field otherwise keeps the value from an
            // earlier call.
            tipoPagina = ProcessadorRelatorioNFSe.TipoPagina.Normal;
            string xmlns = "http://www.giss.com.br/tipos-v2_04.xsd";
            // The chain InfNfse, then DeclaracaoPrestacaoServico, then
            // InfDeclaracaoPrestacaoServico, then Servico must exist, since each step dereferences
            // the one before it.
            System.Xml.Linq.XElement xelement1 = nfse.Element(XName.Get("InfNfse", xmlns));
            System.Xml.Linq.XElement xelement2 = xelement1.Element(XName.Get("ValoresNfse", xmlns));
            System.Xml.Linq.XElement xelement3 = xelement1.Element(XName.Get("DeclaracaoPrestacaoServico", xmlns));
            System.Xml.Linq.XElement xelement4 = xelement3.Element(XName.Get("InfDeclaracaoPrestacaoServico", xmlns));
            System.Xml.Linq.XElement xelement5 = xelement4.Element(XName.Get("Servico", xmlns));
            string discriminacao = TratarCampo(xelement5.Element(XName.Get("Discriminacao", xmlns)), TipoCampo.Texto);
            int totalPaginas = 0;
            if (xelement5 != null)
                totalPaginas = ObterTotalPaginas(discriminacao);
            // With more than one page, every page except the last is marked Ultima, so amounts
            // appear only on the final page. For example, with 3 pages, pages 1 and 2 get Ultima
            // and page 3 gets Normal. With 0 or 1 page, the single page stays Normal.
            if (totalPaginas > 1)
                tipoPagina = ProcessadorRelatorioNFSe.TipoPagina.Ultima;
            // One id per page is recorded in ListaIdNotaFiscal, in page order.
            ListaIdNotaFiscal.Add((int)obj.IdNotaFiscal);
            GerarDadosIdentificacaoNota(xelement1, xelement4, 1, xmlns, ref obj);
            GerarDadosPrestador(xelement1, xelement4, xmlns, ref obj);
            GerarDadosTomador(xelement4, xmlns, ref obj);
            // co receives the current tipoPagina as an argument.
            co(xelement2, xelement4, xmlns, tipoPagina, ref obj);
            GerarDadosNFSeCancelada(obj.IdNotaFiscal);
            // The service description is added only once, under the first page's id.
            GerarDadosDescricaoServico(discriminacao, obj.IdNotaFiscal);
            for (int numeroPagina = 2; numeroPagina <= totalPaginas; ++numeroPagina)
            {
                // Each extra page takes the next id. The change is made on obj itself, so the
                // caller sees the last page's id afterwards.
                ++obj.IdNotaFiscal;
                ListaIdNotaFiscal.Add((int)obj.IdNotaFiscal);
                if (numeroPagina == totalPaginas)
                    tipoPagina = ProcessadorRelatorioNFSe.TipoPagina.Normal;
                GerarDadosIdentificacaoNota(xelement1, xelement4, 1, xmlns, ref obj);
                GerarDadosPrestador(xelement1, xelement4, xmlns, ref obj);
                GerarDadosTomador(xelement4, xmlns, ref obj);
                co(xelement2, xelement4, xmlns, tipoPagina, ref obj);
                GerarDadosNFSeCancelada(obj.IdNotaFiscal);
            }
            CorrigirItensNota(totalPaginas);
        }

        /// <summary>
        /// Adds a NotaFiscal row with the given page number and an empty TotalPaginas, plus an
        /// IdentificacaoNF row, both keyed by obj.IdNotaFiscal. Number, verification code and issue
        /// date come from InfNfse. Tax regime, Simples Nacional option, incentive and RPS data come
        /// from the declaration.
        /// </summary>
        private void GerarDadosIdentificacaoNota(System.Xml.Linq.XContainer nfse, System.Xml.Linq.XContainer infDecPrest, int numeroPagina, string xmlns, ref ProcessadorRelatorioNFSe.DadosPaginaNota obj)
        {
            // A null InfNfse adds neither row.
            if (nfse == null) return;
            DsDanfeNFSe.NotaFiscalRow notaFiscalRow = dsNFSeDanfe.NotaFiscal.NewNotaFiscalRow();
            notaFiscalRow.IdNotaFiscal = obj.IdNotaFiscal.ToString();
            notaFiscalRow.TotalPaginas = string.Empty;
            notaFiscalRow.Pagina = numeroPagina.ToString();
            dsNFSeDanfe.NotaFiscal.AddNotaFiscalRow(notaFiscalRow);
            DsDanfeNFSe.IdentificacaoNFRow identificacaoNfRow = dsNFSeDanfe.IdentificacaoNF.NewIdentificacaoNFRow();
            identificacaoNfRow.IdNotaFiscal = obj.IdNotaFiscal.ToString();
            identificacaoNfRow.Numero = TratarCampo(nfse.Element(XName.Get("Numero", xmlns)), TipoCampo.NumeroInteiro);
            identificacaoNfRow.CodigoVerificacao = TratarCampo(nfse.Element(XName.Get("CodigoVerificacao", xmlns)), TipoCampo.Texto);
            identificacaoNfRow.DataEmissao = TratarCampo(nfse.Element(XName.Get("DataEmissao", xmlns)), TipoCampo.Data, "dd/MM/yyyy");
            identificacaoNfRow.RegimeEspecialTributacao = TratarCampo(infDecPrest.Element(XName.Get("RegimeEspecialTributacao", xmlns)), TipoCampo.NumeroInteiro);
            identificacaoNfRow.OptanteSimplesNacional = TratarCampo(infDecPrest.Element(XName.Get("OptanteSimplesNacional", xmlns)), TipoCampo.NumeroInteiro);
            identificacaoNfRow.IncentivadorCultural = TratarCampo(infDecPrest.Element(XName.Get("IncentivoFiscal", xmlns)), TipoCampo.NumeroInteiro);
            // Rps must be present. Only IdentificacaoRps inside it is optional, and without it the
            // RPS columns stay unset.
            XElement xelement = infDecPrest.Element(XName.Get("Rps", xmlns));
            XElement xelement2 = xelement.Element(XName.Get("IdentificacaoRps", xmlns));
            if (xelement2 != null)
            {
                identificacaoNfRow.NumeroRps = TratarCampo(xelement2.Element(XName.Get("Numero", xmlns)), TipoCampo.NumeroInteiro);
                identificacaoNfRow.Serie = TratarCampo(xelement2.Element(XName.Get("Serie", xmlns)), TipoCampo.Texto);
                identificacaoNfRow.Tipo = TratarCampo(xelement2.Element(XName.Get("Tipo", xmlns)), TipoCampo.NumeroInteiro);
            }
            // Competencia has its dashes removed. When at least 8 characters remain, it is shown
            // as month/year: yyyy-MM-dd becomes yyyyMMdd, then MM/yyyy. Shorter values, such as
            // yyyy-MM, give an empty string.
            string str = TratarCampo(infDecPrest.Element(XName.Get("Competencia", xmlns)), TipoCampo.Texto);
            string newValue = str.Replace("-", "");
            identificacaoNfRow.Competencia = newValue.Length > 7 ? newValue.Substring(4, 2) + "/" + newValue.Substring(0, 4) : string.Empty;
            dsNFSeDanfe.IdentificacaoNF.AddIdentificacaoNFRow(identificacaoNfRow);
        }

        /// <summary>
        /// Adds one Prestador row. Name, address and contact come from PrestadorServico in InfNfse,
        /// while CpfCnpj and the municipal registration come from Prestador in the declaration.
        /// Both of those and Endereco must be present; Contato is optional. The logo is taken from
        /// UmEmitente.
        /// </summary>
        private void GerarDadosPrestador(System.Xml.Linq.XContainer infNfse, System.Xml.Linq.XContainer infDecPrest, string xmlns2, ref ProcessadorRelatorioNFSe.DadosPaginaNota obj)
        {
            if (infNfse == null) return;
            System.Xml.Linq.XElement xelement1 = infNfse.Element(XName.Get("PrestadorServico", xmlns2));
            System.Xml.Linq.XElement xelement2 = xelement1.Element(XName.Get("Endereco", xmlns2));
            System.Xml.Linq.XElement xelement3 = xelement1.Element(XName.Get("Contato", xmlns2));
            System.Xml.Linq.XElement xelement4 = infDecPrest.Element(XName.Get("Prestador", xmlns2));
            System.Xml.Linq.XElement xelement5 = xelement4.Element(XName.Get("CpfCnpj", xmlns2));
            DsDanfeNFSe.PrestadorRow prestadorRow = dsNFSeDanfe.Prestador.NewPrestadorRow();
            prestadorRow.IdNotaFiscal = obj.IdNotaFiscal.ToString();
            prestadorRow.Imagem = UmEmitente.Logotipo;
            prestadorRow.RazaoSocial = TratarCampo(xelement1.Element(XName.Get("RazaoSocial", xmlns2)), TipoCampo.Texto);
            // TratarCampo receives the D14 format and a CNPJ mask; the CEP below gets D8 and its
            // own mask.
            prestadorRow.Cnpj = TratarCampo(xelement5.Element(XName.Get("Cnpj", xmlns2)), TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##");
            prestadorRow.InscricaoMunicipal = TratarCampo(xelement4.Element(XName.Get("InscricaoMunicipal", xmlns2)), TipoCampo.NumeroInteiro);
            // Street and number are joined as "street, number". The comma is written even when
            // either part is empty.
            prestadorRow.Endereco = TratarCampo(xelement2.Element(XName.Get("Endereco", xmlns2)), TipoCampo.Texto) + ", " + TratarCampo(xelement2.Element(XName.Get("Numero", xmlns2)), TipoCampo.NumeroInteiro);
            prestadorRow.Complemento = TratarCampo(xelement2.Element(XName.Get("Complemento", xmlns2)), TipoCampo.Texto);
            prestadorRow.Bairro = TratarCampo(xelement2.Element(XName.Get("Bairro", xmlns2)), TipoCampo.Texto);
            prestadorRow.Cep = TratarCampo(xelement2.Element(XName.Get("Cep", xmlns2)), TipoCampo.NumeroInteiro, "D8", "##.###-###");
            prestadorRow.Uf = TratarCampo(xelement2.Element(XName.Get("Uf", xmlns2)), TipoCampo.Texto);
            string str = TratarCampo(xelement2.Element(XName.Get("CodigoMunicipio", xmlns2)), TipoCampo.NumeroInteiro);
            // A non-empty MunicipioPrestador replaces the municipality code read from the XML.
            if (string.IsNullOrEmpty(MunicipioPrestador))
                prestadorRow.CodMunicipio = str;
            else
                prestadorRow.CodMunicipio = MunicipioPrestador;
            if (xelement3 != null)
            {
                // The raw phone value, null when the element is absent, goes to TratarTelefone
                // instead of TratarCampo.
                string telefoneRaw = xelement3.Element(XName.Get("Telefone", xmlns2))?.Value;
                string email = TratarCampo(xelement3.Element(XName.Get("Email", xmlns2)), TipoCampo.Texto);
                prestadorRow.Telefone = TratarTelefone(telefoneRaw);
                prestadorRow.Email = email;
            }
            dsNFSeDanfe.Prestador.AddPrestadorRow(prestadorRow);
        }
        /// <summary>
        /// Adds one Tomador row from TomadorServico in the declaration; when that element is
        /// absent, no row is added. IdentificacaoTomador, its CpfCnpj and Endereco must exist,
        /// while Contato is optional.
        /// </summary>
        private void GerarDadosTomador(System.Xml.Linq.XContainer elInfDecPrestacao, string xmlns, ref ProcessadorRelatorioNFSe.DadosPaginaNota obj)
        {
            System.Xml.Linq.XElement xelement1 = elInfDecPrestacao.Element(XName.Get("TomadorServico", xmlns));
            if (xelement1 == null) return;
            System.Xml.Linq.XElement xelement2 = xelement1.Element(XName.Get("IdentificacaoTomador", xmlns));
            System.Xml.Linq.XElement xelement3 = xelement2.Element(XName.Get("CpfCnpj", xmlns));
            System.Xml.Linq.XElement xelement4 = xelement1.Element(XName.Get("Endereco", xmlns));
            System.Xml.Linq.XElement xelement5 = xelement1.Element(XName.Get("Contato", xmlns));
            DsDanfeNFSe.TomadorRow tomadorRow = dsNFSeDanfe.Tomador.NewTomadorRow();
            tomadorRow.IdNotaFiscal = obj.IdNotaFiscal.ToString();
            tomadorRow.InscricaoMunicipal = TratarCampo(xelement2.Element(XName.Get("InscricaoMunicipal", xmlns)), TipoCampo.NumeroInteiro);
            tomadorRow.RazaoSocial = TratarCampo(xelement1.Element(XName.Get("RazaoSocial", xmlns)), TipoCampo.Texto);
            // A non-empty CodigoTomador is trimmed and appended in parentheses. For example, name
            // X and code " 12 " give "X - (12)".
            if (!string.IsNullOrEmpty(CodigoTomador))
                tomadorRow.RazaoSocial = tomadorRow.RazaoSocial + " - (" + CodigoTomador.Trim() + ")";
            // The CNPJ is used when present. When it is absent, the CPF is formatted with D11 and
            // the CPF mask.
            if (xelement3.Element(XName.Get("Cnpj", xmlns)) == null)
            {
                System.Xml.Linq.XElement xelement6 = xelement3.Element(XName.Get("Cpf", xmlns));
                tomadorRow.CNPJ_CPF = TratarCampo(xelement6, TipoCampo.NumeroInteiro, "D11", "###.###.###-##");
            }
            else
            {
                System.Xml.Linq.XElement xelement7 = xelement3.Element(XName.Get("Cnpj", xmlns));
                tomadorRow.CNPJ_CPF = TratarCampo(xelement7, TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##");
            }
            tomadorRow.Endereco = TratarCampo(xelement4.Element(XName.Get("Endereco", xmlns)), TipoCampo.Texto) + ", " + TratarCampo(xelement4.Element(XName.Get("Numero", xmlns)), TipoCampo.NumeroInteiro);
            tomadorRow.Complemento = TratarCampo(xelement4.Element(XName.Get("Complemento", xmlns)), TipoCampo.Texto);
            tomadorRow.Bairro = TratarCampo(xelement4.Element(XName.Get("Bairro", xmlns)), TipoCampo.Texto);
            tomadorRow.Cep = TratarCampo(xelement4.Element(XName.Get("Cep", xmlns)), TipoCampo.NumeroInteiro, "D8", "##.###-###");
            string str = TratarCampo(xelement4.Element(XName.Get("CodigoMunicipio", xmlns)), TipoCampo.NumeroInteiro);
            // A non-empty MunicipioTomador replaces the municipality code read from the XML.
            if (string.IsNullOrEmpty(MunicipioTomador))
                tomadorRow.CodMunicipio = str;
            else
                tomadorRow.CodMunicipio = MunicipioTomador;
            if (xelement5 != null)
            {
                // Telefone is set only when the element exists, and the column stays unset
                // otherwise. Email is always read through TratarCampo.
                if (xelement5.Element(XName.Get("Telefone", xmlns)) != null)
                {
                    string telefoneRaw = xelement5.Element(XName.Get("Telefone", xmlns)).Value;
                    tomadorRow.Telefone = TratarTelefone(telefoneRaw);
                }
                tomadorRow.Email = TratarCampo(xelement5.Element(XName.Get("Email", xmlns)), TipoCampo.Texto);
            }
            tomadorRow.Uf = TratarCampo(xelement4.Element(XName.Get("Uf", xmlns)), TipoCampo.Texto);
            dsNFSeDanfe.Tomador.AddTomadorRow(tomadorRow);
        }
    }
}
