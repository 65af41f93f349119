using Dapper;
using LuggageBox.BasicStructure.DataAccess.Handlers;
using LuggageBox.BasicStructure.Helpers;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace LuggageBox.BasicStructure.DataAccess.Controller;

/// <summary>
/// Opens a fresh connection for every call and uses one lock per instance, so each read or write
/// runs alone; callers in other instances or processes are not covered by this lock. The lock is a
/// semaphore because it is held across awaits, which may resume on another thread.
/// </summary>
public class SqLiteRepository : ISqLiteRepository
{
    private const string DatabaseFile = "BasicStructure_DBSQLite.db";

    private SemaphoreSlim _repositoryLock = new SemaphoreSlim(1, 1);

    static Serilog.ILogger Logger => Serilog.Log.Logger.ForContext<SqLiteRepository>();
    /// <summary>
    /// Type handlers are registered once per process, before any query through this class, so
    /// DateTime and Guid columns read and write in one format.
    /// </summary>
    static SqLiteRepository()
    {
        SqlMapper.AddTypeHandler(new DateTimeTypeHandler());
        SqlMapper.AddTypeHandler(new GuidTypeHandler());
        SqlMapper.AddTypeHandler(new GuidNullTypeHandler());
    }

    /// <summary>
    /// Connects to the SQLite Database (if it is missing it will be created) 
    /// </summary>
    /// <returns>The Sqlite connection</returns>
    public static SQLiteConnection GetConnection(bool checkStructure = false)
    {
        try
        {
            //checks if the database exists, creates it if it doesn't
            if (!File.Exists(Path.Combine(AppContext.BaseDirectory, DatabaseFile)))
            {
                DbCreator.CheckDb(DatabaseFile);
            }

            if (checkStructure)
            {
                DbCreator.CheckComplianceDb(DatabaseFile);
            }

            // With a bare file name the path is made absolute so the database does not follow the
            // current working directory.
            if (string.IsNullOrWhiteSpace(Path.GetDirectoryName(DatabaseFile)))
            {
                return new SQLiteConnection($@"Data Source=""{Path.Combine(AppContext.BaseDirectory, DatabaseFile)}"";Foreign Keys=False");
            }

            return new SQLiteConnection($@"Data Source=""{DatabaseFile}"";Foreign Keys=False");
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            // Every failure here is rewrapped in a plain Exception, so callers lose the original
            // exception type.
            throw new Exception($"Can't access database. Database connection string is empty.\r\n {ex.InnerException?.Message ?? ex.Message}");
        }
    }

    /// <summary>
    /// Checks if the database exists. If not, creates it from the model created in SQlite.
    /// Updates the structure of the database if it doesn't conform.
    /// </summary>
    public Task ValidateDb()
    {
        try
        {
            // The schema check runs under the same lock, so it never overlaps a read or a write.
            _repositoryLock.Wait();

            using var connection = GetConnection(true);
            // The connection is never opened; only the side effects of GetConnection(true) matter.
            return Task.FromResult(true);
        }
        finally
        {
            _repositoryLock.Release();
        }
    }

    /// <summary>
    /// Executes a query to get a single row from the database.
    /// </summary>
    /// <typeparam name="TModel">The type of the model.</typeparam>
    /// <param name="query">The SQL statement.</param>
    /// <param name="parameters">The parameters.</param>
    /// <returns>The result row from the query.</returns>
    public async Task<TModel> GetOneAsync<TModel>(string query, object? parameters = null)
    {
        try
        {
            await _repositoryLock.WaitAsync();

            using var connection = GetConnection();
            await connection.OpenAsync();

            return await connection.QueryFirstOrDefaultAsync<TModel?>(query, parameters);
        }
        finally
        {
            _repositoryLock.Release();
        }
    }

    /// <summary>
    /// Executes a query to get rows from the database.
    /// </summary>
    /// <typeparam name="TModel">The type of the model.</typeparam>
    /// <param name="query">The SQL statement.</param>
    /// <param name="parameters">The parameters.</param>
    /// <returns>The result rows from the query.</returns>
    public async Task<IEnumerable<TModel>> GetManyAsync<TModel>(string query, object? parameters = null)
    {
        try
        {
            await _repositoryLock.WaitAsync();

            using var connection = GetConnection();
            await connection.OpenAsync();

            return await connection.QueryAsync<TModel?>(query, parameters);
        }
        finally
        {
            _repositoryLock.Release();
        }
    }

    /// <summary>
    /// Executes a nonquery command.
    /// </summary>
    /// <param name="query">The sql command that will be executed.</param>
    /// <param name="parameters">The parameters that are setted with the sql statement.</param>
    /// <returns>The number of affected rows.</returns>
    public async Task<int> ExecuteNonQueryAsync(string query, object? parameters = null)
    {
        try
        {
            await _repositoryLock.WaitAsync();

            using var connection = GetConnection();
            await connection.OpenAsync();

            // Returns the count of rows changed, as reported by SQLite.
            return await connection.ExecuteAsync(query, parameters);
        }
        finally
        {
            _repositoryLock.Release();
        }
    }

    /// <summary>
    /// Executes a nonquery command.
    /// </summary>
    /// <param name="query">The sql command that will be executed.</param>
    /// <param name="parameters">The parameters that are setted with the sql statement.</param>
    /// <returns>True if the NonQuery command did something</returns>
    public async Task<bool> ExecuteNonQueryBoolAsync(string query, object? parameters = null)
    {
        try
        {
            await _repositoryLock.WaitAsync();

            using var connection = GetConnection();
            await connection.OpenAsync();

            int row = await connection.ExecuteAsync(query, parameters);

            // Any statement that changes no rows, such as an update with no match, reports false.
            return row >= 1;
        }
        finally
        {
            _repositoryLock.Release();
        }
    }
}
