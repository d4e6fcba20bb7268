/*
 * ConfiguracaoDanfe holds one DANFE configuration whose options are kept twice: as an XML string
 * in XmlConfiguracoes and as the XmlConfiguracoesDanfe object in ConfigDanfe. Deserialize fills
 * the object from the string, and Serialize writes the object back to the string, so a change made
 * on ConfigDanfe only reaches XmlConfiguracoes after Serialize. The layout report travels as bytes
 * in LayoutRpt. ObterArrayLayout reads those bytes from CaminhoArquivoLayout, and
 * ObterArquivoLayout writes them to disk and points CaminhoArquivoLayout at the written file.
 * ValidarConfiguracoes reads ConfigDanfe, so the object must be set (for example by Deserialize)
 * before it runs.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace MelleVik.Modelo.Entidades
{
    /// <summary>
    /// Entidade responsavel por armanenar as configurações do danfe
    /// </summary>
    
    public class ConfiguracaoDanfe : EntidadeBase, ICloneable
    {

        #region Properties

        public virtual string NomeConfiguracao { get; set; }

        public virtual string NomeLayoutDanfe { get; set; }

        public virtual byte[] LayoutRpt { get; set; }
        
        public virtual string XmlConfiguracoes { get; set; }

        public virtual string MensagensValidacao { get; set; }

        public virtual XmlConfiguracoesDanfe ConfigDanfe { get; set; }

        public virtual string CaminhoArquivoLayout { get; set; }

        #endregion

        #region Métodos

        /// <summary>
        /// Deserializa o XML para configurações do Danfe
        /// </summary>
        public virtual void Deserialize()
        {
            try
            {
                // If reading fails below, ConfigDanfe is left as this fresh default instance,
                // because the later assignment never completes.
                ConfigDanfe = new XmlConfiguracoesDanfe();
                XmlSerializer serializer = new XmlSerializer(typeof(XmlConfiguracoesDanfe));
                // A null XmlConfiguracoes makes the StringReader constructor throw, and that is
                // wrapped like any XML error.
                StringReader tr = new StringReader(XmlConfiguracoes);
                ConfigDanfe = serializer.Deserialize(tr) as XmlConfiguracoesDanfe;
                tr.Close();
            }
            catch (Exception e)
            {
                // Only the message text is carried over; the caught exception is not attached as
                // InnerException.
                throw new ApplicationException(String.Format("Erro ao tratar XML de Configuração do Danfe: Deserialze: {0}", e.Message));
            }
        }

        /// <summary>
        /// Serializa configurações do Danfe para Gravar no banco
        /// </summary>
        public virtual void Serialize()
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(XmlConfiguracoesDanfe));
                StringWriter tw = new StringWriter();
                serializer.Serialize(tw, ConfigDanfe);
                // XmlSerializer writing to a StringWriter declares utf-16 encoding in the XML
                // header of the stored string.
                XmlConfiguracoes = tw.ToString();
                tw.Close();
            }
            catch (Exception e)
            {
                throw new ApplicationException(String.Format("Erro ao tratar XML de Configuração do Danfe: Serialize: {0}", e.Message));
            }

        }

        /// <summary>
        /// Obtem arquivo do layout e grava na variaval LayoutRpt
        /// </summary>
        public virtual void ObterArrayLayout()
        {
            // Exceptions for an empty path or a missing file are not caught here and reach the
            // caller.
            this.LayoutRpt = File.ReadAllBytes(this.CaminhoArquivoLayout);
        }

        /// <summary>
        /// Gravar o caminho do arquivo a partir da variavél Byte disponível na varivel LayoutRpt
        /// </summary>
        public virtual void ObterArquivoLayout(string caminho)
        {
            // For example, caminho "C:\Layouts" and NomeLayoutDanfe "Danfe.rpt" give
            // "C:\Layouts\Danfe.rpt". WriteAllBytes overwrites any existing file with that name.
            this.CaminhoArquivoLayout = caminho + "\\" + this.NomeLayoutDanfe;
            File.WriteAllBytes(this.CaminhoArquivoLayout, LayoutRpt);
        }


        /// <summary>
        /// Método para validar as configurações do danfe antes que ele seja gravado.
        /// Os erros encontrados nas configurações das propriedades são direcionados para a propriedade MensagensValidacao da classe.
        /// </summary>
        public virtual void ValidarConfiguracoes()
        {
            // One message per line; an empty result means no problem was found.
            var msgValidacao = new StringBuilder();

            if (String.IsNullOrEmpty(this.NomeConfiguracao))
                msgValidacao.AppendLine("Informe um nome para a configuração.");

            // LayoutTipo is a string, so it is compared with the enum member's name. A null
            // ConfigDanfe throws here.
            if (this.ConfigDanfe.LayoutTipo == TipoLayoutDanfe.Personalizado.ToString() && (string.IsNullOrEmpty(this.CaminhoArquivoLayout)))
                msgValidacao.AppendLine("Para Layout Personalizado é obrigatório informar o arquivo do layout.");

            // The existence check runs only when a path is given, so at most one of the two layout
            // messages is added.
            if (this.ConfigDanfe.LayoutTipo == TipoLayoutDanfe.Personalizado.ToString() && !string.IsNullOrEmpty(this.CaminhoArquivoLayout))
            {
                if (!File.Exists(this.CaminhoArquivoLayout))
                    msgValidacao.AppendLine("Não foi encontrado arquivo do Layout do Danfe.");
            }

            // Always overwritten, so messages from an earlier call do not linger.
            this.MensagensValidacao = msgValidacao.ToString();
        }

        public virtual object Clone()
        {
            // Shallow copy: the clone shares the same ConfigDanfe object and LayoutRpt array as
            // the original.
            return MemberwiseClone();
        }
        #endregion
    }

    #region Classe Danfe Serialize

    /// <summary>
    /// Each public property becomes a child element with the same name, and ConfigEmail nests an
    /// Email element.
    /// </summary>
    [XmlRoot]
    public class XmlConfiguracoesDanfe : ICloneable
    {
        #region Propriedades do XML

        [XmlElement]
        public string LayoutTipo { get; set; }

        [XmlElement]
        public string Modelologo { get; set; }

        [XmlElement]
        public string OpcaoOrdenacao { get; set; }

        [XmlElement]
        public int RegistroPorPagina { get; set; }

        [XmlElement]
        public int RegistroSegPagina { get; set; }

        [XmlElement]
        public int QtdCaracteresDescricaoProduto { get; set; }

        [XmlElement]
        public bool ExibirCondicaoPagamento { get; set; }

        [XmlElement]
        public bool QuebraLinhaObs { get; set; }

        [XmlElement]
        public bool PrecoComDuasCasasDecimais { get; set; }

        [XmlElement]
        public bool NaoExibirCodEntidade { get; set; }

        [XmlElement]
        public bool TotaisPrimeiraPagina { get; set; }

        [XmlElement]
        public bool BloquearImpressaoXmlNaoAutorizado { get; set; }

        [XmlElement]
        public bool TotalizarAliquotaCST { get; set; }

        [XmlElement]
        public bool DetalharEmbalagens { get; set; }

        [XmlElement]
        public bool Quantidade4CasasDecimais { get; set; }

        [XmlElement]
        public string ObservacaoCorpoNota { get; set; }

        [XmlElement]
        public string TipoOperacoes{ get; set; }

        /// <summary>
        /// Only Email's XmlElement properties are stored; its MensagemValidacao is ignored by the
        /// serializer.
        /// </summary>
        [XmlElement]
        public Email ConfigEmail { get; set; }

        [XmlElement]
        public bool OpcaoAgruparItens { get; set; }

        [XmlElement]
        public bool ImprimirPedidoESequencia { get; set; }

        [XmlElement]
        public bool NaoImprimirDataSaida { get; set; }

        [XmlElement]
        public bool NaoImprimirInfoAdcionaisProduto { get; set; }

        [XmlElement]
        public bool ImprimirNumeroDuplicatas { get; set; }

        [XmlElement]
        public bool NaoImprimirCreditoSN { get; set; }

        #endregion

        public virtual object Clone()
        {
            // Shallow copy: the clone shares the same ConfigEmail instance.
            return MemberwiseClone();
        }
    }
    #endregion
}
