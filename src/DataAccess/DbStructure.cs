/*
 * Holds the SQLite scripts that build, migrate and seed the local database. One script drops and
 * recreates the whole schema. A set of single-change scripts adds a table or a column to an older
 * database. Three seed scripts write the version row and the device settings rows. Each script
 * wraps its statements in one transaction. The column scripts fail if the column already exists,
 * so DbCreatorHelper.CheckColumns runs one only after finding its column missing. The seed strings
 * are built once, during type initialization, so their version and time values stay fixed for the
 * process.
 */
using LuggageBox.BasicStructure.Entities.Enums;

namespace LuggageBox.BasicStructure.DataAccess
{
    public static class DbStructure
    {
        /// <summary>
        /// Drops and recreates every table except Reasons, so all stored rows are lost; Reasons is
        /// only created when absent and keeps its rows. SQLite accepts a FOREIGN KEY that names a
        /// table created later in the same script, so BoxInfoDetails and Locks can come before
        /// Boxes and Controllers. Boxes.Status, Stacks.Number and the other NOT NULL columns
        /// without a default must be given on every insert.
        /// </summary>
        public const string SchemaQuery = @"
				BEGIN TRANSACTION;		
					DROP TABLE IF EXISTS ""BoxInfoDetails"";
					CREATE TABLE IF NOT EXISTS ""BoxInfoDetails"" (
						""Id""	TEXT NOT NULL UNIQUE,
						""BoxId""	TEXT NOT NULL,					
						""UserId""	TEXT NULL,					
						""Action""	TEXT NOT NULL,
						""Description""	TEXT,
						""IsSync""	INTEGER NOT NULL DEFAULT 0,
						""DateTime""	TEXT NOT NULL,
						PRIMARY KEY(""Id""),
						FOREIGN KEY(""BoxId"") REFERENCES ""Boxes""(""Id"")
					);				
					DROP TABLE IF EXISTS ""Stacks"";
					CREATE TABLE IF NOT EXISTS ""Stacks"" (
						""Id""	TEXT NOT NULL UNIQUE,
						""Number""	INTEGER NOT NULL,
						""Description""	TEXT,
						""OrderBy""	INTEGER NOT NULL DEFAULT 1,
						""Type""	INTEGER NOT NULL DEFAULT 1,
						""Options""	TEXT DEFAULT '{}',
						PRIMARY KEY(""Id"")
					);	
					DROP TABLE IF EXISTS ""Locks"";
					CREATE TABLE IF NOT EXISTS ""Locks"" (
						""Id""	TEXT NOT NULL UNIQUE,
						""ControllerId""	TEXT NOT NULL,
						""HardwareId""	INTEGER NOT NULL,
						""BoxId""	TEXT,
						""Disable""	INTEGER NOT NULL DEFAULT 0,
						PRIMARY KEY(""Id""),
						FOREIGN KEY(""BoxId"") REFERENCES ""Boxes""(""Id""),
						FOREIGN KEY(""ControllerId"") REFERENCES ""Controllers""(""Id"")
					);
					DROP TABLE IF EXISTS ""Controllers"";
					CREATE TABLE IF NOT EXISTS ""Controllers"" (
						""Id""	TEXT NOT NULL UNIQUE,
						""SlaveId""	INTEGER NOT NULL,
						""PortName""	TEXT NOT NULL,
						""BoundRate""	INTEGER NOT NULL,
						""FirmwareVersion"" INTEGER NOT NULL,
						""HardwareVersion"" INTEGER NOT NULL DEFAULT 0,
						""SerialNumber"" TEXT NOT NULL DEFAULT 0,
						""IsWorking"" INTEGER NOT NULL DEFAULT 1,
						""CommunicationProtocol"" INTEGER NOT NULL DEFAULT 1,
						PRIMARY KEY(""Id"")
					);
					DROP TABLE IF EXISTS ""Boxes"";
					CREATE TABLE IF NOT EXISTS ""Boxes"" (
						""Id""	TEXT NOT NULL UNIQUE,
						""Number""	INTEGER NOT NULL,
						""StackId""	TEXT NOT NULL,
						""Type""	INTEGER NOT NULL DEFAULT 0,
						""Size""	INTEGER NOT NULL DEFAULT 1,
						""Width""	INTEGER NOT NULL DEFAULT 4,
						""DesireTemperature"" REAL DEFAULT NULL,
						""Deviation"" REAL DEFAULT NULL,
						""OpenTime"" REAL DEFAULT NULL,
						""Disable""	REAL DEFAULT 0,
						""OrderBy""	INTEGER NOT NULL DEFAULT 0,
						""IsMaster"" INTEGER NOT NULL DEFAULT 0,
						""Status""	TEXT NOT NULL,
						FOREIGN KEY(""StackId"") REFERENCES ""Stacks""(""Id""),
						PRIMARY KEY(""Id"")
					);	
					DROP TABLE IF EXISTS ""BoxClientStatistic"";
					CREATE TABLE IF NOT EXISTS ""BoxClientStatistic"" (
						""Id""	TEXT NOT NULL UNIQUE,
						""BoxId"" TEXT NOT NULL,
						""Date"" TEXT NOT NULL,
						""QuantityOfUse"" INTEGER NOT NULL,
						""TotalTime""	INTEGER NOT NULL,
						PRIMARY KEY(""Id""),
						FOREIGN KEY(""BoxId"") REFERENCES ""Boxes""(""Id"")
					);
					DROP TABLE IF EXISTS ""IntrusionInfo"";
	                CREATE TABLE IF NOT EXISTS ""IntrusionInfo"" (
                		""Id""	TEXT NOT NULL UNIQUE,
                		""BoxId"" TEXT NOT NULL,
                		""LockId"" TEXT NOT NULL,
                		""DateTime"" TEXT NOT NULL,
                		""Canceled"" INTEGER NOT NULL DEFAULT 0,
                		""NotifiedServer"" INTEGER NOT NULL DEFAULT 0,
                		PRIMARY KEY(""Id""),
                		FOREIGN KEY(""BoxId"") REFERENCES ""Boxes""(""Id"")
                		FOREIGN KEY(""LockId"") REFERENCES ""Locks""(""Id"")
	                );
					DROP TABLE IF EXISTS ""AdvancedSettings"";
	                CREATE TABLE IF NOT EXISTS ""AdvancedSettings"" (
						""Id""	TEXT NOT NULL UNIQUE,
						""Name"" TEXT,
                		""Type"" TEXT,
                		""Enabled"" INTEGER NOT NULL DEFAULT 0,
                		""Options"" TEXT,
                		PRIMARY KEY(""Id"")
	                ); 
					DROP TABLE IF EXISTS ""StacksLight"";
	                CREATE TABLE IF NOT EXISTS ""StacksLight"" (
						""Id""	TEXT NOT NULL UNIQUE,
						""StackId""	TEXT NOT NULL,
						""StartRange"" INTEGER NOT NULL DEFAULT 0,
                		""EndRange"" INTEGER NOT NULL DEFAULT 0,
                		""Enabled"" INTEGER NOT NULL DEFAULT 1,
                		PRIMARY KEY(""Id""),
						FOREIGN KEY(""StackId"") REFERENCES ""Stacks""(""Id"")
	                ); 
					CREATE TABLE IF NOT EXISTS ""Reasons"" (
						""Id""	TEXT NOT NULL UNIQUE,
						""Title""  TEXT,
						""Type""  INTEGER NOT NULL DEFAULT 0,
                		PRIMARY KEY(""Id"")
	                );
					DROP TABLE IF EXISTS ""Versions"";
					CREATE TABLE IF NOT EXISTS ""Versions"" (
						""Id""	TEXT NOT NULL UNIQUE,			
						""Version""	TEXT NOT NULL,
						""Description""	TEXT,
						""CreatedAt"" TEXT,
						""UpdatedAt"" TEXT,
						PRIMARY KEY(""Id"")
					);	

