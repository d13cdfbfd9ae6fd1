/*
 * Exposes the RecordedPath table through one wrapper instance, created on first access under a
 * lock over a new DBRecordedPathHelper. It adds no queries of its own, so callers use the
 * DBbaseWrapper members.
 */
using App3.sqlite;
using App3.Domain;

namespace App3.sqlite
{
    public class DBRecordedPathWrapper : DBbaseWrapper
    {
        private static DBRecordedPathWrapper instance = null;
        private static readonly object padlock = new object();

        private DBRecordedPathWrapper(DBbaseHelper helper) : base(helper)
        {
        }

        public static DBRecordedPathWrapper Instance
        {
            get
            {
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new DBRecordedPathWrapper(new DBRecordedPathHelper());
                    }
                    return instance;
                }
            }
        }
    }
}
