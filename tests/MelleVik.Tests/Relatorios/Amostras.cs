/*
 * Holds the fixed fiscal XML samples the report tests print, and turns a rendered PDF back into
 * text so tests can assert on it. NFe is a method because tests vary its key, model and delivery
 * block. CTe, Gnre and the two NFS-e documents are fixed strings, and EnvelopeNFSe wraps any
 * authorised NFS-e in the print envelope. Tests call EmPortugues before printing, since the
 * asserted amounts use comma decimals, then pass the PDF bytes to Texto and search the returned
 * lines. The samples are verbatim strings, so a doubled quote stands for one quote and the line
 * breaks inside them become part of the XML.
 */
using System.Linq;
using System.Text;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;

namespace MelleVik.Tests.Relatorios
{
    /// <summary>Small sample documents shared by the report tests, and the text of a PDF page by page.</summary>
    internal static class Amostras
    {
        /// <summary>
        /// Chave is the default key of NFe. It fills the infNFe Id after the NFe prefix and
        /// protNFe's chNFe, and CTe cites it in infDoc. In the NF-e sample the two items total 2 ×
        /// 10.00 + 3 × 5.00 = 35.00, given as both vProd and vNF. ICMS at 18% is 3.60 and 2.70,
        /// 6.30 in all. A modelo of 65 adds infNFeSupl with a QR code address built from the key,
        /// and entrega adds an entrega block before the items.
        /// </summary>
        public const string Chave = "35241212345678000195550010000012341000012345";

