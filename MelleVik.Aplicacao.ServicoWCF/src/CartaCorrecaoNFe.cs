/*
 * Takes a correction-letter event XML for an electronic invoice and checks its event fields. It
 * then resolves the issuer, certificate and authorization endpoint, signs the event and submits it
 * through Sefaz.CartaCorrecaoNFe, returning a serialized result string. EnviarCartaCorrecaoNFeXml
 * fixes the order: ObterDadosXml fills chaveAcesso, correcao and sequenciaEvento, which SetarDados
 * needs to pick the model and endpoint, and ObterNotaFiscal then loads the stored invoice and lot
 * number. AssinarXML uses the certificate and model set by SetarDados. Each step leaves its output
 * in instance fields, so calls on one instance overwrite each other's state.
 */
namespace MelleVik.Aplicacao.ServicoWCF 
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Diagnostics;
    using System.Linq;
    using System.Web;
    using System.Web.Services;
    using System.Xml.XPath;
    using System.Xml.Serialization;
    using MelleVik.Aplicacao.Sefaz;
    using MelleVik.Aplicacao.Sefaz.ValidadorSchema;
    using MelleVik.Modelo;
    using MelleVik.Modelo.Entidades;
    using MelleVik.Modelo.Repositorios;
    using System.Xml;
    using System.Xml.Linq;
    using System.Security.Cryptography.X509Certificates;
    using MelleVik.Modelo.Fabricas;

    /// <summary>
    /// Exposed as a web service class that keeps all per-request data in the fields below, filled
    /// step by step during one call to EnviarCartaCorrecaoNFeXml.
    /// </summary>
    [WebService(Namespace = "http://MelleVik.WebServices/CartaCorrecaoNFe")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public class CartaCorrecaoNFe : WebServicePadrao
    {
       
        IRepositorioEmitente repositorioEmitente;
        IRepositorioWebService repositorioWebService;
        IRepositorioLote repositorioLote;
        Emitente emitente;
        Modelo.Entidades.WebService webService;
        Modelo.Entidades.Certificado certificado;
        NotaFiscal notaFiscal;
        TipoAmbiente tipoAmbiente;
        ConfiguracaoProxy proxy;

        /// <summary>
        /// Set only by the second constructor; with the parameterless one it stays TimeSpan.Zero
        /// and is passed that way to Sefaz.CartaCorrecaoNFe.
        /// </summary>
        TimeSpan tempoAjuste;
        string chaveAcesso;
        string correcao;

        /// <summary>
        /// Lot sequence of the stored invoice as text, or "1" when no invoice or lot is stored.
        /// </summary>
        string numeroLote;
        /// <summary>
        /// Taken from nSeqEvento in the incoming XML and passed unchanged to the Sefaz request.
        /// </summary>
        int sequenciaEvento;

        /// <summary>
        /// Loaded in SetarDados after its private key has been read successfully; AssinarXML signs
        /// with it.
        /// </summary>
        System.Security.Cryptography.X509Certificates.X509Certificate2 certificadoX509;

        /// <summary>
        /// Parsed from the access key in SetarDados; it selects the NFC-e or NF-e endpoint and
        /// whether AssinarXML adds the QR code link.
        /// </summary>
        TipoModeloNF tipoModeloNF;

        /// <summary>
        /// Resolves the three repositories from a new Registry; proxy stays null and tempoAjuste
        /// stays zero.
        /// </summary>
        public CartaCorrecaoNFe()
        {
            Registry registry = new Registry();
            repositorioEmitente = registry.ObterDependencia<IRepositorioEmitente>();
            repositorioLote = registry.ObterDependencia<IRepositorioLote>();
            repositorioWebService = registry.ObterDependencia<IRepositorioWebService>();
        }

        /// <summary>
        /// Same repository setup as the parameterless constructor, plus the SEFAZ time adjustment
        /// and proxy settings used when sending.
        /// </summary>
        public CartaCorrecaoNFe(TimeSpan tempoAjusteSefaz, ConfiguracaoProxy _proxy)
        {
            tempoAjuste = tempoAjusteSefaz;
            proxy = _proxy;

            Registry registry = new Registry();
            repositorioEmitente = registry.ObterDependencia<IRepositorioEmitente>();
            repositorioLote = registry.ObterDependencia<IRepositorioLote>();
            repositorioWebService = registry.ObterDependencia<IRepositorioWebService>();
        }

        private void SetarDiferencaHora() 
        {
            try 
            {
            }
            catch (Exception )
            {
            }

        }

        /// <summary>
        /// Método responsável pelo envio da carta de correção da NFe.
        /// </summary>
        /// <param name="cnpj">Cnpj da empresa emitente</param>
        /// <param name="nomeCertificado">nome do certificado que foi cadastrado pelo consultorFiscal</param>
        /// <param name="tipoAmbiente">Ambiente (1=Produção, 2=Homologação</param>
        /// <param name="xmlCartaCorrecaoNFe">Xml do evento de carta de correção</param>
        /// <returns>string no formato xml contendo o resultado da consulta</returns>
        public string EnviarCartaCorrecaoNFeXml(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlCartaCorrecaoNFe) 
        {
            // Must run before SetarDados, which reads chaveAcesso to find the invoice model.
            ObterDadosXml(xmlCartaCorrecaoNFe);
            SetarDados(cnpj, nomeCertificado, tipoAmbiente);

            // The arguments are the fields that ObterDadosXml has just filled.
            ObterNotaFiscal(chaveAcesso, correcao);

            // Signing needs certificadoX509 and tipoModeloNF, both set by SetarDados.
            string xmlAssinado = AssinarXML(xmlCartaCorrecaoNFe);

            // Exceptions from the steps above reach the caller, while failures from here on come
            // back as an Erro result string.
            return RealizarCartaCorrecaoNFe(tipoAmbiente, xmlAssinado);
        }

        /// <summary>
        /// Realizar a carta de correcao da nota fiscal
        /// </summary>
        /// <param name="tipoAmbiente">Tipo de Ambiente (1=Produção, 2=Homologação); </param>
        /// <returns>Status[Ok ou Erro], mensagem, chave de acesso, cStat e xml de retorno</returns>
        public string RealizarCartaCorrecaoNFe(int tipoAmbiente, string xmlCartaCorrecao)
        {
            // Any exception in this block, including the ServicoException thrown by the inner
            // catches, ends in the outer catch as an Erro result carrying ex.Message.
            try
            {
                OnStartProcessing("Ínicio: Carta Correcao NFe");

                // Empty unless the certificate expires within about a month; the warning is
                // appended to the success message.
                string mensagemCertificado = VerificarValidadeCertificado();

                Sefaz.RetornoCartaCorrecao cce;

                try
                {                   
                    // The certificate is loaded again from its configured location for the
                    // request, together with the lot number, correction text, event sequence,
                    // endpoint URL, time adjustment and proxy.
                    Sefaz.CartaCorrecaoNFe ccnfe = new Sefaz.CartaCorrecaoNFe(chaveAcesso, numeroLote, correcao, tipoAmbiente,
                        new CertificadoX509().ObterCertificadoX509(certificado), emitente, webService.URL, tempoAjuste, proxy, sequenciaEvento, xmlCartaCorrecao);

                    OnStartProcessing("Ínicio: Carta Correcao NFe - Comunicação WebService");
                    cce = ccnfe.RetCartaCorrecaoNFe();
                    OnEndProcessing("Fim: Carta Correcao NFe - Comunicação WebService");
                }
                catch (Exception ex)
                {
                    // Wraps the original message so the outer catch returns it in the Erro result.
                    throw new ServicoException(string.Format("Não foi possivel realizar o Carta Correcao {0}", ex.Message));
                }

                //Atualiza os status da nota fiscal no banco de dados
                if (notaFiscal != null)
                {
                    // Only a locally stored invoice with one of the listed cStat values has its
                    // lot updated and saved. In that case the XML sent back becomes the invoice's
                    // DocCartaCorrecaoNota, read after AtualizaNota has run. Any other cStat
                    // returns the SEFAZ response unchanged.
                    try
                    {
                        //Cstat 135 - Carta de correcao vinculada com sucesso; Cstat 136 - Carta de correcao sem vinculo
                        if (cce.Cstat == 135 || cce.Cstat == 136 || cce.Cstat == 129)
                        {
                            AtualizaLote.AtualizaNota(notaFiscal, cce);

                            repositorioLote.Salvar(notaFiscal.Lote);
                            cce.XmlRetorno = notaFiscal.DocCartaCorrecaoNota;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new ServicoException(string.Format("Não foi possível atualizar os dados da nota fiscal. {0}", ex.Message));
                    }
                }

                // Status Ok is set for every cStat that came back, so callers must read cStat to
                // know whether the event was accepted.
                ResultCartaCorrecaoNFe result = new ResultCartaCorrecaoNFe(StatusConsultaNFe.Ok, string.Format("{0}. {1}", cce.Mensagem, mensagemCertificado), chaveAcesso,
                            cce.Cstat.ToString(), cce.XmlRetorno);

                OnEndProcessing("Fim: Carta Correcao NFe");
                return result.ToString();
            }
            catch (Exception ex)
            {
                // Ends the processing notice on failure too, so every start has a matching end.
                OnEndProcessing("Fim: Carta Correcao NFe");
                ResultCartaCorrecaoNFe resultErro = new ResultCartaCorrecaoNFe(StatusConsultaNFe.Erro, ex.Message, chaveAcesso, string.Empty, string.Empty);
                
                return resultErro.ToString();
            }            
        }

        private void VerificarEmissaoSVC(int tipoEmissao) 
        {
            if(chaveAcesso.Substring(0, 2).Equals("29"))
                return;

            try 
            {
                if (tipoEmissao == 6)
                {
                    webService = repositorioWebService.ObterWebServiceNacional(
                        tipoAmbiente, TipoServico.RecepcaoEvento, TipoWebService.nfe, emitente.VersaoSchema);
                }
                if (tipoEmissao == 7)
                {
                    webService = repositorioWebService.ObterWebServiceNacional(
                        tipoAmbiente, TipoServico.ConsultaCadastroContribuinte, TipoWebService.nfe, emitente.VersaoSchema);
                }

                if (webService == null)
                {
                        throw new ApplicationException("Não foi possível encontrar o webservice de contingência requerido. Verifique os dados no banco e tente novamente.");
                }
            }
            catch (Exception ex) 
            {
                string erroEx = ex.InnerException != null ? ex.InnerException.Message : ex.StackTrace;

                ResultMensagem msg = new ResultMensagem("M00029", "Não foi possível verificar se o modo de emissão é do tipo SVC." + ex.Message + erroEx, notaFiscal);
                throw new ServicoException(msg.ToString());
            }
        }

        private void SetarDados(string cnpj, string nomeCertificado, int tipoAmbiente)
        {
            // Issuer lookup by CNPJ; a missing issuer stops the request before any certificate or
            // endpoint work.
            emitente = repositorioEmitente.ObterPorCNPJ(cnpj);

            if (emitente == null)
            {
                throw new ServicoException("Nao foi encontrado nenhum emitente com o CNPJ: " + cnpj);
            }

            // Matches the certificate by exact name and takes the first match when names repeat.
            certificado = emitente.ListaDeCertificados.Where(x => x.Nome == nomeCertificado).FirstOrDefault();

            if (certificado == null)
            {
                throw new ServicoException("Não foi encontrado nenhum Certificado com o nome " + nomeCertificado + " para o emitente: " + emitente.RazaoSocial + " - " + emitente.CNPJ);
            }

            // Enum.Parse accepts any numeric string, so a number with no named TipoAmbiente member
            // is stored as that number instead of failing.
            this.tipoAmbiente = (TipoAmbiente)Enum.Parse(typeof(TipoAmbiente), tipoAmbiente.ToString());

            // Parses the two characters at indexes 20 and 21 of the access key as a TipoModeloNF
            // name or number. A key shorter than 22 characters throws here.
            tipoModeloNF = (TipoModeloNF)Enum.Parse(typeof(TipoModeloNF), chaveAcesso.Substring(20, 2), true);
            // NFCE uses the nfce Autorizacao endpoint of the issuer's state, and every other model
            // uses the nfe one.
            if (tipoModeloNF == TipoModeloNF.NFCE)
                webService = repositorioWebService.ObterWebServiceEstado(emitente.Estado, this.tipoAmbiente, TipoServico.Autorizacao, TipoWebService.nfce, emitente.VersaoSchema);
            else
                webService = repositorioWebService.ObterWebServiceEstado(emitente.Estado, this.tipoAmbiente, TipoServico.Autorizacao, TipoWebService.nfe, emitente.VersaoSchema);

            if (webService == null)
            {
                throw new ServicoException("Não foi localizado nenhum Web Service com os dados informados");
            }

            // Obter o certficiado digital  do repositorio de certificados no windows
            try
            {
                // First load only checks access so a failure can be reported with the
                // certificate's name and location; the returned certificate is discarded.
                new CertificadoX509().ObterCertificadoX509(certificado);
            }
            catch (Exception exc)
            {
                string msg = "Não foi possível acessar o certificadoX509 \"" + certificado.Nome + "\" em " +
                             string.Format("{0}\nMy. Mensagem: {1} - {2}", certificado.TipoLocal, exc.Message, exc.StackTrace);
                throw new ServicoException(msg);
            }

            // Acessa o certificado e solicita leitura da propriedade Private Key, isso para verificar se o certificado ou senha estao corretos
            try
            {
                // Second load keeps the certificate for signing. Reading PrivateKey forces access
                // to the key, so a missing key or wrong password surfaces here as
                // ApplicationException rather than ServicoException.
                certificadoX509 = new CertificadoX509().ObterCertificadoX509(certificado);

                if (certificado != null)
                {
                    System.Security.Cryptography.AsymmetricAlgorithm teste = certificadoX509.PrivateKey;
                }
            }
            catch (Exception exc)
            {
                string msg = "Ocorreram problemas ao acessar o certificado. Verifique se o mesmo está conectado/instalado corretamente." 
                    + Environment.NewLine + exc.Message;

                throw new ApplicationException(msg);
            }

            SetarDiferencaHora();
        }

        private string VerificarValidadeCertificado()
        {
            try
            {
                // GetExpirationDateString returns the date as text in the current culture, which
                // is parsed back further down.
                string strDataVencimentoCertificado = new CertificadoX509().ObterCertificadoX509(certificado).GetExpirationDateString();

                // Builds the same day next month, with the day capped at 28 so every month is
                // valid. For example, day 31 of month 12 becomes day 28 of month 1 of the
                // following year.
                DateTime progamacao = new DateTime(System.DateTime.Now.Month == 12 ? System.DateTime.Now.Year + 1 : System.DateTime.Now.Year,
                                                            System.DateTime.Now.Month == 12 ? 1 : System.DateTime.Now.Month + 1,
                                                            System.DateTime.Now.Day > 28 ? 28 : System.DateTime.Now.Day).Date;

                try
                {
                    // Warns when the expiration falls on or before that date; if the text cannot
                    // be parsed, the empty catch lets the method return an empty string.
                    if (progamacao.Date >= Convert.ToDateTime(strDataVencimentoCertificado).Date)
                    {
                        return string.Format(" Certificado digital vence em: {0}", strDataVencimentoCertificado);
                    }
                }
                catch (Exception) { }

                return string.Empty;
            }
            catch (Exception ex) 
            {
                // Reached when loading the certificate or reading its expiration fails; the inner
                // exception message is used when present, otherwise the stack trace.
                throw new ServicoException(string.Format("Não foi possível verificar a validade do certificado digital. {0}{1}", 
                    ex.Message, ex.InnerException != null ? ex.InnerException.Message : ex.StackTrace));
            }
        }

        /// <summary>
        /// Obter nota fiscal pela repositório
        /// </summary>
        /// <param name="chaveAcesso"></param>
        /// <param name="correcao"></param>
        private void ObterNotaFiscal(string chaveAcesso, string correcao)
        {  
            // May be null when the invoice is not stored locally; the correction still proceeds
            // without database updates.
            notaFiscal = repositorioLote.ObterNotaEspecifica(chaveAcesso);

            if (string.IsNullOrEmpty(correcao))
            {
                ResultMensagem result = new ResultMensagem("M00021", "A correcao para o Carta Correcao deve ser informada.", notaFiscal);
                throw new ServicoException(result.ToString());
            }

            // Falls back to lot "1" when either the invoice or its lot is missing.
            numeroLote = (notaFiscal != null) ? (notaFiscal.Lote != null) ? notaFiscal.Lote.Sequencia.ToString() : "1" : "1";

            if (string.IsNullOrEmpty(numeroLote))
            {
                ResultMensagem result = new ResultMensagem("M00020", "Não foi possível obter o numero do lote da nota fiscal.", notaFiscal);
                throw new ServicoException(result.ToString());
            }

            int tipoEmissao = 0;
            if (notaFiscal != null)
                tipoEmissao = notaFiscal.TipoEmissaoChave;
            else
                tipoEmissao = Convert.ToInt32(chaveAcesso.Substring(34, 1));
        }

        /// <summary>
        /// Obtém os dados da tag infEvento no xml para preenchimento dos dados da carta correcao
        /// </summary>
        /// <param name="_xmlCartaCorrecaoNfe"></param>
        private void ObterDadosXml(string _xmlCartaCorrecaoNfe) 
        {
            // The root must wrap an evento element in the NFe namespace; each lookup below goes
            // through ServicoException.LancarSetNulo with its own message code.
            XDocument xmlCartaCorrecaoNFe = XDocument.Parse(_xmlCartaCorrecaoNfe);
            XElement evento = xmlCartaCorrecaoNFe.Root.Element(XName.Get("{http://www.portalfiscal.inf.br/nfe}evento"));
            ServicoException.LancarSetNulo(evento, "Impossível obter elemento 'evento' no xml enviado para Carta Correcao", "M00033");

            XElement infEvento = evento.Element(XName.Get("{http://www.portalfiscal.inf.br/nfe}infEvento"));
            ServicoException.LancarSetNulo(infEvento, "Impossível obter elemento 'infEvento' no xml enviado para Carta Correcao", "M00034");

            XElement detEvento = infEvento.Element(XName.Get("{http://www.portalfiscal.inf.br/nfe}detEvento"));
            ServicoException.LancarSetNulo(detEvento, "Impossível obter elemento 'detEvento' no xml enviado para Carta Correcao", "M00035");
            
            XElement tpEvento = infEvento.Element("{http://www.portalfiscal.inf.br/nfe}tpEvento");
            ServicoException.LancarSetNulo(tpEvento, "Impossível obter elemento 'tpEvento' no xml enviado para Carta Correcao", "M00036");
            // The comparison is exact, so surrounding whitespace in tpEvento also fails.
            if (!string.Equals(tpEvento.Value, "110110"))
            {
                ResultMensagem result = new ResultMensagem("M00019", "O Tipo de evento enviado no xml deve ser o de CartaCorrecao (110110)", notaFiscal);
                throw new ServicoException(result.ToString());
            }

            // This local shadows the chaveAcesso field, which is assigned only at the end.
            XElement chaveAcesso = infEvento.Element("{http://www.portalfiscal.inf.br/nfe}chNFe");
            ServicoException.LancarSetNulo(chaveAcesso, "Impossível obter elemento 'chNFe' no xml enviado", "M00038");
            if (string.IsNullOrEmpty(chaveAcesso.Value)) 
            {
                // The message shows the concatenated text of the whole infEvento element, not just
                // chNFe.
                ResultMensagem result = new ResultMensagem("M00018", "Deve ser informada a chave de acesso no xml de CartaCorrecao na tag 'chNFe'. Valor Informado '" + infEvento.Value + "'", notaFiscal);
                throw new ServicoException(result.ToString());
            }

            XElement correcaoNF = detEvento.Element("{http://www.portalfiscal.inf.br/nfe}xCorrecao");
            ServicoException.LancarSetNulo(correcaoNF, "Impossível obter elemento 'xCorrecao' no xml enviado", "M00042");

            if (string.IsNullOrEmpty(correcaoNF.Value))
            {
                ResultMensagem result = new ResultMensagem("M00016", "Deve ser informada a Correcao no xml de CartaCorrecao na tag 'xCorrecao'. Valor Informado '" + correcaoNF.Value + "'", notaFiscal);
                throw new ServicoException(result.ToString());
            }

            // The value must be numeric; Convert.ToInt32 below throws FormatException otherwise,
            // and nothing here catches it.
            XElement nSeqEvento = infEvento.Element("{http://www.portalfiscal.inf.br/nfe}nSeqEvento");
            ServicoException.LancarSetNulo(nSeqEvento, "Impossível obter elemento 'nSeqEvento' no xml enviado", "M00043");

            // Fields are assigned only after every check has passed, so a rejected XML leaves
            // earlier values untouched.
            this.chaveAcesso = chaveAcesso.Value;
            correcao = correcaoNF.Value;
            sequenciaEvento = Convert.ToInt32(nSeqEvento.Value);
        }

        /// <summary>
        /// Realiza a assinatura da mensagem
        /// </summary>
        /// <returns></returns>
        private string AssinarXML(string xmlCartaCorrecaoNFe) 
        {
            // Re-parses the original input instead of a document prepared earlier.
            XDocument xmlConstruido = XDocument.Parse(xmlCartaCorrecaoNFe);
            // Counts infEvento elements directly under the root, separate from the one inside
            // evento found below.
            if (xmlConstruido.Root.Elements(XName.Get("{http://www.portalfiscal.inf.br/nfe}infEvento")).Count() > 1)
            {
                ResultMensagem result = new ResultMensagem("M00015", string.Format("Existe mais de uma tag 'infEvento' enviada. Só é possível enviar um evento de CartaCorrecao de cada vez."), notaFiscal);
                throw new ServicoException(result.ToString());
            }

            XElement elementoEvento = xmlConstruido.Root.Element(XName.Get("{http://www.portalfiscal.inf.br/nfe}evento"));
            ServicoException.LancarSetNulo(elementoEvento, "Não foi encontrado a tag 'evento' no xml de CartaCorrecao.", "M00045");

            XElement elementoInfEvento = elementoEvento.Element(XName.Get("{http://www.portalfiscal.inf.br/nfe}infEvento"));
            ServicoException.LancarSetNulo(elementoInfEvento, "Não foi encontrado a tag 'infEvento' no xml de CartaCorrecao.", "M00046");

            XAttribute idInfEvento = elementoInfEvento.Attribute("Id");
            ServicoException.LancarSetNulo(idInfEvento, "Não foi encontrado o atributdo 'Id' do elemento 'infEvento' no xml de CartaCorrecao.", "M00047");

            if (string.IsNullOrEmpty(idInfEvento.Value)) 
            {
                ResultMensagem result = new ResultMensagem("M00014", string.Format("Não foi encontrado valor no atributo 'ID' do xml de CartaCorrecao."), notaFiscal);
                throw new ServicoException(result.ToString());
            }

            // Removes any existing signature inside evento so that the new signature is not added
            // alongside an old one.
            XElement assinaturaExistente = elementoEvento.Element(XName.Get("{http://www.w3.org/2000/09/xmldsig#}Signature"));
            
            if (assinaturaExistente != null)
            {
                assinaturaExistente.Remove();
            }

            // Serializes the whole evento element as a standalone string for the signer.
            XmlReader reader = elementoEvento.CreateReader();
            reader.MoveToContent();
            string xmlInfEvento = reader.ReadOuterXml();

            // The reference URI "#" plus the Id points the signature at infEvento, and the key
            // comes from certificadoX509.
            AssinadorArquivoXml assinador = new AssinadorArquivoXml(certificadoX509, xmlInfEvento);
            string uri = "#" + idInfEvento.Value;
            string xmlAssinado = assinador.AssinarMensagemXml(uri, "infEvento");

            // Replaces the unsigned evento with the signed one, which is appended as the root's
            // last child.
            elementoEvento.Remove();
            XDocument assinado = XDocument.Parse(xmlAssinado);                
            var elementoAssinado = assinado.Root;
            xmlConstruido.Root.Add(elementoAssinado);
            // The returned string is the root element's outer XML, without an XML declaration.
            XmlReader reader2 = xmlConstruido.Root.CreateReader();
            reader2.MoveToContent();
            string xmlFinal = reader2.ReadOuterXml();

            // For NFC-e the QR code link is added only when CalcularLink returns true; otherwise
            // the signed XML is returned unchanged.
            if (tipoModeloNF == TipoModeloNF.NFCE)
            {
                QRCode qrCode = new QRCode(emitente, xmlFinal, webService.URLChave);
                if (qrCode.CalcularLink())
                {
                    qrCode.GerarLinkConsulta(webService.URLQRCode, emitente.Estado, tipoAmbiente);
                    qrCode.AddLinkQRCode();
                    xmlFinal = qrCode.ArquivoXML;
                }
            }

            return xmlFinal;
        }

    }

}
