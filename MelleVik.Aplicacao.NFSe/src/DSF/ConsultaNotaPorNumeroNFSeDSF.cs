/*
 * Looks up a service note with a request the caller has built. The XML is signed with the
 * certificate through AssinadorXMLDSF and sent to the consultarNFSeRps operation of
 * LoteRpsService, and the reply is kept in _xmlRetornoConsulta. ObterRetornoConsultaSituacao then
 * reads errors, alerts and the note's status from that reply into a RetornoConsultaNFSe. The send
 * must run before the parse, because the reply reaches the parser only through the field.
 */
using System;
using System.Net;
using System.Xml.Linq;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.Schema;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Aplicacao.NFSe.DSF
{
    public class ConsultaNotaPorNumeroNFSeDSF : IConsultaNotaPorNumeroNFSeXML
    {
        private readonly string _urlWebService;
        private readonly System.Security.Cryptography.X509Certificates.X509Certificate2 _certificateX509;
        /// <summary>
        /// Raw reply of the last call, set by ConsultaPorNumeroWebService and read by
        /// ObterRetornoConsultaSituacao.
        /// </summary>
        private string _xmlRetornoConsulta;
        private readonly int _tipoAmbiente;
        private readonly Emitente _emitente;
        private readonly ConfiguracaoProxy _configProxy;


        public ConsultaNotaPorNumeroNFSeDSF(Emitente emitente, int tipoAmbiente, string urlWebService, System.Security.Cryptography.X509Certificates.X509Certificate2 certificateX509, ConfiguracaoProxy configProxy)
        {
            _emitente = emitente;
            _tipoAmbiente = tipoAmbiente;
            _urlWebService = urlWebService;
            _certificateX509 = certificateX509;
            _configProxy = configProxy;
        }
        public RetornoConsultaNFSe ConsultarNFsePorNumeroXML(string xmlConsulta)
        {
            try
            {
                ConsultaPorNumeroWebService(xmlConsulta);
                RetornoConsultaNFSe retorno = ObterRetornoConsultaSituacao();
                return retorno;
            }
            catch (Exception ex)
            {
                // Failures from signing, sending and parsing all end up here. Web-service failures
                // arrive already rewrapped by TratarMensagensErro and are wrapped a second time,
                // with the message followed by the stack trace text.
                throw new ApplicationException(
                    $"Ocorreram problemas ao consultar nfse por numero nota no DSF. {ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }


        private void ConsultaPorNumeroWebService(string xmlConsulta)
        {
             // Signing runs outside the inner try, so a signing failure skips TratarMensagensErro
             // and reaches the outer catch directly.
             string _xmlLoteRps = AssinarXmlConsulta(xmlConsulta);

            try
            {
                using (var ws = new LoteRpsService { Url = _urlWebService })
                {
                    if (_configProxy is { UsaProxy: true })
                    {
                        var credenciais = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                        var proxy = _configProxy.UsaPorta
                            ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                            : new WebProxy(_configProxy.Endereco.Trim(), true);

                        if (_configProxy.RequerAutenticacao)
                        {
                            if (!String.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                proxy.Credentials = credenciais;
                        }

                        ws.Proxy = proxy;
                    }

                    ws.ClientCertificates.Add(_certificateX509);
                    // The signed body, not the caller's original XML, is what gets sent.
                    _xmlRetornoConsulta = ws.consultarNFSeRps(_xmlLoteRps);
                }
            }
            catch (Exception ex)
            {
                var mensagemErro = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException($"{mensagemErro}");
            }
        }

        private string AssinarXmlConsulta(string mensagemXml)
        {
            var assinador = new AssinadorXMLDSF(_certificateX509, mensagemXml);
            // The arguments "Lote" and an empty string are passed to the signer as they stand; the
            // period query passes "Cabecalho" instead.
            return assinador.AssinarMensagemXml("Lote", "");
        }

        /// <summary>
        /// Erro starts true and only a Nota inside NotasConsultadas clears it, so a reply with
        /// neither errors nor a note still counts as an error with an empty message.
        /// </summary>
        private RetornoConsultaNFSe ObterRetornoConsultaSituacao()
        {
            var retorno = new RetornoConsultaNFSe();
            retorno.NotaCancelada = false;
            retorno.Erro = true;

            var xmlConsulta = XDocument.Parse(_xmlRetornoConsulta);
            var nodeRoot = xmlConsulta.Root;
            if (nodeRoot != null)
            {
                var mensager = string.Empty;
                retorno.XmlNotas = nodeRoot.ToString(SaveOptions.DisableFormatting);
                // Elements never returns null, so this check always passes; each Erros element
                // contributes its first Erro child only.
                var nodeErro = nodeRoot.Elements(XName.Get("Erros", ""));
                if (nodeErro != null)
                {
                    foreach (var itemErro in nodeErro)
                    {
                        var erroItem = itemErro.Element(XName.Get("Erro", ""));
                        if (erroItem != null)
                        {
                            var nodeCodigo = erroItem.Element(XName.Get("Codigo", "")) ??
                                             erroItem.Element(XName.Get("Codigo"));
                            var nodeDescricao = erroItem.Element(XName.Get("Descricao", "")) ??
                                                erroItem.Element(XName.Get("Descricao"));

                            // Codes and descriptions are concatenated with spaces, e.g. Codigo 10
                            // and Descricao Y add "Código: 10 - Descrição: Y ".
                            mensager += "Código: " + (nodeCodigo != null ? nodeCodigo.Value : string.Empty) + " - ";
                            mensager += "Descrição: " + (nodeDescricao != null ? nodeDescricao.Value : string.Empty) + " ";
                        }
                    }

                }

                // Alerts use the same text format and are appended after errors, but they never
                // change Erro.
                var nodeAlerta = nodeRoot.Elements(XName.Get("Alertas", ""));
                if (nodeAlerta != null)
                {
                    foreach (var itemAlertar in nodeAlerta)
                    {
                        var alertarItem = itemAlertar.Element(XName.Get("Alerta", ""));
                        if (alertarItem != null)
                        {
                            var nodeCodigo = alertarItem.Element(XName.Get("Codigo", "")) ??
                                             alertarItem.Element(XName.Get("Codigo"));
                            var nodeDescricao = alertarItem.Element(XName.Get("Descricao", "")) ??
                                                alertarItem.Element(XName.Get("Descricao"));

                            mensager += "Código: " + (nodeCodigo != null ? nodeCodigo.Value : string.Empty) + " - ";
                            mensager += "Descrição: " + (nodeDescricao != null ? nodeDescricao.Value : string.Empty) + " ";
                        }
                    }
                }

                var nodeNota = nodeRoot.Element(XName.Get("NotasConsultadas", ""));
                if (nodeNota != null)
                {
                    var nodeNotaFiscal = nodeNota.Element(XName.Get("Nota", ""));
                    if (nodeNotaFiscal != null)
                    {
                        retorno.Erro = false;
                        // When SituacaoRPS is missing, Erro is still cleared but no status text is
                        // added; "C" means cancelled and any other value means authorised.
                        var situacao = nodeNotaFiscal.Element(XName.Get("SituacaoRPS", ""));
                        if (situacao != null)
                        {
                            if (situacao.Value == "C")
                            {
                                retorno.NotaCancelada = true;
                                mensager += "A Nota Fiscal está Cancelada";
                            }
                            else
                            {
                                mensager += "A Nota Fiscal está Autorizada";
                            }
                        }
                    }
                }

                // The message is written once, at the end, and can hold error and alert text even
                // when a note was found and Erro is false.
                retorno.MensagemRetorno = mensager;
            }

            return retorno;
        }


    }
}
