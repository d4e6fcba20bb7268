/*
 * Maps ConfiguracaoDanfe to its table with the same per-database key choice as the other maps. It
 * has no version column, so concurrent edits are not checked.
 */
using FluentNHibernate.Mapping;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Infraestrutura.Persistencia.Mapeamento
{
    public class ConfiguracaoDanfeMap : ClassMap<ConfiguracaoDanfe>
    {
        public ConfiguracaoDanfeMap()
        {
            Table("ConfiguracaoDanfe");

            if (NHibernateHelper.Tipo == TipoBanco.SqlServer)
                Id(x => x.Id).Column("IdConfiguracao").GeneratedBy.Identity().UnsavedValue(0);
            else
                Id(x => x.Id).Column("IdConfiguracao").GeneratedBy.Native("GEN_CONFIGURACAODANFE_ID").UnsavedValue(0);

            Map(x => x.NomeConfiguracao).Length(50).Not.Nullable();
            Map(x => x.NomeLayoutDanfe).Length(255).Nullable();
            // Length int.MaxValue asks for an unbounded column, so a whole report layout fits.
            Map(x => x.LayoutRpt).Length(int.MaxValue).Nullable();
            Map(x => x.XmlConfiguracoes).Length(8000).Nullable();
        }
    }
}
