/*
 * Sends an RPS lot to an IssIntegra NFSe web service and turns the reply into a
 * RetornoEnvioLoteNFSe. TransmitirEnviarLote wraps the lot's prepared XML in a RecepcionarLoteRps
 * SOAP envelope, POSTs it with the client certificate and stores the parsed reply in the
 * enviarLoteResposta field. ObterRetornoIssIntegra then reads that field, so a communication must
 * have run first. A SOAP Fault found in an inner exception is stored in the same field instead of
 * being thrown, so it reaches the caller as a returned result with Erro set.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.WSIssIntegra;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;

namespace MelleVik.Aplicacao.NFSe.IssIntegra
{
	public class EnvioLoteIssIntegra : IEnvioLote
	{
		private readonly X509Certificate2 _certificado;
		private readonly string _urlWebService;
		private readonly int _tipoAmbiente;
		private readonly TipoAmbiente TipoAmbiente;
		private readonly ConfiguracaoProxy _configProxy;
		private readonly EnumTipoSistema _tipoSistema;
		private const string xmlns = "https://passos-mg.issintegra.com.br/webservices/abrasf/api";

		private EnviarLoteRpsEnvio enviarLote;
		/// <summary>
		/// Set by ObterEnvioLoteRpsResposta from a normal reply or by TratarInnerException from a
		/// Fault. ObterRetornoIssIntegra reads it.
		/// </summary>
		private EnviarLoteRpsResposta enviarLoteResposta;

		public EnvioLoteIssIntegra(int tipoAmbiente, string urlWebService,
			X509Certificate2 certificado, ConfiguracaoProxy configProxy, EnumTipoSistema tipoSistema)
		{
			_tipoAmbiente = tipoAmbiente;
			_urlWebService = urlWebService;
			_certificado = certificado;
			_configProxy = configProxy;
			_tipoSistema = tipoSistema;

			TipoAmbiente = (TipoAmbiente)tipoAmbiente;
		}

		/// <summary>
		/// Failures arrive as ApplicationException, with this method's prefix added to a message
		/// that is already wrapped.
		/// </summary>
		public RetornoEnvioLoteNFSe TransmitirEnviarLote(TipoProcessamento tipoProcessamento, LoteNFSe lote)
		{
			try
			{
				ComunicarWebServiceEnvioIssIntegra(lote);
				return ObterRetornoIssIntegra();
			}
			catch (Exception ex)
			{
				throw new ApplicationException("Ocorreram problemas 'TransmitirEnviarLote' ao enviar o rps. \n Mensagem: " + ex.Message);
			}
		}

		private void ComunicarWebServiceEnvioIssIntegra(LoteNFSe lote)
		{
			try
			{
				var webRequest = CriarWebRequest();

				#region Monta o XML que será enviado

				var xm = new StringBuilder();
				xm.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
				xm.AppendLine("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"");
				xm.AppendLine("xmlns:api=\"https://passos-mg.issintegra.com.br/webservices/abrasf/api\">");
				xm.AppendLine("<soap:Body>");
				xm.AppendLine("<api:RecepcionarLoteRps>");
				// XmlLoteGerado is inserted as is, so it must be a well-formed element without its
				// own XML declaration for LoadXml to accept the envelope.
				xm.AppendLine(lote.XmlLoteGerado);
				xm.AppendLine("</api:RecepcionarLoteRps>");
				xm.AppendLine("</soap:Body>");
				xm.AppendLine("</soap:Envelope>");

				#endregion

				var doc = new XmlDocument();
				doc.LoadXml(xm.ToString());

				using (Stream stream = webRequest.GetRequestStream())
				{
					doc.Save(stream);
				}

				try
				{
					using (var webResponse = webRequest.GetResponse())
					{
						using (var rd = new StreamReader(webResponse.GetResponseStream()))
						{
							var result = rd.ReadToEnd();
							this.ObterEnvioLoteRpsResposta(result);
						}
					}
				}
				catch (Exception ex)
				{
					// A recognised Fault is not thrown here. Execution falls through, the method
					// returns normally, and ObterRetornoIssIntegra reads the Fault that
					// TratarInnerException stored.
					if (ex.InnerException != null)
					{
						var exception = this.TratarExcecao(ex);
						bool tratada = this.TratarInnerException(exception);

						if (!tratada)
							throw new Exception(ex.Message + " - " + ex.InnerException.Message);
					}
					else
					{
						throw ex;
					}
				}
			}
			catch (Exception ex)
			{
				var mensagemErro = TratarMensagensErro.TratarExcecoes(ex);

				throw new ApplicationException(mensagemErro);
			}
		}

		/// <summary>
		/// Same request setup as in the query class. It also resets the process-wide
		/// ServicePointManager.SecurityProtocol on each call.
		/// </summary>
		private HttpWebRequest CriarWebRequest()
		{
			ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.MelleVik);
			var webRequest = (HttpWebRequest)WebRequest.Create(_urlWebService);
			webRequest.Headers.Add("SoapAction", _urlWebService);
			webRequest.ContentType = "text/xml;charset=\"utf-8\"";
			webRequest.Accept = "text/xml";
			webRequest.Method = "POST";
			webRequest.ClientCertificates.Add(_certificado);

			return webRequest;
		}

		public RetornoEnvioLoteNFSe TransmitirGerarNota(LoteNFSe lote)
		{
			throw new NotImplementedException("NFSe Padrão IssIntegra não poussi Gerar NFSe");
		}

        /// <summary>
        /// Copies the stored reply into a new result. Only an empty or missing Protocolo sets Erro,
        /// so a reply carrying both a protocol and a message still counts as success. Example:
        /// Codigo E1, Mensagem X and Correcao Y give "Código: E1 - Descrição: X - Correção: Y".
        /// Appending with += to the initial null starts the text cleanly.
        /// </summary>
        public RetornoEnvioLoteNFSe ObterRetornoIssIntegra()
        {
            var retorno = new RetornoEnvioLoteNFSe();

            if (enviarLoteResposta.ListaMensagemRetorno != null)
            {
                var mensagemRetorno = enviarLoteResposta.ListaMensagemRetorno.MensagemRetorno;
                retorno.MensagemRetorno += "Código: " + mensagemRetorno.Codigo + " - ";
                retorno.MensagemRetorno += "Descrição: " + mensagemRetorno.Mensagem + " - ";
                retorno.MensagemRetorno += "Correção: " + mensagemRetorno.Correcao;
            }
                       

            if (!string.IsNullOrEmpty(enviarLoteResposta.Protocolo))
                retorno.Protocolo = enviarLoteResposta.Protocolo;
            else
                retorno.Erro = true;

            return retorno;
        }

        /// <summary>
        /// Deserialises xmlLote into the enviarLote field with XmlSerializer. If that fails and
        /// there is an inner exception, its message is appended after a hyphen before rethrowing.
        /// </summary>
        public void SetarEnvioLoteRps(string xmlLote)
        {
            try
            {
                var sz = new XmlSerializer(typeof(EnviarLoteRpsEnvio));
                var tr = new StringReader(xmlLote);
                enviarLote = sz.Deserialize(tr) as EnviarLoteRpsEnvio;
                tr.Close();
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                    throw new Exception(ex.Message + "-" + ex.InnerException.Message);
                else
                    throw ex;
            }
        }

        /// <summary>
        /// Parses a normal reply. The response element is looked for first in the environment's urn
        /// namespace and then with no namespace; in the second case its children are also read
        /// without a namespace. Only the first MensagemRetorno is kept, and ListaMensagemRetorno
        /// becomes null when there is none. With no Body, the field is left as it was.
        /// </summary>
        private void ObterEnvioLoteRpsResposta(string result)
		{
			string soapNS = "http://schemas.xmlsoap.org/soap/envelope/";
			string xmlns = string.Empty;

			if (this.TipoAmbiente == TipoAmbiente.Homologacao)
				xmlns = "urn:IssIntelHomologacao";
			else
				xmlns = "urn:IssIntel";

			var doc = XDocument.Parse(result);
			var envelope = doc.Root;

			var body = envelope.Element(XName.Get("Body", soapNS));

            if (body != null)
            {
                var enviarLoteResposta = body.Element(XName.Get("EnviarLoteRpsResposta", xmlns));

                if (enviarLoteResposta == null)
                {
                    enviarLoteResposta = body.Element(XName.Get("EnviarLoteRpsResposta"));
                    if (enviarLoteResposta != null)
                        xmlns = string.Empty;
                }

                var numeroLote = enviarLoteResposta.Element(XName.Get("NumeroLote", xmlns));
                var dataRecebimento = enviarLoteResposta.Element(XName.Get("DataRecebimento", xmlns));
                var protocolo = enviarLoteResposta.Element(XName.Get("Protocolo", xmlns));
                var listaMensagem = enviarLoteResposta.Elements(XName.Get("ListaMensagemRetorno", xmlns));
                var mensagem = listaMensagem.Elements(XName.Get("MensagemRetorno", xmlns)).FirstOrDefault();
                var data = DateTime.Now;
                // A missing or unreadable DataRecebimento makes TryParse write DateTime.MinValue
                // into data.
                DateTime.TryParse(dataRecebimento?.Value, out data);

                this.enviarLoteResposta = new EnviarLoteRpsResposta
                {
                    DataRecebimento = data,
                    NumeroLote = numeroLote?.Value,
                    Protocolo = protocolo?.Value,
                    ListaMensagemRetorno = mensagem == null ? null : new EnviarLoteRpsRespostaListaMensagemRetorno
                    {
                        MensagemRetorno = new tcMensagemRetorno
                        {
                            Codigo = mensagem.Element(XName.Get("Codigo", xmlns))?.Value,
                            Mensagem = mensagem.Element(XName.Get("Mensagem", xmlns))?.Value,
                            Correcao = mensagem.Element(XName.Get("Correcao", xmlns))?.Value
                        }
                    }
                };
            }
        }

		/// <summary>
		/// Same Fault detection as in the query class, but the XML is cut from "&lt;?xml" to the
		/// first "'.". On success, Code, Reason and Detail become Codigo, Mensagem and Correcao of
		/// a reply with an empty Protocolo, which ObterRetornoIssIntegra turns into Erro true. If
		/// "'." is absent or comes before "&lt;?xml", the length is negative and Substring throws
		/// outside the try.
		/// </summary>
		private bool TratarInnerException(string mensagem)
		{
			if (!mensagem.Contains("<?xml"))
				return false;

			string soapNS = "http://schemas.xmlsoap.org/soap/envelope/";
			string xmlns = TipoAmbiente == TipoAmbiente.Homologacao ? "urn:IssIntelHomologacao" : "urn:IssIntel";

			int index = mensagem.IndexOf("<?xml");
			int lastIndex = mensagem.IndexOf("'.");
			int length = lastIndex - index;
			var msgRetorno = mensagem.Substring(index, length);

			try
			{
				var doc = XDocument.Parse(msgRetorno);
				var envelope = doc.Root;

				var body = envelope.Element(XName.Get("Body", soapNS));
				if (body == null) return false;

				var retorno = body.Element(XName.Get("Fault", xmlns));
				if (retorno == null) return false;

				var code = retorno.Element(XName.Get("Code", xmlns));
				var reason = retorno.Element(XName.Get("Reason", xmlns));
				var detail = retorno.Element(XName.Get("Detail", xmlns));

				this.enviarLoteResposta = new EnviarLoteRpsResposta
				{
					DataRecebimento = DateTime.Now,
					NumeroLote = string.Empty,
					Protocolo = string.Empty,
					ListaMensagemRetorno = new EnviarLoteRpsRespostaListaMensagemRetorno
					{
						MensagemRetorno = new tcMensagemRetorno
						{
							Codigo = code?.Value,
							Mensagem = reason?.Value,
							Correcao = detail?.Value
						}
					}
				};
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Gives the outer message, then the innermost message, or the outer message again when
		/// nothing is nested.
		/// </summary>
		private string TratarExcecao(Exception exception)
		{
			var sb = new StringBuilder();
			sb.AppendLine(exception.Message);
			if (exception.InnerException != null)
				sb.AppendLine(this.ObterTodasInnerException(exception.InnerException));
			else
				sb.AppendLine(exception.Message);

			return sb.ToString();
		}

		/// <summary>
		/// Returns only the deepest message in the chain.
		/// </summary>
		private string ObterTodasInnerException(Exception exception)
		{
			var dados = string.Empty;
			if (exception.InnerException != null)
				dados = this.ObterTodasInnerException(exception.InnerException);
			else
				dados = exception.Message;

			return dados;
		}
	}
}
