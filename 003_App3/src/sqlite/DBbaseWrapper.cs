/*
 * Generic table access layer. Each instance is bound to one DBbaseHelper, which supplies the table
 * name, connection string and file path, and to an IDBExecutor from the MvvmCross container, which
 * runs the SQL. Every query is built by string concatenation, with most values rendered by
 * DBUtility.ObjectToString. BaseModel subclasses are mapped to columns through reflection over
 * their DBAttribute-marked properties, both when writing (NewRecordInDB, UpdateInDB) and when
 * reading (FillByDataTable). FillDatabaseFromfile decrypts a file and hands the text to
 * FillDatabaseFromText, which rebuilds rows line by line.
 */
using App3.Domain;
using App3.Domain.DB;
using MvvmCross;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;

namespace App3.sqlite
{
    public class DBbaseWrapper
    {


        #region Common
        /// <summary>
        /// Supplies the table name, connection string, file path and column checks for the one
        /// table this wrapper targets.
        /// </summary>
        protected DBbaseHelper helper;
        /// <summary>
        /// Resolved from the MvvmCross IoC container in the constructor, so an IDBExecutor must be
        /// registered before any wrapper is created.
        /// </summary>
        protected IDBExecutor _dbexec;

        public DBbaseWrapper(DBbaseHelper helper)
        {
            this.helper = helper;
            _dbexec=Mvx.IoCProvider.Resolve<IDBExecutor>();
        }

        public DataTable GetDataFromQuery(String query)
        {
            // The lock object is static on DBbaseHelper and shared by every wrapper, so locked
            // calls on any table never overlap.
            lock (DBbaseHelper.LockObj)
            {
                return _dbexec.FillTable(helper.ConnectionString,query);
            }
        }
        #endregion


        #region get
        public DataTable GetAllData()
        {
            return GetDataFromQuery("SELECT * FROM " + helper.TableName);

        }

        public DataTable GetAllDataFromID(int id)
        {
            return GetDataFromQuery("SELECT * FROM " + helper.TableName + " WHERE " + DBbaseHelper._ID + "= " + id);

        }

        public DataTable GetSomeDataFromID(String[] columns, int id)
        {
            String strlist = "";
            for (var i = 0; i < columns.Length; i++)
            {
                strlist = strlist + columns[i] + ",";
            }
            // Drops the trailing comma: ["A","B"] builds "A,B," and becomes "A,B". An empty array
            // leaves "", and Remove(-1, 1) then throws ArgumentOutOfRangeException.
            strlist = strlist.Remove(strlist.Length - 1, 1);
            return GetDataFromQuery("SELECT " + strlist + " FROM " + helper.TableName + " WHERE " + DBbaseHelper._ID + "= " +  id);
        }

        public int GetNRecords()
        {
            lock (DBbaseHelper.LockObj)
            {
                // A missing database file counts as zero records instead of running the query.
                if (!File.Exists(helper.GetAbsFilePath()))
                    return 0;

                return _dbexec.ExecuteScalar(helper.ConnectionString,"SELECT COUNT (*) FROM " + helper.TableName);
            }
        }
        /// <summary>
        /// wherestr is placed after WHERE unchanged, for example "Comprato = 1".
        /// </summary>
        public int GetNRecordsWhere(String wherestr)
        {
            lock (DBbaseHelper.LockObj)
            {
                if (!File.Exists(helper.GetAbsFilePath()))
                    return 0;

                return _dbexec.ExecuteScalar(helper.ConnectionString,"SELECT COUNT (*) FROM " + helper.TableName + @" WHERE " + wherestr);
            }
        }



        /// <summary>
        /// Counts the rows that match every key = value pair, joined with AND. key and value must
        /// line up by index, and key needs at least one entry because key[0] is always read.
        /// </summary>
        public int ExistData(String[] key, object[] value)
        {
            String query = "SELECT COUNT(*) ";

            var wherestr = " ( " + key[0] + " = " +  DBUtility.ObjectToString(value[0]) + " )";
            for (var i = 1; i < key.Length; i++)
            {
                wherestr = wherestr + "AND ( " + key[i] + " = " + DBUtility.ObjectToString(value[i]) + " )";
            }
            query = query + " FROM " + helper.TableName + @" WHERE " + wherestr;
            if (!File.Exists(helper.GetAbsFilePath()))
                return 0;
            return _dbexec.ExecuteScalar(helper.ConnectionString,query);


        }

