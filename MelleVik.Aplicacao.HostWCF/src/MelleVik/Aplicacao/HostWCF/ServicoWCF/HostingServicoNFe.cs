/*
 * Hosts the NFe WCF service inside this process and, on request, opens the local firewall for it.
 * A caller supplies a ConfiguracaoHost and then calls IniciarServico. That call copies settings
 * into static members of IxviniaServicoNFe2, builds a ServiceHost on the configured URL and opens
 * it. The host has a SOAP endpoint at the base address, a web endpoint under "Web" and a metadata
 * endpoint under "mex". The host's Opened and Closed events are forwarded as AfterServiceStart and
 * AfterServiceStop. PararServico aborts the host, and CriarRegrasFirewall adds program and port
 * exceptions through ControlerFirewall.
 */
using System;
using System.Text;
using System.ServiceModel.Description;
using MelleVik.Aplicacao.ServicoWCF;
using System.ServiceModel;
using System.Windows.Forms;
using MelleVik.Aplicacao;
using MelleVik.Modelo.Entidades;
using System.Security.Permissions;
using System.ServiceModel.Channels;



namespace MelleVik.Aplicacao.HostWCF.ServicoWCF
{
    /// <summary>
    /// These link demands take effect only under a host that enforces host protection. They mark
    /// the type as touching shared state, process management and every protected resource.
    /// </summary>
    [HostProtection(SecurityAction.LinkDemand, SharedState = true, SelfAffectingProcessMgmt = true)]
    [HostProtection(SecurityAction.LinkDemand, Resources = HostProtectionResource.All)]   
    public class HostingServicoNFe
    {
        public delegate void EventoServico();

        /// <summary>
        /// Raised from the host's Opened event during ServiceHost.Open, so it runs on the thread
        /// calling IniciarServico before that call returns.
        /// </summary>
        public event EventoServico AfterServiceStart;

        /// <summary>
        /// Raised from the host's Closed event, which also fires after the Abort in PararServico.
        /// </summary>
        public event EventoServico AfterServiceStop;
        
        private ConfiguracaoHost _configuracaoHost;

        /// <summary>
        /// Stays referenced after the host closes or aborts. IniciarServico replaces it unless it
        /// is still Opened.
        /// </summary>
        private ServiceHost ServiceHostNFe;

        /// <summary>
        /// Rejects a null or empty address at once; the URL's syntax is checked only later, when it
        /// is parsed.
        /// </summary>
        public HostingServicoNFe(ConfiguracaoHost configuracaoHost) 
        {
            _configuracaoHost = configuracaoHost;
            if (string.IsNullOrEmpty(_configuracaoHost.EnderecoCompletoHost))
            {
                throw new ApplicationException("O parametro endereço(url) do serviço deve estar preenchido");
            }
   
        }
    	
        /// <summary>
        /// Leaves the configuration null, so AplicarConfiguracoes must run before IniciarServico or
        /// CriarRegrasFirewall, which otherwise fail on the missing configuration.
        /// </summary>
        public HostingServicoNFe()
        {
           
        }

        /// <summary>
        /// Takes the configuration without the address check the other constructor makes. An empty
        /// address only surfaces later, as the invalid-URL error.
        /// </summary>
        public void AplicarConfiguracoes(ConfiguracaoHost configuracaoHost)
        {
            _configuracaoHost = configuracaoHost;
        }

        #region Firewall

