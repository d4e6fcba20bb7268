/*
 * Sends NFS-e RPS documents or RPS batches to the municipal NFS-e SOAP web service and turns each
 * XML reply into a RetornoEnvioLoteNFSe. SetarDados must run before either public transmit method,
 * because both read _emitente.VersaoNfse to choose between two paths. The legacy path
 * (ComunicarWebServiceEnvio) stores the raw reply in _xmlRetornoServico, and
 * ObterRetornoServicoGerarNF or ObterRetornoServicoEnviarLote parses it afterwards. The newer path
 * (ComunicarWebServiceEnvioNacional101) uses a synchronous or asynchronous client, chosen from
 * _tipoProcessamento, and returns the parsed result directly. The reply string and the el* element
 * fields are per-instance state shared between calls, so each parser reads whatever the last send
 * left there.
 */
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using Utils = MelleVik.Modelo.Tools.Utils;
using MelleVik.Aplicacao.NFSe.WSSaoPauloRTCAsync;

namespace MelleVik.Aplicacao.NFSe.NFSeSaoPaulo
{
    /// <summary>
    /// One instance holds the connection settings given to the constructor and the emitente and
    /// processing mode given to SetarDados; the fields below are overwritten on every send.
    /// </summary>
    public class EnvioLoteNFSeSaoPaulo : IEnvioLote, IEnvioSaoPaulo
    {
        /// <summary>
        /// Holds the reply XML of the last send. It is written by the communicate methods or by
        /// ObterXmlRetorno and read by every parser. A send that writes nothing, such as Testes in
        /// production, leaves the previous value in place.
        /// </summary>
        private string _xmlRetornoServico;

        /// <summary>
        /// Added as the client certificate on every web service client created here.
        /// </summary>
        private readonly X509Certificate2 _certificado;
        private readonly string _urlWebService;
        /// <summary>
        /// Compared with (int)TipoAmbiente.Homologacao; a match routes every send to the test
        /// operations of the service.
        /// </summary>
        private readonly int _tipoAmbiente;
        /// <summary>
        /// May be null, which means no proxy is configured.
        /// </summary>
        private readonly ConfiguracaoProxy _configProxy;
        private readonly EnumTipoSistema _tipoSistema;
        /// <summary>
        /// Null until SetarDados runs; dereferenced at the start of both transmit methods.
        /// </summary>
        private Emitente _emitente;
        /// <summary>
        /// Set only by SetarDados. Only ComunicarWebServiceEnvioNacional101 reads it, to pick the
        /// synchronous or asynchronous client.
        /// </summary>
        private TipoProcessamento _tipoProcessamento;

        /// <summary>
        /// Default namespace of the newer replies. ObterElementosXml looks each element up in this
        /// namespace first and then with no namespace, so both reply styles parse.
        /// </summary>
        private const string xmlns = "http://www.prefeitura.sp.gov.br/nfe";
        /// <summary>
        /// Filled by ObterElementosXml and read right after it by ObterRetornoTesteSinc and
        /// ObterRetornoEnvioRPSSinc.
        /// </summary>
        private XElement elCabecalho;
        private XElement elAlertas;
        private XElement elErros;
        private XElement elChaveNFeRps;
        private XElement elChaveRps;
        private XElement elChaveNFe;

        /// <summary>
        /// Only stores the settings; the emitente and processing mode come later through
        /// SetarDados.
        /// </summary>
        public EnvioLoteNFSeSaoPaulo(int tipoAmbiente, string urlWebService, X509Certificate2 certificado,
            ConfiguracaoProxy configProxy, EnumTipoSistema tipoSistema)
        {
            _tipoAmbiente = tipoAmbiente;
            _certificado = certificado;
            _urlWebService = urlWebService;
            _configProxy = configProxy;
            _tipoSistema = tipoSistema;
        }