        /// <summary>An authorised NF-e 4.00 with two items (model 65 gives an NFC-e); entrega adds a delivery place.</summary>
        public static string NFe(string chave = Chave, string modelo = "55", bool entrega = false) =>
@"<nfeProc versao=""4.00"" xmlns=""http://www.portalfiscal.inf.br/nfe""><NFe><infNFe versao=""4.00"" Id=""NFe" + chave + @""">
<ide><cUF>35</cUF><cNF>00001234</cNF><natOp>VENDA</natOp><mod>" + modelo + @"</mod><serie>1</serie><nNF>1234</nNF><dhEmi>2024-12-10T10:00:00-03:00</dhEmi><dhSaiEnt>2024-12-10T10:00:00-03:00</dhSaiEnt><tpNF>1</tpNF><idDest>1</idDest><cMunFG>3550308</cMunFG><tpImp>1</tpImp><tpEmis>1</tpEmis><cDV>5</cDV><tpAmb>1</tpAmb><finNFe>1</finNFe><indFinal>1</indFinal><indPres>1</indPres><procEmi>0</procEmi><verProc>1.0</verProc></ide>
<emit><CNPJ>12345678000195</CNPJ><xNome>EMITENTE TESTE LTDA</xNome><enderEmit><xLgr>RUA A</xLgr><nro>10</nro><xBairro>CENTRO</xBairro><cMun>3550308</cMun><xMun>SAO PAULO</xMun><UF>SP</UF><CEP>01001000</CEP><cPais>1058</cPais><xPais>BRASIL</xPais><fone>1133334444</fone></enderEmit><IE>111111111111</IE><CRT>3</CRT></emit>
<dest><CNPJ>98765432000198</CNPJ><xNome>DESTINATARIO TESTE</xNome><enderDest><xLgr>RUA B</xLgr><nro>20</nro><xBairro>BAIRRO</xBairro><cMun>3550308</cMun><xMun>SAO PAULO</xMun><UF>SP</UF><CEP>01002000</CEP><cPais>1058</cPais><xPais>BRASIL</xPais></enderDest><indIEDest>9</indIEDest></dest>" +
(entrega ? "<entrega><CNPJ>98765432000198</CNPJ><xLgr>RUA C</xLgr><nro>30</nro><xBairro>BAIRRO</xBairro><cMun>3550308</cMun><xMun>SAO PAULO</xMun><UF>SP</UF></entrega>" : "") + @"
<det nItem=""1""><prod><cProd>P1</cProd><cEAN>SEM GTIN</cEAN><xProd>PARAFUSO</xProd><NCM>73181500</NCM><CFOP>5102</CFOP><uCom>UN</uCom><qCom>2.0000</qCom><vUnCom>10.00</vUnCom><vProd>20.00</vProd><cEANTrib>SEM GTIN</cEANTrib><uTrib>UN</uTrib><qTrib>2.0000</qTrib><vUnTrib>10.00</vUnTrib><indTot>1</indTot></prod><imposto><ICMS><ICMS00><orig>0</orig><CST>00</CST><modBC>3</modBC><vBC>20.00</vBC><pICMS>18.00</pICMS><vICMS>3.60</vICMS></ICMS00></ICMS></imposto></det>
<det nItem=""2""><prod><cProd>P2</cProd><cEAN>SEM GTIN</cEAN><xProd>PORCA</xProd><NCM>73181600</NCM><CFOP>5102</CFOP><uCom>UN</uCom><qCom>3.0000</qCom><vUnCom>5.00</vUnCom><vProd>15.00</vProd><cEANTrib>SEM GTIN</cEANTrib><uTrib>UN</uTrib><qTrib>3.0000</qTrib><vUnTrib>5.00</vUnTrib><indTot>1</indTot></prod><imposto><ICMS><ICMS00><orig>0</orig><CST>00</CST><modBC>3</modBC><vBC>15.00</vBC><pICMS>18.00</pICMS><vICMS>2.70</vICMS></ICMS00></ICMS></imposto></det>
<total><ICMSTot><vBC>35.00</vBC><vICMS>6.30</vICMS><vICMSDeson>0.00</vICMSDeson><vFCP>0.00</vFCP><vBCST>0.00</vBCST><vST>0.00</vST><vFCPST>0.00</vFCPST><vFCPSTRet>0.00</vFCPSTRet><vProd>35.00</vProd><vFrete>0.00</vFrete><vSeg>0.00</vSeg><vDesc>0.00</vDesc><vII>0.00</vII><vIPI>0.00</vIPI><vIPIDevol>0.00</vIPIDevol><vPIS>0.00</vPIS><vCOFINS>0.00</vCOFINS><vOutro>0.00</vOutro><vNF>35.00</vNF></ICMSTot></total>
<transp><modFrete>9</modFrete></transp><pag><detPag><tPag>01</tPag><vPag>35.00</vPag></detPag></pag><infAdic><infCpl>SEM OBSERVACAO</infCpl></infAdic>
</infNFe>" +
(modelo == "65" ? "<infNFeSupl><qrCode>http://127.0.0.1/qrcode?p=" + chave + "</qrCode><urlChave>http://127.0.0.1/consulta</urlChave></infNFeSupl>" : "") + @"</NFe><protNFe versao=""4.00""><infProt><tpAmb>1</tpAmb><verAplic>SP</verAplic><chNFe>" + chave + @"</chNFe><dhRecbto>2024-12-10T10:00:05-03:00</dhRecbto><nProt>135240000012345</nProt><digVal>x</digVal><cStat>100</cStat><xMotivo>Autorizado o uso da NF-e</xMotivo></infProt></protNFe></nfeProc>";

        /// <summary>
        /// Key of the CT-e sample, used in its infCte Id after the CTe prefix and in protCTe's
        /// chCTe. In that sample the service value 150.00 carries ICMS at 12%, which is 18.00, and
        /// the cargo refers to the NF-e sample by Chave.
        /// </summary>
        public const string ChaveCTe = "35241212345678000195570010000000561000000563";

        /// <summary>
        /// Because this is static readonly, the concatenation runs once, when the class is first
        /// used. ChaveCTe and Chave must stay const or be declared above it: static field
        /// initializers run in textual order, and a later non-const field would still be null here.
        /// </summary>
        public static readonly string CTe =
@"<cteProc versao=""3.00"" xmlns=""http://www.portalfiscal.inf.br/cte""><CTe><infCte versao=""3.00"" Id=""CTe" + ChaveCTe + @""">
<ide><cUF>35</cUF><cCT>00000056</cCT><CFOP>5353</CFOP><natOp>PRESTACAO DE SERVICO</natOp><mod>57</mod><serie>1</serie><nCT>56</nCT><dhEmi>2024-12-10T10:00:00-03:00</dhEmi><tpImp>1</tpImp><tpEmis>1</tpEmis><cDV>3</cDV><tpAmb>1</tpAmb><tpCTe>0</tpCTe><procEmi>0</procEmi><verProc>1.0</verProc><cMunEnv>3550308</cMunEnv><xMunEnv>SAO PAULO</xMunEnv><UFEnv>SP</UFEnv><modal>01</modal><tpServ>0</tpServ><cMunIni>3550308</cMunIni><xMunIni>SAO PAULO</xMunIni><UFIni>SP</UFIni><cMunFim>3304557</cMunFim><xMunFim>RIO DE JANEIRO</xMunFim><UFFim>RJ</UFFim><retira>1</retira><indIEToma>1</indIEToma><toma3><toma>0</toma></toma3></ide>
<emit><CNPJ>12345678000195</CNPJ><IE>111111111111</IE><xNome>TRANSPORTADORA TESTE</xNome><enderEmit><xLgr>RUA A</xLgr><nro>10</nro><xBairro>CENTRO</xBairro><cMun>3550308</cMun><xMun>SAO PAULO</xMun><CEP>01001000</CEP><UF>SP</UF></enderEmit></emit>
<rem><CNPJ>98765432000198</CNPJ><IE>222222222222</IE><xNome>REMETENTE TESTE</xNome><enderReme><xLgr>RUA B</xLgr><nro>20</nro><xBairro>BAIRRO</xBairro><cMun>3550308</cMun><xMun>SAO PAULO</xMun><CEP>01002000</CEP><UF>SP</UF><cPais>1058</cPais><xPais>BRASIL</xPais></enderReme></rem>
<dest><CNPJ>11222333000144</CNPJ><IE>333333333333</IE><xNome>DESTINATARIO TESTE</xNome><enderDest><xLgr>RUA C</xLgr><nro>30</nro><xBairro>BAIRRO</xBairro><cMun>3304557</cMun><xMun>RIO DE JANEIRO</xMun><CEP>20000000</CEP><UF>RJ</UF><cPais>1058</cPais><xPais>BRASIL</xPais></enderDest></dest>
<vPrest><vTPrest>150.00</vTPrest><vRec>150.00</vRec><Comp><xNome>FRETE</xNome><vComp>150.00</vComp></Comp></vPrest>
<imp><ICMS><ICMS00><CST>00</CST><vBC>150.00</vBC><pICMS>12.00</pICMS><vICMS>18.00</vICMS></ICMS00></ICMS></imp>
<infCTeNorm><infCarga><vCarga>1000.00</vCarga><proPred>PECAS</proPred><infQ><cUnid>01</cUnid><tpMed>PESO BRUTO</tpMed><qCarga>10.0000</qCarga></infQ></infCarga><infDoc><infNFe><chave>" + Chave + @"</chave></infNFe></infDoc></infCTeNorm>
</infCte></CTe><protCTe versao=""3.00""><infProt><tpAmb>1</tpAmb><verAplic>SP</verAplic><chCTe>" + ChaveCTe + @"</chCTe><dhRecbto>2024-12-10T10:00:05-03:00</dhRecbto><nProt>135240000056789</nProt><digVal>x</digVal><cStat>100</cStat><xMotivo>Autorizado o uso do CT-e</xMotivo></infProt></protCTe></cteProc>";

