/*
 * Maps Certificado rows for NHibernate, linking each one to an Emitente without cascading; the key
 * strategy depends on NHibernateHelper.Tipo, which must be set before this constructor runs.
 */
using FluentNHibernate.Mapping;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Infraestrutura.Persistencia.Mapeamento
{
    public class CertificadoMap : ClassMap<Certificado>
    {
        public CertificadoMap()
        {
            Table("Certificado");

            if (NHibernateHelper.Tipo == TipoBanco.SqlServer)
            {
                // SQL Server fills the key from an identity column. UnsavedValue(0) means an
                // entity whose Id is 0 is treated as new and inserted.
                Id(x => x.Id).Column("IdCertificado").GeneratedBy.Identity().UnsavedValue(0);
            }
            else
            {
                Id(x => x.Id).Column("IdCertificado").GeneratedBy.Native("GEN_CERTIFICADO_ID").UnsavedValue(0);
            }

            Version(x => x.Versao);

            Map(x => x.Nome).Length(100).Not.Nullable();
            References(x => x.Emitente).Column("IdEmitente").Cascade.None();
            Map(x => x.TipoLocal).CustomType<Certificado.Local>().Not.Nullable();
        }
    }
}
