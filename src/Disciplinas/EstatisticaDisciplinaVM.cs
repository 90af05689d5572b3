/*
 * Loads absence records for a date range and the session's school year, derives the year, class
 * and subject filter options from them, and counts each absence type per year, class and subject.
 * LoadData has to run first: it clears the three filter lists and replaces BigData, which every
 * other method reads. The GetAll methods build option lists from distinct projections of BigData.
 * GetData applies the current filters to a copy, groups and counts the rows, and stores a grand
 * total that GetTotal returns afterwards. The two filter-description methods decide that a
 * dimension means "all" by comparing the size of its filter list with the size of its option list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EstatisticaFaltas.Disciplinas
{
    public class EstatisticaDisciplinaVM
    {
        /// <summary>
        /// Raw rows. The list starts empty, so every GetAll method returns an empty list until
        /// LoadData has run.
        /// </summary>
        private List<DataService.Info> BigData;
        public List<Ano> currentFiltroAnos { get; set; }
        public List<Turma> currentFiltroTurmas { get; set; }
        public List<Disciplina> currentFiltroDisciplinas { get; set; }
        /// <summary>
        /// Only GetData sets this, so it stays null until GetData has been called.
        /// </summary>
        private ViewObj currentTotal { get; set; }
        public EstatisticaDisciplinaVM()
        {
            BigData = new List<DataService.Info>();
            currentFiltroAnos = new List<Ano>();
            currentFiltroTurmas = new List<Turma>();
            currentFiltroDisciplinas = new List<Disciplina>();
        }
        public List<Ano> GetAllAnos()
        {
            var result = new List<Ano>();

            // Distinct on an anonymous type compares both members by value, so a year id that
            // appears with two different names yields two entries.
            foreach (var ano in BigData.Select(l => new { l.IdAno, l.Ano }).Distinct().OrderBy(f => f.IdAno))
            {
                result.Add(new Ano
                {
                    IdAno = ano.IdAno,
                    Nome = ano.Ano
                });
            }

            return result;
        }
        public List<Turma> GetAllTurmas()
        {
            var result = new List<Turma>();

            // A class is identified by year, id, name and App together, so the same IdTurma under
            // two App values gives two entries. They are ordered by year id, then by name.
            foreach (var turma in BigData.Select(l => new { l.IdAno, l.IdTurma, l.Turma, l.App }).Distinct().OrderBy(f => f.IdAno).ThenBy(f => f.Turma))
            {
                result.Add(new Turma
                {
                    IdAno = turma.IdAno,
                    IdTurma = turma.IdTurma,
                    Nome = turma.Turma,
                    App = turma.App
                });
            }

            return result;
        }
        public List<Disciplina> GetAllDisciplinas()
        {
            var result = new List<Disciplina>();

            // For each distinct subject the loop scans all of BigData again to collect the years
            // and class ids where it occurs. IdsTurma keeps only the ids, without App.
            foreach (var disciplina in BigData.Select(l=> new {l.IdDisciplina, l.Disciplina}).Distinct().OrderBy(f => f.Disciplina))
            {
                var data = BigData.FindAll(ss => ss.IdDisciplina == disciplina.IdDisciplina);
                var idsAno = data.Select(x => x.IdAno).Distinct().ToList();
                var idsTurma = data.Select(x => x.IdTurma).Distinct().ToList();
                result.Add(new Disciplina
                {
                    IdDisciplina = disciplina.IdDisciplina,
                    Nome = disciplina.Disciplina,
                    IdsAno = idsAno,
                    IdsTurma = idsTurma
                });
            }

            return result;
        }
        public void LoadData(DateTime start, DateTime finish)
        {
            // Filters are cleared before the data is replaced, so selections made against the
            // previous range are not applied to the new rows.
            ResetFilters();
            BigData = DataService.GetDisciplinas(start, finish, EnsinoBasico.SessionHelper.GetFromSession().AnoLectivo.Inteiro);
        }
        public void ResetFilters()
        {
            currentFiltroAnos.Clear();
            currentFiltroTurmas.Clear();
            currentFiltroDisciplinas.Clear();
        }
        public string GetCurrentFilters()
        {
            List<Ano> Anos = GetAllAnos();
            List<Turma> Turmas = GetAllTurmas();
            List<Disciplina> Disciplinas = GetAllDisciplinas();
            var strings = new List<string>();
            if (Anos.Count() != currentFiltroAnos.Count())
            {
                strings.AddRange(currentFiltroAnos.Select(x => x.Nome).Distinct());
            }
            else
            {
                strings.Add("Todos os anos");
            }

            if (Turmas.Count() != currentFiltroTurmas.Count())
            {
                strings.AddRange(currentFiltroTurmas.Select(x => x.Nome).Distinct());
            }
            else
            {
                strings.Add("Todas as turmas");
            }

            if (Disciplinas.Count() != currentFiltroDisciplinas.Count())
            {
                strings.AddRange(currentFiltroDisciplinas.Select(x => x.Nome).Distinct());
            }
            else
            {
                strings.Add("Todas as disciplinas");
            }

            // The result collapses to a single label only when all three parts are "all" labels.
            if (strings.All(x => x.Contains("Tod")))
            {
                return "Todos os dados";
            }
            var result = "Filtros ativos: " + string.Join("; ", strings);

            // Long descriptions are cut to 160 characters plus "...", so the returned text is at
            // most 163 characters.
            if (result.Length > 160)
            {
                return result.Substring(0,160) + "...";
            }

            return result;
        }
        public string GetCurrentFiltersHtml()
        {
            List<Ano> Anos = GetAllAnos();
            List<Turma> Turmas = GetAllTurmas();
            List<Disciplina> Disciplinas = GetAllDisciplinas();
            var strings = new List<string>();
            // Unlike the plain-text version, this also treats an empty filter list as "all".
            if (Anos.Count() != currentFiltroAnos.Count() && currentFiltroAnos.Count() > 0)
            {
                strings.Add("<label><b>Anos:</b></label>");
                strings.AddRange(currentFiltroAnos.Select(x => "<label> - " + x.Nome + "</label>").Distinct());
            }
            else
            {
                strings.Add("<label><b>Todos os anos</b></label>");
            }
            strings.Add("<br />");
            if (Turmas.Count() != currentFiltroTurmas.Count() && currentFiltroTurmas.Count() > 0)
            {
                strings.Add("<label><b>Turmas:</b></label>");
                // Class names are listed with " ano" removed.
                strings.AddRange(currentFiltroTurmas.Select(x => "<label> - " + x.Nome.Replace(" ano","") + "</label>").Distinct());
            }
            else
            {
                strings.Add("<label><b>Todas as turmas</b></label>");
            }
            strings.Add("<br />");
            if (Disciplinas.Count() != currentFiltroDisciplinas.Count() && currentFiltroDisciplinas.Count() > 0)
            {
                strings.Add("<label><b>Disciplinas:</b></label>");
                strings.AddRange(currentFiltroDisciplinas.Select(x => "<label> - " + x.Nome + "</label>").Distinct());
            }
            else
            {
                strings.Add("<label><b>Todas as disciplinas</b></label>");
            }
            var stringResults = new List<string>();
            // The "<br />" separator entries are ignored when checking whether every part is an
            // "all" label.
            if (strings.All(x => x.Contains("Tod") || x.Contains("<br />")))
            {
                stringResults.Add("<div style=\"font: normal normal 9pt Tahoma;\">");
                stringResults.Add("<label><b>Todos os dados</b></label>");
                stringResults.Add("</div>");
            }
            else
            {
                stringResults.Add("<div style=\"font: normal normal 9pt Tahoma;\">");
                // The parts are joined with "<br /> ". Together with the separator entries added
                // earlier, this puts an extra blank line between dimensions.
                stringResults.Add(string.Join("<br /> ", strings));
                stringResults.Add("</div>");
            }
          

            return string.Join(" ", stringResults);
        }
        public List<ViewObj> GetData()
        {
            // The rows are copied so that the RemoveAll calls below leave BigData unchanged.
            List<DataService.Info> newdata = new List<DataService.Info>(BigData);
            // An empty filter list puts no restriction on its dimension. Each filter that is
            // applied narrows the rows left by the one before it.
            if (currentFiltroAnos.Any())
            {
                newdata.RemoveAll(x => !currentFiltroAnos.Select(f => f.IdAno).Contains(x.IdAno));
            }

            if (currentFiltroTurmas.Any())
            {
                // Classes match on both App and IdTurma, because a class id alone can repeat
                // across App values.
                newdata.RemoveAll(x => !currentFiltroTurmas.Any(f => f.App == x.App && f.IdTurma == x.IdTurma));
            }

            if (currentFiltroDisciplinas.Any())
            {
                newdata.RemoveAll(x => !currentFiltroDisciplinas.Select(f => f.IdDisciplina).Contains(x.IdDisciplina));
            }
            // The key includes App, so the same year, class and subject under two App values
            // produces two rows with identical names.
            var groupedList = newdata.ToLookup(l => new { l.IdAno, l.IdTurma, l.IdDisciplina, l.App });
            var result = new List<ViewObj>();
            foreach (var record in groupedList)
            {
                // The key holds only ids, so the display names are taken from the first row of
                // each group.
                var any = record.First();
                var vw = new ViewObj()
                {
                    Ano = any.Ano,
                    Disciplina = any.Disciplina,
                    Turma = any.Turma,
                    FI = record.Count(x => x.Tipo == DataService.Info.TipoFalta.FI),
                    FJ = record.Count(x => x.Tipo == DataService.Info.TipoFalta.FJ),
                    FP = record.Count(x => x.Tipo == DataService.Info.TipoFalta.FP),
                    FD = record.Count(x => x.Tipo == DataService.Info.TipoFalta.FD),
                    FM = record.Count(x => x.Tipo == DataService.Info.TipoFalta.FM),
                    TPC = record.Count(x => x.Tipo == DataService.Info.TipoFalta.TPC)
                };
                result.Add(vw);
            }
            // The totals are the sums of the grouped counts. Rows whose Tipo is none of the six
            // listed types are not counted here or in any grouped row. The name fields stay null.
            currentTotal = new ViewObj()
            {
                FI = result.Sum(x => x.FI),
                FJ = result.Sum(x => x.FJ),
                FP = result.Sum(x => x.FP),
                FD = result.Sum(x => x.FD),
                FM = result.Sum(x => x.FM),
                TPC = result.Sum(x => x.TPC)
            };
            // Rows are sorted by display names, not ids, so for example "10" sorts before "5".
            return result
                .OrderBy(x => x.Ano)
                .ThenBy(x => x.Turma)
                .ThenBy(x => x.Disciplina)
                .ToList();
        }
        /// <summary>
        /// Returns the total from the most recent GetData call, or null if GetData has not yet run.
        /// </summary>
        public ViewObj GetTotal()
        {
            return currentTotal;
        }

        public class Ano
        {
            public int IdAno { get; set; }
            public string Nome { get; set; }
        }
        public class Turma
        {
            public int IdAno { get; set; }
            public int IdTurma { get; set; }
            public string Nome { get; set; }
            public InovarMais.Core.Shared.AppItem App { get; set; }
        }
        /// <summary>
        /// Filter option for a subject. It carries the year ids and class ids where the subject
        /// occurs in the loaded data.
        /// </summary>
        public class Disciplina
        {
            public List<int> IdsAno { get; set; }
            public List<int> IdsTurma { get; set; }
            public int IdDisciplina { get; set; }
            public string Nome { get; set; }
        }
        /// <summary>
        /// One output row holding the count of each absence type. GetTotal returns the same shape
        /// with only the counts filled in.
        /// </summary>
        public class ViewObj
        {
            public string Ano { get; set; }
            public string Turma { get; set; }
            public string Disciplina { get; set; }
            public int FI { get; set; }
            public int FJ { get; set; }
            public int FP { get; set; }
            public int FD { get; set; }
            public int FM { get; set; }
            public int TPC { get; set; }
        }
    }
}
