/*
 * Root element of an NFS-e lot request, holding only the Cabecalho element.
 */
namespace MelleVik.Modelo.Entidades.NFSe
{
	using System.Xml.Serialization;

	/// <summary>
	/// The empty Namespace writes the root without an XML namespace, and IsNullable false emits no
	/// nil marker.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.SerializableAttribute()]
	public class ReqEnvioLoteRPS
	{

		private ReqEnvioLoteRPSCabecalho cabecalhoField;

		public ReqEnvioLoteRPSCabecalho Cabecalho
		{
			get
			{
				return this.cabecalhoField;
			}
			set
			{
				this.cabecalhoField = value;
			}
		}
	}
}
