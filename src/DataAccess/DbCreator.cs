/*
 * Builds and upgrades the application's SQLite schema through Dapper. CheckDb drops and recreates
 * the core tables in one transaction, so their existing rows are lost, then seeds rows from
 * DbStructure and adds the extra tables from CheckTables. CheckComplianceDb keeps existing data:
 * it adds missing tables, adds missing columns through DbCreatorHelper, then runs one DbStructure
 * insert. Each public method opens its own connection with the same path rule, and both share
 * CheckTables.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using Dapper;
using LuggageBox.BasicStructure.DataAccess.Helpers;
using LuggageBox.BasicStructure.Helpers;
using Serilog;

namespace LuggageBox.BasicStructure.DataAccess
{
	/// <summary>
	/// Holds no state; every member is static and each call opens and releases its own connection.
	/// </summary>
	internal class DbCreator
	{
		/// <summary>
		/// Read on each access, so it picks up whatever Log.Logger is configured at that moment,
		/// tagged with DbCreator as the source context.
		/// </summary>
		private static ILogger Logger => Log.Logger.ForContext(typeof(DbCreator));
		/// <summary>
		/// Rebuilds the schema from scratch, so call it only when the data in the dropped tables
		/// may be discarded.
		/// </summary>
		public static void CheckDb(string dataBaseFile)
		{
			Logger.Here().Information("DbCreator CheckDb Start");
			// A null or empty name returns before any connection is opened; a whitespace-only name
			// passes this check.
			if(string.IsNullOrEmpty(dataBaseFile))
				return;

			// The existence check only logs; the tables below are dropped and recreated whether or
			// not the file was already there.
			if(File.Exists(Path.Combine(AppContext.BaseDirectory, dataBaseFile)))
			{
				Logger.Here().Information("existDBOnInit");
			}

			// A bare file name has no directory part and is resolved against the application
			// folder, so the database does not depend on the current working directory; any path
			// with a directory is passed through unchanged. The using releases the file when a
			// statement below throws.
			using IDbConnection connection = string.IsNullOrWhiteSpace(Path.GetDirectoryName(dataBaseFile))
				? new SQLiteConnection("Data Source=\"" + Path.Combine(AppContext.BaseDirectory, dataBaseFile) + "\"")
				: new SQLiteConnection("Data Source=\"" + dataBaseFile + "\"");
			// With default connection settings, SQLite creates the database file on open when it
			// does not exist yet.
			connection.Open();

			Logger.Here().Information("Create Schema Database Start");

			// Each table except Reasons is dropped before it is created, so existing rows are
			// lost, while rows in Reasons survive a rerun. SQLite lets a FOREIGN KEY name a table
			// defined later in the script, such as BoxInfoDetails referring to Boxes, so the
			// CREATE order does not need to follow the references.
			connection.Execute(@"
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
			");

			// The seed statements come from DbStructure and run after COMMIT, so the
			// AdvancedSettings and Versions tables they target already exist.
			connection.Execute(DbStructure.InsertAdvancedSettingsInTable);
			connection.Execute(DbStructure.InsertVersionInTable);
			// Adds Parcels, ParcelItems, ChangedParcels, IssueReports and Visits, which the script
			// above does not create; Reasons already exists at this point, so its CREATE does
			// nothing.
			CheckTables(connection);

			connection.Close();
			connection.Dispose();
		}

		/// <summary>
		/// Upgrades an existing database in place without dropping anything, so it can run on every
		/// start. Unlike CheckDb it has no guard for a null or empty name.
		/// </summary>
		public static void CheckComplianceDb(string dataBaseFile)
		{
			using IDbConnection connection = string.IsNullOrWhiteSpace(Path.GetDirectoryName(dataBaseFile))
				? new SQLiteConnection("Data Source=\"" + Path.Combine(AppContext.BaseDirectory, dataBaseFile) + "\"")
				: new SQLiteConnection("Data Source=\"" + dataBaseFile + "\"");
			// As in CheckDb, a bare file name is resolved against the application folder and any
			// path with a directory is used as given.
			connection.Open();

			// Tables first, then columns, then values. Each step only adds what is missing, so
			// running the whole sequence again leaves the schema as it is.
			CheckTables(connection);
			CheckColumns(connection);
			CheckValues(connection);

			connection.Close();
			connection.Dispose();
		}

		/// <summary>
		/// The tables that an older database may lack; CheckDb runs this too. IF NOT EXISTS keeps
		/// this step repeatable on every start.
		/// </summary>
		private static void CheckTables(IDbConnection connection)
		{
			// Visits is the only table here with an INTEGER PRIMARY KEY AUTOINCREMENT, so SQLite
			// assigns its Id, while the TEXT Id of every other table must be supplied by the
			// inserting code.
			connection.Execute(@"
				BEGIN TRANSACTION;	
					CREATE TABLE IF NOT EXISTS ""Reasons"" (
					""Id""	TEXT NOT NULL UNIQUE,
					""Title""  TEXT,
					""Type""  INTEGER NOT NULL DEFAULT 0,
					PRIMARY KEY(""Id"")
					);                   
					CREATE TABLE IF NOT EXISTS ""Parcels"" (
						""Id""	TEXT NOT NULL UNIQUE,
						""ParcelNumber""	TEXT,
						""CustomerCode""	TEXT,
						""StartDeliveryAt""	TEXT,
						""EndDeliveryAt""	TEXT,
						""CreatedAt""	TEXT,
						""UpdatedAt""	TEXT,
						""Status""	INTEGER NOT NULL DEFAULT 0,
						PRIMARY KEY(""Id"")
					);
					CREATE TABLE IF NOT EXISTS ""ParcelItems"" (
						""Id""	TEXT NOT NULL UNIQUE,
						""ParcelId""	TEXT NOT NULL,
						""StackId""	TEXT,
						""BoxId""	TEXT,
						""ParcelItemNumber""	TEXT,
						""CourierCode""	TEXT,
						""CancelCode""	TEXT,
						""Descriptions""	TEXT,
						""Status""	INTEGER NOT NULL DEFAULT 0,
						PRIMARY KEY(""Id""),
						FOREIGN KEY(""ParcelId"") REFERENCES ""Parcels""(""Id"")
					);
					CREATE TABLE IF NOT EXISTS ""ChangedParcels"" (
						""Id""	TEXT NOT NULL UNIQUE,
						""ParcelId""	TEXT NOT NULL,
						""IsSync""	INTEGER NOT NULL DEFAULT 0,
						""CreatedAt""	TEXT,
						""UpdatedAt""	TEXT,
						PRIMARY KEY(""Id""),
						FOREIGN KEY(""ParcelId"") REFERENCES ""Parcels""(""Id"")
					);
					CREATE TABLE IF NOT EXISTS ""IssueReports"" (
						""Id""	TEXT NOT NULL UNIQUE,
						""ParcelTerminalId""	TEXT,
						""Type""	INTEGER NOT NULL DEFAULT 0,
						""LogLevel""	INTEGER NOT NULL DEFAULT 0,
						""Description""	TEXT,
						""IsSync""	INTEGER NOT NULL DEFAULT 0,
						""CreatedAt""	TEXT,
						PRIMARY KEY(""Id"")
					);
					CREATE TABLE IF NOT EXISTS ""Visits"" (
						""Id""	INTEGER PRIMARY KEY AUTOINCREMENT,
						""Page""	TEXT,
						""Code""	TEXT,
						""Description""	TEXT,
						""CreateAt""	TEXT,
						""User""	TEXT
					);
				COMMIT;
			");
		}

		/// <summary>
		/// Each call names a table and a column together with the ALTER TABLE script that adds that
		/// column. SQLite rejects ADD COLUMN with NOT NULL unless a non-null default is given,
		/// which is why every script here carries a DEFAULT that existing rows take.
		/// </summary>
		private static void CheckColumns(IDbConnection connection)
		{
			DbCreatorHelper.CheckColumns(connection, "BoxInfoDetails", "IsSync", @"BEGIN TRANSACTION;	
				ALTER TABLE ""BoxInfoDetails"" ADD COLUMN ""IsSync"" INTEGER NOT NULL DEFAULT 0;		
			COMMIT;
			");
			// SoftwareVersion is not part of the Controllers table built by CheckDb, so a database
			// created only by CheckDb gains this column when CheckComplianceDb runs.
			DbCreatorHelper.CheckColumns(connection, "Controllers", "SoftwareVersion", @"
			BEGIN TRANSACTION;	
				ALTER TABLE ""Controllers"" ADD COLUMN ""SoftwareVersion"" INTEGER NOT NULL DEFAULT 0;		
			COMMIT;
			");
			DbCreatorHelper.CheckColumns(connection, "Controllers", "HardwareVersion", @"
			BEGIN TRANSACTION;	
				ALTER TABLE ""Controllers"" ADD COLUMN ""HardwareVersion"" INTEGER NOT NULL DEFAULT 0;		
			COMMIT;
			");
			// The numeric default 0 goes into a TEXT column, so existing rows get 0 as their
			// serial number.
			DbCreatorHelper.CheckColumns(connection, "Controllers", "SerialNumber", @"
			BEGIN TRANSACTION;	
				ALTER TABLE ""Controllers"" ADD COLUMN ""SerialNumber"" TEXT NOT NULL DEFAULT 0;		
			COMMIT;
			");
			DbCreatorHelper.CheckColumns(connection, "Controllers", "IsWorking", @"
			BEGIN TRANSACTION;	
				ALTER TABLE ""Controllers"" ADD COLUMN ""IsWorking"" INTEGER NOT NULL DEFAULT 1;		
			COMMIT;
			");
			DbCreatorHelper.CheckColumns(connection, "Controllers", "CommunicationProtocol", @"
			BEGIN TRANSACTION;	
				ALTER TABLE ""Controllers"" ADD COLUMN ""CommunicationProtocol"" INTEGER NOT NULL DEFAULT 1;		
			COMMIT;
			");
		}

		/// <summary>
		/// Runs DbStructure.InsertAdvertisingRecordInTable each time CheckComplianceDb runs; what
		/// it inserts is defined in DbStructure.
		/// </summary>
		private static void CheckValues(IDbConnection connection)
		{
			connection.Execute(DbStructure.InsertAdvertisingRecordInTable);
		}
	}
}
