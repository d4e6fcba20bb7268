/*
 * Exposes a web method that records a recipient manifestation event for an NF-e: it re-signs the
 * caller's event XML with the emitente's certificate and sends it to the national web service.
 * ManifestaDestinarioXML runs four steps in a fixed order. ObterDadosXml reads the access key and
 * sequence number. SetarDados loads the emitente, certificate, environment, endpoint and X509
 * certificate into fields. AssinarXML signs the evento element with that certificate.
 * RealizarManifestacaoDestinatario sends the signed XML and wraps the reply in
 * ResultManifestacaoDestinatario. Exceptions from the first three steps reach the caller; only the
 * last step converts failures into a result with status Erro.
 */
using System;
using System.Linq;
using System.Runtime.Remoting;
using System.Web.Services;
using System.ComponentModel;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using MelleVik.Aplicacao.Sefaz.ValidadorSchema;
using MelleVik.Aplicacao.ServicoWCF;
using MelleVik.Aplicacao.Sefaz;
using MelleVik.Infraestrutura.Persistencia;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Repositorios;
using System.Security.Cryptography.X509Certificates;

namespace MelleVik.Aplicacao.ServicoWCF
{
    [WebService(Namespace = "http://MelleVik.WebServices/ManifestacaoDestinatario")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public class ManifestacaoDestinatario : WebServicePadrao
    {
        #region Objetos Globais
        /// <summary>
        /// The repositories are resolved from Registry by either constructor and are not reassigned
        /// afterwards.
        /// </summary>
        private IRepositorioEmitente repositorioEmitente;
        private IRepositorioWebService repositorioWebService;
        private readonly IRepositorioLote repositorioLote;
        /// <summary>
        /// emitente, webService, certificado, tipoAmbiente and certificadoX509 are filled by
        /// SetarDados and read by AssinarXML and RealizarManifestacaoDestinatario, so SetarDados
        /// must run before both on each call.
        /// </summary>
        private Emitente emitente;
        private MelleVik.Modelo.Entidades.WebService webService;
        private Certificado certificado;
        /// <summary>
        /// Starts null; AssinarXML creates an empty NotaFiscal when none exists, and ResultMensagem
        /// writes its fields into error messages whenever it is not null.
        /// </summary>
        private NotaFiscal notaFiscal;
        private TipoAmbiente tipoAmbiente;
        /// <summary>
        /// Assigned only by the constructor with parameters; with the parameterless constructor it
        /// stays null, and that null is passed to the Sefaz client.
        /// </summary>
        private readonly ConfiguracaoProxy proxy;
        private TimeSpan tempoAjuste;
        /// <summary>
        /// chaveAcesso and sequenciaEvento are filled by ObterDadosXml from the chNFe and
        /// nSeqEvento elements.
        /// </summary>
        private string chaveAcesso;
        private int sequenciaEvento;
        /// <summary>
        /// Loaded by SetarDados and used by AssinarXML as the signing certificate.
        /// </summary>
        private X509Certificate2 certificadoX509;
        #endregion Objetos Globais

        #region Construtores

        /// <summary>
        /// Leaves proxy null and tempoAjuste at TimeSpan.Zero.
        /// </summary>
        public ManifestacaoDestinatario()
        {
            Registry r = new Registry();
            repositorioEmitente = r.ObterDependencia<IRepositorioEmitente>();
            repositorioLote = r.ObterDependencia<IRepositorioLote>();
            repositorioWebService = r.ObterDependencia<IRepositorioWebService>();
        }

        /// <summary>
        /// Resolves the same three repositories as the parameterless constructor and also stores
        /// the time adjustment and the proxy.
        /// </summary>
        public ManifestacaoDestinatario(TimeSpan tempoAjusteSefaz, ConfiguracaoProxy _proxy)
        {
            tempoAjuste = tempoAjusteSefaz;
            proxy = _proxy;
            Registry r = new Registry();

            repositorioEmitente = r.ObterDependencia<IRepositorioEmitente>();

            repositorioLote = r.ObterDependencia<IRepositorioLote>();

            repositorioWebService = r.ObterDependencia<IRepositorioWebService>();
        }

        #endregion Construtores

        #region Métodos Invocaveis

        /// <summary>
        /// The order of the calls matters: AssinarXML needs certificadoX509 from SetarDados.
        /// Exceptions thrown by the first three calls, including parse errors and the
        /// ServicoException checks, are not caught here.
        /// </summary>
        public string ManifestaDestinarioXML(
            string cnpj,
            string nomeCertificado,
            int tipoAmbiente,
            string xmlManifestacao)
        {
            ObterDadosXml(xmlManifestacao);

            SetarDados(cnpj, nomeCertificado, tipoAmbiente);

            string novoXml = AssinarXML(xmlManifestacao);

            // After AssinarXML, notaFiscal is never null, and SetarDados throws when emitente is
            // missing, so this assignment runs whenever execution reaches it.
            if (notaFiscal != null && emitente != null)
                notaFiscal.IdEmitente = emitente.Id;

            return RealizarManifestacaoDestinatario(tipoAmbiente, novoXml);
        }

        /// <summary>
        /// Public, but it relies on the fields set by SetarDados. Any exception, including the
        /// ServicoException from the inner catch, becomes an Erro result with empty cStat and XML,
        /// so this method returns result XML instead of throwing.
        /// </summary>
        public string RealizarManifestacaoDestinatario(int tipoAmbiente, string xmlManifestacao)
        {
            try
            {
                OnStartProcessing("Ínicio: Manifestação do Destinatário");

                //Verifica Validade Certificado.
                string mensagemValidadeCertificado = VerificarValidadeCertificado();

                RetornoManifestacao retorno;

                ResultManifestacaoDestinatario result;

                try
                {
                    // Loads the X509 certificate again from the stored certificate description
                    // rather than reusing certificadoX509.
                    var manifestacao = new MelleVik.Aplicacao.Sefaz.ManifestacaoDestinatario(
                        new CertificadoX509().ObterCertificadoX509(certificado),

                        emitente,

                        webService.URL,

                        proxy,

                        xmlManifestacao);

                    OnStartProcessing("Ínicio: Manifestação do Destinatário - Comunicação WebService");

                    retorno = manifestacao.RetManifestacaoDestinatario();
                    
                    OnEndProcessing("Fim: Manifestação do Destinatário - Comunicação WebService");
                }
                catch (System.Exception ex)
                {
                    // The original exception's message is appended straight after the text without
                    // a separator, and its stack trace is dropped.
                    throw new ServicoException("Não foi possivel realizar a Manifestação do Destinatário " + ex.Message);
                }

                // The certificate warning is appended after ". ", so when there is no warning the
                // message ends in ". "; cStat is turned into text for StatusNota.
                result = new ResultManifestacaoDestinatario(StatusManifestacao.Ok, retorno.Mensagem + ". " + mensagemValidadeCertificado, retorno.Cstat.ToString(), retorno.XmlRetorno);

                OnEndProcessing("Fim: Manifestação do Destinatário");

                return result.ToString();
            }
            catch (System.Exception ex)
            {
                OnEndProcessing("Fim: Manifestação do Destinatário");

                // On error, both cStat and the returned XML are empty;
                // ResultManifestacaoDestinatario writes them only for status Ok.
                ResultManifestacaoDestinatario result = new ResultManifestacaoDestinatario(StatusManifestacao.Erro, ex.Message, string.Empty, string.Empty);
                return result.ToString();
            }
        }

        #region SetaDados
        /// <summary>
        /// Seta os Dados Necessários para a Manifestação do Destinatário.
        /// </summary>
        private void SetarDados(string cnpj, string nomeCertificado, int tipoAmbiente)
        {
            // Each lookup stops the method at the first missing item with a ServicoException that
            // names it.
            emitente = repositorioEmitente.ObterPorCNPJ(cnpj);

            if (emitente == null)
            {
                throw new ServicoException("Nao foi encontrado nenhum emitente com o CNPJ: " + cnpj);
            }

            // The certificate name must match exactly; with duplicate names, the first certificate
            // in ListaDeCertificados is used.
            certificado = emitente.ListaDeCertificados.Where(x => x.Nome == nomeCertificado).FirstOrDefault();

            if (certificado == null)
            {
                throw new ServicoException("Nao foi encontrado nenhum Certificado com o nome " + nomeCertificado + " para o emitente: " +
                                           emitente.RazaoSocial + " - " + emitente.CNPJ);
            }

            // This parse is not wrapped, so a failure propagates with its own exception type. Any
            // numeric string that fits the underlying type parses, whether or not it is a named
            // member.
            this.tipoAmbiente = (TipoAmbiente)Enum.Parse(typeof(TipoAmbiente), tipoAmbiente.ToString());

            // Looks up the national endpoint for manifestation events, matching the environment
            // and the emitente's schema version.
            webService = repositorioWebService.ObterWebServiceNacional(this.tipoAmbiente, TipoServico.NFe, TipoWebService.NfeManifestacaoDestinatario, emitente.VersaoSchema);

            if (webService == null)
            {
                throw new ServicoException("Nao foi localizado nenhum Web Service com os dados informados");
            }

            try
            {
                // This first load only checks access; its error message includes the certificate's
                // TipoLocal.
                new CertificadoX509().ObterCertificadoX509(certificado);
            }
            catch (Exception ex)
            {
                throw new ServicoException("Nao foi possivel acessar o certificadoX509 \"" + certificado.Nome + "\" em " +
                        string.Format("{0}\nMy. Mensagem {1} {2}",
                                      certificado.TipoLocal,
                                      ex.Message,
                                      ex.StackTrace));
            }
            try
            {
                // This second load keeps the certificate in certificadoX509 for signing.
                certificadoX509 = new CertificadoX509().ObterCertificadoX509(certificado);

                if (certificado != null)
                {
                    // Reading PrivateKey forces the key to be opened now, so a key that cannot be
                    // accessed fails here with the connect/install message rather than during
                    // signing.
                    var chave = certificadoX509.PrivateKey;
                }
            }
            catch (Exception ex)
            {
                throw new ServicoException("Ocorreram problemas ao acessar o certificado. Verifique se o mesmo está conectado/instalado corretamente." + Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// Verifica a validade do certificado digital.
        /// </summary>
        private string VerificarValidadeCertificado()
        {
            // Returns a warning text when the certificate expires within about a month, otherwise
            // an empty string; it is called before the send so the warning can be added to the
            // result message.
            try
            {
                // GetExpirationDateString returns the date as culture-formatted local-time text,
                // which Convert.ToDateTime below parses back with the current culture.
                var vencimento = new CertificadoX509().ObterCertificadoX509(certificado).GetExpirationDateString();

                // Builds the date one month ahead with the day capped at 28 so that it always
                // exists: on 31 January it gives 28 February, and on 15 December it gives 15
                // January of the next year.
                var dataAtual = new DateTime(DateTime.Now.Month == 12 ? DateTime.Now.Year + 1 : DateTime.Now.Year, DateTime.Now.Month == 12 ? 1 : DateTime.Now.Month + 1, DateTime.Now.Day > 28 ? 28 : DateTime.Now.Day).Date;
                
                try
                {
                    // Warns when that date is on or after the expiry date. For example, if the
                    // certificate expires on 10 March and today is 20 February, the check date is
                    // 20 March, so the warning is returned.
                    if (dataAtual.Date >= Convert.ToDateTime(vencimento).Date)
                    {
                        return string.Format(" Certificado digital vence em: {0}", vencimento);
                    }
                }
                catch (Exception)
                {
                }

                // Expiry text that Convert.ToDateTime cannot parse is swallowed by the empty catch
                // and also ends here with no warning.
                return string.Empty;
            }
            catch (Exception ex)
            {
                // A failure to load the certificate becomes a ServicoException; the detail is the
                // inner exception's message when there is one, otherwise the stack trace.
                throw new ServicoException(string.Format("Não foi possível verificar a validade do certificado digital. {0}{1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : ex.StackTrace));
            }
        }

        /// <summary>
        /// Expects root &gt; evento &gt; infEvento, with tpEvento, chNFe and nSeqEvento as children
        /// of infEvento, all in the NF-e namespace. Each element found is passed to
        /// ServicoException.LancarSetNulo together with its message and code.
        /// </summary>
        private void ObterDadosXml(string _xmlManifestacaoDestinatario)
        {
            // XDocument.Parse throws XmlException on malformed input, and that exception leaves
            // ManifestaDestinarioXML uncaught.
            XDocument nfServicoXml = XDocument.Parse(_xmlManifestacaoDestinatario);

            XElement evento = nfServicoXml.Root.Element(XName.Get("{http://www.portalfiscal.inf.br/nfe}evento"));

            ServicoException.LancarSetNulo(evento, "Impossível obter elemento 'evento' no xml enviado para a Manifestação do Destinatário", "M00033");

            XElement infEvento = evento.Element(XName.Get("{http://www.portalfiscal.inf.br/nfe}infEvento"));

            ServicoException.LancarSetNulo(infEvento, "Impossível obter elemento 'infEvento' no xml enviado para a Manifestação do Destinatário", "M00034");

            XElement detEvento = infEvento.Element(XName.Get("{http://www.portalfiscal.inf.br/nfe}detEvento"));

            ServicoException.LancarSetNulo(infEvento, "Impossível obter elemento 'detEvento' no xml enviado para a Manifestação do Destinatário", "M00035");

            XElement tpEvento = infEvento.Element("{http://www.portalfiscal.inf.br/nfe}tpEvento");

            ServicoException.LancarSetNulo(tpEvento, "Impossível obter elemento 'tpEvento' no xml enviado para a Manifestação do Destinatário", "M00036");

            XElement chNFeEvento = infEvento.Element("{http://www.portalfiscal.inf.br/nfe}chNFe");

            ServicoException.LancarSetNulo(chNFeEvento, "Impossível obter elemento 'chNFe' no xml enviado", "M00038");

            if (string.IsNullOrEmpty(infEvento.Value))
            {
                string mensagem = "Deve ser informada a chave de acesso no xml de Manifestação do Destinatário na tag 'chNFe'. Valor Informado '" + infEvento.Value + "'";

                ResultMensagem result = new ResultMensagem("M00018", mensagem, notaFiscal);
                throw new ServicoException(result.ToString());
            }

            XElement nSeqEvento = infEvento.Element("{http://www.portalfiscal.inf.br/nfe}nSeqEvento");

            ServicoException.LancarSetNulo(nSeqEvento, "Impossível obter elemento 'nSeqEvento' no xml enviado", "M00043");

            chaveAcesso = chNFeEvento.Value;

            // Convert.ToInt32 throws FormatException for non-numeric text and OverflowException
            // for values outside the Int32 range.
            sequenciaEvento = Convert.ToInt32(nSeqEvento.Value);
        }

        /// <summary>
        /// Removes any existing signature from evento and signs evento's own XML with
        /// certificadoX509, referencing the infEvento Id. It then replaces the original evento with
        /// the signed one under the same root and returns the root's XML.
        /// </summary>
        private string AssinarXML(string xmlManifestacaoDestinatario)
        {
            if (notaFiscal == null)
                notaFiscal = new NotaFiscal();

            XDocument nfServicoXml = XDocument.Parse(xmlManifestacaoDestinatario);
            
            int infEventosEnviados = nfServicoXml.Root.Elements(XName.Get("{http://www.portalfiscal.inf.br/nfe}infEvento")).Count();

            //Somente 1 evento por vez é permitido enviar.
            if (infEventosEnviados > 1)
            {
                ResultMensagem result = new ResultMensagem("M00015",
                          "Existe mais de uma tag 'infEvento' enviada. Só é possível enviar um evento de Manifestação do Destinatário de cada vez.",
                          notaFiscal
                          );

                throw new ServicoException(result.ToString());
            }

            XElement evento = nfServicoXml.Root.Element(XName.Get("{http://www.portalfiscal.inf.br/nfe}evento"));

            ServicoException.LancarSetNulo(evento, "Não foi encontrado a tag 'evento' no xml de Manifestação do Destinatário.", "M00045");
            
            XElement infEvento = evento.Element(XName.Get("{http://www.portalfiscal.inf.br/nfe}infEvento"));

            ServicoException.LancarSetNulo(infEvento, "Não foi encontrado a tag 'infEvento' no xml de Manifestação do Destinatário.", "M00046");

            // The Id attribute must be present and non-empty because the signature reference is
            // built from it.
            XAttribute id = infEvento.Attribute("Id");

            ServicoException.LancarSetNulo(id, "Não foi encontrado o atributdo 'Id' do elemento 'infEvento' no xml de Manifestação do Destinatário.", "M00047");

            if (string.IsNullOrEmpty(id.Value))
            {
                ResultMensagem result = new ResultMensagem("M00014", "Não foi encontrado valor no atributo 'ID' do xml de Manifestação do Destinatário.", notaFiscal);
                throw new ServicoException(result.ToString());
            }

            XElement signatureXml = evento.Element(XName.Get("{http://www.w3.org/2000/09/xmldsig#}Signature"));

            // Removing the old Signature first keeps it out of the content being signed, so an
            // event that was already signed can be signed again.
            if (signatureXml != null)
            {
                signatureXml.Remove();
            }

            // Reading through an XmlReader yields the evento element alone as text, which is what
            // the signer takes.
            XmlReader eventoReader = evento.CreateReader();
            eventoReader.MoveToContent();

            string eventoXmlApenas = eventoReader.ReadOuterXml();

            AssinadorArquivoXml assinador = new AssinadorArquivoXml(certificadoX509,eventoXmlApenas);

            // The signature reference points at infEvento by its Id; for example, Id "ID123" gives
            // "#ID123".
            string referenciaUri = "#" + id.Value;

            string xmlAssinado = assinador.AssinarMensagemXml(referenciaUri, null);

            // The unsigned evento is removed before the signed copy is added, so the root ends up
            // with one evento, placed after any other children.
            evento.Remove();

            var _nfServicoXml = XDocument.Parse(xmlAssinado);

            var root = _nfServicoXml.Root;

            // Adding the parsed root element puts the signed evento into the original document's
            // root.
            nfServicoXml.Root.Add(root);
            XmlReader nfReader = nfServicoXml.Root.CreateReader();
            nfReader.MoveToContent();

            // ReadOuterXml returns the root element's markup without an XML declaration.
            string nfXmlComAssinatura = nfReader.ReadOuterXml();

            return nfXmlComAssinatura;
        }
        #endregion SetaDados

        #endregion Métodos Privados
    }
}
