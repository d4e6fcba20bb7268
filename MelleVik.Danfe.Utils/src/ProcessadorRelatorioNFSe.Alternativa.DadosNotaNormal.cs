/*
 * Fills the typed report DataSet dsNFSeDanfe from NFSe XML. Each Gerar* method creates one or more
 * rows and keys them by IdNotaFiscal, so the Tomador, Servico, Valores, Itens, Prestador,
 * NotaFiscal and IdentificacaoNF tables can be joined. One group of methods reads a note's own
 * elements in e.xmlns together with Ixvinia_ elements in xmlnsHost. A second group reads RPS
 * elements with no namespace. GerarDadosUnificados drives the unified layout: it builds the full
 * description, works out the page count and then emits a set of rows for each page. The methods
 * share the instance field tipoPagina, which decides whether the Valores amounts hold numbers or
 * textoAsterisco.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using BarcodeLib;
using System.Drawing.Imaging;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Danfe.Utils
{
    /// <summary>
    /// Classe responsável por carregar o dataset de NFSe de acordo com os parâmetros informados.
    /// </summary>
    public partial class ProcessadorRelatorioNFSe : IDisposable
    {
        /// <summary>
        /// Decides how a Valores row is filled. On an Ultima page every amount is set to
        /// textoAsterisco. On a Normal page the amounts are parsed from the XML. For a multi-page
        /// unified note, GerarDadosUnificados marks every page before the last as Ultima and the
        /// last page as Normal.
        /// </summary>
        private enum TipoPagina
        {
            Normal,
            Ultima,
        }

        /// <summary>
        /// Holds the elements of one normal note and the namespace used to look up their children.
        /// It is passed by ref so that the tomador, service and item methods all read the same
        /// elements. idNotaFiscal, converted to a string, becomes the key written into every row
        /// they create.
        /// </summary>
        private struct DadosNotaNormal
        {
            public XElement elTomador;
            public XElement elServico;
            public XElement elValoresNFse;
            public ushort idNotaFiscal;
            public int quantidadePaginas;
            public string xmlns;
        }

        /// <summary>
        /// Holds the elements of an RPS note. Children of rootAutorizado and elItens are read
        /// without a namespace, while the Ixvinia_ elements are read in xmlnsHost. idRps becomes
        /// the IdNotaFiscal of every row.
        /// </summary>
        private struct DadosNotaRps
        {
            public XElement elIxviniaIdentificacao, elIxviniaDadosPrestador, elItens, rootAutorizado;
            public ushort idRps;
            public string xmlns;
        }

        /// <summary>
        /// Carries the id of the page being generated. GerarDadosUnificados increments it once for
        /// each extra page, so consecutive pages get consecutive ids.
        /// </summary>
        private struct DadosPaginaUnificada
        {
            public ushort idNotaFiscal;
        }

        /// <summary>
        /// Holds the note element, the unified root, which is searched for Ixvinia_ elements in
        /// xmlnsHost, and the note namespace.
        /// </summary>
        private struct DadosNotaUnificada
        {
            public XElement elNotaFiscal;
            public XElement rootUnificado;
            public string xmlns;
        }

        #region Preenchimento de Dados do Relatorio Normal

        /// <summary>
        /// Builds one Tomador row from e.elTomador. Endereco and IdentificacaoTomador/CpfCnpj are
        /// dereferenced without a null check, so the XML must contain them. Contato is optional and
        /// is checked before use.
        /// </summary>
        private void GerarDadosTomador(XElement elIxviniaIdentificacao, ref DadosNotaNormal e)
        {
            DsDanfeNFSe.TomadorRow umTomador = this.dsNFSeDanfe.Tomador.NewTomadorRow();
            var elEnderecoTomador = e.elTomador.Element(XName.Get("Endereco", e.xmlns));
            var elIdentTomador = e.elTomador.Element(XName.Get("IdentificacaoTomador", e.xmlns));
            var elCpfCnpjTomador = elIdentTomador.Element(XName.Get("CpfCnpj", e.xmlns));
            var elContatoTomador = e.elTomador.Element(XName.Get("Contato", e.xmlns));

            umTomador.IdNotaFiscal = e.idNotaFiscal.ToString();
            umTomador.RazaoSocial = TratarCampo(e.elTomador.Element(XName.Get("RazaoSocial", e.xmlns)), TipoCampo.Texto);
            umTomador.InscricaoMunicipal = TratarCampo(e.elTomador.Element(XName.Get("InscricaoMunicipal", e.xmlns)), TipoCampo.Texto);
            umTomador.Endereco = TratarCampo(elEnderecoTomador.Element(XName.Get("Endereco", e.xmlns)), TipoCampo.Texto);
            umTomador.Numero = TratarCampo(elEnderecoTomador.Element(XName.Get("Numero", e.xmlns)), TipoCampo.Texto);
            umTomador.Complemento = TratarCampo(elEnderecoTomador.Element(XName.Get("Complemento", e.xmlns)), TipoCampo.Texto);
            umTomador.Bairro = TratarCampo(elEnderecoTomador.Element(XName.Get("Bairro", e.xmlns)), TipoCampo.Texto);
            // The D8 width matches the eight '#' of the CEP mask. Likewise D11 and D14 match the
            // eleven and fourteen '#' of the CPF and CNPJ masks used below.
            umTomador.Cep = TratarCampo(elEnderecoTomador.Element(XName.Get("Cep", e.xmlns)), TipoCampo.NumeroInteiro, "D8", "##.###-###");
            umTomador.Uf = TratarCampo(elEnderecoTomador.Element(XName.Get("Uf", e.xmlns)), TipoCampo.Texto);
            // A non-empty MunicipioTomador takes precedence over the CodigoMunicipio element of
            // the XML.
            if(!string.IsNullOrEmpty(this.MunicipioTomador))
                umTomador.CodMunicipio = this.MunicipioTomador;
            else
                umTomador.CodMunicipio = TratarCampo(elEnderecoTomador.Element(XName.Get("CodigoMunicipio", e.xmlns)), TipoCampo.Texto);

            // This runs after RazaoSocial is read, so the code is appended to the XML name. For
            // example, "Cliente" with code "123" becomes "Cliente - (123)".
            if(!string.IsNullOrEmpty(CodigoTomador))
                umTomador.RazaoSocial = $"{umTomador.RazaoSocial} - ({CodigoTomador})";

            // A Cpf element wins if one is present. Otherwise Cnpj is read and masked as a
            // 14-digit number.
            if (elCpfCnpjTomador.Element(XName.Get("Cpf", e.xmlns)) != null)
                umTomador.CNPJ_CPF = TratarCampo(elCpfCnpjTomador.Element(XName.Get("Cpf", e.xmlns)), TipoCampo.NumeroInteiro, "D11", "###.###.###-##");
            else
                umTomador.CNPJ_CPF = TratarCampo(elCpfCnpjTomador.Element(XName.Get("Cnpj", e.xmlns)), TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##");
            if (elContatoTomador != null)
            {
                umTomador.Telefone = TratarCampo(elContatoTomador.Element(XName.Get("Telefone", e.xmlns)), TipoCampo.Texto);
                umTomador.Email = TratarCampo(elContatoTomador.Element(XName.Get("Email", e.xmlns)), TipoCampo.Texto);
            }
            // The row is added only after every field is set, so each call adds exactly one
            // Tomador row.
            this.dsNFSeDanfe.Tomador.AddTomadorRow(umTomador);
        }

        /// <summary>
        /// Adds one Servico row and one Valores row for the note, both with IdServico equal to the
        /// note id. tipoPagina chooses between asterisks and the parsed amounts.
        /// </summary>
        private void GerarDadosServico(XElement elIxviniaIdentificacao, TipoPagina tipoPagina, ref DadosNotaNormal e)
        {
            DsDanfeNFSe.ServicoRow umServico = this.dsNFSeDanfe.Servico.NewServicoRow();
            var elValoresServico = e.elServico.Element(XName.Get("Valores", e.xmlns));

            umServico.IdNotaFiscal = e.idNotaFiscal.ToString();
            umServico.IdServico = e.idNotaFiscal.ToString();
            // ItemListaServico and CodigoCnae are treated as integers, while the municipality is
            // read as text from the host identification element.
            umServico.ItemListaServico = TratarCampo(e.elServico.Element(XName.Get("ItemListaServico", e.xmlns)), TipoCampo.NumeroInteiro);
            umServico.DescricaoTributacao = this.DescricaoTributacao;
            umServico.CodCnae = TratarCampo(e.elServico.Element(XName.Get("CodigoCnae", e.xmlns)), TipoCampo.NumeroInteiro);
            umServico.CodigoTributacaoMunicipio = string.Empty;
            // Ixvinia_ elements live in xmlnsHost, not in the note's own namespace.
            umServico.CodigoMunicipio = TratarCampo(elIxviniaIdentificacao.Element(XName.Get("Ixvinia_LocalPrestacao", xmlnsHost)), TipoCampo.Texto);
            this.dsNFSeDanfe.Servico.AddServicoRow(umServico);

            DsDanfeNFSe.ValoresRow umValor = this.dsNFSeDanfe.Valores.NewValoresRow();
            umValor.IdNotaFiscal = e.idNotaFiscal.ToString();
            umValor.IdServico = e.idNotaFiscal.ToString();
            // IssRetido is taken from the XML on every page, including Ultima pages, whose amounts
            // are masked below.
            umValor.IssRetido = TratarCampo(e.elServico.Element(XName.Get("IssRetido", e.xmlns)), TipoCampo.NumeroInteiro);

            // On an Ultima page every monetary column holds textoAsterisco, so the amounts appear
            // only on the Normal page.
            if (tipoPagina == TipoPagina.Ultima)
            {
                umValor.ValorPis = textoAsterisco;
                umValor.ValorCofins = textoAsterisco;
                umValor.ValorCsll = textoAsterisco;
                umValor.ValorInss = textoAsterisco;
                umValor.ValorDeducoes = textoAsterisco;
                umValor.ValorIr = textoAsterisco;
                umValor.ValorIssRetido = textoAsterisco;
                umValor.ValorLiquidoNfse = textoAsterisco;
                umValor.ValorIss = textoAsterisco;
                umValor.ValorPis = textoAsterisco;
                umValor.ValorServicos = textoAsterisco;
                umValor.DescontoCondicionado = textoAsterisco;
                umValor.DescontoIncondicionado = textoAsterisco;
                umValor.BaseCalculo = textoAsterisco;
                umValor.Aliquota = textoAsterisco;
                umValor.OutrasRetencoes = textoAsterisco;
            }
            else
            {
                // Aliquota and ValorIss come from Servico/Valores, whereas BaseCalculo and
                // ValorLiquidoNfse come from the separate ValoresNfse element.
                string aliquota = TratarCampo(elValoresServico.Element(XName.Get("Aliquota", e.xmlns)), TipoCampo.NumeroValor);
                string valorServico = TratarCampo(elValoresServico.Element(XName.Get("ValorServicos", e.xmlns)), TipoCampo.NumeroValor);
                string valorIss = TratarCampo(elValoresServico.Element(XName.Get("ValorIss", e.xmlns)), TipoCampo.NumeroValor);
                string baseCalculo = TratarCampo(e.elValoresNFse.Element(XName.Get("BaseCalculo", e.xmlns)), TipoCampo.NumeroValor);
                string valorLiquido = TratarCampo(e.elValoresNFse.Element(XName.Get("ValorLiquidoNfse", e.xmlns)), TipoCampo.NumeroValor);

                decimal vAliquota = 0;
                // The dot is swapped for a comma before parsing, so the parse relies on the
                // current culture reading ',' as the decimal separator. When TryParse fails, the
                // out value is 0, so an empty or malformed field shows as 0,00.
                decimal.TryParse(aliquota.Replace('.', ','), out vAliquota);
                decimal vValorServico = 0;
                decimal.TryParse(valorServico.Replace('.', ','), out vValorServico);
                decimal vValorIss = 0;
                decimal.TryParse(valorIss.Replace('.', ','), out vValorIss);
                decimal vBaseCalculo = 0;
                decimal.TryParse(baseCalculo.Replace('.', ','), out vBaseCalculo);
                decimal vValorLiquido = 0;
                decimal.TryParse(valorLiquido.Replace('.', ','), out vValorLiquido);

                // These taxes and retentions are fixed text rather than values read from the XML.
                umValor.ValorPis = "0,00";
                umValor.ValorCofins = "0,00";
                umValor.ValorInss = "0,00";
                umValor.ValorCsll = "0,00";
                umValor.ValorDeducoes = "0,00";
                umValor.ValorIr = "0,00";
                umValor.ValorIssRetido = "0,00";

                // "N2" formats with the current culture's group and decimal separators. With a ','
                // decimal culture, 1234,5 becomes "1.234,50".
                umValor.ValorLiquidoNfse = vValorLiquido.ToString("N2");
                umValor.ValorIss = vValorIss.ToString("N2");
                umValor.ValorPis = "0,00";
                // ValorServicos shows the same formatted text as the net value.
                umValor.ValorServicos = umValor.ValorLiquidoNfse;
                umValor.DescontoCondicionado = "0,00";
                umValor.DescontoIncondicionado = "0,00";
                umValor.BaseCalculo = vBaseCalculo.ToString("N2");
                umValor.Aliquota = vAliquota.ToString("N2");
                umValor.OutrasRetencoes = "0,00";
            }

            this.dsNFSeDanfe.Valores.AddValoresRow(umValor);
        }

        /// <summary>
        /// Splits the description into lines and turns each non-blank line into one or more Itens
        /// rows. When SepararDescricaoValor is on, quantity and price lines are cut into columns
        /// and "vencimento" lines are expanded into one row per date/amount pair. ObterTotalPaginas
        /// counts rows with the same branches, so the two methods must stay in step.
        /// </summary>
        private void GerarDadosItens(string descricao, ref DadosNotaNormal e)
        {
            string descNota = RemoverChavesColchetes(descricao);
            // Converts the two-character sequence backslash-n into a real newline, so both escaped
            // and real line breaks split the text.
            descNota = descNota.Replace("\\n", "\n");
            string[] arrayDesc = descNota.Split('\n');

            bool adicionado;
            // multNfse numbers the rows in order, starting at 1. It is stored as IdServico, and
            // IdNotaFiscal is left empty on these rows.
            Int32 multNfse = 1;
            foreach (var linha in arrayDesc)
            {
                adicionado = false;
                // Blank and whitespace-only lines produce no row and do not advance multNfse.
                if (string.IsNullOrEmpty(linha) || string.IsNullOrWhiteSpace(linha))
                    continue;
                var umItens = this.dsNFSeDanfe.Itens.NewItensRow();
                umItens.IdNotaFiscal = string.Empty;
                umItens.IdServico = multNfse.ToString();
                if (UmEmitente.ConfigDanfse.SepararDescricaoValor)
                {
                    // The label match is case-insensitive. A line containing "qtde:" uses the
                    // "qtde" label, and any other line that got here uses "qt".
                    if(linha.ToLower().Contains("qt:") || linha.ToLower().Contains("qtde:"))
                    {
                        string campoUnidade = linha.ToLower().Contains("qtde:") ? "qtde" : "qt";
                        string campoValorUnitario = linha.ToLower().Contains("valor unitario") ? "valor unitario" : "vlritem";
                        string campoValorTotal = linha.ToLower().Contains("valor total") ? "valor total" : "vlrtotal";

                        int indiceValorUnitarioRetiradoQuantidaDeUnitario = linha.ToLower().IndexOf(campoUnidade);
                        int indiceValorUnitario = linha.ToLower().IndexOf(campoValorUnitario);
                        int indiceValorTotal = linha.ToLower().IndexOf(campoValorTotal);

                        // These counts are the label lengths, skipped to reach the value: "qtde: "
                        // is 6, "qt: " is 4, "valor unitario:" is 15, "vlritem:" is 8, "valor
                        // total:" is 12 and "vlrtotal:" is 9.
                        int tamanhoRetirado = 0;
                        var retirarCampoUnidade = campoUnidade.Equals("qtde") ? 6 : 4;
                        var retirarCampoValorUnitario = campoValorUnitario.Equals("valor unitario") ? 15 : 8;
                        var retirarCampoValorTotal = campoValorTotal.Equals("valor total") ? 12 : 9;

                        adicionado = true;

                        // When the line passed the "qt:"/"qtde:" test but the bare label is not
                        // found, the whole line is kept as the description.
                        if (indiceValorUnitarioRetiradoQuantidaDeUnitario == -1)
                            umItens.Discriminacao = linha;
                        else
                        {
                            // The description is everything before the quantity label.
                            umItens.Discriminacao = linha.Remove(indiceValorUnitarioRetiradoQuantidaDeUnitario);
                            if (indiceValorUnitario > -1)
                            {
                                // When the line holds a '.', the quantity is taken from just after
                                // the first '.' up to the character before the unit-price label,
                                // not from the quantity label.
                                var valorArredondado = linha.IndexOf('.');
                                if (valorArredondado > -1)
                                {
                                    tamanhoRetirado = indiceValorUnitario - 1 - valorArredondado;
                                    umItens.Quantidade = linha.Substring(valorArredondado + 1, tamanhoRetirado);
                                }
                                else
                                {
                                    // Trace with "Produto X Qt: 2 Valor Unitario: 10,00 Valor
                                    // Total: 20,00". "qt" is found at 10 and "valor unitario" at
                                    // 16, so the length is 16-1-(10+4)=1, and Substring(14,1)
                                    // gives "2".
                                    tamanhoRetirado = indiceValorUnitario - 1 - (indiceValorUnitarioRetiradoQuantidaDeUnitario + retirarCampoUnidade);                               
                                    umItens.Quantidade = linha.Substring(indiceValorUnitarioRetiradoQuantidaDeUnitario + retirarCampoUnidade, tamanhoRetirado);
                                }
                            }
                            else
                                umItens.Quantidade = string.Empty;
                            if (indiceValorTotal > -1)
                            {
                                // In the same trace, "valor total" is found at 38. The length is
                                // 38-1-(16+15)=6, so ValorUnitario becomes " 10,00" with its
                                // leading space, and ValorTotal is the text from 50 to the end, "
                                // 20,00".
                                tamanhoRetirado = indiceValorTotal - 1 - (indiceValorUnitario + retirarCampoValorUnitario);
                                umItens.ValorUnitario = linha.Substring(indiceValorUnitario + retirarCampoValorUnitario, tamanhoRetirado);
                                umItens.ValorTotal = linha.Substring(indiceValorTotal + retirarCampoValorTotal);
                            }
                            else
                            {
                                // Without a total label, everything after the unit-price label
                                // becomes the unit value and the total is left empty.
                                umItens.ValorUnitario = linha.Substring(indiceValorUnitario + retirarCampoValorUnitario);
                                umItens.ValorTotal = string.Empty;
                            }
                        }
                    }
                    else
                    {
                        // A line starting with "vencimento" writes its own rows inside the loop
                        // below and leaves adicionado false, so the row prepared last is never
                        // added at the end.
                        if (linha.Trim().ToLower().StartsWith("vencimento"))
                        {
                            // The text is split on ':' and scanning starts at the segment after
                            // the first segment containing "vencimento". With no ':' at all,
                            // segment 0, which is the whole line, is scanned.
                            string[] separarPorVencimento = linha.Split(':');
                            int proximaVarreduraVencimento = 0;
                            string[] varreduraVencimento;
                            bool inserirData;
                            bool inserirValor;
                            string observacaoVencimento;
                            DateTime dataVencimento;
                            decimal valorVencimento;

                            int tentativadeInserirDataValor;
                            if (separarPorVencimento.Length > 1)
                            {
                                for(int indexVencimento = 0; indexVencimento < separarPorVencimento.Length; indexVencimento++)
                                {
                                    if(separarPorVencimento[indexVencimento].Trim().ToLower().Contains("vencimento"))
                                    {
                                        proximaVarreduraVencimento = indexVencimento + 1;
                                        break;
                                    }
                                }
                            }


                            // The chosen segment is split on spaces. Each token can fill the date,
                            // the amount or the note text.
                            varreduraVencimento = separarPorVencimento[proximaVarreduraVencimento].Split(' ');
                            inserirData = false;
                            inserirValor = false;
                            observacaoVencimento = string.Empty;
                            dataVencimento = DateTime.Now;
                            valorVencimento = 0;
                            tentativadeInserirDataValor = 0;
                            foreach (var vencimento in varreduraVencimento)
                            {
                                tentativadeInserirDataValor++;
                                if (!string.IsNullOrEmpty(vencimento) && !string.IsNullOrEmpty(vencimento) && !vencimento.Equals("-"))
                                {
                                   // Each token is tried as a date until one parses and as a
                                   // decimal until one parses. The first token that is neither
                                   // becomes the note text.
                                   if (!inserirData)
                                        inserirData = DateTime.TryParse(vencimento, out dataVencimento);

                                   if(!inserirValor)                                     
                                        inserirValor = Decimal.TryParse(vencimento, out valorVencimento);

                                   if (!inserirData && !inserirValor && string.IsNullOrEmpty(observacaoVencimento))
                                        observacaoVencimento = vencimento;

                                }

                                // As soon as a date and an amount have both been found, a row is
                                // written with the date in Quantidade and the amount in currency
                                // format. The three slots are then cleared so the next pair can
                                // start.
                                if(inserirData && inserirValor)
                                {
                                    umItens.Discriminacao = "Vencimentos: " + observacaoVencimento.Trim();
                                    umItens.Quantidade = dataVencimento.ToShortDateString();
                                    umItens.ValorUnitario = string.Empty;
                                    umItens.ValorTotal = valorVencimento.ToString("C2");

                                    dsNFSeDanfe.Itens.AddItensRow(umItens);

                                    inserirData = false;
                                    inserirValor = false;
                                    observacaoVencimento = string.Empty;

                                    // After each completed pair a new row is prepared with the
                                    // next IdServico. Any leftover tokens can fill it, and it is
                                    // added only when another complete pair follows.
                                    if (tentativadeInserirDataValor + 1 <= varreduraVencimento.Length || tentativadeInserirDataValor == varreduraVencimento.Length)
                                    {
                                        multNfse++;
                                        umItens = this.dsNFSeDanfe.Itens.NewItensRow();
                                        umItens.IdNotaFiscal = string.Empty;
                                        umItens.IdServico = multNfse.ToString();
                                    }
                                }
                            }                            
                        }
                        else
                        {
                            // Lines with no quantity or due-date labels keep their full text as a
                            // single description row.
                            umItens.Discriminacao = linha;
                            adicionado = true;
                        }
                    }
                }
                else
                {
                    umItens.Discriminacao = linha;
                    adicionado = true;
                }
                // Each added row advances multNfse, so IdServico stays sequential across all the
                // lines.
                if (adicionado)
                {
                    this.dsNFSeDanfe.Itens.AddItensRow(umItens);
                    multNfse++;
                }
            }
        }

        /// <summary>
        /// Counts the description rows that GerarDadosItens would create, then converts that count
        /// into pages of totalItensPorPagina rows. The result is always at least 1.
        /// </summary>
        private int ObterTotalPaginas(string discriminacao, ref DadosNotaNormal e)
        {
            string descNota = RemoverChavesColchetes(discriminacao);
            int totalPaginas = 1;
            descNota = descNota.Replace("\\n", "\n");
            string[] arrayDesc = descNota.Split('\n');
            bool erroDescricao;
            int totalLinhasDescricao = 0;
            foreach (var linha in arrayDesc)
            {
                erroDescricao = false;
                if (string.IsNullOrEmpty(linha) || string.IsNullOrWhiteSpace(linha))
                    continue;
                if (UmEmitente.ConfigDanfse.SepararDescricaoValor)
                {
                    // Quantity lines count as one row. The index values computed here are not used
                    // in the count.
                    if (linha.ToLower().Contains("qt:") || linha.ToLower().Contains("qtde:"))
                    {
                        string campoUnidade = linha.ToLower().Contains("qtde:") ? "qtde" : "qt";
                        string campoValorUnitario = linha.ToLower().Contains("valor unitario:") ? "valor unitario" : "vlritem";
                        string campoValorTotal = linha.ToLower().Contains("valor total:") ? "valor total" : "vlrtotal";

                        int indiceValorUnitarioRetiradoQuantidaDeUnitario = linha.ToLower().IndexOf(campoUnidade);
                        int indiceValorUnitario = linha.ToLower().IndexOf(campoValorUnitario);
                        int indiceValorTotal = linha.ToLower().IndexOf(campoValorTotal);

                        var retirarCampoUnidade = campoUnidade.Equals("qtde") ? 6 : 4;
                        var retirarCampoValorUnitario = campoValorUnitario.Equals("valor unitario") ? 15 : 8;
                        var retirarCampoValorTotal = campoValorTotal.Equals("valor total") ? 12 : 9;

                        erroDescricao = true;
                    }
                    else
                    {
                        if (linha.Trim().ToLower().StartsWith("vencimento"))
                        {
                            string[] separarPorVencimento = linha.Split(':');
                            int proximaVarreduraVencimento = 0;
                            string[] varreduraVencimento;
                            bool inserirData;
                            bool inserirValor;
                            string observacaoVencimento;
                            DateTime dataVencimento;
                            decimal valorVencimento;

                            int tentativadeInserirDataValor;
                            if (separarPorVencimento.Length > 1)
                            {
                                for (int indexVencimento = 0; indexVencimento < separarPorVencimento.Length; indexVencimento++)
                                {
                                    if (separarPorVencimento[indexVencimento].Trim().ToLower().Contains("vencimento"))
                                    {
                                        proximaVarreduraVencimento = indexVencimento + 1;
                                        break;
                                    }
                                }
                            }


                            varreduraVencimento = separarPorVencimento[proximaVarreduraVencimento].Split(' ');
                            inserirData = false;
                            inserirValor = false;
                            observacaoVencimento = string.Empty;
                            dataVencimento = DateTime.Now;
                            valorVencimento = 0;
                            tentativadeInserirDataValor = 0;
                            foreach (var vencimento in varreduraVencimento)
                            {
                                tentativadeInserirDataValor++;
                                if (!string.IsNullOrEmpty(vencimento) && !string.IsNullOrEmpty(vencimento) && !vencimento.Equals("-"))
                                {
                                    if (!inserirData)
                                        inserirData = DateTime.TryParse(vencimento, out dataVencimento);

                                    if (!inserirValor)
                                        inserirValor = Decimal.TryParse(vencimento, out valorVencimento);

                                    if (!inserirData && !inserirValor && string.IsNullOrEmpty(observacaoVencimento))
                                        observacaoVencimento = vencimento;

                                }

                                // Each completed date/amount pair counts as one row, matching the
                                // rows written in GerarDadosItens.
                                if (inserirData && inserirValor)
                                {
                                    inserirData = false;
                                    inserirValor = false;
                                    observacaoVencimento = string.Empty;

                                    // Every completed due-date pair is counted, as GerarDadosItens
                                    // adds a row for each one.
                                    if (tentativadeInserirDataValor + 1 <= varreduraVencimento.Length || tentativadeInserirDataValor == varreduraVencimento.Length)
                                        totalLinhasDescricao++;
                                }
                            }
                        }
                        else
                        {
                            // Plain lines, and every line when SepararDescricaoValor is off, count
                            // as one row each.
                            erroDescricao = true;
                        }
                    }
                }
                else
                {
                    erroDescricao = true;
                }
                if (erroDescricao)
                    totalLinhasDescricao++;
            }

            // The first page holds totalItensPorPagina rows, and the remainder is divided and
            // rounded up. With 10 rows per page and 25 rows, 15/10=1.5 adds 1 and then 1 more for
            // the fraction, giving 3 pages.
            if(totalLinhasDescricao > this.totalItensPorPagina)
            {
                totalLinhasDescricao -= this.totalItensPorPagina;
                decimal calculo = Convert.ToDecimal(totalLinhasDescricao) / this.totalItensPorPagina;
                int numeroAdicionar = (int)calculo;
                decimal multiplicarFracao = calculo - numeroAdicionar;

                totalPaginas += numeroAdicionar;
                if (multiplicarFracao > 0)
                    totalPaginas++;
            }

            return totalPaginas;
        }

        #endregion

        #region Métodos para Layout de Relatório

        /// <summary>
        /// Adds the NotaFiscal row that carries the page number, with TotalPaginas left empty. It
        /// also adds the RPS identification row. Both are keyed by idRps.
        /// </summary>
        private void GerarDadosIdentificacaoRps(int pagina, ref DadosNotaRps e)
        {
            DsDanfeNFSe.NotaFiscalRow umaNota = this.dsNFSeDanfe.NotaFiscal.NewNotaFiscalRow();

            umaNota.IdNotaFiscal = e.idRps.ToString();
            umaNota.TotalPaginas = string.Empty;
            umaNota.Pagina = pagina.ToString();
            this.dsNFSeDanfe.NotaFiscal.AddNotaFiscalRow(umaNota);

            DsDanfeNFSe.IdentificacaoNFRow umaIdentificacao = this.dsNFSeDanfe.IdentificacaoNF.NewIdentificacaoNFRow();
            umaIdentificacao.IdNotaFiscal = e.idRps.ToString();
            // RPS fields are read with no namespace, unlike the Ixvinia_ fields, which use
            // xmlnsHost.
            umaIdentificacao.NumeroRps = TratarCampo(e.rootAutorizado.Element(XName.Get("NumeroRPS")), TipoCampo.NumeroInteiro);
            // The emission date is read as a date and passed the "dd/MM/yyyy" pattern.
            umaIdentificacao.DataEmissao = TratarCampo(e.rootAutorizado.Element(XName.Get("DataEmissaoRPS")), TipoCampo.Data, "dd/MM/yyyy");
            umaIdentificacao.Serie = TratarCampo(e.rootAutorizado.Element(XName.Get("SerieRPS")), TipoCampo.Texto);
            umaIdentificacao.Tipo = TratarCampo(e.rootAutorizado.Element(XName.Get("TipoRPS")), TipoCampo.Texto);
            this.dsNFSeDanfe.IdentificacaoNF.AddIdentificacaoNFRow(umaIdentificacao);
        }

        /// <summary>
        /// Builds the Prestador row from the RPS name and municipal registration. The address comes
        /// from the host-namespace Ixvinia_ elements.
        /// </summary>
        private void GerarDadosPrestadorRps(ref DadosNotaRps e)
        {
            DsDanfeNFSe.PrestadorRow umPrestador = this.dsNFSeDanfe.Prestador.NewPrestadorRow();
            umPrestador.IdNotaFiscal = e.idRps.ToString();
            umPrestador.RazaoSocial = TratarCampo(e.rootAutorizado.Element(XName.Get("RazaoSocialPrestador")), TipoCampo.Texto);
            // The CNPJ comes from the emitter's configuration, not the XML. It is converted to a
            // long and then masked, so leading zeros are put back: 12345678000195 becomes
            // "12.345.678/0001-95".
            umPrestador.Cnpj = Convert.ToInt64(this.UmEmitente.CNPJ).ToString(@"00\.000\.000\/0000\-00");
            umPrestador.InscricaoMunicipal = TratarCampo(e.rootAutorizado.Element(XName.Get("InscricaoMunicipalPrestador")), TipoCampo.NumeroInteiro);
            umPrestador.Endereco = TratarCampo(e.elIxviniaDadosPrestador.Element(XName.Get("Ixvinia_Endereco", xmlnsHost)), TipoCampo.Texto);
            umPrestador.Numero = TratarCampo(e.elIxviniaDadosPrestador.Element(XName.Get("Ixvinia_Numero", xmlnsHost)), TipoCampo.Texto);
            umPrestador.Complemento = TratarCampo(e.elIxviniaDadosPrestador.Element(XName.Get("Ixvinia_Complemento", xmlnsHost)), TipoCampo.Texto);
            umPrestador.Bairro = TratarCampo(e.elIxviniaDadosPrestador.Element(XName.Get("Ixvinia_Bairro", xmlnsHost)), TipoCampo.Texto);
            umPrestador.Cep = TratarCampo(e.elIxviniaDadosPrestador.Element(XName.Get("Ixvinia_Cep", xmlnsHost)), TipoCampo.NumeroInteiro, "D8", "##.###-###");
            // The municipality is read from the identification element, while every other address
            // field is read from elIxviniaDadosPrestador.
            umPrestador.CodMunicipio = TratarCampo(e.elIxviniaIdentificacao.Element(XName.Get("Ixvinia_MunicipioPrestador", xmlnsHost)), TipoCampo.Texto);
            umPrestador.Uf = TratarCampo(e.elIxviniaDadosPrestador.Element(XName.Get("Ixvinia_UF", xmlnsHost)), TipoCampo.Texto);
            this.dsNFSeDanfe.Prestador.AddPrestadorRow(umPrestador);
        }

        /// <summary>
        /// Builds the Tomador row from the RPS fields. CodMunicipio receives the city description
        /// text, and the UF comes from the host identification element.
        /// </summary>
        private void GerarDadosTomadorRps(ref DadosNotaRps e)
        {
            DsDanfeNFSe.TomadorRow umTomador = this.dsNFSeDanfe.Tomador.NewTomadorRow();
            umTomador.IdNotaFiscal = e.idRps.ToString();
            umTomador.RazaoSocial = TratarCampo(e.rootAutorizado.Element(XName.Get("RazaoSocialTomador")), TipoCampo.Texto);
            umTomador.Endereco = TratarCampo(e.rootAutorizado.Element(XName.Get("LogradouroTomador")), TipoCampo.Texto);
            umTomador.Numero = TratarCampo(e.rootAutorizado.Element(XName.Get("NumeroEnderecoTomador")), TipoCampo.Texto);
            umTomador.Complemento = TratarCampo(e.rootAutorizado.Element(XName.Get("ComplementoEnderecoTomador")), TipoCampo.Texto);
            umTomador.Bairro = TratarCampo(e.rootAutorizado.Element(XName.Get("BairroTomador")), TipoCampo.Texto);
            umTomador.Cep = TratarCampo(e.rootAutorizado.Element(XName.Get("CEPTomador")), TipoCampo.NumeroInteiro, "D8", "##.###-###");
            umTomador.CodMunicipio = TratarCampo(e.rootAutorizado.Element(XName.Get("CidadeTomadorDescricao")), TipoCampo.Texto);
            umTomador.Uf = TratarCampo(e.elIxviniaIdentificacao.Element(XName.Get("Ixvinia_UFTomador", xmlnsHost)), TipoCampo.Texto);
            var aux = e.rootAutorizado.Element(XName.Get("CPFCNPJTomador"));
            // An 11-character value is treated as a CPF and any other non-empty length as a CNPJ.
            // An empty value leaves CNPJ_CPF unset.
            if (!string.IsNullOrEmpty(aux.Value))
            {
                if (aux.Value.Length == 11)
                    umTomador.CNPJ_CPF = TratarCampo(aux, TipoCampo.NumeroInteiro, "D11", "###.###.###-##");
                else
                    umTomador.CNPJ_CPF = TratarCampo(aux, TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##");
            }
            umTomador.Email = TratarCampo(e.rootAutorizado.Element(XName.Get("EmailTomador")), TipoCampo.Texto);
            this.dsNFSeDanfe.Tomador.AddTomadorRow(umTomador);
        }

        /// <summary>
        /// Adds the Servico and Valores rows for an RPS. Which amounts are shown depends on the
        /// instance field tipoPagina, not on a parameter.
        /// </summary>
        private void GerarDadosServicoRps(ref DadosNotaRps e)
        {
            XElement elDeducoes = e.rootAutorizado.Element(XName.Get("Deducoes"));

            DsDanfeNFSe.ServicoRow umServico = this.dsNFSeDanfe.Servico.NewServicoRow();
            umServico.IdNotaFiscal = e.idRps.ToString();
            umServico.IdServico = e.idRps.ToString();
            umServico.ItemListaServico = string.Empty;
            umServico.DescricaoTributacao = this.DescricaoTributacao;
            umServico.CodCnae = string.Empty;
            umServico.CodigoTributacaoMunicipio = string.Empty;
            umServico.CodigoMunicipio = TratarCampo(e.rootAutorizado.Element(XName.Get("MunicipioPrestacaoDescricao")), TipoCampo.Texto);
            this.dsNFSeDanfe.Servico.AddServicoRow(umServico);

            DsDanfeNFSe.ValoresRow umValor = this.dsNFSeDanfe.Valores.NewValoresRow();
            umValor.IdNotaFiscal = e.idRps.ToString();
            umValor.IdServico = e.idRps.ToString();

            // As for normal notes, a page marked Ultima shows textoAsterisco in every monetary
            // column.
            if (tipoPagina == TipoPagina.Ultima)
            {
                umValor.ValorPis = textoAsterisco;
                umValor.ValorCofins = textoAsterisco;
                umValor.ValorInss = textoAsterisco;
                umValor.ValorDeducoes = textoAsterisco;
                umValor.ValorIr = textoAsterisco;
                umValor.ValorIssRetido = textoAsterisco;
                umValor.ValorLiquidoNfse = textoAsterisco;
                umValor.ValorIss = textoAsterisco;
                umValor.ValorPis = textoAsterisco;
                umValor.ValorServicos = textoAsterisco;
                umValor.DescontoCondicionado = textoAsterisco;
                umValor.DescontoIncondicionado = textoAsterisco;
                umValor.BaseCalculo = textoAsterisco;
                umValor.Aliquota = textoAsterisco;
                umValor.OutrasRetencoes = textoAsterisco;
            }
            else
            {
                string aliquota = TratarCampo(e.rootAutorizado.Element(XName.Get("AliquotaAtividade")), TipoCampo.NumeroValor);
                string valorLiquido = TratarCampo(e.elIxviniaIdentificacao.Element(XName.Get("Ixvinia_ValorLiquidoNFse", xmlnsHost)), TipoCampo.NumeroValor);
                decimal vAli = 0;
                decimal.TryParse(aliquota.Replace('.', ','), out vAli);
                decimal vLiq = 0;
                decimal.TryParse(valorLiquido.Replace('.', ','), out vLiq);
                // The ISS is derived from the net value and the rate, not read from the XML. A net
                // value of 1000 at a rate of 5 gives 50, and Math.Round rounds midpoints to even.
                decimal vIss = System.Math.Round((vLiq * vAli / 100), 2);

                // BaseCalculo, ValorLiquidoNfse and ValorServicos all receive the same net-value
                // text as returned by TratarCampo, without N2 formatting.
                umValor.BaseCalculo = valorLiquido;
                umValor.Aliquota = aliquota;
                umValor.ValorIss = vIss.ToString("N2");
                umValor.ValorIssRetido = "0,00";
                umValor.ValorPis = TratarCampo(e.rootAutorizado.Element(XName.Get("ValorPis")), TipoCampo.NumeroValor);
                umValor.ValorCofins = TratarCampo(e.rootAutorizado.Element(XName.Get("ValorCofins")), TipoCampo.NumeroValor);
                umValor.ValorInss = TratarCampo(e.rootAutorizado.Element(XName.Get("ValorINSS")), TipoCampo.NumeroValor);
                umValor.ValorIr = TratarCampo(e.rootAutorizado.Element(XName.Get("ValorIR")), TipoCampo.NumeroValor);
                umValor.ValorLiquidoNfse = valorLiquido;
                umValor.ValorServicos = valorLiquido;

                umValor.OutrasRetencoes = "0,00";
                umValor.DescontoCondicionado = "0,00";
                umValor.DescontoIncondicionado = "0,00";

                // Every Deducao child is summed after its dot is swapped for a comma. An
                // unparsable value adds 0.
                if (elDeducoes != null)
                {
                    var listaDeducoes = elDeducoes.Elements(XName.Get("Deducao"));
                    decimal total = 0;
                    foreach (var deducao in listaDeducoes)
                    {
                        var deducaoString = TratarCampo(deducao.Element(XName.Get("ValorDeduzir")), TipoCampo.NumeroValor).Replace('.', ',');
                        decimal deducaoDecimal = 0;
                        decimal.TryParse(deducaoString, out deducaoDecimal);
                        total += deducaoDecimal;
                    }
                    umValor.ValorDeducoes = total.ToString("N2");
                }
                else
                    umValor.ValorDeducoes = "0.00";
            }

            // IssRetido defaults to "2" and becomes "1" only when TipoRecolhimento is exactly "R".
            // The comparison is case-sensitive, and this runs for both page types.
            umValor.IssRetido = "2";
            var stResum = TratarCampo(e.rootAutorizado.Element(XName.Get("TipoRecolhimento")), TipoCampo.Texto);
            if (stResum.Equals("R"))
                umValor.IssRetido = "1";

            this.dsNFSeDanfe.Valores.AddValoresRow(umValor);
        }

        /// <summary>
        /// Adds one Itens row for each child element of elItens, whatever its name. The rows are
        /// numbered from 1 in IdServico and keyed by idRps.
        /// </summary>
        private void GerarDadosItensRps(ref DadosNotaRps e)
        {
            int multNfse = 0;
            foreach (var item in e.elItens.Elements())
            {
                DsDanfeNFSe.ItensRow umItens = this.dsNFSeDanfe.Itens.NewItensRow();

                multNfse++;
                umItens.IdNotaFiscal = e.idRps.ToString();
                umItens.IdServico = multNfse.ToString();
                umItens.Discriminacao  = TratarCampo(item.Element(XName.Get("DiscriminacaoServico")), TipoCampo.Texto);
                umItens.Quantidade     = TratarCampo(item.Element(XName.Get("Quantidade")), TipoCampo.NumeroInteiro);
                umItens.ValorUnitario  = TratarCampo(item.Element(XName.Get("ValorUnitario")), TipoCampo.NumeroValor);
                umItens.ValorTotal     = TratarCampo(item.Element(XName.Get("ValorTotal")), TipoCampo.NumeroValor);
                this.dsNFSeDanfe.Itens.AddItensRow(umItens);
            }
        }
        #endregion


        #region Preenchimento de Dados do Relatorio Unificado

        /// <summary>
        /// Generates every page of a unified note. It builds the full description, asks for the
        /// page count, emits the first page's rows, adds the description, complementary and
        /// additional rows, and then repeats the per-page rows for each extra page with consecutive
        /// ids.
        /// </summary>
        private void GerarDadosUnificados(ushort idNotaFiscal, ref DadosNotaUnificada e)
        {
            DadosPaginaUnificada param;
            param.idNotaFiscal = idNotaFiscal;
            this.tipoPagina = TipoPagina.Normal;
            // The null-conditional operator leaves descricao null when the note has no "descricao"
            // element.
            string descricao = e.elNotaFiscal.Element(XName.Get("descricao"))?.Value;
            int totalLinhasDescricao;

            // Additional data is appended on a new line after the description. If there is no
            // description, it replaces it.
            if (e.rootUnificado.Element(XName.Get("Ixvinia_DadosAdicionais", xmlnsHost)) != null)
            {
                string dadosAdicionais = TratarCampo(e.rootUnificado.Element(XName.Get("Ixvinia_DadosAdicionais", xmlnsHost)), TipoCampo.Texto);
                if (!string.IsNullOrEmpty(dadosAdicionais))
                {
                    if (!string.IsNullOrEmpty(descricao))
                        descricao += $"\n{dadosAdicionais.Trim()}";
                    else
                        descricao = dadosAdicionais;
                }
            }

            // Non-empty cno_obra text appends the construction-site data to the description, so it
            // is included in the page count below.
            if (!string.IsNullOrEmpty(e.elNotaFiscal.Element(XName.Get("cno_obra"))?.Value))
                descricao += GerarDadosUnificadosCnoObra(ref e);

            // The returned value is a page count, although it is stored in totalLinhasDescricao.
            totalLinhasDescricao = ObterTotalPaginas(descricao);

            // The P3a05A044 layout always uses a single Normal page. For other layouts, a
            // multi-page note starts as Ultima so that its amounts are masked until the last page.
            if (this.UmEmitente.ConfigDanfse != null && this.UmEmitente.ConfigDanfse.TipoLayoutNFSe == TipoLayoutDanfse.P3a05A044)
                this.tipoPagina = TipoPagina.Normal;
            else
            {
                if (totalLinhasDescricao > 1)
                    this.tipoPagina = TipoPagina.Ultima;
            }

            {
                // The id is recorded in ListaIdNotaFiscal before the page's rows are generated,
                // and the same happens for every extra page.
                this.ListaIdNotaFiscal.Add(param.idNotaFiscal);
                GerarDadosUnificadosNotaFiscal(1, ref e, ref param);
                GerarDadosUnificadosPrestador(ref e, ref param);
                GerarDadosUnificadosTomador(ref e, ref param);
                GerarDadosUnificadosServico(ref e, ref param);
                GerarDadosUnificadosValores(ref e, ref param);
                GerarDadosNFSeCancelada(param.idNotaFiscal);
            }

            // For P3a05A044, the construction-site data gets a second, layout-specific pass after
            // the first page's rows.
            if (!string.IsNullOrEmpty(e.elNotaFiscal.Element(XName.Get("cno_obra"))?.Value) && this.UmEmitente.ConfigDanfse != null && this.UmEmitente.ConfigDanfse.TipoLayoutNFSe == TipoLayoutDanfse.P3a05A044)
                GerarDadosUnificadosCnoObra2(ref e, ref param);

            // The description rows are written once, against the first page's id, for every layout
            // other than P3a05A044, including when ConfigDanfse is null.
            if (this.UmEmitente.ConfigDanfse == null || this.UmEmitente.ConfigDanfse.TipoLayoutNFSe != TipoLayoutDanfse.P3a05A044)
                GerarDadosDescricaoServico(descricao, param.idNotaFiscal);

            GerarDadosUnificadosComplementares(ref e, ref param);
            GerarDadosUnificadosAdicionais(ref e, ref param);
            // Extra pages are generated only when ConfigDanfse is present and the layout is not
            // P3a05A044. When ConfigDanfse is null, only the first page is produced even if the
            // count is larger.
            if (this.UmEmitente.ConfigDanfse != null && this.UmEmitente.ConfigDanfse.TipoLayoutNFSe != TipoLayoutDanfse.P3a05A044)
            {
                for (int posicao = 2; posicao <= totalLinhasDescricao; posicao++)
                {
                    param.idNotaFiscal++;
                    this.ListaIdNotaFiscal.Add(param.idNotaFiscal);
                    // Only the last page switches back to Normal, so the amounts are printed there
                    // and masked on the earlier pages.
                    if (posicao == totalLinhasDescricao)
                        this.tipoPagina = TipoPagina.Normal;
                    GerarDadosUnificadosNotaFiscal(posicao, ref e, ref param);
                    GerarDadosUnificadosPrestador(ref e, ref param);
                    GerarDadosUnificadosTomador(ref e, ref param);
                    GerarDadosUnificadosServico(ref e, ref param);
                    GerarDadosUnificadosValores(ref e, ref param);
                    GerarDadosNFSeCancelada(param.idNotaFiscal);
                }
                // Runs once after all the pages exist and receives the page count.
                CorrigirItensNota(totalLinhasDescricao);
            }
        }
        #endregion
    }
}
