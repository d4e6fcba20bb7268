/*
 * Holds the XmlDanfe string and the FlagCancelada boolean as settable properties.
 */
namespace MelleVik.Danfe.Utils
{
    public class ListaDanfe
    {
        public string XmlDanfe { get; set; }

        public bool FlagCancelada { get; set; }
    }
}
