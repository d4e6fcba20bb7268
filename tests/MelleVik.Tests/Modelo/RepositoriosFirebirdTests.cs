/*
 * Round-trips emitters, NF-e batches and NFS-e batches through the repositories. Each test writes
 * in one session, disposes it and reads in a new one, so the values checked come from the database
 * rather than from objects the first session still holds. CNPJs, receipts and keys are built from
 * the clock, so reruns against the same database add fresh rows instead of matching old ones.
 */
using System;
using System.Linq;
using MelleVik.Infraestrutura.Persistencia;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using MelleVik.Modelo.Infraestrutura.Repositorios;
using NHibernate;
using Xunit;

namespace MelleVik.Tests.Modelo
{
    // Against the Firebird database of criar-banco.sh, through NHibernateHelper and hibernate.cfg.xml as the Host
    // joins them: one session per Registry shared by the repositories; reads go through a fresh session.
    public class RepositoriosFirebirdTests
    {
        private static ISession AbrirSessao()
        {
            // Each call opens a new session from the shared factory; the caller owns it and
            // disposes it with using.
            return NHibernateHelper.GetSessionFactory().OpenSession();
        }

        /// <summary>
        /// Builds an emitter with one certificate under the given name and saves it on the caller's
        /// session. It returns the same object, whose CNPJ and certificates the tests then use for
        /// lookups.
        /// </summary>
        private static Emitente SalvarEmitente(ISession sessao, string certificado)
        {
            var emitente = new Emitente
            {
                RazaoSocial = "Emitente de teste",
                CNPJ = DateTime.Now.Ticks.ToString().Substring(4, 14),
                Estado = "SP",
                VersaoSchema = VersaoSchema.V400,
                TipoSistema = EnumTipoSistema.Abrasf204,
                VersaoNfse = VersaoSchemaNfse.V204
            };
            emitente.IncluirCertificado(new Certificado { Nome = certificado, TipoLocal = Certificado.Local.CurrentUser });
            new RepositorioEmitente(sessao).Salvar(emitente);
            return emitente;
        }

        [Fact]
        public void EmitenteComCertificadoEhGravadoELidoPeloCnpj()
        {
            string cnpj;
            using (var sessao = AbrirSessao())
                cnpj = SalvarEmitente(sessao, "CN=MelleVik Teste").CNPJ;

            using (var sessao = AbrirSessao())
            {
                var lido = new RepositorioEmitente(sessao).ObterPorCNPJ(cnpj);
                Assert.Equal(EnumTipoSistema.Abrasf204, lido.TipoSistema);
                Assert.Equal(VersaoSchema.V400, lido.VersaoSchema);
                // Assert.Single also shows that the one certificate was stored once, not
                // duplicated by the save.
                var certificado = Assert.Single(lido.ListaDeCertificados);
                Assert.Equal("CN=MelleVik Teste", certificado.Nome);
                Assert.Equal(Certificado.Local.CurrentUser, certificado.TipoLocal);
            }
        }

        [Fact]
        public void EmitenteComDoisCertificadosNovosGuardaOsDois()
        {
            // Built inline rather than with SalvarEmitente, because both certificates must be
            // attached before the only save.
            var emitente = new Emitente
            {
                RazaoSocial = "Emitente de teste",
                CNPJ = DateTime.Now.Ticks.ToString().Substring(4, 14),
                Estado = "SP",
                VersaoSchema = VersaoSchema.V400,
                TipoSistema = EnumTipoSistema.Abrasf204,
                VersaoNfse = VersaoSchemaNfse.V204
            };
            emitente.IncluirCertificado(new Certificado { Nome = "CN=Primeiro", TipoLocal = Certificado.Local.CurrentUser });
            emitente.IncluirCertificado(new Certificado { Nome = "CN=Segundo", TipoLocal = Certificado.Local.CurrentUser });
            using (var sessao = AbrirSessao())
                new RepositorioEmitente(sessao).Salvar(emitente);

            using (var sessao = AbrirSessao())
                Assert.Equal(2, new RepositorioEmitente(sessao).ObterPorCNPJ(emitente.CNPJ).ListaDeCertificados.Count());
        }

