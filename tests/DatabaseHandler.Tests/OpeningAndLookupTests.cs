/*
 * Checks opening both database files, the device lookups, raw queries, the memory bank lookups and
 * what Dispose leaves behind. All of it runs on the files DatabasesFixture built. Tests that move
 * a file or dispose the handlers restore the state in a finally block, because the other test
 * classes share the same files and singletons.
 */
namespace DatabaseHandler.Tests
{
    using Example;
    using System;
    using System.Data;
    using System.IO;
    using Xunit;

    /// <summary>
    /// Opening both databases, the device lookups, the memory banks and Dispose.
    /// </summary>
    [Collection("Databases")]
    public class OpeningAndLookupTests
    {
        [Fact]
        public void ValidateDatabaseConnectionsIsFalseOnlyWhileAFileIsMissing()
        {
            string memoryBanks = Path.ChangeExtension(DatabaseFiles.MemoryBanks, ".db3");
            // Moving the file rather than deleting it lets the finally block put the same file
            // back for the other tests.
            File.Move(memoryBanks, memoryBanks + ".away");
            try
            {
                Assert.False(DatabaseHandler.ValidateDatabaseConnections());
            }
            finally
            {
                File.Move(memoryBanks + ".away", memoryBanks);
            }

            // Shows that the false result came only from the missing file.
            Assert.True(DatabaseHandler.ValidateDatabaseConnections());
        }

        [Fact]
        public void DeviceLookups()
        {
            SqliteDatabaseHandler handler = SqliteDatabaseHandler.Instance;

            DataTable table = handler.GetDeviceIdAndDataContainerFile("DeviceA", "1.0", "SCI");
            // DeviceA's AccessLevel is DBNull. A version with no matching row gives an empty
            // table, not an exception.
            Assert.Equal(new object[] { 1, "DeviceA.hex", DBNull.Value }, Assert.Single(table.Select()).ItemArray);
            Assert.Equal(3, Assert.Single(handler.GetDeviceIdAndDataContainerFile("DeviceB", "2.0", "SCI").Select())["AccessLevel"]);
            Assert.Empty(handler.GetDeviceIdAndDataContainerFile("DeviceA", "2.0", "SCI").Rows);

            Assert.Equal(2, handler.GetDeviceIdByName("DeviceB"));
            // Unknown names give -1 rather than an exception.
            Assert.Equal(-1, handler.GetDeviceIdByName("Unknown"));

            DatabaseDeviceInfo info = handler.GetDeviceInformationByDeviceId(1);
            Assert.Equal(("DeviceA", "1.0", "SCI"), (info.Name, info.Version, info.Protocol));
            // For device 2 the info object is still returned, but Name is null.
            Assert.Null(handler.GetDeviceInformationByDeviceId(2).Name);

            Assert.True(handler.IsDevicePresent(1));
            Assert.False(handler.IsDevicePresent(2));
            Assert.False(handler.IsDevicePresent(3));

            Assert.Equal("DeviceA.diag", handler.GetDiagnosticsFileForDevice(1));
            // An unknown id gives null.
            Assert.Null(handler.GetDiagnosticsFileForDevice(99));
        }

        [Fact]
        public void GetQueryResultRunsOnTheHandlersConnection()
        {
            // GetQueryResult does not run the command; the test executes it, so it must still be
            // usable on the handler's connection.
            IDbCommand command = SqliteDatabaseHandler.Instance.GetQueryResult("SELECT DeviceName FROM Device WHERE Nr = 2;");

            Assert.Equal("DeviceB", command.ExecuteScalar());
        }

        [Fact]
        public void MemoryBanks()
        {
            IMemoryBanksDatabaseHandler handler = MemoryBanksDatabaseHandler.Instance;

            Assert.True(handler.CheckIfMemoryBankIsSupported(1, 2, 0));
            Assert.False(handler.CheckIfMemoryBankIsSupported(1, 2, 1));
            Assert.False(handler.CheckIfMemoryBankIsSupported(9, 9, 9));

            MemoryBanksDatabaseHandler.ParameterValues values = handler.GetParameterValues(1, 2, 0, "Serial");
            Assert.Equal((16, 4), (values.Offset, values.BytesToRead));
            // Broken has a null offset and Other belongs to minor version 1, so both give null for
            // minor version 0.
            Assert.Null(handler.GetParameterValues(1, 2, 0, "Broken"));
            Assert.Null(handler.GetParameterValues(1, 2, 0, "Other"));

            // Without a minor version, Other is found under bank 1 major 2, while Broken still
            // gives null.
            values = handler.GetParameterValues(1, 2, "Other");
            Assert.Equal((8, 2), (values.Offset, values.BytesToRead));
            Assert.Null(handler.GetParameterValues(1, 2, "Broken"));
        }

        [Fact]
        public void DisposeLeavesAFreshHandlerThatIsNotReady()
        {
            SqliteDatabaseHandler devices = SqliteDatabaseHandler.Instance;
            IMemoryBanksDatabaseHandler memoryBanks = MemoryBanksDatabaseHandler.Instance;
            // After Dispose, Instance must hand out new objects that throw "not ready" until
            // validation runs again.
            devices.Dispose();
            memoryBanks.Dispose();
            try
            {
                Assert.NotSame(devices, SqliteDatabaseHandler.Instance);
                Assert.NotSame(memoryBanks, MemoryBanksDatabaseHandler.Instance);
                Assert.Equal("The database connection is not ready.", Assert.Throws<Exception>(() => SqliteDatabaseHandler.Instance.GetDiagnosticsFileForDevice(1)).Message);
                Assert.Equal("The database connection is not ready.", Assert.Throws<Exception>(() => MemoryBanksDatabaseHandler.Instance.CheckIfMemoryBankIsSupported(1, 2, 0)).Message);
            }
            finally
            {
                // Placed in finally so the shared singletons are reopened even when an assertion
                // above fails.
                Assert.True(DatabaseHandler.ValidateDatabaseConnections());
            }
        }
    }
}
