using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using MelleVik.Aplicacao.NFSe.Abrasf;
using MelleVik.Aplicacao.NFSe.EddyData;
using MelleVik.Aplicacao.NFSe.Factories;
using MelleVik.Aplicacao.NFSe.Ginfes;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.Schema;
using MelleVik.Aplicacao.NFSe.SilTecnologia;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using NFSeStub;
using Xunit;
using T = MelleVik.Tests.NFSe.ProcessadorNFSeTests;

namespace MelleVik.Tests.NFSe
{
    /// <summary>
    /// The NFS-e jobs as the service runs them: the processor of the factory with the processing type the service passes, the
    /// send, query, update, cancel and print clients, against the loopback stand-ins (stubs/NFSe) on test ports.
    /// </summary>
    public class NFSeTrabalhosTests
    {
        /// <summary>
        /// Namespace of the ABRASF 2.02 lot, lot query and cancellation messages built in the first
        /// test.
        /// </summary>
        const string NsAbrasf = "http://www.abrasf.org.br/nfse.xsd";

        /// <summary>
        /// CNPJ and municipal registration match the Prestador written into the XML of the tests;
        /// only the system and the schema version vary per test.
        /// </summary>
        static Emitente Emitente(EnumTipoSistema sistema, VersaoSchemaNfse versao)
        {
            return new Emitente { CNPJ = "10426147000100", InscricaoMunicipal = "12345", TipoSistema = sistema, VersaoNfse = versao };
        }

        [Fact]
        public void Abrasf_lote_de_dois_rps_numera_cada_nota_e_a_consulta_por_rps_ve_o_cancelamento()
        {
            // Each server test uses its own port, and Parar in finally frees it even when an
            // assertion fails.
            var servidor = new ServidorAbrasf(18181);
            servidor.Iniciar();
            try
            {
                var certificado = T.CertificadoDeTeste();
                var url = servidor.Endereco + "nfse";
                var emitente = Emitente(EnumTipoSistema.Abrasf202, VersaoSchemaNfse.V202);
                // rps(n) builds one RPS with Id "rps"+n, number n and series A; RPS 1 and 2 form
                // the lot and RPS 3 is issued on its own below.
                Func<int, string> rps = n => "<Rps><InfDeclaracaoPrestacaoServico Id=\"rps" + n + "\"><Rps><IdentificacaoRps><Numero>" + n + "</Numero><Serie>A</Serie><Tipo>1</Tipo></IdentificacaoRps>"
                    + "<DataEmissao>2026-12-14</DataEmissao><Status>1</Status></Rps><Servico><Valores><ValorServicos>100.00</ValorServicos><Aliquota>2</Aliquota></Valores><Discriminacao>Servico</Discriminacao>"
                    + "<CodigoMunicipio>3301009</CodigoMunicipio></Servico><Prestador><CpfCnpj><Cnpj>10426147000100</Cnpj></CpfCnpj><InscricaoMunicipal>12345</InscricaoMunicipal></Prestador></InfDeclaracaoPrestacaoServico></Rps>";
                // An empty MensagemPreValidacao means the lot passed pre-validation; otherwise
                // that text is the assertion's message.
                var lote = T.Processador(EnumTipoSistema.Abrasf202, TipoProcessamento.Assincrono, VersaoSchemaNfse.V202, certificado).ObterLote(
                    "<EnviarLoteRpsEnvio xmlns=\"" + NsAbrasf + "\"><LoteRps Id=\"lote1\" versao=\"2.02\"><NumeroLote>1</NumeroLote><CpfCnpj><Cnpj>10426147000100</Cnpj></CpfCnpj>"
                    + "<InscricaoMunicipal>12345</InscricaoMunicipal><QuantidadeRps>2</QuantidadeRps><ListaRps>" + rps(1) + rps(2) + "</ListaRps></LoteRps></EnviarLoteRpsEnvio>");
                Assert.True(string.IsNullOrEmpty(lote.MensagemPreValidacao), lote.MensagemPreValidacao);

                var envio = FactoryEnvioLoteNFSe.NewEnvioLote(EnumTipoSistema.Abrasf202, 2, url, certificado, null);
                ((IEnvioLoteAbrasf)envio).SetarDadosAcesso(null, null, emitente);
                // The protocol from the asynchronous send is what the lot query below asks for.
                var protocolo = envio.TransmitirEnviarLote(TipoProcessamento.Assincrono, lote).Protocolo;
                var consulta = FactoryConsultaLoteNFSeXML.NewConsultaLoteXML(emitente, 2, url, certificado, null).ConsultarLoteXML("<ConsultarLoteRpsEnvio xmlns=\"" + NsAbrasf + "\"><Prestador>"
                    + "<CpfCnpj><Cnpj>10426147000100</Cnpj></CpfCnpj><InscricaoMunicipal>12345</InscricaoMunicipal></Prestador><Protocolo>" + protocolo + "</Protocolo></ConsultarLoteRpsEnvio>");
                // The update copies the note numbers from the query reply onto the lot's notes;
                // "1:1", "2:2" means RPS 1 received note 1 and RPS 2 note 2.
                FactoryAtualizaLoteNFSe.NewAtualizaLoteNFSe(EnumTipoSistema.Abrasf202).RealizaAtualizacaoLote(lote, consulta);
                Assert.Equal(new[] { "1:1", "2:2" }, lote.ListaDeNotasFiscaisServico.Select(n => n.NumeroRps + ":" + n.NumeroNota));

                // The note number is the current year followed by 000002; the query by RPS 2 below
                // expects that note to be cancelled, so the two must name the same note.
                var pedido = new AssinadorXMLAbrasf(certificado, "<CancelarNfseEnvio xmlns=\"" + NsAbrasf + "\"><Pedido><InfPedidoCancelamento Id=\"C1\"><IdentificacaoNfse><Numero>"
                    + DateTime.Now.Year + "000002</Numero><CpfCnpj><Cnpj>10426147000100</Cnpj></CpfCnpj><InscricaoMunicipal>12345</InscricaoMunicipal><CodigoMunicipio>3301009</CodigoMunicipio>"
                    + "</IdentificacaoNfse><CodigoCancelamento>1</CodigoCancelamento></InfPedidoCancelamento></Pedido></CancelarNfseEnvio>").AssinarMensagemXml("InfPedidoCancelamento", "Pedido");
                Assert.True(FactoryCancelamentoNFSe.NewCancelamentoNFSe(emitente, 2, url, certificado, null, pedido).CancelarNFse().Sucesso);
                // The query goes by RPS (number 2, series A), not by note number, and must report
                // NotaCancelada.
                Assert.True(FactoryConsultaNotaRpsNFSe.NewConsultaNotaRpsNFSe(emitente, 2, url, certificado, null).ConsultarNFseRps(2, "A").NotaCancelada);

                // One note issued on its own (GerarNfse), as the service's NFSeGerarNota sends it.
                var nota = T.Processador(EnumTipoSistema.Abrasf202, TipoProcessamento.NotaEspecifica, VersaoSchemaNfse.V202, certificado).ObterLote("<GerarNfseEnvio xmlns=\"" + NsAbrasf + "\">" + rps(3) + "</GerarNfseEnvio>");
                var gerada = FactoryEnvioLoteNFSe.NewEnvioLote(EnumTipoSistema.Abrasf202, 2, url, certificado, null).TransmitirGerarNota(nota);
                Assert.False(gerada.Erro, gerada.MensagemRetorno);
                // The authorized XML returned by GerarNfse is stored on the lot's only note.
                Assert.Contains("InfNfse", nota.ListaDeNotasFiscaisServico.Single().NotaXmlAutorizado);
            }
            finally
            {
                servidor.Parar();
            }
        }

