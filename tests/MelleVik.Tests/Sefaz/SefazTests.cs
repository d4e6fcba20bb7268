/*
 * Drives each MelleVik.Aplicacao.Sefaz client against the server from SefazFixture. Assinar signs
 * each note with the test certificate and then builds the batch XML from the signed notes.
 * Autorizar sends that batch synchronously and applies the answer to the note through
 * AtualizaLote. Later steps such as cancelling, correcting or downloading start from the
 * authorised note it returns. AssinaturaValida verifies XML-DSig signatures independently of the
 * signing code. XDocumentValor reads one value out of an answer by a namespace-bound path. The
 * server keeps state across calls, which some tests rely on: repeated events and overlapping
 * ranges get a different status on the second call.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using MelleVik.Aplicacao.Sefaz;
using MelleVik.Aplicacao.Sefaz.ValidadorSchema;
using MelleVik.Modelo.Entidades;
using Xunit;

namespace MelleVik.Tests.Sefaz
{
    /// <summary>The MelleVik.Aplicacao.Sefaz clients against the SEFAZ stand-in: each job sends what the Host sends and reads the answer.</summary>
    public class SefazTests : IClassFixture<SefazFixture>
    {
        private const string Nfe = "http://www.portalfiscal.inf.br/nfe";
        private readonly SefazFixture f;

        public SefazTests(SefazFixture fixture)
        {
            f = fixture;
        }

        private Lote Assinar(TipoModeloNF modelo, params NotaFiscal[] notas)
        {
            // NovoLote sets both sides of the batch-to-note link before signing.
            var lote = f.NovoLote(notas);
            foreach (var nota in notas)
                new AssinadorArquivoXml(f.Certificado, nota).AssinarXml();
            lote.SetXmlLoteGerado(Util.ObterXMLLote(lote, modelo));
            return lote;
        }

        /// <summary>Synchronous send (indSinc 1): the protocol comes in the answer itself.</summary>
        private NotaFiscal Autorizar(NotaFiscal nota)
        {
            var lote = Assinar(TipoModeloNF.NFCe, nota);
            // A synchronous send returns the protocol in the same answer, so no receipt query
            // follows it.
            var recepcao = new RecepcaoLote(lote, f.Certificado, null);
            recepcao.EnviarLote();
            Assert.Equal(StatusLote.Autorizado, recepcao.ObterStatusLote());
            // The send answer is applied to the batch's notes, which sets StatusNota and the
            // protocol data the later steps need.
            AtualizaLote.RealizaAtualizacaoLote(lote, recepcao.RetornoEnvioLote.XmlRetornoServico);
            Assert.Equal(StatusNota.Autorizada, nota.StatusNota);
            return nota;
        }

        private static bool AssinaturaValida(XmlElement pai)
        {
            // The element is copied into a fresh document with whitespace preserved, so
            // canonicalization sees the same bytes that were signed. The parameterless
            // CheckSignature uses the key from the signature's own KeyInfo. Only the first
            // Signature element found is checked.
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.AppendChild(doc.ImportNode(pai, true));
            var signedXml = new SignedXml(doc);
            signedXml.LoadXml((XmlElement)doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
            return signedXml.CheckSignature();
        }

        [Fact]
        public void AssinaLoteQueSignedXmlVerificaEValidaNoSchema()
        {
            var lote = Assinar(TipoModeloNF.NFe, f.NovaNota(1), f.NovaNota(2));

            var enviNFe = new XmlDocument { PreserveWhitespace = true };
            enviNFe.LoadXml(lote.XmlLoteGerado);
            var nfes = enviNFe.GetElementsByTagName("NFe", Nfe).Cast<XmlElement>().ToList();
            Assert.Equal(2, nfes.Count);
            Assert.All(nfes, nfe => Assert.True(AssinaturaValida(nfe)));
            // An empty string from ValidaSchemaXml means every note in the batch passed the
            // schema.
            Assert.Equal(string.Empty, new ValidacaoLote(lote).ValidaSchemaXml());

            // Changing nNF after signing must change the digest, so verifying the signature fails.
            nfes[0].GetElementsByTagName("nNF", Nfe)[0].InnerText = "3";
            Assert.False(AssinaturaValida(nfes[0]));
        }

        [Fact]
        public void QRCodeDaNFCeNormalEOffline()
        {
            const string chave = "35261211222333000181650010000000011123456780";
            // The first form returns three values: the hash, the parameter string (key|2|2|1) and
            // the full link. The link is the second URL plus "?p=", the parameters, "|" and the
            // hash.
            var dados = new QRCode(chave, f.Emitente, "http://q/chave").ObterLinkConsulta("http://q/qrcode", "SP", TipoAmbiente.Homologacao);
            Assert.Equal(new[] { "6DA526B47C6AE6794B12150073CEC81C2E994761", chave + "|2|2|1", "http://q/qrcode?p=" + chave + "|2|2|1|6DA526B47C6AE6794B12150073CEC81C2E994761" }, dados);

            // tpEmis 9 selects the offline form, whose QR parameters also carry the day of
            // emission and the note total.
            var nota = f.NovaNota(801, modelo: "65", tpEmis: 9);
            var lote = Assinar(TipoModeloNF.NFCe, nota);
            var qrCode = new QRCode(f.Emitente, nota.NotaXml, "http://q/chave");
            Assert.True(qrCode.CalcularLink());
            qrCode.GerarLinkConsulta("http://q/qrcode", "SP", TipoAmbiente.Homologacao);
            qrCode.AddLinkQRCode();
            // The QR code goes into a copy of the XML, so NotaXml is replaced before validating
            // and verifying.
            nota.NotaXml = qrCode.ArquivoXML;

            // The day comes from dhEmi, written with DateTime.Now when the note was built. 100.00
            // is the vNF from NovaNota.
            Assert.Contains("<qrCode><![CDATA[http://q/qrcode?p=" + nota.ChaveAcesso + "|2|2|" + DateTime.Now.ToString("dd") + "|100.00|", nota.NotaXml);
            Assert.Equal(string.Empty, new ValidacaoLote(lote).ValidaSchemaXml());
            var nfe = new XmlDocument { PreserveWhitespace = true };
            nfe.LoadXml(nota.NotaXml);
            // Checks that the signature over the note still verifies once the qrCode element has
            // been added.
            Assert.True(AssinaturaValida(nfe.DocumentElement));
        }

        [Fact]
        public void NotaForaDoSchemaFicaRejeitada()
        {
            var nota = f.NovaNota(3);
            var lote = Assinar(TipoModeloNF.NFe, nota);
            // The model is changed after signing and batching. ValidaSchemaXml reads the note's
            // current XML, so it sees the changed value.
            nota.NotaXml = nota.NotaXml.Replace("<mod>55</mod>", "<mod>57</mod>");

            // Schema validation reports the note number and also marks the note Rejeitada as a
            // side effect.
            Assert.Contains("Nota n°: 3", new ValidacaoLote(lote).ValidaSchemaXml());
            Assert.Equal(StatusNota.Rejeitada, nota.StatusNota);
        }

        [Fact]
        public void EnviaLoteEConsultaReciboComAutorizadaRejeitadaEDenegada()
        {
            // Three notes, each meant for a different outcome: one valid, one with a broken check
            // digit, and one addressed to the irregular CNPJ.
            var notas = new[] { f.NovaNota(101), f.NovaNota(102, digitoErrado: true), f.NovaNota(103, SefazFixture.CnpjIrregular) };
            var lote = Assinar(TipoModeloNF.NFe, notas);

            var recepcao = new RecepcaoLote(lote, f.Certificado, null);
            recepcao.EnviarLote();
            // The batch is sent asynchronously, so a successful send only means the batch was
            // received. The notes' results come from the receipt query below.
            Assert.Equal(StatusLote.EnviadoSucesso, recepcao.ObterStatusLote());

            var nRec = long.Parse(recepcao.RetornoEnvioLote.NRec);
            var consulta = "<consReciNFe xmlns=\"" + Nfe + "\" versao=\"4.00\"><tpAmb>2</tpAmb><nRec>" + nRec + "</nRec></consReciNFe>";
            var retorno = new RetRecepcaoLote(nRec, TipoAmbiente.Homologacao, f.Emitente, f.Certificado, f.Url, null, consulta).ConsultaResultadoProcessamento();
            // Here Autorizado describes the processed batch as a whole, even though only one of
            // its notes is authorised.
            Assert.Equal(StatusLote.Autorizado, retorno.StatusLoteRetorno);

            AtualizaLote.RealizaAtualizacaoLote(lote, retorno.XmlRetorno);
            Assert.Equal(StatusNota.Autorizada, notas[0].StatusNota);
            Assert.True(notas[0].NumeroProtocolo > 0);
            Assert.Contains("nfeProc", notas[0].DocDistribuicaoNota);
            Assert.Equal(StatusNota.Rejeitada, notas[1].StatusNota);
            // MensagemNota begins with the status code the server gave that note.
            Assert.StartsWith("253", notas[1].MensagemNota);
            Assert.Equal(StatusNota.Denegada, notas[2].StatusNota);
        }

        [Fact]
        public void ConsultaCancelaEConsultaDeNovo()
        {
            var nota = Autorizar(f.NovaNota(201));
            var consultaXml = new GeradorXml(f.Emitente, 2, nota.ChaveAcesso).GeraXmlConsultaNFe();
            // A lambda, so each call builds a new client and reads the server's current state of
            // the note.
            Func<string> consultar = () => new ConsultaProtocolo(nota.ChaveAcesso, 2, f.Certificado, f.Emitente, f.Url, null, consultaXml, TipoModeloNF.NFe).ConsultarNFe().XmlRetorno;

            AtualizaLote.AtualizaNota(nota, consultar());
            Assert.Equal(StatusNota.Autorizada, nota.StatusNota);

            Func<RetornoCancelamento> cancelar = () =>
            {
                // The event Id is "ID", the type 110111, the key and sequence 01. Both calls
                // produce the same Id, so the second call repeats an event that is already
                // registered.
                var xml = new GeradorXml("ID110111" + nota.ChaveAcesso + "01", "7", nota.ChaveAcesso, 2, SefazFixture.CnpjEmitente, nota.NumeroProtocolo.ToString(), "Cancelamento por erro de digitacao", TimeSpan.Zero, f.Certificado).GeraXmlCancelamento();
                return new CancelamentoNFe(nota.ChaveAcesso, "7", nota.NumeroProtocolo.ToString(), "Cancelamento por erro de digitacao", 2, f.Certificado, f.Emitente, f.Url, TimeSpan.Zero, null, xml).CancelarNFe();
            };
            // The first cancellation gets 135. The identical second request gets 573, which shows
            // the server remembers the first one.
            Assert.Equal(135, cancelar().Cstat);
            Assert.Equal(573, cancelar().Cstat);

            AtualizaLote.AtualizaNota(nota, consultar());
            Assert.Equal(StatusNota.Cancelada, nota.StatusNota);
            Assert.Contains("110111", nota.DocCancelamentoNota);
        }

        [Fact]
        public void CartaCorrecaoGuardaOEventoEnviado()
        {
            var nota = Autorizar(f.NovaNota(301));
            // The correction text contains an ampersand, which must come out escaped, or LoadXml
            // on the stored request would fail.
            var xml = new GeradorXml("ID110110" + nota.ChaveAcesso + "01", "8", nota.ChaveAcesso, 2, SefazFixture.CnpjEmitente, TimeSpan.Zero, f.Certificado, "Entrega: Rua B & Rua C, 20", 1).GeraXmlCartaCorrecao();

            var retorno = new CartaCorrecaoNFe(nota.ChaveAcesso, "8", "Entrega: Rua B & Rua C, 20", 2, f.Certificado, f.Emitente, f.Url, TimeSpan.Zero, null, 1, xml).RetCartaCorrecaoNFe();

            Assert.Equal(135, retorno.Cstat);
            Assert.True(retorno.NumeroProtocolo > 0);
            var evento = new XmlDocument { PreserveWhitespace = true };
            evento.LoadXml(retorno.XmlSolicitacaoCartaCorrecao);
            // XmlSolicitacaoCartaCorrecao holds the signed event as it was sent, and its signature
            // must still verify on its own.
            Assert.True(AssinaturaValida(evento.DocumentElement));
        }

        [Fact]
        public void InutilizaFaixaERecusaSobreposicao()
        {
            // Two-digit year, used both in the Id and as the year argument.
            var ano = int.Parse(DateTime.Now.ToString("yy"));
            Func<int, int, RetornoInutilizacao> inutilizar = (ini, fim) =>
            {
                // The Id is "ID", UF 35, year, CNPJ, model 55, series 001, then the first and last
                // numbers padded to 9 digits each.
                var id = "ID35" + ano + SefazFixture.CnpjEmitente + "55001" + ini.ToString("000000000") + fim.ToString("000000000");
                var xml = new GeradorXml(id, 2, ano, SefazFixture.CnpjEmitente, "1", ini, fim, "Numeracao pulada por falha do sistema", f.Certificado, f.Emitente, TipoModeloNF.NFe).GeraXmlInutilizacao();
                return new InutilizacaoNFe(f.Emitente, f.Certificado, f.Url, null, xml, TipoModeloNF.NFe).InutilizarNFe();
            };

            Assert.Equal(102, inutilizar(401, 405).Status);
            // The range 405–410 overlaps the range 401–405 already voided at number 405, so the
            // server answers with a different status instead of 102.
            Assert.Equal(256, inutilizar(405, 410).Status);
        }

        [Fact]
        public void StatusServicoECadastro()
        {
            var status = new StatusServico(f.Emitente, TipoAmbiente.Homologacao, f.Certificado, f.Url, null);
            status.VerificarStatusServico();
            Assert.True(status.ServicoEmOperacao());

            Func<string, string, RetConsultaCadastro> consultar = (uf, cnpj) => new CadConsultaCadastro(uf, null, cnpj, null, f.Certificado, f.Url, f.Emitente, null,
                new GeradorXml(uf, f.Emitente, null, cnpj, null).GeraXmlConsultaCadastro()).RealizaConsultaCadastro();
            var retorno = consultar("SP", SefazFixture.CnpjDestinatario);
            // statusConsulta is the status as text, not a number.
            Assert.Equal("111", retorno.statusConsulta);
            Assert.Contains("DESTINATARIO DE TESTE SA", retorno.xmlRetorno);
            Assert.Equal("111", consultar("MG", SefazFixture.CnpjIrregular).statusConsulta);
            // A CNPJ the server doesn't know produces an exception, not a status, and its message
            // contains "nao cadastrado".
            Assert.Contains("nao cadastrado", Assert.ThrowsAny<Exception>(() => consultar("SP", "12345678000195")).Message);
        }

        [Fact]
        public void DistribuicaoEDownloadParaODestinatario()
        {
            var nota = Autorizar(f.NovaNota(501));
            // The request is made as the recipient's CNPJ and asks for the note by its key.
            var dist = new DistribuicaoDFe(f.Certificado, f.Url, null, "<distDFeInt xmlns=\"" + Nfe + "\" versao=\"1.01\"><tpAmb>2</tpAmb><cUFAutor>35</cUFAutor><CNPJ>"
                + SefazFixture.CnpjDestinatario + "</CNPJ><consChNFe><chNFe>" + nota.ChaveAcesso + "</chNFe></consChNFe></distDFeInt>").RetDistribuicaoDFe();
            Assert.Equal("Documento localizado", dist.Mensagem);
            var docZip = XDocumentValor(dist.XmlRetorno, "docZip");
            // docZip is Base64 over gzip. After both are undone, the text must contain the note's
            // key.
            using (var gz = new GZipStream(new MemoryStream(Convert.FromBase64String(docZip)), CompressionMode.Decompress))
                Assert.Contains(nota.ChaveAcesso, new StreamReader(gz, Encoding.UTF8).ReadToEnd());

            var download = new DownloadNFe(f.Certificado, f.Url, null, "<downloadNFe xmlns=\"" + Nfe + "\" versao=\"1.00\"><tpAmb>2</tpAmb><xServ>DOWNLOAD NFE</xServ><CNPJ>"
                + SefazFixture.CnpjDestinatario + "</CNPJ><chNFe>" + nota.ChaveAcesso + "</chNFe></downloadNFe>").RetDownloadNFe();
            // XDocumentValor turns "retNFe/cStat" into "//n:retNFe/n:cStat".
            Assert.Equal("140", XDocumentValor(download.XmlRetorno, "retNFe/cStat"));
        }

        [Fact]
        public void ManifestacaoSoDoDestinatario()
        {
            var nota = Autorizar(f.NovaNota(701));
            Func<string, short> manifestar = cnpj =>
            {
                var id = "ID210210" + nota.ChaveAcesso + "01";
                // Event type 210210 with cOrgao 91. The CNPJ is the only thing that differs
                // between the two calls below.
                var evento = "<evento xmlns=\"" + Nfe + "\" versao=\"1.00\"><infEvento Id=\"" + id + "\"><cOrgao>91</cOrgao><tpAmb>2</tpAmb><CNPJ>" + cnpj + "</CNPJ><chNFe>" + nota.ChaveAcesso
                    + "</chNFe><dhEvento>" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz") + "</dhEvento><tpEvento>210210</tpEvento><nSeqEvento>1</nSeqEvento><verEvento>1.00</verEvento><detEvento versao=\"1.00\"><descEvento>Ciencia da Operacao</descEvento></detEvento></infEvento></evento>";
                // AssinarMensagemXml signs the element referenced by "#" plus the infEvento Id,
                // and the signed event is placed inside envEvento.
                var xml = "<envEvento xmlns=\"" + Nfe + "\" versao=\"1.00\"><idLote>11</idLote>" + new AssinadorArquivoXml(f.Certificado, evento).AssinarMensagemXml("#" + id) + "</envEvento>";
                return new ManifestacaoDestinatario(f.Certificado, f.Emitente, f.Url, null, xml).RetManifestacaoDestinatario().Cstat;
            };

            // The same event gets 574 when made by the emitter and 135 when made by the recipient.
            Assert.Equal(574, manifestar(SefazFixture.CnpjEmitente));
            Assert.Equal(135, manifestar(SefazFixture.CnpjDestinatario));
        }

        [Fact]
        public void EpecERegistradoPelaSefaz()
        {
            // tpEmis 4 goes into both the key and the XML. The note is neither signed nor sent;
            // only its key and batch are used.
            var nota = f.NovaNota(601, tpEmis: 4);
            var id = "ID110140" + nota.ChaveAcesso + "01";
            var evento = "<evento xmlns=\"" + Nfe + "\" versao=\"1.00\"><infEvento Id=\"" + id + "\"><cOrgao>91</cOrgao><tpAmb>2</tpAmb><CNPJ>" + SefazFixture.CnpjEmitente + "</CNPJ><chNFe>" + nota.ChaveAcesso
                + "</chNFe><dhEvento>" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz") + "</dhEvento><tpEvento>110140</tpEvento><nSeqEvento>1</nSeqEvento><verEvento>1.00</verEvento><detEvento versao=\"1.00\"><descEvento>EPEC</descEvento></detEvento></infEvento></evento>";
            var xml = "<envEvento xmlns=\"" + Nfe + "\" versao=\"1.00\"><idLote>9</idLote>" + new AssinadorArquivoXml(f.Certificado, evento).AssinarMensagemXml("#" + id) + "</envEvento>";

            // NovoLote links the note to a batch, which RecepcaoEPEC receives along with the
            // signed event.
            var retorno = new RecepcaoEPEC(f.NovoLote(nota), TipoAmbiente.Homologacao, f.Url, f.Certificado, f.Emitente, null, xml).EnviarEPEC();

            Assert.Equal(RecepcaoEPEC.EPECRegistrado, retorno.Cstat);
            Assert.False(string.IsNullOrEmpty(retorno.NumeroRegistroEPEC));
        }

        [Fact]
        public void CTeConsultaEventoEDistribuicao()
        {
            const string Cte = "http://www.portalfiscal.inf.br/cte";
            // A CT-e key the server already holds as authorised, since the status query expects
            // Sucesso without sending anything first.
            const string chave = "35261255666777000181570010000001231000012342";
            var consulta = new CTeConsulta(f.Certificado, f.Emitente, f.Url, null, "<consSitCTe xmlns=\"" + Cte + "\" versao=\"4.00\"><tpAmb>2</tpAmb><xServ>CONSULTAR</xServ><chCTe>" + chave + "</chCTe></consSitCTe>").ConsultarCteEnvio();
            Assert.Equal(StatusConsultaCTe.Sucesso, consulta.Status);

            // CT-e event Ids end with a three-digit sequence (001), where the NF-e events above
            // use two digits (01).
            var id = "ID610110" + chave + "001";
            var evento = "<eventoCTe xmlns=\"" + Cte + "\" versao=\"4.00\"><infEvento Id=\"" + id + "\"><cOrgao>35</cOrgao><tpAmb>2</tpAmb><CNPJ>" + SefazFixture.CnpjEmitente + "</CNPJ><chCTe>" + chave
                + "</chCTe><dhEvento>" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz") + "</dhEvento><tpEvento>610110</tpEvento><nSeqEvento>1</nSeqEvento><detEvento versaoEvento=\"4.00\"><evPrestDesacordo><descEvento>Prestacao do Servico em Desacordo</descEvento><indDesacordoOper>1</indDesacordoOper><xObs>Servico nao prestado</xObs></evPrestDesacordo></detEvento></infEvento></eventoCTe>";
            Func<RetornoEnvioEventoCTe> enviar = () => new CTeEnvioEvento(f.Certificado, f.Emitente, f.Url, null, "35", new AssinadorArquivoXml(f.Certificado, evento).AssinarMensagemXml("#" + id)).EnviaEventoCteV4();
            Assert.Equal(StatusEventoCTe.Sucesso, enviar().Status);
            // Sending the identical event a second time gets ErroGeral, because the first one was
            // registered.
            Assert.Equal(StatusEventoCTe.ErroGeral, enviar().Status);

            var dist = new CTeDistribuicaoDfe(f.Certificado, f.Url, null, "<distDFeInt xmlns=\"" + Cte + "\" versao=\"1.00\"><tpAmb>2</tpAmb><cUFAutor>35</cUFAutor><CNPJ>" + SefazFixture.CnpjEmitente
                + "</CNPJ><distNSU><ultNSU>000000000000000</ultNSU></distNSU></distDFeInt>").ObterDistribuicaoDFe();
            Assert.Equal("Documento localizado", dist.Mensagem);
        }

        [Fact]
        public void GnreLoteEConsultaDoRecibo()
        {
            const string Gnre = "http://www.gnre.pe.gov.br";
            var lote = new XmlDocument();
            lote.LoadXml("<TLote_GNRE xmlns=\"" + Gnre + "\" versao=\"2.00\"><guias><TDadosGNRE versao=\"2.00\"><ufFavorecida>RJ</ufFavorecida><tipoGnre>0</tipoGnre><valorGNRE>150.00</valorGNRE>"
                + "<itensGNRE><item><receita>100099</receita><valor tipo=\"11\">150.00</valor></item></itensGNRE></TDadosGNRE></guias></TLote_GNRE>");
            // The generated SOAP proxies are pointed at the server's gnre path and set to SOAP
            // 1.2. The header declares data version 2.00.
            var envio = new Aplicacao.Sefaz.GnreEnvioLoteHomologacao.GnreLoteRecepcao { Url = f.Servidor.Endereco + "gnre", SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12 };
            envio.gnreCabecMsgValue = new Aplicacao.Sefaz.GnreEnvioLoteHomologacao.gnreCabecMsg { versaoDados = "2.00" };
            var recibo = new XmlDocument();
            // The returned fragment uses the ns1 prefix without declaring it. Wrapping it in an
            // element that declares ns1 lets LoadXml parse it.
            recibo.LoadXml("<r xmlns:ns1=\"" + Gnre + "\">" + envio.processar(lote).InnerXml + "</r>");
            // local-name() matches the element whatever its namespace or prefix.
            Assert.Equal("100", recibo.SelectSingleNode("//*[local-name()='situacaoRecepcao']/*[local-name()='codigo']").InnerText);

            var consulta = new XmlDocument();
            consulta.LoadXml("<TConsLote_GNRE xmlns=\"" + Gnre + "\"><ambiente>2</ambiente><numeroRecibo>" + recibo.SelectSingleNode("//*[local-name()='numero']").InnerText + "</numeroRecibo></TConsLote_GNRE>");
            var resultado = new Aplicacao.Sefaz.GnreConsultaGuiasHomologacao.GnreResultadoLote { Url = f.Servidor.Endereco + "gnre", SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12 }.consultar(consulta);
            // These are checked as raw text, so they depend on the ns1 prefix being present in the
            // returned XML.
            Assert.Contains("<ns1:codigo>402</ns1:codigo>", resultado.InnerXml);
            Assert.Contains("<ns1:situacaoGuia>0</ns1:situacaoGuia>", resultado.InnerXml);

            var barras = resultado.SelectSingleNode("//*[local-name()='codigoBarras']").InnerText;
            var guia = Relatorios.Amostras.Texto(new Danfe.Utils.ProcessadorRelatorioGNRE(new Danfe.Utils.Configuracoes()).ImprimirGNRE("<guias><guia><cCodigoBarra>" + barras + "</cCodigoBarra></guia></guias>"));
            // The printed digitable line opens with the barcode's first 11 digits followed by a
            // space, the same block layout shown by the GNRE report test.
            Assert.Contains("LinhaDigitavel: " + barras.Substring(0, 11) + " ", guia);
        }

        private static string XDocumentValor(string xml, string caminho)
        {
            // SelectSingleNode returns null when the path matches nothing, so a missing value
            // throws here rather than returning an empty string.
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            var ns = new XmlNamespaceManager(doc.NameTable);
            // The single prefix n is bound to the root element's namespace, so every step of the
            // path is assumed to be in that one namespace.
            ns.AddNamespace("n", doc.DocumentElement.NamespaceURI);
            return doc.DocumentElement.SelectSingleNode("//n:" + caminho.Replace("/", "/n:"), ns).InnerText;
        }
    }
}
