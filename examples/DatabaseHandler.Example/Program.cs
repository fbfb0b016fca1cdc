/*
 * Walks through both database handlers against freshly built files. It first deletes the memory
 * bank file so that ValidateDatabaseConnections runs with a file missing. It then rebuilds both
 * files through DatabaseFiles with one device and one memory bank, and validates again. Lookups go
 * through SqliteDatabaseHandler.Instance and through MemoryBanksDatabaseHandler.Instance, reached
 * as IMemoryBanksDatabaseHandler. Both handlers are then disposed, and one more lookup prints the
 * message of whatever exception it throws.
 */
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
            // File.Delete does nothing when the file is absent, so this step also works on a first
            // run.
            File.Delete(Path.ChangeExtension(DatabaseFiles.MemoryBanks, ".db3"));
            Console.WriteLine("ValidateDatabaseConnections, no memory bank file: " + DatabaseHandler.ValidateDatabaseConnections());

            // Each connection from Create is disposed as soon as its rows are in, so the files are
            // closed again before validation.
            using (SQLiteConnection devices = DatabaseFiles.Create(DatabaseFiles.Devices))
            {
                // Insert binds values by position, so they must follow the column order of the
                // table in the schema script.
                DatabaseFiles.Insert(devices, "DataContainer", 1, "1.0", Encoding.ASCII.GetBytes("DeviceA.hex"), new DateTime(2026, 1, 2));
                // The null is bound as DBNull. The test fixture's identical row gives a DBNull
                // AccessLevel, which the print below shows as none.
                DatabaseFiles.Insert(devices, "Device", 1, "DeviceA", "1.0", "SCI", 1, null, 1, Encoding.UTF8.GetBytes("DeviceA.diag"));
            }

            using (SQLiteConnection memoryBanks = DatabaseFiles.Create(DatabaseFiles.MemoryBanks))
            {
                DatabaseFiles.Insert(memoryBanks, "MEMORY_BANKS", 1, 2, 0, 1);
                DatabaseFiles.Insert(memoryBanks, "REGISTERS", 1, 2, 0, "SerialNumber", 16, 4);
            }

            // Runs before any lookup, because the handlers need their connections opened first.
            Console.WriteLine("ValidateDatabaseConnections: " + DatabaseHandler.ValidateDatabaseConnections());

            SqliteDatabaseHandler handler = SqliteDatabaseHandler.Instance;
            // The tests assert that an unknown name gives -1, so the second lookup prints -1.
            int deviceId = handler.GetDeviceIdByName("DeviceA");
            Console.WriteLine("GetDeviceIdByName(DeviceA): {0}, (Unknown): {1}", deviceId, handler.GetDeviceIdByName("Unknown"));
            // Rows[0] throws on an empty table, so this line relies on the device, version and
            // protocol matching the row inserted above.
            var container = handler.GetDeviceIdAndDataContainerFile("DeviceA", "1.0", "SCI").Rows[0];
            Console.WriteLine("GetDeviceIdAndDataContainerFile: ID {0}, DataFile {1}, AccessLevel {2}", container["ID"], container["DataFile"], container["AccessLevel"] is DBNull ? "none" : container["AccessLevel"]);
            DatabaseDeviceInfo info = handler.GetDeviceInformationByDeviceId(deviceId);
            Console.WriteLine("GetDeviceInformationByDeviceId: {0} {1} {2}", info.Name, info.Version, info.Protocol);
            Console.WriteLine("IsDevicePresent: " + handler.IsDevicePresent(deviceId));
            Console.WriteLine("GetDiagnosticsFileForDevice: " + handler.GetDiagnosticsFileForDevice(deviceId));
            // GetQueryResult only hands back a command on the handler's connection; ExecuteScalar
            // here is what runs it.
            Console.WriteLine("GetQueryResult(SELECT COUNT(*) FROM Device): " + handler.GetQueryResult("SELECT COUNT(*) FROM Device;").ExecuteScalar());

            IMemoryBanksDatabaseHandler memoryBanksHandler = MemoryBanksDatabaseHandler.Instance;
            Console.WriteLine("CheckIfMemoryBankIsSupported(1, 2, 0): " + memoryBanksHandler.CheckIfMemoryBankIsSupported(1, 2, 0));
            MemoryBanksDatabaseHandler.ParameterValues values = memoryBanksHandler.GetParameterValues(1, 2, 0, "SerialNumber");
            Console.WriteLine("GetParameterValues(SerialNumber): offset {0}, {1} bytes", values.Offset, values.BytesToRead);

            // After Dispose, Instance hands out a new handler that has not been opened, so the
            // lookup in the try block is expected to throw.
            handler.Dispose();
            memoryBanksHandler.Dispose();
            try
            {
                SqliteDatabaseHandler.Instance.GetDiagnosticsFileForDevice(deviceId);
            }
            catch (Exception e)
            {
                Console.WriteLine("After Dispose: " + e.Message);
            }
        }
    }
}
