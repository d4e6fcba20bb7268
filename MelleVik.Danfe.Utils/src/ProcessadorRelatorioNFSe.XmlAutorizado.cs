using System;
using System.IO;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using System.Xml;
using System.Xml.Linq;
using System.Data.OleDb;
using System.Text;
namespace MelleVik.Danfe.Utils
{
	/// <summary>
	/// Classe responsável por tratar e montar as infos a serem impressas no relatório do RelatóriosNFe
	/// </summary>
	public partial class ProcessadorRelatorioNFSe : IDisposable
	{
		/// <summary>
		/// Returns the serialized note element that matches the issuer's TipoSistema, or null. As a
		/// side effect it fills the provider and customer fields from Ixvinia_Identificacao.
		/// Malformed input throws XmlException from Parse.
		/// </summary>
		private string ObterXmlAutorizado(string _xmlImpressao)
		{
			XDocument xDoc = XDocument.Parse(_xmlImpressao);
			XElement root = xDoc.Root;

			const string xmlns_v201 = "http://www.ginfes.com.br/servico_consultar_lote_rps_resposta_v03.xsd";
			const string xmlns_v201_alterado = "http://www.ginfes.com.br/servico_consultar_nfse_rps_resposta_v03.xsd";
			const string xmlns_v201_v202 = "http://www.ginfes.com.br/tipos_v03.xsd";
			const string xmlns_v203 = "http://www.abrasf.org.br/nfse.xsd";
			const string xmlns_v203_branco = "http://www.abrasf.org.br/nfse.xsd";
			const string xmlns_v204 = "http://www.publica.inf.br";

			var ixvinia_Identificacao = root.Element(XName.Get("Ixvinia_Identificacao", xmlnsHost));
			var ixvinia_XmlAutorizado = root.Element(XName.Get("Ixvinia_XmlAutorizado", xmlnsHost));
			
			// The flag is cleared first, so a document without Ixvinia_Identificacao prints as
			// not cancelled instead of keeping the value from an earlier call.
			NFSeCancelada = false;
			if (ixvinia_Identificacao != null)
			{
				this.MunicipioPrestador = TratarCampo(ixvinia_Identificacao.Element(XName.Get("Ixvinia_MunicipioPrestador", xmlnsHost)), TipoCampo.Texto);
				this.DescricaoTributacao = TratarCampo(ixvinia_Identificacao.Element(XName.Get("Ixvinia_DescricaoTributacao", xmlnsHost)), TipoCampo.Texto);
				this.MunicipioTomador = TratarCampo(ixvinia_Identificacao.Element(XName.Get("Ixvinia_MunicipioTomador", xmlnsHost)), TipoCampo.Texto);
				this.CodigoTomador = TratarCampo(ixvinia_Identificacao.Element(XName.Get("Ixvinia_CodigoTomador", xmlnsHost)), TipoCampo.Texto);
				this.LocalPrestacao = TratarCampo(ixvinia_Identificacao.Element(XName.Get("Ixvinia_LocalPrestacao", xmlnsHost)), TipoCampo.Texto);
				// The dot is changed to a comma because TryParse uses the current culture.
				// "1234.50" becomes "1234,50", which a comma-decimal culture reads as 1234.50. If
				// the element is missing or the text does not parse, ValorLiquidoNFSe is set to 0.
				Decimal.TryParse(ixvinia_Identificacao.Element(XName.Get("Ixvinia_ValorLiquidoNFSe", xmlnsHost))?.Value.Replace('.', ',') , out this.ValorLiquidoNFSe);
				this.Discriminacao = TratarCampo(ixvinia_Identificacao.Element(XName.Get("Ixvinia_Discriminacao", xmlnsHost)), TipoCampo.Texto);
				var cancelada = TratarCampo(ixvinia_Identificacao.Element(XName.Get("Ixvinia_NFSeCancelada", xmlnsHost)), TipoCampo.Texto);
				// Convert.ToBoolean accepts only "True" or "False", in any case. Any other
				// non-empty text throws FormatException.
				this.NFSeCancelada = string.IsNullOrEmpty(cancelada) ? false : System.Convert.ToBoolean(cancelada);
			}

			XElement xRetorno = null;
			if (ixvinia_XmlAutorizado != null)
			{
				// A serialized CDATA section shows up as "<![CDATA[". In that case the note is
				// text, not child elements, and must be parsed on its own.
				if (!ixvinia_XmlAutorizado.ToString().Contains("[CDATA"))
				{
					// Versão 1 e 2 a notfse está dentro do seguinte node: CompNfse ( abrasf )
					if (UmEmitente.TipoSistema == MelleVik.Modelo.Entidades.EnumTipoSistema.Ginfes)
					{
						//analisando se a nota é versão 1
						xRetorno = ixvinia_XmlAutorizado.Element(XName.Get("CompNfse", xmlns_v201));

						if (xRetorno == null)
						{
							//analisando se a nota é versão 2
							xRetorno = ixvinia_XmlAutorizado.Element(XName.Get("CompNfse", xmlns_v201_alterado));
						}
					}
					if (UmEmitente.TipoSistema == MelleVik.Modelo.Entidades.EnumTipoSistema.Abrasf10)
					{
						//analisando se a nota é versão 3
						xRetorno = ixvinia_XmlAutorizado.Element(XName.Get("CompNfse", xmlns_v203));

						if (xRetorno == null)
						{
							//analisando se a nota é versão 3. XMLNS branco
							xRetorno = ixvinia_XmlAutorizado.Element(XName.Get("Nfse", xmlns_v203));
						}
					}
                    if (UmEmitente.TipoSistema == MelleVik.Modelo.Entidades.EnumTipoSistema.Betha)
                    {
                        //analisando se a nota é versão 4
                        xRetorno = ixvinia_XmlAutorizado.Element(XName.Get("CompNfse", xmlns_v204));

                        if (xRetorno == null)
                        {
                            //analisando se a nota é versão 4
                            xRetorno = ixvinia_XmlAutorizado.Element(XName.Get("Nfse", xmlns_v204));
                        }
                    }
					// Versão da uberaba a notfse está dentro do seguinte node: CompNfse ou Nfse
					if (UmEmitente.TipoSistema == MelleVik.Modelo.Entidades.EnumTipoSistema.Fiscoferia && MunicipioPrestador.ToUpper().Equals("UBERABA"))
					{
						xRetorno = ixvinia_XmlAutorizado.Element(XName.Get("CompNfse", xmlns_v203_branco));
						if (xRetorno == null)
							xRetorno = ixvinia_XmlAutorizado.Element(XName.Get("Nfse", xmlns_v203_branco));
					}
					// Versão 1 e 2 a notfse está dentro do seguinte node: Nota
					if (UmEmitente.TipoSistema == MelleVik.Modelo.Entidades.EnumTipoSistema.Nota)
					{
						// XName.Get without a namespace matches only elements that have no
						// namespace.
						xRetorno = ixvinia_XmlAutorizado.Element(XName.Get("Nota"));
						// The fallback returns the Ixvinia_XmlAutorizado wrapper itself, so the
						// output includes that element.
						if (xRetorno == null)
							xRetorno = ixvinia_XmlAutorizado;
					}
                    // Versão 1 e 2 a notfse está dentro do seguinte node: NFe
                    if (UmEmitente.TipoSistema == MelleVik.Modelo.Entidades.EnumTipoSistema.ISSNet)
                    {
                        xRetorno = ixvinia_XmlAutorizado.Element(XName.Get("NFe"));
                        if (xRetorno == null)
                            xRetorno = ixvinia_XmlAutorizado;
                    }
                }
				else
				{
					// No caso em que o xmlnota esta dentro de uma Tag de CDATA (Necessita atribuir o conteudo da CDATA em outro XDocument)
					XDocument xDocString = XDocument.Parse(ixvinia_XmlAutorizado.Value);
					xRetorno = xDocString.Root;
				}
			}
			else // quando o NFSe possui versão 1
			{
				// When the root is already CompNfse, the else branch below looks for an Nfse child
				// instead.
				if (!root.Name.LocalName.Equals("CompNfse")) //se o rootname for igual a xCompNfse, a xml já está correto
				{
					// Contains checks the whole serialized text, including descendants at any
					// depth, while Element only looks at direct children. A match here can still
					// leave xRetorno null.
					if (root.ToString().Contains("CompNfse"))
					{
						// Versão 1 e 2 a notfse está dentro do seguinte node: CompNfse
						if (UmEmitente.TipoSistema == MelleVik.Modelo.Entidades.EnumTipoSistema.Ginfes)
						{
							//analisando se a nota é versão 1
							xRetorno = root.Element(XName.Get("CompNfse", xmlns_v201));

							if (xRetorno == null)
							{
								//analisando se a nota é versão 2
								xRetorno = root.Element(XName.Get("CompNfse", xmlns_v201_alterado));
							}
						}
						// Versão 3 a notfse está dentro do seguinte node: CompNfse
						if (UmEmitente.TipoSistema == MelleVik.Modelo.Entidades.EnumTipoSistema.Abrasf10)
						{
							//analisando se a nota é versão 3
							xRetorno = root.Element(XName.Get("CompNfse", xmlns_v203));

							//analisando se a nota é versão 3
							if (xRetorno == null)
								xRetorno = root.Element(XName.Get("CompNfse"));

							//analisando se a nota é versão 3. XMLNS branco
							if (xRetorno == null)
								xRetorno = root.Element(XName.Get("Nfse", xmlns_v203));

							//analisando se a nota é versão 3. XMLNS branco e estrutura fiscoferia
							if (xRetorno == null)
								xRetorno = root.Element(XName.Get("Nfse"));
						}
                        if (UmEmitente.TipoSistema == MelleVik.Modelo.Entidades.EnumTipoSistema.Betha)
                        {
                            //analisando se a nota é versão 4
                            xRetorno = root.Element(XName.Get("CompNfse", xmlns_v204));

                            if (xRetorno == null)
                            {
                                //analisando se a nota é versão 4
                                xRetorno = root.Element(XName.Get("Nfse", xmlns_v204));
                            }
                        }
						// Versão da uberaba a notfse está dentro do seguinte node: CompNfse ou Nfse
						if (UmEmitente.TipoSistema == MelleVik.Modelo.Entidades.EnumTipoSistema.Fiscoferia && MunicipioPrestador.ToUpper().Equals("UBERABA"))
						{
							xRetorno = root.Element(XName.Get("CompNfse", xmlns_v203_branco));
							if (xRetorno == null)
								xRetorno = root.Element(XName.Get("Nfse", xmlns_v203_branco));
						}
						// Versão 1 e 2 a notfse está dentro do seguinte node: Nota
						if (UmEmitente.TipoSistema == MelleVik.Modelo.Entidades.EnumTipoSistema.Nota)
						{
							xRetorno = root.Element(XName.Get("Nota"));
							if (xRetorno == null)
								xRetorno = root;
						}
                        // Versão 1 e 2 a notfse está dentro do seguinte node: NFe
                        if (UmEmitente.TipoSistema == MelleVik.Modelo.Entidades.EnumTipoSistema.ISSNet)
                        {
                            xRetorno = root.Element(XName.Get("NFe"));
                            if (xRetorno == null)
                                xRetorno = root;
                        }
                    }
					else
					{
						// Contains is case-sensitive, so "NFse" or "NFSe" do not match.
						if (root.ToString().Contains("Nfse"))
						{
							if (UmEmitente.TipoSistema == MelleVik.Modelo.Entidades.EnumTipoSistema.Abrasf10)
							{
								xRetorno = root.Element(XName.Get("Nfse", xmlns_v203));
								if (xRetorno == null)
									xRetorno = root.Element(XName.Get("Nfse"));
							}
							else
							{
								// Every system other than Abrasf10 is searched with the Ginfes
								// namespaces here.
								xRetorno = root.Element(XName.Get("Nfse", xmlns_v201));
								if (xRetorno == null)
								{
									xRetorno = root.Element(XName.Get("Nfse", xmlns_v201_alterado));
									if (xRetorno == null)
										xRetorno = root.Element(XName.Get("Nfse", xmlns_v201_v202));
								}
							}
						}
					}
				}
				else
				{
					if (root.ToString().Contains("Nfse"))
					{
						if (UmEmitente.TipoSistema == MelleVik.Modelo.Entidades.EnumTipoSistema.Abrasf10)
						{
							xRetorno = root.Element(XName.Get("Nfse", xmlns_v203));
							if (xRetorno == null)
								xRetorno = root.Element(XName.Get("Nfse"));
							if (xRetorno == null)
								xRetorno = root;
						}
						else
						{
							xRetorno = root.Element(XName.Get("Nfse", xmlns_v201));
							if (xRetorno == null)
							{
								xRetorno = root.Element(XName.Get("Nfse", xmlns_v201_alterado));
								if (xRetorno == null)
								{
									xRetorno = root.Element(XName.Get("Nfse", xmlns_v201_v202));
									if (xRetorno == null)
										xRetorno = root.Element(XName.Get("Nfse"));
								}
							}
						}
					}
				}
			}
			// Returns null when no node matched, so the caller must handle a missing note.
			return (xRetorno != null) ? xRetorno.ToString() : null;
		}//ObterXmlAutorizado

