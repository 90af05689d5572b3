/*
 * Tests the static DataService queries that read absences from the main and vocational databases,
 * merge them and build ranking and chart data. Each test starts from an empty Bd store and seeds
 * only its own rows, with DuasBases and Serie as shared helpers. GetDisciplinas and GetDocentes
 * give one row per absence or recovery, tagged with its App. The ranking calls and
 * GetDataSourceGrafico turn such rows into GraphInfo series, merging series of the same name from
 * both databases before sorting and cutting. GraphInfo.Max and GetSplittedList are checked apart
 * from the database.
 */
using EnsinoBasico;
using EstatisticaFaltas.Graficos;
using InovarMais.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Tipo = EstatisticaFaltas.DataService.Info.TipoFalta;

namespace EstatisticaFaltas.Tests
{
    public class DataServiceTest
    {
        private static readonly DateTime Inicio = new DateTime(2026, 10, 1), Fim = new DateTime(2026, 10, 31);

        public DataServiceTest()
        {
            Bd.Limpar();
        }

        /// <summary>
        /// Ana, 7.º A, Matemática, Rui: 2 FI in the main database and 2 FI in the vocational one,
        /// where all four have the same names; Bruno, 8.º B, Português, Sara: 3 FI.
        /// </summary>
        private static void DuasBases()
        {
            for (var i = 1; i <= 2; i++)
            {
                Bd.Falta(i, 7, 1, "A", 1, "Matemática", 1, "Ana", 1, new DateTime(2026, 10, i), docente: 2);
                Bd.FaltaProfissional(i, 7, 5, "A", 9, "Matemática", 1, "Ana", 1, new DateTime(2026, 10, i), 2);
            }
            for (var i = 3; i <= 5; i++)
            {
                Bd.Falta(i, 8, 2, "B", 2, "Português", 2, "Bruno", 1, new DateTime(2026, 10, i), docente: 3);
            }
        }

        /// <summary>
        /// Formats a series as its name, its total and each type with its count, so 1 FI and 10 FJ
        /// give "7.º ano A 11 FI1,FJ10".
        /// </summary>
        private static string Serie(GraphInfo.DataSource x) => $"{x.SerieName} {x.Total} {string.Join(",", x.DicValues.Select(v => v.Key + v.Value))}";

        [Fact]
        public void GetDisciplinasJuntaAsDuasBases()
        {
            Bd.Falta(1, 7, 1, "A", 1, "Matemática", 1, "Ana", 1, new DateTime(2026, 10, 5));
            // This absence falls after Fim, so it is missing from the expected rows.
            Bd.Falta(2, 7, 1, "A", 1, "Matemática", 1, "Ana", 1, new DateTime(2026, 11, 5));
            Bd.FaltaProfissional(1, 10, 5, "P", 7, "Matemática", 3, "Eva", 4, new DateTime(2026, 10, 6), 2, "M1");
            Bd.FaltaProfissional(2, 10, 5, "P", 8, "Eletrónica", 3, "Eva", 1, new DateTime(2026, 10, 7), 2, "M2");
            Bd.Recupera(1, 2, 1, 2);
            Bd.Recupera(1, 2, 0, 1, medida: true);

            var faltas = DataService.GetDisciplinas(Inicio, Fim, Bd.Ano)
                .Select(x => $"{x.App} {x.Ano} {x.Turma} {x.IdDisciplina} {x.Disciplina} {x.Processo} {x.Aluno} {x.Tipo} {x.CodigoModulo} {x.DataFalta:dd/MM} {x.HoraInicio}");

            // Each recovery of the M2 absence shows as its own RI or RJ row after that absence's
            // FI row. Every such row repeats the absence's class, subject, module, day and start
            // time.
            Assert.Equal(new[]
            {
                "Primario 7.º 7.º A 1 Matemática 101 Ana FI  05/10 08:15",
                "Secundario 10.º 10.º P 1 Matemática 103 Eva FJ M1 06/10 10:00",
                "Secundario 10.º 10.º P 10008 Eletrónica 103 Eva FI M2 07/10 10:00",
                "Secundario 10.º 10.º P 10008 Eletrónica 103 Eva RI M2 07/10 10:00",
                "Secundario 10.º 10.º P 10008 Eletrónica 103 Eva RI M2 07/10 10:00",
                "Secundario 10.º 10.º P 10008 Eletrónica 103 Eva RJ M2 07/10 10:00",
                "Secundario 10.º 10.º P 10008 Eletrónica 103 Eva RI M2 07/10 10:00",
            }, faltas);
        }

