/*
 * Loads one month of absences into an EstatisticaAlunosVM and checks the per-student rows, the
 * filter lists, the totals, the text and HTML filter summaries, and the module split chosen in
 * JDivisaoFaltasPorModulo. The constructor clears the static Bd store, seeds it and then calls
 * LoadData, so every test reads the same data. In that data Ana has one FI and one FJ in
 * Matemática, and Eva has two vocational FI in modules M1 and M2, one of them recovered.
 */
using EstatisticaFaltas.Alunos;
using InovarMais.Core.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace EstatisticaFaltas.Tests
{
    public class AlunosTest
    {
        private readonly EstatisticaAlunosVM vm = new EstatisticaAlunosVM();

        public AlunosTest()
        {
            Bd.Limpar();
            Bd.Falta(1, 7, 2, "A", 1, "Matemática", 1, "Ana", 1, new DateTime(2026, 10, 5));
            Bd.Falta(2, 7, 2, "A", 1, "Matemática", 1, "Ana", 4, new DateTime(2026, 10, 6));
            // The vocational class has the main class's id; the M1 absence is recovered once.
            Bd.FaltaProfissional(1, 10, 2, "P", 8, "Eletrónica", 3, "Eva", 1, new DateTime(2026, 10, 6), 2, "M1");
            Bd.FaltaProfissional(2, 10, 2, "P", 8, "Eletrónica", 3, "Eva", 1, new DateTime(2026, 10, 7), 2, "M2");
            Bd.Recupera(1, 1, 0, 1);
            vm.LoadData(new DateTime(2026, 10, 1), new DateTime(2026, 10, 31));
        }

        /// <summary>
        /// Flattens each row to one string so a whole result is checked with one Assert.Equal; a
        /// row with no module shows as [].
        /// </summary>
        private static IEnumerable<string> Linhas(List<EstatisticaAlunosVM.ViewObj> linhas) =>
            linhas.Select(x => $"{x.Aluno} {x.Turma} {x.Disciplina} FI{x.FI} FJ{x.FJ} RI{x.RI} [{x.Modulo}]");

        [Fact]
        public void EstatisticaDosAlunos()
        {
            Assert.Equal(new[] { "7.º", "10.º" }, vm.GetAllAnos().Select(x => x.Nome));
            Assert.Equal(new[] { "7.º A", "10.º P" }, vm.GetAllTurmas().Select(x => x.Nome));
            Assert.Equal(new[] { "Eletrónica", "Matemática" }, vm.GetAllDisciplinas().Select(x => x.Nome));
            Assert.Equal(new[] { "Ana", "Eva" }, vm.GetAllAlunos().Select(x => x.Nome));

            // Eva's two vocational absences make a single row whose modules are joined with " | ".
            // The total FI of 3 below is Ana's 1 plus Eva's 2.
            Assert.Equal(new[] { "Ana 7.º A Matemática FI1 FJ1 RI0 []", "Eva 10.º P Eletrónica FI2 FJ0 RI1 [M1 - Módulo M1 | M2 - Módulo M2]" }, Linhas(vm.GetData()));
            var total = vm.GetTotal();
            Assert.Equal(new[] { 3, 1, 1 }, new[] { total.FI, total.FJ, total.RI });
            Assert.Equal("Todos os dados", vm.GetCurrentFilters());
        }

        [Fact]
        public void FiltroDeTurmaVeAppEIdTurma()
        {
            // 10.º P has the main class's id, so only the App value picks out the vocational
            // class, and the filter still keeps Ana out.
            vm.currentFiltroTurmas.Add(vm.GetAllTurmas().Single(x => x.App == AppItem.Secundario));

            Assert.Equal(new[] { "Eva 10.º P Eletrónica FI2 FJ0 RI1 [M1 - Módulo M1 | M2 - Módulo M2]" }, Linhas(vm.GetData()));
            Assert.Equal("Filtros ativos: 10.º P", vm.GetCurrentFilters());
            var html = vm.GetCurrentFiltersHtml();
            Assert.Contains("<label><b>Todos os anos</b></label>", html);
            Assert.Contains("<label><b>Turmas:</b></label><br /> <label> - 10.º P</label>", html);

            // Ten long student names push the text summary past its limit, which cuts it to 163
            // characters. None of these names is in the data, so no row passes.
            vm.currentFiltroAlunos.AddRange(Enumerable.Range(1, 10).Select(i => new EstatisticaAlunosVM.Aluno { Nome = "Aluno de nome comprido " + i }));
            Assert.Equal(163, vm.GetCurrentFilters().Length);
            Assert.Empty(vm.GetData());
        }

        [Fact]
        public void DivisaoPorModuloEscolhidaNaJanela()
        {
            List<EstatisticaAlunosVM.ViewObj> linhas = null;
            var form = new JDivisaoFaltasPorModulo();
            // The callback gets the window's choice. With Sim the vocational row splits into one
            // row per module, each keeping only its own FI and RI, while the total FI stays 3.
            form.Populate(comModulos => linhas = vm.GetDataComModulos(comModulos));
            form.Show();
            Ui.Get<RadioButton>(form, "rBtnSim").PerformClick();
            Ui.Press(form, "btImprimir");

            Assert.True(form.IsDisposed);
            Assert.Equal(new[] { "Ana 7.º A Matemática FI1 FJ1 RI0 []", "Eva 10.º P Eletrónica FI1 FJ0 RI1 [M1 - Módulo M1]", "Eva 10.º P Eletrónica FI1 FJ0 RI0 [M2 - Módulo M2]" },
                Linhas(linhas));
            Assert.Equal(3, vm.GetTotal().FI);

            form = new JDivisaoFaltasPorModulo();
            form.Populate(comModulos => linhas = vm.GetDataComModulos(comModulos));
            form.Show();
            // If the radio buttons are left alone, the window asks for no split, so the data keeps
            // its two rows.
            Ui.Press(form, "btImprimir");
            Assert.Equal(2, linhas.Count);

            // A window that was never given a callback through Populate still closes on
            // btImprimir.
            form = new JDivisaoFaltasPorModulo();
            form.Show();
            Ui.Press(form, "btImprimir");
            Assert.True(form.IsDisposed);
        }
    }
}
