/*
 * Opens SQLite connections to a database file beside the application, registering Dapper handlers
 * for DateTime and Guid and optionally checking structure via DbCreator.
 */
using LuggageBox.BasicStructure.DataAccess.Handlers;
using Dapper;
using System;
using System.IO;
using System.Data.SQLite;

namespace LuggageBox.BasicStructure.DataAccess.Controller;

public class SQLiteBaseDataController
{
    /// <summary>
    /// Runs once before first use, so the handlers apply to Dapper queries on every returned
    /// connection.
    /// </summary>
    static SQLiteBaseDataController()
    {
        SqlMapper.AddTypeHandler(new DateTimeTypeHandler());
        SqlMapper.AddTypeHandler(new GuidTypeHandler());
    }

    public SQLiteBaseDataController()
    {
    }

    public static SQLiteConnection GetConnection(bool checkStructure = false)
    {
        try
        {
            if (!File.Exists(Path.Combine(AppContext.BaseDirectory,"BasicStructure_DBSQLite.db")))
                DbCreator.CheckDb("BasicStructure_DBSQLite.db");

            if (checkStructure)
                DbCreator.CheckComplianceDb("BasicStructure_DBSQLite.db");

            if (string.IsNullOrWhiteSpace(Path.GetDirectoryName("BasicStructure_DBSQLite.db")))
            {

                // A bare file name is anchored at AppContext.BaseDirectory, matching the existence
                // check above.
                return new SQLiteConnection("Data Source=\"" + Path.Combine(AppContext.BaseDirectory, "BasicStructure_DBSQLite.db") + "\"");
            }

            return new SQLiteConnection($"Data Source=\"BasicStructure_DBSQLite.db\"");
        }
        catch (Exception ex)
        {

            // Rethrows any failure, preferring the inner exception's message.
            throw new Exception("Can't access database. Database connection string is empty.\r\n " + (ex.InnerException?.Message ?? ex.Message));
        }
    }
}
