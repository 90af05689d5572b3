/*
 * Holds the absence records loaded for a date range and the set of lesson start times chosen as a
 * filter, and turns them into per-slot counts and filter descriptions. LoadData clears the filter
 * and replaces the records, and GetAllTempos lists the distinct start times in time order. GetData
 * filters by the chosen start times, groups by start and end, counts each absence type and keeps
 * every record behind each row. It then stores column totals for GetTotal, so GetTotal returns
 * null until GetData has run.
 */
using EnsinoBasico;
using InovarMais.Core.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Info = EstatisticaFaltas.DataService.Info;

namespace EstatisticaFaltas.Tempos
{
    public class EstatisticaTempoVM
    {
        /// <summary>
        /// Records for the loaded date range. The list starts empty so the other methods work
        /// before LoadData, and each load replaces it whole.
        /// </summary>
        private List<Info> BigData;
        /// <summary>
        /// Start times chosen as a filter. Empty means GetData applies no filtering. JFiltros
        /// assigns its own list here, so this reference can change.
        /// </summary>
        public List<String> currentFiltroTempo { get; set; }
        private ViewObj currentTotal { get; set; }

        public EstatisticaTempoVM()
        {
            BigData = new List<Info>();
            currentFiltroTempo = new List<string>();
        }

        public List<string> GetAllTempos()
        {
            var list = new List<string>();
            // Sorts by parsed time rather than by text, so "9:00" comes before "10:00". A start
            // time that DateTime.Parse cannot read throws here.
            var gr = BigData.Select(l => l.HoraInicio).Distinct().OrderBy(f => DateTime.Parse(f));
            foreach (var d in gr)
            {
                list.Add(d);
            }
            return list;
        }

        public void LoadData(DateTime start, DateTime finish)
        {
            // Clears the filter before loading so start times chosen for the old range do not
            // carry into the new data.
            this.ResetFilters();
            this.BigData = DataService.GetDisciplinas(start, finish, SessionHelper.GetFromSession().AnoLectivo.Inteiro);
        }

        public void ResetFilters()
        {
            currentFiltroTempo.Clear();
        }

        public string GetCurrentFilters()
        {
            var allTempos = GetAllTempos();

            var textList = new List<string>();
            if (allTempos.Count() != currentFiltroTempo.Count())
            {
                textList.AddRange(currentFiltroTempo.Distinct());
            }

            if (!textList.Any())
            {
                return "Todos os dados";
            }

            var texttotal = "Filtros ativos: " + string.Join("; ", textList);
            // Cuts longer text to its first 160 characters plus "...", so the result is at most
            // 163 characters.
            if (texttotal.Length > 160)
            {
                return texttotal.Substring(0, 160) + "...";
            }
            return texttotal;
        }

        public string GetCurrentFiltersHtml()
        {
            var allTempos = GetAllTempos();

            var textList = new List<string>();
            // Checks for an empty selection here, so both an empty and a full selection produce
            // the "all data" label.
            if (allTempos.Count() != currentFiltroTempo.Count() && currentFiltroTempo.Count() > 0)
            {
                textList.Add("<label><b>Tempos:</b></label>");
                // Distinct runs after wrapping each time in a label, so a start time repeated in
                // the selection is shown once.
                textList.AddRange(currentFiltroTempo.Select(x => "<label> - " + x + "</label>").Distinct());
            }
            else
            {
                textList.Add("<label><b>Todos os dados exibidos</b></label>");
            }

            var templist = new List<string>();
            templist.Add("<div style=\"font: normal normal 9pt Tahoma;\">");
            templist.Add(string.Join("<br /> ", textList));
            templist.Add("</div>");
            return string.Join(" ", templist);
        }

