using System.Collections.Generic;
using System.Data;


namespace App3.sqlite
{
    /// <summary>
    /// Runs SQL against a local database file given by its connection string.
    /// </summary>
    public interface IDBExecutor
    {
        int ExecuteNonQuery(string connectionstring, string query);

        /// <summary>
        /// The scalar result is returned as an int, so the query must yield a number.
        /// </summary>
        int ExecuteScalar(string connectionstring, string query);

        void CreateFile(string pathToDatabase);

        DataTable FillTable(string connectionstring, string query);

        /// <summary>
        /// The query names its values as parameters (@name), given here by name.
        /// </summary>
        DataTable FillTable(string connectionstring, string query, IDictionary<string, object> parameters);
    }
}
