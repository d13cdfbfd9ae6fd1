/*
 * Provides one shared DBSubRecordedPathWrapper over a new DBSubRecordedPathHelper, built on first
 * access while padlock is held so concurrent first calls never create two. Only the inherited
 * DBbaseWrapper operations are available on it.
 */
using App3.sqlite;
using App3.Domain;

namespace App3.sqlite
{
    public class DBSubRecordedPathWrapper : DBbaseWrapper
    {
        private static DBSubRecordedPathWrapper instance = null;
        private static readonly object padlock = new object();

        private DBSubRecordedPathWrapper(DBbaseHelper helper) : base(helper)
        {
        }

        public static DBSubRecordedPathWrapper Instance
        {
            get
            {
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new DBSubRecordedPathWrapper(new DBSubRecordedPathHelper());
                    }
                    return instance;
                }
            }
        }
    }
}
