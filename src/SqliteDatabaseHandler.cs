/*
 * Answers read-only lookups about devices, drivers, features, access levels and parameters from
 * one SQLite file, reached through a lazily created singleton. ValidateDatabaseConnection must run
 * before any lookup, because it opens the file under the base class resource path and stores the
 * one connection that every query then shares. A lookup builds its SQL text and passes its inputs
 * in one of two ways: most bind them as named parameters, while the two feature-list queries
 * format them into the text. It then reads the rows with a data reader and copies them into a new
 * DataTable, dictionary, info object or out values. The feature checks go through the private
 * CheckDeviceFeatureSupport overloads, and Dispose closes the connection and clears the singleton
 * so the next Instance access starts over.
 */
namespace DatabaseHandler
{
    using Properties;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SQLite;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using Utility;

    /// <summary>
    /// Lazily created singleton holding one read-only connection to the device database.
    /// </summary>
    public sealed class SqliteDatabaseHandler : DatabaseHandlerBase, IDisposable, ISqliteDatabaseHandler
    {
        /// <summary>
        /// The database name.
        /// </summary>
        private const string DATABASE = "database.db3";

        /// <summary>
        /// Static instance of SQLiteDatabaseHandler Class.
        /// </summary>
        private static SqliteDatabaseHandler _instance;

        /// <summary>
        /// SQLite database connection.
        /// </summary>
        private SQLiteConnection _connection;

        /// <summary>
        /// Prevents a default instance of the <see cref="SqliteDatabaseHandler"/> class from being created.
        /// </summary>
        private SqliteDatabaseHandler()
        {
        }

        /// <summary>
        /// Gets the instance of <see cref="SqliteDatabaseHandler"/> class.
        /// </summary>
        public static SqliteDatabaseHandler Instance => _instance ?? (_instance = new SqliteDatabaseHandler());

        /// <summary>
        /// Validates the database connection.
        /// </summary>
        public void ValidateDatabaseConnection()
        {
            // The path is built by plain concatenation, so ResourcePath has to end with a
            // separator. For example, a ResourcePath of "res/" gives "res/database/database.db3".
            string resourcePath = ResourcePath + "database/" + DATABASE;

            // The file is checked before opening. The exception carries the full path as its file
            // name, so a missing database is reported with the path that was tried.
            if (!File.Exists(resourcePath))
            {
                throw new FileNotFoundException(Strings.SqliteDatabaseHandler_ValidateDatabaseConnection_, resourcePath);
            }

            // The invariant culture keeps the format independent of the user's locale. Read
            // Only=True means the connection can only read. The password comes from the base class
            // DBPASS value.
            string connectionString = string.Format(CultureInfo.InvariantCulture, @"Data Source={0};Version=3;Password={1};Read Only=True", resourcePath, DBPASS);
            // Every lookup in this class reuses this stored connection. Until this line runs, the
            // field is null and the lookups hand null to CheckDatabaseConnection or to the
            // SQLiteCommand.
            this._connection = this.OpenDbConnection(connectionString);
        }

        /// <summary>
        /// Gets the device identifier and data container file corresponding to  device name, version and protocol.
        /// </summary>
        /// <param name="deviceName">Name of the device.</param>
        /// <param name="version">The Version of the device.</param>
        /// <param name="protocol">The protocol used line SCI.</param>
        /// <returns>DataTable corresponding to the deviceName, version and protocol.</returns>
        public DataTable GetDeviceIdAndDataContainerFile(string deviceName, string version, string protocol)
        {
            // Each lookup opens a reader on the single shared connection and closes it before
            // returning. This lookup disposes its command and reader even when reading throws;
            // in the others, a reader stays open if its query throws.
            CheckDatabaseConnection(this._connection);

            // Device.Nr is returned as ID and the data container reference as DataContainerPFK.
            // LicenseLevelId comes back as AccessLevel so the reader can ask for it by that name.
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("SELECT Device.Nr AS ID, DataContainerPFK, LicenseLevelId AS AccessLevel ");
            stringBuilder.Append("FROM Device ");
            stringBuilder.Append("LEFT OUTER JOIN DataContainer ON Device.DataContainerId = DataContainer.Nr ");
            stringBuilder.Append("WHERE DeviceName = :deviceName ");
            // This condition tests a DataContainer column in the WHERE clause. A device with no
            // matching data container has NULL there, so it fails the test and the left outer join
            // returns only devices that have a container.
            stringBuilder.Append("AND DataContainer.ChipIdentificationVersion = :version ");
            stringBuilder.Append("AND Protocol = :Protocol;");

            using SQLiteCommand command = new SQLiteCommand(stringBuilder.ToString(), this._connection);

            // Each placeholder is added and then given its value by name. The names, including the
            // capital P in ":Protocol", must match the SQL text exactly.
            command.Parameters.Add(":deviceName", DbType.String);
            command.Parameters[":deviceName"].Value = deviceName;
            command.Parameters.Add(":version", DbType.String);
            command.Parameters[":version"].Value = version;
            command.Parameters.Add(":Protocol", DbType.String);
            command.Parameters[":Protocol"].Value = protocol;

            // The result always has these three columns, even when nothing matches. The
            // DataContainerPFK value is stored under the name DataFile.
            DataTable deviceIdAndDataContainer = new DataTable();

            deviceIdAndDataContainer.Columns.Add("ID", typeof(int));
            deviceIdAndDataContainer.Columns.Add("DataFile", typeof(string));
            deviceIdAndDataContainer.Columns.Add("AccessLevel", typeof(int));
            using SQLiteDataReader reader = command.ExecuteReader();
            deviceIdAndDataContainer.Locale = CultureInfo.InvariantCulture;

            // Only the first matching row is read, so the table holds zero or one row. Callers can
            // treat an empty table as "no such device, version and protocol".
            if (reader.Read())
            {
                int deviceId = Convert.ToInt32(reader["ID"], CultureInfo.InvariantCulture);
                // The container reference is stored as a BLOB and decoded as ASCII. Bytes above
                // 127 become '?'. A value that is not a byte array, such as NULL, makes the cast
                // throw InvalidCastException.
                string dataContainerFile = Encoding.ASCII.GetString((byte[])reader["DataContainerPFK"]);
                // A NULL license level stays DBNull in the int AccessLevel column, so callers can
                // tell "no level" apart from level 0.
                if (reader["AccessLevel"] == DBNull.Value)
                {
                    deviceIdAndDataContainer.Rows.Add(deviceId, dataContainerFile, DBNull.Value);
                }
                else
                {
                    deviceIdAndDataContainer.Rows.Add(deviceId, dataContainerFile, reader["AccessLevel"]);
                }
            }

            // The reader is closed before returning, which frees the shared connection for the
            // next command.
            reader.Close();
            return deviceIdAndDataContainer;
        }

