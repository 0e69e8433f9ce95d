namespace ActualizadorGis
{
    partial class FormGerarOffline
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
            this.tlpMain = new System.Windows.Forms.TableLayoutPanel();
            this.lblFolderDest = new System.Windows.Forms.Label();
            this.txtFolderDest = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.lblVersionOri = new System.Windows.Forms.Label();
            this.cbVersionOri = new System.Windows.Forms.ComboBox();
            this.lblVersionDest = new System.Windows.Forms.Label();
            this.cbVersionDest = new System.Windows.Forms.ComboBox();
            this.tlpSub = new System.Windows.Forms.TableLayoutPanel();
            this.flpButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btOK = new System.Windows.Forms.Button();
            this.fbdBrowse = new System.Windows.Forms.FolderBrowserDialog();
            this.tlpMain.SuspendLayout();
            this.tlpSub.SuspendLayout();
            this.flpButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // tlpMain
            // 
            this.tlpMain.ColumnCount = 3;
            this.tlpMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpMain.Controls.Add(this.lblFolderDest, 0, 3);
            this.tlpMain.Controls.Add(this.txtFolderDest, 1, 3);
            this.tlpMain.Controls.Add(this.btnBrowse, 2, 3);
            this.tlpMain.Controls.Add(this.lblVersionOri, 0, 0);
            this.tlpMain.Controls.Add(this.cbVersionOri, 1, 0);
            this.tlpMain.Controls.Add(this.lblVersionDest, 0, 1);
            this.tlpMain.Controls.Add(this.cbVersionDest, 1, 1);
            this.tlpMain.Controls.Add(this.tlpSub, 0, 5);
            this.tlpMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpMain.Location = new System.Drawing.Point(3, 3);
            this.tlpMain.Name = "tlpMain";
            this.tlpMain.RowCount = 6;
            this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
            this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
            this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tlpMain.Size = new System.Drawing.Size(508, 130);
            this.tlpMain.TabIndex = 0;
            // 
            // lblFolderDest
            // 
            this.lblFolderDest.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblFolderDest.AutoSize = true;
            this.lblFolderDest.Location = new System.Drawing.Point(3, 72);
            this.lblFolderDest.Name = "lblFolderDest";
            this.lblFolderDest.Size = new System.Drawing.Size(149, 13);
            this.lblFolderDest.TabIndex = 0;
            this.lblFolderDest.Text = "Pasta Destino (Versão offline):";
            // 
            // txtFolderDest
            // 
            this.txtFolderDest.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.txtFolderDest.Location = new System.Drawing.Point(158, 68);
            this.txtFolderDest.Name = "txtFolderDest";
            this.txtFolderDest.Size = new System.Drawing.Size(316, 20);
            this.txtFolderDest.TabIndex = 1;
            // 
            // btnBrowse
            // 
            this.btnBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnBrowse.Location = new System.Drawing.Point(480, 67);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(25, 23);
            this.btnBrowse.TabIndex = 2;
            this.btnBrowse.Text = "...";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // lblVersionOri
            // 
            this.lblVersionOri.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblVersionOri.AutoSize = true;
            this.lblVersionOri.Location = new System.Drawing.Point(3, 7);
            this.lblVersionOri.Name = "lblVersionOri";
            this.lblVersionOri.Size = new System.Drawing.Size(136, 13);
            this.lblVersionOri.TabIndex = 3;
            this.lblVersionOri.Text = "Versão (Origem/no cliente):";
            // 
            // cbVersionOri
            // 
            this.cbVersionOri.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.cbVersionOri.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbVersionOri.FormattingEnabled = true;
            this.cbVersionOri.Location = new System.Drawing.Point(158, 3);
            this.cbVersionOri.Margin = new System.Windows.Forms.Padding(3, 3, 60, 3);
            this.cbVersionOri.Name = "cbVersionOri";
            this.cbVersionOri.Size = new System.Drawing.Size(259, 21);
            this.cbVersionOri.TabIndex = 4;
            // 
            // lblVersionDest
            // 
            this.lblVersionDest.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblVersionDest.AutoSize = true;
            this.lblVersionDest.Location = new System.Drawing.Point(3, 34);
            this.lblVersionDest.Name = "lblVersionDest";
            this.lblVersionDest.Size = new System.Drawing.Size(135, 13);
            this.lblVersionDest.TabIndex = 5;
            this.lblVersionDest.Text = "Versão (Destino/a instalar):";
            // 
            // cbVersionDest
            // 
            this.cbVersionDest.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.cbVersionDest.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbVersionDest.FormattingEnabled = true;
            this.cbVersionDest.Location = new System.Drawing.Point(158, 30);
            this.cbVersionDest.Margin = new System.Windows.Forms.Padding(3, 3, 60, 3);
            this.cbVersionDest.Name = "cbVersionDest";
            this.cbVersionDest.Size = new System.Drawing.Size(259, 21);
            this.cbVersionDest.TabIndex = 6;
            // 
            // tlpSub
            // 
            this.tlpSub.AutoSize = true;
            this.tlpSub.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tlpSub.ColumnCount = 3;
            this.tlpMain.SetColumnSpan(this.tlpSub, 3);
            this.tlpSub.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpSub.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tlpSub.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpSub.Controls.Add(this.flpButtons, 2, 0);
            this.tlpSub.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpSub.Location = new System.Drawing.Point(3, 106);
            this.tlpSub.Name = "tlpSub";
            this.tlpSub.RowCount = 1;
            this.tlpSub.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpSub.Size = new System.Drawing.Size(502, 23);
            this.tlpSub.TabIndex = 8;
            // 
            // flpButtons
            // 
            this.flpButtons.AutoSize = true;
            this.flpButtons.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flpButtons.Controls.Add(this.btnCancel);
            this.flpButtons.Controls.Add(this.btOK);
            this.flpButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flpButtons.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flpButtons.Location = new System.Drawing.Point(20, 0);
            this.flpButtons.Margin = new System.Windows.Forms.Padding(0);
            this.flpButtons.Name = "flpButtons";
            this.flpButtons.Size = new System.Drawing.Size(482, 23);
            this.flpButtons.TabIndex = 8;
            this.flpButtons.WrapContents = false;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(407, 0);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancelar";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btOK
            // 
            this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btOK.Location = new System.Drawing.Point(326, 0);
            this.btOK.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(75, 23);
            this.btOK.TabIndex = 0;
            this.btOK.Text = "OK";
            this.btOK.UseVisualStyleBackColor = true;
            // 
            // fbdBrowse
            // 
            this.fbdBrowse.Description = "Pasta Destino";
            this.fbdBrowse.RootFolder = System.Environment.SpecialFolder.MyComputer;
            // 
            // FormGerarOffline
            // 
            this.AcceptButton = this.btOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(514, 136);
            this.Controls.Add(this.tlpMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(520, 39);
            this.Name = "FormGerarOffline";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Gerar Atualizador Offline";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormGerarOffline_FormClosing);
            this.tlpMain.ResumeLayout(false);
            this.tlpMain.PerformLayout();
            this.tlpSub.ResumeLayout(false);
            this.tlpSub.PerformLayout();
            this.flpButtons.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tlpMain;
        private System.Windows.Forms.Label lblFolderDest;
        private System.Windows.Forms.TextBox txtFolderDest;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.Label lblVersionOri;
        private System.Windows.Forms.ComboBox cbVersionOri;
        private System.Windows.Forms.Label lblVersionDest;
        private System.Windows.Forms.ComboBox cbVersionDest;
        private System.Windows.Forms.TableLayoutPanel tlpSub;
        private System.Windows.Forms.FolderBrowserDialog fbdBrowse;
        private System.Windows.Forms.FlowLayoutPanel flpButtons;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btOK;
    }
}