        /// <summary>
        /// Sends a batch. Emitentes on v3_01 go to the newer path, which picks its client from the
        /// mode stored by SetarDados. All others use the legacy batch operation and then parse the
        /// stored reply.
        /// </summary>
        public RetornoEnvioLoteNFSe TransmitirEnviarLote(TipoProcessamento tipoProcessamento, LoteNFSe lote)
        {
            if (_emitente.VersaoNfse == VersaoSchemaNfse.v3_01)
                return ComunicarWebServiceEnvioNacional101(lote);

            // The legacy batch send always uses NotasAssincrono. In homologation
            // ComunicarWebServiceEnvio calls the test operation regardless of this mode.
            ComunicarWebServiceEnvio(TipoProcessamento.NotasAssincrono, lote);

            return ObterRetornoServicoEnviarLote();
        }

        /// <summary>
        /// Comunicação com o WebService do SaoPaulo para solicitação de geração de uma nota fiscal, e retorna erros caso haja algum erro na autorização da nota.
        /// </summary>
        public RetornoEnvioLoteNFSe TransmitirGerarNota(LoteNFSe lote)
        {
            // Any failure, including ApplicationException thrown by the inner layers, is rewrapped
            // here, and only its Message text is carried over.
            try
            {
                // This method routes v3_02 emitentes to the newer path.
                if (_emitente.VersaoNfse == VersaoSchemaNfse.v3_02)
                    return ComunicarWebServiceEnvioNacional101(lote);

                ComunicarWebServiceEnvio(TipoProcessamento.NotasSincrono, lote);

                // Besides building the result, this parse writes the number, status and
                // verification code onto the lote's first note.
                var retEnvioGeraNota = ObterRetornoServicoGerarNF(lote);

                return retEnvioGeraNota;
            }
            catch (Exception e)
            {
                throw new ApplicationException("Ocorreram problemas 'TransmitirGerarNota' ao enviar o rps.\nMensagem: " + e.Message);
            }
        }

