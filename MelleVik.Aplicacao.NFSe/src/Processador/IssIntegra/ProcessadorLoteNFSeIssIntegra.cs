/*
 * Turns a lote of RPS records into data and signed XML for a municipal NFS-e web service, and
 * rewrites a host-format lote into the flat XML that service expects. SetConfiguracao must run
 * first, because both paths read the emitente and the lote path also needs the certificate and
 * web-service settings. ObterLote stores the incoming XML in XmlEnvio and passes it through three
 * steps in order: read the lote number, build one NotaFiscalServico per Rps, then sign the whole
 * XML. Every one of these steps fills the single LoteAProcessar instance that ObterLote returns.
 * TransformarXmlLotePadraoEmXmlEspecifico builds its output with string concatenation, and each
 * free-text value goes through SecurityElement.Escape.
 */
using MelleVik.Aplicacao;
using MelleVik.Aplicacao.NFSe.Schema;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using MelleVik.Modelo.Repositorios;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Linq;
namespace MelleVik.Aplicacao.NFSe.Processador.IssIntegra
{
    public class ProcessadorLoteNFSeIssIntegra : IProcessadorLoteNFSe, IProcessadorIssIntegra
    {
        /// <summary>
        /// Set once by the constructor; nothing else in this class reads it.
        /// </summary>
        readonly TipoProcessamento TipoProcessamento;
        /// <summary>
        /// Raw lote XML from the latest ObterLote call. The lote number step, the RPS step and the
        /// signing step each read it separately.
        /// </summary>
        string XmlEnvio;
        /// <summary>
        /// Error text for the RPS being processed. ProcessarNota clears it for each RPS,
        /// SetarDadosGeraisDaNota appends to it, and the result is then copied into the lote's
        /// MensagemErro.
        /// </summary>
        string MensagemErro;
        /// <summary>
        /// Namespace of the host-format input read by TransformarXmlLotePadraoEmXmlEspecifico and
        /// its helpers.
        /// </summary>
        const string xmlnsHost = "http://www.ixvinia.com.br/HostNFe";
        /// <summary>
        /// Namespace tried first when reading lote XML in ObterLote. Each lookup there falls back
        /// to the same element name with no namespace.
        /// </summary>
        const string xmlns = "https://passos-mg.issintegra.com.br/webservices/abrasf/api";
        Emitente _emitente;
        X509Certificate2 CertificateX509;
        Certificado OCertificado;
        IRepositorioLoteNFSe RepoLoteNFse;
        /// <summary>
        /// One lote object per processor, created with the instance. Every ObterLote call fills
        /// this same object and returns it.
        /// </summary>
        readonly LoteNFSe LoteAProcessar = new LoteNFSe();
        WebServiceNFSe WebService;
        string CodIbge;

        public ProcessadorLoteNFSeIssIntegra(TipoProcessamento _tipoProcessamento)
        {
            TipoProcessamento = _tipoProcessamento;
        }

        /// <summary>
        /// Copies the configured emitente, certificate and web service onto the lote, then runs the
        /// generation steps. Call SetConfiguracao first, or the lote gets null references.
        /// </summary>
        public LoteNFSe ObterLote(string xmlLote)
        {
            LoteAProcessar.Emitente = _emitente;
            LoteAProcessar.Certificado = OCertificado;
            LoteAProcessar.WebService = WebService;
            XmlEnvio = xmlLote;
            return ProcessaGeracaoLote();
        }

        /// <summary>
        /// xmlAdicional is accepted but not stored.
        /// </summary>
        public void SetConfiguracao(Emitente emitente, Certificado certificado, X509Certificate2 certificateX509, IRepositorioLoteNFSe repoLoteNFse, WebServiceNFSe webService, string xmlAdicional)
        {
            _emitente = emitente;
            OCertificado = certificado;
            CertificateX509 = certificateX509;
            RepoLoteNFse = repoLoteNFse;
            WebService = webService;
        }

