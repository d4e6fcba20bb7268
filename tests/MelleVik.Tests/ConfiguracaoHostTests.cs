/*
 * Checks how ConfiguracaoHost.ObterConfiguracaoServico treats its XML file: a missing file is
 * created and yields settings that fail validation, while a filled file yields a valid
 * configuration with the joined address and the adjustment time. The finally block deletes the
 * random temp file whether or not an assertion fails.
 */
using System.IO;
using MelleVik.Modelo.Entidades;
using Xunit;

namespace MelleVik.Tests
{
    public class ConfiguracaoHostTests
    {
        [Fact]
        public void ArquivoNovoEhInvalidoEArquivoPreenchidoDaOEnderecoCompleto()
        {
            var arquivo = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            try
            {
                var padrao = new ConfiguracaoHost().ObterConfiguracaoServico(arquivo);
                Assert.True(File.Exists(arquivo));
                Assert.False(padrao.Validar());
                Assert.Equal(3, padrao.MensagemValidacao.Count);

                File.WriteAllText(arquivo, "<ConfiguracaoHost><EnderecoHost>http://127.0.0.1/</EnderecoHost>" +
                    "<Porta>18086</Porta><NomeHost>MelleVik</NomeHost><TempoAjusteSefaz>300000000</TempoAjusteSefaz></ConfiguracaoHost>");
                var config = new ConfiguracaoHost().ObterConfiguracaoServico(arquivo);
                Assert.True(config.Validar());
                Assert.Equal("http://127.0.0.1:18086/MelleVik", config.EnderecoCompletoHost);
                // 300000000 in the file is expected as 30 seconds, which matches a count of
                // TimeSpan ticks at 10,000,000 per second.
                Assert.Equal(30, config.TempoAjusteSefaz.TotalSeconds);
            }
            finally
            {
                File.Delete(arquivo);
            }
        }
    }
}
