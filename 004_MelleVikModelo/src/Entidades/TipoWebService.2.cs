namespace MelleVik.Modelo.Entidades
{
    public enum TipoWebService
    {
        Indefinido = 0,
        Recepcao = 1,
        RetornoRecepcao = 2,
        RecepcaoEvento = 3,
        Inutilizacao = 4,
        /// <summary>
        /// The value 5 is not used. Existing numbers must stay fixed because they may be persisted.
        /// </summary>
        StatusServico = 6,
        ConsultaCadastro = 7,
        ConsultaProtocolo = 8,
        RecepcaoEPEC = 9,
        ConsultaEPEC = 10,
        ConsultaDistribuicaoDFe = 11,
        DownloadNF = 12
    }
}
