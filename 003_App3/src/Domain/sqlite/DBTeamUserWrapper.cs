/*
 * Reads the team members kept in the TeamUser table through a singleton wrapper built on
 * DBTeamUserTableHelper.
 */
using App3.Domain.Models.DB;
using App3.sqlite;
using System.Collections.Generic;

namespace App3.Domain.sqlite
{
    public class DBTeamUserWrapper : DBbaseWrapper
    {
        private static DBTeamUserWrapper instance = null;
        private static readonly object padlock = new object();

        private DBTeamUserWrapper(DBbaseHelper helper) : base(helper)
        {
        }

        public static DBTeamUserWrapper Instance
        {
            get
            {
                lock (padlock)
                {
                    if (instance == null)
                    {
                        // Built once, under padlock, on the first access.
                        instance = new DBTeamUserWrapper(new DBTeamUserTableHelper());
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// Selects every column of the rows with Visible = 1 and maps them onto TeamUserModel. No
        /// MapID filter is applied, so members saved for any map are returned.
        /// </summary>
        public static IEnumerable<TeamUserModel> GetVisibleUsers()
        {
            return FillByDataTable<TeamUserModel>(Instance.GetDataWhereCustom(new string[] { "*" }, DBTeamUserTableHelper.COLUMN_NAME_Visible + " = 1"));
        }
    }
}
