/*
 * Queries the publica service for the outcome of a submitted RPS lot. ObterXmlConsultaLote builds
 * and signs the ConsultarLoteRpsEnvio request from the emitter and a protocol number.
 * ConsultarLoteXML sends such a request, keeps the raw answer in _xmlRetornoServico and parses it
 * into a RetornoConsultaLoteNFSe. That result holds either the service error messages or, in
 * XmlNotas, one unformatted CompNfse string per authorized invoice, which is the input
 * RealizaAtualizacaoLote consumes.
 */
using System;
using System.Net;
using System.Net.Security;
using MelleVik.Modelo.Entidades;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.WSPublicaItajai;
using MelleVik.Aplicacao.NFSe.Schema;

namespace MelleVik.Aplicacao.NFSe.Publica
{
    public class ConsultaLoteNFSePublica : IConsultaLoteXML, IConsultaLoteXmlPublica
    {
        private string _xmlRetornoServico;
        private readonly X509Certificate2 _certificado;
        private readonly string _urlWebService;
        private readonly int _tipoAmbiente;
        private readonly Emitente _emitente;
        private readonly ConfiguracaoProxy _configProxy;
        private const string xmlns = "http://www.publica.inf.br";

        public ConsultaLoteNFSePublica(Emitente emitente, int tipoAmbiente, string urlWebService, X509Certificate2 certificado, ConfiguracaoProxy configProxy)
        {
            _tipoAmbiente = tipoAmbiente;
            _urlWebService = urlWebService;
            _certificado = certificado;
            _configProxy = configProxy;
            _emitente = emitente;
        }

        /// <summary>
        /// Sending and parsing share _xmlRetornoServico, so they must run in this order; any
        /// failure is rethrown with its message and stack trace under a fixed prefix.
        /// </summary>
        public RetornoConsultaLoteNFSe ConsultarLoteXML(string xmlConsultaLote)
        {
            try
            {
                ComunicarWebServicePublica(xmlConsultaLote);
                return ObterRetornoConsultaLote();
            }
            catch (Exception e)
            {
                throw new ApplicationException($"Falha ao efetuar consulta lote: Pública: {e.Message}{Environment.NewLine}{e.StackTrace}");
            }
        }