        /// <summary>
        /// A guias list with a single guia. Unlike the NF-e samples, its amounts are written with a
        /// comma, as 42,50, and the principal equals the total to receive. The NFS-e samples below
        /// are consistent in the same way: the ABRASF base of 500.00 at 2.00% gives ValorIss 10.00,
        /// and the national 300.00 at 3.00% gives vISSQN 9.00. EnvelopeNFSe puts the authorised XML
        /// inside CDATA, so that XML must not itself contain the sequence that closes a CDATA
        /// section. It writes cancelada as true or false.
        /// </summary>
        public static readonly string Gnre =
@"<guias><guia><cNumeroControle>1234567890123456</cNumeroControle><cRazaoSocialEmitente>EMITENTE TESTE LTDA</cRazaoSocialEmitente><cUfFavorecida>RJ</cUfFavorecida><cCodigoReceita>100099</cCodigoReceita><cCnpjCpfEmitente>12345678000195</cCnpjCpfEmitente><cEnderecoEmitente>RUA A, 10</cEnderecoEmitente><cMunicipioEmitente>SAO PAULO</cMunicipioEmitente><cUfEmitente>SP</cUfEmitente><cCepEmitente>01001000</cCepEmitente><cFoneEmitente>1133334444</cFoneEmitente><cDtVencimento>20/12/2024</cDtVencimento><cDocumentoOrigem>1234</cDocumentoOrigem><cPeriodoReferencia>12/2024</cPeriodoReferencia><cValorPrincipal>42,50</cValorPrincipal><cTotalReceber>42,50</cTotalReceber><cCnpjCpfDestinatario>98765432000198</cCnpjCpfDestinatario><cRazaoSocialDestinatario>DESTINATARIO TESTE</cRazaoSocialDestinatario><cMunicipioDestinatario>RIO DE JANEIRO</cMunicipioDestinatario><cCodigoBarra>85890000000425000000100099123456789012345678</cCodigoBarra></guia></guias>";

