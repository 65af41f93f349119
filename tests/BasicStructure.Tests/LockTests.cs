/*
 * These tests cover lock listing, the controller status listener, the controllers service and the
 * locker configurator over the simulated bus. Most tests configure a fresh port, then describe the
 * bus again with Terminal.SetControllers to make a controller stop answering. They then check the
 * events raised, the boxes disabled and the stored controller rows. The configurator test also
 * reads the process-wide StatusListener.Instance to see which controllers it listens to.
 */
using LuggageBox.BasicStructure.Interfaces;
using Mint.Hardware.Locks;
using Mint.Hardware.Locks.Enums;

namespace BasicStructure.Tests;

public class LockTests
{
    [Fact]
    public async Task Locks_AreListedAllUnlinkedBySlaveIdAndById()
    {
        var port = Terminal.NewPort();
        // Slave 1 with 2 locks and slave 2 with 3 locks give five locks and boxes 1–5. Deleting
        // box 1 unlinks lock 1 of slave 1.
        using var terminal = new Terminal($"{port}:1:2;{port}:2:3");
        await terminal.ConfigureAsync(port);
        var lockService = terminal.Get<ILockService>();
        var boxes = terminal.Get<IBoxService>();
        await boxes.Delete((await boxes.GetByNumber(1)).Id);

        // GetLockList counts linked and unlinked locks alike.
        Assert.Equal(5, (await lockService.GetLockList()).Count());
        var unlinked = Assert.Single(await lockService.GetNotUsedLockList());
        Assert.Equal((1, 1), (unlinked.HardwareId, unlinked.Controller!.SlaveId));
        Assert.Equal(new[] { 1, 2, 3 }, (await lockService.GetLocksBySlaveId(2)).Select(l => l.HardwareId).Order());
        // An unknown slave id gives null, not an empty list.
        Assert.Null(await lockService.GetLocksBySlaveId(9));
        // GetLockById returns the lock with its Controller, including the port.
        Assert.Equal(port, (await lockService.GetLockById(unlinked.Id)).Controller!.PortName);
        Assert.Null(await lockService.GetLockById(Guid.NewGuid()));
    }

    [Fact]
    public async Task LockStatusListenerStart_ReportsControllersAndDisablesTheBoxesOfOneThatStopsAnswering()
    {
        var port = Terminal.NewPort();
        using var terminal = new Terminal($"{port}:1:2;{port}:2:2");
        await terminal.ConfigureAsync(port);
        var lockService = terminal.Get<ILockService>();
        var boxes = terminal.Get<IBoxService>();
        // Slave ids are unique on this bus, so ToDictionary can key on them.
        var controllers = (await terminal.Get<IControllersService>().GetAll()).ToDictionary(c => c.SlaveId, c => c.Id);
        var working = new List<Guid>();
        var notWorking = new List<Guid>();
        lockService.OnControllerWorks += working.Add;
        lockService.OnControllerNotWorks += notWorking.Add;
        // From here only slave 2 answers.
        Terminal.SetControllers($"{port}:2:2");

        Assert.True(await lockService.LockStatusListenerStart());

        // Starting the listener reports slave 2 as working and slave 1 as not working, once each.
        Assert.Equal(new[] { controllers[2] }, working);
        Assert.Equal(new[] { controllers[1] }, notWorking);
        // Eventually is used here, so boxes 1 and 2 of the silent controller, and its IsWorking
        // flag, need not change the moment the call returns.
        Assert.True(await Terminal.Eventually(async () => (await boxes.GetAllEnabledAsync()).Select(b => b.Number).Order().SequenceEqual(new[] { 3, 4 })));
        Assert.True(await Terminal.Eventually(async () => !(await terminal.Get<IControllersService>().GetById(controllers[1])).IsWorking));
    }

