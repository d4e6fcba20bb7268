using MelleVik.Aplicacao.ServicoWCF;
using MelleVik.Danfe.Utils;
using MelleVik.Modelo.Entidades;
using Xunit;

namespace MelleVik.Tests.Relatorios
{
    /// <summary>DANFSE as the service prints it (ImpressaoNFSe): ProcessarDanfeNFSe, then the PDF stream.</summary>
    public class DanfseTests
    {
        private static string Imprimir(EnumTipoSistema sistema, string xmlAutorizado, bool cancelada)
        {
            Amostras.EmPortugues();
            var emitente = new Emitente
            {
                TipoSistema = sistema, CNPJ = "12345678000195", RazaoSocial = "PRESTADOR TESTE LTDA", ConfigDanfse = new ConfiguracaoDanfse()
            };
            var processador = new ProcessadorRelatorioNFSe(emitente);
            Assert.True(processador.ProcessarDanfeNFSe(Amostras.EnvelopeNFSe(xmlAutorizado, cancelada)));
            var stream = processador.GetDanfseStream();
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
            Assert.Contains("CNPJ_CPF: 98.765.432/0001-98", texto);
            Assert.Contains("Discriminacao: SUPORTE TECNICO MENSAL", texto);
            Assert.Contains("ValorServicos: 500,00", texto);
            Assert.Contains("ValorIss: 10,00", texto);
            Assert.Contains("Sucesso: False", texto);
        }

        [Fact]
        public void NotaNacionalCanceladaSaiComNumeroValoresEMarcaCancelada()
        {
            var texto = Imprimir(EnumTipoSistema.NACIONAL, Amostras.NFSeNacional, true);

            Assert.Contains("Numero: 88", texto);
            Assert.Contains("CodigoVerificacao: 35503082212345678000195000000000008824120000000000", texto);
            Assert.Contains("NumeroRps: 31", texto);
            Assert.Contains("RazaoSocial: TOMADOR NACIONAL", texto);
            Assert.Contains("CNPJ_CPF: 123.456.789-09", texto);
            Assert.Contains("Discriminacao: DESENVOLVIMENTO DE SISTEMA", texto);
            Assert.Contains("ValorServicos: 300,00", texto);
            Assert.Contains("ValorIss: 9,00", texto);
            Assert.Contains("Mensagem: NOTA FISCAL CANCELADA | Sucesso: True", texto);
        }

        /// <summary>The pre-view of an RPS batch in the service's own layout, through the service for the Nacional emitter of
        /// seed-nfse.sql and its DANFSE setting.</summary>
        [Fact]
        public void PreVisualizacaoDoLoteSaiComRpsTomadorEValores()
        {
            Amostras.EmPortugues();
            var pdf = new IxviniaServicoNFe2().NFSeVisualizarPreNota("20304050000170",
@"<Ixvinia_PreVisualizacao xmlns=""http://www.ixvinia.com.br/HostNFe""><Ixvinia_Identificacao /><EnviarLoteRpsEnvio><LoteRps><ListaRps><InfDeclaracaoPrestacaoServico>
<Rps><IdentificacaoRps><Numero>16</Numero><Serie>A</Serie><TipoRps>1</TipoRps></IdentificacaoRps><DataEmissao>2024-12-10</DataEmissao></Rps>
<Servico><Valores><ValorServicos>250.00</ValorServicos><ValorIss>5.00</ValorIss><Aliquota>2.00</Aliquota></Valores><IssRetido>2</IssRetido><ItemListaServico>01.07</ItemListaServico><Discriminacao>CONSULTORIA</Discriminacao></Servico>
<Prestador><Ixvinia_EnderecoPrestador><Ixvinia_Logradouro>RUA A</Ixvinia_Logradouro><Ixvinia_Numero>10</Ixvinia_Numero></Ixvinia_EnderecoPrestador></Prestador>
<TomadorServico><IdentificacaoTomador><CpfCnpj><Cnpj>98765432000198</Cnpj></CpfCnpj></IdentificacaoTomador><RazaoSocial>TOMADOR TESTE</RazaoSocial><Endereco><Endereco>RUA B</Endereco></Endereco></TomadorServico>
</InfDeclaracaoPrestacaoServico></ListaRps></LoteRps></EnviarLoteRpsEnvio></Ixvinia_PreVisualizacao>");
            var texto = Amostras.Texto(pdf);

            Assert.Contains("CodigoVerificacao: PRÉ VISUALIZACAO", texto);
            Assert.Contains("NumeroRps: 16", texto);
            Assert.Contains("RazaoSocial: TOMADOR TESTE", texto);
            Assert.Contains("Discriminacao: CONSULTORIA", texto);
            Assert.Contains("ValorServicos: 250,00", texto);
            Assert.Contains("Aliquota: 2,00", texto);
        }
    }
}
