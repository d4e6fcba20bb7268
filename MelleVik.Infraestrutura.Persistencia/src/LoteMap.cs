/*
 * Maps Lote with references to its Certificado and Emitente and a collection of NotaFiscal rows
 * keyed by IdLote. Saving or deleting a lote cascades to those notes but never to the certificate
 * or emitente.
 */
using FluentNHibernate;
using FluentNHibernate.Mapping;

using MelleVik.Modelo.Entidades;

namespace MelleVik.Infraestrutura.Persistencia.Mapeamento
{
    public class LoteMap : ClassMap<Lote>
    {
        public LoteMap()
        {
            Table("Lote");

            if (NHibernateHelper.Tipo == TipoBanco.SqlServer)
                Id(x => x.Id).Column("IdLote").GeneratedBy.Identity().UnsavedValue(0);
            else
                Id(x => x.Id).Column("IdLote").GeneratedBy.Native("GEN_LOTE_ID").UnsavedValue(0);

            Version(x => x.Versao);
            // NumeroRecibo is stored in a column named NumeroRecebido, so hand-written SQL must
            // use that column name.
            Map(x => x.NumeroRecibo).Column("NumeroRecebido").Length(50).Not.Nullable();
            Map(x => x.Sequencia).Not.Nullable();
            Map(x => x.StatusLote).CustomType<StatusLote>().Not.Nullable();
            // StringClob with nvarchar(max) keeps the whole generated XML as unbounded text.
            Map(x => x.XmlLoteGerado).CustomType("StringClob").CustomSqlType("nvarchar(max)");
            References(x => x.Certificado).Column("IdCertificado").Cascade.None();
            References(x => x.Emitente).Column("IdEmitente").Cascade.None();
            Map(x => x.TipoAmbiente).CustomType<TipoAmbiente>().Not.Nullable();
            Map(x => x.TipoServico).CustomType<TipoServico>().Not.Nullable();
            Map(x => x.TipoWebService).CustomType<TipoWebService>().Nullable();
            Map(x => x.DataHora);

            // With Inverse, each NotaFiscal's Lote reference writes IdLote; removing a note from
            // NotasFiscais deletes its row.
            HasMany<NotaFiscal>(Reveal.Member<Lote>("NotasFiscais")).Cascade.AllDeleteOrphan().Inverse().KeyColumn("IdLote");
        }
    }
}
