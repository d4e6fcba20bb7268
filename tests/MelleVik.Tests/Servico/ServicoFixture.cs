using System;
using System.IO;
using MelleVik.Aplicacao.ServicoWCF;
using MelleVik.Infraestrutura.Persistencia;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Infraestrutura.Repositorios;
using SefazStub;
using SmtpStub;

namespace MelleVik.Tests.Servico
{
    /// <summary>
    /// The service as the Host joins it (a new IxviniaServicoNFe2 per call, the database of criar-banco.sh), with the
    /// SEFAZ stand-in and the SMTP sink in-process on test ports. WebServicesNFe.xml beside the tests points at the test
    /// port while the fixture lives. Each run saves its own emitter (test A1 certificate, DANFE and e-mail settings), so
    /// receipts and the weekly e-mail notice of earlier runs do not interfere.
    /// </summary>
    public class ServicoFixture : IDisposable
    {
        public const string Certificado = "MELLEVIK EMISSOR DE TESTE LTDA";
        public const int PortaSefaz = 18190, PortaSmtp = 18191;

        // Where RepositorioWebService reads it: BaseDirectory + name (under the test runner BaseDirectory has no final slash).
        private readonly string arquivoWebServices = AppDomain.CurrentDomain.BaseDirectory + "WebServicesNFe.xml";
        private readonly string webServicesOriginal;

        public ServidorSefaz Sefaz { get; private set; }
        public ServidorSmtp Smtp { get; private set; }
        public Emitente Emitente { get; private set; }
        public string Cnpj { get { return Emitente.CNPJ; } }

        public ServicoFixture()
        {
            webServicesOriginal = File.Exists(arquivoWebServices) ? File.ReadAllText(arquivoWebServices) : null;
            var copiado = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebServicesNFe.xml"));
            File.WriteAllText(arquivoWebServices, copiado.Replace("127.0.0.1:18090/", "127.0.0.1:" + PortaSefaz + "/"));
            RepositorioWebService.CarregarWebServicesDoArquivo();

            Sefaz = new ServidorSefaz(PortaSefaz, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dados"));
            Sefaz.Iniciar();
            Smtp = new ServidorSmtp(PortaSmtp, Path.Combine(Path.GetTempPath(), "mellevik-smtp-" + Guid.NewGuid().ToString("N")));
            Smtp.Iniciar();

            var config = new ConfiguracaoDanfe
            {
                NomeConfiguracao = "Testes do servico",
                ConfigDanfe = new XmlConfiguracoesDanfe
                {
                    LayoutTipo = "Padrao",
                    ConfigEmail = new Email { EmailRemetente = "host@mellevik.example", ServidorSmtp = "127.0.0.1", Porta = PortaSmtp, Usuario = "host", Senha = "senha", NaoUsarSSL = true }
                }
            };
            config.Serialize();
            Emitente = new Emitente
            {
                RazaoSocial = Certificado, CNPJ = DateTime.Now.Ticks.ToString().Substring(4, 14), Estado = "SP", VersaoSchema = VersaoSchema.V400,
                CodigoCSC = "0123456789ABCDEF0123456789ABCDEF", IdToken = "000001", ConfigDanfe = config
            };
            Emitente.IncluirCertificado(new Certificado { Nome = Certificado, TipoLocal = MelleVik.Modelo.Entidades.Certificado.Local.CurrentUser });
            using (var sessao = NHibernateHelper.GetSessionFactory().OpenSession())
            {
                new RepositorioConfigDanfe(sessao).Salvar(config);
                new RepositorioEmitente(sessao).Salvar(Emitente);
            }
        }

        /// <summary>WCF builds the service per call (InstanceContextMode.PerCall); so do the tests.</summary>
        public IxviniaServicoNFe2 Servico()
        {
            return new IxviniaServicoNFe2();
        }

        public void Dispose()
        {
            Sefaz.Parar();
            Smtp.Parar();
            if (webServicesOriginal == null)
                File.Delete(arquivoWebServices);
            else
            {
                File.WriteAllText(arquivoWebServices, webServicesOriginal);
                RepositorioWebService.CarregarWebServicesDoArquivo();
            }
        }
    }
}