        /// <summary>
        /// The request asks only for page 1 of the results and gives Prestador the id id1;
        /// Prestador and ConsultarLoteRpsEnvio are the element names passed to the signer.
        /// </summary>
        public string ObterXmlConsultaLote(string numRecibo)
        {
            var nomeSchemaInstance = "http://www.w3.org/2001/XMLSchema-instance";
            var schemaLocationNfse = "http://www.publica.inf.br/schema_nfse_v03.xsd";

            try
            {
                StringBuilder xmlConsulta = new StringBuilder();
                xmlConsulta.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                xmlConsulta.Append($"<ConsultarLoteRpsEnvio xmlns=\"{xmlns}\" xmlns:xsi=\"{nomeSchemaInstance}\" xsi:schemaLocation=\"{schemaLocationNfse}\">");

                #region Prestador

                xmlConsulta.Append("<Prestador id=\"id1\">");
                xmlConsulta.Append($"<CpfCnpj><Cnpj>{_emitente.CNPJ}</Cnpj></CpfCnpj>");
                xmlConsulta.Append($"<InscricaoMunicipal>{_emitente.InscricaoMunicipal}</InscricaoMunicipal>");
                xmlConsulta.Append("</Prestador>");

                #endregion Prestador

                #region Protocolo

                xmlConsulta.Append($"<Protocolo>{numRecibo}</Protocolo>");
                xmlConsulta.Append("<Pagina>1</Pagina>");

                #endregion Protocolo

                xmlConsulta.Append("</ConsultarLoteRpsEnvio>");

                var assinar = new AssinadorXMLAbrasf(_certificado, xmlConsulta.ToString());
                string xmlConsultaAssinado = assinar.AssinarRpsPublica("Prestador", "ConsultarLoteRpsEnvio");

                return xmlConsultaAssinado;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private void ComunicarWebServicePublica(string xmlConsulta)
        {
            try
            {
                ServicePointManager.ServerCertificateValidationCallback += (sender, certificate, chain, errors) => errors == SslPolicyErrors.None;
                // The TLS protocol comes from UtilNFSe for this system type, and the proxy from
                // UtilNFSe.GetProxy instead of being assembled inline as in the cancellation.
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.NFSe_Publica);

                using (ServicesService wsPublica = new ServicesService())
                {
                    wsPublica.Url = _urlWebService;
                    wsPublica.Proxy = UtilNFSe.GetProxy(_configProxy);
                    wsPublica.ClientCertificates.Add(_certificado);

                    _xmlRetornoServico = wsPublica.ConsultarLoteRps(xmlConsulta);
                }
            }
            catch (Exception e)
            {
                string mensagem = TratarMensagensErro.TratarExcecoes(e);
                throw new ApplicationException(mensagem);
            }
        }

        private RetornoConsultaLoteNFSe ObterRetornoConsultaLote()
        {
            // The defaults mean no error, empty texts and an unprocessed lot; this method never
            // changes Situacao or NumeroLote afterwards.
            var retorno = new RetornoConsultaLoteNFSe { Erro = false, MensagemRetorno = string.Empty, NumeroLote = string.Empty, Situacao = RetornoConsultaLoteNFSe.SituacaoLote.NaoProcessado };
            try
            {
                // A null or empty service answer is treated as a failure.
                if (string.IsNullOrEmpty(_xmlRetornoServico)) throw new ApplicationException("Retorno da Prefeitura foi vazio!");

                var documentoRetorno = XDocument.Parse(_xmlRetornoServico);

                var rootElement = documentoRetorno.Root ?? throw new ApplicationException("Não encontrado elemento raiz do retorno");

                var mensagemRetorno = rootElement.Element(XName.Get("ListaMensagemRetorno", xmlns));
                var listaNfse = rootElement.Element(XName.Get("ListaNfse", xmlns));

                // The presence of ListaMensagemRetorno decides the outcome even when ListaNfse is
                // also present; otherwise ListaNfse is required, and if it is absent the resulting
                // exception is converted by the catch.
                if (mensagemRetorno != null)
                {
                    retorno.Erro = true;

                    var mensagens = mensagemRetorno.Elements(XName.Get("MensagemRetorno", xmlns));

                    foreach (var m in mensagens)
                    {
                        var codigo = m.Element(XName.Get("Codigo", xmlns))?.Value;
                        var mensagem = m.Element(XName.Get("Mensagem", xmlns))?.Value;
                        var correcao = m.Element(XName.Get("Correcao", xmlns))?.Value;

                        // Each message adds "Código: c - Mensagem: m - Correção: x " with a
                        // trailing space, so several messages read as one line.
                        retorno.MensagemRetorno += "Código: " + codigo + " - Mensagem: " + mensagem + " - Correção: " + correcao + " ";
                    }
                }
                else
                {
                    var notas = listaNfse.Elements(XName.Get("CompNfse", xmlns));

                    foreach (XElement n in notas)
                    {
                        // XmlNotas is created only when at least one CompNfse exists, so an empty
                        // ListaNfse leaves it at its initial value while the success message is
                        // still set.
                        if (retorno.XmlNotas == null) retorno.XmlNotas = new System.Collections.Generic.List<string>();
                        retorno.XmlNotas.Add(n.ToString(SaveOptions.DisableFormatting));
                    }

                    retorno.MensagemRetorno = "Nota(s) autorizada(s) com sucesso!";
                }

                return retorno;
            }
            catch (Exception e)
            {
                // Parse and structure failures go through TratarMensagensErro and are rethrown as
                // ApplicationException, which ConsultarLoteXML wraps once more.
                string mensagem = TratarMensagensErro.TratarExcecoes(e);
                throw new ApplicationException(mensagem);
            }
        }
    }
}