		/// <summary>
		/// Switch-based form of ObterXmlAutorizado. It fills the same fields, then searches only
		/// the layout that belongs to UmEmitente.TipoSistema.
		/// </summary>
		private string ObterXmlAutorizadoNovo(string _xmlImpressao)
		{
			var xDoc = XDocument.Parse(_xmlImpressao);
			var root = xDoc.Root;

			#region Definição namespaces

			const string xmlns_v201 = "http://www.ginfes.com.br/servico_consultar_lote_rps_resposta_v03.xsd";
			const string xmlns_v201_alterado = "http://www.ginfes.com.br/servico_consultar_nfse_rps_resposta_v03.xsd";
			const string xmlns_v203 = "http://www.abrasf.org.br/nfse.xsd";
            const string xmlns_v204 = "http://www.publica.inf.br";

            
            #endregion
            var ixvinia_Identificacao = root.Element(XName.Get("Ixvinia_Identificacao", xmlnsHost));
			var elIxviniaXmlAutorizado = root.Element(XName.Get("Ixvinia_XmlAutorizado", xmlnsHost));
			NFSeCancelada = false;
			if (ixvinia_Identificacao != null)
			{
				this.MunicipioPrestador = TratarCampo(ixvinia_Identificacao.Element(XName.Get("Ixvinia_MunicipioPrestador", xmlnsHost)), TipoCampo.Texto);
				this.DescricaoTributacao = TratarCampo(ixvinia_Identificacao.Element(XName.Get("Ixvinia_DescricaoTributacao", xmlnsHost)), TipoCampo.Texto);
				this.MunicipioTomador = TratarCampo(ixvinia_Identificacao.Element(XName.Get("Ixvinia_MunicipioTomador", xmlnsHost)), TipoCampo.Texto);
				this.CodigoTomador = TratarCampo(ixvinia_Identificacao.Element(XName.Get("Ixvinia_CodigoTomador", xmlnsHost)), TipoCampo.Texto);
				this.LocalPrestacao = TratarCampo(ixvinia_Identificacao.Element(XName.Get("Ixvinia_LocalPrestacao", xmlnsHost)), TipoCampo.Texto);
				decimal.TryParse(ixvinia_Identificacao.Element(XName.Get("Ixvinia_ValorLiquidoNFSe", xmlnsHost))?.Value.Replace('.' , ',') , out this.ValorLiquidoNFSe);
				this.Discriminacao = TratarCampo(ixvinia_Identificacao.Element(XName.Get("Ixvinia_Discriminacao", xmlnsHost)), TipoCampo.Texto);
				var cancelada = TratarCampo(ixvinia_Identificacao.Element(XName.Get("Ixvinia_NFSeCancelada", xmlnsHost)), TipoCampo.Texto);
				this.NFSeCancelada = string.IsNullOrEmpty(cancelada) ? false : System.Convert.ToBoolean(cancelada);
			}

			XElement xRetorno = null;
			switch (UmEmitente.TipoSistema)
			{
				// No layout is searched for this system, so the method returns null.
				case MelleVik.Modelo.Entidades.EnumTipoSistema.NaoMapeado: //NAO FAZER NADA
					{
						break;
					}
				case MelleVik.Modelo.Entidades.EnumTipoSistema.Ginfes:
					{
						#region TipoSistema = Ginfes
                        if (elIxviniaXmlAutorizado != null)
                        {
                            // Only a non-CDATA payload is searched for this system, so a CDATA
                            // payload leaves xRetorno null.
                            if (!elIxviniaXmlAutorizado.ToString().Contains("[CDATA"))
                            {
                                //analisando se a nota é versão v3.0.1
                                xRetorno = elIxviniaXmlAutorizado.Element(XName.Get("CompNfse", xmlns_v201));

                                //analisando se a nota é versão v 3.0.2
                                if (xRetorno == null)
                                    xRetorno = elIxviniaXmlAutorizado.Element(XName.Get("CompNfse", xmlns_v201_alterado));
                            }
                        }
                        else
                        {
                            if (!root.Name.LocalName.Equals("CompNfse")) //se o rootname for igual a xCompNfse, a xml já está correto
                            {
                                if (root.ToString().Contains("CompNfse"))
                                {
                                    // Versão 1 e 2 a notfse está dentro do seguinte node: CompNfse
                                   

                                    //analisando se a nota é versão 1
                                    xRetorno = root.Element(XName.Get("CompNfse", xmlns_v201));

                                    //analisando se a nota é versão 2
                                    if (xRetorno == null)
                                        xRetorno = root.Element(XName.Get("CompNfse", xmlns_v201_alterado));

                                }
                            }
                        }
                        #endregion
                        break;
					}
                case MelleVik.Modelo.Entidades.EnumTipoSistema.Abrasf10:
                    {
                        #region TipoSistema = Abrasf10
                        if (elIxviniaXmlAutorizado != null)
                        {
                            if (!elIxviniaXmlAutorizado.ToString().Contains("[CDATA"))
                            {
                                //analisando se a nota é versão v1.0
                                xRetorno = elIxviniaXmlAutorizado.Element(XName.Get("CompNfse", xmlns_v203));

                                //analisando se a nota é versão v1.0
                                if (xRetorno == null)
                                    xRetorno = elIxviniaXmlAutorizado.Element(XName.Get("CompNfse"));

                                //analisando se a nota é versão v1.0. XMLNS branco
                                if (xRetorno == null)
                                    xRetorno = elIxviniaXmlAutorizado.Element(XName.Get("Nfse", xmlns_v203));

                                //analisando se a nota é versão v1.0. XMLNS branco e estrutura fiscoferia
                                if (xRetorno == null)
                                    xRetorno = elIxviniaXmlAutorizado.Element(XName.Get("Nfse"));
                            }
                           
                        }
                        else
                        {
                            if (!root.Name.LocalName.Equals("CompNfse")) //se o rootname for igual a xCompNfse, a xml já está correto
                            {
                                if (root.ToString().Contains("CompNfse"))
                                {
                                    // Versão 1 e 2 a notfse está dentro do seguinte node: CompNfse
                                   


                                    //analisando se a nota é versão v1.0
                                    xRetorno = root.Element(XName.Get("CompNfse", xmlns_v203));

                                    //analisando se a nota é versão v1.0
                                    if (xRetorno == null)
                                        xRetorno = root.Element(XName.Get("CompNfse"));

                                    //analisando se a nota é versão v1.0. XMLNS branco
                                    if (xRetorno == null)
                                        xRetorno = root.Element(XName.Get("Nfse", xmlns_v203));

                                    //analisando se a nota é versão v1.0. XMLNS branco e estrutura fiscoferia
                                    if (xRetorno == null)
                                        xRetorno = root.Element(XName.Get("Nfse"));

                                }
                                else if (root.ToString().Contains("Nfse"))
                                {

                                    //analisando se a nota é versão fiscoferia
                                    xRetorno = root.Element(XName.Get("Nfse", xmlns_v203));
                                    if (xRetorno == null)
                                        xRetorno = root.Element(XName.Get("Nfse"));
                                }

                            }
                            else
                            {
                                if (root.ToString().Contains("Nfse"))
                                {
                                    //analisando se a nota é versão fiscoferia
                                    xRetorno = root.Element(XName.Get("Nfse", xmlns_v203));
                                    if (xRetorno == null)
                                        xRetorno = root.Element(XName.Get("Nfse"));
                                    if (xRetorno == null)
                                        xRetorno = root;
                                }
                            }
                        }
                        #endregion
                        break;
                    }
                case MelleVik.Modelo.Entidades.EnumTipoSistema.Betha:
                    if (elIxviniaXmlAutorizado != null)
                    {
                        if (!elIxviniaXmlAutorizado.ToString().Contains("[CDATA"))
                        {
                            //analisando se a nota é versão v1.0
                            xRetorno = elIxviniaXmlAutorizado.Element(XName.Get("CompNfse", xmlns_v204));

                            //analisando se a nota é versão v1.0. XMLNS branco
                            if (xRetorno == null)
                                xRetorno = elIxviniaXmlAutorizado.Element(XName.Get("Nfse", xmlns_v204));

                        
                        }

                    }
                    else
                    {
                        if (!root.Name.LocalName.Equals("CompNfse")) //se o rootname for igual a xCompNfse, a xml já está correto
                        {
                            if (root.ToString().Contains("CompNfse"))
                            {
                                // Versão 1 e 2 a notfse está dentro do seguinte node: CompNfse



                                //analisando se a nota é versão v1.0
                                xRetorno = root.Element(XName.Get("CompNfse", xmlns_v204));

                             

                                //analisando se a nota é versão v1.0. XMLNS branco
                                if (xRetorno == null)
                                    xRetorno = root.Element(XName.Get("Nfse", xmlns_v204));

                       

                            }                        
                        }                       
                    }
                    break;
                case MelleVik.Modelo.Entidades.EnumTipoSistema.Nota:
                    {
						#region TipoSistema = Nota
						if (elIxviniaXmlAutorizado != null)
						{
							if (!elIxviniaXmlAutorizado.ToString().Contains("[CDATA"))
							{
								// Versão 1 e 2 a notfse está dentro do seguinte node: Nota
								xRetorno = elIxviniaXmlAutorizado.Element(XName.Get("Nota"));
								if (xRetorno == null)
									xRetorno = elIxviniaXmlAutorizado;
							}
							else
							{
								// No caso em que o xmlnota esta dentro de uma Tag de CDATA (Necessita atribuir o conteudo da CDATA em outro XDocument)
								XDocument xDocString = XDocument.Parse(elIxviniaXmlAutorizado.Value);
								xRetorno = xDocString.Root;
							}
						}
						else
						// Versão 1 e 2 a notfse está dentro do seguinte node: Nota
						{
						 
							xRetorno = root.Element(XName.Get("Nota"));
							if (xRetorno == null)
								xRetorno = root;
						}
						#endregion
						break;
					}
                case MelleVik.Modelo.Entidades.EnumTipoSistema.ISSNet:
                    {
                        #region TipoSistema = ISSNet
                        if (elIxviniaXmlAutorizado != null)
                        {
                            if (!elIxviniaXmlAutorizado.ToString().Contains("[CDATA"))
                            {
                                // Versão 1 e 2 a notfse está dentro do seguinte node: NFe
                                xRetorno = elIxviniaXmlAutorizado.Element(XName.Get("NFe"));
                                if (xRetorno == null)
                                    xRetorno = elIxviniaXmlAutorizado;
                            }
                            else
                            {
                                // No caso em que o xmlnota esta dentro de uma Tag de CDATA (Necessita atribuir o conteudo da CDATA em outro XDocument)
                                XDocument xDocString = XDocument.Parse(elIxviniaXmlAutorizado.Value);
                                xRetorno = xDocString.Root;
                            }
                        }
                        else
                        // Versão 1 e 2 a notfse está dentro do seguinte node: NFe
                        {

                            xRetorno = root.Element(XName.Get("NFe"));
                            if (xRetorno == null)
                                xRetorno = root;
                        }
                        #endregion
                        break;
                    }
                // The search uses the Abrasf namespace first and then no namespace. If only the
                // string check matches, the root itself is returned.
                case MelleVik.Modelo.Entidades.EnumTipoSistema.Fiscoferia: // O mesmo modelo da Abrasf3
					{
						#region TipoSistema = Fiscoferia
						if (elIxviniaXmlAutorizado != null)
						{
							if (!elIxviniaXmlAutorizado.ToString().Contains("[CDATA"))
							{
								// Versão da uberaba a notfse está dentro do seguinte node: Nfse
								xRetorno = elIxviniaXmlAutorizado.Element(XName.Get("Nfse", xmlns_v203));
								if (xRetorno == null)
									xRetorno = elIxviniaXmlAutorizado.Element(XName.Get("Nfse"));
							}
							else
							{
								// No caso em que o xmlnota esta dentro de uma Tag de CDATA (Necessita atribuir o conteudo da CDATA em outro XDocument)
								XDocument xDocString = XDocument.Parse(elIxviniaXmlAutorizado.Value);
								xRetorno = xDocString.Root;
							}
						}
						else
						{
							if (root.ToString().Contains("Nfse"))
							{
								// Versão da uberaba a notfse está dentro do seguinte node: Nfse
								xRetorno = root.Element(XName.Get("Nfse", xmlns_v203));
								if (xRetorno == null)
									xRetorno = root.Element(XName.Get("Nfse"));
								if (xRetorno == null)
									xRetorno = root;
							}
						}
						#endregion
						break;
					}
				case MelleVik.Modelo.Entidades.EnumTipoSistema.Infisc:
					{
						#region TipoSistema = Infisc
						if (elIxviniaXmlAutorizado != null)
						{
							if (!elIxviniaXmlAutorizado.ToString().Contains("[CDATA"))
							{
								// Versão 1 e 2 a notfse está dentro do seguinte node: NFe
								xRetorno = elIxviniaXmlAutorizado.Element(XName.Get("NFe"));
								if (xRetorno == null)
									xRetorno = elIxviniaXmlAutorizado;
							}
							else
							{
								// No caso em que o xmlnota esta dentro de uma Tag de CDATA (Necessita atribuir o conteudo da CDATA em outro XDocument)
								XDocument xDocString = XDocument.Parse(elIxviniaXmlAutorizado.Value);
								xRetorno = xDocString.Root;
							}
						}
						else
						{
							xRetorno = root.Element(XName.Get("NFe"));
							if (xRetorno == null)
								xRetorno = xRetorno = root;
						}
						#endregion
						break;
					}
				case MelleVik.Modelo.Entidades.EnumTipoSistema.SigISS:
					{
						#region TipoSistema = SigISS
						if (elIxviniaXmlAutorizado != null)
						{
							if (!elIxviniaXmlAutorizado.ToString().Contains("[CDATA"))
							{
								// Versão 1 e 2 a notfse está dentro do seguinte node: CompNfse
								var xAux = elIxviniaXmlAutorizado.Element(XName.Get("Nfs"));
								if (xAux != null)
								{
									xRetorno = xAux.Element(XName.Get("NFe"));
								}
								if (xRetorno == null)
									xRetorno = elIxviniaXmlAutorizado;
							}
							else
							{
								// No caso em que o xmlnota esta dentro de uma Tag de CDATA (Necessita atribuir o conteudo da CDATA em outro XDocument)
								XDocument xDocString = XDocument.Parse(elIxviniaXmlAutorizado.Value);
								xRetorno = xDocString.Root;
							}
						}
						else
						{
							var xAux = root.Element(XName.Get("Nfs"));
							if (xAux != null)
							{
								xRetorno = xAux.Element(XName.Get("NFe"));
							}
							if (xRetorno == null)
								xRetorno = xRetorno = root;
						}
						#endregion
						break;
					}
				case MelleVik.Modelo.Entidades.EnumTipoSistema.RetagPro:
					{
						#region TipoSistema = RetagPro
						if (elIxviniaXmlAutorizado != null)
						{
							if (!elIxviniaXmlAutorizado.ToString().Contains("[CDATA"))
							{
								// Versão 1 e 2 a notfse está dentro do seguinte node: NFe
								xRetorno = elIxviniaXmlAutorizado.Element(XName.Get("NFse"));
								if (xRetorno == null)
									xRetorno = elIxviniaXmlAutorizado;
							}
							else
							{
								// No caso em que o xmlnota esta dentro de uma Tag de CDATA (Necessita atribuir o conteudo da CDATA em outro XDocument)
								XDocument xDocString = XDocument.Parse(elIxviniaXmlAutorizado.Value);
								xRetorno = xDocString.Root;
							}
						}
						else
						{
							xRetorno = root.Element(XName.Get("NFse"));
							if (xRetorno == null)
								xRetorno = xRetorno = root;
						}
						#endregion
						break;
					}
				case MelleVik.Modelo.Entidades.EnumTipoSistema.Ponto:
					{
						#region TipoSistema = Ponto
						if (elIxviniaXmlAutorizado != null)
						{
							if (!elIxviniaXmlAutorizado.ToString().Contains("[CDATA"))
							{
								// Versão 1 e 2 a notfse está dentro do seguinte node: NotaFiscal
								xRetorno = elIxviniaXmlAutorizado.Element(XName.Get("NotaFiscal"));
								if (xRetorno == null)
									xRetorno = elIxviniaXmlAutorizado;
							}
							else
							{
								// No caso em que o xmlnota esta dentro de uma Tag de CDATA (Necessita atribuir o conteudo da CDATA em outro XDocument)
								XDocument xDocString = XDocument.Parse(elIxviniaXmlAutorizado.Value);
								xRetorno = xDocString.Root;
							}
						}
						else
						{
							xRetorno = root.Element(XName.Get("NotaFiscal"));
							if (xRetorno == null)
								xRetorno = xRetorno = root;
						}
						#endregion
						break;
					}
				case MelleVik.Modelo.Entidades.EnumTipoSistema.WebISS:
					{
						#region TipoSistema = WebISS
						if (elIxviniaXmlAutorizado != null)
						{
							if (!elIxviniaXmlAutorizado.ToString().Contains("[CDATA"))
							{
								// Versão 1 e 2 a notfse está dentro do seguinte node: Nfse
								var xAux = elIxviniaXmlAutorizado.Element(XName.Get("GerarNfseResposta"));
								if (xAux != null)
								{
									xAux = xAux.Element(XName.Get("ListaNfse"));
									if (xAux != null)
										xRetorno = xAux.Element(XName.Get("Nfse"));
								}
								if (xRetorno == null)
									xRetorno = elIxviniaXmlAutorizado;
							}
							else
							{
								// No caso em que o xmlnota esta dentro de uma Tag de CDATA (Necessita atribuir o conteudo da CDATA em outro XDocument)
								XDocument xDocString = XDocument.Parse(elIxviniaXmlAutorizado.Value);
								xRetorno = xDocString.Root;
							}
						}
						else
						{
							var xAux = root.Element(XName.Get("GerarNfseResposta"));
							if (xAux != null)
							{
								xAux = xAux.Element(XName.Get("ListaNfse"));
								if (xAux != null)
									xRetorno = xAux.Element(XName.Get("Nfse"));
							}
							if (xRetorno == null)
								xRetorno = root;
						}
						#endregion
						break;
					}
				case MelleVik.Modelo.Entidades.EnumTipoSistema.Proxxima:
					{
						#region TipoSistema = Proxxima
						if (elIxviniaXmlAutorizado != null)
						{
							if (!elIxviniaXmlAutorizado.ToString().Contains("[CDATA"))
							{
								// Versão 1 e 2 a notfse está dentro do seguinte node: nota
								xRetorno = elIxviniaXmlAutorizado.Element(XName.Get("nota"));
								if(xRetorno == null)
									xRetorno = elIxviniaXmlAutorizado;
							}
							else
							{
								// No caso em que o xmlnota esta dentro de uma Tag de CDATA (Necessita atribuir o conteudo da CDATA em outro XDocument)
								XDocument xDocString = XDocument.Parse(elIxviniaXmlAutorizado.Value);
								xRetorno = xDocString.Root;
							}
						}
						else
						{
							xRetorno = root.Element(XName.Get("nota"));
							if (xRetorno == null)
								xRetorno = root;
						}
						#endregion
						break;
					}
				case MelleVik.Modelo.Entidades.EnumTipoSistema.Invoiceiss:
					{
						#region TipoSistema = Invoiceiss
						if (elIxviniaXmlAutorizado != null)
						{
							if (!elIxviniaXmlAutorizado.ToString().Contains("[CDATA"))
							{
								// Versão 1 e 2 a notfse está dentro do seguinte node: Table
								xRetorno = elIxviniaXmlAutorizado.Element(XName.Get("Table"));
								if (xRetorno == null)
									xRetorno = elIxviniaXmlAutorizado;
							}
							else
							{
								// No caso em que o xmlnota esta dentro de uma Tag de CDATA (Necessita atribuir o conteudo da CDATA em outro XDocument)
								XDocument xDocString = XDocument.Parse(elIxviniaXmlAutorizado.Value);
								xRetorno = xDocString.Root;
							}
						}
						else
						{
							xRetorno = root.Element(XName.Get("Table"));
							if (xRetorno == null)
								xRetorno = root;
						}
						#endregion
						break;
					}
                
                #region Outros Tipos
                // These systems have no extraction rule, so the method returns null for them.
                case MelleVik.Modelo.Entidades.EnumTipoSistema.Isssonline:
					{
						break;
					}
				case MelleVik.Modelo.Entidades.EnumTipoSistema.Juridico20:
					{
						break;
					}
				case MelleVik.Modelo.Entidades.EnumTipoSistema.ItajaiSC:
					{
						break;
					}
				case MelleVik.Modelo.Entidades.EnumTipoSistema.ThemaISS:
					{
						break;
					}
				case MelleVik.Modelo.Entidades.EnumTipoSistema.SimpliSS:
					{
						break;
					}
				case MelleVik.Modelo.Entidades.EnumTipoSistema.NFSEPrti:
					{
						break;
					}
				case MelleVik.Modelo.Entidades.EnumTipoSistema.CariacicaES:
					{
						break;
					}
				case MelleVik.Modelo.Entidades.EnumTipoSistema.Metropole:
					{
						break;
					}
				case MelleVik.Modelo.Entidades.EnumTipoSistema.Riopreto:
					{
						break;
					}
					#endregion
			}
			return xRetorno?.ToString();
		}//ObterXmlAutorizadoNovo