        /// <summary>
        /// Runs the three steps in the order they depend on: lote number, then notes, then
        /// signature. Only the first step is inside this try, so failures from ProcessarNota or
        /// AssinarLoteXml reach the caller with their own messages.
        /// </summary>
        LoteNFSe ProcessaGeracaoLote()
        {
            try
            {
                // LoadOptions.None drops insignificant whitespace, so element values come back as
                // written.
                XDocument xDoc = XDocument.Parse(XmlEnvio, LoadOptions.None);
                XElement xRoot = xDoc.Root;


                // // Tag LoteRps
                XElement xLoteRps = xRoot.Element(XName.Get("LoteRps", xmlns));
                // Namespaced lookup first, then the same name with no namespace, so input with or
                // without the namespace is accepted.
                if (xLoteRps == null)
                    xLoteRps = xRoot.Element(XName.Get("LoteRps"));
                if (xLoteRps != null)
                {
                    XElement xNumLote = xLoteRps.Element(XName.Get("NumeroLote", xmlns));
                    if (xNumLote == null)
                        xNumLote = xLoteRps.Element(XName.Get("NumeroLote"));
                    // A missing NumeroLote leaves Sequencia unchanged. A non-numeric value such as
                    // "12A" makes Convert.ToInt32 throw FormatException, which is caught below and
                    // rethrown with the "Não foi possível gerar Lote" prefix.
                    if (xNumLote != null)
                        LoteAProcessar.Sequencia = Convert.ToInt32(xNumLote.Value);
                }
            }
            catch (XmlException ex)
            {
                // Parse errors keep only their message text, so the caller sees a plain Exception
                // either way.
                throw new Exception(ex.Message);
            }
            catch (Exception ex)
            {
                throw new Exception("Não foi possível gerar Lote: " + ex.Message);
            }

            ProcessarNota();
            AssinarLoteXml();
            return LoteAProcessar;
        }

