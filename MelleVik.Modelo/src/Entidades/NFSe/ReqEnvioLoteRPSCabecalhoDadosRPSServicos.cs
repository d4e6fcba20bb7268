/*
 * Servicos describes the service for the RPS: activity code, description and rate. Each property
 * serializes as an element named after it.
 */
namespace MelleVik.Modelo.Entidades.NFSe
{
	using System.Xml.Serialization;

	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.SerializableAttribute()]
	public class ReqEnvioLoteRPSCabecalhoDadosRPSServicos
	{

		private string codigo_atividadeField;

		private string desc_servicoField;

		/// <summary>
		/// A decimal value type, so it is always written, as 0 when unset; the ISS rate lives here,
		/// not in Valores.
		/// </summary>
		private decimal valor_aliquotaField;

		public string codigo_atividade
		{
			get
			{
				return this.codigo_atividadeField;
			}
			set
			{
				this.codigo_atividadeField = value;
			}
		}

		public string desc_servico
		{
			get
			{
				return this.desc_servicoField;
			}
			set
			{
				this.desc_servicoField = value;
			}
		}

		public decimal valor_aliquota
		{
			get
			{
				return this.valor_aliquotaField;
			}
			set
			{
				this.valor_aliquotaField = value;
			}
		}
	}
}
