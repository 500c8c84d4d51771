// Stand-in for a SQL Server database, which these machines lack: tables kept in memory, running only the
// statement forms that this project sends and answering them as SQL Server would. Any other statement
// throws NotSupportedException. It also keeps the versions that VersionedHistoryRegistry records.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;

namespace MilaLia.Core
{
    internal class MemoryDatabase
    {
        private class Column
        {
            public string Name;
            public bool Identity;
            public bool NotNull;
        }

        private class Table
        {
            public readonly List<Column> Columns = new List<Column>();
            public readonly List<object[]> Rows = new List<object[]>();
            public int NextIdentity = 1;

            public int IndexOf(string column)
            {
                var index = Columns.FindIndex(c => string.Equals(c.Name, column, StringComparison.OrdinalIgnoreCase));
                if (index < 0)
                    throw new InvalidOperationException("Invalid column name '" + column + "'.");
                return index;
            }
        }

        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant;
        private static readonly Regex CreateTable = new Regex(@"^create\s+table\s+(?:dbo\.)?(\w+)\s*\((.*)\)$", Options);
        private static readonly Regex Insert = new Regex(@"^insert\s+into\s+(?:dbo\.)?(\w+)\s*\(([^)]*)\)\s*values\s*\(([^)]*)\)$", Options);
        private static readonly Regex Select = new Regex(@"^select\s+(count\(\*\)|max\(\s*(\w+)\s*\)|\w+)\s+from\s+(?:dbo\.)?([\w.]+)(?:\s+where\s+(.+))?$", Options);
        private static readonly Regex Condition = new Regex(@"^(\w+)\s*=\s*('(?:[^']|'')*'|-?\d+)\s*(?:and\s+|$)", Options);

        private readonly Dictionary<string, Table> tables = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);
        private readonly List<KeyValuePair<string, int>> versions = new List<KeyValuePair<string, int>>();

        internal DataTable Execute(string statement, params SqlParameter[] parameters)
        {
            var sql = statement.Trim();
            lock (tables)
            {
                Match m;
                if ((m = Select.Match(sql)).Success)
                    return RunSelect(m.Groups[1].Value, m.Groups[2].Value, FindTable(m.Groups[3].Value), m.Groups[4].Value);

                if ((m = Insert.Match(sql)).Success)
                {
                    RunInsert(FindTable(m.Groups[1].Value), Split(m.Groups[2].Value), Split(m.Groups[3].Value), parameters);
                    return null;
                }

                if ((m = CreateTable.Match(sql)).Success)
                {
                    RunCreate(m.Groups[1].Value, m.Groups[2].Value);
                    return null;
                }
            }

            throw new NotSupportedException("Statement not supported by the in-memory database: " + sql);
        }

        internal List<int> Versions(string registry)
        {
            lock (versions)
                return versions.Where(v => v.Key == registry).Select(v => v.Value).ToList();
        }

        internal void AddVersion(string registry, int version)
        {
            lock (versions)
                versions.Add(new KeyValuePair<string, int>(registry, version));
        }

        private void RunCreate(string name, string definitions)
        {
            if (tables.ContainsKey(name))
                throw new InvalidOperationException("There is already an object named '" + name + "' in the database.");

            var table = new Table();
            foreach (var definition in Split(definitions))
            {
                // Column types are dropped here, so a value is kept as the parameter gave it,
                // whereas SQL Server converts it to the declared type.
                table.Columns.Add(new Column
                {
                    Name = definition.Split(' ', '\t', '\r', '\n')[0],
                    Identity = Regex.IsMatch(definition, @"\bidentity\b", Options),
                    NotNull = Regex.IsMatch(definition, @"\bnot\s+null\b|\bprimary\s+key\b", Options)
                });
            }
            tables[name] = table;
        }

        private static void RunInsert(Table table, List<string> columns, List<string> values, SqlParameter[] parameters)
        {
            if (columns.Count != values.Count)
                throw new InvalidOperationException("The insert names " + columns.Count + " columns and " + values.Count + " values.");

            var row = table.Columns.Select(c => (object)DBNull.Value).ToArray();
            for (var i = 0; i < columns.Count; i++)
            {
                // This stub accepts only @parameters as inserted values, whereas SQL Server also
                // takes literals and expressions.
                if (!values[i].StartsWith("@"))
                    throw new NotSupportedException("Only parameters are supported as inserted values: " + values[i]);

                var parameter = parameters.FirstOrDefault(p => string.Equals(p.ParameterName.TrimStart('@'), values[i].Substring(1), StringComparison.OrdinalIgnoreCase));
                if (parameter == null)
                    throw new InvalidOperationException("Must declare the scalar variable \"" + values[i] + "\".");
                row[table.IndexOf(columns[i])] = Copy(parameter.Value ?? DBNull.Value);
            }

            for (var i = 0; i < table.Columns.Count; i++)
            {
                // An identity column always gets NextIdentity, overwriting any value the insert
                // gave, whereas SQL Server refuses an explicit identity value unless
                // IDENTITY_INSERT is on.
                if (table.Columns[i].Identity)
                    row[i] = table.NextIdentity;
                else if (table.Columns[i].NotNull && row[i] is DBNull)
                    throw new InvalidOperationException("Cannot insert the value NULL into column '" + table.Columns[i].Name + "'.");
            }

            table.NextIdentity++;
            table.Rows.Add(row);
        }

