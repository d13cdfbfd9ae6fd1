/*
 * Converts raw values read from SQLite rows into .NET values and maps .NET values to DbType. Each
 * converter checks the runtime type, so DBNull becomes a fixed fallback instead of throwing: -1,
 * an empty string, false, null, DateTime.MinValue or DateTime.Now, depending on the method. A real
 * null reference throws NullReferenceException at GetType. The extension forms let callers write
 * row[col].checkInt().
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;

namespace App3.sqlite
{
	public static partial class DBUtility
	{
		/// <summary>
		/// Parsing with this pattern uses InvariantCulture, so "/" stays a literal slash and HH
		/// means a 24-hour clock.
		/// </summary>
		private static readonly string Format_Date_Time = "yyyy/MM/dd HH:mm:ss";
        //Come sono convertiti gli oggetti Dpxx in string :6.91 => 6.91

        /// <summary>
        /// CHecka che il valore ritornato dal DB sia un valore convertibile in stringa
        /// </summary>
        /// <param name="type">Tipo di oggetto</param>
        public static object checkType(this object n , Type type)
        {
            // Nullable types return DBNull as null and any other value unchanged, with no
            // conversion, so a long read for int? stays a long.
            if (type == typeof(int?))
            {
                if (n.GetType() == typeof(System.DBNull))
                    return null;
                else
                    return n;
            }else   if (type == typeof(double?))
            {
                if (n.GetType() == typeof(System.DBNull))
                    return null;
                else
                    return n;
            }
            else   if (type == typeof(DateTime?))
            {
                if (n.GetType() == typeof(System.DBNull))
                    return null;
                else
                    return n;
            }else
            {
                // Type.ToString() gives the full name, such as "System.Int32", which the case
                // labels match; Byte and any unlisted type fall through to null.
                switch (type.ToString())
                {
                    case "System.String":
                        {
                            if (n.GetType() == DBNull.Value.GetType())
                                return "";
                            return Convert.ToString(n);
                        }
                    case "System.Byte":
                        break;
                    case "System.Int32":
                        {
                            if (n.GetType() == DBNull.Value.GetType())
                                return null;
                            // Int32, Int64 and Int16 return null for DBNull, and Convert throws
                            // OverflowException when the value does not fit the target size.
                            return Convert.ToInt32(n);
                        }
                    case "System.Int64":
                        {
                            if (n.GetType() == DBNull.Value.GetType())
                                return null;
                            return Convert.ToInt64(n);
                        }
                    case "System.Int16":
                        {
                            if (n.GetType() == DBNull.Value.GetType())
                                return null;
                            return Convert.ToInt16(n);
                        }
                    case "System.DateTime":
                        {
                            // Only an actual DateTime is returned; strings and DBNull both become
                            // DateTime.MinValue, unlike checkDateTime, which parses strings.
                            if (n.GetType() == Type.GetType("System.DateTime"))
                                return (DateTime)n;

                            return DateTime.MinValue;
                        }
                    case "System.Boolean":
                        {
                            if (n.GetType() == DBNull.Value.GetType())
                                return false;
                            return Convert.ToBoolean(n);
                        }
                    // Decimal is converted to double as well, so a Decimal request returns a boxed
                    // double.
                    case "System.Double":
                    case "System.Decimal":
                        {
                            if (n.GetType() == DBNull.Value.GetType())
                                return null;
                            return Convert.ToDouble(n);
                        }
                    default:
                        break;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Compares the exact runtime type; any type not listed, such as float or byte[], maps to
        /// DbType.UInt16, and a null argument throws.
        /// </summary>
        public static DbType GetTypeFromObj(object n)
        {
            Type tstring = Type.GetType("System.String");
            Type tbyte = Type.GetType("System.Byte");
            Type tint64 = Type.GetType("System.Int64");
            Type tint32 = Type.GetType("System.Int32");
            Type tint16 = Type.GetType("System.Int16");
            Type tdatetime = Type.GetType("System.DateTime");
            Type tbool = Type.GetType("System.Boolean");
            Type tdouble = Type.GetType("System.Double");
            Type tdecimal = Type.GetType("System.Decimal");

            Type type = n.GetType();
            if (type == tstring)  return DbType.String;
            else if (type == tbool) return DbType.Boolean;
            else if (type == tbyte) return DbType.Byte;
            else if (type == tint64) return DbType.Int64;
            else if (type == tint32) return DbType.Int32;
            else if (type == tint16) return DbType.Int16;
            else if (type == tdatetime) return DbType.DateTime;
            else if (type == tdouble) return DbType.Double;
            else if (type == tdecimal) return DbType.Decimal;
            else return DbType.UInt16;
        }


        /// <summary>
        /// Converte in Interi
        /// </summary>
        /// <param name="n">oggetto da convertire</param>
        public static int checkInt(this object n)
        {
            // -1 is the NULL marker, so a stored -1 and a NULL column cannot be told apart from
            // the result.
            if (n.GetType() == DBNull.Value.GetType())
                return -1;
            else
                return Convert.ToInt32(n);
        }

        /// <summary>
        /// Converte in Interi NULLABLE
        /// </summary>
        /// <param name="n">oggetto da convertire</param>
        public static int? checkInt2(object n)
        {
            // Use this instead of checkInt when NULL must stay distinct from every integer.
            if (n.GetType() == DBNull.Value.GetType())
                return null ;
            else
                return (int?)Convert.ToInt32(n);
        }





        /// <summary>
        /// Converte in Double 
        /// </summary>
        /// <param name="n">oggetto da convertire</param>
        public static double checkDouble(this object n)
        {
            // As with checkInt, NULL becomes -1, which collides with a stored -1.0.
            if (n.GetType() == DBNull.Value.GetType())
                return -1;
            else
                return Convert.ToDouble(n);
        }

        /// <summary>
        /// Converte in Bool 
        /// </summary>
        /// <param name="b">Oggetto da convertire</param>
        public static bool checkBool(object b)
        {
            if (b.GetType() == DBNull.Value.GetType())
                return false;
            else
                return Convert.ToBoolean(b);
        }

        /// <summary>
        /// Converte in Data 
        /// </summary>
        /// <param name="d">oggetto da convertire</param>
        public static DateTime checkDateTime(object d)
        {
            // DateTime values pass through unchanged. Strings must match Format_Date_Time exactly
            // or ParseExact throws FormatException, and anything else, DBNull included, yields the
            // current time.
            if (d.GetType() == Type.GetType("System.DateTime"))
                return (DateTime)d;
            else
                if (d.GetType() == Type.GetType("System.String"))
                return DateTime.ParseExact((string)d, Format_Date_Time, CultureInfo.InvariantCulture);
            else
                return DateTime.Now;
        }
        public static DateTime checkDateTime2(object d)
        {
            // Strings are not parsed here: any non-DateTime value, text included, returns
            // DateTime.MinValue.
            if (d.GetType() == Type.GetType("System.DateTime"))
                return (DateTime)d;
            else   
                 return DateTime.MinValue;
        }

        /// <summary>
        /// Converte in Stringa
        /// </summary>
        /// <param name="s">oggetto da convertire</param>
        public static string checkString(this object s)
        {
            // NULL becomes the empty string, so callers cannot tell NULL apart from stored empty
            // text.
            if (s.GetType() == DBNull.Value.GetType())
                return "";
            else
                return Convert.ToString(s);
        }



    }
}
