/*
 * Describes a chart: its title, its kind, and series of named values whose totals set the axis
 * maximum.
 */
using System.Collections.Generic;
using System.Linq;

namespace EstatisticaFaltas.Graficos
{
    public class GraphInfo
    {
        public string Titulo { get; set; }

        public List<DataSource> Valores { get; set; }

        public Tipo TipoGrafico { get; set; }

        public int Max()
        {
            // Rounds the largest series total up to a multiple of four: totals 10 and 13 give 13/4
            // = 3.25, ceiling 4, result 16. An empty Valores list makes Max throw.
            var quarto = Valores.Max(x => x.DicValues.Sum(f => f.Value)) / 4;
            return (int)System.Math.Ceiling(quarto) * 4;
        }

        public class DataSource
        {
            public string SerieName { get; set; }

            public Dictionary<string, double> DicValues { get; set; }

            public int Total { get; set; }

        }

        public enum Tipo
        {
            AnosComMaisFaltas = 0,
            TurmasComMaisFaltas = 1,
            DisciplinasComMaisFaltas = 2,
            AlunosComMaisFaltas = 3,
            ProfessoresComMaisFaltas = 4,
            Flexivel = 5,
        }
    }
}
