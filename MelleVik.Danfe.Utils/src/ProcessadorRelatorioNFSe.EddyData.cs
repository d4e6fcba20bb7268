/*
 * Fills the typed report dataset dsNFSeDanfe from service-invoice XML in three layouts: an
 * EddyData note embedded as CDATA in the host wrapper, an ABRASF response read through the
 * Fiorilli path, and a SilTecnologia NOTA_FISCAL document. The EddyData and SilTecnologia paths
 * add one group of NotaFiscal, IdentificacaoNF, Prestador, Tomador, Servico and Valores rows per
 * printed page. Every row in a group carries the same IdNotaFiscal string, so the report can join
 * them page by page. The shared tipoPagina field decides whether value rows show amounts or
 * textoAsterisco. LocalPrestacao passes the service municipality from the tomador step to the
 * servico step, so the call order inside a page matters. The entry points then hand the filled
 * dataset to ProcessarNotaParaExportacao.
 */
#region Referências

using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using CrystalDecisions.CrystalReports.Engine;
using MelleVik.Modelo.Entidades;

#endregion

namespace MelleVik.Danfe.Utils
{
    /// <summary>
    /// Classe responsável pela geração e exportação das notas fiscais no formato PDF.
    /// </summary>
    public partial class ProcessadorRelatorioNFSe: IDisposable
    {
        #region Método para Enviar o XML Como Parametro no Dataset Silustituindo xsd

        /// <summary>
        /// Reads the NFSe embedded as CDATA in the host's Ixvinia_XmlAutorizado and adds one set
        /// of dataset rows per page. Each page uses the next id, so a three-page note starting at 1
        /// uses ids 1, 2 and 3.
        /// </summary>
        private void AdicionarNotaXmlPadrao(XElement xmlPadrao, ushort idNotaFiscal)
        {
            // tipoPagina is class state that outlives a single call, so it is reset for every
            // note; without the reset, a single-page note could keep the non-Normal type from the
            // previous note and print asterisks instead of its amounts.
            tipoPagina = TipoPagina.Normal;
            try
            {
                XElement elIxviniaId = xmlPadrao.Element(XName.Get("Ixvinia_Identificacao", xmlnsHost));
                var elIxviniaXml = xmlPadrao.Element(XName.Get("Ixvinia_XmlAutorizado", xmlnsHost));

                // Both checks return silently and add no rows at all: first when the wrapper has
                // no authorized XML element, then when that element is not wrapped in CDATA.
                if (elIxviniaXml == null) return;
                // ToString serializes the element with its markup, so it can see the CDATA
                // delimiter; Value, used on the next step, returns only the inner text.
                if (!elIxviniaXml.ToString().Contains("[CDATA")) return;

                // The CDATA text is a complete XML document of its own, so it is parsed separately
                // from the host wrapper; malformed inner XML throws here.
                var xDoc = XDocument.Parse(elIxviniaXml.Value);

                var xRoot = xDoc.Root;

                // InfNfse is looked up without a namespace. If it is missing, the whole note is
                // aborted with an exception rather than printed empty.
                var elNFSe = xRoot.Element(XName.Get("InfNfse")) ??
                             throw new Exception("Não foi possível identificar um do elemento InfNfse.");

                // Any of these four sections may be null. Each GerarDados method below returns
                // early on its own null input, so a missing section only leaves that table without
                // a row for this id.
                var elRPS = elNFSe.Element(XName.Get("Rps"));
                var elPrestador = elNFSe.Element(XName.Get("Prestador"));
                var elTomador = elNFSe.Element(XName.Get("Tomador"));
                var elServicos = elNFSe.Element(XName.Get("Servicos"));

                // The description is read once and serves two purposes: counting pages, and
                // filling the description rows of the first page.
                string textoDescricao = string.Empty;
                if (elServicos != null)
                    textoDescricao = TratarCampo(elServicos.Element(XName.Get("discriminacao")), TipoCampo.Texto);

                // Stays 0 when there is no Servicos section, so the page loop below is skipped and
                // only page one is produced.
                int totalPaginas = 0;

                if (elServicos != null)
                    totalPaginas = this.ObterTotalPaginas(textoDescricao);

                // With more than one page, each page before the last keeps the non-Normal type,
                // which makes GerarValoresServicoEddyData print textoAsterisco instead of amounts.
                if (totalPaginas > 1)
                    tipoPagina = TipoPagina.Ultima;

                // ListaIdNotaFiscal receives every page id, in the order the pages are added.
                this.ListaIdNotaFiscal.Add(idNotaFiscal);

                // Page one. The tomador step must run before the servico step, because it sets
                // LocalPrestacao, which the Servico row copies into CodigoMunicipio.
                this.GerarDadosNotaFiscalEddyData(elRPS, idNotaFiscal, 1);
                this.GerarDadosPrestadorEddyData(elPrestador, idNotaFiscal);
                this.GerarDadosTomadorEddyData(elIxviniaId, elTomador, idNotaFiscal);
                this.GerarDadosServicoEddyData(elIxviniaId, elServicos, idNotaFiscal, this.tipoPagina);
                this.GerarDadosNFSeCancelada(idNotaFiscal);
                // Description rows are added only under the first page id. Later pages repeat the
                // header sections but get no description rows here.
                this.GerarDadosDescricaoServico(textoDescricao, idNotaFiscal);

                for (var i = 2; i <= totalPaginas; i++)
                {
                    // Each further page takes the next id, so its rows form a separate page group
                    // that repeats the RPS, provider, customer and service data.
                    idNotaFiscal++;

                    this.ListaIdNotaFiscal.Add(idNotaFiscal);

                    // Only the final page switches back to Normal, so amounts are printed once, on
                    // the last page. For three pages, pages 1 and 2 show asterisks and page 3
                    // shows the values.
                    if (i == totalPaginas)
                        this.tipoPagina = TipoPagina.Normal;

                    // Pagina is the loop index, and TotalPaginas is left empty on every page.
                    this.GerarDadosNotaFiscalEddyData(elRPS, idNotaFiscal, i);
                    this.GerarDadosPrestadorEddyData(elPrestador, idNotaFiscal);
                    this.GerarDadosTomadorEddyData(elIxviniaId, elTomador, idNotaFiscal);
                    this.GerarDadosServicoEddyData(elIxviniaId, elServicos, idNotaFiscal, this.tipoPagina);
                    this.GerarDadosNFSeCancelada(idNotaFiscal);
                }

                // Runs once, after every page group exists, and receives the page count, which is
                // 0 when Servicos was missing.
                this.CorrigirItensNota(totalPaginas);
            }
            catch (Exception ex)
            {
                // The exception goes up to the caller and nothing is rolled back, so rows already
                // added for earlier sections or pages stay in the dataset.
                throw ex;
            }
        }

