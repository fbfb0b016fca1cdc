-- Device database (DbTables/database/database.db3), opened read-only by SqliteDatabaseHandler.
CREATE TABLE Device (Nr INTEGER PRIMARY KEY, DeviceName TEXT, Version TEXT, Protocol TEXT, DataContainerId INTEGER, LicenseLevelId INTEGER, LicenseFeature INTEGER, DiagnosticsConfigReaderPFK BLOB);
CREATE TABLE DataContainer (Nr INTEGER PRIMARY KEY, ChipIdentificationVersion TEXT, DataContainerPFK BLOB, LastModified DATETIME);
CREATE TABLE SoftFeature (Nr INTEGER PRIMARY KEY, Version INTEGER);
CREATE TABLE Feature (Nr INTEGER PRIMARY KEY, Feature TEXT, FeatureType INTEGER, AccessLevel INTEGER, IsActive INTEGER, SoftFeatureId INTEGER, ProcessBlockId INTEGER, "Delete" INTEGER);
CREATE TABLE ProcessBlockFile (Nr INTEGER PRIMARY KEY, ProcessBlock TEXT);
CREATE TABLE Level (Nr INTEGER PRIMARY KEY, Password TEXT);
CREATE TABLE Access (Nr INTEGER PRIMARY KEY, Feature INTEGER, AccessLevel INTEGER, "Delete" INTEGER);
CREATE TABLE Capability (Nr INTEGER PRIMARY KEY, Device INTEGER, TestLevel INTEGER, AccessLevel INTEGER);
CREATE TABLE CapabilityAccess (Nr INTEGER PRIMARY KEY, CapabilityId INTEGER, AccessId INTEGER, LevelId INTEGER, NotUsedAnymore INTEGER);
CREATE TABLE CapabilityAccessParameter (CapabilityId INTEGER, ParameterId INTEGER, LevelId INTEGER);
CREATE TABLE Parameters (Nr INTEGER PRIMARY KEY, Parameter TEXT, Value TEXT);
CREATE TABLE DeviceCapability (Nr INTEGER PRIMARY KEY, DeviceId INTEGER, Protocol TEXT, CapabilityType INTEGER, TestLevel INTEGER, AccessLevel INTEGER, LicenseLevel INTEGER);
CREATE TABLE DeviceCapabilityAccess (Nr INTEGER PRIMARY KEY, DeviceCapabilityId INTEGER, SoftFeatureId INTEGER, CapabilityAccessId INTEGER);
CREATE TABLE DeviceCapabilityAccessParameter (CapabilityId INTEGER, ParameterId INTEGER, LevelId INTEGER);
CREATE TABLE DeviceCapabilityParameter (DeviceCapabilityId INTEGER, EnumId INTEGER);
CREATE TABLE Enumeration (Nr INTEGER PRIMARY KEY, Value INTEGER, Desig TEXT);
CREATE TABLE SupportedDrivers (Nr INTEGER PRIMARY KEY, DriverId INTEGER, DeviceId INTEGER, FeatureId INTEGER, SupportedProfile INTEGER);
CREATE TABLE Driver (Nr INTEGER PRIMARY KEY, Driver TEXT);
