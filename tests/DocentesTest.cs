/*
 * Checks EstatisticaDocentesVM over absences by three teachers, one of them in the vocational
 * database. It covers the teacher list and each teacher's classes, the rows with FI, FJ and FD
 * counts, the totals, and how teacher and year filters read in text and HTML.
 */
using EstatisticaFaltas.Docentes;
using System;
using System.Linq;
using Xunit;

namespace EstatisticaFaltas.Tests
{
    public class DocentesTest
    {
        private readonly EstatisticaDocentesVM vm = new EstatisticaDocentesVM();

        public DocentesTest()
        {
            Bd.Limpar();
            Bd.Falta(1, 7, 1, "A", 1, "Matemática", 1, "Ana", 1, new DateTime(2026, 10, 5), docente: 2);
            Bd.Falta(2, 7, 1, "A", 1, "Matemática", 1, "Ana", 4, new DateTime(2026, 10, 6), docente: 2);
            Bd.Falta(3, 8, 2, "B", 2, "Português", 2, "Bruno", 3, new DateTime(2026, 10, 6), docente: 3);
            Bd.FaltaProfissional(1, 10, 5, "P", 8, "Eletrónica", 3, "Eva", 1, new DateTime(2026, 10, 7), 4);
            vm.LoadData(new DateTime(2026, 10, 1), new DateTime(2026, 10, 31));
        }

        [Fact]
        public void EstatisticaDosDocentes()
        {
            Assert.Equal(new[] { "Rui", "Sara", "Tiago" }, vm.GetAllDocentes().Select(x => x.Nome));
            // Sara's IdsTurma holds only 8.º B, the one class where an absence of hers is seeded.
            Assert.Equal(new[] { "8.º B" }, vm.GetAllTurmas().Where(x => vm.GetAllDocentes()[1].IdsTurma.Contains(x.IdTurma)).Select(x => x.Nome));
            Assert.Equal(new[] { "Rui 7.º A Matemática 1 1 0", "Sara 8.º B Português 0 0 1", "Tiago 10.º P Eletrónica 1 0 0" },
                vm.GetData().Select(x => $"{x.Docente} {x.Turma} {x.Disciplina} {x.FI} {x.FJ} {x.FD}"));
            // The FI total of 2 is Rui's 1 plus Tiago's vocational 1.
            Assert.Equal(new[] { 2, 1, 1 }, new[] { vm.GetTotal().FI, vm.GetTotal().FJ, vm.GetTotal().FD });

            vm.currentFiltroDocentes.Add(vm.GetAllDocentes()[1]);
            Assert.Equal(new[] { "Sara" }, vm.GetData().Select(x => x.Docente));
            Assert.Equal("Filtros ativos: Sara", vm.GetCurrentFilters());
        }

        [Fact]
        public void FiltrosEmHtmlNomeiamCadaLinha()
        {
            vm.currentFiltroAnos.Add(vm.GetAllAnos()[0]);

            var html = vm.GetCurrentFiltersHtml();
            Assert.Contains("<label><b>Anos:</b></label><br /> <label> - 7.º</label>", html);
            Assert.Contains("<label><b>Todos os docentes</b></label>", html);
            // The HTML speaks of teachers and has no line for students.
            Assert.DoesNotContain("alunos", html);
            Assert.Contains("<br /> <label><b>Todas as turmas</b></label>", html);

            vm.currentFiltroAnos.Clear();
            vm.currentFiltroDocentes.Add(vm.GetAllDocentes()[0]);
            // With the year list empty again, its line says all years and is followed by a break.
            Assert.Contains("<label><b>Todos os anos</b></label><br />", vm.GetCurrentFiltersHtml());
        }
    }
}
