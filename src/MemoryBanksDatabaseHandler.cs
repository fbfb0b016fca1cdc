/*
 * Answers memory-bank lookups from database.db3 in the shared DbTables folder. One lazily created
 * instance holds one connection, which ValidateDatabaseConnection opens. Every query method first
 * calls CheckDatabaseConnection, so it throws until that has run. Queries bind ids, versions and
 * names as typed parameters and read only the first returned row, and Dispose closes the
 * connection and drops the instance.
 */
using System;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Text;
using DatabaseHandler.Properties;

namespace DatabaseHandler
{
	public sealed class MemoryBanksDatabaseHandler : DatabaseHandlerBase, IDisposable, IMemoryBanksDatabaseHandler
	{
		#region Constants

		private const string DATABASE = "database.db3";

		#endregion

		#region Properties

		#endregion

		#region Members

		private SQLiteConnection _connection;
		/// <summary>
		/// Backs Instance; reset to null by Dispose.
		/// </summary>
		private static MemoryBanksDatabaseHandler _instance;

		#endregion

		#region Constructors

		private MemoryBanksDatabaseHandler() { }

		#endregion

		#region SingletonImplementing

		/// <summary>
		/// Created on first access; later accesses return the same object until Dispose clears it.
		/// </summary>
		public static IMemoryBanksDatabaseHandler Instance => _instance ?? (_instance = new MemoryBanksDatabaseHandler());

		/// <summary>
		/// Checks the file first so a missing database surfaces as FileNotFoundException, which
		/// DatabaseHandler.ValidateDatabaseConnections turns into a false result.
		/// </summary>
		public void ValidateDatabaseConnection()
		{
			var dbName = ResourcePath + DATABASE;
			if (!File.Exists(dbName))
				throw new FileNotFoundException(Strings.DatabaseNotFounded, dbName);
			var cs = string.Format(CultureInfo.InvariantCulture, "Data Source={0};PRAGMA key={1}; Preparestmt Threads=10; Cache Size=1000000; Journal Mode=memory", dbName, DBPASS);
			// Each call opens a new connection and replaces the stored one.
			_connection = OpenDbConnection(cs);
		}

		/// <summary>
		/// Clearing the static field lets the next Instance call build a fresh handler, also when
		/// no connection was ever opened.
		/// </summary>
		public void Dispose()
		{
			// Closing only when not already closed, then disposing, lets Dispose run even if
			// ValidateDatabaseConnection never ran.
			if (_connection != null && _connection.State != System.Data.ConnectionState.Closed)
				_connection.Close();
			_connection?.Dispose();

			_instance = null;
		}
		#endregion

		#region Methods

		/// <summary>
		/// Returns true only when a row matches all three keys and its IsSupported column is
		/// non-null; the stored value itself is not examined, so no row or a null column gives
		/// false.
		/// </summary>
		public bool CheckIfMemoryBankIsSupported(int memoryBankId, int memoryBankMajorVersion, int memoryBankMinorVersion)
		{
			CheckDatabaseConnection(_connection);

			var returnValue = false;
			var query = new StringBuilder();
			query.Append("SELECT IsSupported FROM MEMORY_BANKS WHERE MEMORY_BANK_ID = @memoryBankId");
			query.Append(" AND MEMORY_BANK_MAJOR_VERSION = @memoryBankMajorVersion");
			query.Append(" AND MEMORY_BANK_MINOR_VERSION = @memoryBankMinorVersion");
			SQLiteCommand command = new SQLiteCommand(query.ToString(), _connection);
			command.Parameters.Add("@memoryBankId", System.Data.DbType.Int32);
			command.Parameters["@memoryBankId"].Value = memoryBankId;
			command.Parameters.Add("@memoryBankMajorVersion", System.Data.DbType.Int32);
			command.Parameters["@memoryBankMajorVersion"].Value = memoryBankMajorVersion;
			command.Parameters.Add("@memoryBankMinorVersion", System.Data.DbType.Int32);
			command.Parameters["@memoryBankMinorVersion"].Value = memoryBankMinorVersion;
			SQLiteDataReader dr = command.ExecuteReader();

			if (dr.Read())
			{
				if (!dr["IsSupported"].Equals(DBNull.Value))
					returnValue = true;
			}

			dr.Close();
			return returnValue;
		}

