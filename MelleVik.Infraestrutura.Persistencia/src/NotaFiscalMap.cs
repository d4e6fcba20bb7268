/*
 * Maps NotaFiscal with optimistic versioning, several XML documents stored as unbounded text, a
 * reference to its Lote and a DownloadNota collection. IdEmitente is a plain value, not an
 * association, so no join or cascade applies to it.
 */
using FluentNHibernate;
using FluentNHibernate.Mapping;

using MelleVik.Modelo.Entidades;

namespace MelleVik.Infraestrutura.Persistencia.Mapeamento
{
    public class NotaFiscalMap : ClassMap<NotaFiscal>
    {
        public NotaFiscalMap()
        {
            Table("NotaFiscal");

            if (NHibernateHelper.Tipo == TipoBanco.SqlServer)
            {
                Id(x => x.Id).Column("IdNotaFiscal").GeneratedBy.Identity().UnsavedValue(0);
            }
            else
            {
                Id(x => x.Id).Column("IdNotaFiscal").GeneratedBy.Native("GEN_NOTAFISCAL_ID").UnsavedValue(0);
            }

            Version(x => x.Versao);
            Map(x => x.ChaveAcesso).Length(50).Not.Nullable();
            Map(x => x.CodigoNumerico).Not.Nullable();
            Map(x => x.NumeroDocumento).Not.Nullable();
            Map(x => x.Serie).Length(3).Not.Nullable();
            Map(x => x.StatusNota).CustomType<StatusNota>().Not.Nullable();
            Map(x => x.NumeroProtocolo).Not.Nullable(); ;
            Map(x => x.NotaXml).CustomType("StringClob").CustomSqlType("nvarchar(max)");
            Map(x => x.DocDistribuicaoNota).CustomType("StringClob").CustomSqlType("nvarchar(max)");
            Map(x => x.DocCancelamentoNota).CustomType("StringClob").CustomSqlType("nvarchar(max)");
            Map(x => x.IdEmitente);
            Map(x => x.DocCartaCorrecaoNota).CustomType("StringClob").CustomSqlType("nvarchar(max)");
            Map(x => x.DataHora);
            // LoteMap's inverse collection relies on this reference to fill IdLote.
            References(x => x.Lote).Column("IdLote").Cascade.None();

            // Removing a DownloadNota from InformacoesDownloadNota deletes its row. Because of
            // Inverse, each record's NotaFiscal reference must be set for IdNotaFiscal to be
            // written.
            HasMany<DownloadNota>(Reveal.Member<NotaFiscal>("InformacoesDownloadNota")).Cascade.AllDeleteOrphan()
                .Inverse().KeyColumn("IdNotaFiscal");
        }
    }
}
