/*
 * Queries the notes issued in a period. The caller's request body is wrapped in a ReqConsultaNotas
 * root with its namespace declarations, signed, and sent to the consultarNota operation of
 * LoteRpsService. The raw reply is kept in _xmlRetornoConsultaNFSe and then reduced to a
 * RetornoConsultaNotasPorPeriodo holding the first and last note numbers and the Notas XML.
 * Failures at any stage come back to the caller as an ApplicationException.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;

using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.Schema;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Tools;

namespace MelleVik.Aplicacao.NFSe.DSF
{
    public class ConsultaNotaPorPeriodoXmlDSF : IConsultaNotasPorPeriodoNFSeXML
    {
        private readonly int _tipoAmbiente;
        private readonly string _urlWebService;
        private readonly System.Security.Cryptography.X509Certificates.X509Certificate2 _certificateX509;
        private readonly ConfiguracaoProxy _configProxy;
        private readonly Emitente _emitente;

        private const string xmlns_ns1 = "http://localhost:8080/WsNFe2/lote";
        private const string xmlns_tipos = "http://localhost:8080/WsNFe2/tp";
        private const string xmlns_xsi = "http://www.w3.org/2001/XMLSchema-instance";
        private const string xsi_schemaLocation = "http://localhost:8080/WsNFe2/lote http://localhost:8080/WsNFe2/xsd/ReqConsultaNotas.xsd";

        /// <summary>
        /// Set by ConsultaNotaWebService and read afterwards by ObterRetornoConsultaNotaPorPeriodo,
        /// so the two must run in that order.
        /// </summary>
        private string _xmlRetornoConsultaNFSe;


        public ConsultaNotaPorPeriodoXmlDSF(Emitente emitente, int tipoAmbiente, string urlWebService, System.Security.Cryptography.X509Certificates.X509Certificate2 certificateX509, ConfiguracaoProxy configProxy)
        {
            _tipoAmbiente = tipoAmbiente;
            _urlWebService = urlWebService;
            _certificateX509 = certificateX509;
            _configProxy = configProxy;
            _emitente = emitente;
        }


        public RetornoConsultaNotasPorPeriodo ConsultarNotasPorPeriodoNFSe(string xmlConsulta)
        {
            try
            {
                ConsultaNotaWebService(xmlConsulta);
                return ObterRetornoConsultaNotaPorPeriodo();
            }
            catch (Exception ex)
            {
                // Errors already wrapped by TratarMensagensErro in the helper methods are wrapped
                // again here, with the stack trace text appended to the message.
                throw new ApplicationException(
                    $"Ocorreram problemas ao consultar notas por período: {ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }
        private void ConsultaNotaWebService(string xmlConsulta)
        {
            // The wrapper is added before signing, so the signer receives the complete document
            // with its root and declaration.
            xmlConsulta = InserirCabecalho(xmlConsulta);

            string _xmlConsultaAssinado = AssinarXmlConsulta(xmlConsulta);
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
                    _xmlRetornoConsultaNFSe = ws.consultarNota(_xmlConsultaAssinado);
                }
            }
            catch (Exception ex)
            {
                var mensagemErro = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException($"{mensagemErro}");
            }
        }
        private string InserirCabecalho(string xmlConsulta)
        {
            var mensagemXml = new StringBuilder();
            // The caller's XML is pasted in as text after this declaration, so it must not carry
            // its own XML declaration, which XML allows only at the very start of a document.
            mensagemXml.AppendLine($"<?xml version=\"1.0\" encoding=\"UTF-8\" ?>");
            mensagemXml.AppendLine($"<ns1:ReqConsultaNotas xmlns:ns1=\"{xmlns_ns1}\" xmlns:tipos=\"{xmlns_tipos}\" xmlns:xsi=\"{xmlns_xsi}\" xsi:schemaLocation=\"{xsi_schemaLocation}\">");
            mensagemXml.AppendLine(xmlConsulta);
            mensagemXml.AppendLine("</ns1:ReqConsultaNotas>");

            return mensagemXml.ToString();
        }

        private string AssinarXmlConsulta(string xmlConsulta)
        {
            var assinador = new AssinadorXMLDSF(_certificateX509, xmlConsulta);
            // "Cabecalho" and an empty string go to the signer as they stand; the query by number
            // passes "Lote".
            return assinador.AssinarMensagemXml("Cabecalho","");
        }

        /// <summary>
        /// Erro starts true with both note numbers at 0, and only the success path below changes
        /// them.
        /// </summary>
        private RetornoConsultaNotasPorPeriodo ObterRetornoConsultaNotaPorPeriodo()
        {
            var retorno = new RetornoConsultaNotasPorPeriodo();
            retorno.MensagemRetorno = string.Empty;
            retorno.Erro = true;
            retorno.PrimeiraNota = 0;
            retorno.UltimaNota = 0;

            try
            {
                var xmlResponse = XDocument.Parse(_xmlRetornoConsultaNFSe);
                var nodeRoot = xmlResponse.Root;
                if (nodeRoot == null)
                {
                    retorno.MensagemRetorno = "XML de retorno inválido ou inconsistente";
                    return retorno;
                }

                // Erros and Notas are looked up without a namespace; when Erros is present, Notas
                // is ignored.
                var nodeErro = nodeRoot.Element(XName.Get("Erros"));
                var nodeNotas = nodeRoot.Element(XName.Get("Notas"));

                if (nodeErro != null)
                {
                    // Only the first Erro is read, and its Codigo and Descricao are joined with a
                    // hyphen, e.g. "12-Y".
                    var erro = nodeErro.Element(XName.Get("Erro"));
                    if (erro != null)
                    {
                        var nodeCodigo = erro.Element(XName.Get("Codigo"));
                        var nodeDescricao = erro.Element(XName.Get("Descricao"));
                        retorno.MensagemRetorno = $"{nodeCodigo.Value}-{nodeDescricao.Value}";
                    }
                }
                else
                {
                    // The Nota check compares local names only; an empty Notas element, or none at
                    // all, returns early with Erro still true.
                    if (nodeNotas == null || !nodeNotas.Elements().Any(e => e.Name.LocalName == "Nota"))
                    {
                        retorno.MensagemRetorno =
                            $"Nenhma nota encontrada para o CNPJ {_emitente.CNPJ.FormatarCNPJ()} e Inscrição Municipal {_emitente.InscricaoMunicipal} no período solicitado";
                        return retorno;
                    }

                    var ds = new DataSet();
                    // ReadXml infers a table for each repeated element, so each Nota becomes a row
                    // of the "Nota" table.
                    ds.ReadXml(new StringReader(nodeNotas.ToString()), XmlReadMode.Auto);

                    // The first and last numbers come from the first column of the first and last
                    // rows in document order, not from a minimum or maximum. For example, rows
                    // 101, 105, 103 give PrimeiraNota 101 and UltimaNota 103. A value that is not
                    // an integer makes Convert.ToInt32 throw.
                    var count = ds.Tables["Nota"].Rows.Count - 1;
                    retorno.PrimeiraNota = Convert.ToInt32(ds.Tables["Nota"].Rows[0][0].ToString());
                    retorno.UltimaNota = Convert.ToInt32(ds.Tables["Nota"].Rows[count][0].ToString());
                    // XmlNotas holds the Notas element with the default indented formatting.
                    retorno.XmlNotas = nodeNotas.ToString();
                    retorno.MensagemRetorno = "Consulta Realizada com sucesso!";
                    retorno.Erro = false;
                }

                return retorno;
            }
            catch (Exception ex)
            {
                // Parse and conversion failures in this method are rewrapped here and then once
                // more by ConsultarNotasPorPeriodoNFSe.
                var mensagemErro = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException($"{mensagemErro}");
            }
        }

    }
}
