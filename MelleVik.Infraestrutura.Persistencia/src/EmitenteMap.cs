/*
 * Maps Emitente with references to one ConfiguracaoDanfe and one ConfiguracaoDanfse, plus a
 * collection of Certificado rows. Saving or deleting an emitente never touches the referenced
 * configurations, but it does save and delete its certificates.
 */
using FluentNHibernate;
using FluentNHibernate.Mapping;

using MelleVik.Modelo.Entidades;

namespace MelleVik.Infraestrutura.Persistencia.Mapeamento
{
    public class EmitenteMap : ClassMap<Emitente>
    {
        public EmitenteMap()
        {
            Table("Emitente");

            if (NHibernateHelper.Tipo == TipoBanco.SqlServer)
            {
                Id(x => x.Id).Column("IdEmitente").GeneratedBy.Identity().UnsavedValue(0);
            }
            else
            {
                Id(x => x.Id).Column("IdEmitente").GeneratedBy.Native("GEN_EMITENTE_ID").UnsavedValue(0);
            }

            Version(x => x.Versao);
            Map(x => x.RazaoSocial).Length(100).Not.Nullable();
            // Length 14 fits a CNPJ held as bare digits.
            Map(x => x.CNPJ).Length(14).Not.Nullable();
            Map(x => x.VersaoSchema).CustomType<VersaoSchema>().Nullable();
            Map(x => x.Estado).Not.Nullable();
            Map(x => x.InscricaoMunicipal);
            Map(x => x.TipoSistema).CustomType<EnumTipoSistema>();
            Map(x => x.NomeLogotipo).Length(255).Nullable();
            Map(x => x.Logotipo).Length(int.MaxValue).Nullable();
            Map(x => x.CodigoCSC).Length(36).Nullable();
            Map(x => x.IdToken).Length(6).Nullable();
            Map(x => x.VersaoNfse).CustomType<VersaoSchemaNfse>().Nullable();

            References(x => x.ConfigDanfe).Column("IdConfiguracaoDanfe").Cascade.None();
            References(x => x.ConfigDanfse).Column("IdConfiguracaoDanfse").Cascade.None();

            // Reveal.Member finds Certificados by name, so renaming that member breaks mapping at
            // startup. Inverse leaves IdEmitente to be written from Certificado.Emitente, so that
            // reference must be set on each added certificate. AllDeleteOrphan deletes a
            // certificate once it is removed from the collection.
            HasMany<Certificado>(Reveal.Member<Emitente>("Certificados")).Cascade.AllDeleteOrphan()
                .Inverse().KeyColumn("IdEmitente");
        }
    }
}
