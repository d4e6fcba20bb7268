/*
 * Reads a unified RPS batch XML and collects references to its main sections into an
 * XmlUnificadoElements holder. These run from EnviarLoteRpsEnvio down to the first declaration's
 * service, provider, taker, civil construction and billing parts. Every name is looked up in the
 * single namespace xmlnsHost, and the issue date, batch number and RPS number are also parsed into
 * plain fields. The returned elements belong to the parsed XDocument, so changing them changes
 * that tree and not a copy.
 */
using System;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.NFSe
{
    /// <summary>
    /// Holds references, not copies. Any element that the parse treats as optional stays null when
    /// it is absent.
    /// </summary>
    public class XmlUnificadoElements
    {
        //Elementos de EnviaLoteRps
        public XElement ElIxviniaIdentificacao { get; set; }
        public XElement ElEnviarLoteRps { get; set; }

        //Elementos de LoteRps
        public XElement ElLoteRps { get; set; }
        public XElement ElListaRps { get; set; }

        //Elementos de  InfDeclaracaoPrestacaoServico
        public XElement ElInfDeclaracao { get; set; }

        //Elementos de Rps
        public XElement ElRps { get; set; }
        public XElement ElIdenticacaoRps { get; set; }

        //Elementos de Servico
        public XElement ElServico { get; set; }
        public XElement ElValores { get; set; }
        public XElement ElItens { get; set; }

        //Elementos de Prestador
        public XElement ElPrestador { get; set; }
        public XElement ElEndPrestador { get; set; }

        //Elementos de Tomador
        public XElement ElTomador { get; set; }
        public XElement ElCPFCNPJTomador { get; set; }
        public XElement ElEndTomador { get; set; }
        public XElement ElContato { get; set; }

        //Elementos de ConstrucaoCivil
        public XElement ElConstrucaoCivil { get; set; }

        //Elementos de Ixvinia Cobranca
        public XElement ElCobranca { get; set; }

        //Elemento extras para manipular BDs em STP
        public XElement ElQuantRps { get; set; }
        /// <summary>
        /// DataEmissao, NumeroLote and NumeroRps keep DateTime.MinValue and 0 when their source
        /// element is missing or does not parse.
        /// </summary>
        public DateTime DataEmissao { get; set; }
        public int NumeroLote { get; set; }
        public int NumeroRps { get; set; }
    }

    public static class XmlUnificadoParser
    {
        /// <summary>
        /// Element returns only the first matching child. When ListaRps holds several declarations,
        /// only the first one is mapped, and the numbers and date come from its RPS.
        /// </summary>
        public static XmlUnificadoElements ParserStructure(string xmlUnificado, string xmlnsHost)
        {
            // Parse do XML para XDocument
            XDocument doc = XDocument.Parse(xmlUnificado);

            // Encontrando elementos Pai

            XElement rootEl = doc.Root ?? throw new Exception("Xml Padrão sem elemento raiz.");

            // The identification element is optional and may stay null, but a missing
            // EnviarLoteRpsEnvio throws at once with a descriptive message.
            XmlUnificadoElements xmlUnificadoEl = new XmlUnificadoElements()
            {
                ElIxviniaIdentificacao = rootEl.Element(XName.Get("Ixvinia_Identificacao", xmlnsHost)),
                ElEnviarLoteRps = rootEl.Element(XName.Get("EnviarLoteRpsEnvio", xmlnsHost)) ?? throw new Exception("Não foi possível determinar o elemento EnviarLoteRpsEnvio do xml Padrão.")
            };

            xmlUnificadoEl.ElLoteRps = xmlUnificadoEl.ElEnviarLoteRps.Element(XName.Get("LoteRps", xmlnsHost)) ?? throw new Exception("Não foi possível determinar o elemento LoteRps do xml Padrão.");
            xmlUnificadoEl.ElListaRps = xmlUnificadoEl.ElLoteRps.Element(XName.Get("ListaRps", xmlnsHost)) ?? throw new Exception("Não foi possível determinar o elemento ListaRps do Xml Padrão");
            xmlUnificadoEl.ElInfDeclaracao = xmlUnificadoEl.ElListaRps.Element(XName.Get("InfDeclaracaoPrestacaoServico", xmlnsHost)) ?? throw new Exception("Não foi possível determinar o elemento InfDeclaracaoPrestacaoServico do xml Padrão");
            // From here the lookups do not throw when an element is absent. Rps, its
            // IdentificacaoRps, Servico, Prestador, TomadorServico and its IdentificacaoTomador
            // are still dereferenced directly, so the parse needs them present and otherwise stops
            // with a NullReferenceException.
            xmlUnificadoEl.ElRps = xmlUnificadoEl.ElInfDeclaracao.Element(XName.Get("Rps", xmlnsHost));
            xmlUnificadoEl.ElIdenticacaoRps = xmlUnificadoEl.ElRps.Element(XName.Get("IdentificacaoRps", xmlnsHost));
            xmlUnificadoEl.ElServico = xmlUnificadoEl.ElInfDeclaracao.Element(XName.Get("Servico", xmlnsHost));
            xmlUnificadoEl.ElValores = xmlUnificadoEl.ElServico.Element(XName.Get("Valores", xmlnsHost));
            xmlUnificadoEl.ElItens = xmlUnificadoEl.ElServico.Element(XName.Get("Ixvinia_ItensServico", xmlnsHost));
            xmlUnificadoEl.ElPrestador = xmlUnificadoEl.ElInfDeclaracao.Element(XName.Get("Prestador", xmlnsHost));
            xmlUnificadoEl.ElEndPrestador = xmlUnificadoEl.ElPrestador.Element(XName.Get("Ixvinia_EnderecoPrestador", xmlnsHost));
            xmlUnificadoEl.ElTomador = xmlUnificadoEl.ElInfDeclaracao.Element(XName.Get("TomadorServico", xmlnsHost));
            // Takes CpfCnpj from inside IdentificacaoTomador in one chain, so IdentificacaoTomador
            // must exist even when CpfCnpj does not.
            xmlUnificadoEl.ElCPFCNPJTomador = xmlUnificadoEl.ElTomador.Element(XName.Get("IdentificacaoTomador", xmlnsHost)).Element(XName.Get("CpfCnpj", xmlnsHost));
            xmlUnificadoEl.ElEndTomador = xmlUnificadoEl.ElTomador.Element(XName.Get("Endereco", xmlnsHost));
            xmlUnificadoEl.ElContato = xmlUnificadoEl.ElTomador.Element(XName.Get("Contato", xmlnsHost));
            xmlUnificadoEl.ElConstrucaoCivil = xmlUnificadoEl.ElInfDeclaracao.Element(XName.Get("ConstrucaoCivil", xmlnsHost));
            xmlUnificadoEl.ElCobranca = xmlUnificadoEl.ElInfDeclaracao.Element(XName.Get("Ixvinia_Cobranca", xmlnsHost));
            xmlUnificadoEl.ElQuantRps = xmlUnificadoEl.ElLoteRps.Element(XName.Get("Quantidade", xmlnsHost));

            XElement xDataEmissao = xmlUnificadoEl.ElRps.Element(XName.Get("DataEmissao", xmlnsHost));
            // DateTime.TryParse follows the current culture. A missing element passes null, which
            // simply fails the parse.
            DateTime.TryParse(xDataEmissao?.Value, out DateTime dateCreateElement);
            int.TryParse(xmlUnificadoEl.ElLoteRps.Element(XName.Get("NumeroLote", xmlnsHost))?.Value, out int numeroLote);
            int.TryParse(xmlUnificadoEl.ElIdenticacaoRps.Element(XName.Get("Numero", xmlnsHost))?.Value, out int numeroRps);
            

            xmlUnificadoEl.DataEmissao = dateCreateElement;
            xmlUnificadoEl.NumeroLote = numeroLote;
            xmlUnificadoEl.NumeroRps = numeroRps;

            return xmlUnificadoEl;
        }
    }
}
