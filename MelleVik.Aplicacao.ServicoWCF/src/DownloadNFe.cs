/*
 * Exposes a web method that downloads an NF-e document from the national web service and returns
 * the outcome as result XML. DownloadNFeXML first calls SetarDados. SetarDados loads the emitente
 * by CNPJ, picks its certificate by name, parses the environment and finds the download endpoint,
 * storing each one in an instance field. RealizarDownloadNFe then reads those fields, passes the
 * caller's request XML to the Sefaz DownloadNFe client and wraps the reply in ResultDownloadNFe.
 * Failures in SetarDados leave the method as exceptions, while failures during the download come
 * back as a result with status Erro.
 */
using System.Linq;
using System.Runtime.Remoting;
using System.Web.Services;
using System.ComponentModel;

using MelleVik.Aplicacao.ServicoWCF;
using MelleVik.Aplicacao.Sefaz;

using MelleVik.Infraestrutura.Persistencia;

using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Repositorios;


namespace MelleVik.Aplicacao.ServicoWCF
{
    [WebService(Namespace = "http://MelleVik.WebServices/DownloadNFe")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public class DownloadNFe : WebServicePadrao
    {
        #region Objetos Globais
        /// <summary>
        /// Both repositories are resolved from Registry in the constructor and are not reassigned
        /// afterwards.
        /// </summary>
        private IRepositorioEmitente repositorioEmitente;
        private IRepositorioWebService repositorioWebService;
        /// <summary>
        /// emitente, certificado, webService and tipoAmbiente are filled by SetarDados on each call
        /// and read by RealizarDownloadNFe, so SetarDados must run first, and every call overwrites
        /// the previous call's values.
        /// </summary>
        private Emitente emitente;
        private Certificado certificado;
        private MelleVik.Modelo.Entidades.WebService webService;
        private TipoAmbiente tipoAmbiente;
        /// <summary>
        /// Set only by the constructor that takes it; the parameterless constructor leaves it null,
        /// and that null is passed on to the Sefaz client.
        /// </summary>
        private ConfiguracaoProxy proxy;
        /// <summary>
        /// Reset to empty at the start of each download and carried into the Erro result;
        /// ResultDownloadNFe writes XmlRetorno only for status Ok, so this value does not reach the
        /// output.
        /// </summary>
        private string xmlRetorno;
        #endregion Objetos Globais

        #region Construtores

        public DownloadNFe()
        {
            Registry r = new Registry();
            repositorioEmitente = r.ObterDependencia<IRepositorioEmitente>();
            repositorioWebService = r.ObterDependencia<IRepositorioWebService>();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the repositories are resolved before the
        /// proxy is stored.
        /// </summary>
        public DownloadNFe(ConfiguracaoProxy _proxy)
            : this()
        {
            proxy = _proxy;
        }

        #endregion Construtores

        #region Métodos Invocaveis
        
        /// <summary>
        /// Errors raised by SetarDados (no emitente, no certificate, no web service, inaccessible
        /// certificate) are not caught here and reach the caller as exceptions, unlike errors
        /// during the download itself.
        /// </summary>
        public string DownloadNFeXML(
            string _cnpjEmitente,
            string _nomeCertificado,
            int _tipoDeAmbiente,
            string _xmlDownloadNFe            
            )
        {
            this.SetarDados(_cnpjEmitente, _nomeCertificado, _tipoDeAmbiente);

            return this.RealizarDownloadNFe(_xmlDownloadNFe);
        }
        #endregion Métodos Invocaveis

        #region Métodos Privados

        /// <summary>
        /// The inner try turns any communication failure into a ServicoException that carries only
        /// the original message. The outer catch turns that, or any later exception, into an Erro
        /// result, so this method returns result XML instead of throwing.
        /// </summary>
        private string RealizarDownloadNFe(string _xmlDownloadNFe)
        {
            try
            {
                OnStartProcessing("Ínicio: Download NFe");

                RetornoDownloadNFe retornoDownloadNFe = null;

                xmlRetorno = string.Empty;

                try
                {
                    var downloadNFe = new MelleVik.Aplicacao.Sefaz.DownloadNFe(

                        new CertificadoX509().ObterCertificadoX509(certificado),

                        webService.URL,

                        proxy,
                        
                        _xmlDownloadNFe

                        );

                    OnStartProcessing("Ínicio: Download NFe - Comunicação WebService");

                    retornoDownloadNFe = downloadNFe.RetDownloadNFe();
                    
                    OnEndProcessing("Fim: Download NFe - Comunicação WebService");

                }
                catch (System.Exception ex)
                {
                    // Emits the end event for the communication step on failure too, so it stays
                    // paired with the start event before the exception is rethrown.
                    OnEndProcessing("Fim: Download NFe - Comunicação WebService");

                    throw new ServicoException(string.Format("Não foi possível realizar o download. Mensagem: {0}", ex.Message));
                }

                // If RetDownloadNFe returned null, reading Mensagem throws here and the outer
                // catch produces an Erro result instead.
                ResultDownloadNFe result = new ResultDownloadNFe(StatusDownloadNFe.Ok, retornoDownloadNFe.Mensagem, retornoDownloadNFe.XmlRetorno);

                OnEndProcessing("Fim: Download NFe");                

                return result.ToString();
            }
            catch (System.Exception ex)
            {
                OnEndProcessing("Fim: Download NFe");

                ResultDownloadNFe result = new ResultDownloadNFe(StatusDownloadNFe.Erro, ex.Message, xmlRetorno);
                return result.ToString();
            }
        }

        #region SetaDados
        private void SetarDados(
            string cnpjEmitente, 
            string nomeCertificado,
            int tipoDeAmbiente)            
        {

            // The lookups run in sequence, and each one stops the method at the first missing
            // item.
            emitente = repositorioEmitente.ObterPorCNPJ(cnpjEmitente);

            // A missing emitente is raised as ServerException, while the remaining checks raise
            // ServicoException.
            if (emitente == null)
                throw new ServerException(string.Format("Nao foi encontrado nenhum emitente com o cnpj {0}", cnpjEmitente));
            
            // The certificate name must match exactly; when several certificates share the name,
            // the first in ListaDeCertificados is used.
            certificado = emitente.ListaDeCertificados.Where(x => x.Nome == nomeCertificado).FirstOrDefault();

            if (certificado == null)
                throw new ServicoException(string.Format("Nao foi encontrado nenhum Certificado com o nome {0} para o emitente: {1} - {2}", nomeCertificado,emitente.RazaoSocial, emitente.CNPJ));

            try
            {
                // Enum.Parse accepts any numeric string that fits the enum's underlying type, so a
                // number with no named TipoAmbiente member still parses here; the catch covers
                // only parse failures.
                tipoAmbiente = (TipoAmbiente)System.Enum.Parse(typeof(TipoAmbiente), tipoDeAmbiente.ToString());
            }
            catch (System.Exception ex)
            {
                throw new ServicoException(string.Format("Nao foi possivel encontrar o tipo de ambiente solicitado, Erro: {0} - {1}", ex.Message, ex.StackTrace));
            }

            // Looks up the national NF-e download endpoint for the parsed environment and the
            // emitente's schema version.
            webService = repositorioWebService.ObterWebServiceNacional(tipoAmbiente, TipoServico.NFe, TipoWebService.NfeDownload, emitente.VersaoSchema);

            if (webService == null)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                sb.AppendLine("Nao foi encontrado nenhum WebService com os dados informados:");
                sb.AppendLine(string.Format("Ambiente: {0}", tipoAmbiente.ToString()));
                sb.AppendLine("Tipo WebService: DownloadNFe");
                throw new ServicoException(sb.ToString());
            }

            try
            {
                // Loads the certificate only to surface access errors now, with its name in the
                // message; RealizarDownloadNFe loads it again for the actual call.
                new CertificadoX509().ObterCertificadoX509(certificado);
            }
            catch (System.Exception ex)
            {
                throw new ServicoException(
                    string.Format(
                        "Nao foi possivel acessar o certificadoX509 \"{0}\" em LOCAL_MACHINE\\nMy. Mensagem: {1} {2}",
                        certificado.Nome,
                        ex.Message,
                        ex.StackTrace));
            }
        }
        #endregion SetaDados

        #endregion Métodos Privados
    }
}
