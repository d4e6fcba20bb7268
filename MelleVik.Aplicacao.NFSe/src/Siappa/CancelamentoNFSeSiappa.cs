/*
 * Cancels a Siappa NFSe through a SOAP client. The caller sets the access password with
 * SetarSenhaAcesso, then calls ConverteXmlCancelaNFSePadrao to turn the HostNFe-namespace cancel
 * XML into the request object. CancelarNFse then sends that object and turns the response into a
 * RetornoCancelamentoNFSe. The request, the raw response and the result are held in fields between
 * these calls, so the order matters: the password is copied into the request when the request is
 * built, and CancelarNFse sends whatever request the last conversion produced.
 */
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.WSSiappaCancelarNFSe;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace MelleVik.Aplicacao.NFSe.Siappa
{
    public class CancelamentoNFSeSiappa : ICancelamentoNFSe, IConverteXmlCancelaNFSeXmlPadrao, ICancelamentoSiappa
    {
        /// <summary>
        /// Request built by ConverteXmlCancelaNFSePadrao and sent by ComunicarWebService; it stays
        /// null until a conversion reaches its final assignment.
        /// </summary>
        private sdt_ws_002_in_canc_nfse_x_pnfse cancelamento;
        /// <summary>
        /// Web service response, read by ObterRetornoCancelamento right after the call.
        /// </summary>
        private sdt_ws_002_out_canc_nfse_x_pnfse retorno;
        /// <summary>
        /// Result handed back by CancelarNFse; it is rebuilt from each response.
        /// </summary>
        private RetornoCancelamentoNFSe retornoCancelamento;
        /// <summary>
        /// Copied into the request at conversion time, so it must be set beforehand to take effect.
        /// </summary>
        private string senha_acesso;

        /// <summary>
        /// Client certificate attached to the SOAP call.
        /// </summary>
        private readonly X509Certificate2 _certificado;
        private readonly string _urlWebService;
        private readonly int _tipoAmbiente;
        /// <summary>
        /// When this is null or UsaProxy is false, no proxy is assigned to the client.
        /// </summary>
        private readonly ConfiguracaoProxy _configProxy;
        private readonly Emitente _emitente;

        public CancelamentoNFSeSiappa(Emitente emitente, int tipoAmbiente, string urlWebService, X509Certificate2 certificado, ConfiguracaoProxy configProxy)                    
        {
            _emitente = emitente;
            _tipoAmbiente = tipoAmbiente;
            _urlWebService = urlWebService;
            _certificado = certificado;
            _configProxy = configProxy;
        }

        /// <summary>
        /// Runs the call and then the parsing. Any failure in either step comes back as an
        /// ApplicationException carrying only the inner message, including a missing request or a
        /// null status field.
        /// </summary>
        public RetornoCancelamentoNFSe CancelarNFse()
        {
            try
            {
                ComunicarWebService();
                ObterRetornoCancelamento();
                return retornoCancelamento;
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Ocorreram problemas ao Cancelar NFSe: 'CancelarNfse'. \n Mensagem: " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the current request over SOAP with the configured URL, optional proxy and client
        /// certificate, and stores the response in retorno.
        /// </summary>
        void ComunicarWebService()
        {
            try
            {

                // Registers a process-wide validation handler that accepts the server certificate
                // only when the TLS handshake reported no policy errors.
                ServicePointManager.ServerCertificateValidationCallback += (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) => { return sslPolicyErrors == SslPolicyErrors.None;};

                using (var servico = new ws_cancela_nfse_x_pnfse())
                {
                    servico.Url = _urlWebService;
                    // A proxy is built only when a configuration exists and UsaProxy is set.
                    if (_configProxy != null && _configProxy.UsaProxy)
                    {
                        var credenciais = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);
                        // With UsaPorta, the address and PortaProxy are used; otherwise the
                        // address alone is used, with local addresses bypassing the proxy.
                        IWebProxy oProxy = _configProxy.UsaPorta
                            ? new WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy)
                            : new WebProxy(_configProxy.Endereco.Trim(), true);

                        // Credentials are attached only when authentication is required and the
                        // user name has non-whitespace content; a password alone is not enough.
                        if (_configProxy.RequerAutenticacao)
                            if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                oProxy.Credentials = credenciais;

                        servico.Proxy = oProxy;
                    }

                    servico.ClientCertificates.Add(_certificado);
                    // Executes the cancel with the request built earlier; the using block disposes
                    // the client once the response is stored.
                    retorno = servico.Execute(cancelamento);
                }

            }

            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Serializes the typed response back to XML so the raw return can be kept, then maps its
        /// status to success or failure.
        /// </summary>
        void ObterRetornoCancelamento()
        {
            XmlSerializer ser = new XmlSerializer(retorno.GetType());
            StringWriter sw = new StringWriter();
            ser.Serialize(sw, retorno);

            // Parsing the serialized text and taking the root leaves the XML declaration out of
            // XmlRetorno.
            var doc = XDocument.Parse(sw.ToString());
            var nccom_itau = doc.Root.ToString();

            sw.Close();

            // Starts as a failure stamped with the local time; only the status check below can set
            // Sucesso to true.
            retornoCancelamento = new RetornoCancelamentoNFSe()
            {
                Sucesso = false,
                Data = DateTime.Now,
                XmlRetorno = nccom_itau
            };

            // A status of "N", in either case, means rejection, and every other non-null value
            // counts as success. A null status throws and surfaces through CancelarNFse.
            if(retorno.ws_002_out_status_retorno.ToUpper().Equals("N"))
            {
                // MensagemRetorno starts unset, and the two parts are appended with no separator:
                // code 12 and message X give "Código: 12Mensagem: X".
                retornoCancelamento.MensagemRetorno += string.Format("Código: {0}", retorno.ws_002_out_codigo_retorno);
                retornoCancelamento.MensagemRetorno += "Mensagem: " + retorno.ws_002_out_msg_retorno;
            }
            else
            {
                retornoCancelamento.Sucesso = true;
                retornoCancelamento.MensagemRetorno = retorno.ws_002_out_msg_retorno;
            }
        }

        /// <summary>
        /// Pedido, InfPedidoCancelamento, IdentificacaoNfse and Ixvinia_Siappa are required, all
        /// in the HostNFe namespace. Every failure is rethrown as ApplicationException with the
        /// full input XML appended.
        /// </summary>
        public void ConverteXmlCancelaNFSePadrao(string _xmlCancelaPadrao, int _anoEmissao)
        {
            try
            {
                // All elements are looked up in this one namespace, so unqualified or differently
                // qualified elements count as absent.
                var nameSpace = "http://www.ixvinia.com.br/HostNFe";

                var doc = XDocument.Parse(_xmlCancelaPadrao);
                var raiz = doc.Root;

                if (raiz == null)
                    throw new ApplicationException("Elemento Raiz inexistente no cancelamento: " + _xmlCancelaPadrao);

                var pedido = raiz.Element(XName.Get("Pedido", nameSpace));
                if (pedido == null)
                    throw new ApplicationException("Elemento Pedido não encontrado: " + _xmlCancelaPadrao);

                var infPedCanc = pedido.Element(XName.Get("InfPedidoCancelamento", nameSpace));
                if (infPedCanc == null)
                    throw new ApplicationException("Elemento InfPedidoCancelamento não encontrado: " + _xmlCancelaPadrao);

                var idnfse = infPedCanc.Element(XName.Get("IdentificacaoNfse", nameSpace));
                if (idnfse == null)
                    throw new ApplicationException("Elemento IdentificacaoNfse não encontrado: " + _xmlCancelaPadrao);

                // Ixvinia_Siappa is read as a child of InfPedidoCancelamento, alongside
                // IdentificacaoNfse rather than inside it.
                var elIxviniaSiappa = infPedCanc.Element(XName.Get("Ixvinia_Siappa", nameSpace));
                if (elIxviniaSiappa == null)
                    throw new ApplicationException("Elemento Ixvinia_Siappa não encontrado: " + _xmlCancelaPadrao);

                // Numero and InscricaoMunicipal may be missing here; they fall back to zero below.
                var numero = idnfse.Element(XName.Get("Numero", nameSpace));
                var CpfCnpj = idnfse.Element(XName.Get("CpfCnpj", nameSpace));
                var inscMun = idnfse.Element(XName.Get("InscricaoMunicipal", nameSpace));
                var codMunicipio = idnfse.Element(XName.Get("CodigoMunicipio", nameSpace));

                var ixviniaBlocoSeq = elIxviniaSiappa.Element(XName.Get("Ixvinia_BlocoSeq", nameSpace));
                var ixviniaDetSeq = elIxviniaSiappa.Element(XName.Get("Ixvinia_DetSeq", nameSpace));
                var ixviniaCodValPreNota = elIxviniaSiappa.Element(XName.Get("Ixvinia_CodValPreNota", nameSpace));
                var ixviniaCodEspecie = elIxviniaSiappa.Element(XName.Get("Ixvinia_CodEspecie", nameSpace));
                var ixviniaCodAtividade = elIxviniaSiappa.Element(XName.Get("Ixvinia_CodAtividade", nameSpace));
                var ixviniaCodValidacao = elIxviniaSiappa.Element(XName.Get("Ixvinia_CodValidacao", nameSpace));
                var ixviniaMesApuracao = elIxviniaSiappa.Element(XName.Get("Ixvinia_MesApuracao", nameSpace));
                var ixviniaAnoApuracao = elIxviniaSiappa.Element(XName.Get("Ixvinia_AnoApuracao", nameSpace));
                var ixviniaOpcaoExec = elIxviniaSiappa.Element(XName.Get("Ixvinia_OpcaoExecucao", nameSpace));
                var cnpj = CpfCnpj.Element(XName.Get("Cnpj", nameSpace));
                var cpf = CpfCnpj.Element(XName.Get("Cpf", nameSpace));

                // Each TryParse leaves zero when the element is missing or its text does not fit
                // the target type. For example, an Ixvinia_MesApuracao of "300" overflows sbyte
                // and becomes 0, so bad numbers reach the service as zeros rather than failing
                // here.
                Int32.TryParse(inscMun?.Value, out var inscMuni);
                Int32.TryParse(ixviniaBlocoSeq?.Value, out var blocoSeq);
                Int32.TryParse(ixviniaDetSeq?.Value, out var detSeq);
                Int64.TryParse(numero?.Value, out var nfNum);
                short.TryParse(ixviniaCodEspecie?.Value, out var codEspecie);
                short.TryParse(ixviniaCodAtividade?.Value, out var codAtiv);
                sbyte.TryParse(ixviniaMesApuracao?.Value, out var mesApur);
                short.TryParse(ixviniaAnoApuracao?.Value, out var anoApur);
                // Only an Ixvinia_OpcaoExecucao of exactly 1 maps to "D" in the request; 0, 2, a
                // missing element or non-numeric text all map to "T".
                short.TryParse(ixviniaOpcaoExec?.Value, out var opcaoExec);

                // CpfCnpj, Ixvinia_CodValPreNota and Ixvinia_CodValidacao must exist, and Cnpj
                // must exist when Cpf is absent; otherwise a NullReferenceException ends in the
                // wrapped ApplicationException. Cpf wins when both are present.
                cancelamento = new sdt_ws_002_in_canc_nfse_x_pnfse
                {
                    ws_002_in_prest_insc_seq = inscMuni,
                    ws_002_in_prest_cnpj = (cpf != null) ? cpf.Value : cnpj.Value,
                    ws_002_in_pnfse_senha = senha_acesso,
                    ws_002_in_pnfse_bloco_seq = blocoSeq,
                    ws_002_in_pnfse_det_seq = detSeq,
                    ws_002_in_pnfse_det_cod_val = ixviniaCodValPreNota.Value,
                    ws_002_in_nfse_numero = nfNum,
                    ws_002_in_nfse_codigo_especie = codEspecie,
                    ws_002_in_nfse_cod_atividade = codAtiv,
                    ws_002_in_nfse_codigo_validacao = ixviniaCodValidacao.Value,
                    ws_002_in_nfse_mes_p_a = mesApur,
                    ws_002_in_nfse_ano_p_a = anoApur,
                    ws_002_in_opcao_execucao = (opcaoExec == 1) ? "D" : "T"
                };


            }

            catch (Exception ex)
            {
                throw new ApplicationException("Erro ao montar XML padrão SIAPPA de Cancelamento: " + ex.Message + " - XmlPadrão: " + _xmlCancelaPadrao);
            }
        }

        /// <summary>
        /// Must be called before ConverteXmlCancelaNFSePadrao; calling it afterwards does not
        /// change a request that is already built.
        /// </summary>
        public void SetarSenhaAcesso(string _senha)
        {
            senha_acesso = _senha;
        }
    }
}
