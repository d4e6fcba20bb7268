/*
 * Maps LoteNFSe with references to Emitente, Certificado and an optional WebService, and a
 * NotaFiscalServico collection keyed by IdLote. Cascades reach only those notes. None of its
 * scalar columns is declared not-null.
 */
using FluentNHibernate;
using FluentNHibernate.Mapping;
using MelleVik.Modelo.Entidades.NFSe;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Infraestrutura.Persistencia.Mapeamento.NFSe
{
    public class LoteNFSeMap : ClassMap<LoteNFSe>
    {
        public LoteNFSeMap()
        {
            Table("LoteNFSe");

            if (NHibernateHelper.Tipo == TipoBanco.SqlServer)
                Id(x => x.Id).Column("IdLote").GeneratedBy.Identity().UnsavedValue(0);
            else
            {
                Id(x => x.Id).Column("IdLote").GeneratedBy.Native("GEN_LoteNFSe_ID").UnsavedValue(0);
            }

            Version(x => x.Versao);
            Map(x => x.NumeroRecibo);
            Map(x => x.Sequencia);
            Map(x => x.StatusLote).CustomType<StatusLote>();
            Map(x => x.XmlLoteGerado).CustomType("StringClob").CustomSqlType("nvarchar(max)");
            // Both XML properties are kept as unbounded text through StringClob.
            Map(x => x.XmlReciboProtocolo).CustomType("StringClob").CustomSqlType("nvarchar(max)");
            // MensagemErro is stored in a column named MensagemErroWS. Both message columns hold
            // at most 1000 characters.
            Map(x => x.MensagemErro).Column("MensagemErroWS").Length(1000).Nullable();
            Map(x => x.MensagemPreValidacao).Length(1000).Nullable();
            Map(x => x.DataHora);

            References(x => x.Emitente).Column("IdEmitente").Cascade.None();
            References(x => x.Certificado).Column("IdCertificado").Cascade.None();
            // With no cascade set, saving a lote leaves its WebService untouched.
            References(x => x.WebService).Column("IdWebService").Nullable();

            HasMany<NotaFiscalServico>(Reveal.Member<LoteNFSe>("NotasFiscaisServico")).Cascade.AllDeleteOrphan().Inverse().KeyColumn("IdLote");
        }
    }
}
