/*
 * Wraps a Unity container that maps repository, factory and processor interfaces to their
 * implementations, plus one NHibernate session opened per Registry and registered as an instance.
 * Callers create a Registry and call ObterDependencia for each interface they need. Dispose
 * disposes the container.
 */
using Unity;
using MelleVik.Aplicacao.NFSe;
using MelleVik.Aplicacao.Processador;
using MelleVik.Infraestrutura.Persistencia;
using MelleVik.Modelo.Fabricas;
using MelleVik.Modelo.Infraestrutura.Fabricas;
using MelleVik.Modelo.Infraestrutura.Repositorios;
using MelleVik.Modelo.Repositorios;
using NHibernate;


namespace MelleVik.Aplicacao.ServicoWCF
{
    public class Registry : System.IDisposable
    {
        private readonly IUnityContainer container;

        public Registry()
        {
            try
            {
                container = new UnityContainer();

                // The session is opened right away, so a bad connection setting fails in the
                // constructor; being a registered instance, the same session object serves every
                // resolve that needs one.
                container.RegisterInstance(NHibernateHelper.GetSessionFactory().OpenSession());

                IniciarContainer();
            }
            catch (System.Exception ex)
            {
                // Any failure, including the ApplicationException from IniciarContainer, is
                // reported with the database configuration message plus the inner exception's
                // message.
                if (container != null)
                    container.Dispose();

                throw new System.ApplicationException("Erro: configuração da conexão com banco de dados não está válida.\n" + ex.Message + "-" + (ex.InnerException != null ? ex.InnerException.Message : string.Empty));
            }
        }

        /// <summary>
        /// RegisterType without a lifetime manager makes Unity build a new instance on every
        /// resolve.
        /// </summary>
        public void IniciarContainer()
        {
            try
            {
                container.RegisterType<IRepositorioLote, RepositorioLote>();
                container.RegisterType<IRepositorioEmitente, RepositorioEmitente>();
                container.RegisterType<IRepositorioWebService, RepositorioWebService>();

                container.RegisterType<IFabricaCertificado, FabricaCertificado>();
                container.RegisterType<IFabricaEmitente, FabricaEmitente>();
                container.RegisterType<IFabricaLote, FabricaLote>();
                container.RegisterType<IFabricaNotaFiscal, FabricaNotaFiscal>();
                container.RegisterType<IFabricaWebService, FabricaWebService>();

                container.RegisterType<IProcessadorLote, ProcessadorLote>();

                container.RegisterType<IRepositorioLoteNFSe, RepositorioLoteNFSe>();
                container.RegisterType<IRepositorioWebServiceNFSe, RepositorioWebServiceNFSe>();
                container.RegisterType<IRepositorioSql, RepositorioSql>();
                container.RegisterType<IRepositorioFirebird, RepositorioFirebird>();

                container.RegisterType<IRepositorioConfigDanfe, RepositorioConfigDanfe>();
                container.RegisterType<IRepositorioLog, RepositorioLog>();
                container.RegisterType<IRepositorioConfigDanfse, RepositorioConfigDanfse>();
                container.RegisterType<IRepositorioWebServiceNFSeXml, RepositorioWebServiceNFSeXml>();
                container.RegisterType<IRepositorioNotaServico, RepositorioNotaServico>();
            }
            catch (System.Exception ex)
            {
                throw new System.ApplicationException("Erro ao iniciar container: " + System.Environment.NewLine + "-" + ex.Message);
            }
        }

        public virtual T ObterDependencia<T>()
        {
            // An interface with no mapping and no resolvable constructor makes Unity throw a
            // ResolutionFailedException.
            return container.Resolve<T>();
        }

        public void Dispose()
        {
            container.Dispose();
        }
    }
}
