using System;

namespace MelleVik.Danfe
{
    /// <summary>
    /// Versão do programa mostrada nas telas e enviada ao atualizador (AssemblyFileVersion e data do build).
    /// </summary>
    public static class Geral
    {
        public const String versaoIxviniaDanfe = "8.0.0.0";
        public const String dataVersaoIxviniaDanfe = "26/12/2016";
    }
}
