namespace MelleVik.Modelo.Entidades
{
    public enum TipoWebService
    {
        Indefinido,
        Recepcao,
        RetornoRecepcao,
        RecepcaoEvento,
        Inutilizacao,
        /// <summary>
        /// StatusServico is pinned at 6, so value 5 has no member and the following members count
        /// on from 7.
        /// </summary>
        StatusServico = 6,
        ConsultaCadastro,
        ConsultaProtocolo,
        RecepcaoEPEC,
        ConsultaEPEC,
        ConsultaDistribuicaoDFe,
        DownloadNF,
        RecepcaoEventoNFCe,
        InutilizacaoNFCe,
        ConsultaProtocoloNFCe,
        StatusServicoNFCe,
        RecepcaoNFCe,
        RetornoRecepcaoNFCe,
        ConsultaDistribuicaoCTe,
        RecepcaoEventoCTe,
        ConsultaCTe
    }
}