        /// <summary>
        /// Aplica os filtros atuais aos dados
        /// </summary>
        /// <returns>Lista de objetos</returns>
        public List<ViewObj> GetData()
        {
            // Copies the records so RemoveAll leaves BigData whole for later calls with other
            // filters.
            var finalValue = new List<Info>(BigData);
            if (currentFiltroTempo.Any())
            {
                // Keeps only records whose start time is selected. End times play no part in
                // filtering.
                finalValue.RemoveAll(x => !currentFiltroTempo.Contains(x.HoraInicio));
            }

            // Groups by the start and end pair, so one start time with two end times gives two
            // rows. Rows are ordered by parsed start, then by parsed end.
            var groupby = finalValue.ToLookup(l => new { l.HoraInicio, l.HoraFim }).OrderBy(x => DateTime.Parse(x.Key.HoraInicio)).ThenBy(x => DateTime.Parse(x.Key.HoraFim));

            var list = new List<ViewObj>();

            foreach (var item in groupby)
            {
                // A lookup group always holds at least one record, and the slot label is taken
                // from it.
                var sample = item.First();
                var view = new ViewObj();

                view.Tempo = sample.HoraInicio + " - " + sample.HoraFim;
                // Records whose type is none of these six still appear in QuemFaltou but add to no
                // count.
                view.FI = item.Count(x => x.Tipo == Info.TipoFalta.FI);
                view.FJ = item.Count(x => x.Tipo == Info.TipoFalta.FJ);
                view.FP = item.Count(x => x.Tipo == Info.TipoFalta.FP);
                view.FD = item.Count(x => x.Tipo == Info.TipoFalta.FD);
                view.FM = item.Count(x => x.Tipo == Info.TipoFalta.FM);
                view.TPC = item.Count(x => x.Tipo == Info.TipoFalta.TPC);

                view.QuemFaltou = new List<ViewObj.AlunoComFalta>();
                // Adds one entry per record in the group. JConsultarFaltas regroups these by day
                // and class.
                foreach (var f in item)
                {
                    var a = new ViewObj.AlunoComFalta();
                    a.Dia = f.DataFalta;
                    a.Aluno = f.Aluno;
                    a.IdAno = f.IdAno;
                    a.Processo = f.Processo.ToString();
                    a.TipoFalta = f.Tipo;
                    a.Turma = f.Turma;
                    view.QuemFaltou.Add(a);
                }

                list.Add(view);
            }
            // valores totais calculados
            this.currentTotal = new ViewObj();
            // Sums the rows just built, so the totals match the filtered rows. Each call to
            // GetData overwrites them.
            currentTotal.FI = list.Sum(x => x.FI);
            currentTotal.FJ = list.Sum(x => x.FJ);
            currentTotal.FP = list.Sum(x => x.FP);
            currentTotal.FD = list.Sum(x => x.FD);
            currentTotal.FM = list.Sum(x => x.FM);
            currentTotal.TPC = list.Sum(x => x.TPC);

            return list;
        }

        /// <summary>
        /// Returns the totals from the last GetData call, or null if it has not run.
        /// </summary>
        public ViewObj GetTotal()
        {
            return currentTotal;
        }

        /// <summary>
        /// One report row: the "start - end" label, a count for each absence type, and the records
        /// behind those counts.
        /// </summary>
        public class ViewObj
        {
            public string Tempo { get; set; }
            public int FI { get; set; }
            public int FJ { get; set; }
            public int FP { get; set; }
            public int FD { get; set; }
            public int FM { get; set; }
            public int TPC { get; set; }
            public List<AlunoComFalta> QuemFaltou { get; set; }

            public ViewObj()
            {
            }

            /// <summary>
            /// One absence record, shown in the detail popup and exported to Excel.
            /// </summary>
            public class AlunoComFalta
            {
                public string Processo { get; set; }
                public string Aluno { get; set; }
                public DateTime Dia { get; set; }
                public int IdAno { get; set; }
                public string Turma { get; set; }
                public Info.TipoFalta TipoFalta { get; set; }
            }
        }
    }
}
