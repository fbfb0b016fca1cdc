/*
 * Checks the engineering and expert feature tables for device 1 on SCI, and the feature scripts
 * and types, against the fixture's rows. Rows are compared as item arrays and sorted wherever the
 * result order is not under test.
 */
namespace DatabaseHandler.Tests
{
    using System;
    using System.Data;
    using System.Linq;
    using Xunit;

    /// <summary>
    /// The features of a device on a protocol, and the feature scripts and types.
    /// </summary>
    [Collection("Databases")]
    public class FeatureListsTests
    {
        [Fact]
        public void FeaturesForDeviceEngineeringAndExpert()
        {
            SqliteDatabaseHandler handler = SqliteDatabaseHandler.Instance;

            var engineering = handler.GetFeaturesForDeviceEngineering(1, "SCI").Select().Select(r => r.ItemArray).OrderBy(i => i[0]);
            // Sorting by feature name makes the comparison independent of row order; LoaderChip
            // and OldFeature must be absent here.
            Assert.Equal(new[] { new object[] { "ReadoutProtection", 1, 7, 20, "Slow" }, new object[] { "Traceability", 3, 7, 10, "Fast" } }, engineering);

            var expert = handler.GetFeaturesForDeviceExpert(1, "SCI").Select().Select(r => r.ItemArray).ToList();
            Assert.Equal(3, expert.Count);
            Assert.Equal(new object[] { "ReadoutProtection", 1, 5, 20, "Slow" }, expert[2]);
            // Only the first two expert rows are sorted, so their order is left open while
            // ReadoutProtection must come last.
            Assert.Equal(new[] { new object[] { "LoaderChip", 2, 4, 10, "Fast" }, new object[] { "Traceability", 3, 4, 10, "Fast" } }, expert.Take(2).OrderBy(i => i[0]));

            // A protocol containing an apostrophe must give empty tables, without an exception.
            Assert.Empty(handler.GetFeaturesForDeviceEngineering(1, "O'X").Rows);
            Assert.Empty(handler.GetFeaturesForDeviceExpert(1, "O'X").Rows);
        }

        [Fact]
        public void FeatureScriptsAndTypes()
        {
            SqliteDatabaseHandler handler = SqliteDatabaseHandler.Instance;

            Assert.Equal(new object[] { "Traceability", "trace.pb", 2 }, Assert.Single(handler.GetFeatureScriptsAndAccess("Traceability", 3).Select()).ItemArray);
            // ReadoutProtection's feature row has no process block file, so Script comes back as
            // DBNull.
            Assert.Equal(DBNull.Value, Assert.Single(handler.GetFeatureScriptsAndAccess("ReadoutProtection", 1).Select())["Script"]);

            DataTable types = handler.GetFeatureTypeByFeatures();
            Assert.Equal(new object[] { "Traceability", 1, "3" }, types.Rows[0].ItemArray);
            // Features come in their row order, and the deleted OldFeature is included.
            Assert.Equal(new[] { "Traceability", "ReadoutProtection", "LoaderChip", "OldFeature" }, types.Select().Select(r => r["Feature"]));
        }
    }
}
