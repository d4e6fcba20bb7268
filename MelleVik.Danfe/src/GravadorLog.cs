/*
 * Appends timestamped messages to one of seven weekday text files in a Log folder under the
 * application's base directory. GravarLog drives the flow: CriarDiretorio fills the shared
 * directory field, the weekday picks the file, and ArquivoEhDeHoje decides whether that file
 * already belongs to today. If it does, the old text read by LeituraArquivoLog is kept and the new
 * entry is added after it. Otherwise the file is overwritten, so each file holds only the latest
 * day that fell on its weekday. Errors during logging are swallowed.
 */
using System;
using System.Linq;
using System.IO;

namespace MelleVik.Danfe
{
    public class GravadorLog
    {
        /// <summary>
        /// Both fields are reset on each GravarLog call, and CaminhoArquivo depends on
        /// DiretorioGravacao, which CriarDiretorio must set first.
        /// </summary>
        private string CaminhoArquivo;
        private string DiretorioGravacao;

        public GravadorLog()
        {

        }

        public void GravarLog(string mensagem)
        {
            try
            {
                CaminhoArquivo = string.Empty;

                // Must run before the switch, which concatenates DiretorioGravacao into the path.
                CriarDiretorio();

                // The file name comes from Semana for the current weekday, so each file is reused
                // every seventh day; for example, a log written on a Tuesday goes to the Terca
                // file.
                switch (System.DateTime.Now.DayOfWeek)
                {
                    case DayOfWeek.Monday:
                        {
                            CaminhoArquivo = string.Format("{0}{1}{2}", DiretorioGravacao, Semana.Segunda, ".txt");
                            break;
                        }
                    case DayOfWeek.Tuesday:
                        {
                            CaminhoArquivo = string.Format("{0}{1}{2}", DiretorioGravacao, Semana.Terca, ".txt");
                            break;
                        }
                    case DayOfWeek.Wednesday:
                        {
                            CaminhoArquivo = string.Format("{0}{1}{2}", DiretorioGravacao, Semana.Quarta, ".txt");
                            break;
                        }
                    case DayOfWeek.Thursday:
                        {
                            CaminhoArquivo = string.Format("{0}{1}{2}", DiretorioGravacao, Semana.Quinta, ".txt");
                            break;
                        }
                    case DayOfWeek.Friday:
                        {
                            CaminhoArquivo = string.Format("{0}{1}{2}", DiretorioGravacao, Semana.Sexta, ".txt");
                            break;
                        }
                    case DayOfWeek.Saturday:
                        {
                            CaminhoArquivo = string.Format("{0}{1}{2}", DiretorioGravacao, Semana.Sabado, ".txt");
                            break;
                        }
                    case DayOfWeek.Sunday:
                        {
                            CaminhoArquivo = string.Format("{0}{1}{2}", DiretorioGravacao, Semana.Domingo, ".txt");
                            break;
                        }
                }


                // The whole file is read and written back with the new entry at the end, because
                // the StreamWriter below opens the file for overwrite rather than append.
                if (ArquivoEhDeHoje(CaminhoArquivo))
                {
                    //Ler o que esta no arquivo

                    string mensagemAnterior = LeituraArquivoLog(CaminhoArquivo);

                    //Alterar para a ultima mensagem
                    mensagem = ObterMensagem(mensagem);

                    //concatenar as duas variaveis
                    mensagem = string.Format("{0}{1}", mensagemAnterior, mensagem);
                }
                else
                {
                    // A file left from an earlier week, or no file at all, is replaced by this
                    // single entry.
                    mensagem = ObterMensagem(mensagem);
                }


                using (var sw = new StreamWriter(CaminhoArquivo))
                {
                    sw.Write(mensagem);
                    sw.Close();
                }

            }
            catch (Exception)
            {

            }
        }

        private void CriarDiretorio()
        {
            DiretorioGravacao = string.Format("{0}\\{1}\\", AppDomain.CurrentDomain.BaseDirectory, "Log");

            if (!Directory.Exists(DiretorioGravacao))
            {
                Directory.CreateDirectory(DiretorioGravacao);
            }
        }

        private static string ObterMensagem(string mensagem)
        {
            // Each entry is one line ending in a newline, in the form "Data: <short date> <short
            // time> - Mensagem: text".
            return string.Format("Data: {0} {1} - Mensagem: {2}{3}", DateTime.Now.ToShortDateString(),
                                                                     DateTime.Now.ToShortTimeString(), mensagem, Environment.NewLine);
        }

        /// <summary>
        /// Checks only the first line, which ObterMensagem starts with "Data: " and the short date.
        /// A file whose first entry was written today therefore counts as current. Both sides use
        /// the same culture's short date format.
        /// </summary>
        private static bool ArquivoEhDeHoje(string caminhoArquivo)
        {
            try
            {
                if (!File.Exists(caminhoArquivo))
                    return false;

                var objReader = new StreamReader(caminhoArquivo);
                var linha = objReader.ReadLine();
                objReader.Close();
                objReader.Dispose();


                // An empty file gives a null line, which counts as not from today, so the file
                // is rewritten from the new message.
                if (linha != null && linha.Contains(string.Format("{0}", DateTime.Now.ToShortDateString())))
                {
                    return true;
                }
                return false;

            }
            catch (Exception ex)
            {
                // Rethrown errors reach the empty catch in GravarLog, so a locked or unreadable
                // file means the message is dropped.
                throw new ApplicationException(string.Format("{0}", ex.Message));
            }
        }

        private static string LeituraArquivoLog(string caminhoArquivo)
        {
            try
            {
                var objReader = new StreamReader(caminhoArquivo);
                var linha = objReader.ReadToEnd();
                objReader.Close();
                objReader.Dispose();

                return linha;

            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format("{0}", ex.Message));
            }
        }
    }
}
