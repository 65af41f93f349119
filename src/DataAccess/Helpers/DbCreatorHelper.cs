using System.Data;
using System.Linq;
using Dapper;
using LuggageBox.BasicStructure.Helpers;
using Serilog;

namespace LuggageBox.BasicStructure.DataAccess.Helpers;

public static class DbCreatorHelper
{
    private static ILogger Logger => Log.Logger.ForContext(typeof(DbCreator));

    public static void CheckColumns(IDbConnection connection, string tableName, string columnName, string insertColSql)
    {
        var exist = connection
                        .Query<int>("SELECT COUNT(*) AS \"CNTREC\" FROM pragma_table_info(@tableName) WHERE name=@columnName;", new { tableName, columnName })
                        .FirstOrDefault() > 0;

        Logger.Here().Information($"Column \"{columnName}\" {(!exist ? "not exist" : "exist")} in table: \"{tableName}\"");

        // Runs insertColSql as given, so the caller must pair it with the matching columnName.
        if (!exist) connection.Execute(insertColSql);
    }
}