		/// <summary>
		/// Two-step search. First it finds CompNfse in one of the ISSNet namespaces, then the Nfse
		/// inside it. If Nfse is missing, CompNfse itself is returned.
		/// </summary>
		private string ObterXmlAutorizadoIssNet(string xmlNFse)
		{
			try
			{
				var xDoc = XDocument.Parse(xmlNFse);
				var root = xDoc.Root;

				#region Definição namespaces

				const string xmlns_v201_alterado = "http://www.issnetonline.com.br/webserviceabrasf/vsd/servico_consultar_nfse_rps_resposta.xsd";
				const string xmlns_v201_v202 = "http://www.issnetonline.com.br/webserviceabrasf/vsd/servico_consultar_nfse_rps_resposta.xsd";
				#endregion
				var ixvinia_Identificacao = root.Element(XName.Get("Ixvinia_Identificacao", xmlnsHost));
				var ixvinia_XmlAutorizado = root.Element(XName.Get("Ixvinia_XmlAutorizado", xmlnsHost));
				NFSeCancelada = false;
				if (ixvinia_Identificacao != null)
				{
					this.MunicipioPrestador = TratarCampo(ixvinia_Identificacao.Element(XName.Get("Ixvinia_MunicipioPrestador", xmlnsHost)), TipoCampo.Texto);
					this.DescricaoTributacao = TratarCampo(ixvinia_Identificacao.Element(XName.Get("Ixvinia_DescricaoTributacao", xmlnsHost)), TipoCampo.Texto);
					this.MunicipioTomador = TratarCampo(ixvinia_Identificacao.Element(XName.Get("Ixvinia_MunicipioTomador", xmlnsHost)), TipoCampo.Texto);
					this.CodigoTomador = TratarCampo(ixvinia_Identificacao.Element(XName.Get("Ixvinia_CodigoTomador", xmlnsHost)), TipoCampo.Texto);
					this.LocalPrestacao = TratarCampo(ixvinia_Identificacao.Element(XName.Get("Ixvinia_LocalPrestacao", xmlnsHost)), TipoCampo.Texto);
					Decimal.TryParse(ixvinia_Identificacao.Element(XName.Get("Ixvinia_ValorLiquidoNFSe", xmlnsHost))?.Value.Replace('.' , ','), out this.ValorLiquidoNFSe);
					this.Discriminacao = TratarCampo(ixvinia_Identificacao.Element(XName.Get("Ixvinia_Discriminacao", xmlnsHost)), TipoCampo.Texto);
					var cancelada = TratarCampo(ixvinia_Identificacao.Element(XName.Get("Ixvinia_NFSeCancelada", xmlnsHost)), TipoCampo.Texto);
					this.NFSeCancelada = string.IsNullOrEmpty(cancelada) ? false : System.Convert.ToBoolean(cancelada);
				}

				XElement xCompNFSe = null, xCompNfse = null;

				if(ixvinia_XmlAutorizado != null)
				{
					if (!ixvinia_XmlAutorizado.ToString().Contains("[CDATA"))
					{ 
						// Versão 1 e 2 a notfse está dentro do seguinte node: CompNfse
						xCompNfse = ixvinia_XmlAutorizado.Element(XName.Get("CompNfse", xmlns_v201_alterado));
						if (xCompNfse == null)
							xCompNfse = ixvinia_XmlAutorizado.Element(XName.Get("CompNfse", xmlns_v201_v202));
					}
					else
					{
						// No caso em que o xmlnota esta dentro de uma Tag de CDATA (Necessita atribuir o conteudo da CDATA em outro XDocument)
						XDocument xDocString = XDocument.Parse(ixvinia_XmlAutorizado.Value);
						xCompNfse = xDocString.Root;
					}
				}
				else
				if (!root.Name.LocalName.Equals("CompNfse")) //se o rootname for igual a xCompNfse, a xml já está correto
				{
					if (root.ToString().Contains("CompNfse"))
					{
						// Versão 1 e 2 a notfse está dentro do seguinte node: CompNfse
						xCompNfse = root.Element(XName.Get("CompNfse", xmlns_v201_alterado));
						if (xCompNfse == null)
							xCompNfse = root.Element(XName.Get("CompNfse", xmlns_v201_v202));
					}
				}
				if (xCompNfse != null)
				{
					xCompNFSe = xCompNfse.Element(XName.Get("Nfse", xmlns_v201_alterado));
					if (xCompNFSe == null)
						xCompNFSe = xCompNfse.Element(XName.Get("Nfse", xmlns_v201_v202));
				}
				else
				{
					// R16o encontrou Xml dentro do campo Ixvinia_XmlAutorizado, so descarta o campo que nao interessa e pega o valor
					xCompNFSe = (ixvinia_XmlAutorizado ?? root).Element(XName.Get("Nfse", xmlns_v201_alterado));
					if (xCompNFSe == null)
						xCompNFSe = (ixvinia_XmlAutorizado ?? root).Element(XName.Get("Nfse", xmlns_v201_v202));
				}
				// So para dar a certeza de que tera algo pra ser usado
				if (xCompNFSe == null)
					xCompNFSe = xCompNfse;

				return (xCompNFSe != null) ? xCompNFSe.ToString() : null;
			}
			catch (Exception ex)
			{
				// Every failure, including XML parse errors, reaches the caller as
				// ApplicationException carrying only the original message.
				throw new ApplicationException("Erro ao obter xml Autorizado para impressão: " + ex.Message);
			}
		}//ObterXmlAutorizadoIssNet

