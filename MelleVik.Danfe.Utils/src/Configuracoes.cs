/*
 * Plain settings holder in which every member is a public read-write property, which XmlSerializer
 * needs to write and read it. Elements missing from an older file leave the property at its
 * default of false, 0 or null.
 */
using System;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Danfe.Utils
{
    /// <summary>
    /// Configurações da impressão e da exportação do Danfe, gravadas e lidas com XmlSerializer
    /// (arquivo MelleVik.Danfe.Config.xml do monitor e o texto cfgDanfe recebido pelo serviço).
    /// </summary>
    [Serializable]
    public class Configuracoes
    {
        /// <summary>
        /// Element names follow the property names, so renaming any property here stops saved
        /// configurations from filling it.
        /// </summary>
        public string PastaMonitoramento { get; set; }
        public int TempoPesquisa { get; set; }
        public bool OpcaoImpressao { get; set; }
        public string LogoTipoDanfe { get; set; }
        /// <summary>
        /// XmlSerializer writes byte arrays as base64 text, so an embedded logo goes into the file
        /// whole.
        /// </summary>
        public byte[] LogotipoStream { get; set; }
        public string OpcaoOrdenacao { get; set; }
        public string LayoutDanfe { get; set; }
        public bool OpcaoAgruparItens { get; set; }
        public bool OpcaoExibirCondicaoPagto { get; set; }
        public int RegistroPorPagina { get; set; }
        public int RegistroSegPagina { get; set; }
        public int QtdCharDescricaoProdutos { get; set; }
        public bool ImprimirQtd4Casas { get; set; }
        public bool ImprimirPedidoESequencia { get; set; }
        public bool PrecoComDuasCasasDecimais { get; set; }
        public bool ImprimirTotalizacaoAliqCST { get; set; }
        public bool NaoImprimirDataSaida { get; set; }
        public bool NaoImprimirInfoAdcionaisProduto { get; set; }
        public bool ImprimirNumeroDuplicatas { get; set; }
        public bool NaoImprimirCreditoSN { get; set; }
        public bool NaoExibirCodEntidade { get; set; }
        public bool OpcaoQuebraLinhaObs { get; set; }
        public bool TotaisPrimeiraPagina { get; set; }
        /// <summary>
        /// The only nullable flag, so an unset value (null) stays distinct from an explicit false.
        /// </summary>
        public bool? DetalharEmbalagens { get; set; }
        public string MensagemObsNota { get; set; }
        public string TipoOperacoes { get; set; }
        public bool HabilitarExportacao { get; set; }
        public string CaminhoExportacao { get; set; }
        public int NomeArquivoPDF { get; set; }
        public bool GerarPdfSemImpressao { get; set; }
        public bool ImprimirDiretamente { get; set; }
        public string ImpressoraPadrao { get; set; }
        public int NumeroDeCopias { get; set; }
        public bool NaoPermitirImpressaoXmlNaoAutorizado { get; set; }
        public bool PermitirMaisUmaInstancia { get; set; }
        public string VersaoNFe { get; set; }
        /// <summary>
        /// Written as a nested element, so Email's public properties become part of the same XML.
        /// </summary>
        public Email ConfigEmail { get; set; }
    }
}
