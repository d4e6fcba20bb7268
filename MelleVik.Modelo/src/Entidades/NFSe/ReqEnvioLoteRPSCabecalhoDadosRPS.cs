/*
 * DadosRPS carries the data of one RPS for XML serialization: token, place of service, nature of
 * operation, issue date and time, RPS number and date, description and notes, plus nested Valores,
 * Prestador and Servicos elements. Each property is a plain get and set over a backing field, and
 * XmlSerializer writes it as an element whose name is the property name exactly as written,
 * underscores and lowercase included. Renaming a property therefore changes the XML.
 */
namespace MelleVik.Modelo.Entidades.NFSe
{
	using System.Xml.Serialization;

	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.SerializableAttribute()]
	public class ReqEnvioLoteRPSCabecalhoDadosRPS
	{

		private string tokenField;

		private string local_prestacaoField;

		private string natureza_operacaoField;

		/// <summary>
		/// Kept as a string, so the caller chooses the date and time format that goes into the XML.
		/// </summary>
		private string datahoraemissaoField;

		/// <summary>
		/// An int value type, so it is always written; an unset number appears as 0.
		/// </summary>
		private int rps_numeroField;

		private string rps_dataField;

		private string discriminacaoField;

		private string observacaoField;

		/// <summary>
		/// XmlSerializer omits a null nested object, so Valores, Prestador and Servicos appear only
		/// when assigned.
		/// </summary>
		private ReqEnvioLoteRPSCabecalhoDadosRPSValores valoresField;

		private ReqEnvioLoteRPSCabecalhoDadosRPSPrestador prestadorField;

		private ReqEnvioLoteRPSCabecalhoDadosRPSServicos servicosField;

		public string token
		{
			get
			{
				return this.tokenField;
			}
			set
			{
				this.tokenField = value;
			}
		}

		public string local_prestacao
		{
			get
			{
				return this.local_prestacaoField;
			}
			set
			{
				this.local_prestacaoField = value;
			}
		}

		public string natureza_operacao
		{
			get
			{
				return this.natureza_operacaoField;
			}
			set
			{
				this.natureza_operacaoField = value;
			}
		}

		public string datahoraemissao
		{
			get
			{
				return this.datahoraemissaoField;
			}
			set
			{
				this.datahoraemissaoField = value;
			}
		}

		public int rps_numero
		{
			get
			{
				return this.rps_numeroField;
			}
			set
			{
				this.rps_numeroField = value;
			}
		}

		public string rps_data
		{
			get
			{
				return this.rps_dataField;
			}
			set
			{
				this.rps_dataField = value;
			}
		}

		public string discriminacao
		{
			get
			{
				return this.discriminacaoField;
			}
			set
			{
				this.discriminacaoField = value;
			}
		}

		public string observacao
		{
			get
			{
				return this.observacaoField;
			}
			set
			{
				this.observacaoField = value;
			}
		}

		public ReqEnvioLoteRPSCabecalhoDadosRPSValores Valores
		{
			get
			{
				return this.valoresField;
			}
			set
			{
				this.valoresField = value;
			}
		}

		public ReqEnvioLoteRPSCabecalhoDadosRPSPrestador Prestador
		{
			get
			{
				return this.prestadorField;
			}
			set
			{
				this.prestadorField = value;
			}
		}

		public ReqEnvioLoteRPSCabecalhoDadosRPSServicos Servicos
		{
			get
			{
				return this.servicosField;
			}
			set
			{
				this.servicosField = value;
			}
		}
	}
}
