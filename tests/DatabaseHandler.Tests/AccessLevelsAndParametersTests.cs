/*
 * Checks the access levels, feature parameters and device parameters returned for device 1 against
 * the rows DatabasesFixture inserted, using the handler that fixture opened.
 */
namespace DatabaseHandler.Tests
{
    using System.Collections.Generic;
    using System.Data;
    using Xunit;

    /// <summary>
    /// Access levels and parameters of a device; the rows marked Delete are left out.
    /// </summary>
    [Collection("Databases")]
    public class AccessLevelsAndParametersTests
    {
        [Fact]
        public void AccessLevelsAndParametersOfADevice()
        {
            SqliteDatabaseHandler handler = SqliteDatabaseHandler.Instance;

            DataTable levels = handler.GetAccessLevelsForDevice(1);
            Assert.Equal("Security_access", levels.TableName);
            // Assert.Single fails if any other Access row, such as those of the deleted
            // OldFeature, comes back for device 1.
            Assert.Equal(new object[] { 1, 1, "Traceability", "pw1" }, Assert.Single(levels.Select()).ItemArray);

            var featureParameters = handler.GetFeatureParameters(1);
            Assert.Equal(new[] { "Traceability" }, featureParameters.Keys);
            // The whole dictionary is compared, so any extra parameter, such as Gone, would fail
            // the test.
            Assert.Equal(new Dictionary<string, string> { { "Baud", "9600" } }, featureParameters["Traceability"]);

            Assert.Equal(new Dictionary<string, string> { { "Timeout", "50" } }, handler.GetDeviceParameters(1));
        }
    }
}
