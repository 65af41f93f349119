/*
 * Checks the record-keeping services over a fresh database: advanced settings, box usage
 * statistics, box history, intrusions, issue reports, reasons and visits. Most tests build a
 * Terminal with no simulated controllers. They work on the rows present right after construction
 * plus whatever the test writes. Only the statistics test scans a port to get a real box. Several
 * assertions pin counts and defaults that come from those initial settings rows, such as eighteen
 * rows after a create and delete. Changing the initial data moves these numbers.
 */
using System.Globalization;
using LuggageBox.BasicStructure.Entities;
using LuggageBox.BasicStructure.Entities.Enums;
using LuggageBox.BasicStructure.Enums;
using LuggageBox.BasicStructure.Interfaces;
using LuggageBox.BasicStructure.OptionsModels;
using BoxInfoActions = LuggageBox.BasicStructure.Enums.BoxInfoActions;

namespace BasicStructure.Tests;

public class SettingsTests
{
    [Fact]
    public async Task GetSettingsOptions_TurnsEachStoredRowIntoItsTypedModel()
    {
        using var terminal = new Terminal();
        var settings = terminal.Get<IAdvancedSettingsService>();
        // Only TemperatureHumidity is written here. Every other model asserted below is expected
        // to be built from settings already present after construction: HeatElem relay 1,
        // StackLight slave 240 with 330 left LEDs, scanner at 9600 baud, MasterStackLight relay 3
        // and MainLight relay 2.
        await settings.UpdateOptionsAndEnabledStatus(TypeAdvancedSetting.TemperatureHumidity, new TempHumOptionsModel { Enabled = true, GpioPin = 17 });

        // Each model property is nullable. The test expects GetSettingsOptions to fill every one
        // from its stored row.
        var options = await settings.GetSettingsOptions();

        Assert.Equal((true, 17), (options.TempHumOptionsModel!.Enabled, options.TempHumOptionsModel.GpioPin));
        Assert.Equal(1, options.HeatElemOptionsModel!.Relay);
        Assert.Equal((240, 330), (options.StackLightOptionsModel!.SlaveId, options.StackLightOptionsModel.MaxLeftLedCount));
        Assert.Equal(9600, options.BarcodeScannerOptionsModel!.BaudRate);
        Assert.True(options.IntrusionOptionsModel!.Enabled);
        Assert.Equal(3, options.MasterStackLightOptionsModel!.Relay);
        Assert.Equal(2, options.MainLightOptionsModel!.Relay);
        Assert.NotNull(options.ScreenAdvertisementOptionalModel);
        Assert.NotNull(options.LocksStatusControlOptionsModel);
        Assert.NotNull(options.ClimateControlOptionsModel);
        Assert.NotNull(options.AirQualitiesSensorOptionsModel);
        Assert.NotNull(options.ExternalDevicesOptionsModel);
        Assert.NotNull(options.PowerMeterOptionsModel);
        Assert.NotNull(options.PresenceOptionsModel);
        Assert.NotNull(options.DoorOptionsModel);
        Assert.NotNull(options.SpeakerOptionsModel);
        Assert.NotNull(options.SirenOptionsModel);
        Assert.NotNull(options.FanOptionsModel);
    }

    [Fact]
    public async Task Settings_AreReadUpdatedCreatedAndDeleted()
    {
        using var terminal = new Terminal();
        var settings = terminal.Get<IAdvancedSettingsService>();
        // The Fan row already exists, named "Fan", before the test writes anything.
        var fan = await settings.GetByType(TypeAdvancedSetting.Fan);

        Assert.Equal("Fan", (await settings.GetById(fan.Id)).Name);
        fan.Name = "Cooler";
        Assert.True(await settings.Update(fan));
        Assert.True(await settings.UpdateEnabledStatus(fan.Id, true));
        // UpdateOptions takes either a raw string or a typed model. The raw string is stored and
        // returned verbatim, single quotes included. The typed model is parsed back by
        // GetSettingsOptions into ClimateControlOptionsModel.
        Assert.True(await settings.UpdateOptions(TypeAdvancedSetting.Fan, "{'Relay':5}"));
        Assert.Equal("{'Relay':5}", await settings.GetOptionsByType(TypeAdvancedSetting.Fan));
        Assert.True(await settings.UpdateOptions(TypeAdvancedSetting.ClimateControl, new ClimateControlOptionsModel { TemperatureFan = 30 }));
        Assert.Equal(30, (await settings.GetSettingsOptions()).ClimateControlOptionsModel!.TemperatureFan);
        Assert.True(await settings.UpdateEnabledStatus(TypeAdvancedSetting.Siren, true));
        Assert.True(await settings.UpdateOptionsAndEnabledStatus(TypeAdvancedSetting.Speaker, true, "{}"));
        var read = await settings.GetByType(TypeAdvancedSetting.Fan);
        Assert.Equal(("Cooler", true), (read.Name, read.Enabled));
        // The expected four are Fan, Siren and Speaker, enabled just above, plus BarcodeScanner.
        // The test never touches BarcodeScanner, so it must already be enabled.
        Assert.Equal(4, (await settings.GetAll()).Count(s => s.Enabled && s.Type is TypeAdvancedSetting.Siren or TypeAdvancedSetting.Speaker or TypeAdvancedSetting.Fan or TypeAdvancedSetting.BarcodeScanner));

        // The row named Printer reuses the DoorSensor type. It is only created and deleted, so the
        // count of eighteen is the number of rows present before it was added.
        var printer = new AdvancedSettings { Id = Guid.NewGuid(), Name = "Printer", Type = TypeAdvancedSetting.DoorSensor, Options = "{}" };
        Assert.True(await settings.Create(printer));
        Assert.True(await settings.Delete(printer.Id));
        Assert.Equal(18, (await settings.GetAll()).Count());
        // Guid.Empty passed to RemoveAll still empties the whole table here.
        Assert.True(await settings.RemoveAll(Guid.Empty));
        Assert.Empty(await settings.GetAll());
    }
}

