/*
 * Maps ConfiguracaoDanfse to its table, with its own key column and Firebird generator, and no
 * version column.
 */
using FluentNHibernate.Mapping;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Infraestrutura.Persistencia.Mapeamento
{
    public class ConfiguracaoDanfseMap : ClassMap<ConfiguracaoDanfse>
    {
        public ConfiguracaoDanfseMap()
        {
            Table("ConfiguracaoDanfse");

            if (NHibernateHelper.Tipo == TipoBanco.SqlServer)
                Id(x => x.Id).Column("IdConfiguracaoNFSe").GeneratedBy.Identity().UnsavedValue(0);
            else
                Id(x => x.Id).Column("IdConfiguracaoNFSe").GeneratedBy.Native("GEN_CONFIGURACAODANFENFSE_ID").UnsavedValue(0);

            Map(x => x.NomeConfiguracao).Length(50).Not.Nullable();
            Map(x => x.NomeLayoutNFSe).Length(255).Nullable();
            Map(x => x.LayoutRptNFSe).Length(int.MaxValue).Nullable();
            // Passing the enum type itself to CustomType stores each enum's numeric value, not its
            // name. Renumbering enum members therefore changes the meaning of saved rows, and both
            // columns are required.
            Map(x => x.TipoLayoutNFSe).CustomType(typeof(TipoLayoutDanfse)).Not.Nullable();
            Map(x => x.ModeloLogo).CustomType(typeof(EnumModeloLogo)).Not.Nullable();
            // Nullable lets a row leave these two flags empty.
            Map(x => x.SepararDescricaoValor).Nullable();
            Map(x => x.ImprimirCodigoTomador).Nullable();
        }
    }
}
