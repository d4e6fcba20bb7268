/*
 * Validates each invoice XML in a batch against XSD schemas embedded in this assembly, then
 * records the outcome on the invoices and on the batch. ValidaSchemaXml walks the batch's invoices
 * and asks CarregarStreamSchemas for a new set of schema streams for each one. It passes those
 * streams and the invoice XML to RegraSchema and ValidacaoXML. Schema resource names come from the
 * emitter's schema version and, for PL_008i only, from the batch's environment. Invalid invoices
 * are marked rejected, and their messages are gathered into one text that is stored on the batch
 * and returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Aplicacao.Sefaz.ValidadorSchema
{
    public class ValidacaoLote
    {
        /// <summary>
        /// Batch given at construction. Both methods read its emitter schema version, environment
        /// and invoice list, and ValidaSchemaXml writes its results back into it.
        /// </summary>
        private readonly Lote loteAValidar;

        public ValidacaoLote(Lote loteAValidar)
        {
            this.loteAValidar = loteAValidar;
        }

        /// <summary>
        /// Returns the joined rejection text, one "Nota n°" line per invalid invoice. It returns an
        /// empty string when every invoice passes or the list is empty, and then leaves the batch
        /// message untouched.
        /// </summary>
        public string ValidaSchemaXml()
        {
            var mensagensValidacao = string.Empty;
            foreach (var notaFiscal in loteAValidar.ListaDeNotasFiscais)
            {
                var mensagemRetornoSchema = string.Empty;

                // Schemas are loaded again for each invoice, so each validation gets its own new
                // streams. An unsupported schema version throws here on the first invoice.
                var schemas = CarregarStreamSchemas();
                var regraSchema = new RegraSchema(schemas) { ArquivoXML = notaFiscal.NotaXml };

                var validacao = new MelleVik.Aplicacao.Sefaz.ValidadorSchema.ValidacaoXML(regraSchema, null);
                if (!validacao.Validar())
                {
                    // The messages of all failed rules are joined with no separator between them.
                    foreach (Regra regra in validacao.ListaDeRegrasInvalidas)
                    {
                        mensagemRetornoSchema += regra.Mensagem;
                    }

                    notaFiscal.MensagemNota = mensagemRetornoSchema;
                    notaFiscal.StatusNota = StatusNota.Rejeitada;

                    // Example: invoice 123 with rule text "X" adds "Nota n°: 123 Mensagem: X "
                    // followed by a newline.
                    var mensagem = string.Format("Nota n°: {0} Mensagem: {1} {2}", notaFiscal.NumeroDocumento, mensagemRetornoSchema, Environment.NewLine);
                    mensagensValidacao += mensagem;
                }

                // This runs inside the loop, so the batch message is overwritten after each
                // invoice with the running total. After the last invoice it holds the full text.
                if (!string.IsNullOrEmpty(mensagensValidacao))
                {
                    loteAValidar.SetMensagemValidacao(mensagensValidacao);
                }

            }

            return mensagensValidacao;
        }

        /// <summary>
        /// Maps each schema stream to its target namespace. Throws ApplicationException when the
        /// version is not one of the four handled below.
        /// </summary>
        private Dictionary<Stream, string> CarregarStreamSchemas()
        {
            var xmldsigcoreschemav101 = string.Empty;
            var nfev101 = string.Empty;
            var leiauteNfev101 = string.Empty;
            var tiposbasicov102 = string.Empty;
            var tipobasicov200 = string.Empty;

            // Only PL_008i picks the folder from the environment. Every other version keeps
            // "Producao".
            var pasta = "Producao";

            if (loteAValidar.Emitente.VersaoSchema == VersaoSchema.PL_008i)
            {
                switch (loteAValidar.TipoAmbiente)
                {
                    case TipoAmbiente.Producao:
                        pasta = "Producao";
                        break;

                    // Homologacao, None and any unlisted environment all select the "Homologacao"
                    // folder.
                    case TipoAmbiente.Homologacao:
                    case TipoAmbiente.None:
                    default:
                        pasta = "Homologacao";
                        break;
                }
            }

            // The folder is named after the package; ToString() of a value with several names
            // may give any of them.
            var versaoSchema = string.Empty;
            // Resource names follow "MelleVik.Aplicacao.Sefaz.Schemas.{folder}.{version}.{file}".
            // For example, PL_007a gives
            // "MelleVik.Aplicacao.Sefaz.Schemas.Producao.PL_007a.nfe_v3.10.xsd" whatever the
            // environment.
            if (loteAValidar.Emitente.VersaoSchema == VersaoSchema.PL_005d)
            {
                versaoSchema = "PL_005d";
                nfev101 = "MelleVik.Aplicacao.Sefaz.Schemas." + pasta + "." + versaoSchema + ".nfe_v1.10.xsd";
                leiauteNfev101 = "MelleVik.Aplicacao.Sefaz.Schemas." + pasta + "." + versaoSchema + ".leiauteNFe_v1.10.xsd";
                tiposbasicov102 = "MelleVik.Aplicacao.Sefaz.Schemas." + pasta + "." + versaoSchema + ".tiposBasico_v1.02.xsd";
                xmldsigcoreschemav101 = "MelleVik.Aplicacao.Sefaz.Schemas." + pasta + "." + versaoSchema + ".xmldsig-core-schema_v1.01.xsd";
            }
            else if (loteAValidar.Emitente.VersaoSchema == VersaoSchema.PL_006b)
            {
                versaoSchema = "PL_006b";
                nfev101 = "MelleVik.Aplicacao.Sefaz.Schemas." + pasta + "." + versaoSchema + ".nfe_v2.00.xsd";
                leiauteNfev101 = "MelleVik.Aplicacao.Sefaz.Schemas." + pasta + "." + versaoSchema + ".leiauteNFe_v2.00.xsd";
                tiposbasicov102 = "MelleVik.Aplicacao.Sefaz.Schemas." + pasta + "." + versaoSchema + ".tiposBasico_v1.03.xsd";
                xmldsigcoreschemav101 = "MelleVik.Aplicacao.Sefaz.Schemas." + pasta + "." + versaoSchema + ".xmldsig-core-schema_v1.01.xsd";
            }
            else if (loteAValidar.Emitente.VersaoSchema == VersaoSchema.PL_007a)
            {
                versaoSchema = "PL_007a";
                nfev101 = "MelleVik.Aplicacao.Sefaz.Schemas." + pasta + "." + versaoSchema + ".nfe_v3.10.xsd";
                leiauteNfev101 = "MelleVik.Aplicacao.Sefaz.Schemas." + pasta + "." + versaoSchema + ".leiauteNFe_v3.10.xsd";
                tiposbasicov102 = "MelleVik.Aplicacao.Sefaz.Schemas." + pasta + "." + versaoSchema + ".tiposBasico_v3.10.xsd";
                xmldsigcoreschemav101 = "MelleVik.Aplicacao.Sefaz.Schemas." + pasta + "." + versaoSchema + ".xmldsig-core-schema_v1.01.xsd";
            }
            else if (loteAValidar.Emitente.VersaoSchema == VersaoSchema.PL_008i)
            {
                versaoSchema = "PL_008i";
                // Only PL_008i sets this extra basic-types schema. For other versions the name
                // stays empty and no stream is opened for it.
                tipobasicov200 = "MelleVik.Aplicacao.Sefaz.Schemas." + pasta + "." + versaoSchema + ".DFeTiposBasicos_v1.00.xsd";
                nfev101 = "MelleVik.Aplicacao.Sefaz.Schemas." + pasta + "." + versaoSchema + ".nfe_v4.00.xsd";
                leiauteNfev101 = "MelleVik.Aplicacao.Sefaz.Schemas." + pasta + "." + versaoSchema + ".leiauteNFe_v4.00.xsd";
                tiposbasicov102 = "MelleVik.Aplicacao.Sefaz.Schemas." + pasta + "." + versaoSchema + ".tiposBasico_v4.00.xsd";
                xmldsigcoreschemav101 = "MelleVik.Aplicacao.Sefaz.Schemas." + pasta + "." + versaoSchema + ".xmldsig-core-schema_v1.01.xsd";
            }
            else
            {
                var errorMessage = new StringBuilder();
                errorMessage.Append("Versão Schema do Emitente incorreto, ");
                errorMessage.Append("informe 2 para PL_005d (versão 1.10 da nfe), ");
                errorMessage.Append("3 para PL_006g (versão 2.00 da nfe), ");
                errorMessage.Append("4 para PL_008b (Versão 3.10 da nfe) ");
                errorMessage.Append("ou 5 par PL_009 (Versão 4.00 da nfe");
                throw new ApplicationException(errorMessage.ToString());
            }

            // GetManifestResourceStream returns null when no embedded resource has the given name.
            // The optional schema is not looked up at all when its name is empty.
            var streamNfe1 = string.IsNullOrEmpty(tipobasicov200) ? null : Assembly.GetExecutingAssembly().GetManifestResourceStream(tipobasicov200);
            var streamNfe101 = Assembly.GetExecutingAssembly().GetManifestResourceStream(nfev101);
            var streamLeiauteNfe101 = Assembly.GetExecutingAssembly().GetManifestResourceStream(leiauteNfev101);
            var streamTipoBasico100 = Assembly.GetExecutingAssembly().GetManifestResourceStream(tiposbasicov102);
            var streamSchemaCore = Assembly.GetExecutingAssembly().GetManifestResourceStream(xmldsigcoreschemav101);

            var dadosStream = new Dictionary<Stream, string>();
            // Only this stream is null-checked. If a resource is missing for any of the other
            // four, the key is null and Dictionary.Add throws ArgumentNullException.
            if (streamNfe1 != null)
            {
                dadosStream.Add(streamNfe1, "http://www.portalfiscal.inf.br/nfe");
            }
            dadosStream.Add(streamNfe101, "http://www.portalfiscal.inf.br/nfe");
            dadosStream.Add(streamLeiauteNfe101, "http://www.portalfiscal.inf.br/nfe");
            dadosStream.Add(streamTipoBasico100, "http://www.portalfiscal.inf.br/nfe");
            // The signature schema is the only entry under the XML-DSig namespace. All other
            // entries share the NF-e namespace.
            dadosStream.Add(streamSchemaCore, "http://www.w3.org/2000/09/xmldsig#");
            return dadosStream;

        }
    }
}
