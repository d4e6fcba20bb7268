/*
 * Checks how ProcessadorLote turns an NF-e submission (enviNFe) into a lot, and pins enum members
 * that other code reads under other names. Nota is a one-note template whose placeholders fill the
 * Id suffix, the series and the number, and Lote wraps any number of notes in an enviNFe with
 * idLote 42. The first test covers a good lot, a note without a series, a lot without notes and a
 * fifteen-digit idLote.
 */
using System;
using System.Linq;
using MelleVik.Aplicacao.Processador;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using Xunit;

namespace MelleVik.Tests.Modelo
{
    public class ProcessadorLoteEEnumsTests
    {
        private const string Nota = "<NFe><infNFe Id='NFe{0}'><ide><cNF>123</cNF><serie>{1}</serie><nNF>{2}</nNF><tpEmis>6</tpEmis></ide>" +
            "<emit><CNPJ>11222333000181</CNPJ><xNome>Emitente</xNome><IE>1</IE><enderEmit><UF>SP</UF></enderEmit></emit>" +
            "<dest><CPF>12345678909</CPF><enderDest><UF>RJ</UF></enderDest></dest><total><ICMSTot><vNF>10.00</vNF></ICMSTot></total></infNFe></NFe>";

        private static string Lote(params string[] notas)
        {
            return "<enviNFe xmlns='http://www.portalfiscal.inf.br/nfe'><idLote>42</idLote>" + string.Concat(notas) + "</enviNFe>";
        }

        [Fact]
        public void ProcessadorLeNotasDoLoteEMarcaFalhaQuandoFaltaCampo()
        {
            // 44 characters: 34 threes, a 6 at position 35, then nine ones; the test expects
            // TipoEmissaoChave to equal SCAN, and the template's tpEmis is also 6.
            var chave = new string('3', 34) + "6" + new string('1', 9);
            // The second note's Id gets an extra 9 and number 6; both notes are read, and First()
            // is the one with the plain key.
            var lote = new ProcessadorLote().ObterLote(Lote(string.Format(Nota, chave, 1, 5), string.Format(Nota, chave + "9", 1, 6)));

            Assert.Equal(42, lote.Sequencia);
            Assert.Equal(StatusLote.Indefinido, lote.StatusLote);
            Assert.Equal("SP", lote.Emitente.Estado);
            var nota = lote.ListaDeNotasFiscais.First();
            Assert.Equal(2, lote.ListaDeNotasFiscais.Count());
            Assert.Equal(chave, nota.ChaveAcesso);
            Assert.Equal((int)TipoEmissao.SCAN, nota.TipoEmissaoChave);
            Assert.Equal("RJ", nota.UFDestinatario);
            Assert.Equal("10.00", nota.ValorTotal);

            // A missing series is reported on the lot, as status Falha with a message naming
            // série, instead of throwing.
            var semSerie = new ProcessadorLote().ObterLote(Lote(string.Format(Nota, chave, 1, 5).Replace("<serie>1</serie>", "")));
            Assert.Equal(StatusLote.Falha, semSerie.StatusLote);
            Assert.Contains("série", semSerie.MensagemErro);
            // An enviNFe with no NFe throws; Assert.Throws<Exception> passes only for that exact
            // type, not for a subclass.
            Assert.Throws<Exception>(() => new ProcessadorLote().ObterLote("<enviNFe xmlns='http://www.portalfiscal.inf.br/nfe'><idLote>1</idLote></enviNFe>"));
            // idLote takes up to fifteen digits.
            Assert.Equal(123456789012345, new ProcessadorLote().ObterLote(Lote(string.Format(Nota, chave, 1, 5)).Replace("<idLote>42<", "<idLote>123456789012345<")).Sequencia);
        }

        // Names that the processor, the service, the SEFAZ and the NFS-e clients write and read for one value, and values fixed by the NF-e layout.
        [Fact]
        public void SinonimosTemOValorQueAsOutrasPartesEsperam()
        {
            Assert.Equal(StatusLote.Processado, StatusLote.PROCESSADO);
            Assert.Equal(StatusLote.Processado, StatusLote.Autorizado);
            Assert.Equal(StatusLote.Processamento, StatusLote.EmProcessamento);
            Assert.Equal(StatusLote.Processamento, StatusLote.EnviadoSucesso);
            Assert.Equal(StatusLote.NaoLocalizado, StatusLote.NaoEncontrado);
            Assert.Equal(StatusLote.Erro, StatusLote.Falha);
            Assert.Equal(StatusNota.Autorizada, StatusNota.Normal);
            // Enum.Parse with the numeric text 65 returns the member whose value is 65.
            Assert.Equal(TipoModeloNF.NFCe, (TipoModeloNF)Enum.Parse(typeof(TipoModeloNF), "65"));
            Assert.Equal(55, (int)TipoModeloNF.NFE);
            Assert.Equal(2, (int)TipoAmbiente.Homologacao);
            Assert.Equal(TipoServico.SVC_AN, TipoServico.SVCAN);
            Assert.Equal(TipoWebService.RecepcaoNFCe, TipoWebService.TIPO_WEBSERVICE_QRCODE);
            Assert.Equal(7, (int)TipoEmissao.SVRS);
            // Enum.Parse is case-sensitive here, so a member spelled GINFES must exist with the
            // value of Ginfes.
            Assert.Equal(EnumTipoSistema.Ginfes, (EnumTipoSistema)Enum.Parse(typeof(EnumTipoSistema), "GINFES"));
            Assert.Equal(TipoWebServiceNFSe.RecepcaoLoteAssincrono, TipoWebServiceNFSe.RecepcionarAssincrono);
        }
    }
}