		/// <summary>
		/// The same two-step search as ObterXmlAutorizadoIssNet, using the Abrasf namespace. The
		/// inner Nfse is also tried without a namespace.
		/// </summary>
		private string ObterXmlAutorizadoIssNetV204(string xmlNfse)
		{
			try
			{
				var xDoc = XDocument.Parse(xmlNfse);
				var root = xDoc.Root;

				#region Definição namespaces v204
				const string xmlns_v203 = "http://www.abrasf.org.br/nfse.xsd";

				#endregion
				var ixvinia_Identificacao = root.Element(XName.Get("Ixvinia_Identificacao", xmlnsHost));
				var ixvinia_XmlAutorizado = root.Element(XName.Get("Ixvinia_XmlAutorizado", xmlnsHost));
				NFSeCancelada = false;
				if (ixvinia_Identificacao != null)
				{
					MunicipioPrestador = TratarCampo(ixvinia_Identificacao.Element(XName.Get("Ixvinia_MunicipioPrestador", xmlnsHost)), TipoCampo.Texto);
					DescricaoTributacao = TratarCampo(ixvinia_Identificacao.Element(XName.Get("Ixvinia_DescricaoTributacao", xmlnsHost)), TipoCampo.Texto);
					MunicipioTomador = TratarCampo(ixvinia_Identificacao.Element(XName.Get("Ixvinia_MunicipioTomador", xmlnsHost)), TipoCampo.Texto);
					CodigoTomador = TratarCampo(ixvinia_Identificacao.Element(XName.Get("Ixvinia_CodigoTomador", xmlnsHost)), TipoCampo.Texto);
					LocalPrestacao = TratarCampo(ixvinia_Identificacao.Element(XName.Get("Ixvinia_LocalPrestacao", xmlnsHost)), TipoCampo.Texto);
					Decimal.TryParse(ixvinia_Identificacao.Element(XName.Get("Ixvinia_ValorLiquidoNFSe", xmlnsHost))?.Value.Replace('.' , ','), out this.ValorLiquidoNFSe);
					Discriminacao = TratarCampo(ixvinia_Identificacao.Element(XName.Get("Ixvinia_Discriminacao", xmlnsHost)), TipoCampo.Texto);
					var cancelada = TratarCampo(ixvinia_Identificacao.Element(XName.Get("Ixvinia_NFSeCancelada", xmlnsHost)), TipoCampo.Texto);
					NFSeCancelada = string.IsNullOrEmpty(cancelada) ? false : System.Convert.ToBoolean(cancelada);
				}

				XElement xCompNFSe = null, xNota = null;

				if (ixvinia_XmlAutorizado != null)
				{
					if (!ixvinia_XmlAutorizado.ToString().Contains("[CDATA"))
					{
						// Versão 1 e 2 a notfse está dentro do seguinte node: CompNfse
						xNota = ixvinia_XmlAutorizado.Element(XName.Get("CompNfse", xmlns_v203));
						if (xNota == null)
							xNota = ixvinia_XmlAutorizado.Element(XName.Get("CompNfse", xmlns_v203));
					}
					else
					{
						// No caso em que o xmlnota esta dentro de uma Tag de CDATA (Necessita atribuir o conteudo da CDATA em outro XDocument)
						XDocument xDocString = XDocument.Parse(ixvinia_XmlAutorizado.Value);
						xNota = xDocString.Root;
					}
				}
				else
				if (!root.Name.LocalName.Equals("CompNfse")) //se o rootname for igual a xCompNfse, a xml já está correto
				{
					if (root.ToString().Contains("CompNfse"))
					{
						// Versão 1 e 2 a notfse está dentro do seguinte node: CompNfse
						xNota = root.Element(XName.Get("CompNfse", xmlns_v203));
						if (xCompNFSe == null)
							xNota = root.Element(XName.Get("CompNfse", xmlns_v203));
					}
				}
				if (xNota != null)
				{
					// Nfse is looked up inside the located CompNfse. If it is missing, the element
					// assigned below makes CompNfse the result.
					xCompNFSe = xNota.Element(XName.Get("Nfse", xmlns_v203));
					if (xCompNFSe == null)
						xCompNFSe = xNota.Element(XName.Get("Nfse"));
				}
				else
				{
					// R16o encontrou Xml dentro do campo Ixvinia_XmlAutorizado, so descarta o campo que nao interessa e pega o valor
					xCompNFSe = (ixvinia_XmlAutorizado ?? root).Element(XName.Get("Nfse", xmlns_v203));
					if (xCompNFSe == null)
						xCompNFSe = (ixvinia_XmlAutorizado ?? root).Element(XName.Get("Nfse"));
				}
				// So para dar a certeza de que tera algo pra ser usado
				if (xCompNFSe == null)
					xCompNFSe = xNota;


				return (xCompNFSe != null) ? xCompNFSe.ToString() : null;
			}
			catch (Exception ex)
			{
				throw new ApplicationException("Erro ao obter xml Autorizado para impressão: " + ex.Message);
			}
		}//ObterXmlAutorizadoIssNetV204

