/*
 * Wraps an already specific NFSe XML, whose root holds an SDTRPS element in the "NFe" namespace,
 * into a lot with one note carrying the RPS number and series, and builds the XML request for a
 * note's print link. Conversion from the standard layout is not offered: both transform methods
 * throw NotSupportedException. Problems reading the note's data are recorded on the lot's status
 * and MensagemErro and are not thrown, while malformed input and a missing SDTRPS do throw.
 * SetConfiguracao must run before ObterLote, which reads the emitter's Id.
 */
using System;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using MelleVik.Modelo.Repositorios;

namespace MelleVik.Aplicacao.NFSe.Processador.Transparencia
{
    public class ProcessadorLoteNFSeTransparencia : IProcessadorLoteNFSe, IProcessadorETransparencia
    {
        private readonly TipoProcessamento _tipoProcessamento;
        /// <summary>
        /// Shared by every ObterLote call. Its MensagemErro is appended to with +=, so messages
        /// from earlier calls stay on it.
        /// </summary>
        private readonly LoteNFSe _loteAProcessar = new LoteNFSe();
        private string _xmlEnvio;
        private string _mensagemErro;
        private Emitente _emitente;
        private X509Certificate2 _certificateX509;
        private Certificado _certificado;
        private IRepositorioLoteNFSe _repoLoteNFse;
        private WebServiceNFSe _webService;

        public ProcessadorLoteNFSeTransparencia(TipoProcessamento tipoProcessamento)
        {
            _tipoProcessamento = tipoProcessamento;
        }

        /// <summary>
        /// Copies configuration onto the lot. Without a prior SetConfiguracao, _emitente is null
        /// and ProcessarNotas throws a null reference before any error handling starts.
        /// </summary>
        public LoteNFSe ObterLote(string xmlLote)
        {
            _loteAProcessar.Emitente = _emitente;
            _loteAProcessar.Certificado = _certificado;
            _loteAProcessar.WebService = _webService;
            _xmlEnvio = xmlLote;
            return this.ProcessaGeracaoNota();
        }

        public void SetConfiguracao(Emitente emitente, Certificado certificado, X509Certificate2 certificateX509, IRepositorioLoteNFSe repoLoteNFse, WebServiceNFSe webService, string xmlAdicional)
        {
            _emitente = emitente;
            _certificado = certificado;
            _certificateX509 = certificateX509;
            _repoLoteNFse = repoLoteNFse;
            _webService = webService;
        }

        /// <summary>
        /// Notes are read first; AssinarRps then stores the unchanged input string as the lot's
        /// generated XML.
        /// </summary>
        private LoteNFSe ProcessaGeracaoNota()
        {
            this.ProcessarNotas();
            this.AssinarRps();

            return _loteAProcessar;
        }

        private void AssinarRps()
        {
            _loteAProcessar.SetXmlLoteGerado(_xmlEnvio);
        }

        private void ProcessarNotas()
        {
            // Parsed outside any try, so malformed XML reaches the caller as an XmlException.
            XDocument xmlEnvioSincrono = XDocument.Parse(_xmlEnvio);

            XElement xmlRoot = xmlEnvioSincrono.Root;

            var notaAProcessar = new NotaFiscalServico
            {
                IdEmitente = _emitente.Id
            };

            // The namespace URI is the literal "NFe"; an SDTRPS without that namespace is treated
            // as absent.
            XElement infRps = xmlRoot.Element(XName.Get("SDTRPS", @"NFe"));

            if (infRps == null)
            {
                throw new Exception("A nota informada não contém informações.");
            }

            // Reset on each call so that the status check below sees only this note's problems.
            this._mensagemErro = null;
            string idNota = string.Empty;

            try
            {
                // idNota is passed by ref, so an exception thrown part way still leaves any RPS
                // number already read available for the message.
                SetarDadosGeraisNota(infRps, notaAProcessar, ref idNota);

                if (!string.IsNullOrEmpty(this._mensagemErro))
                {
                    _loteAProcessar.StatusLote = StatusLote.ErroNoEnvio;
                }
            }
            catch (Exception ex)
            {

                // Example: NumRps "12A" makes Convert.ToInt32 throw before idNota is set, which
                // gives "Nota:  Mensagem: ..." with an empty number. A missing Reg20 also ends
                // here, as a null reference.
                _loteAProcessar.StatusLote = StatusLote.ErroNoEnvio;
                _mensagemErro = $"Nota: {idNota} Mensagem: {ex.Message}";
            }

            try
            {
                // An XmlException from this reload skips the inclusion below, so the note is left
                // out of the lot and only a message is appended.
                XmlReader xmlReader = xmlRoot.CreateReader();
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.Load(xmlReader);

                // XElement.ToString writes the root element indented and without an XML
                // declaration.
                notaAProcessar.NotaXml = xmlRoot.ToString();

                notaAProcessar.Lote = _loteAProcessar;
                _loteAProcessar.IncluirNotaFiscalServico(notaAProcessar);
                // The note is included even after an error above; in that case the lot already has
                // status ErroNoEnvio. With no error, the status is not touched here.
                _loteAProcessar.MensagemErro += _mensagemErro;
            }
            catch (XmlException)
            {
                _loteAProcessar.MensagemErro += $" Erro ao incluir a nota n°: {idNota} no lote.";
            }
        }

