using MiniExcelLibs;
using System.Collections.Generic;
using System.IO;

namespace EstatisticaFaltas
{
    /// <summary>
    /// Writes a list as an .xlsx: a header of the items' property names, then one row per item.
    /// </summary>
    public static class ExportadorExcel
    {
        public static byte[] Export<T>(List<T> lista)
        {
            using (var stream = new MemoryStream())
            {
                stream.SaveAs(lista);
                return stream.ToArray();
            }
        }
    }
}