        /// <summary>
        /// Returns nothing. The caller must parse _xmlRetornoServico afterwards, and every failure
        /// leaves as ApplicationException.
        /// </summary>
        private void ComunicarWebServiceEnvio(TipoProcessamento tipoProcessamento, LoteNFSe lote)
        {
            try
            {
                // The client is disposed at the end of the using block; only the reply string
                // outlives it.
                using (var ws = new WebServiceSaoPaulo.LoteNFe())
                {
                    // Replaces the client's built-in address with the URL given to the
                    // constructor.
                    ws.Url = _urlWebService;

                    // The proxy is used only when a configuration exists and UsaProxy is set.
                    if (_configProxy != null && _configProxy.UsaProxy)
                    {
                        // Built even when it is not used; it is attached only when the checks
                        // below pass.
                        var credentiais = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                        // With UsaPorta the proxy gets host and PortaProxy. Otherwise it uses the
                        // bare address with bypass-on-local set to true, so local addresses skip
                        // the proxy.
                        var proxy = _configProxy.UsaPorta
                           ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                           : new WebProxy(_configProxy.Endereco.Trim(), true);

                        // Credentials are attached only when authentication is required and the
                        // user name is not blank. For example, a user of "  " sends no
                        // credentials.
                        if (_configProxy.RequerAutenticacao)
                            if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                proxy.Credentials = credentiais;

                        ws.Proxy = proxy;
                    }

                    // Ajusta para envio de certificado
                    ws.ClientCertificates.Add(_certificado);

                    // In homologation every legacy send, synchronous or not, goes to
                    // TesteEnvioLoteRPS.
                    if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
                    {
                        // VersaoSchema maps the emitente's schema version to the version argument
                        // the operation expects; the lote XML is sent as already generated.
                        _xmlRetornoServico = ws.TesteEnvioLoteRPS(CabecalhoNFSeSaoPaulo.VersaoSchema(_emitente.VersaoNfse), lote.XmlLoteGerado);
                    }
                    else
                    {
                        // In production NotasSincrono sends the RPS and NotasAssincrono the batch.
                        // Testes makes no call, and any other value throws; the catch below
                        // rewraps that throw.
                        switch (tipoProcessamento)
                        {
                            // No call is made, so _xmlRetornoServico keeps the reply of a previous
                            // send.
                            case TipoProcessamento.Testes:
                                break;
                            case TipoProcessamento.NotasSincrono:
                                _xmlRetornoServico = ws.EnvioRPS(CabecalhoNFSeSaoPaulo.VersaoSchema(_emitente.VersaoNfse), lote.XmlLoteGerado);
                                break;
                            case TipoProcessamento.NotasAssincrono:
                                _xmlRetornoServico = ws.EnvioLoteRPS(CabecalhoNFSeSaoPaulo.VersaoSchema(_emitente.VersaoNfse), lote.XmlLoteGerado);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException(nameof(tipoProcessamento));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // TratarExcecoes turns the exception, including SOAP or network faults, into a
                // message; the original exception is not kept as an inner exception.
                string mensagem = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagem);
            }
        }

        /// <summary>
        /// Newer path: returns the parsed result itself instead of leaving it for a separate parse.
        /// Exactly NotasSincrono selects the synchronous client; any other stored mode, Testes
        /// included, selects the asynchronous one.
        /// </summary>
        private RetornoEnvioLoteNFSe ComunicarWebServiceEnvioNacional101(LoteNFSe lote)
        {
            try
            {
                // In debug mode the outgoing lote XML is saved before any network call, so it
                // exists even when the send fails.
                if (ConfiguracaoHost.FlagDebug)
                    ConfiguracaoHost.SalvarXmlFuncaoDebug(Utils.GetNomeArquivo("NFSeSaoPauloEnvio"), lote.XmlLoteGerado);

                if (_tipoProcessamento == TipoProcessamento.NotasSincrono)
                {
                    // The synchronous client returns the reply as a string, which the Sinc parsers
                    // read back from _xmlRetornoServico.
                    using (var ws = new WSSaoPauloRTCSync.LoteNFe())
                    {
                        ws.Url = _urlWebService;

                        // Same proxy rules as the legacy path: port or bypass-on-local, and
                        // credentials only for a non-blank user when authentication is required.
                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var credentiais = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            var proxy = _configProxy.UsaPorta
                                ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                                : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                                if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = credentiais;

                            ws.Proxy = proxy;
                        }

                        // =========================================
                        // Ajusta para envio de certificado
                        // =========================================
                        ws.ClientCertificates.Add(_certificado);

                        // Homologation test replies carry the RPS key, while production replies
                        // carry the issued NFS-e key. That is why the two branches use different
                        // parsers.
                        if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
                        {
                            _xmlRetornoServico = ws.TesteEnvioLoteRPS(CabecalhoNFSeSaoPaulo.VersaoSchema(_emitente.VersaoNfse), lote.XmlLoteGerado);
                            // Protocolo comes from ChaveRPS inside ChaveNFeRPS.
                            return this.ObterRetornoTesteSinc();
                        }
                        else
                        {
                            _xmlRetornoServico = ws.EnvioRPS(CabecalhoNFSeSaoPaulo.VersaoSchema(_emitente.VersaoNfse), lote.XmlLoteGerado);
                            // Protocolo comes from CodigoVerificacao inside ChaveNFe.
                            return this.ObterRetornoEnvioRPSSinc();
                        }
                    }
                }
                else
                {
                    // The asynchronous client returns typed response objects instead of strings.
                    // Their parsers serialize them back to XML so that _xmlRetornoServico and the
                    // debug file still get filled.
                    using (var ws = new LoteNFeAsync())
                    {
                        ws.Url = _urlWebService;

                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var credentiais = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            var proxy = _configProxy.UsaPorta
                                ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                                : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                                if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = credentiais;

                            ws.Proxy = proxy;
                        }

                        // Ajusta para envio de certificado
                        ws.ClientCertificates.Add(_certificado);

                        // Homologation calls TesteEnvioLoteRpsAsync; production calls
                        // EnvioLoteRpsAsync. Protocolo is the lot's NumeroProtocolo in both cases.
                        if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
                        {
                            // Homologação
                            TesteEnvioLoteRPSResponseAsyncRetornoXML retorno = ws.TesteEnvioLoteRpsAsync(CabecalhoNFSeSaoPaulo.VersaoSchema(_emitente.VersaoNfse), lote.XmlLoteGerado);
                            return this.ObterRetornoTeste(retorno);
                        }else
                        {
                            // Produção
                            var retorno = ws.EnvioLoteRpsAsync(CabecalhoNFSeSaoPaulo.VersaoSchema(_emitente.VersaoNfse), lote.XmlLoteGerado);
                            return this.ObterRetornoEnvioLote(retorno);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the clients, and from the parsers that don't catch their own,
                // leave this method as ApplicationException with the TratarExcecoes text.
                string mensagem = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagem);
            }
        }

        /// <summary>
        /// Parses the legacy synchronous reply. Every element is looked up with no namespace. On
        /// success, ChaveNFeRPS and ChaveNFe must exist or an ApplicationException is thrown, and
        /// the lote's first note is updated in place.
        /// </summary>
        public RetornoEnvioLoteNFSe ObterRetornoServicoGerarNF(LoteNFSe lote)
        {
            XDocument retornoXml = XDocument.Parse(_xmlRetornoServico);
            // A document without a root element is reported with the full reply text.
            var root = retornoXml.Root ??
                        throw new ApplicationException("Ocorreram problemas ao ler o retorno do envio de lotes: " +
                                                       _xmlRetornoServico);

            var retorno = new RetornoEnvioLoteNFSe
            {
                Erro = false
            };

            var cabecalho = root.Element(XName.Get("Cabecalho"));

            var sbAlerta = new StringBuilder();
            var sbErro = new StringBuilder();

            retorno.Protocolo = string.Empty;
            retorno.Erro = false;

            // TryParse accepts "true" in any letter case; any other text leaves resultado false,
            // so the reply counts as a failure.
            bool.TryParse(cabecalho.Element(XName.Get("Sucesso")).Value, out var resultado);

            // Every Alerta and Erro child of the root is collected, not only the first one.
            var alerta = root.Elements(XName.Get("Alerta"));
            var erro = root.Elements(XName.Get("Erro"));

            if (resultado)
            {
                var chRpsNFe = root.Element(XName.Get("ChaveNFeRPS")) ?? 
                       throw new ApplicationException("Erro ao obter ChaveNFeRPS do retorno: " + _xmlRetornoServico);

                var chNFe = chRpsNFe.Element(XName.Get("ChaveNFe")) ??
                            throw new ApplicationException("Erro ao obter Chave da NFSe do retorno: " + _xmlRetornoServico);

                // Número NFSe
                var numNota = chNFe.Element(XName.Get("NumeroNFe"));

                // Código de verificação
                var codVal = chNFe.Element(XName.Get("CodigoVerificacao"));

                // Without CodigoVerificacao, Protocolo stays empty and the note's verification
                // code and protocol are set to the empty string.
                if (codVal != null)
                    retorno.Protocolo = codVal.Value;

                retorno.MensagemRetorno = "RPS Processado com Sucesso!";

                // First() throws on an empty note list. Only one note is updated, because a
                // synchronous send carries a single RPS.
                var nf = lote.ListaDeNotasFiscaisServico.First();
                // Convert.ToInt32 parses the decimal text, so "1234" becomes NumeroNota 1234.
                nf.NumeroNota = Convert.ToInt32(numNota.Value);
                nf.StatusNota = StatusNota.Autorizada;
                nf.CodVerificacao = retorno.Protocolo;
                nf.NumeroProtocolo = retorno.Protocolo;

                // The raw reply is kept as the authorized XML only on success.
                retorno.RetNotaXMLAutorizado = _xmlRetornoServico;
            }

            // Alerts are joined into one line. Two alerts give "Alerta Codigo: 1 - A; Codigo: 2 -
            // B".
            if (alerta != null)
            {
                foreach (var item in alerta)
                {
                    var cod = item.Element(XName.Get("Codigo")).Value;
                    var msg = item.Element(XName.Get("Descricao")).Value;

                    if (sbAlerta.Length == 0)
                        sbAlerta.Append("Alerta Codigo: " + cod + " - " + msg);
                    else
                        sbAlerta.Append("; Codigo: " + cod + " - " + msg);
                }
            }

            // Errors follow the same format with the "Erro Codigo:" prefix.
            if (erro != null)
            {
                foreach (var item in erro)
                {
                    var cod = item.Element(XName.Get("Codigo")).Value;
                    var msg = item.Element(XName.Get("Descricao")).Value;

                    if (sbErro.Length == 0)
                        sbErro.Append("Erro Codigo: " + cod + " - " + msg);
                    else
                        sbErro.Append("; Codigo: " + cod + " - " + msg);
                }
            }
            // Erro depends only on Sucesso; alerts or errors in a successful reply do not change
            // it.
            retorno.Erro = !resultado;
            // The success text, alerts and errors are joined with " - ". A clean success gives
            // "RPS Processado com Sucesso! -  - ".
            retorno.MensagemRetorno = $"{retorno.MensagemRetorno} - {sbAlerta} - {sbErro}";

            return retorno;
        }

        /// <summary>
        /// Parses the legacy batch reply. It works like ObterRetornoServicoGerarNF but throws when
        /// Cabecalho is missing, leaves the lote untouched and reads the verification code whenever
        /// ChaveNFeRPS and ChaveNFe are present, even when the reply reports failure.
        /// </summary>
        public RetornoEnvioLoteNFSe ObterRetornoServicoEnviarLote()
        {
            XDocument retornoXml = XDocument.Parse(_xmlRetornoServico);

            var root = retornoXml.Root ??
                        throw new ApplicationException("Ocorreram problemas ao ler o retorno do envio de lotes - Root: " + _xmlRetornoServico);

            var retorno = new RetornoEnvioLoteNFSe();
            var cabecalho = root.Element(XName.Get("Cabecalho")) ??
                            throw new ApplicationException("Ocorreram problemas ao ler o retorno do envio de lotes - Cabecalho: " + _xmlRetornoServico);

            var sbAlerta = new StringBuilder();
            var sbErro = new StringBuilder();

            bool.TryParse(cabecalho.Element(XName.Get("Sucesso")).Value, out var resultado);

            retorno.Erro = !resultado;

            var alerta = root.Elements(XName.Get("Alerta"));
            var erro = root.Elements(XName.Get("Erro"));

            // Optional here; a batch reply without keys leaves Protocolo and RetNotaXMLAutorizado
            // empty.
            var chNFeRPS = root.Element(XName.Get("ChaveNFeRPS"));

            retorno.Protocolo = string.Empty;
            retorno.RetNotaXMLAutorizado = string.Empty;

            if (chNFeRPS != null)
            {
                var chNFe = chNFeRPS.Element(XName.Get("ChaveNFe"));

                if (chNFe != null)
                {
                    retorno.Protocolo = chNFe.Element(XName.Get("CodigoVerificacao")).Value;
                    retorno.RetNotaXMLAutorizado = _xmlRetornoServico;
                }
            }


            // Alerts and errors use the same joined format as in ObterRetornoServicoGerarNF.
            if (alerta != null)
            {
                foreach (var item in alerta)
                {
                    var cod = item.Element(XName.Get("Codigo")).Value;
                    var msg = item.Element(XName.Get("Descricao")).Value;

                    if (sbAlerta.Length == 0)
                        sbAlerta.Append("Alerta Codigo: " + cod + " - " + msg);
                    else
                        sbAlerta.Append("; Codigo: " + cod + " - " + msg);
                }
            }

            if (erro != null)
            {
                foreach (var item in erro)
                {
                    var cod = item.Element(XName.Get("Codigo")).Value;
                    var msg = item.Element(XName.Get("Descricao")).Value;

                    if (sbErro.Length == 0)
                        sbErro.Append("Erro Codigo: " + cod + " - " + msg);
                    else
                        sbErro.Append("; Codigo: " + cod + " - " + msg);
                }
            }
            // There is no success text here. A reply with one error and no alerts gives " - Erro
            // Codigo: 1 - X".
            retorno.MensagemRetorno = $"{sbAlerta} - {sbErro}";

            return retorno;
        }

        /// <summary>
        /// Result of the asynchronous homologation test. The typed reply is serialized into
        /// _xmlRetornoServico, mainly for the debug file, and is then inspected as objects.
        /// </summary>
        public RetornoEnvioLoteNFSe ObterRetornoTeste(TesteEnvioLoteRPSResponseAsyncRetornoXML retorno)
        {
            var envioLote = new RetornoEnvioLoteNFSe
            {
                MensagemRetorno = string.Empty,
                Erro = false,
                Protocolo = string.Empty,
                XmlReciboProtocolo = string.Empty,
                RetNotaXMLAutorizado = string.Empty
            };

            // converter o retorno em XML
            this.ObterXmlRetorno(retorno);

            // Erro is set only inside the failure branch when Erro entries exist. A failed
            // Cabecalho with no entries returns Erro false and an empty message.
            if (!retorno.Cabecalho.Sucesso)
            {
                if (retorno.Erro.Length > 0)
                {
                    envioLote.Erro = true;
                    // Entries are joined with " - ", giving for example "Código: 1 - Mensagem: A -
                    // Código: 2 - Mensagem: B".
                    foreach (var eventoAsync in retorno.Erro)
                    {
                        string erro = $"Código: {eventoAsync.Codigo} - Mensagem: {eventoAsync.Descricao}";
                        if (string.IsNullOrEmpty(envioLote.MensagemRetorno))
                            envioLote.MensagemRetorno = erro;
                        else
                            envioLote.MensagemRetorno += " - " + erro;
                    }
                }
            }
            else
            {
                // On success the protocol is the lot number assigned by the service, read from
                // InformacoesLote.
                envioLote.Protocolo = retorno.Cabecalho.InformacoesLote.NumeroProtocolo;
            }

            return envioLote;
        }

        /// <summary>
        /// Builds the result of the async production send. A failed Cabecalho or any Erro entry
        /// sets Erro; a successful Cabecalho gives the lot's NumeroProtocolo as Protocolo.
        /// </summary>
        public RetornoEnvioLoteNFSe ObterRetornoEnvioLote(EnvioLoteRPSResponseAsyncRetornoXML retorno)
        {
            var envioLote = new RetornoEnvioLoteNFSe
            {
                MensagemRetorno = string.Empty,
                Erro = false,
                Protocolo = string.Empty,
                XmlReciboProtocolo = string.Empty,
                RetNotaXMLAutorizado = string.Empty
            };

            // converter o retorno em XML
            this.ObterXmlRetorno(retorno);

            // Unlike the homologation parser, Erro here starts from Sucesso itself and does not
            // depend on whether error entries exist.
            envioLote.Erro = !retorno.Cabecalho.Sucesso;
            if (retorno.Cabecalho.Sucesso)
                envioLote.Protocolo = retorno.Cabecalho.InformacoesLote.NumeroProtocolo;

            // The null-conditional check treats a missing Erro array as zero entries. Entries are
            // reported even when Sucesso is true.
            if (retorno.Erro?.Length > 0)
            {
                envioLote.Erro = true;
                foreach (var eventoAsync in retorno.Erro)
                {
                    string erro = $"Código: {eventoAsync.Codigo} - Mensagem: {eventoAsync.Descricao}";
                    if (string.IsNullOrEmpty(envioLote.MensagemRetorno))
                        envioLote.MensagemRetorno = erro;
                    else
                        envioLote.MensagemRetorno += " - " + erro;
                }
            }

            return envioLote;
        }

        /// <summary>
        /// Result of the synchronous homologation test. Exceptions are caught and returned as Erro
        /// with a message instead of being thrown.
        /// </summary>
        public RetornoEnvioLoteNFSe ObterRetornoTesteSinc()
        {
            var envioLote = new RetornoEnvioLoteNFSe
            {
                MensagemRetorno = string.Empty,
                Erro = false,
                Protocolo = string.Empty,
                XmlReciboProtocolo = string.Empty,
                RetNotaXMLAutorizado = string.Empty
            };

            try
            {
                bool resultado = ObterElementosXml();

                // Erro follows Sucesso alone; whether a key element exists does not change it.
                envioLote.Erro = !resultado;
                if (elChaveNFeRps!=null)
                {
                    // ChaveRPS is read here only in the xmlns namespace, and Protocolo becomes
                    // null when it is not found there.
                    envioLote.Protocolo = elChaveNFeRps.Element(XName.Get("ChaveRPS", xmlns))?.Value;
                }
                else
                {
                    // Messages are gathered only when no key is present. Errors come first, then
                    // alerts, joined with " - ".
                    if (elErros != null)
                    {
                        envioLote.MensagemRetorno = ObterMensagemRetorno(elErros);
                    }
                    if (elAlertas != null)
                    {
                        if (string.IsNullOrEmpty(envioLote.MensagemRetorno))
                            envioLote.MensagemRetorno = ObterMensagemRetorno(elAlertas);
                        else
                            envioLote.MensagemRetorno += " - " + ObterMensagemRetorno(elAlertas);
                    }
                }
            }
            catch (Exception ex)
            {
                envioLote.Erro = true;
                envioLote.MensagemRetorno = "Erro ao testar envio da NFSe Síncrono: " + TratarMensagensErro.TratarExcecoes(ex);
            }

            return envioLote;
        }

        /// <summary>
        /// Result of the synchronous production send. Protocolo is the verification code of the
        /// issued NFS-e, and parse failures are returned as Erro instead of being thrown.
        /// </summary>
        public RetornoEnvioLoteNFSe ObterRetornoEnvioRPSSinc()
        {
            var envioLote = new RetornoEnvioLoteNFSe
            {
                MensagemRetorno = string.Empty,
                Erro = false,
                Protocolo = string.Empty,
                XmlReciboProtocolo = string.Empty,
                RetNotaXMLAutorizado = string.Empty
            };

            try
            {
                bool resultado = ObterElementosXml();

                envioLote.Erro = !resultado;
                // elChaveNFe is non-null only when ChaveNFeRPS exists, because ObterElementosXml
                // clears it on every call.
                if (elChaveNFe != null)
                {
                    // CodigoVerificacao is looked up with no namespace only.
                    envioLote.Protocolo = elChaveNFe.Element(XName.Get("CodigoVerificacao"))?.Value;
                }
                else
                {
                    // Same message order as ObterRetornoTesteSinc: errors first, then alerts.
                    if (elErros != null)
                    {
                        envioLote.MensagemRetorno = ObterMensagemRetorno(elErros);
                    }
                    if (elAlertas != null)
                    {
                        if (string.IsNullOrEmpty(envioLote.MensagemRetorno))
                            envioLote.MensagemRetorno = ObterMensagemRetorno(elAlertas);
                        else
                            envioLote.MensagemRetorno += " - " + ObterMensagemRetorno(elAlertas);
                    }
                }
            }
            catch (Exception ex)
            {
                envioLote.Erro = true;
                envioLote.MensagemRetorno = "Erro ao Gerar NFSe: " + TratarMensagensErro.TratarExcecoes(ex);
            }

            return envioLote;
        }

        /// <summary>
        /// Must be called before TransmitirEnviarLote or TransmitirGerarNota. The values stay in
        /// place for every later send on this instance.
        /// </summary>
        public void SetarDados(Emitente emitente, TipoProcessamento tipoProcessamento)
        {
            _emitente = emitente;
            _tipoProcessamento = tipoProcessamento;
        }

        /// <summary>
        /// Serializes a typed asynchronous reply into indented XML without a declaration and stores
        /// it as _xmlRetornoServico. A null reply returns early and leaves the previous string in
        /// place.
        /// </summary>
        private void ObterXmlRetorno<T>(T retorno)
        {
            if (retorno == null)
                return;

            var xmlSerializer = new XmlSerializer(typeof(T));
            // This local xmlns hides the class constant of the same name inside this method.
            var xmlns = new XmlSerializerNamespaces();
            // Maps the types namespace to the "tipos" prefix and makes the nfe namespace the
            // default, so the stored XML uses those prefixes.
            xmlns.Add("tipos", "http://www.prefeitura.sp.gov.br/nfe/tipos");
            xmlns.Add("", "http://www.prefeitura.sp.gov.br/nfe");

            var strEnvio = new StringBuilder();
            var xws = new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true };

            XDocument xEnvio;
            using (var xmlWriter = XmlWriter.Create(strEnvio, xws))
            {
                xmlSerializer.Serialize(xmlWriter, retorno, xmlns);
            }

            // The round trip through XDocument reformats the serializer output before it is
            // stored.
            xEnvio = XDocument.Parse(strEnvio.ToString());
            _xmlRetornoServico = xEnvio.ToString();

            // In debug mode the reply is saved next to the request file written by
            // ComunicarWebServiceEnvioNacional101.
            if (ConfiguracaoHost.FlagDebug)
                ConfiguracaoHost.SalvarXmlFuncaoDebug(Utils.GetNomeArquivo("EnvioNFSeSaoPauloRet"), _xmlRetornoServico);
        }

        /// <summary>
        /// Parses _xmlRetornoServico and caches the header, the first Alerta, the first Erro and
        /// the key elements in the el* fields. It returns Sucesso, which is false when Sucesso is
        /// missing or is not "true".
        /// </summary>
        private bool ObterElementosXml()
        {
            XDocument retornoWebservice = XDocument.Parse(_xmlRetornoServico);

            XElement root = retornoWebservice.Root;

            // Cabecalho is looked up with no namespace only, unlike the elements below.
            elCabecalho = root.Element(XName.Get("Cabecalho"));

            // Element returns only the first match, so only one alert and one error reach the
            // messages.
            elAlertas = root.Element(XName.Get("Alerta", xmlns));
            if (elAlertas == null) elAlertas = root.Element(XName.Get("Alerta"));
            elErros = root.Element(XName.Get("Erro", xmlns));
            if (elErros==null) elErros = root.Element(XName.Get("Erro"));

            // Namespaced lookup first, then the same name with no namespace, so both styles of
            // reply parse.
            elChaveNFeRps = root.Element(XName.Get("ChaveNFeRPS", xmlns));
            if (elChaveNFeRps == null) elChaveNFeRps = root.Element(XName.Get("ChaveNFeRPS"));

            // The key fields are cleared, then assigned only when ChaveNFeRPS exists.
            elChaveNFe = elChaveRps = null;
            // ChaveNFe and ChaveRPS are searched only inside ChaveNFeRPS, with the same two-step
            // lookup.
            if (elChaveNFeRps!=null)
            {
                elChaveNFe = elChaveNFeRps.Element(XName.Get("ChaveNFe", xmlns));
                if (elChaveNFe == null) elChaveNFe = elChaveNFeRps.Element(XName.Get("ChaveNFe"));

                elChaveRps = elChaveNFeRps.Element(XName.Get("ChaveRPS", xmlns));
                if (elChaveRps == null) elChaveRps = elChaveNFeRps.Element(XName.Get("ChaveRPS"));
            }

            // When neither form of Sucesso exists, TryParse receives null and resultado stays
            // false.
            var elSucesso = elCabecalho.Element(XName.Get("Sucesso", xmlns)) ?? elCabecalho.Element(XName.Get("Sucesso"));
            bool.TryParse(elSucesso?.Value, out var resultado);

            return resultado;
        }

        /// <summary>
        /// Builds a message from the children of one Alerta or Erro element. Codigo and Descricao
        /// may come in either order, and once both are seen the pair is written out and reset.
        /// </summary>
        private string ObterMensagemRetorno(XElement elMensagens)
        {
            string msg = string.Empty;
            string cod = string.Empty;
            string des = string.Empty;

            // For example, children <Codigo>204</Codigo><Descricao>X</Descricao> give "Código: 204
            // - Mensagem: X".
            foreach (var item in elMensagens.Elements())
            {
                // Only the local name is compared, so the children match with or without a
                // namespace; all other children are ignored.
                switch (item.Name.LocalName)
                {
                    case "Codigo":
                        cod = item?.Value;
                        break;
                    case "Descricao":
                        des = item?.Value;
                        break;
                    default:
                        break;
                }
                // A further complete pair sets msg to its own text, prefixed with " - ".
                if (!string.IsNullOrEmpty(cod) && !string.IsNullOrEmpty(des))
                {
                    if (string.IsNullOrEmpty(msg))
                        msg = $"Código: {cod} - Mensagem: {des}";
                    else
                        msg = $" - Código: {cod} - Mensagem: {des}";

                    // The reset stops a later lone Codigo or Descricao from pairing with values
                    // already used.
                    cod = string.Empty;
                    des = string.Empty;
                }
            }
            return msg;
        }
    }
}
