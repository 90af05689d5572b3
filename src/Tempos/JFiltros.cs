/*
 * Popup for choosing which start times to filter by. Populate takes the view model and a callback,
 * copies the current selection and fills a grid with one checkbox row per start time. Ticking rows
 * or the select-all box edits the working copy, and Filtrar writes it back to the view model,
 * closes the form and then runs the callback. Handlers are unhooked while code itself changes
 * checkboxes, so those changes do not edit the list a second time.
 */
using EnsinoBasico;
using Gizmox.WebGUI.Common;
using Gizmox.WebGUI.Forms;
using InovarMais.Core.Extensions;
using InovarMais.Core.Web;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace EstatisticaFaltas.Tempos
{
    public class JFiltros : FormBase
    {
        public JFiltros()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set by Populate, which must run before the form is used.
        /// </summary>
        private EstatisticaTempoVM VM;
        private Action React;

        private IContainer components;
        private CheckBox ckbAllTempos;
        private DataGridView DGTempos;
        private DataGridViewCheckBoxColumn ckbTempo;
        private DataGridViewTextBoxColumn dgtTempo;
        private Button btFiltrar;

        public void Populate(EstatisticaTempoVM vm, Action filterAction)
        {
            VM = vm;
            React = filterAction;
            // Works on a copy, so unticking in the popup changes the view model's filter only when
            // Filtrar is pressed.
            this.lTemposEscolhidos = new List<string>(vm.currentFiltroTempo);
            this.Fill();
        }

        private List<String> lTemposEscolhidos { get; set; }

        private void Fill()
        {
            // Parar de ouvir os eventos, até preencher
            this.ckbAllTempos.CheckedChanged -= this.ckbAllTempos_CheckedChanged;
            this.DGTempos.CellValueChanged -= this.DGTempos_CellValueChanged;
            DGTempos.Rows.Clear();
            // With no prior selection, every time is ticked and added, so "no filter" becomes an
            // explicit full selection.
            var existFilter = lTemposEscolhidos.Any();
            foreach (var t in VM.GetAllTempos())
            {
                var isTempoChecked = true;
                if (existFilter)
                {
                    isTempoChecked = lTemposEscolhidos.Any(x => x == t);
                }
                else
                {
                    lTemposEscolhidos.Add(t);
                }

                var row = DGTempos.Rows.Add(new object[] { isTempoChecked, t });
                // The row Tag keeps the start time, so handlers read it without touching the text
                // cell.
                DGTempos.Rows[row].Tag = t;
            }
            // Volta a dar o registo
            this.DGTempos.CellValueChanged += this.DGTempos_CellValueChanged;
            // Ticks select-all only when every row is selected. This happens before its handler is
            // hooked again, so it does not trigger the toggle.
            if (lTemposEscolhidos.Count() == DGTempos.Rows.Count)
            {
                this.ckbAllTempos.Checked = true;
            }
            this.ckbAllTempos.CheckedChanged += this.ckbAllTempos_CheckedChanged;
        }

        private void DGTempos_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Takes the edited row from the event and the new value from its check cell.
            var tempo = (string)DGTempos.Rows[e.RowIndex].Tag;
            // A tick adds the time, and an untick removes one occurrence of it.
            if ((bool)DGTempos.Rows[e.RowIndex].Cells[this.ckbTempo.Index].Value)
            {
                this.lTemposEscolhidos.Add(tempo);
            }
            else
            {
                this.lTemposEscolhidos.Remove(tempo);
            }
        }

        private void ckbAllTempos_CheckedChanged(object sender, EventArgs e)
        {
            // Unhooks the row handler so the cell changes below do not add or remove the same time
            // again. The grid is hidden during the loop.
            this.DGTempos.CellValueChanged -= this.DGTempos_CellValueChanged;
            this.DGTempos.Visible = false;
            foreach (DataGridViewRow row in this.DGTempos.Rows)
            {
                // Changes only rows whose state differs, so times that are already ticked are not
                // added twice.
                if ((bool)row.Cells[this.ckbTempo.Index].Value != this.ckbAllTempos.Checked)
                {
                    row.Cells[this.ckbTempo.Index].Value = this.ckbAllTempos.Checked;
                    var tempo = (string)row.Tag;
                    if (this.ckbAllTempos.Checked)
                    {
                        this.lTemposEscolhidos.Add(tempo);
                    }
                    else
                    {
                        this.lTemposEscolhidos.Remove(tempo);
                    }
                }
            }
            this.DGTempos.Visible = true;
            this.DGTempos.CellValueChanged += this.DGTempos_CellValueChanged;
        }

        private void btFiltrar_Click(object sender, EventArgs e)
        {
            // Refuses an empty selection, because GetData treats an empty filter as showing all
            // data.
            if (!this.lTemposEscolhidos.Any())
            {
                MyMsg.W("Para poder mostrar informação, é necessário marcar um filtro.");
                return;
            }
            // Hands the working list over by reference, so the view model now holds this list.
            VM.currentFiltroTempo = this.lTemposEscolhidos;
            this.Close(); this.Dispose();
            // Runs the callback after closing, so it reads the new filter.
            React();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ckbAllTempos = new CheckBox();
            this.DGTempos = new DataGridView();
            this.ckbTempo = new DataGridViewCheckBoxColumn();
            this.dgtTempo = new DataGridViewTextBoxColumn();
            this.btFiltrar = new Button();
            ((ISupportInitialize)this.DGTempos).BeginInit();
            this.SuspendLayout();
            // 
            // ckbAllTempos
            // 
            this.ckbAllTempos.AutoSize = true;
            this.ckbAllTempos.Location = new Point(17, 15);
            this.ckbAllTempos.Name = "ckbAllTempos";
            this.ckbAllTempos.Size = new Size(15, 14);
            this.ckbAllTempos.TabIndex = 3;
            // 
            // DGTempos
            // 
            this.DGTempos.AllowDrag = false;
            this.DGTempos.AllowUserToAddRows = false;
            this.DGTempos.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.DGTempos.Columns.AddRange(new DataGridViewColumn[] {
                this.ckbTempo,
                this.dgtTempo});
            this.DGTempos.CustomTemplate = "TemporarioNovoStyle";
            this.DGTempos.Location = new Point(9, 9);
            this.DGTempos.Name = "DGTempos";
            this.DGTempos.RowHeadersVisible = false;
            this.DGTempos.RowTemplate.DefaultCellStyle.FormatProvider = new CultureInfo("pt-PT");
            this.DGTempos.Size = new Size(169, 391);
            this.DGTempos.TabIndex = 0;
            this.DGTempos.UseInternalPaging = false;
            // 
            // ckbTempo
            // 
            this.ckbTempo.HeaderText = " ";
            this.ckbTempo.Name = "ckbTempo";
            this.ckbTempo.Width = 30;
            // 
            // dgtTempo
            // 
            this.dgtTempo.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.dgtTempo.HeaderText = "Tempos";
            this.dgtTempo.Name = "dgtTempo";
            this.dgtTempo.ReadOnly = true;
            // 
            // btFiltrar
            // 
            this.btFiltrar.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btFiltrar.CustomTemplate = "btSoTexto";
            this.btFiltrar.Location = new Point(96, 409);
            this.btFiltrar.Name = "btFiltrar";
            this.btFiltrar.Size = new Size(82, 23);
            this.btFiltrar.TabIndex = 1;
            this.btFiltrar.Text = "Filtrar";
            this.btFiltrar.Click += new EventHandler(this.btFiltrar_Click);
            // 
            // JFiltros
            // 
            this.Controls.Add(this.btFiltrar);
            this.Controls.Add(this.ckbAllTempos);
            this.Controls.Add(this.DGTempos);
            this.CustomTemplate = "PopUpMove";
            this.FormBorderStyle = FormBorderStyle.Sizable;
            this.Size = new Size(187, 441);
            this.Text = "Filtros avançados";
            ((ISupportInitialize)this.DGTempos).EndInit();
            this.ResumeLayout(false);
        }
    }
}