				COMMIT;
			";

        /// <summary>
        /// Creates Versions only when it is absent, so an existing version row survives and
        /// InsertVersionInTable can then upsert it.
        /// </summary>
        public const string AddVersionTable = @"BEGIN TRANSACTION;			
				CREATE TABLE IF NOT EXISTS ""Versions"" (
					""Id""	TEXT NOT NULL UNIQUE,			
					""Version""	TEXT NOT NULL,
					""Description""	TEXT,
					""CreatedAt"" TEXT,
					""UpdatedAt"" TEXT,
					PRIMARY KEY(""Id"")
				);			
			COMMIT;
			";
        /// <summary>
        /// These three Boxes columns are nullable REAL with a NULL default, so boxes that already
        /// exist get NULL for each new column.
        /// </summary>
        public const string AddDesiredTemperatureColl = @"
				BEGIN TRANSACTION;	
					ALTER TABLE ""Boxes"" ADD COLUMN ""DesireTemperature"" REAL DEFAULT NULL;		
				COMMIT;
			";
        public const string AddDeviationTemperatureColl = @"BEGIN TRANSACTION;	
				ALTER TABLE ""Boxes"" ADD COLUMN ""Deviation"" REAL DEFAULT NULL;		
			COMMIT;
			";
        public const string AddOpenTimeTemperatureColl = @"BEGIN TRANSACTION;	
				ALTER TABLE ""Boxes"" ADD COLUMN ""OpenTime"" REAL DEFAULT NULL;		
			COMMIT;
			";
        /// <summary>
        /// SQLite can add a NOT NULL column only when it has a non-NULL default, so existing rows
        /// get IsSync 0.
        /// </summary>
        public const string AddIsSyncCollInBoxInfoDetails = @"BEGIN TRANSACTION;	
				ALTER TABLE ""BoxInfoDetails"" ADD COLUMN ""IsSync"" INTEGER NOT NULL DEFAULT 0;		
			COMMIT;
			";
        /// <summary>
        /// Each Controllers column script carries a default that fills controllers already stored:
        /// HardwareVersion 0, SoftwareVersion 0, SerialNumber 0, IsWorking 1 and
        /// CommunicationProtocol 1.
        /// </summary>
        public const string AddHardwareVersionColInControllers = @"
			BEGIN TRANSACTION;	
				ALTER TABLE ""Controllers"" ADD COLUMN ""HardwareVersion"" INTEGER NOT NULL DEFAULT 0;		
			COMMIT;
			";
        public const string AddSoftwareVersionColInControllers = @"
			BEGIN TRANSACTION;	
				ALTER TABLE ""Controllers"" ADD COLUMN ""SoftwareVersion"" INTEGER NOT NULL DEFAULT 0;		
			COMMIT;
			";
        /// <summary>
        /// The integer default 0 is stored as the text '0' because of the column's TEXT affinity.
        /// </summary>
        public const string AddSerialNumberColInControllers = @"
			BEGIN TRANSACTION;	
				ALTER TABLE ""Controllers"" ADD COLUMN ""SerialNumber"" TEXT NOT NULL DEFAULT 0;		
			COMMIT;
			";
        public const string AddIsWorkingColInControllers = @"
			BEGIN TRANSACTION;	
				ALTER TABLE ""Controllers"" ADD COLUMN ""IsWorking"" INTEGER NOT NULL DEFAULT 1;		
			COMMIT;
			";
        public const string AddCommunicationProtocolColInControllers = @"
			BEGIN TRANSACTION;	
				ALTER TABLE ""Controllers"" ADD COLUMN ""CommunicationProtocol"" INTEGER NOT NULL DEFAULT 1;		
			COMMIT;
			";

