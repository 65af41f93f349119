/*
 * Stores and reads parcel item rows in the SQLite table ParcelItems through an injected
 * repository, one SQL statement per method. Each method fills Dapper DynamicParameters from a
 * ParcelItem or an id, writes Guid values as text, and hands the SQL to the repository, which runs
 * it. Writes report a bool, and reads map columns back to ParcelItem. On a thrown exception each
 * method logs it and rethrows, so callers still see it. The methods do not depend on one another
 * and need no set call order.
 */
using Dapper;
using LuggageBox.BasicStructure.Entities;
using LuggageBox.BasicStructure.Helpers;

namespace LuggageBox.BasicStructure.DataAccess.Controller;

public class ParcelItemDataController
{
    /// <summary>
    /// Repository that runs every statement; this class holds no other state.
    /// </summary>
    private readonly ISqLiteRepository _sqLiteRepository;
    
    /// <summary>
    /// Each read builds a Serilog logger tagged with this class as source context, so log lines can
    /// be filtered to this controller.
    /// </summary>
    private static Serilog.ILogger Logger => Serilog.Log.Logger.ForContext<ParcelItemDataController>();

    public ParcelItemDataController(ISqLiteRepository sqLiteRepository)
    {
        _sqLiteRepository = sqLiteRepository;
    }
    
    /// <summary>
    /// Creates parcelItem
    /// </summary>
    /// <param name="parcelItem"></param>
    /// <returns>true - ok, false - error</returns>
    public Task<bool> CreateAsync(ParcelItem parcelItem)
    {
        try
        {
            var param = new DynamicParameters();
            // Guids are bound as their default text form, such as "0f8fc1b2-…-…", so matches in
            // later queries depend on the column holding the same lowercase hyphenated text.
            param.Add("@Id", parcelItem.Id.ToString());
            param.Add("@ParcelId", parcelItem.ParcelId.ToString());
            param.Add("@StackId", parcelItem.StackId.ToString());
            param.Add("@BoxId", parcelItem.BoxId.ToString());
            // The remaining fields are bound as they are, with no ToString, so their type decides
            // how the provider stores them.
            param.Add("@ParcelItemNumber", parcelItem.ParcelItemNumber);
            param.Add("@CourierCode", parcelItem.CourierCode);
            param.Add("@CancelCode", parcelItem.CancelCode);
            param.Add("@Descriptions", parcelItem.Descriptions);
            param.Add("@Status", parcelItem.Status);
        
            // Plain insert with no conflict clause, so an Id already in the table makes the
            // statement fail rather than overwrite; use InsertOrUpdateAsync when the row may
            // exist.
            var sqlText = @"
                    INSERT INTO ParcelItems 
                        (Id, ParcelId, StackId, BoxId, ParcelItemNumber, CourierCode, CancelCode, Descriptions, Status) 
                    VALUES 
                        (@Id, @ParcelId, @StackId, @BoxId, @ParcelItemNumber, @CourierCode, @CancelCode, @Descriptions, @Status)
                ";
        
            // The task is returned without awaiting; the bool comes from the repository's
            // ExecuteNonQueryBoolAsync.
            return _sqLiteRepository.ExecuteNonQueryBoolAsync(sqlText, param);
        }
        catch (Exception exception)
        {
            // Logs the exception with its message before rethrowing, so the caller still receives
            // the original exception and stack trace.
            Logger.Here().Error(exception, exception.Message);
            throw;
        }
    }

    /// <summary>
    /// Insert Or Update parcelItem
    /// </summary>
    /// <param name="parcelItem"></param>
    /// <returns>true - ok, false - error</returns>
    public Task<bool> InsertOrUpdateAsync(ParcelItem parcelItem)
    {
        try
        {
            var param = new DynamicParameters();
            // Same nine parameters as CreateAsync; the SQL below reuses them both for the insert
            // and for the update branch.
            param.Add("@Id", parcelItem.Id.ToString());
            param.Add("@ParcelId", parcelItem.ParcelId.ToString());
            param.Add("@StackId", parcelItem.StackId.ToString());
            param.Add("@BoxId", parcelItem.BoxId.ToString());
            param.Add("@ParcelItemNumber", parcelItem.ParcelItemNumber);
            param.Add("@CourierCode", parcelItem.CourierCode);
            param.Add("@CancelCode", parcelItem.CancelCode);
            param.Add("@Descriptions", parcelItem.Descriptions);
            param.Add("@Status", parcelItem.Status);
        
            // Upsert: if a row with the same Id exists, SQLite switches to the update branch
            // instead of failing. SQLite accepts ON CONFLICT(Id) only when Id has a primary key or
            // unique index. The trailing WHERE Id = @Id always holds for the conflicting row, so
            // every column except Id is overwritten.
            var sqlText = @"
                    INSERT INTO ParcelItems 
                        (Id, ParcelId, StackId, BoxId, ParcelItemNumber, CourierCode, CancelCode, Descriptions, Status) 
                    VALUES 
                        (@Id, @ParcelId, @StackId, @BoxId, @ParcelItemNumber, @CourierCode, @CancelCode, @Descriptions, @Status)
                    ON CONFLICT(Id) 
                    DO UPDATE SET 
                        ParcelId = @ParcelId,
                        StackId = @StackId, 
                        BoxId = @BoxId,
                        ParcelItemNumber = @ParcelItemNumber,
                        CourierCode = @CourierCode,
                        CancelCode = @CancelCode,
                        Descriptions = @Descriptions,
                        Status = @Status
                    WHERE Id = @Id
                ";
        
            return _sqLiteRepository.ExecuteNonQueryBoolAsync(sqlText, param);
        }
        catch (Exception exception)
        {
            Logger.Here().Error(exception, exception.Message);
            throw;
        }
    }

