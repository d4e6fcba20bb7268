namespace MelleVik.Modelo.Entidades
{
    /// <summary>
    /// Tipo de emissão da NF-e (tpEmis, posição 35 da chave de acesso).
    /// </summary>
    public enum TipoEmissao
    {
        Normal = 1,
        ContingenciaFSIA = 2,
        ContingenciaSCAN = 3,
        ContingenciaEPEC = 4,
        ContingenciaFSDA = 5,
        ContingenciaSVCAN = 6,
        ContingenciaSVCRS = 7,
        ContingenciaOffLineNFCe = 9,

        // Nomes usados pelo serviço (006): VerificarEmissaoSVC lê SCAN/SVRS como SVC-AN/SVC-RS,
        // VerificarEmissaoNotaFS lê os dois CONTIGENCIA_* como formulário de segurança (FS-IA/FS-DA).
        SCAN = ContingenciaSVCAN,
        SVRS = ContingenciaSVCRS,
        EmissaoEmContingencia_SVC_AN = ContingenciaSVCAN,
        EmissaoEmContingencia_SVC_RS = ContingenciaSVCRS,
        CONTIGENCIA_EPEC = ContingenciaEPEC,
        CONTIGENCIA_SCAN = ContingenciaFSIA,
        CONTIGENCIA_FORMULARIO_SEGURANCA_SVRS = ContingenciaFSDA
    }
}