        /// <summary>
        /// Drops IntrusionInfo, losing its rows, and recreates it without a NotifiedServer column.
        /// Canceled has no default, so every insert into this form of the table must supply it.
        /// </summary>
        public const string AddAttentionTable = @"
				BEGIN TRANSACTION;	
					DROP TABLE IF EXISTS ""IntrusionInfo"";
	                CREATE TABLE IF NOT EXISTS ""IntrusionInfo"" (
	                     ""Id""	TEXT NOT NULL UNIQUE,
	                     ""BoxId"" TEXT NOT NULL,
	                     ""LockId"" TEXT NOT NULL,
	                     ""DateTime"" TEXT NOT NULL,
	                     ""Canceled"" INTEGER NOT NULL,
	                     PRIMARY KEY(""Id""),
	                     FOREIGN KEY(""BoxId"") REFERENCES ""Boxes""(""Id"")
	                     FOREIGN KEY(""LockId"") REFERENCES ""Locks""(""Id"")
	                );		
				COMMIT;
			";

        /// <summary>
        /// Drops the settings table, so it is empty afterwards. The fixed Ids of
        /// InsertAdvancedSettingsInTable can then be inserted without a key conflict.
        /// </summary>
        public const string AddAdvancedSettingsTable = @"BEGIN TRANSACTION;	
				DROP TABLE IF EXISTS ""AdvancedSettings"";
                CREATE TABLE IF NOT EXISTS ""AdvancedSettings"" (
					""Id""	TEXT NOT NULL UNIQUE,
					""Name"" TEXT,
                	""Type"" TEXT,
                	""Enabled"" INTEGER NOT NULL DEFAULT 0,
                	""Options"" TEXT,
                	PRIMARY KEY(""Id"")
                ); 
			COMMIT;
			";