        private void SetarDadosGeraisNota(XElement infRps, NotaFiscalServico notaAProcessar, ref string idNota)
        {
            // Only the first Reg20 and the first Reg20Item are read. A missing Reg20 throws a null
            // reference, a missing Reg20Item only adds a message, and a missing NumRps or SerRps
            // leaves that note value untouched.
            XElement elementoReg20 = infRps.Element(XName.Get("Reg20", @"NFe"));
            XElement elementoReg20Item = elementoReg20.Element(XName.Get("Reg20Item", @"NFe"));

            if (elementoReg20Item != null)
            {
                XElement numeroRps = elementoReg20Item.Element(XName.Get("NumRps", @"NFe"));
                if (numeroRps != null)
                {
                    notaAProcessar.NumeroRps = Convert.ToInt32(numeroRps.Value);
                    idNota = numeroRps.Value;
                }

                XElement serieRps = elementoReg20Item.Element(XName.Get("SerRps", @"NFe"));
                if (serieRps != null)
                  notaAProcessar.Serie = serieRps.Value;
            }
            else
            {
                this._mensagemErro += " Elemento Reg20Item não existe";
            }
        }

        public string TransformarXmlLotePadraoEmXmlEspecifico(string xmlPadrao)
        {
            throw new NotSupportedException("Transformação de xml não suportada pelo padrão Transparência.");
        }

        public string TransformarXmlGerarNFSePadraoEmXmlEspecifico(string xmlPadrao)
        {
            throw new NotSupportedException("Transformação de xml não suportada pelo padrão Transparência.");
        }

        private static string EscaparXml(string valor)
        {
            return SecurityElement.Escape(valor);
        }

        /// <summary>
        /// Builds the print request from children of the root in the host namespace. Usuário,
        /// contribuinte, month and year are required, and a missing one raises a message naming the
        /// field. RPS and note series and numbers are optional and become empty tags. Versao is
        /// always 2.00.
        /// </summary>
        public string ObterXmlLinkImpressao(string _xmlUnificado)
        {
            string xmlnsHost = "http://www.ixvinia.com.br/HostNFe";
            try
            {
                XDocument xmlCancelamento = XDocument.Parse(_xmlUnificado);
                XElement xmlRoot = xmlCancelamento.Root;

                if (xmlRoot == null)
                    throw new Exception("Xml sem elemento raiz: " + _xmlUnificado);

                XElement codigoUsuario = xmlRoot.Element(XName.Get("CodigoUsuario", xmlnsHost));
                XElement codigoContribuinte = xmlRoot.Element(XName.Get("CodigoContribuinte", xmlnsHost));
                XElement mes = xmlRoot.Element(XName.Get("CompetenciaMes", xmlnsHost));
                XElement ano = xmlRoot.Element(XName.Get("CompetenciaAno", xmlnsHost));
                XElement serieRps = xmlRoot.Element(XName.Get("SerieRps", xmlnsHost));
                XElement rpsNumero = xmlRoot.Element(XName.Get("NumeroRps", xmlnsHost));
                XElement serieNota = xmlRoot.Element(XName.Get("SerieNota", xmlnsHost));
                XElement notaNumero = xmlRoot.Element(XName.Get("NumeroNota", xmlnsHost));
                
                if (codigoUsuario == null)
                    throw new Exception("Código do Usuário não informado no xml");

                if (codigoContribuinte == null)
                    throw new Exception("Código do Contribuinte não informado no xml");

                if (mes == null)
                    throw new Exception("Mês de Compentência não informado no xml");

                if (ano == null)
                    throw new Exception("Ano de Compentência não informado no xml");

                StringBuilder xmlCancelamentoNfseTransparencia = new StringBuilder();
                xmlCancelamentoNfseTransparencia.AppendLine("<SDT_IMPRESSAO_IN>");
                xmlCancelamentoNfseTransparencia.AppendLine("  <Login>");
                xmlCancelamentoNfseTransparencia.AppendLine("   <CodigoUsuario>" + EscaparXml(codigoUsuario?.Value) + "</CodigoUsuario>");
                xmlCancelamentoNfseTransparencia.AppendLine("   <CodigoContribuinte>" + EscaparXml(codigoContribuinte?.Value) + "</CodigoContribuinte>");
                xmlCancelamentoNfseTransparencia.AppendLine("   <Versao>2.00</Versao>");
                xmlCancelamentoNfseTransparencia.AppendLine("  </Login>");
                xmlCancelamentoNfseTransparencia.AppendLine("  <Nota>");
                xmlCancelamentoNfseTransparencia.AppendLine("   <Competencia_Mes>" + EscaparXml(mes?.Value) + "</Competencia_Mes>");
                xmlCancelamentoNfseTransparencia.AppendLine("   <Competencia_Ano>" + EscaparXml(ano?.Value) + "</Competencia_Ano>");
                xmlCancelamentoNfseTransparencia.AppendLine("   <RPS_Serie>" + EscaparXml(serieRps?.Value) + "</RPS_Serie>");
                xmlCancelamentoNfseTransparencia.AppendLine("   <RPS_Numero>" + EscaparXml(rpsNumero?.Value) + "</RPS_Numero>");
                xmlCancelamentoNfseTransparencia.AppendLine("   <Nota_Serie>" + EscaparXml(serieNota?.Value) + "</Nota_Serie>");
                xmlCancelamentoNfseTransparencia.AppendLine("   <Nota_Numero>" + EscaparXml(notaNumero?.Value) + "</Nota_Numero>");
                xmlCancelamentoNfseTransparencia.AppendLine("  </Nota>");
                xmlCancelamentoNfseTransparencia.AppendLine("</SDT_IMPRESSAO_IN>");

                return xmlCancelamentoNfseTransparencia.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
