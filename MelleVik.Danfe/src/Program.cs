/*
 * Defines the program's exception type, a parameter record that writes its attributes as one XML
 * element, and two enums, and starts the monitor window. The parameter record can either return
 * the element as a string wrapped in literal double quotes or save it, without the quotes, to a
 * file under C:\Temp. Main first checks for a running copy of the program. Only if that check does
 * not return early does it set up WinForms and run FrmMonitor.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Security;
using MelleVik.Danfe.Utils;

namespace MelleVik.Danfe
{
    public class IxviniaDanfeException : ApplicationException
    {
        public IxviniaDanfeException(string message)
            : base(message)
        {
        }
    } // class IxviniaDanfeException

    /// <summary>
    /// The serializer attributes map each property to an attribute of a root ParametrosXml element,
    /// but GerarXml and SalvarXml build that same element with string formatting rather than
    /// through XmlSerializer.
    /// </summary>
    [XmlRoot]
    public class ParametrosXml
    {
        [XmlIgnore]
        private const string NomeArquivo = "ParametrosIxviniaCCe.XML";

        [XmlAttribute]
        public string Aplicacao { get; set; }
        [XmlAttribute]
        public string Instalacao { get; set; }
        [XmlAttribute]
        public string Versao { get; set; }
        [XmlAttribute]
        public string Data { get; set; }
        [XmlAttribute]
        public string Download { get; set; }
        [XmlAttribute]
        public string Origem { get; set; }
        /// <summary>
        /// The only non-string property, so it is the one value written without
        /// SecurityElement.Escape.
        /// </summary>
        [XmlAttribute]
        public bool Update { get; set; }
        [XmlAttribute]
        public string VersaoBase { get; set; }

        /// <summary>
        /// For example, with Aplicacao "a'b" and every other string null, the result is
        /// "&lt;ParametrosXml Aplicacao='a&amp;apos;b' Instalacao='' ... Update='false'
        /// VersaoBase='' /&gt;" including the outer quote characters. Escape returns null for null,
        /// and String.Format prints null as empty.
        /// </summary>
        public string GerarXml()
        {
            var resultado = new System.Text.StringBuilder();


            resultado.Append("\"<ParametrosXml");
            // Values are escaped for XML, so a single quote or '<' in a property stays text.
            resultado.Append(String.Format(" Aplicacao='{0}'", SecurityElement.Escape(Aplicacao)));
            resultado.Append(String.Format(" Instalacao='{0}'", SecurityElement.Escape(Instalacao)));
            resultado.Append(String.Format(" Versao='{0}'", SecurityElement.Escape(Versao)));
            resultado.Append(String.Format(" Data='{0}'", SecurityElement.Escape(Data)));
            resultado.Append(String.Format(" Download='{0}'", SecurityElement.Escape(Download)));
            resultado.Append(String.Format(" Origem='{0}'", SecurityElement.Escape(Origem)));
            // Written in the lowercase xs:boolean form.
            resultado.Append(String.Format(" Update='{0}'", Update ? "true" : "false"));
            resultado.Append(String.Format(" VersaoBase='{0}'", SecurityElement.Escape(VersaoBase)));
            resultado.Append(" />\"");

            return resultado.ToString();
        }

        /// <summary>
        /// Gerar XML de parametro da instalação e execução do programa
        /// </summary>
        public void SalvarXml() 
        {

            try
            {
                // CreateDirectory does nothing when the folder already exists, and WriteAllText
                // overwrites any earlier file, so repeated saves keep only the latest values.
                Directory.CreateDirectory("C:\\Temp");
                string strFileName = String.Format("C:\\Temp\\{0}", ParametrosXml.NomeArquivo);
                var resultado = new System.Text.StringBuilder();
                
                
                // Builds the same attributes in the same order as GerarXml, minus the surrounding
                // quote characters. A property added to one method has to be added to the other.
                resultado.Append("<ParametrosXml");
                resultado.Append(String.Format(" Aplicacao='{0}'", SecurityElement.Escape(Aplicacao)));
                resultado.Append(String.Format(" Instalacao='{0}'", SecurityElement.Escape(Instalacao)));
                resultado.Append(String.Format(" Versao='{0}'", SecurityElement.Escape(Versao)));
                resultado.Append(String.Format(" Data='{0}'", SecurityElement.Escape(Data)));
                resultado.Append(String.Format(" Download='{0}'", SecurityElement.Escape(Download)));
                resultado.Append(String.Format(" Origem='{0}'", SecurityElement.Escape(Origem)));
                resultado.Append(String.Format(" Update='{0}'", Update ? "true" : "false"));
                resultado.Append(String.Format(" VersaoBase='{0}'", SecurityElement.Escape(VersaoBase)));
                resultado.Append(" />");

                System.IO.File.WriteAllText(strFileName, resultado.ToString());
            }
            catch (Exception e)
            {
                // Only the original message is kept; the original exception's type and stack trace
                // are not attached.
                throw new ApplicationException(String.Format("Erro ao criar XML: {0}", e.Message));
            }

        }
    } // Parametros do XML
    

    public enum TipoDeArquivo
    {
        Completo,
        Versao,
        Data,
        Invalido,
    }

    /// <summary>
    /// Segunda is value 0 and Domingo is 6. This numbering differs from System.DayOfWeek, where
    /// Sunday is 0.
    /// </summary>
    public enum Semana
    {
        Segunda,
        Terca,
        Quarta,
        Quinta,
        Sexta,
        Sabado,
        Domingo
    }

    static class Program
    {
        /// <summary>
        /// Ponto de entrada principal para o aplicativo.
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                // Runs before any WinForms setup. When another copy exists, the user is warned and
                // Main returns without creating the form.
                if (ExisteProcesso())
                {
                    MessageBox.Show("Esse programa já está em execução.", "Informação", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }
            catch(Exception ex)
            {
                // The stack trace is shown with the message so a startup failure can be diagnosed
                // from the dialog alone.
                MessageBox.Show(string.Format("Ocorreram erros verificação de processos na inicilialização do programa: {0}\n{1}", ex.Message, ex.StackTrace), "ERRO", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Blocks until the FrmMonitor window closes.
            Application.Run(new FrmMonitor());
        }

        /// <summary>
        /// Returns true only when another process with the same name is running and the
        /// configuration does not allow extra instances. GetProcessesByName includes the current
        /// process, so a count of 2 means one other copy. The lookup uses Application.ProductName,
        /// so only processes whose name equals that product name are counted.
        /// </summary>
        private static bool ExisteProcesso()
        {
            //busca informações do programa em execução
            var currentProcess = Process.GetCurrentProcess();

            //busca lista de programas em execução
            var processes = Process.GetProcessesByName(Application.ProductName);

            //verifica quantas instancias do programa está em execução
            bool existeProcessoEmExecucao = processes.Count() > 1;
            
            //se true mais de um programa está em execução, o que pode ser um problema
            if (existeProcessoEmExecucao)
            {
                // The configuration is read only when a duplicate was found, so a single instance
                // starts without loading it.
                var configuracoes = FrmMonitor.ObterConfiguracaoSerializada();

                //se não permitir mais de uma instancia falso
                //retorna que existe processo em execução, assim o programa termina e uma mensagem pede para fechar o programa
                if (!configuracoes.PermitirMaisUmaInstancia)
                {
                    return true;
                }                
            }
            
            return false;
        }
    }
}
