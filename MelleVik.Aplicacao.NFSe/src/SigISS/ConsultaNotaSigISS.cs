/*
 * Queries service invoices from the SigISS web service and maps the replies into the application's
 * result types. ConsultarNFseRps sends the emitter's credentials with an RPS number and returns
 * the note data serialized as XML. ConsultarLoteXML and ConsultarNFsePorNumeroXML, with
 * ConsultarNFseRpsXml delegating to the latter, parse a query XML and send a validity query. Each
 * public method runs ConsultarWeService first, which stores the reply and the error list in
 * instance fields, and then a mapping method reads those fields. Calls on one instance therefore
 * overwrite each other's state.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.WebSigISS;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Aplicacao.NFSe.SigISS
{
    public class ConsultaNotaSigISS : IConsultaNotaRpsNFSe, IConsultaLoteXML, IConsultaNotaPorNumeroNFSeXML
    {
        private readonly X509Certificate2 _certificateX509;
        private readonly Emitente _emitente;
        private readonly string _urlWebService;
        private readonly int _tipoAmbiente;
        private readonly ConfiguracaoProxy _configProxy;

        /// <summary>
        /// These fields carry the reply of the last web call to the mapping methods. retNota is set
        /// only by the validity query and dadosNota only by the provider query, while
        /// descricaoErros is set by both.
        /// </summary>
        private tcEstruturaDescricaoErros[] descricaoErros;
        private tcDadosConsultaNota dadosConsulta;
        private tcRetornoNota retNota;
        private tcDadosNota dadosNota;

        public ConsultaNotaSigISS(Emitente emitente, int tipoAmbiente, string urlWebService, X509Certificate2 certificado, ConfiguracaoProxy configProxy)
        {
            _tipoAmbiente = tipoAmbiente;
            _urlWebService = urlWebService;
            _certificateX509 = certificado;
            _configProxy = configProxy;
            _emitente = emitente;
        }

        /// <summary>
        /// The RPS number is sent as the integer argument of ConsultarNotaPrestador, and the reply
        /// is serialized by ObterRetornoConsultaRPS.
        /// </summary>
        public RetornoConsultaNFSe ConsultarNFseRps(int numeroRps, string serie)
        {
            #region Preparando dados da NFSE 

            var dadosPrestador = ObterDadosPrestador();

            #endregion

            #region Consultando o Web Service

            ConsultarWeService(TipoConsulta.ConsultaNota, null, dadosPrestador, numeroRps);

            #endregion

            return ObterRetornoConsultaRPS();
        }

        public RetornoConsultaLoteNFSe ConsultarLoteXML(string xmlConsultaLote)
        {
            #region Preparando dados da NFSE 

            dadosConsulta = ObterDadosConsulta(xmlConsultaLote);

            #endregion

            #region Consultando o Web Service

            // The lot query uses the same validity query as the by-number query; no lot number is
            // sent.
            ConsultarWeService(TipoConsulta.ConsultaValidade, dadosConsulta, null, 0);

            #endregion

            return ObterRetornoConsultaNota();
        }

        /// <summary>
        /// Querying by an RPS XML is the same operation as querying by invoice number.
        /// </summary>
        public RetornoConsultaNFSe ConsultarNFseRpsXml(string xmlConsulta) => ConsultarNFsePorNumeroXML(xmlConsulta);

        public RetornoConsultaNFSe ConsultarNFsePorNumeroXML(String xmlConsulta)
        {
            #region Preparando dados da NFSE 

            dadosConsulta = ObterDadosConsulta(xmlConsulta);

            #endregion

            #region Consultando o Web Service

            ConsultarWeService(TipoConsulta.ConsultaValidade, dadosConsulta, null, 0);

            #endregion

            return ObterRetornoConsultaNFSe();
        }

        /// <summary>
        /// Maps a Resultado of 0 to ProcessadoComErro. Any other value gives ProcessadoSucesso when
        /// a print link came back and Processando when the link is empty. XmlNotas is always null
        /// here and NumeroLote is always empty.
        /// </summary>
        private RetornoConsultaLoteNFSe ObterRetornoConsultaNota()
        {
            var retorno = new RetornoConsultaLoteNFSe();

            if (retNota.Resultado == 0)
            {
                retorno.Erro = true;
                retorno.MensagemRetorno = ObterDescricaoErros();
                retorno.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComErro;
                retorno.XmlNotas = null;
            }
            else
            {
                retorno.Erro = false;
                retorno.MensagemRetorno = ObterDescricaoErros();

                if (!string.IsNullOrEmpty(retNota.LinkImpressao))
                    retorno.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoSucesso;
                else
                    retorno.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.Processando;

                retorno.NumeroLote = string.Empty;
                retorno.XmlNotas = null;
            }

            return retorno;
        }

        private RetornoConsultaNFSe ObterRetornoConsultaRPS()
        {
            var retornoNFSe = new RetornoConsultaNFSe();
            retornoNFSe.MensagemRetorno = ObterDescricaoErros();
            // The comparison ignores case through ToUpper, so "Sem erros" counts as no error, as
            // does an empty message.
            if (string.IsNullOrEmpty(retornoNFSe.MensagemRetorno) || retornoNFSe.MensagemRetorno.ToUpper().Contains("SEM ERROS"))
                retornoNFSe.Erro = false;
            else
                retornoNFSe.Erro = true;

            if (retornoNFSe.XmlNotas == null)
            {
                // Serializes the note data returned by the provider query into an XML string.
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(tcDadosNota));
                StringWriter xml = new StringWriter();
                xmlSerializer.Serialize(xml, dadosNota);
                String xmlStr = xml.ToString();
                xml.Close();
                // Cuts the text at the first "<tc", which drops the XML declaration written before
                // the root element; if no "<tc" occurs, IndexOf returns -1 and Substring throws
                // ArgumentOutOfRangeException.
                xmlStr = xmlStr.Substring(xmlStr.IndexOf("<tc"));
                retornoNFSe.XmlNotas = xmlStr;
            }

            return retornoNFSe;
        }

        /// <summary>
        /// Only Erro depends on Resultado; both branches return no XML and NotaCancelada false.
        /// </summary>
        private RetornoConsultaNFSe ObterRetornoConsultaNFSe()
        {
            var retorno = new RetornoConsultaNFSe();

            if (retNota.Resultado == 0)
            {
                retorno.Erro = true;
                retorno.MensagemRetorno = ObterDescricaoErros();
                retorno.NotaCancelada = false;
                retorno.XmlNotas = null;
            }
            else
            {
                retorno.Erro = false;
                retorno.MensagemRetorno = ObterDescricaoErros();
                retorno.NotaCancelada = false;
                retorno.XmlNotas = null;
            }

            return retorno;
        }

        private enum TipoConsulta
        {
            ConsultaValidade,
            ConsultaNota
        }

        /// <summary>
        /// The proxy and certificate setup matches the cancellation class. ConsultaValidade uses
        /// dadosConsulta and fills retNota, while ConsultaNota uses dadosPrestador with idNota and
        /// fills dadosNota; the unused argument of each branch is ignored.
        /// </summary>
        private void ConsultarWeService(TipoConsulta tipo, tcDadosConsultaNota dadosConsulta, tcDadosPrestador dadosPrestador, Int32 idNota)
        {
            try
            {
                using (var webService = new WebServiceSigISS())
                {
                    webService.Url = _urlWebService;

                    if (_configProxy != null)
                    {
                        if (_configProxy.UsaProxy)
                        {
                            var credentials = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            var proxy = !_configProxy.UsaPorta
                                            ? new WebProxy(_configProxy.Endereco.Trim(), true)
                                            : new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy);

                            if (_configProxy.RequerAutenticacao)
                                if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = credentials;

                            webService.Proxy = proxy;
                        }
                    }

                    webService.ClientCertificates.Add(_certificateX509);

                    switch (tipo)
                    {
                        case TipoConsulta.ConsultaValidade:
                            retNota = webService.ConsultarNotaValida(dadosConsulta, out descricaoErros);
                            break;
                        case TipoConsulta.ConsultaNota:
                            dadosNota = webService.ConsultarNotaPrestador(dadosPrestador, idNota, out descricaoErros);
                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                // Failures become a plain Exception with the text from TratarMensagensErro, not an
                // ApplicationException as in cancellation.
                string message = TratarMensagensErro.TratarExcecoes(exception);

                throw new Exception(message);
            }
        }

        /// <summary>
        /// Also stores the result in the dadosConsulta field. The children NumeroNota,
        /// Autenticidade, Serie and Valor of the root are optional, and a missing one leaves 0 or
        /// an empty string. For example, a root holding only NumeroNota 15 gives nota 15 with the
        /// other fields empty.
        /// </summary>
        private tcDadosConsultaNota ObterDadosConsulta(string xmlConsulta)
        {
            dadosConsulta = new tcDadosConsultaNota();

            // This parsing runs outside ConsultarWeService's try, so malformed XML or a
            // non-numeric NumeroNota reaches the caller as XmlException or FormatException.
            var documentoXml = XDocument.Parse(xmlConsulta);
            var elementos = documentoXml.Root;

            Int32 idNota = 0;
            String autenticidade = String.Empty;
            String serie = String.Empty;
            String valor = String.Empty;

            var numeroNFSEElement = elementos.Element(XName.Get("NumeroNota"));
            var codVerificacaoElement = elementos.Element(XName.Get("Autenticidade"));
            var serieElement = elementos.Element(XName.Get("Serie"));
            var valorElement = elementos.Element(XName.Get("Valor"));

            if (numeroNFSEElement != null) idNota = Convert.ToInt32(numeroNFSEElement.Value);
            if (codVerificacaoElement != null) autenticidade = codVerificacaoElement.Value;
            if (serieElement != null) serie = serieElement.Value;
            // Valor is passed on as the raw text of the element, with no numeric conversion.
            if (valorElement != null) valor = valorElement.Value;

            // The provider identity always comes from the emitter, never from the query XML.
            dadosConsulta.prestador_ccm = Convert.ToInt32(_emitente.InscricaoMunicipal);
            dadosConsulta.prestador_cnpj = _emitente.CNPJ;
            dadosConsulta.nota = idNota;
            dadosConsulta.autenticidade = autenticidade;
            dadosConsulta.serie = serie;
            dadosConsulta.valor = valor;

            return dadosConsulta;
        }

        /// <summary>
        /// Builds the credentials for the provider query; InscricaoMunicipal must be numeric, and
        /// CodigoCSC is sent as the password.
        /// </summary>
        private tcDadosPrestador ObterDadosPrestador()
        {
            var retorno = new tcDadosPrestador
            {
                ccm = Convert.ToInt32(_emitente.InscricaoMunicipal),
                cnpj = _emitente.CNPJ,
                senha = _emitente.CodigoCSC
            };

            return retorno;
        }

        private string ObterDescricaoErros()
        {
            StringBuilder sbErros = new StringBuilder();

            if (descricaoErros != null)
            {
                foreach (var erro in descricaoErros)
                {
                    // Entries are concatenated with no separator, and "<br>" is turned into line
                    // breaks below, as in cancellation.
                    sbErros.Append(String.Format("Nota: {0} - Processo: {1} - Desricao: {2}", erro.id, erro.DescricaoProcesso, erro.DescricaoErro));
                }
                return sbErros.ToString().Replace("<br>", Environment.NewLine);
            }

            return string.Empty;
        }
    }
}
