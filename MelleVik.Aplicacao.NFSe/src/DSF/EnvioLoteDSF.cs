/*
 * Transmits RPS batches or single notes to a municipal web service and turns the XML reply into a
 * RetornoEnvioLoteNFSe. There are two routes. TransmitirEnviarLote and TransmitirGerarNota go
 * through the LoteRpsService SOAP client, which calls testeEnviar in homologation and enviar
 * otherwise, and their replies are read without a namespace. TransmitirEnviarLoteDSFV204 goes
 * through CallDSFV204.ComunicarWebService, which is given an operation name and a request element
 * name, and its replies are read in the namespace held in nServiceTypes. Every send stores the raw
 * reply in _xmlRetornoServico before a parser reads it, so one instance should not run two sends
 * at once.
 */
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using System.Security.Cryptography.X509Certificates;

namespace MelleVik.Aplicacao.NFSe.DSF
{
    public class EnvioLoteDSF : IEnvioLote, IEnvioLoteDSF
    {
        #region Atributos Privados

        /// <summary>
        /// Shared raw reply, written by ComunicarWebServiceEnvio or TransmitirEnviarLoteDSFV204 and
        /// read by every ObterRetorno method. The public parsers see whatever the last send stored,
        /// and parsing before any send fails because the text is null.
        /// </summary>
        private string _xmlRetornoServico;
        private readonly X509Certificate2 _certificado;
        private readonly string _urlWebService;
        private readonly int _tipoAmbiente;
        private readonly ConfiguracaoProxy _configProxy;

        #endregion Atributos Privados

        public EnvioLoteDSF(int tipoAmbiente, string urlWebService, X509Certificate2 certificado, ConfiguracaoProxy configProxy)
        {
            _tipoAmbiente = tipoAmbiente;
            _certificado = certificado;
            _urlWebService = urlWebService;
            _configProxy = configProxy;
        }

        #region Métodos Privados

        /// <summary>
        /// Builds the SOAP client and sends lote.XmlLoteGerado as it stands. EnviarLote and
        /// GerarNotaFiscal take the same call. Any other TipoProcessamento throws
        /// ArgumentOutOfRangeException, which the catch below turns into an ApplicationException
        /// with the TratarMensagensErro text.
        /// </summary>
        private void ComunicarWebServiceEnvio(TipoProcessamento tipoProcessamento, string xmlCabecalho, LoteNFSe lote)
        {
            try
            {
                // ServicePointManager.SecurityProtocol is process-wide, so this setting also
                // applies to later HTTP connections made elsewhere in the process.
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.DSF);

                // Only the integer value of TipoAmbiente.Homologacao selects testeEnviar; every
                // other value, including unknown numbers, goes to enviar.
                if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
                {
                    using (var ws = new LoteRpsService())
                    {
                        ws.Url = _urlWebService;

                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var networkCredentials = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                            // With UsaPorta the proxy is built from host and port; otherwise the
                            // address string is used and local addresses bypass the proxy.
                            var objProxy = _configProxy.UsaPorta
                                ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                                : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                            {
                                // Credentials are set only when authentication is required and the
                                // user name is not blank.
                                if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0) objProxy.Credentials = networkCredentials;
                            }

                            ws.Proxy = objProxy;
                        }

                        ws.ClientCertificates.Add(_certificado);

                        // EnviarLoteSincrono is not handled by this switch, so it falls to the
                        // exception.
                        switch (tipoProcessamento)
                        {
                            case TipoProcessamento.EnviarLote:
                            case TipoProcessamento.GerarNotaFiscal:
                                _xmlRetornoServico = ws.testeEnviar(lote.XmlLoteGerado);
                                break;

                            default:
                                throw new ArgumentOutOfRangeException(nameof(tipoProcessamento));
                        }
                    }
                }
                else
                {
                    using (var ws = new LoteRpsService())
                    {
                        ws.Url = _urlWebService;

                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var networkCredentials = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                            var objProxy = _configProxy.UsaPorta
                                ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                                : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                            {
                                if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0) objProxy.Credentials = networkCredentials;
                            }

                            ws.Proxy = objProxy;
                        }

