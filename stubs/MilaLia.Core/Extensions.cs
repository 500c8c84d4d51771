// Stand-in for the extension methods of the maker's core library (MilaLia.Core) that this project calls.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace MilaLia.Core.Extensions
{
    public static class StringExtensions
    {
        /// <summary>string.Format with this string as the format.</summary>
        public static string FormatWith(this string format, params object[] args)
        {
            return string.Format(format, args);
        }
    }
}

namespace MilaLia.Core.Extensions.Data
{
    public static class DataTableExtensions
    {
        /// <summary>The first row's first cell as T; the default where there is no row or the cell is null.</summary>
        public static T FirstCell<T>(this DataTable table, T defaultValue = default(T))
        {
            if (table.Rows.Count == 0 || table.Rows[0][0] is DBNull)
                return defaultValue;
            return As<T>(table.Rows[0][0]);
        }

        /// <summary>The first column, a null cell giving the default of T.</summary>
        public static List<T> ColumnAsList<T>(this DataTable table)
        {
            return table.Rows.Cast<DataRow>().Select(r => r[0] is DBNull ? default(T) : As<T>(r[0])).ToList();
        }

        private static T As<T>(object value)
        {
            return value is T typed ? typed : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}

namespace MilaLia.Core.Extensions.Collections
{
    public static class EnumerableExtensions
    {
        /// <summary>Runs the action on each item.</summary>
        public static void Apply<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }
}
