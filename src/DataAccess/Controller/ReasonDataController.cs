using Dapper;
using LuggageBox.BasicStructure.Entities;
using LuggageBox.BasicStructure.Enums;
using LuggageBox.BasicStructure.Helpers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LuggageBox.BasicStructure.DataAccess.Controller;

/// <summary>
/// Thin wrapper over the shared repository that maps Reason rows to SQL; every method builds its
/// SQL and parameters, then hands off without awaiting.
/// </summary>
public class ReasonDataController
{
    private readonly ISqLiteRepository _sqLiteRepository;
    static Serilog.ILogger Logger => Serilog.Log.Logger.ForContext<ReasonDataController>();

    public ReasonDataController(ISqLiteRepository sqLiteRepository)
    {
        _sqLiteRepository = sqLiteRepository;
    }

    /// <summary>
    /// Creates a new reason.
    /// </summary>
    /// <param name="reason">The reason to be inserted.</param>
    /// <returns>True if the reason is created.</returns>
    public Task<bool> CreateAsync(Reason reason)
    {
        // This catch only sees errors raised while building the parameters; failures inside the
        // database call arrive through the returned task and are not logged here.
        try
        {
            var parameters = new DynamicParameters();
            // Ids are bound as strings, so lookups and deletes elsewhere must also pass
            // Guid.ToString() to match the stored text.
            parameters.Add("@Id", reason.Id.ToString());
            parameters.Add("@Title", reason.Title);
            parameters.Add("@Type", reason.Type);

            var query = @"
                    INSERT INTO Reasons 
                        (Id, Title, Type) 
                    VALUES 
                        (@Id, @Title, @Type)
                ";

            // Returns false only when no row was inserted; a duplicate Id surfaces as an exception
            // from the task, not as false.
            return _sqLiteRepository.ExecuteNonQueryBoolAsync(query, parameters);
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Insert or update a reason.
    /// </summary>
    /// <param name="reason">The reason to be inserted or updated.</param>
    /// <returns>True if the reason is inserted or updated</returns>
    public Task<bool> InsertOrUpdateAsync(Reason reason)
    {
        try
        {
            var parameters = new DynamicParameters();
            parameters.Add("@Id", reason.Id.ToString());
            parameters.Add("@Title", reason.Title);
            parameters.Add("@Type", reason.Type);

            // The WHERE clause in the update branch compares against the same Id that caused the
            // conflict, so it never filters anything out.
            var query = @"
                    INSERT INTO Reasons 
                        (Id, Title, Type) 
                    VALUES 
                        (@Id, @Title, @Type)
                    ON CONFLICT(Id) 
                    DO UPDATE SET 
                        Title = @Title,
                        Type = @Type
                    WHERE Id = @Id
                ";

            return _sqLiteRepository.ExecuteNonQueryBoolAsync(query, parameters);
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Retrieves all reasons.
    /// </summary>
    /// <returns>The list of all reasons.</returns>
    public Task<IEnumerable<Reason>> GetAllAsync()
    {
        try
        {
            // SELECT * relies on column names matching Reason property names for Dapper's mapping.
            var query = @"
                    SELECT * 
                    FROM Reasons;
                ";
            return _sqLiteRepository.GetManyAsync<Reason>(query);
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Gets one reason.
    /// </summary>
    /// <param name="reasonId">The id of the reason to retrieve.</param>
    /// <returns>The reason with the correct id, null otherwise.</returns>
    public Task<Reason> GetByIdAsync(Guid reasonId)
    {
        try
        {
            // The SQL uses $Id while the parameter is added as @Id; both prefixes name the same
            // parameter in SQLite.
            var query = @"
                    SELECT * 
                    FROM Reasons 
                    WHERE Id=$Id;
                ";
            var parameter = new DynamicParameters();
            parameter.Add("@Id", reasonId.ToString());
            // Yields the default value, null for a class, when no row has this Id.
            return _sqLiteRepository.GetOneAsync<Reason>(query, parameter);
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Retrieves all reasons of a specific type.
    /// </summary>
    /// <param name="type">The desired reason's type.</param>
    /// <returns>The list of the reasons of the specified type.</returns>
    public Task<IEnumerable<Reason>> GetAllByTypeAsync(ReasonType type)
    {
        try
        {
            var query = @"
                    SELECT * 
                    FROM Reasons 
                    WHERE Type=$Type;
                ";
            var parameter = new DynamicParameters();
            // The enum is bound as-is, so the match depends on how Dapper and SQLite store the
            // enum value written by CreateAsync.
            parameter.Add("@Type", type);
            return _sqLiteRepository.GetManyAsync<Reason>(query, parameter);
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Deletes one reason.
    /// </summary>
    /// <param name="id">The key of the reason to delete.</param>
    /// <returns>True if the reason is deleted.</returns>
    public Task<bool> DeleteById(Guid id)
    {
        try
        {
            var query = @"
                    DELETE 
                    FROM Reasons 
                    WHERE Id = $Id;
                ";
            var parameters = new DynamicParameters();
            parameters.Add("@Id", id.ToString());
            // False when no row had this Id.
            return _sqLiteRepository.ExecuteNonQueryBoolAsync(query, parameters);
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Deletes all the reasons.
    /// </summary>
    /// <returns>True if all the reasons are deleted.</returns>
    public Task<bool> DeleteAll()
    {
        try
        {
            var query = @"
                    DELETE 
                    FROM Reasons;
                ";
            // On an empty table nothing is deleted, so this yields false even though the table
            // ends up empty.
            return _sqLiteRepository.ExecuteNonQueryBoolAsync(query);
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            throw;
        }
    }
}
