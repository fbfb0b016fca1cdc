namespace DatabaseHandler.Tests
{
    using Xunit;

    /// <summary>
    /// Device capabilities: the features a device supports and its firmware update level.
    /// </summary>
    [Collection("Databases")]
    public class DeviceCapabilitiesTests
    {
        [Fact]
        public void DevicePropertiesAndFirmwareUpdateAccessLevel()
        {
            SqliteDatabaseHandler handler = SqliteDatabaseHandler.Instance;

            handler.GetDeviceProperties(1, out bool traceability, out bool readoutProtection, out bool firmwareUpdate);
            Assert.Equal((true, false, true), (traceability, readoutProtection, firmwareUpdate));

            // Device 3's Traceability capability has no license level, which counts as supported.
            handler.GetDeviceProperties(3, out traceability, out readoutProtection, out firmwareUpdate);
            Assert.Equal((true, false, false), (traceability, readoutProtection, firmwareUpdate));

            Assert.True(handler.GetFirmwareUpdateAccessLevel(1, out int levelId, out string password));
            Assert.Equal((3, "fwpw"), (levelId, password));

            // Device 2 has LoaderChip but no level of its own; device 3 has no LoaderChip.
            Assert.False(handler.GetFirmwareUpdateAccessLevel(2, out levelId, out password));
            Assert.Equal((1, string.Empty), (levelId, password));
            Assert.False(handler.GetFirmwareUpdateAccessLevel(3, out levelId, out password));
            Assert.Equal((1, string.Empty), (levelId, password));
        }
    }
}
