/*
 * Reads and updates the maps table through the base wrapper's query helpers, reached through one
 * lazily created instance. Country filters become an OR chain of equality tests. When
 * ProjectUtility.Debug() returns false, the location and display-name listings also leave out IDs
 * 55 and 98. Purchase state is kept in the COMPRVERIFICA column as the Base64 ciphertext of the
 * map's display name. GetMapBought and GetAllMapsBoughts decrypt it with ProjectUtility.Encryption
 * and compare it with the name, while setMapBought checks the current state before writing so it
 * can decide whether to add a credit.
 */
using System;
using System.Data;
using App3.Domain;

namespace App3.sqlite
{
    public class DBMapWrapper : DBbaseWrapper
    {
        private static DBMapWrapper instance = null;
        private static readonly object padlock = new object();

        private DBMapWrapper(DBbaseHelper helper) : base(helper)
        {
        }

        /// <summary>
        /// Creation and return both happen under padlock, so concurrent first calls share one
        /// instance built over a new DbMapHelper, and every later read also takes the lock.
        /// </summary>
        public static DBMapWrapper Instance
        {
            get
            {
                lock(padlock)
                {
                    if (instance == null)
                    {
                        instance = new DBMapWrapper(new DbMapHelper());
                    }
                    return instance;
                }
            }
        }


        /// <summary>
        /// Cerca tutte le mappe  e passa il territorio di appartenenza
        /// </summary>
        /// <param name="id">ID mappa</param>
        public int GetCountryFromID(int id)
        {
            // Returns -1 both when no map has this ID and when its country column is NULL, because
            // checkInt maps DBNull to -1.
            DataTable table = GetDataFromQuery("SELECT " + DbMapHelper.COLUMN_NAME_COUNTRY + " FROM " + helper.TableName
                                                          + " WHERE " + DBbaseHelper._ID + "= " + id.ToString() );
            if (table.Rows.Count > 0)
                    return DBUtility.checkInt(table.Rows[0][DbMapHelper.COLUMN_NAME_COUNTRY]);
            return -1;
        }

        public string[] GetAllMapsWhereCountry(int idcountry)
        {
            DataTable table = GetDataFromQuery("SELECT " + DbMapHelper.COLUMN_NAME_NOME_TO_DISPLAY + " FROM " + helper.TableName
                                               + " WHERE " + DbMapHelper.COLUMN_NAME_COUNTRY + "= " + idcountry.ToString());
            // The array is sized from the row count, so each row fills one slot in query order,
            // and no rows gives an empty array rather than null.
            string[] res = new String[table.Rows.Count];
            int i = 0; 
            foreach(DataRow row in table.Rows)
            {
                res[i++] = DBUtility.checkString(row[DbMapHelper.COLUMN_NAME_NOME_TO_DISPLAY]);
            }
            return res; 
        }

        public DataTable GetAllMapsLocation()
        {
            // When ProjectUtility.Debug() is false, rows with IDs 55 and 98 are left out;
            // otherwise every map row is returned with its ID, display name and the Nord and Ovest
            // columns.
            if (ProjectUtility.Debug())
                return GetDataFromQuery("SELECT " + DBbaseHelper._ID + " , "
                                                  + DbMapHelper.COLUMN_NAME_NOME_TO_DISPLAY + " , "
                                                  + DbMapHelper.COLUMN_NAME_NORD + " , "
                                                  + DbMapHelper.COLUMN_NAME_OVEST + " FROM " + helper.TableName
                        );
            else
                return GetDataFromQuery("SELECT " + DBbaseHelper._ID + " , "
                                                  + DbMapHelper.COLUMN_NAME_NOME_TO_DISPLAY + " , "
                                                  + DbMapHelper.COLUMN_NAME_NORD + " , "
                                                  + DbMapHelper.COLUMN_NAME_OVEST + " FROM " + helper.TableName
                                                  + " WHERE " + DBbaseHelper._ID + " <> 55 AND "
                                                               + DBbaseHelper._ID + " <> 98 "
                        );
        }