        /// <summary>
        /// Drops StacksLight, so all stack light ranges are lost and must be written again.
        /// </summary>
        public const string AddStacksLightTable = @"BEGIN TRANSACTION;	
				DROP TABLE IF EXISTS ""StacksLight"";
                CREATE TABLE IF NOT EXISTS ""StacksLight"" (
					""Id""	TEXT NOT NULL UNIQUE,
					""StackId""	TEXT NOT NULL,
					""StartRange"" INTEGER NOT NULL DEFAULT 0,
                	""EndRange"" INTEGER NOT NULL DEFAULT 0,
                	""Enabled"" INTEGER NOT NULL DEFAULT 1,
                	PRIMARY KEY(""Id""),
					FOREIGN KEY(""StackId"") REFERENCES ""Stacks""(""Id"")
                );  
			COMMIT;
			";

        /// <summary>
        /// Existing stacks get the text '{}' as their Options value.
        /// </summary>
        public const string AddOptionsColl = @"BEGIN TRANSACTION;	
				ALTER TABLE ""Stacks"" ADD COLUMN ""Options"" Text DEFAULT '{}';		
			COMMIT;
			";

        /// <summary>
        /// Boxes that already exist get Width 1, while a table built by SchemaQuery defaults new
        /// rows to 4.
        /// </summary>
        public const string AddBoxWidthColl = @"BEGIN TRANSACTION;	
				ALTER TABLE ""Boxes"" ADD COLUMN ""Width"" INTEGER NOT NULL DEFAULT 1;		
			COMMIT;
			";

        /// <summary>
        /// Existing stacks get Type 1, the same default SchemaQuery uses.
        /// </summary>
        public const string AddStackTypeColl = @"BEGIN TRANSACTION;	
				ALTER TABLE ""Stacks"" ADD COLUMN ""Type"" INTEGER NOT NULL DEFAULT 1;
			COMMIT;
			";

