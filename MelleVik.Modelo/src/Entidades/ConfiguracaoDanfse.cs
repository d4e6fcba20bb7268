using System;
using System.IO;
using System.Text;

namespace MelleVik.Modelo.Entidades
{

    /// <summary>
    /// Entidade responsavel por armanenar as configurações do Danfse
    /// </summary>

    public class ConfiguracaoDanfse : EntidadeBase, ICloneable
    {
        #region Propriedades

        public virtual string NomeConfiguracao { get; set; }

        public virtual string NomeLayoutNFSe { get; set; }

        public virtual byte[] LayoutRptNFSe { get; set; }

        public virtual TipoLayoutDanfse TipoLayoutNFSe { get; set; }

        public virtual EnumModeloLogo ModeloLogo { get; set; }

        public virtual string MensagensValidacao { get; set; }

        public virtual string CaminhoArquivoLayoutNFSe { get; set; }

        public virtual bool SepararDescricaoValor { get; set; }

        public virtual bool ImprimirCodigoTomador { get; set; }

        #endregion

        #region Métodos

        /// <summary>
        /// Obtem arquivo do layout da NF-Se e grava na variaval LayoutRptNFSe
        /// </summary>
        public virtual void ObterArrayLayout()
        {
            // Throws when the path is null or the file is missing. ValidarConfiguracoes checks
            // that the file exists only for the Personalizado layout.
            this.LayoutRptNFSe = File.ReadAllBytes(this.CaminhoArquivoLayoutNFSe);
        }

        /// <summary>
        /// Gravar o caminho do arquivo a partir da variavél Byte disponível na varivel LayoutRpt
        /// </summary>
        public virtual void ObterArquivoLayout(string caminho)
        {
            // Path is caminho + "\" + NomeLayoutNFSe, so "C:\Temp" and "nota.rpt" give
            // "C:\Temp\nota.rpt". Any existing file with that name is overwritten.
            this.CaminhoArquivoLayoutNFSe = String.Format(@"{0}\{1}", caminho, this.NomeLayoutNFSe);
            File.WriteAllBytes(this.CaminhoArquivoLayoutNFSe, LayoutRptNFSe);
        }


        /// <summary>
        /// Método para validar as configurações do danfse antes que ele seja gravado.
        /// true = Foram encontrados erros nas configurações das propriedades. Mensagem de erro e direcionada para a propriedade MensagensValidacao da classe.
        /// false = A Validação dos parametros foi feita com sucesso.
        /// </summary>
        /// <returns>true quando há mensagens de validação</returns>
        public virtual bool ValidarConfiguracoes()
        {
            this.MensagensValidacao = string.Empty;
            var msgValidacao = new StringBuilder();

            if (String.IsNullOrEmpty(this.NomeConfiguracao))
            {
                msgValidacao.AppendLine("Informe um nome para a configuração.");
            }

            // Both file checks apply only to the Personalizado layout. Other layout types need no
            // file.
            if ((this.TipoLayoutNFSe == TipoLayoutDanfse.Personalizado) && (string.IsNullOrEmpty(this.CaminhoArquivoLayoutNFSe)))
            {
                msgValidacao.AppendLine("Para layout personalizado é obrigatório informar o layout.");
            }

            if ((this.TipoLayoutNFSe == TipoLayoutDanfse.Personalizado) && (!string.IsNullOrEmpty(this.CaminhoArquivoLayoutNFSe)))
            {
                if (!File.Exists(this.CaminhoArquivoLayoutNFSe))
                    msgValidacao.AppendLine("Arquivo de layout não encontrado.");
            }

            this.MensagensValidacao = msgValidacao.ToString();

            // The return value is inverted: true means at least one message was produced.
            return this.MensagensValidacao.Length > 0;
        }

        public virtual object Clone()
        {
            // Shallow copy. The LayoutRptNFSe array is shared, so changing its bytes affects both
            // the original and the clone.
            return MemberwiseClone();
        }
        #endregion
    }
}
