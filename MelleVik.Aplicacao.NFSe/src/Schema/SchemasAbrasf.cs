/*
 * Each method builds a table of XML schema definitions for one NFSe web service provider or layout
 * version. It opens XSD files embedded in this assembly as streams and pairs each stream with the
 * target namespace it declares. Most methods return a fixed set. The São Paulo and ISS.NET methods
 * take a TipoWebServiceNFSe and use a switch to pick the request schema before opening any
 * streams. Every call opens fresh streams and never disposes them, so the caller owns the returned
 * streams. The only state involved is the embedded resources themselves.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using MelleVik.Modelo.Entidades.NFSe;

namespace MelleVik.Aplicacao.NFSe.Schema
{
    /// <summary>
    /// Stateless static holder, so calls need no set-up or ordering and can be made repeatedly;
    /// each call returns a new dictionary with newly opened streams.
    /// </summary>
    public static class SchemasAbrasf
    {
        #region Abrasf v2.01

        /// <summary>
        /// Obtem Schemas Abrasf v2.01. Usado para cabeçalho, notas e cancelamento.
        /// </summary> 
        public static Dictionary<Stream, string> ObterSchemaAbrasfV201()
        {
            // Manifest resource names must match the embedded file's full dotted name exactly,
            // including case. If no resource has that name, GetManifestResourceStream returns
            // null.
            string xsdNotas = "MelleVik.Aplicacao.NFSe.Schema.Abrasf.SchemasV201.nfse_v2_01.xsd"; // nfse e cancelamento nfse
            string xmldsig_coreSchema = "MelleVik.Aplicacao.NFSe.Schema.Abrasf.SchemasV201.xmldsig-core-schema20020212.xsd";

            // GetExecutingAssembly resolves to the assembly holding this class, so the XSD files
            // must be embedded in this project and not in a caller's assembly.
            Stream xsdNotasStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(xsdNotas);
            Stream xmlDsigCoreSchemaStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(xmldsig_coreSchema);

            // Streams are the keys, and Stream does not override Equals, so keys compare by
            // reference. A null stream from a missing resource makes the initializer's Add throw
            // ArgumentNullException.
            Dictionary<Stream, string> schemasCollection = new Dictionary<Stream, string>
            {
                { xsdNotasStream, @"http://www.abrasf.org.br/nfse" },
                { xmlDsigCoreSchemaStream, @"http://www.w3.org/2000/09/xmldsig#" }
            };
            // The streams are returned open and positioned at their start, because nothing here
            // reads them.
            return schemasCollection;
        }

        /// <summary>
        /// Obtem schema para XmlGinfes > PedidoEnvioLoteRpsInput; usa de forma padrão o schemas do abrasf mas sem o cabeçalho
        /// </summary>
        public static Dictionary<Stream, string> ObterSchemasGinfes()
        {
            // The Ginfes set uses a separate lot-submission schema and a separate types schema, in
            // place of the single Abrasf notes file.
            string xsdNotas = "MelleVik.Aplicacao.NFSe.Schema.Ginfes.SchemasV300.servico_enviar_lote_rps_envio_v03.xsd"; //enviar lote
            string xsdTipos = "MelleVik.Aplicacao.NFSe.Schema.Ginfes.SchemasV300.tipos_v03.xsd"; // schema tipos
            // The signature schema comes from the Ginfes folder with a _v03 suffix, so it is a
            // different resource from the Abrasf copy even though it maps to the same xmldsig
            // namespace.
            string xmldsig_coreSchema = "MelleVik.Aplicacao.NFSe.Schema.Ginfes.SchemasV300.xmldsig-core-schema20020212_v03.xsd"; // schema de assinatura

            Stream xsdNotasStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(xsdNotas);
            Stream xsdTiposStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(xsdTipos);
            Stream xmlDsigCoreSchemaStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(xmldsig_coreSchema);

            // Three entries. Each Ginfes namespace here is a URL ending in the .xsd file name
            // rather than a bare path, and it must match the targetNamespace inside the embedded
            // file.
            Dictionary<Stream, string> schemasCollection = new Dictionary<Stream, string>
            {
                { xsdNotasStream, @"http://www.ginfes.com.br/servico_enviar_lote_rps_envio_v03.xsd" },
                { xsdTiposStream, @"http://www.ginfes.com.br/tipos_v03.xsd" },
                { xmlDsigCoreSchemaStream, @"http://www.w3.org/2000/09/xmldsig#" }
            };
            return schemasCollection;
        }


        /// <summary>
        /// Obtem schemas GovDigital. Usado para cabeçalho, notas e cancelamento.
        /// </summary>
        public static Dictionary<Stream, string> ObterSchemasGovDigital()
        {
            // A single embedded file holds both header and NFSe definitions, so only two streams
            // are needed.
            string xsdNotas = "MelleVik.Aplicacao.NFSe.Schema.GovDigital.SchemasV201.nfse.xsd"; // schemas contendo: cabecalho e NFSe
            string xmldsig_coreSchema = "MelleVik.Aplicacao.NFSe.Schema.GovDigital.SchemasV201.xmldsig-core-schema20020212.xsd";

            Stream xsdNotasStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(xsdNotas);
            Stream xmlDsigCoreSchemaStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(xmldsig_coreSchema);

            // The namespace ends in nfse.xsd, unlike the v2.01 method above whose namespace ends
            // in /nfse. Validation against the wrong one would not match the schema's
            // targetNamespace.
            Dictionary<Stream, string> schemasCollection = new Dictionary<Stream, string>
            {
                { xsdNotasStream, @"http://www.abrasf.org.br/nfse.xsd" },
                { xmlDsigCoreSchemaStream, @"http://www.w3.org/2000/09/xmldsig#" }
            };
            return schemasCollection;
        }

        #endregion

        #region Abrasf v1.07

        /// <summary>
        /// Usado pela Assinatura XML e validação do Xml do cabeçalho, nota e cancelamento
        /// </summary>
        public static Dictionary<Stream, string> ObterSchemasWebIss()
        {
            // Same notes resource name as ObterSchemasSmarAPD, so both methods load the same v1.07
            // file.
            string xsdNotas = "MelleVik.Aplicacao.NFSe.Schema.Abrasf.SchemasV107.nfse.xsd";
            string tipos_complexos = "MelleVik.Aplicacao.NFSe.Schema.Abrasf.SchemasV107.tipos_complexos.xsd";
            string tipos_simples = "MelleVik.Aplicacao.NFSe.Schema.Abrasf.SchemasV107.tipos_simples.xsd";
            string xmldsig_coreSchema = "MelleVik.Aplicacao.NFSe.Schema.Abrasf.SchemasV107.xmldsig-core-schema20020212.xsd";

            Stream xsdNotasStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(xsdNotas);
            Stream tiposComplexosStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(tipos_complexos);
            Stream tiposSimplesStrem = Assembly.GetExecutingAssembly().GetManifestResourceStream(tipos_simples);
            Stream xmlDsigCoreSchemaStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(xmldsig_coreSchema);

            // Only the notes schema and the signature schema go into the result, giving two
            // entries.
            Dictionary<Stream, string> schemasCollection = new Dictionary<Stream, string>
            {
                { xsdNotasStream, @"http://www.abrasf.org.br/nfse" },
                { xmlDsigCoreSchemaStream, @"http://www.w3.org/2000/09/xmldsig#" },
            };
            // The result holds the two streams placed in the dictionary.
            return schemasCollection;
        }

        /// <summary>
        /// Usado pela Assinatura XML e validação do Xml do cabeçalho, nota e cancelamento
        /// </summary>
        public static Dictionary<Stream, string> ObterSchemasSimpliss()
        {
            // Unlike the other providers, this notes schema sits directly under the Simpliss
            // folder with no version subfolder.
            string xsdNotas = "MelleVik.Aplicacao.NFSe.Schema.Simpliss.nfse_3.xsd";
            // The signature schema comes from the Abrasf v1.07 folder and is shared with
            // ObterSchemasWebIss and ObterSchemasSmarAPD.
            string xmldsig_coreSchema = "MelleVik.Aplicacao.NFSe.Schema.Abrasf.SchemasV107.xmldsig-core-schema20020212.xsd";

            Stream xsdNotasStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(xsdNotas);
            Stream xmlDsigCoreSchemaStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(xmldsig_coreSchema);

            // The Simpliss notes namespace is a full file URL. It must match the embedded XSD's
            // targetNamespace for the pairing to be usable.
            Dictionary<Stream, string> schemasCollection = new Dictionary<Stream, string>
            {
                { xsdNotasStream, @"http://www.sistema.com.br/Nfse/arquivos/nfse_3.xsd" },
                { xmlDsigCoreSchemaStream, @"http://www.w3.org/2000/09/xmldsig#" },
            };
            return schemasCollection;
        }

        #endregion

        #region Abrasf v2.02

        /// <summary>
        /// Usado pela Assinatura XML e validação do Xml do cabeçalho, nota e cancelamento
        /// </summary>
        public static Dictionary<Stream, string> ObterSchemasWebIssV202()
        {
            // The Abrasf v2.02 notes and signature schemas come from their own SchemasV202 folder.
            string xsdNotas = "MelleVik.Aplicacao.NFSe.Schema.Abrasf.SchemasV202.nfse_v2_02.xsd";
            string xmldsig_coreSchema = "MelleVik.Aplicacao.NFSe.Schema.Abrasf.SchemasV202.xmldsig-core-schema20020212.xsd";

            Stream xsdNotasStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(xsdNotas);
            Stream xmlDsigCoreSchemaStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(xmldsig_coreSchema);

            // Two entries, with the notes schema under the namespace ending in nfse.xsd.
            Dictionary<Stream, string> schemasCollection = new Dictionary<Stream, string>
            {
                { xsdNotasStream, @"http://www.abrasf.org.br/nfse.xsd" },
                { xmlDsigCoreSchemaStream, @"http://www.w3.org/2000/09/xmldsig#" }
            };
            return schemasCollection;
        }

        #endregion

        #region Betha

        /// <summary>
        /// Loads the Betha notes schema and signature schema from the Betha SchemasV202 folder.
        /// </summary>
        public static Dictionary<Stream, string> ObterSchemasBetha()
        {
            string xsdNotas = "MelleVik.Aplicacao.NFSe.Schema.Betha.SchemasV202.nfse.xsd";
            string xmldsig_coreSchema = "MelleVik.Aplicacao.NFSe.Schema.Betha.SchemasV202.xmldsig-core-schema20020212.xsd";

            Stream xsdNotasStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(xsdNotas);
            Stream xmlDsigCoreSchemaStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(xmldsig_coreSchema);

            // The Betha notes schema is keyed to Betha's own namespace rather than an Abrasf one.
            // The signature entry is the same as in every other method.
            Dictionary<Stream, string> schemasCollection = new Dictionary<Stream, string>
            {
                { xsdNotasStream, @"http://www.betha.com.br/e-nota-contribuinte-ws" },
                { xmlDsigCoreSchemaStream, @"http://www.w3.org/2000/09/xmldsig#" },
            };
            return schemasCollection;
        }

        #endregion

        #region Fiorilli

        /// <summary>
        /// Loads the Fiorilli v2.01 notes schema and signature schema from Fiorilli's own folder.
        /// </summary>
        public static Dictionary<Stream, string> ObterSchemasFiorilli()
        {
            string xsdNotas = "MelleVik.Aplicacao.NFSe.Schema.Fiorilli.SchemasV201.nfse_v2_01.xsd";
            string xmldsig_coreSchema = "MelleVik.Aplicacao.NFSe.Schema.Fiorilli.SchemasV201.xmldsig-core-schema20020212.xsd";

            Stream xsdNotasStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(xsdNotas);
            Stream xmlDsigCoreSchemaStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(xmldsig_coreSchema);

            // The notes namespace equals the one used by GovDigital and Abrasf v2.02, but the
            // stream comes from Fiorilli's own file.
            Dictionary<Stream, string> schemasCollection = new Dictionary<Stream, string>
            {
                { xsdNotasStream, @"http://www.abrasf.org.br/nfse.xsd" },
                { xmlDsigCoreSchemaStream, @"http://www.w3.org/2000/09/xmldsig#" },
            };
            return schemasCollection;
        }

        #endregion

        #region NFSeSaoPaulo

        /// <summary>
        /// The request schema depends on tipoWebSeriveNFSe, while the types schema and signature
        /// schema are always included, so the result always has three entries.
        /// </summary>
        public static Dictionary<Stream, string> ObterSchemasNFSeSaoPaulo(TipoWebServiceNFSe tipoWebSeriveNFSe)
        {
            // Starts empty and is replaced only by the switch cases that assign a request file.
            string xsdPedido = string.Empty;
            string xmldsig_coreSchema = "MelleVik.Aplicacao.NFSe.Schema.NFSeSaoPaulo.SchemaV01.nfse.xmldsig-core-schema_v01.xsd"; // schema de assinatura
            string xsdTipos = "MelleVik.Aplicacao.NFSe.Schema.NFSeSaoPaulo.SchemaV01.nfse.TiposNFe_v01.xsd";

            // NFSeEnvioLote and NFSeEnvioLoteSincronoSeiva share the lot request schema.
            // CancelarNFSe selects the cancellation request and GerarNotaSincrono selects the
            // single-RPS request. Every other value leaves xsdPedido empty.
            switch (tipoWebSeriveNFSe)
            {
                case TipoWebServiceNFSe.NFSeNull:
                    break;
                case TipoWebServiceNFSe.NFSeEnvioLote:
                    xsdPedido = "MelleVik.Aplicacao.NFSe.Schema.NFSeSaoPaulo.SchemaV01.nfse.PedidoEnvioLoteRPS_v01.xsd";
                    break;
                case TipoWebServiceNFSe.NFSeEnvioLoteSincronoSeiva:
                    xsdPedido = "MelleVik.Aplicacao.NFSe.Schema.NFSeSaoPaulo.SchemaV01.nfse.PedidoEnvioLoteRPS_v01.xsd";
                    break;
                case TipoWebServiceNFSe.NFSeConsultaSituacaoLoteRPS:
                    break;
                case TipoWebServiceNFSe.CancelarNFSe:
                    xsdPedido = "MelleVik.Aplicacao.NFSe.Schema.NFSeSaoPaulo.SchemaV01.nfse.PedidoCancelamentoNFe_v01.xsd";
                    break;
                case TipoWebServiceNFSe.ConsultaRPS:
                    break;
                case TipoWebServiceNFSe.ConsultarNFSe:
                    break;
                case TipoWebServiceNFSe.GerarNotaSincrono:
                    xsdPedido = "MelleVik.Aplicacao.NFSe.Schema.NFSeSaoPaulo.SchemaV01.nfse.PedidoEnvioRPS_v01.xsd";
                    break;
                case TipoWebServiceNFSe.ConsultaNota:
                    break;
            }

            // Opened after the switch so it reflects whichever request file the case chose.
            Stream xsdPedidoStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(xsdPedido);
            Stream xmlDsigCoreSchemaStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(xmldsig_coreSchema);
            Stream xsdTiposStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(xsdTipos);

            // Example: for CancelarNFSe the result maps the cancellation request to the nfe
            // namespace, the signature to xmldsig, and TiposNFe_v01 to the nfe/tipos namespace.
            Dictionary<Stream, string> schemasCollection = new Dictionary<Stream, string>
            {
                { xsdPedidoStream, @"http://www.prefeitura.sp.gov.br/nfe" },
                { xmlDsigCoreSchemaStream, @"http://www.w3.org/2000/09/xmldsig#" },
                { xsdTiposStream, @"http://www.prefeitura.sp.gov.br/nfe/tipos" }
            };

            // The result holds three stream keys, including the request stream chosen by the
            // switch.
            return schemasCollection;
        }

        #endregion

        #region Smarapd

        /// <summary>
        /// Uses the same resource names and namespaces as ObterSchemasWebIss, so both return
        /// equivalent sets. Each call still opens its own new streams.
        /// </summary>
        public static Dictionary<Stream, string> ObterSchemasSmarAPD()
        {
            string xsdNotas = "MelleVik.Aplicacao.NFSe.Schema.Abrasf.SchemasV107.nfse.xsd";
            string tipos_complexos = "MelleVik.Aplicacao.NFSe.Schema.Abrasf.SchemasV107.tipos_complexos.xsd";
            string tipos_simples = "MelleVik.Aplicacao.NFSe.Schema.Abrasf.SchemasV107.tipos_simples.xsd";
            string xmldsig_coreSchema = "MelleVik.Aplicacao.NFSe.Schema.Abrasf.SchemasV107.xmldsig-core-schema20020212.xsd";

            Stream xsdNotasStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(xsdNotas);
            Stream tiposComplexosStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(tipos_complexos);
            Stream tiposSimplesStrem = Assembly.GetExecutingAssembly().GetManifestResourceStream(tipos_simples);
            Stream xmlDsigCoreSchemaStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(xmldsig_coreSchema);

            // Two entries, as in the WebIss v1.07 method: the notes schema and the signature
            // schema.
            Dictionary<Stream, string> schemasCollection = new Dictionary<Stream, string>
            {
                { xsdNotasStream, @"http://www.abrasf.org.br/nfse" },
                { xmlDsigCoreSchemaStream, @"http://www.w3.org/2000/09/xmldsig#" },
            };
            // The result holds the v1.07 notes stream and the signature stream.
            return schemasCollection;
        }

        #endregion

        #region Publica
        /// <summary>
        /// Obtem schemas para Publica
        /// </summary>
        public static Dictionary<Stream, string> ObterSchemasPublica()
        {
            // The Publica schemas come from the Publica SchemaV300 folder, with their own copy of
            // the signature XSD.
            string xsdNotas = "MelleVik.Aplicacao.NFSe.Schema.Publica.SchemaV300.schema_nfse_v03.xsd";
            string xmldsig_coreSchema = "MelleVik.Aplicacao.NFSe.Schema.Publica.SchemaV300.xmldsig-core-schema20020212.xsd";

            Stream xsdNotasStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(xsdNotas);
            Stream xmlDsigCoreSchemaStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(xmldsig_coreSchema);

            // Returns the dictionary directly without a local variable. The content and ownership
            // of the streams are the same as in the other methods.
            return new Dictionary<Stream, string>
            {
                { xsdNotasStream, @"http://www.publica.inf.br" },
                { xmlDsigCoreSchemaStream, @"http://www.w3.org/2000/09/xmldsig#" }
            };
        }

        #endregion

        #region ISS.NET

        /// <summary>
        /// Usado pela Assinatura XML e validação do Xml do cabeçalho, nota e cancelamento
        /// </summary>
        public static Dictionary<Stream, string> ObterSchemasIssNet(TipoWebServiceNFSe tipoWebService)
        {
            // The header schema name and its namespace start empty and are set together by the
            // cases that choose a message schema.
            string schemasHeaderMensagem = string.Empty;
            string schemasHeaderMensagemNameSpace = string.Empty;

            // The signature, complex types and simple types names are fixed defaults. Only
            // tipos_complexos can be replaced later by the switch.
            string xmldsig_coreSchema = "MelleVik.Aplicacao.NFSe.Schema.IssNet.SchemaV01.xmldsig-core-schema20020212.xsd";
            string tipos_complexos = "MelleVik.Aplicacao.NFSe.Schema.IssNet.SchemaV01.tipos_complexos.xsd";
            string tipos_simples = "MelleVik.Aplicacao.NFSe.Schema.IssNet.SchemaV01.tipos_simples.xsd";

            // Built empty and filled with explicit Add calls after the switch, because the entries
            // depend on the chosen service type.
            Dictionary<Stream, string> schemasCollection = new Dictionary<Stream, string>();

            // NFSeConsultaSituacaoLoteRPS and ConsultaRPS map to the same consultar-lote schema
            // and namespace. NFSeEnvioLoteSincronoSeiva maps to the lot submission schema, and
            // CancelarNFSe to the cancellation schema.
            switch (tipoWebService)
            {
                case TipoWebServiceNFSe.NFSeNull:
                    break;
                case TipoWebServiceNFSe.NFSeEnvioLote:
                    break;
                case TipoWebServiceNFSe.NFSeEnvioLoteSincronoSeiva:
                    schemasHeaderMensagem = "MelleVik.Aplicacao.NFSe.Schema.IssNet.SchemaV01.servico_enviar_lote_rps_envio.xsd";
                    schemasHeaderMensagemNameSpace = @"http://www.issnetonline.com.br/webserviceabrasf/vsd/servico_enviar_lote_rps_envio.xsd";
                    break;
                case TipoWebServiceNFSe.NFSeConsultaSituacaoLoteRPS:
                    schemasHeaderMensagem = "MelleVik.Aplicacao.NFSe.Schema.IssNet.SchemaV01.servico_consultar_lote_rps_envio.xsd";
                    schemasHeaderMensagemNameSpace = @"http://www.issnetonline.com.br/webserviceabrasf/vsd/servico_consultar_lote_rps_envio.xsd";
                    break;
                case TipoWebServiceNFSe.CancelarNFSe:
                    schemasHeaderMensagem = "MelleVik.Aplicacao.NFSe.Schema.IssNet.SchemaV01.Servico_Cancelar_justiticativa.xsd";
                    // Cancellation also swaps the complex types file. The cancel-specific types
                    // are then registered below under the same tipos_complexos namespace as the
                    // default file.
                    tipos_complexos = "MelleVik.Aplicacao.NFSe.Schema.IssNet.SchemaV01.Servico_Cancelar_justiticativa_tipo_complexos.xsd";
                    schemasHeaderMensagemNameSpace = @"http://www.issnetonline.com.br/webserviceabrasf/vsd/servico_cancelar_nfse_envio.xsd";
                    break;
                case TipoWebServiceNFSe.ConsultaRPS:
                    schemasHeaderMensagem = "MelleVik.Aplicacao.NFSe.Schema.IssNet.SchemaV01.servico_consultar_lote_rps_envio.xsd";
                    schemasHeaderMensagemNameSpace = @"http://www.issnetonline.com.br/webserviceabrasf/vsd/servico_consultar_lote_rps_envio.xsd";
                    break;
                case TipoWebServiceNFSe.ConsultarNFSe:
                    break;
                case TipoWebServiceNFSe.GerarNotaSincrono:
                    break;
                case TipoWebServiceNFSe.ConsultaNota:
                    break;
            }

            // All four streams are opened after the switch, so the cancellation override of
            // tipos_complexos takes effect here.
            Stream xmlDsigCoreSchemaStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(xmldsig_coreSchema);
            Stream schemasHeaderMensagemStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(schemasHeaderMensagem);
            Stream tiposComplexosStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(tipos_complexos);
            Stream tiposSimplesStrem = Assembly.GetExecutingAssembly().GetManifestResourceStream(tipos_simples);

            // Dictionary.Add throws ArgumentNullException for a null key, so a missing resource
            // stops the method at the entry that holds it.
            schemasCollection.Add(xmlDsigCoreSchemaStream, @"http://www.w3.org/2000/09/xmldsig#");
            schemasCollection.Add(schemasHeaderMensagemStream, schemasHeaderMensagemNameSpace);
            schemasCollection.Add(tiposComplexosStream, @"http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd");
            schemasCollection.Add(tiposSimplesStrem, @"http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_simples.xsd");

            // The result holds four stream keys: signature, message header, complex types and
            // simple types.
            return schemasCollection;
        }

        /// <summary>
        /// Usado pela Assinatura XML e validação do Xml do cabeçalho, nota e cancelamento
        /// </summary>
        public static Dictionary<Stream, string> OBterSchemasIssNetVersao204(TipoWebServiceNFSe tipoWebService)
        {
            // Takes tipoWebService but never reads it, so the result is the same four schemas for
            // every service type.
            Dictionary<Stream, string> schemasCollection = new Dictionary<Stream, string>();

            // This resource name contains spaces, and the lookup needs them exactly as written.
            string tipos_complexos = "MelleVik.Aplicacao.NFSe.Schema.IssNet.SchemaV204.schema nfse v2-04.xsd";
            string nameSpce = @"http://www.abrasf.org.br/nfse.xsd";
            string tipos_complexos1 = "MelleVik.Aplicacao.NFSe.Schema.IssNet.SchemaV204.tipos_complexos.xsd";
            string tipos_simples = "MelleVik.Aplicacao.NFSe.Schema.IssNet.SchemaV204.tipos_simples.xsd";
            string xmldsig_coreSchema = "MelleVik.Aplicacao.NFSe.Schema.IssNet.SchemaV204.xmldsig-core-schema20020212.xsd";

            // The names do not match the content: xmlDsigCoreSchemaStream holds the v2-04 NFSe
            // file and tiposComplexosStream holds the signature file.
            Stream xmlDsigCoreSchemaStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(tipos_complexos);
            Stream tiposComplexosStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(xmldsig_coreSchema);
            Stream tiposComplexosStream1 = Assembly.GetExecutingAssembly().GetManifestResourceStream(tipos_complexos1);
            Stream tiposSimplesStrem = Assembly.GetExecutingAssembly().GetManifestResourceStream(tipos_simples);

            // The signature file's stream is paired with the xmldsig namespace.
            schemasCollection.Add(tiposComplexosStream, @"http://www.w3.org/2000/09/xmldsig#");
            // The v2-04 NFSe file's stream is paired with the Abrasf nfse.xsd namespace held in
            // nameSpce.
            schemasCollection.Add(xmlDsigCoreSchemaStream, nameSpce);
            // The complex and simple types keep the ISS.NET namespaces, as in the v01 method, but
            // are read from the SchemaV204 folder.
            schemasCollection.Add(tiposComplexosStream1, @"http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd");
            schemasCollection.Add(tiposSimplesStrem, @"http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_simples.xsd");

            // The result holds four stream keys under four distinct namespaces.
            return schemasCollection;
        }

        #endregion

        #region NFSe Nacional

        /// <summary>
        /// Loads the eight v1.00 national schemas. Seven share one target namespace and the
        /// signature schema has its own.
        /// </summary>
        public static Dictionary<Stream, string> ObterSchemasNFSeNacionalVersao100()
        {
            // One namespace serves DPS, event, NFSe, event-registration request and all type
            // schemas, so it is held once and reused below.
            string uri = @"http://www.sped.fazenda.gov.br/nfse";
            string xsdRPS = "MelleVik.Aplicacao.NFSe.Schema.Nacional.SchemasV100.DPS_v1.00.xsd";
            string xsdEvento = "MelleVik.Aplicacao.NFSe.Schema.Nacional.SchemasV100.evento_v1.00.xsd";
            string xsdnfse = "MelleVik.Aplicacao.NFSe.Schema.Nacional.SchemasV100.NFSe_v1.00.xsd";
            string xsdCancelarNFSe = "MelleVik.Aplicacao.NFSe.Schema.Nacional.SchemasV100.pedRegEvento_v1.00.xsd";
            string xsdtipoComplexos = "MelleVik.Aplicacao.NFSe.Schema.Nacional.SchemasV100.tiposComplexos_v1.00.xsd";
            string xsdTipoEventos = "MelleVik.Aplicacao.NFSe.Schema.Nacional.SchemasV100.tiposEventos_v1.00.xsd";
            string xsdTiposSimples = "MelleVik.Aplicacao.NFSe.Schema.Nacional.SchemasV100.tiposSimples_v1.00.xsd";
            string xmldsig_coreSchema = "MelleVik.Aplicacao.NFSe.Schema.Nacional.SchemasV100.xmldsig-core-schema_v1.00.xsd";
            string xmldsig_core = "http://www.w3.org/2000/09/xmldsig#";

            // Each national XSD is opened separately even though they share a namespace, because
            // each file must be supplied as its own stream.
            Stream stream_xsdRPS= Assembly.GetExecutingAssembly().GetManifestResourceStream(xsdRPS);
            Stream stream_xsdEventos = Assembly.GetExecutingAssembly().GetManifestResourceStream(xsdEvento);
            Stream stream_xsdNFSe = Assembly.GetExecutingAssembly().GetManifestResourceStream(xsdnfse);
            Stream stream_xsdCancelarNFSe = Assembly.GetExecutingAssembly().GetManifestResourceStream(xsdCancelarNFSe);
            Stream stream_xsdtipoComplexos = Assembly.GetExecutingAssembly().GetManifestResourceStream(xsdtipoComplexos);
            Stream stream_xsdTipoEventos = Assembly.GetExecutingAssembly().GetManifestResourceStream(xsdTipoEventos);
            Stream stream_xsdTiposSimplesa = Assembly.GetExecutingAssembly().GetManifestResourceStream(xsdTiposSimples);
            Stream xmlDsigCoreSchemaStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(xmldsig_coreSchema);

            // Dictionary values may repeat, so the shared uri can appear seven times. The keys
            // stay distinct because each is a different stream object, giving eight entries.
            return new Dictionary<Stream, string>
            {
                { stream_xsdRPS, uri },
                { stream_xsdEventos, uri },
                { stream_xsdNFSe, uri },
                { stream_xsdCancelarNFSe, uri },
                { stream_xsdtipoComplexos, uri },
                { stream_xsdTipoEventos, uri },
                { stream_xsdTiposSimplesa, uri },
                { xmlDsigCoreSchemaStream, xmldsig_core }
            };
        }

        #endregion
    }
}
