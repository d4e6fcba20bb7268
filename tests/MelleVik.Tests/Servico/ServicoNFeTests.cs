/*
 * Runs each NF-e, NFC-e and CT-e operation of IxviniaServicoNFe2 against the SEFAZ server and SMTP
 * sink started by ServicoFixture. Each test uses the emitter that the fixture has just saved, and
 * each call gets a fresh service from f.Servico(). Lote builds a minimal enviNFe with a new number
 * and a computed access key. Autorizada sends that batch and confirms it through the receipt, and
 * Evento wraps an event around a key. Tests that need an authorised note call Autorizada
 * themselves, so they do not depend on the order the tests run in. Replies are checked through
 * Valor or through substring matches on status codes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using MelleVik.Aplicacao.ServicoWCF;
using MelleVik.Tests.Relatorios;
using SefazStub;
using Xunit;

namespace MelleVik.Tests.Servico
{
    /// <summary>Each NF-e, NFC-e and CT-e job through IxviniaServicoNFe2 against the SEFAZ stand-in and the database.</summary>
    public class ServicoNFeTests : IClassFixture<ServicoFixture>
    {
        /// <summary>
        /// XML namespaces for NF-e and CT-e messages built below.
        /// </summary>
        private const string Nfe = "http://www.portalfiscal.inf.br/nfe", Cte = "http://www.portalfiscal.inf.br/cte";
        // authorised by the stand-in at start (stubs/Sefaz/dados/cte.xml), with its taker
        private const string ChaveCTe = "35261255666777000181570010000001231000012342", TomadorCTe = "11222333000181";
        /// <summary>
        /// Static and shared by all tests of the class; seeded from the clock modulo 90,000,000 so
        /// each run starts at a different number, and increased once per Lote call.
        /// </summary>
        private static int numero = (int)(DateTime.Now.Ticks % 90000000);
        private readonly ServicoFixture f;
        /// <summary>
        /// cert is the certificate name, which the fixture also uses as the emitter's company name.
        /// </summary>
        private readonly string cnpj, cert = ServicoFixture.Certificado;

        public ServicoNFeTests(ServicoFixture fixture)
        {
            f = fixture;
            cnpj = f.Cnpj;
        }

        /// <summary>
        /// Returns the text of the first &lt;tag&gt;…&lt;/tag&gt;, with a lazy match and Singleline
        /// so the content may span lines. If the element is missing, or the tag carries attributes,
        /// the result is the empty string.
        /// </summary>
        private static string Valor(string xml, string tag)
        {
            return Regex.Match(xml, "<" + tag + ">(.*?)</" + tag + ">", RegexOptions.Singleline).Groups[1].Value;
        }

        /// <summary>A batch with one NF-e of the test emitter, addressed to itself; indSinc 1 asks for the protocol at once.</summary>
        private string Lote(int indSinc, out string chave, string modelo = "55")
        {
            // The same n serves as idLote, nNF and the number inside the key, so all three stay in
            // step.
            int n = ++numero;
            // Builds 43 digits: 2 for state 35, 4 for yyMM, 14 for the CNPJ, 2 for the model, 3
            // for series 001, 9 for the zero-padded number, 1 for tpEmis and 8 for cNF. For
            // example, n = 42 gives 000000042.
            chave = "35" + DateTime.Now.ToString("yyMM") + cnpj + modelo + "001" + n.ToString("000000000") + "1" + "12345678";
            // Appends the check digit as the 44th character, which Substring(43) later places in
            // cDV.
            chave += BaseSefaz.DigitoChave(chave);
            // The note is addressed to the emitter itself with a total of 100.00; indSinc goes
            // into the batch as given.
            return "<enviNFe xmlns=\"" + Nfe + "\" versao=\"4.00\"><idLote>" + n + "</idLote><indSinc>" + indSinc + "</indSinc><NFe><infNFe Id=\"NFe" + chave + "\" versao=\"4.00\">"
                + "<ide><cUF>35</cUF><cNF>12345678</cNF><natOp>VENDA</natOp><mod>" + modelo + "</mod><serie>1</serie><nNF>" + n + "</nNF><dhEmi>" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz")
                + "</dhEmi><tpEmis>1</tpEmis><cDV>" + chave.Substring(43) + "</cDV><tpAmb>2</tpAmb></ide><emit><CNPJ>" + cnpj + "</CNPJ><xNome>" + cert + "</xNome></emit>"
                + "<dest><CNPJ>" + cnpj + "</CNPJ></dest><total><ICMSTot><vNF>100.00</vNF></ICMSTot></total></infNFe></NFe></enviNFe>";
        }

        /// <summary>
        /// Sends with indSinc 0, then looks up the receipt and asserts StatusNota 1, so a caller
        /// fails here if authorisation does not happen.
        /// </summary>
        private string Autorizada()
        {
            string chave;
            var envio = f.Servico().EnviarLote(cnpj, cert, 2, Lote(0, out chave), false);
            // If the send reply has no NumeroRecibo, Valor returns "" and long.Parse throws.
            Assert.Equal("1", Valor(f.Servico().ConsultarLote(cnpj, cert, 2, long.Parse(Valor(envio, "NumeroRecibo"))), "StatusNota"));
            return chave;
        }

        /// <summary>
        /// The Id is "ID" + tpEvento + key + "01", matching nSeqEvento 1; the tests pass cOrgao 35
        /// for the correction letter and 91 for the manifestation.
        /// </summary>
        private string Evento(string chave, string tpEvento, string cOrgao, string detEvento)
        {
            return "<envEvento xmlns=\"" + Nfe + "\" versao=\"1.00\"><idLote>1</idLote><evento versao=\"1.00\"><infEvento Id=\"ID" + tpEvento + chave + "01\"><cOrgao>" + cOrgao
                + "</cOrgao><tpAmb>2</tpAmb><CNPJ>" + cnpj + "</CNPJ><chNFe>" + chave + "</chNFe><dhEvento>" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz") + "</dhEvento><tpEvento>"
                + tpEvento + "</tpEvento><nSeqEvento>1</nSeqEvento><verEvento>1.00</verEvento><detEvento versao=\"1.00\">" + detEvento + "</detEvento></infEvento></evento></envEvento>";
        }

        [Fact]
        public void EnviaLoteEConsultaPeloRecibo()
        {
            string chave;
            var envio = f.Servico().EnviarLote(cnpj, cert, 2, Lote(0, out chave), false);
            // StatusLote 1 means the batch was accepted; the key is then compared with the one the
            // receipt query reports.
            Assert.Equal("1", Valor(envio, "StatusLote"));

            var consulta = f.Servico().ConsultarLote(cnpj, cert, 2, long.Parse(Valor(envio, "NumeroRecibo")));
            Assert.Equal("Lote processado", Valor(consulta, "MensagemStatus"));
            Assert.Equal(chave, Valor(consulta, "chaveAcesso"));
            Assert.Equal("1", Valor(consulta, "StatusNota"));
        }

        [Fact]
        public void LoteDeEmitenteDesconhecidoVoltaComoNaoEnviado()
        {
            string chave;
            // The CNPJ is not a saved emitter, so the batch comes back with status 2 and a message
            // quoting that CNPJ.
            var envio = f.Servico().EnviarLote("00000000000000", cert, 2, Lote(1, out chave), false);
            Assert.Equal("2", Valor(envio, "StatusLote"));
            Assert.Contains("00000000000000", Valor(envio, "MensagemStatus"));

            // A parser message quoting the broken XML stays text in a reply the client can read.
            var quebrado = f.Servico().EnviarLote(cnpj, cert, 2, "<enviNFe><<NFe/></enviNFe>", false);
            // XElement.Parse throws unless the reply is well-formed XML, even though the error
            // text quotes the malformed input.
            Assert.Equal("2", XElement.Parse(quebrado).Element("StatusLote").Value);
        }

        [Fact]
        public void ConsultaNFePelaChaveECancela()
        {
            var chave = Autorizada();
            var consulta = f.Servico().ConsultarNFe(cnpj, cert, 2, chave);
            Assert.Equal("1", Valor(consulta, "StatusConsulta"));

            // The protocol number needed for cancelling is taken from the preceding query; status
            // 135 is expected.
            var cancelamento = f.Servico().CancelarNFe(cnpj, cert, 2, chave, Valor(consulta, "NumeroProtocolo"), "Cancelamento por erro de digitacao no pedido");
            Assert.Equal("135", Valor(cancelamento, "StatusNota"));
        }

        [Fact]
        public void ConsultaNFeDeEntradaPelaChaveEPeloXml()
        {
            var chave = Autorizada();
            // The same authorised key is queried twice, by key and by a consSitNFe document, and
            // both replies must carry cStat 100.
            Assert.Contains("<cStat>100</cStat>", f.Servico().ConsultarNFeEntrada(cnpj, cert, 2, chave));
            var xml = "<consSitNFe xmlns=\"" + Nfe + "\" versao=\"4.00\"><tpAmb>2</tpAmb><xServ>CONSULTAR</xServ><chNFe>" + chave + "</chNFe></consSitNFe>";
            Assert.Contains("<cStat>100</cStat>", f.Servico().ConsultarNFeEntradaXml(cnpj, cert, 2, xml));
        }

        [Fact]
        public void StatusDoServicoNFeENFCe()
        {
            Assert.Contains("Servico em Operacao", f.Servico().StatusServico(cnpj, cert, 2));
            // The NFC-e status call is made with null XML.
            Assert.Contains("Servico em Operacao", f.Servico().StatusServicoNFCeXml(cnpj, cert, 2, null));
        }

        [Fact]
        public void AvisoDeVencimentoDoCertificadoVaiPeloServidorDaConfiguracaoDeEmail()
        {
            // Calls the e-mail sender directly, with the fixture's emitter and its SMTP settings.
            new EnvioLote(null).EnviarEmail(" Certificado Digital vence em: 01/01/2027", cert, f.Emitente);

            // Single() fails if the sink's folder holds more or fewer than one message, so this
            // must be the only mail reaching the fixture's folder.
            var mensagem = File.ReadAllText(Directory.GetFiles(f.Smtp.Pasta).Single());
            Assert.Contains("Aviso de Vencimento de Certificado Digital", mensagem);
            Assert.Contains("<host@mellevik.example>", mensagem);
        }

        [Fact]
        public void InutilizaFaixaDeNumeros()
        {
            // The year is passed as two digits, 2024 → 24. The range depends on the run: numero %
            // 1000 = 678 gives 900006780 through 900006782.
            var retorno = f.Servico().InutilizarNFe(cnpj, cert, 2, DateTime.Now.Year % 100, "1", 900000000 + numero % 1000 * 10, 900000000 + numero % 1000 * 10 + 2, "Numeracao pulada por falha no sistema");
            Assert.Contains("<cStat>102</cStat>", retorno);
        }

        [Fact]
        public void ConsultaCadastroDoContribuinte()
        {
            // Looks up a different taxpayer CNPJ in SP and expects cStat 111.
            Assert.Contains("<cStat>111</cStat>", f.Servico().ConsultarCadastro(cnpj, cert, 2, "SP", null, "99888777000100", null));
        }

        [Fact]
        public void CartaDeCorrecaoEManifestacaoDoDestinatario()
        {
            var chave = Autorizada();
            // Event 110110 carries the correction text and the fixed condition-of-use text.
            var cce = f.Servico().CartaCorrecaoNFeXml(cnpj, cert, 2, Evento(chave, "110110", "35", "<descEvento>Carta de Correcao</descEvento><xCorrecao>Correcao do endereco do destinatario da nota</xCorrecao>"
                + "<xCondUso>A Carta de Correcao e disciplinada pelo paragrafo 1o-A do art. 7o do Convenio S/N, de 15 de dezembro de 1970 e pode ser utilizada para regularizacao de erro ocorrido na emissao de documento fiscal, desde que o erro nao esteja relacionado com: I - as variaveis que determinam o valor do imposto tais como: base de calculo, aliquota, diferenca de preco, quantidade, valor da operacao ou da prestacao; II - a correcao de dados cadastrais que implique mudanca do remetente ou do destinatario; III - a data de emissao ou de saida.</xCondUso>"));
            Assert.Equal("135", Valor(cce, "StatusNota"));

            // Event 210210 is sent for the same key with cOrgao 91.
            var manifestacao = f.Servico().ManifestacaoDestinatarioXML(cnpj, cert, 2, Evento(chave, "210210", "91", "<descEvento>Ciencia da Operacao</descEvento>"));
            Assert.Equal("135", Valor(manifestacao, "StatusNota"));
        }

        [Fact]
        public void DistribuicaoEDownloadDaNFe()
        {
            var chave = Autorizada();
            // Distribution by key is expected to answer 138, and the download of the same key 140.
            var distribuicao = f.Servico().ConsultarDistribuicaoDFeXML(cnpj, cert, 2, "<distDFeInt xmlns=\"" + Nfe + "\" versao=\"1.01\"><tpAmb>2</tpAmb><cUFAutor>35</cUFAutor><CNPJ>" + cnpj
                + "</CNPJ><consChNFe><chNFe>" + chave + "</chNFe></consChNFe></distDFeInt>");
            Assert.Contains("<cStat>138</cStat>", distribuicao);

            var download = f.Servico().DownloadNFeXML(cnpj, cert, 2, "<downloadNFe xmlns=\"" + Nfe + "\" versao=\"1.00\"><tpAmb>2</tpAmb><xServ>DOWNLOAD NFE</xServ><CNPJ>" + cnpj
                + "</CNPJ><chNFe>" + chave + "</chNFe></downloadNFe>");
            Assert.Contains("<cStat>140</cStat>", download);
        }

        [Fact]
        public void HashDoQrCodeDaNFCe()
        {
            string chave;
            // Only the key is needed, for model 65; the batch is built but never sent.
            Lote(1, out chave, "65");
            // The hash must be exactly 40 uppercase hex characters.
            var retorno = f.Servico().GetQrCodeHash(cnpj, chave, 2, "SENHA_QRCODE_PLACEHOLDER");
            Assert.Matches("^[0-9A-F]{40}$", Valor(retorno, "HashQrCode"));
            Assert.StartsWith("http://127.0.0.1:" + ServicoFixture.PortaSefaz + "/SP/homologacao/qrcode?p=" + chave, Valor(retorno, "LinkConsulta"));
            // The lowercase form of the same password is rejected with a plain message instead of
            // XML, so the comparison is case-sensitive.
            Assert.Equal("Usuário não autorizado!", f.Servico().GetQrCodeHash(cnpj, chave, 2, "senha_qrcode_placeholder"));
        }

        [Fact]
        public void ImprimeDanfeComAConfiguracaoDoEmitente()
        {
            // Printed with the DANFE configuration saved for the fixture's emitter.
            var pdf = f.Servico().ImprimirDanfeXml(cnpj, Amostras.NFe());
            Assert.Contains("PARAFUSO", Amostras.Texto(pdf));
        }

        [Fact]
        public void ImprimeTodasAsNotasDoLoteDeImpressao()
        {
            // The last three groups of each key are checked, which shows both notes of the print
            // batch were rendered.
            const string outraChave = "35241212345678000195550010000012351000012340";
            var texto = Amostras.Texto(f.Servico().ImprimirDanfe(cnpj, "<ImpressaoLote>" + Amostras.NFe() + Amostras.NFe(outraChave) + "</ImpressaoLote>", null));
            Assert.Contains("3410 0001 2345", texto);
            Assert.Contains("3510 0001 2340", texto);
        }

        [Fact]
        public void ConsultaDistribuiEnviaEventoEImprimeCTe()
        {
            // Uses the CT-e key and taker that the SEFAZ server already knows when it starts.
            var consulta = f.Servico().ConsultarCTe(cnpj, cert, 2, "<consSitCTe xmlns=\"" + Cte + "\" versao=\"4.00\"><tpAmb>2</tpAmb><xServ>CONSULTAR</xServ><chCTe>" + ChaveCTe + "</chCTe></consSitCTe>");
            Assert.Contains("<cStat>100</cStat>", consulta);

            var distribuicao = f.Servico().ConsultarDistribuicaoCTe(cnpj, cert, 2, "<distDFeInt xmlns=\"" + Cte + "\" versao=\"1.00\"><tpAmb>2</tpAmb><cUFAutor>35</cUFAutor><CNPJ>" + TomadorCTe + "</CNPJ>"
                + "<distNSU><ultNSU>000000000000000</ultNSU></distNSU></distDFeInt>");
            Assert.Contains("<cStat>138</cStat>", distribuicao);

            // Event 610110 is sent with the taker's CNPJ and its Id ends in sequence 001.
            var evento = f.Servico().EnviarEventoCTe(cnpj, cert, 2, "<eventoCTe xmlns=\"" + Cte + "\" versao=\"4.00\"><infEvento Id=\"ID610110" + ChaveCTe + "001\"><cOrgao>35</cOrgao><tpAmb>2</tpAmb><CNPJ>"
                + TomadorCTe + "</CNPJ><chCTe>" + ChaveCTe + "</chCTe><dhEvento>" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz") + "</dhEvento><tpEvento>610110</tpEvento><nSeqEvento>1</nSeqEvento>"
                + "<detEvento versaoEvento=\"4.00\"><evPrestDesacordo><descEvento>Prestacao do Servico em Desacordo</descEvento><indDesacordoOper>1</indDesacordoOper><xObs>Servico prestado em desacordo com o contratado</xObs></evPrestDesacordo></detEvento></infEvento></eventoCTe>");
            Assert.Contains("<cStat>135</cStat>", evento);

            // The DACTE printed by the service carries the carrier's name from the sample.
            Assert.Contains("TRANSPORTADORA TESTE", Amostras.Texto(f.Servico().ImpressaoDacteXml(Amostras.CTe)));
        }

        [Fact]
        public void ImprimeGuiaGnre()
        {
            Assert.Contains("1234567890123456", Amostras.Texto(f.Servico().GnreImprimirGuia(cnpj, Amostras.Gnre)));
        }

        [Fact]
        public void UploadDpecLeOArquivoDoFormulario()
        {
            // Multipart body with boundary XYZ and one file part named caminhoArquivo.
            var corpo = "--XYZ\r\nContent-Disposition: form-data; name=\"caminhoArquivo\"; filename=\"nota.xml\"\r\nContent-Type: text/xml\r\n\r\n<NFe/>\r\n--XYZ--\r\n";
            var resposta = f.Servico().Upload(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(corpo)));
            // The reply stream is read as text and must hold the upload confirmation.
            Assert.Equal("Arquivo enviado com sucesso", new StreamReader(resposta).ReadToEnd());
        }
    }
}