        /// <summary>
        /// Adds two rows for one page: the NotaFiscal row with the page number and the
        /// IdentificacaoNF row. When the Rps element is null, neither row is added, so the page has
        /// no identification.
        /// </summary>
        private void GerarDadosNotaFiscalEddyData(XElement nfse, ushort idNotaFiscal, int pagina)
        {
            if (nfse == null) return;

            var novaLinha = this.dsNFSeDanfe.NotaFiscal.NewNotaFiscalRow();
            novaLinha.IdNotaFiscal = idNotaFiscal.ToString();
            novaLinha.TotalPaginas = String.Empty;
            novaLinha.Pagina = pagina.ToString();

            dsNFSeDanfe.NotaFiscal.AddNotaFiscalRow(novaLinha);

            var linhaIdentificacao = dsNFSeDanfe.IdentificacaoNF.NewIdentificacaoNFRow();
            linhaIdentificacao.IdNotaFiscal = idNotaFiscal.ToString();
            // Numero and NumeroRps are formatted as integers, and the emission date is formatted
            // with the "dd/MM/yyyy" pattern that Competencia relies on below.
            linhaIdentificacao.Numero = TratarCampo(nfse.Element(XName.Get("numero")), TipoCampo.NumeroInteiro);
            linhaIdentificacao.CodigoVerificacao =
                TratarCampo(nfse.Element(XName.Get("codverificacao")), TipoCampo.Texto);
            linhaIdentificacao.DataEmissao = TratarCampo(nfse.Element(XName.Get("datahoraemissao")),
                TipoCampo.Data,
                "dd/MM/yyyy");
            // Fields this layout does not supply are assigned empty strings explicitly instead of
            // being left unset.
            linhaIdentificacao.RegimeEspecialTributacao = String.Empty;
            linhaIdentificacao.OptanteSimplesNacional = String.Empty;
            linhaIdentificacao.IncentivadorCultural = String.Empty;
            linhaIdentificacao.Serie = String.Empty;
            linhaIdentificacao.Tipo = String.Empty;
            linhaIdentificacao.NumeroRps =
                TratarCampo(nfse.Element(XName.Get("rps_numero")), TipoCampo.NumeroInteiro);
            linhaIdentificacao.IdNaturezaOperacao = String.Empty;
            linhaIdentificacao.NaturezaOperacao = String.Empty;
            // Competencia takes "MM/yyyy" from a formatted "dd/MM/yyyy" date: Substring(3, 7)
            // skips the three characters "dd/" and keeps the next seven. Any other length, such as
            // an empty date, gives an empty Competencia.
            linhaIdentificacao.Competencia = linhaIdentificacao.DataEmissao.Length == 10
                ? string.Format("{0}", linhaIdentificacao.DataEmissao.Substring(3, 7))
                : string.Empty;

            dsNFSeDanfe.IdentificacaoNF.AddIdentificacaoNFRow(linhaIdentificacao);
        }

        /// <summary>
        /// Builds the provider row for one page from the Prestador element and its Endereco child;
        /// the logo and the fallback municipal registration come from UmEmitente.
        /// </summary>
        private void GerarDadosPrestadorEddyData(XElement elPrestador, ushort idNotaFiscal)
        {
            if (elPrestador == null) return;

            var elEndereco = elPrestador.Element(XName.Get("Endereco"));

            var linhaPrestador = dsNFSeDanfe.Prestador.NewPrestadorRow();
            linhaPrestador.IdNotaFiscal = idNotaFiscal.ToString();
            // The logo always comes from the emitter record; this layout carries none in the XML.
            linhaPrestador.Imagem = UmEmitente.Logotipo;

            linhaPrestador.RazaoSocial = TratarCampo(elPrestador.Element(XName.Get("prestador_razao")),
                TipoCampo.Texto);
            // The CNPJ is formatted as a zero-padded 14-digit integer under the ##.###.###/####-##
            // mask.
            linhaPrestador.Cnpj = TratarCampo(elPrestador.Element(XName.Get("prestador_cnpj_cpf")),
                TipoCampo.NumeroInteiro, "D14",
                "##.###.###/####-##");


            //verificar no xinscricao municipal do emitente, se existir, utilizar este.
            var inscricaoMunicipalPrestadorXML = TratarCampo(elPrestador.Element(XName.Get("prestador_insc_municipal")),
                TipoCampo.NumeroInteiro);

            // The municipal registration from the XML wins. Only when it comes back null or empty
            // does the emitter's registered value fill in.
            linhaPrestador.InscricaoMunicipal = !string.IsNullOrEmpty(inscricaoMunicipalPrestadorXML)
                ? inscricaoMunicipalPrestadorXML
                : UmEmitente.InscricaoMunicipal;

            // Street and number are joined into a single Endereco value of the form "street,
            // number".
            linhaPrestador.Endereco = TratarCampo(elEndereco.Element(XName.Get("prestador_logradouro")),
                TipoCampo.Texto) + ", "
                + TratarCampo(elEndereco.Element(XName.Get("prestador_numero")), TipoCampo.Texto);

            linhaPrestador.Complemento = TratarCampo(elEndereco.Element(XName.Get("prestador_complemento")),
                TipoCampo.Texto);
            linhaPrestador.Bairro = TratarCampo(elEndereco.Element(XName.Get("prestador_bairro")), TipoCampo.Texto);

            // os comandos abaixo podem dar erro, pois caso falte informação no xml, pode dar erro no bairro do prestador
            linhaPrestador.Cep = TratarCampo(elEndereco.Element(XName.Get("prestador_cep")),
                TipoCampo.NumeroInteiro, "D8",
                "##.###-###");
            linhaPrestador.CodMunicipio = TratarCampo(elEndereco.Element(XName.Get("prestador_municipio")),
                TipoCampo.Texto);
            linhaPrestador.Uf = TratarCampo(elEndereco.Element(XName.Get("prestador_uf")), TipoCampo.Texto);

            linhaPrestador.Telefone = String.Empty;
            linhaPrestador.Email = TratarCampo(elPrestador.Element(XName.Get("prestador_email")), TipoCampo.Texto);

            dsNFSeDanfe.Prestador.AddPrestadorRow(linhaPrestador);
        }