        [Fact]
        public void Ginfes_lote_validado_consultado_impresso_duas_vezes_e_cancelado()
        {
            var servidor = new ServidorGinfes(18182);
            servidor.Iniciar();
            try
            {
                var certificado = T.CertificadoDeTeste();
                var url = servidor.Endereco + "ServiceGinfesImpl";
                var emitente = Emitente(EnumTipoSistema.Ginfes, VersaoSchemaNfse.V201);
                // Ginfes v03 layout: the root and LoteRps are in the send namespace, everything
                // inside them under the t prefix of the tipos namespace.
                var lote = T.Processador(EnumTipoSistema.Ginfes, TipoProcessamento.Assincrono, VersaoSchemaNfse.V201, certificado).ObterLote(
                    "<EnviarLoteRpsEnvio xmlns=\"http://www.ginfes.com.br/servico_enviar_lote_rps_envio_v03.xsd\" xmlns:t=\"http://www.ginfes.com.br/tipos_v03.xsd\"><LoteRps Id=\"L1\"><t:NumeroLote>1</t:NumeroLote>"
                    + "<t:Cnpj>10426147000100</t:Cnpj><t:InscricaoMunicipal>12345</t:InscricaoMunicipal><t:QuantidadeRps>1</t:QuantidadeRps><t:ListaRps><t:Rps><t:InfRps Id=\"r1\"><t:IdentificacaoRps><t:Numero>1</t:Numero>"
                    + "<t:Serie>A</t:Serie><t:Tipo>1</t:Tipo></t:IdentificacaoRps><t:DataEmissao>2026-12-14T10:00:00</t:DataEmissao><t:NaturezaOperacao>1</t:NaturezaOperacao><t:Status>1</t:Status><t:Servico><t:Valores>"
                    + "<t:ValorServicos>100.00</t:ValorServicos><t:IssRetido>2</t:IssRetido><t:Aliquota>0.02</t:Aliquota></t:Valores><t:ItemListaServico>0107</t:ItemListaServico><t:Discriminacao>Suporte</t:Discriminacao>"
                    + "<t:CodigoMunicipio>3550308</t:CodigoMunicipio></t:Servico><t:Prestador><t:Cnpj>10426147000100</t:Cnpj><t:InscricaoMunicipal>12345</t:InscricaoMunicipal></t:Prestador></t:InfRps></t:Rps></t:ListaRps></LoteRps></EnviarLoteRpsEnvio>");

                var envio = FactoryEnvioLoteNFSe.NewEnvioLote(EnumTipoSistema.Ginfes, 2, url, certificado, null);
                ((IEnvioGinfes)envio).SetarEmitente(emitente);
                var protocolo = envio.TransmitirEnviarLote(TipoProcessamento.Assincrono, lote).Protocolo;
                // Unlike the ABRASF test, the Ginfes query takes only the protocol and returns a
                // typed situation, which must be ProcessadoComSucesso before the lot is updated.
                var consulta = FactoryConsultaLoteNFSe.NewConsultaLote(emitente, 2, url, certificado, null).ConsultarLote(protocolo);
                Assert.Equal(RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComSucesso, consulta.Situacao);
                FactoryAtualizaLoteNFSe.NewAtualizaLoteNFSe(EnumTipoSistema.Ginfes).RealizaAtualizacaoLote(lote, consulta);
                var nota = lote.ListaDeNotasFiscaisServico.Single();
                Assert.Equal(1, nota.NumeroNota);

                // Two prints in one process: the first must have closed its responses.
                nota.NumeroProtocolo = protocolo;
                // The print works from the note, which now carries the lot's protocol; each round
                // must return a non-empty Arquivo.
                for (var i = 0; i < 2; i++)
                    Assert.NotEmpty(new ImpressaoNFSeGinfes(emitente, 2, servidor.Endereco + "consultarNota/", nota).ImprimirNFse().Arquivo);

                // The cancellation request names the note by number (1) and uses the non-v03
                // Ginfes namespaces; it is passed as plain text.
                var pedido = "<CancelarNfseEnvio xmlns=\"http://www.ginfes.com.br/servico_cancelar_nfse_envio\" xmlns:t=\"http://www.ginfes.com.br/tipos\"><Prestador><t:Cnpj>10426147000100</t:Cnpj>"
                    + "<t:InscricaoMunicipal>12345</t:InscricaoMunicipal></Prestador><NumeroNfse>1</NumeroNfse></CancelarNfseEnvio>";
                Assert.True(FactoryCancelamentoNFSe.NewCancelamentoNFSe(emitente, 2, url, certificado, null, pedido).CancelarNFse().Sucesso);

                // The query by number sees the cancellation, and a number never issued gives the service's message.
                var porNumero = new ConsultaNotaPorNumeroNFSeGinfes(emitente, 2, url, certificado, null);
                Assert.True(porNumero.ConsultarNFsePorNumero(1).NotaCancelada);
                var inexistente = porNumero.ConsultarNFsePorNumero(999);
                // Both conditions go into one assertion so that a failure shows the service's
                // message.
                Assert.True(inexistente.Erro && inexistente.MensagemRetorno.StartsWith("E78"), inexistente.MensagemRetorno);
            }
            finally
            {
                servidor.Parar();
            }
        }