public class HistoryTests
{
    [Fact]
    public async Task Statistics_CountEachUseOfABoxPerDay()
    {
        // Scanning one port entry gives a single box, number 1, in stack 1.
        var port = Terminal.NewPort();
        using var terminal = new Terminal($"{port}:1:1");
        await terminal.ConfigureAsync(port);
        var statistics = terminal.Get<IBoxClientStatisticService>();
        var box = await terminal.Get<IBoxService>().GetByNumber(1);

        Assert.True(await statistics.SetBoxStatistic(box.Id, 10));
        // SetBoxStatistic finishes its write after returning, so the test polls with
        // Terminal.Eventually until the row appears before adding the second use.
        Assert.True(await Terminal.Eventually(async () => await statistics.GetStatisticsByBoxId(box.Id) != null));
        Assert.True(await statistics.SetBoxStatistic(box.Id, 5));

        // Two uses on the same day merge into one row: QuantityOfUse 2 and TotalTime 10 + 5 = 15,
        // with box and stack number 1 and today's date.
        Assert.True(await Terminal.Eventually(async () => (await statistics.GetStatisticsByBoxId(box.Id)).QuantityOfUse == 2));
        var statistic = Assert.Single(await statistics.GetStatisticsAll());
        Assert.Equal((15, 1, 1, DateTime.Today), (statistic.TotalTime, statistic.BoxNumber, statistic.StackNumber, statistic.Date));
        // The box's own QuantityOfUse minus one is expected to equal 1, so that counter also
        // reaches 2.
        Assert.Equal(1, (await terminal.Get<IBoxService>().GetAllEnabledAsync()).Single().QuantityOfUse - 1);
    }

    [Fact]
    public async Task BoxHistory_IsRecordedReadAndMarkedSynced()
    {
        using var terminal = new Terminal();
        var history = terminal.Get<IBoxInfoDetailsService>();
        var box = Guid.NewGuid();
        // Two unsynced entries are written for one box, and a third, already synced, goes through
        // the object overload. The synced Open entry is left out of the not-synced queries, so one
        // Open entry and two entries in total come back.
        await history.SetBoxInfo(box, Guid.NewGuid(), BoxInfoActions.Open, "opened", false);
        await history.SetBoxInfo(box, Guid.NewGuid(), BoxInfoActions.Cleaning, "cleaned", false);
        await history.SetBoxInfo(new BoxInfoDetails { BoxId = Guid.NewGuid(), Action = BoxInfoActions.Open, IsSync = true });

        Assert.Equal(3, (await history.GetAll()).Count());
        Assert.Equal(new[] { "cleaned", "opened" }, (await history.GetByBoxId(box)).Select(d => d.Description).Order());
        var opened = Assert.Single(await history.GetByActionNotSync(BoxInfoActions.Open));
        Assert.Equal(2, (await history.GetByListActionsNotSync(new List<BoxInfoActions> { BoxInfoActions.Open, BoxInfoActions.Cleaning })).Count());

        // Marking the single returned Open entry as synced leaves no unsynced Open rows; the
        // Cleaning entry is not touched.
        Assert.True(await history.MarkedAsSync(new[] { opened }));
        Assert.Empty(await history.GetByActionNotSync(BoxInfoActions.Open));
    }

    [Fact]
    public async Task BoxHistory_KeepsThirtyRowsABox()
    {
        using var terminal = new Terminal();
        var history = terminal.Get<IBoxInfoDetailsService>();
        var box = Guid.NewGuid();

        // Thirty-two entries for one box plus one for another box. The first box keeps only
        // thirty, so the total is 30 + 1 = 31.
        for (var i = 0; i < 32; i++)
            await history.SetBoxInfo(box, Guid.Empty, BoxInfoActions.Open, $"{i}", false);
        await history.SetBoxInfo(Guid.NewGuid(), Guid.Empty, BoxInfoActions.Open, "other", false);

        Assert.Equal(30, (await history.GetByBoxId(box)).Count());
        Assert.Equal(31, (await history.GetAll()).Count());
    }

