/*
 * Persisted NF-e endpoint, selected by state, environment, service, web-service type, invoice
 * model and NF-e version, with two further URLs, URLChave and URLQRCode.
 */
using System;

namespace MelleVik.Modelo.Entidades
{
	public class WebService : EntidadeBase
	{
		public virtual String Estado { get; set; }
		public virtual String URL { get; set; }
		public virtual TipoAmbiente TipoAmbiente { get; set; }
		public virtual TipoServico TipoServico { get; set; }
		public virtual TipoWebService TipoWebService { get; set; }
		public virtual TipoModeloNF TipoModeloNF { get; set; }
		public virtual String URLChave { get; set; }
		public virtual String URLQRCode { get; set; }
		public virtual NovaVersaoEnum VersaoNFe { get; set; }
	}
}