        // A lot of RPS 1 and 2, updated with the replies for RPS 2 (note 11) and RPS 1 (note 10), in that order;
        // gives the note numbers in RPS order.
        private static IEnumerable<int> NumerosAposAtualizar(IAtualizaLoteNFSe atualiza, Func<int, int, string> xmlNota)
        {
            // Neither note has a note number yet; only the RPS number links it to a reply.
            var lote = new LoteNFSe();
            lote.IncluirNotaFiscalServico(new NotaFiscalServico { NumeroRps = 1 });
            lote.IncluirNotaFiscalServico(new NotaFiscalServico { NumeroRps = 2 });
            var consulta = new RetornoConsultaLoteNFSe();
            // The replies arrive in reverse order: matching by position would give RPS 1 note 11
            // and RPS 2 note 10, that is [11, 10], instead of the expected [10, 11].
            consulta.XmlNotas.Add(xmlNota(2, 11));
            consulta.XmlNotas.Add(xmlNota(1, 10));
            atualiza.RealizaAtualizacaoLote(lote, consulta);
            // Sorting by RPS makes the result independent of the order in which the lot stores its
            // notes.
            return lote.ListaDeNotasFiscaisServico.OrderBy(n => n.NumeroRps).Select(n => n.NumeroNota);
        }

