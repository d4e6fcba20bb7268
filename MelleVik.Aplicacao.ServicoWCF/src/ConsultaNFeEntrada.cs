/*
 * ObterDadosXml reads the access key from the request XML into _chaveAcesso.
 * RealizarConsultaNFeEntrada uses that key only to look up the web service when none is set yet.
 * The query itself and the result use notaFiscal.ChaveAcesso. ConsultaProtocolo does the
 * communication with the converted certificate. Failures inside the main try come back as an error
 * result rather than an exception.
 */
using System;
using System.Xml.Linq;
using MelleVik.Aplicacao.Sefaz;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Aplicacao.ServicoWCF
{
    public partial class ConsultaNFeEntrada
    {
        /// <summary>
        /// Lê a chave de acesso do XML de consulta (consSitNFe). O Web Service é obtido depois, pois depende do emitente
        /// </summary>
        private void ObterDadosXml(string xml)
        {
            // Element looks only at the root's direct children in the NF-e namespace. A chNFe
            // nested deeper, or one without that namespace, is not found.
            XElement chave = XDocument.Parse(xml).Root.Element("{http://www.portalfiscal.inf.br/nfe}chNFe");

            // A missing or empty key stops the request here with a ServicoException, before any
            // web service lookup.
            if (chave == null || string.IsNullOrEmpty(chave.Value))
                throw new ServicoException("Nao foi possível encontrar a chave de acesso no xml enviado");

            _chaveAcesso = chave.Value;
        }

        private string GerarXmlConsultaNFE()
        {
            GeradorXml geradorXml = new GeradorXml(emitente, (int)tipoAmbiente, notaFiscal.ChaveAcesso);

            return geradorXml.GeraXmlConsultaNFe();
        }

        /// <summary>
        /// Consulta a nota na Sefaz do estado da chave de acesso, sem atualizar nada no banco
        /// </summary>
        private string RealizarConsultaNFeEntrada(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlConsultaNFeEntrada)
        {
            // This runs before the try. A failure in ObterWebService, or a null notaFiscal on the
            // next line, reaches the caller as an exception instead of an error result.
            if (webService == null)
                ObterWebService(_chaveAcesso);

            string chaveAcesso = notaFiscal.ChaveAcesso;

            try
            {
                OnStartProcessing("Ínicio: Consultar NFe Entrada");

                string diasVencimentoCertificado = VerificarValidadeCertificado();
                // Characters 21 and 22 of the access key hold the model; for example, "55" parses
                // to the TipoModeloNF value 55. A key shorter than 22 characters, or a non-numeric
                // pair matching no enum name, ends in the outer catch.
                TipoModeloNF tipoModeloNF = (TipoModeloNF)Enum.Parse(typeof(TipoModeloNF), chaveAcesso.Substring(20, 2), true);

                RetornoConsultaProtocolo retorno;
                try
                {
                    var cert = new CertificadoX509().ObterCertificadoX509(certificado);
                    ConsultaProtocolo consultaProtocolo = new ConsultaProtocolo(chaveAcesso, tipoAmbiente, cert, emitente, webService.URL, estadoConsulta, proxy, xmlConsultaNFeEntrada, tipoModeloNF);
                    OnStartProcessing("Ínicio: Consultar NFe Entrada - Comunicação WebService");
                    retorno = consultaProtocolo.ConsultarNFe();
                    OnEndProcessing("Fim: Consultar NFe Entrada - Comunicação WebService");
                }
                catch (Exception eCon)
                {
                    // Both catch blocks close their stage event, so every OnStartProcessing has a
                    // matching OnEndProcessing. The wrapped message then reaches the outer catch.
                    OnEndProcessing("Fim: Consultar NFe Entrada - Comunicação WebService");
                    throw new ServicoException("Não foi possivel realizar a consulta " + eCon.Message);
                }

                // The certificate-expiry text from VerificarValidadeCertificado is appended after
                // the service message, joined by ". ".
                ResultConsultaNFe resultado = new ResultConsultaNFe(chaveAcesso, StatusConsultaNFe.Ok, notaFiscal, retorno.MensagemRetorno + ". " + diasVencimentoCertificado, retorno.XmlRetorno);

                OnEndProcessing("Fim: Consultar NFe Entrada");

                return resultado.ToString();
            }
            catch (Exception ex)
            {
                // Any error here, including the wrapped communication one, becomes a result with
                // Erro status and empty XML. Callers must inspect the returned string instead of
                // catching an exception.
                OnEndProcessing("Fim: Consultar NFe Entrada");
                ResultConsultaNFe resultado = new ResultConsultaNFe(chaveAcesso, StatusConsultaNFe.Erro, notaFiscal, ex.Message, "");
                return resultado.ToString();
            }
        }
    }
}