        /// <summary>
        /// Gets the feature scripts and access corresponding to given feature name and feature version.
        /// </summary>
        /// <param name="featureName">Name of the feature.</param>
        /// <param name="featureVersion">The feature version.</param>
        /// <returns>DataTable corresponding to the featureName and featureVersion.</returns>
        public DataTable GetFeatureScriptsAndAccess(string featureName, byte featureVersion)
        {
            CheckDatabaseConnection(this._connection);

            StringBuilder stringBuilder = new StringBuilder();
            // SoftFeature is inner-joined without an ON clause; its link to Feature is made in the
            // WHERE clause. ProcessBlockFile is left-joined, so an active feature that has no
            // process block still yields a row, with a NULL Script.
            stringBuilder.Append("SELECT Feature.Feature, Feature.AccessLevel, ProcessBlockFile.ProcessBlock AS Script FROM Feature INNER JOIN SoftFeature LEFT JOIN ProcessBlockFile ON ");
            // Only rows with IsActive = 1 and an exact Feature name match are returned, and only
            // for the SoftFeature whose Version equals featureVersion.
            stringBuilder.Append("(Feature.ProcessBlockId = ProcessBlockFile.Nr) WHERE Feature.IsActive = 1 AND Feature.Feature = :featureName AND Feature.SoftFeatureId = SoftFeature.Nr AND ");
            stringBuilder.Append("SoftFeature.Version = :featureVersion;");
            SQLiteCommand command = new SQLiteCommand(stringBuilder.ToString(), this._connection);

            command.Parameters.Add(":featureName", DbType.String);
            command.Parameters[":featureName"].Value = featureName;
            command.Parameters.Add(":featureVersion", DbType.String);
            command.Parameters[":featureVersion"].Value = featureVersion;

            SQLiteDataReader reader = command.ExecuteReader();

            // The Access column is filled from the query's AccessLevel column. It is typed int, so
            // the DataTable converts the stored value when the row is added.
            DataTable featureScripts = new DataTable();
            featureScripts.Columns.Add(new DataColumn("Feature", typeof(string)));
            featureScripts.Columns.Add(new DataColumn("Script", typeof(string)));
            featureScripts.Columns.Add(new DataColumn("Access", typeof(int)));

            // Every matching row is kept, so one feature name and version can produce several
            // script rows.
            while (reader.Read())
            {
                // The Feature cell repeats the featureName argument rather than the column read
                // back, so each row carries the name exactly as the caller passed it.
                featureScripts.Rows.Add(featureName, reader["Script"], reader["AccessLevel"]);
            }

            reader.Close();
            return featureScripts;
        }

        /// <summary>
        /// Gets the device properties for a specific device identifier.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="supportsTraceability">if set to <c>true</c> [supports traceability].</param>
        /// <param name="supportsOemReadoutProtection">if set to <c>true</c> [supports oem readout protection].</param>
        /// <param name="supportsFirmwareUpdate">if set to <c>true</c> [supports firmware update].</param>
        public void GetDeviceProperties(int deviceId, out bool supportsTraceability, out bool supportsOemReadoutProtection, out bool supportsFirmwareUpdate)
        {
            // Each flag is one separate query through CheckDeviceFeatureSupport, three in all,
            // using the feature names Traceability, ReadoutProtection and LoaderChip. A flag is
            // true only when that device's first matching capability row has license level 0 or
            // NULL.
            supportsTraceability = this.CheckDeviceFeatureSupport(deviceId, "Traceability");
            supportsOemReadoutProtection = this.CheckDeviceFeatureSupport(deviceId, "ReadoutProtection");
            supportsFirmwareUpdate = this.CheckDeviceFeatureSupport(deviceId, "LoaderChip");
        }

        /// <summary>
        /// Gets the firmware update access level.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="firmwareUpdateLevelId">The firmware update level identifier.</param>
        /// <param name="firmwareUpdatePassword">The firmware update password.</param>
        /// <returns>The CheckDeviceFeatureSupport.</returns>
        public bool GetFirmwareUpdateAccessLevel(int deviceId, out int firmwareUpdateLevelId, out string firmwareUpdatePassword)
        {
            // This delegates to the four-argument overload with the LoaderChip feature. When it
            // returns false, the out values keep that overload's defaults: level 1 and an empty
            // password.
            return this.CheckDeviceFeatureSupport(deviceId, "LoaderChip", out firmwareUpdateLevelId, out firmwareUpdatePassword);
        }

        /// <summary>
        /// Gets the features for device engineering.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="protocol">The protocol.</param>
        /// <returns>The DataTable.</returns>
        public DataTable GetFeaturesForDeviceEngineering(int deviceId, string protocol)
        {
            StringBuilder stringBuilder = new StringBuilder();
            // The SELECT names exactly the five columns ReadFeatureTable reads. Features come
            // through DeviceCapabilityAccess, and versions through the SoftFeature row with the
            // same id.
            stringBuilder.Append("SELECT F.Feature, SF.Version, C.AccessLevel, E.Value, E.Desig ");
            stringBuilder.Append("FROM Feature as F, SoftFeature as SF, Access as A, DeviceCapability as DC, Capability as C, CapabilityAccess as CA, DeviceCapabilityAccess as DCA ");
            // DeviceCapabilityParameter and Enumeration are left outer joins, so a capability with
            // no parameter still appears, with NULL Value and Desig.
            stringBuilder.Append("LEFT OUTER JOIN DeviceCapabilityParameter as DP ON DC.Nr=DP.DeviceCapabilityId ");
            stringBuilder.Append("LEFT OUTER JOIN Enumeration as E ON DP.EnumId = E.Nr ");
            stringBuilder.Append("WHERE F.Nr=DCA.SoftFeatureId AND SF.Nr=DCA.SoftFeatureId ");
            stringBuilder.Append("AND DCA.DeviceCapabilityId=DC.Nr ");
            // deviceId and protocol are written into the SQL text. Each single quote in protocol
            // is doubled so the value stays inside the quoted literal, as in A'B becoming 'A''B'.
            // A null protocol formats as an empty string, giving Protocol = ''.
            stringBuilder.Append(string.Format("AND DC.DeviceId={0} AND DC.Protocol='{1}' ", deviceId, protocol?.Replace("'", "''")));
            stringBuilder.Append("AND CA.NotUsedAnymore=0 AND F.[Delete]=0 AND DCA.CapabilityAccessId=CA.Nr ");
            // Only accesses with AccessLevel 2 are kept. The AccessLevel column returned is the
            // capability's own C.AccessLevel, not A.AccessLevel.
            stringBuilder.Append("AND CA.AccessId=A.Nr AND A.AccessLevel=2 AND C.Nr = CA.CapabilityId;");

            // ReadFeatureTable reads the columns Feature, Version, AccessLevel, Value and Desig by
            // name, so every query passed to it must return all five columns.
            return ReadFeatureTable(stringBuilder.ToString(), this._connection);
        }