        public DataTable GetData(String[] columns)
        {
            String strlist = "";
            for (var i = 0; i < columns.Length; i++)
            {
                strlist = strlist + columns[i] + ",";
            }
            // Same trailing-comma trim as GetSomeDataFromID.
            strlist = strlist.Remove(strlist.Length - 1, 1);

            return GetDataFromQuery("SELECT " + strlist + " FROM " + helper.TableName);

        }

        public DataTable GetDataWhereCustom(String[] columns, String wherestr)
        {
            String strlist = "";
            for (var i = 0; i < columns.Length; i++)
            {
                strlist = strlist + columns[i] + ",";
            }
            strlist = strlist.Remove(strlist.Length - 1, 1);

            return GetDataFromQuery("SELECT " + strlist + " FROM " + helper.TableName + " WHERE " + wherestr);
        }





        #endregion

        /// <summary>
        /// A non-negative ID means the model is already stored, so a new model must carry a
        /// negative ID to be inserted.
        /// </summary>
        public int InsertOrUpdateDB(BaseModel model)
        {
            if (model.ID >= 0)
                return UpdateInDB(model);
            return NewRecordInDB(model);
        }

        public int InsertOrUpdateDB2(BaseModel model)
        {
            
            // Decides by asking the table whether a row with this ID exists, so a model with any
            // ID is inserted when no such row is present.
            if (ExistData(new[] { "ID" }, new object[] { model.ID }) > 0)
                return UpdateInDB(model);
            return NewRecordInDB(model);
        }

        public int NewRecordInDB(BaseModel model)
        {
            // Public properties are scanned by reflection; only those whose DBAttribute has
            // IsADBRecord set become columns.
            var t = model.GetType();
            var properties = t.GetProperties();

            // Set before the scan so that the insertion time is written whenever that property is
            // mapped.
            model.DataInserimento = DateTime.Now;
            List<String> keys = new List<string>();
            List<object> values = new List<object>();
            foreach (var p in properties)
            {
                // Any failure on one property (a cast, a missing list, a duplicate attribute) is
                // swallowed, and that property is simply left out of the insert.
                try
                {
                    var attributes = p.GetCustomAttributes(typeof(DBAttribute), false);
                    if (attributes.Length == 0)
                    {
                        continue;
                    }
                    // Single throws when a property carries more than one DBAttribute; the catch
                    // below then skips that property.
                    var attribute = attributes.Cast<DBAttribute>().Single();

                    if (attribute.IsADBRecord)
                    {
                        object value = p.GetValue(model);

                        if (attribute.IDOfListProperty != null)
                        {

                            // Clamps an index property into the bounds of the list it refers to.
                            // With a 3-item list, 7 becomes 2 and -4 becomes 0. With an empty
                            // list, Count-1 is -1 and the Max step leaves 0. The clamped value is
                            // also written back to the model.
                            int maxvalue = ((ICollection)t.GetProperty(attribute.IDOfListProperty).GetValue(model)).Count - 1;
                            int minvalue = 0;


                            value = Math.Min((int)value, maxvalue);
                            value = Math.Max((int)value, minvalue);
                            p.SetValue(model, value);
                        }


                        // A non-empty ColumnName overrides the property name as the column.
                        if (attribute.ColumnName != "")
                            keys.Add(attribute.ColumnName);
                        else
                            keys.Add(p.Name);
                        values.Add(value);
                    }
                }
                catch
                {
                }

            }

            // InsertValues returns the new rowid, or -1 if the insert failed, and that becomes the
            // model's ID.
            model.ID = InsertValues(keys.ToArray(), values.ToArray());

            return model.ID;
        }