        /// <summary>
        /// Builds the customer row for one page. It also sets LocalPrestacao, which the service row
        /// for the same page reads afterwards.
        /// </summary>
        private void GerarDadosTomadorEddyData(XElement elIxviniaId, XElement elTomador, ushort idNotaFiscal)
        {
            if (elTomador == null) return;

            var elEndereco = elTomador.Element(XName.Get("Endereco"));

            var linhaTomador = dsNFSeDanfe.Tomador.NewTomadorRow();
            linhaTomador.IdNotaFiscal = idNotaFiscal.ToString();
            linhaTomador.RazaoSocial =
                TratarCampo(elTomador.Element(XName.Get("tomador_nome")), TipoCampo.Texto);

            // When CodigoTomador is set, it is appended after the customer name with its spaces
            // trimmed, giving "Name - (code)".
            if (!String.IsNullOrEmpty(this.CodigoTomador))
                linhaTomador.RazaoSocial += " - (" + this.CodigoTomador.Trim() + ")";

            // The raw text length picks the mask. More than 11 characters is formatted as a
            // 14-digit CNPJ; 1 to 11 characters is formatted as an 11-digit CPF. For example, an
            // 11-digit value becomes ###.###.###-##.
            var cnpjcpf = elTomador.Element(XName.Get("tomador_cnpjcpf")).Value;

            if (String.IsNullOrEmpty(cnpjcpf))
            {
                linhaTomador.CNPJ_CPF = String.Empty;
            }
            else
            {
                if (cnpjcpf.Length > 11)
                    linhaTomador.CNPJ_CPF = TratarCampo(elTomador.Element(XName.Get("tomador_cnpjcpf")),
                        TipoCampo.NumeroInteiro, "D14",
                        "##.###.###/####-##");
                else
                    linhaTomador.CNPJ_CPF = TratarCampo(elTomador.Element(XName.Get("tomador_cnpjcpf")),
                        TipoCampo.NumeroInteiro, "D11",
                        "###.###.###-##");
            }
            // The customer address is built the same way as the provider's: street and number are
            // joined with ", ".
            linhaTomador.Endereco = TratarCampo(elEndereco.Element(XName.Get("tomador_logradouro")),
                    TipoCampo.Texto) + ", "
                + TratarCampo(elEndereco.Element(XName.Get("tomador_numero")), TipoCampo.Texto);
            linhaTomador.Complemento =
                TratarCampo(elEndereco.Element(XName.Get("tomador_complemento")), TipoCampo.Texto);
            linhaTomador.Bairro = TratarCampo(elEndereco.Element(XName.Get("tomador_bairro")), TipoCampo.Texto);
            linhaTomador.Uf = TratarCampo(elEndereco.Element(XName.Get("tomador_uf")), TipoCampo.Texto);
            linhaTomador.Cep = TratarCampo(elEndereco.Element(XName.Get("tomador_cep")),
                TipoCampo.NumeroInteiro, "D8", "##.###-###");
            // The customer's municipality comes from the host identification element, not from the
            // tomador XML, so elIxviniaId must not be null here.
            linhaTomador.CodMunicipio = TratarCampo(elIxviniaId.Element(XName.Get("Ixvinia_MunicipioTomador", xmlnsHost)),
                    TipoCampo.Texto);

            linhaTomador.Telefone = String.Empty;
            linhaTomador.Email =
                TratarCampo(elTomador.Element(XName.Get("tomador_email")), TipoCampo.Texto);

            // LocalPrestacao is shared state that is overwritten on every page.
            // GerarDadosServicoEddyData reads it as CodigoMunicipio, so this method must run first
            // for the same note.
            LocalPrestacao =
                TratarCampo(elTomador.Element(XName.Get("tomador_municipio_prestado")), TipoCampo.Texto);

            dsNFSeDanfe.Tomador.AddTomadorRow(linhaTomador);
        }

