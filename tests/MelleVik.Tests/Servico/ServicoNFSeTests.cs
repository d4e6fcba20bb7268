using System;
using System.IO;
using MelleVik.Aplicacao.ServicoWCF;
using MelleVik.Modelo.Infraestrutura.Repositorios;
using NFSeStub;
using Xunit;

namespace MelleVik.Tests.Servico
{
    /// <summary>
    /// The NFS-e stand-in of the ABRASF layout in-process on a test port; WebServicesNFSe.xml beside the tests points
    /// at it while the fixture lives. The emitter is the ABRASF one of seed-nfse.sql.
    /// </summary>
    public class ServicoNFSeFixture : IDisposable
    {
        public const int PortaAbrasf = 18192;
        private readonly string arquivo = AppDomain.CurrentDomain.BaseDirectory + "WebServicesNFSe.xml";
        private readonly string original;
        public ServidorAbrasf Abrasf { get; private set; }

        public ServicoNFSeFixture()
        {
            original = File.Exists(arquivo) ? File.ReadAllText(arquivo) : null;
            File.WriteAllText(arquivo, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebServicesNFSe.xml")).Replace("127.0.0.1:18091/", "127.0.0.1:" + PortaAbrasf + "/"));
            RepositorioWebServiceNFSeXml.CarregarWebServiceDoArquivo();
            Abrasf = new ServidorAbrasf(PortaAbrasf);
            Abrasf.Iniciar();
        }

        public void Dispose()
        {
            Abrasf.Parar();
            if (original == null)
                File.Delete(arquivo);
            else
            {
                File.WriteAllText(arquivo, original);
                RepositorioWebServiceNFSeXml.CarregarWebServiceDoArquivo();
            }
        }
    }

    public class ServicoNFSeTests : IClassFixture<ServicoNFSeFixture>
    {
        private const string Cnpj = "10203040000194";
        private const string Adicional = "<DadosAdicionais><CodIbgePrestador>3301009</CodIbgePrestador></DadosAdicionais>";

        [Fact]
        public void ConsultaPorRpsChegaAoServidorDaPrefeitura()
        {
            // The city's IBGE code in the extra XML picks the endpoint; the stand-in answers for an RPS it never received.
            var retorno = new IxviniaServicoNFe2().NFSeConsultarPorRps(Cnpj, ServicoFixture.Certificado, 2, 999999, "1", Adicional);
            Assert.Contains("E92 - Mensagem: RPS 999999/1", retorno);
        }

        [Fact]
        public void CancelamentoAbrasfLeONumeroDaNotaEChegaAoServidor()
        {
            // The ABRASF family reads IdentificacaoNfse/Numero before cancelling, and the request reaches the stand-in.
            var xml = "<CancelarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Pedido><InfPedidoCancelamento Id=\"C1\"><IdentificacaoNfse><Numero>987654</Numero><CpfCnpj><Cnpj>" + Cnpj +
                "</Cnpj></CpfCnpj><InscricaoMunicipal>1234501</InscricaoMunicipal><CodigoMunicipio>3301009</CodigoMunicipio></IdentificacaoNfse><CodigoCancelamento>1</CodigoCancelamento></InfPedidoCancelamento></Pedido></CancelarNfseEnvio>";
            var retorno = new IxviniaServicoNFe2().NFSeCancelarNota(Cnpj, ServicoFixture.Certificado, 2, xml, Adicional);
            Assert.Contains("<NumeroNota>987654</NumeroNota>", retorno);
            Assert.Contains("CancelarNfseResposta", retorno);
        }
    }
}