        public int UpdateInDB(BaseModel model,string whereStr=null)
        {
            var t = model.GetType();
            var properties = t.GetProperties();

            List<string> keys = new List<string>();
            List<object> values = new List<object>();
            foreach (var p in properties)
            {
                try
                {
                    // A property without a DBAttribute makes Single throw; the empty catch turns
                    // that into a skip, matching the explicit check in NewRecordInDB.
                    var attribute = p.GetCustomAttributes(typeof(DBAttribute), false).Cast<DBAttribute>().Single();

                    // NotUpdate keeps a column out of updates while still allowing it on insert.
                    if (attribute.IsADBRecord && !attribute.NotUpdate)
                    {

                        object value = p.GetValue(model);

                        // Same index clamp as in NewRecordInDB.
                        if(attribute.IDOfListProperty != null)
                        {
                            
                            int maxvalue = ((ICollection)t.GetProperty(attribute.IDOfListProperty).GetValue(model)).Count-1;
                            int minvalue = 0;
                            
                          
                            value = Math.Min((int)value, maxvalue);
                            value= Math.Max((int)value, minvalue);
                            p.SetValue(model, value);
                        }

                        if (attribute.ColumnName != "")
                            keys.Add(attribute.ColumnName);
                        else
                            keys.Add(p.Name);

                        values.Add(value);
                    }
                }
                catch
                {
                }

            }

            // A caller-supplied condition replaces the default match on the model's ID; the cast
            // to long selects the id overload of UpdateDB.
            if(whereStr!=null)
                UpdateDB(keys.ToArray(), values.ToArray(), whereStr);
            else
                UpdateDB(keys.ToArray(), values.ToArray(), (long)(model.ID));

            // Returns the model's ID unchanged; the affected-row count from UpdateDB is not passed
            // back.
            return model.ID;
        }


        /// <summary>
        /// Has no WHERE clause, so every row in the table receives the same values.
        /// </summary>
        public int UpdateDBAll(String[] key, object[] value)
        {
            var query = "UPDATE " + helper.TABLE_NAME + " SET ";

            for (int i = 0; i < key.Length; i++)
            {
                query = query + " " + key[i] + " = " + DBUtility.ObjectToString(value[i]) + ",";
            }

            // Strips the comma after the last assignment.
            query = query.Remove(query.Length - 1, 1);
            return _dbexec.ExecuteNonQuery(helper.ConnectionString, query);
        }


        public int UpdateDB(String[] key, object[] value, long id)
        {
            var query = "UPDATE " + helper.TABLE_NAME + " SET ";

            for (int i = 0; i < key.Length; i++)
            {
                query = query + " " + key[i] + " = " + DBUtility.ObjectToString(value[i]) + ",";
            }

            query = query.Remove(query.Length - 1, 1);
            // Matches on a column literally named ID.
            query = query + " WHERE ID = " + id;
            return _dbexec.ExecuteNonQuery(helper.ConnectionString,query);
        }
        /// <summary>
        /// whereStr is appended after WHERE unchanged and must be supplied; UpdateWhereCustom
        /// reaches this overload by passing a string.
        /// </summary>
        public int UpdateDB(String[] key, object[] value, String whereStr = null)
        {
            var query = "UPDATE " + helper.TABLE_NAME + " SET ";

            for (int i = 0; i < key.Length; i++)
            {
                query = query + " " + key[i] + " = " + DBUtility.ObjectToString(value[i]) + ",";
            }

            query = query.Remove(query.Length - 1, 1);
            query = query + " WHERE " + whereStr;
            return _dbexec.ExecuteNonQuery(helper.ConnectionString,query);
        }

        public int InsertValues(String[] keys, object[] values)
        {
            var query = "INSERT INTO  " + helper.TABLE_NAME + "(";
            for (int i = 0; i < keys.Length; i++)
            {
                if (i != keys.Length - 1)
                    query = query + keys[i] + ",";
                else
                    query = query + keys[i] + ") VALUES ( ";
            }

            for (int i = 0; i < values.Length; i++)
            {
                // values must have the same length as keys, because the closing parenthesis is
                // placed by the index keys.Length - 1.
                if (i != keys.Length - 1)
                    query = query + DBUtility.ObjectToString(values[i]) + ",";
                else
                    query = query + DBUtility.ObjectToString(values[i]) + ") ";
            }

            // Stays -1 when the executor throws, since the catch below discards the exception.
            var ID = -1;
            try
            {
                // The trailing SELECT last_insert_rowid() makes the scalar result the rowid SQLite
                // assigned to this insert.
                query += ";select last_insert_rowid(); ";
                ID = _dbexec.ExecuteScalar(helper.ConnectionString,query);
            }
            catch (Exception)
            {


            }
            return ID;
        }


