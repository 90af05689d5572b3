// Stand-in for the in-house framework that the library imports and this repository lacks: the
// DataTable, DataRow, Dictionary, DateTime and object extensions, AppItem, FormBase, and the
// session, application and message helpers of EnsinoBasico. Written from their callers.
using Gizmox.WebGUI.Common;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using SWF = System.Windows.Forms;

namespace InovarMais.Core.Shared
{
    public enum AppItem
    {
        Primario,
        Secundario
    }
}

namespace InovarMais.Core.Extensions
{
    public static class Extensions
    {
        public static string To_ddmmyyyy_ZeroPadded(this DateTime date)
        {
            return date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
        }

        public static T DeepClone<T>(this T source)
        {
            var serializer = new XmlSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, source);
                stream.Position = 0;
                return (T)serializer.Deserialize(stream);
            }
        }
    }
}

namespace InovarMais.Core.Extensions.Collections
{
    public static class DictionaryExtensions
    {
        public static TValue Try<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
        {
            TValue value;
            return key != null && dictionary.TryGetValue(key, out value) ? value : defaultValue;
        }
    }
}

namespace InovarMais.Core.Extensions.Data
{
    public static class DataExtensions
    {
        /// <summary>
        /// One item per row: each column fills the property of its name, whatever the case;
        /// columns with no such property and null values are passed over.
        /// </summary>
        public static List<T> ToTypedList<T>(this DataTable table) where T : new()
        {
            var properties = typeof(T).GetProperties().Where(p => p.CanWrite).ToList();
            var list = new List<T>();
            foreach (DataRow row in table.Rows)
            {
                var item = new T();
                foreach (DataColumn column in table.Columns)
                {
                    var property = properties.FirstOrDefault(p => string.Equals(p.Name, column.ColumnName, StringComparison.OrdinalIgnoreCase));
                    if (property == null || row.IsNull(column)) continue;
                    var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                    property.SetValue(item, type.IsEnum ? Enum.ToObject(type, row[column]) : Convert.ChangeType(row[column], type, CultureInfo.InvariantCulture));
                }
                list.Add(item);
            }
            return list;
        }

        public static Dictionary<int, string> ToDictionary(this DataTable table, string keyColumn, string valueColumn)
        {
            var dictionary = new Dictionary<int, string>();
            foreach (DataRow row in table.Rows)
            {
                dictionary[Convert.ToInt32(row[keyColumn])] = row.IsNull(valueColumn) ? null : row[valueColumn].ToString();
            }
            return dictionary;
        }

        public static List<object> Distinct(this DataTable table, string column)
        {
            return table.Rows.Cast<DataRow>().Where(r => !r.IsNull(column)).Select(r => r[column]).Distinct().ToList();
        }

        /// <summary>
        /// The rows that DataTable.Select picks, as a table of the same columns.
        /// </summary>
        public static DataTable SelectToDT(this DataTable table, string filter)
        {
            var result = table.Clone();
            foreach (var row in table.Select(filter))
            {
                result.ImportRow(row);
            }
            return result;
        }

        public static string Try(this DataRow row, string column)
        {
            return row.Table.Columns.Contains(column) && !row.IsNull(column) ? row[column].ToString() : null;
        }

        public static int Try(this DataRow row, string column, int defaultValue)
        {
            return row.Table.Columns.Contains(column) && !row.IsNull(column) ? Convert.ToInt32(row[column]) : defaultValue;
        }
    }
}

namespace InovarMais.Core.Web
{
    public class FormBase : Gizmox.WebGUI.Forms.Form
    {
        /// <summary>
        /// Hands a file to the user as a download: here it is saved under that name in the folder
        /// that the setting PastaDownloads names.
        /// </summary>
        protected void SendFile(byte[] data, string fileName, DownloadContentType contentType)
        {
            var pasta = ConfigurationManager.AppSettings["PastaDownloads"];
            Directory.CreateDirectory(pasta);
            File.WriteAllBytes(Path.Combine(pasta, fileName), data);
        }
    }
}

namespace EnsinoBasico
{
    public class AnoLectivo
    {
        /// <summary>
        /// The year the school year starts in.
        /// </summary>
        public int Inteiro { get; set; }
    }

    public class Sessao
    {
        public AnoLectivo AnoLectivo { get; set; }
    }

    public static class SessionHelper
    {
        // A school year starts on 1 September.
        private static readonly Sessao sessao = new Sessao
        {
            AnoLectivo = new AnoLectivo { Inteiro = DateTime.Today.Month >= 9 ? DateTime.Today.Year : DateTime.Today.Year - 1 }
        };

        /// <summary>
        /// The running program's one session.
        /// </summary>
        public static Sessao GetFromSession()
        {
            return sessao;
        }
    }

    public class Config
    {
        public bool TemProfissional { get; set; }
    }

    public class Aplicacao
    {
        public Config Config { get; set; }
    }

    public static class ApplicationHelper
    {
        private static readonly Aplicacao aplicacao = new Aplicacao
        {
            Config = new Config { TemProfissional = bool.Parse(ConfigurationManager.AppSettings["TemProfissional"] ?? "false") }
        };

        public static Aplicacao GetFromApplication()
        {
            return aplicacao;
        }
    }

    public static class MyMsg
    {
        /// <summary>
        /// A warning window that, like the web framework's message box, does not block its caller.
        /// </summary>
        public static void W(string text)
        {
            var form = new SWF.Form { Text = "Aviso", Width = 360, Height = 120 };
            form.Controls.Add(new SWF.Label { Text = text, Dock = SWF.DockStyle.Fill });
            form.Show();
        }
    }
}
