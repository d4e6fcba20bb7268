/*
 * Lets a user edit the program's settings and saves them to an XML file. The constructor that
 * takes a Configuracoes copies most values into the controls at once, but holds six check-box
 * flags and the sort index in private fields that only FrmConfiguracao_Shown applies, so those
 * properties return designer defaults until the form is shown. The email settings are shared by
 * reference with Configuracoes.ConfigEmail: they are decrypted for display, may be replaced by a
 * successful test send, and are replaced or encrypted again on OK. OK checks the inputs in a fixed
 * order, serializes the Configuracoes instance to the path from
 * FrmMonitor.ObterNomeArquivoConfiguracao, and only then sets DialogResult, after which the caller
 * can read the public properties.
 */
using MelleVik.Danfe.Utils;
using MelleVik.Modelo.Entidades;
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace MelleVik.Danfe
{
    /// <summary>
    /// Settings dialog. Values are loaded from a Configuracoes instance, edited in the controls,
    /// and read back through the public properties. On OK the whole instance is written to the
    /// configuration file as XML.
    /// </summary>
    public class FrmConfiguracao : Form
    {
        /// <summary>
        /// Set only by the constructor that takes a Configuracoes. The same instance receives
        /// ConfigEmail and is serialized on OK. With the parameterless constructor it stays null.
        /// </summary>
        private Configuracoes Configuracao { get; set; }
        /// <summary>
        /// Entry kept at index 0 of the printer list. ImpressoraPadrao returns this text when no
        /// printer is chosen, so callers must treat it as "no printer".
        /// </summary>
        private const string ImpressoraIndefinida = "SELECIONE A IMPRESSORA...";

        #region Public Fields

        /// <summary>
        /// Holds the email settings that OK saves. It starts as the Configuracoes object's own
        /// Email. A successful test send replaces it, and OK replaces it again when a sender
        /// address is typed.
        /// </summary>
        public Email ConfigEmail { get; set; }

        /// <summary>
        /// The public properties read the controls directly, so they reflect whatever is on screen
        /// at the time of the call.
        /// </summary>
        public bool GerarPdfSemImpressao => ckGerarPdfSemImpressao.Checked;

        /// <summary>
        /// Like the other read-only flags, this has no setter. The constructor writes the check box
        /// directly.
        /// </summary>
        public bool NaoPermitirImpressaoXmlNaoAutorizado => ckNaoImprimirXmlNaoAutorizado.Checked;

        public string CaminhoPdf
        {
            get { return txtCaminhoPdf.Text; }
            set { txtCaminhoPdf.Text = value; }
        }

        /// <summary>
        /// The text box is disabled in the designer, so only the folder dialog or this setter can
        /// fill it. OK rejects an empty path or a folder that does not exist.
        /// </summary>
        public string PastaMonitoramento
        {
            get { return txtPastaMonitoramento.Text; }
            set { txtPastaMonitoramento.Text = value; }
        }

        /// <summary>
        /// Path to an .rpt layout picked in btnArquivoDanfe_Click. Empty means no custom layout,
        /// and OK clears it when item grouping is checked.
        /// </summary>
        public string ArquivoDanfe
        {
            get { return txtCaminhoRelatorio.Text; }
            set { txtCaminhoRelatorio.Text = value; }
        }

        public int TempoPesquisa
        {
            // The value is in seconds, per the label beside the control. OK refuses 0.
            get { return Convert.ToInt32(txtTempoPesquisa.Value); }
            // NumericUpDown keeps its default range of 0 to 100 here and throws when Value is set
            // outside that range. Values above 100 are therefore dropped and the control keeps its
            // current value.
            set { if (value <= 100) txtTempoPesquisa.Value = Convert.ToDecimal(value); }
        }

        public int RegistroPorPagina
        {
            get { return Convert.ToInt32(txtRegistroPorPagina.Value); }
            // The designer caps this control at 38. Any value outside 0 to 38 throws when it is
            // assigned.
            set { txtRegistroPorPagina.Value = Convert.ToDecimal(value); }
        }

        /// <summary>
        /// Optional image path. OK checks that the file exists only when the text is non-empty.
        /// </summary>
        public string LogotipoDanfe
        {
            get { return txtLogotipoDanfe.Text; }
            set { txtLogotipoDanfe.Text = value; }
        }

        public string MensagemObsCorpoNota
        {
            get { return txtMensagemObsNota.Text; }
            set { txtMensagemObsNota.Text = value; }
        }

        /// <summary>
        /// Free text that the label describes as comma-separated operation types. It is passed
        /// through as typed, without splitting.
        /// </summary>
        public string TipoOperacoes
        {
            get { return txtTipoOperacoesObsNota.Text; }
            set { txtTipoOperacoesObsNota.Text = value; }
        }

        /// <summary>
        /// The box holds the stored value only after FrmConfiguracao_Shown. Read before that, it
        /// returns the designer's unchecked state. The same holds for HabilitaExportacaoPdf,
        /// PermitirMaisUmaInstancia, OpcaoAgruparItens, OpcaoExibirCondPagto and
        /// OpcaoQuebraLinhaObservacao.
        /// </summary>
        public bool OpcaoImpressao => cbOpcaoImpressao.Checked;

        public bool HabilitaExportacaoPdf => cbHabilitaExportacaoPdf.Checked;

        public bool PermitirMaisUmaInstancia => ckPermitirMaisInstancia.Checked;

        public bool NaoExibirCodigoEntidade
        {
            get { return ckNaoExibeCodEntidade.Checked; }
            set { ckNaoExibeCodEntidade.Checked = value; }
        }

        public string OpcaoOrdenar
        {
            // Example: with "NCM" selected this returns "2". With no selection it returns "-1".
            get { return cbOpcaoOrdenar.SelectedIndex.ToString(); }
            // Only stores the text. FrmConfiguracao_Shown parses it and applies it to the combo,
            // so the getter returns the combo's index until the form is shown.
            set { opcaoOrdenar = value; }
        }

        public bool OpcaoAgruparItens => cbAgruparItens.Checked;

        public bool OpcaoExibirCondPagto => cbCondicaoPgto.Checked;

        public bool OpcaoQuebraLinhaObservacao =>  ckQuebraLinhaObs.Checked;

        public bool TotaisNaPrimeiraPagina
        {
            get { return ckTotaisPrimeiraPagina.Checked; }
            set { ckTotaisPrimeiraPagina.Checked = value; }
        }

        public int NomeArquivoPDF
        {
            // Returns -1 while nothing is selected, which is the designer's starting state.
            get { return cbxNrArquivoPDF.SelectedIndex; }
            // Index into "Do Protocolo", "Da Nota", "Da Chave de Acesso" (0 to 2). Other values,
            // except -1, throw.
            set { cbxNrArquivoPDF.SelectedIndex = value; }
        }

        public bool ImprimirDiretamenteNaImpressora
        {
            get { return chkImpressaoDireta.Checked; }
            set { chkImpressaoDireta.Checked = value; }
        }

        public string ImpressoraPadrao
        {
            get { return cbImpressoraPadrao.Text; }
            // The combo is a DropDownList whose entries are upper-cased in CarregarImpressoras.
            // The printer list must be loaded before this is set.
            set { cbImpressoraPadrao.Text = value; }
        }

        public int NumeroDeCopias
        {
            // A stored 0 reads back as 1 after the setter below has run. Otherwise the getter
            // returns the value as set.
            get { return Convert.ToInt32(txtNrCopias.Value); }
            set
            {
                // A stored 0 would show as zero copies, so it becomes 1, matching the designer's
                // initial value.
                if (Convert.ToDecimal(value) == 0)
                    txtNrCopias.Value = 1;
                else
                    txtNrCopias.Value = Convert.ToDecimal(value);
            }
        }

        public bool Preco2CasasDecimais
        {
            get { return chk2CasasDecimais.Checked; }
            set { chk2CasasDecimais.Checked = value; }
        }

        public int QtdCharDescricaoProdutos
        {
            get { return Convert.ToInt32(txtQuebraDescricao.Value); }
            // 0 means the description is not wrapped, as the label beside the control says. The
            // default range is 0 to 100.
            set { txtQuebraDescricao.Value = Convert.ToDecimal(value); }
        }

        public bool ImprimirTotalizacaoAliqCST
        {
            get { return ckTotalizarAliqCST.Checked; }
            set { ckTotalizarAliqCST.Checked = value; }
        }

        public bool NaoUnificarEmbalagens
        {
            // Reads ckDetalharEmb, which is captioned "Detalhar Embalagens", so checked means
            // packaging is detailed and this property is true.
            get { return ckDetalharEmb.Checked; }
            set { ckDetalharEmb.Checked = value; }
        }

        public bool ImprimirQtd4Casas
        {
            get { return ckImprimirQtd4Casas.Checked; }
            set { ckImprimirQtd4Casas.Checked = value; }
        }

        public int RegistroSegPagina
        {
            // Unlike RegistroPorPagina, this control keeps the default range of 0 to 100, so the
            // setter throws for any value outside it.
            get { return Convert.ToInt32(txtRegistrosSegPag.Value); }
            set { txtRegistrosSegPag.Value = Convert.ToDecimal(value); }
        }

        public bool ImprimirPedidoESequencia
        {
            get { return chkPedidoSeq.Checked; }
            set { chkPedidoSeq.Checked = value; }
        }

        #endregion Public Fields

        #region Private Fields

        /// <summary>
        /// These values are held here by the constructor and copied into their check boxes only in
        /// FrmConfiguracao_Shown.
        /// </summary>
        private bool opcaoImpressaoSelecionada;
        private bool opcaoAgrupar;
        private bool opcaoCondicaoPagto;
        private bool habilitaExportacaoPdf;
        private bool permitirMaisUmaInstancia;
        private bool opcaoQuebraLinhaObs;
        private bool imprimirPedidoESequencia;
        private string opcaoOrdenar;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Leaves the printer list empty and Configuracao unset. Only the sort combo gets an
        /// initial selection.
        /// </summary>
        public FrmConfiguracao()
        {
            InitializeComponent();
            cbOpcaoOrdenar.SelectedIndex = 0;
        }

        /// <summary>
        /// Copies each stored value into its control, either directly or through the matching
        /// property setter, so the setters' range rules apply here. For example, a stored
        /// RegistroPorPagina of 40 throws and a TempoPesquisa of 150 is dropped. _configuracao must
        /// not be null, because it is read on the first assignment below.
        /// </summary>
        public FrmConfiguracao(Configuracoes _configuracao)
        {
            InitializeComponent();
            // Must run before ImpressoraPadrao is assigned below, because the selection is made
            // from the loaded entries.
            CarregarImpressoras();

            // Index 0 is the blank sort entry. FrmConfiguracao_Shown may replace it with the
            // stored index.
            cbOpcaoOrdenar.SelectedIndex = 0;
            Configuracao = _configuracao;
            TempoPesquisa = Configuracao.TempoPesquisa;
            PastaMonitoramento = Configuracao.PastaMonitoramento;
            opcaoImpressaoSelecionada = Configuracao.OpcaoImpressao;
            LogotipoDanfe = Configuracao.LogoTipoDanfe;
            // Goes through the setter, so only the text is kept for now. The combo keeps showing
            // index 0 until Shown.
            OpcaoOrdenar = Configuracao.OpcaoOrdenacao;
            ArquivoDanfe = Configuracao.LayoutDanfe;
            opcaoAgrupar = Configuracao.OpcaoAgruparItens;
            opcaoCondicaoPagto = Configuracao.OpcaoExibirCondicaoPagto;
            RegistroPorPagina = Configuracao.RegistroPorPagina;
            RegistroSegPagina = Configuracao.RegistroSegPagina;
            MensagemObsCorpoNota = Configuracao.MensagemObsNota;
            TipoOperacoes = Configuracao.TipoOperacoes;
            habilitaExportacaoPdf = Configuracao.HabilitarExportacao;
            CaminhoPdf = Configuracao.CaminhoExportacao;
            permitirMaisUmaInstancia = Configuracao.PermitirMaisUmaInstancia;
            NaoExibirCodigoEntidade = Configuracao.NaoExibirCodEntidade;
            opcaoQuebraLinhaObs = Configuracao.OpcaoQuebraLinhaObs;
            TotaisNaPrimeiraPagina = Configuracao.TotaisPrimeiraPagina;
            // A stored -1 leaves the combo with no selection.
            NomeArquivoPDF = Configuracao.NomeArquivoPDF;
            ImprimirDiretamenteNaImpressora = Configuracao.ImprimirDiretamente;
            ImpressoraPadrao = Configuracao.ImpressoraPadrao;
            // No printer saved, so the placeholder is selected.
            if (ImpressoraPadrao == string.Empty)
                ImpressoraPadrao = ImpressoraIndefinida;
            NumeroDeCopias = Configuracao.NumeroDeCopias;
            // CheckedChanged does not fire when the stored value equals the current state. These
            // two lines apply the same enabling the handler would apply.
            cbImpressoraPadrao.Enabled = chkImpressaoDireta.Checked;
            txtNrCopias.Enabled = chkImpressaoDireta.Checked;
            ckGerarPdfSemImpressao.Checked = Configuracao.GerarPdfSemImpressao;
            ckNaoImprimirXmlNaoAutorizado.Checked = Configuracao.NaoPermitirImpressaoXmlNaoAutorizado;
            chk2CasasDecimais.Checked = Configuracao.PrecoComDuasCasasDecimais;
            QtdCharDescricaoProdutos = Configuracao.QtdCharDescricaoProdutos;
            ckTotalizarAliqCST.Checked = Configuracao.ImprimirTotalizacaoAliqCST;
            // A missing value (null) leaves the box unchecked.
            ckDetalharEmb.Checked = (Configuracao.DetalharEmbalagens.HasValue ? Configuracao.DetalharEmbalagens.Value : false);
            ckImprimirQtd4Casas.Checked = Configuracao.ImprimirQtd4Casas;
            chkPedidoSeq.Checked = Configuracao.ImprimirPedidoESequencia;

            // From here on, ConfigEmail and Configuracao.ConfigEmail refer to the same Email
            // object. A change made through one is seen through the other until the test button or
            // OK replaces ConfigEmail.
            ConfigEmail = Configuracao.ConfigEmail;
            if (ConfigEmail != null)
            {
                // Decrypts in place on the same Email object referenced by
                // Configuracao.ConfigEmail, so the fields below show plain text.
                if (ConfigEmail.Criptografado)
                    ConfigEmail.Descriptografar();

                txtEmail.Text = ConfigEmail.EmailRemetente;
                txtServidorSmtp.Text = ConfigEmail.ServidorSmtp;
                txtUsuario.Text = ConfigEmail.Usuario;
                txtSenha.Text = ConfigEmail.Senha;
                // A stored port of 0 shows as "0".
                txtPorta.Text = ConfigEmail.Porta.ToString();
                // The check box is captioned "Não usar SSL", so checked means NaoUsarSsl is true.
                ckUsarSsl.Checked = ConfigEmail.NaoUsarSsl;
            }
        }

        #endregion Public Constructors

        #region Private Methods

        /// <summary>
        /// Cancelling the folder dialog leaves the current text unchanged.
        /// </summary>
        private void btnPastaMonitoramento_Click(object sender, EventArgs e)
        {
            if (fbdPastaMonitoramento.ShowDialog() == DialogResult.OK)
            {
                txtPastaMonitoramento.Text = fbdPastaMonitoramento.SelectedPath;
            }
        }

        private void btnCancelar_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes a form shown with ShowDialog. Nothing is saved and the
            // controls are not reset.
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Validates in a fixed order. The first failure shows a warning, moves focus, and leaves
        /// DialogResult unset, so the dialog stays open.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            // Example: a folder that was saved earlier but has since been deleted passes this test
            // and fails the next one with "não encontrada".
            if (string.IsNullOrEmpty(txtPastaMonitoramento.Text))
            {
                MessageBox.Show("Pasta de Monitoramento não informada", "Validação", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtPastaMonitoramento.Focus();
            }
            else if (!Directory.Exists(txtPastaMonitoramento.Text))
            {
                MessageBox.Show("Pasta de Monitoramento não encontrada", "Validação", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtPastaMonitoramento.Focus();
            }
            else if (txtTempoPesquisa.Value == 0)
            {
                // The control's minimum is 0, so 0 is the only interval rejected here.
                MessageBox.Show("Tempo de Pesquisa não informado", "Validação", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtTempoPesquisa.Focus();
            }
            else if (!string.IsNullOrEmpty(txtLogotipoDanfe.Text) && !File.Exists(txtLogotipoDanfe.Text))
            {
                MessageBox.Show("Arquivo de Imagem não encontrado", "Validação", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtLogotipoDanfe.Focus();
            }
            else
            {

                // A custom layout cannot be combined with grouping by observation. The path is
                // cleared and nothing is saved, so the user has to press OK again.
                if (OpcaoAgruparItens)
                {
                    if (!string.IsNullOrEmpty(txtCaminhoRelatorio.Text))
                    {
                        MessageBox.Show("Não é permitido utilizar a configuração de layout personalizado, quando a opção de agrupar itens por observação estiver selecionada.", "Validação", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        txtCaminhoRelatorio.Text = string.Empty;
                        return;
                    }
                }

                // This test comes after the grouping rule, so while grouping is checked a
                // non-empty path never reaches it.
                if (!string.IsNullOrEmpty(txtCaminhoRelatorio.Text) && !File.Exists(txtCaminhoRelatorio.Text))
                {
                    MessageBox.Show("Layout do danfe não encontrado", "Validação", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    txtCaminhoRelatorio.Focus();
                }
                else if (ConfigEmail != null && !ConfigEmail.Validar())
                {
                    // Reached when the ConfigEmail already held fails Validar, not the text boxes
                    // on screen. That object is either the one loaded and decrypted in the
                    // constructor or one set by a successful test. The message is a heading line
                    // followed by one line per MensagemValidacao entry.
                    string mensagem = string.Format("Validação das configurações do email{0}", Environment.NewLine);
                    foreach (var item in ConfigEmail.MensagemValidacao)
                    {
                        mensagem += string.Format("{0}{1}", item, Environment.NewLine);
                    }
                    MessageBox.Show(mensagem, "Validação", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    // Switches to the Email tab so the fields behind the failure are visible.
                    // DialogResult stays unset.
                    tabConfig.SelectTab(tabEmail);
                }
                else
                {
                    // An empty sender address keeps the settings in ConfigEmail, encrypted before
                    // saving. Otherwise a new Email is built from the fields and replaces it.
                    if (!string.IsNullOrEmpty(txtEmail.Text))
                    {
                        var email = new Email();
                        email.EmailRemetente = txtEmail.Text;
                        email.ServidorSmtp = txtServidorSmtp.Text;
                        email.Usuario = txtUsuario.Text;
                        email.Senha = txtSenha.Text;
                        int porta = 0;
                        // An empty or unparsable port leaves porta at 0. Validar decides whether
                        // that is accepted.
                        int.TryParse(txtPorta.Text, out porta);
                        // Example: "587" gives 587, while "" or a pasted "58a" gives 0.
                        email.Porta = porta;
                        email.NaoUsarSsl = ckUsarSsl.Checked;

                        // This validates the newly built object, so this check applies to what is
                        // on screen.
                        if (!email.Validar())
                        {
                            string mensagem = string.Format("Validação das configurações do email{0}", Environment.NewLine);
                            foreach (var item in email.MensagemValidacao)
                            {
                                mensagem += string.Format("{0}{1}", item, Environment.NewLine);
                            }
                            MessageBox.Show(mensagem, "Validação", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            tabConfig.SelectTab(tabEmail);
                            // Returns before ConfigEmail, Configuracao or the file is changed.
                            return;
                        }

                        // Encrypted only after validation passes, so Validar sees plain values.
                        email.Criptografar();
                        ConfigEmail = email;
                    }
                    else if (ConfigEmail != null && !ConfigEmail.Criptografado)
                    {
                        // Encrypts the shared object in place, so Configuracao.ConfigEmail changes
                        // too when it is the same object.
                        ConfigEmail.Criptografar();
                    }

                    // At this point ConfigEmail is null, has just been encrypted, or is already
                    // flagged Criptografado, and it is serialized in that state.
                    Configuracao.ConfigEmail = ConfigEmail;

                    // Serializes Configuracao as it stands, replacing the existing file at that
                    // path.
                    var nomeArquivo = FrmMonitor.ObterNomeArquivoConfiguracao();
                    // If creating or writing the file throws, the exception leaves this handler
                    // before DialogResult is set. ConfigEmail has already been encrypted by then.
                    using (var fileWriter = XmlWriter.Create(nomeArquivo))
                    {
                        if (fileWriter != null)
                        {
                            // XmlSerializer writes the public serializable members of
                            // Configuracoes, so a new setting reaches the file only if it is
                            // exposed that way.
                            var dataToSerialize = new XmlSerializer(typeof(Configuracoes));
                            dataToSerialize.Serialize(fileWriter, Configuracao);
                            fileWriter.Flush();
                            fileWriter.Close();
                        }
                    }

                    // Set last, so OK closes the dialog only after the file has been written. The
                    // caller then reads the public properties.
                    DialogResult = DialogResult.OK;
                }
            }
        }

        /// <summary>
        /// Applies the values held by the constructor. Checking cbHabilitaExportacaoPdf here fires
        /// its handler, which enables the PDF group that the designer starts disabled.
        /// </summary>
        private void FrmConfiguracao_Shown(object sender, EventArgs e)
        {
            // Assigning Checked raises CheckedChanged when the state changes. Of the boxes set
            // here, only cbHabilitaExportacaoPdf has a handler.
            cbOpcaoImpressao.Checked = opcaoImpressaoSelecionada;
            cbAgruparItens.Checked = opcaoAgrupar;
            cbCondicaoPgto.Checked = opcaoCondicaoPagto;
            cbHabilitaExportacaoPdf.Checked = habilitaExportacaoPdf;
            ckPermitirMaisInstancia.Checked = permitirMaisUmaInstancia;
            ckQuebraLinhaObs.Checked = opcaoQuebraLinhaObs;
            // Reads the box's own state through the property and writes it back, so this line
            // leaves the box as the constructor set it.
            ckTotaisPrimeiraPagina.Checked = TotaisNaPrimeiraPagina;

            // The stored text is the combo index as a string. For example, "2" selects "NCM". An
            // index not below the item count (4) is ignored, and index 0 is the blank entry.
            if (!string.IsNullOrEmpty(opcaoOrdenar))
            {
                // A non-numeric stored text makes Convert.ToInt32 throw FormatException here. A
                // negative index such as -1 passes the count test, and -1 clears the selection.
                // Anything below -1 throws when assigned to SelectedIndex.
                var idx = Convert.ToInt32(opcaoOrdenar);
                if (cbOpcaoOrdenar.Items.Count > idx)
                    cbOpcaoOrdenar.SelectedIndex = idx;
            }

            // Replaces the designer text "Versão:" each time the form is shown.
            lblVersao.Text = "Versão: " + Geral.versaoIxviniaDanfe + " - " + Geral.dataVersaoIxviniaDanfe;
        }

        /// <summary>
        /// A file picker that only fills the text box. Whether the file exists is checked on OK.
        /// </summary>
        private void btnLogotipoDanfe_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.OpenFileDialog fbd = new OpenFileDialog();
            fbd.Title = "Selecionar Imagem";
            // The second filter entry allows any file, so for non-image files only the existence
            // check on OK applies.
            fbd.Filter = "Arquivos Imagem|*.png;*.jpg;*.jpeg;*.gif;*.tif|Todos (*.*)|*.*";
            if (fbd.ShowDialog() == DialogResult.OK)
            {
                txtLogotipoDanfe.Text = fbd.FileName;
            }
        }

        private void btnArquivoDanfe_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.OpenFileDialog fbd = new OpenFileDialog();
            fbd.Title = "Selecionar Relatório Danfe";
            // Only .rpt files are offered. On OK the path is checked for existence and against
            // item grouping.
            fbd.Filter = "Arquivos rpt|*.rpt";
            if (fbd.ShowDialog() == DialogResult.OK)
            {
                txtCaminhoRelatorio.Text = fbd.FileName;
            }
        }

        /// <summary>
        /// Wired to cbHabilitaExportacaoPdf. It enables or disables the whole PDF export group.
        /// </summary>
        private void cbHabilitaEnvioEmail_CheckedChanged(object sender, EventArgs e)
        {
            gbxConfigPDF.Enabled = cbHabilitaExportacaoPdf.Checked;
        }

        /// <summary>
        /// Reuses the monitoring folder dialog, so its last SelectedPath carries over between the
        /// two buttons.
        /// </summary>
        private void btnBuscaCaminhoPdf_Click(object sender, EventArgs e)
        {
            // The monitoring folder box is disabled in the designer, so this dialog is the only
            // way to fill it.
            if (fbdPastaMonitoramento.ShowDialog() == DialogResult.OK)
            {
                // On OK this folder is not checked for existence. Only the monitoring folder is.
                txtCaminhoPdf.Text = fbdPastaMonitoramento.SelectedPath;
            }
        }

        /// <summary>
        /// Index 0 is the placeholder and the installed printers follow, upper-cased. The
        /// placeholder is selected until a saved printer replaces it.
        /// </summary>
        private void CarregarImpressoras()
        {
            // Inserted first so that the placeholder sits at index 0 before the printer names are
            // appended.
            cbImpressoraPadrao.Items.Insert(0, ImpressoraIndefinida);

            // InstalledPrinters lists the printer names installed on this machine. When it is
            // empty, only the placeholder remains.
            foreach (string strPrinter in PrinterSettings.InstalledPrinters)
            {
                // Names are stored upper-cased, so the getter returns them in that form. For
                // example, a printer named "Office Laser" comes back as "OFFICE LASER".
                cbImpressoraPadrao.Items.Add(strPrinter.ToUpper());
            }

            // Items is not cleared first. The constructor that takes a Configuracoes is this
            // method's only caller here.
            cbImpressoraPadrao.SelectedIndex = 0;
        }

        /// <summary>
        /// Wired to Load in InitializeComponent. All loading happens in the constructor and in
        /// FrmConfiguracao_Shown.
        /// </summary>
        private void FrmConfiguracao_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Printer and copy count matter only for direct printing, so they are editable only while
        /// it is checked.
        /// </summary>
        private void chkImpressaoDireta_CheckedChanged(object sender, EventArgs e)
        {
            cbImpressoraPadrao.Enabled = chkImpressaoDireta.Checked;
            txtNrCopias.Enabled = chkImpressaoDireta.Checked;
        }

        /// <summary>
        /// Sends a test message with the current fields. ConfigEmail is replaced, unencrypted, only
        /// when the send succeeds. Conversion or send errors end in the catch and are shown as a
        /// message.
        /// </summary>
        private void btnTestarEmail_Click(object sender, EventArgs e)
        {
            try
            {
                // Example: a port text of "58a", which can get in through paste, makes
                // Convert.ToInt32 throw FormatException, and "99999999999" throws
                // OverflowException. Both end in the catch as an error box.
                Email email = new Email()
                {
                    ServidorSmtp = txtServidorSmtp.Text,
                    EmailRemetente = txtEmail.Text,
                    Usuario = txtUsuario.Text,
                    Senha = txtSenha.Text,
                    NaoUsarSsl = ckUsarSsl.Checked,
                    Porta = !string.IsNullOrEmpty(txtPorta.Text) ? Convert.ToInt32(txtPorta.Text) : 0
                };

                if (!email.Validar())
                {
                    // Unlike btnOK_Click, this list has no heading line.
                    string mensagem = string.Empty;
                    foreach (var item in email.MensagemValidacao)
                    {
                        mensagem += string.Format("{0}{1}", item, Environment.NewLine);
                    }
                    MessageBox.Show(mensagem, "Validação", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // When TestarEnvioEmail returns false, no message is shown here and ConfigEmail is
                // left unchanged.
                if (EnvioEmail.TestarEnvioEmail(email))
                {
                    // Stored unencrypted. On OK it is encrypted if the sender field is empty.
                    // Otherwise OK builds a new encrypted Email from the fields.
                    ConfigEmail = email;
                    MessageBox.Show("Email enviado com sucesso.", "Informação", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"{ex.Message}", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Blocks typed non-digits. Control characters pass so that Backspace and clipboard
        /// shortcuts keep working.
        /// </summary>
        private void txtPorta_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!Char.IsNumber(e.KeyChar) && !Char.IsControl(e.KeyChar))
                e.Handled = true;
        }

        #endregion Private Methods

        #region Designer stuff

        /// <summary>
        /// InitializeComponent never assigns this, so it stays null and Dispose only reaches
        /// base.Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.FolderBrowserDialog fbdPastaMonitoramento;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancelar;
        private System.Windows.Forms.TabControl tabConfig;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.GroupBox gbxConfigGerais;
        /// <summary>
        /// Maximum 38 is set in InitializeComponent, and the minimum stays at 0.
        /// </summary>
        private System.Windows.Forms.NumericUpDown txtRegistroPorPagina;
        private System.Windows.Forms.Label lblItensPagina;
        private System.Windows.Forms.CheckBox cbCondicaoPgto;
        private System.Windows.Forms.CheckBox cbAgruparItens;
        private System.Windows.Forms.Label lblCaminhoArquivo;
        private System.Windows.Forms.Button btnArquivoDanfe;
        private System.Windows.Forms.TextBox txtCaminhoRelatorio;
        /// <summary>
        /// Holds "", "Descrição", "NCM" and "Cod.Produto" at indexes 0 to 3. The selected index is
        /// what OpcaoOrdenar exposes as text.
        /// </summary>
        private System.Windows.Forms.ComboBox cbOpcaoOrdenar;
        private System.Windows.Forms.Label lblOpcaoOrdenar;
        private System.Windows.Forms.Button btnLogotipoDanfe;
        private System.Windows.Forms.TextBox txtLogotipoDanfe;
        private System.Windows.Forms.Label lblLogotipo;
        private System.Windows.Forms.CheckBox cbOpcaoImpressao;
        /// <summary>
        /// Keeps the default range of 0 to 100, which the TempoPesquisa setter relies on.
        /// </summary>
        private System.Windows.Forms.NumericUpDown txtTempoPesquisa;
        private System.Windows.Forms.Label lblPesquisa;
        private System.Windows.Forms.Button btnPastaMonitoramento;
        private System.Windows.Forms.TextBox txtPastaMonitoramento;
        private System.Windows.Forms.Label lblPastaMonitoramento;
        private System.Windows.Forms.GroupBox gbxObsCorpoNota;
        private System.Windows.Forms.Label lblTiposOperacao;
        private System.Windows.Forms.TextBox txtTipoOperacoesObsNota;
        private System.Windows.Forms.TextBox txtMensagemObsNota;
        private System.Windows.Forms.Label lblMensagem;
        private System.Windows.Forms.TabPage tabPage2;
        /// <summary>
        /// Starts disabled and is enabled only through cbHabilitaExportacaoPdf's CheckedChanged
        /// handler.
        /// </summary>
        private System.Windows.Forms.GroupBox gbxConfigPDF;
        private System.Windows.Forms.Label lblPastaSalvar;
        private System.Windows.Forms.CheckBox cbHabilitaExportacaoPdf;
        private System.Windows.Forms.TextBox txtCaminhoPdf;
        private System.Windows.Forms.Button btnBuscaCaminhoPdf;
        private System.Windows.Forms.CheckBox ckPermitirMaisInstancia;
        private System.Windows.Forms.CheckBox ckNaoExibeCodEntidade;
        private System.Windows.Forms.CheckBox ckQuebraLinhaObs;
        private System.Windows.Forms.CheckBox ckTotaisPrimeiraPagina;
        private System.Windows.Forms.Label lblFormarNome;
        /// <summary>
        /// A DropDownList with three fixed entries, so NomeArquivoPDF is always -1, 0, 1 or 2.
        /// </summary>
        private System.Windows.Forms.ComboBox cbxNrArquivoPDF;
        private System.Windows.Forms.CheckBox chkImpressaoDireta;
        /// <summary>
        /// A DropDownList filled at run time by CarregarImpressoras. Its designer item list is
        /// empty.
        /// </summary>
        private System.Windows.Forms.ComboBox cbImpressoraPadrao;
        /// <summary>
        /// Starts at 1 with the default range of 0 to 100, and it is enabled only while
        /// chkImpressaoDireta is checked.
        /// </summary>
        private System.Windows.Forms.NumericUpDown txtNrCopias;
        private System.Windows.Forms.Label lbNrCopias;
        private System.Windows.Forms.CheckBox ckGerarPdfSemImpressao;
        private System.Windows.Forms.Label lblImpressora;
        private System.Windows.Forms.TabPage tabEmail;
        private System.Windows.Forms.GroupBox gbxConfigEmail;
        private System.Windows.Forms.TextBox txtSenha;
        private System.Windows.Forms.Label lblSenhaEmail;
        private System.Windows.Forms.TextBox txtServidorSmtp;
        private System.Windows.Forms.Label lblSmtp;
        private System.Windows.Forms.TextBox txtUsuario;
        private System.Windows.Forms.Label lblUsuarioEmail;
        /// <summary>
        /// Captioned "Não usar SSL", so Checked maps to NaoUsarSsl and not to using SSL.
        /// </summary>
        private System.Windows.Forms.CheckBox ckUsarSsl;
        /// <summary>
        /// A plain TextBox filtered by KeyPress. Pasted text can still hold non-digits, which
        /// TryParse turns into 0 on OK and Convert.ToInt32 turns into an error in the test.
        /// </summary>
        private System.Windows.Forms.TextBox txtPorta;
        private System.Windows.Forms.Label lblPorta;
        private System.Windows.Forms.Button btnTestarEmail;
        private System.Windows.Forms.TextBox txtEmail;
        private System.Windows.Forms.Label lblEmail;
        private System.Windows.Forms.CheckBox ckNaoImprimirXmlNaoAutorizado;
        private System.Windows.Forms.CheckBox chk2CasasDecimais;
        private System.Windows.Forms.Label lblZero;
        private System.Windows.Forms.NumericUpDown txtQuebraDescricao;
        private System.Windows.Forms.Label lblQuebraDescricao;
        private System.Windows.Forms.CheckBox ckTotalizarAliqCST;
        private System.Windows.Forms.CheckBox ckDetalharEmb;
        private System.Windows.Forms.CheckBox ckImprimirQtd4Casas;
        /// <summary>
        /// Keeps the default range of 0 to 100, unlike txtRegistroPorPagina's cap of 38.
        /// </summary>
        private System.Windows.Forms.NumericUpDown txtRegistrosSegPag;
        private System.Windows.Forms.Label lblItensSegPag;
        /// <summary>
        /// Its text is rebuilt from Geral's values in FrmConfiguracao_Shown.
        /// </summary>
        private System.Windows.Forms.Label lblVersao;
        private System.Windows.Forms.CheckBox chkPedidoSeq;

        /// <summary>
        /// base.Dispose disposes the child controls. components would hold only non-control
        /// components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the three tabs Geral, Exportação and Email, and wires seven button Click
        /// handlers, the two CheckedChanged handlers, txtPorta's KeyPress, Load and Shown. Both
        /// constructors call it first, because every property and handler reads these controls.
        /// Other code relies on several states set here: the disabled monitoring folder box, the
        /// disabled PDF group, the copy count starting at 1, and the fixed items of both combos.
        /// </summary>
        private void InitializeComponent()
        {
            this.txtCaminhoPdf = new System.Windows.Forms.TextBox();
            this.fbdPastaMonitoramento = new System.Windows.Forms.FolderBrowserDialog();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancelar = new System.Windows.Forms.Button();
            this.tabConfig = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.gbxConfigGerais = new System.Windows.Forms.GroupBox();
            this.chkPedidoSeq = new System.Windows.Forms.CheckBox();
            this.txtRegistrosSegPag = new System.Windows.Forms.NumericUpDown();
            this.lblItensSegPag = new System.Windows.Forms.Label();
            this.ckImprimirQtd4Casas = new System.Windows.Forms.CheckBox();
            this.ckDetalharEmb = new System.Windows.Forms.CheckBox();
            this.ckTotalizarAliqCST = new System.Windows.Forms.CheckBox();
            this.lblZero = new System.Windows.Forms.Label();
            this.txtQuebraDescricao = new System.Windows.Forms.NumericUpDown();
            this.lblQuebraDescricao = new System.Windows.Forms.Label();
            this.chk2CasasDecimais = new System.Windows.Forms.CheckBox();
            this.ckNaoImprimirXmlNaoAutorizado = new System.Windows.Forms.CheckBox();
            this.lblImpressora = new System.Windows.Forms.Label();
            this.txtNrCopias = new System.Windows.Forms.NumericUpDown();
            this.lbNrCopias = new System.Windows.Forms.Label();
            this.cbImpressoraPadrao = new System.Windows.Forms.ComboBox();
            this.chkImpressaoDireta = new System.Windows.Forms.CheckBox();
            this.ckTotaisPrimeiraPagina = new System.Windows.Forms.CheckBox();
            this.ckQuebraLinhaObs = new System.Windows.Forms.CheckBox();
            this.ckNaoExibeCodEntidade = new System.Windows.Forms.CheckBox();
            this.ckPermitirMaisInstancia = new System.Windows.Forms.CheckBox();
            this.txtRegistroPorPagina = new System.Windows.Forms.NumericUpDown();
            this.lblItensPagina = new System.Windows.Forms.Label();
            this.cbCondicaoPgto = new System.Windows.Forms.CheckBox();
            this.cbAgruparItens = new System.Windows.Forms.CheckBox();
            this.lblCaminhoArquivo = new System.Windows.Forms.Label();
            this.btnArquivoDanfe = new System.Windows.Forms.Button();
            this.txtCaminhoRelatorio = new System.Windows.Forms.TextBox();
            this.cbOpcaoOrdenar = new System.Windows.Forms.ComboBox();
            this.lblOpcaoOrdenar = new System.Windows.Forms.Label();
            this.btnLogotipoDanfe = new System.Windows.Forms.Button();
            this.txtLogotipoDanfe = new System.Windows.Forms.TextBox();
            this.lblLogotipo = new System.Windows.Forms.Label();
            this.cbOpcaoImpressao = new System.Windows.Forms.CheckBox();
            this.txtTempoPesquisa = new System.Windows.Forms.NumericUpDown();
            this.lblPesquisa = new System.Windows.Forms.Label();
            this.btnPastaMonitoramento = new System.Windows.Forms.Button();
            this.txtPastaMonitoramento = new System.Windows.Forms.TextBox();
            this.lblPastaMonitoramento = new System.Windows.Forms.Label();
            this.gbxObsCorpoNota = new System.Windows.Forms.GroupBox();
            this.lblTiposOperacao = new System.Windows.Forms.Label();
            this.txtTipoOperacoesObsNota = new System.Windows.Forms.TextBox();
            this.txtMensagemObsNota = new System.Windows.Forms.TextBox();
            this.lblMensagem = new System.Windows.Forms.Label();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.cbHabilitaExportacaoPdf = new System.Windows.Forms.CheckBox();
            this.gbxConfigPDF = new System.Windows.Forms.GroupBox();
            this.ckGerarPdfSemImpressao = new System.Windows.Forms.CheckBox();
            this.cbxNrArquivoPDF = new System.Windows.Forms.ComboBox();
            this.lblFormarNome = new System.Windows.Forms.Label();
            this.btnBuscaCaminhoPdf = new System.Windows.Forms.Button();
            this.lblPastaSalvar = new System.Windows.Forms.Label();
            this.tabEmail = new System.Windows.Forms.TabPage();
            this.gbxConfigEmail = new System.Windows.Forms.GroupBox();
            this.txtEmail = new System.Windows.Forms.TextBox();
            this.lblEmail = new System.Windows.Forms.Label();
            this.btnTestarEmail = new System.Windows.Forms.Button();
            this.ckUsarSsl = new System.Windows.Forms.CheckBox();
            this.txtPorta = new System.Windows.Forms.TextBox();
            this.lblPorta = new System.Windows.Forms.Label();
            this.txtUsuario = new System.Windows.Forms.TextBox();
            this.lblUsuarioEmail = new System.Windows.Forms.Label();
            this.txtSenha = new System.Windows.Forms.TextBox();
            this.lblSenhaEmail = new System.Windows.Forms.Label();
            this.txtServidorSmtp = new System.Windows.Forms.TextBox();
            this.lblSmtp = new System.Windows.Forms.Label();
            this.lblVersao = new System.Windows.Forms.Label();
            this.tabConfig.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.gbxConfigGerais.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtRegistrosSegPag)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtQuebraDescricao)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtNrCopias)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtRegistroPorPagina)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtTempoPesquisa)).BeginInit();
            this.gbxObsCorpoNota.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.gbxConfigPDF.SuspendLayout();
            this.tabEmail.SuspendLayout();
            this.gbxConfigEmail.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtCaminhoPdf
            // 
            this.txtCaminhoPdf.Location = new System.Drawing.Point(10, 37);
            this.txtCaminhoPdf.Name = "txtCaminhoPdf";
            this.txtCaminhoPdf.Size = new System.Drawing.Size(704, 20);
            this.txtCaminhoPdf.TabIndex = 1;
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Location = new System.Drawing.Point(650, 560);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "&OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancelar
            // 
            this.btnCancelar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancelar.Location = new System.Drawing.Point(731, 560);
            this.btnCancelar.Name = "btnCancelar";
            this.btnCancelar.Size = new System.Drawing.Size(75, 23);
            this.btnCancelar.TabIndex = 2;
            this.btnCancelar.Text = "&Cancelar";
            this.btnCancelar.UseVisualStyleBackColor = true;
            this.btnCancelar.Click += new System.EventHandler(this.btnCancelar_Click);
            // 
            // tabConfig
            // 
            this.tabConfig.Controls.Add(this.tabPage1);
            this.tabConfig.Controls.Add(this.tabPage2);
            this.tabConfig.Controls.Add(this.tabEmail);
            this.tabConfig.Dock = System.Windows.Forms.DockStyle.Top;
            this.tabConfig.Location = new System.Drawing.Point(0, 0);
            this.tabConfig.Name = "tabConfig";
            this.tabConfig.SelectedIndex = 0;
            this.tabConfig.Size = new System.Drawing.Size(817, 554);
            this.tabConfig.TabIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.gbxConfigGerais);
            this.tabPage1.Controls.Add(this.gbxObsCorpoNota);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(809, 528);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Geral";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // gbxConfigGerais
            // 
            this.gbxConfigGerais.Controls.Add(this.chkPedidoSeq);
            this.gbxConfigGerais.Controls.Add(this.txtRegistrosSegPag);
            this.gbxConfigGerais.Controls.Add(this.lblItensSegPag);
            this.gbxConfigGerais.Controls.Add(this.ckImprimirQtd4Casas);
            this.gbxConfigGerais.Controls.Add(this.ckDetalharEmb);
            this.gbxConfigGerais.Controls.Add(this.ckTotalizarAliqCST);
            this.gbxConfigGerais.Controls.Add(this.lblZero);
            this.gbxConfigGerais.Controls.Add(this.txtQuebraDescricao);
            this.gbxConfigGerais.Controls.Add(this.lblQuebraDescricao);
            this.gbxConfigGerais.Controls.Add(this.chk2CasasDecimais);
            this.gbxConfigGerais.Controls.Add(this.ckNaoImprimirXmlNaoAutorizado);
            this.gbxConfigGerais.Controls.Add(this.lblImpressora);
            this.gbxConfigGerais.Controls.Add(this.txtNrCopias);
            this.gbxConfigGerais.Controls.Add(this.lbNrCopias);
            this.gbxConfigGerais.Controls.Add(this.cbImpressoraPadrao);
            this.gbxConfigGerais.Controls.Add(this.chkImpressaoDireta);
            this.gbxConfigGerais.Controls.Add(this.ckTotaisPrimeiraPagina);
            this.gbxConfigGerais.Controls.Add(this.ckQuebraLinhaObs);
            this.gbxConfigGerais.Controls.Add(this.ckNaoExibeCodEntidade);
            this.gbxConfigGerais.Controls.Add(this.ckPermitirMaisInstancia);
            this.gbxConfigGerais.Controls.Add(this.txtRegistroPorPagina);
            this.gbxConfigGerais.Controls.Add(this.lblItensPagina);
            this.gbxConfigGerais.Controls.Add(this.cbCondicaoPgto);
            this.gbxConfigGerais.Controls.Add(this.cbAgruparItens);
            this.gbxConfigGerais.Controls.Add(this.lblCaminhoArquivo);
            this.gbxConfigGerais.Controls.Add(this.btnArquivoDanfe);
            this.gbxConfigGerais.Controls.Add(this.txtCaminhoRelatorio);
            this.gbxConfigGerais.Controls.Add(this.cbOpcaoOrdenar);
            this.gbxConfigGerais.Controls.Add(this.lblOpcaoOrdenar);
            this.gbxConfigGerais.Controls.Add(this.btnLogotipoDanfe);
            this.gbxConfigGerais.Controls.Add(this.txtLogotipoDanfe);
            this.gbxConfigGerais.Controls.Add(this.lblLogotipo);
            this.gbxConfigGerais.Controls.Add(this.cbOpcaoImpressao);
            this.gbxConfigGerais.Controls.Add(this.txtTempoPesquisa);
            this.gbxConfigGerais.Controls.Add(this.lblPesquisa);
            this.gbxConfigGerais.Controls.Add(this.btnPastaMonitoramento);
            this.gbxConfigGerais.Controls.Add(this.txtPastaMonitoramento);
            this.gbxConfigGerais.Controls.Add(this.lblPastaMonitoramento);
            this.gbxConfigGerais.Location = new System.Drawing.Point(15, 15);
            this.gbxConfigGerais.Name = "gbxConfigGerais";
            this.gbxConfigGerais.Size = new System.Drawing.Size(787, 347);
            this.gbxConfigGerais.TabIndex = 0;
            this.gbxConfigGerais.TabStop = false;
            this.gbxConfigGerais.Text = "Configurações Gerais";
            // 
            // chkPedidoSeq
            // 
            this.chkPedidoSeq.AutoSize = true;
            this.chkPedidoSeq.Location = new System.Drawing.Point(15, 321);
            this.chkPedidoSeq.Name = "chkPedidoSeq";
            this.chkPedidoSeq.Size = new System.Drawing.Size(248, 17);
            this.chkPedidoSeq.TabIndex = 26;
            this.chkPedidoSeq.Text = "Imprimir Pedido do Cliente e Sequência do Item";
            this.chkPedidoSeq.UseVisualStyleBackColor = true;
            // 
            // txtRegistrosSegPag
            // 
            this.txtRegistrosSegPag.Location = new System.Drawing.Point(246, 223);
            this.txtRegistrosSegPag.Name = "txtRegistrosSegPag";
            this.txtRegistrosSegPag.Size = new System.Drawing.Size(161, 20);
            this.txtRegistrosSegPag.TabIndex = 12;
            this.txtRegistrosSegPag.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // lblItensSegPag
            // 
            this.lblItensSegPag.AutoSize = true;
            this.lblItensSegPag.Location = new System.Drawing.Point(245, 207);
            this.lblItensSegPag.Name = "lblItensSegPag";
            this.lblItensSegPag.Size = new System.Drawing.Size(162, 13);
            this.lblItensSegPag.TabIndex = 33;
            this.lblItensSegPag.Text = "Itens a partir da Segunda Página";
            // 
            // ckImprimirQtd4Casas
            // 
            this.ckImprimirQtd4Casas.AutoSize = true;
            this.ckImprimirQtd4Casas.Location = new System.Drawing.Point(550, 298);
            this.ckImprimirQtd4Casas.Name = "ckImprimirQtd4Casas";
            this.ckImprimirQtd4Casas.Size = new System.Drawing.Size(226, 17);
            this.ckImprimirQtd4Casas.TabIndex = 25;
            this.ckImprimirQtd4Casas.Text = "Imprimir Quantidade com 4 casas decimais";
            this.ckImprimirQtd4Casas.UseVisualStyleBackColor = true;
            // 
            // ckDetalharEmb
            // 
            this.ckDetalharEmb.AutoSize = true;
            this.ckDetalharEmb.Location = new System.Drawing.Point(363, 298);
            this.ckDetalharEmb.Name = "ckDetalharEmb";
            this.ckDetalharEmb.Size = new System.Drawing.Size(127, 17);
            this.ckDetalharEmb.TabIndex = 24;
            this.ckDetalharEmb.Text = "Detalhar Embalagens";
            this.ckDetalharEmb.UseVisualStyleBackColor = true;
            // 
            // ckTotalizarAliqCST
            // 
            this.ckTotalizarAliqCST.AutoSize = true;
            this.ckTotalizarAliqCST.Location = new System.Drawing.Point(15, 298);
            this.ckTotalizarAliqCST.Name = "ckTotalizarAliqCST";
            this.ckTotalizarAliqCST.Size = new System.Drawing.Size(196, 17);
            this.ckTotalizarAliqCST.TabIndex = 23;
            this.ckTotalizarAliqCST.Text = "Imprimir Totalização Alíquota X CST";
            this.ckTotalizarAliqCST.UseVisualStyleBackColor = true;
            // 
            // lblZero
            // 
            this.lblZero.AutoSize = true;
            this.lblZero.Location = new System.Drawing.Point(540, 226);
            this.lblZero.Name = "lblZero";
            this.lblZero.Size = new System.Drawing.Size(159, 13);
            this.lblZero.TabIndex = 36;
            this.lblZero.Text = "caracteres (0 para não quebrar).";
            // 
            // txtQuebraDescricao
            // 
            this.txtQuebraDescricao.Location = new System.Drawing.Point(487, 223);
            this.txtQuebraDescricao.Name = "txtQuebraDescricao";
            this.txtQuebraDescricao.Size = new System.Drawing.Size(49, 20);
            this.txtQuebraDescricao.TabIndex = 14;
            this.txtQuebraDescricao.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // lblQuebraDescricao
            // 
            this.lblQuebraDescricao.AutoSize = true;
            this.lblQuebraDescricao.Location = new System.Drawing.Point(485, 207);
            this.lblQuebraDescricao.Name = "lblQuebraDescricao";
            this.lblQuebraDescricao.Size = new System.Drawing.Size(214, 13);
            this.lblQuebraDescricao.TabIndex = 35;
            this.lblQuebraDescricao.Text = "Quebrar Descrição do Produto se maior que";
            // 
            // chk2CasasDecimais
            // 
            this.chk2CasasDecimais.AutoSize = true;
            this.chk2CasasDecimais.Location = new System.Drawing.Point(550, 250);
            this.chk2CasasDecimais.Name = "chk2CasasDecimais";
            this.chk2CasasDecimais.Size = new System.Drawing.Size(196, 17);
            this.chk2CasasDecimais.TabIndex = 18;
            this.chk2CasasDecimais.Text = "Valor Unitário com 2 casas decimais";
            this.chk2CasasDecimais.UseVisualStyleBackColor = true;
            // 
            // ckNaoImprimirXmlNaoAutorizado
            // 
            this.ckNaoImprimirXmlNaoAutorizado.AutoSize = true;
            this.ckNaoImprimirXmlNaoAutorizado.Location = new System.Drawing.Point(550, 275);
            this.ckNaoImprimirXmlNaoAutorizado.Name = "ckNaoImprimirXmlNaoAutorizado";
            this.ckNaoImprimirXmlNaoAutorizado.Size = new System.Drawing.Size(231, 17);
            this.ckNaoImprimirXmlNaoAutorizado.TabIndex = 22;
            this.ckNaoImprimirXmlNaoAutorizado.Text = "Bloquear impressão de XML não autorizado";
            this.ckNaoImprimirXmlNaoAutorizado.UseVisualStyleBackColor = true;
            // 
            // lblImpressora
            // 
            this.lblImpressora.AutoSize = true;
            this.lblImpressora.Location = new System.Drawing.Point(228, 108);
            this.lblImpressora.Name = "lblImpressora";
            this.lblImpressora.Size = new System.Drawing.Size(58, 13);
            this.lblImpressora.TabIndex = 28;
            this.lblImpressora.Text = "Impressora";
            // 
            // txtNrCopias
            // 
            this.txtNrCopias.Location = new System.Drawing.Point(413, 223);
            this.txtNrCopias.Name = "txtNrCopias";
            this.txtNrCopias.Size = new System.Drawing.Size(68, 20);
            this.txtNrCopias.TabIndex = 13;
            this.txtNrCopias.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtNrCopias.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // lbNrCopias
            // 
            this.lbNrCopias.AutoSize = true;
            this.lbNrCopias.Location = new System.Drawing.Point(410, 207);
            this.lbNrCopias.Name = "lbNrCopias";
            this.lbNrCopias.Size = new System.Drawing.Size(71, 13);
            this.lbNrCopias.TabIndex = 34;
            this.lbNrCopias.Text = "Nr. de Cópias";
            // 
            // cbImpressoraPadrao
            // 
            this.cbImpressoraPadrao.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.cbImpressoraPadrao.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cbImpressoraPadrao.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbImpressoraPadrao.FormattingEnabled = true;
            this.cbImpressoraPadrao.Location = new System.Drawing.Point(289, 104);
            this.cbImpressoraPadrao.Name = "cbImpressoraPadrao";
            this.cbImpressoraPadrao.Size = new System.Drawing.Size(338, 21);
            this.cbImpressoraPadrao.TabIndex = 5;
            // 
            // chkImpressaoDireta
            // 
            this.chkImpressaoDireta.AutoSize = true;
            this.chkImpressaoDireta.Location = new System.Drawing.Point(10, 106);
            this.chkImpressaoDireta.Name = "chkImpressaoDireta";
            this.chkImpressaoDireta.Size = new System.Drawing.Size(202, 17);
            this.chkImpressaoDireta.TabIndex = 4;
            this.chkImpressaoDireta.Text = "Imprimir diretamente sem visualização";
            this.chkImpressaoDireta.UseVisualStyleBackColor = true;
            this.chkImpressaoDireta.CheckedChanged += new System.EventHandler(this.chkImpressaoDireta_CheckedChanged);
            // 
            // ckTotaisPrimeiraPagina
            // 
            this.ckTotaisPrimeiraPagina.AutoSize = true;
            this.ckTotaisPrimeiraPagina.Location = new System.Drawing.Point(363, 275);
            this.ckTotaisPrimeiraPagina.Name = "ckTotaisPrimeiraPagina";
            this.ckTotaisPrimeiraPagina.Size = new System.Drawing.Size(144, 17);
            this.ckTotaisPrimeiraPagina.TabIndex = 21;
            this.ckTotaisPrimeiraPagina.Text = "Totais na primeira página";
            this.ckTotaisPrimeiraPagina.UseVisualStyleBackColor = true;
            // 
            // ckQuebraLinhaObs
            // 
            this.ckQuebraLinhaObs.AutoSize = true;
            this.ckQuebraLinhaObs.Location = new System.Drawing.Point(363, 250);
            this.ckQuebraLinhaObs.Name = "ckQuebraLinhaObs";
            this.ckQuebraLinhaObs.Size = new System.Drawing.Size(181, 17);
            this.ckQuebraLinhaObs.TabIndex = 17;
            this.ckQuebraLinhaObs.Text = "Quebra de Linha na Observação";
            this.ckQuebraLinhaObs.UseVisualStyleBackColor = true;
            // 
            // ckNaoExibeCodEntidade
            // 
            this.ckNaoExibeCodEntidade.AutoSize = true;
            this.ckNaoExibeCodEntidade.Location = new System.Drawing.Point(186, 275);
            this.ckNaoExibeCodEntidade.Name = "ckNaoExibeCodEntidade";
            this.ckNaoExibeCodEntidade.Size = new System.Drawing.Size(152, 17);
            this.ckNaoExibeCodEntidade.TabIndex = 20;
            this.ckNaoExibeCodEntidade.Text = "Não exibir código entidade";
            this.ckNaoExibeCodEntidade.UseVisualStyleBackColor = true;
            // 
            // ckPermitirMaisInstancia
            // 
            this.ckPermitirMaisInstancia.AutoSize = true;
            this.ckPermitirMaisInstancia.Location = new System.Drawing.Point(15, 275);
            this.ckPermitirMaisInstancia.Name = "ckPermitirMaisInstancia";
            this.ckPermitirMaisInstancia.Size = new System.Drawing.Size(167, 17);
            this.ckPermitirMaisInstancia.TabIndex = 19;
            this.ckPermitirMaisInstancia.Text = "Permitir mais de uma instância";
            this.ckPermitirMaisInstancia.UseVisualStyleBackColor = true;
            // 
            // txtRegistroPorPagina
            // 
            this.txtRegistroPorPagina.Location = new System.Drawing.Point(157, 223);
            this.txtRegistroPorPagina.Maximum = new decimal(new int[] {
            38,
            0,
            0,
            0});
            this.txtRegistroPorPagina.Name = "txtRegistroPorPagina";
            this.txtRegistroPorPagina.Size = new System.Drawing.Size(83, 20);
            this.txtRegistroPorPagina.TabIndex = 11;
            this.txtRegistroPorPagina.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // lblItensPagina
            // 
            this.lblItensPagina.AutoSize = true;
            this.lblItensPagina.Location = new System.Drawing.Point(156, 207);
            this.lblItensPagina.Name = "lblItensPagina";
            this.lblItensPagina.Size = new System.Drawing.Size(84, 13);
            this.lblItensPagina.TabIndex = 32;
            this.lblItensPagina.Text = "Itens por Página";
            // 
            // cbCondicaoPgto
            // 
            this.cbCondicaoPgto.AutoSize = true;
            this.cbCondicaoPgto.Location = new System.Drawing.Point(186, 250);
            this.cbCondicaoPgto.Name = "cbCondicaoPgto";
            this.cbCondicaoPgto.Size = new System.Drawing.Size(171, 17);
            this.cbCondicaoPgto.TabIndex = 16;
            this.cbCondicaoPgto.Text = "Exibir Condição de Pagamento";
            this.cbCondicaoPgto.UseVisualStyleBackColor = true;
            // 
            // cbAgruparItens
            // 
            this.cbAgruparItens.AutoSize = true;
            this.cbAgruparItens.Location = new System.Drawing.Point(15, 250);
            this.cbAgruparItens.Name = "cbAgruparItens";
            this.cbAgruparItens.Size = new System.Drawing.Size(165, 17);
            this.cbAgruparItens.TabIndex = 15;
            this.cbAgruparItens.Text = "Agrupar itens por observação";
            this.cbAgruparItens.UseVisualStyleBackColor = true;
            // 
            // lblCaminhoArquivo
            // 
            this.lblCaminhoArquivo.AutoSize = true;
            this.lblCaminhoArquivo.Location = new System.Drawing.Point(9, 165);
            this.lblCaminhoArquivo.Name = "lblCaminhoArquivo";
            this.lblCaminhoArquivo.Size = new System.Drawing.Size(125, 13);
            this.lblCaminhoArquivo.TabIndex = 30;
            this.lblCaminhoArquivo.Text = "Arquivo Layout do Danfe";
            // 
            // btnArquivoDanfe
            // 
            this.btnArquivoDanfe.Location = new System.Drawing.Point(690, 176);
            this.btnArquivoDanfe.Name = "btnArquivoDanfe";
            this.btnArquivoDanfe.Size = new System.Drawing.Size(25, 25);
            this.btnArquivoDanfe.TabIndex = 9;
            this.btnArquivoDanfe.Text = "...";
            this.btnArquivoDanfe.UseVisualStyleBackColor = true;
            this.btnArquivoDanfe.Click += new System.EventHandler(this.btnArquivoDanfe_Click);
            // 
            // txtCaminhoRelatorio
            // 
            this.txtCaminhoRelatorio.Location = new System.Drawing.Point(12, 180);
            this.txtCaminhoRelatorio.Name = "txtCaminhoRelatorio";
            this.txtCaminhoRelatorio.Size = new System.Drawing.Size(672, 20);
            this.txtCaminhoRelatorio.TabIndex = 8;
            // 
            // cbOpcaoOrdenar
            // 
            this.cbOpcaoOrdenar.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbOpcaoOrdenar.FormattingEnabled = true;
            this.cbOpcaoOrdenar.Items.AddRange(new object[] {
            "",
            "Descrição",
            "NCM",
            "Cod.Produto"});
            this.cbOpcaoOrdenar.Location = new System.Drawing.Point(12, 223);
            this.cbOpcaoOrdenar.Name = "cbOpcaoOrdenar";
            this.cbOpcaoOrdenar.Size = new System.Drawing.Size(141, 21);
            this.cbOpcaoOrdenar.TabIndex = 10;
            // 
            // lblOpcaoOrdenar
            // 
            this.lblOpcaoOrdenar.AutoSize = true;
            this.lblOpcaoOrdenar.Location = new System.Drawing.Point(9, 207);
            this.lblOpcaoOrdenar.Name = "lblOpcaoOrdenar";
            this.lblOpcaoOrdenar.Size = new System.Drawing.Size(144, 13);
            this.lblOpcaoOrdenar.TabIndex = 31;
            this.lblOpcaoOrdenar.Text = "Classificar itens do Danfe por";
            // 
            // btnLogotipoDanfe
            // 
            this.btnLogotipoDanfe.Location = new System.Drawing.Point(690, 140);
            this.btnLogotipoDanfe.Name = "btnLogotipoDanfe";
            this.btnLogotipoDanfe.Size = new System.Drawing.Size(25, 25);
            this.btnLogotipoDanfe.TabIndex = 7;
            this.btnLogotipoDanfe.Text = "...";
            this.btnLogotipoDanfe.UseVisualStyleBackColor = true;
            this.btnLogotipoDanfe.Click += new System.EventHandler(this.btnLogotipoDanfe_Click);
            // 
            // txtLogotipoDanfe
            // 
            this.txtLogotipoDanfe.Location = new System.Drawing.Point(12, 140);
            this.txtLogotipoDanfe.Name = "txtLogotipoDanfe";
            this.txtLogotipoDanfe.Size = new System.Drawing.Size(671, 20);
            this.txtLogotipoDanfe.TabIndex = 6;
            // 
            // lblLogotipo
            // 
            this.lblLogotipo.AutoSize = true;
            this.lblLogotipo.Location = new System.Drawing.Point(9, 124);
            this.lblLogotipo.Name = "lblLogotipo";
            this.lblLogotipo.Size = new System.Drawing.Size(104, 13);
            this.lblLogotipo.TabIndex = 29;
            this.lblLogotipo.Text = "Logotipo para Danfe";
            // 
            // cbOpcaoImpressao
            // 
            this.cbOpcaoImpressao.AutoSize = true;
            this.cbOpcaoImpressao.Location = new System.Drawing.Point(143, 77);
            this.cbOpcaoImpressao.Name = "cbOpcaoImpressao";
            this.cbOpcaoImpressao.Size = new System.Drawing.Size(311, 17);
            this.cbOpcaoImpressao.TabIndex = 3;
            this.cbOpcaoImpressao.Text = "Visualização automática da impressão ao encontrar arquivos";
            this.cbOpcaoImpressao.UseVisualStyleBackColor = true;
            // 
            // txtTempoPesquisa
            // 
            this.txtTempoPesquisa.Location = new System.Drawing.Point(12, 75);
            this.txtTempoPesquisa.Name = "txtTempoPesquisa";
            this.txtTempoPesquisa.Size = new System.Drawing.Size(107, 20);
            this.txtTempoPesquisa.TabIndex = 2;
            // 
            // lblPesquisa
            // 
            this.lblPesquisa.AutoSize = true;
            this.lblPesquisa.Location = new System.Drawing.Point(9, 59);
            this.lblPesquisa.Name = "lblPesquisa";
            this.lblPesquisa.Size = new System.Drawing.Size(105, 13);
            this.lblPesquisa.TabIndex = 27;
            this.lblPesquisa.Text = "Pesquisa (segundos)";
            // 
            // btnPastaMonitoramento
            // 
            this.btnPastaMonitoramento.Location = new System.Drawing.Point(690, 32);
            this.btnPastaMonitoramento.Name = "btnPastaMonitoramento";
            this.btnPastaMonitoramento.Size = new System.Drawing.Size(25, 25);
            this.btnPastaMonitoramento.TabIndex = 1;
            this.btnPastaMonitoramento.Text = "...";
            this.btnPastaMonitoramento.UseVisualStyleBackColor = true;
            this.btnPastaMonitoramento.Click += new System.EventHandler(this.btnPastaMonitoramento_Click);
            // 
            // txtPastaMonitoramento
            // 
            this.txtPastaMonitoramento.Enabled = false;
            this.txtPastaMonitoramento.Location = new System.Drawing.Point(12, 35);
            this.txtPastaMonitoramento.Name = "txtPastaMonitoramento";
            this.txtPastaMonitoramento.Size = new System.Drawing.Size(672, 20);
            this.txtPastaMonitoramento.TabIndex = 0;
            // 
            // lblPastaMonitoramento
            // 
            this.lblPastaMonitoramento.AutoSize = true;
            this.lblPastaMonitoramento.Location = new System.Drawing.Point(9, 19);
            this.lblPastaMonitoramento.Name = "lblPastaMonitoramento";
            this.lblPastaMonitoramento.Size = new System.Drawing.Size(122, 13);
            this.lblPastaMonitoramento.TabIndex = 26;
            this.lblPastaMonitoramento.Text = "Pasta de Monitoramento";
            // 
            // gbxObsCorpoNota
            // 
            this.gbxObsCorpoNota.Controls.Add(this.lblTiposOperacao);
            this.gbxObsCorpoNota.Controls.Add(this.txtTipoOperacoesObsNota);
            this.gbxObsCorpoNota.Controls.Add(this.txtMensagemObsNota);
            this.gbxObsCorpoNota.Controls.Add(this.lblMensagem);
            this.gbxObsCorpoNota.Location = new System.Drawing.Point(15, 367);
            this.gbxObsCorpoNota.Name = "gbxObsCorpoNota";
            this.gbxObsCorpoNota.Size = new System.Drawing.Size(787, 151);
            this.gbxObsCorpoNota.TabIndex = 1;
            this.gbxObsCorpoNota.TabStop = false;
            this.gbxObsCorpoNota.Text = "Observação Corpo da Nota";
            // 
            // lblTiposOperacao
            // 
            this.lblTiposOperacao.AutoSize = true;
            this.lblTiposOperacao.Location = new System.Drawing.Point(6, 92);
            this.lblTiposOperacao.Name = "lblTiposOperacao";
            this.lblTiposOperacao.Size = new System.Drawing.Size(210, 13);
            this.lblTiposOperacao.TabIndex = 3;
            this.lblTiposOperacao.Text = "Tipos de Operacoes (Separado por virgula)";
            // 
            // txtTipoOperacoesObsNota
            // 
            this.txtTipoOperacoesObsNota.Location = new System.Drawing.Point(12, 109);
            this.txtTipoOperacoesObsNota.Multiline = true;
            this.txtTipoOperacoesObsNota.Name = "txtTipoOperacoesObsNota";
            this.txtTipoOperacoesObsNota.Size = new System.Drawing.Size(767, 34);
            this.txtTipoOperacoesObsNota.TabIndex = 1;
            // 
            // txtMensagemObsNota
            // 
            this.txtMensagemObsNota.Location = new System.Drawing.Point(12, 33);
            this.txtMensagemObsNota.Multiline = true;
            this.txtMensagemObsNota.Name = "txtMensagemObsNota";
            this.txtMensagemObsNota.Size = new System.Drawing.Size(767, 53);
            this.txtMensagemObsNota.TabIndex = 0;
            // 
            // lblMensagem
            // 
            this.lblMensagem.AutoSize = true;
            this.lblMensagem.Location = new System.Drawing.Point(4, 14);
            this.lblMensagem.Name = "lblMensagem";
            this.lblMensagem.Size = new System.Drawing.Size(59, 13);
            this.lblMensagem.TabIndex = 2;
            this.lblMensagem.Text = "Mensagem";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.cbHabilitaExportacaoPdf);
            this.tabPage2.Controls.Add(this.gbxConfigPDF);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(809, 528);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Exportação";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // cbHabilitaExportacaoPdf
            // 
            this.cbHabilitaExportacaoPdf.AutoSize = true;
            this.cbHabilitaExportacaoPdf.Location = new System.Drawing.Point(11, 9);
            this.cbHabilitaExportacaoPdf.Name = "cbHabilitaExportacaoPdf";
            this.cbHabilitaExportacaoPdf.Size = new System.Drawing.Size(145, 17);
            this.cbHabilitaExportacaoPdf.TabIndex = 0;
            this.cbHabilitaExportacaoPdf.Text = "Habilitar Exportação PDF";
            this.cbHabilitaExportacaoPdf.UseVisualStyleBackColor = true;
            this.cbHabilitaExportacaoPdf.CheckedChanged += new System.EventHandler(this.cbHabilitaEnvioEmail_CheckedChanged);
            // 
            // gbxConfigPDF
            // 
            this.gbxConfigPDF.Controls.Add(this.ckGerarPdfSemImpressao);
            this.gbxConfigPDF.Controls.Add(this.cbxNrArquivoPDF);
            this.gbxConfigPDF.Controls.Add(this.lblFormarNome);
            this.gbxConfigPDF.Controls.Add(this.btnBuscaCaminhoPdf);
            this.gbxConfigPDF.Controls.Add(this.txtCaminhoPdf);
            this.gbxConfigPDF.Controls.Add(this.lblPastaSalvar);
            this.gbxConfigPDF.Enabled = false;
            this.gbxConfigPDF.Location = new System.Drawing.Point(11, 32);
            this.gbxConfigPDF.Name = "gbxConfigPDF";
            this.gbxConfigPDF.Size = new System.Drawing.Size(769, 478);
            this.gbxConfigPDF.TabIndex = 1;
            this.gbxConfigPDF.TabStop = false;
            this.gbxConfigPDF.Text = "Configurações Exportação PDF";
            // 
            // ckGerarPdfSemImpressao
            // 
            this.ckGerarPdfSemImpressao.AutoSize = true;
            this.ckGerarPdfSemImpressao.Location = new System.Drawing.Point(10, 114);
            this.ckGerarPdfSemImpressao.Name = "ckGerarPdfSemImpressao";
            this.ckGerarPdfSemImpressao.Size = new System.Drawing.Size(148, 17);
            this.ckGerarPdfSemImpressao.TabIndex = 5;
            this.ckGerarPdfSemImpressao.Text = "Gerar PDF sem impressão";
            this.ckGerarPdfSemImpressao.UseVisualStyleBackColor = true;
            // 
            // cbxNrArquivoPDF
            // 
            this.cbxNrArquivoPDF.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.cbxNrArquivoPDF.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cbxNrArquivoPDF.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxNrArquivoPDF.FormattingEnabled = true;
            this.cbxNrArquivoPDF.Items.AddRange(new object[] {
            "Do Protocolo",
            "Da Nota",
            "Da Chave de Acesso"});
            this.cbxNrArquivoPDF.Location = new System.Drawing.Point(10, 79);
            this.cbxNrArquivoPDF.Name = "cbxNrArquivoPDF";
            this.cbxNrArquivoPDF.Size = new System.Drawing.Size(129, 21);
            this.cbxNrArquivoPDF.TabIndex = 4;
            // 
            // lblFormarNome
            // 
            this.lblFormarNome.AutoSize = true;
            this.lblFormarNome.Location = new System.Drawing.Point(7, 63);
            this.lblFormarNome.Name = "lblFormarNome";
            this.lblFormarNome.Size = new System.Drawing.Size(132, 13);
            this.lblFormarNome.TabIndex = 3;
            this.lblFormarNome.Text = "Formar nome com número:";
            // 
            // btnBuscaCaminhoPdf
            // 
            this.btnBuscaCaminhoPdf.Location = new System.Drawing.Point(720, 32);
            this.btnBuscaCaminhoPdf.Name = "btnBuscaCaminhoPdf";
            this.btnBuscaCaminhoPdf.Size = new System.Drawing.Size(25, 25);
            this.btnBuscaCaminhoPdf.TabIndex = 2;
            this.btnBuscaCaminhoPdf.Text = "...";
            this.btnBuscaCaminhoPdf.UseVisualStyleBackColor = true;
            this.btnBuscaCaminhoPdf.Click += new System.EventHandler(this.btnBuscaCaminhoPdf_Click);
            // 
            // lblPastaSalvar
            // 
            this.lblPastaSalvar.AutoSize = true;
            this.lblPastaSalvar.Location = new System.Drawing.Point(7, 20);
            this.lblPastaSalvar.Name = "lblPastaSalvar";
            this.lblPastaSalvar.Size = new System.Drawing.Size(147, 13);
            this.lblPastaSalvar.TabIndex = 0;
            this.lblPastaSalvar.Text = "Diretório para salvar arquivos:";
            // 
            // tabEmail
            // 
            this.tabEmail.Controls.Add(this.gbxConfigEmail);
            this.tabEmail.Location = new System.Drawing.Point(4, 22);
            this.tabEmail.Name = "tabEmail";
            this.tabEmail.Padding = new System.Windows.Forms.Padding(3);
            this.tabEmail.Size = new System.Drawing.Size(809, 528);
            this.tabEmail.TabIndex = 2;
            this.tabEmail.Text = "Email";
            this.tabEmail.UseVisualStyleBackColor = true;
            // 
            // gbxConfigEmail
            // 
            this.gbxConfigEmail.Controls.Add(this.txtEmail);
            this.gbxConfigEmail.Controls.Add(this.lblEmail);
            this.gbxConfigEmail.Controls.Add(this.btnTestarEmail);
            this.gbxConfigEmail.Controls.Add(this.ckUsarSsl);
            this.gbxConfigEmail.Controls.Add(this.txtPorta);
            this.gbxConfigEmail.Controls.Add(this.lblPorta);
            this.gbxConfigEmail.Controls.Add(this.txtUsuario);
            this.gbxConfigEmail.Controls.Add(this.lblUsuarioEmail);
            this.gbxConfigEmail.Controls.Add(this.txtSenha);
            this.gbxConfigEmail.Controls.Add(this.lblSenhaEmail);
            this.gbxConfigEmail.Controls.Add(this.txtServidorSmtp);
            this.gbxConfigEmail.Controls.Add(this.lblSmtp);
            this.gbxConfigEmail.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbxConfigEmail.Location = new System.Drawing.Point(3, 3);
            this.gbxConfigEmail.Name = "gbxConfigEmail";
            this.gbxConfigEmail.Size = new System.Drawing.Size(803, 522);
            this.gbxConfigEmail.TabIndex = 0;
            this.gbxConfigEmail.TabStop = false;
            this.gbxConfigEmail.Text = "Configurações Email";
            // 
            // txtEmail
            // 
            this.txtEmail.Location = new System.Drawing.Point(17, 49);
            this.txtEmail.Name = "txtEmail";
            this.txtEmail.Size = new System.Drawing.Size(250, 20);
            this.txtEmail.TabIndex = 2;
            // 
            // lblEmail
            // 
            this.lblEmail.AutoSize = true;
            this.lblEmail.Location = new System.Drawing.Point(15, 32);
            this.lblEmail.Name = "lblEmail";
            this.lblEmail.Size = new System.Drawing.Size(35, 13);
            this.lblEmail.TabIndex = 7;
            this.lblEmail.Text = "Email:";
            // 
            // btnTestarEmail
            // 
            this.btnTestarEmail.Location = new System.Drawing.Point(430, 131);
            this.btnTestarEmail.Name = "btnTestarEmail";
            this.btnTestarEmail.Size = new System.Drawing.Size(75, 23);
            this.btnTestarEmail.TabIndex = 9;
            this.btnTestarEmail.Text = "Testar Email";
            this.btnTestarEmail.UseVisualStyleBackColor = true;
            this.btnTestarEmail.Click += new System.EventHandler(this.btnTestarEmail_Click);
            // 
            // ckUsarSsl
            // 
            this.ckUsarSsl.AutoSize = true;
            this.ckUsarSsl.Location = new System.Drawing.Point(106, 137);
            this.ckUsarSsl.Name = "ckUsarSsl";
            this.ckUsarSsl.Size = new System.Drawing.Size(92, 17);
            this.ckUsarSsl.TabIndex = 8;
            this.ckUsarSsl.Text = "Não usar SSL";
            this.ckUsarSsl.UseVisualStyleBackColor = true;
            // 
            // txtPorta
            // 
            this.txtPorta.Location = new System.Drawing.Point(15, 135);
            this.txtPorta.Name = "txtPorta";
            this.txtPorta.Size = new System.Drawing.Size(74, 20);
            this.txtPorta.TabIndex = 7;
            this.txtPorta.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtPorta_KeyPress);
            // 
            // lblPorta
            // 
            this.lblPorta.AutoSize = true;
            this.lblPorta.Location = new System.Drawing.Point(13, 118);
            this.lblPorta.Name = "lblPorta";
            this.lblPorta.Size = new System.Drawing.Size(35, 13);
            this.lblPorta.TabIndex = 6;
            this.lblPorta.Text = "Porta:";
            // 
            // txtUsuario
            // 
            this.txtUsuario.Location = new System.Drawing.Point(16, 92);
            this.txtUsuario.Name = "txtUsuario";
            this.txtUsuario.Size = new System.Drawing.Size(251, 20);
            this.txtUsuario.TabIndex = 5;
            // 
            // lblUsuarioEmail
            // 
            this.lblUsuarioEmail.AutoSize = true;
            this.lblUsuarioEmail.Location = new System.Drawing.Point(14, 75);
            this.lblUsuarioEmail.Name = "lblUsuarioEmail";
            this.lblUsuarioEmail.Size = new System.Drawing.Size(46, 13);
            this.lblUsuarioEmail.TabIndex = 4;
            this.lblUsuarioEmail.Text = "Usuário:";
            // 
            // txtSenha
            // 
            this.txtSenha.Location = new System.Drawing.Point(273, 92);
            this.txtSenha.Name = "txtSenha";
            this.txtSenha.PasswordChar = '*';
            this.txtSenha.Size = new System.Drawing.Size(232, 20);
            this.txtSenha.TabIndex = 6;
            // 
            // lblSenhaEmail
            // 
            this.lblSenhaEmail.AutoSize = true;
            this.lblSenhaEmail.Location = new System.Drawing.Point(271, 75);
            this.lblSenhaEmail.Name = "lblSenhaEmail";
            this.lblSenhaEmail.Size = new System.Drawing.Size(41, 13);
            this.lblSenhaEmail.TabIndex = 2;
            this.lblSenhaEmail.Text = "Senha:";
            // 
            // txtServidorSmtp
            // 
            this.txtServidorSmtp.Location = new System.Drawing.Point(273, 48);
            this.txtServidorSmtp.Name = "txtServidorSmtp";
            this.txtServidorSmtp.Size = new System.Drawing.Size(232, 20);
            this.txtServidorSmtp.TabIndex = 3;
            // 
            // lblSmtp
            // 
            this.lblSmtp.AutoSize = true;
            this.lblSmtp.Location = new System.Drawing.Point(271, 32);
            this.lblSmtp.Name = "lblSmtp";
            this.lblSmtp.Size = new System.Drawing.Size(76, 13);
            this.lblSmtp.TabIndex = 0;
            this.lblSmtp.Text = "Servidor Smtp:";
            // 
            // lblVersao
            // 
            this.lblVersao.AutoSize = true;
            this.lblVersao.Location = new System.Drawing.Point(12, 565);
            this.lblVersao.Name = "lblVersao";
            this.lblVersao.Size = new System.Drawing.Size(43, 13);
            this.lblVersao.TabIndex = 3;
            this.lblVersao.Text = "Versão:";
            // 
            // FrmConfiguracao
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(817, 588);
            this.Controls.Add(this.lblVersao);
            this.Controls.Add(this.tabConfig);
            this.Controls.Add(this.btnCancelar);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmConfiguracao";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Configurações";
            this.Load += new System.EventHandler(this.FrmConfiguracao_Load);
            this.Shown += new System.EventHandler(this.FrmConfiguracao_Shown);
            this.tabConfig.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.gbxConfigGerais.ResumeLayout(false);
            this.gbxConfigGerais.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtRegistrosSegPag)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtQuebraDescricao)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtNrCopias)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtRegistroPorPagina)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtTempoPesquisa)).EndInit();
            this.gbxObsCorpoNota.ResumeLayout(false);
            this.gbxObsCorpoNota.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.gbxConfigPDF.ResumeLayout(false);
            this.gbxConfigPDF.PerformLayout();
            this.tabEmail.ResumeLayout(false);
            this.gbxConfigEmail.ResumeLayout(false);
            this.gbxConfigEmail.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion Designer stuff
    }
}
