/*
 * Prestador holds the service provider's identity and address for the RPS request: names, CNPJ or
 * CPF, municipal registration, address parts, postal code, municipality code and name, state,
 * email and estado_documento. Each property is a get and set over its backing field and serializes
 * as an element named exactly like the property. String properties left null are left out of the
 * XML by XmlSerializer, while the two int properties are always written. The element order and
 * spelling follow these property names, so renaming one changes the request.
 */
namespace MelleVik.Modelo.Entidades.NFSe
{
	using System.Xml.Serialization;

	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.SerializableAttribute()]
	public class ReqEnvioLoteRPSCabecalhoDadosRPSPrestador
	{

		private string prestador_nomeField;

		private string prestador_razaoField;

		private string prestador_cnpjcpfField;

		private string prestador_inscrmunicipalField;

		private string prestador_enderecoField;

		private string prestador_logradouroField;

		/// <summary>
		/// An int, unlike tomador_numero, which is a string, so a number with letters cannot be
		/// stored here; unset it is written as 0.
		/// </summary>
		private int prestador_numeroField;

		private string prestador_complementoField;

		private string prestador_bairroField;

		/// <summary>
		/// A string, so leading zeros of the postal code survive.
		/// </summary>
		private string prestador_cepField;

		/// <summary>
		/// Integer municipality code; the Tomador element has no matching field, only a
		/// municipality name.
		/// </summary>
		private int codigo_municipio_prestadorField;

		private string prestador_municipioField;

		private string prestador_ufField;

		private string prestador_emailField;

		/// <summary>
		/// Carried through unchanged; nothing in this class reads or validates it.
		/// </summary>
		private string estado_documentoField;

		public string prestador_nome
		{
			get
			{
				return this.prestador_nomeField;
			}
			set
			{
				this.prestador_nomeField = value;
			}
		}

		public string prestador_razao
		{
			get
			{
				return this.prestador_razaoField;
			}
			set
			{
				this.prestador_razaoField = value;
			}
		}

		public string prestador_cnpjcpf
		{
			get
			{
				return this.prestador_cnpjcpfField;
			}
			set
			{
				this.prestador_cnpjcpfField = value;
			}
		}

		public string prestador_inscrmunicipal
		{
			get
			{
				return this.prestador_inscrmunicipalField;
			}
			set
			{
				this.prestador_inscrmunicipalField = value;
			}
		}

		public string prestador_endereco
		{
			get
			{
				return this.prestador_enderecoField;
			}
			set
			{
				this.prestador_enderecoField = value;
			}
		}

		public string prestador_logradouro
		{
			get
			{
				return this.prestador_logradouroField;
			}
			set
			{
				this.prestador_logradouroField = value;
			}
		}

		public int prestador_numero
		{
			get
			{
				return this.prestador_numeroField;
			}
			set
			{
				this.prestador_numeroField = value;
			}
		}

		public string prestador_complemento
		{
			get
			{
				return this.prestador_complementoField;
			}
			set
			{
				this.prestador_complementoField = value;
			}
		}

		public string prestador_bairro
		{
			get
			{
				return this.prestador_bairroField;
			}
			set
			{
				this.prestador_bairroField = value;
			}
		}

		public string prestador_cep
		{
			get
			{
				return this.prestador_cepField;
			}
			set
			{
				this.prestador_cepField = value;
			}
		}

		public int codigo_municipio_prestador
		{
			get
			{
				return this.codigo_municipio_prestadorField;
			}
			set
			{
				this.codigo_municipio_prestadorField = value;
			}
		}

		public string prestador_municipio
		{
			get
			{
				return this.prestador_municipioField;
			}
			set
			{
				this.prestador_municipioField = value;
			}
		}

		public string prestador_uf
		{
			get
			{
				return this.prestador_ufField;
			}
			set
			{
				this.prestador_ufField = value;
			}
		}

		public string prestador_email
		{
			get
			{
				return this.prestador_emailField;
			}
			set
			{
				this.prestador_emailField = value;
			}
		}

		public string estado_documento
		{
			get
			{
				return this.estado_documentoField;
			}
			set
			{
				this.estado_documentoField = value;
			}
		}
	}
}
