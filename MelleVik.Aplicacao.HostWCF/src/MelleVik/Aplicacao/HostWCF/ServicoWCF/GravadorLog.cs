/*
 * Writes timestamped messages to one text file per weekday, inside a folder under the application
 * base directory. Each GravarLog call rebuilds the folder path and picks the file for the current
 * weekday. It keeps the file's earlier text only when the first line carries today's date;
 * otherwise it overwrites the file, so each weekday file holds only its most recent day. The two
 * path fields are shared between GravarLog and CriarDiretorio, which must run first. Nothing here
 * synchronizes concurrent calls.
 */
using System;

namespace MelleVik.Aplicacao.HostWCF.ServicoWCF
{
    public class GravadorLog
    {
        /// <summary>
        /// Full path of the current weekday's file, reset at the start of every GravarLog call.
        /// </summary>
        private string CaminhoArquivo;

        /// <summary>
        /// Set by CriarDiretorio and ends with a backslash, so the file name can be appended
        /// directly.
        /// </summary>
        private string DiretorioGravacao;
                         
        public GravadorLog()
        {
              
        }

        /// <summary>
        /// Writes one entry and never throws. Any error, including the ApplicationExceptions raised
        /// by the helpers, is swallowed and that message is lost.
        /// </summary>
        public void GravarLog(string mensagem)
        {
            try
            {
                CaminhoArquivo = string.Empty;

                // Must come before the switch, which builds the file path from DiretorioGravacao.
                CriarDiretorio();

                switch (DateTime.Now.DayOfWeek)
                {
                    case DayOfWeek.Monday:
                        CaminhoArquivo = string.Format("{0}{1}{2}", DiretorioGravacao, Semana.Segunda, ".txt");
                        break;
                    case DayOfWeek.Tuesday:
                        CaminhoArquivo = string.Format("{0}{1}{2}", DiretorioGravacao, Semana.Terca, ".txt");
                        break;
                    case DayOfWeek.Wednesday:
                        CaminhoArquivo = string.Format("{0}{1}{2}", DiretorioGravacao, Semana.Quarta, ".txt");
                        break;
                    case DayOfWeek.Thursday:
                        CaminhoArquivo = string.Format("{0}{1}{2}", DiretorioGravacao, Semana.Quinta, ".txt");
                        break;
                    case DayOfWeek.Friday:
                        CaminhoArquivo = string.Format("{0}{1}{2}", DiretorioGravacao, Semana.Sexta, ".txt");
                        break;
                    case DayOfWeek.Saturday:
                        CaminhoArquivo = string.Format("{0}{1}{2}", DiretorioGravacao, Semana.Sabado, ".txt");
                        break;
                    case DayOfWeek.Sunday:
                        CaminhoArquivo = string.Format("{0}{1}{2}", DiretorioGravacao, Semana.Domingo, ".txt");
                        break;                        
                    default:
                        break;
                }

                // Example: on a Monday, a Monday file whose first line carries today's date is
                // read whole and the new entry goes after it. A Monday file written a week earlier
                // fails the check and is replaced by the single new entry.
                if (ArquivoEhDeHoje(CaminhoArquivo))
                {
                    string TextoArquivo = LeituraArquivoLog(CaminhoArquivo);
                    mensagem = ObterMensagem(mensagem);
                    mensagem = string.Format("{0}{1}",TextoArquivo, mensagem);
                }
                else
                {
                    mensagem = ObterMensagem(mensagem);
                }

                // A StreamWriter opened with only a path overwrites the file, which is why the old
                // text is put in front of the message above.
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(CaminhoArquivo))
                {
                    sw.Write(mensagem);
                    sw.Close();
                }
              
              
            }
            catch(Exception)
            {
                
            }

        }


        private void CriarDiretorio()
        {
            // Based on the application base directory, so the logs stay beside the executable
            // whatever the current working directory is.
            DiretorioGravacao  = string.Format(@"{0}\{1}\",AppDomain.CurrentDomain.BaseDirectory, "LogGerenciador");

            if (!System.IO.Directory.Exists(DiretorioGravacao)) {
                System.IO.Directory.CreateDirectory(DiretorioGravacao);
            }
        }

        /// <summary>
        /// Produces "Data: &lt;short date&gt; &lt;short time&gt; - Mensagem: &lt;text&gt;" followed
        /// by a newline. The date in this prefix is what ArquivoEhDeHoje later looks for on the
        /// first line.
        /// </summary>
        private static string ObterMensagem(string mensagem)
        {
            return string.Format("Data: {0} {1} - Mensagem: {2}{3}", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString(), mensagem, Environment.NewLine);
        }

        /// <summary>
        /// Reads only the first line; a missing or empty file counts as not today. The date is
        /// compared in the current culture's short date format, so changing the culture between
        /// writes makes an existing file look stale.
        /// </summary>
        private static bool ArquivoEhDeHoje(string caminhoArquivo)
        {
         
            try 
	        {
                if(!System.IO.File.Exists(caminhoArquivo))
                    return false;

                System.IO.StreamReader sr = new System.IO.StreamReader(caminhoArquivo);
                string leituraLinha = sr.ReadLine();
                sr.Close();
                sr.Dispose();

                if (leituraLinha != null && leituraLinha.Contains(string.Format("{0}",DateTime.Now.ToShortDateString())))
                {
                    return true;
                }
                else
                {
                    return false; 
                }
                
	        }
	        catch (Exception ex)
	        {
		        throw new ApplicationException(string.Format("{0}",ex.Message));
	        }

        }


        /// <summary>
        /// Reads the whole file so that GravarLog can rewrite it with the new entry at the end.
        /// Errors keep only the original message.
        /// </summary>
        private static string  LeituraArquivoLog(string caminhoArquivo)
        {
         
            try 
	        {
                System.IO.StreamReader sr = new System.IO.StreamReader(caminhoArquivo);
                string TextoArquivo = sr.ReadToEnd();
                sr.Close();
                sr.Dispose();

                return TextoArquivo; 
                
	        }
	        catch (Exception ex)
	        {
		        throw new ApplicationException(string.Format("{0}",ex.Message));
	        }

        }


    }

}
