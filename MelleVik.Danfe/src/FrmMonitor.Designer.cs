namespace MelleVik.Danfe
{
   using System;
   using System.Drawing;
   using System.Windows.Forms;

   partial class FrmMonitor
   {
      /// <summary>
      /// Required designer variable.
      /// </summary>
      private System.ComponentModel.IContainer components = null;

      /// <summary>
      /// Clean up any resources being used.
      /// </summary>
      /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      #region Windows Form Designer generated code

      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         this.components = new System.ComponentModel.Container();
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMonitor));
         System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
         System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
         System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
         System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
         System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
         this.btnImprimir = new System.Windows.Forms.Button();
         this.btnFechar = new System.Windows.Forms.Button();
         this.timerDanfes = new System.Windows.Forms.Timer(this.components);
         this.menuStrip1 = new System.Windows.Forms.MenuStrip();
         this.menuOpcoes = new System.Windows.Forms.ToolStripMenuItem();
         this.menuItemConfiguracoes = new System.Windows.Forms.ToolStripMenuItem();
         this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
         this.menuItemChecarAtualizacoes = new System.Windows.Forms.ToolStripMenuItem();
         this.bxaIXVINIADanfe = new System.Windows.Forms.ToolStripMenuItem();
         this.bxaCR32 = new System.Windows.Forms.ToolStripMenuItem();
         this.bxaCR64 = new System.Windows.Forms.ToolStripMenuItem();
         this.labelTotalDanfes = new System.Windows.Forms.Label();
         this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
         this.gridDanfes = new System.Windows.Forms.DataGridView();
         this.Imprimir = new System.Windows.Forms.DataGridViewCheckBoxColumn();
         this.nomeArquivo = new System.Windows.Forms.DataGridViewTextBoxColumn();
         this.NumeroNota = new System.Windows.Forms.DataGridViewTextBoxColumn();
         this.Destinatario = new System.Windows.Forms.DataGridViewTextBoxColumn();
         this.Data = new System.Windows.Forms.DataGridViewTextBoxColumn();
         this.Valor = new System.Windows.Forms.DataGridViewTextBoxColumn();
         this.Diretorio = new System.Windows.Forms.DataGridViewTextBoxColumn();
         this.lbVersao = new System.Windows.Forms.Label();
         this.menuStrip1.SuspendLayout();
         ((System.ComponentModel.ISupportInitialize)(this.gridDanfes)).BeginInit();
         this.SuspendLayout();
         // 
         // btnImprimir
         // 
         this.btnImprimir.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
         this.btnImprimir.AutoSize = true;
         this.btnImprimir.Image = global::MelleVik.Danfe.Properties.Resources.printer2;
         this.btnImprimir.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
         this.btnImprimir.Location = new System.Drawing.Point(556, 455);
         this.btnImprimir.Name = "btnImprimir";
         this.btnImprimir.Size = new System.Drawing.Size(112, 32);
         this.btnImprimir.TabIndex = 2;
         this.btnImprimir.Text = "&Imprimir";
         this.btnImprimir.UseVisualStyleBackColor = true;
         this.btnImprimir.Click += new System.EventHandler(this.btnImprimir_Click);
         // 
         // btnFechar
         // 
         this.btnFechar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
         this.btnFechar.AutoSize = true;
         this.btnFechar.Image = global::MelleVik.Danfe.Properties.Resources.exit;
         this.btnFechar.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
         this.btnFechar.Location = new System.Drawing.Point(674, 455);
         this.btnFechar.Name = "btnFechar";
         this.btnFechar.Size = new System.Drawing.Size(112, 32);
         this.btnFechar.TabIndex = 1;
         this.btnFechar.Text = "&Fechar";
         this.btnFechar.UseVisualStyleBackColor = true;
         this.btnFechar.Click += new System.EventHandler(this.btnFechar_Click);
         // 
         // timerDanfes
         // 
         this.timerDanfes.Tick += new System.EventHandler(this.timerDanfes_Tick);
         // 
         // menuStrip1
         // 
         this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuOpcoes});
         this.menuStrip1.Location = new System.Drawing.Point(0, 0);
         this.menuStrip1.Name = "menuStrip1";
         this.menuStrip1.Size = new System.Drawing.Size(812, 24);
         this.menuStrip1.TabIndex = 3;
         this.menuStrip1.Text = "menuStrip1";
         // 
         // menuOpcoes
         // 
         this.menuOpcoes.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemConfiguracoes,
            this.toolStripMenuItem1,
            this.menuItemChecarAtualizacoes});
         this.menuOpcoes.Name = "menuOpcoes";
         this.menuOpcoes.Size = new System.Drawing.Size(59, 20);
         this.menuOpcoes.Text = "Opções";
         // 
         // menuItemConfiguracoes
         // 
         this.menuItemConfiguracoes.Name = "menuItemConfiguracoes";
         this.menuItemConfiguracoes.Size = new System.Drawing.Size(174, 22);
         this.menuItemConfiguracoes.Text = "Configurações";
         this.menuItemConfiguracoes.Click += new System.EventHandler(this.menuItemConfiguracoes_Click);
         // 
         // toolStripMenuItem1
         // 
         this.toolStripMenuItem1.Name = "toolStripMenuItem1";
         this.toolStripMenuItem1.Size = new System.Drawing.Size(171, 6);
         // 
         // menuItemChecarAtualizacoes
         // 
         this.menuItemChecarAtualizacoes.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.bxaIXVINIADanfe,
            this.bxaCR32,
            this.bxaCR64});
         this.menuItemChecarAtualizacoes.Name = "menuItemChecarAtualizacoes";
         this.menuItemChecarAtualizacoes.Size = new System.Drawing.Size(174, 22);
         this.menuItemChecarAtualizacoes.Text = "&Baixar Atualizações";
         // 
         // bxaIXVINIADanfe
         // 
         this.bxaIXVINIADanfe.Enabled = false;
         this.bxaIXVINIADanfe.Name = "bxaIXVINIADanfe";
         this.bxaIXVINIADanfe.Size = new System.Drawing.Size(185, 22);
         this.bxaIXVINIADanfe.Text = "&IXVINIADanfe";
         this.bxaIXVINIADanfe.Click += new System.EventHandler(this.bxaIXVINIADanfe_Click);
         // 
         // bxaCR32
         // 
         this.bxaCR32.Name = "bxaCR32";
         this.bxaCR32.Size = new System.Drawing.Size(185, 22);
         this.bxaCR32.Text = "Crystal Report &32 bits";
         this.bxaCR32.Click += new System.EventHandler(this.bxaCR32_Click);
         // 
         // bxaCR64
         // 
         this.bxaCR64.Name = "bxaCR64";
         this.bxaCR64.Size = new System.Drawing.Size(185, 22);
         this.bxaCR64.Text = "Crystal Report &64 bits";
         this.bxaCR64.Click += new System.EventHandler(this.bxaCR64_Click);
         // 
         // labelTotalDanfes
         // 
         this.labelTotalDanfes.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                     | System.Windows.Forms.AnchorStyles.Right)));
         this.labelTotalDanfes.AutoSize = true;
         this.labelTotalDanfes.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.labelTotalDanfes.Location = new System.Drawing.Point(12, 431);
         this.labelTotalDanfes.Name = "labelTotalDanfes";
         this.labelTotalDanfes.Size = new System.Drawing.Size(237, 13);
         this.labelTotalDanfes.TabIndex = 4;
         this.labelTotalDanfes.Text = "Nenhum Danfe pendente para impressão";
         // 
         // notifyIcon1
         // 
         this.notifyIcon1.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
         this.notifyIcon1.BalloonTipTitle = "Monitoramento de Danfes";
         this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
         this.notifyIcon1.Text = "MelleVik.Danfe";
         this.notifyIcon1.Visible = true;
         this.notifyIcon1.BalloonTipClicked += new System.EventHandler(this.notifyIcon1_BalloonTipClicked);
         this.notifyIcon1.BalloonTipShown += new System.EventHandler(this.notifyIcon1_BalloonTipShown);
         this.notifyIcon1.Click += new System.EventHandler(this.notifyIcon1_Click);
         this.notifyIcon1.DoubleClick += new System.EventHandler(this.notifyIcon1_DoubleClick);
         // 
         // gridDanfes
         // 
         this.gridDanfes.AllowUserToAddRows = false;
         this.gridDanfes.AllowUserToDeleteRows = false;
         this.gridDanfes.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
         this.gridDanfes.BackgroundColor = System.Drawing.SystemColors.ControlLightLight;
         this.gridDanfes.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Imprimir,
            this.nomeArquivo,
            this.NumeroNota,
            this.Destinatario,
            this.Data,
            this.Valor,
            this.Diretorio});
         this.gridDanfes.Location = new System.Drawing.Point(9, 38);
         this.gridDanfes.Name = "gridDanfes";
         this.gridDanfes.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
         this.gridDanfes.Size = new System.Drawing.Size(776, 390);
         this.gridDanfes.TabIndex = 5;
         // 
         // Imprimir
         // 
         this.Imprimir.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
         this.Imprimir.FalseValue = "false";
         this.Imprimir.Frozen = true;
         this.Imprimir.HeaderText = "";
         this.Imprimir.MinimumWidth = 20;
         this.Imprimir.Name = "Imprimir";
         this.Imprimir.TrueValue = "true";
         this.Imprimir.Width = 20;
         // 
         // nomeArquivo
         // 
         dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
         this.nomeArquivo.DefaultCellStyle = dataGridViewCellStyle1;
         this.nomeArquivo.Frozen = true;
         this.nomeArquivo.HeaderText = "Arquivo XML";
         this.nomeArquivo.MinimumWidth = 100;
         this.nomeArquivo.Name = "nomeArquivo";
         this.nomeArquivo.ReadOnly = true;
         this.nomeArquivo.Width = 150;
         // 
         // NumeroNota
         // 
         dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
         this.NumeroNota.DefaultCellStyle = dataGridViewCellStyle2;
         this.NumeroNota.Frozen = true;
         this.NumeroNota.HeaderText = "Número Nota";
         this.NumeroNota.Name = "NumeroNota";
         this.NumeroNota.ReadOnly = true;
         this.NumeroNota.Width = 80;
         // 
         // Destinatario
         // 
         dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
         this.Destinatario.DefaultCellStyle = dataGridViewCellStyle3;
         this.Destinatario.Frozen = true;
         this.Destinatario.HeaderText = "Destinatário";
         this.Destinatario.MinimumWidth = 200;
         this.Destinatario.Name = "Destinatario";
         this.Destinatario.ReadOnly = true;
         this.Destinatario.Width = 325;
         // 
         // Data
         // 
         dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
         dataGridViewCellStyle4.Format = "d";
         dataGridViewCellStyle4.NullValue = null;
         this.Data.DefaultCellStyle = dataGridViewCellStyle4;
         this.Data.Frozen = true;
         this.Data.HeaderText = "Data Emissão";
         this.Data.Name = "Data";
         this.Data.ReadOnly = true;
         this.Data.Width = 80;
         // 
         // Valor
         // 
         this.Valor.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
         dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
         dataGridViewCellStyle5.Format = "C2";
         dataGridViewCellStyle5.NullValue = "0";
         this.Valor.DefaultCellStyle = dataGridViewCellStyle5;
         this.Valor.Frozen = true;
         this.Valor.HeaderText = "Valor Total";
         this.Valor.MinimumWidth = 120;
         this.Valor.Name = "Valor";
         this.Valor.ReadOnly = true;
         this.Valor.Width = 120;
         // 
         // Diretorio
         // 
         this.Diretorio.HeaderText = "Diretorio";
         this.Diretorio.Name = "Diretorio";
         this.Diretorio.Visible = false;
         // 
         // lbVersao
         // 
         this.lbVersao.AutoSize = true;
         this.lbVersao.Location = new System.Drawing.Point(12, 468);
         this.lbVersao.Name = "lbVersao";
         this.lbVersao.Size = new System.Drawing.Size(141, 13);
         this.lbVersao.TabIndex = 6;
         this.lbVersao.Text = "Versão atualizada no código";
         // 
         // FrmMonitor
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.AutoSize = true;
         this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
         this.ClientSize = new System.Drawing.Size(812, 499);
         this.Controls.Add(this.lbVersao);
         this.Controls.Add(this.gridDanfes);
         this.Controls.Add(this.labelTotalDanfes);
         this.Controls.Add(this.btnImprimir);
         this.Controls.Add(this.btnFechar);
         this.Controls.Add(this.menuStrip1);
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
         this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
         this.MainMenuStrip = this.menuStrip1;
         this.Name = "FrmMonitor";
         this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
         this.Text = "Monitor de Impressão de DANFE";
         this.Load += new System.EventHandler(this.FrmMonitor_Load);
         this.Shown += new System.EventHandler(this.FrmMonitor_Shown);
         this.Resize += new System.EventHandler(this.FrmMonitor_Resize);
         this.menuStrip1.ResumeLayout(false);
         this.menuStrip1.PerformLayout();
         ((System.ComponentModel.ISupportInitialize)(this.gridDanfes)).EndInit();
         this.ResumeLayout(false);
         this.PerformLayout();

      }
      #endregion

      private System.Windows.Forms.Button btnFechar;
      private System.Windows.Forms.Button btnImprimir;
      private System.Windows.Forms.Timer timerDanfes;
      private System.Windows.Forms.MenuStrip menuStrip1;
      private System.Windows.Forms.ToolStripMenuItem menuOpcoes;
      private System.Windows.Forms.ToolStripMenuItem menuItemConfiguracoes;
      private System.Windows.Forms.Label labelTotalDanfes;
      private System.Windows.Forms.NotifyIcon notifyIcon1;
      private System.Windows.Forms.DataGridView gridDanfes;
      private System.Windows.Forms.DataGridViewCheckBoxColumn Imprimir;
      private System.Windows.Forms.DataGridViewTextBoxColumn nomeArquivo;
      private System.Windows.Forms.DataGridViewTextBoxColumn NumeroNota;
      private System.Windows.Forms.DataGridViewTextBoxColumn Destinatario;
      private System.Windows.Forms.DataGridViewTextBoxColumn Data;
      private System.Windows.Forms.DataGridViewTextBoxColumn Valor;
      private System.Windows.Forms.DataGridViewTextBoxColumn Diretorio;
      private System.Windows.Forms.Label lbVersao;
      private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
      private System.Windows.Forms.ToolStripMenuItem menuItemChecarAtualizacoes;
      private System.Windows.Forms.ToolStripMenuItem bxaIXVINIADanfe;
      private System.Windows.Forms.ToolStripMenuItem bxaCR32;
      private System.Windows.Forms.ToolStripMenuItem bxaCR64;
   }
}
