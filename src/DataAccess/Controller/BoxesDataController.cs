/*
 * Maps box records to and from the SQLite Boxes table with hand-written SQL run through Dapper
 * parameters and an injected repository. Each method builds its SQL text and a DynamicParameters
 * set, then hands both to the repository and returns that repository task as is. Guids are bound
 * as their string form, and enums as their integer values. Reads map rows onto BoxBase, or onto
 * BoxBaseExt when a usage total is added. Deletion also touches the Locks table, and the
 * enabled-box query reads Locks and BoxClientStatistic. No state is kept beyond the repository
 * reference.
 */
using Dapper;

using LuggageBox.BasicStructure.Entities;
using LuggageBox.BasicStructure.Entities.Enums;
using LuggageBox.BasicStructure.Helpers;

using Serilog;

using System.Data;

namespace LuggageBox.BasicStructure.DataAccess.Controller;

/// <summary>
/// Every method wraps its work in the same try/catch, which logs through the class logger and
/// rethrows. The task is returned without await, so the catch only sees exceptions raised while the
/// SQL and parameters are built or the repository call starts; failures inside the returned task
/// reach the caller without passing through it.
/// </summary>
public class BoxesDataController
{
    /// <summary>
    /// Injected through the constructor; every query in this class runs through it.
    /// </summary>
    private readonly ISqLiteRepository _sqLiteRepository;

    /// <summary>
    /// Built on each access from the global Serilog logger, so it picks up whatever logger is
    /// configured at the time, tagged with this class as source context.
    /// </summary>
    private static ILogger Logger => Log.Logger.ForContext<BoxesDataController>();

    public BoxesDataController(ISqLiteRepository sqLiteRepository)
    {
        _sqLiteRepository = sqLiteRepository;
    }