    [Fact]
    public async Task AListenedControllerThatStopsAnswering_HasItsBoxesDisabledThroughControllersService()
    {
        var port = Terminal.NewPort();
        using var terminal = new Terminal($"{port}:1:2;{port}:2:2");
        await terminal.ConfigureAsync(port);
        // The controllers service is resolved only so it exists before the box is opened. Per the
        // test's name, the disabling goes through it.
        terminal.Get<IControllersService>();
        var boxes = terminal.Get<IBoxService>();
        var open = await boxes.GetByNumber(4);
        Terminal.SetControllers($"{port}:2:2");

        // Box 4 sits on slave 2, which still answers, so it opens.
        Assert.True(await boxes.BoxOpen(open.Id));

        Assert.True(await Terminal.Eventually(async () => (await boxes.GetAllEnabledAsync()).Select(b => b.Number).Order().SequenceEqual(new[] { 3, 4 })));
    }

    [Fact]
    public async Task Controllers_AreListedTakenOutOfServiceAndRefreshedFromAScan()
    {
        var port = Terminal.NewPort();
        var newPort = Terminal.NewPort();
        using var terminal = new Terminal($"{port}:1:2");
        await terminal.ConfigureAsync(port);
        var controllers = terminal.Get<IControllersService>();
        var controller = Assert.Single(await controllers.GetAll());

        // The stored IsWorking flag can be cleared. An unknown controller id gives false.
        Assert.True(await controllers.ChangeControllerWorkingStatus(controller.Id, false));
        Assert.False((await controllers.GetById(controller.Id)).IsWorking);
        Assert.False(await controllers.ChangeControllerWorkingStatus(Guid.NewGuid(), true));

        Terminal.SetControllers($"{newPort}:1:2;{newPort}:3:4");
        Assert.True(await controllers.UpdateControllersData());
        var scanned = (await controllers.GetAll()).OrderBy(c => c.SlaveId).ToList();
        // After the rescan, slave 1 keeps its Id, moves to the new port and is working again.
        // Slave 3 is added.
        Assert.Equal(new (int, string?, bool)[] { (1, newPort, true), (3, newPort, true) }, scanned.Select(c => (c.SlaveId, c.PortName, c.IsWorking)));
        Assert.Equal(controller.Id, scanned[0].Id);

        Terminal.SetControllers("");
        // A scan that finds no controller gives false.
        Assert.False(await controllers.UpdateControllersData());
    }

    [Fact]
    public async Task Configurator_ReadsTheBusAndAddsControllersAndLocks()
    {
        var port = Terminal.NewPort();
        // Slave 5 has 3 locks and device type 3, FreshBox.
        using var terminal = new Terminal($"{port}:1:2;{port}:5:3:3");
        var configurator = terminal.Get<ILockerConfiguratorService>();
        var locks = terminal.Get<ILockService>();

        Assert.Equal(new[] { port }, await configurator.GetAvailablePorts());
        Assert.Equal(3, (int)(await configurator.GetInfoModel(port, 115200, 5, CommunicationTypeEnum.Modbus))!.Type);
        // The scan lists the answering slaves in slave id order, 1 then 5. Slave 4 does not
        // answer, so the single lookup gives null.
        Assert.Equal(new byte[] { 1, 5 }, (await configurator.TryReadSlaveIdController(port, 115200, CommunicationTypeEnum.Modbus))!.Select(d => d.SlaveId));
        Assert.Equal(5, (await configurator.TryReadSlaveIdController(port, 115200, 5, CommunicationTypeEnum.Modbus))!.SlaveId);
        Assert.Null(await configurator.TryReadSlaveIdController(port, 115200, 4, CommunicationTypeEnum.Modbus));

        Assert.True(await configurator.AutoConfiguration(port, 9600, CommunicationTypeEnum.Modbus));
        Assert.True(await configurator.AutoConfiguration(port, 9600, CommunicationTypeEnum.Modbus));
        // A second AutoConfiguration adds no duplicates: still 2 + 3 = 5 unlinked locks.
        Assert.Equal(5, (await locks.GetNotUsedLockList()).Count());

        Assert.True(await configurator.ConfigurationBySlaveId(port, 9600, 5, (CommunicationTypeEnum)2));
        var controller = Assert.Single(await terminal.Get<IControllersService>().GetAll());
        // Configuring only slave 5 leaves it as the single controller, with the given protocol 2
        // and 9600 baud, and only its 3 locks.
        Assert.Equal((5, 2, 9600), (controller.SlaveId, controller.CommunicationProtocol, controller.BoundRate));
        Assert.Equal(3, (await locks.GetLockList()).Count());
        // Slave 7 does not answer, so the call gives false and the 3 locks are unchanged.
        Assert.False(await configurator.ConfigurationBySlaveId(port, 9600, 7, CommunicationTypeEnum.Modbus));
        Assert.Equal(3, (await locks.GetLockList()).Count());

        Assert.False(await configurator.ChangeConfigurationPort(null!));
        // The listener gives a status list only for controllers it listens to, so slave 5 on this
        // port is among them.
        Assert.NotNull(StatusListener.Instance.GetControllerLocksStatus(port, 5));
        Assert.True(await configurator.ChangeConfigurationPort("/dev/ttyUSB9"));
        // The stored controller row now carries the new port name.
        Assert.Equal("/dev/ttyUSB9", (await terminal.Get<IControllersService>().GetById(controller.Id)).PortName);
    }

