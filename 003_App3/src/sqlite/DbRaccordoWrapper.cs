/*
 * Queries the Raccordo table, either through a lazily created shared instance or, via
 * GetFreshInstance, through an uncached wrapper over another database file. It lists the raccordo
 * IDs of a map and deletes all raccordi of a map.
 */
using System.Data;
using App3.sqlite;

namespace App3.sqlite
{
    public class DbRaccordoWrapper : DBbaseWrapper
    {
        private static DbRaccordoWrapper instance = null;
        private static readonly object padlock = new object();

        private DbRaccordoWrapper(DBbaseHelper helper) : base(helper)
        {
        }

        public static DbRaccordoWrapper Instance
        {
            get
            {
                lock(padlock)
                {
                    if (instance == null)
                    {
                        instance = new DbRaccordoWrapper(new DbRaccordoHelper()); 
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// Every call returns a new wrapper, while the cached Instance keeps pointing at the
        /// default database.
        /// </summary>
        public static DbRaccordoWrapper GetFreshInstance(string path)
        {
            return new DbRaccordoWrapper(new DbRaccordoHelper(path));
        }

        /// <summary>
        /// Ritorna tutti i raccordi ID di una mappa
        /// </summary>
        /// <param name="MapID">ID della mappa</param>
        /// <returns>DataTable di tutti i raccordi dell MAPPA , ID del raccordo</returns>
        public DataTable GetAllRaccordsIDFromMapID(int MapID)
        {
            // Returns only the ID column, one row for each raccordo whose IDMap matches, with no
            // ORDER BY.
            return GetDataFromQuery("SELECT " + DBbaseHelper._ID + " FROM " + helper.TableName
                                            + " WHERE " + DbRaccordoHelper.COLUMN_NAME_IDMAP + "= " + MapID.ToString());
        }

        public void DeleteWhereIDMap(int idmap)
        {
            // DeleteWhere receives the full clause, WHERE keyword included.
            DeleteWhere(" WHERE " + DbRaccordoHelper.COLUMN_NAME_IDMAP + " = " + idmap.ToString());
        }
    }
}
