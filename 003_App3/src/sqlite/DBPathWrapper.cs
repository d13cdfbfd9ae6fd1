/*
 * Gives access to the paths table, either through a shared lazily created instance or through
 * GetFreshInstance, which returns an uncached wrapper over another database file. The two reads
 * hold DBbaseHelper.LockObj for the whole query, so they are serialised with any other code that
 * locks the same object.
 */
using System.Data;
using App3.sqlite;
using App3.Domain;

namespace App3.sqlite
{
    public class DBPathWrapper : DBbaseWrapper
    {
        private static DBPathWrapper instance = null;
        private static readonly object padlock = new object();

        private DBPathWrapper(DBbaseHelper helper) : base(helper)
        {
        }

        public static DBPathWrapper Instance
        {
            get
            {
                lock(padlock)
                {
                    if (instance == null)
                    {
                        instance = new DBPathWrapper(new DbPathHelper()); 
                    }
                    return instance;    
                }
            }
        }

        /// <summary>
        /// Each call builds a new helper and wrapper for the given file and leaves the Instance
        /// singleton untouched.
        /// </summary>
        public static DBPathWrapper GetFreshInstance(string path)
        {
            return new DBPathWrapper(new DbPathHelper(path));
        }

        

        /// <summary>
        /// Cerca il nome del percorso dall'ID percorso
        /// </summary>
        /// <param name="ID">ID percorso</param>
        public string GetPathNameFromID(int ID)
        {
            lock (DBbaseHelper.LockObj)
            {
                // "-" is returned when no path has this ID, while a NULL name gives the empty
                // string through checkString.
                string strres = "-";
                DataTable table = GetDataFromQuery("SELECT " + DbPathHelper.COLUMN_NAME_NOME + " FROM " + helper.TableName
                                                          + " WHERE " + DBbaseHelper._ID + " = " + ID.ToString());
                if (table.Rows.Count > 0)
                {
                    strres = DBUtility.checkString(table.Rows[0][DbPathHelper.COLUMN_NAME_NOME]);
                }
                return strres;
            }
        }

        /// <summary>
        /// Cerca tutti i percorsi dato un ID mappa
        /// </summary>
        /// <param name="MapID">ID della mappa</param>
        /// <returns>DataTable di tutti i percorsi della MAPPA , colonna ID del percorso</returns>
        public DataTable GetAllPathIDFromMapID(int MapID)
        {
            lock (DBbaseHelper.LockObj)
            {
                // Returns one ID row per path of the map, sorted by the path's Nome column.
                return GetDataFromQuery("SELECT " + DBbaseHelper._ID + " FROM " + helper.TableName
                                + " WHERE " + DbPathHelper.COLUMN_NAME_IDMAP + " = " + MapID.ToString() + " ORDER BY " + DbPathHelper.COLUMN_NAME_NOME);
            }
        }

        public void DeleteWhereIDMap(int idmap)
        {
            // The clause passed to DeleteWhere carries its own WHERE keyword.
            DeleteWhere(" WHERE " + DbPathHelper.COLUMN_NAME_IDMAP + " = " + idmap.ToString());
        }
    }
}
