/*
 * Sends one NFSe lot to the FGMais web service and turns its reply into a RetornoEnvioLoteNFSe.
 * Both public entry points call ComunicarWebServiceEnvio. It loads the lot's generated XML into
 * the shared xmlDoc, picks the homologation or production client by _tipoAmbiente, applies the
 * optional proxy and the client certificate, and passes each value as a separate argument read
 * through GetTag. TratarRetorno then reads the first reply element and sets Erro from its okk
 * text. GetTag reads whatever xmlDoc last loaded, so the lot must be loaded before any GetTag
 * call, and two sends running at once on one instance would read each other's values.
 */
using MelleVik.Aplicacao.NFSe.Factories;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using MelleVik.Aplicacao.NFSe.FGMaisEnvio.homologacao;
using MelleVik.Aplicacao.NFSe.FGMaisEnvio.producao;

namespace MelleVik.Aplicacao.NFSe.FGMais
{
    public class EnvioNFSeFGMais: IEnvioLote
    {
        private string _xmlRetornoServico;

        /// <summary>
        /// Attached to the client's ClientCertificates on every send, in both environments.
        /// </summary>
        private readonly X509Certificate2 _certificado;

        /// <summary>
        /// Assigned to whichever client is created, so the same value serves homologation or
        /// production depending on _tipoAmbiente.
        /// </summary>
        private readonly string _urlWebService;
        /// <summary>
        /// Compared with TipoAmbiente.Homologacao in both ComunicarWebServiceEnvio and
        /// TratarRetorno; any other value takes the production path in both places.
        /// </summary>
        private readonly int _tipoAmbiente;
        /// <summary>
        /// May be null; proxy settings are applied only when it is non-null and UsaProxy is true.
        /// </summary>
        private readonly ConfiguracaoProxy _configProxy;
        private readonly EnumTipoSistema _tipoSistema;

        /// <summary>
        /// Holds the lot XML loaded by the latest ComunicarWebServiceEnvio call and is replaced on
        /// every send; GetTag reads only from it.
        /// </summary>
        private XmlDocument xmlDoc = new XmlDocument();

        /// <summary>
        /// Only stores its arguments; nothing is contacted or checked until a transmit method runs.
        /// </summary>
        public EnvioNFSeFGMais(int tipoAmbiente, string urlWebService, X509Certificate2 certificado, ConfiguracaoProxy configProxy, EnumTipoSistema tipoSistema)
        {
            _certificado = certificado;
            _urlWebService = urlWebService;
            _configProxy = configProxy;
            _tipoSistema = tipoSistema;
            _tipoAmbiente = tipoAmbiente;
        }

        /// <summary>
        /// Sends the lot and rewraps any failure as an ApplicationException prefixed with the
        /// method name, so the text already produced by ComunicarWebServiceEnvio's own catch ends
        /// up after "Mensagem:".
        /// </summary>
        public RetornoEnvioLoteNFSe TransmitirEnviarLote(TipoProcessamento tipoProcessamento, LoteNFSe lote)
        {
            try
            {
                return ComunicarWebServiceEnvio(lote);
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Ocorreram problemas no 'TransmitirEnviarLote' ao enviar NFSe.\nMensagem: " + ex.Message);
            }
        }

        /// <summary>
        /// Takes the same path as TransmitirEnviarLote, including the same error text.
        /// </summary>
        public RetornoEnvioLoteNFSe TransmitirGerarNota(LoteNFSe lote)
        {
            try
            {
                return ComunicarWebServiceEnvio(lote);
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Ocorreram problemas no 'TransmitirEnviarLote' ao enviar NFSe.\nMensagem: " + ex.Message);
            }
        }

