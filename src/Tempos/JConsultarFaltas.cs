/*
 * Popup that lists the absences of one time slot by day and then by class, colours each entry by
 * absence type, and offers an Excel download of the same records. Populate stores the list that
 * the Excel button exports, so it must run before that button is used.
 */
using EnsinoBasico;
using EstatisticaFaltas;
using Gizmox.WebGUI.Common;
using Gizmox.WebGUI.Forms;
using InovarMais.Core.Extensions;
using InovarMais.Core.Shared;
using InovarMais.Core.Web;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Info = EstatisticaFaltas.DataService.Info;

namespace EstatisticaFaltas.Tempos
{
    public class JConsultarFaltas : FormBase
    {
        private List<EstatisticaTempoVM.ViewObj.AlunoComFalta> myAlunos;

        private IContainer components;
        private HtmlBox htmlBox1;
        private Button btExcel1;
        private ToolTip toolTip1;

        public JConsultarFaltas()
        {
            InitializeComponent();
        }

        public void Populate(List<EstatisticaTempoVM.ViewObj.AlunoComFalta> alunos, string hora)
        {
            // The title also becomes the download file name, for example "Alunos com faltas 08:15
            // - 09:05.xlsx".
            this.Text = this.Text + " " + hora;
            this.myAlunos = alunos;
            // Groups by the Dia value and lists the days in ascending order.
            var lookup = alunos.ToLookup(x => x.Dia);
            var html = new List<string>();
            html.Add("<div style=\"font: normal normal 9pt Tahoma;\">");
            foreach (var dia in lookup.OrderBy(x => x.Key))
            {
                html.Add("<label><b>" + dia.Key.To_ddmmyyyy_ZeroPadded() + "</b></label>");
                html.Add("<br />");
                html.Add("<br />");
                // Within a day, groups by class and year id and orders them by IdAno, then Turma,
                // so classes of the same year stay together.
                foreach (var ano in dia.ToLookup(x => new { x.Turma, x.IdAno }).OrderBy(x => x.Key.IdAno).ThenBy(x => x.Key.Turma))
                {
                    // Setar a turma
                    html.Add("<label><b>" + ano.Key.Turma + ":</b></label>");
                    html.Add("<br />");
                    // Listar falta por aluno na respetiva turma
                    foreach (var aluno in ano)
                    {
                        var cor = "blue";
                        // Red marks FI and FD, green marks FJ, and every other type stays blue.
                        if (aluno.TipoFalta == Info.TipoFalta.FI || aluno.TipoFalta == Info.TipoFalta.FD)
                        {
                            cor = "red";
                        }
                        if (aluno.TipoFalta == Info.TipoFalta.FJ)
                        {
                            cor = "green";
                        }
                        // Each line reads like "123 - Name (FI)", with the type shown in bold in
                        // its colour.
                        html.Add("<label>" + aluno.Processo + " - " + aluno.Aluno + " <b style=\"color: " + cor + "\">(" + aluno.TipoFalta.ToString() + ")</b></label>");
                        html.Add("<br />");
                    }
                    html.Add("<br />");
                }
                html.Add("<br />");
            }
            html.Add("</div>");
            this.htmlBox1.Html = string.Join("", html);
        }

        private void btExcel1_Click(object sender, System.EventArgs e)
        {
            // Exports the list stored by Populate and names the file after the form title.
            SendFile(ExportadorExcel.Export(this.myAlunos), this.Text + ".xlsx", DownloadContentType.Excel);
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
            this.htmlBox1 = new HtmlBox();
            this.btExcel1 = new Button();
            this.toolTip1 = new ToolTip();
            this.SuspendLayout();
            // 
            // htmlBox1
            // 
            this.htmlBox1.ContentType = "text/html";
            this.htmlBox1.Dock = DockStyle.Top;
            this.htmlBox1.Expires = -1;
            this.htmlBox1.Html = "<HTML>No content.</HTML>";
            this.htmlBox1.Location = new Point(0, 0);
            this.htmlBox1.Name = "htmlBox1";
            this.htmlBox1.Padding = new Padding(10);
            this.htmlBox1.Size = new Size(419, 466);
            this.htmlBox1.TabIndex = 0;
            // 
            // btExcel1
            // 
            this.btExcel1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btExcel1.CustomTemplate = "BtReportExcel_Style";
            this.btExcel1.Location = new Point(380, 9);
            this.btExcel1.Name = "btExcel1";
            this.btExcel1.Size = new Size(20, 20);
            this.btExcel1.TabIndex = 1;
            this.btExcel1.Text = "button1";
            this.toolTip1.SetToolTip(this.btExcel1, "Descarregar Excel");
            this.btExcel1.Click += new EventHandler(this.btExcel1_Click);
            // 
            // JConsultarFaltas
            // 
            this.Controls.Add(this.btExcel1);
            this.Controls.Add(this.htmlBox1);
            this.CustomTemplate = "PopUpMove";
            this.FormBorderStyle = FormBorderStyle.Sizable;
            this.Size = new Size(419, 466);
            this.Text = "Alunos com faltas";
            this.ResumeLayout(false);
        }
    }
}
