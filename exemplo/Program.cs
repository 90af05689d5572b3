using EstatisticaFaltas.Disciplinas;
using System;
using System.Globalization;
using System.Windows.Forms;

namespace EstatisticaFaltas.Exemplo
{
    /// <summary>
    /// Plays the subject statistics screen's part: loads the absences of a period for the
    /// session's school year, prints them, then opens the filter dialog and prints them again as
    /// filtered when the user presses Filtrar or Limpar.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("uso: Exemplo.exe <início aaaa-mm-dd> <fim aaaa-mm-dd>");
                return 2;
            }
            var vm = new EstatisticaDisciplinaVM();
            vm.LoadData(DateTime.Parse(args[0], CultureInfo.InvariantCulture), DateTime.Parse(args[1], CultureInfo.InvariantCulture));
            Mostrar(vm);

            var filtros = new JFiltros();
            filtros.Populate(vm, () => Mostrar(vm));
            Application.Run(filtros);
            return 0;
        }

        private static void Mostrar(EstatisticaDisciplinaVM vm)
        {
            Console.WriteLine(vm.GetCurrentFilters());
            Console.WriteLine("Ano | Turma | Disciplina | FI FJ FP FD FM TPC");
            foreach (var linha in vm.GetData())
            {
                Console.WriteLine($"{linha.Ano} | {linha.Turma} | {linha.Disciplina} | {linha.FI} {linha.FJ} {linha.FP} {linha.FD} {linha.FM} {linha.TPC}");
            }
            var total = vm.GetTotal();
            Console.WriteLine($"Total | | | {total.FI} {total.FJ} {total.FP} {total.FD} {total.FM} {total.TPC}");
        }
    }
}
