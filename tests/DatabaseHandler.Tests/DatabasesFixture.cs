/*
 * Builds the shared database files once for every test class in the Databases collection. xUnit
 * creates one DatabasesFixture for the collection, and its constructor rebuilds the device file
 * and the memory bank file through DatabaseFiles. It then inserts rows covering each lookup's edge
 * cases, and validates the connections so the handler singletons are ready. Dispose closes both
 * singletons after the collection ends. Classes in one collection do not run in parallel, which
 * keeps tests from clashing over the shared files and singletons.
 */
namespace DatabaseHandler.Tests
{
    using Example;
    using System;
    using System.Data.SQLite;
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
        public DatabasesFixture()
        {
            using (SQLiteConnection c = DatabaseFiles.Create(DatabaseFiles.Devices))
            {
                // Values follow each table's column order, because Insert binds them by position;
                // nulls become DBNull.
                DatabaseFiles.Insert(c, "DataContainer", 1, "1.0", Encoding.ASCII.GetBytes("DeviceA.hex"), new DateTime(2026, 1, 2));
                DatabaseFiles.Insert(c, "DataContainer", 2, "2.0", Encoding.ASCII.GetBytes("DeviceB.hex"), new DateTime(2026, 3, 4));
                // DeviceA's sixth value is null and DeviceB's is 3, the AccessLevel that
                // DeviceLookups reads back. The seventh value is 1 only for DeviceA, the one
                // device IsDevicePresent reports.
                DatabaseFiles.Insert(c, "Device", 1, "DeviceA", "1.0", "SCI", 1, null, 1, Encoding.UTF8.GetBytes("DeviceA.diag"));
                DatabaseFiles.Insert(c, "Device", 2, "DeviceB", "2.0", "SCI", 2, 3, 0, Encoding.UTF8.GetBytes("DeviceB.diag"));
                // DeviceC runs on LIN and has nulls in every later column, including its
                // diagnostics file.
                DatabaseFiles.Insert(c, "Device", 3, "DeviceC", "3.0", "LIN", null, null, null, null);

                // Feature n has SoftFeature n; OldFeature is deleted.
                DatabaseFiles.Insert(c, "SoftFeature", 1, 3);
                DatabaseFiles.Insert(c, "SoftFeature", 2, 1);
                DatabaseFiles.Insert(c, "SoftFeature", 3, 2);
                DatabaseFiles.Insert(c, "SoftFeature", 4, 1);
                DatabaseFiles.Insert(c, "Feature", 1, "Traceability", 1, 2, 1, 1, 1, 0);
                DatabaseFiles.Insert(c, "Feature", 2, "ReadoutProtection", 2, 2, 1, 2, null, 0);
                DatabaseFiles.Insert(c, "Feature", 3, "LoaderChip", 3, 3, 1, 3, 2, 0);
                // OldFeature is the only feature with its last value set to 1;
                // GetFeatureTypeByFeatures still lists it.
                DatabaseFiles.Insert(c, "Feature", 4, "OldFeature", 1, 2, 1, 4, null, 1);
                DatabaseFiles.Insert(c, "ProcessBlockFile", 1, "trace.pb");
                DatabaseFiles.Insert(c, "ProcessBlockFile", 2, "loader.pb");

                DatabaseFiles.Insert(c, "Level", 1, "pw1");
                DatabaseFiles.Insert(c, "Level", 2, "pw2");
                DatabaseFiles.Insert(c, "Level", 3, "fwpw");
                // Access: Nr, Feature, AccessLevel, Delete.
                DatabaseFiles.Insert(c, "Access", 1, 1, 1, 0);
                // Access rows 2 and 4 point at OldFeature and are marked deleted; the access level
                // lookup for device 1 must not return them.
                DatabaseFiles.Insert(c, "Access", 2, 4, 1, 1);
                DatabaseFiles.Insert(c, "Access", 3, 1, 2, 0);
                DatabaseFiles.Insert(c, "Access", 4, 4, 2, 1);
                DatabaseFiles.Insert(c, "Access", 5, 3, 3, 0);
                DatabaseFiles.Insert(c, "Access", 6, 2, 2, 0);
                DatabaseFiles.Insert(c, "Capability", 5, 1, 0, 7);
                // Creates CapabilityAccess n for Access n under Capability 5. The fourth value is
                // 1 for access 1, 3 for access 5 and 2 for the rest; for example, access 4 gives
                // 2.
                for (int access = 1; access <= 6; access++)
                {
                    DatabaseFiles.Insert(c, "CapabilityAccess", access, 5, access, access == 1 ? 1 : access == 5 ? 3 : 2, 0);
                }

                DatabaseFiles.Insert(c, "Parameters", 1, "Baud", "9600");
                // No test expects the Gone parameter to be returned for device 1.
                DatabaseFiles.Insert(c, "Parameters", 2, "Gone", "x");
                DatabaseFiles.Insert(c, "Parameters", 3, "Timeout", "50");
                DatabaseFiles.Insert(c, "CapabilityAccessParameter", 3, 1, 2);
                DatabaseFiles.Insert(c, "CapabilityAccessParameter", 4, 2, 2);

                // DeviceCapability: Nr, DeviceId, Protocol, CapabilityType, TestLevel, AccessLevel, LicenseLevel.
                DatabaseFiles.Insert(c, "DeviceCapability", 1, 1, "SCI", 0, 0, 4, 0);
                DatabaseFiles.Insert(c, "DeviceCapability", 2, 2, "SCI", 0, 0, 4, 0);
                DatabaseFiles.Insert(c, "DeviceCapability", 3, 1, "SCI", 1, 0, 5, 0);
                // This capability leaves LicenseLevel null; DeviceCapabilitiesTests counts it as
                // supported for device 3.
                DatabaseFiles.Insert(c, "DeviceCapability", 4, 3, "LIN", 0, 0, 4, null);
                // DeviceCapabilityAccess: Nr, DeviceCapabilityId, SoftFeatureId, CapabilityAccessId.
                DatabaseFiles.Insert(c, "DeviceCapabilityAccess", 9, 3, 2, 6);
                DatabaseFiles.Insert(c, "DeviceCapabilityAccess", 10, 1, 1, 3);
                DatabaseFiles.Insert(c, "DeviceCapabilityAccess", 11, 1, 3, 5);
                // Entry 12 ties a DeviceA capability to SoftFeature 4, the one belonging to
                // OldFeature. The feature lists in FeatureListsTests still do not show OldFeature.
                DatabaseFiles.Insert(c, "DeviceCapabilityAccess", 12, 1, 4, 4);
                DatabaseFiles.Insert(c, "DeviceCapabilityAccess", 14, 2, 1, 3);
                DatabaseFiles.Insert(c, "DeviceCapabilityAccess", 15, 2, 3, 5);
                DatabaseFiles.Insert(c, "DeviceCapabilityAccess", 16, 4, 1, 3);
                DatabaseFiles.Insert(c, "DeviceCapabilityAccessParameter", 10, 3, 2);
                DatabaseFiles.Insert(c, "DeviceCapabilityAccessParameter", 11, 1, 3);
                DatabaseFiles.Insert(c, "DeviceCapabilityAccessParameter", 12, 2, 2);
                // These values and names are what the feature lists report beside each feature, as
                // 10 Fast and 20 Slow.
                DatabaseFiles.Insert(c, "Enumeration", 1, 10, "Fast");
                DatabaseFiles.Insert(c, "Enumeration", 2, 20, "Slow");
                DatabaseFiles.Insert(c, "DeviceCapabilityParameter", 1, 1);
                DatabaseFiles.Insert(c, "DeviceCapabilityParameter", 3, 2);

                // SupportedDrivers: Nr, DriverId, DeviceId, FeatureId, SupportedProfile.
                DatabaseFiles.Insert(c, "Driver", 1, "DrvA");
                DatabaseFiles.Insert(c, "Driver", 2, "DrvB");
                DatabaseFiles.Insert(c, "Driver", 3, "DrvC");
                // Only Nr 1 has SupportedProfile 0, so it alone comes back for activation. Nr 2, 3
                // and 4 come back for engineering.
                DatabaseFiles.Insert(c, "SupportedDrivers", 1, 1, 1, 1, 0);
                DatabaseFiles.Insert(c, "SupportedDrivers", 2, 2, 2, null, 1);
                // Nr 3 has neither device nor feature; the driver lists show it with the
                // placeholders UNDEFINED and <not applicable>.
                DatabaseFiles.Insert(c, "SupportedDrivers", 3, 3, null, null, 1);
                DatabaseFiles.Insert(c, "SupportedDrivers", 4, 1, 3, null, 2);
            }

            using (SQLiteConnection c = DatabaseFiles.Create(DatabaseFiles.MemoryBanks))
            {
                // Bank 1 version 2.0 has IsSupported 0 and version 2.1 has null. Only a non-null
                // value counts, so the check is true for 2.0 and false for 2.1.
                DatabaseFiles.Insert(c, "MEMORY_BANKS", 1, 2, 0, 0);
                DatabaseFiles.Insert(c, "MEMORY_BANKS", 1, 2, 1, null);
                DatabaseFiles.Insert(c, "REGISTERS", 1, 2, 0, "Serial", 16, 4);
                // Broken has no offset, and both GetParameterValues overloads are expected to
                // return null for it.
                DatabaseFiles.Insert(c, "REGISTERS", 1, 2, 0, "Broken", null, 2);
                DatabaseFiles.Insert(c, "REGISTERS", 1, 2, 1, "Other", 8, 2);
            }

            // Opens both handlers; every test class in the collection relies on this succeeding.
            Assert.True(DatabaseHandler.ValidateDatabaseConnections());
        }

        /// <summary>
        /// Runs once after the collection's last test and closes both singletons.
        /// </summary>
        public void Dispose()
        {
            SqliteDatabaseHandler.Instance.Dispose();
            MemoryBanksDatabaseHandler.Instance.Dispose();
        }
    }
}
