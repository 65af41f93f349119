using LuggageBox.BasicStructure;
using LuggageBox.BasicStructure.Helpers;
using LuggageBox.BasicStructure.Interfaces;
using LuggageBox.BasicStructure.Services;
using Microsoft.Extensions.DependencyInjection;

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
        Environment.SetEnvironmentVariable("SIMULATED_LOCK_CONTROLLERS", simulatedControllers);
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

    public void Dispose() => _provider.Dispose();
}