        /// <summary>
        /// Adds the service row for one page and then its value row. The service code comes from
        /// the XML, the tax code from the host identification element, and the tax description and
        /// municipality from class state.
        /// </summary>
        private void GerarDadosServicoEddyData(XElement elIxviniaId, XElement elServicos, ushort idNotaFiscal,
            TipoPagina tipoPagina)
        {
            if (elServicos == null) return;

            var elValores = elServicos.Element(XName.Get("Valores"));

            // Without a Valores element, neither the Servico row nor the value row is added for
            // this page.
            if (elValores == null) return;

            var linhaServico = dsNFSeDanfe.Servico.NewServicoRow();
            linhaServico.IdNotaFiscal = idNotaFiscal.ToString();
            // IdServico reuses the page id, so each page has exactly one service row, and the
            // Valores row links to it through the same string.
            linhaServico.IdServico = idNotaFiscal.ToString();
            linhaServico.ItemListaServico =
                TratarCampo(elServicos.Element(XName.Get("codigo_atividade")), TipoCampo.Texto);
            linhaServico.CodigoTributacaoMunicipio = TratarCampo(
                elIxviniaId.Element(XName.Get("Ixvinia_CodigoTributacaoMunicipio", xmlnsHost)), TipoCampo.Texto);
            // DescricaoTributacao is taken from class state, not from the XML.
            linhaServico.DescricaoTributacao = this.DescricaoTributacao;
            linhaServico.CodigoMunicipio = this.LocalPrestacao;

            dsNFSeDanfe.Servico.AddServicoRow(linhaServico);

            // The value row is added only after its Servico row exists, and it carries the
            // IdServico just assigned.
            this.GerarValoresServicoEddyData(elIxviniaId, elValores, elServicos, linhaServico.IdServico, idNotaFiscal,
                tipoPagina);
        }

        private void GerarValoresServicoEddyData(XElement elIxviniaId, XElement elValores, XElement elServicos,
            String idServico, ushort idNotaFiscal, TipoPagina tipoPagina)
        {
            // Builds the value row; the page type chosen by the caller decides between real
            // amounts and textoAsterisco.
            var linhaValor = dsNFSeDanfe.Valores.NewValoresRow();
            linhaValor.IdNotaFiscal = idNotaFiscal.ToString();
            linhaValor.IdServico = idServico;

            // The IssRetido text must be an integer string, because Convert.ToInt32 throws on
            // anything else; such an exception surfaces through AdicionarNotaXmlPadrao.
            var retencaoISS = Convert.ToInt32(elServicos.Element(XName.Get("IssRetido")).Value);

            // Every monetary field follows the same rule: on a Normal page the amount is formatted
            // with "N2", and on any other page it becomes textoAsterisco.
            linhaValor.ValorServicos = tipoPagina == TipoPagina.Normal
                ? TratarCampo(elValores.Element(XName.Get("valortotal")), TipoCampo.NumeroValor, "N2")
                : textoAsterisco;
            linhaValor.BaseCalculo = tipoPagina == TipoPagina.Normal
                ? TratarCampo(elValores.Element(XName.Get("basecalculo")), TipoCampo.NumeroValor, "N2")
                : textoAsterisco;
            linhaValor.ValorIss = tipoPagina == TipoPagina.Normal
                ? TratarCampo(elValores.Element(XName.Get("valoriss")), TipoCampo.NumeroValor, "N2")
                : textoAsterisco;
            linhaValor.ValorDeducoes = tipoPagina == TipoPagina.Normal
                ? TratarCampo(elValores.Element(XName.Get("valor_deducoes")), TipoCampo.NumeroValor, "N2")
                : textoAsterisco;
            linhaValor.ValorIssRetido = tipoPagina == TipoPagina.Normal
                ? TratarCampo(elValores.Element(XName.Get("issretido")), TipoCampo.NumeroValor, "N2")
                : textoAsterisco;
            linhaValor.ValorInss = tipoPagina == TipoPagina.Normal
                ? TratarCampo(elValores.Element(XName.Get("valorinss")), TipoCampo.NumeroValor, "N2")
                : textoAsterisco;
            linhaValor.ValorIr = tipoPagina == TipoPagina.Normal
                ? TratarCampo(elValores.Element(XName.Get("valorirrf")), TipoCampo.NumeroValor, "N2")
                : textoAsterisco;
            linhaValor.ValorCsll = tipoPagina == TipoPagina.Normal
                ? TratarCampo(elValores.Element(XName.Get("csll")), TipoCampo.NumeroValor, "N2")
                : textoAsterisco;
            linhaValor.ValorCofins = tipoPagina == TipoPagina.Normal
                ? TratarCampo(elValores.Element(XName.Get("cofins")), TipoCampo.NumeroValor, "N2")
                : textoAsterisco;
            linhaValor.ValorPis = tipoPagina == TipoPagina.Normal
                ? TratarCampo(elValores.Element(XName.Get("pis")), TipoCampo.NumeroValor, "N2")
                : textoAsterisco;
            // OutrasRetencoes and both discounts are fixed "0,00" literals on Normal pages; this
            // layout's XML is not read for them.
            linhaValor.OutrasRetencoes = tipoPagina == TipoPagina.Normal ? "0,00" : textoAsterisco;

            // The net value comes from the host identification element, not from Valores, so
            // elIxviniaId must be non-null here as well.
            linhaValor.ValorLiquidoNfse = tipoPagina == TipoPagina.Normal
                ? TratarCampo(elIxviniaId.Element(XName.Get("Ixvinia_ValorLiquidoNFSe", xmlnsHost)), TipoCampo.NumeroValor, "N2")
                : textoAsterisco;

            linhaValor.Aliquota = tipoPagina == TipoPagina.Normal
                ? TratarCampo(elValores.Element(XName.Get("valor_aliquota_servico")), TipoCampo.NumeroValor,
                    "N2")
                : textoAsterisco;

            linhaValor.DescontoCondicionado = tipoPagina == TipoPagina.Normal ? "0,00" : textoAsterisco;
            linhaValor.DescontoIncondicionado = tipoPagina == TipoPagina.Normal ? "0,00" : textoAsterisco;
            // The IssRetido flag itself is printed on every page, whatever the page type.
            linhaValor.IssRetido =
                TratarCampo(elServicos.Element(XName.Get("IssRetido")), TipoCampo.NumeroInteiro);

            // With flag 1, the ISS amount moves into ValorIssRetido and ValorIss is blanked, so
            // the value appears in one column only; the issretido value read above is overwritten.
            // On non-Normal pages, what moves is the asterisk text.
            if (retencaoISS == 1)
            {
                linhaValor.ValorIssRetido = linhaValor.ValorIss;
                linhaValor.ValorIss = String.Empty;
            }

            dsNFSeDanfe.Valores.AddValoresRow(linhaValor);
        }

