/*
 * Runs SQL text against a SQLite database through Mono.Data.Sqlite. Each call opens its own
 * connection from the given connection string and disposes it before returning, so no connection
 * or transaction is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Mono.Data.Sqlite;

namespace App3.sqlite
{
	internal class DBExecutorSqlite : IDBExecutor
	{
		public void CreateFile(string pathToDatabase)
		{
			SqliteConnection.CreateFile(pathToDatabase);
		}
		public int ExecuteNonQuery(string connectionstring, string query)
		{
			var ret = 0;
			using (var con = new SqliteConnection(connectionstring))
			{
				con.Open();
				using (SqliteCommand cmd = con.CreateCommand())
				{
					cmd.CommandText = query;
					ret = cmd.ExecuteNonQuery();
				}
			}
			return (ret);
		}
		public int ExecuteScalar(string connectionstring, string query)
		{
			var ret = 0;
			using (var con = new SqliteConnection(connectionstring))
			{
				con.Open();
				using (SqliteCommand cmd = con.CreateCommand())
				{
					cmd.CommandText = query;
					object o = cmd.ExecuteScalar();
					// Convert.ToInt32 turns a null result, as from a query with no rows, into 0.
					// It narrows a long result and throws OverflowException when the value is
					// outside the int range.
					ret = Convert.ToInt32(o);
				}
				con.Close();
			}
			return (ret);
		}
		public DataTable FillTable(string connectionstring, string query)
		{
			return FillTable(connectionstring, query, null);
		}
		public DataTable FillTable(string connectionstring, string query, IDictionary<string, object> parameters)
		{
			DataTable dt = new DataTable();
			using (var con = new SqliteConnection(connectionstring))
			{
				con.Open();
				using (SqliteCommand cmd = con.CreateCommand())
				{
					cmd.CommandText = query;
					if (parameters != null)
						foreach (var p in parameters)
							cmd.Parameters.AddWithValue(p.Key, p.Value);
					using (var dr = cmd.ExecuteReader())
					{
						dt.Load(dr);
						con.Close();
					}
				}
				return (dt);
			}
		}
	}
}
