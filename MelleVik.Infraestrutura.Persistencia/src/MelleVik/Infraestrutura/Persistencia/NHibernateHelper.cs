/*
 * Builds the process's single NHibernate session factory once, in the static constructor. It reads
 * hibernate.cfg.xml from the application base directory, detects the database type, decrypts the
 * connection string and loads the fluent maps. Tipo must be set first, because each map
 * constructor reads it to choose identity columns or Firebird generators.
 */
using System;

using NHibernate;
using NHibernate.Cfg;

using FluentNHibernate.Cfg;
using FluentNHibernate.Cfg.Db;

using MelleVik.Infraestrutura.Persistencia.Mapeamento;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Infraestrutura.Persistencia
{
    public class NHibernateHelper
    {
        private const string ChavePublica = "<chave-criptografia>";

        private static readonly ISessionFactory SessionFactory;

        public static TipoBanco Tipo { get; private set; }

        private NHibernateHelper()
        { }

        static NHibernateHelper()
        {
            var config = new Configuration();
            string caminhoConfiguracoes = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "hibernate.cfg.xml");

            config.Configure(caminhoConfiguracoes);

            VerificarTipoBanco(config);

            SessionFactory = CreateSessionFactory(config);
        }

        public static ISessionFactory GetSessionFactory()
        {
            return SessionFactory;
        }

        private static ISessionFactory CreateSessionFactory(Configuration config)
        {
            try
            {
                // AddFromAssemblyOf<WebServiceMap> loads every fluent map in that assembly. The
                // stored connection string is TDES-encrypted and is replaced by its decrypted form
                // before the factory is built.
                var ret = Fluently
                                .Configure(config)
                                .Mappings(m => m.FluentMappings.AddFromAssemblyOf<WebServiceMap>())
                                .ExposeConfiguration(c => c.SetProperty("connection.connection_string", Utils.Criptografia.TDES.Decrypt(config.GetProperty("connection.connection_string"), ChavePublica))).BuildSessionFactory();
                return ret;
            }
            catch (Exception ex)
            {
                // Keeps the message of the deepest exception at most two levels down. For outer,
                // inner and inner-inner exceptions, the inner-inner message is used. Thrown from
                // the static constructor, it surfaces inside a TypeInitializationException.
                throw new ApplicationException(ex.InnerException != null ? ex.InnerException.InnerException != null ? ex.InnerException.InnerException.Message : ex.InnerException.Message : ex.Message);
            }
        }

        private static void VerificarTipoBanco(Configuration cfg)
        {
            var driver_classe = cfg.GetProperty("connection.driver_class");

            // The match is case-sensitive. A driver class containing neither text leaves Tipo at
            // its default value.
            if (driver_classe.Contains("Sql"))
                Tipo = TipoBanco.SqlServer;
            else if (driver_classe.Contains("Firebird"))
                Tipo = TipoBanco.Firebird;
        }
    }
}
