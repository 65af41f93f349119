// The caller's part, as the terminal's web app plays it: wire the data layer and the services,
// validate the database, configure the lockers from the controllers on the bus, open one box.
using LuggageBox.BasicStructure;
using LuggageBox.BasicStructure.Helpers;
using LuggageBox.BasicStructure.Interfaces;
using LuggageBox.BasicStructure.Services;
using Microsoft.Extensions.DependencyInjection;
using Mint.Hardware.Locks.Enums;

// AddDataAccess starts the collection with the data layer. Each service below is added as a
// singleton, so the provider gives every caller the same instance of it.
var services = new ServiceCollection().AddDataAccess();
services.AddSingleton<IAdvancedSettingsService, AdvancedSettingsService>();
services.AddSingleton<IBoxClientStatisticService, BoxClientStatisticService>();
services.AddSingleton<IBoxInfoDetailsService, BoxInfoDetailsService>();
services.AddSingleton<IBoxService, BoxService>();
services.AddSingleton<IControllersService, ControllersService>();
services.AddSingleton<IIntrusionInfoService, IntrusionInfoService>();
services.AddSingleton<IIssueReportsService, IssueReportsService>();
services.AddSingleton<ILockService, LockService>();
services.AddSingleton<ILockerConfiguratorService, LockerConfiguratorService>();
services.AddSingleton<IParcelService, ParcelService>();
services.AddSingleton<IReasonService, ReasonService>();
services.AddSingleton<IStackService, StackService>();
services.AddSingleton<IVisitService, VisitService>();
// The using declaration disposes the provider, and the singletons it created, when the program
// returns.
using var provider = services.BuildServiceProvider();

// The database is validated before any service writes controllers, locks or boxes into it.
await DbStructureManagement.ValidateDb();

var configurator = provider.GetRequiredService<ILockerConfiguratorService>();
// Only the first port found is configured. FirstOrDefault gives null when no port is found, and
// the check below turns that into exit code 1.
var port = (await configurator.GetAvailablePorts()).FirstOrDefault();
if (port == null)
{
    // In the example value, /dev/ttyS0 carries slave 1 with 4 locks and slave 2 with 3 locks.
    Console.WriteLine("No controller answers: set SIMULATED_LOCK_CONTROLLERS, e.g. \"/dev/ttyS0:1:4;/dev/ttyS0:2:3\".");
    return 1;
}
// The configuration tests expect one stack per controller and one single-lock box per lock,
// numbered across controllers. For the example value that gives stacks 1 and 2 with boxes 1–4 and
// 5–7.
await configurator.AutoConfigurationAndCreateBoxes(port, 115200, CommunicationTypeEnum.Modbus);

foreach (var stack in (await provider.GetRequiredService<IStackService>().GetAll()).OrderBy(s => s.Number))
{
    // Boxes and Locks are dereferenced with !, so this relies on GetAll filling both. A line
    // reads, for example, "Stack 1: boxes 1 (lock 1), 2 (lock 2)".
    var boxes = stack.Boxes!.OrderBy(b => b.Number).Select(b => $"{b.Number} (lock {string.Join(",", b.Locks!.Select(l => l.HardwareId))})");
    Console.WriteLine($"Stack {stack.Number}: boxes {string.Join(", ", boxes)}");
}

var boxService = provider.GetRequiredService<IBoxService>();
var box = await boxService.GetByNumber(1);
// BoxOpen gives false once a lock of the box fails to open.
Console.WriteLine($"Open box {box.Number}: {(await boxService.BoxOpen(box.Id) ? "opened" : "failed")}");
// GetAllOpen counts the open locks of the first controller, so it shows 1 after box 1's single
// lock opens.
Console.WriteLine($"Open locks: {await boxService.GetAllOpen()}");
return 0;
