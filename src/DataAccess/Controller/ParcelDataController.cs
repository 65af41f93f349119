/*
 * Stores and reads Parcel records in a SQLite database through an injected repository, building
 * Dapper parameter sets and SQL text for each operation. Every method follows one pattern: it
 * fills DynamicParameters from its arguments, hands the SQL to the repository and returns the
 * repository's task without awaiting it, so the caller awaits the database work. Parcel Ids are
 * stored as Guid text, and ParcelItems and ChangedParcels rows refer to parcels by that same text.
 * The delete methods clear those referring tables before Parcels. Exceptions raised while
 * preparing a call are logged and rethrown.
 */
using Dapper;

using LuggageBox.BasicStructure.Entities;
using LuggageBox.BasicStructure.Enums;
using LuggageBox.BasicStructure.Helpers;

using Serilog;

namespace LuggageBox.BasicStructure.DataAccess.Controller;

public class ParcelDataController
{
    private readonly ISqLiteRepository _sqLiteRepository;

    /// <summary>
    /// Built from the global Log.Logger on each access, so a logger configured after this class
    /// loads is still picked up.
    /// </summary>
    private static ILogger Logger => Log.Logger.ForContext<ParcelDataController>();

    public ParcelDataController(ISqLiteRepository sqLiteRepository)
    {
        _sqLiteRepository = sqLiteRepository;
    }

