/*
 * Shows a yes/no popup and passes the answer to a callback registered through Populate. Clicking
 * print calls it with whether the yes option is checked, then closes and disposes the form.
 */
using System;
using Gizmox.WebGUI.Forms;
using InovarMais.Core.Web;

namespace EstatisticaFaltas.Alunos
{
    public class JDivisaoFaltasPorModulo : FormBase
    {
        #region Declaração

        private Action<bool> act;
        #endregion

        #region Metodos

        public JDivisaoFaltasPorModulo()
        {
            InitializeComponent();
        }

        public void Populate(Action<bool> dataSelect)
        {
            // A later call replaces the earlier callback; with none set, clicking print only
            // closes the form.
            act = dataSelect;
        }

        private void btImprimir_Click(object sender, EventArgs e)
        {
            // The no option starts checked, so an untouched form reports false.
            if (act != null)
                act(rBtnSim.Checked);

            Close();
            Dispose();
        }

        #endregion

        #region Cd
        private System.ComponentModel.IContainer components = null;
        private Gizmox.WebGUI.Forms.Button btImprimir;
        private GroupBox groupBox1;
        private RadioButton rbtnNao;
        private RadioButton rBtnSim;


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
            btImprimir = new Button();
            groupBox1 = new GroupBox();
            rBtnSim = new RadioButton();
            rbtnNao = new RadioButton();
            groupBox1.SuspendLayout();
            SuspendLayout();
            // 
            // btImprimir
            // 
            btImprimir.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btImprimir.CustomTemplate = "btSoTexto";
            btImprimir.Location = new System.Drawing.Point(151, 92);
            btImprimir.Name = "btImprimir";
            btImprimir.Size = new System.Drawing.Size(82, 23);
            btImprimir.TabIndex = 1;
            btImprimir.Text = "Imprimir";
            btImprimir.Click += btImprimir_Click;
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(rbtnNao);
            groupBox1.Controls.Add(rBtnSim);
            groupBox1.FlatStyle = FlatStyle.Flat;
            groupBox1.Location = new System.Drawing.Point(9, 9);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(224, 72);
            groupBox1.TabIndex = 2;
            groupBox1.TabStop = false;
            groupBox1.Text = "Divisão de faltas por módulo";
            // 
            // rBtnSim
            // 
            rBtnSim.AutoSize = true;
            rBtnSim.Location = new System.Drawing.Point(29, 33);
            rBtnSim.Name = "rBtnSim";
            rBtnSim.Size = new System.Drawing.Size(41, 17);
            rBtnSim.TabIndex = 0;
            rBtnSim.Text = "Sim";
            // 
            // rbtnNao
            // 
            rbtnNao.AutoSize = true;
            rbtnNao.Checked = true;
            rbtnNao.Location = new System.Drawing.Point(144, 33);
            rbtnNao.Name = "rbtnNao";
            rbtnNao.Size = new System.Drawing.Size(44, 17);
            rbtnNao.TabIndex = 0;
            rbtnNao.Text = "Não";
            // 
            // JDivisaoFaltasPorModulo
            // 
            Controls.Add(groupBox1);
            Controls.Add(btImprimir);
            CustomTemplate = "PopUpMove";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Size = new System.Drawing.Size(241, 124);
            Text = "Selecionar período";
            groupBox1.ResumeLayout(false);
            ResumeLayout(false);

        }
        #endregion
    }
}