        /// <summary>
        /// Mappe localizzate
        /// </summary>
        /// <param name="idcountry">Array di Country desiderate </param>
        public DataTable GetAllMapsLocationWhereIDCountrys(COUNTRY[] idcountry)
        {
            // Builds the country condition: for COUNTRY values that cast to 1 and 3 the result is
            // "country = 1 OR country = 3", with no separator after the last term. An empty array
            // gives "0", which SQLite treats as false, so the query matches no rows instead of
            // failing on an empty WHERE.
            string sql = idcountry.Length == 0 ? "0" : "";
            for (int i = 0; i < idcountry.Length; i++)
            {
                string strsep = "";
                if (i != idcountry.Length - 1)
                    strsep = " OR ";
                sql += DbMapHelper.COLUMN_NAME_COUNTRY + " = " + ((int)idcountry[i]).ToString() + strsep;
            }

            // The OR chain is wrapped in parentheses so that, in the non-debug query, the ID
            // exclusions joined by AND apply to every country term; without them, AND binding
            // tighter than OR would attach the exclusions to the first term only.
            if (ProjectUtility.Debug())
                return GetDataFromQuery("SELECT " + DBbaseHelper._ID + " , "
                                        + DbMapHelper.COLUMN_NAME_NOME_TO_DISPLAY + " , "
                                        + DbMapHelper.COLUMN_NAME_NORD + " , "
                                        + DbMapHelper.COLUMN_NAME_OVEST + " FROM " + helper.TableName
                                        + " WHERE (" + sql + " )"
                );
            else
                return GetDataFromQuery("SELECT " + DBbaseHelper._ID + " , "
                                                  + DbMapHelper.COLUMN_NAME_NOME_TO_DISPLAY + " , "
                                                  + DbMapHelper.COLUMN_NAME_NORD + " , "
                                                  + DbMapHelper.COLUMN_NAME_OVEST + " FROM " + helper.TableName
                                                  + " WHERE " + DBbaseHelper._ID + " <> 55 AND "
                                                               + DBbaseHelper._ID + " <> 98 AND "
                                                  + " (" + sql + " )"
                );
        }

        public int GetCountMapsWhereIDCountrys(COUNTRY[] idcountry)
        {
            
            // Uses the same OR chain as GetAllMapsLocationWhereIDCountrys, but passes it to
            // GetNRecordsWhere with no ID exclusions, so maps 55 and 98 are counted whatever
            // Debug() returns; an empty array passes "0".
            string sql = idcountry.Length == 0 ? "0" : "";
            for (int i = 0; i < idcountry.Length; i++)
            {
                string strsep = "";
                if (i != idcountry.Length - 1)
                    strsep = " OR ";
                sql += DbMapHelper.COLUMN_NAME_COUNTRY + " = " + ((int)idcountry[i]).ToString() + strsep;
            }

            return GetNRecordsWhere(sql);
        }

        public int GetCountMapWhereCountry(int idcountry)
        {
           return GetNRecordsWhere(DbMapHelper.COLUMN_NAME_COUNTRY + "= " + idcountry.ToString());
        }

        /// <summary>
        /// Cerca il nome per una mappa 
        /// </summary>
        /// <param name="id">ID mappa</param>
        public string GetMapNameFromID(int id)
        {
            DataTable table = GetDataFromQuery("SELECT " + DbMapHelper.COLUMN_NAME_NOME + " FROM " + helper.TableName
                                                          + " WHERE " + DBbaseHelper._ID + "= " + id.ToString());
            // An unknown ID yields the empty string, which is also what checkString gives for a
            // NULL name.
            string res = "";
            if (table.Rows.Count > 0)
            {
                res = DBUtility.checkString(table.Rows[0][DbMapHelper.COLUMN_NAME_NOME]);
            
            }
            return res;
        }

        public int GetMapIDFromName(string name)
        {
            // The name is passed through DBUtility.ObjectToString before it is placed in the WHERE
            // clause; -1 is returned when no map has that name.
            DataTable table = GetDataFromQuery("SELECT " + DBbaseHelper._ID + " FROM " + helper.TableName
                                                          + " WHERE " + DbMapHelper.COLUMN_NAME_NOME + "= " + DBUtility.ObjectToString(name));
            int res = -1;
            if (table.Rows.Count > 0)
            {
                res = DBUtility.checkInt(table.Rows[0][DBbaseHelper._ID]);

            }
            return res;
        }
        



        /// <summary>
        /// Cerca il Nome da Display
        /// </summary>
        /// <param name="id">ID mappa</param>
        public string GetMapNameToDislpayFromID(int id)
        {
            DataTable table = GetDataFromQuery("SELECT " + DbMapHelper.COLUMN_NAME_NOME_TO_DISPLAY 
                                                        + " FROM " + helper.TableName
                                                        + " WHERE " + DBbaseHelper._ID + "= " + id.ToString());
            string res = "";
            if (table.Rows.Count > 0)
            {
                res = DBUtility.checkString(table.Rows[0][DbMapHelper.COLUMN_NAME_NOME_TO_DISPLAY]);

            }
            return res;
        }



