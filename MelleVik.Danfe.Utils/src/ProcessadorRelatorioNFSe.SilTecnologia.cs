/*
 * Fills the report dataset `dsNFSeDanfe` from SilTecnologia NFS-e XML. There are two flows. The
 * first reads a flat layout (`Cae`, `ITENS`, `FATURA`, `Observacao`) into Servico, Valores and
 * Itens rows. The V203 flow starts at `ProcessarImpressaoSilTecnologiaV203`, which parses the XML
 * text and locates the `Nfse` element. It then walks to `InfNfse`, works out a page count from the
 * service description, and writes a full set of NotaFiscal, Prestador, Tomador and Servico rows
 * for each page under its own `idNotaFiscal`. The methods share the instance's dataset, the
 * `tipoPagina` field, `ListaIdNotaFiscal`, and override properties such as `LocalPrestacao`,
 * `MunicipioPrestador`, `MunicipioTomador` and `CodigoTomador`.
 */
using System;
using System.Drawing.Imaging;
using System.Linq;
using System.Xml.Linq;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Danfe.Utils
{
    public partial class ProcessadorRelatorioNFSe : IDisposable
    {
        #region Provedor SilTecnologia

        /// <summary>
        /// Adds one Servico row and one Valores row for the note, or nothing when `dsXml` is null.
        /// Both rows use the note id as `IdServico`, which links the Valores row to the Servico row
        /// through that shared key.
        /// </summary>
        private void GerarDadosServicoSilTecnologia(XElement dsXml, ushort idNotaFiscal, TipoPagina tipoPagina)
        {
            if (dsXml == null)
                return;

            var wServico = dsNFSeDanfe.Servico.NewServicoRow();
            wServico.IdNotaFiscal = idNotaFiscal.ToString();
            wServico.IdServico = idNotaFiscal.ToString();
            // In this layout the service list item is taken from the `Cae` element.
            wServico.ItemListaServico = TratarCampo(dsXml.Element(XName.Get("Cae")), TipoCampo.Texto);
            wServico.DescricaoTributacao = DescricaoTributacao;
            wServico.CodigoMunicipio = TratarCampo(dsXml.Element(XName.Get("servicoCidade")), TipoCampo.Texto);
            // A non-empty `LocalPrestacao` replaces the city read from `servicoCidade`.
            if (!string.IsNullOrEmpty(LocalPrestacao))
                wServico.CodigoMunicipio = LocalPrestacao;
            dsNFSeDanfe.Servico.AddServicoRow(wServico);

            var wValores = dsNFSeDanfe.Valores.NewValoresRow();
            wValores.IdNotaFiscal = idNotaFiscal.ToString();
            wValores.IdServico = wServico.IdServico;
            // For every value below, a page type other than Normal prints `textoAsterisco` instead
            // of the amount. Only a Normal page shows real figures.
            wValores.ValorServicos = tipoPagina == TipoPagina.Normal ? TratarCampo(dsXml.Element(XName.Get("ValorTotalNota")), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            wValores.ValorDeducoes = tipoPagina == TipoPagina.Normal ? TratarCampo(dsXml.Element(XName.Get("ValorTotalDeducoes")), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            wValores.ValorPis = tipoPagina == TipoPagina.Normal ? TratarCampo(dsXml.Element(XName.Get("Pis")), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            wValores.ValorCofins = tipoPagina == TipoPagina.Normal ? TratarCampo(dsXml.Element(XName.Get("Cofins")), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            wValores.ValorInss = tipoPagina == TipoPagina.Normal ? TratarCampo(dsXml.Element(XName.Get("Inss")), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            wValores.ValorIr = tipoPagina == TipoPagina.Normal ? TratarCampo(dsXml.Element(XName.Get("Irrf")), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            wValores.ValorCsll = tipoPagina == TipoPagina.Normal ? TratarCampo(dsXml.Element(XName.Get("Csll")), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            wValores.ValorIss = tipoPagina == TipoPagina.Normal ? TratarCampo(dsXml.Element(XName.Get("ISSQNTotal")), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            // The unconditioned discount is never read from the XML. It is blank on a Normal page
            // and asterisks otherwise.
            wValores.DescontoIncondicionado = tipoPagina == TipoPagina.Normal ? string.Empty : textoAsterisco;
            wValores.DescontoIncondicionado = tipoPagina == TipoPagina.Normal ? string.Empty : textoAsterisco;
            wValores.BaseCalculo = tipoPagina == TipoPagina.Normal ? TratarCampo(dsXml.Element(XName.Get("BaseCalculo")), TipoCampo.NumeroValor, "N2") : textoAsterisco;
            // The net amount comes from the `ValorLiquidoNFSe` property, formatted N2, not from
            // this XML.
            wValores.ValorLiquidoNfse = tipoPagina == TipoPagina.Normal ? this.ValorLiquidoNFSe.ToString("N2") : textoAsterisco;

            var wServicos = dsXml.Elements(XName.Get("ITENS"));
            // On an Ultima page the rate is masked and the retention flag is left blank, matching
            // the masked amounts above.
            if (tipoPagina == TipoPagina.Ultima)
            {
                wValores.Aliquota = textoAsterisco;
                wValores.IssRetido = string.Empty;
            }
            else
            {
                if (wServicos == null)
                {
                    wValores.Aliquota = string.Empty;
                    wValores.IssRetido = string.Empty;
                }
                else
                {
                    // Only the first `ITENS` element supplies rate and retention, even when the
                    // note has several items. With no items, neither field is assigned.
                    var wServico1 = wServicos.FirstOrDefault();
                    if (wServico1 != null)
                    {
                        var retido = wServico1.Element(XName.Get("ImpostoRetido"))?.Value;
                        // `Aliquota` is copied as raw text, without the N2 formatting used for the
                        // amounts.
                        var aliquota = wServico1.Element(XName.Get("Aliquota"))?.Value;
                        bool result;
                        // `bool.TryParse` only accepts "true" or "false" (any case). Any other
                        // text, including "1" or a missing element, leaves `result` false. So
                        // "True" gives IssRetido "1", while "1" or null gives "2".
                        bool.TryParse(retido, out result);
                        wValores.IssRetido = result ? "1" : "2";
                        wValores.Aliquota = aliquota;
                    }
                }
            }

            dsNFSeDanfe.Valores.AddValoresRow(wValores);
        }

        /// <summary>
        /// Writes Itens rows for one note with `IdServico` numbered from 1, in a fixed order: each
        /// `ITENS` element, then each `FATURA` installment, then `Observacao` as the last line.
        /// Example: two items, one installment and an observation give ids 1, 2, 3 and 4.
        /// </summary>
        private void GerarItensServicosSilTecnologia(XElement dsXml, ushort idNotaFiscal)
        {
            var wServicos = dsXml.Elements(XName.Get("ITENS"));
            var wServicosAdicionais = dsXml.Elements(XName.Get("FATURA"));
            // One counter runs across all three loops, so installment and observation lines
            // continue the item numbering instead of restarting at 1.
            var idServico = 1;
            foreach (XElement wServico in wServicos)
            {
                var wItens = dsNFSeDanfe.Itens.NewItensRow();
                wItens.IdNotaFiscal = idNotaFiscal.ToString();
                wItens.IdServico = idServico.ToString();
                // Item rows carry quantity, unit value and total. The installment and observation
                // rows below only set `Discriminacao`.
                wItens.Quantidade = TratarCampo(wServico.Element(XName.Get("Quantidade")), TipoCampo.NumeroInteiro);
                wItens.ValorUnitario = TratarCampo(wServico.Element(XName.Get("ValorUnitario")), TipoCampo.NumeroValor, "N2");
                wItens.ValorTotal = TratarCampo(wServico.Element(XName.Get("ValorTotal")), TipoCampo.NumeroValor, "N2");
                wItens.Discriminacao = TratarCampo(wServico.Element(XName.Get("Servico")), TipoCampo.Texto);
                dsNFSeDanfe.Itens.AddItensRow(wItens);
                idServico += 1;
            }

            if (wServicosAdicionais != null)
            {
                foreach (var item in wServicosAdicionais)
                {
                    var wItens = dsNFSeDanfe.Itens.NewItensRow();
                    // `Numero` is used as raw text. The due date is formatted dd/MM/yyyy and the
                    // amount N2, so a line reads "Numero: n - Vencto: dd/MM/yyyy - Valor: amount".
                    var numero = item.Element(XName.Get("Numero"))?.Value;
                    var vencimento = TratarCampo(item.Element(XName.Get("Vencimento")), TipoCampo.Data, "dd/MM/yyyy");
                    var valor = TratarCampo(item.Element(XName.Get("Valor")), TipoCampo.NumeroValor, "N2");
                    wItens.IdNotaFiscal = idNotaFiscal.ToString();
                    wItens.IdServico = idServico.ToString();
                    wItens.Discriminacao = "Numero: " + numero + " - Vencto: " + vencimento + " - Valor: " + valor;
                    dsNFSeDanfe.Itens.AddItensRow(wItens);
                    idServico += 1;
                }
            }

            // `Element` returns only the first `Observacao`, so at most one observation line is
            // added.
            var observacao = dsXml.Element(XName.Get("Observacao"));
            if (observacao != null)
            {
                var wItens = dsNFSeDanfe.Itens.NewItensRow();
                wItens.IdNotaFiscal = idNotaFiscal.ToString();
                wItens.IdServico = idServico.ToString();
                // The observation text goes in unformatted via `.Value`, not through
                // `TratarCampo`.
                wItens.Discriminacao = observacao.Value;
                dsNFSeDanfe.Itens.AddItensRow(wItens);
            }
        }

        /// <summary>
        /// Maps an operation-nature code to its printed description by exact string match. Null or
        /// empty input returns "Natureza não definida". Any code not listed, such as "0511" or "
        /// 511", returns an empty string.
        /// </summary>
        private string ObterNaturezaOperacaoSilTecnologia(string naturezaOperacao)
        {
            if (string.IsNullOrEmpty(naturezaOperacao))
                return "Natureza não definida";

            var wNaturezaOperacao = string.Empty;

            switch (naturezaOperacao)
            {
                case "511":
                    wNaturezaOperacao = "Prestação de Serviço no Município - ISS Mensal Sem Retenção na Fonte";
                    break;
                case "512":
                    wNaturezaOperacao = "Prestação de Serviço no Município - ISS Mensal Com Retenção na Fonte";
                    break;
                case "515":
                    wNaturezaOperacao = "Prestação de Serviço ISS Distribuído por Rateio com Retenção na Fonte";
                    break;
                case "521":
                    wNaturezaOperacao = "Construção Civil - No Município - ISS Mensal Sem Retenção na Fonte";
                    break;
                case "522":
                    wNaturezaOperacao = "Construção Civil - No Município - ISS Mensal Com Retençaõ na Fonte";
                    break;
                case "539":
                    wNaturezaOperacao = "Prestação de Serviço - Recolhimento Antecipado";
                    break;
                case "549":
                    wNaturezaOperacao = "Prestação de Serviço - Isento ou Imune - Não Tributado";
                    break;
                case "611":
                    wNaturezaOperacao = "Prestação de Serviço em Outro Município - ISS Mensal Sem Retenção na Fonte";
                    break;
                case "612":
                    wNaturezaOperacao = "Prestação de Serviço em Outro Município - ISS Mensal Com Retenção na Fonte";
                    break;
                case "613":
                    wNaturezaOperacao = "Prestação de Serviço em Outro Município - ISS Mensal Devido no Local da Prestação";
                    break;
                case "615":
                    wNaturezaOperacao = "Prestação de Serviço em Outro Município - ISS Mensal Devido em Outro Município Sem Retenção";
                    break;
                case "621":
                    wNaturezaOperacao = "Construção Civil - em Outro Município - ISS Mensal Sem Retenção na Fonte";
                    break;
                case "622":
                    wNaturezaOperacao = "Construção Civil - em Outro Município - ISS Mensal Com Retenção na Fonte";
                    break;
                case "711":
                    wNaturezaOperacao = "Prestação de Serviço para o Exterior - ISS Mensal Sem Retenção na Fonte";
                    break;
                case "712":
                    wNaturezaOperacao = "Prestação de Serviço para o Exterior - ISS Mensal Com Retenção na Fonte";
                    break;
                case "911":
                    wNaturezaOperacao = "Prestação de Não Enquadrada nas Situações Anteriores- Sem Retenção na Fonte";
                    break;
                case "912":
                    wNaturezaOperacao = "Prestação de Não Enquadrada nas Situações Anteriores- Com Retenção na Fonte";
                    break;
            }

            return wNaturezaOperacao;
        }

        /// <summary>
        /// Prints one V203 note from its XML text. `XDocument.Parse` throws on malformed input, and
        /// `ObterDataSetSilTecnologiaV203` throws when no `Nfse` is found, so `true` is returned
        /// only after a successful pass. Numbering starts at 1. `AdicionarNotaSilTecnologiaV203`
        /// may use further ids for extra pages, and `ProcessarNotaParaExportacao` runs after the
        /// rows are built.
        /// </summary>
        private bool ProcessarImpressaoSilTecnologiaV203(string xmlAutorizado)
        {
            var xDoc = XDocument.Parse(xmlAutorizado);
            var wXml = ObterDataSetSilTecnologiaV203(xDoc);
            ushort idNotaFiscal = 1;
            if (wXml != null)
            {
                AdicionarNotaSilTecnologiaV203(wXml, idNotaFiscal);
            }
            ProcessarNotaParaExportacao();
            return true;
        }

        /// <summary>
        /// Finds the `Nfse` element either inside `CompNfse` or directly under the root, looking
        /// only at direct children. Each name is tried in the ABRASF namespace first, then without
        /// a namespace. Throws `ApplicationException` when neither place has it.
        /// </summary>
        private XElement ObterDataSetSilTecnologiaV203(XDocument xDoc)
        {
            var xmlBase = xDoc.Root;
            var nameSpace = "http://www.abrasf.org.br/nfse.xsd";
            var elComNfse = xmlBase.Element(XName.Get("CompNfse", nameSpace));
            if (elComNfse == null)
            {
                // When `CompNfse` is found only unqualified, `nameSpace` is cleared, so the inner
                // `Nfse` lookup first tries the unqualified name.
                elComNfse = xmlBase.Element(XName.Get("CompNfse"));
                if (elComNfse != null)
                    nameSpace = string.Empty;
            }
            XElement elInfNfse = null;
            if (elComNfse != null)
            {
                elInfNfse = elComNfse.Element(XName.Get("Nfse", nameSpace));
                if (elInfNfse == null)
                {
                    elInfNfse = elComNfse.Element(XName.Get("Nfse"));
                    if (elInfNfse != null)
                        nameSpace = string.Empty;
                }
            }
            else
            {
                // With no `CompNfse` wrapper, `Nfse` is expected as a direct child of the root,
                // with the same namespace fallback.
                elInfNfse = xmlBase.Element(XName.Get("Nfse", nameSpace));
                if (elInfNfse == null)
                {
                    elInfNfse = xmlBase.Element(XName.Get("Nfse"));
                    if (elInfNfse != null)
                        nameSpace = string.Empty;
                }
            }

            if (elInfNfse == null)
                throw new ApplicationException("Não encontrado o elemento Nfse para impressão");

            return elInfNfse;
        }

        /// <summary>
        /// Checks the chain `InfNfse`, `DeclaracaoPrestacaoServico`,
        /// `InfDeclaracaoPrestacaoServico`, trying the ABRASF namespace and then no namespace at
        /// each step, and throws `ApplicationException` at the first missing link. It then writes
        /// one set of rows per page and calls `CorrigirItensNota` with the page count.
        /// </summary>
        private void AdicionarNotaSilTecnologiaV203(XElement dsXml, ushort idNotaFiscal)
        {
            var nameSpace = "http://www.abrasf.org.br/nfse.xsd";
            var elInfNfse = dsXml.Element(XName.Get("InfNfse", nameSpace));
            if (elInfNfse == null)
                elInfNfse = dsXml.Element(XName.Get("InfNfse"));
            if (elInfNfse == null)
                throw new ApplicationException("Não encontrado elemento InfNfse para impressão");
            // The shared `tipoPagina` field is reset on each call, so a previous note's last page
            // type does not carry over.
            tipoPagina = TipoPagina.Normal;
            var totalPaginas = 0;
            var discriminacao = string.Empty;
            var elDeclaracaoPrestacaoServico = elInfNfse.Element(XName.Get("DeclaracaoPrestacaoServico", nameSpace));
            if (elDeclaracaoPrestacaoServico == null)
                elDeclaracaoPrestacaoServico = elInfNfse.Element(XName.Get("DeclaracaoPrestacaoServico"));
            if (elDeclaracaoPrestacaoServico == null)
                throw new ApplicationException("Não encontrado o elemento DeclaracaoPrestacaoServico para impressão");
            var elInfDeclaracaoPrestacaoServico = elDeclaracaoPrestacaoServico.Element(XName.Get("InfDeclaracaoPrestacaoServico", nameSpace));
            if (elInfDeclaracaoPrestacaoServico == null)
                elInfDeclaracaoPrestacaoServico = elDeclaracaoPrestacaoServico.Element(XName.Get("InfDeclaracaoPrestacaoServico"));
            if (elInfDeclaracaoPrestacaoServico == null)
                throw new ApplicationException("Não encontrado o elmento InfDeclaracaoPrestacaoServico para impressão");
            var elServico = elInfDeclaracaoPrestacaoServico.Element(XName.Get("Servico", nameSpace));
            if (elServico == null)
                elServico = elInfDeclaracaoPrestacaoServico.Element(XName.Get("Servico"));
            // `Servico` is optional. Without it the description stays empty and `totalPaginas`
            // stays 0, so only the single first page is produced.
            if (elServico != null)
            {
                // `Discriminacao` is looked up by its unqualified name under `Servico`.
                discriminacao = TratarCampo(elServico.Element(XName.Get("Discriminacao")), TipoCampo.Texto);
                totalPaginas = ObterTotalPaginas(discriminacao);
            }

            // A note that needs several pages starts as Ultima, and only the final page is
            // switched back to Normal. Example: 3 pages gives id 1 page 1 Ultima, id 2 page 2
            // Ultima, id 3 page 3 Normal. With 0 or 1 pages, the single page stays Normal and the
            // loop below does not run.
            if (totalPaginas > 1)
                tipoPagina = TipoPagina.Ultima;

            this.ListaIdNotaFiscal.Add(idNotaFiscal);

            // The first page is always written with page number 1, whatever the count.
            this.GerarDadosNotaFiscalSilTecnologiaV203(elInfNfse, idNotaFiscal, 1);
            this.GerarDadosPrestadorSilTecnologiaV203(elInfNfse, idNotaFiscal);
            this.GerarDadosTomadorSilTecnologiaV203(elInfNfse, idNotaFiscal);
            this.GerarDadosServicoSilTecnologiaV203(elInfNfse, idNotaFiscal, tipoPagina);
            this.GerarDadosNFSeCancelada(idNotaFiscal);
            // The description rows are generated once, under the first page's id only. The extra
            // pages in the loop do not call this.
            this.GerarDadosDescricaoServico(discriminacao, idNotaFiscal);

            // Each extra page gets the next `idNotaFiscal` and its own NotaFiscal, Prestador,
            // Tomador, Servico and cancellation rows. Every id is recorded in `ListaIdNotaFiscal`.
            for (int nPagina = 2; nPagina <= totalPaginas; nPagina++)
            {
                idNotaFiscal++;
                ListaIdNotaFiscal.Add(idNotaFiscal);
                // This switch must come before the Servico call so the last page's rows are built
                // as Normal.
                if (nPagina == totalPaginas)
                    tipoPagina = TipoPagina.Normal;
                this.GerarDadosNotaFiscalSilTecnologiaV203(elInfNfse, idNotaFiscal, nPagina);
                this.GerarDadosPrestadorSilTecnologiaV203(elInfNfse, idNotaFiscal);
                this.GerarDadosTomadorSilTecnologiaV203(elInfNfse, idNotaFiscal);
                this.GerarDadosServicoSilTecnologiaV203(elInfNfse, idNotaFiscal, tipoPagina);
                this.GerarDadosNFSeCancelada(idNotaFiscal);
            }

            // `CorrigirItensNota` receives the page count as computed, including 0 when there was
            // no `Servico`.
            CorrigirItensNota(totalPaginas);
        }

        /// <summary>
        /// Writes the NotaFiscal row (page number, empty total) and the IdentificacaoNF row for one
        /// page. Elements are read by unqualified name. `DeclaracaoPrestacaoServico`,
        /// `InfDeclaracaoPrestacaoServico` and `Rps` are dereferenced directly, so each must be
        /// present or a `NullReferenceException` follows.
        /// </summary>
        private void GerarDadosNotaFiscalSilTecnologiaV203(XElement elInfNfse, ushort idNotaFiscal, int pagina)
        {
            if (elInfNfse == null)
                return;

            var elDeclaracaoPrestacaoServico = elInfNfse.Element(XName.Get("DeclaracaoPrestacaoServico"));
            var elInfDeclaracaoPrestacaoServico = elDeclaracaoPrestacaoServico.Element(XName.Get("InfDeclaracaoPrestacaoServico"));
            var elIdentificacaoRps = elInfDeclaracaoPrestacaoServico.Element(XName.Get("Rps")).Element(XName.Get("IdentificacaoRps"));

            var wNotaFiscal = dsNFSeDanfe.NotaFiscal.NewNotaFiscalRow();
            wNotaFiscal.IdNotaFiscal = idNotaFiscal.ToString();
            wNotaFiscal.Pagina = pagina.ToString();
            // `TotalPaginas` is written empty here for every page.
            wNotaFiscal.TotalPaginas = string.Empty;
            dsNFSeDanfe.NotaFiscal.AddNotaFiscalRow(wNotaFiscal);

            var wIdentificacaoNF = dsNFSeDanfe.IdentificacaoNF.NewIdentificacaoNFRow();
            wIdentificacaoNF.IdNotaFiscal = idNotaFiscal.ToString();
            wIdentificacaoNF.Numero = TratarCampo(elInfNfse.Element(XName.Get("Numero")), TipoCampo.NumeroInteiro);

            // Number, verification code and issue date come from `InfNfse` itself, so every page
            // of a multi-page note repeats the same identification.
            wIdentificacaoNF.CodigoVerificacao = TratarCampo(elInfNfse.Element(XName.Get("CodigoVerificacao")), TipoCampo.Texto);
            wIdentificacaoNF.DataEmissao = TratarCampo(elInfNfse.Element(XName.Get("DataEmissao")),
                TipoCampo.Data, "dd/MM/yyyy");
            wIdentificacaoNF.RegimeEspecialTributacao = TratarCampo(elInfNfse.Element(XName.Get("RegimeEspecialTributacao")), TipoCampo.NumeroInteiro);
            wIdentificacaoNF.OptanteSimplesNacional = TratarCampo(elInfNfse.Element(XName.Get("OptanteSimplesNacional")), TipoCampo.NumeroInteiro);
            // The `IncentivadorCultural` column is filled from the `IncentivoFiscal` element.
            wIdentificacaoNF.IncentivadorCultural = TratarCampo(elInfNfse.Element(XName.Get("IncentivoFiscal")), TipoCampo.NumeroInteiro);
            // RPS fields default to empty so a missing `IdentificacaoRps` still yields a complete
            // row.
            wIdentificacaoNF.NumeroRps = string.Empty;
            wIdentificacaoNF.Serie = string.Empty;
            wIdentificacaoNF.Tipo = string.Empty;
            if (elIdentificacaoRps != null)
            {
                wIdentificacaoNF.NumeroRps = TratarCampo(elIdentificacaoRps.Element(XName.Get("Numero")), TipoCampo.NumeroInteiro);
                wIdentificacaoNF.Serie = TratarCampo(elIdentificacaoRps.Element(XName.Get("Serie")), TipoCampo.Texto);
                wIdentificacaoNF.Tipo = TratarCampo(elIdentificacaoRps.Element(XName.Get("Tipo")), TipoCampo.NumeroInteiro);
            }
            // Both nature-of-operation fields stay empty in this flow.
            // `ObterNaturezaOperacaoSilTecnologia` is not called here.
            wIdentificacaoNF.IdNaturezaOperacao = string.Empty;
            wIdentificacaoNF.NaturezaOperacao = string.Empty;
            var competencia = TratarCampo(elInfDeclaracaoPrestacaoServico.Element(XName.Get("Competencia")), TipoCampo.Texto);
            // Assumes `Competencia` starts with yyyy-MM: characters 5-6 give the month and 0-3 the
            // year, so "yyyy-MM..." prints as "MM/yyyy". A value shorter than 7 characters makes
            // `Substring` throw `ArgumentOutOfRangeException`.
            wIdentificacaoNF.Competencia = competencia.Substring(5, 2) + "/" + competencia.Substring(0, 4);
            dsNFSeDanfe.IdentificacaoNF.AddIdentificacaoNFRow(wIdentificacaoNF);
        }

        /// <summary>
        /// Writes the provider row for one page, or nothing when `PrestadorServico` is absent. Once
        /// that element exists, `IdentificacaoPrestador`, `CpfCnpj` and `Endereco` must also exist,
        /// because they are dereferenced without checks.
        /// </summary>
        private void GerarDadosPrestadorSilTecnologiaV203(XElement elInfNfse, ushort idNotaFiscal)
        {
            if (elInfNfse == null)
                return;

            var elPrestadorServico = elInfNfse.Element(XName.Get("PrestadorServico"));
            if (elPrestadorServico == null)
                return;
            var elIdentifacaoPrestador = elPrestadorServico.Element(XName.Get("IdentificacaoPrestador"));
            var elCpfCnpj = elIdentifacaoPrestador.Element(XName.Get("CpfCnpj"));
            var elEndereco = elPrestadorServico.Element(XName.Get("Endereco"));
            var elContato = elPrestadorServico.Element(XName.Get("Contato"));

            var wPrestador = dsNFSeDanfe.Prestador.NewPrestadorRow();
            wPrestador.IdNotaFiscal = idNotaFiscal.ToString();
            // The logo comes from `UmEmitente`, not from the XML.
            wPrestador.Imagem = UmEmitente.Logotipo;
            wPrestador.RazaoSocial = TratarCampo(elPrestadorServico.Element(XName.Get("RazaoSocial")), TipoCampo.Texto);
            // Only a `Cnpj` child is read for the provider. A provider identified by `Cpf` gets
            // whatever `TratarCampo` returns for a missing element.
            wPrestador.Cnpj = TratarCampo(elCpfCnpj.Element(XName.Get("Cnpj")), TipoCampo.Texto);
            wPrestador.InscricaoMunicipal = TratarCampo(elIdentifacaoPrestador.Element(XName.Get("InscricaoMunicipal")), TipoCampo.NumeroInteiro);
            // The street and number are joined with ", ", so the separator appears even when
            // either part is empty.
            wPrestador.Endereco = TratarCampo(elEndereco.Element(XName.Get("Endereco")), TipoCampo.Texto) + ", " + TratarCampo(elEndereco.Element(XName.Get("Numero")), TipoCampo.Texto);
            wPrestador.Complemento = TratarCampo(elEndereco.Element(XName.Get("Complemento")), TipoCampo.Texto);
            wPrestador.Bairro = TratarCampo(elEndereco.Element(XName.Get("Bairro")), TipoCampo.Texto);
            wPrestador.Uf = TratarCampo(elEndereco.Element(XName.Get("Uf")), TipoCampo.Texto);
            // The format arguments pass an 8-digit pad ("D8") and the "##.###-###" postal-code
            // mask.
            wPrestador.Cep = TratarCampo(elEndereco.Element(XName.Get("Cep")), TipoCampo.NumeroInteiro, "D8", "##.###-###");
            var codMunicipio = TratarCampo(elEndereco.Element(XName.Get("CodigoMunicipio")), TipoCampo.NumeroInteiro);
            // A non-empty `MunicipioPrestador` replaces the municipality code read from the
            // address.
            if (string.IsNullOrEmpty(this.MunicipioPrestador))
                wPrestador.CodMunicipio = codMunicipio;
            else
                wPrestador.CodMunicipio = this.MunicipioPrestador;

            // Without `Contato`, neither phone nor email is assigned. With it, a missing
            // `Telefone` is set explicitly to empty.
            if (elContato != null)
            {
                if (elContato.Element(XName.Get("Telefone")) != null)
                {
                    var telefone = elContato.Element(XName.Get("Telefone")).Value;
                    wPrestador.Telefone = TratarTelefone(telefone);
                }
                else
                    wPrestador.Telefone = string.Empty;

                wPrestador.Email = TratarCampo(elContato.Element(XName.Get("Email")), TipoCampo.Texto);
            }

            dsNFSeDanfe.Prestador.AddPrestadorRow(wPrestador);
        }

        /// <summary>
        /// Writes the taker row for one page. `Tomador` is looked for first directly under
        /// `InfNfse`, then under `DeclaracaoPrestacaoServico`/`InfDeclaracaoPrestacaoServico`. When
        /// none is found, no Tomador row is added for this id.
        /// </summary>
        private void GerarDadosTomadorSilTecnologiaV203(XElement elInfNFse, ushort idNotaFiscal)
        {
            if (elInfNFse == null)
                return;

            var elTomador = elInfNFse.Element(XName.Get("Tomador"));
            XElement elEnderecoTomador = null;
            XElement elContatoTomador = null;
            if (elTomador == null)
            {
                var elDeclaracaoPrestacaoServico = elInfNFse.Element(XName.Get("DeclaracaoPrestacaoServico"));
                if (elDeclaracaoPrestacaoServico != null)
                {
                    var elInfDeclaracaoPrestacaoServico = elDeclaracaoPrestacaoServico.Element(XName.Get("InfDeclaracaoPrestacaoServico"));
                    if (elInfDeclaracaoPrestacaoServico != null)
                    {
                        elTomador = elInfDeclaracaoPrestacaoServico.Element(XName.Get("Tomador"));
                        if (elTomador == null)
                            elTomador = elInfNFse.Element(XName.Get("Tomador"));
                    }
                }
            }

            if (elTomador == null)
                return;

            // IdentificacaoTomador is optional: without it the taker prints with no document.
            var elIdentificacaoTomador = elTomador.Element(XName.Get("IdentificacaoTomador"));
            // Address, contact and company name are each searched in the order
            // `IdentificacaoTomador`, `Tomador`, `InfNfse`, and the first match wins. The `?.`
            // calls let a taker without `IdentificacaoTomador` still resolve from the outer
            // elements.
            var elCpfCnpjTomador = elIdentificacaoTomador?.Element(XName.Get("CpfCnpj"));
            elEnderecoTomador = elIdentificacaoTomador?.Element(XName.Get("Endereco"));
            if (elEnderecoTomador == null)
            {
                elEnderecoTomador = elTomador.Element(XName.Get("Endereco"));
                if (elEnderecoTomador == null)
                {
                    elEnderecoTomador = elInfNFse.Element(XName.Get("Endereco"));
                }
            }
            elContatoTomador = elIdentificacaoTomador?.Element(XName.Get("Contato"));
            if (elContatoTomador == null)
            {
                elContatoTomador = elTomador.Element(XName.Get("Contato"));
                if (elContatoTomador == null)
                    elContatoTomador = elInfNFse.Element(XName.Get("Contato"));
            }

            var wTomador = dsNFSeDanfe.Tomador.NewTomadorRow();
            wTomador.IdNotaFiscal = idNotaFiscal.ToString();
            // With no `IdentificacaoTomador`, `TratarCampo` receives null for the municipal
            // registration.
            wTomador.InscricaoMunicipal = TratarCampo(elIdentificacaoTomador?.Element(XName.Get("InscricaoMunicipal")), TipoCampo.Texto);
            var razaoSocial = elIdentificacaoTomador?.Element(XName.Get("RazaoSocial"));
            if (razaoSocial == null)
            {
                razaoSocial = elTomador.Element(XName.Get("RazaoSocial"));
                if (razaoSocial == null)
                    razaoSocial = elInfNFse.Element(XName.Get("RazaoSocial"));
            }
            wTomador.RazaoSocial = TratarCampo(razaoSocial, TipoCampo.Texto);
            // A non-empty `CodigoTomador` is appended to the name, giving "Name - (code)".
            if (!string.IsNullOrEmpty(this.CodigoTomador))
                wTomador.RazaoSocial = wTomador.RazaoSocial + " - (" + this.CodigoTomador.ToString() + ")";
            // The document mask is chosen in this order: a `Cpf` element gets the 11-digit CPF
            // mask. Otherwise `Cnpj` must exist. A value under 14 characters, e.g. "12345678901",
            // is still masked as a CPF, while 14 or more characters get the 14-digit CNPJ mask.
            // Without `CpfCnpj`, the document field is not assigned.
            if (elCpfCnpjTomador != null)
            {
                if (elCpfCnpjTomador.Element(XName.Get("Cpf")) != null)
                {
                    var elCpf = elCpfCnpjTomador.Element(XName.Get("Cpf"));
                    wTomador.CNPJ_CPF = TratarCampo(elCpf, TipoCampo.NumeroInteiro, "D11", "###.###.###-##");
                }
                else
                {
                    var elCnpj = elCpfCnpjTomador.Element(XName.Get("Cnpj"));
                    if (elCnpj.Value.Length < 14)
                        wTomador.CNPJ_CPF = TratarCampo(elCnpj, TipoCampo.NumeroInteiro, "D11", "###.###.###-##");
                    else
                        wTomador.CNPJ_CPF = TratarCampo(elCnpj, TipoCampo.NumeroInteiro, "D14", "##.###.###/####-##");
                }
            }
            // An address element must have been found by one of the three lookups above, since it
            // is dereferenced directly here.
            wTomador.Endereco = TratarCampo(elEnderecoTomador.Element(XName.Get("Endereco")), TipoCampo.Texto) + ", " + TratarCampo(elEnderecoTomador.Element(XName.Get("Numero")), TipoCampo.Texto);
            wTomador.Complemento = TratarCampo(elEnderecoTomador.Element(XName.Get("Complemento")), TipoCampo.Texto);
            wTomador.Bairro = TratarCampo(elEnderecoTomador.Element(XName.Get("Bairro")), TipoCampo.Texto);
            wTomador.Cep = TratarCampo(elEnderecoTomador.Element(XName.Get("Cep")), TipoCampo.NumeroInteiro, "D8", "##.###-###");
            wTomador.Uf = TratarCampo(elEnderecoTomador.Element(XName.Get("Uf")), TipoCampo.Texto);
            var codMunicipio = TratarCampo(elEnderecoTomador.Element(XName.Get("CodigoMunicipio")), TipoCampo.NumeroInteiro);
            // A non-empty `MunicipioTomador` replaces the municipality code read from the address.
            if (string.IsNullOrEmpty(this.MunicipioTomador))
                wTomador.CodMunicipio = codMunicipio;
            else
                wTomador.CodMunicipio = this.MunicipioTomador;

            // Unlike the provider, the phone is simply left unassigned when `Telefone` is missing.
            if (elContatoTomador != null)
            {
                if (elContatoTomador.Element(XName.Get("Telefone")) != null)
                {
                    var telefone = elContatoTomador.Element(XName.Get("Telefone"))?.Value;
                    wTomador.Telefone = TratarTelefone(telefone);
                }
                wTomador.Email = TratarCampo(elContatoTomador.Element(XName.Get("Email")), TipoCampo.Texto);
            }

            dsNFSeDanfe.Tomador.AddTomadorRow(wTomador);
        }

        /// <summary>
        /// Writes the Servico row for one page and hands the `Valores` element to
        /// `GerarDadosValoresServicosSilTecnologiaV203`. It returns without adding any row when any
        /// link from `DeclaracaoPrestacaoServico` down to `Valores` is missing, all looked up by
        /// unqualified name.
        /// </summary>
        private void GerarDadosServicoSilTecnologiaV203(XElement elInfNfse, ushort idNotaFiscal, TipoPagina tipoPagina)
        {
            if (elInfNfse == null)
                return;

            var elDeclaracaoPrestacaoServico = elInfNfse.Element(XName.Get("DeclaracaoPrestacaoServico"));
            if (elDeclaracaoPrestacaoServico == null)
                return;

            var elInfDeclaracaoPrestacaoServico = elDeclaracaoPrestacaoServico.Element(XName.Get("InfDeclaracaoPrestacaoServico"));
            if (elInfDeclaracaoPrestacaoServico == null)
                return;

            var elServico = elInfDeclaracaoPrestacaoServico.Element(XName.Get("Servico"));
            if (elServico == null)
                return;

            var elValores = elServico.Element(XName.Get("Valores"));
            if (elValores == null)
                return;

            var wServico = dsNFSeDanfe.Servico.NewServicoRow();
            wServico.IdNotaFiscal = idNotaFiscal.ToString();
            // `IdServico` equals the note id, which is the key passed on for the values rows of
            // this page.
            wServico.IdServico = idNotaFiscal.ToString();
            wServico.ItemListaServico = TratarCampo(elServico.Element(XName.Get("ItemListaServico")), TipoCampo.Texto);
            wServico.DescricaoTributacao = DescricaoTributacao;
            wServico.CodCnae = TratarCampo(elServico.Element(XName.Get("CodigoCnae")), TipoCampo.Texto);
            wServico.CodigoTributacaoMunicipio = TratarCampo(elServico.Element(XName.Get("CodigoTributacaoMunicipio")), TipoCampo.NumeroInteiro);
            var localPrestacao = TratarCampo(elServico.Element(XName.Get("CodigoMunicipio")), TipoCampo.NumeroInteiro);
            // A non-empty `LocalPrestacao` replaces the service municipality code read from the
            // XML.
            if (string.IsNullOrEmpty(this.LocalPrestacao))
                wServico.CodigoMunicipio = localPrestacao;
            else
                wServico.CodigoMunicipio = this.LocalPrestacao;
            dsNFSeDanfe.Servico.AddServicoRow(wServico);

            // The page type is forwarded unchanged, so masking on non-final pages is decided by
            // the callee from the `tipoPagina` set in `AdicionarNotaSilTecnologiaV203`.
            GerarDadosValoresServicosSilTecnologiaV203(elInfNfse, elValores, wServico.IdServico, idNotaFiscal, tipoPagina);
        }

        #endregion
    }
}
