/*
 * Renders a DACTE, an NFC-e coupon and a GNRE guide from Amostras samples and checks the text
 * extracted from each PDF. The DACTE goes through ProcessarDacte followed by a read of
 * GetDancteStream. The coupon comes from ProcessadorRelatorioNFCe built with an emitter and a
 * ListaDanfe. The guide comes from ImprimirGNRE with a default Configuracoes.
 */
using MelleVik.Danfe.Utils;
using MelleVik.Modelo.Entidades;
using Xunit;

namespace MelleVik.Tests.Relatorios
{
    /// <summary>DACTE, NFC-e and GNRE as the service prints them (ImpressaoDacte, ImpressaoDanfe).</summary>
    public class OutrosDocumentosTests
    {
        [Fact]
        public void DacteSaiComChaveNumeroEValorDaPrestacao()
        {
            Amostras.EmPortugues();
            var processador = new ProcessadorRelatorioCTe();
            Assert.True(processador.ProcessarDacte(Amostras.CTe));
            var stream = processador.GetDancteStream();
            var pdf = new byte[stream.Length];
            stream.Read(pdf, 0, pdf.Length);
            var texto = Amostras.Texto(pdf);

            // The 44-digit access key is printed in eleven groups of four digits.
            Assert.Contains("chaveAcesso: 3524 1212 3456 7800 0195 5700 1000 0000 5610 0000 0563", texto);
            Assert.Contains("nCT: 56", texto);
            // Emission type code 1 is printed with its label, as "1-Normal".
            Assert.Contains("tpEmis: 1-Normal", texto);
            Assert.Contains("cDV: 3", texto);
            Assert.Contains("nProt: 135240000056789", texto);
            Assert.Contains("vTPrest: 150,00", texto);

            // A sender identified by CPF prints its CPF.
            processador = new ProcessadorRelatorioCTe();
            // Swapping the sender's CNPJ tag for a CPF tag still prints under the CNPJ label,
            // masked as 123.456.789-09.
            Assert.True(processador.ProcessarDacte(Amostras.CTe.Replace("<rem><CNPJ>98765432000198</CNPJ>", "<rem><CPF>12345678909</CPF>")));
            stream = processador.GetDancteStream();
            pdf = new byte[stream.Length];
            stream.Read(pdf, 0, pdf.Length);
            Assert.Contains("CNPJ: 123.456.789-09", Amostras.Texto(pdf));

            // The same instance then prints the next document alone.
            Assert.True(processador.ProcessarDacte(Amostras.CTe));
            stream = processador.GetDancteStream();
            pdf = new byte[stream.Length];
            stream.Read(pdf, 0, pdf.Length);
            texto = Amostras.Texto(pdf);
            Assert.Contains("CNPJ: 98.765.432/0001-98", texto);
            Assert.DoesNotContain("123.456.789-09", texto);
        }

        [Fact]
        public void CupomNFCeSaiComChaveNumeroItensETotal()
        {
            Amostras.EmPortugues();
            var emitente = new Emitente { CNPJ = "12345678000195", RazaoSocial = "EMITENTE TESTE LTDA" };
            // The NFC-e sample uses model 65; ImprimirNFCe returns the PDF bytes directly.
            var texto = Amostras.Texto(new ProcessadorRelatorioNFCe(emitente, new ListaDanfe { XmlDanfe = Amostras.NFe(modelo: "65") }).ImprimirNFCe());

            Assert.Contains("RelatorioNFCe", texto);
            Assert.Contains("ChaveConsulta: 3524 1212 3456 7800 0195 5500 1000 0012 3410 0001 2345", texto);
            Assert.Contains("NroNota: 1234", texto);
            Assert.Contains("Descricao: PARAFUSO", texto);
            Assert.Contains("Descricao: PORCA", texto);
            Assert.Contains("valorTotal: 35,00", texto);
        }

        /// <summary>The emitter's phone is optional in enderEmit: the coupon prints without it.</summary>
        [Fact]
        public void CupomNFCeSemTelefoneDoEmitenteSaiSemTelefone()
        {
            Amostras.EmPortugues();
            var emitente = new Emitente { CNPJ = "12345678000195", RazaoSocial = "EMITENTE TESTE LTDA" };
            // Removes only the fone element from the emitter's address.
            var xml = Amostras.NFe(modelo: "65").Replace("<fone>1133334444</fone>", "");
            var texto = Amostras.Texto(new ProcessadorRelatorioNFCe(emitente, new ListaDanfe { XmlDanfe = xml }).ImprimirNFCe());

            Assert.Contains("NroNota: 1234", texto);
            // Without a phone the address line ends in a trailing " - " with nothing after it.
            Assert.Contains("SAO PAULO - SP - ", texto);
        }

        [Fact]
        public void GuiaGnreSaiComControleValorELinhaDigitavel()
        {
            Amostras.EmPortugues();
            var texto = Amostras.Texto(new ProcessadorRelatorioGNRE(new Configuracoes()).ImprimirGNRE(Amostras.Gnre));

            Assert.Contains("GuiaGnre", texto);
            Assert.Contains("NumeroControle: 1234567890123456", texto);
            Assert.Contains("TotalReceber: 42,50", texto);
            // The digitable line is printed as four blocks of eleven digits, each followed by its
            // own digit after a space.
            Assert.Contains("LinhaDigitavel: 85890000000 0 42500000010 9 00991234567 9 89012345678 5", texto);
        }
    }
}
