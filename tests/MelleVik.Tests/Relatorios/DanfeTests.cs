using System.Collections.Generic;
using System.IO;
using MelleVik.Danfe.Utils;
using Xunit;

namespace MelleVik.Tests.Relatorios
{
    public class DanfeTests
    {
        /// <summary>The service's path (ImpressaoDanfe): web mode, one combined PDF stream at position 0.</summary>
        private static string Imprimir(string xml, bool cancelada, Configuracoes configuracao = null, string cnpjImpressao = "12345678000195")
        {
            Amostras.EmPortugues();
            var processador = new ProcessadorRelatorio(configuracao ?? new Configuracoes(), true);
            processador.SetarConfigDanfe(null, null);
            processador.SetarCnpjImpressao(cnpjImpressao, "12345678000195");
            Assert.True(processador.ProcessarDanfe(new List<ListaDanfe> { new ListaDanfe { XmlDanfe = xml, FlagCancelada = cancelada } }));
            var stream = processador.GetListDanfeStream()[0];
            var pdf = new byte[stream.Length];
            stream.Read(pdf, 0, pdf.Length);
            return Amostras.Texto(pdf);
        }

        [Fact]
        public void NotaAutorizadaComDoisItensSaiComChaveNumeroItensETotal()
        {
            var texto = Imprimir(Amostras.NFe(), false);

            Assert.Contains("ChaveAcesso: 3524 1212 3456 7800 0195 5500 1000 0012 3410 0001 2345", texto);
            Assert.Contains("nNF: 000001234", texto);
            Assert.Contains("NumeroProtocolo: 135240000012345", texto);
            Assert.Contains("xProd: PARAFUSO", texto);
            Assert.Contains("xProd: PORCA", texto);
            Assert.Contains("vNF: 35,00", texto);
            Assert.Contains("TotalPaginas: 1", texto);
            Assert.DoesNotContain("CANCELADA", texto);
        }

        [Fact]
        public void NotaCanceladaSaiMarcadaCancelada()
        {
            Assert.Contains("Mensagem: NOTA FISCAL CANCELADA", Imprimir(Amostras.NFe(), true));
        }

        private const string Icms00Item1 = "<ICMS><ICMS00><orig>0</orig><CST>00</CST><modBC>3</modBC><vBC>20.00</vBC><pICMS>18.00</pICMS><vICMS>3.60</vICMS></ICMS00></ICMS>";
        private const string Icms00Item2 = "<ICMS><ICMS00><orig>0</orig><CST>00</CST><modBC>3</modBC><vBC>15.00</vBC><pICMS>18.00</pICMS><vICMS>2.70</vICMS></ICMS00></ICMS>";

        /// <summary>
        /// The page count follows the rows the items get: the order reference with the products'
        /// extra information off; for a note printed by a third party, the desoneration reason and
        /// the ST text as printed; the FCI text as printed; no credit row when it is off.
        /// </summary>
        [Fact]
        public void PaginasContamAsLinhasQueOsItensGeram()
        {
            var comPedido = Amostras.NFe().Replace("<indTot>1</indTot></prod>", "<indTot>1</indTot><xPed>55</xPed><nItemPed>1</nItemPed></prod>");
            Assert.Contains("TotalPaginas: 2", Imprimir(comPedido, false, new Configuracoes
                { RegistroPorPagina = 2, RegistroSegPagina = 2, ImprimirPedidoESequencia = true, NaoImprimirInfoAdcionaisProduto = true }));

            const string desonerado = "<ICMS><ICMS40><orig>0</orig><CST>40</CST><vICMSDeson>3.60</vICMSDeson><motDesICMS>9</motDesICMS></ICMS40></ICMS>";
            var texto = Imprimir(Amostras.NFe().Replace(Icms00Item1, desonerado).Replace(Icms00Item2, desonerado), false,
                new Configuracoes { RegistroPorPagina = 2, RegistroSegPagina = 2 }, "10203040000194");
            Assert.Contains("xProd: 9=Outros", texto);
            Assert.Contains("TotalPaginas: 2", texto);

            // 124 characters of ST text: three rows of 42, so the note's five rows fit on one page.
            const string st = "<ICMS><ICMS70><orig>0</orig><CST>70</CST><modBC>3</modBC><pRedBC>10.00</pRedBC><vBC>18.00</vBC><pICMS>18.00</pICMS><vICMS>3.24</vICMS>"
                + "<modBCST>4</modBCST><pMVAST>40.00</pMVAST><pRedBCST>10.00</pRedBCST><vBCST>100.00</vBCST><pICMSST>18.00</pICMSST><vICMSST>7.20</vICMSST></ICMS70></ICMS>";
            texto = Imprimir(Amostras.NFe().Replace(Icms00Item1, st), false, new Configuracoes { RegistroPorPagina = 5, RegistroSegPagina = 5 }, "10203040000194");
            Assert.Contains("Valor ICMS ST: 7,20", texto);
            Assert.Contains("TotalPaginas: 1", texto);

            // "FCI: " and the 36-character number make two rows at 40 characters: four rows in all.
            var comFci = Amostras.NFe().Replace("<vUnTrib>10.00</vUnTrib><indTot>1</indTot>", "<vUnTrib>10.00</vUnTrib><indTot>1</indTot><nFCI>B01F70AF-10BF-4B1F-848C-65FF57F616FE</nFCI>");
            Assert.Contains("TotalPaginas: 2", Imprimir(comFci, false, new Configuracoes { RegistroPorPagina = 3, RegistroSegPagina = 3, QtdCharDescricaoProdutos = 40 }));

            // With the Simples Nacional credit off, its rows are neither printed nor counted.
            const string sn = "<ICMS><ICMSSN101><orig>0</orig><CSOSN>101</CSOSN><pCredSN>2.00</pCredSN><vCredICMSSN>0.40</vCredICMSSN></ICMSSN101></ICMS>";
            Assert.Contains("TotalPaginas: 1", Imprimir(Amostras.NFe().Replace(Icms00Item1, sn).Replace(Icms00Item2, sn), false,
                new Configuracoes { RegistroPorPagina = 2, RegistroSegPagina = 2, NaoImprimirCreditoSN = true }));
        }

