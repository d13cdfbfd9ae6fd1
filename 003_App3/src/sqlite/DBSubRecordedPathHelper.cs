using App3.sqlite;

namespace App3.sqlite
{
    /// <summary>
    /// Schema of the sub-tracks of a recorded run. Each row links to its run through IDRun and to
    /// the walked path through IDPath.
    /// </summary>
    public class DBSubRecordedPathHelper : DBbaseHelper
    {
        public static string COLUMN_NAME_RUNID = "IDRun";
        public static string COLUMN_NAME_PATHID = "IDPath";
        public static string COLUMN_NAME_FILEPOS = "Filepos";
        public static string COLUMN_NAME_TIME_START = "TimeStart";
        public static string COLUMN_NAME_TIME_ELAPSED = "TimeElapsed";


        protected override void Initialize()
        {
            TABLE_NAME = "SubRecordedPath";
            // Both times are stored as INT, unlike RecordedPath, which stores its times as text.
            SQL_CREATE_ENTRIES = "CREATE TABLE IF NOT EXISTS " + TABLE_NAME + " ("
                + _ID + INT_TYPE_PRIMARY_KEY + COMMA_SEP
                + COLUMN_NAME_RUNID + INT_TYPE + COMMA_SEP // Run contenitore della sub
                + COLUMN_NAME_PATHID + INT_TYPE + COMMA_SEP // Path che l'utente ha fatto 
                + COLUMN_NAME_FILEPOS + TEXT_TYPE + COMMA_SEP // File in cui è memorizzata la sub (nomefile = count)
                + COLUMN_NAME_TIME_START + INT_TYPE + COMMA_SEP // Tempo di start di spostamento tra il path start e questa sotto-track
                + COLUMN_NAME_TIME_ELAPSED + INT_TYPE  // Tempo in cui questa subtrack è stata eseguita 
                + " )";
        }

        public DBSubRecordedPathHelper() : base()
        {
        }
    }
}
