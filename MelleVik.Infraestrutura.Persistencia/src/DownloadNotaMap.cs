/*
 * Maps DownloadNota records into the DonwloadNota table with optimistic versioning, each tied to
 * one NotaFiscal without cascading. The id column name is set in the same branch as the key
 * generator.
 */
using FluentNHibernate.Mapping;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Infraestrutura.Persistencia.Mapeamento
{
    public class DownloadNotaMap : ClassMap<DownloadNota>
    {
        public DownloadNotaMap()
        {
            Table("DonwloadNota");

            if (NHibernateHelper.Tipo == TipoBanco.SqlServer)
                Id(x => x.Id).Column("IdDownloadNota").GeneratedBy.Identity().UnsavedValue(0);
            else
                Id(x => x.Id).Column("IdDonwloadNota").GeneratedBy.Native("GEN_DOWNLOADNOTA_ID").UnsavedValue(0);

            Version(x => x.Versao);
            // These columns set no length or nullability, so NHibernate's defaults apply.
            Map(x => x.DataHora);
            Map(x => x.Ip);
            Map(x => x.EnderecoWeb);
            References(x => x.NotaFiscal).Column("IdNotaFiscal").Cascade.None();
        }
    }
}
