/*
 * Builds the print data for one service invoice from an authorized XML plus a unified XML that
 * carries host groups in the xmlnsHost namespace. For the GIAP layout it downloads a ready PDF
 * instead. Each ProcessarImpressao method parses the XML strings, finds the elements its layout
 * needs, and calls an Adicionar method that fills dsNFSeDanfe rows keyed by a note id. It then
 * calls ProcessarNotaParaExportacao, or ProcessarRPSParaExportacao for an RPS. The methods share
 * instance state: tipoPagina, totalItensPorPagina, ListaIdNotaFiscal and NFSeStream. The DSF paths
 * can split one note over several pages, each built by the same sequence of calls.
 */
#region usings

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Net.Http;
using System.Net;

#endregion usings

namespace MelleVik.Danfe.Utils {
    public partial class ProcessadorRelatorioNFSe : IDisposable {

        #region gerar dados valores servico

        /// <summary>
        /// Fills one Valores row for the service idServico from the children of elValores, looked
        /// up in namespace xmlns. On a Normal page each amount goes through TratarCampo as a
        /// NumeroValor with "N2" as the format. On any other page type the amount columns get
        /// textoAsterisco instead, so figures appear only on a Normal page.
        /// </summary>
        private void GerarDadosValoresServicoSimpliss(XElement elValores, string idServico,
            ushort idNotaFiscal, string xmlns, TipoPagina tipoPagina) {

            // NewValoresRow returns a row with the table's columns that is not yet part of the
            // table. It joins dsNFSeDanfe.Valores only at AddValoresRow below, so the columns can
            // be set in any order before that.
            DsDanfeNFSe.ValoresRow rValores = dsNFSeDanfe.Valores.NewValoresRow();

            // The ushort id is stored as its decimal text, so note 3 becomes "3".
            rValores.IdNotaFiscal = idNotaFiscal.ToString();
            rValores.IdServico = idServico;

            // Every amount below follows this pattern. A missing child element makes Element
            // return null, and that null is passed to TratarCampo, which decides the text. With
            // tipoPagina set to Ultima, for example, ValorCofins and all its siblings become
            // textoAsterisco and no XML is read for them.
            rValores.ValorCofins =
                tipoPagina == TipoPagina.Normal
                    ? TratarCampo(elValores.Element(XName.Get("ValorCofins", xmlns)), TipoCampo.NumeroValor, "N2")
                    : textoAsterisco;
            rValores.ValorPis =
                tipoPagina == TipoPagina.Normal
                    ? TratarCampo(elValores.Element(XName.Get("ValorPis", xmlns)), TipoCampo.NumeroValor, "N2")
                    : textoAsterisco;
            // Contributions and withholdings (Cofins, Pis, Csll, Inss, Ir, IssRetido) are read as
            // separate children of the same Valores element, each by its own name.
            rValores.ValorCsll =
                tipoPagina == TipoPagina.Normal
                    ?
                    TratarCampo(elValores.Element(XName.Get("ValorCsll", xmlns)), TipoCampo.NumeroValor, "N2")
                    : textoAsterisco;
            rValores.ValorDeducoes =
                tipoPagina == TipoPagina.Normal
                    ? TratarCampo(elValores.Element(XName.Get("ValorDeducoes", xmlns)), TipoCampo.NumeroValor, "N2")
                    : textoAsterisco;
            rValores.ValorInss =
                tipoPagina == TipoPagina.Normal
                    ?
                    TratarCampo(elValores.Element(XName.Get("ValorInss", xmlns)), TipoCampo.NumeroValor, "N2")
                    : textoAsterisco;
            rValores.ValorIr =
                tipoPagina == TipoPagina.Normal
                    ? TratarCampo(elValores.Element(XName.Get("ValorIr", xmlns)), TipoCampo.NumeroValor, "N2")
                    : textoAsterisco;
            rValores.ValorIssRetido =
                tipoPagina == TipoPagina.Normal
                    ?
                    TratarCampo(elValores.Element(XName.Get("ValorIssRetido", xmlns)), TipoCampo.NumeroValor, "N2")
                    : textoAsterisco;
            // ValorLiquidoNfse is read from the XML as given, not computed from the other amounts
            // here.
            rValores.ValorLiquidoNfse =
                tipoPagina == TipoPagina.Normal
                    ?
                    TratarCampo(elValores.Element(XName.Get("ValorLiquidoNfse", xmlns)), TipoCampo.NumeroValor, "N2")
                    : textoAsterisco;
            rValores.ValorIss =
                tipoPagina == TipoPagina.Normal
                    ? TratarCampo(elValores.Element(XName.Get("ValorIss", xmlns)), TipoCampo.NumeroValor, "N2")
                    : textoAsterisco;
            rValores.ValorServicos =
                tipoPagina == TipoPagina.Normal
                    ?
                    TratarCampo(elValores.Element(XName.Get("ValorServicos", xmlns)), TipoCampo.NumeroValor, "N2")
                    : textoAsterisco;
            rValores.DescontoIncondicionado =
                tipoPagina == TipoPagina.Normal
                    ?
                    TratarCampo(elValores.Element(XName.Get("DescontoIncondicionado", xmlns)), TipoCampo.NumeroValor,
                        "N2")
                    : textoAsterisco;
            rValores.DescontoCondicionado =
                tipoPagina == TipoPagina.Normal
                    ?
                    TratarCampo(elValores.Element(XName.Get("DescontoCondicionado", xmlns)), TipoCampo.NumeroValor,
                        "N2")
                    : textoAsterisco;
            // BaseCalculo and Aliquota are formatted the same way as money values, with "N2", so
            // an Aliquota is shown with two decimals.
            rValores.BaseCalculo =
                tipoPagina == TipoPagina.Normal
                    ?
                    TratarCampo(elValores.Element(XName.Get("BaseCalculo", xmlns)), TipoCampo.NumeroValor, "N2")
                    : textoAsterisco;
            rValores.Aliquota =
                tipoPagina == TipoPagina.Normal
                    ?
                    TratarCampo(elValores.Element(XName.Get("Aliquota", xmlns)), TipoCampo.NumeroValor, "N2")
                    : textoAsterisco;
            rValores.OutrasRetencoes =
                tipoPagina == TipoPagina.Normal
                    ?
                    TratarCampo(elValores.Element(XName.Get("OutrasRetencoes", xmlns)), TipoCampo.NumeroValor, "N2")
                    : textoAsterisco;

            // IssRetido sits outside the page-type test, so it is filled on every page. It is read
            // as a NumeroInteiro with no format argument.
            rValores.IssRetido = TratarCampo(elValores.Element(XName.Get("IssRetido", xmlns)), TipoCampo.NumeroInteiro);

            // The row is added only after every column is set. An exception in any TratarCampo
            // call above leaves the table without this row.
            dsNFSeDanfe.Valores.AddValoresRow(rValores);
        }

