/*
 * Assembles RPS XML fragments as plain strings from an input XElement tree whose elements are all
 * looked up in the xmlnsHost namespace. There are two output layouts: one with Servico,
 * TomadorServico, ConstrucaoCivil and Prestador elements, and one with the lowercase prest, toma
 * and serv elements written by the Simpliss methods. Each method returns an unqualified fragment
 * with no root or declaration. The static methods depend only on their arguments. The instance
 * ones also read the _emitente or _codIbge fields of this partial class, which must hold values
 * before they run. Values are copied as raw text; only service descriptions are XML-escaped.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml.Linq;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Aplicacao.NFSe.Processador.Abrasf {
    public partial class ProcessadorLoteNFSeAbrasf:IProcessadorLoteNFSe,IProcessadorWebIss, IProcessadorSimpliss {
        /// <summary>
        /// Writes the Servico block: a Valores section followed by codes, description and
        /// municipality data. Numeric parsing only decides whether an optional tag appears; the
        /// text written is always the source element's own value, so the input's decimal formatting
        /// is kept. Both arguments must be non-null, because each is queried without a check.
        /// </summary>
        internal static string MontaRpsServico(XElement elServico, XElement elDeclaracao) {
            // Valores must exist, since every lookup below dereferences it directly.
            XElement elValores = elServico.Element(XName.Get("Valores", xmlnsHost));
            // Each TryParse here uses the current culture and only serves a test for being above
            // zero. A missing or unparseable element counts as zero, which leaves its tag out.
            var valorServicos = decimal.TryParse(elValores.Element(XName.Get("ValorServicos", xmlnsHost))?.Value, out var _valorServicos) ? _valorServicos : decimal.Zero;
            var valorDeducoes = decimal.TryParse(elValores.Element(XName.Get("ValorDeducoes", xmlnsHost))?.Value, out var _valorDeducoes) ? _valorDeducoes : decimal.Zero;
            var pis = decimal.TryParse(elValores.Element(XName.Get("Ixvinia_AliqPis", xmlnsHost))?.Value, out var _aliqPis) ? _aliqPis : decimal.Zero;
            var valorPis = decimal.TryParse(elValores.Element(XName.Get("ValorPis", xmlnsHost))?.Value, out var _valorPis) ? _valorPis : decimal.Zero;
            var cofins = decimal.TryParse(elValores.Element(XName.Get("Ixvinia_AliqCofins", xmlnsHost))?.Value, out var _aliqCofins) ? _aliqCofins : decimal.Zero;
            var valorCofins = decimal.TryParse(elValores.Element(XName.Get("ValorCofins", xmlnsHost))?.Value, out var _valorCofins) ? _valorCofins : decimal.Zero;
            var aliqInss = decimal.TryParse(elValores.Element(XName.Get("Ixvinia_AliqInss", xmlnsHost))?.Value, out var _aliqInss) ? _aliqInss : decimal.Zero;
            var valorInss = decimal.TryParse(elValores.Element(XName.Get("ValorInss", xmlnsHost))?.Value, out var _valorInss) ? _valorInss : decimal.Zero;
            var aliqIr = decimal.TryParse(elValores.Element(XName.Get("Ixvinia_AliqIr", xmlnsHost))?.Value, out var _aliqIr) ? _aliqIr : decimal.Zero;
            var valorIr = decimal.TryParse(elValores.Element(XName.Get("ValorIr", xmlnsHost))?.Value, out var _valorIr) ? _valorIr : decimal.Zero;
            var aliqCsll = decimal.TryParse(elValores.Element(XName.Get("Ixvinia_AliqCsll", xmlnsHost))?.Value, out var _aliqCsll) ? _aliqCsll : decimal.Zero;
            var valorCsll = decimal.TryParse(elValores.Element(XName.Get("ValorCsll", xmlnsHost))?.Value, out var _valorCsll) ? _valorCsll : decimal.Zero;
            var outrasRetencoes = decimal.TryParse(elValores.Element(XName.Get("OutrasRetencoes", xmlnsHost))?.Value, out var _outrasRetencoes) ? _outrasRetencoes : decimal.Zero; var valorTotalTributos = decimal.TryParse(elValores.Element(XName.Get("ValorTotTributos", xmlnsHost))?.Value, out var _valorTotalTributos) ? _valorTotalTributos : decimal.Zero;
            var valorIss = decimal.TryParse(elValores.Element(XName.Get("ValorIss", xmlnsHost))?.Value, out var _valorIss) ? _valorIss : decimal.Zero;
            var aliquota = decimal.TryParse(elValores.Element(XName.Get("Aliquota", xmlnsHost))?.Value, out var _aliquota) ? _aliquota : decimal.Zero;
            var descontoIncondicionado = decimal.TryParse(elValores.Element(XName.Get("DescontoIncondicionado", xmlnsHost))?.Value, out var _descIncondicionado) ? _descIncondicionado : decimal.Zero;
            var descontoCondicionado = decimal.TryParse(elValores.Element(XName.Get("DescontoCondicionado", xmlnsHost))?.Value, out var _descCondicionado) ? _descCondicionado : decimal.Zero;
            var valorIssRetido = decimal.TryParse(elServico.Element(XName.Get("Ixvinia_ValorIssRetido", xmlnsHost))?.Value, out var _valorIssRetido) ? _valorIssRetido : decimal.Zero;
            var issRetido = int.TryParse(elServico.Element(XName.Get("IssRetido", xmlnsHost))?.Value, out var _issRetido) ? _issRetido : 0;
            var opSimplNac = int.TryParse(elDeclaracao.Element(XName.Get("OptanteSimplesNacional", xmlnsHost))?.Value.ToString(), out var _opSimplNac) ? _opSimplNac : 0;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<Servico><Valores>");
            // ValorServicos is always written, as an empty element if the source has none.
            sb.AppendLine("<ValorServicos>" + elValores.Element(XName.Get("ValorServicos", xmlnsHost))?.Value + "</ValorServicos>");
            // Example: ValorDeducoes "0.00" parses to 0 and is left out, while "12.50" parses
            // above zero and is copied as "12.50".
            if (valorDeducoes > 0) sb.AppendLine("<ValorDeducoes>" + elValores.Element(XName.Get("ValorDeducoes", xmlnsHost))?.Value + "</ValorDeducoes>");
            if (valorPis > 0) sb.AppendLine("<ValorPis>" + elValores.Element(XName.Get("ValorPis", xmlnsHost))?.Value + "</ValorPis>");
            if (valorCofins > 0) sb.AppendLine("<ValorCofins>" + elValores.Element(XName.Get("ValorCofins", xmlnsHost))?.Value + "</ValorCofins>");
            if (valorInss > 0) sb.AppendLine("<ValorInss>" + elValores.Element(XName.Get("ValorInss", xmlnsHost))?.Value + "</ValorInss>");
            if (valorIr > 0) sb.AppendLine("<ValorIr>" + elValores.Element(XName.Get("ValorIr", xmlnsHost))?.Value + "</ValorIr>");
            if (valorCsll > 0) sb.AppendLine("<ValorCsll>" + elValores.Element(XName.Get("ValorCsll", xmlnsHost))?.Value + "</ValorCsll>");
            if (outrasRetencoes > 0) sb.AppendLine("<OutrasRetencoes>" + elValores.Element(XName.Get("OutrasRetencoes", xmlnsHost))?.Value + "</OutrasRetencoes>");
            if (valorTotalTributos > 0) sb.AppendLine("<ValorTotTributos>" + elValores.Element(XName.Get("ValorTotTributos", xmlnsHost))?.Value + "</ValorTotTributos>");
            if (valorIss > 0) sb.AppendLine("<ValorIss>" + elValores.Element(XName.Get("ValorIss", xmlnsHost))?.Value + "</ValorIss>");
            if (aliquota > 0) sb.AppendLine("<Aliquota>" + elValores.Element(XName.Get("Aliquota", xmlnsHost))?.Value + "</Aliquota>");
            if (descontoIncondicionado > 0) sb.AppendLine("<DescontoIncondicionado>" + elValores.Element(XName.Get("DescontoIncondicionado", xmlnsHost))?.Value + "</DescontoIncondicionado>");
            if (descontoCondicionado > 0) sb.AppendLine("<DescontoCondicionado>" + elValores.Element(XName.Get("DescontoCondicionado", xmlnsHost))?.Value + "</DescontoCondicionado>");
            sb.AppendLine("</Valores>");
            // IssRetido is always written. ResponsavelRetencao follows only when IssRetido parses
            // to exactly 1, so 2 or an empty value leaves it out.
            sb.AppendLine("<IssRetido>" + elServico.Element(XName.Get("IssRetido", xmlnsHost))?.Value + "</IssRetido>");
            if (issRetido == 1) sb.AppendLine("<ResponsavelRetencao>" + elServico.Element(XName.Get("ResponsavelRetencao", xmlnsHost))?.Value + "</ResponsavelRetencao>");
            string str = elServico.Element(XName.Get("ItemListaServico", xmlnsHost))?.Value;

            // A failed parse leaves _itemListaServico at 0, so input that is not a bare integer,
            // such as one already containing a dot, comes out as 00.00.
            _ = int.TryParse(str, out int _itemListaServico);
            // ExigibilidadeIss must be present: its value is compared with Equals below without a
            // null check.
            string exigibilidade = elServico.Element(XName.Get("ExigibilidadeIss", xmlnsHost))?.Value;
            
            // The custom format treats all four zeros as integer digits around a literal dot: 1401
            // gives 14.01 and 701 gives 07.01.
            sb.AppendLine("<ItemListaServico>" + _itemListaServico.ToString("00\\.00", CultureInfo.InvariantCulture) + "</ItemListaServico>");
            sb.AppendLine("<CodigoCnae>" + elServico.Element(XName.Get("CodigoCnae", xmlnsHost))?.Value + "</CodigoCnae>");
            sb.AppendLine("<CodigoTributacaoMunicipio>" + elServico.Element(XName.Get("CodigoTributacaoMunicipio", xmlnsHost))?.Value + "</CodigoTributacaoMunicipio>");
            // CodigoNbs is written only when the element exists, with its dots removed, so 1.23.45
            // becomes 12345.
            if(elServico.Element(XName.Get("CodigoNbs", xmlnsHost)) !=null)
            {
                var nbsServ = elServico.Element(XName.Get("CodigoNbs", xmlnsHost))?.Value.Replace(".", "");
                sb.AppendLine("<CodigoNbs>" + nbsServ + "</CodigoNbs>");
            }
            // Only the description goes through SecurityElement.Escape, which turns characters
            // such as < and & into entities; the other values are inserted as they are.
            sb.AppendLine("<Discriminacao>" + SecurityElement.Escape(elServico.Element(XName.Get("Discriminacao", xmlnsHost))?.Value) + "</Discriminacao>");
            sb.AppendLine("<CodigoMunicipio>" + elServico.Element(XName.Get("CodigoMunicipio", xmlnsHost))?.Value + "</CodigoMunicipio>");
            // CodigoPais is added only when ExigibilidadeIss is exactly "4", with no trimming or
            // number parsing.
            if (exigibilidade.Equals("4")) sb.AppendLine("<CodigoPais>" + elServico.Element(XName.Get("CodigoPais", xmlnsHost))?.Value + "</CodigoPais>");
            // The output tag is spelled ExigibilidadeISS, although the source element is
            // ExigibilidadeIss.
            sb.AppendLine("<ExigibilidadeISS>" + elServico.Element(XName.Get("ExigibilidadeIss", xmlnsHost))?.Value + "</ExigibilidadeISS>");
            sb.AppendLine("<MunicipioIncidencia>" + elServico.Element(XName.Get("MunicipioIncidencia", xmlnsHost))?.Value + "</MunicipioIncidencia>");
            // NumeroProcesso is left out when missing or empty.
            if (!string.IsNullOrEmpty(elServico.Element(XName.Get("NumeroProcesso", xmlnsHost))?.Value)) sb.AppendLine("<NumeroProcesso>" + elServico.Element(XName.Get("NumeroProcesso", xmlnsHost))?.Value + "</NumeroProcesso>");
            sb.Append("</Servico>");

            return sb.ToString();
        }
        /// <summary>
        /// Writes the TomadorServico block. It uses a structured national layout or, when Uf is
        /// "EX", a foreign layout with one joined address line. IdentificacaoTomador with its
        /// CpfCnpj child, Endereco and its Uf element must exist, because they are dereferenced
        /// without checks; Contato is optional.
        /// </summary>
        internal static string MontaRpsTomador(XElement elTomador) {
            XElement elIdentTomador = elTomador.Element(XName.Get("IdentificacaoTomador", xmlnsHost));
            XElement elCpfCnpj = elIdentTomador.Element(XName.Get("CpfCnpj", xmlnsHost));
            XElement elEndereco = elTomador.Element(XName.Get("Endereco", xmlnsHost));
            XElement elContato = elTomador.Element(XName.Get("Contato", xmlnsHost));
            string cpf = elCpfCnpj.Element(XName.Get("Cpf", xmlnsHost))?.Value;
            string cnpj = elCpfCnpj.Element(XName.Get("Cnpj", xmlnsHost))?.Value;
            string inscMunicipal = elIdentTomador.Element(XName.Get("InscricaoMunicipal", xmlnsHost))?.Value;
            string inscEstadual = elIdentTomador.Element(XName.Get("InscricaoEstadual", xmlnsHost))?.Value;
            // A non-empty Cpf wins: 1 writes Cpf, and 2 writes Cnpj, as an empty tag if that
            // element is missing.
            int optCpfCnpj = string.IsNullOrEmpty(cpf) ? 2 : 1;
            string razaoSocial = elTomador.Element(XName.Get("RazaoSocial", xmlnsHost))?.Value;
            string strLogradouro = elEndereco.Element(XName.Get("Endereco", xmlnsHost))?.Value;
            string strNumero = elEndereco.Element(XName.Get("Numero", xmlnsHost))?.Value;
            string strComplemento = elEndereco.Element(XName.Get("Complemento", xmlnsHost))?.Value;
            string strBairro = elEndereco.Element(XName.Get("Bairro", xmlnsHost))?.Value;
            string uf = elEndereco.Element(XName.Get("Uf", xmlnsHost))?.Value;
            string cidade = elEndereco.Element(XName.Get("Ixvinia_Cidade", xmlnsHost))?.Value;
            // Free-text fields go through UtilNFSe.RetirarCaracteresEspeciais and are trimmed
            // before either layout uses them; Numero and Cep do not.
            razaoSocial=UtilNFSe.RetirarCaracteresEspeciais(razaoSocial).Trim();
            strLogradouro = UtilNFSe.RetirarCaracteresEspeciais(strLogradouro).Trim();
            strComplemento = UtilNFSe.RetirarCaracteresEspeciais(strComplemento).Trim();
            strBairro = UtilNFSe.RetirarCaracteresEspeciais(strBairro).Trim();
            cidade = UtilNFSe.RetirarCaracteresEspeciais(cidade).Trim();
            string enderecoCompleto=string.Empty;
            // Foreign address: the non-empty parts are joined with ", " in the order street,
            // complement, district, city, Uf, Cep, and Numero is not included. Example: Rua A, no
            // complement, Centro, Lisboa and Cep 1000 give "Rua A, Centro, Lisboa, EX, 1000".
            if (uf.Equals("EX")) {
                enderecoCompleto = strLogradouro;
                if (!string.IsNullOrEmpty(strComplemento)) enderecoCompleto = !string.IsNullOrEmpty(enderecoCompleto) ? enderecoCompleto+", "+strComplemento: strComplemento;
                if (!string.IsNullOrEmpty(strBairro)) enderecoCompleto = !string.IsNullOrEmpty(enderecoCompleto) ? enderecoCompleto + ", " + strBairro : strBairro;
                if (!string.IsNullOrEmpty(cidade)) enderecoCompleto = !string.IsNullOrEmpty(enderecoCompleto) ? enderecoCompleto + ", " + cidade : cidade;
                enderecoCompleto= !string.IsNullOrEmpty(enderecoCompleto) ? enderecoCompleto + ", " + uf : uf;
                if (elEndereco.Element(XName.Get("Cep", xmlnsHost)) != null) enderecoCompleto = !string.IsNullOrEmpty(enderecoCompleto)? enderecoCompleto+", "+ elEndereco.Element(XName.Get("Cep", xmlnsHost))?.Value: elEndereco.Element(XName.Get("Cep", xmlnsHost))?.Value;
            }
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<TomadorServico>");
            sb.AppendLine("<IdentificacaoTomador>");
            sb.AppendLine("<CpfCnpj>");
            // A foreign taker gets a Cpf of eleven zeros here; its real identifier goes out as
            // NifTomador below.
            if (uf.ToUpper().Equals("EX")) sb.AppendLine("<Cpf>00000000000</Cpf>");
            else
            {
                if (optCpfCnpj == 1) sb.AppendLine("<Cpf>" + cpf + "</Cpf>"); else sb.AppendLine("<Cnpj>" + cnpj + "</Cnpj>");
            }            
            sb.AppendLine("</CpfCnpj>");
            if (!string.IsNullOrEmpty(inscMunicipal)) sb.AppendLine("<InscricaoMunicipal>" + inscMunicipal + "</InscricaoMunicipal>");
            sb.AppendLine("</IdentificacaoTomador>");
            // NifTomador takes the value of the Cpf element, so for foreign takers that element
            // carries the foreign identifier.
            if(uf.Equals("EX")) sb.AppendLine("<NifTomador>" + cpf + "</NifTomador>");
            sb.AppendLine("<RazaoSocial>" + razaoSocial + "</RazaoSocial>");
            // National takers get the structured Endereco block, with Complemento only when it has
            // text. Foreign ones get EnderecoExterior with CodigoPais and the joined line built
            // above.
            if (!uf.Equals("EX"))
            {
                sb.AppendLine("<Endereco>");
                sb.AppendLine("<Endereco>" + strLogradouro + "</Endereco>");
                sb.AppendLine("<Numero>" + strNumero + "</Numero>");
                if (!string.IsNullOrEmpty(strComplemento)) sb.AppendLine("<Complemento>" + strComplemento + "</Complemento>");
                sb.AppendLine("<Bairro>" + strBairro + "</Bairro>");
                sb.AppendLine("<CodigoMunicipio>" + elEndereco.Element(XName.Get("CodigoMunicipio", xmlnsHost))?.Value + "</CodigoMunicipio>");
                sb.AppendLine("<Uf>" + uf + "</Uf>");
                sb.AppendLine("<Cep>" + elEndereco.Element(XName.Get("Cep", xmlnsHost))?.Value + "</Cep>");
                sb.AppendLine("</Endereco>");
            }
            else
            {
                sb.AppendLine("<EnderecoExterior>");
                sb.AppendLine("<CodigoPais>" + elEndereco.Element(XName.Get("CodigoPais", xmlnsHost))?.Value + "</CodigoPais>");
                sb.AppendLine("<EnderecoCompletoExterior>" + enderecoCompleto.Trim() + "</EnderecoCompletoExterior>");
                sb.AppendLine("</EnderecoExterior>");
            }
            // Contato is written whenever the element exists, each child only if present, so an
            // empty Contato source yields an empty Contato element.
            if (elContato != null)
            {
                sb.AppendLine("<Contato>");
                if (elContato.Element(XName.Get("Telefone", xmlnsHost)) != null) sb.AppendLine("<Telefone>" + elContato.Element(XName.Get("Telefone", xmlnsHost))?.Value + "</Telefone>");
                if (elContato.Element(XName.Get("Email", xmlnsHost)) != null) sb.AppendLine("<Email>" + elContato.Element(XName.Get("Email", xmlnsHost))?.Value + "</Email>");
                sb.AppendLine("</Contato>");
            }
            sb.Append("</TomadorServico>");

            return sb.ToString();
        }
        /// <summary>
        /// Writes ConstrucaoCivil only when CodigoObra or Art has text; otherwise it returns an
        /// empty string, which adds nothing where it is appended. Inside, a child is written
        /// whenever its element exists, so an existing but empty CodigoObra still gives an empty
        /// tag when Art has text. elConstrucaoCivil must not be null.
        /// </summary>
        internal static string MontaRpsConstrucaoCivil(XElement elConstrucaoCivil)
        {
            string codigoObra = elConstrucaoCivil.Element(XName.Get("CodigoObra", xmlnsHost))?.Value;
            string art = elConstrucaoCivil.Element(XName.Get("Art", xmlnsHost))?.Value;
            if (!string.IsNullOrEmpty(codigoObra) || !string.IsNullOrEmpty(art))
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("<ConstrucaoCivil>");
                if (elConstrucaoCivil.Element(XName.Get("CodigoObra", xmlnsHost)) != null) sb.AppendLine("<CodigoObra>" + elConstrucaoCivil.Element(XName.Get("CodigoObra", xmlnsHost))?.Value + "</CodigoObra>");
                if (elConstrucaoCivil.Element(XName.Get("Art", xmlnsHost)) != null) sb.AppendLine("<Art>" + elConstrucaoCivil.Element(XName.Get("Art", xmlnsHost))?.Value + "</Art>");
                sb.AppendLine("</ConstrucaoCivil>");
                return sb.ToString();
            }
            return string.Empty;
        }
        /// <summary>
        /// Short Prestador block taken entirely from the _emitente field rather than the input XML,
        /// which is why it is an instance method.
        /// </summary>
        private string MontaRpsPrestador()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<Prestador>");
            sb.AppendLine("<CNPJ>" + _emitente.CNPJ + "</CNPJ>");
            sb.AppendLine("<IM>" + _emitente.InscricaoMunicipal + "</IM>");
            sb.Append("</Prestador>");
            return sb.ToString();
        }
        /// <summary>
        /// Writes the prest block of the Simpliss layout. CPF or CNPJ comes from the input element,
        /// IM always comes from _emitente, and the caller's opSimplNac picks the regTrib content.
        /// </summary>
        private string MontaRpsPrestador(XElement elPrestador, int opSimplNac)
        {
            XElement elCpfCnpj = elPrestador.Element(XName.Get("CpfCnpj", xmlnsHost));
            XElement elCaepf = elPrestador.Element(XName.Get("CAEPF", xmlnsHost));
            string cpf = elCpfCnpj.Element(XName.Get("Cpf", xmlnsHost))?.Value;
            string cnpj = elCpfCnpj.Element(XName.Get("Cnpj", xmlnsHost))?.Value;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<prest>");
            // A non-empty Cpf wins over Cnpj; CpfCnpj must exist, since it is dereferenced above.
            if (!string.IsNullOrEmpty(cpf)) sb.AppendLine("<CPF>" + cpf + "</CPF>"); else sb.AppendLine("<CNPJ>" + cnpj + "</CNPJ>");
            sb.AppendLine("<IM>" + _emitente.InscricaoMunicipal + "</IM>");
            sb.AppendLine("<regTrib>");
            // Only opSimplNac equal to 2 writes opSimpNac 1; any other value, 0 included, writes
            // opSimpNac 3 followed by regApTribSN 1.
            if (opSimplNac==2) sb.AppendLine("<opSimpNac>1</opSimpNac>");
            else
            {
                sb.AppendLine("<opSimpNac>3</opSimpNac>");
                sb.AppendLine("<regApTribSN>1</regApTribSN>");
            }
            // regEspTrib is always 0, whatever the input.
            sb.AppendLine("<regEspTrib>0</regEspTrib>");
            sb.AppendLine("</regTrib>");
            sb.Append("</prest>");
            return sb.ToString();
        }
        /// <summary>
        /// Writes the toma block of the Simpliss layout from the same Tomador input that
        /// MontaRpsTomador reads, with its own rules for identifiers and foreign addresses.
        /// IdentificacaoTomador, CpfCnpj, Endereco and Uf are required; Contato is optional.
        /// </summary>
        internal static string MontaRpsTomadorSimpliss(XElement elTomador)
        {
            XElement elIdentTomador = elTomador.Element(XName.Get("IdentificacaoTomador", xmlnsHost));
            XElement elCpfCnpj = elIdentTomador.Element(XName.Get("CpfCnpj", xmlnsHost));
            XElement elEndereco = elTomador.Element(XName.Get("Endereco", xmlnsHost));
            XElement elContato = elTomador.Element(XName.Get("Contato", xmlnsHost));
            var elCpf = elCpfCnpj.Element(XName.Get("Cpf", xmlnsHost));
            var elCnpj = elCpfCnpj.Element(XName.Get("Cnpj", xmlnsHost));
            var elNif = elCpfCnpj.Element(XName.Get("NIF", xmlnsHost));
            var elcNaoNif = elCpfCnpj.Element(XName.Get("cNaoNIF", xmlnsHost));
            string strUf= elEndereco.Element(XName.Get("Uf", xmlnsHost))?.Value;
            var elIm = elIdentTomador.Element(XName.Get("InscricaoMunicipal", xmlnsHost));
            var elImObrig = elIdentTomador.Element(XName.Get("Ixvinia_InscricaoMunicipalObrigatoria", xmlnsHost));
            var elIe = elIdentTomador.Element(XName.Get("Ixvinia_InscricaoEstadual", xmlnsHost));
            string strFone = string.Empty;
            string strEmail = string.Empty;
            // The flag counts as true only for text that bool.TryParse accepts as true. When it is
            // true and InscricaoMunicipal is missing or empty, the method throws
            // ApplicationException before writing anything.
            _ = bool.TryParse(elImObrig?.Value, out var im_obrigatoria);
            if (im_obrigatoria && string.IsNullOrEmpty(elIm?.Value)) throw new ApplicationException("Inscrição municipal obrigatória não informada!");
            if (elContato != null)
            {
                strFone = elContato.Element(XName.Get("Telefone", xmlnsHost))?.Value;
                strEmail = elContato.Element(XName.Get("Email", xmlnsHost))?.Value;
            }
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<toma>");
            // Precedence: a non-empty NIF, with cNaoNIF if that also has text, then a non-empty
            // CNPJ, and otherwise CPF, which is written even when empty or missing.
            if (elNif !=null && !string.IsNullOrEmpty(elNif?.Value))
            {
                sb.AppendLine("<NIF>" + elNif?.Value + "</NIF>");
                if(elcNaoNif != null && !string.IsNullOrEmpty(elcNaoNif?.Value)) sb.AppendLine("<cNaoNIF>"+ elcNaoNif?.Value + "</cNaoNIF>");
            }
            else if(elCnpj != null && !string.IsNullOrEmpty(elCnpj?.Value)) sb.AppendLine("<CNPJ>"+elCnpj?.Value+ "</CNPJ>");
            else sb.AppendLine("<CPF>" + elCpf?.Value + "</CPF>");
            // CAEPF and IM are optional and written only when they have text.
            if (!string.IsNullOrEmpty(elIdentTomador.Element(XName.Get("CAEPF", xmlnsHost))?.Value)) sb.AppendLine("<CAEPF>" + elIdentTomador.Element(XName.Get("CAEPF", xmlnsHost))?.Value + "</CAEPF>");
            if (!string.IsNullOrEmpty(elIm?.Value)) sb.AppendLine("<IM>" + elIm?.Value + "</IM>");
            sb.AppendLine("<xNome>" + elTomador.Element(XName.Get("RazaoSocial", xmlnsHost))?.Value + "</xNome>");
            sb.AppendLine("<end>");
            // Foreign detection uses the length of Uf, not "EX": "SP" or "EX" take the national
            // endNac branch, while a longer value such as Ontario is treated as a foreign region
            // and written as xEstProvReg.
            if (strUf.Length > 2)
            {
                sb.AppendLine("<endExt>");
                sb.AppendLine("<cPais>" + elEndereco.Element(XName.Get("CodigoPais", xmlnsHost))?.Value + "</cPais>");
                sb.AppendLine("<cEndPost>" + elEndereco.Element(XName.Get("Cep", xmlnsHost))?.Value + "</cEndPost>");
                sb.AppendLine("<xCidade>" + elEndereco.Element(XName.Get("Ixvinia_Cidade", xmlnsHost))?.Value + "</xCidade>");
                sb.AppendLine("<xEstProvReg>" + strUf + "</xEstProvReg>");
                sb.AppendLine("</endExt>");

            }
            else
            {
                sb.AppendLine("<endNac>");
                sb.AppendLine("<cMun>" + elEndereco.Element(XName.Get("CodigoMunicipio", xmlnsHost))?.Value + "</cMun>");
                sb.AppendLine("<CEP>" + elEndereco.Element(XName.Get("Cep", xmlnsHost))?.Value + "</CEP>");
                sb.AppendLine("</endNac>");
            }
            // Street, number, complement and district follow inside end for both branches; xCpl
            // appears only when the complement has text.
            sb.AppendLine("<xLgr>" + elEndereco.Element(XName.Get("Endereco", xmlnsHost))?.Value + "</xLgr>");
            sb.AppendLine("<nro>" + elEndereco.Element(XName.Get("Numero", xmlnsHost))?.Value + "</nro>");
            if (!string.IsNullOrEmpty(elEndereco.Element(XName.Get("Complemento", xmlnsHost))?.Value)) sb.AppendLine("<xCpl>" + elEndereco.Element(XName.Get("Complemento", xmlnsHost))?.Value + "</xCpl>");
            sb.AppendLine("<xBairro>" + elEndereco.Element(XName.Get("Bairro", xmlnsHost))?.Value + "</xBairro>");
            sb.AppendLine("</end>");
            // Phone and e-mail appear only when Contato supplied non-empty values.
            if (!string.IsNullOrEmpty(strFone)) sb.AppendLine("<fone>"+strFone+ "</fone>");
            if (!string.IsNullOrEmpty(strEmail)) sb.AppendLine("<email>" + strEmail + "</email>");
            sb.Append("</toma>");

            return sb.ToString();
        }
        /// <summary>
        /// Writes the serv block of the Simpliss layout: place of provision, service codes and
        /// description, an optional obra section and optional complementary information. It reads
        /// _codIbge, so it is an instance method. elServico must contain ItemListaServico, because
        /// that value's length is read without a null check.
        /// </summary>
        private string MontaRpsServicoSimpliss(XElement elServico, XElement elConstrucaoCivil)
        {
            string strInformacoes = elServico.Element(XName.Get("Ixvinia_Observacoes", xmlnsHost))?.Value;
            string strcTribMunicipal = elServico.Element(XName.Get("Ixvinia_cTribMun", xmlnsHost))?.Value;
            string itemListaServico = elServico.Element(XName.Get("ItemListaServico", xmlnsHost))?.Value;
            string codigoTributacaoMunicipio = elServico.Element(XName.Get("CodigoTributacaoMunicipio", xmlnsHost))?.Value;
            string idDocTecnico = string.Empty;
            string cMunPrestServ = elServico.Element(XName.Get("MunicipioIncidencia", xmlnsHost))?.Value;
            // The place of provision always comes from _codIbge regardless of MunicipioIncidencia,
            // and the national obra address reuses it.
            cMunPrestServ = _codIbge;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<serv>");
            sb.AppendLine("<locPrest>");
            sb.AppendLine("<cLocPrestacao>" + cMunPrestServ + "</cLocPrestacao>");
            sb.AppendLine("</locPrest>");
            sb.AppendLine("<cServ>");
            // cTribNac is ItemListaServico if it has exactly six characters, else Ixvinia_cTribMun
            // if that has six, else CodigoTributacaoMunicipio as is. Example: ItemListaServico
            // 14.01 (five characters) with Ixvinia_cTribMun 123456 writes cTribNac 123456.
            if (itemListaServico.Length == 6) sb.AppendLine("<cTribNac>" + itemListaServico + "</cTribNac>");
            else if(strcTribMunicipal?.Length == 6) sb.AppendLine("<cTribNac>" + strcTribMunicipal + "</cTribNac>");
            else sb.AppendLine("<cTribNac>" + codigoTributacaoMunicipio + "</cTribNac>");
            // cTribMun always repeats Ixvinia_cTribMun, even when that value already filled
            // cTribNac, and is an empty tag when missing.
            sb.AppendLine("<cTribMun>" + elServico.Element(XName.Get("Ixvinia_cTribMun", xmlnsHost))?.Value + "</cTribMun>");
            sb.AppendLine("<xDescServ>" + SecurityElement.Escape(elServico.Element(XName.Get("Discriminacao", xmlnsHost))?.Value) + "</xDescServ>");
            if (elServico.Element(XName.Get("CodigoNbs", xmlnsHost)) != null)
            {
                // Dots are removed as in MontaRpsServico.
                var nbsServ = elServico.Element(XName.Get("CodigoNbs", xmlnsHost))?.Value.Replace(".","");
                sb.AppendLine("<cNBS>" + nbsServ + "</cNBS>");
            }
            sb.AppendLine("</cServ>");
            // The obra section needs both a ConstrucaoCivil element and a non-empty CodigoObra.
            if (elConstrucaoCivil!=null)
            {
                XElement elCodigoObra = elConstrucaoCivil.Element(XName.Get("CodigoObra", xmlnsHost));
                XElement elImobFisc = elConstrucaoCivil.Element(XName.Get("Ixvinia_InscMobFisc", xmlnsHost));
                XElement elLogradouroCompleto = elConstrucaoCivil.Element(XName.Get("Ixvinia_Logradouro_Obra", xmlnsHost));
                // Art becomes the technical document id whenever ConstrucaoCivil exists, even if
                // no obra section is written, and feeds infoCompl below.
                idDocTecnico = elConstrucaoCivil.Element(XName.Get("Art", xmlnsHost))?.Value;
                if(!string.IsNullOrEmpty(elCodigoObra?.Value))
                {
                    sb.AppendLine("<obra>");
                    if(elImobFisc!=null && !string.IsNullOrEmpty(elImobFisc?.Value)) sb.AppendLine("<inscMobFisc>"+ elImobFisc?.Value+"</inscMobFisc>");
                    sb.AppendLine("<end>");
                    // A non-empty Ixvinia_Estado_Regiao_Exterior_Obra selects the foreign endExt
                    // block; otherwise the national endNac block uses _codIbge for cMun.
                    if (!string.IsNullOrEmpty(elConstrucaoCivil.Element(XName.Get("Ixvinia_Estado_Regiao_Exterior_Obra", xmlnsHost))?.Value))
                    {
                        sb.AppendLine("<endExt>");
                        sb.AppendLine("<cPais>" + elConstrucaoCivil.Element(XName.Get("Ixvinia_Exterior_Obra", xmlnsHost))?.Value + "</cPais>");
                        sb.AppendLine("<cEndPost>" + elConstrucaoCivil.Element(XName.Get("Ixvinia_CEP_Exterior_Obra", xmlnsHost))?.Value + "</cEndPost>");
                        sb.AppendLine("<xCidade>" + elConstrucaoCivil.Element(XName.Get("Ixvinia_Cidade_Exterior_Obra", xmlnsHost))?.Value + "</xCidade>");
                        sb.AppendLine("<xEstProvReg>" + elConstrucaoCivil.Element(XName.Get("Ixvinia_Estado_Regiao_Exterior_Obra", xmlnsHost))?.Value + "</xEstProvReg>");
                        sb.AppendLine("</endExt>");
                    }
                    else
                    {
                        sb.AppendLine("<endNac>");
                        sb.AppendLine("<cMun>" + cMunPrestServ + "</cMun>");
                        sb.AppendLine("<CEP>" + elConstrucaoCivil.Element(XName.Get("Ixvinia_Cep_Obra", xmlnsHost))?.Value + "</CEP>");
                        sb.AppendLine("</endNac>");
                    }
                    sb.AppendLine("<xLgr>" + elConstrucaoCivil.Element(XName.Get("Ixvinia_Logradouro_Obra", xmlnsHost))?.Value + "</xLgr>");
                    sb.AppendLine("<nro>" + elConstrucaoCivil.Element(XName.Get("Ixvinia_Logradouro_Numero_Obra", xmlnsHost))?.Value + "</nro>");
                    // Unlike the taker address, xCpl is always written here, empty when the source
                    // has none.
                    sb.AppendLine("<xCpl>" + elConstrucaoCivil.Element(XName.Get("Ixvinia_Logradouro_Complemento_Obra", xmlnsHost))?.Value + "</xCpl>");
                    sb.AppendLine("<xBairro>" + elConstrucaoCivil.Element(XName.Get("Ixvinia_Bairro_Obra", xmlnsHost))?.Value + "</xBairro>");
                    sb.AppendLine("</end>");
                    sb.AppendLine("</obra>");
                }
            }
            // infoCompl appears only if Art or Ixvinia_Observacoes has text, and each child
            // appears only when its own value has text.
            if (!string.IsNullOrEmpty(idDocTecnico) || !string.IsNullOrEmpty(strInformacoes))
            {
                sb.AppendLine("<infoCompl>");
                if (!string.IsNullOrEmpty(idDocTecnico)) sb.AppendLine("<idDocTec>" + idDocTecnico + "</idDocTec>");
                if (!string.IsNullOrEmpty(elServico.Element(XName.Get("Ixvinia_Observacoes", xmlnsHost))?.Value)) sb.AppendLine("<xInfComp>" + elServico.Element(XName.Get("Ixvinia_Observacoes", xmlnsHost))?.Value + "</xInfComp>");
                sb.AppendLine("</infoCompl>");
            }
            sb.Append("</serv>");
            return sb.ToString();
        }
    }
}