    [Fact]
    public async Task AutoConfigurationAndCreateBoxes_BuildsAStackAControllerAndABoxPerLock()
    {
        var port = Terminal.NewPort();
        using var terminal = new Terminal($"{port}:1:2;{port}:2:3");

        Assert.True(await terminal.ConfigureAsync(port));

        var stacks = (await terminal.Get<IStackService>().GetAll()).OrderBy(s => s.Number).ToList();
        Assert.Equal(new[] { 1, 2 }, stacks.Select(s => s.Number));
        // Boxes are numbered across both stacks: 1–2 on slave 1 and 3–5 on slave 2.
        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, stacks.SelectMany(s => s.Boxes!).Select(b => b.Number));
        // Each box holds one lock, and its OrderBy equals that lock's hardware id. So box 3 is
        // lock 1 of slave 2, with OrderBy 1.
        Assert.All(stacks.SelectMany(s => s.Boxes!), b => Assert.Equal(b.OrderBy, Assert.Single(b.Locks!).HardwareId));
        Assert.NotNull(await terminal.Get<IStackService>().GetStackLightConfigByStackId(stacks[0].Id));
    }

    [Fact]
    public async Task CastConfiguration_LaysOutFiveAndElevenLockControllers()
    {
        var port = Terminal.NewPort();
        using var terminal = new Terminal($"{port}:1:5;{port}:2:11;{port}:3:4");

        Assert.True(await terminal.ConfigureAsync(port, enableCastConfig: true));

        var stacks = (await terminal.Get<IStackService>().GetAll()).OrderBy(s => s.Number).ToList();
        var five = stacks[0].Boxes!.OrderBy(b => b.OrderBy).ToList();
        // The five-lock controller gives six boxes. In OrderBy position 2 is a size-6 master box
        // with no lock and number 0. The other five hold locks 1–5 as boxes 1–5.
        Assert.Equal(new[] { 4, 6, 2, 2, 2, 2 }, five.Select(b => b.Size));
        Assert.True(five[1].IsMaster);
        Assert.Empty(five[1].Locks!);
        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, five.Where(b => !b.IsMaster).Select(b => b.Locks!.Single().HardwareId));
        Assert.Equal(new[] { 1, 0, 2, 3, 4, 5 }, five.Select(b => b.Number));
        var eleven = stacks[1].Boxes!.OrderBy(b => b.Number).ToList();
        // Ordered by number, boxes 1–9 hold locks 1, 4, 7, 2, 5, 8, 3, 6, 9, and box 10 holds
        // locks 10 and 11.
        Assert.Equal(new[] { 1, 4, 7, 2, 5, 8, 3, 6, 9 }, eleven.Take(9).Select(b => b.Locks!.Single().HardwareId));
        Assert.Equal(new[] { 10, 11 }, eleven[9].Locks!.Select(l => l.HardwareId).Order());
        // The four-lock controller gets no special layout, just one box per lock.
        Assert.Equal(4, stacks[2].Boxes!.Count);
    }
}
