/*
 * Sends a distributed-document query XML to the national distribution endpoint using the issuer's
 * configured certificate, and wraps the answer in a ResultDistribuicaoDFe string.
 * ConsultarDistribuicaoDFeXML first reads cUFAutor into siglaEstado, then SetarDados resolves the
 * issuer, certificate, environment and endpoint, and RealizarConsultaDistribuicaoDFe sends the
 * query as received. The steps pass state through instance fields. Failures while reading the XML
 * or resolving data throw to the caller, while failures during the exchange come back as an Erro
 * result.
 */
namespace MelleVik.Aplicacao.ServicoWCF 
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using System.Web;
    using System.Web.Services;
    using System.Xml.XPath;
    using System.Xml.Serialization;
    using MelleVik.Aplicacao.Sefaz;
    using MelleVik.Modelo;
    using MelleVik.Modelo.Entidades;
    using MelleVik.Modelo.Repositorios;
    using System.Xml.Linq;
    using MelleVik.Modelo.Fabricas;

    [WebService(Namespace = "http://MelleVik.WebServices/ConsultaDistribuicaoDFe")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public class ConsultaDistribuicaoDFe : WebServicePadrao
    {
       
        IRepositorioEmitente repositorioEmitente;
        IRepositorioWebService repositorioWebService;
        Emitente emitente;
        Certificado certificado;
        Modelo.Entidades.WebService webService;
        TipoAmbiente tipoAmbiente;
        ConfiguracaoProxy proxy;

        string xmlRetornoConsulta;
        /// <summary>
        /// Raw text of cUFAutor as sent; it is used only in the error message when no endpoint is
        /// found.
        /// </summary>
        string siglaEstado;

        public ConsultaDistribuicaoDFe()
        {
            Registry registry = new Registry();
            repositorioEmitente = registry.ObterDependencia<IRepositorioEmitente>();
            repositorioWebService = registry.ObterDependencia<IRepositorioWebService>();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the repositories are resolved before the
        /// proxy is stored.
        /// </summary>
        public ConsultaDistribuicaoDFe(ConfiguracaoProxy _proxy):this() 
        {
            proxy = _proxy;
        }
        
        /// <summary>
        /// Método responsável pela consulta de distrubuição de documentos fiscais eletrônicos
        /// </summary>
        /// <param name="_cnpjEmitente">CNPJ da empresa emitente</param>
        /// <param name="_nomeCertificado">nome do certificado que foi cadastrado pelo consultorFiscal</param>
        /// <param name="_tipoDeAmbiente">Ambiente (1=Produção, 2=Homologação)</param>
        /// <param name="_xmlConsultaDistribuicaoDFe">Dados da consulta</param>
        /// <returns>string no formato xml contendo o resultado da consulta</returns>
        public string ConsultarDistribuicaoDFeXML(string _cnpjEmitente, string _nomeCertificado, int _tipoDeAmbiente, string _xmlConsultaDistribuicaoDFe) 
        {
            // Must run first because SetarDados receives siglaEstado from it.
            ObterDadosXml(_xmlConsultaDistribuicaoDFe);

            SetarDados(_cnpjEmitente, _nomeCertificado, _tipoDeAmbiente, siglaEstado);

            // The query XML is forwarded unchanged to the endpoint.
            return RealizarConsultaDistribuicaoDFe(_xmlConsultaDistribuicaoDFe);
        }

        /// <summary>
        /// Realizar a consulta de documentos fiscais utilizando distribuicao
        /// </summary>
        /// <param name="_xmlConsultaDistribuicaoDFe"></param>
        /// <returns></returns>
        private string RealizarConsultaDistribuicaoDFe(string _xmlConsultaDistribuicaoDFe)
        {            
            // Every exception, including the one rethrown by the inner catch, ends here as an Erro
            // result with ex.Message.
            try
            {
                OnStartProcessing("Ínicio: Consultar Distribuição de documentos fiscais eletrônicos");

                Sefaz.RetornoDistribuicaoDFe retDistribuicaoDFe = null;
                xmlRetornoConsulta = string.Empty;
                try
                {
                    // The certificate is loaded again for the request, alongside the endpoint URL
                    // and proxy.
                    Sefaz.DistribuicaoDFe distribuicaoDFe = new Sefaz.DistribuicaoDFe(new CertificadoX509().ObterCertificadoX509(certificado), webService.URL, proxy, _xmlConsultaDistribuicaoDFe);

                    OnStartProcessing("Ínicio: Consultar Distribuição de documentos fiscais eletrônicos - Comunicação WebService");
                    retDistribuicaoDFe = distribuicaoDFe.RetDistribuicaoDFe();
                    OnEndProcessing("Fim: Consultar Distribuição de documentos fiscais eletrônicos - Comunicação WebService");
                }
                catch (Exception ex)
                {
                    // Closes the communication stage before rethrowing; the outer catch then
                    // closes the overall stage, so both end notices are sent.
                    OnEndProcessing("Fim: Consultar Distribuição de documentos fiscais eletrônicos - Comunicação WebService");
                    throw new ServicoException(string.Format("Não foi possível realizar a consulta. Mensagem: {0}", ex.Message));
                }

                // Status is Ok whenever the exchange returned, whatever the response content.
                ResultDistribuicaoDFe result = new ResultDistribuicaoDFe(StatusDistribuicaoDFe.Ok, retDistribuicaoDFe.Mensagem, retDistribuicaoDFe.XmlRetorno);
                OnEndProcessing("Fim: Consultar Distribuição de documentos fiscais eletrônicos");

                return result.ToString();
            }
            catch (Exception ex)
            {
                OnEndProcessing("Fim: Consultar Distribuição de documentos fiscais eletrônicos");

                ResultDistribuicaoDFe resultErro = new ResultDistribuicaoDFe(StatusDistribuicaoDFe.Erro, ex.Message, xmlRetornoConsulta);
                return resultErro.ToString();
            }            
        }

        /// <summary>
        /// Setar os dados da consulta realizada
        /// </summary>
        /// <param name="cnpjEmitente"></param>
        /// <param name="nomeCertificado"></param>
        /// <param name="tipoDeAmbiente"></param>
        /// <param name="siglaEstado"></param>
        private void SetarDados(string cnpjEmitente, string nomeCertificado, int tipoDeAmbiente, string siglaEstado)
        {
            emitente = repositorioEmitente.ObterPorCNPJ(cnpjEmitente);

            if (emitente == null) 
                throw new System.Runtime.Remoting.ServerException(string.Format("Nao foi encontrado nenhum emitente com o cnpj {0}", cnpjEmitente));
            #region certificado
            // Exact name match; the first match wins when names repeat.
            certificado = emitente.ListaDeCertificados.Where(x => x.Nome == nomeCertificado).FirstOrDefault();            

            if (certificado == null)
                throw new ServicoException("Nao foi encontrado nenhum Certificado com o nome " + nomeCertificado + " para o emitente: " + emitente.RazaoSocial + " - " + emitente.CNPJ);
            #endregion
            #region ambiente
            // Enum.Parse accepts any numeric string, so a number with no named member is kept as
            // is instead of reaching the catch.
            try { tipoAmbiente = (TipoAmbiente)Enum.Parse(typeof(TipoAmbiente), tipoDeAmbiente.ToString()); }
            catch (Exception ex)
            {
                throw new ServicoException("Nao foi possivel encontrar o tipo de ambiente solicitado, Erro: " + ex.Message + " - " + ex.StackTrace);
            }
            #endregion
            #region webservice
            // The endpoint is national and looked up by environment, service and schema version
            // only; the state plays no part in the lookup.
            webService = repositorioWebService.ObterWebServiceNacional(tipoAmbiente, TipoServico.ConsultaDistribuicaoDFe, TipoWebService.svc_ambos, emitente.VersaoSchema);

            if (webService == null)
            {
                System.Text.StringBuilder msgErroEx = new System.Text.StringBuilder();
                msgErroEx.AppendLine("Nao foi encontrado nenhum WebService com os dados informados:");
                msgErroEx.AppendLine(string.Format("Estado: {0}", siglaEstado));
                msgErroEx.AppendLine(string.Format("Ambiente: {0}", tipoAmbiente.ToString()));
                msgErroEx.AppendLine("Tipo WebService: ConsultaDistribuicaoDFe");

                throw new ServicoException(msgErroEx.ToString());
            }
            #endregion
            // Stores the value passed in, which is the same cUFAutor text read by ObterDadosXml.
            this.siglaEstado = siglaEstado;

            // Obter o certficiado digital  do repositorio de certificados no windows
            try
            {
                // Loads the certificate only to fail early with its name in the message; the
                // result is discarded and loaded again when sending.
                new CertificadoX509().ObterCertificadoX509(certificado);
            }
            catch (Exception exc)
            {
                throw new ServicoException(string.Format("Nao foi possivel acessar o certificadoX509 \"{0}\" em LOCAL_MACHINE\\nMy. Mensagem: {1} {2}", certificado.Nome, exc.Message, exc.StackTrace));
            }
        }

        /// <summary>
        /// Obter dados do XML
        /// </summary>
        /// <param name="_xmlConsultaDistribuicaoDFe"></param>
        private void ObterDadosXml(string _xmlConsultaDistribuicaoDFe)
        {
            // cUFAutor must be a direct child of the root in the NFe namespace and non-empty; its
            // text is kept without further checks.
            XDocument xmlConsulta = XDocument.Parse(_xmlConsultaDistribuicaoDFe);

            XElement elementoCUFAutor = xmlConsulta.Root.Element(XName.Get("{http://www.portalfiscal.inf.br/nfe}cUFAutor"));
            ServicoException.LancarSetNulo(elementoCUFAutor, "Não foi possível encontrar o elemento 'cUFAutor' no xml");

            if (string.IsNullOrEmpty(elementoCUFAutor.Value))
            {
                throw new ServicoException("Não foi enviado o estado na tag 'cUFAutor'.");
            }

            siglaEstado = elementoCUFAutor.Value;
        }

    }

}
