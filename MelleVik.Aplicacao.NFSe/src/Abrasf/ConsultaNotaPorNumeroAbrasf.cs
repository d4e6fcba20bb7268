/*
 * Queries a service invoice by its number for issuers of the ISSNET system type and turns the
 * reply into a RetornoConsultaNFSe. ConsultarNFsePorNumero builds the request from the issuer's
 * CNPJ and municipal registration. ConsultaPorNumeroWebService sends it through the generated
 * homologation or production SOAP client, with an optional proxy and the client certificate, and
 * ObterRetornoConsultaIssNet reads either an error list or the returned invoice. Element lookups
 * try several namespaces in turn. Any failure while sending or parsing reaches the caller as an
 * ApplicationException.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Linq;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using System.Text;

namespace MelleVik.Aplicacao.NFSe.Abrasf
{
    public class ConsultaNotaPorNumeroAbrasf : IConsultaNotaPorNumeroNFSe, IConsultaNotaPorNumeroNFSeXML
    {
        private readonly string _urlWebService;
        private readonly X509Certificate2 _certificateX509;
        /// <summary>
        /// Raw XML of the most recent reply; it is reset before each call and then passed to the
        /// parser, so it reflects only the last query made on this instance.
        /// </summary>
        private string _xmlRetornoConsulta;
        private readonly int _tipoAmbiente;

        private readonly Emitente _emitente;
        private readonly ConfiguracaoProxy _configProxy;

        /// <summary>
        /// Only stores its arguments, with no validation, so a null emitente or certificate shows
        /// up later when a query runs.
        /// </summary>
        public ConsultaNotaPorNumeroAbrasf(Emitente emitente, int tipoAmbiente, string urlWebService, X509Certificate2 certificateX509, ConfiguracaoProxy configProxy)
        {
            _emitente = emitente;
            _tipoAmbiente = tipoAmbiente;
            _urlWebService = urlWebService;
            _certificateX509 = certificateX509;
            _configProxy = configProxy;
        }

        /// <summary>
        /// Consulta o número da NFSe, preenchendo os dados do XML já com a estrutura necessária para consultar.
        /// </summary>
        /// <param name="numeroNota">Número da NFse para consulta.</param>
        /// <returns>Retorno da consulta de NFse.</returns>
        public RetornoConsultaNFSe ConsultarNFsePorNumero(Int32 numeroNota)
        {
            // Only the ISSNET system type has a request builder and parser here; any other type
            // throws NotImplementedException before any network work.
            if (_emitente.TipoSistema == EnumTipoSistema.ISSNET)
            {
                string xmlConsulta = MontarXmlConsultaPorNumeroIssNet(numeroNota);
                return ConsultaPorNumeroWebService(xmlConsulta);
            }
            else
                throw new NotImplementedException(string.Format("ConsultarNFsePorNumero não implementado para o {0}", _emitente.TipoSistema));
        }

        /// <summary>
        /// Consulta os dados da NFSe, com base no XML da consulta, já configurado como as propriedades
        /// necessárias para retornar os dados da NFSe consultada.
        /// </summary>
        /// <param name="xmlConsulta">XML estruturado com as tags necessárias para consultar.</param>
        /// <returns>Retorno da consulta de NFSe.</returns>
        public RetornoConsultaNFSe ConsultarNFsePorNumeroXML(string xmlConsulta)
        {
            var retorno = new RetornoConsultaNFSe();
            return retorno;
        }

        #region Métodos auxiliares para consulta da nota fiscal serviço eletrônica

        private RetornoConsultaNFSe ConsultaPorNumeroWebService(string xmlConsulta)
        {
            // The try also covers the ServicePointManager.SecurityProtocol assignment below, which
            // is process-wide and affects every later HTTP connection in the application domain,
            // not only this query.
            try
            {
                //Define o protocolo de segurança para consumir o webservice
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.ISSNET);

                _xmlRetornoConsulta = string.Empty;

                // Any value other than homologation selects the production client; both branches
                // set up their generated client the same way, so a change to one belongs in the
                // other too.
                if (_tipoAmbiente == (int)TipoAmbiente.Homologacao) //Homologação
                {
                    using (var consulta = new WebServiceIssNet.homologacao.Servicos())
                    {
                        consulta.Url = _urlWebService;

                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var usr = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            // With UsaPorta the trimmed address is combined with PortaProxy;
                            // otherwise the address string is used as given, and the true argument
                            // bypasses the proxy for local addresses.
                            var proxyServer = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);

                            // Credentials are attached only when authentication is required and
                            // Usuario has non-whitespace text; a username of only spaces leaves
                            // the proxy without credentials even when RequerAutenticacao is set.
                            if (_configProxy.RequerAutenticacao)
                            {
                                if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                { proxyServer.Credentials = usr; }
                            }

                            consulta.Proxy = proxyServer;
                        }

                        consulta.ClientCertificates.Add(_certificateX509);
                        // The generated operation takes the request XML as a string and returns
                        // the reply XML as a string.
                        _xmlRetornoConsulta = consulta.ConsultarNfse(xmlConsulta);
                    }
                }
                else //Produção
                {
                    using (var consulta = new WebServiceIssNet.Producao.Servicos())
                    {
                        consulta.Url = _urlWebService;

                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var usr = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            var proxyServer = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                            {
                                if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                { proxyServer.Credentials = usr; }
                            }

                            consulta.Proxy = proxyServer;
                        }

                        consulta.ClientCertificates.Add(_certificateX509);
                        _xmlRetornoConsulta = consulta.ConsultarNfse(xmlConsulta);
                    }
                }
                // Parsing happens inside the try, so malformed or unexpected replies go through
                // the same exception path as network failures.
                return ObterRetornoConsultaIssNet(_xmlRetornoConsulta);
            }
            catch (Exception ex)
            {
                // The exception is turned into a message by TratarExcecoes and rethrown as an
                // ApplicationException that carries only that text.
                var mensagemRetorno = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagemRetorno);
            }
        }

        /// <summary>
        /// Reads the reply in one of two shapes. A ListaMensagemRetorno, looked up only in the
        /// response namespace, sets Erro and joins all its messages. Otherwise the first CompNfse
        /// in ListaNfse is returned as compact XML, and the note counts as cancelled when it holds
        /// an NfseCancelamento element. The parameter shadows the field of the same name.
        /// </summary>
        private RetornoConsultaNFSe ObterRetornoConsultaIssNet(string _xmlRetornoConsulta)
        {
            var retorno = new RetornoConsultaNFSe();

            var namespaceAbrasf = "http://www.issnetonline.com.br/webserviceabrasf/vsd/servico_consultar_nfse_resposta.xsd";
            var namespaceTiposAbrasf = "http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd";
            var namespaceAbrasfRPS = "http://www.issnetonline.com.br/webserviceabrasf/vsd/servico_consultar_nfse_rps_resposta.xsd";

            var doc = XDocument.Parse(_xmlRetornoConsulta);

            //Obter os elementos do XML retornado na consulta da NFSe
            XElement consultaNFSe = doc.Root;
            if (consultaNFSe != null)
            {
                if (consultaNFSe.Element(XName.Get("ListaMensagemRetorno", namespaceAbrasf)) != null)
                {
                    //O retorno será um XML de erro, do tipo ListaMensagemRetorno
                    XElement listaMensagemRetorno = consultaNFSe.Element(XName.Get("ListaMensagemRetorno", namespaceAbrasf));
                    var mensagemRetornos = listaMensagemRetorno.Elements(XName.Get("MensagemRetorno", namespaceAbrasf));
                    if (mensagemRetornos != null)
                    {
                        string Codigo = string.Empty;
                        string Mensagem = string.Empty;
                        string CorrecaoMsg = string.Empty;

                        //Iterar na lista de mensagens de erro retornladas do webservice
                        foreach (var mensagemRetorno in mensagemRetornos)
                        {
                            // Each field is looked up in the complex-types namespace first, then
                            // the response namespace, then with no namespace; if none of the three
                            // matches, the value stays null and is concatenated as empty text.
                            Codigo = mensagemRetorno.Element(XName.Get("Codigo", namespaceTiposAbrasf))?.Value;
                            if (string.IsNullOrEmpty(Codigo))
                            {
                                Codigo = mensagemRetorno.Element(XName.Get("Codigo", namespaceAbrasf))?.Value;
                                if (string.IsNullOrEmpty(Codigo))
                                    Codigo = mensagemRetorno.Element(XName.Get("Codigo"))?.Value;
                            }

                            //Contornar últimos problemas da ISSNET que persiste XML namespace diferente em algumas prefeituras
                            Mensagem = mensagemRetorno.Element(XName.Get("Mensagem", namespaceTiposAbrasf))?.Value;
                            if (string.IsNullOrEmpty(Mensagem))
                            {
                                Mensagem = mensagemRetorno.Element(XName.Get("Mensagem", namespaceAbrasf))?.Value;
                                if (string.IsNullOrEmpty(Mensagem))
                                    Mensagem = mensagemRetorno.Element(XName.Get("Mensagem"))?.Value;
                            }

                            CorrecaoMsg = mensagemRetorno.Element(XName.Get("Correcao", namespaceTiposAbrasf))?.Value;
                            if (string.IsNullOrEmpty(CorrecaoMsg))
                            {
                                CorrecaoMsg = mensagemRetorno.Element(XName.Get("Correcao", namespaceAbrasf))?.Value;
                                if (string.IsNullOrEmpty(CorrecaoMsg))
                                    CorrecaoMsg = mensagemRetorno.Element(XName.Get("Correcao"))?.Value;
                            }

                            // Messages accumulate with a trailing space, so entries with codes A
                            // and B give one string of the form "Código: A - Mensagem: … -
                            // Correção: … Código: B - …".
                            retorno.MensagemRetorno += "Código: " + Codigo + " - Mensagem: " + Mensagem + " - Correção: " + CorrecaoMsg + " ";
                        }
                        // Erro is set as soon as ListaMensagemRetorno exists, even when it has no
                        // MensagemRetorno children, in which case MensagemRetorno stays unchanged.
                        retorno.Erro = true;
                    }
                }
                else
                {
                    // ListaNfse and CompNfse are looked up in the same three-namespace order as
                    // the message fields; Element returns only the first match, so when several
                    // CompNfse are present only the first is reported.
                    XElement listaNfse = consultaNFSe.Element(XName.Get("ListaNfse", namespaceTiposAbrasf));
                    if(listaNfse == null)
                    {
                        listaNfse = consultaNFSe.Element(XName.Get("ListaNfse", namespaceAbrasf));
                        if(listaNfse == null)
                            listaNfse = consultaNFSe.Element(XName.Get("ListaNfse"));
                    }

                    XElement compNfse = listaNfse.Element(XName.Get("CompNfse", namespaceTiposAbrasf));
                    if(compNfse == null)
                    {
                        compNfse = listaNfse.Element(XName.Get("CompNfse", namespaceAbrasf));
                        if (compNfse == null)
                            compNfse = listaNfse.Element(XName.Get("CompNfse"));
                    }

                    // The cancellation element is looked up in the complex-types, RPS-response and
                    // response namespaces, but not without a namespace.
                    XElement notaCancelada = compNfse.Element(XName.Get("NfseCancelamento", namespaceTiposAbrasf));
                    if(notaCancelada == null) 
                    {
                        notaCancelada = compNfse.Element(XName.Get("NfseCancelamento", namespaceAbrasfRPS));
                        if(notaCancelada == null)
                            notaCancelada = compNfse.Element(XName.Get("NfseCancelamento", namespaceAbrasf));
                    }

                    //O retorno será de uma NFSe, Abrasf, com o XML da nota consultada
                    retorno.XmlNotas = compNfse.ToString(SaveOptions.DisableFormatting);
                    retorno.Erro = false;
                    // The status text depends only on whether the cancellation element exists; its
                    // content is not read.
                    if (notaCancelada != null)
                    {
                        retorno.MensagemRetorno = "Nota Fiscal Cancelada";
                        retorno.NotaCancelada = true;
                    }                        
                    else
                        retorno.MensagemRetorno = "Nota Fiscal Autorizada";
                }
            }

            return retorno;
        }

        /// <summary>
        /// Builds ConsultarNfseEnvio with the request namespace as default and the tc prefix for
        /// complex types; for example, numeroNota 1520 gives NumeroNfse 1520 after the Prestador
        /// block.
        /// </summary>
        private string MontarXmlConsultaPorNumeroIssNet(Int32 numeroNota)
        {
            var namespaceAbrasfEnvioConsultaGenerico = "http://www.issnetonline.com.br/webserviceabrasf/vsd/servico_consultar_nfse_envio.xsd";
            var namespaceNotaAbrasf = "http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd";

            var xml = new StringBuilder();
            xml.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            xml.AppendLine("<ConsultarNfseEnvio xmlns=\"" + namespaceAbrasfEnvioConsultaGenerico + "\" xmlns:tc=\"" + namespaceNotaAbrasf + "\">");

            xml.AppendLine("<Prestador>");
            xml.AppendLine("<tc:CpfCnpj>");
            // CNPJ and InscricaoMunicipal are trimmed and inserted without XML escaping, and a
            // null value throws on Trim.
            xml.AppendLine("<tc:Cnpj>" + _emitente.CNPJ.Trim() + "</tc:Cnpj>");
            xml.AppendLine("</tc:CpfCnpj>");
            xml.AppendLine("<tc:InscricaoMunicipal>" + _emitente.InscricaoMunicipal.Trim() + "</tc:InscricaoMunicipal>");
            xml.AppendLine("</Prestador>");

            xml.AppendLine($"<NumeroNfse>{numeroNota}</NumeroNfse>");

            xml.AppendLine("</ConsultarNfseEnvio>");

            // load the XML to be saved
            string xmlGerado = string.Empty;
            // Re-parsing confirms the built text is well-formed, then re-serialises it indented
            // with a UTF-8 declaration.
            XDocument docXml = XDocument.Parse(xml.ToString());
            using (var ms = new MemoryStream())
            using (var writer = XmlWriter.Create(ms, new XmlWriterSettings { Encoding = Encoding.UTF8, ConformanceLevel = ConformanceLevel.Document, Indent = true }))
            {
                docXml.Save(writer);
                // Flush moves buffered output into the MemoryStream, and the seek rewinds it from
                // the end where writing left it; without both, the reader returns an empty string.
                // The reader also detects and drops the UTF-8 byte order mark the writer emits.
                writer.Flush();
                StreamReader reader = new StreamReader(ms);
                ms.Seek(0, SeekOrigin.Begin);
                xmlGerado = reader.ReadToEnd();
            }
            return (xmlGerado);

        }
        #endregion
    }
}
