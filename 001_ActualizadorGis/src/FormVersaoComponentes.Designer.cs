namespace ActualizadorGis
{
    partial class FormVersaoComponentes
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
            this.lblPasta = new System.Windows.Forms.Label();
            this.lvComponentes = new System.Windows.Forms.ListView();
            this.colComponente = new System.Windows.Forms.ColumnHeader();
            this.colVersao = new System.Windows.Forms.ColumnHeader();
            this.colData = new System.Windows.Forms.ColumnHeader();
            this.btFechar = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblPasta
            // 
            this.lblPasta.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblPasta.AutoEllipsis = true;
            this.lblPasta.Location = new System.Drawing.Point(9, 9);
            this.lblPasta.Name = "lblPasta";
            this.lblPasta.Size = new System.Drawing.Size(566, 13);
            this.lblPasta.TabIndex = 0;
            this.lblPasta.Text = "Pasta:";
            // 
            // lvComponentes
            // 
            this.lvComponentes.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvComponentes.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colComponente,
            this.colVersao,
            this.colData});
            this.lvComponentes.FullRowSelect = true;
            this.lvComponentes.GridLines = true;
            this.lvComponentes.HideSelection = false;
            this.lvComponentes.Location = new System.Drawing.Point(12, 28);
            this.lvComponentes.Name = "lvComponentes";
            this.lvComponentes.Size = new System.Drawing.Size(560, 392);
            this.lvComponentes.TabIndex = 1;
            this.lvComponentes.UseCompatibleStateImageBehavior = false;
            this.lvComponentes.View = System.Windows.Forms.View.Details;
            // 
            // colComponente
            // 
            this.colComponente.Text = "Componente";
            this.colComponente.Width = 250;
            // 
            // colVersao
            // 
            this.colVersao.Text = "Versão";
            this.colVersao.Width = 140;
            // 
            // colData
            // 
            this.colData.Text = "Data";
            this.colData.Width = 140;
            // 
            // btFechar
            // 
            this.btFechar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btFechar.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btFechar.Location = new System.Drawing.Point(497, 426);
            this.btFechar.Name = "btFechar";
            this.btFechar.Size = new System.Drawing.Size(75, 23);
            this.btFechar.TabIndex = 2;
            this.btFechar.Text = "&Fechar";
            this.btFechar.UseVisualStyleBackColor = true;
            this.btFechar.Click += new System.EventHandler(this.btFechar_Click);
            // 
            // FormVersaoComponentes
            // 
            this.AcceptButton = this.btFechar;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btFechar;
            this.ClientSize = new System.Drawing.Size(584, 461);
            this.Controls.Add(this.btFechar);
            this.Controls.Add(this.lvComponentes);
            this.Controls.Add(this.lblPasta);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(400, 250);
            this.Name = "FormVersaoComponentes";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Versão dos componentes instalados";
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label lblPasta;
        private System.Windows.Forms.ListView lvComponentes;
        private System.Windows.Forms.ColumnHeader colComponente;
        private System.Windows.Forms.ColumnHeader colVersao;
        private System.Windows.Forms.ColumnHeader colData;
        private System.Windows.Forms.Button btFechar;
    }
}
