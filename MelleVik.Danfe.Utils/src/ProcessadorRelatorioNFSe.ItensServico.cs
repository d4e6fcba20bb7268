/*
 * Builds the item rows of an NFSe preview report and spreads them over pages. Item rows come
 * either from Ixvinia_Item, Ixvinia_Duplicata and extra-text elements, or from a free-text
 * discriminacao that is parsed line by line into quantity/value lines, due-date lines and plain
 * lines. GerarNotaRps drives the flow. It picks the page count with the counter that matches the
 * item source and adds one set of NotaFiscal, identification, prestador, tomador, service and
 * value rows per page. It then calls CorrigirItensNota, which hands out the item rows whose
 * IdNotaFiscal is still empty, totalItensPorPagina per page. All methods write into the shared
 * dsNFSeDanfe data set, whose tables are linked by IdNotaFiscal held as text.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using CrystalDecisions.Shared;
using System.Data;
using System.Xml.XPath;
using System.Text;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Danfe.Utils
{
	public partial class ProcessadorRelatorioNFSe : IDisposable
	{
		/// <summary>
		/// Turns each non-blank line of descricao into Itens rows with an empty IdNotaFiscal,
		/// numbering IdServico from 1 through x. Literal backslash-n sequences count as line breaks
		/// too. ObterQtdItensNota follows the same branches to count rows, so any change to when a
		/// row is added here must be repeated there, or the page count will no longer match the
		/// rows.
		/// </summary>
		private void GerarDadosDescricaoServico(string descricao, ushort idNotaFiscal)
		{

			descricao = descricao.Replace("\\n", "\n");
			var arrayItens = descricao.Split('\n');
			bool existeDados;
			int x = 1;

			foreach (string itemDescricao in arrayItens)
			{
				// existeDados marks that the one row prepared for this line is added after the
				// branches. Due-date lines leave it false because they add their own rows.
				existeDados = false;

				if (string.IsNullOrEmpty(itemDescricao) || string.IsNullOrWhiteSpace(itemDescricao))
				{
					continue;
				}

				var item = dsNFSeDanfe.Itens.NewItensRow();

				item.IdNotaFiscal = string.Empty;
				item.IdServico = x.ToString();

				// When SepararDescricaoValor is off, every non-blank line goes unchanged into
				// Discriminacao through the last else.
				if (UmEmitente.ConfigDanfse.SepararDescricaoValor)
				{
					// se separa descricao mais valor
					if (itemDescricao.ToLower().Contains("qt:") || itemDescricao.ToLower().Contains("qtde:"))
					{
						// tem os valores dos itens
						var dadoQtd = itemDescricao.ToLower().Contains("qtde:") ? "qtde" : "qt";
						var dadoValorUnitario = itemDescricao.ToLower().Contains("valor unitario") ? "valor unitario" : "vlritem";
						var dadoValorTotal = string.Empty;

						// When both total labels appear in the line, vlrtotal is chosen.
						if (itemDescricao.ToLower().Contains("valor total") && itemDescricao.ToLower().Contains("vlrtotal"))
							dadoValorTotal = "vlrtotal";
						else
							dadoValorTotal = itemDescricao.ToLower().Contains("valor total") ? "valor total" : "vlrtotal";

						// Labels are matched on the lower-cased line, so any casing works. IndexOf
						// returns the first occurrence, or -1 when the label is absent.
						int idxQtd = itemDescricao.ToLower().IndexOf(dadoQtd);
						int idxValorUnitario = itemDescricao.ToLower().IndexOf(dadoValorUnitario);
						int idxValorTotal = itemDescricao.ToLower().IndexOf(dadoValorTotal);
						int tamanhoCopia = 0;

						// Each offset is the label length plus the separator characters skipped
						// after it: 6 for qtde (4 letters plus two), 4 for qt, 15 for valor
						// unitario (14 plus one), 8 for vlritem, 12 for valor total and 9 for
						// vlrtotal.
						var textoQtd = dadoQtd.Equals("qtde") ? 6 : 4;
						var textoValorUnitario = dadoValorUnitario.Equals("valor unitario") ? 15 : 8;
						var textoValorTotal = dadoValorTotal.Equals("valor total") ? 12 : 9;

						existeDados = true;

						if (idxQtd == -1)
							item.Discriminacao = itemDescricao;
						else
						{
							// Everything before the quantity label becomes the description.
							item.Discriminacao = itemDescricao.Remove(idxQtd);

							if (idxValorUnitario > -1)
							{
								// The quantity runs from just past its label to the character
								// before the unit-price label. For "A qt: 2 vlritem 5 vlrtotal
								// 10": idxQtd is 2, so the start is 2+4=6; idxValorUnitario is 8,
								// so the length is (8-1)-6=1, giving "2", and Discriminacao is "A
								// ".
								tamanhoCopia = (idxValorUnitario - 1) - (idxQtd + textoQtd);
								item.Quantidade = itemDescricao.Substring(idxQtd + textoQtd, tamanhoCopia);
							}
							else
								item.Quantidade = string.Empty;

							if (idxValorTotal > -1)
							{
								// The same rule applies to the unit price. In the example the
								// start is 8+8=16 and the length is (18-1)-16=1, giving "5". The
								// total is everything from 18+9=27 onward, giving "10".
								tamanhoCopia = (idxValorTotal - 1) - (idxValorUnitario + textoValorUnitario);
								item.ValorUnitario = itemDescricao.Substring(idxValorUnitario + textoValorUnitario, tamanhoCopia);
								item.ValorTotal = itemDescricao.Substring(idxValorTotal + textoValorTotal);
							}
							else
							{
								// With no total label, the unit price runs to the end of the line.
								// With neither label, both values stay empty.
								item.ValorUnitario = idxValorUnitario > -1 ? itemDescricao.Substring(idxValorUnitario + textoValorUnitario) : string.Empty;
								item.ValorTotal = string.Empty;
							}
						}
					}
					else if (itemDescricao.Trim().Length >= 10)
					{

						// Only lines whose trimmed text starts with vencimento, in any case, are
						// parsed as due dates. The length test before this keeps Substring(0, 10)
						// from running on shorter text.
						if (itemDescricao.Trim().ToLower().Substring(0, 10).Equals("vencimento"))
						{
							// e vencimentos
							var arrayItensVencimento = itemDescricao.Split(':');
							int idxArrayVenc = 0;
							string[] arrayVencimentos;
							bool temData;
							bool temDec;
							string campoTitulos;
							DateTime dataVenc;
							decimal valorVenc;
							string dadoValor;
							string dadoData;
							int posicao = 0;

							// The due-date data is taken from the piece that follows the first
							// colon-separated piece containing vencimento. With no colon,
							// idxArrayVenc stays 0 and the whole line is scanned.
							if (arrayItensVencimento.Length > 1)
							{
								for (int i = 0; i < arrayItensVencimento.Length; i++)
								{
									if (arrayItensVencimento[i].Trim().ToLower().Contains("vencimento"))
									{
										idxArrayVenc = i + 1;
										break;
									}
								}
							}

							// Tokens are split on single spaces, so a run of spaces yields empty
							// tokens, which are skipped below.
							arrayVencimentos = arrayItensVencimento[idxArrayVenc].Split(' ');
							temData = false;
							temDec = false;
							campoTitulos = string.Empty;
							dataVenc = DateTime.Now;
							valorVenc = 0.0m;
							dadoValor = string.Empty;
							dadoData = string.Empty;
							posicao = 0;

							// Each token is tried as a date and as a decimal until one of each has
							// been found. The first token that is neither, met before either parse
							// succeeds, becomes the title text. Once both are found, a row is
							// emitted and the state resets for the next title/date/value group.
							foreach (string dadoVenc in arrayVencimentos)
							{
								posicao++;

								if (!(string.IsNullOrEmpty(dadoVenc) || string.IsNullOrEmpty(dadoVenc) || dadoVenc.Equals("-")))
								{
									if (!temData)
									{
										// After a date is found, later tokens are no longer tried
										// as dates, so the first date-like token in a group wins.
										// The decimal test below works the same way.
										temData = DateTime.TryParse(dadoVenc, out dataVenc);

										if (temData)
											dadoData = dadoVenc;
									}

									if (!temDec)
									{
										temDec = decimal.TryParse(dadoVenc, out valorVenc);

										if (temDec)
											dadoValor = dadoVenc;
									}

									if (!(temData) && !(temDec) && string.IsNullOrEmpty(campoTitulos))
									{
										campoTitulos = dadoVenc;
									}
								}

								if (temData && temDec)
								{
									// Quantidade holds the date text and ValorTotal holds the
									// amount text, both exactly as written in the line.
									// ValorUnitario stays empty.
									item.Discriminacao = "Vencimentos: " + campoTitulos.Trim();
									item.Quantidade = dadoData;
									item.ValorUnitario = string.Empty;
									item.ValorTotal = dadoValor;

									dsNFSeDanfe.Itens.AddItensRow(item);

									temData = false;
									temDec = false;
									campoTitulos = string.Empty;

									// This condition holds for every posicao from 1 to the array
									// length. So after each emitted pair, x advances and a fresh
									// row is prepared. The row prepared after the last pair is not
									// added, because existeDados stays false for due-date lines.
									if ((posicao + 1) <= arrayVencimentos.Length || posicao == arrayVencimentos.Length)
									{
										x++;

										item = dsNFSeDanfe.Itens.NewItensRow();

										item.IdNotaFiscal = string.Empty;
										item.IdServico = x.ToString();
									}
								}
							}
						}
						else
						{
							item.Discriminacao = itemDescricao;
							existeDados = true;
						}
					}
					else
					{
						item.Discriminacao = itemDescricao;
						existeDados = true;
					}
				}
				else
				{
					item.Discriminacao = itemDescricao;
					existeDados = true;
				}

				// Adds the prepared row and advances x in every branch except due-date lines.
				if (existeDados)
				{
					dsNFSeDanfe.Itens.AddItensRow(item);
					x++;
				}
			}
		}

		/// <summary>
		/// Maps the codes 1 to 7 to their display text. Any other value, including null, matches no
		/// case and returns an empty string.
		/// </summary>
		private string ObterNaturezaOperacaoAbrasf(string _codNat)
		{
			string r = string.Empty;

			switch (_codNat)
			{
				case "1":
					r = "Exigível";
					break;
				case "2":
					r = "Não incidencia";
					break;
				case "3":
					r = "Isenção";
					break;
				case "4":
					r = "Exportação";
					break;
				case "5":
					r = "Imunidade";
					break;
				case "6":
					r = "Exigibilidade Suspensa por Decisão Judicial";
					break;
				case "7":
					r = "Exigibilidade Suspensa por Processo Administrativo";
					break;
			}

			return r;
		}

		/// <summary>
		/// Counts the rows GerarDadosDescricaoServico would add for the same text, with x starting
		/// at 0. That is one per plain or quantity line and one per completed date/value pair on a
		/// due-date line. ObterTotalPaginas builds its page count on this number.
		/// </summary>
		private int ObterQtdItensNota(string descricao)
		{

			descricao = descricao.Replace("\\n", "\n");
			var arrayItens = descricao.Split('\n');
			bool existeDados;
			int x = 0;

			foreach (string itemDescricao in arrayItens)
			{
				existeDados = false;

				if (string.IsNullOrEmpty(itemDescricao) || string.IsNullOrWhiteSpace(itemDescricao))
				{
					continue;
				}

				if (UmEmitente.ConfigDanfse.SepararDescricaoValor)
				{
					// se separa descricao mais valor
					if (itemDescricao.ToLower().Contains("qt:") || itemDescricao.ToLower().Contains("qtde:"))
					{
						// tem os valores dos itens
						var dadoQtd = itemDescricao.ToLower().Contains("qtde:") ? "qtde" : "qt";
						var dadoValorUnitario = itemDescricao.ToLower().Contains("valor unitario") ? "valor unitario" : "vlritem";
						var dadoValorTotal = itemDescricao.ToLower().Contains("valor total") ? "valor total" : "vlrtotal";

						int idxQtd = itemDescricao.ToLower().IndexOf(dadoQtd);
						int idxValorUnitario = itemDescricao.ToLower().IndexOf(dadoValorUnitario);
						int idxValorTotal = itemDescricao.ToLower().IndexOf(dadoValorTotal);
						var textoQtd = dadoQtd.Equals("qtde") ? 6 : 4;
						var textoValorUnitario = dadoValorUnitario.Equals("valor unitario") ? 15 : 8;
						var textoValorTotal = dadoValorTotal.Equals("valor total") ? 12 : 9;

						existeDados = true;
					}
					else if (itemDescricao.Trim().Length >= 10)
					{

						if (itemDescricao.Trim().ToLower().Substring(0, 10).Equals("vencimento"))
						{
							// e vencimentos
							var arrayItensVencimento = itemDescricao.Split(':');
							int idxArrayVenc = 0;
							string[] arrayVencimentos;
							bool temData;
							bool temDec;
							string campoTitulos;
							DateTime dataVenc;
							decimal valorVenc;
							int posicao = 0;

							if (arrayItensVencimento.Length > 1)
							{
								for (int i = 0; i < arrayItensVencimento.Length; i++)
								{
									if (arrayItensVencimento[i].Trim().ToLower().Contains("vencimento"))
									{
										idxArrayVenc = i + 1;
										break;
									}
								}
							}

							arrayVencimentos = arrayItensVencimento[idxArrayVenc].Split(' ');
							temData = false;
							temDec = false;
							campoTitulos = string.Empty;
							dataVenc = DateTime.Now;
							valorVenc = 0.0m;
							posicao = 0;

							foreach (string dadoVenc in arrayVencimentos)
							{
								posicao++;

								if (!(string.IsNullOrEmpty(dadoVenc) || string.IsNullOrEmpty(dadoVenc) || dadoVenc.Equals("-")))
								{
									if (!temData)
									{
										temData = DateTime.TryParse(dadoVenc, out dataVenc);
									}

									if (!temDec)
									{
										temDec = decimal.TryParse(dadoVenc, out valorVenc);
									}

									if (!(temData) && !(temDec) && string.IsNullOrEmpty(campoTitulos))
									{
										campoTitulos = dadoVenc;
									}
								}

								// A pair is complete on the token where the second of the date and
								// the decimal is found. Both flags then reset, so the next group
								// starts fresh.
								if (temData && temDec)
								{
									temData = false;
									temDec = false;
									campoTitulos = string.Empty;

									// Every completed pair is counted, as each one adds a row.
									if ((posicao + 1) <= arrayVencimentos.Length || posicao == arrayVencimentos.Length)
									{
										x++;
									}
								}
							}
						}
						else
						{
							existeDados = true;
						}
					}
					else
					{
						existeDados = true;
					}
				}
				else
				{
					existeDados = true;
				}

				if (existeDados)
				{
					x++;
				}
			}

			return x;
		}

		/// <summary>
		/// Obtem o total de paginas do servico
		/// </summary>
		/// <param name="discriminacao"></param>
		/// <returns></returns>
		private int ObterTotalPaginas(string discriminacao)
		{

			// The page count is 1 plus the ceiling of the items beyond the first page divided by
			// totalItensPorPagina. With 10 per page and 25 items: 25-10=15, 15/10=1.5, rTemp is 1
			// and resto is 0.5, so r = 1+1+1 = 3. With 20 items, 10/10=1 leaves resto 0, so r=2.
			var r = 1;
			var s = ObterQtdItensNota(discriminacao);

			if (s <= totalItensPorPagina)
				return r;

			s -= totalItensPorPagina;
			// Converting to decimal keeps the fraction that integer division would drop, and that
			// fraction decides whether one more page is added.
			Decimal calculo = Convert.ToDecimal(s) / totalItensPorPagina;

			var rTemp = (int)calculo;
			decimal resto = calculo - rTemp;

			r += rTemp;

			if (resto > 0)
				r += 1;

			return r;
		}

		/// <summary>
		/// Hands unassigned item rows to pages. The pages are the NotaFiscal rows whose
		/// TotalPaginas is still empty, as GerarIdentificacaoNota leaves them. Each page gets
		/// totalPagina and then claims up to totalItensPorPagina items whose IdNotaFiscal is empty,
		/// in view order. Items left over after all pages stay unassigned.
		/// </summary>
		private void CorrigirItensNota(int totalPagina)
		{

			using (var dvItens = new DataView(dsNFSeDanfe.Itens))
			{
				dvItens.RowFilter = "IdNotaFiscal = ''";

				using (var dv = new DataView(dsNFSeDanfe.NotaFiscal))
				{

					dv.RowFilter = "TotalPaginas = ''";

					// The loop runs over a ToTable copy rather than the filtered view, so setting
					// TotalPaginas does not change the collection being enumerated.
					using (var dt = dv.ToTable())
					{

						foreach (DataRow dr in dt.Rows)
						{
							var row = dsNFSeDanfe.NotaFiscal.FindByIdNotaFiscal(dr["IdNotaFiscal"].ToString());

							row.BeginEdit();
							row.TotalPaginas = totalPagina.ToString();
							row.EndEdit();
							row.AcceptChanges();

							// The item view's filter is live. Once a page writes its IdNotaFiscal,
							// those rows leave the view, so this fresh copy holds only the items
							// the next page can take.
							var tabelaItens = dvItens.ToTable();
							var contador = 0;
							foreach (DataRow linhaItem in tabelaItens.Rows)
							{

								if (contador >= totalItensPorPagina)
									break;

								// Find takes the key values in primary-key column order, IdServico
								// then IdNotaFiscal. The empty IdNotaFiscal read from the copy
								// still matches the live row, because it has not been reassigned
								// yet.
								var pk = new object[] { linhaItem["IdServico"].ToString(), linhaItem["IdNotaFiscal"].ToString() };
								var rowItens = (DsDanfeNFSe.ItensRow)dsNFSeDanfe.Itens.Rows.Find(pk);

								rowItens.BeginEdit();
								rowItens.IdNotaFiscal = row.IdNotaFiscal;
								rowItens.EndEdit();
								// AcceptChanges commits each edit at once, so the row is left
								// Unchanged in the data set.
								rowItens.AcceptChanges();

								contador++;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Obtem o total de paginas do ixvinia_servico
		/// </summary>
		/// <param name="elItens"></param>
		/// <param name="elVencimentos"></param>
		/// <param name="dadosAdicionais"></param>
		/// <returns></returns>
		private int ObterTotalPaginasIxvinia(XElement elItens, XElement elVencimentos, string dadosAdicionais)
		{
			// r counts every child element of both containers plus the lines of dadosAdicionais.
			// Literal backslash-n is replaced before splitting, which gives the same number of
			// pieces GerarItensNota turns into rows.
			var r = 0;
			var s = 1;

			if (elItens != null)
				r = elItens.Elements().Count();

			if (elVencimentos != null)
				r += elVencimentos.Elements().Count();

			if (!string.IsNullOrEmpty(dadosAdicionais))
			{
				var temp = dadosAdicionais.Replace("\\n", "\n").Split('\n');
				r += temp.Length;
			}

			// Repeated subtraction gives the ceiling of r over totalItensPorPagina, with a minimum
			// of 1. With 10 per page, r=25 drops to 15 and then 5 and returns 3; r=20 stops at 10
			// and returns 2; r=0 returns 1.
			while (r > totalItensPorPagina)
			{
				s++;
				r -= totalItensPorPagina;
			}

			return s;
		}

		/// <summary>
		/// Gera o objeto itens da nota
		/// </summary>
		/// <param name="elIxviniaItens"></param>
		/// <param name="elIxviniaVencimentos"></param>
		/// <param name="dadosAdicionais"></param>
		/// <param name="IdNotaFiscal"></param>
		private void GerarItensNota(XElement elIxviniaItens, XElement elIxviniaVencimentos, string dadosAdicionais, ushort IdNotaFiscal)
		{
			// elIxviniaItens must not be null, because Elements is called on it directly. One
			// running idServico numbers the items, then the duplicatas, then the extra-text lines,
			// so all of them share one sequence in that order.
			IEnumerable<XElement> ie = elIxviniaItens.Elements(XName.Get("Ixvinia_Item", xmlnsHost));
			var idServico = 0;

			foreach (XElement e in ie)
			{
				var rowItens = dsNFSeDanfe.Itens.NewItensRow();

				idServico++;
				rowItens.IdNotaFiscal = string.Empty;
				rowItens.IdServico = idServico.ToString();
				rowItens.Discriminacao = TratarCampo(e.Element(XName.Get("Descricao", xmlnsHost)), TipoCampo.Texto);
				rowItens.Quantidade = TratarCampo(e.Element(XName.Get("Quantidade", xmlnsHost)), TipoCampo.NumeroInteiro);
				rowItens.ValorUnitario = TratarCampo(e.Element(XName.Get("ValorUnitario", xmlnsHost)), TipoCampo.NumeroValor);
				rowItens.ValorTotal = TratarCampo(e.Element(XName.Get("ValorTotal", xmlnsHost)), TipoCampo.NumeroValor);
				dsNFSeDanfe.Itens.AddItensRow(rowItens);
			}

			if (elIxviniaVencimentos != null)
			{
				var ieVencimento = elIxviniaVencimentos.Elements(XName.Get("Ixvinia_Duplicata", xmlnsHost));

				foreach (var eVencimento in ieVencimento)
				{
					var rowItens = dsNFSeDanfe.Itens.NewItensRow();

					idServico++;
					rowItens.IdNotaFiscal = string.Empty;
					rowItens.IdServico = idServico.ToString();
					rowItens.Discriminacao = TratarCampo(eVencimento.Element(XName.Get("Ixvinia_NumTitulo", xmlnsHost)), TipoCampo.Texto);
					// For a duplicata, Discriminacao carries the title number, ValorUnitario the
					// due date formatted as dd/MM/yyyy, and ValorTotal the amount. Quantidade is
					// not set.
					rowItens.ValorUnitario = TratarCampo(eVencimento.Element(XName.Get("Ixvinia_Vencimento", xmlnsHost)), TipoCampo.Data, "dd/MM/yyyy");
					rowItens.ValorTotal = TratarCampo(eVencimento.Element(XName.Get("Ixvinia_Valor", xmlnsHost)), TipoCampo.NumeroValor);
					dsNFSeDanfe.Itens.AddItensRow(rowItens);
				}
			}

			if (!string.IsNullOrEmpty(dadosAdicionais))
			{
				// The text is split on real line breaks first, and each piece again on literal
				// backslash-n. Every resulting piece becomes a row with only Discriminacao filled,
				// empty pieces included.
				var dadosAdicionaisInf = dadosAdicionais.Split('\n');

				foreach (string dadosAdicionaisTemp in dadosAdicionaisInf)
				{
					var dadosAdicionaisLa = dadosAdicionaisTemp.Replace("\\n", "\n");
					String[] spliter = dadosAdicionaisLa.Split('\n');

					if (spliter.Length > 1)
					{
						foreach (string spliterStr in spliter)
						{
							var rowItens = dsNFSeDanfe.Itens.NewItensRow();

							idServico++;
							rowItens.IdNotaFiscal = string.Empty;
							rowItens.IdServico = idServico.ToString();
							rowItens.Discriminacao = spliterStr;
							rowItens.Quantidade = string.Empty;
							rowItens.ValorUnitario = string.Empty;
							rowItens.ValorTotal = string.Empty;
							dsNFSeDanfe.Itens.AddItensRow(rowItens);
						}
					}
					else
					{
						var rowItens = dsNFSeDanfe.Itens.NewItensRow();

						idServico++;
						rowItens.IdNotaFiscal = string.Empty;
						rowItens.IdServico = idServico.ToString();
						rowItens.Discriminacao = dadosAdicionaisTemp;
						rowItens.Quantidade = string.Empty;
						rowItens.ValorUnitario = string.Empty;
						rowItens.ValorTotal = string.Empty;
						dsNFSeDanfe.Itens.AddItensRow(rowItens);
					}
				}
			}
		}

		/// <summary>
		/// Keeps the discriminacao lines that do not become items elsewhere. Empty lines and
		/// quantity lines are dropped, and so are lines containing vencimento when a duplicata
		/// container is present. Kept lines are joined with AppendLine, so the result ends with a
		/// line break whenever any line is kept. Whitespace-only lines are kept, since only empty
		/// ones are skipped.
		/// </summary>
		private string ObterObservacoes(string discriminacao, XElement elIxviniaVencimentos)
		{
			discriminacao = discriminacao.Replace("\\n", "\n");
			var arrayItens = discriminacao.Split('\n');
			var sb = new StringBuilder();

			foreach (var item in arrayItens)
			{
				if (string.IsNullOrEmpty(item))
				{
					continue;
				}

				// The vencimento test matches the word anywhere in the line, because Substring(0,
				// item.Length) covers the whole line. This differs from the starts-with test used
				// when items are built.
				if (item.ToLower().Contains("qt:") || item.ToLower().Contains("qtde:"))
				{
					continue;
				}
				else if (item.ToLower().Substring(0, item.Length).Trim().Contains("vencimento") && elIxviniaVencimentos != null)
				{
					continue;
				}

				sb.AppendLine(item);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Each brace becomes a line break and then every line break is removed. The result is the
		/// input with braces and newline characters deleted: "{a}\nb" gives "ab". Carriage returns
		/// are kept.
		/// </summary>
		private string RemoverChavesColchetes(string textoOriginal)
		{
			var r = textoOriginal.Replace("{", "\n").Replace("}", "\n").Replace("\n", "").Replace("\n", "");
			return r;
		}

		/// <summary>
		/// Distributes items to pages the same way CorrigirItensNota does. Both the first-page
		/// branch and the later-page branch stop at totalItensPorPagina items per page.
		/// </summary>
		private void CorrigirItemRPS(int totalPagina)
		{

			using (var dvItens = new DataView(dsNFSeDanfe.Itens))
			{
				dvItens.RowFilter = "IdNotaFiscal = ''";

				using (var dv = new DataView(dsNFSeDanfe.NotaFiscal))
				{

					dv.RowFilter = "TotalPaginas = ''";

					using (var dt = dv.ToTable())
					{

						foreach (DataRow dr in dt.Rows)
						{
							var row = dsNFSeDanfe.NotaFiscal.FindByIdNotaFiscal(dr["IdNotaFiscal"].ToString());

							row.BeginEdit();
							row.TotalPaginas = totalPagina.ToString();
							row.EndEdit();
							row.AcceptChanges();

							var tabelaItens = dvItens.ToTable();
							var contador = 0;
							foreach (DataRow linhaItem in tabelaItens.Rows)
							{
								if (row.Pagina.Equals("1"))
								{
									if (contador >= totalItensPorPagina)
										break;

								}
								else
								{
									if (contador >= totalItensPorPagina)
										break;
								}

								// This lookup passes IdServico and the still empty IdNotaFiscal as the key values.
								var rowItens = (DsDanfeNFSe.ItensRow)dsNFSeDanfe.Itens.Rows.Find(new object[] { linhaItem["IdServico"].ToString(), linhaItem["IdNotaFiscal"].ToString() });

								rowItens.BeginEdit();
								rowItens.IdNotaFiscal = row.IdNotaFiscal;
								rowItens.EndEdit();
								rowItens.AcceptChanges();

								contador++;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Looks up a child element without failing on a missing parent: a null element returns
		/// null instead of throwing.
		/// </summary>
		private XElement GetElement(String elementName, XElement element, String xmlns)
		{
			if (element == null) return null;
			return element.Element(XName.Get(elementName, xmlns));
		}

		/// <summary>
		/// Copies header values from the element into instance fields. A null element leaves all of
		/// them unchanged.
		/// </summary>
		private void SetarDadosPrincipais(XElement element)
		{
			if (element != null)
			{
				this.MunicipioPrestador = TratarCampo(element.Element(XName.Get("Ixvinia_MunicipioPrestador", xmlnsHost)), TipoCampo.Texto);
				this.DescricaoTributacao = TratarCampo(element.Element(XName.Get("Ixvinia_DescricaoTributacao", xmlnsHost)), TipoCampo.Texto);
				this.MunicipioTomador = TratarCampo(element.Element(XName.Get("Ixvinia_MunicipioTomador", xmlnsHost)), TipoCampo.Texto);
				this.CodigoTomador = TratarCampo(element.Element(XName.Get("Ixvinia_CodigoTomador", xmlnsHost)), TipoCampo.Texto);
				this.LocalPrestacao = TratarCampo(element.Element(XName.Get("Ixvinia_LocalPrestacao", xmlnsHost)), TipoCampo.Texto);
				// The dot is replaced with a comma before parsing with the current culture. If the
				// element is missing or the parse fails, TryParse sets ValorLiquidoNFSe to 0.
				Decimal.TryParse(element.Element(XName.Get("Ixvinia_ValorLiquidoNFSe", xmlnsHost))?.Value.Replace('.', ','), out this.ValorLiquidoNFSe);
				this.Discriminacao = TratarCampo(element.Element(XName.Get("Ixvinia_Discriminacao", xmlnsHost)), TipoCampo.Texto);
				var stTemp = TratarCampo(element.Element(XName.Get("Ixvinia_NFSeCancelada", xmlnsHost)), TipoCampo.Texto);
				// An empty value means not cancelled. Otherwise Convert.ToBoolean accepts True or
				// False in any case and throws FormatException on any other text.
				this.NFSeCancelada = !string.IsNullOrEmpty(stTemp) && Convert.ToBoolean(stTemp);
			}
		}

		private void GerarNotaRps(
			ref DadosRps dados)
		{
			// tipoPagina is instance state read while the page rows are generated. It starts as
			// Normal, which is what a single page keeps.
			tipoPagina = TipoPagina.Normal;

			var totalPaginas = 0;

			// The page count must come from the same source the items are built from: the Ixvinia
			// elements when present, otherwise the discriminacao text. With neither, totalPaginas
			// stays 0, no extra pages are generated and CorrigirItensNota writes 0 as the total.
			if (dados.elIxviniaItens != null)
				totalPaginas = ObterTotalPaginasIxvinia(dados.elIxviniaItens, dados.elIxviniaCobranca, dados.dadosAdicionais);
			else
			{
				if (!string.IsNullOrEmpty(dados.discriminacao))
					totalPaginas = ObterTotalPaginas(dados.discriminacao);
			}

			// With more than one page, pages 1 to n-1 are generated with Ultima and the last page
			// switches back to Normal inside the loop.
			if (totalPaginas > 1)
				tipoPagina = TipoPagina.Ultima;

			this.ListaIdNotaFiscal.Add((int)dados.IdNotaFiscal);
			GerarIdentificacaoNota(1, ref dados);
			GerarPrestador(ref dados);
			GerarTomador(ref dados);
			GerarDadosServico(ref dados);

			// Items are created only once, in the first page's pass. Later pages add only
			// identification, party, service and value rows.
			if (dados.elIxviniaItens != null)
				CriarItensIxvinia(ref dados);
			else
				CriarItensDiscriminacao(ref dados);

			GerarDadosValores(ref dados);

			for (var i = 2; i <= totalPaginas; i++)
			{
				// Each extra page gets a NotaFiscal id one above the previous page. Because dados
				// is passed by ref, the caller sees the id of the final page afterwards.
				++dados.IdNotaFiscal;

				this.ListaIdNotaFiscal.Add((int)dados.IdNotaFiscal);

				if (i == totalPaginas)
					tipoPagina = TipoPagina.Normal;

				GerarIdentificacaoNota(i, ref dados);
				GerarPrestador(ref dados);
				GerarTomador(ref dados);
				GerarDadosServico(ref dados);
				GerarDadosValores(ref dados);
			}

			// corrigir dados dos itens de acordo com o total de paginas
			CorrigirItensNota(totalPaginas);
		}

		/// <summary>
		/// Adds the NotaFiscal row for one page with TotalPaginas empty, which is the marker
		/// CorrigirItensNota filters on, along with its identification row. Numero is fixed at 0,
		/// CodigoVerificacao at a preview text and DataEmissao at the current date.
		/// </summary>
		private void GerarIdentificacaoNota(int pagina, ref DadosRps dados)
		{
			var elIdentificacaoRps = dados.elRps.Element(XName.Get("IdentificacaoRps", xmlnsHost));
			var row = this.dsNFSeDanfe.NotaFiscal.NewNotaFiscalRow();

			row.IdNotaFiscal = dados.IdNotaFiscal.ToString();
			row.TotalPaginas = string.Empty;
			row.Pagina = pagina.ToString();
			this.dsNFSeDanfe.NotaFiscal.AddNotaFiscalRow(row);

			var identificacaoRow = this.dsNFSeDanfe.IdentificacaoNF.NewIdentificacaoNFRow();

			identificacaoRow.IdNotaFiscal = dados.IdNotaFiscal.ToString();
			identificacaoRow.Numero = "0";
			identificacaoRow.CodigoVerificacao = "PRÉ VISUALIZACAO";
			identificacaoRow.DataEmissao = DateTime.Now.ToShortDateString();
			identificacaoRow.RegimeEspecialTributacao = TratarCampo(dados.elInfDecPrestacao.Element(XName.Get("RegimeEspecialTributacao", xmlnsHost)), TipoCampo.NumeroInteiro);
			identificacaoRow.IncentivadorCultural = TratarCampo(dados.elInfDecPrestacao.Element(XName.Get("IncentivoFiscal", xmlnsHost)), TipoCampo.NumeroInteiro);
			identificacaoRow.Serie = TratarCampo(elIdentificacaoRps.Element(XName.Get("Serie", xmlnsHost)), TipoCampo.Texto);
			identificacaoRow.Tipo = TratarCampo(elIdentificacaoRps.Element(XName.Get("TipoRps", xmlnsHost)), TipoCampo.NumeroInteiro);
			identificacaoRow.NumeroRps = TratarCampo(elIdentificacaoRps.Element(XName.Get("Numero", xmlnsHost)), TipoCampo.NumeroInteiro);

			var dataTemp = TratarCampo(dados.elRps.Element(XName.Get("DataEmissao", xmlnsHost)), TipoCampo.Data);
			DateTime dtTemp;

			if (!DateTime.TryParse(dataTemp, out dtTemp))
				dtTemp = DateTime.Now;

			// Competencia is the month and year of the RPS DataEmissao, falling back to the
			// current date when that cannot be parsed. A March emission gives 03/ followed by the
			// four-digit year.
			identificacaoRow.Competencia = dtTemp.Month.ToString("00") + "/" + dtTemp.Year.ToString("0000");
			dsNFSeDanfe.IdentificacaoNF.AddIdentificacaoNFRow(identificacaoRow);
		}

		private void GerarPrestador(ref DadosRps dados)
		{
			// The address element must exist, because it is dereferenced without a check. Name,
			// logo, CNPJ and municipal registration come from UmEmitente, while the address, phone
			// and e-mail come from the XML.
			var elEn = dados.elPrestador.Element(XName.Get("Ixvinia_EnderecoPrestador", xmlnsHost));

			var r_TipoLogradouro = TratarCampo(elEn.Element(XName.Get("Ixvinia_TipoLogradouro", xmlnsHost)), TipoCampo.Texto);
			var r_Logradouro = TratarCampo(elEn.Element(XName.Get("Ixvinia_Logradouro", xmlnsHost)), TipoCampo.Texto);
			var r_DDD = TratarCampo(dados.elPrestador.Element(XName.Get("Ixvinia_DDDPrestador", xmlnsHost)), TipoCampo.Texto);
			var r_Telefone = TratarCampo(dados.elPrestador.Element(XName.Get("Ixvinia_TelefonePrestador", xmlnsHost)), TipoCampo.Texto);

			var r_Endereco = r_TipoLogradouro + " " + r_Logradouro;
			// The phone is built as (DDD) number even when either part is empty, which yields "()
			// " at minimum.
			var r_TelComDDD = "(" + r_DDD + ") " + r_Telefone;

			var row = this.dsNFSeDanfe.Prestador.NewPrestadorRow();

			row.IdNotaFiscal = dados.IdNotaFiscal.ToString();
			row.Imagem = this.UmEmitente.Logotipo;
			row.RazaoSocial = this.UmEmitente.RazaoSocial;
			// Convert.ToInt64 throws FormatException on CNPJ text that is not a number. The custom
			// format pads the value to 14 digits and groups them as 2.3.3/4-2, restoring leading
			// zeros.
			row.Cnpj = Convert.ToInt64(this.UmEmitente.CNPJ).ToString(@"00\.000\.000\/0000\-00");
			row.InscricaoMunicipal = this.UmEmitente.InscricaoMunicipal;
			row.Endereco = r_Endereco;
			row.Numero = TratarCampo(elEn.Element(XName.Get("Ixvinia_Numero", xmlnsHost)), TipoCampo.Texto);
			row.Complemento = TratarCampo(elEn.Element(XName.Get("Ixvinia_Complemento", xmlnsHost)), TipoCampo.Texto);
			row.Bairro = TratarCampo(elEn.Element(XName.Get("Ixvinia_Bairro", xmlnsHost)), TipoCampo.Texto);
			row.Cep = TratarCampo(elEn.Element(XName.Get("Ixvinia_Cep", xmlnsHost)), TipoCampo.NumeroInteiro, "D8", "##.###-###");
			row.CodMunicipio = TratarCampo(elEn.Element(XName.Get("Ixvinia_Cidade", xmlnsHost)), TipoCampo.Texto);
			row.Uf = TratarCampo(elEn.Element(XName.Get("Ixvinia_UF", xmlnsHost)), TipoCampo.Texto);
			row.Telefone = r_TelComDDD;
			row.Email = TratarCampo(elEn.Element(XName.Get("Ixvinia_Email", xmlnsHost)), TipoCampo.Texto);
			dsNFSeDanfe.Prestador.AddPrestadorRow(row);
		}

		private void GerarTomador(
			ref DadosRps dados)
		{
			// Adds one tomador row per page id, so each page carries its own copy. elTomador must
			// not be null. Telefone and Email stay unset when Contato is absent.
			var row = this.dsNFSeDanfe.Tomador.NewTomadorRow();
			var elIdentificacaoTomador = dados.elTomador.Element(XName.Get("IdentificacaoTomador", xmlnsHost));
			var elCpfCnpj = elIdentificacaoTomador?.Element(XName.Get("CpfCnpj", xmlnsHost));
			var elEndereco = dados.elTomador.Element(XName.Get("Endereco", xmlnsHost));
			var elContato = dados.elTomador.Element(XName.Get("Contato", xmlnsHost));

			row.IdNotaFiscal = dados.IdNotaFiscal.ToString();
			row.RazaoSocial = TratarCampo(dados.elTomador.Element(XName.Get("RazaoSocial", xmlnsHost)), TipoCampo.Texto);
			row.InscricaoMunicipal = TratarCampo(elIdentificacaoTomador?.Element(XName.Get("InscricaoMunicipal", xmlnsHost)), TipoCampo.Texto);
			row.Endereco = TratarCampo(elEndereco.Element(XName.Get("Endereco", xmlnsHost)), TipoCampo.Texto);
			row.Numero = TratarCampo(elEndereco.Element(XName.Get("Numero", xmlnsHost)), TipoCampo.Texto);
			row.Complemento = TratarCampo(elEndereco.Element(XName.Get("Complemento", xmlnsHost)), TipoCampo.Texto);
			row.Bairro = TratarCampo(elEndereco.Element(XName.Get("Bairro", xmlnsHost)), TipoCampo.Texto);
			row.CodMunicipio = TratarCampo(elEndereco.Element(XName.Get("Ixvinia_Cidade", xmlnsHost)), TipoCampo.Texto);
			row.Cep = TratarCampo(elEndereco.Element(XName.Get("Cep", xmlnsHost)), TipoCampo.NumeroInteiro, "D8", "##.###-###");
			row.Uf = TratarCampo(elEndereco.Element(XName.Get("Uf", xmlnsHost)), TipoCampo.Texto);

			// Cpf takes precedence when both are present. Endereco must exist, because it is
			// dereferenced without a check. IdentificacaoTomador and Contato are optional.
			if (elCpfCnpj?.Element(XName.Get("Cpf", xmlnsHost)) != null)
				row.CNPJ_CPF = TratarCampo(elCpfCnpj.Element(XName.Get("Cpf", xmlnsHost)), TipoCampo.NumeroInteiro, "D11", "###.###.###-##");
			else
				row.CNPJ_CPF = TratarCampo(elCpfCnpj?.Element(XName.Get("Cnpj", xmlnsHost)), TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##");

			if (elContato != null)
			{
				row.Telefone = TratarCampo(elContato.Element(XName.Get("Telefone", xmlnsHost)), TipoCampo.Texto);
				row.Email = TratarCampo(elContato.Element(XName.Get("Email", xmlnsHost)), TipoCampo.Texto);
			}

			dsNFSeDanfe.Tomador.AddTomadorRow(row);
		}

	}
}
