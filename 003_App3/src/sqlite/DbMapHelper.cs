/*
 * Defines the Map table's name and its create statement, built from column-name constants and the
 * base class's type fragments.
 */
namespace App3.sqlite
{
    public class DbMapHelper : DBbaseHelper
    {
        public static string COLUMN_NAME_NOME_TO_DISPLAY = "NameToDisplay";
        public static string COLUMN_NAME_NOME = "Nome";
        public static string COLUMN_NAME_IDMAPCopia = "IDMAPCopia";
        public static string COLUMN_NAME_NORD = "NORD";
        public static string COLUMN_NAME_SUD = "SUD";
        public static string COLUMN_NAME_OVEST = "OVEST";
        public static string COLUMN_NAME_EST = "EST";
        public static string COLUMN_NAME_WIDTH = "Width";
        public static string COLUMN_NAME_HEIGHT = "Height";
        public static string COLUMN_NAME_HFACTOR = "HTextFactor";
        public static string COLUMN_NAME_VFACTOR = "vTextFactor";
        public static string COLUMN_NAME_COUNTRY = "Country";
        public static string COLUMN_NAME_COMPRVERIFICA = "ComprVerifica";
        public static string COLUMN_NAME_COMPRATO = "Comprato";
        public static string COLUMN_NAME_SCARICATO = "Scaricato";
        public static string COLUMN_NAME_BLACKSTRING = "BlackString";

        /// <summary>
        /// The column order in the statement differs from the order of the constants above.
        /// </summary>
        protected override void Initialize()
        {
            TABLE_NAME = "Map";

            // The ID column uses INT_TYPE rather than the INT_TYPE_PRIMARY_KEY fragment that
            // Config uses. Nome gets COLLATE_NOCASE, and Comprato and Scaricato get DEFAULT_0.
            // Because of IF NOT EXISTS, a table already on disk keeps its existing columns when
            // this list changes.
            SQL_CREATE_ENTRIES =
                "CREATE TABLE IF NOT EXISTS " + TABLE_NAME + " (" +
                _ID + INT_TYPE + COMMA_SEP +
                COLUMN_NAME_IDMAPCopia + INT_TYPE + COMMA_SEP +
                COLUMN_NAME_EST + REAL_TYPE + COMMA_SEP +
                COLUMN_NAME_SUD + REAL_TYPE + COMMA_SEP +
                COLUMN_NAME_NORD + REAL_TYPE + COMMA_SEP +
                COLUMN_NAME_OVEST + REAL_TYPE + COMMA_SEP +
                COLUMN_NAME_NOME + TEXT_TYPE+ COLLATE_NOCASE + COMMA_SEP +
                COLUMN_NAME_NOME_TO_DISPLAY + TEXT_TYPE + COMMA_SEP +
                COLUMN_NAME_VFACTOR + REAL_TYPE + COMMA_SEP +
                COLUMN_NAME_HFACTOR + REAL_TYPE + COMMA_SEP +
                COLUMN_NAME_WIDTH + INT_TYPE + COMMA_SEP +
                COLUMN_NAME_COUNTRY + INT_TYPE + COMMA_SEP +
                COLUMN_NAME_COMPRVERIFICA + TEXT_TYPE + COMMA_SEP +
                COLUMN_NAME_COMPRATO + INT_TYPE + DEFAULT_0 + COMMA_SEP +
                COLUMN_NAME_SCARICATO + INT_TYPE + DEFAULT_0 + COMMA_SEP +
                COLUMN_NAME_BLACKSTRING + INT_TYPE + COMMA_SEP +
                COLUMN_NAME_HEIGHT + INT_TYPE + " )";

        }
    }
}
