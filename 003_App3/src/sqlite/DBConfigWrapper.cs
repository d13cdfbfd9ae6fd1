/*
 * Persistent key-value settings store over the Config table, reached through a lazily created,
 * lock-guarded singleton. Each getter and setter appends a type suffix to the caller's key, so one
 * name can hold an int, a float, a bool and a string in four separate rows. Setters call the
 * matching getter first to choose between inserting a new row and updating the existing one. Both
 * paths go through the DBbaseWrapper query, insert and update helpers.
 */
using App3.Domain;
using App3.Domain.DB;
using System.Data;

namespace App3.sqlite
{
    public class DBConfigWrapper : DBbaseWrapper
    {
        #region Singleton
        /// <summary>
        /// singleton
        /// </summary>
        private static DBConfigWrapper instance = null;
        /// <summary>
        /// Guards the null check and the creation together, so concurrent first calls build a
        /// single instance.
        /// </summary>
        private static readonly object padlock = new object();

        /// <summary>
        /// Private, so Instance is the only way to get this wrapper; Instance binds it to a new
        /// DBConfigHelper.
        /// </summary>
        private DBConfigWrapper(DBbaseHelper helper) : base(helper)
        {


        }

        public static DBConfigWrapper Instance
        {
            get
            {
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new DBConfigWrapper(new DBConfigHelper());
                    }
                    return instance;
                }
            }
        }

        #endregion

        #region Get

        public float? GetFloat(string key)
        {
            // The suffix keeps typed entries apart: GetFloat("zoom") looks up TKey "zoom_float"
            // and never sees a "zoom_int" row.
            key += "_float";
            DataTable dt = GetDataFromQuery("SELECT " + DBConfigHelper.COLUMN_NAME_FLOAT + " FROM " + helper.TableName + " WHERE " + DBConfigHelper.COLUMN_NAME_KEY + "= " + DBUtility.ObjectToString(key));
            // No row for the key yields null, which the setters treat as "insert a new row".
            if (dt.Rows.Count == 0)
                return null;
            // The cell is read through checkDouble and then narrowed to float.
            return (float)(dt.Rows[0][DBConfigHelper.COLUMN_NAME_FLOAT]).checkDouble();

        }

        public int? GetInt(string key)
        {
            key += "_int";
            DataTable dt = GetDataFromQuery("SELECT " + DBConfigHelper.COLUMN_NAME_INT + " FROM " + helper.TableName + " WHERE " + DBConfigHelper.COLUMN_NAME_KEY + "= " + DBUtility.ObjectToString(key));
            if (dt.Rows.Count == 0)
                return null;
            return  ((dt.Rows[0][DBConfigHelper.COLUMN_NAME_INT]).checkInt());
        }

        public string GetString(string key)
        {
            key += "_string";
            DataTable dt = GetDataFromQuery("SELECT " + DBConfigHelper.COLUMN_NAME_STRING + " FROM " + helper.TableName + " WHERE " + DBConfigHelper.COLUMN_NAME_KEY + "= " + DBUtility.ObjectToString(key));
            if (dt.Rows.Count == 0)
                return null;
            return  ((dt.Rows[0][DBConfigHelper.COLUMN_NAME_STRING]).checkString());
        }

        /// <summary>
        /// Any stored value above zero reads as true; zero and negative values read as false.
        /// </summary>
        public bool? GetBool(string key)
        {
            key += "_bool";
            DataTable dt = GetDataFromQuery("SELECT " + DBConfigHelper.COLUMN_NAME_BOOL + " FROM " + helper.TableName + " WHERE " + DBConfigHelper.COLUMN_NAME_KEY + "= " + DBUtility.ObjectToString(key));
            if (dt.Rows.Count == 0)
                return null;
            if ((float)(dt.Rows[0][DBConfigHelper.COLUMN_NAME_BOOL]).checkDouble() > 0)
                return true;
            return false;
        }
        #endregion
        #region set
        public void SetInt(string key, int value)
        {
            // The getter runs before the suffix is appended because it appends "_int" itself;
            // swapping these two lines would look up "key_int_int" and insert on every call.
            // Example: the first SetInt("volume", 5) finds no "volume_int" row and inserts one,
            // and later calls update that row's tint column.
            int? v = GetInt(key);
            key += "_int";
            if (v == null)
                NewRecord(new string[] { DBConfigHelper.COLUMN_NAME_KEY, DBConfigHelper.COLUMN_NAME_INT }, new object[] { key, value });
            else
                UpdateWhereCustom(new string[] { DBConfigHelper.COLUMN_NAME_INT }, new object[] { value }, DBConfigHelper.COLUMN_NAME_KEY + " = " + DBUtility.ObjectToString(key));
        }

        public void SetFloat(string key, float value)
        {
            // Same order as SetInt: look up with the bare key, then add "_float" for the insert or
            // update.
            float? v  = GetFloat(key);
            key += "_float";
            if (v == null)
                NewRecord(new string[] { DBConfigHelper.COLUMN_NAME_KEY, DBConfigHelper.COLUMN_NAME_FLOAT }, new object[] { key, value });
            else
                UpdateWhereCustom(new string[] { DBConfigHelper.COLUMN_NAME_FLOAT }, new object[] { value }, DBConfigHelper.COLUMN_NAME_KEY + " = " + DBUtility.ObjectToString(key));
        }

        public void SetBool(string key, bool value)
        {
            // The bool is stored as passed, and GetBool later reads it back through checkDouble
            // and compares it with zero.
            bool? v  = GetBool(key);
            key += "_bool";
            if (v == null)
                NewRecord(new string[] { DBConfigHelper.COLUMN_NAME_KEY, DBConfigHelper.COLUMN_NAME_BOOL }, new object[] { key, value });
            else
                UpdateWhereCustom(new string[] { DBConfigHelper.COLUMN_NAME_BOOL }, new object[] { value }, DBConfigHelper.COLUMN_NAME_KEY + " = " + DBUtility.ObjectToString(key));
        }

        public void SetString(string key, string value)
        {
            // A row that stores a null string reads as "" (checkString), so setting it again
            // updates that row.
            string v = GetString(key);
            key += "_string";
            if (v == null)
                NewRecord(new string[] { DBConfigHelper.COLUMN_NAME_KEY, DBConfigHelper.COLUMN_NAME_STRING }, new object[] { key, value });
            else
                UpdateWhereCustom(new string[] { DBConfigHelper.COLUMN_NAME_STRING }, new object[] { value }, DBConfigHelper.COLUMN_NAME_KEY + " = " + DBUtility.ObjectToString(key));
        }

        #endregion
    }
}