        /// <summary>
        /// Gets the features for device expert.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="protocol">The protocol.</param>
        /// <returns>The DataTable.</returns>
        public DataTable GetFeaturesForDeviceExpert(int deviceId, string protocol)
        {
            StringBuilder stringBuilder = new StringBuilder();
            // This query differs from the engineering one in three ways. It has no AccessLevel
            // filter on Access. DeviceCapabilityParameter is inner-joined through C.Nr =
            // G.DeviceCapabilityId, which drops capabilities with no parameter. Rows are ordered
            // by capability number. The protocol is quoted the same way as in the engineering
            // query.
            stringBuilder.Append(string.Format("SELECT A.Feature, B.Version, C.AccessLevel, H.Value, H.Desig FROM Feature as A, SoftFeature as B, Access as AC, DeviceCapability as C, Capability as D, CapabilityAccess as E, DeviceCapabilityAccess as F, DeviceCapabilityParameter as G LEFT OUTER JOIN Enumeration as H ON G.EnumId = H.Nr WHERE A.Nr=F.SoftFeatureId AND B.Nr=F.SoftFeatureId AND F.DeviceCapabilityId=C.Nr AND C.DeviceId={0} AND C.Protocol='{1}' AND E.NotUsedAnymore=0 AND A.[Delete]=0 AND F.CapabilityAccessId=E.Nr AND E.AccessId=AC.Nr AND C.Nr=G.DeviceCapabilityId AND E.CapabilityId=D.Nr ORDER BY C.Nr;", deviceId, protocol?.Replace("'", "''")));

            // ReadFeatureTable does the connection check itself, so this method does not call
            // CheckDatabaseConnection before building its query.
            return ReadFeatureTable(stringBuilder.ToString(), this._connection);
        }

        /// <summary>
        /// Gets the feature type by features.
        /// </summary>
        /// <returns>The feature type DataTable.</returns>
        public DataTable GetFeatureTypeByFeatures()
        {
            CheckDatabaseConnection(this._connection);

            StringBuilder stringBuilder = new StringBuilder();
            // All features are listed with no filter, in Feature.Nr order. SoftFeature is joined
            // through the WHERE clause, so a feature whose SoftFeatureId has no match is left out.
            stringBuilder.Append("SELECT Feature, FeatureType, Version ");
            stringBuilder.Append("FROM Feature INNER JOIN SoftFeature ");
            stringBuilder.Append("WHERE SoftFeature.Nr = Feature.SoftFeatureId ");
            stringBuilder.Append("ORDER BY Feature.Nr; ");

            SQLiteCommand myCommand = new SQLiteCommand(stringBuilder.ToString(), this._connection);
            SQLiteDataReader myReader = myCommand.ExecuteReader();

            DataTable myDataTable = new DataTable();
            myDataTable.Columns.Add(new DataColumn("Feature", typeof(string)));
            myDataTable.Columns.Add(new DataColumn("FeatureType", typeof(int)));
            myDataTable.Columns.Add(new DataColumn("Version", typeof(string)));

            while (myReader.Read())
            {
                // FeatureType goes into an int column, and Version is kept as a string even though
                // ReadFeatureTable types Version as int.
                myDataTable.Rows.Add(myReader["Feature"], myReader["FeatureType"], myReader["Version"]);
            }

            myReader.Close();

            return myDataTable;
        }

        /// <summary>
        /// Gets the diagnostics file for device.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <returns>The string.</returns>
        public string GetDiagnosticsFileForDevice(int deviceId)
        {
            CheckDatabaseConnection(this._connection);

            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("SELECT DiagnosticsConfigReaderPFK FROM Device ");
            stringBuilder.Append(@"WHERE Nr = :deviceId;");

            SQLiteCommand myCommand = new SQLiteCommand(stringBuilder.ToString(), this._connection);
            // The id is bound as Int16 under the :deviceId name used in the WHERE clause.
            myCommand.Parameters.Add(":deviceId", DbType.Int16);
            myCommand.Parameters[":deviceId"].Value = deviceId;
            SQLiteDataReader myReader = myCommand.ExecuteReader();

            // This stays null when no device has the given Nr, so a null return means the device
            // was not found.
            string diagfile = null;
            if (myReader.Read())
            {
                // The BLOB is decoded as UTF-8, where the data container reference above uses
                // ASCII. A NULL column is not a byte array, so the cast throws.
                diagfile = Encoding.UTF8.GetString((byte[])myReader["DiagnosticsConfigReaderPFK"]);
            }

            myReader.Close();

            return diagfile;
        }

        /// <summary>
        /// Gets the supported drivers.
        /// </summary>
        /// <param name="profile">The profile.</param>
        /// <returns>The drivers.</returns>
        public DataTable GetSupportedDrivers(ApplicationProfile profile)
        {
            CheckDatabaseConnection(this._connection);

            StringBuilder stringBuilder = new StringBuilder();
            // The SELECT renames columns, for example Device.Version to ChipIdVersion, so the
            // row-copy loop can read them by those names. The left outer joins keep driver rows
            // that have no driver, device or data container.
            stringBuilder.Append("SELECT SupportedDrivers.Nr as DriverId, Driver.Driver as DriverDesignation, Device.Nr as DeviceId, Device.DeviceName, Device.Version as ChipIdVersion, Device.Protocol, Device.LicenseLevelId, Device.LicenseFeature, SupportedDrivers.SupportedProfile, DataContainer.LastModified ");
            stringBuilder.Append("FROM SupportedDrivers ");
            stringBuilder.Append("LEFT OUTER JOIN Driver ON SupportedDrivers.DriverId = Driver.Nr ");
            stringBuilder.Append("LEFT OUTER JOIN Device ON SupportedDrivers.DeviceId = Device.Nr ");
            stringBuilder.Append("LEFT OUTER JOIN DataContainer ON Device.DataContainerId = DataContainer.Nr ");
            // Any profile other than activation lists drivers with a nonzero SupportedProfile, and
            // activation lists those with 0. A row with NULL SupportedProfile matches neither
            // test, so it is never listed.
            if (profile != ApplicationProfile.activation)
            {
                stringBuilder.Append("WHERE SupportedDrivers.SupportedProfile <> 0 ");
            }
            else
            {
                stringBuilder.Append("WHERE SupportedDrivers.SupportedProfile = 0 ");
            }

            stringBuilder.Append("ORDER BY DriverId;");

            SQLiteCommand command = new SQLiteCommand(stringBuilder.ToString(), this._connection);

            SQLiteDataReader dataReader = command.ExecuteReader();
            DataTable dataTable = new DataTable();

            // Columns are declared in a different order from the SELECT list. Values are copied by
            // name, so only the names have to agree.
            dataTable.Columns.Add(new DataColumn("DriverId", typeof(long)));
            dataTable.Columns.Add(new DataColumn("DeviceId", typeof(long)));
            dataTable.Columns.Add(new DataColumn("DeviceName", typeof(string)));
            dataTable.Columns.Add(new DataColumn("ChipIdVersion", typeof(string)));
            dataTable.Columns.Add(new DataColumn("Protocol", typeof(string)));
            dataTable.Columns.Add(new DataColumn("LicenseLevelId", typeof(long)));
            dataTable.Columns.Add(new DataColumn("DriverDesignation", typeof(string)));
            dataTable.Columns.Add(new DataColumn("LicenseFeature", typeof(long)));
            dataTable.Columns.Add(new DataColumn("SupportedProfile", typeof(long)));
            dataTable.Columns.Add(new DataColumn("LastModified", typeof(DateTime)));

            while (dataReader.Read())
            {
                DataRow dataRow = dataTable.NewRow();
                // Id and number columns are copied as they are, so a driver with no device keeps
                // DBNull in DeviceId, LicenseLevelId and LicenseFeature.
                dataRow["DriverId"] = dataReader["DriverId"];
                dataRow["DeviceId"] = dataReader["DeviceId"];
                // Missing text values get placeholders instead of DBNull: UNDEFINED for the device
                // name and "<not applicable>" for version, protocol and driver designation.
                dataRow["DeviceName"] = dataReader["DeviceName"].Equals(DBNull.Value) ? "UNDEFINED" : dataReader["DeviceName"];
                dataRow["ChipIdVersion"] = dataReader["ChipIdVersion"].Equals(DBNull.Value) ? "<not applicable>" : dataReader["ChipIdVersion"];
                dataRow["Protocol"] = dataReader["Protocol"].Equals(DBNull.Value) ? "<not applicable>" : dataReader["Protocol"];
                dataRow["LicenseLevelId"] = dataReader["LicenseLevelId"];
                dataRow["DriverDesignation"] = dataReader["DriverDesignation"].Equals(DBNull.Value) ? "<not applicable>" : dataReader["DriverDesignation"];
                dataRow["LicenseFeature"] = dataReader["LicenseFeature"];
                dataRow["SupportedProfile"] = dataReader["SupportedProfile"];
                // A driver with no device or data container has a NULL LastModified, which is
                // listed as DateTime.MinValue, not null.
                dataRow["LastModified"] = dataReader["LastModified"].Equals(DBNull.Value) ? DateTime.MinValue : System.Convert.ToDateTime(dataReader["LastModified"]);

                // Rows keep the query's DriverId order.
                dataTable.Rows.Add(dataRow);
            }

            dataReader.Close();

            return dataTable;
        }

