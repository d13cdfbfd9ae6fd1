/*
 * Declares the Raccordo table: a name, a text IDStartPaths column, longitude and latitude, a user
 * flag and the owning map ID. A second constructor targets a given database file, which
 * DbRaccordoWrapper.GetFreshInstance uses.
 */
using App3.sqlite;


namespace App3.sqlite
{
    public class DbRaccordoHelper : DBbaseHelper
    {
        public static string COLUMN_NAME_NOME = "Nome";
        public static string COLUMN_NAME_IDSTARTPATHS = "IDStartPaths";
        public static string COLUMN_NAME_LATITUDE = "Latitude";
        public static string COLUMN_NAME_LONGITUDE = "Longitude";
        public static string COLUMN_NAME_IDMAP = "IDMap";
        public static string COLUMN_NAME_ISUSER = "IsUser";
        public DbRaccordoHelper() : base() { }

        public DbRaccordoHelper(string pathdbfile) : base(pathdbfile) { }

        protected override void Initialize()
        {
            TABLE_NAME = "Raccordo";
            // Longitude is created before Latitude, and ID uses INT_TYPE rather than
            // INT_TYPE_PRIMARY_KEY, matching the Path table rather than Photo.
            SQL_CREATE_ENTRIES = "CREATE TABLE IF NOT EXISTS " + TABLE_NAME + " ("
                                                + _ID + INT_TYPE + COMMA_SEP
                                                + COLUMN_NAME_NOME + TEXT_TYPE + COMMA_SEP
                                                + COLUMN_NAME_IDSTARTPATHS + TEXT_TYPE + COMMA_SEP
                                                + COLUMN_NAME_LONGITUDE + REAL_TYPE + COMMA_SEP
                                                + COLUMN_NAME_LATITUDE + REAL_TYPE + COMMA_SEP
                                                + COLUMN_NAME_ISUSER + INT_TYPE  + COMMA_SEP 
                                                + COLUMN_NAME_IDMAP + INT_TYPE
                                                + " )";


        }

    }
}
