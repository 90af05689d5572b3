using System;
using Xunit;
namespace EstatisticaFaltas.Tests
{
    public class SmokeTest
    {
        [Fact]
        public void Runs()
        {
            Bd.Limpar();
            Bd.AnoEscolar(7, "7.º ano");
            Bd.Docente(1, "Rui");
            Bd.Falta(1, 7, 1, "A", 10, "Matemática", 1, "Ana", 1, new DateTime(2026, 10, 5), docente: 1);
            Bd.FaltaProfissional(2, 7, 2, "P", 20, "Matemática", 2, "Bia", 4, new DateTime(2026, 10, 6), 1);
            var l = DataService.GetDisciplinas(new DateTime(2026, 10, 1), new DateTime(2026, 10, 31), 2026);
            foreach (var x in l) Console.WriteLine($"{x.Processo} {x.Aluno} {x.Ano} {x.Turma} {x.IdDisciplina} {x.Disciplina} {x.Tipo} {x.App} {x.HoraInicio} {x.DataFalta} {x.CodigoModulo}");
            var d = DataService.GetDocentes(new DateTime(2026, 10, 1), new DateTime(2026, 10, 31), 2026);
            foreach (var x in d) Console.WriteLine($"{x.Docente} {x.Ano} {x.Turma} {x.IdDisciplina} {x.Tipo} {x.App}");
            var g = DataService.GetDataSourceGrafico(2026, true, true, true, true, true, new System.Collections.Generic.List<DataService.Info.TipoFalta>{DataService.Info.TipoFalta.FI, DataService.Info.TipoFalta.FJ}, true, false, new DateTime(2026, 10, 1), new DateTime(2026, 10, 31));
            foreach (var x in g.Valores) Console.WriteLine($"{x.SerieName} {x.Total}");
        }
    }
}