        /// <summary>
        /// Gets the supported drivers and it's supporting features.
        /// </summary>
        /// <param name="profile">The profile.</param>
        /// <returns>The drivers.</returns>
        public DataTable GetSupportedDriversAndItsSupportedFeatures(ApplicationProfile profile)
        {
            CheckDatabaseConnection(this._connection);

            StringBuilder stringBuilder = new StringBuilder();
            // This matches GetSupportedDrivers but adds Feature.Feature. Each SupportedDrivers row
            // links to at most one feature through FeatureId.
            stringBuilder.Append("SELECT SupportedDrivers.Nr as DriverId, Driver.Driver as DriverDesignation, Device.Nr as DeviceId, Device.DeviceName, Device.Version as ChipIdVersion, Device.Protocol, Device.LicenseLevelId, Device.LicenseFeature, SupportedDrivers.SupportedProfile, DataContainer.LastModified, Feature.Feature ");
            stringBuilder.Append("FROM SupportedDrivers ");
            stringBuilder.Append("LEFT OUTER JOIN Driver ON SupportedDrivers.DriverId = Driver.Nr ");
            stringBuilder.Append("LEFT OUTER JOIN Device ON SupportedDrivers.DeviceId = Device.Nr ");
            stringBuilder.Append("LEFT OUTER JOIN DataContainer ON Device.DataContainerId = DataContainer.Nr ");
            // The feature join is a left outer join, so a driver row with no FeatureId is still
            // listed.
            stringBuilder.Append("LEFT OUTER JOIN Feature ON SupportedDrivers.FeatureId = Feature.Nr ");
            if (profile != ApplicationProfile.activation)
            {
                stringBuilder.Append("WHERE SupportedDrivers.SupportedProfile <> 0 ");
            }
            else
            {
                stringBuilder.Append("WHERE SupportedDrivers.SupportedProfile = 0 ");
            }

            stringBuilder.Append("ORDER BY DriverId;");

            SQLiteCommand command = new SQLiteCommand(stringBuilder.ToString(), this._connection);

            SQLiteDataReader dataReader = command.ExecuteReader();

            DataTable dataTable = new DataTable();
            dataTable.Columns.Add(new DataColumn("DriverId", typeof(long)));
            dataTable.Columns.Add(new DataColumn("DeviceId", typeof(long)));
            dataTable.Columns.Add(new DataColumn("DeviceName", typeof(string)));
            dataTable.Columns.Add(new DataColumn("ChipIdVersion", typeof(string)));
            dataTable.Columns.Add(new DataColumn("Protocol", typeof(string)));
            dataTable.Columns.Add(new DataColumn("LicenseLevelId", typeof(long)));
            dataTable.Columns.Add(new DataColumn("DriverDesignation", typeof(string)));
            dataTable.Columns.Add(new DataColumn("LicenseFeature", typeof(long)));
            dataTable.Columns.Add(new DataColumn("SupportedProfile", typeof(long)));
            dataTable.Columns.Add(new DataColumn("LastModified", typeof(DateTime)));
            dataTable.Columns.Add(new DataColumn("Feature", typeof(string)));

            while (dataReader.Read())
            {
                DataRow dataRow = dataTable.NewRow();
                dataRow["DriverId"] = dataReader["DriverId"];
                dataRow["DeviceId"] = dataReader["DeviceId"];
                dataRow["DeviceName"] = dataReader["DeviceName"].Equals(DBNull.Value) ? "UNDEFINED" : dataReader["DeviceName"];
                dataRow["ChipIdVersion"] = dataReader["ChipIdVersion"].Equals(DBNull.Value) ? "<not applicable>" : dataReader["ChipIdVersion"];
                dataRow["Protocol"] = dataReader["Protocol"].Equals(DBNull.Value) ? "<not applicable>" : dataReader["Protocol"];
                dataRow["LicenseLevelId"] = dataReader["LicenseLevelId"];
                dataRow["DriverDesignation"] = dataReader["DriverDesignation"].Equals(DBNull.Value) ? "<not applicable>" : dataReader["DriverDesignation"];
                dataRow["LicenseFeature"] = dataReader["LicenseFeature"];
                dataRow["SupportedProfile"] = dataReader["SupportedProfile"];
                dataRow["LastModified"] = dataReader["LastModified"].Equals(DBNull.Value) ? DateTime.MinValue : System.Convert.ToDateTime(dataReader["LastModified"]);
                // Feature is copied without a placeholder, so a driver with no feature has DBNull
                // there rather than a text marker.
                dataRow["Feature"] = dataReader["Feature"];

                dataTable.Rows.Add(dataRow);
            }

            dataReader.Close();

            return dataTable;
        }

        /// <summary>
        /// Gets the query result.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <returns>The command.</returns>
        public IDbCommand GetQueryResult(string query)
        {
            CheckDatabaseConnection(this._connection);
            // The command is returned unexecuted on the shared connection. The caller runs it,
            // reads its results and disposes it; this class keeps no reference to it.
            return new SQLiteCommand(query, this._connection);
        }