    public Task<bool> CreateAsync(Parcel parcel)
    {
        // Because the task is returned rather than awaited, this catch only sees exceptions thrown
        // before the repository hands back its task. Failures inside the task reach the caller
        // without being logged here.
        try
        {
            var parametrs = new DynamicParameters();
            // The Guid is passed as its string form, so later lookups must pass the same ToString
            // text to match this row.
            parametrs.Add("@Id", parcel.Id.ToString());
            parametrs.Add("@ParcelNumber", parcel.ParcelNumber);
            parametrs.Add("@CustomerCode", parcel.CustomerCode);
            parametrs.Add("@StartDeliveryAt", parcel.StartDeliveryAt);
            parametrs.Add("@EndDeliveryAt", parcel.EndDeliveryAt);
            parametrs.Add("@CreatedAt", parcel.CreatedAt);
            parametrs.Add("@UpdatedAt", parcel.UpdatedAt);

            // A plain insert with no conflict clause. If a row with this Id already exists, the
            // statement does not overwrite it.
            return _sqLiteRepository.ExecuteNonQueryBoolAsync
            ($@"
                    INSERT INTO Parcels 
                        (Id, ParcelNumber, CustomerCode, StartDeliveryAt, EndDeliveryAt, CreatedAt, UpdatedAt) 
                    VALUES 
                        (@Id, @ParcelNumber, @CustomerCode,@StartDeliveryAt, @EndDeliveryAt, @CreatedAt, @UpdatedAt)
                ",
                    parametrs);
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }

    public Task<bool> InsertOrUpdateAsync(Parcel parcel)
    {
        try
        {
            var parametrs = new DynamicParameters();
            parametrs.Add("@Id", parcel.Id.ToString());
            parametrs.Add("@ParcelNumber", parcel.ParcelNumber);
            parametrs.Add("@CustomerCode", parcel.CustomerCode);
            parametrs.Add("@StartDeliveryAt", parcel.StartDeliveryAt);
            parametrs.Add("@EndDeliveryAt", parcel.EndDeliveryAt);
            parametrs.Add("@CreatedAt", parcel.CreatedAt);
            parametrs.Add("@UpdatedAt", parcel.UpdatedAt);

            // Upsert keyed on Id. A new Id inserts a row, while an existing Id overwrites every
            // other column with the values from parcel, including CreatedAt. The ON CONFLICT(Id)
            // target requires Id to be unique in Parcels.
            return _sqLiteRepository.ExecuteNonQueryBoolAsync
            ($@"
                    INSERT INTO Parcels 
                        (Id, ParcelNumber, CustomerCode, StartDeliveryAt, EndDeliveryAt, CreatedAt, UpdatedAt) 
                    VALUES 
                        (@Id, @ParcelNumber, @CustomerCode,@StartDeliveryAt, @EndDeliveryAt, @CreatedAt, @UpdatedAt)
                    ON CONFLICT(Id) 
                    DO UPDATE SET 
                        ParcelNumber = @ParcelNumber,
                        CustomerCode = @CustomerCode,
                        StartDeliveryAt = @StartDeliveryAt, 
                        EndDeliveryAt = @EndDeliveryAt,
                        CreatedAt = @CreatedAt,
                        UpdatedAt = @UpdatedAt
                    WHERE Id = @Id
                ",
                    parametrs);
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }

    public Task<bool> UpdateAsync(Parcel parcel)
    {
        try
        {
            var parametrs = new DynamicParameters();
            parametrs.Add("@Id", parcel.Id.ToString());
            parametrs.Add("@ParcelNumber", parcel.ParcelNumber);
            parametrs.Add("@CustomerCode", parcel.CustomerCode);
            parametrs.Add("@StartDeliveryAt", parcel.StartDeliveryAt);
            parametrs.Add("@EndDeliveryAt", parcel.EndDeliveryAt);
            parametrs.Add("@CreatedAt", parcel.CreatedAt);
            parametrs.Add("@UpdatedAt", parcel.UpdatedAt);

            string query = $@"
                    UPDATE Parcels 
                    SET 
                        ParcelNumber = @ParcelNumber,
                        CustomerCode = @CustomerCode,
                        StartDeliveryAt = @StartDeliveryAt, 
                        EndDeliveryAt = @EndDeliveryAt,
                        CreatedAt = @CreatedAt,
                        UpdatedAt = @UpdatedAt
                    WHERE Id = @Id
                ";

            // When no row has parcel.Id, the UPDATE changes nothing, and the repository decides
            // which bool comes back in that case.
            return _sqLiteRepository.ExecuteNonQueryBoolAsync(query,
                    parametrs);
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }

    public Task<IEnumerable<Parcel>> GetAllAsync()
    {
        try
        {
            var query = $@"
                    SELECT * FROM Parcels;
                ";

            // Reads every row with no filter or ORDER BY, so rows come back in whatever order
            // SQLite yields them.
            return _sqLiteRepository.GetManyAsync<Parcel>(query);
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }

    public Task<Parcel?> GetParcelByBoxIdAsync(Guid boxId)
    {
        try
        {
            var parametrs = new DynamicParameters();
            parametrs.Add("@BoxId", boxId.ToString());

            // The inner query maps a box to its parcel through ParcelItems. If several items share
            // the BoxId, SQLite uses the first row the subquery yields. If none match, the
            // comparison is against NULL and no parcel is returned.
            string query = $@"
                    SELECT 
	                    p.* 
                    FROM Parcels p 
                    WHERE P.Id=(SELECT 
		 		                    pli.ParcelId 
			                    FROM ParcelItems pli
			                    WHERE BoxId=$BoxId)
                ";

            return _sqLiteRepository.GetOneAsync<Parcel>(query, parametrs);
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }

    public Task<bool> DeleteParcelByIdAsync(Guid parcelId)
    {
        try
        {
            var parametrs = new DynamicParameters();
            parametrs.Add("@Id", parcelId.ToString());

            // Three statements run in one call and remove the rows that point at the parcel before
            // the parcel itself. This leaves no ChangedParcels or ParcelItems row naming a deleted
            // Id.
            return _sqLiteRepository.ExecuteNonQueryBoolAsync
            ($@"
                    DELETE FROM ChangedParcels WHERE ParcelId = @Id;
                    DELETE FROM ParcelItems WHERE ParcelId = @Id;
                    DELETE FROM Parcels WHERE Id = @Id;
                ",
                    parametrs);
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }

    public Task<bool> DeleteFinishedParcels()
    {
        try
        {
            // Enum values are written into the SQL as integer literals rather than as parameters,
            // so Canceled and Received appear as their numeric values in both WHERE clauses. Items
            // are deleted first, then parcels, both filtered on the same two statuses.
            string query = $@"
                    DELETE FROM ParcelItems 
                    WHERE Status={(int)ParcelItemStatusEnum.Canceled} OR 
                          Status={(int)ParcelItemStatusEnum.Received};
                    DELETE FROM Parcels WHERE 
                          Status={(int)ParcelItemStatusEnum.Canceled} OR 
                          Status={(int)ParcelItemStatusEnum.Received};
                ";

            return _sqLiteRepository.ExecuteNonQueryBoolAsync(query);
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }

    public Task<bool> DeleteNotChangedParcelsAsync()
    {
        try
        {
            // Keeps only the parcels listed in ChangedParcels, together with their items, and
            // deletes everything else. Items go first, then parcels, using the same rule. If
            // ChangedParcels is empty, every item and parcel is deleted. If any ParcelId in it is
            // NULL, NOT IN matches nothing and no rows are removed.
            string query = $@"
                    DELETE 
                    FROM ParcelItems
                    WHERE ParcelId 
                    NOT IN (SELECT cp.ParcelId FROM ChangedParcels cp);

                    DELETE 
                    FROM Parcels 
                    WHERE Id 
                    NOT IN (SELECT cp.ParcelId FROM ChangedParcels cp);
                ";

            return _sqLiteRepository.ExecuteNonQueryBoolAsync(query);
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }

    public Task<Parcel?> GetParcelByCustomerCodeAsync(string customerCode)
    {
        try
        {
            var parametrs = new DynamicParameters();
            parametrs.Add("@CustomerCode", customerCode);

            // Matches the exact CustomerCode text. If several parcels share the code, GetOneAsync
            // decides which one is returned, if any.
            string query = $@"
                    SELECT 
                           * 
                    FROM Parcels 
                    WHERE CustomerCode=$CustomerCode;
                ";

            return _sqLiteRepository.GetOneAsync<Parcel>(query, parametrs);
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }
}
