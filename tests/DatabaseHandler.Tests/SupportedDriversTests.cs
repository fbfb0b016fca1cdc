/*
 * Checks the supported driver lists by application profile and by protocol against the fixture's
 * SupportedDrivers rows, comparing one column at a time through Column.
 */
namespace DatabaseHandler.Tests
{
    using System;
    using System.Data;
    using System.Linq;
    using Utility;
    using Xunit;

    /// <summary>
    /// Supported drivers by profile and by protocol.
    /// </summary>
    [Collection("Databases")]
    public class SupportedDriversTests
    {
        /// <summary>
        /// Collects one column from every row in table order, so Assert.Equal checks both the
        /// values and their order.
        /// </summary>
        private static object[] Column(DataTable table, string name) => table.Select().Select(r => r[name]).ToArray();

        [Fact]
        public void SupportedDriversByProfileAndProtocol()
        {
            SqliteDatabaseHandler handler = SqliteDatabaseHandler.Instance;

            // Both queries must give the same rows and placeholders for engineering, so one loop
            // checks each.
            foreach (DataTable drivers in new[] { handler.GetSupportedDrivers(ApplicationProfile.engineering), handler.GetSupportedDriversAndItsSupportedFeatures(ApplicationProfile.engineering) })
            {
                // The ids come back as longs, and a boxed int would not equal them, hence 2L and
                // the like.
                Assert.Equal(new object[] { 2L, 3L, 4L }, Column(drivers, "DriverId"));
                // Rows without a date give DateTime.MinValue rather than DBNull.
                Assert.Equal(new object[] { new DateTime(2026, 3, 4), DateTime.MinValue, DateTime.MinValue }, Column(drivers, "LastModified"));
                DataRow withoutDevice = drivers.Rows[1];
                // The driver row without a device keeps DeviceId as DBNull and fills the text
                // columns with placeholders.
                Assert.Equal(new object[] { DBNull.Value, "UNDEFINED", "<not applicable>", "<not applicable>", "DrvC" }, new[] { withoutDevice["DeviceId"], withoutDevice["DeviceName"], withoutDevice["ChipIdVersion"], withoutDevice["Protocol"], withoutDevice["DriverDesignation"] });
            }

            Assert.Equal(new object[] { 1L }, Column(handler.GetSupportedDrivers(ApplicationProfile.activation), "DriverId"));
            Assert.Equal(new object[] { "Traceability" }, Column(handler.GetSupportedDriversAndItsSupportedFeatures(ApplicationProfile.activation), "Feature"));

            // On SCI, the expert profile returns only Nr 2, while activation returns only Nr 1.
            Assert.Equal(new object[] { 2L }, Column(handler.GetSupportedDriversByProtocol("SCI", ApplicationProfile.expert), "DriverId"));
            Assert.Equal(new object[] { 1L }, Column(handler.GetSupportedDriversByProtocol("SCI", ApplicationProfile.activation), "DriverId"));
            // On LIN only Nr 4, whose device is DeviceC, comes back.
            Assert.Equal(new object[] { 4L }, Column(handler.GetSupportedDriversAndItsFeaturesByProtocol("LIN", ApplicationProfile.engineering), "DriverId"));
            Assert.Equal(new object[] { "Traceability" }, Column(handler.GetSupportedDriversAndItsFeaturesByProtocol("SCI", ApplicationProfile.activation), "Feature"));
        }
    }
}