        /// <summary>
        /// Gets the supported drivers based on protocol.
        /// </summary>
        /// <param name="protocol">The protocol.</param>
        /// <param name="profile">The profile.</param>
        /// <returns>The drivers.</returns>
        public DataTable GetSupportedDriversByProtocol(string protocol, ApplicationProfile profile)
        {
            CheckDatabaseConnection(this._connection);

            StringBuilder queryToFetchDrivers = new StringBuilder();
            // Unlike GetSupportedDrivers, this query has no DataContainer join and no LastModified
            // column.
            queryToFetchDrivers.Append("SELECT SupportedDrivers.Nr as DriverId, Driver.Driver as DriverDesignation, Device.Nr as DeviceId, Device.DeviceName, Device.Version as ChipIdVersion, Device.Protocol, Device.LicenseLevelId, Device.LicenseFeature, SupportedDrivers.SupportedProfile ");
            queryToFetchDrivers.Append("FROM SupportedDrivers ");
            queryToFetchDrivers.Append("LEFT OUTER JOIN Driver ON SupportedDrivers.DriverId = Driver.Nr ");
            queryToFetchDrivers.Append("LEFT OUTER JOIN Device ON SupportedDrivers.DeviceId = Device.Nr ");
            // Filtering on Device.Protocol in the WHERE clause drops drivers that have no device,
            // so every row returned has a device.
            queryToFetchDrivers.Append("WHERE Device.Protocol = :Protocol ");
            if (profile != ApplicationProfile.activation)
            {
                queryToFetchDrivers.Append("AND SupportedDrivers.SupportedProfile <> 0 ");
            }
            else
            {
                queryToFetchDrivers.Append("AND SupportedDrivers.SupportedProfile = 0 ");
            }

            queryToFetchDrivers.Append("ORDER BY DriverId;");

            SQLiteCommand command = new SQLiteCommand(queryToFetchDrivers.ToString(), this._connection);

            command.Parameters.Add(":Protocol", DbType.String);
            // A null protocol binds as NULL. The comparison "= NULL" is never true, so the table
            // comes back empty with its columns in place.
            command.Parameters[":Protocol"].Value = protocol;

            SQLiteDataReader dataReader = command.ExecuteReader();
            DataTable dataTable = new DataTable();

            dataTable.Columns.Add(new DataColumn("DriverId", typeof(long)));
            dataTable.Columns.Add(new DataColumn("DeviceId", typeof(long)));
            dataTable.Columns.Add(new DataColumn("DeviceName", typeof(string)));
            dataTable.Columns.Add(new DataColumn("ChipIdVersion", typeof(string)));
            dataTable.Columns.Add(new DataColumn("Protocol", typeof(string)));
            dataTable.Columns.Add(new DataColumn("LicenseLevelId", typeof(long)));
            dataTable.Columns.Add(new DataColumn("DriverDesignation", typeof(string)));
            dataTable.Columns.Add(new DataColumn("LicenseFeature", typeof(long)));
            dataTable.Columns.Add(new DataColumn("SupportedProfile", typeof(long)));

            while (dataReader.Read())
            {
                DataRow dataRow = dataTable.NewRow();
                dataRow["DriverId"] = dataReader["DriverId"];
                dataRow["DeviceId"] = dataReader["DeviceId"];
                dataRow["DeviceName"] = dataReader["DeviceName"].Equals(DBNull.Value) ? "UNDEFINED" : dataReader["DeviceName"];
                dataRow["ChipIdVersion"] = dataReader["ChipIdVersion"].Equals(DBNull.Value) ? "<not applicable>" : dataReader["ChipIdVersion"];
                dataRow["Protocol"] = dataReader["Protocol"].Equals(DBNull.Value) ? "<not applicable>" : dataReader["Protocol"];
                dataRow["LicenseLevelId"] = dataReader["LicenseLevelId"];
                dataRow["DriverDesignation"] = dataReader["DriverDesignation"].Equals(DBNull.Value) ? "<not applicable>" : dataReader["DriverDesignation"];
                dataRow["LicenseFeature"] = dataReader["LicenseFeature"];
                dataRow["SupportedProfile"] = dataReader["SupportedProfile"];

                dataTable.Rows.Add(dataRow);
            }

            dataReader.Close();

            return dataTable;
        }

        /// <summary>
        /// Gets the supported drivers and its supported features by protocol.
        /// </summary>
        /// <param name="protocol">The protocol.</param>
        /// <param name="profile">The profile.</param>
        /// <returns>The drivers and its supported features.</returns>
        public DataTable GetSupportedDriversAndItsFeaturesByProtocol(string protocol, ApplicationProfile profile)
        {
            CheckDatabaseConnection(this._connection);

            StringBuilder stringBuilder = new StringBuilder();
            // This is the protocol-filtered form of GetSupportedDriversAndItsSupportedFeatures,
            // without the data container join or LastModified.
            stringBuilder.Append("SELECT SupportedDrivers.Nr as DriverId, Driver.Driver as DriverDesignation, Device.Nr as DeviceId, Device.DeviceName, Device.Version as ChipIdVersion, Device.Protocol, Device.LicenseLevelId, Device.LicenseFeature, SupportedDrivers.SupportedProfile, Feature.Feature ");
            stringBuilder.Append("FROM SupportedDrivers ");
            stringBuilder.Append("LEFT OUTER JOIN Driver ON SupportedDrivers.DriverId = Driver.Nr ");
            stringBuilder.Append("LEFT OUTER JOIN Device ON SupportedDrivers.DeviceId = Device.Nr ");
            stringBuilder.Append("LEFT OUTER JOIN Feature ON SupportedDrivers.FeatureId = Feature.Nr ");
            // As in GetSupportedDriversByProtocol, the protocol test in WHERE keeps only drivers
            // that have a device with that protocol.
            stringBuilder.Append("WHERE Device.Protocol = :Protocol ");
            if (profile != ApplicationProfile.activation)
            {
                stringBuilder.Append("AND SupportedDrivers.SupportedProfile <> 0 ");
            }
            else
            {
                stringBuilder.Append("AND SupportedDrivers.SupportedProfile = 0 ");
            }

            stringBuilder.Append("ORDER BY DriverId;");

            SQLiteCommand command = new SQLiteCommand(stringBuilder.ToString(), this._connection);

            command.Parameters.Add(":Protocol", DbType.String);
            command.Parameters[":Protocol"].Value = protocol;

            SQLiteDataReader dataReader = command.ExecuteReader();

            DataTable dataTable = new DataTable();
            dataTable.Columns.Add(new DataColumn("DriverId", typeof(long)));
            dataTable.Columns.Add(new DataColumn("DeviceId", typeof(long)));
            dataTable.Columns.Add(new DataColumn("DeviceName", typeof(string)));
            dataTable.Columns.Add(new DataColumn("ChipIdVersion", typeof(string)));
            dataTable.Columns.Add(new DataColumn("Protocol", typeof(string)));
            dataTable.Columns.Add(new DataColumn("LicenseLevelId", typeof(long)));
            dataTable.Columns.Add(new DataColumn("DriverDesignation", typeof(string)));
            dataTable.Columns.Add(new DataColumn("LicenseFeature", typeof(long)));
            dataTable.Columns.Add(new DataColumn("SupportedProfile", typeof(long)));
            dataTable.Columns.Add(new DataColumn("Feature", typeof(string)));

            while (dataReader.Read())
            {
                DataRow dataRow = dataTable.NewRow();
                dataRow["DriverId"] = dataReader["DriverId"];
                dataRow["DeviceId"] = dataReader["DeviceId"];
                dataRow["DeviceName"] = dataReader["DeviceName"].Equals(DBNull.Value) ? "UNDEFINED" : dataReader["DeviceName"];
                dataRow["ChipIdVersion"] = dataReader["ChipIdVersion"].Equals(DBNull.Value) ? "<not applicable>" : dataReader["ChipIdVersion"];
                dataRow["Protocol"] = dataReader["Protocol"].Equals(DBNull.Value) ? "<not applicable>" : dataReader["Protocol"];
                dataRow["LicenseLevelId"] = dataReader["LicenseLevelId"];
                dataRow["DriverDesignation"] = dataReader["DriverDesignation"].Equals(DBNull.Value) ? "<not applicable>" : dataReader["DriverDesignation"];
                dataRow["LicenseFeature"] = dataReader["LicenseFeature"];
                dataRow["SupportedProfile"] = dataReader["SupportedProfile"];
                // Feature is copied as it is, so a row with no linked feature holds DBNull.
                dataRow["Feature"] = dataReader["Feature"];

                dataTable.Rows.Add(dataRow);
            }

            dataReader.Close();

            return dataTable;
        }

