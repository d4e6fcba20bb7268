/*
 * Generates one NFSe synchronously from a wrapper XML. GerarNFSe has SetarDados parse the
 * identification block, which finds the emitter, its first certificate, the environment and the
 * target web service. It then checks that the certificate is reachable, warns if it expires soon,
 * builds a lot through a processor factory and sends it through a sender factory. SetarDados fills
 * instance fields that every later step reads, so it must run first, and an instance serves one
 * request at a time. Every failure is returned as a NaoEnviado result string instead of an
 * exception.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using System.Web.Services;
using System.Xml;
using System.Xml.Linq;
using MelleVik.Aplicacao.NFSe.Factories;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.Processador;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using MelleVik.Modelo.Repositorios;
using EmpresaNFSe = MelleVik.Modelo.Entidades.Emitente;
using MelleVik.Aplicacao;

namespace MelleVik.Aplicacao.ServicoWCF.NFSePadrao
{
    public class EnvioLoteNFSePadrao
    {
        /// <summary>
        /// Resolves the repositories in the constructor and later the lot repository in
        /// ProcessarNotaEspecifica.
        /// </summary>
        readonly Registry _registry;
        readonly IRepositorioEmitente _repositorioEmitente;
        readonly IRepositorioWebServiceNFSe _repositorioWebService;
        readonly IRepositorioWebServiceNFSeXml _repositorioWebServiceXml;
        /// <summary>
        /// The fields from here to _tipoAmbiente are set by SetarDados or ProcessarNotaEspecifica
        /// and read by the later steps of the same request.
        /// </summary>
        private Emitente _emitente;
        private Certificado _certificado;
        private WebServiceNFSe _webServiceEnvio;
        /// <summary>
        /// Holds the whole Ixvinia_Identificacao element as text. It is passed on to senders that
        /// implement IConfiguracaoAdicional.
        /// </summary>
        private string XmlAdicional;
        private readonly ConfiguracaoProxy _proxy;
        /// <summary>
        /// Namespace of the wrapper elements read by SetarDados. GerarXmlNFSe uses the same value.
        /// </summary>
        private const string xmlns = "www.ixvinia.com.br/HostNFe";
        /// <summary>
        /// The XML that the processor turns into a lot. Only the SigISS branch of SetarDados sets
        /// it.
        /// </summary>
        string _xmlNotasAProcessar;
        private LoteNFSe _loteASalvar;
        private TipoAmbiente _tipoAmbiente;

        public EnvioLoteNFSePadrao(ConfiguracaoProxy proxy)
        {
            _registry = new Registry();
            _repositorioEmitente = _registry.ObterDependencia<IRepositorioEmitente>();
            _repositorioWebService = _registry.ObterDependencia<IRepositorioWebServiceNFSe>();
            _repositorioWebServiceXml = _registry.ObterDependencia<IRepositorioWebServiceNFSeXml>();
            _proxy = proxy;
        }

        /// <summary>
        /// Não implementado por enquanto com o certificado
        /// </summary>
        /// <param name="xmlAEnviar">Xml padrão de envio de lote</param>
        public string EnviarLoteAssincrono(string xmlAEnviar)
        {
            // Always returns an empty string.
            return string.Empty;
        }

        /// <summary>
        /// Não implementado por enquanto com o certificado
        /// </summary>
        /// <param name="xmlAEnviar">Xml padrão de envio de lote</param>
        public string EnviarLoteSincrono(string xmlAEnviar)
        {
            // Always returns an empty string.
            return string.Empty;
        }

        /// <summary>
        /// The result keeps the lot and the web service copy, so on failure it still reports
        /// whatever had been built before the error.
        /// </summary>
        public string GerarNFSe(string xmlAEnviar)
        {
            try
            {
                SetarDados(xmlAEnviar, TipoProcessamento.Sincrono);
                string mensagemCertificadoExpirado = string.Empty;
                // ValidarParametros returns true or throws, so the send step always runs once the
                // certificate checks pass.
                if (ValidarParametros())
                {
                    // An empty string means no warning. The text is appended to the status message
                    // of the success result.
                    mensagemCertificadoExpirado = VerificarValidadeCertificado();
                    ProcessarNotaEspecifica();
                }

                // The receipt number comes from the lot, which ProcessarNotaEspecifica set from
                // the transmission protocol.
                ResultEnvioLoteNFSePadrao resultado = new ResultEnvioLoteNFSePadrao(StatusEnvioLote.Enviado, "Nota Gerada Com sucesso", _loteASalvar, _webServiceEnvio){NumeroRecibo = _loteASalvar.NumeroRecibo, MensagemCertificadoExpirado = mensagemCertificadoExpirado};
                return resultado.ToString();
            }
            catch (Exception ex)
            {
                // _loteASalvar and _webServiceEnvio may still be null here if parsing failed
                // early. The result class handles both.
                ResultEnvioLoteNFSePadrao resultado = new ResultEnvioLoteNFSePadrao(StatusEnvioLote.NaoEnviado, string.Format("Mensagem: {0}", ex.Message), _loteASalvar, _webServiceEnvio);
                return resultado.ToString();
            }
        }

        /// <summary>
        /// Resolution order is emitter by CNPJ, first certificate, environment, web service type,
        /// provider IBGE code, and finally the web service record. Each missing piece throws a
        /// ServicoException with its own message.
        /// </summary>
        private void SetarDados(string xmlAEnviar, TipoProcessamento tipoProcessamento)
        {
            var document = XDocument.Parse(xmlAEnviar);
            var identificacao = document.Root;
            var identificacaoEmitente = identificacao.Element(XName.Get("Ixvinia_Identificacao", xmlns));
            if (identificacaoEmitente == null)
                throw new ServicoException("Não foi encontrado elemento de Identificação no Xml (Ixvinia_Identificacao)");
            var cnpj = identificacaoEmitente.Element(XName.Get("Ixvinia_CNPJEmitente", xmlns));
            if (cnpj == null)
                throw new ServicoException("Não foi encontrado elemento para identificação do Emitente no Xml (Ixvinia_CNPJEmitente)");
            // This copy is used only in the error message. The lookup below uses cnpj.Value
            // directly.
            string CnpjEmitente = !string.IsNullOrEmpty(cnpj.Value) ? cnpj.Value : string.Empty;

            _emitente = _repositorioEmitente.ObterPorCNPJ(cnpj.Value);
            if (_emitente == null)
                throw new ServicoException(string.Format("Não foi encontrado nenhum emitente com o CNPJ {0} ",CnpjEmitente));
            // Only the first registered certificate is used. An emitter with none is rejected.
            _certificado = _emitente.ListaDeCertificados.FirstOrDefault();
            if (_certificado == null)
            {
                throw new ServicoException(string.Format("Emitente {0} - {1}, não possui Certificado cadastrado", _emitente.CNPJ, _emitente.RazaoSocial));
            }

            var ciAmbiente = identificacao.Element(XName.Get("Ixvinia_Ambiente", xmlns));

            // A missing environment element defaults to Homologacao. Enum.Parse accepts the member
            // name, case-sensitive, or a numeric string.
            if (ciAmbiente == null)
                _tipoAmbiente = TipoAmbiente.Homologacao;
            else
            {
                try
                {
                    _tipoAmbiente = (TipoAmbiente)Enum.Parse(typeof(TipoAmbiente), ciAmbiente.Value);
                }
                catch (Exception exTipoAmbiente)
                {
                    throw new ServicoException(string.Format("Não foi possível encontrar o tipo de ambiente solicitado {0}. Exceção {1} {2}",
                                                             ciAmbiente.Value, exTipoAmbiente.Message, exTipoAmbiente.StackTrace));
                }
            }
                        
            TipoWebServiceNFSe tipoWS;
            // GerarNFSe always passes Sincrono, which selects the GerarNota web service. The other
            // cases map the asynchronous modes.
            switch (tipoProcessamento)
            {
                case TipoProcessamento.Assincrono:
                    tipoWS = TipoWebServiceNFSe.EnvioLote;
                    break;
                case TipoProcessamento.AssincronoLoteUnico:
                    tipoWS = TipoWebServiceNFSe.EnvioLoteUnico;
                    break;
                case TipoProcessamento.Sincrono:
                    tipoWS = TipoWebServiceNFSe.GerarNota;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("tipoProcessamento");
            }

            
            string ibge = string.Empty;
            // Ixvinia_Identificacao was already required above, so this branch re-reads the same
            // element to store it as text and to take the IBGE code.
            if (identificacao.Element(XName.Get("Ixvinia_Identificacao", xmlns)) != null)
            {
                XmlAdicional = identificacao.Element(XName.Get("Ixvinia_Identificacao", xmlns)).ToString();
                var conteudoXmlAdicional = identificacao.Element(XName.Get("Ixvinia_Identificacao", xmlns));
                // A missing or empty Ixvinia_IbgePrestador ends the request, because the web
                // service lookup below is keyed by this code.
                ibge = conteudoXmlAdicional.Element(XName.Get("Ixvinia_IbgePrestador", xmlns)) == null
                                                        ? string.Empty
                                                        : conteudoXmlAdicional.Element(XName.Get("Ixvinia_IbgePrestador", xmlns)).Value;
                if (string.IsNullOrEmpty(ibge))
                    throw new ServicoException("Código IBGE do Municipio do Prestador não informado (Ixvinia_IbgePrestador)");
            }
            else
                throw new ServicoException("Informações adicionais para o XML padrão IXVINIA não encontrada (Ixvinia_Identificacao)");

            // The lookup key is environment, the emitter's system type, web service type and IBGE
            // code. For example, Homologacao, SigISS, GerarNota and the provider's code select one
            // endpoint.
            var webServiceEnvio = _repositorioWebServiceXml.ObterWebService(_tipoAmbiente, _emitente.TipoSistema, tipoWS, ibge);
            if (webServiceEnvio == null)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("Não foi possível encontrar o webservice de envio com os dados informados: ");
                sb.AppendLine(string.Format("Tipo de Sistema: {0}, Ambiente: {1}, Tipo WebService: {2}, IBGE: {3}", _emitente.TipoSistema, _tipoAmbiente, tipoWS, ibge));
                sb.AppendLine("Verifique os endereços dos WebServices e o tipo de ambiente informados ");
                sb.AppendLine("ou atualize a Lista de Web Services da NFSe.");
                throw new ServicoException(sb.ToString());
            }

            // The record is copied into a WebServiceNFSe with Id 0. Its URL is what the sender
            // targets and what the result reports.
            _webServiceEnvio = new WebServiceNFSe
                                   {
                                       Id = 0,
                                       TipoAmbiente = webServiceEnvio.TipoAmbiente,
                                       TipoWebService = webServiceEnvio.TipoWebService,
                                       TipoSistema = webServiceEnvio.TipoSistema,
                                       URL = webServiceEnvio.URLWebService,
                                       Versao = webServiceEnvio.Versao
                                   };
                        

            // Only SigISS extracts the XML to process. For the other system types
            // _xmlNotasAProcessar is left as it was.
            switch (_emitente.TipoSistema)
            {
                case EnumTipoSistema.Nenhum: break;
                case EnumTipoSistema.Abaco: break;
                case EnumTipoSistema.Agili: break;
                case EnumTipoSistema.ISSGoiania: break;
                case EnumTipoSistema.EL: break;
                case EnumTipoSistema.WebFisco: break;
                case EnumTipoSistema.SigISS: _xmlNotasAProcessar = GerarXmlNFSe.GerarXmlSigISS(xmlAEnviar, tipoProcessamento); break;
                default:
                    break;
            }
        }
        
        /// <summary>
        /// Loads the certificate, wrapping any failure with its name and store location, and then
        /// checks that the private key is reachable.
        /// </summary>
        private bool ValidarParametros()
        {
            try
            {
                CertificadoX509.ObterCertificadoX509(_certificado);
            }
            catch (Exception ex)
            {
                throw new ServicoException(string.Format("Nao foi possivel acessar o certificadoX509 \"{0}\" em {3}\\nMy. Mensagem {1} {2}",_certificado.Nome, ex.Message,ex.StackTrace, _certificado.TipoLocal));
            }
            ValidarCertificadoEstaConectado();

            return true;
        }

        /// <summary>
        /// Reading PrivateKey makes the certificate open its key, so a key that cannot be reached
        /// throws here. That failure is reported as an ApplicationException.
        /// </summary>
        private void ValidarCertificadoEstaConectado()
        {
            try
            {
                X509Certificate2 certificAux = CertificadoX509.ObterCertificadoX509(_certificado);
                //forçar a usar metodo do certificado
                if (_certificado != null)
                {
                    var privateKey = certificAux.PrivateKey;
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format("Ocorreram problemas ao acessar o certificado. Verifique se o mesmo está conectado/instalado corretamente.{0}{1}", Environment.NewLine, ex.Message));
            }
        }

        /// <summary>
        /// Returns a warning when the expiry date falls on or before today plus 30 days. For
        /// example, a certificate expiring in 20 days, or one already expired, yields the message;
        /// one expiring in 45 days yields an empty string.
        /// </summary>
        private string VerificarValidadeCertificado()
        {
            try
            {
                string certDataVencimento = CertificadoX509.ObterCertificadoX509(_certificado).GetExpirationDateString();
                // Only the date parts are compared, so the time of day does not change the
                // outcome.
                DateTime trintaDiasDepois = DateTime.Now.AddDays(30);

                try
                {
                    // The expiry string is parsed with the current culture. A parse failure is
                    // swallowed and treated as no warning.
                    if (trintaDiasDepois.Date >= Convert.ToDateTime(certDataVencimento).Date)
                    {
                        return string.Format(" Certificado digital vence em: {0}", certDataVencimento);
                    }
                }
                catch (Exception)
                { }
                return string.Empty;
            }
            catch (Exception ex)
            {
                // Failing to load the certificate at this point turns into a ServicoException.
                // Only parse errors of the date are ignored.
                throw new ServicoException(string.Format("Não foi possível verificar a validade do certificado digital. {0}{1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : ex.StackTrace));
            }
        }

        /// <summary>
        /// Builds the lot and transmits it in two stages. The lot is saved only when transmission
        /// succeeds, and any failure in the second stage, including the save, becomes a
        /// ServicoException.
        /// </summary>
        private void ProcessarNotaEspecifica()
        {
            // The processor is picked from the emitter's system type and is always synchronous.
            IProcessadorLoteNFSe processador = FactoryProcessadorLoteNFSe.NewProcessadorLoteNFSe(_emitente.TipoSistema, TipoProcessamento.Sincrono);
            IRepositorioLoteNFSe repositorioLote = _registry.ObterDependencia<IRepositorioLoteNFSe>();

            try
            {
                processador.SetConfiguracao(_emitente, _certificado, CertificadoX509.ObterCertificadoX509(_certificado), repositorioLote, _webServiceEnvio, string.Empty);
                // For system types other than SigISS, _xmlNotasAProcessar was not set by
                // SetarDados.
                _loteASalvar = processador.ObterLote(_xmlNotasAProcessar);
            }
            catch (ServicoException)
            { throw; }

            try
            {
                // The sender gets the environment as its integer value, the endpoint URL copied in
                // SetarDados, the certificate and the proxy given to the constructor.
                IEnvioLote lote = FactoryEnvioLoteNFSe.NewEnvioLote(_emitente.TipoSistema, (int)_tipoAmbiente, _webServiceEnvio.URL, CertificadoX509.ObterCertificadoX509(_certificado), _proxy);

                // Only senders that accept extra configuration receive the identification XML, and
                // only when it is not empty.
                if (lote is IConfiguracaoAdicional)
                {
                    if (!string.IsNullOrEmpty(XmlAdicional))
                        ((IConfiguracaoAdicional)lote).SetXmlAdicionalPadrao(XmlAdicional);
                }

                RetornoEnvioLoteNFSe ret = lote.TransmitirGerarNota(_loteASalvar);

                // An error return is turned into an exception, which the catch below rewraps, so
                // the lot is never saved in that case.
                if (!ret.Erro)
                {
                    _loteASalvar.StatusLote = StatusLote.Gerado;
                    _loteASalvar.NumeroRecibo = ret.Protocolo;
                    // SigISS returns authorization data with the protocol, and it is copied onto
                    // the note before saving.
                    if ((_emitente.TipoSistema == EnumTipoSistema.SigISS) && !string.IsNullOrEmpty(ret.Protocolo))
                    {
                        ObterDadosAutorizacaoSigIss(ret);
                    }                    
                    repositorioLote.Salvar(_loteASalvar);
                }
                else
                {
                    throw new ApplicationException(string.Format("Erro ao enviar o lote: {0}", ret.MensagemRetorno));
                }
            }
            catch (Exception ex)
            {
                // This wraps both transmission errors and errors from the SigISS extraction or the
                // save.
                throw new ServicoException(string.Format("Nao foi possivel enviar o lote. {0} ", ex.Message));
            }
        }
        
        /// <summary>
        /// Fills the first note of the lot from the authorized-return XML. Elements are read
        /// without a namespace. An empty note list, a non-numeric protocol or number, or a missing
        /// child element throws, and the lot is then not saved.
        /// </summary>
        private void ObterDadosAutorizacaoSigIss(RetornoEnvioLoteNFSe ret)
        {
            var doc = XDocument.Parse(ret.RetNotaXMLAutorizado);
            // The protocol must parse as Int64. For example, "12345" becomes 12345.
            if (!string.IsNullOrEmpty(ret.Protocolo))
                _loteASalvar.ListaDeNotasFiscaisServico.First().NumeroProtocolo = Convert.ToInt64(ret.Protocolo);
            var nota = doc.Root;
            // Without protocoloAutorizacao only the protocol number is set, and the note status
            // stays as the processor left it.
            var protocoloAutorizacao = nota.Element(XName.Get("protocoloAutorizacao", ""));
            if (protocoloAutorizacao != null)
            {
                // Both the authorized XML and its return copy receive the same raw response text.
                _loteASalvar.ListaDeNotasFiscaisServico.First().CodigoVerificacao = protocoloAutorizacao.Element(XName.Get("autenticidade", "")).Value;
                _loteASalvar.ListaDeNotasFiscaisServico.First().NumeroNota = Convert.ToInt32(protocoloAutorizacao.Element(XName.Get("numeroNota", "")).Value);
                _loteASalvar.ListaDeNotasFiscaisServico.First().NotaXmlAutorizado = ret.RetNotaXMLAutorizado;
                _loteASalvar.ListaDeNotasFiscaisServico.First().RetNotaXmlAutorizado = ret.RetNotaXMLAutorizado;
                _loteASalvar.ListaDeNotasFiscaisServico.First().StatusNota = StatusNota.Normal;
                _loteASalvar.ListaDeNotasFiscaisServico.First().MensagemNota = ret.MensagemRetorno;
            }
        }
    }
}