        #endregion gerar dados valores servico

        #region processar impressao DSF

        /// <summary>
        /// XDocument.Parse throws an XmlException for malformed input, so bad XML ends in an
        /// exception, not in a false result. The note starts with id 1, and AdicionarNotaDSF may
        /// hand out further ids for extra pages.
        /// </summary>
        private bool ProcessarImpressaoDSF(string xmlUnificado, string xmlAutorizado) {
            XDocument docUnificado = XDocument.Parse(xmlUnificado);
            XDocument docAutorizado = XDocument.Parse(xmlAutorizado);
            XElement rootAutorizado = docAutorizado.Root;
            XElement rootUnificado = docUnificado.Root;

            ushort idNotaFiscal = 1;

            if (rootAutorizado != null) {
                // Export runs once, after AdicionarNotaDSF has added the rows for every page of
                // the note.
                AdicionarNotaDSF(rootAutorizado, rootUnificado, idNotaFiscal);

                ProcessarNotaParaExportacao();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Works out the page count first. It then builds page 1 with provider, service, customer,
        /// payment and cancellation data, plus either the authorized Itens or lines built from the
        /// Ixvinia groups. Pages 2 to TotalPaginas repeat the header groups, without items, each
        /// under its own id. CorrigirItensNota runs last and receives the final page count.
        /// </summary>
        private void AdicionarNotaDSF(XElement elAutorizado, XElement elUnificado, ushort IdNotaFiscal) {
            // Ixvinia_ItensServico and Ixvinia_Cobranca may be absent. These variables are then
            // null and are only passed on to the page-count and item methods.
            XElement elIxviniaItens = elUnificado.Element(XName.Get("Ixvinia_ItensServico", xmlnsHost));
            XElement elIxviniaIdentificacao = elUnificado.Element(XName.Get("Ixvinia_Identificacao", xmlnsHost));
            // Ixvinia_Identificacao must exist in the unified XML, because it is read here
            // without a null check.
            XElement elIxviniaDadosPrestador = elIxviniaIdentificacao.Element(XName.Get("Ixvinia_DadosPrestador", xmlnsHost));
            XElement elIxviniaVencimentos = elUnificado.Element(XName.Get("Ixvinia_Cobranca", xmlnsHost));

            // dadosAdicionais stays null when Ixvinia_DadosAdicionais is absent.
            string dadosAdicionais = elUnificado.Element(XName.Get("Ixvinia_DadosAdicionais", xmlnsHost)) == null
                ? null
                : elUnificado.Element(XName.Get("Ixvinia_DadosAdicionais", xmlnsHost)).Value;

            // Itens is looked up with no namespace, while the Ixvinia groups use xmlnsHost. Its
            // children are what the item count below measures.
            XElement elItens = elAutorizado.Element(XName.Get("Itens"));

            // tipoPagina is instance state, not a parameter of the calls below. It is set to
            // Normal here for each note, whatever an earlier call left in it.
            tipoPagina = TipoPagina.Normal;
            int TotalPaginas = 0;

            // With items, the page count is the items plus the Ixvinia count divided by
            // totalItensPorPagina, rounded up. For example, with 24 per page,
            // 20 items plus 10 from ObterTotalPaginasIxvinia gives 30 > 24, so 2 pages; 20 plus 3
            // gives 23, so 1 page.
            if (elItens != null && elItens.Elements().Count() > 0) {
                //considerando a primeira pagina
                TotalPaginas = 1;

                //calculando o total de itens a serem impressos
                int TotalItens = elItens.Elements().Count();

                //se existir itens de vencimentos de cobranca somar ao total de itens a serem impressos e calcular o total de paginas
                int paginasCobranca = ObterTotalPaginasIxvinia(elIxviniaItens, elIxviniaVencimentos, dadosAdicionais);
                // In this branch the value from ObterTotalPaginasIxvinia is added to a count of
                // item lines and then divided by totalItensPorPagina, as the earlier comment
                // shows.
                TotalItens += paginasCobranca;

                //se o total de itens a serem impressos for maior que o total de itens por pagina incrementar o total de paginas
                if (TotalItens > this.totalItensPorPagina)
                    TotalPaginas = (TotalItens + this.totalItensPorPagina - 1) / this.totalItensPorPagina;
            }
            else {
                // Without authorized items, the result of ObterTotalPaginasIxvinia is used
                // directly as the page count. A result of 0 or 1 still builds page 1 below and
                // skips the extra-page loop.
                TotalPaginas = ObterTotalPaginasIxvinia(elIxviniaItens, elIxviniaVencimentos, dadosAdicionais);                
            }                

            // With more than one page, page 1 and every middle page are built while tipoPagina is
            // Ultima. The loop switches it to Normal only for the last page, so 3 pages run as
            // Ultima, Ultima, Normal.
            if (TotalPaginas > 1)
                tipoPagina = TipoPagina.Ultima;


            // Page 1 is recorded under the id the caller passed in. Extra pages append the ids
            // that follow it.
            ListaIdNotaFiscal.Add(IdNotaFiscal);
            // The first argument is the page number, 1 here and idx in the loop.
            // Ixvinia_EspecificoNFSe is looked up again for each call.
            AdicionarDadosPrestadorServicoDSF(1, elIxviniaDadosPrestador, elAutorizado.Element(XName.Get("Prestador")),
                elUnificado.Element(XName.Get("Ixvinia_EspecificoNFSe", xmlnsHost)), IdNotaFiscal);
            AdicionarDadosDadosServicoDSF(elAutorizado.Element(XName.Get("ServicosPrestados")), IdNotaFiscal);
            AdicionarDadosTomadorDSF(elAutorizado.Element(XName.Get("Tomador")), IdNotaFiscal);
            AdicionarDadosCondicaoPagamentoDSF(elAutorizado.Element(XName.Get("DadosPagamento")), IdNotaFiscal);
            // The cancellation data is generated for each page id, so every page carries it, not
            // only the first.
            GerarDadosNFSeCancelada(IdNotaFiscal);

            // Item rows go only on page 1. It gets the authorized Itens when present, otherwise
            // lines from the Ixvinia items, billing data and dadosAdicionais.
            if (elItens != null && elItens.Elements().Count() > 0) {
                AdicionarDadosValoresServicoDSF(elAutorizado.Element(XName.Get("Itens")), IdNotaFiscal);
            }
            else {                
                GerarItensNota(elIxviniaItens, elIxviniaVencimentos, dadosAdicionais, IdNotaFiscal);                
            }                

            // Each extra page gets the next id. For a note starting at 1 with 3 pages, pages 2 and
            // 3 get ids 2 and 3, and both are appended to ListaIdNotaFiscal.
            for (int idx = 2; idx <= TotalPaginas; idx++) {
                IdNotaFiscal += 1;
                ListaIdNotaFiscal.Add(IdNotaFiscal);

                // Only the final page goes back to Normal. When TotalPaginas is 1 this loop does
                // not run and tipoPagina stays Normal from before.
                if (idx == TotalPaginas)
                    tipoPagina = TipoPagina.Normal;

                AdicionarDadosPrestadorServicoDSF(idx, elIxviniaDadosPrestador,
                    elAutorizado.Element(XName.Get("Prestador")),
                    elUnificado.Element(XName.Get("Ixvinia_EspecificoNFSe", xmlnsHost)), IdNotaFiscal);
                AdicionarDadosDadosServicoDSF(elAutorizado.Element(XName.Get("ServicosPrestados")), IdNotaFiscal);
                AdicionarDadosTomadorDSF(elAutorizado.Element(XName.Get("Tomador")), IdNotaFiscal);
                AdicionarDadosCondicaoPagamentoDSF(elAutorizado.Element(XName.Get("DadosPagamento")), IdNotaFiscal);
                GerarDadosNFSeCancelada(IdNotaFiscal);
            }

            //preenchendo os campos que serão utilizados apenas na última página
            CorrigirItensNota(TotalPaginas);
        }

        #endregion processar impressao DSF

        #region processar impressao DSF V2.04
        /// <summary>
        /// Handles the ABRASF 2.04 DSF layout as a single call to AdicionarNotaDSFV204, with page
        /// number 1 and note id 1. It returns false only when the authorized root is null.
        /// Otherwise it exports and returns true.
        /// </summary>
        private bool ProcessarImpressaoDSFV204(string xmlUnificado, string xmlAutorizado) {
            // Every element under Nfse is looked up only in this ABRASF namespace. Unqualified
            // elements are tried only when searching for Nfse itself.
            string xmlns = "http://www.abrasf.org.br/nfse.xsd";

            XDocument docUnificado = XDocument.Parse(xmlUnificado);
            XDocument docAutorizado = XDocument.Parse(xmlAutorizado);
            XElement rootUnificado = docUnificado.Root;
            XElement rootAutorizado = docAutorizado.Root;

            if (rootAutorizado == null)
                return false;

            // Ixvinia_Identificacao is read through without a null check, so the unified XML must
            // contain it. The items and billing groups may be missing and pass on as null.
            XElement elIxviniaItens = rootUnificado.Element(XName.Get("Ixvinia_ItensServico", xmlnsHost));
            XElement elIxviniaIdentificacao = rootUnificado.Element(XName.Get("Ixvinia_Identificacao", xmlnsHost));
            XElement elIxviniaDadosPrestador = elIxviniaIdentificacao.Element(XName.Get("Ixvinia_DadosPrestador", xmlnsHost));
            XElement elIxviniaVencimentos = rootUnificado.Element(XName.Get("Ixvinia_Cobranca", xmlnsHost));

            // Nfse is searched in three steps: a child in the ABRASF namespace, then an
            // unqualified child, then the root itself when its local name is Nfse.
            XElement elNfse = rootAutorizado.Element(XName.Get("Nfse", xmlns));

            if (elNfse == null) {
                elNfse = rootAutorizado.Element(XName.Get("Nfse"));
                if (elNfse == null) {
                    if (rootAutorizado.Name.LocalName.Equals("Nfse"))
                        elNfse = rootAutorizado;
                }
            }

            if (elNfse == null)
                throw new ApplicationException("Não encontrado elemento Nfse no xml unificado!");

            // InfNfse, DeclaracaoPrestacaoServico, InfDeclaracaoPrestacaoServico and Servico are
            // read through without null checks, so each must exist in the ABRASF namespace.
            // PrestadorServico, ValoresNfse, TomadorServico and Valores may be null and are passed
            // on as they are.
            XElement elInfNfse = elNfse.Element(XName.Get("InfNfse", xmlns));

            XElement elPrestador = elInfNfse.Element(XName.Get("PrestadorServico", xmlns));
            XElement elValoresNfse = elInfNfse.Element(XName.Get("ValoresNfse", xmlns));
            XElement elInfDps = elInfNfse.Element(XName.Get("DeclaracaoPrestacaoServico", xmlns));
            XElement elInfDecPrest = elInfDps.Element(XName.Get("InfDeclaracaoPrestacaoServico", xmlns));
            XElement elTomador = elInfDecPrest.Element(XName.Get("TomadorServico", xmlns));
            XElement elServicos = elInfDecPrest.Element(XName.Get("Servico", xmlns));
            XElement elValores = elServicos.Element(XName.Get("Valores", xmlns));
            
            // Discriminacao and Ixvinia_DadosAdicionais are optional. The null-conditional
            // operator gives null when an element is absent.
            string itenServico = elServicos.Element(XName.Get("Discriminacao", xmlns))?.Value;
            string dadosAdicionais = rootUnificado.Element(XName.Get("Ixvinia_DadosAdicionais", xmlnsHost))?.Value;

            ushort idNotaFiscal = 1;
            // This assignment replaces the instance field, and the value stays in place for any
            // later call on the same processor.
            totalItensPorPagina = 24;
            AdicionarNotaDSFV204(1, elIxviniaDadosPrestador, elPrestador, elInfNfse, elInfDecPrest, elTomador, elServicos, xmlns, elValores, elIxviniaItens, elIxviniaVencimentos, itenServico, dadosAdicionais, idNotaFiscal, elValoresNfse);

            ProcessarNotaParaExportacao();
            return true;
        }
        #endregion processar impressao DSF V204

        #region processar impressao SaoPaulo

        /// <summary>
        /// Handles the São Paulo layout. It requires an unqualified NFe child of the authorized
        /// root and throws an ApplicationException otherwise. The unified XML is parsed only after
        /// that check passes.
        /// </summary>
        private bool ProcessarImpressaoSaoPaulo(string xmlUnificado, string xmlAutorizado) {
            XDocument docAutorizado = XDocument.Parse(xmlAutorizado);
            XElement rootAutorizado = docAutorizado.Root;

            XElement elNFe = rootAutorizado.Element(XName.Get("NFe"));

            if (elNFe == null)
                throw new ApplicationException("Não encontrado elemento NFe do xml autorizado!");

            XDocument docUnificado = XDocument.Parse(xmlUnificado);
            XElement rootUnificado = docUnificado.Root;

            ushort idNotaFiscal = 1;

            if (elNFe != null) {
                AdicionarNotaSaoPaulo(elNFe, rootUnificado, idNotaFiscal);

                ProcessarNotaParaExportacao();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds a single page under idNotaFiscal. Ixvinia_Identificacao is optional here: when it
        /// is absent, elDadosPrestador is null and is passed on as null.
        /// </summary>
        private void AdicionarNotaSaoPaulo(XElement elNFe, XElement rootUnificado, ushort idNotaFiscal) {
            XElement elIxviniaIdentificacao = rootUnificado.Element(XName.Get("Ixvinia_Identificacao", xmlnsHost));
            XElement elDadosPrestador = elIxviniaIdentificacao?.Element(XName.Get("Ixvinia_DadosPrestador", xmlnsHost));

            // The ushort id is widened to int for ListaIdNotaFiscal.
            ListaIdNotaFiscal.Add((int)idNotaFiscal);

            // Provider, services, customer and payment groups come from unqualified children of
            // NFe. The cancellation data follows them for the same id.
            AdicionarDadosPrestadorServicoSaoPaulo(idNotaFiscal, elDadosPrestador, elNFe.Element(XName.Get("PrestadorServico")));
            #region Servicos
            AdicionarDadosServicoSaoPaulo(elNFe.Element(XName.Get("ServicosPrestados")), idNotaFiscal);
            #endregion Servicos
            #region Tomador
            AdicionarDadosTomadorSaoPaulo(elNFe.Element(XName.Get("Tomador")), idNotaFiscal);
            #endregion Tomador
            #region Pagamento
            AdicionarDadosCondicaoPagamentoSaoPaulo(elNFe.Element(XName.Get("DadosPagamento")), idNotaFiscal);
            #endregion Pagamento

            GerarDadosNFSeCancelada(idNotaFiscal);
        }
        #endregion processar impressao SaoPaulo

        #region processar impressao Betha
        /// <summary>
        /// Handles the Betha layout. Each required element is sought first in the Betha namespace
        /// and then without one. When both lookups fail, it throws an ApplicationException that
        /// names the element. The unified XML is parsed only after all of these checks.
        /// </summary>
        private bool ProcessarImpressaoBetha(string xmlUnificado, string xmlAutorizado) {
            string xmlns = "http://www.betha.com.br/e-nota-contribuinte-ws";

            XDocument docAutorizado = XDocument.Parse(xmlAutorizado);
            XElement rootAutorizado = docAutorizado.Root;

            XElement elNFe = rootAutorizado.Element(XName.Get("Nfse", xmlns));

            if (elNFe == null)
                elNFe = rootAutorizado.Element(XName.Get("Nfse"));

            // When neither Nfse child exists, the root itself is treated as Nfse. A document of
            // the wrong kind is then rejected at the InfNfse lookup below.
            if (elNFe == null)
                elNFe = rootAutorizado;

            if (elNFe == null)
                throw new ApplicationException("Não foi encontrado elemento Nfse no xml autorizado - Padrão Betha");

            XElement elInfNfse = elNFe.Element(XName.Get("InfNfse", xmlns));

            if (elInfNfse == null)
                elInfNfse = elNFe.Element(XName.Get("InfNfse"));

            if (elInfNfse == null)
                throw new ApplicationException("Não foi encontrado o elemento InfNfse no xml autorizado - Padrão Betha");

            XElement elDeclaracaoPrestacaoServico = elInfNfse.Element(XName.Get("DeclaracaoPrestacaoServico", xmlns));

            if (elDeclaracaoPrestacaoServico == null)
                elDeclaracaoPrestacaoServico = elInfNfse.Element(XName.Get("DeclaracaoPrestacaoServico"));

            if (elDeclaracaoPrestacaoServico == null)
                throw new ApplicationException("Não foi encontrado o elemento DeclaracaoPrestacaoServico no xml autorizado - Padrão Betha");

            XElement elInfDec = elDeclaracaoPrestacaoServico.Element(XName.Get("InfDeclaracaoPrestacaoServico", xmlns));

            if (elInfDec == null)
                elInfDec = elDeclaracaoPrestacaoServico.Element(XName.Get("InfDeclaracaoPrestacaoServico"));

            if (elInfDec == null)
                throw new ApplicationException("Não foi encontrado o elemento InfDeclaracaoPrestacaoServico no xml autorizado - Padrão Betha");

            // PrestadorServico and ValoresNfse sit under InfNfse, while Tomador, Servico and Rps
            // sit under InfDeclaracaoPrestacaoServico.
            XElement elPrestador = elInfNfse.Element(XName.Get("PrestadorServico", xmlns));

            if (elPrestador == null)
                elPrestador = elInfNfse.Element(XName.Get("PrestadorServico"));

            if (elPrestador == null)
                throw new ApplicationException("Não foi encontrado o elemento PrestadorServico no xml autorizado - Padrão Betha");

            XElement elTomador = elInfDec.Element(XName.Get("Tomador", xmlns));

            if (elTomador == null)
                elTomador = elInfDec.Element(XName.Get("Tomador"));

            if (elTomador == null)
                throw new ApplicationException("Não foi encontrado o elemento Tomador no xml autorizado - Padrão Betha");

            XElement elValoresNFse = elInfNfse.Element(XName.Get("ValoresNfse", xmlns));

            if (elValoresNFse == null)
                elValoresNFse = elInfNfse.Element(XName.Get("ValoresNfse"));

            if (elValoresNFse == null)
                throw new ApplicationException("Não foi encontrado o elemento ValoresNfse no xml autorizado - Padrão Betha");

            XElement elServico = elInfDec.Element(XName.Get("Servico", xmlns));

            if (elServico == null)
                elServico = elInfDec.Element(XName.Get("Servico"));

            if (elServico == null)
                throw new ApplicationException("Não foi encontrado o elemento Servico no xml autorizado - Padrão Betha");

            XElement elRps = elInfDec.Element(XName.Get("Rps", xmlns));

            if (elRps == null)
                elRps = elInfDec.Element(XName.Get("Rps"));

            if (elRps == null)
                throw new ApplicationException("Não foi encontrado o elemento RPS no xml autorizado - Padrão Betha");

            // IdentificacaoRps has no throw when missing, unlike the elements above. It may reach
            // AdicionarDadosRpsBetha as null.
            XElement elIdRps = elRps.Element(XName.Get("IdentificacaoRps", xmlns));

            if (elIdRps == null)
                elIdRps = elRps.Element(XName.Get("IdentificacaoRps"));

            XDocument docUnificado = XDocument.Parse(xmlUnificado);
            XElement rootUnificado = docUnificado.Root;

            ushort idNotaFiscal = 1;

            if (elNFe == null)
                return false;

            // All the elements found above go to AdicionarNotaBetha for a single page under id 1.
            AdicionarNotaBetha(elIdRps, rootUnificado, elInfDec, elPrestador, elTomador, elValoresNFse, elServico, idNotaFiscal);
            
            ProcessarNotaParaExportacao();
            return true;
        }

        /// <summary>
        /// Records the id once and adds provider, service, RPS, values and customer rows in that
        /// order, then the cancellation data. Only the provider call gets the page number, 1.
        /// </summary>
        private void AdicionarNotaBetha( XElement elIdRps, XElement rootUnificado, XElement elInfDec, XElement elPrestador, XElement elTomador, XElement elValoresNFse, XElement elServico, ushort idNotaFiscal ) {
            XElement elIxviniaIdentificacao = rootUnificado.Element(XName.Get("Ixvinia_Identificacao", xmlnsHost));
            XElement elDadosPrestador = elIxviniaIdentificacao?.Element(XName.Get("Ixvinia_DadosPrestador", xmlnsHost));

            ListaIdNotaFiscal.Add((int)idNotaFiscal);
            AdicionarDadosPrestadorServicoBetha(1, elDadosPrestador, elPrestador, elInfDec, idNotaFiscal);
            AdicionarDadosServicoBetha(elServico, idNotaFiscal);
            AdicionarDadosRpsBetha(elIdRps, idNotaFiscal);
            AdicionarDadosValoresServicoBetha(elValoresNFse, idNotaFiscal);
            AdicionarDadosTomadorBetha(elTomador, idNotaFiscal);
            GerarDadosNFSeCancelada(idNotaFiscal);
        }
        #endregion processar impressao Betha

        #region processar impressao rps DSF

        /// <summary>
        /// Handles a DSF RPS. NumeroRPS is read unqualified from the root, and its parsed number
        /// becomes the id for the RPS. Export goes through ProcessarRPSParaExportacao instead of
        /// the note export.
        /// </summary>
        private bool ProcessarImpressaoRPSDSF(string xmlUnificado, string xmlRps) {
            XDocument docUnificado = XDocument.Parse(xmlUnificado);
            XDocument docRps = XDocument.Parse(xmlRps);
            XElement rootUnificado = docUnificado.Root;
            XElement rootRps = docRps.Root;

            XElement elNumeroRps = rootRps.Element(XName.Get("NumeroRPS"));

            // The whole RPS XML is placed in the exception message, so the caller sees the input
            // that lacked NumeroRPS.
            if (elNumeroRps == null)
                throw new ApplicationException("Não foi possível identificar o RPS: Xml RPS: " + xmlRps);

            int idRps;
            // The TryParse result is not checked. Text that is not a number, such as "12A", leaves
            // idRps at 0, and processing goes on with id 0.
            int.TryParse(elNumeroRps.Value, out idRps);

            if (rootRps != null) {
                AdicionarRPSDSF(rootUnificado, rootRps, idRps);

                ProcessarRPSParaExportacao();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Requires Ixvinia_Identificacao and Ixvinia_DadosPrestador, and throws when either is
        /// missing. No Ixvinia_EspecificoNFSe is passed for an RPS.
        /// </summary>
        private void AdicionarRPSDSF(XElement rootUnificado, XElement rootAutorizado, int idRps) {
            XElement elIxviniaIdentificacao = rootUnificado.Element(XName.Get("Ixvinia_Identificacao", xmlnsHost));

            if (elIxviniaIdentificacao == null)
                throw new ApplicationException("Não identificado o grupo Ixvinia_Identificacao no XML");

            XElement elIxviniaDadosPrestador = elIxviniaIdentificacao.Element(XName.Get("Ixvinia_DadosPrestador", xmlnsHost));

            if (elIxviniaDadosPrestador == null)
                throw new ApplicationException("Não identificado o grupo Ixvinia_DadosPrestador no XML");

            // dadosAdicionais is read but not passed to any call in this method.
            string dadosAdicionais = rootUnificado.Element(XName.Get("Ixvinia_DadosAdicionais", xmlnsHost)) == null
                ? null
                : rootUnificado.Element(XName.Get("Ixvinia_DadosAdicionais", xmlnsHost)).Value;
            tipoPagina = TipoPagina.Normal;

            // Elements("Itens") yields the Itens elements directly under the root. The page count
            // below is the number of those elements.
            IEnumerable<XElement> elItens = rootAutorizado.Elements(XName.Get("Itens"));

            int TotalPaginas = 1;

            // This computes 10 items per page, rounded up. For example, 10 items give 1 page, 11
            // give 2, and 21 give 3 (21 minus 10 leaves 11, which is more than 10, so one more
            // page, leaving 1).
            if (elItens.Count() > 10) {
                TotalPaginas++;

                int páginasFaltantes = elItens.Count() - 10;

                while (páginasFaltantes > 10) {
                    TotalPaginas++;
                    páginasFaltantes -= 10;
                }
            }
            
            if (TotalPaginas > 1)
                tipoPagina = TipoPagina.Ultima;

            // The id is added to ListaIdNotaFiscal only once, although extra pages below add rows
            // under the same idRps.
            ListaIdNotaFiscal.Add(idRps);
            // No Ixvinia_EspecificoNFSe is available for an RPS, so null goes in its place.
            AdicionarDadosPrestadorServicoDSF(1, elIxviniaDadosPrestador, rootAutorizado.Element(XName.Get("Prestador")), null, idRps);
            AdicionarDadosDadosServicoDSF(rootAutorizado.Element(XName.Get("ServicosPrestados")), idRps);
            AdicionarDadosTomadorDSF(rootAutorizado.Element(XName.Get("Tomador")), idRps);
            AdicionarDadosCondicaoPagamentoDSF(rootAutorizado.Element(XName.Get("DadosPagamento")), idRps);
            // Item values are added only with page 1, from the first Itens element under the root.
            AdicionarDadosValoresServicoDSF(rootAutorizado.Element(XName.Get("Itens")), idRps);

            // Extra pages repeat the header groups under idRps. The last one is built with
            // tipoPagina back at Normal.
            for (int idx = 2; idx <= TotalPaginas; idx++) {
                if (idx == TotalPaginas)
                    tipoPagina = TipoPagina.Normal;

                AdicionarDadosPrestadorServicoDSF(idx, elIxviniaDadosPrestador, rootAutorizado.Element(XName.Get("Prestador")), null, idRps);
                AdicionarDadosDadosServicoDSF(rootAutorizado.Element(XName.Get("ServicosPrestados")), idRps);
                AdicionarDadosTomadorDSF(rootAutorizado.Element(XName.Get("Tomador")), idRps);
                AdicionarDadosCondicaoPagamentoDSF(rootAutorizado.Element(XName.Get("DadosPagamento")), idRps);
            }
        }

        #endregion processar impressao rps DSF

        #region processar impressao sigissweb

        /// <summary>
        /// The parameters come in the order authorized XML first, then unified XML, the reverse of
        /// the DSF methods. Callers must pass them in this order.
        /// </summary>
        private bool ProcessarImpressaoSigIssWeb(string xmlAutorizado, string xmlUnificado) {
            XDocument docUnificado = XDocument.Parse(xmlUnificado);
            XElement rootUnificado = docUnificado.Root;

            XDocument docAutorizado = XDocument.Parse(xmlAutorizado);
            XElement rootAutorizado = docAutorizado.Root;

            // The SigIssWeb note is the lowercase, unqualified notafiscal child of the root. When
            // it is missing, the method returns false without exporting.
            XElement elNotaFiscal = rootAutorizado.Element(XName.Get("notafiscal"));

            XElement elIxviniaIdentificacao = rootUnificado.Element(XName.Get("Ixvinia_Identificacao", xmlnsHost));
            // When Ixvinia_Identificacao is absent, elDadosPrestador is null and is passed on as
            // null.
            XElement elDadosPrestador = elIxviniaIdentificacao?.Element(XName.Get("Ixvinia_DadosPrestador", xmlnsHost));

            ushort idNotaFiscal = 1;

            if (elNotaFiscal != null) {
                AdicionarNotaSigIssWeb(idNotaFiscal, elNotaFiscal, elDadosPrestador);

                ProcessarNotaParaExportacao();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Every SigIssWeb group is read from notafiscal or from its lowercase children tomador,
        /// atividades and aliquotas. Each call gets the same id, and the cancellation data comes
        /// last.
        /// </summary>
        private void AdicionarNotaSigIssWeb(ushort idNotaFiscal, XElement elNotaFiscal, XElement elDadosPrestador) {
            AdicionarDadosPrestadorServicoSigIssWeb(idNotaFiscal, elDadosPrestador, elNotaFiscal);
            AdicionarDadosIdentificacaoNotaSigIssWeb(idNotaFiscal, elNotaFiscal);
            AdicionarDadosTomadorSigIssWeb(idNotaFiscal, elNotaFiscal.Element(XName.Get("tomador")));
            AdicionarDadosAtividadeSigIssWeb(idNotaFiscal, elNotaFiscal.Element(XName.Get("atividades")));
            AdicionarDadosAliquotaSigiIssWeb(idNotaFiscal, elNotaFiscal.Element(XName.Get("aliquotas")));
            GerarDadosNFSeCancelada(idNotaFiscal);
        }

        #endregion processar impressao sigissweb

        #region processar impressao GovDigital
        /// <summary>
        /// GovDigital reads only the authorized XML, so no Ixvinia data from the unified XML is
        /// used.
        /// </summary>
        private bool ProcessarImpressaoGovDigital(string xmlAutorizado) {
            // The authorized root itself must hold InfNfse, since no Nfse wrapper is searched for.
            // Each element is tried in the ABRASF namespace, then unqualified, and a missing one
            // throws an ApplicationException.
            string xmlns = "http://www.abrasf.org.br/nfse.xsd";

            XDocument docAutorizado = XDocument.Parse(xmlAutorizado);
            XElement rootAutorizado = docAutorizado.Root;

            if (rootAutorizado == null)
                return false;

            XElement elInfNfse = rootAutorizado.Element(XName.Get("InfNfse", xmlns));

            if (elInfNfse == null)
                elInfNfse = rootAutorizado.Element(XName.Get("InfNfse"));

            if (elInfNfse == null)
                throw new ApplicationException("Não foi possível encontrar o elemento InfNfse");

            XElement elValoresNfse = elInfNfse.Element(XName.Get("ValoresNfse", xmlns));
            if (elValoresNfse == null)
                elValoresNfse = elInfNfse.Element(XName.Get("ValoresNfse"));

            if (elValoresNfse == null)
                throw new ApplicationException("Não foi possível encontrar o elemento ValoresNfse");

            XElement elPrestador = elInfNfse.Element(XName.Get("PrestadorServico", xmlns));
            if (elPrestador == null)
                elPrestador = elInfNfse.Element(XName.Get("PrestadorServico"));

            if (elPrestador == null)
                throw new ApplicationException("Não foi possível encontrar o elemento PrestadorServico");

            XElement elDeclaracaoPrestacaoServico = elInfNfse.Element(XName.Get("DeclaracaoPrestacaoServico", xmlns));
            if (elDeclaracaoPrestacaoServico == null)
                elDeclaracaoPrestacaoServico = elInfNfse.Element(XName.Get("DeclaracaoPrestacaoServico"));

            if (elDeclaracaoPrestacaoServico == null)
                throw new ApplicationException("Não foi possível encontrar o elemento DeclaracaoPrestacaoServico");

            XElement elInfDeclaracao = elDeclaracaoPrestacaoServico.Element(XName.Get("InfDeclaracaoPrestacaoServico", xmlns));
            if (elInfDeclaracao == null)
                elInfDeclaracao = elDeclaracaoPrestacaoServico.Element(XName.Get("InfDeclaracaoPrestacaoServico"));

            if (elInfDeclaracao == null)
                throw new ApplicationException("Não foi possível encontrar o elemento InfDeclaracaoPrestacaoServico");

            XElement elRps = elInfDeclaracao.Element(XName.Get("Rps", xmlns));
            if (elRps == null)
                elRps = elInfDeclaracao.Element(XName.Get("Rps"));

            if (elRps == null)
                throw new ApplicationException("Não foi possível encontrar o elemento Rps");

            XElement elServico = elInfDeclaracao.Element(XName.Get("Servico", xmlns));
            if (elServico == null)
                elServico = elInfDeclaracao.Element(XName.Get("Servico"));

            if (elServico == null)
                throw new ApplicationException("Não foi possível encontrar o elemento Servico");

            // Tomador has no throw when missing and may reach AdicionarNotaGov as null.
            XElement elTomador = elInfDeclaracao.Element(XName.Get("Tomador", xmlns));
            if (elTomador == null)
                elTomador = elInfDeclaracao.Element(XName.Get("Tomador"));

            string discriminacao = elServico.Element(XName.Get("Discriminacao", xmlns))?.Value;

            // Discriminacao falls back to the unqualified element when the qualified one is
            // missing or empty. If the unqualified one is also missing, the qualified value is
            // kept as it is.
            if (String.IsNullOrEmpty(discriminacao)) {
                discriminacao = elServico.Element(XName.Get("Discriminacao"))?.Value ?? discriminacao;
            }

            // A single note with id 1 is built and then exported, and the method returns true once
            // AdicionarNotaGov completes.
            ushort idNotaFiscal = 1;

            AdicionarNotaGov(idNotaFiscal,
                        elPrestador,
                        elRps,
                        elInfNfse,
                        xmlns,
                        elTomador,
                        elServico,
                        elValoresNfse,
                        discriminacao);

            ProcessarNotaParaExportacao();
            
            return true;
        }

        #endregion processar impressao GovDigital

        #region Processar Impressao GIAP

        /// <summary>
        /// Handles GIAP by downloading a ready PDF instead of filling dataset rows. notaFiscal is
        /// taken from nfeResposta when present, else from the root. Its link child must hold a
        /// non-empty URL, and each failure throws.
        /// </summary>
        private bool ProcessarImpressaoGiap(string _xmlAutorizado, string _xmlUnificado) {

            #region Recebe o xml retornado da prefeitura

            var doc = XDocument.Parse(_xmlAutorizado);
            var root = doc.Root ?? throw new Exception("Elemento raiz do xml autorizado não identificado");

            XElement elResposta = root.Element(XName.Get("nfeResposta"));

            XElement nota = null;

            if (elResposta != null)
                nota = elResposta.Element(XName.Get("notaFiscal"));
            if (nota == null)
                nota = root.Element(XName.Get("notaFiscal"));

            if (nota == null) throw new Exception("Não foi possível obter o elemento notaFiscal do xml autorizado");

            XElement elLink = nota.Element(XName.Get("link"));

            if (elLink == null)
                throw new Exception("Não foi possível obter o link de impressão do xml autorizado");

            string link = elLink?.Value;

            if (string.IsNullOrEmpty(link))
                throw new Exception("Link de impressão do xml autorizado vazio");

            // NFSeStream is cleared before the download, so a failed download cannot leave a PDF
            // from an earlier call in place.
            NFSeStream = null;

            try {
                //obter o pdf a partir do link
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                using (HttpClient client = new HttpClient()) {
                    client.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0");

                    // Chama o GET
                    HttpResponseMessage response = client.GetAsync(link).Result;
                    // A status outside the 2xx range throws an HttpRequestException here, before
                    // the body is read.
                    response.EnsureSuccessStatusCode();

                    // Converte o corpo para array de bytes
                    byte[] pdfBytes = response.Content.ReadAsByteArrayAsync().Result;

                    // Verificar se parece um PDF (assinatura PDF = "%PDF")
                    if (pdfBytes.Length > 4 && pdfBytes[0] == (byte)'%' && pdfBytes[1] == (byte)'P' && pdfBytes[2] == (byte)'D' && pdfBytes[3] == (byte)'F') {
                        NFSeStream = new MemoryStream(pdfBytes);
                        NFSeStream.Position = 0;
                    }
                    else {
                        // Levanta exceção
                        throw new Exception("A resposta não parece ser um PDF válido.");
                    }
                }
            }
            catch (Exception erro) {
                throw erro;
            }
            // This returns true only when a non-empty stream was stored. Any other outcome above
            // leaves by an exception.
            return NFSeStream != null && NFSeStream.Length > 0;
            #endregion Recebe o xml retornado da prefeitura
        }

        #endregion

        #region processar impressão Nacional

        /// <summary>
        /// Handles the national NFS-e layout in the sped namespace. NFSe is searched as a qualified
        /// child, an unqualified child, or the root itself. The note is then built in one call to
        /// AdicionarNotaNacional with page number 1 and id 1.
        /// </summary>
        private bool ProcessarImpressaoNacional(string _xmlAutorizado, string _xmlUnificado) {
            //as tags de identificação do xml
            string xmlns = "http://www.sped.fazenda.gov.br/nfse";

            //obtem os dados do xml autorizado e xml unificado
            XDocument docAutorizado = XDocument.Parse(_xmlAutorizado);
            XDocument docUnificado = XDocument.Parse(_xmlUnificado);

            // The null-coalescing throw rejects a missing root for both documents before any
            // element is read.
            XElement rootAutorizado = docAutorizado.Root ?? throw new Exception("Elemento raiz do xml autorizado não identificado.");
            XElement rootUnificado = docUnificado.Root ?? throw new Exception("Elemento raiz do xml unificado não identificado.");

            XElement elIxviniaItens = rootUnificado.Element(XName.Get("Ixvinia_ItensServico", xmlnsHost));
            XElement elIxviniaIdentificacao = rootUnificado.Element(XName.Get("Ixvinia_Identificacao", xmlnsHost));
            // Ixvinia_DadosPrestador is read from inside Ixvinia_Identificacao, as in the other layouts.
            XElement elIxviniaDadosPrestador = elIxviniaIdentificacao?.Element(XName.Get("Ixvinia_DadosPrestador", xmlnsHost));
            XElement elIxviniaVencimentos = rootUnificado.Element(XName.Get("Ixvinia_Cobranca", xmlnsHost));

            XElement elNfse = rootAutorizado.Element(XName.Get("NFSe", xmlns));

            if (elNfse == null) {
                elNfse = rootAutorizado.Element(XName.Get("NFSe"));
                if (elNfse == null) {
                    if (rootAutorizado.Name.LocalName.Equals("NFSe"))
                        elNfse = rootAutorizado;
                }
            }

            if (elNfse == null)
                throw new ApplicationException("Não encontrado elemento NFSe no xml unificado.");

            // infNFSe, DPS, infDPS, prest, serv and cServ are read through without null checks, so
            // each must exist in the sped namespace.
            XElement elInfNFse = elNfse.Element(XName.Get("infNFSe", xmlns));

            // elInfDPS is the DPS element, and elinfDPS below, differing only in case, is its
            // infDPS child.
            XElement elInfDPS = elInfNFse.Element(XName.Get("DPS", xmlns));
            XElement elPrestador = elInfNFse.Element(XName.Get("emit", xmlns));
            // elValores holds the valores of infNFSe. elValoresDPS further down holds the valores
            // of infDPS, and both are passed on.
            XElement elValores = elInfNFse.Element(XName.Get("valores", xmlns));

            XElement elinfDPS = elInfDPS.Element(XName.Get("infDPS", xmlns));
            XElement elprest = elinfDPS.Element(XName.Get("prest", xmlns));
            XElement elregTrib = elprest.Element(XName.Get("regTrib", xmlns));
            XElement elTomador = elinfDPS.Element(XName.Get("toma", xmlns));
            XElement elServicos = elinfDPS.Element(XName.Get("serv", xmlns));
            XElement elItemServico = elServicos.Element(XName.Get("cServ", xmlns));
            
            // The description comes from xDescServ inside cServ, and it is null when that element
            // is absent. The whole cServ element is also passed on as elItemServico.
            string discriminacao = elItemServico.Element(XName.Get("xDescServ", xmlns))?.Value;

            XElement elValoresDPS = elinfDPS.Element(XName.Get("valores", xmlns));

            string dadosAdicionais = rootUnificado.Element(XName.Get("Ixvinia_DadosAdicionais", xmlnsHost))?.Value;

            ushort idNotaFiscal = 1;
            // As in the 2.04 path, this sets the shared totalItensPorPagina field to 24 before the
            // note is built.
            totalItensPorPagina = 24;

            AdicionarNotaNacional(1,
                                elIxviniaDadosPrestador, 
                                elPrestador, 
                                elInfNFse, 
                                elinfDPS, 
                                elTomador, 
                                elServicos, 
                                xmlns, 
                                elValores, 
                                elIxviniaItens, 
                                elIxviniaVencimentos, 
                                elItemServico, 
                                elregTrib, 
                                dadosAdicionais, 
                                idNotaFiscal, 
                                elValoresDPS);

            ProcessarNotaParaExportacao();
            return true;
        }

        #endregion
    }
}