		/// <summary>
		/// Layout for the national NFSe namespace. It returns the NFSe element, or null when none
		/// is found.
		/// </summary>
		private string ObterXmlAutorizadoIssNetNacionalV101(string xmlNfse)
		{
			try
			{
				var xDoc = XDocument.Parse(xmlNfse);
				var root = xDoc.Root;

				#region Definição namespaces
				const string xmlns_v101 = "http://www.sped.fazenda.gov.br/nfse";
                #endregion
                var ixvinia_Identificacao = GetElement("Ixvinia_Identificacao", root, xmlnsHost);
				var ixvinia_XmlAutorizado = GetElement("Ixvinia_XmlAutorizado", root, xmlnsHost);

				NFSeCancelada = false;
				SetarDadosPrincipais(ixvinia_Identificacao);

				XElement xNFSe = null;
				if (ixvinia_XmlAutorizado != null)
				{
					// Outside CDATA, only a direct NFSe child in the national namespace is taken.
					if (!ixvinia_XmlAutorizado.ToString().Contains("[CDATA"))
						xNFSe = GetElement("NFSe", ixvinia_XmlAutorizado, xmlns_v101); 
					else
					{
						// No caso em que o xmlnota esta dentro de uma Tag de CDATA (Necessita atribuir o conteudo da CDATA em outro XDocument)
						XDocument xDocString = XDocument.Parse(ixvinia_XmlAutorizado.Value);
						xNFSe = xDocString.Root;
					}
				}
				else
				{
					if (!root.Name.LocalName.Equals("NFSe")) //se o rootname for igual a xNFSe, a xml já está correto
					{
						if (root.ToString().Contains("NFSe"))
						{
							xNFSe = GetElement("NFSe", root, xmlns_v101);
						}
					}
				}

				return (xNFSe != null) ? xNFSe.ToString() : null;
			}
			catch (Exception ex)
			{
				throw new ApplicationException("Erro ao obter xml autorizado para impressão: " + ex.Message);
			}
		}//ObterXmlAutorizadoIssNetNacionalV101

