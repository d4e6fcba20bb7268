/*
 * Checks the XML text in ArquivoXML against every schema in the dictionary, where each XSD stream
 * is keyed to its target namespace. Validar gathers every error-level message into one string and
 * stores it in Mensagem. It returns true only when nothing was gathered; warnings never fail the
 * check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;

namespace MelleVik.Aplicacao.Sefaz.ValidadorSchema
{
    /// <summary>
    /// Valida ArquivoXML contra os schemas recebidos (stream do XSD e o namespace dele).
    /// </summary>
    public class RegraSchema : Regra
    {
        private readonly Dictionary<Stream, string> schemas;

        public string ArquivoXML { get; set; }

        public RegraSchema(Dictionary<Stream, string> schemas)
        {
            this.schemas = schemas;
        }

        public override bool Validar()
        {
            var erros = new StringBuilder();
            try
            {
                var settings = new XmlReaderSettings { ValidationType = ValidationType.Schema };
                foreach (var schema in schemas)
                {
                    // Rewinding lets the same streams be read again on later calls. A stream that
                    // cannot seek throws here, and that exception is not caught below.
                    schema.Key.Position = 0;
                    settings.Schemas.Add(schema.Value, XmlReader.Create(schema.Key));
                }
                settings.ValidationEventHandler += (sender, args) =>
                {
                    if (args.Severity == XmlSeverityType.Error)
                        erros.Append(" " + args.Message);
                };

                using (var reader = XmlReader.Create(new StringReader(ArquivoXML), settings))
                {
                    // Reading to the end is what drives validation. Schema errors do not stop the
                    // loop; the handler above only appends them.
                    while (reader.Read()) { }
                }
            }
            catch (XmlSchemaException erro)
            {
                erros.Append(" Erro na validação do Schema. " + erro.Message);
            }
            catch (XmlException erro)
            {
                erros.Append(" Erro no XML. " + erro.Message);
            }

            Mensagem = erros.ToString();
            // Every message is prefixed with a space, so any failure leaves Mensagem non-empty.
            // Example: one missing element gives " <message>" and false.
            return Mensagem.Length == 0;
        }
    }
}