        // Each returned note goes onto the note of the batch with its RPS number, whatever the order of the reply.
        [Fact]
        public void Ginfes_atualizacao_do_lote_casa_cada_nota_pelo_rps()
        {
            // Ginfes v03 CompNfse: Numero is the note number, CodigoVerificacao is C plus that
            // number, and IdentificacaoRps carries the RPS number with series A.
            Func<int, int, string> comp = (rps, numero) => "<CompNfse xmlns=\"http://www.ginfes.com.br/tipos_v03.xsd\"><Nfse><InfNfse><Numero>" + numero + "</Numero><CodigoVerificacao>C" + numero
                + "</CodigoVerificacao><IdentificacaoRps><Numero>" + rps + "</Numero><Serie>A</Serie><Tipo>1</Tipo></IdentificacaoRps></InfNfse></Nfse></CompNfse>";
            Assert.Equal(new[] { 10, 11 }, NumerosAposAtualizar(new AtualizaLoteNFSeGinfes(), comp));
        }

        [Fact]
        public void Betha_atualizacao_do_lote_casa_cada_nota_pelo_rps()
        {
            // In the Betha reply the RPS sits deeper, under
            // DeclaracaoPrestacaoServico/InfDeclaracaoPrestacaoServico/Rps.
            Func<int, int, string> nfse = (rps, numero) => "<Nfse xmlns=\"http://www.betha.com.br/e-nota-contribuinte-ws\"><InfNfse><Numero>" + numero + "</Numero><CodigoVerificacao>C" + numero
                + "</CodigoVerificacao><DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>" + rps + "</Numero><Serie>A</Serie><Tipo>1</Tipo></IdentificacaoRps>"
                + "</Rps></InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse>";
            Assert.Equal(new[] { 10, 11 }, NumerosAposAtualizar(new Aplicacao.NFSe.Betha.AtualizaLoteNFSeBetha(), nfse));
        }

        // Publica: each returned note goes onto the note of the batch with its RPS number, not all onto the first.
        [Fact]
        public void Publica_atualizacao_do_lote_casa_cada_nota_pelo_rps()
        {
            // Numero is 2026 followed by the note number, e.g. 202610, yet the expected note
            // number is 10, so the Publica updater does not store Numero as it stands; the series
            // is 5000.
            Func<int, int, string> comp = (rps, numero) => "<CompNfse xmlns=\"http://www.publica.inf.br\"><Nfse><InfNfse><Numero>2026" + numero + "</Numero><CodigoVerificacao>C" + numero
                + "</CodigoVerificacao><IdentificacaoRps><Numero>" + rps + "</Numero><Serie>5000</Serie><Tipo>1</Tipo></IdentificacaoRps></InfNfse></Nfse></CompNfse>";
            Assert.Equal(new[] { 10, 11 }, NumerosAposAtualizar(FactoryAtualizaLoteNFSe.NewAtualizaLoteNFSe(EnumTipoSistema.Publica), comp));
        }

        // IssIntegra: each returned note goes onto the note of the batch with its RPS number, not all onto the first.
        [Fact]
        public void IssIntegra_atualizacao_do_lote_casa_cada_nota_pelo_rps()
        {
            // Same layout as Publica but with the urn:IssIntel namespace, and again 202610 must
            // become 10.
            Func<int, int, string> comp = (rps, numero) => "<CompNfse xmlns=\"urn:IssIntel\"><Nfse><InfNfse><Numero>2026" + numero + "</Numero><CodigoVerificacao>C" + numero
                + "</CodigoVerificacao><IdentificacaoRps><Numero>" + rps + "</Numero><Serie>A</Serie><Tipo>1</Tipo></IdentificacaoRps></InfNfse></Nfse></CompNfse>";
            var atualiza = FactoryAtualizaLoteNFSe.NewAtualizaLoteNFSe(EnumTipoSistema.IssIntegra);
            ((IAtualizaLoteNFSeIssIntegra)atualiza).SetarTipoAmbiente(1);
            Assert.Equal(new[] { 10, 11 }, NumerosAposAtualizar(atualiza, comp));
        }

