/*
 * Loads absence rows for a date range and the session's school year, lets the caller choose years,
 * classes, subjects and students as filters, and turns the filtered rows into per-student count
 * rows. LoadData must run first, because it clears the four filter lists and replaces the raw row
 * list that every other method reads. The GetAll methods build the selectable options from those
 * rows. The summary methods compare the chosen filters with those options. GetData or
 * GetDataComModulos group and count the rows that pass the filters, and each grouping call also
 * stores column totals that GetTotal returns afterwards.
 */
using EnsinoBasico;
using Gizmox.WebGUI.Common;
using Gizmox.WebGUI.Forms;
using InovarMais.Core.Shared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EstatisticaFaltas.Alunos
{
    public class EstatisticaAlunosVM
    {
        /// <summary>
        /// Raw rows from DataService. It starts empty, so every getter returns empty lists and
        /// GetData returns an empty result until LoadData runs. Only LoadData replaces it, and the
        /// grouping methods copy it before filtering.
        /// </summary>
        private List<DataService.Info> BigData;

        /// <summary>
        /// Each filter list holds the caller's selection. An empty list means no restriction in
        /// GetData, and a list as long as the matching GetAll result is reported as all in the
        /// summaries.
        /// </summary>
        public List<Ano> currentFiltroAnos { get; set; }
        public List<Turma> currentFiltroTurmas { get; set; }
        public List<Disciplina> currentFiltroDisciplinas { get; set; }
        public List<Aluno> currentFiltroAlunos { get; set; }
        /// <summary>
        /// Column sums of the last GetData or GetDataComModulos result. It is null until one of
        /// them runs, and each call overwrites it.
        /// </summary>
        private ViewObj currentTotal { get; set; }

        public EstatisticaAlunosVM()
        {
            this.BigData = new List<DataService.Info>();

            this.currentFiltroAnos = new List<Ano>();
            this.currentFiltroTurmas = new List<Turma>();
            this.currentFiltroDisciplinas = new List<Disciplina>();
            this.currentFiltroAlunos = new List<Aluno>();
        }

        /// <summary>
        /// Builds one option per distinct (IdAno, Ano) pair, ordered by IdAno. Anonymous types
        /// compare all their members, so one IdAno with two different names yields two entries,
        /// which also changes the count that the summary methods compare against.
        /// </summary>
        public List<Ano> GetAllAnos()
        {
            var list = new List<Ano>();
            foreach (var x in this.BigData.Select(l => new
            {
                l.IdAno,
                l.Ano
            }).Distinct().OrderBy(f => f.IdAno))
            {
                list.Add(new Ano()
                {
                    IdAno = x.IdAno,
                    Nome = x.Ano
                });
            }
            return (list);
        }
        /// <summary>
        /// Takes distinct combinations of year, class id, name and App, ordered by year and then
        /// name. App stays in the key so each option carries the App value that GetData matches
        /// together with IdTurma; App equality follows that type's own Equals.
        /// </summary>
        public List<Turma> GetAllTurmas()
        {
            var list = new List<Turma>();
            foreach (var x in BigData.Select(l => new
            {
                l.IdAno,
                l.IdTurma,
                l.Turma,
                l.App
            }).Distinct().OrderBy(f => f.IdAno).ThenBy(f => f.Turma))
            {
                list.Add(new Turma()
                {
                    IdAno = x.IdAno,
                    IdTurma = x.IdTurma,
                    Nome = x.Turma,
                    App = x.App
                });
            }
            return (list);
        }
        /// <summary>
        /// Creates one entry per distinct (Processo, Aluno) pair, ordered by name. Each entry lists
        /// the distinct year, class and subject ids found in every row with that Processo. The
        /// inner FindAll rescans all rows for each student, so the cost grows with students times
        /// rows.
        /// </summary>
        public List<Aluno> GetAllAlunos()
        {
            var list = new List<Aluno>();
            foreach (var x in BigData.Select(l => new
            {
                l.Processo,
                l.Aluno
            }).Distinct().OrderBy(f => f.Aluno))
            {
                var all = BigData.FindAll(f => f.Processo == x.Processo);
                var idsAno = all.Select(f => f.IdAno).Distinct().ToList();
                var idsTurma = all.Select(f => f.IdTurma).Distinct().ToList();
                var idsDisciplina = all.Select(f => f.IdDisciplina).Distinct().ToList();
                list.Add(new Aluno()
                {
                    Processo = x.Processo,
                    Nome = x.Aluno,
                    IdsAno = idsAno,
                    IdsDisciplina = idsDisciplina,
                    IdsTurma = idsTurma
                });
            }
            return (list);
        }
        /// <summary>
        /// Creates one entry per distinct (IdDisciplina, Disciplina) pair, ordered by name, with
        /// the distinct year and class ids from every row of that subject. Like GetAllAlunos, it
        /// rescans all rows for each entry.
        /// </summary>
        public List<Disciplina> GetAllDisciplinas()
        {
            var list = new List<Disciplina>();
            foreach (var x in this.BigData.Select(l => new
            {
                l.IdDisciplina,
                l.Disciplina
            }).Distinct().OrderBy(f => f.Disciplina))
            {
                var all = BigData.FindAll(f => f.IdDisciplina == x.IdDisciplina);
                var idsAno = all.Select(f => f.IdAno).Distinct().ToList();
                var idsTurma = all.Select(f => f.IdTurma).Distinct().ToList();
                list.Add(new Disciplina()
                {
                    IdDisciplina = x.IdDisciplina,
                    Nome = x.Disciplina,
                    IdsAno = idsAno,
                    IdsTurma = idsTurma
                });
            }
            return (list);
        }

        /// <summary>
        /// Filters are cleared before the rows are replaced, so ids chosen against the old data are
        /// never applied to the new rows. The school year comes from the current session's
        /// AnoLectivo.
        /// </summary>
        public void LoadData(DateTime start, DateTime finish)
        {
            this.ResetFilters();
            this.BigData = DataService.GetDisciplinas(start, finish, SessionHelper.GetFromSession().AnoLectivo.Inteiro);
        }

        /// <summary>
        /// Clears the existing lists in place instead of assigning new ones, so any other reference
        /// to these list objects also sees the empty selection.
        /// </summary>
        public void ResetFilters()
        {
            this.currentFiltroAnos.Clear();
            this.currentFiltroTurmas.Clear();
            this.currentFiltroDisciplinas.Clear();
            this.currentFiltroAlunos.Clear();
        }
        public string GetCurrentFilters()
        {
            var anos = this.GetAllAnos();
            var turmas = this.GetAllTurmas();
            var listDisciplinas = this.GetAllDisciplinas();
            var listAlunos = this.GetAllAlunos();

            List<string> list = new List<string>();
            if (anos.Count() != currentFiltroAnos.Count())
            {
                list.AddRange(currentFiltroAnos.Select(x => x.Nome).Distinct());
            }
            else
            {
                list.Add("Todos os anos");
            }
            if (turmas.Count() != currentFiltroTurmas.Count())
            {
                list.AddRange(currentFiltroTurmas.Select(x => x.Nome).Distinct());
            }
            else
            {
                list.Add("Todas as turmas");
            }
            if (listDisciplinas.Count() != currentFiltroDisciplinas.Count())
            {
                list.AddRange(currentFiltroDisciplinas.Select(x => x.Nome).Distinct());
            }
            else
            {
                list.Add("Todas as disciplinas");
            }
            if (listAlunos.Count() != currentFiltroAlunos.Count())
            {
                list.AddRange(currentFiltroAlunos.Select(x => x.Nome).Distinct());
            }
            else
            {
                list.Add("Todos os alunos");
            }
            // Every entry containing Tod means each dimension reported its all label, so a single
            // combined label replaces them.
            if (list.All(x => x.Contains("Tod")))
            {
                return "Todos os dados";
            }
            var result = "Filtros ativos: " + string.Join("; ", list);
            // Caps the text at 160 characters. A 200-character result becomes its first 160
            // characters plus three dots, 163 characters in all.
            if (result.Length > 160)
            {
                return result.Substring(0, 160) + "...";
            }
            return result;
        }
        /// <summary>
        /// HTML form of the summary. Unlike GetCurrentFilters, a dimension with an empty selection
        /// shows its all label here, and selected names follow a bold heading as separate labels.
        /// </summary>
        public string GetCurrentFiltersHtml()
        {
            var anos = this.GetAllAnos();
            var turmas = this.GetAllTurmas();
            var listDisciplinas = this.GetAllDisciplinas();
            var listAlunos = this.GetAllAlunos();

            List<string> list = new List<string>();
            if (anos.Count != currentFiltroAnos.Count() && currentFiltroAnos.Count() > 0)
            {
                list.Add("<label><b>Anos:</b></label>");
                list.AddRange(currentFiltroAnos.Select(x => ("<label> - " + x.Nome + "</label>")).Distinct());
            }
            else
            {
                list.Add("<label><b>Todos os anos</b></label>");
            }

            // Separator entries between dimensions. The final join also puts a break between every
            // pair of entries, so sections end up two breaks apart.
            list.Add("<br />");
            if (turmas.Count != currentFiltroTurmas.Count() && currentFiltroTurmas.Count() > 0)
            {
                list.Add("<label><b>Turmas:</b></label>");
                // Removes every occurrence of " ano" from class names, so a name such as "10º ano
                // B" is shown as "10º B".
                list.AddRange(currentFiltroTurmas.Select(x => ("<label> - " + x.Nome.Replace(" ano", "") + "</label>")).Distinct());
            }
            else
            {
                list.Add("<label><b>Todas as turmas</b></label>");
            }

            list.Add("<br />");
            if (listDisciplinas.Count != currentFiltroDisciplinas.Count() && currentFiltroDisciplinas.Count() > 0)
            {
                list.Add("<label><b>Disciplinas:</b></label>");
                list.AddRange(currentFiltroDisciplinas.Select(x => ("<label> - " + x.Nome + "</label>")).Distinct());
            }
            else
            {
                list.Add("<label><b>Todas as disciplinas</b></label>");
            }

            list.Add("<br />");
            if (listAlunos.Count != currentFiltroAlunos.Count() && currentFiltroAlunos.Count() > 0)
            {
                list.Add("<label><b>Alunos:</b></label>");
                list.AddRange(currentFiltroAlunos.Select(x => ("<label> - " + x.Nome + "</label>")).Distinct());
            }
            else
            {
                list.Add("<label><b>Todos os alunos</b></label>");
            }

            var l = new List<string>();
            if (list.All(x => x.Contains("Tod") || x.Contains("<br />")))
            {
                l.Add("<div style=\"font: normal normal 9pt Tahoma;\">");
                l.Add("<label><b>Todos os dados</b></label>");
                l.Add("</div>");
            }
            else
            {
                l.Add("<div style=\"font: normal normal 9pt Tahoma;\">");
                l.Add(string.Join("<br /> ", list));
                l.Add("</div>");
            }

            return (string.Join(" ", l));
        }

        /// <summary>
        /// Returns one row per group of filtered rows that share year, class, subject, student
        /// Processo and App. Each row carries a count per type and the group's module labels.
        /// </summary>
        public List<ViewObj> GetData()
        {
            // Works on a copy so RemoveAll never shrinks BigData. Each filter applies only when
            // its list is non-empty.
            List<DataService.Info> current = new List<DataService.Info>(this.BigData);
            if (currentFiltroAnos.Any())
            {
                current.RemoveAll(x => !currentFiltroAnos.Select(f => f.IdAno).Contains(x.IdAno));
            }
            if (currentFiltroTurmas.Any())
            {
                // Classes match on the App and IdTurma pair, not on IdTurma alone.
                current.RemoveAll(x => !currentFiltroTurmas.Any(f => f.App == x.App && f.IdTurma == x.IdTurma));
            }
            if (currentFiltroDisciplinas.Any())
            {
                current.RemoveAll(x => !currentFiltroDisciplinas.Select(f => f.IdDisciplina).Contains(x.IdDisciplina));
            }
            if (currentFiltroAlunos.Any())
            {
                current.RemoveAll(x => !currentFiltroAlunos.Select(f => f.Processo).Contains(x.Processo));
            }

            // The lookup key compares all five members. The names on each output row come from the
            // first row of its group, so when rows in a group carry different names, only the
            // first one shows.
            var lookup = current.ToLookup(l => new { l.IdAno, l.IdTurma, l.IdDisciplina, l.Processo, l.App });

            var result = new List<ViewObj>();
            foreach (var x in lookup)
            {
                var first = x.First();
                ViewObj vo = new ViewObj();
                vo.Aluno = first.Aluno;
                vo.Ano = first.Ano;
                vo.Disciplina = first.Disciplina;
                vo.Turma = first.Turma;

                // Each column counts the group's rows with that Tipo; only these eight Tipo values
                // are counted.
                vo.FI = x.Count(x => x.Tipo == DataService.Info.TipoFalta.FI);
                vo.FJ = x.Count(x => x.Tipo == DataService.Info.TipoFalta.FJ);
                vo.FP = x.Count(x => x.Tipo == DataService.Info.TipoFalta.FP);
                vo.FD = x.Count(x => x.Tipo == DataService.Info.TipoFalta.FD);
                vo.FM = x.Count(x => x.Tipo == DataService.Info.TipoFalta.FM);
                vo.TPC = x.Count(x => x.Tipo == DataService.Info.TipoFalta.TPC);
                vo.RJ = x.Count(x => x.Tipo == DataService.Info.TipoFalta.RJ);
                vo.RI = x.Count(x => x.Tipo == DataService.Info.TipoFalta.RI);

                // Collects module labels type by type, only for types counted above, then removes
                // duplicates and keeps the first appearance. Example: two FI rows and one FJ row,
                // all in module "M1 - Intro", give FI 2, FJ 1 and Modulo "M1 - Intro". A row with
                // blank code and designation adds an empty string, which still takes part in the
                // join.
                var modules = new List<string>();
                if (vo.FI > 0)
                {
                    modules.AddRange(x.Where(x => x.Tipo == DataService.Info.TipoFalta.FI).Select(x => GetModulo(x.CodigoModulo, x.DesignacaoModulo)));
                }
                if (vo.FJ > 0)
                {
                    modules.AddRange(x.Where(x => x.Tipo == DataService.Info.TipoFalta.FJ).Select(x => GetModulo(x.CodigoModulo, x.DesignacaoModulo)));
                }
                if (vo.FP > 0)
                {
                    modules.AddRange(x.Where(x => x.Tipo == DataService.Info.TipoFalta.FP).Select(x => GetModulo(x.CodigoModulo, x.DesignacaoModulo)));
                }
                if (vo.FD > 0)
                {
                    modules.AddRange(x.Where(x => x.Tipo == DataService.Info.TipoFalta.FD).Select(x => GetModulo(x.CodigoModulo, x.DesignacaoModulo)));
                }
                if (vo.FM > 0)
                {
                    modules.AddRange(x.Where(x => x.Tipo == DataService.Info.TipoFalta.FM).Select(x => GetModulo(x.CodigoModulo, x.DesignacaoModulo)));
                }
                if (vo.TPC > 0)
                {
                    modules.AddRange(x.Where(x => x.Tipo == DataService.Info.TipoFalta.TPC).Select(x => GetModulo(x.CodigoModulo, x.DesignacaoModulo)));
                }
                if (vo.RJ > 0)
                {
                    modules.AddRange(x.Where(x => x.Tipo == DataService.Info.TipoFalta.RJ).Select(x => GetModulo(x.CodigoModulo, x.DesignacaoModulo)));
                }
                if (vo.RI > 0)
                {
                    modules.AddRange(x.Where(x => x.Tipo == DataService.Info.TipoFalta.RI).Select(x => GetModulo(x.CodigoModulo, x.DesignacaoModulo)));
                }
                modules = modules.Distinct().ToList();
                // Modulo stays null when no module label was collected.
                if (modules != null && modules.Any())
                {
                    vo.Modulo = string.Join(" | ", modules);
                }

                result.Add(vo);
            }
            // The totals sum the columns of the returned rows, so they follow the same filters;
            // GetTotal reads them afterwards.
            currentTotal = new ViewObj();
            currentTotal.FI = result.Sum(x => x.FI);
            currentTotal.FJ = result.Sum(x => x.FJ);
            currentTotal.FP = result.Sum(x => x.FP);
            currentTotal.FD = result.Sum(x => x.FD);
            currentTotal.FM = result.Sum(x => x.FM);
            currentTotal.TPC = result.Sum(x => x.TPC);
            currentTotal.RJ = result.Sum(x => x.RJ);
            currentTotal.RI = result.Sum(x => x.RI);

            return (result);
        }

        /// <summary>
        /// Returns an empty string only when both parts are null, empty or whitespace. Otherwise it
        /// joins them with " - " even if one part is blank, so code "M2" with a null designation
        /// gives "M2 - ".
        /// </summary>
        private string GetModulo(string codigoModulo, string designacaoModulo)
        {
            if (string.IsNullOrWhiteSpace(codigoModulo) && string.IsNullOrWhiteSpace(designacaoModulo))
            {
                return "";
            }
            return ($"{codigoModulo} - {designacaoModulo}");
        }
        /// <summary>
        /// With the flag off, this simply returns GetData. With it on, the module code and
        /// designation join the grouping key, so one student, class and subject can produce several
        /// rows, one per module, and each item counts only in its module's row. The filter steps
        /// repeat those in GetData and must be changed together with them.
        /// </summary>
        public List<ViewObj> GetDataComModulos(bool comDivisaoFaltasPorModulo)
        {
            if (!comDivisaoFaltasPorModulo)
            {
                return this.GetData();
            }
            List<DataService.Info> current = new List<DataService.Info>(this.BigData);
            if (currentFiltroAnos.Any())
            {
                current.RemoveAll(x => !currentFiltroAnos.Select(f => f.IdAno).Contains(x.IdAno));
            }
            if (currentFiltroTurmas.Any())
            {
                current.RemoveAll(x => !currentFiltroTurmas.Any(f => f.App == x.App && f.IdTurma == x.IdTurma));
            }
            if (currentFiltroDisciplinas.Any())
            {
                current.RemoveAll(x => !currentFiltroDisciplinas.Select(f => f.IdDisciplina).Contains(x.IdDisciplina));
            }
            if (currentFiltroAlunos.Any())
            {
                current.RemoveAll(x => !currentFiltroAlunos.Select(f => f.Processo).Contains(x.Processo));
            }

            var lookup = current.ToLookup(l => new { l.IdAno, l.IdTurma, l.IdDisciplina, l.Processo, l.App, l.CodigoModulo, l.DesignacaoModulo });

            var result = new List<ViewObj>();
            foreach (var x in lookup)
            {
                var first = x.First();
                ViewObj vo = new ViewObj();
                vo.Aluno = first.Aluno;
                vo.Ano = first.Ano;
                vo.Disciplina = first.Disciplina;
                vo.Turma = first.Turma;

                vo.FI = x.Count(x => x.Tipo == DataService.Info.TipoFalta.FI);
                vo.FJ = x.Count(x => x.Tipo == DataService.Info.TipoFalta.FJ);
                vo.FP = x.Count(x => x.Tipo == DataService.Info.TipoFalta.FP);
                vo.FD = x.Count(x => x.Tipo == DataService.Info.TipoFalta.FD);
                vo.FM = x.Count(x => x.Tipo == DataService.Info.TipoFalta.FM);
                vo.TPC = x.Count(x => x.Tipo == DataService.Info.TipoFalta.TPC);
                vo.RJ = x.Count(x => x.Tipo == DataService.Info.TipoFalta.RJ);
                vo.RI = x.Count(x => x.Tipo == DataService.Info.TipoFalta.RI);

                // The label comes from the group key. A group whose code and designation are both
                // blank keeps Modulo null instead of getting " - ".
                if (!string.IsNullOrWhiteSpace(x.Key.CodigoModulo) || !string.IsNullOrWhiteSpace(x.Key.DesignacaoModulo))
                {
                    vo.Modulo = string.Format("{0} - {1}", x.Key.CodigoModulo, x.Key.DesignacaoModulo);
                }
                result.Add(vo);
            }
            currentTotal = new ViewObj();
            currentTotal.FI = result.Sum(x => x.FI);
            currentTotal.FJ = result.Sum(x => x.FJ);
            currentTotal.FP = result.Sum(x => x.FP);
            currentTotal.FD = result.Sum(x => x.FD);
            currentTotal.FM = result.Sum(x => x.FM);
            currentTotal.TPC = result.Sum(x => x.TPC);
            currentTotal.RJ = result.Sum(x => x.RJ);
            currentTotal.RI = result.Sum(x => x.RI);

            return (result);
        }

        /// <summary>
        /// Returns the totals object from the most recent grouping call, or null if none has run.
        /// Callers receive the stored instance itself, not a copy.
        /// </summary>
        public ViewObj GetTotal()
        {
            return (currentTotal);
        }


        public class Ano
        {
            public int IdAno { get; set; }
            public string Nome { get; set; }
        }
        /// <summary>
        /// The id lists hold every year, class and subject in which the student has rows, as built
        /// by GetAllAlunos.
        /// </summary>
        public class Aluno
        {
            public int Processo { get; set; }
            public string Nome { get; set; }

            public List<int> IdsAno { get; set; }
            public List<int> IdsTurma { get; set; }
            public List<int> IdsDisciplina { get; set; }
        }
        /// <summary>
        /// App is copied from the rows and is matched together with IdTurma when filtering.
        /// </summary>
        public class Turma
        {
            public int IdAno { get; set; }
            public int IdTurma { get; set; }
            public string Nome { get; set; }
            public AppItem App { get; set; }
        }
        /// <summary>
        /// The id lists hold every year and class in which the subject has rows, as built by
        /// GetAllDisciplinas.
        /// </summary>
        public class Disciplina
        {
            public List<int> IdsAno { get; set; }
            public List<int> IdsTurma { get; set; }
            public int IdDisciplina { get; set; }
            public string Nome { get; set; }
        }

        /// <summary>
        /// One output row. It has display names from its group's first row, a count per type, and
        /// Modulo, which stays null when no module label applies.
        /// </summary>
        public class ViewObj
        {
            public string Aluno { get; set; }
            public string Ano { get; set; }
            public string Turma { get; set; }
            public string Disciplina { get; set; }

            public int FI { get; set; }
            public int FJ { get; set; }
            public int FP { get; set; }
            public int FD { get; set; }
            public int FM { get; set; }
            public int TPC { get; set; }
            public int RJ { get; set; }
            public int RI { get; set; }
            public string Modulo { get; set; }
        }
    }
}
