namespace ActualizadorGis
{
    partial class FormActualiza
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
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.dgvTarefas = new System.Windows.Forms.DataGridView();
            this.colDescricao = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colExecutar = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.colIgnorarErros = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.colResultado = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.txtLog = new System.Windows.Forms.TextBox();
            this.gbAvisos = new System.Windows.Forms.GroupBox();
            this.lvAvisos = new System.Windows.Forms.ListView();
            this.colAvisoTarefa = new System.Windows.Forms.ColumnHeader();
            this.colAvisoTexto = new System.Windows.Forms.ColumnHeader();
            this.panelBaixo = new System.Windows.Forms.Panel();
            this.lblResultado = new System.Windows.Forms.Label();
            this.flpBotoes = new System.Windows.Forms.FlowLayoutPanel();
            this.btFechar = new System.Windows.Forms.Button();
            this.btRelatorio = new System.Windows.Forms.Button();
            this.btActualizar = new System.Windows.Forms.Button();
            this.btTestar = new System.Windows.Forms.Button();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvTarefas)).BeginInit();
            this.gbAvisos.SuspendLayout();
            this.panelBaixo.SuspendLayout();
            this.flpBotoes.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer.Location = new System.Drawing.Point(6, 6);
            this.splitContainer.Name = "splitContainer";
            this.splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.dgvTarefas);
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.txtLog);
            this.splitContainer.Size = new System.Drawing.Size(672, 382);
            this.splitContainer.SplitterDistance = 250;
            this.splitContainer.TabIndex = 0;
            // 
            // dgvTarefas
            // 
            this.dgvTarefas.AllowUserToAddRows = false;
            this.dgvTarefas.AllowUserToDeleteRows = false;
            this.dgvTarefas.AllowUserToResizeRows = false;
            this.dgvTarefas.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dgvTarefas.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvTarefas.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colDescricao,
            this.colExecutar,
            this.colIgnorarErros,
            this.colResultado});
            this.dgvTarefas.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvTarefas.Location = new System.Drawing.Point(0, 0);
            this.dgvTarefas.MultiSelect = false;
            this.dgvTarefas.Name = "dgvTarefas";
            this.dgvTarefas.RowHeadersVisible = false;
            this.dgvTarefas.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvTarefas.Size = new System.Drawing.Size(672, 250);
            this.dgvTarefas.TabIndex = 0;
            this.dgvTarefas.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.dgvTarefas_CellFormatting);
            this.dgvTarefas.CurrentCellDirtyStateChanged += new System.EventHandler(this.dgvTarefas_CurrentCellDirtyStateChanged);
            this.dgvTarefas.SelectionChanged += new System.EventHandler(this.dgvTarefas_SelectionChanged);
            // 
            // colDescricao
            // 
            this.colDescricao.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colDescricao.DataPropertyName = "Descricao";
            this.colDescricao.HeaderText = "Tarefa";
            this.colDescricao.MinimumWidth = 150;
            this.colDescricao.Name = "colDescricao";
            this.colDescricao.ReadOnly = true;
            this.colDescricao.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // colExecutar
            // 
            this.colExecutar.DataPropertyName = "ExecutarTarefa";
            this.colExecutar.HeaderText = "Executar";
            this.colExecutar.Name = "colExecutar";
            this.colExecutar.Width = 60;
            // 
            // colIgnorarErros
            // 
            this.colIgnorarErros.DataPropertyName = "IgnorarSeDerErro";
            this.colIgnorarErros.HeaderText = "Ignorar erros";
            this.colIgnorarErros.Name = "colIgnorarErros";
            this.colIgnorarErros.ReadOnly = true;
            this.colIgnorarErros.Width = 80;
            // 
            // colResultado
            // 
            this.colResultado.DataPropertyName = "ExecutionResultInfo";
            this.colResultado.HeaderText = "Resultado";
            this.colResultado.Name = "colResultado";
            this.colResultado.ReadOnly = true;
            this.colResultado.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colResultado.Width = 160;
            // 
            // txtLog
            // 
            this.txtLog.BackColor = System.Drawing.SystemColors.Window;
            this.txtLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtLog.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtLog.Location = new System.Drawing.Point(0, 0);
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ReadOnly = true;
            this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtLog.Size = new System.Drawing.Size(672, 128);
            this.txtLog.TabIndex = 0;
            this.txtLog.WordWrap = false;
            // 
            // gbAvisos
            // 
            this.gbAvisos.Controls.Add(this.lvAvisos);
            this.gbAvisos.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.gbAvisos.Location = new System.Drawing.Point(6, 388);
            this.gbAvisos.Name = "gbAvisos";
            this.gbAvisos.Size = new System.Drawing.Size(672, 120);
            this.gbAvisos.TabIndex = 1;
            this.gbAvisos.TabStop = false;
            this.gbAvisos.Text = "Avisos";
            this.gbAvisos.Visible = false;
            // 
            // lvAvisos
            // 
            this.lvAvisos.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colAvisoTarefa,
            this.colAvisoTexto});
            this.lvAvisos.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvAvisos.FullRowSelect = true;
            this.lvAvisos.HideSelection = false;
            this.lvAvisos.Location = new System.Drawing.Point(3, 16);
            this.lvAvisos.MultiSelect = false;
            this.lvAvisos.Name = "lvAvisos";
            this.lvAvisos.ShowItemToolTips = true;
            this.lvAvisos.Size = new System.Drawing.Size(666, 101);
            this.lvAvisos.TabIndex = 0;
            this.lvAvisos.UseCompatibleStateImageBehavior = false;
            this.lvAvisos.View = System.Windows.Forms.View.Details;
            this.lvAvisos.SelectedIndexChanged += new System.EventHandler(this.lvAvisos_SelectedIndexChanged);
            // 
            // colAvisoTarefa
            // 
            this.colAvisoTarefa.Text = "Tarefa";
            this.colAvisoTarefa.Width = 250;
            // 
            // colAvisoTexto
            // 
            this.colAvisoTexto.Text = "Aviso";
            this.colAvisoTexto.Width = 400;
            // 
            // panelBaixo
            // 
            this.panelBaixo.Controls.Add(this.lblResultado);
            this.panelBaixo.Controls.Add(this.flpBotoes);
            this.panelBaixo.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelBaixo.Location = new System.Drawing.Point(6, 508);
            this.panelBaixo.Name = "panelBaixo";
            this.panelBaixo.Size = new System.Drawing.Size(672, 67);
            this.panelBaixo.TabIndex = 2;
            // 
            // lblResultado
            // 
            this.lblResultado.AutoEllipsis = true;
            this.lblResultado.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblResultado.Location = new System.Drawing.Point(0, 0);
            this.lblResultado.Name = "lblResultado";
            this.lblResultado.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
            this.lblResultado.Size = new System.Drawing.Size(672, 38);
            this.lblResultado.TabIndex = 0;
            // 
            // flpBotoes
            // 
            this.flpBotoes.AutoSize = true;
            this.flpBotoes.Controls.Add(this.btFechar);
            this.flpBotoes.Controls.Add(this.btRelatorio);
            this.flpBotoes.Controls.Add(this.btActualizar);
            this.flpBotoes.Controls.Add(this.btTestar);
            this.flpBotoes.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.flpBotoes.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flpBotoes.Location = new System.Drawing.Point(0, 38);
            this.flpBotoes.Name = "flpBotoes";
            this.flpBotoes.Size = new System.Drawing.Size(672, 29);
            this.flpBotoes.TabIndex = 1;
            this.flpBotoes.WrapContents = false;
            // 
            // btFechar
            // 
            this.btFechar.Location = new System.Drawing.Point(594, 3);
            this.btFechar.Name = "btFechar";
            this.btFechar.Size = new System.Drawing.Size(75, 23);
            this.btFechar.TabIndex = 3;
            this.btFechar.Text = "&Fechar";
            this.btFechar.UseVisualStyleBackColor = true;
            this.btFechar.Click += new System.EventHandler(this.btFechar_Click);
            // 
            // btRelatorio
            // 
            this.btRelatorio.Enabled = false;
            this.btRelatorio.Location = new System.Drawing.Point(513, 3);
            this.btRelatorio.Name = "btRelatorio";
            this.btRelatorio.Size = new System.Drawing.Size(75, 23);
            this.btRelatorio.TabIndex = 2;
            this.btRelatorio.Text = "&Relatório";
            this.btRelatorio.UseVisualStyleBackColor = true;
            this.btRelatorio.Click += new System.EventHandler(this.btRelatorio_Click);
            // 
            // btActualizar
            // 
            this.btActualizar.Location = new System.Drawing.Point(432, 3);
            this.btActualizar.Name = "btActualizar";
            this.btActualizar.Size = new System.Drawing.Size(75, 23);
            this.btActualizar.TabIndex = 1;
            this.btActualizar.Text = "&Actualizar";
            this.btActualizar.UseVisualStyleBackColor = true;
            this.btActualizar.Click += new System.EventHandler(this.btActualizar_Click);
            // 
            // btTestar
            // 
            this.btTestar.Location = new System.Drawing.Point(351, 3);
            this.btTestar.Name = "btTestar";
            this.btTestar.Size = new System.Drawing.Size(75, 23);
            this.btTestar.TabIndex = 0;
            this.btTestar.Text = "&Testar";
            this.btTestar.UseVisualStyleBackColor = true;
            this.btTestar.Click += new System.EventHandler(this.btTestar_Click);
            // 
            // FormActualiza
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(684, 581);
            this.Controls.Add(this.splitContainer);
            this.Controls.Add(this.gbAvisos);
            this.Controls.Add(this.panelBaixo);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(500, 400);
            this.Name = "FormActualiza";
            this.Padding = new System.Windows.Forms.Padding(6);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Actualização do GIS";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormActualiza_FormClosing);
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            this.splitContainer.Panel2.PerformLayout();
            this.splitContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvTarefas)).EndInit();
            this.gbAvisos.ResumeLayout(false);
            this.panelBaixo.ResumeLayout(false);
            this.panelBaixo.PerformLayout();
            this.flpBotoes.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.SplitContainer splitContainer;
        private System.Windows.Forms.DataGridView dgvTarefas;
        private System.Windows.Forms.DataGridViewTextBoxColumn colDescricao;
        private System.Windows.Forms.DataGridViewCheckBoxColumn colExecutar;
        private System.Windows.Forms.DataGridViewCheckBoxColumn colIgnorarErros;
        private System.Windows.Forms.DataGridViewTextBoxColumn colResultado;
        private System.Windows.Forms.TextBox txtLog;
        private System.Windows.Forms.GroupBox gbAvisos;
        private System.Windows.Forms.ListView lvAvisos;
        private System.Windows.Forms.ColumnHeader colAvisoTarefa;
        private System.Windows.Forms.ColumnHeader colAvisoTexto;
        private System.Windows.Forms.Panel panelBaixo;
        private System.Windows.Forms.Label lblResultado;
        private System.Windows.Forms.FlowLayoutPanel flpBotoes;
        private System.Windows.Forms.Button btFechar;
        private System.Windows.Forms.Button btRelatorio;
        private System.Windows.Forms.Button btActualizar;
        private System.Windows.Forms.Button btTestar;
        private System.Windows.Forms.ToolTip toolTip;
    }
}
