using Dapper;
using LuggageBox.BasicStructure.Entities;
using LuggageBox.BasicStructure.Helpers;
using System;
using System.Threading.Tasks;

namespace LuggageBox.BasicStructure.DataAccess.Controller;

/// <summary>
/// Maps StackLightModel rows in the StacksLight table; methods return the repository task
/// unawaited, so only parameter-building errors reach the local catch blocks.
/// </summary>
public class StackLightDataController
{
    private readonly ISqLiteRepository _sqLiteRepository;
    static Serilog.ILogger Logger => Serilog.Log.Logger.ForContext<StackLightDataController>();

    public StackLightDataController(ISqLiteRepository sqLiteRepository)
    {
        _sqLiteRepository = sqLiteRepository;
    }

    /// <summary>
    /// Creates a new stackLight.
    /// </summary>
    /// <param name="model">The stackLight to be inserted.</param>
    /// <returns>True if the stackLight is created.</returns>
    public Task<bool> CreateAsync(StackLightModel model)
    {
        try
        {
            var parameters = new DynamicParameters();
            parameters.Add("@Id", model.Id.ToString());
            // StackId is stored as text like Id, so every StackId filter below binds it the same
            // way.
            parameters.Add("@StackId", model.StackId.ToString());
            parameters.Add("@StartRange", model.StartRange);
            parameters.Add("@EndRange", model.EndRange);
            parameters.Add("@Enabled", model.Enabled);

            var query = @"
                    INSERT INTO StacksLight (
                        Id,
                        StackId,
                        StartRange,
                        EndRange,
                        Enabled) 
                      VALUES (
                        @Id,
                        @StackId,
                        @StartRange,
                        @EndRange,
                        @Enabled)
                    ";

            // A duplicate Id surfaces as an exception from the task, not as false.
            return _sqLiteRepository.ExecuteNonQueryBoolAsync(query, parameters);
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Updates a stackLight.
    /// </summary>
    /// <param name="model">The stackLight model to update.</param>
    /// <returns>True if the stackLight is updated, false otherwise.</returns>
    public Task<bool> UpdateAsync(StackLightModel model)
    {
        try
        {
            var parameters = new DynamicParameters();
            parameters.Add("@Id", model.Id.ToString());
            parameters.Add("@StackId", model.StackId.ToString());
            parameters.Add("@StartRange", model.StartRange);
            parameters.Add("@EndRange", model.EndRange);
            parameters.Add("@Enabled", model.Enabled);

            // Matches on Id and may move the light to another stack; false when no row has this
            // Id.
            var query = @"
                        UPDATE StacksLight 
                        SET StackId = @StackId,
                        StartRange = @StartRange, 
                        EndRange = @EndRange,
                        Enabled = @Enabled
                        Where Id = @Id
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
    /// Updates a stackLight by the stack's id.
    /// </summary>
    /// <param name="model">The stackLight model to update.</param>
    /// <returns>True if the stackLight is updated, false otherwise.</returns>
    public Task<bool> UpdateByStackIdAsync(StackLightModel model)
    {
        try
        {
            // Id is bound but unused by this statement; only StackId selects the rows.
            var parameters = new DynamicParameters();
            parameters.Add("@Id", model.Id.ToString());
            parameters.Add("@StackId", model.StackId.ToString());
            parameters.Add("@StartRange", model.StartRange);
            parameters.Add("@EndRange", model.EndRange);
            parameters.Add("@Enabled", model.Enabled);

            // Every row with this StackId is updated, so if a stack holds several lights they all
            // receive the same range and state.
            var query = @"
                        UPDATE StacksLight 
                        SET StartRange = @StartRange,
                        EndRange = @EndRange,
                        Enabled = @Enabled
                        Where StackId = @StackId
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
    /// Insert or update a stackLight.
    /// </summary>
    /// <param name="model">The stackLight to be inserted or updated.</param>
    /// <returns>True if the stackLight is inserted or updated</returns>
    public Task<bool> InsertOrUpdateAsync(StackLightModel model)
    {
        try
        {
            var parameters = new DynamicParameters();
            parameters.Add("@Id", model.Id.ToString());
            parameters.Add("@StackId", model.StackId.ToString());
            parameters.Add("@StartRange", model.StartRange);
            parameters.Add("@EndRange", model.EndRange);
            parameters.Add("@Enabled", model.Enabled);

            // On an Id conflict the row is overwritten in full, including StackId.
            var query = @"
                        INSERT INTO StacksLight (Id, StackId, StartRange, EndRange, Enabled) 
                        VALUES(@Id, @StackId, @StartRange, @EndRange, @Enabled)
                        ON CONFLICT(Id) DO UPDATE
                        SET StackId = @StackId,
                        StartRange = @StartRange,
                        EndRange = @EndRange,
                        Enabled = @Enabled
                        Where Id = @Id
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
    /// Removes all the existing stackLights. 
    /// </summary>
    /// <returns>True if all stackLights are deleted.</returns>
    public Task<bool> RemoveAll()
    {
        try
        {
            var query = @"
                        DELETE FROM StacksLight
                    ";

            // An already empty table yields false.
            return _sqLiteRepository.ExecuteNonQueryBoolAsync(query, null);
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Deletes one stackLight.
    /// </summary>
    /// <param name="id">The id of the stackLight to delete.</param>
    /// <returns>True if the stackLight is deleted.</returns>
    public Task<bool> DeleteAsync(Guid id)
    {
        try
        {
            var parameters = new DynamicParameters();
            parameters.Add("@Id", id.ToString());

            var query = @"
                        DELETE FROM StacksLight WHERE Id = @Id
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
    /// Deletes the stackLight by the stack's id
    /// </summary>
    /// <param name="stackId">The assigned stack's id</param>
    /// <returns>True if the stackLight is deleted.</returns>
    public Task<bool> DeleteByStackIdAsync(Guid stackId)
    {
        try
        {
            var parameters = new DynamicParameters();
            parameters.Add("@StackId", stackId.ToString());

            // Removes every light bound to the stack; true if at least one went.
            var query = @"
                        DELETE FROM StacksLight WHERE StackId = @StackId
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
    /// Gets one stackLight.
    /// </summary>
    /// <param name="Id">The id of the stackLight to select.</param>
    /// <returns>The stackLight from the database.</returns>
    public Task<StackLightModel> GetByIdAsync(Guid Id)
    {
        try
        {
            var parameters = new DynamicParameters();
            parameters.Add("@Id", Id.ToString());

            var query = @"
                        SELECT * FROM StacksLight WHERE Id = @Id
                    ";

            // Null when no row matches.
            return _sqLiteRepository.GetOneAsync<StackLightModel>(query, parameters);
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Gets one stackLight by the stackId
    /// </summary>
    /// <param name="stackId">The id of the stackLight's stack</param>
    /// <returns>The stackLight from the database.</returns>
    public Task<StackLightModel> GetByStackIdAsync(Guid stackId)
    {
        try
        {
            var parameters = new DynamicParameters();
            parameters.Add("@StackId", stackId.ToString());

            // If a stack has several lights, only the first row SQLite returns is used, in no
            // defined order.
            var query = @"
                        SELECT * FROM StacksLight WHERE StackId = @StackId
                    ";

            return _sqLiteRepository.GetOneAsync<StackLightModel>(query, parameters);
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            throw;
        }
    }
}