        /// <summary>
        /// Creates Reasons only when it is absent, so running this on every start keeps stored
        /// reasons.
        /// </summary>
        public const string AddReasonsTable = @"
				BEGIN TRANSACTION;	
					CREATE TABLE IF NOT EXISTS ""Reasons"" (
					""Id""	TEXT NOT NULL UNIQUE,
					""Title""  TEXT,
					""Type""  INTEGER NOT NULL DEFAULT 0,
					PRIMARY KEY(""Id"")
					);                   
				COMMIT;
			";

        /// <summary>
        /// Reads the file version resource of the file the executing assembly was loaded from and
        /// returns its FileVersion text.
        /// </summary>
        private static string GetVersion()
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var fileVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(assembly.Location);
            return fileVersion.FileVersion;
        }

        /// <summary>
        /// Static field initializers run in textual order, so Version must stay above
        /// InsertVersionInTable; moved below it, the script would embed an empty version.
        /// </summary>
        private static readonly string Version = GetVersion();

        /// <summary>
        /// Upserts the single version row under a fixed Id. The first run inserts it with Version,
        /// CreatedAt and UpdatedAt. Later runs only replace Version, so both dates keep their first
        /// values. DateTime.Now is formatted with the current culture when the string is built, not
        /// when the script executes.
        /// </summary>
        public static readonly string InsertVersionInTable = $@"
				BEGIN TRANSACTION;
					INSERT INTO ""Versions"" 
						(Id, Version, Description, CreatedAt, UpdatedAt) 
					VALUES 
					    (""A1316B31-1756-469C-8964-8572E385E8C7"", ""{Version}"", ""Info"", ""{System.DateTime.Now}"", ""{System.DateTime.Now}"")
					ON CONFLICT(Id) 
					DO UPDATE SET 
					    Version=""{Version}""
					WHERE Id=""A1316B31-1756-469C-8964-8572E385E8C7"";		
				COMMIT;
			";

