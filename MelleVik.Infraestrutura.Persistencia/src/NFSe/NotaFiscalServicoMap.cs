/*
 * Maps the NotaFiscalServico entity to its table for FluentNHibernate. The key generator depends
 * on the database type NHibernateHelper reports when this map is built, so that type must be set
 * before mappings load.
 */
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;

using FluentNHibernate.Mapping;

namespace MelleVik.Infraestrutura.Persistencia.Mapeamento.NFSe
{
    public class NotaFiscalServicoMap : ClassMap<NotaFiscalServico>
    {
        public NotaFiscalServicoMap()
            : base()
        {
            Table("NotaFiscalServico");
            // An Id of 0 marks an unsaved note. SQL Server uses an identity column; other
            // databases use the named native generator.
            if (NHibernateHelper.Tipo == TipoBanco.SqlServer)
                Id(x => x.Id).Column("IdNotaFiscalServico").GeneratedBy.Identity().UnsavedValue("0");
            else
                Id(x => x.Id).Column("IdNotaFiscalServico").GeneratedBy.Native("GEN_NotaFiscalServico_ID").UnsavedValue("0");

            // Versao gives optimistic locking: an update from a stale copy fails instead of
            // overwriting.
            Version(x => x.Versao);
            Map(x => x.Serie);
            Map(x => x.StatusNota).CustomType<StatusNota>();
            // Both XML versions are stored as large text, so full documents are not truncated.
            Map(x => x.NotaXmlAutorizado).CustomType("StringClob").CustomSqlType("nvarchar(max)");
            Map(x => x.NotaXml).CustomType("StringClob").CustomSqlType("nvarchar(max)");
            Map(x => x.NumeroProtocolo);
            Map(x => x.NumeroRps);
            Map(x => x.NumeroNota);
            Map(x => x.IdEmitente);
            Map(x => x.CodVerificacao);
            Map(x => x.DataHora);

            // With no cascade, saving a note never saves or updates its Lote.
            References(x => x.Lote).Column("IdLote").Cascade.None();
        }
    }
}
