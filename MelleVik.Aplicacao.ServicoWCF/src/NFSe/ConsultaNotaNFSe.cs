/*
 * Queries a municipal NFS-e web service for one service invoice, either by RPS number and series
 * or by invoice number, and writes the returned status back onto the stored nota and its lote.
 * Each public method first runs a setup step that loads the emitente by CNPJ, picks its named
 * certificate, resolves the consulta endpoint and finds or builds the NotaFiscalServico; these
 * land in instance fields that every later step reads, so setup must come first. Certificate
 * access and near-expiry are then checked, a factory supplies the provider-specific query object,
 * and the XML reply is handed to a provider-specific updater before the lote is saved. Outcomes
 * are returned as the string form of ResultConsultaNFSe; most failures come back as an Erro result
 * rather than an exception.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;
using MelleVik.Aplicacao.NFSe.Factories;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using MelleVik.Modelo.Repositorios;
using MelleVik.Aplicacao.NFSe.Schema;

namespace MelleVik.Aplicacao.ServicoWCF.NFSe
{
    /// <summary>
    /// Holds one consulta's working state in fields that are overwritten at the start of each
    /// public call. Two calls running at once on the same instance would read each other's
    /// emitente, nota and credentials.
    /// </summary>
    public class ConsultaNotaNFSe
    {
        /// <summary>
        /// Resolved once in the constructor and kept for the instance's lifetime; _repositorioLote
        /// both finds notas and saves lotes, while _repositorioNFSe saves a nota only in the
        /// XML-padrão RPS path.
        /// </summary>
        private readonly IRepositorioEmitente _repositorioEmitente;
        private readonly IRepositorioWebServiceNFSe _repositorioWebService;
        private readonly IRepositorioLoteNFSe _repositorioLote;
        private readonly IRepositorioWebServiceNFSeXml _repositorioWebServiceXml;
        private readonly IRepositorioNotaServico _repositorioNFSe;
        /// <summary>
        /// IBGE code of the provider's city, used to pick the endpoint from the XML web service
        /// table and passed on to some providers. SetarDados resets it, the XML-padrão readers
        /// overwrite it from the request, but the two plain by-number methods leave it as an
        /// earlier call left it.
        /// </summary>
        private string ibgePrestador = string.Empty;
        /// <summary>
        /// Loaded by CNPJ in each setup method; the XML-padrão paths change its TipoSistema, and in
        /// the by-number case its inscrição municipal, in memory to match the request.
        /// </summary>
        private Emitente _emitente;
        private WebServiceNFSe _webService;
        private Certificado _certificado;
        /// <summary>
        /// The nota being queried; set by each setup step and, in the XML-padrão RPS path, possibly
        /// replaced by the nota an updater returns.
        /// </summary>
        private NotaFiscalServico _notaFiscal;
        private TipoAmbiente _tipoAmbiente;
        /// <summary>
        /// Set only by SetarNotaFiscal: true when the queried invoice number was already stored,
        /// false when a placeholder nota was built; ConsultarNFSeNumeroNotaXML reads it after the
        /// query.
        /// </summary>
        private bool fl_notaExisteHost;
        /// <summary>
        /// Raw extra-configuration XML from ConsultarNFSeRps; SetarDados reads its CodIbgePrestador
        /// through ObterCodIbgeCidade, so it must be assigned before SetarDados runs.
        /// </summary>
        private string _xmlAdicional;
        private readonly ConfiguracaoProxy _proxy;
        /// <summary>
        /// Access values filled by ObterDadosXmlPadrao from the request's Prestador block and read
        /// by ConsultarNFSeRpsXmlPadrao and GerarXmlAdicional; no other public method refreshes
        /// them.
        /// </summary>
        private string Usuario = string.Empty;
        private string Senha = string.Empty;
        private string Token = string.Empty;
        /// <summary>
        /// Set by ObterNumeroDaNota only when the request's system is NFSeNacional, otherwise left
        /// as an earlier call left it; read only in the NFSeNacional branch of
        /// ConsultarNotaPorNumeroXmlPadrao.
        /// </summary>
        private string chaveAcesso;

        /// <summary>
        /// Keeps the proxy settings for every web service call and resolves all five repositories
        /// from a new Registry; no consulta state exists until a public method runs its setup.
        /// </summary>
        public ConsultaNotaNFSe(ConfiguracaoProxy configProxy)
        {
            _proxy = configProxy;
            var registry = new Registry();
            _repositorioEmitente = registry.ObterDependencia<IRepositorioEmitente>();
            _repositorioWebService = registry.ObterDependencia<IRepositorioWebServiceNFSe>();
            _repositorioLote = registry.ObterDependencia<IRepositorioLoteNFSe>();
            _repositorioWebServiceXml = registry.ObterDependencia<IRepositorioWebServiceNFSeXml>();
            _repositorioNFSe = registry.ObterDependencia<IRepositorioNotaServico>();
        }
        
        /// <summary>
        /// Queries a nota by RPS number and series. Every exception, whether from setup,
        /// certificate checks, the query or the update, ends in the outer catch and is returned as
        /// an Erro result string instead of propagating. xmlAdicional is stored before SetarDados
        /// because the endpoint choice reads it.
        /// </summary>
        public string ConsultarNFSeRps(string cnpj, string nomeCertificado, int tipoAmbiente, int numeroRps, string serie, string xmlAdicional)
        {
            try
            {
                _xmlAdicional = xmlAdicional;
                SetarDados(cnpj, nomeCertificado, tipoAmbiente, numeroRps, serie);

                VerificaCertificado();
                // An empty string means the certificate is not close to expiry; otherwise the
                // notice is appended to the success message below.
                var mensagemValidade = VerificarValidadeCertificado();

                if (string.IsNullOrEmpty(mensagemValidade))
                    mensagemValidade = "";

                RetornoConsultaNFSe retorno;
                try
                {
                    // The factory picks the provider implementation from the emitente and receives
                    // the endpoint URL resolved by SetarDados, the proxy and a certificate
                    // obtained again from CertificadoX509.
                    var consultaNota = FactoryConsultaNotaRpsNFSe.NewConsultaNotaRpsNFSe(_emitente, tipoAmbiente, _webService.URL, new CertificadoX509().ObterCertificadoX509(_certificado), _proxy);

                    // FGMais implementations are refused here; they need the access data that only
                    // ConsultarNFSeRpsXmlPadrao pushes into them.
                    if (consultaNota is IConsultaNotaRpsNFSeFGMais)
                        throw new ServicoException("Para o padrão FGMais utilizar o método NFSeConsultarPorRpsXmlPadrao");

                    // Providers that accept extra configuration get the caller's XML unchanged
                    // here, whereas the XML-padrão path builds it with GerarXmlAdicional.
                    var cfgAdic = consultaNota as IConfiguracaoAdicional;
                    if (cfgAdic != null)
                    {
                        cfgAdic.SetXmlAdicional(xmlAdicional);
                    }

                    retorno = consultaNota.ConsultarNFseRps(numeroRps, serie);
                }
                catch (Exception e)
                {
                    // Wraps any failure of building or running the query, the FGMais refusal
                    // included, with a prefix; the outer catch then turns it into an Erro result.
                    throw new ServicoException("Não foi possivel realizar a consulta " + e.Message);
                }

                try
                {
                    // Only a reply without Erro updates the nota. An Erro reply throws with the
                    // provider's message, the catch below prefixes it and the outer catch returns
                    // it, e.g. MensagemRetorno "RPS não encontrado" ends as "Não foi possível
                    // atualizar os dados da nota fiscal. RPS não encontrado".
                    if (!retorno.Erro)
                    {

                        // The updater is chosen by TipoSistema alone; for DSFGinfes it is cast to
                        // its specific interface, while ISSIntegra updaters need the environment
                        // set before AtualizaNota parses the reply.
                        var atualizaLote = FactoryAtualizaLoteNFSe.NewAtualizaLoteNFSe(_emitente.TipoSistema);

                        if (_emitente.TipoSistema == EnumTipoSistema.DSFGinfes)
                            ((IAtualizaLoteNFSeDSFGinfes)atualizaLote).AtualizaNotaDSFGinfes(_notaFiscal, retorno.XmlNotas);
                        else
                        {
                            if (atualizaLote is IAtualizaLoteNFSeIssIntegra)
                                ((IAtualizaLoteNFSeIssIntegra)atualizaLote).SetarTipoAmbiente((int)_tipoAmbiente);

                            atualizaLote.AtualizaNota(_notaFiscal, retorno.XmlNotas);
                        }


                        // Status follows only the reply's NotaCancelada flag: cancelled becomes
                        // Cancelada and any other successful reply sets Normal, even on a nota
                        // SetarDados just created as NaoEnviado.
                        if (retorno.NotaCancelada)
                            _notaFiscal.StatusNota = StatusNota.Cancelada;
                        else
                        {
                            _notaFiscal.StatusNota = StatusNota.Normal;
                        }

                        // A lote that was never sent takes the protocol number as its receipt
                        // number; because SetarDados normalizes NumeroProtocolo to empty, the
                        // receipt is empty rather than null when no protocol was filled in.
                        if (_notaFiscal.Lote.StatusLote == StatusLote.NaoEnviado)
                            _notaFiscal.Lote.NumeroRecibo = _notaFiscal.NumeroProtocolo;

                        // The lote becomes Enviado whatever its earlier status, and a web service
                        // whose Id is 0 is detached from it before saving, leaving the lote with
                        // no web service reference.
                        _notaFiscal.Lote.StatusLote = StatusLote.Enviado;
                        if (_notaFiscal.Lote.WebService != null && _notaFiscal.Lote.WebService.Id == 0)
                            _notaFiscal.Lote.WebService = null;

                        // For a nota created in SetarDados this passes the new lote, with
                        // Sequencia equal to the RPS number, to Salvar.
                        _repositorioLote.Salvar(_notaFiscal.Lote);
                    }
                    else
                    {
                        throw new ServicoException(retorno.MensagemRetorno);
                    }
                }
                catch (Exception e)
                {
                    throw new ServicoException("Não foi possível atualizar os dados da nota fiscal. " + e.Message);
                }
                // Joins the reply text and the expiry notice; the notice starts with a space, so
                // "Lote processado" plus " Certificado digital vence em: X" gives "Lote
                // processado.  Certificado digital vence em: X", and with no notice the text ends
                // in ". ".
                var resultado = new ResultConsultaNFSe(numeroRps.ToString(), StatusConsultaNFe.Ok, _notaFiscal, string.Format("{0}. {1}", retorno.MensagemRetorno, mensagemValidade));
                return resultado.ToString();

            }
            catch (Exception ex)
            {
                // Reports the failure with whatever _notaFiscal holds: this call's nota if
                // SetarDados got that far, otherwise the value an earlier call left on this
                // instance, or null.
                var resultado = new ResultConsultaNFSe(numeroRps.ToString(CultureInfo.InvariantCulture), StatusConsultaNFe.Erro, _notaFiscal, string.Format("{0}", ex.Message));
                return resultado.ToString();
            }
        }
        
        /// <summary>
        /// Queries by invoice number using only the per-system endpoint table, without an
        /// IBGE-based lookup. The stored nota may be absent; the reply then fills a new nota, and
        /// only a nota with a non-zero Id has its lote saved. Failures come back as an Erro result
        /// string.
        /// </summary>
        public string ConsultarNFSeNumeroNota(string cnpj, string nomeCertificado, int tipoAmbiente, int numeroNota)
        {
            try
            {
                SetarDadosConsultaPorNumeroNota(cnpj, nomeCertificado, tipoAmbiente, numeroNota);

                VerificaCertificado();
                var mensagemValidade = VerificarValidadeCertificado();

                RetornoConsultaNFSe retorno;
                try
                {
                    // The environment passed is the parsed _tipoAmbiente, cast back to its integer
                    // value.
                    var consultaNota = FactoryConsultaNotaNumeroNFSe.NewConsultaNotaPorNumeroNFSe(_emitente, (int)_tipoAmbiente, _webService.URL, new CertificadoX509().ObterCertificadoX509(_certificado), _proxy);
                    retorno = consultaNota.ConsultarNFsePorNumero(numeroNota);
                }
                catch (Exception e)
                {
                    throw new ServicoException("Não foi possivel realizar a consulta " + e.Message);
                }

                try
                {
                    if (!retorno.Erro)
                    {
                        var atualizaLote = FactoryAtualizaLoteNFSe.NewAtualizaLoteNFSe(_emitente.TipoSistema);

                        // When no stored nota matched the number, a bare nota carrying only the
                        // emitente id is built for the updater to fill; it gets no Lote, and the
                        // save below runs only when Id is not 0.
                        if (_notaFiscal == null)
                        {
                            _notaFiscal = new NotaFiscalServico
                            {
                                IdEmitente = _emitente.Id
                            };
                        }

                        atualizaLote.AtualizaNota(_notaFiscal, retorno.XmlNotas);
                        if (retorno.NotaCancelada)
                            _notaFiscal.StatusNota = StatusNota.Cancelada;
                        else
                        {
                            _notaFiscal.StatusNota = StatusNota.Normal;
                        }

                        if (_notaFiscal.Id != 0)
                            _repositorioLote.Salvar(_notaFiscal.Lote);
                    }
                    else
                    {
                        throw new ServicoException(retorno.MensagemRetorno);
                    }
                }
                catch (Exception e)
                {
                    throw new ServicoException("Não foi possível atualizar os dados da nota fiscal. " + e.Message);
                }
                // The RPS number in the result comes from the nota as updated from the reply, not
                // from the requested invoice number.
                var resultado = new ResultConsultaNFSe(_notaFiscal.NumeroRps.ToString(), StatusConsultaNFe.Ok, _notaFiscal, retorno.MensagemRetorno + ". " + mensagemValidade);
                return resultado.ToString();
            }
            catch (Exception ex)
            {
                // Without a nota the error result carries an empty RPS number and no nota.
                if (_notaFiscal != null)
                {
                    var resultado = new ResultConsultaNFSe(_notaFiscal.NumeroRps.ToString(CultureInfo.InvariantCulture), StatusConsultaNFe.Erro, _notaFiscal, string.Format("{0}", ex.Message));
                    return resultado.ToString();
                }
                else
                {
                    var resultado = new ResultConsultaNFSe("", StatusConsultaNFe.Erro, null, string.Format("{0}", ex.Message));
                    return resultado.ToString();
                }
            }
        }
        
        /// <summary>
        /// Queries with a caller-built request XML; the invoice number is read from it according to
        /// the emitente's system, so only DSF, AFISeNet, WebISS and Ginfes are accepted. No updater
        /// parses the reply here: the nota only gets its status, plus the verification code and
        /// authorized XML for a Ginfes nota that was not stored.
        /// </summary>
        public string ConsultarNFSeNumeroNotaXML(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlConsulta)
        {
            try
            {
                // Setup must precede SetarNotaFiscal, which needs _emitente, _certificado and
                // _webService to build a placeholder nota.
                SetarDadosConsultaPorNumeroNotaXML(cnpj, nomeCertificado, tipoAmbiente);
                SetarNotaFiscal(xmlConsulta);

                VerificaCertificado();
                var mensagemValidade = VerificarValidadeCertificado();

                RetornoConsultaNFSe retorno;
                try
                {
                    var consultaNota = FactoryConsultaNotaNumeroNFSeXML.NewConsultaNotaPorNumeroNFSeXML(_emitente, (int)_tipoAmbiente, _webService.URL, new CertificadoX509().ObterCertificadoX509(_certificado), _proxy);
                    // The request XML is sent exactly as the caller gave it; it is not rebuilt
                    // from the nota.
                    retorno = consultaNota.ConsultarNFsePorNumeroXML(xmlConsulta);
                }
                catch (Exception e)
                {
                    throw new ServicoException(string.Format("Não foi possivel realizar a consulta {0}", e.Message));
                }


                try
                {
                    if (!retorno.Erro)
                    {
                        if (retorno.NotaCancelada)
                            _notaFiscal.StatusNota = StatusNota.Cancelada;
                        else
                        {
                            _notaFiscal.StatusNota = StatusNota.Normal;
                        }
                        // A placeholder nota from SetarNotaFiscal is not saved; only a stored nota
                        // has its lote saved with the new status.
                        if (_notaFiscal.Id != 0)
                            _repositorioLote.Salvar(_notaFiscal.Lote);
                    }
                    else
                    {
                        throw new ServicoException(retorno.MensagemRetorno);
                    }
                }
                catch (Exception e)
                {
                    throw new ServicoException(string.Format("Não foi possível atualizar os dados da nota fiscal. {0}", e.Message));
                }

                // Runs after the save step, so the verification code and authorized XML copied
                // onto an unstored Ginfes nota are not followed by any save in this method and
                // only reach the returned result.
                if (!fl_notaExisteHost)
                    if (_emitente.TipoSistema == EnumTipoSistema.Ginfes)
                        SetarDadosRetornoGinfes(retorno);

                var resultado = new ResultConsultaNFSe(_notaFiscal.NumeroRps.ToString(), StatusConsultaNFe.Ok, _notaFiscal, retorno.MensagemRetorno + ". " + mensagemValidade);
                return resultado.ToString();
            }
            catch (Exception ex)
            {
                if (_notaFiscal != null)
                {
                    var resultado = new ResultConsultaNFSe(_notaFiscal.NumeroRps.ToString(CultureInfo.InvariantCulture), StatusConsultaNFe.Erro, _notaFiscal, string.Format("{0}", ex.Message));
                    return resultado.ToString();
                }
                else
                {
                    var resultado = new ResultConsultaNFSe("", StatusConsultaNFe.Erro, null, string.Format("{0}", ex.Message));
                    return resultado.ToString();
                }
            }
        }

        /// <summary>
        /// Reads the verification code from a reply, trying the novoSchema2 namespace before
        /// novoSchema1 at each level (Nfse, InfNfse, CodigoVerificacao); Nfse must be a direct
        /// child of the root. When found, the trimmed code becomes both CodVerificacao and
        /// NumeroProtocolo and the whole reply is stored as NotaXml and NotaXmlAutorizado. If any
        /// level is missing the nota is left unchanged; a reply that is not well-formed XML makes
        /// XDocument.Parse throw.
        /// </summary>
        private void SetarDadosRetornoIssNet(RetornoConsultaNFSe retorno)
        {
            var novoSchema1 = "http://www.issnetonline.com.br/webserviceabrasf/vsd/servico_consultar_nfse_resposta.xsd";
            var novoSchema2 = "http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd";
            var novoSchema3 = "http://www.issnetonline.com.br/webserviceabrasf/vsd/servico_consultar_nfse_rps_resposta.xsd";
            var doc = XDocument.Parse(retorno.XmlNotas);
            var element = doc.Root;
            var compNfseCancel = element?.Element(XName.Get("NfseCancelamento", novoSchema3));
            var compNfseSubs = element?.Element(XName.Get("NfseSubstituta", novoSchema3));
            var compNfse = element?.Element(XName.Get("Nfse", novoSchema2)) ?? element?.Element(XName.Get("Nfse", novoSchema1));
            if (compNfse != null)
            {
                var infNfse = compNfse.Element(XName.Get("InfNfse", novoSchema2)) ?? compNfse.Element(XName.Get("InfNfse", novoSchema1));
                if (infNfse != null)
                {
                    var eleValidador = infNfse.Element(XName.Get("CodigoVerificacao", novoSchema2)) ?? infNfse.Element(XName.Get("CodigoVerificacao", novoSchema1));
                    if (eleValidador != null)
                    {
                        _notaFiscal.CodVerificacao = eleValidador?.Value.Trim();
                        _notaFiscal.NumeroProtocolo = eleValidador?.Value.Trim();
                        _notaFiscal.NotaXml = retorno.XmlNotas;
                        _notaFiscal.NotaXmlAutorizado = retorno.XmlNotas;
                    }
                }
            }
        }

        /// <summary>
        /// Same lookup for Ginfes replies with a single namespace: Nfse is looked for directly
        /// under the root, not inside CompNfse, the code is copied untrimmed into CodVerificacao
        /// only, and NotaXml is not set.
        /// </summary>
        private void SetarDadosRetornoGinfes(RetornoConsultaNFSe retorno)
        {
            var doc = XDocument.Parse(retorno.XmlNotas);
            var element = doc.Root;
            var compNfse = element?.Element(XName.Get("CompNfse", "http://www.ginfes.com.br/servico_consultar_nfse_resposta_v03.xsd"));
            var compNfseCancel = element?.Element(XName.Get("NfseCancelamento", "http://www.ginfes.com.br/tipos_v03.xsd"));
            var compNfseSubs = element?.Element(XName.Get("NfseSubstituicao", "http://www.ginfes.com.br/tipos_v03.xsd"));
            var nfse = element?.Element(XName.Get("Nfse", "http://www.ginfes.com.br/tipos_v03.xsd"));
            if (nfse != null)
            {
                var infNfse = nfse.Element(XName.Get("InfNfse", "http://www.ginfes.com.br/tipos_v03.xsd"));
                if (infNfse != null)
                {
                    var eleValidador = infNfse.Element(XName.Get("CodigoVerificacao", "http://www.ginfes.com.br/tipos_v03.xsd"));
                    if (eleValidador != null)
                    {
                        _notaFiscal.CodVerificacao = eleValidador?.Value;
                        _notaFiscal.NotaXmlAutorizado = retorno.XmlNotas;
                    }
                }
            }
        }

        /// <summary>
        /// Loads the context for the RPS query. The IBGE code comes from _xmlAdicional, replaced by
        /// fixed codes for some systems or one emitente. With a code, the XML table is searched by
        /// environment, system, service type, code and schema version; when that finds nothing, or
        /// there is no code, the first XML-table entry for environment and system is taken; only if
        /// that list is empty does the per-system table decide. Finding no endpoint at all throws.
        /// </summary>
        private void SetarDados(string cnpj, string nomeCertificado, int tipoAmbiente, int numeroRps, string serie)
        {
            _emitente = _repositorioEmitente.ObterPorCNPJ(cnpj);
            if ((_emitente == null)) throw new ServicoException("Não foi encontrado nenhum emitente com o CNPJ: " + cnpj);

            // Certificate names are matched exactly, case included, and the first match wins when
            // names repeat.
            _certificado = _emitente.ListaDeCertificados.FirstOrDefault(x => x.Nome == nomeCertificado);
            if ((_certificado == null)) throw new ServicoException("Nao foi encontrado nenhum Certificado com o nome " + nomeCertificado + "para o emitente: " + _emitente.RazaoSocial + " - " + _emitente.CNPJ);

            // The integer goes through its string form; Enum.Parse accepts any numeric string, so
            // an undefined value such as 9 becomes an undefined TipoAmbiente instead of an error.
            _tipoAmbiente = (TipoAmbiente)Enum.Parse(typeof(TipoAmbiente), tipoAmbiente.ToString());

            WebServiceNFSeXml webServiceXml = null;
            // Reset because the field outlives calls; without it a code from an earlier request
            // would steer this lookup.
            ibgePrestador = string.Empty;
            if(!string.IsNullOrEmpty(_xmlAdicional))
                ibgePrestador = ObterCodIbgeCidade();

            // These fixed codes take precedence over any code read from _xmlAdicional.
            if (_emitente.TipoSistema == EnumTipoSistema.SMARAPD)
                ibgePrestador = "4208203";
            
            if (_emitente.CNPJ.Equals("10426147000100") && _emitente.TipoSistema == EnumTipoSistema.DSFGinfes)
                ibgePrestador = "3549904";

            if (_emitente.TipoSistema == EnumTipoSistema.WebISS && _emitente.VersaoNfse == VersaoSchemaNfse.NFSeNacional)
                ibgePrestador = "3550308";

            if (!string.IsNullOrEmpty(ibgePrestador))
            {
                var versaoSchemaNfse = _emitente.GetVersaoSchemaNFSe();
                webServiceXml = _repositorioWebServiceXml.ObterWebService(_tipoAmbiente, _emitente.TipoSistema, TipoWebServiceNFSe.ConsultaNota, ibgePrestador, versaoSchemaNfse);
            }

            if (webServiceXml == null)
            {
                // This fallback ignores the code and schema version and takes the first entry in
                // list order, so with several cities registered for one system the choice depends
                // on the repository's ordering.
                var webServices = _repositorioWebServiceXml.ObterListaWebService(_tipoAmbiente, _emitente.TipoSistema, TipoWebServiceNFSe.ConsultaNota);
                if (webServices != null && webServices.Count > 0)
                {
                    webServiceXml = webServices[0];
                }
            }

            if (webServiceXml != null)
            {
                // Copies the XML-table row into the WebServiceNFSe shape the rest of the class
                // uses; Id keeps the row's value, which the save step later compares with 0.
                _webService = new WebServiceNFSe
                {
                    Id = webServiceXml.Id,
                    TipoAmbiente = webServiceXml.TipoAmbiente,
                    TipoWebService = webServiceXml.TipoWebService,
                    TipoSistema = webServiceXml.TipoSistema,
                    URL = webServiceXml.URLWebService,
                    Versao = webServiceXml.Versao
                };
            }
            else
                _webService = _repositorioWebService.ObterPorTipo(_emitente.TipoSistema, _tipoAmbiente, TipoWebServiceNFSe.ConsultaNota);

            if (_webService == null)
            {
                var msg = new StringBuilder();
                msg.AppendLine("Não foi possível encontrar o webservice de envio com os dados informados: ");
                msg.AppendLine("Tipo de Sistema: " + _emitente.TipoSistema + ", " + "Ambiente: " + _tipoAmbiente + ", ");
                msg.AppendLine("Tipo WebService: " + TipoWebServiceNFSe.ConsultaNota + ". ");
                msg.AppendLine("Verifique os endereços cadastrados no banco de dados(WebService) e o tipo de ambiente informado.");
                throw new ServicoException(msg.ToString());
            }

            // Looks the nota up by emitente, RPS number and series; a miss yields an unsaved nota
            // stamped with the current time and a new NaoEnviado lote whose Sequencia is the RPS
            // number, which the save after a successful query hands to Salvar.
            _notaFiscal = _repositorioLote.ObterNotaFiscal(_emitente, numeroRps, serie);

            if ((_notaFiscal == null))
            {
                _notaFiscal = new NotaFiscalServico
                {
                    Lote = new LoteNFSe(),
                    Serie = serie,
                    StatusNota = StatusNota.NaoEnviado,
                    NumeroRps = numeroRps,
                    IdEmitente = _emitente.Id,
                    DataHora = DateTime.Now
                };

                _notaFiscal.Lote.Emitente = _emitente;
                _notaFiscal.Lote.Certificado = _certificado;
                _notaFiscal.Lote.WebService = _webService;
                _notaFiscal.Lote.Sequencia = numeroRps;
                _notaFiscal.Lote.StatusLote = StatusLote.NaoEnviado;
                // NumeroProtocolo is forced to empty rather than null on both branches, so copying
                // it into NumeroRecibo later cannot store null.
                _notaFiscal.NumeroProtocolo = string.Empty;
            }
            else if (_notaFiscal.NumeroProtocolo == null)
                _notaFiscal.NumeroProtocolo = string.Empty;
        }

        /// <summary>
        /// Lighter setup for the by-number query: no IBGE-based lookup, the endpoint comes only
        /// from the per-system table, and the nota is looked up by invoice number and may stay
        /// null.
        /// </summary>
        private void SetarDadosConsultaPorNumeroNota(string cnpj, string nomeCertificado, int tipoAmbiente, int numeroNota)
        {
            _emitente = _repositorioEmitente.ObterPorCNPJ(cnpj);
            if ((_emitente == null)) throw new ServicoException($"Nao foi encontrado nenhum emitente com o CNPJ: {cnpj}");

            _certificado = _emitente.ListaDeCertificados.FirstOrDefault(x => x.Nome == nomeCertificado);
            if ((_certificado == null)) throw new ServicoException($"Nao foi encontrado nenhum Certificado com o nome {nomeCertificado} para o emitente: {_emitente.RazaoSocial} - {_emitente.CNPJ}");

            _tipoAmbiente = (TipoAmbiente)Enum.Parse(typeof(TipoAmbiente), tipoAmbiente.ToString());

            _webService = _repositorioWebService.ObterPorTipo(_emitente.TipoSistema, _tipoAmbiente, TipoWebServiceNFSe.ConsultaNota);

            if (_webService == null)
                throw new ServicoException($"Nao foi localizado nenhum Web Service com os dados informados");

            _notaFiscal = _repositorioLote.ObterNotaEspecifica(_emitente, numeroNota);
        }

        /// <summary>
        /// Setup for the request-XML query. A local ibgePrestador shadows the field and is set only
        /// for one emitente on WebIssUberaba; in every other case the XML table is skipped and the
        /// per-system table supplies the endpoint. The nota is loaded afterwards by
        /// SetarNotaFiscal.
        /// </summary>
        private void SetarDadosConsultaPorNumeroNotaXML(string cnpj, string nomeCertificado, int tipoAmbiente)
        {
            _emitente = _repositorioEmitente.ObterPorCNPJ(cnpj);
            if ((_emitente == null)) throw new ServicoException("Nao foi encontrado nenhum emitente com o CNPJ: " + cnpj);

            _certificado = _emitente.ListaDeCertificados.FirstOrDefault(x => x.Nome == nomeCertificado);
            if ((_certificado == null)) throw new ServicoException("Nao foi encontrado nenhum Certificado com o nome " + nomeCertificado + " para o emitente: " + _emitente.RazaoSocial + " - " + _emitente.CNPJ);

            _tipoAmbiente = (TipoAmbiente)Enum.Parse(typeof(TipoAmbiente), tipoAmbiente.ToString());

            var ibgePrestador = string.Empty;
            if (_emitente.CNPJ.Equals("10426147000100") && _emitente.TipoSistema == EnumTipoSistema.WebIssUberaba)
                ibgePrestador = "3549904";

            WebServiceNFSeXml webServiceXml = null;
            if (!string.IsNullOrEmpty(ibgePrestador))
            {
                if (!string.IsNullOrEmpty(ibgePrestador))
                {
                    var versaoSchemaNfse = _emitente.GetVersaoSchemaNFSe();
                    webServiceXml = _repositorioWebServiceXml.ObterWebService(_tipoAmbiente, _emitente.TipoSistema, TipoWebServiceNFSe.ConsultaNota, ibgePrestador, versaoSchemaNfse);
                    if (webServiceXml == null)
                    {
                        var webServices = _repositorioWebServiceXml.ObterListaWebService(_tipoAmbiente, _emitente.TipoSistema, TipoWebServiceNFSe.ConsultaNota);
                        if (webServices != null && webServices.Count > 0)
                            webServiceXml = webServices[0];
                    }
                }
            }

            if (webServiceXml != null)
            {
                _webService = new WebServiceNFSe
                {
                    Id = webServiceXml.Id,
                    TipoAmbiente = webServiceXml.TipoAmbiente,
                    TipoWebService = webServiceXml.TipoWebService,
                    URL = webServiceXml.URLWebService,
                    Versao = webServiceXml.Versao
                };
            }
            else
                _webService = _repositorioWebService.ObterPorTipo(_emitente.TipoSistema, _tipoAmbiente, TipoWebServiceNFSe.ConsultaNota);


            if (_webService == null)
                throw new ServicoException($"Nao foi localizado nenhum Web Service com os dados informados");

        }

        /// <summary>
        /// Reads the invoice number with the parser for the emitente's system; any other system
        /// throws ArgumentOutOfRangeException, which the caller reports as an Erro result. A number
        /// that does not parse becomes 0 and is still looked up. A miss builds a placeholder nota
        /// with RPS 0, empty series and a NaoEnviado lote with Sequencia 0, and records the outcome
        /// in fl_notaExisteHost.
        /// </summary>
        private void SetarNotaFiscal(string xmlConsulta)
        {
            var numeroNotaFiscal = 0;
            switch (_emitente.TipoSistema)
            {
                case EnumTipoSistema.DSF:
                    numeroNotaFiscal = RecuperarNumeroNotaDSF(xmlConsulta);
                    break;
                case EnumTipoSistema.AFISeNet:
                    numeroNotaFiscal = RecuperarNumeroNotaSigIss(xmlConsulta);
                    break;
                case EnumTipoSistema.WebISS:
                    numeroNotaFiscal = RecuperarNumeroNotaSaoPaulo(xmlConsulta);
                    break;
                case EnumTipoSistema.Ginfes:
                    numeroNotaFiscal = RecuperarNumeroNotaGinfes(xmlConsulta);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            _notaFiscal = _repositorioLote.ObterNotaEspecifica(_emitente, numeroNotaFiscal);

            if (_notaFiscal == null)
            {
                fl_notaExisteHost = false;
                _notaFiscal = new NotaFiscalServico
                {
                    Lote = new LoteNFSe(),
                    Serie = string.Empty,
                    StatusNota = StatusNota.NaoEnviado,
                    NumeroRps = 0,
                    NumeroNota = numeroNotaFiscal,
                    IdEmitente = _emitente.Id
                };
                _notaFiscal.Lote.Emitente = _emitente;
                _notaFiscal.Lote.Certificado = _certificado;
                _notaFiscal.Lote.WebService = _webService;
                _notaFiscal.Lote.Sequencia = 0;
                _notaFiscal.Lote.StatusLote = StatusLote.NaoEnviado;
            }
            else
                fl_notaExisteHost = true;
        }

        /// <summary>
        /// Walks Lote, NotaConsulta, Nota and NumeroNota without a namespace; a missing element on
        /// the path throws NullReferenceException, and TryParse turns "00123" into 123 but "12A"
        /// into 0.
        /// </summary>
        private int RecuperarNumeroNotaDSF(string xmlConsulta)
        {
            var doc = XDocument.Parse(xmlConsulta);
            var element = doc.Root;
            var lote = element.Element(XName.Get("Lote", ""));
            var notaconsulta = lote.Element(XName.Get("NotaConsulta", ""));
            var nota = notaconsulta.Element(XName.Get("Nota", ""));
            var numeroNota = nota.Element(XName.Get("NumeroNota", "")).Value;

            int.TryParse(numeroNota, out int notaFiscal);
            return notaFiscal;
        }

        /// <summary>
        /// NumeroNota must be a direct child of the root, without a namespace; its absence throws
        /// NullReferenceException.
        /// </summary>
        private int RecuperarNumeroNotaSigIss(string xmlConsulta)
        {
            var doc = XDocument.Parse(xmlConsulta);
            var element = doc.Root;
            var numeroNota = element.Element(XName.Get("NumeroNota", "")).Value;

            int.TryParse(numeroNota, out int notaFiscal);
            return notaFiscal;
        }

        /// <summary>
        /// Follows PedidoConsultaNFe in its namespace, then Detalhe, ChaveNFe and NumeroNFe with no
        /// namespace; any missing step throws NullReferenceException.
        /// </summary>
        private int RecuperarNumeroNotaSaoPaulo(string xmlConsulta)
        {
            var doc = XDocument.Parse(xmlConsulta);
            var element = doc.Root;
            var pedidoConsultaNfe = element.Element(XName.Get("PedidoConsultaNFe", "http://www.prefeitura.sp.gov.br/nfe"));
            var detalhe = pedidoConsultaNfe.Element(XName.Get("Detalhe"));
            var chaveNfe = detalhe.Element(XName.Get("ChaveNFe"));
            var numeroNota = chaveNfe.Element(XName.Get("NumeroNFe")).Value;

            int.TryParse(numeroNota, out int notaFiscal);
            return notaFiscal;

        }

        /// <summary>
        /// Reads NumeroNfse directly under the root in the Ginfes request namespace; an absent
        /// element throws NullReferenceException.
        /// </summary>
        private int RecuperarNumeroNotaGinfes(string xmlConsulta)
        {
            var doc = XDocument.Parse(xmlConsulta);
            var element = doc.Root;
            var numeroNota = element.Element(XName.Get("NumeroNfse", "http://www.ginfes.com.br/servico_consultar_nfse_envio_v03.xsd")).Value;

            int.TryParse(numeroNota, out int notaFiscal);
            return notaFiscal;
        }

        /// <summary>
        /// Returns the CodIbgePrestador text under _xmlAdicional's root; a missing element gives
        /// null and malformed XML gives empty, and SetarDados treats both as no code.
        /// </summary>
        private string ObterCodIbgeCidade()
        {
            try
            {
                var doc = XDocument.Parse(_xmlAdicional);
                var element = doc.Root;
                var cod = string.Empty;

                cod = element?.Element(XName.Get("CodIbgePrestador"))?.Value;

                return cod;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// A load failure is reported with the certificate's name, store location, message and
        /// stack trace. The private-key check then runs and throws its own ApplicationException,
        /// which this method does not wrap.
        /// </summary>
        private void VerificaCertificado()
        {
            try
            {
                new CertificadoX509().ObterCertificadoX509(_certificado);
            }
            catch (Exception ex)
            {
                string _msg = string.Format("Nao foi possivel acessar o certificadoX509 \"{0}\" em {1}", _certificado.Nome, _certificado.TipoLocal) + "\\nMy. Mensagem: " + ex.Message + " " + ex.StackTrace;
                throw new ServicoException(_msg);
            }

            ValidarCertificadoEstaConectado();
        }

        /// <summary>
        /// Loads the certificate again and reads PrivateKey only so that a loading or key-access
        /// failure surfaces; the key itself is discarded, and any failure becomes an
        /// ApplicationException asking to check the certificate is connected or installed.
        /// </summary>
        private void ValidarCertificadoEstaConectado()
        {
            try
            {
                var certificado = new CertificadoX509().ObterCertificadoX509(_certificado);

                if (_certificado != null)
                {
                    var chavePrivadaCertificado = certificado.PrivateKey;
                }

            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format("Ocorreram problemas ao acessar o certificado. Verifique se o mesmo está conectado/instalado corretamente.{0}{1}",
                                                                Environment.NewLine, ex.Message));
            }
        }

        /// <summary>
        /// Builds a threshold one month ahead with the day capped at 28 so the date always exists:
        /// on 30 January it is 28 February, on 15 December it is 15 January of next year. If the
        /// certificate expires on or before that day, the notice with the expiration text is
        /// returned. GetExpirationDateString gives local-culture text and Convert.ToDateTime parses
        /// with the current culture; a parse failure is swallowed and counts as no warning, while a
        /// failure to load the certificate throws ServicoException.
        /// </summary>
        private string VerificarValidadeCertificado()
        {
            try
            {
                var x509 = new CertificadoX509();
                var certificado = x509.ObterCertificadoX509(_certificado);
                var vencimentoCertificado = certificado.GetExpirationDateString();

                var dtVencCertificado = new DateTime(DateTime.Now.Month == 12 ? DateTime.Now.Year + 1 : DateTime.Now.Year,
                                                     DateTime.Now.Month == 12 ? 1 : DateTime.Now.Month + 1,
                                                     DateTime.Now.Day > 28 ? 28 : DateTime.Now.Day).Date;
                try
                {
                    if (dtVencCertificado.Date >= Convert.ToDateTime(vencimentoCertificado).Date)
                    {
                        return string.Format(" Certificado digital vence em: {0}",vencimentoCertificado);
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
        /// Finishes the by-number XML-padrão query for every system: the verification code is read
        /// with the namespace lookup of SetarDadosRetornoIssNet, status follows NotaCancelada, and
        /// only a stored nota's lote is saved. An Erro reply or a parse failure throws
        /// ServicoException, which ConsultarNotaPorNumeroXmlPadrao turns into an Erro result.
        /// </summary>
        private string TratarRetornoIssNet(RetornoConsultaNFSe retorno, string mensagemValidade)
        {
            try
            {
                if (!retorno.Erro)
                {
                    SetarDadosRetornoIssNet(retorno);

                    if (retorno.NotaCancelada)
                        _notaFiscal.StatusNota = StatusNota.Cancelada;
                    else
                        _notaFiscal.StatusNota = StatusNota.Normal;

                    if (_notaFiscal.Id != 0)
                        _repositorioLote.Salvar(_notaFiscal.Lote);
                }
                else
                    throw new ServicoException(retorno.MensagemRetorno);
            }
            catch (Exception e)
            {
                throw new ServicoException("Não foi possível atualizar os dados da nota fiscal. " + e.Message);
            }

            var resultado = new ResultConsultaNFSe(_notaFiscal.NumeroRps.ToString(), StatusConsultaNFe.Ok, _notaFiscal,
                                                    retorno.MensagemRetorno + ". " + mensagemValidade);

            return resultado.ToString();
        }

        /// <summary>
        /// Queries by RPS from a request wrapped in the HOST XML format. ObterDadosXmlPadrao must
        /// run first: it fills every field the rest reads (emitente, certificate, environment,
        /// endpoint, nota, credentials, IBGE code) and returns the inner request. Unlike the other
        /// public methods, failures are rethrown as ServicoException, while an Erro reply from the
        /// provider comes back as an Erro result string.
        /// </summary>
        public string ConsultarNFSeRpsXmlPadrao(string xmlConsulta)
        {
            try
            {
                var xmlConsultaNFSePorRps = ObterDadosXmlPadrao(xmlConsulta);

                VerificaCertificado();
                var mensagemValidade = VerificarValidadeCertificado();

                if (string.IsNullOrEmpty(mensagemValidade))
                    mensagemValidade = "";

                RetornoConsultaNFSe retorno;

                try
                {
                    // Each wiring step below applies only when the query object implements the
                    // matching interface, so one object can receive several of them; all of them
                    // happen before ConsultarNfseRpsXml sends the request.
                    var consultaNota = FactoryConsultaNotaRpsNFSe.NewConsultaNotaRpsNFSe(_emitente, (int)_tipoAmbiente, _webService.URL, new CertificadoX509().ObterCertificadoX509(_certificado), _proxy);

                    var xmlConsultaNotaPorRps = string.Empty;

                    var consultaForeCapital = consultaNota as IConsultaNfseRpsSimpliss;
                    if(consultaForeCapital != null)
                        consultaForeCapital.SetarDadosAcesso(Usuario, Senha);


                    var consultaSigIssWeb = consultaNota as IConsultaNotaRpsNFSeSigIssWeb;
                    if (consultaSigIssWeb != null)
                        consultaSigIssWeb.SetarDadosAcesso(Usuario, Senha);

                    // For SilTecnologia, versions other than V1 query with the receipt protocol
                    // stored on the lote when the RPS was sent, so a nota without it fails here;
                    // V1 builds the query from the inner request. These objects skip
                    // IConverteXmlNFSePadrao and never receive the nota.
                    var consultaSilTecnologia = consultaNota as IConsultaLoteXMLSilTecnologia;
                    if (consultaSilTecnologia != null)
                    {
                        consultaSilTecnologia.SetarDadosAcesso(Usuario, Senha, _certificado);
                        if (_emitente.VersaoNfse != VersaoSchemaNfse.NFSeSilTecnologiaV1)
                        {
                            if (string.IsNullOrEmpty(_notaFiscal.Lote.XmlReciboProtocolo))
                                throw new ServicoException("Nota Fiscal não possui XMLReciboProtocolo para consulta!");

                            xmlConsultaNotaPorRps = consultaSilTecnologia.ObterXmlConsultaRecibo(_notaFiscal.Lote.XmlReciboProtocolo);
                        }
                        else
                            xmlConsultaNotaPorRps = consultaSilTecnologia.ObterXmlConsultaRecibo(xmlConsultaNFSePorRps);
                    }
                    else
                    {
                        var consultaWebIssUberaba = consultaNota as IConsultaLoteRpsWebIssUberaba;
                        if (consultaWebIssUberaba != null)
                            consultaWebIssUberaba.SetarCodigoIbgePrestador(ibgePrestador);


                        // Every other provider must implement IConverteXmlNFSePadrao; otherwise
                        // the cast throws InvalidCastException, reported below as a failed
                        // consulta. The converter also receives the nota.
                        xmlConsultaNotaPorRps = ((IConverteXmlNFSePadrao)consultaNota).ConverteXmlConsultaNFSePorRps(xmlConsultaNFSePorRps);
                        ((IConverteXmlNFSePadrao)consultaNota).SetarNotaFiscal(_notaFiscal);
                    }

                    // DSF requests outside NFSeV1 are signed with the certificate after
                    // conversion; AssinarMensagemXml is given "Lote" and an empty string.
                    if (_emitente.TipoSistema == EnumTipoSistema.DSF && _emitente.VersaoNfse != VersaoSchemaNfse.NFSeV1)
                    {
                        var assinador = new AssinadorXMLDSF(new CertificadoX509().ObterCertificadoX509(_certificado), xmlConsultaNotaPorRps);
                        xmlConsultaNotaPorRps = assinador.AssinarMensagemXml("Lote", "");
                    }


                    // Extra configuration here is generated from the request's credentials and
                    // IBGE code rather than supplied by the caller.
                    var configAdicional = consultaNota as IConfiguracaoAdicional;
                    if (configAdicional != null)
                        configAdicional.SetXmlAdicional(GerarXmlAdicional());


                    if (consultaNota is IConsultaNotaRpsNFSeFGMais consultaFGMais)
                    {
                        // The provider CNPJ is filled only for one fixed IBGE code and stays empty
                        // otherwise.
                        var cnpjProvedor = "";
                        if (ibgePrestador.Equals("3539509"))
                            cnpjProvedor = "45.370.707/0001-28";

                        consultaFGMais.SetarDadosAcesso(Usuario, Senha, cnpjProvedor);
                    }

                    if (consultaNota is IConsultaNfseGiap consultaGiap)
                        consultaGiap.SetarDadosEnvio(Token);

                    // For ISSNet on NFSeNacional the conversion runs again after the access and
                    // configuration steps, and this output is what gets sent.
                    if(_emitente.TipoSistema == EnumTipoSistema.ISSNet && _emitente.VersaoNfse == VersaoSchemaNfse.NFSeNacional)
                    {
                        xmlConsultaNotaPorRps = ((IConverteXmlNFSePadrao)consultaNota).ConverteXmlConsultaNFSePorRps(xmlConsultaNFSePorRps);
                        ((IConverteXmlNFSePadrao)consultaNota).SetarNotaFiscal(_notaFiscal);
                    }


                    retorno = consultaNota.ConsultarNFseRpsXml(xmlConsultaNotaPorRps);
                }
                catch (Exception e)
                {
                    throw new ServicoException("Não foi possivel realizar a consulta " + e.Message);
                }

                try
                {
                    if (!retorno.Erro)
                    {
                        // Picks the reply parser by trying interfaces in a fixed order, first
                        // match wins: ISSNet by schema version, WebIssUberaba, ISSIntegra with the
                        // environment set first, the DSF RPS updater by version, Simpliss, then
                        // the generic AtualizaNota, with a V204 variant for Ginfes NFSeV1 updaters
                        // that implement IAtualizaLoteNFSeGissOnline. The ISSNet and WebIssUberaba
                        // branches also require the emitente's system to match.
                        var atualizaLote = FactoryAtualizaLoteNFSe.NewAtualizaLoteNFSe(_emitente.TipoSistema);

                        var atualizaIssNet = atualizaLote as IAtualizaLoteNFSeIssNet;
                        if (atualizaIssNet != null && _emitente.TipoSistema == EnumTipoSistema.ISSNet)
                        {
                            if (_emitente.VersaoNfse == VersaoSchemaNfse.NFSeV1)
                                atualizaIssNet.AtualizaNotaIssNetV204(_notaFiscal, retorno.XmlNotas);
                            else if (_emitente.VersaoNfse == VersaoSchemaNfse.NFSeNacional)
                                atualizaIssNet.AtualizaNotaIssNetNacional(_notaFiscal, retorno.XmlNotas);
                            else
                                atualizaIssNet.AtualizaNotaIssNet(_notaFiscal, retorno.XmlNotas);

                        }
                        else
                        {
                            var atualizaWebIssUberaba = atualizaLote as IAtualizaLoteNFSeWebIssUberaba;
                            if (atualizaWebIssUberaba != null && _emitente.TipoSistema == EnumTipoSistema.WebIssUberaba)
                                atualizaWebIssUberaba.AtualizaNotaWebIssUberaba(_notaFiscal, retorno.XmlNotas, _emitente.VersaoNfse);
                            else
                            {
                                var atualizaIssIntegra = atualizaLote as IAtualizaLoteNFSeIssIntegra;
                                if (atualizaIssIntegra != null)
                                {
                                    atualizaIssIntegra.SetarTipoAmbiente((int)_tipoAmbiente);
                                    atualizaLote.AtualizaNota(_notaFiscal, retorno.XmlNotas);
                                }
                                else
                                {
                                    var atualizaNotaRpsDSF = atualizaLote as IAtualizaNotaRpsDSF;
                                    if (atualizaNotaRpsDSF != null)
                                    {
                                        if (_emitente.VersaoNfse == VersaoSchemaNfse.NFSeV1)
                                            atualizaNotaRpsDSF.AtualizaNotaRpsV204(_notaFiscal, retorno.XmlNotas);
                                        else
                                            atualizaNotaRpsDSF.AtualizaNotaRps(_notaFiscal, retorno.XmlNotas);
                                    }
                                    else
                                    {
                                        var atualizaSimpliss = atualizaLote as IAtualizaLoteNFSeSimpliss;
                                        if (atualizaSimpliss != null)
                                            atualizaSimpliss.AtualizaNotaSimpliss(_notaFiscal, retorno.XmlNotas);
                                        else {

                                            // SilTecnologia updaters receive the emitente first
                                            // and still go through one of the two update calls
                                            // that follow.
                                            var atualizaSilTecnologia = atualizaLote as IAtualizaLoteNFSeSilTecnologia;
                                            if (atualizaSilTecnologia != null)
                                                atualizaSilTecnologia.SetarEmitente(_emitente);


                                            var atualizaGissOnline = atualizaLote as IAtualizaLoteNFSeGissOnline;
                                            if (atualizaGissOnline != null && _emitente.TipoSistema == EnumTipoSistema.Ginfes && _emitente.VersaoNfse == VersaoSchemaNfse.NFSeV1)
                                                atualizaGissOnline.AtualizaNotaV204(_notaFiscal, retorno.XmlNotas);
                                            else
                                                atualizaLote.AtualizaNota(_notaFiscal, retorno.XmlNotas);
                                        }
                                    }
                                }
                            }
                        }

                        // Padrão updaters hand back the nota they built, which replaces
                        // _notaFiscal and may be null; the null check below then skips status and
                        // saving, and the result carries an empty RPS number.
                        if (atualizaLote is IAtualizaLoteNFSePadrao)
                            _notaFiscal = ((IAtualizaLoteNFSePadrao)atualizaLote).ObterNotaAtualizada();

                        if (_notaFiscal != null)
                        {
                            if (retorno.NotaCancelada)
                                _notaFiscal.StatusNota = StatusNota.Cancelada;
                            else
                            {
                                _notaFiscal.StatusNota = StatusNota.Normal;
                            }

                            // The receipt copies the protocol only for never-sent lotes, and a
                            // null or empty receipt is then normalized to empty, since this path's
                            // setup does not normalize NumeroProtocolo the way SetarDados does.
                            if (_notaFiscal.Lote.StatusLote == StatusLote.NaoEnviado)
                                _notaFiscal.Lote.NumeroRecibo = _notaFiscal.NumeroProtocolo;

                            if (string.IsNullOrEmpty(_notaFiscal.Lote.NumeroRecibo))
                                _notaFiscal.Lote.NumeroRecibo = string.Empty;

                            _notaFiscal.Lote.StatusLote = StatusLote.Enviado;
                            if (_notaFiscal.Lote.WebService != null && _notaFiscal.Lote.WebService.Id == 0)
                                _notaFiscal.Lote.WebService = null;

                            // The lote is saved whenever a nota is present; the nota itself is
                            // saved separately only when it already has an Id.
                            _repositorioLote.Salvar(_notaFiscal.Lote);

                            if (_notaFiscal.Id != 0)
                                _repositorioNFSe.Salvar(_notaFiscal);
                        }
                    }
                    else
                    {
                        // An Erro reply is returned here as an Erro result instead of being
                        // thrown, keeping the provider message and any expiry notice.
                        ResultConsultaNFSe resultado;
                        if (!string.IsNullOrEmpty(mensagemValidade))
                            resultado = new ResultConsultaNFSe(_notaFiscal.NumeroRps.ToString(), StatusConsultaNFe.Erro, _notaFiscal, retorno.MensagemRetorno + ". " + mensagemValidade);
                        else
                            resultado = new ResultConsultaNFSe(_notaFiscal.NumeroRps.ToString(), StatusConsultaNFe.Erro, _notaFiscal, retorno.MensagemRetorno);

                        return resultado.ToString();
                    }
                }
                catch (Exception e)
                {
                    throw new ServicoException("Não foi possível atualizar os dados da nota fiscal. " + e.Message);
                }

                ResultConsultaNFSe resultado2;

                if (!string.IsNullOrEmpty(mensagemValidade))
                    resultado2 = new ResultConsultaNFSe(_notaFiscal?.NumeroRps.ToString() ?? string.Empty, StatusConsultaNFe.Ok, _notaFiscal, retorno.MensagemRetorno + ". " + mensagemValidade);
                else
                    resultado2 = new ResultConsultaNFSe(_notaFiscal?.NumeroRps.ToString() ?? string.Empty, StatusConsultaNFe.Ok, _notaFiscal, retorno.MensagemRetorno);

                return resultado2.ToString();
            }
            catch (Exception e)
            {
                // Every failure gets this prefix, including messages already prefixed inside, e.g.
                // a failed query reads "Não foi possivel realizar a consulta Não foi possivel
                // realizar a consulta ...".
                throw new ServicoException("Não foi possivel realizar a consulta " + e.Message);
            }
        }

        /// <summary>
        /// Queries by invoice number from a HOST-format request. ObterNumeroDaNota fills the
        /// emitente, environment, endpoint, nota and, for NFSeNacional, the access key before the
        /// certificate checks. NFSeNacional is queried by access key through
        /// IConsultaNotaPorNumeroNFSeXML, every other system by number; failures come back as an
        /// Erro result string.
        /// </summary>
        public string ConsultarNotaPorNumeroXmlPadrao(string xmlConsultaNotaPadrao)
        {
            try
            {
                var numeroNota = ObterNumeroDaNota(xmlConsultaNotaPadrao);

                VerificaCertificado();
                var mensagemValidade = VerificarValidadeCertificado();

                if (string.IsNullOrEmpty(mensagemValidade))
                    mensagemValidade = "";

                RetornoConsultaNFSe retorno = null;
                try
                {
                    var consultaNota = FactoryConsultaNotaNumeroNFSe.NewConsultaNotaPorNumeroNFSe(_emitente, (int)_tipoAmbiente, _webService.URL, new CertificadoX509().ObterCertificadoX509(_certificado), _proxy);

                    if(_emitente.TipoSistema == EnumTipoSistema.NFSeNacional)
                        retorno = ((IConsultaNotaPorNumeroNFSeXML)consultaNota).ConsultarNFsePorNumeroXML(chaveAcesso);
                    else
                        retorno = consultaNota.ConsultarNFsePorNumero(numeroNota);
                }
                catch (Exception e)
                {
                    throw new ServicoException("Não foi possível realizar a consulta da Nota: " + e.Message);
                }
                return TratarRetornoIssNet(retorno, mensagemValidade);
            }
            catch (Exception e)
            {
                if (_notaFiscal != null)
                {
                    var resultado = new ResultConsultaNFSe(_notaFiscal.NumeroRps.ToString(CultureInfo.InvariantCulture), StatusConsultaNFe.Erro, _notaFiscal, e.Message);
                    return resultado.ToString();
                }
                else
                {
                    var resultado = new ResultConsultaNFSe("", StatusConsultaNFe.Erro, null, e.Message);
                    return resultado.ToString();
                }
            }
        }

        /// <summary>
        /// Parses the HOST request: Ixvinia_Identificacao gives CNPJ, environment, IBGE code,
        /// system and certificate name, and ConsultarNfseRpsEnvio holds the provider request with
        /// its IdentificacaoRps and Prestador blocks. A missing root, identification block or
        /// request block throws ServicoException, and a missing identification child throws
        /// NullReferenceException on .Value. Returns the request block serialized as XML, or the
        /// whole document for GIAP.
        /// </summary>
        private string ObterDadosXmlPadrao(string _xmlPadrao)
        {
            var versao = "http://www.ixvinia.com.br/HostNFe";
            try
            {
                var doc = XDocument.Parse(_xmlPadrao);
                var element = doc.Root ?? throw new ServicoException("Xml sem elemento Raiz: " + _xmlPadrao);
                var identificacao = element.Element(XName.Get("Ixvinia_Identificacao", versao)) ?? throw new ServicoException("Não é um XML padrão HOST: + " + _xmlPadrao);

                var eleCnpj = identificacao.Element(XName.Get("Ixvinia_CNPJEmitente", versao));
                var eleTipoAmbiente = identificacao.Element(XName.Get("Ixvinia_Ambiente", versao));
                var eleIbgePres = identificacao.Element(XName.Get("Ixvinia_IbgePrestador", versao));
                var eleMunicipio = identificacao.Element(XName.Get("Ixvinia_MunicipioPrestador", versao));
                var eleTipoSistema = identificacao.Element(XName.Get("Ixvinia_TipoSistema", versao));
                var eleNomeCert = identificacao.Element(XName.Get("Ixvinia_Certificado", versao));
                var eleConsultarNfseRpsEnvio = element.Element(XName.Get("ConsultarNfseRpsEnvio", versao)) ?? throw new ServicoException("Nenhum Xml para Consultar NFSe por RPS: " + _xmlPadrao);
                var elePrestador = eleConsultarNfseRpsEnvio.Element(XName.Get("Prestador", versao));
                var eleIdenRps = eleConsultarNfseRpsEnvio.Element(XName.Get("IdentificacaoRps", versao));

                // Stored in the field because it later drives the endpoint lookup, the
                // WebIssUberaba code, the FGMais provider CNPJ and GerarXmlAdicional.
                ibgePrestador = eleIbgePres.Value;
                var municipio = eleMunicipio.Value;
                // System names are parsed case-insensitively, so "ginfes" and "Ginfes" both match;
                // an unknown name makes Enum.Parse throw ArgumentException.
                var tipoSistemaN = (EnumTipoSistema)Enum.Parse(typeof(EnumTipoSistema), eleTipoSistema.Value, true);
                var nomeCert = eleNomeCert.Value;

                try
                {
                    _tipoAmbiente = (TipoAmbiente)Enum.Parse(typeof(TipoAmbiente), eleTipoAmbiente.Value, true);
                }
                catch (Exception ex)
                {
                    throw new ServicoException("Não foi possível encontrar o tipo de ambiente solicitado " + eleTipoAmbiente.Value + ". Exceção " + ex.Message + " " + ex.StackTrace);
                }

                XElement eleIdNumero = null,
                         eleIdTipo = null;
                var numero = 0;
                var serie = string.Empty;
                // Without IdentificacaoRps the RPS number stays 0 and the series empty; a Numero
                // that is not an integer makes Convert.ToInt32 throw FormatException.
                if (eleIdenRps != null)
                {
                    eleIdNumero = eleIdenRps.Element(XName.Get("Numero", versao));
                    eleIdTipo = eleIdenRps.Element(XName.Get("Tipo", versao));
                    serie = eleIdenRps.Element(XName.Get("Serie", versao))?.Value;
                    numero = eleIdNumero != null ? Convert.ToInt32(eleIdNumero.Value) : 0;
                }

                // Cleared on every call so values from an earlier request are not reused; missing
                // Usuario or Senha elements leave them null.
                Usuario = string.Empty;
                Senha = string.Empty;
                Token = string.Empty;
                if (elePrestador != null)
                {
                    Usuario = elePrestador.Element(XName.Get("Ixvinia_UsuarioAcesso", versao))?.Value;
                    Senha = elePrestador.Element(XName.Get("Ixvinia_SenhaAcesso", versao))?.Value;
                    // Token is replaced only when the element is present. Otherwise it stays
                    // empty.
                    if(elePrestador.Element(XName.Get("Ixvinia_Token", versao)) != null)
                        Token = elePrestador.Element(XName.Get("Ixvinia_Token", versao))?.Value;
                    // In homologation, ConISS uses fixed access values that replace those from the
                    // request, but only when a Prestador block exists.
                    if (tipoSistemaN == EnumTipoSistema.ConISS && _tipoAmbiente == TipoAmbiente.Homologacao)
                    {
                        Usuario = "55555555555";
                        Senha = "1234";
                    }
                }

                // For FGMais in homologation the fixed values apply even without a Prestador
                // block.
                if (tipoSistemaN == EnumTipoSistema.FGMais && _tipoAmbiente == TipoAmbiente.Homologacao)
                {
                    Usuario = "01001001000113";
                    Senha = "123456";
                }

                var cnpj = eleCnpj.Value;

                // Normalizes the series per system: most listed systems keep only the last three
                // characters, e.g. "00012" becomes "012" and "A1" stays "A1"; ConISS and
                // ISSIntegra query with an empty series; GIAP sends the whole document instead of
                // the inner request. Unlisted systems keep the series unchanged.
                switch (tipoSistemaN)
                {
                    case EnumTipoSistema.Nenhum:
                    case EnumTipoSistema.Ginfes:
                    case EnumTipoSistema.ELOTECH:
                    case EnumTipoSistema.DSF:
                    case EnumTipoSistema.WebIssUberaba:
                    case EnumTipoSistema.WebISS:
                    case EnumTipoSistema.SMARAPD:
                    case EnumTipoSistema.FGMais:
                    case EnumTipoSistema.Simpliss:
                    case EnumTipoSistema.SilTecnologia:
                    case EnumTipoSistema.IIBrasil:
                    case EnumTipoSistema.AFISeNet:
                    case EnumTipoSistema.GISSOnLine:
                    case EnumTipoSistema.SigIssWeb:
                        serie = serie.Length > 3 ? serie.Substring(serie.Length - 3) : serie;
                        break;
                    case EnumTipoSistema.ConISS:
                    case EnumTipoSistema.ISSIntegra:
                        serie = string.Empty;
                        break;
                    case EnumTipoSistema.GIAP:
                        eleConsultarNfseRpsEnvio = element;
                        break;
                }

                // Setup receives the normalized series, so the stored nota is looked up by the
                // same shortened value.
                SetarDadosXmlPadrao(cnpj, nomeCert, numero, serie, tipoSistemaN);

                // Runs after setup because it reads the emitente's system, which
                // SetarDadosXmlPadrao has just replaced with the request's.
                if (_emitente.TipoSistema == EnumTipoSistema.GIAP && _tipoAmbiente == TipoAmbiente.Homologacao)
                    throw new ServicoException("Padrão Giap não possui consulta de nota/rps em homologação!");

                return eleConsultarNfseRpsEnvio.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Parses the HOST request for a by-number query from its ConsultarNfseEnvio block.
        /// NumeroNfse goes through int.TryParse, so "123" gives 123 while a missing or non-numeric
        /// value gives 0. For NFSeNacional the access key is taken from ChaveAcessoNFSeNacional.
        /// After the environment is parsed, SetarDadosNotaXmlPadrao loads the rest, and the
        /// returned number is used by non-NFSeNacional queries.
        /// </summary>
        private int ObterNumeroDaNota(string _xmlPadrao)
        {
            var versao = "http://www.ixvinia.com.br/HostNFe";
            try
            {
                var doc = XDocument.Parse(_xmlPadrao);
                var element = doc.Root ?? throw new ServicoException("Xml sem elemento Raiz: " + _xmlPadrao);
                var identificacao = element.Element(XName.Get("Ixvinia_Identificacao", versao)) ?? throw new ServicoException("Não é um XML padrão HOST: + " + _xmlPadrao);

                var eleCnpj = identificacao?.Element(XName.Get("Ixvinia_CNPJEmitente", versao));
                var eleInscMun = identificacao?.Element(XName.Get("Ixvinia_InscricaoMunicipal", versao));
                var eleTipoAmbiente = identificacao?.Element(XName.Get("Ixvinia_Ambiente", versao));
                var eleIbgePres = identificacao?.Element(XName.Get("Ixvinia_IbgePrestador", versao));
                var eleMunicipio = identificacao?.Element(XName.Get("Ixvinia_MunicipioPrestador", versao));
                var eleTipoSistema = identificacao?.Element(XName.Get("Ixvinia_TipoSistema", versao));
                var eleNomeCert = identificacao?.Element(XName.Get("Ixvinia_Certificado", versao));
                var eleConsultarNfseNumero = element?.Element(XName.Get("ConsultarNfseEnvio", versao)) ?? throw new ServicoException("Nenhum Xml para Consultar NFSe por Número: " + _xmlPadrao);

                var cnpj = eleCnpj?.Value;
                var inscricaoMunicipal = eleInscMun?.Value;
                ibgePrestador = eleIbgePres?.Value;
                var municipio = eleMunicipio?.Value;
                var numeroNota = eleConsultarNfseNumero?.Element(XName.Get("NumeroNfse", versao));
                var nomeCert = eleNomeCert?.Value;
                // Unlike the neighbouring fields, the system element is read without a null check,
                // so its absence throws NullReferenceException.
                var tipoSistemaN = (EnumTipoSistema)Enum.Parse(typeof(EnumTipoSistema), eleTipoSistema.Value, true);

                int numeroNf;
                numeroNf = int.TryParse(numeroNota?.Value, out numeroNf) ? numeroNf : 0;

                if(tipoSistemaN == EnumTipoSistema.NFSeNacional)
                     chaveAcesso = eleConsultarNfseNumero?.Element(XName.Get("ChaveAcessoNFSeNacional", versao))?.Value;

                try
                {
                    _tipoAmbiente = (TipoAmbiente)Enum.Parse(typeof(TipoAmbiente), eleTipoAmbiente.Value, true);
                }
                catch (Exception ex)
                {
                    throw new ServicoException("Não foi possível encontrar o tipo de ambiente solicitado " + eleTipoAmbiente.Value + ". Exceção " + ex.Message + " " + ex.StackTrace);
                }

                SetarDadosNotaXmlPadrao(cnpj, nomeCert, numeroNf, tipoSistemaN, inscricaoMunicipal);
                return numeroNf;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Works like SetarDados, but the system named in the request replaces the emitente's
        /// configured one, the IBGE code comes from the request, and NumeroProtocolo is not
        /// normalized. The endpoint search uses the replaced system, so the request decides which
        /// table entries are used.
        /// </summary>
        private void SetarDadosXmlPadrao(string cnpj, string nomeCertificado, int numeroRps, string serie, EnumTipoSistema _tipoSistema)
        {
            _emitente = _repositorioEmitente.ObterPorCNPJ(cnpj);
            if ((_emitente == null))
            {
                throw new ServicoException("Não foi encontrado nenhum emitente com o CNPJ " + cnpj);
            }
            // The request's system wins whenever the two differ, which also covers an emitente
            // configured as Nenhum.
            if (_emitente.TipoSistema == EnumTipoSistema.Nenhum || _emitente.TipoSistema != _tipoSistema)
                _emitente.TipoSistema = _tipoSistema;


            _certificado = _emitente.ListaDeCertificados.Where(x => x.Nome == nomeCertificado).FirstOrDefault();
            if ((_certificado == null))
            {
                throw new ServicoException("Não foi encontrado nenhum certificado com o nome " + nomeCertificado + " para o emitente " + _emitente.RazaoSocial + " - " + _emitente.CNPJ);
            }

            WebServiceNFSeXml webServiceXml = null;
            if (!string.IsNullOrEmpty(ibgePrestador))
            {
                var versaoSchemaNfse = _emitente.GetVersaoSchemaNFSe();
                webServiceXml = _repositorioWebServiceXml.ObterWebService(_tipoAmbiente, _emitente.TipoSistema, TipoWebServiceNFSe.ConsultaNota, ibgePrestador, versaoSchemaNfse);
                if (webServiceXml == null)
                {
                    var webServices = _repositorioWebServiceXml.ObterListaWebService(_tipoAmbiente, _emitente.TipoSistema, TipoWebServiceNFSe.ConsultaNota);
                    if (webServices != null && webServices.Count > 0)
                        webServiceXml = webServices[0];
                }
            }

            if (webServiceXml != null)
            {
                _webService = new WebServiceNFSe
                {
                    Id = webServiceXml.Id,
                    TipoAmbiente = webServiceXml.TipoAmbiente,
                    TipoWebService = webServiceXml.TipoWebService,
                    TipoSistema = webServiceXml.TipoSistema,
                    URL = webServiceXml.URLWebService,
                    Versao = webServiceXml.Versao
                };
            }
            else
                _webService = _repositorioWebService.ObterPorTipo(_emitente.TipoSistema, _tipoAmbiente, TipoWebServiceNFSe.ConsultaNota);

            if (_webService == null)
            {
                var msg = new StringBuilder();
                msg.AppendLine("Não foi possível encontrar o webservice de envio com os dados informados: ");
                msg.AppendLine($"Tipo de Sistema: {_emitente.TipoSistema}, Ambiente: {_tipoAmbiente}, Tipo WebService: {TipoWebServiceNFSe.ConsultaNota}");
                msg.AppendLine("Verifique os endereços cadastrados no banco de dados(WebService) e o tipo de ambiente informado.");
                throw new ServicoException(msg.ToString());
            }

            // Looks up by emitente, RPS and series; a miss builds an unsaved nota with a
            // NaoEnviado lote whose Sequencia is the RPS number.
            _notaFiscal = _repositorioLote.ObterNotaFiscal(_emitente, numeroRps, serie);
            if ((_notaFiscal == null))
            {
                _notaFiscal = new NotaFiscalServico()
                {
                    Lote = new LoteNFSe(),
                    Serie = serie,
                    StatusNota = StatusNota.NaoEnviado,
                    NumeroRps = numeroRps,
                    IdEmitente = _emitente.Id
                };

                _notaFiscal.Lote.Emitente = _emitente;
                _notaFiscal.Lote.Certificado = _certificado;
                _notaFiscal.Lote.WebService = _webService;
                _notaFiscal.Lote.Sequencia = numeroRps;
                _notaFiscal.Lote.StatusLote = StatusLote.NaoEnviado;
            }
        }

        /// <summary>
        /// Setup for the by-number HOST query: the request overwrites the emitente's system and
        /// inscrição municipal unconditionally, then the endpoint is chosen as in
        /// SetarDadosXmlPadrao. The nota is looked up by invoice number; a miss builds an unsaved
        /// placeholder with empty series and a NaoEnviado lote with Sequencia 0, which
        /// TratarRetornoIssNet does not save.
        /// </summary>
        private void SetarDadosNotaXmlPadrao(string cnpj, string nomeCertificado, int numeroNota, EnumTipoSistema tipoSistema, string inscMun)
        {
            _emitente = _repositorioEmitente.ObterPorCNPJ(cnpj);
            if ((_emitente == null))
            {
                throw new ServicoException($"Não foi encontrado nenhum emitente com o CNPJ {cnpj} ");
            }
            _emitente.TipoSistema = tipoSistema;
            _emitente.InscricaoMunicipal = inscMun;

            _certificado = _emitente.ListaDeCertificados.Where(x => x.Nome == nomeCertificado).FirstOrDefault();
            if ((_certificado == null))
            {
                throw new ServicoException("Não foi encontrado nenhum certificado com o nome " + nomeCertificado + " para o emitente " + _emitente.RazaoSocial + " - " + _emitente.CNPJ);
            }

            WebServiceNFSeXml webServiceXml = null;
            if (!string.IsNullOrEmpty(ibgePrestador))
            {
                var versaoSchemaNfse = _emitente.GetVersaoSchemaNFSe();
                webServiceXml = _repositorioWebServiceXml.ObterWebService(_tipoAmbiente, _emitente.TipoSistema, TipoWebServiceNFSe.ConsultaNota, ibgePrestador, versaoSchemaNfse);
                if (webServiceXml == null)
                {
                    var webServices = _repositorioWebServiceXml.ObterListaWebService(_tipoAmbiente, _emitente.TipoSistema, TipoWebServiceNFSe.ConsultaNota);
                    if (webServices != null && webServices.Count > 0)
                        webServiceXml = webServices[0];
                }
            }

            if (webServiceXml != null)
            {
                _webService = new WebServiceNFSe
                {
                    Id = webServiceXml.Id,
                    TipoAmbiente = webServiceXml.TipoAmbiente,
                    TipoWebService = webServiceXml.TipoWebService,
                    TipoSistema = webServiceXml.TipoSistema,
                    URL = webServiceXml.URLWebService,
                    Versao = webServiceXml.Versao
                };
            }
            else
                _webService = _repositorioWebService.ObterPorTipo(_emitente.TipoSistema, _tipoAmbiente, TipoWebServiceNFSe.ConsultaNota);


            if (_webService == null)
            {
                var msg = new StringBuilder();
                msg.AppendLine("Não foi possível encontrar o webservice de envio com os dados informados: ");
                msg.AppendLine($"Tipo de Sistema: {_emitente.TipoSistema}, Ambiente: {_tipoAmbiente}, Tipo WebService: {TipoWebServiceNFSe.ConsultaNota}");
                msg.AppendLine("Verifique os endereços cadastrados no banco de dados(WebService) e o tipo de ambiente informado.");
                throw new ServicoException(msg.ToString());
            }

            _notaFiscal = _repositorioLote.ObterNotaEspecifica(_emitente, numeroNota);

            if ((_notaFiscal == null))
            {
                _notaFiscal = new NotaFiscalServico()
                {
                    Lote = new LoteNFSe(),
                    Serie = string.Empty,
                    StatusNota = StatusNota.NaoEnviado,
                    NumeroNota = numeroNota,
                    IdEmitente = _emitente.Id
                };

                _notaFiscal.Lote.Emitente = _emitente;
                _notaFiscal.Lote.Certificado = _certificado;
                _notaFiscal.Lote.WebService = _webService;
                _notaFiscal.Lote.Sequencia = 0;
                _notaFiscal.Lote.StatusLote = StatusLote.NaoEnviado;

            }
        }

        /// <summary>
        /// Builds the ConfigAdicional XML passed to providers through IConfiguracaoAdicional, with
        /// Usuario, Senha and ibgePrestador as element text, one element per line. A null value
        /// adds nothing and leaves an empty element; CodIbgePrestador is the element
        /// ObterCodIbgeCidade reads on the other path.
        /// </summary>
        private string GerarXmlAdicional()
        {

            var xmlAdicional = new StringBuilder();
            xmlAdicional.AppendLine("<ConfigAdicional>");
            xmlAdicional.AppendLine("<UsuarioWebService>" + Usuario + "</UsuarioWebService>");
            xmlAdicional.AppendLine("<SenhaWebService>" + Senha + "</SenhaWebService>");
            xmlAdicional.AppendLine("<CodIbgePrestador>" + ibgePrestador + "</CodIbgePrestador>");
            xmlAdicional.AppendLine("</ConfigAdicional>");
            return xmlAdicional.ToString();
        }
    }
}