        /// <summary>The service's print envelope: the issuing system's data and the authorised XML in CDATA.</summary>
        public static string EnvelopeNFSe(string xmlAutorizado, bool cancelada) =>
@"<Ixvinia_ImpressaoNFSe xmlns=""http://www.ixvinia.com.br/HostNFe""><Ixvinia_Identificacao><Ixvinia_NFSeCancelada>" + (cancelada ? "true" : "false") +
@"</Ixvinia_NFSeCancelada></Ixvinia_Identificacao><Ixvinia_XmlAutorizado><![CDATA[" + xmlAutorizado + "]]></Ixvinia_XmlAutorizado></Ixvinia_ImpressaoNFSe>";

        /// <summary>ABRASF 2.02 answer to the query by RPS, as WebISS returns it.</summary>
        public static readonly string NFSeAbrasf =
@"<ConsultarNfseRpsResposta xmlns=""http://www.abrasf.org.br/nfse.xsd""><CompNfse><Nfse versao=""2.02""><InfNfse Id=""N77"">
<Numero>202400000077</Numero><CodigoVerificacao>AB12CD34</CodigoVerificacao><DataEmissao>2024-12-10T10:00:00</DataEmissao>
<ValoresNfse><BaseCalculo>500.00</BaseCalculo><Aliquota>2.00</Aliquota><ValorIss>10.00</ValorIss><ValorLiquidoNfse>500.00</ValorLiquidoNfse></ValoresNfse>
<PrestadorServico><IdentificacaoPrestador><CpfCnpj><Cnpj>12345678000195</Cnpj></CpfCnpj><InscricaoMunicipal>12345</InscricaoMunicipal></IdentificacaoPrestador><RazaoSocial>PRESTADOR TESTE LTDA</RazaoSocial>
<Endereco><Endereco>RUA A</Endereco><Numero>10</Numero><Bairro>CENTRO</Bairro><CodigoMunicipio>3550308</CodigoMunicipio><Uf>SP</Uf><Cep>01001000</Cep></Endereco></PrestadorServico>
<DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>15</Numero><Serie>A</Serie><Tipo>1</Tipo></IdentificacaoRps><DataEmissao>2024-12-10</DataEmissao><Status>1</Status></Rps><Competencia>2024-12-10</Competencia>
<Servico><Valores><ValorServicos>500.00</ValorServicos><ValorIss>10.00</ValorIss><Aliquota>2.00</Aliquota></Valores><IssRetido>2</IssRetido><ItemListaServico>01.07</ItemListaServico><Discriminacao>SUPORTE TECNICO MENSAL</Discriminacao><CodigoMunicipio>3550308</CodigoMunicipio></Servico>
<Tomador><IdentificacaoTomador><CpfCnpj><Cnpj>98765432000198</Cnpj></CpfCnpj></IdentificacaoTomador><RazaoSocial>TOMADOR TESTE</RazaoSocial><Endereco><Endereco>RUA B</Endereco><Numero>20</Numero><Bairro>BAIRRO</Bairro><CodigoMunicipio>3550308</CodigoMunicipio><Uf>SP</Uf><Cep>01002000</Cep></Endereco></Tomador>
<OptanteSimplesNacional>2</OptanteSimplesNacional><IncentivoFiscal>2</IncentivoFiscal></InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse></ConsultarNfseRpsResposta>";

