/*
 * These tests drive IBoxService and ILockService through a Terminal over the simulated lock bus.
 * Each test that needs controllers takes a fresh port name from Terminal.NewPort and describes the
 * controllers as port:slaveId:lockCount[:deviceType]. Most tests then build stacks and boxes with
 * ConfigureAsync before acting. The tests cover saving boxes, demoting the master box, the enabled
 * flag and open time at box, stack, controller and terminal level, and opening boxes and locks.
 * They also check how lock state reads after the bus is described again mid-test. That matters
 * because the simulated bus keeps open flags per port and slave id for the whole process.
 */
using LuggageBox.BasicStructure.Entities;
using LuggageBox.BasicStructure.Entities.Enums;
using LuggageBox.BasicStructure.Interfaces;

namespace BasicStructure.Tests;

public class BoxTests
{
    [Fact]
    public async Task Boxes_AreCreatedWithTheirLocksReadUpdatedAndDeleted()
    {
        // A port unused by other tests keeps lock state the simulated bus holds for the process
        // from leaking between tests.
        var port = Terminal.NewPort();
        using var terminal = new Terminal($"{port}:1:3");
        var boxes = terminal.Get<IBoxService>();
        // AutoConfiguration adds the controller and its three locks but no boxes, so all three
        // locks start unlinked.
        await terminal.Get<ILockerConfiguratorService>().AutoConfiguration(port, 115200, Mint.Hardware.Locks.Enums.CommunicationTypeEnum.Modbus);
        var locks = (await terminal.Get<ILockService>().GetNotUsedLockList()).OrderBy(l => l.HardwareId).ToList();
        // No stack row is created for this StackId. The box takes locks 1 and 2.
        var box = new Box { Number = 4, StackId = Guid.NewGuid(), Size = 2, Locks = locks.Take(2).ToList() };

        Assert.True(await boxes.Create(box));
        // Create fills in the Id of the object it is given.
        Assert.NotEqual(Guid.Empty, box.Id);
        Assert.Equal(new[] { 1, 2 }, (await boxes.GetByNumber(4)).Locks!.Select(l => l.HardwareId).Order());

        box.Size = 3;
        // The update replaces the lock links rather than adding to them, so afterwards only lock 3
        // belongs to the box.
        box.Locks = locks.Skip(2).ToList();
        Assert.True(await boxes.Update(box));
        var updated = await boxes.GetById(box.Id);
        Assert.Equal(3, updated.Size);
        Assert.Equal(3, Assert.Single(updated.Locks!).HardwareId);
        // An unknown Id makes Update return false, and the real box keeps lock 3 even though the
        // same lock list was passed.
        Assert.False(await boxes.Update(new Box { Id = Guid.NewGuid(), StackId = box.StackId, Locks = box.Locks }));
        Assert.Equal(3, Assert.Single((await boxes.GetById(box.Id)).Locks!).HardwareId);

        Assert.True(await boxes.Delete(box.Id));
        Assert.Null(await boxes.GetById(box.Id));
        // Deleting the box frees its lock, so all three locks are unlinked again.
        Assert.Equal(3, (await terminal.Get<ILockService>().GetNotUsedLockList()).Count());
    }

    [Fact]
    public async Task ANewMasterBox_DemotesTheOldOne()
    {
        using var terminal = new Terminal();
        var boxes = terminal.Get<IBoxService>();
        var first = new Box { Number = 1, IsMaster = true, StackId = Guid.NewGuid() };
        var second = new Box { Number = 2, IsMaster = true, StackId = first.StackId };

        await boxes.Create(first);
        // Creating a second master box leaves only the newest one as master. Updating the first
        // box back to master then demotes box 2.
        await boxes.Create(second);
        Assert.Equal(new[] { 2 }, (await boxes.GetAll()).Where(b => b.IsMaster).Select(b => b.Number));
        Assert.Equal(new[] { 1 }, (await boxes.GetAllWithoutMaster()).Select(b => b.Number));

        first.IsMaster = true;
        await boxes.Update(first);
        Assert.Equal(new[] { 1 }, (await boxes.GetAll()).Where(b => b.IsMaster).Select(b => b.Number));
    }