    /// <summary>
    /// Inserts a new row from every stored field of the model; a row whose Id already exists is not
    /// replaced here, see InsertOrUpdateAsync for that.
    /// </summary>
    public Task<bool> CreateAsync(BoxBase model)
    {
        try
        {
            var sqlQuery = @"
                        INSERT INTO Boxes (Id, Number, StackId, Size, Width, OrderBy, Disable, IsMaster, Status, Type, DesireTemperature, OpenTime) 
                        VALUES (@Id, @Number, @StackId, @Size, @Width, @OrderBy, @Disable, @IsMaster, @Status, @Type, @DesireTemperature, @OpenTime)
                    ";

            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@Id", model.Id.ToString());
            dynamicParameters.Add("@Number", model.Number);
            // An empty Guid is bound as NULL rather than as an all-zero string, so a box without a
            // stack has no StackId value at all.
            dynamicParameters.Add("@StackId", model.StackId == Guid.Empty ? null : model.StackId.ToString());
            // Enums are stored as their integer values, so reading them back depends on BoxBase
            // mapping those integers to the same enum.
            dynamicParameters.Add("@Type", (int)model.Type);
            dynamicParameters.Add("@Size", model.Size);
            dynamicParameters.Add("@Width", model.Width);
            dynamicParameters.Add("@OrderBy", model.OrderBy);
            dynamicParameters.Add("@Disable", model.Disable);
            dynamicParameters.Add("@IsMaster", model.IsMaster);
            dynamicParameters.Add("@Status", (int)model.Status);
            dynamicParameters.Add("@DesireTemperature", model.DesireTemperature);
            dynamicParameters.Add("@OpenTime", model.OpenTime);

            return _sqLiteRepository.ExecuteNonQueryBoolAsync(sqlQuery, dynamicParameters);
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Overwrites every column except Id for the row whose Id matches the model's; if no row has
    /// that Id, nothing changes.
    /// </summary>
    public Task<bool> UpdateAsync(BoxBase model)
    {
        try
        {
            var sqlQuery = @"
                        UPDATE Boxes 
                        SET Number = @Number,
                        StackId = @StackId, 
                        Type = @Type,
                        Size = @Size,
                        Width = @Width,
                        OrderBy = @OrderBy,
                        Disable = @Disable,
                        IsMaster = @IsMaster,
                        Status = @Status,
                        DesireTemperature = @DesireTemperature,
                        OpenTime = @OpenTime
                        Where Id = @Id
                    ";

            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@Id", model.Id.ToString());
            dynamicParameters.Add("@Number", model.Number);
            // Dapper binds by name, so adding Width before StackId here has no effect on which
            // column gets which value.
            dynamicParameters.Add("@Width", model.Width);
            dynamicParameters.Add("@StackId", model.StackId == Guid.Empty ? null : model.StackId.ToString());
            dynamicParameters.Add("@Type", (int)model.Type);
            dynamicParameters.Add("@Size", model.Size);
            dynamicParameters.Add("@OrderBy", model.OrderBy);
            dynamicParameters.Add("@Disable", model.Disable);
            dynamicParameters.Add("@IsMaster", model.IsMaster);
            dynamicParameters.Add("@Status", (int)model.Status);
            dynamicParameters.Add("@DesireTemperature", model.DesireTemperature);
            dynamicParameters.Add("@OpenTime", model.OpenTime);

            return _sqLiteRepository.ExecuteNonQueryBoolAsync(sqlQuery, dynamicParameters);
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Upsert on Id: inserts the row, or, when a row with the same Id exists, updates all other
    /// columns with the same values. ON CONFLICT(Id) needs a unique or primary key constraint on Id
    /// in the table.
    /// </summary>
    public Task<bool> InsertOrUpdateAsync(BoxBase model)
    {
        try
        {
            // The WHERE in the DO UPDATE branch compares against the conflicting row, whose Id
            // equals @Id by definition, so it does not hold back the update.
            var sqlQuery = @"
                        INSERT INTO Boxes (Id, Number, StackId, Type, Size, Width, DesireTemperature, OpenTime, Disable, OrderBy, IsMaster, Status)
                        VALUES(@Id, @Number, @StackId, @Type, @Size, @Width, @DesireTemperature, @OpenTime, @Disable, @OrderBy, @IsMaster, @Status)
                        ON CONFLICT(Id) DO UPDATE 
                        SET Number = @Number,
                        StackId = @StackId, 
                        Type = @Type,
                        Size = @Size,
                        Width = @Width,    
                        OrderBy = @OrderBy,
                        Disable = @Disable,
                        IsMaster = @IsMaster,
                        Status = @Status,
                        DesireTemperature = @DesireTemperature,
                        OpenTime = @OpenTime
                        Where Id = @Id
                    ";

            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@Id", model.Id.ToString());
            dynamicParameters.Add("@Number", model.Number);
            dynamicParameters.Add("@StackId", model.StackId == Guid.Empty ? null : model.StackId.ToString());
            dynamicParameters.Add("@Type", (int)model.Type);
            dynamicParameters.Add("@Size", model.Size);
            dynamicParameters.Add("@Width", model.Width);
            dynamicParameters.Add("@OrderBy", model.OrderBy);
            dynamicParameters.Add("@Disable", model.Disable);
            dynamicParameters.Add("@IsMaster", model.IsMaster);
            dynamicParameters.Add("@Status", (int)model.Status);
            dynamicParameters.Add("@DesireTemperature", model.DesireTemperature);
            dynamicParameters.Add("@OpenTime", model.OpenTime);

            return _sqLiteRepository.ExecuteNonQueryBoolAsync(sqlQuery, dynamicParameters);
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Overload that changes only Status and leaves every other column as it is.
    /// </summary>
    public Task<bool> UpdateAsync(Guid boxId, BoxStatus boxStatus)
    {
        try
        {

            var sqlQuery = @"
                        UPDATE Boxes 
                        SET Status = @Status
                        Where Id = @Id
                    ";

            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@Id", boxId.ToString());
            dynamicParameters.Add("@Status", (int)boxStatus);

            return _sqLiteRepository.ExecuteNonQueryBoolAsync(sqlQuery, dynamicParameters);
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Deletes every box in the given stack. Unlike GetByStackIdAsync it has no COLLATE NOCASE, so
    /// the match follows the column's own collation.
    /// </summary>
    public Task<bool> RemoveByStackId(Guid stackId)
    {
        try
        {
            var sqlQuery = @"
                        DELETE
                        FROM Boxes
                        WHERE StackId = @StackId
                    ";

            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@StackId", stackId.ToString());

            return _sqLiteRepository.ExecuteNonQueryBoolAsync(sqlQuery, dynamicParameters);
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Deletes every box row with no filter. Locks rows that point at those boxes are left as they
    /// are, unlike in DeleteAsync.
    /// </summary>
    public Task<bool> RemoveAll()
    {
        try
        {
            // The interpolated string has no placeholders, so the text is fixed and no parameters
            // are passed.
            var sqlQuery = $@"
                        DELETE FROM Boxes
                    ";

            return _sqLiteRepository.ExecuteNonQueryBoolAsync(sqlQuery);
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Runs two statements with one parameter set: first every lock pointing at the box is unlinked
    /// by setting its BoxId to NULL, then the box row is removed. Unlinking first means no Locks
    /// row is left pointing at a deleted box. Whether both statements share one transaction is up
    /// to the repository.
    /// </summary>
    public Task<bool> DeleteAsync(Guid boxId)
    {
        try
        {
            var sqlQuery = @"
                        UPDATE Locks 
                        SET BoxId = NULL
                        WHERE BoxId = @Id;
                        DELETE FROM Boxes WHERE Id = @Id
                    ";

            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@Id", boxId.ToString());

            return _sqLiteRepository.ExecuteNonQueryBoolAsync(sqlQuery, dynamicParameters);
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Returns every box, including master and disabled ones.
    /// </summary>
    public Task<IEnumerable<BoxBase>> GetAllAsync()
    {
        try
        {
            var sqlQuery = @"
                        SELECT * FROM Boxes
                    ";

            return _sqLiteRepository.GetManyAsync<BoxBase>(sqlQuery);
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            throw;
        }
    }

    /// <summary>
    /// COLLATE NOCASE makes the match ignore letter case, so a stored StackId in upper case still
    /// matches the lower-case text that Guid.ToString produces.
    /// </summary>
    public Task<IEnumerable<BoxBase>> GetByStackIdAsync(Guid stakId)
    {
        try
        {
            var sqlQuery = @"
                        SELECT B.*	                                                   
                        FROM Boxes AS B
                        WHERE StackId = @StackId COLLATE NOCASE 
                    ";

            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@StackId", stakId.ToString());

            return _sqLiteRepository.GetManyAsync<BoxBase>(sqlQuery, dynamicParameters);
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            throw;
        }
    }
    /// <summary>
    /// Same as GetAllAsync but leaves out master boxes (IsMaster = 0); disabled boxes are still
    /// included.
    /// </summary>
    public Task<IEnumerable<BoxBase>> GetAllWithoutMasterAsync()
    {
        try
        {
            var sqlQuery = @"
                        SELECT * FROM Boxes WHERE IsMaster = 0
                    ";

            return _sqLiteRepository.GetManyAsync<BoxBase>(sqlQuery);
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            throw;
        }
    }


    /// <summary>
    /// Case-insensitive Id match; GetOneAsync maps a single row onto BoxBase.
    /// </summary>
    public Task<BoxBase> GetByIdAsync(Guid boxId)
    {
        try
        {
            var sqlQuery = @"
                        SELECT *
                        FROM Boxes AS B
                        WHERE Id = @Id COLLATE NOCASE
                    ";

            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@Id", boxId.ToString());

            return _sqLiteRepository.GetOneAsync<BoxBase>(sqlQuery, dynamicParameters);
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            throw;
        }
    }

    /// <summary>
    /// The box number is bound as its decimal text, for example 12 becomes "12", and compared with
    /// NOCASE collation.
    /// </summary>
    public Task<BoxBase> GetByNumberAsync(int boxNumber)
    {
        try
        {
            var sqlQuery = @"
                        SELECT *
                        FROM Boxes AS B
                        WHERE Number = @BoxNumber COLLATE NOCASE
                    ";

            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@BoxNumber", boxNumber.ToString());

            return _sqLiteRepository.GetOneAsync<BoxBase>(sqlQuery, dynamicParameters);
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Returns boxes that are not disabled, not master and linked to at least one lock, each with
    /// its total QuantityOfUse from BoxClientStatistic.
    /// </summary>
    public Task<IEnumerable<BoxBaseExt>> GetAllEnabledAsync()
    {
        try
        {
            // The INNER JOIN gives one row per lock, and DISTINCT folds those identical rows back
            // to one per box. IFNULL turns "no statistics" into 0. Example: a box with two locks
            // and statistic rows of 3 and 4 yields one row with QuantityOfUse 7; a box with no
            // statistics yields 0.
            var sqlQuery = @"
                        SELECT DISTINCT B.*, 
                        IFNULL((SELECT SUM(QuantityOfUse)
	                        FROM BoxClientStatistic as BCS
	                        WHERE BCS.BoxId = B.Id
	                        GROUP BY BCS.BoxId ), 0) QuantityOfUse
                        FROM Boxes as B
                        INNER JOIN Locks as L on L.BoxId = B.Id
                        WHERE B.Disable = 0 AND B.IsMaster = 0
                    ";

            return _sqLiteRepository.GetManyAsync<BoxBaseExt>(sqlQuery);
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            throw;
        }
    }
   
    /// <summary>
    /// Finds the box that the given lock points to; LIMIT 1 keeps at most one row.
    /// </summary>
    public Task<BoxBase> GetByLockIdAsync(Guid lockId)
    {
        try
        {
            var sqlQuery = @"
                        SELECT B.* 
                        FROM Boxes as B
                        INNER JOIN Locks as L on L.BoxId = B.Id AND L.Id = @LockId COLLATE NOCASE
                        LIMIT 1
                    ";

            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@LockId", lockId.ToString());

            return _sqLiteRepository.GetOneAsync<BoxBase>(sqlQuery, dynamicParameters);
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Sets only the Disable flag; the default of true disables the box, and passing false enables
    /// it again.
    /// </summary>
    public Task<bool> SetDisableAsync(Guid boxId, bool isDisable = true)
    {
        try
        {
            var sqlQuery = @"
                        UPDATE Boxes
                        SET Disable = @Disable
                        WHERE Id = @Id
                    ";

            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@Id", boxId.ToString());
            dynamicParameters.Add("@Disable", isDisable);

            return _sqLiteRepository.ExecuteNonQueryBoolAsync(sqlQuery, dynamicParameters);
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            throw;
        }
    }
}
