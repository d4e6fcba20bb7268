// Stand-in for the Crystal Reports Windows Forms viewer: an empty control that holds its ReportSource.
using System.Windows.Forms;

namespace CrystalDecisions.Windows.Forms
{
    public enum ToolPanelViewType { None, GroupTree, ParameterPanel }

    public class CrystalReportViewer : Control
    {
        public int ActiveViewIndex { get; set; }
        public BorderStyle BorderStyle { get; set; }
        public bool EnableDrillDown { get; set; }
        public string SelectionFormula { get; set; }
        public bool ShowGroupTreeButton { get; set; }
        public bool ShowRefreshButton { get; set; }
        public ToolPanelViewType ToolPanelView { get; set; }
        public string ViewTimeSelectionFormula { get; set; }
        public object ReportSource { get; set; }
    }
}
