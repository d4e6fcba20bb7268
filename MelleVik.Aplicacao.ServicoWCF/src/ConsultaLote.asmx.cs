/*
 * Asks the tax authority's web service for the processing result of a batch that was sent earlier,
 * identified by its receipt number, and updates the stored batch with the answer. Both public
 * entry points call SetarDados first, which loads the emitter, certificate and environment into
 * instance fields. They then call ObterLote, which loads or builds the batch and picks the
 * endpoint, and only then RealizarConsultaLote, which reads all of those fields; a different order
 * would leave them null. Errors raised inside RealizarConsultaLote come back as the string form of
 * ResultConsultaLote with an error status, while failures in SetarDados, ObterLote or the receipt
 * check propagate as exceptions.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web.Services;
using System.Xml.Linq;
using MelleVik.Aplicacao.Sefaz;
using MelleVik.Modelo.Entidades;
using WebService = MelleVik.Modelo.Entidades.WebService;
using MelleVik.Modelo.Repositorios;
using ConfiguracaoHost = MelleVik.Modelo.Entidades.ConfiguracaoHost;


namespace MelleVik.Aplicacao.ServicoWCF
{
    /// <summary>
    /// Per-call state lives in the private fields below, so each public operation fills them again
    /// before it uses them.
    /// </summary>
    [WebService(Namespace = "http://MelleVik.WebServices/ConsultaLote")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public class ConsultaLote : WebServicePadrao
    {
        #region Repositorios Injeção de dependencia
        /// <summary>
        /// Resolved once in the parameterless constructor through Registry, and used by SetarDados,
        /// ObterLote and the endpoint lookups.
        /// </summary>
        private readonly IRepositorioEmitente repositorioEmitente;
        private readonly IRepositorioWebService repositorioWebService;
        private readonly IRepositorioLote repositorioLote;
        #endregion Repositorios Injeção de dependencia

        #region Membros de Instancia

        /// <summary>
        /// Set by SetarDados. ObterLote sets webService, and VerificarEmissaoSVC may replace it
        /// just before the request is sent.
        /// </summary>
        private Emitente emitente;
        private WebService webService;
        private Certificado certificado;
        private Lote lote;
        /// <summary>
        /// Holds the parsed enum. Methods that also take an int parameter named tipoAmbiente must
        /// write this.tipoAmbiente to reach this field.
        /// </summary>
        private TipoAmbiente tipoAmbiente;
        /// <summary>
        /// Only the second constructor assigns it, so it stays null for the parameterless one and
        /// is handed to RetRecepcaoLote as it is.
        /// </summary>
        private readonly ConfiguracaoProxy proxy;
        /// <summary>
        /// Derived in ObterLote from the batch's TipoWebService and used there to choose which
        /// return endpoint to look up.
        /// </summary>
        private TipoModeloNF tipoModeloNF;

        #endregion Membros de Instancia

        #region Construtores

        public ConsultaLote()
        {
            var container = new Registry();
            // Deve fazer a injeção manual de dependencia pois nos construtores de WebService base,
            // não é possivel a injeção automática
            repositorioEmitente = container.ObterDependencia<IRepositorioEmitente>();
            repositorioWebService = container.ObterDependencia<IRepositorioWebService>();
            repositorioLote = container.ObterDependencia<IRepositorioLote>();
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the repositories are resolved before the
        /// proxy is stored.
        /// </summary>
        public ConsultaLote(ConfiguracaoProxy _proxy)
            : this()
        {
            proxy = _proxy;
        }

        #endregion Construtores

        #region Métodos Públicos

        /// <summary>
        /// Consultar Lote
        /// </summary>
        public string ConsultarLote(string cnpj, string nomeCertificado, int tipoAmbiente, long numeroRecibo)
        {
            // Runs before the receipt check, so an unknown CNPJ or certificate is reported before
            // a missing receipt number. It also sets emitente, which ObterLote and
            // GerarXmlConsultaLote need.
            SetarDados(cnpj, nomeCertificado, tipoAmbiente);

            // Only zero is rejected; a negative receipt number reaches the repository lookup.
            if (numeroRecibo == 0)
            {
                throw new ServicoException(string.Format("Número de Recibo não informado! Deve ser informado um numero para Consulta."));
            }

            ObterLote(numeroRecibo);
            // The request XML is built from the tipoAmbiente field parsed in SetarDados and the
            // emitter's schema version.
            var xmlConsultaLote = GerarXmlConsultaLote(numeroRecibo);
            if (ConfiguracaoHost.FlagDebug) ConfiguracaoHost.SalvarXmlFuncaoDebug("ConsultarLote.xml", xmlConsultaLote);
            // The int parameter is passed along, but RealizarConsultaLote sends this.tipoAmbiente
            // to RetRecepcaoLote.
            return RealizarConsultaLote(tipoAmbiente, numeroRecibo, xmlConsultaLote);
        }

        /// <summary>
        /// Consultar Lote
        /// </summary>
        public string ConsultarLoteXml(string cnpj, string nomeCertificado, int tipoAmbiente, string XmlConsultaLote)
        {
            SetarDados(cnpj, nomeCertificado, tipoAmbiente);
            // ObterNumReciboXml returns 0 when nRec is not a valid long, which the next check
            // turns into the missing-receipt error.
            var numeroRecibo = ObterNumReciboXml(XmlConsultaLote);

            if (numeroRecibo == 0)
            {
                throw new ServicoException(string.Format("Número de Recibo não informado! Deve ser informado um numero para Consulta."));
            }

            ObterLote(numeroRecibo);
            // The caller's XML is forwarded unchanged; its tpAmb is not compared with the
            // tipoAmbiente argument.
            if (ConfiguracaoHost.FlagDebug) ConfiguracaoHost.SalvarXmlFuncaoDebug("ConsultarLote.xml", XmlConsultaLote);

            return RealizarConsultaLote(tipoAmbiente, numeroRecibo, XmlConsultaLote);
        }

        #endregion Métodos Públicos

        #region Métodos Privados

        /// <summary>
        /// Wraps the whole exchange so that any exception becomes an Erro result string. The
        /// processed path updates and possibly saves the batch and adds item details; any other
        /// status is copied onto the batch and returned right away.
        /// </summary>
        private string RealizarConsultaLote(int tipoAmbiente, long numeroRecibo, string xmlConsultaLote)
        {

            try
            {

                OnStartProcessing("Ínicio: Consultar Lote");


                // Non-empty only when the certificate expires within about one month; the text is
                // appended to the result and to item messages.
                var mensagemValidadeCertificado = VerificarValidadeCertificado();
                // May point webService at a contingency endpoint before its URL is read on the
                // next line, and throws when no endpoint remains.
                VerificarEmissaoSVC(lote);

                //// Converte o certificado X509 do repositório para o objeto manipulável do .NET.
                var resultadoConsulta = new RetRecepcaoLote(numeroRecibo, this.tipoAmbiente, emitente, new CertificadoX509().ObterCertificadoX509(certificado), webService.URL, proxy, xmlConsultaLote);
                RetornoConsulta retornoWSConsulta = null;

                try
                {
                    OnStartProcessing("Ínicio: Consultar Lote - Comunicação WebService");

                    // Runs the remote call; the result carries the batch status, the raw return
                    // XML and the message.
                    retornoWSConsulta = resultadoConsulta.ConsultaResultadoProcessamento();

                    OnEndProcessing("Fim: Consultar Lote - Comunicação WebService");
                }
                catch (Exception ex)
                {
                    // Raises the end event before rethrowing, so every start event for the
                    // communication step gets a matching end event. The wrapped exception then
                    // reaches the outer catch and becomes an Erro result.
                    OnEndProcessing("Fim: Consultar Lote - Comunicação WebService");

                    throw new ServicoException(string.Format("Nao foi possivel consultar o Lote. Mensagem: {0}", ex.Message));
                }


                // Only a Processado answer updates the notes from the return XML and checks for
                // item-level rejections.
                if (retornoWSConsulta.StatusLoteRetorno == StatusLote.Processado)
                {
                    try
                    {
                        //Atualiza o Objeto lote com os dados de retorno do WebService.
                        AtualizaLote.RealizaAtualizacaoLote(lote, retornoWSConsulta.XmlRetorno);
                        // Saves only batches that are still EmProcessamento after the update; a
                        // batch in any other status is left unsaved here.
                        if (lote.StatusLote == StatusLote.EmProcessamento)
                        {
                            lote.StatusLote = StatusLote.Processado;
                            repositorioLote.Salvar(lote);
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new ServicoException("Nao foi possivel atualizar o Lote. Mensagem: " + ex.Message);
                    }
                }
                else
                {
                    // Other statuses are copied onto the batch but not saved, and the result still
                    // reports StatusConsulta.Ok with the service message.
                    lote.StatusLote = retornoWSConsulta.StatusLoteRetorno;
                    var result1 = new ResultConsultaLote(StatusConsulta.Ok, numeroRecibo, retornoWSConsulta.MensagemRetorno, lote)
                    {
                        mensagemValidadeCertificado = mensagemValidadeCertificado,
                        stackTrace = String.Empty
                    };
                    return result1.ToString();
                }

                // Runs after the update, so a MensagemNota it sets overrides whatever
                // RealizaAtualizacaoLote wrote for that note.
                ChecaNItem(lote, retornoWSConsulta.XmlRetorno, mensagemValidadeCertificado);

                var result = new ResultConsultaLote(StatusConsulta.Ok, numeroRecibo, retornoWSConsulta.MensagemRetorno, lote)
                {
                    mensagemValidadeCertificado = mensagemValidadeCertificado,
                    stackTrace = String.Empty
                };

                OnEndProcessing("Fim: Consultar Lote");


                return result.ToString();
            }
            catch (Exception ex)
            {

                // lote may still be null if the failure happened before ObterLote assigned it; the
                // stack trace goes into the result instead of the exception being thrown.
                var result = new ResultConsultaLote(StatusConsulta.Erro, numeroRecibo, ex.Message + ".", lote)
                {
                    stackTrace = ex.StackTrace
                };

                OnEndProcessing("Fim: Consultar Lote");

                return result.ToString();
            }
        }

        /// <summary>
        /// Reads the access key of the first NFe in the generated batch XML and the first protNFe
        /// in the response. When the rejection points at an item, it writes the status, reason and
        /// that item's product code and description into the matching note's MensagemNota. Every
        /// missing element ends the method quietly, and any exception is swallowed, so the caller
        /// still returns an Ok result.
        /// </summary>
        private void ChecaNItem(Lote lote, string xmlRetorno, string mensagemValidacao)
        {
            try
            {
                // Lowercase accented vowels and both cedillas are replaced before parsing, so
                // xMotivo and the resulting note message carry unaccented text. Uppercase accented
                // vowels other than Ç are kept.
                xmlRetorno = xmlRetorno.Replace('á', 'a').Replace('à', 'a').Replace('ã', 'a').Replace('â', 'a');
                xmlRetorno = xmlRetorno.Replace('é', 'e').Replace('è', 'e').Replace('ê', 'e');
                xmlRetorno = xmlRetorno.Replace('í', 'i').Replace('ì', 'i').Replace('î', 'i');
                xmlRetorno = xmlRetorno.Replace('ó', 'o').Replace('ò', 'o').Replace('õ', 'o').Replace('ô', 'o');
                xmlRetorno = xmlRetorno.Replace('ú', 'u').Replace('ù', 'u').Replace('û', 'u');
                xmlRetorno = xmlRetorno.Replace('ç', 'c').Replace('Ç', 'C');
                // Expects the stored batch XML to have NFe as a direct child of its root element;
                // if it does not, the method returns without changing anything.
                XDocument doc = XDocument.Parse(lote.XmlLoteGerado);
                XDocument ret = XDocument.Parse(xmlRetorno);


                var docElement = doc.Root; // lote
                var retElement = ret.Root; // retConsReciNFe
                if (docElement == null) return;
                if (retElement == null) return;
                var nfeElement = docElement.Element(XName.Get("NFe", "http://www.portalfiscal.inf.br/nfe")); //NFe

                if (nfeElement == null) return;
                var infElement = nfeElement.Element(XName.Get("infNFe", "http://www.portalfiscal.inf.br/nfe"));

                if (infElement == null) return;

                var attr = infElement.Attribute(XName.Get("Id"));

                if (attr == null) return;
                // Skips the first three characters of the Id attribute and takes the next 44. For
                // example, a 47-character Id yields characters 3 through 46; a shorter Id throws,
                // and the catch below swallows it.
                var chaveAcesso = attr.Value.Substring(3, 44);

                if (string.IsNullOrEmpty(chaveAcesso)) return;
                // Only the children of this first infNFe are searched later, so items of other
                // notes in the same batch are never matched.
                var elements = infElement.Elements();


                //////Retorno
                var protElement = retElement.Element(XName.Get("protNFe", "http://www.portalfiscal.inf.br/nfe"));

                if (protElement == null) return;
                var infProtElement = protElement.Element(XName.Get("infProt", "http://www.portalfiscal.inf.br/nfe"));

                if (infProtElement == null) return;

                var codigoStatElement = infProtElement.Element(XName.Get("cStat", "http://www.portalfiscal.inf.br/nfe"));
                if (codigoStatElement == null) return;
                var codigoStat = codigoStatElement.Value;

                var xMotivoElement = infProtElement.Element(XName.Get("xMotivo", "http://www.portalfiscal.inf.br/nfe"));
                if (xMotivoElement == null) return;
                var xMotivo = xMotivoElement.Value;


                ////checar se o nItem esta na resposta

                var NItem = string.Empty;


                // Either the reason text mentions nItem or the status code is one of those listed
                // in ChecarCodigoStatNItem.
                if (xMotivo.Contains("nItem") || ChecarCodigoStatNItem(codigoStat))
                {
                    // Splits on the separators and takes the first piece that parses as an int;
                    // int.TryParse accepts the surrounding spaces. For example, "Rejeicao: x
                    // [nItem:3]" gives "Rejeicao", " x ", "nItem", "3" and "", so num is 3. The
                    // loop never tests the last piece.
                    var lstMotivo = xMotivo.Split(new[] { ':', '-', '[', ']' });


                    int num = 0;
                    for (int i = 0; i < lstMotivo.Length - 1; i++)
                    {
                        if (int.TryParse(lstMotivo[i], out num))
                        {
                            break;
                        }
                    }
                    // When no piece parses, num is left at 0, so NItem becomes "0" rather than
                    // empty.
                    NItem = num.ToString();

                }
                // NItem is empty only when the condition above was false.
                if (!string.IsNullOrEmpty(NItem))
                {
                    /////pesquisar o motivo de consulta e suas informações referentes



                    foreach (var element in elements)
                    {
                        if (element.Name.LocalName.Equals("det"))
                        {
                            // A det element without an nItem attribute throws here, which ends the
                            // search through the catch.
                            var item = element.Attribute(XName.Get("nItem")).Value;

                            if (item.Equals(NItem))
                            {
                                var prodElement = element.Element(XName.Get("prod", "http://www.portalfiscal.inf.br/nfe"));
                                var cProd = prodElement.Element(XName.Get("cProd", "http://www.portalfiscal.inf.br/nfe")).Value;
                                var xProd = prodElement.Element(XName.Get("xProd", "http://www.portalfiscal.inf.br/nfe")).Value;
                                // Matches the note by the key read from the generated XML. If no
                                // note has that key, FirstOrDefault returns null and the
                                // assignment throws, which the catch swallows. The message looks
                                // like "cStat - xMotivo[Produto: cProd - xProd]", with " - " and
                                // the certificate warning added when there is one.
                                lote.ListaDeNotasFiscais.Where(x => x.ChaveAcesso == chaveAcesso).FirstOrDefault().MensagemNota = codigoStat + " - " + xMotivo + "[Produto: " + cProd + " - " + xProd + "]"
                                    + (string.IsNullOrEmpty(mensagemValidacao) ? "" : " - " + mensagemValidacao);
                                break;
                            }
                        }
                    }

                }

            }
            catch (Exception)
            {
                // The batch keeps whatever ChecaNItem had changed before the failure.
                return;
            }
        }

        /// <summary>
        /// Returns true only for the four listed status strings; null and any other code go to the
        /// default case and return false.
        /// </summary>
        private bool ChecarCodigoStatNItem(string cStat)
        {
            try
            {
                var checa = false;
                switch (cStat)
                {
                    case "777":
                        break;
                    case "778":
                        break;
                    case "779":
                        break;
                    case "858":
                        break;
                    default:
                        return checa;
                }
                checa = true;

                return checa;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Faz a definição dos campos básicos utilizados em grande parte dos métodos da classe pai.
        /// </summary>
        /// <param name="cnpj">CNPJ do emitente. É utilizado para localizar o certificado e para algumas validações do WebService.</param>
        /// <param name="nomeCertificado">Nome do certificado no Windows</param>
        /// <param name="tipoAmbiente">Tipo do Ambiente.</param>
        private void SetarDados(string cnpj, string nomeCertificado, int tipoAmbiente)
        {
            try
            {

                // A null result becomes a ServicoException, which the catch below rethrows
                // unchanged.
                emitente = repositorioEmitente.ObterPorCNPJ(cnpj);

                if (emitente == null)
                {
                    throw new ServicoException(string.Format("Nao foi encontrado nenhum emitente com o CNPJ: {0}", cnpj));
                }

                // Matches the exact certificate name among the emitter's own certificates, taking
                // the first one if several share the name.
                certificado = emitente.ListaDeCertificados.Where(x => x.Nome == nomeCertificado).FirstOrDefault();
                if (certificado == null)
                {
                    throw new ServicoException(string.Format("Nao foi encontrado nenhum Certificado com o nome {0} para o emitente: {1} - {2}", nomeCertificado, emitente.RazaoSocial, emitente.CNPJ));
                }

                // Enum.Parse accepts a numeric string even when no member has that value, so an
                // undefined environment number passes here. A parse failure ends up in the generic
                // catch at the end.
                this.tipoAmbiente = (TipoAmbiente)Enum.Parse(typeof(TipoAmbiente), tipoAmbiente.ToString());


                try
                {
                    // Loads the certificate only to fail early with its name and store location;
                    // the object itself is discarded.
                    var x509Certificate = new CertificadoX509().ObterCertificadoX509(certificado);
                }
                catch (Exception x)
                {
                    // Placeholder {3} puts the store location before the message and stack trace,
                    // which fill {1} and {2}.
                    throw new ServicoException(string.Format("Nao foi possivel acessar o certificadoX509 \"{0}\" em {3}\\nMy. Mensagem: {1} {2}", certificado.Nome, x.Message, x.StackTrace, certificado.TipoLocal));
                }

                try
                {
                    X509Certificate2 certificadoX509 = new CertificadoX509().ObterCertificadoX509(certificado);
                    if (certificado != null)
                    {
                        // Reading PrivateKey brings key-access problems to light now, before any
                        // request is built.
                        var privateKey = certificadoX509.PrivateKey;
                    }

                }
                catch (Exception exCertificado)
                {

                    throw new ApplicationException(string.Format("Ocorreram problemas ao acessar o certificado. Verifique se o mesmo está conectado/instalado corretamente.{0}{1}", Environment.NewLine, exCertificado.Message));
                }
            }
            catch (ServicoException)
            {
                // Lets ServicoException messages through unchanged, so they are not wrapped a
                // second time.
                throw;

            }
            catch (Exception ex)
            {
                // Every other exception in this method is rewrapped with the environment message,
                // including the ApplicationException thrown for certificate access above.
                throw new ServicoException(string.Format("Nao foi possivel encontrar o tipo de ambiente solicitado, Erro: {0} - {1}", ex.Message, ex.StackTrace));
            }

        }

        /// <summary>
        /// Recupera o lote que vai ser consultado na memória.
        /// </summary>
        /// <param name="numeroRecibo">Número do recibo.</param>
        private void ObterLote(long numeroRecibo)
        {
            // Looks the batch up by emitter and receipt number.
            lote = repositorioLote.ObterPorNumeroRecibo(emitente, numeroRecibo);

            if (lote == null)
            {

                // When no batch is stored, an in-memory one is built with Id 0 and this receipt
                // number. It is not saved here and is saved later only if its status is
                // EmProcessamento after the update.
                lote = new Lote
                {
                    Id = 0,
                    MensagemErro = string.Empty,
                    NumeroRecibo = numeroRecibo.ToString(),
                    Sequencia = 1,
                    StatusLote = StatusLote.GerandoCrendo,
                    TipoServico = TipoServico.NotaFiscal,
                    TipoAmbiente = tipoAmbiente,
                    Certificado = certificado,
                    TipoWebService = TipoWebService.RetRecepcaoLote,
                    Versao = 0,

                    DataHora = DateTime.Now,
                    Emitente = emitente
            };
            }


            if (lote == null)
            {
                var mensagem = new ResultMensagem("M00010", string.Format("Nao foi encontrado nenhum lote com o numero de Recibo: {0}", numeroRecibo), null);
                throw new ServicoException(mensagem.ToString());
            }

            // Depends on TipoWebService's numeric values: anything above 12 selects Nfce.
            // Reordering that enum changes which endpoint is picked below.
            if ((int)lote.TipoWebService > 12) tipoModeloNF = TipoModeloNF.Nfce;
            else tipoModeloNF = TipoModeloNF.Nfe;

            // O recibo é consultado no serviço de retorno da autorização, do modelo do lote
            if (tipoModeloNF == TipoModeloNF.Nfce) webService = repositorioWebService.ObterWebServiceEstado(emitente.Estado, this.tipoAmbiente, TipoServico.NotaFiscal, TipoWebService.RetornoRecepcaoNFCe, emitente.VersaoSchema);
            else webService = repositorioWebService.ObterWebServiceEstado(emitente.Estado, this.tipoAmbiente, TipoServico.NotaFiscal, TipoWebService.RetRecepcaoLote, emitente.VersaoSchema);

            // Null means no endpoint is configured for the emitter's state, the environment, the
            // chosen return service and the schema version.
            if (webService == null)
            {
                throw new ServicoException(string.Format("Nao foi localizado nenhum Web Service com os dados informados"));
            }
        }

        /// <summary>
        /// Verifica se o emissao que vai ser gerado o XML agora é no modo EPEC. Caso sim, faz as devidas operações com o WebService.
        /// </summary>
        private bool EhEmissaoEmModoEPEC(Lote lote)
        {
            // Returns true and switches webService to the national ConsultaStatus endpoint when
            // the batch's web service type is RecepcaoEpec, throwing if none is configured. Every
            // exception, including a null lote.WebService, is rewrapped as ServicoException.
            try
            {
                if (lote.WebService.TipoWebService == TipoWebService.RecepcaoEpec)
                {
                    webService = repositorioWebService.ObterWebServiceNacional(tipoAmbiente, TipoServico.NotaFiscal, TipoWebService.ConsultaStatus, lote.Emitente.VersaoSchema);
                    if (webService == null)
                    {
                        throw new ApplicationException("Não foi possível encontrar o webservice de consulta EPEC. Verifique os dados no banco e tente novamente.");
                    }
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                {
                    throw new ServicoException(string.Format("Não foi possível verificar se o modo de emissão é do tipo EPEC. {0}{1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : ex.StackTrace));
                }
            }
        }

        /// <summary>
        /// Builds the limit as the same day of the next month, with the day capped at 28. For
        /// example, day 31 of a month gives day 28 of the next month, and December rolls over to
        /// January of the following year.
        /// </summary>
        private string VerificarValidadeCertificado()
        {
            try
            {
                var validadeCertificado = new CertificadoX509().ObterCertificadoX509(certificado).GetExpirationDateString();
                DateTime dtLimite = new DateTime(DateTime.Now.Month == 12 ? DateTime.Now.Year + 1 : DateTime.Now.Year, (DateTime.Now.Month == 12 ? 1 : DateTime.Now.Month + 1), DateTime.Now.Day > 28 ? 28 : DateTime.Now.Day).Date;
                try
                {
                    // The expiration string is parsed again with Convert.ToDateTime. A parse
                    // failure is swallowed and yields an empty warning, while a failure to load
                    // the certificate reaches the outer catch.
                    if (dtLimite.Date >= Convert.ToDateTime(validadeCertificado).Date)
                    {
                        return string.Format(" Certificado digital vence em: {0}", validadeCertificado);
                    }
                }
                catch (Exception)
                {
                }

                return string.Empty;

            }
            catch (Exception ex)
            {
                throw new ServicoException(string.Format("Não foi possível verificar a validade do certificado digital. {0}{1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : ex.StackTrace));
            }
        }

        /// <summary>
        /// Verifica se o modo de emissão de contigência do lote é SVC.
        /// </summary>
        private void VerificarEmissaoSVC(Lote lote)
        {
            try
            {
                // Notes are grouped by their contingency emission type, compared as ints against
                // the TipoEmissao values.
                var notasSVCAN = lote.ListaDeNotasFiscais.Where(x => x.TipoEmissaoChave == (int)TipoEmissao.EmissaoEmContingencia_SVC_AN);
                var notasSVCRS = lote.ListaDeNotasFiscais.Where(x => x.TipoEmissaoChave == (int)TipoEmissao.EmissaoEmContingencia_SVC_RS);
                if (notasSVCAN.Count() > 0)
                {
                    webService = repositorioWebService.ObterWebServiceNacional(tipoAmbiente, TipoServico.SVCAN, TipoWebService.RetRecepcaoLote, lote.Emitente.VersaoSchema);
                }

                // When a batch has notes of both kinds, this second lookup runs last and its
                // result replaces the first one, even when it returns null.
                if (notasSVCRS.Count() > 0)
                {
                    webService = repositorioWebService.ObterWebServiceNacional(tipoAmbiente, TipoServico.SVCRS, TipoWebService.RetRecepcaoLote, lote.Emitente.VersaoSchema);
                }

                // With no contingency notes, the endpoint chosen in ObterLote is kept, and this
                // check only fails if that one was null.
                if (webService == null)
                {
                    throw new ApplicationException("Não foi possivel encontrar o webService de Contingência SVC. Verifique os dados no banco e tente novamente.");
                }
            }
            catch (Exception ex)
            {
                // Rewraps every failure, including the missing-endpoint error, as
                // ServicoException; in RealizarConsultaLote this becomes an Erro result.
                throw new ServicoException(string.Format("Não foi possível verificar se o tipo de emissão é Contingência SCV.{0}{1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : ex.StackTrace));
            }
        }

        /// <summary>
        /// nRec must be a direct child of the root element. Malformed XML or a missing nRec element
        /// throws here, outside the try in RealizarConsultaLote, so the exception reaches the
        /// caller. A non-numeric value returns 0.
        /// </summary>
        private long ObterNumReciboXml(string xmlConsultaLote)
        {
            var doc = XDocument.Parse(xmlConsultaLote);

            var root = doc.Root;
            var nRec = root.Element(XName.Get("{http://www.portalfiscal.inf.br/nfe}nRec"));

            long numRec;
            long.TryParse(nRec.Value, out numRec);
            return numRec;
        }

        /// <summary>
        /// Relies on emitente and the tipoAmbiente field, so SetarDados must run first.
        /// </summary>
        public string GerarXmlConsultaLote(long numeroRecibo)
        {
            StringBuilder sbXML = new StringBuilder();
            sbXML.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");

            var versao = string.Empty;

            switch (emitente.VersaoSchema)
            {
                case VersaoSchema.PL_006b_NT_2011_003:
                    versao = "2.00";
                    break;
                case VersaoSchema.PL_006o_NT_2012_003:
                    versao = "3.10";
                    break;
                case VersaoSchema.PL_007_NT_2013_005v1_50:
                    versao = "4.00";
                    break;
                // Any other schema version leaves versao empty, and the request is then sent with
                // versao="".
                default:
                    break;
            }

            sbXML.Append(string.Format("<consReciNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"{0}\">", versao));
            // Writes the numeric value of the parsed environment enum, for example 2 for a member
            // whose value is 2.
            sbXML.Append(string.Format("<tpAmb>{0}</tpAmb>", (int)tipoAmbiente));
            sbXML.Append(string.Format("<nRec>{0}</nRec>", numeroRecibo));
            sbXML.Append("</consReciNFe>");
            return sbXML.ToString();
        }

        #endregion Métodos Privados
    }
}
