/*
 * Validates GINFES request XML strings against XSD schemas embedded as manifest resources in the
 * executing assembly. Each public method registers three schemas in an XmlReaderSettings: a
 * service schema, a shared types schema and the XML digital signature schema. It then reads the
 * input to its end, so the reader raises an event for each problem. All events go to one shared
 * handler that writes the two public fields, and the methods return that flag, where true means
 * failure.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Schema;

namespace MelleVik.Aplicacao.NFSe.Schema.Ginfes
{
    public class VerificadorSchemaGinfes
    {
        /// <summary>
        /// Error messages from the handler, each ending in a newline; it is null until the first
        /// error, and concatenation treats that null as empty.
        /// </summary>
        public string MsgFalhaValidacao;
        /// <summary>
        /// Only the handler sets this, and nothing in the class sets it back to false, so it
        /// reflects every call made on the same instance.
        /// </summary>
        public bool isFalhaValidacao;

        /// <summary>
        /// Returns true when the lot status query XML breaks the version 3 schemas; malformed XML
        /// throws XmlException to the caller, since nothing here catches it.
        /// </summary>
        public bool VerConsultaLote(string xml)
        {
            // string.Format with no arguments returns the text unchanged, so these are plain
            // manifest resource names.
            string xsd = string.Format(@"MelleVik.Aplicacao.NFSe.Schema.Ginfes.SchemasV300.servico_consultar_situacao_lote_rps_envio_v03.xsd");
            string xsdTipos = string.Format(@"MelleVik.Aplicacao.NFSe.Schema.Ginfes.SchemasV300.tipos_v03.xsd");
            string xsdV2 = string.Format(@"MelleVik.Aplicacao.NFSe.Schema.Ginfes.SchemasV300.xmldsig-core-schema20020212_v03.xsd");

            // GetManifestResourceStream returns null for an unknown name, and XmlReader.Create
            // then throws ArgumentNullException.
            Stream xsdStreamReader = Assembly.GetExecutingAssembly().GetManifestResourceStream(xsd);
            Stream xsdStreamTiposReader = Assembly.GetExecutingAssembly().GetManifestResourceStream(xsdTipos);
            Stream xsdStreamReader2 = Assembly.GetExecutingAssembly().GetManifestResourceStream(xsdV2);

            XmlReaderSettings settings = new XmlReaderSettings();
            // Each namespace given here must match the target namespace declared inside that
            // schema, or Schemas.Add throws XmlSchemaException.
            settings.Schemas.Add("http://www.ginfes.com.br/servico_consultar_situacao_lote_rps_envio_v03.xsd", XmlReader.Create(xsdStreamReader));
            settings.Schemas.Add("http://www.ginfes.com.br/tipos_v03.xsd", XmlReader.Create(xsdStreamTiposReader));
            settings.Schemas.Add("http://www.w3.org/2000/09/xmldsig#", XmlReader.Create(xsdStreamReader2));
            settings.ValidationType = ValidationType.Schema;
            settings.ValidationEventHandler += new ValidationEventHandler(ReaderValidationEventHandler);

            MemoryStream streamXml = new MemoryStream(Encoding.UTF8.GetBytes(xml));


            //Parser
            XmlReader parserXml = XmlReader.Create(streamXml, settings);
            while (parserXml.Read()) ;

            // Validation happens only while the reader advances, so the flag is complete only
            // after the loop has read the whole document.
            return isFalhaValidacao;
        }

        /// <summary>
        /// Verifica o xml com o schema a ser utilizado
        /// </summary>
        /// <param name="xml">Xml de entrada.</param>
        /// <returns>True se houve falha na validação do xml com o schema.</returns>

        public bool VerCancelaNFSe(string xml)
        {
            string xsd = string.Format(@"MelleVik.Aplicacao.NFSe.Schema.Ginfes.SchemasV202.servico_cancelar_nfse_envio_v02.xsd");
            string xsdTipos = string.Format(@"MelleVik.Aplicacao.NFSe.Schema.Ginfes.SchemasV202.tipos_v02.xsd");
            string xsdV2 = string.Format(@"MelleVik.Aplicacao.NFSe.Schema.Ginfes.SchemasV202.xmldsig-core-schema_v02.xsd");

            Stream xsdStreamReader = Assembly.GetExecutingAssembly().GetManifestResourceStream(xsd);
            Stream xsdStreamTiposReader = Assembly.GetExecutingAssembly().GetManifestResourceStream(xsdTipos);
            Stream xsdStreamReader2 = Assembly.GetExecutingAssembly().GetManifestResourceStream(xsdV2);

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.Schemas.Add("http://www.ginfes.com.br/servico_cancelar_nfse_envio", XmlReader.Create(xsdStreamReader));
            settings.Schemas.Add("http://www.ginfes.com.br/tipos", XmlReader.Create(xsdStreamTiposReader));
            settings.Schemas.Add("http://www.w3.org/2000/09/xmldsig#", XmlReader.Create(xsdStreamReader2));
            settings.ValidationType = ValidationType.Schema;
            settings.ValidationEventHandler += new ValidationEventHandler(ReaderValidationEventHandler);

            MemoryStream streamXml = new MemoryStream(Encoding.UTF8.GetBytes(xml));

            XmlReader parserXml = XmlReader.Create(streamXml, settings);
            while (parserXml.Read()) ;

            return isFalhaValidacao;
        }

        /// <summary>
        /// Only Error severity counts; warnings leave both the flag and the message untouched.
        /// </summary>
        private void ReaderValidationEventHandler(object sender, ValidationEventArgs args)
        {
            if (args.Severity == XmlSeverityType.Error)
            {
                isFalhaValidacao = true;
                MsgFalhaValidacao += string.Format("{0}{1}", args.Message, Environment.NewLine);
            }
        }
    }
}
