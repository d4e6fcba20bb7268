/*
 * Cancels a service invoice through the SigISS web service client. The constructor keeps the
 * emitter, URL, certificate, proxy settings and a cancellation XML. CancelarNFse then runs the
 * call, which deserializes that XML, overwrites its credential fields from the emitter and sends
 * it. It then builds the result from the fields the call filled. The reply and the error list pass
 * between these two steps through instance fields, so the result reflects only the most recent
 * call on the instance.
 */
using System;
using System.IO;
using System.Net;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Serialization;
using MelleVik.Aplicacao.NFSe.WebSigISS;

namespace MelleVik.Aplicacao.NFSe.SigISS
{
    public class CancelamentoNFSeSigISS : ICancelamentoNFSe
    {
        private readonly X509Certificate2 _certificado;
        private readonly Emitente _emitente;
        private readonly string _urlWebService;
        private readonly int _tipoAmbiente;
        private readonly ConfiguracaoProxy _configProxy;

        private string _xmlCancelamento;
        /// <summary>
        /// Both fields are filled by CancelarNota in ProcessarCancelamento, the errors through its
        /// out parameter, and are read afterwards by ObterRetornoCancelamento and
        /// ObterDescricaoErros.
        /// </summary>
        private tcRetornoNota retCancelar;
        private tcEstruturaDescricaoErros[] descricaoErros;

        public CancelamentoNFSeSigISS(Emitente emitente, int tipoAmbiente, string urlWebService, X509Certificate2 certificado, ConfiguracaoProxy configProxy, string xmlCancelamento)
        {
            _tipoAmbiente = tipoAmbiente;
            _emitente = emitente;
            _urlWebService = urlWebService;
            _certificado = certificado;
            _configProxy = configProxy;
            _xmlCancelamento = xmlCancelamento;
        }

        public RetornoCancelamentoNFSe CancelarNFse()
        {
            ProcessarCancelamento();

            return ObterRetornoCancelamento();
        }

        private void ProcessarCancelamento()
        {
            try
            {
                using (var webService = new WebServiceSigISS())
                {
                    webService.Url = _urlWebService;

                    // A proxy is set only when settings exist and UsaProxy is true. Without a
                    // port, WebProxy(address, true) also bypasses the proxy for local addresses;
                    // with one, the address and PortaProxy are used.
                    if (_configProxy != null)
                    {
                        if (_configProxy.UsaProxy)
                        {
                            var credentials = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                            var proxy = !_configProxy.UsaPorta
                                            ? new WebProxy(_configProxy.Endereco.Trim(), true)
                                            : new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy);

                            // Credentials are attached only when authentication is required and
                            // the user name is not blank; otherwise the proxy is used without
                            // credentials.
                            if (_configProxy.RequerAutenticacao)
                                if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                    proxy.Credentials = credentials;

                            webService.Proxy = proxy;
                        }
                    }

                    // The certificate is attached to the client's certificate collection for the
                    // HTTPS request.
                    webService.ClientCertificates.Add(_certificado);
                    // ObterDadosCancelamento runs inside this try, so a bad cancellation XML or a
                    // non-numeric municipal registration also ends as the ApplicationException
                    // below.
                    retCancelar = webService.CancelarNota(ObterDadosCancelamento(), out descricaoErros);
                }
            }
            catch (Exception exception)
            {
                // Any failure becomes an ApplicationException carrying only the text built by
                // TratarMensagensErro; the original exception is not attached.
                string message = TratarMensagensErro.TratarExcecoes(exception);

                throw new ApplicationException(message);
            }
        }

        /// <summary>
        /// The stored XML must deserialize to a tcDadosCancelaNota root. Whatever ccm, cnpj and
        /// senha it held are then replaced from the emitter, with ccm parsed from
        /// InscricaoMunicipal, for example "12345" becoming 12345.
        /// </summary>
        private tcDadosCancelaNota ObterDadosCancelamento()
        {
            var retorno = new tcDadosCancelaNota();
            var serializer = new XmlSerializer(typeof(tcDadosCancelaNota));
            var tr = new StringReader(_xmlCancelamento);

            retorno = serializer.Deserialize(tr) as tcDadosCancelaNota;

            tr.Close();

            retorno.ccm = Convert.ToInt32(_emitente.InscricaoMunicipal);
            retorno.cnpj = _emitente.CNPJ;
            retorno.senha = _emitente.CodigoCSC;

            return retorno;
        }

        private RetornoCancelamentoNFSe ObterRetornoCancelamento()
        {
            var retCancelamento = new RetornoCancelamentoNFSe();
            retCancelamento.Data = DateTime.Now;
            retCancelamento.MensagemRetorno = ObterDescricaoErros();
            // A Resultado of 0 counts as failure and any other value as success. XmlRetorno is
            // empty either way, and the error text is filled in both cases.
            if (retCancelar.Resultado == 0)
            {
                retCancelamento.Sucesso = false;
                retCancelamento.XmlRetorno = string.Empty;
            }
            else
            {
                retCancelamento.Sucesso = true;
                retCancelamento.XmlRetorno = string.Empty;
            }

            return retCancelamento;
        }

        private string ObterDescricaoErros()
        {
            StringBuilder sbErros = new StringBuilder();

            if (descricaoErros != null)
            {
                foreach (var erro in descricaoErros)
                {
                    // Entries are appended with no separator between them, and any "<br>" in the
                    // service's descriptions becomes a line break.
                    sbErros.Append(String.Format("Nota: {0} - Processo: {1} - Descrição: {2}", erro.id,
                        erro.DescricaoProcesso, erro.DescricaoErro));
                }
                return sbErros.ToString().Replace("<br>", Environment.NewLine);
            }

            return string.Empty;
        }
    }
}
