// Stand-in for CrystalDecisions.Shared export settings (the members the reports set).
namespace CrystalDecisions.Shared
{
    /// <summary>
    /// Only two formats here, while the Crystal Reports enum also has others such as Excel and
    /// WordForWindows.
    /// </summary>
    public enum ExportFormatType { NoFormat, PortableDocFormat }

    public enum ExportDestinationType { NoDestination, DiskFile }

    public class DiskFileDestinationOptions
    {
        public string DiskFileName { get; set; }
    }

    public class ExportOptions
    {
        public ExportFormatType ExportFormatType { get; set; }
        public ExportDestinationType ExportDestinationType { get; set; }
        public object ExportDestinationOptions { get; set; }

        public static DiskFileDestinationOptions CreateDiskFileDestinationOptions()
        {
            return new DiskFileDestinationOptions();
        }
    }
}
