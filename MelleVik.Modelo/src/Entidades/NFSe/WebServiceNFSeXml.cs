/*
 * Persisted NFS-e endpoint per municipality, keyed by IBGE code, environment, system type and
 * service type, with the schema version kept as text.
 */
namespace MelleVik.Modelo.Entidades.NFSe
{
	public class WebServiceNFSeXml : EntidadeBase
	{
		public virtual TipoAmbiente TipoAmbiente { get; set; }
		public virtual EnumTipoSistema TipoSistema { get; set; }
		public virtual string CodIbge { get; set; }
		public virtual string VersaoSchema { get; set; }
		public virtual string Municipio { get; set; }
		public virtual TipoWebServiceNFSe TipoWebService { get; set; }
		public virtual string URLWebService { get; set; }
	}
}