        /// <summary>
        /// Gets the access levels for device.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <returns>The access level.</returns>
        public DataTable GetAccessLevelsForDevice(int deviceId)
        {
            CheckDatabaseConnection(this._connection);

            StringBuilder stringBuilder = new StringBuilder();
            // Level.Nr is returned as level, the Access.Feature number as type, the feature name
            // as Name, and the level password as password.
            stringBuilder.Append("SELECT Level.Nr AS level, Access.Feature AS type, Feature.Feature AS Name, Level.Password AS password ");
            stringBuilder.Append("FROM Access ");
            stringBuilder.Append("INNER JOIN Feature ON Access.Feature = Feature.Nr ");
            stringBuilder.Append("INNER JOIN CapabilityAccess ON Access.Nr = CapabilityAccess.AccessId ");
            stringBuilder.Append("INNER JOIN Capability ON CapabilityAccess.CapabilityId = Capability.Nr ");
            stringBuilder.Append("INNER JOIN Level ON CapabilityAccess.LevelId = Level.Nr ");
            // Only access entries of AccessLevel 1 qualify. The capability must belong to the
            // device, have test level 0 and still be in use, and the access entry must not be
            // marked deleted.
            stringBuilder.Append("WHERE Capability.Device = :deviceId ");
            stringBuilder.Append("AND Capability.TestLevel = 0 ");
            stringBuilder.Append("AND CapabilityAccess.NotUsedAnymore = 0 ");
            stringBuilder.Append("AND Access.[Delete] = 0 ");
            stringBuilder.Append("AND Access.AccessLevel = 1;");

            SQLiteCommand command = new SQLiteCommand(stringBuilder.ToString(), this._connection);
            command.Parameters.Add(":deviceId", DbType.Int16);
            command.Parameters[":deviceId"].Value = deviceId;

            SQLiteDataReader accessLevel = command.ExecuteReader();

            // The table is named Security_access. Callers that serialize it or look it up by name
            // depend on that string.
            DataTable dataTable = new DataTable("Security_access");
            dataTable.Columns.Add("level", typeof(int));
            dataTable.Columns.Add("type", typeof(int));
            dataTable.Columns.Add("Name", typeof(string));
            dataTable.Columns.Add("password", typeof(string));

            while (accessLevel.Read())
            {
                DataRow dataRow = dataTable.NewRow();
                dataRow["level"] = accessLevel["level"];
                dataRow["type"] = accessLevel["type"];
                dataRow["Name"] = accessLevel["Name"];
                // The password is copied as it is stored. It is not decoded or checked here.
                dataRow["password"] = accessLevel["password"];
                dataTable.Rows.Add(dataRow);
            }

            accessLevel.Close();
            return dataTable;
        }

        /// <summary>
        /// Gets the feature parameters.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <returns>The feature parameters.</returns>
        public Dictionary<string, Dictionary<string, string>> GetFeatureParameters(int deviceId)
        {
            CheckDatabaseConnection(this._connection);

            StringBuilder stringBuilder = new StringBuilder();
            // Parameters are taken per feature through CapabilityAccessParameter, with the same
            // device, test-level, in-use and not-deleted filters as the access levels, but for
            // AccessLevel 2.
            stringBuilder.Append("SELECT Feature.Feature AS Feature, Parameters.Parameter AS Parameter, Parameters.Value AS Value ");
            stringBuilder.Append("FROM CapabilityAccessParameter ");
            stringBuilder.Append("INNER JOIN Parameters ON CapabilityAccessParameter.ParameterId = Parameters.Nr ");
            stringBuilder.Append("INNER JOIN Level ON CapabilityAccessParameter.LevelId = Level.Nr ");
            stringBuilder.Append("INNER JOIN CapabilityAccess ON CapabilityAccessParameter.CapabilityId = CapabilityAccess.Nr ");
            stringBuilder.Append("INNER JOIN Capability ON CapabilityAccess.CapabilityId = Capability.Nr ");
            stringBuilder.Append("INNER JOIN Access ON CapabilityAccess.AccessId = Access.Nr ");
            stringBuilder.Append("INNER JOIN Feature ON Access.Feature = Feature.Nr ");
            stringBuilder.Append("WHERE Capability.Device = :deviceId ");
            stringBuilder.Append("AND Capability.TestLevel = 0 ");
            stringBuilder.Append("AND CapabilityAccess.NotUsedAnymore = 0 ");
            stringBuilder.Append("AND Access.[Delete] = 0 ");
            stringBuilder.Append("AND Access.AccessLevel = 2;");

            SQLiteCommand command = new SQLiteCommand(stringBuilder.ToString(), this._connection);
            command.Parameters.Add(":deviceId", DbType.Int16);
            command.Parameters[":deviceId"].Value = deviceId;

            SQLiteDataReader featureParams = command.ExecuteReader();

            // The outer key is the feature name and the inner key the parameter name. For example,
            // rows (A,p1,1), (A,p2,2) and (B,p1,3) give {A:{p1:1, p2:2}, B:{p1:3}}.
            Dictionary<string, Dictionary<string, string>> featureParameters = new Dictionary<string, Dictionary<string, string>>();

            while (featureParams.Read())
            {
                // ToString turns a NULL column into an empty string, so NULL names and values come
                // through as "".
                string feature = featureParams["Feature"].ToString();
                string parameter = featureParams["Parameter"].ToString();
                string value = featureParams["Value"].ToString();
                // The inner dictionary for a feature is created on its first row, so later rows
                // for the same feature add to it.
                if (!featureParameters.ContainsKey(feature))
                {
                    featureParameters.Add(feature, new Dictionary<string, string>());
                }

                // Dictionary.Add throws ArgumentException when a feature gets the same parameter
                // name twice, so duplicate rows in the database make the whole call fail.
                featureParameters[feature].Add(parameter, value);
            }

            featureParams.Close();
            return featureParameters;
        }

