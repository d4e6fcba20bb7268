using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace MelleVik.Modelo.Entidades
{
    [XmlRoot]
    public class ParametrosXml
    {
        [XmlIgnore]
        private const string NomeArquivo = "ParametrosHostNFe.XML";

        /// <summary>
        /// Tipo da aplicação, 0 - Aplicação Desktop, 1 - Aplicação Web.
        /// </summary>
        [XmlAttribute]
        public string Aplicacao { get; set; }

        /// <summary>
        /// Tipo de instalação, 0 - Instalação local, 1 - Instalação de rede.
        /// </summary>
        [XmlAttribute]
        public string Instalacao { get; set; }

        /// <summary>
        /// Versão do sistema.
        /// </summary>
        [XmlAttribute]
        public string Versao { get; set; }

        /// <summary>
        /// Data de atualização do sistema.
        /// </summary>
        [XmlAttribute]
        public string Data { get; set; }

        /// <summary>
        /// Endereço do FTP para baixar as atualizações.
        /// </summary>
        [XmlAttribute]
        public string Download { get; set; }

        /// <summary>
        /// Endereço da fonte de atualização do sistema - Aplicação Servidora (Serv-Aplic) ou Pasta Comum (Pasta-Com).
        /// </summary>
        [XmlAttribute]
        public string Origem { get; set; }

        /// <summary>
        /// Informa se vai atualizar o sistema ou não.
        /// </summary>
        [XmlAttribute]
        public bool Update { get; set; }

        /// <summary>
        /// Informa o número da versão de "Bind do banco".
        /// </summary>
        [XmlAttribute]
        public string VersaoBase { get; set; }

        public string GerarXml()
        {
            var sb = new StringBuilder();

            sb.Append("\"<ParametrosXml");

            sb.Append(string.Format(" Aplicacao='{0}'", Aplicacao));
            sb.Append(string.Format(" Instalacao='{0}'", Instalacao));
            sb.Append(string.Format(" Versao='{0}'", Versao));
            sb.Append(string.Format(" Data='{0}'", Data));
            sb.Append(string.Format(" Download='{0}'", Download));
            sb.Append(string.Format(" Origem='{0}'", Origem));
            sb.Append(string.Format(" Update='{0}'", Update));
            sb.Append(string.Format(" VersaoBase='{0}'", VersaoBase));

            sb.Append(" />\"");

            return sb.ToString();
        }

        public void SalvarXml()
        {
            try
            {
                Directory.CreateDirectory(@"C:\Temp");

                var caminho = string.Format(@"C:\Temp\{0}", NomeArquivo);

                var sb = new StringBuilder();

                sb.Append("<ParametrosXml");

                sb.Append(string.Format(" Aplicacao='{0}'", Aplicacao));
                sb.Append(string.Format(" Instalacao='{0}'", Instalacao));
                sb.Append(string.Format(" Versao='{0}'", Versao));
                sb.Append(string.Format(" Data='{0}'", Data));
                sb.Append(string.Format(" Download='{0}'", Download));
                sb.Append(string.Format(" Origem='{0}'", Origem));
                sb.Append(string.Format(" Update='{0}'", Update));
                sb.Append(string.Format(" VersaoBase='{0}'", VersaoBase));

                sb.Append(" />");

                File.WriteAllText(caminho, sb.ToString());
            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format("Erro ao criar XML: {0}", ex.Message));
            }
        }
    }
}
