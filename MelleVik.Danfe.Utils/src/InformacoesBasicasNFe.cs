namespace MelleVik.Danfe.Utils
{
    /// <summary>
    /// Campos básicos da tag ide da NF-e/NFC-e; os nomes seguem as tags do XML e servem de nome
    /// de coluna na leitura do DataSet do XML.
    /// </summary>
    public class InformacoesBasicasNFe
    {
        public string serie { get; set; }
        public string nNF { get; set; }
        public string dhEmi { get; set; }
        public string tpEmis { get; set; }
        public string tpAmb { get; set; }
    }
}
