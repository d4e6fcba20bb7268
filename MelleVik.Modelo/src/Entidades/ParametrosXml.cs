/*
 * ParametrosXml holds installation parameters as string attributes plus a boolean Update flag. The
 * XmlRoot and XmlAttribute markers allow XmlSerializer use, but GerarXml and SalvarXml build the
 * same single-element markup by hand with string formatting. GerarXml returns it wrapped in
 * literal double quotes; SalvarXml writes it without them to a fixed file under C:\Temp. Both list
 * the attributes in the same order, so a new attribute must be added to both.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.IO;


namespace MelleVik.Modelo.Entidades
{
    [XmlRootAttribute]
    public class ParametrosXml
    {
        [XmlIgnore]
        const string NomeArquivo = "ParametrosHostNFe.XML";

        [XmlAttribute]
        public string Aplicacao { get; set; }

        [XmlAttribute]
        public string Instalacao { get; set; }

        [XmlAttribute]
        public string Versao { get; set; }

        [XmlAttribute]
        public string Data { get; set; }

        [XmlAttribute]
        public string Download { get; set; }

        [XmlAttribute]
        public string Origem { get; set; }

        /// <summary>
        /// XmlSerializer writes this bool as lowercase true or false, the same text GerarXml and
        /// SalvarXml produce.
        /// </summary>
        [XmlAttribute]
        public bool Update { get; set; }

        [XmlAttribute]
        public string VersaoBase { get; set; }

        [XmlAttribute]
        public string NomeExecutavel { get; set; }

        /// <summary>
        /// Attribute values are in single quotes, and the whole element is wrapped in literal
        /// double-quote characters. Update is written as true or false.
        /// </summary>
        public string GerarXml()
        {
            StringBuilder xmlSaida = new StringBuilder();
            // The leading double quote pairs with the one appended at the end, giving output such
            // as "<ParametrosXml Aplicacao='A' ... />" with the quotes included.
            xmlSaida.Append(string.Concat(@"""", "<ParametrosXml"));
            xmlSaida.Append(string.Format(@" Aplicacao='{0}'", Aplicacao));
            xmlSaida.Append(string.Format(@" Instalacao='{0}'", Instalacao));
            xmlSaida.Append(string.Format(@" Versao='{0}'", Versao));
            xmlSaida.Append(string.Format(@" Data='{0}'", Data));
            xmlSaida.Append(string.Format(@" Download='{0}'", Download));
            xmlSaida.Append(string.Format(@" Origem='{0}'", Origem));
            // Formatted by hand because bool.ToString gives "True" or "False", while this writes
            // lowercase.
            xmlSaida.Append(string.Format(@" Update='{0}'", Update ? "true" : "false"));
            xmlSaida.Append(string.Format(@" VersaoBase='{0}'", VersaoBase));
            xmlSaida.Append(string.Format(@" NomeExecutavel='{0}'", NomeExecutavel));
            xmlSaida.Append(" />"+@"""");
            
            return xmlSaida.ToString();
        }

        /// <summary>
        /// Método para salvar o XML de parâmetros em arquivo
        /// </summary>
        public void SalvarXml()
        {            
            // Directory.CreateDirectory does nothing if the folder already exists, so repeated
            // saves just overwrite the file.
            try
            {
                //Cria o diretorio onde serão salvos os arquivos de parâmetros
                Directory.CreateDirectory(@"C:\Temp");

                //Cria o caminho completo do arquivo
                string arquivo = String.Format(@"C:\Temp\{0}", NomeArquivo);

                //Cria o XML com o conteúdo da classe paramentos
                var xml = new StringBuilder();
                // Same markup as GerarXml but without the enclosing double quotes.
                xml.Append("<ParametrosXml");
                xml.Append(string.Format(@" Aplicacao='{0}'", Aplicacao));
                xml.Append(string.Format(@" Instalacao='{0}'", Instalacao));
                xml.Append(string.Format(@" Versao='{0}'", Versao));
                xml.Append(string.Format(@" Data='{0}'", Data));
                xml.Append(string.Format(@" Download='{0}'", Download));
                xml.Append(string.Format(@" Origem='{0}'", Origem));
                xml.Append(string.Format(@" Update='{0}'", Update ? "true" : "false"));
                xml.Append(string.Format(@" VersaoBase='{0}'", VersaoBase));
                xml.Append(string.Format(@" NomeExecutavel='{0}'", NomeExecutavel));
                xml.Append(" />");

                //Salva o XML de parâmetros
                File.WriteAllText(arquivo, xml.ToString());
            }
            catch (Exception excecao)
            {
                // Only the original message is kept; the caught exception is not passed on as the
                // inner exception.
                throw new ApplicationException(String.Format("Erro ao criar XML: {0}", excecao.Message));
            }
        }
    }
}
