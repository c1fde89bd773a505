// Stand-in for Microsoft SQL Server's engine: keeps the data in an in-memory SQLite database
// (Microsoft.Data.Sqlite) and runs T-SQL stored procedures statement by statement.
//
// What it runs: CREATE TABLE / INSERT / UPDATE / DELETE / SELECT as SQLite understands them, with the
// statement's @variables bound by name; CREATE PROCEDURE (parameter list with types, defaults and
// OUTPUT, a body of statements ended by ';', in an optional BEGIN ... END); inside a body also
// `SET @x = expression;` and `RETURN n;`. Parameters take their declared type's kind (number or text).
//
// The T-SQL forms rewritten for SQLite, and no others:
//   STRING_AGG(x, sep) WITHIN GROUP (ORDER BY y)  ->  string_agg(x, sep ORDER BY y)
//   INT IDENTITY(1,1)                             ->  INTEGER (with PRIMARY KEY: SQLite's rowid)
//   NVARCHAR(MAX), VARCHAR(MAX)                   ->  TEXT
//   GETDATE()                                     ->  CURRENT_TIMESTAMP
//   SYSTEM_USER                                   ->  the connection's login name, as a literal
//   CHARINDEX(find, text)                         ->  a SQLite function of that name (1-based, 0 if absent)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    class SqlError : Exception
    {
        public readonly int Number;

        public SqlError(int number, string message) : base(message)
        {
            Number = number;
        }
    }

    // One statement's outcome: a result set (Names set) or a row count.
    class Outcome
    {
        public string[] Names;
        public char[] Kinds; // 'i' int, 'l' bigint, 'f' float, 's' nvarchar(max)
        public List<object[]> Rows = new List<object[]>();
        public int CurCmd;
        public long Count;
        public bool Counted;
    }

    class CallResult
    {
        public List<Outcome> Outcomes = new List<Outcome>();
        public int ReturnStatus;
        public Dictionary<string, object> Vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public SqlError Error;
    }

    class Procedure
    {
        public string Name;
        public List<(string Name, string Type, string Default, bool Output)> Params = new List<(string, string, string, bool)>();
        public List<string> Statements;
    }

    class Database
    {
        readonly SqliteConnection sqlite = new SqliteConnection("Data Source=:memory:");
        readonly Dictionary<string, Procedure> procedures = new Dictionary<string, Procedure>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Every Execute and Call takes this one lock, so commands from all sessions run one at a
        /// time, whereas SQL Server runs sessions concurrently.
        /// </summary>
        readonly object gate = new object();

        public Database()
        {
            sqlite.Open();
            // This CHARINDEX gives 0 when either argument is null, where SQL Server's gives NULL
            // for a null argument.
            sqlite.CreateFunction("CHARINDEX", (string find, string text) => string.IsNullOrEmpty(text) || string.IsNullOrEmpty(find) ? 0 : text.IndexOf(find, StringComparison.OrdinalIgnoreCase) + 1);
        }

        public void LoadSchema(string path)
        {
            foreach (string batch in Regex.Split(File.ReadAllText(path), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                CallResult result = Execute(batch, new Dictionary<string, object>(), "sa");
                if (result.Error != null)
                {
                    throw new InvalidOperationException("schema: " + result.Error.Message + "\n" + batch);
                }
            }
        }

        // A text command: a CREATE PROCEDURE, or statements run in order.
        public CallResult Execute(string text, Dictionary<string, object> vars, string login)
        {
            CallResult result = new CallResult();
            lock (gate)
            {
                try
                {
                    string definition = Regex.Replace(text, @"^(\s*--[^\n]*\n)*\s*", "");
                    if (Regex.IsMatch(definition, @"^CREATE\s+PROC(EDURE)?\b", RegexOptions.IgnoreCase))
                    {
                        Define(definition);
                    }
                    else
                    {
                        Run(Split(text), vars, login, result);
                    }
                }
                catch (SqlError e)
                {
                    result.Error = e;
                }
            }
            return result;
        }

        public CallResult Call(string name, Dictionary<string, object> args, string login)
        {
            CallResult result = new CallResult();
            lock (gate)
            {
                try
                {
                    name = Regex.Replace(name, @"^(\[?dbo\]?\.)|[\[\]]", "", RegexOptions.IgnoreCase);
                    if (!procedures.TryGetValue(name, out Procedure proc))
                    {
                        throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
                    }
                    foreach (string arg in args.Keys)
                    {
                        if (!proc.Params.Any(p => p.Name.Equals(arg, StringComparison.OrdinalIgnoreCase)))
                        {
                            throw new SqlError(8145, arg + " is not a parameter for procedure " + proc.Name + ".");
                        }
                    }
                    foreach (var p in proc.Params)
                    {
                        if (args.TryGetValue(p.Name, out object value))
                        {
                            // Only the number-or-text kind of the declared type is applied; a
                            // declared length is not enforced, so an over-long string is kept
                            // whole where SQL Server would cut it to the parameter's length.
                            result.Vars[p.Name] = Convert(value, p.Type);
                        }
                        else if (p.Default != null)
                        {
                            result.Vars[p.Name] = Scalar(p.Default, result.Vars, login);
                        }
                        else
                        {
                            throw new SqlError(201, "Procedure or function '" + proc.Name + "' expects parameter '" + p.Name + "', which was not supplied.");
                        }
                    }
                    Run(proc.Statements, result.Vars, login, result);
                }
                catch (SqlError e)
                {
                    result.Error = e;
                }
            }
            return result;
        }

        void Define(string text)
        {
            Match m = Regex.Match(text, @"^\s*CREATE\s+PROC(?:EDURE)?\s+(?:\[?dbo\]?\.)?\[?(\w+)\]?(.*?)\bAS\b(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!m.Success)
            {
                throw new SqlError(102, "Incorrect syntax near 'CREATE PROCEDURE'.");
            }
            Procedure proc = new Procedure { Name = m.Groups[1].Value };
            string paramText = m.Groups[2].Value.Trim();
            if (paramText.StartsWith("(") && paramText.EndsWith(")"))
            {
                paramText = paramText.Substring(1, paramText.Length - 2);
            }
            foreach (string part in SplitTopLevel(paramText, ','))
            {
                Match p = Regex.Match(part.Trim(), @"^(@\w+)\s+(\w+(?:\s*\([^)]*\))?)(?:\s*=\s*(.+?))?(?:\s+(OUTPUT|OUT))?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (!p.Success)
                {
                    throw new SqlError(102, "Incorrect syntax near '" + part.Trim() + "'.");
                }
                proc.Params.Add((p.Groups[1].Value, p.Groups[2].Value, p.Groups[3].Success ? p.Groups[3].Value : null, p.Groups[4].Success));
            }
            string body = m.Groups[3].Value.Trim();
            Match block = Regex.Match(body, @"^BEGIN\b(.*)\bEND\s*;?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            proc.Statements = Split(block.Success ? block.Groups[1].Value : body);
            // A procedure of the same name is replaced without error, where SQL Server's CREATE
            // PROCEDURE fails when the object already exists.
            procedures[proc.Name] = proc;
        }

        void Run(List<string> statements, Dictionary<string, object> vars, string login, CallResult result)
        {
            // The first failing statement ends the whole batch or procedure, and the earlier
            // statements' effects stay; SQL Server goes on after many statement-level errors.
            foreach (string statement in statements)
            {
                Match set = Regex.Match(statement, @"^SET\s+(@\w+)\s*=\s*(.+)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                Match ret = Regex.Match(statement, @"^RETURN\b\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (set.Success)
                {
                    if (!vars.ContainsKey(set.Groups[1].Value))
                    {
                        throw new SqlError(137, "Must declare the scalar variable \"" + set.Groups[1].Value + "\".");
                    }
                    vars[set.Groups[1].Value] = Scalar(set.Groups[2].Value, vars, login);
                }
                else if (ret.Success)
                {
                    if (ret.Groups[1].Value.Trim() != "")
                    {
                        result.ReturnStatus = System.Convert.ToInt32(Scalar(ret.Groups[1].Value, vars, login));
                    }
                    return;
                }
                else if (!Regex.IsMatch(statement, @"^SET\s", RegexOptions.IgnoreCase))
                {
                    result.Outcomes.Add(RunSql(statement, vars, login));
                }
            }
        }

        object Scalar(string expression, Dictionary<string, object> vars, string login)
        {
            Outcome outcome = RunSql("SELECT " + expression, vars, login);
            return outcome.Rows.Count == 0 ? null : outcome.Rows[0][0];
        }

        Outcome RunSql(string statement, Dictionary<string, object> vars, string login)
        {
            string sql = Rewrite(statement, login);
            Outcome outcome = new Outcome();
            string verb = Regex.Match(sql, @"^\W*(\w+)").Groups[1].Value.ToUpperInvariant();
            outcome.CurCmd = verb == "SELECT" || verb == "WITH" ? 0xC1 : verb == "INSERT" ? 0xC3 : verb == "DELETE" ? 0xC4 : verb == "UPDATE" ? 0xC5 : 0;
            using (SqliteCommand cmd = sqlite.CreateCommand())
            {
                cmd.CommandText = sql;
                foreach (Match m in Regex.Matches(Regex.Replace(sql, "'([^']|'')*'", "''"), @"@\w+"))
                {
                    if (cmd.Parameters.Contains(m.Value))
                    {
                        continue;
                    }
                    if (!vars.TryGetValue(m.Value, out object value))
                    {
                        throw new SqlError(137, "Must declare the scalar variable \"" + m.Value + "\".");
                    }
                    cmd.Parameters.AddWithValue(m.Value, ToSqlite(value));
                }
                try
                {
                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.FieldCount == 0)
                        {
                            outcome.Count = reader.RecordsAffected;
                            outcome.Counted = outcome.CurCmd != 0;
                            return outcome;
                        }
                        outcome.Names = new string[reader.FieldCount];
                        outcome.Kinds = new char[reader.FieldCount];
                        while (reader.Read())
                        {
                            object[] row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            outcome.Rows.Add(row);
                        }
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            outcome.Names[i] = reader.GetName(i);
                            // Column types come from the returned values, not from the tables'
                            // declarations as in SQL Server: a column of all nulls falls back to
                            // its declared type, and one mixing integers and text is reported as
                            // text.
                            outcome.Kinds[i] = KindOf(outcome.Rows.Select(r => r[i]).Where(v => !(v is DBNull)).ToList(), reader, i);
                        }
                        outcome.Count = outcome.Rows.Count;
                        outcome.Counted = true;
                    }
                }
                catch (SqliteException e)
                {
                    // Every SQLite failure becomes error number 50000 with SQLite's own message,
                    // not SQL Server's number and text for that error.
                    throw new SqlError(50000, e.Message);
                }
            }
            return outcome;
        }

        static char KindOf(List<object> values, SqliteDataReader reader, int column)
        {
            if (values.Count == 0)
            {
                string declared = "";
                try { declared = reader.GetDataTypeName(column).ToUpperInvariant(); } catch (Exception) { }
                return declared.Contains("INT") ? 'i' : declared.Contains("REAL") || declared.Contains("FLOA") ? 'f' : 's';
            }
            if (values.All(v => v is long))
            {
                return values.All(v => (long)v >= int.MinValue && (long)v <= int.MaxValue) ? 'i' : 'l';
            }
            return values.All(v => v is long || v is double) ? 'f' : 's';
        }

        static string Rewrite(string sql, string login)
        {
            sql = Regex.Replace(sql, @"\)\s*WITHIN\s+GROUP\s*\(\s*(ORDER\s+BY\s[^)]*)\)", " $1)", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bINT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)", "INTEGER", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bN?VARCHAR\s*\(\s*MAX\s*\)", "TEXT", RegexOptions.IgnoreCase);
            // CURRENT_TIMESTAMP yields SQLite's UTC time as text, where GETDATE returns the
            // server's local time as a datetime.
            sql = Regex.Replace(sql, @"\bGETDATE\s*\(\s*\)", "CURRENT_TIMESTAMP", RegexOptions.IgnoreCase);
            return Regex.Replace(sql, @"\bSYSTEM_USER\b", "'" + login.Replace("'", "''") + "'", RegexOptions.IgnoreCase);
        }

        // A parameter takes its declared type's kind, as SQL Server converts an argument.
        static object Convert(object value, string type)
        {
            string t = type.ToUpperInvariant();
            if (value is string s && Regex.IsMatch(t, "^(INT|BIGINT|SMALLINT|TINYINT|BIT)") && long.TryParse(s.Trim(), out long l))
            {
                return l;
            }
            if (value is string f && Regex.IsMatch(t, "^(FLOAT|REAL|DECIMAL|NUMERIC|MONEY)") && double.TryParse(f.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
            {
                return d;
            }
            if (!(value is string) && value != null && !(value is DBNull) && Regex.IsMatch(t, "CHAR"))
            {
                return System.Convert.ToString(ToSqlite(value), CultureInfo.InvariantCulture);
            }
            return value;
        }

        static object ToSqlite(object value)
        {
            switch (value)
            {
                case null: return DBNull.Value;
                case bool b: return b ? 1L : 0L;
                case decimal m: return (double)m;
                case DateTime t: return t.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                case Guid g: return g.ToString();
                default: return value;
            }
        }

        // Statements end at ';' outside quotes, brackets and parentheses; comments are dropped.
        static List<string> Split(string text)
        {
            StringBuilder clean = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\'')
                {
                    int end = i + 1;
                    while (end < text.Length && !(text[end] == '\'' && (end + 1 >= text.Length || text[end + 1] != '\'')))
                    {
                        end += text[end] == '\'' ? 2 : 1;
                    }
                    clean.Append(text, i, Math.Min(end + 1, text.Length) - i);
                    i = end;
                }
                else if (c == '-' && i + 1 < text.Length && text[i + 1] == '-')
                {
                    while (i < text.Length && text[i] != '\n') i++;
                    clean.Append('\n');
                }
                else if (c == '/' && i + 1 < text.Length && text[i + 1] == '*')
                {
                    int end = text.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? text.Length : end + 1;
                    clean.Append(' ');
                }
                else
                {
                    clean.Append(c);
                }
            }
            return SplitTopLevel(clean.ToString(), ';').Select(s => s.Trim()).Where(s => s != "").ToList();
        }

        static List<string> SplitTopLevel(string text, char separator)
        {
            List<string> parts = new List<string>();
            int depth = 0, start = 0;
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\'') quoted = !quoted;
                else if (quoted) continue;
                else if (c == '(' || c == '[') depth++;
                else if (c == ')' || c == ']') depth--;
                else if (c == separator && depth == 0)
                {
                    parts.Add(text.Substring(start, i - start));
                    start = i + 1;
                }
            }
            if (text.Substring(start).Trim() != "")
            {
                parts.Add(text.Substring(start));
            }
            return parts;
        }
    }
}
