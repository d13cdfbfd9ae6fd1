/*
 * Names the Translation table's columns and builds its CREATE TABLE statement from the base
 * helper's type fragments, for DBLanguageWrapper to query.
 */
using App3.sqlite;

namespace App3.Domain.sqlite
{
    /// <summary>
    /// Layout of the Translation table of Translation.db: one row per language and text.
    /// </summary>
    public class DBLanguageHelper : DBbaseHelper
    {
        public static string COLUMN_NAME_LANGUAGE = "Language";
        public static string COLUMN_NAME_TEXT = "Text";
        public static string COLUMN_NAME_TRANSLATED = "Translated";

        public DBLanguageHelper(string dbfile) : base(dbfile) { }

        protected override void Initialize()
        {
            TABLE_NAME = "Translation";
            // Because of IF NOT EXISTS, running this against a file that already has the table
            // leaves the table and its rows unchanged.
            SQL_CREATE_ENTRIES = "CREATE TABLE IF NOT EXISTS " + TABLE_NAME + " ("
                + _ID + INT_TYPE_PRIMARY_KEY + COMMA_SEP
                + COLUMN_NAME_LANGUAGE + TEXT_TYPE + COMMA_SEP
                + COLUMN_NAME_TEXT + TEXT_TYPE + COMMA_SEP
                + COLUMN_NAME_TRANSLATED + TEXT_TYPE
                + " )";
        }
    }
}
