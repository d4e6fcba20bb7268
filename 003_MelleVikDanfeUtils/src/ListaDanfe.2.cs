using CrystalDecisions.CrystalReports.Engine;

namespace MelleVik.Danfe.Utils
{
    /// <summary>
    /// Print entry: invoice XML plus whether to mark it cancelled.
    /// </summary>
    public class ListaDanfe
    {
        public string XmlDanfe { get; set; }
        public bool FlagCancelada { get; set; }
    }
}
