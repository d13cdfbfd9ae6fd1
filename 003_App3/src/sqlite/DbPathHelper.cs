/*
 * Declares the Path table, with names for display, internal and user use, the owning map ID, start
 * and stop raccordo IDs, and flags for visibility, origin and type. The second constructor hands a
 * database file path to the base helper, which is how DBPathWrapper.GetFreshInstance opens the
 * table in another file.
 */
using App3.sqlite;

namespace App3.sqlite
{
    public class DbPathHelper : DBbaseHelper
    {
        public static string COLUMN_NAME_NOME_DISPLAY = "NomeDisplay";
        public static string COLUMN_NAME_NOME = "Nome";
        public static string COLUMN_NAME_NOME_USER = "NomeUser";
        public static string COLUMN_NAME_IDSTARTRACCORDO = "IDStartRaccordo";
        public static string COLUMN_NAME_IDSTOPRACCORDO = "IDStopRaccordo";
        public static string COLUMN_NAME_TIPO = "Tipo";
        public static string COLUMN_NAME_IDMAP = "IDMap";
        public static string COLUMN_NAME_ISUSERPATH = "ISUserPath";
        public static string COLUMN_NAME_VIEWONMAP = "ViewOnMap";

        public DbPathHelper() : base() { }

        public DbPathHelper(string pathdbfile) : base(pathdbfile) { }



        protected override void Initialize()
        {
            TABLE_NAME = "Path";
            // Unlike Photo and RecordedPath, ID is declared here with INT_TYPE rather than
            // INT_TYPE_PRIMARY_KEY; DBPathWrapper still looks paths up by this ID and filters them
            // by IDMap.
            SQL_CREATE_ENTRIES = "CREATE TABLE IF NOT EXISTS " + TABLE_NAME + " ("
                + _ID + INT_TYPE + COMMA_SEP
                + COLUMN_NAME_NOME + TEXT_TYPE + COMMA_SEP
                + COLUMN_NAME_NOME_DISPLAY + TEXT_TYPE + COMMA_SEP
                + COLUMN_NAME_NOME_USER + TEXT_TYPE + COMMA_SEP
                + COLUMN_NAME_IDMAP + INT_TYPE + COMMA_SEP
                + COLUMN_NAME_IDSTARTRACCORDO + INT_TYPE + COMMA_SEP
                + COLUMN_NAME_IDSTOPRACCORDO + INT_TYPE + COMMA_SEP
                + COLUMN_NAME_VIEWONMAP + INT_TYPE + COMMA_SEP // 1 = VEDI SULLA MAPPA , 0 = visibile soltanto se sei nel territorio 
                + COLUMN_NAME_ISUSERPATH + INT_TYPE + COMMA_SEP // 1 = Creata dall'utente , 0 = presa dal server 
                + COLUMN_NAME_TIPO + INT_TYPE  // 0 = NORMALE  , 1 = RACCORDO STAR , 2 = RACCORDO STOP 
                + " )";
        }
    }
}