        private RetornoEnvioLoteNFSe ComunicarWebServiceEnvio(LoteNFSe lote)
        {
            try
            {
                // Must run before any GetTag call; malformed XML throws here, before any
                // connection is made, and is turned into an ApplicationException by the catch
                // below.
                xmlDoc.LoadXml(lote.XmlLoteGerado);

                // ServicePointManager.SecurityProtocol is process-wide, so the value chosen by
                // UtilNFSe for FGMais also applies to other HTTPS connections made afterwards in
                // the same process.
                ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.FGMais);
                // Stays null only if the call below throws; TratarRetorno casts it to the EnvNfe
                // array type of the environment chosen here.
                Array retorno = null;
                

                // TratarRetorno repeats this comparison to pick its cast; the two must agree or
                // the cast of the reply fails.
                if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
                {
                    using (var ws = new MelleVik.Aplicacao.NFSe.FGMaisEnvio.homologacao.webservice())
                    {
                        ws.Url = _urlWebService;

                        // Without a proxy config, or with UsaProxy false, the client keeps its
                        // default proxy behaviour.
                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var proxy = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                            // With UsaPorta the proxy uses the trimmed Endereco and PortaProxy;
                            // otherwise only the trimmed address is used, and the true argument
                            // makes local addresses bypass the proxy.
                            var wp = _configProxy.UsaPorta
                                ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                                : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                            {
                                // A blank or whitespace-only user leaves the proxy without
                                // credentials even when authentication is required.
                                if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    wp.Credentials = proxy;
                            }

                            ws.Proxy = wp;
                        }

                        ws.ClientCertificates.Add(_certificado);

                        // Arguments are positional and must follow the homologation EnvNfe
                        // signature. Each GetTag returns an empty string for a missing tag, and
                        // the trailing literals send empty strings for the remaining parameters.
                        retorno = ws.EnvNfe(GetTag("prf"), GetTag("usr"), GetTag("ctr"), GetTag("cnpj"), GetTag("cnpjn"), GetTag("ie"), GetTag("im"), GetTag("lgr"), GetTag("num"), GetTag("cpl"), GetTag("bai"), GetTag("cid"), GetTag("est"), GetTag("cep"), GetTag("fon"), GetTag("mail"), GetTag("dat"), GetTag("f1n"), GetTag("f1d"), GetTag("f1v"), GetTag("f2n"), GetTag("f2d"), GetTag("f2v"), GetTag("f3n"), GetTag("f3d"), GetTag("f3v"), GetTag("f4n"), GetTag("f4d"), GetTag("f4v"), GetTag("f5n"), GetTag("f5d"), GetTag("f5v"), GetTag("f6n"), GetTag("f6d"), GetTag("f6v"), GetTag("item1"), GetTag("item2"), GetTag("item3"), GetTag("aliq1"), GetTag("aliq2"), GetTag("aliq3"), GetTag("val1"), GetTag("val2"), GetTag("val3"), GetTag("loc"), GetTag("ret"), GetTag("txt"), GetTag("val"), GetTag("valtrib"), GetTag("iss"), GetTag("issret"), GetTag("desci"), GetTag("desco"), GetTag("binss"), GetTag("birrf"), GetTag("bcsll"), GetTag("bpis"), GetTag("bcofins"), GetTag("ainss"), GetTag("airrf"), GetTag("acsll"), GetTag("apis"), GetTag("acofins"), GetTag("inss"), GetTag("irrf"), GetTag("csll"), GetTag("pis"), GetTag("cofins"), GetTag("item4"), GetTag("item5"), GetTag("item6"), GetTag("item7"), GetTag("item8"), GetTag("aliq4"), GetTag("aliq5"), GetTag("aliq6"), GetTag("aliq7"), GetTag("aliq8"), GetTag("val4"), GetTag("val5"), GetTag("val6"), GetTag("val7"), GetTag("val8"), GetTag("iteser1"), GetTag("iteser2"), GetTag("iteser3"), GetTag("iteser4"), GetTag("iteser5"), GetTag("iteser6"), GetTag("iteser7"), GetTag("iteser8"), GetTag("alqser1"), GetTag("alqser2"), GetTag("alqser3"), GetTag("alqser4"), GetTag("alqser5"), GetTag("alqser6"), GetTag("alqser7"), GetTag("alqser8"), GetTag("valser1"), GetTag("valser2"), GetTag("valser3"), GetTag("valser4"), GetTag("valser5"), GetTag("valser6"), GetTag("valser7"), GetTag("valser8"), GetTag("paisest"), "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "");

                    }
                }
                else
                {
                    using (var ws = new MelleVik.Aplicacao.NFSe.FGMaisEnvio.producao.webservice())
                    {
                        ws.Url = _urlWebService;

                        if (_configProxy != null && _configProxy.UsaProxy)
                        {
                            var proxy = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                            var wp = _configProxy.UsaPorta
                                ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                                : new WebProxy(_configProxy.Endereco.Trim(), true);

                            if (_configProxy.RequerAutenticacao)
                            {
                                if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    wp.Credentials = proxy;
                            }

                            ws.Proxy = wp;
                        }

                        ws.ClientCertificates.Add(_certificado);

                        // The production signature takes usuario and pass first, then the same
                        // sequence as homologation, so the two argument lists differ only in those
                        // two leading values.
                        retorno = ws.EnvNfe(GetTag("usuario"), GetTag("pass"), GetTag("prf"), GetTag("usr"), GetTag("ctr"), GetTag("cnpj"), GetTag("cnpjn"), GetTag("ie"), GetTag("im"), GetTag("lgr"), GetTag("num"), GetTag("cpl"), GetTag("bai"), GetTag("cid"), GetTag("est"), GetTag("cep"), GetTag("fon"), GetTag("mail"), GetTag("dat"), GetTag("f1n"), GetTag("f1d"), GetTag("f1v"), GetTag("f2n"), GetTag("f2d"), GetTag("f2v"), GetTag("f3n"), GetTag("f3d"), GetTag("f3v"), GetTag("f4n"), GetTag("f4d"), GetTag("f4v"), GetTag("f5n"), GetTag("f5d"), GetTag("f5v"), GetTag("f6n"), GetTag("f6d"), GetTag("f6v"), GetTag("item1"), GetTag("item2"), GetTag("item3"), GetTag("aliq1"), GetTag("aliq2"), GetTag("aliq3"), GetTag("val1"), GetTag("val2"), GetTag("val3"), GetTag("loc"), GetTag("ret"), GetTag("txt"), GetTag("val"), GetTag("valtrib"), GetTag("iss"), GetTag("issret"), GetTag("desci"), GetTag("desco"), GetTag("binss"), GetTag("birrf"), GetTag("bcsll"), GetTag("bpis"), GetTag("bcofins"), GetTag("ainss"), GetTag("airrf"), GetTag("acsll"), GetTag("apis"), GetTag("acofins"), GetTag("inss"), GetTag("irrf"), GetTag("csll"), GetTag("pis"), GetTag("cofins"), GetTag("item4"), GetTag("item5"), GetTag("item6"), GetTag("item7"), GetTag("item8"), GetTag("aliq4"), GetTag("aliq5"), GetTag("aliq6"), GetTag("aliq7"), GetTag("aliq8"), GetTag("val4"), GetTag("val5"), GetTag("val6"), GetTag("val7"), GetTag("val8"), GetTag("iteser1"), GetTag("iteser2"), GetTag("iteser3"), GetTag("iteser4"), GetTag("iteser5"), GetTag("iteser6"), GetTag("iteser7"), GetTag("iteser8"), GetTag("alqser1"), GetTag("alqser2"), GetTag("alqser3"), GetTag("alqser4"), GetTag("alqser5"), GetTag("alqser6"), GetTag("alqser7"), GetTag("alqser8"), GetTag("valser1"), GetTag("valser2"), GetTag("valser3"), GetTag("valser4"), GetTag("valser5"), GetTag("valser6"), GetTag("valser7"), GetTag("valser8"), GetTag("paisest"), "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "");
                    }
                }

                // A rejection reported by the service comes back as Erro true rather than as an
                // exception; only transport, parsing or conversion failures reach the catch.
                var retornoEnvio = TratarRetorno(retorno);

                return retornoEnvio;
            }
            catch (Exception ex)
            {
                // TratarExcecoes turns the exception into message text, and only that text is kept
                // in the new ApplicationException.
                string _message = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(_message);
            }
        }

