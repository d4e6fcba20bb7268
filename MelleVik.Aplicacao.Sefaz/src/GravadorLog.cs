using System;
using System.IO;

namespace MelleVik.Aplicacao.Sefaz
{
    /// <summary>
    /// Classe responsavel pela gravacao do log da DllGerenciador
    /// </summary>
    public class GravadorLog
    {
        private string CaminhoArquivo;
        private string DiretorioGravacao;

        /// <summary>
        /// Construtor padrao
        /// </summary>
        public GravadorLog()
        { }

        /// <summary>
        /// Metodo responsavel por gravar no arquivo texto as mensagens de log da Dll Gerenciador
        /// </summary>
        /// <param name="mensagem"></param>
        public void GravarLog(string mensagem)
        {
            try
            {
                // Keeps one file per weekday in LogGerenciador under the application base
                // directory. A file left from the same weekday of an earlier week is overwritten
                // rather than appended to.
                CaminhoArquivo = String.Empty;
                CriarDiretorio();

                switch (DateTime.Now.DayOfWeek)
                {
                    case DayOfWeek.Monday:
                        this.CaminhoArquivo = String.Format("{0}{1}{2}", DiretorioGravacao, Semana.Segunda, ".txt");
                        break;
                    case DayOfWeek.Tuesday:
                        this.CaminhoArquivo = String.Format("{0}{1}{2}", DiretorioGravacao, Semana.Terca, ".txt");
                        break;
                    case DayOfWeek.Wednesday:
                        this.CaminhoArquivo = String.Format("{0}{1}{2}", DiretorioGravacao, Semana.Quarta, ".txt");
                        break;
                    case DayOfWeek.Thursday:
                        this.CaminhoArquivo = String.Format("{0}{1}{2}", DiretorioGravacao, Semana.Quinta, ".txt");
                        break;
                    case DayOfWeek.Friday:
                        this.CaminhoArquivo = String.Format("{0}{1}{2}", DiretorioGravacao, Semana.Sexta, ".txt");
                        break;
                    case DayOfWeek.Saturday:
                        this.CaminhoArquivo = String.Format("{0}{1}{2}", DiretorioGravacao, Semana.Sabado, ".txt");
                        break;
                    case DayOfWeek.Sunday:
                        this.CaminhoArquivo = String.Format("{0}{1}{2}", DiretorioGravacao, Semana.Domingo, ".txt");
                        break;
                }

                // Appending is done by reading the whole file and rewriting it with the new line
                // at the end.
                if (ArquivoEhDeHoje(CaminhoArquivo))
                {
                    var logExistente = LeituraArquivoLog(CaminhoArquivo);

                    mensagem = ObterMensagem(mensagem);

                    mensagem = String.Format("{0}{1}", logExistente, mensagem);
                }
                else
                {
                    mensagem = ObterMensagem(mensagem);
                }

                // The StreamWriter opened on a path replaces the file's contents.
                using (StreamWriter sw = new StreamWriter(CaminhoArquivo))
                {
                    sw.Write(mensagem);
                    sw.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        #region Métodos Privados

        /// <summary>
        /// Método responsável por criar o diretório da Gravação do Log do Gerenciador
        /// </summary>
        private void CriarDiretorio()
        {
            DiretorioGravacao = String.Format("{0}\\{1}\\", AppDomain.CurrentDomain.BaseDirectory, "LogGerenciador");

            if (!Directory.Exists(DiretorioGravacao))
            {
                Directory.CreateDirectory(DiretorioGravacao);
            }
        }

        /// <summary>
        /// Método que monta a mensagem de Log a ser gravada no arquivo
        /// </summary>
        /// <param name="mensagem"></param>
        /// <returns></returns>
        private static string ObterMensagem(string mensagem)
        {
            // Each entry is one line ending with Environment.NewLine. The time has milliseconds,
            // e.g. "Data: dd/MM/yyyy HH:mm:ss.fff - Mensagem: ...".
            return String.Format("Data: {0} - Mensagem: {1}{2}", DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff"), mensagem, Environment.NewLine);
        }


        /// <summary>
        /// Verifica se o arquivo é do dia atual ou não.
        /// </summary>
        /// <param name="caminhoArquivo"></param>
        /// <returns></returns>
        private static bool ArquivoEhDeHoje(string caminhoArquivo)
        {
            try
            {
                // A missing file counts as not today's, so a new file is started.
                if (File.Exists(caminhoArquivo) == false)
                    return false;

                StreamReader sr = new StreamReader(caminhoArquivo);
                string HEADER = sr.ReadLine();
                sr.Close();
                sr.Dispose();

                // Only the first line is checked, against today's date in the format ObterMensagem
                // writes.
                if (HEADER != null && HEADER.Contains(DateTime.Now.ToString("dd/MM/yyyy")))
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                throw new ApplicationException(String.Format("{0}", ex.Message));
            }
        }

        /// <summary>
        /// Realiza a leitura do arquivo de log contendo as mensagens do dia atual.
        /// </summary>
        /// <param name="caminhoArquivo"></param>
        /// <returns></returns>
        private static string LeituraArquivoLog(string caminhoArquivo)
        {
            try
            {
                StreamReader sr = new StreamReader(caminhoArquivo);
                string strLogExistente = sr.ReadToEnd();
                sr.Close();
                sr.Dispose();

                return strLogExistente;
            }
            catch (Exception ex)
            {
                throw new ApplicationException(String.Format("{0}", ex.Message));
            }
        }


        #endregion
    }
}
