/*
 * Turns CTe XML into DACTE bytes: ImprimirDacteXml rejects empty input, then ProcessarImpressao
 * runs a new ProcessadorRelatorioCTe and copies its output stream into a byte array.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.Services;
using MelleVik.Danfe.Utils;

namespace MelleVik.Aplicacao.ServicoWCF
{
    [WebService(Namespace = "http://MelleVik.WebServices/ImpressaoDacte")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public class ImpressaoDacte : WebServicePadrao
    {
        private ProcessadorRelatorioCTe processadorDacte;

        #region Imprimir dacte

        /// <summary>
        /// Método que imprime uma Dacte a partir do conteudo de um Xml de Doctos Fiscais (CTe)
        /// </summary>
        /// <param name="arquivoXml">Xml de Doctos Fiscais (CTe)</param>
        /// <returns>Arquivo Dacte em formato de bytes</returns>
        public byte[] ImprimirDacteXml(string arquivoXml)
        {
            // Null or empty input throws ServicoException before any processor is created.
            if (String.IsNullOrEmpty(arquivoXml))
                throw new ServicoException("Arquivo xml para Impressão de DACTE não pode ser nulo!");

            return this.ProcessarImpressao(arquivoXml);
        }

        #endregion

        #region Métodos Auxiliares

        private byte[] ProcessarImpressao(string arquivoXml)
        {
            try
            {
                // A new processor is created for each call and kept in the field; it is disposed
                // only after its stream has been read.
                this.processadorDacte = new ProcessadorRelatorioCTe();
                if (this.processadorDacte.ProcessarDacte(arquivoXml))
                {
                    var stream = this.processadorDacte.GetDancteStream();
                    if (stream != null)
                    {
                        byte[] bytes = null;
                        // The array is sized from the stream's Length and filled with a single
                        // Read.
                        bytes = new byte[stream.Length];
                        stream.Read(bytes, 0, Convert.ToInt32(stream.Length));
                        stream.Close();
                        stream.Dispose();
                        this.processadorDacte.Dispose();
                        return bytes;
                    }
                }

                // Null when ProcessarDacte returns false or no stream is produced.
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
    }
}
