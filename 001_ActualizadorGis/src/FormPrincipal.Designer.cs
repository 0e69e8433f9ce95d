namespace ActualizadorGis
{
    partial class FormPrincipal
    {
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
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormPrincipal));
            this.splitContainer1 = new ActualizadorGis.SplitContainerEx();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.dgridviewCarteiras = new System.Windows.Forms.DataGridView();
            this.label17 = new System.Windows.Forms.Label();
            this.btGuardarCampos = new System.Windows.Forms.Button();
            this.lblVersaoGWAPP = new System.Windows.Forms.Label();
            this.btRefrescar = new System.Windows.Forms.Button();
            this.label6 = new System.Windows.Forms.Label();
            this.lblCaminhoExportMSIs = new System.Windows.Forms.Label();
            this.lblVersaoBD = new System.Windows.Forms.Label();
            this.lblCaminhoInstalGIS = new System.Windows.Forms.Label();
            this.lblCaminhoUpdateBIN = new System.Windows.Forms.Label();
            this.lblCaminhoActualizadores = new System.Windows.Forms.Label();
            this.lblCaminhoGW = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.lblUtilBD = new System.Windows.Forms.Label();
            this.lblServidorSQL = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.groupBoxActualizacao = new System.Windows.Forms.GroupBox();
            this.btnGerarOffiline = new System.Windows.Forms.Button();
            this.pictureBoxEscolhePasta = new System.Windows.Forms.PictureBox();
            this.label19 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.txtPasta = new System.Windows.Forms.TextBox();
            this.btActualizaDaPasta = new System.Windows.Forms.Button();
            this.btActualiza = new System.Windows.Forms.Button();
            this.listBoxVersoesOnLine = new System.Windows.Forms.ListBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.buttonAssistencia = new System.Windows.Forms.Button();
            this.buttonManual = new System.Windows.Forms.Button();
            this.buttonPastaTemp = new System.Windows.Forms.Button();
            this.buttonPastaDownload = new System.Windows.Forms.Button();
            this.btVersaoCompInstal = new System.Windows.Forms.Button();
            this.btComponentServices = new System.Windows.Forms.Button();
            this.btLogs = new System.Windows.Forms.Button();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgridviewCarteiras)).BeginInit();
            this.panel1.SuspendLayout();
            this.groupBoxActualizacao.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxEscolhePasta)).BeginInit();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.DividerMargin = 8;
            this.splitContainer1.DividerWidthCustom = null;
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.groupBox1);
            this.splitContainer1.Panel1.Padding = new System.Windows.Forms.Padding(5, 0, 5, 2);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.panel1);
            this.splitContainer1.ShowDivider = true;
            this.splitContainer1.Size = new System.Drawing.Size(684, 561);
            this.splitContainer1.SplitterDistance = 264;
            this.splitContainer1.TabIndex = 3;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.dgridviewCarteiras);
            this.groupBox1.Controls.Add(this.label17);
            this.groupBox1.Controls.Add(this.btGuardarCampos);
            this.groupBox1.Controls.Add(this.lblVersaoGWAPP);
            this.groupBox1.Controls.Add(this.btRefrescar);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.lblCaminhoExportMSIs);
            this.groupBox1.Controls.Add(this.lblVersaoBD);
            this.groupBox1.Controls.Add(this.lblCaminhoInstalGIS);
            this.groupBox1.Controls.Add(this.lblCaminhoUpdateBIN);
            this.groupBox1.Controls.Add(this.lblCaminhoActualizadores);
            this.groupBox1.Controls.Add(this.lblCaminhoGW);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label13);
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Controls.Add(this.label9);
            this.groupBox1.Controls.Add(this.label10);
            this.groupBox1.Controls.Add(this.label11);
            this.groupBox1.Controls.Add(this.lblUtilBD);
            this.groupBox1.Controls.Add(this.lblServidorSQL);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(5, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(674, 262);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Informações da instalação";
            // 
            // dgridviewCarteiras
            // 
            this.dgridviewCarteiras.AllowUserToAddRows = false;
            this.dgridviewCarteiras.AllowUserToDeleteRows = false;
            this.dgridviewCarteiras.AllowUserToOrderColumns = true;
            this.dgridviewCarteiras.AllowUserToResizeRows = false;
            this.dgridviewCarteiras.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgridviewCarteiras.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dgridviewCarteiras.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.dgridviewCarteiras.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgridviewCarteiras.GridColor = System.Drawing.Color.White;
            this.dgridviewCarteiras.Location = new System.Drawing.Point(11, 48);
            this.dgridviewCarteiras.Margin = new System.Windows.Forms.Padding(3, 3, 3, 5);
            this.dgridviewCarteiras.MultiSelect = false;
            this.dgridviewCarteiras.Name = "dgridviewCarteiras";
            this.dgridviewCarteiras.RowHeadersVisible = false;
            dataGridViewCellStyle4.SelectionBackColor = System.Drawing.SystemColors.Info;
            dataGridViewCellStyle4.SelectionForeColor = System.Drawing.SystemColors.WindowText;
            this.dgridviewCarteiras.RowsDefaultCellStyle = dataGridViewCellStyle4;
            this.dgridviewCarteiras.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgridviewCarteiras.Size = new System.Drawing.Size(562, 105);
            this.dgridviewCarteiras.StandardTab = true;
            this.dgridviewCarteiras.TabIndex = 3;
            this.dgridviewCarteiras.SizeChanged += new System.EventHandler(this.dgridviewCarteiras_SizeChanged);
            // 
            // label17
            // 
            this.label17.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(597, 93);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(50, 13);
            this.label17.TabIndex = 17;
            this.label17.Text = "GWAPP:";
            // 
            // btGuardarCampos
            // 
            this.btGuardarCampos.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btGuardarCampos.Location = new System.Drawing.Point(585, 231);
            this.btGuardarCampos.Name = "btGuardarCampos";
            this.btGuardarCampos.Size = new System.Drawing.Size(75, 23);
            this.btGuardarCampos.TabIndex = 19;
            this.btGuardarCampos.Text = "&Guardar";
            this.btGuardarCampos.UseVisualStyleBackColor = true;
            this.btGuardarCampos.Click += new System.EventHandler(this.btGuardarCampos_Click);
            // 
            // lblVersaoGWAPP
            // 
            this.lblVersaoGWAPP.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblVersaoGWAPP.BackColor = System.Drawing.SystemColors.Window;
            this.lblVersaoGWAPP.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblVersaoGWAPP.Location = new System.Drawing.Point(585, 109);
            this.lblVersaoGWAPP.Name = "lblVersaoGWAPP";
            this.lblVersaoGWAPP.Size = new System.Drawing.Size(75, 23);
            this.lblVersaoGWAPP.TabIndex = 18;
            this.lblVersaoGWAPP.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btRefrescar
            // 
            this.btRefrescar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btRefrescar.Location = new System.Drawing.Point(585, 16);
            this.btRefrescar.Name = "btRefrescar";
            this.btRefrescar.Size = new System.Drawing.Size(75, 23);
            this.btRefrescar.TabIndex = 14;
            this.btRefrescar.Text = "&Refrescar";
            this.btRefrescar.UseVisualStyleBackColor = true;
            this.btRefrescar.Click += new System.EventHandler(this.btRefrescar_Click);
            // 
            // label6
            // 
            this.label6.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(610, 48);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(25, 13);
            this.label6.TabIndex = 15;
            this.label6.Text = "BD:";
            // 
            // lblCaminhoExportMSIs
            // 
            this.lblCaminhoExportMSIs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblCaminhoExportMSIs.AutoEllipsis = true;
            this.lblCaminhoExportMSIs.BackColor = System.Drawing.SystemColors.Window;
            this.lblCaminhoExportMSIs.Location = new System.Drawing.Point(129, 238);
            this.lblCaminhoExportMSIs.Name = "lblCaminhoExportMSIs";
            this.lblCaminhoExportMSIs.Size = new System.Drawing.Size(444, 16);
            this.lblCaminhoExportMSIs.TabIndex = 13;
            this.lblCaminhoExportMSIs.Click += new System.EventHandler(this.lblCaminhoExportMSIs_Click);
            // 
            // lblVersaoBD
            // 
            this.lblVersaoBD.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblVersaoBD.BackColor = System.Drawing.SystemColors.Window;
            this.lblVersaoBD.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblVersaoBD.Location = new System.Drawing.Point(585, 63);
            this.lblVersaoBD.Name = "lblVersaoBD";
            this.lblVersaoBD.Size = new System.Drawing.Size(75, 23);
            this.lblVersaoBD.TabIndex = 16;
            this.lblVersaoBD.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblCaminhoInstalGIS
            // 
            this.lblCaminhoInstalGIS.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblCaminhoInstalGIS.AutoEllipsis = true;
            this.lblCaminhoInstalGIS.BackColor = System.Drawing.SystemColors.Window;
            this.lblCaminhoInstalGIS.Location = new System.Drawing.Point(129, 219);
            this.lblCaminhoInstalGIS.Name = "lblCaminhoInstalGIS";
            this.lblCaminhoInstalGIS.Size = new System.Drawing.Size(444, 16);
            this.lblCaminhoInstalGIS.TabIndex = 12;
            this.lblCaminhoInstalGIS.Click += new System.EventHandler(this.lblCaminhoInstalGIS_Click);
            // 
            // lblCaminhoUpdateBIN
            // 
            this.lblCaminhoUpdateBIN.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblCaminhoUpdateBIN.AutoEllipsis = true;
            this.lblCaminhoUpdateBIN.BackColor = System.Drawing.SystemColors.Window;
            this.lblCaminhoUpdateBIN.Location = new System.Drawing.Point(129, 200);
            this.lblCaminhoUpdateBIN.Name = "lblCaminhoUpdateBIN";
            this.lblCaminhoUpdateBIN.Size = new System.Drawing.Size(444, 16);
            this.lblCaminhoUpdateBIN.TabIndex = 11;
            this.lblCaminhoUpdateBIN.Click += new System.EventHandler(this.lblCaminhoUpdateBIN_Click);
            // 
            // lblCaminhoActualizadores
            // 
            this.lblCaminhoActualizadores.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblCaminhoActualizadores.AutoEllipsis = true;
            this.lblCaminhoActualizadores.BackColor = System.Drawing.SystemColors.Window;
            this.lblCaminhoActualizadores.Location = new System.Drawing.Point(129, 181);
            this.lblCaminhoActualizadores.Name = "lblCaminhoActualizadores";
            this.lblCaminhoActualizadores.Size = new System.Drawing.Size(444, 16);
            this.lblCaminhoActualizadores.TabIndex = 10;
            this.lblCaminhoActualizadores.Click += new System.EventHandler(this.lblCaminhoActualizadores_Click);
            // 
            // lblCaminhoGW
            // 
            this.lblCaminhoGW.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblCaminhoGW.AutoEllipsis = true;
            this.lblCaminhoGW.BackColor = System.Drawing.SystemColors.Window;
            this.lblCaminhoGW.Location = new System.Drawing.Point(129, 162);
            this.lblCaminhoGW.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.lblCaminhoGW.Name = "lblCaminhoGW";
            this.lblCaminhoGW.Size = new System.Drawing.Size(444, 16);
            this.lblCaminhoGW.TabIndex = 9;
            this.lblCaminhoGW.Click += new System.EventHandler(this.lblCaminhoGW_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(8, 26);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(66, 13);
            this.label4.TabIndex = 0;
            this.label4.Text = "Ligação BD:";
            // 
            // label13
            // 
            this.label13.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(8, 238);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(108, 13);
            this.label13.TabIndex = 8;
            this.label13.Text = "Exportação de MSI\'s:";
            // 
            // label8
            // 
            this.label8.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(8, 219);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(104, 13);
            this.label8.TabIndex = 7;
            this.label8.Text = "Instalação Gis Med.:";
            // 
            // label9
            // 
            this.label9.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(8, 200);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(77, 13);
            this.label9.TabIndex = 6;
            this.label9.Text = "UPDATE/BIN:";
            // 
            // label10
            // 
            this.label10.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(8, 181);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(79, 13);
            this.label10.TabIndex = 5;
            this.label10.Text = "Actualizadores:";
            // 
            // label11
            // 
            this.label11.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(8, 162);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(59, 13);
            this.label11.TabIndex = 4;
            this.label11.Text = "Pasta GW:";
            // 
            // lblUtilBD
            // 
            this.lblUtilBD.BackColor = System.Drawing.SystemColors.Window;
            this.lblUtilBD.Location = new System.Drawing.Point(266, 26);
            this.lblUtilBD.Name = "lblUtilBD";
            this.lblUtilBD.Size = new System.Drawing.Size(103, 16);
            this.lblUtilBD.TabIndex = 2;
            this.lblUtilBD.Text = "Utilizador";
            // 
            // lblServidorSQL
            // 
            this.lblServidorSQL.BackColor = System.Drawing.SystemColors.Window;
            this.lblServidorSQL.Location = new System.Drawing.Point(86, 26);
            this.lblServidorSQL.Name = "lblServidorSQL";
            this.lblServidorSQL.Size = new System.Drawing.Size(174, 16);
            this.lblServidorSQL.TabIndex = 1;
            this.lblServidorSQL.Text = "Servidor SQL";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.groupBoxActualizacao);
            this.panel1.Controls.Add(this.groupBox2);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(684, 292);
            this.panel1.TabIndex = 4;
            // 
            // groupBoxActualizacao
            // 
            this.groupBoxActualizacao.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxActualizacao.Controls.Add(this.btnGerarOffiline);
            this.groupBoxActualizacao.Controls.Add(this.pictureBoxEscolhePasta);
            this.groupBoxActualizacao.Controls.Add(this.label19);
            this.groupBoxActualizacao.Controls.Add(this.label3);
            this.groupBoxActualizacao.Controls.Add(this.txtPasta);
            this.groupBoxActualizacao.Controls.Add(this.btActualizaDaPasta);
            this.groupBoxActualizacao.Controls.Add(this.btActualiza);
            this.groupBoxActualizacao.Controls.Add(this.listBoxVersoesOnLine);
            this.groupBoxActualizacao.Location = new System.Drawing.Point(5, 3);
            this.groupBoxActualizacao.Name = "groupBoxActualizacao";
            this.groupBoxActualizacao.Size = new System.Drawing.Size(495, 283);
            this.groupBoxActualizacao.TabIndex = 1;
            this.groupBoxActualizacao.TabStop = false;
            this.groupBoxActualizacao.Text = "Actualização";
            // 
            // btnGerarOffiline
            // 
            this.btnGerarOffiline.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnGerarOffiline.Location = new System.Drawing.Point(11, 245);
            this.btnGerarOffiline.Name = "btnGerarOffiline";
            this.btnGerarOffiline.Size = new System.Drawing.Size(75, 23);
            this.btnGerarOffiline.TabIndex = 64;
            this.btnGerarOffiline.Text = "Gerar Offline";
            this.btnGerarOffiline.UseVisualStyleBackColor = true;
            this.btnGerarOffiline.Click += new System.EventHandler(this.btnGerarOffiline_Click);
            // 
            // pictureBoxEscolhePasta
            // 
            this.pictureBoxEscolhePasta.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBoxEscolhePasta.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.pictureBoxEscolhePasta.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pictureBoxEscolhePasta.BackgroundImage")));
            this.pictureBoxEscolhePasta.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBoxEscolhePasta.InitialImage = ((System.Drawing.Image)(resources.GetObject("pictureBoxEscolhePasta.InitialImage")));
            this.pictureBoxEscolhePasta.Location = new System.Drawing.Point(468, 223);
            this.pictureBoxEscolhePasta.Name = "pictureBoxEscolhePasta";
            this.pictureBoxEscolhePasta.Size = new System.Drawing.Size(21, 16);
            this.pictureBoxEscolhePasta.TabIndex = 63;
            this.pictureBoxEscolhePasta.TabStop = false;
            this.pictureBoxEscolhePasta.Click += new System.EventHandler(this.pictureBoxEscolhePasta_Click);
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Location = new System.Drawing.Point(8, 29);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(139, 13);
            this.label19.TabIndex = 0;
            this.label19.Text = "Versões disponíveis on-line:";
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(8, 203);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(110, 13);
            this.label3.TabIndex = 3;
            this.label3.Text = "A partir de uma pasta:";
            // 
            // txtPasta
            // 
            this.txtPasta.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtPasta.Location = new System.Drawing.Point(11, 219);
            this.txtPasta.Name = "txtPasta";
            this.txtPasta.Size = new System.Drawing.Size(449, 20);
            this.txtPasta.TabIndex = 4;
            this.txtPasta.TextChanged += new System.EventHandler(this.txtPasta_TextChanged);
            // 
            // btActualizaDaPasta
            // 
            this.btActualizaDaPasta.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btActualizaDaPasta.Location = new System.Drawing.Point(411, 246);
            this.btActualizaDaPasta.Name = "btActualizaDaPasta";
            this.btActualizaDaPasta.Size = new System.Drawing.Size(78, 23);
            this.btActualizaDaPasta.TabIndex = 5;
            this.btActualizaDaPasta.Text = "&Actualizar";
            this.btActualizaDaPasta.UseVisualStyleBackColor = true;
            this.btActualizaDaPasta.Click += new System.EventHandler(this.btActualizaDaPasta_Click);
            // 
            // btActualiza
            // 
            this.btActualiza.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btActualiza.Location = new System.Drawing.Point(411, 19);
            this.btActualiza.Name = "btActualiza";
            this.btActualiza.Size = new System.Drawing.Size(78, 23);
            this.btActualiza.TabIndex = 2;
            this.btActualiza.Text = "Actuali&zar";
            this.btActualiza.UseVisualStyleBackColor = true;
            this.btActualiza.Click += new System.EventHandler(this.btActualiza_Click);
            // 
            // listBoxVersoesOnLine
            // 
            this.listBoxVersoesOnLine.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listBoxVersoesOnLine.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.listBoxVersoesOnLine.FormattingEnabled = true;
            this.listBoxVersoesOnLine.HorizontalScrollbar = true;
            this.listBoxVersoesOnLine.IntegralHeight = false;
            this.listBoxVersoesOnLine.ItemHeight = 16;
            this.listBoxVersoesOnLine.Location = new System.Drawing.Point(11, 48);
            this.listBoxVersoesOnLine.Name = "listBoxVersoesOnLine";
            this.listBoxVersoesOnLine.ScrollAlwaysVisible = true;
            this.listBoxVersoesOnLine.Size = new System.Drawing.Size(478, 135);
            this.listBoxVersoesOnLine.TabIndex = 1;
            this.listBoxVersoesOnLine.SelectedIndexChanged += new System.EventHandler(this.listBoxVersoesOnLine_SelectedIndexChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.buttonAssistencia);
            this.groupBox2.Controls.Add(this.buttonManual);
            this.groupBox2.Controls.Add(this.buttonPastaTemp);
            this.groupBox2.Controls.Add(this.buttonPastaDownload);
            this.groupBox2.Controls.Add(this.btVersaoCompInstal);
            this.groupBox2.Controls.Add(this.btComponentServices);
            this.groupBox2.Controls.Add(this.btLogs);
            this.groupBox2.Location = new System.Drawing.Point(506, 3);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(173, 283);
            this.groupBox2.TabIndex = 2;
            this.groupBox2.TabStop = false;
            // 
            // buttonAssistencia
            // 
            this.buttonAssistencia.Location = new System.Drawing.Point(17, 119);
            this.buttonAssistencia.Name = "buttonAssistencia";
            this.buttonAssistencia.Size = new System.Drawing.Size(142, 23);
            this.buttonAssistencia.TabIndex = 3;
            this.buttonAssistencia.Text = "Assistência";
            this.buttonAssistencia.UseVisualStyleBackColor = true;
            this.buttonAssistencia.Click += new System.EventHandler(this.buttonAssistencia_Click);
            // 
            // buttonManual
            // 
            this.buttonManual.Location = new System.Drawing.Point(17, 19);
            this.buttonManual.Name = "buttonManual";
            this.buttonManual.Size = new System.Drawing.Size(142, 23);
            this.buttonManual.TabIndex = 0;
            this.buttonManual.Text = "Manual";
            this.buttonManual.UseVisualStyleBackColor = true;
            this.buttonManual.Click += new System.EventHandler(this.buttonManual_Click);
            // 
            // buttonPastaTemp
            // 
            this.buttonPastaTemp.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonPastaTemp.Location = new System.Drawing.Point(17, 48);
            this.buttonPastaTemp.Name = "buttonPastaTemp";
            this.buttonPastaTemp.Size = new System.Drawing.Size(142, 23);
            this.buttonPastaTemp.TabIndex = 1;
            this.buttonPastaTemp.Text = "Pasta temporária";
            this.buttonPastaTemp.UseVisualStyleBackColor = true;
            this.buttonPastaTemp.Click += new System.EventHandler(this.buttonPastaTemp_Click);
            // 
            // buttonPastaDownload
            // 
            this.buttonPastaDownload.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonPastaDownload.Location = new System.Drawing.Point(17, 77);
            this.buttonPastaDownload.Name = "buttonPastaDownload";
            this.buttonPastaDownload.Size = new System.Drawing.Size(142, 23);
            this.buttonPastaDownload.TabIndex = 2;
            this.buttonPastaDownload.Text = "Pasta downloads";
            this.buttonPastaDownload.UseVisualStyleBackColor = true;
            this.buttonPastaDownload.Click += new System.EventHandler(this.buttonPastaDownload_Click);
            // 
            // btVersaoCompInstal
            // 
            this.btVersaoCompInstal.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btVersaoCompInstal.Location = new System.Drawing.Point(17, 156);
            this.btVersaoCompInstal.Name = "btVersaoCompInstal";
            this.btVersaoCompInstal.Size = new System.Drawing.Size(142, 23);
            this.btVersaoCompInstal.TabIndex = 4;
            this.btVersaoCompInstal.Text = "&Versão dos componentes instalados ";
            this.btVersaoCompInstal.UseVisualStyleBackColor = true;
            this.btVersaoCompInstal.Click += new System.EventHandler(this.btVersaoCompInstal_Click);
            // 
            // btComponentServices
            // 
            this.btComponentServices.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btComponentServices.Location = new System.Drawing.Point(17, 184);
            this.btComponentServices.Name = "btComponentServices";
            this.btComponentServices.Size = new System.Drawing.Size(142, 23);
            this.btComponentServices.TabIndex = 5;
            this.btComponentServices.Text = "&Component services ";
            this.btComponentServices.UseVisualStyleBackColor = true;
            this.btComponentServices.Click += new System.EventHandler(this.btComponentServices_Click);
            // 
            // btLogs
            // 
            this.btLogs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btLogs.Location = new System.Drawing.Point(17, 213);
            this.btLogs.Name = "btLogs";
            this.btLogs.Size = new System.Drawing.Size(142, 23);
            this.btLogs.TabIndex = 6;
            this.btLogs.Text = "&Logs de actualização";
            this.btLogs.UseVisualStyleBackColor = true;
            this.btLogs.Click += new System.EventHandler(this.btLogs_Click);
            // 
            // FormPrincipal
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(684, 561);
            this.Controls.Add(this.splitContainer1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(100, 100);
            this.MinimumSize = new System.Drawing.Size(560, 560);
            this.Name = "FormPrincipal";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Dados de instalação do GIS - ";
            this.Load += new System.EventHandler(this.FormPrincipal_Load);
            this.Shown += new System.EventHandler(this.FormPrincipal_Shown);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgridviewCarteiras)).EndInit();
            this.panel1.ResumeLayout(false);
            this.groupBoxActualizacao.ResumeLayout(false);
            this.groupBoxActualizacao.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxEscolhePasta)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button btComponentServices;
        private System.Windows.Forms.Button btVersaoCompInstal;
        private System.Windows.Forms.DataGridView dgridviewCarteiras;
        private System.Windows.Forms.Button btLogs;
        private System.Windows.Forms.GroupBox groupBoxActualizacao;
        private System.Windows.Forms.Button btActualiza;
        private System.Windows.Forms.ListBox listBoxVersoesOnLine;
        private System.Windows.Forms.Button btRefrescar;
        private System.Windows.Forms.Label lblUtilBD;
        private System.Windows.Forms.Label lblServidorSQL;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label lblVersaoBD;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label lblCaminhoExportMSIs;
        private System.Windows.Forms.Label lblCaminhoInstalGIS;
        private System.Windows.Forms.Label lblCaminhoUpdateBIN;
        private System.Windows.Forms.Label lblCaminhoActualizadores;
        private System.Windows.Forms.Label lblCaminhoGW;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label lblVersaoGWAPP;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtPasta;
        private System.Windows.Forms.Button btActualizaDaPasta;
        private System.Windows.Forms.PictureBox pictureBoxEscolhePasta;
        private System.Windows.Forms.Button btGuardarCampos;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.Button buttonPastaDownload;
        private System.Windows.Forms.Button buttonPastaTemp;
        private System.Windows.Forms.Button buttonManual;
        private System.Windows.Forms.Button buttonAssistencia;
        private SplitContainerEx splitContainer1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btnGerarOffiline;
    }
}
