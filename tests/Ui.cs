using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace EstatisticaFaltas.Tests
{
    /// <summary>
    /// Drives the pop-ups as a user does: the mouse pressed and released on a grid cell or a link,
    /// buttons clicked, boxes checked.
    /// </summary>
    public static class Ui
    {
        public static T Get<T>(Control form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        public static void Press(Form form, string button)
        {
            Get<Button>(form, button).PerformClick();
            Application.DoEvents();
        }

        public static void Click(Control control, Point point)
        {
            foreach (var method in new[] { "OnMouseDown", "OnMouseUp", "OnClick", "OnMouseClick" })
            {
                control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0) });
            }
            Application.DoEvents();
        }

        /// <summary>
        /// Clicks the check box of a grid's row (its first column).
        /// </summary>
        public static void Tick(Form form, string grid, int row)
        {
            var view = Get<DataGridView>(form, grid);
            var cell = view.GetCellDisplayRectangle(0, row, false);
            Click(view, new Point(cell.X + cell.Width / 2, cell.Y + cell.Height / 2));
        }

        public static bool[] Ticks(Form form, string grid)
        {
            return Get<DataGridView>(form, grid).Rows.Cast<DataGridViewRow>().Select(r => (bool)r.Cells[0].Value).ToArray();
        }

        public static void ClickLink(Form form, string link)
        {
            Click(Get<LinkLabel>(form, link), new Point(5, 5));
        }

        /// <summary>
        /// The text of the warning window MyMsg.W opened, closing it; null when none is open.
        /// </summary>
        public static string Aviso()
        {
            var aviso = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Aviso");
            var texto = aviso?.Controls[0].Text;
            aviso?.Close();
            return texto;
        }
    }
}