        [Fact]
        public void SemProfissionalSoContaABasePrincipal()
        {
            DuasBases();
            // The config object comes from the running application and is shared with the other
            // tests, so the finally block sets TemProfissional back even when an assert fails.
            var config = ApplicationHelper.GetFromApplication().Config;
            config.TemProfissional = false;
            try
            {
                // With the vocational database off, only Ana's 2 and Bruno's 3 main FI remain.
                // That makes 5 rows in both lists, all of them Primario.
                Assert.Equal(new[] { 5, 5 }, new[] { DataService.GetDisciplinas(Inicio, Fim, Bd.Ano), DataService.GetDocentes(Inicio, Fim, Bd.Ano) }
                    .Select(l => l.Count(x => x.App == InovarMais.Core.Shared.AppItem.Primario && x.Tipo == Tipo.FI)));
                Assert.Equal(new[] { 5, 5 }, new[] { DataService.GetDisciplinas(Inicio, Fim, Bd.Ano), DataService.GetDocentes(Inicio, Fim, Bd.Ano) }.Select(l => l.Count));
                // The year ranking then puts 8.º with 3 above 7.º with 2. Counting Ana's 2
                // vocational FI would raise 7.º to 4 and put it first.
                Assert.Equal(new[] { "8.º ano 3 FI3", "7.º ano 2 FI2" }, DataService.GetAnoComMaisFaltas(Bd.Ano, new List<Tipo> { Tipo.FI }, true, false, Inicio, Fim).Valores.Select(Serie));
            }
            finally
            {
                config.TemProfissional = true;
            }
        }

        [Fact]
        public void GetSplittedListCortaEmBlocos()
        {
            // 4500 items in blocks of 2000 give two full blocks and a last block of 500 that
            // starts at item 4000. An empty input gives no block at all.
            var blocos = DataService.GetSplittedList(Enumerable.Range(0, 4500), 2000);
            Assert.Equal(new[] { 2000, 2000, 500 }, blocos.Select(b => b.Count));
            Assert.Equal(4000, blocos[2][0]);
            Assert.Empty(DataService.GetSplittedList(new int[0]));
        }

        [Fact]
        public void GetDocentesDaOProfessorDoSumario()
        {
            Bd.Falta(1, 7, 1, "A", 1, "Matemática", 1, "Ana", 1, new DateTime(2026, 10, 5), docente: 2);
            // Sara is on the same summary with a higher presence id; the absence at 09:15 has no
            // summary at its start time.
            Bd.Exec(BdItem.Common, "insert into p_professorpresentesumario values (5, 1, 3)");
            Bd.Falta(2, 7, 1, "A", 1, "Matemática", 1, "Ana", 4, new DateTime(2026, 10, 5), "09:15", "10:05");
            Bd.FaltaProfissional(1, 10, 5, "P", 8, "Eletrónica", 3, "Eva", 4, new DateTime(2026, 10, 6), 4);

            // Each absence takes the teacher of the summary at its start time, so the first
            // absence gets Rui and not Sara. The 09:15 absence finds no summary and gives no row.
            Assert.Equal(new[] { "Primario 2 Rui 7.º A 1 FI", "Secundario 4 Tiago 10.º P 10008 FJ" },
                DataService.GetDocentes(Inicio, Fim, Bd.Ano).Select(x => $"{x.App} {x.IdDocente} {x.Docente} {x.Turma} {x.IdDisciplina} {x.Tipo}"));
        }

        [Fact]
        public void AnosSomamAParteProfissional()
        {
            for (var i = 1; i <= 3; i++) Bd.Falta(i, 7, 1, "A", 1, "Matemática", i, "Aluno " + i, 1, new DateTime(2026, 10, 5));
            for (var i = 4; i <= 8; i++) Bd.Falta(i, 8, 2, "B", 1, "Matemática", i, "Aluno " + i, 1, new DateTime(2026, 10, 5));
            // The ten vocational absences are in a 7.º class, so they add to the main 7.º A's 3.
            // That gives 7.º ano 13 against 8.º ano's 5.
            for (var i = 1; i <= 10; i++) Bd.FaltaProfissional(i, 7, 5, "P", 7, "Eletrónica", i, "Aluno " + i, 1, new DateTime(2026, 10, 5), 2);

            // The two flags after the type list ask for the most absences first and for the cut to
            // the top five, as the ranking tests below show.
            var grafico = DataService.GetAnoComMaisFaltas(Bd.Ano, new List<Tipo> { Tipo.FI }, true, false, Inicio, Fim);

            Assert.Equal("Anos com mais faltas", grafico.Titulo);
            Assert.Equal(new[] { "7.º ano 13 FI13", "8.º ano 5 FI5" }, grafico.Valores.Select(Serie));
        }