        /// <summary>
        /// Gets the device parameters.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <returns>The device parameters.</returns>
        public Dictionary<string, string> GetDeviceParameters(int deviceId)
        {
            CheckDatabaseConnection(this._connection);

            StringBuilder stringBuilder = new StringBuilder();
            // Device parameters come through DeviceCapabilityAccessParameter, keyed on
            // DeviceCapability.DeviceId, and are not grouped by feature.
            stringBuilder.Append("SELECT Parameters.Parameter AS Parameter, Parameters.Value AS Value ");
            stringBuilder.Append("FROM DeviceCapabilityAccessParameter ");
            stringBuilder.Append("INNER JOIN Parameters ON DeviceCapabilityAccessParameter.ParameterId = Parameters.Nr ");
            // The Level join adds no filter, but as an inner join it drops parameter rows whose
            // LevelId has no Level row.
            stringBuilder.Append("INNER JOIN Level ON DeviceCapabilityAccessParameter.LevelId = Level.Nr ");
            stringBuilder.Append("INNER JOIN DeviceCapabilityAccess ON DeviceCapabilityAccessParameter.CapabilityId = DeviceCapabilityAccess.Nr ");
            stringBuilder.Append("INNER JOIN DeviceCapability ON DeviceCapabilityAccess.DeviceCapabilityId = DeviceCapability.Nr ");
            stringBuilder.Append("INNER JOIN CapabilityAccess ON DeviceCapabilityAccess.CapabilityAccessId = CapabilityAccess.Nr ");
            stringBuilder.Append("INNER JOIN Access ON CapabilityAccess.AccessId = Access.Nr ");
            stringBuilder.Append("INNER JOIN Feature ON Access.Feature = Feature.Nr ");
            stringBuilder.Append("WHERE DeviceCapability.DeviceId = :deviceId ");
            stringBuilder.Append("AND CapabilityAccess.NotUsedAnymore = 0 ");
            stringBuilder.Append("AND Access.[Delete] = 0 ");
            stringBuilder.Append("AND Access.AccessLevel = 2;");

            SQLiteCommand command = new SQLiteCommand(stringBuilder.ToString(), this._connection);
            command.Parameters.Add(":deviceId", DbType.Int16);
            command.Parameters[":deviceId"].Value = deviceId;

            SQLiteDataReader deviceParams = command.ExecuteReader();
            Dictionary<string, string> deviceParameters = new Dictionary<string, string>();

            while (deviceParams.Read())
            {
                string parameter = deviceParams["Parameter"].ToString();
                string value = deviceParams["Value"].ToString();
                // The dictionary is flat. A parameter name that appears for two features of the
                // same device throws ArgumentException from Add.
                deviceParameters.Add(parameter, value);
            }

            deviceParams.Close();
            return deviceParameters;
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            // Before ValidateDatabaseConnection there is no connection, and only the singleton is
            // cleared.
            if (this._connection != null && this._connection.State != ConnectionState.Closed)
            {
                // The connection is closed only when it is not already closed.
                this._connection.Close();
            }

            // The null-conditional call also covers the case where ValidateDatabaseConnection
            // never ran.
            this._connection?.Dispose();
            // Clearing the static field makes the next Instance access create a new handler, and
            // ValidateDatabaseConnection must be called again on it before any lookup.
            _instance = null;
        }

        /// <summary>
        /// Determines whether device is present for the specified device identifier.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <returns>
        /// Return bool value.
        /// </returns>
        public bool IsDevicePresent(int deviceId)
        {
            CheckDatabaseConnection(this._connection);

            bool isDevicePresent;

            // Only devices with a NULL LicenseLevelId can match the given Nr.
            string strCommand = @"SELECT * FROM Device WHERE Nr=:nr AND LicenseLevelId IS NULL;";

            SQLiteCommand mySQLiteCommand = new SQLiteCommand(strCommand, this._connection);
            mySQLiteCommand.Parameters.Add(":nr", DbType.Int64);
            mySQLiteCommand.Parameters[":nr"].Value = deviceId;

            SQLiteDataReader myDataReader = mySQLiteCommand.ExecuteReader();

            if (myDataReader.Read())
            {
                // The result comes from LicenseFeature. For example, 1 gives true, 0 gives false,
                // and NULL gives false. A device without a license level still counts as absent
                // unless that flag is set.
                isDevicePresent = myDataReader["LicenseFeature"].Equals(DBNull.Value) ? false : Convert.ToBoolean(myDataReader["LicenseFeature"], CultureInfo.InvariantCulture);
            }
            else
            {
                isDevicePresent = false;
            }

            myDataReader.Close();

            return isDevicePresent;
        }

        /// <summary>
        /// Gets the device identifier name.
        /// </summary>
        /// <param name="deviceName">Name of the device.</param>
        /// <returns>
        /// The device id name.
        /// </returns>
        public int GetDeviceIdByName(string deviceName)
        {
            // -1 is returned when no device has that name or its Nr is NULL.
            int deviceId = -1;

            string strCommand = @"SELECT * FROM Device WHERE DeviceName=:deviceName;";

            // Unlike most lookups, this one does not call CheckDatabaseConnection before using the
            // connection.
            SQLiteCommand sqliteCommand = new SQLiteCommand(strCommand, this._connection);
            // The name is bound as AnsiString. If several devices share the name, only the first
            // row read is used.
            sqliteCommand.Parameters.Add(":deviceName", DbType.AnsiString);
            sqliteCommand.Parameters[":deviceName"].Value = deviceName;

            SQLiteDataReader sqliteDataReader = sqliteCommand.ExecuteReader();

            if (sqliteDataReader.Read())
            {
                if (sqliteDataReader["Nr"].Equals(DBNull.Value) == false)
                {
                    // Nr is converted to int, which throws OverflowException if the stored value
                    // is outside the int range.
                    deviceId = Convert.ToInt32(sqliteDataReader["Nr"]);
                }
            }

            sqliteDataReader.Close();

            return deviceId;
        }

        /// <summary>
        /// Gets the device information.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <returns>The Database Device Info.</returns>
        public DatabaseDeviceInfo GetDeviceInformationByDeviceId(int deviceId)
        {
            // When no row matches, this object is returned with its properties left at their
            // defaults, so callers must check the fields rather than expect null.
            DatabaseDeviceInfo databaseDeviceInfo = new DatabaseDeviceInfo();

            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("SELECT Device.Nr, Device.DeviceName, Device.Version as ChipIdVersion, Device.Protocol ");
            // The comma join requires a matching data container, and only devices with a NULL
            // LicenseLevelId are found.
            stringBuilder.Append("FROM Device, DataContainer ");
            stringBuilder.Append("WHERE Device.Nr=:deviceId AND Device.DataContainerId=DataContainer.Nr ");
            stringBuilder.Append("AND Device.LicenseLevelId IS NULL;");

            SQLiteCommand command = new SQLiteCommand(stringBuilder.ToString(), this._connection);

            command.Parameters.Add(":deviceId", DbType.Int16);
            command.Parameters[":deviceId"].Value = deviceId;

            SQLiteDataReader dataReader = command.ExecuteReader();

            if (dataReader.Read() && !dataReader["Nr"].Equals(DBNull.Value))
            {
                // ToString maps NULL columns to empty strings.
                databaseDeviceInfo.Name = dataReader["DeviceName"].ToString();
                databaseDeviceInfo.Version = dataReader["ChipIdVersion"].ToString();
                databaseDeviceInfo.Protocol = dataReader["Protocol"].ToString();
            }

            dataReader.Close();
            return databaseDeviceInfo;
        }