        private static DataTable RunSelect(string expression, string maxColumn, Table table, string where)
        {
            // Rows come back in insertion order, whereas SQL Server promises no order without
            // ORDER BY.
            var rows = table.Rows.Where(Filter(table, where)).ToList();
            var result = new DataTable();

            if (expression.StartsWith("count", StringComparison.OrdinalIgnoreCase))
            {
                result.Columns.Add("", typeof(object));
                result.Rows.Add(rows.Count);
            }
            else if (maxColumn != "")
            {
                var index = table.IndexOf(maxColumn);
                var values = rows.Select(r => r[index]).Where(v => !(v is DBNull)).ToList();
                result.Columns.Add(table.Columns[index].Name, typeof(object));
                result.Rows.Add(values.Count == 0 ? DBNull.Value : values.Max(v => (IComparable)v));
            }
            else if (int.TryParse(expression, out var constant))
            {
                result.Columns.Add("", typeof(object));
                rows.ForEach(r => result.Rows.Add(constant));
            }
            else
            {
                var index = table.IndexOf(expression);
                result.Columns.Add(table.Columns[index].Name, typeof(object));
                rows.ForEach(r => result.Rows.Add(Copy(r[index])));
            }

            return result;
        }

        /// <summary>
        /// The conditions "column = literal" joined by "and", with whole numbers or quoted strings, and
        /// strings compared without regard to case, as SQL Server's default collation does.
        /// </summary>
        private static Func<object[], bool> Filter(Table table, string where)
        {
            var conditions = new List<Func<object[], bool>>();
            var rest = where.Trim();
            while (rest != "")
            {
                var m = Condition.Match(rest);
                if (!m.Success)
                    throw new NotSupportedException("Condition not supported by the in-memory database: " + rest);

                var index = table.IndexOf(m.Groups[1].Value);
                var literal = m.Groups[2].Value;
                if (literal.StartsWith("'"))
                {
                    var text = literal.Substring(1, literal.Length - 2).Replace("''", "'");
                    conditions.Add(r => r[index] is string s && string.Equals(s, text, StringComparison.OrdinalIgnoreCase));
                }
                else
                {
                    var number = long.Parse(literal);
                    conditions.Add(r => !(r[index] is DBNull) && Convert.ToInt64(r[index]) == number);
                }
                rest = rest.Substring(m.Length);
            }

            return r => conditions.All(c => c(r));
        }

        private Table FindTable(string name)
        {
            if (string.Equals(name, "INFORMATION_SCHEMA.TABLES", StringComparison.OrdinalIgnoreCase))
            {
                // This view has only TABLE_SCHEMA and TABLE_NAME, whereas SQL Server's
                // INFORMATION_SCHEMA.TABLES also has TABLE_CATALOG and TABLE_TYPE.
                var schema = new Table();
                schema.Columns.Add(new Column { Name = "TABLE_SCHEMA" });
                schema.Columns.Add(new Column { Name = "TABLE_NAME" });
                schema.Rows.AddRange(tables.Keys.Select(t => new object[] { "dbo", t }));
                return schema;
            }

            if (!tables.TryGetValue(name, out var table))
                throw new InvalidOperationException("Invalid object name '" + name + "'.");
            return table;
        }

        /// <summary>Splits a list on the commas that stand outside parentheses.</summary>
        private static List<string> Split(string list)
        {
            var items = new List<string>();
            int depth = 0, start = 0;
            for (var i = 0; i <= list.Length; i++)
            {
                if (i == list.Length || (list[i] == ',' && depth == 0))
                {
                    items.Add(list.Substring(start, i - start).Trim());
                    start = i + 1;
                }
                else if (list[i] == '(')
                    depth++;
                else if (list[i] == ')')
                    depth--;
            }
            return items;
        }

        /// <summary>A stored or read byte array is a copy, as data that crosses to a server is.</summary>
        private static object Copy(object value)
        {
            return value is byte[] bytes ? bytes.ToArray() : value;
        }
    }
}
