/*
 * Builds the request XML strings for several NF-e operations: cancellation and correction-letter
 * events wrapped in envEvento, number-range invalidation, taxpayer registry queries and document
 * status queries. Each operation has its own constructor that fills the fields that operation
 * reads, and the caller must pair a constructor with the matching Gera method, since fields it
 * does not set stay at their defaults. Event and invalidation XML is concatenated as text and then
 * signed by AssinadorArquivoXml with the certificate, using "#" plus idChave as the reference. The
 * two query messages are returned unsigned.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using MelleVik.Aplicacao.Sefaz.ValidadorSchema;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Aplicacao.Sefaz
{
    public class GeradorXml
    {

        #region Tipos e Enumeradores
        private enum TipoConsulta
        {
            PorInscricaoEstadual,
            PorCnpj,
            PorCpf
        }

        #endregion

        #region Declaracao de variaveis e propriedades

        /// <summary>
        /// Assigned by each Gera method that writes a versao attribute, just before it builds the
        /// XML.
        /// </summary>
        private string versaoNfe;

        private readonly X509Certificate2 certificado;

        /// <summary>
        /// Value of the Id attribute on infEvento or infInut; prefixed with "#" it is also the
        /// reference passed to the signer, so both must match.
        /// </summary>
        private string idChave;

        /// <summary>
        /// Left-padded with zeros to 15 characters for idLote, e.g. "42" becomes "000000000000042".
        /// </summary>
        private string numeroLote;

        /// <summary>
        /// Its first two characters become cOrgao in both event types, so it must hold at least two
        /// characters or Substring throws.
        /// </summary>
        private string chaveAcesso;

        private readonly int tipoAmbiente;

        private Emitente emitente;

        private readonly string cnpj;

        private readonly string numeroProtocolo;

        private string justificativa;

        /// <summary>
        /// Passed to Util.GetDateTime to obtain the event timestamp, which is then written with its
        /// UTC offset.
        /// </summary>
        private TimeSpan diferencaHora;

        private readonly string siglaEstado;

        private readonly string inscricaoEstadual;

        private readonly string cpfContribuinte;

        /// <summary>
        /// Chosen by SetaTipoConsulta at the start of GeraXmlConsultaCadastro; on a new instance it
        /// starts as PorInscricaoEstadual, the first enum member.
        /// </summary>
        private TipoConsulta tipoConsulta;

        private readonly int anoInutilizacao;

        private readonly string serie;

        private readonly int numeroInicial;

        private readonly int numeroFinal;

        private string correcao;

        private readonly TipoModeloNF modeloNF;

        /// <summary>
        /// Written only into correction letters; the cancellation event always writes sequence 1.
        /// </summary>
        private readonly int nSeqEvento;

        #endregion

        #region Construtores

        public GeradorXml() { }

        /// <summary>
        /// Fields for a cancellation event; GeraXmlCancelamento and CriaEvento together read all
        /// nine of them.
        /// </summary>
        public GeradorXml(string _idChave, string _numeroLote, string _chaveAcesso, int _tipoAmbiente, string _cnpj, string _numeroProtocolo, string _justificativa, TimeSpan _diferencaHora, X509Certificate2 _certificado)
            : this()
        {
            numeroLote = _numeroLote;
            chaveAcesso = _chaveAcesso;
            tipoAmbiente = _tipoAmbiente;
            cnpj = _cnpj;
            numeroProtocolo = _numeroProtocolo;
            justificativa = _justificativa;
            diferencaHora = _diferencaHora;
            idChave = _idChave;
            certificado = _certificado;
        }

        /// <summary>
        /// Fields for GeraXmlInutilizacao; the CNPJ written there comes from the Emitente, not from
        /// _cnpj.
        /// </summary>
        public GeradorXml(string _idChave, int _tipoAmbiente, int _anoInutilizacao, string _cnpj, string _serie, int _numeroInicial, int _numeroFinal, string _motivoInutilizacao, X509Certificate2 _certificado, Emitente _emitente, TipoModeloNF _modeloNF)
            : this()
        {
            idChave = _idChave;
            tipoAmbiente = _tipoAmbiente;
            anoInutilizacao = _anoInutilizacao;
            cnpj = _cnpj;
            serie = _serie;
            numeroInicial = _numeroInicial;
            numeroFinal = _numeroFinal;
            justificativa = _motivoInutilizacao;
            certificado = _certificado;
            emitente = _emitente;
            modeloNF = _modeloNF;
        }

        /// <summary>
        /// Fields for GeraXmlConsultaCadastro; which identifier goes into the query is decided
        /// later by SetaTipoConsulta.
        /// </summary>
        public GeradorXml(string _siglaEstado, Emitente _emitente, string _inscricaoEstadual, string _cnpjContribuinte, string _cpfContribuinte)
            : this()
        {
            siglaEstado = _siglaEstado;
            emitente = _emitente;
            inscricaoEstadual = _inscricaoEstadual;

            cnpj = _cnpjContribuinte;
            cpfContribuinte = _cpfContribuinte;
        }

        /// <summary>
        /// Fields for GeraXmlConsultaNFe, where the Emitente supplies only the schema version.
        /// </summary>
        public GeradorXml(Emitente _emitente, int _tipoAmbiente, string _chaveAcesso)
            : this()
        {
            emitente = _emitente;
            tipoAmbiente = _tipoAmbiente;
            chaveAcesso = _chaveAcesso;
        }

        /// <summary>
        /// Fields for GeraXmlCartaCorrecao and CriaEventoCartaCorrecao, including the sequence
        /// number written to nSeqEvento.
        /// </summary>
        public GeradorXml(string _idChave, string _numeroLote, string _chaveAcesso, int _tipoAmbiente, string _cnpj, TimeSpan _diferencaHora, X509Certificate2 _certificado, string _correcao, int _sequenciaEvento)
            : this()
        {
            numeroLote = _numeroLote;
            chaveAcesso = _chaveAcesso;
            tipoAmbiente = _tipoAmbiente;
            cnpj = _cnpj;
            correcao = _correcao;
            diferencaHora = _diferencaHora;
            idChave = _idChave;
            certificado = _certificado;
            nSeqEvento = _sequenciaEvento;
        }

        #endregion

        #region Xml Cancelamento

        /// <summary>
        /// Wraps the already signed evento from CriaEvento in an unsigned envEvento carrying the
        /// padded batch id.
        /// </summary>
        public string GeraXmlCancelamento()
        {
            versaoNfe = "1.00";

            StringBuilder xml = new StringBuilder();

            xml.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            xml.Append("<envEvento versao=\"" + versaoNfe + "\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">");
            xml.Append("<idLote>" + numeroLote.PadLeft(15, '0') + "</idLote>");
            xml.Append(CriaEvento());
            xml.Append("</envEvento>");

            return xml.ToString();
        }

        /// <summary>
        /// The justificativa is escaped; the other values are inserted as they are.
        /// </summary>
        public string CriaEvento()
        {
            StringBuilder xml = new StringBuilder();

            xml.Append("<evento versao=\"1.00\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">");
            xml.Append("<infEvento Id=\"" + idChave + "\">");
            // Example: an access key starting with "35" gives a cOrgao of 35.
            xml.Append("<cOrgao>" + chaveAcesso.Substring(0, 2) + "</cOrgao>");
            xml.Append(String.Format("<tpAmb>{0}</tpAmb>", tipoAmbiente));
            xml.Append("<CNPJ>" + cnpj + "</CNPJ>");
            xml.Append("<chNFe>" + chaveAcesso + "</chNFe>");
            DateTime dhEvento = Util.GetDateTime(diferencaHora);
            // The zzz specifier appends the offset of the value, such as -03:00.
            xml.Append(String.Format("<dhEvento>{0:yyyy-MM-ddTHH:mm:sszzz}</dhEvento>", dhEvento));
            xml.Append("<tpEvento>110111</tpEvento>");
            xml.Append("<nSeqEvento>1</nSeqEvento>");
            xml.Append("<verEvento>1.00</verEvento>");
            xml.Append("<detEvento versao=\"1.00\">");
            xml.Append("<descEvento>Cancelamento</descEvento>");
            xml.Append("<nProt>" + numeroProtocolo + "</nProt>");
            // Trim runs before escaping, so a null justification throws here, before any signing.
            xml.Append("<xJust>" + System.Security.SecurityElement.Escape(justificativa.Trim()) + "</xJust>");
            xml.Append("</detEvento>");
            xml.Append("</infEvento>");
            xml.Append("</evento>");

            // The signer receives the finished evento text; its second argument is null here,
            // whereas the correction letter passes "infEvento".
            AssinadorArquivoXml assinador = new AssinadorArquivoXml(certificado, xml.ToString());

            string atributoId = "#" + idChave;

            string xmlAssinado = assinador.AssinarMensagemXml(atributoId, null);

            return xmlAssinado;
        }

        #endregion

        #region Xml Inutilizacao

        public string GeraXmlInutilizacao()
        {
            // Same mapping as GeraXmlProcNFe: v_3_0 writes 2.00, v_3_10 writes 3.10 and v_4_0
            // writes 4.00.
            switch (emitente.VersaoSchema)
            {
                case VersaoSchema.v_3_0:
                    versaoNfe = "2.00";
                    break;
                case VersaoSchema.v_3_10:
                    versaoNfe = "3.10";
                    break;
                case VersaoSchema.v_4_0:
                    versaoNfe = "4.00";
                    break;
            }

            StringBuilder xml = new StringBuilder();

            xml.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            xml.Append("<inutNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + versaoNfe + "\">");
            xml.Append("<infInut Id=\"" + idChave + "\">");
            xml.Append(string.Format("<tpAmb>{0}</tpAmb>", tipoAmbiente));
            xml.Append("<xServ>INUTILIZAR</xServ>");
            // cUF is the numeric state code that Util.ObtemCodEstadoIbge returns for the issuer's
            // state.
            xml.Append("<cUF>" + Util.ObtemCodEstadoIbge(emitente.Estado).ToString() + "</cUF>");
            xml.Append(string.Format("<ano>{0}</ano>", anoInutilizacao));
            // Zero-padded to 14 characters, e.g. an 11-character value gains three leading zeros.
            xml.Append("<CNPJ>" + emitente.CNPJ.PadLeft(14, '0') + "</CNPJ>");
            // The model enum is written as its underlying integer value.
            xml.Append(string.Format("<mod>{0}</mod>", (int)modeloNF));
            xml.Append("<serie>" + serie + "</serie>");

            // The range bounds and the year are written as plain integers without padding.
            xml.Append(string.Format("<nNFIni>{0}</nNFIni>", numeroInicial));
            xml.Append(string.Format("<nNFFin>{0}</nNFFin>", numeroFinal));
            xml.Append("<xJust>" + System.Security.SecurityElement.Escape(justificativa.Trim()) + "</xJust>");
            xml.Append("</infInut>");
            xml.Append("</inutNFe>");

            AssinadorArquivoXml assinador = new AssinadorArquivoXml(certificado, xml.ToString());

            String atributoId = "#" + idChave;

            string xmlAssinado = assinador.AssinarMensagemXml(atributoId, null);

            return xmlAssinado;
        }

        #endregion

        #region Xml Consulta Cadastro
        /// <summary>
        /// Metodo para gerar o XML de consulta na receita estadual
        /// </summary>
        /// <returns>Xml de solicitação de consulta cadastral</returns>
        public string GeraXmlConsultaCadastro()
        {
            // Must run before the body is built, because it picks which identifier element is
            // written.
            SetaTipoConsulta();

            versaoNfe = "2.00";

            StringBuilder xml = new StringBuilder();

            xml.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            xml.Append("<ConsCad xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + versaoNfe + "\">");
            xml.Append("<infCons>");
            xml.Append("<xServ>CONS-CAD</xServ>");
            xml.Append("<UF>" + siglaEstado + "</UF>");
            // Exactly one identifier element is written, matching the type SetaTipoConsulta chose.
            if (tipoConsulta == TipoConsulta.PorInscricaoEstadual)
                xml.Append("<IE>" + inscricaoEstadual + "</IE>");
            else if (tipoConsulta == TipoConsulta.PorCnpj)
                xml.Append("<CNPJ>" + cnpj + "</CNPJ>");
            else if (tipoConsulta == TipoConsulta.PorCpf)
                xml.Append("<CPF>" + cpfContribuinte + "</CPF>");
            xml.Append("</infCons>");
            xml.Append("</ConsCad>");

            return xml.ToString();
        }

        /// <summary>
        /// Verifica o tipo de consulta que vai ser feita.
        /// (Pesquisa por inscrição estadual, CNPJ ou CPF)
        /// </summary>
        private void SetaTipoConsulta()
        {
            // Precedence is inscricaoEstadual, then cnpj, then cpfContribuinte: with both an IE
            // and a CNPJ filled, only the IE is queried. When all three are null or empty nothing
            // is assigned, so the field keeps its earlier value, PorInscricaoEstadual on a new
            // instance, and an IE element is still written.
            if (!String.IsNullOrEmpty(inscricaoEstadual))
                tipoConsulta = TipoConsulta.PorInscricaoEstadual;
            else if (!String.IsNullOrEmpty(cnpj))
                tipoConsulta = TipoConsulta.PorCnpj;
            else if (!String.IsNullOrEmpty(cpfContribuinte))
                tipoConsulta = TipoConsulta.PorCpf;
        }
        #endregion

        #region Xml Consulta NFe

        public string GeraXmlConsultaNFe()
        {
            string versao = string.Empty;

            // The version comes from the Emitente's schema: v_4_0 gives 4.00 and v_3_10 gives
            // 3.10.
            switch (emitente.VersaoSchema)
            {
                case VersaoSchema.v_4_0:
                    versao = "4.00";
                    break;
                case VersaoSchema.v_3_10:
                    versao = "3.10";
                    break;
            }

            StringBuilder xml = new StringBuilder();
            xml.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            xml.Append("<consSitNFe ");
            xml.Append("versao=\"" + versao + "\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">");
            xml.Append(string.Format("<tpAmb>{0}</tpAmb>", tipoAmbiente));
            xml.Append("<xServ>CONSULTAR</xServ>");
            xml.Append("<chNFe>" + chaveAcesso + "</chNFe>");
            xml.Append("</consSitNFe>");

            return xml.ToString();
        }

        #endregion

        #region Xml CE

        /// <summary>
        /// Same envelope as GeraXmlCancelamento, with the batch id padded to 15 characters around a
        /// signed correction event.
        /// </summary>
        public string GeraXmlCartaCorrecao()
        {
            versaoNfe = "1.00";

            StringBuilder xml = new StringBuilder();

            xml.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            xml.Append("<envEvento versao=\"" + versaoNfe + "\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">");
            xml.Append("<idLote>" + numeroLote.PadLeft(15, '0') + "</idLote>");
            xml.Append(CriaEventoCartaCorrecao());
            xml.Append("</envEvento>");

            return xml.ToString();
        }

        public string CriaEventoCartaCorrecao()
        {
            // Fixed conditions-of-use text, written to xCondUso as stored, without escaping.
            const string textoPadrao = @"A Carta de Correção é disciplinada pelo § 1º-A do art. 7º do Convênio S/N, de 15 de dezembro de 1970 e pode ser utilizada para regularização de erro ocorrido na emissão de documento fiscal, desde que o erro não esteja relacionado com: I - as variáveis que determinam o valor do imposto tais como: base de cálculo, alíquota, diferença de preço, quantidade, valor da operação ou da prestação; II - a correção de dados cadastrais que implique mudança do remetente ou do destinatário; III - a data de emissão ou de saída.";
            StringBuilder xml = new StringBuilder();

            xml.Append("<evento versao=\"1.00\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">");
            xml.Append("<infEvento Id=\"" + idChave + "\">");
            xml.Append("<cOrgao>" + chaveAcesso.Substring(0, 2) + "</cOrgao>");
            xml.Append(string.Format("<tpAmb>{0}</tpAmb>", tipoAmbiente));
            xml.Append("<CNPJ>" + cnpj + "</CNPJ>");
            xml.Append("<chNFe>" + chaveAcesso + "</chNFe>");
            DateTime dhEvento = Util.GetDateTime(diferencaHora);
            xml.Append("<dhEvento>" + dhEvento.ToString("yyyy-MM-ddTHH:mm:sszzz") + "</dhEvento>");
            xml.Append("<tpEvento>110110</tpEvento>");
            // Unlike the cancellation event, the sequence number comes from the constructor and is
            // written unpadded, so 2 is written as 2.
            xml.Append(string.Format("<nSeqEvento>{0}</nSeqEvento>", nSeqEvento));
            xml.Append("<verEvento>1.00</verEvento>");
            xml.Append("<detEvento versao=\"1.00\">");
            xml.Append("<descEvento>Carta de Correção</descEvento>");
            // The correction text is trimmed and escaped, so characters such as & or < reach the
            // XML as entities; a null correction throws at Trim.
            xml.Append("<xCorrecao>" + System.Security.SecurityElement.Escape(correcao.Trim()) + "</xCorrecao>");
            xml.Append("<xCondUso>" + textoPadrao.Trim() + "</xCondUso>");
            xml.Append("</detEvento>");
            xml.Append("</infEvento>");
            xml.Append("</evento>");

            AssinadorArquivoXml assinador = new AssinadorArquivoXml(certificado, xml.ToString());

            string atributoId = "#" + idChave;

            // Here the signer also receives "infEvento" as its second argument, whereas
            // cancellation and invalidation pass null.
            string xmlAssinado = assinador.AssinarMensagemXml(atributoId, "infEvento");

            return xmlAssinado;
        }

        #endregion
    }
}
