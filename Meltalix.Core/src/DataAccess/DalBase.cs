/*
 * Static helpers that turn one DataRow column into a .NET value: each getter asks IsNull first and
 * only then passes the raw object to Convert, so a NULL column never reaches a conversion.
 */
using System;
using System.Data;

namespace Meltalix.Core.DataAccess
{
    /// <summary>
    /// Typed reads of a data row's columns; a DBNull value gives the type's default.
    /// </summary>
    public class DalBase
    {
        public static string GetString(DataRow row, string column)
        {
            // NULL gives null here, whereas the numeric getters give 0.
            return IsNull(row, column) ? null : Convert.ToString(row[column]);
        }

        public static int GetInt(DataRow row, string column)
        {
            return IsNull(row, column) ? 0 : Convert.ToInt32(row[column]);
        }

        public static long GetLong(DataRow row, string column)
        {
            return IsNull(row, column) ? 0 : Convert.ToInt64(row[column]);
        }

        public static ulong GetULong(DataRow row, string column)
        {
            return IsNull(row, column) ? 0 : Convert.ToUInt64(row[column]);
        }

        /// <summary>
        /// A BIT(1) column arrives as UInt64, so the value is converted rather than cast.
        /// </summary>
        public static bool GetBool(DataRow row, string column)
        {
            return !IsNull(row, column) && Convert.ToBoolean(row[column]);
        }

        public static DateTime GetDateTime(DataRow row, string column)
        {
            // A NULL date comes back as DateTime.MinValue, so callers test for that value.
            return IsNull(row, column) ? DateTime.MinValue : Convert.ToDateTime(row[column]);
        }

        public static T GetType<T>(DataRow row, string column)
        {
            return GetEnum<T>(row, column);
        }

        public static T GetEnum<T>(DataRow row, string column)
        {
            // A stored 3 goes through Convert.ToInt32 and becomes T's member numbered 3; T must be
            // an enum type.
            return IsNull(row, column) ? default(T) : (T)Enum.ToObject(typeof(T), Convert.ToInt32(row[column]));
        }

        private static bool IsNull(DataRow row, string column)
        {
            // A column name the row lacks throws from the indexer rather than counting as null.
            return row[column] == DBNull.Value;
        }
    }
}
