// Stand-in for SQL Server, for running and testing the DAL library on a machine without one.
// Each database (Initial Catalog) is an in-memory SQLite database that holds the shipped schema;
// the T-SQL that the library sends is translated to SQLite and run there. The lengths of
// char columns are checked, and a session in a transaction has the databases to itself until it ends.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// The outcome of one statement: a result set (Names, Kinds, Rows) or the rows affected
    /// </summary>
    public class StatementResult
    {
        public string[] Names;
        public char[] Kinds;
        public List<object[]> Rows;
        public int RecordsAffected;
    }

    public class SqliteBackend
    {
        private readonly string schema;
        private readonly Dictionary<string, SqliteConnection> catalogs = new Dictionary<string, SqliteConnection>(StringComparer.OrdinalIgnoreCase);
        private readonly object gate = new object();

        public SqliteBackend(string schemaSql)
        {
            schema = schemaSql;
        }

        /// <summary>
        /// Runs one T-SQL statement in the named database, with the parameters of an RPC call
        /// </summary>
        public StatementResult Execute(string catalog, string sql, IDictionary<string, object> parameters)
        {
            lock (gate)
            {
                SqliteConnection conn = Open(catalog);
                using (SqliteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = Translate(sql, catalog);
                    foreach (KeyValuePair<string, object> p in parameters)
                    {
                        // DateTime parameters are stored as text in yyyy-MM-dd HH:mm:ss.fff form
                        // and compared as text, whereas SQL Server keeps datetime as a typed value
                        // rounded to about 3 ms.
                        object value = p.Value is DateTime d ? d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) : p.Value;
                        cmd.Parameters.AddWithValue(p.Key, value ?? DBNull.Value);
                    }
                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.FieldCount == 0)
                        {
                            return new StatementResult { RecordsAffected = reader.RecordsAffected };
                        }
                        StatementResult result = new StatementResult { Names = new string[reader.FieldCount], Kinds = new char[reader.FieldCount], Rows = new List<object[]>() };
                        while (reader.Read())
                        {
                            if (result.Rows.Count == 0)
                            {
                                SetKinds(reader, result);
                            }
                            object[] row = new object[reader.FieldCount];
                            for (int i = 0; i < row.Length; i++)
                            {
                                row[i] = reader.IsDBNull(i) ? null : Convert(reader.GetValue(i), result.Kinds[i]);
                            }
                            result.Rows.Add(row);
                        }
                        if (result.Rows.Count == 0)
                        {
                            SetKinds(reader, result);
                        }
                        return result;
                    }
                }
            }
        }

        /// <summary>
        /// Begins (begin) or ends (commit, rollback) the transaction of the calling session
        /// </summary>
        public void Transaction(string catalog, string command)
        {
            if (command == "begin")
            {
                Monitor.Enter(gate);
                try
                {
                    Execute(catalog, command, new Dictionary<string, object>());
                }
                catch
                {
                    Monitor.Exit(gate);
                    throw;
                }
                return;
            }
            try
            {
                Execute(catalog, command, new Dictionary<string, object>());
            }
            finally
            {
                Monitor.Exit(gate);
            }
        }

        private SqliteConnection Open(string catalog)
        {
            if (!catalogs.TryGetValue(catalog, out SqliteConnection conn))
            {
                conn = new SqliteConnection("Data Source=" + Uri(catalog));
                conn.Open();
                using (SqliteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = Regex.Replace(Translate(schema, catalog), @"\b(\w+)(\s+n?(?:var)?char\s*\(\s*(\d+)\s*\))", "$1$2 check(length($1) <= $3)", RegexOptions.IgnoreCase);
                    cmd.ExecuteNonQuery();
                }
                catalogs[catalog] = conn;
            }
            return conn;
        }

        private static string Uri(string catalog)
        {
            return "file:" + catalog + "?mode=memory&cache=shared";
        }

        private static void SetKinds(SqliteDataReader reader, StatementResult result)
        {
            for (int i = 0; i < reader.FieldCount; i++)
            {
                result.Names[i] = reader.GetName(i);
                string type;
                try
                {
                    type = reader.GetDataTypeName(i).ToLowerInvariant();
                }
                catch (InvalidOperationException)
                {
                    type = "";
                }
                result.Kinds[i] = KindOf(type);
            }
        }

        /// <summary>
        /// The SQL Server type a column is sent as: I int, L bigint, M decimal, F float, D datetime, S nvarchar
        /// </summary>
        private static char KindOf(string type)
        {
            switch (type)
            {
                case "int":
                case "smallint":
                case "tinyint":
                    return 'I';
                case "bigint":
                case "integer":
                    return 'L';
                case "decimal":
                case "numeric":
                case "money":
                    return 'M';
                case "float":
                case "real":
                    return 'F';
                case "datetime":
                case "smalldatetime":
                case "date":
                    return 'D';
                default:
                    // Column types outside this list, bit for one, are sent as nvarchar text,
                    // unlike SQL Server, which sends each column in its own type.
                    return 'S';
            }
        }

        private static object Convert(object value, char kind)
        {
            switch (kind)
            {
                case 'I':
                    return System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
                case 'L':
                    return System.Convert.ToInt64(value, CultureInfo.InvariantCulture);
                case 'M':
                    return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                case 'F':
                    return System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                case 'D':
                    return DateTime.Parse(value.ToString(), CultureInfo.CurrentCulture);
                default:
                    return System.Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// T-SQL to SQLite: [names], db.dbo.table, TOP n, a number joined to a keyword, identity columns,
        /// and the column name Using, a keyword in SQLite
        /// </summary>
        public string Translate(string sql, string catalog)
        {
            string[] parts = Regex.Split(sql, "('(?:[^']|'')*')");
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i];
                if (i % 2 == 0)
                {
                    part = Regex.Replace(part, @"(?:\[(\w+)\]|\b(\w+))\s*\.\s*(?:\[dbo\]|dbo)\s*\.\s*", m => Qualifier(m.Groups[1].Value + m.Groups[2].Value, catalog), RegexOptions.IgnoreCase);
                    part = Regex.Replace(part, @"\[([^\]]*)\]", "\"$1\"");
                    part = Regex.Replace(part, @"(?<![\w.@$""])(\d+(?:\.\d+)?)(?=[A-Za-z_])", "$1 ");
                    part = Regex.Replace(part, @"\bUsing\b", "\"Using\"", RegexOptions.IgnoreCase);
                    part = Regex.Replace(part, @"\b(?:big)?int\s+identity\s*\(\s*\d+\s*,\s*\d+\s*\)", "integer", RegexOptions.IgnoreCase);
                }
                text.Append(part);
            }
            string result = text.ToString();
            // Only a TOP n right at the start of a select becomes LIMIT. SQL Server also accepts
            // TOP in subqueries, with parentheses and in update or delete, and those forms pass
            // through unchanged here.
            Match top = Regex.Match(result, @"^\s*select\s+top\s+(\d+)\s", RegexOptions.IgnoreCase);
            if (top.Success)
            {
                result = "select " + result.Substring(top.Length).TrimEnd().TrimEnd(';') + " limit " + top.Groups[1].Value;
            }
            return result;
        }

        private string Qualifier(string database, string catalog)
        {
            if (database.Equals(catalog, StringComparison.OrdinalIgnoreCase))
            {
                return "";
            }
            SqliteConnection conn = Open(catalog);
            Open(database);
            using (SqliteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "select count(*) from pragma_database_list where name = $name";
                cmd.Parameters.AddWithValue("$name", database);
                if (System.Convert.ToInt64(cmd.ExecuteScalar()) == 0)
                {
                    cmd.CommandText = "attach database $uri as \"" + database + "\"";
                    cmd.Parameters.AddWithValue("$uri", Uri(database));
                    cmd.ExecuteNonQuery();
                }
            }
            return "\"" + database + "\".";
        }
    }
}