        // The service hands DSF the whole unified XML; the lot goes out by enviar, the single note by the same call for GerarNotaFiscal.
        [Theory]
        [InlineData(TipoProcessamento.Assincrono)]
        [InlineData(TipoProcessamento.NotaEspecifica)]
        public void Dsf_xml_padrao_vira_lote_assinado_e_e_recebido(TipoProcessamento tipo)
        {
            var servidor = new ServidorDsf(18183);
            servidor.Iniciar();
            try
            {
                var certificado = T.CertificadoDeTeste();
                // The processing type picks both the transform of T.Unificado and the send call
                // below.
                var processador = T.Processador(EnumTipoSistema.DSF, tipo, VersaoSchemaNfse.V201, certificado);
                var lote = processador.ObterLote(tipo == TipoProcessamento.NotaEspecifica
                    ? processador.TransformarXmlGerarNFSePadraoEmXmlEspecifico(T.Unificado)
                    : processador.TransformarXmlLotePadraoEmXmlEspecifico(T.Unificado));

                // The DSF sender gets 1 where the other tests pass 2, and its path ends in
                // WsNFe2/LoteRps.
                var envio = FactoryEnvioLoteNFSe.NewEnvioLote(EnumTipoSistema.DSF, 1, servidor.Endereco + "WsNFe2/LoteRps", certificado, null);
                var retorno = tipo == TipoProcessamento.NotaEspecifica ? envio.TransmitirGerarNota(lote) : envio.TransmitirEnviarLote(tipo, lote);

                Assert.False(retorno.Erro, retorno.MensagemRetorno);
                // Both the lot and the single note must come back with a protocol.
                Assert.False(string.IsNullOrEmpty(retorno.Protocolo));
            }
            finally
            {
                servidor.Parar();
            }
        }

        // Sao Jose dos Campos (Jose) answers the RPS query with the typed ABRASF 1 reply of its own WSDL.
        class ServidorJose : ServidorSoap
        {
            public ServidorJose(int porta) : base(porta) { }
            /// <summary>
            /// Returning null makes ServidorSoap put the reply's XML itself inside the response
            /// element, not as escaped text, so the client reads the typed reply.
            /// </summary>
            protected override XName ElementoRetorno(string operacao, XNamespace nsOperacao) { return null; }
            /// <summary>
            /// The operation and its arguments are ignored: every call returns note 7 in the ABRASF
            /// 1 namespace, wrapped in a tempuri.org element.
            /// </summary>
            protected override string Operar(string operacao, IList<string> argumentos)
            {
                return "<ConsultarNfseRpsResposta xmlns=\"http://tempuri.org/\"><CompNfse xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">"
                    + "<Nfse><InfNfse><Numero>7</Numero></InfNfse></Nfse></CompNfse></ConsultarNfseRpsResposta>";
            }
        }

        /// <summary>
        /// The same reply must be read with environment 1 and with environment 2.
        /// </summary>
        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void Jose_consulta_por_rps_devolve_a_nota(int ambiente)
        {
            var servidor = new ServidorJose(18186);
            servidor.Iniciar();
            try
            {
                // RPS 15 series A is asked for; the server answers note 7 whatever is asked.
                var retorno = new ConsultaNotaRpsNFSeAbrasf(Emitente(EnumTipoSistema.Jose, VersaoSchemaNfse.V201), ambiente, servidor.Endereco + "nfse.asmx", T.CertificadoDeTeste(), null).ConsultarNFseRps(15, "A");
                Assert.False(retorno.Erro, retorno.MensagemRetorno);
                Assert.Contains("<Numero>7</Numero>", retorno.XmlNotas);
            }
            finally
            {
                servidor.Parar();
            }
        }

        // SilTecnologia answers each call with the reply the test sets (nfd cancel: schemas 1.00, 2.02, 2.04; national send).
        class ServidorSilTecnologia : ServidorSoap
        {
            /// <summary>
            /// Set by the test before Iniciar; every operation returns it unchanged.
            /// </summary>
            public string Resposta;
            public ServidorSilTecnologia(int porta) : base(porta) { }
            /// <summary>
            /// An unqualified return element, so the reply travels as escaped text inside it.
            /// </summary>
            protected override XName ElementoRetorno(string operacao, XNamespace nsOperacao) { return "return"; }
            protected override string Operar(string operacao, IList<string> argumentos) { return Resposta; }
        }

