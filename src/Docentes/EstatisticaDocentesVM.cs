/*
 * Keeps one loaded set of teacher records and derives filter options, filter summaries and
 * per-group counts from it. LoadData clears the four filter lists and replaces BigData with
 * records for a date range and the session's AnoLectivo value. The GetAll methods rebuild distinct
 * option lists from BigData on every call, and callers fill the currentFiltro lists from those
 * options. GetData applies the filters, groups the remaining records and counts each Tipo, then
 * stores totals that GetTotal returns until the next GetData call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EnsinoBasico;
using Gizmox.WebGUI.Forms;
using InovarMais.Core.Shared;

namespace EstatisticaFaltas.Docentes
{
    public class EstatisticaDocentesVM
    {
        /// <summary>
        /// Raw records behind every other method; it starts empty, so every GetAll method returns
        /// an empty list before LoadData runs.
        /// </summary>
        List<DataService.Info> BigData;

        public class Ano
        {
            public int IdAno { get; set; }
            public string Nome { get; set; }
        }

        public class Docente
        {
            public int IdDocente { get; set; }
            public string Nome { get; set; }
            public List<int> IdsAno { get; set; }
            public List<int> IdsTurma { get; set; }
            public List<int> IdsDisciplina { get; set; }
        }

        public class Turma
        {
            public int IdAno { get; set; }
            public int IdTurma { get; set; }
            public string Nome { get; set; }
            public AppItem App { get; set; }
        }

        public class Disciplina
        {
            public List<int> IdsAno { get; set; }
            public List<int> IdsTurma { get; set; }
            public int IdDisciplina { get; set; }
            public string Nome { get; set; }
        }

        /// <summary>
        /// Selected filter values; in GetData an empty list means no filtering on that dimension.
        /// </summary>
        public List<Ano> currentFiltroAnos { get; set; }
        public List<Turma> currentFiltroTurmas { get; set; }
        public List<Disciplina> currentFiltroDisciplinas { get; set; }
        public List<Docente> currentFiltroDocentes { get; set; }

        public EstatisticaDocentesVM()
        {
            this.BigData = new List<DataService.Info>();
            currentFiltroAnos = new List<Ano>();
            currentFiltroTurmas = new List<Turma>();
            currentFiltroDisciplinas = new List<Disciplina>();
            currentFiltroDocentes = new List<Docente>();
        }

        public List<Ano> GetAllAnos()
        {
            List<Ano> all = new List<Ano>();

            // Distinct on an anonymous type compares all its properties by value, so one IdAno
            // paired with two different Ano names yields two entries.
            var map = BigData.Select(l => new { l.IdAno, l.Ano }).Distinct();

            foreach (var item in map.OrderBy(f => f.IdAno))
            {
                all.Add(new Ano() { IdAno = item.IdAno, Nome = item.Ano });
            }
            return all;
        }

        public List<Turma> GetAllTurmas()
        {
            List<Turma> all = new List<Turma>();

            // App is part of a class's identity here, so the same IdTurma under two App values
            // gives two entries; GetData's class filter also matches App and IdTurma together.
            var map = BigData.Select(l => new { l.IdAno, l.IdTurma, l.Turma, l.App }).Distinct();

            foreach (var item in map.OrderBy(f => f.IdAno).ThenBy(f => f.Turma))
            {
                all.Add(new Turma() { IdAno = item.IdAno, IdTurma = item.IdTurma, Nome = item.Turma, App = item.App });
            }
            return all;
        }

        public List<Docente> GetAllDocentes()
        {
            List<Docente> all = new List<Docente>();

            var map = BigData.Select(l => new { l.IdDocente, l.Docente }).Distinct();
            // Teachers are ordered by name, and each one triggers a full FindAll scan of BigData,
            // so the cost grows with teachers times records.
            foreach (var item in map.OrderBy(f => f.Docente))
            {
                var itemList = BigData.FindAll(f => f.IdDocente == item.IdDocente);
                var idsAnos = itemList.Select(f => f.IdAno).Distinct().ToList();
                // Only IdTurma is collected, without App, so classes that differ only by App share
                // an id in this list.
                var idsTurmas = itemList.Select(f => f.IdTurma).Distinct().ToList();
                var idsDisciplina = itemList.Select(f => f.IdDisciplina).Distinct().ToList();

                all.Add(new Docente()
                {
                    IdDocente = item.IdDocente,
                    Nome = item.Docente,
                    IdsAno = idsAnos,
                    IdsDisciplina = idsDisciplina,
                    IdsTurma = idsTurmas
                });

            }
            return all;
        }

        public List<Disciplina> GetAllDisciplinas()
        {
            List<Disciplina> all = new List<Disciplina>();

            var map = BigData.Select(l => new { l.IdDisciplina, l.Disciplina }).Distinct();
            foreach (var item in map.OrderBy(f => f.Disciplina))
            {
                // Each discipline gets every distinct year and class id it appears with in
                // BigData, collected by a full scan per discipline.
                var itemList = BigData.FindAll(f => f.IdDisciplina == item.IdDisciplina);
                var idsAnos = itemList.Select(x => x.IdAno).Distinct().ToList();
                var idsTurmas = itemList.Select(x => x.IdTurma).Distinct().ToList();

                all.Add(new Disciplina()
                {
                    IdDisciplina = item.IdDisciplina,
                    Nome = item.Disciplina,
                    IdsAno = idsAnos,
                    IdsTurma = idsTurmas
                });

            }
            return all;
        }

        public void LoadData(DateTime start, DateTime finish)
        {
            // Filters are cleared first so that selections taken from the previous data set do not
            // filter the newly loaded one.
            ResetFilters();

            BigData = DataService.GetDocentes(start, finish, SessionHelper.GetFromSession().AnoLectivo.Inteiro);
        }

        public void ResetFilters()
        {
            currentFiltroAnos.Clear();
            currentFiltroTurmas.Clear();
            currentFiltroDisciplinas.Clear();
            currentFiltroDocentes.Clear();
        }

        /// <summary>
        /// Builds a plain-text summary of the active filters, recomputing every option list to
        /// compare against.
        /// </summary>
        public string GetCurrentFilters()
        {
            var allAnos = GetAllAnos();
            var allTurmas = GetAllTurmas();
            var allDisciplinas = GetAllDisciplinas();
            var allDocentes = GetAllDocentes();

            var result = new List<string>();
            // Only counts are compared: a filter list as long as the option list counts as all
            // selected and adds nothing, and an empty filter list adds nothing either. With 3
            // years and 1 selected, that year's name is added.
            if (allAnos.Count() != currentFiltroAnos.Count())
                result.AddRange(currentFiltroAnos.Select(x => x.Nome).Distinct());

            if (allTurmas.Count() != currentFiltroTurmas.Count())
                result.AddRange(currentFiltroTurmas.Select(x => x.Nome).Distinct());

            if (allDisciplinas.Count() != currentFiltroDisciplinas.Count())
                result.AddRange(currentFiltroDisciplinas.Select(x => x.Nome).Distinct());

            if (allDocentes.Count() != currentFiltroDocentes.Count())
                result.AddRange(currentFiltroDocentes.Select(x => x.Nome).Distinct());

            // When no dimension contributed a name, the summary says all data is shown.
            if (!result.Any())
                return "Todos os dados";

            var strResult = "Filtros ativos: " + string.Join("; ", result);

            // Text longer than 160 characters is cut to 160 and ends in "...", so the result is at
            // most 163 characters.
            if (strResult.Length > 160)
                return strResult.Substring(0, 160) + "...";

            return strResult;
        }

        /// <summary>
        /// Builds an HTML block with one labelled section per dimension, each section followed by a
        /// break except the last.
        /// </summary>
        public string GetCurrentFiltersHtml()
        {
            var allAnos = GetAllAnos();
            var allTurmas = GetAllTurmas();
            var allDisciplinas = GetAllDisciplinas();
            var allDocentes = GetAllDocentes();

            var result = new List<string>();
            // Unlike the plain-text version, an empty filter list also falls to the "all" heading
            // here instead of producing an empty section.
            if (allAnos.Count() != currentFiltroAnos.Count() && currentFiltroAnos.Count() > 0)
            {
                result.Add("<label><b>Anos:</b></label>");
                result.AddRange(currentFiltroAnos.Select(x => "<label> - " + x.Nome + "</label>").Distinct());
            }
            else
            {
                result.Add("<label><b>Todos os anos</b></label>");
            }
            result.Add("<br />");

            if (allTurmas.Count() != currentFiltroTurmas.Count() && currentFiltroTurmas.Count() > 0)
            {
                result.Add("<label><b>Turmas:</b></label>");
                // Class names have every " ano" substring removed before display.
                result.AddRange(currentFiltroTurmas.Select(x => "<label> - " + x.Nome.Replace(" ano", "") + "</label>").Distinct());
            }
            else
            {
                result.Add("<label><b>Todas as turmas</b></label>");
            }
            result.Add("<br />");

            if (allDisciplinas.Count() != currentFiltroDisciplinas.Count() && currentFiltroDisciplinas.Count() > 0)
            {
                result.Add("<label><b>Disciplinas:</b></label>");
                result.AddRange(currentFiltroDisciplinas.Select(x => "<label> - " + x.Nome + "</label>").Distinct());
            }
            else
            {
                result.Add("<label><b>Todas as disciplinas</b></label>");
            }
            result.Add("<br />");

            if (allDocentes.Count() != currentFiltroDocentes.Count() && currentFiltroDocentes.Count() > 0)
            {
                result.Add("<label><b>Docentes:</b></label>");
                result.AddRange(currentFiltroDocentes.Select(x => "<label> - " + x.Nome + "</label>").Distinct());
            }
            else
            {
                result.Add("<label><b>Todos os docentes</b></label>");
            }

            var fullResult = new List<string>();
            if (result.All(x => x.Contains("Tod") || x.Contains("<br />")))
            {
                fullResult.Add("<div style=\"font: normal normal 9pt Tahoma;\">");
                fullResult.Add("<label><b>Todos os dados</b></label>");
                fullResult.Add("</div>");
            }
            else
            {
                fullResult.Add("<div style=\"font: normal normal 9pt Tahoma;\">");
                // Entries are joined with "<br /> ", so each label sits on its own line and the
                // explicit break entries between sections add an extra blank line.
                fullResult.Add(string.Join("<br /> ", result));
                fullResult.Add("</div>");
            }
            return string.Join(" ", fullResult);
        }

        /// <summary>
        /// One result row per group from GetData, holding its display names and one count per
        /// absence Tipo.
        /// </summary>
        public class ViewObj
        {
            public string Docente { get; set; }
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

        public List<ViewObj> GetData()
        {
            // Filtering works on a copy so RemoveAll leaves BigData intact for later calls with
            // different filters.
            List<DataService.Info> data = new List<DataService.Info>(BigData);

            if (currentFiltroAnos.Any())//Filtro por ano
            {
                // Filters combine as AND across dimensions; within one dimension a record stays if
                // it matches any selected value.
                data.RemoveAll(x => !currentFiltroAnos.Select(f => f.IdAno).Contains(x.IdAno));
            }

            if (currentFiltroTurmas.Any())//Filtro por turma
            {
                data.RemoveAll(x => !currentFiltroTurmas.Any(f => f.App == x.App && f.IdTurma == x.IdTurma));
            }

            if (currentFiltroDisciplinas.Any())//Filtro por disciplina
            {
                data.RemoveAll(x => !currentFiltroDisciplinas.Select(f => f.IdDisciplina).Contains(x.IdDisciplina));
            }

            if (currentFiltroDocentes.Any())//Filtro por docente
            {
                data.RemoveAll(x => !currentFiltroDocentes.Select(f => f.IdDocente).Contains(x.IdDocente));
            }

            // Groups use the ids plus the teacher and class names as the key, so records with
            // equal ids but different names form separate rows.
            var mapData = data.ToLookup(l => new { l.IdAno, l.IdTurma, l.IdDisciplina, l.App, l.IdDocente, l.Docente, l.Turma });

            var list = new List<ViewObj>();
            // Rows are ordered by teacher name, then year id, then class name.
            foreach (var item in mapData.OrderBy(x => x.Key.Docente).ThenBy(x => x.Key.IdAno).ThenBy(x => x.Key.Turma))
            {
                // Ano and Disciplina are not part of the key, so their names come from the group's
                // first record.
                var first = item.First();
                var newItem = new ViewObj();
                newItem.Docente = first.Docente;
                newItem.Ano = first.Ano;
                newItem.Disciplina = first.Disciplina;
                newItem.Turma = first.Turma;
                // Each record counts once toward its own Tipo; a record whose Tipo is none of
                // these six adds to no column.
                newItem.FI = item.Count(x => x.Tipo == DataService.Info.TipoFalta.FI);
                newItem.FJ = item.Count(x => x.Tipo == DataService.Info.TipoFalta.FJ);
                newItem.FP = item.Count(x => x.Tipo == DataService.Info.TipoFalta.FP);
                newItem.FD = item.Count(x => x.Tipo == DataService.Info.TipoFalta.FD);
                newItem.FM = item.Count(x => x.Tipo == DataService.Info.TipoFalta.FM);
                newItem.TPC = item.Count(x => x.Tipo == DataService.Info.TipoFalta.TPC);
                list.Add(newItem);
            }

            // Totals are rebuilt on every GetData call by summing the row counts; their name
            // fields stay null.
            currentTotal = new ViewObj();
            currentTotal.FI = list.Sum(x => x.FI);
            currentTotal.FJ = list.Sum(x => x.FJ);
            currentTotal.FP = list.Sum(x => x.FP);
            currentTotal.FD = list.Sum(x => x.FD);
            currentTotal.FM = list.Sum(x => x.FM);
            currentTotal.TPC = list.Sum(x => x.TPC);

            return list;
        }

        /// <summary>
        /// Null until GetData has run once.
        /// </summary>
        private ViewObj currentTotal { get; set; }

        /// <summary>
        /// Returns the totals from the last GetData call, so filter changes made after that call
        /// are not reflected until GetData runs again.
        /// </summary>
        public ViewObj GetTotal()
        {
            return currentTotal;
        }
    }
}
