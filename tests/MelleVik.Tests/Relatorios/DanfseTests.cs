/*
 * Renders DANFSE PDFs for service notes of several municipal layouts and checks the text pulled
 * out of each PDF. Most tests build or edit an authorised XML and pass it to Imprimir. Imprimir
 * builds an emitter of the chosen system type, runs ProcessarDanfeNFSe on an envelope from
 * Amostras and reads the PDF stream back. Assertions look for "Field: value" pairs, with XML
 * amounts such as 10.00 expected as 10,00. The last test goes through the service's pre-view call
 * instead of the processor.
 */
using System.Linq;
using MelleVik.Aplicacao.ServicoWCF;
using MelleVik.Danfe.Utils;
using MelleVik.Modelo.Entidades;
using Xunit;

namespace MelleVik.Tests.Relatorios
{
    /// <summary>DANFSE as the service prints it (ImpressaoNFSe): ProcessarDanfeNFSe, then the PDF stream.</summary>
    public class DanfseTests
    {
        /// <summary>
        /// Order matters: the culture is set first, ProcessarDanfeNFSe must report success before
        /// GetDanfseStream is read, and the cancelada flag goes into the envelope, where it turns
        /// into the "NOTA FISCAL CANCELADA" message seen in the Nacional test.
        /// </summary>
        private static string Imprimir(EnumTipoSistema sistema, string xmlAutorizado, bool cancelada)
        {
            // Called before anything is rendered; every assertion expects amounts with a decimal
            // comma, such as 500,00.
            Amostras.EmPortugues();
            // Same CNPJ and company name as the provider in the inline samples below, with a
            // default DANFSE configuration.
            var emitente = new Emitente
            {
                TipoSistema = sistema, CNPJ = "12345678000195", RazaoSocial = "PRESTADOR TESTE LTDA", ConfigDanfse = new ConfiguracaoDanfse()
            };
            var processador = new ProcessadorRelatorioNFSe(emitente);
            // A false result would leave nothing meaningful to read, so the test stops here.
            Assert.True(processador.ProcessarDanfeNFSe(Amostras.EnvelopeNFSe(xmlAutorizado, cancelada)));
            var stream = processador.GetDanfseStream();
            // The whole PDF is copied into a buffer sized by the stream's length so Amostras.Texto
            // can extract its text.
            var pdf = new byte[stream.Length];
            stream.Read(pdf, 0, pdf.Length);
            return Amostras.Texto(pdf);
        }

        [Fact]
        public void NotaAbrasfSaiComNumeroVerificacaoTomadorEValores()
        {
            var texto = Imprimir(EnumTipoSistema.IssWeb, Amostras.NFSeAbrasf, false);

            Assert.Contains("Numero: 77", texto);
            Assert.Contains("CodigoVerificacao: AB12CD34", texto);
            Assert.Contains("NumeroRps: 15", texto);
            // The raw 14-digit taker CNPJ 98765432000198 of the sample prints masked as
            // 98.765.432/0001-98.
            Assert.Contains("CNPJ_CPF: 98.765.432/0001-98", texto);
            Assert.Contains("Discriminacao: SUPORTE TECNICO MENSAL", texto);
            Assert.Contains("ValorServicos: 500,00", texto);
            Assert.Contains("ValorIss: 10,00", texto);
            // A note printed with cancelada false shows Sucesso: False; compare the cancelled note
            // below, which shows True next to its message.
            Assert.Contains("Sucesso: False", texto);
        }

        [Fact]
        public void NotaNacionalCanceladaSaiComNumeroValoresEMarcaCancelada()
        {
            var texto = Imprimir(EnumTipoSistema.NACIONAL, Amostras.NFSeNacional, true);

            Assert.Contains("Numero: 88", texto);
            // For the national layout the verification code printed is the sample's long digit
            // string, not a short code as in the ABRASF note.
            Assert.Contains("CodigoVerificacao: 35503082212345678000195000000000008824120000000000", texto);
            Assert.Contains("NumeroRps: 31", texto);
            Assert.Contains("RazaoSocial: TOMADOR NACIONAL", texto);
            // An 11-digit taker document is masked as a CPF, 123.456.789-09, under the same
            // CNPJ_CPF label used for CNPJs.
            Assert.Contains("CNPJ_CPF: 123.456.789-09", texto);
            Assert.Contains("Discriminacao: DESENVOLVIMENTO DE SISTEMA", texto);
            Assert.Contains("ValorServicos: 300,00", texto);
            Assert.Contains("ValorIss: 9,00", texto);
            // With cancelada true the message and the success flag are printed on one line,
            // separated by " | ".
            Assert.Contains("Mensagem: NOTA FISCAL CANCELADA | Sucesso: True", texto);
        }