        // The nfd cancel reply is read like the nfdSaida one: nfdok is a cancelled note, nfderro carries the error code.
        [Theory]
        [InlineData("<retorno><nfdok numeronfd=\"1\"/></retorno>", true, "Cancelada")]
        [InlineData("<retorno><nfderro numeronfd=\"1\" codigoerro=\"E10\"/></retorno>", false, "E10")]
        public void SilTecnologia_cancelamento_nfd_le_a_resposta(string resposta, bool sucesso, string mensagem)
        {
            var servidor = new ServidorSilTecnologia(18187) { Resposta = resposta };
            servidor.Iniciar();
            try
            {
                // Built directly, not through a factory, with the SilTecnologia emitter in schema
                // Abrasf202.
                var cancelamento = new CancelamentoNFSeSilTecnologia(Emitente(EnumTipoSistema.SilTecnologia, VersaoSchemaNfse.Abrasf202), 2, servidor.Endereco + "WSEntrada", T.CertificadoDeTeste(), null, "1");
                // The user data must be set before CancelarNFse; Certificado here is the model
                // class, created empty.
                cancelamento.SetarDadosUsuario("55555555555", "1234", "3201308", new Certificado());
                // Converts the unified cancellation XML for note 1 into the request that
                // CancelarNFse sends.
                cancelamento.ConverteXmlCancelaNFSePadrao("<NOTA_FISCAL Id=\"n1\"><NumeroNota>1</NumeroNota></NOTA_FISCAL>");
                var retorno = cancelamento.CancelarNFse();
                Assert.Equal(sucesso, retorno.Sucesso);
                // The null guard keeps a missing message from reaching Contains; with nfdok the
                // message must contain Cancelada, with nfderro the error code E10.
                Assert.Contains(mensagem, retorno.MensagemRetorno ?? "");
            }
            finally
            {
                servidor.Parar();
            }
        }

        // The national send is a success only with PROCESSADO_COM_SUCESSO; any other status is an error with a message.
        [Theory]
        [InlineData("PROCESSADO_COM_SUCESSO", false)]
        [InlineData("EM_PROCESSAMENTO", true)]
        public void SilTecnologia_envio_nacional_so_aceita_processado_com_sucesso(string status, bool erro)
        {
            // The reply carries the status under test and a 50-digit access key.
            var servidor = new ServidorSilTecnologia(18188) { Resposta = "<retorno><Status>" + status + "</Status><chaveAcesso>32000000000000000000000000000000000000000000000001</chaveAcesso></retorno>" };
            servidor.Iniciar();
            try
            {
                var envio = new EnvioLoteSilTecnologia(2, servidor.Endereco + "nacional", T.CertificadoDeTeste(), null, EnumTipoSistema.SilTecnologia);
                // The emitter's schema is NFseNacional200, the national layout that this test
                // sends.
                envio.SetarDadosAcesso(null, null, 3201308, Emitente(EnumTipoSistema.SilTecnologia, VersaoSchemaNfse.NFseNacional200), new Certificado());
                var lote = new LoteNFSe();
                // The lot is given a ready XML, a bare DPS element, so no processor is needed.
                lote.SetXmlLoteGerado("<DPS/>");
                var retorno = envio.TransmitirGerarNota(lote);
                Assert.Equal(erro, retorno.Erro);
                // Message and receipt are joined, so the status may appear in either.
                Assert.Contains(status, retorno.MensagemRetorno + retorno.XmlReciboProtocolo);
            }
            finally
            {
                servidor.Parar();
            }
        }

        // A deployment behind a proxy: the EddyData send goes to the stored proxy, which answers for the API.
        [Fact]
        public void EddyData_envio_passa_pelo_proxy_configurado()
        {
            // The listener acts as the proxy on 18189; no ServidorHttp runs in this test.
            var proxy = new TcpListener(IPAddress.Loopback, 18189);
            proxy.Start();
            string pedido = null;
            // Serves a single connection: reads the request line, then headers up to the blank
            // line, then the body, before answering.
            var atendimento = Task.Run(() =>
            {
                using (var conexao = proxy.AcceptTcpClient())
                using (var fluxo = conexao.GetStream())
                {
                    var leitor = new StreamReader(fluxo, Encoding.ASCII);
                    // Through a proxy the request line holds the absolute URL, which the test
                    // checks after the send.
                    pedido = leitor.ReadLine();
                    int tamanho = 0;
                    for (var linha = leitor.ReadLine(); linha != ""; linha = leitor.ReadLine())
                        if (linha.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) tamanho = int.Parse(linha.Substring(15));
                    // The body is read and dropped so the whole request is consumed before the
                    // reply is written.
                    leitor.ReadBlock(new char[tamanho], 0, tamanho);
                    // The test expects note number 42 to be taken from the message text of this
                    // JSON.
                    var corpo = "{\"success\": true, \"message\": \"Numero: 42 : Cod.Verificacao: ABC123\"}";
                    // Connection: close and an exact Content-Length let the client finish reading
                    // the reply without waiting for more.
                    var resposta = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: " + corpo.Length + "\r\nConnection: close\r\n\r\n" + corpo);
                    fluxo.Write(resposta, 0, resposta.Length);
                }
            });
            try
            {
                // This overload of T.Processador takes no certificate, and the send below passes
                // null for one.
                var processador = T.Processador(EnumTipoSistema.EddyData, TipoProcessamento.Normal, VersaoSchemaNfse.V201);
                // Adds a street number and a municipality code inside the provider address of the
                // unified XML before the transform.
                var unificado = T.Unificado.Replace("<Ixvinia_EnderecoPrestador>", "<Ixvinia_EnderecoPrestador><Ixvinia_Numero>1</Ixvinia_Numero><Ixvinia_CodMunicipio>3550308</Ixvinia_CodMunicipio>");
                // Only the EnviarLoteRpsEnvio element in T.Host's namespace is taken from the
                // unified document and transformed into the EddyData lot.
                var lote = processador.ObterLote(processador.TransformarXmlLotePadraoEmXmlEspecifico(XDocument.Parse(unificado).Root.Element(XName.Get("EnviarLoteRpsEnvio", T.Host)).ToString()));
                // Points the client at the listener above, with the port given explicitly.
                var configProxy = new ConfiguracaoProxy { UsaProxy = true, UsaPorta = true, Endereco = "127.0.0.1", PortaProxy = 18189 };
                // The .invalid host is a reserved name that never resolves, so the send can
                // succeed only by going through the proxy.
                var retorno = new EnvioLoteEddyData(2, "http://eddydata.invalid/api/nfse", null, configProxy, EnumTipoSistema.EddyData).TransmitirEnviarLote(TipoProcessamento.Normal, lote);
                Assert.False(retorno.Erro, retorno.MensagemRetorno);
                Assert.StartsWith("POST http://eddydata.invalid/api/nfse", pedido);
                Assert.Equal(42, lote.ListaDeNotasFiscaisServico.Single().NumeroNota);
            }
            finally
            {
                proxy.Stop();
            }
        }