        /// <summary>Volumes without detail: the summed weights print with their three decimals.</summary>
        [Fact]
        public void VolumesSemDetalheSomamOsPesos()
        {
            var texto = Imprimir(Amostras.NFe().Replace("<transp><modFrete>9</modFrete></transp>", "<transp><modFrete>0</modFrete>"
                + "<vol><qVol>1</qVol><pesoL>10</pesoL><pesoB>11</pesoB></vol><vol><qVol>1</qVol><pesoL>2</pesoL><pesoB>2.5</pesoB></vol></transp>"),
                false, new Configuracoes { DetalharEmbalagens = false });
            Assert.Contains("pesoL: 12,000", texto);
            Assert.Contains("pesoB: 13,500", texto);
        }

        /// <summary>
        /// The monitor's export (desktop mode): one PDF per note named by its access key, holding
        /// only that note; a note whose "-can.xml" lies in the Cancelado folder prints cancelled;
        /// a delivery place does not leave the shared rows-per-page lowered; the rate/CST totals hold
        /// only the note's own ICMS.
        /// </summary>
        [Fact]
        public void ExportacaoGeraUmPdfPorNotaPelaChaveEMarcaCanceladaPelaPasta()
        {
            Amostras.EmPortugues();
            var pasta = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            const string outraChave = "35241212345678000195550010000012351000012340";
            Directory.CreateDirectory(Path.Combine(pasta, "Cancelado"));
            File.WriteAllText(Path.Combine(pasta, "Cancelado", outraChave + "-can.xml"), "<procEventoNFe/>");
            try
            {
                var configuracao = new Configuracoes
                {
                    PastaMonitoramento = pasta, HabilitarExportacao = true, CaminhoExportacao = pasta,
                    NomeArquivoPDF = 2, RegistroPorPagina = 17, ImprimirTotalizacaoAliqCST = true
                };
                var processador = new ProcessadorRelatorio(configuracao, false);
                processador.SetarCnpjImpressao("12345678000195", "12345678000195");
                Assert.True(processador.ProcessarDanfe(new List<string> { Amostras.NFe(), Amostras.NFe(outraChave, entrega: true) }));

                var primeira = Amostras.Texto(File.ReadAllBytes(Path.Combine(pasta, Amostras.Chave + ".pdf")));
                var segunda = Amostras.Texto(File.ReadAllBytes(Path.Combine(pasta, outraChave + ".pdf")));
                Assert.DoesNotContain("CANCELADA", primeira);
                Assert.Contains("Mensagem: NOTA FISCAL CANCELADA", segunda);
                Assert.DoesNotContain("3410 0001 2345", segunda);
                Assert.Contains("CST: 000 - VALOR: 6,30", segunda);
                Assert.Equal(17, configuracao.RegistroPorPagina);

                // A service item (ISSQN, no ICMS group) with the rate/CST totals on.
                processador = new ProcessadorRelatorio(configuracao, false);
                processador.SetarCnpjImpressao("12345678000195", "12345678000195");
                Assert.True(processador.ProcessarDanfe(new List<string> { Amostras.NFe().Replace(
                    "<ICMS><ICMS00><orig>0</orig><CST>00</CST><modBC>3</modBC><vBC>15.00</vBC><pICMS>18.00</pICMS><vICMS>2.70</vICMS></ICMS00></ICMS>",
                    "<ISSQN><vBC>15.00</vBC><vAliq>2.00</vAliq><vISSQN>0.30</vISSQN><cMunFG>3550308</cMunFG><cListServ>01.07</cListServ></ISSQN>") }));
            }
            finally
            {
                Directory.Delete(pasta, true);
            }
        }
    }
}