        #endregion Método para Enviar o XML Como Parametro no Dataset Silustituindo xsd

        #region Método para Enviar o XML Como Parametro no Dataset - Fiorilli

        /// <summary>
        /// xmlUnificado is the host wrapper carrying the Ixvinia elements, while _arquivoXml is
        /// the ABRASF NFSe itself. Each level below tries the ABRASF namespace first and then no
        /// namespace.
        /// </summary>
        private bool ProcessarImpressaoFiorilli(String xmlUnificado, String _arquivoXml)
        {
            // Starts with the ABRASF namespace; it is cleared further down when the document turns
            // out to use no namespace.
            String xmlns = "http://www.abrasf.org.br/nfse.xsd";

            // Two separate documents are parsed, the NFSe and the host wrapper. Both must be
            // well-formed, or XmlException propagates to the caller.
            var document = XDocument.Parse(_arquivoXml);
            var xDoc = XDocument.Parse(xmlUnificado);
            var xRoot = xDoc.Root;

            var dsXml = ObterDataSetFiorilli(document);

            if (dsXml == null)
                return false;

            // The host elements are optional. dadosAdicionais becomes null through ?. when its
            // element is absent.
            var elIxviniaId = xRoot.Element(XName.Get("Ixvinia_Identificacao", xmlnsHost));
            var elIxviniaItens = xRoot.Element(XName.Get("Ixvinia_ItensServico", xmlnsHost));
            var elIxviniaVencimentos = xRoot.Element(XName.Get("Ixvinia_Cobranca", xmlnsHost));
            var dadosAdicionais = xRoot.Element(XName.Get("Ixvinia_DadosAdicionais", xmlnsHost))?.Value;

            var elInfNfse = dsXml.Element(XName.Get("InfNfse", xmlns));

            // When InfNfse is not found in the ABRASF namespace, the form without a namespace is
            // tried and xmlns is cleared. From then on, the first lookup at every level below also
            // uses no namespace.
            if (elInfNfse == null)
            {
                elInfNfse = dsXml.Element(XName.Get("InfNfse"));
                xmlns = String.Empty;
            }

            // Every lookup below uses ?. so a missing parent leaves all of its descendants null
            // instead of throwing.
            var elDeclaracaoPrestacaoServico =
                elInfNfse?.Element(XName.Get("DeclaracaoPrestacaoServico", xmlns));

            if (elDeclaracaoPrestacaoServico == null)
                elDeclaracaoPrestacaoServico = elInfNfse?.Element(XName.Get("DeclaracaoPrestacaoServico"));

            var elInfDecPrest =
                elDeclaracaoPrestacaoServico?.Element(
                    XName.Get("InfDeclaracaoPrestacaoServico", xmlns));

            if (elInfDecPrest == null)
                elInfDecPrest = elDeclaracaoPrestacaoServico?.Element(XName.Get("InfDeclaracaoPrestacaoServico"));

            var elServico = elInfDecPrest?.Element(XName.Get("Servico", xmlns));

            if (elServico == null)
                elServico = elInfDecPrest?.Element(XName.Get("Servico"));

            var elRps = elInfDecPrest?.Element(XName.Get("Rps", xmlns));

            if (elRps == null)
                elRps = elInfDecPrest?.Element(XName.Get("Rps"));

            var elIdentificacaoRps = elRps?.Element(XName.Get("IdentificacaoRps", xmlns));

            if (elIdentificacaoRps == null)
                elIdentificacaoRps = elRps?.Element(XName.Get("IdentificacaoRps"));

            var elValores = elServico?.Element(XName.Get("Valores", xmlns));

            if (elValores == null)
                elValores = elServico?.Element(XName.Get("Valores"));

            // The Fiorilli path always prints one note, as id 1, page 1.
            ushort idNotaFiscal = 1;

            if (dsXml != null)
            {
                // The dataset rows are filled by AdicionarNotaFiscalEddyData, which also receives
                // the host items, billing entries and additional data; the export runs right
                // after.
                AdicionarNotaFiscalEddyData(elInfNfse, elInfDecPrest, elIdentificacaoRps, elServico,
                    idNotaFiscal, 1, elIxviniaItens, elIxviniaVencimentos, dadosAdicionais);
                ProcessarNotaParaExportacao();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Walks down GerarNfseResposta, ListaNfse, CompNfse and Nfse. Each level first tries the
        /// ABRASF namespace, then no namespace.
        /// </summary>
        private XElement ObterDataSetFiorilli(XDocument xDoc)
        {
            var xmlns = "http://www.abrasf.org.br/nfse.xsd";

            var xRoot = xDoc.Root;
            XElement elNotaFiscal = null;
            XElement elGerarNfseResposta = xRoot.Element(XName.Get("GerarNfseResposta", xmlns));

            if (elGerarNfseResposta == null)
            {
                elGerarNfseResposta = xRoot.Element(XName.Get("GerarNfseResposta"));

                // A missing level falls back to the document root, not to the element found so
                // far, so the next lookup starts again from the root. A document whose root is the
                // Nfse itself resolves to that root.
                if (elGerarNfseResposta == null)
                    elGerarNfseResposta = xRoot;
            }

            XElement elListaNfse = elGerarNfseResposta.Element(XName.Get("ListaNfse", xmlns));

            if (elListaNfse == null)
            {
                elListaNfse = elGerarNfseResposta.Element(XName.Get("ListaNfse"));

                if (elListaNfse == null)
                    elListaNfse = xRoot;
            }

            XElement elCompNfse = elListaNfse.Element(XName.Get("CompNfse", xmlns));

            if (elCompNfse == null)
            {
                elCompNfse = elListaNfse.Element(XName.Get("CompNfse"));

                if (elCompNfse == null)
                    elCompNfse = xRoot;
            }

            elNotaFiscal = elCompNfse.Element(XName.Get("Nfse", xmlns));

            if (elNotaFiscal == null)
            {
                elNotaFiscal = elCompNfse.Element(XName.Get("Nfse"));

                if (elNotaFiscal == null)
                    elNotaFiscal = xRoot;
            }

            return elNotaFiscal;
        }

        #endregion Método para Enviar o XML Como Parametro no Dataset

        #region Método para Enviar o XML Como Parametro no Dataset - Silustituindo xsd

        /// <summary>
        /// Método responsável por preencher os DataSets com as informações das Notas Fiscais de Serviços.
        /// </summary>
        /// <param name="_arquivoXml">Arquivo, no formato XML, com o(s) conteúdo(s) da(s) Nota(s) Fiscal(is).</param>
        /// <returns>Retorna verdadeiro quando a Nota Fiscal foi encontrada e processada.</returns>
        private bool ProcessarImpressaoSilTecnologia(String _arquivoXml)
        {
            // Malformed XML throws here. The method returns false only when no NOTA_FISCAL element
            // is found.
            var xmlDoc = XDocument.Parse(_arquivoXml);
            var dsXml = ObterDataSetSilTecnologia(xmlDoc);

            // The note starts at id 1; AdicionarNotaSilTecnologia increments from there for extra
            // pages.
            ushort idNotaFiscal = 1;

            if (dsXml != null)
            {
                this.AdicionarNotaSilTecnologia(dsXml, idNotaFiscal);
                this.ProcessarNotaParaExportacao();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Método para extrair os dados da Nota Fiscal do arquivo XML.
        /// </summary>
        /// <param name="xDoc">Objeto do tipo XDocument contendo o conteúdo da Nota Fiscal.</param>
        /// <returns>Retorna o objeto do tipo XElement contendo a Nota Fiscal.</returns>
        private XElement ObterDataSetSilTecnologia(XDocument xDoc)
        {
            XElement xRoot = xDoc.Root;
            XElement elNotaFiscal = null;

            // NOTA_FISCAL is accepted either as the root or as a direct child of the root. Deeper
            // nesting is not searched and gives null.
            if (xRoot.Name.LocalName.Equals("NOTA_FISCAL"))
                elNotaFiscal = xRoot;
            else
                elNotaFiscal = xRoot.Element(XName.Get("NOTA_FISCAL"));

            return elNotaFiscal;
        }

        /// <summary>
        /// Método responsável por adicionar a Nota Fiscal ao DataSet em exibição atualmente.
        /// </summary>
        /// <param name="dsXml">Objeto do tipo XElement contendo o conteúdo da Nota Fiscal.</param>
        /// <param name="idNotaFiscal">Valor que irá identificar qual a Nota Fiscal.</param>
        private void AdicionarNotaSilTecnologia(XElement dsXml, ushort idNotaFiscal)
        {
            // Reset for the same reason as in AdicionarNotaXmlPadrao: tipoPagina persists between
            // notes.
            this.tipoPagina = TipoPagina.Normal;

            IEnumerable<XElement> xeItens = dsXml.Elements(XName.Get("ITENS"));
            IEnumerable<XElement> xeFaturas = dsXml.Elements(XName.Get("FATURA"));

            // ITENS and FATURA elements are counted together, because both take up line space when
            // the page count is worked out.
            Int32 qtdeItensNota = 0;
            Int32 qtdePaginasNota = 0;

            if (xeItens != null)
                qtdeItensNota = dsXml.Elements(XName.Get("ITENS")).Count();

            if (xeFaturas != null)
                qtdeItensNota += dsXml.Elements(XName.Get("FATURA")).Count();

            // Up to 18 lines give one page. Otherwise the count is the ceiling of (lines − 18) /
            // 18, computed as a whole part plus one for any remainder. For 40 lines: 22 / 18 ≈
            // 1.22, whole part 1, remainder above 0, so 2 pages.
            if (qtdeItensNota < 19)
            {
                qtdePaginasNota = 1;
            }
            else
            {
                int qtde = qtdeItensNota - 18;
                Decimal calc = Convert.ToDecimal(qtde) / 18;
                int nrPaginas = (int) calc;
                Decimal resto = calc - nrPaginas;
                qtdePaginasNota += nrPaginas;
                if (resto > 0) qtdePaginasNota++;
            }

            // Same rule as the EddyData path: pages before the last show asterisks in the value
            // rows, and the loop restores Normal on the final page.
            if (qtdePaginasNota > 1)
                this.tipoPagina = TipoPagina.Ultima;

            this.ListaIdNotaFiscal.Add(idNotaFiscal);

            this.GerarDadosNotaFiscalSilTecnologia(dsXml, idNotaFiscal, 1);
            this.GerarDadosPrestadorSilTecnologia(dsXml, idNotaFiscal);
            this.GeraDadosTomadorSilTecnologia(dsXml, idNotaFiscal);
            this.GerarDadosServicoSilTecnologia(dsXml, idNotaFiscal, this.tipoPagina);
            this.GerarDadosNFSeCancelada(idNotaFiscal);
            // Service items are added only under the first page id; the later page groups repeat
            // only the header sections.
            this.GerarItensServicosSilTecnologia(dsXml, idNotaFiscal);

            for (var i = 2; i <= qtdePaginasNota; i++)
            {
                idNotaFiscal++;

                this.ListaIdNotaFiscal.Add(idNotaFiscal);

                if (i == qtdePaginasNota)
                    this.tipoPagina = TipoPagina.Normal;

                this.GerarDadosNotaFiscalSilTecnologia(dsXml, idNotaFiscal, i);
                this.GerarDadosPrestadorSilTecnologia(dsXml, idNotaFiscal);
                this.GeraDadosTomadorSilTecnologia(dsXml, idNotaFiscal);
                this.GerarDadosServicoSilTecnologia(dsXml, idNotaFiscal, this.tipoPagina);
                this.GerarDadosNFSeCancelada(idNotaFiscal);
            }

            // Runs once, after all page groups exist, with the computed page count.
            this.CorrigirItensNota(qtdePaginasNota);
        }

        /// <summary>
        /// Método responsável por preencher os dados da identificação da Nota Fiscal.
        /// </summary>
        /// <param name="dsXml">Objeto do tipo XElement contendo o conteúdo da Nota Fiscal.</param>
        /// <param name="idNotaFiscal">Valor que irá identificar qual a Nota Fiscal.</param>
        /// <param name="pagina">Página da Nota Fiscal.</param>
        private void GerarDadosNotaFiscalSilTecnologia(XElement dsXml, ushort idNotaFiscal, Int32 pagina)
        {
            // Adds the page row and the identification row for one page; a null note element adds
            // neither.
            if (dsXml == null) return;

            var novaLinha = dsNFSeDanfe.NotaFiscal.NewNotaFiscalRow();
            novaLinha.IdNotaFiscal = idNotaFiscal.ToString();
            novaLinha.TotalPaginas = String.Empty;
            novaLinha.Pagina = pagina.ToString();

            dsNFSeDanfe.NotaFiscal.AddNotaFiscalRow(novaLinha);

            var linhaIdentificacao = dsNFSeDanfe.IdentificacaoNF.NewIdentificacaoNFRow();
            linhaIdentificacao.IdNotaFiscal = idNotaFiscal.ToString();

            // A missing NumeroNota gives an empty number. A present but non-integer value leaves
            // TryParse's result at 0, so "0" is what reaches Formatar.
            if (dsXml.Element(XName.Get("NumeroNota")) == null)
                linhaIdentificacao.Numero = String.Empty;
            else
            {
                Int32 numero;
                Int32.TryParse(dsXml.Element(XName.Get("NumeroNota")).Value, out numero);
                linhaIdentificacao.Numero = Formatar(numero.ToString(), "#########");
            }

            linhaIdentificacao.CodigoVerificacao =
                TratarCampo(dsXml.Element(XName.Get("ChaveValidacao")), TipoCampo.Texto);
            linhaIdentificacao.DataEmissao = TratarCampo(dsXml.Element(XName.Get("DataEmissao")),
                TipoCampo.Data, "dd/MM/yyyy");
            // These three flags are fixed at "2" for this layout and are not read from the XML.
            linhaIdentificacao.RegimeEspecialTributacao = "2";
            linhaIdentificacao.OptanteSimplesNacional = "2";
            linhaIdentificacao.IncentivadorCultural = "2";
            linhaIdentificacao.NumeroRps =
                TratarCampo(dsXml.Element(XName.Get("NumeroRps")), TipoCampo.NumeroInteiro);
            linhaIdentificacao.Serie =
                TratarCampo(dsXml.Element(XName.Get("CodigoSerie")), TipoCampo.NumeroInteiro);
            linhaIdentificacao.Tipo = String.Empty;
            // The raw NaturezaOperacao text, or null when the element is absent, is mapped through
            // ObterNaturezaOperacaoSilTecnologia.
            linhaIdentificacao.NaturezaOperacao =
                this.ObterNaturezaOperacaoSilTecnologia(dsXml.Element(XName.Get("NaturezaOperacao"))?.Value);
            // Competencia is read from fatorgerador as an integer and formatted with the "00/0000"
            // pattern.
            linhaIdentificacao.Competencia = TratarCampo(dsXml.Element(XName.Get("fatorgerador")),
                TipoCampo.NumeroInteiro, "00/0000");

            dsNFSeDanfe.IdentificacaoNF.AddIdentificacaoNFRow(linhaIdentificacao);
        }

        /// <summary>
        /// Método responsável por preencher os dados do Prestador.
        /// </summary>
        /// <param name="dsXml">Objeto do tipo XElement contendo o conteúdo da Nota Fiscal.</param>
        /// <param name="idNotaFiscal">Valor que irá identificar qual a Nota Fiscal.</param>
        private void GerarDadosPrestadorSilTecnologia(XElement dsXml, ushort idNotaFiscal)
        {
            // Builds the provider row from the letterhead lines in the XML, plus the emitter
            // record for the logo, municipal registration and CNPJ.
            if (dsXml == null) return;

            var linhaPrestador = dsNFSeDanfe.Prestador.NewPrestadorRow();
            linhaPrestador.IdNotaFiscal = idNotaFiscal.ToString();

            var _logotipo = dsXml.Element(XName.Get("TimbreContribuinteLogo"))?.Value;

            // The emitter's logo takes priority. The XML logo is used only when the emitter has
            // none, and then only when the XML value is non-empty.
            if (this.UmEmitente.Logotipo == null ||
                this.UmEmitente.Logotipo.Length == 0)
            {
                if (!String.IsNullOrEmpty(_logotipo))
                    linhaPrestador.Imagem = Encoding.ASCII.GetBytes(_logotipo);
            }
            else
                linhaPrestador.Imagem = this.UmEmitente.Logotipo;

            // InstitucionalLinha1 - Sempre virá com o nome da empresa, pois é enviado no método 
            // MontarTextoInstitucional
            linhaPrestador.RazaoSocial = dsXml.Element(XName.Get("TimbreContribuinteLinha1"))?.Value;

            // InstitucionalLinha2 - Este linha pode vir ou não preenchida. Abaixo estão os possíveis
            // casos de preenchimento.
            // Necessário validar isso, pois se não ela dá erro ao separar os valores. 
            var _institucionalLinha2 = dsXml.Element(XName.Get("TimbreContribuinteLinha2"))?.Value;
            String[] insLinha2 = null;

            if (!String.IsNullOrEmpty(_institucionalLinha2))
            {
                // Array para armazenar os valores de quando separar a linha 2.
                insLinha2 = _institucionalLinha2.Split(',');

                if (insLinha2.Length > 1)
                {
                    // CASO 1: LOGRADOURO, NUMERO - BAIRRO
                    linhaPrestador.Endereco = insLinha2[0];
                    var complementoBairro = insLinha2[1].Split('-');
                    linhaPrestador.Endereco += ", " + complementoBairro[0];
                    linhaPrestador.Bairro = complementoBairro[1];
                }
            }


            // InstitucionalLinha3 - Sempre virá com dados da cidade e do CEP.
            var _institucionalLinha3 = dsXml.Element(XName.Get("TimbreContribuinteLinha3"))?.Value;

            if (!String.IsNullOrEmpty(_institucionalLinha3))
            {
                // Array para armazenar os valores de quando separar a linha 3.
                var insLinha3 = _institucionalLinha3.Split(' ', '-', ' ');

                linhaPrestador.Cep = insLinha3[1] + "-" + insLinha3[2];
                linhaPrestador.CodMunicipio = insLinha3[5];
                linhaPrestador.Uf = insLinha3[8];
            }

            // Dados provenientes do próprio sistema.
            linhaPrestador.InscricaoMunicipal = this.UmEmitente.InscricaoMunicipal;
            // Convert.ToUInt64 needs a digits-only CNPJ; any punctuation throws FormatException.
            // The zero placeholders keep leading zeros, and the backslashes make the dots literal.
            UInt64 cnpj = Convert.ToUInt64(this.UmEmitente.CNPJ);
            linhaPrestador.Cnpj = cnpj.ToString(@"00\.000\.000\.0000-00");

            dsNFSeDanfe.Prestador.AddPrestadorRow(linhaPrestador);
        }

        /// <summary>
        /// Método responsável por preencher os dados do Tomador.
        /// </summary>
        /// <param name="dsXml">Objeto do tipo XElement contendo o conteúdo da Nota Fiscal.</param>
        /// <param name="idNotaFiscal">Valor que irá identificar qual a Nota Fiscal.</param>
        private void GeraDadosTomadorSilTecnologia(XElement dsXml, ushort idNotaFiscal)
        {
            // Builds the customer row from the flat Cliente* elements of the note; a null note
            // element adds nothing.
            if (dsXml == null) return;

            var linhaTomador = dsNFSeDanfe.Tomador.NewTomadorRow();
            linhaTomador.IdNotaFiscal = idNotaFiscal.ToString();
            linhaTomador.RazaoSocial =
                TratarCampo(dsXml.Element(XName.Get("ClienteNomeRazaoSocial")), TipoCampo.Texto);

            if (!String.IsNullOrEmpty(this.CodigoTomador))
                linhaTomador.RazaoSocial += " - (" + this.CodigoTomador.Trim() + ")";

            linhaTomador.InscricaoMunicipal =
                TratarCampo(dsXml.Element(XName.Get("ClienteInscricaoMunicipal")), TipoCampo.Texto);

            var elCNPJ_CPF = dsXml.Element(XName.Get("ClienteCNPJCPF"));

            if (elCNPJ_CPF != null)
            {
                // Exactly 11 characters is formatted as a CPF. Any other length, including a
                // punctuated CPF, goes through the CNPJ mask.
                if (elCNPJ_CPF.Value.Length == 11) //Trata-se de um CPF
                {
                    linhaTomador.CNPJ_CPF = TratarCampo(elCNPJ_CPF,
                        TipoCampo.NumeroInteiro, "D11",
                        "###.###.###-##");
                }
                else //Trata-se de um CNPJ
                {
                    linhaTomador.CNPJ_CPF = TratarCampo(elCNPJ_CPF,
                        TipoCampo.NumeroInteiro, "D14",
                        "##.###.###/####-##");
                }
            }
            else
                linhaTomador.CNPJ_CPF = string.Empty;

            // For a missing element, ?.Value yields null, and string concatenation treats null as
            // empty, so two missing parts give just ", ".
            linhaTomador.Endereco =
                dsXml.Element(XName.Get("ClienteEndereco"))?.Value + ", " +
                dsXml.Element(XName.Get("ClienteNumeroLogradouro"))?.Value;
            // This layout has no complement field, so Complemento is always empty.
            linhaTomador.Complemento = String.Empty;
            linhaTomador.Bairro = dsXml.Element(XName.Get("ClienteBairro"))?.Value;
            linhaTomador.Cep = Formatar(dsXml.Element(XName.Get("ClienteCEP"))?.Value, "##.###-###");
            linhaTomador.CodMunicipio =
                TratarCampo(dsXml.Element(XName.Get("ClienteCidade")), TipoCampo.Texto);
            linhaTomador.Uf =
                TratarCampo(dsXml.Element(XName.Get("ClienteUF")), TipoCampo.Texto);

            // Telefone is assigned only when ClienteFone exists, and its text is passed through
            // TratarTelefone; otherwise the column is left unassigned.
            if (dsXml.Element(XName.Get("ClienteFone")) != null)
            {
                string telefone = dsXml.Element(XName.Get("ClienteFone")).Value;
                linhaTomador.Telefone = TratarTelefone(telefone);
            }

            linhaTomador.Email =
                TratarCampo(dsXml.Element(XName.Get("ClienteEmail")), TipoCampo.Texto);

            dsNFSeDanfe.Tomador.AddTomadorRow(linhaTomador);
        }

        #endregion Método para Enviar o XML Como Parametro no Dataset - Silustituindo xsd
    }
}
