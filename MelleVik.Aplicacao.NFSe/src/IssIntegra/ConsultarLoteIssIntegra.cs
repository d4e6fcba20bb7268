/*
 * Queries an IssIntegra NFSe web service about an RPS lot sent earlier, asking either for its
 * notes or for its processing status. A caller first builds the request body with
 * ObterXmlConsultaLote or ObterXmlConsultaSituacaoLote from the emitter's CNPJ, its municipal
 * registration and the protocol. The caller then passes that body to ConsultarLoteXML or
 * ConsultarSituacaoLote, which wrap it in a SOAP envelope, POST it with the client certificate,
 * parse the reply into the shared RetornoConsulta field and return that field. Replies are read in
 * the urn:IssIntelHomologacao or urn:IssIntel namespace, chosen by environment, not in the api
 * namespace that the request uses.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;

namespace MelleVik.Aplicacao.NFSe.IssIntegra
{
	public class ConsultarLoteIssIntegra : IConsultaLoteXML, IConsultaLoteXmlIssIntegra
    {
        private const string xmlns = "https://passos-mg.issintegra.com.br/webservices/abrasf/api";

        private readonly int _tipoAmbiente;
        private readonly string _urlWebService;
        private readonly X509Certificate2 _certificateX509;
        private readonly Certificado _certificado;
        private readonly ConfiguracaoProxy _configProxy;
        private readonly Emitente _emitente;
        private string _numeroRecibo;
        /// <summary>
        /// Cast once from the int the constructor receives. The response parsers and
        /// TratarInnerException choose the response namespace from it.
        /// </summary>
        private readonly TipoAmbiente TipoAmbiente;
        /// <summary>
        /// Each parse replaces it with a fresh instance, and the two public query methods read it
        /// right after their call.
        /// </summary>
        private RetornoConsultaLoteNFSe RetornoConsulta;
        private string CodIbgePrestador;

        public ConsultarLoteIssIntegra(Emitente emitente, int tipoAmbiente, string urlWebService,
            X509Certificate2 certificado, ConfiguracaoProxy configProxy)
        {
            _tipoAmbiente = tipoAmbiente;
            TipoAmbiente = (TipoAmbiente)tipoAmbiente;
            _urlWebService = urlWebService;
            _certificateX509 = certificado;
            _configProxy = configProxy;
            _emitente = emitente;
            _numeroRecibo = string.Empty;
            CodIbgePrestador = string.Empty;

            // Only the emitter's first certificate is kept here, or null when the list is empty.
            // Requests present the X509Certificate2 passed to the constructor.
            _certificado = _emitente.ListaDeCertificados.FirstOrDefault();

        }

        /// <summary>
        /// Returns whatever RetornoConsulta holds after the call. A recognised SOAP Fault is
        /// thrown like any other failure, so no earlier result is returned for it.
        /// </summary>
        public RetornoConsultaLoteNFSe ConsultarLoteXML(string xmlConsultaLote)
		{
            try
            {
                ComunicarWebServiceConsultaLote(xmlConsultaLote);

                return RetornoConsulta;
            }
            catch (Exception e)
            {
                throw new ApplicationException("Ocorreram problemas na consulta do Lote: " + e.Message);
			}
		}

		/// <summary>
		/// Same flow as ConsultarLoteXML, but for the status operation. A failure that was already
		/// wrapped inside is wrapped again with the status-specific prefix.
		/// </summary>
		public RetornoConsultaLoteNFSe ConsultarSituacaoLote(string xmlConsulta)
		{
			try
			{
				ComunicarWebServiceSituacaoLote(xmlConsulta);

				return RetornoConsulta;
			}
			catch (Exception e)
			{
				throw new ApplicationException("Ocorreram problemas na consulta da situação do Lote: " + e.Message);
			}
		}

		/// <summary>
		/// Builds the ConsultarLoteRps SOAP request around xmlConsulta, sends it and parses the
		/// reply into RetornoConsulta. Errors pass through two layers. The inner catch recasts
		/// failures from the response call. The outer catch passes every exception, including
		/// those, through TratarMensagensErro.TratarExcecoes and throws the result as
		/// ApplicationException.
		/// </summary>
		public void ComunicarWebServiceConsultaLote(string xmlConsulta)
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
				xm.AppendLine("<api:ConsultarLoteRps>");
                // xmlConsulta is inserted as is, so it must be a well-formed fragment without its
                // own XML declaration, or LoadXml below throws.
                xm.Append(xmlConsulta);
				xm.AppendLine("</api:ConsultarLoteRps>");
				xm.AppendLine("</soap:Body>");
				xm.AppendLine("</soap:Envelope>");

				#endregion

				var doc = new XmlDocument();
				// Loading into XmlDocument checks that the envelope is well formed before anything
				// is sent. doc.Save then writes it to the request stream.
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
                            this.ObterRespostaConsultaLote(result);
						}
					}
				}
				catch (Exception ex)
				{
					// Only exceptions with an inner exception go to TratarInnerException. When it
					// recognises a Fault, the Fault text is thrown instead of a parsed response.
					if (ex.InnerException != null)
					{
						// TratarExcecao yields the outer message plus the innermost one, and
						// TratarInnerException searches that text for an XML document.
						var exception = TratarExcecao(ex);
                        bool tratada = TratarInnerException(exception);

						// When the text is not recognised, the message joins the outer text to the
						// text of the direct inner exception, not the innermost one.
						if (!tratada)
							throw new Exception(ex.Message + " - " + ex.InnerException.Message);
						throw new Exception(exception);
					}
					else
					{
						throw ex;
					}
				}
			}
			catch (Exception ex)
			{
				// Exceptions from both layers end here, so callers receive an ApplicationException
				// carrying the text that TratarMensagensErro.TratarExcecoes produces.
				var mensagemErro = TratarMensagensErro.TratarExcecoes(ex);

				throw new ApplicationException(mensagemErro);
			}
		}

        /// <summary>
        /// Mirrors ComunicarWebServiceConsultaLote, but wraps the body in ConsultarSituacaoLoteRps
        /// and parses the reply with ObterRespostaConsultaSituacao. Error handling is identical.
        /// </summary>
        public void ComunicarWebServiceSituacaoLote(string xmlConsulta)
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
				xm.AppendLine("<api:ConsultarSituacaoLoteRps>");
                xm.Append(xmlConsulta);
				xm.AppendLine("</api:ConsultarSituacaoLoteRps>");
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
							this.ObterRespostaConsultaSituacao(result);
						}
					}
				}
				catch (Exception ex)
				{
					if (ex.InnerException != null)
					{
						var exception = TratarExcecao(ex);
                        bool tratada = TratarInnerException(exception);

						if (!tratada)
							throw new Exception(ex.Message + " - " + ex.InnerException.Message);
						throw new Exception(exception);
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
		/// Sets the process-wide ServicePointManager.SecurityProtocol on every call, which affects
		/// every request in the process. The SoapAction header carries the service URL itself, and
		/// the constructor's certificate is attached as the TLS client certificate.
		/// </summary>
		private HttpWebRequest CriarWebRequest()
		{
			ServicePointManager.SecurityProtocol = new UtilNFSe().DefinirProtocoloSegurancaNFSe(null, EnumTipoSistema.MelleVik);
			var webRequest = (HttpWebRequest)WebRequest.Create(_urlWebService);
			webRequest.Headers.Add("SoapAction", _urlWebService);
			webRequest.ContentType = "text/xml;charset=\"utf-8\"";
			webRequest.Accept = "text/xml";
			webRequest.Method = "POST";
			webRequest.ClientCertificates.Add(_certificateX509);

			return webRequest;
        }

        /// <summary>
        /// Reads the status reply into a new RetornoConsulta with Erro false. Any MensagemRetorno
        /// under ListaMensagemRetorno makes the result ProcessadoComErro, with one line per
        /// message. Otherwise only the Situacao text "4" is mapped, to ProcessadoComSucesso. Any
        /// other value, a missing Situacao or a missing response element leaves Situacao at the
        /// enum default 0.
        /// </summary>
        private void ObterRespostaConsultaSituacao(string result)
        {
            string soapNS = "http://schemas.xmlsoap.org/soap/envelope/";
            string xmlns = string.Empty;

            if (TipoAmbiente == TipoAmbiente.Homologacao)
                xmlns = "urn:IssIntelHomologacao";
            else
                xmlns = "urn:IssIntel";

            var doc = XDocument.Parse(result);
            var envelope = doc.Root;

            var body = envelope.Element(XName.Get("Body", soapNS));

            var enviarLoteResposta = body.Element(XName.Get("ConsultarSituacaoLoteRpsResposta", xmlns));

            RetornoConsulta = new RetornoConsultaLoteNFSe { Erro = false };

            if (enviarLoteResposta != null)
            {
                var listaMensagemRetorno = enviarLoteResposta.Element(XName.Get("ListaMensagemRetorno", xmlns));

                var listaMensagens = listaMensagemRetorno?
                    .Elements(XName.Get("MensagemRetorno", xmlns));

                if (listaMensagens != null && listaMensagens.Any())
                {
                    var sb = new StringBuilder();

                    foreach (var mensagensRetorno in listaMensagens)
                    {
                        var codigo = mensagensRetorno.Element(XName.Get("codigo", xmlns));
                        var descricao = mensagensRetorno.Element(XName.Get("mensagem", xmlns));
                        var correcao = mensagensRetorno.Element(XName.Get("correcao", xmlns));
                        // Each message becomes one line. For example, codigo A1, mensagem X and
                        // correcao Y give "Código: A1 - Motivo: X - Correção: Y". A missing child
                        // leaves its slot empty.
                        sb.Append("Código: " + codigo?.Value + " - ");
                        sb.Append("Motivo: " + descricao?.Value + " - ");
                        sb.AppendLine("Correção: " + correcao?.Value);
                    }
                    RetornoConsulta.MensagemRetorno = sb.ToString();
                    RetornoConsulta.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComErro;
                }
                else
                {
                    var situacao = enviarLoteResposta.Element(XName.Get("Situacao", xmlns));

                    if (situacao != null)
                    {
                        var value = situacao?.Value;
                        if (value.Equals("4"))
                            RetornoConsulta.Situacao =
                                RetornoConsultaLoteNFSe.SituacaoLote
                                    .ProcessadoComSucesso; // O Lote foi Processaado e Nota Autorizada
                    }
                }
            }
        }

        /// <summary>
        /// Reads the lot reply into a new RetornoConsulta with Erro false. If ListaMensagemRetorno
        /// has any child, every child becomes one message line, whatever its name, and the lot is
        /// ProcessadoComErro even when ListaNfse is also present. Otherwise, when ListaNfse exists,
        /// each CompNfse is stored in XmlNotas and the lot is ProcessadoComSucesso, even if
        /// ListaNfse held no CompNfse.
        /// </summary>
        private void ObterRespostaConsultaLote(string result)
        {
            string soapNS = "http://schemas.xmlsoap.org/soap/envelope/";
            string xmlns = string.Empty;

			if (TipoAmbiente == TipoAmbiente.Homologacao)
                xmlns = "urn:IssIntelHomologacao";
            else
                xmlns = "urn:IssIntel";

            var doc = XDocument.Parse(result);
            var envelope = doc.Root;

            var body = envelope.Element(XName.Get("Body", soapNS));

            var enviarLoteResposta = body.Element(XName.Get("ConsultarLoteRpsResposta", xmlns));

            RetornoConsulta = new RetornoConsultaLoteNFSe { Erro = false };

            if (enviarLoteResposta != null)
            {
                var listaNfse = enviarLoteResposta.Element(XName.Get("ListaNfse", xmlns));

                var listaMensagemRetorno = enviarLoteResposta.Element(XName.Get("ListaMensagemRetorno", xmlns));

                var listaMensagens = listaMensagemRetorno?.Elements();

                if (listaMensagens != null && listaMensagens.Any())
                {
                    var sb = new StringBuilder();

                    foreach (var mensagens in listaMensagemRetorno.Elements())
                    {
                        var codigo = mensagens.Element(XName.Get("codigo", xmlns));
                        var descricao = mensagens.Element(XName.Get("mensagem", xmlns));
                        var correcao = mensagens.Element(XName.Get("correcao", xmlns));
                        sb.Append("Código: " + codigo?.Value + " - ");
                        sb.Append("Motivo: " + descricao?.Value + " - ");
                        sb.AppendLine("Correção: " + correcao?.Value);
                    }
                    RetornoConsulta.MensagemRetorno = sb.ToString();
                    RetornoConsulta.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComErro;
                }
                else
                {
                    if (listaNfse != null)
                    {
                        var compNfse = listaNfse.Elements(XName.Get("CompNfse", xmlns));
                        foreach (var comp in compNfse)
                        {
                            // DisableFormatting stores each note as a string with no indentation
                            // added.
                            RetornoConsulta.XmlNotas.Add(comp.ToString(SaveOptions.DisableFormatting));
                        }

                        RetornoConsulta.Situacao = RetornoConsultaLoteNFSe.SituacaoLote.ProcessadoComSucesso;
                        RetornoConsulta.MensagemRetorno = "A Nota Fiscal está Autorizada!";
                    }
                }
            }
        }

        /// <summary>
        /// Builds the ConsultarLoteRpsEnvio body with no namespace of its own. CNPJ, municipal
        /// registration and protocol are inserted as is, so they must not contain XML markup
        /// characters, or the envelope fails to load later.
        /// </summary>
        public string ObterXmlConsultaLote(string numRecibo, string codIbgePrestador)
        {
            this.CodIbgePrestador = codIbgePrestador;
            var xml = new StringBuilder();
            xml.AppendLine("<ConsultarLoteRpsEnvio>");
            xml.AppendLine("<Prestador>");
            xml.AppendLine("<Cnpj>" + _emitente.CNPJ + "</Cnpj>");
            xml.AppendLine("<InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</InscricaoMunicipal>");
            xml.AppendLine("</Prestador>");
            xml.AppendLine("<Protocolo>" + numRecibo + "</Protocolo>");
            xml.AppendLine("</ConsultarLoteRpsEnvio>");

            return xml.ToString();
        }

        /// <summary>
        /// Same body as ObterXmlConsultaLote, but under ConsultarSituacaoLoteRpsEnvio. It also
        /// keeps numRecibo in _numeroRecibo.
        /// </summary>
        public string ObterXmlConsultaSituacaoLote(string numRecibo,string codIbgePrestador)
        {
            this.CodIbgePrestador = codIbgePrestador;
            _numeroRecibo = numRecibo;
            var xml = new StringBuilder();
            xml.AppendLine("<ConsultarSituacaoLoteRpsEnvio>");
            xml.AppendLine("<Prestador>");
            xml.AppendLine("<Cnpj>" + _emitente.CNPJ + "</Cnpj>");
            xml.AppendLine("<InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</InscricaoMunicipal>");
            xml.AppendLine("</Prestador>");
            xml.AppendLine("<Protocolo>" + numRecibo + "</Protocolo>");

            xml.AppendLine("</ConsultarSituacaoLoteRpsEnvio>");

            return xml.ToString();
        }

		/// <summary>
		/// Looks for a SOAP Fault inside the exception text built by TratarExcecao. It takes
		/// everything from the first "&lt;?xml" up to the last two characters, parses it, and
		/// returns true only when the Body holds a Fault element in the environment's urn
		/// namespace. Text without "&lt;?xml", text that does not parse, a missing Body or a
		/// missing Fault all give false.
		/// </summary>
		private bool TratarInnerException(string mensagem)
		{
			if (!mensagem.Contains("<?xml"))
				return false;

			string soapNS = "http://schemas.xmlsoap.org/soap/envelope/";
			string xmlns = TipoAmbiente == TipoAmbiente.Homologacao ? "urn:IssIntelHomologacao" : "urn:IssIntel";

			int index = mensagem.IndexOf("<?xml");
			int lastIndex = mensagem.IndexOf("</env:Envelope>");
			// Dropping the final two characters removes the trailing line break that
			// TratarExcecao's AppendLine adds, when Environment.NewLine is CR LF.
			var msgRetorno = mensagem.Substring(index, mensagem.Length - index - 2);

			try
			{
				var doc = XDocument.Parse(msgRetorno);
				var envelope = doc.Root;

				var body = envelope.Element(XName.Get("Body", soapNS));
				if (body == null) return false;

				var enviarLoteResposta = body.Element(XName.Get("Fault", xmlns));
				if (enviarLoteResposta == null) return false;

				var code = enviarLoteResposta.Element(XName.Get("Code", xmlns));
				var reason = enviarLoteResposta.Element(XName.Get("Reason", xmlns));
				var detail = enviarLoteResposta.Element(XName.Get("Detail", xmlns));

				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Returns the outer message on one line and the innermost exception's message on the next.
		/// With no inner exception, the outer message appears twice. Example: "A" wrapping "B"
		/// wrapping "C" gives "A" then "C".
		/// </summary>
		private string TratarExcecao(Exception ex)
		{
			var st = new StringBuilder();
			st.AppendLine(ex.Message);
			if (ex.InnerException != null)
				st.AppendLine(ObterTodasInnerException(ex.InnerException));
			else
				st.AppendLine(ex.Message);
			return st.ToString();
		}

		/// <summary>
		/// Recurses down InnerException and returns only the deepest message, discarding the ones
		/// in between.
		/// </summary>
		private string ObterTodasInnerException(Exception ex)
		{
			var dados = string.Empty;
			if (ex.InnerException != null)
				dados = ObterTodasInnerException(ex.InnerException);
			else
				dados = ex.Message;
			return dados;
		}		
    }
}
