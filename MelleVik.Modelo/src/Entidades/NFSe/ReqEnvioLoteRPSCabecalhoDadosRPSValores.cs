/*
 * Valores carries the RPS amounts: deductions, calculation base, ISS and its withheld amount, and
 * a rate and amount pair for each of INSS, IRRF, CSLL, COFINS and PIS. Every field is a decimal
 * value type, so each is always serialized, as 0 when not set, and XmlSerializer writes it with a
 * dot as decimal separator whatever the machine's culture. No property computes anything; values
 * such as valor_iss must be filled in by the caller.
 */
namespace MelleVik.Modelo.Entidades.NFSe
{
	using System.Xml.Serialization;

	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.SerializableAttribute()]
	public class ReqEnvioLoteRPSCabecalhoDadosRPSValores
	{

		/// <summary>
		/// Deductions and base_calculo are stored independently; nothing here derives one from the
		/// other.
		/// </summary>
		private decimal valor_deducoesField;

		private decimal base_calculoField;

		/// <summary>
		/// ISS has amounts only; its rate is Servicos.valor_aliquota.
		/// </summary>
		private decimal valor_issField;

		/// <summary>
		/// Withheld ISS is a separate field from valor_iss, so both are written even when one is
		/// zero.
		/// </summary>
		private decimal valor_retencao_issField;

		/// <summary>
		/// From here fields come in aliq and valor pairs per tax; each pair is set independently
		/// and nothing checks that valor matches aliq times the base.
		/// </summary>
		private decimal aliq_inssField;

		private decimal valor_inssField;

		private decimal aliq_irrfField;

		private decimal valor_irrfField;

		private decimal aliq_csllField;

		private decimal valor_csllField;

		private decimal aliq_cofinsField;

		private decimal valor_cofinsField;

		private decimal aliq_pisField;

		private decimal valor_pisField;

		public decimal valor_deducoes
		{
			get
			{
				return this.valor_deducoesField;
			}
			set
			{
				this.valor_deducoesField = value;
			}
		}

		public decimal base_calculo
		{
			get
			{
				return this.base_calculoField;
			}
			set
			{
				this.base_calculoField = value;
			}
		}

		public decimal valor_iss
		{
			get
			{
				return this.valor_issField;
			}
			set
			{
				this.valor_issField = value;
			}
		}

		public decimal valor_retencao_iss
		{
			get
			{
				return this.valor_retencao_issField;
			}
			set
			{
				this.valor_retencao_issField = value;
			}
		}

		public decimal aliq_inss
		{
			get
			{
				return this.aliq_inssField;
			}
			set
			{
				this.aliq_inssField = value;
			}
		}

		public decimal valor_inss
		{
			get
			{
				return this.valor_inssField;
			}
			set
			{
				this.valor_inssField = value;
			}
		}

		public decimal aliq_irrf
		{
			get
			{
				return this.aliq_irrfField;
			}
			set
			{
				this.aliq_irrfField = value;
			}
		}

		public decimal valor_irrf
		{
			get
			{
				return this.valor_irrfField;
			}
			set
			{
				this.valor_irrfField = value;
			}
		}

		public decimal aliq_csll
		{
			get
			{
				return this.aliq_csllField;
			}
			set
			{
				this.aliq_csllField = value;
			}
		}

		public decimal valor_csll
		{
			get
			{
				return this.valor_csllField;
			}
			set
			{
				this.valor_csllField = value;
			}
		}

		public decimal aliq_cofins
		{
			get
			{
				return this.aliq_cofinsField;
			}
			set
			{
				this.aliq_cofinsField = value;
			}
		}

		public decimal valor_cofins
		{
			get
			{
				return this.valor_cofinsField;
			}
			set
			{
				this.valor_cofinsField = value;
			}
		}

		public decimal aliq_pis
		{
			get
			{
				return this.aliq_pisField;
			}
			set
			{
				this.aliq_pisField = value;
			}
		}

		public decimal valor_pis
		{
			get
			{
				return this.valor_pisField;
			}
			set
			{
				this.valor_pisField = value;
			}
		}
	}
}
