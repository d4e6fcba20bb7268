/*
 * ConfiguracaoHost holds the service host's address, port and name, its start mode, a SEFAZ time
 * offset and proxy settings, all persisted with XmlSerializer. The file NomeArquivoConfig is a
 * relative name, so it resolves against the process's current directory. ObterConfiguracao and
 * ObterConfiguracaoServico create a default file when none exists, deserialize the file into a
 * temporary instance and copy its values into this instance through SetarConfiguracao.
 * SalvarConfiguracao writes the instance back to disk. Validar fills MensagemValidacao and is also
 * run whenever EnderecoCompletoHost is read. Static helpers keep the NHibernate configuration file
 * in the current directory with a backup copy in the user's ApplicationData folder, and write
 * debug XML files when FlagDebug is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace MelleVik.Modelo.Entidades
{
    [XmlRoot]
    public class ConfiguracaoHost
    {
        /// <summary>
        /// This is a relative name, so both loading and saving depend on the process's current
        /// directory at the time of the call.
        /// </summary>
        public const string NomeArquivoConfig = "IxviniaServicoNFeConfig.xml";
        private const string NomeArquivoHibernate = "hibernate.cfg.xml";
        /// <summary>
        /// Backing field shared by TempoAjusteSefaz and TempoAjusteSefazTicks, so both views always
        /// show the same value.
        /// </summary>
        private TimeSpan tempoAjusteSefaz;

        /// <summary>
        /// XmlSerializer stores these values by member name, for example "Servico", not by number.
        /// </summary>
        public enum TipoExecucao
        {
            [XmlEnum]
            Aplicacao = 0,
            [XmlEnum]
            Servico = 1,
            // Valores acrescentados (nunca renumerar): nomes usados pelas outras partes.
            CONSOLE_FILE = 2
        }

        #region Propriedades XML

        /// <summary>
        /// This is the roaming ApplicationData folder of the account running the process, so its
        /// location depends on that account.
        /// </summary>
        [XmlIgnore]
        public static string DiretorioConfiguracao
        {
            get
            {
                var dirConfig = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

                return dirConfig;
            }
        }
        [XmlElement]
        public string EnderecoHost { get; set; }
        /// <summary>
        /// A freshly created default file holds 0 here, which Validar rejects.
        /// </summary>
        [XmlElement]
        public int Porta { get; set; }
        [XmlElement]
        public string NomeHost { get; set; }
        /// <summary>
        /// Not persisted; Validar rebuilds this list on each call.
        /// </summary>
        [XmlIgnore]
        public List<string> MensagemValidacao { get; set; }
        [XmlElement]
        public bool IniciarAutomatico { get; set; }
        [XmlElement]
        public TipoExecucao TipoAplicacao { get; set; }
        /// <summary>
        /// Excluded from the XML; the value is persisted through TempoAjusteSefazTicks instead.
        /// </summary>
        [XmlIgnore]
        public TimeSpan TempoAjusteSefaz
        {
            get
            {
                return this.tempoAjusteSefaz;
            }
            set
            {
                this.tempoAjusteSefaz = value;
            }
        }
        /// <summary>
        /// Written under the element name TempoAjusteSefaz as ticks; for example, 90 seconds is
        /// stored as 900000000 (90 × 10,000,000).
        /// </summary>
        [XmlElement("TempoAjusteSefaz")]
        public long TempoAjusteSefazTicks
        {
            get
            {
                return this.tempoAjusteSefaz.Ticks;
            }
            set
            {
                this.tempoAjusteSefaz = new TimeSpan(value);
            }
        }
        [XmlElement]
        public DateTime DataHoraSefaz { get; set; }

        [XmlElement]
        public ConfiguracaoProxy ConfiguracaoWebProxy { get; set; }

        #endregion

        #region Propriedades

        /// <summary>
        /// Static, so XmlSerializer skips it and its value is shared by every instance.
        /// SalvarXmlFuncaoDebug only writes files while it is true.
        /// </summary>
        [XmlIgnore]
        public static bool FlagDebug;

        [XmlIgnore]
        public string EnderecoCompletoHost
        {
            get
            {
                if (Validar())
                {
                    var enderecoCompleto = new System.Text.StringBuilder();
                    enderecoCompleto.Append(this.EnderecoHost);                    
                    enderecoCompleto.Append(":");
                    enderecoCompleto.Append(this.Porta);
                    enderecoCompleto.Append("/");
                    enderecoCompleto.Append(this.NomeHost);

                    return enderecoCompleto.ToString();
                }
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Working copy; the path follows the current directory, so it changes if that directory
        /// changes.
        /// </summary>
        private static string NomeCompletoArquivoConfigHibernate
        {
            get
            {
                var nomeArquivo = Environment.CurrentDirectory + @"\" + ConfiguracaoHost.NomeArquivoHibernate;
                return nomeArquivo;
            }
        }

        /// <summary>
        /// Backup copy in the ApplicationData folder.
        /// </summary>
        private static string NomeCompletoArquivoConfigHibernateBackup
        {
            get
            {
                var nomeArquivo = DiretorioConfiguracao + @"\" + ConfiguracaoHost.NomeArquivoHibernate;
                return nomeArquivo;
            }
        }
        #endregion

        #region Construtores

        public ConfiguracaoHost()
        {
            // XmlSerializer also runs this constructor, so deserialized instances get a list as
            // well.
            MensagemValidacao = new List<string>();
        }

        #endregion

        #region Métodos

        public bool Validar()
        {
            // Covers a list that was set to null from outside.
            if (this.MensagemValidacao == null)
                this.MensagemValidacao = new List<string>();

            this.MensagemValidacao.Clear();

            if (string.IsNullOrEmpty(this.EnderecoHost))
            {
                this.MensagemValidacao.Add("É necessário informar o endereço em que o serviço (host) será executado");
            }
            else
            {
                // Only one trailing '/' is removed per call, so "srv//" becomes "srv/".
                // EnderecoHost is changed even when other checks fail.
                char ultimoCaractere = this.EnderecoHost.Last();

                if (ultimoCaractere == '/')
                {
                    this.EnderecoHost = this.EnderecoHost.Substring(0, this.EnderecoHost.Length - 1);
                }
            }

            // Only zero is rejected; any other int value passes.
            if (this.Porta == 0)
            {
                this.MensagemValidacao.Add("É necessário informar a porta em que será executado o serviço (Host)");
            }

            if (string.IsNullOrEmpty(this.NomeHost))
            {
                this.MensagemValidacao.Add("É necessário informar o nome do serviço (host)");
            }

            return this.MensagemValidacao.Count == 0;
        }

        /// <summary>
        /// Reads NomeArquivoConfig and first writes a default file if none exists. Loaded values
        /// are copied into this instance and this is returned. Any failure, including the exception
        /// thrown inside, is caught by the outer handler, which closes the reader and writer and
        /// rethrows it.
        /// </summary>
        public ConfiguracaoHost ObterConfiguracao()
        {
            // Declared outside the try block so the outer catch can close them.
            XmlReader reader = null;
            XmlWriter writer = null;
            try
            {
                var serializer = new XmlSerializer(typeof(ConfiguracaoHost));
                // The default file holds default values (null strings, Porta 0, Aplicacao, a zero
                // offset), so a first run loads a configuration that fails Validar.
                if (!File.Exists(NomeArquivoConfig))
                {
                    using (writer = XmlWriter.Create(NomeArquivoConfig))
                    {
                        var configuracao = new ConfiguracaoHost();
                        serializer.Serialize(writer, configuracao);
                        writer.Close();
                    }
                }

                using (reader = XmlReader.Create(NomeArquivoConfig))
                {
                    // Any error while deserializing, closing or copying becomes a generic
                    // Exception with a fixed message, which the outer catch then rethrows.
                    try
                    {                        
                        var arquivoConfiguracoes = (ConfiguracaoHost)serializer.Deserialize(reader);
                        reader.Close();

                        // Values are copied into this instance rather than returning the
                        // deserialized one, so callers holding this instance see the loaded
                        // values.
                        this.SetarConfiguracao(arquivoConfiguracoes);
                        return this;
                    }
                    catch (Exception)
                    {
                        throw new Exception("Falha ao carregar o arquivo de configuração. Devido a alterações incorretas no arquivo.");
                    }
                }
            }
            catch (Exception)
            {               
                if (writer != null) writer.Close();
                if (reader != null) reader.Close();

                // Rethrows without resetting the stack trace.
                throw;
            }
        }

        /// <summary>
        /// Same create, load and copy flow as ObterConfiguracao, but using the path the caller
        /// supplies.
        /// </summary>
        public ConfiguracaoHost ObterConfiguracaoServico(string nomeCompletoArquivo)
        {
            XmlReader reader = null;
            XmlWriter writer = null;
            try
            {
                var serializer = new XmlSerializer(typeof(ConfiguracaoHost));
                if (!File.Exists(nomeCompletoArquivo))
                {
                    using (writer = XmlWriter.Create(nomeCompletoArquivo))
                    {
                        var configuracao = new ConfiguracaoHost();
                        serializer.Serialize(writer, configuracao);
                        writer.Close();
                    }
                }
                using (reader = XmlReader.Create(nomeCompletoArquivo))
                {
                    try
                    {
                        var arquivoConfiguracoes = (ConfiguracaoHost)serializer.Deserialize(reader);
                        reader.Close();

                        this.SetarConfiguracao(arquivoConfiguracoes);

                        return this;
                    }
                    catch (Exception)
                    {
                        throw new Exception("Falha ao carregar o arquivo de configuração. Devido a alterações incorretas no arquivo.");
                    }
                }
            }
            catch (Exception)
            {
                if (writer != null) writer.Close();
                if (reader != null) reader.Close();

                throw;
            }
        }

        /// <summary>
        /// Copies every persisted property; the offset goes through the ticks property, and
        /// ConfiguracaoWebProxy is shared by reference, not copied. MensagemValidacao is left
        /// untouched.
        /// </summary>
        private void SetarConfiguracao(ConfiguracaoHost arquivoConfiguracoes)
        {
            this.NomeHost = arquivoConfiguracoes.NomeHost;
            this.Porta = arquivoConfiguracoes.Porta;
            this.EnderecoHost = arquivoConfiguracoes.EnderecoHost;
            this.IniciarAutomatico = arquivoConfiguracoes.IniciarAutomatico;
            this.TipoAplicacao = arquivoConfiguracoes.TipoAplicacao;
            this.TempoAjusteSefazTicks = arquivoConfiguracoes.TempoAjusteSefazTicks;
            this.DataHoraSefaz = arquivoConfiguracoes.DataHoraSefaz;
            this.ConfiguracaoWebProxy = arquivoConfiguracoes.ConfiguracaoWebProxy;
        }

        /// <summary>
        /// Overwrites NomeArquivoConfig in the current directory with this instance's values.
        /// </summary>
        public void SalvarConfiguracao()
        {
            using (var writer = XmlWriter.Create(NomeArquivoConfig))
            {
                if (writer != null)
                {
                    var serializer = new XmlSerializer(typeof(ConfiguracaoHost));
                    var nameSpaces = new XmlSerializerNamespaces();
                    // An empty prefix and namespace stop the serializer from adding the default
                    // xsi and xsd declarations on the root element.
                    nameSpaces.Add(string.Empty, string.Empty);
                    serializer.Serialize(writer, this, nameSpaces);
                    writer.Flush();
                    writer.Close();
                }
            }
        }

        /// <summary>
        /// Four cases: if neither file exists, a default is written to both; if only the backup
        /// exists, the working copy is restored from it; if only the working copy exists, it is
        /// copied to the backup; if both exist, nothing happens. Each File.Copy targets a file just
        /// checked to be missing.
        /// </summary>
        public static void VerificarArquivoConfigHibernateExiste()
        {
            var nomeArquivoBackup = DiretorioConfiguracao + @"\" + ConfiguracaoHost.NomeArquivoHibernate;
            try
            {
                // The ApplicationData folder must exist before a backup can be written or copied
                // into it.
                CriarDiretorio(DiretorioConfiguracao);

                if (!File.Exists(NomeCompletoArquivoConfigHibernate) && !File.Exists(nomeArquivoBackup))
                {
                    SalvarArquivoPadraoHibernate(NomeCompletoArquivoConfigHibernate, nomeArquivoBackup);
                }
                else if (!File.Exists(NomeCompletoArquivoConfigHibernate) && File.Exists(nomeArquivoBackup))
                {
                    File.Copy(nomeArquivoBackup, NomeCompletoArquivoConfigHibernate);
                }
                else if (!File.Exists(nomeArquivoBackup))
                {
                    File.Copy(NomeCompletoArquivoConfigHibernate, nomeArquivoBackup);
                }
            }
            catch (Exception e)
            {
                // The inner message and stack trace are folded into the new exception's text.
                throw new ApplicationException(String.Format("Erro ao alterar arquivo do NHibernate.{0}{1}{2}", e.Message, Environment.NewLine, e.StackTrace));
            }
        }

        private static void CriarDiretorio(string caminhoDiretorio)
        {
            if (!Directory.Exists(caminhoDiretorio))
            {
                Directory.CreateDirectory(caminhoDiretorio);
            }
        }

        /// <summary>
        /// Writes a fixed SQL Server configuration with a built-in connection string to both paths.
        /// XDocument.Parse runs first, so malformed text throws before any file is written.
        /// </summary>
        private static void SalvarArquivoPadraoHibernate(string nomeArquivo, string nomeArquivoBackup)
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            sb.AppendLine("    <hibernate-configuration  xmlns=\"urn:nhibernate-configuration-2.2\" >");
            sb.AppendLine("        <session-factory>");
            sb.AppendLine("         <property name=\"connection.provider\">NHibernate.Connection.DriverConnectionProvider</property>");
            sb.AppendLine("         <property name=\"connection.driver_class\">NHibernate.Driver.SqlClientDriver</property>");
            sb.AppendLine("         <property name=\"connection.connection_string\">niPCr8LAOpOZ5DwlyXQGyY1r8mYG6Cx1mym9OaAY0jJ8e3wGiT2BwIRWEa/Xmx2HUNzQIiJftS4UhMaS0+RfoxVpUsEvxsuPVFxA9gXKx/oArFP9SeVLefO2zswpJIkICb1FHmD+o4h0rFjjDJ7uMQ==</property>");
            sb.AppendLine("         <property name=\"command_timeout\">60</property>");
            sb.AppendLine("         <property name=\"dialect\">NHibernate.Dialect.MsSql2005Dialect</property>");
            sb.AppendLine("         <property name=\"adonet.batch_size\">10</property>");
            sb.AppendLine("         <property name=\"show_sql\">true</property>");
            sb.AppendLine("         <property name=\"proxyfactory.factory_class\">NHibernate.Bytecode.DefaultProxyFactoryFactory, NHibernate</property>");
            sb.AppendLine("       </session-factory>");
            sb.AppendLine("    </hibernate-configuration>");

            XDocument xdoc = XDocument.Parse(sb.ToString());
            xdoc.Save(nomeArquivo);
            xdoc.Save(nomeArquivoBackup);
        }

        /// <summary>
        /// Same two-file write as the default configuration, but with the Firebird driver and
        /// dialect and the connection string passed in.
        /// </summary>
        public static void SalvarArquivoHibernateFirebird(string nomeArquivo, string nomeArquivoBackup, string stringconexao)
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            sb.AppendLine("    <hibernate-configuration  xmlns=\"urn:nhibernate-configuration-2.2\" >");
            sb.AppendLine("     <session-factory>");
            sb.AppendLine("       <property name=\"connection.provider\">NHibernate.Connection.DriverConnectionProvider</property>");
            sb.AppendLine("       <property name=\"adonet.batch_size\">10</property>");
            sb.AppendLine("       <property name=\"proxyfactory.factory_class\">NHibernate.Bytecode.DefaultProxyFactoryFactory, NHibernate</property>");
            sb.AppendLine("       <property name=\"connection.driver_class\">NHibernate.Driver.FirebirdClientDriver</property>");
            sb.AppendLine("       <property name=\"connection.isolation\">ReadCommitted</property>");
            // SecurityElement.Escape keeps the connection string valid XML text, so "a&b" is
            // written as "a&amp;b".
            sb.AppendLine(string.Format("       <property name=\"connection.connection_string\">{0}</property>", System.Security.SecurityElement.Escape(stringconexao)));
            sb.AppendLine("       <property name=\"show_sql\">false</property>");
            sb.AppendLine("       <property name=\"dialect\">NHibernate.Dialect.FirebirdDialect</property>");
            sb.AppendLine("       <property name=\"use_outer_join\">true</property>");
            sb.AppendLine("       <property name=\"command_timeout\">444</property>");
            sb.AppendLine("       <property name=\"query.substitutions\">true 1, false 0, yes 1, no 0</property>");
            sb.AppendLine("     </session-factory>");
            sb.AppendLine("    </hibernate-configuration>");

            XDocument xdoc = XDocument.Parse(sb.ToString());
            xdoc.Save(nomeArquivo);
            xdoc.Save(nomeArquivoBackup);
        }

        /// <summary>
        /// Identical to the default SQL Server configuration except that the connection string
        /// comes from the caller and is escaped for XML.
        /// </summary>
        private static void SalvarArquivoHibernateSql(string nomeArquivo, string nomeArquivoBackup, string stringConexao)
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            sb.AppendLine("    <hibernate-configuration  xmlns=\"urn:nhibernate-configuration-2.2\" >");
            sb.AppendLine("        <session-factory>");
            sb.AppendLine("         <property name=\"connection.provider\">NHibernate.Connection.DriverConnectionProvider</property>");
            sb.AppendLine("         <property name=\"connection.driver_class\">NHibernate.Driver.SqlClientDriver</property>");
            sb.AppendLine(string.Format("         <property name=\"connection.connection_string\">{0}</property>", System.Security.SecurityElement.Escape(stringConexao)));
            sb.AppendLine("         <property name=\"command_timeout\">60</property>");
            sb.AppendLine("         <property name=\"dialect\">NHibernate.Dialect.MsSql2005Dialect</property>");
            sb.AppendLine("         <property name=\"adonet.batch_size\">10</property>");
            sb.AppendLine("         <property name=\"show_sql\">true</property>");
            sb.AppendLine("         <property name=\"proxyfactory.factory_class\">NHibernate.Bytecode.DefaultProxyFactoryFactory, NHibernate</property>");
            sb.AppendLine("       </session-factory>");
            sb.AppendLine("    </hibernate-configuration>");

            XDocument xdoc = XDocument.Parse(sb.ToString());
            xdoc.Save(nomeArquivo);
            xdoc.Save(nomeArquivoBackup);
        }

        /// <summary>
        /// Writes the working copy and the ApplicationData backup; any TipoBanco other than
        /// SqlServer or Firebird writes nothing.
        /// </summary>
        public static void SalvarArquivoHibernate(string stringConexao, TipoBanco tipo)
        {
            var caminhoBase = Environment.CurrentDirectory ?? "";
            if (!Directory.Exists(caminhoBase)) Directory.CreateDirectory(caminhoBase);

            if (tipo == TipoBanco.SqlServer)
            {
                SalvarArquivoHibernateSql(NomeCompletoArquivoConfigHibernate, NomeCompletoArquivoConfigHibernateBackup, stringConexao);
            }
            else if (tipo == TipoBanco.Firebird)
            {
                SalvarArquivoHibernateFirebird(NomeCompletoArquivoConfigHibernate, NomeCompletoArquivoConfigHibernateBackup, stringConexao);
            }
        }

        /// <summary>
        /// Does nothing unless FlagDebug is set. Otherwise it writes conteudoXml to a Debug
        /// subfolder of the application base directory, overwriting a file of the same name, and
        /// swallows every error so the caller is never interrupted.
        /// </summary>
        public static void SalvarXmlFuncaoDebug(string nomeXml, string conteudoXml)
        {
            if (!FlagDebug)
                return;

            try
            {
                var caminhoBase = System.AppDomain.CurrentDomain.BaseDirectory + @"\Debug";
                if (!Directory.Exists(caminhoBase)) Directory.CreateDirectory(caminhoBase);

                var nomeCompletoArquivo = caminhoBase + @"\" + nomeXml;
                System.IO.File.WriteAllText(nomeCompletoArquivo, conteudoXml);
            }
            catch { }
        }

        #endregion
    }
}