        /// <summary>
        /// Runs a feature query and reads its rows into a table.
        /// </summary>
        /// <param name="commandText">The command text.</param>
        /// <param name="connection">The connection.</param>
        /// <returns>The DataTable.</returns>
        private static DataTable ReadFeatureTable(string commandText, SQLiteConnection connection)
        {
            // The connection is checked here, once for both GetFeaturesForDevice methods.
            CheckDatabaseConnection(connection);

            SQLiteCommand command = new SQLiteCommand(commandText, connection);
            SQLiteDataReader dataReader = command.ExecuteReader();

            DataTable dataTable = new DataTable();

            dataTable.Columns.Add(new DataColumn("Feature", typeof(string)));
            // Version and Value are typed int. The DataTable converts stored values on assignment
            // and throws if a value cannot become an int.
            dataTable.Columns.Add(new DataColumn("Version", typeof(int)));
            dataTable.Columns.Add(new DataColumn("AccessLevel", typeof(int)));
            dataTable.Columns.Add(new DataColumn("Value", typeof(int)));
            dataTable.Columns.Add(new DataColumn("Desig", typeof(string)));

            while (dataReader.Read())
            {
                DataRow dataRow = dataTable.NewRow();
                dataRow["Feature"] = dataReader["Feature"];
                dataRow["Version"] = dataReader["Version"];
                dataRow["AccessLevel"] = dataReader["AccessLevel"];
                // Value and Desig may be DBNull, from the left join in the engineering query or
                // the Enumeration join in the expert query, and are kept as DBNull.
                dataRow["Value"] = dataReader["Value"];
                dataRow["Desig"] = dataReader["Desig"];
                dataTable.Rows.Add(dataRow);
            }

            dataReader.Close();
            return dataTable;
        }

        /// <summary>
        /// Checks the support of the device.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="feature">The feature.</param>
        /// <returns>True if feature exist, else false.</returns>
        private bool CheckDeviceFeatureSupport(int deviceId, string feature)
        {
            StringBuilder stringBuilder = new StringBuilder();
            // All columns are selected so the LicenseLevel column read below is available by name.
            stringBuilder.Append("SELECT * FROM DeviceCapability INNER JOIN DeviceCapabilityAccess ON ");
            stringBuilder.Append("(DeviceCapability.nr=DeviceCapabilityAccess.DeviceCapabilityId) ");
            // The feature name is matched through the Feature table. Only capabilities with type 0
            // and test level 0 count.
            stringBuilder.Append("WHERE DeviceCapability.deviceId=:deviceId AND DeviceCapabilityAccess.SoftFeatureId IN (SELECT Nr FROM Feature WHERE Feature = :featureName) AND DeviceCapability.CapabilityType=0 AND DeviceCapability.TestLevel=0;");

            // This method also skips CheckDatabaseConnection, so the caller relies on the
            // connection having been opened.
            SQLiteCommand command = new SQLiteCommand(stringBuilder.ToString(), this._connection);

            command.Parameters.Add(":deviceId", DbType.Int16);
            command.Parameters[":deviceId"].Value = deviceId;
            command.Parameters.Add(":featureName", DbType.String);
            command.Parameters[":featureName"].Value = feature;
            // Both parameters are bound by name. An unknown feature name makes the subquery empty,
            // so no row matches and the result is false.
            SQLiteDataReader dataReader = command.ExecuteReader();

            bool exist;
            if (dataReader.Read())
            {
                // Only the first matching row decides the result, and support means its
                // LicenseLevel is 0. A NULL LicenseLevel also counts as supported.
                exist = dataReader["LicenseLevel"] == DBNull.Value || Convert.ToInt32(dataReader["LicenseLevel"]) == 0;
            }
            else
            {
                exist = false;
            }

            dataReader.Close();

            return exist;
        }

        /// <summary>
        /// Checks the support of the device and fetches the level and password.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="feature">The feature.</param>
        /// <param name="levelId">The level identifier.</param>
        /// <param name="password">The password.</param>
        /// <returns>True, if feature are supported, else false.</returns>
        private bool CheckDeviceFeatureSupport(int deviceId, string feature, out int levelId, out string password)
        {
            // These defaults are what callers see whenever the method returns false.
            levelId = 1;
            password = string.Empty;

            // The level query runs only when the feature is supported, so an unsupported feature
            // costs one query instead of two.
            if (this.CheckDeviceFeatureSupport(deviceId, feature))
            {
                bool dataExist = false;
                StringBuilder stringBuilder = new StringBuilder();
                // Six tables are joined in the WHERE clause to reach the device's level and
                // password for the named feature.
                stringBuilder.Append("SELECT Level.Nr, Level.Password FROM DeviceCapabilityAccessParameter, DeviceCapability, DeviceCapabilityAccess, CapabilityAccess, Access, Level ");
                stringBuilder.Append("WHERE Access.feature IN (SELECT Nr FROM Feature WHERE Feature = :feature) ");
                stringBuilder.Append("AND DeviceCapability.TestLevel = 0 ");
                stringBuilder.Append("AND DeviceCapability.DeviceId = :deviceId ");
                stringBuilder.Append("AND CapabilityAccess.NotUsedAnymore = 0 ");
                stringBuilder.Append("AND Access.[Delete] = 0 ");
                // AccessLevel 3 is the level used here, where the access-level and parameter
                // lookups use 1 and 2.
                stringBuilder.Append("AND Access.AccessLevel = 3 ");
                stringBuilder.Append("AND DeviceCapabilityAccess.DeviceCapabilityId = DeviceCapability.Nr ");
                stringBuilder.Append("AND DeviceCapabilityAccessParameter.CapabilityId = DeviceCapabilityAccess.Nr ");
                stringBuilder.Append("AND DeviceCapabilityAccess.CapabilityAccessId = CapabilityAccess.Nr ");
                stringBuilder.Append("AND CapabilityAccess.AccessId = Access.Nr ");
                stringBuilder.Append("AND Level.Nr = DeviceCapabilityAccessParameter.LevelId;");

                SQLiteCommand command = new SQLiteCommand(stringBuilder.ToString(), this._connection);
                command.Parameters.Add(":deviceId", DbType.Int16);
                command.Parameters[":deviceId"].Value = deviceId;
                command.Parameters.Add(":feature", DbType.String);
                command.Parameters[":feature"].Value = feature;
                SQLiteDataReader dataReader = command.ExecuteReader();

                // Only the first row is used. It counts only when both Nr and Password are
                // non-NULL; otherwise the defaults stay.
                if (dataReader.Read() && dataReader["Nr"] != DBNull.Value && dataReader["Password"] != DBNull.Value)
                {
                    levelId = Convert.ToInt32(dataReader["Nr"]);
                    password = dataReader["Password"].ToString();
                    dataExist = true;
                }

                dataReader.Close();

                // A supported feature with no usable level row returns false, the same as an
                // unsupported one, but only this path has run the second query.
                return dataExist;
            }
            else
            {
                // The out values keep the defaults of level 1 and an empty password.
                return false;
            }
        }
    }
}
