/*
 * Declares the TeamUser table's column names and its CREATE TABLE statement. The DB-marked
 * properties of TeamUserModel and the queries in DBTeamUserWrapper rely on these names.
 */
using App3.sqlite;

namespace App3.Domain.sqlite
{
    /// <summary>
    /// Layout of the TeamUser table: the team members chosen on the team page.
    /// </summary>
    public class DBTeamUserTableHelper : DBbaseHelper
    {
        public static string COLUMN_NAME_TeamUserID = "TeamUserID";
        public static string COLUMN_NAME_TeamUserName = "TeamUserName";
        public static string COLUMN_NAME_MapID = "MapID";
        public static string COLUMN_NAME_Visible = "Visible";

        protected override void Initialize()
        {
            TABLE_NAME = "TeamUser";
            // Visible is an integer column with a default of 0. A row inserted without it is
            // therefore hidden from GetVisibleUsers, which selects Visible = 1. TeamUserModel
            // itself starts Visible at true.
            SQL_CREATE_ENTRIES = "CREATE TABLE IF NOT EXISTS " + TABLE_NAME + " ("
                + _ID + INT_TYPE_PRIMARY_KEY + COMMA_SEP
                + COLUMN_NAME_TeamUserID + TEXT_TYPE + COMMA_SEP
                + COLUMN_NAME_TeamUserName + TEXT_TYPE + COMMA_SEP
                + COLUMN_NAME_MapID + INT_TYPE + COMMA_SEP
                + COLUMN_NAME_Visible + INT_TYPE + DEFAULT_0
                + " )";
        }
    }
}
