namespace MelleVik.Modelo.Entidades
{
    /// <summary>
    /// V310 is 4 here but 1 in NovaVersaoEnum, so casting between them mismatches.
    /// </summary>
    public enum VersaoSchema
    {
        Indefinido = 0,
        V100,
        V110,
        V200,
        V310,
        V400,
        // Valores acrescentados (nunca renumerar): nomes usados pelas outras partes.
        PL_005_b = 6,
        V202 = 7,
        v4_00_BA = 8,
        v4_00_HomologacaoNacional = 9,
        // Sinônimos (mesmo valor) dos nomes que as outras partes usam.
        PL_005 = V100,
        PL_005d = V110,
        PL_006 = V110,
        PL_006b = V200,
        v1_10 = V110,
        PL_006b_NT_2011_003 = V200,
        PL_007 = V200,
        PL_007a = V310,
        v200 = V200,
        v2_00 = V200,
        v_3_0 = V200,
        PL_006o_NT_2012_003 = V310,
        PL_008 = V310,
        PL_008i = V400,
        Versao310 = V310,
        v310 = V310,
        v3_10 = V310,
        v_3_10 = V310,
        PL_007_NT_2013_005v1_50 = V400,
        PL_009_V4 = V400,
        V4 = V400,
        v400 = V400,
        v4_00 = V400,
        v_4_0 = V400
    }
}
