/*
 * Saves the proxy settings as XML in the current directory and loads them back; whenever a proxy
 * is used, Endereco, Usuario and Senha are stored in the file encrypted with TDES.
 * SalvarConfiguracao serializes a shallow copy, so the live object keeps plain text.
 * ObterConfiguracao writes a default file when none exists, deserializes it into a temporary
 * instance and copies its values into this one through SetarConfiguracoes, which decrypts them and
 * clears Criptografado. A loaded object therefore holds plain text and is encrypted again on its
 * next save.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Utils.Criptografia;

namespace MelleVik.Modelo.Entidades
{
    public partial class ConfiguracaoProxy
    {
        private const string NomeArquivoConfig = "IxviniaConfigProxy.xml";
        private const string ChavePrivada = "CHAVE_PRIVADA_PLACEHOLDER";

        /// <summary>
        /// Tells SetarConfiguracoes whether the three text fields read from the file are TDES
        /// ciphertext.
        /// </summary>
        [XmlElement]
        public bool Criptografado { get; set; }


        public void SalvarConfiguracao()
        {
            var caminho = string.Format(@"{0}\{1}", Environment.CurrentDirectory, NomeArquivoConfig);

            // Only the copy's strings are replaced below, so this instance keeps its plain values.
            var copia = (ConfiguracaoProxy)MemberwiseClone();

            // An object already flagged as encrypted is written unchanged, so its fields are not
            // encrypted a second time.
            if (!copia.Criptografado)
            {
                if (UsaProxy)
                {
                    copia.Endereco = TDES.Encrypt(Endereco, ChavePrivada);
                    copia.Usuario = TDES.Encrypt(Usuario, ChavePrivada);
                    copia.Senha = TDES.Encrypt(Senha, ChavePrivada);
                    copia.Criptografado = true;
                }
                else
                {
                    // Without a proxy the fields are stored as plain text.
                    copia.Criptografado = false;
                }
            }

            using (XmlWriter writer = XmlWriter.Create(caminho))
            {
                if (writer == null)
                {
                    return;
                }

                var serializer = new XmlSerializer(typeof(ConfiguracaoProxy));
                var ns = new XmlSerializerNamespaces();
                // Mapping an empty prefix to an empty namespace keeps the xsi and xsd declarations
                // off the root element.
                ns.Add(string.Empty, string.Empty);
                serializer.Serialize(writer, copia, ns);
                writer.Flush();
                writer.Close();
            }
        }

        public ConfiguracaoProxy ObterConfiguracao()
        {
            var caminho = string.Format(@"{0}\{1}", Environment.CurrentDirectory, NomeArquivoConfig);

            XmlReader reader = null;
            XmlWriter writer = null;

            try
            {
                var serializer = new XmlSerializer(typeof(ConfiguracaoProxy));
                if (!File.Exists(caminho))
                {
                    // On a first run a default instance is written, so the read below always finds
                    // a file.
                    using (writer = XmlWriter.Create(NomeArquivoConfig))
                    {
                        var novaConf = new ConfiguracaoProxy();
                        serializer.Serialize(writer, novaConf);
                        writer.Close();
                    }
                }
                using (reader = XmlReader.Create(caminho))
                {
                    var conf = (ConfiguracaoProxy)serializer.Deserialize(reader);
                    reader.Close();

                    SetarConfiguracoes(conf);

                    return this;
                }
            }
            catch (Exception)
            {
                if (writer != null)
                {
                    writer.Close();
                }

                if (reader != null)
                {
                    reader.Close();
                }

                // On any failure a new default object is returned instead of this one.
                return new ConfiguracaoProxy();
            }
        }


        private void SetarConfiguracoes(ConfiguracaoProxy proxy)
        {
            UsaProxy = proxy.UsaProxy;
            UsaPorta = proxy.UsaPorta;
            RequerAutenticacao = proxy.RequerAutenticacao;
            Endereco = proxy.Endereco;
            Usuario = proxy.Usuario;
            Senha = proxy.Senha;
            PortaProxy = proxy.PortaProxy;

            if (proxy.Criptografado)
            {
                Endereco = TDES.Decrypt(proxy.Endereco, ChavePrivada);
                Usuario = TDES.Decrypt(proxy.Usuario, ChavePrivada);
                Senha = TDES.Decrypt(proxy.Senha, ChavePrivada);
                Criptografado = false;
            }
        }

    }
}
