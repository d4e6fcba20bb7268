/*
 * Checks whether the NF-e status service answers, then reads the status out of the stored reply.
 * The constructor binds the client to a URL and a certificate. VerificarStatusServico must run
 * first: it sends the request and stores the reply in xmlRetornoServico. Each reading method
 * parses that stored reply again on every call. The request body is XmlConsultaStatus when set;
 * otherwise it is generated from the emitter's schema version, the environment and the state.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Linq;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Aplicacao.Sefaz
{
    public class StatusServico
    {
        private readonly Emitente emitente;
        private readonly TipoAmbiente tipoAmbiente;
        private readonly X509Certificate2 certificadoX509;
        private SoapHttpClientProtocol servicoClient;
        private ConfiguracaoProxy proxy;

        private const string CStatServicoEmOperacao = "107";
        /// <summary>
        /// When this holds a non-empty string, it is sent instead of the generated body.
        /// </summary>
        public string XmlConsultaStatus { get; set; }

        private string xmlRetornoServico;


        public StatusServico(Emitente emitente, TipoAmbiente tipoAmbiente, X509Certificate2 certificadoX509, string urlWebService, ConfiguracaoProxy proxy)
        {
            this.emitente = emitente;
            this.tipoAmbiente = tipoAmbiente;
            this.certificadoX509 = certificadoX509;
            this.proxy = proxy;

            servicoClient = new FabricaWebService.FabricaWebService().ObterStatusServico(this.emitente.VersaoSchema, this.emitente.Estado, proxy);
            servicoClient.Url = urlWebService;

            // Any failure while adding the certificate is replaced by a fixed message, and the
            // original exception is not kept.
            try
            {
                servicoClient.ClientCertificates.Add(this.certificadoX509);
            }
            catch (Exception)
            {
                throw new Exception("Problema com o certificado digital, verifique-o e tente novamente.");
            }
        }

        public void VerificarStatusServico()
        {
            // This process-wide protocol choice is made here with the MDeConsultaCadastro service
            // type.
            ServicePointManager.SecurityProtocol = Util.DefinirProtocoloSeguranca(emitente, TipoWebService.MDeConsultaCadastro);

            XmlNode retorno = null;

            // This method has no catch, so network and SOAP exceptions reach the caller
            // unreworded. Only v400 and v310 are handled. Any other version, or a v310 client of
            // none of the three listed types, leaves retorno null and raises the
            // ApplicationException below.
            switch (emitente.VersaoSchema)
            {
                case VersaoSchema.v400:
                    retorno = ((V4_StatusServico.NFeStatusServico4)servicoClient).nfeStatusServicoNF(Util.GetXmlStringAs_XmlNode(DadosMensagem()));
                    break;
                case VersaoSchema.v310:
                    if (servicoClient is V3_StatusServico.NfeStatusServico3)
                    {
                        retorno = ((V3_StatusServico.NfeStatusServico3)servicoClient).nfeStatusServicoNF(Util.GetXmlStringAs_XmlNode(DadosMensagem()));
                    }
                    else if (servicoClient is V3BA_StatusServico.NfeStatusServico)
                    {
                        retorno = ((V3BA_StatusServico.NfeStatusServico)servicoClient).nfeStatusServicoNF(Util.GetXmlStringAs_XmlNode(DadosMensagem()));
                    }
                    else if (servicoClient is V2_StatusServico.NfeStatusServico2)
                    {
                        retorno = ((V2_StatusServico.NfeStatusServico2)servicoClient).nfeStatusServicoNF2(Util.GetXmlStringAs_XmlNode(DadosMensagem()));
                    }
                    break;
            }

            if (retorno != null && retorno.OuterXml != null)
            {
                xmlRetornoServico = retorno.OuterXml;
            }
            else
            {
                throw new ApplicationException(string.Format("O Sefaz não retornou o XML da Consulta do Status do Serviço."));
            }
        }

        public bool ServicoEmOperacao()
        {
            var cstat = LeituraRetornoStatus();
            // Returns true only for cStat "107". If cStat or xMotivo is missing, element 0 is null
            // and the result is false.
            return cstat[0] == CStatServicoEmOperacao;
        }


        public RetornoStatusServico VerificarRetorno()
        {
            return LeituraRetornoStatusServico();

        }

        public string VerificarCstat()
        {
            var cstat = LeituraRetornoStatus();
            // For example, cStat 107 with xMotivo "Servico em Operacao" gives "cStat=107
            // xMotivo=Servico em Operacao".
            return string.Format("cStat={0} xMotivo={1}", cstat[0], cstat[1]);
        }

        public string MensagemServicoComProblemas()
        {
            var cstat = LeituraRetornoStatus();
            return string.Format("Serviço com Problemas: cStat={0}, xMotivo={1}", cstat[0], cstat[1]);
        }

        /// <summary>
        /// Returns an array of cStat then xMotivo; both stay null unless both elements are present.
        /// If this is called before VerificarStatusServico, xmlRetornoServico is null,
        /// XDocument.Parse throws, and the caller gets an ApplicationException.
        /// </summary>
        private string[] LeituraRetornoStatus()
        {
            try
            {
                var cstat = new string[2];

                var xd = XDocument.Parse(xmlRetornoServico);
                var elemento = xd.Root;
                if (elemento != null)
                {
                    var xMotivo = elemento.Element("{http://www.portalfiscal.inf.br/nfe}xMotivo");
                    var cStatus = elemento.Element("{http://www.portalfiscal.inf.br/nfe}cStat");

                    if (cStatus != null && xMotivo != null)
                    {
                        cstat[0] = cStatus.Value;
                        cstat[1] = xMotivo.Value;
                    }
                }

                return cstat;
            }
            catch (Exception excecao)
            {
                throw new ApplicationException(string.Format("Erro ao verificar status do serviço: {0}", excecao.Message));
            }
        }

        /// <summary>
        /// Cstat and MensagemRetorno are filled only when both cStat and xMotivo exist. A missing
        /// dhRecbto leaves DataProcessamento at its default, DateTime.MinValue, the same value an
        /// empty one gives.
        /// </summary>
        private RetornoStatusServico LeituraRetornoStatusServico()
        {

            var retorno = new RetornoStatusServico();

            try
            {
                var xd = XDocument.Parse(xmlRetornoServico);
                var elemento = xd.Root;

                if (elemento != null)
                {
                    var xMotivo = elemento.Element("{http://www.portalfiscal.inf.br/nfe}xMotivo");
                    var cStatus = elemento.Element("{http://www.portalfiscal.inf.br/nfe}cStat");
                    var dataRetorno = elemento.Element(XName.Get("dhRecbto", "http://www.portalfiscal.inf.br/nfe"));

                    if (cStatus != null && xMotivo != null)
                    {
                        retorno.Cstat = cStatus.Value;
                        retorno.MensagemRetorno = xMotivo.Value;
                    }

                    if (dataRetorno != null)
                    {
                        // Convert.ToDateTime parses with the current culture. A value it cannot
                        // read throws, and the catch below reports it as an ApplicationException.
                        retorno.DataProcessamento = !string.IsNullOrEmpty(dataRetorno.Value) ? Convert.ToDateTime(dataRetorno.Value) : DateTime.MinValue;
                    }

                }
                return retorno;
            }
            catch (Exception excecao)
            {
                throw new ApplicationException(string.Format("Erro ao verificar status do serviço: {0}", excecao.Message));

            }
        }

        private string DadosMensagem()
        {
            // Both a null and an empty XmlConsultaStatus fall back to the generated message.
            return !string.IsNullOrEmpty(XmlConsultaStatus) ? XmlConsultaStatus : GeraXmlConsulta();
        }

        private string GeraXmlConsulta()
        {
            var versaoServico = string.Empty;

            // A schema version with no case leaves the versao attribute empty.
            switch (emitente.VersaoSchema)
            {
                case VersaoSchema.v200:
                    versaoServico = "2.00";
                    break;
                case VersaoSchema.v310:
                    versaoServico = "3.10";
                    break;
                case VersaoSchema.v400:
                    versaoServico = "4.00";
                    break;
            }

            var sb = new StringBuilder();
            sb.Append(@"<?xml version=""1.0"" encoding=""UTF-8""?>");
            sb.Append(@"<consStatServ xmlns=""http://www.portalfiscal.inf.br/nfe"" versao=""" + versaoServico + @""">");
            // tpAmb is the enum's numeric value and cUF is whatever Util.ObtemCodEstadoIbge
            // returns for the state. For example, with v400 the root reads versao="4.00".
            sb.Append(string.Format("<tpAmb>{0}</tpAmb>", (int)tipoAmbiente));
            sb.Append(string.Format("<cUF>{0}</cUF>", Util.ObtemCodEstadoIbge(emitente.Estado)));
            sb.Append("<xServ>STATUS</xServ>");
            sb.Append(@"</consStatServ>");
            var str = sb.ToString();
            return str;
        }
    }
    /// <summary>
    /// Holds the values read from a status reply; Cstat stays null when cStat or xMotivo is absent.
    /// </summary>
    public class RetornoStatusServico
    {
        public string Cstat { get; set; }
        public string MensagemRetorno { get; set; }
        public DateTime DataProcessamento { get; set; }
    }
}