        /// <summary>
        /// Starts from a success result with empty strings and inspects only element 0 of the
        /// reply; a null or empty array throws, and the exception is rethrown as an
        /// ApplicationException with the same message. Example: okk text "OK" leaves Erro false and
        /// MensagemRetorno empty, while any other text, even "ok", becomes MensagemRetorno with
        /// Erro true because Equals compares case-sensitively.
        /// </summary>
        private RetornoEnvioLoteNFSe TratarRetorno(Array retorno)
        {
            try
            {
                var retWSEnvioObject = new RetornoEnvioLoteNFSe()
                {
                    Erro = false,
                    MensagemRetorno = string.Empty,
                    Protocolo = string.Empty,
                    XmlReciboProtocolo = string.Empty,
                    RetNotaXMLAutorizado = string.Empty
                };

                if (_tipoAmbiente == (int)TipoAmbiente.Homologacao)
                {
                    if (((MelleVik.Aplicacao.NFSe.FGMaisEnvio.homologacao.EnvNfe[])retorno)[0].okk.ToString().Equals("OK")) retWSEnvioObject.Erro = false;
                    else
                    {
                        retWSEnvioObject.MensagemRetorno = ((MelleVik.Aplicacao.NFSe.FGMaisEnvio.homologacao.EnvNfe[])retorno)[0].okk.ToString();
                        retWSEnvioObject.Erro = true;
                    }
                }
                else
                {
                    if (!((MelleVik.Aplicacao.NFSe.FGMaisEnvio.producao.EnvNfe[])retorno)[0].okk.ToString().Equals("OK"))
                    {
                        retWSEnvioObject.MensagemRetorno = ((MelleVik.Aplicacao.NFSe.FGMaisEnvio.producao.EnvNfe[])retorno)[0].okk.ToString();
                        retWSEnvioObject.Erro = true;
                    }
                }

                return retWSEnvioObject;
            }
            catch (Exception ex)
            {
                throw new ApplicationException(ex.Message);
            }
        }

        /// <summary>
        /// Returns the text of a direct child of the root element named EnvNfe. Example: with a
        /// root EnvNfe holding a child cnpj whose text is 123, GetTag("cnpj") gives "123" and
        /// GetTag("cpl") gives an empty string. If the root has another name, the first
        /// SelectSingleNode returns null and the chained call throws; the catch then returns an
        /// empty string, so every argument would be sent empty.
        /// </summary>
        private string GetTag(string tagName)
        {
            try
            {
                return xmlDoc.SelectSingleNode("EnvNfe").SelectSingleNode(tagName)?.InnerText
                    ?? string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
