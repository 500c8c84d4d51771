// Stand-in for the SQL class of the maker's core library (MilaLia.Core), and for SQL Server behind it,
// which these machines lack: each connection string names one database kept in memory (see
// MemoryDatabase), reached by any caller that gives the same string.
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Data.SqlClient;
using MilaLia.Core.Shared;

namespace MilaLia.Core
{
    public static class SQL
    {
        private static readonly ConcurrentDictionary<BdItem, string> ConnectionStrings = new ConcurrentDictionary<BdItem, string>();

        private static readonly ConcurrentDictionary<string, MemoryDatabase> Databases = new ConcurrentDictionary<string, MemoryDatabase>();

        public static void SetConnectionString(BdItem bd, string connectionString)
        {
            ConnectionStrings[bd] = connectionString;
        }

        public static string GetConnectionString(BdItem bd)
        {
            if (!ConnectionStrings.TryGetValue(bd, out var connectionString))
                throw new InvalidOperationException("No connection string is set for " + bd + ".");
            return connectionString;
        }

        /// <summary>Runs a query and gives its result.</summary>
        public static DataTable Q(BdItem bd, string query)
        {
            return Database(bd).Execute(query);
        }

        /// <summary>Runs an insert whose values are given as parameters.</summary>
        public static void I(BdItem bd, string statement, params SqlParameter[] parameters)
        {
            Database(bd).Execute(statement, parameters);
        }

        /// <summary>Runs a statement that gives no result.</summary>
        public static void X(BdItem bd, string statement)
        {
            Database(bd).Execute(statement);
        }

        internal static MemoryDatabase Database(BdItem bd)
        {
            return Databases.GetOrAdd(GetConnectionString(bd), _ => new MemoryDatabase());
        }
    }
}
