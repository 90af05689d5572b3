/*
 * Checks EstatisticaTempoVM, which groups absences by lesson time. It also checks its JFiltros
 * window for picking start times, and JConsultarFaltas, which lists who was absent and exports the
 * list to Excel. The constructor reseeds the static Bd store with lessons at three start times,
 * one of them in the vocational database. Two of the 9:00 lessons share the end time 9:50 and one
 * runs to 10:40. Rows are keyed by start and end time, while the filter and GetAllTempos use only
 * the start time.
 */
using EstatisticaFaltas.Tempos;
using MiniExcelLibs;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace EstatisticaFaltas.Tests
{
    public class TemposTest
    {
        private readonly EstatisticaTempoVM vm = new EstatisticaTempoVM();
        private bool chamado;

        public TemposTest()
        {
            Bd.Limpar();
            Bd.Falta(1, 8, 2, "B", 1, "Matemática", 2, "Bruno", 4, new DateTime(2026, 10, 5), "9:00", "9:50");
            Bd.Falta(2, 7, 1, "A", 1, "Matemática", 1, "Ana", 1, new DateTime(2026, 10, 5), "9:00", "9:50");
            Bd.Falta(3, 7, 1, "A", 2, "Português", 1, "Ana", 2, new DateTime(2026, 10, 5), "9:00", "9:50");
            Bd.Falta(4, 7, 1, "A", 1, "Matemática", 1, "Ana", 3, new DateTime(2026, 10, 6), "9:00", "10:40");
            Bd.Falta(5, 7, 1, "A", 1, "Matemática", 1, "Ana", 1, new DateTime(2026, 10, 6), "10:00", "10:50");
            Bd.FaltaProfissional(1, 10, 5, "P", 8, "Eletrónica", 3, "Eva", 1, new DateTime(2026, 10, 5), 4, "M1", "14:00", "14:50");
            vm.LoadData(new DateTime(2026, 10, 1), new DateTime(2026, 10, 31));
        }

        private JFiltros Abrir()
        {
            var form = new JFiltros();
            form.Populate(vm, () => chamado = true);
            form.Show();
            Application.DoEvents();
            return form;
        }

        [Fact]
        public void EstatisticaPorTempo()
        {
            Assert.Equal(new[] { "9:00", "10:00", "14:00" }, vm.GetAllTempos());
            var linhas = vm.GetData();
            // The three 9:00 - 9:50 absences of different types fall into one row. The 9:00 -
            // 10:40 lesson gets its own row with no FI, FJ or FM.
            Assert.Equal(new[] { "9:00 - 9:50 1 1 1", "9:00 - 10:40 0 0 0", "10:00 - 10:50 1 0 0", "14:00 - 14:50 1 0 0" },
                linhas.Select(x => $"{x.Tempo} {x.FI} {x.FJ} {x.FM}"));
            // QuemFaltou keeps each student absence of the row; it is sorted here because its own
            // order is not checked.
            Assert.Equal(new[] { "101 Ana 7.º A FI 05/10", "101 Ana 7.º A FM 05/10", "102 Bruno 8.º B FJ 05/10" },
                linhas[0].QuemFaltou.Select(x => $"{x.Processo} {x.Aluno} {x.Turma} {x.TipoFalta} {x.Dia:dd/MM}").OrderBy(x => x));
            Assert.Equal(3, vm.GetTotal().FI);

            vm.currentFiltroTempo.Add("9:00");
            // Filtering on 9:00 keeps both rows that start then, and the FI total drops to the
            // single FI in 9:00 - 9:50.
            Assert.Equal(new[] { "9:00 - 9:50", "9:00 - 10:40" }, vm.GetData().Select(x => x.Tempo));
            Assert.Equal(1, vm.GetTotal().FI);
            Assert.Equal("Filtros ativos: 9:00", vm.GetCurrentFilters());
            Assert.Contains("<label><b>Tempos:</b></label><br /> <label> - 9:00</label>", vm.GetCurrentFiltersHtml());
        }

        [Fact]
        public void JanelaDeTemposFiltra()
        {
            var form = Abrir();
            Assert.Equal(new[] { true, true, true }, Ui.Ticks(form, "DGTempos"));
            Assert.True(Ui.Get<CheckBox>(form, "ckbAllTempos").Checked);

            Ui.Tick(form, "DGTempos", 0);
            // A tick that reaches the grid after the user has moved on: row 1 changes while row 0
            // is current.
            Ui.Get<DataGridView>(form, "DGTempos").Rows[1].Cells[0].Value = false;
            Ui.Press(form, "btFiltrar");

            Assert.True(chamado);
            Assert.True(form.IsDisposed);
            // After both 9:00 and 10:00 are unticked, only 14:00 is left in the filter list.
            Assert.Equal(new[] { "14:00" }, vm.currentFiltroTempo);
            Assert.Equal(new[] { "14:00 - 14:50" }, vm.GetData().Select(x => x.Tempo));
        }

        [Fact]
        public void JanelaDeTemposAvisaSemTempos()
        {
            vm.currentFiltroTempo.Add("14:00");
            var form = Abrir();
            // The preset 14:00 filter opens as the only tick.
            Assert.Equal(new[] { false, false, true }, Ui.Ticks(form, "DGTempos"));
            var todos = Ui.Get<CheckBox>(form, "ckbAllTempos");
            Assert.False(todos.Checked);
            todos.Checked = true;
            Assert.Equal(new[] { true, true, true }, Ui.Ticks(form, "DGTempos"));
            todos.Checked = false;
            Ui.Press(form, "btFiltrar");

            Assert.Equal("Para poder mostrar informação, é necessário marcar um filtro.", Ui.Aviso());
            Assert.False(form.IsDisposed);
            Assert.False(chamado);
            // A refused filter leaves the earlier filter list as it was.
            Assert.Equal(new[] { "14:00" }, vm.currentFiltroTempo);
            form.Close();
        }

        [Fact]
        public void AlunosComFaltasPorDiaETurmaComExcel()
        {
            var alunos = vm.GetData().SelectMany(x => x.QuemFaltou).ToList();
            var form = new JConsultarFaltas();
            form.Populate(alunos, "todos");
            form.Show();

            Assert.Equal("Alunos com faltas todos", form.Text);
            var html = Ui.Get<Gizmox.WebGUI.Forms.HtmlBox>(form, "htmlBox1").Html;
            // Days in order, and in a day the classes by year, then by name.
            var marcas = new[] { "05/10/2026", "7.º A:", "8.º B:", "10.º P:", "06/10/2026" }.Select(m => html.IndexOf(m)).ToList();
            Assert.DoesNotContain(-1, marcas);
            // 10.º P coming after 8.º B shows that the years compare as numbers; compared as text,
            // 10 would come first.
            Assert.Equal(marcas.OrderBy(i => i), marcas);
            // Each type has its own colour in the HTML: red for FI, green for FJ and blue for FM.
            Assert.Contains("101 - Ana <b style=\"color: red\">(FI)</b>", html);
            Assert.Contains("102 - Bruno <b style=\"color: green\">(FJ)</b>", html);
            Assert.Contains("101 - Ana <b style=\"color: blue\">(FM)</b>", html);

            var ficheiro = Path.Combine(ConfigurationManager.AppSettings["PastaDownloads"], "Alunos com faltas todos.xlsx");
            // Deleting an earlier export first makes sure the file read below comes from this
            // button press.
            if (File.Exists(ficheiro)) File.Delete(ficheiro);
            Ui.Press(form, "btExcel1");
            var linhas = MiniExcel.Query(ficheiro, true).Cast<IDictionary<string, object>>().ToList();
            // The sheet's columns are the absence fields in this order, and its rows keep the
            // order of the list given to Populate.
            Assert.Equal(new[] { "Processo", "Aluno", "Dia", "IdAno", "Turma", "TipoFalta" }, linhas[0].Keys);
            Assert.Equal(alunos.Select(x => x.Aluno + " " + x.Turma), linhas.Select(x => x["Aluno"] + " " + x["Turma"]));
            form.Close();
        }
    }
}
