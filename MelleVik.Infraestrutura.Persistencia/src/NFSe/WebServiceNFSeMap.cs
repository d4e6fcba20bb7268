/*
 * Maps the WebServiceNFSe entity to its table, storing the environment, service kind and system
 * type as enum custom types beside the URL.
 */
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;

using FluentNHibernate.Mapping;

namespace MelleVik.Infraestrutura.Persistencia.Mapeamento.NFSe
{

    public class WebServiceNFSeMap : ClassMap<WebServiceNFSe>
    {
        public WebServiceNFSeMap()
            : base()
        {
            Table("WebServiceNFSe");

            // As in the note map, SQL Server uses identity and other databases use the named
            // generator, with 0 meaning unsaved.
            if (NHibernateHelper.Tipo == TipoBanco.SqlServer)
                Id(x => x.Id).Column("IdWebService").GeneratedBy.Identity().UnsavedValue("0");

            else
            {
                Id(x => x.Id).Column("IdWebService").GeneratedBy.Native("GEN_WebServiceNFSe_ID").UnsavedValue("0");
            }
            // Versao rejects updates made from a stale copy.
            Version(x => x.Versao);
            Map(x => x.TipoAmbiente).CustomType<TipoAmbiente>();
            Map(x => x.TipoWebService).CustomType<TipoWebServiceNFSe>();
            Map(x => x.TipoSistema).CustomType<EnumTipoSistema>();
            Map(x => x.URL);



        }
    }
}
