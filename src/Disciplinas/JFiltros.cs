/*
 * Shows a pop-up where the user ticks school years, classes and subjects in three checkbox grids,
 * and passes the chosen filter back to an EstatisticaDisciplinaVM. Populate must run first: it
 * copies the view model's current filter lists into three working lists, fills the grids from them
 * and sets the three "all" checkboxes. From then on every handler keeps each working list in step
 * with the ticked rows of its grid, detaching the relevant change handlers while it writes cells
 * or checkboxes from code. The two links push a selection forward, from years to classes and from
 * classes or years to subjects. Filtrar hands the working lists to the view model, while Limpar
 * empties the view model's lists; both then close the form and run the callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EstatisticaFaltas.Disciplinas
{
    public partial class JFiltros : InovarMais.Core.Web.FormBase
    {
        /// <summary>
        /// Working selection of years. Each checked row in DGAnos has its Tag item in this list,
        /// and the view model sees it only after Filtrar.
        /// </summary>
        private List<EstatisticaDisciplinaVM.Ano> lAnosEscolhidos { get; set; }

        private List<EstatisticaDisciplinaVM.Turma> lTurmasEscolhidos { get; set; }

        private List<EstatisticaDisciplinaVM.Disciplina> lDisciplinasEscolhidos { get; set; }

        /// <summary>
        /// View model that supplies every grid row through its GetAll methods, and whose
        /// currentFiltro lists are read in Populate and replaced or cleared on closing.
        /// </summary>
        private EstatisticaDisciplinaVM VM;

        /// <summary>
        /// Callback supplied by the caller, run after the form has closed through either button.
        /// </summary>
        private Action React;

        public JFiltros()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must be called before the form is used, because every handler relies on VM, React and
        /// the three lists set here. The lists are copies, so ticking rows does not change the view
        /// model until Filtrar. Fill runs before ManageCkbAll because the "all" boxes compare list
        /// counts with grid row counts.
        /// </summary>
        public void Populate(EstatisticaDisciplinaVM vm, Action filterAction)
        {
            VM = vm;
            React = filterAction;

            lAnosEscolhidos = new List<EstatisticaDisciplinaVM.Ano>(vm.currentFiltroAnos);
            lTurmasEscolhidos = new List<EstatisticaDisciplinaVM.Turma>(vm.currentFiltroTurmas);
            lDisciplinasEscolhidos = new List<EstatisticaDisciplinaVM.Disciplina>(vm.currentFiltroDisciplinas);

            Fill();

            ManageCkbAll();
        }

        private void ManageCkbAll()
        {
            ckbAllAnos.CheckedChanged -= ckbAllAnos_CheckedChanged;
            ckbAllTurmas.CheckedChanged -= ckbAllTurmas_CheckedChanged;
            ckbAllDisciplina.CheckedChanged -= ckbAllDisciplina_CheckedChanged;

            // Each header box is checked only when every row of its grid is chosen, e.g. 4 of 5
            // years gives false. The handlers are detached above because otherwise this assignment
            // would fire the bulk handler and tick or untick every row.
            ckbAllAnos.Checked = lAnosEscolhidos.Count() == DGAnos.Rows.Count;
            ckbAllTurmas.Checked = lTurmasEscolhidos.Count() == DGTurmas.Rows.Count;
            ckbAllDisciplina.Checked = lDisciplinasEscolhidos.Count() == DGDisciplinas.Rows.Count;

            ckbAllAnos.CheckedChanged += ckbAllAnos_CheckedChanged;
            ckbAllTurmas.CheckedChanged += ckbAllTurmas_CheckedChanged;
            ckbAllDisciplina.CheckedChanged += ckbAllDisciplina_CheckedChanged;
        }

        /// <summary>
        /// Rebuilds all three grids from the view model. An empty saved list means "no filter", so
        /// every row starts checked and every item is added to the list. For example, with no saved
        /// classes and three classes in the view model, all three rows are ticked and the list ends
        /// with three items. Cell handlers stay detached while the rows are added.
        /// </summary>
        private void Fill()
        {
            DGAnos.CellValueChanged -= DGAnos_CellValueChanged;
            DGTurmas.CellValueChanged -= DGTurmas_CellValueChanged;
            DGDisciplinas.CellValueChanged -= DGDisciplinas_CellValueChanged;

            DGAnos.Rows.Clear();
            bool temAnos = lAnosEscolhidos.Any();
            foreach (var item in VM.GetAllAnos())
            {
                bool isChecked = true;
                if (temAnos)
                {
                    isChecked = lAnosEscolhidos.Any(x => x.IdAno == item.IdAno);
                }
                else
                {
                    lAnosEscolhidos.Add(item);
                }

                var index = DGAnos.Rows.Add(new object[] { isChecked, item.Nome });
                DGAnos.Rows[index].Tag = item;
            }

            DGTurmas.Rows.Clear();
            bool temTurmas = lTurmasEscolhidos.Any();
            foreach (var item in VM.GetAllTurmas())
            {
                bool isChecked = true;
                if (temTurmas)
                {
                    // A class is identified by IdTurma together with App, so two classes that
                    // share an IdTurma but differ in App are separate rows.
                    isChecked = lTurmasEscolhidos.Any(x => x.IdTurma == item.IdTurma && x.App == item.App);
                }
                else
                {
                    lTurmasEscolhidos.Add(item);
                }

                var index = DGTurmas.Rows.Add(new object[] { isChecked, item.Nome });
                DGTurmas.Rows[index].Tag = item;
            }

            DGDisciplinas.Rows.Clear();
            bool temDisciplinas = lDisciplinasEscolhidos.Any();
            foreach (var item in VM.GetAllDisciplinas())
            {
                bool isChecked = true;
                if (temDisciplinas)
                {
                    isChecked = lDisciplinasEscolhidos.Any(x => x.IdDisciplina == item.IdDisciplina);
                }
                else
                {
                    lDisciplinasEscolhidos.Add(item);
                }

                var index = DGDisciplinas.Rows.Add(new object[] { isChecked, item.Nome });
                DGDisciplinas.Rows[index].Tag = item;
            }

            DGAnos.CellValueChanged += DGAnos_CellValueChanged;
            DGTurmas.CellValueChanged += DGTurmas_CellValueChanged;
            DGDisciplinas.CellValueChanged += DGDisciplinas_CellValueChanged;
        }

        /// <summary>
        /// Runs after the user toggles a row. The row's Tag holds the year item and the checkbox
        /// cell already holds the new value, so a tick adds the item and an untick removes every
        /// entry with that IdAno. The "all" box is then recomputed.
        /// </summary>
        private void DGAnos_CellValueChanged(object sender, Gizmox.WebGUI.Forms.DataGridViewCellEventArgs e)
        {
            EstatisticaDisciplinaVM.Ano ano = (EstatisticaDisciplinaVM.Ano)DGAnos.Rows[e.RowIndex].Tag;
            if ((bool)DGAnos.Rows[e.RowIndex].Cells[ckbAno.Index].Value)
            {
                lAnosEscolhidos.Add(ano);
            }
            else
            {
                lAnosEscolhidos.RemoveAll(x => x.IdAno == ano.IdAno);
            }

            ManageCkbAll();
        }

        /// <summary>
        /// Same as the year handler, but removal matches on both IdTurma and App, the pair that
        /// identifies a class.
        /// </summary>
        private void DGTurmas_CellValueChanged(object sender, Gizmox.WebGUI.Forms.DataGridViewCellEventArgs e)
        {
            EstatisticaDisciplinaVM.Turma turma = (EstatisticaDisciplinaVM.Turma)DGTurmas.Rows[e.RowIndex].Tag;
            if ((bool)DGTurmas.Rows[e.RowIndex].Cells[ckbTurma.Index].Value)
            {
                lTurmasEscolhidos.Add(turma);
            }
            else
            {
                lTurmasEscolhidos.RemoveAll(x => x.IdTurma == turma.IdTurma && x.App == turma.App);
            }

            ManageCkbAll();
        }

        /// <summary>
        /// Same as the year handler, keyed on IdDisciplina.
        /// </summary>
        private void DGDisciplinas_CellValueChanged(object sender, Gizmox.WebGUI.Forms.DataGridViewCellEventArgs e)
        {
            EstatisticaDisciplinaVM.Disciplina disciplina = (EstatisticaDisciplinaVM.Disciplina)DGDisciplinas.Rows[e.RowIndex].Tag;
            if ((bool)DGDisciplinas.Rows[e.RowIndex].Cells[ckbDisciplina.Index].Value)
            {
                lDisciplinasEscolhidos.Add(disciplina);
            }
            else
            {
                lDisciplinasEscolhidos.RemoveAll(x => x.IdDisciplina == disciplina.IdDisciplina);
            }

            ManageCkbAll();
        }

        private void ManageAnos(bool fromDisciplinas)
        {
            DGAnos.CellValueChanged -= DGAnos_CellValueChanged;
            DGAnos.Visible = false;

            var anos = lTurmasEscolhidos.Select(x => x.IdAno).ToList();
            if (fromDisciplinas)
            {
                anos = lDisciplinasEscolhidos.SelectMany(x => x.IdsAno).ToList();
            }

            foreach (Gizmox.WebGUI.Forms.DataGridViewRow row in DGAnos.Rows)
            {
                var ano = (EstatisticaDisciplinaVM.Ano)row.Tag;
                var previous = (bool)row.Cells[ckbAno.Index].Value;
                row.Cells[ckbAno.Index].Value = anos.Contains(ano.IdAno);
                var current = (bool)row.Cells[ckbAno.Index].Value;
                if (previous != current)
                {
                    if (!current)
                    {
                        lAnosEscolhidos.RemoveAll(x => x.IdAno == ano.IdAno);
                    }
                    else
                    {
                        lAnosEscolhidos.Add(ano);
                    }
                }
            }

            DGAnos.Visible = true;
            DGAnos.CellValueChanged += DGAnos_CellValueChanged;
        }

        /// <summary>
        /// Reached from the classes link. Ticks exactly the classes whose IdAno is among the chosen
        /// years and unticks the rest, changing the list only for rows whose state flips. For
        /// example, with only year 7 chosen, a ticked class of year 8 is unticked and removed,
        /// while an already ticked class of year 7 is left alone and is not added again.
        /// </summary>
        private void ManageTurmas()
        {
            DGTurmas.CellValueChanged -= DGTurmas_CellValueChanged;
            DGTurmas.Visible = false;

            var anosSelected = lAnosEscolhidos.Select(x => x.IdAno).ToList();
            foreach (Gizmox.WebGUI.Forms.DataGridViewRow row in DGTurmas.Rows)
            {
                var turma = (EstatisticaDisciplinaVM.Turma)row.Tag;
                var previous = (bool)row.Cells[ckbTurma.Index].Value;
                row.Cells[ckbTurma.Index].Value = anosSelected.Contains(turma.IdAno);
                var current = (bool)row.Cells[ckbTurma.Index].Value;
                if (previous != current)
                {
                    if (!current)
                    {
                        lTurmasEscolhidos.RemoveAll(x => x.IdTurma == turma.IdTurma && x.App == turma.App);
                    }
                    else
                    {
                        lTurmasEscolhidos.Add(turma);
                    }
                }
            }

            DGTurmas.Visible = true;
            DGTurmas.CellValueChanged += DGTurmas_CellValueChanged;

            ManageCkbAll();
        }

        /// <summary>
        /// Reached from the subjects link. A subject ends up ticked if it shares at least one class
        /// id or one year id with the current selection. For example, a subject with IdsTurma {12}
        /// and IdsAno {9} is ticked when class 12 is chosen, even if only year 7 is chosen. Only
        /// rows whose state flips change the list.
        /// </summary>
        private void ManageDisciplinas()
        {
            DGDisciplinas.CellValueChanged -= DGDisciplinas_CellValueChanged;
            DGDisciplinas.Visible = false;

            // Only IdTurma is collected here, without App, because the subject's IdsTurma holds
            // plain class ids.
            var turmasSelected = lTurmasEscolhidos.Select(x => x.IdTurma).ToList();
            var anosSelected = lAnosEscolhidos.Select(x => x.IdAno).ToList();
            foreach (Gizmox.WebGUI.Forms.DataGridViewRow row in DGDisciplinas.Rows)
            {
                var disciplina = (EstatisticaDisciplinaVM.Disciplina)row.Tag;
                var previous = (bool)row.Cells[ckbDisciplina.Index].Value;
                var contemTurmas = turmasSelected.Intersect(disciplina.IdsTurma).Any();
                var contemAnos = anosSelected.Intersect(disciplina.IdsAno).Any();
                row.Cells[ckbDisciplina.Index].Value = contemTurmas || contemAnos;
                var current = (bool)row.Cells[ckbDisciplina.Index].Value;
                if (previous != current)
                {
                    if (!current)
                    {
                        lDisciplinasEscolhidos.RemoveAll(x => x.IdDisciplina == disciplina.IdDisciplina);
                    }
                    else
                    {
                        lDisciplinasEscolhidos.Add(disciplina);
                    }
                }
            }

            DGDisciplinas.Visible = true;
            DGDisciplinas.CellValueChanged += DGDisciplinas_CellValueChanged;

            ManageCkbAll();
        }

        /// <summary>
        /// Clears the view model's lists in place rather than copying the working lists into it. A
        /// later Populate therefore sees empty lists, and Fill ticks every row again.
        /// </summary>
        private void btLimpar_Click(object sender, EventArgs e)
        {
            VM.currentFiltroAnos.Clear();
            VM.currentFiltroTurmas.Clear();
            VM.currentFiltroDisciplinas.Clear();

            Close();
            Dispose();

            React();
        }

        private void btFiltrar_Click(object sender, EventArgs e)
        {
            // Refuses to close while all three lists are empty and shows a warning instead, so the
            // view model never receives an empty filter from this button.
            if (!lAnosEscolhidos.Any()
                && !lTurmasEscolhidos.Any()
                && !lDisciplinasEscolhidos.Any())
            {
                EnsinoBasico.MyMsg.W("Para poder mostrar informação, é necessário marcar um filtro.");
                return;
            }

            // The working lists themselves are assigned, so the view model now holds the same list
            // instances that this form has been editing.
            VM.currentFiltroAnos = lAnosEscolhidos;
            VM.currentFiltroTurmas = lTurmasEscolhidos;
            VM.currentFiltroDisciplinas = lDisciplinasEscolhidos;

            Close();
            Dispose();

            React();
        }

        /// <summary>
        /// Runs when the user toggles the years header box. It sets every row to the header's
        /// state, changing only rows that differ, so an item is added only when its row was
        /// unticked and no duplicates appear. The cell handler is detached so these writes do not
        /// also pass through DGAnos_CellValueChanged and add or remove items twice.
        /// </summary>
        private void ckbAllAnos_CheckedChanged(object sender, EventArgs e)
        {
            DGAnos.CellValueChanged -= DGAnos_CellValueChanged;
            DGAnos.Visible = false;
            foreach (Gizmox.WebGUI.Forms.DataGridViewRow row in DGAnos.Rows)
            {
                if ((bool)row.Cells[ckbAno.Index].Value != ckbAllAnos.Checked)
                {
                    row.Cells[ckbAno.Index].Value = ckbAllAnos.Checked;
                    EstatisticaDisciplinaVM.Ano ano = (EstatisticaDisciplinaVM.Ano)row.Tag;
                    if (ckbAllAnos.Checked)
                    {
                        lAnosEscolhidos.Add(ano);
                    }
                    else
                    {
                        lAnosEscolhidos.RemoveAll(x => x.IdAno == ano.IdAno);
                    }
                }
            }

            // Resyncs the header boxes of all three grids from the list counts, with their
            // handlers detached.
            ManageCkbAll();
            DGAnos.Visible = true;
            DGAnos.CellValueChanged += DGAnos_CellValueChanged;
        }

        /// <summary>
        /// Bulk toggle for classes, following the same steps as the years version. Removal matches
        /// on IdTurma and App.
        /// </summary>
        private void ckbAllTurmas_CheckedChanged(object sender, EventArgs e)
        {
            DGTurmas.CellValueChanged -= DGTurmas_CellValueChanged;
            DGTurmas.Visible = false;
            foreach (Gizmox.WebGUI.Forms.DataGridViewRow row in DGTurmas.Rows)
            {
                if ((bool)row.Cells[ckbTurma.Index].Value != ckbAllTurmas.Checked)
                {
                    row.Cells[ckbTurma.Index].Value = ckbAllTurmas.Checked;
                    EstatisticaDisciplinaVM.Turma turma = (EstatisticaDisciplinaVM.Turma)row.Tag;
                    if (ckbAllTurmas.Checked)
                    {
                        lTurmasEscolhidos.Add(turma);
                    }
                    else
                    {
                        lTurmasEscolhidos.RemoveAll(x => x.IdTurma == turma.IdTurma && x.App == turma.App);
                    }
                }
            }

            ManageCkbAll();
            DGTurmas.Visible = true;
            DGTurmas.CellValueChanged += DGTurmas_CellValueChanged;
        }

        /// <summary>
        /// Bulk toggle for subjects, following the same steps as the years version, but here the
        /// header boxes are resynced only after the cell handler has been reattached.
        /// </summary>
        private void ckbAllDisciplina_CheckedChanged(object sender, EventArgs e)
        {
            DGDisciplinas.CellValueChanged -= DGDisciplinas_CellValueChanged;
            DGDisciplinas.Visible = false;
            foreach (Gizmox.WebGUI.Forms.DataGridViewRow row in DGDisciplinas.Rows)
            {
                if ((bool)row.Cells[ckbDisciplina.Index].Value != ckbAllDisciplina.Checked)
                {
                    row.Cells[ckbDisciplina.Index].Value = ckbAllDisciplina.Checked;
                    EstatisticaDisciplinaVM.Disciplina disciplina = (EstatisticaDisciplinaVM.Disciplina)row.Tag;
                    if (ckbAllDisciplina.Checked)
                    {
                        lDisciplinasEscolhidos.Add(disciplina);
                    }
                    else
                    {
                        lDisciplinasEscolhidos.RemoveAll(x => x.IdDisciplina == disciplina.IdDisciplina);
                    }
                }
            }

            DGDisciplinas.Visible = true;
            DGDisciplinas.CellValueChanged += DGDisciplinas_CellValueChanged;
            ManageCkbAll();
        }

        /// <summary>
        /// Propagates the chosen years into the class grid on request, replacing any manual class
        /// ticks that do not fit the chosen years.
        /// </summary>
        private void linkTurmas_LinkClicked(object sender, Gizmox.WebGUI.Forms.LinkLabelLinkClickedEventArgs e)
        {
            ManageTurmas();
        }

        /// <summary>
        /// Propagates the chosen classes and years into the subject grid on request, replacing any
        /// manual subject ticks.
        /// </summary>
        private void linkDisciplinas_LinkClicked(object sender, Gizmox.WebGUI.Forms.LinkLabelLinkClickedEventArgs e)
        {
            ManageDisciplinas();
        }
    }
}
