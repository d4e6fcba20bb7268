/*
 * Sends a prepared NFS-e lot to the publica.inf.br service and reads the reply, in two flows.
 * TransmitirEnviarLote posts lote.XmlLoteGerado to RecepcionarLoteRps and returns the protocol and
 * any service messages. TransmitirGerarNota posts it to GerarNfse and, on success, writes the
 * authorised number, verification code and note XML into the lot's first note. Both flows store
 * the reply in _xmlRetornoServico before parsing it, so the public ObterRetornoEnvioLote reads
 * whatever the last call left there. Failures at each layer become an ApplicationException with a
 * processed message.
 */
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.Schema;
using MelleVik.Aplicacao.NFSe.WSPublicaItajai;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;

namespace MelleVik.Aplicacao.NFSe.Publica
{
    public class EnvioLotePublica : IEnvioLote
    {
        /// <summary>
        /// Raw reply of the latest RecepcionarLoteRps or GerarNfse call, shared by the send and
        /// parse methods.
        /// </summary>
        private string _xmlRetornoServico;

        private readonly X509Certificate2 _certificado;
        private readonly string _urlWebService;
        private readonly int _tipoAmbiente;
        private readonly ConfiguracaoProxy _configProxy;
        private readonly EnumTipoSistema _tipoSistema;
        /// <summary>
        /// All reply lookups use this namespace, so elements without it are not found.
        /// </summary>
        private const string xmlns = "http://www.publica.inf.br";

        public EnvioLotePublica(int tipoAmbiente, string urlWebService, X509Certificate2 certificado, ConfiguracaoProxy configProxy, EnumTipoSistema tipoSistema)
        {
            _tipoAmbiente = tipoAmbiente;
            _urlWebService = urlWebService;
            _certificado = certificado;
            _configProxy = configProxy;
            _tipoSistema = tipoSistema;
        }

        #region Métodos Públicos
        public RetornoEnvioLoteNFSe TransmitirEnviarLote(TipoProcessamento tipoProcessamento, LoteNFSe lote)
        {
            try
            {
                ComunicarWebServiceEnvioLote(lote);
                return ObterRetornoEnvioLote();
            }
            catch(Exception ex)
            {
                // The inner methods already rewrap failures, so the message wrapped here is the
                // processed one, now behind this prefix.
                throw new ApplicationException("Problemas ao TransmitirEnviarLote: " + ex.Message);
            }
        }

