/*
 * Maps Log entries, keyed by IdLancto, holding year, week, emitente code, log type and message.
 * There is no version column and no association.
 */
using FluentNHibernate.Mapping;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Infraestrutura.Persistencia.Mapeamento
{
    public class LogMap : ClassMap<Log>
    {
        public LogMap()
        {
            Table("Log");

            if (NHibernateHelper.Tipo == TipoBanco.SqlServer)
            {
                Id(x => x.Id).Column("IdLancto").GeneratedBy.Identity().UnsavedValue(0);
            }
            else
            {
                Id(x => x.Id).Column("IdLancto").GeneratedBy.Native("GEN_LOG_ID").UnsavedValue(0);
            }

            Map(x => x.Ano).Not.Nullable(); ;
            Map(x => x.Semana).Not.Nullable(); ;
            Map(x => x.CodEmitente).Not.Nullable();
            Map(x => x.TipoLog).CustomType<EnumTipoLog>();
            // A message longer than 255 characters exceeds the column length.
            Map(x => x.Mensagem).Length(255).Not.Nullable();
        }
    }
}
