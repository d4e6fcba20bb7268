/*
 * Polls a configured folder on a timer for electronic invoice XML files, lists each valid one in a
 * grid and sends the checked rows to FrmRelatorio for preview, direct printing or PDF export,
 * deleting the printed files afterwards. A tick runs ListarDanfesPendentesParaImpressao, which
 * calls LeArquivoXml per file; that calls ValidarSchemaXml first, because validation writes the
 * file's version into Configuracao.VersaoNFe and the schema-path helpers and ObterData read it
 * back for the same file. Settings live in an XML-serialized Configuracoes beside the executable,
 * loaded at construction, edited through FrmConfiguracao and saved back. Errors are logged and
 * emailed in PDF-without-printing mode and otherwise shown with the timer stopped. The form also
 * offers an updater launch and package downloads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

using MelleVik.Danfe.Properties;
using MelleVik.Danfe.Utils;

namespace MelleVik.Danfe
{
   public partial class FrmMonitor : Form
   {
      #region Atributos
      /// <summary>
      /// Row count for which the tray balloon was last shown, so a balloon appears only when the
      /// pending count changes between ticks.
      /// </summary>
      private Int32 quantDanfes = 0;
      /// <summary>
      /// Shared settings read by nearly every method; its VersaoNFe member doubles as per-file
      /// scratch state, overwritten by each ValidarSchemaXml call.
      /// </summary>
      private Configuracoes Configuracao;
      private GravadorLog GravadorLog;
      /// <summary>
      /// Appended directly to the application base directory by ObterNomeArquivoConfiguracao.
      /// </summary>
      private const String arquivoConfiguracao = "MelleVik.Danfe.Config.xml";
      private const String nomeAplicacao = "MelleVik.Danfe";
      /// <summary>
      /// Relative path, so it resolves against the current working directory; created by the
      /// constructor and used as the target folder of BaixarCrystalReports.
      /// </summary>
      private const String pastaDownload = "Baixados";
      #endregion

      #region Construtor

      /// <summary>
      /// Runs in two independent guarded phases: component setup, then configuration and monitoring
      /// start. A failure in either shows the message with its stack trace and closes the form.
      /// </summary>
      public FrmMonitor()
      {
         try
         {
            // Created before anything else so later logging through GravarLog always has a writer.
            GravadorLog = new GravadorLog();
            AppDomain currentDomain = AppDomain.CurrentDomain;
            // Hooked before InitializeComponent, so any referenced assembly that fails normal
            // binding from this point on is routed through MyResolveEventHandler.
            currentDomain.AssemblyResolve += new ResolveEventHandler(MyResolveEventHandler);

            InitializeComponent();

            if (!Directory.Exists(pastaDownload))
               Directory.CreateDirectory(pastaDownload);
         }
         catch (Exception ex)
         {
            MessageBox.Show(String.Format("Erro o inicializar componentes:{0}\n{1}", ex.Message, ex.StackTrace), "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
            Close();
         }

         try
         {
            this.lbVersao.Text = String.Format("Versão: {0} - {1}", Geral.versaoIxviniaDanfe, Geral.dataVersaoIxviniaDanfe);
            // Must precede IniciarMonitoramento, which reads the interval and folder from
            // Configuracao.
            CarregarConfiguracoes();
            IniciarMonitoramento();
         }
         catch (Exception ex)
         {
            MessageBox.Show(String.Format("Erro ao iniciar Formulário: {0}\n{1}", ex.Message, ex.StackTrace), "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
            Close();
         }
      }

      /// <summary>
      /// Cuts the requested name at its first comma and compares that simple name with the simple
      /// names of the executing assembly's references. On the first match it builds a path under
      /// the parent of the system folder in the GAC_MSIL tree, using a fixed version-and-token
      /// folder, and loads the DLL from there. Example: system folder C:\Windows\System32 and
      /// request "Foo, Version=..." give C:\Windows\assembly\GAC_MSIL\Foo\&lt;fixed
      /// folder&gt;\Foo.dll. Returns null when nothing matches, so the runtime reports the load
      /// failure itself.
      /// </summary>
      private System.Reflection.Assembly MyResolveEventHandler(Object sender, ResolveEventArgs args)
      {
         System.Reflection.Assembly ResolverAssembly, asConfig;
         string strTempAssmbPath = "";

         asConfig = System.Reflection.Assembly.GetExecutingAssembly();

         System.Reflection.AssemblyName[] arrayReferencedAssmbNames = asConfig.GetReferencedAssemblies();

         foreach (System.Reflection.AssemblyName strAssmbName in arrayReferencedAssmbNames)
         {
            // Looking for the right assembly
            if (strAssmbName.FullName.Substring(0, strAssmbName.FullName.IndexOf(",")) == args.Name.Substring(0, args.Name.IndexOf(",")))
            {
               // Building the new path for the Ressembly
               String sPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System);
               // A system path without a backslash has no parent folder; the loop ends with the
               // path still empty, which leads to the null return below.
               if (sPath.LastIndexOf("\\") < 0)
                  break;
               String sPath2 = sPath.Substring(0, sPath.LastIndexOf("\\"));
               // Only the first matching reference is used; the loop stops here.
               strTempAssmbPath = sPath2 + @"\assembly\GAC_MSIL\" + args.Name.Substring(0, args.Name.IndexOf(",")) + @"\13.0.2000.0__692fbea5521e1304\" + args.Name.Substring(0, args.Name.IndexOf(",")) + ".dll";
               break;
            }
         }

         // Empty path means no reference matched or no parent folder was found.
         if (String.IsNullOrEmpty(strTempAssmbPath))
            return null;

         // Load the assembly from the specified path 
         ResolverAssembly = System.Reflection.Assembly.LoadFile(strTempAssmbPath);

         return ResolverAssembly;
      }

      #endregion

      #region Métodos de Inicialização

      /// <summary>
      /// Starts polling only with a positive interval and a monitoring folder; otherwise it returns
      /// without touching the timer. The setting is in seconds: 30 becomes an Interval of 30000 ms.
      /// </summary>
      private void IniciarMonitoramento()
      {
         if (Configuracao.TempoPesquisa <= 0 || String.IsNullOrEmpty(Configuracao.PastaMonitoramento))
            return;

         timerDanfes.Interval = Configuracao.TempoPesquisa * 1000;
         timerDanfes.Start();
      }

      #endregion

      #region Métodos de Eventos

      private void btnFechar_Click(object sender, EventArgs e)
      {
         if (MessageBox.Show("Deseja finalizar o Monitor de Impressão de Danfe ?", "Confirmação", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
         {
            Close();
         }
      }

      /// <summary>
      /// Errors from a scan are only logged when PDF-only export mode is on and the error is not an
      /// XmlException. In every other case the timer is stopped before the modal box, so the
      /// message does not repeat on each tick; polling then stays off until a print or a settings
      /// change restarts it.
      /// </summary>
      private void timerDanfes_Tick(object sender, EventArgs e)
      {
         try
         {
            ListarDanfesPendentesParaImpressao();
         }
         catch (Exception ex)
         {
            String mensagem = String.Format("Erro ao verificar Danfes pendentes {0}{1}", Environment.NewLine, ex.Message);
            if (Configuracao.HabilitarExportacao && Configuracao.GerarPdfSemImpressao && !(ex is XmlException))
            {
               GravarLog(mensagem);
            }
            else
            {
               timerDanfes.Stop();
               MessageBox.Show(mensagem, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

         }

      }

      /// <summary>
      /// Reads the versao attribute of the first infNFe element into Configuracao.VersaoNFe, then
      /// reads the whole file through a validating reader using the proc schema for that version. A
      /// schema violation returns false, which makes the caller skip the file silently. A
      /// UriFormatException triggers a second pass with the layout schema under an empty namespace.
      /// Other exceptions propagate to the caller.
      /// </summary>
      private bool ValidarSchemaXml(String fullName)
      {
         try
         {
            XmlReader xmlReader = XmlReader.Create(fullName);
            // Loading the full document first makes malformed XML throw an XmlException here,
            // before any version or schema step.
            XDocument xDoc = XDocument.Load(xmlReader);
            XElement root = xDoc.Root;

            XmlReaderSettings xmlSettings = new XmlReaderSettings();
            // Fragment conformance with whitespace and comments ignored lets this reader jump
            // straight to infNFe wherever it sits.
            xmlSettings.ConformanceLevel = ConformanceLevel.Fragment;
            xmlSettings.IgnoreWhitespace = true;
            xmlSettings.IgnoreComments = true;

            XmlReader xmlReader2 = XmlReader.Create(fullName, xmlSettings);
            // If no infNFe element exists the reader ends up past the content and GetAttribute
            // yields null, so the schema helpers take their final, fallback branch.
            xmlReader2.ReadToFollowing("infNFe");
            this.Configuracao.VersaoNFe = xmlReader2.GetAttribute("versao");
            xmlReader2.Close();

            XmlReaderSettings settings = new XmlReaderSettings { ValidationType = ValidationType.Schema };
            settings.Schemas.Add("http://www.portalfiscal.inf.br/nfe", this.ObterNomeArquivoSchema());

            try
            {
               using (XmlReader readerXml = XmlReader.Create(fullName, settings))
               {
                  // The empty loop only drives the reader; validation happens while nodes are read
                  // and the first violation throws.
                  while (readerXml.Read()) { }
                  readerXml.Close();
               }

               return true;
            }
            catch (System.Xml.Schema.XmlSchemaValidationException)
            {
               return false;
            }
            catch (UriFormatException)
            {
               // Second pass: the settings are cleared and the layout schema is added with no
               // target namespace.
               settings.Reset();
               settings.Schemas.Add("", this.ObterNomeArquivoSchemaNFe());

               try
               {
                  using (XmlReader readerXml = XmlReader.Create(fullName, settings))
                  {
                     while (readerXml.Read()) { }
                     readerXml.Close();
                  }

                  return true;
               }
               catch (System.Xml.Schema.XmlSchemaValidationException)
               {
                  return false;
               }
               catch (UriFormatException)
               {
                  return false;
               }
            }
         }
         catch (IOException ex)
         {
            throw ex;
         }
         catch (Exception ex)
         {
            throw ex;
         }
      }

      /// <summary>
      /// Picks the proc schema from VersaoNFe: "3.10" gives Schemas\V_310\procNFe_V3.10.xsd, "4.00"
      /// gives Schemas\V_400\procNFe_v4.00.xsd, and any other value, including the "2.00" set at
      /// startup or null, gives the v1.10 proc schema in the Schemas root.
      /// </summary>
      private String ObterNomeArquivoSchema()
      {
         if (this.Configuracao.VersaoNFe == "3.10")
            return string.Format("{0}\\{1}\\{2}\\{3}", AppDomain.CurrentDomain.BaseDirectory, "Schemas", "V_310", "procNFe_V3.10.xsd");
         else if (this.Configuracao.VersaoNFe == "4.00")
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schemas", "V_400", "procNFe_v4.00.xsd");
         else
            return string.Format("{0}\\{1}\\{2}", AppDomain.CurrentDomain.BaseDirectory, "Schemas", "procNFe_v1.10.xsd");
      }

      /// <summary>
      /// Same choice as ObterNomeArquivoSchema except for the fallback, which is the v1.10 layout
      /// schema; it serves the retry pass of ValidarSchemaXml.
      /// </summary>
      private String ObterNomeArquivoSchemaNFe()
      {
         if (this.Configuracao.VersaoNFe == "3.10")
            return String.Format("{0}\\{1}\\{2}\\{3}", AppDomain.CurrentDomain.BaseDirectory, "Schemas", "V_310", "procNFe_V3.10.xsd");
         else if (this.Configuracao.VersaoNFe == "4.00")
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schemas", "V_400", "procNFe_v4.00.xsd");
         else
            return String.Format("{0}\\{1}\\{2}", AppDomain.CurrentDomain.BaseDirectory, "Schemas", "leiauteNFe_v1.10.xsd");
      }

      /// <summary>
      /// Adds one grid row per valid invoice file. The root may be the NFe element itself or a
      /// wrapper holding an NFe child; files with neither an NFe nor an infNFe child are skipped.
      /// IO errors are rethrown unchanged and XML errors are rethrown with a prefixed message,
      /// leaving the log-or-abort choice to ListarDanfesPendentesParaImpressao.
      /// </summary>
      private void LeArquivoXml(String fullnameArquivo, String nameArquivo)
      {
         try
         {
            if (!ValidarSchemaXml(fullnameArquivo))
               return;

            using (XmlReader reader = XmlReader.Create(fullnameArquivo))
            {
               XDocument xDoc = XDocument.Load(reader);
               XElement root = xDoc.Root;

               String xNS = "{http://www.portalfiscal.inf.br/nfe}NFe";

               if (root.Element(xNS) == null && root.Element("{http://www.portalfiscal.inf.br/nfe}infNFe") == null)
                  return;

               // Each field is read through two element chains: via the NFe child when the root is
               // a wrapper, or straight from infNFe when the root is NFe. A missing element
               // anywhere on a chain throws NullReferenceException, which neither this method nor
               // the folder loop catches, so it ends the whole tick.
               String numeroNota = (root.Name != xNS) ? root.Element(xNS).Element("{http://www.portalfiscal.inf.br/nfe}infNFe").Element("{http://www.portalfiscal.inf.br/nfe}ide").Element("{http://www.portalfiscal.inf.br/nfe}nNF").Value : root.Element("{http://www.portalfiscal.inf.br/nfe}infNFe").Element("{http://www.portalfiscal.inf.br/nfe}ide").Element("{http://www.portalfiscal.inf.br/nfe}nNF").Value;
               String destinatario = (root.Name != xNS) ? root.Element(xNS).Element("{http://www.portalfiscal.inf.br/nfe}infNFe").Element("{http://www.portalfiscal.inf.br/nfe}dest").Element("{http://www.portalfiscal.inf.br/nfe}xNome").Value : root.Element("{http://www.portalfiscal.inf.br/nfe}infNFe").Element("{http://www.portalfiscal.inf.br/nfe}dest").Element("{http://www.portalfiscal.inf.br/nfe}xNome").Value;
               // ObterData picks the date element by VersaoNFe, which ValidarSchemaXml has just
               // set for this same file.
               String data = ObterData(root, xNS);
               String valor = (root.Name != xNS) ? root.Element(xNS).Element("{http://www.portalfiscal.inf.br/nfe}infNFe").Element("{http://www.portalfiscal.inf.br/nfe}total").Element("{http://www.portalfiscal.inf.br/nfe}ICMSTot").Element("{http://www.portalfiscal.inf.br/nfe}vNF").Value : root.Element("{http://www.portalfiscal.inf.br/nfe}infNFe").Element("{http://www.portalfiscal.inf.br/nfe}total").Element("{http://www.portalfiscal.inf.br/nfe}ICMSTot").Element("{http://www.portalfiscal.inf.br/nfe}vNF").Value;

               // The reader is closed as soon as the values are read, before the grid is touched.
               reader.Close();

               // Cells are filled by position: 0 is the print checkbox, which starts checked, then
               // file name, number, recipient, date, value and source folder. Impressao and
               // Validar read these rows back by the column names Imprimir, nomeArquivo and
               // Diretorio.
               DataGridViewRow row = new DataGridViewRow();
               row.CreateCells(this.gridDanfes);
               row.Cells[0].Value = true;
               row.Cells[1].Value = nameArquivo;
               row.Cells[2].Value = numeroNota;
               row.Cells[3].Value = destinatario;
               // Parsed with the current culture; text it cannot parse throws FormatException,
               // which propagates past this method's handlers.
               row.Cells[4].Value = Convert.ToDateTime(data);
               row.Cells[5].Value = valor;
               row.Cells[6].Value = this.Configuracao.PastaMonitoramento;

               Boolean ArquivoJaListado = false;
               // Every tick re-reads every file in the folder, so duplicates are detected by file
               // name alone and an already listed file is never added twice.
               if (this.gridDanfes.Rows.Cast<DataGridViewRow>().Any(xrow => xrow.Cells["nomeArquivo"].Value.ToString() == row.Cells[1].Value.ToString()))
               {
                  ArquivoJaListado = true;
               }

               if (!ArquivoJaListado)
                  this.gridDanfes.Rows.Add(row);

            }
         }
         catch (System.IO.IOException ex)
         {
            throw ex;
         }
         catch (System.Xml.XmlException ex)
         {
            throw new System.Xml.XmlException(String.Format("Ocorreram problemas ao ler o arquivo xml: {0}", ex.Message));
         }
      }

      /// <summary>
      /// Versions "3.10" and "4.00" carry the issue date in dhEmi and every other version in dEmi.
      /// Both branches use the same wrapper-or-NFe root handling as LeArquivoXml.
      /// </summary>
      private String ObterData(XElement elemento, String namespaceArquivo)
      {
         if (this.Configuracao.VersaoNFe == "3.10" || this.Configuracao.VersaoNFe == "4.00")
         {
            return (elemento.Name != namespaceArquivo) ? elemento.Element(namespaceArquivo).Element("{http://www.portalfiscal.inf.br/nfe}infNFe").Element("{http://www.portalfiscal.inf.br/nfe}ide").Element("{http://www.portalfiscal.inf.br/nfe}dhEmi").Value : elemento.Element("{http://www.portalfiscal.inf.br/nfe}infNFe").Element("{http://www.portalfiscal.inf.br/nfe}ide").Element("{http://www.portalfiscal.inf.br/nfe}dhEmi").Value;
         }
         else
         {
            return (elemento.Name != namespaceArquivo) ? elemento.Element(namespaceArquivo).Element("{http://www.portalfiscal.inf.br/nfe}infNFe").Element("{http://www.portalfiscal.inf.br/nfe}ide").Element("{http://www.portalfiscal.inf.br/nfe}dEmi").Value : elemento.Element("{http://www.portalfiscal.inf.br/nfe}infNFe").Element("{http://www.portalfiscal.inf.br/nfe}ide").Element("{http://www.portalfiscal.inf.br/nfe}dEmi").Value;
         }


      }


      /// <summary>
      /// Scans only the top level of the monitoring folder for *.xml. A missing folder throws
      /// DirectoryNotFoundException out to timerDanfes_Tick. Per-file IO errors are logged in
      /// PDF-only export mode and otherwise dropped, so a locked file is simply retried on the next
      /// tick. XML errors are logged in that mode and otherwise rethrown, which stops the scan of
      /// the remaining files.
      /// </summary>
      private void ListarDanfesPendentesParaImpressao()
      {
         if (!Directory.Exists(Configuracao.PastaMonitoramento))
            throw new DirectoryNotFoundException("Diretório informado não existe.");

         DirectoryInfo dir = new DirectoryInfo(Configuracao.PastaMonitoramento);
         FileInfo[] fileList = dir.GetFiles("*.xml");

         foreach (FileInfo file in fileList)
         {
            try
            {
               LeArquivoXml(file.FullName, file.Name);
            }
            catch (IOException ex)
            {
               if (Configuracao.HabilitarExportacao && Configuracao.GerarPdfSemImpressao)
               {
                  GravarLog(ex.Message);
               }
            }
            catch (XmlException ex)
            {
               if (Configuracao.HabilitarExportacao && Configuracao.GerarPdfSemImpressao)
               {
                  GravarLog(ex.Message);
               }
               else
               {
                  throw new XmlException(ex.Message, ex);
               }
            }
         }

         gridDanfes.Update();

         // Manual mode only shows the count. The balloon appears when the count differs from the
         // last notified one: with 3 rows and quantDanfes 0 it shows and stores 3, and a following
         // tick that still has 3 rows stays quiet.
         if (!Configuracao.OpcaoImpressao)
         {
            if (gridDanfes.Rows.Count > 0)
            {
               labelTotalDanfes.Text = String.Format("{0} Danfe(s) pendente para impressão", gridDanfes.Rows.Count);

               if (!(quantDanfes == gridDanfes.Rows.Count))
               {
                  quantDanfes = gridDanfes.Rows.Count;
                  notifyIcon1.BalloonTipText = labelTotalDanfes.Text;
                  notifyIcon1.ShowBalloonTip(100);
               }
            }
            else
               labelTotalDanfes.Text = "Nenhum Danfe pendente para impressão";
         }
         else
         {
            // Automatic mode sends every checked row, and new rows start checked, so each scan
            // that finds files prints them all.
            labelTotalDanfes.Text = String.Format("Opção de impressão automática ativada.");
            if (gridDanfes.Rows.Count > 0)
            {
               // Disabled so the user cannot change selections while the rows are printed.
               gridDanfes.Enabled = false;
               Impressao();
            }
         }
      }

      /// <summary>
      /// Every logged message also goes out by email when the email settings validate.
      /// </summary>
      private void GravarLog(String mensagem)
      {
         GravadorLog.GravarLog(mensagem);
         EnviarEmailErro(mensagem);
      }

      /// <summary>
      /// Copies each edited setting back into the shared Configuracao, then saves it before
      /// decrypting the email settings. The saved file therefore keeps whatever state the dialog
      /// produced, while the in-memory copy is decrypted for sending. VersaoNFe is not copied
      /// because it is per-file state.
      /// </summary>
      private void menuItemConfiguracoes_Click(object sender, EventArgs e)
      {
         using (FrmConfiguracao form = new FrmConfiguracao(Configuracao))
         {
            if (form.ShowDialog() == DialogResult.OK)
            {
               Configuracao.PastaMonitoramento = form.PastaMonitoramento;
               Configuracao.TempoPesquisa = form.TempoPesquisa;
               Configuracao.OpcaoImpressao = form.OpcaoImpressao;
               Configuracao.LogoTipoDanfe = form.LogotipoDanfe;
               Configuracao.OpcaoOrdenacao = form.OpcaoOrdenar;
               Configuracao.LayoutDanfe = form.ArquivoDanfe;
               Configuracao.OpcaoAgruparItens = form.OpcaoAgruparItens;
               Configuracao.OpcaoExibirCondicaoPagto = form.OpcaoExibirCondPagto;
               Configuracao.RegistroPorPagina = form.RegistroPorPagina;
               Configuracao.RegistroSegPagina = form.RegistroSegPagina;
               Configuracao.MensagemObsNota = form.MensagemObsCorpoNota;
               Configuracao.TipoOperacoes = form.TipoOperacoes;
               Configuracao.HabilitarExportacao = form.HabilitaExportacaoPdf;
               Configuracao.CaminhoExportacao = form.CaminhoPdf;
               Configuracao.PermitirMaisUmaInstancia = form.PermitirMaisUmaInstancia;
               Configuracao.NaoExibirCodEntidade = form.NaoExibirCodigoEntidade;
               Configuracao.OpcaoQuebraLinhaObs = form.OpcaoQuebraLinhaObservacao;
               Configuracao.TotaisPrimeiraPagina = form.TotaisNaPrimeiraPagina;
               Configuracao.NomeArquivoPDF = form.NomeArquivoPDF;
               Configuracao.ImprimirDiretamente = form.ImprimirDiretamenteNaImpressora;
               Configuracao.ImpressoraPadrao = form.ImpressoraPadrao;
               Configuracao.NumeroDeCopias = form.NumeroDeCopias;
               Configuracao.GerarPdfSemImpressao = form.GerarPdfSemImpressao;
               Configuracao.NaoPermitirImpressaoXmlNaoAutorizado = form.NaoPermitirImpressaoXmlNaoAutorizado;
               Configuracao.PrecoComDuasCasasDecimais = form.Preco2CasasDecimais;
               Configuracao.ConfigEmail = form.ConfigEmail;
               Configuracao.QtdCharDescricaoProdutos = form.QtdCharDescricaoProdutos;
               Configuracao.ImprimirTotalizacaoAliqCST = form.ImprimirTotalizacaoAliqCST;
               Configuracao.DetalharEmbalagens = form.NaoUnificarEmbalagens;
               Configuracao.ImprimirQtd4Casas = form.ImprimirQtd4Casas;
               Configuracao.ImprimirPedidoESequencia = form.ImprimirPedidoESequencia;


               SalvarConfiguracoesSerializado();
               if (Configuracao.ConfigEmail != null && Configuracao.ConfigEmail.Criptografado)
                  Configuracao.ConfigEmail.Descriptografar();
               // The print button and grid are usable only in manual mode.
               btnImprimir.Enabled = !Configuracao.OpcaoImpressao;
               gridDanfes.Enabled = !Configuracao.OpcaoImpressao;
               // Applies the new interval and folder; a non-positive interval or empty folder
               // leaves the timer as it is.
               IniciarMonitoramento();
            }
         }
      }

      /// <summary>
      /// Overwrites the configuration file at the path from ObterNomeArquivoConfiguracao with the
      /// current Configuracao.
      /// </summary>
      private void SalvarConfiguracoesSerializado()
      {
         String caminho = ObterNomeArquivoConfiguracao();

         using (XmlWriter xmlWriter = XmlWriter.Create(caminho))
         {
            if (xmlWriter != null)
            {
               XmlSerializer xmlSerializer = new XmlSerializer(typeof(Configuracoes));

               xmlSerializer.Serialize(xmlWriter, Configuracao);
               xmlWriter.Flush();
               xmlWriter.Close();
            }
         }
      }

      /// <summary>
      /// Creates a file holding default settings when none exists, then deserializes it. Any
      /// failure, including a hand-edited file that no longer deserializes, becomes a message box
      /// and a null return; CarregarConfiguracoes then falls back to defaults in memory without
      /// writing them.
      /// </summary>
      public static Configuracoes ObterConfiguracaoSerializada()
      {
         XmlReader xmlReader = null;
         XmlWriter xmlWriter = null;
         try
         {
            String caminho = ObterNomeArquivoConfiguracao();

            XmlSerializer xmlSerializer = new XmlSerializer(typeof(Configuracoes));

            if (!File.Exists(caminho))
            {
               using (xmlWriter = XmlWriter.Create(caminho))
               {
                  Configuracoes newconfig = new Configuracoes();
                  xmlSerializer.Serialize(xmlWriter, newconfig);
                  xmlWriter.Close();
               }
            }

            using (xmlReader = XmlReader.Create(caminho))
            {
               try
               {
                  Configuracoes config = (Configuracoes)xmlSerializer.Deserialize(xmlReader);
                  xmlReader.Close();
                  return config;
               }
               catch (Exception)
               {
                  throw new Exception("Falha ao carregar o arquivo de configuração. Devido a alterações incorretas no arquivo.");
               }               
            }

         }
         catch (Exception ex)
         {
            MessageBox.Show(String.Format("Ocorreram problemas ao obter as configuracões. Mensagem: {0}", ex.Message), "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);

            if (xmlWriter != null) xmlWriter.Close();
            if (xmlReader != null) xmlReader.Close();
            return null;
         }
      }

      /// <summary>
      /// Plain concatenation with no separator, so the file lands in the base directory only
      /// because that directory string ends with a separator.
      /// </summary>
      public static String ObterNomeArquivoConfiguracao()
      {
         String baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
         String fileNameXmlConfig = String.Format("{0}{1}", baseDirectory, arquivoConfiguracao);
         return fileNameXmlConfig;
      }

      /// <summary>
      /// After loading, VersaoNFe is forced to "2.00" until the first file is validated, the
      /// nullable DetalharEmbalagens defaults to true, and encrypted email settings are decrypted
      /// in memory only.
      /// </summary>
      private void CarregarConfiguracoes()
      {
         Configuracao = ObterConfiguracaoSerializada();
         if (Configuracao != null)
         {
            btnImprimir.Enabled = !Configuracao.OpcaoImpressao;

            this.Configuracao.VersaoNFe = "2.00";

            if(!Configuracao.DetalharEmbalagens.HasValue)
               Configuracao.DetalharEmbalagens = true;

            if (Configuracao.ConfigEmail != null)
            {
               if (Configuracao.ConfigEmail.Criptografado)
                  Configuracao.ConfigEmail.Descriptografar();
            }
         }
         else
         {
            Configuracao = new Configuracoes();
            if (!Configuracao.DetalharEmbalagens.HasValue)
               Configuracao.DetalharEmbalagens = true;
         }
      }

      /// <summary>
      /// Requires at least one checked row. The finally block restarts polling even when printing
      /// fails; Impressao's own finally also starts the timer.
      /// </summary>
      private void btnImprimir_Click(object sender, EventArgs e)
      {
         if (!Validar())
            return;

         try
         {
            Impressao();
         }
         catch (Exception ex)
         {
            String mensagem = String.Format("Ocorreram problemas na impressão do(s) Danfe(s). Mensagem: {0}{1}", Environment.NewLine, ex.Message);
            MessageBox.Show(mensagem, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
         }
         finally
         {
            if (timerDanfes.Interval > 0)
               timerDanfes.Start();
         }
      }

      /// <summary>
      /// Stops the timer first because ImprimirDanfe may open a modal preview whose message loop
      /// would otherwise let ticks rescan and alter the grid mid-print. It collects the checked
      /// rows, clears the grid, prints and then deletes the printed XMLs plus any matching
      /// cancellation files.
      /// </summary>
      private void Impressao()
      {
         try
         {
            timerDanfes.Stop();

            List<String> arqs = new List<String>();
            // Cancellation files are found by cutting the name at "-nfe": KEY-nfe.xml gives KEY,
            // then <folder>\Cancelado\KEY-can.xml.
            String[] delimiter = { "-nfe" };
            List<String> nomesXml = new List<String>();
            foreach (DataGridViewRow row in gridDanfes.Rows)
            {
               Boolean imprimir = Convert.ToBoolean(row.Cells["Imprimir"].Value);
               if (imprimir)
               {
                  String nomeArq = row.Cells["Diretorio"].Value + @"\" + row.Cells["nomeArquivo"].Value;
                  String nomeArquivo = Path.GetFileNameWithoutExtension(nomeArq);
                  String[] tNome = nomeArquivo.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
                  String nomeArqCan = row.Cells["Diretorio"].Value + @"\Cancelado\" + tNome[0] + "-can.xml";
                  // nomesXml holds the files to print; arqs also holds existing cancellation files
                  // so they are deleted with their invoices.
                  nomesXml.Add(nomeArq);
                  arqs.Add(nomeArq);
                  if (!String.IsNullOrEmpty(nomeArqCan))
                  {
                     if (File.Exists(nomeArqCan))
                        arqs.Add(nomeArqCan);
                  }
               }
            }

            // The grid is emptied before printing; files stay on disk until deletion below, so if
            // printing fails they reappear on the next scan.
            gridDanfes.Rows.Clear();

            // Only a false result skips deletion; an exception skips it too by leaving through the
            // catch.
            if (!ImprimirDanfe(nomesXml))
               return;

            // Delete failures are logged in PDF-only export mode and otherwise ignored; an
            // undeleted file is listed again on the next tick.
            foreach (String nome in arqs)
            {
               try
               {
                  File.Delete(nome);
               }
               catch (IOException ex)
               {
                  if (Configuracao.HabilitarExportacao && Configuracao.GerarPdfSemImpressao)
                  {
                     GravarLog(ex.Message);
                  }
               }
               catch (Exception ex)
               {
                  if (Configuracao.HabilitarExportacao && Configuracao.GerarPdfSemImpressao)
                  {
                     GravarLog(ex.Message);
                  }
               }

            }

            this.Refresh();
         }
         catch (Exception ex)
         {
            throw new Exception(String.Format("Erro ao processar xml para impressão. {0}", ex.Message));
         }
         finally
         {
            // Waits one second before restarting, which blocks the UI thread for that time; the
            // timer restarts whether printing succeeded or not.
            if (timerDanfes.Interval > 0)
               System.Threading.Thread.Sleep(1000);
            timerDanfes.Start();
         }
      }

      /// <summary>
      /// Builds FrmRelatorio with the shared settings and passes it the file paths. When
      /// ProcessarDanfe succeeds, the preview opens unless direct printing or PDF-only export is
      /// set. An IxviniaDanfeException is shown as a warning and still returns true, so the caller
      /// deletes the files. Other errors return false after logging in PDF-only mode, or are
      /// rethrown as ApplicationException.
      /// </summary>
      private Boolean ImprimirDanfe(List<String> item)
      {
         try
         {
            FrmRelatorio form = new FrmRelatorio(ObterPreferencias());

            if (form.ProcessarDanfe(item))
            {
               if (this.Configuracao.ImprimirDiretamente || (Configuracao.HabilitarExportacao && Configuracao.GerarPdfSemImpressao))
               {
               }
               else
               {
                  form.ShowDialog();
               }
            }

            LimparMemoria();
         }
         catch (IxviniaDanfeException ex)
         {
            MessageBox.Show(ex.Message + Environment.NewLine, "Informação", MessageBoxButtons.OK, MessageBoxIcon.Warning);
         }
         catch (Exception ex)
         {
            String mensagem = String.Format("{0}{1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message + ex.StackTrace : ex.StackTrace);
            if (Configuracao.HabilitarExportacao && Configuracao.GerarPdfSemImpressao)
            {
               GravarLog(mensagem);
               return false;
            }
            else
            {
               throw new ApplicationException(mensagem);
            }
         }

         return true;
      }

      private Configuracoes ObterPreferencias()
      {

         return Configuracao;
      }

      /// <summary>
      /// Collects, runs pending finalizers and collects again so objects freed by finalizers are
      /// reclaimed too. On NT platforms it then passes -1 for both sizes to
      /// SetProcessWorkingSetSize, which asks Windows to trim the process working set.
      /// </summary>
      private static void LimparMemoria()
      {
         GC.Collect();
         GC.WaitForPendingFinalizers();
         GC.Collect();

         if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);
      }

      [System.Runtime.InteropServices.DllImport("kernel32.dll")]
      private static extern int SetProcessWorkingSetSize(IntPtr process, Int32 minimumWorkingSetSize, Int32 maximumWorkingSetSize);

      /// <summary>
      /// Returns true when at least one row has its Imprimir cell checked and warns otherwise; the
      /// list only serves as a counter.
      /// </summary>
      private Boolean Validar()
      {
         List<Boolean> selecteds = new List<Boolean>();
         foreach (DataGridViewRow row in gridDanfes.Rows)
         {
            Boolean sel = Convert.ToBoolean(row.Cells["Imprimir"].Value);
            if (sel)
               selecteds.Add(true);
         }

         if (!(selecteds.Count > 0))
         {
            MessageBox.Show("Nenhum Danfe foi selecionado para impressão", "Validação", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
         }

         return true;
      }

      /// <summary>
      /// Minimizing hides the window, leaving only the tray icon; the icon's double-click or
      /// balloon click brings it back.
      /// </summary>
      private void FrmMonitor_Resize(object sender, EventArgs e)
      {
         if (WindowState == FormWindowState.Minimized)
            Hide();
      }

      /// <summary>
      /// Show comes first because a hidden window must be visible before restoring its state and
      /// raising it.
      /// </summary>
      private void AbrirJanelaMonitoramento()
      {
         this.Show();
         this.WindowState = FormWindowState.Normal;
         this.BringToFront();
      }

      private void notifyIcon1_DoubleClick(object sender, EventArgs e)
      {
         AbrirJanelaMonitoramento();
      }

      private void notifyIcon1_BalloonTipClicked(object sender, EventArgs e)
      {
         AbrirJanelaMonitoramento();
      }

      /// <summary>
      /// A single click refreshes the label and shows the count balloon without touching
      /// quantDanfes.
      /// </summary>
      private void notifyIcon1_Click(object sender, EventArgs e)
      {
         if (gridDanfes.Rows.Count > 0)
         {
            labelTotalDanfes.Text = gridDanfes.Rows.Count + " Danfe(s) pendente para impressão";
            notifyIcon1.BalloonTipText = labelTotalDanfes.Text;
            notifyIcon1.ShowBalloonTip(0);
         }
         else
            labelTotalDanfes.Text = "Nenhum Danfe pendente para impressão";
      }

      private void notifyIcon1_BalloonTipShown(object sender, EventArgs e)
      {

      }

      private void FrmMonitor_Load(object sender, EventArgs e)
      {
      }

      private void FrmMonitor_Shown(object sender, EventArgs e)
      {
      }

      /// <summary>
      /// Sends only when email settings exist and validate. A send failure is written to the log
      /// file directly, not through GravarLog, so it never triggers another email.
      /// </summary>
      private void EnviarEmailErro(String mensagem)
      {
         if (Configuracao.ConfigEmail != null && Configuracao.ConfigEmail.Validar())
         {
            try
            {
               EnvioEmail.EnviarEmail(Configuracao.ConfigEmail, mensagem);
            }
            catch (Exception ex)
            {
               String exceptionMsg = String.Format("{0}", ex.Message);
               this.GravadorLog.GravarLog(exceptionMsg);
            }
         }
      }


      #endregion

      /// <summary>
      /// Label text saved before a download or update and restored when it ends.
      /// </summary>
      private String salvaTexto;
      /// <summary>
      /// Base progress text; progress events add dots to it until it reaches variarAndamento and
      /// then reset, so the label cycles through up to three dots.
      /// </summary>
      private String checarDownload;
      private String variarAndamento;
      /// <summary>
      /// The updater path is built from the current directory at construction time.
      /// </summary>
      private String ixviniaUpdate = String.Format(@"{0}\IXVINIAUpdate\{1}", Environment.CurrentDirectory, "IXVINIAUpdate.exe");

      /// <summary>
      /// isUpdate is false when the updater executable is missing; any exception from the launch is
      /// shown, and the label is restored afterwards.
      /// </summary>
      private void bxaIXVINIADanfe_Click(object sender, EventArgs e)
      {
         Boolean aplicationUpdateFinded = true;
         Boolean isUpdate = true;

         salvaTexto = this.lbVersao.Text;

         try
         {
            if (!File.Exists(ixviniaUpdate))
            {
               isUpdate = false;
            }

            if (aplicationUpdateFinded)
               AtualizarAplicacao(isUpdate);
         }
         catch (Exception ex)
         {
            MessageBox.Show(ex.Message, "ERRO", MessageBoxButtons.OK, MessageBoxIcon.Error);
         }

         this.lbVersao.Text = salvaTexto;
         this.lbVersao.Refresh();
      }

      private void bxaCR32_Click(object sender, EventArgs e)
      {
         salvaTexto = this.lbVersao.Text;
         try
         {
            BaixarCrystalReports(32);
         }
         catch (Exception ex)
         {
            MessageBox.Show(ex.Message, "ERRO", MessageBoxButtons.OK, MessageBoxIcon.Error);
         }
         this.lbVersao.Text = salvaTexto;
         this.lbVersao.Refresh();
      }

      private void bxaCR64_Click(object sender, EventArgs e)
      {
         salvaTexto = this.lbVersao.Text;
         try
         {
            BaixarCrystalReports(64);
         }
         catch (Exception ex)
         {
            MessageBox.Show(ex.Message, "ERRO", MessageBoxButtons.OK, MessageBoxIcon.Error);
         }
         this.lbVersao.Text = salvaTexto;
         this.lbVersao.Refresh();
      }

      /// <summary>
      /// Fetches a text listing over HTTP and splits it into lines. Splitting on each newline
      /// character with empty entries removed turns CRLF endings into clean lines. Any failure is
      /// rewrapped as ApplicationException.
      /// </summary>
      private List<String> ListarArquivos(String pastaOrigem)
      {
         List<String> lstFiles = new List<String>();

         try
         {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://downloads.example/" + pastaOrigem);

            request.KeepAlive = true;
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
               Stream streamResponse = response.GetResponseStream();
               using (StreamReader streamRead = new StreamReader(streamResponse))
               {
                  lstFiles = streamRead.ReadToEnd().Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
               }
            }

            return lstFiles;
         }
         catch (Exception ex)
         {
            throw new ApplicationException(String.Format("Erro ao listar arquivos: {0}", ex.Message));
         }
      }

      /// <summary>
      /// Picks an update file name from listing lines containing an href and the update marker,
      /// both checked case-insensitively. Names are classified by their underscore parts. With both
      /// version and date, the higher version wins and an equal version wins only with a later
      /// date: v12 then v12 with a later date selects the second. Version-only names compare
      /// versions and date-only names compare dates. Returns an empty string when nothing
      /// qualifies.
      /// </summary>
      private String BuscarAtualizacao(List<String> lista)
      {
         try
         {
            Int32 versaoMax = 0;
            int versao;
            DateTime data;
            DateTime dataMax = DateTime.MinValue;
            String nomeLimpo = String.Empty;
            String _versao, _data;
            String arq = String.Empty;

            foreach (String item in lista)
            {
               if (!item.ToUpper().Contains("HREF"))
               {
                  continue;
               }

               if (!item.ToUpper().Contains("RSYSUPDATE"))
               {
                  continue;
               }

               nomeLimpo = ObterNomeArquivo(item);

               TipoDeArquivo tipoArquivo = ObterTipoArquivo(nomeLimpo);

               if (tipoArquivo == TipoDeArquivo.Invalido)
               {
                  continue;
               }

               _versao = String.Empty;
               _data = String.Empty;

               if (tipoArquivo == TipoDeArquivo.Completo || tipoArquivo == TipoDeArquivo.Versao)
                  versao = ObterVersaoArquivo(nomeLimpo, tipoArquivo, out _versao);
               else
                  versao = 0;

               if (tipoArquivo == TipoDeArquivo.Completo || tipoArquivo == TipoDeArquivo.Data)
                  data = ObterDataArquivo(nomeLimpo, tipoArquivo, out _data);
               else
                  data = DateTime.MaxValue;

               //Trecho de código faz com que o arquivo seja escolhido para atualização somente se a versão e/ou data forem superior
               //ao atual. Assim, se pesquisar por data, por exemplo, e quiser atualizar com uma versão mais antiga,
               //vai trazer o mesmo arquivo.
               if (tipoArquivo == TipoDeArquivo.Completo)
               {
                  if (versao > versaoMax)
                  {
                     versaoMax = versao;
                     arq = nomeLimpo;
                  }
                  else if (data > dataMax)
                  {
                     if (versao == versaoMax)
                     {
                        versaoMax = versao;
                        dataMax = data;
                        arq = nomeLimpo;
                     }
                  }
               }

               if (tipoArquivo == TipoDeArquivo.Versao)
               {
                  if (versao > versaoMax)
                  {
                     versaoMax = versao;
                     arq = nomeLimpo;
                  }
               }

               if (tipoArquivo == TipoDeArquivo.Data)
               {
                  if (data > dataMax)
                  {
                     dataMax = data;
                     arq = nomeLimpo;
                  }
               }
            }

            return arq;
         }
         catch (Exception ex)
         {
            throw ex;
         }
      }

      /// <summary>
      /// Skips the six characters of href=" and takes the text up to the next quote: &lt;a
      /// href="A_V1.5.zip"&gt; gives A_V1.5.zip.
      /// </summary>
      private String ObterNomeArquivo(String item)
      {
         Int32 indexInicio = item.IndexOf(@"href=""") + 6;
         Int32 indexFinal = item.Substring(indexInicio, (item.Length - 1 - indexInicio)).IndexOf(@"""");
         return item.Substring(indexInicio, indexFinal);
      }

      /// <summary>
      /// Three underscore parts mean version and date; two parts mean version when the second part
      /// starts with V or v, and date otherwise. Any other count is invalid.
      /// </summary>
      private TipoDeArquivo ObterTipoArquivo(String nomeLimpo)
      {
         String[] tArquivo = SepararNomeArquivo(nomeLimpo);

         if (tArquivo.Length == 3)
            return TipoDeArquivo.Completo;
         else if (tArquivo.Length == 2)
         {
            String tst = tArquivo[1].Substring(0, 1).ToUpper();
            if (tst == "V")
               return TipoDeArquivo.Versao;
            else
               return TipoDeArquivo.Data;
         }
         else
            return TipoDeArquivo.Invalido;
      }

      /// <summary>
      /// Takes the text after the first V in the second part, up to ".zip" for version-only names
      /// or to the end otherwise, and removes the dots: "V1.5.zip" gives "1.5" and the number 15.
      /// Text that is not numeric returns 0; _versao keeps the dotted form.
      /// </summary>
      private Int32 ObterVersaoArquivo(String nomeLimpo, TipoDeArquivo tipoArquivo, out String _versao)
      {
         String[] tArquivo = SepararNomeArquivo(nomeLimpo);
         String versao = String.Empty;

         String str = tArquivo[1].ToUpper();
         Int32 iV = str.IndexOf('V') + 1;
         if (tipoArquivo == TipoDeArquivo.Versao)
         {
            Int32 iP = tArquivo[1].IndexOf(".zip");
            _versao = tArquivo[1].Substring(iV, (iP - iV));
            versao = tArquivo[1].Substring(iV, (iP - iV)).Replace(".", "");
         }
         else
         {
            Int32 size = (tArquivo[1].Length - iV);
            String s = tArquivo[1].Substring(iV, size);
            _versao = s;
            versao = s.Replace(".", "");
         }

         Int32 v = 0;
         Boolean isNumeric = Int32.TryParse(versao, out v);

         return v;
      }

      /// <summary>
      /// Parses the first ten characters of the date part, the third part for full names and the
      /// second otherwise. Unparseable text yields DateTime.MaxValue, which then outranks every
      /// real date in BuscarAtualizacao.
      /// </summary>
      private DateTime ObterDataArquivo(String nomeLimpo, TipoDeArquivo tipoArquivo, out String _data)
      {
         String[] tArquivo = SepararNomeArquivo(nomeLimpo);
         String data = string.Empty;
         if (tipoArquivo == TipoDeArquivo.Completo)
            data = tArquivo[2].Substring(0, 10);
         else
            data = tArquivo[1].Substring(0, 10);

         DateTime dt;
         if (!DateTime.TryParse(data, out dt))
            dt = DateTime.MaxValue;

         _data = dt.ToShortDateString();

         return dt;
      }

      private String[] SepararNomeArquivo(String nomeLimpo)
      {
         return nomeLimpo.Split('_');
      }

      private void cliente_DownloadFileCompleted(Object sender, System.ComponentModel.AsyncCompletedEventArgs e)
      {
         this.lbVersao.Text = this.salvaTexto;
      }

      private void cliente_DownloadProgressChanged(Object sender, System.Net.DownloadProgressChangedEventArgs e)
      {
         // Cycles the label between the base text and up to three trailing dots on each progress
         // event.
         if (this.lbVersao.Text.Equals(this.variarAndamento))
            this.lbVersao.Text = this.checarDownload;
         else
            this.lbVersao.Text += ".";
         this.lbVersao.Refresh();
      }

      /// <summary>
      /// Launches the updater with an XML argument describing this application. VersaoBase drops
      /// the last dotted component of the version: "1.2.3" becomes "1.2".
      /// </summary>
      private void AtualizarAplicacao(Boolean atualizar_update)
      {
         ParametrosXml parametrosXml = new ParametrosXml();
         parametrosXml.Aplicacao = nomeAplicacao;
         parametrosXml.Instalacao = Environment.CurrentDirectory;
         parametrosXml.Versao = Geral.versaoIxviniaDanfe;
         parametrosXml.Data = Geral.dataVersaoIxviniaDanfe;
         parametrosXml.Download = Path.GetTempPath();
         parametrosXml.Origem = "MelleVik.Danfe";
         parametrosXml.Update = false;
         parametrosXml.VersaoBase = Geral.versaoIxviniaDanfe.Substring(0, Geral.versaoIxviniaDanfe.LastIndexOf('.'));

         Process.Start(ixviniaUpdate, parametrosXml.GerarXml());
      }

      /// <summary>
      /// 32 and 64 select the matching package name; any other value leaves the name empty. The
      /// file is downloaded synchronously into the Baixados folder and then passed to
      /// DescompactarCrystal. Errors are shown here and not rethrown.
      /// </summary>
      private void BaixarCrystalReports(Int32 versaoCR)
      {
         WebClient cliente = new WebClient();

         String arqDestino = string.Empty;
         switch (versaoCR)
         {
            case 32:
               arqDestino = "CR32bits.zip";
               break;
            case 64:
               arqDestino = "CR64bits.zip";
               break;
         }

         try
         {
            this.lbVersao.Text = "Aguarde... Acessando FTP...";
            this.lbVersao.Refresh();

            String origem = String.Format("http://downloads.example/IxviniaDanfe/Crystal/{0}", arqDestino);
            String destino = String.Format("{0}/{1}", pastaDownload, arqDestino);
            Uri uri = new Uri(origem);

            this.lbVersao.Text = String.Format("Baixando {0}. Aguarde...", arqDestino);
            // Stores the progress base text and its three-dot form for
            // cliente_DownloadProgressChanged.
            this.checarDownload = this.lbVersao.Text;
            this.variarAndamento = this.checarDownload + "...";
            this.lbVersao.Refresh();

            cliente.DownloadProgressChanged += new DownloadProgressChangedEventHandler(cliente_DownloadProgressChanged);
            cliente.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(cliente_DownloadFileCompleted);
            cliente.DownloadFile(origem, destino);

            DescompactarCrystal(destino);
         }
         catch (Exception ex)
         {
            MessageBox.Show(String.Format("Erro ao baixar {0}: {1}", arqDestino, ex.Message));
         }

      }

      private void DescompactarCrystal(String arquivoDestino)
      {

      }
   }
}