    /// <summary>
    /// Returns all items by parcelId
    /// </summary>
    /// <param name="parcelId">parcelId</param>
    /// <returns>IEnumerable<ParcelItem> value</returns>
    public Task<IEnumerable<ParcelItem>> GetByParcelIdAsync(Guid parcelId)
    {
        try
        {
            var param = new DynamicParameters();
            // Filters by the parent parcel's id in the same text form it was written with.
            param.Add("@ParcelId", parcelId.ToString());
        
            var sqlText = @"
                    SELECT * FROM ParcelItems 
                    WHERE ParcelId=$ParcelId
                ";
        
            // Maps each matching row to a ParcelItem; a parcel with several items yields several
            // elements.
            return _sqLiteRepository.GetManyAsync<ParcelItem>(sqlText, param);
        }
        catch (Exception exception)
        {
            Logger.Here().Error(exception, exception.Message);
            throw;
        }
    }
    
    public Task<ParcelItem> GetByBoxId(Guid boxId)
    {
        try
        {
            var param = new DynamicParameters();
            // BoxId is matched as text, as in CreateAsync.
            param.Add("@BoxId", boxId.ToString());
        
            var sqlText = @"
                    SELECT * FROM ParcelItems 
                    WHERE BoxId=$BoxId
                ";
        
            // Asks the repository for a single mapped row for this box.
            return _sqLiteRepository.GetOneAsync<ParcelItem>(sqlText, param);
        }
        catch (Exception exception)
        {
            Logger.Here().Error(exception, exception.Message);
            throw;
        }
    }

    /// <summary>
    /// Deletes item by parcelItemId
    /// </summary>
    /// <param name="parcelItemId">parcelItemId</param>
    /// <returns>true - ok, false - error</returns>
    public Task<bool> DeleteById(Guid parcelItemId)
    {
        try
        {
            var param = new DynamicParameters();
            // Deletes at most the one row whose Id text equals this value; an unknown id deletes
            // nothing.
            param.Add("@Id", parcelItemId.ToString());
        
            var sqlText = @"
                    DELETE FROM ParcelItems 
                    WHERE Id = $Id
                ";
        
            return _sqLiteRepository.ExecuteNonQueryBoolAsync(sqlText, param);
        }
        catch (Exception exception)
        {
            Logger.Here().Error(exception, exception.Message);
            throw;
        }
    }

    /// <summary>
    /// Deletes all items by parcelId
    /// </summary>
    /// <param name="parcelId">parcelId</param>
    /// <returns>true - ok, false - error</returns>
    public Task<bool> DeleteByParcelId(Guid parcelId)
    {
        try
        {
            var param = new DynamicParameters();
            // Deletes every item row of the parcel in one statement, for example all three rows of
            // a three-item parcel.
            param.Add("@ParcelId", parcelId.ToString());
        
            var sqlText = @"
                    DELETE FROM ParcelItems 
                    WHERE ParcelId = $ParcelId
                ";
        
            return _sqLiteRepository.ExecuteNonQueryBoolAsync(sqlText, param);
        }
        catch (Exception exception)
        {
            Logger.Here().Error(exception, exception.Message);
            throw;
        }
    }
    
    /// <summary>
    /// Updates parcelItem
    /// </summary>
    /// <param name="parcelItem"></param>
    /// <returns>true - ok, false - error</returns>
    public Task<bool> UpdateAsync(ParcelItem parcelItem)
    {
        try
        {
            var param = new DynamicParameters();
            // Binds all columns, so the update below overwrites every field of the stored row with
            // the values in parcelItem.
            param.Add("@Id", parcelItem.Id.ToString());
            param.Add("@ParcelId", parcelItem.ParcelId.ToString());
            param.Add("@StackId", parcelItem.StackId.ToString());
            param.Add("@BoxId", parcelItem.BoxId.ToString());
            param.Add("@ParcelItemNumber", parcelItem.ParcelItemNumber);
            param.Add("@CourierCode", parcelItem.CourierCode);
            param.Add("@CancelCode", parcelItem.CancelCode);
            param.Add("@Descriptions", parcelItem.Descriptions);
            param.Add("@Status", parcelItem.Status);
        
            // Only updates; if no row has this Id, nothing changes and no row is inserted.
            var sqlText = @"
                    UPDATE ParcelItems SET 
                        ParcelId = @ParcelId,
                        StackId = @StackId, 
                        BoxId = @BoxId,
                        ParcelItemNumber = @ParcelItemNumber,
                        CourierCode = @CourierCode,
                        CancelCode = @CancelCode,
                        Descriptions = @Descriptions,
                        Status = @Status
                    WHERE Id = @Id
                ";
        
            return _sqLiteRepository.ExecuteNonQueryBoolAsync(sqlText, param);
        }
        catch (Exception exception)
        {
            Logger.Here().Error(exception, exception.Message);
            throw;
        }
    }
}
