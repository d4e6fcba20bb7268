using System;
using System.Text;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Aplicacao.Sefaz
{
	/// <summary>
    /// Client para criar o cabeçalho do XML da NFe
    /// </summary>
	public class Cabecalho
	{
		#region : Declarações :

		private readonly VersaoSchema versaoSchema;

		private readonly TipoWebService tipoWebService;

		#endregion

		#region : Construtores :

		/// <summary>
		/// Construtor padrão
		/// </summary>
		/// <param name="versaoSchema"></param>
		/// <param name="tipoWebService"></param>
		public Cabecalho(VersaoSchema versaoSchema, TipoWebService tipoWebService)
		{
			this.versaoSchema = versaoSchema;
			this.tipoWebService = tipoWebService;
		}

		#endregion

		#region : Métodos Privados :

		/// <summary>
		/// Método para retornar o versão de acordo com o webService.
		/// </summary>
		/// <returns></returns>
		private string ObtemVersao()
		{
			string versao;

			// Only PL_006 is supported. Every other schema throws ArgumentOutOfRangeException, and
			// MensagemXml throws with it.
			switch (versaoSchema)
			{
				case VersaoSchema.PL_005:
					throw new ArgumentOutOfRangeException();
				case VersaoSchema.PL_006:
					// wsdlRetRecepcao and wsdlConsulta give "1.07", wsdlInutilizacao gives "1.01",
					// and every other service gives "1.10".
					if (tipoWebService == TipoWebService.wsdlRetRecepcao || tipoWebService == TipoWebService.wsdlConsulta)
						versao = "1.07";
					else if (tipoWebService == TipoWebService.wsdlInutilizacao)
						versao = "1.01";
					else
						versao = "1.10";
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			return versao;
		}

		#endregion

		#region : Métodos Públicos :

		/// <summary>
		/// Retorna estruturado o XML para mensagens.
		/// </summary>
		/// <returns></returns>
		public string MensagemXml()
		{
			var mensagem = new StringBuilder();
			// The header's versao stays fixed at "1.02", independent of versaoDados.
			mensagem.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cabecMsg xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"1.02\">");
			mensagem.Append(string.Format("<versaoDados>{0}</versaoDados>", ObtemVersao()));
			mensagem.Append("</cabecMsg>");
			return mensagem.ToString();
		}

		#endregion

	}
}
