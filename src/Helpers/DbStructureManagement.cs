/*
 * Checks the database by opening a connection through SqLiteRepository and disposing of it at
 * once.
 */
using LuggageBox.BasicStructure.DataAccess.Controller;
using Serilog;

namespace LuggageBox.BasicStructure.Helpers;

public class DbStructureManagement
{
    private static ILogger Logger => Log.Logger.ForContext<DbStructureManagement>();
    public static Task<bool> ValidateDb()
    {
        try
        {
            using var conn = SqLiteRepository.GetConnection(true);
            return Task.FromResult(true);
        }
        catch (Exception exception)
        {
            Logger.Here().Error(exception, exception.Message);
            // Errors are logged and then rethrown, so the task never reports false.
            throw;
        }
    }
}