        /// <summary>National NFS-e (infNFSe with its DPS).</summary>
        public static readonly string NFSeNacional =
@"<NFSe versao=""1.00"" xmlns=""http://www.sped.fazenda.gov.br/nfse""><infNFSe Id=""NFS35503082212345678000195000000000008824120000000000"">
<nNFSe>88</nNFSe><dhProc>2024-12-10T10:00:05-03:00</dhProc>
<emit><CNPJ>12345678000195</CNPJ><IM>12345</IM><xNome>PRESTADOR TESTE LTDA</xNome><enderNac><xLgr>RUA A</xLgr><nro>10</nro><xBairro>CENTRO</xBairro><cMun>3550308</cMun><UF>SP</UF><CEP>01001000</CEP></enderNac></emit>
<valores><vBC>300.00</vBC><pAliqAplic>3.00</pAliqAplic><vISSQN>9.00</vISSQN><vLiq>300.00</vLiq></valores>
<DPS versao=""1.00""><infDPS Id=""DPS1""><tpAmb>1</tpAmb><dhEmi>2024-12-10T10:00:00-03:00</dhEmi><serie>900</serie><nDPS>31</nDPS><dCompet>2024-12-10</dCompet>
<prest><CNPJ>12345678000195</CNPJ><regTrib><opSimpNac>1</opSimpNac><regEspTrib>0</regEspTrib></regTrib></prest>
<toma><CPF>12345678909</CPF><xNome>TOMADOR NACIONAL</xNome><end><endNac><cMun>3550308</cMun><CEP>01002000</CEP></endNac><xLgr>RUA B</xLgr><nro>20</nro><xBairro>BAIRRO</xBairro></end></toma>
<serv><locPrest><cLocPrestacao>3550308</cLocPrestacao></locPrest><cServ><cTribNac>010701</cTribNac><xDescServ>DESENVOLVIMENTO DE SISTEMA</xDescServ></cServ></serv>
<valores><vServPrest><vServ>300.00</vServ></vServPrest><trib><tribMun><tribISSQN>1</tribISSQN><pAliq>3.00</pAliq><tpRetISSQN>1</tpRetISSQN></tribMun></trib></valores>
</infDPS></DPS></infNFSe></NFSe>";

        /// <summary>The processors format amounts in the current culture; the programs run under pt-BR.</summary>
        public static void EmPortugues()
        {
            // Setting CultureInfo.CurrentCulture changes the culture of the calling thread, which
            // is why each test calls this before printing rather than once for the whole run.
            // Under pt-BR, 35.00 prints as 35,00.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("pt-BR");
        }

        /// <summary>The strings the PDF draws, one per line.</summary>
        public static string Texto(byte[] pdf)
        {
            // Only operands of the Tj operator are collected, one string per line, in page order
            // and then in drawing order. Text drawn with other operators, such as TJ arrays, is
            // skipped, so an assertion on such text would not find it.
            var texto = new StringBuilder();
            // The bytes are opened read-only from a MemoryStream, and the using disposes the
            // document once every page has been read.
            using (var documento = PdfReader.Open(new System.IO.MemoryStream(pdf), PdfDocumentOpenMode.ReadOnly))
                foreach (var pagina in documento.Pages)
                    foreach (var operador in ContentReader.ReadContent(pagina).OfType<COperator>().Where(o => o.OpCode.Name == "Tj"))
                        foreach (var cadeia in operador.Operands.OfType<CString>())
                            texto.AppendLine(cadeia.Value);
            // Returns an empty string when no page draws text with Tj.
            return texto.ToString();
        }
    }
}
