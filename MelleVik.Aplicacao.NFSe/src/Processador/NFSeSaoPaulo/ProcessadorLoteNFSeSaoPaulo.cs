/*
 * Turns a São Paulo RPS message into a LoteNFSe. ObterLote passes the message through
 * AssinadorXMLNFSeSaoPaulo.ObtemRpsSemAssinatura into xmlEnvio. ProcessarNotas then reads the RPS
 * key into a NotaFiscalServico that is added to the processor's single lote, and AssinarRPS fills
 * the per-RPS Assinatura and signs the whole message, storing it as the lote's generated XML.
 * SetConfiguracao has to run before ObterLote, because the emitente, certificates and web service
 * it stores are copied into the lote and read while building and signing. ValidarSchema is a
 * separate later step that checks the generated XML and, on failure, saves the lote and throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Linq;
using MelleVik.Aplicacao.NFSe.Schema;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using MelleVik.Modelo.Repositorios;

namespace MelleVik.Aplicacao.NFSe.Processador.NFSeSaoPaulo
{
    public class ProcessadorLoteNFSeSaoPaulo : IProcessadorLoteNFSe
    {
        private readonly TipoProcessamento _tipoProcessamento;

        public ProcessadorLoteNFSeSaoPaulo(TipoProcessamento tipoProcessamento)
        {
            _tipoProcessamento = tipoProcessamento;
        }

        /// <summary>
        /// Working copy of the message XML: set by ObterLote, parsed by ProcessarNotas and
        /// GerarTagAssinatura, rewritten by GerarTagAssinatura with the filled Assinatura, then
        /// handed to the XML signer in AssinarRPS.
        /// </summary>
        string xmlEnvio;
        /// <summary>
        /// Created once per processor and never replaced, so every ObterLote call on the same
        /// instance adds its nota to this same lote.
        /// </summary>
        readonly LoteNFSe _loteAProcessar = new LoteNFSe();
        /// <summary>
        /// Error text for the nota being read; reset in ProcessarNotas and filled by
        /// SetarDadosGeraisNota when an element is missing.
        /// </summary>
        private string _mensagemErro;
        private Emitente _emitente;
        private System.Security.Cryptography.X509Certificates.X509Certificate2 _certificateX509;
        private Certificado _certificado;
        private IRepositorioLoteNFSe _repoLoteNFse;
        private WebServiceNFSe _webService;

        /// <param name="xmlLote">Xml Lote deve ser do tipo válido para as opções Processar e Consultar, caso utilize outro tipo uma exceção será retornada."</param>
        /// <returns>Lote preenchido no caso da transformação ser executada com succeso</returns>
        public MelleVik.Modelo.Entidades.NFSe.LoteNFSe ObterLote(string xmlLote)
        {            
            // These values come from SetConfiguracao; without that call they are null and
            // ProcessarNotas fails when it reads _emitente.Id.
            _loteAProcessar.Emitente = _emitente;
            _loteAProcessar.Certificado = _certificado;
            _loteAProcessar.WebService = _webService;
            // Assincrono, Sincrono and GerarNFSe (the single RPS the message names) are accepted.
            // Any other type throws before the XML is read.
            if (_tipoProcessamento == TipoProcessamento.Assincrono || _tipoProcessamento == TipoProcessamento.Sincrono || _tipoProcessamento == TipoProcessamento.GerarNFSe)
            {
                // The converted message replaces any earlier xmlEnvio; every later step works on
                // this string.
                xmlEnvio = AssinadorXMLNFSeSaoPaulo.ObtemRpsSemAssinatura(xmlLote);
                return ProcessarGeracaoNota();
            }
            throw new Exception("Tipo de Processamento inválido para este serviço: Somente GerarNFSe é permitido!");
        }

        /// <summary>
        /// São Paulo takes the RPS only in its own layout (PedidoEnvioRPS) through ObterLote; there
        /// is no XML padrão conversion for it.
        /// </summary>
        public string TransformarXmlLotePadraoEmXmlEspecifico(string xmlPadrao)
        {
            throw new NotImplementedException("Sistema SaoPaulo não implementado Xml Padrão");
        }

        public string TransformarXmlGerarNFSePadraoEmXmlEspecifico(string xmlPadrao)
        {
            throw new NotImplementedException("Sistema SaoPaulo não implementado Xml Padrão");
        }

        /// <summary>
        /// Must be called before ObterLote. The X509 certificate's private key signs both the
        /// Assinatura tag and the message, and the repository is used only by ValidarSchema when
        /// validation fails.
        /// </summary>
        public void SetConfiguracao(Emitente emitente, Certificado certificado, System.Security.Cryptography.X509Certificates.X509Certificate2 certificadoX509, IRepositorioLoteNFSe repoLoteNFSe, WebServiceNFSe webService, string xmlAdicional)
        {
            _emitente = emitente;
            _certificado = certificado;
            _certificateX509 = certificadoX509;
            _repoLoteNFse = repoLoteNFSe;
            _webService = webService;
        }

        /// <summary>
        /// Order matters: ProcessarNotas only reads xmlEnvio while AssinarRPS rewrites it, so the
        /// nota's NotaXml keeps the message as it was before the Assinatura value was filled.
        /// </summary>
        public MelleVik.Modelo.Entidades.NFSe.LoteNFSe ProcessarGeracaoNota()
        {
            ProcessarNotas();
            AssinarRPS();
            return _loteAProcessar;
        }

        // Processando as Notas que serão enviadas no XML
        public void ProcessarNotas()
        {
            // A message that is not well-formed throws XmlException here; the catches below do not
            // cover this parse.
            XDocument soapXDocument = XDocument.Parse(xmlEnvio, LoadOptions.None);

            IList<XElement> rpslist = null;
            try
            {
                XElement rpsElelment = soapXDocument.Root;
                // The root element is the only entry, so the loop body runs once per call.
                rpslist = new List<XElement>() { rpsElelment };
            }
            catch (NullReferenceException)
            {
                throw new Exception("Arquivo informado não é um xml válido!");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            foreach (XElement infRps in rpslist)
            {
                // Throws NullReferenceException if SetConfiguracao did not set _emitente.
                var notaAProcessar = new NotaFiscalServico { IdEmitente = _emitente.Id };

                XElement rps;
                // XName.Get with no namespace matches only an RPS child in the empty namespace; an
                // RPS element in any other namespace gives null and the throw below.
                rps = infRps.Element(XName.Get("RPS"));
                if (rps == null)
                    throw new Exception("A nota informada não possui informações.");

                // Cleared so errors from a previous call are not carried into this nota.
                _mensagemErro = null;
                string idNota = string.Empty;
                try
                {
                    SetarDadosGeraisNota(rps, notaAProcessar, idNota); // Setando Campos Gerais do xml para salvar no banco                 
                    // Missing elements do not throw; they only leave text in _mensagemErro, which
                    // marks the lote as failed while the nota is still added below.
                    if (!string.IsNullOrEmpty(_mensagemErro))
                        _loteAProcessar.StatusLote = StatusLote.ErroEnvioLote;
                }
                catch (Exception ex)
                {
                    // A NumeroRPS that is not a 32-bit integer makes Convert.ToInt32 throw; the
                    // lote is marked failed and the nota is still included in the next block.
                    _loteAProcessar.StatusLote = StatusLote.ErroEnvioLote;
                    _mensagemErro = "Nota: " + idNota + " Mensagem: " + ex.Message;
                }
                try
                {
                    // Loading the element into an XmlDocument is the step that can raise the
                    // XmlException caught below.
                    XmlReader reader = infRps.CreateReader();
                    XmlDocument doc = new XmlDocument();
                    doc.Load(reader);


                    // NotaXml keeps the whole root element as text.
                    notaAProcessar.NotaXml = infRps.ToString();
                    notaAProcessar.Lote = _loteAProcessar;
                    _loteAProcessar.IncluirNotaFiscalServico(notaAProcessar);
                    _loteAProcessar.MensagemErro += _mensagemErro;
                }
                catch (XmlException)
                {
                    _loteAProcessar.MensagemErro += "Erro ao incluir Nota Nr: " + idNota;
                    // Rethrown after the message is recorded, so the caller sees the XML error
                    // while the lote keeps the note.
                    throw;
                }
            }
        }

        public void AssinarRPS()
        {
            GerarTagAssinatura();
            // GerarTagAssinatura must come first: it rewrites xmlEnvio, and the signer is built
            // from the string as it is at this point, so the Assinatura value ends up inside the
            // signed message.
            var assinador = new AssinadorXMLNFSeSaoPaulo(_certificateX509, xmlEnvio);
            var xmlAssinado = assinador.AssinarMensagemXml("RPS", "");
            // The signed XML becomes the lote's XmlLoteGerado, which ValidarSchema reads.
            _loteAProcessar.SetXmlLoteGerado(xmlAssinado);
        }

        /// <summary>
        /// Call after AssinarRPS, since it validates _loteAProcessar.XmlLoteGerado against the
        /// schemas for _webService.TipoWebService. On failure the lote is saved with an empty
        /// NumeroRecibo before the ApplicationException carries the validator's message to the
        /// caller.
        /// </summary>
        public void ValidarSchema()
        {
            try
            {
                var arquivos = SchemasAbrasf.ObterSchemasNFSeSaoPaulo(_webService.TipoWebService);
                var validador = new ValidadorSchema(arquivos) { ArquivoXML = _loteAProcessar.XmlLoteGerado };
                if (!validador.Validar())
                {
                    var msgErro = validador.Mensagem;
                    _loteAProcessar.NumeroRecibo = string.Empty;
                    _repoLoteNFse.Salvar(_loteAProcessar);
                    throw new ApplicationException("RPS com problemas de validacao de schema. Erros: " + msgErro);
                }
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        /// <summary>
        /// Setando OS Dados Gerais na Nota quando a nota for do tipo RPS
        /// </summary>
        /// <param name="infRps"></param>
        /// <param name="notaAProcessar"></param>
        /// <param name="idNota"></param>
        public void SetarDadosGeraisNota(XElement infRps, NotaFiscalServico notaAProcessar, string idNota)
        {
            XElement identNfse = null;
            identNfse = infRps.Element(XName.Get("ChaveRPS"));
            if (identNfse != null)
            {
                var numero = identNfse.Element(XName.Get("NumeroRPS"));
                if (numero != null)
                {
                    // Convert.ToInt32 throws FormatException or OverflowException for text that is
                    // not a 32-bit integer; ProcessarNotas catches it.
                    notaAProcessar.NumeroRps = Convert.ToInt32(numero.Value);
                    idNota = numero.Value;
                }
                else
                {
                    // Messages are appended without separators, so a missing NumeroRPS and a
                    // missing SerieRPS give the two texts joined together.
                    _mensagemErro += "Elemento NumeroRps não existe";
                }
                var serie = identNfse.Element(XName.Get("SerieRPS"));
                if (serie != null)
                    notaAProcessar.Serie = serie.Value;
                else
                    _mensagemErro += "Elemento SerieRPS não existe";
            }
            else
                _mensagemErro = "Elemento ChaveRPS não existe";
        }

        /// <summary>
        /// Builds the string that SignRPS signs from the first element of each name in xmlEnvio and
        /// writes the Base64 result into the first Assinatura element. Every read indexes [0],
        /// which gives null for a missing element, so a required element that is absent makes the
        /// call throw NullReferenceException.
        /// </summary>
        private void GerarTagAssinatura()
        {

            var doc = new XmlDocument();
            doc.LoadXml(xmlEnvio);
            var inscricaoMunicipalPrestador = doc.DocumentElement.GetElementsByTagName("InscricaoPrestador")[0].InnerText;
            var serieRps = doc.DocumentElement.GetElementsByTagName("SerieRPS")[0].InnerText;
            var numeroRps = doc.DocumentElement.GetElementsByTagName("NumeroRPS")[0].InnerText;
            // Parsed with the current culture and written into the signed string only as yyyyMMdd,
            // so any time part is dropped.
            var dataEmissaoRps = Convert.ToDateTime(doc.DocumentElement.GetElementsByTagName("DataEmissao")[0].InnerText);
            
            var tributacao = doc.DocumentElement.GetElementsByTagName("TributacaoRPS")[0].InnerText;
            var situacaoRps = doc.DocumentElement.GetElementsByTagName("StatusRPS")[0].InnerText;
            // Recolhimento stays S unless ISSRetido is exactly the text false; true, False or any
            // other text keeps S.
            var tipoRecolhimento = "S";

            if (doc.DocumentElement.GetElementsByTagName("ISSRetido")[0].InnerText == "false")
            {
                tipoRecolhimento = "N";
            }
            string valorTotalServicos;
            // The version 2 layout signs ValorFinalCobrado in place of ValorServicos. Dots are
            // removed, so 1500.00 becomes 150000 and is padded to 15 digits later, while a value
            // written without decimals such as 1500 stays 1500.
            if (_emitente.VersaoNfse == VersaoSchemaNfse.SaoPauloVersao2Comp)
                valorTotalServicos = doc.DocumentElement.GetElementsByTagName("ValorFinalCobrado")[0].InnerText.Replace(".", "");
            else
                valorTotalServicos = doc.DocumentElement.GetElementsByTagName("ValorServicos")[0].InnerText.Replace(".", "");
            var valorTotalDeducoes = doc.DocumentElement.GetElementsByTagName("ValorDeducoes")[0].InnerText.Replace(".", "");
            var codigoAtividade = doc.DocumentElement.GetElementsByTagName("CodigoServico")[0].InnerText;            
            short tipoDocTomador;
            var cpfcnpjTomador = doc.DocumentElement.GetElementsByTagName("CPFCNPJTomador")[0].InnerText;
            // The type comes from the child element names inside CPFCNPJTomador: a CPF child gives
            // 1, CNPJ gives 2, NIF or NaoNIF gives 4, and anything else, such as an empty element,
            // gives 3. The text CNPJ does not contain CPF, so testing CPF first does not catch
            // CNPJ children.
            if (doc.DocumentElement.GetElementsByTagName("CPFCNPJTomador")[0].InnerXml.Contains("CPF"))
                tipoDocTomador = 1;
            else
                if (doc.DocumentElement.GetElementsByTagName("CPFCNPJTomador")[0].InnerXml.Contains("CNPJ"))
                tipoDocTomador = 2;
            else
                if (doc.DocumentElement.GetElementsByTagName("CPFCNPJTomador")[0].InnerXml.Contains("NIF") || doc.DocumentElement.GetElementsByTagName("CPFCNPJTomador")[0].InnerXml.Contains("NaoNIF"))
                tipoDocTomador = 4;
            else
                tipoDocTomador = 3;
            // Defaults for a message with no intermediary; type 3 keeps the intermediary out of
            // the V1 string.
            short tipoDocIntermediario = 3;
            var cpfcnpjIntermediario = string.Empty;
            var issRetidoIntermediario = "N";

            // The test runs on the whole serialized document; once inside, ISSRetidoIntermediario
            // must also exist or its [0] read throws.
            if (doc.InnerXml.Contains("CPFCNPJIntermediario"))
            {
                // With neither a CPF nor a CNPJ child the type stays 3, while the number and ISS
                // flag are still read.
                if (doc.DocumentElement.GetElementsByTagName("CPFCNPJIntermediario")[0].InnerXml.Contains("CPF"))
                    tipoDocIntermediario = 1;
                else
                    if (doc.DocumentElement.GetElementsByTagName("CPFCNPJIntermediario")[0].InnerXml.Contains("CNPJ"))
                    tipoDocIntermediario = 2;
                cpfcnpjIntermediario = doc.DocumentElement.GetElementsByTagName("CPFCNPJIntermediario")[0].InnerText;
                issRetidoIntermediario = doc.DocumentElement.GetElementsByTagName("ISSRetidoIntermediario")[0].InnerText;
            }
            string input;
            if (_emitente.VersaoNfse == VersaoSchemaNfse.SaoPauloVersao2Comp)
                input = ObterTagAssinaturaV2(inscricaoMunicipalPrestador, serieRps, numeroRps, dataEmissaoRps, tributacao, situacaoRps, tipoRecolhimento, valorTotalServicos, valorTotalDeducoes, codigoAtividade, tipoDocTomador, cpfcnpjTomador, tipoDocIntermediario, cpfcnpjIntermediario, issRetidoIntermediario);
            else
                input = ObterTagAssinaturaV1(inscricaoMunicipalPrestador, serieRps, numeroRps, dataEmissaoRps, tributacao, situacaoRps, tipoRecolhimento, valorTotalServicos, valorTotalDeducoes, codigoAtividade, tipoDocTomador, cpfcnpjTomador, tipoDocIntermediario, cpfcnpjIntermediario, issRetidoIntermediario);
            // The signature covers this fixed-width string, not the XML itself.
            var assinatura = SignRPS(_certificateX509, input);

            doc.DocumentElement.GetElementsByTagName("Assinatura")[0].InnerText = assinatura;
            // xmlEnvio now holds the document with Assinatura filled, which AssinarRPS signs next.
            xmlEnvio = doc.OuterXml;
        }

        /// <summary>
        /// Fixed-width layout: inscrição padded to 8 digits, série to 5 characters with trailing
        /// spaces, número to 12 digits, the date as yyyyMMdd, the three flags, two 15-digit amounts
        /// and a 5-digit service code. For example, série A with número 42 gives "A
        /// 000000000042". PadLeft and PadRight never cut, so longer values widen the string.
        /// </summary>
        private static string ObterTagAssinaturaV1(
            string inscricaoMunicipalPrestador, string serieRps, string numeroRps, DateTime dataEmissaoRps, string tributacao, string situacaoRps, string tipoRecolhimento, string valorTotalServicos, 
            string valorTotalDeducoes, string codigoAtividade, short tipoDocTomador, string cpfcnpjTomador, short tipoDocIntermediario, string cpfcnpjIntermediario, string issRetidoIntermediario)
        {
            var input = new System.Text.StringBuilder();
            input.Append(inscricaoMunicipalPrestador.PadLeft(8, '0'));
            input.Append(serieRps.PadRight(5, ' '));
            input.Append(numeroRps.PadLeft(12, '0'));
            input.Append(dataEmissaoRps.ToString("yyyyMMdd"));
            input.Append(tributacao);
            input.Append(situacaoRps);
            input.Append(tipoRecolhimento);
            input.Append(valorTotalServicos.PadLeft(15, '0'));
            input.Append(valorTotalDeducoes.PadLeft(15, '0'));
            input.Append(codigoAtividade.PadLeft(5, '0'));

            // Tomador types 3 and 4 add nothing; types 1 and 2 add the digit and the document
            // padded to 14, so type 1 with 123 gives 100000000000123.
            if (tipoDocTomador < 3)
            {
                input.Append(tipoDocTomador);
                input.Append(cpfcnpjTomador.PadLeft(14, '0'));
            }
            // The intermediary block also appends the ISSRetidoIntermediario text exactly as read.
            if (tipoDocIntermediario < 3)
            {
                input.Append(tipoDocIntermediario);
                input.Append(cpfcnpjIntermediario.PadLeft(14, '0'));
                input.Append(issRetidoIntermediario);
            }

            return input.ToString();
        }

        /// <summary>
        /// Version 2 layout: inscrição widened to 12 digits, the tomador type digit always written,
        /// and no intermediary block.
        /// </summary>
        private static string ObterTagAssinaturaV2(
            string inscricaoMunicipalPrestador, string serieRps, string numeroRps, DateTime dataEmissaoRps, string tributacao, string situacaoRps, string tipoRecolhimento, string valorTotalServicos, 
            string valorTotalDeducoes, string codigoAtividade, short tipoDocTomador, string cpfcnpjTomador, short tipoDocIntermediario, string cpfcnpjIntermediario, string issRetidoIntermediario)
        {
            var input = inscricaoMunicipalPrestador.PadLeft(12, '0') +
                        serieRps.PadRight(5, ' ') +
                        numeroRps.PadLeft(12, '0') +
                        dataEmissaoRps.ToString("yyyyMMdd") +
                        tributacao +
                        situacaoRps +
                        tipoRecolhimento +
                        valorTotalServicos.PadLeft(15, '0') +
                        valorTotalDeducoes.PadLeft(15, '0') +
                        codigoAtividade.PadLeft(5, '0') +
                        tipoDocTomador;

            // Types 3 and 4 are followed by fourteen zeros, so type 3 appends 3 and then
            // 00000000000000; the default case adds nothing after the digit.
            switch (tipoDocTomador)
            {
                case 1:
                case 2:
                    {
                        input += cpfcnpjTomador.PadLeft(14, '0');
                        break;
                    }
                case 3:
                case 4:
                    {
                        input += new string('0', 14);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }

            return input;
        }

        /// <summary>
        /// Hashes the string with SHA-1 and signs the hash with the certificate's RSA private key
        /// through RSACryptoServiceProvider.SignHash (PKCS#1 v1.5), returning Base64. The
        /// certificate's PrivateKey must be an RSACryptoServiceProvider, otherwise the cast or the
        /// SignHash call fails.
        /// </summary>
        public static string SignRPS(System.Security.Cryptography.X509Certificates.X509Certificate2 Cert, string sAssinatura)
        {
            var Assinatura = String.Empty;
            // Encoding.Default depends on the runtime and machine, so non-ASCII characters in the
            // string, for instance in the série, can give different bytes and a different
            // signature.
            byte[] byt = System.Text.Encoding.Default.GetBytes(sAssinatura);

            var sha1 = new System.Security.Cryptography.SHA1CryptoServiceProvider();
            var pk = (System.Security.Cryptography.RSACryptoServiceProvider)Cert.PrivateKey;
            byte[] hash = pk.SignHash(sha1.ComputeHash(byt), System.Security.Cryptography.CryptoConfig.MapNameToOID("SHA1"));
            Assinatura = Convert.ToBase64String(hash);
            return Assinatura;
        }
    }
}
