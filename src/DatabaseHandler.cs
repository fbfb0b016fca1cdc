/*
 * Opens both database handlers in turn, reporting false when a database file is missing; other
 * exceptions still propagate.
 */
namespace DatabaseHandler
{
	public static class DatabaseHandler
	{
		public static bool ValidateDatabaseConnections()
		{
			try
			{
				SqliteDatabaseHandler.Instance.ValidateDatabaseConnection();
				MemoryBanksDatabaseHandler.Instance.ValidateDatabaseConnection();
				return true;
			}
			catch (System.IO.FileNotFoundException)
			{ }

			return false;
		}
	}
}
