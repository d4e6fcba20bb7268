/*
 * Runs the NFS-e client classes, obtained only through their factories, end to end against the
 * ServidorNacional and ServidorAbrasf loopback servers. Each test signs a request with the test
 * certificate and sends it. It then feeds the returned protocol into a query, reads the notes
 * back, and cancels a note twice, checking that the second attempt is refused with a given code.
 * The constructor starts both servers and loads the certificate before any test body runs, and
 * Dispose stops the servers afterwards. Because the servers are fields created with each instance,
 * every test talks to servers that have received no earlier request.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using MelleVik.Aplicacao.NFSe.Factories;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.Schema;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using NFSeStub;
using Xunit;

namespace MelleVik.Tests.NFSeStubs
{
    /// <summary>
    /// The MelleVik.Aplicacao.NFSe clients, reached through their factories, against the loopback stand-ins of the national
    /// API and of the ABRASF layout (stubs/NFSe), started in-process on test ports.
    /// </summary>
    public class NFSeStandInTests : IDisposable
    {
        /// <summary>
        /// Namespaces put on the request XML: NsNacional on the DPS and NsAbrasf on every ABRASF
        /// envelope. The request bodies are built by string concatenation around them.
        /// </summary>
        private const string NsNacional = "http://www.sped.fazenda.gov.br/nfse";
        private const string NsAbrasf = "http://www.abrasf.org.br/nfse.xsd";
        /// <summary>
        /// Field initializers run once per test, since xUnit builds a new instance of the class for
        /// each test. Every test therefore gets new servers on the fixed ports 18160 and 18161.
        /// Tests of one class run one at a time, so this class never binds a port twice at once.
        /// </summary>
        private readonly ServidorNacional _nacional = new ServidorNacional(18160);
        private readonly ServidorAbrasf _abrasf = new ServidorAbrasf(18161);
        private readonly X509Certificate2 _certificado;

        public NFSeStandInTests()
        {
            _nacional.Iniciar();
            _abrasf.Iniciar();
            // The certificate is looked up in the current user's personal store by subject name.
            // Passing validOnly false keeps certificates that fail chain validation, so a locally
            // made test certificate is still found. The first match is the one used.
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            var achados = store.Certificates.Find(X509FindType.FindBySubjectName, "MELLEVIK EMISSOR DE TESTE LTDA", false);
            // With no match, every test fails at construction with a message naming the script
            // that installs the certificate.
            if (achados.Count == 0)
                throw new InvalidOperationException("Certificado de teste ausente: rode stubs/Certificado/criar-certificado.sh (setup.sh).");
            _certificado = achados[0];
        }

        /// <summary>
        /// Runs after every test and stops both servers, so the next instance can bind the same
        /// ports.
        /// </summary>
        public void Dispose()
        {
            _nacional.Parar();
            _abrasf.Parar();
        }

        [Fact]
        public void Nacional_emite_consulta_atualiza_e_cancela_a_nota_uma_vez()
        {
            var emitente = new Emitente { CNPJ = "20304050000170", TipoSistema = EnumTipoSistema.Nacional };
            var url = _nacional.Endereco + "SefinNacional";
            // nDPS 7 in this DPS is what the test later expects back as NumeroRps. The prest CNPJ
            // equals the emitter's CNPJ.
            var dps = "<DPS xmlns=\"" + NsNacional + "\" versao=\"1.00\"><infDPS Id=\"DPS411990522030405000017000001000000000000007\"><tpAmb>2</tpAmb>"
                      + "<dhEmi>2026-12-14T10:00:00-03:00</dhEmi><serie>1</serie><nDPS>7</nDPS><cLocEmi>4119905</cLocEmi><prest><CNPJ>20304050000170</CNPJ></prest>"
                      + "<serv><cServ><cTribNac>010101</cTribNac><xDescServ>Consultoria</xDescServ></cServ></serv><valores><vServPrest><vServ>150.00</vServ></vServPrest></valores></infDPS></DPS>";
            var lote = new LoteNFSe();
            // The signed XML, not the raw DPS, becomes the batch's generated XML.
            // AssinarMensagemXml is given infDPS and DPS as its two tag names.
            lote.SetXmlLoteGerado(new AssinadorXMLAbrasf(_certificado, dps).AssinarMensagemXml("infDPS", "DPS"));

            var envio = FactoryEnvioLoteNFSe.NewEnvioLote(EnumTipoSistema.Nacional, 2, url, _certificado, null).TransmitirGerarNota(lote);
            Assert.False(envio.Erro, envio.MensagemRetorno);
            // The protocol must be exactly 50 characters. That same string is then used as the
            // query key and as CodigoVerificacao in the cancel request.
            Assert.Equal(50, envio.Protocolo.Length);

            var consulta = FactoryConsultaNotaNumeroNFSeXML.NewConsultaNotaPorNumeroNFSeXML(emitente, 2, url, _certificado, null).ConsultarNFsePorNumeroXML(envio.Protocolo);
            Assert.False(consulta.Erro, consulta.MensagemRetorno);
            var nota = new NotaFiscalServico();
            // AtualizaNota fills the empty nota from the XML the query returned. The note is
            // expected as number 1, and its RPS number as 7, the nDPS that was sent.
            FactoryAtualizaLoteNFSe.NewAtualizaLoteNFSe(EnumTipoSistema.Nacional).AtualizaNota(nota, consulta.XmlNotas);
            Assert.Equal(1, nota.NumeroNota);
            Assert.Equal(7, nota.NumeroRps);

            // This cancel request uses the service's own layout, not the national one; it is
            // converted below before being sent.
            var pedido = "<CancelarNfseEnvio xmlns=\"http://www.ixvinia.com.br/HostNFe\"><Pedido><InfPedidoCancelamento><IdentificacaoNfse><Numero>1</Numero>"
                         + "<CodigoVerificacao>" + envio.Protocolo + "</CodigoVerificacao></IdentificacaoNfse><CodigoCancelamento>1</CodigoCancelamento>"
                         + "<Ixvinia_MotivoCancelamento>Erro na emissão</Ixvinia_MotivoCancelamento></InfPedidoCancelamento></Pedido></CancelarNfseEnvio>";
            // Each call builds a new cancellation object from the same pedido, so the second call
            // is a separate request for a note that is already cancelled.
            Func<RetornoCancelamentoNFSe> cancelar = () =>
            {
                // The Nacional cancellation must also implement IConverteXmlCancelaNFSeXmlPadrao,
                // or the cast throws InvalidCastException. The conversion, given the pedido and
                // 2026, has to run before CancelarNFse is called.
                var cancelamento = FactoryCancelamentoNFSe.NewCancelamentoNFSe(emitente, 2, url, _certificado, null, pedido);
                ((IConverteXmlCancelaNFSeXmlPadrao)cancelamento).ConverteXmlCancelaNFSePadrao(pedido, 2026);
                return cancelamento.CancelarNFse();
            };
            Assert.True(cancelar().Sucesso);
            // The repeat must fail, and its message must contain E0840.
            var repetido = cancelar();
            Assert.False(repetido.Sucesso);
            Assert.Contains("E0840", repetido.MensagemRetorno);

            // Queries a protocol that was never issued and is not 50 characters long; the result
            // must be an error whose message contains E2220.
            var inexistente = FactoryConsultaNotaNumeroNFSeXML.NewConsultaNotaPorNumeroNFSeXML(emitente, 2, url, _certificado, null).ConsultarNFsePorNumeroXML("123");
            Assert.True(inexistente.Erro);
            Assert.Contains("E2220", inexistente.MensagemRetorno);
        }

        [Fact]
        public void Abrasf_recebe_lote_de_dois_rps_consulta_por_lote_e_rps_e_cancela_uma_vez()
        {
            // This emitter matches the lot: it has the same CNPJ and InscricaoMunicipal as the
            // Prestador and the LoteRps, and ABRASF 2.02 as both TipoSistema and VersaoNfse.
            var emitente = new Emitente { CNPJ = "10203040000194", InscricaoMunicipal = "1234501", TipoSistema = EnumTipoSistema.Abrasf202, VersaoNfse = VersaoSchemaNfse.V202 };
            var url = _abrasf.Endereco + "nfse";
            // Builds one RPS with Id "rps" plus n, number n, and series A. rps(1) and rps(2) give
            // numbers 1 and 2, which are later queried by number and series.
            Func<int, string> rps = n => "<Rps><InfDeclaracaoPrestacaoServico Id=\"rps" + n + "\"><Rps><IdentificacaoRps><Numero>" + n + "</Numero><Serie>A</Serie><Tipo>1</Tipo></IdentificacaoRps>"
                + "<DataEmissao>2026-12-14</DataEmissao><Status>1</Status></Rps><Servico><Valores><ValorServicos>100.00</ValorServicos><Aliquota>2</Aliquota></Valores><Discriminacao>Servico</Discriminacao>"
                + "<CodigoMunicipio>3301009</CodigoMunicipio></Servico><Prestador><CpfCnpj><Cnpj>10203040000194</Cnpj></CpfCnpj><InscricaoMunicipal>1234501</InscricaoMunicipal></Prestador></InfDeclaracaoPrestacaoServico></Rps>";
            // QuantidadeRps 2 matches the two RPS concatenated into ListaRps.
            var xml = "<EnviarLoteRpsEnvio xmlns=\"" + NsAbrasf + "\"><LoteRps Id=\"lote1\" versao=\"2.02\"><NumeroLote>1</NumeroLote><CpfCnpj><Cnpj>10203040000194</Cnpj></CpfCnpj>"
                      + "<InscricaoMunicipal>1234501</InscricaoMunicipal><QuantidadeRps>2</QuantidadeRps><ListaRps>" + rps(1) + rps(2) + "</ListaRps></LoteRps></EnviarLoteRpsEnvio>";
            var lote = new LoteNFSe();
            lote.SetXmlLoteGerado(new AssinadorXMLAbrasf(_certificado, xml).AssinarMensagemXml("LoteRps", "EnviarLoteRpsEnvio"));

            // The lot is sent asynchronously, so the result carries a protocol, and the notes are
            // fetched by the lot query that follows.
            var envio = FactoryEnvioLoteNFSe.NewEnvioLote(EnumTipoSistema.Abrasf202, 2, url, _certificado, null).TransmitirEnviarLote(TipoProcessamento.Assincrono, lote);
            Assert.False(envio.Erro, envio.MensagemRetorno);

            var consultaLote = FactoryConsultaLoteNFSeXML.NewConsultaLoteXML(emitente, 2, url, _certificado, null).ConsultarLoteXML("<ConsultarLoteRpsEnvio xmlns=\"" + NsAbrasf + "\"><Prestador>"
                + "<CpfCnpj><Cnpj>10203040000194</Cnpj></CpfCnpj><InscricaoMunicipal>1234501</InscricaoMunicipal></Prestador><Protocolo>" + envio.Protocolo + "</Protocolo></ConsultarLoteRpsEnvio>");
            // The lot must be processed successfully and return one note per RPS sent, 2 in all.
            Assert.Equal(RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComSucesso, consultaLote.Situacao);
            Assert.Equal(2, consultaLote.XmlNotas.Count);

            var porRps = FactoryConsultaNotaRpsNFSe.NewConsultaNotaRpsNFSe(emitente, 2, url, _certificado, null);
            // RPS 2 of series A was in the lot and must be found. RPS 9 was never sent and must
            // fail with a message containing E92.
            Assert.False(porRps.ConsultarNFseRps(2, "A").Erro);
            var desconhecido = porRps.ConsultarNFseRps(9, "A");
            Assert.True(desconhecido.Erro);
            Assert.Contains("E92", desconhecido.MensagemRetorno);

            // The note number is DateTime.Now.Year followed by 000002, so the request text depends
            // on the clock year. The signed request is kept in pedido and sent twice.
            var pedido = new AssinadorXMLAbrasf(_certificado, "<CancelarNfseEnvio xmlns=\"" + NsAbrasf + "\"><Pedido><InfPedidoCancelamento Id=\"C1\"><IdentificacaoNfse><Numero>"
                + DateTime.Now.Year + "000002</Numero><CpfCnpj><Cnpj>10203040000194</Cnpj></CpfCnpj><InscricaoMunicipal>1234501</InscricaoMunicipal><CodigoMunicipio>3301009</CodigoMunicipio>"
                + "</IdentificacaoNfse><CodigoCancelamento>1</CodigoCancelamento></InfPedidoCancelamento></Pedido></CancelarNfseEnvio>").AssinarMensagemXml("InfPedidoCancelamento", "Pedido");
            Assert.True(FactoryCancelamentoNFSe.NewCancelamentoNFSe(emitente, 2, url, _certificado, null, pedido).CancelarNFse().Sucesso);
            // A second, new cancellation object carrying the same signed request must fail, with
            // E79 in its message.
            var repetido = FactoryCancelamentoNFSe.NewCancelamentoNFSe(emitente, 2, url, _certificado, null, pedido).CancelarNFse();
            Assert.False(repetido.Sucesso);
            Assert.Contains("E79", repetido.MensagemRetorno);
        }
    }
}
