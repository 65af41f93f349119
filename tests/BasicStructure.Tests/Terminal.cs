using LuggageBox.BasicStructure;
using LuggageBox.BasicStructure.Helpers;
using LuggageBox.BasicStructure.Interfaces;
using LuggageBox.BasicStructure.Services;
using Microsoft.Extensions.DependencyInjection;
using Mint.Hardware.Locks.Enums;

// Every test shares the one database file beside the binaries, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BasicStructure.Tests;

/// <summary>
/// The library wired as the terminal's web app wires it, on a fresh database file and a simulated
/// bus of lock controllers.
/// </summary>
public sealed class Terminal : IDisposable
{
    public const string DatabaseFile = "BasicStructure_DBSQLite.db";

    private readonly ServiceProvider _provider;

    public Terminal(string simulatedControllers = "", bool validateDb = true)
    {
        SetControllers(simulatedControllers);
        File.Delete(Path.Combine(AppContext.BaseDirectory, DatabaseFile));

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
        _provider = services.BuildServiceProvider();

        if (validateDb) DbStructureManagement.ValidateDb().Wait();
    }

    public T Get<T>() where T : notnull => _provider.GetRequiredService<T>();

    private static int _ports;

    /// <summary>
    /// A port name no other test uses, so the simulated locks a test opens stay its own.
    /// </summary>
    public static string NewPort() => $"/dev/ttySIM{Interlocked.Increment(ref _ports)}";

    public static void SetControllers(string simulatedControllers) =>
        Environment.SetEnvironmentVariable("SIMULATED_LOCK_CONTROLLERS", simulatedControllers);

    /// <summary>
    /// Builds the stacks, boxes and locks from a scan of the port, as the terminal's setup does.
    /// </summary>
    public Task<bool> ConfigureAsync(string port, bool enableCastConfig = false) =>
        Get<ILockerConfiguratorService>().AutoConfigurationAndCreateBoxes(port, 115200, CommunicationTypeEnum.Modbus, enableCastConfig);

    /// <summary>
    /// Waits for work that a service starts without awaiting it.
    /// </summary>
    public static async Task<bool> Eventually(Func<Task<bool>> condition)
    {
        for (var i = 0; i < 100; i++)
        {
            if (await condition()) return true;
            await Task.Delay(50);
        }
        return false;
    }

    public void Dispose() => _provider.Dispose();
}
