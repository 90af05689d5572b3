/*
 * Drives EstatisticaDisciplinaVM and its JFiltros window over a small shared data set. The tests
 * tick the year, class and subject grids, use the all boxes and the links that carry ticks from
 * years to classes and from classes to subjects. They then check the filtered rows and the filter
 * summaries. The constructor empties the static Bd store, seeds four absences and loads the month,
 * and Abrir opens the window with a callback that records it was called.
 */
using EstatisticaFaltas.Disciplinas;
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EstatisticaFaltas.Tests
{
    /// <summary>
    /// The assembly attribute above makes the test classes run one at a time, which they need
    /// because each constructor clears and reseeds the static Bd store.
    /// </summary>
    public class DisciplinasTest
    {
        private readonly EstatisticaDisciplinaVM vm = new EstatisticaDisciplinaVM();
        private bool chamado;

        public DisciplinasTest()
        {
            Bd.Limpar();
            Bd.Falta(1, 7, 1, "A", 1, "Matemática", 1, "Ana", 1, new DateTime(2026, 10, 5));
            Bd.Falta(2, 7, 1, "A", 2, "Português", 1, "Ana", 4, new DateTime(2026, 10, 6));
            Bd.Falta(3, 8, 2, "B", 1, "Matemática", 2, "Rui", 3, new DateTime(2026, 10, 7));
            // The vocational class has the main class 8.º B's id: only App tells them apart.
            Bd.FaltaProfissional(1, 10, 2, "P", 7, "Eletrónica", 3, "Eva", 1, new DateTime(2026, 10, 7), 1);
            vm.LoadData(new DateTime(2026, 10, 1), new DateTime(2026, 10, 31));
        }

        private JFiltros Abrir()
        {
            var form = new JFiltros();
            form.Populate(vm, () => chamado = true);
            form.Show();
            // Lets the shown window handle its pending messages before the test reads or ticks its
            // grids.
            Application.DoEvents();
            return form;
        }

        [Fact]
        public void FiltrarNaJanelaFiltraGetData()
        {
            var form = Abrir();
            Ui.Tick(form, "DGAnos", 1);
            // A tick that reaches the grid while another row is current.
            Ui.Get<DataGridView>(form, "DGDisciplinas").Rows[1].Cells[0].Value = false;
            Ui.Press(form, "btFiltrar");

            Assert.True(chamado);
            Assert.True(form.IsDisposed);
            // 10.º P Eletrónica stays even though its class id is 8.º B's, so unticking 8.º does
            // not drop it.
            Assert.Equal(new[] { "10.º P Eletrónica 1 0", "7.º A Português 0 1" },
                vm.GetData().Select(x => $"{x.Turma} {x.Disciplina} {x.FI} {x.FJ}"));
            // The FI total is 1 because the Português absence is an FJ.
            Assert.Equal(1, vm.GetTotal().FI);
            Assert.Equal("Filtros ativos: 7.º; 10.º; Todas as turmas; Eletrónica; Português", vm.GetCurrentFilters());
        }

        [Fact]
        public void JanelaAbreTudoMarcadoEOsLinksSeguemOsAnos()
        {
            var form = Abrir();
            Assert.Equal(new[] { true, true, true }, Ui.Ticks(form, "DGTurmas"));
            Assert.True(Ui.Get<CheckBox>(form, "ckbAllDisciplina").Checked);

            Ui.Tick(form, "DGAnos", 0);
            Assert.False(Ui.Get<CheckBox>(form, "ckbAllAnos").Checked);
            Ui.ClickLink(form, "linkTurmas");
            // The class link unticks 7.º A, the only class of the unticked year, and clears the
            // all-classes box.
            Assert.Equal(new[] { false, true, true }, Ui.Ticks(form, "DGTurmas"));
            Assert.False(Ui.Get<CheckBox>(form, "ckbAllTurmas").Checked);
            // Português is only in 7.º A; Matemática is in 8.º B too.
            Ui.ClickLink(form, "linkDisciplinas");
            Assert.Equal(new[] { true, true, false }, Ui.Ticks(form, "DGDisciplinas"));

            Ui.Get<CheckBox>(form, "ckbAllDisciplina").Checked = true;
            Assert.Equal(new[] { true, true, true }, Ui.Ticks(form, "DGDisciplinas"));
            // Setting each all box on and then off leaves its grid fully unticked.
            foreach (var box in new[] { "ckbAllAnos", "ckbAllTurmas", "ckbAllDisciplina" })
            {
                Ui.Get<CheckBox>(form, box).Checked = true;
                Ui.Get<CheckBox>(form, box).Checked = false;
            }
            Assert.Equal(new[] { false, false, false }, Ui.Ticks(form, "DGDisciplinas"));
            Ui.Press(form, "btFiltrar");

            // With nothing ticked the window warns, stays open and does not call back.
            Assert.Equal("Para poder mostrar informação, é necessário marcar um filtro.", Ui.Aviso());
            Assert.False(form.IsDisposed);
            Assert.False(chamado);
            // Ticking only 10.º P is enough; the empty year and subject lists then set no limit.
            Ui.Tick(form, "DGTurmas", 2);
            Ui.Press(form, "btFiltrar");
            Assert.Equal(new[] { "10.º P Eletrónica 1 0" }, vm.GetData().Select(x => $"{x.Turma} {x.Disciplina} {x.FI} {x.FJ}"));
        }

        [Fact]
        public void LimparEsvaziaOsFiltros()
        {
            vm.currentFiltroAnos.Add(vm.GetAllAnos()[1]);
            var form = Abrir();
            // A filter set before opening shows as the only tick, with the all box clear.
            Assert.Equal(new[] { false, true, false }, Ui.Ticks(form, "DGAnos"));
            Assert.False(Ui.Get<CheckBox>(form, "ckbAllAnos").Checked);
            Ui.Press(form, "btLimpar");

            Assert.True(chamado);
            Assert.True(form.IsDisposed);
            Assert.Empty(vm.currentFiltroAnos);
            // Limpar empties the filters, calls back and closes the window, so all 4 rows return.
            Assert.Equal(4, vm.GetData().Count);
        }

        [Fact]
        public void FiltrosDescritos()
        {
            Assert.Equal("Todos os dados", vm.GetCurrentFilters());
            Assert.Contains("<label><b>Todos os dados</b></label>", vm.GetCurrentFiltersHtml());

            // Index 2 of the classes is 10.º P. The HTML names the chosen class and says "all" for
            // the lists left empty.
            vm.currentFiltroTurmas.Add(vm.GetAllTurmas()[2]);
            Assert.Equal("Filtros ativos: 10.º P", vm.GetCurrentFilters());
            var html = vm.GetCurrentFiltersHtml();
            Assert.Contains("<label><b>Turmas:</b></label><br /> <label> - 10.º P</label>", html);
            Assert.Contains("<label><b>Todos os anos</b></label>", html);
            Assert.Contains("<br /> <label><b>Todas as disciplinas</b></label>", html);
            Assert.Equal(new[] { "10.º P Eletrónica 1 0" }, vm.GetData().Select(x => $"{x.Turma} {x.Disciplina} {x.FI} {x.FJ}"));

            // Eight long subject names overflow the text summary, which is cut to 163 characters
            // ending in "...".
            vm.currentFiltroDisciplinas.AddRange(Enumerable.Range(1, 8).Select(i => new EstatisticaDisciplinaVM.Disciplina { Nome = "Disciplina de nome comprido " + i }));
            var texto = vm.GetCurrentFilters();
            Assert.Equal(163, texto.Length);
            Assert.EndsWith("...", texto);
        }
    }
}