		/// <summary>
		/// Location and length of a register field, read from the REGISTERS table.
		/// </summary>
		public class ParameterValues
		{
			public ParameterValues(int offset, int bytesToRead)
			{
				this.Offset = offset;
				this.BytesToRead = bytesToRead;
			}

			public int Offset { get; private set; }
			public int BytesToRead { get; private set; }
		}

		/// <summary>
		/// Looks up a register by bank id, major and minor version and parameter name; returns null
		/// when no row matches or either OFFSET or BYTES_TO_READ is null.
		/// </summary>
		public ParameterValues GetParameterValues(int memoryBankId, int memoryBankMajorVersion, int memoryBankMinorVersion, string parameterName)
		{
			CheckDatabaseConnection(_connection);

			ParameterValues returnValue = null;
			var query = new StringBuilder();
			query.Append("SELECT OFFSET, BYTES_TO_READ FROM REGISTERS WHERE MEMORY_BANK_ID = @memoryBankId");
			query.Append(" AND MEMORY_BANK_MAJOR_VERSION = @memoryBankMajorVersion");
			query.Append(" AND MEMORY_BANK_MINOR_VERSION = @memoryBankMinorVersion");
			query.Append(" AND PARAMETER_NAME = @parameterName");
			using SQLiteCommand command = new SQLiteCommand(query.ToString(), _connection);
			command.Parameters.Add("@memoryBankId", System.Data.DbType.Int32);
			command.Parameters["@memoryBankId"].Value = memoryBankId;
			command.Parameters.Add("@memoryBankMajorVersion", System.Data.DbType.Int32);
			command.Parameters["@memoryBankMajorVersion"].Value = memoryBankMajorVersion;
			command.Parameters.Add("@memoryBankMinorVersion", System.Data.DbType.Int32);
			command.Parameters["@memoryBankMinorVersion"].Value = memoryBankMinorVersion;
			command.Parameters.Add("@parameterName", System.Data.DbType.String);
			command.Parameters["@parameterName"].Value = parameterName;
			using SQLiteDataReader dr = command.ExecuteReader();

			if (dr.Read())
			{
				// Convert.ToInt32 throws OverflowException if a stored value falls outside the int
				// range.
				if (!dr["OFFSET"].Equals(DBNull.Value) && !dr["BYTES_TO_READ"].Equals(DBNull.Value))
					returnValue = new ParameterValues(Convert.ToInt32(dr["OFFSET"]), Convert.ToInt32(dr["BYTES_TO_READ"]));
			}

			dr.Close();
			return returnValue;
		}

		/// <summary>
		/// Same lookup without the minor version, so rows for every minor version of that major
		/// version can match and only the first one SQLite returns is used, with no ORDER BY fixing
		/// which.
		/// </summary>
		public ParameterValues GetParameterValues(int memoryBankId, int memoryBankMajorVersion, string parameterName)
		{
			CheckDatabaseConnection(_connection);

			ParameterValues returnValue = null;
			var query = new StringBuilder();
			query.Append("SELECT OFFSET, BYTES_TO_READ FROM REGISTERS WHERE MEMORY_BANK_ID = @memoryBankId");
			query.Append(" AND MEMORY_BANK_MAJOR_VERSION = @memoryBankMajorVersion");
			query.Append(" AND PARAMETER_NAME = @parameterName");
			using SQLiteCommand command = new SQLiteCommand(query.ToString(), _connection);
			command.Parameters.Add("@memoryBankId", System.Data.DbType.Int32);
			command.Parameters["@memoryBankId"].Value = memoryBankId;
			command.Parameters.Add("@memoryBankMajorVersion", System.Data.DbType.Int32);
			command.Parameters["@memoryBankMajorVersion"].Value = memoryBankMajorVersion;
			command.Parameters.Add("@parameterName", System.Data.DbType.String);
			command.Parameters["@parameterName"].Value = parameterName;
			using SQLiteDataReader dr = command.ExecuteReader();

			if (dr.Read())
			{
				if (!dr["OFFSET"].Equals(DBNull.Value) && !dr["BYTES_TO_READ"].Equals(DBNull.Value))
					returnValue = new ParameterValues(Convert.ToInt32(dr["OFFSET"]), Convert.ToInt32(dr["BYTES_TO_READ"]));
			}

			dr.Close();
			return returnValue;
		}

		#endregion
	}
}
