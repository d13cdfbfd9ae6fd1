/*
 * Declares the RecordedPath table's name and columns: start and stop times as text, a name, the
 * owning map ID, a web performance ID and a file path.
 */
using App3.sqlite;

namespace App3.sqlite
{
    public class DBRecordedPathHelper : DBbaseHelper
    {
        public static string COLUMN_NAME_DATETIME_START = "DateTimeStart";
        public static string COLUMN_NAME_DATETIME_STOP = "DateTimeStop";
        public static string COLUMN_NAME_NOME = "Nome";
        public static string COLUMN_NAME_IDMAP = "IDMap";
        public static string COLUMN_NAME_FILEPATH = "FilePath";
        public static string COLUMN_NAME_PERFORMANCE_WEBID = "PerformanceWebID";

        protected override void Initialize()
        {
            TABLE_NAME = "RecordedPath";
            // Start and stop times are TEXT columns; if they are read back with
            // DBUtility.checkDateTime, they must be written in its yyyy/MM/dd HH:mm:ss form or
            // parsing throws.
            SQL_CREATE_ENTRIES = "CREATE TABLE IF NOT EXISTS " + TABLE_NAME + " ("
                + _ID + INT_TYPE_PRIMARY_KEY + COMMA_SEP
                + COLUMN_NAME_DATETIME_START + TEXT_TYPE + COMMA_SEP
                + COLUMN_NAME_DATETIME_STOP + TEXT_TYPE + COMMA_SEP
                + COLUMN_NAME_NOME + TEXT_TYPE + COMMA_SEP
                + COLUMN_NAME_IDMAP + INT_TYPE + COMMA_SEP
                + COLUMN_NAME_PERFORMANCE_WEBID + TEXT_TYPE + COMMA_SEP
                + COLUMN_NAME_FILEPATH + TEXT_TYPE
                + " )";
        }

        public override int GetDBVersion()
        {
            return base.GetDBVersion();
        }

        public DBRecordedPathHelper() : base()
        {
        }
    }
}
