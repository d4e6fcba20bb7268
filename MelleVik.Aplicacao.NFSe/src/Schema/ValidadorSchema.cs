/*
 * Validates an XML document held as a string, either against one XSD file on disk or against a set
 * of schema streams keyed to their target namespaces. The constructor picks the schema source, and
 * ArquivoXML must be set before any validation method is called. Each method parses the text into
 * an XDocument and reads it through a validating XmlReader. Validar reports through Mensagem and a
 * boolean. The three string-returning variants collect errors and warnings in separate builders
 * and differ only in how their handlers clean up messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

namespace MelleVik.Aplicacao.NFSe.Schema
{
    public class ValidadorSchema
    {
        /// <summary>
        /// Path and target namespace of the single schema file; both stay null when the dictionary
        /// constructor is used.
        /// </summary>
        private readonly string arquivoXSD;
        private readonly string namespaceXSD;
        /// <summary>
        /// Holds the validating reader created by the most recent call.
        /// </summary>
        private System.Xml.XmlReader reader;

        /// <summary>
        /// Maps each schema stream to its target namespace; when not null it takes precedence over
        /// the file path, and an empty dictionary is reported as a missing schema.
        /// </summary>
        public Dictionary<Stream, string> ListaSchemas;

        public string Mensagem { get; set; }
        /// <summary>
        /// Both builders are recreated at the start of each string-returning validation, so they
        /// hold only that call's output.
        /// </summary>
        public StringBuilder ErrorSchema { get; set; }
        public StringBuilder WarningSchema { get; set; }

        /// <summary>
        /// XML content to validate, not a file path, because it is passed to XDocument.Parse. Only
        /// null is rejected up front; an empty or malformed string fails later as an XmlException.
        /// </summary>
        public string ArquivoXML { get; set; }

        /// <summary>
        /// Single-file mode: the path and namespace are checked by ValidaArquivoXSD only when a
        /// validation runs, not here.
        /// </summary>
        public ValidadorSchema(string namespaceXSD, string arquivoXSD)
        {
            this.namespaceXSD = namespaceXSD;
            this.arquivoXSD = arquivoXSD;
            Mensagem = string.Empty;
        }

        /// <summary>
        /// Stream mode: each stream is read by an XmlTextReader during validation, starting from
        /// its current position.
        /// </summary>
        public ValidadorSchema(Dictionary<Stream, string> listaSchemas)
        {
            ListaSchemas = listaSchemas;
            Mensagem = string.Empty;
        }

        /// <summary>
        /// Returns true only when Mensagem is still empty after the input checks, the schema
        /// loading and the full read; any failure leaves its description in Mensagem.
        /// </summary>
        public bool Validar()
        {
            // Cleared first because the handler appends to it, and a message left from a previous
            // call would make this call fail.
            Mensagem = string.Empty;

            if (!this.ValidaArquivoXML(this.ArquivoXML)) return false;

            if (this.ListaSchemas != null)
            {
                if (ListaSchemas.Count == 0)
                {
                    this.Mensagem = " Schema não informado!";
                    return false;
                }
            }
            else
            {
                // The file checks run only in single-file mode; a failing check has already
                // written its reason to Mensagem.
                if (!this.ValidaArquivoXSD(this.arquivoXSD, this.namespaceXSD)) return false;
            }



            try
            {
                // Parsing throws XmlException for malformed text, for example an empty string,
                // which the second catch turns into an XML error message.
                var arquivoXMLDoc = XDocument.Parse(this.ArquivoXML);

                var arquivoReader = arquivoXMLDoc.CreateReader();

                //Criar a instancia das configurações do reader
                var settings = new XmlReaderSettings();
                if (ListaSchemas != null)
                {

                    //Carrega todos Schemas
                    foreach (KeyValuePair<Stream, string> xsd in ListaSchemas)
                    {
                        var xsdReader = new XmlTextReader(xsd.Key);
                        // Schemas.Add throws XmlSchemaException if this namespace does not match
                        // the schema's own target namespace, and the general catch handles it.
                        settings.Schemas.Add(xsd.Value, xsdReader);
                    }
                }
                else
                {
                    // Carrega apenas o Schema setado
                    settings.Schemas.Add(this.namespaceXSD, this.arquivoXSD);
                }

                // With a handler attached, schema violations arrive as events instead of
                // exceptions, so errors accumulate in Mensagem while the read goes on to the end.
                settings.ValidationEventHandler += this.ReaderValidationEventHandler;
                settings.ValidationType = ValidationType.Schema;
                this.reader = XmlReader.Create(arquivoReader, settings);

                // Le os dados para realizar a validação
                while (this.reader.Read())
                {
                }
            }
            catch (XmlSchemaValidationException erro)
            {
                // Each catch assigns Mensagem, which replaces any handler messages collected
                // before the exception.
                Mensagem = " Erro na validação do Schema. " + erro.Message;
            }
            catch (XmlException erro)
            {
                Mensagem = " Erro no XML. " + erro.Message;
            }
            catch (Exception erro)
            {
                Mensagem = " Ocorreu algum erro durante o processo de validação do xml. " + erro.Message;
            }

            // Example: two schema errors during the read leave two lines in Mensagem, so the
            // result is false.
            return string.IsNullOrEmpty(this.Mensagem);
        }

        /// <summary>
        /// Runs the same checks and schema loading as Validar but also records warnings and returns
        /// a text summary; an empty result means neither errors nor warnings were reported.
        /// </summary>
        public string ValidarSimpliss()
        {
            this.ErrorSchema = new StringBuilder();
            this.WarningSchema = new StringBuilder();

            // These early returns give their message directly and leave both builders empty.
            if (!this.ValidaArquivoXML(this.ArquivoXML)) return " Arquivo XML não informado!";

            if (this.ListaSchemas != null)
            {
                if (ListaSchemas.Count == 0) return "Schema não informado!";
            }
            else
            {
                // ValidaArquivoXSD has just stored its reason in Mensagem, so that text is
                // returned as it is.
                if (!this.ValidaArquivoXSD(this.arquivoXSD, this.namespaceXSD)) return this.Mensagem;
            }

            try
            {
                var arquivoXMLDoc = XDocument.Parse(this.ArquivoXML);

                var arquivoReader = arquivoXMLDoc.CreateReader();

                //Criar a instancia das configurações do reader
                var settings = new XmlReaderSettings();

                if (ListaSchemas != null)
                {

                    //Carrega todos Schemas
                    foreach (KeyValuePair<Stream, string> xsd in ListaSchemas)
                    {
                        var xsdReader = new XmlTextReader(xsd.Key);
                        settings.Schemas.Add(xsd.Value, xsdReader);
                    }
                }
                else
                {
                    // Carrega apenas o Schema setado
                    settings.Schemas.Add(this.namespaceXSD, this.arquivoXSD);
                }

                settings.ValidationEventHandler += this.ReaderValidationEventHandlerSimpliss;
                settings.ValidationType = ValidationType.Schema;
                this.reader = XmlReader.Create(arquivoReader, settings);

                // Le os dados para realizar a validação
                while (this.reader.Read())
                {
                }

            }
            catch (XmlSchemaValidationException erro)
            {
                // Exceptions are appended to the error list next to the handler's errors instead
                // of replacing them.
                this.ErrorSchema.AppendLine(" Erro na validação do Schema. " + erro.Message);
            }
            catch (XmlException erro)
            {
                this.ErrorSchema.AppendLine(" Erro no Xml. " + erro.Message);
            }
            catch (Exception erro)
            {
                this.ErrorSchema.AppendLine(" Ocorreu algum erro durante processo de validação do xml: " + erro.Message);
            }

            string retorno = string.Empty;

            // Example: errors A and B with warning W give "Erros: " and both error lines, then " -
            // Atenções: " and W; warnings alone give "Atenções: " and the warnings without the
            // error part.
            if (this.ErrorSchema.Length > 0)
            {
                retorno = "Erros: " + this.ErrorSchema.ToString();
                if (this.WarningSchema.Length > 0)
                    retorno += " - Atenções: " + this.WarningSchema.ToString();
            }
            else
            {
                if (this.WarningSchema.Length > 0)
                    retorno = "Atenções: " + this.WarningSchema.ToString();
            }

            return retorno;
        }

        /// <summary>
        /// Same flow as ValidarSimpliss, but its handler removes two schema prefixes from each
        /// message and ends every warning with a newline.
        /// </summary>
        public string ValidarIssNet()
        {
            this.ErrorSchema = new StringBuilder();
            this.WarningSchema = new StringBuilder();

            if (!this.ValidaArquivoXML(this.ArquivoXML)) return " Arquivo XML não informado!";

            if (this.ListaSchemas != null)
            {
                if (ListaSchemas.Count == 0) return "Schema não infomado!";
            }
            else
            {
                if (!this.ValidaArquivoXSD(this.arquivoXSD, this.namespaceXSD)) return this.Mensagem;
            }

            try
            {
                var arquivoXMLDoc = XDocument.Parse(this.ArquivoXML);

                var arquivoReader = arquivoXMLDoc.CreateReader();

                //Criar a instancia das configurações do reader
                var settings = new XmlReaderSettings();

                if (ListaSchemas != null)
                {

                    //Carrega todos Schemas
                    foreach (KeyValuePair<Stream, string> xsd in ListaSchemas)
                    {
                        var xsdReader = new XmlTextReader(xsd.Key);
                        settings.Schemas.Add(xsd.Value, xsdReader);
                    }
                }
                else
                {
                    // Carrega apenas o Schema setado
                    settings.Schemas.Add(this.namespaceXSD, this.arquivoXSD);
                }

                settings.ValidationEventHandler += this.ReaderValidationEventHandlerIssNet;
                settings.ValidationType = ValidationType.Schema;
                this.reader = XmlReader.Create(arquivoReader, settings);

                // Le os dados para realizar a validação
                while (this.reader.Read())
                {
                }

            }
            catch (XmlSchemaValidationException erro)
            {
                this.ErrorSchema.AppendLine(" Erro na validação do Schema. " + erro.Message);
            }
            catch (XmlException erro)
            {
                this.ErrorSchema.AppendLine(" Erro no XML. " + erro.Message);
            }
            catch (Exception erro)
            {
                this.ErrorSchema.AppendLine(" Ocorreu algum erro durante o processo de validação do xml. " + erro.Message);
            }

            string retorno = string.Empty;

            if (this.ErrorSchema.Length > 0)
            {
                retorno = "Erros: " + this.ErrorSchema.ToString();
                if (this.WarningSchema.Length > 0)
                    retorno += " - Atenções: " + this.WarningSchema.ToString();
            }
            else
            {
                if (this.WarningSchema.Length > 0)
                    retorno = "Atenções: " + this.WarningSchema.ToString();
            }

            return retorno;
        }

        /// <summary>
        /// Same flow as ValidarIssNet, with a handler that removes one namespace URI from messages
        /// instead of the two schema prefixes.
        /// </summary>
        public string ValidarIssNetV204()
        {
            this.ErrorSchema = new StringBuilder();
            this.WarningSchema = new StringBuilder();

            if (!this.ValidaArquivoXML(this.ArquivoXML)) return " Arquivo XML não informado!";

            if (this.ListaSchemas != null)
            {
                if (ListaSchemas.Count == 0) return "Schema não infomado!";
            }
            else
            {
                if (!this.ValidaArquivoXSD(this.arquivoXSD, this.namespaceXSD)) return this.Mensagem;
            }

            try
            {
                var arquivoXMLDoc = XDocument.Parse(this.ArquivoXML);

                var arquivoReader = arquivoXMLDoc.CreateReader();

                //Criar a instancia das configurações do reader
                var settings = new XmlReaderSettings();

                if (ListaSchemas != null)
                {

                    //Carrega todos Schemas
                    foreach (KeyValuePair<Stream, string> xsd in ListaSchemas)
                    {
                        var xsdReader = new XmlTextReader(xsd.Key);
                        settings.Schemas.Add(xsd.Value, xsdReader);
                    }
                }
                else
                {
                    // Carrega apenas o Schema setado
                    settings.Schemas.Add(this.namespaceXSD, this.arquivoXSD);
                }

                settings.ValidationEventHandler += this.ReaderValidationEventHandlerIssNetV204;
                settings.ValidationType = ValidationType.Schema;
                this.reader = XmlReader.Create(arquivoReader, settings);

                // Le os dados para realizar a validação
                while (this.reader.Read())
                {
                }

            }
            catch (XmlSchemaValidationException erro)
            {
                this.ErrorSchema.AppendLine(" Erro na validação do Schema. " + erro.Message);
            }
            catch (XmlException erro)
            {
                this.ErrorSchema.AppendLine(" Erro no XML. " + erro.Message);
            }
            catch (Exception erro)
            {
                this.ErrorSchema.AppendLine(" Ocorreu algum erro durante o processo de validação do xml. " + erro.Message);
            }

            string retorno = string.Empty;

            if (this.ErrorSchema.Length > 0)
            {
                // string.Format calls ToString on the builders, so the summary has the same form
                // as in the other variants.
                retorno = string.Format("Erros: {0}", this.ErrorSchema);
                if (this.WarningSchema.Length > 0)
                    retorno += string.Format(" - Atenções: {0}", this.WarningSchema);
            }
            else
            {
                if (this.WarningSchema.Length > 0)
                    retorno = string.Format("Atenções: {0}", this.WarningSchema);
            }

            return retorno;
        }

        /// <summary>
        /// Records only errors, one per line, in Mensagem; warnings are dropped.
        /// </summary>
        private void ReaderValidationEventHandler(object sender, ValidationEventArgs args)
        {
            if (args.Severity == XmlSeverityType.Error)
                this.Mensagem += args.Message + Environment.NewLine;
        }

        private void ReaderValidationEventHandlerIssNet(object sender, ValidationEventArgs args)
        {
            string custon1 = @"http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd:";
            string custon2 = @"http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_simples.xsd:";

            // Every occurrence of either prefix, including its trailing colon, is removed from the
            // message, so a qualified type name keeps only the part after the prefix.
            string erro = args.Message.Replace(custon1, "").Replace(custon2, "");

            // XmlSeverityType has only Error and Warning, so every event ends up in exactly one of
            // the two builders.
            switch (args.Severity)
            {
                case XmlSeverityType.Error:
                    this.ErrorSchema.AppendLine(erro);
                    break;
                case XmlSeverityType.Warning:
                    this.WarningSchema.AppendLine(erro);
                    break;
            }
        }

        private void ReaderValidationEventHandlerSimpliss(object sender, ValidationEventArgs args)
        {
            switch (args.Severity)
            {
                case XmlSeverityType.Error:
                    this.ErrorSchema.AppendLine(args.Message);
                    break;
                case XmlSeverityType.Warning:
                    // Warnings are appended without a newline, so several warnings run together on
                    // one line, unlike errors.
                    this.WarningSchema.Append(args.Message);
                    break;
            }
        }

        private bool ValidaArquivoXML(string arquivo)
        {
            // Only null is rejected here; an empty string passes and fails later when parsed.
            if (arquivo == null)
            {
                this.Mensagem = " Arquivo XML não informado!";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks run in this order and stop at the first failure, writing its reason to Mensagem:
        /// null path, missing file, wrong extension, null namespace.
        /// </summary>
        private bool ValidaArquivoXSD(string arquivo, string namespaceXsd)
        {
            // Verifica se os parametros foram passados
            if (arquivo == null)
            {
                this.Mensagem = " Schema não informado!";
                return false;
            }

            if (!File.Exists(arquivo))
            {
                this.Mensagem = " Schema informado não existe!";
                return false;
            }

            // The extension test ignores case, so a path ending in ".XSD" passes while one ending
            // in ".xml" fails.
            if (Path.GetExtension(arquivo).ToLower() != ".xsd")
            {
                this.Mensagem = " Formato de arquivo inválido, informe um arquivo do tipo XSD";
                return false;
            }

            // A null namespace is reported only after the path has passed the file checks.
            if (namespaceXsd == null)
            {
                this.Mensagem = "Namespace não foi informado!";
                return false;
            }

            return true;
        }

        private void ReaderValidationEventHandlerIssNetV204(object sender, ValidationEventArgs args)
        {
            string padrao = "http://nfse.abrasf.org.br";

            // Replace removes every occurrence of the URI, including where it is the start of a
            // longer URI in the message.
            string erro = args.Message.Replace(padrao, "");

            switch (args.Severity)
            {
                case XmlSeverityType.Error:
                    this.ErrorSchema.AppendLine(erro);
                    break;
                case XmlSeverityType.Warning:
                    this.WarningSchema.AppendLine(erro);
                    break;
            }
        }
    }
}