                        ws.ClientCertificates.Add(_certificado);

                        switch (tipoProcessamento)
                        {
                            case TipoProcessamento.EnviarLote:
                            case TipoProcessamento.GerarNotaFiscal:
                                _xmlRetornoServico = ws.enviar(lote.XmlLoteGerado);
                                break;

                            default:
                                throw new ArgumentOutOfRangeException(nameof(tipoProcessamento));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var mensagemErro = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagemErro);
            }
        }

        /// <summary>
        /// Reads a reply that has no namespace. Erro is set false only when Cabecalho/NumeroLote
        /// exists, and that text becomes Protocolo. Any Erro under Erros then sets Erro true, and
        /// because errors are read after the header, they win. Error lines come first and alert
        /// lines are appended after them. Example: NumeroLote 123 plus one Erro with Codigo 10 and
        /// Descricao X gives Protocolo "123", Erro true and MensagemRetorno "Código: 10 -
        /// Descrição: X" followed by a newline.
        /// </summary>
        public RetornoEnvioLoteNFSe ObterRetornoServicoLote(LoteNFSe loteEnviado)
        {
            try
            {
                var documento = XDocument.Parse(_xmlRetornoServico);

                var xmlRoot = documento.Root ?? throw new ApplicationException("Ocorreram problemas ao ler o retorno do envio de lotes: " + _xmlRetornoServico);
                var retornoEnvioLote = new RetornoEnvioLoteNFSe();
                var cabecalho = xmlRoot.Element(XName.Get("Cabecalho", ""));
                if (cabecalho != null)
                {
                    var n = cabecalho.Element(XName.Get("NumeroLote", ""));
                    if (n != null)
                    {
                        retornoEnvioLote.Erro = false;
                        retornoEnvioLote.Protocolo = n.Value;
                    }
                }

                var retornoErros = xmlRoot.Element(XName.Get("Erros", ""));
                var retornoAlertas = xmlRoot.Element(XName.Get("Alertas"));
                var mensagensRetornoErros = new StringBuilder();
                var mensagensRetornoAlertas = new StringBuilder();

                if (retornoErros != null)
                {
                    var elements = retornoErros.Elements(XName.Get("Erro"));
                    if (elements != null)
                    {
                        foreach (var element in elements)
                        {
                            var erroRetorno = element;
                            if (erroRetorno != null)
                            {
                                retornoEnvioLote.Erro = true;
                                var codigoRetorno = erroRetorno.Element(XName.Get("Codigo", ""))?.Value;
                                // Codigo may be absent and is then empty in the line, but
                                // Descricao is read directly, so an Erro without it ends in the
                                // catch below.
                                var descricaoRetorno = erroRetorno.Element(XName.Get("Descricao", "")).Value;
                                mensagensRetornoErros.AppendLine("Código: " + codigoRetorno + " - Descrição: " + descricaoRetorno);
                            }
                        }
                    }
                }

                if (retornoAlertas != null)
                {
                    var retornoAlertaS = retornoAlertas.Elements(XName.Get("Alerta"));
                    foreach (var retornoAlerta in retornoAlertaS)
                    {
                        if (retornoAlerta != null)
                        {
                            // Both Codigo and Descricao are read directly here, and alerts never
                            // change Erro.
                            var codigoRetorno = retornoAlerta.Element(XName.Get("Codigo", "")).Value;
                            var descricaoRetorno = retornoAlerta.Element(XName.Get("Descricao", "")).Value;
                            mensagensRetornoAlertas.AppendLine("Codigo: " + codigoRetorno + " - Descrição: " + descricaoRetorno);
                        }
                    }
                }

                if (mensagensRetornoErros.Length > 0) retornoEnvioLote.MensagemRetorno = mensagensRetornoErros.ToString();

                if (mensagensRetornoAlertas.Length > 0)
                {
                    if (!string.IsNullOrEmpty(retornoEnvioLote.MensagemRetorno)) retornoEnvioLote.MensagemRetorno += mensagensRetornoAlertas.ToString();
                    else retornoEnvioLote.MensagemRetorno = mensagensRetornoAlertas.ToString();
                }

                return retornoEnvioLote;
            }
            catch (Exception ex)
            {
                // If a reply was received, the exception is replaced by one whose message is the
                // raw reply text, and the original message is dropped. Without a reply, the caught
                // exception is thrown again.
                if (!string.IsNullOrEmpty(_xmlRetornoServico))
                    throw new ApplicationException(_xmlRetornoServico);
                else
                    throw ex;
            }
        }

        /// <summary>
        /// Unlike the batch parser, this one walks every Erros and Alertas element but takes only
        /// the first Erro or Alerta child of each. An Erros holding three Erro children therefore
        /// reports one line. After parsing, the first note of the batch receives the XML that was
        /// sent, not the reply, as NotaXmlAutorizado.
        /// </summary>
        public RetornoEnvioLoteNFSe ObterRetornoServicoGerarNF(LoteNFSe loteEnviado)
        {
            try
            {
                var documento = XDocument.Parse(_xmlRetornoServico);

                var retornoRoot = documento.Root ?? throw new ApplicationException("Ocorreram problemas ao ler o retorno do envio de nota: " + _xmlRetornoServico);
                var retorno = new RetornoEnvioLoteNFSe();

                var retornoCabecalho = retornoRoot.Element(XName.Get("Cabecalho", ""));
                if (retornoCabecalho != null)
                {
                    var numeroLoteElement = retornoCabecalho.Element(XName.Get("NumeroLote", ""));
                    if (numeroLoteElement != null)
                    {
                        retorno.Erro = false;
                        retorno.Protocolo = numeroLoteElement.Value;
                    }
                }

                var retornoListaErros = retornoRoot.Elements(XName.Get("Erros", ""));
                var mensagensRetornoErros = new StringBuilder();
                var mensagensRetornoAlertas = new StringBuilder();

                if (retornoListaErros != null)
                {
                    foreach (var xElement in retornoListaErros)
                    {
                        var erroRetorno = xElement.Element(XName.Get("Erro", ""));
                        if (erroRetorno != null)
                        {
                            retorno.Erro = true;
                            var codigoRetorno = erroRetorno.Element(XName.Get("Codigo", ""))?.Value;
                            var descricaoRetorno = erroRetorno.Element(XName.Get("Descricao", "")).Value;
                            mensagensRetornoErros.AppendLine("Código: " + codigoRetorno + " - Descrição: " + descricaoRetorno);
                        }
                    }
                }


                var retornoListaAlertas = retornoRoot.Elements(XName.Get("Alertas", ""));
                if (retornoListaAlertas != null)
                {

                    foreach (var retornoAlertas in retornoListaAlertas)
                    {
                        var retornoAlerta = retornoAlertas.Element(XName.Get("Alerta", ""));
                        if (retornoAlerta != null)
                        {
                            var codigoRetorno = retornoAlerta.Element(XName.Get("Codigo", "")).Value;
                            var descricaoRetorno = retornoAlerta.Element(XName.Get("Descricao", "")).Value;
                            mensagensRetornoAlertas.AppendLine("Codigo: " + codigoRetorno + " - Descrição: " + descricaoRetorno);
                        }
                    }

                }

                if (mensagensRetornoErros.Length > 0) retorno.MensagemRetorno = mensagensRetornoErros.ToString();

                if (mensagensRetornoAlertas.Length > 0)
                {
                    if (!string.IsNullOrEmpty(retorno.MensagemRetorno)) retorno.MensagemRetorno += mensagensRetornoAlertas.ToString();
                    else retorno.MensagemRetorno = mensagensRetornoAlertas.ToString();
                }

                // An empty note list makes First throw, and the catch reports it as a failure to
                // read the reply.
                var notaFiscalServico = loteEnviado.ListaDeNotasFiscaisServico.First();
                notaFiscalServico.NotaXmlAutorizado = loteEnviado.XmlLoteGerado;

                return retorno;
            }
            catch
            {
                throw new ApplicationException("Ocorreram problemas ao ler o retorno do envio de nota: " + _xmlRetornoServico);
            }
        }

        #endregion Métodos Privados

        #region Métodos Públicos

        /// <summary>
        /// Only EnviarLote and GerarNotaFiscal pass ComunicarWebServiceEnvio. Failures reach the
        /// caller as an ApplicationException that carries only the inner message text, not the
        /// inner exception.
        /// </summary>
        public RetornoEnvioLoteNFSe TransmitirEnviarLote(TipoProcessamento tipoProcessamento, LoteNFSe loteTransmitir)
        {
            try
            {
                var xmlCabecalho = new CabecalhoDSF(TipoWebServiceDSF.RecepcaoRps).MensagemXml();
                ComunicarWebServiceEnvio(tipoProcessamento, xmlCabecalho, loteTransmitir);
                return ObterRetornoServicoLote(loteTransmitir);
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Ocorreram problemas 'TransmitirEnvioNota' ao enviar o rps. \n Mensagem: " + ex.Message);
            }
        }

        /// <summary>
        /// Always sends as GerarNotaFiscal and parses with ObterRetornoServicoGerarNF, which also
        /// fills the first note's NotaXmlAutorizado.
        /// </summary>
        public RetornoEnvioLoteNFSe TransmitirGerarNota(LoteNFSe loteTransmitir)
        {
            try
            {
                var xmlCabecalho = new CabecalhoDSF(TipoWebServiceDSF.RecepcaoRps).MensagemXml();
                ComunicarWebServiceEnvio(TipoProcessamento.GerarNotaFiscal, xmlCabecalho, loteTransmitir);
                return ObterRetornoServicoGerarNF(loteTransmitir);
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Ocorreram problemas 'TransmitirGerarNota' ao enviar o rps. \n Mensagem: " + ex.Message);
            }
        }

        /// <summary>
        /// Maps the processing type to an operation name and a request element name, for example
        /// EnviarLoteSincrono to "RecepcionarLoteRpsSincrono" and
        /// "RecepcionarLoteRpsSincronoRequest". An unlisted type leaves both empty and still calls
        /// the service. Only GerarNotaFiscal is parsed as a synchronous ListaNfse reply;
        /// EnviarLoteSincrono uses the protocol-based parser.
        /// </summary>
        public RetornoEnvioLoteNFSe TransmitirEnviarLoteDSFV204(TipoProcessamento tipoProcessamento, LoteNFSe loteTransmitir)
        {
            string operacao = string.Empty;
            string mensagemXml = string.Empty;
            try
            {
                switch (tipoProcessamento)
                {
                    case TipoProcessamento.EnviarLoteSincrono:
                        operacao = "RecepcionarLoteRpsSincrono";
                        mensagemXml = "RecepcionarLoteRpsSincronoRequest";
                        break;

                    case TipoProcessamento.EnviarLote:
                        operacao = "RecepcionarLoteRps";
                        mensagemXml = "RecepcionarLoteRpsRequest";
                        break;

                    case TipoProcessamento.GerarNotaFiscal:
                        operacao = "GerarNfse";
                        mensagemXml = "GerarNfseRequest";
                        break;

                    default:
                        break;
                }

                // The value is null when no proxy is configured and is passed on to CallDSFV204 as
                // it is.
                var proxy = SetarProxy();


                _xmlRetornoServico = CallDSFV204.ComunicarWebService(operacao, mensagemXml, loteTransmitir.XmlLoteGerado, _urlWebService, _certificado, proxy);
                if (tipoProcessamento == TipoProcessamento.GerarNotaFiscal) return ObterRetornoSincronoDSFV204();
                return ObterRetornoAsincronoDSFV204();

            }
            catch (Exception ex)
            {
                // The message names the operation, which is empty when the switch took its default
                // branch.
                throw new ApplicationException("Erro ao " + operacao + " : " + ex.Message);
            }
        }

        public RetornoEnvioLoteNFSe TransmitirGerarNotaDSFV204(LoteNFSe loteTransmitir)
        {
            return TransmitirEnviarLoteDSFV204(TipoProcessamento.GerarNotaFiscal, loteTransmitir);
        }

        /// <summary>
        /// Applies the same host, port and credential rules as the SOAP route, but returns the
        /// proxy instead of assigning it, or null when UsaProxy is off or there is no
        /// configuration.
        /// </summary>
        private IWebProxy SetarProxy()
        {
            IWebProxy proxy = null;

            // Configurações do proxy
            if (_configProxy != null && _configProxy.UsaProxy)
            {
                NetworkCredential networkCredentials = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                proxy = _configProxy.UsaPorta
                    ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                    : new WebProxy(_configProxy.Endereco.Trim(), true);

                if (_configProxy.RequerAutenticacao)
                {
                    if (!string.IsNullOrEmpty(_configProxy.Usuario) &&
                        _configProxy.Usuario.Trim().Length > 0) proxy.Credentials = networkCredentials;
                }
            }

            return proxy;
        }

        /// <summary>
        /// Appends each MensagemRetorno as "Código: c - Descrição: m - Correção: x" followed by two
        /// spaces. Codigo, Mensagem and Correcao are read directly, so a missing one throws, and
        /// the caller then wraps the exception. Erro is set true only when no Protocolo was found;
        /// otherwise it keeps its constructed value, so messages returned together with a protocol
        /// do not mark an error.
        /// </summary>
        private RetornoEnvioLoteNFSe ObterRetornoAsincronoDSFV204()
        {
            if (string.IsNullOrEmpty(_xmlRetornoServico))
                throw new Exception("Retorno do Web Service da Prefeitura foi nulo, sem resultado!");

            var nServiceTypes = "http://www.abrasf.org.br/nfse.xsd";
            var xDocument = XDocument.Parse(_xmlRetornoServico);
            var xmlRoot = xDocument.Root;

            if (xmlRoot == null)
                throw new ApplicationException("Ocorreram problemas ao ler o retorno do envio de lotes: " + _xmlRetornoServico);

            var retornoEnvioLote = new RetornoEnvioLoteNFSe();
            XElement listaMensagemRetorno = xmlRoot.Element(XName.Get("ListaMensagemRetorno", nServiceTypes));

            if (listaMensagemRetorno != null)
            {
                var mensagemRetorno = listaMensagemRetorno.Elements(XName.Get("MensagemRetorno", nServiceTypes));
                if (mensagemRetorno != null)
                {
                    foreach (var retornoAlertas in mensagemRetorno)
                    {
                        string mensagem = retornoAlertas.Element(XName.Get("Mensagem", nServiceTypes)).Value;
                        // Braces become parentheses and angle brackets are removed, for example
                        // "Campo {x} <y>" becomes "Campo (x) y".
                        mensagem = mensagem.Replace('{', '(').Replace("}", ")").Replace("<", "").Replace(">", "");
                        retornoEnvioLote.MensagemRetorno += "Código: " + retornoAlertas.Element(XName.Get("Codigo", nServiceTypes)).Value + " - ";
                        retornoEnvioLote.MensagemRetorno += "Descrição: " + mensagem + " - ";
                        retornoEnvioLote.MensagemRetorno += "Correção: " + retornoAlertas.Element(XName.Get("Correcao", nServiceTypes)).Value + "  ";
                    }
                }
            }

            XElement protocolo = xmlRoot.Element(XName.Get("Protocolo", nServiceTypes));
            if (protocolo != null)
                retornoEnvioLote.Protocolo = xmlRoot.Element(XName.Get("Protocolo", nServiceTypes)).Value;

            if (string.IsNullOrEmpty(retornoEnvioLote.Protocolo))
                retornoEnvioLote.Erro = true;

            return retornoEnvioLote;
        }

        /// <summary>
        /// A ListaMensagemRetorno element takes precedence: whenever it exists, even with no
        /// children, Erro is true and Protocolo, XmlReciboProtocolo and RetNotaXMLAutorizado are
        /// emptied, even if a ListaNfse is also present. If neither list exists, the result is
        /// returned with none of these fields set.
        /// </summary>
        private RetornoEnvioLoteNFSe ObterRetornoSincronoDSFV204()
        {
            if (string.IsNullOrEmpty(_xmlRetornoServico))
                throw new Exception("Retono do Web Service da Prefeitura foi nulo, sem resultado!");

            var nServiceTypes = "http://www.abrasf.org.br/nfse.xsd";

            var xDocument = XDocument.Parse(_xmlRetornoServico);
            var xmlRoot = xDocument.Root ?? throw new Exception("Não encontrado elemento raiz do xml retorno");
            var retornoEnvioLote = new RetornoEnvioLoteNFSe();
            var listaRetorno = xmlRoot.Element(XName.Get("ListaNfse", nServiceTypes));
            var listaErros = xmlRoot.Element(XName.Get("ListaMensagemRetorno", nServiceTypes));

            if (listaErros != null)
            {
                var mensagemRetorno = listaErros.Elements(XName.Get("MensagemRetorno", nServiceTypes));
                if (mensagemRetorno != null)
                {
                    foreach (var listaRetornoErros in mensagemRetorno)
                    {
                        // Codigo and Correcao may be absent and then appear empty, but a missing
                        // Mensagem makes the Replace call throw, and the exception reaches the
                        // caller's catch.
                        var mensagem = listaRetornoErros.Element(XName.Get("Mensagem", nServiceTypes))?.Value;
                        mensagem = mensagem.Replace('{', '(').Replace('}', ')').Replace("<", "").Replace(">", "");

                        retornoEnvioLote.MensagemRetorno += "Código: " + listaRetornoErros.Element(XName.Get("Codigo", nServiceTypes))?.Value + " - ";
                        retornoEnvioLote.MensagemRetorno += "Descricao: " + mensagem + " - ";
                        retornoEnvioLote.MensagemRetorno += "Correção: " + listaRetornoErros.Element(XName.Get("Correcao", nServiceTypes))?.Value + " ";
                    }

                    retornoEnvioLote.Erro = true;
                    retornoEnvioLote.Protocolo = string.Empty;
                    retornoEnvioLote.XmlReciboProtocolo = string.Empty;
                    retornoEnvioLote.RetNotaXMLAutorizado = string.Empty;
                }
            }
            else
            {
                // Only the first CompNfse is used. Protocolo receives its CodigoVerificacao, not a
                // note number, and stays unset if Nfse or InfNfse is missing.
                if (listaRetorno != null)
                {
                    var compNfse = listaRetorno.Element(XName.Get("CompNfse", nServiceTypes));

                    if (compNfse != null)
                    {
                        var nfse = compNfse.Element(XName.Get("Nfse", nServiceTypes));
                        if (nfse != null)
                        {
                            var infNfse = nfse.Element(XName.Get("InfNfse", nServiceTypes));
                            if (infNfse != null)
                                retornoEnvioLote.Protocolo = infNfse.Element(XName.Get("CodigoVerificacao", nServiceTypes))?.Value;
                        }

                        // Success is declared and the CompNfse XML is stored once CompNfse exists,
                        // even when its inner elements were not found.
                        retornoEnvioLote.MensagemRetorno = "Nota Fiscal Autorizada!";
                        retornoEnvioLote.Erro = false;
                        retornoEnvioLote.RetNotaXMLAutorizado = compNfse.ToString();
                    }
                }
            }

            return retornoEnvioLote;
        }

        #endregion
    }
}
