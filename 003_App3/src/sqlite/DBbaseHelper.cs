/*
 * Base for SQLite table helpers. Each subclass supplies its table definition through Initialize,
 * and the constructors resolve an IDBExecutor from the MvvmCross IoC container before calling
 * Setup. Setup runs Initialize, then, under a lock shared by every helper, builds the database
 * path and connection string, creates the file when absent and executes the creation SQL.
 * Exceptions in that block are swallowed, so a failed setup still leaves a constructed helper.
 */
using App3.Domain;
using System;
using System.IO;
using System.Linq;
using MvvmCross;

namespace App3.sqlite
{
    public abstract class DBbaseHelper
    {
        /// <summary>
        /// Must be set by Initialize, since Setup executes it right after that call; ExistColumn
        /// also parses it.
        /// </summary>
        protected string SQL_CREATE_ENTRIES;
        public string TABLE_NAME;

        public string GetDBCreationString()
        {
            return SQL_CREATE_ENTRIES;
        }
        public string TableName { get { return TABLE_NAME; } }
        public string COLUMN_ID { get { return _ID; } }
        public string ConnectionString { get { return connectionString; } }

        protected static string TEXT_TYPE = " TEXT";
        protected static string INT_TYPE = " INTEGER";
        protected static string DEFAULT_0 = " DEFAULT 0";
        protected static string COLLATE_NOCASE = " collate nocase";
        protected static string REAL_TYPE = " REAL";
        protected static string COMMA_SEP = ",";
        protected static string INT_TYPE_PRIMARY_KEY = " INTEGER PRIMARY KEY";

        public static string _ID = "ID";

        /// <summary>
        /// Static, so table setups across all helper instances and subclasses run one at a time.
        /// </summary>
        public static readonly object LockObj = new object();

        protected abstract void Initialize();

        public virtual string GetFileName()
        {
            return "Map.db";
        }

        public virtual int GetDBVersion()
        {
            return 6;
        }


        /// <summary>
        /// An explicit FilePath is joined to the device database folder as given. Otherwise the
        /// name is GetFileName() plus an underscore, the version and .db, which for the defaults
        /// gives Map.db_6.db.
        /// </summary>
        public string GetAbsFilePath()
        {
            string myPath = ProjectUtility.DeviceUtility.GetDBFolder();
            if (this.FilePath != null)
                return System.IO.Path.Combine(myPath, this.FilePath);
            return System.IO.Path.Combine(myPath, GetFileName() + "_"+GetDBVersion().ToString()+".db");

        }

        /// <summary>
        /// Splits the creation SQL on commas and stops at the first fragment containing the column
        /// text. Because this is a substring match, a short name also matches longer column names
        /// that contain it. isString is set only on a match, and is true when that fragment
        /// contains " TEXT".
        /// </summary>
        public bool ExistColumn(string column,ref bool isString)
        {
            var columns = GetDBCreationString().Split(',');
            for (int i = 0;i<columns.Length;i++)
            {
                if (columns[i].Contains(column))
                {
                    if (columns[i].Contains(TEXT_TYPE))
                        isString = true;
                    else
                        isString = false;
                    return true;
                }
            }
            return false;
        }

        private string connectionString;
        public string FilePath { get; set; } = null;

        IDBExecutor _dbexec;

        /// <summary>
        /// FilePath is assigned before Setup so that GetAbsFilePath uses it instead of the
        /// versioned default name.
        /// </summary>
        public DBbaseHelper(string dbFile)
        {
            _dbexec = Mvx.IoCProvider.Resolve<IDBExecutor>();
            FilePath = dbFile;
            Setup();
        }

        public DBbaseHelper()
        {
            _dbexec = Mvx.IoCProvider.Resolve<IDBExecutor>();
            Setup();
        }

        public void Setup()
        {
            Initialize();
            lock (DBbaseHelper.LockObj)
            {
                try
                {
                    string fullpath = GetAbsFilePath();
                    // Assigned before the file check, so it stays set even if creating the file or
                    // running the SQL fails afterwards.
                    this.connectionString = string.Format("Data Source={0};Version=3;", fullpath);
                    if (!File.Exists(fullpath))
                    {
                        _dbexec.CreateFile(fullpath);

                    }
                    _dbexec.ExecuteNonQuery(this.connectionString, this.GetDBCreationString());
                }
                catch (Exception e)
                {

                }
            }
        }
    }
}
