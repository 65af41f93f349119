/*
 * These tests check the SQLite schema the data layer relies on. Validation is expected to seed one
 * advanced setting per TypeAdvancedSetting value and write a single Versions row. The parcel,
 * issue report and visit tables are expected to be usable on a Terminal built without validation.
 * Validation must also bring a hand-made older schema up to date while keeping its rows.
 * StartupTests checks that every service interface the program registers can be resolved.
 */
using System.Data.SQLite;
using LuggageBox.BasicStructure.DataAccess.Controller;
using LuggageBox.BasicStructure.Entities;
using LuggageBox.BasicStructure.Entities.Enums;
using LuggageBox.BasicStructure.Enums;
using BoxInfoActions = LuggageBox.BasicStructure.Enums.BoxInfoActions;
using LuggageBox.BasicStructure.Interfaces;

namespace BasicStructure.Tests;

public class DatabaseTests
{
    [Fact]
    public async Task ValidateDb_CreatesTheSeededDeviceSettingsAndTheVersionRow()
    {
        using var terminal = new Terminal();

        var settings = (await terminal.Get<IAdvancedSettingsService>().GetAll()).ToList();
        // SQLite's COUNT(*) is a 64-bit integer, hence GetOneAsync<long>.
        var versions = await terminal.Get<ISqLiteRepository>().GetOneAsync<long>("SELECT COUNT(*) FROM Versions");

        Assert.Equal(18, settings.Count);
        // The sorted sequences match only if each TypeAdvancedSetting value appears exactly once,
        // with no duplicate or missing type.
        Assert.Equal(Enum.GetValues<TypeAdvancedSetting>().OrderBy(t => t), settings.Select(s => s.Type).OrderBy(t => t));
        Assert.Equal(1, versions);
    }

    [Fact]
    public async Task FirstConnection_WithoutValidateDb_CreatesTheParcelReportAndVisitTables()
    {
        // Per its validateDb argument, this Terminal is built without running ValidateDb first.
        using var terminal = new Terminal(validateDb: false);
        var parcel = new Parcel { Id = Guid.NewGuid(), CustomerCode = "C1" };

        Assert.True(await terminal.Get<IParcelService>().CreateParcel(parcel));
        Assert.True(await terminal.Get<IParcelService>().MarkAsChangedParcel(new ChangedParcelModel { Id = Guid.NewGuid(), ParcelId = parcel.Id }));
        Assert.True(await terminal.Get<IIssueReportsService>().Create(new IssueReportModel { Id = Guid.NewGuid(), Description = "d" }));
        Assert.True(await terminal.Get<IVisitService>().Create(new VisitModel { Page = VisitPageEnum.Admin, Code = "1", Description = "d", User = "u" }));
    }

    [Fact]
    public async Task ValidateDb_BringsAnOlderFileUpToDate()
    {
        using var terminal = new Terminal(validateDb: false);
        // This opens the same file the terminal uses and creates older table shapes. Controllers
        // lacks the IsWorking and CommunicationProtocol columns, and AdvancedSettings stores Type
        // as TEXT. One old controller row is inserted, slave 4 on /dev/old at 9600 baud.
        using (var connection = new SQLiteConnection($"Data Source=\"{Path.Combine(AppContext.BaseDirectory, Terminal.DatabaseFile)}\""))
        {
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = @"
                CREATE TABLE Controllers (Id TEXT NOT NULL UNIQUE, SlaveId INTEGER NOT NULL, PortName TEXT NOT NULL,
                    BoundRate INTEGER NOT NULL, FirmwareVersion INTEGER NOT NULL, PRIMARY KEY(Id));
                INSERT INTO Controllers VALUES ('6f1f4f0e-3b7c-4a59-9d1e-0a8f2b6f1c11', 4, '/dev/old', 9600, 2);
                CREATE TABLE BoxInfoDetails (Id TEXT NOT NULL UNIQUE, BoxId TEXT NOT NULL, UserId TEXT NULL,
                    Action TEXT NOT NULL, Description TEXT, DateTime TEXT NOT NULL, PRIMARY KEY(Id));
                CREATE TABLE AdvancedSettings (Id TEXT NOT NULL UNIQUE, Name TEXT, Type TEXT,
                    Enabled INTEGER NOT NULL DEFAULT 0, Options TEXT, PRIMARY KEY(Id));";
            // SQLite runs every statement in the one command text.
            command.ExecuteNonQuery();
        }

        // The using block has already closed the test's own connection before validation runs.
        await terminal.Get<ISqLiteRepository>().ValidateDb();

        var controller = Assert.Single(await terminal.Get<IControllersService>().GetAll());
        Assert.True(controller.IsWorking);
        // The old row survives, and IsWorking true and CommunicationProtocol 1 appear for it,
        // columns the old table did not have.
        Assert.Equal(1, controller.CommunicationProtocol);
        Assert.NotNull(await terminal.Get<IAdvancedSettingsService>().GetByType(TypeAdvancedSetting.ScreenAdvertisement));
        // Each write below shows a table is usable after the upgrade, including BoxInfoDetails,
        // which already existed in its older form.
        Assert.True(await terminal.Get<IBoxInfoDetailsService>().SetBoxInfo(Guid.NewGuid(), Guid.NewGuid(), BoxInfoActions.Open, "d", false));
        Assert.True(await terminal.Get<IReasonService>().CreateReason(new Reason { Id = Guid.NewGuid(), Title = "t" }));
        Assert.True(await terminal.Get<IParcelService>().CreateParcelBase(new Parcel { Id = Guid.NewGuid() }));
    }
}

public class StartupTests
{
    [Fact]
    public void AddDataAccess_RegistersEveryDataControllerTheServicesNeed()
    {
        // The constructor validates the database, and each Get below must then resolve a service.
        using var terminal = new Terminal();

        Assert.NotNull(terminal.Get<IAdvancedSettingsService>());
        Assert.NotNull(terminal.Get<IBoxClientStatisticService>());
        Assert.NotNull(terminal.Get<IBoxInfoDetailsService>());
        Assert.NotNull(terminal.Get<IBoxService>());
        Assert.NotNull(terminal.Get<IControllersService>());
        Assert.NotNull(terminal.Get<IIntrusionInfoService>());
        Assert.NotNull(terminal.Get<IIssueReportsService>());
        Assert.NotNull(terminal.Get<ILockService>());
        Assert.NotNull(terminal.Get<ILockerConfiguratorService>());
        Assert.NotNull(terminal.Get<IParcelService>());
        Assert.NotNull(terminal.Get<IReasonService>());
        Assert.NotNull(terminal.Get<IStackService>());
        Assert.NotNull(terminal.Get<IVisitService>());
    }
}
