/*
 * Records and reads which parcels have unsynced changes, using a ChangedParcels table that is
 * reached only through ISqLiteRepository with Dapper parameters. Each write method copies a
 * ChangedParcelModel into named parameters and runs one SQL statement. GetAllParcelsAsync joins
 * the table back to Parcels to list the parcels that still need syncing. Every method returns the
 * repository task without awaiting it. For that reason the surrounding catch logs and rethrows
 * only the exceptions raised before the task is returned, while failures during execution reach
 * the caller at its own await.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dapper;
using LuggageBox.BasicStructure.Entities;
using Serilog;
using LuggageBox.BasicStructure.Helpers;

namespace LuggageBox.BasicStructure.DataAccess.Controller
{
    public class ChangedParcelsDataController
    {
        private readonly ISqLiteRepository _sqLiteRepository;
        
        /// <summary>
        /// The logger is rebuilt from the static Log.Logger on every access, so a logger configured
        /// after this class is created is still used.
        /// </summary>
        private static ILogger Logger => Log.Logger.ForContext<ChangedParcelsDataController>();

        public ChangedParcelsDataController(
            ISqLiteRepository sqLiteRepository
        )
        {
            _sqLiteRepository = sqLiteRepository;
        }

        public Task<bool> CreateAsync(ChangedParcelModel parcel)
        {
            try
            {
                var queryArguments = new DynamicParameters();
            
                // The Guids are bound as their string form, for example a hyphenated 36-character
                // value, so ParcelId here must match the text that DeleteByParcelId and the join
                // in GetAllParcelsAsync compare against.
                queryArguments.Add("@Id", parcel.Id.ToString());
                queryArguments.Add("@ParcelId", parcel.ParcelId.ToString());
                queryArguments.Add("@IsSync", parcel.IsSync);
                queryArguments.Add("@CreatedAt", parcel.CreatedAt);
                queryArguments.Add("@UpdatedAt", parcel.UpdatedAt);
            
                // This is a plain insert with no conflict clause, so an existing Id is not
                // overwritten the way InsertOrUpdateAsync overwrites it.
                return _sqLiteRepository.ExecuteNonQueryBoolAsync(@"
                    INSERT INTO ChangedParcels 
                        (Id, ParcelId, IsSync, CreatedAt, UpdatedAt) 
                    VALUES 
                        (@Id, @ParcelId, @IsSync, @CreatedAt, @UpdatedAt)
                ", queryArguments);
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                
                // A bare throw rethrows the same exception with its stack intact, so the caller
                // sees the original failure after it has been logged.
                throw;
            }
        }
        
        public Task<bool> InsertOrUpdateAsync(ChangedParcelModel parcel)
        {
            try
            {
                var queryArguments = new DynamicParameters();
            
                queryArguments.Add("@Id", parcel.Id.ToString());
                queryArguments.Add("@ParcelId", parcel.ParcelId.ToString());
                queryArguments.Add("@IsSync", parcel.IsSync);
                queryArguments.Add("@CreatedAt", parcel.CreatedAt);
                queryArguments.Add("@UpdatedAt", parcel.UpdatedAt);

                // SQLite accepts ON CONFLICT(Id) only if Id has a primary key or unique
                // constraint. On a clash the row with that Id has all other columns replaced, and
                // because that row's Id equals @Id, the WHERE clause always holds.
                return _sqLiteRepository.ExecuteNonQueryBoolAsync(@"
                    INSERT INTO ChangedParcels 
                        (Id, ParcelId, IsSync, CreatedAt, UpdatedAt) 
                    VALUES 
                        (@Id, @ParcelId, @IsSync, @CreatedAt, @UpdatedAt)
                    ON CONFLICT(Id) 
                    DO UPDATE SET 
                        ParcelId = @ParcelId,
                        IsSync = @IsSync,
                        CreatedAt = @CreatedAt,
                        UpdatedAt = @UpdatedAt
                    WHERE Id = @Id
                ", queryArguments);
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                
                throw;
            }
        }

        public Task<IEnumerable<ChangedParcelModel>> GetAllAsync()
        {
            try
            {
                // Dapper maps the result columns to ChangedParcelModel properties by name, so a
                // column with no matching property is left unmapped.
                return _sqLiteRepository.GetManyAsync<ChangedParcelModel>(@"
                    SELECT * FROM ChangedParcels;
                ");
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                
                throw;
            }
        }

        /// <summary>
        /// The WHERE on cp.IsSync makes this left join act as an inner join: parcels without a
        /// change row are excluded because their IsSync is null. DISTINCT returns a parcel with
        /// several unsynced rows once.
        /// </summary>
        public Task<IEnumerable<Parcel>> GetAllParcelsAsync()
        {
            try
            {
                // Only p.* is selected, so DISTINCT compares parcel columns alone and the
                // change-row columns never reach the Parcel mapping.
                return _sqLiteRepository.GetManyAsync<Parcel>(@"
                    SELECT DISTINCT p.* 
                    FROM Parcels p
                    LEFT JOIN ChangedParcels cp ON p.Id=cp.ParcelId 
                    WHERE cp.IsSync=0
                ");
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                
                throw;
            }
        }

        public Task<bool> DeleteByParcelId(Guid parcelId)
        {
            try
            {
                var queryArguments = new DynamicParameters();
            
                queryArguments.Add("@ParcelId", parcelId.ToString());
            
                // Every change row for the parcel is removed whatever its IsSync value, and a
                // parcel with no rows matches nothing.
                return _sqLiteRepository.ExecuteNonQueryBoolAsync(@"
                    DELETE FROM ChangedParcels WHERE ParcelId = @ParcelId;
                ", queryArguments);
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                
                throw;
            }
        } 
    }
}
