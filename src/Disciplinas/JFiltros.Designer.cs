namespace EstatisticaFaltas.Disciplinas
{
    partial class JFiltros
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.DGAnos = new Gizmox.WebGUI.Forms.DataGridView();
            this.ckbAno = new Gizmox.WebGUI.Forms.DataGridViewCheckBoxColumn();
            this.dgtAno = new Gizmox.WebGUI.Forms.DataGridViewTextBoxColumn();
            this.DGTurmas = new Gizmox.WebGUI.Forms.DataGridView();
            this.ckbTurma = new Gizmox.WebGUI.Forms.DataGridViewCheckBoxColumn();
            this.dgtTurma = new Gizmox.WebGUI.Forms.DataGridViewTextBoxColumn();
            this.DGDisciplinas = new Gizmox.WebGUI.Forms.DataGridView();
            this.ckbDisciplina = new Gizmox.WebGUI.Forms.DataGridViewCheckBoxColumn();
            this.dgtDisciplina = new Gizmox.WebGUI.Forms.DataGridViewTextBoxColumn();
            this.btLimpar = new Gizmox.WebGUI.Forms.Button();
            this.btFiltrar = new Gizmox.WebGUI.Forms.Button();
            this.ckbAllAnos = new Gizmox.WebGUI.Forms.CheckBox();
            this.ckbAllTurmas = new Gizmox.WebGUI.Forms.CheckBox();
            this.ckbAllDisciplina = new Gizmox.WebGUI.Forms.CheckBox();
            this.linkTurmas = new Gizmox.WebGUI.Forms.LinkLabel();
            this.linkDisciplinas = new Gizmox.WebGUI.Forms.LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.DGAnos)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.DGTurmas)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.DGDisciplinas)).BeginInit();
            this.SuspendLayout();

            this.DGAnos.AllowDrag = false;
            this.DGAnos.AllowUserToAddRows = false;
            this.DGAnos.ColumnHeadersHeightSizeMode = Gizmox.WebGUI.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.DGAnos.Columns.AddRange(new Gizmox.WebGUI.Forms.DataGridViewColumn[] { this.ckbAno, this.dgtAno });
            this.DGAnos.CustomTemplate = "TemporarioNovoStyle";
            this.DGAnos.Location = new System.Drawing.Point(9, 27);
            this.DGAnos.Name = "DGAnos";
            this.DGAnos.RowHeadersVisible = false;
            this.DGAnos.RowTemplate.DefaultCellStyle.FormatProvider = new System.Globalization.CultureInfo("pt-PT");
            this.DGAnos.Size = new System.Drawing.Size(106, 391);
            this.DGAnos.TabIndex = 0;
            this.DGAnos.UseInternalPaging = false;

            this.ckbAno.HeaderText = " ";
            this.ckbAno.Name = "ckbAno";
            this.ckbAno.Width = 30;

            this.dgtAno.AutoSizeMode = Gizmox.WebGUI.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dgtAno.HeaderText = "Anos";
            this.dgtAno.Name = "dgtAno";
            this.dgtAno.ReadOnly = true;

            this.DGTurmas.AllowDrag = false;
            this.DGTurmas.AllowUserToAddRows = false;
            this.DGTurmas.ColumnHeadersHeightSizeMode = Gizmox.WebGUI.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.DGTurmas.Columns.AddRange(new Gizmox.WebGUI.Forms.DataGridViewColumn[] { this.ckbTurma, this.dgtTurma });
            this.DGTurmas.CustomTemplate = "TemporarioNovoStyle";
            this.DGTurmas.Location = new System.Drawing.Point(121, 27);
            this.DGTurmas.Name = "DGTurmas";
            this.DGTurmas.RowHeadersVisible = false;
            this.DGTurmas.RowTemplate.DefaultCellStyle.FormatProvider = new System.Globalization.CultureInfo("pt-PT");
            this.DGTurmas.Size = new System.Drawing.Size(150, 391);
            this.DGTurmas.TabIndex = 0;
            this.DGTurmas.UseInternalPaging = false;

            this.ckbTurma.HeaderText = " ";
            this.ckbTurma.Name = "ckbTurma";
            this.ckbTurma.Width = 30;

            this.dgtTurma.AutoSizeMode = Gizmox.WebGUI.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dgtTurma.HeaderText = "Turmas";
            this.dgtTurma.Name = "dgtTurma";
            this.dgtTurma.ReadOnly = true;

            this.DGDisciplinas.AllowDrag = false;
            this.DGDisciplinas.AllowUserToAddRows = false;
            this.DGDisciplinas.ColumnHeadersHeightSizeMode = Gizmox.WebGUI.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.DGDisciplinas.Columns.AddRange(new Gizmox.WebGUI.Forms.DataGridViewColumn[] { this.ckbDisciplina, this.dgtDisciplina });
            this.DGDisciplinas.CustomTemplate = "TemporarioNovoStyle";
            this.DGDisciplinas.Location = new System.Drawing.Point(277, 27);
            this.DGDisciplinas.Name = "DGDisciplinas";
            this.DGDisciplinas.RowHeadersVisible = false;
            this.DGDisciplinas.RowTemplate.DefaultCellStyle.FormatProvider = new System.Globalization.CultureInfo("pt-PT");
            this.DGDisciplinas.Size = new System.Drawing.Size(473, 391);
            this.DGDisciplinas.TabIndex = 0;
            this.DGDisciplinas.UseInternalPaging = false;

            this.ckbDisciplina.HeaderText = " ";
            this.ckbDisciplina.Name = "ckbDisciplina";
            this.ckbDisciplina.Width = 30;

            this.dgtDisciplina.AutoSizeMode = Gizmox.WebGUI.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dgtDisciplina.HeaderText = "Disciplinas";
            this.dgtDisciplina.Name = "dgtDisciplina";
            this.dgtDisciplina.ReadOnly = true;

            this.btLimpar.CustomTemplate = "btSoTexto";
            this.btLimpar.Location = new System.Drawing.Point(581, 424);
            this.btLimpar.Name = "btLimpar";
            this.btLimpar.Size = new System.Drawing.Size(82, 23);
            this.btLimpar.TabIndex = 1;
            this.btLimpar.Text = "Limpar";
            this.btLimpar.Click += new System.EventHandler(this.btLimpar_Click);

            this.btFiltrar.CustomTemplate = "btSoTexto";
            this.btFiltrar.Location = new System.Drawing.Point(668, 424);
            this.btFiltrar.Name = "btFiltrar";
            this.btFiltrar.Size = new System.Drawing.Size(82, 23);
            this.btFiltrar.TabIndex = 1;
            this.btFiltrar.Text = "Filtrar";
            this.btFiltrar.Click += new System.EventHandler(this.btFiltrar_Click);

            this.ckbAllAnos.AutoSize = true;
            this.ckbAllAnos.Location = new System.Drawing.Point(17, 32);
            this.ckbAllAnos.Name = "ckbAllAnos";
            this.ckbAllAnos.Size = new System.Drawing.Size(15, 14);
            this.ckbAllAnos.TabIndex = 3;
            this.ckbAllAnos.CheckedChanged += new System.EventHandler(this.ckbAllAnos_CheckedChanged);

            this.ckbAllTurmas.AutoSize = true;
            this.ckbAllTurmas.Location = new System.Drawing.Point(129, 32);
            this.ckbAllTurmas.Name = "ckbAllTurmas";
            this.ckbAllTurmas.Size = new System.Drawing.Size(15, 14);
            this.ckbAllTurmas.TabIndex = 4;
            this.ckbAllTurmas.CheckedChanged += new System.EventHandler(this.ckbAllTurmas_CheckedChanged);

            this.ckbAllDisciplina.AutoSize = true;
            this.ckbAllDisciplina.Location = new System.Drawing.Point(285, 32);
            this.ckbAllDisciplina.Name = "ckbAllDisciplina";
            this.ckbAllDisciplina.Size = new System.Drawing.Size(15, 14);
            this.ckbAllDisciplina.TabIndex = 5;
            this.ckbAllDisciplina.CheckedChanged += new System.EventHandler(this.ckbAllDisciplina_CheckedChanged);

            this.linkTurmas.AutoSize = true;
            this.linkTurmas.ClientMode = false;
            this.linkTurmas.LinkColor = System.Drawing.Color.Blue;
            this.linkTurmas.Location = new System.Drawing.Point(126, 9);
            this.linkTurmas.Name = "linkTurmas";
            this.linkTurmas.Size = new System.Drawing.Size(53, 13);
            this.linkTurmas.TabIndex = 6;
            this.linkTurmas.TabStop = true;
            this.linkTurmas.Text = "Todas dos anos selecionados";
            this.linkTurmas.LinkClicked += new Gizmox.WebGUI.Forms.LinkLabelLinkClickedEventHandler(this.linkTurmas_LinkClicked);

            this.linkDisciplinas.AutoSize = true;
            this.linkDisciplinas.ClientMode = false;
            this.linkDisciplinas.LinkColor = System.Drawing.Color.Blue;
            this.linkDisciplinas.Location = new System.Drawing.Point(282, 9);
            this.linkDisciplinas.Name = "linkDisciplinas";
            this.linkDisciplinas.Size = new System.Drawing.Size(53, 13);
            this.linkDisciplinas.TabIndex = 6;
            this.linkDisciplinas.TabStop = true;
            this.linkDisciplinas.Text = "Todas das turmas selecionadas";
            this.linkDisciplinas.LinkClicked += new Gizmox.WebGUI.Forms.LinkLabelLinkClickedEventHandler(this.linkDisciplinas_LinkClicked);

            this.Controls.Add(this.linkDisciplinas);
            this.Controls.Add(this.linkTurmas);
            this.Controls.Add(this.ckbAllDisciplina);
            this.Controls.Add(this.ckbAllTurmas);
            this.Controls.Add(this.ckbAllAnos);
            this.Controls.Add(this.btFiltrar);
            this.Controls.Add(this.btLimpar);
            this.Controls.Add(this.DGDisciplinas);
            this.Controls.Add(this.DGTurmas);
            this.Controls.Add(this.DGAnos);
            this.CustomTemplate = "PopUpMove";
            this.FormBorderStyle = Gizmox.WebGUI.Forms.FormBorderStyle.FixedToolWindow;
            this.Size = new System.Drawing.Size(759, 456);
            this.Text = "Filtros avançados (carregar os dados e marcar/desmarcar critérios para filtrar pode demorar alguns segundos)";
            ((System.ComponentModel.ISupportInitialize)(this.DGAnos)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.DGTurmas)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.DGDisciplinas)).EndInit();
            this.ResumeLayout(false);
        }

        private Gizmox.WebGUI.Forms.DataGridView DGAnos;
        private Gizmox.WebGUI.Forms.DataGridViewCheckBoxColumn ckbAno;
        private Gizmox.WebGUI.Forms.DataGridViewTextBoxColumn dgtAno;
        private Gizmox.WebGUI.Forms.DataGridView DGTurmas;
        private Gizmox.WebGUI.Forms.DataGridViewCheckBoxColumn ckbTurma;
        private Gizmox.WebGUI.Forms.DataGridViewTextBoxColumn dgtTurma;
        private Gizmox.WebGUI.Forms.DataGridView DGDisciplinas;
        private Gizmox.WebGUI.Forms.DataGridViewCheckBoxColumn ckbDisciplina;
        private Gizmox.WebGUI.Forms.DataGridViewTextBoxColumn dgtDisciplina;
        private Gizmox.WebGUI.Forms.Button btLimpar;
        private Gizmox.WebGUI.Forms.Button btFiltrar;
        private Gizmox.WebGUI.Forms.CheckBox ckbAllAnos;
        private Gizmox.WebGUI.Forms.CheckBox ckbAllTurmas;
        private Gizmox.WebGUI.Forms.CheckBox ckbAllDisciplina;
        private Gizmox.WebGUI.Forms.LinkLabel linkTurmas;
        private Gizmox.WebGUI.Forms.LinkLabel linkDisciplinas;
    }
}