        /// <summary>
        /// Selects the listselect columns where key equals value and maps the rows to T; no match
        /// gives an empty list.
        /// </summary>
        public List<T> FillWhere<T>(String key, object value, String[] listselect) where T : BaseModel
        {
            var dt = GetDataWhereCustom(listselect, key + @" = " + DBUtility.ObjectToString( value));
            if (dt.Rows.Count > 0)
            {
                return FillByDataTable<T>(dt);
            }
            return new List<T>();

        }

        public static List<T> FillByDataTable<T>(DataTable dt) where T : BaseModel
        {
            List<T> list = new List<T>();
            FillByDataTable(dt, list);
            return list;

        }

        public static void FillByDataTable<T>(DataTable dt, List<T> list) where T : BaseModel
        {
            // The element type is the list's generic argument, T, and is built with
            // Activator.CreateInstance, so T needs a public parameterless constructor.
            var t = list.GetType().GetGenericArguments().Single();

            var properties = t.GetProperties();
            foreach (DataRow dr in dt.Rows)
            {

                // Each row gets a fresh item, which is added to the list before its properties are
                // set.
                object item = Activator.CreateInstance(t);
                list.Add((T)item);
                foreach (var p in properties)
                {

                    var attributes = p.GetCustomAttributes(typeof(DBAttribute), false);
                    if (attributes.Length == 0)
                    {
                        continue;
                    }
                    var attribute = attributes.Cast<DBAttribute>().Single();
                    // IsADBRecordForRead lets a property be read without being written by
                    // NewRecordInDB or UpdateInDB; NotRead keeps it from being read.
                    if (((attribute.IsADBRecord || attribute.IsADBRecordForRead)) && !attribute.NotRead)
                    {
                        string colname = p.Name;
                        if (attribute.ColumnName != "")
                            colname = attribute.ColumnName;
                        // Columns missing from the result are skipped, so a partial SELECT leaves
                        // those properties at their defaults. checkType converts the cell to the
                        // property's type, and nothing here catches a failed conversion.
                        if (dt.Columns.Contains(colname))
                            p.SetValue(item, dr[colname].checkType(p.PropertyType));
                    }
                }

            }

        }

        public long NewRecord(string[] key, object[] value)
        {
            // Builds the column list and the value list with the same trailing-comma trim, then
            // reads the new rowid back in the same batch.
            lock (DBbaseHelper.LockObj)
            {
                string strkey = "";
                for (var i = 0; i < key.Length; i++)
                {
                    strkey = strkey + key[i] + ",";
                }
                strkey = strkey.Remove(strkey.Length - 1, 1);
                var strvalue = "";
                for (var i = 0; i < value.Length; i++)
                {
                    strvalue = strvalue + DBUtility.ObjectToString(value[i]) + ",";
                }
                strvalue = strvalue.Remove(strvalue.Length - 1, 1);
                var query = @"INSERT INTO " + helper.TableName + " (" + strkey + ") Values (" + strvalue + ")";
                query+=";SELECT last_insert_rowid();";
                return _dbexec.ExecuteScalar(helper.ConnectionString,query);
            }


        }


        public long UpdateWhereID(long id, String[] key, object[] value)
        {
            // The long id selects UpdateDB's WHERE ID overload.
            return UpdateDB(key, value, id);

        }

        public long UpdateWhereCustom(String[] key, object[] value,String wherestr)
        {
            return UpdateDB(key, value, wherestr);

        }


