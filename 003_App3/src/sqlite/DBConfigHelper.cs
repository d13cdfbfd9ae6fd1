/*
 * Defines the Config key-value table: one text key column plus a real, an int-as-bool, an int and
 * a text column, so each row is meant to use its key and one typed column.
 */
namespace App3.sqlite
{
    public class DBConfigHelper : DBbaseHelper
    {
        public static string COLUMN_NAME_KEY = "TKey";
        public static string COLUMN_NAME_FLOAT = "Tfloat";
        public static string COLUMN_NAME_BOOL = "Tbool";
        public static string COLUMN_NAME_INT = "tint";
        public static string COLUMN_NAME_STRING = "tstring";


        /// <summary>
        /// Sets the table name and its create statement, which joins each column name with a type
        /// fragment from the base class.
        /// </summary>
        protected override void Initialize()
        {
            TABLE_NAME = "Config";

            SQL_CREATE_ENTRIES =
                "CREATE TABLE IF NOT EXISTS " + TABLE_NAME + " (" +
                _ID + INT_TYPE_PRIMARY_KEY + COMMA_SEP +
                COLUMN_NAME_FLOAT + REAL_TYPE + COMMA_SEP +
                COLUMN_NAME_BOOL + INT_TYPE + COMMA_SEP +
                COLUMN_NAME_INT + INT_TYPE + COMMA_SEP +
                COLUMN_NAME_KEY + TEXT_TYPE + COMMA_SEP +
                COLUMN_NAME_STRING + TEXT_TYPE + " )";
        }

    }
}