        [Fact]
        public void LoteComNotasEhGravadoELidoPeloReciboChaveENumero()
        {
            Emitente emitente;
            // The remainder keeps the receipt below 10^12, at most 12 digits. PadLeft(40, '1')
            // then fills it out, so with the four-character prefix the key is always 44
            // characters; a receipt of 123 gives 3526, 37 ones and 123.
            var recibo = DateTime.Now.Ticks % 1000000000000L;
            var chave = "3526" + recibo.ToString().PadLeft(40, '1');
            using (var sessao = AbrirSessao())
            {
                emitente = SalvarEmitente(sessao, "CN=Lote");
                var lote = new Lote
                {
                    Emitente = emitente, Certificado = emitente.ListaDeCertificados.First(), NumeroRecibo = recibo.ToString(),
                    Sequencia = 1, StatusLote = StatusLote.PROCESSADO, TipoAmbiente = TipoAmbiente.Homologacao,
                    TipoServico = TipoServico.Normal, TipoWebService = TipoWebService.Recepcao, DataHora = DateTime.Now
                };
                // Only this authorized note carries a protocol and XML; the lookups below find it
                // by its key and by number 10, series 1.
                lote.IncluirNotaFiscal(new NotaFiscal { ChaveAcesso = chave, Serie = "1", NumeroDocumento = 10, CodigoNumerico = 1, StatusNota = StatusNota.Autorizada, NumeroProtocolo = 135000000000001L, NotaXml = "<NFe/>" });
                // The appended 2 keeps this key distinct from the first note's.
                lote.IncluirNotaFiscal(new NotaFiscal { ChaveAcesso = chave + "2", Serie = "1", NumeroDocumento = 11, CodigoNumerico = 2, StatusNota = StatusNota.Rejeitada });
                lote.SetXmlLoteGerado("<enviNFe/>");
                new RepositorioLote(sessao).Salvar(lote);
            }

            using (var sessao = AbrirSessao())
            {
                var repositorio = new RepositorioLote(sessao);
                // The receipt is looked up as a number though it was stored as its string form.
                var lido = repositorio.ObterPorNumeroRecibo(emitente, recibo);
                // Saved as PROCESSADO and compared with Processado. The two names share one value,
                // so this checks the stored status, not the spelling.
                Assert.Equal(StatusLote.Processado, lido.StatusLote);
                Assert.Equal("<enviNFe/>", lido.XmlLoteGerado);
                Assert.Equal(2, lido.ListaDeNotasFiscais.Count());
                // The note saved as Rejeitada is expected back as SchemaInvalido.
                Assert.Equal(StatusNota.SchemaInvalido, lido.ListaDeNotasFiscais.Single(n => n.NumeroDocumento == 11).StatusNota);

                var autorizada = repositorio.ObterNotaEspecificaAutorizada(chave);
                Assert.Equal("<NFe/>", autorizada.NotaXml);
                // The WebService carries only the model here; number 10 and series 1 match the
                // authorized note under the NFe model.
                var porNumero = repositorio.ObterNotaEspecificaPorNumero(10, 1, emitente, new WebService { TipoModeloNF = TipoModeloNF.NFe });
                Assert.Equal(chave, porNumero.ChaveAcesso);
                // The same number and series under the NFCe model give null, so the lookup also
                // depends on the model.
                Assert.Null(repositorio.ObterNotaEspecificaPorNumero(10, 1, emitente, new WebService { TipoModeloNF = TipoModeloNF.NFCe }));
            }
        }

        [Fact]
        public void LoteNFSeComNotaEhGravadoELidoPeloReciboENumero()
        {
            Emitente emitente;
            // A receipt with a letter prefix and the tick count, different on every run.
            var recibo = "R" + DateTime.Now.Ticks;
            using (var sessao = AbrirSessao())
            {
                emitente = SalvarEmitente(sessao, "CN=NFSe");
                var lote = new LoteNFSe
                {
                    Emitente = emitente, Certificado = emitente.ListaDeCertificados.First(), NumeroRecibo = recibo,
                    Sequencia = 2, StatusLote = StatusLote.PreValidado, DataHora = DateTime.Now, MensagemPreValidacao = "ok"
                };
                lote.IncluirNotaFiscalServico(new NotaFiscalServico { Serie = "A", NumeroRps = 7, NumeroNota = 70, NumeroProtocolo = "P70", CodVerificacao = "X1", StatusNota = StatusNota.Normal, IdEmitente = emitente.Id });
                lote.SetXmlLoteGerado("<EnviarLoteRpsEnvio/>");
                new RepositorioLoteNFSe(sessao).Salvar(lote);
            }

            using (var sessao = AbrirSessao())
            {
                var repositorio = new RepositorioLoteNFSe(sessao);
                var lido = repositorio.ObterPorNumeroRecibo(emitente, recibo);
                Assert.Equal(StatusLote.PreValidado, lido.StatusLote);
                Assert.Equal("ok", lido.MensagemPreValidacao);
                var nota = Assert.Single(lido.ListaDeNotasFiscaisServico);
                Assert.Equal("P70", nota.NumeroProtocolo);
                // Saved as Normal and read as Autorizada, two names the enum test shows share one
                // value.
                Assert.Equal(StatusNota.Autorizada, nota.StatusNota);
                // ObterNotaEspecifica finds the note by its NFS-e number 70. ObterNotaFiscal below
                // finds it by RPS number 7 and series A.
                Assert.Equal("X1", repositorio.ObterNotaEspecifica(emitente, 70).CodVerificacao);
                Assert.Equal(7, repositorio.ObterNotaFiscal(emitente, 7, "A").NumeroRps);
            }
        }
    }
}