        public void DeleteAll()
        {
            // Clears every row; FillDatabaseFromText calls this when deleteall is set.
            _dbexec.ExecuteNonQuery(helper.ConnectionString, "DELETE FROM " + helper.TableName);

        }

        public void DeleteWhere(string wherestr)
        {
            lock (DBbaseHelper.LockObj)
            {
                // wherestr is appended after a space with no WHERE keyword, so the caller must
                // include it, as FillDatabaseFromText does with " where ID = ...". An empty string
                // deletes every row.
                _dbexec.ExecuteNonQuery(helper.ConnectionString,"DELETE FROM " + helper.TableName + @" " + wherestr);
            }
        }
        public void FillDatabaseFromfile(string filepath)
        {

            // The file layout is a 4-byte int, then an encrypted payload that fills the rest of
            // the file. The leading int is read only to skip it.
            BinaryReader br = new BinaryReader(File.OpenRead(filepath));

                // content is sized to the file length minus the 4-byte header.
                byte[] content = new byte[br.BaseStream.Length - 4];
                var length = br.ReadInt32();
                br.Read(content, 0, content.Length);
                br.Close();
            // The decrypted bytes are read as text through a StreamReader. Passing deleteall=true
            // empties the table before the import.
            var text = ProjectUtility.Encryption.Decrypt(content);

            TextReader tr = new StreamReader(new MemoryStream( text));

            

            FillDatabaseFromText(tr,true);

            tr.Close();
        }


        public void FillDatabaseFromText(TextReader trmem, bool deleteall = false)
        {
            // Checks whether the current culture writes 23.34 with a comma. decimalPoint is true when
            // it does NOT, and then commas in the data are turned into points before parsing.
            var t = Convert.ToString(23.34);

            var decimalPoint = false;
            if (!t.Contains(","))
                decimalPoint = true;

            if (deleteall)
                DeleteAll();

            String[] nomicolonne;

                // The first line is the header, with column names separated by ':'. posid points
                // at the column named id in any letter case and defaults to 0 when none matches.
                nomicolonne = trmem.ReadLine().Split(':');
                var posid = 0;
                for (var j = 0; j < nomicolonne.Length; j++)
                {
                    if (nomicolonne[j].ToLower() == "id")
                        posid = j;
                }


                try
                {
                    while (true)
                    {
                        var line = trmem.ReadLine();
                        if (line == null)
                            break;

                        var splittedstr = line.Split(':');
                        // A line with no ':' splits into a single field and is skipped, which also
                        // passes over blank lines.
                        if (splittedstr.Length <= 1)
                            continue;

                        // Each line replaces its row. Any row with that ID is deleted, a row
                        // holding only the ID is inserted, and each field is then written by its
                        // own UPDATE.
                        long index = Convert.ToInt32(splittedstr[posid]);
                        DeleteWhere(" where ID = " + index);
                        NewRecord(new string[] { DBbaseHelper._ID }, new object[] { index });

                        for (var j = 0; j < splittedstr.Length; j++)
                        {
                            // Fields are trimmed, and empty ones leave the column as the insert
                            // created it.
                            splittedstr[j] = splittedstr[j].Trim();
                            if (splittedstr[j] != "")
                            {
                                bool isstring = true;
                                // Fields whose header name ExistColumn rejects are ignored. For
                                // accepted ones, isstring chooses between writing the text
                                // unchanged and parsing a double.
                                if (helper.ExistColumn(nomicolonne[j], ref isstring))
                                {
                                    if (isstring)
                                    {
                                        UpdateWhereID(index, new String[] { nomicolonne[j] }, new object[] { splittedstr[j] });
                                    }
                                    else
                                    {
                                        double number = 0;
                                        if (!decimalPoint)
                                            number = Convert.ToDouble(splittedstr[j]);
                                        else
                                            number = Convert.ToDouble(splittedstr[j].Replace(",", "."));

                                        UpdateWhereID(index, new String[] { nomicolonne[j] }, new object[] { number });
                                    }
                                }
                            }

                        }
                    }
                }
                catch (Exception)
                {
                    // A malformed line stops the import part-way: the caller is told.
                    throw;
                }


        }

    }
}
