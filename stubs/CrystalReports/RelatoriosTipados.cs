// Stand-ins for the typed Crystal reports generated from crPrincipal.rpt and crAgrupado.rpt: each is a ReportDocument named after its layout.
using CrystalDecisions.CrystalReports.Engine;

namespace MelleVik.Danfe.Utils.Relatorio
{
    public class crPrincipal : ReportDocument
    {
    }

    public class crAgrupado : ReportDocument
    {
    }
}