        /// <summary>
        /// Builds one NotaFiscalServico from each Rps under LoteRps/ListaRps and adds it to
        /// LoteAProcessar. A missing LoteRps, a missing ListaRps or a list with no Rps stops the
        /// whole lote with an exception. A failure inside one RPS only marks the lote as ErroLayout
        /// and moves on to the next RPS.
        /// </summary>
        void ProcessarNota()
        {
            try
            {
                // XmlEnvio is parsed again here rather than reusing the document from
                // ProcessaGeracaoLote.
                XDocument xDoc = XDocument.Parse(XmlEnvio, LoadOptions.None);
                XElement xRoot = xDoc.Root;
                IList<XElement> xRps = null;

                // // Tag LoteRps
                XElement xLoteRps = xRoot.Element(XName.Get("LoteRps", xmlns));
                if (xLoteRps == null)
                    xLoteRps = xRoot.Element(XName.Get("LoteRps"));
                if (xLoteRps == null)
                    throw new Exception("Xml sem Elemento LoteRps");

                // Tag ListaRps
                XElement xListaRps = xLoteRps.Element(XName.Get("ListaRps", xmlns));
                if (xListaRps == null)
                    xListaRps = xLoteRps.Element(XName.Get("ListaRps"));
                if (xListaRps == null)
                    throw new Exception("Lista RPS não encontrada!");

                // Rps elements are taken from the namespace first. If none are found, the
                // unqualified name is tried, so namespaced and plain Rps tags are never mixed in
                // one list.
                var nodos = xListaRps.Elements(XName.Get("Rps", xmlns));
                if (!nodos.Any())
                    nodos = xListaRps.Elements(XName.Get("Rps"));
                if (!nodos.Any())
                    throw new Exception("Nenhum RPS encontrado!");
                xRps = nodos.ToList();

                foreach (XElement item in xRps)
                {
                    NotaFiscalServico nota = new NotaFiscalServico()
                    {
                        IdEmitente = _emitente.Id
                    };
                    // Cleared for each RPS so messages from an earlier RPS are not carried into
                    // this one.
                    MensagemErro = null;
                    string idNota = string.Empty;
                    // Errors in this block are contained to one RPS. A missing InfRps causes a
                    // NullReferenceException, and a non-numeric Numero causes a FormatException.
                    // Both are caught below and turned into ErroLayout plus a message, so the loop
                    // continues.
                    try
                    {
                        SetarDadosGeraisDaNota(item, nota, idNota);
                        // SetarDadosGeraisDaNota can report a problem without throwing, by
                        // appending to MensagemErro. A non-empty message is enough to mark the
                        // lote as ErroLayout.
                        if (!string.IsNullOrEmpty(MensagemErro))
                        {
                            LoteAProcessar.StatusLote = StatusLote.ErroLayout;
                        }
                    }
                    catch (Exception ex)
                    {
                        LoteAProcessar.StatusLote = StatusLote.ErroLayout;
                        MensagemErro = "Nota " + idNota + ": Mensagem " + ex.Message;
                    }

                    // Incluir nota no Lote
                    try
                    {
                        // Loading the element into an XmlDocument is the step that can raise the
                        // XmlException caught below. When that happens, the note is not added and
                        // only a message is appended.
                        var doc = item.CreateReader();
                        XmlDocument dc = new XmlDocument();
                        dc.Load(doc);
                        // The note keeps the XML of its own Rps element, including the namespace
                        // declaration if one is present.
                        nota.NotaXml = item.ToString();
                        nota.Lote = LoteAProcessar;

                        LoteAProcessar.IncluirNotaFiscalServico(nota);
                        // Appended after the note is added, so the lote's MensagemErro collects
                        // the error text of every RPS in order. A null MensagemErro appends
                        // nothing.
                        LoteAProcessar.MensagemErro += MensagemErro;
                    }
                    catch (XmlException)
                    {
                        LoteAProcessar.MensagemErro += $" Erro ao incluir Nota Nº: {idNota} no Lote";
                    }
                }
            }
            catch (NullReferenceException)
            {
                throw new Exception("Arquivo informado não é um xml válido!");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Signs the full XmlEnvio with the configured X509 certificate and stores the signed text
        /// on the lote. This must run after the notes are built, because ProcessaGeracaoLote
        /// returns the lote immediately afterwards.
        /// </summary>
        void AssinarLoteXml()
        {
            string loteAssinado = string.Empty;


            AssinadorXMLAbrasf assinador = new AssinadorXMLAbrasf(CertificateX509, XmlEnvio);
            // The two arguments are the element names LoteRps and EnviarLoteRpsEnvio that the
            // signer is pointed at.
            loteAssinado = assinador.AssinarLoteIssIntegra("LoteRps", "EnviarLoteRpsEnvio");



            LoteAProcessar.SetXmlLoteGerado(loteAssinado);
        }

        /// <summary>
        /// Copies Numero and Serie from InfRps/IdentificacaoRps onto the note. Each lookup tries
        /// the namespace and then no namespace. A missing InfRps throws a NullReferenceException,
        /// which ProcessarNota catches. A missing IdentificacaoRps only appends a message.
        /// </summary>
        void SetarDadosGeraisDaNota(XElement infRps, NotaFiscalServico notaFiscal, string idNota)
        {
            // Informações do RPS
            XElement xInf = infRps.Element(XName.Get("InfRps", xmlns));
            if (xInf == null)
                xInf = infRps.Element(XName.Get("InfRps"));

            // Tag Identificação Rps
            XElement xtagIdentificacaoRps = xInf.Element(XName.Get("IdentificacaoRps", xmlns));
            if (xtagIdentificacaoRps == null)
                xtagIdentificacaoRps = xInf.Element(XName.Get("IdentificacaoRps"));

            if (xtagIdentificacaoRps != null)
            {
                XElement xNumeroRps = xtagIdentificacaoRps.Element(XName.Get("Numero", xmlns));
                if (xNumeroRps == null)
                    xNumeroRps = xtagIdentificacaoRps.Element(XName.Get("Numero"));

                XElement xSerieRps = xtagIdentificacaoRps.Element(XName.Get("Serie", xmlns));
                if (xSerieRps == null)
                    xSerieRps = xtagIdentificacaoRps.Element(XName.Get("Serie"));

                if (xNumeroRps != null)
                {
                    // Numero must be an integer. For example, "105" sets NumeroRps to 105, while
                    // "105A" throws FormatException and the caller catches it.
                    notaFiscal.NumeroRps = Convert.ToInt32(xNumeroRps.Value);
                    // idNota is a value parameter, so this assignment changes only the local copy.
                    idNota = xNumeroRps.Value;
                }

                if (xSerieRps != null)
                {
                    notaFiscal.Serie = xSerieRps.Value;
                }
            }
            else
            {
                MensagemErro += " Elemento IdentificacaoRps não encontrado";
            }
        }

        /// <summary>
        /// Part of the processor interface. This processor always throws NotImplementedException
        /// for this operation.
        /// </summary>
        public string TransformarXmlGerarNFSePadraoEmXmlEspecifico(string xmlPadrao)
        {
            throw new NotImplementedException("Sistema ISSIntegra não implementa GerarNFse");

        }

        /// <summary>
        /// Converts host-format lote XML into the target EnviarLoteRpsEnvio layout. Only the first
        /// child of ListaRps is used, so the output always declares QuantidadeRps 1. Required
        /// groups are LoteRps, ListaRps, the inner Rps with IdentificacaoRps, TomadorServico,
        /// Prestador and Servico. If any is missing, an ApplicationException is thrown that
        /// includes the whole input XML. ConstrucaoCivil is optional.
        /// </summary>
        public string TransformarXmlLotePadraoEmXmlEspecifico(string xmlPadrao)
        {
            try
            {
                // Obtendo dados da Nota
                XDocument xDoc = XDocument.Parse(xmlPadrao);
                // XDocument.Parse rejects text with no root element, so this check acts as a guard
                // before the namespaced lookups.
                XElement xRoot = xDoc.Root;
                if (xRoot == null)
                    throw new ApplicationException("Elemento Raiz inexistente no envio do lote: " + xmlPadrao);

                // Tag LoteRps
                XElement xLoteRps = xRoot.Element(XName.Get("LoteRps", xmlnsHost));
                if (xLoteRps == null)
                    throw new ApplicationException("Não identificado grupo LoteRps no xml: " + xmlPadrao);

                // Tag ListaRps
                XElement xListaRps = xLoteRps.Element(XName.Get("ListaRps", xmlnsHost));
                if (xListaRps == null)
                    throw new ApplicationException("Não identificado grupo ListaRps no xml: " + xmlPadrao);

                var xRps = xListaRps.Elements();
                if (xRps == null)
                    throw new ApplicationException("Não foi possível obter relação de RPS no xml: " + xmlPadrao);
                // ElementAt(0) takes the first child of ListaRps, whatever its name. An empty
                // ListaRps makes ElementAt throw instead of returning null.
                XElement xNoRps = xRps.ElementAt(0);
                if (xNoRps == null)
                    throw new ApplicationException("Não foi possível deteminar o RPS para envio: " + xmlPadrao);
                // The first child of ListaRps wraps an inner Rps element. IdentificacaoRps,
                // DataEmissao and Status are read from that inner Rps, while Tomador, Prestador,
                // Servico and the tax flags are read from the outer child.
                XElement xNoRpsRps = xNoRps.Element(XName.Get("Rps", xmlnsHost));
                if (xNoRpsRps == null)
                    throw new ApplicationException("Não foi possível obter o RPS para envio: " + xmlPadrao);
                XElement xNoRpsRpsIdRps = xNoRpsRps.Element(XName.Get("IdentificacaoRps", xmlnsHost));
                if (xNoRpsRpsIdRps == null)
                    throw new ApplicationException("Não foi possível obter identificação do RPS para envio: " + xmlPadrao);
                // Tomador
                XElement xNoRpsTomador = xNoRps.Element(XName.Get("TomadorServico", xmlnsHost));
                if (xNoRpsTomador == null)
                    throw new ApplicationException("Não foi possível determinar o Tomador: " + xmlPadrao);
                // Prestador
                XElement xNoRpsPrestador = xNoRps.Element(XName.Get("Prestador", xmlnsHost));
                if (xNoRpsPrestador == null)
                    throw new ApplicationException("Não foi possível determinar o Prestador: " + xmlPadrao);
                // Servico
                XElement xNoRpsServico = xNoRps.Element(XName.Get("Servico", xmlnsHost));
                if (xNoRpsServico == null)
                    throw new ApplicationException("Não foi possível determinar os dados do Serviço: " + xmlPadrao);
                // ConstrucaoCivil
                XElement xNoConstrucaoCivil = xNoRps.Element(XName.Get("ConstrucaoCivil", xmlnsHost));

                StringBuilder xXmlIssIntegra = new StringBuilder();
                // LOTE
                _ = int.TryParse(xLoteRps.Element(XName.Get("NumeroLote", xmlnsHost))?.Value, out var numeroLote);
                // RPS
                _ = int.TryParse(xNoRps.Element(XName.Get("RegimeEspecialTributacao", xmlnsHost))?.Value, out var regEspecTrib);

                //RPS - DPS
                string numRps = xNoRpsRpsIdRps.Element(XName.Get("Serie", xmlnsHost))?.Value;
                // The Id attribute is looked up first in the host namespace, then with no
                // namespace. If both are empty, "Rps0001" is used.
                string rpsId = xNoRpsRps.Attribute(XName.Get("Id", xmlnsHost))?.Value;
                if (string.IsNullOrEmpty(rpsId))
                {
                    rpsId = xNoRpsRps.Attribute(XName.Get("Id"))?.Value;
                    if (string.IsNullOrEmpty(rpsId))
                        rpsId = "Rps0001";
                }
                // A purely numeric id gets the Rps prefix. For example, "15" or " 15" becomes
                // "Rps15", while "R15" or "Rps0001" stays as it is.
                if (int.TryParse(rpsId, out _))
                    rpsId = "Rps" + rpsId.Trim();


                // Montando XML do lote
                xXmlIssIntegra.AppendLine("<EnviarLoteRpsEnvio>");
                xXmlIssIntegra.AppendLine("<LoteRps>");
                xXmlIssIntegra.AppendLine($"<NumeroLote>{numeroLote}</NumeroLote>");
                xXmlIssIntegra.AppendLine("<Cnpj>" + _emitente.CNPJ + "</Cnpj>");
                xXmlIssIntegra.AppendLine("<InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</InscricaoMunicipal>");
                // Fixed at 1 because only one RPS is copied into the output.
                xXmlIssIntegra.AppendLine("<QuantidadeRps>1</QuantidadeRps>");

                xXmlIssIntegra.AppendLine("<ListaRps>");
                xXmlIssIntegra.AppendLine("<Rps>");
                xXmlIssIntegra.AppendLine("<InfRps>");
                xXmlIssIntegra.AppendLine("<IdentificacaoRps>");

                xXmlIssIntegra.AppendLine("<Numero>" + SecurityElement.Escape(xNoRpsRpsIdRps.Element(XName.Get("Numero", xmlnsHost))?.Value) + "</Numero>");
                xXmlIssIntegra.AppendLine("<Serie>" + SecurityElement.Escape(numRps) + "</Serie>");
                // Tipo is always written as 1, whatever the input contains.
                xXmlIssIntegra.AppendLine("<Tipo>1</Tipo>");
                xXmlIssIntegra.AppendLine("</IdentificacaoRps>");

                xXmlIssIntegra.AppendLine("<DataEmissao>" + SecurityElement.Escape(xNoRpsRps.Element(XName.Get("DataEmissao", xmlnsHost))?.Value) + "</DataEmissao>");
                xXmlIssIntegra.AppendLine("<NaturezaOperacao>" + SecurityElement.Escape(xNoRps.Element(XName.Get("NaturezaOperacao", xmlnsHost))?.Value) + "</NaturezaOperacao>");
                // The element is written only when a positive regime code was parsed. A missing,
                // zero or non-numeric value leaves it out.
                if (regEspecTrib > 0)
                    xXmlIssIntegra.AppendLine($"<RegimeEspecialTributacao>{regEspecTrib}</RegimeEspecialTributacao>");
                xXmlIssIntegra.AppendLine("<OptanteSimplesNacional>" + SecurityElement.Escape(xNoRps.Element(XName.Get("OptanteSimplesNacional", xmlnsHost))?.Value) + "</OptanteSimplesNacional>");
                // The host element IncentivoFiscal is copied into the target element
                // IncentivadorCultural.
                xXmlIssIntegra.AppendLine("<IncentivadorCultural>" + SecurityElement.Escape(xNoRps.Element(XName.Get("IncentivoFiscal", xmlnsHost))?.Value) + "</IncentivadorCultural>");
                xXmlIssIntegra.AppendLine("<Status>" + SecurityElement.Escape(xNoRpsRps.Element(XName.Get("Status", xmlnsHost))?.Value) + "</Status>");

                /// SERVIÇOS PRESTADOS - Tag Serviço
                xXmlIssIntegra.Append(ObterDadosServico(xNoRpsServico));

                /// PRESTADOR - Tag Prestador
                xXmlIssIntegra.Append(ObterDadosPrestador(xNoRpsPrestador));

                ///
                /// TOMADOR DO SERVIÇO - Tag Tomador
                /// 
                xXmlIssIntegra.Append(ObterDadosTomador(xNoRpsTomador));

                //
                // Dados da construção civil
                //
                if (xNoConstrucaoCivil != null)
                {
                    var codigoObra = xNoConstrucaoCivil.Element(XName.Get("CodigoObra", xmlnsHost))?.Value;
                    var art = xNoConstrucaoCivil.Element(XName.Get("Art", xmlnsHost))?.Value;
                    // ConstrucaoCivil is written only when CodigoObra has text. Art is copied as
                    // given, and a missing Art gives an empty element.
                    if (!string.IsNullOrEmpty(codigoObra))
                    {
                        xXmlIssIntegra.AppendLine("<ConstrucaoCivil>");
                        xXmlIssIntegra.AppendLine("<CodigoObra>" + SecurityElement.Escape(codigoObra) + "</CodigoObra>");
                        xXmlIssIntegra.AppendLine("<Art>" + SecurityElement.Escape(art) + "</Art>");
                        xXmlIssIntegra.AppendLine("</ConstrucaoCivil>");
                    }
                }

                // The RPS id goes at the end of InfRps, after the Servico, Prestador, Tomador and
                // ConstrucaoCivil groups.
                xXmlIssIntegra.AppendLine("<id>" + SecurityElement.Escape(rpsId) + "</id>");

                xXmlIssIntegra.AppendLine("</InfRps>");
                xXmlIssIntegra.AppendLine("</Rps>");
                xXmlIssIntegra.AppendLine("</ListaRps>");
                // The lote id is "L" followed by the parsed lote number, placed after ListaRps.
                xXmlIssIntegra.AppendLine($"<id>L{numeroLote}</id>");
                xXmlIssIntegra.AppendLine("</LoteRps>");
                xXmlIssIntegra.AppendLine("</EnviarLoteRpsEnvio>");

                string retorno = xXmlIssIntegra.ToString();
                return retorno;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds the Servico group. Valores must be present, because elValores is dereferenced
        /// with no null check. Every amount that is missing or fails to parse is written as 0.00
        /// rather than left out.
        /// </summary>
        private string ObterDadosServico(XElement elServico)
        {
            StringBuilder sbServico = new StringBuilder();
            var elValores = elServico.Element(XName.Get("Valores", xmlnsHost));
            var xCodTribMun = elServico.Element(XName.Get("CodigoTributacaoMunicipio", xmlnsHost))?.Value;
            // CodigoCnae and MunicipioIncidencia are written as integers, so a missing or
            // non-numeric value becomes 0. For example, "0123456" is written as 123456.
            _ = int.TryParse(elServico.Element(XName.Get("CodigoCnae", xmlnsHost))?.Value, out var cnae);
            _ = int.TryParse(elServico.Element(XName.Get("MunicipioIncidencia", xmlnsHost))?.Value, out var ibge);

            // Dots are turned into commas and parsed with a fixed comma decimal separator, so
            // "1500.50" reads as 1500.50 whatever the current culture. A missing element
            // or failed parse gives 0.
            _ = decimal.TryParse(elValores.Element(XName.Get("ValorServicos", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out var valorServicos);
            _ = decimal.TryParse(elValores.Element(XName.Get("ValorDeducoes", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out var valorDeducoes);
            _ = decimal.TryParse(elValores.Element(XName.Get("ValorPis", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out var valorPis);
            _ = decimal.TryParse(elValores.Element(XName.Get("ValorCofins", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out var valorCofins);
            _ = decimal.TryParse(elValores.Element(XName.Get("ValorInss", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out var valorInss);
            _ = decimal.TryParse(elValores.Element(XName.Get("ValorIr", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out var valorIr);
            _ = decimal.TryParse(elValores.Element(XName.Get("ValorCsll", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out var valorCsll);
            _ = decimal.TryParse(elValores.Element(XName.Get("ValorIss", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out var valorIss);
            // These Ixvinia_ amounts are read from Servico itself, not from Valores.
            _ = decimal.TryParse(elServico.Element(XName.Get("Ixvinia_ValorIssRetido", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out var Ixvinia_ValorIssRetido);
            _ = decimal.TryParse(elValores.Element(XName.Get("OutrasRetencoes", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out var outrasRetencoes);
            _ = decimal.TryParse(elServico.Element(XName.Get("Ixvinia_BaseCalculo", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out var Ixvinia_BaseCalculo);
            _ = decimal.TryParse(elServico.Element(XName.Get("Ixvinia_ValorLiquidoNfse", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out var Ixvinia_ValorLiquidoNfse);
            _ = decimal.TryParse(elValores.Element(XName.Get("DescontoIncondicionado", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out var descontoIncondicionado);
            _ = decimal.TryParse(elValores.Element(XName.Get("DescontoCondicionado", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out var descontoCondicionado);
            _ = decimal.TryParse(elValores.Element(XName.Get("Aliquota", xmlnsHost))?.Value.Replace('.', ','), NumberStyles.Number, UtilNFSe.FormatoDecimalVirgula, out var aliquotaPontos);

            sbServico.AppendLine("<Servico>");
            sbServico.AppendLine("<Valores>");
            // Amounts are written with the invariant culture and at least two decimals. For
            // example, 1500.5 becomes "1500.50" and 0 becomes "0.00".
            sbServico.AppendLine("<ValorServicos>" + valorServicos.ToString("#0.00", CultureInfo.InvariantCulture) + "</ValorServicos>");
            sbServico.AppendLine("<ValorDeducoes>" + valorDeducoes.ToString("#0.00", CultureInfo.InvariantCulture) + "</ValorDeducoes>");
            sbServico.AppendLine("<ValorPis>" + valorPis.ToString("#0.00", CultureInfo.InvariantCulture) + "</ValorPis>");
            sbServico.AppendLine("<ValorCofins>" + valorCofins.ToString("#0.00", CultureInfo.InvariantCulture) + "</ValorCofins>");
            sbServico.AppendLine("<ValorInss>" + valorInss.ToString("#0.00", CultureInfo.InvariantCulture) + "</ValorInss>");
            sbServico.AppendLine("<ValorIr>" + valorIr.ToString("#0.00", CultureInfo.InvariantCulture) + "</ValorIr>");
            sbServico.AppendLine("<ValorCsll>" + valorCsll.ToString("#0.00", CultureInfo.InvariantCulture) + "</ValorCsll>");
            // IssRetido is copied as text from Servico, not from Valores, and is not parsed.
            sbServico.AppendLine("<IssRetido>" + SecurityElement.Escape(elServico.Element(XName.Get("IssRetido", xmlnsHost))?.Value) + "</IssRetido>");
            sbServico.AppendLine("<ValorIss>" + valorIss.ToString("#0.00", CultureInfo.InvariantCulture) + "</ValorIss>");
            sbServico.AppendLine("<ValorIssRetido>" + Ixvinia_ValorIssRetido.ToString("#0.00", CultureInfo.InvariantCulture) + "</ValorIssRetido>");
            sbServico.AppendLine("<OutrasRetencoes>" + outrasRetencoes.ToString("#0.00", CultureInfo.InvariantCulture) + "</OutrasRetencoes>");
            sbServico.AppendLine("<BaseCalculo>" + Ixvinia_BaseCalculo.ToString("#0.00", CultureInfo.InvariantCulture) + "</BaseCalculo>");
            // Aliquota is read as a percentage and written as a fraction with four decimals. For
            // example, an input of 5 becomes 0.0500, and 2.5 becomes 0.0250.
            aliquotaPontos /= 100;
            sbServico.AppendLine("<Aliquota>" + aliquotaPontos.ToString("#0.0000", CultureInfo.InvariantCulture) + "</Aliquota>");
            sbServico.AppendLine("<ValorLiquidoNfse>" + Ixvinia_ValorLiquidoNfse.ToString("#0.00", CultureInfo.InvariantCulture) + "</ValorLiquidoNfse>");
            sbServico.AppendLine("<DescontoIncondicionado>" + descontoIncondicionado.ToString("#0.00", CultureInfo.InvariantCulture) + "</DescontoIncondicionado>");
            sbServico.AppendLine("<DescontoCondicionado>" + descontoCondicionado.ToString("#0.00", CultureInfo.InvariantCulture) + "</DescontoCondicionado>");
            sbServico.AppendLine("</Valores>");
            sbServico.AppendLine("<ItemListaServico>" + SecurityElement.Escape(elServico.Element(XName.Get("ItemListaServico", xmlnsHost))?.Value) + "</ItemListaServico>");
            // The parsed integer is written even when it is 0.
            sbServico.AppendLine($"<CodigoCnae>{cnae}</CodigoCnae>");
            sbServico.AppendLine("<CodigoTributacaoMunicipio>" + SecurityElement.Escape(xCodTribMun) + "</CodigoTributacaoMunicipio>");
            sbServico.AppendLine("<Discriminacao>" + SecurityElement.Escape(elServico.Element(XName.Get("Discriminacao", xmlnsHost))?.Value) + "</Discriminacao>");
            // CodigoMunicipio in the output comes from the host MunicipioIncidencia element.
            sbServico.AppendLine($"<CodigoMunicipio>{ibge}</CodigoMunicipio>");
            sbServico.AppendLine("</Servico>");
            return sbServico.ToString();
        }
        /// <summary>
        /// Prestador identity always comes from the configured emitente's CNPJ and
        /// InscricaoMunicipal. The elPrestador argument is not read.
        /// </summary>
        private string ObterDadosPrestador(XElement elPrestador)
        {
            StringBuilder sbPrestador = new StringBuilder();
            sbPrestador.AppendLine("<Prestador>");
            sbPrestador.AppendLine("<Cnpj>" + _emitente.CNPJ + "</Cnpj>");
            sbPrestador.AppendLine("<InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</InscricaoMunicipal>");
            sbPrestador.AppendLine("</Prestador>");
            return sbPrestador.ToString();
        }
        /// <summary>
        /// Builds the Tomador group. IdentificacaoTomador, CpfCnpj, Endereco and Contato must all
        /// be present, because each is dereferenced with no null check. InscricaoMunicipal and the
        /// individual fields are optional.
        /// </summary>
        private string ObterDadosTomador(XElement elTomador)
        {
            var elIdTomador = elTomador.Element(XName.Get("IdentificacaoTomador", xmlnsHost));
            var elCpfCnpj = elIdTomador.Element(XName.Get("CpfCnpj", xmlnsHost));
            var elCpf = elCpfCnpj.Element(XName.Get("Cpf", xmlnsHost));
            var elCnpj = elCpfCnpj.Element(XName.Get("Cnpj", xmlnsHost));
            var elInscMun = elIdTomador.Element(XName.Get("InscricaoMunicipal", xmlnsHost));

            var elEndereco = elTomador.Element(XName.Get("Endereco", xmlnsHost));
            var elContato = elTomador.Element(XName.Get("Contato", xmlnsHost));

            // If a Cpf element is present, only Cpf is written. Otherwise Cnpj is written, and it
            // is empty when the input has neither.
            var tipoTomador = elCpf != null ? 1 : 2;
            var insMun = elInscMun?.Value;
            var rznSocial = elTomador.Element(XName.Get("RazaoSocial", xmlnsHost))?.Value;
            var edr = elEndereco.Element(XName.Get("Endereco", xmlnsHost))?.Value;
            var num = elEndereco.Element(XName.Get("Numero", xmlnsHost))?.Value;
            var comp = elEndereco.Element(XName.Get("Complemento", xmlnsHost))?.Value;
            var bairro = elEndereco.Element(XName.Get("Bairro", xmlnsHost))?.Value;
            var uf = elEndereco.Element(XName.Get("Uf", xmlnsHost))?.Value;
            // CodigoMunicipio and Cep are written as integers. For example, a Cep of "37900000" is
            // written as is, while "37900-000" fails to parse and is written as 0.
            _ = int.TryParse(elEndereco.Element(XName.Get("CodigoMunicipio", xmlnsHost))?.Value, out var codigoMunicipio);
            _ = int.TryParse(elEndereco.Element(XName.Get("Cep", xmlnsHost))?.Value, out var cep);
            // Special characters are removed from the free-text fields and the result is trimmed.
            // These values are still escaped when they are appended below.
            rznSocial = UtilNFSe.RetirarCaracteresEspeciais(rznSocial).Trim();
            edr = UtilNFSe.RetirarCaracteresEspeciais(edr).Trim();
            num = UtilNFSe.RetirarCaracteresEspeciais(num).Trim();
            comp = UtilNFSe.RetirarCaracteresEspeciais(comp).Trim();
            bairro = UtilNFSe.RetirarCaracteresEspeciais(bairro).Trim();

            StringBuilder sbTomador = new StringBuilder();
            sbTomador.AppendLine("<Tomador>");
            sbTomador.AppendLine("<IdentificacaoTomador>");
            sbTomador.AppendLine("<CpfCnpj>");
            switch (tipoTomador)
            {
                case 1:
                    sbTomador.AppendLine("<Cpf>" + SecurityElement.Escape(elCpf?.Value) + "</Cpf>");
                    break;
                case 2:
                    sbTomador.AppendLine("<Cnpj>" + SecurityElement.Escape(elCnpj?.Value) + "</Cnpj>");
                    break;
            }
            sbTomador.AppendLine("</CpfCnpj>");
            sbTomador.AppendLine("<InscricaoMunicipal>" + SecurityElement.Escape(insMun) + "</InscricaoMunicipal>");
            sbTomador.AppendLine("</IdentificacaoTomador>");

            sbTomador.AppendLine("<RazaoSocial>" + SecurityElement.Escape(rznSocial) + "</RazaoSocial>");
            sbTomador.AppendLine("<Endereco>");
            sbTomador.AppendLine("<Endereco>" + SecurityElement.Escape(edr) + "</Endereco>");
            sbTomador.AppendLine("<Numero>" + SecurityElement.Escape(num) + "</Numero>");
            sbTomador.AppendLine("<Complemento>" + SecurityElement.Escape(comp) + "</Complemento>");
            sbTomador.AppendLine("<Bairro>" + SecurityElement.Escape(bairro) + "</Bairro>");
            sbTomador.AppendLine($"<CodigoMunicipio>{codigoMunicipio}</CodigoMunicipio>");
            sbTomador.AppendLine("<Uf>" + SecurityElement.Escape(uf) + "</Uf>");
            sbTomador.AppendLine($"<Cep>{cep}</Cep>");
            sbTomador.AppendLine("</Endereco>");

            // Telefone and Email are trimmed but not passed through RetirarCaracteresEspeciais.
            var telefone = elContato.Element(XName.Get("Telefone", xmlnsHost))?.Value;
            var email = elContato.Element(XName.Get("Email", xmlnsHost))?.Value;
            sbTomador.AppendLine("<Contato>");
            sbTomador.AppendLine("<Telefone>" + SecurityElement.Escape(telefone?.Trim()) + "</Telefone>");
            sbTomador.AppendLine("<Email>" + SecurityElement.Escape(email?.Trim()) + "</Email>");
            sbTomador.AppendLine("</Contato>");
            sbTomador.AppendLine("</Tomador>");
            return sbTomador.ToString();
        }

        /// <summary>
        /// Stores the municipality code in CodIbge.
        /// </summary>
        public void SetarCodIbge(string codIbge)
        {
            this.CodIbge = codIbge;
        }

    }
}