        [Fact]
        public void RankingsContamOsTiposEscolhidosOrdenamECortam()
        {
            // Classes A to F of the 7.º ano with 1 to 6 FI; A has 10 FJ too.
            for (var t = 1; t <= 6; t++)
            {
                for (var i = 0; i < t; i++) Bd.Falta(t * 100 + i, 7, t, ((char)('A' + t - 1)).ToString(), 1, "Matemática", i, "Aluno", 1, new DateTime(2026, 10, 5));
            }
            for (var i = 0; i < 10; i++) Bd.Falta(900 + i, 7, 1, "A", 1, "Matemática", i, "Aluno", 4, new DateTime(2026, 10, 6));
            var fi = new List<Tipo> { Tipo.FI };

            // Six classes with 1 to 6 FI, sorted by most, keep only the top five, so A with its
            // single FI is cut.
            Assert.Equal(new[] { "7.º ano F 6 FI6", "7.º ano E 5 FI5", "7.º ano D 4 FI4", "7.º ano C 3 FI3", "7.º ano B 2 FI2" },
                DataService.GetTurmasComMaisFaltas(Bd.Ano, fi, true, false, Inicio, Fim).Valores.Select(Serie));
            // Counting FJ too, A's 1 FI plus 10 FJ make 11 and put it first.
            Assert.Equal("7.º ano A 11 FI1,FJ10",
                Serie(DataService.GetTurmasComMaisFaltas(Bd.Ano, new List<Tipo> { Tipo.FI, Tipo.FJ }, true, false, Inicio, Fim).Valores[0]));
            // With false and true, the order is by fewest, the title changes, and with the cut off
            // all six classes stay.
            var menos = DataService.GetTurmasComMaisFaltas(Bd.Ano, fi, false, true, Inicio, Fim);
            Assert.Equal("Turmas com menos faltas", menos.Titulo);
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, menos.Valores.Select(x => x.Total));
            // An empty type list gives no series, both for the ranking and for
            // GetDataSourceGrafico.
            Assert.Empty(DataService.GetTurmasComMaisFaltas(Bd.Ano, new List<Tipo>(), true, false, Inicio, Fim).Valores);
            Assert.Empty(DataService.GetDataSourceGrafico(Bd.Ano, true, false, false, false, false, new List<Tipo>(), true, false, Inicio, Fim).Valores);
            // RJ and RI alone: no type that the database counts.
            var recuperacao = new List<Tipo> { Tipo.RJ, Tipo.RI };
            Assert.Empty(DataService.GetTurmasComMaisFaltas(Bd.Ano, recuperacao, true, false, Inicio, Fim).Valores);
            Assert.Empty(DataService.GetDataSourceGrafico(Bd.Ano, true, false, false, false, false, recuperacao, true, false, Inicio, Fim).Valores);
        }

        [Fact]
        public void RankingsJuntamAsSeriesDeMesmoNome()
        {
            DuasBases();
            var fi = new List<Tipo> { Tipo.FI };
            var rankings = new[]
            {
                DataService.GetAnoComMaisFaltas(Bd.Ano, fi, true, false, Inicio, Fim),
                DataService.GetTurmasComMaisFaltas(Bd.Ano, fi, true, false, Inicio, Fim),
                DataService.GetDisciplinasComMaisFaltas(Bd.Ano, fi, true, false, Inicio, Fim),
                DataService.GetAlunosComMaisFaltas(Bd.Ano, fi, true, false, Inicio, Fim),
                DataService.GetProfessoresComMaisFaltas(Bd.Ano, fi, true, false, Inicio, Fim),
            };

            // Ana's absences in both databases share every name, so each ranking merges them into
            // one series of 4 instead of two of 2. Two series of 2 would have ranked Bruno's 3
            // first.
            Assert.Equal(new[]
            {
                "7.º ano 4 FI4|8.º ano 3 FI3",
                "7.º ano A 4 FI4|8.º ano B 3 FI3",
                "Matemática 4 FI4|Português 3 FI3",
                "Ana 4 FI4|Bruno 3 FI3",
                "Rui 4 FI4|Sara 3 FI3",
            }, rankings.Select(g => string.Join("|", g.Valores.Select(Serie))));
        }

