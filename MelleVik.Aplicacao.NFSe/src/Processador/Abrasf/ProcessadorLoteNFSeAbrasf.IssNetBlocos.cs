using System.Security;
using System.Text;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.NFSe.Processador.Abrasf
{
    /// <summary>
    /// Blocks of the ISSNet layouts (ABRASF 2.04 and padrão nacional v1.01) called by the other
    /// partial files. The 2.04 blocks share the WebISS 2.02 element layout.
    /// </summary>
    public partial class ProcessadorLoteNFSeAbrasf
    {
        private string MontarServicosIssNetV204(XElement servico, XElement xmlRPS)
        {
            return MontarServicosWebIssV202(servico);
        }

        private string MontarTomadorIssNetV204(XElement infTomadorServico)
        {
            return MontarTomadorWebIssV202(infTomadorServico);
        }

        private string ObterXmlIssNetConstrucao(XElement construcaoCivil)
        {
            var codObra = construcaoCivil.Element(XName.Get("CodigoObra", xmlnsHost))?.Value;
            var art = construcaoCivil.Element(XName.Get("Art", xmlnsHost))?.Value;
            if (string.IsNullOrEmpty(codObra) && string.IsNullOrEmpty(art))
                return string.Empty;

            var sbXML = new StringBuilder();
            sbXML.AppendLine("<ConstrucaoCivil>");
            if (!string.IsNullOrEmpty(codObra))
                sbXML.AppendLine("<CodigoObra>" + SecurityElement.Escape(codObra) + "</CodigoObra>");
            if (!string.IsNullOrEmpty(art))
                sbXML.AppendLine("<Art>" + SecurityElement.Escape(art) + "</Art>");
            sbXML.AppendLine("</ConstrucaoCivil>");
            return sbXML.ToString();
        }

        // Padrão nacional v1.01: the DPS blocks are the national-layout builders of the .MontagemRps.cs and .ValoresIbsCbs.cs pieces.
        private string MontarPrestadorValidadorISSNetNacionalV101() => MontaRpsPrestador();
        private string MontarPrestadorISSNetNacionalV101(XElement elPrestador, int optanteSimplesNacional) => MontaRpsPrestador(elPrestador, optanteSimplesNacional);
        private string MontarTomadorIssNetNacional(XElement elTomador) => MontaRpsTomadorSimpliss(elTomador);
        private string MontarServicosIssNetNacionalV101(XElement elServico, XElement elConstrucaoCivil) => MontaRpsServicoSimpliss(elServico, elConstrucaoCivil);
        // pAliq goes with the rate when the provider is outside the municipality of incidence.
        private string MontarValoresIssNetNacional(XElement elValores, XElement elServico, int optanteSimplesNacional, bool prestadorForaMunicipio) => MontarXmlValores(elValores, elServico, optanteSimplesNacional, prestadorForaMunicipio);
        private string MontarIbsCbsIssNetNacional(XElement elIbsCbs) => MontarXmlIbsCbs(elIbsCbs);
    }
}
