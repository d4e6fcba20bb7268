/*
 * Header of the lot request, carrying the Tomador and DadosRPS child elements. Each property is a
 * plain get and set over its backing field.
 */
namespace MelleVik.Modelo.Entidades.NFSe
{
	using System.Xml.Serialization;

	/// <summary>
	/// AnonymousType keeps this class from appearing as a named type in a generated schema.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.SerializableAttribute()]
	public class ReqEnvioLoteRPSCabecalho
	{

		private ReqEnvioLoteRPSCabecalhoTomador tomadorField;

		private ReqEnvioLoteRPSCabecalhoDadosRPS dadosRPSField;

		public ReqEnvioLoteRPSCabecalhoTomador Tomador
		{
			get
			{
				return this.tomadorField;
			}
			set
			{
				this.tomadorField = value;
			}
		}

		public ReqEnvioLoteRPSCabecalhoDadosRPS DadosRPS
		{
			get
			{
				return this.dadosRPSField;
			}
			set
			{
				this.dadosRPSField = value;
			}
		}
	}
}