        [Fact]
        public void RankingsJuntamAsListasInteirasAntesDeCortar()
        {
            // Aluno A to F in the classes A to F of the 7.º ano; B has 9 FI in the main database
            // and 1 in the vocational one, the others 1 to 5.
            var faltas = new[] { 1, 9, 2, 3, 4, 5 };
            for (var t = 1; t <= 6; t++)
            {
                var letra = ((char)('A' + t - 1)).ToString();
                for (var i = 0; i < faltas[t - 1]; i++) Bd.Falta(t * 100 + i, 7, t, letra, 1, "Matemática", t, "Aluno " + letra, 1, new DateTime(2026, 10, 5));
            }
            Bd.FaltaProfissional(1, 7, 2, "B", 7, "Eletrónica", 2, "Aluno B", 1, new DateTime(2026, 10, 5), 2);
            var fi = new List<Tipo> { Tipo.FI };

            // Sorted by fewest and cut to five. If the vocational list were cut on its own, B
            // would enter with its single vocational FI. Merged first, B totals 10 and is the one
            // left out.
            Assert.Equal(new[] { "7.º ano A 1", "7.º ano C 2", "7.º ano D 3", "7.º ano E 4", "7.º ano F 5" },
                DataService.GetTurmasComMaisFaltas(Bd.Ano, fi, false, false, Inicio, Fim).Valores.Select(x => x.SerieName + " " + x.Total));
            Assert.Equal(new[] { "Aluno A 1", "Aluno C 2", "Aluno D 3", "Aluno E 4", "Aluno F 5" },
                DataService.GetAlunosComMaisFaltas(Bd.Ano, fi, false, false, Inicio, Fim).Valores.Select(x => x.SerieName + " " + x.Total));
        }

        [Fact]
        public void GraficoSoComFaltasProfissionais()
        {
            Bd.FaltaProfissional(1, 10, 5, "P", 7, "Eletrónica", 3, "Eva", 1, new DateTime(2026, 10, 6), 2);
            Bd.FaltaProfissional(2, 10, 5, "P", 8, "Física", 3, "Eva", 1, new DateTime(2026, 10, 7), 3);
            var fi = new List<Tipo> { Tipo.FI };

            // GetDataSourceGrafico's first five flags pick the grouping by year, class, subject,
            // student and teacher. With only vocational rows, grouping by student gives Eva's 2 FI
            // as one series, and grouping by teacher splits them between two teachers.
            Assert.Equal(new[] { "Eva 2 FI2" }, DataService.GetDataSourceGrafico(Bd.Ano, false, false, false, true, false, fi, true, true, Inicio, Fim).Valores.Select(Serie));
            Assert.Equal(new[] { "Rui 1 FI1", "Sara 1 FI1" }, DataService.GetDataSourceGrafico(Bd.Ano, false, false, false, false, true, fi, true, true, Inicio, Fim).Valores.Select(Serie));
        }

        [Fact]
        public void GraficoParametrizavelAgrupaPeloQueSeEscolhe()
        {
            DuasBases();
            var fi = new List<Tipo> { Tipo.FI };

            // Every grouping flag but the year flag is set. The name still begins with the year
            // because the class label carries it, and the two databases merge into Ana's 4.
            Assert.Equal(new[] { "7.º ano A Matemática Ana Rui 4 FI4", "8.º ano B Português Bruno Sara 3 FI3" },
                DataService.GetDataSourceGrafico(Bd.Ano, false, true, true, true, true, fi, true, false, Inicio, Fim).Valores.Select(Serie));
            // Grouping by year and student, sorted by fewest, puts Bruno's 3 before Ana's 4.
            Assert.Equal(new[] { "8.º ano Bruno 3 FI3", "7.º ano Ana 4 FI4" },
                DataService.GetDataSourceGrafico(Bd.Ano, true, false, false, true, false, fi, false, true, Inicio, Fim).Valores.Select(Serie));
        }

        [Fact]
        public void MaxArredondaAoMultiploDeQuatro()
        {
            // Builds a chart whose series each sum to the given value, split between FI and FJ.
            GraphInfo Grafico(params double[] somas) => new GraphInfo
            {
                Valores = somas.Select(s => new GraphInfo.DataSource { DicValues = new Dictionary<string, double> { ["FI"] = s - 1, ["FJ"] = 1 } }).ToList()
            };

            // The largest sum, 13, rounds up to 16, while 12 is already a multiple of four and
            // stays.
            Assert.Equal(16, Grafico(13, 2).Max());
            Assert.Equal(12, Grafico(5, 12).Max());
        }
    }
}