		#region UTILS
		/// <summary>
		/// The shorter overloads pass null for the missing format or mask. With no mask, the text
		/// gets entity decoding.
		/// </summary>
		private static string TratarCampo(XElement elemento, TipoCampo tipo, string formatacao)
		{
			return TratarCampo(elemento, tipo, formatacao, null);
		}

		private static string TratarCampo(XElement elemento, TipoCampo tipo)
		{
			return TratarCampo(elemento, tipo, null);
		}

		private static string TratarCampo(XElement elemento)
		{
			return TratarCampo(elemento, TipoCampo.Texto);
		}

		private static string TratarCampo(XElement elemento, TipoCampo tipo, string formatacao, string mascara)
		{
			var valor = elemento?.Value;

			// A missing or empty element returns the type's default straight away, skipping
			// formatting and mask: "0" for whole numbers, "0,00" for values, and empty text for
			// everything else.
			if (string.IsNullOrEmpty(valor))
			{
				if (tipo == TipoCampo.NumeroInteiro)
					return "0";
				else if (tipo == TipoCampo.NumeroValor)
					return "0,00";
				else
					return string.Empty;
			}

			var valorFinal = valor;
			// FORMATAR
			if (!string.IsNullOrEmpty(formatacao))
			{
				switch (tipo)
				{
					case TipoCampo.Data:
						{
							valorFinal = string.IsNullOrEmpty(valorFinal) ? string.Empty : valorFinal;
							DateTime dt;
							// Dates that do not parse in the current culture are passed on
							// unchanged.
							if (DateTime.TryParse(valorFinal, out dt))
								valorFinal = Convert.ToDateTime(valorFinal).ToString(formatacao);
							break;
						}
					case TipoCampo.NumeroInteiro:
						{
							valorFinal = string.IsNullOrEmpty(valorFinal) ? "0" : valorFinal;
							// All minus signs are removed before parsing, so "-15" formatted with
							// "000" prints "015".
							valorFinal = valorFinal.Replace("-", "");
							long val;
							if (long.TryParse(valorFinal, out val))
								valorFinal = Convert.ToInt64(valorFinal).ToString(formatacao);
							break;
						}
					case TipoCampo.NumeroValor:
						{
							valorFinal = string.IsNullOrEmpty(valorFinal) ? "0" : valorFinal;
							// The value is switched to a dot decimal and converted with en-US, so
							// "12,5" is read as 12.5. ToString then uses the current culture, so
							// "N2" under pt-BR prints "12,50".
							valorFinal = valorFinal.Replace(',', '.');
							decimal dec;
							if (decimal.TryParse(valorFinal, out dec))
								valorFinal = Convert.ToDecimal(valorFinal, new System.Globalization.CultureInfo("en-US")).ToString(formatacao);

							break;
						}
				}
			}
			// Se existir uma mascara Aplica ela no campo
			if (!string.IsNullOrEmpty(mascara))
				valorFinal = Formatar(valorFinal, mascara);
			else
			{
				valorFinal = ConverterCaractersEspeciais(valorFinal);
			}
			return valorFinal;
		}