        /// <summary>The taker's identification and address are optional in ABRASF 2.02 (WebISS).</summary>
        [Fact]
        public void NotaAbrasfComTomadorSemIdentificacaoNemEnderecoSaiComRazaoSocial()
        {
            // Removes the taker's identification and address from the ABRASF sample; the second
            // Replace keeps the closing </Tomador> so the XML stays well formed.
            var xml = Amostras.NFSeAbrasf
                .Replace("<IdentificacaoTomador><CpfCnpj><Cnpj>98765432000198</Cnpj></CpfCnpj></IdentificacaoTomador>", "")
                .Replace("<Endereco><Endereco>RUA B</Endereco><Numero>20</Numero><Bairro>BAIRRO</Bairro><CodigoMunicipio>3550308</CodigoMunicipio><Uf>SP</Uf><Cep>01002000</Cep></Endereco></Tomador>", "</Tomador>");
            var texto = Imprimir(EnumTipoSistema.IssWeb, xml, false);

            Assert.Contains("RazaoSocial: TOMADOR TESTE", texto);
            Assert.Contains("ValorServicos: 500,00", texto);
        }

        /// <summary>Ginfes sends the rate as a fraction (0.0500 = 5%); the taker may have no identification (foreign taker).</summary>
        [Fact]
        public void NotaGinfesSaiComAliquotaEmPercentualETomadorSemIdentificacao()
        {
            // Ginfes answers use ns3 and ns4 prefixes; the taker here has only a name and a street
            // address with no city, state or document.
            var texto = Imprimir(EnumTipoSistema.Ginfes,
@"<ns3:ConsultarNfseRpsResposta xmlns:ns3=""http://www.ginfes.com.br/servico_consultar_nfse_rps_resposta_v03.xsd"" xmlns:ns4=""http://www.ginfes.com.br/tipos_v03.xsd""><ns3:CompNfse><ns4:Nfse><ns4:InfNfse>
<ns4:Numero>55</ns4:Numero><ns4:CodigoVerificacao>1234</ns4:CodigoVerificacao><ns4:DataEmissao>2024-12-10T10:00:00</ns4:DataEmissao>
<ns4:IdentificacaoRps><ns4:Numero>9</ns4:Numero><ns4:Serie>A</ns4:Serie><ns4:Tipo>1</ns4:Tipo></ns4:IdentificacaoRps><ns4:NaturezaOperacao>1</ns4:NaturezaOperacao><ns4:OptanteSimplesNacional>2</ns4:OptanteSimplesNacional><ns4:IncentivadorCultural>2</ns4:IncentivadorCultural><ns4:Competencia>2024-12-10</ns4:Competencia>
<ns4:Servico><ns4:Valores><ns4:ValorServicos>400.00</ns4:ValorServicos><ns4:IssRetido>2</ns4:IssRetido><ns4:ValorIss>20.00</ns4:ValorIss><ns4:BaseCalculo>400.00</ns4:BaseCalculo><ns4:Aliquota>0.0500</ns4:Aliquota><ns4:ValorLiquidoNfse>400.00</ns4:ValorLiquidoNfse></ns4:Valores><ns4:ItemListaServico>0107</ns4:ItemListaServico><ns4:Discriminacao>MANUTENCAO</ns4:Discriminacao><ns4:CodigoMunicipio>3550308</ns4:CodigoMunicipio></ns4:Servico>
<ns4:PrestadorServico><ns4:IdentificacaoPrestador><ns4:Cnpj>12345678000195</ns4:Cnpj><ns4:InscricaoMunicipal>12345</ns4:InscricaoMunicipal></ns4:IdentificacaoPrestador><ns4:RazaoSocial>PRESTADOR TESTE LTDA</ns4:RazaoSocial><ns4:Endereco><ns4:Endereco>RUA A</ns4:Endereco><ns4:Numero>10</ns4:Numero><ns4:Bairro>CENTRO</ns4:Bairro><ns4:CodigoMunicipio>3550308</ns4:CodigoMunicipio><ns4:Uf>SP</ns4:Uf><ns4:Cep>01001000</ns4:Cep></ns4:Endereco></ns4:PrestadorServico>
<ns4:TomadorServico><ns4:RazaoSocial>TOMADOR EXTERIOR</ns4:RazaoSocial><ns4:Endereco><ns4:Endereco>MAIN STREET</ns4:Endereco><ns4:Numero>1</ns4:Numero></ns4:Endereco></ns4:TomadorServico>
</ns4:InfNfse></ns4:Nfse></ns3:CompNfse></ns3:ConsultarNfseRpsResposta>", false);

            Assert.Contains("Numero: 55", texto);
            Assert.Contains("RazaoSocial: TOMADOR EXTERIOR", texto);
            // The rate 0.0500 is multiplied by 100 and printed as 5,00, while ABRASF-style rates
            // such as 2.00 print unchanged.
            Assert.Contains("Aliquota: 5,00", texto);
        }

        /// <summary>A description longer than one page: the last page is built and carries the amounts.</summary>
        [Fact]
        public void NotaIssIntegraDeDuasPaginasSaiComValoresNaUltima()
        {
            // Builds ITEM 1 to ITEM 20 joined by the two characters backslash and n (the C#
            // literal "\\n"), not by a real newline.
            var itens = string.Join("\\n", Enumerable.Range(1, 20).Select(i => "ITEM " + i));
            // The IssIntegra sample uses the urn:IssIntel namespace; the second call swaps it for
            // Publica's namespace and reuses the same body.
            var xml =
@"<CompNfse xmlns=""urn:IssIntel""><Nfse><InfNfse><Numero>999900000042</Numero><CodigoVerificacao>XY12</CodigoVerificacao><DataEmissao>2024-12-10T10:00:00</DataEmissao>
<Servico><Valores><ValorServicos>500.00</ValorServicos><BaseCalculo>500.00</BaseCalculo><Aliquota>2.00</Aliquota><ValorIss>10.00</ValorIss><ValorLiquidoNfse>500.00</ValorLiquidoNfse></Valores><ItemListaServico>01.07</ItemListaServico><Discriminacao>" + itens + @"</Discriminacao><CodigoMunicipio>3550308</CodigoMunicipio></Servico>
<PrestadorServico><IdentificacaoPrestador><Cnpj>12345678000195</Cnpj></IdentificacaoPrestador><RazaoSocial>PRESTADOR TESTE LTDA</RazaoSocial><Endereco><Endereco>RUA A</Endereco><Numero>10</Numero><Bairro>CENTRO</Bairro><CodigoMunicipio>3550308</CodigoMunicipio><Uf>SP</Uf><Cep>01001000</Cep></Endereco><Contato><Telefone>1133334444</Telefone></Contato></PrestadorServico>
<TomadorServico><IdentificacaoTomador><CpfCnpj><Cnpj>98765432000198</Cnpj></CpfCnpj></IdentificacaoTomador><RazaoSocial>TOMADOR TESTE</RazaoSocial><Endereco><Endereco>RUA B</Endereco><Numero>20</Numero><Bairro>BAIRRO</Bairro><CodigoMunicipio>3550308</CodigoMunicipio><Uf>SP</Uf><Cep>01002000</Cep></Endereco><Contato><Telefone>1144445555</Telefone></Contato></TomadorServico>
</InfNfse></Nfse></CompNfse>";
            var texto = Imprimir(EnumTipoSistema.IssIntegra, xml, false);

            // ITEM 20 is the last line of the description, so finding it shows the overflow page
            // was rendered.
            Assert.Contains("Discriminacao: ITEM 20", texto);
            Assert.Contains("ValorIss: 10,00", texto);

            // The same note in Publica's namespace.
            Assert.Contains("ValorIss: 10,00", Imprimir(EnumTipoSistema.Publica, xml.Replace("urn:IssIntel", "http://www.publica.inf.br"), false));
        }

        /// <summary>Publica: the unconditional discount is printed; a note without Servico prints without service rows.</summary>
        [Fact]
        public void NotaPublicaSaiComDescontoIncondicionadoEMesmoSemServico()
        {
            // A minimal Publica note with no provider block and no rate; DescontoIncondicionado
            // 25.00 is expected as 25,00.
            var xml =
@"<CompNfse xmlns=""http://www.publica.inf.br""><Nfse><InfNfse><Numero>999900000043</Numero><CodigoVerificacao>XY13</CodigoVerificacao><DataEmissao>2024-12-10T10:00:00</DataEmissao>
<Servico><Valores><ValorServicos>500.00</ValorServicos><DescontoIncondicionado>25.00</DescontoIncondicionado><ValorIss>9.50</ValorIss></Valores><Discriminacao>CONSULTORIA</Discriminacao></Servico>
<TomadorServico><IdentificacaoTomador><CpfCnpj><Cnpj>98765432000198</Cnpj></CpfCnpj></IdentificacaoTomador><RazaoSocial>TOMADOR TESTE</RazaoSocial><Endereco><Endereco>RUA B</Endereco></Endereco></TomadorServico>
</InfNfse></Nfse></CompNfse>";
            Assert.Contains("DescontoIncondicionado: 25,00", Imprimir(EnumTipoSistema.Publica, xml, false));

            // The pattern's dot does not match newlines by default, which works here because the
            // whole Servico element sits on one line; the match removes it entirely.
            var texto = Imprimir(EnumTipoSistema.Publica, System.Text.RegularExpressions.Regex.Replace(xml, "<Servico>.*</Servico>", ""), false);
            // The note number 999900000043 is printed as 43.
            Assert.Contains("Numero: 43", texto);
            Assert.Contains("RazaoSocial: TOMADOR TESTE", texto);
        }

        /// <summary>The pre-view of an RPS batch in the service's own layout, through the service for the Nacional emitter of
        /// seed-nfse.sql and its DANFSE setting.</summary>
        [Fact]
        public void PreVisualizacaoDoLoteSaiComRpsTomadorEValores()
        {
            // This test does not go through Imprimir, so it sets the culture itself.
            Amostras.EmPortugues();
            var xml =
@"<Ixvinia_PreVisualizacao xmlns=""http://www.ixvinia.com.br/HostNFe""><Ixvinia_Identificacao /><EnviarLoteRpsEnvio><LoteRps><ListaRps><InfDeclaracaoPrestacaoServico>
<Rps><IdentificacaoRps><Numero>16</Numero><Serie>A</Serie><TipoRps>1</TipoRps></IdentificacaoRps><DataEmissao>2024-12-10</DataEmissao></Rps>
<Servico><Valores><ValorServicos>250.00</ValorServicos><ValorIss>5.00</ValorIss><Aliquota>2.00</Aliquota></Valores><IssRetido>2</IssRetido><ItemListaServico>01.07</ItemListaServico><Discriminacao>CONSULTORIA</Discriminacao></Servico>
<Prestador><Ixvinia_EnderecoPrestador><Ixvinia_Logradouro>RUA A</Ixvinia_Logradouro><Ixvinia_Numero>10</Ixvinia_Numero></Ixvinia_EnderecoPrestador></Prestador>
<TomadorServico><IdentificacaoTomador><CpfCnpj><Cnpj>98765432000198</Cnpj></CpfCnpj></IdentificacaoTomador><RazaoSocial>TOMADOR TESTE</RazaoSocial><Endereco><Endereco>RUA B</Endereco></Endereco></TomadorServico>
</InfDeclaracaoPrestacaoServico></ListaRps></LoteRps></EnviarLoteRpsEnvio></Ixvinia_PreVisualizacao>";
            // The CNPJ picks the seeded emitter; the pre-view returns the PDF bytes directly, with
            // no stream to read.
            var texto = Amostras.Texto(new IxviniaServicoNFe2().NFSeVisualizarPreNota("20304050000170", xml));

            // The pre-view has no authorised note, so the verification code field carries the
            // pre-view label.
            Assert.Contains("CodigoVerificacao: PRÉ VISUALIZACAO", texto);
            Assert.Contains("NumeroRps: 16", texto);
            Assert.Contains("RazaoSocial: TOMADOR TESTE", texto);
            Assert.Contains("Discriminacao: CONSULTORIA", texto);
            Assert.Contains("ValorServicos: 250,00", texto);
            Assert.Contains("Aliquota: 2,00", texto);

            // A taker with no identification (a consumer without a document) is optional.
            texto = Amostras.Texto(new IxviniaServicoNFe2().NFSeVisualizarPreNota("20304050000170",
                xml.Replace("<IdentificacaoTomador><CpfCnpj><Cnpj>98765432000198</Cnpj></CpfCnpj></IdentificacaoTomador>", "")));
            // The taker's name still prints when its identification block is removed.
            Assert.Contains("RazaoSocial: TOMADOR TESTE", texto);
        }
    }
}