    [Fact]
    public async Task Intrusions_AreRecordedCancelledReportedAndDeleted()
    {
        using var terminal = new Terminal();
        var intrusions = terminal.Get<IIntrusionInfoService>();
        var first = new IntrusionInfo { Id = Guid.NewGuid(), BoxId = Guid.NewGuid(), LockId = Guid.NewGuid(), DateTime = DateTime.Now };
        var second = new IntrusionInfo { Id = Guid.NewGuid(), BoxId = Guid.NewGuid(), LockId = Guid.NewGuid(), DateTime = DateTime.Now };

        Assert.True(await intrusions.Create(first));
        Assert.True(await intrusions.Create(second));
        // A null intrusion is rejected with false rather than an exception.
        Assert.False(await intrusions.Create(null!));
        // The first is canceled and the second is marked as notified, so only the first stays
        // unnotified until Update writes its flag.
        Assert.True(await intrusions.UpdateStatus(first.Id, true));
        Assert.True(await intrusions.UpdateNotifiedServer(second.Id, true));
        Assert.True((await intrusions.GetById(first.Id)).Canceled);
        Assert.Equal(first.Id, Assert.Single(await intrusions.GetAllNotNotifiedServer()).Id);
        first.NotifiedServer = true;
        Assert.True(await intrusions.Update(first));
        Assert.Empty(await intrusions.GetAllNotNotifiedServer());

        Assert.True(await intrusions.Delete(second.Id));
        Assert.Equal(first.Id, Assert.Single(await intrusions.GetAll()).Id);
    }

    [Fact]
    public async Task IssueReports_AreRecordedAndMarkedSynced()
    {
        using var terminal = new Terminal();
        var reports = terminal.Get<IIssueReportsService>();
        var createdAt = new DateTime(2026, 1, 13, 10, 30, 0);
        // The report is created under German culture and read under US culture. The equality check
        // on CreatedAt shows the stored date survives the change of current culture.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");

        Assert.True(await reports.Create(new IssueReportModel { Id = Guid.NewGuid(), Type = IssueReportTypeEnum.Lock, LogLevel = IssueLogLevelEnum.Error, Description = "jammed", CreatedAt = createdAt }));
        // A null report is rejected with false.
        Assert.False(await reports.Create(null!));
        CultureInfo.CurrentCulture = new CultureInfo("en-US");
        var report = Assert.Single(await reports.GetAllNotSync());
        Assert.Equal((IssueReportTypeEnum.Lock, IssueLogLevelEnum.Error, "jammed", createdAt), (report.Type, report.LogLevel, report.Description, report.CreatedAt));
        // This report is created after the GetAllNotSync read. SetSyncForAll is expected to leave
        // it unsynced while marking the earlier one.
        var later = new IssueReportModel { Id = Guid.NewGuid(), Description = "after the read", CreatedAt = DateTime.Now };
        Assert.True(await reports.Create(later));

        Assert.True(await reports.SetSyncForAll());
        Assert.Equal(later.Id, Assert.Single(await reports.GetAllNotSync()).Id);
    }

    [Fact]
    public async Task Reasons_AreReadByType()
    {
        using var terminal = new Terminal();
        var reasons = terminal.Get<IReasonService>();
        var broken = new Reason { Id = Guid.NewGuid(), Title = "Door jammed", Type = ReasonType.BrokenBox };
        await reasons.CreateReason(broken);
        await reasons.CreateReason(new Reason { Id = Guid.NewGuid(), Title = "Forgot item", Type = ReasonType.OpenBox });
        broken.Title = "Door broken";

        // InsertOrUpdate on an existing Id updates the title rather than adding a row, so GetAll
        // still counts two.
        Assert.True(await reasons.InsertOrUpdate(broken));
        Assert.Equal("Door broken", Assert.Single(await reasons.GetAllByType(ReasonType.BrokenBox)).Title);
        Assert.Equal("Door broken", (await reasons.GetById(broken.Id))!.Title);
        Assert.Equal(2, (await reasons.GetAll()).Count());
        Assert.True(await reasons.DeleteReason(broken.Id));
        Assert.True(await reasons.DeleteAllReasons());
        Assert.Empty(await reasons.GetAll());
    }

    [Fact]
    public async Task Visits_AreLoggedByPage()
    {
        using var terminal = new Terminal();
        var visits = terminal.Get<IVisitService>();
        // The test never sets an Id, so DeleteById below uses the one the service assigned on
        // create.
        await visits.Create(new VisitModel { Page = VisitPageEnum.Courier, Code = "1", Description = "in", User = "c" });
        await visits.Create(new VisitModel { Page = VisitPageEnum.Admin, Code = "2", Description = "in", User = "a" });

        var courier = Assert.Single(await visits.GetAllByPage(VisitPageEnum.Courier));
        Assert.Equal("c", courier.User);
        Assert.True(await visits.DeleteById(courier.Id));
        Assert.Equal(VisitPageEnum.Admin, Assert.Single(await visits.GetAll()).Page);
        Assert.True(await visits.DeleteAll());
        Assert.Empty(await visits.GetAll());
    }
}
