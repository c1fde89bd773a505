// Stand-in for the Jet OLE DB text driver behind System.Data.OleDb.OleDbDataAdapter, which Mono lacks
// ("OleDb is not implemented"): just the members parseCsvFileToDataTableObject calls. It reads the file
// that `SELECT * FROM [name]` names in the connection string's Data Source folder as comma-delimited text
// with no header row (HDR=No), columns named F1, F2, ... as the text driver names them, double-quoted
// fields honoured. In namespace DataAccess, so C#'s name lookup finds it before the System.Data.OleDb import.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace DataAccess
{
    public class OleDbDataAdapter : IDisposable
    {
        readonly string path;

        public OleDbDataAdapter(string selectCommandText, string selectConnectionString)
        {
            string folder = Regex.Match(selectConnectionString, "Data Source=\"?([^\";]*)").Groups[1].Value.TrimEnd('\\');
            path = Path.Combine(folder, Regex.Match(selectCommandText, @"FROM\s+\[([^\]]+)\]", RegexOptions.IgnoreCase).Groups[1].Value);
        }

        public int Fill(DataTable dataTable)
        {
            int rows = 0;
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.Length == 0) continue;
                List<string> fields = Fields(line);
                while (dataTable.Columns.Count < fields.Count)
                {
                    dataTable.Columns.Add("F" + (dataTable.Columns.Count + 1));
                }
                dataTable.Rows.Add(fields.ToArray());
                rows++;
            }
            return rows;
        }

        static List<string> Fields(string line)
        {
            List<string> fields = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (c == '"' && quoted && i + 1 < line.Length && line[i + 1] == '"')
                {
                    field.Append('"');
                    i++;
                }
                else if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (c == ',' && !quoted)
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else
                {
                    field.Append(c);
                }
            }
            fields.Add(field.ToString());
            return fields;
        }

        public void Dispose()
        {
        }
    }
}