        public void ComunicarWebServiceEnvioLote(LoteNFSe lote)
        {
            try
            {
                // SecurityProtocol is a process-wide setting, so this assignment also applies to
                // every later connection the process opens.
                System.Net.ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.Ixvinia);
                using (ServicesService ws = new ServicesService())
                {
                    ws.Url = _urlWebService;
                    ws.Proxy = UtilNFSe.GetProxy(_configProxy);
                    ws.ClientCertificates.Add(_certificado);

                    // The lot XML is sent exactly as generated; nothing is signed in this class.
                    _xmlRetornoServico = ws.RecepcionarLoteRps(lote.XmlLoteGerado);
                }
            }
            catch (Exception ex)
            {
                string mensagemTratada = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagemTratada);
            }
        }

        public RetornoEnvioLoteNFSe ObterRetornoEnvioLote()
        {
            // XmlReciboProtocolo keeps the raw reply even when messages mark an error.
            RetornoEnvioLoteNFSe retorno = new RetornoEnvioLoteNFSe()
            {
                Erro = false,
                RetNotaXMLAutorizado = string.Empty,
                MensagemRetorno = string.Empty,
                Protocolo = string.Empty,
                XmlReciboProtocolo = _xmlRetornoServico
            };

            try
            {
                // A null or empty reply becomes an exception, which the catch below passes through
                // TratarExcecoes.
                if (string.IsNullOrEmpty(_xmlRetornoServico))
                    throw new ApplicationException("Retorno vazio da prefeitura");

                XDocument doc = XDocument.Parse(_xmlRetornoServico, LoadOptions.None);
                XElement root = doc.Root ?? throw new ApplicationException("Elemento Raiz não encontrado no xml retorno: " + _xmlRetornoServico);

                XElement protocolo = root.Element(XName.Get("Protocolo", xmlns));
                // The protocol is read independently of the messages, so one result can carry both
                // a protocol and Erro true.
                if (protocolo != null) retorno.Protocolo = protocolo?.Value;

                XElement listaMensagemRetorno = root.Element(XName.Get("ListaMensagemRetorno", xmlns));

                if (listaMensagemRetorno != null)
                {
                    var message = listaMensagemRetorno.Elements(XName.Get("MensagemRetorno", xmlns));                   

                    // Elements never yields null, so any ListaMensagemRetorno, even an empty one,
                    // sets Erro.
                    if (message != null)
                    {
                        retorno.Erro = true;
                        foreach (XElement msg in message)
                        {
                            var codigo= msg.Element(XName.Get("Codigo", xmlns))?.Value;
                            var mensagem = msg.Element(XName.Get("Mensagem", xmlns))?.Value;
                            var correcao = msg.Element(XName.Get("Correcao", xmlns))?.Value;
                            // Each entry ends with a space. Codigo E1, Mensagem X and no Correcao
                            // give "Código: E1 - Descrição: X - Correção:  ".
                            retorno.MensagemRetorno += "Código: " + codigo + " - Descrição: " + mensagem + " - Correção: " + correcao + " ";
                        }                        
                    }
                }

                return retorno;
            }
            catch(Exception ex)
            {
                string mensagemTratada = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagemTratada);
            }
        }
        #endregion

        #region Gerar Nota
        /// <summary>
        /// The returned object reports only Erro and the messages. The authorised data is written
        /// into the lot's first note instead, so callers read it from lote.
        /// </summary>
        public RetornoEnvioLoteNFSe TransmitirGerarNota(LoteNFSe lote)
        {
            try
            {
                ComunicarWebServiceEnvio(lote);
                return ObterRetornoGerarNFSe(lote);
            }
            catch(Exception ex)
            {
                throw new ApplicationException("Problemas ao TransmitirGerarNota: " + ex.Message);
            }
        }

        private void ComunicarWebServiceEnvio(LoteNFSe lote)
        {
            try
            {
                System.Net.ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.Ixvinia);
                using (ServicesService ws = new ServicesService())
                {
                    ws.Url = _urlWebService;
                    ws.Proxy = UtilNFSe.GetProxy(_configProxy);

                    ws.ClientCertificates.Add(_certificado);

                    _xmlRetornoServico = ws.GerarNfse(lote.XmlLoteGerado);
                }
            }
            catch (Exception ex)
            {
                string mensagemTratada = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagemTratada);
            }
        }

        private RetornoEnvioLoteNFSe ObterRetornoGerarNFSe(LoteNFSe lote)
        {
            RetornoEnvioLoteNFSe retorno = new RetornoEnvioLoteNFSe()
            {
                Erro = false,
                RetNotaXMLAutorizado = string.Empty
            };

            try
            {
                // There is no empty check here: a null reply makes Parse throw
                // ArgumentNullException and an empty one XmlException, and the catch below rewraps
                // both.
                XDocument doc = XDocument.Parse(_xmlRetornoServico, LoadOptions.None);
                XElement root = doc.Root;

                if (root == null)
                    throw new ApplicationException("Problemas ao ler xml retorno: Elemento Raiz não encontrado: " + _xmlRetornoServico);

                XElement mensagens = root.Element(XName.Get("ListaMensagemRetorno", xmlns));
                if (mensagens != null)
                {
                    var mensagensRetorno = mensagens.Elements(XName.Get("MensagemRetorno", xmlns));

                    if (mensagensRetorno != null)
                    {
                        retorno.Erro = true;
                        foreach (XElement mens in mensagensRetorno)
                        {
                            // Consecutive entries are not separated, so two messages give
                            // "...Correção: YCodigo: E2 ...".
                            retorno.MensagemRetorno = retorno.MensagemRetorno + "Codigo: " + mens.Element(XName.Get("Codigo", xmlns))?.Value + " ";
                            retorno.MensagemRetorno = retorno.MensagemRetorno + "Descrição: " + mens.Element(XName.Get("Mensagem", xmlns))?.Value + " ";
                            retorno.MensagemRetorno = retorno.MensagemRetorno + "Correção: " + mens.Element(XName.Get("Correcao", xmlns))?.Value;
                        }
                    }
                }
                else
                {
                    // Only the full namespaced path ListaNfse/CompNfse/Nfse/InfNfse counts. If any
                    // level is missing, the lot is left untouched and the result reports no error.
                    XElement listaNotas = root.Element(XName.Get("ListaNfse", xmlns));

                    if (listaNotas != null)
                    {
                        XElement nfse = listaNotas.Element(XName.Get("CompNfse", xmlns));
                        if (nfse != null)
                        {
                            XElement notaFiscal = nfse.Element(XName.Get("Nfse", xmlns));
                            if (notaFiscal != null)
                            {
                                XElement infNFse = notaFiscal.Element(XName.Get("InfNfse", xmlns));
                                if (infNFse != null)
                                {
                                    string _numNotaFiscal = infNFse.Element(XName.Get("Numero", xmlns))?.Value;
                                    string _codVerificacao = infNFse.Element(XName.Get("CodigoVerificacao", xmlns))?.Value;
                                    int _numeroNota = 0;
                                    if (!string.IsNullOrEmpty(_numNotaFiscal))
                                        int.TryParse(_numNotaFiscal.Substring(4, _numNotaFiscal.Length - 4), out _numeroNota);

                                    // Only the first note of the lot is updated, and First throws
                                    // when the list is empty.
                                    NotaFiscalServico _nf = lote.ListaDeNotasFiscaisServico.First();
                                    _nf.NumeroNota = _numeroNota;
                                    _nf.CodVerificacao = _codVerificacao;
                                    // Both XML fields receive the Nfse element rather than
                                    // CompNfse, serialized without formatting. The protocol is
                                    // cleared and the status set to Autorizada.
                                    _nf.NotaXmlAutorizado = notaFiscal.ToString(SaveOptions.DisableFormatting);
                                    _nf.NumeroProtocolo = string.Empty;
                                    _nf.RetNotaXmlAutorizado = notaFiscal.ToString(SaveOptions.DisableFormatting);
                                    _nf.StatusNota = StatusNota.Autorizada;
                                }
                            }
                        }
                    }
                }

                return retorno;
            }
            catch(Exception ex)
            {
                string mensagemTratada = TratarMensagensErro.TratarExcecoes(ex);
                throw new ApplicationException(mensagemTratada);
            }            
        }

        #endregion
    }
}
