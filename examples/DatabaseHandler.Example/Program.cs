namespace DatabaseHandler.Example
{
    using System;
    using System.Data.SQLite;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Creates both databases beside the library from the shipped scripts, with a few rows of its
    /// own, then prints a few lookups through the two handlers.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Runs the example.
        /// </summary>
        public static void Main()
        {
            string tables = Path.Combine(AppContext.BaseDirectory, "DbTables");

            using (SQLiteConnection devices = Create(Path.Combine(tables, "database", "database.sql"), "Password=MWSharpTest!"))
            {
                Insert(devices, "DataContainer", 1, "1.0", Encoding.ASCII.GetBytes("DeviceA.hex"), new DateTime(2026, 1, 2));
                Insert(devices, "Device", 1, "DeviceA", "1.0", "SCI", 1, null, 1, Encoding.UTF8.GetBytes("DeviceA.diag"));
            }

            using (SQLiteConnection memoryBanks = Create(Path.Combine(tables, "database.sql"), string.Empty))
            {
                Insert(memoryBanks, "MEMORY_BANKS", 1, 2, 0, 1);
                Insert(memoryBanks, "REGISTERS", 1, 2, 0, "SerialNumber", 16, 4);
            }

            Console.WriteLine("ValidateDatabaseConnections: " + DatabaseHandler.ValidateDatabaseConnections());

            SqliteDatabaseHandler handler = SqliteDatabaseHandler.Instance;
            int deviceId = handler.GetDeviceIdByName("DeviceA");
            Console.WriteLine("GetDeviceIdByName(DeviceA): " + deviceId);
            var container = handler.GetDeviceIdAndDataContainerFile("DeviceA", "1.0", "SCI").Rows[0];
            Console.WriteLine("GetDeviceIdAndDataContainerFile: ID {0}, DataFile {1}, AccessLevel {2}", container["ID"], container["DataFile"], container["AccessLevel"] is DBNull ? "none" : container["AccessLevel"]);
            DatabaseDeviceInfo info = handler.GetDeviceInformationByDeviceId(deviceId);
            Console.WriteLine("GetDeviceInformationByDeviceId: {0} {1} {2}", info.Name, info.Version, info.Protocol);
            Console.WriteLine("IsDevicePresent: " + handler.IsDevicePresent(deviceId));
            Console.WriteLine("GetDiagnosticsFileForDevice: " + handler.GetDiagnosticsFileForDevice(deviceId));

            IMemoryBanksDatabaseHandler memoryBanksHandler = MemoryBanksDatabaseHandler.Instance;
            Console.WriteLine("CheckIfMemoryBankIsSupported(1, 2, 0): " + memoryBanksHandler.CheckIfMemoryBankIsSupported(1, 2, 0));
            MemoryBanksDatabaseHandler.ParameterValues values = memoryBanksHandler.GetParameterValues(1, 2, 0, "SerialNumber");
            Console.WriteLine("GetParameterValues(SerialNumber): offset {0}, {1} bytes", values.Offset, values.BytesToRead);

            handler.Dispose();
            memoryBanksHandler.Dispose();
        }

        /// <summary>
        /// Creates the database file named after its schema script, anew, and runs the script on it.
        /// </summary>
        private static SQLiteConnection Create(string script, string password)
        {
            string file = Path.ChangeExtension(script, ".db3");
            File.Delete(file);
            var connection = new SQLiteConnection("Data Source=" + file + ";" + password);
            connection.Open();
            new SQLiteCommand(File.ReadAllText(script), connection).ExecuteNonQuery();
            return connection;
        }

        /// <summary>
        /// Adds one row, its values bound as parameters.
        /// </summary>
        private static void Insert(SQLiteConnection connection, string table, params object[] values)
        {
            var command = new SQLiteCommand(connection);
            string[] names = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                names[i] = "@p" + i;
                command.Parameters.AddWithValue(names[i], values[i] ?? DBNull.Value);
            }

            command.CommandText = string.Format("INSERT INTO {0} VALUES ({1});", table, string.Join(", ", names));
            command.ExecuteNonQuery();
        }
    }
}
