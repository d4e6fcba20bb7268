/*
 * Tomador holds the service taker's identity and address for the RPS request: name, CNPJ or CPF,
 * municipal registration, postal code, street, number, district, email, complement, state and
 * municipality. All fields are strings, so a null one is omitted by XmlSerializer and formatting
 * is left to the caller. Each serializes as an element named exactly like its property.
 */
namespace MelleVik.Modelo.Entidades.NFSe
{
	using System.Xml.Serialization;

	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.SerializableAttribute()]
	public class ReqEnvioLoteRPSCabecalhoTomador
	{

		private string tomador_nomeField;

		private string tomador_cnpjcpfField;

		private string tomador_inscrmunicipalField;

		private string tomador_cepField;

		private string tomador_logradouroField;

		/// <summary>
		/// A string, unlike prestador_numero, so values with letters or blanks are kept as given.
		/// </summary>
		private string tomador_numeroField;

		private string tomador_bairroField;

		private string tomador_emailField;

		private string tomador_complementoField;

		private string tomador_ufField;

		/// <summary>
		/// Only the municipality name is kept; there is no code field as the Prestador has.
		/// </summary>
		private string tomador_municipioField;

		public string tomador_nome
		{
			get
			{
				return this.tomador_nomeField;
			}
			set
			{
				this.tomador_nomeField = value;
			}
		}

		public string tomador_cnpjcpf
		{
			get
			{
				return this.tomador_cnpjcpfField;
			}
			set
			{
				this.tomador_cnpjcpfField = value;
			}
		}

		public string tomador_inscrmunicipal
		{
			get
			{
				return this.tomador_inscrmunicipalField;
			}
			set
			{
				this.tomador_inscrmunicipalField = value;
			}
		}

		public string tomador_cep
		{
			get
			{
				return this.tomador_cepField;
			}
			set
			{
				this.tomador_cepField = value;
			}
		}

		public string tomador_logradouro
		{
			get
			{
				return this.tomador_logradouroField;
			}
			set
			{
				this.tomador_logradouroField = value;
			}
		}

		public string tomador_numero
		{
			get
			{
				return this.tomador_numeroField;
			}
			set
			{
				this.tomador_numeroField = value;
			}
		}

		public string tomador_bairro
		{
			get
			{
				return this.tomador_bairroField;
			}
			set
			{
				this.tomador_bairroField = value;
			}
		}

		public string tomador_email
		{
			get
			{
				return this.tomador_emailField;
			}
			set
			{
				this.tomador_emailField = value;
			}
		}

		public string tomador_complemento
		{
			get
			{
				return this.tomador_complementoField;
			}
			set
			{
				this.tomador_complementoField = value;
			}
		}

		public string tomador_uf
		{
			get
			{
				return this.tomador_ufField;
			}
			set
			{
				this.tomador_ufField = value;
			}
		}

		public string tomador_municipio
		{
			get
			{
				return this.tomador_municipioField;
			}
			set
			{
				this.tomador_municipioField = value;
			}
		}
	}
}
