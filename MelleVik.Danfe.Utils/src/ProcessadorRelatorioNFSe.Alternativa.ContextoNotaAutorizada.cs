/*
 * Fills the rows of the typed report dataset dsNFSeDanfe from NFS-e XML so a printable
 * service-invoice document can be rendered. Two XML shapes are handled: ContextoNotaAutorizada
 * reads a flat element whose children carry no namespace, and ContextoNotaInfNfse reads namespaced
 * InfNfse and declaration elements. Both shapes also draw extra data from Ixvinia elements in the
 * xmlnsHost namespace. GerarPaginas works out the page count and writes one set of header, party
 * and value rows per page, each under its own IdNotaFiscal. It sets the shared field tipoPagina
 * first, and GerarServicoEValoresNFSe reads it to decide whether real amounts or asterisks are
 * printed.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Xml.Linq;
using BarcodeLib;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Enumeradores;
using Utils;

namespace MelleVik.Danfe.Utils
{
    public partial class ProcessadorRelatorioNFSe : IDisposable
    {
        #region Métodos Privados

        /// <summary>
        /// Adds at most one DadosIBSCBS row for the note. Rates come from the valores/uf, mun and
        /// fed groups under the IBSCBS element of the note info, and amounts come from its totCIBS
        /// totals. Processing stops silently, with no row added, when the supplied IBS/CBS element
        /// lacks valores, trib or gIBSCBS.
        /// </summary>
        private void GerarDadosIBSCBS(ref ContextoIBSCBS e)
        {
            // These three guards check the supplied e.elIbsCbs element, not the IBSCBS element
            // under elInfNfse that is read next. Only gIBSCBS from this chain is used afterwards,
            // for CST and cClassTrib.
            XElement elValores = GetElement("valores", e.elIbsCbs, e.xmlns);
            if (elValores == null) return;

            XElement elTrib = GetElement("trib", elValores, e.xmlns);
            if (elTrib == null) return;

            XElement elGIBSCBS = GetElement("gIBSCBS", elTrib, e.xmlns);
            if (elGIBSCBS == null) return;

            // The totals come from this second IBSCBS element, found under e.elInfNfse. Its child
            // groups are looked up ahead of time even though they are only used when its valores
            // element exists.
            XElement elIbscbs = GetElement("IBSCBS", e.elInfNfse, e.xmlns);
            XElement elValoresIBSCBS = GetElement("valores", elIbscbs, e.xmlns);
            XElement elTotCIBS = GetElement("totCIBS", elIbscbs, e.xmlns);
            XElement elGIBS = GetElement("gIBS", elTotCIBS, e.xmlns);
            XElement elGCBS = GetElement("gCBS", elTotCIBS, e.xmlns);
            XElement elGIBSUFTot = GetElement("gIBSUFTot", elGIBS, e.xmlns);
            XElement elGIBSMunTot = GetElement("gIBSMunTot", elGIBS, e.xmlns);

            // The indFinal flag is kept as text so it can be compared against "1" when
            // ConsumoPessoal is set further down.
            string consumoPessoal = TratarCampo(e.elIbsCbs.Element(XName.Get("indFinal", e.xmlns)), TipoCampo.NumeroInteiro);

            var rowIBS = dsNFSeDanfe.DadosIBSCBS.NewDadosIBSCBSRow();

            rowIBS.IdNotaFiscal = e.IdNotaFiscal.ToString();
            rowIBS.CodigoNBS = TratarCampo(e.elCServ.Element(XName.Get("cNBS", e.xmlns)), TipoCampo.Texto);
            rowIBS.DescricaoNBS = TratarCampo(e.elInfNfse.Element(XName.Get("xNBS", e.xmlns)), TipoCampo.Texto);
            rowIBS.CST = TratarCampo(elGIBSCBS.Element(XName.Get("CST", e.xmlns)), TipoCampo.Texto);
            rowIBS.DescricaoCST = TratarCampo(e.elIxviniaIdentificacao.Element(XName.Get("Ixvinia_Descricao_CST_RTC", xmlnsHost)), TipoCampo.Texto);
            // The classification code comes from gIBSCBS when that element is present. Otherwise
            // it falls back to the Ixvinia identification element.
            if (elGIBSCBS.Element(XName.Get("cClassTrib", e.xmlns)) != null)
                rowIBS.cClassTrib = TratarCampo(elGIBSCBS.Element(XName.Get("cClassTrib", e.xmlns)), TipoCampo.Texto);
            else
                rowIBS.cClassTrib = TratarCampo(e.elIxviniaIdentificacao.Element(XName.Get("Ixvinia_CodClassTrib", xmlnsHost)), TipoCampo.Texto);
            rowIBS.DescricaoClassTrib = TratarCampo(e.elIxviniaIdentificacao.Element(XName.Get("Ixvinia_Descricao_CClassTrib", xmlnsHost)), TipoCampo.Texto);
            rowIBS.IndOP = TratarCampo(e.elIbsCbs.Element(XName.Get("cIndOp", e.xmlns)), TipoCampo.Texto);
            rowIBS.DescricaoIndOP = TratarCampo(e.elIxviniaIdentificacao.Element(XName.Get("Ixvinia_Descricao_IndOP", xmlnsHost)), TipoCampo.Texto);
            // Only an exact "1" prints "Sim". An empty, missing or other value prints "Não".
            rowIBS.ConsumoPessoal = consumoPessoal.Equals("1", StringComparison.InvariantCultureIgnoreCase) ? "Sim" : "Não";

            // The row is added only inside this branch. When the note info has no IBSCBS/valores
            // element, the filled identification fields are discarded and nothing is added.
            if (elValoresIBSCBS != null)
            {
                XElement elUf = GetElement("uf", elValoresIBSCBS, e.xmlns);
                XElement elMun = GetElement("mun", elValoresIBSCBS, e.xmlns);
                XElement elFed = GetElement("fed", elValoresIBSCBS, e.xmlns);

                rowIBS.BaseCalculoIBSCBS = TratarCampo(elValoresIBSCBS.Element(XName.Get("vBC", e.xmlns)), TipoCampo.NumeroValor, "N2");

                // Each tax has three figures: the rate and the rate reduction come from the
                // valores groups (uf, mun, fed), while the amount comes from the totCIBS totals
                // (gIBSUFTot, gIBSMunTot, gCBS). All three are formatted with "N2".
                rowIBS.AliqIBSEstadual = TratarCampo(elUf.Element(XName.Get("pIBSUF", e.xmlns)), TipoCampo.NumeroValor, "N2");
                rowIBS.PercRedIBSEstadual = TratarCampo(elUf.Element(XName.Get("pRedAliqUF", e.xmlns)), TipoCampo.NumeroValor, "N2");
                rowIBS.ValorIBSEstadual = TratarCampo(elGIBSUFTot.Element(XName.Get("vIBSUF", e.xmlns)), TipoCampo.NumeroValor, "N2");

                rowIBS.AliqIBSMunicipal = TratarCampo(elMun.Element(XName.Get("pIBSMun", e.xmlns)), TipoCampo.NumeroValor, "N2");
                rowIBS.PercRedIBSMunicipal = TratarCampo(elMun.Element(XName.Get("pRedAliqMun", e.xmlns)), TipoCampo.NumeroValor, "N2");
                rowIBS.ValorIBSMunicipal = TratarCampo(elGIBSMunTot.Element(XName.Get("vIBSMun", e.xmlns)), TipoCampo.NumeroValor, "N2");

                rowIBS.AliqCBS = TratarCampo(elFed.Element(XName.Get("pCBS", e.xmlns)), TipoCampo.NumeroValor, "N2");
                rowIBS.PercRedCBS = TratarCampo(elFed.Element(XName.Get("pRedAliqCBS", e.xmlns)), TipoCampo.NumeroValor, "N2");
                rowIBS.ValorCBS = TratarCampo(elGCBS.Element(XName.Get("vCBS", e.xmlns)), TipoCampo.NumeroValor, "N2");

                dsNFSeDanfe.DadosIBSCBS.AddDadosIBSCBSRow(rowIBS);
            }
        }

        /// <summary>
        /// Writes the NotaFiscal row for one page and the IdentificacaoNF row for a note in the
        /// flat authorized shape. All fields are read from unqualified child names of
        /// e.elAutorizado.
        /// </summary>
        private void GerarIdentificacaoNFSe(int pagina, ref ContextoNotaAutorizada e)
        {
            DsDanfeNFSe.NotaFiscalRow rowNotaFiscal = dsNFSeDanfe.NotaFiscal.NewNotaFiscalRow();
            rowNotaFiscal.IdNotaFiscal = e.IdNotaFiscal.ToString();
            // TotalPaginas is left empty here. Only the current page number is stored on this row.
            rowNotaFiscal.TotalPaginas = string.Empty;
            rowNotaFiscal.Pagina = pagina.ToString();
            dsNFSeDanfe.NotaFiscal.AddNotaFiscalRow(rowNotaFiscal);

            DsDanfeNFSe.IdentificacaoNFRow rowINF = dsNFSeDanfe.IdentificacaoNF.NewIdentificacaoNFRow();
            rowINF.IdNotaFiscal = e.IdNotaFiscal.ToString();

            rowINF.Numero = TratarCampo(e.elAutorizado.Element(XName.Get("NumeroNota")), TipoCampo.NumeroInteiro);
            rowINF.CodigoVerificacao = TratarCampo(e.elAutorizado.Element(XName.Get("CodigoVerificacao")), TipoCampo.Texto);
            rowINF.DataEmissao = TratarCampo(e.elAutorizado.Element(XName.Get("DataEmissaoRPS")), TipoCampo.Data, "dd/MM/yyyy");
            rowINF.RegimeEspecialTributacao = string.Empty;
            // This shape carries no such fields, so OptanteSimplesNacional and
            // IncentivadorCultural are fixed at "1" and the special regime is blank.
            rowINF.OptanteSimplesNacional = "1";
            rowINF.IncentivadorCultural = "1";
            rowINF.Serie = TratarCampo(e.elAutorizado.Element(XName.Get("SerieRPS")), TipoCampo.Texto);
            rowINF.Tipo = TratarCampo(e.elAutorizado.Element(XName.Get("TipoRPS")), TipoCampo.Texto);
            rowINF.NumeroRps = TratarCampo(e.elAutorizado.Element(XName.Get("NumeroRPS")), TipoCampo.NumeroInteiro);
            rowINF.NaturezaOperacao = TratarNaturezaOperacao(ref e);

            // The competence month/year is derived from DataProcessamento. If TryParse fails,
            // dataCompetencia keeps default(DateTime), so Competencia becomes month "01" and year
            // "0001".
            string data = TratarCampo(e.elAutorizado.Element(XName.Get("DataProcessamento")), TipoCampo.Data, "dd/MM/yyyy");
            DateTime.TryParse(data, out DateTime dataCompetencia);
            rowINF.Competencia = dataCompetencia.Month.ToString("00") + "/" + dataCompetencia.Year.ToString("0000");

            dsNFSeDanfe.IdentificacaoNF.AddIdentificacaoNFRow(rowINF);
        }

        /// <summary>
        /// Maps the single-letter Tributacao code to its printed description, ignoring case through
        /// ToUpper. Both "T" and any unlisted or empty code give "Tributável".
        /// </summary>
        private string TratarNaturezaOperacao(ref ContextoNotaAutorizada e)
        {
            var descricao = string.Empty;

            // The local named numeroRPS actually holds the Tributacao field, not an RPS number.
            string numeroRPS = TratarCampo(e.elAutorizado.Element(XName.Get("Tributacao")), TipoCampo.Texto);
            switch (numeroRPS.ToUpper())
            {
                case "C":
                    descricao = "Isenta de ISS";
                    break;

                case "E":
                    descricao = "Não incidência no Municipio";
                    break;

                case "F":
                    descricao = "Imune";
                    break;

                case "K":
                    descricao = "Exigibilidade Susp. Dec.J/Proc.A";
                    break;

                case "N":
                    descricao = "Não Tributável";
                    break;

                case "T":
                    descricao = "Tributável";
                    break;

                case "G":
                    descricao = "Tributável Fixo";
                    break;

                case "H":
                    descricao = "Tributável SN";
                    break;

                case "M":
                    descricao = "Micro Empreendedor Individual (MEI)";
                    break;

                default: descricao = "Tributável";
                    break;
            }

            return descricao;
        }

        /// <summary>
        /// Builds the Prestador row for the flat authorized shape from three sources. The name,
        /// municipal registration and phone come from e.elAutorizado. The address, district, CEP,
        /// UF and email come from the Ixvinia provider data, and the municipality comes from the
        /// Ixvinia identification element.
        /// </summary>
        private void GerarPrestadorNFSe(ref ContextoNotaAutorizada e)
        {
            DsDanfeNFSe.PrestadorRow rowPrestador = dsNFSeDanfe.Prestador.NewPrestadorRow();

            rowPrestador.IdNotaFiscal = e.IdNotaFiscal.ToString();
            rowPrestador.Imagem = UmEmitente.Logotipo;
            rowPrestador.RazaoSocial = TratarCampo(e.elAutorizado.Element(XName.Get("RazaoSocialPrestador")), TipoCampo.Texto);
            // The CNPJ is taken from UmEmitente, not from the XML. It is converted to a number and
            // masked, so "12345678000195" becomes "12.345.678/0001-95". The zero placeholders
            // restore any leading zeros lost in the conversion, and a non-numeric value makes
            // Convert.ToInt64 throw a FormatException.
            rowPrestador.Cnpj = (Convert.ToInt64(UmEmitente.CNPJ)).ToString(@"00\.000\.000\/0000\-00");
            rowPrestador.InscricaoMunicipal = TratarCampo(e.elAutorizado.Element(XName.Get("InscricaoMunicipalPrestador")), TipoCampo.NumeroInteiro);
            rowPrestador.Endereco = TratarCampo(e.elIxviniaDadosPrestador.Element(XName.Get("Ixvinia_Endereco", xmlnsHost)), TipoCampo.Texto) + ", " + TratarCampo(e.elIxviniaDadosPrestador.Element(XName.Get("Ixvinia_Numero", xmlnsHost)), TipoCampo.Texto);
            rowPrestador.Bairro = TratarCampo(e.elIxviniaDadosPrestador.Element(XName.Get("Ixvinia_Bairro", xmlnsHost)), TipoCampo.Texto);
            rowPrestador.Cep = TratarCampo(e.elIxviniaDadosPrestador.Element(XName.Get("Ixvinia_Cep", xmlnsHost)), TipoCampo.NumeroInteiro, "D8", @"##.###-###");
            rowPrestador.CodMunicipio = TratarCampo(e.elIxviniaIdentificacao.Element(XName.Get("Ixvinia_MunicipioPrestador", xmlnsHost)), TipoCampo.Texto);
            rowPrestador.Uf = TratarCampo(e.elIxviniaDadosPrestador.Element(XName.Get("Ixvinia_UF", xmlnsHost)), TipoCampo.Texto);

            // The DDD and number are concatenated before TratarTelefone formats them. For example,
            // "11" and "33334444" are passed on as "1133334444".
            string DDD = TratarCampo(e.elAutorizado.Element(XName.Get("DDDPrestador")), TipoCampo.NumeroInteiro);
            string telefone = TratarCampo(e.elAutorizado.Element(XName.Get("TelefonePrestador")), TipoCampo.NumeroInteiro);
            string DDDTelefone = DDD + telefone;

            rowPrestador.Telefone = TratarTelefone(DDDTelefone);
            rowPrestador.Email = TratarCampo(e.elIxviniaDadosPrestador.Element(XName.Get("Ixvinia_Email", xmlnsHost)), TipoCampo.Texto);

            dsNFSeDanfe.Prestador.AddPrestadorRow(rowPrestador);
        }

        /// <summary>
        /// Builds the Tomador row entirely from the flat authorized element, except the UF, which
        /// comes from the Ixvinia identification. The municipality column receives the city
        /// description text, not a code.
        /// </summary>
        private void GerarTomadorNFSe(ref ContextoNotaAutorizada e)
        {
            DsDanfeNFSe.TomadorRow rowTomador = dsNFSeDanfe.Tomador.NewTomadorRow();
            rowTomador.IdNotaFiscal = e.IdNotaFiscal.ToString();

            rowTomador.RazaoSocial = TratarCampo(e.elAutorizado.Element(XName.Get("RazaoSocialTomador")), TipoCampo.Texto);
            rowTomador.InscricaoMunicipal = TratarCampo(e.elAutorizado.Element(XName.Get("InscricaoMunicipalTomador")), TipoCampo.NumeroInteiro);
            rowTomador.Endereco = TratarCampo(e.elAutorizado.Element(XName.Get("LogradouroTomador")), TipoCampo.Texto) 
                + ", " + TratarCampo(e.elAutorizado.Element(XName.Get("NumeroEnderecoTomador")), TipoCampo.Texto);
            
            rowTomador.Complemento = TratarCampo(e.elAutorizado.Element(XName.Get("ComplementoEnderecoTomador")), TipoCampo.Texto);
            rowTomador.Bairro = TratarCampo(e.elAutorizado.Element(XName.Get("BairroTomador")), TipoCampo.Texto);
            rowTomador.Cep = TratarCampo(e.elAutorizado.Element(XName.Get("CEPTomador")), TipoCampo.NumeroInteiro, "D8", @"##.###-###");
            rowTomador.CodMunicipio = TratarCampo(e.elAutorizado.Element(XName.Get("CidadeTomadorDescricao")), TipoCampo.Texto);
            rowTomador.Uf = TratarCampo(e.elIxviniaIdentificacao.Element(XName.Get("Ixvinia_UFTomador", xmlnsHost)), TipoCampo.Texto);

            // When a customer code is set on the processor, it is appended to the name, turning
            // "ACME" with code "123" into "ACME - (123)".
            if (!string.IsNullOrEmpty(CodigoTomador))
                rowTomador.RazaoSocial = rowTomador.RazaoSocial + " - (" + CodigoTomador.Trim() + ")";

            XElement elCpfCnpjTomador = e.elAutorizado.Element(XName.Get("CPFCNPJTomador"));
            // An empty CPF/CNPJ leaves CNPJ_CPF unset. Otherwise, the length of the raw value
            // picks the mask: exactly 11 characters gives the CPF mask, and any other length gives
            // the 14-digit CNPJ mask.
            if (!string.IsNullOrEmpty(elCpfCnpjTomador.Value))
            {
                if (elCpfCnpjTomador.Value.Length == 11)
                    rowTomador.CNPJ_CPF = TratarCampo(elCpfCnpjTomador, TipoCampo.NumeroInteiro, "D11", @"###.###.###-##");
                else

                    rowTomador.CNPJ_CPF = TratarCampo(elCpfCnpjTomador, TipoCampo.NumeroInteiro, "D14", @"##.###.###/####-##");
            }

            string DDD = TratarCampo(e.elAutorizado.Element(XName.Get("DDDTomador")), TipoCampo.NumeroInteiro);
            string telefone = TratarCampo(e.elAutorizado.Element(XName.Get("TelefoneTomador")), TipoCampo.NumeroInteiro);
            string DDDTelefone = DDD + telefone;

            rowTomador.Telefone = TratarTelefone(DDDTelefone);
            rowTomador.Email = TratarCampo(e.elAutorizado.Element(XName.Get("EmailTomador")), TipoCampo.Texto);

            dsNFSeDanfe.Tomador.AddTomadorRow(rowTomador);
        }

        /// <summary>
        /// Adds one Servico row and one Valores row for the current page, both keyed by the current
        /// IdNotaFiscal. The tipoPagina field, set by GerarPaginas, decides whether the Valores row
        /// carries real amounts or textoAsterisco.
        /// </summary>
        private void GerarServicoEValoresNFSe(ref ContextoNotaAutorizada e)
        {
            XElement elDeducoes = e.elAutorizado.Element(XName.Get("Deducoes"));

            DsDanfeNFSe.ServicoRow rowServico = dsNFSeDanfe.Servico.NewServicoRow();
            rowServico.IdNotaFiscal = e.IdNotaFiscal.ToString();
            // The service id reuses the note id, so each page's Servico and Valores rows share the
            // same IdServico.
            rowServico.IdServico = e.IdNotaFiscal.ToString();
            rowServico.ItemListaServico = string.Empty;
            rowServico.DescricaoTributacao = DescricaoTributacao;
            rowServico.CodCnae = string.Empty;
            rowServico.CodigoTributacaoMunicipio = string.Empty;
            rowServico.CodigoMunicipio = TratarCampo(e.elAutorizado.Element(XName.Get("MunicipioPrestacaoDescricao")), TipoCampo.Texto);
            

            dsNFSeDanfe.Servico.AddServicoRow(rowServico);

            DsDanfeNFSe.ValoresRow rowValores = dsNFSeDanfe.Valores.NewValoresRow();

            rowValores.IdNotaFiscal = e.IdNotaFiscal.ToString();
            rowValores.IdServico = e.IdNotaFiscal.ToString();

            // GerarPaginas sets TipoPagina.Ultima for every page except the last of a multi-page
            // note. Those pages print asterisks, so the amounts appear only once, on the final
            // page.
            if (tipoPagina == TipoPagina.Ultima)
            {
                rowValores.ValorPis = textoAsterisco;
                rowValores.ValorCofins = textoAsterisco;
                rowValores.ValorInss = textoAsterisco;
                rowValores.ValorDeducoes = textoAsterisco;
                rowValores.ValorIr = textoAsterisco;
                rowValores.ValorIssRetido = textoAsterisco;
                rowValores.ValorLiquidoNfse = textoAsterisco;
                rowValores.ValorIss = textoAsterisco;
                rowValores.ValorPis = textoAsterisco;
                rowValores.ValorServicos = textoAsterisco;
                rowValores.DescontoCondicionado = textoAsterisco;
                rowValores.DescontoIncondicionado = textoAsterisco;
                rowValores.BaseCalculo = textoAsterisco;
                rowValores.Aliquota = textoAsterisco;
                rowValores.OutrasRetencoes = textoAsterisco;
            }
            else
            {
                // Both strings are formatted with "N2" and then parsed back with the current
                // culture. Any value that fails to parse counts as zero in the ISS calculation.
                string AliquotaAtividade = TratarCampo(e.elAutorizado.Element(XName.Get("AliquotaAtividade")), TipoCampo.NumeroValor, "N2");
                string ValorLiquidoNFSe = TratarCampo(e.elIxviniaIdentificacao.Element(XName.Get("Ixvinia_ValorLiquidoNFSe", xmlnsHost)), TipoCampo.NumeroValor, "N2");

                decimal.TryParse(AliquotaAtividade, out decimal aliquota);
                decimal.TryParse(ValorLiquidoNFSe, out decimal valorLiquido);
                // ISS is the net value times the rate percentage, rounded to two places with
                // Math.Round's default to-even rule. For example, 1500,00 at 2,50 gives 37,50, and
                // if either figure fails to parse the result is 0,00.
                decimal ValorISS = Math.Round(valorLiquido * aliquota / 100, 2);


                rowValores.ValorPis = TratarCampo(e.elAutorizado.Element(XName.Get("ValorPis")), TipoCampo.NumeroValor, "N2");
                rowValores.ValorCofins = TratarCampo(e.elAutorizado.Element(XName.Get("ValorCofins")), TipoCampo.NumeroValor, "N2");
                rowValores.ValorInss = TratarCampo(e.elAutorizado.Element(XName.Get("ValorINSS")), TipoCampo.NumeroValor, "N2");
                rowValores.ValorIr = TratarCampo(e.elAutorizado.Element(XName.Get("ValorIR")), TipoCampo.NumeroValor, "N2");
                rowValores.ValorCsll = TratarCampo(e.elAutorizado.Element(XName.Get("ValorCSSL")), TipoCampo.NumeroValor, "N2");
                // Several amounts are fixed literals written with a comma decimal separator,
                // whatever the current culture. Services value and calculation base both repeat
                // the net value.
                rowValores.ValorIssRetido = "0,00";
                rowValores.ValorLiquidoNfse = ValorLiquidoNFSe;
                rowValores.ValorIss = ValorISS.ToString("N2");
                rowValores.ValorServicos = ValorLiquidoNFSe;
                rowValores.DescontoCondicionado = "0,00";
                rowValores.DescontoIncondicionado = "0,00";
                rowValores.BaseCalculo = ValorLiquidoNFSe;
                rowValores.Aliquota = AliquotaAtividade;
                rowValores.OutrasRetencoes = "0,00";


                // The deduction total is the sum of each Deducao/ValorDeduzir, and entries that
                // fail to parse add zero. For example, 100,00 and 50,50 give 150,50, and when
                // there is no Deducoes element the total is "0,00".
                if (elDeducoes != null)
                {
                    IEnumerable<XElement> deducoes = elDeducoes.Elements(XName.Get("Deducao"));
                    decimal ValorTotalDeducao = 0;

                    foreach (XElement item in deducoes)
                    {
                        string ValorDeduzir = TratarCampo(item.Element(XName.Get("ValorDeduzir")), TipoCampo.NumeroValor, "N2");
                        decimal.TryParse(ValorDeduzir, out decimal valorDeduzir);

                        ValorTotalDeducao += valorDeduzir;
                    }

                    rowValores.ValorDeducoes = ValorTotalDeducao.ToString("N2");
                }
                else 
                    rowValores.ValorDeducoes = "0,00";
            }

            // ISS-withheld defaults to "2" and becomes "1" only when TipoRecolhimento is exactly
            // "R". The comparison is case-sensitive, and this part runs on every page, including
            // the asterisk pages.
            rowValores.IssRetido = "2";
            string tipoRecolhimento = TratarCampo(e.elAutorizado.Element(XName.Get("TipoRecolhimento")), TipoCampo.Texto);

            if (tipoRecolhimento.Equals("R"))
                rowValores.IssRetido = "1";

            dsNFSeDanfe.Valores.AddValoresRow(rowValores);
        }

        /// <summary>
        /// Appends Itens rows from three sources in order: the note's service items, then the
        /// Ixvinia due-date titles, then the additional-data lines. A single counter numbers them
        /// all, so IdServico runs 1, 2, 3 and so on across the sources, and every row leaves
        /// IdNotaFiscal empty.
        /// </summary>
        private void GerarItensNFSe(ref ContextoNotaAutorizada e)
        {
            IEnumerable<XElement> itens = e.elItens.Elements(XName.Get("Item"));

            int contador = 0;
            foreach (XElement item in itens)
            {
                DsDanfeNFSe.ItensRow rowItens = dsNFSeDanfe.Itens.NewItensRow();
                contador++;

                rowItens.IdNotaFiscal = string.Empty;
                rowItens.IdServico = contador.ToString();
                rowItens.Discriminacao = TratarCampo(item.Element(XName.Get("DiscriminacaoServico")), TipoCampo.Texto);
                rowItens.Quantidade = TratarCampo(item.Element(XName.Get("Quantidade")), TipoCampo.NumeroInteiro);
                rowItens.ValorUnitario = TratarCampo(item.Element(XName.Get("ValorUnitario")), TipoCampo.NumeroValor, "N2");
                rowItens.ValorTotal = TratarCampo(item.Element(XName.Get("ValorTotal")), TipoCampo.NumeroValor, "N2");

                dsNFSeDanfe.Itens.AddItensRow(rowItens);
            }

            // Each title becomes an item row that reuses the item columns. The title number goes
            // in Discriminacao, the due date formatted as dd/MM/yyyy goes in ValorUnitario, and
            // the amount goes in ValorTotal, while Quantidade is not set.
            if (e.elIxviniaVencimentos != null)
            {
                IEnumerable<XElement> vencimentos = e.elIxviniaVencimentos.Elements(XName.Get("Ixvinia_Duplicata", xmlnsHost));

                foreach (XElement item in vencimentos)
                {
                    DsDanfeNFSe.ItensRow rowItens = dsNFSeDanfe.Itens.NewItensRow();
                    contador++;

                    rowItens.IdNotaFiscal = string.Empty;
                    rowItens.IdServico = contador.ToString();
                    rowItens.Discriminacao = TratarCampo(item.Element(XName.Get("Ixvinia_NumTitulo", xmlnsHost)), TipoCampo.Texto);
                    rowItens.ValorUnitario = TratarCampo(item.Element(XName.Get("Ixvinia_Vencimento", xmlnsHost)), TipoCampo.Data, "dd/MM/yyyy");
                    rowItens.ValorTotal = TratarCampo(item.Element(XName.Get("Ixvinia_Valor", xmlnsHost)), TipoCampo.NumeroValor, "N2");

                    dsNFSeDanfe.Itens.AddItensRow(rowItens);
                }
            }

            // The additional data is broken into one text-only row per line. It is split first on
            // real newlines, and then each piece is split again on the two-character sequence
            // backslash-n.
            if (!string.IsNullOrEmpty(e.dadosAdicionais))
            {
                string[] lines = e.dadosAdicionais.Split('\n');

                foreach (string linha in lines)
                {
                    // For example, the text "A\\nB" followed by a real newline and "C" produces
                    // the pieces "A\\nB" and "C". The first is expanded to "A" and "B", giving
                    // three rows. Blank lines still produce blank rows.
                    string txt = linha.Replace("\\n", "\n");
                    string[] eachline = txt.Split('\n');

                    if (eachline.Length > 1)
                    {
                        foreach (string line in eachline)
                        {
                            DsDanfeNFSe.ItensRow rowItens = dsNFSeDanfe.Itens.NewItensRow();
                            contador++;

                            rowItens.IdNotaFiscal = string.Empty;
                            rowItens.IdServico = contador.ToString();
                            rowItens.Discriminacao = line;
                            rowItens.Quantidade = string.Empty;
                            rowItens.ValorUnitario = string.Empty;
                            rowItens.ValorTotal = string.Empty;

                            dsNFSeDanfe.Itens.AddItensRow(rowItens);
                        }
                    }
                    else
                    {
                        DsDanfeNFSe.ItensRow rowItens = dsNFSeDanfe.Itens.NewItensRow();
                        contador++;

                        rowItens.IdNotaFiscal = string.Empty;
                        rowItens.IdServico = contador.ToString();
                        rowItens.Discriminacao = linha;
                        rowItens.Quantidade = string.Empty;
                        rowItens.ValorUnitario = string.Empty;
                        rowItens.ValorTotal = string.Empty;

                        dsNFSeDanfe.Itens.AddItensRow(rowItens);
                    }
                }
            }
        }

        /// <summary>
        /// Computes the page count for a namespaced note, records each page's IdNotaFiscal in
        /// ListaIdNotaFiscal and writes the per-page rows. Item rows are written once, for the
        /// first id. Because e is passed by ref, the caller sees the merged text fields and the
        /// IdNotaFiscal advanced to the last page's id.
        /// </summary>
        private void GerarPaginas(ref ContextoNotaInfNfse e)
        {
            // The mode is reset on every call because tipoPagina is shared state read by
            // GerarServicoEValoresNFSe.
            tipoPagina = TipoPagina.Normal;
            int totalPaginas = 1;

            // Trecho que utiliza a função ixvinia_Itens 
            if (e.elIxviniaItens != null)
            {
                // In the Ixvinia path, observations built from the service text and due dates are
                // merged into the additional data, joined with " - " when data already exists. The
                // merged text then feeds both the page count and the item rows.
                if (string.IsNullOrEmpty(e.dadosAdicionais))
                    e.dadosAdicionais = ObterObservacoes(e.itenServico, e.elIxviniaVencimentos);
                else
                    e.dadosAdicionais += $" - {ObterObservacoes(e.itenServico, e.elIxviniaVencimentos)}";

                totalPaginas = ObterTotalPaginasIxvinia(e.elIxviniaItens, e.elIxviniaVencimentos, e.dadosAdicionais);
            }
            else
            {
                // Without Ixvinia items, the additional data is appended to the service text on a
                // new line, so it is counted and printed as part of the service description.
                if (!string.IsNullOrEmpty(e.dadosAdicionais))
                    e.itenServico = $"{e.itenServico}\n{e.dadosAdicionais}";

                // The page count is a ceiling division done by subtraction. For example, 45 items
                // with 20 per page give 45→25→5, which is three pages, and any count up to the
                // page size keeps one page.
                int qtdItensNota = ObterQtdItensNota(e.itenServico);

                while (qtdItensNota > totalItensPorPagina)
                {
                    totalPaginas += 1;
                    qtdItensNota -= totalItensPorPagina;
                }
            }

            // With more than one page, every page but the last is switched to the asterisk mode.
            // The last page is switched back inside the loop below.
            if (totalPaginas > 1)
                tipoPagina = TipoPagina.Ultima;
            
            ListaIdNotaFiscal.Add((int)e.IdNotaFiscal);

            // Paginação
            GerarIdentificacaoNFSe(1, ref e);
            GerarPrestadorNFSe(ref e);
            GerarTomadorNFSe(ref e);
            GerarServicoEValoresNFSe(ref e);
            GerarDadosNFSeCancelada(e.IdNotaFiscal);

            // Trecho que utiliza a função ixvinia_Itens
            if (e.elIxviniaItens != null)
                GerarItensNota(e.elIxviniaItens, e.elIxviniaVencimentos, e.dadosAdicionais, e.IdNotaFiscal);
            else
                GerarDadosDescricaoServico(e.itenServico, e.IdNotaFiscal);

            // Pages 2 and later repeat the header, party and value rows under fresh ids, obtained
            // by incrementing e.IdNotaFiscal. They get no item rows of their own here.
            for (int pagina = 2; pagina <= totalPaginas; pagina++)
            {
                ListaIdNotaFiscal.Add(++e.IdNotaFiscal);

                // Restoring Normal before the last page is written makes only that page carry the
                // real amounts.
                if (pagina == totalPaginas)
                    tipoPagina = TipoPagina.Normal;

                GerarIdentificacaoNFSe(pagina, ref e);
                GerarPrestadorNFSe(ref e);
                GerarTomadorNFSe(ref e);
                GerarServicoEValoresNFSe(ref e);
                GerarDadosNFSeCancelada(e.IdNotaFiscal);
            }

            // This runs after all pages are written, so it receives the final page count.
            CorrigirItensNota(totalPaginas);
        }

        /// <summary>
        /// Namespaced version of the identification step. The note number, verification code and
        /// issue date come from InfNfse. The regime, Simples Nacional flag, incentive, RPS
        /// identification and competence come from the declaration element.
        /// </summary>
        private void GerarIdentificacaoNFSe(int pagina, ref ContextoNotaInfNfse e)
        {
            DsDanfeNFSe.NotaFiscalRow rowNotaFiscal = dsNFSeDanfe.NotaFiscal.NewNotaFiscalRow();
            rowNotaFiscal.IdNotaFiscal = e.IdNotaFiscal.ToString();
            rowNotaFiscal.TotalPaginas = string.Empty;
            rowNotaFiscal.Pagina = pagina.ToString();
            dsNFSeDanfe.NotaFiscal.AddNotaFiscalRow(rowNotaFiscal);

            DsDanfeNFSe.IdentificacaoNFRow rowINF = dsNFSeDanfe.IdentificacaoNF.NewIdentificacaoNFRow();
            // The Rps element and its IdentificacaoRps child are dereferenced without a null
            // check, so both are required in this shape.
            XElement elRps = e.elInfDecPrest.Element(XName.Get("Rps", e.xmlns));
            XElement elIdentificacaoRps = elRps.Element(XName.Get("IdentificacaoRps", e.xmlns));

            rowINF.IdNotaFiscal = e.IdNotaFiscal.ToString();
            rowINF.Numero = TratarCampo(e.elInfNfse.Element(XName.Get("Numero", e.xmlns)), TipoCampo.NumeroInteiro);
            rowINF.CodigoVerificacao = TratarCampo(e.elInfNfse.Element(XName.Get("CodigoVerificacao", e.xmlns)), TipoCampo.Texto);
            rowINF.DataEmissao = TratarCampo(e.elInfNfse.Element(XName.Get("DataEmissao", e.xmlns)), TipoCampo.Data, "dd/MM/yyyy");
            rowINF.RegimeEspecialTributacao = TratarCampo(e.elInfDecPrest.Element(XName.Get("RegimeEspecialTributacao", e.xmlns)), TipoCampo.NumeroInteiro);
            rowINF.OptanteSimplesNacional = TratarCampo(e.elInfDecPrest.Element(XName.Get("OptanteSimplesNacional", e.xmlns)), TipoCampo.NumeroInteiro);
            rowINF.IncentivadorCultural = TratarCampo(e.elInfDecPrest.Element(XName.Get("IncentivoFiscal", e.xmlns)), TipoCampo.NumeroInteiro);
            rowINF.Serie = TratarCampo(elIdentificacaoRps.Element(XName.Get("Serie", e.xmlns)), TipoCampo.NumeroInteiro);
            rowINF.Tipo = TratarCampo(elIdentificacaoRps.Element(XName.Get("Tipo", e.xmlns)), TipoCampo.NumeroInteiro);
            rowINF.NumeroRps = TratarCampo(elIdentificacaoRps.Element(XName.Get("Numero", e.xmlns)), TipoCampo.NumeroInteiro);
            rowINF.NaturezaOperacao = string.Empty;

            // As in the flat shape, a competence that cannot be parsed ends up as month "01" and
            // year "0001".
            string data = TratarCampo(e.elInfDecPrest.Element(XName.Get("Competencia", e.xmlns)), TipoCampo.Data, "dd/MM/yyyy");
            DateTime.TryParse(data, out DateTime dataCompetencia);
            rowINF.Competencia = dataCompetencia.Month.ToString("00") + "/" + dataCompetencia.Year.ToString("0000");

            dsNFSeDanfe.IdentificacaoNF.AddIdentificacaoNFRow(rowINF);
        }

        /// <summary>
        /// Namespaced version of the provider step. The name and address come from the Prestador
        /// element, while the CNPJ and municipal registration come from UmEmitente.
        /// </summary>
        private void GerarPrestadorNFSe(ref ContextoNotaInfNfse e)
        {
            XElement elEndereco = e.elPrestador.Element(XName.Get("Endereco", e.xmlns));

            DsDanfeNFSe.PrestadorRow rowPrestador = dsNFSeDanfe.Prestador.NewPrestadorRow();

            rowPrestador.IdNotaFiscal = e.IdNotaFiscal.ToString();
            rowPrestador.Imagem = UmEmitente.Logotipo;
            rowPrestador.RazaoSocial = TratarCampo(e.elPrestador.Element(XName.Get("RazaoSocial", e.xmlns)), TipoCampo.Texto);
            rowPrestador.Cnpj = (Convert.ToInt64(UmEmitente.CNPJ)).ToString(@"00\.000\.000\/0000\-00");
            rowPrestador.InscricaoMunicipal = UmEmitente.InscricaoMunicipal;
            rowPrestador.Endereco = TratarCampo(elEndereco.Element(XName.Get("Endereco", e.xmlns)), TipoCampo.Texto) + ", " + TratarCampo(elEndereco.Element(XName.Get("Numero", e.xmlns)), TipoCampo.Texto);
            rowPrestador.Complemento = TratarCampo(elEndereco.Element(XName.Get("Complemento", e.xmlns)), TipoCampo.Texto);
            rowPrestador.Bairro = TratarCampo(elEndereco.Element(XName.Get("Bairro", e.xmlns)), TipoCampo.Texto);

            // A non-empty MunicipioPrestador field on the processor takes precedence over the
            // CodigoMunicipio in the XML address.
            if (!string.IsNullOrEmpty(MunicipioPrestador))
                rowPrestador.CodMunicipio = MunicipioPrestador;
            else
                rowPrestador.CodMunicipio = TratarCampo(elEndereco.Element(XName.Get("CodigoMunicipio", e.xmlns)), TipoCampo.NumeroInteiro);

            rowPrestador.Uf = TratarCampo(elEndereco.Element(XName.Get("Uf", e.xmlns)), TipoCampo.Texto);
            rowPrestador.Cep = TratarCampo(elEndereco.Element(XName.Get("Cep", e.xmlns)), TipoCampo.NumeroInteiro, "D8", @"##.###-###");
            // Phone and email are not read from the Prestador element. Both come from the Ixvinia
            // provider data, and the phone is taken as plain text without the TratarTelefone
            // formatting used in the flat shape.
            rowPrestador.Telefone = TratarCampo(e.elIxviniaDadosPrestador.Element(XName.Get("Ixvinia_Telefone", xmlnsHost)), TipoCampo.Texto);
            rowPrestador.Email = TratarCampo(e.elIxviniaDadosPrestador.Element(XName.Get("Ixvinia_Email", xmlnsHost)), TipoCampo.Texto);

            dsNFSeDanfe.Prestador.AddPrestadorRow(rowPrestador);
        }

        #endregion Métodos Privados
    }
}