		/// <summary>
		/// Removes dashes, parentheses and spaces, then formats by digit count. Eight digits give
		/// "####-####", eleven give "## #####-####", and any other count gives "## ####-####":
		/// "(61) 3123-4567" becomes "61 3123-4567". Text that is not numeric returns empty.
		/// </summary>
		private static string TratarTelefone(string _numero)
		{
			//TRATANDO O TELEFONE
			string telefone = string.Empty;
			if (!string.IsNullOrEmpty(_numero))
			{
				_numero = _numero.Replace("-", "").Replace("(", "").Replace(")", "").Replace(" ", "");
				var tamTelefone = _numero.Length;
				bool valido;
				long fone;
				// Parsing as long drops leading zeros, so "01234567" prints as "123-4567".
				valido = long.TryParse(_numero, out fone);
				if (valido)
				{
					switch (tamTelefone)
					{
						case 8:
							telefone = fone.ToString("####-####");
							break;
						case 11:
							telefone = fone.ToString("## #####-####");
							break;

						//TELEFONE DO TIPO 6131234567
						default:
							telefone = fone.ToString("## ####-####");
							break;
					}
				}
			}
			return telefone;
		}
		/// <summary>
		/// Converte os caracteres especiais à seus símbolos através da tabela abaixo
		/// Caracter Especial   ->  Símbolo
		/// &amp;apos;          ->  "'"
		/// &amp;quot;          ->  '"'
		/// &amp;amp;           ->  "&"
		/// &amp;lt;            ->  "<"
		/// &amp;gt;            ->  ">"
		/// </summary>
		/// <param name="valor">Valor a ser convertido</param>
		/// <returns>String tratada</returns>
		private static string ConverterCaractersEspeciais(string valor)
		{
			string res = string.Empty;
			// The replacements run in this order, and "&amp;" comes first, so "&amp;lt;" ends up
			// as "<".
			res = valor.Replace("&amp;", "&")
                    .Replace("&lt;", "<")
                    .Replace("&gt;", ">")
                    .Replace("&apos;", "'")
                    .Replace("&quot;", "\"")
                    .Replace("&#34;", "'");
			return res;
		}

