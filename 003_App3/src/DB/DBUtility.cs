/*
 * Helpers that turn .NET values and model metadata into pieces of SQL text.
 * GetDBReadableProperties reads a model's DBAttribute markings to list the columns to read.
 * ObjectToString renders one value as a SQL literal, quoting strings through CleanDataBaseString.
 * The small builders wrap already-rendered key and value text into bracketed names, equality tests
 * and range tests. None of these methods touch a connection; they only produce strings.
 */
using App3.Domain.DB;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace App3.sqlite
{
    public static partial class DBUtility
    {
        /// <summary>
        /// Only attributes declared directly on the property count (inherit: false), and Single
        /// throws if a property carries more than one DBAttribute. A property is listed when it is
        /// marked as a record or read-record and not flagged NotRead. An empty ColumnName falls
        /// back to the property name.
        /// </summary>
        public static List<string> GetDBReadableProperties<T>() where T : BaseModel
        {
            List<string> list = new List<string>();
            PropertyInfo[] properties = typeof(T).GetProperties();
            foreach (PropertyInfo propertyInfo in properties)
            {
                object[] customAttributes = propertyInfo.GetCustomAttributes(typeof(DBAttribute), inherit: false);
                if (customAttributes.Length != 0)
                {
                    DBAttribute attribute = customAttributes.Cast<DBAttribute>().Single();
                    if ((attribute.IsADBRecord || attribute.IsADBRecordForRead) && !attribute.NotRead)
                    {
                        if (attribute.ColumnName != "")
                        {
                            list.Add(attribute.ColumnName);
                        }
                        else
                        {
                            list.Add(propertyInfo.Name);
                        }
                    }
                }
            }
            return list;
        }

        public static string CleanDataBaseString(string str)
        {
            // Doubles each single quote so the text can sit inside a quoted SQL literal, e.g.
            // O'Neil becomes O''Neil; null passes through as null.
            return str?.Replace("'", "''");
        }

        /// <summary>
        /// Each type check below can overwrite result, while bool returns early. A type matching
        /// none of the checks, for example a Guid, yields an empty string. Null and DBNull both
        /// give NULL, and an empty string gives null.
        /// </summary>
        public static string ObjectToString(object n)
        {
            if (n == null)
			{
                return "NULL";
			}

            string result = "";
            Type typeDBNull = DBNull.Value.GetType();
            Type typeString = Type.GetType("System.String");
            Type typeByte = Type.GetType("System.Byte");
            Type typeInt32 = Type.GetType("System.Int32");
            Type typeInt64 = Type.GetType("System.Int64");
            Type typeInt16 = Type.GetType("System.Int16");
            Type typeDateTime = Type.GetType("System.DateTime");
            Type typeDouble = Type.GetType("System.Double");
            Type typeDecimal = Type.GetType("System.Decimal");
            if (n.GetType() == typeString)
            {
                if ((string)n == "")
                {
                    result = "null";
                }
                else
                {
                    result = "'" + CleanDataBaseString(n.ToString()) + "'";
                }
            }

            if (n.GetType() == typeDBNull)
            {
                result = "NULL";
            }

            if (n.GetType() == typeDateTime)
            {
                // Dates before 1900 are clamped to 1 January 1900 at midnight before formatting.
                if (((DateTime)n).Year < 1900)
                {
                    n = new DateTime(1900, 1, 1, 0, 0, 0);
                }

                if (n.ToString() == "")
                {
                    result = "null";
                }
                else
                {
                    result = "'" + ((DateTime)n).ToString(Format_Date_Time, CultureInfo.InvariantCulture) + "'";
                }

                // After formatting with Format_Date_Time in the invariant culture, every dot in
                // the quoted text is turned into a colon.
                result = result.Replace(".", ":");
            }

            if (n.GetType() == typeof(bool))
            {
                if ((bool)n)
                {
                    return "1";
                }

                return "0";
            }

            if ((n.GetType() == typeInt32) || (n.GetType() == typeInt64) || (n.GetType() == typeInt16) || (n.GetType() == typeByte))
            {
                result = n.ToString();
            }

            if (n.GetType() == typeDouble || n.GetType() == typeDecimal || n.GetType() == typeof(float))
            {
                // These types use the current culture's ToString, so a decimal comma is swapped
                // for a dot: 3,5 becomes 3.5.
                result = n.ToString().Replace(',', '.');
            }

            return result;
        }



        public static long checkLong(object n)
        {
            // DBNull maps to the sentinel -1. Any other value goes through Convert.ToInt64, which
            // throws for values it cannot convert.
            if (n.GetType() == DBNull.Value.GetType())
            {
                return -1L;
            }

            return Convert.ToInt64(n);
        }

        /// <summary>
        /// ParseDbColumn("T", "C") gives [T].[C]; both names are placed inside the brackets
        /// unchanged.
        /// </summary>
        public static string ParseDbColumn(string tablename, string columnname)
        {
            return "[" + tablename + "].[" + columnname + "]";
        }

        /// <summary>
        /// key and val are inserted verbatim, so val must already be a rendered literal, e.g. from
        /// ObjectToString: uguale("[T].[Id]", "5") gives " ([T].[Id] = 5) ".
        /// </summary>
        public static string uguale(string key, string val)
        {
            return $" ({key} = {val}) ";
        }

        public static string ugualeIgnoreCase(string key, string val)
        {
            return $" (UPPER({key}) = UPPER({val})) ";
        }

        /// <summary>
        /// Both bounds are exclusive: compreso("1", "5", "x") gives ((x &gt; 1) AND (x &lt; 5)), so
        /// x equal to 1 or 5 fails.
        /// </summary>
        public static string compreso(string min, string max, string val)
        {
            return $"(({val} > {min}) AND ({val} < {max}))";
        }
    }
}