    [Fact]
    public async Task BoxStates_AreSetForOneBoxAStackAControllerOrAll()
    {
        var port = Terminal.NewPort();
        // Two controllers with two locks each give boxes 1 and 2 on slave 1 and boxes 3 and 4 on
        // slave 2, in two stacks.
        using var terminal = new Terminal($"{port}:1:2;{port}:2:2");
        var boxes = terminal.Get<IBoxService>();
        await terminal.ConfigureAsync(port);
        var all = (await boxes.GetAll()).OrderBy(b => b.Number).ToList();
        var controller = (await terminal.Get<IControllersService>().GetAll()).Single(c => c.SlaveId == 1);

        Assert.True(await boxes.UpdateStatus(all[0].Id, BoxStatus.Busy));
        Assert.True(await boxes.UpdateStatus(all[1], BoxStatus.Reserved));
        Assert.True(await boxes.SetDisable(all[0].Id));
        // Only SetDisable removes box 1 from the enabled list. The Busy and Reserved statuses
        // leave boxes enabled.
        Assert.Equal(new[] { 2, 3, 4 }, (await boxes.GetAllEnabledAsync()).Select(b => b.Number).Order());
        Assert.True(await boxes.SetOpenTimeForAllBoxes(30));
        Assert.True(await boxes.SetOpenTimeBox(all[1].Id, 45));
        var read = await boxes.GetById(all[1].Id);
        Assert.Equal((BoxStatus.Reserved, 45), (read.Status, read.OpenTime));
        // The terminal-wide open time of 30 skips disabled box 1, which keeps a null OpenTime. Box
        // 2's own 45 overrides the 30, and box 3 keeps 30.
        Assert.Null((await boxes.GetById(all[0].Id)).OpenTime);
        Assert.Equal(30, (await boxes.GetById(all[2].Id)).OpenTime);

        Assert.True(await boxes.SetDisabledBoxesInStack(all[2].StackId));
        // all[2] is box 3, in the second stack. Disabling that stack disables boxes 3 and 4, and
        // box 1 is still disabled, so only box 2 stays enabled.
        Assert.Equal(new[] { 2 }, (await boxes.GetAllEnabledAsync()).Select(b => b.Number));
        await boxes.SetBoxesEnabledByControllerId(controller.Id);
        // Enabling by controller turns boxes 1 and 2 back on, including box 1, which was disabled
        // one by one.
        Assert.Equal(new[] { 1, 2 }, (await boxes.GetAllEnabledAsync()).Select(b => b.Number).Order());
        await boxes.SetEnabledAllBoxes();
        Assert.Equal(4, (await boxes.GetAllEnabledAsync()).Count());
        // An unknown stack id gives false.
        Assert.False(await boxes.SetDisabledBoxesInStack(Guid.NewGuid()));
    }

    [Fact]
    public async Task EmptyIds_AreRefusedWhereAServiceChecksForThem()
    {
        // Each call below receives Guid.Empty, and each is expected to give null or false rather
        // than throw.
        using var terminal = new Terminal();

        Assert.Null(await terminal.Get<IBoxService>().GetById(Guid.Empty));
        Assert.False(await terminal.Get<IBoxService>().BoxOpen(Guid.Empty));
        Assert.False(await terminal.Get<IBoxService>().SetDisable(Guid.Empty));
        Assert.False(await terminal.Get<IBoxService>().SetDesireTemperature(Guid.Empty, 4));
        Assert.False(await terminal.Get<IBoxService>().SetOpenTimeBox(Guid.Empty, 4));
        Assert.False(await terminal.Get<IControllersService>().ChangeControllerWorkingStatus(Guid.Empty, true));
        Assert.Null(await terminal.Get<IAdvancedSettingsService>().GetById(Guid.Empty));
        Assert.Null(await terminal.Get<IIntrusionInfoService>().GetById(Guid.Empty));
        Assert.False(await terminal.Get<IBoxClientStatisticService>().SetBoxStatistic(Guid.Empty));
        Assert.Null(await terminal.Get<IBoxClientStatisticService>().GetStatisticsByBoxId(Guid.Empty));
        Assert.False(await terminal.Get<IBoxInfoDetailsService>().SetBoxInfo(Guid.Empty, Guid.NewGuid(), LuggageBox.BasicStructure.Enums.BoxInfoActions.Open, "", false));
    }

    [Fact]
    public async Task BoxOpen_OpensEveryLockOfTheBoxAndReportsEach()
    {
        var port = Terminal.NewPort();
        using var terminal = new Terminal($"{port}:1:11");
        // With the cast layout, an eleven-lock controller has one box of size 10 that holds locks
        // 10 and 11.
        await terminal.ConfigureAsync(port, enableCastConfig: true);
        var boxes = terminal.Get<IBoxService>();
        var box = (await boxes.GetAll()).Single(b => b.Size == 10);
        var opened = new List<(Guid, Guid, bool)>();
        // OnLockOpen is called once per lock tried, with the box id, the lock id and whether it
        // opened.
        boxes.OnLockOpen = (boxId, lockId, result) => opened.Add((boxId, lockId, result));

        Assert.True(await boxes.BoxOpen(box.Id));

        var locks = (await boxes.GetById(box.Id)).Locks!;
        Assert.Equal(locks.Select(l => (box.Id, l.Id, true)).OrderBy(o => o.Item2), opened.OrderBy(o => o.Item2));
        // After the open, GetById reads locks 10 and 11 as open.
        Assert.Equal(new[] { 10, 11 }, locks.Where(l => l.IsLockOpen).Select(l => l.HardwareId).Order());
    }