		private string ObterDescricaoTributacao(string codTributacao)
		{
			string desc = string.Empty;

            // Dots are removed so that a code like "01.07" matches the "0107" form in the file.
            string codTributEncontrado = codTributacao.Replace(".", "");
			// The path is relative, so it resolves against the process's current directory. If the
			// file is missing, the result is an empty description.
			var arquivoTributacao = string.Format("Relatorio\\{0}", "listaAtividades.txt");
			if (File.Exists(arquivoTributacao))
			{
				// The activity list is read as ISO-8859-1 so that accented characters come through
				// correctly.
				var sr = new StreamReader(arquivoTributacao, Encoding.GetEncoding("ISO-8859-1"));
				while(!sr.EndOfStream)
				{
					//\tCódigo\CNAE-2.0
					string linha = sr.ReadLine();
					var dadosLinha = linha.Split(char.Parse("\\"));
					// Expected line form is a tab, the code, a backslash, then the description.
					// Lines that do not split into exactly two parts are ignored.
					if (dadosLinha.Length == 2)
					{
						var codTributTxt = dadosLinha[0].Replace("\t", "");// TIRANDO O TAB
						// The loop does not stop on a match, so when a code appears more than once
						// the last line wins.
						if (codTributTxt.Equals(codTributEncontrado))
							desc = ConverterCaractersEspeciais(dadosLinha[1].Trim());
					}
				}
			}
			return desc;
		}
		private static string Formatar(string valor, string mascara)
		{
			if (string.IsNullOrEmpty(valor))
				return string.Empty;
			// Only digit characters are kept, so separators already in the value are discarded
			// before the mask is applied.
			StringBuilder numerosContidosNaStringOriginal = new StringBuilder();
			foreach (char caracter in valor)
			{
				if (Char.IsNumber(caracter))
					numerosContidosNaStringOriginal.Append(caracter);
			}
			int indexMascara = mascara.Length;
			int indexNumerosDaStringOriginal = numerosContidosNaStringOriginal.Length;

			// The mask is walked from its right end, using up one '#' per digit, so the digits
			// line up to the right. Mask text left of the first '#' used is dropped. With mask
			// "###.###-##", "12345" gives "123-45". When there are more digits than '#', the
			// leading digits are lost: "1234567" with "##-##" gives "45-67".
			while ((indexNumerosDaStringOriginal > 0) && (indexMascara > 0))
			{
				if (mascara[--indexMascara] == '#')
					indexNumerosDaStringOriginal--;
			}
			StringBuilder retorno = new StringBuilder();
			for (; indexMascara < mascara.Length; indexMascara++)
			{
				// indexNumerosDaStringOriginal starts at the count of surplus leading digits. Each
				// '#' from here on reads the next digit, so the index never passes the end of the
				// digit buffer.
				retorno.Append(mascara[indexMascara] == '#' ? numerosContidosNaStringOriginal[indexNumerosDaStringOriginal++] : mascara[indexMascara]);
			}
			return retorno.ToString();
		}

		/// <summary>
		/// Gera o caminho e o nome do Pdf para impressão
		/// </summary>
		/// <param name="idNotaFiscal"></param>
		/// <returns>\Temp\NUM_NF_COD_VERIFICACAO.pdf</returns>
		private string GerarNomeArquivoPdf(UInt16 idNotaFiscal)
		{
			string caminhoNomeArquivoPdf = string.Empty, codigoVerificacao;
			try
			{
				// A missing row makes the lookup throw, which is caught, and a placeholder text
				// replaces the value.
				codigoVerificacao = dsNFSeDanfe.IdentificacaoNF.FindByIdNotaFiscal(idNotaFiscal.ToString()).CodigoVerificacao;
			}
			catch (Exception)
			{
				codigoVerificacao = "SEM_CODIGO_VERIFICACAO";
			}
			string nfe;
			try
			{
				nfe = dsNFSeDanfe.IdentificacaoNF.FindByIdNotaFiscal(idNotaFiscal.ToString()).Numero;
			}
			catch (Exception)
			{
				nfe = "SEM_NUMERONOTA";
			}
			caminhoNomeArquivoPdf = string.Format(@"{0}\{1}_{2}.pdf", Path.GetTempPath(), nfe, codigoVerificacao);
			return caminhoNomeArquivoPdf;
		}
		/// <summary>
		/// Adds one cancellation row per call. Sucesso stores the flag as the text "True" or
		/// "False", and the message is always the fixed cancelled text.
		/// </summary>
		private void GerarDadosNFSeCancelada(UInt16 idNota)
		{
			DsDanfeNFSe.NfseCancelamentoRow rowNFCanc = dsNFSeDanfe.NfseCancelamento.NewNfseCancelamentoRow();
			rowNFCanc.IdNotaFiscal	= idNota.ToString();
			rowNFCanc.Sucesso		= NFSeCancelada.ToString();
			rowNFCanc.Mensagem		= "NOTA FISCAL CANCELADA";
			dsNFSeDanfe.NfseCancelamento.AddNfseCancelamentoRow(rowNFCanc);
		}
		/// <summary>
		/// Loads the configured layout when its file exists. Otherwise it loads a default layout
		/// from the application folder, chosen by TipoLayoutNFSe. The caller owns the returned
		/// ReportDocument and must dispose it.
		/// </summary>
		private ReportDocument GerarExportacaoReport(DsDanfeNFSe dsNota)
		{
			try
			{
				ReportDocument rptCrystal = new ReportDocument();

				if (UmEmitente.ConfigDanfse != null && !string.IsNullOrEmpty(UmEmitente.ConfigDanfse.NomeLayoutNFSe) && File.Exists(UmEmitente.ConfigDanfse.NomeLayoutNFSe))
				{
					try
					{
						rptCrystal.Load(UmEmitente.ConfigDanfse.NomeLayoutNFSe);
					}
					catch (Exception ex)
					{
						// A layout that fails to load is deleted, so the next call finds no file
						// and uses the default layout.
						if (File.Exists(UmEmitente.ConfigDanfse.NomeLayoutNFSe))
							File.Delete(UmEmitente.ConfigDanfse.NomeLayoutNFSe);
						throw ex;
					}
				}
				else
				{
					string localRelatorioPadrao;
					if (UmEmitente.ConfigDanfse != null && UmEmitente.ConfigDanfse.TipoLayoutNFSe == MelleVik.Modelo.Entidades.TipoLayoutDanfse.LayoutPadrao2)
						localRelatorioPadrao = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LayoutPadraoNFSeModII.rpt");
					else
						localRelatorioPadrao = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LayoutPadraoNFSe.rpt");
					
					rptCrystal.Load(localRelatorioPadrao);
				}
				// The data source is bound only after Load, because binding needs a loaded report.
				rptCrystal.SetDataSource(dsNota);
				return rptCrystal;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		/// <summary>
		/// Always uses the fixed RPS layout from the application folder and ignores ConfigDanfse.
		/// </summary>
		private ReportDocument GerarExportacaoRPSReport(DsDanfeNFSe dsRps)
		{
			try
			{
				ReportDocument rptCrystal = new ReportDocument();
				string localRelatorioPadraoRPS = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LayoutRPSUberlandia.rpt");
				rptCrystal.Load(localRelatorioPadraoRPS);
				rptCrystal.SetDataSource(dsRps);
				return rptCrystal;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		#endregion
	}
}
