/*
 * Maps WebService rows, each with a two-character Estado, a URL, an environment and a service
 * type, all required, with optimistic versioning. NHibernateHelper uses this class only to locate
 * the assembly whose maps it loads.
 */
using FluentNHibernate.Mapping;

using MelleVik.Modelo.Entidades;

namespace MelleVik.Infraestrutura.Persistencia.Mapeamento
{
    public class WebServiceMap : ClassMap<WebService>
    {
        public WebServiceMap()
        {
            Table("WebService");

            if (NHibernateHelper.Tipo == TipoBanco.SqlServer)
            {
                Id(x => x.Id).Column("IdWebService").GeneratedBy.Identity().UnsavedValue(0);
            }
            else
            {
                Id(x => x.Id).Column("IdWebService").GeneratedBy.Native("GEN_WEBSERVICE_ID").UnsavedValue(0);
            }

            // An update fails when the row's Versao changed after the entity was loaded.
            Version(x => x.Versao);
            Map(x => x.Estado).Length(2).Not.Nullable();
            Map(x => x.URL).Length(200).Not.Nullable();
            Map(x => x.TipoAmbiente).CustomType<TipoAmbiente>().Not.Nullable();
            Map(x => x.TipoWebService).CustomType<TipoWebService>().Not.Nullable();
        }
    }
}