    [Fact]
    public async Task BoxOpen_StopsAtTheFirstLockThatFailsToOpen()
    {
        var port = Terminal.NewPort();
        using var terminal = new Terminal($"{port}:1:11");
        await terminal.ConfigureAsync(port, enableCastConfig: true);
        var boxes = terminal.Get<IBoxService>();
        var box = (await boxes.GetAll()).Single(b => b.Size == 10);
        // Describing the controller with 10 locks puts lock 11 past the stub's range, so OpenLock
        // gives false for it.
        Terminal.SetControllers($"{port}:1:10");
        var results = new List<bool>();
        boxes.OnLockOpen = (_, _, result) => results.Add(result);

        Assert.False(await boxes.BoxOpen(box.Id));

        // The expected [true, false] shows lock 10 is tried before lock 11, and nothing is
        // reported after the failure.
        Assert.Equal(new[] { true, false }, results);
    }

    [Fact]
    public async Task Locks_OpenByIdOrAsLock()
    {
        var port = Terminal.NewPort();
        using var terminal = new Terminal($"{port}:1:2");
        await terminal.ConfigureAsync(port);
        var lockService = terminal.Get<ILockService>();
        var locks = (await lockService.GetLockList()).OrderBy(l => l.HardwareId).ToList();

        Assert.True(await lockService.Open(locks[0].Id));
        Assert.True(await lockService.OpenAsync(locks[1]));
        Assert.False(await lockService.Open(Guid.NewGuid()));
        // Both locks were opened, one by id and one as a lock object. The failed open of an
        // unknown id adds nothing to the count.
        Assert.Equal(2, await terminal.Get<IBoxService>().GetAllOpen());
    }

    [Fact]
    public async Task GetAllOpen_CountsTheOpenLocksOfTheFirstController()
    {
        var port = Terminal.NewPort();
        using var terminal = new Terminal($"{port}:1:4");
        await terminal.ConfigureAsync(port);
        var boxes = terminal.Get<IBoxService>();

        Assert.Equal(0, await boxes.GetAllOpen());
        await boxes.BoxOpen((await boxes.GetByNumber(2)).Id);
        await boxes.BoxOpen((await boxes.GetByNumber(4)).Id);
        Assert.Equal(2, await boxes.GetAllOpen());

        Terminal.SetControllers("");
        // With no controller described, the count is expected to be 0 rather than an exception.
        Assert.Equal(0, await boxes.GetAllOpen());
    }

    [Fact]
    public async Task SetDesireTemperature_IsStoredAndSentToTheChilledBoxsController()
    {
        var port = Terminal.NewPort();
        // The fourth field, 3, makes slave 1 a FreshBox in the stub's DeviceType.
        using var terminal = new Terminal($"{port}:1:2:3");
        await terminal.ConfigureAsync(port);
        var boxes = terminal.Get<IBoxService>();
        var box = await boxes.GetByNumber(1);

        Assert.True(await boxes.SetDesireTemperature(box.Id, 4.5f));
        Assert.Equal(4.5f, (await boxes.GetById(box.Id)).DesireTemperature);
        // A null temperature is accepted.
        Assert.True(await boxes.SetDesireTemperature(box.Id, null));

        Terminal.SetControllers("");
        // With no controller answering, the stub's SetDesiredTemperature throws, and the service
        // is expected to give false.
        Assert.False(await boxes.SetDesireTemperature(box.Id, 5));
    }

    [Fact]
    public async Task GetById_LeavesALockPastTheListenersStatusListUnread()
    {
        var port = Terminal.NewPort();
        using var terminal = new Terminal($"{port}:1:3");
        await terminal.ConfigureAsync(port);
        var boxes = terminal.Get<IBoxService>();
        await boxes.BoxOpen((await boxes.GetByNumber(3)).Id);
        // The controller now has 2 locks. The status list has flags for hardware ids 1 and 2 only,
        // so the still-linked lock 3 has no flag to read.
        Terminal.SetControllers($"{port}:1:2");

        var box = await boxes.GetByNumber(3);

        // The box was opened above, yet its lock reads as closed both through GetByNumber and
        // through GetById.
        Assert.False(Assert.Single(box.Locks!).IsLockOpen);
        Assert.False((await boxes.GetById(box.Id)).Locks!.Single().IsLockOpen);
    }
}
