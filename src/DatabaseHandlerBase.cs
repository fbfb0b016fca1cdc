/*
 * Shared base for the SQLite handlers: it builds the database folder path beside the running
 * assembly, opens connections and runs raw command text, with a guard that callers use before
 * querying a cached connection.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using DatabaseHandler.Properties;

namespace DatabaseHandler
{
	public abstract class DatabaseHandlerBase
	{
		protected static readonly string DBPASS = "MWSharpTest!";
		/// <summary>
		/// Evaluated once per process; for an assembly in folder app this yields app/DbTables/.
		/// </summary>
		private static readonly string _resourcePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "/DbTables/";

		protected static string ResourcePath => _resourcePath;


		protected static void CheckDatabaseConnection(SQLiteConnection connection)
		{
			// Any state other than Closed passes, so only a null or closed connection throws.
			if (connection != null && connection.State != System.Data.ConnectionState.Closed)
				return;

			throw new Exception(Strings.DatabaseNotReady);
		}

		protected SQLiteConnection OpenDbConnection(string connectionString)
		{
			var newConn = new SQLiteConnection(connectionString);
			newConn.Open();
			return newConn;
		}

		protected void ClearTableData(SQLiteConnection connection, string tableName)
		{
			using SQLiteCommand command = new SQLiteCommand(connection);
			command.CommandText = string.Format("DELETE FROM {0}", tableName);
			command.ExecuteNonQuery();
		}

		protected int ExecuteCommandQuery(SQLiteConnection connection, string query)
		{
			using SQLiteCommand command = new SQLiteCommand(connection);
			command.CommandText = query;
			return command.ExecuteNonQuery();
		}

		/// <summary>
		/// The reader is returned open, and the caller closes it when done.
		/// </summary>
		protected SQLiteDataReader ExecuteCommandRead(SQLiteConnection connection, string query)
		{
			SQLiteCommand command = new SQLiteCommand(connection);
			command.CommandText = query;
			return command.ExecuteReader();
		}
	}
}
