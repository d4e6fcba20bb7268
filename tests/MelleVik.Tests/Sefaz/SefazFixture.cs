/*
 * Sets up what the SEFAZ client tests share for one test class. It starts the in-process server on
 * a fixed port with its data folder and finds the test A1 certificate in the current user's store.
 * It also builds the seed emitter. NovaNota builds an NF-e whose 44-digit access key is computed
 * from its parts. NovoLote wraps notes in a homologation batch aimed at the server URL. Dispose
 * stops the server once the class's tests are done.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using MelleVik.Modelo.Entidades;
using SefazStub;

namespace MelleVik.Tests.Sefaz
{
    /// <summary>
    /// The SEFAZ stand-in in-process on a test port, the test A1 certificate (looked up by subject
    /// name as the Host does) and the seed emitter; notes are built with their access key.
    /// </summary>
    public class SefazFixture : IDisposable
    {
        /// <summary>
        /// The emitter, a recipient, and a third CNPJ that the tests use to get a denied note and a
        /// non-registered recipient.
        /// </summary>
        public const string CnpjEmitente = "11222333000181";
        public const string CnpjDestinatario = "99888777000100";
        public const string CnpjIrregular = "44333222000100";

        public ServidorSefaz Servidor { get; private set; }
        public string Url { get { return Servidor.Endereco + "SP/homologacao/servico"; } }
        public X509Certificate2 Certificado { get; private set; }
        public Emitente Emitente { get; private set; }

        public SefazFixture()
        {
            // Port 18150 is fixed, so only one instance of this fixture can listen at a time. The
            // server reads its data from the "dados" folder beside the test binaries.
            Servidor = new ServidorSefaz(18150, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dados"));
            Servidor.Iniciar();

            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            // The last argument, validOnly true, returns only certificates that pass chain
            // validation, so an untrusted test certificate counts as absent too.
            var achados = store.Certificates.Find(X509FindType.FindBySubjectName, "MELLEVIK EMISSOR DE TESTE LTDA", true);
            if (achados.Count == 0)
                throw new InvalidOperationException("Certificado de teste ausente: rode stubs/Certificado/criar-certificado.sh (setup.sh).");
            Certificado = achados[0];

            // CodigoCSC and IdToken are what QRCode reads from this emitter when it builds NFC-e
            // consultation links.
            Emitente = new Emitente { RazaoSocial = "MELLEVIK EMISSOR DE TESTE LTDA", CNPJ = CnpjEmitente, Estado = "SP", VersaoSchema = VersaoSchema.V400, CodigoCSC = "0123456789ABCDEF0123456789ABCDEF", IdToken = "000001" };
        }

        public Lote NovoLote(params NotaFiscal[] notas)
        {
            var lote = new Lote { Emitente = Emitente, WebService = new WebService { URL = Url }, TipoAmbiente = TipoAmbiente.Homologacao };
            foreach (var nota in notas)
            {
                // The link is set on both sides: the batch lists the note, and the note points
                // back at its batch.
                lote.IncluirNotaFiscal(nota);
                nota.Lote = lote;
            }
            return lote;
        }

        /// <summary>An NF-e 4.00 of the seed emitter; digitoErrado breaks the check digit of its key.</summary>
        public NotaFiscal NovaNota(int numero, string cnpjDestinatario = CnpjDestinatario, bool digitoErrado = false, string modelo = "55", int tpEmis = 1)
        {
            // The pieces are UF 35, year and month, CNPJ (14), model (2), series 001, the number
            // padded to 9, tpEmis (1) and cNF 12345678. That makes 43 digits, and the check digit
            // computed next becomes the 44th.
            var chave = "35" + DateTime.Now.ToString("yyMM") + CnpjEmitente + modelo + "001" + numero.ToString("000000000") + tpEmis + "12345678";
            var dv = BaseSefaz.DigitoChave(chave);
            // Shifts the correct digit by one modulo 10, so 9 becomes 0. The key then fails its
            // check while staying 44 digits long.
            if (digitoErrado) dv = (dv + 1) % 10;
            chave += dv;
            // The same key, check digit, model and tpEmis go into the XML. The fixed vNF of 100.00
            // is the total that shows up in the offline QR code.
            var xml = "<NFe xmlns=\"http://www.portalfiscal.inf.br/nfe\"><infNFe Id=\"NFe" + chave + "\" versao=\"4.00\"><ide><cUF>35</cUF><cNF>12345678</cNF><natOp>VENDA</natOp>"
                + "<mod>" + modelo + "</mod><serie>1</serie><nNF>" + numero + "</nNF><dhEmi>" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz") + "</dhEmi><tpEmis>" + tpEmis + "</tpEmis>"
                + "<cDV>" + dv + "</cDV><tpAmb>2</tpAmb></ide><emit><CNPJ>" + CnpjEmitente + "</CNPJ><xNome>MELLEVIK EMISSOR DE TESTE LTDA</xNome></emit>"
                + "<dest><CNPJ>" + cnpjDestinatario + "</CNPJ></dest><total><ICMSTot><vNF>100.00</vNF></ICMSTot></total></infNFe></NFe>";
            return new NotaFiscal { ChaveAcesso = chave, NumeroDocumento = numero, Serie = "1", NotaXml = xml };
        }

        public void Dispose()
        {
            Servidor.Parar();
        }
    }
}