        /// <summary>
        /// Cerca il Nome Display DI Mappe che sono in un certo Paese 
        /// </summary>
        /// <param name="idcountry"></param>
        /// <returns></returns>
        public DataTable GetMapNameToDisplayAndIDWhereCountry(COUNTRY[] idcountry)
        {
            // The debug branch does not parenthesise the chain because nothing is ANDed to it,
            // while the non-debug branch wraps it before adding the ID 55 and 98 exclusions. Both
            // branches sort by country, then by display name.
            string sql = idcountry.Length == 0 ? "0" : "";
            for (int i = 0; i < idcountry.Length; i++)
            {
                string strsep = "";
                if (i != idcountry.Length - 1)
                    strsep = " OR ";
                sql += DbMapHelper.COLUMN_NAME_COUNTRY + " = " + ((int)idcountry[i]).ToString() + strsep;
            }

                if (ProjectUtility.Debug())
                    return GetDataWhereCustom(new string[3] { DbMapHelper.COLUMN_NAME_COUNTRY, DbMapHelper.COLUMN_NAME_NOME_TO_DISPLAY, DBbaseHelper._ID }
                                                    , " " + sql + " ORDER BY " + DbMapHelper.COLUMN_NAME_COUNTRY + " , " + DbMapHelper.COLUMN_NAME_NOME_TO_DISPLAY);
                else
                    return GetDataWhereCustom(new string[3] { DbMapHelper.COLUMN_NAME_COUNTRY, DbMapHelper.COLUMN_NAME_NOME_TO_DISPLAY, DBbaseHelper._ID }
                                                            , " (" + sql + ") AND " + DBbaseHelper._ID + " <> 55 AND "
                                                                                  + DBbaseHelper._ID + " <> 98  "
                                                                                  + " ORDER BY " + DbMapHelper.COLUMN_NAME_COUNTRY + " , " + DbMapHelper.COLUMN_NAME_NOME_TO_DISPLAY);
        }


        /// <summary>
        /// Cerca la lista di tutti i comprati 
        /// </summary>
        public System.Collections.Generic.List<int> GetAllMapsBoughts()
        {
            // Every map row is read, and the purchase check is done in code for each row because
            // matching needs decryption.
            DataTable table = GetDataFromQuery("SELECT " + DbMapHelper.COLUMN_NAME_COMPRVERIFICA + " , " + DBbaseHelper._ID + " , "
                                                                + DbMapHelper.COLUMN_NAME_NOME_TO_DISPLAY + " FROM " + helper.TableName);

            System.Collections.Generic.List<int> tableout = new System.Collections.Generic.List<int>();

            foreach (DataRow row in table.Rows)
            {
                string val = DBUtility.checkString(row[DbMapHelper.COLUMN_NAME_COMPRVERIFICA]);
                string val2 = DBUtility.checkString(row[DbMapHelper.COLUMN_NAME_NOME_TO_DISPLAY]);
                int idmap = DBUtility.checkInt(row[DBbaseHelper._ID]);
                // Any exception from decrypting, such as from an empty or non-Base64 value, is
                // swallowed, so that row is simply left out of the list.
                try
                {
                    string dec = ProjectUtility.Encryption.DecryptString(val);
                    if (val2 == dec)  // COmprato solo se le stringhe coincidono 
                        tableout.Add(idmap);
                }
                catch { }
            }
            return tableout;
        }

        /// <summary>
        /// Cerca la mappa se e comprata oppure no
        /// </summary>
        /// <param name="id">ID Mappa</param>
        public bool GetMapBought(int id)
        {
            DataTable table = GetDataFromQuery("SELECT " + DbMapHelper.COLUMN_NAME_COMPRVERIFICA + " , " + DbMapHelper.COLUMN_NAME_NOME_TO_DISPLAY + " FROM " + helper.TableName
                                                          + " WHERE " + DBbaseHelper._ID + " = " + id.ToString());
            string val = "";
            string val2= "";
            if (table.Rows.Count > 0)
            {
                val = DBUtility.checkString(table.Rows[0][DbMapHelper.COLUMN_NAME_COMPRVERIFICA]);
                val2 = DBUtility.checkString(table.Rows[0][DbMapHelper.COLUMN_NAME_NOME_TO_DISPLAY]);
            }
            // A failed decryption falls through to false, so a bad or missing verification value
            // reads as not bought.
            try
            {
                string dec = ProjectUtility.Encryption.DecryptString(val);
                if (val2 == dec)  // COmprato solo se le stringhe coincidono 
                    return true;
            }catch { }
            return false; 
        }




        /// <summary>
        /// Setta la mappa ad ESSERE COMPRATO
        /// </summary>
        /// <param name="id">ID Mappa</param>
        public void setMapBought(int id)
        {
            // The display name is read first because its ciphertext is the value that GetMapBought
            // later compares against.
            string name = GetMapNameToDislpayFromID(id);
            // The state must be checked before the update: once the encrypted name is written,
            // GetMapBought returns true, so a check made afterwards would never add the credit,
            // and calling this again on a bought map adds nothing.
            if (!GetMapBought(id))
                ProjectUtility.AddOneCreditToMapBoughtCount();
            // Stores the Base64 ciphertext of the display name; if the display name later changes,
            // the stored value no longer matches and the map reads as not bought.
            UpdateWhereID(id, new string[1] { DbMapHelper.COLUMN_NAME_COMPRVERIFICA }
                            , new string[1] { ProjectUtility.Encryption.EncryptString(name) });
        }
    }
}
