/*
 * Defines the Photo table, which stores a file path together with longitude, latitude and the IDs
 * of the run and sub-run it belongs to, plus a wrapper that inserts rows into it. The helper only
 * supplies the table name and a CREATE TABLE IF NOT EXISTS statement through Initialize.
 * DBPhotoWrapper, reached as a lazily created instance, builds the insert and returns the new
 * row's ID.
 */
using App3.sqlite;
using App3.Serializable;


namespace App3.sqlite
{
    public class DBPhotoHelper : DBbaseHelper
    {
        public static string COLUMN_NAME_PATH = "Path";
        public static string COLUMN_NAME_LNG = "Lng";
        public static string COLUMN_NAME_LAT = "Lat";
        public static string COLUMN_NAME_IDSUBRUN = "ID_SubRun";
        public static string COLUMN_NAME_IDRUN = "ID_Run";

        protected override void Initialize()
        {
            TABLE_NAME = "Photo";
            // The column order here does not need to match the INSERT, because the INSERT names
            // its columns explicitly.
            SQL_CREATE_ENTRIES = "CREATE TABLE IF NOT EXISTS " + TABLE_NAME + " ("
                + _ID + INT_TYPE_PRIMARY_KEY + COMMA_SEP
                + COLUMN_NAME_PATH + TEXT_TYPE + COMMA_SEP
                + COLUMN_NAME_LNG + REAL_TYPE + COMMA_SEP
                + COLUMN_NAME_LAT + REAL_TYPE + COMMA_SEP
                + COLUMN_NAME_IDSUBRUN + INT_TYPE + COMMA_SEP
                + COLUMN_NAME_IDRUN + INT_TYPE
                + " )";
        }

        public DBPhotoHelper() : base()
        {
        }
    }

    public class DBPhotoWrapper : DBbaseWrapper
    {
        static DBPhotoWrapper instance = null;
        private static readonly object padlock = new object();

        private DBPhotoWrapper(DBbaseHelper helper) : base(helper)
        {
        }

        public static DBPhotoWrapper Instance
        {
            get
            {
                lock(padlock)
                {
                    if (instance == null)
                    {
                        instance = new DBPhotoWrapper(new DBPhotoHelper());
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// Inserire una foto se si ha delle coordinate a disposizione e il filepath 
        /// </summary>
        /// <param name="lnglat">Longitudine Latitudine</param>
        /// <param name="filpath">Path del file</param>
        /// <param name="idsubrun">ID della sottotraccia se non e salvata e -1, se salvata l'ID della sottotraccia</param>
        /// <param name="idrun">ID della traccia se non e salvata e -1, se salvata l'ID della traccia </param>
        public long InsertPhoto(LngLat lnglat, string filpath, long idsubrun, long idrun)
        {
            // Values are listed in the same order as the named columns: longitude, latitude,
            // sub-run ID, run ID, path. Reordering one list without the other stores data in the
            // wrong column.
            string sql = "INSERT INTO " + helper.TableName + " ("
                + DBPhotoHelper.COLUMN_NAME_LNG + " , "
                + DBPhotoHelper.COLUMN_NAME_LAT + " , "
                + DBPhotoHelper.COLUMN_NAME_IDSUBRUN + " , "
                + DBPhotoHelper.COLUMN_NAME_IDRUN + " , "
                + DBPhotoHelper.COLUMN_NAME_PATH
                  + ") Values ("
                                + DBUtility.ObjectToString(lnglat.Longitude) + " , "
                                + DBUtility.ObjectToString(lnglat.Latitude) + " , "
                                + DBUtility.ObjectToString(idsubrun) + " , "
                                + DBUtility.ObjectToString(idrun) + " , "
                                + DBUtility.ObjectToString(filpath) + ");" + "SELECT last_insert_rowid();";

            // Both statements run in one ExecuteScalar call, so SQLite's last_insert_rowid() is
            // read on the same connection right after the insert, and the scalar result is the new
            // row's ID.
            return _dbexec.ExecuteScalar(helper.ConnectionString, sql);
        }
    }
}
