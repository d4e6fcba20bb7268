/*
 * Queries São Paulo NFS-e notes by RPS key or by note number and turns the web-service reply into
 * a RetornoConsultaNFSe. A public query first stores its key in instance fields, and
 * GerarXmlConsulta builds the PedidoConsultaNFe request from them and the issuer data. The request
 * is then signed with the certificate and sent through a SOAP client set up with proxy and client
 * certificate. The raw reply, kept in _xmlRetornoConsulta, is parsed by ObterRetornoConsulta or
 * ObterRetornoConsultaV2. Because these steps pass data through fields, calls on one instance must
 * not overlap.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.Schema;
using MelleVik.Aplicacao.NFSe.WebServiceSaoPaulo;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Aplicacao.NFSe.NFSeSaoPaulo
{
    public class ConsultaNFSeRpsSaoPaulo : IConsultaNotaRpsNFSe, IConsultaNotaPorNumeroNFSe, IConsultaNotaPorNumeroNFSeXML
    {
        private readonly string _urlWebService;
        private readonly X509Certificate2 _certificateX509;
        /// <summary>
        /// Query keys set by the public methods just before GerarXmlConsulta reads them; each keeps
        /// its last value between calls.
        /// </summary>
        private int _numeroRps;
        private string _serie;
        private int _numeroNota;
        /// <summary>
        /// Raw reply written by ComunicarWebService or ComunicarWebServiceV2 and parsed right
        /// after; it holds the previous reply until the next send overwrites it.
        /// </summary>
        private string _xmlRetornoConsulta;
        private readonly int _tipoAmbiente;
        private readonly Emitente _emitente;
        private readonly ConfiguracaoProxy _configProxy;

        /// <summary>
        /// Chooses which key block GerarXmlConsulta writes inside Detalhe.
        /// </summary>
        private enum TipoConsulta
        {
            Rps = 1,
            Nota = 2
        }

        public ConsultaNFSeRpsSaoPaulo(Emitente emitente, int tipoAmbiente, string urlWebService, X509Certificate2 certificateX509, ConfiguracaoProxy configProxy)
        {
            _emitente = emitente;
            _tipoAmbiente = tipoAmbiente;
            _urlWebService = urlWebService;
            _certificateX509 = certificateX509;
            _configProxy = configProxy;
        }

        /// <summary>
        /// Consulta uma NF-e pelo Rps na base do Municipio de São Paulo
        /// </summary>
        public RetornoConsultaNFSe ConsultarNFseRps(int numeroRps, string serie)
        {
            // Errors from building, signing, sending or parsing are rewrapped as
            // ApplicationException holding the message, a newline and the stack trace.
            try
            {
                _numeroRps = numeroRps;
                _serie = serie;

                string xml = GerarXmlConsulta(TipoConsulta.Rps);

                //Assinar Xml da consulta
                AssinadorXMLNFSeSaoPaulo axml = new AssinadorXMLNFSeSaoPaulo(_certificateX509, xml);

                // The signer receives the complete request and the name Detalhe, which is the
                // element GerarXmlConsulta puts the query key in.
                string xmlAssinado = axml.AssinarMensagemXml("Detalhe", "");

                // Send and parse go in pairs: only an issuer on schema V202 uses the V2 client,
                // and its parser reports failures in the result instead of throwing.
                if (_emitente.VersaoNfse == VersaoSchemaNfse.V202)
                {
                    ComunicarWebServiceV2(xmlAssinado);
                    return ObterRetornoConsultaV2();
                }
                else
                {
                    ComunicarWebService(xmlAssinado);
                    return ObterRetornoConsulta();
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Ocorreram problemas ao consultar Nota e/ou RPS. " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Consulta uma NF-e pelo numero da nota na base do Municipio de São Paulo
        /// </summary>
        public RetornoConsultaNFSe ConsultarNFsePorNumero(int numeroNota)
        {
            try
            {
                _numeroNota = numeroNota;

                string xml = GerarXmlConsulta(TipoConsulta.Nota);

                //Assinar Xml da consulta
                AssinadorXMLNFSeSaoPaulo axml = new AssinadorXMLNFSeSaoPaulo(_certificateX509, xml);

                string xmlAssinado = axml.AssinarMensagemXml("Detalhe", "");

                // Number queries use the first client and parser whatever the value of VersaoNfse.
                ComunicarWebService(xmlAssinado);

                return ObterRetornoConsulta();
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Ocorreram problemas ao consultar Nota e/ou RPS. " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The raw-XML RPS query has no path of its own: both raw-XML queries send the caller-built
        /// request as given, with no signing here.
        /// </summary>
        public RetornoConsultaNFSe ConsultarNFseRpsXml(string xmlConsulta) => ConsultarNFsePorNumeroXML(xmlConsulta);

        public RetornoConsultaNFSe ConsultarNFsePorNumeroXML(string xmlConsulta)
        {
            try
            {
                ComunicarWebService(xmlConsulta);

                return ObterRetornoConsulta();
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Ocorreram problemas ao consultar Nota e/ou RPS. " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sets up a disposable SOAP client for one call and stores its string reply;
        /// ComunicarWebServiceV2 repeats the same steps with the other client type.
        /// </summary>
        private void ComunicarWebService(string xml)
        {
            try
            {
                using (LoteNFe lote = new LoteNFe())
                {
                    lote.Url = _urlWebService;

                    if (_configProxy != null && _configProxy.UsaProxy)
                    {
                        NetworkCredential credenciais = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                        // With UsaPorta the proxy gets the explicit port; otherwise only the
                        // address is used, and the true argument tells WebProxy to bypass the
                        // proxy for local addresses.
                        IWebProxy proxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);

                        if (_configProxy.RequerAutenticacao)
                        {
                            // Credentials are attached only when authentication is required and
                            // the user name has a non-blank character; a name of spaces leaves the
                            // proxy without credentials.
                            if ((!String.IsNullOrEmpty(_configProxy.Usuario)) && (_configProxy.Usuario.Trim().Length > 0))
                                proxy.Credentials = credenciais;
                        }

                        lote.Proxy = proxy;
                    }

                    // The certificate used for signing is also presented as the client certificate
                    // on the connection.
                    lote.ClientCertificates.Add(_certificateX509);

                    // The version argument is derived from VersaoNfse, the same way as the Versao
                    // attribute GerarXmlConsulta writes in the request's Cabecalho.
                    _xmlRetornoConsulta = lote.ConsultaNFe(CabecalhoNFSeSaoPaulo.VersaoSchema(_emitente.VersaoNfse), xml);
                }
            }
            catch (Exception ex)
            {
                // Transport errors become a readable message here; the public method then wraps
                // that message once more.
                string msg = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(msg);
            }
        }

        private void ComunicarWebServiceV2(string xml)
        {
            try
            {
                using (WSSaoPauloRTCSync.LoteNFe lote = new WSSaoPauloRTCSync.LoteNFe())
                {
                    lote.Url = _urlWebService;

                    if (_configProxy != null && _configProxy.UsaProxy)
                    {
                        NetworkCredential credenciais = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                        IWebProxy proxy = _configProxy.UsaPorta ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new WebProxy(_configProxy.Endereco.Trim(), true);

                        if (_configProxy.RequerAutenticacao)
                        {
                            if ((!String.IsNullOrEmpty(_configProxy.Usuario)) && (_configProxy.Usuario.Trim().Length > 0))
                                proxy.Credentials = credenciais;
                        }

                        lote.Proxy = proxy;
                    }

                    lote.ClientCertificates.Add(_certificateX509);

                    _xmlRetornoConsulta = lote.ConsultaNFe(CabecalhoNFSeSaoPaulo.VersaoSchema(_emitente.VersaoNfse), xml);
                }
            }
            catch (Exception ex)
            {
                string msg = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(msg);
            }
        }

        /// <summary>
        /// Lookups use unqualified names, so only root children without a namespace are found.
        /// Element returns the first match, so at most one NFe, Alerta and Erro are read. A null
        /// root yields a result with default values.
        /// </summary>
        private RetornoConsultaNFSe ObterRetornoConsulta()
        {
            RetornoConsultaNFSe retornoConsultaNfse = new RetornoConsultaNFSe();
            XDocument xml = XDocument.Parse(_xmlRetornoConsulta);


            XElement root = xml.Root;
            bool sucesso = false;
            StringBuilder msgRetorno = new StringBuilder();

            if (root != null)
            {
                XElement cabecalho = root.Element(XName.Get("Cabecalho"));
                XElement errosAlertas = root.Element(XName.Get("Alerta"));
                XElement erros = root.Element(XName.Get("Erro"));
                XElement nota = root.Element(XName.Get("NFe"));

                if (cabecalho != null)
                {
                    // Sucesso text other than true or false (case ignored) fails TryParse and
                    // leaves sucesso false, so Erro becomes true. A Cabecalho without Sucesso
                    // throws NullReferenceException, which the public method wraps.
                    bool.TryParse(cabecalho.Element(XName.Get("Sucesso")).Value, out sucesso);
                    retornoConsultaNfse.Erro = !sucesso;
                }

                if (nota != null)
                {
                    retornoConsultaNfse.XmlNotas = nota.ToString();
                    msgRetorno.AppendLine("Consulta realizada com sucesso!");
                }

                // An alert or an error forces Erro to true even when Sucesso was true. Example:
                // Sucesso true, an NFe and an Alerta with Codigo 7 give Erro true and two lines,
                // the success line and then "Alerta: 7 - " with the description.
                if (errosAlertas != null)
                {
                    int codigoAlerta;
                    // A non-numeric Codigo leaves codigoAlerta at 0, and that 0 is what the
                    // message shows.
                    int.TryParse(errosAlertas.Element(XName.Get("Codigo")).Value, out codigoAlerta);
                    string descricao = errosAlertas.Element(XName.Get("Descricao")).Value;

                    msgRetorno.AppendLine(string.Format("Alerta: {0} - {1}", codigoAlerta, descricao));
                    retornoConsultaNfse.Erro = true;
                }

                if (erros != null)
                {
                    int codigoErro;
                    int.TryParse(erros.Element(XName.Get("Codigo")).Value, out codigoErro);
                    string descricao = erros.Element(XName.Get("Descricao")).Value;

                    msgRetorno.AppendLine(string.Format("Erro: {0} - {1}", codigoErro, descricao));
                    retornoConsultaNfse.Erro = true;
                }

                retornoConsultaNfse.MensagemRetorno = msgRetorno.ToString();
            }
            return retornoConsultaNfse;
        }

        /// <summary>
        /// Unlike ObterRetornoConsulta, failures while parsing are caught and reported in the
        /// result with Erro true, and the result starts with empty strings rather than nulls.
        /// </summary>
        private RetornoConsultaNFSe ObterRetornoConsultaV2()
        {
            RetornoConsultaNFSe retornoConsultaNfse = new RetornoConsultaNFSe
            {
                Erro = false,
                MensagemRetorno = string.Empty,
                NotaCancelada = false,
                XmlNotas = string.Empty,
            };

            try
            {
                XDocument xml = XDocument.Parse(_xmlRetornoConsulta);


                XElement root = xml.Root;
                XElement cabecalho = root.Element(XName.Get("Cabecalho"));
                XElement errosAlertas = root.Element(XName.Get("Alerta"));
                XElement erros = root.Element(XName.Get("Erro"));
                XElement nota = root.Element(XName.Get("NFe"));


                // A returned note takes precedence: when NFe is present, no Erro or Alerta element
                // is read and Erro stays false.
                if (nota != null)
                {
                    retornoConsultaNfse.MensagemRetorno = "Nota Fiscal autorizada";
                    retornoConsultaNfse.XmlNotas = nota.ToString();

                    var statusNFe = nota.Element(XName.Get("StatusNFe"))?.Value;
                    // NotaCancelada is true only when StatusNFe is C, in either case.
                    retornoConsultaNfse.NotaCancelada = statusNFe.Equals("C", StringComparison.OrdinalIgnoreCase);
                }
                else
                {

                    if (erros != null)
                    {
                        retornoConsultaNfse.MensagemRetorno = ObterMensagemRetorno(erros);
                        retornoConsultaNfse.Erro = true;
                    }
                    // When both are present, the alert text is appended directly after the error
                    // text.
                    if (errosAlertas != null)
                    {
                        retornoConsultaNfse.Erro = true;
                        if(!string.IsNullOrEmpty(retornoConsultaNfse.MensagemRetorno))
                            retornoConsultaNfse.MensagemRetorno += ObterMensagemRetorno(errosAlertas);
                        else
                            retornoConsultaNfse.MensagemRetorno = ObterMensagemRetorno(errosAlertas);
                    }
                }
            }
            catch (Exception ex)
            {
                retornoConsultaNfse.MensagemRetorno = TratarMensagensErro.TratarExcecoes(ex);
                retornoConsultaNfse.Erro = true;
            }
            return retornoConsultaNfse;
        }

        /// <summary>
        /// Builds the request as text: a PedidoConsultaNFe in the São Paulo namespace, whose
        /// Cabecalho carries the schema version and the issuer CNPJ and whose Detalhe holds one key
        /// block. Example for an RPS query with serie A and number 42: a ChaveRPS with
        /// InscricaoPrestador, SerieRPS A and NumeroRPS 42.
        /// </summary>
        private string GerarXmlConsulta(TipoConsulta tipoConsulta)
        {
            StringBuilder xmlConsultaRps = new StringBuilder();

            xmlConsultaRps.Append(@"<?xml version=""1.0"" encoding=""UTF-8""?>");
            xmlConsultaRps.Append(@"<p1:PedidoConsultaNFe xmlns:p1=""http://www.prefeitura.sp.gov.br/nfe"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"">");
            xmlConsultaRps.Append(string.Format(@"<Cabecalho Versao=""{0}"">",CabecalhoNFSeSaoPaulo.VersaoSchema(_emitente.VersaoNfse)));
            xmlConsultaRps.Append(@"<CPFCNPJRemetente><CNPJ>" + _emitente.CNPJ + @"</CNPJ></CPFCNPJRemetente>");
            xmlConsultaRps.Append(@"</Cabecalho>");

            xmlConsultaRps.Append(@"<Detalhe>");

            // Any value other than Nota falls through to the RPS block.
            if (tipoConsulta == TipoConsulta.Nota)
            {
                xmlConsultaRps.Append(@"<ChaveNFe>");
                xmlConsultaRps.Append(@"<InscricaoPrestador>" + _emitente.InscricaoMunicipal + @"</InscricaoPrestador>");
                xmlConsultaRps.Append(string.Format(@"<NumeroNFe>{0}</NumeroNFe>", _numeroNota));
                xmlConsultaRps.Append(@"</ChaveNFe>");
            }
            else
            {
                xmlConsultaRps.Append(@"<ChaveRPS>");
                xmlConsultaRps.Append(@"<InscricaoPrestador>" + _emitente.InscricaoMunicipal + @"</InscricaoPrestador>");
                xmlConsultaRps.Append(@"<SerieRPS>" + _serie + @"</SerieRPS>");
                xmlConsultaRps.Append(string.Format(@"<NumeroRPS>{0}</NumeroRPS>", _numeroRps));
                xmlConsultaRps.Append(@"</ChaveRPS>");
            }
            xmlConsultaRps.Append(@"</Detalhe>");
            xmlConsultaRps.Append("</p1:PedidoConsultaNFe>");

            return xmlConsultaRps.ToString();
        }

        /// <summary>
        /// Pairs Codigo and Descricao children by local name, so their namespace and their order
        /// within a pair don't matter. Once both are non-empty they form a message and are reset
        /// for the next pair. Example: Codigo 10 and Descricao X give "Código: 10 - Mensagem: X".
        /// The result is an empty string when no complete pair is found.
        /// </summary>
        private string ObterMensagemRetorno(XElement elMensagens)
        {
            string msg = string.Empty;
            string codigo = string.Empty;
            string descricao = string.Empty;

            foreach (var xElement in elMensagens.Elements())
            {
                switch (xElement.Name.LocalName)
                {
                    case "Codigo":
                        codigo = xElement?.Value;
                        break;
                    case "Descricao":
                        descricao = xElement?.Value;
                        break;
                    default:
                        break;
                }

                if (!string.IsNullOrEmpty(codigo) && !string.IsNullOrEmpty(descricao))
                {
                    if (string.IsNullOrEmpty(msg))
                        msg = "Código: " + codigo + " - Mensagem: " + descricao;
                    else
                        msg = " - Código: " + codigo + " - Mensagem: " + descricao;

                    codigo = string.Empty;
                    descricao = string.Empty;
                }
            }
            return msg;
        }
    }
}
