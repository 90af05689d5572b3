// Stand-in for SQL Server and for the in-house framework's database access (SQL, BdItem). No SQL
// Server can run here, so SQL.Q runs the given T-SQL on PostgreSQL through Npgsql, rewriting only
// what PostgreSQL cannot run as written: "select [distinct] top(n) ..." to "... limit n", and
// "isnull(" to "coalesce(". The three databases are three schemas of one PostgreSQL database, each
// chosen by the search path of its connection string (App.config, named after the BdItem).
using Npgsql;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;

namespace InovarMais.Core
{
    public enum BdItem
    {
        Common,
        mSqlConnection,
        TomixICCOR
    }

    public static class SQL
    {
        public static readonly DbParameter[] EmptyParam = new DbParameter[0];

        public static DbParameter Parameter(string name, object value)
        {
            return new NpgsqlParameter(name, value);
        }

        /// <summary>
        /// The database name of that BdItem's connection, as written before ".dbo.table".
        /// </summary>
        public static string GetBdName(BdItem bd)
        {
            return new NpgsqlConnectionStringBuilder(ConnectionString(bd)).Database;
        }

        public static DataTable Q(BdItem bd, string sql, params DbParameter[] parameters)
        {
            using (var connection = new NpgsqlConnection(ConnectionString(bd)))
            using (var command = new NpgsqlCommand(ToPostgres(sql), connection))
            {
                command.Parameters.AddRange(parameters);
                var table = new DataTable();
                new NpgsqlDataAdapter(command).Fill(table);
                return table;
            }
        }

        private static string ConnectionString(BdItem bd)
        {
            return ConfigurationManager.ConnectionStrings[bd.ToString()].ConnectionString;
        }

        private static string ToPostgres(string sql)
        {
            sql = Regex.Replace(sql, @"\bisnull\s*\(", "coalesce(", RegexOptions.IgnoreCase);
            var top = Regex.Match(sql, @"^(\s*select\s+(distinct\s+)?)top\s*\(\s*(\d+)\s*\)", RegexOptions.IgnoreCase);
            if (top.Success)
            {
                sql = top.Groups[1].Value + sql.Substring(top.Length) + " limit " + top.Groups[3].Value;
            }
            return sql;
        }
    }
}