        /// <summary>
        /// Plain INSERT with fixed Ids, so it only succeeds on an empty table, such as one just
        /// recreated by SchemaQuery or AddAdvancedSettingsTable. The enum value written into the
        /// TEXT Type column is stored as text, and the quoted Enabled values are stored as integers
        /// by INTEGER affinity. Doubled braces in the interpolated string become single braces, so
        /// {{'GpioPin':4}} is stored as {'GpioPin':4}.
        /// </summary>
        public static readonly string InsertAdvancedSettingsInTable = $@"
				BEGIN TRANSACTION;				
					INSERT INTO ""AdvancedSettings"" VALUES 
					(""B7685A7E-651D-4B79-A007-6143453C496B"",""Temperature and Humidity"",  {(int)TypeAdvancedSetting.TemperatureHumidity}, ""0"", ""{{'GpioPin':4}}""),
					(""7BE2E0BB-9810-4285-9E64-6A1869D02303"",""Fan"",  {(int)TypeAdvancedSetting.Fan}, ""0"", ""{{'Relay':0,'CallbackUrl': []}}""),
					(""27B1A291-6D80-4919-9E5A-FF9ED7337F71"",""Heating Element"",  {(int)TypeAdvancedSetting.HeatingElement}, ""0"", ""{{'Relay':1,'CallbackUrl': []}}""),
					(""FEA5FD97-B9A3-4A1F-97BD-E2E62120CFCB"",""Speaker"",  {(int)TypeAdvancedSetting.Speaker}, ""0"", ""{{}}""),
					(""C86E008E-2502-4B5A-96C8-45A8BD59864D"",""Siren"",  {(int)TypeAdvancedSetting.Siren}, ""0"", ""{{'Relay':4}}""),
					(""FFCE70B6-9840-4D0E-89AA-AD17696F2437"",""Stack Light"",  {(int)TypeAdvancedSetting.StackLight}, ""0"", ""{{'Port':null, 'SlaveId':240, 'MaxLeftLedCount':330, 'MaxRightLedCount':330}}""), 
					(""D37EA45F-930D-4808-AD6A-8649ED0DCA11"",""Climate Control"",  {(int)TypeAdvancedSetting.ClimateControl}, ""0"", ""{{'TemperatureFan':null, 'TemperatureFanDeviation':null, 'HumidityFan':null, 'HumidityFanDeviation':null, 'TemperatureHeatElem':null, 'TemperatureHeatElemDeviation':null }}""),
					(""26E1CB07-6F5B-4A12-B599-DDD61D3CD1F3"",""Air Qualities Sensor"",  {(int)TypeAdvancedSetting.AirQualitiesSensor}, ""0"", ""{{'Port':null}}""),
					(""E8C3837D-ABB9-457B-94F1-45B73C3B85B1"",""External Devices Communicator"",  {(int)TypeAdvancedSetting.ExternalDevicesCommunicator}, ""0"", ""{{'Port':null}}""),
					(""56736A24-227A-4CBB-8054-0DEB125F9ADA"",""Power Meter Sensor"",  {(int)TypeAdvancedSetting.PowerMeterSensor}, ""0"", ""{{}}""),
					(""1CAEB31D-0514-41BF-A727-00383382C2E7"",""Presence Sensor"",  {(int)TypeAdvancedSetting.PresenceSensor}, ""0"", ""{{'CallbackUrl': []}}""),
					(""5DBB7721-4F1A-4B11-A45E-28610E5D2AC5"",""Door Sensor"",  {(int)TypeAdvancedSetting.DoorSensor}, ""0"", ""{{}}""),
					(""5A7DAF95-2C6E-4BF2-B0C5-67E0612E9CFF"",""Barcode Scanner"",  {(int)TypeAdvancedSetting.BarcodeScanner}, ""1"", ""{{'Port':null,'BaudRate':9600, 'CallbackUrl': ['http://localhost:52756/api/Callback/Barcode']}}""),
					(""A2D3DB65-7A1B-414B-A97B-9EA0EAC7DEB0"",""Intrusion Control"",  {(int)TypeAdvancedSetting.Intrusion}, ""1"", ""{{'CallbackUrl': []}}""),
					(""AEE7AF41-33C3-4BBB-98DA-E68CFAC1029C"",""Locks Status Control"",  {(int)TypeAdvancedSetting.LocksStatusControl}, ""1"", ""{{'EnabledLedAutoSequence':0, 'CallbackUrl': []}}""),
					(""E3A3732F-B1AD-4ECA-A566-CC7E4EE5A88F"",""Master Stack Light"",  {(int)TypeAdvancedSetting.MasterStackLight}, ""1"", ""{{'Relay':3 }}""),
					(""A376A92B-F444-415C-953A-7D4423E58198"",""Main Light"",  {(int)TypeAdvancedSetting.MainLight}, ""1"", ""{{'Relay':2 }}""),
					(""747A60A1-B197-4CE6-8421-58D6D533F85C"",""Screen Advertising"",  {(int)TypeAdvancedSetting.ScreenAdvertisement}, ""0"", ""{{'TimeInterval': 0, 'VideoOrientation': '', 'Advertisement': '' }}"");
				COMMIT;
			";

        /// <summary>
        /// INSERT OR IGNORE adds the advertising row only when its Id is missing and leaves an
        /// existing row untouched. The Id must match the one in InsertAdvancedSettingsInTable, or
        /// the row is added twice.
        /// </summary>
        public static readonly string InsertAdvertisingRecordInTable = $@"
				BEGIN TRANSACTION;				
					INSERT OR IGNORE INTO ""AdvancedSettings"" VALUES 
					(""747A60A1-B197-4CE6-8421-58D6D533F85C"",""Screen Advertising"",  {(int)TypeAdvancedSetting.ScreenAdvertisement}, ""0"", ""{{'TimeInterval': 0, 'VideoOrientation': '', 'Advertisement': '' }}"");
				COMMIT;
			";
    }
}