        [Fact]
        public void Sao_Paulo_gera_a_nota_do_rps()
        {
            var servidor = new ServidorSaoPaulo(18184);
            servidor.Iniciar();
            try
            {
                var certificado = T.CertificadoDeTeste();
                var emitente = Emitente(EnumTipoSistema.SaoPaulo, VersaoSchemaNfse.V201);
                // Cabecalho and RPS reset the namespace to empty (xmlns=""); the RPS is number 15,
                // series A.
                var pedido =
                    "<PedidoEnvioRPS xmlns=\"http://www.prefeitura.sp.gov.br/nfe\"><Cabecalho xmlns=\"\" Versao=\"1\"><CPFCNPJRemetente><CNPJ>10426147000100</CNPJ></CPFCNPJRemetente></Cabecalho>"
                    + "<RPS xmlns=\"\"><Assinatura></Assinatura><ChaveRPS><InscricaoPrestador>12345678</InscricaoPrestador><SerieRPS>A</SerieRPS><NumeroRPS>15</NumeroRPS></ChaveRPS><TipoRPS>RPS</TipoRPS>"
                    + "<DataEmissao>2026-12-14</DataEmissao><StatusRPS>N</StatusRPS><TributacaoRPS>T</TributacaoRPS><ValorServicos>100.00</ValorServicos><ValorDeducoes>0.00</ValorDeducoes><CodigoServico>02660</CodigoServico>"
                    + "<AliquotaServicos>0.02</AliquotaServicos><ISSRetido>false</ISSRetido><CPFCNPJTomador><CNPJ>11222333000181</CNPJ></CPFCNPJTomador><Discriminacao>Suporte tecnico</Discriminacao></RPS></PedidoEnvioRPS>";
                var lote = T.Processador(EnumTipoSistema.SaoPaulo, TipoProcessamento.NotaEspecifica, VersaoSchemaNfse.V201, certificado).ObterLote(pedido);

                var envio = FactoryEnvioLoteNFSe.NewEnvioLote(EnumTipoSistema.SaoPaulo, 1, servidor.Endereco + "ws/lotenfe.asmx", certificado, null);
                ((IEnvioSaoPaulo)envio).SetarDados(emitente, TipoProcessamento.NotaEspecifica);
                var retorno = envio.TransmitirGerarNota(lote);

                Assert.False(retorno.Erro, retorno.MensagemRetorno);
                // The note issued from RPS 15 is number 1.
                Assert.Equal(1, lote.ListaDeNotasFiscaisServico.Single().NumeroNota);

                // The batch (schema other than 3.01) goes out in production too.
                var loteRps = T.Processador(EnumTipoSistema.SaoPaulo, TipoProcessamento.Assincrono, VersaoSchemaNfse.V201, certificado).ObterLote(pedido.Replace("PedidoEnvioRPS", "PedidoEnvioLoteRPS")
                    .Replace("</CPFCNPJRemetente>", "</CPFCNPJRemetente><QtdRPS>1</QtdRPS>").Replace("<NumeroRPS>15<", "<NumeroRPS>16<"));
                // The same sender, still set to NotaEspecifica, now sends the lot with Assincrono.
                var retornoLote = envio.TransmitirEnviarLote(TipoProcessamento.Assincrono, loteRps);
                Assert.False(retornoLote.Erro, retornoLote.MensagemRetorno);

                // Schema 3.01, synchronous, one sender: the RPS again is refused, with its own errors and no key of the first reply.
                var rtc = FactoryEnvioLoteNFSe.NewEnvioLote(EnumTipoSistema.SaoPaulo, 1, servidor.Endereco + "ws/lotenfe.asmx", certificado, null);
                ((IEnvioSaoPaulo)rtc).SetarDados(Emitente(EnumTipoSistema.SaoPaulo, VersaoSchemaNfse.v3_01), TipoProcessamento.NotasSincrono);
                // RPS 17, not yet sent, so the first synchronous send is accepted.
                var loteRtc = T.Processador(EnumTipoSistema.SaoPaulo, TipoProcessamento.NotaEspecifica, VersaoSchemaNfse.V201, certificado).ObterLote(pedido.Replace("<NumeroRPS>15<", "<NumeroRPS>17<"));
                Assert.False(string.IsNullOrEmpty(rtc.TransmitirEnviarLote(TipoProcessamento.NotasSincrono, loteRtc).Protocolo));
                var recusa = rtc.TransmitirEnviarLote(TipoProcessamento.NotasSincrono, loteRtc);
                // Protocolo must be exactly "", not the first reply's key, and the message must
                // carry code 1107.
                Assert.True(recusa.Erro && recusa.Protocolo == "" && recusa.MensagemRetorno.Contains("1107"), recusa.Protocolo + " " + recusa.MensagemRetorno);

                // Schema 2.02: an RPS never sent is a failed query.
                var consulta = FactoryConsultaNotaRpsNFSe.NewConsultaNotaRpsNFSe(Emitente(EnumTipoSistema.SaoPaulo, VersaoSchemaNfse.V202), 1, servidor.Endereco + "ws/lotenfe.asmx", certificado, null).ConsultarNFseRps(99, "A");
                Assert.True(consulta.Erro, consulta.MensagemRetorno);
            }
            finally
            {
                servidor.Parar();
            }
        }

