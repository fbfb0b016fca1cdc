namespace DatabaseHandler.Tests
{
    using System;
    using System.Data.SQLite;
    using System.IO;
    using System.Text;
    using Xunit;

    /// <summary>
    /// The handlers are singletons over fixed files, so every test class shares this collection.
    /// </summary>
    [CollectionDefinition("Databases")]
    public class DatabasesCollection : ICollectionFixture<DatabasesFixture>
    {
    }

    /// <summary>
    /// Builds both database files beside the library from the shipped scripts and the tests' own
    /// rows, then opens both handlers.
    /// </summary>
    public sealed class DatabasesFixture : IDisposable
    {
        public static readonly string Tables = Path.Combine(AppContext.BaseDirectory, "DbTables");

        public DatabasesFixture()
        {
            using (SQLiteConnection c = Create(Path.Combine(Tables, "database", "database.sql"), "Password=MWSharpTest!"))
            {
                Insert(c, "DataContainer", 1, "1.0", Encoding.ASCII.GetBytes("DeviceA.hex"), new DateTime(2026, 1, 2));
                Insert(c, "DataContainer", 2, "2.0", Encoding.ASCII.GetBytes("DeviceB.hex"), new DateTime(2026, 3, 4));
                Insert(c, "Device", 1, "DeviceA", "1.0", "SCI", 1, null, 1, Encoding.UTF8.GetBytes("DeviceA.diag"));
                Insert(c, "Device", 2, "DeviceB", "2.0", "SCI", 2, 3, 0, Encoding.UTF8.GetBytes("DeviceB.diag"));
                Insert(c, "Device", 3, "DeviceC", "3.0", "LIN", null, null, null, null);

                // Feature n has SoftFeature n; OldFeature is deleted.
                Insert(c, "SoftFeature", 1, 3);
                Insert(c, "SoftFeature", 2, 1);
                Insert(c, "SoftFeature", 3, 2);
                Insert(c, "SoftFeature", 4, 1);
                Insert(c, "Feature", 1, "Traceability", 1, 2, 1, 1, 1, 0);
                Insert(c, "Feature", 2, "ReadoutProtection", 2, 2, 1, 2, null, 0);
                Insert(c, "Feature", 3, "LoaderChip", 3, 3, 1, 3, 2, 0);
                Insert(c, "Feature", 4, "OldFeature", 1, 2, 1, 4, null, 1);
                Insert(c, "ProcessBlockFile", 1, "trace.pb");
                Insert(c, "ProcessBlockFile", 2, "loader.pb");

                // Access: Nr, Feature, AccessLevel, Delete.
                Insert(c, "Level", 1, "pw1");
                Insert(c, "Level", 2, "pw2");
                Insert(c, "Level", 3, "fwpw");
                Insert(c, "Access", 1, 1, 1, 0);
                Insert(c, "Access", 2, 4, 1, 1);
                Insert(c, "Access", 3, 1, 2, 0);
                Insert(c, "Access", 4, 4, 2, 1);
                Insert(c, "Access", 5, 3, 3, 0);
                Insert(c, "Access", 6, 2, 2, 0);
                Insert(c, "Capability", 5, 1, 0, 7);
                for (int access = 1; access <= 6; access++)
                {
                    Insert(c, "CapabilityAccess", access, 5, access, access == 1 ? 1 : access == 5 ? 3 : 2, 0);
                }

                Insert(c, "Parameters", 1, "Baud", "9600");
                Insert(c, "Parameters", 2, "Gone", "x");
                Insert(c, "Parameters", 3, "Timeout", "50");
                Insert(c, "CapabilityAccessParameter", 3, 1, 2);
                Insert(c, "CapabilityAccessParameter", 4, 2, 2);

                // DeviceCapability: Nr, DeviceId, Protocol, CapabilityType, TestLevel, AccessLevel, LicenseLevel.
                Insert(c, "DeviceCapability", 1, 1, "SCI", 0, 0, 4, 0);
                Insert(c, "DeviceCapability", 2, 2, "SCI", 0, 0, 4, 0);
                Insert(c, "DeviceCapability", 3, 1, "SCI", 1, 0, 5, 0);
                // DeviceCapabilityAccess: Nr, DeviceCapabilityId, SoftFeatureId, CapabilityAccessId.
                Insert(c, "DeviceCapabilityAccess", 9, 3, 2, 6);
                Insert(c, "DeviceCapabilityAccess", 10, 1, 1, 3);
                Insert(c, "DeviceCapabilityAccess", 11, 1, 3, 5);
                Insert(c, "DeviceCapabilityAccess", 12, 1, 4, 4);
                Insert(c, "DeviceCapabilityAccess", 14, 2, 1, 3);
                Insert(c, "DeviceCapabilityAccess", 15, 2, 3, 5);
                Insert(c, "DeviceCapabilityAccessParameter", 10, 3, 2);
                Insert(c, "DeviceCapabilityAccessParameter", 11, 1, 3);
                Insert(c, "DeviceCapabilityAccessParameter", 12, 2, 2);
                Insert(c, "Enumeration", 1, 10, "Fast");
                Insert(c, "Enumeration", 2, 20, "Slow");
                Insert(c, "DeviceCapabilityParameter", 1, 1);
                Insert(c, "DeviceCapabilityParameter", 3, 2);

                // SupportedDrivers: Nr, DriverId, DeviceId, FeatureId, SupportedProfile.
                Insert(c, "Driver", 1, "DrvA");
                Insert(c, "Driver", 2, "DrvB");
                Insert(c, "Driver", 3, "DrvC");
                Insert(c, "SupportedDrivers", 1, 1, 1, 1, 0);
                Insert(c, "SupportedDrivers", 2, 2, 2, null, 1);
                Insert(c, "SupportedDrivers", 3, 3, null, null, 1);
                Insert(c, "SupportedDrivers", 4, 1, 3, null, 2);
            }

            using (SQLiteConnection c = Create(Path.Combine(Tables, "database.sql"), string.Empty))
            {
                Insert(c, "MEMORY_BANKS", 1, 2, 0, 0);
                Insert(c, "MEMORY_BANKS", 1, 2, 1, null);
                Insert(c, "REGISTERS", 1, 2, 0, "Serial", 16, 4);
                Insert(c, "REGISTERS", 1, 2, 0, "Broken", null, 2);
                Insert(c, "REGISTERS", 1, 2, 1, "Other", 8, 2);
            }

            Assert.True(DatabaseHandler.ValidateDatabaseConnections());
        }

        public void Dispose()
        {
            SqliteDatabaseHandler.Instance.Dispose();
            MemoryBanksDatabaseHandler.Instance.Dispose();
        }

        private static SQLiteConnection Create(string script, string password)
        {
            string file = Path.ChangeExtension(script, ".db3");
            File.Delete(file);
            var connection = new SQLiteConnection("Data Source=" + file + ";" + password);
            connection.Open();
            new SQLiteCommand(File.ReadAllText(script), connection).ExecuteNonQuery();
            return connection;
        }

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