        /// <summary>
        /// Acts only when the firewall is on. A single name check covers both rules: once any rule
        /// name contains "HostNFe", neither rule is added again.
        /// </summary>
        private static void AcessoFirewall(Uri urlServico)
        {
            try
            {
                if (ControlerFirewall.FirewallAtivo())
                {
                    //Verificar regras já existentes
                    string Caminho = string.Format(@"{0}",Application.ExecutablePath);
                    bool ExisteRegra =  ControlerFirewall.ChecarExistenciaRegra("HostNFe");

                    if (!ExisteRegra)
                    {

                        // Lets the running executable accept connections from the local subnet
                        // over any IP version.
                        ControlerFirewall.AuthorizeApplication
                        (
                        "HostNFe",
                        Caminho,
                        NetFwTypeLib.NET_FW_SCOPE_.NET_FW_SCOPE_LOCAL_SUBNET,
                        NetFwTypeLib.NET_FW_IP_VERSION_.NET_FW_IP_VERSION_ANY
                        );

                        ControlerFirewall.GloballyOpenPort
                        (
                        "HostNFe",
                        urlServico.Port,
                        NetFwTypeLib.NET_FW_SCOPE_.NET_FW_SCOPE_LOCAL_SUBNET,
                        NetFwTypeLib.NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP,
                        NetFwTypeLib.NET_FW_IP_VERSION_.NET_FW_IP_VERSION_ANY
                        );
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException(@"Erro ao aplicar regras de liberação no firewall." + 
                    Environment.NewLine + ex.Message);
            }
        }
        #endregion

        public void IniciarServico()
        {
            try
            {
                // Returns early for an already opened host. A host in any other state, including
                // one aborted by PararServico, is replaced by a new one below.
                if (ServiceHostNFe != null)
                    if (ServiceHostNFe.State == CommunicationState.Opened)
                        return;

                Uri urlServico = null;

                try
                {
                    urlServico = new Uri(_configuracaoHost.EnderecoCompletoHost);
                }
                catch (UriFormatException)
                {
                    throw new ApplicationException("Endereço(url) do serviço está inválido.");
                }

                Uri[] urlBase = { urlServico };

                // These static members are how the configuration reaches IxviniaServicoNFe2, whose
                // instances WCF creates itself from the type passed to ServiceHost below.
                IxviniaServicoNFe2.tempoAjusteSefaz = _configuracaoHost.TempoAjusteSefaz;

                IxviniaServicoNFe2.proxy = _configuracaoHost.ConfiguracaoWebProxy;

                // Runs before Open, so the version and build date are set before any request can
                // arrive.
                GetVersao();

                ServiceHostNFe = new ServiceHost(typeof(IxviniaServicoNFe2), urlBase);

                // No role-based principal is attached and anonymous Windows logons are allowed, in
                // line with the unsecured bindings below.
                ServiceHostNFe.Authorization.PrincipalPermissionMode = System.ServiceModel.Description.PrincipalPermissionMode.None;
                ServiceHostNFe.Credentials.WindowsAuthentication.AllowAnonymousLogons = true;

                //Events
                ServiceHostNFe.Faulted += new EventHandler(ServiceHostNFe_Faulted);
                ServiceHostNFe.Opened += new EventHandler(ServiceHost_Opened);
                ServiceHostNFe.Closed += new EventHandler(ServiceHost_Closed);

                BasicHttpBinding binding1;
                // SOAP binding with neither transport nor message security, used for the endpoint
                // at the base address.
                binding1 = new BasicHttpBinding(BasicHttpSecurityMode.None);
                binding1.Namespace = "http://MelleVik.WebServices/IxviniaServicoNFe";
                binding1.TextEncoding = System.Text.Encoding.UTF8;
                // Exact: only the configured host name (Mono otherwise listens on every address).
                binding1.HostNameComparisonMode = HostNameComparisonMode.Exact;

                // Quotas and message sizes are raised to int.MaxValue so that large XML payloads
                // are not rejected by the default limits.
                binding1.ReaderQuotas.MaxStringContentLength = int.MaxValue;
                binding1.ReaderQuotas.MaxArrayLength = int.MaxValue;
                binding1.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
                binding1.ReaderQuotas.MaxDepth = int.MaxValue;
                binding1.MaxBufferPoolSize = int.MaxValue;
                binding1.MaxBufferSize = int.MaxValue;
                binding1.MaxReceivedMessageSize = int.MaxValue;

                // Binding for the endpoint at base URL plus "Web". Streamed transfer passes
                // message bodies through without buffering them whole.
                WebHttpBinding binding2 = new WebHttpBinding();
                binding2.UseDefaultWebProxy = true;
                binding2.Namespace = "http://MelleVik.WebServices/IxviniaServicosNFe";
                binding2.AllowCookies = true;
                binding2.HostNameComparisonMode = HostNameComparisonMode.Exact;
               

                binding2.ReaderQuotas.MaxStringContentLength = int.MaxValue;
                binding2.ReaderQuotas.MaxArrayLength = int.MaxValue;
                binding2.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
                binding2.ReaderQuotas.MaxDepth = int.MaxValue;
                binding2.MaxBufferPoolSize = int.MaxValue;
                binding2.MaxBufferSize = int.MaxValue;
                binding2.MaxReceivedMessageSize = int.MaxValue;              
                binding2.TransferMode = TransferMode.Streamed;

                WebHttpBehavior webBehavior = new WebHttpBehavior();


                ServiceEndpoint Web = ServiceHostNFe.AddServiceEndpoint(typeof(MelleVik.Aplicacao.ServicoWCF.IIxviniaServicoDPEC),
                binding2,
                "Web");
                Web.Behaviors.Add(webBehavior);

                // "mex" comes before "": Mono hands /mex to the "" listener when it is added after it.
                CustomBinding bindingMex = new CustomBinding(MetadataExchangeBindings.CreateMexHttpBinding());
                // Uses the same Exact host-name comparison as the other two endpoints.
                bindingMex.Elements.Find<HttpTransportBindingElement>().HostNameComparisonMode = HostNameComparisonMode.Exact;
                ServiceHostNFe.AddServiceEndpoint(
                typeof(IMetadataExchange),
                bindingMex,
                "mex");

                // SOAP endpoint for IIxviniaServicoNFe at the base address itself.
                ServiceEndpoint sE = ServiceHostNFe.AddServiceEndpoint(typeof(IIxviniaServicoNFe), binding1, "");
                // The Mono.Runtime type exists only under Mono, so ComportamentoRpcMono is
                // attached only there.
                if (Type.GetType("Mono.Runtime") != null)
                    sE.Behaviors.Add(new ComportamentoRpcMono());

                ServiceMetadataBehavior sB = new ServiceMetadataBehavior();
                // Serves the service metadata on HTTP GET, for example at the base address with
                // ?wsdl.
                sB.HttpGetEnabled = true;
                // Mono's MetadataExporter has no PolicyVersion.
                typeof(MetadataExporter).GetProperty("PolicyVersion")?.SetValue(sB.MetadataExporter, System.ServiceModel.Description.PolicyVersion.Policy12);

                ServiceHostNFe.Description.Behaviors.Add(sB);

                // Open raises Opened and, through it, AfterServiceStart. Any failure here or above
                // is rethrown with the "Erro ao iniciar serviço." prefix.
                ServiceHostNFe.Open();

            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format("Erro ao iniciar serviço. {0}", ex.Message));
            }

        }

        void ServiceHostNFe_Faulted(object sender, EventArgs e)
        {
            try
            {

            }
            catch (Exception ex)
            {
                if(ex.InnerException != null)
                { 

                }

            }
        }

        /// <summary>
        /// Forwards only when a handler is attached, avoiding a call on a null event.
        /// </summary>
        void ServiceHost_Closed(object sender, EventArgs e)
        {
            if (AfterServiceStop != null)
            {
                AfterServiceStop();
            }
        }

        void ServiceHost_Opened(object sender, EventArgs e)
        {
            if (AfterServiceStart != null) {
                AfterServiceStart();
            }
        }

        /// <summary>
        /// Abort ends the host at once without waiting for calls in progress, and still raises
        /// Closed, so AfterServiceStop fires. Without a host it does nothing.
        /// </summary>
        public void PararServico()
        {
            try
            {

                if (ServiceHostNFe == null)
                    return;

               ServiceHostNFe.Abort();                
             
                
            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format("Erro ao parar o serviço. {0}", ex.Message));
            }

        }

        /// <summary>
        /// Can run without starting the service: it only parses the address and applies the
        /// firewall rules. A malformed address becomes the invalid-URL ApplicationException, and
        /// firewall errors arrive already wrapped by AcessoFirewall.
        /// </summary>
        public void CriarRegrasFirewall()
        {
            Uri urlServico = null;

            try
            {
                urlServico = new Uri(_configuracaoHost.EnderecoCompletoHost);
            }
            catch (UriFormatException)
            {
                throw new ApplicationException("Endereço(url) do serviço está inválido.");
            }
            AcessoFirewall(urlServico);
        }

        
        public void GetVersao()
        {
            IxviniaServicoNFe2.VersaoHostNFe =  System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            IxviniaServicoNFe2.VersaoHostNFe = IxviniaServicoNFe2.VersaoHostNFe.Substring(0, IxviniaServicoNFe2.VersaoHostNFe.LastIndexOf("."));
            IxviniaServicoNFe2.DataHostNFe = System.IO.File.GetLastWriteTime(System.Reflection.Assembly.GetExecutingAssembly().Location).ToString("dd/MM/yyyy HH:mm:ss");

        }
    }
}