        // Schema 3.01, the batch in production (asynchronous): an accepted lot gives its protocol, which the lot query needs;
        // a failed header without Erro entries is a failure.
        [Fact]
        public void Sao_Paulo_lote_assincrono_le_o_protocolo_e_a_falha_do_cabecalho()
        {
            // Builds the typed asynchronous reply by deserializing XML with the given Cabecalho
            // content, so the reading is tested without a server.
            Func<string, Aplicacao.NFSe.WSSaoPauloRTCAsync.EnvioLoteRPSResponseAsyncRetornoXML> retorno = cabecalho => (Aplicacao.NFSe.WSSaoPauloRTCAsync.EnvioLoteRPSResponseAsyncRetornoXML)
                new System.Xml.Serialization.XmlSerializer(typeof(Aplicacao.NFSe.WSSaoPauloRTCAsync.EnvioLoteRPSResponseAsyncRetornoXML)).Deserialize(new System.IO.StringReader(
                    "<EnvioLoteRPSResponseAsyncRetornoXML xmlns=\"http://www.prefeitura.sp.gov.br/nfe\"><Cabecalho xmlns=\"\">" + cabecalho + "</Cabecalho></EnvioLoteRPSResponseAsyncRetornoXML>"));
            // No server runs for this test; only ObterRetornoEnvioLote is called, with a null
            // certificate and null proxy settings.
            var envio = new Aplicacao.NFSe.NFSeSaoPaulo.EnvioLoteNFSeSaoPaulo(1, "http://127.0.0.1:18184/ws/lotenfe.asmx", null, null, EnumTipoSistema.SaoPaulo);

            // Sucesso true with InformacoesLote/NumeroProtocolo gives no error and that protocol,
            // 2026000001.
            var aceito = envio.ObterRetornoEnvioLote(retorno("<Sucesso>true</Sucesso><InformacoesLote><NumeroProtocolo>2026000001</NumeroProtocolo></InformacoesLote>"));
            Assert.False(aceito.Erro, aceito.MensagemRetorno);
            Assert.Equal("2026000001", aceito.Protocolo);
            // Sucesso false with no Erro entries still counts as an error.
            Assert.True(envio.ObterRetornoEnvioLote(retorno("<Sucesso>false</Sucesso>")).Erro);
        }
    }
}
