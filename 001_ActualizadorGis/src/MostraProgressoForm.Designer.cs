namespace ActualizadorGis
{
    partial class MostraProgressoForm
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
            this.txtMensagens = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // txtMensagens
            // 
            this.txtMensagens.BackColor = System.Drawing.SystemColors.Window;
            this.txtMensagens.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtMensagens.Location = new System.Drawing.Point(3, 3);
            this.txtMensagens.Multiline = true;
            this.txtMensagens.Name = "txtMensagens";
            this.txtMensagens.ReadOnly = true;
            this.txtMensagens.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtMensagens.Size = new System.Drawing.Size(388, 124);
            this.txtMensagens.TabIndex = 0;
            this.txtMensagens.TabStop = false;
            // 
            // MostraProgressoForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(394, 130);
            this.ControlBox = false;
            this.Controls.Add(this.txtMensagens);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MostraProgressoForm";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Actualizador GIS";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox txtMensagens;
    }
}
