/*
 * Stores and reads per-box history entries in the SQLite BoxInfoDetails table through the injected
 * ISqLiteRepository, using Dapper DynamicParameters for every query that takes input. Inserts go
 * through CreateAsync, which first calls BoxDetailsCountCheck so that a box is trimmed by at most
 * one oldest entry before each new one is added. Other methods read entries by box or by unsynced
 * action, flag one entry as synced by Id, or delete entries. Every method logs an exception thrown
 * while it builds or starts its query, then rethrows it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using LuggageBox.BasicStructure.Entities;
using LuggageBox.BasicStructure.Enums;
using LuggageBox.BasicStructure.Helpers;
using Serilog;

namespace LuggageBox.BasicStructure.DataAccess.Controller;

public class BoxInfoDetailsDataController
{
    private readonly ISqLiteRepository _sqLiteRepository;
    /// <summary>
    /// Per-box threshold: once a box holds this many entries, BoxDetailsCountCheck deletes that
    /// box's oldest entry.
    /// </summary>
    private const int BoxDetailsMaxCount = 30;
    /// <summary>
    /// Being a property, it is evaluated on each use, so it takes whatever Log.Logger is set to at
    /// that moment and tags events with this class as the source context.
    /// </summary>
    private static ILogger Logger => Log.Logger.ForContext<BoxInfoDetailsDataController>();

    public BoxInfoDetailsDataController(ISqLiteRepository sqLiteRepository)
    {
        _sqLiteRepository = sqLiteRepository;
    }

    public Task<bool> CreateAsync(BoxInfoDetails boxInfoDetails)
    {
        try
        {
            // Waits synchronously for the trim so that it finishes before the insert; with 30 rows
            // for the box, the oldest is deleted and the insert brings the count back to 30. The
            // bool result is not used.
            BoxDetailsCountCheck(boxInfoDetails.BoxId).Wait();
            var parameters = new DynamicParameters();
            // Each call creates a new GUID for the row, so no value on the passed entity sets the
            // stored Id.
            parameters.Add("@Id", Guid.NewGuid().ToString(), DbType.String);
            parameters.Add("@BoxId", boxInfoDetails.BoxId.ToString(), DbType.String);
            parameters.Add("@UserId", boxInfoDetails.UserId.ToString(), DbType.String);
            // The enum is stored by name, which is the form GetByActionNotSync matches against.
            parameters.Add("@Action", boxInfoDetails.Action.ToString(), DbType.String);
            parameters.Add("@Description", boxInfoDetails.Description, DbType.String);
            parameters.Add("@IsSync", boxInfoDetails.IsSync, DbType.Boolean);
            // The timestamp is local time taken at insert, not a value from the entity;
            // BoxDetailsCountCheck orders by this column to find the oldest row.
            parameters.Add("@DateTime", DateTime.Now, DbType.DateTime);
            return _sqLiteRepository.ExecuteNonQueryBoolAsync(
                """

                                        INSERT INTO 
                                            BoxInfoDetails (Id, BoxId, UserId, Action, Description, IsSync, DateTime) 
                                        VALUES 
                                            (@Id, @BoxId, @UserId, @Action, @Description, @IsSync, @DateTime)
                                    
                """, parameters);
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }

    /// <summary>
    /// Returns true without changes while the box is under the threshold; otherwise deletes that
    /// box's single oldest entry and returns the delete's result. Only one row is removed per call,
    /// so a box already above the threshold drops by just one.
    /// </summary>
    public async Task<bool> BoxDetailsCountCheck(Guid boxId)
    {
        try
        {
            var parameters = new DynamicParameters();
            parameters.Add("@BoxId", boxId.ToString(), DbType.String);
            var countResult = await _sqLiteRepository.GetOneAsync<int>(
                """

                                        SELECT COUNT(*) FROM [BoxInfoDetails] WHERE [BoxId] = @BoxId
                                    
                """, parameters);
            if (countResult < BoxDetailsMaxCount)
                return true;

            // Oldest by DateTime ascending; LIMIT 1 picks a single row even if several share the
            // earliest timestamp.
            var selectIdResult = await _sqLiteRepository.GetOneAsync<Guid>(
                """

                                        SELECT [Id] FROM [BoxInfoDetails] WHERE [BoxId] = @BoxId ORDER BY [DateTime] ASC LIMIT 1
                                    
                """, parameters);

            // Reuses the same parameter set, so @BoxId also stays in it alongside the Id chosen
            // for deletion.
            parameters.Add("@DeletedId", selectIdResult.ToString(), DbType.String);
            return await _sqLiteRepository.ExecuteNonQueryBoolAsync(
                """

                                            DELETE FROM [BoxInfoDetails] WHERE [Id] = @DeletedId
                                    
                """, parameters);
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }

    /// <summary>
    /// NOCASE makes the Id comparison ignore letter case, because Ids are stored as GUID text.
    /// </summary>
    public Task<bool> DeleteByIdAsync(Guid boxInfoDetaiId)
    {
        try
        {
            var parameters = new DynamicParameters();
            parameters.Add("@Id", boxInfoDetaiId.ToString(), DbType.String);
            return _sqLiteRepository.ExecuteNonQueryBoolAsync(
                """

                                        DELETE FROM BoxInfoDetails
                                        WHERE Id = @Id COLLATE NOCASE
                                    
                """, parameters);
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }

    /// <summary>
    /// Returns every entry for every box, with no filter or ordering.
    /// </summary>
    public Task<IEnumerable<BoxInfoDetails>> GetAll()
    {
        try
        {
            return _sqLiteRepository.GetManyAsync<BoxInfoDetails>(
                """

                                        SELECT 
                                            *
                                        FROM BoxInfoDetails 
                                    
                """);
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }

    /// <summary>
    /// LEFT JOINs keep each entry of the box even when no matching Boxes or Stacks row exists, in
    /// which case BoxNumber and StackNumber come back null. The case-insensitive comparisons match
    /// GUID text whatever its letter case.
    /// </summary>
    public Task<IEnumerable<BoxInfoDetails>> GetByBoxId(Guid boxId)
    {
        try
        {
            var parameters = new DynamicParameters();
            parameters.Add("@BoxId", boxId.ToString(), DbType.String);
            return _sqLiteRepository.GetManyAsync<BoxInfoDetails>(
                """

                                        SELECT BID.Id, 
                                                BID.BoxId, 
                                                B.Number AS BoxNumber, 
                                                S.Number AS StackNumber,
                                                BID.UserId,
                                                BID.Action,
                                                BID.Description,
                                                BID.IsSync,
                                                BID.DateTime                                                
                                        FROM BoxInfoDetails AS BID
                                        LEFT JOIN Boxes AS B ON B.Id = BID.BoxId COLLATE NOCASE
                                        LEFT JOIN Stacks AS S ON S.Id = B.StackId COLLATE NOCASE
                                        WHERE BoxId = @BoxId COLLATE NOCASE 
                                    
                """, parameters);
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }

    public Task<IEnumerable<BoxInfoDetails>> GetByActionNotSync(List<BoxInfoActions> listBoxInfoActions)
    {
        try
        {
            var parameters = new DynamicParameters();
            // Dapper expands an enumerable parameter used with IN into one parameter per item, so
            // each action name becomes its own value; names match the form CreateAsync stores.
            parameters.Add("@Action", listBoxInfoActions.Select(item => item.ToString()));
            return _sqLiteRepository.GetManyAsync<BoxInfoDetails>(
                """

                                        SELECT 
                                            *
                                        FROM BoxInfoDetails
                                        WHERE Action IN @Action AND IsSync = 0 COLLATE NOCASE
                                    
                """, parameters);
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }

    /// <summary>
    /// Sets IsSync to 1 for the row with this Id, which removes it from later GetByActionNotSync
    /// results.
    /// </summary>
    public Task<bool> MarkedAsSync(Guid id)
    {
        try
        {
            var parameters = new DynamicParameters();
            parameters.Add("@Id", id.ToString(), DbType.String);
            return _sqLiteRepository.ExecuteNonQueryBoolAsync(
                """

                                        UPDATE "BoxInfoDetails"
                                        SET "IsSync"=1
                                        WHERE
                                            Id = @Id
                                    
                """, parameters);
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }

    /// <summary>
    /// Deletes all entries for all boxes.
    /// </summary>
    public Task<bool> RemoveAll()
    {
        try
        {
            return _sqLiteRepository.ExecuteNonQueryBoolAsync(
                """

                                        DELETE FROM BoxInfoDetails
                                    
                """);
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }
}
